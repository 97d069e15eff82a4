/*
 * Runs one counter check on the bench. Handlers build a CounterCheckResultData from the setup
 * fields, collect one point per Start/Stop/Accept cycle, then save and print the protocol.
 * Reference readings come from one device polled by a UniversalMasterDevice scheduler started on
 * Load. Its completion callbacks arrive on the scheduler thread and are posted to the form thread
 * with BeginInvoke. There they update the confirmed range and, while m_Accumulating is set, feed
 * the current point's accumulator. A one-second timer refreshes the accumulated reference volume,
 * and closing stops the scheduler and waits up to about ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices;
using SPU_33.CommonTypes;
using SPUDBModule.CheckingForm;

namespace SPUDBModule
{
    /// <summary>
    /// Проведение проверки счётчика (УУРГ) на СПУ: тип счётчика, режим проверки и его данные,
    /// заводской номер и начальные показания; по каждой точке - смена диапазона эталона,
    /// накопление эталонного объёма по текущим значениям ГФГ-А, пока работает счётчик,
    /// показания и температура счётчика в конце точки, погрешность точки. Затем заключение,
    /// протокол с хэшем в базу и печать протокола.
    /// </summary>
    public class FormCheckingDevice : Form
    {
        /// <summary> Точек текущих значений, с которых оценивается стабильность расхода </summary>
        private const int C_MinPointForStableFlowAnalyz = 10;

        internal SPUDeviceInfo m_spuInfoRef = null;
        internal IList<object> m_spuComponents = null;

        private readonly SPUDBModule m_SPUDBModule;
        private readonly SPUNonMTSettings m_NonMTSettings;
        private readonly bool m_MasterMode;

        /// <summary>
        /// Set when the form closes; volatile because the scheduler thread reads it before posting
        /// callbacks to a form that is being torn down.
        /// </summary>
        private volatile bool mv_InvokeDisabled = false;
        private UniversalMasterDevice m_IOSheduler = new UniversalMasterDevice();
        private Device_GFGA_443_SPU3 m_Device_GFG_A_SPU3 = null;
        /// <summary>
        /// Latest reference readings, refreshed in place on each successful current-values read.
        /// buttonStart_Click treats DataTick_MS &lt;= 0 as no reading yet.
        /// </summary>
        private GFG_A_SPU3_CurValues gfg_cv = new GFG_A_SPU3_CurValues();
        private TransactionDoneEventDLG m_TransactionDoneEventDLG_Invoke = null;

        private IList<SingleDiapasonInfo> m_diapsInfo = null;
        /// <summary>
        /// Range that the reference device last confirmed switching to; null before the first
        /// switch or after a failed one, and Start refuses to run without it.
        /// </summary>
        private SingleDiapasonInfo m_CurDiapInfo = null;
        /// <summary>
        /// Flow statistics for the current point, reset on each Start and passed by ref to the
        /// accumulator, which updates them.
        /// </summary>
        private StatInfoF_1 m_StatInfoWorkFlow = new StatInfoF_1();

        /// <summary> Проверка, которая идёт (null - не начата) </summary>
        private CounterCheckResultData m_CheckData = null;
        /// <summary> Точка, по которой идёт (или закончено) накопление; null - нет </summary>
        private CheckedPointData m_CurPoint = null;
        /// <summary>
        /// True between Start and Stop; only then do reference readings go into m_CurPoint.
        /// </summary>
        private bool m_Accumulating = false;
        /// <summary>
        /// True once the protocol for m_CheckData is stored; closing asks for confirmation while a
        /// started check is unsaved.
        /// </summary>
        private bool m_Saved = false;

        #region Элементы формы
        private ComboBox comboBoxCounterType = new ComboBox();
        private TextBox textBoxTypeName = new TextBox();
        private TextBox textBoxTypeQmin = new TextBox();
        private TextBox textBoxTypeQmax = new TextBox();
        private TextBox textBoxTypeErrors = new TextBox();
        private Button buttonSaveType = new Button();
        private RadioButton radioButtonMode2 = new RadioButton();
        private RadioButton radioButtonMode3 = new RadioButton();
        private RadioButton radioButtonMode4 = new RadioButton();
        private TextBox textBoxTdest = new TextBox();
        private TextBox textBoxPizb3 = new TextBox();
        private TextBox textBoxPbar3 = new TextBox();
        private TextBox textBoxZk3 = new TextBox();
        private ComboBox comboBoxZkMethod = new ComboBox();
        private TextBox textBoxZk4 = new TextBox();
        private TextBox textBoxPbar4 = new TextBox();
        private TextBox textBoxN2 = new TextBox();
        private TextBox textBoxCO2 = new TextBox();
        private TextBox textBoxDencity = new TextBox();
        private TextBox textBoxSerNumber = new TextBox();
        private TextBox textBoxFirstValue = new TextBox();
        private TextBox textBoxAbonent = new TextBox();
        private TextBox textBoxAbonentProvider = new TextBox();
        private ComboBox comboBoxOperator = new ComboBox();
        private ComboBox comboBoxDiap = new ComboBox();
        private Button buttonSwitchDiap = new Button();
        private Label labelCurDiap = new Label();
        private Label labelCurValues = new Label();
        private Button buttonStart = new Button();
        private Button buttonStop = new Button();
        private Label labelVet = new Label();
        private TextBox textBoxLastValue = new TextBox();
        private TextBox textBoxCounterT1 = new TextBox();
        private TextBox textBoxCounterT2 = new TextBox();
        private Button buttonAcceptPoint = new Button();
        private DataGridView dataGridViewPoints = new DataGridView();
        private Label labelResult = new Label();
        private Button buttonFinish = new Button();
        private Button buttonPrint = new Button();
        private Button buttonNewCheck = new Button();
        private Button buttonExit = new Button();
        private StatusStrip statusStrip1 = new StatusStrip();
        private ToolStripStatusLabel toolStripStatusLabel1 = new ToolStripStatusLabel();
        private Timer timer1 = new Timer();
        #endregion

        public FormCheckingDevice(SPUDBModule _SPUDBModule, SPUNonMTSettings _SPUNonMTSettings, bool masterMode)
        {
            m_SPUDBModule = _SPUDBModule;
            m_NonMTSettings = _SPUNonMTSettings;
            m_MasterMode = masterMode;
            InitializeComponent();
        }

        private static Label NewLabel(string text)
        {
            return new Label { Text = text, AutoSize = true };
        }

        /// <summary> Группа строк "подпись - поле" (null вместо подписи - поле во всю ширину) </summary>
        private static GroupBox NewGroup(string text, int width, params Control[] labelAndControls)
        {
            GroupBox g = new GroupBox { Text = text, Width = width };
            int y = 20;
            // Controls come in pairs of label and control; an odd trailing control is ignored.
            // With a label, the control sits in a 120-pixel column at the right. Without one, it
            // starts at the left edge and, unless it is a button, spans the group width minus
            // margins.
            for (int i = 0; i + 1 < labelAndControls.Length; i += 2)
            {
                Control label = labelAndControls[i], c = labelAndControls[i + 1];
                if (label != null)
                {
                    label.Location = new Point(8, y + 3);
                    g.Controls.Add(label);
                    c.Location = new Point(width - 128, y);
                    c.Width = 120;
                }
                else
                {
                    c.Location = new Point(8, y);
                    if (!(c is Button))
                        c.Width = width - 16;
                }
                g.Controls.Add(c);
                // Rows advance at least 27 pixels, more for taller controls; for example, the
                // 34-pixel current-values label takes a 38-pixel row.
                y += Math.Max(27, c.Height + 4);
            }
            g.Height = y + 6;
            return g;
        }

        /// <summary>
        /// Builds the layout in code: four groups in a top flow panel, the action buttons and
        /// verdict label in a bottom panel, and the points grid in the remaining space. The grid is
        /// added first, so the docked panels and status strip claim their edges before it fills the
        /// rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "Проверка счётчика";
            this.ClientSize = new Size(1200, 800);
            this.Font = new Font(FontFamily.GenericSansSerif, 9f);

            comboBoxCounterType.DropDownStyle = ComboBoxStyle.DropDownList;
            textBoxTypeErrors.Text = "";
            buttonSaveType.Text = "Сохранить тип";
            buttonSaveType.Click += buttonSaveType_Click;
            radioButtonMode2.Text = "Режим 2";
            radioButtonMode3.Text = "Режим 3";
            radioButtonMode4.Text = "Режим 4";
            radioButtonMode2.Checked = true;
            comboBoxZkMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxZkMethod.Items.AddRange(new object[] { "Ксж постоянный", "GERG-91 mod", "NX-19 mod" });
            comboBoxZkMethod.SelectedIndex = 0;
            comboBoxOperator.DropDownStyle = ComboBoxStyle.DropDown;
            comboBoxDiap.DropDownStyle = ComboBoxStyle.DropDownList;
            buttonSwitchDiap.Text = "Переключить";
            buttonSwitchDiap.Click += buttonSwitchDiap_Click;
            labelCurDiap.Text = "Диапазон: ?";
            labelCurDiap.AutoSize = true;
            labelCurValues.AutoSize = true;
            labelCurValues.Text = "Нет данных эталона";
            buttonStart.Text = "Пуск";
            buttonStart.Click += buttonStart_Click;
            buttonStop.Text = "Стоп";
            buttonStop.Enabled = false;
            buttonStop.Click += buttonStop_Click;
            labelVet.AutoSize = true;
            labelVet.Text = "Vэт = ";
            buttonAcceptPoint.Text = "Принять точку";
            buttonAcceptPoint.Enabled = false;
            buttonAcceptPoint.Click += buttonAcceptPoint_Click;
            buttonFinish.Text = "Завершить проверку";
            buttonFinish.Enabled = false;
            buttonFinish.Click += buttonFinish_Click;
            buttonPrint.Text = "Печать протокола";
            buttonPrint.Enabled = false;
            buttonPrint.Click += buttonPrint_Click;
            buttonNewCheck.Text = "Новая проверка";
            buttonNewCheck.Click += buttonNewCheck_Click;
            buttonExit.Text = "Выход";
            buttonExit.Click += (s, e) => this.Close();
            labelResult.AutoSize = true;
            labelResult.Font = new Font(this.Font, FontStyle.Bold);

            dataGridViewPoints.Dock = DockStyle.Fill;
            dataGridViewPoints.ReadOnly = true;
            dataGridViewPoints.AllowUserToAddRows = false;
            dataGridViewPoints.AllowUserToDeleteRows = false;
            dataGridViewPoints.RowHeadersVisible = false;
            dataGridViewPoints.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            foreach (string h in new[] { "№", "Диапазон", "Vсч нач., м³", "Vсч кон., м³", "Vсч, м³", "Vэт, м³", "Tсч, °C", "Qр, м³/ч", "δ, %", "Допуск, %", "Годен" })
                dataGridViewPoints.Columns.Add("c" + dataGridViewPoints.Columns.Count, h);

            foreach (Button b in new[] { buttonSaveType, buttonSwitchDiap, buttonStart, buttonStop, buttonAcceptPoint, buttonFinish, buttonPrint, buttonNewCheck, buttonExit })
                b.AutoSize = true;

            GroupBox gType = NewGroup("Тип счётчика", 250, NewLabel("Тип"), comboBoxCounterType, NewLabel("Новый тип"), textBoxTypeName,
                NewLabel("Qmin, м³/ч"), textBoxTypeQmin, NewLabel("Qmax, м³/ч"), textBoxTypeQmax,
                NewLabel("Q:δ% ; ..."), textBoxTypeErrors, null, buttonSaveType);
            GroupBox gMode = NewGroup("Режим проверки", 270, null, radioButtonMode2, NewLabel("Tприв., °C"), textBoxTdest,
                null, radioButtonMode3, NewLabel("Pизб, кПа"), textBoxPizb3, NewLabel("Pбар, кПа"), textBoxPbar3, NewLabel("Ксж / Ккор"), textBoxZk3,
                null, radioButtonMode4, NewLabel("Расчёт Ксж"), comboBoxZkMethod, NewLabel("Ксж"), textBoxZk4, NewLabel("Pбар, кПа"), textBoxPbar4,
                NewLabel("N2, %"), textBoxN2, NewLabel("CO2, %"), textBoxCO2, NewLabel("Плотность, кг/м³"), textBoxDencity);
            GroupBox gCounter = NewGroup("Счётчик", 250, NewLabel("Заводской №"), textBoxSerNumber, NewLabel("Vсч начальные, м³"), textBoxFirstValue,
                NewLabel("Абонент"), textBoxAbonent, NewLabel("Пред. абонента"), textBoxAbonentProvider, NewLabel("Оператор"), comboBoxOperator);
            labelCurValues.AutoSize = false;
            labelCurValues.Height = 34;
            labelCurValues.Width = 314;
            GroupBox gPoint = NewGroup("Точка", 330, NewLabel("Диапазон"), comboBoxDiap, null, buttonSwitchDiap, null, labelCurDiap,
                null, labelCurValues, null, buttonStart, null, buttonStop, null, labelVet,
                NewLabel("Vсч в конце, м³"), textBoxLastValue, NewLabel("Tсч нач., °C"), textBoxCounterT1,
                NewLabel("Tсч кон., °C"), textBoxCounterT2, null, buttonAcceptPoint);

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.Add(gType);
            top.Controls.Add(gMode);
            top.Controls.Add(gCounter);
            top.Controls.Add(gPoint);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { buttonFinish, buttonPrint, buttonNewCheck, buttonExit, labelResult });

            statusStrip1.Items.Add(toolStripStatusLabel1);
            this.Controls.Add(dataGridViewPoints);
            this.Controls.Add(bottom);
            this.Controls.Add(top);
            this.Controls.Add(statusStrip1);

            timer1.Interval = 1000;
            timer1.Tick += timer1_Tick;
            this.Load += FormCheckingDevice_Load;
            this.FormClosing += FormCheckingDevice_FormClosing;
        }

        #region Обработчики событий формы

        private void FormCheckingDevice_Load(object sender, EventArgs e)
        {
            this.BackColor = SPU_33.Consts_Forms.BackColor_MainControl;

            // The handler is attached before the scheduler starts, so completions of the first
            // exchanges already reach the form.
            m_TransactionDoneEventDLG_Invoke = new TransactionDoneEventDLG(m_MasterDev_TransactionDone_THR2_Invoke);
            m_IOSheduler.TransactionDone_THR2 += m_TransactionDoneEventDLG_Invoke;
            m_Device_GFG_A_SPU3 = new Device_GFGA_443_SPU3();
            m_Device_GFG_A_SPU3.UnitID = m_NonMTSettings.GFGAmod_Address;
            m_IOSheduler.AddSlaveDevice(m_Device_GFG_A_SPU3);
            // Opens the configured port at 9600 baud, no parity, two stop bits.
            m_IOSheduler.StartSheduler(string.Format("{0};9600;N;2", m_NonMTSettings.GFGAmod_Port));

            if (m_spuInfoRef != null)
            {
                int dummy;
                // The range list and the combo box share indexes, which buttonSwitchDiap_Click
                // relies on to pick the range.
                m_diapsInfo = m_spuInfoRef.GetDiapasons(out dummy);
                foreach (SingleDiapasonInfo d in m_diapsInfo)
                    comboBoxDiap.Items.Add(string.Format("{0:N3}-{1:N3} м³/ч", d.DiapBegin, d.DiapEnd));
                if (comboBoxDiap.Items.Count > 0)
                    comboBoxDiap.SelectedIndex = 0;
            }
            // A database failure only shows in the status bar; the form stays open with empty type
            // and operator lists.
            try
            {
                LoadCounterTypesAndOperators();
                toolStripStatusLabel1.Text = "Выберите тип счётчика и режим, введите номер и показания счётчика, диапазон эталона; затем \"Пуск\"";
            }
            catch (Exception ex)
            {
                toolStripStatusLabel1.Text = "База данных недоступна: " + ex.Message;
            }
            timer1.Start();
        }

        private void LoadCounterTypesAndOperators()
        {
            // Only enabled operators are listed; the operator box accepts free text, and an
            // unknown login typed there is created when the protocol is saved.
            comboBoxCounterType.Items.Clear();
            foreach (CounterTypeInfo ct in m_SPUDBModule.GetCounterTypes())
                comboBoxCounterType.Items.Add(ct);
            if (comboBoxCounterType.Items.Count > 0)
                comboBoxCounterType.SelectedIndex = 0;
            comboBoxOperator.Items.Clear();
            foreach (SPUOperatorInfo op in m_SPUDBModule.GetOperators())
                if (op.Enabled)
                    comboBoxOperator.Items.Add(op.OperatorLogin);
            if (comboBoxOperator.Items.Count > 0)
                comboBoxOperator.SelectedIndex = 0;
        }

        private void FormCheckingDevice_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user asks for confirmation; other close reasons skip the prompt.
            if (e.CloseReason == CloseReason.UserClosing && m_CheckData != null && !m_Saved)
            {
                if (MessageBox.Show("Проверка не завершена. Выйти без сохранения протокола?", "Необходимо подтвердить действие",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Callbacks are blocked first, so late scheduler completions are not posted to a
            // closing form.
            mv_InvokeDisabled = true;
            timer1.Stop();
            m_IOSheduler.BeginStopSheduler(false);
            // Waits up to 100 × 100 ms, about 10 s, for the scheduler to stop, then lets the form
            // close regardless.
            for (int i = 0; i < 100 && !m_IOSheduler.CheckStopped(); i++)
                System.Threading.Thread.Sleep(100);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Shows the reference volume and the elapsed measuring time as minutes:seconds, once a
            // second while a point runs.
            if (m_Accumulating && m_CurPoint != null)
            {
                labelVet.Text = string.Format("Vэт = {0} м³, {1:mm\\:ss}", m_CurPoint.AccumulatedCVData.GetAccumulatedVolume().ToString(SPU_33.Consts_SPUCommon.S_VetFormat),
                    m_CurPoint.AccumulatedCVData.MeasuringTime);
            }
        }

        #endregion

        #region Обмен с эталоном

        private void m_MasterDev_TransactionDone_THR2_Invoke(object sender, TransactionCompletedEventArgs args)
        {
            // Runs on the scheduler thread and only posts the work to the form thread; it drops
            // the work once the form is disposing or closing.
            if (this.Disposing || this.IsDisposed || mv_InvokeDisabled)
                return;
            // BeginInvoke returns without waiting, so the scheduler thread never blocks on the
            // form thread, which may itself be waiting in FormClosing for the scheduler to stop.
            this.BeginInvoke(new TransactionDoneEventDLG(m_MasterDev_TransactionDone_THR2_Impl), sender, args);
        }

        private void m_MasterDev_TransactionDone_THR2_Impl(object sender, TransactionCompletedEventArgs args)
        {
            // The flag is checked again because a posted call can run after closing has begun.
            if (!object.ReferenceEquals(args.Target, m_Device_GFG_A_SPU3) || mv_InvokeDisabled)
                return;

            // A completed range-switch task: the switch counts only when both the exchange and the
            // task's own last transaction are Done, and the task's Tag is read as the range it
            // switched to.
            Device_GFGA_443_SPU3.GFGA_443_HPTask_SetDiapason trDiap = args.TrObject as Device_GFGA_443_SPU3.GFGA_443_HPTask_SetDiapason;
            if (trDiap != null)
            {
                buttonSwitchDiap.Enabled = true;
                if (args.TrResult == TransactionResult.Done && trDiap.LastTransactionResult == TransactionResult.Done)
                {
                    m_CurDiapInfo = trDiap.Tag as SingleDiapasonInfo;
                    labelCurDiap.Text = string.Format("Диапазон: {0:N3}-{1:N3} м³/ч", m_CurDiapInfo.DiapBegin, m_CurDiapInfo.DiapEnd);
                    toolStripStatusLabel1.Text = "Диапазон переключен";
                }
                else
                {
                    // After a failed switch the range is forgotten, so Start stays blocked until a
                    // switch succeeds.
                    m_CurDiapInfo = null;
                    labelCurDiap.Text = "Диапазон: неизв.";
                    toolStripStatusLabel1.Text = "Не удалось переключить диапазон: " + args.TrResult_Txt;
                }
                return;
            }

            // Only successful reads of the current-values group update gfg_cv; failed reads leave
            // the previous values and their tick in place.
            if (object.ReferenceEquals(args.TrObject, m_Device_GFG_A_SPU3.CV_grp) && args.TrResult == TransactionResult.Done)
            {
                m_Device_GFG_A_SPU3.UpdateCVInExtContainer(this.gfg_cv);
                // Pizb is shown × 1000 under a kPa label, so it is held in MPa, like Pabs.
                labelCurValues.Text = string.Format("Qр = {0:N3} м³/ч; T = {1:N2} °C; Pабс = {2:N4} МПа; Pизб = {3:N3} кПа; F = {4:N2} Гц",
                    gfg_cv.Qw, gfg_cv.T, gfg_cv.Pabs, gfg_cv.Pizb * 1000f, gfg_cv.Freq);
                if (m_Accumulating && m_CurPoint != null)
                {
                    // The instability warning needs AddCVData to return true and Sqm/Mean to
                    // exceed 0.025; a mean of 10 m³/h with Sqm 0.3 gives 0.03 and warns. A zero
                    // mean is skipped to avoid dividing by zero.
                    if (m_CurPoint.AccumulatedCVData.AddCVData(gfg_cv, ref m_StatInfoWorkFlow, C_MinPointForStableFlowAnalyz)
                        && m_StatInfoWorkFlow.Mean != 0 && m_StatInfoWorkFlow.Sqm / m_StatInfoWorkFlow.Mean > 0.025f)
                    {
                        toolStripStatusLabel1.Text = SPU_33.Consts_SPUCommon.S_NonStableWorkFlow;
                    }
                }
            }
        }

        private void buttonSwitchDiap_Click(object sender, EventArgs e)
        {
            // There is nothing to switch without a range list or a selection; m_diapsInfo is only
            // set when m_spuInfoRef exists, which the call below relies on.
            if (m_diapsInfo == null || comboBoxDiap.SelectedIndex < 0)
                return;
            // The button stays disabled until the switch task completes; the completion handler
            // enables it again.
            buttonSwitchDiap.Enabled = false;
            labelCurDiap.Text = "Смена диапазона...";
            m_Device_GFG_A_SPU3.BeginSwitchToDiapason(m_diapsInfo[comboBoxDiap.SelectedIndex], null, m_spuInfoRef.GetValvesOperationTime_sec());
        }

        #endregion

        #region Проверка

        private static double ParseDouble(string s)
        {
            double v;
            // Accepts a comma or a dot as the decimal separator and parses independently of
            // culture. Blank or unparsable text gives NaN, which callers test for: " 12,5 " gives
            // 12.5, while "1,234.5" becomes "1.234.5" and gives NaN.
            s = (s ?? "").Trim().Replace(',', '.');
            if (s.Length == 0 || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return double.NaN;
            return v;
        }

        private void buttonSaveType_Click(object sender, EventArgs e)
        {
            CounterTypeInfo ct = new CounterTypeInfo();
            ct.DeviceTypeName = textBoxTypeName.Text.Trim();
            double qMin = ParseDouble(textBoxTypeQmin.Text), qMax = ParseDouble(textBoxTypeQmax.Text);
            string err = null;
            // A type name is required, and Qmin must be strictly below Qmax, so equal flows are
            // rejected.
            if (ct.DeviceTypeName.Length == 0 || double.IsNaN(qMin) || double.IsNaN(qMax) || qMin >= qMax)
                err = "Укажите наименование типа и расходы Qmin < Qmax";
            else
            {
                ct.FlowSpeedMin = (decimal)qMin;
                ct.FlowSpeedMax = (decimal)qMax;
                // Error bands are written as "flow:error%" separated by ';', keyed by the band's
                // start flow; "0.16:3;1.6:1.5" gives two entries. Empty pieces such as one after a
                // trailing ';' are skipped, but a piece without exactly one ':' rejects the whole
                // type.
                foreach (string band in textBoxTypeErrors.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] p = band.Split(':');
                    double q = (p.Length == 2) ? ParseDouble(p[0]) : double.NaN, d = (p.Length == 2) ? ParseDouble(p[1]) : double.NaN;
                    if (double.IsNaN(q) || double.IsNaN(d))
                    {
                        err = "Погрешности указываются как \"расход:δ%\" через \";\" (начало поддиапазона и допускаемая погрешность)";
                        break;
                    }
                    ct.RatioErrorByFlowSpeed[(decimal)q] = (decimal)d;
                }
                // At least one band is required.
                if (err == null && ct.RatioErrorByFlowSpeed.Count == 0)
                    err = "Укажите допускаемые погрешности";
            }
            if (err != null)
            {
                toolStripStatusLabel1.Text = err;
                return;
            }
            m_SPUDBModule.SaveCounterType(ct);
            // Reloads the lists from the database and reselects the saved type by matching
            // DeviceTypeID.
            LoadCounterTypesAndOperators();
            for (int i = 0; i < comboBoxCounterType.Items.Count; i++)
                if (((CounterTypeInfo)comboBoxCounterType.Items[i]).DeviceTypeID == ct.DeviceTypeID)
                    comboBoxCounterType.SelectedIndex = i;
            toolStripStatusLabel1.Text = "Тип счётчика сохранён";
        }

        private CheckModeEnum SelectedMode
        {
            get
            {
                // Mode 2 is the result whenever neither mode 3 nor mode 4 is checked.
                if (radioButtonMode3.Checked) return CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk;
                if (radioButtonMode4.Checked) return CheckModeEnum.Mode4_Vstd;
                return CheckModeEnum.Mode2_Vwork_corrT;
            }
        }

        /// <summary> Данные выбранного режима из полей формы; null и текст ошибки - если не заданы </summary>
        private ModeMain_InputData GetModeInputData(out string err)
        {
            err = null;
            // The input object is returned even when err is set, so callers must check err.
            switch (SelectedMode)
            {
                case CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk:
                    ModeMain_InputData_Mode3 m3 = new ModeMain_InputData_Mode3();
                    // Pressures are typed in kPa and stored in MPa, so 2.5 kPa becomes 0.0025 MPa.
                    // Blank pressures become NaN and pass, because only Zk_Kpz is validated here.
                    m3.Pizb_MPa = ParseDouble(textBoxPizb3.Text) / 1000d;
                    m3.Pbar_MPa = ParseDouble(textBoxPbar3.Text) / 1000d;
                    m3.Zk_Kpz = ParseDouble(textBoxZk3.Text);
                    if (double.IsNaN(m3.Zk_Kpz) || m3.Zk_Kpz <= 0)
                        err = "Режим 3: укажите Ксж (с давлениями) или Ккор (без давлений)";
                    return m3;
                case CheckModeEnum.Mode4_Vstd:
                    ModeMain_InputData_Mode4 m4 = new ModeMain_InputData_Mode4();
                    // The combo box index is cast directly to CalcZk_MethodEnum, so the order of
                    // the three items must match the enum.
                    m4.CalcZk_Method = (CalcZk_MethodEnum)comboBoxZkMethod.SelectedIndex;
                    m4.Zk = ParseDouble(textBoxZk4.Text);
                    m4.PBar_kPa = (float)ParseDouble(textBoxPbar4.Text);
                    m4.N2 = (float)ParseDouble(textBoxN2.Text);
                    m4.CO2 = (float)ParseDouble(textBoxCO2.Text);
                    m4.Dencity = (float)ParseDouble(textBoxDencity.Text);
                    // A constant Ksz needs a positive Zk; the calculated methods need N2, CO2 and
                    // density instead. Pbar is checked in neither case.
                    if (m4.CalcZk_Method == CalcZk_MethodEnum.Const_Zk && (double.IsNaN(m4.Zk) || m4.Zk <= 0))
                        err = "Режим 4: укажите Ксж";
                    if (m4.CalcZk_Method != CalcZk_MethodEnum.Const_Zk && (float.IsNaN(m4.N2) || float.IsNaN(m4.CO2) || float.IsNaN(m4.Dencity)))
                        err = "Режим 4: укажите доли азота и CO2 и плотность газа";
                    return m4;
                default:
                    ModeMain_InputData_Mode2 m2 = new ModeMain_InputData_Mode2();
                    // Mode 2 has no validation: a blank Tdest passes on as NaN.
                    m2.Tdest_C = ParseDouble(textBoxTdest.Text);
                    return m2;
            }
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            string err = null;
            CounterTypeInfo ct = comboBoxCounterType.SelectedItem as CounterTypeInfo;
            ModeMain_InputData inputData = null;
            // Setup fields are validated only before the first point; later points reuse the
            // stored check data.
            if (m_CheckData == null)
            {
                inputData = GetModeInputData(out err);
                if (ct == null)
                    err = "Выберите тип счётчика";
                else if (textBoxSerNumber.Text.Trim().Length == 0)
                    err = "Введите заводской номер счётчика";
                else if (double.IsNaN(ParseDouble(textBoxFirstValue.Text)))
                    err = "Введите начальные показания счётчика";
            }
            // Every point, the first included, needs a confirmed range and at least one reference
            // reading.
            if (err == null && m_CurDiapInfo == null)
                err = "Переключите эталон на диапазон точки";
            if (err == null && gfg_cv.DataTick_MS <= 0)
                err = "Нет текущих значений эталона";
            if (err != null)
            {
                toolStripStatusLabel1.Text = err;
                return;
            }

            // The check record is created on the first Start, and the setup controls stay locked
            // until a new check.
            if (m_CheckData == null)
            {
                m_CheckData = new CounterCheckResultData();
                m_CheckData.CheckMode = SelectedMode;
                m_CheckData.CheckMode_InputData = inputData;
                m_CheckData.CounterType = ct;
                m_CheckData.CounterSerNumber = textBoxSerNumber.Text.Trim();
                // The initial reading is kept as the typed text; it is parsed only to validate it.
                m_CheckData.CounterFirstValue = textBoxFirstValue.Text.Trim();
                m_CheckData.AbonentID = textBoxAbonent.Text.Trim();
                m_CheckData.AbonentProviderID = textBoxAbonentProvider.Text.Trim();
                m_CheckData.OperatorID = comboBoxOperator.Text.Trim();
                m_CheckData.BeginCheckTime = DateTime.Now;
                m_Saved = false;
                SetSetupEnabled(false);
            }

            m_CurPoint = new CheckedPointData();
            m_CurPoint.CheckMode = m_CheckData.CheckMode;
            // Point numbers count accepted points from 1, so a point restarted before acceptance
            // keeps the same number.
            m_CurPoint.MeasNumber = (byte)(m_CheckData.CheckedPointsList.Count + 1);
            m_CurPoint.Diapason = (byte)m_CurDiapInfo.DiapNumberInFlowSensor;
            // Each point gets a fresh accumulator and fresh statistics, started from the current
            // reference snapshot.
            m_CurPoint.AccumulatedCVData = new MeasDataAcc_AndVolumeCalc(m_CheckData.CheckMode, m_CheckData.CheckMode_InputData);
            m_StatInfoWorkFlow = new StatInfoF_1();
            m_CurPoint.AccumulatedCVData.StartAccumulation(gfg_cv);
            m_Accumulating = true;

            // While accumulating, Stop is the only enabled point button; range switching is
            // blocked so the range cannot change during a point.
            buttonStart.Enabled = false;
            buttonStop.Enabled = true;
            buttonSwitchDiap.Enabled = false;
            buttonAcceptPoint.Enabled = false;
            buttonFinish.Enabled = false;
            toolStripStatusLabel1.Text = string.Format("Точка {0}: накопление эталонного объёма. Остановите по окончании пропуска газа через счётчик", m_CurPoint.MeasNumber);
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            m_Accumulating = false;
            m_CurPoint.AccumulatedCVData.StopAccumulation(C_MinPointForStableFlowAnalyz, ref m_StatInfoWorkFlow);
            buttonStop.Enabled = false;
            buttonStart.Enabled = true;
            buttonSwitchDiap.Enabled = true;
            // A point without reference samples is discarded; Finish stays available only if
            // earlier points were accepted.
            if (m_CurPoint.AccumulatedCVData.m_FlowMeasAccumulator.Count == 0)
            {
                toolStripStatusLabel1.Text = "Нет данных эталона за время точки; повторите точку";
                m_CurPoint = null;
                buttonFinish.Enabled = m_CheckData.CheckedPointsList.Count > 0;
                return;
            }
            // Fills the point's per-parameter statistics, from which AddPointRow takes the mean
            // flow.
            m_CurPoint.UpdateStatInfoByAccumulatedCVData();
            labelVet.Text = string.Format("Vэт = {0} м³, {1:mm\\:ss}", m_CurPoint.AccumulatedCVData.GetAccumulatedVolume().ToString(SPU_33.Consts_SPUCommon.S_VetFormat),
                m_CurPoint.AccumulatedCVData.MeasuringTime);
            buttonAcceptPoint.Enabled = true;
            toolStripStatusLabel1.Text = "Введите показания и температуру счётчика в конце точки и примите точку (или повторите её: \"Пуск\")";
        }

        /// <summary> Показания счётчика в начале текущей точки: конечные предыдущей или начальные проверки </summary>
        private string PointFirstValue
        {
            get
            {
                int n = m_CheckData.CheckedPointsList.Count;
                // Points chain together: if the initial reading is 100.0 and point 1 ends at
                // 100.5, point 2 starts at 100.5.
                return (n == 0) ? m_CheckData.CounterFirstValue : m_CheckData.CheckedPointsList[n - 1].DataFromCounter.Vcnt2;
            }
        }

        private void buttonAcceptPoint_Click(object sender, EventArgs e)
        {
            SPU3_MeasDataFromCounter dataFromCounter = new SPU3_MeasDataFromCounter(m_CheckData.CheckMode);
            dataFromCounter.Vcnt1 = PointFirstValue;
            dataFromCounter.Vcnt2 = textBoxLastValue.Text.Trim();
            // Readings are kept both as entered text and as numbers; unparsable text becomes NaN,
            // for SetValuesFromCounter to judge.
            dataFromCounter.Vcnt_1D = ParseDouble(dataFromCounter.Vcnt1);
            dataFromCounter.Vcnt_2D = ParseDouble(dataFromCounter.Vcnt2);
            dataFromCounter.CounterT1 = (float)ParseDouble(textBoxCounterT1.Text);
            dataFromCounter.CounterT2 = (float)ParseDouble(textBoxCounterT2.Text);

            string Vet_Str;
            string err = m_CurPoint.SetValuesFromCounter(m_CheckData.CounterType, dataFromCounter, out Vet_Str);
            // A non-null return is an error text; the point stays pending, so the operator can
            // correct the fields and accept again.
            if (err != null)
            {
                toolStripStatusLabel1.Text = err;
                return;
            }
            m_CheckData.CheckedPointsList.Add(m_CurPoint);
            AddPointRow(dataGridViewPoints, m_CurPoint);
            // Clearing m_CurPoint ends the point; its end reading becomes the next point's start
            // through PointFirstValue.
            m_CurPoint = null;
            textBoxLastValue.Text = "";
            buttonAcceptPoint.Enabled = false;
            buttonFinish.Enabled = true;
            toolStripStatusLabel1.Text = "Точка принята. Следующая точка: \"Пуск\"; или завершите проверку";
        }

        /// <summary> Строка таблицы точек (и в окне результатов) </summary>
        internal static void AddPointRow(DataGridView grid, CheckedPointData p)
        {
            // The mean flow comes from the Qw statistic; without one the column shows the text of
            // NaN.
            float qw = float.NaN;
            if (p.SpuParamsStatInfo != null)
                foreach (SpuParamStatInfo si in p.SpuParamsStatInfo)
                    if (si.paramId == SpuParamsID.Qw)
                        qw = si.Mean;
            // Errors are held as fractions and shown in percent, so 0.0123 shows as 1.23. An
            // unknown error shows blank, and an unknown verdict shows "?".
            grid.Rows.Add(p.MeasNumber, p.Diapason, p.DataFromCounter.Vcnt1, p.DataFromCounter.Vcnt2, p.Vcnt,
                p.Vet.ToString(SPU_33.Consts_SPUCommon.S_VetFormat),
                p.DataFromCounter.GetMeanTemperature().ToString(SPU_33.Consts_SPUCommon.S_TermoFormat),
                qw.ToString(SPU_33.Consts_SPUCommon.S_MeasPointsTableFormats[6]),
                (p.VcntRatioError == null) ? "" : (p.VcntRatioError.Value * 100).ToString(SPU_33.Consts_SPUCommon.S_MeasPointsTableFormats[7]),
                (p.VcntMaxRatioError * 100).ToString("0.##"),
                (p.PointIsGood == null) ? "?" : (p.PointIsGood.Value ? "да" : "нет"));
        }

        /// <summary> Заключение по точкам: годен, если годны все; не годен, если не годна хоть одна; иначе не определено </summary>
        internal static bool? GetVerdict(List<CheckedPointData> points)
        {
            // An empty list gives null. [good, unknown] gives null; [good, bad] returns false at
            // the bad point even if unknown points follow; [good, good] gives true.
            bool? result = (points.Count > 0) ? true : (bool?)null;
            foreach (CheckedPointData p in points)
            {
                if (p.PointIsGood == false)
                    return false;
                if (p.PointIsGood == null)
                    result = null;
            }
            return result;
        }

        private void buttonFinish_Click(object sender, EventArgs e)
        {
            if (m_CheckData == null || m_CheckData.CheckedPointsList.Count == 0)
                return;
            m_CheckData.CheckResult = GetVerdict(m_CheckData.CheckedPointsList);
            m_CheckData.DoneCheckTime = DateTime.Now;
            // The counter's final reading is the last point's end reading.
            m_CheckData.CounterLastValue = m_CheckData.CheckedPointsList[m_CheckData.CheckedPointsList.Count - 1].DataFromCounter.Vcnt2;
            try
            {
                int operatorId = -1;
                // An empty operator leaves operatorId at -1; a typed login not yet in the database
                // is saved as an enabled operator with Operator rights before the protocol.
                if (m_CheckData.OperatorID.Length != 0)
                {
                    SPUOperatorInfo op = m_SPUDBModule.GetOperators().Find(o => o.OperatorLogin == m_CheckData.OperatorID);
                    if (op == null)
                    {
                        op = new SPUOperatorInfo { OperatorLogin = m_CheckData.OperatorID, Enabled = true,
                            Operator_AFlags = Consts_NonStrings.S_GetIntRightsFlagsByGroup(ARightsGroups.Operator) };
                        m_SPUDBModule.SaveOperator(op);
                    }
                    operatorId = op.Operator_Id;
                }
                // Any exception while saving lands in the catch and leaves m_Saved false, so
                // Finish can be pressed again.
                int spuDeviceId = m_SPUDBModule.GetSpuDeviceId(m_spuInfoRef.SPUName, m_spuInfoRef.SPUDeviceSN);
                m_SPUDBModule.SaveProtocol(m_CheckData, spuDeviceId, operatorId);
            }
            catch (Exception ex)
            {
                toolStripStatusLabel1.Text = "Протокол не сохранён: " + ex.Message;
                return;
            }
            m_Saved = true;
            labelResult.Text = string.Format("Протокол №{0}: {1}", m_CheckData.ProtocolNumber,
                (m_CheckData.CheckResult == null) ? "результат не определён" : (m_CheckData.CheckResult.Value ? "ГОДЕН" : "НЕ ГОДЕН"));
            // Only a definite pass shows green; a fail and an undetermined result both show red.
            labelResult.ForeColor = (m_CheckData.CheckResult == true) ? Color.Green : Color.Red;
            // After saving, no further points can be added or saved; only printing and a new check
            // remain.
            buttonStart.Enabled = false;
            buttonFinish.Enabled = false;
            buttonAcceptPoint.Enabled = false;
            buttonPrint.Enabled = true;
            toolStripStatusLabel1.Text = string.Format("Протокол №{0} сохранён", m_CheckData.ProtocolNumber);
        }

        private void buttonPrint_Click(object sender, EventArgs e)
        {
            // The print dialog receives the same scheduler and reference device that this form
            // holds open.
            using (FormPrinting f = new FormPrinting(m_IOSheduler, m_Device_GFG_A_SPU3, m_spuInfoRef, m_NonMTSettings, m_CheckData))
            {
                f.ShowDialog(this);
            }
        }

        private void buttonNewCheck_Click(object sender, EventArgs e)
        {
            // Ignored while a point is accumulating. Otherwise the current check is dropped
            // without asking, even if unsaved, and the type, mode and operator fields keep their
            // values.
            if (m_Accumulating)
                return;
            m_CheckData = null;
            m_CurPoint = null;
            m_Saved = false;
            dataGridViewPoints.Rows.Clear();
            labelResult.Text = "";
            labelVet.Text = "Vэт = ";
            textBoxSerNumber.Text = "";
            textBoxFirstValue.Text = "";
            textBoxLastValue.Text = "";
            SetSetupEnabled(true);
            buttonStart.Enabled = true;
            buttonPrint.Enabled = false;
            buttonFinish.Enabled = false;
            buttonAcceptPoint.Enabled = false;
            toolStripStatusLabel1.Text = "Новая проверка";
        }

        private void SetSetupEnabled(bool enabled)
        {
            // Locks or unlocks every field that goes into the check record; the range, point and
            // action controls are not in this list.
            foreach (Control c in new Control[] { comboBoxCounterType, buttonSaveType, radioButtonMode2, radioButtonMode3, radioButtonMode4,
                textBoxTdest, textBoxPizb3, textBoxPbar3, textBoxZk3, comboBoxZkMethod, textBoxZk4, textBoxPbar4, textBoxN2, textBoxCO2,
                textBoxDencity, textBoxSerNumber, textBoxFirstValue, textBoxAbonent, textBoxAbonentProvider, comboBoxOperator })
                c.Enabled = enabled;
        }

        #endregion
    }

    /// <summary>
    /// Проверка счётчика, вариант администратора: та же форма.
    /// </summary>
    public class FormCheckingDevice_v2 : FormCheckingDevice
    {
        /// <summary>
        /// The same form, constructed with masterMode set to true.
        /// </summary>
        public FormCheckingDevice_v2(SPUDBModule _SPUDBModule, SPUNonMTSettings _SPUNonMTSettings)
            : base(_SPUDBModule, _SPUNonMTSettings, true)
        {
        }
    }
}
