// Stand-in: an axis of the chart library. Keeps the range and appearance the program sets; an
// unset (NaN) Minimum or Maximum is computed from the data when the area is scaled, and then
// read back as the computed value, as in the real library.
using System;
using System.Drawing;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public class Axis
  {
    private static readonly double[] s_DateSteps = { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200, 86400 };

    private readonly ChartArea m_Area;
    private double m_Minimum = double.NaN, m_Maximum = double.NaN;
    private double m_AutoMinimum = double.NaN, m_AutoMaximum = double.NaN;

    // Scale of the last layout: shown range, step of grid and labels, values are OA dates.
    internal double ViewMin = 0, ViewMax = 1, Step = 0.2;
    internal bool IsDate;
    internal ChartValueType ValueType;

    internal Axis(ChartArea area, AxisName name)
    {
      m_Area = area;
      AxisName = name;
    }

    public AxisName AxisName { get; private set; }

    public double Minimum
    {
      get { return double.IsNaN(m_Minimum) ? m_AutoMinimum : m_Minimum; }
      set { m_Minimum = value; m_AutoMinimum = double.NaN; m_Area.Invalidate(); }
    }

    public double Maximum
    {
      get { return double.IsNaN(m_Maximum) ? m_AutoMaximum : m_Maximum; }
      set { m_Maximum = value; m_AutoMaximum = double.NaN; m_Area.Invalidate(); }
    }

    /// <summary>
    /// Step of grid lines and labels; 0 = chosen from the range.
    /// </summary>
    public double Interval { get; set; }
    public IntervalAutoMode IntervalAutoMode { get; set; }
    public bool IsReversed { get; set; }
    public double Crossing { get; set; } = double.NaN;
    public bool IsMarksNextToAxis { get; set; } = true;
    private string m_Title = String.Empty;
    public string Title { get { return m_Title; } set { m_Title = value; m_Area.Invalidate(); } }
    private Color m_TitleForeColor = Color.Black;
    public Color TitleForeColor { get { return m_TitleForeColor; } set { m_TitleForeColor = value; m_Area.Invalidate(); } }
    public Grid MajorGrid { get; } = new Grid();
    public TickMark MajorTickMark { get; } = new TickMark();
    public LabelStyle LabelStyle { get; } = new LabelStyle();
    public AxisScrollBar ScrollBar { get; } = new AxisScrollBar();
    public StripLinesCollection StripLines { get; } = new StripLinesCollection();

    /// <summary>
    /// Sets the shown range from the data range (dataMin NaN = no data) and the set limits.
    /// </summary>
    internal void SetScale(double dataMin, double dataMax, bool isDate, ChartValueType valueType)
    {
      IsDate = isDate;
      ValueType = valueType;
      bool hasData = !double.IsNaN(dataMin);
      double lo = double.IsNaN(m_Minimum) ? (hasData ? dataMin : 0) : m_Minimum;
      double hi = double.IsNaN(m_Maximum) ? (hasData ? dataMax : lo + 1) : m_Maximum;
      if (hi <= lo)
      {
        double pad = isDate ? 1.0 / 1440 : (lo == 0 ? 1 : Math.Abs(lo) * 0.1);
        if (double.IsNaN(m_Minimum))
          lo = hi - pad;
        if (double.IsNaN(m_Maximum) || hi <= lo)
          hi = lo + 2 * pad;
      }
      Step = Interval > 0 ? Interval : NiceStep((hi - lo) / 5, isDate);
      if (double.IsNaN(m_Minimum))
        lo = Math.Floor(lo / Step) * Step;
      if (double.IsNaN(m_Maximum))
        hi = Math.Ceiling(hi / Step) * Step;
      ViewMin = lo;
      ViewMax = hi;
      m_AutoMinimum = hasData ? lo : double.NaN;
      m_AutoMaximum = hasData ? hi : double.NaN;
    }

    private static double NiceStep(double raw, bool isDate)
    {
      if (!(raw > 0))
        return 1;
      if (isDate)
      {
        foreach (double s in s_DateSteps)
          if (s >= raw * 86400)
            return s / 86400;
      }
      double e = Math.Pow(10, Math.Floor(Math.Log10(raw)));
      double f = raw / e;
      return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * e;
    }

    /// <summary>
    /// Pixel of a value between the pixels of the range ends (from = ViewMin unless reversed).
    /// </summary>
    internal float ToPixel(double v, float from, float to)
    {
      if (IsReversed)
      {
        float t = from;
        from = to;
        to = t;
      }
      return (float)(from + (v - ViewMin) / (ViewMax - ViewMin) * (to - from));
    }

    internal double FromPixel(float p, float from, float to)
    {
      if (IsReversed)
      {
        float t = from;
        from = to;
        to = t;
      }
      return ViewMin + (p - from) / (to - from) * (ViewMax - ViewMin);
    }

    /// <summary>
    /// Values of grid lines or labels: multiples of step inside the shown range.
    /// </summary>
    internal System.Collections.Generic.IEnumerable<double> Ticks(double step)
    {
      if (!(step > 0))
        step = Step;
      double first = Math.Ceiling(ViewMin / step - 1e-9) * step;
      for (int i = 0; i <= 500; i++)
      {
        double v = first + i * step;
        if (v > ViewMax + step * 1e-9)
          yield break;
        yield return v;
      }
    }

    internal string FormatLabel(double v)
    {
      string f = LabelStyle.Format;
      if (IsDate)
      {
        if (String.IsNullOrEmpty(f))
          f = ValueType == ChartValueType.Time ? "T" : ValueType == ChartValueType.Date ? "d" : "G";
        return DateTime.FromOADate(v).ToString(f);
      }
      return Math.Round(v, 9).ToString(String.IsNullOrEmpty(f) ? "G" : f);
    }
  }
}
