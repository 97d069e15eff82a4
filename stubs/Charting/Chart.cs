// Stand-in: the Chart control of the chart library System.Windows.Forms.DataVisualization. It
// keeps what the program puts in (areas, series and points, legends, titles) and paints it
// plainly: titles, a legend listing the series, and each area with its axes and series. SaveImage
// writes the same picture to a file or stream; a click or drag in a plot moves the cursors that
// the user may move, raising CursorPositionChanging/Changed.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Windows.Forms.DataVisualization.Charting
{
  public class Chart : Control, ISupportInitialize
  {
    // The library's default palette (BrightPastel).
    private static readonly Color[] s_BrightPastel =
    {
      Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10),
      Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105),
      Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75),
      Color.FromArgb(0, 92, 219), Color.FromArgb(243, 210, 136), Color.FromArgb(80, 99, 129)
    };

    public Chart()
    {
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
      BackColor = Color.White;
      Action changed = Invalidate;
      ChartAreas = new ChartAreaCollection { Owner = this, Changed = changed };
      Series = new SeriesCollection { Owner = this, Changed = changed };
      Legends = new LegendCollection { Changed = changed };
      Titles = new TitleCollection { Changed = changed };
    }

    public ChartAreaCollection ChartAreas { get; private set; }
    public SeriesCollection Series { get; private set; }
    public LegendCollection Legends { get; private set; }
    public TitleCollection Titles { get; private set; }
    public Color BorderlineColor { get; set; } = Color.Black;
    public ChartDashStyle BorderlineDashStyle { get; set; }
    public int BorderlineWidth { get; set; } = 1;
    public GradientStyle BackGradientStyle { get; set; }
    public ChartColorPalette Palette { get; set; } = ChartColorPalette.BrightPastel;
    public Color[] PaletteCustomColors { get; set; } = new Color[0];

    public event EventHandler<CursorEventArgs> CursorPositionChanging;
    public event EventHandler<CursorEventArgs> CursorPositionChanged;

    public void BeginInit()
    {
    }

    public void EndInit()
    {
      Invalidate();
    }

    /// <summary>
    /// Writes the chart as painted, at the control's size, in the given format.
    /// </summary>
    public void SaveImage(string imageFileName, ChartImageFormat format)
    {
      using (FileStream fs = new FileStream(imageFileName, FileMode.Create, FileAccess.Write))
        SaveImage(fs, format);
    }

    public void SaveImage(Stream imageStream, ChartImageFormat format)
    {
      using (Bitmap bmp = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1)))
      {
        using (Graphics g = Graphics.FromImage(bmp))
          PaintChart(g);
        ImageFormat f;
        switch (format)
        {
          case ChartImageFormat.Jpeg: f = ImageFormat.Jpeg; break;
          case ChartImageFormat.Bmp: f = ImageFormat.Bmp; break;
          case ChartImageFormat.Tiff: f = ImageFormat.Tiff; break;
          case ChartImageFormat.Gif: f = ImageFormat.Gif; break;
          case ChartImageFormat.Png: f = ImageFormat.Png; break;
          // Every format, EMF included, is encoded here from a raster bitmap, whereas the library
          // writes its EMF formats as metafiles.
          default: f = ImageFormat.Emf; break;
        }
        bmp.Save(imageStream, f);
      }
    }

    /// <summary>
    /// The series' own colour, or the palette colour of its position.
    /// </summary>
    internal Color GetSeriesColor(Series s)
    {
      if (!s.Color.IsEmpty)
        return s.Color;
      Color[] pal = Palette == ChartColorPalette.None && PaletteCustomColors != null && PaletteCustomColors.Length > 0 ? PaletteCustomColors : s_BrightPastel;
      return pal[Math.Max(Series.IndexOf(s), 0) % pal.Length];
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      PaintChart(e.Graphics);
    }

    private void PaintChart(Graphics g)
    {
      g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
      Rectangle bounds = new Rectangle(0, 0, Width, Height);
      using (Brush b = new SolidBrush(BackColor.A == 0 ? Color.White : BackColor))
        g.FillRectangle(b, bounds);
      RectangleF r = new RectangleF(4, 4, Width - 8, Height - 8);
      if (BorderlineDashStyle != ChartDashStyle.NotSet)
        using (Pen pen = ChartArea.MakePen(BorderlineColor, BorderlineWidth, BorderlineDashStyle))
          g.DrawRectangle(pen, 1, 1, Width - 3, Height - 3);

      // Titles take a strip on their docking side, in order.
      using (Font bold = new Font(Font, FontStyle.Bold))
        foreach (Title t in Titles)
        {
          if (String.IsNullOrEmpty(t.Text))
            continue;
          SizeF sz = g.MeasureString(t.Text, bold);
          bool vertical = t.Docking == Docking.Left || t.Docking == Docking.Right;
          float th = sz.Height + 2;
          RectangleF strip = t.Docking == Docking.Top ? new RectangleF(r.X, r.Y, r.Width, th)
            : t.Docking == Docking.Bottom ? new RectangleF(r.X, r.Bottom - th, r.Width, th)
            : t.Docking == Docking.Left ? new RectangleF(r.X, r.Y, th, r.Height)
            : new RectangleF(r.Right - th, r.Y, th, r.Height);
          if (t.BackColor.A != 0)
            using (Brush b = new SolidBrush(t.BackColor))
              g.FillRectangle(b, strip);
          ChartArea.DrawText(g, t.Text, bold, ForeColor, new PointF(strip.X + strip.Width / 2, strip.Y + strip.Height / 2), vertical);
          if (t.Docking == Docking.Top)
            r = RectangleF.FromLTRB(r.Left, r.Top + th, r.Right, r.Bottom);
          else if (t.Docking == Docking.Bottom)
            r = RectangleF.FromLTRB(r.Left, r.Top, r.Right, r.Bottom - th);
          else if (t.Docking == Docking.Left)
            r = RectangleF.FromLTRB(r.Left + th, r.Top, r.Right, r.Bottom);
          else
            r = RectangleF.FromLTRB(r.Left, r.Top, r.Right - th, r.Bottom);
        }

      r = PaintLegend(g, r);

      int autoCount = 0;
      foreach (ChartArea a in ChartAreas)
        if (a.Position.Auto)
          autoCount++;
      int k = 0;
      foreach (ChartArea a in ChartAreas)
      {
        // Areas laid out by the chart are stacked from top to bottom.
        RectangleF ar = a.Position.Auto ? new RectangleF(r.X, r.Y + k++ * r.Height / autoCount, r.Width, r.Height / autoCount)
          : new RectangleF(a.Position.X * Width / 100, a.Position.Y * Height / 100, a.Position.Width * Width / 100, a.Position.Height * Height / 100);
        a.Paint(g, ar, Font);
      }
    }

    /// <summary>
    /// Each enabled legend with series is a box on the right listing colour and text of its
    /// series (series without a legend name go to the first legend); returns what is left.
    /// </summary>
    private RectangleF PaintLegend(Graphics g, RectangleF r)
    {
      for (int li = 0; li < Legends.Count; li++)
      {
        Legend legend = Legends[li];
        if (!legend.Enabled)
          continue;
        var items = new System.Collections.Generic.List<Series>();
        foreach (Series s in Series)
          if (s.IsVisibleInLegend && (s.Legend == legend.Name || (li == 0 && Legends.IndexOf(s.Legend) < 0)))
            items.Add(s);
        if (items.Count == 0)
          continue;
        float lh = Font.GetHeight(g) + 2;
        float w = g.MeasureString(legend.Title, Font).Width;
        foreach (Series s in items)
          w = Math.Max(w, g.MeasureString(LegendTextOf(s), Font).Width + 24);
        w += 8;
        float h = lh * (items.Count + (legend.Title.Length > 0 ? 1 : 0)) + 4;
        // The legend box is always put at the right, centred vertically; the library places it by
        // the legend's Docking and alignment settings.
        RectangleF box = new RectangleF(r.Right - w, r.Y + Math.Max(0, (r.Height - h) / 2), w, h);
        g.FillRectangle(Brushes.White, box);
        g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
        float y = box.Y + 2;
        if (legend.Title.Length > 0)
        {
          g.DrawString(legend.Title, Font, Brushes.Black, box.X + 4, y);
          y += lh;
        }
        for (int i = 0; i < items.Count; i++, y += lh)
        {
          if (legend.InterlacedRows && i % 2 == 1)
            using (Brush b = new SolidBrush(legend.InterlacedRowsColor))
              g.FillRectangle(b, box.X + 1, y, box.Width - 2, lh);
          using (Brush b = new SolidBrush(GetSeriesColor(items[i])))
            g.FillRectangle(b, box.X + 4, y + lh / 2 - 4, 14, 8);
          g.DrawString(LegendTextOf(items[i]), Font, Brushes.Black, box.X + 22, y);
        }
        r = RectangleF.FromLTRB(r.Left, r.Top, r.Right - w - 4, r.Bottom);
      }
      return r;
    }

    private static string LegendTextOf(Series s)
    {
      return String.IsNullOrEmpty(s.LegendText) ? s.Name : s.LegendText;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (e.Button == MouseButtons.Left)
        MoveCursors(e.Location, false);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (e.Button == MouseButtons.Left)
        MoveCursors(e.Location, false);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Button == MouseButtons.Left)
        MoveCursors(e.Location, true);
    }

    /// <summary>
    /// Puts the user-movable cursors of the area under the mouse at the mouse position: Changing
    /// while the button is down, Changed when it is released.
    /// </summary>
    private void MoveCursors(Point location, bool released)
    {
      foreach (ChartArea a in ChartAreas)
      {
        if (!a.PlotRect.Contains(location))
          continue;
        Cursor[] cursors = { a.CursorX, a.CursorY };
        Axis[] axes = { a.AxisX, a.AxisY };
        for (int i = 0; i < 2; i++)
        {
          if (!cursors[i].IsUserEnabled)
            continue;
          CursorEventArgs args = new CursorEventArgs(a, axes[i], a.Value(axes[i], location));
          EventHandler<CursorEventArgs> handler = released ? CursorPositionChanged : CursorPositionChanging;
          if (handler != null)
            handler(this, args);
          // The position is the raw axis value under the mouse; the library rounds a user-moved
          // cursor to the cursor's Interval.
          cursors[i].Position = args.NewPosition;
        }
      }
    }
  }
}
