using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GALDELIX.AccessControl;
using GALDELIX.DataIO;
using GALDELIX.Forms;

namespace VK_ZALLAZO_Ver8
{
    /// <summary>
    /// Главное окно: owns the packet scheduler (one UniversalMasterDevice), connects to a device
    /// through FormDeviceConnectDisconnect_v2 and shows its parameters. The scheduler raises its
    /// events on its own threads; they are handed to the controls on the UI thread. Closing stops
    /// the scheduler, whose threads would otherwise keep the process alive.
    /// With FormAutoRunParams it connects to the last connection without asking, exports the
    /// parameters from the start address to the file and closes.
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
        /// <summary>The device's own view (ISpecificVisualizations), in its own tab.</summary>
        TabPage m_DeviceViewPage;
        bool m_AutoRunStarted;

        readonly UserControl_DeviceParameters m_ParamsControl = new UserControl_DeviceParameters();
        readonly TabControl tabControl1 = new TabControl();
        readonly ToolStripMenuItem toolStripMenuItem_Connect = new ToolStripMenuItem("Подключиться...");
        readonly ToolStripMenuItem toolStripMenuItem_Disconnect = new ToolStripMenuItem("Отключиться");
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
            tabControl1.Dock = DockStyle.Fill;

            Controls.Add(tabControl1);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            m_ParamsControl.UpdateMyAppSettings(softSettings);
            m_ParamsControl.UpdateMyAppSettings(m_GlobalMainFormCache, softSettings.s_ParamsView);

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
        /// device appears in the controls when the scheduler reports it added.
        /// </summary>
        void ConnectDevice(SlaveDevice_v3 dev, SlaveDeviceConnectionInfo connInfo)
        {
            m_Device = dev;
            dev.SetIOChannelType(connInfo.ChannelType);
            connInfo.LastConnectedDateTime = DateTime.Now;
            m_Settings.LastUfgDeviceConnectionInfo2 = connInfo;
            m_Sheduler.AddSlaveDevice_Begin(dev);
            m_Sheduler.StartSheduler(connInfo);
            toolStripMenuItem_Disconnect.Enabled = true;
            toolStripStatusLabel_Channel.Text = connInfo.DeviceName + ": " + connInfo.ConnectionStr;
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
                ISpecificVisualizations view = slaveRef as ISpecificVisualizations;
                UserControl viewCtrl = view == null ? null : view.CreateAndGetCustomControl(IOChannelState.Undefined);
                if (viewCtrl != null)
                {
                    m_DeviceViewPage = new TabPage(slaveRef.DeviceName);
                    viewCtrl.Dock = DockStyle.Fill;
                    m_DeviceViewPage.Controls.Add(viewCtrl);
                    tabControl1.TabPages.Add(m_DeviceViewPage);
                }
                if (m_AutoRunParams != null && !m_AutoRunStarted && ReferenceEquals(slaveRef, m_Device))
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
                ISpecificVisualizations view = m_Device as ISpecificVisualizations;
                if (view != null && m_DeviceViewPage != null)
                    view.CustomControl_LoadResultOfDoneAUTransaction(args);
            });
        }

        void RemoveDeviceFromControls(SlaveDevice_v3 slaveDev)
        {
            m_ParamsControl.RemoveSlaveDevice_New(slaveDev);
            if (m_DeviceViewPage != null && !(m_Device != null && ReferenceEquals(slaveDev, m_Device)))
            {
                tabControl1.TabPages.Remove(m_DeviceViewPage);
                m_DeviceViewPage.Dispose();
                m_DeviceViewPage = null;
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
        /// Finds the start address as the parameters search does and reads the group holding it;
        /// only tables can be exported (the trends window is not part of this window).
        /// </summary>
        void AutoRun_Read()
        {
            if (m_AutoRunParams.PlotOrTable != 0)
            {
                AutoRun_Fail("Экспорт графика недоступен: окна трендов нет");
                return;
            }
            if (m_AutoRunParams.ExportFileFormat < 1 || m_AutoRunParams.ExportFileFormat > 4)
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
