// Stand-in: the host program's contract types that the plug-in SPUDBModule uses (namespace
// SPU_33.CommonTypes), with only the members the plug-in reads or calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SPU_33.CommonTypes
{
  /// <summary>A visual component of a plug-in: the host creates its form and shows it.</summary>
  public interface ISPUVisualComponent
  {
    string ComponentName { get; }

    /// <summary>True when an operator with these access flags may open the component.</summary>
    bool AccessEnabled(int aFlags);

    Form CreateMainForm(SPUDeviceInfo spuInfo, IList<object> spuComponents);

    /// <summary>Called once the form is created, before it is shown; null means no error.</summary>
    string LoadInfoAndReturnTxtError(int aFlags, Form form, bool canEditData, object userData);

    /// <summary>Called after the form is closed; null means no error.</summary>
    string GetResultData(Form form, out object result);
  }

  /// <summary>Marks the classes of a plug-in assembly that the host loads as components.</summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public sealed class ASPUComponentAttribute : Attribute
  {
  }

  /// <summary>One flow range of the rig: its bounds and the valves that select it.</summary>
  public class SingleDiapasonInfo
  {
    /// <summary>Bounds of the range, m³/h.</summary>
    public double DiapBegin;
    public double DiapEnd;

    /// <summary>Number of valves of the rig.</summary>
    public int ValvesCnt;

    /// <summary>Valves moved when switching to this range (bit n = valve n).</summary>
    public int MaskOfActiveValves;

    /// <summary>Valves open in this range (bit n = valve n).</summary>
    public int MaskOfNeedOpenValves;

    /// <summary>Number of the range in the reference meter (1..16).</summary>
    public int DiapNumberInFlowSensor;
  }

  /// <summary>The rig itself: name, serial number, ranges and valve times.</summary>
  public class SPUDeviceInfo
  {
    public string SPUName;
    public string SPUDeviceSN;
    public DateTime SPUInitDate;

    private readonly List<SingleDiapasonInfo> m_Diapasons = new List<SingleDiapasonInfo>();
    private Tuple<int, int, int> m_ValvesOperationTime_sec = new Tuple<int, int, int>(2, 2, 2);

    public SPUDeviceInfo(string spuName, string spuDeviceSN, DateTime spuInitDate,
      IEnumerable<SingleDiapasonInfo> diapasons, Tuple<int, int, int> valvesOperationTime_sec)
    {
      SPUName = spuName;
      SPUDeviceSN = spuDeviceSN;
      SPUInitDate = spuInitDate;
      m_Diapasons.AddRange(diapasons);
      m_ValvesOperationTime_sec = valvesOperationTime_sec;
    }

    /// <summary>The ranges, from the lowest flow up; count = their number.</summary>
    public IList<SingleDiapasonInfo> GetDiapasons(out int count)
    {
      count = m_Diapasons.Count;
      return m_Diapasons;
    }

    /// <summary>Full travel time of each of the three valves, seconds.</summary>
    public Tuple<int, int, int> GetValvesOperationTime_sec()
    {
      return m_ValvesOperationTime_sec;
    }
  }

  /// <summary>The rig's settings that are not metrological: printer, reference meter, battery.</summary>
  public class SPUNonMTSettings
  {
    /// <summary>Printer model: "FTP639MCL", "CP405MRS", "CP405MRS_LS" or "Custom PLUS4".</summary>
    public string Prn_Name = "CP405MRS";
    public string Prn_SerialPort = "/dev/ttyS1";
    public int Prn_SkipBeforeMM = 5;
    public int Prn_FeedMM = 20;
    public bool Prn_UseAutocutPaper = false;

    /// <summary>Serial port and Modbus unit address of the GFG-A reference meter.</summary>
    public string GFGAmod_Port = "/dev/ttyS0";
    public byte GFGAmod_Address = 2;

    /// <summary>Battery charge (%) at which the external supply is switched on / off; 0 = not used.</summary>
    public int BatLevelForExternalPowerSupplyOn = 0;
    public int BatLevelForExternalPowerSupplyOff = 0;
  }

  /// <summary>Access flags of the host's default operator groups.</summary>
  [Flags]
  public enum EDefaultGroups
  {
    uAdministrator = 0x04,
  }
}
