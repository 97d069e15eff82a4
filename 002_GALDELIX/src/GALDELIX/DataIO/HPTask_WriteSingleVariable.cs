
/*
 * Writes one slave variable out of turn as a sequence of up to two transactions, 0 for a password
 * write and 1 for the value write. WriteCommandToSndBuf builds the frame for the current number,
 * and ProcessAnswer loads the reply and moves the number on: to 1 after a successful password
 * write, and to -1 when the sequence ends. When the password string or the password variable is
 * null, both methods treat transaction 0 as 1, so only the value write is sent. The base-class
 * retry counter is shared by both stages and reset after each success.
 */
namespace GALDELIX.DataIO
{
    /// <summary>Внеочередная запись одной переменной (с предварительной записью пароля)</summary>
    class HPTask_WriteSingleVariable : HighPriorityTask
    {
        public readonly ASlaveVariable VarToWrite;
        public object NewValueObj;
        private readonly string m_PasswordStr;
        private ASlaveVariable m_PasswordVar;

        public string  PasswordStr     {get{ return m_PasswordStr;}}
        public ASlaveVariable  PasswordVar     {get{ return m_PasswordVar;}}
        
        /// <summary>
        /// Results assigned to the task are also stored on VarToWrite, so the variable reports the
        /// outcome of its own write.
        /// </summary>
        internal override TransactionResult LastTransactionResult { set { m_LastTransactionResult =     value; VarToWrite.LastTransactionResult =     value;} }
        internal override string LastTrResultTxt { set { m_LastTrResultTxt      = value; VarToWrite.LastTrResultTxt_IfProtoException = value;} }

        public HPTask_WriteSingleVariable(SlaveDevice_v3 slaveRef, ASlaveVariable varToWrite, object newValueObj
                                            , string passwordStr
                                            , TransactionBeginEventDLG trBeginCallback
                                            , TransactionDoneEventDLG trDoneCallback, object tag = null)
            :base(slaveRef, tag, trBeginCallback, trDoneCallback) 
        {
            this.VarToWrite = varToWrite;
            this.NewValueObj = newValueObj;
            this.m_PasswordStr = passwordStr;
            // The password variable comes from the variable itself, else from its owner group; if
            // both are null the password stage is skipped even when passwordStr is given.
            m_PasswordVar = varToWrite.PasswordVariableForWriteGroup;
            if((m_PasswordVar == null) && (varToWrite.OwnerGroup != null)) m_PasswordVar = varToWrite.OwnerGroup.PasswordVariableForWriteGroup;


        }

        internal override int? MaxTransactionsCount {get { return 2; /*одна транзакция пароль (возможно пока не пришёл), вторая - запись переменной*/}}

        /// <summary>Собираtn первую посылку пароль-запись или первую посылку при повторе </summary>
        public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber
                                , byte[] sndBuf
                                , out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
        {
            int tr_number = _trNumber;
            trDescr = null;

            _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
            int sendedBytes = 0;
            _FirstAnswerBlockSize = 0;
            // A negative number is treated as a fresh start at transaction 0.
            if(tr_number < 0) tr_number = 0;
            //Если пароля нет - не будет ожидаться ответ на его запись
            if((m_PasswordStr == null) || (m_PasswordVar == null)) {if(tr_number == 0) tr_number++;}

            switch(tr_number) 
            {
                case 0: sendedBytes = TaskSource.MakeADU_WriteVariable(m_PasswordVar, m_PasswordStr, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize); trDescr = "Запись пароля...";  break;
                case 1: sendedBytes = TaskSource.MakeADU_WriteVariable(VarToWrite,  NewValueObj,  sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);    
                        // A zero-length value frame is reported as -1.
                        if(sendedBytes == 0) sendedBytes = -1;
                        trDescr = "Запись значений...";   break;
            }//end of switch
            // Any non-positive length, including a password frame of 0 bytes, sets _trNumber to -1
            // to end the sequence.
            if(sendedBytes <= 0) _trNumber = -1;
            return sendedBytes;
        }



        public override TransactionResult ProcessAnswer(long globalTickMS, ref int  newTrNumber
                                                    , byte[] sndBuf, int sendedBytes
                                                    , byte[] rcvBuf, int receivedBytes)
        {
            // Once the sequence has ended, the method returns Undefined without calling the device
            // or changing the retry counter.
            if(newTrNumber < 0) return TransactionResult.Undefined;
            TransactionResult retVal = TransactionResult.Undefined;
            if((receivedBytes == 0) && (sendedBytes != 0))
            {
                retVal = TransactionResult.NoAnswer;
            }
            
            //Если пароля нет - не будет ожидаться ответ на его запись, результат считаем за отменный
            if((m_PasswordStr == null) || (m_PasswordVar == null))
            {
                if(newTrNumber == 0) newTrNumber ++;
            }

            switch(newTrNumber)
            {
                case 0: //Записываем пароль в ответ на первую транзакцию
                        retVal = TaskSource.LoadDataFromBuf_TSAFE(m_PasswordVar, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
     
                        // A protocol exception on the password stops the sequence at once, without
                        // attempting the value write.
                        if(retVal == TransactionResult.ProtocolException) newTrNumber = -1;
                break;

                case 1:   //Записываем вторую переменную
                        retVal = TaskSource.LoadDataFromBuf_TSAFE(VarToWrite, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                break;

                // Any other transaction number ends the sequence.
                default:    newTrNumber = -1; break;
            }//end of switch

            if (retVal == TransactionResult.Done)
            {
                this.m_retryCnt = 0;
                // Example: password Done moves 0 to 1; a value NoAnswer raises the counter to 1
                // and keeps 1 for a retry; a value Done then sets -1.
                if(newTrNumber == 1) newTrNumber = -1; else newTrNumber ++ ;
            } else if (retVal != TransactionResult.Undefined){
                this.m_retryCnt++;
                // Two failures in a row, counted across both stages, or any protocol exception end
                // the sequence.
                if( (m_retryCnt >= 2) || (retVal == TransactionResult.ProtocolException)) newTrNumber = -1;
            }
            return retVal;
        }//end of ProcessAnswer(

        public int aduIsMaked{get;set;}
        
    }//end of class HPTask_WriteSingleVariable

}//end of namespace GALDELIX.DataIO
