// Stand-in: the profiles of the metering devices, one per device class, derived from the
// register maps the classes build in LoadVersion_2015 (addresses are segment << 16 | register).
// Values are plausible readings and settings, not those of a real device.
using System;
using System.Collections.Generic;

namespace DeviceStandIn
{
  public static class Profiles
  {
    private static List<Profile> s_All;

    public static IList<Profile> All
    {
      get
      {
        if (s_All == null)
        {
          s_All = new List<Profile> { Tfg2(), UfgVrg(), GfgVrg(), Ep(), Bp20Gfg(), Lvg(), Ps(), Rs2m(), Seva(), Spu3() };
        }
        return s_All;
      }
    }

    /// <summary>The profile of that name (case ignored), or null.</summary>
    public static Profile Find(string name)
    {
      foreach (Profile p in All)
      {
        if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
        {
          return p;
        }
      }
      return null;
    }

    /// <summary>
    /// The profile of that name as the firmware version fw of its device class (null: the
    /// profile's own), or null when it has no such version.
    /// </summary>
    public static Profile Find(string name, string fw)
    {
      if (fw == null)
      {
        return Find(name);
      }
      if (string.Equals(name, "GFG_VRG", StringComparison.OrdinalIgnoreCase))
      {
        return GfgVrg(fw);
      }
      return string.Equals(name, "LVG", StringComparison.OrdinalIgnoreCase) ? Lvg(fw) : null;
    }

    public static Profile Get(string name)
    {
      Profile p = Find(name);
      if (p == null)
      {
        throw new ArgumentException("no stand-in device profile " + name);
      }
      return p;
    }

    /// <summary>Device_TFG2_VRG, map 100 ("7.19.2.48").</summary>
    private static Profile Tfg2()
    {
      return new Profile("TFG2", "TFG volume computer (Device_TFG2_VRG)", 1, Profile.TaggedIdentity(0xA1, 0x31, 240517, "TFG2 v.7.19.2.48"))
        // current values: 12 floats, alarm and warning words
        .Range(0x4_5000, 0x1C)
        .Floats(0x4_5000, 125.4f, 1f, 0.25f, 0.351f, 18.5f, 21.3f, 2.8f, 15400f, 1.25f, 35.5f, 108.2f, 2.1f)
        .UInt32s(0x4_5018, 0, 0)
        // settings: system, archive reading, ranges, gas mix, pipe, corrections, approximation
        .Range(0x3_4000, 0x114)
        .UInt16s(0x3_4000, 10, 1, 60, 64, 1, 0, 1)
        .UInt32s(0x3_4007, 0)
        .UInt16s(0x3_400A, 1)
        .Clock(0x3_400B)
        .Clock(0x3_4013)
        .UInt32s(0x3_4022, 0)
        .Floats(0x3_4024, 1.6f, 250f, 0.8f, 100f, 2f)
        .Floats(0x3_402E, 96.5f, 2f, 0.5f, 0.1f, 0.03f, 0.6f, 0.2f, 0.01f, 0f, 0f, 0.05f, 0.01f, 0f, 0.698f)
        .Floats(0x3_404A, 100f, 760f, 0.35f, 20f, 0f, 0f, 1f, 60f, -40f)
        .Floats(0x3_405C, 5f, 1f, 0f, 0f, 1.6f, 0f, 20f, 4f, 0f, 0f, 1.6f, 0f)
        .UInt32s(0x3_4074, 1, 0)
        .Text(0x3_4078, 20, "240517")
        .Floats(0x3_4082, 1f, 2.48f)
        .Text(0x3_4086, 20, "TFG2")
        .Text(0x3_4090, 20, "2024-05-17")
        .Text(0x3_409A, 20, "stand-in")
        .Floats(0x3_40A4, 1f, 0f, 1f, 0f, 1f, 0f, 1f, 0f)
        .Floats(0x3_40B4, 1000f, 2000f, 5000f, 1e4f, 2e4f, 5e4f, 1e5f, 2e5f)
        .Floats(0x3_40C4, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f)
        .Floats(0x3_40D4, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f)
        .Floats(0x3_40E4, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f)
        .Floats(0x3_40F4, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f)
        .Floats(0x3_4104, 0.1f, 0.2f, 0.4f, 0.6f, 0.8f, 1f, 1.2f, 1.6f)
        // archive state: events, data
        .Range(0x4_7000, 0x14)
        .UInt32s(0x4_7000, 0, 0x100, 16)
        .Clock(0x4_7006)
        .Clock(0x4_700D)
        .Range(0x4_8000, 0x1D)
        .Clock(0x4_8000)
        .UInt32s(0x4_8007, 86400, 0);
    }
  
    /// <summary>Device_UFG_VRG, map "0.0.1.6" (server id block: metrological 0.0, other 1.6).</summary>
    private static Profile UfgVrg()
    {
      return new Profile("UFG_VRG", "UFG flow computer (Device_UFG_VRG)", 1, Profile.ServerIdIdentity(1, 1, 6, 0, 0, "UFG-VRG", "240518"))
        .Range(0x4_0000, 0x1A)
        .Floats(0x4_0000, 85.2f, 10.1f, 12.3f, 0.65f, 0.55f, 3.2f, 410f, 0.985f)
        .UInt32s(0x4_0010, 1, 0, 86400, 0, 0)
        // password, clock, settings, 20 floats
        .Range(0x3_1000, 0x43)
        .Clock(0x3_100A)
        .UInt16s(0x3_1011, 0, 10, 1, 1, 3600, 1, 10, 1)
        .UInt32s(0x3_1019, 0)
        .Floats(0x3_101B, 6.3f, 1000f, 3f, 100f, 6.3f, -40f, 60f, 20f, 0.1f, 1.6f, 0.6f, 0.1013f, 300f, 450f, 400f, 0.1f, 30f, 3f, 0.998f, 100f)
        // archive window: selector (channel << 16 | type, record number, DT_AKO) written at
        // 0x2000, record read from 0x2002: number, date (the one requested), volumes (Float64),
        // T, P, conversion factor, alarm code, point count, 13 alarm times
        .Range(0x3_2000, 0x37)
        .Doubles(0x3_200A, 1234.5, 1100.25, 0, 0, 1234.5, 1100.25)
        .Floats(0x3_2022, 12.3f, 0.65f, 0.985f)
        .UInt16s(0x3_2028, 0, 3600)
        // gas mix: calculation method, density, 21 components
        .Range(0x3_3000, 0x2E)
        .UInt32s(0x3_3000, 2)
        .Floats(0x3_3002, 0.698f, 0.6f, 0.2f, 96.5f, 2f, 0.5f, 0.05f, 0.05f, 0.01f, 0.01f, 0f, 0f, 0f, 0f, 0f, 0f, 0.01f, 0f, 0f, 0f, 0.03f, 0.03f);
    }

    /// <summary>
    /// Device_GFG_VRG and Device_GFG_VRG_2CH, map "4.3.6.4" or "5.8.4.W" (the identity text
    /// follows it; the class builds the same registers for both).
    /// </summary>
    private static Profile GfgVrg(string fw = "4.3.6.4")
    {
      if (fw != "4.3.6.4" && fw != "5.8.4.W")
      {
        return null;
      }
      return new Profile("GFG_VRG", "GFG volume computer (Device_GFG_VRG, _2CH; --fw 4.3.6.4 | 5.8.4.W)", 1, Profile.TaggedIdentity(0x14, 0x20, 240519, "GFG v." + fw))
        .Range(0x4_5000, 0x1C)
        .Floats(0x4_5000, 42.7f, 15.2f, 0.45f, 1250.5f, 9.6f, 0.35f, 0.99f, 0.002f, 0.015f, 0.3f)
        .UInt32s(0x4_5014, 0, 0, 86400, 0)
        .Range(0x3_4000, 0x49)
        .UInt16s(0x3_4000, 10, 1, 0, 0, 1, 0, 1, 30)
        .UInt32s(0x3_4008, 0)
        .Clock(0x3_4014)
        .UInt16s(0x3_401B, 0)
        .Clock(0x3_401C)
        .Floats(0x3_4025, 0.1f, 1.6f, 0.1013f, 0.998f, 0.6f, 1.6f, 250f, 0.8f, 100f, 1.6f, 100f, 20f, 0.6f, 0.2f, 0.698f, 0f, -40f, 60f);
    }

    // The BP-20 computers share settings spread over segment 3 (common settings from 0x0FFA,
    // ranges from 0x1800, archive and event windows from 0x2000, gas mix from 0x3000): their
    // bank covers those areas whole rather than variable by variable.
    private static Profile Bp20(string name, string description, byte deviceType, byte nonMtrHi, byte nonMtrLo)
    {
      return new Profile(name, description, 1, Profile.ServerIdIdentity(deviceType, nonMtrHi, nonMtrLo, 1, 0, "BP20-CPU", "240520"))
        .Range(0x4_0000, 0x100)
        .Range(0x3_0000, 0x3400);
    }

    /// <summary>Device_BP20_UFG_Ep, map "2.50.1.0" (device code 1).</summary>
    private static Profile Ep()
    {
      return Bp20("Ep", "UFG gas meter on BP-20 (Device_BP20_UFG_Ep)", 1, 2, 50)
        .Floats(0x4_0000, 85.2f, 10.1f, 12.3f, 0.65f, 3.2f, 410f, 0.55f, 0.985f)
        .ClockSpiGr(0x4_0010)
        .UInt32s(0x4_0014, 0, 86400, 0)
        .UInt32s(0x3_3000, 2)
        .Floats(0x3_3002, 0.698f, 0.6f, 0.2f, 96.5f, 2f, 0.5f);
    }

    /// <summary>Device_BP20_GFG, map "1.0".</summary>
    private static Profile Bp20Gfg()
    {
      return Bp20("BP20_GFG", "GFG gas meter on BP-20 (Device_BP20_GFG)", 2, 1, 0)
        .Floats(0x4_0000, 42.7f, 15.2f, 0.45f, 1250.5f, 1.2f, 9.6f, 0.35f, 0.99f, 0.002f, 1f, 0.3f, 1f, 100f)
        .UInt32s(0x4_001A, 0, 0)
        .ClockSpiGr(0x4_001E);
    }

    /// <summary>
    /// Device_BP20_LVG, map "2015-0513" (identity 20.15, all its registers) or "ПО 2.15.0.0"
    /// (identity 2.15, without the other parameters at 0x4_008B that 2015-0513 added).
    /// </summary>
    private static Profile Lvg(string fw = "2015-0513")
    {
      bool v215 = fw == "ПО 2.15.0.0";
      if (!v215 && fw != "2015-0513")
      {
        return null;
      }
      Profile p = Bp20("LVG", "LVG level meter on BP-20 (Device_BP20_LVG; --fw 2015-0513 | \"ПО 2.15.0.0\")", 4, (byte)(v215 ? 2 : 20), 15)
        .UInt32s(0x4_0000, 3000, 1520)
        .Floats(0x4_0004, 50.7f, 12.5f, 6.8f, 12.1f, 14.5f)
        .UInt32s(0x4_000E, 1)
        .Floats(0x4_0010, 14.2f)
        .ClockSpiGr(0x4_0030);
      return v215 ? p.Absent(0x4_008B, 4) : p;
    }

    /// <summary>Device_BP20_PS, map "2.45" (device code 5).</summary>
    private static Profile Ps()
    {
      return Bp20("PS", "PS pressure sensor on BP-20 (Device_BP20_PS)", 5, 2, 45)
        .Floats(0x4_0000, 0.452f, 14.8f)
        .ClockSpiGr(0x4_0004)
        .UInt32s(0x4_000A, 86400, 0);
    }

    /// <summary>Device_RS2M_VRG, map "РС2М 1.0"; the tag of its identity block is not known (the class does not check it).</summary>
    private static Profile Rs2m()
    {
      return new Profile("RS2M", "RS-2M liquid flowmeter (Device_RS2M_VRG)", 1, Profile.TaggedIdentity(0x0B, 0x01, 240521, "РС-2М v.1.0"))
        .Range(0x4_0000, 0x12)
        .Floats(0x4_0000, 3.6f, 1.2f, 18.5f, 17.9f, 0.3f)
        .UInt32s(0x4_000A, 0, 86400, 0, 0)
        .Range(0x3_1000, 0x100)
        .Range(0x3_2000, 0x100);
    }

    /// <summary>Device_UFG_Seva_Small, the sensor behind a BP-20 (unit 0x10, no identity block).</summary>
    private static Profile Seva()
    {
      return new Profile("Seva", "UFG primary sensor (Device_UFG_Seva_Small)", 0x10, null)
        .Range(0x3_1003, 0x12)
        .Range(0x3_2198, 2)
        .Floats(0x3_2198, 0.1013f);
    }

    /// <summary>
    /// Device_GFGA_443_SPU3, the reference meter of the SPU-3 rig: unit 2, floats and integers with
    /// the low word first (0x2301), no identity block. Its current values (segment 4) follow the
    /// rig (Spu3Rig): the valves set by the output word and the range set in the control register.
    /// Four calibration ranges of 0x310 registers from 0x112 (6 groups of 32 floats each: F, A, B),
    /// the number of approximation points at 0x3_0078, Pbar at 0x3_0064.
    /// </summary>
    private static Profile Spu3()
    {
      float qw = Spu3Rig.Flow(Spu3Rig.C_AllValvesOpen);
      return new Profile("SPU3", "GFG-A 443 meter of the SPU-3 rig (Device_GFGA_443_SPU3)", 2, null, true)
        .Range(0x4_0000, 0x2E)
        .Floats(0x4_0000, Spu3Rig.Qc(qw), Spu3Rig.C_T, Spu3Rig.C_Pabs, Spu3Rig.Freq(qw))
        .Floats(0x4_000A, qw, Spu3Rig.C_Pizb)
        .Floats(0x4_0016, 1f, 100f)
        .UInt32s(0x4_001A, 0, 0)
        .Range(0x3_0000, 0xD52)
        .Floats(0x3_0064, 0.1013f)
        .UInt32s(0x3_0078, 8)
        .OnWrite(Spu3Rig.AfterWrite);
    }
  }

  /// <summary>
  /// Stand-in: the SPU-3 rig behind the GFG-A meter. Writing 1 to the apply register (0x3_0010)
  /// applies the output word (0x3_0012) to the valves: valve n (0..2) is closed while its motion
  /// bits (0x00800080 &lt;&lt; n) are set. The working flow is the sum of the open valves' nozzles;
  /// the meter reads it as a frequency of 10 Hz per m³/h. The top 4 bits of the control register
  /// (0x3_0022) hold the range number - 1, shown as Diap.
  /// </summary>
  public static class Spu3Rig
  {
    public const uint C_AllValvesOpen = 7;
    public const float C_T = 20.1f, C_Pabs = 0.1013f, C_Pizb = 0.0003f, C_HzPerM3h = 10f;
    private static readonly float[] s_NozzleFlows = { 0.5f, 5f, 30f };

    private sealed class State
    {
      public uint OpenValves = C_AllValvesOpen;
    }

    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<RegisterBank, State> s_States =
      new System.Runtime.CompilerServices.ConditionalWeakTable<RegisterBank, State>();

    public static float Flow(uint openValves)
    {
      float q = 0;
      for (int n = 0; n < s_NozzleFlows.Length; n++)
      {
        if ((openValves & (1u << n)) != 0)
        {
          q += s_NozzleFlows[n];
        }
      }
      return q;
    }

    public static float Freq(float qw)
    {
      return qw * C_HzPerM3h;
    }

    /// <summary>The flow at standard conditions (20 °C, 101.325 kPa).</summary>
    public static float Qc(float qw)
    {
      return (float)(qw * (C_Pabs / 0.101325) * (293.15 / (273.15 + C_T)));
    }

    /// <summary>The valves open now (bit n = valve n).</summary>
    public static uint OpenValves(RegisterBank bank)
    {
      return s_States.GetOrCreateValue(bank).OpenValves;
    }

    public static void AfterWrite(RegisterBank bank, uint linAddr, int count)
    {
      State state = s_States.GetOrCreateValue(bank);
      if (linAddr <= 0x3_0010 && linAddr + count > 0x3_0010 && Words.ToUInt32(bank.Read(0x3_0010, 2), 0, true) == 1)
      {
        uint outputs = Words.ToUInt32(bank.Read(0x3_0012, 2), 0, true);
        state.OpenValves = 0;
        for (int n = 0; n < s_NozzleFlows.Length; n++)
        {
          if ((outputs & (0x00800080u << n)) == 0)
          {
            state.OpenValves |= 1u << n;
          }
        }
      }
      float qw = Flow(state.OpenValves);
      uint range = (Words.ToUInt32(bank.Read(0x3_0022, 2), 0, true) >> 28) + 1;
      bank.Write(0x4_0000, Words.Float32(Qc(qw), true));
      bank.Write(0x4_0006, Words.Float32(Freq(qw), true));
      bank.Write(0x4_000A, Words.Float32(qw, true));
      bank.Write(0x4_0016, Words.Float32(range, true));
    }
  }
}
