/*
 * Drives a printer on a serial port at a fixed 115200 baud. Initialize opens the port, waits for
 * CTS, repeats a version request until the printer answers and then sends two setup commands; on
 * failure it disposes the port. Paper feed and bitmap printing send escape-sequence commands
 * through RunCommand_MySndBuffer and then poll the printer's realtime status through GetStatus and
 * PrinterIsBusy until it is idle. GetStatusStr uses the same status value, turning selected bits
 * into text lines through the m_StatusBitsInfo table and counting fault bits to decide IsReady.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Data;

namespace GALDELIX.EmbeddedPrinting
{
    class Custom_Plus4 : AEmbeddedPrinter
    {
        /// <summary>
        /// Used both to open the port and to compute the per-byte time; there is no later switch to
        /// another speed.
        /// </summary>
        protected const int C_MyDefaultSpeed = 115200;


        /// <summary>
        /// Feeds paper in chunks of at most 255 dots and waits for the printer to finish each chunk
        /// before sending the next. With 8 dots per mm, 40 mm gives 320 dots, sent as 255 then 65.
        /// A negative length is fed as its absolute value, and zero sends nothing.
        /// </summary>
        protected override string FeedPaper(int feed_mm)
        {
            if (feed_mm < 0)
            {
                feed_mm = Math.Abs(feed_mm);
            }

            string result = null;

            this.m_OnPrinterReport(ReportType.Message, 0, "Прогон бумаги");
            int traceBackMm = feed_mm * this.DotsPer_mm;
            while (traceBackMm > 0)
            {
                int dotsCnt = traceBackMm;
                if (dotsCnt > 255)
                {
                    dotsCnt = 255;
                }
                // ESC J n     Перемещает бумагу в прямом направлении на вертикальное расстояние [n х 0.127 мм].
                this.m_SndBuffer[0] = 0x1B;
                this.m_SndBuffer[1] = 0x4A;
                this.m_SndBuffer[2] = (byte)dotsCnt;

                int readLen;
                result = this.RunCommand_MySndBuffer(3, this.m_DeviceInputBufferSize, false, 200, out readLen);

                // Sleeps 500 ms, then calls PrinterIsBusy, which also overwrites result with any
                // status error. This repeats while the printer reports printing, feeding or button
                // feed. A status request that gets no six-byte reply reads as not busy and ends
                // the wait, and a failed send skips the wait entirely.
                for (bool waitingHasFinished = false; !waitingHasFinished && String.IsNullOrEmpty(result); waitingHasFinished = !this.PrinterIsBusy(out result))
                {
                    System.Threading.Thread.Sleep(500);
                }

                traceBackMm -= dotsCnt;
                if (!String.IsNullOrEmpty(result))
                {
                    break;
                }
            }
            this.MakeSleep_Fine10ms(30);
            this.m_OnPrinterReport(ReportType.Message, 0, "Прогон бумаги выполнен");

            return result;
        }

        /// <summary>
        /// Builds and sends the image with the same steps as PrintBitmap_By24Lines, where they are
        /// described.
        /// </summary>
        private string PrintBitmap_By32Lines(Bitmap prnImage, Color pixelsColor)
        {
            string result = null;

            int progress = 0;

            //---------------------------------------------------
            this.m_SndBuffer[0] = 0x1D;
            this.m_SndBuffer[1] = 0x57;
            this.m_SndBuffer[2] = 0;
            this.m_SndBuffer[3] = 0;
            int readLen;
            result = this.RunCommand_MySndBuffer(4, false, 100, out readLen);
            this.MakeSleep_Fine10ms(50);
            //-----------------------------------------

            //---------------------------------------------------
            this.m_SndBuffer[0] = 0x1D;
            this.m_SndBuffer[1] = 0x4C;
            this.m_SndBuffer[2] = 0;
            this.m_SndBuffer[3] = 0;
            result = this.RunCommand_MySndBuffer(4, false, 100, out readLen);
            this.MakeSleep_Fine10ms(50);
            //-----------------------------------------

            int tmpInt = prnImage.Height % 24;
            int div = prnImage.Height / 24 + (tmpInt == 0 ? 0 : 1);

            int[,] dataBitmap = new int[div, prnImage.Width];

            Color pixel;

            int currentBit;

            for (int height = 0; height < dataBitmap.GetLength(1); height++)//по вертикали
            {
                for (int j = 0; j < div; j++)//считывание столбцом юнейтов из 24 пикселей
                {
                    int value = 0;    //обнуление значения юнита
                    for (int i = 0; i < 24; i++)
                    {
                        currentBit = 0;
                        int realHeight = 24 * j + i;
                        if (realHeight < prnImage.Height)
                        {
                            pixel = prnImage.GetPixel(height, realHeight);
                            if ((pixel.B == pixelsColor.B) && (pixel.R == pixelsColor.R) && (pixel.G == pixelsColor.G))
                            {
                                currentBit = 1; //1 если пиклесл чёрный
                            }
                        }
                        value = value | (currentBit << (23 - i));//соединяем 2 целых числа поразрядной логической операцией
                    }
                    dataBitmap[j, height] = value;//заносим этот столбец в массив dataBitmap                 
                }
            }

            int sndPos = 0;
            int totalDataLen = dataBitmap.GetLength(1);
            for (int m = 0; m < dataBitmap.GetLength(0); m++)//по горизонтали
            {
                progress = m * 100 / dataBitmap.GetLength(0);
                this.m_OnPrinterReport(ReportType.Progress, progress, "Идёт печать...");

                // ESC * m k [dl dh] [d1 ... dl].  Выбор режима растра(битовой карты)
                this.m_SndBuffer[0] = 0x1B;
                this.m_SndBuffer[1] = 0x2A;
                this.m_SndBuffer[2] = 33;
                this.m_SndBuffer[3] = (byte)(totalDataLen & 0xFF);
                this.m_SndBuffer[4] = (byte)(totalDataLen >> 8);
                for (int i = 0; i < dataBitmap.GetLength(1); i++)
                {
                    this.m_SndBuffer[5 + 3 * i] = (byte)((dataBitmap[m, i] >> 16) & 0xFF);
                    this.m_SndBuffer[5 + 3 * i + 1] = (byte)((dataBitmap[m, i] >> 8) & 0xFF);
                    this.m_SndBuffer[5 + 3 * i + 2] = (byte)((dataBitmap[m, i]) & 0xFF);
                }
                sndPos = 5 + 3 * dataBitmap.GetLength(1);
                result = this.RunCommand_MySndBuffer(sndPos, false, 200, out readLen);
                if (!String.IsNullOrEmpty(result) || !this.mv_PrintEnabled)
                {
                    break;
                }


                // ESC J n     Перемещает бумагу в прямом направлении на вертикальное расстояние [n x 0.127 мм].
                this.m_SndBuffer[0] = 0x1B;
                this.m_SndBuffer[1] = 0x4A;
                this.m_SndBuffer[2] = 0;
                result = this.RunCommand_MySndBuffer(3, false, 200, out readLen);
            }
            for (bool waitingHasFinished = false; !waitingHasFinished && String.IsNullOrEmpty(result); waitingHasFinished = !this.PrinterIsBusy(out result))
            {
                System.Threading.Thread.Sleep(10);
            }
            this.MakeSleep_Fine10ms(20);
            return result;
        }
        /// <summary>
        /// Prints the image as horizontal bands 24 dots tall, turning every column of a band into a
        /// 24-bit value. Each band is sent as one raster command followed by a zero-length feed,
        /// and after the last band the method polls until the printer is no longer busy. A whole
        /// band command must fit in m_SndBuffer: 5 header bytes plus 3 bytes per column, so 384
        /// columns need 1157 bytes.
        /// </summary>
        private string PrintBitmap_By24Lines(Bitmap prnImage, Color pixelsColor)
        {
            string result = null;

            int progress = 0;

            //---------------------------------------------------
            this.m_SndBuffer[0] = 0x1D;
            // Two four-byte setup commands with zero arguments go out before the image, each
            // followed by a 50 ms pause.
            this.m_SndBuffer[1] = 0x57;
            this.m_SndBuffer[2] = 0;
            this.m_SndBuffer[3] = 0;
            int readLen;
            result = this.RunCommand_MySndBuffer(4, false, 100, out readLen);
            this.MakeSleep_Fine10ms(50);
            //-----------------------------------------

            //---------------------------------------------------
            this.m_SndBuffer[0] = 0x1D;
            this.m_SndBuffer[1] = 0x4C;
            this.m_SndBuffer[2] = 0;
            this.m_SndBuffer[3] = 0;
            result = this.RunCommand_MySndBuffer(4, false, 100, out readLen);
            this.MakeSleep_Fine10ms(50);
            //-----------------------------------------

            int tmpInt = prnImage.Height % 24;
            // The band count is rounded up. A height of 50 gives 2 full bands plus one, 3 in
            // total, and the rows of the last band beyond row 49 stay as zero bits.
            int div = prnImage.Height / 24 + (tmpInt == 0 ? 0 : 1);

            // Indexed as [band, column]. The loop variable named height below runs over the x
            // columns.
            int[,] dataBitmap = new int[div, prnImage.Width];

            Color pixel;

            int currentBit;

            for (int height = 0; height < dataBitmap.GetLength(1); height++)//по вертикали
            {
                for (int j = 0; j < div; j++)//считывание столбцом юнейтов из 24 пикселей
                {
                    int value = 0;    //обнуление значения юнита
                    for (int i = 0; i < 24; i++)
                    {
                        currentBit = 0;
                        int realHeight = 24 * j + i;
                        if (realHeight < prnImage.Height)
                        {
                            pixel = prnImage.GetPixel(height, realHeight);
                            if ((pixel.B == pixelsColor.B) && (pixel.R == pixelsColor.R) && (pixel.G == pixelsColor.G))
                            {
                                currentBit = 1; //1 если пиклесл чёрный
                            }
                        }
                        // The top pixel of a band lands in bit 23 and the bottom one in bit 0, so
                        // only the low 24 bits are used.
                        value = value | (currentBit << (23 - i));//соединяем 2 целых числа поразрядной логической операцией
                    }
                    dataBitmap[j, height] = value;//заносим этот столбец в массив dataBitmap                 
                }
            }

            int sndPos = 0;
            // The column count is sent as two little-endian bytes: 384 columns give 0x80 and 0x01.
            int totalDataLen = dataBitmap.GetLength(1);
            for (int m = 0; m < dataBitmap.GetLength(0); m++)//по горизонтали
            {
                progress = m * 100 / dataBitmap.GetLength(0);
                this.m_OnPrinterReport(ReportType.Progress, progress, "Идёт печать...");

                // ESC * m k [dl dh] [d1 ... dl].  Выбор режима растра(битовой карты)
                this.m_SndBuffer[0] = 0x1B;
                this.m_SndBuffer[1] = 0x2A;
                this.m_SndBuffer[2] = 33;
                this.m_SndBuffer[3] = (byte)(totalDataLen & 0xFF);
                this.m_SndBuffer[4] = (byte)(totalDataLen >> 8);
                for (int i = 0; i < dataBitmap.GetLength(1); i++)
                {
                    // Each column is sent as three bytes, top eight dots first.
                    this.m_SndBuffer[5 + 3 * i] = (byte)((dataBitmap[m, i] >> 16) & 0xFF);
                    this.m_SndBuffer[5 + 3 * i + 1] = (byte)((dataBitmap[m, i] >> 8) & 0xFF);
                    this.m_SndBuffer[5 + 3 * i + 2] = (byte)((dataBitmap[m, i]) & 0xFF);
                }
                sndPos = 5 + 3 * dataBitmap.GetLength(1);
                result = this.RunCommand_MySndBuffer(sndPos, false, 200, out readLen);
                // Clearing mv_PrintEnabled stops printing between bands.
                if (!String.IsNullOrEmpty(result) || !this.mv_PrintEnabled)
                {
                    break;
                }


                // ESC J n     Перемещает бумагу в прямом направлении на вертикальное расстояние [n x 0.127 мм].
                this.m_SndBuffer[0] = 0x1B;
                this.m_SndBuffer[1] = 0x4A;
                this.m_SndBuffer[2] = 0;
                result = this.RunCommand_MySndBuffer(3, false, 200, out readLen);
            }
            // Polls every 10 ms until none of the busy bits is set. The poll is skipped when
            // result already holds an error, and a status error ends it with that message.
            for (bool waitingHasFinished = false; !waitingHasFinished && String.IsNullOrEmpty(result); waitingHasFinished = !this.PrinterIsBusy(out result))
            {
                System.Threading.Thread.Sleep(10);
            }
            this.MakeSleep_Fine10ms(20);
            return result;
        }
        protected override string PrintBitmap(Bitmap prnImage, Color pixelsColor)
        {
            // Printing uses the 24-dot band routine.
            return this.PrintBitmap_By24Lines(prnImage, pixelsColor);
        }

        /// <summary>
        /// Describes one status bit: its mask, which state counts as a fault, and the text shown
        /// for each state.
        /// </summary>
        private class StatusBitInfo
        {
            private readonly ulong Mask;
            private readonly bool? FailState;
            private readonly string TextON;
            private readonly string TextOFF;

            /// <summary>
            /// bitOffset may be 0..63 because the mask is shifted as a 64-bit value. A null
            /// failState marks an informational bit that never counts as a fault.
            /// </summary>
            public StatusBitInfo(int bitOffset, bool? failState, string textON, string textOFF)
            {
                this.Mask = ((UInt64)1) << bitOffset;
                this.FailState = failState;
                this.TextON = textON;
                this.TextOFF = textOFF;
            }

            /// <summary>
            /// Adds one to failBitsCnt when the bit's state equals FailState, then returns the text
            /// for that state, which may be null. For bit 32 with FailState true: when set, the
            /// count rises and the temperature message is returned; when clear, null is returned
            /// and the caller adds no line.
            /// </summary>
            public string GetStatusText(ulong stateQWord, ref int failBitsCnt)
            {
                bool bitIsON = ((stateQWord & this.Mask) == 0 ? false : true);

                if (this.FailState != null)
                {
                    if (this.FailState.Value == bitIsON)
                    {
                        failBitsCnt++;
                    }
                }

                return (bitIsON ? this.TextON : this.TextOFF);
            }
        };

        /// <summary>
        /// Array order is the line order in GetStatusStr. Entries with failState true make the
        /// printer not ready when their bit is set, and null entries only add text.
        /// </summary>
        private StatusBitInfo[] m_StatusBitsInfo = new StatusBitInfo[]
        {
            //Range (начало - конец)  Описание
            //-----------------------------------------
            // 15 	- Не определено
            // 16 	- Открыта крышка или закончилась бумага
            new StatusBitInfo(16, true, "Открыта крышка/нет бумаги", "Крышка закрыта/бумага имеется"),
            // 17 	- Обнаружение тёмных пятен(метки на бумаге)
            // 18 - 		Не определено
            // 19 	- Обнаружение бумаги у инициализации
            // 20 	- Нажата кнопка протяжки бумаги
            // 21 	- Нет бумаги (определяется все время)
            // 22 	- Не определено
            // 23 	- Обнаружение фиксации бумаги печатающим механизмом
            // 24 	- Не определено
            // 25 	- Превышение компенсации температуры
            // 26 	- Идёт печать
            new StatusBitInfo(26, null, "Идёт печать", "Не занят печатью"),
            // 27 	- Идёт протяжка бумаги
            new StatusBitInfo(27, null, "Протяжка бумаги", "Не занят протяжкой бумаги"),
            // 28 	- Обнаружение обрыва бумаги в механизме отрезки
            // 29 	- Обнаружена протяжка бумаги с помощью кнопки
            new StatusBitInfo(29, null, "Нажата кнопка протяжки бумаги", "Кнопка протяжки не нажата"),
            // 30 	- Не определено
            // 31 	- Отрезка
            // 32 	- Ошибка: температура матрицы печатающей головки не соответствует рабочему диапазону
            new StatusBitInfo(32, true, "Температура матрицы не в рабочем диапазоне", null),
            // 33 	- Ошибка связи: недостоверные сообщения на входе приемного буфера
            new StatusBitInfo(33, true, "Ошибки при обмене данными", null),
            // 34 	- Ошибки в работе механизма отрезки
            // 35 	- Ошибка: напряжение питания не соответствует рабочему диапазону
            new StatusBitInfo(35, true, "Напряжение питания не в рабочем диапазоне", null),
            // 36 	- Ошибка: низкое напряжение и голодание в буфере печати
            // 37 	- Ошибка: Not acknowledge command error
            new StatusBitInfo(37, true, "Not acknowledge command error", null),
            // 38 	- Не определено
        };

        /// <summary>
        /// The per-byte time is not set here but at the start of Initialize.
        /// </summary>
        public Custom_Plus4(PrinterReportDLG reportDlg) :
            base(8, 8 * 4 * 26, 8 * 4 * 128, 8 * 4 * 64, reportDlg)
        {
        }

        /// <summary>
        /// result starts as a failure message and is cleared only after the version request gets a
        /// reply. Every path that does not reach that point therefore closes and disposes the port
        /// below.
        /// </summary>
        public override string Initialize(string sPortName)
        {
            string result = "Не удалось установить связь с принтером";
            try
            {
                float currentByteLength_bits;         // 8 – биты данных + один стоповый бит.
                currentByteLength_bits = 8 + 1 + 1;  // 8 – биты данных + один стоповый бит.
                // Ten bit times per byte at 115200 baud gives about 0.087 ms.
                this.m_TimeToSendOneByte_ms = currentByteLength_bits * 1000.0f / C_MyDefaultSpeed;

                this.m_OnPrinterReport(ReportType.Message, 0, "Открытие порта...");
                this.m_SerialPort = new SerialPort(
                                                sPortName,
                                                C_MyDefaultSpeed,
                                                Parity.None,
                                                8,
                                                StopBits.One);
                this.m_SerialPort.Open();
                this.m_SerialPort.Handshake = Handshake.None;
                this.m_SerialPort.DtrEnable = false;
                this.m_SerialPort.RtsEnable = false;

                this.m_OnPrinterReport(ReportType.Message, 0, "Включение питания...");
                this.m_SerialPort.DtrEnable = true;

                this.m_OnPrinterReport(ReportType.Message, 0, "Ожидание инициализации принтера...");
                bool cts_ok = this.WaitCtsState_LongTime(true, 1000);
                // Unlike CP405MRS there is no retry here: if CTS does not come up within the wait,
                // Initialize fails.
                if (cts_ok)
                {
                    result = "Не удалось инициализировать принтер";
                    int readLength = 0;

                    //------------------------------------------------------------------------
                    this.m_OnPrinterReport(ReportType.Message, 0, "Запрос версии ПО принтера");
                    m_SndBuffer[0] = 0x1D;
                    m_SndBuffer[1] = 73;
                    m_SndBuffer[2] = 3;
                    int n0 = 10;
                    // Allows up to 11 attempts, because n0 is tested before its decrement: the
                    // values 10 down to 1 each allow another try, and 0 stops. Each attempt waits
                    // up to 100 ms for a reply, then pauses 30 ms if none came or 500 ms after
                    // one.
                    do
                    {
                        RunCommand_MySndBuffer(3, true, 100, out readLength);
                        if (readLength > 0)
                        {
                            // The whole reply is decoded as ASCII without looking for a
                            // terminator.
                            string sVer = System.Text.Encoding.ASCII.GetString(m_RcvBuffer, 0, readLength);
                            this.m_OnPrinterReport(ReportType.Message, 0, "Версия ПО принтера: " + sVer);
                            this.MakeSleep_Fine10ms(500);
                        }
                        else
                        {
                            this.MakeSleep_Fine10ms(30);
                        }
                    } while ((n0-- > 0) && (readLength == 0));
                    //-------------------------------------------------------------------------

                    if (readLength > 0)
                    {
                        result = null;

                        // -------------------------------------------  Выбор сенсора обнаружения отсутствия бумаги
                        this.m_SndBuffer[0] = 0x1D;
                        this.m_SndBuffer[1] = 0x50;
                        this.m_SndBuffer[2] = 0x00;
                        this.m_SndBuffer[3] = 0;
                        result = this.RunCommand_MySndBuffer(4, false, 100, out readLength);
                        this.MakeSleep_Fine10ms(30);
                        // -------------------------------------------

                        // -------------------------------------------  Возможность подачи команды печати, если есть ошибка
                        this.m_SndBuffer[0] = 0x1B;
                        this.m_SndBuffer[1] = 0x33;
                        this.m_SndBuffer[2] = 0x00;
                        result = this.RunCommand_MySndBuffer(3, false, 100, out readLength);
                        this.MakeSleep_Fine10ms(30);
                        // -------------------------------------------
                    }
                }
            }
            catch (Exception e)
            {
                result = e.Message;
            }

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
                this.m_SerialPort = null;
            }

            return result;
        }

        // Возвращает синтетический статус принтера
        // 0 - если произошла ошибка при получении статуса
        protected ulong GetStatus(out string errorMsg)
        {
            // Only a reply of exactly six bytes is accepted; it is loaded into Byte0 to Byte5 of
            // Convert8BytesBlock and read back as QWord0. Any other length, including none, keeps
            // status at 0. A genuine all-zero status therefore cannot be told apart from a failed
            // request.
            ulong status = 0;

            this.m_SndBuffer[0] = 0x10; //команда 16 = Realtime status transmission
            this.m_SndBuffer[1] = 0x04;
            this.m_SndBuffer[2] = 20; // Требуемые данные
            int readLen;
            errorMsg = this.RunCommand_MySndBuffer(3, true, 200, out readLen);
            if (readLen == 6)
            {
                Convert8BytesBlock tmpConvert;

                tmpConvert = new Convert8BytesBlock();
                tmpConvert.Byte0 = this.m_RcvBuffer[0];
                tmpConvert.Byte1 = this.m_RcvBuffer[1];
                tmpConvert.Byte2 = this.m_RcvBuffer[2];
                tmpConvert.Byte3 = this.m_RcvBuffer[3];
                tmpConvert.Byte4 = this.m_RcvBuffer[4];
                tmpConvert.Byte5 = this.m_RcvBuffer[5];

                status = tmpConvert.QWord0;
            }

            return status;
        }
        /// <summary>
        /// Busy means any of bits 26, 27 or 29 is set: 0x04000000 + 0x08000000 + 0x20000000 =
        /// 0x2C000000. A failed status read gives 0 and so reads as not busy, with errorMsg
        /// carrying any exchange error.
        /// </summary>
        protected bool PrinterIsBusy(out string errorMsg)
        {
            // 26 - идет печать
            // 27 - идёт протяжка
            // 29 - протяжка кнопкой
            ulong status = this.GetStatus(out errorMsg);
            return !((status & 0x2C000000UL) == 0);
        }

        /// <summary>
        /// Builds one text line for each table entry whose text for the current bit state is not
        /// null. IsReady is set only when no fault bit is in its fault state, and a zero status is
        /// taken as not received. If the exchange reported an error and the printer is not ready,
        /// the error text replaces the result.
        /// </summary>
        public override string GetStatusStr(out bool IsReady)
        {
            IsReady = false;
            string result = null;

            this.m_OnPrinterReport(ReportType.Message, 0, "Запрос статуса принтера");

            string errorMsg;
            ulong status = this.GetStatus(out errorMsg);
            if (status != 0)
            {
                result = String.Empty;

                int failCnt = 0;
                for (int i = 0; i < this.m_StatusBitsInfo.Length; i++)
                {
                    string s = this.m_StatusBitsInfo[i].GetStatusText(status, ref failCnt);
                    if (!String.IsNullOrEmpty(s))
                    {
                        result += s;
                        result += "\r\n";
                    }
                }

                IsReady = (failCnt == 0);
                // X6 prints at least six hex digits; higher set bits make the number longer.
                this.m_OnPrinterReport(ReportType.Message, 0, String.Format("Статус принтера получен (0x{0:X6})", status));
            }
            else
            {
                this.m_OnPrinterReport(ReportType.Message, 0, "Статус принтера не получен: " + (errorMsg != null ? errorMsg : String.Empty));
            }
            this.MakeSleep_Fine10ms(30);
            if ((errorMsg != null) && (!IsReady))
            {
                result = errorMsg;
            }
            return result;
        }
    }
}
