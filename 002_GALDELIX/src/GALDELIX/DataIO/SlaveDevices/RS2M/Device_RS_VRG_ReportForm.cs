using System.Windows.Forms;

namespace GALDELIX.DataIO.SlaveDevices.RS2M
{
    internal partial class Device_RS_VRG_ReportForm : Form
    {
        /// <summary>
        /// Report form for the flowmeter, opened from CreateAndGetReportsMakerForm.
        /// </summary>
        public Device_RS_VRG_ReportForm(Device_RS2M_VRG dev) : base()
        {
            // Builds the designer-defined controls of the form.
            InitializeComponent();
        }
    }
}
