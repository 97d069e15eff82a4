// Stand-in: a metering device reached over TCP on 127.0.0.1 ("RTU over TCP": RTU frames with
// CRC, no MBAP header). Sends nothing on connect; each reply goes out in one socket write,
// since the program reads the tail of a reply with an inter-chunk timeout of 0. Serve(Stream)
// runs the same request/reply loop over any other byte stream, e.g. a pseudo-terminal.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
  public sealed class StandInDevice : IDisposable
  {
    private readonly Profile m_Profile;
    private TcpListener m_Listener;
    private readonly List<TcpClient> m_Clients = new List<TcpClient>();

    public RtuResponder Responder { get; private set; }

    /// <summary>The first profile's register bank.</summary>
    public RegisterBank Bank { get; private set; }

    /// <summary>When true the device reads requests and never answers.</summary>
    public bool Silent { get { return Responder.Silent; } set { Responder.Silent = value; } }

    public int Port { get; private set; }

    private SerialStandIn.PseudoTerminal m_Pty;

    /// <summary>One unit per profile (distinct unit ids), all on the same line.</summary>
    public StandInDevice(params Profile[] profiles)
    {
      m_Profile = profiles[0];
      Responder = new RtuResponder(profiles);
      Bank = Responder.GetBank(m_Profile.UnitId);
    }

    public StandInDevice(string profileName) : this(Profiles.Get(profileName))
    {
    }

    /// <summary>Listens on 127.0.0.1:port (0 = a free port) and returns the port.</summary>
    public int StartTcp(int port)
    {
      m_Listener = new TcpListener(IPAddress.Loopback, port);
      m_Listener.Start();
      Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
      new Thread(AcceptLoop) { IsBackground = true, Name = "DeviceStandIn accept" }.Start();
      return Port;
    }

    /// <summary>Serves on a pseudo-terminal seen as a serial port; returns its port name (/dev/ttyUSB5x).</summary>
    public string StartSerial()
    {
      m_Pty = new SerialStandIn.PseudoTerminal();
      SerialStandIn.PseudoTerminal pty = m_Pty;
      new Thread(() => Serve(pty.Master)) { IsBackground = true, Name = "DeviceStandIn serial" }.Start();
      return pty.PortName;
    }

    private void AcceptLoop()
    {
      TcpListener listener = m_Listener;
      while (true)
      {
        TcpClient client;
        try
        {
          client = listener.AcceptTcpClient();
        }
        catch (Exception)
        {
          return;
        }
        client.NoDelay = true;
        lock (m_Clients)
        {
          m_Clients.Add(client);
        }
        new Thread(() =>
        {
          try
          {
            Serve(client.GetStream());
          }
          finally
          {
            lock (m_Clients)
            {
              m_Clients.Remove(client);
            }
            client.Close();
          }
        }) { IsBackground = true, Name = "DeviceStandIn client" }.Start();
      }
    }

    /// <summary>Answers the requests read from the stream until it ends or fails.</summary>
    public void Serve(Stream stream)
    {
      byte[] buf = new byte[1024];
      int have = 0;
      while (true)
      {
        int n;
        try
        {
          n = stream.Read(buf, have, buf.Length - have);
        }
        catch (Exception)
        {
          return;
        }
        if (n <= 0)
        {
          return;
        }
        have += n;
        while (have > 0)
        {
          int len = RtuResponder.FrameLength(buf, have);
          if (len == 0)
          {
            len = have;
          }
          if (len < 0 || len > have)
          {
            if (have == buf.Length)
            {
              have = 0;
            }
            break;
          }
          byte[] reply = Responder.Respond(buf, 0, len);
          Buffer.BlockCopy(buf, len, buf, 0, have - len);
          have -= len;
          if (reply != null)
          {
            try
            {
              stream.Write(reply, 0, reply.Length);
            }
            catch (Exception)
            {
              return;
            }
          }
        }
      }
    }

    /// <summary>Stops listening and drops every connection.</summary>
    public void Stop()
    {
      if (m_Pty != null)
      {
        m_Pty.Dispose();
        m_Pty = null;
      }
      if (m_Listener != null)
      {
        m_Listener.Stop();
        m_Listener = null;
      }
      lock (m_Clients)
      {
        foreach (TcpClient c in m_Clients)
        {
          c.Close();
        }
        m_Clients.Clear();
      }
    }

    public void Dispose()
    {
      Stop();
    }

    #region Register values of the first unit, by linear address (segment << 16 | register)
    public ushort GetUInt16(uint linAddr)
    {
      return Bank.Read(linAddr, 1)[0];
    }

    public void SetUInt16(uint linAddr, ushort value)
    {
      Bank.Write(linAddr, value);
    }

    public uint GetUInt32(uint linAddr)
    {
      return Words.ToUInt32(Bank.Read(linAddr, 2), 0, m_Profile.LowWordFirst);
    }

    public void SetUInt32(uint linAddr, uint value)
    {
      Bank.Write(linAddr, Words.UInt32(value, m_Profile.LowWordFirst));
    }

    public float GetFloat(uint linAddr)
    {
      return Words.ToFloat32(Bank.Read(linAddr, 2), 0, m_Profile.LowWordFirst);
    }

    public void SetFloat(uint linAddr, float value)
    {
      Bank.Write(linAddr, Words.Float32(value, m_Profile.LowWordFirst));
    }

    /// <summary>A DT_AKO date (7 registers).</summary>
    public DateTime GetDateTime(uint linAddr)
    {
      return Words.ToDtAko(Bank.Read(linAddr, 7));
    }

    public void SetDateTime(uint linAddr, DateTime value)
    {
      Bank.Write(linAddr, Words.DtAko(value));
    }
    #endregion
  }
}
