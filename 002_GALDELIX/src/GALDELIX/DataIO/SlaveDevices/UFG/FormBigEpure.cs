/*
 * Shows a flow-velocity profile in a chart that fills the window. The constructor builds one chart
 * area and one line series. Each UpdateEpure call replaces the series points with a slice of a
 * speed array, numbering rays from 1 on the X axis.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>Enlarged flow-velocity profile: the speed of each ray of the flow meter.</summary>
    internal class FormBigEpure : Form
    {
        private readonly Chart m_Chart = new Chart { Dock = DockStyle.Fill };
        private readonly Series m_Speeds = new Series("Скорость потока") { ChartType = SeriesChartType.Line, MarkerStyle = MarkerStyle.Circle, MarkerSize = 8, BorderWidth = 3, Color = Color.RoyalBlue };

        public FormBigEpure()
        {
            Text = "Эпюра скоростей потока";
            ClientSize = new Size(640, 480);
            ChartArea area = new ChartArea("Epure");
            area.AxisX.Title = "Луч";
            area.AxisY.Title = "Скорость, м/с";
            m_Chart.ChartAreas.Add(area);
            m_Chart.Series.Add(m_Speeds);
            Controls.Add(m_Chart);
        }

        /// <summary>Shows speeds[offset .. offset + count - 1], ray by ray.</summary>
        public void UpdateEpure(float[] speeds, int offset, int count)
        {
            m_Speeds.Points.Clear();
            // The loop stops at count or at the end of the array, so a slice past the end shows
            // fewer points. For example, with length 8, offset 4 and count 6, rays 1..4 show
            // speeds[4..7].
            for (int i = 0; i < count && offset + i < speeds.Length; i++)
                m_Speeds.Points.AddXY(i + 1, speeds[offset + i]);
            // Rescales the axes to the new points, then forces a redraw.
            m_Chart.ChartAreas[0].RecalculateAxesScale();
            m_Chart.Invalidate();
        }
    }
}
