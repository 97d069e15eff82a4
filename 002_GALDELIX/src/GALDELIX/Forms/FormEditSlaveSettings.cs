/*
 * Lays out a device properties dialog row by row: read-only labels for the device name, the
 * scheduler's remote end point and each remote connection entry, then numeric boxes for the unit
 * address and five exchange timings in milliseconds. AddLine places a caption and a control at the
 * running m_NextTop and moves it down 28 pixels. AddNumber builds a clamped box through AddLine,
 * so the OK/Cancel buttons and the client height follow the last row. The OK handler assigns the
 * box values to the device's Address and to the timing fields of the value read from IOTimings;
 * Cancel assigns nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GALDELIX.DataIO;

namespace GALDELIX.Forms
{
    /// <summary>
    /// "Свойства устройства": shows the device's connection (channel, connection string, unit
    /// address) and edits its unit address and exchange timings; OK applies them to the device.
    /// </summary>
    internal class FormEditSlaveSettings : Form
    {
        private readonly SlaveDevice_v3 m_Device;
        private readonly NumericUpDown m_Address;
        private readonly NumericUpDown m_MaxWaitAnswer, m_PacketToPacket, m_MinProcess, m_MaxWaitAnswerWrite, m_DelayIfNoAnswer;
        /// <summary>
        /// Vertical position of the next row in client pixels. Each AddLine adds 28, so after the
        /// name row and the six numeric rows it is at least 10 + 7·28 = 206.
        /// </summary>
        private int m_NextTop = 10;

        public FormEditSlaveSettings(SlaveDevice_v3 slaveDev)
        {
            m_Device = slaveDev;
            Text = "Свойства устройства: " + slaveDev.DeviceName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            AddLine("Устройство", new Label { Text = slaveDev.DeviceName, AutoSize = true });
            // The channel row appears only when the device has a packet scheduler reference.
            if (slaveDev.PacketShedulerRef != null)
                AddLine("Канал связи", new Label { Text = slaveDev.PacketShedulerRef.GetRemoteEndPointStr(), AutoSize = true });
            // A null array adds no rows; otherwise each entry adds one row, captioned with the
            // enum name of its channel type.
            KeyValuePair<IOChannelType, string>[] remoteInfo = slaveDev.GetRemoteConnectionInfo();
            if (remoteInfo != null)
                foreach (KeyValuePair<IOChannelType, string> kv in remoteInfo)
                    AddLine(kv.Key.ToString(), new Label { Text = kv.Value, AutoSize = true });

            // The address range 0..65535 matches the ushort that the OK handler casts the value
            // back to.
            m_Address = AddNumber("Адрес устройства", slaveDev.Address, 0, ushort.MaxValue);
            SlaveIOTimings t = slaveDev.IOTimings;
            // Each of the five timing boxes accepts 0..600000 ms, which is up to ten minutes.
            m_MaxWaitAnswer = AddNumber("Время ожидания ответа, мс", t.MaxWaitAnswer_MS, 0, 600000);
            m_PacketToPacket = AddNumber("Пауза между кадрами, мс", t.PacketToPacketInterval_MS, 0, 600000);
            m_MinProcess = AddNumber("Минимальное время до ответа, мс", t.MinimumTimeToProcessRequest_MS, 0, 600000);
            m_MaxWaitAnswerWrite = AddNumber("Ожидание ответа после записи, мс", t.MaxWaitAnswerWrite_MS, 0, 600000);
            m_DelayIfNoAnswer = AddNumber("Пауза после отказа, мс", t.DelayTime_MS_IfNoAnswer, 0, 600000);

            // The buttons sit 10 px below the last row, and the client height adds 50 px to
            // m_NextTop to leave room for them.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(230, m_NextTop + 10), Size = new Size(80, 27) };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(320, m_NextTop + 10), Size = new Size(80, 27) };
            ok.Click += button_OK_Click;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(420, m_NextTop + 50);
        }

        private void AddLine(string caption, Control ctrl)
        {
            // The caption label is moved 3 px down so its text lines up with the taller edit
            // control in the same row.
            Controls.Add(new Label { Text = caption, Location = new Point(10, m_NextTop + 3), Size = new Size(210, 20) });
            ctrl.Location = new Point(230, m_NextTop);
            Controls.Add(ctrl);
            m_NextTop += 28;
        }

        private NumericUpDown AddNumber(string caption, int value, int min, int max)
        {
            // Minimum and Maximum are set before Value, and Value is clamped, because assigning an
            // out-of-range Value throws; a stored timing of 700000 shows as 600000.
            NumericUpDown nud = new NumericUpDown { Minimum = min, Maximum = max, Size = new Size(170, 20) };
            nud.Value = Math.Max(min, Math.Min(max, value));
            AddLine(caption, nud);
            return nud;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // The cast stays in range because the box maximum is ushort.MaxValue and the box holds
            // whole numbers (DecimalPlaces defaults to 0).
            m_Device.Address = (ushort)m_Address.Value;
            SlaveIOTimings t = m_Device.IOTimings;
            t.MaxWaitAnswer_MS = (int)m_MaxWaitAnswer.Value;
            t.PacketToPacketInterval_MS = (int)m_PacketToPacket.Value;
            t.MinimumTimeToProcessRequest_MS = (int)m_MinProcess.Value;
            t.MaxWaitAnswerWrite_MS = (int)m_MaxWaitAnswerWrite.Value;
            t.DelayTime_MS_IfNoAnswer = (int)m_DelayIfNoAnswer.Value;
        }
    }
}
