/*
 * Draws tables on a printed page through GDI+ Graphics. Each table is an object that a caller asks
 * to draw at a vertical position, and it returns the Y where the next object may start. The
 * drawEnable flag lets the same call either paint or only advance Y, so a caller can find an
 * object's height before drawing it. The plain table stretches its column widths to fill the page
 * width minus side margins. The table-with-text version scales fixed widths, an offset and a text
 * rectangle by the ratio of page width to a reference width. A private helper prints a
 * DataGridView page by page and moves a row index, passed by reference, forward as rows are
 * printed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GALDELIX.Forms
{
    /// <summary>
    /// Common contract for page items: each one draws itself, or only measures itself, starting at
    /// a given Y on one page.
    /// </summary>
    abstract class APrintableObject
    {
        // Если необходимо ограничить вывод на одну страницу - функция должна вернуть позицию завершения вывода
        // Если число на выходе отрицательное - это признак того, что данных вывод не ограниченного размера, и может перетикать на несколько страниц как угодно.
        // nextPrnObjectOffset возвращает смещение вывода, в случае когда функция на вход получает остаток от прошлого вывода.
        // Например, таблица не вмещается на страницу, и часть выводится на следующую страницу
        public abstract float DrawObject(bool drawEnable, int pageNumber, float curY, RectangleF pageBorders, Graphics gr, ref int nextPrnObjectOffset);
    }

    /// <summary>
    /// A grid of strings with an optional heading row, stretched to fill the page width between
    /// equal left and right margins; the stored column widths act as relative proportions.
    /// </summary>
    class PrintableObject_Table : APrintableObject
    {
        // Выводимые значения таблицы
        readonly float[] m_columnsWidth; // Ширину колонок надо уточнять перед выводом пропорционльно всей выделяемой под таблицу ширину
        readonly float[] m_rowsHeight;
        /// <summary>
        /// The constructor stores the caller's array reference, not a copy, so later changes the
        /// caller makes to that array show up on the next draw. Dimension 0 holds rows and
        /// dimension 1 holds columns.
        /// </summary>
        readonly string[,] m_cellValuesRef;

        // Параметры вывода
        public string TableName;
        /// <summary>
        /// Reference width used to scale the font and row height; the constructor always replaces
        /// this initial value.
        /// </summary>
        readonly float m_OrigWidth = 700;
        public PrintableObject_Table(float origWidth, float[] columnsWidth, string[,] cellValues)
        {
            m_OrigWidth = origWidth;
            // The widths are copied so that the in-place rescaling in DrawObject does not alter
            // the caller's array.
            m_columnsWidth = new float[columnsWidth.Length];
            columnsWidth.CopyTo(m_columnsWidth, 0);
            m_cellValuesRef = cellValues;
        }

        public override float DrawObject(bool drawEnable, int pageNumber, float curY, RectangleF pageBorders,
            Graphics gr, ref int nextPrnObjectOffset)
        {
            // Ratio of the real page width to the reference width. For example, a reference of 700
            // on a 350-wide page gives 0.5, so the 12pt font below becomes 6pt.
            float zoomMultipler = pageBorders.Width / m_OrigWidth;

            float tableFontSize = 12 * zoomMultipler;// 12pt
            Font tableFont = new Font("Times New Roman", tableFontSize);
            // Row height is the font's line height plus 4, multiplied again by the zoom ratio.
            float rowHeight = (tableFont.Height + 4)*zoomMultipler;

            // Height of the grid body only; the heading row is added to curY separately above.
            float tableHeight = rowHeight * m_cellValuesRef.GetLength(0);

            // This gap is applied on both sides of the heading and the grid, so their width is the
            // page width minus twice this value.
            float leftTableMargin = 19.68504f;

            // Заголовок
            if (!String.IsNullOrEmpty(TableName))
            {
                if (drawEnable == true)
                {
                    System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

                    StringFormat stringformat = new StringFormat();
                    stringformat.Alignment = StringAlignment.Near;
                    stringformat.LineAlignment = StringAlignment.Center;

                    RectangleF rect = new RectangleF(pageBorders.X + leftTableMargin, curY, pageBorders.Width-2* leftTableMargin, rowHeight);
                    gr.DrawString(TableName, tableFont, brush, rect, stringformat);
                }
                // Space for the heading row is added whether or not drawing is enabled, so a
                // measuring pass and a drawing pass return the same Y.
                curY += rowHeight;
            }

            if (drawEnable == true)
            {
                // Рабочая область для печати таблицы
                RectangleF printArea = new RectangleF(pageBorders.X + leftTableMargin, curY, pageBorders.Width - 2 * leftTableMargin, tableHeight);

                float curX = printArea.X;

                // Starting the sum from element 0 needs at least one column; an empty width array
                // throws here.
                float fullWidth = m_columnsWidth[0];
                for (int i = 1; i < m_columnsWidth.Length; i++)
                    fullWidth += m_columnsWidth[i];

                for (int i = 0; i < m_columnsWidth.Length; i++)
                {
                    // Each width is rescaled so all widths sum to printArea.Width. For example,
                    // widths 1, 1 and 2 on a 400-wide area become 100, 100 and 200. A later call
                    // at the same width finds the sum already equal and applies a factor of 1.
                    m_columnsWidth[i] *= printArea.Width / fullWidth;
                }

                Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
                System.Drawing.Brush brush = new System.Drawing.SolidBrush(pen.Color);

                // Рисуем горизонтальные линии таблицы
                for (int i = 0; i <= m_cellValuesRef.GetLength(0); i++)
                {
                    // Draws rows+1 lines: the top border plus one line under each row.
                    gr.DrawLine(pen, printArea.X, curY + i * rowHeight, printArea.X + printArea.Width, curY + i * rowHeight);
                }

                // Рисуем вертикальные линии таблицы
                for (int i = 0; i < m_columnsWidth.Length; i++)
                {
                    // One line goes at the left edge of each column; the line after the loop
                    // closes the right edge.
                    gr.DrawLine(pen, curX, curY, curX, curY + printArea.Height);
                    curX += m_columnsWidth[i];
                }
                gr.DrawLine(pen, curX, curY, curX, curY + printArea.Height);

                StringFormat stringformat = new StringFormat();
                stringformat.Alignment = StringAlignment.Center;
                stringformat.LineAlignment = StringAlignment.Center;

                // The inner loop runs over dimension 1 of the cell array and indexes
                // m_columnsWidth with it, so the cell array can have no more columns than there
                // are widths.
                for (int r = 0; r < m_cellValuesRef.GetLength(0); r++)
                {
                    curX = printArea.X;
                    for (int c = 0; c < m_cellValuesRef.GetLength(1); c++)
                    {
                        RectangleF rect = new RectangleF(curX, curY, m_columnsWidth[c], rowHeight);
                        gr.DrawString(m_cellValuesRef[r, c], tableFont, brush, rect, stringformat);
                        curX += m_columnsWidth[c];
                    }
                    // curY moves down one row per pass, so after the loop it sits on the grid's
                    // bottom edge, which is the value returned.
                    curY += rowHeight;
                }
                curX = printArea.X;
            }
            else
                curY += tableHeight;
            // In both branches the result is the start Y plus the heading row, if any, plus every
            // row. No page bottom is checked, so this table is never split across pages.
            return curY;
        }

        /// <summary>
        /// Prints one page's share of a DataGridView below a fixed text block and a caption. It
        /// works out how many base-height rows fit between that block and areaBorders.Bottom, then
        /// draws that many rows starting at rowIndexToBeginDraw. It then advances that index, so
        /// the next call carries on from there on a new page. Grid pixel widths are scaled so the
        /// row header and the visible columns fill areaBorders.Width.
        /// </summary>
        private float Draw_DataGridViewContent(int pageNumber, bool drawEnable, RectangleF areaBorders, Graphics gr, System.Drawing.Pen pen, 
            float zoomMultipler, DataGridView table, ref int rowIndexToBeginDraw, Font fnt, float fontSize, float baseRowHeight)
        {
            float borderOffset = 2f;
            System.Drawing.Brush brsh = System.Drawing.Brushes.Black;

            float curX = areaBorders.X;
            // Output begins one base row below the top of the area.
            float curY = areaBorders.Y + baseRowHeight;

            float tableEndY = curY; // Нижняя граница таблицы

            // Печатаем заголовок на каждой странице
            string titleOfTable = "Таблица 1. Проверка смещения нуля и отклонения измеренных скоростей звука";

            if (drawEnable)
            {
                StringFormat textProperties = new StringFormat();
                textProperties.Alignment = StringAlignment.Near;
                textProperties.LineAlignment = StringAlignment.Center;

                RectangleF curArea = new RectangleF(curX, curY, areaBorders.Width, baseRowHeight);
                gr.DrawString("Проверка герметичности УЗПР:", fnt, brsh, curArea, textProperties);
                // Four single steps here and two more below place the caption six base rows under
                // the first text line.
                curArea.Y += baseRowHeight;
                curArea.Y += baseRowHeight;
                curArea.Y += baseRowHeight;
                curArea.Y += baseRowHeight;

                // Every call after the first page adds a continuation suffix to the caption.
                if (rowIndexToBeginDraw != 0)
                    titleOfTable += " (продолжение)";

                textProperties = new StringFormat();
                textProperties.Alignment = StringAlignment.Near;
                textProperties.LineAlignment = StringAlignment.Center;

                curArea.X = curX;
                curArea.Y += 2 * baseRowHeight;
                curArea.Width = areaBorders.Width;
                curArea.Height = baseRowHeight;

                gr.DrawString(titleOfTable, fnt, brsh, curArea, textProperties);
            }

            // Eight base rows are always reserved for the text block and caption, whether drawn or
            // not, so the grid starts at the same offset on every page.
            curY += 8*baseRowHeight;
            tableEndY = curY;

            // Column headers appear only on the first page, and only when the grid shows them.
            bool needPrintTableTitle = table.ColumnHeadersVisible && rowIndexToBeginDraw == 0;
            float calculatedAreaHeight = areaBorders.Bottom - tableEndY;
            float pot_areaofTitleToBePrinted = 0;
            if (needPrintTableTitle)
            {
                // Converts header height from grid pixels to print units by the ratio of
                // baseRowHeight to the grid's template row height. For example, headers of 30, a
                // template row of 20 and a base row of 10 give 1.1*30*10/20 = 16.5.
                pot_areaofTitleToBePrinted = 1.1f * table.ColumnHeadersHeight * baseRowHeight / table.RowTemplate.Height; // 1.1 - чтобы чуть выше был заголовок
                calculatedAreaHeight -= pot_areaofTitleToBePrinted;
            }

            // When the header band leaves no room, nothing is drawn and rowIndexToBeginDraw keeps
            // its value.
            if (calculatedAreaHeight <= 0)
                return curY;

            // This counts against the height left below the heading block, so the row count
            // matches what actually fits below it.
            int potencialRowToPrependOnPage = (int)(calculatedAreaHeight / baseRowHeight); // Сколько может быть выведено строк


            // Печатаем таблицу
            if (potencialRowToPrependOnPage != 0)
            {
                Pen errorMsrPen = new System.Drawing.Pen(Color.Magenta, 1);

                // Если следующая страница - последняя, то установим высоту таблицы под остаток страницы ровно
                if (potencialRowToPrependOnPage > (table.RowCount - rowIndexToBeginDraw))
                    potencialRowToPrependOnPage = (table.RowCount - rowIndexToBeginDraw);

                // Bottom of the grid on this page is the grid top, plus the header band, plus one
                // base row per row. For example, a top of 200, a header of 16.5 and 5 rows of 10
                // give 266.5.
                float tableAssumedHeight = tableEndY + pot_areaofTitleToBePrinted + potencialRowToPrependOnPage * baseRowHeight;  // Подразумевает, что такой выбор возможен

                if (drawEnable)
                {
                    // Печатаем табличку
                    // Заполняем ее значениями
                    StringFormat textProperties = new StringFormat();
                    textProperties.Alignment = StringAlignment.Center;
                    textProperties.LineAlignment = StringAlignment.Center;

                    StringFormat textProperties2 = new StringFormat();
                    textProperties2.Alignment = StringAlignment.Near;
                    textProperties2.LineAlignment = StringAlignment.Center;



                    // Sums the widths, in grid pixels, of the row header and of every visible
                    // column.
                    float shiftAddValue = table.RowHeadersVisible ? table.RowHeadersWidth : 0; // Если стоит отображать заголовок строк - учитываем его ширину
                    for (int colIndx = 0; colIndx < table.ColumnCount; colIndx++)
                        if (table.Columns[colIndx].Visible)
                            shiftAddValue += table.Columns[colIndx].Width;
                    // Turns that pixel total into a factor from grid pixels to print units. For
                    // example, 400 pixels on a 200-wide area gives 0.5.
                    shiftAddValue = areaBorders.Width / shiftAddValue;

                    // Печатаем границы таблицы
                    gr.DrawRectangle(pen, curX, tableEndY, areaBorders.Width, tableAssumedHeight - tableEndY);

                    // Печатаем имена столбцов таблицы
                    if (needPrintTableTitle)
                    {
                        // When a row header column is shown, header captions start to the right of
                        // it.
                        if (table.RowHeadersVisible)
                            curX += table.RowHeadersWidth * shiftAddValue;

                        // Only visible columns are laid out and drawn here, matching the columns
                        // counted in the scale.
                        for (int colIndx = 0; colIndx < table.ColumnCount; colIndx++)
                        {
                            if (!table.Columns[colIndx].Visible) continue;
                            // Each text rectangle is inset by borderOffset on every side so text
                            // stays clear of the grid lines.
                            RectangleF curArea = new RectangleF(curX + borderOffset, tableEndY + borderOffset, 
                                (table.Columns[colIndx].Width) * shiftAddValue - 2 * borderOffset, pot_areaofTitleToBePrinted - 2 * borderOffset);
                            gr.DrawString(table.Columns[colIndx].HeaderText, fnt, brsh, curArea, textProperties);

                            curX += table.Columns[colIndx].Width * shiftAddValue;
                        }

                        curX = areaBorders.X;
                        // Row drawing starts below the header band, which is closed by the line
                        // drawn next.
                        tableEndY += pot_areaofTitleToBePrinted;

                        gr.DrawLine(pen, curX, tableEndY, areaBorders.Right, tableEndY);
                    }


                    // Печатаем строчки таблицы
                    curX = areaBorders.X;

                    // rowIndx counts from 0 on each page; the grid row actually read is rowIndx +
                    // rowIndexToBeginDraw.
                    for (int rowIndx = 0; rowIndx < potencialRowToPrependOnPage; rowIndx++)
                    {
                        if (table.RowHeadersVisible)
                        {
                            // Печатаем верхний заголовок строки
                            object cellValue = table.Rows[rowIndx + rowIndexToBeginDraw].HeaderCell.Value;
                            // A null header value leaves the box blank, but curX still moves past
                            // the row header column.
                            if (cellValue != null)
                            {
                                RectangleF curArea = new RectangleF(curX + borderOffset, tableEndY + borderOffset,
                                    (table.RowHeadersWidth * shiftAddValue) - 2 * borderOffset, baseRowHeight - 2 * borderOffset);
                                gr.DrawString(cellValue.ToString(), fnt, brsh, curArea, textProperties2);
                            }
                            curX += table.RowHeadersWidth * shiftAddValue;
                        }

                        // Печатаем тело строчки таблицы
                        for (int colIndx = 0; colIndx < table.ColumnCount; colIndx++)
                        {
                            if (!table.Columns[colIndx].Visible) continue;
                            // FormattedValue is used so the printed text matches the grid's
                            // display formatting. A null value leaves the cell blank, but curX
                            // still advances.
                            object cellValue = table[colIndx, rowIndx + rowIndexToBeginDraw].FormattedValue;
                            if (cellValue != null)
                            {
                                RectangleF curArea = new RectangleF(curX + borderOffset, tableEndY + borderOffset, (table.Columns[colIndx].Width) * shiftAddValue - 2 * borderOffset,
                                    baseRowHeight - 2 * borderOffset);
                                gr.DrawString(cellValue.ToString(), fnt, brsh, curArea, textProperties);
                            }

                            curX += table.Columns[colIndx].Width * shiftAddValue;
                        }

                        // A separator goes under every row except the last, whose bottom is the
                        // outer rectangle's border.
                        tableEndY += baseRowHeight;

                        curX = areaBorders.X;

                        // Печатаем разделители между строчками
                        if (rowIndx < potencialRowToPrependOnPage - 1)
                            gr.DrawLine(pen, curX, tableEndY, areaBorders.Right, tableEndY);
                    }

                    curX = areaBorders.X;
                    // The vertical dividers run from the grid top, through the header band, down
                    // to tableAssumedHeight.
                    tableEndY = curY;

                    // Печатаем разделители между столбцами заголовков
                    if (table.RowHeadersVisible)
                    {
                        curX += table.RowHeadersWidth * shiftAddValue;
                        gr.DrawLine(pen, curX, tableEndY, curX, tableAssumedHeight);
                    }
                    // The loop stops before the final column index, whose right edge is the outer
                    // border. Hidden columns add no width and get no line.
                    for (int colIndx = 0; colIndx < table.ColumnCount - 1; colIndx++)
                    {
                        if (!table.Columns[colIndx].Visible) continue;
                        curX += table.Columns[colIndx].Width * shiftAddValue;
                        gr.DrawLine(pen, curX, tableEndY, curX, tableAssumedHeight);
                    }
                }

                // Обновляем счетчик продроковновой печати (сколько строк было напечатано таблицы)
                rowIndexToBeginDraw = rowIndexToBeginDraw + potencialRowToPrependOnPage;
                // Returns the grid bottom. When no row fits, the returned Y stays just below the
                // caption block.
                curY = tableAssumedHeight;
            }
            return curY;
        }
    }

    /// <summary>
    /// Draws a fixed-layout table at an offset from the object's top, plus a separate text block
    /// placed by its own rectangle, with everything scaled by the page-to-reference width ratio.
    /// Unlike PrintableObject_Table, its column widths are absolute, so the table can be narrower
    /// than the page.
    /// </summary>
    class PrintableObject_TableAndText : APrintableObject
    {
        // Выводимые значения таблицы
        float[] m_columnsWidth; 
        /// <summary>
        /// The constructor stores the caller's array reference, not a copy; rows are dimension 0
        /// and columns are dimension 1.
        /// </summary>
        readonly string[,] m_cellValuesRef;
        /// <summary>
        /// Given in reference-width units, measured from the page's left edge and from the object's
        /// start Y.
        /// </summary>
        PointF m_TableOffset;
        /// <summary>
        /// Given in reference-width units: X is measured from the page's left edge and Y from
        /// objectY, independent of the table offset.
        /// </summary>
        RectangleF m_TextArea;
        readonly string m_Text;

        // Параметры вывода
        public string TableName;
        readonly float m_OrigWidth;
        public PrintableObject_TableAndText(float origWidth, PointF tableOffset, float[] columnsWidth, string[,] cellValues, RectangleF textArea, string text)
        {
            m_OrigWidth = origWidth;
            m_columnsWidth = new float[columnsWidth.Length];
            columnsWidth.CopyTo(m_columnsWidth, 0);
            m_TableOffset = tableOffset;
            m_cellValuesRef = cellValues;
            m_TextArea = textArea;
            m_Text = text;
        }

        public override float DrawObject(bool drawEnable, int pageNumber, float objectY, RectangleF pageBorders, Graphics gr, ref int nextPrnObjectOffset)
        {
            // For example, a 700 reference width on a 700-wide page keeps every size unchanged.
            float zoomMultipler = pageBorders.Width / m_OrigWidth;

            // The offset is scaled into a local value, so the stored field stays the same between
            // calls, including measuring calls with drawEnable false.
            PointF tableOffset = new PointF(m_TableOffset.X*zoomMultipler, m_TableOffset.Y*zoomMultipler );

            float tableFontSize = 12*zoomMultipler;// 12pt
            Font tableFont = new Font("Times New Roman", tableFontSize);
            // Row height is the font's line height plus 4, multiplied again by the zoom ratio, the
            // same rule as the plain table.
            float rowHeight = (tableFont.Height + 4) * zoomMultipler;

            float tableHeight = rowHeight*m_cellValuesRef.GetLength(0);

            // CurX, CurY - координаты, по которым будет выведен первый элемент страницы, включая заголовок таблицы

            float curY = objectY;
            Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
            System.Drawing.Brush brush = new System.Drawing.SolidBrush(pen.Color);

            if (drawEnable == true)
            {
                float curX = pageBorders.X + tableOffset.X;

                // The offset moves only the table and its heading; the text block is placed from
                // objectY on its own.
                curY += tableOffset.Y;
                // Заголовок
                if (!String.IsNullOrEmpty(TableName))
                {
                    // The heading is drawn at a point without wrapping, directly above the table
                    // at its offset.
                    gr.DrawString(TableName, tableFont, brush, curX, curY);
                    curY += rowHeight;
                }

                float fullWidth = 0;
                for (int i = 0; i < m_columnsWidth.Length; i++)
                {
                    // Column widths are multiplied by zoomMultipler where they are used, so the
                    // stored widths stay the same on every draw pass.
                    fullWidth += m_columnsWidth[i] * zoomMultipler;
                }

                // Рабочая область для печати таблицы
                RectangleF printArea = new RectangleF(curX, curY, fullWidth, tableHeight);

                // Рисуем горизонтальные линии таблицы
                for (int i = 0; i <= m_cellValuesRef.GetLength(0); i++)
                {
                    // Draws rows+1 horizontal lines across the summed scaled column widths.
                    gr.DrawLine(pen, printArea.X, curY + i * rowHeight, printArea.X + printArea.Width, curY + i * rowHeight);
                }

                // Рисуем вертикальные линии таблицы
                for (int i = 0; i < m_columnsWidth.Length; i++)
                {
                    gr.DrawLine(pen, curX, curY, curX, curY + printArea.Height);
                    curX += m_columnsWidth[i] * zoomMultipler;
                }
                // Closing line at the right edge of the last column.
                gr.DrawLine(pen, curX , curY, curX , curY + printArea.Height);

                StringFormat stringformat = new StringFormat();
                stringformat.Alignment = StringAlignment.Center;
                stringformat.LineAlignment = StringAlignment.Center;

                for (int r = 0; r < m_cellValuesRef.GetLength(0); r++)
                {
                    curX = printArea.X;
                    for (int c = 0; c < m_cellValuesRef.GetLength(1); c++)
                    {
                        // Each cell's text is centred in a rectangle one scaled column wide and
                        // one row tall.
                        RectangleF rect = new RectangleF(curX, curY, m_columnsWidth[c] * zoomMultipler, rowHeight);
                        gr.DrawString(m_cellValuesRef[r, c], tableFont, brush, rect, stringformat);
                        curX += m_columnsWidth[c] * zoomMultipler;
                    }
                    curY += rowHeight;
                }

                // Печатаем сопутствующий текст
                stringformat = new StringFormat();
                stringformat.Alignment = StringAlignment.Near;
                stringformat.LineAlignment = StringAlignment.Center;

                // The text rectangle is positioned with X from the page's left edge and Y from
                // objectY, with all four values scaled. For example, at zoom 0.5, (40, 100, 200,
                // 60) becomes a 100 by 30 box at page X + 20 and objectY + 50. The text is
                // left-aligned and vertically centred in it.
                RectangleF rtext = new RectangleF(pageBorders.X + m_TextArea.X * zoomMultipler, objectY + m_TextArea.Y * zoomMultipler,
                                m_TextArea.Width * zoomMultipler, m_TextArea.Height * zoomMultipler);
                gr.DrawString(m_Text, tableFont, brush, rtext, stringformat);
            }
            // The returned Y does not depend on drawEnable, which lets a measuring pass and a
            // drawing pass agree on height. It adds the larger of the offset table height and the
            // scaled bottom of the text area.
            curY = objectY + Math.Max(tableOffset.Y + tableHeight, m_TextArea.Bottom * zoomMultipler);
            // The heading row is added after taking the maximum, so it counts even when the text
            // area reaches lower than the table.
            if (!String.IsNullOrEmpty(TableName))
            {
                curY += rowHeight;
            }
            return curY;
        }
    }
}
