/*
 * Serves remote calibration requests over TCP. One background thread accepts connections and
 * starts a background thread for each client. That thread reads a 20-byte header, checks the frame
 * length and reads the rest of the frame. ProcessRequest then passes the frame to the event
 * handler and builds the answer frame, which is written back before the next request is read. The
 * client and thread lists are shared between threads under a lock on m_Clients. Shutdown is
 * BeginStop followed by polling CheckStopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SPUDBModule.SPUCalibrate
{
    delegate void RemoteControlRcvRequestDLG(object sender, RemoteControlCommand e);

    /// <summary>
    /// Сервер удалённого управления калибровкой (TCP). Каждый запрос и ответ - кадр с заголовком
    /// из 20 байт, за ним данные:
    ///   0..3   длина всего кадра, UInt32, младший байт первым (не меньше 20);
    ///   4..11  номер запроса, ответ повторяет его;
    ///   12..17 нули;
    ///   18     в ответе: 0 - данные, 1 - текст ошибки (UTF-8); в запросе 0;
    ///   19     код функции, ответ повторяет его.
    /// Запросы одного соединения обрабатываются по очереди, событие RemoteControlRcvRequest
    /// вызывается в потоке соединения.
    /// </summary>
    class RemoteControl
    {
        public const int C_HeaderSize = 20;
        /// <summary>
        /// Caps the request size, and is also the size of the buffer the answer is built in.
        /// </summary>
        private const int C_MaxFrameSize = 0x10000;

        public event RemoteControlRcvRequestDLG RemoteControlRcvRequest;

        private TcpListener m_Listener;
        private Thread m_AcceptThread;
        private readonly List<TcpClient> m_Clients = new List<TcpClient>();
        private readonly List<Thread> m_Threads = new List<Thread>();
        /// <summary>
        /// Stop flag read by the accept thread and all client threads.
        /// </summary>
        private volatile bool mv_Stop;

        /// <summary> Локальная точка, на которой принимаются соединения (после Start) </summary>
        public IPEndPoint LocalEndPoint { get { return m_Listener == null ? null : (IPEndPoint)m_Listener.LocalEndpoint; } }

        /// <summary>
        /// Clears the stop flag, so the same object can start again after a stop.
        /// </summary>
        public void Start(IPEndPoint localEP)
        {
            mv_Stop = false;
            m_Listener = new TcpListener(localEP);
            m_Listener.Start();
            m_AcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "RemoteControl accept" };
            m_AcceptThread.Start();
        }

        /// <summary> Закрывает приём и соединения, не дожидаясь потоков (затем CheckStopped) </summary>
        public void BeginStop()
        {
            // The flag is set before the listener stops, so the accept loop ends once
            // AcceptTcpClient fails.
            mv_Stop = true;
            if (m_Listener != null)
                m_Listener.Stop();
            // Closing the sockets unblocks pending reads, so client threads leave through an
            // exception or a failed read.
            lock (m_Clients)
            {
                foreach (var c in m_Clients)
                    c.Close();
            }
        }

        /// <summary>
        /// True only when the accept thread has ended and no client thread is alive. Client threads
        /// remove themselves from the list as they finish.
        /// </summary>
        public bool CheckStopped()
        {
            if (m_AcceptThread != null && m_AcceptThread.IsAlive)
                return false;
            lock (m_Clients)
            {
                foreach (var t in m_Threads)
                    if (t.IsAlive)
                        return false;
            }
            return true;
        }

        private void AcceptLoop()
        {
            while (!mv_Stop)
            {
                TcpClient client;
                try
                {
                    client = m_Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Any accept failure ends the loop, including the one caused by BeginStop.
                    return;
                }
                client.NoDelay = true;
                var t = new Thread(() => ServeClient(client)) { IsBackground = true, Name = "RemoteControl client" };
                // Registered before the thread starts, so the thread's final Remove always finds
                // its entries.
                lock (m_Clients)
                {
                    m_Clients.Add(client);
                    m_Threads.Add(t);
                }
                t.Start();
            }
        }

        private void ServeClient(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[C_HeaderSize];
                while (!mv_Stop && ReadExactly(stream, header, 0, C_HeaderSize))
                {
                    // BitConverter follows machine byte order, which matches the low-byte-first
                    // length on little-endian machines.
                    int frameSize = BitConverter.ToInt32(header, 0);
                    // A length outside 20..65536 drops the connection. For example, 10 or 70000
                    // closes it.
                    if (frameSize < C_HeaderSize || frameSize > C_MaxFrameSize)
                        break;
                    byte[] rcv = new byte[frameSize];
                    // Copies the header in so the handler sees the whole frame. The remaining
                    // frameSize-20 bytes are read after it.
                    Buffer.BlockCopy(header, 0, rcv, 0, C_HeaderSize);
                    if (!ReadExactly(stream, rcv, C_HeaderSize, frameSize - C_HeaderSize))
                        break;
                    byte[] answer = ProcessRequest(rcv);
                    stream.Write(answer, 0, answer.Length);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
                lock (m_Clients)
                {
                    m_Clients.Remove(client);
                    m_Threads.Remove(Thread.CurrentThread);
                }
            }
        }

        /// <summary> Вызывает обработчик и собирает кадр ответа </summary>
        private byte[] ProcessRequest(byte[] rcv)
        {
            byte[] ans = new byte[C_MaxFrameSize];
            // The handler reads the request data after the header and writes answer data into the
            // buffer from offset 20.
            var cmd = new RemoteControlCommand(rcv, C_HeaderSize, rcv.Length - C_HeaderSize, ans, C_HeaderSize);
            RemoteControlRcvRequestDLG h = RemoteControlRcvRequest;
            try
            {
                if (h == null)
                    cmd.AnswerErrorStr = "Нет обработчика запросов";
                else
                    h(this, cmd);
            }
            catch (Exception ex)
            {
                cmd.AnswerErrorStr = ex.Message;
            }
            int size;
            if (cmd.AnswerErrorStr != null)
            {
                // Error text is encoded as UTF-8 after the header, so the frame size is 20 plus
                // the byte count, and byte 18 marks it as an error.
                size = C_HeaderSize + Encoding.UTF8.GetBytes(cmd.AnswerErrorStr, 0, cmd.AnswerErrorStr.Length, cmd.BufForAnswerData, C_HeaderSize);
                cmd.BufForAnswerData[18] = 1;
            }
            else
            {
                size = C_HeaderSize + cmd.AnswerDataSize;
                cmd.BufForAnswerData[18] = 0;
            }
            byte[] frame = cmd.BufForAnswerData;
            // Completes the header by writing the size, copying request bytes 4..11, zeroing bytes
            // 12..17 and echoing the function code. The frame is then cut to its size.
            Buffer.BlockCopy(BitConverter.GetBytes(size), 0, frame, 0, 4);
            Buffer.BlockCopy(rcv, 4, frame, 4, 8);
            Array.Clear(frame, 12, 6);
            frame[19] = rcv[19];
            Array.Resize(ref frame, size);
            return frame;
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked. Returns false if the stream ends
        /// first, for example when the peer closes in mid-header.
        /// </summary>
        private static bool ReadExactly(Stream s, byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int n = s.Read(buf, offset, count);
                if (n <= 0)
                    return false;
                offset += n;
                count -= n;
            }
            return true;
        }
    }
}
