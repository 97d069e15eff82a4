/*
 * Wraps a TCP socket as an I/O channel of LAN or Internet type, using connection strings of the
 * form "address,port", where address is "localhost" or an IP literal. A channel either connects
 * outward through Connect, or listens through WaitConnection, which returns a new channel built
 * around the accepted socket. The byte transfer itself is handed to the VK_TcpSocket_Common held
 * in m_TcpChannel. Send and WaitAnswer return 0 and mark the state Broken or NotConnected when
 * that inner channel is missing or not ready. TryRestoreIOChannel reconnects with the
 * m_RemoteEndPoint string that Connect stored, and mv_InWork, which BeginCloseChannel clears, ends
 * the listen loop.
 */
using System;
using GALDELIX.DataIO;
using System.Net;
using System.Net.Sockets;

namespace GALDELIX.IOChannels
{
	internal class TCP_IOChannel : VK_IOchannel
	{
		private VK_TcpSocket_Common m_TcpChannel;
		private Socket m_SrvSock;
		private IPEndPoint m_remoteEP;
		private bool m_isLan = true;
		/// <summary>
		/// Stores the endpoint only; no socket is opened here.
		/// </summary>
		public TCP_IOChannel(IPEndPoint remoteEP, bool isLan) : base(isLan ? IOChannelType.LAN : IOChannelType.Internet, isLan ? 10 : 15000,0,true,true)
		{
			m_remoteEP = remoteEP;
			m_isLan = isLan;
		}
		
		/// <summary>
		/// Wraps a socket that is already open, such as one returned by Accept, and takes the
		/// initial state from its Connected flag.
		/// </summary>
		public TCP_IOChannel(Socket _IOSocket, bool _IsOutConnection, bool isLan) : base(isLan ? IOChannelType.LAN : IOChannelType.Internet, isLan ? 10 : 15000, 0, false, false)
		{
			m_TcpChannel = new VK_TcpSocket_Common(_IOSocket, _IsOutConnection, isLan);
			m_isLan = isLan;
			this.m_ConnectionState = _IOSocket.Connected ? ConnectionStateEnum.Connected : ConnectionStateEnum.NotConnected;
			this.m_RemoteEndPoint = _IOSocket.RemoteEndPoint.ToString();
		}
		
		public static TCP_IOChannel TryCreateFromConnectionString(string connStr, out string errorOpenStr)
		{
			TCP_IOChannel retVal = null;
			errorOpenStr = null;
			string[] tcpConnString = connStr.Split(new char[1] { ',' });
			int port = 0;
			if (tcpConnString.Length >= 2 && int.TryParse(tcpConnString[1], out port))
			{
				IPAddress adri = null;
				if(tcpConnString[0] == "localhost")
				{
					adri = IPAddress.Loopback;
				}
				else if(!IPAddress.TryParse(tcpConnString[0], out adri))
				{
					adri = null;
				}
				if (adri != null)
				{
					retVal = new TCP_IOChannel(new IPEndPoint(adri, port), tcpConnString.Length > 2 && tcpConnString[2] != "INTERNET");
				}
			}
			return retVal;
		}
		
		public string Connect(string _connStr)
		{
			// Stored before parsing, so TryRestoreIOChannel can retry with it even if this attempt
			// fails.
			m_RemoteEndPoint = _connStr;
			string errorOpenStr = null;
			string[] tcpConnString = _connStr.Split(new char[] {','});
			Socket remSoc = null;
			try
			{
				int port;
				if (tcpConnString.Length >= 2 && int.TryParse(tcpConnString[1], out port))
				{
					IPAddress adri = null;
					if(tcpConnString[0] == "localhost")
					{
						adri = IPAddress.Loopback;
					}
					else if(!IPAddress.TryParse(tcpConnString[0], out adri))
					{
						adri = null;
					}
					if(adri != null)
					{
						// Keeps the ReConnect state that TryRestoreIOChannel set while the attempt
						// runs.
						if(m_ConnectionState != ConnectionStateEnum.ReConnect)
							m_ConnectionState = ConnectionStateEnum.Connecting;
						remSoc = new Socket(adri.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
						remSoc.Connect(adri, port);
						m_ConnectionState = ConnectionStateEnum.Connected;
						m_TcpChannel = new VK_TcpSocket_Common(remSoc, true, this.m_isLan);
					}
				}
			}
			catch(Exception ex)
			{
				errorOpenStr = ex.Message;
			}
			// A malformed string leaves remSoc null without throwing, so a message is built here
			// instead.
			if(remSoc == null && string.IsNullOrEmpty(errorOpenStr))
				errorOpenStr = "Неверная строка подключения: " + _connStr;
			if(!string.IsNullOrEmpty(errorOpenStr))
			{
				m_ConnectionState = ConnectionStateEnum.NotConnected;
				// Disposes a socket that was created but failed to connect.
				if(remSoc != null)
				{
					remSoc.Dispose();
				}
			}
			return errorOpenStr;
		}
		
		public TCP_IOChannel WaitConnection(string _connStr, out string errorStr)
		{
			TCP_IOChannel retVal = null;
			m_RemoteEndPoint = string.Empty;
			errorStr = null;
			string[] tcpConnString = _connStr.Split(new char[1] { ',' });
			try
			{
				IPAddress adri;
				int port;
				// Unlike Connect, "localhost" is not accepted here; the address must be an IP
				// literal.
				if (tcpConnString.Length >= 2 && IPAddress.TryParse(tcpConnString[0], out adri) && int.TryParse(tcpConnString[1], out port))
				{
					m_ConnectionState = ConnectionStateEnum.WaitConnection;
					
					m_SrvSock = new Socket(adri.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					
					m_SrvSock.Bind(new IPEndPoint(adri, port));
					m_SrvSock.Listen(10);
					
					do
					{
						// Polls with a 200000-microsecond (200 ms) timeout, so clearing mv_InWork
						// stops the wait within about that time. The do-while polls at least once
						// even when mv_InWork is already false.
						if (m_SrvSock.Poll(200000, SelectMode.SelectRead))
						{
							retVal = new TCP_IOChannel(m_SrvSock.Accept(), false, m_isLan);
							break;
						}
					}
					while (mv_InWork);
				   	
					// Closes the listener after one accept or after cancellation, so each call
					// yields at most one connection.
					m_SrvSock.Close();
				}
			}
			catch(Exception ex)
			{
				errorStr = ex.Message;
			}
			if (!string.IsNullOrEmpty(errorStr))
			{
				m_ConnectionState = ConnectionStateEnum.NotConnected;
			}
			return retVal;
		}
		
		/// <summary>
		/// Only signals shutdown: it disables the inner channel and closes the listener, which ends
		/// a pending WaitConnection. Disposal is left to CloseChannelAndDispose.
		/// </summary>
		public override void BeginCloseChannel()
		{
			if(m_TcpChannel != null)
			{
				m_TcpChannel.WorkEnable = false;
			}
			if (m_SrvSock != null)
			{
				m_SrvSock.Close();
				m_SrvSock = null;
			}
			mv_InWork = false;
		}
		
		/// <summary>
		/// Returns a message even when there is nothing to close. A null m_RemoteEndPoint gives the
		/// "not initialised" text, and an empty one gives "already closed".
		/// </summary>
		public override string CloseChannelAndDispose()
		{
			mv_InWork = false;
			string errMsg = null;
			if (m_TcpChannel != null)
			{
				errMsg = m_TcpChannel.CloseChannelAndDispose();
			}
			else if (m_RemoteEndPoint != null)
			{
				errMsg = "Канал " + m_RemoteEndPoint + " уже закрыт";
			}
			else
				errMsg = "Канал не инициализировался";
			m_TcpChannel = null;
			return errMsg;
		}
		
		
		
		public override string TryRestoreIOChannel(int  delayBeforeConnect_MS)
		{
			CloseChannelAndDispose();
			string errorToStr = null;
			if (string.IsNullOrEmpty(m_RemoteEndPoint))
			{
				errorToStr = "Не задан канал связи";
			}
			else
			{

				string connErr = null;
				
				m_ConnectionState = ConnectionStateEnum.ReConnect;
				// Delays under 10 ms are skipped.
				if (delayBeforeConnect_MS >= 10)
				{
					MakeSleep_FineWSHT_ms(delayBeforeConnect_MS);
				}

				// Re-enables work, because CloseChannelAndDispose cleared mv_InWork just above.
				mv_InWork = true;
				if (mv_InWork)
				{
					connErr = Connect(m_RemoteEndPoint);
				}
				else connErr = "Работа канала запрещена";
				
				if (!string.IsNullOrEmpty(connErr))
				{
					errorToStr = connErr;
				}
				else
				{
					errorToStr = null;
				}
				
			}
			return errorToStr;
		}
		
		/// <summary>
		/// If clearing the buffer throws, the channel is marked Broken and the exception is not
		/// passed on.
		/// </summary>
		public override void ClearRxBuffer()
		{
			if(m_TcpChannel != null && m_ConnectionState == ConnectionStateEnum.Connected)
			{
				try
				{
					string emsg;
					m_TcpChannel.ClearRxBuffer(out emsg);
				}
				catch
				{
					m_ConnectionState = ConnectionStateEnum.Broken;
				}
			}
		}
		
		public override int Send(byte[] dataBuf, int offset, int bytesToWrite, int additionalWriteTimeoutMS, out string errorStr)
		{
			errorStr = null;
			int trbts = 0;
			if(m_TcpChannel != null)
			{
				if (m_TcpChannel.ChannelReady)
				{
					trbts = m_TcpChannel.SendData(dataBuf, offset, bytesToWrite, additionalWriteTimeoutMS, out errorStr);
				}
				else m_ConnectionState = ConnectionStateEnum.Broken;
			}
			else
				m_ConnectionState = ConnectionStateEnum.NotConnected;
			return trbts;
		}
		
		public override int WaitAnswer(bool useOnlyThisTime, int waitAnswerTimeoutMS, out string errorStr)
		{
			errorStr = null;
			int retVal = 0;
			if (m_TcpChannel != null)
			{
				if (m_TcpChannel.ChannelReady)
				{
					retVal = m_TcpChannel.WaitAnswer(useOnlyThisTime, waitAnswerTimeoutMS, out errorStr);
					// Zero bytes while the inner channel is no longer ready counts as a lost
					// connection. Zero bytes on a ready channel leaves the state unchanged.
					if (retVal == 0 && !m_TcpChannel.ChannelReady)
						m_ConnectionState = ConnectionStateEnum.Broken;
				}
				else m_ConnectionState = ConnectionStateEnum.Broken;
			}
			else m_ConnectionState = ConnectionStateEnum.NotConnected;
			return retVal;
		}
		
		public override int ReceiveNext(byte[] dataBuf, int offset, int bytesToRead, int additionalTimeoutMS, out string errorStr)
		{
			errorStr = null;
			// Unlike Send and WaitAnswer, this method does not change the connection state.
			if (m_TcpChannel == null) return 0;
			return m_TcpChannel.ReceiveData(dataBuf, offset, bytesToRead,additionalTimeoutMS, out errorStr);
		}
	}
}
