/*
 * Builds the trends control for a TFG2 device on a shown form, ticks one trend variable, feeds one
 * scheduler pass by hand and checks the chart point and the text export. The tick must turn on
 * auto-update for both the container and the trends group before the pass is reported. The export
 * goes through the chart menu handler while a timer answers the modal save dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices;
using GALDELIX.Forms;
using Xunit;
using static Tests.FormsHelpers;

namespace Tests
{
  [Collection("Forms")]
  public class TrendsTests
  {
    [Fact]
    public void TickedVariableGetsPolledPointAndTextExportWritesIt()
    {
      var dev = new Device_TFG2_VRG();
      dev.LoadConnectionInfo(new SlaveDeviceConnectionInfo(), SoftwareApplicationEnum.Developer);
      using (var host = new Form())
      {
        var trends = new UserControl_Trends_New { Dock = DockStyle.Fill };
        host.Controls.Add(trends);
        host.Show();
        trends.LoadSlaveDeviceParams(dev);

        // The operator ticks the first trend variable and starts the trends.
        var grid = Field<DataGridView>(trends, "dataGridViewUseTrendsParams");
        grid[1, 0].Value = true;
        Call(trends, "dataGridViewUseTrendsParams_CellContentClick", grid, new DataGridViewCellEventArgs(1, 0));
        Field<RadioButton>(trends, "radioButton2").Checked = true;
        ASlaveVariable container = dev.auto_TrendsVariables.VariablesList[0];
        Assert.True(container.AutoUpdateOptions.AutoUpdateEnabled);
        Assert.True(dev.auto_TrendsVariables.UpdateEnabled);

        // The scheduler loaded a value into the container and reports the pass.
        byte[] raw = BitConverter.GetBytes(42.5f).Reverse().ToArray();
        container.LoadDataFromBuffer(raw, 0, raw.Length);
        DateTime when = DateTime.Now;
        // The group's end time and the event carry the same instant, and the point's X value must
        // equal it as an OLE date to 6 places.
        dev.auto_TrendsVariables.LastUpdatedEndTime = when;
        trends.LoadPeriodicTransactionResult(new AUTransactionCompletedEventArgs(dev, 0, 0, when, TransactionResult.Done));

        var chart = Field<Chart>(trends, "Chart1");
        DataPoint p = chart.Series.Single().Points.Single();
        Assert.Equal(42.5, p.YValues[0]);
        Assert.Equal(when.ToOADate(), p.XValue, 6);

        // Save as ANSI text through the chart's menu; the file dialog is answered at once.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        var dlg = Field<SaveFileDialog>(trends, "saveFileDialog_Chart");
        dlg.FileName = file;
        dlg.FilterIndex = 2;
        var menu = Field<ContextMenuStrip>(trends, "contextMenuStrip_Chart");
        // As a right click on the chart opens its menu (Mono keeps the source control in a field).
        typeof(ContextMenuStrip).GetField("source_control", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, chart);
        // The save handler shows a modal dialog, so this timer runs on the message loop every 200
        // ms. It finds a modal form other than the host, stops itself and clicks that form's
        // accept button, keeping the FileName and FilterIndex set above.
        var timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
          foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            if (f != host && f.Modal) { timer.Stop(); ((Button)f.AcceptButton).PerformClick(); }
        };
        timer.Start();
        Call(trends, "сохранитьВФайлToolStripMenuItem_Click", Field<ToolStripMenuItem>(trends, "сохранитьВФайлToolStripMenuItem"), EventArgs.Empty);
        timer.Dispose();
        string[] lines = File.ReadAllLines(file, System.Text.Encoding.Default);
        File.Delete(file);
        Assert.Equal(container.AutoUpdateOptions.ShortName, lines[0]);
        Assert.Equal(string.Format("{0}\t{1}", p.XValue, 42.5), lines[1]);
      }
    }
  }
}
