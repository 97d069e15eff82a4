/*
 * Asks for a time span as separate hour, minute and second boxes and returns it through
 * NewWindowTime. That property rebuilds the TimeSpan from the three boxes each time it is read, so
 * it reflects whatever the boxes hold at that moment. OK is refused while the total is zero, so a
 * close with OK always leaves a positive span.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDELIX.Forms
{
    /// <summary>Asks for the time span the trends window shows.</summary>
    internal class Form_ChangeTrendsWindowTime : Form
    {
        private readonly NumericUpDown numericHours;
        private readonly NumericUpDown numericMinutes;
        private readonly NumericUpDown numericSeconds;

        public TimeSpan NewWindowTime
        {
            get { return new TimeSpan((int)numericHours.Value, (int)numericMinutes.Value, (int)numericSeconds.Value); }
        }

        public Form_ChangeTrendsWindowTime(TimeSpan curWindowTime)
        {
            Text = "Окно трендов";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 100);
            // Hours come from TotalHours truncated and capped at 240. A span of 1 day 2 h 30 min
            // therefore shows as 26 h 30 min 0 s, and any hours beyond 240 are dropped.
            numericHours = new NumericUpDown { Location = new Point(12, 30), Width = 80, Maximum = 240, Value = Math.Min(240, (int)curWindowTime.TotalHours) };
            // Minutes and seconds are components of the span, which stay within 0..59 for a
            // non-negative span, so they fit the box maximum without clamping.
            numericMinutes = new NumericUpDown { Location = new Point(106, 30), Width = 80, Maximum = 59, Value = curWindowTime.Minutes };
            numericSeconds = new NumericUpDown { Location = new Point(200, 30), Width = 80, Maximum = 59, Value = curWindowTime.Seconds };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(106, 64) };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(200, 64) };
            // The OK button has already set DialogResult to OK when Click runs; resetting it to
            // None keeps the form open, so 0 h 0 min 0 s cannot be accepted.
            ok.Click += (s, e) => { if (NewWindowTime <= TimeSpan.Zero) DialogResult = DialogResult.None; };
            Controls.AddRange(new Control[] {
                new Label { Text = "Часы", Location = new Point(12, 8), AutoSize = true },
                new Label { Text = "Минуты", Location = new Point(106, 8), AutoSize = true },
                new Label { Text = "Секунды", Location = new Point(200, 8), AutoSize = true },
                numericHours, numericMinutes, numericSeconds, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
