using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices;
using GALDELIX.DataIO.SlaveDevices.BP20Uni;
using GALDELIX.DataIO.SlaveDevices.GFG;
using GALDELIX.DataIO.SlaveDevices.LVG;
using GALDELIX.DataIO.SlaveDevices.PS;
using GALDELIX.DataIO.SlaveDevices.RS2M;
using GALDELIX.DataIO.SlaveDevices.UFG;
using Xunit;

namespace Tests
{
  /// <summary>Jobs of the device classes: archives, gas mix, saved values, the list of devices.</summary>
  [Collection("Forms")]
  public class DeviceJobsTests
  {
    /// <summary>
    /// Searches the whole control tree, nested controls included; Single throws when no control, or
    /// more than one, has the name, so a renamed control fails the test here.
    /// </summary>
    static T Find<T>(Form f, string name) where T : Control
    {
      return (T)f.Controls.Find(name, true).Single();
    }

    [Fact]
    public void ReportFormReadsArchiveRecords()
    {
      using (var s = new DeviceSession("UFG_VRG", new Device_UFG_VRG()))
      using (Form f = ((IHasArchivesAndReports)s.Device).CreateAndGetReportsMakerForm())
      {
        f.Show();
        DateTime from = new DateTime(2024, 5, 1, 10, 0, 0);
        Find<DateTimePicker>(f, "dateTimePickerFrom").Value = from;
        Find<NumericUpDown>(f, "numericCount").Value = 2;
        // The click only starts the read. The loop below polls the state label every 10 ms,
        // pumping the message queue with Application.DoEvents, until the label starts with
        // "Прочитано" or 10 s pass.
        Find<Button>(f, "buttonRead").PerformClick();
        var grid = Find<DataGridView>(f, "dataGridView1");
        var sw = Stopwatch.StartNew();
        while (!Find<Label>(f, "labelState").Text.StartsWith("Прочитано") && sw.ElapsedMilliseconds < 10000)
        {
          Application.DoEvents();
          System.Threading.Thread.Sleep(10);
        }
        // On a timeout the loop simply ends, so this assertion is what reports the failure.
        Assert.Equal("Прочитано записей: 2", Find<Label>(f, "labelState").Text);
        Assert.Equal(2, grid.Rows.Count);
        // Columns are located by header text rather than by position, so a change in column order
        // does not break the checks.
        int dtCol = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Дата/время записи").Index;
        int vwCol = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Объем рабочий, м³").Index;
        // The hour archive: the record of the date asked for, then the next hour's.
        Assert.Equal(from.ToString("yyyy.MM.dd HH:mm:ss"), grid[dtCol, 0].Value);
        Assert.Equal(from.AddHours(1).ToString("yyyy.MM.dd HH:mm:ss"), grid[dtCol, 1].Value);
        // "N4" formats with the current culture, so the expected text is built the same way as the
        // grid's text.
        Assert.Equal(1234.5.ToString("N4"), grid[vwCol, 1].Value);
        // The selector the device was given for the second record: channel 0, hour archive.
        Assert.Equal(0u, s.StandIn.GetUInt32(0x3_2000));
        Assert.Equal(from.AddHours(1), s.StandIn.GetDateTime(0x3_2003));
      }
    }

    [Fact]
    public void WritesAndReadsGasMix()
    {
      using (var s = new DeviceSession("UFG_VRG", new Device_UFG_VRG()))
      {
        var gasMix = (IHasGasMix)s.Device;
        // Writes calc method "1" with density 0.7 and two component values. The checks below show
        // each float taking two registers: the method at 0x3_3000, the density at 0x3_3002, then
        // the components from 0x3_3004.
        var res = s.RunBegin(done => gasMix.BeginWriteGasMix(null, "1", 0.7f, new[] { 1.5f, 0.25f }, null, null, done), 10000);
        Assert.Equal(TransactionResult.Done, res.TrResult);
        Assert.Equal(1u, s.StandIn.GetUInt32(0x3_3000));
        Assert.Equal(0.7f, s.StandIn.GetFloat(0x3_3002));
        Assert.Equal(1.5f, s.StandIn.GetFloat(0x3_3004));

        s.StandIn.SetFloat(0x3_3006, 0.5f);
        res = s.RunBegin(done => gasMix.BeginReadGasMix("1", null, done), 10000);
        Assert.Equal(TransactionResult.Done, res.TrResult);
        var read = (ReadGasMixHPTaskImpl)res.TrObject;
        Assert.Equal(new[] { 1.5f, 0.5f }, read.GasMixVars.VariablesList.Cast<SlaveVar_Float>().Select(v => v.GetAsFloat32));
      }
    }

    [Fact]
    public void Bp20GfgArchiveRecordTakesEachAlarmDurationFromItsRegister()
    {
      using (var s = new DeviceSession("BP20_GFG", new Device_BP20_GFG()))
      {
        // Alarm 1 and alarm 15 get different durations in their own registers, 14 apart. Matching
        // values in the record show that each duration is taken from its own register.
        s.StandIn.SetUInt16(0x3_201E, 11);     // alarm 1
        s.StandIn.SetUInt16(0x3_202C, 5);      // alarm 15
        s.StandIn.SetUInt16(0x3_202D, 0x8000); // flags
        var res = s.RunBegin(done => ((IHasArchivesAndReports)s.Device).BeginReadFirstArchiveRecord(ArchiveTypeEnum.Day, 0, new DateTime(2024, 5, 1), null, done, null), 10000);
        Assert.Equal(TransactionResult.Done, res.TrResult);
        // Keys are variable names; ToDictionary throws if two integer variables of the record
        // share a name.
        var record = ((HPTask_ReadSingleArchRecord_Generic)res.TrObject).SingleRecGroupOfVariables.VariablesList.OfType<SlaveVar_Integer>().ToDictionary(v => v.Name, v => v.GetAsInt64);
        Assert.Equal(11, record["Время в НС 1"]);
        Assert.Equal(5, record["Время в НС 15"]);
        Assert.Equal(0x8000, record["Флаги архива"]);
      }
    }

    /// <summary>An event record whose parameter is the device's date/time (code 0x1001) shows the date/time it logged.</summary>
    [Theory]
    [InlineData("LVG")]
    [InlineData("BP20_GFG")]
    public void Bp20EventRecordShowsTheLoggedDeviceDateTime(string profile)
    {
      SlaveDevice_v3 device = profile == "LVG" ? (SlaveDevice_v3)new Device_BP20_LVG() : new Device_BP20_GFG();
      using (var s = new DeviceSession(profile, device))
      {
        s.StandIn.SetUInt16(0x3_2201, 1);              // one event in the month
        s.StandIn.SetUInt16(0x3_2209, 0x1001);         // its parameter: the device's date/time
        // The date is packed two bytes per register. 30 << 8 puts the second in the high byte. 10
        // << 8 | 15 gives 0x0A0F (hour 10, minute 15). 1 << 8 | 6 gives 0x0106 (day 1, month 6).
        // Together these should show "01.06.2024 10:15:30".
        s.StandIn.SetUInt16(0x3_220A, 30 << 8);        // second
        s.StandIn.SetUInt16(0x3_220B, 10 << 8 | 15);   // hour, minute
        s.StandIn.SetUInt16(0x3_220C, 2024);           // year
        s.StandIn.SetUInt16(0x3_220D, 1 << 8 | 6);     // day, month
        HighPriorityTask task = null;
        var res = s.Run(d => task = profile == "LVG"
          ? (HighPriorityTask)new Device_BP20_LVG.MyHPTask_ReadSingleEventRecord_Impl((Device_BP20_LVG)device, 6, null, d)
          : new Device_BP20_GFG.MyHPTask_ReadSingleEventRecord_Impl((Device_BP20_GFG)device, 6, null, d));
        Assert.Equal(TransactionResult.Done, res.TrResult);
        // The property is read by reflection, because task is typed as HighPriorityTask and the
        // two task classes are distinct types.
        Assert.Equal("01.06.2024 10:15:30", task.GetType().GetProperty("RER_ParamValue").GetValue(task));
      }
    }

    [Fact]
    public void GasMixOfFixedCompressibilityIsWrittenWithoutDensity()
    {
      using (var s = new DeviceSession("Ep", new Device_BP20_UFG_Ep()))
      {
        var gasMix = (IHasGasMix)s.Device;
        // Method 0 has no density variable: the density given is not written.
        var res = s.RunBegin(done => gasMix.BeginWriteGasMix(null, "0", 0.7f, new[] { 0.998f }, null, null, done), 10000);
        Assert.Equal(TransactionResult.Done, res.TrResult);
        GroupOfVariables second;
        // The group of method "0" holds the value 0.998 in its first variable, at that variable's
        // address.
        Assert.Equal(0.998f, s.StandIn.GetFloat(gasMix.GetVariablesGrp_ByCalcId("0", out second).VariablesList[0].LinearBeginAddress));
      }
    }

    /// <summary>As FormLoadSaveDeviceValues saves the values read and loads them back for writing.</summary>
    [Fact]
    public void SavedValuesLoadBackIntoTheDeviceVariables()
    {
      // The temporary file is deleted in finally, so it goes even when an assertion fails.
      string file = Path.GetTempFileName();
      try
      {
        using (var s = new DeviceSession("UFG_VRG", new Device_UFG_VRG()))
        {
          GroupOfVariables settings = s.Group("Настройки");
          var res = s.Run(d => new HPTask_ReadListOfVariables(s.Device, null, null, settings, null, d, null));
          Assert.Equal(TransactionResult.Done, res.TrResult);
          string retFile;
          // A null return means the save succeeded; retFile gives back the path that was used.
          Assert.Null(s.Device.SaveVariableValuesMap(file, null, "240518", true, null, out retFile));
          Assert.Equal(file, retFile);

          // A new device object: the values find their own variables by address and name.
          var other = new Device_UFG_VRG();
          // The new object is set to the same map version, so that its variables match the saved
          // ones.
          other.SetMapOfParamsVersionToUse(s.Device.UsedMapOfParamsVersion, SoftwareApplicationEnum.Developer);
          byte[] data;
          string error;
          SavedValuesFileContainer loaded = other.LoadVariableValuesMap(file, null, "240518", out data, out error);
          Assert.Null(error);
          Assert.Equal("240518", loaded.StoredSerial);
          var otherSettings = other.GroupsOfVariables.First(g => g.GroupName == "Настройки");
          foreach (var v in settings.VariablesList.OfType<SlaveVar_Float>())
          {
            // Exactly one saved value must exist for each address. Assert.Contains then checks
            // that the key is found in the new object's own group.
            var pair = loaded.ValuesList.Single(p => p.Key.LinearBeginAddress == v.LinearBeginAddress);
            Assert.Contains(pair.Key, otherSettings.VariablesList);
            Assert.Equal(v.GetAsFloat32, (float)pair.Value);
          }

          // Loading with a different serial gives an error that names the serial stored in the
          // file.
          other.LoadVariableValuesMap(file, null, "999999", out data, out error);
          Assert.Equal("Файл сохранён для устройства №240518", error);
        }
      }
      finally
      {
        File.Delete(file);
      }
    }

    [Fact]
    public void EveryConcreteVisibleDeviceIsSelectable()
    {
      var all = SlaveDevice_v3.S_GetSupportedSlaveDeviceTypes(AvailableDevicesFamiliesEnum.Group_ALL);
      // Both sides are sorted by type name, so only the set of the nine types is compared, not the
      // order in which they are listed.
      Assert.Equal(new[] { typeof(Device_BP20_GFG), typeof(Device_BP20_LVG), typeof(Device_BP20_PS), typeof(Device_BP20_UFG_Ep), typeof(Device_GFG_VRG), typeof(Device_GFG_VRG_2CH),
          typeof(Device_RS2M_VRG), typeof(Device_TFG2_VRG), typeof(Device_UFG_VRG) }.OrderBy(t => t.Name),
        all.Values.OrderBy(t => t.Name));
      var gfg = SlaveDevice_v3.S_GetSupportedSlaveDeviceTypes(AvailableDevicesFamiliesEnum.Group_GFG);
      Assert.Equal(3, gfg.Count);
      Assert.IsType<Device_BP20_LVG>(SlaveDevice_v3.S_CreateSlaveDeviceByName(all, Device_BP20_LVG.C_DeviceName));
    }
  }
}
