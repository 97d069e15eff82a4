using System;
using System.Linq;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices.BP20Uni;
using GALDELIX.DataIO.SlaveDevices.GFG;
using GALDELIX.DataIO.SlaveDevices.LVG;
using GALDELIX.DataIO.SlaveDevices.PS;
using GALDELIX.DataIO.SlaveDevices.RS2M;
using GALDELIX.DataIO.SlaveDevices.UFG;
using Xunit;

namespace Tests
{
  /// <summary>The device classes of each family against the stand-in device.</summary>
  public class DeviceClassesTests
  {
    /// <summary>
    /// The keys are the second InlineData argument, not the profile names: "LVG", "PS" and "Ep"
    /// give BP20 classes, and "RS2M" gives the RS2M VRG class.
    /// </summary>
    internal static SlaveDevice_v3 Create(string cls)
    {
      switch (cls)
      {
        case "UFG_VRG": return new Device_UFG_VRG();
        case "GFG_VRG": return new Device_GFG_VRG();
        case "GFG_VRG_2CH": return new Device_GFG_VRG_2CH();
        case "BP20_GFG": return new Device_BP20_GFG();
        case "LVG": return new Device_BP20_LVG();
        case "PS": return new Device_BP20_PS();
        case "RS2M": return new Device_RS2M_VRG();
        case "Ep": return new Device_BP20_UFG_Ep();
      }
      throw new ArgumentException(cls);
    }

    /// <summary>
    /// The device report identifies the device; the map of parameters is the one the map
    /// autodetection finds (devices with AutoIdentificateFWVer), else the one the report names,
    /// else the class's only map. Then the current values of that map are read.
    /// </summary>
    [Theory]
    [InlineData("UFG_VRG", "UFG_VRG", "240518", "0.0.1.6")]
    [InlineData("GFG_VRG", "GFG_VRG", "240519", "4.3.6.4")]
    [InlineData("GFG_VRG", "GFG_VRG_2CH", "240519", "4.3.6.4")]
    [InlineData("BP20_GFG", "BP20_GFG", "240520", "1.0")]
    [InlineData("LVG", "LVG", "240520", "2015-0513")]
    [InlineData("PS", "PS", "240520", "2.45")]
    [InlineData("RS2M", "RS2M", "240521", "РС2М 1.0")]
    [InlineData("Ep", "Ep", "240520", "2.50.1.0")]
    public void IdentifiesDeviceAndReadsCurrentValues(string profile, string cls, string serial, string expectedMap)
    {
      using (var s = new DeviceSession(profile, Create(cls)))
      {
        HPTask_DeviceReport report = null;
        // The lambda both builds the task and stores it in report, so the task's fields can be
        // read once the completion event has fired.
        var res = s.Run(d => report = s.Device.GetDeviceReportTask(null, d, null));
        Assert.Equal(TransactionResult.Done, res.TrResult);
        Assert.Equal(serial, report.DeviceSerialNum);
        string map = null;
        // Only a class with the AutoIdentificateFWVer flag runs the autodetect task, and its
        // answer takes precedence over the report.
        if ((s.Device.MyFeaturesFlags & FeaturesFlagsEnum.AutoIdentificateFWVer) != 0)
        {
          HPTask_AutodetectMapOfParamsVariant detect = null;
          res = s.Run(d => detect = new HPTask_AutodetectMapOfParamsVariant(s.Device, null, d, null));
          Assert.Equal(TransactionResult.Done, res.TrResult);
          map = detect.ParamsMapVersionDetected;
        }
        map = map ?? report.ParamsMapVersionDetected ?? s.Device.GetSupportedFWVersions().Single();
        Assert.Equal(expectedMap, map);
        // This must return true, so a map name the class does not accept fails here rather than
        // later at the read.
        Assert.True(s.Device.SetMapOfParamsVersionToUse(map, SoftwareApplicationEnum.Developer));

        GroupOfVariables cur = s.Group("Текущие значения");
        var read = s.Run(d => new HPTask_ReadListOfVariables(s.Device, null, null, cur, null, d, null));
        Assert.Equal(TransactionResult.Done, read.TrResult);
        var first = (SlaveVar_Float)cur.VariablesList.First(v => v is SlaveVar_Float);
        Assert.True(first.IsLoaded);
        Assert.Equal(s.StandIn.GetFloat(first.LinearBeginAddress), first.GetAsFloat32);
      }
    }

    [Fact]
    public void GfgReportEndsWhenItsIdentityNamesNoVersion()
    {
      // The profile holds only a tagged identity with no version, one register range and a clock.
      // The test passes as soon as the report task ends with Done.
      var profile = new DeviceStandIn.Profile("GFG", "GFG without a version in its identity", 1, DeviceStandIn.Profile.TaggedIdentity(0x14, 0x20, 240519, "GFG"))
        .Range(0x3_4000, 0x49)
        .Clock(0x3_4014);
      using (var s = new DeviceSession(new DeviceStandIn.StandInDevice(profile), new Device_GFG_VRG(), null))
      {
        var res = s.Run(d => s.Device.GetDeviceReportTask(null, d, null));
        Assert.Equal(TransactionResult.Done, res.TrResult);
      }
    }
  }
}
