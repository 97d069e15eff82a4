// Stand-in: what tells one metering device from another on the wire. A profile is data: the
// unit id, the identity block that 0x11 returns, the address ranges of the device's register map
// and the values seeded into them. Values are laid out as the device classes read them:
// big-endian words, high word first (or low word first where the class says so).
using System;
using System.Collections.Generic;
using System.Text;

namespace DeviceStandIn
{
  public sealed class Profile
  {
    private readonly List<KeyValuePair<uint, int>> m_Ranges = new List<KeyValuePair<uint, int>>();
    private readonly List<KeyValuePair<uint, int>> m_Absent = new List<KeyValuePair<uint, int>>();
    private readonly List<KeyValuePair<uint, ushort[]>> m_Seeds = new List<KeyValuePair<uint, ushort[]>>();

    public string Name { get; private set; }
    public string Description { get; private set; }
    public byte UnitId { get; private set; }
    /// <summary>32- and 64-bit values with the low word first (the SPU rig's meter).</summary>
    public bool LowWordFirst { get; private set; }
    /// <summary>Builds the data block of the 0x11 reply at the moment of the request; null: no 0x11.</summary>
    public Func<byte[]> Identity { get; private set; }

    /// <summary>Called after each write (0x10) into the bank, with its first linear address and
    /// register count; a device that reacts to commands does it here.</summary>
    public Action<RegisterBank, uint, int> AfterWrite { get; private set; }

    public Profile(string name, string description, byte unitId, Func<byte[]> identity, bool lowWordFirst = false)
    {
      Name = name;
      Description = description;
      UnitId = unitId;
      Identity = identity;
      LowWordFirst = lowWordFirst;
    }

    /// <summary>A new bank with this profile's ranges and seeded values.</summary>
    public RegisterBank CreateBank()
    {
      RegisterBank bank = new RegisterBank();
      foreach (var r in m_Ranges)
      {
        bank.AddRange(r.Key, r.Value);
      }
      foreach (var r in m_Absent)
      {
        bank.RemoveRange(r.Key, r.Value);
      }
      foreach (var s in m_Seeds)
      {
        bank.Write(s.Key, s.Value);
      }
      return bank;
    }

    #region Building
    public Profile OnWrite(Action<RegisterBank, uint, int> afterWrite)
    {
      AfterWrite = afterWrite;
      return this;
    }

    /// <summary>The same device on another unit id.</summary>
    public Profile WithUnitId(byte unitId)
    {
      Profile p = (Profile)MemberwiseClone();
      p.UnitId = unitId;
      return p;
    }

    public Profile Range(uint linAddr, int count)
    {
      m_Ranges.Add(new KeyValuePair<uint, int>(linAddr, count));
      return this;
    }

    /// <summary>Takes registers out of a range: those the device's firmware version does not have.</summary>
    public Profile Absent(uint linAddr, int count)
    {
      m_Absent.Add(new KeyValuePair<uint, int>(linAddr, count));
      return this;
    }

    public Profile UInt16s(uint linAddr, params int[] values)
    {
      return Seed(linAddr, Array.ConvertAll(values, v => (ushort)v));
    }

    public Profile UInt32s(uint linAddr, params uint[] values)
    {
      List<ushort> w = new List<ushort>();
      foreach (uint v in values)
      {
        w.AddRange(Words.UInt32(v, LowWordFirst));
      }
      return Seed(linAddr, w.ToArray());
    }

    public Profile Floats(uint linAddr, params float[] values)
    {
      List<ushort> w = new List<ushort>();
      foreach (float v in values)
      {
        w.AddRange(Words.Float32(v, LowWordFirst));
      }
      return Seed(linAddr, w.ToArray());
    }

    public Profile Doubles(uint linAddr, params double[] values)
    {
      List<ushort> w = new List<ushort>();
      foreach (double v in values)
      {
        w.AddRange(Words.Float64(v, LowWordFirst));
      }
      return Seed(linAddr, w.ToArray());
    }

    /// <summary>A DT_AKO date (7 registers) set to the local time at start.</summary>
    public Profile Clock(uint linAddr)
    {
      return Seed(linAddr, Words.DtAko(DateTime.Now));
    }

    /// <summary>A DT_SpiGr date (4 registers) set to the local time at start.</summary>
    public Profile ClockSpiGr(uint linAddr)
    {
      return Seed(linAddr, Words.DtSpiGr(DateTime.Now));
    }

    /// <summary>A text field of sizeBytes bytes (code page 1251, zero padded, byte pairs swapped as by the classes).</summary>
    public Profile Text(uint linAddr, int sizeBytes, string text, bool swapPairs = true)
    {
      return Seed(linAddr, Words.Text(text, sizeBytes, swapPairs));
    }

    private Profile Seed(uint linAddr, ushort[] words)
    {
      m_Seeds.Add(new KeyValuePair<uint, ushort[]>(linAddr, words));
      return this;
    }
    #endregion

    #region Identity blocks
    /// <summary>
    /// The 68-byte block of the BP-20 family, UFG_VRG and RS2M: signature 57 F2 4F 1E, format 1,
    /// device count, device type, function mask, non-metrological and metrological firmware
    /// versions, firmware CRC, hardware and serial texts (20 bytes each), the clock (UTC) and the
    /// link channel.
    /// </summary>
    public static Func<byte[]> ServerIdIdentity(byte deviceType, byte nonMtrHi, byte nonMtrLo, byte mtrHi, byte mtrLo, string hardware, string serial)
    {
      return () =>
      {
        byte[] b = new byte[68];
        b[0] = 0x57; b[1] = 0xF2; b[2] = 0x4F; b[3] = 0x1E;
        b[4] = 1;
        b[5] = 1;
        b[6] = deviceType;
        // function mask b[7..10] and firmware CRC b[15..18] stay 0
        b[11] = nonMtrHi; b[12] = nonMtrLo; b[13] = mtrHi; b[14] = mtrLo;
        Encoding.GetEncoding(1251).GetBytes(hardware, 0, Math.Min(hardware.Length, 20), b, 19);
        Encoding.GetEncoding(1251).GetBytes(serial, 0, Math.Min(serial.Length, 20), b, 39);
        DateTime t = DateTime.UtcNow;
        b[59] = (byte)(t.Year >> 8); b[60] = (byte)t.Year; b[61] = (byte)t.Month; b[62] = (byte)t.Day;
        b[63] = (byte)t.Hour; b[64] = (byte)t.Minute; b[65] = (byte)t.Second;
        b[66] = 0x40;
        b[67] = 0;
        return b;
      };
    }

    /// <summary>
    /// The block of the GFG and TFG computers: a 2-byte tag, the serial number in 6 bytes
    /// (most significant first), FF, then "&lt;model&gt; v.&lt;version&gt;" ending with a zero.
    /// </summary>
    public static Func<byte[]> TaggedIdentity(byte tagHi, byte tagLo, ulong serial, string text)
    {
      return () =>
      {
        byte[] t = Encoding.GetEncoding(1251).GetBytes(text);
        byte[] b = new byte[9 + t.Length + 1];
        b[0] = tagHi; b[1] = tagLo;
        for (int i = 0; i < 6; i++)
        {
          b[2 + i] = (byte)(serial >> (8 * (5 - i)));
        }
        b[8] = 0xFF;
        Buffer.BlockCopy(t, 0, b, 9, t.Length);
        return b;
      };
    }
    #endregion
  }

  /// <summary>Values to and from registers in the layouts the device classes use.</summary>
  public static class Words
  {
    public static ushort[] UInt32(uint v, bool lowWordFirst = false)
    {
      ushort hi = (ushort)(v >> 16), lo = (ushort)v;
      return lowWordFirst ? new[] { lo, hi } : new[] { hi, lo };
    }

    public static uint ToUInt32(ushort[] w, int offset = 0, bool lowWordFirst = false)
    {
      return lowWordFirst ? ((uint)w[offset + 1] << 16 | w[offset]) : ((uint)w[offset] << 16 | w[offset + 1]);
    }

    public static ushort[] Float32(float v, bool lowWordFirst = false)
    {
      return UInt32(BitConverter.ToUInt32(BitConverter.GetBytes(v), 0), lowWordFirst);
    }

    public static float ToFloat32(ushort[] w, int offset = 0, bool lowWordFirst = false)
    {
      return BitConverter.ToSingle(BitConverter.GetBytes(ToUInt32(w, offset, lowWordFirst)), 0);
    }

    public static ushort[] Float64(double v, bool lowWordFirst = false)
    {
      ulong u = (ulong)BitConverter.DoubleToInt64Bits(v);
      ushort[] w = new ushort[4];
      for (int i = 0; i < 4; i++)
      {
        w[lowWordFirst ? i : 3 - i] = (ushort)(u >> (16 * i));
      }
      return w;
    }

    /// <summary>DT_AKO: sec, min, hour, 0, day, month, year - 2000, one per register.</summary>
    public static ushort[] DtAko(DateTime t)
    {
      return new ushort[] { (ushort)t.Second, (ushort)t.Minute, (ushort)t.Hour, 0, (ushort)t.Day, (ushort)t.Month, (ushort)(t.Year - 2000) };
    }

    public static DateTime ToDtAko(ushort[] w, int offset = 0)
    {
      return new DateTime(2000 + (w[offset + 6] & 0xFF), w[offset + 5] & 0xFF, w[offset + 4] & 0xFF, w[offset + 2] & 0xFF, w[offset + 1] & 0xFF, w[offset] & 0xFF);
    }

    /// <summary>DT_SpiGr: bytes day, month, year (2), hour, minute, second, ms / 5.</summary>
    public static ushort[] DtSpiGr(DateTime t)
    {
      return new ushort[] { (ushort)(t.Day << 8 | t.Month), (ushort)t.Year, (ushort)(t.Hour << 8 | t.Minute), (ushort)(t.Second << 8 | t.Millisecond / 5) };
    }

    public static ushort[] Text(string text, int sizeBytes, bool swapPairs = true)
    {
      byte[] b = new byte[(sizeBytes + 1) & ~1];
      Encoding.GetEncoding(1251).GetBytes(text, 0, Math.Min(text.Length, sizeBytes), b, 0);
      ushort[] w = new ushort[b.Length / 2];
      for (int i = 0; i < w.Length; i++)
      {
        w[i] = swapPairs ? (ushort)(b[2 * i + 1] << 8 | b[2 * i]) : (ushort)(b[2 * i] << 8 | b[2 * i + 1]);
      }
      return w;
    }
  }
}
