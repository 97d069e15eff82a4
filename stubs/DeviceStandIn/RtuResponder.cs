// Stand-in: the Modbus RTU slave side of the metering devices, over any byte stream. Takes one
// request frame [unit][fn][...][CRC16 lo][hi] and builds the reply frame: 0x03 reads segment 3,
// 0x04 reads segment 4, 0x10 writes segment 3, 0x11 returns the profile's identity block.
// Addresses outside the unit's map get exception 02, other function codes exception 01;
// frames with a bad CRC, for another unit id, or any frame while Silent, get no reply.
using System;
using System.Collections.Generic;

namespace DeviceStandIn
{
  public sealed class RtuResponder
  {
    private sealed class Unit
    {
      public Profile Profile;
      public RegisterBank Bank;
    }

    private readonly Dictionary<byte, Unit> m_Units = new Dictionary<byte, Unit>();

    /// <summary>When true, requests are read and dropped: the device does not answer.</summary>
    public volatile bool Silent;

    /// <summary>Number of requests with a good CRC received so far.</summary>
    public int RequestCount { get { return m_RequestCount; } }
    private int m_RequestCount;

    public RtuResponder(params Profile[] profiles)
    {
      foreach (Profile p in profiles)
      {
        m_Units[p.UnitId] = new Unit { Profile = p, Bank = p.CreateBank() };
      }
    }

    public RegisterBank GetBank(byte unitId)
    {
      return m_Units[unitId].Bank;
    }

    /// <summary>
    /// Length of the request frame at the start of buf, judged from its function code: -1 while
    /// more bytes are needed, 0 when the code is unknown (then the whole chunk is the frame).
    /// </summary>
    public static int FrameLength(byte[] buf, int count)
    {
      if (count < 2)
      {
        return -1;
      }
      switch (buf[1])
      {
        case 0x03:
        case 0x04:
          return 8;
        case 0x10:
          return count < 7 ? -1 : 9 + buf[6];
        case 0x11:
          return 4;
        default:
          return 0;
      }
    }

    /// <summary>The reply frame to the request in buf[offset..offset+count), or null for no reply.</summary>
    public byte[] Respond(byte[] buf, int offset, int count)
    {
      if (count < 4 || Crc16(buf, offset, count - 2) != (buf[offset + count - 2] | buf[offset + count - 1] << 8))
      {
        return null;
      }
      System.Threading.Interlocked.Increment(ref m_RequestCount);
      Unit unit;
      if (Silent || !m_Units.TryGetValue(buf[offset], out unit))
      {
        return null;
      }
      byte fn = buf[offset + 1];
      int addr = count >= 6 ? buf[offset + 2] << 8 | buf[offset + 3] : 0;
      int qty = count >= 6 ? buf[offset + 4] << 8 | buf[offset + 5] : 0;
      List<byte> pdu = new List<byte> { buf[offset], fn };
      switch (fn)
      {
        case 0x03:
        case 0x04:
        {
          if (count != 8 || qty < 1 || qty > 125)
          {
            return Exception(buf[offset], fn, 0x03);
          }
          uint lin = (fn == 0x03 ? 0x3_0000u : 0x4_0000u) | (uint)addr;
          if (addr + qty > 0x10000 || !unit.Bank.Contains(lin, qty))
          {
            return Exception(buf[offset], fn, 0x02);
          }
          pdu.Add((byte)(2 * qty));
          foreach (ushort w in unit.Bank.Read(lin, qty))
          {
            pdu.Add((byte)(w >> 8));
            pdu.Add((byte)w);
          }
          break;
        }
        case 0x10:
        {
          if (count < 9 || qty < 1 || qty > 123 || buf[offset + 6] != 2 * qty || count != 9 + 2 * qty)
          {
            return Exception(buf[offset], fn, 0x03);
          }
          uint lin = 0x3_0000u | (uint)addr;
          if (addr + qty > 0x10000 || !unit.Bank.Contains(lin, qty))
          {
            return Exception(buf[offset], fn, 0x02);
          }
          ushort[] values = new ushort[qty];
          for (int i = 0; i < qty; i++)
          {
            values[i] = (ushort)(buf[offset + 7 + 2 * i] << 8 | buf[offset + 8 + 2 * i]);
          }
          unit.Bank.Write(lin, values);
          if (unit.Profile.AfterWrite != null)
          {
            unit.Profile.AfterWrite(unit.Bank, lin, qty);
          }
          for (int i = 2; i < 6; i++)
          {
            pdu.Add(buf[offset + i]);
          }
          break;
        }
        case 0x11:
        {
          if (unit.Profile.Identity == null)
          {
            return Exception(buf[offset], fn, 0x01);
          }
          byte[] id = unit.Profile.Identity();
          pdu.Add((byte)id.Length);
          pdu.AddRange(id);
          break;
        }
        default:
          return Exception(buf[offset], fn, 0x01);
      }
      return WithCrc(pdu);
    }

    private static byte[] Exception(byte unitId, byte fn, byte code)
    {
      return WithCrc(new List<byte> { unitId, (byte)(fn | 0x80), code });
    }

    private static byte[] WithCrc(List<byte> frame)
    {
      int crc = Crc16(frame.ToArray(), 0, frame.Count);
      frame.Add((byte)crc);
      frame.Add((byte)(crc >> 8));
      return frame.ToArray();
    }

    /// <summary>CRC-16 Modbus (poly 0xA001, init 0xFFFF); sent low byte first.</summary>
    public static int Crc16(byte[] buf, int offset, int count)
    {
      int crc = 0xFFFF;
      for (int i = offset; i < offset + count; i++)
      {
        crc ^= buf[i];
        for (int b = 0; b < 8; b++)
        {
          crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
        }
      }
      return crc;
    }
  }
}
