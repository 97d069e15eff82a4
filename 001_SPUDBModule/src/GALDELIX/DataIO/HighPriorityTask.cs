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

        protected TransactionResult m_LastTransactionResult;
        protected string m_LastTrResultTxt;

        /// <summary>Set by the scheduler after each pass; tasks may override it to see the result.</summary>
        internal virtual TransactionResult LastTransactionResult { get { return m_LastTransactionResult; } set { m_LastTransactionResult = value; } }
        internal virtual string LastTrResultTxt { get { return m_LastTrResultTxt; } set { m_LastTrResultTxt = value; } }
        /// <summary>Number of transactions of the task, when known (for the progress report).</summary>
        internal virtual int? MaxTransactionsCount { get { return null; } }

        internal int? UserWaitAnswerMS;
        public int Progress100;
        public int TaskQuantity_WaitInQueue;
        public long CreateTaskTS;
        /// <summary>The scheduler drops a task that waited in its queue longer than this.</summary>
        public double TaskMaxTimeToLife_Sec = 60;
        /// <summary>False asks the scheduler to stop the task (it then ends as Cancelled).</summary>
        public volatile bool TaskWorkEnabled = true;
        public bool EnableStandartReport_TrBegin = true;
        public bool EnableStandartReport_TrDone = true;
        public TransactionBeginEventDLG Callback_TransactionBegin;
        public TransactionDoneEventDLG Callback_TransactionDone;

        public object Tag;

        public abstract int WriteCommandToSndBuf(Int64 globalTickMS, ref int trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr);

        public abstract TransactionResult ProcessAnswer(Int64 globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes);
        protected HighPriorityTask(SlaveDevice_v3 _TaskSource, object _Tag = null, TransactionBeginEventDLG trBeginCallback = null, TransactionDoneEventDLG trDoneCallback = null, int? userWaitAnswerMS = null)
        {
            Tag = _Tag; TaskSource = _TaskSource;
            Callback_TransactionBegin = trBeginCallback; Callback_TransactionDone = trDoneCallback;
            UserWaitAnswerMS = userWaitAnswerMS;
        }

        /// <summary>Queues the task on the scheduler of its device.</summary>
        public ulong Start()
        {
            return TaskSource.AddTransactionTask(this);
        }

        public void RequestBreak()
        {
            TaskWorkEnabled = false;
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
