// Stand-in: the embedded serial thermal printers of the SPU plug-in (GALDELIX.EmbeddedPrinting),
// on a pseudo-terminal (stubs/serial). One model per instance, by the names the plug-in uses:
//   "FTP639MCL"                 576 dots: 0x16, 0x17 version (1 byte), 0x18 status (0x81 = ready),
//                               0x19 supply (0.11 V per unit), 1B A0, 1E 0F, 1B CD 01 6A 00,
//                               1F + 72 bytes = one row, 1D n = feed n dots, 1B 69 = cut;
//   "CP405MRS", "CP405MRS_LS"   832 dots: 1B 49 name (NUL-terminated), 1D 42 speed, 1D 44/61/2F/43 x,
//                               1D 73 x y, 1B 76 status (0xA0 = ready), 1B 53, FF preamble,
//                               1B 2A lenLo lenMid lenHi 00 offset widthBytes + rows = an image,
//                               1B 4A n = feed n dots;
//   "Custom PLUS4"              832 dots: 1D 49 03 version text, 1D 50 x y, 1B 33 n, 1D 57 nL nH
//                               print area width (0 = whole line), 1D 4C nL nH left margin,
//                               1B 2A m nL nH + columns = bit image into the 24-dot line buffer
//                               (3 bytes a column, top dot = high bit), 1B 4A n = print the line
//                               buffer and feed n dots, 10 04 14 status (6 bytes, not busy).
// A line buffer that is full prints by itself, advancing the paper by its height. The paper is
// rebuilt as rows of dots (Paper), written as a PNG to ImagePath after each quiet spell following
// printing. CTS, DSR and CD are held high while the printer runs. Silent: nothing connected (an
// absent printer): the lines are low and the bytes sent are lost (no answer, no paper). Every
// command is logged (Log).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SerialStandIn;

namespace PrinterStandIn
{
  public sealed class StandInPrinter : IDisposable
  {
    public const string FTP639MCL = "FTP639MCL", CP405MRS = "CP405MRS", CP405MRS_LS = "CP405MRS_LS", CustomPlus4 = "Custom PLUS4";
    public static readonly string[] Models = { FTP639MCL, CP405MRS, CP405MRS_LS, CustomPlus4 };

    private readonly PseudoTerminal m_Pty;
    private readonly Thread m_Thread;
    private volatile bool m_Stop;
    private readonly byte[] m_Buf = new byte[4096];
    private int m_Pos, m_Len;

    private readonly object m_Lock = new object();
    private readonly List<bool[]> m_Paper = new List<bool[]>();
    private bool m_PaperChanged;
    // Line buffer of the PLUS4: 24 rows, filled column by column.
    private bool[][] m_LineBuf;
    private int m_LineCol, m_LineUsed, m_AreaWidth, m_LeftMargin;

    public string Model { get; private set; }
    public int DotsPerLine { get; private set; }
    public string PortName { get { return m_Pty.PortName; } }
    /// <summary>Nothing connected: modem lines low, no answer, no paper.</summary>
    public readonly bool Silent;
    /// <summary>Where the rebuilt paper is written as PNG (null: not written).</summary>
    public string ImagePath;
    /// <summary>Commands received, in order, as hex (a raster row or image as its size).</summary>
    public readonly List<string> Log = new List<string>();
    public event Action<string> Logged;

    public StandInPrinter(string model, bool silent = false)
    {
      if (Array.IndexOf(Models, model) < 0)
      {
        throw new ArgumentException("unknown printer model: " + model);
      }
      Model = model;
      Silent = silent;
      DotsPerLine = model == FTP639MCL ? 576 : 832;
      m_LineBuf = new bool[24][];
      for (int i = 0; i < m_LineBuf.Length; i++)
      {
        m_LineBuf[i] = new bool[DotsPerLine];
      }
      m_Pty = new PseudoTerminal();
      m_Pty.Master.ReadTimeout = 100;
      // The printer is on and can take data (or absent: all low).
      m_Pty.SetModemLines(!silent, !silent, !silent);
      m_Thread = new Thread(Run) { IsBackground = true, Name = "StandInPrinter " + m_Pty.PortName };
      m_Thread.Start();
    }

    /// <summary>Rows of dots printed so far (true = a dot), top first, feeds included.</summary>
    public bool[][] Paper
    {
      get
      {
        lock (m_Lock)
        {
          return m_Paper.ToArray();
        }
      }
    }

    /// <summary>The paper as a picture: black dots on white, DotsPerLine wide.</summary>
    public Bitmap GetImage()
    {
      bool[][] rows = Paper;
      Bitmap bmp = new Bitmap(DotsPerLine, Math.Max(rows.Length, 1), PixelFormat.Format24bppRgb);
      BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
      byte[] line = new byte[data.Stride];
      for (int y = 0; y < bmp.Height; y++)
      {
        for (int x = 0; x < DotsPerLine; x++)
        {
          byte v = (y < rows.Length && rows[y][x]) ? (byte)0 : (byte)255;
          line[3 * x] = line[3 * x + 1] = line[3 * x + 2] = v;
        }
        Marshal.Copy(line, 0, data.Scan0 + y * data.Stride, line.Length);
      }
      bmp.UnlockBits(data);
      return bmp;
    }

    public void SaveImage(string path)
    {
      using (Bitmap bmp = GetImage())
      {
        bmp.Save(path, ImageFormat.Png);
      }
    }

    public void Dispose()
    {
      m_Stop = true;
      m_Thread.Join();
      m_Pty.Dispose();
    }

    private void Run()
    {
      try
      {
        while (!m_Stop)
        {
          if (Silent)
          {
            Note(Hex(Next()) + " (silent)");
            continue;
          }
          switch (Model)
          {
            case FTP639MCL: ServeFtp639(); break;
            case CustomPlus4: ServePlus4(); break;
            default: ServeCp405(); break;
          }
        }
      }
      catch (EndOfStreamException)
      {
      }
    }

    // ---------------------------------------------------------------- models

    private void ServeFtp639()
    {
      byte c = Next();
      switch (c)
      {
        case 0x16: Note("16"); break;
        case 0x17: Answer("17", 11); break;
        case 0x18: Answer("18", 0x81); break;
        case 0x19: Answer("19", 109); break;
        case 0x1E: Note("1E " + Hex(Next())); break;
        case 0x1D:
          {
            byte n = Next();
            Note("1D " + Hex(n));
            Feed(n);
            break;
          }
        case 0x1F:
          {
            byte[] row = NextBytes(DotsPerLine / 8);
            Note("1F [" + row.Length + "]");
            lock (m_Lock)
            {
              m_Paper.Add(Unpack(row, 0));
              m_PaperChanged = true;
            }
            break;
          }
        case 0x1B:
          {
            byte c2 = Next();
            if (c2 == 0xCD)
            {
              Note("1B CD " + Hex(NextBytes(3)));
            }
            else
            {
              Note("1B " + Hex(c2));
            }
            break;
          }
        default: Note("? " + Hex(c)); break;
      }
    }

    private void ServeCp405()
    {
      byte c = Next();
      if (c == 0x1B)
      {
        byte c2 = Next();
        switch (c2)
        {
          case 0x49: Answer("1B 49", Encoding.ASCII.GetBytes(Model + "\0")); break;
          case 0x76: Answer("1B 76", 0xA0); break;
          case 0x4A:
            {
              byte n = Next();
              Note("1B 4A " + Hex(n));
              Feed(n);
              break;
            }
          case 0x2A:
            {
              byte[] h = NextBytes(6);
              int len = h[0] | h[1] << 8 | h[2] << 16;
              int offset = h[4], widthBytes = h[5];
              byte[] data = NextBytes(len);
              Note(string.Format("1B 2A {0} [{1} rows x {2} bytes at {3}]", Hex(h), widthBytes == 0 ? 0 : len / widthBytes, widthBytes, offset));
              lock (m_Lock)
              {
                for (int r = 0; widthBytes > 0 && r < len / widthBytes; r++)
                {
                  bool[] row = new bool[DotsPerLine];
                  bool[] dots = Unpack(data, r * widthBytes, widthBytes);
                  for (int x = 0; x < dots.Length && offset + x < DotsPerLine; x++)
                  {
                    row[offset + x] = dots[x];
                  }
                  m_Paper.Add(row);
                }
                m_PaperChanged = true;
              }
              break;
            }
          default: Note("1B " + Hex(c2)); break;
        }
      }
      else if (c == 0x1D)
      {
        byte c2 = Next();
        // 1D 73 has two parameter bytes, the other 1D commands one.
        Note("1D " + Hex(c2) + " " + Hex(NextBytes(c2 == 0x73 ? 2 : 1)));
      }
      else
      {
        Note(c == 0xFF ? "FF (preamble)" : "? " + Hex(c));
      }
    }

    private void ServePlus4()
    {
      byte c = Next();
      if (c == 0x1D)
      {
        byte c2 = Next();
        if (c2 == 0x49)
        {
          byte n = Next();
          if (n == 3)
          {
            Answer("1D 49 03", Encoding.ASCII.GetBytes("1.00"));
          }
          else
          {
            Note("1D 49 " + Hex(n));
          }
        }
        else
        {
          byte[] p = NextBytes(2);
          Note("1D " + Hex(c2) + " " + Hex(p));
          int v = p[0] | p[1] << 8;
          if (c2 == 0x57)
          {
            m_AreaWidth = v;
          }
          else if (c2 == 0x4C)
          {
            m_LeftMargin = v;
          }
        }
      }
      else if (c == 0x1B)
      {
        byte c2 = Next();
        if (c2 == 0x2A)
        {
          byte m = Next();
          byte[] n = NextBytes(2);
          int cols = n[0] | n[1] << 8, bytesPerCol = m >= 32 ? 3 : 1;
          byte[] data = NextBytes(cols * bytesPerCol);
          Note(string.Format("1B 2A {0:X2} {1} [{2} columns]", m, Hex(n), cols));
          lock (m_Lock)
          {
            for (int x = 0; x < cols; x++)
            {
              PutColumn(data, x * bytesPerCol, bytesPerCol);
            }
          }
        }
        else if (c2 == 0x4A)
        {
          byte n = Next();
          Note("1B 4A " + Hex(n));
          lock (m_Lock)
          {
            PrintLine();
          }
          Feed(n);
        }
        else
        {
          Note("1B " + Hex(c2) + " " + Hex(Next()));
        }
      }
      else if (c == 0x10)
      {
        byte[] p = NextBytes(2);
        if (p[0] == 0x04 && p[1] == 0x14)
        {
          // DLE EOT 20: 10 0F, then paper, user, recoverable and unrecoverable error status: all clear.
          Answer("10 04 14", 0x10, 0x0F, 0, 0, 0, 0);
        }
        else
        {
          Note("10 " + Hex(p));
        }
      }
      else
      {
        Note("? " + Hex(c));
      }
    }

    // ---------------------------------------------------------------- paper

    private void Feed(int dots)
    {
      lock (m_Lock)
      {
        for (int i = 0; i < dots; i++)
        {
          m_Paper.Add(new bool[DotsPerLine]);
        }
        m_PaperChanged = true;
      }
    }

    /// <summary>One column of the PLUS4 line buffer; a full line prints by itself.</summary>
    private void PutColumn(byte[] data, int offset, int bytesPerCol)
    {
      int width = m_AreaWidth == 0 ? DotsPerLine - m_LeftMargin : Math.Min(m_AreaWidth, DotsPerLine - m_LeftMargin);
      if (m_LineCol >= width)
      {
        PrintLine();
      }
      int x = m_LeftMargin + m_LineCol++;
      for (int y = 0; y < 8 * bytesPerCol; y++)
      {
        if ((data[offset + y / 8] & (0x80 >> (y % 8))) != 0)
        {
          m_LineBuf[y][x] = true;
        }
      }
      m_LineUsed = Math.Max(m_LineUsed, 8 * bytesPerCol);
      if (m_LineCol >= width)
      {
        PrintLine();
      }
    }

    private void PrintLine()
    {
      if (m_LineCol == 0)
      {
        return;
      }
      for (int y = 0; y < m_LineUsed; y++)
      {
        m_Paper.Add(m_LineBuf[y]);
        m_LineBuf[y] = new bool[DotsPerLine];
      }
      m_LineCol = 0;
      m_LineUsed = 0;
      m_PaperChanged = true;
    }

    private bool[] Unpack(byte[] data, int offset, int count = -1)
    {
      if (count < 0)
      {
        count = data.Length - offset;
      }
      bool[] dots = new bool[8 * count];
      for (int i = 0; i < dots.Length; i++)
      {
        dots[i] = (data[offset + i / 8] & (0x80 >> (i % 8))) != 0;
      }
      return dots;
    }

    // ---------------------------------------------------------------- port

    private byte Next()
    {
      while (m_Pos >= m_Len)
      {
        if (m_Stop)
        {
          throw new EndOfStreamException();
        }
        m_Pos = 0;
        try
        {
          m_Len = m_Pty.Master.Read(m_Buf, 0, m_Buf.Length);
        }
        catch (TimeoutException)
        {
          m_Len = 0;
          OnQuiet();
        }
      }
      return m_Buf[m_Pos++];
    }

    private byte[] NextBytes(int n)
    {
      byte[] b = new byte[n];
      for (int i = 0; i < n; i++)
      {
        b[i] = Next();
      }
      return b;
    }

    private void OnQuiet()
    {
      string path = ImagePath;
      bool save;
      lock (m_Lock)
      {
        save = m_PaperChanged && path != null;
        m_PaperChanged = false;
      }
      if (save)
      {
        SaveImage(path);
        Note("paper written to " + path);
      }
    }

    private void Answer(string cmd, params byte[] answer)
    {
      m_Pty.Master.Write(answer, 0, answer.Length);
      Note(cmd + " -> " + Hex(answer));
    }

    private void Note(string s)
    {
      lock (Log)
      {
        Log.Add(s);
      }
      Action<string> h = Logged;
      if (h != null)
      {
        h(s);
      }
    }

    private static string Hex(params byte[] b)
    {
      return BitConverter.ToString(b).Replace('-', ' ');
    }
  }
}
