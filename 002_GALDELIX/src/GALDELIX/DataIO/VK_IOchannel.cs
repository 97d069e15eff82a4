/*
 * Defines the abstract base for a data exchange channel. It fixes the channel type, transfer delay
 * bounds, reconnect permission and direction at construction, and leaves sending, waiting,
 * receiving, clearing, restoring and closing to subclasses. The volatile mv_InWork flag starts
 * true and is cleared by BeginCloseChannel, which lets the chunked sleep helper stop early while a
 * channel shuts down.
 */
namespace GALDELIX.DataIO
{
    abstract class VK_IOchannel
    {
        /// <summary>
        /// Volatile because BeginCloseChannel may clear it on one thread while another is sleeping
        /// in MakeSleep_FineWSHT_ms.
        /// </summary>
        protected volatile bool mv_InWork = true;

        protected ConnectionStateEnum m_ConnectionState;

        public readonly IOChannelType ChannelType;

        public readonly int MaxDataTransferDelay_MS;
        public readonly int MinDataTransferDelay_MS;

        public readonly bool CanTryReconnect;

        protected bool m_IsOutConnection = true;

        protected string m_RemoteEndPoint;
        protected string m_LocalEndPoint;

        protected VK_IOchannel(IOChannelType _ChannelType, int _MaxDataTransferDelay_MS, int _MinDataTransferDelay_MS, bool _CanTryReconnect, bool _IsOutConnection)
        {
            ChannelType = _ChannelType;
            MaxDataTransferDelay_MS = _MaxDataTransferDelay_MS;
            MinDataTransferDelay_MS = _MinDataTransferDelay_MS;
            CanTryReconnect = _CanTryReconnect;
            m_IsOutConnection = _IsOutConnection;
        }

        public abstract string CloseChannelAndDispose();

        public virtual void BeginCloseChannel()
        {
            mv_InWork = false;
        }

        public abstract string TryRestoreIOChannel(int delayBeforeConnect_MS);

        public abstract void ClearRxBuffer();

        /// <summary>
        /// Convenience overload that passes 0 as the additional timeout to the abstract Send.
        /// </summary>
        public int Send(byte[] dataBuf, int offset, int bytesToWrite, out string errorStr)
        {
            return Send(dataBuf, offset, bytesToWrite, 0, out errorStr);
        }

        public abstract int Send(byte[] dataBuf, int offset, int bytesToWrite, int additionalTimeoutMS, out string errorStr);

        public abstract int WaitAnswer(bool useOnlyThisTime, int waitAnswerTimeoutMS, out string errorStr);

        public abstract int ReceiveNext(byte[] dataBuf, int offset, int bytesToRead, int additionalTimeoutMS, out string errorStr);

        /// <summary>
        /// Sleeps in 200 ms slices and rechecks mv_InWork between them, so a close request cuts a
        /// long wait short by at most about 200 ms; returns mv_InWork, so false means the sleep was
        /// cut short by a close.
        /// </summary>
        protected bool MakeSleep_FineWSHT_ms(int time_ms)
        {
            int big200ms_cnt = time_ms / 200;
            int part200msec = time_ms % 200;
            while (big200ms_cnt-- > 0 && mv_InWork == true) // because of 'System.Threading.Thread.Sleep(200)'
            {
                System.Threading.Thread.Sleep(200);
            }
            // The remainder is rounded up by 10 ms when it is not a multiple of 10: for 455 ms
            // this gives two 200 ms slices, then 55 + 10 = 65 ms, while 450 ms gives a plain 50 ms
            // at the end.
            if (mv_InWork == true && part200msec != 0) // inerrupt
                System.Threading.Thread.Sleep(part200msec + (((part200msec % 10) == 0) ? 0 : 10)); //'10' - because of big error:, but aloways:

            return mv_InWork;
        }

        public bool IsOutConnection { get { return m_IsOutConnection; } }

        public virtual string RemoteEndPoint { get { return m_RemoteEndPoint; } }

        public string LocalEndPoint { get { return m_LocalEndPoint; } }

        public ConnectionStateEnum ConnectionState { get { return m_ConnectionState; } }

        public bool IsConnected { get { return m_ConnectionState == ConnectionStateEnum.Connected; } }

        public bool InWork { get { return mv_InWork; } }

    }//class
}
