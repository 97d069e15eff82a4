/*
 * Plots live trend lines for a device's periodically polled variables and keeps every received
 * value in a history cache, so the operator can either follow the newest data or scroll back
 * through it. LoadSlaveDeviceParams fills the grid with the device's trend variables. Ticking a
 * row creates a chart series whose Tag is that variable object. LoadPeriodicTransactionResult then
 * appends one sample per ticked variable on each poll, to m_TrendsSeriesCache keyed by
 * LinearBeginAddress and, while the follow ("Авто") checkbox is on, to the series itself. The
 * window length in m_CurHistoryTime_Trends, the date picker's MinDate/MaxDate (first and newest
 * sample times), the scroll bar and the follow checkbox together decide which part of the cache
 * LoadValuesFromCacheToSeries rebuilds into the series. The start/stop buttons and the period box
 * write straight into the device's auto_TrendsVariables group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using GALDELIX.DataIO;
using VK_ZALLAZO_Ver8;

namespace GALDELIX.Forms
{
    internal partial class UserControl_Trends_New : UserControl
    {
        /// <summary>
        /// Share of the window width left empty to the right of the newest sample when the chart
        /// auto-scrolls in LoadPeriodicTransactionResult; with a 5-minute window the right edge
        /// lands 0.15 × 5 min = 45 s past the latest point.
        /// </summary>
        private const float C_TrendsDeltaSpacePart = 0.15f;

        //Если ширина видимого окна 6 минут, то можно прокручивать данные +6 минут вправо и влево
        private static double C_ScrollBlocksMul = 6.000;

        #region private static readonly Color[] s_SeriesColors
        /// <summary>
        /// Colours are picked by grid row index, so with five entries row 5 wraps back to Green and
        /// row 7 gets Blue.
        /// </summary>
        private static readonly Color[] s_SeriesColors = new Color[] { 
            Color.Green, 
            Color.Red, 
            Color.Blue,
            Color.LimeGreen,
            Color.Orange
        };
        #endregion private static readonly Color[] s_SeriesColors

        /// <summary>
        ///  Получить цвет по индексу добавленного параметра
        /// </summary>
        /// <param name="pIndex"></param>
        /// <returns></returns>
        private static Color S_GetSeriesColorByParamIndex(int pIndex)
        {

            // For indexes below the length both branches give the same value; past it the modulo
            // wraps, e.g. index 7 gives 7 % 5 = 2.
            int colorIndex = pIndex < s_SeriesColors.Length ? pIndex : (pIndex % s_SeriesColors.Length);
            return (s_SeriesColors[colorIndex]);
        }


        //******************************************************************
        private SlaveDevice_v3 m_CurSlaveDevice;

        /// <summary>
        /// Only used to build series names "Series_1", "Series_2", …; it is never reset, so a name
        /// is not reused after its series is removed and a new one is added.
        /// </summary>
        private int m_LastSeriesNumber;

        #region private readonly SortedList<uint, List<KeyValuePair<double, double>>> m_TrendsSeriesCache
        /// <summary>
        /// Ключ - адрес линейного начала начальной переменной серии, значение - список точек (x - Date, y - значение).
        /// </summary>
        private readonly SortedList<uint, List<KeyValuePair<double, double>>> m_TrendsSeriesCache = new SortedList<uint, List<KeyValuePair<double, double>>>();
        #endregion private readonly SortedList<uint, List<KeyValuePair<double, double>>> m_TrendsSeriesCache

        #region private TimeSpan m_CurHistoryTime_Trends
        /// <summary>
        /// Поле для хранения текущего размера окна просмотра трендов в виде диапазона объектов TimeSpan.
        /// </summary>
        private TimeSpan m_CurHistoryTime_Trends = new TimeSpan(hours: 0, minutes: 5, seconds: 0);
        #endregion private TimeSpan m_CurHistoryTime_Trends

        #region private static readonly string[] S_TimeDiapitems
        /// <summary>
        /// Строки в комбобоксе выбора диапазона
        /// </summary>
        private static readonly string[] S_TimeDiapitems = new string[] { 
            "2 минуты",
            "5 минут",
            "10 минут",
            "30 минут",
            "1 час",
            "2 часа",
            "6 часов",
            "12 часов",
            "24 часа",
            "От запуска"
        };
        #endregion private static readonly string[] S_TimeDiapitems



        //******************************************************************
        public UserControl_Trends_New()
        {
            // The designer builds a sample series with three points; UserControl_Load removes it
            // again.
            InitializeComponent();
        }



        //******************************************************************
        private void UserControl_Load(object sender, EventArgs e)
        {
            // In the designer the control is only drawn, so the device-dependent setup below does
            // not run there.
            if (DesignMode)
                return;

            // m_CurSlaveDevice is set by LoadSlaveDeviceParams; if that ran before Load, the
            // device's period and access level are applied here, otherwise neutral defaults are
            // used.
            if (m_CurSlaveDevice != null)
            {
                // The four diagnostic labels on the cursor tab are visible only for a Developer
                // device; the chart's mouse handlers write event names into them.
                label12.Visible = m_CurSlaveDevice.Applicable == DataIO.SoftwareApplicationEnum.Developer;
                label11.Visible = m_CurSlaveDevice.Applicable == DataIO.SoftwareApplicationEnum.Developer;
                label10.Visible = m_CurSlaveDevice.Applicable == DataIO.SoftwareApplicationEnum.Developer;
                label9.Visible = m_CurSlaveDevice.Applicable == DataIO.SoftwareApplicationEnum.Developer;
                // Milliseconds become seconds, e.g. 500 ms → 0.5. The result must lie in the box's
                // designer range 0.05…10, or NumericUpDown throws; the assignment also fires
                // numericUpDownPeriod_ValueChanged, which writes the same period back to the
                // device.
                numericUpDownPeriod2.Value = (decimal)m_CurSlaveDevice.auto_TrendsVariables.UpdatePeriod_MS / 1000.0m;
                // Non-developer devices lose the cursor tab entirely rather than just its labels.
                if (m_CurSlaveDevice.Applicable != DataIO.SoftwareApplicationEnum.Developer)
                    tabControl4.TabPages.Remove(tabPage8);
            }
            else
            {
                // With no device the box shows 1 second; its ValueChanged handler does nothing
                // because m_CurSlaveDevice is null.
                numericUpDownPeriod2.Value = 1.0m;
                label12.Visible = false;
                label11.Visible = false;
                label10.Visible = false;
                label9.Visible = false;
            }

            // At this point the axis limits are still automatic (NaN), so SetNewHistoryTime only
            // updates the window button's caption and loads nothing.
            SetNewHistoryTime(m_CurHistoryTime_Trends);

            // X axis limits go back to automatic with HH:mm:ss labels; radioButton2_CheckedChanged
            // applies the same grid and label settings again when trends are started.
            ChartArea chartArea_0 = Chart1.ChartAreas[0];
            chartArea_0.AxisX.Minimum = double.NaN;
            chartArea_0.AxisX.Maximum = double.NaN;
            chartArea_0.AxisX.MajorGrid.Interval = double.NaN;
            chartArea_0.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Seconds;
            chartArea_0.AxisX.MajorTickMark.Enabled = false;
            chartArea_0.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
            chartArea_0.AxisX.LabelStyle.Format = "HH:mm:ss";


            // Clears the designer's sample series so only series created by ticking grid rows
            // exist.
            Chart1.Series.Clear();
        }


        /// <summary>
        /// Every new series goes into the first chart area on the primary Y axis. With exactly one
        /// series the Y axis title shows its legend text in its colour; with more, the title is
        /// cleared, and the grid handler then rebuilds titles through UpdateAxisBySeries.
        /// </summary>
        private void AddSeries(Series newSer)
        {
            newSer.ChartArea = Chart1.ChartAreas[0].Name;
            newSer.YAxisType = AxisType.Primary;
            Chart1.Series.Add(newSer);


            if (Chart1.Series.Count == 1)
            {
                Chart1.ChartAreas[0].AxisY.Title = newSer.LegendText;
                Chart1.ChartAreas[0].AxisY.TitleForeColor = newSer.Color;
            }
            else
                Chart1.ChartAreas[0].AxisY.Title = String.Empty;
        }
        //***********************************************************************
        private void UpdateAxisBySeries()
        {
            // Series on the Secondary axis are joined into the Y2 title, all others into the Y
            // title, separated by "; ". A title takes its series' colour only when exactly one
            // series uses that axis, otherwise black; e.g. series "A" and "B" on the primary axis
            // give the title "A; B" in black. With zero series on an axis the count is 0, so the
            // null series reference is not read.
            int countColor = 0, countRed = 0;
            Series serColor = null, serRed = null;
            string legColor = string.Empty, legRed = string.Empty;
            for (int i = 0; i < Chart1.Series.Count; i++)
            {
                if (Chart1.Series[i].YAxisType == AxisType.Secondary)
                {
                    countRed++;
                    serRed = Chart1.Series[i];
                    if (legRed.Length != 0)
                        legRed += "; ";
                    legRed += Chart1.Series[i].LegendText;
                }
                else
                {
                    countColor++;
                    serColor = Chart1.Series[i];
                    if (legColor.Length != 0)
                        legColor += "; ";
                    legColor += Chart1.Series[i].LegendText;
                }
            }
            Chart1.ChartAreas[0].AxisY.Title = legColor;
            Chart1.ChartAreas[0].AxisY.TitleForeColor = countColor == 1 ? serColor.Color : Color.Black;
            Chart1.ChartAreas[0].AxisY2.Title = legRed;
            Chart1.ChartAreas[0].AxisY2.TitleForeColor = countRed == 1 ? serRed.Color : Color.Black;
        }


        /// <summary>
        /// Series are first collected and only then removed, because removing from Chart1.Series
        /// while indexing it would shift later entries past the loop. After removal, any chart area
        /// used by a removed series is deleted too, except the first area (index 0), which is
        /// always kept.
        /// </summary>
        private void RemoveSeriesByVariableRef(ASlaveVariable slaveVarRef)
        {
            //1. Составляем список активных серий
            List<Series> checkedSeriesList = new List<Series>();
            for (int i = 0; i < Chart1.Series.Count; i++)
            {
                // A series matches when its Tag is this very variable object, or when its name
                // contains "_Copy" anywhere after the first character; the latter are removed
                // whichever variable is passed.
                if (ReferenceEquals(slaveVarRef, Chart1.Series[i].Tag) || Chart1.Series[i].Name.IndexOf("_Copy") > 0)
                    checkedSeriesList.Add(Chart1.Series[i]);
            }

            //2. Удаляем активные серии
            for (int i = 0; i < checkedSeriesList.Count; i++) { Chart1.Series.Remove(checkedSeriesList[i]); }

            //3. Удаляем линейки
            for (int i = 0; i < checkedSeriesList.Count; i++) { int v_Ca_0 = Chart1.ChartAreas.IndexOf(checkedSeriesList[i].ChartArea); if (v_Ca_0 > 0) Chart1.ChartAreas.RemoveAt(v_Ca_0); }

            //4. В режиме одной линейки всю легенду в неё и размещаем (все отображения выводить в одну область)
            if (Chart1.ChartAreas.Count == 1)
            {
                // Once only the first area is left it returns to automatic outer and inner plot
                // placement.
                Chart1.ChartAreas[0].Position.Auto = true;
                Chart1.ChartAreas[0].InnerPlotPosition.Auto = true;
                // With exactly two series left, the second is moved to the Y2 axis and its legend
                // text and colour are shown on that axis.
                if (Chart1.Series.Count == 2)
                {
                    Chart1.Series[1].YAxisType = AxisType.Secondary;
                    Chart1.ChartAreas[0].AxisY2.Title = Chart1.Series[1].LegendText;
                    Chart1.ChartAreas[0].AxisY2.TitleForeColor = Chart1.Series[1].Color;
                }

                if (Chart1.Series.Count == 1) //Если серия Chart1.Series[0] была удалена
                {
                    // The remaining series titles the primary axis in its own colour.
                    Chart1.ChartAreas[0].AxisY.Title = Chart1.Series[0].LegendText;
                    Chart1.ChartAreas[0].AxisY.TitleForeColor = Chart1.Series[0].Color;
                }
            }
        }
        
        /// <summary>
        /// Rebuilds every series from m_TrendsSeriesCache for the closed range fromOADate…toOADate,
        /// in OLE Automation date units (days). A series whose Tag is not a variable, or whose
        /// variable has no cache list yet, ends up empty. Every cache list is scanned in full, so
        /// the cost grows with the stored history, not with the window width.
        /// </summary>
        private void LoadValuesFromCacheToSeries(double fromOADate, double toOADate)
        {
            // Updates are suspended so the chart does not redraw after each added point; the two
            // Resume calls at the end make the whole rebuild visible at once.
            Chart1.ChartAreas.SuspendUpdates();
            Chart1.Series.SuspendUpdates();

            //Очищаем точки у всех серий
            for (int i = 0; i < Chart1.Series.Count; i++)
            {
                // Points are cleared before the Tag check, so series without a variable are
                // emptied as well.
                Chart1.Series[i].Points.Clear();

                //Загружаем из списка m_TrendsSeriesCache значения x,y в серии Chart1.Series[i]
                if (Chart1.Series[i].Tag is ASlaveVariable)
                {
                    ASlaveVariable slaveVarRef = (ASlaveVariable)Chart1.Series[i].Tag;
                    List<KeyValuePair<double, double>> list;
                    // Same key LoadPeriodicTransactionResult uses when it writes samples: the
                    // variable's LinearBeginAddress.
                    if (m_TrendsSeriesCache.TryGetValue(slaveVarRef.LinearBeginAddress, out list))
                    {
                        //Добавляем в каждую точку всем сериям
                        for (int j = 0; j < list.Count; j++)
                        {
                            // Both ends are inclusive; a 5-minute window is 5 / 1440 ≈ 0.00347
                            // days wide.
                            if (list[j].Key >= fromOADate && list[j].Key <= toOADate)
                            {
                                Chart1.Series[i].Points.AddXY(list[j].Key, list[j].Value);
                            }
                        }
                    }
                }
            }

            //Задаём ChartArea границы
            for (int i = 0; i < Chart1.ChartAreas.Count; i++)
            {
                // Fixed limits stop the axis from auto-scaling to the loaded points, so the view
                // spans exactly the requested range even when only a few samples fall inside it.
                Chart1.ChartAreas[i].AxisX.Minimum = fromOADate;
                Chart1.ChartAreas[i].AxisX.Maximum = toOADate;
                Chart1.ChartAreas[i].RecalculateAxesScale();
            }


            // Each Resume matches the Suspend call at the top of this method.
            Chart1.ChartAreas.ResumeUpdates();
            Chart1.Series.ResumeUpdates();
        }

        //******************************************************************
        public void LoadSlaveDeviceParams(SlaveDevice_v3 slaveDev)
        {
            // Detaching: the device reference is cleared first, so unchecking the start button
            // below fires its handler with no device and nothing is written. The chart series and
            // the cache are left as they are in this branch.
            if (slaveDev == null)
            {
                m_CurSlaveDevice = null;
                dataGridViewUseTrendsParams.Rows.Clear();

                // Only unchecks when checked, so no CheckedChanged event is raised needlessly.
                if (radioButton2.Checked)
                    radioButton2.Checked = false;
                radioButton1.Enabled = false;
                radioButton2.Enabled = false;

            }
            else
            {

                // Grid rows are appended, not replaced; the null branch is what clears them.
                m_CurSlaveDevice = slaveDev;

                // Series are removed but m_TrendsSeriesCache keeps its data.
                Chart1.Series.Clear();

                for (int i = 0; i < m_CurSlaveDevice.auto_TrendsVariables.VariablesList.Count; i++)
                {
                    // Each row starts unticked; its Tag holds the variable object, which the click
                    // handler later compares by reference with Series.Tag.
                    int idx = dataGridViewUseTrendsParams.Rows.Add(m_CurSlaveDevice.auto_TrendsVariables.VariablesList[i].AutoUpdateOptions.ShortName, false);
                    dataGridViewUseTrendsParams.Rows[idx].Tag = m_CurSlaveDevice.auto_TrendsVariables.VariablesList[i];
                }



                // Decimal division keeps values like 250 ms exactly as 0.25 s.
                decimal actualAT_P = m_CurSlaveDevice.auto_TrendsVariables.UpdatePeriod_MS / 1000.0m;

                // An in-range period is shown as is. An out-of-range one, when the device has
                // variables, is clamped to the maximum of 10 s and written back as 10000 ms. A
                // device with no trend variables gets the box disabled.
                if (actualAT_P >= numericUpDownPeriod2.Minimum && actualAT_P <= numericUpDownPeriod2.Maximum)
                    numericUpDownPeriod2.Value = actualAT_P;
                else if (m_CurSlaveDevice.auto_TrendsVariables.VariablesList.Count != 0)
                {
                    numericUpDownPeriod2.Enabled = true;
                    numericUpDownPeriod2.Value = numericUpDownPeriod2.Maximum;
                    m_CurSlaveDevice.auto_TrendsVariables.UpdatePeriod_MS = (int)(numericUpDownPeriod2.Value * 1000.0m);
                }
                else
                    numericUpDownPeriod2.Enabled = false;

                // Setting Checked raises radioButton2_CheckedChanged when the state changes; since
                // the device is now set, a true value sets up the axis window and writes
                // UpdateEnabled back.
                radioButton2.Checked = m_CurSlaveDevice.auto_TrendsVariables.UpdateEnabled;
                // The start/stop buttons are usable only when the device has at least one trend
                // variable.
                radioButton1.Enabled = dataGridViewUseTrendsParams.Rows.Count == 0 ? false : true;
                radioButton2.Enabled = dataGridViewUseTrendsParams.Rows.Count == 0 ? false : true;

            }
        }

        //******************************************************************
        internal void LoadPeriodicTransactionResult(AUTransactionCompletedEventArgs args)
        {
            #region AutoUpdatingGroup autoUpdatingGroup
            // The enable flag and timestamp come from the event's target group, while the variable
            // list and values below are read from m_CurSlaveDevice.
            AutoUpdatingGroup autoUpdatingGroup = args.Target.auto_TrendsVariables;
            #endregion AutoUpdatingGroup autoUpdatingGroup

            #region bool valLastUpdatedTimeIsCorrect
            // A timestamp counts only if it was set (not DateTime.MinValue) and converts to an OA
            // date; ToOADate throws for dates outside its range, which the empty catch turns into
            // "not usable". An unusable timestamp skips the whole update, so no value is stored
            // for that poll.
            bool valLastUpdatedTimeIsCorrect = false;
            double lastUpdatedOADate = 0;
            if (autoUpdatingGroup.LastUpdatedEndTime != DateTime.MinValue)
            {
                try
                {
                    lastUpdatedOADate = autoUpdatingGroup.LastUpdatedEndTime.ToOADate();
                    valLastUpdatedTimeIsCorrect = true;
                }
                catch { }
            }
            #endregion bool valLastUpdatedTimeIsCorrect
            // Nothing is plotted or cached while polling is switched off.
            if (autoUpdatingGroup.UpdateEnabled)
            {
                if (valLastUpdatedTimeIsCorrect)
                {
                    Chart1.Series.SuspendUpdates();

                    // Samples are taken only while at least one series exists; with every row
                    // unticked, history stops growing.
                    if (Chart1.Series.Count != 0)
                    {
                        if (m_CurSlaveDevice.auto_TrendsVariables.VariablesList.Count != 0)
                        {
                            // First sample since start or since the cache was cleared: the picker
                            // range is pinned to this time, so MinDate marks the start of recorded
                            // history. MaxDate is raised before MinDate is set because
                            // DateTimePicker throws when MinDate would exceed MaxDate.
                            if (m_TrendsSeriesCache.Count == 0)
                            {
                                if (dateTimePicker1.MaxDate < autoUpdatingGroup.LastUpdatedEndTime)
                                    dateTimePicker1.MaxDate = autoUpdatingGroup.LastUpdatedEndTime.AddMinutes(1.0);
                                dateTimePicker1.MinDate = autoUpdatingGroup.LastUpdatedEndTime;
                                dateTimePicker1.Value = autoUpdatingGroup.LastUpdatedEndTime;
                                // Follow mode is forced on and locked until at least one window of
                                // history exists.
                                checkBox_AutoShow.Enabled = false;
                                checkBox_AutoShow.Checked = true;
                                dateTimePicker1.Enabled = false;
                                dateTimePicker1.Visible = true;

                            }
                            else
                            {
                                // Follow can be switched off once history spans at least one
                                // window; e.g. with a 5-minute window and the first sample at
                                // 10:00:00, it unlocks at the first poll stamped 10:05:00 or
                                // later.
                                if (!checkBox_AutoShow.Enabled)
                                    checkBox_AutoShow.Enabled = dateTimePicker1.MinDate.Add(m_CurHistoryTime_Trends) <= autoUpdatingGroup.LastUpdatedEndTime;

                                // MaxDate tracks the newest sample, which bounds both the picker
                                // and the scroll bar mapping.
                                dateTimePicker1.MaxDate = autoUpdatingGroup.LastUpdatedEndTime;
                            }
                        }


                        // In follow mode, when a sample reaches the right edge, the window keeps
                        // its width and shifts so the sample sits 15% of the width before the new
                        // right edge. Example: view 10:00–10:05, sample at 10:05:00 → maximum
                        // 10:05:45, minimum 10:00:45.
                        if (checkBox_AutoShow.Checked)
                        {
                            double valAxisXMaximum = Chart1.ChartAreas[0].AxisX.Maximum;
                            double valAxisXMinimum = Chart1.ChartAreas[0].AxisX.Minimum;
                            // Skipped while either limit is still automatic (NaN).
                            if (!double.IsNaN(valAxisXMaximum) && !double.IsNaN(valAxisXMinimum) && lastUpdatedOADate >= valAxisXMaximum)
                            {
                                double dif = valAxisXMaximum - valAxisXMinimum;
                                double newMaximum = lastUpdatedOADate + C_TrendsDeltaSpacePart * dif;
                                double newMinimum = newMaximum - dif;
                                Chart1.ChartAreas[0].AxisX.Minimum = newMinimum;
                                Chart1.ChartAreas[0].AxisX.Maximum = newMaximum;

                                // Points left of the new minimum are dropped from the series only;
                                // the cache keeps them for scrolling back. The index advances only
                                // when nothing was removed, since RemoveAt shifts the next point
                                // into slot j.
                                for (int i = 0; i < Chart1.Series.Count; i++)
                                {
                                    for (int j = 0; j < Chart1.Series[i].Points.Count; )
                                    {
                                        if (Chart1.Series[i].Points[j].XValue < newMinimum)
                                            Chart1.Series[i].Points.RemoveAt(j);
                                        else
                                            j++;
                                    }
                                }
                            }
                        }
                        // One x per poll, shared by every variable, so all series get identical
                        // timestamps for the same poll.
                        double x = autoUpdatingGroup.LastUpdatedEndTime.ToOADate();
                        for (int i = 0; i < m_CurSlaveDevice.auto_TrendsVariables.VariablesList.Count; i++)
                        {
                            Series ser = null;
                            // Variables are matched to series by reference; a variable without a
                            // ticked series gets no value plotted or cached on this poll.
                            for (int j = 0; j < Chart1.Series.Count; j++)
                            {
                                if (ReferenceEquals(m_CurSlaveDevice.auto_TrendsVariables.VariablesList[i], Chart1.Series[j].Tag))
                                {
                                    ser = Chart1.Series[j];

                                    ASlaveVariable desireVar = m_CurSlaveDevice.auto_TrendsVariables.VariablesList[i];
                                    double y = double.NaN;
                                    // A value is read only from a variable that auto-updates and
                                    // has been loaded; float and integer variables are read as
                                    // double, any other kind stays NaN. Readings at or beyond ±1e9
                                    // are also turned into NaN.
                                    if (desireVar.AutoUpdateOptions.AutoUpdateEnabled && desireVar.IsLoaded)
                                    {
                                        if (desireVar is SlaveVar_Float)
                                            y = ((SlaveVar_Float)desireVar).GetAsFloat64;
                                        if (desireVar is SlaveVar_Integer)
                                            y = ((SlaveVar_Integer)desireVar).GetAsInt64;
                                        if (y <= -1e9 || y >= 1e9)
                                            y = double.NaN;
                                    }
                                    // NaN samples are neither plotted nor cached, which leaves a
                                    // time gap in the trend.
                                    if (!double.IsNaN(y))
                                    {
                                        // In browse mode the sample only enters the cache; it
                                        // appears on screen when the window is reloaded.
                                        if (checkBox_AutoShow.Checked)
                                            ser.Points.AddXY(x, y);
                                        uint key = desireVar.LinearBeginAddress;
                                        List<KeyValuePair<double, double>> list;
                                        if (!m_TrendsSeriesCache.TryGetValue(key, out list))
                                        {
                                            // A new list starts with room for 86400 pairs, so it
                                            // does not reallocate during its first 86400 samples.
                                            list = new List<KeyValuePair<double, double>>(86400);
                                            m_TrendsSeriesCache.Add(key, list);
                                        }
                                        list.Add(new KeyValuePair<double, double>(x, y));
                                        // When a list passes 5,000,000 pairs its oldest 10,000 are
                                        // dropped, so it stays near that size.
                                        if (list.Count > 5000000)
                                            list.RemoveRange(0, 10000);
                                    }
                                }
                            }
                        }
                        // In follow mode the X cursor is moved to the newest sample.
                        if (checkBox_AutoShow.Checked)
                            Chart1.ChartAreas[0].CursorX.Position = x;
                    }

                    // Matches the SuspendUpdates at the top of this branch; both sit inside the
                    // same condition, so they always pair.
                    Chart1.Series.ResumeUpdates();
                }
            }

        }



        //******************************************************************
        private void comboBoxTimeDiap_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen text is matched back to its index in S_TimeDiapitems. A null or unknown
            // selection stays at -1 and, like index 0, falls to the 2-minute default. The last
            // entry maps to TimeSpan.Zero, for which SetNewHistoryTime changes only the caption.
            TimeSpan newHistoryTime;
            ComboBox tb = (ComboBox)sender;
            int selectedIndex = -1;

            string SelectedItem = tb.SelectedItem != null ? tb.SelectedItem.ToString() : null;
            for (int i = 0; i < S_TimeDiapitems.Length; i++)
            {
                if (SelectedItem == S_TimeDiapitems[i])
                {
                    selectedIndex = i;
                    break;
                }
            }

            switch (selectedIndex)
            {
                case 1:
                    newHistoryTime = new TimeSpan(0, 5, 0);
                    break;
                case 2:
                    newHistoryTime = new TimeSpan(0, 10, 0);
                    break;
                case 3:
                    newHistoryTime = new TimeSpan(0, 30, 0);
                    break;
                case 4:
                    newHistoryTime = new TimeSpan(1, 0, 0);
                    break;
                case 5:
                    newHistoryTime = new TimeSpan(2, 0, 0);
                    break;
                case 6:
                    newHistoryTime = new TimeSpan(6, 0, 0);
                    break;
                case 7:
                    newHistoryTime = new TimeSpan(12, 0, 0);
                    break;
                case 8:
                    newHistoryTime = new TimeSpan(24, 10, 0);
                    break;
                case 9:
                    newHistoryTime = TimeSpan.Zero;
                    break;
                default:
                    newHistoryTime = new TimeSpan(0, 2, 0);
                    break;
            }

            SetNewHistoryTime(newHistoryTime);


        }

        /// <summary>
        /// Stores the new window, shows it as whole hours and minutes, e.g. 90 minutes → floor(1.5)
        /// = 1 and Minutes = 30 → "1ч. 30м.", and reloads the chart when the window is non-zero and
        /// the axis limits are already fixed.
        /// </summary>
        private void SetNewHistoryTime(TimeSpan newHistoryTime)
        {
            m_CurHistoryTime_Trends = newHistoryTime;
            double x_0 = Math.Floor(newHistoryTime.TotalHours);
            int x_1 = newHistoryTime.Minutes;
            buttonTimeWindow.Text = string.Format("Окно времени: {0:N0}ч. {1:D2}м.", x_0, x_1);
            double chartAreaXMaximum = Chart1.ChartAreas[0].AxisX.Maximum;
            double chartAreaXMinimum = Chart1.ChartAreas[0].AxisX.Minimum;

            // Automatic (NaN) limits, as right after load, mean trends have not been set up, so
            // nothing is reloaded.
            if (newHistoryTime != TimeSpan.Zero &&
                        !double.IsNaN(chartAreaXMaximum) && !double.IsNaN(chartAreaXMinimum))
            {
                // In follow mode the picker value holds the start of history. If more than one
                // window has passed since then, the last window is shown with 30 s of headroom,
                // otherwise one window from the start. Example with 5 minutes: start 10:00, now
                // 10:12 → 10:07 to 10:12:30; now 10:03 → 10:00 to 10:05.
                DateTime newMaximum = DateTime.Now;
                DateTime newMinimum = dateTimePicker1.Value;
                if (checkBox_AutoShow.Checked)
                {
                    if (newMaximum - newMinimum > newHistoryTime)
                    {
                        newMinimum = newMaximum.Subtract(newHistoryTime);
                        newMaximum = newMaximum.AddSeconds(30);
                    }
                    else
                        newMaximum = newMinimum.Add(newHistoryTime);
                }
                else
                {
                    // In browse mode the window starts at the picker value, and the scroll bar is
                    // rescaled to 6 × (history minutes / window minutes) while keeping the thumb's
                    // relative position; e.g. 60 minutes of history and a 5-minute window give a
                    // maximum of 72.
                    newMaximum = newMinimum.Add(newHistoryTime);
                    double hScrollBarPosScale = ((double)hScrollBar1.Value / (double)(hScrollBar1.Maximum));
                    double minutes = (dateTimePicker1.MaxDate - dateTimePicker1.MinDate).TotalMinutes;
                    // Window minutes cannot be zero here because the condition above excludes
                    // TimeSpan.Zero.
                    double newHScrollMaximum_Double = C_ScrollBlocksMul * minutes / m_CurHistoryTime_Trends.TotalMinutes;
                    hScrollBar1.Maximum = (int)newHScrollMaximum_Double;
                    hScrollBar1.Value = (int)(newHScrollMaximum_Double * hScrollBarPosScale);
                }

                // The computed range is passed on as OA dates for LoadValuesFromCacheToSeries to
                // rebuild the series.
                LoadValuesFromCacheToSeries(newMinimum.ToOADate(), newMaximum.ToOADate());
            }
        }

        /// <summary>
        /// Column 1 (the tick box) adds or removes a series for the row's variable; column 2 (the
        /// button) opens the series properties dialog. Header clicks (row −1) are ignored.
        /// </summary>
        private void dataGridViewUseTrendsParams_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if(e.RowIndex < 0)
                return;

            DataGridView dgv = (DataGridView)sender;

            //Включение\Выключение Series
            if (e.ColumnIndex == 1)
            {
                DataGridViewCheckBoxCell c = dgv[1, e.RowIndex] as DataGridViewCheckBoxCell;

                // EditedFormattedValue is read because during a user click the new tick state
                // exists only in the pending edit, while Value still holds the old state. When
                // this handler is called from code after Value was set, the edited value matches
                // that Value.
                Object objIsChecked = c.EditedFormattedValue;
                if (objIsChecked != null)
                {
                    bool isChecked = false;
                    if (objIsChecked is bool)
                        isChecked = (bool)objIsChecked;
                    else
                        bool.TryParse(objIsChecked.ToString(), out isChecked);

                    #region slaV = dgv.Rows[e.RowIndex].Tag as ASlaveVariable;
                    ASlaveVariable slaV = (dgv.Rows[e.RowIndex].Tag as ASlaveVariable);
                    #endregion slaV = dgv.Rows[e.RowIndex].Tag as ASlaveVariable;

                    if (slaV != null)
                    {
                        if (isChecked)
                        {
                            // The colour comes from the row index, so a variable gets the same
                            // colour every time it is ticked, and its tick cell shows that colour.
                            Color rowSeriesColor = S_GetSeriesColorByParamIndex(c.RowIndex);
                            c.Style.BackColor = rowSeriesColor;



                            #region newSeries
                            // The counter is incremented before use, so the first series is named
                            // "Series_1".
                            Series newSeries = new Series("Series_" + (++m_LastSeriesNumber));
                            #region ChartType
                            // A new series copies the chart type of the last existing series, so a
                            // type chosen from the context menu carries over; the first series
                            // defaults to StepLine.
                            SeriesChartType ChartType = SeriesChartType.StepLine;
                            if (Chart1.Series.Count > 0)
                                ChartType = Chart1.Series[Chart1.Series.Count - 1].ChartType;
                            newSeries.ChartType = ChartType;
                            #endregion ChartType
                            newSeries.BorderWidth = 2;
                            newSeries.Color = rowSeriesColor;
                            newSeries.Tag = slaV;

                            newSeries.CustomProperties = "EmptyPointValue=Zero";
                            newSeries.XValueType = ChartValueType.Time;
                            newSeries.YValueType = ChartValueType.Single;


                            // The variable's short name becomes the legend text, which
                            // UpdateAxisBySeries also uses for axis titles.
                            newSeries.LegendText = slaV.AutoUpdateOptions.ShortName;

                            AddSeries(newSeries);
                            #endregion  newSeries
                        }
                        else
                        {
                            // Unticking removes the series and discards that variable's cached
                            // history, so ticking it again starts from an empty trend.
                            c.Style.BackColor = Color.White;
                            RemoveSeriesByVariableRef(slaV);

                            //Если трендовая переменная была исключена из графиков, то обнуляем кэш данных этого тренда
                            m_TrendsSeriesCache.Remove(slaV.LinearBeginAddress);
                            // Requests a full garbage collection right after the list has been
                            // released.
                            GC.Collect();
                        }

                        // Axis titles are rebuilt after both adding and removing.
                        UpdateAxisBySeries();
                        dgv.ClearSelection();

                        // The new tick state for this variable is passed to the device.
                        m_CurSlaveDevice.SetTrendVariableUpdateState(slaV, isChecked);
                    }

                }
            }

            // Opens the dialog modally for each non-copy series of this variable. After it closes,
            // the tick cell takes the possibly changed series colour and the axis titles are
            // rebuilt.
            if (e.ColumnIndex == 2)
            {
                ASlaveVariable slaV = dgv.Rows[e.RowIndex].Tag as ASlaveVariable;
                if (slaV != null)
                {
                    for (int i = 0; i < Chart1.Series.Count; i++)
                    {
                        if (ReferenceEquals(slaV, Chart1.Series[i].Tag) && Chart1.Series[i].Name.IndexOf("_Copy") < 0)
                        {

                            #region props
                            FormChangeSeriesProps props = new FormChangeSeriesProps(Chart1, Chart1.Series[i]);
                            props.ShowDialog();
                            props.Dispose();
                            #endregion props

                            dgv[1, e.RowIndex].Style.BackColor = Chart1.Series[i].Color;

                            UpdateAxisBySeries();
                        }
                    }
                }
            }
        }

        //******************************************************************
        private void toolStripMenuItemSelectOrDeselectAll_Click(object sender, EventArgs e)
        {
            // The sender decides the value: the "select all" item gives true, the "deselect all"
            // item false, and any other sender does nothing.
            bool selectOrDeselectAll = ReferenceEquals(sender, toolStripMenuItemSelectAll);
            bool isSelectOrDeselect = selectOrDeselectAll || ReferenceEquals(sender, toolStripMenuItemDeselectAll);

            // The grid is found through the menu's SourceControl, i.e. the control the menu was
            // opened on.
            System.Windows.Forms.ContextMenuStrip ms = ((ToolStripMenuItem)sender).Owner as System.Windows.Forms.ContextMenuStrip;
            DataGridView scDGV = ms.SourceControl as DataGridView;

            if (isSelectOrDeselect)
            {
                for (int i = 0; i < scDGV.RowCount; i++)
                {
                    // A cell still in edit mode is committed first so the new Value is not
                    // overwritten by the pending edit.
                    if (scDGV[1, i].IsInEditMode)
                        scDGV.EndEdit();

                    // The cell value is set and then the click handler is called directly, since
                    // setting Value raises no CellContentClick; the handler reads the cell and
                    // adds or removes the series.
                    scDGV[1, i].Value = selectOrDeselectAll;

                    if (ReferenceEquals(scDGV, dataGridViewUseTrendsParams))
                        dataGridViewUseTrendsParams_CellContentClick(dataGridViewUseTrendsParams, new DataGridViewCellEventArgs(1, i));
                }
            }

        }

        //******************************************************************
        private void SetPosition(Axis axis, double position)
        {
            // A NaN position (cursor cleared) leaves the labels unchanged.
            if (double.IsNaN(position))
                return;

            if (axis.AxisName == AxisName.X)
            {
                // X positions are OA dates and are shown as date and time; Y and Y2 positions are
                // shown as plain numbers.
                DateTime pos = DateTime.FromOADate(position);
                Label_CursorX1.Text = pos.ToString("yy.MM.dd HH:mm:ss");
            }
            if (axis.AxisName == AxisName.Y)
                Label_CursorY1.Text = position.ToString();

            if (axis.AxisName == AxisName.Y2)
                Label_CursorY2.Text = position.ToString();
        }

        //******************************************************************
        private void chart1_CursorPositionChanging(object sender, CursorEventArgs e)
        {
            // Both cursor events update the labels, so they follow the cursor while it moves and
            // after it settles.
            SetPosition(e.Axis, e.NewPosition);
        }

        private void chart1_CursorPositionChanged(object sender, CursorEventArgs e)
        {
            SetPosition(e.Axis, e.NewPosition);
        }


        private void chart1_MouseEnter(object sender, EventArgs e)
        {
            // Writes the event name into one diagnostic label and clears the other, so only the
            // latest enter/leave event is shown.
            label12.Text = "chart1_MouseEnter";
            label11.ResetText();
        }

        private void chart1_MouseLeave(object sender, EventArgs e)
        {
            label11.Text = "chart1_MouseLeave";
            label12.ResetText();
        }

        void chart1_MouseMove(object sender, MouseEventArgs e)
        {
            // Pointer coordinates are in chart client pixels.
            label10.Text = "chart1_MouseMove:" + e.X + "," + e.Y;
        }

        private void chart1_CursorChanged(object sender, EventArgs e)
        {
            label9.Text = "CursorChanged";
        }


        /// <summary>
        /// Seconds become milliseconds with truncation, e.g. 0.55 → 550; nothing is written without
        /// a device.
        /// </summary>
        private void numericUpDownPeriod_ValueChanged(object sender, EventArgs e)
        {
            if (m_CurSlaveDevice != null)
            {
                NumericUpDown numUpDown = (NumericUpDown)sender;
                int actualAT_P = (int)(numUpDown.Value * 1000.0m);
                m_CurSlaveDevice.auto_TrendsVariables.UpdatePeriod_MS = actualAT_P;
            }
        }

        /// <summary>
        /// Both radio buttons share this handler, so one click can raise it for the button being
        /// unchecked and for the one being checked. Only the start button becoming checked gives
        /// true; every other call writes UpdateEnabled = false.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (m_CurSlaveDevice != null)
            {
                bool isChecked = radioButton.Checked && ReferenceEquals(radioButton, radioButton2);

                if (isChecked)
                {
                    Chart1.SuspendLayout();
                    Chart1.Series.SuspendUpdates();
                    ChartArea chartArea_0 = Chart1.ChartAreas[0];
                    double nowOADate = DateTime.Now.ToOADate();
                    double newHistoryTimeDays = m_CurHistoryTime_Trends.TotalDays;


                    #region AxisXMajorGridIntervalType
                    chartArea_0.AxisX.MajorGrid.Interval = double.NaN;
                    chartArea_0.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Seconds;
                    chartArea_0.AxisX.MajorTickMark.Enabled = false;
                    chartArea_0.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
                    chartArea_0.AxisX.LabelStyle.Format = "HH:mm:ss";
                    #endregion AxisXMajorGridIntervalType

                    #region newMaximum, newMinimum
                    // The window is placed so that now sits 5% of the width before the right edge,
                    // e.g. a 5-minute window gives maximum = now + 15 s and minimum = maximum − 5
                    // min. With no series, or an empty first series, it starts at now instead.
                    double newMaximum = nowOADate + 0.05 * newHistoryTimeDays;
                    double newMinimum = newMaximum - newHistoryTimeDays;
                    if (Chart1.Series.Count == 0 || Chart1.Series[0].Points.Count == 0)
                    {
                        newMinimum = nowOADate;
                        newMaximum = newMinimum + newHistoryTimeDays;
                    }
                    chartArea_0.AxisX.Minimum = newMinimum;
                    chartArea_0.AxisX.Maximum = newMaximum;
                    #endregion newMaximum, newMinimum

                    // Now that the limits are fixed, SetNewHistoryTime recomputes the window from
                    // the picker and reloads the series from the cache.
                    SetNewHistoryTime(m_CurHistoryTime_Trends);

                    Chart1.Series.ResumeUpdates();
                    Chart1.ResumeLayout();
                }
                //StartChart
                m_CurSlaveDevice.auto_TrendsVariables.UpdateEnabled = isChecked;

            }
        }

        private void checkBox_ShowParams_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecked collapses the side panel with the variable grid and cursor tab, leaving
            // the chart the full width.
            splitContainerTrends.Panel1Collapsed = !((CheckBox)sender).Checked;
        }

        private void buttonClearChart_Click(object sender, EventArgs e)
        {
            // Runs only when there is cached data and the user confirms; the default button is
            // "No".
            if (m_TrendsSeriesCache.Count != 0 && MessageBox.Show("На графиках имеются данные, удалить?", "Требуется подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                m_TrendsSeriesCache.Clear();

                dateTimePicker1.Checked = false;
                // MaxDate is set before MinDate and Value after both, so the picker never sees
                // MinDate above MaxDate or Value outside the range; the next sample re-pins the
                // range in LoadPeriodicTransactionResult.
                dateTimePicker1.MaxDate = DateTime.Now.Add(m_CurHistoryTime_Trends);
                dateTimePicker1.MinDate = DateTime.Now;
                dateTimePicker1.Value = dateTimePicker1.MinDate;
                dateTimePicker1.Visible = false;
                dateTimePicker1.Enabled = false;


                checkBox_AutoShow.Enabled = false;
                // Follow mode is forced on and locked again, as for the first sample; if it was
                // off, its CheckedChanged handler reloads from the now empty cache.
                checkBox_AutoShow.Checked = true;
                GC.Collect();

                // Visible points are cleared as well; the series themselves stay, so polling
                // continues for the ticked variables.
                Chart1.Series.SuspendUpdates();
                for (int i = 0; i < Chart1.Series.Count; i++)
                    Chart1.Series[i].Points.Clear();
                Chart1.Series.ResumeUpdates();
            }
        }



        internal void UpdateMyAppSettings(JalvoZaSettings appSettings)
        {
            // Colours are applied only when skinning is enabled; nothing is reset when it is not.
            if(appSettings.FormsSkinSettingsEnabled)
            {
                BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
                splitContainerTrends.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
                tabControl4.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
                tabPage8.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
                Chart1.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;

                dataGridViewUseTrendsParams.BackgroundColor = appSettings.FormsSkinSettings.MainForm_BackColorDark;
                dataGridViewUseTrendsParams.GridColor = appSettings.FormsSkinSettings.MainForm_BackColorDark;
                // Without turning off header visual styles, WinForms ignores the header BackColor.
                dataGridViewUseTrendsParams.EnableHeadersVisualStyles = false;
                dataGridViewUseTrendsParams.ColumnHeadersDefaultCellStyle.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
                dataGridViewUseTrendsParams.RowHeadersDefaultCellStyle.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;

            }
        }

        #region private void сохранитьВФайлToolStripMenuItem_Click(object sender, EventArgs e)

        /// <summary>
        /// The chart is found through the menu's SourceControl; it is saved only if the user
        /// confirms the dialog, using the dialog's filter index.
        /// </summary>
        private void сохранитьВФайлToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            ContextMenuStrip cms = tsmi != null ? tsmi.Owner as ContextMenuStrip : null;
            Chart ch = cms == null ? null : cms.SourceControl as Chart;

            if (ch != null && saveFileDialog_Chart.ShowDialog() == DialogResult.OK)
                S_SaveChartToFile(ch, saveFileDialog_Chart.FileName, saveFileDialog_Chart.FilterIndex);
        }

        /// <summary>Saves the trends' chart as the chart's menu does, filterIndex as in its save dialog.</summary>
        internal void SaveChartToFile(string fileName, int filterIndex)
        {
            // Same export as the menu item, always on this control's chart.
            S_SaveChartToFile(Chart1, fileName, filterIndex);
        }

        private static void S_SaveChartToFile(Chart ch, string fileName, int filterIndex)
        {
            // The filter index is 1-based: 1 writes UTF-16 text, 2 text in the system default code
            // page, 3 a PNG image. Text export writes, per series, its legend text, then one
            // "x<TAB>y" line per point with x as an OA-date number, and a blank line between
            // series. Only the series' current points and first Y value are written, not the
            // cache; with no series no text file is created.
            if (filterIndex <= 2)
            {
                if (ch.Series.Count > 0)
                {
                    Encoding enc = filterIndex == 1 ? Encoding.Unicode : Encoding.Default;
                    // An existing file is overwritten (append is false).
                    TextWriter tw = new StreamWriter(fileName, false, enc);

                    for (int i = 0; i < ch.Series.Count; i++)
                    {
                        if (i != 0)
                            tw.WriteLine();
                        tw.WriteLine(ch.Series[i].LegendText);
                        foreach (var point in ch.Series[i].Points)
                            tw.WriteLine("{0}\t{1}", point.XValue, point.YValues[0]);
                    }
                    tw.Close();
                }
            }
            if (filterIndex == 3)
                ch.SaveImage(fileName, ChartImageFormat.Png);
        }
        #endregion private void сохранитьВФайлToolStripMenuItem_Click(object sender, EventArgs e)

        /// <summary>
        /// Ticks the trend variables at the addresses of the given variables and starts the trends,
        /// as the operator does with the ticks and the start button; returns how many were ticked.
        /// </summary>
        internal int StartTrendsOfVariables(List<ASlaveVariable> vars)
        {
            // Rows are matched by LinearBeginAddress, not by object reference, so the passed
            // variables can be other instances. Each match is ticked and run through the same
            // click handler as a user click, and if any matched, checking the start button starts
            // polling.
            int cnt = 0;
            for (int i = 0; i < dataGridViewUseTrendsParams.Rows.Count; i++)
            {
                ASlaveVariable trendVar = dataGridViewUseTrendsParams.Rows[i].Tag as ASlaveVariable;
                if (trendVar == null || !vars.Exists(v => v.LinearBeginAddress == trendVar.LinearBeginAddress))
                    continue;
                dataGridViewUseTrendsParams[1, i].Value = true;
                dataGridViewUseTrendsParams_CellContentClick(dataGridViewUseTrendsParams, new DataGridViewCellEventArgs(1, i));
                cnt++;
            }
            if (cnt != 0)
                radioButton2.Checked = true;
            return cnt;
        }

        /// <summary>True when there are series and each has at least one point.</summary>
        internal bool EverySeriesHasPoints
        {
            // Returns false at the first empty series, and also when there are no series at all.
            get
            {
                for (int i = 0; i < Chart1.Series.Count; i++)
                    if (Chart1.Series[i].Points.Count == 0)
                        return false;
                return Chart1.Series.Count != 0;
            }
        }

        #region event EventHandler eh_ChartDashStyle_Click

        /// <summary>
        /// The clicked item's text is an enum name added in contextMenuStrip_Chart_Opening; a name
        /// that parses sets that dash style on every series.
        /// </summary>
        private void m_eh_ChartDashStyle_ClickImpl(object sender, EventArgs e)
        {
            ToolStripItem tsi = sender as ToolStripItem;
            if (tsi != null)
            {
                string strChartDashStyle = tsi.Text;
                ChartDashStyle cds;
                if (Enum.TryParse<ChartDashStyle>(strChartDashStyle, out cds))
                {
                    for (int i = 0; i < Chart1.Series.Count; i++)
                        Chart1.Series[i].BorderDashStyle = cds;
                    Chart1.Series.ResumeUpdates();
                }
            }


        }
        #endregion private void m_eh_ChartDashStyle_ClickImpl(object sender, EventArgs e)
        /// <summary>
        /// Created once on first opening, so every rebuild of the submenu reuses the same delegate.
        /// </summary>
        private EventHandler eh_ChartDashStyle_Click;

        private void contextMenuStrip_Chart_Opening(object sender, CancelEventArgs e)
        {

            // The submenu is rebuilt on every opening; the loop starts at 1 to skip the first enum
            // name, NotSet.
            string[] itemNames = Enum.GetNames(typeof(ChartDashStyle));
            toolStripMenuItem1.DropDownItems.Clear();
            if (eh_ChartDashStyle_Click == null)
                eh_ChartDashStyle_Click = new EventHandler(m_eh_ChartDashStyle_ClickImpl);
            for (int i = 1; i < itemNames.Length; i++)
                toolStripMenuItem1.DropDownItems.Add(
                    itemNames[i], null, eh_ChartDashStyle_Click);
            bool isChartSeriesCountGtZero = Chart1.Series.Count != 0;
            // Only the "Line" type item and the two submenus are enabled or disabled by series
            // count; the other type items keep their state.
            ToolStripMenuItem_TypeLine.Enabled = isChartSeriesCountGtZero;
            toolStripMenuItem1.Enabled = isChartSeriesCountGtZero;
            toolStripMenuItem2.Enabled = isChartSeriesCountGtZero;
        }

        #region private void ToolStripMenuItem_TypeLineNormal_Click(object sender, EventArgs e)
        /// <summary>
        /// Each type item's Tag ("Point", "StepLine", "Line", "Spline") is parsed as a
        /// SeriesChartType name and applied to every series; a missing or unknown Tag does nothing.
        /// </summary>
        private void ToolStripMenuItem_TypeXXXXXX_Click(object sender, EventArgs e)
        {
            ToolStripItem tsi = sender as ToolStripItem;
            string newChartType_str = tsi == null || tsi.Tag == null ? null : tsi.Tag.ToString();
            SeriesChartType newChartType;
            if (Enum.TryParse<SeriesChartType>(newChartType_str, out newChartType))
            {
                for (int i = 0; i < Chart1.Series.Count; i++)
                    Chart1.Series[i].ChartType = newChartType;
            }
        }
        #endregion private void ToolStripMenuItem_TypeLineNormal_Click(object sender, EventArgs e)

        #region private void checkBox1_CheckedChanged(object sender, EventArgs e)
        /// <summary>
        /// Turning follow on locks the picker and the chart cursor and shows the last window ending
        /// 30 s from now. Turning it off scales the scroll bar to the history since MinDate, moves
        /// the picker to the thumb's relative position and reloads the window from there. The
        /// scroll bar is usable only while follow is off.
        /// </summary>
        private void checkBox_AutoShow_CheckedChanged(object sender, EventArgs e)
        {

            CheckBox checkbox = (CheckBox)sender;
            bool isChecked = checkbox.Checked;
            dateTimePicker1.Enabled = !isChecked;
            DateTime d = DateTime.Now;
            Chart1.ChartAreas[0].CursorX.IsUserEnabled = !isChecked;
            if (isChecked)
            {
                d = d.AddSeconds(30);
                DateTime n = d.Subtract(m_CurHistoryTime_Trends);
                LoadValuesFromCacheToSeries(n.ToOADate(), d.ToOADate());
            }
            else
            {
                double hScrollBarPosScale = ((double)hScrollBar1.Value / (double)(hScrollBar1.Maximum));
                // History length here is measured up to now, whereas SetNewHistoryTime uses
                // MaxDate − MinDate.
                double minutes = (d - dateTimePicker1.MinDate).TotalMinutes;
                // A zero window is skipped because it would divide by zero minutes.
                if (m_CurHistoryTime_Trends != TimeSpan.Zero)
                {
                    double newHScrollMaximum_Double = C_ScrollBlocksMul * minutes / m_CurHistoryTime_Trends.TotalMinutes;
                    hScrollBar1.Maximum = (int)newHScrollMaximum_Double;
                    hScrollBar1.Value = (int)(newHScrollMaximum_Double * hScrollBarPosScale);
                }


                // e.g. 60 minutes between MinDate and MaxDate with the thumb halfway gives a start
                // 30 minutes after MinDate.
                double deltaMinutes = (dateTimePicker1.MaxDate - dateTimePicker1.MinDate).TotalMinutes * hScrollBarPosScale;
                dateTimePicker1.Value = dateTimePicker1.MinDate.AddMinutes(deltaMinutes);
                // Called explicitly so the window reloads even when Value did not change and no
                // ValueChanged event fired.
                dateTimePicker1_ValueChanged(dateTimePicker1, EventArgs.Empty);
            }

            hScrollBar1.Enabled = !isChecked;

        }
        #endregion private void checkBox1_CheckedChanged(object sender, EventArgs e)

        #region private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
            DateTimePicker dtp = (DateTimePicker)sender;
            // In follow mode the picker only holds the start of history, so changing it does not
            // reload the chart.
            if (!checkBox_AutoShow.Checked)
            {
                DateTime date = dtp.Value;
                LoadValuesFromCacheToSeries(date.ToOADate(), date.Add(m_CurHistoryTime_Trends).ToOADate());
            }
        }
        #endregion private void dateTimePicker1_ValueChanged(object sender, EventArgs e)

        #region private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        /// <summary>
        /// The thumb position is divided by Maximum − LargeChange + 1, the highest value a user can
        /// reach by dragging, and mapped onto the picker's MinDate…MaxDate range. The start is
        /// clamped so the window ends no more than 10 s after the newest sample; e.g. 60 minutes of
        /// history and a 5-minute window with the thumb at the end give a start of MaxDate − 5 min
        /// + 10 s. A bar with Maximum not above LargeChange always maps to the start of history.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            HScrollBar hsb = (HScrollBar)sender;
            double hScrollBarPosScale = hsb.Maximum - hsb.LargeChange > 0 ? ((double)e.NewValue / (double)(hsb.Maximum - hsb.LargeChange + 1)) : 0;
            double deltaMinutes = (dateTimePicker1.MaxDate - dateTimePicker1.MinDate).TotalMinutes * hScrollBarPosScale;
            DateTime newDate_Min = dateTimePicker1.MinDate.AddMinutes(deltaMinutes);
            DateTime newDate_Max = dateTimePicker1.MaxDate.Subtract(m_CurHistoryTime_Trends).AddSeconds(10);
            if (newDate_Min > newDate_Max)
                newDate_Min = newDate_Max;
            dateTimePicker1.Value = newDate_Min;
            dateTimePicker1_ValueChanged(dateTimePicker1, EventArgs.Empty);
        }
        #endregion private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)

        #region private void панельПараметровToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        private void checkBoxShowLegends_CheckedChanged(object sender, EventArgs e)
        {
            bool isCheck = ((CheckBox)sender).Checked;
            // Every legend is switched; the designer's legend starts disabled.
            for (int i = 0; i < Chart1.Legends.Count; i++)
                Chart1.Legends[i].Enabled = isCheck;
        }
        #endregion private void панельПараметровToolStripMenuItem_CheckedChanged(object sender, EventArgs e)

        //******************************************************************
        private void button1_Click(object sender, EventArgs e)
        {
            // The dialog opens with the current window; only OK applies the new window through
            // SetNewHistoryTime, and the dialog is disposed either way.
            Form_ChangeTrendsWindowTime f = new Form_ChangeTrendsWindowTime(m_CurHistoryTime_Trends);
            if(f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetNewHistoryTime(f.NewWindowTime);
            }
            f.Dispose();
        }
    }
}
