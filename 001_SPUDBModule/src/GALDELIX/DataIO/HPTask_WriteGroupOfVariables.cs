
namespace GALDELIX.DataIO
{
    /// <summary>Внеочередная запись группы переменных одной посылкой (Modbus 0x10)</summary>
    class HPTask_WriteGroupOfVariables : HighPriorityTask
    {
        /// <summary>
        /// Values[i] goes into the i-th variable of the group; a null value leaves its cells 0.
        /// </summary>
        public readonly GroupOfVariables GrpToWrite;
        public readonly object[] Values;

        internal override TransactionResult LastTransactionResult { set { m_LastTransactionResult = value; GrpToWrite.LastTransactionResult = value; } }

        public HPTask_WriteGroupOfVariables(SlaveDevice_v3 slaveRef, GroupOfVariables grpToWrite, object[] values
                                            , TransactionBeginEventDLG trBeginCallback = null
                                            , TransactionDoneEventDLG trDoneCallback = null, object tag = null)
            : base(slaveRef, tag, trBeginCallback, trDoneCallback)
        {
            this.GrpToWrite = grpToWrite;
            this.Values = values;
        }

        internal override int? MaxTransactionsCount { get { return 1; } }

        public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber
                                , byte[] sndBuf
                                , out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
        {
            trDescr = "Запись группы " + GrpToWrite.GroupName + "...";
            _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
            _FirstAnswerBlockSize = 0;
            int sendedBytes = TaskSource.MakeADU_WriteGroupOfVariables(GrpToWrite, Values, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
            // A frame that cannot be built ends the task as failed instead of waiting for a reply.
            if (sendedBytes <= 0)
            {
                sendedBytes = -1;
                _trNumber = -1;
            }
            return sendedBytes;
        }

        public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber
                                                    , byte[] sndBuf, int sendedBytes
                                                    , byte[] rcvBuf, int receivedBytes)
        {
            if (newTrNumber < 0) return TransactionResult.Undefined;
            TransactionResult retVal = (receivedBytes == 0)
                ? TransactionResult.NoAnswer
                : TaskSource.LoadDataFromBuf_TSAFE(GrpToWrite, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);

            if (retVal == TransactionResult.Done)
            {
                this.m_retryCnt = 0;
                newTrNumber = -1;
            }
            else
            {
                this.m_retryCnt++;
                // Two failures in a row end the task, and so does any protocol exception.
                if ((m_retryCnt >= 2) || (retVal == TransactionResult.ProtocolException)) newTrNumber = -1;
            }
            return retVal;
        }
    }
}
