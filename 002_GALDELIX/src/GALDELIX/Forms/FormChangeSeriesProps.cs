/*
 * Builds, entirely in its constructor, a small dialog that edits one chart series: a colour button
 * whose back colour holds the chosen colour, a width box limited to 1–10 and a visibility box. The
 * controls start from the series' current values. Nothing is written to the series until OK is
 * clicked; OK then copies the three values onto it and invalidates the chart so it repaints.
 * Cancel leaves the series untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace GALDELIX.Forms
{
    /// <summary>Changes the colour, line width and visibility of one series of a chart.</summary>
    internal class FormChangeSeriesProps : Form
    {
        public FormChangeSeriesProps(Chart chart, Series series)
        {
            // The caption falls back to the series name when no legend text is set.
            Text = series.LegendText ?? series.Name;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 130);
            // If the series is not in the given chart's collection, the button starts with
            // Color.Empty rather than the series colour.
            Button colorButton = new Button { Text = "Цвет...", Location = new Point(12, 12), Width = 100, BackColor = chart.Series.IndexOf(series) >= 0 ? series.Color : Color.Empty };
            // The width is clamped first because NumericUpDown throws when Value is outside
            // Minimum..Maximum; a BorderWidth of 0 shows as 1, and 15 shows as 10.
            NumericUpDown width = new NumericUpDown { Location = new Point(130, 14), Width = 60, Minimum = 1, Maximum = 10, Value = Math.Max(1, Math.Min(10, series.BorderWidth)) };
            CheckBox visible = new CheckBox { Text = "Показывать", Location = new Point(12, 50), AutoSize = true, Checked = series.Enabled };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(12, 90) };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(130, 90) };
            colorButton.Click += (s, e) =>
            {
                // The colour dialog opens on the button's current colour; if it is cancelled, the
                // button keeps that colour.
                using (ColorDialog cd = new ColorDialog { Color = colorButton.BackColor })
                    if (cd.ShowDialog(this) == DialogResult.OK) colorButton.BackColor = cd.Color;
            };
            ok.Click += (s, e) =>
            {
                series.Color = colorButton.BackColor;
                series.BorderWidth = (int)width.Value;
                series.Enabled = visible.Checked;
                chart.Invalidate();
            };
            Controls.AddRange(new Control[] { colorButton, width, visible, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
