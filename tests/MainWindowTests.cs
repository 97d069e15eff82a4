using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using DeviceStandIn;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices;
using GALDELIX.DataIO.SlaveDevices.LVG;
using GALDELIX.DataIO.SlaveDevices.UFG;
using GALDELIX.Forms;
using VK_ZALLAZO_Ver8;
using Xunit;
using static Tests.FormsHelpers;

namespace Tests
{
  /// <summary>The main window against the stand-in device: trends, instrument forms, archive reports, plot export.</summary>
  [Collection("Forms")]
  public class MainWindowTests
  {
    /// <summary>Handles the window's messages until the condition holds.</summary>
    static void PumpUntil(Func<bool> condition, string what)
    {
      // The limit is 15000 ms from here; the assertion below fails the test once that time has
      // passed.
      var sw = Stopwatch.StartNew();
      while (!condition())
      {
        Assert.True(sw.ElapsedMilliseconds < 15000, "timed out waiting for " + what);
        // Application.DoEvents runs the window's queued handlers on this thread, so state that the
        // UI sets can change while the loop waits.
        Application.DoEvents();
        Thread.Sleep(10);
      }
    }

    static SlaveDeviceConnectionInfo Connection(string deviceName, int port)
    {
      return new SlaveDeviceConnectionInfo { DeviceName = deviceName, ChannelType = IOChannelType.LAN, ConnectionStr = "127.0.0.1," + port + ",LAN", DeviceAddress = 1 };
    }

    /// <summary>The main window connected to the device as after the connection dialog.</summary>
    static FormMain Connect(SlaveDevice_v3 dev, SlaveDeviceConnectionInfo conn, SoftwareApplicationEnum app)
    {
      // With ConnectToLastDeviceAfterLoading off, the window opens no connection of its own; the
      // test connects it explicitly below.
      var settings = new JalvoZaSettings { ConnectToLastDeviceAfterLoading = false };
      var frm = new FormMain(null, "XG Viewer", settings, null, SlaveDevice_v3.S_GetSupportedSlaveDeviceTypes(AvailableDevicesFamiliesEnum.Group_ALL), null);
      frm.Show();
      // The connection is loaded into the device object before ConnectDevice is called; app is the
      // software application the tests vary, such as CommercialUser or Calibrate.
      dev.LoadConnectionInfo(conn, app);
      Call(frm, "ConnectDevice", dev, conn);
      return frm;
    }

    /// <summary>Clicks the menu item and runs the action on the modal form of type T it opens, then closes that form.</summary>
    static void ClickToModal<T>(ToolStripMenuItem item, Action<T> onOpen) where T : Form
    {
      Exception error = null;
      bool seen = false;
      var timer = new System.Windows.Forms.Timer { Interval = 100 };
      // The timer ticks on this thread from inside the modal loop that PerformClick enters. The
      // first tick that finds a modal form of type T stops the timer, runs onOpen and closes the
      // form.
      timer.Tick += (s, e) =>
      {
        T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Modal);
        if (f == null)
          return;
        timer.Stop();
        seen = true;
        // The exception is kept rather than thrown, so that the form still closes, PerformClick
        // returns and the error is rethrown afterwards.
        try { onOpen(f); } catch (Exception ex) { error = ex; }
        f.Close();
      };
      timer.Start();
      // This returns only after the modal form has closed. If the item opens no modal form, it
      // returns at once and seen stays false.
      item.PerformClick();
      timer.Dispose();
      Assert.True(seen, "the menu opened no " + typeof(T).Name);
      if (error != null)
        throw new Exception("in " + typeof(T).Name, error);
    }

    [Fact]
    public void TrendsSeriesGetsPolledValueThroughMainWindow()
    {
      using (var standIn = new StandInDevice("TFG2"))
      {
        // StartTcp(0) returns the port it actually bound, and the window connects to that port.
        int port = standIn.StartTcp(0);
        OnStaThread(() =>
        {
          var dev = new Device_TFG2_VRG();
          using (FormMain frm = Connect(dev, Connection(Device_TFG2_VRG.C_DeviceName, port), SoftwareApplicationEnum.CommercialUser))
          {
            var trends = Field<UserControl_Trends_New>(frm, "m_TrendsControl");
            // The trends tab is selected before waiting, and the wait then ends once the trends
            // grid lists the device.
            Field<TabControl>(frm, "tabControl1").SelectedTab = Field<TabPage>(frm, "tabPage_Trends");
            var grid = Field<DataGridView>(trends, "dataGridViewUseTrendsParams");
            PumpUntil(() => grid.Rows.Count != 0, "the device in the trends");

            // The operator ticks the first trend variable and starts the trends.
            ASlaveVariable trendVar = dev.auto_TrendsVariables.VariablesList[0];
            // The register is set before the variable is ticked, so the first polled point already
            // carries 77.25.
            standIn.SetFloat(trendVar.LinearBeginAddress, 77.25f);
            grid[1, 0].Value = true;
            // Setting the cell value does not raise the handler, so the handler is called directly
            // with the same cell, column 1 of row 0.
            Call(trends, "dataGridViewUseTrendsParams_CellContentClick", grid, new DataGridViewCellEventArgs(1, 0));
            Field<RadioButton>(trends, "radioButton2").Checked = true;

            Series series = Field<Chart>(trends, "Chart1").Series.Single();
            PumpUntil(() => series.Points.Count != 0, "a polled point");
            Assert.Equal(77.25, series.Points[0].YValues[0]);
            // X is the OLE Automation date of the group's last update end time, compared to six
            // decimal places of a day.
            Assert.Equal(dev.auto_TrendsVariables.LastUpdatedEndTime.ToOADate(), series.Points[0].XValue, 6);
            frm.Close();
          }
        });
      }
    }

    [Fact]
    public void InstrumentMenuListsDeviceFormsAndOpensThem()
    {
      using (var standIn = new StandInDevice("Ep"))
      {
        int port = standIn.StartTcp(0);
        OnStaThread(() =>
        {
          var dev = new Device_BP20_UFG_Ep();
          using (FormMain frm = Connect(dev, Connection(Device_BP20_UFG_Ep.C_DeviceName, port), SoftwareApplicationEnum.Calibrate))
          {
            var menu = Field<ToolStripMenuItem>(frm, "toolStripMenuItem_Instruments");
            PumpUntil(() => menu.Enabled, "the instrument forms menu");
            // Both the order of the items and their texts are checked, because the click below
            // takes index 3, the barometric pressure form.
            Assert.Equal(new[] { "Загрузка/сохранение настроек", "Сохранение настроек (текст)", "Выходные цепи UFG ВР-20", "Настройка бар. давления" },
              menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            // The barometric pressure form reads its settings from the device and knows the main window.
            standIn.SetFloat(dev.Var_Pbar.LinearBeginAddress, 0.1013f);
            ClickToModal<Device_BP20_EditForm_Pbar>((ToolStripMenuItem)menu.DropDownItems[3], f =>
            {
              // The form must hold this very window instance, not merely another FormMain.
              Assert.Same(frm, Field<FormMain>(f, "m_mainFormRef"));
              PumpUntil(() => Field<Label>(f, "label_LastAction").Text == "Настройки считаны", "the form's settings read");
              Assert.Equal(dev.Var_Pbar.GetFormattedValue(), Field<TextBox>(f, "textBox_Pbar_cur").Text);
              Assert.Equal(0.1013f, dev.Var_Pbar.GetAsFloat32);
            });
            frm.Close();
          }
        });
      }
    }

    [Fact]
    public void ArchiveReportsMenuOpensReportFormThatReadsRecords()
    {
      using (var standIn = new StandInDevice("UFG_VRG"))
      {
        int port = standIn.StartTcp(0);
        OnStaThread(() =>
        {
          var dev = new Device_UFG_VRG();
          using (FormMain frm = Connect(dev, Connection(Device_UFG_VRG.C_DeviceName, port), SoftwareApplicationEnum.CommercialUser))
          {
            var item = Field<ToolStripMenuItem>(frm, "toolStripMenuItem_Reports");
            PumpUntil(() => item.Enabled, "the reports menu item");
            DateTime from = new DateTime(2024, 5, 1, 10, 0, 0);
            ClickToModal<Form>(item, f =>
            {
              // Finds a control by name among all nested controls; Single fails if the name is
              // missing or appears twice.
              Func<string, Control> find = name => f.Controls.Find(name, true).Single();
              ((DateTimePicker)find("dateTimePickerFrom")).Value = from;
              ((NumericUpDown)find("numericCount")).Value = 1;
              ((Button)find("buttonRead")).PerformClick();
              PumpUntil(() => find("labelState").Text.StartsWith("Прочитано"), "the archive record");
              Assert.Equal("Прочитано записей: 1", find("labelState").Text);
              var grid = (DataGridView)find("dataGridView1");
              int dtCol = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Дата/время записи").Index;
              // For the one record read, the date cell must be the requested start time formatted
              // as "yyyy.MM.dd HH:mm:ss", here "2024.05.01 10:00:00".
              Assert.Equal(from.ToString("yyyy.MM.dd HH:mm:ss"), grid[dtCol, 0].Value);
            });
            frm.Close();
          }
        });
      }
    }

    /// <summary>The groups in the parameters tree, under the device's node.</summary>
    static string[] TreeGroups(FormMain frm)
    {
      TreeView tree = Field<TreeView>(Field<UserControl_DeviceParameters>(frm, "m_ParamsControl"), "treeView1");
      // The top-level nodes are devices and their children are groups, so this flattens the groups
      // of every device node. It is empty when no device is connected.
      return tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Select(n => n.Text).ToArray();
    }

    [Fact]
    public void AutomaticFirmwareVersionConnectsWithTheMapTheDeviceRuns()
    {
      // Unit 1 runs the older map, unit 2 the newer one, whose "Прочие параметры" the older lacks.
      using (var standIn = new StandInDevice(Profiles.Find("LVG", "ПО 2.15.0.0"), Profiles.Find("LVG", "2015-0513").WithUnitId(2)))
      {
        int port = standIn.StartTcp(0);
        OnStaThread(() =>
        {
          foreach (var unit in new[] { Tuple.Create(1, "ПО 2.15.0.0"), Tuple.Create(2, "2015-0513") })
          {
            var dev = new Device_BP20_LVG();
            SlaveDeviceConnectionInfo conn = Connection(Device_BP20_LVG.C_DeviceName, port);
            // Each pass gives the address of a different unit, so each window reaches a different
            // profile through the same port.
            conn.DeviceAddress = (ushort)unit.Item1;
            using (FormMain frm = Connect(dev, conn, SoftwareApplicationEnum.CommercialUser))
            {
              PumpUntil(() => TreeGroups(frm).Length != 0, "the parameters tree");
              Assert.Equal(unit.Item2, dev.UsedMapOfParamsVersion);
              // "Прочие параметры" must appear for unit 2 only, while the group checked next must
              // be there for both maps.
              Assert.Equal(unit.Item1 == 2, TreeGroups(frm).Contains("Прочие параметры"));
              Assert.Contains("Параметры ЧТ, ЧВ и ТВ", TreeGroups(frm));
              frm.Close();
            }
          }
        });
      }
    }

    [Fact]
    public void DeviceOfAnotherTypeAtTheAddressIsRefused()
    {
      using (var standIn = new StandInDevice("PS"))
      {
        int port = standIn.StartTcp(0);
        OnStaThread(() =>
        {
          using (FormMain frm = Connect(new Device_BP20_LVG(), Connection(Device_BP20_LVG.C_DeviceName, port), SoftwareApplicationEnum.CommercialUser))
          {
            string shown = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
              Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
              if (box == null)
                return;
              // The box's caption and every private string field of the box are joined, so the
              // message is found whichever field holds it.
              shown = box.Text + ": " + string.Join(" ", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
              box.Close();
            };
            timer.Start();
            PumpUntil(() => shown != null, "the message box");
            timer.Dispose();
            Assert.Contains("Устройство с адресом 1 не является устройством \"" + Device_BP20_LVG.C_DeviceName + "\"", shown);
            Assert.Empty(TreeGroups(frm));
            // After the refusal the parameters tree is empty and the window holds no device.
            Assert.Null(Field<SlaveDevice_v3>(frm, "m_Device"));
            frm.Close();
          }
        });
      }
    }

    [Fact]
    public void AutorunPlotExportsTrendsOfGroupAsAnsiText()
    {
      // A fresh GUID name keeps parallel or repeated runs from reading each other's file; the
      // finally block deletes it even when an assertion fails.
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
      using (var standIn = new StandInDevice("TFG2"))
      {
        int port = standIn.StartTcp(0);
        standIn.SetFloat(0x4_5000, 321.5f);
        var settings = new JalvoZaSettings();
        settings.LastUfgDeviceConnectionInfo2 = Connection(Device_TFG2_VRG.C_DeviceName, port);
        SortedList<string, Type> devs = SlaveDevice_v3.S_GetSupportedSlaveDeviceTypes(AvailableDevicesFamiliesEnum.Group_ALL);
        try
        {
          // 20480 = 0x5000, the current values group; plot (1), format 2 = the trends' ANSI text.
          OnStaThread(() => Application.Run(new FormMain(null, "XG Viewer", settings, Program.S_ParseAutoRunArgs(new[] { file, "20480", "1", "2" }, out _), devs, null)));
          // This runs only after Application.Run has returned, that is, after the autorun has
          // closed the window. Nine trend variables, each with a legend line, a point line and a
          // blank line, less the final blank, give 9 × 3 − 1 = 26 lines.
          string[] lines = File.ReadAllLines(file, Encoding.Default);
          // A legend line and one point per trend variable of the group, a blank line between them.
          Assert.Equal(9 * 3 - 1, lines.Length);
          Assert.Equal("Qст, м³/ч", lines[0]);
          // 321.5 is the value set at 0x4_5000, turned into text here by string concatenation in
          // the thread's current culture.
          Assert.EndsWith("\t" + 321.5, lines[1]);
          // The point's first column is parsed as an OLE date and must lie within a minute of now,
          // so the point comes from this run's poll.
          Assert.True(DateTime.Now - DateTime.FromOADate(double.Parse(lines[1].Split('\t')[0])) < TimeSpan.FromMinutes(1));
        }
        finally { File.Delete(file); }
      }
    }
  }
}
