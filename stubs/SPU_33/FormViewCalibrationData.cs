// Stand-in: the host program's window that shows the calibration points before they are written
// (SPU_33.Forms.FormViewCalibrationData): a plain table of the points.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SPU_33.Forms
{
  public class FormViewCalibrationData : Form
  {
    private readonly DataGridView m_Grid = new DataGridView();

    /// <summary>points: frequency → pulse value N; srcFreqs: the frequencies that were measured (the rest are interpolated).</summary>
    public FormViewCalibrationData(SortedList<double, double> points, IList<double> srcFreqs)
    {
      Text = "Точки калибровки";
      ClientSize = new Size(480, 520);
      StartPosition = FormStartPosition.CenterParent;

      m_Grid.Dock = DockStyle.Fill;
      m_Grid.ReadOnly = true;
      m_Grid.AllowUserToAddRows = false;
      m_Grid.AllowUserToDeleteRows = false;
      m_Grid.RowHeadersVisible = false;
      m_Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      m_Grid.Columns.Add("N", "№");
      m_Grid.Columns.Add("F", "F, Гц");
      m_Grid.Columns.Add("K", "N, м³/имп");
      m_Grid.Columns.Add("S", "Точка");
      for (int i = 0; i < points.Count; i++)
      {
        bool measured = srcFreqs.Contains(points.Keys[i]);
        m_Grid.Rows.Add(i + 1, points.Keys[i].ToString("F3"), points.Values[i].ToString("G6"), measured ? "измерена" : "сплайн");
        if (measured)
        {
          m_Grid.Rows[i].DefaultCellStyle.BackColor = Color.GreenYellow;
        }
      }
      Controls.Add(m_Grid);
    }
  }
}
