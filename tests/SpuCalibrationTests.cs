using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using SPU_33.CommonTypes;
using SPUDBModule.SPUCalibrate;
using Xunit;

namespace Tests
{
  /// <summary>
  /// The calibration component as the host runs it: its form on a UI thread, talking to the GFG-A
  /// stand-in (unit 5, from the settings) on a pseudo-terminal serial port, until the form is
  /// ready on the highest range.
  /// </summary>
  public sealed class CalibrationFormSession : IDisposable
  {
    public readonly StandInDevice StandIn;
    public readonly SPUDeviceInfo Info;
    internal SPUCalibrateForm Form;
    private readonly Thread m_UiThread;

    public CalibrationFormSession()
    {
      Assert.Contains("libptyshim.so", System.IO.File.ReadAllText("/proc/self/maps"));
      StandIn = new StandInDevice(Profiles.Get("SPU3").WithUnitId(5));
      var settings = new SPUNonMTSettings { GFGAmod_Port = StandIn.StartSerial(), GFGAmod_Address = 5 };
      Info = new SPUDeviceInfo("СПУ-3", "000123", new DateTime(2024, 1, 15), new[]
      {
        new SingleDiapasonInfo { DiapBegin = 0.04, DiapEnd = 0.6, ValvesCnt = 3, MaskOfActiveValves = 7, MaskOfNeedOpenValves = 1, DiapNumberInFlowSensor = 1 },
        new SingleDiapasonInfo { DiapBegin = 0.6, DiapEnd = 6, ValvesCnt = 3, MaskOfActiveValves = 7, MaskOfNeedOpenValves = 3, DiapNumberInFlowSensor = 2 },
        new SingleDiapasonInfo { DiapBegin = 6, DiapEnd = 40, ValvesCnt = 3, MaskOfActiveValves = 7, MaskOfNeedOpenValves = 7, DiapNumberInFlowSensor = 3 },
      }, Tuple.Create(1, 1, 1));
      var created = new ManualResetEventSlim();
      Exception uiError = null;
      m_UiThread = new Thread(() =>
      {
        try
        {
          ISPUVisualComponent c = new ISPUComponent_FormCalibrate();
          Form = (SPUCalibrateForm)c.CreateMainForm(Info, new List<object> { new SPUDBModule.SPUDBModule(), settings });
          Form.Shown += (s, e) => created.Set();
          Application.Run(Form);
        }
        catch (Exception ex)
        {
          uiError = ex;
          created.Set();
        }
      });
      m_UiThread.SetApartmentState(ApartmentState.STA);
      m_UiThread.Start();
      Assert.True(created.Wait(20000), "the form did not open");
      Assert.Null(uiError);
      // Ready: the device answers and the form has switched to the highest range.
      WaitFor(() => Get<object>("mv_CurModuleState").ToString() == "Ready" && Get<SingleDiapasonInfo>("m_CurDiapInfo") == Info.GetDiapasons(out _)[2], 30000);
    }

    internal T Get<T>(string field)
    {
      return (T)Ui(() => typeof(SPUCalibrateForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form));
    }

    internal object Ui(Func<object> f)
    {
      return Form.Invoke(f);
    }

    /// <summary>Calls a private handler or method of the form on its thread.</summary>
    internal object Call(string method, params object[] args)
    {
      return Ui(() => typeof(SPUCalibrateForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args));
    }

    internal void WaitFor(Func<bool> cond, int timeoutMs)
    {
      DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
      while (!cond())
      {
        Assert.True(DateTime.Now < end, "timed out waiting; status: " + Get<ToolStripStatusLabel>("toolStripStatusLabel1").Text
          + "; " + Get<object>("mv_CurModuleState") + "; " + Get<Label>("labelCurDiap").Text + "; device " + ((GALDELIX.DataIO.SlaveDevice_v3)Get<object>("m_Device_GFG_A_SPU3")).DeviceState
          + "; requests " + StandIn.Responder.RequestCount);
        Thread.Sleep(200);
      }
    }

    public void Dispose()
    {
      if (Form != null)
      {
        // As the host closing: FormClosing stops the scheduler and the remote control server
        // (ExitThread alone raises no FormClosing, and a scheduler left running would reopen its
        // port name once a later stand-in gets it).
        Call("SPUCalibrateForm_FormClosing", Form, new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
        Form.BeginInvoke(new Action(Application.ExitThread));
        m_UiThread.Join(20000);
      }
      StandIn.Dispose();
    }
  }

  [Collection("Forms")]
  public class SpuCalibrationTests : IClassFixture<CalibrationFormSession>
  {
    private readonly CalibrationFormSession s;

    public SpuCalibrationTests(CalibrationFormSession session)
    {
      s = session;
    }

    [Fact]
    public void CalibrationTakesPointFromCurrentValuesAndWritesItToDevice()
    {
      // Mode "По расходу": the reference flow is entered, 5 samples make a point.
      s.Ui(() =>
      {
        s.Get<RadioButton>("radioButton2").Checked = true;
        s.Get<TextBox>("textBox_EtalonFlow").Text = "35.5";
        s.Get<TextBox>("textBox_QuantityOfPoints").Text = "5";
        return null;
      });
      s.Call("buttonStartAccumulation_Click", null, EventArgs.Empty);
      var points = s.Get<DataGridView>("dataGridView2");
      s.WaitFor(() => (int)s.Ui(() => points.RowCount) == 1, 15000);
      float freq = s.StandIn.GetFloat(0x4_0006);
      Assert.Equal(355f, freq);
      Assert.Equal((double)freq, (double)s.Ui(() => points[0, 0].Tag));
      Assert.Equal(35.5 / freq, (double)s.Ui(() => points[1, 0].Tag), 9);

      // Four more points (as entered by hand), then "Запись в ИСП".
      foreach (double f in new[] { 50.0, 120.0, 200.0, 280.0 })
      {
        s.Call("AddNewCalibrationPointToTable", f, 0.1 + f / 10000);
      }
      s.Call("buttonWrite_Click", null, EventArgs.Empty);
      // The click disables the button and the last group written enables it again (the status
      // "Запись завершена" lasts only until the next read of the current values).
      s.WaitFor(() => (bool)s.Ui(() => s.Get<Button>("buttonWrite").Enabled), 15000);

      // Range 3 of the meter: F, A and B groups of 32 floats each, twice, from 0x732.
      Assert.Equal(5u, s.StandIn.GetUInt32(0x3_0078));
      double[] f5 = { 50, 120, 200, 280, 355 };
      for (int i = 0; i < 64; i++)
      {
        float fi = s.StandIn.GetFloat(0x3_0732u + 2u * (uint)i);
        float a = s.StandIn.GetFloat(0x3_0732u + 128u + 2u * (uint)i);
        float b = s.StandIn.GetFloat(0x3_0732u + 256u + 2u * (uint)i);
        // Beyond the points the table is padded with F + 10 Hz steps and 2 N of the last point.
        Assert.Equal(i < 5 ? (float)f5[i] : 355f + 10f * (i - 4), fi);
        Assert.Equal(i < 4 ? (float)(0.1 + f5[i] / 10000) : i == 4 ? (float)(35.5 / 355) : (float)(2 * 35.5 / 355), a, 6);
        Assert.Equal(a, b);
      }
      // The other ranges are untouched.
      Assert.Equal(0f, s.StandIn.GetFloat(0x3_0422));
    }

    [Fact]
    public void RemoteRequestOfCurrentValuesAnswersStandInValues()
    {
      // "Внешнее упр." enables remote control.
      s.Ui(() => s.Get<RadioButton>("radioButton3").Checked = true);
      byte[] req = new byte[20];
      BitConverter.GetBytes(20).CopyTo(req, 0);
      BitConverter.GetBytes(77L).CopyTo(req, 4);
      req[19] = 1;
      byte[] ans;
      using (var c = new TcpClient("127.0.0.1", 5001))
      {
        NetworkStream ns = c.GetStream();
        ns.Write(req, 0, req.Length);
        ans = ReadFrame(ns);
      }
      Assert.Equal(0, ans[18]);
      Assert.Equal(1, ans[19]);
      Assert.Equal(77L, BitConverter.ToInt64(ans, 4));
      int off = 20 + 8 + 8;
      Assert.Equal(3, ans[off]);
      Assert.Equal(3, ans[off + 1]);
      // Qw, T, Pabs, Pizb, F, PerPerc: floats, low word first.
      Assert.Equal(s.StandIn.GetFloat(0x4_000A), Badc(ans, off + 2));
      Assert.Equal(s.StandIn.GetFloat(0x4_0002), Badc(ans, off + 6));
      Assert.Equal(s.StandIn.GetFloat(0x4_0006), Badc(ans, off + 18));
      Assert.Equal("000123", System.Text.Encoding.Unicode.GetString(ans, off + 34, 12));

      // An unknown function is refused with a text.
      req[19] = 9;
      using (var c = new TcpClient("127.0.0.1", 5001))
      {
        NetworkStream ns = c.GetStream();
        ns.Write(req, 0, req.Length);
        ans = ReadFrame(ns);
      }
      Assert.Equal(1, ans[18]);
      Assert.Equal("Функция 9 не поддерживается", System.Text.Encoding.UTF8.GetString(ans, 20, ans.Length - 20));
    }

    private static float Badc(byte[] b, int off)
    {
      return BitConverter.ToSingle(new[] { b[off + 1], b[off], b[off + 3], b[off + 2] }, 0);
    }

    private static byte[] ReadFrame(NetworkStream ns)
    {
      byte[] head = new byte[20];
      for (int n = 0; n < 20;) n += ns.Read(head, n, 20 - n);
      byte[] frame = new byte[BitConverter.ToInt32(head, 0)];
      head.CopyTo(frame, 0);
      for (int n = 20; n < frame.Length;) n += ns.Read(frame, n, frame.Length - n);
      return frame;
    }
  }

  public class SpuComponentsTests
  {
    [Fact]
    public void CalibrationIsOpenToCalibrateFlagOrGroupSix()
    {
      ISPUVisualComponent c = new ISPUComponent_FormCalibrate();
      Assert.True(c.AccessEnabled(0x6A));        // Operator: flag 0x40
      Assert.True(c.AccessEnabled(0x06000025));  // group 6 without the flag
      Assert.False(c.AccessEnabled(0x07000025)); // another group without it
      Assert.False(c.AccessEnabled(0x22));       // Dispatcher
    }

    [Fact]
    public void CalibrationCoefficientOfZeroIsShown()
    {
      Assert.Equal(0.0.ToString(), SPUCalibrateForm.GetFloatFormattedValue(0.0, 8));
    }
  }
}
