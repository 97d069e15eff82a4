// Stand-in: a GSM modem with the AT command set the AT modem worker uses (V.25ter / 3GPP TS 27.007
// plus the Telit #MONI cell report), on a pseudo-terminal (stubs/serial). Answers are formed from
// the state below; a dial makes a CSD data call whose data goes to Remote (default: echoed back),
// left by "+++" with 1 s guard times, ended by AT+CHUP / ATH, or by HangUpRemote (NO CARRIER).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using SerialStandIn;

namespace ModemStandIn
{
  public sealed class GsmModem : IDisposable
  {
    public sealed class Cell
    {
      public string Operator = "", Bsic = "", RxQual = "", Lac, Id, Arfcn, Pwr, Ta = "";
    }

    private const int C_GuardTime_MS = 1000;

    private readonly PseudoTerminal m_Pty;
    private readonly Thread m_Thread;
    private readonly object m_WriteLock = new object();
    private volatile bool m_Stop;
    private readonly StringBuilder m_Line = new StringBuilder();
    private readonly List<byte> m_HeldPluses = new List<byte>();
    private readonly Stopwatch m_Clock = Stopwatch.StartNew();
    private long m_LastRx_MS;
    private int m_MoniCell;

    // State: identity, SIM, network, settings, call.
    public string Manufacturer = "Telit", Model = "GL868-DUAL", Revision = "10.00.187", Imei = "356308042212345";
    /// <summary>"READY", "SIM PIN", ... or null when no SIM is inserted.</summary>
    public string SimState = "READY";
    public string Imsi = "250011234567890";
    public int RegMode, RegStatus = 1, Rssi = 20, Ber;
    public int Clip, AutoAnswerRings = 1;
    public bool Echo = true;
    public int ConnectSpeed = 9600;
    /// <summary>The serving cell, then the neighbours (#MONI=0, #MONI=1...).</summary>
    public List<Cell> Cells = new List<Cell>
    {
      new Cell { Operator = "NET1", Bsic = "3A", RxQual = "0", Lac = "812A", Id = "18C9D", Arfcn = "1023", Pwr = "-76", Ta = "1" },
      new Cell { Lac = "812A", Id = "18CA1", Arfcn = "17", Pwr = "-88" },
      new Cell { Lac = "812B", Id = "2B07", Arfcn = "640", Pwr = "-95" },
    };
    /// <summary>The far end of a data call: gets the bytes sent, returns the bytes to send back.</summary>
    public Func<byte[], byte[]> Remote = data => data;
    /// <summary>Every command line received, as sent (without CR).</summary>
    public readonly List<string> Commands = new List<string>();

    public volatile bool InCall, DataMode;
    public string DialledNumber;

    public string PortName { get { return m_Pty.PortName; } }

    public GsmModem()
    {
      m_Pty = new PseudoTerminal();
      m_Pty.Master.ReadTimeout = 100;
      m_Thread = new Thread(Run) { IsBackground = true, Name = "GsmModem " + m_Pty.PortName };
      m_Thread.Start();
    }

    /// <summary>The far end drops the call.</summary>
    public void HangUpRemote()
    {
      lock (m_WriteLock)
      {
        if (InCall)
        {
          InCall = false;
          DataMode = false;
          Send("\r\nNO CARRIER\r\n");
        }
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
      byte[] buf = new byte[4096];
      while (!m_Stop)
      {
        int n;
        try
        {
          n = m_Pty.Master.Read(buf, 0, buf.Length);
        }
        catch (TimeoutException)
        {
          n = 0;
        }
        lock (m_WriteLock)
        {
          long now = m_Clock.ElapsedMilliseconds;
          if (n > 0)
          {
            byte[] chunk = new byte[n];
            Buffer.BlockCopy(buf, 0, chunk, 0, n);
            if (DataMode)
            {
              OnData(chunk, now - m_LastRx_MS);
            }
            else
            {
              OnCommandBytes(chunk);
            }
            m_LastRx_MS = now;
          }
          else if (DataMode && m_HeldPluses.Count > 0 && now - m_LastRx_MS >= C_GuardTime_MS)
          {
            // Silence after the pluses: "+++" is the escape to command mode, fewer are data.
            if (m_HeldPluses.Count == 3)
            {
              DataMode = false;
              Send("\r\nOK\r\n");
            }
            else
            {
              ToRemote(m_HeldPluses.ToArray());
            }
            m_HeldPluses.Clear();
          }
        }
      }
    }

    private void OnData(byte[] chunk, long silenceBefore_MS)
    {
      bool allPluses = Array.TrueForAll(chunk, b => b == (byte)'+');
      if (allPluses && m_HeldPluses.Count + chunk.Length <= 3 && (m_HeldPluses.Count > 0 || silenceBefore_MS >= C_GuardTime_MS))
      {
        m_HeldPluses.AddRange(chunk);
        return;
      }
      if (m_HeldPluses.Count > 0)
      {
        byte[] all = new byte[m_HeldPluses.Count + chunk.Length];
        m_HeldPluses.CopyTo(all);
        Buffer.BlockCopy(chunk, 0, all, m_HeldPluses.Count, chunk.Length);
        m_HeldPluses.Clear();
        chunk = all;
      }
      ToRemote(chunk);
    }

    private void ToRemote(byte[] data)
    {
      byte[] reply = Remote(data);
      if (reply != null && reply.Length > 0)
      {
        m_Pty.Master.Write(reply, 0, reply.Length);
      }
    }

    private void OnCommandBytes(byte[] chunk)
    {
      foreach (byte b in chunk)
      {
        if (b == '\r')
        {
          string line = m_Line.ToString();
          m_Line.Clear();
          // A command line starts at "AT"; anything before it (a stray "+++") is dropped.
          int at = line.IndexOf("AT", StringComparison.OrdinalIgnoreCase);
          if (at >= 0)
          {
            Commands.Add(line.Substring(at));
            string echo = Echo ? line.Substring(at) + "\r" : "";
            Send(echo + Execute(line.Substring(at + 2)));
          }
        }
        else if (b != '\n' || m_Line.Length > 0)
        {
          m_Line.Append((char)b);
        }
      }
    }

    /// <summary>Runs one command (the text after "AT") and returns the whole answer.</summary>
    private string Execute(string cmd)
    {
      string u = cmd.ToUpperInvariant();
      bool telit = Manufacturer == "Telit";
      switch (u)
      {
        case "": return Ok();
        case "E0": Echo = false; return Ok();
        case "E1": Echo = true; return Ok();
        case "H": case "H0": case "+CHUP": InCall = false; DataMode = false; return Ok();
        case "+CGMI": return Ok(Manufacturer);
        case "+CGMM": return Ok(Model);
        case "+CGMR": return Ok(Revision);
        case "+CGSN": return Ok(Imei);
        case "+CPIN?": return (SimState == null) ? NoSim() : Ok("+CPIN: " + SimState);
        case "+CIMI": return (SimState == null) ? NoSim() : (SimState != "READY") ? Result("+CME ERROR: SIM PIN required") : Ok(Imsi);
        case "+CREG?": return Ok("+CREG: " + RegMode + "," + RegStatus);
        case "+CSQ": return Ok("+CSQ: " + Rssi + "," + Ber);
        case "#MONI":
          if (!telit || m_MoniCell >= Cells.Count)
          {
            return Result("ERROR");
          }
          Cell c = Cells[m_MoniCell];
          return Ok((m_MoniCell == 0)
            ? "#MONI: " + c.Operator + " BSIC:" + c.Bsic + " RxQual:" + c.RxQual + " LAC:" + c.Lac + " Id:" + c.Id + " ARFCN:" + c.Arfcn + " PWR:" + c.Pwr + "dbm TA:" + c.Ta
            : "#MONI: Adj Cell" + m_MoniCell + " LAC:" + c.Lac + " Id:" + c.Id + " ARFCN:" + c.Arfcn + " PWR:" + c.Pwr + "dbm");
      }
      int value;
      if (u.StartsWith("+CREG=") && int.TryParse(u.Substring(6), out value) && value >= 0 && value <= 2)
      {
        RegMode = value;
        return Ok();
      }
      if (u.StartsWith("+CLIP=") && int.TryParse(u.Substring(6), out value) && value >= 0 && value <= 1)
      {
        Clip = value;
        return Ok();
      }
      if (u.StartsWith("S0=") && int.TryParse(u.Substring(3), out value) && value >= 0 && value <= 255)
      {
        AutoAnswerRings = value;
        return Ok();
      }
      if (telit && u.StartsWith("#MONI=") && int.TryParse(u.Substring(6), out value) && value >= 0 && value <= 7)
      {
        m_MoniCell = value;
        return Ok();
      }
      if (u.StartsWith("D") && u.Length > 1 && !u.EndsWith(";"))
      {
        // A data call needs a ready SIM and registration (home or roaming).
        if (InCall)
        {
          return Result("ERROR");
        }
        if (SimState != "READY" || (RegStatus != 1 && RegStatus != 5))
        {
          return Result("NO CARRIER");
        }
        DialledNumber = cmd.Substring(1);
        InCall = true;
        DataMode = true;
        m_HeldPluses.Clear();
        return Result("CONNECT " + ConnectSpeed);
      }
      return Result("ERROR");
    }

    private static string Ok(string info = null)
    {
      return (info == null) ? Result("OK") : "\r\n" + info + "\r\n" + Result("OK");
    }

    private static string NoSim()
    {
      return Result("+CME ERROR: SIM not inserted");
    }

    private static string Result(string code)
    {
      return "\r\n" + code + "\r\n";
    }

    private void Send(string text)
    {
      byte[] bytes = Encoding.ASCII.GetBytes(text);
      m_Pty.Master.Write(bytes, 0, bytes.Length);
    }

    public static void Main(string[] args)
    {
      using (GsmModem modem = new GsmModem())
      {
        Console.WriteLine(modem.PortName);
        // Runs until standard input ends.
        while (Console.In.ReadLine() != null)
        {
        }
      }
    }
  }
}
