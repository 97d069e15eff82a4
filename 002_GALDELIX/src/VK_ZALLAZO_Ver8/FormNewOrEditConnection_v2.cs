/*
 * A WinForms dialog that collects a device type (filtered by family), a firmware version, a serial
 * or TCP channel with its settings and a unit address, checks them, and turns them into a
 * connection entry. The constructor stacks the rows with AddLine, fills the lists, then calls
 * LoadConnectionInfo, which picks the channel, shows the serial or TCP rows through
 * ShowChannelControls and fills the firmware list through LoadFWVersions. On OK, button_OK_Click
 * validates the input and builds the connection string. It also copies the kept fields of the
 * edited entry and, for TCP, moves the address to the front of the recent-endpoints list in the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using GALDELIX.DataIO;
using GALDELIX.IOChannels;

namespace VK_ZALLAZO_Ver8
{
    /// <summary>
    /// Добавить или изменить подключение: device type (from the supported list, of the chosen
    /// family), its firmware version ("Автоматически": detected on connecting), channel (serial
    /// RS232/RS422 with port settings, or TCP in the local network with address and port) and unit
    /// address. On OK M_ResultUfgDeviceConnectionInfo holds the result;
    /// an edit keeps the other fields of the edited entry.
    /// </summary>
    internal class FormNewOrEditConnection_v2 : Form
    {
        /// <summary>
        /// Stays null unless OK passes validation.
        /// </summary>
        public SlaveDeviceConnectionInfo M_ResultUfgDeviceConnectionInfo;

        /// <summary>
        /// Null in new mode; in edit mode it supplies the fields that the dialog does not show.
        /// </summary>
        private readonly SlaveDeviceConnectionInfo m_EditedInfo;
        private readonly JalvoZaSettings m_MainFormSettingsRef;
        private readonly UniversalMasterDevice m_PacketShedulerRef;
        /// <summary>
        /// Keyed by device name; used to filter the device list and to create a device instance to
        /// ask for its firmware versions.
        /// </summary>
        private readonly SortedList<string, Type> m_SupportedSlaveDevices;
        /// <summary>
        /// Always item 0 of the firmware list; choosing it gives a null DeviceFWVersion on OK.
        /// </summary>
        private const string C_AutoFWVersion = "Автоматически";

        private readonly ComboBox comboBox_Device = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox comboBox_FWVersion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox comboBox_Channel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        /// <summary>
        /// Port and baud boxes are editable, so free text can reach button_OK_Click, which checks
        /// it.
        /// </summary>
        private readonly ComboBox comboBox_Port = new ComboBox { Width = 260 };
        private readonly ComboBox comboBox_BaudRate = new ComboBox { Width = 260 };
        private readonly ComboBox comboBox_Parity = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox comboBox_StopBits = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox comboBox_IPAddress = new ComboBox { Width = 260 };
        /// <summary>
        /// A port outside 1–65535 cannot be entered, so the port part of the TCP string needs no
        /// further check.
        /// </summary>
        private readonly NumericUpDown numericUpDown_TcpPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 502, Width = 260 };
        private readonly NumericUpDown numericUpDown_Address = new NumericUpDown { Minimum = 0, Maximum = 65535, Value = 1, Width = 260 };
        private readonly List<Control> m_SerialControls = new List<Control>();
        private readonly List<Control> m_TcpControls = new List<Control>();
        /// <summary>
        /// Vertical layout cursor in pixels; each AddLine moves it down 28.
        /// </summary>
        private int m_NextTop = 10;

        /// <summary>
        /// Parallel to S_ChannelNames: a channel combo index selects the type at the same index, so
        /// both arrays must keep the same order.
        /// </summary>
        private static readonly IOChannelType[] S_ChannelTypes = { IOChannelType.SerialPort_RS232, IOChannelType.SerialPort_RS422, IOChannelType.LAN };
        private static readonly string[] S_ChannelNames = { "Интерфейс RS232", "Интерфейс RS422/RS485", "Локальная сеть (TCP)" };

        public FormNewOrEditConnection_v2(bool isEdit, SortedList<string, Type> supportedSlaveDevices, SlaveDeviceConnectionInfo selectedInfo,
            UniversalMasterDevice packetSheduler, JalvoZaSettings mySettings, AvailableDevicesFamiliesEnum devicesFamily)
        {
            // In new mode selectedInfo is still passed to LoadConnectionInfo below, so it serves
            // as a template without its kept fields being copied.
            m_EditedInfo = isEdit ? selectedInfo : null;
            m_MainFormSettingsRef = mySettings;
            m_PacketShedulerRef = packetSheduler;
            m_SupportedSlaveDevices = supportedSlaveDevices;
            Text = isEdit ? "Изменить подключение" : "Новое подключение";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            foreach (KeyValuePair<string, Type> kv in supportedSlaveDevices)
            {
                I_Am_SlaveDeviceImpl attr = SlaveDevice_v3.S_GetSlaveAttributesByDeviceName(supportedSlaveDevices, kv.Key);
                // Family values are bit flags: a device is listed when its group shares at least
                // one bit with devicesFamily; devices without attributes are skipped.
                if (attr != null && (attr.MyDevicesGroup & devicesFamily) != 0)
                    comboBox_Device.Items.Add(kv.Key);
            }
            comboBox_Channel.Items.AddRange(S_ChannelNames);
            // Port names are read once, when the dialog is built.
            comboBox_Port.Items.AddRange(SerialPort.GetPortNames());
            comboBox_BaudRate.Items.AddRange(new object[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
            comboBox_BaudRate.Text = "9600";
            comboBox_Parity.Items.AddRange(new object[] { Parity.None, Parity.Even, Parity.Odd, Parity.Mark, Parity.Space });
            comboBox_Parity.SelectedIndex = 0;
            comboBox_StopBits.Items.AddRange(new object[] { "1", "2" });
            comboBox_StopBits.SelectedIndex = 0;
            if (mySettings != null && mySettings.LastEndPointsList != null)
                foreach (string ep in mySettings.LastEndPointsList)
                    comboBox_IPAddress.Items.Add(ep);
            comboBox_IPAddress.Text = "127.0.0.1";

            AddLine("Тип устройства", comboBox_Device, null);
            AddLine("Версия ПО", comboBox_FWVersion, null);
            AddLine("Канал связи", comboBox_Channel, null);
            AddLine("Последовательный порт", comboBox_Port, m_SerialControls);
            AddLine("Скорость, бод", comboBox_BaudRate, m_SerialControls);
            AddLine("Чётность", comboBox_Parity, m_SerialControls);
            AddLine("Стоп-биты", comboBox_StopBits, m_SerialControls);
            // The TCP rows reuse the positions of the first two serial rows. From 10, three rows
            // bring the cursor to 94 and four serial rows to 206. Going back 112 puts IP at 94 and
            // TCP port at 122, and adding 56 restores 206 for the address row.
            m_NextTop -= 4 * 28;
            AddLine("IP-адрес", comboBox_IPAddress, m_TcpControls);
            AddLine("TCP-порт", numericUpDown_TcpPort, m_TcpControls);
            m_NextTop += 2 * 28;
            AddLine("Адрес устройства", numericUpDown_Address, null);

            // With the cursor at 234 after the address row, the buttons sit at 244 and the client
            // height is 284.
            Button ok = new Button { Text = "OK", Location = new Point(210, m_NextTop + 10), Size = new Size(80, 27) };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(300, m_NextTop + 10), Size = new Size(80, 27) };
            ok.Click += button_OK_Click;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(420, m_NextTop + 50);

            // Attached before loading, so later channel changes by the user toggle the rows.
            comboBox_Channel.SelectedIndexChanged += (s, e) => ShowChannelControls();
            LoadConnectionInfo(selectedInfo);
            // Attached only after the initial load, so selecting the entry's device does not reset
            // its firmware version. A later device change reloads the list with Automatic
            // selected.
            comboBox_Device.SelectedIndexChanged += (s, e) => LoadFWVersions(null);
        }

        /// <summary>
        /// Puts a caption and a control on one row; with a group, both go into it so
        /// ShowChannelControls hides the caption along with the field.
        /// </summary>
        private void AddLine(string caption, Control ctrl, List<Control> group)
        {
            Label label = new Label { Text = caption, Location = new Point(10, m_NextTop + 3), Size = new Size(140, 20) };
            ctrl.Location = new Point(150, m_NextTop);
            Controls.Add(label);
            Controls.Add(ctrl);
            if (group != null)
            {
                group.Add(label);
                group.Add(ctrl);
            }
            m_NextTop += 28;
        }

        /// <summary>Fills the fields from an entry (the edited one, or the selected one as a template).</summary>
        private void LoadConnectionInfo(SlaveDeviceConnectionInfo info)
        {
            // Index 2 is TCP, the default when there is no entry or its channel type is not in
            // S_ChannelTypes.
            int chIndex = 2;
            if (info != null)
            {
                // If the name is not in the filtered list no device gets selected, and the
                // fallback below picks the first one.
                comboBox_Device.SelectedItem = info.DeviceName;
                if (info.DeviceAddress.HasValue)
                    numericUpDown_Address.Value = info.DeviceAddress.Value;
                int i = Array.IndexOf(S_ChannelTypes, info.ChannelType);
                if (i >= 0)
                    chIndex = i;
                string portName = null;
                // The serial format is tried first; when it does not parse and a string exists,
                // the string is read as TCP "address,port".
                DirectSerialPort_IOChannel.SerialPortOptions opts = info.ConnectionStr == null ? null :
                    DirectSerialPort_IOChannel.SerialPortOptions.DeserializePortOptions(info.ConnectionStr, out portName);
                if (!ReferenceEquals(opts, null))
                {
                    comboBox_Port.Text = portName;
                    comboBox_BaudRate.Text = opts.BaudRate.ToString();
                    comboBox_Parity.SelectedItem = opts.Parity;
                    comboBox_StopBits.SelectedIndex = opts.StopBits == StopBits.Two ? 1 : 0;
                }
                else if (info.ConnectionStr != null)
                {
                    string[] parts = info.ConnectionStr.Split(',');
                    int port;
                    comboBox_IPAddress.Text = parts[0];
                    if (parts.Length > 1 && int.TryParse(parts[1], out port) && port > 0 && port <= 65535)
                        numericUpDown_TcpPort.Value = port;
                }
            }
            if (comboBox_Device.SelectedIndex < 0 && comboBox_Device.Items.Count > 0)
                comboBox_Device.SelectedIndex = 0;
            comboBox_Channel.SelectedIndex = chIndex;
            ShowChannelControls();
            // Runs after the device is settled, because the version list depends on the selected
            // device.
            LoadFWVersions(info == null ? null : info.DeviceFWVersion);
        }

        /// <summary>"Автоматически" and the versions the chosen device type lists; selVersion is selected when listed.</summary>
        private void LoadFWVersions(string selVersion)
        {
            comboBox_FWVersion.Items.Clear();
            comboBox_FWVersion.Items.Add(C_AutoFWVersion);
            // A device instance is created just to get its versions; with no device or an unknown
            // name only Automatic is offered.
            SlaveDevice_v3 dev = SlaveDevice_v3.S_CreateSlaveDeviceByName(m_SupportedSlaveDevices, (string)comboBox_Device.SelectedItem);
            string[] versions = dev == null ? null : dev.GetSupportedFWVersions();
            if (versions != null)
                comboBox_FWVersion.Items.AddRange(versions);
            // IndexOf returns -1 for an unlisted version, which Math.Max turns into 0, i.e.
            // Automatic.
            comboBox_FWVersion.SelectedIndex = selVersion == null ? 0 : Math.Max(0, comboBox_FWVersion.Items.IndexOf(selVersion));
        }

        private void ShowChannelControls()
        {
            // With no channel selected the serial rows are shown.
            bool tcp = comboBox_Channel.SelectedIndex >= 0 && S_ChannelTypes[comboBox_Channel.SelectedIndex] == IOChannelType.LAN;
            foreach (Control c in m_SerialControls) c.Visible = !tcp;
            foreach (Control c in m_TcpControls) c.Visible = tcp;
        }

        /// <summary>
        /// Builds the connection string the scheduler parses: "RS232;port;baud;parity;stop" for
        /// serial ports, "address,port,LAN" for TCP; refuses what the channel could not open.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            string err = null;
            string connStr = null;
            // A missing selection (-1) is treated as index 0, RS232.
            IOChannelType chType = S_ChannelTypes[Math.Max(0, comboBox_Channel.SelectedIndex)];
            if (comboBox_Device.SelectedItem == null)
                err = "Не выбран тип устройства";
            else if (chType == IOChannelType.LAN)
            {
                string addr = comboBox_IPAddress.Text.Trim();
                connStr = addr + "," + numericUpDown_TcpPort.Value + ",LAN";
                // Builds a channel only as a parse check; when it returns null, its own error text
                // is replaced by the fixed message naming the address.
                if (TCP_IOChannel.TryCreateFromConnectionString(connStr, out err) == null)
                    err = "Неверный IP-адрес: " + addr;
            }
            else
            {
                int baud;
                // Checks run in order and only the first failure is reported, e.g. an empty port
                // hides a bad baud; baud "abc" or "0" is refused.
                if (comboBox_Port.Text.Trim().Length == 0)
                    err = "Не задан последовательный порт";
                else if (!int.TryParse(comboBox_BaudRate.Text, out baud) || baud <= 0)
                    err = "Неверная скорость: " + comboBox_BaudRate.Text;
                else
                    connStr = DirectSerialPort_IOChannel.SerialPortOptions.SerializeSettings(comboBox_Port.Text.Trim(),
                        new DirectSerialPort_IOChannel.SerialPortOptions
                        {
                            BaudRate = baud,
                            Parity = (Parity)comboBox_Parity.SelectedItem,
                            StopBits = comboBox_StopBits.SelectedIndex == 1 ? StopBits.Two : StopBits.One,
                            Handshake = Handshake.None,
                            IsRS232 = chType == IOChannelType.SerialPort_RS232
                        });
            }
            // On any error the dialog stays open and no result is set.
            if (err != null)
            {
                MessageBox.Show(err, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            SlaveDeviceConnectionInfo res = new SlaveDeviceConnectionInfo();
            string devName = (string)comboBox_Device.SelectedItem;
            // An edit keeps identity, description and history. Serial number, device-specific
            // settings and image are kept only when the device type is unchanged, since they
            // belong to that type.
            if (m_EditedInfo != null)
            {
                res.DeviceID = m_EditedInfo.DeviceID;
                res.Description = m_EditedInfo.Description;
                res.LastConnectedDateTime = m_EditedInfo.LastConnectedDateTime;
                res.IncomingConnection = m_EditedInfo.IncomingConnection;
                res.GatewayDevicesProcessTime_MS = m_EditedInfo.GatewayDevicesProcessTime_MS;
                res.BaseSpecificSettings = m_EditedInfo.BaseSpecificSettings;
                if (m_EditedInfo.DeviceName == devName)
                {
                    res.DeviceSerialNumber = m_EditedInfo.DeviceSerialNumber;
                    res.DeviceSpecificSettings = m_EditedInfo.DeviceSpecificSettings;
                    res.DeviceImage64 = m_EditedInfo.DeviceImage64;
                }
            }
            res.DeviceName = devName;
            res.DeviceFWVersion = comboBox_FWVersion.SelectedIndex > 0 ? (string)comboBox_FWVersion.SelectedItem : null;
            res.ChannelType = chType;
            res.ConnectionStr = connStr;
            // The address control's range 0–65535 fits a ushort.
            res.DeviceAddress = (ushort)numericUpDown_Address.Value;
            M_ResultUfgDeviceConnectionInfo = res;

            if (chType == IOChannelType.LAN && m_MainFormSettingsRef != null)
            {
                // Most-recent-first list of addresses only, not ports. With [a,b,c] and a limit of
                // 3, entering b gives [b,a,c]; entering d gives [d,b,a,c], trimmed to [d,b,a].
                List<string> eps = m_MainFormSettingsRef.LastEndPointsList ?? (m_MainFormSettingsRef.LastEndPointsList = new List<string>());
                eps.Remove(comboBox_IPAddress.Text.Trim());
                eps.Insert(0, comboBox_IPAddress.Text.Trim());
                if (eps.Count > JalvoZaSettings.MaxLastEndPoints)
                    eps.RemoveRange(JalvoZaSettings.MaxLastEndPoints, eps.Count - JalvoZaSettings.MaxLastEndPoints);
            }
            // Setting DialogResult before Close makes ShowDialog return OK.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
