/*
 * Places the BP20 UFG control and a device control on a shown form and loads five ray speeds with
 * arguments 1 and 4. Only the four values after the leading 0 make up the chart profile. Clicking
 * the chart opens the enlarged window, which after the next load must show the same profile.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices.UFG;
using Xunit;
using static Tests.FormsHelpers;

namespace Tests
{
  [Collection("Forms")]
  public class UfgControlsTests
  {
    /// <summary>The UFG control shows the flow speeds of the rays as the velocity profile, and so does its enlarged window.</summary>
    [Fact]
    public void UfgControlShowsVelocityProfileAndEnlargedWindow()
    {
      var dev = new Device_BP20_UFG_Ep();
      using (var host = new Form())
      {
        var ctl = new UserControl_BP20_UFG_Ep(dev, IOChannelState.Connected) { Dock = DockStyle.Fill };
        host.Controls.Add(ctl);
        host.Controls.Add(new UserControl_SevaDevice(dev, IOChannelState.Connected) { Dock = DockStyle.Bottom });
        host.Show();
        // DoEvents lets the shown form handle its pending messages before data is loaded.
        Application.DoEvents();

        float[] speeds = { 0f, 7.5f, 9.25f, 9.5f, 8f };
        ctl.LoadFlowsSpeeds(speeds, 1, 4);
        var profile = Field<Chart>(ctl, "chart1").Series[0].Points.Select(p => p.YValues[0]);
        Assert.Equal(new double[] { 7.5, 9.25, 9.5, 8 }, profile);

        typeof(UserControl_BP20_UFG_Ep).GetMethod("chart1_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ctl, new object[] { null, null });
        // The enlarged window gets its points from this second load. Because profile is a lazy
        // query, the comparison re-reads the small chart's current points.
        ctl.LoadFlowsSpeeds(speeds, 1, 4);
        var big = Field<FormBigEpure>(ctl, "m_FormBigEpure");
        var bigProfile = big.Controls.OfType<Chart>().Single().Series[0].Points.Select(p => p.YValues[0]);
        Assert.Equal(profile, bigProfile);
        big.Close();
      }
    }
  }
}
