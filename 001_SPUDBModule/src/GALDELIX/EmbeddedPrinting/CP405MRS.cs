/*
 * Drives a printer over a serial port. Initialize opens the port at C_MyDefaultSpeed, powers the
 * device through DTR, waits for CTS, reads the printer's name, switches both printer and port to
 * C_MyOptimalSpeed and then sends a chain of setup commands. FeedPaper, PrintBitmap, GetStatusStr
 * and Finalize all talk to the printer through RunCommand_MySndBuffer or
 * RunShortCommandWithoutAnswer. These share m_SerialPort, m_SndBuffer, m_RcvBuffer and
 * m_TimeToSendOneByte_ms. Command methods report failure as a non-empty message string. Initialize
 * must succeed first, because on failure it disposes the port and sets m_SerialPort to null.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace GALDELIX.EmbeddedPrinting
{
    class CP405MRS : AEmbeddedPrinter
    {
        /// <summary>
        /// Replaced by the constructor argument. SetOptimalCommunication maps this value to the
        /// speed code sent to the printer and then sets the port to it.
        /// </summary>
        protected readonly int C_MyOptimalSpeed = 38400;
        protected const int C_MyDefaultSpeed = 9600;

        /// <summary>
        /// Sends the speed-change command. Only if that reports no error does it switch the local
        /// port to C_MyOptimalSpeed and recompute the per-byte time, so both ends change together.
        /// Returns the command's error text, or null or empty on success.
        /// </summary>
        private string SetOptimalCommunication()
        {
            // Code 3 is kept for any speed not listed in the switch, which includes 9600. For
            // example, 38400 gives code 5.
            int speed = 3;

            switch (C_MyOptimalSpeed)
            {
                case 1200: speed = 0; break;
                case 2400: speed = 1; break;
                case 4800: speed = 2; break;
                case 19200: speed = 4; break;
                case 38400: speed = 5; break;
                case 57600: speed = 6; break;
                case 115200: speed = 7; break;
            }
            string result;

            // The third byte carries the speed code with the high bit set, so code 5 gives 0x85.
            byte[] snd = { 0x1D, 0x42, (byte)(0x80 | speed) };
            result = this.RunShortCommandWithoutAnswer(snd);
            // The port is switched only after the command has gone out at the old speed. Switching
            // first would send the command at a rate the printer is not yet using.
            if (String.IsNullOrEmpty(result))
            {
                float currentByteLength_bits;         // 8 – биты данных + один стоповый бит.
                // Each byte takes ten bit times: a start bit, 8 data bits and one stop bit,
                // matching Parity.None and StopBits.One. At 38400 baud this gives 10*1000/38400,
                // about 0.26 ms per byte.
                currentByteLength_bits = 8 + 1 + 1;  // 8 – биты данных + один стоповый бит.
                this.m_SerialPort.BaudRate = this.C_MyOptimalSpeed;
                this.m_TimeToSendOneByte_ms = currentByteLength_bits * 1000.0f / this.C_MyOptimalSpeed;
            }

            return result;
        }
        /// <summary>
        /// Writes the first sndCmdLen bytes of m_SndBuffer. When hasAnswer is set, it collects the
        /// reply into m_RcvBuffer from offset 0 and returns the byte count through
        /// readedAnswerBytesLen. Any exception becomes the returned message, and null means
        /// success. RTS handshaking is on only for the exchange and is reset to None afterwards,
        /// even after an exception.
        /// </summary>
        protected override string RunCommand_MySndBuffer(int sndCmdLen, int bytesPerBlock, bool hasAnswer, int waintAnswerTime_MS, out int readedAnswerBytesLen)
        {
            string result = null;

            readedAnswerBytesLen = 0;
            try
            {
                this.m_SerialPort.Handshake = Handshake.RequestToSend;

                if (hasAnswer)
                {
                    // Stale input is dropped so the received count covers only this command's
                    // reply.
                    this.m_SerialPort.DiscardInBuffer();
                }

                int sendedBytes = 0;
                int sendBlockLen = 0;
                int sendOffset = 0;
                while (sendOffset < sndCmdLen)
                {
                    // Writes only while fewer than 10 bytes are queued in the driver, and
                    // otherwise waits 30 ms. This paces sending to the RTS flow control instead of
                    // filling the output queue.
                    if (this.m_SerialPort.BytesToWrite < 10)
                    {
                        // Each block is capped at the length of m_SndBuffer.
                        sendBlockLen = (sndCmdLen - sendedBytes > this.m_SndBuffer.Length ? this.m_SndBuffer.Length : sndCmdLen - sendedBytes);
                        this.m_SerialPort.Write(this.m_SndBuffer, sendOffset, sendBlockLen);
                        sendedBytes += sendBlockLen;
                        sendOffset += sendBlockLen;
                    }
                    else
                    {
                        this.MakeSleep_Fine10ms(30);
                    }
                }

                if (hasAnswer)
                {
                    int waitCycleCnt = 0;
                    int readBytesCnt;
                    int rcvOffset = 0;

                    int step_ms = 50;
                    // Number of 50 ms polls, rounded up: 1000 ms gives 20, 200 ms gives 4 and 120
                    // ms gives 3.
                    int waitStepCnt = (waintAnswerTime_MS / step_ms) + (waintAnswerTime_MS % step_ms == 0 ? 0 : 1);
                    // Ждём ответной посылки
                    while (this.m_SerialPort.BytesToRead == 0)
                    {
                        this.MakeSleep_Fine10ms(step_ms);
                        // Clearing mv_DoWork ends the wait early; the read loop below also stops
                        // on it.
                        if (!this.mv_DoWork)
                        {
                            break;
                        }
                        if ((--waitStepCnt) <= 0)
                        {
                            break;
                        }
                    }

                    // Reading ends after ten empty polls in a row, each sleeping about one byte
                    // time. The reply therefore counts as finished once the line stays quiet for
                    // roughly ten byte times. The loop runs at least once even when the wait above
                    // timed out.
                    do
                    {
                        readBytesCnt = this.m_SerialPort.BytesToRead;
                        if (readBytesCnt > 0)
                        {
                            waitCycleCnt = 0;

                            // Reads are clipped to the space left in m_RcvBuffer. Once the buffer
                            // is full the loop stops, and any further bytes stay in the port.
                            if (readBytesCnt > this.m_RcvBuffer.Length - rcvOffset)
                            {
                                readBytesCnt = this.m_RcvBuffer.Length - rcvOffset;
                            }
                            if (readBytesCnt == 0)
                            {
                                break;
                            }
                            sendBlockLen = this.m_SerialPort.Read(this.m_RcvBuffer, rcvOffset, readBytesCnt);
                            rcvOffset += sendBlockLen;
                        }
                        else
                        {
                            // The argument is one byte's transmission time multiplied by 1000; at
                            // 9600 baud that is about 1041.
                            this.MakeSleep_SuperFine((int)(this.m_TimeToSendOneByte_ms * 1000.0));
                            waitCycleCnt++;
                        }
                    }
                    while (this.mv_DoWork && (waitCycleCnt < 10));

                    readedAnswerBytesLen += rcvOffset;
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }

            // Runs outside the try, so RTS flow control is switched off after a failed exchange as
            // well.
            if (this.m_SerialPort != null)
            {
                this.m_SerialPort.Handshake = Handshake.None;
            }

            return result;
        }

        /// <summary>
        /// The byte time starts at C_MyDefaultSpeed because Initialize opens the port at that
        /// speed. At 9600 baud it is about 1.04 ms per byte until SetOptimalCommunication changes
        /// it.
        /// </summary>
        public CP405MRS(PrinterReportDLG reportDlg, int optimalSpeed = 38400) :
            base(8, 8 * 4 * 26, 32 * 8, 32 * 8, reportDlg)
        {
            this.C_MyOptimalSpeed = optimalSpeed;
            float currentByteLength_bits;         // 8 – биты данных + один стоповый бит.
            currentByteLength_bits = 8 + 1 + 1;  // 8 – биты данных + один стоповый бит.
            this.m_TimeToSendOneByte_ms = currentByteLength_bits * 1000.0f / C_MyDefaultSpeed;
        }
        
        /// <summary>
        /// Stays empty unless the info reply read in Initialize contains a terminating zero byte.
        /// </summary>
        private string m_PrinterName = String.Empty;

        /// <summary>
        /// Opens the port, raises DTR, waits for CTS, then runs the setup steps in order. Each step
        /// runs only while result is still null or empty, so the first failure skips the rest. Any
        /// failure closes and disposes the port and sets m_SerialPort to null.
        /// </summary>
        public override string Initialize(string sPortName)
        {
            string result = null;
            try
            {
                this.m_OnPrinterReport(ReportType.Message, 0, "Открытие порта...");
                this.m_SerialPort = new SerialPort(
                                                sPortName,
                                                C_MyDefaultSpeed,
                                                Parity.None,
                                                8,
                                                StopBits.One);
                this.m_SerialPort.Open();
                // DTR and RTS start low. DTR is raised next, which the report message describes as
                // power-up.
                this.m_SerialPort.Handshake = Handshake.None;
                this.m_SerialPort.DtrEnable = false;
                this.m_SerialPort.RtsEnable = false;

                this.m_OnPrinterReport(ReportType.Message, 0, "Включение питания...");
                this.m_SerialPort.DtrEnable = true;

                this.m_OnPrinterReport(ReportType.Message, 0, "Ожидание инициализации принтера...");
                bool hasConnection = this.WaitCtsState_LongTime(true, 1000);
                // If CTS does not come up within the first wait, a single 0xFF byte is sent and
                // the wait is repeated once. A second timeout ends in the connection error below.
                if (!hasConnection)
                {
                    this.m_OnPrinterReport(ReportType.Message, 0, "Отправка преамбулы...");
                    this.m_SndBuffer[0] = 0xFF;
                    this.m_SerialPort.Write(this.m_SndBuffer, 0, 1);
                    hasConnection = this.WaitCtsState_LongTime(true, 1000);
                }

                if (hasConnection)
                {
                    this.m_SerialPort.RtsEnable = true;
                    // RTS is raised and followed by a 2 s pause before the first command exchange.
                    this.MakeSleep_Fine10ms(2000);

                    this.m_OnPrinterReport(ReportType.Message, 0, "Запрос сведений о принтере");
                    this.m_SndBuffer[0] = 0x1B;
                    this.m_SndBuffer[1] = 0x49;
                    int readLen;
                    result = this.RunCommand_MySndBuffer(2, this.m_DeviceInputBufferSize, true, 1000, out readLen);
                    // The reply is read as a zero-terminated ASCII name. For the bytes
                    // 'A','B','C',0 with readLen 4, the zero is at index 3 and the name is "ABC".
                    // A zero at index 0, or none within the received length, leaves the name
                    // unchanged.
                    int bufNullTermIndex = Array.IndexOf(this.m_RcvBuffer, (byte)0);
                    if ((readLen > 0) && (bufNullTermIndex > 0) && (bufNullTermIndex < readLen))
                    {
                        this.m_PrinterName = Encoding.ASCII.GetString(this.m_RcvBuffer, 0, bufNullTermIndex);
                        this.m_OnPrinterReport(ReportType.Message, 0, "Обнаружен принтер: " + this.m_PrinterName);
                    }
                    this.MakeSleep_Fine10ms(100);


                    // The speed switch happens before the remaining setup commands, so those are
                    // sent at C_MyOptimalSpeed.
                    if (String.IsNullOrEmpty(result))
                    {
                        result = SetOptimalCommunication();
                        this.MakeSleep_Fine10ms(100);
                    }

                    
                    if (String.IsNullOrEmpty(result))
                    {
                        byte[] snd = { 0x1D, 0x44, 0x80 };
                        result = this.RunShortCommandWithoutAnswer(snd);
                        this.MakeSleep_Fine10ms(100);
                    }

                    if (String.IsNullOrEmpty(result))
                    {
                        int waitingTime_ms = 1000;
                        // The 16-bit value is sent high byte first: 1000 gives 3 and 232.
                        byte[] snd = { 0x1D, 0x73, (byte)(waitingTime_ms / 256), (byte)(waitingTime_ms % 256) };
                        result = this.RunShortCommandWithoutAnswer(snd);
                        this.MakeSleep_Fine10ms(100);
                    }

                    if (String.IsNullOrEmpty(result))
                    {
                        byte[] snd = { 0x1D, 0x61, 0xB4 };
                        result = this.RunShortCommandWithoutAnswer(snd);
                        this.MakeSleep_Fine10ms(100);
                    }


                    if (String.IsNullOrEmpty(result))
                    {
                        // The clamp keeps the value within 1..32; the fixed 7 passes through
                        // unchanged.
                        int printSpeed = 7;
                        
                        // должно быть от 1 до 32
                        if (printSpeed < 1)
                        {
                            printSpeed = 1;
                        }

                        if (printSpeed > 32)
                        {
                            printSpeed = 32;
                        }

                        byte[] snd = { 0x1D, 0x2F, (byte)(printSpeed)  };
                        result = this.RunShortCommandWithoutAnswer(snd);
                        this.MakeSleep_Fine10ms(100);
                    }

                    if (String.IsNullOrEmpty(result))
                    {
                        byte[] snd = { 0x1D, 0x43, 1 };
                        result = this.RunShortCommandWithoutAnswer(snd);
                        this.MakeSleep_Fine10ms(100);
                    }

                }
                else
                {
                    result = "Не удалось установить связь с принтером";
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }

            // Errors from closing the port are appended to the original message on a new line
            // rather than replacing it.
            if (!String.IsNullOrEmpty(result))
            {
                try
                {
                    if (this.m_SerialPort.IsOpen)
                    {
                        this.m_SerialPort.Close();
                    }
                    this.m_SerialPort.Dispose();
                }
                catch (Exception se)
                {
                    result += "\r\n";
                    result += se.Message;
                }
                // Cleared after disposal so the field no longer refers to the closed port.
                this.m_SerialPort = null;
            }

            return result;
        }
        /// <summary>
        /// Feeds paper forward by feed_mm millimetres, converted to dots with DotsPer_mm. The feed
        /// is sent as separate commands of at most 127 dots each, with a 250 ms pause after each. A
        /// negative length is fed as its absolute value, zero sends nothing and returns null, and
        /// the first failed command stops the loop.
        /// </summary>
        protected override string FeedPaper(int feed_mm)
        {
            if (feed_mm < 0)
            {
                feed_mm = Math.Abs(feed_mm);
            }

            string result = null;

            this.m_OnPrinterReport(ReportType.Message, 0, "Прогон бумаги");
            // traceBackMm holds a dot count, not millimetres. With 8 dots per mm, 40 mm gives 320
            // dots, sent as 127, 127 and 66.
            int traceBackMm = feed_mm * this.DotsPer_mm;
            while (traceBackMm > 0)
            {
                int dotsCnt = traceBackMm;
                if (dotsCnt > 127)
                {
                    dotsCnt = 127;
                }
                byte[] snd = { 0x1B, 0x4A, (byte)dotsCnt };
                result = this.RunShortCommandWithoutAnswer(snd);
                this.MakeSleep_Fine10ms(250);
                traceBackMm -= dotsCnt;
                if (!String.IsNullOrEmpty(result))
                {
                    break;
                }
            }
            // The completion message is reported even when the loop stopped on an error.
            this.m_OnPrinterReport(ReportType.Message, 0, "Прогон бумаги выполнен");
            
            return result;
        }
        
        /// <summary>
        /// Converts the bitmap to one bit per pixel and puts an 8-byte header in front of it. The
        /// whole packet is streamed in chunks of m_DeviceInputBufferSize without waiting for
        /// replies, with progress reported along the way. Returns the first send error, or null.
        /// </summary>
        protected override string PrintBitmap(Bitmap prnImage, Color pixelsColor)
        {
            string result = null;

            int dData_width = prnImage.Width;
            int dData_height = prnImage.Height;
            // Centres the image by putting half of the unused dots on the left; the value is sent
            // as a single byte.
            int offsetWidth = (this.DotsPerLine - dData_width) / 2;
            int progress = 0;
            int lastProgress = -1;

            int sndLen = 0;
            int readLen;
            int totalDataLen;
            // Each row takes width/8 bytes, so the width is expected to be a multiple of 8; each
            // byte reads eight consecutive columns.
            totalDataLen = dData_height * (dData_width / 8);
            byte[] snd_data = new byte[8 + totalDataLen];


            Color pixel;
            int curByte;
            int sndPos = 8;

            for (int height = 0; height < dData_height; height++)
            {
                for (int width = 0; width < dData_width; width += 8)
                {
                    curByte = 0;

                    for (int bitInByte = 0; bitInByte < 8; bitInByte++)
                    {
                        pixel = prnImage.GetPixel(width + bitInByte, height);
                        // A pixel sets its bit only when R, G and B all equal pixelsColor exactly.
                        // Alpha is ignored, and every other colour stays blank. The leftmost of
                        // the eight pixels goes to bit 7.
                        if ((pixel.B == pixelsColor.B) && (pixel.R == pixelsColor.R) && (pixel.G == pixelsColor.G))
                        {
                            curByte |= 1 << (7 - bitInByte);
                        }
                    }
                    snd_data[sndPos++] = (byte)curByte;
                }
            }

            // The data length is split into three little-endian bytes: 3200 bytes (0x000C80) gives
            // 0x80, 0x0C and 0x00.
            int totalDataLenHigher = totalDataLen % 0x1_0000;

            snd_data[0] = 0x1B;
            snd_data[1] = 0x2A;
            snd_data[2] = (byte)(totalDataLenHigher % 256);
            snd_data[3] = (byte)(totalDataLenHigher / 256);
            snd_data[4] = (byte)(totalDataLen / 0x1_0000);
            snd_data[5] = 0;

            snd_data[6] = (byte)offsetWidth;

            // Bytes per row, the same width/8 used to build the data.
            snd_data[7] = (byte)(prnImage.Width / 8);


            sndPos = 0;
            while (sndPos < snd_data.Length)
            {
                // Progress is reported only when the integer percentage changes, so there is at
                // most one report per percent.
                progress = (sndPos * 100) / snd_data.Length;
                if (lastProgress != progress)
                {
                    this.m_OnPrinterReport(ReportType.Progress, progress, "Идёт печать...");
                    lastProgress = progress;
                }

                sndLen = (snd_data.Length - sndPos > this.m_DeviceInputBufferSize ? this.m_DeviceInputBufferSize : snd_data.Length - sndPos);
                Buffer.BlockCopy(snd_data, sndPos, this.m_SndBuffer, 0, sndLen);
                sndPos += sndLen;
                result = this.RunCommand_MySndBuffer(sndLen, this.m_DeviceInputBufferSize, false, 200, out readLen);
                if (!String.IsNullOrEmpty(result))
                {
                    break;
                }
            }
            this.MakeSleep_Fine10ms(20);
            return result;
        }
        
        /// <summary>
        /// Requests the one-byte status and decodes each bit into a text line after the printer
        /// name. IsReady is true only for the byte 0xA0, which has bits 5 and 7 set: on line, no
        /// cutter error, all other flags normal. A missing reply gives null unless the exchange
        /// raised an error, in which case that error text is returned.
        /// </summary>
        public override string GetStatusStr(out bool IsReady)
        {
            IsReady = false;
            string result = null;

            this.m_OnPrinterReport(ReportType.Message, 0, "Запрос статуса принтера");

            this.m_SndBuffer[0] = 0x1B;
            this.m_SndBuffer[1] = 0x76;
            int readLen;
            string errorMsg = this.RunCommand_MySndBuffer(2, this.m_DeviceInputBufferSize, true, 200, out readLen);
            // Any reply length other than exactly one byte counts as no status.
            if (readLen == 1)
            {
                IsReady = (this.m_RcvBuffer[0] == 0xA0);
                this.m_OnPrinterReport(ReportType.Message, 0, String.Format("Статус принтера получен (0x{0:X2})", this.m_RcvBuffer[0]));
                
                result = this.m_PrinterName + "\r\n";

                result += "Температура матрицы: " + (((this.m_RcvBuffer[0] & 0x1) == 0) ? "Норма" : "Ненорма") + "\r\n";
                result += "Открыта крышка: " + (((this.m_RcvBuffer[0] & 0x2) == 0) ? "Нет" : "Да") + "\r\n";
                result += "Закончилась бумага? " + (((this.m_RcvBuffer[0] & 0x4) == 0) ? "Нет" : "Да") + "\r\n";
                result += "Питание: " + (((this.m_RcvBuffer[0] & 0x8) == 0) ? "Норма" : "Ненорма") + "\r\n";
                result += "Состояние: " + (((this.m_RcvBuffer[0] & 0x10) == 0) ? "Готов" : "В работе") + "\r\n";
                result += "On/Off line: " + (((this.m_RcvBuffer[0] & 0x20) == 0) ? "Off" : "On") + "\r\n";
                result += "Датчик маркеров: " + (((this.m_RcvBuffer[0] & 0x40) == 0) ? "Норма" : "Ненорма") + "\r\n";
                // This bit works the other way round from the others: the error line appears when
                // it is clear.
                if ((this.m_RcvBuffer[0] & 0x80) == 0)
                {
                    result += "Ошибка обрезчика\r\n";
                }
            }
            else
            {
                this.m_OnPrinterReport(ReportType.Message, 0, "Статус принтера не получен: " + (errorMsg != null ? errorMsg : String.Empty));
            }

            // An exchange error replaces the status text whenever the printer is not ready.
            if ((errorMsg != null) && (!IsReady))
            {
                result = errorMsg;
            }

            return result;
        }

        /// <summary>
        /// Sends a last two-byte command, ignores its result and waits 50 ms before the base class
        /// cleanup.
        /// </summary>
        public override string Finalize()
        {
            byte[] snd = { 0x1B, 0x53 };
            this.RunShortCommandWithoutAnswer(snd);
            this.MakeSleep_Fine10ms(50);

            return base.Finalize();
        }
    }
}
