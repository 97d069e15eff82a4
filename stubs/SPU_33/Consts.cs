// Stand-in: the host program's shared constants that the plug-in reads (texts, formats,
// colours and alarm masks of the SPU-3 screens and protocols).
using System.Drawing;

namespace SPU_33
{
  public static class Consts_SPUCommon
  {
    /// <summary>Columns of the measured-points table of a check protocol.</summary>
    public static readonly string[] S_MeasPointsTableHeader =
      { "№", "Vсч, м³", "Tсч, °C", "Vэт, м³", "T, °C", "Pизб, кПа", "Qр, м³/ч", "δ, %" };

    /// <summary>Number formats of those columns.</summary>
    public static readonly string[] S_MeasPointsTableFormats =
      { "D", "F4", "F1", "F4", "F1", "F2", "F3", "F2" };

    /// <summary>Check modes, indexed by mode number - 1.</summary>
    public static readonly string[] S_MeasuringModes =
    {
      "Режим 1",
      "Режим 2: рабочий объём с приведением по температуре",
      "Режим 3: рабочий объём с приведением по T, P и Zk",
      "Режим 4: объём при стандартных условиях",
    };

    public static readonly string S_VetFormat = "F4";
    public static readonly string S_TermoFormat = "F1";
    public static readonly string S_NonStableWorkFlow = "Нестабильный рабочий расход";
  }

  public static class Consts_Forms
  {
    public static readonly Color BackColor_MainControl = Color.FromArgb(0xE8, 0xEE, 0xF4);

    /// <summary>Warning and alarm bits of the reference meter that the screens take into account.</summary>
    public static readonly uint S_ISPWarningsMask = 0xFFFFFFFF;
    public static readonly uint S_ISPAlarmsMask = 0xFFFFFFFF;
  }
}
