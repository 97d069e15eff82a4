/*
 * Prints one counter verification protocol, either through a Windows printer with printDocument1
 * or on an embedded printer obtained from AEmbeddedPrinter, as chosen by the two radio buttons.
 * Two static methods draw the same protocol with GDI+. DrawPrn_UniPrinter_4In uses an eight-column
 * table for wide output. DrawPrn_UniPrinter_3In uses six columns and wrapped lines for narrow
 * output. Each draws onto a given Graphics or, when given null, onto a new Bitmap that it returns.
 * button1.Tag is a busy marker shared by the print handlers, button1_Click and FormClosing:
 * non-null means a job is running, so the button cancels instead of closing and the user cannot
 * close the form.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices;
using GALDELIX.EmbeddedPrinting;

using SPU_33.CommonTypes;
using SPUDBModule.EventLogging;
using SPU_33;
using GALDELIX.UtilityLibCommon;
using System.Linq;

namespace SPUDBModule.CheckingForm
{
    internal partial class FormPrinting : Form
    {
        private UniversalMasterDevice m_mdevRef;
        private Device_GFGA_443_SPU3 m_gfgaSlaveRef;
        /// <summary>
        /// Supplies the installation name and serial number printed in the protocol header.
        /// </summary>
        private SPUDeviceInfo m_spuInfo;
        /// <summary>
        /// The verification result drawn by both layouts; its ProtocolNumber also names the Windows
        /// print job.
        /// </summary>
        private CounterCheckResultData m_CounterCheckData;
        /// <summary>
        /// Holds the embedded printer's name, serial port, paper skip, feed and autocut options.
        /// FormPrinting_Load reads Prn_Name, so the five-argument constructor must have supplied
        /// these settings before the form loads.
        /// </summary>
        private SPUNonMTSettings m_SPUNonMTSettings;

        /// <summary>
        /// Set anew on every embedded print and kept afterwards, so button1_Click can cancel and
        /// finalize the current device.
        /// </summary>
        private AEmbeddedPrinter m_EmbeddedPrinter = null;
        
        public FormPrinting( )
        {
            InitializeComponent();
        }

        /// <summary>
        /// Progress callback handed to AEmbeddedPrinter.S_GetPrinterInstanceByName. A null msg
        /// leaves the status text as it was. Progress is applied only for ReportType.Progress and
        /// only within 0 to 100, the range the progress bar keeps by default; its Value setter
        /// throws outside Minimum..Maximum.
        /// </summary>
        private void PrinterReportImpl( object sender, ReportType reportType, int progress, string msg )
        {
            if( msg != null )
            {
                this.toolStripStatusLabel1.Text = msg;
            }
            if( ( reportType == ReportType.Progress ) && ( progress >= 0 ) && ( progress <= 100 ) )
            {
                this.toolStripProgressBar1.Value = progress;
            }
            // Invalidate followed by Update repaints at once instead of waiting for the message
            // loop, so each report becomes visible immediately.
            this.Invalidate();
            this.Update();
        }

        /// <summary>
        /// The parameterless constructor runs first, so the controls exist before the references
        /// are stored.
        /// </summary>
        public FormPrinting( UniversalMasterDevice mdevRef, Device_GFGA_443_SPU3 gfgaSlaveRef,
            SPUDeviceInfo spuInfo, SPUNonMTSettings _SPUNonMTSettings, 
            CounterCheckResultData _CounterCheckData
            ) : this()
        {
            m_mdevRef = mdevRef;
            m_gfgaSlaveRef = gfgaSlaveRef;
            m_spuInfo = spuInfo;
            m_SPUNonMTSettings = _SPUNonMTSettings;
            m_CounterCheckData = _CounterCheckData;
        }

        /// <summary>
        /// Chooses the initial print mode. With no embedded printer name configured, only the
        /// Windows printer path is possible, so it is selected and the embedded option is disabled.
        /// </summary>
        private void FormPrinting_Load( object sender, EventArgs e )
        {
            if( string.IsNullOrEmpty( m_SPUNonMTSettings.Prn_Name ) )
            {
                this.radioButton_PrintWin.Checked = true;
                // Called directly because Checked raises CheckedChanged only when the value
                // changes; the direct call applies the matching control states in every case.
                this.radioButton_PrintWin_CheckedChanged( this.radioButton_PrintWin, EventArgs.Empty );
                this.radioButton1.Enabled = false;
                return;
            }
            this.radioButton1.Enabled = true;

            this.radioButton1.Checked = true;
            // radioButton1 is already checked by InitializeComponent, so assigning true raises no
            // event; this call enables the print button and disables the printer list.
            this.radioButton_PrintWin_CheckedChanged( this.radioButton1, EventArgs.Empty );
        }

        /// <summary>
        /// Вычерчивает в указанной графической области строку таблицы, применяющую указанный шрифт, 
        /// начало ячеек, высоту строки, зобозначаемую в указанном brush, ширину ячеек и их содержимое
        /// </summary>
        /// <param name="gr">Графическая область, в пределах которой происходит вычерчивание</param>
        /// <param name="font">Шрифт для печати текстового содержимого ячеек</param>
        /// <param name="x">Начало ячеек строки</param>
        /// <param name="y">Вертикальное положение строки</param>
        /// <param name="rowHeight">Высота строки</param>
        /// <param name="br">Брашь для рисования текстового содержимого ячеек</param>
        /// <param name="colW">массив ширин ячеек строки</param>
        /// <param name="txtData">массив текстового содержимого ячеек</param>
        private static void DrawTableRow( Graphics gr, Font font, float x, float y, 
            float rowHeight, Brush br,
            float[] colW, string[] txtData )
        {
            // Each cell's text is centred both ways inside a rectangle of the row's height and
            // that column's width.
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            float colX = x;
            // Stops at the shorter of the two arrays, so extra texts or widths are ignored; for
            // example, widths {40, 108.6} with eight texts draw only two cells.
            for( int valCount = 0; ( valCount < txtData.Length ) && ( valCount < colW.Length ); valCount++ )
            {
                RectangleF rc = new RectangleF( colX, y, colW[valCount], rowHeight );
                // colX advances before drawing, so cell i starts at x plus the sum of widths
                // 0..i-1.
                colX += colW[valCount];
                gr.DrawString( txtData[valCount], font, br, rc, sf );
            }
        }

        /// <summary>
        /// Отрисовывает на объекте <see cref="System.Drawing.Graphics"/> без привязки к печати 
        /// бланк отчёта для (или из) <see cref="CounterCheckResultData"/>
        /// единичной метрологической поверки счётчиков учёта природного газа
        /// </summary>
        /// <param name="gr">Объект <see cref="System.Drawing.Graphics"/>, на котором отрисовывается отчёт.</param>
        /// <param name="scrFontSize">Базовый размер шрифта протокола</param>
        /// <param name="dotsPerMM">Число точек на миллиметр, задаёт ширину колонки "№" таблицы</param>
        /// <param name="spuDevInfo"><see cref="SPUDeviceInfo"/> содержит информацию о 
        /// типе подключённого СПУ и дополнительных реквизитах устройства</param>
        /// <param name="counterCheckData"><see cref="CounterCheckResultData"/> содержит информацию о 
        /// результатах проведения поверки одного счётчика учёта природного газа, в том числе
        /// номер протокола поверки, даты и время начала и окончания поверки, результат поверки,
        /// показания счётчика в начале и в конце поверки, число точек поверки, режим проведения
        /// поверки.</param>
        /// <param name="width">Ширина вычерчиваемого протокола в точках</param>
        /// <param name="offsetX">Смещение по горизонтали начала протокола в пределах обалсти 
        /// гайфического вывода (<see cref="System.Drawing.Graphics"/> - <paramref name="gr"/>)</param>
        /// <param name="offsetY">Смещение по вертикали начала протокола в пределах обалсти 
        /// гайфического вывода (<see cref="System.Drawing.Graphics"/> - <paramref name="gr"/>)</param>
        /// <returns>Если значение аргумента <paramref name="gr"/> не определено (null), метод возвращает
        /// созданный objekt <seealso cref="System.Drawing.Bitmap"/>  с вычерченным протоколом.</returns>
        public static Bitmap DrawPrn_UniPrinter_4In(Graphics gr, float scrFontSize, int dotsPerMM, SPUDeviceInfo spuDevInfo,
            CounterCheckResultData counterCheckData, int width, float offsetX, float offsetY )
        {
            // Stays null when the caller passes a Graphics, so printing through PrintPage gets
            // null back.
            Bitmap bitmap = null;
            Color clr = Color.Black;
            float fWidth = (float) width;


            // начальные размеры протокола:
            float param1_FontSize = scrFontSize;
            // Sizes are in the units of gr. With a base size of 14, the title font is 14 with a
            // step of 22, the body font is 12 with a line step of 22, and header lines step by 20.
            Font protocolNumberFont = new Font( FontFamily.GenericSansSerif, param1_FontSize, FontStyle.Bold );
            float fProtoNumYSize = param1_FontSize + 8;

            float param2_FontSize = scrFontSize - 2;
            float param2_LineSpacing = param2_FontSize + 10;

            float param3_FontSize = param2_FontSize;
            float param3_LineSpacing = param3_FontSize + 8;

            float param4_FontSize = param2_FontSize;

            // Indices 0 to 7 are assigned below, so S_MeasPointsTableHeader needs at least eight
            // entries. Column 0 is 5 mm wide and the rest share the remaining width equally: width
            // 800 at 8 dots per mm gives 40, then seven columns of (800 - 40) / 7 ≈ 108.6.
            float[] colWidth = new float[Consts_SPUCommon.S_MeasPointsTableHeader.Length];
            colWidth[0] = dotsPerMM * 5; // при печати в поле "№" с левого края укладывается всегда одна цифра
            colWidth[1] = ( fWidth - colWidth[0] ) / 7;
            colWidth[2] = ( fWidth - colWidth[0] ) / 7;
            colWidth[3] = ( fWidth - colWidth[0] ) / 7;
            colWidth[4] = ( fWidth - colWidth[0] ) / 7;
            colWidth[5] = ( fWidth - colWidth[0] ) / 7;
            colWidth[6] = ( fWidth - colWidth[0] ) / 7;
            colWidth[7] = ( fWidth - colWidth[0] ) / 7;

            int tableColCount = 8;
            // At most 41 points fit in the table; the count line below still prints
            // CheckedPointsList.Count, which can exceed the rows shown.
            int tableRowCounts = (counterCheckData.CheckedPointsList.Count > 41) ? 41 : counterCheckData.CheckedPointsList.Count;

            // One extra row holds the header; 5 points with a step of 22 give 6 × 22 = 132.
            float tableHeight = param2_LineSpacing * ( tableRowCounts + 1 );


            // Общее количество протокола (отчёта)
            int rowCount = (int)( fProtoNumYSize 
                + 2 * param3_LineSpacing
                + 8 * param2_LineSpacing 
                + 4 * param2_LineSpacing
                + ( param2_LineSpacing ) / 2
                + tableHeight ) + 1;

            // rowCount is the bitmap height: with size 14 and 5 points it is 22 + 2 × 20 + 8 × 22
            // + 4 × 22 + 11 + 132 = 469, plus 1 = 470. Without a Graphics, the protocol goes onto
            // a new bitmap of width × rowCount in blue; with a caller's Graphics it is drawn in
            // black.
            if( gr == null )
            {
                bitmap = new Bitmap( width, rowCount );
                gr = Graphics.FromImage( bitmap );
                // Text is drawn without anti-aliasing, so glyph pixels are either fully on or
                // fully off.
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                clr = Color.Blue;
            }
            else
            {
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
            }

            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            Brush br = new SolidBrush( clr );
            Pen pen = new Pen( clr, 2 );

            StringFormat sfMiddle = new StringFormat();
            sfMiddle.Alignment = StringAlignment.Center;
            sfMiddle.LineAlignment = StringAlignment.Center;

            // curYPos is the running top of the next block; each block adds its own line step.
            float curYPos = offsetY;
            // вычерчиваем номер протокола
            RectangleF protocolNumberRect = new RectangleF( offsetX, curYPos,
                                width, fProtoNumYSize );

            // Only the date part of DoneCheckTime is shown.
            gr.DrawString( string.Format( "Протокол метрологических характеристик №{0} от {1:dd.MM.yyyy}"
                                , counterCheckData.ProtocolNumber, counterCheckData.DoneCheckTime.Date ),
                                protocolNumberFont, br, protocolNumberRect, sfMiddle );
            curYPos += fProtoNumYSize;

            Font param2_Font = new Font( FontFamily.GenericSansSerif, param2_FontSize, FontStyle.Bold );
            RectangleF param2_Rect = new RectangleF( offsetX, curYPos, width, param2_LineSpacing );
            // The print time is taken when the protocol is drawn, so each print carries its own
            // timestamp.
            gr.DrawString( string.Format( "Дата и время печати:   {0}",
                                DateTime.Now.ToString( "dd.MM.yyyy HH:mm:ss" ) ),
                                param2_Font, br, param2_Rect );
            curYPos += param2_LineSpacing;

            RectangleF param3_Rect = new RectangleF( offsetX, curYPos, width, param3_LineSpacing );
            gr.DrawString( string.Format( "Установка:   {0} зав.№{1}",
                                spuDevInfo.SPUName, spuDevInfo.SPUDeviceSN ),
                                param2_Font, br, param3_Rect );
            curYPos += param3_LineSpacing;

            gr.DrawString( "Абонент:     " + counterCheckData.AbonentID,
                                param2_Font, br, offsetX, curYPos );
            curYPos += param3_LineSpacing;

            // A null CheckResult prints a blank underline to fill in by hand; true and false map
            // to the two verdict texts.
            string sResult = "________________";
            if( counterCheckData.CheckResult != null )
            {
                if( counterCheckData.CheckResult.Value == true )
                    sResult = "ГОДЕН";
                else
                    sResult = "НЕ ГОДЕН";
            }

            gr.DrawString( string.Format( "Серийный номер счётчика:   {0}. Результат: {1}",
                                counterCheckData.CounterSerNumber, sResult),
                                new Font( param2_Font, FontStyle.Bold ), br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            gr.DrawString( string.Format( "Начальные показания счётчика:   {0} м³",
                                counterCheckData.CounterFirstValue),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            gr.DrawString( string.Format( "Конечные показания счётчика:   {0} м³",
                                counterCheckData.CounterLastValue),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            gr.DrawString( string.Format( "Количество точек поверки:  {0}",
                                counterCheckData.CheckedPointsList.Count),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            // CheckModeId is one-based: mode 1 reads index 0, and a value outside
            // 1..S_MeasuringModes.Length throws IndexOutOfRangeException.
            gr.DrawString( string.Format( "Режим поверки:   {0}",
                                Consts_SPUCommon.S_MeasuringModes[counterCheckData.CheckModeId - 1]),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            // Half-line gap before the table, counted by the param2_LineSpacing / 2 term of
            // rowCount.
            curYPos += (param2_LineSpacing) / 2;

            float tableStartY = curYPos;
            // Outer frame around the header and all data rows. The vertical separators start after
            // column 0, seven lines for eight columns, at offsetX + 40, then + 148.6 and so on for
            // the widths above.
            gr.DrawRectangle( pen, offsetX, tableStartY, width, tableHeight );
            // tableXpos is relative to offsetX here; offsetX is added when each line is drawn.
            float tableXpos = colWidth[0];
            for( int rowCount2 = 1; rowCount2 < tableColCount; rowCount2++ )
            {
                gr.DrawLine( pen, offsetX + tableXpos, tableStartY, offsetX + tableXpos, tableStartY + tableHeight );
                tableXpos += colWidth[rowCount2];
            }

            // The header row is drawn first; tableStartY then moves one step so data rows start
            // beneath it, while curYPos stays at the table top.
            DrawTableRow( gr, param2_Font, offsetX, tableStartY, param2_LineSpacing, br,
                            colWidth, Consts_SPUCommon.S_MeasPointsTableHeader );
            tableStartY += param2_LineSpacing;

            // This array is reused for every row. Cells 4–6 start as "---" and are overwritten when
            // the matching parameter is in the row's stat list.
            string[] validTableStrData = new string[Consts_SPUCommon.S_MeasPointsTableHeader.Length];
            for (int rowsCount = 0; rowsCount < tableRowCounts; rowsCount++)
            {
            	// Horizontal rule along the top of each data row, separating it from the row
            	// above.
            	gr.DrawLine(pen, offsetX, tableStartY, offsetX + width, tableStartY);

            	validTableStrData[0] = (rowsCount+1).ToString();
                validTableStrData[4] = validTableStrData[5] = validTableStrData[6] = "---";
                // Vcnt is already a string and is shown as given.
                validTableStrData[1] = counterCheckData.CheckedPointsList[rowsCount].Vcnt;
                float pressure = counterCheckData.CheckedPointsList[rowsCount].DataFromCounter.GetMeanTemperature();
                // The mean from GetMeanTemperature on the counter data fills cell 2; NaN shows as
                // "---".
                validTableStrData[2] = float.IsNaN( pressure ) ? "---" : pressure.ToString(Consts_SPUCommon.S_MeasPointsTableFormats[2]);
            	
            	validTableStrData[3] = counterCheckData.CheckedPointsList[rowsCount].Vet.ToString(Consts_SPUCommon.S_MeasPointsTableFormats[3]);

                // Scans all stat entries of the point. If an id appears more than once, the last
                // entry wins; an absent id leaves "---".
                for (int paramCounter = 0; 
                    paramCounter < counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo.Length; 
                    paramCounter++ )
                {
                    if (counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].paramId == SpuParamsID.Temperature)
                    {
                        validTableStrData[4] =
                            counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].Mean.ToString(Consts_SPUCommon.S_MeasPointsTableFormats[4]);
                    }

                    if (counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].paramId == SpuParamsID.Pizb)
                    {
                        // The Pizb mean is multiplied by 1000 before formatting; 0.0025 becomes
                        // 2.5.
                        validTableStrData[5] =
                            (counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].Mean * 1000.0).ToString(
                                Consts_SPUCommon.S_MeasPointsTableFormats[5]);
                    }

                    if (counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].paramId == SpuParamsID.Qw)
                    {
                        validTableStrData[6] =
                            counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].Mean.ToString(Consts_SPUCommon.S_MeasPointsTableFormats[6]);
                    }
                }

            	// The ratio error is shown as a percentage: 0.0123 × 100 = 1.23 before formatting.
            	validTableStrData[7] = (counterCheckData.CheckedPointsList[rowsCount].VcntRatioError.Value * 100).ToString(Consts_SPUCommon.S_MeasPointsTableFormats[7]);
            	DrawTableRow( gr, param2_Font, offsetX, tableStartY, param2_LineSpacing, br,
                            colWidth, validTableStrData );
                tableStartY += param2_LineSpacing;
            }

            // The row loop advanced only tableStartY, so curYPos skips over the table here and
            // then leaves two blank lines.
            curYPos += tableHeight;
            curYPos += 2 * param2_LineSpacing;

            string tempStr = "Представитель абонента:   " + counterCheckData.AbonentProviderID;
            gr.DrawString( tempStr, param2_Font, br, offsetX, curYPos );
            // Rough text width in the units of gr, characters times font size: 30 characters at 12
            // give 360. The signature line starts there.
            float lineLen = tempStr.Length * param2_Font.SizeInPoints;

            curYPos += param2_LineSpacing;
            // The signature line sits one step below the text and runs to the absolute x of width,
            // not offsetX + width.
            gr.DrawLine( pen, offsetX + lineLen, curYPos, width, curYPos );

            // The same layout follows for the organization's representative, two steps further
            // down.
            curYPos += 2 * param2_LineSpacing;
            tempStr = "Представитель организации:   " + counterCheckData.OperatorID;
            gr.DrawString( tempStr, param2_Font, br, offsetX, curYPos );
            lineLen = tempStr.Length * param2_Font.SizeInPoints;
            curYPos += param2_LineSpacing;
            gr.DrawLine( pen, offsetX + lineLen, curYPos, width, curYPos );

            // Null unless this call created the bitmap, in which case the caller receives it.
            return bitmap;
        }
        /// <summary>
        /// Draws the same protocol for narrow output. The title and the serial-number line are
        /// split over two lines, the body font equals scrFontSize, and the pen is 3 wide. The table
        /// has six columns in a different order, and the signature names sit on their own lines.
        /// </summary>
        public static Bitmap DrawPrn_UniPrinter_3In( Graphics gr, float scrFontSize, int dotsPerMM, SPUDeviceInfo spuDevInfo,
            CounterCheckResultData counterCheckData, int width, float offsetX, float offsetY )
        {
            Bitmap bitmap = null;
            Color clr = Color.Black;
            float dWidth = width;

            #region Параметры вычерчивания текста

            // начальные размеры протокола:
            float param1_FontSize = scrFontSize;
            Font protocolNumberFont = new Font( FontFamily.GenericSansSerif, param1_FontSize, FontStyle.Bold );
            // With size 12: the title step is 20, the body font is 12 with a line step of 22, and
            // header lines step by 20.
            float fProtoNumYSize = param1_FontSize + 8; // +8

            float param2_FontSize = scrFontSize;
            float param2_LineSpacing = param2_FontSize + 10; // +10

            float param3_FontSize = param2_FontSize;
            float param3_LineSpacing = param3_FontSize + 8; // +8

            float param4_FontSize = param2_FontSize;

            #endregion
            #region Параметры таблицы вычерчивания результатов измерений

            // Local header of six columns. The data cells below fill them in this order: index, Q,
            // temperature, Vet, Vcnt, error.
            string[] colHeaderNameTable = ( new string[] { "№", "Q", "Tэ", "Vэ", "Vсч", "Погр.%" } );
            // колонки таблицы результатов
            float[] colWidth = ( new float[] { 5, 12, 12, 12, 12, 12 } );
            {
                // The widths are relative weights scaled to fill width. The weights total 65, so
                // width 576 gives a factor of about 8.86: column 0 becomes about 44.3 and the
                // others about 106.3.
                float myWidth = 0;

                for(int tvar=0; tvar<colWidth.Length; tvar++)
                {
                    myWidth += colWidth[tvar];
                }

                // width is an int but myWidth is a float, so this is a float division.
                myWidth = width / myWidth;
                for(int tvar=0; tvar<colWidth.Length; tvar++)
                {
                    colWidth[tvar] *= myWidth;
                }
            }

            // Same 41-row cap as the wide layout.
            int tableRowCounts = ( counterCheckData.CheckedPointsList.Count > 41 ) ? 41 : counterCheckData.CheckedPointsList.Count;

            // высота таблицы результатов
            float tableHeight = param2_LineSpacing * ( tableRowCounts + 1 );


            #endregion
            #region Общее количество протокола (отчёта)

            // Bitmap height, counting 12 body steps instead of 8: with size 12 and 5 points it is
            // 20 + 40 + 264 + 88 + 11 + 132 = 555, plus 1 = 556.
            int rowCount = (int)( fProtoNumYSize 
                + 2 * param3_LineSpacing 
                + 12 * param2_LineSpacing 
                + 4 * param2_LineSpacing
                + ( param2_LineSpacing ) / 2
                + tableHeight ) + 1;
            #endregion
            #region инициализация объекта отрисовки

            // As in the wide layout: a new blue bitmap when gr is null, otherwise black on the
            // caller's Graphics.
            if( gr == null )
            {
                bitmap = new Bitmap( width, rowCount );
                gr = Graphics.FromImage( bitmap );
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                clr = Color.Blue;
            }
            else
            {
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
            }

            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            Brush br = new SolidBrush( clr );
            Pen pen = new Pen( clr, 3 );

            StringFormat sfMiddle = new StringFormat();
            sfMiddle.Alignment = StringAlignment.Center;
            sfMiddle.LineAlignment = StringAlignment.Center;
            #endregion


            float curYPos = offsetY;
            // вычерчиваем номер протокола
            RectangleF protocolNumberRect = new RectangleF( offsetX, curYPos,
                                width, fProtoNumYSize * 3 );

            // The title breaks after the number, so its rectangle is three title steps high (60 at
            // size 12), and curYPos advances by that full height.
            gr.DrawString( string.Format( "Протокол метрологических характеристик №{0}\r\n от {1:dd.MM.yyyy}",
                                counterCheckData.ProtocolNumber, counterCheckData.DoneCheckTime.Date ),
                                protocolNumberFont, br, protocolNumberRect, sfMiddle );
            curYPos += protocolNumberRect.Height;

            Font param2_Font = new Font( FontFamily.GenericSansSerif, param2_FontSize, FontStyle.Bold );
            RectangleF param2_Rect = new RectangleF( offsetX, curYPos, width, param2_LineSpacing );
            gr.DrawString( string.Format( "Дата и время печати:   {0}",
                                DateTime.Now.ToString( "dd.MM.yyyy HH:mm:ss" ) ),
                                param2_Font, br, param2_Rect );
            curYPos += param2_LineSpacing;

            RectangleF param3_Rect = new RectangleF( offsetX, curYPos, width, param3_LineSpacing );
            gr.DrawString( string.Format( "Установка:   {0} зав.№{1}",
                                spuDevInfo.SPUName, spuDevInfo.SPUDeviceSN ),
                                param2_Font, br, param3_Rect );
            curYPos += param3_LineSpacing;

            gr.DrawString( "Абонент:     " + counterCheckData.AbonentID,
                                param2_Font, br, offsetX, curYPos );
            curYPos += param3_LineSpacing;

            // Here a null CheckResult prints a text saying the database holds no information,
            // instead of an underline.
            string sResult = "Нет сведений в БД";
            if( counterCheckData.CheckResult != null )
            {
                if( counterCheckData.CheckResult.Value == true )
                    sResult = "ГОДЕН";
                else
                    sResult = "НЕ ГОДЕН";
            }

            // The result goes on a second line, so two line steps are added after it.
            gr.DrawString( string.Format( "Серийный номер счётчика:   {0}.\r\n Результат: {1}",
                                counterCheckData.CounterSerNumber, sResult ),
                                new Font( param2_Font, FontStyle.Bold ), br, offsetX, curYPos );
            curYPos += 2* param2_LineSpacing;

            gr.DrawString( string.Format( "Начальные показания счётчика:   {0} м³",
                                counterCheckData.CounterFirstValue ),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            gr.DrawString( string.Format( "Конечные показания счётчика:   {0} м³",
                                counterCheckData.CounterLastValue ),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            gr.DrawString( string.Format( "Количество точек поверки:  {0}",
                                counterCheckData.CheckedPointsList.Count ),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            gr.DrawString( string.Format( "Режим поверки:   {0}",
                                Consts_SPUCommon.S_MeasuringModes[counterCheckData.CheckModeId - 1] ),
                                param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;

            curYPos += ( param2_LineSpacing ) / 2;

            float tableStartY = curYPos;
            // The frame is inset by 0.5 on the left and narrowed by 1.5.
            gr.DrawRectangle( pen, 0.5f + offsetX, tableStartY, dWidth - 1.5f, tableHeight );

            
            // Unlike the wide layout, tableXpos already includes offsetX.
            float tableXpos = offsetX + colWidth[0];
            for( int rowCount2 = 1; rowCount2 < colHeaderNameTable.Length; rowCount2++ )
            {
                gr.DrawLine( pen, tableXpos, tableStartY,
                    tableXpos, tableStartY + tableHeight );
                tableXpos += colWidth[rowCount2];
            }

            DrawTableRow( gr, param2_Font, offsetX, tableStartY, param2_LineSpacing, br,
                            colWidth, colHeaderNameTable );
            tableStartY += param2_LineSpacing;

            // This array is reused for every row. Cells 1 and 2 start as "---" and are overwritten
            // when the matching parameter is present.
            string[] validTableStrData = new string[colHeaderNameTable.Length];
            for( int rowsCount = 0; rowsCount < tableRowCounts; rowsCount++ )
            {
                gr.DrawLine( pen, offsetX, tableStartY, offsetX + width, tableStartY );

                validTableStrData[0] = ( rowsCount + 1 ).ToString();
                validTableStrData[1] = validTableStrData[2] = "---";
                // Vcnt goes into column 4 and Vet into column 3. The wide table's format strings
                // are reused by meaning: index 3 for Vet, 4 for temperature, 6 for Q and 7 for the
                // error.
                validTableStrData[4] = counterCheckData.CheckedPointsList[rowsCount].Vcnt;
                validTableStrData[3] = counterCheckData.CheckedPointsList[rowsCount].Vet.ToString( Consts_SPUCommon.S_MeasPointsTableFormats[3] );

                for( int paramCounter = 0;
                    paramCounter < counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo.Length;
                    paramCounter++ )
                {
                    if( counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].paramId == SpuParamsID.Temperature )
                    {
                        validTableStrData[2] =
                            counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].Mean.ToString( Consts_SPUCommon.S_MeasPointsTableFormats[4] );
                    }

                    // The Qw mean fills the Q column, index 1.
                    if( counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].paramId == SpuParamsID.Qw )
                    {
                        validTableStrData[1] =
                            counterCheckData.CheckedPointsList[rowsCount].SpuParamsStatInfo[paramCounter].Mean.ToString( Consts_SPUCommon.S_MeasPointsTableFormats[6] );
                    }
                }

                // Error as a percentage, formatted as in the wide table.
                validTableStrData[5] = ( counterCheckData.CheckedPointsList[rowsCount].VcntRatioError.Value * 100 ).ToString( Consts_SPUCommon.S_MeasPointsTableFormats[7] );
                DrawTableRow( gr, param2_Font, offsetX, tableStartY, param2_LineSpacing, br,
                                colWidth, validTableStrData );
                tableStartY += param2_LineSpacing;
            }

            curYPos += tableHeight;
            curYPos += 1 * param2_LineSpacing;

            // Each representative takes two lines, the label and then the ID. The signature line
            // is drawn one step below the ID, starting after its estimated width.
            string tempStr = "Представитель абонента:";
            gr.DrawString( tempStr, param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;
            tempStr = counterCheckData.AbonentProviderID;
            gr.DrawString( tempStr, param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;
            // Estimated from the ID alone, characters times font size; an empty ID starts the line
            // at offsetX.
            float lineLen = tempStr.Length * param2_Font.SizeInPoints;
            gr.DrawLine( pen, offsetX + lineLen, curYPos, width, curYPos );

            curYPos += 1 * param2_LineSpacing;
            tempStr = "Представитель организации:";
            gr.DrawString( tempStr, param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;
            tempStr = counterCheckData.OperatorID;
            gr.DrawString( tempStr, param2_Font, br, offsetX, curYPos );
            curYPos += param2_LineSpacing;
            lineLen = tempStr.Length * param2_Font.SizeInPoints;
            gr.DrawLine( pen, offsetX + lineLen, curYPos, width, curYPos );

            return bitmap;
        }
        
        /// <summary>
        /// Rebuilds the list from PrinterSettings.InstalledPrinters each time it opens, so printers
        /// added or removed since then show up.
        /// </summary>
        private void comboBoxPrinters_DropDown( object sender, EventArgs e )
        {
            ComboBox cb = (sender as ComboBox);
            cb.Items.Clear();
            foreach( string prnName in PrinterSettings.InstalledPrinters )
            {
                cb.Items.Add( prnName );
            }
        }

        /// <summary>
        /// Prints one copy through printDocument1 on the selected printer, with the form title as
        /// the document name. Print runs BeginPrint, PrintPage and EndPrint. If it throws, the
        /// message is shown and the print button, disabled by BeginPrint, is enabled again.
        /// </summary>
        private void buttonPrint_Click( object sender, EventArgs e )
        {
            PrinterSettings prnSettings = new PrinterSettings();
            prnSettings.PrinterName = this.comboBoxPrinters.SelectedItem as string;
            prnSettings.Copies = 1;
            this.printDocument1.PrinterSettings = prnSettings;
            this.printDocument1.DocumentName = this.Text;

            try
            {
                this.printDocument1.Print();
            }
            catch( Exception ex )
            {
                MessageBox.Show( ex.Message, "Невозможно выполнить печать отчёта", MessageBoxButtons.OK, MessageBoxIcon.Error );
                this.buttonPrintUni.Enabled = true;
            }
        }

        private void comboBoxPrinters_SelectedIndexChanged( object sender, EventArgs e )
        {
            ComboBox cb = sender as ComboBox;
            // The print button is usable only while a printer is selected; index -1 disables it.
            this.buttonPrintUni.Enabled = ( cb.SelectedIndex >= 0 ) ? true : false;
        }

        private void printDocument1_BeginPrint( object sender, PrintEventArgs e )
        {
            // Runs at the start of printDocument1.Print. Storing the document in button1.Tag below
            // marks a job as running, which button1_Click and FormClosing check.
            switch( e.PrintAction )
            {
                case PrintAction.PrintToPreview:
                    this.toolStripStatusLabel1.Text = "Подготовка к предв. просмотру";
                    break;
                case PrintAction.PrintToPrinter:
                    this.toolStripStatusLabel1.Text = "Подготовка к печати";
                    break;
                case PrintAction.PrintToFile:
                    this.toolStripStatusLabel1.Text = "Подготовка к печати в файл";
                    break;
            }
            this.button1.Tag = this.printDocument1;
            this.buttonPrintUni.Enabled = false;
            // Update repaints at once, since Print runs synchronously from the click handler.
            this.buttonPrintUni.Update();
        }

        private void printDocument1_EndPrint( object sender, PrintEventArgs e )
        {
            switch( e.PrintAction )
            {
                case PrintAction.PrintToPreview:
                    this.toolStripStatusLabel1.Text = "Предв. просмотр готов";
                    break;
                case PrintAction.PrintToPrinter:
                    this.toolStripStatusLabel1.Text = "Печать завершена";
                    break;
                case PrintAction.PrintToFile:
                    this.toolStripStatusLabel1.Text = "Печать в файл завершена";
                    break;
            }

            // Clearing button1.Tag ends the busy state, so the button closes the form again and
            // FormClosing no longer blocks; the print button is enabled for another copy.
            this.button1.Text = "Выход";
            this.button1.Tag = null;
            this.buttonPrintUni.Enabled = true;
            this.buttonPrintUni.Update();
        }

        private void printDocument1_PrintPage( object sender, PrintPageEventArgs e )
        {
            // PrintableArea is in hundredths of an inch. The protocol takes 85% of the width,
            // starts 12% in from the left and 3% from the top: 800 wide gives width 680 at x 96, y
            // 24. A Graphics is passed, so bp is null.
            float pageWidth = e.PageSettings.PrintableArea.Width;

            Bitmap bp = DrawPrn_UniPrinter_4In( e.Graphics, 14, 8, m_spuInfo, m_CounterCheckData,
                        (int)(pageWidth * 0.85f), (pageWidth * 0.12f), (pageWidth * 0.03f) );

            // One page per job; the table is capped at 41 rows, so no further page is requested.
            e.HasMorePages = false;
        }

        private void buttonPrintUni_Click( object sender, EventArgs e )
        {
            try
            {
                // The two radio buttons exclude each other, so only one of the branches runs. On
                // the Windows path, Print raises BeginPrint, PrintPage and EndPrint, which manage
                // the status text and buttons.
                if( this.radioButton_PrintWin.Checked )
                {
                    PrinterSettings prnSettings = new PrinterSettings();
                    prnSettings.PrinterName = this.comboBoxPrinters.SelectedItem as string;
                    prnSettings.Copies = 1;
                    this.printDocument1.PrinterSettings = prnSettings;
                    this.printDocument1.DocumentName = @"Печать протокола поверки №" + m_CounterCheckData.ProtocolNumber;
                    this.printDocument1.Print();
                }
                
                if( this.radioButton1.Checked )
                {
                    // Looks up the embedded printer by its configured name and wires
                    // PrinterReportImpl for status reports; null means the name is not supported.
                    m_EmbeddedPrinter = AEmbeddedPrinter.S_GetPrinterInstanceByName( m_SPUNonMTSettings.Prn_Name, PrinterReportImpl );
                    if( m_EmbeddedPrinter != null )
                    {
                        // Marks the job as running and turns button1 into a cancel button, handled
                        // in button1_Click.
                        this.button1.Tag = m_EmbeddedPrinter;
                        this.button1.Text = "Отменить";
                        this.buttonPrintUni.Enabled = false;
                        this.buttonPrintUni.Update();

                        // The bitmap is drawn before the port is opened, so a drawing failure
                        // reaches the catch below without touching the printer. Printers wider
                        // than 800 dots get the wide layout at size 14 with their own dots per mm.
                        // Others, such as 576 dots, get the narrow layout at size 12 with a fixed
                        // 8.
                        Bitmap bp = null;

                        // дополнительная поддержка принтеров с физической шириной печатной головки 80 мм (800 точек на линию)
                        if( m_EmbeddedPrinter.DotsPerLine > 800 )
                        {
                            bp = DrawPrn_UniPrinter_4In( null, 14, m_EmbeddedPrinter.DotsPer_mm, m_spuInfo, m_CounterCheckData, m_EmbeddedPrinter.DotsPerLine, 0, 0 );
                        }
                        else
                        {
                            bp = DrawPrn_UniPrinter_3In( null, 12, 8, m_spuInfo, m_CounterCheckData, m_EmbeddedPrinter.DotsPerLine, 0, 0 );
                        }
                        

                        // Initialize opens the configured serial port; a null or empty result
                        // means success, and any other text is the error shown below.
                        string errString = m_EmbeddedPrinter.Initialize( m_SPUNonMTSettings.Prn_SerialPort );
                        if( string.IsNullOrEmpty( errString ) )
                        {
                            try
                            {
                                // Skip, feed and autocut come from the settings; Finalize runs in
                                // finally, so it follows a successful Initialize even when
                                // PrintBitmap throws.
                                m_EmbeddedPrinter.PrintBitmap( bp, m_SPUNonMTSettings.Prn_SkipBeforeMM,
                                    m_SPUNonMTSettings.Prn_FeedMM, m_SPUNonMTSettings.Prn_UseAutocutPaper );
                            }
                            finally
                            {
                                m_EmbeddedPrinter.Finalize();
                            }
                        }

                        if( !string.IsNullOrEmpty( errString ) )
                        {
                            MessageBox.Show( errString );
                        }

                        // Restores the idle state whether or not printing succeeded. Exceptions
                        // skip this and go to the handler below, which restores it as well.
                        this.button1.Tag = null;
                        this.button1.Text = "Закрыть";
                        this.buttonPrintUni.Enabled = true;
                        this.buttonPrintUni.Update();
                    }
                    else
                    {
                        MessageBox.Show( "Принтер не поддерживается" );
                    }
                }
            }
            catch( Exception ex )
            {
                // Any exception from either path lands here and restores the idle state: Tag
                // cleared, button1 back to closing, print enabled.
                MessageBox.Show( ex.Message, "Невозможно выполнить печать отчёта", MessageBoxButtons.OK, MessageBoxIcon.Error );
                this.button1.Tag = null;
                this.button1.Text = "Закрыть";
                this.buttonPrintUni.Enabled = true;
            }
        }

        /// <summary>
        /// Shared by both radio buttons and branching on sender. When the mode changes, both
        /// buttons raise the event and each branch sets comboBoxPrinters and buttonPrintUni, so the
        /// branch that runs last decides their state.
        /// </summary>
        private void radioButton_PrintWin_CheckedChanged( object sender, EventArgs e )
        {
            RadioButton rb = (sender as RadioButton);
            if( object.Equals( sender, this.radioButton_PrintWin ) )
            {
                this.comboBoxPrinters.Enabled = rb.Checked;
                this.label20.Enabled = rb.Checked;
                this.label14.Enabled = rb.Checked;
                // The Windows path enables printing only once a printer is chosen; opening the
                // list raises DropDown, which refills it.
                this.buttonPrintUni.Enabled = ( comboBoxPrinters.SelectedItem == null ) ? false : true;
                if( rb.Checked == true )
                    this.comboBoxPrinters.DroppedDown = true;
            }
            if( object.Equals( sender, this.radioButton1 ) )
            {
                // Runs on both check and uncheck of radioButton1; label14 is greyed while the
                // embedded printer is selected.
                this.buttonPrintUni.Enabled = true;
                this.comboBoxPrinters.Enabled = false;
                this.label14.Enabled = !rb.Checked;
            }
        }

        private void button1_Click( object sender, EventArgs e )
        {
            // A null Tag means idle, so the button closes the form. Otherwise it acts as cancel:
            // the embedded printer instance, if any, is told to stop and is then finalized.
            if( this.button1.Tag == null )
            {
                this.Close();
                return;
            }

            if( m_EmbeddedPrinter != null )
            {
                m_EmbeddedPrinter.CancelOperation();
                m_EmbeddedPrinter.Finalize();
            }
        }

        private void FormPrinting_FormClosing( object sender, FormClosingEventArgs e )
        {
            // While Tag is set, closing by the user is refused with a message; other close
            // reasons, such as system shutdown, go ahead.
            if( ( this.button1.Tag != null ) && ( e.CloseReason == CloseReason.UserClosing ) )
            {
                MessageBox.Show( "Выполняется печать протокола или отчёта. " + 
                    "Перед закрытием формы завершите задания печати" );
                
                e.Cancel = true;
                return;
            }
        }
    }
}
