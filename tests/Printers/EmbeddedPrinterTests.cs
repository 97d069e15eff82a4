// The embedded serial printers of the SPU plug-in (001_SPUDBModule/src/GALDELIX/EmbeddedPrinting)
// against the printer stand-in on a pseudo-terminal. Run with
// LD_PRELOAD=<repo>/stubs/serial/libptyshim.so in the environment.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using GALDELIX.EmbeddedPrinting;
using PrinterStandIn;
using Xunit;

namespace Tests.Printers
{
  /// <summary>
  /// Prints a test bitmap through each embedded printer driver to a StandInPrinter on a
  /// pseudo-terminal and compares the paper raster with the bitmap dot by dot. Each driver is used
  /// in the order Initialize, PrintBitmap, Finalize, and each call returns null on success.
  /// Protocol draws only pure blue on white, so a dot is expected exactly where a pixel is blue. A
  /// silent printer must make Initialize return the driver's connection error without any paper
  /// coming out.
  /// </summary>
  public class EmbeddedPrinterTests
  {
    /// <summary>A bitmap drawn as FormPrinting draws the protocol: full line width, in Color.Blue.</summary>
    private static Bitmap Protocol(int width, int height)
    {
      Bitmap bmp = new Bitmap(width, height);
      using (Graphics g = Graphics.FromImage(bmp))
      using (Font font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold))
      {
        g.Clear(Color.White);
        // Single-bit rendering turns off antialiasing; blended edge pixels would be neither blue
        // nor white and the dot comparison could not classify them.
        g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
        g.DrawString("Протокол поверки № 17", font, Brushes.Blue, 3, 2);
        g.FillRectangle(Brushes.Blue, width - 40, 5, 33, 30);
        g.DrawLine(new Pen(Color.Blue, 1), 0, height - 1, width - 1, height - 1);
      }
      return bmp;
    }

    [Theory]
    [InlineData(StandInPrinter.FTP639MCL)]
    [InlineData(StandInPrinter.CP405MRS)]
    [InlineData(StandInPrinter.CustomPlus4)]
    public void BitmapPrintedThroughDriver_ReachesPrinterAsSameRaster(string prnName)
    {
      using (StandInPrinter printer = new StandInPrinter(prnName))
      {
        var reports = new List<string>();
        AEmbeddedPrinter drv = AEmbeddedPrinter.S_GetPrinterInstanceByName(prnName, (s, t, p, msg) => reports.Add(msg));
        Assert.Equal(printer.DotsPerLine, drv.DotsPerLine);
        Bitmap bmp = Protocol(drv.DotsPerLine, 48);

        Assert.Null(drv.Initialize(printer.PortName));
        // 2 mm before, 3 mm after, no cut: 16 and 24 dots of feed.
        Assert.Null(drv.PrintBitmap(bmp, 2, 3, false));
        Assert.Null(drv.Finalize());

        bool[][] paper = printer.Paper;
        // At 8 dots per mm the feeds are 16 and 24 rows, so a 48-row bitmap gives 16 + 48 + 24 =
        // 88 paper rows.
        Assert.Equal(16 + bmp.Height + 24, paper.Length);
        int ink = 0;
        for (int y = 0; y < paper.Length; y++)
        {
          for (int x = 0; x < bmp.Width; x++)
          {
            // by maps a paper row back to a bitmap row; feed rows fall outside 0..47 and must be
            // blank.
            int by = y - 16;
            bool expected = by >= 0 && by < bmp.Height && bmp.GetPixel(x, by).ToArgb() == Color.Blue.ToArgb();
            Assert.True(expected == paper[y][x], string.Format("{0}: dot ({1},{2}) printed {3}", prnName, x, y, paper[y][x]));
            ink += expected ? 1 : 0;
          }
        }
        // The blue dot count must exceed the 33×30 block plus the full-width bottom rule, so a
        // blank print cannot pass by matching an empty image.
        Assert.True(ink > 33 * 30 + bmp.Width, "the test bitmap has its text and marks");
        // The CP405MRS driver reports that it detected the printer, while the others report the
        // printer's firmware version.
        Assert.Contains(reports, m => m != null && m.StartsWith(prnName == StandInPrinter.CP405MRS ? "Обнаружен принтер" : "Версия ПО принтера"));
      }
    }

    [Theory]
    [InlineData(StandInPrinter.FTP639MCL)]
    [InlineData(StandInPrinter.CP405MRS)]
    [InlineData(StandInPrinter.CP405MRS_LS)]
    [InlineData(StandInPrinter.CustomPlus4)]
    public void AbsentPrinter_InitializeGivesDriverError(string prnName)
    {
      using (StandInPrinter printer = new StandInPrinter(prnName, silent: true))
      {
        AEmbeddedPrinter drv = AEmbeddedPrinter.S_GetPrinterInstanceByName(prnName, null);
        Assert.Equal("Не удалось установить связь с принтером", drv.Initialize(printer.PortName));
        Assert.Empty(printer.Paper);
      }
    }
  }
}
