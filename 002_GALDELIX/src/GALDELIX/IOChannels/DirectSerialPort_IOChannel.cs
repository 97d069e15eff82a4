/*
 * Runs a serial port, RS-232 or RS-422, as an I/O channel configured from a semicolon-separated
 * connection string. SerialPortOptions turns that string into port settings and back, compares
 * settings and applies them to a SerialPort; TryCreateFromConnectionString and Connect use it to
 * build the port. Send writes in chunks that fit the driver's free output buffer. WaitAnswer
 * sleeps on a monitor that the DataReceived handler pulses until bytes arrive, and ReceiveNext
 * then drains them, ending after a short silent gap. Non-timeout failures mark the connection
 * Broken, TryRestoreIOChannel closes and reconnects, and every loop stops once mv_InWork turns
 * false.
 */
using System;
using System.IO.Ports;
using System.Threading;

using GALDELIX.DataIO;

namespace GALDELIX.IOChannels
{
    class DirectSerialPort_IOChannel : VK_IOchannel
    {
        /// <summary>
        /// Also passed to the base constructor; TryRestoreIOChannel skips any reconnect delay
        /// shorter than this.
        /// </summary>
        const int C_TransactionDelayMax_MS = 10;
        const int C_AdditionWaitAnswerTimeout_MS = 90;

        int m_ReadTimeout;
        int m_WriteTimeout;
        /// <summary>
        /// Used as the port's write timeout when a port is built, and as the base of the wait
        /// budget in Send when the output buffer stays full.
        /// </summary>
        const int C_WriteTimeout_MS = 1000; // обязательное значение таймаута на запись порта

        /// <summary>
        /// Starting gap budget in ReceiveNext: once it is used up with no new bytes, the reply
        /// counts as complete.
        /// </summary>
        const int C_ReadCharToCharTimeout_MS = 50;

        /// <summary>
        /// These three hold the line settings seen at construction so RestoreIOChannelParams can
        /// put them back. DTR and RTS are saved only when there is no handshake.
        /// </summary>
        Handshake m_Handshake;
        bool m_DtrEnable;
        bool m_RtsEnable;

        /// <summary>
        /// Lock shared by the DataReceived handler, which pulses it, and WaitAnswer, which waits on
        /// it.
        /// </summary>
        object m_DataReceivedMutex = new object();

        internal class SerialPortOptions
        {
            public int BaudRate = 115200;
            public Parity Parity;
            public StopBits StopBits = StopBits.Two;
            public Handshake Handshake;
            public bool RtsOn;
            public bool DtrOn;

            public bool IsRS232;

            /// <summary>
            /// Both sides must be non-null, so two null references compare unequal. Handshake, RTS
            /// and DTR only count for RS-232; RS-422 settings that differ only in them are equal.
            /// </summary>
            public static bool operator ==(SerialPortOptions l, SerialPortOptions r)
            {
                bool isEqual = !object.ReferenceEquals(l, null) && !object.ReferenceEquals(r, null) && l.IsRS232 == r.IsRS232;
                if (isEqual)
                {
                    isEqual = l.BaudRate == r.BaudRate && l.Parity == r.Parity && l.StopBits == r.StopBits;

                    if (isEqual && l.IsRS232)
                    {
                        isEqual = (l.Handshake == r.Handshake && l.RtsOn == r.RtsOn && l.DtrOn == r.DtrOn);
                    }
                }
                return isEqual;
            }

            public static bool operator !=(SerialPortOptions l, SerialPortOptions r)
            {
                bool isEqual = !object.ReferenceEquals(l, null) && !object.ReferenceEquals(r, null) && l.IsRS232 == r.IsRS232;
                if (isEqual)
                {
                    isEqual = l.BaudRate == r.BaudRate && l.Parity == r.Parity && l.StopBits == r.StopBits;

                    if (isEqual && l.IsRS232)
                    {
                        isEqual = (l.Handshake == r.Handshake && l.RtsOn == r.RtsOn && l.DtrOn == r.DtrOn);
                    }
                }
                return !isEqual;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is SerialPortOptions)) return false;
                else return this == (SerialPortOptions)obj;
            }

            /// <summary>
            /// Hashes the same fields that == compares, split the same way by IsRS232, so equal
            /// options give equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                if (IsRS232)
                {
                    return String.Format("{0}{1}{2}{3}{4}{5}{6}", BaudRate, Parity, StopBits, IsRS232, Handshake, RtsOn, DtrOn).GetHashCode();
                }
                else
                {
                    return String.Format("{0}{1}{2}{3}", BaudRate, Parity, StopBits, IsRS232).GetHashCode();
                }
            }
            static readonly string S_RS232_Str = "RS232";
            static readonly string S_RS422_Str = "RS422";

            public static string SerializeSettings(string portName, SerialPortOptions portOptions)
            {
                // The first letter of the Parity name: N, O, E, M or S. Any stop-bit value other
                // than Two is written as 1.
                Char cParity = portOptions.Parity.ToString()[0];
                Char cStopBit = (portOptions.StopBits == StopBits.Two) ? '2' : '1';
                string signalsStr = string.Empty;
                if (portOptions.IsRS232)
                {
                    if (portOptions.DtrOn)
                        signalsStr += ";DTR";
                    if (portOptions.Handshake == Handshake.None)
                    {
                        if (portOptions.RtsOn)
                            signalsStr += ";RTS";
                    }
                    else if (portOptions.Handshake == Handshake.RequestToSend)
                    {
                        signalsStr += ";RTSCTS";
                    }
                }

                // Output order is kind;port;baud;parity;stop, then the signals. Example: RS-232 on
                // COM3 at 9600, even parity, two stop bits, DTR on, no handshake and RTS on gives
                // "RS232;COM3;9600;E;2;DTR;RTS". Signal flags are never emitted for RS-422.
                return String.Format("{5};{0};{1};{2};{3}{4}", portName, portOptions.BaudRate, cParity, cStopBit, signalsStr, portOptions.IsRS232 ? S_RS232_Str : S_RS422_Str);
            }

            public static SerialPortOptions DeserializePortOptions(string serializedSettings, out string _portName)
            {
                SerialPortOptions portOptions = null;
                _portName = null;

                int brate, i;

                // Empty entries are dropped, so ";;" and a trailing ";" do not shift the field
                // indices.
                string[] settings = serializedSettings.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Needs at least five fields: a non-empty port name, parity and stop bits of
                // exactly one character each, and a positive integer baud rate. Otherwise the
                // method returns null with a null port name.
                if (settings.Length >= 5 && settings[0].Length > 0
                    && settings[1].Length > 0
                    && settings[3].Length == 1 && settings[4].Length == 1
                    && int.TryParse(settings[2], out brate) && brate > 0)
                {
                    portOptions = new SerialPortOptions();
                    // Any kind text other than exactly "RS232" is treated as RS-422.
                    portOptions.IsRS232 = settings[0] == S_RS232_Str;
                    portOptions.StopBits = (settings[4][0] == '2') ? StopBits.Two : StopBits.One;
                    // An unknown parity letter leaves Parity at its default value, which is None.
                    switch (settings[3][0])
                    {
                        case 'E':
                            portOptions.Parity = Parity.Even;
                            break;
                        case 'M':
                            portOptions.Parity = Parity.Mark;
                            break;
                        case 'O':
                            portOptions.Parity = Parity.Odd;
                            break;
                        case 'S':
                            portOptions.Parity = Parity.Space;
                            break;
                        case 'N':
                            portOptions.Parity = Parity.None;
                            break;
                    }
                    _portName = settings[1];
                    portOptions.BaudRate = brate;
                    portOptions.Handshake = Handshake.None;
                    portOptions.DtrOn = false;
                    portOptions.RtsOn = false;
                    // Signal tokens are read only for RS-232, and unknown tokens are ignored.
                    // "RTS" and "RTSCTS" cancel each other, so the last one in the string wins.
                    if (settings.Length > 5 && portOptions.IsRS232)
                    {
                        for (i = 5; i < settings.Length; i++)
                        {
                            switch (settings[i])
                            {
                                case "DTR": portOptions.DtrOn = true; break;

                                case "RTS":
                                    {
                                        portOptions.RtsOn = true;
                                        portOptions.Handshake = Handshake.None;
                                        break;
                                    }

                                case "RTSCTS":
                                    {
                                        portOptions.Handshake = Handshake.RequestToSend;
                                        portOptions.RtsOn = false;
                                        break;
                                    }
                            }
                        }
                    }
                }

                return portOptions;
            }

            public static string ApplyPortOptions(SerialPort sPort, SerialPortOptions portOptions)
            {
                string operationError = null;

                try
                {
                    sPort.BaudRate = portOptions.BaudRate;
                    sPort.Parity = portOptions.Parity;
                    sPort.StopBits = portOptions.StopBits;

                    if (portOptions.IsRS232)
                    {
                        // RtsEnable is assigned only without a handshake, because SerialPort
                        // rejects setting it while RTS handshaking drives the line.
                        sPort.DtrEnable = portOptions.DtrOn;

                        sPort.Handshake = portOptions.Handshake;

                        if (portOptions.Handshake == Handshake.None)
                            sPort.RtsEnable = portOptions.RtsOn;
                    }
                    else
                    {
                        // RS-422 has no handshake lines, so flow control and both signals are
                        // forced off whatever the options say.
                        sPort.Handshake = Handshake.None;
                        sPort.DtrEnable = false;
                        sPort.RtsEnable = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any property setter failure, such as an out-of-range baud rate, comes back
                    // as a message; properties set before the failure stay set.
                    operationError = ex.Message;
                }

                return operationError;
            }
        }

        SerialPort m_SerialPort;

        public DirectSerialPort_IOChannel(SerialPort openedSerialPort, SerialPortOptions sportOptions)
            : base(sportOptions.IsRS232 ? IOChannelType.SerialPort_RS232 : IOChannelType.SerialPort_RS422, C_TransactionDelayMax_MS, 1, true, true)
        {
            m_SerialPort = openedSerialPort;

            m_ReadTimeout = m_SerialPort.ReadTimeout;
            m_WriteTimeout = m_SerialPort.WriteTimeout;

            // Saved before the RS-422 override below, so the restore brings back the port's
            // original handshake.
            m_Handshake = m_SerialPort.Handshake;
            if (m_Handshake == Handshake.None)
            {
                m_DtrEnable = m_SerialPort.DtrEnable;
                m_RtsEnable = m_SerialPort.RtsEnable;
            }

            if(!sportOptions.IsRS232) m_SerialPort.Handshake = Handshake.None;
        }

        public static DirectSerialPort_IOChannel TryCreateFromConnectionString(string connStr, out string errorOpenStr)
        {
            errorOpenStr = null;
            DirectSerialPort_IOChannel directChannel = null;

            SerialPortOptions portOptions;
            string portName;
            portOptions = SerialPortOptions.DeserializePortOptions(connStr, out portName);
            if (portOptions != null && !String.IsNullOrEmpty(portName))
            {
                // The port is created but not opened here; this method does not subscribe to
                // DataReceived either.
                SerialPort sPort = new SerialPort(portName);
                sPort.WriteTimeout = C_WriteTimeout_MS;
                sPort.ReadTimeout = 300;

                // If the settings fail to apply, the port is disposed and null is returned. An
                // unparseable string also returns null, but with errorOpenStr left null.
                errorOpenStr = SerialPortOptions.ApplyPortOptions(sPort, portOptions);
                if (String.IsNullOrEmpty(errorOpenStr))
                {
                    directChannel = new DirectSerialPort_IOChannel(sPort, portOptions);
                    directChannel.m_RemoteEndPoint = connStr;
                }
                else
                {
                    sPort.Dispose();
                }
            }

            return directChannel;
        }


        public string Connect(string _connStr)
        {
            m_RemoteEndPoint = _connStr;
            string operationError = null;

            SerialPortOptions portOptions;
            string portName;
            portOptions = SerialPortOptions.DeserializePortOptions(_connStr, out portName);
            if (portOptions != null && !String.IsNullOrEmpty(portName))
            {
                m_RemoteEndPoint = _connStr;

                // Connect builds its own SerialPort from the string and replaces whatever
                // m_SerialPort held before.
                m_SerialPort = new SerialPort(portName);
                m_SerialPort.WriteTimeout = C_WriteTimeout_MS;
                m_SerialPort.ReadTimeout = 300;

                operationError = SerialPortOptions.ApplyPortOptions(m_SerialPort, portOptions);
                if (String.IsNullOrEmpty(operationError))
                {
                    // Keeps the ReConnect state that TryRestoreIOChannel set, so observers can
                    // tell a restore from a first connect.
                    if (m_ConnectionState != ConnectionStateEnum.ReConnect)
                        m_ConnectionState = ConnectionStateEnum.Connecting;
                    try
                    {
                        m_SerialPort.Open();

                        // Subscribed only after Open succeeds, so a failed open leaves no handler
                        // attached.
                        m_SerialPort.DataReceived += m_SerialPort_DataReceived;

                        m_ConnectionState = ConnectionStateEnum.Connected;
                    }
                    catch (Exception ex)
                    {
                        operationError = ex.Message;
                    }
                }

                // Covers both a settings failure and an Open failure. The half-built port is
                // disposed, any exception from that is swallowed, and the state returns to
                // NotConnected.
                if (!String.IsNullOrEmpty(operationError))
                {
                    m_ConnectionState = ConnectionStateEnum.NotConnected;
                    try { m_SerialPort.Dispose(); }
                    catch { }

                    m_SerialPort = null;
                }
            }
            else
            {
                operationError = "Строка подключения не идентифицирована";
            }
            return operationError;
        }

        private void m_SerialPort_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on SerialPort's event thread. Events from a port instance that has since been
            // replaced are ignored.
            if (Object.ReferenceEquals(sender, m_SerialPort))
            {
                lock (m_DataReceivedMutex)
                {
                    // Wakes a WaitAnswer blocked in Monitor.Wait. If no waiter exists the pulse is
                    // lost, which is harmless because WaitAnswer checks BytesToRead before each
                    // wait.
                    Monitor.Pulse(m_DataReceivedMutex);
                }
            }
        }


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

        public override string CloseChannelAndDispose()
        {
            string operationError = null;
            // Close and Dispose are attempted separately so a failing Close still lets Dispose
            // run. Both messages are joined with ';'.
            if (m_SerialPort != null)
            {
                try
                {
                    // on this place can occur exception if virtual serial port  
                    // emulator is used because it does not support sync calls 
                    m_SerialPort.Close();
                }
                catch (Exception ex)
                {
                    operationError = ex.Message;
                }
                try
                {
                    m_SerialPort.Dispose();
                }
                catch (Exception ex1)
                {
                    if (operationError == null)
                        operationError = ex1.Message;
                    else
                    {
                        operationError += ';';
                        operationError += ex1.Message;
                    }
                }
            }
            else
            {
                // Calling this on a channel without a port returns an error text and does not
                // throw. The text names the endpoint when one was ever set.
                if (m_RemoteEndPoint != null)
                    operationError = "Канал " + m_RemoteEndPoint + " уже закрыт";
                else
                    operationError = "Канал не инициализировался";
            }

            m_SerialPort = null;

            return operationError;
        }

        public override string TryRestoreIOChannel(int delayBeforeConnect_MS)
        {
            string operationError = null;

            if (m_SerialPort != null)
            {
                // Any error from closing the old port is kept and prefixed to the reconnect error,
                // joined with ';'.
                operationError = CloseChannelAndDispose();
                m_SerialPort = null;
            }

            if (m_SerialPort == null)
            {
                if (String.IsNullOrEmpty(m_RemoteEndPoint))
                    operationError = "Не задан канал связи";
                else
                {
                    string instError = null;

                    m_ConnectionState = ConnectionStateEnum.ReConnect;

                    // Delays shorter than C_TransactionDelayMax_MS (10 ms) are skipped entirely.
                    if (delayBeforeConnect_MS >= C_TransactionDelayMax_MS)
                        MakeSleep_FineWSHT_ms(delayBeforeConnect_MS);

                    // No reconnect is attempted once the component is stopping; a fixed error text
                    // is returned instead.
                    if (mv_InWork)
                        instError = Connect(m_RemoteEndPoint);
                    else
                        instError = "Работа канала запрещена";

                    if (!String.IsNullOrEmpty(instError))
                    {
                        if (operationError == null)
                            operationError = instError;
                        else
                            operationError += ";" + instError;
                    }
                }
            }

            return operationError;
        }

        public override void ClearRxBuffer()
        {
            if (m_SerialPort != null
                && m_ConnectionState == ConnectionStateEnum.Connected)
            {
                try
                {
                    m_SerialPort.DiscardInBuffer();
                }
                catch
                {
                    // A failing discard is treated as a lost port rather than reported to the
                    // caller.
                    m_ConnectionState = ConnectionStateEnum.Broken;
                }
            }
        }

        public override int Send(byte[] dataBuf, int offset, int bytesToWrite, int additionalWriteTimeoutMS, out string errorStr)
        {
            errorStr = null;

            int bytesWriten = 0;
            try
            {
                //расчетное время выдачи в порт всех байт переменной длины с запасом 5%
                // полученное значение округляем до целых и задаем как значение таймаута записи пакета
                float tmpTmeoutValue = bytesToWrite * 1.05f * 1000 / ((float)m_SerialPort.BaudRate / 11);
                if (tmpTmeoutValue < 1000) tmpTmeoutValue = 1000;

                int availableSize;
                int sizeToWrite;
                int portProblems = 0;

                m_SerialPort.WriteTimeout = additionalWriteTimeoutMS + (int)tmpTmeoutValue;

                do
                {
                    // Writes only as much as the driver's output buffer can hold right now, so a
                    // single Write should not block until the whole packet drains.
                    availableSize = m_SerialPort.WriteBufferSize - m_SerialPort.BytesToWrite;

                    if (availableSize > 0)
                    {
                        // The stall counter restarts whenever space appears, so only a
                        // continuously full buffer ends the loop.
                        portProblems = 0;

                        sizeToWrite = (bytesToWrite - bytesWriten) > availableSize
                                    ? availableSize : (bytesToWrite - bytesWriten);

                        m_SerialPort.Write(dataBuf, offset + bytesWriten, sizeToWrite);
                        bytesWriten += sizeToWrite;
                    }
                    else // если availableSize == 0 - свежий буфер не создался
                    {
                        // контролирую буфер чтобы не тормозить без причин, но dotNet для COM порта закодил устройству ожидание в 1000мс
                        if (portProblems > C_WriteTimeout_MS + additionalWriteTimeoutMS) break;

                        Thread.Sleep(100);
                        portProblems += 100;
                    }
                }
                while (bytesWriten < bytesToWrite && mv_InWork);

                if (bytesWriten < bytesToWrite)
                {
                    if (mv_InWork)
                        errorStr = "Превышен таймаут ожидания записи из-за переполнения буфера";
                    else
                    {
                        errorStr = "Компонент завершает работу";
                        // A stop in progress returns -1, while a full buffer returns the partial
                        // count with a message.
                        bytesWriten = -1; // отличимое значение ошибки без вывода предупреждения наружу
                    }
                }
            }
            catch (Exception ex)
            {
                // A write timeout returns the bytes counted before the timed-out chunk, with
                // errorStr null and the state unchanged. Any other exception marks the channel
                // Broken.
                if (!(ex is TimeoutException))
                {
                    errorStr = ex.Message;

                    m_ConnectionState = ConnectionStateEnum.Broken;
                }
            }

            return bytesWriten;
        }

        public override int WaitAnswer(bool useOnlyThisTime, int waitAnswerTimeoutMS, out string errorStr)
        {
            errorStr = null;

            int rxDataCount = 0;
            try
            {
                // useOnlyThisTime adds 100 ms. Example: 300 with useOnlyThisTime set gives 400, or
                // up to four 100 ms waits.
                int waitAnswerOfReadTimer_MS = (useOnlyThisTime ? 100 : 0) + waitAnswerTimeoutMS;

                // Sets the timeout that the later Read calls in ReceiveNext run with.
                m_SerialPort.ReadTimeout = 500;
                while (mv_InWork && m_SerialPort.BytesToRead == 0
                    && waitAnswerOfReadTimer_MS > 0)
                {
                    lock (m_DataReceivedMutex)
                    {
                        // Only a wait that times out spends budget. A pulse leaves the budget
                        // unchanged and the loop rechecks BytesToRead, so the total wait can run
                        // longer than the budget if pulses come without data.
                        if (!Monitor.Wait(m_DataReceivedMutex, 100)) waitAnswerOfReadTimer_MS -= 100;
                    }
                }

                // Returns the number of bytes already buffered, which is 0 when the budget ran out
                // or the component is stopping.
                rxDataCount = m_SerialPort.BytesToRead;
            }
            catch (Exception ex)
            {
                if (!(ex is TimeoutException))
                {
                    errorStr = ex.Message;

                    m_ConnectionState = ConnectionStateEnum.Broken;
                }
            }

            return rxDataCount;
        }

        public override int ReceiveNext(byte[] dataBuf, int offset, int bytesToRead, int additionalTimeoutMS, out string errorStr)
        {
            errorStr = null;
            int bytesReaden = 0;

            try
            {
                m_SerialPort.ReadTimeout = 500;

                int readOperationSize;
                int dataInBuffToRead = m_SerialPort.BytesToRead;
                do
                {
                    int sizeToRead = bytesToRead - bytesReaden;
                    // Reads only what is already buffered, capped by what is still missing. With
                    // nothing buffered no Read is issued and the loop goes straight to the gap
                    // wait.
                    int sizeToReadInOperation = (dataInBuffToRead < sizeToRead) ? dataInBuffToRead : sizeToRead;

                    readOperationSize = (sizeToReadInOperation > 0) ? m_SerialPort.Read(dataBuf, offset + bytesReaden, sizeToReadInOperation) : 0;
                    bytesReaden += readOperationSize;

                    dataInBuffToRead = m_SerialPort.BytesToRead;

                    if (bytesReaden < bytesToRead)
                    {
                        // wcd starts at 50, so the step is always 20 ms: the waits leave 30, then
                        // 10, then -10. That allows at most three sleeps, about 60 ms, for the
                        // next bytes.
                        int wcd = C_ReadCharToCharTimeout_MS;
                        do
                        {
                            int waitTimeout_MS = (wcd < 200) ? 20 : 100;
                            Thread.Sleep(waitTimeout_MS);
                            wcd -= waitTimeout_MS;
                            dataInBuffToRead = m_SerialPort.BytesToRead;
                        } while (mv_InWork && dataInBuffToRead == 0 && wcd > 0);
                    }
                }
                while (mv_InWork && dataInBuffToRead > 0 && bytesReaden < bytesToRead);
            }
            catch (Exception ex)
            {
                if (!(ex is TimeoutException))
                {
                    errorStr = ex.Message;

                    m_ConnectionState = ConnectionStateEnum.Broken;
                }
            }
            return bytesReaden;
        }



        public override string RemoteEndPoint
        {
            // Shows just the port name parsed from the stored connection string. It falls back to
            // the raw string if that string cannot be parsed, and returns null if no endpoint was
            // ever set.
            get
            {
                string portName = null;
                if (m_RemoteEndPoint != null)
                    SerialPortOptions.DeserializePortOptions(m_RemoteEndPoint, out portName);
                if (!String.IsNullOrEmpty(portName)) return portName;
                else return m_RemoteEndPoint;
            }
        }
    }
}
