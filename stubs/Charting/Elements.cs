// Stand-in: the chart elements of the chart library that the program uses (series, data points,
// legends, titles, strip lines, cursors and the appearance parts of axes), kept as plain data
// that Chart and ChartArea paint.
using System;
using System.Drawing;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public class DataPoint : ChartNamedElement
  {
    internal Series m_Series;
    private int m_MarkerSize = -1;

    public DataPoint()
    {
      YValues = new double[1];
    }

    public DataPoint(double xValue, double yValue)
    {
      XValue = xValue;
      YValues = new double[] { yValue };
    }

    public double XValue { get; set; }

    public double[] YValues { get; set; }

    public bool IsEmpty { get; set; }

    /// <summary>
    /// Marker size of this point; until set, the series' one.
    /// </summary>
    public int MarkerSize
    {
      get { return m_MarkerSize >= 0 ? m_MarkerSize : (m_Series != null ? m_Series.MarkerSize : 5); }
      set { m_MarkerSize = value; }
    }

    /// <summary>
    /// Marker colour of this point; Color.Empty = the series' one.
    /// </summary>
    public Color MarkerColor { get; set; }

    /// <summary>
    /// Sets the Y values; a DateTime becomes its OLE Automation date.
    /// </summary>
    public void SetValueY(params object[] yValue)
    {
      double[] v = new double[yValue.Length];
      for (int i = 0; i < v.Length; i++)
        v[i] = ToDouble(yValue[i]);
      YValues = v;
    }

    internal static double ToDouble(object value)
    {
      if (value is DateTime)
        return ((DateTime)value).ToOADate();
      return Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }
  }

  public class Series : ChartNamedElement
  {
    internal Chart Owner;

    public Series()
      : this(String.Empty)
    {
    }

    public Series(string name)
    {
      Name = name;
      Points = new DataPointCollection(this);
    }

    public DataPointCollection Points { get; private set; }
    public string ChartArea { get; set; } = String.Empty;
    private SeriesChartType m_ChartType = SeriesChartType.Column;
    public SeriesChartType ChartType { get { return m_ChartType; } set { m_ChartType = value; OnChanged(); } }
    private AxisType m_YAxisType;
    public AxisType YAxisType { get { return m_YAxisType; } set { m_YAxisType = value; OnChanged(); } }
    /// <summary>
    /// Unlike the library, whose property setters redraw the chart, only setters here that go
    /// through a backing field call OnChanged. Setting XValueType, BorderColor, Font,
    /// IsValueShownAsLabel or any other auto-property in this class leaves the chart unpainted
    /// until something else repaints it.
    /// </summary>
    public ChartValueType XValueType { get; set; }
    public ChartValueType YValueType { get; set; }
    public bool IsXValueIndexed { get; set; }
    private bool m_Enabled = true;
    public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; OnChanged(); } }
    private Color m_Color;
    public Color Color { get { return m_Color; } set { m_Color = value; OnChanged(); } }
    public Color BorderColor { get; set; }
    private int m_BorderWidth = 1;
    public int BorderWidth { get { return m_BorderWidth; } set { m_BorderWidth = value; OnChanged(); } }
    private ChartDashStyle m_BorderDashStyle = ChartDashStyle.Solid;
    public ChartDashStyle BorderDashStyle { get { return m_BorderDashStyle; } set { m_BorderDashStyle = value; OnChanged(); } }
    public Color BackSecondaryColor { get; set; }
    public Color ShadowColor { get; set; }
    public string CustomProperties { get; set; } = String.Empty;
    public string Legend { get; set; } = String.Empty;
    private string m_LegendText = String.Empty;
    public string LegendText { get { return m_LegendText; } set { m_LegendText = value; OnChanged(); } }
    public bool IsVisibleInLegend { get; set; } = true;
    private MarkerStyle m_MarkerStyle;
    public MarkerStyle MarkerStyle { get { return m_MarkerStyle; } set { m_MarkerStyle = value; OnChanged(); } }
    private int m_MarkerSize = 5;
    public int MarkerSize { get { return m_MarkerSize; } set { m_MarkerSize = value; OnChanged(); } }
    public Color MarkerColor { get; set; }
    public Color MarkerBorderColor { get; set; }
    public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8F);
    public bool IsValueShownAsLabel { get; set; }
    private string m_LabelFormat = String.Empty;
    public string LabelFormat { get { return m_LabelFormat; } set { m_LabelFormat = value; OnChanged(); } }
    public Color LabelBackColor { get; set; }
    public ChartDashStyle LabelBorderDashStyle { get; set; } = ChartDashStyle.Solid;
  }

  public class Legend : ChartNamedElement
  {
    private bool m_Enabled = true;
    public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; OnChanged(); } }
    public string Title { get; set; } = String.Empty;
    public bool InterlacedRows { get; set; }
    public Color InterlacedRowsColor { get; set; }
    public LegendCellColumnCollection CellColumns { get; } = new LegendCellColumnCollection();
  }

  public class LegendCellColumn : ChartNamedElement
  {
    public LegendCellColumnType ColumnType { get; set; }
  }

  public class Title : ChartNamedElement
  {
    public Title()
    {
    }

    public Title(string text)
    {
      Text = text;
    }

    private string m_Text = String.Empty;
    public string Text { get { return m_Text; } set { m_Text = value; OnChanged(); } }
    public Docking Docking { get; set; }
    public string DockedToChartArea { get; set; } = "NotSet";
    public bool IsDockedInsideChartArea { get; set; } = true;
    public Color BackColor { get; set; }
  }

  public class StripLine : ChartElement
  {
    public Color BackColor { get; set; }
    public Color BorderColor { get; set; }
    public double Interval { get; set; }
    public DateTimeIntervalType IntervalType { get; set; }
    public double IntervalOffset { get; set; }
    public DateTimeIntervalType IntervalOffsetType { get; set; }
    public double StripWidth { get; set; }
    public DateTimeIntervalType StripWidthType { get; set; }
  }

  /// <summary>
  /// Grid, TickMark and LabelStyle are not chart elements in this stub, so changing them never
  /// triggers a repaint; in the library, changing these axis settings redraws the chart.
  /// </summary>
  public class Grid
  {
    public bool Enabled { get; set; } = true;
    public double Interval { get; set; } = double.NaN;
    public DateTimeIntervalType IntervalType { get; set; } = DateTimeIntervalType.NotSet;
    public Color LineColor { get; set; } = Color.Black;
    public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
  }

  public class TickMark : Grid
  {
    public float Size { get; set; } = 1F;
    public TickMarkStyle TickMarkStyle { get; set; } = TickMarkStyle.OutsideArea;
  }

  public class LabelStyle
  {
    public bool Enabled { get; set; } = true;
    public string Format { get; set; } = String.Empty;
    public double Interval { get; set; } = double.NaN;
  }

  public class AxisScrollBar
  {
    public Color BackColor { get; set; }
  }

  public class ElementPosition
  {
    /// <summary>
    /// True: the chart lays the element out; false: X, Y, Width, Height (percent of the chart).
    /// </summary>
    public bool Auto { get; set; } = true;
    public float X { get; set; }
    public float Y { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
  }

  public class ChartArea3DStyle
  {
    public int Inclination { get; set; } = 30;
    public bool IsClustered { get; set; }
    public bool IsRightAngleAxes { get; set; } = true;
    public LightStyle LightStyle { get; set; } = LightStyle.Simplistic;
  }

  public class Cursor
  {
    private readonly ChartArea m_Area;
    private double m_Position = double.NaN;

    internal Cursor(ChartArea area)
    {
      m_Area = area;
    }

    /// <summary>
    /// Cursor value on its axis; NaN = no cursor drawn.
    /// </summary>
    public double Position
    {
      get { return m_Position; }
      set { m_Position = value; m_Area.Invalidate(); }
    }

    /// <summary>
    /// When true, a click or drag in the plot moves the cursor (Chart raises the cursor events).
    /// </summary>
    public bool IsUserEnabled { get; set; }
    public DateTimeIntervalType IntervalType { get; set; }
  }

  public class CursorEventArgs : EventArgs
  {
    public CursorEventArgs(ChartArea chartArea, Axis axis, double newPosition)
    {
      ChartArea = chartArea;
      Axis = axis;
      NewPosition = newPosition;
    }

    public ChartArea ChartArea { get; private set; }
    public Axis Axis { get; private set; }
    public double NewPosition { get; set; }
  }
}
