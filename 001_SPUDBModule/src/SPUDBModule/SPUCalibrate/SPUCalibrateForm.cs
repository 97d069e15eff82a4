/*
 * Runs a full-screen calibration session for a flow device that is reached through a background
 * I/O scheduler. Scheduler threads report finished transactions, which are marshalled onto the UI
 * thread. Each read of current values drives a small state machine (WaitIspInit, WaitIspReady,
 * Ready, DataAccumulation), checks frequency stability over a 20-second window and, while
 * accumulating, averages samples into one calibration point (frequency, N). The table of points
 * can be expanded with an Akima spline, padded to 64 entries and written to the device as a chain
 * of variable and group writes. A remote-control server exposes current values, range switching
 * and the same write path, and waits for the result on a shared list guarded by a monitor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using alglib;
using GALDELIX.DataIO;
using GALDELIX.DataIO.Forms;
using GALDELIX.DataIO.SlaveDevices;
using GALDELIX.WMI.Battery;
using BytesOrder = GALDELIX.BytesOrder;
using SPU_33; 
using SPU_33.Forms;
using SPU_33.CommonTypes;

namespace SPUDBModule.SPUCalibrate
{
	/// <summary>
	/// Needs the three-argument constructor before Show, because Load reads m_NonMTSettings for the
	/// device address, port and battery thresholds. m_spuInfoRef must be set from outside for the
	/// range list, the serial number and the valve timing to be available.
	/// </summary>
	public class SPUCalibrateForm : System.Windows.Forms.Form
	{
    #region Work Fields
    #region Statics and Consts
    private static Color S_DeviceOKColor = Color.LimeGreen;
    private static Color S_DeviceBadColor = Color.Red;
    private static Color S_DeviceBad2Color = Color.Magenta;
    /// <summary>
    /// Painted on the device status label for both ReadyWithIOWarning and ReadyWithProtoExcep.
    /// </summary>
    private static Color S_DeviceIOWarningColor = Color.Orange;

    private static Color S_DeviceStateWarningColor = Color.OrangeRed;

    /// <summary>
    /// Used three ways: as the number of table rows needed before Write and View are enabled, as
    /// the smallest value the measurement-count and spline-count boxes accept, and as the starting
    /// point count in buttonWrite_Click.
    /// </summary>
    private readonly int C_MinCalibrationPointsCnt = 5;
    #endregion // Statics and Consts

    /// <summary>
    /// Set in FormClosing once closing is confirmed. The scheduler and battery handlers then return
    /// without calling Invoke, and timer1_Tick returns early, so no work is marshalled to a form
    /// that is shutting down.
    /// </summary>
    private volatile bool mv_InvokeDisabled = false;

    /// <summary>
    /// Written only by SwitchToNewMode, which compares it with the requested state. Repeated
    /// requests for Ready, one per values read, therefore reconfigure the controls only on the
    /// actual transition.
    /// </summary>
    private ModuleState mv_CurModuleState = ModuleState.Undefined;

    /// <summary> Выполняется переключение диапозонов </summary>
    private volatile bool mv_ChangeDiapInProcess = false;
    /// <summary>
    /// Supplies the unit address and port used to start the scheduler, and the battery thresholds
    /// read in Load.
    /// </summary>
    private SPUNonMTSettings m_NonMTSettings;

    /// <summary> Ссылка на создавший модуль обьект </summary>
    internal SPUDBModule n_SPUDBModule = null;
    bool m_MasterMode = false;
    internal SPU_33.CommonTypes.SPUDeviceInfo m_spuInfoRef = null;
    internal IList<object> m_spuComponents = null;
    // Инициализируются в конструкторе или в хэндлере события SPUCalibrateForm_Load - при первом вызове Show(), когда открывается форма
    private GALDELIX.DataIO.UniversalMasterDevice m_IOSheduler = new UniversalMasterDevice();
    /// <summary>
    /// The single slave device. It is created in Load and registered with m_IOSheduler, and it
    /// provides current values, range switching and the calibration-table variables.
    /// </summary>
    private GALDELIX.DataIO.SlaveDevices.Device_GFGA_443_SPU3 m_Device_GFG_A_SPU3 = null;

    /// <summary>
    /// UI-thread copy of the latest current values. It is refreshed from the device after each
    /// successful read of its CV group and is read by the stability check and by accumulation.
    /// </summary>
    GFG_A_SPU3_CurValues gfg_cv = new GFG_A_SPU3_CurValues();
    /// <summary>
    /// The delegates are kept in fields so that Load subscribes to the scheduler events only once,
    /// even if the form is shown again.
    /// </summary>
    private TransactionDoneEventDLG m_TransactionDoneEventDLG_Invoke = null;
    private GALDELIX.DataIO.IOChannelStateChangedDLG m_IOChannelStateChangedDLG = null;
    private GALDELIX.DataIO.DataSendedOrReceivedDLG m_DataSendedOrReceivedDLG = null;

    /// <summary>
    /// Recent frequency samples keyed by the device data tick in milliseconds.
    /// UpdateFreqStateAndValues trims it to the last 20 seconds. Range switches, a missing
    /// frequency and entry into Ready from a non-accumulating state all clear it, so stability is
    /// judged on fresh data only.
    /// </summary>
    private SortedList<long, float> m_flowValuesForCheckStable = new SortedList<long, float>();
    /// <summary>
    /// Reused statistics result for the frequency window, filled by StatInfoF_1.GetStatisticInfo
    /// with second moments.
    /// </summary>
    private StatInfoF_1 m_StatInfoWorkFlow = new StatInfoF_1();
    private StatInfoF_1 m_StatInfoWork_CurMeas = new StatInfoF_1();

    /// <summary>
    /// At least this many samples must be in the window before the statistics count as valid. With
    /// fewer, the frequency cell stays grey and Start stays disabled.
    /// </summary>
    private int m_MinimumPointsForAnalyz = 10;
    /// <summary>
    /// Limit on relative spread. Sqm / Mean must not exceed 0.025 for green, and values below twice
    /// that (0.05) give only a yellow warning. For a mean of 50 Hz: Sqm 1.0 gives 0.02 (stable),
    /// Sqm 2.0 gives 0.04 (yellow), Sqm 3.0 gives 0.06 (red).
    /// </summary>
    private float m_NonStableFlow_SqmDivMean_Max = 0.025f;
    private float m_NonStableFlow_PartOfSqm2_Max = 0.3f;  // доля выбросов не должна быть больше 30%
    private float m_NonStableFlow_PartOfSqm2p5_Max = 0.3f;  // доля выбросов не должна быть больше 30%


    /// <summary>
    /// Range currently set on the device. It stays null until the first switch completes or, with a
    /// single range, until Ready picks index 0. Manual and remote range switching are refused while
    /// it is null.
    /// </summary>
    private SingleDiapasonInfo m_CurDiapInfo = null;
    /// <summary>
    /// Ranges taken from m_spuInfoRef. A range's list position plus one is the range number used by
    /// the remote protocol and by mv_CurDiapason.
    /// </summary>
    private IList<SingleDiapasonInfo> m_diapsInfo = null;

    /// <summary>
    /// Created in Load only when the switch-on charge level lies strictly between 0 and 100. It
    /// receives the device as its IExternalPowerOnOff.
    /// </summary>
    private BatteryControl m_BatteryControl = null;
    /// <summary>
    /// Filled by BatteryControl.UpdateTargetInfo on each state change; only the first entry is
    /// displayed.
    /// </summary>
    List<GALDELIX.WMI.Battery.Win32_Battery_SmallInfo> m_MainBattsList = new List<Win32_Battery_SmallInfo>();

    /// <summary>
    /// 1-based number of the active range, or 0 while a switch is pending or after a failed one. It
    /// is volatile because the remote-control thread reads it for function 1 and writes 0 for
    /// function 2.
    /// </summary>
    private volatile int mv_CurDiapason = 1;

    /// <summary>
    /// Number of ranges. It is reported in function 1 answers and used to validate function 2
    /// requests, and it stays 1 when m_spuInfoRef is not set.
    /// </summary>
    private volatile int mv_MaxDiapason = 1;
    /// <summary>
    /// True only while the external-control mode (radioButton3) is selected; otherwise remote
    /// functions 1 to 3 answer with an error.
    /// </summary>
    private volatile bool mv_RemoteControlEnable = false;
    /// <summary>
    /// Started in Load on port 5001 of every local address. Its request event is raised off the UI
    /// thread.
    /// </summary>
    private RemoteControl m_RemoteControlServer = new RemoteControl();
    /// <summary>
    /// In SwitchToNewMode, Undefined, WaitIspInit and WaitIspReady all lock the mode buttons and
    /// the control group. Ready unlocks them on entry, and DataAccumulation locks the inputs while
    /// samples are collected.
    /// </summary>
    protected enum ModuleState
    {
      Undefined,
      WaitIspInit,
      WaitIspReady,
      Ready,
      DiapasonSwitching,
      DataAccumulation

    }



    volatile bool mv_InvokeEnabled = true;

    /// <summary>
    /// Optional I/O log window. The DataSendedOrReceived and IOChannelStateChanged handlers feed it
    /// while it exists and drop the reference once it is disposed.
    /// </summary>
    private GALDELIX.DataIO.Forms.FormViewIOOperations m_FormViewIOOperations = null;

    private ulong m_LastWriteCalibrationDataTransactionId;

    #region Удаленное управление

    /// <summary>
    /// Signature used to marshal a remote range-switch request onto the UI thread.
    /// </summary>
    delegate void ButtonToNewDiapDLG(object sender, int newDiap);

    /// <summary>
    /// Parsed body of remote function 3: the requested spline point count from the first request
    /// byte, followed by the source (frequency, N) pairs.
    /// </summary>
    protected class RemoteCtrl_CalibrationDataIn
    {
      /// <summary>
      /// Taken from a single request byte, so it lies in 0 to 255 before the handler checks it
      /// against 32 to 64.
      /// </summary>
      public readonly int ResultLQMPointsQuantity;
      public List<KeyValuePair<float, float>> SrcCalibrationPoints;

      public RemoteCtrl_CalibrationDataIn(int _ResultLQMPointsQuantity)
      {
        this.ResultLQMPointsQuantity = _ResultLQMPointsQuantity;
        SrcCalibrationPoints = new List<KeyValuePair<float, float>>(10);
      }
    }

    /// <summary>
    /// Hand-off from the UI thread to the remote-control thread. It is cleared before a remote
    /// write, filled with the written real points when the last group write completes, and pulsed
    /// so the waiting request can answer. It is always accessed under a lock on itself.
    /// </summary>
    private SortedList<double, double> m_DestDataPoints_shared = new SortedList<double, double>();

    /// <summary>
    /// Signature used to marshal received calibration data onto the UI thread.
    /// </summary>
    delegate void DlgOf_RcvCalibrationData(RemoteCtrl_CalibrationDataIn cDataIn);

    #endregion // Удаленное управление

    #endregion // Work Fields

    #region Элементы формы
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.StatusStrip statusStrip1;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
    private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.RadioButton radioButton3;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.RadioButton radioButton2;
    private System.Windows.Forms.RadioButton radioButton1;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.Button buttonNextDiap;
    private System.Windows.Forms.Button buttonPrevDiap;
    private System.Windows.Forms.Button buttonStopAccumulation;
    private System.Windows.Forms.Button buttonStartAccumulation;
    /// <summary>
    /// Shows the minimum, maximum and mean in its first three rows, then one row per sample. Its
    /// Tag holds the running CVDataCalibrationAccumulator, and a null Tag means no point is being
    /// collected.
    /// </summary>
    private System.Windows.Forms.DataGridView dataGridView1;
    private System.Windows.Forms.GroupBox groupBox3;
    /// <summary>
    /// Each input box keeps its parsed value in Tag, or null when the text is invalid: an int here
    /// and in textBox1, a double in the flow and correction boxes. The rest of the form reads Tag,
    /// not Text.
    /// </summary>
    private System.Windows.Forms.TextBox textBox_QuantityOfPoints;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button buttonWrite;
    private System.Windows.Forms.TextBox textBox_EtalonFlow;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.GroupBox groupBox4;
    /// <summary>
    /// Calibration table. Column 0 holds the frequency and column 1 holds N. The numeric value sits
    /// in each cell's Tag as a float or double, and Value is display text that is parsed back only
    /// when Tag is missing.
    /// </summary>
    private System.Windows.Forms.DataGridView dataGridView2;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
    private System.Windows.Forms.Button buttonExit;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelACB;
    private System.Windows.Forms.Label labelFormHeader;
    private System.Windows.Forms.Label labelCurDiap;
    private System.Windows.Forms.Timer timer1;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelQw;
    private System.Windows.Forms.TextBox textBox_QKorrKoeff;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
    private System.Windows.Forms.DataGridViewTextBoxColumn Column5;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.Button buttonViewCalibrationPoints;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
    private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
    private System.Windows.Forms.CheckBox checkBoxUseSplines;
    #endregion // Элементы формы

    /// <summary> Инициализация "пустой" формы, конструктор  </summary>
    public SPUCalibrateForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Formats x with about `digits` significant digits, using the current culture's N format; the
    /// integer part of log10|x| chooses the number of decimals. For 123.456 with 8: log10 is about
    /// 2.09, idx is 2, and N6 gives 123.456000. For 0.00123: log10 is about -2.91, which truncates
    /// to -2, and N8 gives 0.00123000. Zero, infinity and NaN give a non-finite logarithm, and the
    /// method falls back to plain ToString; it also does so when idx reaches `digits`.
    /// </summary>
    internal static string GetFloatFormattedValue(double x, int digits)
    {
      string s = x.ToString();

      double dx = Math.Log10(Math.Abs(x));
      if (double.IsInfinity(dx) || double.IsNaN(dx))
        return s;
      int idx = (int)dx;
      if (dx > 0)
      {
        if (idx < digits)
          s = x.ToString("N" + (digits - idx).ToString());
      }
      else
      {
        idx = Math.Abs(idx);
        if (idx < digits)
          s = x.ToString("N" + (digits - 2 + idx).ToString());
      }

      return s;
    }

    /// <summary> Инициализация "полноценной" формы
    /// <para> Конструктор инициализации </para>
    /// </summary>
    public SPUCalibrateForm(SPUDBModule _SPUDBModule, SPUNonMTSettings _SPUNonMTSettings, bool masterMode) : this()
    {
      n_SPUDBModule = _SPUDBModule;
      m_NonMTSettings = _SPUNonMTSettings;
      m_MasterMode = masterMode;
    }

    #region Обработчики событий

    /// <summary>
    /// Runs on the first Show and sets things up in order: full working-area bounds, scheduler
    /// event subscriptions, device registration and scheduler start, the range list, optional
    /// battery control, initial control visuals, then the state machine and timer, and finally the
    /// remote-control server.
    /// </summary>
    private void SPUCalibrateForm_Load(object sender, System.EventArgs e)
    {
      if (DesignMode)
        return;
      var r = Screen.PrimaryScreen.WorkingArea; // берём размеры экрана
      this.Location = new Point(r.X, r.Y);
      this.Size = new Size(r.Width, r.Height);
      this.BackColor = SPU_33.Consts_Forms.BackColor_MainControl;

      buttonExit.Enabled = true;   // Всегда даём попытку выйти

      // Checking the stored delegate keeps the subscriptions single. The handlers run on scheduler
      // threads and marshal themselves to the UI.
      if (m_TransactionDoneEventDLG_Invoke == null)
      {
        m_TransactionDoneEventDLG_Invoke = new TransactionDoneEventDLG(m_MasterDev_TransactionDone_THR2_Invoke);
        m_IOChannelStateChangedDLG = new IOChannelStateChangedDLG(m_MasterDev_IOChannelStateChanged_THR1_Invoke);
        m_DataSendedOrReceivedDLG = new DataSendedOrReceivedDLG(m_MasterDev_DataSendedOrReceived_THR1_Invoke);
        m_IOSheduler.TransactionDone_THR2 += m_TransactionDoneEventDLG_Invoke;
        m_IOSheduler.IOChannelStateChanged_THR1 += m_IOChannelStateChangedDLG;
        m_IOSheduler.DataSendedOrReceived_THR1 += m_DataSendedOrReceivedDLG;
      }

      // The device is added and the scheduler started only when no slave is registered yet. The
      // connection string is the configured port followed by ";9600;N;2".
      if (m_IOSheduler.M_SlaveDeviceQuantity == 0)
      {
        if (m_Device_GFG_A_SPU3 == null)
        {
          m_Device_GFG_A_SPU3 = new GALDELIX.DataIO.SlaveDevices.Device_GFGA_443_SPU3();
          m_Device_GFG_A_SPU3.UnitID = m_NonMTSettings.GFGAmod_Address;
        }
        m_IOSheduler.AddSlaveDevice(m_Device_GFG_A_SPU3);
        m_IOSheduler.StartSheduler(string.Format("{0};9600;N;2", m_NonMTSettings.GFGAmod_Port));
      }

      // Without m_spuInfoRef the range list stays null, mv_MaxDiapason stays 1 and no range
      // switching can happen.
      if (m_spuInfoRef != null)
      {
        int dummy;
        m_diapsInfo = m_spuInfoRef.GetDiapasons(out dummy);
        // With exactly one range, both switch buttons are forced off. With more ranges they keep
        // their state until a switch completes.
        if (m_diapsInfo.Count == 1)
        {
          buttonPrevDiap.Enabled = m_diapsInfo.Count > 1;
          buttonNextDiap.Enabled = m_diapsInfo.Count > 1;
        }
        mv_MaxDiapason = m_diapsInfo.Count;
      }

      if (m_BatteryControl == null
        && m_NonMTSettings.BatLevelForExternalPowerSupplyOn > 0 && m_NonMTSettings.BatLevelForExternalPowerSupplyOn < 100)
      {
        toolStripStatusLabelACB.Visible = true;

        m_BatteryControl = new BatteryControl(10);
        m_BatteryControl.Set_IExternalPowerOnOff((IExternalPowerOnOff)m_Device_GFG_A_SPU3);
        m_BatteryControl.BatteryStateInfoChanged += m_BatteryControl_BatteryStateInfoChanged_THR_Invoke;

        m_BatteryControl.ChargeLevelForExternalPowerOn = m_NonMTSettings.BatLevelForExternalPowerSupplyOn;
        m_BatteryControl.ChargeLevelForExternalPowerOff = m_NonMTSettings.BatLevelForExternalPowerSupplyOff;
        m_BatteryControl.Start();
      }

      // EnabledChanged fires only on a change, so the lock images are set here once for the
      // initial Enabled values.
      buttons_EnabledChanged(buttonPrevDiap, EventArgs.Empty);
      buttons_EnabledChanged(buttonNextDiap, EventArgs.Empty);
      buttons_EnabledChanged(buttonStartAccumulation, EventArgs.Empty);
      buttons_EnabledChanged(buttonStopAccumulation, EventArgs.Empty);
      buttons_EnabledChanged(buttonWrite, EventArgs.Empty);
      buttons_EnabledChanged(buttonViewCalibrationPoints, EventArgs.Empty);
      // Parses the design-time texts (30 measurements and 48 spline points) into the Tags that
      // accumulation and writing read.
      textBox_QuantityOfPoints_TextChanged(textBox_QuantityOfPoints, System.EventArgs.Empty);
      textBox_QuantityOfPoints_TextChanged(textBox1, System.EventArgs.Empty);

      // The first successful read of current values moves WaitIspInit to WaitIspReady, and the
      // alarm check in the same handler call can continue on to Ready.
      SwitchToNewMode(ModuleState.WaitIspInit);
      timer1.Start();

      // Запуск режимa удаленного управления
      m_RemoteControlServer.RemoteControlRcvRequest += new RemoteControlRcvRequestDLG(m_RemoteControlServer_RemoteControlRcvRequest);
      // Requests arrive on the server's own thread through
      // m_RemoteControlServer_RemoteControlRcvRequest.
      m_RemoteControlServer.Start(new IPEndPoint(IPAddress.Any, 5001));
    }

    /// <summary>
    /// Runs on the UI thread for remote function 3. It discards any running accumulation and the
    /// old table, sets the spline point count, loads the received pairs as rows and then performs
    /// the same write as the Write button. Clearing buttonWrite.Tag first means that if
    /// buttonWrite_Click rejects the data, no point list from an earlier write is left there to be
    /// handed to the caller.
    /// </summary>
    private void RcvCalibrationData_Impl(RemoteCtrl_CalibrationDataIn cDataIn)
    {
      toolStripProgressBar1.Visible = false;
      // Dropping the accumulator stops the sample branch in the transaction handler, which
      // requires a non-null Tag.
      dataGridView1.Tag = null;
      dataGridView2.Tag = null;
      dataGridView2.Rows.Clear();
      textBox1.Text = cDataIn.ResultLQMPointsQuantity.ToString();
      textBox1.Tag = cDataIn.ResultLQMPointsQuantity;
      for (int i = 0; i < cDataIn.SrcCalibrationPoints.Count; i++)
      {
        AddNewCalibrationPointToTable(cDataIn.SrcCalibrationPoints[i].Key, cDataIn.SrcCalibrationPoints[i].Value);
      }
      buttonWrite.Tag = null;
      buttonWrite_Click(buttonWrite, EventArgs.Empty);
    }

    /// <summary>
    /// Handles remote requests on the server's thread. Functions 1 to 3 need external-control mode
    /// and a device in Ready_AllOK or ReadyWithIOWarning. Failures are reported through
    /// AnswerErrorStr, and success through AnswerDataSize counted from AnswerDataOffset.
    /// </summary>
    private void m_RemoteControlServer_RemoteControlRcvRequest(object sender, RemoteControlCommand e)
    {
      if (e.FunCode >= 1 && e.FunCode <= 3)
      {
        if (mv_RemoteControlEnable)
        {
          if (m_Device_GFG_A_SPU3.DeviceState == SlaveDeviceState.Ready_AllOK
            || m_Device_GFG_A_SPU3.DeviceState == SlaveDeviceState.ReadyWithIOWarning)
          {
            // Function 1 answer layout: 8-byte local FILETIME, 8-byte data tick, one byte each for
            // the current and maximum range, six 4-byte floats (Qw, T, Pabs, Pizb, Freq, PerPerc),
            // 4-byte alarm and warning codes, the serial number in UTF-16 followed by two zero
            // bytes, and the init date as an 8-byte OLE Automation double. For an 8-character
            // serial number that is 16 + 2 + 24 + 8 + 16 + 2 + 8 = 76 bytes.
            if (e.FunCode == 1)
            {
              SPU3_CurrentValues cv = null;
              // The copy is made while holding the lock on curValues, and the answer is then built
              // from the copy outside the lock.
              lock (m_Device_GFG_A_SPU3.curValues)
              {
                cv = new SPU3_CurrentValues(m_Device_GFG_A_SPU3.curValues);
              }

              GALDELIX.Convert8BytesBlock b = new GALDELIX.Convert8BytesBlock();
              int offset = e.AnswerDataOffset;
              b.SignedQWord0 = System.DateTime.Now.ToFileTime();
              b.WriteBytes_8(e.BufForAnswerData, offset, BytesOrder.AB_CD_EF_GH);    // AnyPC - PC  Big2LittleEndian		: DCBA
              offset += 8;
              b.SignedQWord0 = cv.DataTick_MS;
              b.WriteBytes_8(e.BufForAnswerData, offset, BytesOrder.AB_CD_EF_GH);  // AnyPC - PC		Big2LittleEndian		: DCBA
              offset += 8;

              // Both range values are truncated to one byte. A current range of 0 means a switch
              // is pending or has failed.
              e.BufForAnswerData[offset++] = (byte)mv_CurDiapason;
              e.BufForAnswerData[offset++] = (byte)mv_MaxDiapason;

              b.Float0 = (float)cv.Qw;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;
              b.Float0 = cv.T;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;
              b.Float0 = cv.Pabs;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;
              b.Float0 = cv.Pizb;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;
              b.Float0 = cv.Freq;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;
              b.Float0 = cv.PerPerc;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;
              b.DWord0 = cv.AlarmCode;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;
              b.DWord0 = cv.WarningCode;
              b.WriteBytes_4(e.BufForAnswerData, offset, BytesOrder.BA_DC);    // AnyPC - PC		Big2LittleEndian		: BADC
              offset += 4;

              // GetBytes returns the number of bytes written, two per UTF-16 code unit, so the
              // offset advances by twice the serial number's length.
              int _cnt = System.Text.Encoding.Unicode.GetBytes(m_spuInfoRef.SPUDeviceSN, 0, m_spuInfoRef.SPUDeviceSN.Length, e.BufForAnswerData, offset);
              offset += _cnt;
              e.BufForAnswerData[offset++] = 0;
              e.BufForAnswerData[offset++] = 0;

              b.Double0 = m_spuInfoRef.SPUInitDate.ToOADate();
              b.WriteBytes_8(e.BufForAnswerData, offset, BytesOrder.AB_CD_EF_GH);    // AnyPC - PC  Big2LittleEndian		: DCBA
              offset += 8;

              e.AnswerDataSize = offset - e.AnswerDataOffset;
              return;
            }   // if (e.FunCode == 1)
            // Function 2 takes a 1-based range number from the first request byte. It is refused
            // while a switch is in progress or when the number is outside 1 to mv_MaxDiapason, and
            // a successful answer carries no data.
            if (e.FunCode == 2)
            {
              if (!mv_ChangeDiapInProcess)
              {
                int newDiapNum = e.RcvData[e.RcvDataOffset];
                if (newDiapNum > 0 && newDiapNum <= mv_MaxDiapason)
                {
                  mv_CurDiapason = 0;
                  // Invoke blocks this thread until buttonToNewDiap_Impl has run on the UI thread,
                  // so the switch has already been started, or refused by that method's own
                  // checks, before the empty answer goes back.
                  var awaiter = this.Invoke(new ButtonToNewDiapDLG(buttonToNewDiap_Impl), sender, newDiapNum);
                  e.AnswerDataSize = 0;
                  return;
                }
                else
                  e.AnswerErrorStr = $"Диапазон {newDiapNum} не доступен";
              }
              else e.AnswerErrorStr = $"Выполняется переключение диапазонов";
            } // if (e.FunCode == 2)
            // Function 3: the first byte is the spline point count, followed by 8-byte records of
            // two floats (frequency, N) read in BA_DC order while a full 8 bytes remain. The count
            // must be between 32 and 64 inclusive. With checkBoxUseSplines checked, 10 pairs and a
            // count of 48 give an answer of 48 × 8 = 384 bytes once the write finishes.
            if (e.FunCode == 3 && e.RcvDataSize - e.RcvDataOffset > 0)
            {
              GALDELIX.Convert8BytesBlock b = new GALDELIX.Convert8BytesBlock();
              var offset = e.RcvDataOffset;
              RemoteCtrl_CalibrationDataIn cDataIn = new RemoteCtrl_CalibrationDataIn(e.RcvData[offset++]);
              for (; offset + 8 <= e.RcvDataSize + e.RcvDataOffset; offset += 8)
              {
                b.LoadBytes_4x(e.RcvData, offset, BytesOrder.BA_DC, BytesOrder.BA_DC);
                cDataIn.SrcCalibrationPoints.Add(new KeyValuePair<float, float>(b.Float0, b.Float1));
              }
              if (cDataIn.ResultLQMPointsQuantity >= 32 && cDataIn.ResultLQMPointsQuantity <= 64)
              {
                // The shared list is emptied before the UI write, so the wait below accepts only
                // points produced by this request.
                lock (m_DestDataPoints_shared)
                {
                  m_DestDataPoints_shared.Clear();
                }
                // Invoke returns once RcvCalibrationData_Impl has queued the first write. The
                // chained group writes finish later on the UI thread, and the final one fills the
                // shared list and pulses it.
                var awaiter = this.Invoke(new DlgOf_RcvCalibrationData(RcvCalibrationData_Impl), cDataIn);

                // Tries up to 15 rounds. Each round copies the points if they are present, and
                // otherwise waits up to one second for the pulse, so the answer is delayed by
                // about 15 seconds at most.
                offset = e.AnswerDataOffset;
                int cnt = 15;
                int cntCalibrPoints = 0;
                while (cnt-- > 0 && cntCalibrPoints == 0)
                {
                  lock (m_DestDataPoints_shared)
                  {
                    if (m_DestDataPoints_shared.Count > 0)
                    {
                      foreach (var p in m_DestDataPoints_shared)
                      {
                        b.Float0 = (float)p.Key;
                        b.Float1 = (float)p.Value;
                        b.WriteBytes_4x(e.BufForAnswerData, offset, BytesOrder.BA_DC, BytesOrder.BA_DC);
                        offset += 8;
                        cntCalibrPoints++;
                      }
                    }
                    else
                    {
                      if (Monitor.Wait(m_DestDataPoints_shared, 1000))
                      {
                        lock (m_DestDataPoints_shared)
                        {
                          if (m_DestDataPoints_shared.Count > 0)
                          {
                            foreach (var p in m_DestDataPoints_shared)
                            {
                              b.Float0 = (float)p.Key;
                              b.Float1 = (float)p.Value;
                              b.WriteBytes_4x(e.BufForAnswerData, offset, BytesOrder.BA_DC, BytesOrder.BA_DC);
                              offset += 8;
                              cntCalibrPoints++;
                            }
                          }
                        }
                      }
                    }
                  }
                }

                if (cntCalibrPoints != 0)
                {
                  e.AnswerDataSize = offset - e.AnswerDataOffset;
                  return;
                }
                else e.AnswerErrorStr = cnt <= 0 ? "Нет ответа от экранной формы" : "Калибровочная характеристика не записана в ИСП";
              }
              else
                e.AnswerErrorStr = "Количество точек ЛКА для интерполяции должно быть в диапазоне от 32 до 64";
            }
          }
          else
            e.AnswerErrorStr = "ИСП GFG не готов";
        }
        else
          e.AnswerErrorStr = "Внешнее управление заблокировано";
      }
      else
      {
        // Function codes other than 1 to 3 are rejected whatever the mode.
        e.AnswerErrorStr = $"Функция {e.FunCode} не поддерживается";
        return;
      }
    }

    private void UpdateTitle()
    {
    }

    /// <summary>
    /// Only a close started by the user asks for confirmation; other close reasons go ahead. After
    /// confirmation the timer, remote server and scheduler are told to stop. The UI thread then
    /// polls both for up to 100 × 100 ms, about 10 seconds, showing progress, and the form closes
    /// whether or not they have stopped.
    /// </summary>
    private void SPUCalibrateForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (e.CloseReason == CloseReason.UserClosing)
      {
        if (MessageBox.Show(@"Действительно завершить работу модуля калибровки?"
          , @"Необходимо подтвердить действие", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation ) == DialogResult.No)
          e.Cancel = true;
      }
      // Setting the flag before stopping makes the worker-thread handlers return without calling
      // Invoke while the UI thread is held in the wait loop below.
      mv_InvokeDisabled = !e.Cancel;

      if (mv_InvokeDisabled)
      {
        timer1.Stop();

        m_RemoteControlServer.BeginStop();

        m_IOSheduler.BeginStopSheduler(false);

        this.toolStripProgressBar1.Value = 0;
        this.toolStripProgressBar1.Visible = true;

        for (int i = 0; i < 100; i++)
        {
          if (m_IOSheduler.CheckStopped() && m_RemoteControlServer.CheckStopped())
            break;
          toolStripStatusLabel1.Text = "Ожидание завершения работы компонентов...";
          this.toolStripProgressBar1.Value = i;
          // Invalidate followed by Update repaints synchronously, because this loop holds the UI
          // thread and no messages are processed.
          this.Invalidate();
          this.Update();
          Thread.Sleep(100);
        }
        this.toolStripProgressBar1.Visible = false;
      }
    }

    #endregion // Обработчики событий

    #region Обработчики событий элементов управления

    private void buttonExit_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Adds one frequency sample to the 20-second window and judges stability. It then updates the
    /// frequency cell colour, the status text and, in Ready, whether accumulation may start. It
    /// returns the window mean when the statistics are valid and the mean is positive, otherwise
    /// NaN.
    /// </summary>
    private float UpdateFreqStateAndValues(float flowWork, long dataTick_MS)
    {
      float flowForCurMeas = float.NaN;

      // Clears the unstable-flow message only when that message is the one showing, so other
      // status texts survive.
      if (this.toolStripStatusLabel1.Text == Consts_SPUCommon.S_NonStableWorkFlow)
        this.toolStripStatusLabel1.Text = string.Empty;

      string strFreqWork = "F, Гц";
      Color backColor = Color.Transparent;

      // A NaN frequency or a pending range switch empties the window and returns before the
      // frequency cell is updated.
      if (float.IsNaN(flowWork) || mv_ChangeDiapInProcess)
      {
        m_flowValuesForCheckStable.Clear();   // если расхода нет, то никакие данные  не актуальны, сбрасываем кеш
        return flowForCurMeas; //установка не работает
      }

      bool isCorr_Statistic = false;
      if (flowWork >= 100f)
        strFreqWork = string.Format("F: {0:N1} Гц", flowWork);
      else
        strFreqWork = string.Format("F: {0:N2} Гц", flowWork);


      if (m_flowValuesForCheckStable.Count != 0)
      {
        long _delay_MS = dataTick_MS - 20000; // Ждём 20 секунд

        // Keys are sorted, so removal stops at the first tick newer than 20 seconds ago. With a
        // data tick of 100000, every entry at or below 80000 is dropped.
        for (int ii = 0; ii < m_flowValuesForCheckStable.Count; )
        {
          if (m_flowValuesForCheckStable.Keys[ii] > _delay_MS)
            break;
          m_flowValuesForCheckStable.RemoveAt(ii);
        }
      }
      // A repeated tick overwrites its earlier value instead of adding a second sample.
      m_flowValuesForCheckStable[dataTick_MS] = flowWork;

      isCorr_Statistic = StatInfoF_1.GetStatisticInfo(m_flowValuesForCheckStable.Values, m_MinimumPointsForAnalyz
        , ref m_StatInfoWorkFlow, calcSecondMoments: true);
      if (isCorr_Statistic && m_StatInfoWorkFlow.Mean > 0)
      {
        flowForCurMeas = m_StatInfoWorkFlow.Mean;
        // Stable means the relative spread is at most m_NonStableFlow_SqmDivMean_Max and both
        // outlier shares are below their 0.3 limits.
        if (m_StatInfoWorkFlow.Sqm / m_StatInfoWorkFlow.Mean <= m_NonStableFlow_SqmDivMean_Max
          && m_StatInfoWorkFlow.PartOf2sqm < m_NonStableFlow_PartOfSqm2_Max
          && m_StatInfoWorkFlow.PartOf2p5sqm < m_NonStableFlow_PartOfSqm2p5_Max)
        {
          backColor = Color.Green;
          if (this.mv_CurModuleState == ModuleState.Ready)
          {
            // This is the only place Start is enabled. It requires a manual mode (radioButton1 or
            // radioButton2) and parsed Tags for the reference flow and the measurement count,
            // while radioButton3 keeps Start off.
            if (!this.buttonStartAccumulation.Enabled)
            {
              if (this.radioButton1.Checked || this.radioButton2.Checked || this.radioButton3.Checked)
              {
                this.toolStripStatusLabel1.Text = "Частота САГ стабильна. Можно начать накопление";
                if (!this.radioButton3.Checked)
                {
                  this.buttonStartAccumulation.Enabled = this.textBox_EtalonFlow.Tag != null && this.textBox_QuantityOfPoints.Tag != null;
                  if (this.textBox_EtalonFlow.Tag == null || this.textBox_QuantityOfPoints.Tag == null)
                    this.toolStripStatusLabel1.Text = "Необходимо задать Qэт и кол-во замеров";
                }
              }
              else
              {
                this.toolStripStatusLabel1.Text = "Необходимо выбрать режим работы";
                this.buttonStartAccumulation.Enabled = false;
              }
            }
            else
            {
              if (this.radioButton3.Checked)
                this.buttonStartAccumulation.Enabled = false;
            }
          }
        }
        else
        {
          // Unstable windows still return the mean. Only the colour and message differ: yellow
          // below twice the limit, red at or above it.
          if ((m_StatInfoWorkFlow.Sqm / m_StatInfoWorkFlow.Mean) < (2 * m_NonStableFlow_SqmDivMean_Max))
          {
            backColor = Color.Yellow;
            this.toolStripStatusLabel1.Text = "Внимание! Нестабильность частоты САГ";
          }
          else
          {
            backColor = Color.Red;
            this.toolStripStatusLabel1.Text = "Частота САГ нестабильна. Калибровка невозможна!";
          }

          if (this.mv_CurModuleState == ModuleState.Ready && this.buttonStartAccumulation.Enabled)
            this.buttonStartAccumulation.Enabled = false;
        }
      }
      else
      {
        // Reached when there are too few samples or the mean is not positive. The cell turns grey
        // and, in Ready, Start stays disabled.
        backColor = Color.DarkGray;

        if (this.mv_CurModuleState == ModuleState.Ready)
        {
          this.buttonStartAccumulation.Enabled = false;
          this.toolStripStatusLabel1.Text = "Ожидание стабилизации частоты САГ...";
        }
      }

      toolStripStatusLabelQw.Text = strFreqWork;
      toolStripStatusLabelQw.BackColor = backColor;

      return flowForCurMeas;
    }

    /// <summary>
    /// Appends a (frequency, N) row. The raw numbers go into the cell Tags, and N is shown with
    /// about 8 significant digits. Write and the spline-count box are then re-evaluated against
    /// C_MinCalibrationPointsCnt, and the new row index is returned.
    /// </summary>
    private int AddNewCalibrationPointToTable(double freq, double N)
    {
      int rn = this.dataGridView2.Rows.Add(freq, GetFloatFormattedValue(N, 8));
      this.dataGridView2[0, rn].Tag = freq;
      this.dataGridView2[1, rn].Tag = N;
      if (this.dataGridView2.ColumnCount > 2)
      {
        this.dataGridView2[2, rn].Value = GetFloatFormattedValue(N, 8);
        this.dataGridView2[1, rn].Tag = N;
      }

      this.buttonWrite.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt;
      this.textBox1.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt && this.checkBoxUseSplines.Checked;

      return rn;
    }

    #region DataSendedOrReceived...

    /// <summary>
    /// Runs on an I/O thread. Invoke blocks the thread until the UI has passed the data to the log
    /// window, and the call is skipped once the form is disposed or closing.
    /// </summary>
    private void m_MasterDev_DataSendedOrReceived_THR1_Invoke(object sender, GALDELIX.DataIO.DataSendedOrReceivedEventArgs args)
    {
      if (this.Disposing || this.IsDisposed || mv_InvokeDisabled)
        return;

      DataSendedOrReceivedDLG _Invoke = new GALDELIX.DataIO.DataSendedOrReceivedDLG(m_MasterDev_DataSendedOrReceived_THR1_Impl);
      var awaiter = this.Invoke(_Invoke, sender, args);
    }

    /// <summary>
    /// Forwards to the log window only while it exists. A disposed window is forgotten, so later
    /// events stop touching it.
    /// </summary>
    private void m_MasterDev_DataSendedOrReceived_THR1_Impl(object sender, GALDELIX.DataIO.DataSendedOrReceivedEventArgs args)
    {
      if (m_FormViewIOOperations != null)
      {
        if (m_FormViewIOOperations.Disposing || m_FormViewIOOperations.IsDisposed || mv_InvokeDisabled)
        {
          m_FormViewIOOperations = null;
          return;
        }
        m_FormViewIOOperations.AddInfo_SendedReceivedData(args);
      }
    }

    #endregion // DataSendedOrReceived...

    #region IOChannel...

    /// <summary>
    /// Same marshalling pattern as the data events, applied to channel state changes.
    /// </summary>
    private void m_MasterDev_IOChannelStateChanged_THR1_Invoke(object sender, GALDELIX.DataIO.IOChannelStateChangedEventArgs args)
    {
      if (this.Disposing || this.IsDisposed || mv_InvokeDisabled)
        return;

      IOChannelStateChangedDLG _Invoke = new GALDELIX.DataIO.IOChannelStateChangedDLG(m_MasterDev_IOChannelStateChanged_THR1_Impl);
      var awaiter = this.Invoke(_Invoke, sender, args);
    }

    private void m_MasterDev_IOChannelStateChanged_THR1_Impl(object sender, GALDELIX.DataIO.IOChannelStateChangedEventArgs args)
    {
      if (m_FormViewIOOperations != null)
      {
        if (m_FormViewIOOperations.Disposing || m_FormViewIOOperations.IsDisposed || mv_InvokeDisabled)
        {
          m_FormViewIOOperations = null;
          return;
        }
        m_FormViewIOOperations.AddInfo_IOChannelStateChanged(args);
      }
    }

    #endregion // IOChannel...

    #region MasterDev_TransactionDone...

    /// <summary>
    /// Called on the scheduler's transaction thread for every finished transaction. It marshals
    /// synchronously to m_MasterDev_TransactionDone_THR2_Impl unless the form is gone or closing.
    /// </summary>
    private void m_MasterDev_TransactionDone_THR2_Invoke(object sender, GALDELIX.DataIO.TransactionCompletedEventArgs args)
    {
      if (this.Disposing || this.IsDisposed || mv_InvokeDisabled)
        return;

      GALDELIX.DataIO.TransactionDoneEventDLG _Invoke = new GALDELIX.DataIO.TransactionDoneEventDLG(m_MasterDev_TransactionDone_THR2_Impl);
      var awaiter = this.Invoke(_Invoke, sender, args);
    }

    /// <summary>
    /// Central reaction to device I/O, run on the UI thread. Completed high-priority tasks finish
    /// range switches and advance the calibration-table write chain. Completed reads of the
    /// current-values group drive the state machine, stability check and accumulation, and the
    /// device state then sets the status strip.
    /// </summary>
    private void m_MasterDev_TransactionDone_THR2_Impl(object sender, GALDELIX.DataIO.TransactionCompletedEventArgs args)
    {
      // Transactions for other targets are ignored.
      if (!object.ReferenceEquals(args.Target, m_Device_GFG_A_SPU3))
        return;

      if (args.TrObject is GALDELIX.DataIO.HighPriorityTask && args.TrResult == GALDELIX.DataIO.TransactionResult.Done)
      {
        // A finished range switch resets the switch flag and the stability window. The range
        // label, the prev/next buttons and mv_CurDiapason then follow the task's own
        // LastTransactionResult, and the task's Tag carries the target SingleDiapasonInfo.
        var tr0 = args.TrObject as Device_GFGA_443_SPU3.GFGA_443_HPTask_SetDiapason;
        if (tr0 != null)
        {
          this.mv_ChangeDiapInProcess = false;

          buttonPrevDiap.Enabled = false;
          buttonNextDiap.Enabled = false;
          this.m_flowValuesForCheckStable.Clear();

          if (tr0.LastTransactionResult == TransactionResult.Done)
          {
            var diap = tr0.Tag as SingleDiapasonInfo;
            this.m_CurDiapInfo = diap;
            if (diap != null)
              labelCurDiap.Text = string.Format("{0:N3}-{1:N3} м³/ч", diap.DiapBegin, diap.DiapEnd);
            else
              labelCurDiap.Text = "???";
            // Index 0 disables Prev and the last index disables Next. For example, with 3 ranges
            // and index 1 both buttons are enabled and mv_CurDiapason becomes 2.
            var curDiapIndex = m_diapsInfo.IndexOf(diap);
            buttonPrevDiap.Enabled = curDiapIndex >= 1;
            buttonNextDiap.Enabled = curDiapIndex < (m_diapsInfo.Count - 1);

            mv_CurDiapason = m_diapsInfo.IndexOf(diap) + 1;
          }
          else
          {
            labelCurDiap.Text = "Неизв.";
            mv_CurDiapason = 0;
          }

          this.toolStripStatusLabel1.Text = "Выберите режим и диапазон. Затем начните калибровку";
        }
        var tr1_singleVar = args.TrObject as HPTask_WriteSingleVariable;
        var tr1_groupVars = args.TrObject as HPTask_WriteGroupOfVariables;
        // First link of the write chain. The point-count variable has been written, so the first
        // group receives values 0 to 31 of the prepared array, and the same Tag tuple travels with
        // each task.
        if (tr1_singleVar != null && object.ReferenceEquals(tr1_singleVar.VarToWrite, this.m_Device_GFG_A_SPU3.ApproximationPointsVariable))
        {
          Tuple<GFG_A_SPU3_SingleDiapCalibrData, object[]> _DataForWrite =
            tr1_singleVar.Tag as Tuple<GFG_A_SPU3_SingleDiapCalibrData, object[]>;

          if (_DataForWrite != null)
          {
            object[] values = new object[32];
            for (int i = 0; i < 32; i++)
              values[i] = _DataForWrite.Item2[i];
            var v1 = new HPTask_WriteGroupOfVariables(m_Device_GFG_A_SPU3, _DataForWrite.Item1.GrpsArray[0], values, tag: tr1_singleVar.Tag);
            HighPriorityTask tmpTask = v1;
            m_Device_GFG_A_SPU3.m_PacketShedulerRef.AddHighPriorityTask_NonCopy(ref tmpTask);
          }

        }  // if (tr1_singleVar != null)
        // Later links: the position of the finished group in GrpsArray selects the next group,
        // which receives values starting at 32 × index. For example, after group 2 the next task
        // writes group 3 with values 96 to 127.
        if (tr1_groupVars != null && tr1_groupVars.Tag is Tuple<GFG_A_SPU3_SingleDiapCalibrData, object[]>)
        {
          Tuple<GFG_A_SPU3_SingleDiapCalibrData, object[]> _DataForWrite =
            tr1_groupVars.Tag as Tuple<GFG_A_SPU3_SingleDiapCalibrData, object[]>;
          if (_DataForWrite != null)
          {
            int wrIndex = Array.IndexOf(_DataForWrite.Item1.GrpsArray, tr1_groupVars.GrpToWrite);
            // A group that is not found in the tuple's array ends the chain with an error message
            // and re-enables Write.
            if (wrIndex < 0)
            {
              System.Windows.Forms.MessageBox.Show("Неизвестная ошибка");
              this.buttonWrite.Enabled = true;
            }
            else
            {
              if (wrIndex < _DataForWrite.Item1.GrpsArray.Length - 1)
              {
                wrIndex++;
                object[] values = new object[32];
                for (int i = 0; i < 32; i++)
                  values[i] = _DataForWrite.Item2[32 * wrIndex + i];
                var v1 = new HPTask_WriteGroupOfVariables(m_Device_GFG_A_SPU3, _DataForWrite.Item1.GrpsArray[wrIndex], values, tag: tr1_groupVars.Tag);
                HighPriorityTask tmpTask = v1;
                m_Device_GFG_A_SPU3.m_PacketShedulerRef.AddHighPriorityTask_NonCopy(ref tmpTask);
              }
              else
              {
                // The last group has been written, so Write is re-enabled. When Write's Tag holds
                // the point list, that list is copied into the shared list and the waiting remote
                // request is pulsed.
                this.buttonWrite.Enabled = true;
                this.toolStripStatusLabel1.Text = "Запись завершена";

                if (this.buttonWrite.Tag is SortedList<double, double>)
                {
                  SortedList<double, double> _sdp = (SortedList<double, double>)this.buttonWrite.Tag;

                  lock (m_DestDataPoints_shared)
                  {
                    m_DestDataPoints_shared.Clear();
                    foreach (var p in _sdp)
                      m_DestDataPoints_shared.Add(p.Key, p.Value);

                    Monitor.Pulse(m_DestDataPoints_shared);
                  }
                }
                else
                  System.Windows.Forms.MessageBox.Show("Запись завершена");
              }
            }
          }

          // View follows Write, so both become available again only after the chain ends.
          this.buttonViewCalibrationPoints.Enabled = this.buttonWrite.Enabled;
        } // if (tr1_groupVars != null)  Запись таблицы аппроксимации
      }

      // A completed read of the current-values group.
      if (object.ReferenceEquals(args.TrObject, m_Device_GFG_A_SPU3.CV_grp) && args.TrResult == TransactionResult.Done)
      {
        m_Device_GFG_A_SPU3.UpdateCVInExtContainer(this.gfg_cv);
        // WaitIspInit only advances to WaitIspReady here. Ready and DataAccumulation check
        // stability on every read.
        switch (this.mv_CurModuleState)
        {
          case ModuleState.WaitIspInit:
            SwitchToNewMode(ModuleState.WaitIspReady);
            break;
          case ModuleState.Ready:
            UpdateFreqStateAndValues(this.gfg_cv.Freq, this.gfg_cv.DataTick_MS);
            break;
          case ModuleState.DataAccumulation:
            UpdateFreqStateAndValues(this.gfg_cv.Freq, this.gfg_cv.DataTick_MS);

            // A sample is added only when dataGridView1.Tag holds an accumulator, the measurement
            // count is positive and the reference flow is parsed.
            CVDataCalibrationAccumulator cvdca = this.dataGridView1.Tag as CVDataCalibrationAccumulator;
            double QEt = this.textBox_EtalonFlow.Tag is double ? (double)this.textBox_EtalonFlow.Tag : double.NaN;
            int cnt = this.textBox_QuantityOfPoints.Tag is int ? (int)this.textBox_QuantityOfPoints.Tag : 0;
            if (cvdca != null && cnt > 0 && !double.IsNaN(QEt))
            {
              if (radioButton1.Checked)
              {
                double Kk = 1.0;
                if (this.textBox_QKorrKoeff.Tag is double)
                  Kk = (double)this.textBox_QKorrKoeff.Tag;
                // Nozzle mode scales the reference flow by sqrt((273.15 + T) / 293.15) times the
                // correction factor. At T = 40 °C and Kk = 1, a nozzle flow of 10 m³/h becomes
                // about 10.34 m³/h.
                QEt *= Math.Sqrt((273.15 + this.gfg_cv.T) / 293.15) * Kk;
              }

              cvdca.AddNewMeasData(QEt, this.gfg_cv);
              // The progress bar appears with the first sample.
              if (cvdca.AccumulatedData.Count == 1)
              {
                this.toolStripProgressBar1.Value = 0;
                this.toolStripProgressBar1.Visible = true;
              }
              // Rows 0 to 2 are rewritten with the running minimum, maximum and mean, and each
              // sample is appended below them.
              this.dataGridView1.Rows[0].SetValues(cvdca.MinValues.QwEt, cvdca.MinValues.T, cvdca.MinValues.Freq, cvdca.MinValues.AlarmCode);
              this.dataGridView1.Rows[1].SetValues(cvdca.MaxValues.QwEt, cvdca.MaxValues.T, cvdca.MaxValues.Freq, cvdca.MaxValues.AlarmCode);
              this.dataGridView1.Rows[2].SetValues(cvdca.MeanValues.QwEt, cvdca.MeanValues.T, cvdca.MeanValues.Freq, cvdca.MeanValues.AlarmCode);
              this.dataGridView1.Rows.Add(QEt, this.gfg_cv.T, this.gfg_cv.Freq, this.gfg_cv.AlarmCode);

              // Progress in percent: 15 samples out of 30 give 50.
              this.toolStripProgressBar1.Value = (int)(100.0f * cvdca.AccumulatedData.Count / cnt);
              // When the count is reached, the accumulator is dropped. If the mean frequency is
              // positive, a table point is added with N = mean reference flow / mean frequency,
              // for example 10.0 / 50.0 = 0.2.
              if (cvdca.AccumulatedData.Count >= cnt)
              {
                this.toolStripProgressBar1.Visible = false;
                this.dataGridView1.Tag = null;
                if (cvdca.MeanValues.Freq > 0)
                {
                  double cvdcnt = cvdca.MeanValues.QwEt / cvdca.MeanValues.Freq;
                  this.AddNewCalibrationPointToTable(cvdca.MeanValues.Freq, cvdcnt);
                }

                SwitchToNewMode(ModuleState.Ready); 
              } //if (cvdca.AccumulatedData.Count >= cnt)
            } //if (cvdca != null && cnt > 0 && !Double.IsNaN(QEt))

            break;
        }

        // The alarm check runs only for a connected device that has produced a data tick, and the
        // alarm code is masked before it is tested.
        if (m_Device_GFG_A_SPU3.DeviceState != SlaveDeviceState.NotConnected
          && m_Device_GFG_A_SPU3.DeviceState != SlaveDeviceState.Undefined
          && this.gfg_cv.DataTick_MS > 0)
        {
          var cod_E = this.gfg_cv.WarningCode; 
          var cod_En = cod_E & SPU_33.Consts_Forms.S_ISPWarningsMask;
          var cod_A = this.gfg_cv.AlarmCode;
          var cod_An = cod_A & SPU_33.Consts_Forms.S_ISPAlarmsMask;
          // With no masked alarm the form enters Ready, unless it is accumulating. If no mode is
          // chosen yet, external control is selected, and its CheckedChanged handler enables
          // remote control.
          if (cod_An == 0)
          {
            if (this.mv_CurModuleState != ModuleState.DataAccumulation)
              SwitchToNewMode(ModuleState.Ready);

            this.toolStripStatusLabel2.BackColor = cod_An == 0 ? this.BackColor : S_DeviceBadColor;
            if (cod_An == 0 && !radioButton1.Checked && !radioButton2.Checked && !radioButton3.Checked)
              this.radioButton3.Checked = true;
          }
          else if (cod_An != 0)
          {
            // Any masked alarm drops the form back to WaitIspReady, which locks the mode buttons.
            // The full alarm code is shown as 8 hex digits, so 16 appears as 00000010.
            SwitchToNewMode(ModuleState.WaitIspReady);
            toolStripStatusLabel2.Text = string.Format("НС ПР: код {0:X8}", this.gfg_cv.AlarmCode);
          }
        }
        else
        {
          this.toolStripStatusLabel2.Text = string.Empty;
          this.toolStripStatusLabel1.Text = "Ожидание готовности ПР...";
          this.toolStripStatusLabel2.BackColor = this.BackColor;
        }
      }
      {  // Контроль состояния ИСП GFG
        // Runs after every transaction for this device. NotConnected uses M_ChannelReady to tell a
        // lost channel from a silent device, and the other listed states set their own colour and
        // text. Ready_AllOK leaves the labels as they were set above.
        switch (m_Device_GFG_A_SPU3.DeviceState)
        {
          case SlaveDeviceState.NotConnected:
            this.toolStripStatusLabel2.BackColor = Color.DarkGray;
            toolStripStatusLabel1.Text = m_IOSheduler.M_ChannelReady ? "Нет связи с ПР" : "Канал связи с ПР разорван";
            break;
          case SlaveDeviceState.Undefined:
            this.toolStripStatusLabel2.BackColor = Color.Gray;
            toolStripStatusLabel1.Text = string.Empty;
            break;
          case SlaveDeviceState.ReadyWithIOWarning:
            this.toolStripStatusLabel1.Text = "Неполадки в канале связи с ПР";
            this.toolStripStatusLabel2.BackColor = S_DeviceIOWarningColor;
            break;
          case SlaveDeviceState.ReadyWithProtoExcep:
            this.toolStripStatusLabel2.BackColor = S_DeviceIOWarningColor;
            this.toolStripStatusLabel1.Text = "Ошибка";
            break;
        }
      }
    }

    #endregion // MasterDev_TransactionDone...

    /// <summary>
    /// Raised off the UI thread by BatteryControl. It is forwarded synchronously unless the form is
    /// disposed or closing, or the device was never created.
    /// </summary>
    private void m_BatteryControl_BatteryStateInfoChanged_THR_Invoke(object sender, int chargingBattsCnt, int dischargingBattsCnt, int allBattsCnt)
    {
      if (this.Disposing || this.IsDisposed)
        return;
      if (this.IsDisposed)
        return; 
      if (m_Device_GFG_A_SPU3 != null && !mv_InvokeDisabled)
      {
        BatteryStateInfoChanged_DLG _Invoke = new BatteryStateInfoChanged_DLG(m_BatteryControl_BatteryStateInfoChanged_THR_Impl);
        var awaiter = this.Invoke(_Invoke, sender, chargingBattsCnt, dischargingBattsCnt, allBattsCnt);
      }
    }

    /// <summary>
    /// Shows the first battery's charge with a letter: power on at 100% or more gives П, power on
    /// below 100% gives З, and power off gives Р, for example 85%:З. The label is then enabled only
    /// while the device is Ready_AllOK, whatever the battery branch chose.
    /// </summary>
    private void m_BatteryControl_BatteryStateInfoChanged_THR_Impl(object sender, int chargingBattsCnt, int dischargingBattsCnt, int allBattsCnt)
    {
      if(mv_InvokeDisabled && this.Disposing)
        return;
      if (this.IsDisposed)
        return; 
      BatteryControl bc = (BatteryControl)sender;

      bc.UpdateTargetInfo(m_MainBattsList);
      string chargingMode = "?";
      if (m_MainBattsList.Count > 0)
      {
        if (m_MainBattsList[0].IsPowerOn)
        {
          chargingMode = m_MainBattsList[0].EstimatedChargeRemaining >= 100 ? "П" : "З" ;
        }
        else
          chargingMode = "Р";

        toolStripStatusLabelACB.Enabled = true;
        toolStripStatusLabelACB.Text = string.Format("{0}%:{1}", m_MainBattsList[0].EstimatedChargeRemaining, chargingMode);
        toolStripStatusLabelACB.ToolTipText = m_MainBattsList[0].BatteryStatus.ToString();
      }
      else
      {
        toolStripStatusLabelACB.Enabled = false;
        toolStripStatusLabelACB.Text = string.Empty;
      }

      if (m_Device_GFG_A_SPU3 != null && m_Device_GFG_A_SPU3.DeviceState == SlaveDeviceState.Ready_AllOK)
      { 
        if (!toolStripStatusLabelACB.Enabled)
          toolStripStatusLabelACB.Enabled = true;
      }
      else
      {
        if (toolStripStatusLabelACB.Enabled)
          toolStripStatusLabelACB.Enabled = false;
      }
    }

    #endregion // Обработчики событий элементов управления

    #region Управление режимом работы и поведением органов управления

    /// <summary>
    /// Shared by the three mode buttons; it acts only for the newly checked one, and the
    /// correction-factor box is enabled only for radioButton1. radioButton3 hands control to remote
    /// clients: the manual inputs are disabled and their Tags cleared, so Start cannot be enabled.
    /// The other modes switch remote control off, relabel the reference-flow input and re-parse the
    /// boxes.
    /// </summary>
    private void radioButtonX_CheckedChanged(object sender, EventArgs e)
    {
      RadioButton rbSender = (RadioButton)sender;
      if (rbSender.Checked)
      {
        this.textBox_QKorrKoeff.Enabled = object.ReferenceEquals(rbSender, this.radioButton1);
        this.label4.Enabled = object.ReferenceEquals(rbSender, this.radioButton1);

        if (object.ReferenceEquals(rbSender, this.radioButton3))
        {
          this.groupBox2.Enabled = false;
          this.textBox_QuantityOfPoints.Enabled = false;
          this.textBox_EtalonFlow.Enabled = false;
          this.textBox_QuantityOfPoints.Tag = null;
          this.textBox_EtalonFlow.Tag = null;

          this.mv_RemoteControlEnable = true;
        }
        else
        {
          this.mv_RemoteControlEnable = false;
          this.groupBox2.Enabled = true;
          this.label1.Enabled = true;
          this.label3.Enabled = true;
          if (object.ReferenceEquals(rbSender, this.radioButton1))
          {
            this.label3.Text = "Сопла: Q, м³/ч";
            this.toolTip1.SetToolTip(this.textBox_EtalonFlow, "Суммарный калиброванный расход по соплам");
          }
          else
          {
            this.label3.Text = "Эт. расход, м³/ч";
            this.toolTip1.SetToolTip(this.textBox_EtalonFlow, "Эталонный рабочий расход");
          }
          this.textBox_QuantityOfPoints.Enabled = true;
          this.textBox_EtalonFlow.Enabled = true;

          // Re-parsing is needed because an earlier selection of radioButton3 nulled the Tags
          // without changing the text.
          textBox_QuantityOfPoints_TextChanged(this.textBox_QuantityOfPoints, EventArgs.Empty);
          textBox_EtalonFlow_TextChanged(this.textBox_EtalonFlow, EventArgs.Empty);
          textBox_EtalonFlow_TextChanged(this.textBox_QKorrKoeff, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Applies the control states for the target mode and records it. Ready reconfigures only on an
    /// actual transition, because the transaction handler requests Ready on every alarm-free read.
    /// </summary>
    private void SwitchToNewMode(ModuleState newMode)
    {
      var oldMode = this.mv_CurModuleState;
      switch (newMode)
      {
        case ModuleState.Undefined:
        case ModuleState.WaitIspInit:
        case ModuleState.WaitIspReady:
          this.radioButton1.Enabled = false;
          this.radioButton2.Enabled = false;
          this.radioButton3.Enabled = false;
          this.groupBox2.Enabled = false;
          break;
        case ModuleState.Ready:
          if (oldMode != newMode)
          {
            this.radioButton1.Enabled = true;
            this.radioButton2.Enabled = true;
            this.radioButton3.Enabled = true;
            this.groupBox2.Enabled = true;
            label2.Enabled = true;
            labelCurDiap.Enabled = true;

            // Write, View and the spline-count box follow the table size. Start stays off until
            // UpdateFreqStateAndValues finds the flow stable.
            this.buttonWrite.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt;
            buttonViewCalibrationPoints.Enabled = this.buttonWrite.Enabled;
            this.textBox1.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt && this.checkBoxUseSplines.Checked;
            this.buttonStartAccumulation.Enabled = false;
            this.buttonStopAccumulation.Enabled = false;
            // Returning from accumulation keeps the stability window, so Start can be re-enabled
            // at the next read without waiting for another full window.
            if (oldMode != ModuleState.DataAccumulation)
              this.m_flowValuesForCheckStable.Clear();

            // First Ready without a current range: with several ranges, a switch to the last range
            // in the list starts, and m_CurDiapInfo is set when it completes. A single range is
            // taken directly.
            if (m_CurDiapInfo == null && m_diapsInfo != null &&m_diapsInfo.Count > 0)
            {
              if (m_diapsInfo.Count > 1)
              {
                buttonPrevDiap.Enabled = false;
                buttonNextDiap.Enabled = false;

                mv_ChangeDiapInProcess = true;
                this.labelCurDiap.Text = "Смена диапазона...";
                m_Device_GFG_A_SPU3.BeginSwitchToDiapason(
                  m_diapsInfo.Last(),
                  null,
                  this.m_spuInfoRef.GetValvesOperationTime_sec()
                  );
              }
              else
              {
                this.m_CurDiapInfo = m_diapsInfo[0];
              }
            }
            this.textBox_EtalonFlow.Enabled = true;
            this.textBox_QuantityOfPoints.Enabled = true;
            this.textBox_QKorrKoeff.Enabled = true;
          }
          break;
        case ModuleState.DataAccumulation:
          this.buttonStartAccumulation.Enabled = false;
          this.buttonStopAccumulation.Enabled = true;
          this.textBox_EtalonFlow.Enabled = false;
          this.textBox_QuantityOfPoints.Enabled = false;
          this.textBox_QKorrKoeff.Enabled = false;

          this.buttonWrite.Enabled = false;
          this.buttonViewCalibrationPoints.Enabled = false;
          break;
      }

      mv_CurModuleState = newMode;
      UpdateTitle();
    }

    /// <summary>
    /// Runs every second (Interval 1000) and acts only while the device is Ready_AllOK. During
    /// accumulation with a non-empty table it locks the mode buttons, and in Ready with an empty
    /// table it unlocks them again.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
      if (mv_InvokeDisabled)
        return;
      if (m_Device_GFG_A_SPU3.DeviceState == SlaveDeviceState.Ready_AllOK)
      {
        if (this.radioButton1.Enabled && this.mv_CurModuleState == ModuleState.DataAccumulation && this.dataGridView2.RowCount != 0)
        {
          radioButton1.Enabled = false;
          radioButton2.Enabled = false;
          radioButton3.Enabled = false;
        }
        if (this.mv_CurModuleState == ModuleState.Ready && this.dataGridView2.RowCount == 0 && ! this.radioButton1.Enabled)
        {
          this.radioButton1.Enabled = true;
          this.radioButton2.Enabled = true;
          this.radioButton3.Enabled = true;
        }
      }
    }

    /// <summary>
    /// Shows a lock image on any disabled Button or RadioButton and removes it when the control is
    /// enabled. It is wired to EnabledChanged of the action buttons and the mode buttons.
    /// </summary>
    private void buttons_EnabledChanged(object sender, EventArgs e)
    {
      if (sender is Button)
      {
        Button btSender = (Button)sender;
        if (btSender.Enabled)
          btSender.Image = null;
        else
          btSender.Image = global::SPUDBModule.Properties.Resources.Lock_1410802110;

      }
      if (sender is RadioButton)
      {
        RadioButton btSender = (RadioButton)sender;
        if (btSender.Enabled)
          btSender.Image = null;
        else
          btSender.Image = global::SPUDBModule.Properties.Resources.Lock_1410802110;
      }
    }

    /// <summary>
    /// Moves one range down for buttonPrevDiap and one range up for buttonNextDiap, staying within
    /// the list bounds. It needs a current range and more than one range. The window is cleared,
    /// and Start and both switch buttons stay disabled until the switch completes in the
    /// transaction handler.
    /// </summary>
    private void buttonPrevOrNextDiap_Click(object sender, EventArgs e)
    {
      if ((m_CurDiapInfo != null) && (m_diapsInfo != null) && (m_diapsInfo.Count > 1))
      {
        // switchToNextDiap is true for buttonPrevDiap and selects the lower index.
        bool switchToNextDiap = object.ReferenceEquals(sender, buttonPrevDiap);
        int curDiapIndex = m_diapsInfo.IndexOf(m_CurDiapInfo);
        int diapIndexForSwitch = switchToNextDiap ? curDiapIndex - 1 : curDiapIndex + 1;
        if (diapIndexForSwitch >= 0 && diapIndexForSwitch < m_diapsInfo.Count)
        {
          m_flowValuesForCheckStable.Clear();
          buttonStartAccumulation.Enabled = false;
          buttonPrevDiap.Enabled = false;
          buttonNextDiap.Enabled = false;

          mv_ChangeDiapInProcess = true;
          labelCurDiap.Text = string.Format("Переход {0}→{1}", curDiapIndex + 1, diapIndexForSwitch + 1);
          this.toolStripStatusLabel1.Text = string.Format("Смена диапазона с {0} на {1}", curDiapIndex + 1, diapIndexForSwitch + 1);
          mv_CurDiapason = 0;
          m_Device_GFG_A_SPU3.BeginSwitchToDiapason(
            m_diapsInfo[diapIndexForSwitch],
            null,
            this.m_spuInfoRef.GetValvesOperationTime_sec()
            );
        }
      }
    }

    /// <summary>
    /// UI-thread side of remote function 2. newDiapNum is 1-based, so range 3 selects
    /// m_diapsInfo[2]. The method repeats the checks of buttonPrevOrNextDiap_Click, so nothing
    /// happens before a first range is current or when there is a single range.
    /// </summary>
    private void buttonToNewDiap_Impl(object sender, int newDiapNum)
    {
      if ((m_CurDiapInfo != null) && (m_diapsInfo != null) && (m_diapsInfo.Count > 1) && (newDiapNum > 0 && newDiapNum <= m_diapsInfo.Count))
      {
        m_flowValuesForCheckStable.Clear();
        buttonStartAccumulation.Enabled = false;
        buttonPrevDiap.Enabled = false;
        buttonNextDiap.Enabled = false;
        mv_ChangeDiapInProcess = true;
        labelCurDiap.Text = string.Format("Переход на диапазон {0}", newDiapNum);
        this.toolStripStatusLabel1.Text = "Внешнее управление. " + labelCurDiap.Text;
        mv_CurDiapason = 0;
        m_Device_GFG_A_SPU3.BeginSwitchToDiapason(
          m_diapsInfo[newDiapNum - 1],
          null,
          this.m_spuInfoRef.GetValvesOperationTime_sec()
          );
      }
    }

    /// <summary>
    /// Switches mode first, which locks the inputs and Write, then prepares three highlighted
    /// summary rows. An accumulator already in Tag is kept, and a new one is created only when Tag
    /// is empty.
    /// </summary>
    private void buttonStartAccumulation_Click(object sender, EventArgs e)
    {
      SwitchToNewMode(ModuleState.DataAccumulation);
      // Setting RowCount to 3 trims sample rows left from an earlier point and keeps the minimum,
      // maximum and mean rows.
      this.dataGridView1.RowCount = 3;
      for (int i = 0; i < this.dataGridView1.RowCount; i++)
        this.dataGridView1.Rows[i].DefaultCellStyle.BackColor = Color.GreenYellow;
      if (this.dataGridView1.Tag == null)
        this.dataGridView1.Tag = new CVDataCalibrationAccumulator();
    }

    /// <summary>
    /// Abandons the current point: no table entry is added and the samples are discarded.
    /// </summary>
    private void buttonStopAccumulation_Click(object sender, EventArgs e)
    {
      this.toolStripProgressBar1.Visible = false;
      this.dataGridView1.Tag = null;
      this.dataGridView1.Rows.Clear();
      SwitchToNewMode(ModuleState.Ready);
    }

    #endregion // Управление режимом работы и поведением органов управления

    #region Настройка параметров процесса калибровки

    /// <summary>
    /// Used by the reference-flow and correction boxes. It accepts a comma or a dot as the decimal
    /// separator, so "1,0" parses to 1.0 and is stored in Tag. Text that does not parse turns the
    /// box yellow and nulls Tag.
    /// </summary>
    private void textBox_EtalonFlow_TextChanged(object sender, EventArgs e)
    {
      TextBox txtSender = (TextBox)sender;
      double vT = 0;
      if(double.TryParse( txtSender.Text.Replace(',','.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out vT))
      {
        txtSender.Tag = vT;
        txtSender.BackColor = Color.FromArgb(0xff, 0x80, 0x00);
      }
      else
      {
        txtSender.BackColor = Color.Yellow;
        txtSender.Tag = null;
      }
    }

    /// <summary>
    /// Used by the measurement-count and spline-count boxes. Tag receives the integer only when it
    /// is at least C_MinCalibrationPointsCnt, so "30" is accepted, while "4" leaves Tag null and
    /// turns the box red.
    /// </summary>
    private void textBox_QuantityOfPoints_TextChanged(object sender, EventArgs e)
    {
      TextBox txtSender = (TextBox)sender;
      int vT = 0;
      if (int.TryParse(txtSender.Text, out vT) && vT >= C_MinCalibrationPointsCnt)
      {
        txtSender.Tag = vT;
        txtSender.BackColor = Color.FromArgb(0xff, 0x80, 0x00);
      }
      else
      {
        txtSender.BackColor = Color.Red;
        txtSender.Tag = null;
      }
    }

    #endregion // Настройка параметров процесса калибровки

    #region Режим записи калибровки

    /// <summary>
    /// Deleting a row through the grid needs confirmation, and No is the default button.
    /// </summary>
    private void dataGridView2_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
    {
      if (System.Windows.Forms.MessageBox.Show("Действительно удалить точку калибровки?"
        , "Необходимо подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation
        , MessageBoxDefaultButton.Button2) == DialogResult.No)
      {
        e.Cancel = true;
        return;
      }

      this.buttonWrite.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt;
      buttonViewCalibrationPoints.Enabled = this.buttonWrite.Enabled; 
      buttonViewCalibrationPoints.Enabled = this.buttonWrite.Enabled;
    }

    /// <summary>
    /// Collects the table into sorted (frequency, N) pairs, optionally spline-expands them, pads
    /// them to 64 entries and starts the write chain handled in
    /// m_MasterDev_TransactionDone_THR2_Impl. With splines checked, the point count comes from
    /// textBox1, and text that does not parse skips the whole write. Otherwise the count is the
    /// number of distinct source frequencies.
    /// </summary>
    private void buttonWrite_Click(object sender, EventArgs e)
    {
      int ptsCnt = C_MinCalibrationPointsCnt;
      if ((this.checkBoxUseSplines.Checked ? int.TryParse(this.textBox1.Text, out ptsCnt) : true) && this.dataGridView2.RowCount > 0)
      {
        SortedList<double, double> destPoints = new SortedList<double, double>();
        SortedList<double, double> srcPoints = new SortedList<double, double>();
        for (int i = 0; i < this.dataGridView2.RowCount; i++)
        {
          double? vfreq = null;
          double? vN   = null;
          // Tag holds a float or a double: edited frequencies are stored as float, and accumulated
          // points and edited N values as double. The text is parsed only when a Tag is missing.
          if (this.dataGridView2[0, i].Tag is float)
            vfreq = (double)(float)this.dataGridView2[0, i].Tag;
          if (this.dataGridView2[1, i].Tag is float)
            vN    = (double)(float)this.dataGridView2[1, i].Tag;

          if (this.dataGridView2[0, i].Tag is double)
            vfreq = (double)this.dataGridView2[0, i].Tag;
          if (this.dataGridView2[1, i].Tag is double)
            vN    = (double)this.dataGridView2[1, i].Tag;
          // Points are sorted by frequency, and a repeated frequency keeps the later row's N.
          if (vfreq != null && vN != null)
            srcPoints[vfreq.Value] = vN.Value;
          else
          {
            double df, dn;
            if (this.dataGridView2[0, i].Value != null && this.dataGridView2[1, i].Value != null
              && double.TryParse(this.dataGridView2[0, i].Value.ToString().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out df)
              && double.TryParse(this.dataGridView2[1, i].Value.ToString().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dn))
            {
              srcPoints[df] = dn;
            }
          }
        }
        // Expansion happens only when the requested count exceeds the source count. Asking for
        // fewer points sends the source points unchanged.
        if (this.checkBoxUseSplines.Checked && ptsCnt > srcPoints.Count)
          ExpandDataPoints_SplineA(srcPoints, destPoints, ptsCnt);
        else
        {
          ptsCnt = srcPoints.Count;
          for (int i = 0; i < srcPoints.Count; i++)
            destPoints.Add(srcPoints.Keys[i], srcPoints.Values[i]);
        }
        // Proceeds only if the point list has exactly the requested count.
        if (destPoints.Count == ptsCnt)
        {
          // Without a known current range, the first range's calibration groups are used.
          int diapIndex = m_CurDiapInfo != null && m_diapsInfo != null ? m_diapsInfo.IndexOf(m_CurDiapInfo) : -1;
          if (diapIndex < 0) diapIndex = 0;
          // Padding beyond the real points: each extra point is 10 Hz above the previous one and
          // has twice the last N. For 48 points ending at 120 Hz, the 16 extra points run from 130
          // to 280 Hz.
          double _Freq = destPoints.Keys.Last();
          double _Count = destPoints.Values.Last() * 2;
          int prevCnt = destPoints.Count;
          while (destPoints.Count < 64)
          {
            _Freq += 10.0;
            destPoints.Add(_Freq, _Count);
          }
          this.buttonWrite.Tag = destPoints;


          var sdCalibrData = m_Device_GFG_A_SPU3.DiapsCalibrationGroups[diapIndex];
          // 192 values in three blocks of 64: frequencies as float, then N, then N again. The
          // chain writes them 32 at a time.
          object[] _DataToWrite = new object[64*3]; 
          for (int i = 0; i < 64; i++)
          {
            _DataToWrite[i] = (float)destPoints.Keys[i];
            float vv        = (float)destPoints.Values[i];
            _DataToWrite[64 + i] = vv;
            _DataToWrite[128 + i] = vv;
          }
          Tuple<GFG_A_SPU3_SingleDiapCalibrData, object[]> _dataForWrite
            = new Tuple<GFG_A_SPU3_SingleDiapCalibrData, object[]>(sdCalibrData, _DataToWrite);
          // The chain starts by writing the real point count, before padding, to the
          // approximation-points variable. The tuple in the tag carries the groups and values to
          // the later links.
          var v1 = new HPTask_WriteSingleVariable(m_Device_GFG_A_SPU3, m_Device_GFG_A_SPU3.ApproximationPointsVariable
            , Convert.ToUInt32(ptsCnt), null, null, null, tag: _dataForWrite);
          HighPriorityTask tmpTask = v1;
          m_Device_GFG_A_SPU3.m_PacketShedulerRef.AddHighPriorityTask_NonCopy(ref tmpTask);

          // Write and View stay off until the last group write completes.
          this.buttonWrite.Enabled = false;
          buttonViewCalibrationPoints.Enabled = false;

          // The list is trimmed in place, so the list kept in buttonWrite.Tag, and later handed to
          // a remote caller, holds only the real points.
          while (destPoints.Count > prevCnt)   // оставляем уникальные точки
            destPoints.RemoveAt(prevCnt);
        }
        else
        {
          if (destPoints.Count == 0)
            MessageBox.Show("Недостаточно точек калибровки");
          else
            MessageBox.Show(string.Format("Несовпадение кол-ва точек аппроксимации: нужно {0}, вычислено {1}", ptsCnt, destPoints.Count));
        }
      }
    }

    /// <summary>
    /// Builds an ALGLIB Akima spline through the source points and inserts evenly spaced
    /// interpolated points between neighbours until resultPointsQuantity points exist. The source
    /// points are kept unchanged, and each interval receives at most (new / n) + 1 extra points.
    /// </summary>
    private void ExpandDataPoints_SplineA(SortedList<double, double> srcPoints, SortedList<double, double> destPoints, int resultPointsQuantity)
    {
      destPoints.Clear();
      for (int i = 0; i < resultPointsQuantity && i < srcPoints.Count; i++)
      {
        destPoints[srcPoints.Keys[i]] = srcPoints.Values[i];
      }
      if (srcPoints.Count < resultPointsQuantity)
      {
        double[] xx = new double[srcPoints.Count];
        double[] yy = new double[srcPoints.Count];
        srcPoints.Keys.CopyTo(xx, 0);
        srcPoints.Values.CopyTo(yy, 0);

        spline1d.spline1dinterpolant pp = default(spline1d.spline1dinterpolant);

        spline1d.spline1dbuildakima(xx, yy, xx.Length, ref pp);
        int newpicksQuantity = resultPointsQuantity - xx.Length;
        // For example, 10 source points and 48 wanted give 38 new points, so 4 per interval. 9
        // intervals give 36, which leaves 46 points after the loop.
        int picksFromLRange = (newpicksQuantity / xx.Length) + 1;
        if (picksFromLRange < 1)
          picksFromLRange = 1;
        double dX = 0;
        for (int i = 0; i < xx.Length - 1 && destPoints.Count < resultPointsQuantity; i++)
        {
          // Near the end, the per-interval count shrinks to the number of points still missing.
          if ((resultPointsQuantity - destPoints.Count) < picksFromLRange)
            picksFromLRange = resultPointsQuantity - destPoints.Count;
          // Dividing into picks + 1 steps places the new points strictly inside the interval. With
          // 4 picks on 10 to 15 Hz they land at 11, 12, 13 and 14.
          dX = (xx[i + 1] - xx[i]) / (picksFromLRange + 1);
          double xj = xx[i] + dX;
          // The check against xx[i + 1] stops the loop if rounding would reach the right
          // neighbour.
          for (int j = 0; xj < xx[i + 1] && j < picksFromLRange; j++)
          {
            double yj = spline1d.spline1dcalc(ref pp, xj);
            if (destPoints.Count >= resultPointsQuantity)
              break;
            destPoints.Add(xj, yj);
            xj += dX;
          }
        }
        // The remaining points go into the gap between the last interpolated point and the final
        // source point, using the last interval's step. In the 10-to-48 example, the two missing
        // points split that gap into thirds.
        if (destPoints.Count < resultPointsQuantity && dX > 0)
        {
          picksFromLRange = resultPointsQuantity - destPoints.Count;
          double x0 = xx[xx.Length - 1];
          double xPRev = x0 - dX;
          dX = (x0 - xPRev) / (picksFromLRange + 1);
          double xj = xPRev + dX;
          for (int j = 0; xj < x0 && j < picksFromLRange; j++)
          {
            double yj = spline1d.spline1dcalc(ref pp, xj);
            if (destPoints.Count >= resultPointsQuantity)
              break ;
            destPoints.Add(xj, yj);
            xj += dX;
          }
        }
      }
    }

    /// <summary>
    /// Shows the table in FormViewCalibrationData, spline-expanded when splines are checked and
    /// textBox1 asks for more points than the table has, and passes the source frequencies along.
    /// It needs a valid textBox1 Tag and at least C_MinCalibrationPointsCnt distinct points.
    /// </summary>
    private void buttonViewCalibrationPoints_Click(object sender, EventArgs e)
    {
      if (this.textBox1.Tag is int && this.dataGridView2.RowCount > 0)
      {
        int ptsCnt = (int)this.textBox1.Tag;
        SortedList<double, double> destPoints = new SortedList<double, double>();
        SortedList<double, double> srcPoints = new SortedList<double, double>();
        for (int i = 0; i < this.dataGridView2.RowCount; i++)
        {
          double? dt1 = null;
          double? dt2 = null;
          if (this.dataGridView2[0, i].Tag is float)
            dt1 = (double)(float)this.dataGridView2[0, i].Tag;
          if (this.dataGridView2[0, i].Tag is double)
            dt1 = (double)this.dataGridView2[0, i].Tag;
          if (this.dataGridView2[1, i].Tag is float)
            dt2 = (double)(float)this.dataGridView2[1, i].Tag;
          if (this.dataGridView2[1, i].Tag is double)
            dt2 = (double)this.dataGridView2[1, i].Tag;
          if (dt1 == null || dt2 == null)
          {
            double df, dn;
            if (this.dataGridView2[0, i].Value != null && this.dataGridView2[1, i].Value != null
              && double.TryParse(this.dataGridView2[0, i].Value.ToString().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out df)
              && double.TryParse(this.dataGridView2[1, i].Value.ToString().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dn))
            {
              dt1 = df;
              dt2 = dn;
            }
          }
          if (dt1 != null && dt2 != null)
            srcPoints[dt1.Value] = dt2.Value;
        }
        if (srcPoints.Count >= C_MinCalibrationPointsCnt)
        {
          if (this.checkBoxUseSplines.Checked && ptsCnt > srcPoints.Count)
            ExpandDataPoints_SplineA(srcPoints, destPoints, ptsCnt);
          else
          {
            // Without expansion, the count box is rewritten to the actual number of points.
            this.textBox1.Text = srcPoints.Count.ToString();
            for (int i = 0; i < srcPoints.Count; i++)
              destPoints.Add(srcPoints.Keys[i], srcPoints.Values[i]);
            ptsCnt = srcPoints.Count;
          }
          if (destPoints.Count == ptsCnt)
          {
            FormViewCalibrationData _FormViewCalibrationData = new FormViewCalibrationData(destPoints, srcPoints.Keys);
            _FormViewCalibrationData.ShowDialog();
            _FormViewCalibrationData.Dispose();
          }
          else
            MessageBox.Show(string.Format("Несовпадение кол-ва точек аппроксимации: нужно {0}, вычислено {1}", ptsCnt, destPoints.Count));
        }
        else
          MessageBox.Show("Недостаточно точек калибровки");
      }
    }

    /// <summary>
    /// An edit of frequency or N is refused until the text parses as a number with a comma or a
    /// dot, which keeps the user in the cell.
    /// </summary>
    private void dataGridView2_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
      bool isValid = true;
      if (e.ColumnIndex == 0 || e.ColumnIndex == 1)
      {
        double vN;
        isValid = e.FormattedValue != null && double.TryParse(e.FormattedValue.ToString().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out vN);
        e.Cancel = !isValid;
      }
    }


    /// <summary>
    /// After validation the parsed value goes to Tag, as a float for frequency and a double for N.
    /// Writing and viewing read this Tag first.
    /// </summary>
    private void dataGridView2_CellValidated(object sender, DataGridViewCellEventArgs e)
    {
      bool isValid = true;
      DataGridView dgv = (DataGridView)sender;
      if (e.ColumnIndex == 0 || e.ColumnIndex == 1)
      {
        double vN = 0;
        object eevInvariant = dgv[e.ColumnIndex, e.RowIndex].EditedFormattedValue;
        isValid = (eevInvariant != null) && double.TryParse(eevInvariant.ToString().Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out vN);
        if (isValid)
          if (e.ColumnIndex == 0)
            dgv[e.ColumnIndex, e.RowIndex].Tag = (float)vN;
          else
            dgv[e.ColumnIndex, e.RowIndex].Tag = vN;
      }
    }

    /// <summary>
    /// Delete is offered only when a cell is selected.
    /// </summary>
    private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
    {
      ContextMenuStrip cms = sender as ContextMenuStrip;
      if (cms != null && cms.SourceControl is DataGridView)
      { 
        DataGridView dgv = (DataGridView)cms.SourceControl;
        toolStripMenuItem2.Enabled = dgv.SelectedCells != null && dgv.SelectedCells.Count > 0;
      }
    }

    /// <summary>
    /// Removes the row of the first selected cell, then re-evaluates Write, View and the
    /// spline-count box.
    /// </summary>
    private void toolStripMenuItem2_Click(object sender, EventArgs e)
    {
      DataGridView dgv = this.dataGridView2;
      if (dgv.SelectedCells != null && dgv.SelectedCells.Count > 0)
      {
        dgv.Rows.RemoveAt(dgv.SelectedCells[0].RowIndex);

        this.buttonWrite.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt;
        this.textBox1.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt && this.checkBoxUseSplines.Checked;
        buttonViewCalibrationPoints.Enabled = this.buttonWrite.Enabled;
      }
    }

    /// <summary>
    /// Appends a copy of the selected row, including its Tags, or a 0.0/0.0 row when nothing is
    /// selected. The copy has the same frequency, so writing keeps a single N for that frequency
    /// until one of the rows is edited.
    /// </summary>
    private void toolStripMenuItem1_Click(object sender, EventArgs e)
    {
      DataGridView dgv = this.dataGridView2;
      string s1 = "0.0", s2 = "0.0";
      object v1 = 0f, v2 = 0.0;
      if (dgv.SelectedCells != null && dgv.SelectedCells.Count > 0)
      {
        int rn = dgv.SelectedCells[0].RowIndex;
        if (dgv[0, rn].Value != null)
        {
          s1 = dgv[0, rn].Value.ToString();
          v1 = dgv[0, rn].Tag;
        }
        if (dgv[1, rn].Value != null)
        {
          s2 = dgv[1, rn].Value.ToString();
          v2 = dgv[1, rn].Tag;
        }
      }
      int nr = dgv.Rows.Add(s1, s2);
      dgv[0, nr].Tag = v1;
      dgv[1, nr].Tag = v2;

      this.buttonWrite.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt;
      this.textBox1.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt && this.checkBoxUseSplines.Checked;
      buttonViewCalibrationPoints.Enabled = this.buttonWrite.Enabled;
    }

    private void dataGridView2_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
    }

    /// <summary>
    /// The spline-count box is usable only with splines checked and enough table rows.
    /// </summary>
    private void checkBoxUseSplines_CheckedChanged(object sender, EventArgs e)
    {
      this.textBox1.Enabled = this.dataGridView2.RowCount >= C_MinCalibrationPointsCnt && this.checkBoxUseSplines.Checked;
    }

    #endregion // Режим записи калибровки

    #region Windows Form Designer generated code

    /// <summary>
    /// Disposes only the designer components. The scheduler and the remote server are stopped in
    /// FormClosing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout and event wiring. The code relies on these defaults: 30 measurements per
    /// point, 48 spline points, a correction factor of "1,0", a timer interval of 1000 ms, and
    /// Write and the range-switch buttons disabled at start.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripStatusLabelQw = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
      this.toolStripStatusLabelACB = new System.Windows.Forms.ToolStripStatusLabel();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.buttonExit = new System.Windows.Forms.Button();
      this.radioButton3 = new System.Windows.Forms.RadioButton();
      this.radioButton2 = new System.Windows.Forms.RadioButton();
      this.radioButton1 = new System.Windows.Forms.RadioButton();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.labelCurDiap = new System.Windows.Forms.Label();
      this.textBox_QKorrKoeff = new System.Windows.Forms.TextBox();
      this.textBox_EtalonFlow = new System.Windows.Forms.TextBox();
      this.textBox_QuantityOfPoints = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.buttonNextDiap = new System.Windows.Forms.Button();
      this.buttonPrevDiap = new System.Windows.Forms.Button();
      this.buttonWrite = new System.Windows.Forms.Button();
      this.labelFormHeader = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.buttonViewCalibrationPoints = new System.Windows.Forms.Button();
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.buttonStartAccumulation = new System.Windows.Forms.Button();
      this.buttonStopAccumulation = new System.Windows.Forms.Button();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.dataGridView1 = new System.Windows.Forms.DataGridView();
      this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.groupBox4 = new System.Windows.Forms.GroupBox();
      this.dataGridView2 = new System.Windows.Forms.DataGridView();
      this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.checkBoxUseSplines = new System.Windows.Forms.CheckBox();
      this.statusStrip1.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.panel1.SuspendLayout();
      this.groupBox3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
      this.groupBox4.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).BeginInit();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // statusStrip1
      // 
      this.statusStrip1.Font = new System.Drawing.Font("Segoe UI", 16F);
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabelQw,
            this.toolStripProgressBar1,
            this.toolStripStatusLabelACB});
      this.statusStrip1.Location = new System.Drawing.Point(0, 627);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(1264, 39);
      this.statusStrip1.SizingGrip = false;
      this.statusStrip1.TabIndex = 0;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // toolStripStatusLabel1
      // 
      this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
      this.toolStripStatusLabel1.Size = new System.Drawing.Size(742, 34);
      this.toolStripStatusLabel1.Spring = true;
      this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // toolStripStatusLabel2
      // 
      this.toolStripStatusLabel2.AutoSize = false;
      this.toolStripStatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
      this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
      this.toolStripStatusLabel2.Size = new System.Drawing.Size(250, 34);
      this.toolStripStatusLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // toolStripStatusLabelQw
      // 
      this.toolStripStatusLabelQw.AutoSize = false;
      this.toolStripStatusLabelQw.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
      this.toolStripStatusLabelQw.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripStatusLabelQw.Name = "toolStripStatusLabelQw";
      this.toolStripStatusLabelQw.Size = new System.Drawing.Size(200, 34);
      // 
      // toolStripProgressBar1
      // 
      this.toolStripProgressBar1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripProgressBar1.Name = "toolStripProgressBar1";
      this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 33);
      this.toolStripProgressBar1.Step = 5;
      this.toolStripProgressBar1.Visible = false;
      // 
      // toolStripStatusLabelACB
      // 
      this.toolStripStatusLabelACB.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
      this.toolStripStatusLabelACB.Name = "toolStripStatusLabelACB";
      this.toolStripStatusLabelACB.Size = new System.Drawing.Size(57, 34);
      this.toolStripStatusLabelACB.Text = "АКБ";
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 4;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 220F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 246F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 312F));
      this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.groupBox2, 0, 2);
      this.tableLayoutPanel1.Controls.Add(this.buttonWrite, 3, 4);
      this.tableLayoutPanel1.Controls.Add(this.labelFormHeader, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.panel1, 3, 3);
      this.tableLayoutPanel1.Controls.Add(this.buttonStartAccumulation, 0, 4);
      this.tableLayoutPanel1.Controls.Add(this.buttonStopAccumulation, 1, 4);
      this.tableLayoutPanel1.Controls.Add(this.groupBox3, 2, 0);
      this.tableLayoutPanel1.Controls.Add(this.groupBox4, 3, 0);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 5;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 193F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 229F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 113F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.Size = new System.Drawing.Size(1264, 627);
      this.tableLayoutPanel1.TabIndex = 1;
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tableLayoutPanel1.SetColumnSpan(this.groupBox1, 2);
      this.groupBox1.Controls.Add(this.buttonExit);
      this.groupBox1.Controls.Add(this.radioButton3);
      this.groupBox1.Controls.Add(this.radioButton2);
      this.groupBox1.Controls.Add(this.radioButton1);
      this.groupBox1.Location = new System.Drawing.Point(3, 38);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(460, 187);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Режимы калибровки";
      // 
      // buttonExit
      // 
      this.buttonExit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonExit.FlatAppearance.BorderColor = System.Drawing.Color.SaddleBrown;
      this.buttonExit.FlatAppearance.BorderSize = 2;
      this.buttonExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonExit.Image = global::SPUDBModule.Properties.Resources.Exit_1410802226;
      this.buttonExit.Location = new System.Drawing.Point(312, 37);
      this.buttonExit.Name = "buttonExit";
      this.buttonExit.Size = new System.Drawing.Size(143, 144);
      this.buttonExit.TabIndex = 4;
      this.buttonExit.Text = "Выход";
      this.buttonExit.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      this.buttonExit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.buttonExit.UseVisualStyleBackColor = false;
      this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
      // 
      // radioButton3
      // 
      this.radioButton3.Appearance = System.Windows.Forms.Appearance.Button;
      this.radioButton3.Location = new System.Drawing.Point(9, 135);
      this.radioButton3.Name = "radioButton3";
      this.radioButton3.Size = new System.Drawing.Size(297, 45);
      this.radioButton3.TabIndex = 0;
      this.radioButton3.Text = "Внешнее упр.";
      this.radioButton3.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.toolTip1.SetToolTip(this.radioButton3, "Установка предоставляет доступ другим программам к текущим значениям Q,T,P,F, Коды НС и калибровочным таблицам");
      this.radioButton3.UseVisualStyleBackColor = true;
      this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButtonX_CheckedChanged);
      this.radioButton3.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      // 
      // radioButton2
      // 
      this.radioButton2.Appearance = System.Windows.Forms.Appearance.Button;
      this.radioButton2.Location = new System.Drawing.Point(9, 86);
      this.radioButton2.Name = "radioButton2";
      this.radioButton2.Size = new System.Drawing.Size(297, 45);
      this.radioButton2.TabIndex = 0;
      this.radioButton2.Text = "По расходу";
      this.radioButton2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.toolTip1.SetToolTip(this.radioButton2, "Эталонный расход задаётся как условно-постоянный параметр");
      this.radioButton2.UseVisualStyleBackColor = true;
      this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButtonX_CheckedChanged);
      this.radioButton2.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      // 
      // radioButton1
      // 
      this.radioButton1.Appearance = System.Windows.Forms.Appearance.Button;
      this.radioButton1.Location = new System.Drawing.Point(9, 37);
      this.radioButton1.Name = "radioButton1";
      this.radioButton1.Size = new System.Drawing.Size(297, 45);
      this.radioButton1.TabIndex = 0;
      this.radioButton1.Text = "По соплам";
      this.radioButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.toolTip1.SetToolTip(this.radioButton1, "Эталонный расход вычисляется по введённому расходу по соплам и температуре среды в СПУ-3");
      this.radioButton1.UseVisualStyleBackColor = true;
      this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButtonX_CheckedChanged);
      this.radioButton1.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      // 
      // groupBox2
      // 
      this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tableLayoutPanel1.SetColumnSpan(this.groupBox2, 2);
      this.groupBox2.Controls.Add(this.labelCurDiap);
      this.groupBox2.Controls.Add(this.textBox_QKorrKoeff);
      this.groupBox2.Controls.Add(this.textBox_EtalonFlow);
      this.groupBox2.Controls.Add(this.textBox_QuantityOfPoints);
      this.groupBox2.Controls.Add(this.label2);
      this.groupBox2.Controls.Add(this.label4);
      this.groupBox2.Controls.Add(this.label3);
      this.groupBox2.Controls.Add(this.label1);
      this.groupBox2.Controls.Add(this.buttonNextDiap);
      this.groupBox2.Controls.Add(this.buttonPrevDiap);
      this.groupBox2.Enabled = false;
      this.groupBox2.Location = new System.Drawing.Point(3, 231);
      this.groupBox2.Name = "groupBox2";
      this.tableLayoutPanel1.SetRowSpan(this.groupBox2, 2);
      this.groupBox2.Size = new System.Drawing.Size(460, 336);
      this.groupBox2.TabIndex = 1;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Управление калибровкой";
      // 
      // labelCurDiap
      // 
      this.labelCurDiap.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.labelCurDiap.Enabled = false;
      this.labelCurDiap.Location = new System.Drawing.Point(116, 38);
      this.labelCurDiap.Name = "labelCurDiap";
      this.labelCurDiap.Size = new System.Drawing.Size(338, 42);
      this.labelCurDiap.TabIndex = 4;
      this.labelCurDiap.Text = "0,015-0,35 м³/ч";
      this.labelCurDiap.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // textBox_QKorrKoeff
      // 
      this.textBox_QKorrKoeff.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.textBox_QKorrKoeff.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.textBox_QKorrKoeff.Enabled = false;
      this.textBox_QKorrKoeff.Location = new System.Drawing.Point(286, 296);
      this.textBox_QKorrKoeff.Name = "textBox_QKorrKoeff";
      this.textBox_QKorrKoeff.Size = new System.Drawing.Size(165, 31);
      this.textBox_QKorrKoeff.TabIndex = 2;
      this.textBox_QKorrKoeff.Text = "1,0";
      this.textBox_QKorrKoeff.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.toolTip1.SetToolTip(this.textBox_QKorrKoeff, "Коррекция по перепаду давления и влажности воздуха");
      this.textBox_QKorrKoeff.TextChanged += new System.EventHandler(this.textBox_EtalonFlow_TextChanged);
      // 
      // textBox_EtalonFlow
      // 
      this.textBox_EtalonFlow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.textBox_EtalonFlow.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.textBox_EtalonFlow.Enabled = false;
      this.textBox_EtalonFlow.Location = new System.Drawing.Point(320, 257);
      this.textBox_EtalonFlow.Name = "textBox_EtalonFlow";
      this.textBox_EtalonFlow.Size = new System.Drawing.Size(131, 31);
      this.textBox_EtalonFlow.TabIndex = 2;
      this.textBox_EtalonFlow.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.textBox_EtalonFlow.TextChanged += new System.EventHandler(this.textBox_EtalonFlow_TextChanged);
      // 
      // textBox_QuantityOfPoints
      // 
      this.textBox_QuantityOfPoints.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.textBox_QuantityOfPoints.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.textBox_QuantityOfPoints.Enabled = false;
      this.textBox_QuantityOfPoints.Location = new System.Drawing.Point(361, 218);
      this.textBox_QuantityOfPoints.Name = "textBox_QuantityOfPoints";
      this.textBox_QuantityOfPoints.Size = new System.Drawing.Size(90, 31);
      this.textBox_QuantityOfPoints.TabIndex = 2;
      this.textBox_QuantityOfPoints.Text = "30";
      this.textBox_QuantityOfPoints.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.toolTip1.SetToolTip(this.textBox_QuantityOfPoints, "Кол-во измерений для текущей точки калибровки (не менее 10)");
      this.textBox_QuantityOfPoints.TextChanged += new System.EventHandler(this.textBox_QuantityOfPoints_TextChanged);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Enabled = false;
      this.label2.Location = new System.Drawing.Point(1, 43);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(88, 31);
      this.label2.TabIndex = 1;
      this.label2.Text = "Диап.";
      this.toolTip1.SetToolTip(this.label2, "Текущий диапазон");
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Enabled = false;
      this.label4.Location = new System.Drawing.Point(3, 295);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(234, 31);
      this.label4.TabIndex = 1;
      this.label4.Text = "Доп. поправка (*)";
      this.toolTip1.SetToolTip(this.label4, "Коррекция по перепаду давления и влажности воздуха");
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Enabled = false;
      this.label3.Location = new System.Drawing.Point(2, 257);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(243, 31);
      this.label3.TabIndex = 1;
      this.label3.Text = "Этал. расход, м³/ч";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Enabled = false;
      this.label1.Location = new System.Drawing.Point(2, 220);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(270, 31);
      this.label1.TabIndex = 1;
      this.label1.Text = "Измерений на точку";
      this.toolTip1.SetToolTip(this.label1, "Кол-во измерений для текущей точки калибровки");
      // 
      // buttonNextDiap
      // 
      this.buttonNextDiap.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonNextDiap.Enabled = false;
      this.buttonNextDiap.FlatAppearance.BorderColor = System.Drawing.Color.SaddleBrown;
      this.buttonNextDiap.FlatAppearance.BorderSize = 2;
      this.buttonNextDiap.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonNextDiap.FlatAppearance.MouseOverBackColor = System.Drawing.Color.OrangeRed;
      this.buttonNextDiap.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonNextDiap.Location = new System.Drawing.Point(6, 152);
      this.buttonNextDiap.Name = "buttonNextDiap";
      this.buttonNextDiap.Size = new System.Drawing.Size(448, 61);
      this.buttonNextDiap.TabIndex = 0;
      this.buttonNextDiap.Text = "След. диапазон";
      this.buttonNextDiap.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.buttonNextDiap.UseVisualStyleBackColor = false;
      this.buttonNextDiap.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      this.buttonNextDiap.Click += new System.EventHandler(this.buttonPrevOrNextDiap_Click);
      // 
      // buttonPrevDiap
      // 
      this.buttonPrevDiap.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonPrevDiap.Enabled = false;
      this.buttonPrevDiap.FlatAppearance.BorderColor = System.Drawing.Color.SaddleBrown;
      this.buttonPrevDiap.FlatAppearance.BorderSize = 2;
      this.buttonPrevDiap.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonPrevDiap.FlatAppearance.MouseOverBackColor = System.Drawing.Color.OrangeRed;
      this.buttonPrevDiap.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonPrevDiap.Location = new System.Drawing.Point(6, 86);
      this.buttonPrevDiap.Name = "buttonPrevDiap";
      this.buttonPrevDiap.Size = new System.Drawing.Size(448, 61);
      this.buttonPrevDiap.TabIndex = 0;
      this.buttonPrevDiap.Text = "Пред. диапазон";
      this.buttonPrevDiap.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.buttonPrevDiap.UseVisualStyleBackColor = false;
      this.buttonPrevDiap.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      this.buttonPrevDiap.Click += new System.EventHandler(this.buttonPrevOrNextDiap_Click);
      // 
      // buttonWrite
      // 
      this.buttonWrite.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonWrite.AutoEllipsis = true;
      this.buttonWrite.BackColor = System.Drawing.Color.Tomato;
      this.buttonWrite.Enabled = false;
      this.buttonWrite.FlatAppearance.BorderColor = System.Drawing.Color.Maroon;
      this.buttonWrite.FlatAppearance.BorderSize = 2;
      this.buttonWrite.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Tomato;
      this.buttonWrite.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Firebrick;
      this.buttonWrite.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonWrite.Location = new System.Drawing.Point(955, 573);
      this.buttonWrite.Name = "buttonWrite";
      this.buttonWrite.Size = new System.Drawing.Size(306, 54);
      this.buttonWrite.TabIndex = 3;
      this.buttonWrite.Text = "Запись в ИСП";
      this.buttonWrite.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.buttonWrite.UseVisualStyleBackColor = false;
      this.buttonWrite.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      this.buttonWrite.Click += new System.EventHandler(this.buttonWrite_Click);
      // 
      // labelFormHeader
      // 
      this.labelFormHeader.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.labelFormHeader.AutoSize = true;
      this.tableLayoutPanel1.SetColumnSpan(this.labelFormHeader, 2);
      this.labelFormHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.labelFormHeader.Location = new System.Drawing.Point(3, 0);
      this.labelFormHeader.Name = "labelFormHeader";
      this.labelFormHeader.Size = new System.Drawing.Size(460, 35);
      this.labelFormHeader.TabIndex = 5;
      this.labelFormHeader.Text = "Калибровка СПУ-3";
      this.labelFormHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // panel1
      // 
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panel1.Controls.Add(this.checkBoxUseSplines);
      this.panel1.Controls.Add(this.buttonViewCalibrationPoints);
      this.panel1.Controls.Add(this.textBox1);
      this.panel1.Location = new System.Drawing.Point(955, 460);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(306, 107);
      this.panel1.TabIndex = 6;
      // 
      // buttonViewCalibrationPoints
      // 
      this.buttonViewCalibrationPoints.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonViewCalibrationPoints.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.buttonViewCalibrationPoints.FlatAppearance.BorderColor = System.Drawing.Color.SaddleBrown;
      this.buttonViewCalibrationPoints.FlatAppearance.BorderSize = 2;
      this.buttonViewCalibrationPoints.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Tomato;
      this.buttonViewCalibrationPoints.FlatAppearance.MouseOverBackColor = System.Drawing.Color.OrangeRed;
      this.buttonViewCalibrationPoints.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonViewCalibrationPoints.Location = new System.Drawing.Point(0, 53);
      this.buttonViewCalibrationPoints.Name = "buttonViewCalibrationPoints";
      this.buttonViewCalibrationPoints.Size = new System.Drawing.Size(306, 54);
      this.buttonViewCalibrationPoints.TabIndex = 5;
      this.buttonViewCalibrationPoints.Text = "Просмотр";
      this.buttonViewCalibrationPoints.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.buttonViewCalibrationPoints.UseVisualStyleBackColor = false;
      this.buttonViewCalibrationPoints.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      this.buttonViewCalibrationPoints.Click += new System.EventHandler(this.buttonViewCalibrationPoints_Click);
      // 
      // textBox1
      // 
      this.textBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.textBox1.Enabled = false;
      this.textBox1.Location = new System.Drawing.Point(218, 11);
      this.textBox1.Name = "textBox1";
      this.textBox1.Size = new System.Drawing.Size(79, 31);
      this.textBox1.TabIndex = 2;
      this.textBox1.Text = "48";
      this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.textBox1.TextChanged += new System.EventHandler(this.textBox_QuantityOfPoints_TextChanged);
      // 
      // buttonStartAccumulation
      // 
      this.buttonStartAccumulation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonStartAccumulation.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonStartAccumulation.FlatAppearance.BorderColor = System.Drawing.Color.SaddleBrown;
      this.buttonStartAccumulation.FlatAppearance.BorderSize = 2;
      this.buttonStartAccumulation.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Green;
      this.buttonStartAccumulation.FlatAppearance.MouseOverBackColor = System.Drawing.Color.OrangeRed;
      this.buttonStartAccumulation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonStartAccumulation.Location = new System.Drawing.Point(3, 573);
      this.buttonStartAccumulation.Name = "buttonStartAccumulation";
      this.buttonStartAccumulation.Size = new System.Drawing.Size(214, 54);
      this.buttonStartAccumulation.TabIndex = 0;
      this.buttonStartAccumulation.Text = "Пуск";
      this.buttonStartAccumulation.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.buttonStartAccumulation.UseVisualStyleBackColor = false;
      this.buttonStartAccumulation.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      this.buttonStartAccumulation.Click += new System.EventHandler(this.buttonStartAccumulation_Click);
      // 
      // buttonStopAccumulation
      // 
      this.buttonStopAccumulation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonStopAccumulation.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
      this.buttonStopAccumulation.FlatAppearance.BorderColor = System.Drawing.Color.SaddleBrown;
      this.buttonStopAccumulation.FlatAppearance.BorderSize = 2;
      this.buttonStopAccumulation.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Tomato;
      this.buttonStopAccumulation.FlatAppearance.MouseOverBackColor = System.Drawing.Color.OrangeRed;
      this.buttonStopAccumulation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonStopAccumulation.Location = new System.Drawing.Point(223, 573);
      this.buttonStopAccumulation.Name = "buttonStopAccumulation";
      this.buttonStopAccumulation.Size = new System.Drawing.Size(240, 54);
      this.buttonStopAccumulation.TabIndex = 0;
      this.buttonStopAccumulation.Text = "Стоп";
      this.buttonStopAccumulation.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.buttonStopAccumulation.UseVisualStyleBackColor = false;
      this.buttonStopAccumulation.EnabledChanged += new System.EventHandler(this.buttons_EnabledChanged);
      this.buttonStopAccumulation.Click += new System.EventHandler(this.buttonStopAccumulation_Click);
      // 
      // groupBox3
      // 
      this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox3.Controls.Add(this.dataGridView1);
      this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.groupBox3.Location = new System.Drawing.Point(469, 3);
      this.groupBox3.Name = "groupBox3";
      this.tableLayoutPanel1.SetRowSpan(this.groupBox3, 5);
      this.groupBox3.Size = new System.Drawing.Size(480, 624);
      this.groupBox3.TabIndex = 3;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "Текущая точка калибровки";
      // 
      // dataGridView1
      // 
      this.dataGridView1.AllowUserToAddRows = false;
      this.dataGridView1.AllowUserToDeleteRows = false;
      this.dataGridView1.AllowUserToResizeColumns = false;
      this.dataGridView1.AllowUserToResizeRows = false;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4});
      this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dataGridView1.Location = new System.Drawing.Point(3, 25);
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.ReadOnly = true;
      this.dataGridView1.RowHeadersVisible = false;
      this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.dataGridView1.Size = new System.Drawing.Size(474, 596);
      this.dataGridView1.TabIndex = 2;
      // 
      // Column1
      // 
      this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle2.Format = "N4";
      dataGridViewCellStyle2.NullValue = null;
      this.Column1.DefaultCellStyle = dataGridViewCellStyle2;
      this.Column1.HeaderText = "Qэт, м³/ч";
      this.Column1.Name = "Column1";
      this.Column1.ReadOnly = true;
      // 
      // Column2
      // 
      this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      dataGridViewCellStyle3.Format = "N2";
      dataGridViewCellStyle3.NullValue = null;
      this.Column2.DefaultCellStyle = dataGridViewCellStyle3;
      this.Column2.FillWeight = 80F;
      this.Column2.HeaderText = "T, °C";
      this.Column2.Name = "Column2";
      this.Column2.ReadOnly = true;
      // 
      // Column3
      // 
      this.Column3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle4.Format = "N2";
      dataGridViewCellStyle4.NullValue = null;
      this.Column3.DefaultCellStyle = dataGridViewCellStyle4;
      this.Column3.HeaderText = "F, Гц";
      this.Column3.Name = "Column3";
      this.Column3.ReadOnly = true;
      // 
      // Column4
      // 
      this.Column4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.Column4.HeaderText = "Код НС";
      this.Column4.Name = "Column4";
      this.Column4.ReadOnly = true;
      // 
      // groupBox4
      // 
      this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox4.Controls.Add(this.dataGridView2);
      this.groupBox4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.groupBox4.Location = new System.Drawing.Point(955, 3);
      this.groupBox4.Name = "groupBox4";
      this.tableLayoutPanel1.SetRowSpan(this.groupBox4, 3);
      this.groupBox4.Size = new System.Drawing.Size(306, 451);
      this.groupBox4.TabIndex = 4;
      this.groupBox4.TabStop = false;
      this.groupBox4.Text = "Таблица калибровки";
      // 
      // dataGridView2
      // 
      this.dataGridView2.AllowUserToAddRows = false;
      this.dataGridView2.AllowUserToResizeColumns = false;
      this.dataGridView2.AllowUserToResizeRows = false;
      dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.dataGridView2.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
      this.dataGridView2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView2.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn3,
            this.Column5});
      this.dataGridView2.ContextMenuStrip = this.contextMenuStrip1;
      this.dataGridView2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dataGridView2.Location = new System.Drawing.Point(3, 25);
      this.dataGridView2.MultiSelect = false;
      this.dataGridView2.Name = "dataGridView2";
      this.dataGridView2.RowHeadersVisible = false;
      this.dataGridView2.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
      this.dataGridView2.Size = new System.Drawing.Size(300, 423);
      this.dataGridView2.TabIndex = 2;
      this.dataGridView2.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridView2_CellBeginEdit);
      this.dataGridView2.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView2_CellValidated);
      this.dataGridView2.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView2_CellValidating);
      this.dataGridView2.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.dataGridView2_UserDeletingRow);
      // 
      // dataGridViewTextBoxColumn3
      // 
      this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
      dataGridViewCellStyle6.Format = "N2";
      dataGridViewCellStyle6.NullValue = null;
      this.dataGridViewTextBoxColumn3.DefaultCellStyle = dataGridViewCellStyle6;
      this.dataGridViewTextBoxColumn3.HeaderText = "F, Гц";
      this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
      // 
      // Column5
      // 
      this.Column5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
      this.Column5.DefaultCellStyle = dataGridViewCellStyle7;
      this.Column5.HeaderText = "N";
      this.Column5.Name = "Column5";
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem2});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(161, 48);
      this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new System.Drawing.Size(160, 22);
      this.toolStripMenuItem1.Text = "Добавить точку";
      this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
      // 
      // toolStripMenuItem2
      // 
      this.toolStripMenuItem2.Name = "toolStripMenuItem2";
      this.toolStripMenuItem2.Size = new System.Drawing.Size(160, 22);
      this.toolStripMenuItem2.Text = "Удалить точку";
      this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
      // 
      // timer1
      // 
      this.timer1.Interval = 1000;
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
      // 
      // checkBoxUseSplines
      // 
      this.checkBoxUseSplines.AutoSize = true;
      this.checkBoxUseSplines.Location = new System.Drawing.Point(5, 9);
      this.checkBoxUseSplines.Name = "checkBoxUseSplines";
      this.checkBoxUseSplines.Size = new System.Drawing.Size(170, 35);
      this.checkBoxUseSplines.TabIndex = 6;
      this.checkBoxUseSplines.Text = "Точек ЛКА";
      this.checkBoxUseSplines.UseVisualStyleBackColor = true;
      this.checkBoxUseSplines.CheckedChanged += new System.EventHandler(this.checkBoxUseSplines_CheckedChanged);
      // 
      // SPUCalibrateForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(16F, 31F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.DarkOrange;
      this.ClientSize = new System.Drawing.Size(1264, 666);
      this.ControlBox = false;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Controls.Add(this.statusStrip1);
      this.DoubleBuffered = true;
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SPUCalibrateForm";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SPUCalibrateForm_FormClosing);
      this.Load += new System.EventHandler(this.SPUCalibrateForm_Load);
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.groupBox3.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
      this.groupBox4.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).EndInit();
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion // Windows Form Designer generated code
  }
}
