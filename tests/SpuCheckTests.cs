/*
 * Tests for the meter-check part of the program. They check how a checked point's reference
 * volume, ratio error and verdict are computed from accumulated current values and counter
 * readings in each check mode, and how protocols are saved to and loaded from an SQLite file with
 * their hashes checked. They also run one whole check through FormCheckingDevice on its own STA
 * thread against a StandInDevice on a serial port, and check which access masks open each visual
 * component. AnyFlowType and Accumulate are shared helpers: the database test and the form test
 * reuse the counter type, and the database test reuses the ten-sample accumulation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using GALDELIX.DataIO.SlaveDevices;
using SPU_33.CommonTypes;
using SPUDBModule;
using VK_ZALLAZO_Ver8;
using VK_ZALLAZO_Ver8.GasPropsCalcs;
using Xunit;

namespace Tests
{
  public class SpuCheckComputationTests
  {
    /// <summary>
    /// Constant current values fed into every sample. C_Pabs equals C_Pizb plus 0.1, and the
    /// expected factors below use that sum (0.5) as the absolute pressure.
    /// </summary>
    private const float C_Qw = 360f, C_T = 30f, C_Pabs = 0.5f, C_Pizb = 0.4f;

    /// <summary>A counter type for any flow: up to 1 m³/h 3 %, above it 1 %.</summary>
    internal static CounterTypeInfo AnyFlowType()
    {
      // FlowSpeedMax is so large that any reference flow in these tests falls inside the counter's
      // range. The database tests overwrite DeviceTypeID.
      var ct = new CounterTypeInfo { DeviceTypeID = 7, DeviceTypeName = "G4", FlowSpeedMin = 0.01M, FlowSpeedMax = 100000000M };
      // The keys are flow thresholds and the values are allowed errors in percent. At Qw = 360 the
      // 1M entry applies, which the point reports as the fraction 0.01.
      ct.RatioErrorByFlowSpeed.Add(0.01M, 3M);
      ct.RatioErrorByFlowSpeed.Add(1M, 1M);
      return ct;
    }

    /// <summary>Ten samples of constant current values, one second apart on the meter's clock.</summary>
    internal static MeasDataAcc_AndVolumeCalc Accumulate(CheckModeEnum mode, ModeMain_InputData input, out double hoursOnMeterClock)
    {
      // Every sample carries the same values, so only the tick decides the volume. The start is at
      // tick 10000, then ten samples follow at 11000 through 20000.
      var acc = new MeasDataAcc_AndVolumeCalc(mode, input);
      var cv = new GFG_A_SPU3_CurValues { DataTick_MS = 10000, Qw = C_Qw, T = C_T, Pabs = C_Pabs, Pizb = C_Pizb, Qc = 1f, Freq = 3600f };
      var stat = new StatInfoF_1();
      acc.StartAccumulation(cv);
      for (int i = 1; i <= 10; i++)
      {
        cv.DataTick_MS = 10000 + 1000 * i;
        acc.AddCVData(cv, ref stat, 10);
      }
      // Lets some wall-clock time pass between the last sample and the stop.
      Thread.Sleep(5);
      acc.StopAccumulation(10, ref stat);
      // The run starts at the tick interpolated for the moment accumulation started.
      hoursOnMeterClock = (acc.m_FlowMeasAccumulator[10].DataTick_MS - acc.m_FlowMeasAccumulator[0].DataTick_MS) / 3600000d;
      return acc;
    }

    /// <summary>
    /// zkMethod picks the CalcZk_MethodEnum for mode 4 only. The mode 2 and mode 3 cases ignore it.
    /// </summary>
    [Theory]
    [InlineData(2, 0)]
    [InlineData(3, 0)]
    [InlineData(4, 0)]
    [InlineData(4, 1)]
    [InlineData(4, 2)]
    public void PointVolumeAndErrorFollowCheckMode(int modeId, int zkMethod)
    {
      CheckModeEnum mode = (CheckModeEnum)modeId;
      ModeMain_InputData input;
      // The counter's mean temperature: CounterT1 and CounterT2 below are set one degree either
      // side of it.
      const float tCounter = 25f;
      double factor;
      if (mode == CheckModeEnum.Mode2_Vwork_corrT)
      {
        input = new ModeMain_InputData_Mode2 { Tdest_C = 15 };
        // Mode 2 brings the work volume from the flow's 30 °C to Tdest 15 °C: 288.15 / 303.15 ≈
        // 0.9505.
        factor = (273.15 + 15) / (273.15 + C_T);
      }
      else if (mode == CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk)
      {
        input = new ModeMain_InputData_Mode3 { Pizb_MPa = 0.4, Pbar_MPa = 0.1, Zk_Kpz = 0.98 };
        // Mode 3 takes pressure from the input, not the flow: (0.4 + 0.1) / 0.101325 ≈ 4.935,
        // divided by Zk 0.98 gives ≈ 5.035. It uses the counter's 25 °C, so 293.15 / 298.15 gives
        // a factor of ≈ 4.951.
        factor = (0.5 / 0.101325) / 0.98 * 293.15 / (273.15 + tCounter);
      }
      else
      {
        var m4 = new ModeMain_InputData_Mode4 { CalcZk_Method = (CalcZk_MethodEnum)zkMethod, Zk = 0.99, PBar_kPa = 100f, N2 = 1f, CO2 = 0.5f, Dencity = 0.7f };
        input = m4;
        double k = 0.99;
        // With Const_Zk the fixed 0.99 is used. Any other method recomputes Zk from the same gas
        // composition and density passed in m4.
        if (m4.CalcZk_Method != CalcZk_MethodEnum.Const_Zk)
        {
          // The compressibility of this gas at the flow's T and P, from the method itself.
          WorkWithGasMixProps_Common calc = (m4.CalcZk_Method == CalcZk_MethodEnum.GERG91_mod) ? (WorkWithGasMixProps_Common)new VK_GERG91_mod() : new VK_NX19_mod();
          calc.SetGasCmpsMolarParts(new SortedList<GasMixComponentsEnum, double> { { GasMixComponentsEnum.Nitrogen, 1 }, { GasMixComponentsEnum.CarbonDioxide, 0.5 } });
          calc.GasDensity = 0.7;
          var props = new GasMixPropsResult();
          // CalculateProperties returns an error text, and an empty or null text means success.
          // The flow's absolute pressure is C_Pizb plus 0.1.
          Assert.True(string.IsNullOrEmpty(calc.CalculateProperties(C_T, C_Pizb + 0.1f, ref props)));
          k = props.Zs_20;
          // Keeps the expected factor bound to a plausible compressibility. This guards against a
          // calculation that returns a value far off.
          Assert.InRange(k, 0.97, 1.0);
        }
        // Mode 4 uses the flow's own temperature. For Const_Zk: 4.935 × 293.15 / 303.15 / 0.99 ≈
        // 4.820.
        factor = ((C_Pizb + 0.1f) / 0.101325) * 293.15 / (273.15 + C_T) / k;
      }

      double hours;
      var point = new CheckedPointData { CheckMode = mode, MeasNumber = 1, Diapason = 2 };
      point.AccumulatedCVData = Accumulate(mode, input, out hours);
      double vWork = C_Qw * hours;

      // The counter ran 0.5 % fast against the reference volume (at the counter's temperature).
      double vEt = vWork * factor;
      // Makes the counter read 0.5 % more than the reference, so the expected ratio error is
      // +0.005.
      double vCnt = vEt * 1.005;
      // In mode 2 the reading is taken at the counter's 25 °C, while the reference is at Tdest.
      // Dividing by 288.15 / 298.15 ≈ 0.9665 undoes the correction the point applies.
      if (mode == CheckModeEnum.Mode2_Vwork_corrT)
        vCnt /= (273.15 + 15) / (273.15 + tCounter);
      var fromCounter = new SPU3_MeasDataFromCounter(mode) { Vcnt_1D = 100, Vcnt_2D = 100 + vCnt, CounterT1 = tCounter - 1, CounterT2 = tCounter + 1 };
      string vetStr;
      // SetValuesFromCounter returns an error text, or null when the values are accepted.
      Assert.Null(point.SetValuesFromCounter(AnyFlowType(), fromCounter, out vetStr));

      Assert.Equal(vEt, point.Vet, 5);
      Assert.Equal(0.005f, point.VcntRatioError.Value, 3);
      // The flow is 360 m³/h, above the 1 m³/h threshold, so the 1 % row applies.
      Assert.Equal(0.01M, point.VcntMaxRatioError);
      Assert.True(point.PointIsGood);
    }

    [Fact]
    public void PointOutsideAllowedErrorOrCounterRangeIsNotGood()
    {
      double hours;
      var point = new CheckedPointData { CheckMode = CheckModeEnum.Mode2_Vwork_corrT };
      // The default mode 2 input has no target temperature. Because the counter's temperature
      // equals the flow's, vEt is the plain work volume.
      point.AccumulatedCVData = Accumulate(CheckModeEnum.Mode2_Vwork_corrT, new ModeMain_InputData_Mode2(), out hours);
      double vEt = C_Qw * hours;
      string vetStr;
      // 1.5 % slow at a flow above 1 m³/h, where 1 % is allowed.
      var fromCounter = new SPU3_MeasDataFromCounter(CheckModeEnum.Mode2_Vwork_corrT) { Vcnt_1D = 100, Vcnt_2D = 100 + vEt * 0.985, CounterT1 = C_T, CounterT2 = C_T };
      // The same point object is reused, and each call recomputes its values from the counter data
      // passed.
      Assert.Null(point.SetValuesFromCounter(AnyFlowType(), fromCounter, out vetStr));
      Assert.Equal(-0.015f, point.VcntRatioError.Value, 3);
      // −1.5 % exceeds the allowed 1 %, so the point fails.
      Assert.False(point.PointIsGood);

      // A counter whose range the reference flow is far outside: no verdict, the error text says why.
      var small = new CounterTypeInfo { FlowSpeedMin = 0.01M, FlowSpeedMax = 0.02M };
      small.RatioErrorByFlowSpeed.Add(0.01M, 3M);
      // The reference flow of 360 m³/h lies far above the 0.01–0.02 range.
      string err = point.SetValuesFromCounter(small, fromCounter, out vetStr);
      Assert.Contains("не соответствует диапазону расходов счётчика", err);
      // Null means no verdict, as opposed to false for a failed point.
      Assert.Null(point.PointIsGood);

      // No target temperature: the counter's volume is brought once to the flow's temperature.
      // A counter 10 °C warmer than the flow that counts 0.5 % fast at its own temperature.
      fromCounter = new SPU3_MeasDataFromCounter(CheckModeEnum.Mode2_Vwork_corrT) { Vcnt_1D = 100, Vcnt_2D = 100 + vEt * 1.005 * (283.15 + C_T) / (273.15 + C_T), CounterT1 = C_T + 10, CounterT2 = C_T + 10 };
      // The counter at 40 °C reads 313.15 / 303.15 times more. Once its volume is brought to the
      // flow's 30 °C, only the 1.005 remains.
      Assert.Null(point.SetValuesFromCounter(AnyFlowType(), fromCounter, out vetStr));
      Assert.Equal(0.005f, point.VcntRatioError.Value, 3);

      // An end reading below the start: the error text says so.
      fromCounter.Vcnt_2D = 99;
      // An end reading of 99 against a start of 100 is refused before any error is computed.
      Assert.Equal("Показание счётчика в конце измерения должно быть больше, чем в начале", point.SetValuesFromCounter(AnyFlowType(), fromCounter, out vetStr));
    }
  }

  /// <summary>
  /// xunit makes a new instance for each test and disposes it afterwards. Each test therefore gets
  /// its own GUID-named temporary database, deleted at the end.
  /// </summary>
  public class SpuDatabaseTests : IDisposable
  {
    private readonly string m_File = Path.Combine(Path.GetTempPath(), "spu-db-" + Guid.NewGuid().ToString("N") + ".sqlite");

    public void Dispose()
    {
      File.Delete(m_File);
    }

    [Fact]
    public void SavedProtocolIsFoundBySerialNumberAndItsHashVerifies()
    {
      var db = new SPUDBModule.SPUDBModule(m_File);
      CounterTypeInfo ct = SpuCheckComputationTests.AnyFlowType();
      ct.DeviceTypeID = -1;
      db.SaveCounterType(ct);
      // Both thresholds come back from the database as decimals, in ascending order.
      Assert.Equal(new[] { 0.01M, 1M }, db.GetCounterTypes().Find(t => t.DeviceTypeID == ct.DeviceTypeID).RatioErrorByFlowSpeed.Keys.ToArray());

      double hours;
      var input = new ModeMain_InputData_Mode3 { Pizb_MPa = 0.4, Pbar_MPa = 0.1, Zk_Kpz = 0.98 };
      var point = new CheckedPointData { CheckMode = CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk, MeasNumber = 1, Diapason = 2 };
      point.AccumulatedCVData = SpuCheckComputationTests.Accumulate(point.CheckMode, input, out hours);
      // Fills the point's statistics, so the SpuParamsStatInfoRAW compared after loading is set.
      point.UpdateStatInfoByAccumulatedCVData();
      string vetStr;
      var fromCounter = new SPU3_MeasDataFromCounter(point.CheckMode) { Vcnt1 = "100", Vcnt2 = "100.5", Vcnt_1D = 100, Vcnt_2D = 100.5, CounterT1 = 20, CounterT2 = 21 };
      point.SetValuesFromCounter(ct, fromCounter, out vetStr);
      var data = new CounterCheckResultData
      {
        CheckMode = CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk, CheckMode_InputData = input, CounterType = ct,
        CounterSerNumber = "SN-4711", CounterFirstValue = "100", CounterLastValue = "100.5", AbonentID = "A", AbonentProviderID = "B",
        OperatorID = "Op", BeginCheckTime = new DateTime(2026, 3, 1, 10, 0, 0), DoneCheckTime = new DateTime(2026, 3, 1, 10, 30, 0), CheckResult = false,
      };
      data.CheckedPointsList.Add(point);
      db.SaveProtocol(data, 3, 5);
      // A second protocol with another serial number shows that the search filters. "4711" finds
      // "SN-4711", so the search matches part of the number.
      db.SaveProtocol(new CounterCheckResultData { CheckMode = CheckModeEnum.Mode2_Vwork_corrT, CounterSerNumber = "OTHER", CounterType = ct }, 3, 5);

      var found = db.SearchProtocols(new SearchCriterias_CheckResults { CounterNumber = "4711" });
      Assert.Single(found);
      int spuId, opId;
      // LoadProtocol also returns the two ids that the protocol's hash check takes.
      CounterCheckResultData loaded = db.LoadProtocol(found[0].ProtocolNumber, out spuId, out opId);
      Assert.Equal(0.98, ((ModeMain_InputData_Mode3)loaded.CheckMode_InputData).Zk_Kpz);
      CheckedPointData p = loaded.CheckedPointsList[0];
      Assert.Equal(point.Vet, p.Vet);
      Assert.Equal(21f, p.DataFromCounter.CounterT2);
      Assert.Equal(point.SpuParamsStatInfoRAW, p.SpuParamsStatInfoRAW);
      // A copy of the stored hash is passed, so the comparison is against the value as loaded.
      // True means the recomputed hash matches.
      Assert.True(p.UpdateMyDataHash(new SPUDbHasher(), (byte[])p.MyDataHash.Clone()));
      Assert.True(loaded.UpdateMyDataHash(new SPUDbHasher(), spuId, opId, (byte[])loaded.MyDataHash.Clone()));

      // Mode 4 settings keep their Zk calculation method in the stored bytes.
      var gerg = new CounterCheckResultData { CheckMode = CheckModeEnum.Mode4_Vstd, CheckMode_InputData = new ModeMain_InputData_Mode4 { CalcZk_Method = CalcZk_MethodEnum.GERG91_mod } };
      // Reading and then writing InputDataOfModeRAW sends the settings through their stored bytes.
      // The next check then sees settings rebuilt from those bytes.
      gerg.InputDataOfModeRAW = gerg.InputDataOfModeRAW;
      Assert.StartsWith("GERG-91 mod", gerg.CheckMode_InputData.GetModeDataStr());

      // A byte is hashed as the same bytes whatever number was hashed before it.
      ISPUHashCalc a = new SPUDbHasher(), b = new SPUDbHasher();
      a.ResetHashCalc(); a.UpdateDataHash_Int64(-1); a.UpdateDataHash_Byte(1);
      b.ResetHashCalc(); b.UpdateDataHash_Int64(-1); b.UpdateDataHash_Int32(1);
      // One hasher takes a byte and the other an Int32 of the same value, each after the same
      // Int64, and the results must be equal.
      Assert.Equal(b.CloneHashValue(), a.CloneHashValue());

      // A field changed in the database outside the program no longer matches the stored hash.
      using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + m_File))
      {
        conn.Open();
        var cmd = conn.CreateCommand();
        // Changes the serial number with plain SQL, bypassing the module, so the stored hash stays
        // as it was.
        cmd.CommandText = "UPDATE Protocols SET CounterSerNumber = 'SN-4712' WHERE ProtocolId = @id";
        cmd.Parameters.AddWithValue("@id", loaded.ProtocolNumber);
        cmd.ExecuteNonQuery();
      }
      CounterCheckResultData changed = db.LoadProtocol(loaded.ProtocolNumber, out spuId, out opId);
      // The recomputed hash no longer matches the stored one.
      Assert.False(changed.UpdateMyDataHash(new SPUDbHasher(), spuId, opId, (byte[])changed.MyDataHash.Clone()));
    }
  }

  /// <summary>
  /// Tests in one xunit collection do not run in parallel, so the forms tests each run alone.
  /// </summary>
  [Collection("Forms")]
  public class SpuCheckFormTests
  {
    [Fact]
    public void CheckOfOnePointAgainstStandInIsSavedWithItsVerdict()
    {
      // Fails early unless the pty shim library is mapped into the test process.
      Assert.Contains("libptyshim.so", File.ReadAllText("/proc/self/maps"));
      string dbFile = Path.Combine(Path.GetTempPath(), "spu-check-" + Guid.NewGuid().ToString("N") + ".sqlite");
      // Unit 6, which GFGAmod_Address must match.
      using (var standIn = new StandInDevice(Profiles.Get("SPU3").WithUnitId(6)))
      {
        var settings = new SPUNonMTSettings { GFGAmod_Port = standIn.StartSerial(), GFGAmod_Address = 6 };
        var info = new SPUDeviceInfo("СПУ-3", "000321", new DateTime(2024, 1, 15), new[]
        {
          new SingleDiapasonInfo { DiapBegin = 0.04, DiapEnd = 0.6, ValvesCnt = 3, MaskOfActiveValves = 7, MaskOfNeedOpenValves = 1, DiapNumberInFlowSensor = 1 },
          new SingleDiapasonInfo { DiapBegin = 0.6, DiapEnd = 6, ValvesCnt = 3, MaskOfActiveValves = 7, MaskOfNeedOpenValves = 3, DiapNumberInFlowSensor = 2 },
        }, Tuple.Create(1, 1, 1));
        var db = new SPUDBModule.SPUDBModule(dbFile);
        CounterTypeInfo ct = SpuCheckComputationTests.AnyFlowType();
        ct.DeviceTypeID = -1;
        db.SaveCounterType(ct);

        FormCheckingDevice form = null;
        var shown = new ManualResetEventSlim();
        // The form lives on its own STA thread with its own message loop. The test thread reaches
        // it only through Invoke.
        var ui = new Thread(() =>
        {
          ISPUVisualComponent c = new ISPUComponent_FormRunCheck();
          form = (FormCheckingDevice)c.CreateMainForm(info, new List<object> { db, settings });
          form.Shown += (s, e) => shown.Set();
          Application.Run(form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        try
        {
          Assert.True(shown.Wait(20000));
          Func<string, object> get = name => form.Invoke(new Func<object>(() => typeof(FormCheckingDevice).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)));
          // Calls a private click handler with a null sender and EventArgs.Empty.
          Action<string> click = name => form.Invoke(new Action(() => typeof(FormCheckingDevice).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty })));
          Action<string, string> type = (name, text) => form.Invoke(new Action(() => ((Control)typeof(FormCheckingDevice).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = text));
          // The status text goes into every timeout message, so a failure shows what the form last
          // reported.
          Func<string> status = () => (string)form.Invoke(new Func<string>(() => ((ToolStripStatusLabel)get("toolStripStatusLabel1")).Text));
          // Polls every 100 ms and fails after 20 s.
          Action<Func<bool>> waitFor = cond =>
          {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!cond())
            {
              Assert.True(DateTime.Now < end, "timed out; status: " + status());
              Thread.Sleep(100);
            }
          };

          type("textBoxSerNumber", "777");
          type("textBoxFirstValue", "10.000");
          type("textBoxCounterT1", "20.1");
          type("textBoxCounterT2", "20.1");
          // Range 2: valves 1 and 2 open, 5.5 m³/h.
          form.Invoke(new Action(() => ((ComboBox)get("comboBoxDiap")).SelectedIndex = 1));
          // Index 1 is the second range, with MaskOfNeedOpenValves 3.
          click("buttonSwitchDiap_Click");
          // Waits until the range is switched and the current values show the expected 5.5 m³/h.
          waitFor(() => get("m_CurDiapInfo") != null && ((GFG_A_SPU3_CurValues)get("gfg_cv")).Qw == 5.5f);
          click("buttonStart_Click");
          // The status is the failure message, in case the click was refused.
          Assert.True((bool)get("m_Accumulating"), status());
          object point = get("m_CurPoint");
          // The point's accumulator is read through reflection. Its sample count is read on the UI
          // thread, since the count is taken through Invoke.
          var acc = (MeasDataAcc_AndVolumeCalc)point.GetType().GetField("AccumulatedCVData").GetValue(point);
          waitFor(() => (int)form.Invoke(new Func<int>(() => acc.m_FlowMeasAccumulator.Count)) >= 4);
          click("buttonStop_Click");
          double vEt = (double)form.Invoke(new Func<double>(acc.GetAccumulatedVolume));
          // At a constant 5.5 m³/h, the accumulated volume is Qw times the measuring time.
          Assert.Equal(5.5 * acc.MeasuringTime.TotalHours, vEt, 4);

          // The counter shows 0.3 % more (1 % allowed): a good point, then the protocol is saved.
          type("textBoxLastValue", (10 + vEt * 1.003).ToString("F5", System.Globalization.CultureInfo.InvariantCulture));
          click("buttonAcceptPoint_Click");
          click("buttonFinish_Click");
          // The database file is new, so the first protocol gets number 1.
          Assert.StartsWith("Протокол №1 сохранён", status());

          var found = db.SearchProtocols(new SearchCriterias_CheckResults { CounterNumber = "777" });
          Assert.Single(found);
          Assert.True(found[0].CheckResult);
          int spuId, opId;
          CounterCheckResultData saved = db.LoadProtocol(found[0].ProtocolNumber, out spuId, out opId);
          Assert.Equal(2, saved.CheckedPointsList[0].Diapason);
          Assert.Equal((float)vEt, saved.CheckedPointsList[0].Vet, 4);
        }
        finally
        {
          // As the host closing (see CalibrationFormSession.Dispose): the form's scheduler stops.
          form.Invoke(new Action(() => typeof(FormCheckingDevice).GetMethod("FormCheckingDevice_FormClosing", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(form, new object[] { form, new FormClosingEventArgs(CloseReason.ApplicationExitCall, false) })));
          // ExitThread ends Application.Run on the UI thread, so the join can return. The database
          // file is then deleted.
          form.BeginInvoke(new Action(Application.ExitThread));
          ui.Join(20000);
          File.Delete(dbFile);
        }
      }
    }
  }

  /// <summary>
  /// These tests create forms, so they run in the "Forms" collection.
  /// </summary>
  [Collection("Forms")]
  public class SpuComponentsAccessTests
  {
    [Fact]
    public void MeterCheckIsOpenToCheckFlag()
    {
      ISPUVisualComponent c = new ISPUComponent_FormRunCheck();
      Assert.True(c.AccessEnabled(0x6A));   // Operator
      Assert.False(c.AccessEnabled(0x22));  // Dispatcher
    }

    [Fact]
    public void MasterCheckIsOpenToAdministratorOnly()
    {
      ISPUVisualComponent c = new ISPUComponent_FormRunCheckMaster();
      Assert.True(c.AccessEnabled(0x25));   // SPUAdmin
      Assert.False(c.AccessEnabled(0x6A));  // Operator
    }

    [Fact]
    public void ResultsViewerIsOpenToViewFlag()
    {
      ISPUVisualComponent c = new ISPUComponent_FormViewCheckResultsFromDB();
      Assert.True(c.AccessEnabled(0x22));   // Dispatcher
      Assert.False(c.AccessEnabled(0x08));  // only the check flag
    }

    [Fact]
    public void OperatorsAreTheResultOfUsersFormOnly()
    {
      // GetResultData returns an error text and a result.
      ISPUVisualComponent c = new ISPUComponent_FormRunCheck();
      object result;
      using (var users = new FormViewUsers())
      {
        // A FormViewUsers form gives no error text.
        Assert.Null(c.GetResultData(users, out result));
      }
      using (var other = new Form())
      {
        // Any other form gives an error text and a null result.
        Assert.Equal("Неподходящий объект формы", c.GetResultData(other, out result));
        Assert.Null(result);
      }
    }
  }
}
