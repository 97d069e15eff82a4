// Stand-in: the enumerations of the chart library that the program uses (names and order as in
// System.Windows.Forms.DataVisualization.Charting).
using System;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public enum SeriesChartType
  {
    Point, FastPoint, Bubble, Line, Spline, StepLine, FastLine, Bar, StackedBar, StackedBar100,
    Column, StackedColumn, StackedColumn100, Area, SplineArea, StackedArea, StackedArea100, Pie,
    Doughnut, Stock, Candlestick, Range, SplineRange, RangeBar, RangeColumn, Radar, Polar, ErrorBar,
    BoxPlot, Renko, ThreeLineBreak, Kagi, PointAndFigure, Funnel, Pyramid
  }

  public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }

  public enum ChartValueType { Auto, Double, Single, Int32, Int64, UInt32, UInt64, String, DateTime, Date, Time, DateTimeOffset }

  public enum DateTimeIntervalType { Auto, Number, Years, Months, Weeks, Days, Hours, Minutes, Seconds, Milliseconds, NotSet }

  public enum IntervalAutoMode { FixedCount, VariableCount }

  public enum TickMarkStyle { None, OutsideArea, InsideArea, AcrossAxis }

  public enum LegendCellColumnType { Text, SeriesSymbol }

  public enum AxisType { Primary, Secondary }

  public enum AxisName { X, Y, X2, Y2 }

  public enum ChartImageFormat { Jpeg, Png, Bmp, Tiff, Gif, Emf, EmfDual, EmfPlus }

  public enum GradientStyle { None, LeftRight, TopBottom, Center, DiagonalLeft, DiagonalRight, HorizontalCenter, VerticalCenter }

  public enum ChartColorPalette { None, Bright, Grayscale, Excel, Light, Pastel, EarthTones, SemiTransparent, Berry, Chocolate, Fire, SeaGreen, BrightPastel }

  [Flags]
  public enum AreaAlignmentOrientations { None = 0, Vertical = 1, Horizontal = 2, All = 3 }

  public enum LightStyle { None, Simplistic, Realistic }

  public enum MarkerStyle { None, Square, Circle, Diamond, Triangle, Cross, Star4, Star5, Star6, Star10 }

  public enum Docking { Top, Right, Bottom, Left }
}
