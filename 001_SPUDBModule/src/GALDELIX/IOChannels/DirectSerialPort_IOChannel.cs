/*
 * Runs a request and answer transport over a local serial port. The nested serializer turns a
 * connection string of the form type;port;baud;parity;stopbits, with optional line options after
 * it, into SerialPort settings. TryCreateFromConnectionString builds a channel from that string
 * without opening the port, while Connect opens it and tracks the connection state. Send writes in
 * chunks that fit the driver's output buffer, WaitAnswer polls until answer bytes arrive, and
 * ReceiveNext drains them. A port error other than a timeout marks the connection Broken, and
 * TryRestoreIOChannel closes the port and reconnects with the stored connection string.
 */
using System;
using System.IO.Ports;
using System.Threading;
using GALDELIX.DataIO;

namespace GALDELIX.IOChannels
{
    class DirectSerialPort_IOChannel : VK_IOchannel
    {
        private SerialPort m_SerialPort;

        /// <summary>
        /// Port settings captured in the constructor so that RestoreIOChannelParams can put them
        /// back after the I/O methods change the timeouts.
        /// </summary>
        private int m_ReadTimeout, m_WriteTimeout;
        private Handshake m_Handshake;
        private bool m_DtrEnable, m_RtsEnable;

#region RS232RS485SerializationInfo


        /// <summary>
        /// TryRestoreIOChannel only sleeps before reconnecting when the requested delay is at least
        /// this value; shorter delays reconnect at once.
        /// </summary>
        private const int C_TransactionDelayMax_MS = 10;

        //Дополнительное время в мс, которое не входит в таймаут приема ответа на запрос.
        //Нужно для того чтобы еще раз не выполнять транзакцию по таймауту в случае когда 
        //остатки предыдущего ответа поступили неожиданно поздно.
        private const int C_AdditionWaitAnswerTimeout_MS = 90;

        /// <summary>
        /// Base write timeout, also the sleep step in Send while the output buffer is full, and the
        /// extra time WaitAnswer adds to the caller's timeout.
        /// </summary>
        private const int C_WriteTimeout_MS = 100;
        /// <summary>
        /// Polling step in WaitAnswer, and the gap ReceiveNext allows between arriving bytes before
        /// it treats the answer as complete.
        /// </summary>
        private const int C_ReadCharToCharTimeout_MS = 50;

        internal class SerialPortSettingsSerializator
        {
            #region SerializationInfo

            private static readonly string S_RS232_Str = "RS232";
            private static readonly string S_RS422_Str = "RS422";
            /// <summary>
            /// Builds the connection string that TryDeserializeAndApplySettings reads back.
            /// </summary>
            public static string SerializeSettings(SerialPort sPort, bool isRS232)
            {
                // Takes the first letter of the Parity enum name, giving N, O, E, M or S, which
                // matches the letters the parser switches on.
                char parityChar = sPort.Parity.ToString()[0];
                // Any stop-bit setting other than Two, including OnePointFive, is written as '1'.
                char stopBitsChar = (sPort.StopBits == StopBits.Two) ? '2' : '1';
                string hsStr = string.Empty;
                // DTR and RTS flags are only written when there is no handshake, and RTS/CTS
                // handshake is written as its own option. Other handshake modes write no option.
                if (sPort.Handshake == Handshake.None)
                {
                    if (sPort.DtrEnable)
                    {
                        hsStr += ";DTR";
                    }
                    if (sPort.RtsEnable)
                    {
                        hsStr += ";RTS";
                    }
                }
                else if (sPort.Handshake == Handshake.RequestToSend)
                {
                    hsStr += ";RTSCTS";
                }

                // For example, an RS232 port COM3 at 9600 baud with no parity, one stop bit and
                // DTR on gives "RS232;COM3;9600;N;1;DTR".
                return string.Format("{5};{0};{1};{2};{3}{4}",
                    sPort.PortName, sPort.BaudRate, parityChar, stopBitsChar, hsStr, isRS232 ? S_RS232_Str : S_RS422_Str);
            }
            /// <summary>
            /// Returns false and leaves sPort untouched when there are fewer than five fields, when
            /// the parity or stop-bit field is not a single character, or when the baud rate is not
            /// a positive integer. isRS232 is then left true.
            /// </summary>
            public static bool TryDeserializeAndApplySettings(string serializedSettings, SerialPort sPort, out bool isRS232)
            {
                bool retValue = false;
                isRS232 = true;
                // Empty entries are removed, so doubled separators do not shift the field
                // positions.
                string[] splitted = serializedSettings.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                int baudRate;

                if (splitted.Length >= 5
                    && splitted[0].Length > 0
                    && splitted[1].Length > 0
                    && splitted[3].Length == 1
                    && splitted[4].Length == 1
                    && Int32.TryParse(splitted[2], out baudRate)
                    && baudRate > 0)
                {
                    retValue = true;
                    // Any type field other than exactly "RS232", including "RS422", gives a
                    // non-RS232 channel.
                    isRS232 = (splitted[0] == S_RS232_Str);
                    StopBits sBits = (splitted[4][0] == '2') ? StopBits.Two : StopBits.One;
                    Parity parity = Parity.None;
                    // An unrecognised parity letter falls back to Parity.None.
                    switch (splitted[3][0])
                    {
                        case 'E':
                            parity = Parity.Even;
                            break;
                        case 'M':
                            parity = Parity.Mark;
                            break;
                        case 'O':
                            parity = Parity.Odd;
                            break;
                        case 'S':
                            parity = Parity.Space;
                            break;
                        case 'N':
                            break;
                    }

                    sPort.PortName = splitted[1];
                    sPort.BaudRate = baudRate;
                    sPort.StopBits = sBits;
                    sPort.Parity = parity;
                    // Handshake and line flags are reset first, so options missing from the string
                    // end up off rather than keeping earlier port values.
                    sPort.Handshake = Handshake.None;
                    sPort.DtrEnable = false;
                    sPort.RtsEnable = false;

                    if (splitted.Length > 5)
                    {
                        // Options are only applied to RS232 and are ignored for other types.
                        // Unknown tokens are skipped. For example, "RS232;COM3;9600;N;1;DTR;RTS"
                        // turns on both DTR and RTS.
                        if (isRS232)
                        {
                            for (int j = 5; j < splitted.Length; j++)
                            {
                                switch (splitted[j])
                                {
                                    case "DTR": sPort.DtrEnable = true; break;
                                    case "RTS": sPort.RtsEnable = true; break;
                                    case "RTSCTS": //DTR must be Off in RTSCTS mode
                                        sPort.Handshake = Handshake.RequestToSend; break;
                                }
                            }
                        }
                    }
                }
                return retValue;
            }
            #endregion SerializationInfo
        }
#endregion RS232RS485SerializationInfo
        /// <summary>
        /// Wraps a port that has already been configured. The current timeouts and handshake are
        /// saved, and DTR and RTS are saved only when there is no handshake, because
        /// RestoreIOChannelParams only restores them in that case.
        /// </summary>
        public DirectSerialPort_IOChannel(SerialPort openedSerialPort, bool isRS232)
            : base(((isRS232) ? IOChannelType.SerialPort_RS232 : IOChannelType.SerialPort_RS422), 50, true, true)
        {
            m_SerialPort = openedSerialPort;
            m_ReadTimeout = m_SerialPort.ReadTimeout;
            m_WriteTimeout = m_SerialPort.WriteTimeout;
            m_Handshake = m_SerialPort.Handshake;

            if (m_Handshake == Handshake.None)
            {
                m_DtrEnable = m_SerialPort.DtrEnable;
                m_RtsEnable = m_SerialPort.RtsEnable;
            }

            // The handshake is cleared for non-RS232 after it has been saved, so the saved value
            // is still the one the port came with.
            if (!isRS232)
            {
                m_SerialPort.Handshake = Handshake.None;
            }

        }
        /// <summary>
        /// Returns null when the string does not parse, and disposes the unused SerialPort in that
        /// case. The port is not opened here, and the connection string is kept for later
        /// reconnects.
        /// </summary>
        public static DirectSerialPort_IOChannel TryCreateFromConnectionString(string connStr, bool isRS232, out string errorOpenStr)
        {
            errorOpenStr = null;
            DirectSerialPort_IOChannel cpmdLineSerialport = null;

            SerialPort sp = new SerialPort();
            if (SerialPortSettingsSerializator.TryDeserializeAndApplySettings(connStr, sp, out isRS232))
            {
                // These timeouts are set before construction, so the constructor saves them as the
                // values that RestoreIOChannelParams restores.
                sp.WriteTimeout = C_WriteTimeout_MS;
                sp.ReadTimeout = 300;
                cpmdLineSerialport = new DirectSerialPort_IOChannel(sp, isRS232);
                cpmdLineSerialport.m_RemoteEndPoint = connStr;
            }
            else
            {
                sp.Dispose();
            }

            return cpmdLineSerialport;
        }

        /// <summary>
        /// Replaces the current port with a new one built from _connStr and returns null on success
        /// or an error message on failure.
        /// </summary>
        public string Connect(string _connStr)
        {
            m_RemoteEndPoint = _connStr;
            string errorOpen = null;
            m_SerialPort = new SerialPort();

            bool isRS232;
            // On a parse failure an error message is returned and the port is dropped, so a null
            // return means the port is open.
            if (SerialPortSettingsSerializator.TryDeserializeAndApplySettings(_connStr, m_SerialPort, out isRS232))
            {
                m_RemoteEndPoint = _connStr;
                DirectSerialPort_IOChannel channel = new DirectSerialPort_IOChannel(m_SerialPort, ChannelType == IOChannelType.SerialPort_RS232);

                try
                {
                    // A reconnect started by TryRestoreIOChannel keeps the ReConnect state until
                    // the open succeeds.
                    if (m_ConnectionState != ConnectionStateEnum.ReConnect) m_ConnectionState = ConnectionStateEnum.Connecting;
                    m_SerialPort.Open();
                    m_ConnectionState = ConnectionStateEnum.Connected;
                }
                catch (Exception err)
                {
                    errorOpen = err.Message;
                }

                // When the open fails, the port is disposed and the field set to null, so a later
                // TryRestoreIOChannel goes straight to a new Connect.
                if (!String.IsNullOrEmpty(errorOpen))
                {
                    m_ConnectionState = ConnectionStateEnum.NotConnected;
                    m_SerialPort.Dispose();
                    m_SerialPort = null;
                }
            }
            else
            {
                errorOpen = "Неверная строка параметров канала";
                m_ConnectionState = ConnectionStateEnum.NotConnected;
                m_SerialPort.Dispose();
                m_SerialPort = null;
            }
            return errorOpen;
        }

        /// <summary>
        /// Puts back the timeouts and handshake saved in the constructor. DTR and RTS are only
        /// restored when there was no handshake, matching what the constructor saved.
        /// </summary>
        public void RestoreIOChannelParams()
        {
            m_SerialPort.ReadTimeout = m_ReadTimeout;
            m_SerialPort.WriteTimeout = m_WriteTimeout;
            m_SerialPort.Handshake = m_Handshake;
            if (m_Handshake == Handshake.None)
            {
                m_SerialPort.DtrEnable = m_DtrEnable;
                m_SerialPort.RtsEnable = m_RtsEnable;
            }
            else
            {
                m_SerialPort.Handshake = m_Handshake;
            }
        }
        /// <summary>
        /// Returns null on a clean close. Otherwise it returns an error message, with messages from
        /// Close and Dispose joined by ';'.
        /// </summary>
        public override string CloseChannelAndDispose()
        {
            string errorClose = null;
            if (m_SerialPort != null)
            {
                // Close and Dispose sit in separate try blocks, so a failing Close still lets
                // Dispose run.
                try { m_SerialPort.Close(); }
                catch (Exception err) { errorClose = err.Message; }

                try { m_SerialPort.Dispose(); }
                catch (Exception err)
                {
                    if (errorClose == null) errorClose = err.Message;
                    else
                    {
                        errorClose += ';'; errorClose += err.Message;
                    }
                }
            }
            else if (m_RemoteEndPoint != null)
            {
                // When there is no port, the message tells apart a channel that was closed from
                // one that never had a connection string.
                errorClose = "Канал " + m_RemoteEndPoint + " уже закрыт";
            }
            else
            {
                errorClose = "Канал не инициализировался";
            }
            // The field is cleared in every branch, so a second call reports the channel as
            // already closed instead of touching a disposed port.
            m_SerialPort = null;
            return errorClose;
        }
        /// <summary>
        /// Closes any open port, waits if asked, and reconnects with the stored connection string.
        /// Messages from closing and connecting are joined by ';', and null means success.
        /// </summary>
        public override string TryRestoreIOChannel(int delayBeforeConnect_MS)
        {
            string retMsg = null;
            if (m_SerialPort != null)
            {
                retMsg = CloseChannelAndDispose();
                m_SerialPort = null;
            }
            if (m_SerialPort == null)
            {
                if (string.IsNullOrEmpty(m_RemoteEndPoint))
                    retMsg = "Не задан канал связи";
                else
                {
                    string ss = null;
                    // Setting ReConnect before Connect makes Connect keep this state instead of
                    // switching to Connecting.
                    m_ConnectionState = ConnectionStateEnum.ReConnect;
                    if (delayBeforeConnect_MS >= C_TransactionDelayMax_MS) MakeSleep_FineWSHT_ms(delayBeforeConnect_MS);
                    // When the channel is no longer in work, no connect is attempted and a message
                    // is returned instead.
                    if (mv_InWork)
                        ss = Connect(m_RemoteEndPoint);
                    else ss = "Работа канала запрещена";

                    if (!String.IsNullOrEmpty(ss))
                    {
                        if (retMsg == null) retMsg = ss;
                        else
                        {
                            retMsg += ';'; retMsg += ss;
                        }
                    }
                }
            }
            return retMsg;
        }
        /// <summary>
        /// Reports 0 unless the port exists and is Connected. A failure while querying the driver
        /// marks the connection Broken and also reports 0.
        /// </summary>
        public override int AvailableBytesCount
        {
            get
            {
                int cnt = 0;
                if (m_SerialPort != null && m_ConnectionState == ConnectionStateEnum.Connected)
                {
                    try { cnt = m_SerialPort.BytesToRead; }
                    catch { m_ConnectionState = ConnectionStateEnum.Broken; }
                }
                return cnt;
            }
        }
        /// <summary>
        /// Input is only discarded on a Connected port, and a driver failure marks the connection
        /// Broken.
        /// </summary>
        public override void ClearRxBuffer()
        {
            if (m_SerialPort != null && m_ConnectionState == ConnectionStateEnum.Connected)
                try { m_SerialPort.DiscardInBuffer(); }
                catch { m_ConnectionState = ConnectionStateEnum.Broken; }
        }

        /// <summary>
        /// Returns the number of bytes handed to the driver. A short count comes with a timeout
        /// message, and -1 means the channel stopped working mid-write.
        /// </summary>
        public override int Send(byte[] dataBuf, int offset, int bytesToWrite, int additionalWriteTimeoutMS, out string errorStr)
        {
            errorStr = null;
            int writeUnitSize, writedCnt = 0, portBufferDelayCnt = 0, writeCnt;
            try
            {
                // The extra time asked for by the caller is added to the base write timeout for
                // each Write call.
                m_SerialPort.WriteTimeout = additionalWriteTimeoutMS + C_WriteTimeout_MS;
                do
                {
                    // Only as many bytes as the driver's output buffer has free space for are
                    // written on each pass, so a large block goes out in several chunks.
                    writeUnitSize = m_SerialPort.WriteBufferSize - m_SerialPort.BytesToWrite;
                    if (writeUnitSize > 0)
                    {
                        portBufferDelayCnt = 0;
                        writeCnt = ((bytesToWrite - writedCnt) > writeUnitSize) ? writeUnitSize : (bytesToWrite - writedCnt);
                        m_SerialPort.Write(dataBuf, offset + writedCnt, writeCnt);
                        writedCnt += writeCnt;
                    }
                    else
                    {
                        // The wait counter resets whenever space frees up. For example, with
                        // additionalWriteTimeoutMS 0 the counter reaches 100 and then 200 before
                        // 200 > 100 ends the loop, so up to about 200 ms is spent with a full
                        // buffer.
                        if (portBufferDelayCnt > C_WriteTimeout_MS + additionalWriteTimeoutMS) break;
                        Thread.Sleep(C_WriteTimeout_MS);
                        portBufferDelayCnt += C_WriteTimeout_MS;
                    }

                } while (writedCnt < bytesToWrite && mv_InWork);
                if (writedCnt < bytesToWrite)
                {
                    if (mv_InWork) errorStr = "Превышен таймаут ожидания записи из-за переполнения буфера";
                    else
                    {
                        errorStr = "Компонент завершает работу";
                        writedCnt = -1;
                    }
                }

            }
            catch (Exception err)
            {
                // A TimeoutException sets no error and leaves the state unchanged, and the return
                // value then excludes the chunk whose write timed out.
                if (!(err is TimeoutException))
                {
                    errorStr = err.Message; m_ConnectionState = ConnectionStateEnum.Broken;
                }
            }
            return writedCnt;

        }
        /// <summary>
        /// Only waits for data and does not read it. The port is polled every 50 ms until bytes
        /// arrive, the channel stops working or the budget runs out, and the count then available
        /// is returned, which may be 0.
        /// </summary>
        public override int WaitAnswer(int waitAnswerTimeoutMS, out string errorStr)
        {
            errorStr = null;
            int availableBytes = 0;

            try
            {
                m_SerialPort.ReadTimeout = 500;

                // For example, waitAnswerTimeoutMS 200 gives a budget of 300 ms, which is at most
                // six 50 ms sleeps.
                int waitTimeout = C_WriteTimeout_MS + waitAnswerTimeoutMS;
                while (mv_InWork && m_SerialPort.BytesToRead == 0 && waitTimeout > 0)
                {
                    Thread.Sleep(C_ReadCharToCharTimeout_MS);
                    waitTimeout -= C_ReadCharToCharTimeout_MS;
                }
                availableBytes = m_SerialPort.BytesToRead;
            }
            catch (Exception err)
            {
                if (!(err is TimeoutException))
                {
                    errorStr = err.Message;
                    m_ConnectionState = ConnectionStateEnum.Broken;
                }
            }
            return availableBytes;
        }
        /// <summary>
        /// Reads until bytesToRead bytes are collected, the channel stops working, or no new byte
        /// arrives within the inter-character gap, and returns the count read.
        /// </summary>
        public override int ReceiveNext(byte[] dataBuf, int offset, int bytesToRead, int additionalTimeoutMS, out string errorStr)
        {
            errorStr = null;
            int recBytesCnt = 0;

            try
            {
                m_SerialPort.ReadTimeout = 500;
                int bytesInPortBuffer = m_SerialPort.BytesToRead;

                int readed;
                do
                {
                    // Each read asks only for what is already buffered, capped by what is still
                    // needed, so Read does not block waiting for bytes.
                    int notReadedInBuffer = (bytesInPortBuffer < bytesToRead - recBytesCnt) ? bytesInPortBuffer : (bytesToRead - recBytesCnt);
                    readed = m_SerialPort.Read(dataBuf, offset + recBytesCnt, notReadedInBuffer);
                    recBytesCnt += readed;

                    bytesInPortBuffer = m_SerialPort.BytesToRead;
                    // When the driver buffer empties before the answer is complete, a short wait
                    // checks whether more bytes are still on the way.
                    if (bytesInPortBuffer == 0 && recBytesCnt < bytesToRead)
                    {
                        int waitTimeout = C_ReadCharToCharTimeout_MS;
                        do
                        {
                            // With the 50 ms gap the step is always 20 ms, so the gap ends after
                            // three sleeps, about 60 ms, at which point the outer loop stops.
                            int waitStep = (waitTimeout < 200) ? 20 : C_WriteTimeout_MS;
                            Thread.Sleep(waitStep);
                            waitTimeout -= waitStep;
                            bytesInPortBuffer = m_SerialPort.BytesToRead;
                        } while (mv_InWork && bytesInPortBuffer == 0 && waitTimeout > 0);
                    }
                } while (mv_InWork && bytesInPortBuffer > 0 && recBytesCnt < bytesToRead);
            }
            catch (Exception err)
            {
                if (!(err is TimeoutException))
                {
                    errorStr = err.Message; m_ConnectionState = ConnectionStateEnum.Broken;
                }
            }
            return recBytesCnt;
        }     
    }
}
