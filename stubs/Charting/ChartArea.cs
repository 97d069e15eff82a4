// Stand-in: a chart area of the chart library. Scales its axes to the data of its series and
// paints them plainly: strip lines, grid, lines, steps, points or bars, labels, axis titles and
// cursors.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public class ChartArea : ChartNamedElement
  {
    internal Chart Owner;

    // Plot rectangle of the last paint and whether bars turned the axes (X vertical).
    internal RectangleF PlotRect;
    internal bool Rotated;

    public ChartArea()
    {
      AxisX = new Axis(this, AxisName.X);
      AxisY = new Axis(this, AxisName.Y);
      AxisX2 = new Axis(this, AxisName.X2);
      AxisY2 = new Axis(this, AxisName.Y2);
      CursorX = new Cursor(this);
      CursorY = new Cursor(this);
    }

    public ChartArea(string name)
      : this()
    {
      Name = name;
    }

    public Axis AxisX { get; private set; }
    public Axis AxisY { get; private set; }
    public Axis AxisX2 { get; private set; }
    public Axis AxisY2 { get; private set; }
    public Cursor CursorX { get; private set; }
    public Cursor CursorY { get; private set; }
    public ElementPosition Position { get; } = new ElementPosition();
    /// <summary>
    /// InnerPlotPosition is kept but never read here, since Paint builds the plot rectangle from
    /// fixed margins; the library places the plot by it when it is not Auto.
    /// </summary>
    public ElementPosition InnerPlotPosition { get; } = new ElementPosition();
    public Color BackColor { get; set; }
    public GradientStyle BackGradientStyle { get; set; }
    /// <summary>
    /// Area alignment and 3D style are stored but not applied in this stub; the library aligns
    /// areas and draws in 3D by them.
    /// </summary>
    public AreaAlignmentOrientations AlignmentOrientation { get; set; } = AreaAlignmentOrientations.Vertical;
    public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();

    /// <summary>
    /// Scales the axes to the current data now; unset Minimum/Maximum then read the computed
    /// values.
    /// </summary>
    public void RecalculateAxesScale()
    {
      double[] x = { double.NaN, double.NaN }, y = { double.NaN, double.NaN }, y2 = { double.NaN, double.NaN };
      bool isDate = false;
      ChartValueType xType = ChartValueType.Auto;
      Rotated = false;
      foreach (Series s in MySeries())
      {
        bool bars = IsBar(s.ChartType) || IsColumn(s.ChartType);
        Rotated |= IsBar(s.ChartType);
        if (s.XValueType == ChartValueType.DateTime || s.XValueType == ChartValueType.Date || s.XValueType == ChartValueType.Time)
        {
          isDate = true;
          xType = s.XValueType;
        }
        double[] yr = s.YAxisType == AxisType.Secondary ? y2 : y;
        for (int i = 0; i < s.Points.Count; i++)
        {
          DataPoint p = s.Points[i];
          if (p.IsEmpty || p.YValues.Length == 0)
            continue;
          double px = s.IsXValueIndexed ? i + 1 : p.XValue;
          Widen(x, px);
          if (s.IsXValueIndexed && bars)
          {
            Widen(x, px - 1);
            Widen(x, px + 1);
          }
          Widen(yr, p.YValues[0]);
          if (bars)
            Widen(yr, 0);
        }
      }
      AxisX.SetScale(x[0], x[1], isDate, xType);
      AxisX2.SetScale(x[0], x[1], isDate, xType);
      AxisY.SetScale(y[0], y[1], false, ChartValueType.Auto);
      AxisY2.SetScale(y2[0], y2[1], false, ChartValueType.Auto);
    }

    internal void Invalidate()
    {
      if (Owner != null)
        Owner.Invalidate();
    }

    private static void Widen(double[] r, double v)
    {
      if (double.IsNaN(v) || double.IsInfinity(v))
        return;
      if (double.IsNaN(r[0]) || v < r[0])
        r[0] = v;
      if (double.IsNaN(r[1]) || v > r[1])
        r[1] = v;
    }

    private static bool IsBar(SeriesChartType t)
    {
      return t == SeriesChartType.Bar || t == SeriesChartType.StackedBar || t == SeriesChartType.StackedBar100 || t == SeriesChartType.RangeBar;
    }

    private static bool IsColumn(SeriesChartType t)
    {
      return t == SeriesChartType.Column || t == SeriesChartType.StackedColumn || t == SeriesChartType.StackedColumn100 || t == SeriesChartType.RangeColumn;
    }

    /// <summary>
    /// Series drawn in this area: named for it, or unnamed when this is the first area.
    /// </summary>
    private List<Series> MySeries()
    {
      List<Series> list = new List<Series>();
      if (Owner == null)
        return list;
      bool first = Owner.ChartAreas.Count > 0 && Owner.ChartAreas[0] == this;
      foreach (Series s in Owner.Series)
        if (s.Enabled && (s.ChartArea == Name || (first && Owner.ChartAreas.IndexOf(s.ChartArea) < 0)))
          list.Add(s);
      return list;
    }

    /// <summary>
    /// Horizontal pixel range for the horizontal axis, vertical one (bottom to top) otherwise.
    /// </summary>
    private bool IsHorizontal(Axis a)
    {
      return (a == AxisX || a == AxisX2) != Rotated;
    }

    internal float Pixel(Axis a, double v)
    {
      return IsHorizontal(a) ? a.ToPixel(v, PlotRect.Left, PlotRect.Right) : a.ToPixel(v, PlotRect.Bottom, PlotRect.Top);
    }

    internal double Value(Axis a, PointF p)
    {
      return IsHorizontal(a) ? a.FromPixel(p.X, PlotRect.Left, PlotRect.Right) : a.FromPixel(p.Y, PlotRect.Bottom, PlotRect.Top);
    }

    internal void Paint(Graphics g, RectangleF rect, Font font)
    {
      RecalculateAxesScale();
      List<Series> series = MySeries();
      bool useY2 = !Rotated && series.Exists(s => s.YAxisType == AxisType.Secondary);
      Axis h = Rotated ? AxisY : AxisX;
      Axis v = Rotated ? AxisX : AxisY;
      float lh = font.GetHeight(g);
      // Room for vertical-axis labels is a fixed 55 pixels here, where the library sizes it to the
      // labels it draws.
      float left = 4 + (v.LabelStyle.Enabled ? 55 : 0) + (v.Title.Length > 0 ? lh + 2 : 0);
      float bottom = 4 + (h.LabelStyle.Enabled ? lh + 4 : 0) + (h.Title.Length > 0 ? lh + 2 : 0);
      float right = useY2 ? 4 + (AxisY2.LabelStyle.Enabled ? 55 : 0) + (AxisY2.Title.Length > 0 ? lh + 2 : 0) : 12;
      PlotRect = RectangleF.FromLTRB(rect.Left + left, rect.Top + 8, rect.Right - right, rect.Bottom - bottom);
      if (PlotRect.Width < 4 || PlotRect.Height < 4)
        return;
      // Only a plain fill: BackGradientStyle is ignored here, while the library paints the
      // gradient.
      if (BackColor.A != 0)
        using (Brush b = new SolidBrush(BackColor))
          g.FillRectangle(b, rect);

      List<Axis> axes = new List<Axis> { h, v };
      if (useY2)
        axes.Add(AxisY2);
      foreach (Axis a in axes)
        PaintStripLines(g, a);
      foreach (Axis a in axes)
        PaintGridAndLabels(g, a, font, a == AxisY2 ? 1 : IsHorizontal(a) ? 0 : -1);

      GraphicsState state = g.Save();
      g.SetClip(PlotRect);
      foreach (Series s in series)
        PaintSeries(g, s, s.YAxisType == AxisType.Secondary && !Rotated ? AxisY2 : AxisY);
      PaintCursor(g, CursorX, AxisX);
      PaintCursor(g, CursorY, AxisY);
      g.Restore(state);

      g.DrawLine(Pens.Black, PlotRect.Left, PlotRect.Top, PlotRect.Left, PlotRect.Bottom);
      g.DrawLine(Pens.Black, PlotRect.Left, PlotRect.Bottom, PlotRect.Right, PlotRect.Bottom);
      if (useY2)
        g.DrawLine(Pens.Black, PlotRect.Right, PlotRect.Top, PlotRect.Right, PlotRect.Bottom);

      // Axis titles: below the horizontal axis, turned up beside the vertical ones.
      if (h.Title.Length > 0)
        DrawText(g, h.Title, font, h.TitleForeColor, new PointF(PlotRect.Left + PlotRect.Width / 2, rect.Bottom - 2 - lh / 2), false);
      if (v.Title.Length > 0)
        DrawText(g, v.Title, font, v.TitleForeColor, new PointF(rect.Left + 2 + lh / 2, PlotRect.Top + PlotRect.Height / 2), true);
      if (useY2 && AxisY2.Title.Length > 0)
        DrawText(g, AxisY2.Title, font, AxisY2.TitleForeColor, new PointF(rect.Right - 2 - lh / 2, PlotRect.Top + PlotRect.Height / 2), true);
    }

    /// <summary>
    /// Text centred on a point, turned 90° counter-clockwise when vertical.
    /// </summary>
    internal static void DrawText(Graphics g, string text, Font font, Color color, PointF center, bool vertical)
    {
      GraphicsState state = g.Save();
      g.TranslateTransform(center.X, center.Y);
      if (vertical)
        g.RotateTransform(-90);
      SizeF sz = g.MeasureString(text, font);
      using (Brush b = new SolidBrush(color))
        g.DrawString(text, font, b, -sz.Width / 2, -sz.Height / 2);
      g.Restore(state);
    }

    private RectangleF Band(Axis a, double from, double to)
    {
      float p1 = Pixel(a, from), p2 = Pixel(a, to);
      if (IsHorizontal(a))
        return RectangleF.FromLTRB(Math.Min(p1, p2), PlotRect.Top, Math.Max(p1, p2), PlotRect.Bottom);
      return RectangleF.FromLTRB(PlotRect.Left, Math.Min(p1, p2), PlotRect.Right, Math.Max(p1, p2));
    }

    private void PaintStripLines(Graphics g, Axis a)
    {
      foreach (StripLine s in a.StripLines)
      {
        // Interval 0: one strip at IntervalOffset; otherwise one every Interval from the minimum.
        double start = s.Interval > 0 ? a.ViewMin + s.IntervalOffset : s.IntervalOffset;
        for (int i = 0; i < 500; i++)
        {
          double from = start + i * s.Interval;
          if (from > a.ViewMax || (i > 0 && !(s.Interval > 0)))
            break;
          RectangleF r = RectangleF.Intersect(Band(a, from, from + s.StripWidth), PlotRect);
          Color c = s.StripWidth > 0 || s.BorderColor.IsEmpty ? s.BackColor : s.BorderColor;
          using (Brush b = new SolidBrush(c))
            g.FillRectangle(b, r.X, r.Y, Math.Max(r.Width, 1), Math.Max(r.Height, 1));
        }
      }
    }

    /// <summary>
    /// Grid lines across the plot and labels beside it: side 0 below, -1 left, 1 right.
    /// </summary>
    private void PaintGridAndLabels(Graphics g, Axis a, Font font, int side)
    {
      if (a.MajorGrid.Enabled)
        using (Pen pen = MakePen(a.MajorGrid.LineColor, 1, a.MajorGrid.LineDashStyle))
          foreach (double t in a.Ticks(a.MajorGrid.Interval))
          {
            float p = Pixel(a, t);
            if (side == 0)
              g.DrawLine(pen, p, PlotRect.Top, p, PlotRect.Bottom);
            else
              g.DrawLine(pen, PlotRect.Left, p, PlotRect.Right, p);
          }
      if (!a.LabelStyle.Enabled)
        return;
      foreach (double t in a.Ticks(a.LabelStyle.Interval))
      {
        string text = a.FormatLabel(t);
        SizeF sz = g.MeasureString(text, font);
        float p = Pixel(a, t);
        PointF at = side == 0 ? new PointF(p - sz.Width / 2, PlotRect.Bottom + 3)
          : side < 0 ? new PointF(PlotRect.Left - 3 - sz.Width, p - sz.Height / 2)
          : new PointF(PlotRect.Right + 3, p - sz.Height / 2);
        g.DrawString(text, font, Brushes.Black, at);
      }
    }

    internal static Pen MakePen(Color color, int width, ChartDashStyle dash)
    {
      Pen pen = new Pen(color, Math.Max(width, 1));
      switch (dash)
      {
        case ChartDashStyle.Dash: pen.DashStyle = DashStyle.Dash; break;
        case ChartDashStyle.DashDot: pen.DashStyle = DashStyle.DashDot; break;
        case ChartDashStyle.DashDotDot: pen.DashStyle = DashStyle.DashDotDot; break;
        case ChartDashStyle.Dot: pen.DashStyle = DashStyle.Dot; break;
      }
      return pen;
    }

    private void PaintSeries(Graphics g, Series s, Axis yAxis)
    {
      Color color = Owner.GetSeriesColor(s);
      int n = s.Points.Count;
      PointF?[] pts = new PointF?[n];
      for (int i = 0; i < n; i++)
      {
        DataPoint p = s.Points[i];
        // Only the first Y value is read, so range and bubble series lose their second value; the
        // library uses it for the range end or the bubble size.
        if (p.IsEmpty || p.YValues.Length == 0 || double.IsNaN(p.YValues[0]))
          continue;
        float px = Pixel(AxisX, s.IsXValueIndexed ? i + 1 : p.XValue);
        float py = Pixel(yAxis, p.YValues[0]);
        pts[i] = Rotated ? new PointF(py, px) : new PointF(px, py);
      }

      bool bar = IsBar(s.ChartType), column = IsColumn(s.ChartType);
      bool points = s.ChartType == SeriesChartType.Point || s.ChartType == SeriesChartType.FastPoint || s.ChartType == SeriesChartType.Bubble;
      // Stacked types are drawn as plain bars without stacking or 100% scaling, and bars of
      // several series overlap at the same X instead of standing side by side. Every other type
      // that is not a point type, areas and pies included, is drawn as an unfilled line. The
      // library fills areas and draws pies as sectors.
      if (bar || column)
        PaintBars(g, s, yAxis, pts, color);
      else if (!points)
        PaintLines(g, s, pts, color);

      if (points || s.MarkerStyle != MarkerStyle.None)
        for (int i = 0; i < n; i++)
          if (pts[i].HasValue)
          {
            DataPoint p = s.Points[i];
            float m = p.MarkerSize;
            Color mc = !p.MarkerColor.IsEmpty ? p.MarkerColor : !s.MarkerColor.IsEmpty ? s.MarkerColor : color;
            RectangleF r = new RectangleF(pts[i].Value.X - m / 2, pts[i].Value.Y - m / 2, m, m);
            // Every marker style but Square is drawn as a circle here; the library draws
            // triangles, diamonds, crosses and stars in their own shapes.
            using (Brush b = new SolidBrush(mc))
              if (s.MarkerStyle == MarkerStyle.Square)
                g.FillRectangle(b, r);
              else
                g.FillEllipse(b, r);
          }

      if (s.IsValueShownAsLabel)
        for (int i = 0; i < n; i++)
          if (pts[i].HasValue)
          {
            string text = s.Points[i].YValues[0].ToString(String.IsNullOrEmpty(s.LabelFormat) ? "G" : s.LabelFormat);
            SizeF sz = g.MeasureString(text, s.Font);
            PointF at = bar ? new PointF(pts[i].Value.X + 2, pts[i].Value.Y - sz.Height / 2)
              : new PointF(pts[i].Value.X - sz.Width / 2, pts[i].Value.Y - sz.Height - 2);
            if (bar && at.X + sz.Width > PlotRect.Right)
              at.X = pts[i].Value.X - sz.Width - 2;
            if (!s.LabelBackColor.IsEmpty)
              using (Brush b = new SolidBrush(s.LabelBackColor))
                g.FillRectangle(b, at.X, at.Y, sz.Width, sz.Height);
            g.DrawString(text, s.Font, Brushes.Black, at);
          }
    }

    private void PaintLines(Graphics g, Series s, PointF?[] pts, Color color)
    {
      using (Pen pen = MakePen(color, s.BorderWidth, s.BorderDashStyle))
      {
        // Runs of points without an empty one in between; steps hold the value up to the next X.
        List<PointF> run = new List<PointF>();
        for (int i = 0; i <= pts.Length; i++)
        {
          if (i < pts.Length && pts[i].HasValue)
          {
            PointF p = pts[i].Value;
            if (s.ChartType == SeriesChartType.StepLine && run.Count > 0)
              run.Add(Rotated ? new PointF(run[run.Count - 1].X, p.Y) : new PointF(p.X, run[run.Count - 1].Y));
            run.Add(p);
            continue;
          }
          if (run.Count > 1)
          {
            if (s.ChartType == SeriesChartType.Spline || s.ChartType == SeriesChartType.SplineArea || s.ChartType == SeriesChartType.SplineRange)
              g.DrawCurve(pen, run.ToArray());
            else
              g.DrawLines(pen, run.ToArray());
          }
          run.Clear();
        }
      }
    }

    private void PaintBars(Graphics g, Series s, Axis yAxis, PointF?[] pts, Color color)
    {
      // Bar thickness: 0.8 of the smallest X step (1 when indexed).
      double step = s.IsXValueIndexed ? 1 : double.MaxValue;
      for (int i = 1; i < s.Points.Count && !s.IsXValueIndexed; i++)
      {
        double d = Math.Abs(s.Points[i].XValue - s.Points[i - 1].XValue);
        if (d > 0 && d < step)
          step = d;
      }
      if (step == double.MaxValue)
        step = (AxisX.ViewMax - AxisX.ViewMin) / 10;
      float thick = 0.8F * Math.Abs(Pixel(AxisX, AxisX.ViewMin + step) - Pixel(AxisX, AxisX.ViewMin));
      float zero = Pixel(yAxis, Math.Min(Math.Max(0, yAxis.ViewMin), yAxis.ViewMax));
      using (Brush b = new SolidBrush(color))
        foreach (PointF? pt in pts)
        {
          if (!pt.HasValue)
            continue;
          PointF p = pt.Value;
          RectangleF r = Rotated ? RectangleF.FromLTRB(Math.Min(p.X, zero), p.Y - thick / 2, Math.Max(p.X, zero), p.Y + thick / 2)
            : RectangleF.FromLTRB(p.X - thick / 2, Math.Min(p.Y, zero), p.X + thick / 2, Math.Max(p.Y, zero));
          g.FillRectangle(b, r);
          if (!s.BorderColor.IsEmpty && s.BorderColor.A != 0)
            using (Pen pen = new Pen(s.BorderColor))
              g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
        }
    }

    private void PaintCursor(Graphics g, Cursor c, Axis a)
    {
      if (double.IsNaN(c.Position))
        return;
      float p = Pixel(a, c.Position);
      if (IsHorizontal(a))
        g.DrawLine(Pens.Red, p, PlotRect.Top, p, PlotRect.Bottom);
      else
        g.DrawLine(Pens.Red, PlotRect.Left, p, PlotRect.Right, p);
    }
  }
}
