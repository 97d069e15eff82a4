/*
 * Base class for serial-port receipt printers. It holds the shared send and receive buffers, the
 * timing helpers and the block-wise send/receive routine that subclasses use for every command. A
 * subclass's Initialize opens m_SerialPort and sets the per-byte send time. Every other call
 * depends on that port. The public PrintBitmap and PrintTestInfo combine the subclass's FeedPaper,
 * PrintBitmap and CutPaper into one ticket sequence. CancelOperation clears mv_DoWork, which every
 * sleep and wait loop checks, so another thread can stop long operations. Methods report errors by
 * returning text; a null or empty string means success.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;

namespace GALDELIX.EmbeddedPrinting
{
    /// <summary>
    /// Subclasses must set m_SerialPort in Initialize before any other command runs, because
    /// RunCommand_MySndBuffer and the CTS waits use it directly.
    /// </summary>
    internal abstract class AEmbeddedPrinter
    {
        //-----------------------Эта группа нужна для создания принтера по имени--------------
        internal const string C_FTP639MCL_TR_NAME = "FTP639MCL";
        internal const string C_CP405MRS_NAME = "CP405MRS";
        internal const string C_CP405MRS_LOWSPEED_NAME = "CP405MRS_LS";
        internal const string C_CUSTOMPLUS4_NAME     = "Custom PLUS4";

        /// <summary>
        /// Lists the exact names that S_GetPrinterInstanceByName recognises; the comparison there
        /// is case-sensitive.
        /// </summary>
        public static readonly string[] S_SupportPrinters = 
            new string[] { C_FTP639MCL_TR_NAME,
                           C_CP405MRS_NAME,
                           C_CP405MRS_LOWSPEED_NAME,
                           C_CUSTOMPLUS4_NAME
                         };

        //------------------------Внутренние константы и объекты----------------------------
        protected const int C_WindowsShedulerTick_MS = 10;
        protected const string CS_WAKEUP_FAIL            = "Принтер не включается. Возможно, нет питания";
        protected const string CS_PORT_NOT_OPEN          = "Порт не открыт";
        protected const string CS_PRINTER_ALREADY        = "Принтер уже готов к работе";

        /// <summary>
        /// One clock, started when the object is created, serves as the time base for every
        /// deadline in the sleep and CTS-wait helpers and in subclass row pacing.
        /// </summary>
        protected Stopwatch m_MyGlobalWatcher = Stopwatch.StartNew();
        protected PrinterReportDLG m_PrinterReportDLG;

        protected byte[] m_SndBuffer;
        /// <summary>
        /// Answers are always read from index 0 and capped at 64 bytes, whatever the device sends.
        /// </summary>
        protected byte[] m_RcvBuffer = new byte[64];

        /// <summary>
        /// Default block size used by the short RunCommand_MySndBuffer overload, so longer commands
        /// are split into blocks of this many bytes.
        /// </summary>
        protected readonly int m_DeviceInputBufferSize = 128;

        //---------Параметры синхронизации--------------
        protected volatile bool mv_DoWork = true;   //устанавливается внешним аппаратом для прерывания работы
        protected volatile bool mv_PrintEnabled = true; //дополнительный флаг для прерывания печати

        //------------Параметры настроек принтера--------------------

        protected SerialPort m_SerialPort = null;
        /// <summary>
        /// Width in dots of a printed line; MakeBitmap_PrintTestInfo uses it for the bitmap width,
        /// and a subclass's row encoder expects images of this width.
        /// </summary>
        public readonly int DotsPerLine;
        public readonly int DotsPer_mm;

        //Время, за которое мы передаём байт
        protected double m_TimeToSendOneByte_ms = 1.0;

        //------------------------ВНУТРЕННИЕ функции, которые могут переопределяться наследниками----------
        protected AEmbeddedPrinter(int dotsPerMM, int _DotsPerLine, int sndBufSize, int _DeviceInputBufferSize, PrinterReportDLG reportDlg)
        {
            // m_SndBuffer must be large enough for the longest single command a subclass builds,
            // such as one image row plus its command byte.
            DotsPerLine = _DotsPerLine;
            DotsPer_mm = dotsPerMM;
            m_PrinterReportDLG = reportDlg;
            m_DeviceInputBufferSize = _DeviceInputBufferSize;
            m_SndBuffer = new byte[sndBufSize];
        }

        /// <summary>
        /// Базовый вариант - принтер не поддерживает обрезку бумаги
        /// </summary>
        protected virtual bool HasCutter { get { return false; } }

        /// <summary>
        /// Returning null means "done, no error", so callers treat a printer without a cutter as a
        /// successful cut.
        /// </summary>
        protected virtual string CutPaper()
        { return null; }

        #region Вспомогательные процедуры
        /// <summary>
        /// Returns null for any unknown name. Both CP405MRS names create the same class and differ
        /// only in the baud rate passed: 38400 or 9600.
        /// </summary>
        public static AEmbeddedPrinter S_GetPrinterInstanceByName(string prnname, PrinterReportDLG reportDlg)
        {
            AEmbeddedPrinter outprnIns = null;

            if (prnname == C_FTP639MCL_TR_NAME)
                outprnIns = new FTP639MCL_WithTrentino(reportDlg);

            if (prnname == C_CP405MRS_NAME)
                outprnIns = new CP405MRS(reportDlg, 38400);

            if (prnname == C_CP405MRS_LOWSPEED_NAME)
                outprnIns = new CP405MRS(reportDlg, 9600);

            if (prnname == C_CUSTOMPLUS4_NAME)
                outprnIns = new Custom_Plus4(reportDlg);

            return outprnIns;
        }

        //Передача сообщения о состоянии принтера делегату отчёта, если он задан
        protected void m_OnPrinterReport(ReportType reportType, int progress, string msg)
        {
            // Report callbacks run synchronously on the printing thread, so a slow handler delays
            // the serial timing.
            if (m_PrinterReportDLG != null)
                m_PrinterReportDLG(this, reportType, progress, msg);
        }

        #region Функции "правильной" остановки для уменьшения количества "откачек" и увеличения точности печати
        //автоматически использует функции Thread.Sleep(0), Thread.Sleep(30),  Thread.Sleep(t) и Thread.SpinWait(n)
        protected bool MakeSleep_Fine10ms(int time_ms)
        {
            // Sleeps in 200 ms chunks so that a cancel is noticed within about 200 ms. A remainder
            // that is not a multiple of 10 gets 10 ms added. For example, 455 ms gives two 200 ms
            // sleeps and then one of 65 ms; 450 gives 400 plus 50.
            int n200 = time_ms / 200;
            int ost = time_ms % 200;
            //Количество полных 200мсec интервалов
            while ((n200--) > 0 && mv_DoWork)
                Thread.Sleep(200);

            // The return value is mv_DoWork, so false tells the caller the wait was cut short by
            // CancelOperation.
            if (mv_DoWork && ost != 0)
                Thread.Sleep(ost + (ost % C_WindowsShedulerTick_MS == 0 ? 0 : C_WindowsShedulerTick_MS));
            return mv_DoWork;
        }

        protected bool MakeSleep_Fine_1ms(int time_ms)
        {
            long nextTicks;

            // The deadline is fixed before any sleeping, so the final spin makes up for
            // oversleeping in the coarse steps rather than adding to it.
            nextTicks = m_MyGlobalWatcher.ElapsedMilliseconds + time_ms;

            int n200 = time_ms / 200;
            int ost = time_ms % 200;

            while ((n200--) > 0 && mv_DoWork)
                Thread.Sleep(200);

            if (mv_DoWork)
            {
                if (ost != 0)
                {
                    int ost2;
                    // Sleeps only whole 10 ms scheduler ticks of the remainder and leaves the rest
                    // to the spin loop. For example, 237 ms gives 200, then 30, then spinning
                    // until 237 ms have passed since the call.
                    int nostW10_ms = Math.DivRem(ost, C_WindowsShedulerTick_MS, out ost2);

                    if (nostW10_ms > 0)
                        Thread.Sleep(nostW10_ms * C_WindowsShedulerTick_MS);
                }

                // This spin does not check mv_DoWork, so after a cancel during this phase it still
                // runs to the deadline.
                while ((nextTicks - m_MyGlobalWatcher.ElapsedMilliseconds) > 0)
                {
                    Thread.Sleep(0);
                    Thread.SpinWait(1000);
                }
            }
            return mv_DoWork;
        }

        //time_usec - время в микросекундах, которое надо ждать
        //Эта процедура - для чуть большей точности. Значительно отличаетcя только при длинных ожиданиях
        protected bool MakeSleep_SuperFine(int time_usec)
        {
            long nextTicks = m_MyGlobalWatcher.ElapsedTicks;

            // Casting Frequency to long before multiplying keeps microsecond waits in 64-bit tick
            // arithmetic, so long delays do not overflow int.
            nextTicks += (long)Stopwatch.Frequency * time_usec / 1000000;

            // Whole 30 ms slices of the wait are slept and the rest is spun. For example, 95000 µs
            // gives three 30 ms sleeps and then about 5 ms of spinning.
            int n30 = time_usec / 1000 / 30;  

            while ((n30--) > 0 && mv_DoWork)
                Thread.Sleep(30);

            while (mv_DoWork && (nextTicks - m_MyGlobalWatcher.ElapsedTicks) > 0)
            {
                Thread.SpinWait(500);
            }
            return mv_DoWork;
        }


        //Процедура, которая ждёт CtsHolding. Если новое состояние CtsHolding не наступило в maxWaitTime_MS, вернётся False 
        protected bool WaitCtsState_LongTime(bool newState, int maxWaitTime_MS)
        {
            long nextTicks = m_MyGlobalWatcher.ElapsedMilliseconds + maxWaitTime_MS;
            // Polls every 50 ms until CTS reaches newState, the time limit passes, or work is
            // cancelled.
            for (; mv_DoWork && m_SerialPort.CtsHolding != newState && (nextTicks - m_MyGlobalWatcher.ElapsedMilliseconds) > 0; )
                Thread.Sleep(50);

            // The result is the CTS state at return, not whether the wait timed out, so a state
            // reached exactly at the deadline still counts as success.
            return (m_SerialPort.CtsHolding == newState);
        }

        /// <summary>
        /// Same contract as WaitCtsState_LongTime, but it spins instead of sleeping 50 ms, so it
        /// reacts within microseconds. It is used inside the send loop, where short CTS gaps are
        /// expected.
        /// </summary>
        private bool WaitCtsState(bool newState, int maxWaitTime_MS)
        {
            long nextTicks = m_MyGlobalWatcher.ElapsedMilliseconds + maxWaitTime_MS;
            while (mv_DoWork && m_SerialPort.CtsHolding != newState && (nextTicks - m_MyGlobalWatcher.ElapsedMilliseconds) > 0)
            {
                Thread.Sleep(0);
                Thread.SpinWait(1000);
            }
            return (m_SerialPort.CtsHolding == newState);
        }



        #endregion
        #endregion

        #region ВНУТРЕННИЕ функции чтения и записи

        /// <summary>
        /// Процедура подготовки или выполнения команды отправки и получения ответа
        /// </summary>
        protected virtual string RunCommand_MySndBuffer(int sndCmdLen, int bytesPerBlock, bool hasAnswer, int waintAnswerTime_MS, out int readedAnswerBytesLen)
        {
            string s = null;

            readedAnswerBytesLen = 0;

            try
            {
                TimeSpan startTime;
                double msec = 0;

                // RTS is raised for the whole transfer. The CTS-low branch below drops it briefly
                // and raises it again to prompt the device.
                m_SerialPort.RtsEnable = true;
                // Stale input is discarded only when an answer is expected, so old bytes cannot be
                // mistaken for the reply.
                if (hasAnswer)
                    m_SerialPort.DiscardInBuffer();
                //Отправка байтов команды
                int nsended = 0;

                int sndCurrBufLen;

                for (int sndCurrBufBegin = 0; sndCurrBufBegin < sndCmdLen;)
                {
                    // When CTS is low, the code pulses RTS low for one byte time and then allows
                    // up to 100 ms for CTS to come back. If it does not, "Ошибка печати" is
                    // returned and the rest of the command is not sent.
                    if (!m_SerialPort.CtsHolding)
                    {
                        m_SerialPort.RtsEnable = false;
                        MakeSleep_SuperFine((int)((m_TimeToSendOneByte_ms * 1000)));
                        m_SerialPort.RtsEnable = true;

                        if (!WaitCtsState(true, 100))
                        { s = "Ошибка печати"; break; }
                    }

                    if (m_SerialPort.CtsHolding)
                    {

                        startTime = m_MyGlobalWatcher.Elapsed;

                        // Each block is at most bytesPerBlock bytes. For example, 73 bytes with
                        // 16-byte blocks go out as 16, 16, 16, 16 and 9.
                        sndCurrBufLen = (sndCmdLen - nsended) > bytesPerBlock ? bytesPerBlock : (sndCmdLen - nsended);

                        m_SerialPort.Write(m_SndBuffer, sndCurrBufBegin, sndCurrBufLen);

                        msec = (m_MyGlobalWatcher.Elapsed - startTime).TotalMilliseconds;

                        // If Write returned in less than 90 % of one byte's transmit time, the
                        // code waits out the rest. At 0.0868 ms per byte with a 0.02 ms write, it
                        // sleeps (0.0868 − 0.02) × 1000 = 66 µs.
                        if (msec < 0.9 * m_TimeToSendOneByte_ms)
                        {
                            MakeSleep_SuperFine((int)((m_TimeToSendOneByte_ms - msec) * 1000));
                        }

                        nsended += sndCurrBufLen;
                        sndCurrBufBegin += sndCurrBufLen;
                    }
                }

                // Gives the device up to 100 ms to reassert CTS after the last block. The result
                // is not checked.
                if (!m_SerialPort.CtsHolding)
                    WaitCtsState(true, 100);

                if (hasAnswer)
                {
                    int rcv = 0;
                    int btr;
                    int rcvCurrBytesToRead;//кол-во байтов, фактически считываемых на текущем цикле

                    // The first-byte wait is rounded up to 50 ms steps: 200 ms gives 4 polls and
                    // 120 ms gives 3.
                    int stepsCnt = waintAnswerTime_MS / 50 + ((waintAnswerTime_MS % 50) == 0 ? 0 : 1);

                    //Ждём первый байт
                    do
                    {
                        if (m_SerialPort.BytesToRead != 0)
                            break;

                        MakeSleep_Fine10ms(50);
                    }
                    while (mv_DoWork && (--stepsCnt) > 0);

                    // Reading ends when the buffer is full or after 10 consecutive empty polls,
                    // each about one byte time long. A silent device therefore ends the answer
                    // after roughly ten byte times.
                    int skipReadCnt = 0;
                    do
                    {
                        btr = m_SerialPort.BytesToRead;
                        if (btr != 0)
                        {
                            skipReadCnt = 0;
                            // Limits each read to the space left in m_RcvBuffer; once it is full
                            // the loop exits, and any further bytes stay in the port.
                            if (btr > (m_RcvBuffer.Length - rcv))
                                btr = m_RcvBuffer.Length - rcv;
                            if (btr == 0)
                                break;

                            rcvCurrBytesToRead = m_SerialPort.Read(m_RcvBuffer, rcv, btr);

                            rcv += rcvCurrBytesToRead;
                        }
                        else //Если нет байт, то ждём
                        {
                            MakeSleep_SuperFine((int)((m_TimeToSendOneByte_ms * 1000)));
                            skipReadCnt++;
                        }
                    }
                    while (mv_DoWork && skipReadCnt < C_WindowsShedulerTick_MS);

                    // The count is the number of valid bytes at the start of m_RcvBuffer. It stays
                    // 0 when no answer was requested or none arrived.
                    readedAnswerBytesLen += rcv;
                }
            }
            catch (Exception ex)
            { s = ex.Message; }

            // Port exceptions are turned into their message text, so callers only ever see a
            // string. Null means the whole command was sent and no error occurred.
            return s;
        }

        //Упрощённый вызов процедуры RunCommand_MySndBuffer с максимально допустимым размером буфера
        protected string RunCommand_MySndBuffer(int sndCmdLen, bool hasAnswer, int waintAnswerTime_MS, out int readedAnswerBytesLen)
        {
            // Sends in blocks of the device's input buffer size; the caller must already have
            // placed sndCmdLen bytes in m_SndBuffer.
            return RunCommand_MySndBuffer(sndCmdLen, m_DeviceInputBufferSize, hasAnswer, waintAnswerTime_MS, out readedAnswerBytesLen);
        }

        protected string RunShortCommandWithoutAnswer(params byte[] cmd)
        {
            // The bytes are copied outside the try block, so a command longer than m_SndBuffer
            // throws to the caller instead of returning text.
            for (int i = 0; i < cmd.Length; i++)
                m_SndBuffer[i] = cmd[i];

            int q;
            return RunCommand_MySndBuffer(cmd.Length, m_DeviceInputBufferSize, false, 200, out q);
        }

        #endregion


        public void CancelOperation()
        {
            // Volatile write; other threads' sleep helpers see it at their next check and return
            // false, and the send, answer and CTS loops stop.
            mv_DoWork = false;
        }

        public void CancelPrinting()
        {
            mv_PrintEnabled = false;
        }

        public virtual string Finalize()
        {
            // With no port open, it does nothing and returns null. In every case m_SerialPort ends
            // up null, so Initialize is needed before the next command.
            string s = null;
            if (m_SerialPort != null)
            {
                try
                {


                    if (m_SerialPort.IsOpen)
                    {
                        // DTR is dropped before Close so the line goes to the same low state that
                        // subclasses use before powering the device.
                        m_SerialPort.DtrEnable = false;
                        m_SerialPort.Close();

                    }
                    m_SerialPort.Dispose();
                }
                catch (Exception ex)
                { s = ex.Message; }
                m_SerialPort = null;
            }
            return s;
        }

        //--------------------------Абстрактные процедуры: должны бытью реализованы в наследниках
        public abstract string Initialize(string sPortName);
        /// <summary>
        /// Besides the text, subclasses report readiness in IsReady. MakeBitmap_PrintTestInfo
        /// splits the returned text on CR/LF into printed lines, and treats null or empty as
        /// failure.
        /// </summary>
        public abstract string GetStatusStr(out bool IsReady);
        protected abstract string PrintBitmap(Bitmap prnImage, Color pixelsColor);
        protected abstract string FeedPaper(int feed_mm);

        protected Bitmap MakeBitmap_PrintTestInfo(string[] mainDeviceIdentityInfo, Color pixelsColor)
        {
            // The canvas is twice the line width tall and is cropped at the end to the height
            // actually used; rows drawn below that limit are lost.
            Bitmap prnBMP = new Bitmap(this.DotsPerLine, 2 * this.DotsPerLine);
            Graphics g = Graphics.FromImage(prnBMP);

            // Single-bit text and no smoothing keep every pixel either pixelsColor or untouched,
            // because subclass PrintBitmap marks only pixels that exactly match the colour.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            Brush blackBrush    = new SolidBrush(pixelsColor);
            Pen blackPen        = new Pen(pixelsColor, 2);

            bool ready;

            StringFormat strFormat1 = new StringFormat();
            strFormat1.Alignment = StringAlignment.Center;
            strFormat1.LineAlignment = StringAlignment.Center;

            StringFormat strFormat11 = new StringFormat();
            strFormat11.Alignment = StringAlignment.Near;
            strFormat11.LineAlignment = StringAlignment.Center;

            float startX = 1f;
            float startY = 1f;

            float currX = startX;
            float currY = startY;

            float widthLine = DotsPerLine;
            float sizeFont = 14;

            Font boldFont = new Font(FontFamily.GenericSansSerif, sizeFont, FontStyle.Bold);
            // Each text row is 22 pixels tall (font size 14 plus 8). For example, 3 identity
            // lines, 7 status lines and the two summary lines give a crop height of 1 + 12 × 22 =
            // 265.
            float heightRow = sizeFont + 8;
            RectangleF currRect = new RectangleF(currX, currY, widthLine, heightRow);

            for (int i = 0; i < mainDeviceIdentityInfo.Length; i++)
            {
                g.DrawString(mainDeviceIdentityInfo[i], boldFont, blackBrush, currRect, strFormat11);
                currY += heightRow;
                currRect.Offset(0, heightRow);
            }

            currRect.X = currX;
            currRect.Y = currY;
            currRect.Height = heightRow;

            // Queries the printer over the port while building the image, so this only works after
            // a successful Initialize.
            string s = GetStatusStr(out ready);

            if (!string.IsNullOrEmpty(s))
            {
                string[] sa = s.Split(new char[] {'\r','\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < sa.Length; i++)
                {
                    g.DrawString(sa[i], boldFont, blackBrush, currRect, strFormat11);
                    currY += heightRow;
                    currRect.Offset(0, heightRow);

                }

                g.DrawString(string.Format("Состояние принтера: {0}", ready ? "ГОТОВ" : "НЕ ГОТОВ"), boldFont, blackBrush, currRect, strFormat11);
                currY += heightRow;
                currRect.Offset(0, heightRow);

                g.DrawString(string.Format("Дата и время печати:   {0}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")), boldFont, blackBrush, currRect, strFormat11);
                currY += heightRow;

                RectangleF toPrintRect = new RectangleF(0,0, DotsPerLine, currY);
                // Crops from the top of the canvas down to the last row drawn.
                prnBMP = prnBMP.Clone(toPrintRect, prnBMP.PixelFormat);

            }
            else
            {
                // No status text means no image; PrintTestInfo turns this into its "cannot build
                // print data" error.
                prnBMP = null;
            }

            return prnBMP;
        }


        public virtual string PrintBitmap(Bitmap prnImage, int feedBefore_mm, int feedAfter_mm, bool autoCutPaper)
        {
            string s = null;
            try
            {

                // With a cutter and auto-cut, the leading feed is moved to after the cut, so the
                // blank margin for the next ticket is pushed out after cutting.
                bool hasCutter_and_autocut = HasCutter && autoCutPaper;

                // Each later step runs only if the earlier steps returned null or empty text.
                if (feedBefore_mm > 0 && !hasCutter_and_autocut)
                    s = FeedPaper(feedBefore_mm);

                if (string.IsNullOrEmpty(s))
                {

                    s = this.PrintBitmap(prnImage, Color.Blue);


                    if (string.IsNullOrEmpty(s))
                    {
                        if (feedAfter_mm > 0)
                        {
                            // A 50 ms pause separates the last image row from the feed command.
                            MakeSleep_Fine10ms(50);
                            s = FeedPaper(feedAfter_mm);
                        }

                        // The results of the feed and cut replace earlier text, so the returned
                        // string reflects the last step that ran.
                        if (autoCutPaper) s = CutPaper();

                        // This is the moved leading feed, sent after the cut.
                        if (hasCutter_and_autocut && feedBefore_mm > 0)
                            s = FeedPaper(feedBefore_mm);

                        if (string.IsNullOrEmpty(s))
                        {
                            // After success, a 1 s pause gives the device time to finish before
                            // the method returns.
                            MakeSleep_Fine10ms(1000);

                        }

                    }
                }


            }
            catch (Exception ex)
            {
                s = ex.Message;

            }

            return s;

        }


        /// <summary>
        /// Same sequence as PrintBitmap, building the bitmap with Color.Blue, the colour then
        /// passed to the subclass PrintBitmap as ink. It has no exception handler.
        /// </summary>
        public string PrintTestInfo(string[] mainDeviceIdentityInfo, int feedBefore_mm, int feedAfter_mm, bool autoCutPaper)
        {
            string s = null;

            Bitmap prnImage = MakeBitmap_PrintTestInfo(mainDeviceIdentityInfo, Color.Blue);

            if (prnImage == null)
            {
                s = "Не удалось сформировать данные для печати";
                return s;
            }

            bool hasCutter_and_autocut = HasCutter && autoCutPaper;

            if (feedBefore_mm > 0 && !hasCutter_and_autocut)
            {
                s = FeedPaper(feedBefore_mm);
            }

            if (string.IsNullOrEmpty(s))
            {

                s = this.PrintBitmap(prnImage, Color.Blue);
            }

            if (string.IsNullOrEmpty(s))
            {
                if (feedAfter_mm > 0)
                {
                    // The results of this feed and the following cut are not stored, so only the
                    // image print and the final leading feed decide the returned text.
                    FeedPaper(feedAfter_mm);
                }

                if (autoCutPaper)
                {
                    CutPaper();
                }


                if (feedBefore_mm > 0)
                {
                    if (hasCutter_and_autocut)
                        s = FeedPaper(feedBefore_mm);
                }
            }

            if (string.IsNullOrEmpty(s))
            {
                MakeSleep_Fine10ms(1000);
            }

            return s;

        }
    }

}
