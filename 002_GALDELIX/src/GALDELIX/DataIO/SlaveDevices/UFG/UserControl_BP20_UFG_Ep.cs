/*
 * Shows the live state of an ultrasonic flow meter. It has a grid of per-ray forward/backward
 * statuses, a bar chart of sound speeds, a bar chart of flow speeds and a scatter chart of profile
 * factor against symmetry. Outside code pushes data in through LoadRaysStatuses, LoadRaysSpeeds
 * and LoadFlowsSpeeds, each taking a bitmask or array plus an offset and a ray count N. Flow
 * speeds are also forwarded to a separate big-epure form when one is open. A channel state change
 * clears the grid and all three charts, and the same reset runs once on Load. The private spline
 * methods sample 1000 points of a curve through the flow speeds using alglib.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using GALDELIX.Forms;

namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>
    /// Элемент управления для отображения состояния лучей, скоростей звука и скоростей потока ультразвукового расходомера.
    /// </summary>
    internal class UserControl_BP20_UFG_Ep : UserControl
    {
        /// <summary>
        /// Делегат, вызываемой при изменении состояния привязанного канала ввода-вывода (сброс состояния полей простых данных, сброс отрисовок...)
        /// </summary>
        public UpdateIfIOChannelConnectedChanged_DLG m_UpdateIfIOChannelConnectedChanged_DLG;

        /// <summary>
        /// Делегат вызываемый в случае завершения работы слейв-устройства.
        /// </summary>
        public delegate void SlaveBeginDisposing_DLG();

        /// <summary>
        /// Делегат вызываемый при изменении состояния привязанного канала ввода-вывода (сброс состояния полей простых данных, сброс отрисовок...)
        /// </summary>
        /// <param name="newState">Новое состояние канала ввода-вывода</param>
        public delegate void UpdateIfIOChannelConnectedChanged_DLG(IOChannelState newState);

        /// <summary>
        /// Reference passed to the parameterised constructor; it is assigned only there.
        /// </summary>
        private Device_BP20_UFG_Ep m_slaveDevRef = null;
        /// <summary>
        /// Created on demand by the button handler. Because the user can close it at any time,
        /// every use checks both for null and for a disposed or disposing form.
        /// </summary>
        private FormBigEpure m_FormBigEpure = null;

        /// <summary>
        /// Флаг, если 'true', при построении эпюры добавляются дополнительные аппроксимированные точки
        /// </summary>
        private bool m_AddExtPoints = false;

        /// <summary>
        /// Новое состояние привязанного функционального канала ввода-вывода
        /// </summary>
        private IOChannelState m_newState = IOChannelState.Undefined;

        /// <summary>
        /// Half-range of the flow chart's Y axis: the axis runs from -m_MaxFlowSpeed to
        /// +m_MaxFlowSpeed. Zero or a negative value switches the axis to automatic scaling. The
        /// default of 10 holds only until Load reads the saved setting.
        /// </summary>
        private double m_MaxFlowSpeed = 10;

        /// <summary>
        /// Parallel tables for interpolateColor: colors[i] is reached exactly at key
        /// colorvalues[i]. The keys must rise for the interval search to work. With these values -1
        /// is blue, 0 green, 0.75 yellow and 1 red.
        /// </summary>
        Color[] colors = new Color[] { Color.Blue, Color.Green, Color.Yellow, Color.Red };
        double[] colorvalues = new double[] { -1.0, 0.0, 0.75, 1.0 };

        /// <summary>
        /// X spacing used by the spline builders. It separates the zero-valued padding points from
        /// the outermost real rays and sets the width of the extrapolated edge segments.
        /// </summary>
        double deltaLR = 0.9;
        /// <summary>
        /// Multiplier applied to the slope of the outermost segment when it is given to alglib as a
        /// boundary first derivative. A value of 2.0 makes the curve leave the edge twice as
        /// steeply as the straight segment.
        /// </summary>
        double Kfd = 2.0;

        /// <summary>
        /// Chooses the spline builder that UpdateEpure runs: 0 is UpdateEpure_Main, 1 is
        /// UpdateEpureAdv_1, 2 is UpdateEpureAdv_2 and 3 is UpdateEpureAdv_3. Any other value runs
        /// none of them.
        /// </summary>
        int upEpNum = 3;

        /// <summary>
        /// Флаг, если 'true', строится кубический сплайн с производными граничных точек, вычисленными по крайним отрезкам.
        /// В противном случае (при достаточном числе точек) используется сплайн Акимы.
        /// </summary>
        bool m_UsePrecFDV = true;

        /// <summary>
        /// Конструктор без параметров ("заглушка")
        /// </summary>
        public UserControl_BP20_UFG_Ep()
        {
            // Creates every child control. All other methods index chart1, chart2, chart3 and the
            // grid, so nothing may run before this call.
            InitializeComponent();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="slaveDevRef">Ссылка на родительский класс устройства</param>
        /// <param name="newState">Новое состояние привязанного функционального канала ввода-вывода</param>
        public UserControl_BP20_UFG_Ep(Device_BP20_UFG_Ep slaveDevRef, IOChannelState newState)
            : this()
        {
            // Exposes the reset through a delegate field, so a holder of only the delegate can
            // trigger it.
            m_UpdateIfIOChannelConnectedChanged_DLG = UpdateIfIOChannelConnectedChanged_InvokeImpl;
            m_slaveDevRef = slaveDevRef;
            // The state is only stored here; it is applied on Load, once the child controls are
            // ready to be cleared.
            m_newState = newState;
        }

        /// <summary>
        /// Обработчик события загрузки элемента управления
        /// </summary>
        /// <param name="sender">Указатель на класс, сгенерировавший событие</param>
        /// <param name="e">Аргументы события</param>
        private void UserControl_DeviceParameters_Load(object sender, EventArgs e)
        {
            // Clearing here also removes the designer's sample point (1, 1) from chart3 before any
            // real data arrives.
            UpdateIfIOChannelConnectedChanged_InvokeImpl(m_newState);

            // Restores the Y half-range saved by toolStripTextBox1_TextChanged.
            m_MaxFlowSpeed = GALDELIX.Forms.Properties.Settings.Default.MaxVisualFlowSpeed;

            // Setting Text raises TextChanged only when the text actually changes. The explicit
            // handler call below makes sure the axis range is applied even when the box already
            // held the same text.
            toolStripTextBox1.Text = m_MaxFlowSpeed.ToString("N1");
            toolStripTextBox1_TextChanged(toolStripTextBox1, EventArgs.Empty);
        }

        /// <summary>
        /// Метод закрывает форму "Большая эпюра", удаляет элемент управления из родительского контейнера и освобождает его ресурсы.
        /// </summary>
        public void Disposing_InvokeImpl()
        {
            // Удаляем форму "Большая эпюра", если она была создана
            if (m_FormBigEpure != null && !(m_FormBigEpure.IsDisposed || m_FormBigEpure.Disposing || m_FormBigEpure.IsDisposed))
            {
                // The field is cleared before Dispose, so later button clicks create a new form
                // and LoadFlowsSpeeds skips the forwarding.
                Form tmp = m_FormBigEpure;
                m_FormBigEpure = null;
                tmp.Dispose();
            }

            // Detaching from the parent before disposing takes the control out of the parent's
            // layout.
            if (Parent != null)
            {
                Parent.Controls.Remove(this);
            }

            // Dispose всех child controls и вообще всё остальное что может освобождать память
            Dispose();
        }

        /// <summary>
        /// Метод вызывается при изменении статуса привязанного канала ввода-вывода
        /// </summary>
        /// <param name="newState">Новое состояние привязанного функционального канала ввода-вывода</param>
        public void UpdateIfIOChannelConnectedChanged_InvokeImpl(IOChannelState newState)
        {
            // Runs for every new state, whatever its value. The count checks skip a Clear on
            // series that are already empty.
            if (chart2.Series[0].Points.Count != 0) { chart2.Series[0].Points.Clear(); }
            if (chart3.Series[0].Points.Count != 0) { chart3.Series[0].Points.Clear(); }
            if (chart1.Series[0].Points.Count != 0) { chart1.Series[0].Points.Clear(); }
            // Clearing the rows sets RowCount to 0, so the next LoadRaysStatuses rebuilds the rows
            // and their header texts.
            dataGridViewRaysProps.Rows.Clear();


        }

        /// <summary>
        /// Each ray uses two bits of raysStatuses: bit 2i for the forward direction and bit 2i+1
        /// for the backward direction. A set bit shows red "Ненорма" and a clear bit shows green
        /// "Норма". Example with N=2 and raysStatuses=6 (binary 0110): ray 1 is forward normal and
        /// backward abnormal; ray 2 is forward abnormal and backward normal. The offset changes
        /// only the row header numbering, not which bits are read.
        /// </summary>
        public void LoadRaysStatuses(UInt32 raysStatuses, int offset, int N)
        {
            // Rows and header texts are rebuilt only when N differs from the current row count.
            // Repeated calls with the same N only rewrite cell values and colours.
            if (dataGridViewRaysProps.RowCount != N)
            {
                dataGridViewRaysProps.RowCount = N;
                for (int i = 0; i < N; i++)
                {
                    // Row headers are numbered from offset+1. For example, offset 4 labels the
                    // rows 5, 6, and so on.
                    dataGridViewRaysProps.Rows[i].HeaderCell.Value = "Состояние луча " + (i + 1 + offset);
                }
            }


            for (int i = 0; i < N; i++)
            {
                if ((((raysStatuses >> 2 * i) & 0x01) == 0))
                {
                    dataGridViewRaysProps[Column_RayStateForward.Index, i].Style.BackColor = Color.LimeGreen;
                    dataGridViewRaysProps[Column_RayStateForward.Index, i].Value = "Норма";
                }
                else
                {
                    dataGridViewRaysProps[Column_RayStateForward.Index, i].Value = "Ненорма";
                    dataGridViewRaysProps[Column_RayStateForward.Index, i].Style.BackColor = Color.Red;
                }
                if ((((raysStatuses >> (2 * i + 1)) & 0x01) == 0))
                {
                    dataGridViewRaysProps[Column_RayStateBackward.Index, i].Style.BackColor = Color.LimeGreen;
                    dataGridViewRaysProps[Column_RayStateBackward.Index, i].Value = "Норма";
                }
                else
                {
                    dataGridViewRaysProps[Column_RayStateBackward.Index, i].Value = "Ненорма";
                    dataGridViewRaysProps[Column_RayStateBackward.Index, i].Style.BackColor = Color.Red;
                }
            }

            // Invalidate followed by Update repaints the grid immediately instead of waiting for
            // the next paint message.
            dataGridViewRaysProps.Invalidate();
            dataGridViewRaysProps.Update();
        }

        /// <summary>
        /// Rebuilds the sound-speed bars from scratch on every call, with X equal to the local
        /// index 0..N-1. The loop stops early when offset+i runs past the array, so fewer than N
        /// bars can appear.
        /// </summary>
        public void LoadRaysSpeeds(float[] raysSpeeds, int offset, int N)
        {
            // Suspending both layout and series updates lets the whole batch of changes be drawn
            // once, on resume.
            chart2.SuspendLayout();
            chart2.Series.SuspendUpdates();

            chart2.Series[0].Points.Clear();
            for (int i = 0; i < N && i + offset < raysSpeeds.Length; i++)
            {
                chart2.Series[0].Points.AddXY(i, raysSpeeds[offset + i]);
            }

            chart2.Series.ResumeUpdates();
            chart2.ResumeLayout(true);
            chart2.Invalidate();
            chart2.Update();
        }

        public void LoadFlowsSpeeds(float[] flowSpeeds, int offset, int N)
        {
            chart1.SuspendLayout();
            chart1.Series.SuspendUpdates();

            float? xmax = null;

            // When the point count already equals N, the existing points are updated in place with
            // SetValueY. Otherwise the series is rebuilt. A rebuild happens on the first call,
            // after a reset, or whenever the array was too short to supply N points.
            if (chart1.Series[0].Points.Count != N)
            {
                chart1.Series[0].Points.Clear();
                for (int i = 0; i < N && i + offset < flowSpeeds.Length; i++)
                {
                    chart1.Series[0].Points.AddXY(i, flowSpeeds[offset + i]);
                    if ((xmax == null) || (xmax.Value < flowSpeeds[offset + i]))
                    {
                        xmax = flowSpeeds[offset + i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < N && i + offset < flowSpeeds.Length; i++)
                {
                    // Safe to index Points[i] here, because the branch is taken only when the
                    // series holds exactly N points.
                    chart1.Series[0].Points[i].SetValueY(flowSpeeds[offset + i]);
                }
            }

            chart1.Series.ResumeUpdates();
            chart1.ResumeLayout(true);

            // The open big-epure form receives the raw array together with offset and N, not a
            // copy of the chart values.
            if (m_FormBigEpure != null && !(m_FormBigEpure.IsDisposed || m_FormBigEpure.Disposing || m_FormBigEpure.IsDisposed))
            {
                m_FormBigEpure.UpdateEpure(flowSpeeds, offset, N);
            }




            //
            // Отображение фактора профиля и симметрии
            //
            if (N == 4 || N == 6)
            {
                chart3.SuspendLayout();

                float V1, V2, V3, V4;

                // Unlike the loops above, these reads are not bounds-checked. They require the
                // array to hold at least offset+N elements.
                V1 = flowSpeeds[offset + 0];
                V2 = flowSpeeds[offset + 1];
                V3 = flowSpeeds[offset + 2];
                V4 = flowSpeeds[offset + 3];

                if (N == 6)
                {
                    // For six rays, each outer pair is averaged, reducing the layout to four
                    // values. Example: speeds 1,3,5,5,3,1 give V1=2, V2=5, V3=5 and V4=2.
                    V1 = 0.5f * (flowSpeeds[offset + 0] + flowSpeeds[offset + 1]);
                    V2 = flowSpeeds[offset + 2];
                    V3 = flowSpeeds[offset + 3];
                    V4 = 0.5f * (flowSpeeds[offset + 4] + flowSpeeds[offset + 5]);
                }

                // Profile is inner over outer, (V2+V3)/(V1+V4); symmetry is (V1+V2)/(V3+V4). For
                // the example above, profile is 10/4=2.5 and symmetry is 7/7=1. A zero denominator
                // yields NaN instead of dividing.
                float profile = (V1 + V4 != 0.0f) ? ((V2 + V3) / (V1 + V4)) : float.NaN;
                float symmetry = (V3 + V4 != 0.0f) ? ((V1 + V2) / (V3 + V4)) : float.NaN;

                // Clamping to [0.1, 2] keeps the point inside chart3's 0..2 axes, so 2.5 becomes
                // 2. NaN passes through unchanged because every comparison with NaN is false.
                if (profile < 0.1f) profile = 0.1f;
                if (profile > 2f) profile = 2f;

                if (symmetry < 0.1f) symmetry = 0.1f;
                if (symmetry > 2f) symmetry = 2f;

                if (!float.IsNaN(profile))
                {
                    // Keeps a short trail: the newest point is magenta and size 8, while older
                    // points are orange, then green, at size 6. Once three points exist, a call
                    // only removes the oldest and does not add its own value. The next call
                    // appends again, so under a steady stream the trail alternates between two and
                    // three points.
                    if (chart3.Series[0].Points.Count < 3)
                    {
                        chart3.Series[0].Points.AddXY(profile, symmetry);
                        switch (chart3.Series[0].Points.Count)
                        {
                            case 1:
                                chart3.Series[0].Points[0].MarkerSize = 8;
                                chart3.Series[0].Points[0].MarkerColor = Color.Magenta;
                                break;
                            case 2:
                                chart3.Series[0].Points[0].MarkerSize = 6;
                                chart3.Series[0].Points[1].MarkerSize = 8;

                                chart3.Series[0].Points[0].MarkerColor = Color.Orange;
                                chart3.Series[0].Points[1].MarkerColor = Color.Magenta;
                                break;
                            case 3:
                                chart3.Series[0].Points[0].MarkerSize = 6;
                                chart3.Series[0].Points[1].MarkerSize = 6;
                                chart3.Series[0].Points[2].MarkerSize = 8;

                                chart3.Series[0].Points[0].MarkerColor = Color.Green;
                                chart3.Series[0].Points[1].MarkerColor = Color.Orange;
                                chart3.Series[0].Points[2].MarkerColor = Color.Magenta;
                                break;
                        }
                    }
                    else
                    {
                        chart3.Series[0].Points.RemoveAt(0);
                    }

                    chart3.ResumeLayout();
                    chart3.Invalidate();
                }
                else if (chart3.Series[0].Points.Count != 0)
                {
                    // An undefined profile wipes the whole trail.
                    chart3.Series[0].Points.Clear();
                }
            }
            else if (chart3.Series[0].Points.Count != 0)
            {
                chart3.Series[0].Points.Clear();
            }
        }

        protected override void DestroyHandle()
        {
            base.DestroyHandle();
        }

        /// <summary>
        /// Wired to buttonShowEpure.Click in InitializeComponent. It reuses a live big-epure form
        /// or creates a new one, restores it if minimised and brings it to the front. The form's
        /// content arrives later through LoadFlowsSpeeds.
        /// </summary>
        private void chart1_Click(object sender, EventArgs e)
        {
            if (m_FormBigEpure != null)
            {
                // The user may have closed the form; a disposed form is forgotten so a fresh one
                // is created below.
                if (m_FormBigEpure.IsDisposed || m_FormBigEpure.Disposing || m_FormBigEpure.IsDisposed)
                {
                    m_FormBigEpure = null;
                }
            }

            if (m_FormBigEpure == null)
            {
                m_FormBigEpure = new FormBigEpure();
                m_FormBigEpure.Show();
            }

            if (m_FormBigEpure != null)
            {
                if (m_FormBigEpure.WindowState == FormWindowState.Minimized)
                {
                    m_FormBigEpure.WindowState = FormWindowState.Normal;
                }
                m_FormBigEpure.BringToFront();
            }
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            // Refreshes the box from the current value each time the menu opens. If the text
            // differs, the resulting TextChanged re-applies the same range.
            toolStripTextBox1.Text = m_MaxFlowSpeed.ToString("N1");
        }

        private void toolStripTextBox1_TextChanged(object sender, EventArgs e)
        {
            double MaxVisSpeed;

            ToolStripTextBox tstb = sender as ToolStripTextBox;

            if (tstb != null)
            {
                // Commas are turned into dots and the text is parsed with the invariant culture,
                // so both "12,5" and "12.5" give 12.5. Text that does not parse leaves the field,
                // the setting and the axis unchanged.
                if (Double.TryParse(tstb.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out MaxVisSpeed))
                {
                    m_MaxFlowSpeed = MaxVisSpeed;
                    // Stores the value in the settings object that Load reads on the next start of
                    // the control.
                    GALDELIX.Forms.Properties.Settings.Default.MaxVisualFlowSpeed = m_MaxFlowSpeed;

                    chart1.SuspendLayout();
                    // NaN limits give the axis automatic scaling. A positive value gives a
                    // symmetric range; for example, 12.5 gives -12.5..12.5.
                    if (MaxVisSpeed <= 0)
                    {
                        chart1.ChartAreas[0].AxisY.Maximum = double.NaN;
                        chart1.ChartAreas[0].AxisY.Minimum = double.NaN;
                    }
                    else
                    {
                        chart1.ChartAreas[0].AxisY.Maximum = MaxVisSpeed;
                        chart1.ChartAreas[0].AxisY.Minimum = -MaxVisSpeed;
                    }
                    // Applies the new limits to the axis scale straight away.
                    chart1.ChartAreas[0].RecalculateAxesScale();
                    chart1.ResumeLayout();


                }

            }
        }

        #region Colorization



        /// <summary>
        /// Clamps each channel to 0..255 and truncates the rest toward zero. For example, 127.9
        /// becomes 127, -3 becomes 0 and 300 becomes 255, so extrapolated channels never make
        /// Color.FromArgb throw.
        /// </summary>
        protected Color colorFromDoubles(double a, double r, double g, double b)
        {
            int[] intvalues = new int[4];
            double[] doublevalues = new double[] { a, r, g, b };

            for (int i = 0; i < 4; i++)
            {
                if (doublevalues[i] < 0)
                {
                    intvalues[i] = 0;
                }
                else if (doublevalues[i] > 255)
                {
                    intvalues[i] = 255;
                }
                else
                {
                    intvalues[i] = (int)doublevalues[i];
                }
            }

            return Color.FromArgb(intvalues[0], intvalues[1], intvalues[2], intvalues[3]);
        }

        /// <summary>
        ///  Цвет возвращается из расчета линейной интерполяции по таблице цветов
        ///  (за пределами таблицы - экстраполяции по крайним цветам).
        /// </summary>
        /// <param name="value">Значение параметра</param>
        protected Color interpolateColor(double value)
        {
            // Uses only as many entries as both tables share. With fewer than two there is no
            // segment to interpolate along, so the result is white.
            int n = Math.Min(colorvalues.Length, colors.Length);

            if (n < 2)
            {
                return Color.White;
            }

            double a, R, G, B;

            // Below the first key, the first segment's line is extended and then clamped. Example
            // value -2 with blue (0,0,255) and green (0,128,0): G = 128*(-1) = -128, which clamps
            // to 0. B = 255 - 255*(-1) = 510, which clamps to 255. The result is pure blue.
            if (value <= colorvalues[0])
            {
                a = (double)colors[0].A + ((double)colors[1].A - (double)colors[0].A) * (value - colorvalues[0]) / (colorvalues[1] - colorvalues[0]);
                R = (double)colors[0].R + ((double)colors[1].R - (double)colors[0].R) * (value - colorvalues[0]) / (colorvalues[1] - colorvalues[0]);
                G = (double)colors[0].G + ((double)colors[1].G - (double)colors[0].G) * (value - colorvalues[0]) / (colorvalues[1] - colorvalues[0]);
                B = (double)colors[0].B + ((double)colors[1].B - (double)colors[0].B) * (value - colorvalues[0]) / (colorvalues[1] - colorvalues[0]);
                return colorFromDoubles(a, R, G, B);
            }
            else if (value >= colorvalues[n - 1])
            {
                a = (double)colors[n - 2].A + ((double)colors[n - 1].A - (double)colors[n - 2].A) * (value - colorvalues[n - 2]) / (colorvalues[n - 1] - colorvalues[n - 2]);
                R = (double)colors[n - 2].R + ((double)colors[n - 1].R - (double)colors[n - 2].R) * (value - colorvalues[n - 2]) / (colorvalues[n - 1] - colorvalues[n - 2]);
                G = (double)colors[n - 2].G + ((double)colors[n - 1].G - (double)colors[n - 2].G) * (value - colorvalues[n - 2]) / (colorvalues[n - 1] - colorvalues[n - 2]);
                B = (double)colors[n - 2].B + ((double)colors[n - 1].B - (double)colors[n - 2].B) * (value - colorvalues[n - 2]) / (colorvalues[n - 1] - colorvalues[n - 2]);
                return colorFromDoubles(a, R, G, B);
            }
            else
            {
                // Searches half-open intervals [key i, key i+1). Example value 0.375, halfway
                // between green (0,128,0) and yellow (255,255,0): R=127.5 becomes 127, G=191.5
                // becomes 191, B stays 0.
                for (int i = 0; i < n - 1; i++)
                {
                    if (value >= colorvalues[i] && value < colorvalues[i + 1])
                    {
                        a = (double)colors[i].A + ((double)colors[i + 1].A - (double)colors[i].A) * (value - colorvalues[i]) / (colorvalues[i + 1] - colorvalues[i]);
                        R = (double)colors[i].R + ((double)colors[i + 1].R - (double)colors[i].R) * (value - colorvalues[i]) / (colorvalues[i + 1] - colorvalues[i]);
                        G = (double)colors[i].G + ((double)colors[i + 1].G - (double)colors[i].G) * (value - colorvalues[i]) / (colorvalues[i + 1] - colorvalues[i]);
                        B = (double)colors[i].B + ((double)colors[i + 1].B - (double)colors[i].B) * (value - colorvalues[i]) / (colorvalues[i + 1] - colorvalues[i]);
                        return colorFromDoubles(a, R, G, B);
                    }
                }
            }

            // Reached when no interval matched. NaN is one such input, since it fails every
            // comparison above.
            return Color.White;
        }
        #endregion // Colorization


        /// <summary>
        /// Places the rays at X = i+deltaLR and adds zero-valued anchors at X=0 and one deltaLR
        /// past the last ray. Example with 4 rays: X = 0, 0.9, 1.9, 2.9, 3.9, 4.8 and Y = 0,
        /// v0..v3, 0. A cubic spline with end slopes scaled by Kfd passes through these nodes. It
        /// is then sampled at 1000 evenly spaced X values, and its extremes are found.
        /// </summary>
        private void UpdateEpure_Main(float[] grpVarsFlowSpeeds, int offset, int activeRaysCnt)
        {
            // Here N is the number of samples, not the number of rays.
            int N = 1000;
            alglib.spline1d.spline1dinterpolant s = new alglib.spline1d.spline1dinterpolant();
            try
            {
                // Создаем и заполняем массивы исходныъ данных для сплайна
                double[] dvarrvX = null, dvarrvY = null;

                dvarrvX = new double[activeRaysCnt + 2];
                dvarrvY = new double[activeRaysCnt + 2];

                // If the input array is too short, the loop stops early and the unfilled slots
                // stay 0. This keeps the array lengths and the anchor positions valid.
                int maxIndex = dvarrvY.Length - 1;
                for (int i = 0; (i < activeRaysCnt) && (i + offset < grpVarsFlowSpeeds.Length); i++)
                {
                    dvarrvY[i + 1] = grpVarsFlowSpeeds[offset + i];
                    dvarrvX[i + 1] = i + deltaLR;
                }

                dvarrvX[0] = 0;
                dvarrvX[maxIndex] = dvarrvX[maxIndex - 1] + deltaLR;
                dvarrvY[0] = 0;
                dvarrvY[maxIndex] = 0;

                // Производные на левом и правом краях вычисляются по крайним отрезкам
                double l1d = Kfd * (dvarrvY[1] - dvarrvY[0]) / deltaLR;
                // Both edge segments are deltaLR wide, so dividing by deltaLR gives their slope.
                // Example: v0=5 gives l1d = 2*5/0.9, about 11.1.
                double r1d = Kfd * (dvarrvY[maxIndex] - dvarrvY[maxIndex - 1]) / deltaLR;

                // Строит кубический сплайн с заданными первыми производными на краях
                alglib.spline1d.spline1dbuildcubic(dvarrvX, dvarrvY, dvarrvY.Length, 1, l1d, 1, r1d, ref s);

                // Step across the full node range. With the 4-ray example it is 4.8/999, about
                // 0.0048. Sampling starts at x=0, which equals X[0].
                double step = (dvarrvX[maxIndex] - dvarrvX[0]) / (N - 1);

                double[] Y = new double[N];

                double x_spl = 0;
                for (int i = 0; i < N; i++)
                {
                    // вычисляем сплайн в произвольной точке "x"
                    Y[i] = alglib.spline1d.spline1dcalc(ref s, x_spl);
                    x_spl += step;
                }

                double val_max = Y[0];
                double val_min = Y[0];
                for (int i = 1; i < Y.Length; i++)
                {
                    if (val_max < Y[i])
                    {
                        val_max = Y[i];
                    }

                    if (val_min > Y[i])
                    {
                        val_min = Y[i];
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from alglib or from indexing ends the method here, and it is not
                // rethrown.
                string err = ex.Message;
            }
        }

        /// <summary>
        /// Straight line through (xL, fxL) and (xR, fxR), evaluated at x. It needs xL different
        /// from xR.
        /// </summary>
        private static double GetLinearApproximatedValue(double x, double xL, double xR, double fxL, double fxR)
        {
            return fxL + (fxR - fxL) / (xR - xL) * (x - xL);
        }

        /// <summary>
        /// Fits y = d·x² + b·x + c through three points with distinct x; c is eliminated first to
        /// solve for d. Example with (0,0), (1,1), (2,4): d = 2/2 = 1, then b = 0 and c = 0, giving
        /// y = x².
        /// </summary>
        private static double GetParabolicApproximatedValue(double x, double x1, double x2, double x3, double y1, double y2, double y3)
        {
            double d = ((y3 - y1) * (x2 - x1) - (y2 - y1) * (x3 - x1)) / ((x3 * x3 - x1 * x1) * (x2 - x1) - (x2 * x2 - x1 * x1) * (x3 - x1));
            double b = (y2 - y1 - d * (x2 * x2 - x1 * x1)) / (x2 - x1);
            double c = y1 - (d * x1 * x1 + b * x1);

            return x * (d * x + b) + c;
        }

        private void ColorizeBars()
        {
        }

        /// <summary>
        /// Uses the same zero-anchored nodes as UpdateEpure_Main, then inserts ll=2 linear points
        /// in every gap before fitting. Cubic with Kfd end slopes is used when m_UsePrecFDV is set
        /// or there are fewer than 5 rays; otherwise Akima is used.
        /// </summary>
        private void UpdateEpureAdv_1(float[] grpVarsFlowSpeeds, int offset, int activeRaysCnt)
        {
            int N = 1000;
            alglib.spline1d.spline1dinterpolant s = new alglib.spline1d.spline1dinterpolant();

            try
            {
                // Создаем и заполняем массивы исходныъ данных для сплайна
                double[] dvarrvX = null, dvarrvY = null;

                dvarrvX = new double[activeRaysCnt + 2];
                dvarrvY = new double[activeRaysCnt + 2];

                int maxIndex = dvarrvY.Length - 1;
                for (int i = 0; (i < activeRaysCnt) && (i + offset < grpVarsFlowSpeeds.Length); i++)
                {
                    dvarrvY[i + 1] = grpVarsFlowSpeeds[offset + i];
                    dvarrvX[i + 1] = i + deltaLR;
                }

                dvarrvX[0] = 0;
                dvarrvX[maxIndex] = dvarrvX[maxIndex - 1] + deltaLR;
                dvarrvY[0] = 0;
                dvarrvY[maxIndex] = 0;




                int ll = 2;
                int k = ll + 1;
                // With L nodes there are L-1 gaps, each holding ll new points. For example, L=6
                // gives 2*5+6=16 entries.
                int Y_advLen = ll * (dvarrvY.Length - 1) + dvarrvY.Length;
                double[] Y_adv = new double[Y_advLen];
                double[] X_adv = new double[Y_advLen];

                // Original node i lands at index i*k, which is 3i, leaving two empty slots after
                // each node.
                for (int i = 0, j = 0; i < dvarrvY.Length; i++, j += k)
                {
                    X_adv[j] = dvarrvX[i];
                    Y_adv[j] = dvarrvY[i];
                }

                // The last original node sits at the final index, so i+k never goes past the end.
                for (int i = 0; i < Y_adv.Length - 1; i += k)
                {
                    double xl = X_adv[i];
                    double xr = X_adv[i + k];
                    double fxl = Y_adv[i];
                    double fxr = Y_adv[i + k];

                    for (int t = 1; t <= ll; t++)
                    {
                        X_adv[i + t] = xl + (xr - xl) * t / k;
                        Y_adv[i + t] = GetLinearApproximatedValue(X_adv[i + t], xl, xr, fxl, fxr);
                    }
                }




                double l1d, r1d;
                if (m_UsePrecFDV || activeRaysCnt < 5)
                {
                    // The inserted points lie on the edge segment, so this slope equals the outer
                    // segment's slope, just as in UpdateEpure_Main.
                    l1d = Kfd * (Y_adv[1] - Y_adv[0]) / (X_adv[1] - X_adv[0]);
                    r1d = Kfd * (Y_adv[Y_adv.Length - 1] - Y_adv[Y_adv.Length - 2]) / (X_adv[X_adv.Length - 1] - X_adv[X_adv.Length - 2]);

                    alglib.spline1d.spline1dbuildcubic(X_adv, Y_adv, Y_adv.Length, 1, l1d, 1, r1d, ref s);
                }
                else
                {
                    // Akima needs no boundary derivatives. It is chosen only when m_UsePrecFDV is
                    // off and there are at least 5 rays.
                    alglib.spline1d.spline1dbuildakima(X_adv, Y_adv, Y_adv.Length, ref s);
                }

                double step = (X_adv[X_adv.Length - 1] - X_adv[0]) / (N - 1);

                double[] Y = new double[N];

                double x_spl = 0;
                for (int i = 0; i < N; i++)
                {
                    Y[i] = alglib.spline1d.spline1dcalc(ref s, x_spl);
                    x_spl += step;
                }

                double val_max = Y[0];
                double val_min = Y[0];
                for (int i = 1; i < Y.Length; i++)
                {
                    if (val_max < Y[i])
                    {
                        val_max = Y[i];
                    }

                    if (val_min > Y[i])
                    {
                        val_min = Y[i];
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
            }
        }

        /// <summary>
        /// Places the rays at X = 0..n-1 without zero anchors and optionally inserts linear
        /// midpoints. It then adds 10 parabolic points on each side that bend the curve down to
        /// zero one deltaLR beyond the outer rays. It shifts X to start at 0, fits a spline and
        /// samples it. In this method Y_adv holds X coordinates and X_adv holds speeds.
        /// </summary>
        private void UpdateEpureAdv_2(float[] grpVarsFlowSpeeds, int offset, int activeRaysCnt)
        {
            int N = 1000;

            try
            {
                // Создаем и заполняем массивы исходныъ данных для сплайна
                double[] dvarrvX = null, dvarrvY = null;

                // Needs at least two rays, because the edge fitting below reads the two outermost
                // values on each side.
                dvarrvX = new double[activeRaysCnt];
                dvarrvY = new double[activeRaysCnt];

                for (int i = 0; i < activeRaysCnt && i + offset < grpVarsFlowSpeeds.Length; i++)
                {
                    dvarrvY[i] = grpVarsFlowSpeeds[offset + i];
                    dvarrvX[i] = i;
                }

                double[] Y_adv = null, X_adv = null;

                if (m_AddExtPoints)
                {
                    int ll = 1;
                    int k = ll + 1;
                    // ll=1 puts one midpoint in each gap, so L points become 2L-1. For example, 4
                    // rays become 7 points.
                    int Y_advLen = ll * (dvarrvY.Length - 1) + dvarrvY.Length;
                    Y_adv = new double[Y_advLen];
                    X_adv = new double[Y_advLen];

                    for (int i = 0, j = 0; i < dvarrvY.Length; ++i, j += k)
                    {
                        Y_adv[j] = dvarrvX[i];
                        X_adv[j] = dvarrvY[i];
                    }

                    for (int i = 0; i < Y_adv.Length - 1; i += k)
                    {
                        double xl = Y_adv[i];
                        double xr = Y_adv[i + k];
                        double fxl = X_adv[i];
                        double fxr = X_adv[i + k];

                        for (int t = 1; t <= ll; t++)
                        {
                            Y_adv[i + t] = xl + (xr - xl) * t / k;
                            X_adv[i + t] = GetLinearApproximatedValue(Y_adv[i + t], xl, xr, fxl, fxr);
                        }
                    }
                }
                else
                {
                    Y_adv = dvarrvX;
                    X_adv = dvarrvY;
                }

                int kk = 10;
                // Real points go in the middle, from index kk; the first and last kk slots are
                // filled by the parabolic edges.
                double[] xaxis = new double[Y_adv.Length + 2 * kk];
                double[] yaxis = new double[X_adv.Length + 2 * kk];

                for (int i = 0; i < Y_adv.Length && i < X_adv.Length; ++i)
                {
                    xaxis[i + kk] = Y_adv[i];
                    yaxis[i + kk] = X_adv[i];
                }

                double xaxis0;
                double xaxis1;
                double xaxis2;
                double yaxis0;
                double yaxis1;
                double yaxis2;
                double deltaw;
                double xaxisl;

                // Right-edge parabola through the second-to-last point, the last point and
                // (last+deltaLR, 0). The inner anchor keeps the second-to-last speed only when the
                // last speed is lower; otherwise it is 0.
                xaxis0 = Y_adv[Y_adv.Length - 2];
                xaxis1 = Y_adv[Y_adv.Length - 1];
                xaxis2 = Y_adv[Y_adv.Length - 1] + deltaLR;
                yaxis0 = X_adv[Y_adv.Length - 1] < X_adv[Y_adv.Length - 2] ? X_adv[Y_adv.Length - 2] : 0.0;
                yaxis1 = X_adv[Y_adv.Length - 1];
                yaxis2 = 0.0;
                deltaw = deltaLR / kk;
                xaxisl = xaxis1;
                // The points are placed at last+0.09 up to last+0.9 in steps of deltaLR/kk, so the
                // tenth lands on the zero anchor.
                for (int i = xaxis.Length - kk; i < xaxis.Length; ++i)
                {
                    xaxisl += deltaw;
                    xaxis[i] = xaxisl;
                    yaxis[i] = GetParabolicApproximatedValue(xaxisl, xaxis0, xaxis1, xaxis2, yaxis0, yaxis1, yaxis2);
                }



                // Left-edge parabola through (x0-deltaLR, 0), the first point and x1. x1 carries
                // the first speed when that speed is below the second; otherwise it carries 0.
                xaxis0 = Y_adv[0] - deltaLR;
                xaxis1 = Y_adv[0];
                xaxis2 = Y_adv[1];
                yaxis0 = 0.0;
                yaxis1 = X_adv[0];
                yaxis2 = X_adv[0] < X_adv[1] ? X_adv[0] : 0.0;
                deltaw = deltaLR / kk;
                xaxisl = xaxis0;
                // The points run from x0-0.9 to x0-0.09, so the first one lies exactly on the zero
                // anchor.
                for (int i = 0; i < kk; ++i)
                {
                    xaxis[i] = xaxisl;
                    yaxis[i] = GetParabolicApproximatedValue(xaxisl, xaxis0, xaxis1, xaxis2, yaxis0, yaxis1, yaxis2);
                    xaxisl += deltaw;
                }

                Y_adv = xaxis;
                X_adv = yaxis;

                {
                    // The left padding starts at a negative X, for example -0.9. Shifting every X
                    // by that amount moves the first node to 0, where sampling starts.
                    double mmmin = Y_adv[0];
                    if (mmmin < 0)
                    {
                        double minvalue = Y_adv[0];
                        for (int i = 0; i < Y_adv.Length; ++i)
                        Y_adv[i] -= minvalue;
                    }
                }


                alglib.spline1d.spline1dinterpolant s = new alglib.spline1d.spline1dinterpolant();

                // After padding there are always at least 20 nodes, so this length test never
                // selects cubic by itself. Only m_UsePrecFDV does.
                if (m_UsePrecFDV || X_adv.Length < 5)
                {
                    double l1d, r1d;
                    // Uses the slope between the first two nodes and the last two nodes, scaled by
                    // Kfd.
                    l1d = Kfd * (X_adv[1] - X_adv[0]) / (Y_adv[1] - Y_adv[0]);
                    r1d = Kfd * (X_adv[X_adv.Length - 1] - X_adv[X_adv.Length - 2]) / (Y_adv[Y_adv.Length - 1] - Y_adv[Y_adv.Length - 2]);

                    alglib.spline1d.spline1dbuildcubic(Y_adv, X_adv, X_adv.Length, 1, l1d, 1, r1d, ref s);
                }
                else
                {
                    // Без производных слева и справа
                    alglib.spline1d.spline1dbuildakima(Y_adv, X_adv, X_adv.Length, ref s);
                }


                // 1000 samples span from the first node to the last, and x_spl starts at 0, which
                // is the shifted first node.
                double step = (Y_adv[Y_adv.Length - 1] - Y_adv[0]) / (N - 1);
                double[] Y = new double[N];

                double x_spl = 0;
                for (int i = 0; i < N; i++)
                {
                    Y[i] = alglib.spline1d.spline1dcalc(ref s, x_spl);
                    x_spl += step;
                }

                double val_max = Y[0];
                double val_min = Y[0];
                for (int i = 1; i < Y.Length; i++)
                {
                    if (val_max < Y[i])
                    {
                        val_max = Y[i];
                    }

                    if (val_min > Y[i])
                    {
                        val_min = Y[i];
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
            }
        }


        /// <summary>
        /// Follows the same scheme as UpdateEpureAdv_2, with variables named by role: dvarrvX holds
        /// X coordinates and dvarrvY holds speeds. When m_AddExtPoints is set, the first and last
        /// gaps are first refilled with parabola points fitted through the three outermost rays on
        /// each side. The zero-anchored edge padding, the X shift, the fitting and the 1000-point
        /// sampling then follow.
        /// </summary>
        void UpdateEpureAdv_3(float[] grpVarsFlowSpeeds, int offset, int activeRaysCnt)
        {
            int N = 1000;

            try
            {
                // Создаем и заполняем массивы исходныъ данных для сплайна
                double[] dvarrvX = null, dvarrvY = null;

                dvarrvX = new double[activeRaysCnt];
                dvarrvY = new double[activeRaysCnt];

                for (int i = 0; i < activeRaysCnt && i + offset < grpVarsFlowSpeeds.Length; i++)
                {
                    dvarrvY[i] = grpVarsFlowSpeeds[offset + i];
                    dvarrvX[i] = i;
                }

                double[] Y_adv = null, X_adv = null;

                // Накидывание на функцию доп. точек
                // Если 'true', на каждом краю добавляется по 5 доп. точек, рассчитанных параболической аппроксимацией
                //
                if (m_AddExtPoints)
                {
                    // The real rays move to indices ll..ll+n-1, leaving ll free slots on each
                    // side. This branch needs at least three rays for the parabola fits.
                    int ll = 5;

                    Y_adv = new double[dvarrvX.Length + 2 * ll];
                    X_adv = new double[dvarrvY.Length + 2 * ll];

                    // Ставим координаты времени и данные
                    for (int i = 0; i < dvarrvX.Length && i < dvarrvY.Length; i++)
                    {
                        Y_adv[i + ll] = dvarrvX[i];
                        X_adv[i + ll] = dvarrvY[i];
                    }

                    // Доп. точки справа по трем последним точкам
                    //
                    double prev2x = dvarrvX[dvarrvX.Length - 3];
                    double prev1x = dvarrvX[dvarrvX.Length - 2];
                    double lastx = dvarrvX[dvarrvX.Length - 1];
                    double prev2y = dvarrvY[dvarrvX.Length - 3];
                    double prev1y = dvarrvY[dvarrvX.Length - 2];
                    double lasty = dvarrvY[dvarrvX.Length - 1];

                    double xaxisl = prev1x;
                    // With unit ray spacing deltax is 1/6. The same step is reused on the left
                    // side.
                    double deltax = (lastx - prev1x) / (ll + 1);

                    // The loop starts at the slot of the last real ray. Its six points run from
                    // prev1x+1/6 to exactly lastx, so they fill the last gap, and the final one
                    // lands on the last ray.
                    for (int i = Y_adv.Length - ll - 1; i < Y_adv.Length; ++i)
                    {
                        xaxisl += deltax;
                        Y_adv[i] = xaxisl;
                        X_adv[i] = GetParabolicApproximatedValue(xaxisl, prev2x, prev1x, lastx, prev2y, prev1y, lasty);
                    }

                    // Слева теперь аналогично
                    double next3x = dvarrvX[0];
                    double next2x = dvarrvX[1];
                    double next1x = dvarrvX[2];
                    double next3y = dvarrvY[0];
                    double next2y = dvarrvY[1];
                    double next1y = dvarrvY[2];

                    xaxisl = next3x;
                    // Six points from x0 to x0+5/6 fill slots 0..5. Slot 5 previously held the
                    // first ray, so the sequence continues in ascending X into the second ray at
                    // slot 6.
                    for (int i = 0; i < ll + 1; ++i)
                    {
                        Y_adv[i] = xaxisl;
                        X_adv[i] = GetParabolicApproximatedValue(xaxisl, next3x, next2x, next1x, next3y, next2y, next1y);
                        xaxisl += deltax;
                    }

                    dvarrvX = Y_adv;
                    dvarrvY = X_adv;
                }

                // From here on, the padding matches UpdateEpureAdv_2: ten parabolic points on each
                // side, falling to zero one deltaLR beyond the outermost node.
                int kk = 10;
                double[] xaxis = new double[dvarrvX.Length + 2 * kk];
                double[] yaxis = new double[dvarrvY.Length + 2 * kk];

                // Снова ставим координаты времени и данные
                for (int i = 0; i < dvarrvX.Length && i < dvarrvY.Length; i++)
                {
                    xaxis[i + kk] = dvarrvX[i];
                    yaxis[i + kk] = dvarrvY[i];
                }

                double prev2xa = dvarrvX[dvarrvX.Length - 2];
                double prev1xa = dvarrvX[dvarrvX.Length - 1];
                double lastxa = dvarrvX[dvarrvX.Length - 1] + deltaLR;
                // The inner right anchor keeps the second-to-last speed only when the last speed
                // is lower; otherwise it is 0.
                double prev2ya = dvarrvY[dvarrvX.Length - 1] < dvarrvY[dvarrvX.Length - 2] ? dvarrvY[dvarrvX.Length - 2] : 0.0;
                double prev1ya = dvarrvY[dvarrvX.Length - 1];
                double lastya = 0.0;

                double xaxislxa = prev1xa;
                double deltaw = deltaLR / kk;
                for (int i = xaxis.Length - kk; i < xaxis.Length; ++i)
                {
                    xaxislxa += deltaw;
                    xaxis[i] = xaxislxa;
                    yaxis[i] = GetParabolicApproximatedValue(xaxislxa, prev2xa, prev1xa, lastxa, prev2ya, prev1ya, lastya);
                }

                // Ставим значения для левого луча - аналогично правой стороне
                double firstx0 = dvarrvX[0] - deltaLR;
                double firstx1 = dvarrvX[0];
                double firstx2 = dvarrvX[1];
                double firsty0 = 0.0;
                double firsty1 = dvarrvY[0];
                // Mirrors the right side: the anchor next to the first node carries the first
                // speed only when that speed is below the second.
                double firsty2 = dvarrvY[0] < dvarrvY[1] ? dvarrvY[0] : 0.0;

                double xaxislxb = firstx0;
                for (int i = 0; i < kk; ++i)
                {
                    xaxis[i] = xaxislxb;
                    yaxis[i] = GetParabolicApproximatedValue(xaxislxb, firstx0, firstx1, firstx2, firsty0, firsty1, firsty2);

                    xaxislxb += deltaw;
                }

                dvarrvX = xaxis;
                dvarrvY = yaxis;

                {
                    // Shifts X so the first node sits at 0, matching sampling that starts at x_spl
                    // = 0.
                    double mmmin = dvarrvX[0];
                    if (mmmin < 0)
                    {
                        double minvalue = dvarrvX[0];
                        for (int i = 0; i < dvarrvX.Length; ++i)
                            dvarrvX[i] -= minvalue;
                    }
                }

                alglib.spline1d.spline1dinterpolant s = new alglib.spline1d.spline1dinterpolant();

                // Padding makes the length at least 20, so only m_UsePrecFDV can select the cubic
                // spline here.
                if (m_UsePrecFDV || dvarrvY.Length < 5)
                {
                    double l1d, r1d;
                    l1d = Kfd * (dvarrvY[1] - dvarrvY[0]) / (dvarrvX[1] - dvarrvX[0]);
                    r1d = Kfd * (dvarrvY[dvarrvY.Length - 1] - dvarrvY[dvarrvY.Length - 2]) / (dvarrvX[dvarrvX.Length - 1] - dvarrvX[dvarrvX.Length - 2]);

                    alglib.spline1d.spline1dbuildcubic(dvarrvX, dvarrvY, dvarrvY.Length, 1, l1d, 1, r1d, ref s);
                }
                else
                {
                    // Без производных слева и справа
                    alglib.spline1d.spline1dbuildakima(dvarrvX, dvarrvY, dvarrvY.Length, ref s);
                }

                // Берём последняя координату х, вычитаем первую, делим на 999. Это будет шаг
                //
                double step = (dvarrvX[dvarrvX.Length - 1] - dvarrvX[0]) / (N - 1);

                double[] VX_effVal = new double[N];

                {
                    // Вычисляем значения сплайна в N равноотстоящих точках
                    //
                    double x_spl = 0;
                    for (int i = 0; i < N; i++)
                    {
                        VX_effVal[i] = alglib.spline1d.spline1dcalc(ref s, x_spl);
                        x_spl += step;
                    }
                }

                // Проверяем максимальные значения
                double val_max = VX_effVal[0];
                double val_min = VX_effVal[0];
                for (int i = 1; i < VX_effVal.Length; i++)
                {
                    if (val_max < VX_effVal[i])
                    {
                        val_max = VX_effVal[i];
                    }

                    if (val_min > VX_effVal[i])
                    {
                        val_min = VX_effVal[i];
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
            }
        }

        /// <summary>
        /// Works on a copy of the whole array, so the caller's flowSpeeds stay untouched. The
        /// segment [offset, offset+activeRaysCnt) is reversed before the builder selected by
        /// upEpNum runs.
        /// </summary>
        private void UpdateEpure(float[] flowSpeeds, int offset, int activeRaysCnt)
        {
            float[] grpVarsFlowSpeeds = new float[flowSpeeds.Length];
            for (int i = 0; i < flowSpeeds.Length; ++i)
                grpVarsFlowSpeeds[i] = flowSpeeds[i];

            // Инвертирование массива скоростей потока
            int mid = activeRaysCnt / 2 + offset;

            // Идём с двух сторон
            int index = (offset + activeRaysCnt);
            // Swaps from both ends toward the middle. Example with offset 2 and 4 rays: mid is 4,
            // so it swaps 2 with 5 and 3 with 4. With an odd count the middle element stays in
            // place.
            for (int i = offset; i < mid; ++i)
            {
                index--;
                float swap = grpVarsFlowSpeeds[i];
                grpVarsFlowSpeeds[i] = grpVarsFlowSpeeds[index];
                grpVarsFlowSpeeds[index] = swap;
            }


            switch (upEpNum)
            {
                case 0:
                    {
                        UpdateEpure_Main(grpVarsFlowSpeeds, offset, activeRaysCnt);
                        break;
                    }
                case 1:
                    {
                        UpdateEpureAdv_1(grpVarsFlowSpeeds, offset, activeRaysCnt);
                        break;
                    }
                case 2:
                    {
                        UpdateEpureAdv_2(grpVarsFlowSpeeds, offset, activeRaysCnt);
                        break;
                    }
                case 3:
                    {
                        UpdateEpureAdv_3(grpVarsFlowSpeeds, offset, activeRaysCnt);
                        break;
                    }
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns contextMenuStrip1, so disposing it here releases the menu together
            // with the control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Метод конструктора
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Series series5 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Title title5 = new System.Windows.Forms.DataVisualization.Charting.Title();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Series series7 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Title title7 = new System.Windows.Forms.DataVisualization.Charting.Title();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea3 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Series series8 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.DataPoint dataPoint2 = new System.Windows.Forms.DataVisualization.Charting.DataPoint(1D, 1D);
            System.Windows.Forms.DataVisualization.Charting.Title title9 = new System.Windows.Forms.DataVisualization.Charting.Title();
            this.chart2 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_VFlow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dataGridViewRaysProps = new System.Windows.Forms.DataGridView();
            this.Column_RayStateForward = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_RayStateBackward = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonShowEpure = new System.Windows.Forms.Button();
            this.chart3 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewRaysProps)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart3)).BeginInit();
            this.SuspendLayout();
            // 
            // chart2
            // 
            this.chart2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chart2.BackColor = System.Drawing.Color.DodgerBlue;
            this.chart2.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.HorizontalCenter;
            chartArea2.AlignmentOrientation = ((System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations)((System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.Horizontal | System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.Vertical)));
            chartArea2.AxisX.IsReversed = true;
            chartArea2.AxisY.Maximum = 500D;
            chartArea2.AxisY.Minimum = 0D;
            chartArea2.BackColor = System.Drawing.Color.Transparent;
            chartArea2.Name = "ChartArea1";
            this.chart2.ChartAreas.Add(chartArea2);
            this.tableLayoutPanel1.SetColumnSpan(this.chart2, 2);
            this.chart2.Location = new System.Drawing.Point(309, 3);
            this.chart2.Name = "chart2";
            this.chart2.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.None;
            this.chart2.PaletteCustomColors = new System.Drawing.Color[] {
        System.Drawing.Color.Green};
            series5.ChartArea = "ChartArea1";
            series5.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Bar;
            series5.CustomProperties = "BarLabelStyle=Left";
            series5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))));
            series5.IsValueShownAsLabel = true;
            series5.IsVisibleInLegend = false;
            series5.IsXValueIndexed = true;
            series5.LabelBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            series5.LabelFormat = "N3";
            series5.Name = "SeriesSoundSpeeds";
            this.chart2.Series.Add(series5);
            this.chart2.Size = new System.Drawing.Size(488, 193);
            this.chart2.TabIndex = 3;
            this.chart2.Text = "chart2";
            title5.DockedToChartArea = "ChartArea1";
            title5.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Left;
            title5.IsDockedInsideChartArea = false;
            title5.Name = "TitleSoundSpeeds";
            title5.Text = "Скорость звука, м/с";
            this.chart2.Titles.Add(title5);
            // 
            // chart1
            // 
            this.chart1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chart1.BackColor = System.Drawing.Color.DodgerBlue;
            this.chart1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.HorizontalCenter;
            chartArea1.AlignmentOrientation = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.All;
            chartArea1.Area3DStyle.Inclination = 10;
            chartArea1.Area3DStyle.IsClustered = true;
            chartArea1.Area3DStyle.IsRightAngleAxes = false;
            chartArea1.Area3DStyle.LightStyle = System.Windows.Forms.DataVisualization.Charting.LightStyle.Realistic;
            chartArea1.AxisX.IsReversed = true;
            chartArea1.AxisX.MajorGrid.LineColor = System.Drawing.Color.DarkGray;
            chartArea1.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            chartArea1.AxisX2.IsReversed = true;
            chartArea1.AxisY.MajorGrid.Interval = 0D;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.DarkGray;
            chartArea1.AxisY.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            chartArea1.AxisY.Maximum = 20D;
            chartArea1.AxisY.Minimum = -20D;
            chartArea1.BackColor = System.Drawing.Color.Transparent;
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            this.tableLayoutPanel1.SetColumnSpan(this.chart1, 2);
            this.chart1.ContextMenuStrip = this.contextMenuStrip1;
            this.chart1.Location = new System.Drawing.Point(309, 202);
            this.chart1.Name = "chart1";
            this.chart1.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.None;
            this.chart1.PaletteCustomColors = new System.Drawing.Color[] {
        System.Drawing.Color.Green};
            series7.ChartArea = "ChartArea1";
            series7.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Bar;
            series7.CustomProperties = "BarLabelStyle=Left";
            series7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))));
            series7.IsValueShownAsLabel = true;
            series7.IsXValueIndexed = true;
            series7.LabelBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            series7.LabelFormat = "N3";
            series7.Name = "SeriesSoundSpeeds";
            this.chart1.Series.Add(series7);
            this.chart1.Size = new System.Drawing.Size(488, 195);
            this.chart1.TabIndex = 4;
            this.chart1.Text = "chart1";
            title7.DockedToChartArea = "ChartArea1";
            title7.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Left;
            title7.IsDockedInsideChartArea = false;
            title7.Name = "TitleSoundSpeeds";
            title7.Text = "Скорость потока, м/с";
            this.chart1.Titles.Add(title7);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_VFlow});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(278, 26);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // toolStripMenuItem_VFlow
            // 
            this.toolStripMenuItem_VFlow.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripTextBox1});
            this.toolStripMenuItem_VFlow.Name = "toolStripMenuItem_VFlow";
            this.toolStripMenuItem_VFlow.Size = new System.Drawing.Size(277, 22);
            this.toolStripMenuItem_VFlow.Text = "Максимальная скорость потока, м/с";
            // 
            // toolStripTextBox1
            // 
            this.toolStripTextBox1.Name = "toolStripTextBox1";
            this.toolStripTextBox1.Size = new System.Drawing.Size(100, 23);
            this.toolStripTextBox1.TextChanged += new System.EventHandler(this.toolStripTextBox1_TextChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 306F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.chart2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chart3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.chart1, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 49.99875F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.00124F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(800, 400);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.buttonShowEpure);
            this.splitContainer1.Size = new System.Drawing.Size(300, 193);
            this.splitContainer1.SplitterDistance = 135;
            this.splitContainer1.TabIndex = 8;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.DodgerBlue;
            this.groupBox1.Controls.Add(this.dataGridViewRaysProps);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(300, 135);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Статус лучей";
            // 
            // dataGridViewRaysProps
            // 
            this.dataGridViewRaysProps.AllowUserToAddRows = false;
            this.dataGridViewRaysProps.AllowUserToDeleteRows = false;
            this.dataGridViewRaysProps.BackgroundColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewRaysProps.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewRaysProps.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewRaysProps.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_RayStateForward,
            this.Column_RayStateBackward});
            this.dataGridViewRaysProps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewRaysProps.Location = new System.Drawing.Point(3, 16);
            this.dataGridViewRaysProps.Name = "dataGridViewRaysProps";
            this.dataGridViewRaysProps.ReadOnly = true;
            this.dataGridViewRaysProps.RowHeadersWidth = 150;
            this.dataGridViewRaysProps.Size = new System.Drawing.Size(294, 116);
            this.dataGridViewRaysProps.TabIndex = 0;
            // 
            // Column_RayStateForward
            // 
            this.Column_RayStateForward.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_RayStateForward.HeaderText = "По потоку";
            this.Column_RayStateForward.Name = "Column_RayStateForward";
            this.Column_RayStateForward.ReadOnly = true;
            // 
            // Column_RayStateBackward
            // 
            this.Column_RayStateBackward.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_RayStateBackward.HeaderText = "Против потока";
            this.Column_RayStateBackward.Name = "Column_RayStateBackward";
            this.Column_RayStateBackward.ReadOnly = true;
            // 
            // buttonShowEpure
            // 
            this.buttonShowEpure.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonShowEpure.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.buttonShowEpure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonShowEpure.FlatAppearance.BorderSize = 3;
            this.buttonShowEpure.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonShowEpure.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonShowEpure.Image = global::GALDELIX.Forms.Properties.Resources.Epure_UFG_48x48;
            this.buttonShowEpure.Location = new System.Drawing.Point(0, 0);
            this.buttonShowEpure.Name = "buttonShowEpure";
            this.buttonShowEpure.Size = new System.Drawing.Size(300, 54);
            this.buttonShowEpure.TabIndex = 0;
            this.buttonShowEpure.Text = "Эпюра скоростей потока";
            this.buttonShowEpure.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonShowEpure.UseVisualStyleBackColor = false;
            this.buttonShowEpure.Click += new System.EventHandler(this.chart1_Click);
            // 
            // chart3
            // 
            this.chart3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chart3.BackColor = System.Drawing.Color.DodgerBlue;
            this.chart3.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.HorizontalCenter;
            chartArea3.AlignmentOrientation = System.Windows.Forms.DataVisualization.Charting.AreaAlignmentOrientations.All;
            chartArea3.AxisX.Interval = 0.2D;
            chartArea3.AxisX.MajorGrid.Interval = 0.2D;
            chartArea3.AxisX.Maximum = 2D;
            chartArea3.AxisX.Minimum = 0D;
            chartArea3.AxisX.Title = "Фактор профиля";
            chartArea3.AxisY.Interval = 0.2D;
            chartArea3.AxisY.MajorGrid.Interval = 0.2D;
            chartArea3.AxisY.Maximum = 2D;
            chartArea3.AxisY.Minimum = 0D;
            chartArea3.AxisY.ScrollBar.BackColor = System.Drawing.Color.White;
            chartArea3.AxisY.Title = "Симметрия";
            chartArea3.BackColor = System.Drawing.Color.DodgerBlue;
            chartArea3.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.Center;
            chartArea3.Name = "ChartArea1";
            this.chart3.ChartAreas.Add(chartArea3);
            this.chart3.Location = new System.Drawing.Point(3, 202);
            this.chart3.Name = "chart3";
            this.chart3.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.None;
            this.chart3.PaletteCustomColors = new System.Drawing.Color[] {
        System.Drawing.Color.Green};
            series8.BackSecondaryColor = System.Drawing.Color.Black;
            series8.BorderColor = System.Drawing.Color.Transparent;
            series8.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.NotSet;
            series8.ChartArea = "ChartArea1";
            series8.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Point;
            series8.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            series8.IsVisibleInLegend = false;
            series8.LabelBorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            series8.MarkerSize = 10;
            series8.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Circle;
            series8.Name = "SeriesProfile";
            series8.Points.Add(dataPoint2);
            this.chart3.Series.Add(series8);
            this.chart3.Size = new System.Drawing.Size(300, 195);
            this.chart3.TabIndex = 7;
            this.chart3.Text = "chart3";
            title9.BackColor = System.Drawing.Color.Transparent;
            title9.DockedToChartArea = "ChartArea1";
            title9.IsDockedInsideChartArea = false;
            title9.Name = "TitleSoundSpeeds";
            title9.Text = "Индикация профиля";
            this.chart3.Titles.Add(title9);
            // 
            // UserControl_BP20_UFG_Ep
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.DodgerBlue;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(800, 400);
            this.Name = "UserControl_BP20_UFG_Ep";
            this.Size = new System.Drawing.Size(800, 400);
            this.Load += new System.EventHandler(this.UserControl_DeviceParameters_Load);
            ((System.ComponentModel.ISupportInitialize)(this.chart2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewRaysProps)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart3)).EndInit();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Container that components register with, created with components = new Container() in
        /// InitializeComponent. contextMenuStrip1 is constructed with it, which ties the menu's
        /// lifetime to the control.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// chart2 shows sound speeds as bars on a fixed 0..500 Y range. chart1 shows flow speeds,
        /// with its range controlled by m_MaxFlowSpeed. chart3 plots the profile/symmetry trail on
        /// 0..2 axes.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Chart chart2;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart3;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dataGridViewRaysProps;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_RayStateForward;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_RayStateBackward;
        private System.Windows.Forms.Button buttonShowEpure;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_VFlow;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox1;
        #endregion
    }
}
