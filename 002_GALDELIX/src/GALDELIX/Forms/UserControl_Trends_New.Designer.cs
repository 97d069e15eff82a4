namespace GALDELIX.Forms
{
    partial class UserControl_Trends_New
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSelectAll;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDeselectAll;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripL;
        private System.Windows.Forms.NumericUpDown numericUpDownPeriod2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox_ShowParams;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.Button buttonClearChart;
        private System.Windows.Forms.DataVisualization.Charting.Chart Chart1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_Chart;
        private System.Windows.Forms.SaveFileDialog saveFileDialog_Chart;
        private System.Windows.Forms.ToolStripMenuItem сохранитьВФайлToolStripMenuItem;
        private System.Windows.Forms.CheckBox checkBoxShowLegends;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_TypePoints;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_TypeLineStep;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_TypeLine;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_TypeSpline;
        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.LegendCellColumn legendCellColumn1 = new System.Windows.Forms.DataVisualization.Charting.LegendCellColumn();
            System.Windows.Forms.DataVisualization.Charting.LegendCellColumn legendCellColumn2 = new System.Windows.Forms.DataVisualization.Charting.LegendCellColumn();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint1 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(41762.333333333336D, 5D);
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint2 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(41762.334027777775D, 6D);
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint3 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(41762.33472222222D, 5D);
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.checkBox_ShowParams = new System.Windows.Forms.CheckBox();
            this.Chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.contextMenuStrip_Chart = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.сохранитьВФайлToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_TypePoints = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_TypeLineStep = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_TypeLine = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_TypeSpline = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.buttonClearChart = new System.Windows.Forms.Button();
            this.dataGridViewUseTrendsParams = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ColumnSeriesView = new System.Windows.Forms.DataGridViewButtonColumn();
            this.contextMenuStripL = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDeselectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonTimeWindow = new System.Windows.Forms.Button();
            this.tabControl4 = new System.Windows.Forms.TabControl();
            this.tabPage_DataVars = new System.Windows.Forms.TabPage();
            this.splitContainerButtons = new System.Windows.Forms.SplitContainer();
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownPeriod2 = new System.Windows.Forms.NumericUpDown();
            this.tabPage8 = new System.Windows.Forms.TabPage();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.Label_CursorY2 = new System.Windows.Forms.Label();
            this.Label_CursorY1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.Label_CursorX1 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.splitContainerTrends = new System.Windows.Forms.SplitContainer();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkBoxShowLegends = new System.Windows.Forms.CheckBox();
            this.checkBox_AutoShow = new System.Windows.Forms.CheckBox();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.saveFileDialog_Chart = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.Chart1)).BeginInit();
            this.contextMenuStrip_Chart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewUseTrendsParams)).BeginInit();
            this.contextMenuStripL.SuspendLayout();
            this.tabControl4.SuspendLayout();
            this.tabPage_DataVars.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerButtons)).BeginInit();
            this.splitContainerButtons.Panel1.SuspendLayout();
            this.splitContainerButtons.Panel2.SuspendLayout();
            this.splitContainerButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeriod2)).BeginInit();
            this.tabPage8.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTrends)).BeginInit();
            this.splitContainerTrends.Panel1.SuspendLayout();
            this.splitContainerTrends.Panel2.SuspendLayout();
            this.splitContainerTrends.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTip1
            // 
            this.toolTip1.BackColor = System.Drawing.Color.Turquoise;
            this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "Подсказка";
            // 
            // checkBox_ShowParams
            // 
            this.checkBox_ShowParams.Checked = true;
            this.checkBox_ShowParams.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_ShowParams.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.checkBox_ShowParams.FlatAppearance.BorderSize = 2;
            this.checkBox_ShowParams.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.checkBox_ShowParams.Location = new System.Drawing.Point(170, 1);
            this.checkBox_ShowParams.Margin = new System.Windows.Forms.Padding(4);
            this.checkBox_ShowParams.Name = "checkBox_ShowParams";
            this.checkBox_ShowParams.Size = new System.Drawing.Size(120, 35);
            this.checkBox_ShowParams.TabIndex = 2;
            this.checkBox_ShowParams.Text = "Параметры";
            this.toolTip1.SetToolTip(this.checkBox_ShowParams, "Скрыть/показать легенду");
            this.checkBox_ShowParams.UseVisualStyleBackColor = true;
            this.checkBox_ShowParams.CheckedChanged += new System.EventHandler(this.checkBox_ShowParams_CheckedChanged);
            // 
            // Chart1
            // 
            this.Chart1.BorderlineColor = System.Drawing.Color.Maroon;
            this.Chart1.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisX.LabelStyle.Format = "HH:mm:ss";
            chartArea1.AxisX.LabelStyle.Interval = 0D;
            chartArea1.AxisX.MajorGrid.Interval = 0D;
            chartArea1.AxisX.MajorGrid.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Seconds;
            chartArea1.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            chartArea1.AxisX.MajorTickMark.Interval = 0D;
            chartArea1.AxisX.MajorTickMark.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Seconds;
            chartArea1.AxisX.MajorTickMark.Size = 2F;
            chartArea1.AxisX.MajorTickMark.TickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle.AcrossAxis;
            chartArea1.AxisY2.MajorGrid.Enabled = false;
            chartArea1.CursorX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Seconds;
            chartArea1.CursorX.IsUserEnabled = true;
            chartArea1.CursorY.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Seconds;
            chartArea1.Name = "ChartArea1";
            this.Chart1.ChartAreas.Add(chartArea1);
            this.Chart1.ContextMenuStrip = this.contextMenuStrip_Chart;
            this.Chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            legendCellColumn1.ColumnType = System.Windows.Forms.DataVisualization.Charting.LegendCellColumnType.SeriesSymbol;
            legendCellColumn1.Name = "Column1";
            legendCellColumn2.Name = "Column2";
            legend1.CellColumns.Add(legendCellColumn1);
            legend1.CellColumns.Add(legendCellColumn2);
            legend1.Enabled = false;
            legend1.InterlacedRows = true;
            legend1.InterlacedRowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            legend1.Name = "Legend1";
            legend1.Title = "Легенда";
            this.Chart1.Legends.Add(legend1);
            this.Chart1.Location = new System.Drawing.Point(0, 0);
            this.Chart1.Name = "Chart1";
            series1.BackSecondaryColor = System.Drawing.Color.DarkGray;
            series1.BorderColor = System.Drawing.Color.Gold;
            series1.BorderWidth = 2;
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StepLine;
            series1.Color = System.Drawing.Color.ForestGreen;
            series1.CustomProperties = "EmptyPointValue=Zero";
            series1.Legend = "Legend1";
            series1.MarkerBorderColor = System.Drawing.Color.Red;
            series1.MarkerSize = 10;
            series1.Name = "Series1";
            series1.Points.Add(dataPoint1);
            series1.Points.Add(dataPoint2);
            series1.Points.Add(dataPoint3);
            series1.ShadowColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            series1.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Time;
            series1.YValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Single;
            this.Chart1.Series.Add(series1);
            this.Chart1.Size = new System.Drawing.Size(638, 434);
            this.Chart1.TabIndex = 0;
            this.Chart1.Text = "chart1";
            this.toolTip1.SetToolTip(this.Chart1, "Графики данных");
            this.Chart1.CursorPositionChanging += new System.EventHandler<System.Windows.Forms.DataVisualization.Charting.CursorEventArgs>(this.chart1_CursorPositionChanged);
            this.Chart1.CursorPositionChanged += new System.EventHandler<System.Windows.Forms.DataVisualization.Charting.CursorEventArgs>(this.chart1_CursorPositionChanging);
            this.Chart1.MouseEnter += new System.EventHandler(this.chart1_MouseEnter);
            this.Chart1.MouseLeave += new System.EventHandler(this.chart1_MouseLeave);
            // 
            // contextMenuStrip_Chart
            // 
            this.contextMenuStrip_Chart.Font = new System.Drawing.Font("Segoe UI", 16F);
            this.contextMenuStrip_Chart.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.сохранитьВФайлToolStripMenuItem,
            this.toolStripMenuItem2,
            this.toolStripMenuItem1});
            this.contextMenuStrip_Chart.Name = "contextMenuStrip_Chart";
            this.contextMenuStrip_Chart.Size = new System.Drawing.Size(269, 106);
            this.contextMenuStrip_Chart.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Chart_Opening);
            // 
            // сохранитьВФайлToolStripMenuItem
            // 
            this.сохранитьВФайлToolStripMenuItem.Name = "сохранитьВФайлToolStripMenuItem";
            this.сохранитьВФайлToolStripMenuItem.Size = new System.Drawing.Size(268, 34);
            this.сохранитьВФайлToolStripMenuItem.Text = "Сохранить в файл";
            this.сохранитьВФайлToolStripMenuItem.Click += new System.EventHandler(this.сохранитьВФайлToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItem_TypePoints,
            this.ToolStripMenuItem_TypeLineStep,
            this.ToolStripMenuItem_TypeLine,
            this.ToolStripMenuItem_TypeSpline});
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(268, 34);
            this.toolStripMenuItem2.Text = "Тип линий";
            // 
            // ToolStripMenuItem_TypePoints
            // 
            this.ToolStripMenuItem_TypePoints.Name = "ToolStripMenuItem_TypePoints";
            this.ToolStripMenuItem_TypePoints.Size = new System.Drawing.Size(219, 34);
            this.ToolStripMenuItem_TypePoints.Tag = "Point";
            this.ToolStripMenuItem_TypePoints.Text = "Точки";
            this.ToolStripMenuItem_TypePoints.Click += new System.EventHandler(this.ToolStripMenuItem_TypeXXXXXX_Click);
            // 
            // ToolStripMenuItem_TypeLineStep
            // 
            this.ToolStripMenuItem_TypeLineStep.Name = "ToolStripMenuItem_TypeLineStep";
            this.ToolStripMenuItem_TypeLineStep.Size = new System.Drawing.Size(219, 34);
            this.ToolStripMenuItem_TypeLineStep.Tag = "StepLine";
            this.ToolStripMenuItem_TypeLineStep.Text = "Ступенчатый";
            this.ToolStripMenuItem_TypeLineStep.Click += new System.EventHandler(this.ToolStripMenuItem_TypeXXXXXX_Click);
            // 
            // ToolStripMenuItem_TypeLine
            // 
            this.ToolStripMenuItem_TypeLine.Name = "ToolStripMenuItem_TypeLine";
            this.ToolStripMenuItem_TypeLine.Size = new System.Drawing.Size(219, 34);
            this.ToolStripMenuItem_TypeLine.Tag = "Line";
            this.ToolStripMenuItem_TypeLine.Text = "Линейный";
            this.ToolStripMenuItem_TypeLine.Click += new System.EventHandler(this.ToolStripMenuItem_TypeXXXXXX_Click);
            // 
            // ToolStripMenuItem_TypeSpline
            // 
            this.ToolStripMenuItem_TypeSpline.Name = "ToolStripMenuItem_TypeSpline";
            this.ToolStripMenuItem_TypeSpline.Size = new System.Drawing.Size(219, 34);
            this.ToolStripMenuItem_TypeSpline.Tag = "Spline";
            this.ToolStripMenuItem_TypeSpline.Text = "Сплайн";
            this.ToolStripMenuItem_TypeSpline.Click += new System.EventHandler(this.ToolStripMenuItem_TypeXXXXXX_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(268, 34);
            this.toolStripMenuItem1.Text = "Стиль линий";
            // 
            // radioButton1
            // 
            this.radioButton1.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton1.AutoSize = true;
            this.radioButton1.Image = global::GALDELIX.Forms.Properties.Resources.stop1normalblue_64;
            this.radioButton1.Location = new System.Drawing.Point(111, 7);
            this.radioButton1.Margin = new System.Windows.Forms.Padding(4);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(70, 70);
            this.radioButton1.TabIndex = 5;
            this.radioButton1.TabStop = true;
            this.toolTip1.SetToolTip(this.radioButton1, "Остановить опрос");
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton2.AutoSize = true;
            this.radioButton2.Image = global::GALDELIX.Forms.Properties.Resources.play1hot_64;
            this.radioButton2.Location = new System.Drawing.Point(10, 7);
            this.radioButton2.Margin = new System.Windows.Forms.Padding(4);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(70, 70);
            this.radioButton2.TabIndex = 5;
            this.radioButton2.TabStop = true;
            this.toolTip1.SetToolTip(this.radioButton2, "Начать опрос");
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // buttonClearChart
            // 
            this.buttonClearChart.AutoSize = true;
            this.buttonClearChart.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonClearChart.Image = global::GALDELIX.Forms.Properties.Resources.Eraser_icon_64;
            this.buttonClearChart.Location = new System.Drawing.Point(207, 7);
            this.buttonClearChart.Margin = new System.Windows.Forms.Padding(4);
            this.buttonClearChart.Name = "buttonClearChart";
            this.buttonClearChart.Size = new System.Drawing.Size(70, 70);
            this.buttonClearChart.TabIndex = 4;
            this.toolTip1.SetToolTip(this.buttonClearChart, "Очистить");
            this.buttonClearChart.UseVisualStyleBackColor = true;
            this.buttonClearChart.Click += new System.EventHandler(this.buttonClearChart_Click);
            // 
            // dataGridViewUseTrendsParams
            // 
            this.dataGridViewUseTrendsParams.AllowUserToAddRows = false;
            this.dataGridViewUseTrendsParams.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewUseTrendsParams.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewUseTrendsParams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewUseTrendsParams.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewCheckBoxColumn1,
            this.ColumnSeriesView});
            this.dataGridViewUseTrendsParams.ContextMenuStrip = this.contextMenuStripL;
            this.dataGridViewUseTrendsParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewUseTrendsParams.Location = new System.Drawing.Point(0, 0);
            this.dataGridViewUseTrendsParams.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridViewUseTrendsParams.MultiSelect = false;
            this.dataGridViewUseTrendsParams.Name = "dataGridViewUseTrendsParams";
            this.dataGridViewUseTrendsParams.RowHeadersVisible = false;
            this.dataGridViewUseTrendsParams.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridViewUseTrendsParams.RowTemplate.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewUseTrendsParams.RowTemplate.Height = 40;
            this.dataGridViewUseTrendsParams.Size = new System.Drawing.Size(286, 261);
            this.dataGridViewUseTrendsParams.TabIndex = 0;
            this.toolTip1.SetToolTip(this.dataGridViewUseTrendsParams, "Выбор параметров");
            this.dataGridViewUseTrendsParams.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewUseTrendsParams_CellContentClick);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn1.HeaderText = "Параметр";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewCheckBoxColumn1
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.NullValue = false;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewCheckBoxColumn1.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewCheckBoxColumn1.HeaderText = "ВКЛ";
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            this.dataGridViewCheckBoxColumn1.Width = 60;
            // 
            // ColumnSeriesView
            // 
            this.ColumnSeriesView.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ColumnSeriesView.HeaderText = "Вид";
            this.ColumnSeriesView.Name = "ColumnSeriesView";
            this.ColumnSeriesView.Text = "Настр.";
            this.ColumnSeriesView.UseColumnTextForButtonValue = true;
            this.ColumnSeriesView.Width = 80;
            // 
            // contextMenuStripL
            // 
            this.contextMenuStripL.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSelectAll,
            this.toolStripMenuItemDeselectAll});
            this.contextMenuStripL.Name = "contextMenuStripL";
            this.contextMenuStripL.Size = new System.Drawing.Size(146, 48);
            // 
            // toolStripMenuItemSelectAll
            // 
            this.toolStripMenuItemSelectAll.Name = "toolStripMenuItemSelectAll";
            this.toolStripMenuItemSelectAll.Size = new System.Drawing.Size(145, 22);
            this.toolStripMenuItemSelectAll.Text = "Выбрать все";
            this.toolStripMenuItemSelectAll.Click += new System.EventHandler(this.toolStripMenuItemSelectOrDeselectAll_Click);
            // 
            // toolStripMenuItemDeselectAll
            // 
            this.toolStripMenuItemDeselectAll.Name = "toolStripMenuItemDeselectAll";
            this.toolStripMenuItemDeselectAll.Size = new System.Drawing.Size(145, 22);
            this.toolStripMenuItemDeselectAll.Text = "Снять выбор";
            this.toolStripMenuItemDeselectAll.Click += new System.EventHandler(this.toolStripMenuItemSelectOrDeselectAll_Click);
            // 
            // buttonTimeWindow
            // 
            this.buttonTimeWindow.Location = new System.Drawing.Point(306, 1);
            this.buttonTimeWindow.Name = "buttonTimeWindow";
            this.buttonTimeWindow.Size = new System.Drawing.Size(199, 35);
            this.buttonTimeWindow.TabIndex = 5;
            this.buttonTimeWindow.Text = "Окно времени";
            this.toolTip1.SetToolTip(this.buttonTimeWindow, "Размер окна времени: ЧЧ:ММ");
            this.buttonTimeWindow.UseVisualStyleBackColor = true;
            this.buttonTimeWindow.Click += new System.EventHandler(this.button1_Click);
            // 
            // tabControl4
            // 
            this.tabControl4.Controls.Add(this.tabPage_DataVars);
            this.tabControl4.Controls.Add(this.tabPage8);
            this.tabControl4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tabControl4.ItemSize = new System.Drawing.Size(87, 40);
            this.tabControl4.Location = new System.Drawing.Point(0, 0);
            this.tabControl4.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl4.Name = "tabControl4";
            this.tabControl4.SelectedIndex = 0;
            this.tabControl4.Size = new System.Drawing.Size(302, 434);
            this.tabControl4.TabIndex = 0;
            // 
            // tabPage_DataVars
            // 
            this.tabPage_DataVars.Controls.Add(this.splitContainerButtons);
            this.tabPage_DataVars.Location = new System.Drawing.Point(4, 44);
            this.tabPage_DataVars.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage_DataVars.Name = "tabPage_DataVars";
            this.tabPage_DataVars.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage_DataVars.Size = new System.Drawing.Size(294, 386);
            this.tabPage_DataVars.TabIndex = 0;
            this.tabPage_DataVars.Text = "Переменные";
            this.tabPage_DataVars.UseVisualStyleBackColor = true;
            // 
            // splitContainerButtons
            // 
            this.splitContainerButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerButtons.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerButtons.IsSplitterFixed = true;
            this.splitContainerButtons.Location = new System.Drawing.Point(4, 4);
            this.splitContainerButtons.Name = "splitContainerButtons";
            this.splitContainerButtons.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerButtons.Panel1
            // 
            this.splitContainerButtons.Panel1.Controls.Add(this.dataGridViewUseTrendsParams);
            // 
            // splitContainerButtons.Panel2
            // 
            this.splitContainerButtons.Panel2.Controls.Add(this.radioButton2);
            this.splitContainerButtons.Panel2.Controls.Add(this.label1);
            this.splitContainerButtons.Panel2.Controls.Add(this.radioButton1);
            this.splitContainerButtons.Panel2.Controls.Add(this.buttonClearChart);
            this.splitContainerButtons.Panel2.Controls.Add(this.numericUpDownPeriod2);
            this.splitContainerButtons.Size = new System.Drawing.Size(286, 378);
            this.splitContainerButtons.SplitterDistance = 261;
            this.splitContainerButtons.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 88);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(171, 17);
            this.label1.TabIndex = 7;
            this.label1.Text = "Период обновления, сек";
            // 
            // numericUpDownPeriod2
            // 
            this.numericUpDownPeriod2.DecimalPlaces = 2;
            this.numericUpDownPeriod2.Increment = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numericUpDownPeriod2.Location = new System.Drawing.Point(217, 86);
            this.numericUpDownPeriod2.Margin = new System.Windows.Forms.Padding(4);
            this.numericUpDownPeriod2.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownPeriod2.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.numericUpDownPeriod2.Name = "numericUpDownPeriod2";
            this.numericUpDownPeriod2.Size = new System.Drawing.Size(60, 23);
            this.numericUpDownPeriod2.TabIndex = 8;
            this.numericUpDownPeriod2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDownPeriod2.Value = new decimal(new int[] {
            100,
            0,
            0,
            131072});
            this.numericUpDownPeriod2.ValueChanged += new System.EventHandler(this.numericUpDownPeriod_ValueChanged);
            // 
            // tabPage8
            // 
            this.tabPage8.Controls.Add(this.label9);
            this.tabPage8.Controls.Add(this.label10);
            this.tabPage8.Controls.Add(this.label11);
            this.tabPage8.Controls.Add(this.label12);
            this.tabPage8.Controls.Add(this.Label_CursorY2);
            this.tabPage8.Controls.Add(this.Label_CursorY1);
            this.tabPage8.Controls.Add(this.label3);
            this.tabPage8.Controls.Add(this.Label_CursorX1);
            this.tabPage8.Controls.Add(this.label15);
            this.tabPage8.Controls.Add(this.label16);
            this.tabPage8.Location = new System.Drawing.Point(4, 44);
            this.tabPage8.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage8.Name = "tabPage8";
            this.tabPage8.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage8.Size = new System.Drawing.Size(294, 386);
            this.tabPage8.TabIndex = 1;
            this.tabPage8.Text = "Курсоры";
            this.tabPage8.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(8, 244);
            this.label9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(46, 17);
            this.label9.TabIndex = 5;
            this.label9.Text = "label9";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(8, 215);
            this.label10.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(46, 17);
            this.label10.TabIndex = 4;
            this.label10.Text = "label4";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(8, 186);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(54, 17);
            this.label11.TabIndex = 4;
            this.label11.Text = "label11";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(8, 157);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(54, 17);
            this.label12.TabIndex = 3;
            this.label12.Text = "label12";
            // 
            // Label_CursorY2
            // 
            this.Label_CursorY2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Label_CursorY2.Location = new System.Drawing.Point(84, 105);
            this.Label_CursorY2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label_CursorY2.Name = "Label_CursorY2";
            this.Label_CursorY2.Size = new System.Drawing.Size(200, 36);
            this.Label_CursorY2.TabIndex = 1;
            this.Label_CursorY2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Label_CursorY1
            // 
            this.Label_CursorY1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Label_CursorY1.Location = new System.Drawing.Point(84, 58);
            this.Label_CursorY1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label_CursorY1.Name = "Label_CursorY1";
            this.Label_CursorY1.Size = new System.Drawing.Size(200, 36);
            this.Label_CursorY1.TabIndex = 1;
            this.Label_CursorY1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 115);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(46, 17);
            this.label3.TabIndex = 0;
            this.label3.Text = "К1.Y2";
            // 
            // Label_CursorX1
            // 
            this.Label_CursorX1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Label_CursorX1.Location = new System.Drawing.Point(84, 10);
            this.Label_CursorX1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Label_CursorX1.Name = "Label_CursorX1";
            this.Label_CursorX1.Size = new System.Drawing.Size(200, 32);
            this.Label_CursorX1.TabIndex = 1;
            this.Label_CursorX1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(8, 68);
            this.label15.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(46, 17);
            this.label15.TabIndex = 0;
            this.label15.Text = "К1.Y1";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(8, 18);
            this.label16.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(38, 17);
            this.label16.TabIndex = 0;
            this.label16.Text = "К1.Х";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.splitContainerTrends, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.hScrollBar1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(950, 514);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // splitContainerTrends
            // 
            this.splitContainerTrends.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerTrends.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainerTrends.Location = new System.Drawing.Point(3, 3);
            this.splitContainerTrends.Name = "splitContainerTrends";
            // 
            // splitContainerTrends.Panel1
            // 
            this.splitContainerTrends.Panel1.Controls.Add(this.tabControl4);
            // 
            // splitContainerTrends.Panel2
            // 
            this.splitContainerTrends.Panel2.Controls.Add(this.Chart1);
            this.splitContainerTrends.Size = new System.Drawing.Size(944, 434);
            this.splitContainerTrends.SplitterDistance = 302;
            this.splitContainerTrends.TabIndex = 6;
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hScrollBar1.Enabled = false;
            this.hScrollBar1.Location = new System.Drawing.Point(0, 484);
            this.hScrollBar1.Maximum = 1000;
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(950, 30);
            this.hScrollBar1.TabIndex = 3;
            this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.buttonTimeWindow);
            this.panel1.Controls.Add(this.checkBoxShowLegends);
            this.panel1.Controls.Add(this.checkBox_AutoShow);
            this.panel1.Controls.Add(this.checkBox_ShowParams);
            this.panel1.Controls.Add(this.dateTimePicker1);
            this.panel1.Location = new System.Drawing.Point(3, 443);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(944, 38);
            this.panel1.TabIndex = 1;
            // 
            // checkBoxShowLegends
            // 
            this.checkBoxShowLegends.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.checkBoxShowLegends.FlatAppearance.BorderSize = 2;
            this.checkBoxShowLegends.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.checkBoxShowLegends.Location = new System.Drawing.Point(611, 2);
            this.checkBoxShowLegends.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxShowLegends.Name = "checkBoxShowLegends";
            this.checkBoxShowLegends.Size = new System.Drawing.Size(110, 35);
            this.checkBoxShowLegends.TabIndex = 2;
            this.checkBoxShowLegends.Text = "Легенда";
            this.checkBoxShowLegends.UseVisualStyleBackColor = true;
            this.checkBoxShowLegends.CheckedChanged += new System.EventHandler(this.checkBoxShowLegends_CheckedChanged);
            // 
            // checkBox_AutoShow
            // 
            this.checkBox_AutoShow.AutoSize = true;
            this.checkBox_AutoShow.Checked = true;
            this.checkBox_AutoShow.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_AutoShow.Enabled = false;
            this.checkBox_AutoShow.Location = new System.Drawing.Point(531, 9);
            this.checkBox_AutoShow.Name = "checkBox_AutoShow";
            this.checkBox_AutoShow.Size = new System.Drawing.Size(58, 21);
            this.checkBox_AutoShow.TabIndex = 4;
            this.checkBox_AutoShow.Text = "Авто";
            this.checkBox_AutoShow.UseVisualStyleBackColor = true;
            this.checkBox_AutoShow.CheckedChanged += new System.EventHandler(this.checkBox_AutoShow_CheckedChanged);
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dateTimePicker1.Enabled = false;
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new System.Drawing.Point(3, 7);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(150, 23);
            this.dateTimePicker1.TabIndex = 2;
            this.dateTimePicker1.Value = new System.DateTime(2015, 1, 19, 18, 13, 0, 0);
            this.dateTimePicker1.Visible = false;
            this.dateTimePicker1.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged);
            // 
            // saveFileDialog_Chart
            // 
            this.saveFileDialog_Chart.Filter = "Текст в кодировке UTF16 |*.u16txt|Текст в кодировке ANSI |*.txt|График (PNG)|*.png" +
    "";
            this.saveFileDialog_Chart.FilterIndex = 2;
            this.saveFileDialog_Chart.SupportMultiDottedExtensions = true;
            // 
            // UserControl_Trends_New
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UserControl_Trends_New";
            this.Size = new System.Drawing.Size(950, 514);
            this.Load += new System.EventHandler(this.UserControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Chart1)).EndInit();
            this.contextMenuStrip_Chart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewUseTrendsParams)).EndInit();
            this.contextMenuStripL.ResumeLayout(false);
            this.tabControl4.ResumeLayout(false);
            this.tabPage_DataVars.ResumeLayout(false);
            this.splitContainerButtons.Panel1.ResumeLayout(false);
            this.splitContainerButtons.Panel2.ResumeLayout(false);
            this.splitContainerButtons.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerButtons)).EndInit();
            this.splitContainerButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeriod2)).EndInit();
            this.tabPage8.ResumeLayout(false);
            this.tabPage8.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.splitContainerTrends.Panel1.ResumeLayout(false);
            this.splitContainerTrends.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerTrends)).EndInit();
            this.splitContainerTrends.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TabControl tabControl4;
        private System.Windows.Forms.TabPage tabPage_DataVars;
        private System.Windows.Forms.DataGridView dataGridViewUseTrendsParams;
        private System.Windows.Forms.TabPage tabPage8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label Label_CursorY1;
        private System.Windows.Forms.Label Label_CursorX1;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.Windows.Forms.CheckBox checkBox_AutoShow;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewButtonColumn ColumnSeriesView;
        private System.Windows.Forms.Label Label_CursorY2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.SplitContainer splitContainerTrends;
        private System.Windows.Forms.SplitContainer splitContainerButtons;
        private System.Windows.Forms.Button buttonTimeWindow;
    }
}
