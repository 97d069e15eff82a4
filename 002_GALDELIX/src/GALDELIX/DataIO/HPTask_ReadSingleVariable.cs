
/*
 * Carries out an out-of-turn read of one slave variable: WriteCommandToSndBuf asks the owning
 * device (TaskSource) to build the request frame for VariableToRead, and ProcessAnswer hands the
 * reply back to the device to load into that variable and decides whether to retry. Results
 * assigned through the overridden properties are mirrored onto the variable, so its status follows
 * the task's. The base-class retry counter persists between ProcessAnswer calls.
 */
namespace GALDELIX.DataIO
{
    class HPTask_ReadSingleVariable : HighPriorityTask
    {
        public ASlaveVariable VariableToRead;
        /// <summary>
        /// Each assignment is stored both in the task and on VariableToRead, so VariableToRead must
        /// be non-null before either setter runs.
        /// </summary>
        internal override TransactionResult LastTransactionResult { set { m_LastTransactionResult = value; VariableToRead.LastTransactionResult = value; } }
        internal override string LastTrResultTxt {set { m_LastTrResultTxt= value; VariableToRead.LastTrResultTxt_IfProtoException = value;}}
        /// <summary>
        /// With 2, the task gives up on the second failure in a row: the first failure sets the
        /// counter to 1 and keeps going, and the second reaches 2 and sets newTrNumber to -1.
        /// </summary>
        private readonly int m_MaxRetriesHPTr = 2;//Предельное кол-во неудачных ответов подряд

        public HPTask_ReadSingleVariable(SlaveDevice_v3 src, ASlaveVariable singleVar, TransactionBeginEventDLG trBeginCallback
                                     , TransactionDoneEventDLG trDoneCallback, object tag): base(src, tag, trBeginCallback, trDoneCallback) 
        {
            this.VariableToRead = singleVar;
        }

        /// <summary>Заполняет посылку для внеочередного чтения переменной (VariableToRead)</summary>
        public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf
                        , out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
        {
            int tr_number = _trNumber;
            trDescr = null;
            _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
            int sendedBytes = 0;
            _FirstAnswerBlockSize = 0;

            if(tr_number < 0) tr_number = 0;

            // The device builds the frame into sndBuf and may adjust the wait time and expected
            // first block size; sendedBytes receives the frame length.
            bool complite = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref sendedBytes, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, VariableToRead);
            trDescr = "Внеочередное чтение параметра с адресом 0x" + VariableToRead.BeginAddress.ToString("X4");

            // An incomplete build returns 0 bytes rather than a partly filled frame; trDescr is
            // still set, with the address as four hex digits.
            if(!complite) return 0;
            return sendedBytes;
        }


        public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber
                                                        , byte[] sndBuf, int sendedBytes
                                                        , byte[] rcvBuf, int receivedBytes)
        {
            TransactionResult retVal = TransactionResult.Undefined;
            if(receivedBytes == 0)
            {
                retVal = TransactionResult.NoAnswer;
            }
            // The device parses the reply against the sent frame, loads the value into
            // VariableToRead and returns the transaction result.
            retVal = TaskSource.LoadDataFromBuf_TSAFE(VariableToRead, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
            VariableToRead.LastTransactionResult = retVal;

            // Done clears the retry counter and sets newTrNumber to -1 so no further transaction
            // follows; Undefined changes neither the counter nor newTrNumber.
            if (retVal == TransactionResult.Done)
            {
                this.m_retryCnt = 0;
                newTrNumber = -1;
            } else if (retVal != TransactionResult.Undefined){
                this.m_retryCnt++;
                if (m_retryCnt >= m_MaxRetriesHPTr) newTrNumber = -1;
            }
            return retVal;
        }//end of ProcessAnswer(

    }//end of class HPTask_ReadSingleVariable
    
}//end of namespace GALDELIX.DataIO
