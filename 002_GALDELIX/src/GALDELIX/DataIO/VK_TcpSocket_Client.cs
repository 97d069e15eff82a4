/*
 * Opens and closes the outgoing TCP connection for the shared socket I/O base. Synchronous Connect
 * reports failure as a returned message, while BeginConnect and EndConnect wrap the socket's
 * asynchronous connect. Each connect call creates a new socket, and Disconnect releases it and
 * clears the reference.
 */
namespace GALDELIX.DataIO
{
    using System;
    using System.Net.Sockets;
    using System.Net;

    class VK_TcpSocket_Client : VK_TcpSocket_Common
    {
        /// <summary>
        /// No socket yet, outgoing direction, and not LAN, so the base sets the extra answer wait
        /// to the 15000 ms Internet value.
        /// </summary>
        public VK_TcpSocket_Client()
            : base(null, true, false)
        { }

        /// <summary>
        /// Returns null on success and the exception message on failure; a failed connect leaves
        /// m_IOSocket pointing at an unconnected socket, so ChannelReady reports false.
        /// </summary>
        public string Connect(IPEndPoint ipEp)
        {
            string errorStr = null;

            try
            {
                m_IOSocket = new Socket(ipEp.AddressFamily, SocketType.Stream, ProtocolType.IP);
                m_IOSocket.Connect(ipEp);
            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
            }

            return errorStr;
        }

        public string Connect(IPAddress ipAddr, int port)
        {
            return Connect(new IPEndPoint(ipAddr, port));
        }

        /// <summary>
        /// Creates a new socket on every call, like Connect, and starts connecting it.
        /// </summary>
        public IAsyncResult BeginConnect(IPAddress ipAddr, int port, AsyncCallback callback, Object state)
        {
            m_IOSocket = new Socket(ipAddr.AddressFamily, SocketType.Stream, ProtocolType.IP);
            return m_IOSocket.BeginConnect(ipAddr, port, callback, state);
        }

        /// <summary>
        /// Not wrapped in try/catch, unlike Connect, so a failed asynchronous connect surfaces as
        /// an exception from the socket's EndConnect.
        /// </summary>
        public void EndConnect(IAsyncResult iar)
        {
            m_IOSocket.EndConnect(iar);
        }

        /// <summary>
        /// Returns null when there was no socket or everything succeeded; the finally block clears
        /// m_IOSocket even when Disconnect or Dispose throws.
        /// </summary>
        public string Disconnect()
        {
            string errorStr = null;

            if (m_IOSocket != null)
            {
                try
                {
                    if (m_IOSocket.Connected == true) m_IOSocket.Disconnect(false);
                    m_IOSocket.Dispose();
                }
                catch (Exception ex)
                {
                    errorStr = ex.Message;
                }
                finally { m_IOSocket = null; }
            }

            return errorStr;
        }

    }// class
}
