using System;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices;
using Xunit;

namespace Tests
{
  /// <summary>The scheduler with a TCP channel and one device class, against the stand-in device on 127.0.0.1.</summary>
  public sealed class DeviceSession : IDisposable
  {
    public readonly StandInDevice StandIn;
    internal readonly UniversalMasterDevice Sheduler = new UniversalMasterDevice();
    internal readonly SlaveDevice_v3 Device;

    internal DeviceSession(string profile, SlaveDevice_v3 device) : this(new StandInDevice(profile), device, null)
    {
    }

    /// <param name="connStr">null: TCP to the stand-in on a free port of 127.0.0.1</param>
    internal DeviceSession(StandInDevice standIn, SlaveDevice_v3 device, string connStr)
    {
      StandIn = standIn;
      if (connStr == null) connStr = string.Format("127.0.0.1,{0},LAN", StandIn.StartTcp(0));
      Device = device;
      // As the connection dialog does: the saved connection is loaded into the new device object.
      Device.LoadConnectionInfo(new SlaveDeviceConnectionInfo { DeviceAddress = Device.Address }, SoftwareApplicationEnum.Developer);
      Sheduler.AddSlaveDevice_Begin(Device);
      Sheduler.StartSheduler(new IOChannelConnectionProps(connStr, false));
    }

    /// <summary>Queues the task and waits for its completion event.</summary>
    internal TransactionCompletedEventArgs Run(Func<TransactionDoneEventDLG, HighPriorityTask> makeTask, int timeoutMs = 15000)
    {
      return RunBegin(done => Sheduler.AddHighPriorityTask_NonCopy(makeTask(done)), timeoutMs);
    }

    /// <summary>Calls a Begin... method of the device with a done callback and waits for the callback.</summary>
    internal TransactionCompletedEventArgs RunBegin(Action<TransactionDoneEventDLG> begin, int timeoutMs = 15000)
    {
      TransactionCompletedEventArgs done = null;
      var ev = new ManualResetEventSlim();
      begin((s, a) => { done = a; ev.Set(); });
      Assert.True(ev.Wait(timeoutMs), "the task did not complete");
      return done;
    }

    internal GroupOfVariables Group(string name)
    {
      return Device.GroupsOfVariables.First(g => g.GroupName.EndsWith(name));
    }

    public void Dispose()
    {
      Sheduler.BeginStopSheduler(false);
      for (int i = 0; i < 200 && !Sheduler.CheckStopped(); i++) Thread.Sleep(50);
      StandIn.Dispose();
    }
  }

  public class DeviceFrameworkTests
  {
    [Fact]
    public void ReadsCurrentValuesGroup()
    {
      using (var s = new DeviceSession("TFG2", new Device_TFG2_VRG()))
      {
        GroupOfVariables cur = s.Group("Мгновенные значения");
        var res = s.Run(d => new HPTask_ReadListOfVariables(s.Device, null, null, cur, null, d, null));
        Assert.Equal(TransactionResult.Done, res.TrResult);
        var qst = (SlaveVar_Float)cur.VariablesList[0];
        Assert.True(qst.IsLoaded);
        Assert.Equal(s.StandIn.GetFloat(0x4_5000), qst.GetAsFloat32);
        var alarms = (SlaveVar_Integer)cur.VariablesList.First(v => v.Name == "32-битное слово НС");
        Assert.Equal((long)s.StandIn.GetUInt32(alarms.LinearBeginAddress), alarms.GetAsInt64);
      }
    }

    [Fact]
    public void WritesSettingAndReadsItBack()
    {
      using (var s = new DeviceSession("TFG2", new Device_TFG2_VRG()))
      {
        GroupOfVariables ranges = s.Group("Диапазоны расхода");
        ASlaveVariable qMax = ranges.VariablesList.First(v => v.Name == "Максимальный расход");
        var res = s.Run(d => new HPTask_WriteSingleVariable(s.Device, qMax, "123,5", null, null, d));
        Assert.Equal(TransactionResult.Done, res.TrResult);
        Assert.Equal(123.5f, s.StandIn.GetFloat(qMax.LinearBeginAddress));

        s.StandIn.SetFloat(qMax.LinearBeginAddress, 77.25f);
        res = s.Run(d => new HPTask_ReadListOfVariables(s.Device, null, null, ranges, null, d, null));
        Assert.Equal(TransactionResult.Done, res.TrResult);
        Assert.Equal("77.25", ((SlaveVar_Float)qMax).GetAsFloat32.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }
    }

    [Fact]
    public void IdentifiesDeviceByReportSlaveId()
    {
      using (var s = new DeviceSession("TFG2", new Device_TFG2_VRG()))
      {
        HPTask_DeviceReport report = null;
        var res = s.Run(d => report = s.Device.GetDeviceReportTask(null, d, null));
        Assert.Equal(TransactionResult.Done, res.TrResult);
        Assert.Equal("TFG2", report.DeviceName);
        Assert.Equal("240517", report.DeviceSerialNum);
        Assert.Equal("7.19.2.48", report.DeviceMtrFWVer);
        Assert.Equal(Device_TFG2_VRG.C_DeviceVer_700, report.ParamsMapVersionDetected);
      }
    }

    [Fact]
    public void ExceptionReplyGivesProtocolException()
    {
      using (var s = new DeviceSession("TFG2", new Device_TFG2_VRG()))
      {
        // No register of the stand-in lies at 0x3_7F00: it answers with exception 02.
        var absent = new SlaveVar_Float(0x3_7F00u, SlaveVar_Float.ValueTypes.Float32, GALDELIX.BytesOrder.BE4_4321, "absent");
        var res = s.Run(d => new HPTask_ReadSingleVariable(s.Device, absent, null, d, null));
        Assert.Equal(TransactionResult.ProtocolException, res.TrResult);
        Assert.False(absent.IsLoaded);
        Assert.Contains("IllegalDataAddress", absent.LastTrResultTxt_IfProtoException);
      }
    }

    [Fact]
    public void SilentDeviceGivesNoAnswer()
    {
      using (var s = new DeviceSession("TFG2", new Device_TFG2_VRG()))
      {
        s.StandIn.Silent = true;
        s.Device.IOTimings.MaxWaitAnswer_MS = 300;
        var qst = s.Group("Мгновенные значения").VariablesList[0];
        var res = s.Run(d => new HPTask_ReadSingleVariable(s.Device, qst, null, d, null));
        Assert.Equal(TransactionResult.NoAnswer, res.TrResult);
        Assert.Equal(SlaveDeviceState.NotConnected, s.Device.DeviceState);
      }
    }

    /// <summary>What the parameters grid and the saved values rest on: the range check of a flags value, a saved text read back.</summary>
    [Fact]
    public void FlagsRangeCheckAndSavedTextReadBack()
    {
      // Bits 0 and 1 have names: a value of named bits passes, one with another bit does not.
      var flags = new SlaveVar_Flags(0x3_1000u, SlaveVar_Flags.ValueTypes.F_UInt16, GALDELIX.BytesOrder.BE2_21, "Регистр управления", new[] { "Пуск", "Стоп" });
      Assert.True(flags.CheckMinMaxDiap("0x3"));
      Assert.False(flags.CheckMinMaxDiap("0x4"));

      // A text shorter than its 20-byte field: the 8 bytes of its export load back.
      var name = new SlaveVar_String_ACSII(0x3_1100u, 20, false, false, "Имя");
      byte[] field = new byte[20];
      System.Text.Encoding.ASCII.GetBytes("BT-1").CopyTo(field, 0);
      name.LoadDataFromBuffer(field, 0, field.Length);
      byte[] raw = new byte[128];
      byte[] extra;
      int size = name.ExportAsRAW(raw, 0, out extra);
      Assert.Equal(name.VariableValue, name.LoadFromRAW(raw, 0, size));
    }
  }
}
