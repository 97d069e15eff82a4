/*
 * Shows a scrolling, fixed-width log of device exchange events, one line per event, each prefixed
 * with its millisecond tick. Both public methods format their event arguments into text and pass
 * it to AddLine, which trims the list to C_MaxLines and scrolls to the newest entry; callers must
 * be on the form's thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDELIX.DataIO.Forms
{
    /// <summary>
    /// Журнал обмена с устройством: отправленные и принятые пакеты, сообщения планировщика и
    /// смены состояния канала, по строке на событие. Вызывается из потока формы.
    /// </summary>
    class FormViewIOOperations : Form
    {
        /// <summary> Старые строки удаляются, когда журнал длиннее </summary>
        private const int C_MaxLines = 2000;

        private readonly ListBox m_Log = new ListBox();

        public FormViewIOOperations()
        {
            Text = "Обмен с устройством";
            ClientSize = new Size(760, 420);
            m_Log.Dock = DockStyle.Fill;
            m_Log.Font = new Font(FontFamily.GenericMonospace, 9f);
            m_Log.HorizontalScrollbar = true;
            m_Log.IntegralHeight = false;
            Controls.Add(m_Log);
        }

        public void AddInfo_SendedReceivedData(DataSendedOrReceivedEventArgs args)
        {
            // Message type is left-aligned in 12 characters and data size right-aligned in 5, then
            // the data text; a non-empty Msg is appended after two spaces.
            AddLine(args.Tick_MS, string.Format("{0,-12} {1,5} {2}{3}", args.MsgType, args.DataSize, args.DataStr,
                string.IsNullOrEmpty(args.Msg) ? "" : "  " + args.Msg));
        }

        public void AddInfo_IOChannelStateChanged(IOChannelStateChangedEventArgs args)
        {
            AddLine(args.Tick_MS, string.Format("Канал {0} ({1}): {2}", args.IOChannelState, args.IOChannelType, args.Msg));
        }

        private void AddLine(long tick_MS, string text)
        {
            m_Log.BeginUpdate();
            // Removes the oldest lines first so that the count never exceeds C_MaxLines after the
            // Add; at 2000 items one line goes and the new one brings the count back to 2000.
            while (m_Log.Items.Count >= C_MaxLines)
            {
                m_Log.Items.RemoveAt(0);
            }
            m_Log.Items.Add(string.Format("{0,10} {1}", tick_MS, text));
            m_Log.TopIndex = m_Log.Items.Count - 1;
            m_Log.EndUpdate();
        }
    }
}
