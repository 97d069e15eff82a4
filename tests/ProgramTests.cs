/*
 * Drives FormMain and Program without a user. The tests export a DataGridView to a file, save and
 * reload JalvoZaSettings, run load stages under the splash form, parse autorun arguments and run a
 * full autorun export from a StandInDevice over TCP. Form code runs through OnStaThread because
 * Windows Forms needs a single-threaded apartment thread. Application.Run returns only when the
 * form closes, so the autorun test depends on FormMain closing itself after it exports. The shared
 * "Forms" collection stops xUnit from running these tests in parallel with one another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using GALDELIX.DataIO;
using SWL2;
using SWL2.SceneStages;
using VK_ZALLAZO_Ver8;
using Xunit;
using static Tests.FormsHelpers;

namespace Tests
{
  /// <summary>The program's start path, main window and command-line export (forms run on an STA thread under Xvfb).</summary>
  [Collection("Forms")]
  public class ProgramTests
  {
    static DataGridView SmallTable()
    {
      // Turning off the user's new-row line keeps an empty trailing row out of the export.
      var dg = new DataGridView { AllowUserToAddRows = false };
      dg.Columns.Add("name", "Название");
      dg.Columns.Add("type", "Тип");
      dg.Columns.Add("value", "Значение");
      // The hidden column checks that export skips invisible columns; the row header cells supply
      // the address column when a header name is given.
      dg.Columns[1].Visible = false;
      dg.Rows.Add("Расход", "float", "12,5");
      dg.Rows.Add("Ед.", "str", "м³/ч");
      dg.Rows[0].HeaderCell.Value = "0x5000";
      dg.Rows[1].HeaderCell.Value = "0x5002";
      return dg;
    }

    [Fact]
    public void SavesTableAsUtf8CsvWithAddressColumn()
    {
      string file = Path.GetTempFileName();
      try
      {
        // The true flag gives UTF-8 with the EF BB BF preamble, which is checked apart from the
        // decoded text.
        OnStaThread(() => FormMain.S_SaveTableContentToFile(SmallTable(), file, "Адрес", ';', true));
        byte[] bytes = File.ReadAllBytes(file);
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { bytes[0], bytes[1], bytes[2] });
        string nl = Environment.NewLine;
        // The hidden column is left out; no value here holds the separator, so none is quoted.
        Assert.Equal("Адрес;Название;Значение" + nl + "0x5000;Расход;12,5" + nl + "0x5002;Ед.;м³/ч" + nl,
          Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
      }
      finally { File.Delete(file); }
    }

    [Fact]
    public void SavesTableAsAnsiTxtWithoutRowHeaders()
    {
      string file = Path.GetTempFileName();
      try
      {
        OnStaThread(() =>
        {
          DataGridView dg = SmallTable();
          // A tab inside a value collides with the tab separator, so that value must come out
          // wrapped in quotes.
          dg.Rows[0].Cells[0].Value = "a\tb";
          // A null address header leaves out the row-header column, and false selects
          // Encoding.Default.
          FormMain.S_SaveTableContentToFile(dg, file, null, '\t', false);
        });
        string nl = Environment.NewLine;
        string expected = "Название\tЗначение" + nl + "\"a\tb\"\t12,5" + nl + "Ед.\tм³/ч" + nl;
        // The expected bytes are built from Encoding.Default's own preamble and bytes, so the test
        // holds whatever that encoding is on the host.
        byte[] preamble = Encoding.Default.GetPreamble();
        byte[] body = Encoding.Default.GetBytes(expected);
        var all = new byte[preamble.Length + body.Length];
        preamble.CopyTo(all, 0);
        body.CopyTo(all, preamble.Length);
        Assert.Equal(all, File.ReadAllBytes(file));
      }
      finally { File.Delete(file); }
    }

    [Fact]
    public void SettingsAreSavedAndLoadedBack()
    {
      // A fresh GUID name keeps this run's stored settings apart from any others, and the finally
      // removes the folder GetMySerializedDataPath gives for that name.
      string uid = Guid.NewGuid().ToString("N");
      string dir = JalvoZaSettings.GetMySerializedDataPath(uid);
      try
      {
        var s = new JalvoZaSettings();
        s.ConnectToLastDeviceAfterLoading = false;
        s.LastUfgDeviceConnectionInfo2 = new SlaveDeviceConnectionInfo
        {
          DeviceName = "Вычислитель объёма TFG", ChannelType = IOChannelType.LAN, ConnectionStr = "127.0.0.1,5020,LAN", DeviceAddress = 7
        };
        s.LastUfgDeviceConnectionsInfo2.Add(s.LastUfgDeviceConnectionInfo2);
        s.SaveToRegistryOrFile(uid, null);

        string hash;
        JalvoZaSettings back = JalvoZaSettings.LoadFromRegistryOrFile(uid, out hash);
        Assert.NotNull(back);
        Assert.False(back.ConnectToLastDeviceAfterLoading);
        Assert.Equal("127.0.0.1,5020,LAN", back.LastUfgDeviceConnectionInfo2.ConnectionStr);
        Assert.Equal((ushort)7, back.LastUfgDeviceConnectionInfo2.DeviceAddress);
        // Loading keeps the shared reference: the last connection and the first list entry are one
        // object, as they were when saved.
        Assert.Same(back.LastUfgDeviceConnectionInfo2, back.LastUfgDeviceConnectionsInfo2[0]);
        // A name with nothing stored gives null rather than default settings.
        Assert.Null(JalvoZaSettings.LoadFromRegistryOrFile(uid + "x", out hash));
      }
      finally { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
    }

    [Fact]
    public void SplashRunsStagesAndFillsSupportedDevices()
    {
      SceneStage_LoadConfig scCfg = null;
      SceneStage_LoadDevTypes scDt = null;
      OnStaThread(() =>
      {
        scCfg = new SceneStage_LoadConfig(Guid.NewGuid().ToString("N"));
        scDt = new SceneStage_LoadDevTypes(scCfg, null, AvailableDevicesFamiliesEnum.Group_ALL, true);
        using (var sp = new SolveNoSplashScreen(4, "XG Viewer", new ASceneStage[] { null, scCfg, null, scDt }, 10))
          Application.Run(sp);
      });
      // No stored settings: the config stage fails, and the splash still goes on to the next stage.
      Assert.Null(scCfg.SWSettings);
      Assert.Equal(SceneResult.Error, scCfg.Result);
      Assert.Equal(SceneResult.OK, scDt.Result);
      // Supported device types are keyed by the same display name that connection settings use as
      // DeviceName.
      Assert.Equal(typeof(GALDELIX.DataIO.SlaveDevices.Device_TFG2_VRG), scDt.SupportedSlaveDevices["Вычислитель объёма TFG"]);
    }

    [Fact]
    public void AutorunArgumentsFollowProgramRules()
    {
      bool ok;
      // Three arguments pass the check but give no parameters; a fourth is needed for a
      // FormAutoRunParams, and any extra arguments are ignored.
      Assert.Null(Program.S_ParseAutoRunArgs(new[] { "a.csv", "20480", "0" }, out ok));
      Assert.True(ok);

      FormMain.FormAutoRunParams p = Program.S_ParseAutoRunArgs(new[] { "a.csv", "20480", "0", "3", "extra" }, out ok);
      Assert.True(ok);
      Assert.Equal("a.csv", p.FilePath);
      Assert.Equal(20480UL, p.StartAddress);
      // The command line gives the plot-or-table choice before the format.
      Assert.Equal((ushort)0, p.PlotOrTable);
      Assert.Equal((ushort)3, p.ExportFileFormat);

      // The start address must be decimal, so "0x5000" is rejected; an empty file path is rejected
      // as well.
      Assert.Null(Program.S_ParseAutoRunArgs(new[] { "a.csv", "0x5000", "0", "1" }, out ok));
      Assert.False(ok);
      Assert.Null(Program.S_ParseAutoRunArgs(new[] { "", "20480", "0", "1" }, out ok));
      Assert.False(ok);
    }

    [Fact]
    public void AutorunExportsGroupTableFromStandInDevice()
    {
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
      using (var standIn = new StandInDevice("TFG2"))
      {
        // Port 0 lets the system pick a free port; StartTcp returns it, and the connection string
        // is built from it.
        int port = standIn.StartTcp(0);
        standIn.SetFloat(0x4_5000, 321.5f);
        var settings = new JalvoZaSettings();
        settings.LastUfgDeviceConnectionInfo2 = new SlaveDeviceConnectionInfo
        {
          DeviceName = "Вычислитель объёма TFG", ChannelType = IOChannelType.LAN, ConnectionStr = "127.0.0.1," + port + ",LAN", DeviceAddress = 1
        };
        SortedList<string, Type> devs = SlaveDevice_v3.S_GetSupportedSlaveDeviceTypes(AvailableDevicesFamiliesEnum.Group_ALL);
        try
        {
          // 20480 = 0x5000, the first address of the current values group; format 1 = CSV UTF-8.
          OnStaThread(() =>
          {
            // The autorun parameters make FormMain connect, export to the file and close, which
            // ends Application.Run.
            var frm = new FormMain(null, "XG Viewer", settings, Program.S_ParseAutoRunArgs(new[] { file, "20480", "0", "1" }, out _), devs, null);
            Application.Run(frm);
          });
          string[] lines = File.ReadAllLines(file, Encoding.UTF8);
          Assert.StartsWith("Адрес;Название;Доступ;Текущее значение;Ед. изм.", lines[0]);
          // One header line plus 14 value rows from 0x5000 to 0x501A at steps of 2 (0x1A / 2 + 1 =
          // 14) gives 15 lines.
          Assert.Equal(15, lines.Length);
          // The exported value uses the current culture's decimal separator, so the expected 321.5
          // is built with it.
          Assert.StartsWith("0x5000;Расход приведенный к стандартным условиям;R;321" +
            System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "5;", lines[1]);
          Assert.StartsWith("0x501A;", lines[14]);
        }
        finally { File.Delete(file); }
      }
    }
  }
}
