/*
 * Shows per-ray diagnostics from an IUfgDiagnosticData source as a status grid, four bar charts
 * (sound-speed deviation in percent, flow speed, gain and signal-to-noise in dB) and three
 * flow-profile ratios, and can open a FormBigEpure window with the flow-speed profile. The owner
 * calls UpdateMyView with fresh data. It reads the available-ray mask, averages the speeds, fills
 * the grid and the charts, then hands the flow speeds to LoadProfileSimmertry for the ratio labels
 * and the open window. On a channel state change, UpdateIfIOChannelConnectedChanged_InvokeImpl
 * clears the display, and Disposing_InvokeImpl tears the control down. State kept between calls is
 * the gain display mode, the flow-axis limit and the window reference.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using GALDELIX.DataIO;
namespace GALDELIX.DataIO.SlaveDevices.UFG
{
	internal class UserControl_SevaDevice : UserControl
	{
		/// <summary>
		/// Takes the new channel state; UpdateIfIOChannelConnectedChanged_InvokeImpl has this
		/// signature.
		/// </summary>
		public delegate void UpdateIfIOChannelConnectedChanged_DLG(IOChannelState newState);

		/// <summary>
		/// Its parameterless void signature matches Disposing_InvokeImpl.
		/// </summary>
		public delegate void SlaveBeginDisposing_DLG();

		/// <summary>
		/// Set in the two-argument constructor by an as-cast, so it is null when the device does
		/// not implement IUfgDiagnosticData; UpdateMyView works on its own argument, not on this
		/// field.
		/// </summary>
		private IUfgDiagnosticData m_IUfgDiagnosticData;

		/// <summary>
		/// Bound to UpdateIfIOChannelConnectedChanged_InvokeImpl in the two-argument constructor;
		/// the parameterless constructor leaves it null.
		/// </summary>
		public UserControl_SevaDevice.UpdateIfIOChannelConnectedChanged_DLG m_UpdateIfIOChannelConnectedChanged_DLG;

		/// <summary>
		/// Gain table of 120 entries (indices 0 to 119), used directly as the dB value when
		/// vis_FirstGain_RG is NaN or not positive; an index past the end yields NaN.
		/// </summary>
		private static readonly float[] S_AgcValuesByIndex = new float[]
{
            110.4f,
            110f,
            109.5f,
            109.1f,
            108.6f,
            108.2f,
            107.7f,
            107.3f,
            106.9f,
            106.4f,
            106f,
            105.5f,
            105.1f,
            104.6f,
            104.2f,
            103.7f,
            103.3f,
            102.8f,
            102.4f,
            102f,
            101.5f,
            101.1f,
            100.6f,
            100.2f,
            99.7f,
            99.3f,
            98.8f,
            98.4f,
            97.9f,
            97.5f,
            97.1f,
            96.6f,
            96.2f,
            95.7f,
            95.3f,
            94.8f,
            94.4f,
            93.9f,
            93.5f,
            93f,
            92.6f,
            92.1f,
            91.7f,
            91.3f,
            90.4f,
            90.4f,
            89.9f,
            89.5f,
            89f,
            88.1f,
            88.1f,
            87.7f,
            87.3f,
            86.8f,
            85.9f,
            85.9f,
            85.5f,
            85f,
            84.6f,
            83.7f,
            83.7f,
            83.2f,
            82.8f,
            82.3f,
            81.5f,
            81.5f,
            81f,
            80.6f,
            80.1f,
            79.2f,
            79.2f,
            78.8f,
            78.3f,
            77.9f,
            77f,
            77f,
            76.6f,
            76.1f,
            75.7f,
            75.2f,
            74.8f,
            74.3f,
            73.9f,
            73.4f,
            73f,
            72.6f,
            72.1f,
            71.6f,
            71.2f,
            70.8f,
            70.3f,
            69.9f,
            69.4f,
            69f,
            68.5f,
            68.1f,
            67.6f,
            67.2f,
            66.7f,
            66.3f,
            65.8f,
            65.4f,
            65f,
            64.5f,
            64.1f,
            63.7f,
            63.2f,
            62.7f,
            62.3f,
            61.8f,
            61.4f,
            61f,
            60.5f,
            60.1f,
            59.6f,
            59.2f,
            58.8f,
            58.3f,
            57.9f,
            57.4f
};

		/// <summary>
		/// Second gain table of 120 entries, used when vis_FirstGain_RG is positive; UpdateMyView
		/// adds a term computed from that gain to the looked-up entry.
		/// </summary>
		private static readonly float[] S_AgcValuesByIndex_2 = new float[]
{
            23.7f,
            22.515f,
            21.389f,
            20.32f,
            19.304f,
            18.339f,
            17.422f,
            16.551f,
            15.723f,
            14.937f,
            14.19f,
            13.481f,
            12.807f,
            12.166f,
            11.558f,
            10.98f,
            10.431f,
            9.909f,
            9.414f,
            8.943f,
            8.496f,
            8.071f,
            7.668f,
            7.284f,
            6.92f,
            6.574f,
            6.245f,
            5.933f,
            5.636f,
            5.355f,
            5.087f,
            4.833f,
            4.591f,
            4.361f,
            4.143f,
            3.936f,
            3.739f,
            3.552f,
            3.375f,
            3.206f,
            3.046f,
            2.893f,
            2.749f,
            2.611f,
            2.357f,
            2.357f,
            2.239f,
            2.127f,
            2.021f,
            1.824f,
            1.824f,
            1.732f,
            1.646f,
            1.564f,
            1.411f,
            1.411f,
            1.341f,
            1.273f,
            1.21f,
            1.092f,
            1.092f,
            1.037f,
            0.985f,
            0.936f,
            0.845f,
            0.845f,
            0.803f,
            0.762f,
            0.724f,
            0.654f,
            0.654f,
            0.621f,
            0.59f,
            0.56f,
            0.506f,
            0.506f,
            0.481f,
            0.457f,
            0.434f,
            0.412f,
            0.391f,
            0.372f,
            0.353f,
            0.336f,
            0.319f,
            0.303f,
            0.288f,
            0.273f,
            0.26f,
            0.247f,
            0.234f,
            0.223f,
            0.212f,
            0.201f,
            0.191f,
            0.181f,
            0.172f,
            0.164f,
            0.155f,
            0.148f,
            0.14f,
            0.133f,
            0.127f,
            0.12f,
            0.114f,
            0.109f,
            0.103f,
            0.098f,
            0.093f,
            0.088f,
            0.084f,
            0.08f,
            0.076f,
            0.072f,
            0.068f,
            0.065f,
            0.062f,
            0.059f,
            0.056f,
            0.053f
};

		/// <summary>
		/// Last channel state seen; starts as Undefined so that the first real state counts as a
		/// change.
		/// </summary>
		private IOChannelState m_newState = IOChannelState.Undefined;

		/// <summary>
		/// True plots the gain chart in dB from the tables; false plots the raw index. Flipped by a
		/// double-click on the gain chart.
		/// </summary>
		private bool m_ShowAgcInDb = true;

		/// <summary>
		/// Scratch buffer for the flow speeds of available rays, packed without gaps; allocated
		/// once, sized from C_MaxRaysQuantity on the first LoadProfileSimmertry call.
		/// </summary>
		private float[] m_ProfileSimmetryV;

		/// <summary>
		/// Symmetric limit of the flow-speed Y axis; a value of zero or below lets the chart scale
		/// itself.
		/// </summary>
		private double m_MaxFlowSpeed = 10.0;

		/// <summary>
		/// The single profile window opened from the button; null when none is open, and reset when
		/// found disposed.
		/// </summary>
		private FormBigEpure m_FormBigEpure;

		/// <summary>
		/// Cleared by Disposing_InvokeImpl and DestroyHandle when the control goes away.
		/// </summary>
		private volatile bool mv_UpdateEnabled = true;

		private System.ComponentModel.IContainer components;

		private ContextMenuStrip contextMenuStrip1;

		private ToolStripMenuItem toolStripMenuItem_VFlow;

		private ToolStripTextBox toolStripTextBox1;

		private GroupBox groupBox2;

		private Label label_TF;

		private Label label_SF;

		private Label label_PF;

		private Label label4;

		private Label label3;

		private Label label2;

		private SplitContainer splitContainer1;

		private GroupBox groupBox1;

		private DataGridView dataGridViewRaysProps;

		private Button buttonShowEpure;

		private Chart chart_SoundSpeeds;

		private Chart chart_FlowSpeeds;

		private Chart chart_SNR;

		private Chart chart_AGC;

		private TableLayoutPanel tableLayoutPanel1;

		private DataGridViewTextBoxColumn Column_RayStateForward;

		private DataGridViewTextBoxColumn ColumnVsos;

		private DataGridViewTextBoxColumn Column_SNR;

		private DataGridViewTextBoxColumn Column_AGC;

		public UserControl_SevaDevice()
		{
			this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that the designer controls exist before the
        /// fields are set; the newState argument is not stored here.
        /// </summary>
        public UserControl_SevaDevice(SlaveDevice_v3 slaveDevRef, IOChannelState newState) : this()
        {
            this.m_UpdateIfIOChannelConnectedChanged_DLG = new UserControl_SevaDevice.UpdateIfIOChannelConnectedChanged_DLG(this.UpdateIfIOChannelConnectedChanged_InvokeImpl);
            this.m_IUfgDiagnosticData = (slaveDevRef as IUfgDiagnosticData);
        }

        /// <summary>
        /// Load handler; skipped in the designer so that no settings or device data are touched at
        /// design time.
        /// </summary>
        private void UserControl_DeviceParameters_Load(object sender, EventArgs e)
		{
			if (base.DesignMode)
			{
				return;
			}
			this.UpdateIfIOChannelConnectedChanged_InvokeImpl(this.m_newState);
			// Reads the saved axis limit and writes it to the menu text box with one decimal.
			this.m_MaxFlowSpeed = GALDELIX.Forms.Properties.Settings.Default.MaxVisualFlowSpeed;
			this.toolStripTextBox1.Text = this.m_MaxFlowSpeed.ToString("N1");
			// Called directly so the saved limit is applied to the flow axis even when setting the
			// text raised no change.
			this.toolStripTextBox1_TextChanged(this.toolStripTextBox1, EventArgs.Empty);
		}

		/// <summary>
		/// Tears the control down: it closes the profile window, detaches from the parent and
		/// disposes itself.
		/// </summary>
		public void Disposing_InvokeImpl()
		{
			this.mv_UpdateEnabled = false;
			// The field is cleared before Dispose, so LoadProfileSimmertry and chart1_Click stop
			// using the window right away.
			if (this.m_FormBigEpure != null && !this.m_FormBigEpure.IsDisposed && !this.m_FormBigEpure.Disposing && !this.m_FormBigEpure.IsDisposed)
			{
				Form formBigEpure = this.m_FormBigEpure;
				this.m_FormBigEpure = null;
				formBigEpure.Dispose();
			}
			if (base.Parent != null)
			{
				// Removing from the parent's Controls first keeps the parent from holding a
				// disposed child.
				base.Parent.Controls.Remove(this);
			}
			base.Dispose();
		}

		/// <summary>
		/// Resets the display only when the state really changes. Repeated calls with the same
		/// state keep the current rows and points.
		/// </summary>
		public void UpdateIfIOChannelConnectedChanged_InvokeImpl(IOChannelState newState)
		{
			if (this.m_newState != newState)
			{
				this.chart_SoundSpeeds.Series[0].Points.Clear();
				this.chart_FlowSpeeds.Series[0].Points.Clear();
				this.dataGridViewRaysProps.Rows.Clear();
				this.chart_SNR.Series[0].Points.Clear();
				this.chart_AGC.Series[0].Points.Clear();
				// The profile button is offered only while the channel is Connected.
				this.buttonShowEpure.Visible = (newState == IOChannelState.Connected);
			}
			this.m_newState = newState;
		}

		/// <summary>
		/// Returns the first table's entry, or NaN for an index at or beyond its 120 entries.
		/// </summary>
		private static float S_GetAgcValueByIndex(int index)
		{
			if (index >= UserControl_SevaDevice.S_AgcValuesByIndex.Length)
			{
				return float.NaN;
			}
			return UserControl_SevaDevice.S_AgcValuesByIndex[index];
		}

		/// <summary>
		/// Refreshes the grid and charts from one data snapshot. Arrays on mySlaveRef are indexed
		/// by absolute ray number, while grid rows and chart points use a packed index k, mapped to
		/// ray k + num2 where num2 is the first available ray.
		/// </summary>
		public void UpdateMyView(IUfgDiagnosticData mySlaveRef)
		{
			int num = 0;
			int num2 = -1;
			int num3 = -1;
			float num4 = 0f;
			float num5 = 0f;
			// Each set bit marks an available ray. For example, mask 0x3C with eight rays gives
			// count 4, first ray 2 and end 6, and the row headers read 3 to 6.
			int availableRaysMask = mySlaveRef.AvailableRaysMask;
			for (int i = 0; i < mySlaveRef.C_MaxRaysQuantity; i++)
			{
				int num6 = 1 << i;
				if ((availableRaysMask & num6) != 0)
				{
					num4 += mySlaveRef.vis_raySpeeds[i];
					num5 += mySlaveRef.vis_flowSpeeds[i];
					num++;
					if (num2 < 0)
					{
						num2 = i;
					}
					num3 = i + 1;
				}
			}
			// The averages divide by the count of available rays, so the zero-ray case goes to the
			// else branch that clears everything.
			if (num > 0 && num2 >= 0 && num3 > num2)
			{
				num4 /= (float)num;
				num5 /= (float)num;
				// Rows are rebuilt only when the ray count changes; otherwise the existing rows
				// are reused and only their cells are rewritten.
				if (this.dataGridViewRaysProps.Rows.Count != num)
				{
					this.dataGridViewRaysProps.Rows.Clear();
					this.dataGridViewRaysProps.RowCount = num;
					for (int j = 0; j < num; j++)
					{
						if ((mySlaveRef.AvailableRaysMask & 1 << j + num2) != 0)
						{
							this.dataGridViewRaysProps.Rows[j].HeaderCell.Value = (j + 1 + num2).ToString();
							this.dataGridViewRaysProps.Rows[j].Visible = true;
						}
						else
						{
							this.dataGridViewRaysProps.Rows[j].Visible = false;
						}
					}
				}
				for (int k = 0; k < num; k++)
				{
					if ((mySlaveRef.AvailableRaysMask & 1 << k + num2) != 0)
					{
						// SNR is turned into dB as 20·log10(raw) only when the raw value is at
						// least 1. For example, raw 10 gives 20 dB and raw 4 gives about 12.04 dB.
						double num7 = (double)mySlaveRef.vis_snrValues[num2 + k];
						if (!double.IsNaN(num7) && num7 >= 1.0)
						{
							num7 = 20.0 * Math.Log10(num7);
						}
						int num8 = (int)mySlaveRef.vis_rayAgcIndexes[num2 + k];
						this.dataGridViewRaysProps[1, k].ToolTipText = string.Format("{0:N2} м/с", mySlaveRef.vis_raySpeeds[k + num2]);
						this.dataGridViewRaysProps[1, k].Value = mySlaveRef.vis_raySpeeds[num2 + k];
						this.dataGridViewRaysProps[1, k].Style.BackColor = Color.LimeGreen;
						bool flag = false;
						bool flag2 = false;
						bool flag3 = false;
						bool flag4 = false;
						// A ray counts as noisy when its rounded SNR is under 14, the same level
						// as the red strip on the SNR chart. A raw value below 1 is not converted
						// and is compared as it is, so it also falls under 14. A noisy ray gets
						// grey, empty speed and gain cells.
						flag3 = (!double.IsNaN(num7) && Math.Round(num7, 1) < 14.0);
						if (flag3)
						{
							this.dataGridViewRaysProps[2, k].Value = "Ненорма";
							this.dataGridViewRaysProps[2, k].ToolTipText = "Помехи в канале измерения";
							this.dataGridViewRaysProps[2, k].Style.BackColor = Color.Magenta;
							this.dataGridViewRaysProps[3, k].Value = null;
							this.dataGridViewRaysProps[3, k].ToolTipText = "Недоступно";
							this.dataGridViewRaysProps[3, k].Style.BackColor = Color.Gray;
							this.dataGridViewRaysProps[1, k].Value = null;
							this.dataGridViewRaysProps[1, k].ToolTipText = "Недоступно";
							this.dataGridViewRaysProps[1, k].Style.BackColor = Color.Gray;
						}
						else
						{
							this.dataGridViewRaysProps[2, k].Value = "Норма";
							this.dataGridViewRaysProps[2, k].ToolTipText = null;
							this.dataGridViewRaysProps[2, k].Style.BackColor = Color.LimeGreen;
							// The relative deviation from the average sound speed is judged only
							// when the average is positive and both criteria are numbers;
							// otherwise both flags stay false.
							if (num4 > 0f && !float.IsNaN(mySlaveRef.vis_Criteria_2) && !float.IsNaN(mySlaveRef.vis_Criteria_1))
							{
								// Example: average 400 and ray 404 give 0.01. With criteria 0.005
								// and 0.015 that is a warning (yellow); above 0.015 it is a fault
								// (magenta); exactly 0.015 sets neither flag.
								float num9 = Math.Abs(mySlaveRef.vis_raySpeeds[num2 + k] - num4) / num4;
								flag = (mySlaveRef.vis_Criteria_1 <= num9 && num9 < mySlaveRef.vis_Criteria_2);
								flag2 = (num9 > mySlaveRef.vis_Criteria_2);
							}
							// When the self-diagnostics mask bit is set, the cell tooltip text is
							// copied to the row ErrorText; otherwise the row error and header
							// tooltip are cleared.
							if ((mySlaveRef.vis_SOSErrorRaysMask & 1 << k) != 0)
							{
								this.dataGridViewRaysProps[1, k].Value = "НЕНОРМА";
								this.dataGridViewRaysProps[1, k].Style.BackColor = Color.Magenta;
								this.dataGridViewRaysProps[1, k].ToolTipText = string.Format("Луч отключен системой самодиагностики. Vзв={0:N2} м/с", mySlaveRef.vis_raySpeeds[k + num2]);
								this.dataGridViewRaysProps.Rows[k].ErrorText = this.dataGridViewRaysProps[1, k].ToolTipText;
							}
							else
							{
								this.dataGridViewRaysProps[1, k].ToolTipText = null;
								this.dataGridViewRaysProps.Rows[k].ErrorText = null;
                                this.dataGridViewRaysProps.Rows[k].HeaderCell.ToolTipText = null;
							}
							if (flag || flag2)
							{
								this.dataGridViewRaysProps[1, k].Value = (flag2 ? "Ненорма" : "Внимание");
								this.dataGridViewRaysProps[1, k].ToolTipText = string.Format("Помехи на траектории луча. Vзв = {0:N2} м/с", mySlaveRef.vis_raySpeeds[num2 + k]);
								this.dataGridViewRaysProps[1, k].Style.BackColor = (flag2 ? Color.Magenta : Color.Yellow);
							}
							else
							{
								this.dataGridViewRaysProps[1, k].Value = "Норма";
								this.dataGridViewRaysProps[1, k].ToolTipText = string.Format("Канал измерения исправен. Vзв = {0:N2} м/с", mySlaveRef.vis_raySpeeds[num2 + k]);
								this.dataGridViewRaysProps[1, k].Style.BackColor = Color.LimeGreen;
							}
							// Index 0 or 119, the two ends of the 120-entry gain tables, marks the
							// gain cell with a warning.
							flag4 = (num8 == 0 || num8 == 119);
							if (flag4)
							{
								this.dataGridViewRaysProps[3, k].Value = "Внимание";
								this.dataGridViewRaysProps[3, k].ToolTipText = "Помехи в канале измерения";
								this.dataGridViewRaysProps[3, k].Style.BackColor = Color.Yellow;
							}
							else
							{
								this.dataGridViewRaysProps[3, k].Value = "Норма";
								this.dataGridViewRaysProps[3, k].ToolTipText = null;
								this.dataGridViewRaysProps[3, k].Style.BackColor = Color.LimeGreen;
							}
						}
					}
					else
					{
						this.dataGridViewRaysProps.Rows[k].Visible = false;
					}
				}
				// Paired with ResumeUpdates at the end of the method, so the charts redraw once
				// after all points are written.
				this.chart_SoundSpeeds.Series.SuspendUpdates();
				this.chart_FlowSpeeds.Series.SuspendUpdates();
				this.chart_AGC.Series.SuspendUpdates();
				this.chart_SNR.Series.SuspendUpdates();
				// The Y-axis titles carry the averages with two decimals.
				this.chart_SoundSpeeds.ChartAreas[0].AxisY.Title = "Vзв,ср=" + num4.ToString("N2") + " м/с";
				this.chart_FlowSpeeds.ChartAreas[0].AxisY.Title = "Vпот,ср=" + num5.ToString("N2") + " м/с";
				if (!float.IsNaN(mySlaveRef.vis_Criteria_2) && !float.IsNaN(mySlaveRef.vis_Criteria_1))
				{
					// Axis limits follow ±100·Criteria_2 percent and the orange strips sit at
					// ±100·Criteria_1. For example, 0.015 and 0.005 give ±1.5 and ±0.5. They are
					// rewritten only when the value differs and is positive.
					if (this.chart_SoundSpeeds.ChartAreas[0].AxisY.Maximum != (double)(100f * mySlaveRef.vis_Criteria_2) && (double)mySlaveRef.vis_Criteria_2 > 0.0)
					{
						this.chart_SoundSpeeds.ChartAreas[0].AxisY.Maximum = (double)(100f * mySlaveRef.vis_Criteria_2);
						this.chart_SoundSpeeds.ChartAreas[0].AxisY.Minimum = (double)(-100f * mySlaveRef.vis_Criteria_2);
					}
					if (this.chart_SoundSpeeds.ChartAreas[0].AxisY.StripLines[0].IntervalOffset != (double)(100f * mySlaveRef.vis_Criteria_1) && (double)mySlaveRef.vis_Criteria_1 > 0.0)
					{
						this.chart_SoundSpeeds.ChartAreas[0].AxisY.StripLines[0].IntervalOffset = (double)(100f * mySlaveRef.vis_Criteria_1);
						this.chart_SoundSpeeds.ChartAreas[0].AxisY.StripLines[1].IntervalOffset = (double)(-100f * mySlaveRef.vis_Criteria_1);
					}
				}
				// All four charts are rebuilt together when the ray count changes: the points sit
				// at X 0 to count-1 and start out empty until filled below.
				if (num != this.chart_SoundSpeeds.Series[0].Points.Count)
				{
					this.chart_SoundSpeeds.Series[0].Points.Clear();
					this.chart_FlowSpeeds.Series[0].Points.Clear();
					this.chart_AGC.Series[0].Points.Clear();
					this.chart_SNR.Series[0].Points.Clear();
					for (int l = 0; l < num; l++)
					{
						int num10 = this.chart_SoundSpeeds.Series[0].Points.AddXY((double)l, 0.0);
						this.chart_SoundSpeeds.Series[0].Points[num10].IsEmpty = true;
						num10 = this.chart_FlowSpeeds.Series[0].Points.AddXY((double)l, 0.0);
						this.chart_FlowSpeeds.Series[0].Points[num10].IsEmpty = true;
						num10 = this.chart_AGC.Series[0].Points.AddXY((double)l, 0.0);
						this.chart_AGC.Series[0].Points[num10].IsEmpty = true;
						num10 = this.chart_SNR.Series[0].Points.AddXY((double)l, 0.0);
						this.chart_SNR.Series[0].Points[num10].IsEmpty = true;
					}
				}
				for (int m = 0; m < num; m++)
				{
					if ((mySlaveRef.AvailableRaysMask & 1 << m + num2) != 0)
					{
						// The raw index 65535 is treated as no value, so the chart shows nothing
						// when plotting by index.
						float num11 = (mySlaveRef.vis_rayAgcIndexes[num2 + m] != 65535) ? ((float)((int)mySlaveRef.vis_rayAgcIndexes[num2 + m])) : float.NaN;
						float num12 = float.NaN;
						// With no usable first gain, the first table is read directly. Otherwise
						// the second table is read and a gain term is added.
						if (float.IsNaN(mySlaveRef.vis_FirstGain_RG) || mySlaveRef.vis_FirstGain_RG <= 0f)
						{
							num12 = ((mySlaveRef.vis_rayAgcIndexes[num2 + m] < (uint)UserControl_SevaDevice.S_AgcValuesByIndex.Length) ? UserControl_SevaDevice.S_AgcValuesByIndex[(int)mySlaveRef.vis_rayAgcIndexes[num2 + m]] : float.NaN);
						}
						else
						{
							num12 = ((mySlaveRef.vis_rayAgcIndexes[num2 + m] < (uint)UserControl_SevaDevice.S_AgcValuesByIndex_2.Length) ? UserControl_SevaDevice.S_AgcValuesByIndex_2[(int)mySlaveRef.vis_rayAgcIndexes[num2 + m]] : float.NaN);
							if (!float.IsNaN(num12))
							{
								// Example: vis_FirstGain_RG 50000 gives 100·(1+1) = 200, and
								// 20·log10(200) is about 46.02 dB, added to the table entry.
								num12 += (float)(20.0 * Math.Log10((double)(100f * (1f + 50000f / mySlaveRef.vis_FirstGain_RG))));
							}
						}
						double num13 = double.NaN;
						if (!double.IsNaN((double)mySlaveRef.vis_snrValues[num2 + m]) && mySlaveRef.vis_snrValues[num2 + m] >= 1f)
						{
							num13 = 20.0 * Math.Log10((double)mySlaveRef.vis_snrValues[num2 + m]);
						}
						// A ray rejected by self-diagnostics blanks its point on all four charts.
						// The flow chart's point stands in as the check for whether they are
						// already blank.
						if ((mySlaveRef.vis_SOSErrorRaysMask & 1 << m) != 0)
						{
							if (!this.chart_FlowSpeeds.Series[0].Points[m].IsEmpty)
							{
								this.chart_SoundSpeeds.Series[0].Points[m].IsEmpty = true;
								this.chart_FlowSpeeds.Series[0].Points[m].IsEmpty = true;
								this.chart_AGC.Series[0].Points[m].IsEmpty = true;
								this.chart_SNR.Series[0].Points[m].IsEmpty = true;
							}
						}
						else
						{
							// Brings the flow, gain and SNR points back once the ray is no longer
							// rejected.
							if (this.chart_FlowSpeeds.Series[0].Points[m].IsEmpty)
							{
								this.chart_FlowSpeeds.Series[0].Points[m].IsEmpty = false;
								this.chart_AGC.Series[0].Points[m].IsEmpty = false;
								this.chart_SNR.Series[0].Points[m].IsEmpty = false;
							}
							// A zero average would divide by zero, so the sound-speed bar is
							// hidden instead.
							if ((double)num4 == 0.0)
							{
								if (!this.chart_SoundSpeeds.Series[0].Points[m].IsEmpty)
								{
									this.chart_SoundSpeeds.Series[0].Points[m].IsEmpty = true;
								}
							}
							else
							{
								if (this.chart_SoundSpeeds.Series[0].Points[m].IsEmpty)
								{
									this.chart_SoundSpeeds.Series[0].Points[m].IsEmpty = false;
								}
								// Deviation in percent from the average; for example, 404 against
								// 400 gives 1.0.
								this.chart_SoundSpeeds.Series[0].Points[m].YValues[0] = (mySlaveRef.vis_raySpeeds[num2 + m] - num4) * 100f / num4;
							}
							this.chart_FlowSpeeds.Series[0].Points[m].YValues[0] = mySlaveRef.vis_flowSpeeds[num2 + m];
							// NaN from the tables, or the 65535 index, leaves the gain bar empty
							// in the chosen mode.
							if (this.m_ShowAgcInDb)
							{
								if (float.IsNaN(num12))
								{
									this.chart_AGC.Series[0].Points[m].IsEmpty = true;
								}
								else
								{
									this.chart_AGC.Series[0].Points[m].YValues[0] = (double)num12;
									this.chart_AGC.Series[0].Points[m].IsEmpty = false;
								}
							}
							else
							{
								if (float.IsNaN(num11))
								{
									this.chart_AGC.Series[0].Points[m].IsEmpty = true;
								}
								else
								{
									this.chart_AGC.Series[0].Points[m].YValues[0] = (double)num11;
									this.chart_AGC.Series[0].Points[m].IsEmpty = false;
								}
							}
							if (double.IsNaN(num13))
							{
								if (!this.chart_SNR.Series[0].Points[m].IsEmpty)
								{
									this.chart_SNR.Series[0].Points[m].IsEmpty = true;
								}
							}
							else
							{
								// Rounded to one decimal, in line with the N1 label format of the
								// SNR series.
								this.chart_SNR.Series[0].Points[m].YValues[0] = Math.Round(num13, 1);
								if (this.chart_SNR.Series[0].Points[m].IsEmpty)
								{
									this.chart_SNR.Series[0].Points[m].IsEmpty = false;
								}
							}
						}
					}
				}
			}
			else
			{
				// No available rays: the grid and all charts are emptied.
				this.dataGridViewRaysProps.Rows.Clear();
				this.chart_SoundSpeeds.Series[0].Points.Clear();
				this.chart_FlowSpeeds.Series[0].Points.Clear();
				this.chart_AGC.Series[0].Points.Clear();
				this.chart_SNR.Series[0].Points.Clear();
			}
			// Runs in both branches, so the ratio labels and the profile window follow every
			// snapshot, including the empty one.
			this.LoadProfileSimmertry(mySlaveRef, (int)mySlaveRef.AvailableRaysMask, (int)mySlaveRef.vis_SOSErrorRaysMask);
			this.dataGridViewRaysProps.ClearSelection();
			this.chart_SoundSpeeds.ResumeLayout();
			this.chart_SoundSpeeds.Series.ResumeUpdates();
			this.chart_FlowSpeeds.Series.ResumeUpdates();
			this.chart_AGC.Series.ResumeUpdates();
			this.chart_SNR.Series.ResumeUpdates();
			// Invalidate queues repaints, and base.Update paints pending regions before the method
			// returns.
			this.chart_SoundSpeeds.Invalidate();
			this.chart_FlowSpeeds.Invalidate();
			this.chart_AGC.Invalidate();
			this.chart_SNR.Invalidate();
			base.Update();
		}

		/// <summary>
		/// Packs the flow speeds of available rays into m_ProfileSimmetryV, forwards the profile to
		/// an open window and shows three ratios. The ratios are computed only when no ray is
		/// flagged in failRaysBySpeed_mask and the packed count is exactly 4, 6 or 8; in every
		/// other case the labels are reset.
		/// </summary>
		private void LoadProfileSimmertry(IUfgDiagnosticData mySlaveRef, int availableRaysMask, int failRaysBySpeed_mask)
		{
			if (this.m_ProfileSimmetryV == null)
			{
				this.m_ProfileSimmetryV = new float[mySlaveRef.C_MaxRaysQuantity];
			}
			float num = float.NaN;
			float num2 = float.NaN;
			float num3 = float.NaN;
			int num4 = 0;
			int num5 = -1;
			int num6 = -1;
			for (int i = 0; i < mySlaveRef.C_MaxRaysQuantity; i++)
			{
				if ((availableRaysMask & 1 << i) != 0)
				{
					if (num5 < 0)
					{
						num5 = i;
					}
					this.m_ProfileSimmetryV[num4++] = mySlaveRef.vis_flowSpeeds[i];
					num6 = i;
				}
			}
			// The window gets the full flow array with the first available ray and the span up to
			// the last one, gaps included. It is updated only when at least two rays are
			// available.
			if (this.m_FormBigEpure != null && num6 > num5 && !this.m_FormBigEpure.IsDisposed && !this.m_FormBigEpure.Disposing && !this.m_FormBigEpure.IsDisposed)
			{
				this.m_FormBigEpure.UpdateEpure(mySlaveRef.vis_flowSpeeds, num5, num6 - num5 + 1);
			}
			if (failRaysBySpeed_mask == 0)
			{
				// Four rays v0..v3: the first ratio is (v1+v2)/(v0+v3), the second is
				// (v0+v1)/(v2+v3) and the third is (v0+v2)/(v1+v3). For example, [1,2,2,1] gives
				// 2, 1 and 1. A zero denominator leaves that ratio NaN.
				if (num4 == 4)
				{
					if (this.m_ProfileSimmetryV[0] + this.m_ProfileSimmetryV[3] != 0f)
					{
						num = (this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[2]) / (this.m_ProfileSimmetryV[0] + this.m_ProfileSimmetryV[3]);
					}
					if (this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[3] != 0f)
					{
						num2 = (this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[0]) / (this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[3]);
					}
					if (this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[3] != 0f)
					{
						num3 = (this.m_ProfileSimmetryV[0] + this.m_ProfileSimmetryV[2]) / (this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[3]);
					}
				}
				// Six rays: the first ratio is 2(v2+v3)/(v0+v1+v4+v5), the second is
				// (v0+v1+v2)/(v3+v4+v5) and the third is (v0+v3)/(v2+v5).
				if (num4 == 6)
				{
					float num7 = this.m_ProfileSimmetryV[0] + this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[4] + this.m_ProfileSimmetryV[5];
					float num8 = this.m_ProfileSimmetryV[3] + this.m_ProfileSimmetryV[4] + this.m_ProfileSimmetryV[5];
					float num9 = this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[5];
					if (num7 != 0f)
					{
						num = 2f * (this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[3]) / num7;
					}
					if (num8 != 0f)
					{
						num2 = (this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[0]) / num8;
					}
					if (num9 != 0f)
					{
						num3 = (this.m_ProfileSimmetryV[0] + this.m_ProfileSimmetryV[3]) / num9;
					}
				}
				// Eight rays: the first ratio is 2(v2..v5)/(v0+v1+v6+v7), the second is
				// (v0..v3)/(v4..v7) and the third is (v0+v1+v4+v5)/(v2+v3+v6+v7).
				if (num4 == 8)
				{
					float num10 = this.m_ProfileSimmetryV[0] + this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[6] + this.m_ProfileSimmetryV[7];
					float num11 = this.m_ProfileSimmetryV[4] + this.m_ProfileSimmetryV[5] + this.m_ProfileSimmetryV[6] + this.m_ProfileSimmetryV[7];
					float num12 = this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[3] + this.m_ProfileSimmetryV[6] + this.m_ProfileSimmetryV[7];
					if (num10 != 0f)
					{
						num = 2f * (this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[3] + this.m_ProfileSimmetryV[4] + this.m_ProfileSimmetryV[5]) / num10;
					}
					if (num11 != 0f)
					{
						num2 = (this.m_ProfileSimmetryV[3] + this.m_ProfileSimmetryV[2] + this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[0]) / num11;
					}
					if (num12 != 0f)
					{
						num3 = (this.m_ProfileSimmetryV[0] + this.m_ProfileSimmetryV[1] + this.m_ProfileSimmetryV[4] + this.m_ProfileSimmetryV[5]) / num12;
					}
				}
			}
			// NaN resets the label to empty; any other value is shown with three decimals.
			if (float.IsNaN(num))
			{
				this.label_PF.ResetText();
			}
			else
			{
				this.label_PF.Text = num.ToString("N3");
			}
			if (float.IsNaN(num2))
			{
				this.label_SF.ResetText();
			}
			else
			{
				this.label_SF.Text = num2.ToString("N3");
			}
			if (float.IsNaN(num3))
			{
				this.label_TF.ResetText();
				return;
			}
			this.label_TF.Text = num3.ToString("N3");
		}

		/// <summary>
		/// Clears the update flag before the window handle is released.
		/// </summary>
		protected override void DestroyHandle()
		{
			this.mv_UpdateEnabled = false;
			base.DestroyHandle();
		}

		/// <summary>
		/// Click handler of the profile button. It keeps a single window: a disposed one is
		/// dropped, a new one is created and shown if needed, and an existing one is restored from
		/// minimized and brought to front.
		/// </summary>
		private void chart1_Click(object sender, EventArgs e)
		{
			if (this.m_FormBigEpure != null && (this.m_FormBigEpure.IsDisposed || this.m_FormBigEpure.Disposing || this.m_FormBigEpure.IsDisposed))
			{
				this.m_FormBigEpure = null;
			}
			if (this.m_FormBigEpure == null)
			{
				this.m_FormBigEpure = new FormBigEpure();
				this.m_FormBigEpure.Show();
			}
			if (this.m_FormBigEpure != null)
			{
				if (this.m_FormBigEpure.WindowState == FormWindowState.Minimized)
				{
					this.m_FormBigEpure.WindowState = FormWindowState.Normal;
				}
				this.m_FormBigEpure.BringToFront();
			}
		}

		/// <summary>
		/// Refreshes the text box from the current limit each time the flow chart's context menu
		/// opens.
		/// </summary>
		private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.toolStripTextBox1.Text = this.m_MaxFlowSpeed.ToString("N1");
		}

		/// <summary>
		/// Parses the limit with either comma or dot as the decimal mark ("12,5" becomes 12.5),
		/// then stores it in the settings and applies it as ±limit on the flow axis. Text that does
		/// not parse changes nothing.
		/// </summary>
		private void toolStripTextBox1_TextChanged(object sender, EventArgs e)
		{
			double num;
			ToolStripTextBox toolStripTextBox = sender as ToolStripTextBox;
			if (toolStripTextBox != null && double.TryParse(toolStripTextBox.Text.Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out num))
			{
				this.m_MaxFlowSpeed = num;
				GALDELIX.Forms.Properties.Settings.Default.MaxVisualFlowSpeed = this.m_MaxFlowSpeed;
				this.chart_FlowSpeeds.SuspendLayout();
				// NaN limits let the chart scale the axis itself, so zero or a negative value
				// turns the fixed range off.
				if (num <= 0.0)
				{
					this.chart_FlowSpeeds.ChartAreas[0].AxisY.Maximum = double.NaN;
					this.chart_FlowSpeeds.ChartAreas[0].AxisY.Minimum = double.NaN;
				}
				else
				{
					this.chart_FlowSpeeds.ChartAreas[0].AxisY.Maximum = num;
					this.chart_FlowSpeeds.ChartAreas[0].AxisY.Minimum = -num;
				}
				this.chart_FlowSpeeds.ChartAreas[0].RecalculateAxesScale();
				this.chart_FlowSpeeds.ResumeLayout();
			}
		}

		/// <summary>
		/// Switches the gain chart between dB and raw index. Points are blanked so that values in
		/// the old unit vanish until the next UpdateMyView fills them again.
		/// </summary>
		private void chart_AGC_DoubleClick(object sender, EventArgs e)
		{
			this.m_ShowAgcInDb = !this.m_ShowAgcInDb;
			this.chart_AGC.Series[0].LabelFormat = (this.m_ShowAgcInDb ? "N1" : "N0");
			this.chart_AGC.Titles["TitleAgcValue"].Text = (this.m_ShowAgcInDb ? "Усиление, дБ" : "Усиление, индекс");
			for (int i = 0; i < this.chart_AGC.Series[0].Points.Count; i++)
			{
				this.chart_AGC.Series[0].Points[i].IsEmpty = true;
			}
		}

		/// <summary>
		/// Disposes the designer container, which owns the context menu, and then the control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. UpdateMyView relies on StripLines[0] and [1] of the sound-speed axis,
		/// chart_AGC_DoubleClick relies on the "TitleAgcValue" title, and the SNR strip at 14 marks
		/// the noise threshold. The button's Click goes to chart1_Click, and the context menu is
		/// attached to the flow chart.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle stateCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle soundSpeedCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle snrCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle agcCellStyle = new DataGridViewCellStyle();
			ChartArea soundSpeedArea = new ChartArea();
			StripLine upperStripLine = new StripLine();
			StripLine lowerStripLine = new StripLine();
			Series soundSpeedSeries = new Series();
			Title soundSpeedTitle = new Title();
			ChartArea flowSpeedArea = new ChartArea();
			Series flowSpeedSeries = new Series();
			Title flowSpeedTitle = new Title();
			ChartArea snrArea = new ChartArea();
			StripLine snrStripLine = new StripLine();
			Series snrSeries = new Series();
			Title snrTitle = new Title();
			ChartArea agcArea = new ChartArea();
			Series agcSeries = new Series();
			Title agcTitle = new Title();
			this.contextMenuStrip1 = new ContextMenuStrip(this.components);
			this.toolStripMenuItem_VFlow = new ToolStripMenuItem();
			this.toolStripTextBox1 = new ToolStripTextBox();
			this.groupBox2 = new GroupBox();
			this.label_TF = new Label();
			this.label_SF = new Label();
			this.label_PF = new Label();
			this.label4 = new Label();
			this.label3 = new Label();
			this.label2 = new Label();
			this.splitContainer1 = new SplitContainer();
			this.groupBox1 = new GroupBox();
			this.dataGridViewRaysProps = new DataGridView();
			this.Column_RayStateForward = new DataGridViewTextBoxColumn();
			this.ColumnVsos = new DataGridViewTextBoxColumn();
			this.Column_SNR = new DataGridViewTextBoxColumn();
			this.Column_AGC = new DataGridViewTextBoxColumn();
			this.buttonShowEpure = new Button();
			this.chart_SoundSpeeds = new Chart();
			this.chart_FlowSpeeds = new Chart();
			this.chart_SNR = new Chart();
			this.chart_AGC = new Chart();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.contextMenuStrip1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.splitContainer1).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.dataGridViewRaysProps).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.chart_SoundSpeeds).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.chart_FlowSpeeds).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.chart_SNR).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.chart_AGC).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			base.SuspendLayout();
			// contextMenuStrip1
			this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItem_VFlow });
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new Size(278, 26);
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			// toolStripMenuItem_VFlow
			this.toolStripMenuItem_VFlow.DropDownItems.AddRange(new ToolStripItem[] { this.toolStripTextBox1 });
			this.toolStripMenuItem_VFlow.Name = "toolStripMenuItem_VFlow";
			this.toolStripMenuItem_VFlow.Size = new Size(277, 22);
			this.toolStripMenuItem_VFlow.Text = "Максимальная скорость потока, м/с";
			// toolStripTextBox1
			this.toolStripTextBox1.Name = "toolStripTextBox1";
			this.toolStripTextBox1.Size = new Size(100, 23);
			this.toolStripTextBox1.TextChanged += new EventHandler(this.toolStripTextBox1_TextChanged);
			// groupBox2
			this.groupBox2.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.groupBox2.Controls.Add(this.label_TF);
			this.groupBox2.Controls.Add(this.label_SF);
			this.groupBox2.Controls.Add(this.label_PF);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.groupBox2.Location = new Point(601, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new Size(296, 145);
			this.groupBox2.TabIndex = 12;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Свойства потока";
			// label_TF
			this.label_TF.BorderStyle = BorderStyle.Fixed3D;
			this.label_TF.Location = new Point(128, 103);
			this.label_TF.Name = "label_TF";
			this.label_TF.Size = new Size(85, 25);
			this.label_TF.TabIndex = 1;
			this.label_TF.TextAlign = ContentAlignment.MiddleCenter;
			// label_SF
			this.label_SF.BorderStyle = BorderStyle.Fixed3D;
			this.label_SF.Location = new Point(128, 69);
			this.label_SF.Name = "label_SF";
			this.label_SF.Size = new Size(85, 25);
			this.label_SF.TabIndex = 1;
			this.label_SF.TextAlign = ContentAlignment.MiddleCenter;
			// label_PF
			this.label_PF.BorderStyle = BorderStyle.Fixed3D;
			this.label_PF.Location = new Point(128, 35);
			this.label_PF.Name = "label_PF";
			this.label_PF.Size = new Size(85, 25);
			this.label_PF.TabIndex = 1;
			this.label_PF.TextAlign = ContentAlignment.MiddleCenter;
			// label4
			this.label4.AutoSize = true;
			this.label4.Location = new Point(15, 105);
			this.label4.Name = "label4";
			this.label4.Size = new Size(99, 20);
			this.label4.TabIndex = 0;
			this.label4.Text = "Завихрение";
			// label3
			this.label3.AutoSize = true;
			this.label3.Location = new Point(15, 71);
			this.label3.Name = "label3";
			this.label3.Size = new Size(96, 20);
			this.label3.TabIndex = 0;
			this.label3.Text = "Симметрия";
			// label2
			this.label2.AutoSize = true;
			this.label2.Location = new Point(15, 37);
			this.label2.Name = "label2";
			this.label2.Size = new Size(82, 20);
			this.label2.TabIndex = 0;
			this.label2.Text = "Профиль";
			// splitContainer1
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.FixedPanel = FixedPanel.Panel2;
			this.splitContainer1.Location = new Point(601, 245);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
			this.splitContainer1.Panel2.Controls.Add(this.buttonShowEpure);
			this.splitContainer1.Size = new Size(296, 236);
			this.splitContainer1.SplitterDistance = 175;
			this.splitContainer1.TabIndex = 8;
			// groupBox1
			this.groupBox1.BackColor = Color.DodgerBlue;
			this.groupBox1.Controls.Add(this.dataGridViewRaysProps);
			this.groupBox1.Dock = DockStyle.Fill;
			this.groupBox1.Location = new Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(296, 175);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Каналы измерения (лучи)";
			// dataGridViewRaysProps
			this.dataGridViewRaysProps.AllowUserToAddRows = false;
			this.dataGridViewRaysProps.AllowUserToDeleteRows = false;
			this.dataGridViewRaysProps.BackgroundColor = SystemColors.Control;
			headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			headerCellStyle.BackColor = SystemColors.Control;
			headerCellStyle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			headerCellStyle.ForeColor = SystemColors.WindowText;
			headerCellStyle.SelectionBackColor = SystemColors.Highlight;
			headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
			headerCellStyle.WrapMode = DataGridViewTriState.True;
			this.dataGridViewRaysProps.ColumnHeadersDefaultCellStyle = headerCellStyle;
			this.dataGridViewRaysProps.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewRaysProps.Columns.AddRange(new DataGridViewColumn[]
			{
				this.Column_RayStateForward,
				this.ColumnVsos,
				this.Column_SNR,
				this.Column_AGC
			});
			this.dataGridViewRaysProps.Dock = DockStyle.Fill;
			this.dataGridViewRaysProps.Location = new Point(3, 16);
			this.dataGridViewRaysProps.Name = "dataGridViewRaysProps";
			this.dataGridViewRaysProps.ReadOnly = true;
			this.dataGridViewRaysProps.RowHeadersWidth = 60;
			this.dataGridViewRaysProps.Size = new Size(290, 156);
			this.dataGridViewRaysProps.TabIndex = 0;
			// Column_RayStateForward
			this.Column_RayStateForward.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			stateCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			this.Column_RayStateForward.DefaultCellStyle = stateCellStyle;
			this.Column_RayStateForward.HeaderText = "Состояние";
			this.Column_RayStateForward.Name = "Column_RayStateForward";
			this.Column_RayStateForward.ReadOnly = true;
			this.Column_RayStateForward.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.Column_RayStateForward.Visible = false;
			// ColumnVsos
			this.ColumnVsos.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			soundSpeedCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			soundSpeedCellStyle.Format = "N2";
			this.ColumnVsos.DefaultCellStyle = soundSpeedCellStyle;
			this.ColumnVsos.HeaderText = "Vзв,м/с";
			this.ColumnVsos.Name = "ColumnVsos";
			this.ColumnVsos.ReadOnly = true;
			this.ColumnVsos.SortMode = DataGridViewColumnSortMode.NotSortable;
			// Column_SNR
			this.Column_SNR.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			snrCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			snrCellStyle.Format = "N1";
			this.Column_SNR.DefaultCellStyle = snrCellStyle;
			this.Column_SNR.HeaderText = "С/Ш";
			this.Column_SNR.Name = "Column_SNR";
			this.Column_SNR.ReadOnly = true;
			this.Column_SNR.SortMode = DataGridViewColumnSortMode.NotSortable;
			// Column_AGC
			this.Column_AGC.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			agcCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			agcCellStyle.Format = "N1";
			this.Column_AGC.DefaultCellStyle = agcCellStyle;
			this.Column_AGC.HeaderText = "АРУ";
			this.Column_AGC.Name = "Column_AGC";
			this.Column_AGC.ReadOnly = true;
			this.Column_AGC.SortMode = DataGridViewColumnSortMode.NotSortable;
			// buttonShowEpure
			this.buttonShowEpure.AutoSize = true;
			this.buttonShowEpure.BackColor = Color.DodgerBlue;
			this.buttonShowEpure.BackgroundImageLayout = ImageLayout.Center;
			this.buttonShowEpure.Dock = DockStyle.Fill;
			this.buttonShowEpure.FlatAppearance.BorderSize = 3;
			this.buttonShowEpure.FlatStyle = FlatStyle.Popup;
			this.buttonShowEpure.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.buttonShowEpure.Image = GALDELIX.Forms.Properties.Resources.Epure_UFG_48x48;
			this.buttonShowEpure.ImageAlign = ContentAlignment.MiddleLeft;
			this.buttonShowEpure.Location = new Point(0, 0);
			this.buttonShowEpure.Name = "buttonShowEpure";
			this.buttonShowEpure.Size = new Size(296, 57);
			this.buttonShowEpure.TabIndex = 0;
			this.buttonShowEpure.Text = "Эпюра скоростей потока";
			this.buttonShowEpure.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.buttonShowEpure.UseMnemonic = false;
			this.buttonShowEpure.UseVisualStyleBackColor = false;
			this.buttonShowEpure.Click += new EventHandler(this.chart1_Click);
			// chart_SoundSpeeds
			this.chart_SoundSpeeds.BackColor = Color.DodgerBlue;
			this.chart_SoundSpeeds.BackGradientStyle = GradientStyle.HorizontalCenter;
			soundSpeedArea.AlignmentOrientation = AreaAlignmentOrientations.All;
			soundSpeedArea.AxisX.Crossing = 0.0;
			soundSpeedArea.AxisX.IsReversed = true;
			soundSpeedArea.AxisX.LabelStyle.Enabled = false;
			soundSpeedArea.AxisX.MajorGrid.LineColor = Color.Gray;
			soundSpeedArea.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
			soundSpeedArea.AxisY.Crossing = 0.0;
			soundSpeedArea.AxisY.IntervalAutoMode = IntervalAutoMode.VariableCount;
			soundSpeedArea.AxisY.LabelStyle.Format = "N1";
			soundSpeedArea.AxisY.MajorGrid.LineColor = Color.Gray;
			soundSpeedArea.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
			soundSpeedArea.AxisY.Maximum = 15.0;
			soundSpeedArea.AxisY.Minimum = -15.0;
			upperStripLine.BackColor = Color.Orange;
			upperStripLine.IntervalOffset = 1.5;
			upperStripLine.IntervalType = DateTimeIntervalType.Number;
			upperStripLine.StripWidth = 0.33;
			upperStripLine.StripWidthType = DateTimeIntervalType.Number;
			lowerStripLine.BackColor = Color.FromArgb(255, 128, 0);
			lowerStripLine.IntervalOffset = -1.5;
			lowerStripLine.IntervalOffsetType = DateTimeIntervalType.Number;
			lowerStripLine.StripWidth = 0.33;
			lowerStripLine.StripWidthType = DateTimeIntervalType.Number;
			soundSpeedArea.AxisY.StripLines.Add(upperStripLine);
			soundSpeedArea.AxisY.StripLines.Add(lowerStripLine);
			soundSpeedArea.BackColor = Color.Transparent;
			soundSpeedArea.Name = "ChartArea1";
			this.chart_SoundSpeeds.ChartAreas.Add(soundSpeedArea);
			this.chart_SoundSpeeds.Dock = DockStyle.Fill;
			this.chart_SoundSpeeds.Location = new Point(3, 3);
			this.chart_SoundSpeeds.Name = "chart_SoundSpeeds";
			this.chart_SoundSpeeds.Palette = ChartColorPalette.None;
			this.chart_SoundSpeeds.PaletteCustomColors = new Color[] { Color.Green };
			soundSpeedSeries.ChartArea = "ChartArea1";
			soundSpeedSeries.ChartType = SeriesChartType.Bar;
			soundSpeedSeries.CustomProperties = "BarLabelStyle=Left";
			soundSpeedSeries.Font = new Font("Microsoft Sans Serif", 8f, FontStyle.Bold | FontStyle.Italic);
			soundSpeedSeries.IsValueShownAsLabel = true;
			soundSpeedSeries.IsVisibleInLegend = false;
			soundSpeedSeries.IsXValueIndexed = true;
			soundSpeedSeries.LabelBackColor = Color.FromArgb(255, 255, 128);
			soundSpeedSeries.LabelFormat = "N2";
			soundSpeedSeries.Name = "SeriesSoundSpeeds";
			this.chart_SoundSpeeds.Series.Add(soundSpeedSeries);
			this.chart_SoundSpeeds.Size = new Size(293, 236);
			this.chart_SoundSpeeds.TabIndex = 3;
			this.chart_SoundSpeeds.Text = "chart2";
			soundSpeedTitle.DockedToChartArea = "ChartArea1";
			soundSpeedTitle.Docking = Docking.Left;
			soundSpeedTitle.IsDockedInsideChartArea = false;
			soundSpeedTitle.Name = "TitleSoundSpeeds";
			soundSpeedTitle.Text = "Отклонение Vзв.,%";
			this.chart_SoundSpeeds.Titles.Add(soundSpeedTitle);
			// chart_FlowSpeeds
			this.chart_FlowSpeeds.BackColor = Color.DodgerBlue;
			this.chart_FlowSpeeds.BackGradientStyle = GradientStyle.HorizontalCenter;
			flowSpeedArea.AlignmentOrientation = AreaAlignmentOrientations.All;
			flowSpeedArea.Area3DStyle.Inclination = 10;
			flowSpeedArea.Area3DStyle.IsClustered = true;
			flowSpeedArea.Area3DStyle.IsRightAngleAxes = false;
			flowSpeedArea.Area3DStyle.LightStyle = LightStyle.Realistic;
			flowSpeedArea.AxisX.IsMarksNextToAxis = false;
			flowSpeedArea.AxisX.IsReversed = true;
			flowSpeedArea.AxisX.LabelStyle.Enabled = false;
			flowSpeedArea.AxisX.MajorGrid.LineColor = Color.DarkGray;
			flowSpeedArea.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
			flowSpeedArea.AxisX2.IsReversed = true;
			flowSpeedArea.AxisY.Crossing = 0.0;
			flowSpeedArea.AxisY.MajorGrid.Interval = 0.0;
			flowSpeedArea.AxisY.MajorGrid.LineColor = Color.DarkGray;
			flowSpeedArea.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
			flowSpeedArea.AxisY.Maximum = 20.0;
			flowSpeedArea.AxisY.Minimum = -20.0;
			flowSpeedArea.BackColor = Color.Transparent;
			flowSpeedArea.Name = "ChartArea1";
			this.chart_FlowSpeeds.ChartAreas.Add(flowSpeedArea);
			this.chart_FlowSpeeds.ContextMenuStrip = this.contextMenuStrip1;
			this.chart_FlowSpeeds.Dock = DockStyle.Fill;
			this.chart_FlowSpeeds.Location = new Point(302, 3);
			this.chart_FlowSpeeds.Name = "chart_FlowSpeeds";
			this.chart_FlowSpeeds.Palette = ChartColorPalette.None;
			this.chart_FlowSpeeds.PaletteCustomColors = new Color[] { Color.Green };
			flowSpeedSeries.ChartArea = "ChartArea1";
			flowSpeedSeries.ChartType = SeriesChartType.Bar;
			flowSpeedSeries.CustomProperties = "BarLabelStyle=Left";
			flowSpeedSeries.Font = new Font("Microsoft Sans Serif", 8f, FontStyle.Bold | FontStyle.Italic);
			flowSpeedSeries.IsValueShownAsLabel = true;
			flowSpeedSeries.IsXValueIndexed = true;
			flowSpeedSeries.LabelBackColor = Color.FromArgb(255, 255, 128);
			flowSpeedSeries.LabelFormat = "N2";
			flowSpeedSeries.Name = "SeriesSoundSpeeds";
			this.chart_FlowSpeeds.Series.Add(flowSpeedSeries);
			this.chart_FlowSpeeds.Size = new Size(293, 236);
			this.chart_FlowSpeeds.TabIndex = 4;
			this.chart_FlowSpeeds.Text = "chart1";
			flowSpeedTitle.DockedToChartArea = "ChartArea1";
			flowSpeedTitle.Docking = Docking.Left;
			flowSpeedTitle.IsDockedInsideChartArea = false;
			flowSpeedTitle.Name = "TitleSoundSpeeds";
			flowSpeedTitle.Text = "Скорость потока, м/с";
			this.chart_FlowSpeeds.Titles.Add(flowSpeedTitle);
			// chart_SNR
			this.chart_SNR.BackColor = Color.DodgerBlue;
			this.chart_SNR.BackGradientStyle = GradientStyle.HorizontalCenter;
			snrArea.AlignmentOrientation = AreaAlignmentOrientations.All;
			snrArea.AxisX.IsReversed = true;
			snrArea.AxisX.LabelStyle.Enabled = false;
			snrArea.AxisY.Maximum = 120.0;
			snrArea.AxisY.Minimum = 0.0;
			snrStripLine.BackColor = Color.Red;
			snrStripLine.IntervalOffset = 14.0;
			snrStripLine.StripWidth = 1.0;
			snrStripLine.StripWidthType = DateTimeIntervalType.Number;
			snrArea.AxisY.StripLines.Add(snrStripLine);
			snrArea.BackColor = Color.Transparent;
			snrArea.Name = "ChartArea1";
			this.chart_SNR.ChartAreas.Add(snrArea);
			this.chart_SNR.Dock = DockStyle.Fill;
			this.chart_SNR.Location = new Point(302, 245);
			this.chart_SNR.Name = "chart_SNR";
			this.chart_SNR.Palette = ChartColorPalette.None;
			this.chart_SNR.PaletteCustomColors = new Color[] { Color.Green };
			snrSeries.ChartArea = "ChartArea1";
			snrSeries.ChartType = SeriesChartType.Bar;
			snrSeries.CustomProperties = "BarLabelStyle=Left";
			snrSeries.Font = new Font("Microsoft Sans Serif", 8f, FontStyle.Bold | FontStyle.Italic);
			snrSeries.IsValueShownAsLabel = true;
			snrSeries.IsVisibleInLegend = false;
			snrSeries.IsXValueIndexed = true;
			snrSeries.LabelBackColor = Color.FromArgb(255, 255, 128);
			snrSeries.LabelFormat = "N1";
			snrSeries.Name = "SeriesSoundSpeeds";
			this.chart_SNR.Series.Add(snrSeries);
			this.chart_SNR.Size = new Size(293, 236);
			this.chart_SNR.TabIndex = 10;
			this.chart_SNR.Text = "chart4";
			snrTitle.DockedToChartArea = "ChartArea1";
			snrTitle.Docking = Docking.Left;
			snrTitle.IsDockedInsideChartArea = false;
			snrTitle.Name = "TitleSNR";
			snrTitle.Text = "Сигнал/шум, дБ";
			this.chart_SNR.Titles.Add(snrTitle);
			// chart_AGC
			this.chart_AGC.BackColor = Color.DodgerBlue;
			this.chart_AGC.BackGradientStyle = GradientStyle.HorizontalCenter;
			agcArea.AlignmentOrientation = AreaAlignmentOrientations.All;
			agcArea.AxisX.IsReversed = true;
			agcArea.AxisX.LabelStyle.Enabled = false;
			agcArea.AxisY.Maximum = 120.0;
			agcArea.AxisY.Minimum = 0.0;
			agcArea.BackColor = Color.Transparent;
			agcArea.Name = "ChartArea1";
			this.chart_AGC.ChartAreas.Add(agcArea);
			this.chart_AGC.Dock = DockStyle.Fill;
			this.chart_AGC.Location = new Point(3, 245);
			this.chart_AGC.Name = "chart_AGC";
			this.chart_AGC.Palette = ChartColorPalette.None;
			this.chart_AGC.PaletteCustomColors = new Color[] { Color.Green };
			agcSeries.ChartArea = "ChartArea1";
			agcSeries.ChartType = SeriesChartType.Bar;
			agcSeries.CustomProperties = "BarLabelStyle=Left";
			agcSeries.Font = new Font("Microsoft Sans Serif", 8f, FontStyle.Bold | FontStyle.Italic);
			agcSeries.IsValueShownAsLabel = true;
			agcSeries.IsVisibleInLegend = false;
			agcSeries.IsXValueIndexed = true;
			agcSeries.LabelBackColor = Color.FromArgb(255, 255, 128);
			agcSeries.LabelFormat = "N1";
			agcSeries.Name = "SeriesSoundSpeeds";
			this.chart_AGC.Series.Add(agcSeries);
			this.chart_AGC.Size = new Size(293, 236);
			this.chart_AGC.TabIndex = 11;
			this.chart_AGC.Text = "chart4";
			agcTitle.DockedToChartArea = "ChartArea1";
			agcTitle.Docking = Docking.Left;
			agcTitle.IsDockedInsideChartArea = false;
			agcTitle.Name = "TitleAgcValue";
			agcTitle.Text = "Усиление, дБ";
			this.chart_AGC.Titles.Add(agcTitle);
			this.chart_AGC.DoubleClick += new EventHandler(this.chart_AGC_DoubleClick);
			// tableLayoutPanel1
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 49.99999f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.00002f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 301f));
			this.tableLayoutPanel1.Controls.Add(this.chart_AGC, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.chart_SNR, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.chart_FlowSpeeds, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.chart_SoundSpeeds, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.groupBox2, 2, 0);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
			this.tableLayoutPanel1.Size = new Size(900, 484);
			this.tableLayoutPanel1.TabIndex = 2;
			// UserControl_SevaDevice
			base.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.DeepSkyBlue;
			base.Controls.Add(this.tableLayoutPanel1);
			this.MinimumSize = new Size(900, 300);
			base.Name = "UserControl_SevaDevice";
			base.Size = new Size(900, 484);
			base.Load += new EventHandler(this.UserControl_DeviceParameters_Load);
			this.contextMenuStrip1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.splitContainer1).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.dataGridViewRaysProps).EndInit();
			((System.ComponentModel.ISupportInitialize)this.chart_SoundSpeeds).EndInit();
			((System.ComponentModel.ISupportInitialize)this.chart_FlowSpeeds).EndInit();
			((System.ComponentModel.ISupportInitialize)this.chart_SNR).EndInit();
			((System.ComponentModel.ISupportInitialize)this.chart_AGC).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
