/*
 * Drives one printer model over a 115200-baud serial port through the base class's block sender.
 * Initialize opens the port, switches the device on with DTR/RTS, waits for CTS and then sends a
 * set of setup commands. If anything fails, it closes and disposes the port again. PrintBitmap
 * turns an image into one-line commands and paces rows that have much ink. FeedPaper and CutPaper
 * send short fixed commands. GetStatusStr decodes a one-byte status and a supply-voltage byte into
 * text. All methods share m_SndBuffer and m_RcvBuffer, so calls must not overlap.
 */
using System;
using System.IO.Ports;
using System.Drawing;
using System.Drawing.Printing;

namespace GALDELIX.EmbeddedPrinting
{
    /// <summary>
    /// The base constructor receives 8 dots per mm and 576 dots per line, a 128-byte send buffer
    /// and 16-byte device blocks, so every command longer than 16 bytes is split.
    /// </summary>
    internal class FTP639MCL_WithTrentino : AEmbeddedPrinter
    {
        protected const int C_MyDefaultSpeed = 115200;

        /// <summary>
        /// Setting this to true makes the base PrintBitmap move the leading feed to after the cut
        /// when auto-cut is requested.
        /// </summary>
        protected override bool HasCutter
        {
            get
            {
                return true;
            }
        }


        //Процедура прогона бумаги
        protected override string FeedPaper(int feed_mm)
        {
            // A negative length is fed as its absolute value; the device is never asked to feed
            // backwards.
            if(feed_mm < 0)
                feed_mm = Math.Abs(feed_mm);

            string ddn = null;
            m_OnPrinterReport(ReportType.Message, 0, "Прогон бумаги");

            // The length is converted to dots and sent in chunks of at most 127. For example, 40
            // mm gives 320 dots, sent as 127, 127 and 66.
            int feedLeft = feed_mm * this.DotsPer_mm;

            while (feedLeft > 0)
            {
                int currFeedLeft = feedLeft > 127 ? 127 : feedLeft;

                m_SndBuffer[0] = 0x1D;
                m_SndBuffer[1] = (byte)currFeedLeft;

                int q;
                ddn = RunCommand_MySndBuffer(2, m_DeviceInputBufferSize, false, 200, out q);

                // Pauses 100 ms after each chunk. The loop stops at the first chunk that returns
                // an error, and that text is returned.
                MakeSleep_Fine10ms(100);
                feedLeft = feedLeft - currFeedLeft;

                if (!string.IsNullOrEmpty(ddn)) break;
            }

            m_OnPrinterReport(ReportType.Message, 0, "Прогон бумаги выполнен");

            return ddn;
        }

        //Обрезка бумаги
        protected override string CutPaper()
        {
            string ddn = null;
            m_OnPrinterReport(ReportType.Message, 0, "Обрезка бумаги");

            // The command is two bytes sent without reading an answer; success means only that the
            // bytes were sent.
            m_SndBuffer[0] = 0x1B;
            m_SndBuffer[1] = 0x69;

            int q;
            ddn = RunCommand_MySndBuffer(2, m_DeviceInputBufferSize, false, 200, out q);

            m_OnPrinterReport(ReportType.Message, 0, "Обрезка бумаги выполнена");

            // The 1 s pause after cutting happens even when the send failed.
            MakeSleep_Fine10ms(1000);
            return ddn;
        }

        //Печатаем картинку
        protected override string PrintBitmap(Bitmap prnImage, Color pixelsColor)
        {
            TimeSpan currTimeMinus5 = TimeSpan.Zero;

            string ddn = null;

            int Myw = prnImage.Width;
            int H = prnImage.Height;

            int mass;
            Color currPixColor;

            int progress = 0;
            for (int currV = 0; currV < H; currV++)
            {
                // Index 0 is reserved for the command byte, so row data starts at 1. A 576-dot row
                // fills bytes 1 to 72 and the command is 73 bytes long.
                int currIndex = 1;
                for (int currH = 0; currH < Myw; currH += 8)
                {
                    mass = 0;
                    for (int bitI = 0; bitI < 8; bitI++)
                    {
                        // Reads 8 pixels per byte with no bounds check, so the image width must be
                        // a multiple of 8 and no more than 1016 dots to fit m_SndBuffer.
                        currPixColor = prnImage.GetPixel(currH + bitI, currV);
                        // Only an exact RGB match with pixelsColor counts as ink; alpha is
                        // ignored. The leftmost pixel goes into the most significant bit.
                        if (currPixColor.B == pixelsColor.B && currPixColor.R == pixelsColor.R && currPixColor.G == pixelsColor.G)
                            mass |= (1 << (7 - bitI));

                    }
                    m_SndBuffer[currIndex++] = (byte)mass;
                }

                // Progress runs from 0 to 99; the last row reports (H−1)·100/H.
                progress = currV * 100 / H;

                m_OnPrinterReport(ReportType.Progress, progress, "Идёт печать...");

                m_SndBuffer[0] = (byte)31;  //идентификатор байта изображения: 0x1F - команда печати одной строки

                float ch = 0f;

                for (int i = 1; i < currIndex; i++)
                    for (int j = 0; j < 8; j++)
                        if ((m_SndBuffer[i] >> j & 1) != 0)
                            ch += 1;

                // ch is the share of set bits in the row, from 0 to 1. Example: 288 of 576 dots
                // set gives 0.5.
                ch = ch / ((currIndex - 1) * 8);

                //Вдруг, нам нужен "перерыв" более 100 мс? Не факт, что он учтёт процедура MakeSleep_Fine10ms
                if (ch > 0.3f)
                {
                    // Rows with more than 30 % ink wait 100·ch ms if the previous such row
                    // finished more recently than that. For example, ch 0.5 gives a 50 ms sleep.
                    // The first dense row rarely waits, because the reference time starts at zero.
                    double ds = (m_MyGlobalWatcher.Elapsed - currTimeMinus5).TotalMilliseconds;
                    if (ds < 100 * ch)
                        MakeSleep_Fine10ms((int)(100 * ch));
                }

                int trBytes;
                // The block size equals the row length, so each row goes out in a single Write.
                ddn = RunCommand_MySndBuffer(currIndex, currIndex, false, 200, out trBytes);

                // Only dense rows reset the reference time, so light rows in between count toward
                // the required gap.
                if (ch > 0.3f)
                    currTimeMinus5 = m_MyGlobalWatcher.Elapsed;

                if (!string.IsNullOrEmpty(ddn))
                    break;
            }

            // The 1 s pause runs even after an error or for an image with no rows.
            MakeSleep_Fine10ms(1000);

            return ddn;
        }


        //Конструктор
        public FTP639MCL_WithTrentino(PrinterReportDLG reportDlg)
            : base(8, 576, 128, 16, reportDlg)
        {
        }


        //Специфическая для модели процедура инициализации принтера.
        public override string Initialize(string sPortName)
        {
            string ddn = null;

            try
            {

                float bitsInByte = 10;
                // 10 bits per byte (start bit, 8 data bits, stop bit) at 115200 baud gives about
                // 0.0868 ms per byte, which sets the send pacing and the answer polling interval.
                this.m_TimeToSendOneByte_ms = bitsInByte * 1000.0f / C_MyDefaultSpeed;

                m_OnPrinterReport(ReportType.Message, 0, "Открытие порта...");
                m_SerialPort = new SerialPort(sPortName, C_MyDefaultSpeed, Parity.None, 8, StopBits.One);

                m_SerialPort.Open();


                //Чтобы не мешалась "ложной" событийностью при отправке данных
                m_SerialPort.Handshake = Handshake.None;

                //Согласно протоколу, оба в ноль
                m_SerialPort.DtrEnable = false;
                // With handshaking turned off, RTS and DTR are driven only by this code, so
                // toggling them low and then high acts as the power-on sequence the messages
                // report.
                m_SerialPort.RtsEnable = false;

                m_OnPrinterReport(ReportType.Message, 0, "Включение питания...");

                m_SerialPort.DtrEnable = true;
                m_SerialPort.RtsEnable = true;


                m_OnPrinterReport(ReportType.Message, 0, "Ожидание инициализации принтера...");
                // Waits 1 s, then up to another 1 s for CTS; if CTS does not appear, the device
                // counts as unreachable.
                MakeSleep_Fine10ms(1000);

                if (WaitCtsState_LongTime(true, 1000))
                {
                    int nRead;

                    // If at least 4 bytes are already waiting, a status query is sent first; then
                    // the input is cleared so those bytes do not spoil later answers.
                    if (m_SerialPort.BytesToRead >= 4) //getPrinterStatus (27 205 1 106) 
                    {
                        m_SndBuffer[0] = 27;
                        m_SndBuffer[1] = 205;
                        m_SndBuffer[2] = 1;
                        m_SndBuffer[3] = 106;
                        m_SndBuffer[4] = 0;

                        ddn = RunCommand_MySndBuffer(5, m_DeviceInputBufferSize, true, 100, out nRead);
                        MakeSleep_Fine10ms(100);
                    }

                    m_SerialPort.DiscardInBuffer();

                    //Уточняем обстановку: текущее состояние принтера
                    m_SndBuffer[0] = 22;

                    ddn = RunCommand_MySndBuffer(1, m_DeviceInputBufferSize, false, 100, out nRead);

                    MakeSleep_Fine10ms(30);

                    //Запрашиваем версию программного обеспечения
                    m_OnPrinterReport(ReportType.Message, 0, "Запрос версии ПО принтера");

                    m_SndBuffer[0] = 23;

                    ddn = RunCommand_MySndBuffer(1, m_DeviceInputBufferSize, true, 100, out nRead);

                    // The device counts as present only if the version request got at least one
                    // byte back. The first byte is shown as a two-digit decimal number.
                    if (nRead > 0)
                    {
                        m_OnPrinterReport(ReportType.Message, 0, string.Format("Версия ПО принтера: {0:D2}", m_RcvBuffer[0]));

                        MakeSleep_Fine10ms(30);

                        //Настраиваем плотность печати!
                        m_SndBuffer[0] = 27;
                        m_SndBuffer[1] = 160;

                        ddn = RunCommand_MySndBuffer(2, m_DeviceInputBufferSize, false, 100, out nRead);
                        MakeSleep_Fine10ms(30);

                        //Настраиваем обрезку
                        m_SndBuffer[0] = 0x1E;
                        m_SndBuffer[1] = 0x0F;

                        ddn = RunCommand_MySndBuffer(2, m_DeviceInputBufferSize, false, 100, out nRead);
                        MakeSleep_Fine10ms(30);
                    }
                    else
                    {
                        ddn = "Принтер не обнаружен";
                    }
                }
                else
                {
                    ddn = "Не удалось установить связь с принтером";
                }
            }
            catch (Exception ex)
            {
                ddn = ex.Message;
            }

            // On any error the port is closed, disposed and set to null. Close errors are appended
            // to the text, and a new Initialize is needed before other calls.
            if (!string.IsNullOrEmpty(ddn))
            {
                try
                {
                    if (m_SerialPort.IsOpen)
                    {
                        m_SerialPort.Close();
                    }
                    m_SerialPort.Dispose();
                }
                catch (Exception ex)
                {
                    ddn += "\r\n";
                    ddn += ex.Message;
                }
                m_SerialPort = null;
            }

            return ddn;
        }


        //Получение статуса принтера
        public override string GetStatusStr(out bool IsReady)
        {
            IsReady = false;

            string s = null;

            m_OnPrinterReport(ReportType.Message, 0, "Запрос статуса принтера");

            m_SndBuffer[0] = 24;

            int trBytes;

            // Exactly one answer byte is expected; any other count leaves IsReady false and
            // produces no status text.
            string je = RunCommand_MySndBuffer(1, m_DeviceInputBufferSize, true, 200, out trBytes);

            if (trBytes == 1)
            {
                // Ready only when the byte is exactly 129 (0x81). For example, 0x83 decodes as
                // paper absent and not ready, although the other bits match.
                IsReady = m_RcvBuffer[0] == 129;

                m_OnPrinterReport(ReportType.Message, 0, string.Format("Статус принтера получен (0x{0:X2})", m_RcvBuffer[0]));

                s = string.Empty;
                s += "Near end: " + (((m_RcvBuffer[0] & 1) == 0) ? "Logic level is low" : "Logic level is high") + "\r\n";
                s += "Paper: " + (((m_RcvBuffer[0] & 2) == 0) ? "Present" : "Absent") + "\r\n";
                s += "Temperature: " + (((m_RcvBuffer[0] & 4) == 0) ? "Not too hot" : "Head too hot to print") + "\r\n";
                s += "Крышка: " + (((m_RcvBuffer[0] & 8) == 0) ? "Закрыта" : "Открыта") + "\r\n";

                if ((m_RcvBuffer[0] & 16) != 0)
                    s += "Ошибка обрезчика\r\n";

                if ((m_RcvBuffer[0] & 32) != 0)
                    s += "Ошибка приёма\r\n";

                //Буфер
                s += "Буфер: " + (((m_RcvBuffer[0] & 64) == 0) ? "Не заполнен" : "Заполнен") + "\r\n";
            }
            else
            {
                m_OnPrinterReport(ReportType.Message, 0, "Статус принтера не получен: " + (je != null ? je : string.Empty));
            }

            MakeSleep_Fine10ms(30);

            // The voltage is requested only after a valid status byte was decoded.
            if (s != null && trBytes > 0)
            {
                m_OnPrinterReport(ReportType.Message, 0, "Запрос напряжения питания принтера");

                m_SndBuffer[0] = 25;

                je = RunCommand_MySndBuffer(1, m_DeviceInputBufferSize, true, 200, out trBytes);
                if (trBytes == 1)
                {
                    // Each unit is 0.11 V. For example, a byte of 218 shows as 24.0 V, formatted
                    // with the current culture's decimal separator.
                    string volt = string.Format("Напряжение питания принтера: {0:N1}В", (Single)(0.11f * m_RcvBuffer[0]));
                    s += volt + "\r\n";
                }
                else
                {
                    m_OnPrinterReport(ReportType.Message, 0, "Напряжения питания принтера не получено: " + (je != null ? je : string.Empty));
                }

                // The full status text, including the voltage line when it was received, is also
                // sent to the report delegate.
                this.m_OnPrinterReport(ReportType.PrinterStatus, 0, s);
            }

            // When the printer is not ready and the last command returned error text, that text
            // replaces the decoded status.
            if (je != null && !IsReady)
                s = je;

            return s;
        }
    }
}
