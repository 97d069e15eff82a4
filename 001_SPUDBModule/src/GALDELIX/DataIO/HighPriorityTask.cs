using System;
namespace GALDELIX.DataIO
{
    /// <summary>
    /// Base for an urgent device request: the subclass writes the request into the send buffer and
    /// then interprets the reply; a retry counter and the last result are kept per task.
    /// </summary>
    abstract class HighPriorityTask
    {
        protected int m_retryCnt;

        internal UInt64 _TaskID;

        public readonly SlaveDevice_v3 TaskSource;

        internal TransactionResult LastTransactionResult;

        public object Tag;

        public abstract int WriteCommandToSndBuf(Int64 globalTickMS, int trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr);

        public abstract TransactionResult ProcessAnswer(Int64 globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes);
        protected HighPriorityTask(SlaveDevice_v3 _TaskSource, object _Tag)
        {
            Tag = _Tag; TaskSource = _TaskSource;
        }
        public UInt64 TaskID { get { return _TaskID; } }
        public int RetryCnt { get { return m_retryCnt; } }

        public virtual int GetLastDataBlockSize(int trNumber, byte[] sndbuf, byte[] rcvbuf, int firstReadedDataSize)
        {
            // By default the size of the remaining reply block is left to the source device,
            // computed from the first block already read.
            return TaskSource.GetLastDataBlockSize_TSAFE(sndbuf, rcvbuf, firstReadedDataSize);
        }
    }

}
