using System.Windows.Forms;

namespace GALDELIX.DataIO.SlaveDevices.RS2M
{
    internal partial class Device_RS_VRG_ReportForm : GALDELIX.Forms.Devices.Form_Report_Universal
    {
        /// <summary>
        /// Report form for the flowmeter, opened from CreateAndGetReportsMakerForm: the archive
        /// report form common to the devices.
        /// </summary>
        public Device_RS_VRG_ReportForm(Device_RS2M_VRG dev) : base(dev)
        {
        }
    }
}
