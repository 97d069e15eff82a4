// Stand-in: the register bank of one metering device (one unit id). Registers are 16-bit words
// addressed like the program's variables: (segment << 16) | register, segment 3 = settings read
// with 0x03 and written with 0x10, segment 4 = current values read with 0x04. Only the address
// ranges of the device's map exist, less the registers taken out of them; registers never
// written read as 0.
using System;
using System.Collections.Generic;

namespace DeviceStandIn
{
  public sealed class RegisterBank
  {
    private readonly List<KeyValuePair<uint, int>> m_Ranges = new List<KeyValuePair<uint, int>>();
    private readonly List<KeyValuePair<uint, int>> m_Absent = new List<KeyValuePair<uint, int>>();
    private readonly Dictionary<uint, ushort> m_Values = new Dictionary<uint, ushort>();

    /// <summary>Adds count registers from linAddr to the map.</summary>
    public void AddRange(uint linAddr, int count)
    {
      lock (m_Values)
      {
        m_Ranges.Add(new KeyValuePair<uint, int>(linAddr, count));
      }
    }

    /// <summary>Takes count registers from linAddr out of the map.</summary>
    public void RemoveRange(uint linAddr, int count)
    {
      lock (m_Values)
      {
        m_Absent.Add(new KeyValuePair<uint, int>(linAddr, count));
      }
    }

    /// <summary>True when every register of the block is in the map.</summary>
    public bool Contains(uint linAddr, int count)
    {
      lock (m_Values)
      {
        for (uint a = linAddr; a < linAddr + (uint)count; a++)
        {
          if (!m_Ranges.Exists(r => a >= r.Key && a < r.Key + (uint)r.Value) || m_Absent.Exists(r => a >= r.Key && a < r.Key + (uint)r.Value))
          {
            return false;
          }
        }
        return true;
      }
    }

    public ushort[] Read(uint linAddr, int count)
    {
      ushort[] res = new ushort[count];
      lock (m_Values)
      {
        for (int i = 0; i < count; i++)
        {
          ushort v;
          m_Values.TryGetValue(linAddr + (uint)i, out v);
          res[i] = v;
        }
      }
      return res;
    }

    public void Write(uint linAddr, params ushort[] values)
    {
      lock (m_Values)
      {
        for (int i = 0; i < values.Length; i++)
        {
          m_Values[linAddr + (uint)i] = values[i];
        }
      }
    }
  }
}
