/*
 * Performs the shared TCP socket I/O: sending a buffer, waiting until an answer starts to arrive,
 * reading it, discarding pending input and closing. A usual exchange calls SendData, then
 * WaitAnswer, then ReceiveData. Every method catches exceptions and reports them as an error
 * string, recording the outcome in m_SocketIsIOError. Volatile flags let another thread stop a
 * running loop: mv_SocketWorkEnable stops every operation, and each operation re-enables its own
 * send, wait or receive flag on entry. When Poll reports the socket readable but no bytes arrive,
 * repeated tries mark the channel as broken, and later sends and reads are then refused.
 */
using System;

namespace GALDELIX.DataIO
{
    using System.Net.Sockets;
    using System.Net;
    using System.Threading;

    class VK_TcpSocket_Common
    {
        /// <summary>
        /// These values are added to the caller's timeout in WaitAnswer: 10 ms on a LAN, 15000 ms
        /// over the Internet and 0 on loopback.
        /// </summary>
        internal const int C_TransactionDelayMax_LAN_MS = 10; // для LAN
        internal const int C_TransactionDelayMax_Inet_MS = 15000; // 15 с

        /// <summary>
        /// The send, wait and receive flags are set true when their methods start; in these methods
        /// only a change from outside can clear them and stop the running loop.
        /// </summary>
        protected volatile bool mv_SocketSendEnable;

        protected volatile bool mv_SocketWaitAnswerEnable;

        protected volatile bool mv_SocketReceiveEnable;

        protected volatile bool m_SocketIsReconnecting;

        /// <summary>
        /// Set by WaitAnswer after repeated readable-but-empty polls; SendData and ReceiveData
        /// refuse to work while it is true, and this class never resets it.
        /// </summary>
        protected volatile bool m_SocketIsBroken;

        /// <summary>
        /// true - IO Channel устанавливался для выполнения транзакций с SM(/P)
        /// false - IO Channel устанавливался для перенаправления транзакций SM(/P)
        /// </summary>
        public readonly bool m_IsOutConnection = true;

        public readonly bool m_IsLAN;

        protected volatile bool m_SocketIsIOError;

        public bool ChannelReady { get { return (m_IOSocket != null && m_IOSocket.Connected == true && m_SocketIsBroken == false); } }

        protected volatile bool mv_SocketWorkEnable = true;

        /// <summary>
        /// Вызывается когда соединение разорвано
        /// </summary>
        internal virtual void ConnectionIsBroken(string moreInfo)
        {
        }

        internal bool WorkEnable
        {
            get { return mv_SocketWorkEnable; }
            set { mv_SocketWorkEnable = value; }
        }

        /// <summary>
        /// Four consecutive polls that report readable with zero bytes available end the wait, and
        /// each such poll is followed by the 50 ms pause below.
        /// </summary>
        protected readonly int m_MaxFailPoolCnt = 4;

        protected readonly int m_DelayAfterFailPool_MS = 50;

        protected readonly int m_MaxDataTransferDelay = VK_TcpSocket_Common.C_TransactionDelayMax_Inet_MS;

        protected Socket m_IOSocket;

        /// <summary>
        /// Scratch buffer for ClearRxBuffer; the bytes read into it are discarded.
        /// </summary>
        protected byte[] m_SmallBuf = new byte[128];

        /// <summary>
        /// Chooses the extra answer delay from the link kind; m_IsLAN becomes true only when a
        /// socket is given, the LAN flag is set and the local and remote addresses differ.
        /// </summary>
        internal VK_TcpSocket_Common(Socket _IOSocket, bool _IsOutConnection, bool isLanOrLoopback)
        {
            m_IsOutConnection = _IsOutConnection;

            if (_IOSocket != null) m_IOSocket = _IOSocket;

            if (isLanOrLoopback == true)
            {
                if (_IOSocket != null)
                {
                    IPEndPoint loc = _IOSocket.LocalEndPoint as IPEndPoint;
                    IPEndPoint rem = _IOSocket.RemoteEndPoint as IPEndPoint;
                    // Equal local and remote addresses are treated as loopback, giving a zero
                    // extra delay instead of 10 ms.
                    bool isLoop = (loc.Address.Equals(rem.Address) == true);
                    m_IsLAN = !isLoop;
                    m_MaxDataTransferDelay = isLoop ? 0 : VK_TcpSocket_Common.C_TransactionDelayMax_LAN_MS;
                }
                else m_MaxDataTransferDelay = VK_TcpSocket_Common.C_TransactionDelayMax_LAN_MS;
            }
            else m_MaxDataTransferDelay = VK_TcpSocket_Common.C_TransactionDelayMax_Inet_MS;
        }

        /// <summary>
        /// Both endpoint properties return null when there is no socket or it is not connected.
        /// </summary>
        public IPEndPoint RemoteEndPoint { get { return (m_IOSocket != null && m_IOSocket.Connected == true) ? m_IOSocket.RemoteEndPoint as IPEndPoint : null; } }

        public IPEndPoint m_LocalEndPoint { get { return (m_IOSocket != null && m_IOSocket.Connected == true) ? m_IOSocket.LocalEndPoint as IPEndPoint : null; } }

        /// <summary>
        /// Returns the number of bytes discarded; bytes that arrive after the Available snapshot
        /// stay queued.
        /// </summary>
        public int ClearRxBuffer(out string errorStr)
        {
            int cnt = 0;
            errorStr = null;
            try
            {
                if (m_IOSocket.Connected == true)
                {
                    // Drains in chunks of at most 128 bytes: for 300 pending bytes the reads are
                    // 128, 128 and 44.
                    int available = m_IOSocket.Available;
                    do
                    {
                        if (cnt < available)
                        {
                            int len = available - cnt;
                            if (len > m_SmallBuf.Length) len = m_SmallBuf.Length;
                            int actualRx = m_IOSocket.Receive(m_SmallBuf, 0, len, SocketFlags.None);
                            cnt += actualRx;
                        }
                    } while (cnt < available && mv_SocketWorkEnable == true && mv_SocketReceiveEnable == true);
                }

            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
                m_SocketIsIOError = true;
            }
            return cnt;
        }

        /// <summary>
        /// Returns the number of bytes actually sent; when the channel is marked broken it sends
        /// nothing and reports an error.
        /// </summary>
        public int SendData(byte[] dataBuf, int offset, int bytesToSend, int sendTimeout_MS, out string errorStr)
        {
            mv_SocketSendEnable = true;
            errorStr = null;

            int actualSended = 0;

            try
            {
                // A positive timeout is written to the socket's SendTimeout property, so it stays
                // in effect for later sends; 0 or less keeps the previous setting.
                if (sendTimeout_MS > 0) m_IOSocket.SendTimeout = sendTimeout_MS;
                int byteSended = 0;

                if (m_SocketIsBroken == true) errorStr = "Канал связи был разорван";
                else
                {
                    // Send may accept fewer bytes than asked, so the loop resends the rest from
                    // offset plus the count already sent; it also stops when Send returns 0.
                    while (m_IOSocket.Connected == true && mv_SocketWorkEnable == true && mv_SocketSendEnable == true && actualSended < bytesToSend)
                    {
                        byteSended = m_IOSocket.Send(dataBuf, offset + actualSended, bytesToSend - actualSended, SocketFlags.None);
                        actualSended += byteSended;
                        if (byteSended == 0) break;
                    }

                    // The error flag is cleared after the loop even when it stopped before all
                    // bytes went out.
                    m_SocketIsIOError = false;
                }
            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
                m_SocketIsIOError = true;
            }

            return actualSended;
        }

        /// <summary>
        /// Waits only until data appears and returns how many bytes are available, without reading
        /// any of them.
        /// </summary>
        public int WaitAnswer(bool useOnlyThisTime, int waitAnswerTimeoutMS, out string errorStr)
        {
            errorStr = null;
            mv_SocketWaitAnswerEnable = true;
            int bytesAvailableForRead = 0;
            // The time budget is the caller's timeout plus the link delay unless useOnlyThisTime
            // is true: for the Internet and 1000 ms this gives 16000 ms, about 320 empty polls of
            // 50 ms each.
            int waitTimeoutMS = (useOnlyThisTime == true ? 0 : m_MaxDataTransferDelay) + waitAnswerTimeoutMS;

            try
            {
                int slowPollCnt = 0;

                do
                {
                    bytesAvailableForRead = m_IOSocket.Available;
                    if (bytesAvailableForRead == 0)
                    {
                        if (waitTimeoutMS <= 0) break;
                        // Poll takes microseconds, so 50 * 1000 means 50 ms; only a poll that
                        // times out reduces the budget, while readable-but-empty polls add to
                        // slowPollCnt instead.
                        if (m_IOSocket.Poll(50 * 1000, SelectMode.SelectRead) == true)
                        {
                            bytesAvailableForRead = m_IOSocket.Available;
                            if (bytesAvailableForRead == 0)
                            {
                                slowPollCnt++;
                                Thread.Sleep(m_DelayAfterFailPool_MS);
                            }
                            else slowPollCnt = 0;
                        }
                        else waitTimeoutMS -= 50;
                    }
                } while (bytesAvailableForRead == 0 && mv_SocketWorkEnable == true && mv_SocketWaitAnswerEnable == true &&
                    slowPollCnt < m_MaxFailPoolCnt && m_IOSocket.Connected == true);

                // Four readable-but-empty polls in a row mark the channel broken, which later
                // blocks SendData and ReceiveData.
                if (slowPollCnt >= m_MaxFailPoolCnt)
                {
                    m_SocketIsBroken = true;
                    errorStr = "Канал связи был разорван";
                }

                m_SocketIsIOError = false;
            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
                bytesAvailableForRead = 0;
                m_SocketIsIOError = true;
            }

            // Later checks override earlier ones: first an interruption, then a timeout when
            // nothing arrived and the channel is not broken, and last a shutdown, which also
            // forces the result to 0.
            if (mv_SocketWorkEnable == true && mv_SocketWaitAnswerEnable == false) errorStr = "Ожидание данных прервано";
            if (bytesAvailableForRead == 0 && mv_SocketWorkEnable == true && mv_SocketReceiveEnable == true && m_SocketIsBroken == false) errorStr = "Время ожидания появления данных истекло";
            if (mv_SocketWorkEnable == false)
            {
                errorStr = "Компонент завершает работу";
                bytesAvailableForRead = 0;
            }

            return bytesAvailableForRead;
        }

        /// <summary>
        /// Reads up to bytesToRead bytes into dataBuf from offset and returns the count; dataBuf
        /// must hold offset plus bytesToRead bytes.
        /// </summary>
        public int ReceiveData(byte[] dataBuf, int offset, int bytesToRead, int packetToPacketTimeoutMS, out string errorStr)
        {
            errorStr = null;
            mv_SocketReceiveEnable = true;
            int available;
            int actualRx = 0;
            int size, actualInPacket;
            // fastTimeout is a gap timer: it resets whenever bytes arrive and drops by 50 for each
            // empty poll, so with 200 ms, 60 of 100 expected bytes and then silence, the call
            // returns 60 after four empty polls.
            int fastTimeout = packetToPacketTimeoutMS;

            try
            {
                if (m_IOSocket.Connected == true && m_SocketIsBroken == false)
                {
                    int slowPollCnt2 = 0;

                    do
                    {
                        available = m_IOSocket.Available;
                        if (available > 0)
                        {
                            fastTimeout = packetToPacketTimeoutMS;
                            // Each read is limited to the smaller of the bytes still wanted and
                            // the bytes available, so it never reads past bytesToRead.
                            size = (bytesToRead - actualRx) > available ? available : (bytesToRead - actualRx);
                            actualInPacket = m_IOSocket.Receive(dataBuf, offset + actualRx, size, SocketFlags.None);
                            actualRx += actualInPacket;
                        }
                        else
                        {
                            // With a gap timeout of 0 or less the method returns what it has as
                            // soon as the input queue is empty.
                            if (fastTimeout <= 0) break;
                            // нет данных на входном буфере
                            if (m_IOSocket.Poll(50 * 1000, SelectMode.SelectRead) == true)
                            {
                                available = m_IOSocket.Available;
                                if (available == 0)
                                {
                                    slowPollCnt2++;
                                    Thread.Sleep(m_DelayAfterFailPool_MS);
                                }
                                else slowPollCnt2 = 0;
                            }
                            else fastTimeout -= 50;
                        }
                    } while (actualRx < bytesToRead && mv_SocketWorkEnable == true && mv_SocketReceiveEnable == true && slowPollCnt2 < m_MaxFailPoolCnt);

                    // Unlike WaitAnswer, reaching the empty-poll limit here ends the read but does
                    // not mark the channel broken.
                    m_SocketIsIOError = false;

                    // A shutdown overrides the interruption message and discards the count,
                    // returning 0 even if bytes were read.
                    if (mv_SocketWorkEnable == true && mv_SocketReceiveEnable == false) errorStr = "Чтение данных прервано";

                    if (mv_SocketWorkEnable == false)
                    {
                        errorStr = "Компонент завершает работу";
                        actualRx = 0;
                    }
                }
                else errorStr = "Канал не готов";
            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
                m_SocketIsIOError = true;
            }

            return actualRx;
        }

        /// <summary>
        /// Returns null on success or the exception message; m_IOSocket keeps its reference
        /// afterwards.
        /// </summary>
        public string CloseChannelAndDispose()
        {
            string errorStr = null;

            try
            {
                // Socket.Close releases the socket as Dispose does, so either branch leaves it
                // unusable.
                if (m_IOSocket.Connected == true)
                    m_IOSocket.Close();
                else
                    m_IOSocket.Dispose();
            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
            }

            return errorStr;
        }

        /// <summary>
        /// Returns 0 instead of throwing when there is no socket or it is not connected.
        /// </summary>
        public int AvailableBytesCount
        {
            get { return (m_IOSocket != null && m_IOSocket.Connected == true) ? m_IOSocket.Available : 0; }
        }

    } // class
}
