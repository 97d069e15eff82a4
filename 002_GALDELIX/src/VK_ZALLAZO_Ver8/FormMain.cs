using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GALDELIX.AccessControl;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices.UFG;
using GALDELIX.Forms;

namespace VK_ZALLAZO_Ver8
{
    /// <summary>
    /// Главное окно: owns the packet scheduler (one UniversalMasterDevice), connects to a device
    /// through FormDeviceConnectDisconnect_v2 and shows its parameters, its trends and its own view
    /// (ISpecificVisualizations); its menus open the device's instrument forms, its archive reports
    /// and the registrator settings. The scheduler raises its events on its own threads; they are
    /// handed to the controls on the UI thread. Closing stops the scheduler, whose threads would
    /// otherwise keep the process alive.
    /// With FormAutoRunParams it connects to the last connection without asking, exports the
    /// parameters from the start address to the file (a table, or their trends) and closes.
    /// </summary>
    internal class FormMain : Form
    {
        /// <summary>
        /// Command-line export: file path, start address of the group or variable, export format
        /// (the save dialog's filter index) and plot (non-zero) or table (0).
        /// </summary>
        internal sealed class FormAutoRunParams
        {
            public readonly string FilePath;
            public readonly ulong StartAddress;
            public readonly ushort ExportFileFormat;
            public readonly ushort PlotOrTable;

            public FormAutoRunParams(string fPath, ulong startAddress, ushort exportFileFormat, ushort plotOrTable)
            {
                FilePath = fPath;
                StartAddress = startAddress;
                ExportFileFormat = exportFileFormat;
                PlotOrTable = plotOrTable;
            }
        }

        const string C_ErrorCaption = "Ошибка при запуске/работе программы";

        readonly UniversalMasterDevice m_Sheduler = new UniversalMasterDevice();
        readonly GlobalMainFormCache m_GlobalMainFormCache = new GlobalMainFormCache();
        readonly DBWorker_SQLite m_DBWorker;
        readonly JalvoZaSettings m_Settings;
        readonly FormAutoRunParams m_AutoRunParams;
        readonly SortedList<string, Type> m_SupportedSlaveDevices;
        readonly UserInfo m_CurrentUser;

        /// <summary>The connected device, null when disconnected.</summary>
        SlaveDevice_v3 m_Device;
        /// <summary>
        /// The device shown in the trends, the device view and the device menus (the connected one
        /// once the scheduler has added it); devices behind it appear in the parameters only.
        /// </summary>
        SlaveDevice_v3 m_ShownDevice;
        /// <summary>The device's own view (ISpecificVisualizations), in its own tab.</summary>
        TabPage m_DeviceViewPage;
        IOChannelState m_IOChannelState = IOChannelState.Undefined;
        bool m_AutoRunStarted;
        /// <summary>Autorun of a plot: the trends run until their series hold the values read.</summary>
        bool m_AutoRunPlotStarted;

        readonly UserControl_DeviceParameters m_ParamsControl = new UserControl_DeviceParameters();
        readonly UserControl_Trends_New m_TrendsControl = new UserControl_Trends_New();
        readonly TabControl tabControl1 = new TabControl();
        readonly TabPage tabPage_Trends = new TabPage("Тренды");
        readonly ToolStripMenuItem toolStripMenuItem_Connect = new ToolStripMenuItem("Подключиться...");
        readonly ToolStripMenuItem toolStripMenuItem_Disconnect = new ToolStripMenuItem("Отключиться");
        readonly ToolStripMenuItem toolStripMenuItem_Instruments = new ToolStripMenuItem("Инструменты");
        readonly ToolStripMenuItem toolStripMenuItem_Reports = new ToolStripMenuItem("Отчёты по архивам...");
        readonly ToolStripMenuItem toolStripMenuItem_Registrator = new ToolStripMenuItem("Настройки регистратора...");
        readonly ToolStripStatusLabel toolStripStatusLabel_Channel = new ToolStripStatusLabel("Нет подключения");

        public FormMain(DBWorker_SQLite dbWorker, string appName, JalvoZaSettings softSettings, FormAutoRunParams faRunPas,
            SortedList<string, Type> supportedSlaveDevices, UserInfo curUser)
        {
            m_DBWorker = dbWorker;
            m_Settings = softSettings;
            m_AutoRunParams = faRunPas;
            m_SupportedSlaveDevices = supportedSlaveDevices;
            m_CurrentUser = curUser;

            Text = appName;
            ClientSize = new Size(1000, 680);
            StartPosition = FormStartPosition.CenterScreen;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem devMenu = new ToolStripMenuItem("Устройство");
            ToolStripMenuItem exitItem = new ToolStripMenuItem("Выход");
            toolStripMenuItem_Connect.Click += (s, e) => ConnectByDialog(false);
            toolStripMenuItem_Disconnect.Click += (s, e) => DisconnectDevice();
            toolStripMenuItem_Disconnect.Enabled = false;
            exitItem.Click += (s, e) => Close();
            devMenu.DropDownItems.AddRange(new ToolStripItem[] { toolStripMenuItem_Connect, toolStripMenuItem_Disconnect, new ToolStripSeparator(), exitItem });
            menu.Items.Add(devMenu);

            // The forms of the connected device (its I_Am_SlaveDeviceImpl attribute), filled when it is added.
            toolStripMenuItem_Instruments.Enabled = false;
            menu.Items.Add(toolStripMenuItem_Instruments);

            ToolStripMenuItem serviceMenu = new ToolStripMenuItem("Сервис");
            toolStripMenuItem_Reports.Enabled = false;
            toolStripMenuItem_Reports.Click += toolStripMenuItem_Reports_Click;
            toolStripMenuItem_Registrator.Click += toolStripMenuItem_Registrator_Click;
            serviceMenu.DropDownItems.AddRange(new ToolStripItem[] { toolStripMenuItem_Reports, toolStripMenuItem_Registrator });
            menu.Items.Add(serviceMenu);

            StatusStrip status = new StatusStrip();
            status.Items.Add(toolStripStatusLabel_Channel);
            if (softSettings.FormsSkinSettingsEnabled)
            {
                status.BackColor = softSettings.FormsSkinSettings.MainFormStatusStrip_BackgroundColor;
                status.ForeColor = softSettings.FormsSkinSettings.MainFormStatusStrip_FrontColor;
            }

            TabPage paramsPage = new TabPage("Параметры");
            m_ParamsControl.Dock = DockStyle.Fill;
            paramsPage.Controls.Add(m_ParamsControl);
            tabControl1.TabPages.Add(paramsPage);
            m_TrendsControl.Dock = DockStyle.Fill;
            tabPage_Trends.Controls.Add(m_TrendsControl);
            tabControl1.TabPages.Add(tabPage_Trends);
            tabControl1.Dock = DockStyle.Fill;

            Controls.Add(tabControl1);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            m_ParamsControl.UpdateMyAppSettings(softSettings);
            m_ParamsControl.UpdateMyAppSettings(m_GlobalMainFormCache, softSettings.s_ParamsView);
            m_TrendsControl.UpdateMyAppSettings(softSettings);

            m_Sheduler.IOChannelStateChanged_THR1 += Sheduler_IOChannelStateChanged_THR1;
            m_Sheduler.SlaveDeviceAddedOrRemoved_MTHR += Sheduler_SlaveDeviceAddedOrRemoved_MTHR;
            m_Sheduler.AutoupdateTransactionCompleted += Sheduler_AutoupdateTransactionCompleted;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (m_AutoRunParams != null)
                AutoRun_Connect();
            else if (m_Settings.ConnectToLastDeviceAfterLoading)
                ConnectByDialog(true);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel)
                return;
            m_Sheduler.BeginStopSheduler(false);
            WaitShedulerStopped();
        }

        /// <summary>CheckStopped waits up to 500 ms per thread; about 10 s in all.</summary>
        void WaitShedulerStopped()
        {
            for (int i = 0; i < 20 && !m_Sheduler.CheckStopped(); i++)
                Application.DoEvents();
        }

        #region Connect / disconnect

        void ConnectByDialog(bool isFirstCall)
        {
            using (FormDeviceConnectDisconnect_v2 dlg = new FormDeviceConnectDisconnect_v2(isFirstCall, m_SupportedSlaveDevices, m_Sheduler,
                m_Settings, m_Settings.LastApplicable, null))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK || dlg.SelectedSlaveDevice == null)
                    return;
                DisconnectDevice();
                ConnectDevice(dlg.SelectedSlaveDevice, dlg.SelectedConnectionInfo);
            }
        }

        /// <summary>
        /// Starts the scheduler on the device's connection and remembers it as the last one. The
        /// device appears in the controls when the scheduler reports it added; an entry whose
        /// firmware version is "Автоматически" first has the device's map detected.
        /// </summary>
        void ConnectDevice(SlaveDevice_v3 dev, SlaveDeviceConnectionInfo connInfo)
        {
            m_Device = dev;
            dev.SetIOChannelType(connInfo.ChannelType);
            connInfo.LastConnectedDateTime = DateTime.Now;
            m_Settings.LastUfgDeviceConnectionInfo2 = connInfo;
            if (connInfo.DeviceFWVersion == null && (dev.MyFeaturesFlags & FeaturesFlagsEnum.AutoIdentificateFWVer) != 0)
                StartMapAutodetect(dev);
            else
                m_Sheduler.AddSlaveDevice_Begin(dev);
            m_Sheduler.StartSheduler(connInfo);
            toolStripMenuItem_Disconnect.Enabled = true;
            toolStripStatusLabel_Channel.Text = connInfo.DeviceName + ": " + connInfo.ConnectionStr;
        }

        /// <summary>
        /// Asks the device what it is and which map it runs before the scheduler polls it (the
        /// task's side effect on the map stays off the scheduler's thread); the device is added with
        /// the map detected, or with the class's default map when nothing tells the versions apart.
        /// </summary>
        void StartMapAutodetect(SlaveDevice_v3 dev)
        {
            string defaultVer = dev.UsedMapOfParamsVersion;
            HPTask_AutodetectMapOfParamsVariant task = null;
            task = new HPTask_AutodetectMapOfParamsVariant(dev, null,
                (s, a) => RunOnUIThread(() => MapAutodetectDone(dev, task, defaultVer, a.TrResult)), null);
            m_Sheduler.AddHighPriorityTask_NonCopy(task);
        }

        /// <summary>
        /// A task that ended without the device (another device's identity, no answer) leaves the
        /// program disconnected, with the reason in a message box.
        /// </summary>
        void MapAutodetectDone(SlaveDevice_v3 dev, HPTask_AutodetectMapOfParamsVariant task, string defaultVer, TransactionResult trResult)
        {
            if (!ReferenceEquals(dev, m_Device))
                return;
            string ver = task.ParamsMapVersionDetected;
            if (ver == null && trResult != TransactionResult.Done)
            {
                string msg = trResult == TransactionResult.ProtocolException ?
                    string.Format("Устройство с адресом {0} не является устройством \"{1}\"", dev.Address, dev.DeviceName) :
                    string.Format("Устройство \"{0}\" с адресом {1} не отвечает", dev.DeviceName, dev.Address);
                DisconnectDevice();
                if (m_AutoRunParams != null)
                    AutoRun_Fail(msg);
                else
                    MessageBox.Show(this, msg, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            dev.SetMapOfParamsVersionToUse(ver ?? defaultVer, dev.Applicable);
            m_Sheduler.AddSlaveDevice_Begin(dev);
        }

        /// <summary>
        /// Stops only the exchange (the event threads go on), so the scheduler can be started again
        /// on another connection; stopping drops its devices.
        /// </summary>
        void DisconnectDevice()
        {
            if (m_Device == null)
                return;
            SlaveDevice_v3 dev = m_Device;
            m_Device = null;
            m_Sheduler.BeginStopSheduler(true);
            WaitShedulerStopped();
            RemoveDeviceFromControls(dev);
            m_ParamsControl.UdpateByIOChannelReady(false);
            toolStripMenuItem_Disconnect.Enabled = false;
            toolStripStatusLabel_Channel.Text = "Нет подключения";
        }

        /// <summary>Devices behind a translator are removed from the scheduler on the user's request.</summary>
        internal void RemoveSecondaryDeviceFromSheduler(SlaveDevice_v3 slaveDev)
        {
            m_Sheduler.RemoveSlaveDevice_Begin(slaveDev);
        }

        #endregion

        #region Scheduler events (raised on the scheduler's threads)

        void RunOnUIThread(Action action)
        {
            if (IsDisposed || !IsHandleCreated)
                return;
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // the window is being destroyed
            }
        }

        void Sheduler_IOChannelStateChanged_THR1(object sender, IOChannelStateChangedEventArgs args)
        {
            RunOnUIThread(() =>
            {
                bool ready = args.IOChannelState == IOChannelState.Connected || args.IOChannelState == IOChannelState.Reconnected;
                m_ParamsControl.UdpateByIOChannelReady(ready);
                if (m_Device != null)
                    toolStripStatusLabel_Channel.Text = m_Device.DeviceName + ": " + args.Msg + " — " + args.IOChannelState;
                bool changed = m_IOChannelState != args.IOChannelState;
                m_IOChannelState = args.IOChannelState;
                // The device view is built for one channel state: a new one is built for the new state.
                if (changed && m_DeviceViewPage != null)
                {
                    bool wasSelected = tabControl1.SelectedTab == m_DeviceViewPage;
                    RemoveDeviceView();
                    LoadDeviceView(m_ShownDevice);
                    if (wasSelected && m_DeviceViewPage != null)
                        tabControl1.SelectedTab = m_DeviceViewPage;
                }
            });
        }

        void Sheduler_SlaveDeviceAddedOrRemoved_MTHR(object sender, SlaveDevice_v3 slaveRef, bool toRemove)
        {
            RunOnUIThread(() =>
            {
                if (toRemove)
                {
                    RemoveDeviceFromControls(slaveRef);
                    return;
                }
                m_ParamsControl.LoadSlaveDevice_New(slaveRef, null);
                if (!ReferenceEquals(slaveRef, m_Device))
                    return;
                m_ShownDevice = slaveRef;
                m_TrendsControl.LoadSlaveDeviceParams(slaveRef);
                LoadDeviceView(slaveRef);
                LoadDeviceMenus(slaveRef);
                if (m_AutoRunParams != null && !m_AutoRunStarted)
                {
                    m_AutoRunStarted = true;
                    AutoRun_Read();
                }
            });
        }

        void Sheduler_AutoupdateTransactionCompleted(object sender, AUTransactionCompletedEventArgs args)
        {
            RunOnUIThread(() =>
            {
                if (m_ShownDevice == null || !ReferenceEquals(args.Target, m_ShownDevice))
                    return;
                m_TrendsControl.LoadPeriodicTransactionResult(args);
                ISpecificVisualizations view = m_ShownDevice as ISpecificVisualizations;
                if (view != null && m_DeviceViewPage != null)
                    view.CustomControl_LoadResultOfDoneAUTransaction(args);
                if (m_AutoRunPlotStarted)
                    AutoRun_PlotUpdated(args);
            });
        }

        void RemoveDeviceFromControls(SlaveDevice_v3 slaveDev)
        {
            m_ParamsControl.RemoveSlaveDevice_New(slaveDev);
            if (m_ShownDevice == null || !ReferenceEquals(slaveDev, m_ShownDevice))
                return;
            m_ShownDevice = null;
            m_TrendsControl.LoadSlaveDeviceParams(null);
            RemoveDeviceView();
            LoadDeviceMenus(null);
        }

        #endregion

        #region Device view, instrument forms, reports, registrator

        /// <summary>The device's own control (ISpecificVisualizations), for the current channel state, in a tab of its own.</summary>
        void LoadDeviceView(SlaveDevice_v3 dev)
        {
            ISpecificVisualizations view = dev as ISpecificVisualizations;
            UserControl viewCtrl = view == null ? null : view.CreateAndGetCustomControl(m_IOChannelState);
            if (viewCtrl == null)
                return;
            m_DeviceViewPage = new TabPage(dev.DeviceName);
            viewCtrl.Dock = DockStyle.Fill;
            m_DeviceViewPage.Controls.Add(viewCtrl);
            tabControl1.TabPages.Add(m_DeviceViewPage);
        }

        /// <summary>Disposing the control lets the device build a new one on the next CreateAndGetCustomControl.</summary>
        void RemoveDeviceView()
        {
            if (m_DeviceViewPage == null)
                return;
            tabControl1.TabPages.Remove(m_DeviceViewPage);
            m_DeviceViewPage.Dispose();
            m_DeviceViewPage = null;
        }

        /// <summary>
        /// The instrument forms that the device's I_Am_SlaveDeviceImpl attribute names, those
        /// meant for the device's application type (ASlaveDeviceInstrumentForm); the archive
        /// reports when the device makes them.
        /// </summary>
        void LoadDeviceMenus(SlaveDevice_v3 dev)
        {
            toolStripMenuItem_Instruments.DropDownItems.Clear();
            I_Am_SlaveDeviceImpl devAttr = dev == null ? null : (I_Am_SlaveDeviceImpl)Attribute.GetCustomAttribute(dev.GetType(), typeof(I_Am_SlaveDeviceImpl));
            if (devAttr != null && devAttr.InstrumentsForms != null)
            {
                foreach (Type formType in devAttr.InstrumentsForms)
                {
                    ASlaveDeviceInstrumentForm formAttr = (ASlaveDeviceInstrumentForm)Attribute.GetCustomAttribute(formType, typeof(ASlaveDeviceInstrumentForm));
                    if (formAttr == null || (formAttr.Applicable & dev.Applicable) == 0)
                        continue;
                    ToolStripMenuItem item = new ToolStripMenuItem(formAttr.Name);
                    item.ToolTipText = formAttr.ToolTip;
                    item.Tag = formType;
                    if (formAttr.MenuIcon != null)
                        item.Image = Image.FromStream(new MemoryStream(formAttr.MenuIcon));
                    item.Click += toolStripMenuItem_InstrumentForm_Click;
                    toolStripMenuItem_Instruments.DropDownItems.Add(item);
                }
            }
            toolStripMenuItem_Instruments.Enabled = toolStripMenuItem_Instruments.DropDownItems.Count != 0;

            IHasArchivesAndReports archDev = dev as IHasArchivesAndReports;
            toolStripMenuItem_Reports.Enabled = archDev != null && archDev.HasReports;
        }

        void toolStripMenuItem_InstrumentForm_Click(object sender, EventArgs e)
        {
            SlaveDevice_v3 dev = m_ShownDevice;
            Type formType = (Type)((ToolStripItem)sender).Tag;
            if (dev == null)
                return;
            using (Form f = (Form)Activator.CreateInstance(formType, dev.Applicable, dev))
            {
                Device_BP20_EditForm_Pbar pbarForm = f as Device_BP20_EditForm_Pbar;
                if (pbarForm != null)
                    pbarForm.SetFormMainRef(this);
                f.ShowDialog(this);
            }
        }

        void toolStripMenuItem_Reports_Click(object sender, EventArgs e)
        {
            IHasArchivesAndReports archDev = m_ShownDevice as IHasArchivesAndReports;
            if (archDev == null || !archDev.HasReports)
                return;
            using (Form f = archDev.CreateAndGetReportsMakerForm())
                f.ShowDialog(this);
        }

        /// <summary>The dialog edits a copy; on OK its result replaces the settings.</summary>
        void toolStripMenuItem_Registrator_Click(object sender, EventArgs e)
        {
            int paramsCnt = m_ShownDevice == null ? 0 : m_ShownDevice.auto_DataTableVariables.VariablesList.Count;
            using (FormDumperSettings dlg = new FormDumperSettings(m_Settings.RegistratorSettings, paramsCnt))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    m_Settings.RegistratorSettings = dlg.GetNewSettings();
            }
        }

        #endregion

        #region Autorun (command-line export)

        /// <summary>Connects to the last connection stored in the settings, without the dialog.</summary>
        void AutoRun_Connect()
        {
            SlaveDeviceConnectionInfo connInfo = m_Settings.LastUfgDeviceConnectionInfo2;
            SlaveDevice_v3 dev = connInfo == null ? null : SlaveDevice_v3.S_CreateSlaveDeviceByName(m_SupportedSlaveDevices, connInfo.DeviceName);
            if (dev == null)
            {
                AutoRun_Fail(connInfo == null ? "Нет последнего подключения в настройках" : "Устройство '" + connInfo.DeviceName + "' не поддерживается");
                return;
            }
            dev.LoadConnectionInfo(connInfo, m_Settings.LastApplicable);
            ConnectDevice(dev, connInfo);
        }

        /// <summary>
        /// Finds the start address as the parameters search does and reads the group holding it:
        /// for a table (the formats of the table's save dialog, 1-4) with one read, for a plot (the
        /// formats of the trends' save dialog, 1-3) by the trends of the group's trend variables.
        /// </summary>
        void AutoRun_Read()
        {
            bool plot = m_AutoRunParams.PlotOrTable != 0;
            if (m_AutoRunParams.ExportFileFormat < 1 || m_AutoRunParams.ExportFileFormat > (plot ? 3 : 4))
            {
                AutoRun_Fail("Неподходящий формат экспорта: " + m_AutoRunParams.ExportFileFormat);
                return;
            }
            Tuple<SlaveDevice_v3, int, GroupOfVariables> found = m_AutoRunParams.StartAddress > ushort.MaxValue ? null :
                m_ParamsControl.ShowFirstFoundByAddress((ushort)m_AutoRunParams.StartAddress);
            if (found == null || found.Item3 == null)
            {
                AutoRun_Fail(string.Format("Группа параметров с адресом 0x{0:X4} не найдена", m_AutoRunParams.StartAddress));
                return;
            }
            if (plot)
            {
                // The trends control is loaded when first shown; it is shown before its variables are ticked.
                tabControl1.SelectedTab = tabPage_Trends;
                if (m_TrendsControl.StartTrendsOfVariables(found.Item3.VariablesList) == 0)
                {
                    AutoRun_Fail(string.Format("В группе параметров с адресом 0x{0:X4} нет параметров для графика", m_AutoRunParams.StartAddress));
                    return;
                }
                m_AutoRunPlotStarted = true;
                return;
            }
            found.Item1.AddTransactionTask(new HPTask_ReadListOfVariables(found.Item1, null, null, found.Item3, null,
                new TransactionDoneEventDLG(AutoRun_ReadDone), null));
        }

        void AutoRun_ReadDone(object sender, TransactionCompletedEventArgs args)
        {
            RunOnUIThread(() =>
            {
                if (args.TrResult != TransactionResult.Done)
                {
                    AutoRun_Fail("Ошибка чтения параметров: " + SlaveDevice_v3.GetTransactionResultStr(args.TrResult));
                    return;
                }
                m_ParamsControl.ShowFirstFoundByAddress((ushort)m_AutoRunParams.StartAddress);
                DataGridView dg = m_ParamsControl.ParametersTable;
                ushort fmt = m_AutoRunParams.ExportFileFormat;
                try
                {
                    S_SaveTableContentToFile(dg, m_AutoRunParams.FilePath, dg.RowHeadersVisible ? "Адрес" : null,
                        fmt == 1 || fmt == 3 ? ';' : '\t', fmt == 1 || fmt == 2);
                }
                catch (Exception ex)
                {
                    AutoRun_Fail(ex.Message);
                    return;
                }
                Close();
            });
        }

        /// <summary>Once every series of the trends holds a value, the plot is saved and the window closes.</summary>
        void AutoRun_PlotUpdated(AUTransactionCompletedEventArgs args)
        {
            if (args.LastTrResult != TransactionResult.Done)
            {
                m_AutoRunPlotStarted = false;
                AutoRun_Fail("Ошибка чтения параметров: " + SlaveDevice_v3.GetTransactionResultStr(args.LastTrResult));
                return;
            }
            if (!m_TrendsControl.EverySeriesHasPoints)
                return;
            m_AutoRunPlotStarted = false;
            try
            {
                m_TrendsControl.SaveChartToFile(m_AutoRunParams.FilePath, m_AutoRunParams.ExportFileFormat);
            }
            catch (Exception ex)
            {
                AutoRun_Fail(ex.Message);
                return;
            }
            Close();
        }

        /// <summary>Reported as Program reports autorun errors: a message with OK, then the program ends.</summary>
        void AutoRun_Fail(string msg)
        {
            MessageBox.Show(msg, C_ErrorCaption, MessageBoxButtons.OK);
            Close();
        }

        #endregion

        /// <summary>
        /// Writes the table as text: a header line (rowHeaderTitle, when given, then the headers of
        /// the visible columns) and a line per row (the row header, then the cell values), joined
        /// by separator; UTF-8 (with its signature) or the system's ANSI code page. A value holding
        /// the separator, a quote or a line break is quoted.
        /// </summary>
        internal static void S_SaveTableContentToFile(DataGridView dg, string fileName, string rowHeaderTitle, char separator, bool utf8)
        {
            List<DataGridViewColumn> columns = new List<DataGridViewColumn>();
            foreach (DataGridViewColumn c in dg.Columns)
                if (c.Visible)
                    columns.Add(c);
            columns.Sort((a, b) => a.DisplayIndex.CompareTo(b.DisplayIndex));

            using (StreamWriter sw = new StreamWriter(fileName, false, utf8 ? Encoding.UTF8 : Encoding.Default))
            {
                List<string> cells = new List<string>();
                if (rowHeaderTitle != null)
                    cells.Add(rowHeaderTitle);
                foreach (DataGridViewColumn c in columns)
                    cells.Add(c.HeaderText);
                WriteTableLine(sw, cells, separator);

                foreach (DataGridViewRow row in dg.Rows)
                {
                    if (row.IsNewRow)
                        continue;
                    cells.Clear();
                    if (rowHeaderTitle != null)
                        cells.Add(row.HeaderCell.Value == null ? null : row.HeaderCell.Value.ToString());
                    foreach (DataGridViewColumn c in columns)
                    {
                        object v = row.Cells[c.Index].Value;
                        cells.Add(v == null ? null : v.ToString());
                    }
                    WriteTableLine(sw, cells, separator);
                }
            }
        }

        static void WriteTableLine(StreamWriter sw, List<string> cells, char separator)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (i > 0)
                    sw.Write(separator);
                string s = cells[i] ?? string.Empty;
                if (s.IndexOf(separator) >= 0 || s.IndexOf('"') >= 0 || s.IndexOf('\n') >= 0 || s.IndexOf('\r') >= 0)
                    s = "\"" + s.Replace("\"", "\"\"") + "\"";
                sw.Write(s);
            }
            sw.WriteLine();
        }
    }
}
