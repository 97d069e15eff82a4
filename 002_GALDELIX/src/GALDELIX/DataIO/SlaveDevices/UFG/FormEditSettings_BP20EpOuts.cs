/*
 * Shows a dialog that reads and writes three groups of numeric output settings on a
 * Device_BP20_UFG_Ep: two frequency groups and an optional current group, each on its own tab.
 * Each read or write is queued as a device task. Load pairs the labels and text boxes into arrays,
 * titles the labels and starts a one-shot timer whose tick queues a read of every group that is
 * present. Each task carries its group's text-box array as Tag. The task's begin and done
 * callbacks run on the form's thread and compare that array by reference to choose which controls
 * to lock, fill and re-enable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using GALDELIX.Dialogs;

namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>
    /// Registers the form under the combined Calibrate, ResourceProvider and DeviceCheck flags,
    /// with two caption strings. The OR-ed flags are cast back to SoftwareApplicationEnum.
    /// </summary>
    [ASlaveDeviceInstrumentForm((SoftwareApplicationEnum)
            (SoftwareApplicationEnum.Calibrate | SoftwareApplicationEnum.ResourceProvider | SoftwareApplicationEnum.DeviceCheck),
            "Выходные цепи UFG ВР-20", "Настройка выходов UFG ВР-20")]
    class FormEditSettings_BP20EpOuts : Form
    {
        /// <summary>
        /// The device every task is queued on. It is set only by the two-argument constructor, and
        /// Load and the click handlers dereference it without a null check.
        /// </summary>
        private Device_BP20_UFG_Ep m_slaveDeviceRef = null;

        /// <summary>
        /// Parallel arrays, null until Load fills them: element nn shows or edits variable nn of
        /// the matching settings group. The value arrays also act as identity keys, passed as a
        /// task Tag and matched back with ReferenceEquals when the task completes.
        /// </summary>
        private Label[] m_FreqOut_1_Labels = null;
        private TextBox[] m_FreqOut_1_Values = null;
        private Label[] m_FreqOut_2_Labels = null;
        private TextBox[] m_FreqOut_2_Values = null;
        private Label[] m_CurOut_1_Labels = null;
        private TextBox[] m_CurOut_1_Values = null;

        /// <summary>
        /// Owns timer1 and toolTip1, so they are disposed together with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button buttonWriteFreq_1;
        private System.Windows.Forms.Button buttonReadFreq_1;
        /// <summary>
        /// Used as a one-shot trigger: its Tick handler stops it before queuing the initial reads.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button buttonReadFreq_2;
        private System.Windows.Forms.Button buttonWriteFreq_2;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label_18;
        private System.Windows.Forms.Label label_17;
        private System.Windows.Forms.Label label_16;
        private System.Windows.Forms.Label label_15;
        private System.Windows.Forms.Label label_14;
        private System.Windows.Forms.Label label_13;
        private System.Windows.Forms.Label label_12;
        private System.Windows.Forms.Label label_11;
        private System.Windows.Forms.TextBox textBox_18;
        private System.Windows.Forms.TextBox textBox_17;
        private System.Windows.Forms.TextBox textBox_16;
        private System.Windows.Forms.TextBox textBox_15;
        private System.Windows.Forms.TextBox textBox_14;
        private System.Windows.Forms.TextBox textBox_13;
        private System.Windows.Forms.TextBox textBox_12;
        private System.Windows.Forms.TextBox textBox_11;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Button buttonWrite_CurOut;
        private System.Windows.Forms.Button buttonRead_CurOut;
        private System.Windows.Forms.TextBox textBox_28;
        private System.Windows.Forms.TextBox textBox_27;
        private System.Windows.Forms.TextBox textBox_26;
        private System.Windows.Forms.TextBox textBox_25;
        private System.Windows.Forms.TextBox textBox_24;
        private System.Windows.Forms.TextBox textBox_23;
        private System.Windows.Forms.TextBox textBox_22;
        private System.Windows.Forms.TextBox textBox_21;
        private System.Windows.Forms.Label label_28;
        private System.Windows.Forms.Label label_27;
        private System.Windows.Forms.Label label_26;
        private System.Windows.Forms.Label label_25;
        private System.Windows.Forms.Label label_24;
        private System.Windows.Forms.Label label_23;
        private System.Windows.Forms.Label label_22;
        private System.Windows.Forms.Label label_21;
        private System.Windows.Forms.TextBox textBox_36;
        private System.Windows.Forms.TextBox textBox_35;
        private System.Windows.Forms.TextBox textBox_34;
        private System.Windows.Forms.TextBox textBox_33;
        private System.Windows.Forms.TextBox textBox_32;
        private System.Windows.Forms.TextBox textBox_31;
        private System.Windows.Forms.Label label_36;
        private System.Windows.Forms.Label label_35;
        private System.Windows.Forms.Label label_34;
        private System.Windows.Forms.Label label_33;
        private System.Windows.Forms.Label label_32;
        private System.Windows.Forms.Label label_31;

        /// <summary>
        /// Set by the two-argument constructor and defaults to Calibrate.
        /// </summary>
        private SoftwareApplicationEnum m_swApplicable = SoftwareApplicationEnum.Calibrate;

        public FormEditSettings_BP20EpOuts() : base() 
        {
            InitializeComponent();
        }

        /// <summary>
        /// slaveDeviceRef must really be a Device_BP20_UFG_Ep. The `as` cast yields null for any
        /// other type, and Load then fails with a NullReferenceException on first use.
        /// </summary>
        public FormEditSettings_BP20EpOuts(SoftwareApplicationEnum swApplicable, SlaveDevice_v3 slaveDeviceRef) : this()
        {
            m_swApplicable = swApplicable;
            m_slaveDeviceRef = slaveDeviceRef as Device_BP20_UFG_Ep;
        }

        private void FormEditSettings_OutSignals_Load(object sender, EventArgs e)
        {
            int nn;

            // The order inside each array must match the order of VariablesList in the group's
            // settings. The write handlers pair box nn with variable nn.
            m_FreqOut_1_Labels = new Label[]
            {
                label_11, label_12, label_13, label_14, label_15, label_16, label_17, label_18
            };
            m_FreqOut_1_Values = new TextBox[]
            {
                textBox_11, textBox_12, textBox_13, textBox_14, textBox_15, textBox_16, textBox_17, textBox_18
            };
            m_FreqOut_2_Labels = new Label[]
            {
                label_21, label_22, label_23, label_24, label_25, label_26, label_27, label_28
            };
            m_FreqOut_2_Values = new TextBox[]
            {
                textBox_21, textBox_22, textBox_23, textBox_24, textBox_25, textBox_26, textBox_27, textBox_28
            };
            m_CurOut_1_Labels = new Label[]
            {
                label_31, label_32, label_33, label_34, label_35, label_36
            };
            m_CurOut_1_Values = new TextBox[]
            {
                textBox_31, textBox_32, textBox_33, textBox_34, textBox_35, textBox_36
            };

            // Stops at the shorter of the label array and the variable count. With 5 variables,
            // for example, labels 6 to 8 keep their designer text. A label reads "Name, Unit", or
            // just Name when the unit string is null or empty.
            for (nn = 0; nn < m_FreqOut_1_Labels.Length && nn < m_slaveDeviceRef.m_FreqOut1_Settings.VariablesCount; nn++)
            {
                if (string.IsNullOrEmpty(m_slaveDeviceRef.m_FreqOut1_Settings.VariablesList[nn].MeasUnitStr) == true)
                    m_FreqOut_1_Labels[nn].Text = m_slaveDeviceRef.m_FreqOut1_Settings.VariablesList[nn].Name;
                else
                    m_FreqOut_1_Labels[nn].Text = m_slaveDeviceRef.m_FreqOut1_Settings.VariablesList[nn].Name + ", " +
                        m_slaveDeviceRef.m_FreqOut1_Settings.VariablesList[nn].MeasUnitStr;
            }
            for (nn = 0; nn < m_FreqOut_2_Labels.Length && nn < m_slaveDeviceRef.m_FreqOut2_Settings.VariablesCount; nn ++)
            {
                if (string.IsNullOrEmpty(m_slaveDeviceRef.m_FreqOut2_Settings.VariablesList[nn].MeasUnitStr) == true)
                    m_FreqOut_2_Labels[nn].Text = m_slaveDeviceRef.m_FreqOut2_Settings.VariablesList[nn].Name;
                else
                    m_FreqOut_2_Labels[nn].Text = m_slaveDeviceRef.m_FreqOut2_Settings.VariablesList[nn].Name + ", " +
                        m_slaveDeviceRef.m_FreqOut2_Settings.VariablesList[nn].MeasUnitStr;
            }
            // The null test sits in the loop condition, so a device without current settings skips
            // this loop instead of throwing.
            for (nn = 0; m_slaveDeviceRef.m_CurrentOut_Settings != null && nn < this.m_CurOut_1_Labels.Length && nn < m_slaveDeviceRef.m_CurrentOut_Settings.VariablesCount; nn ++)
            {
                if (string.IsNullOrEmpty(m_slaveDeviceRef.m_CurrentOut_Settings.VariablesList[nn].MeasUnitStr) == true)
                    m_CurOut_1_Labels[nn].Text = m_slaveDeviceRef.m_CurrentOut_Settings.VariablesList[nn].Name;
                else
                    m_CurOut_1_Labels[nn].Text = m_slaveDeviceRef.m_CurrentOut_Settings.VariablesList[nn].Name + ", " +
                        m_slaveDeviceRef.m_CurrentOut_Settings.VariablesList[nn].MeasUnitStr;
            }

            // Writing stays impossible until a transaction for that group completes with Done.
            // TransactionDoneEventImpl re-enables the write button of the group whose array comes
            // back in the Tag.
            buttonWriteFreq_1.Enabled = false;
            buttonWriteFreq_2.Enabled = false;
            buttonWrite_CurOut.Enabled = false;

            // Without current settings the whole third tab is removed, so its read and write
            // buttons can't be clicked. timer1_Tick makes the same null check before queuing that
            // group's read.
            if (m_slaveDeviceRef.m_CurrentOut_Settings == null)
            {
                tabControl1.TabPages.Remove(tabPage3);
            }
            // Defers the initial reads to the first timer tick, about 333 ms later, so they are
            // queued after Load has returned.
            timer1.Start();
        }

        /// <summary>
        /// The task calls this back, possibly off the UI thread. Control.Invoke runs the real
        /// handler on the form's thread and blocks the caller until it finishes. The early return
        /// avoids Invoke on a form that is closing or closed, where it would throw.
        /// </summary>
        private void TransactionBeginEventInvoke(object sender, TransactionBeginEventArgs args)
        {
            if(this.Disposing || this.IsDisposed ) return;

            TransactionBeginEventDLG tmpDlg = new TransactionBeginEventDLG(this.TransactionBeginEventImpl);
            this.Invoke(tmpDlg, new object[] { sender, args });
        }

        /// <summary>
        /// Same marshalling and disposal guard as the begin callback, for task completion.
        /// </summary>
        private void TransactionDoneEventInvoke(object sender, TransactionCompletedEventArgs args)
        {
            if(this.Disposing || this.IsDisposed ) return;

            TransactionDoneEventDLG tmpDlg = new TransactionDoneEventDLG(this.TransactionDoneEventImpl);
            this.Invoke(tmpDlg, new object[] { sender, args });
        }

        /// <summary>
        /// TrObject is either a read or a write task, so at most one cast succeeds. That task's Tag
        /// yields the group's text boxes, which are disabled while the exchange is running, and the
        /// status bar names the direction.
        /// </summary>
        private void TransactionBeginEventImpl(object sender, TransactionBeginEventArgs args)
        {
            HPTask_ReadListOfVariables hpTask_ReadVariablesList = args.TrObject as HPTask_ReadListOfVariables;
            HPTask_WriteVariablesList hpTask_WriteVariablesList = args.TrObject as HPTask_WriteVariablesList;
            TextBox[] tempOutputControls = null;

            if (hpTask_ReadVariablesList != null)
            {
                tempOutputControls = hpTask_ReadVariablesList.Tag as TextBox[];
                toolStripStatusLabel1.Text = "Чтение значений из устройства...";
            }
            if (hpTask_WriteVariablesList != null)
            {
                tempOutputControls = hpTask_WriteVariablesList.Tag as TextBox[];
                toolStripStatusLabel1.Text = "Запись значений в устройство...";
            }

            if (tempOutputControls != null)
            {
                for (int nn = 0; nn < tempOutputControls.Length; nn++ )
                {
                    tempOutputControls[nn].Enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread once a task ends. The status text is cleared first, so after
        /// success it stays empty.
        /// </summary>
        private void TransactionDoneEventImpl(object sender, TransactionCompletedEventArgs args)
        {
            HPTask_ReadListOfVariables hpTask_ReadVariablesList = null;
            HPTask_WriteVariablesList hpTask_WriteVariablesList = null;
            TextBox[] tempOutputControls = null;

            toolStripStatusLabel1.Text = "";

            hpTask_ReadVariablesList = args.TrObject as HPTask_ReadListOfVariables;
            hpTask_WriteVariablesList = args.TrObject as HPTask_WriteVariablesList;

            // On any result other than Done, the status bar shows the time and the result, and
            // only the three read buttons are re-enabled. The group's text boxes and write button
            // keep the state set before the task, until a later successful read.
            if (args.TrResult != TransactionResult.Done)
            {
                toolStripStatusLabel1.Text = String.Format("{1}->Ошибка при обмене данными: {0}.", args.TrResult, DateTime.Now);

                buttonReadFreq_1.Enabled = true;
                buttonReadFreq_2.Enabled = true;
                buttonRead_CurOut.Enabled = true;

                return;
            }

            if (hpTask_WriteVariablesList != null)
            {
                tempOutputControls = hpTask_WriteVariablesList.Tag as TextBox[];
            }

            // After a successful read, each box gets the formatted value of the variable at the
            // same index, up to the shorter of the two lists. With 6 boxes and 4 variables, for
            // example, boxes 5 and 6 keep their old text.
            if (hpTask_ReadVariablesList != null)
            {
                tempOutputControls = hpTask_ReadVariablesList.Tag as TextBox[];

                for (int nn = 0; nn < tempOutputControls.Length && nn < hpTask_ReadVariablesList.SlaveVariablesList.Count; nn++)
                {
                    tempOutputControls[nn].Text = hpTask_ReadVariablesList.SlaveVariablesList[nn].GetFormattedValue();
                }
            }

            // The Tag array is compared by reference with the three field arrays, so only the
            // buttons of the group that ran are re-enabled.
            if (tempOutputControls != null)
            {
                if (Object.ReferenceEquals(tempOutputControls, m_FreqOut_1_Values) == true)
                {
                    buttonWriteFreq_1.Enabled = true;
                    buttonReadFreq_1.Enabled = true;
                }

                if (Object.ReferenceEquals(tempOutputControls, m_FreqOut_2_Values) == true)
                {
                    buttonWriteFreq_2.Enabled = true;
                    buttonReadFreq_2.Enabled = true;
                }

                if (Object.ReferenceEquals(tempOutputControls, m_CurOut_1_Values) == true)
                {
                    buttonWrite_CurOut.Enabled = true;
                    buttonRead_CurOut.Enabled = true;
                }

                // Resets the whole group to white and enabled. This also clears the orange marks
                // left by a rejected write attempt.
                for (int nn = 0; nn < tempOutputControls.Length; nn ++)
                {
                    tempOutputControls[nn].BackColor = Color.White;

                    tempOutputControls[nn].Enabled = true;
                }
            }
        }

        /// <summary>
        /// Locks the group's controls, then forces a repaint with Invalidate and Update so the
        /// locked state is visible before the task is queued. Results come back only through the
        /// two callbacks, with m_FreqOut_1_Values as Tag. sender must be a Button, which holds for
        /// both the click wiring and timer1_Tick.
        /// </summary>
        private void buttonReadFreqOut1_Click(object sender, EventArgs e)
        {
            Button theButton = sender as Button;

            theButton.Enabled = false;
            for (int nn = 0; nn < this.m_FreqOut_1_Values.Length; nn++)
            {
                this.m_FreqOut_1_Values[nn].Enabled = false;
            }
            this.buttonWriteFreq_1.Enabled = false;

            this.Invalidate();
            this.Update();

            HighPriorityTask taskRead = new HPTask_ReadListOfVariables(m_slaveDeviceRef, null, null,
                m_slaveDeviceRef.m_FreqOut1_Settings, this.TransactionBeginEventInvoke, this.TransactionDoneEventInvoke,
                this.m_FreqOut_1_Values);
            this.m_slaveDeviceRef.AddTransactionTask(taskRead);
        }

        /// <summary>
        /// Same sequence as the first frequency read, for the second group and its own buttons and
        /// boxes.
        /// </summary>
        private void buttonReadFreqOut2_Click(object sender, EventArgs e)
        {
            Button theButton = sender as Button;

            theButton.Enabled = false;
            for (int nn = 0; nn < this.m_FreqOut_2_Values.Length; nn++)
            {
                this.m_FreqOut_2_Values[nn].Enabled = false;
            }
            this.buttonWriteFreq_2.Enabled = false;

            this.Invalidate();
            this.Update();

            HighPriorityTask taskRead = new HPTask_ReadListOfVariables(m_slaveDeviceRef, null, null,
                m_slaveDeviceRef.m_FreqOut2_Settings, this.TransactionBeginEventInvoke, this.TransactionDoneEventInvoke,
                this.m_FreqOut_2_Values);
            this.m_slaveDeviceRef.AddTransactionTask(taskRead);
        }

        /// <summary>
        /// Same sequence for the current group. This method is reachable only when
        /// m_CurrentOut_Settings is non-null: the tab is removed otherwise, and the timer checks
        /// it.
        /// </summary>
        private void buttonReadCurOut_Click(object sender, EventArgs e)
        {
            Button theButton = sender as Button;

            theButton.Enabled = false;
            for (int nn = 0; nn < this.m_CurOut_1_Values.Length; nn ++)
            {
                this.m_CurOut_1_Values[nn].Enabled = false;
            }
            this.buttonWrite_CurOut.Enabled = false;

            this.Invalidate();
            this.Update();

            HighPriorityTask taskRead = new HPTask_ReadListOfVariables(m_slaveDeviceRef, null, null,
                m_slaveDeviceRef.m_CurrentOut_Settings, 
                this.TransactionBeginEventInvoke, this.TransactionDoneEventInvoke, 
                this.m_CurOut_1_Values);
            this.m_slaveDeviceRef.AddTransactionTask(taskRead);
        }

        /// <summary>
        /// Validates all boxes of the first frequency group, then queues one write task for the
        /// whole group, or none at all.
        /// </summary>
        private void buttonWriteFreqOut1_Click(object sender, EventArgs e)
        {
            Button theButton = sender as Button;

            float tempFloatValue = 0.0f;
            int nInvalidEntries = 0;
            // One slot per text box. VariablesList of the group is indexed with the same nn, so it
            // must hold at least as many entries as there are boxes.
            KeyValuePair<ASlaveVariable, object>[] tempListToWrite = new KeyValuePair<ASlaveVariable, object>[m_FreqOut_1_Values.Length];

            for (int nn = 0; nn < m_FreqOut_1_Values.Length; nn++)
            {
                // Commas are turned into dots before an invariant-culture parse, so "12,5" and
                // "12.5" both give 12.5f. A thousands separator breaks the parse: "1,234.5"
                // becomes "1.234.5", and that box turns orange.
                if (Single.TryParse(m_FreqOut_1_Values[nn].Text.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                    System.Globalization.NumberFormatInfo.InvariantInfo, out tempFloatValue) == true)
                {
                    tempListToWrite[nn] = new KeyValuePair<ASlaveVariable, object>(m_slaveDeviceRef.m_FreqOut1_Settings.VariablesList[nn], tempFloatValue);
                    m_FreqOut_1_Values[nn].BackColor = Color.White;
                }
                else
                {
                    m_FreqOut_1_Values[nn].BackColor = Color.Orange;
                    nInvalidEntries++;
                }
            }

            // A single bad box blocks the write. Every bad box stays orange and the user gets a
            // message, and no task is queued.
            if (nInvalidEntries == 0)
            {
                // When the group has no password variable, no dialog appears. resultPassword stays
                // null and the user must confirm explicitly.
                ASlaveVariable varSecurityCode = this.m_slaveDeviceRef.m_FreqOut1_Settings.PasswordVariableForWriteGroup;

                string resultPassword = null;

                if (varSecurityCode != null)
                {
                    // The dialog receives one less than the password variable's DataSize.
                    // Cancelling leaves resultPassword null, which falls through to the Yes/No
                    // confirmation.
                    FormEnterPassword pwdDlg = new FormEnterPassword(varSecurityCode.DataSize - 1, null);

                    if (pwdDlg.ShowDialog() == DialogResult.OK)
                    {
                        resultPassword = pwdDlg.M_RetPassword;
                    }

                    // A form shown with ShowDialog is not disposed on close, so it is disposed
                    // here after its result is read.
                    pwdDlg.Dispose();
                }

                // Short-circuit: an entered password counts as confirmation, and the Yes/No box is
                // shown only when resultPassword is null. That box defaults to No.
                if (resultPassword != null ||
                MessageBox.Show("Данные готовы для записи. Записать?",
                "Требуется подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // The group's read and write buttons stay disabled until
                    // TransactionDoneEventImpl handles this task's completion.
                    theButton.Enabled = false;
                    this.buttonReadFreq_1.Enabled = false;

                    HighPriorityTask taskWrite = new HPTask_WriteVariablesList(this.m_slaveDeviceRef,
                        varSecurityCode, resultPassword, tempListToWrite,
                        this.TransactionBeginEventInvoke, this.TransactionDoneEventInvoke, 
                        this.m_FreqOut_1_Values);
                    this.m_slaveDeviceRef.AddTransactionTask(taskWrite);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Не все значения являются корректными");
            }
        }

        /// <summary>
        /// Same validation, password and confirmation flow as the first frequency write, against
        /// m_FreqOut2_Settings and the second group's controls.
        /// </summary>
        private void buttonWriteFreqOut2_Click(object sender, EventArgs e)
        {
            Button theButton = sender as Button;

            float tempFloatValue = 0.0f;
            int nInvalidEntries = 0;
            KeyValuePair<ASlaveVariable, object>[] tempListToWrite = new KeyValuePair<ASlaveVariable, object>[m_FreqOut_2_Values.Length];

            for (int nn = 0; nn < m_FreqOut_2_Values.Length; nn++)
            {
                if (Single.TryParse(m_FreqOut_2_Values[nn].Text.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                    System.Globalization.NumberFormatInfo.InvariantInfo, out tempFloatValue) == true)
                {
                    tempListToWrite[nn] = new KeyValuePair<ASlaveVariable, object>(m_slaveDeviceRef.m_FreqOut2_Settings.VariablesList[nn], tempFloatValue);
                    m_FreqOut_2_Values[nn].BackColor = Color.White;
                }
                else
                {
                    m_FreqOut_2_Values[nn].BackColor = Color.Orange;
                    nInvalidEntries++;
                }
            }

            if (nInvalidEntries == 0)
            {
                ASlaveVariable varSecurityCode = this.m_slaveDeviceRef.m_FreqOut2_Settings.PasswordVariableForWriteGroup;

                string resultPassword = null;

                if (varSecurityCode != null)
                {
                    FormEnterPassword pwdDlg = new FormEnterPassword(varSecurityCode.DataSize - 1, null);

                    if (pwdDlg.ShowDialog() == DialogResult.OK)
                    {
                        resultPassword = pwdDlg.M_RetPassword;
                    }

                    pwdDlg.Dispose();
                }

                if (resultPassword != null ||
                MessageBox.Show("Данные готовы для записи. Записать?",
                "Требуется подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    theButton.Enabled = false;
                    this.buttonReadFreq_2.Enabled = false;

                    HighPriorityTask taskWrite = new HPTask_WriteVariablesList(this.m_slaveDeviceRef,
                        varSecurityCode, resultPassword, tempListToWrite,
                        this.TransactionBeginEventInvoke, this.TransactionDoneEventInvoke, this.m_FreqOut_2_Values);
                    this.m_slaveDeviceRef.AddTransactionTask(taskWrite);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Не все значения являются корректными");
            }
        }

        /// <summary>
        /// Same validation and password steps as the frequency writes, for the current group.
        /// </summary>
        private void buttonWriteCurOut_Click(object sender, EventArgs e)
        {
            Button theButton = sender as Button;

            float tempFloatValue = 0.0f;
            int nInvalidEntries = 0;
            KeyValuePair<ASlaveVariable, object>[] tempListToWrite = new KeyValuePair<ASlaveVariable, object>[m_CurOut_1_Values.Length];

            for (int nn = 0; nn < m_CurOut_1_Values.Length; nn++)
            {
                if (Single.TryParse(m_CurOut_1_Values[nn].Text.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                    System.Globalization.NumberFormatInfo.InvariantInfo, out tempFloatValue) == true)
                {
                    tempListToWrite[nn] = new KeyValuePair<ASlaveVariable, object>(m_slaveDeviceRef.m_CurrentOut_Settings.VariablesList[nn], tempFloatValue);
                    m_CurOut_1_Values[nn].BackColor = Color.White;
                }
                else
                {
                    m_CurOut_1_Values[nn].BackColor = Color.Orange;
                    nInvalidEntries++;
                }
            }

            if (nInvalidEntries == 0)
            {
                ASlaveVariable varSecurityCode = this.m_slaveDeviceRef.m_CurrentOut_Settings.PasswordVariableForWriteGroup;

                string resultPassword = null;

                if (varSecurityCode != null)
                {
                    FormEnterPassword pwdDlg = new FormEnterPassword(varSecurityCode.DataSize - 1, null);

                    if (pwdDlg.ShowDialog() == DialogResult.OK)
                    {
                        resultPassword = pwdDlg.M_RetPassword;
                    }

                    pwdDlg.Dispose();
                }

                // Unlike the frequency writes, the Yes/No confirmation is shown here even after a
                // password was entered.
                if (MessageBox.Show("Данные готовы для записи. Записать?",
                "Требуется подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    theButton.Enabled = false;
                    this.buttonRead_CurOut.Enabled = false;

                    HighPriorityTask taskWrite = new HPTask_WriteVariablesList(this.m_slaveDeviceRef,
                        varSecurityCode, resultPassword, tempListToWrite,
                        this.TransactionBeginEventInvoke, this.TransactionDoneEventInvoke,
                        this.m_CurOut_1_Values);
                    this.m_slaveDeviceRef.AddTransactionTask(taskWrite);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Не все значения являются корректными");
            }
        }

        /// <summary>
        /// Stopping the timer first makes this a one-shot tick. The read handlers are then called
        /// directly with their buttons as sender, queuing up to three reads in order: frequency 1,
        /// frequency 2, then current if present.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            Timer theTimer = sender as Timer;
            theTimer.Stop();

            buttonReadFreqOut1_Click(this.buttonReadFreq_1, EventArgs.Empty);

            buttonReadFreqOut2_Click(this.buttonReadFreq_2, EventArgs.Empty);

            if(this.m_slaveDeviceRef.m_CurrentOut_Settings != null)
            {
                buttonReadCurOut_Click(this.buttonRead_CurOut, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Disposes the component container that holds the timer and tooltip, then lets the base
        /// Form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: three tabs, each with rows of labels and text boxes and a read and a
        /// write button, in a split container with Panel2 collapsed. It wires the Load, Click and
        /// Tick handlers and sets timer1 to 333 ms. The labels start as "label1" until Load renames
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.buttonWriteFreq_1 = new System.Windows.Forms.Button();
            this.buttonReadFreq_1 = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.textBox_18 = new System.Windows.Forms.TextBox();
            this.textBox_17 = new System.Windows.Forms.TextBox();
            this.textBox_16 = new System.Windows.Forms.TextBox();
            this.textBox_15 = new System.Windows.Forms.TextBox();
            this.textBox_14 = new System.Windows.Forms.TextBox();
            this.textBox_13 = new System.Windows.Forms.TextBox();
            this.textBox_12 = new System.Windows.Forms.TextBox();
            this.textBox_11 = new System.Windows.Forms.TextBox();
            this.label_18 = new System.Windows.Forms.Label();
            this.label_17 = new System.Windows.Forms.Label();
            this.label_16 = new System.Windows.Forms.Label();
            this.label_15 = new System.Windows.Forms.Label();
            this.label_14 = new System.Windows.Forms.Label();
            this.label_13 = new System.Windows.Forms.Label();
            this.label_12 = new System.Windows.Forms.Label();
            this.label_11 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.textBox_28 = new System.Windows.Forms.TextBox();
            this.textBox_27 = new System.Windows.Forms.TextBox();
            this.textBox_26 = new System.Windows.Forms.TextBox();
            this.textBox_25 = new System.Windows.Forms.TextBox();
            this.textBox_24 = new System.Windows.Forms.TextBox();
            this.textBox_23 = new System.Windows.Forms.TextBox();
            this.textBox_22 = new System.Windows.Forms.TextBox();
            this.textBox_21 = new System.Windows.Forms.TextBox();
            this.label_28 = new System.Windows.Forms.Label();
            this.label_27 = new System.Windows.Forms.Label();
            this.label_26 = new System.Windows.Forms.Label();
            this.label_25 = new System.Windows.Forms.Label();
            this.label_24 = new System.Windows.Forms.Label();
            this.label_23 = new System.Windows.Forms.Label();
            this.label_22 = new System.Windows.Forms.Label();
            this.label_21 = new System.Windows.Forms.Label();
            this.buttonWriteFreq_2 = new System.Windows.Forms.Button();
            this.buttonReadFreq_2 = new System.Windows.Forms.Button();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.textBox_36 = new System.Windows.Forms.TextBox();
            this.textBox_35 = new System.Windows.Forms.TextBox();
            this.textBox_34 = new System.Windows.Forms.TextBox();
            this.textBox_33 = new System.Windows.Forms.TextBox();
            this.textBox_32 = new System.Windows.Forms.TextBox();
            this.textBox_31 = new System.Windows.Forms.TextBox();
            this.label_36 = new System.Windows.Forms.Label();
            this.label_35 = new System.Windows.Forms.Label();
            this.label_34 = new System.Windows.Forms.Label();
            this.label_33 = new System.Windows.Forms.Label();
            this.label_32 = new System.Windows.Forms.Label();
            this.label_31 = new System.Windows.Forms.Label();
            this.buttonWrite_CurOut = new System.Windows.Forms.Button();
            this.buttonRead_CurOut = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 338);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(539, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(519, 17);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(133, 20);
            this.toolStripProgressBar1.Visible = false;
            // 
            // buttonWriteFreq_1
            // 
            this.buttonWriteFreq_1.Location = new System.Drawing.Point(141, 270);
            this.buttonWriteFreq_1.Margin = new System.Windows.Forms.Padding(4);
            this.buttonWriteFreq_1.Name = "buttonWriteFreq_1";
            this.buttonWriteFreq_1.Size = new System.Drawing.Size(115, 32);
            this.buttonWriteFreq_1.TabIndex = 1;
            this.buttonWriteFreq_1.Text = "Записать";
            this.buttonWriteFreq_1.UseVisualStyleBackColor = true;
            this.buttonWriteFreq_1.Click += new System.EventHandler(this.buttonWriteFreqOut1_Click);
            // 
            // buttonReadFreq_1
            // 
            this.buttonReadFreq_1.Location = new System.Drawing.Point(7, 270);
            this.buttonReadFreq_1.Margin = new System.Windows.Forms.Padding(4);
            this.buttonReadFreq_1.Name = "buttonReadFreq_1";
            this.buttonReadFreq_1.Size = new System.Drawing.Size(115, 32);
            this.buttonReadFreq_1.TabIndex = 0;
            this.buttonReadFreq_1.Text = "Считать";
            this.buttonReadFreq_1.UseVisualStyleBackColor = true;
            this.buttonReadFreq_1.Click += new System.EventHandler(this.buttonReadFreqOut1_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(4);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.tabControl1);
            this.splitContainer1.Panel2Collapsed = true;
            this.splitContainer1.Size = new System.Drawing.Size(539, 338);
            this.splitContainer1.SplitterDistance = 514;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 4;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(539, 338);
            this.tabControl1.TabIndex = 8;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.textBox_18);
            this.tabPage1.Controls.Add(this.textBox_17);
            this.tabPage1.Controls.Add(this.textBox_16);
            this.tabPage1.Controls.Add(this.textBox_15);
            this.tabPage1.Controls.Add(this.textBox_14);
            this.tabPage1.Controls.Add(this.textBox_13);
            this.tabPage1.Controls.Add(this.textBox_12);
            this.tabPage1.Controls.Add(this.textBox_11);
            this.tabPage1.Controls.Add(this.label_18);
            this.tabPage1.Controls.Add(this.label_17);
            this.tabPage1.Controls.Add(this.label_16);
            this.tabPage1.Controls.Add(this.label_15);
            this.tabPage1.Controls.Add(this.label_14);
            this.tabPage1.Controls.Add(this.label_13);
            this.tabPage1.Controls.Add(this.label_12);
            this.tabPage1.Controls.Add(this.label_11);
            this.tabPage1.Controls.Add(this.buttonReadFreq_1);
            this.tabPage1.Controls.Add(this.buttonWriteFreq_1);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(531, 309);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Частотный выход 1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // textBox_18
            // 
            this.textBox_18.Location = new System.Drawing.Point(422, 217);
            this.textBox_18.Name = "textBox_18";
            this.textBox_18.Size = new System.Drawing.Size(100, 23);
            this.textBox_18.TabIndex = 3;
            this.textBox_18.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_17
            // 
            this.textBox_17.Location = new System.Drawing.Point(422, 187);
            this.textBox_17.Name = "textBox_17";
            this.textBox_17.Size = new System.Drawing.Size(100, 23);
            this.textBox_17.TabIndex = 3;
            this.textBox_17.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_16
            // 
            this.textBox_16.Location = new System.Drawing.Point(422, 156);
            this.textBox_16.Name = "textBox_16";
            this.textBox_16.Size = new System.Drawing.Size(100, 23);
            this.textBox_16.TabIndex = 3;
            this.textBox_16.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_15
            // 
            this.textBox_15.Location = new System.Drawing.Point(422, 128);
            this.textBox_15.Name = "textBox_15";
            this.textBox_15.Size = new System.Drawing.Size(100, 23);
            this.textBox_15.TabIndex = 3;
            this.textBox_15.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_14
            // 
            this.textBox_14.Location = new System.Drawing.Point(422, 97);
            this.textBox_14.Name = "textBox_14";
            this.textBox_14.Size = new System.Drawing.Size(100, 23);
            this.textBox_14.TabIndex = 3;
            this.textBox_14.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_13
            // 
            this.textBox_13.Location = new System.Drawing.Point(422, 70);
            this.textBox_13.Name = "textBox_13";
            this.textBox_13.Size = new System.Drawing.Size(100, 23);
            this.textBox_13.TabIndex = 3;
            this.textBox_13.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_12
            // 
            this.textBox_12.Location = new System.Drawing.Point(422, 37);
            this.textBox_12.Name = "textBox_12";
            this.textBox_12.Size = new System.Drawing.Size(100, 23);
            this.textBox_12.TabIndex = 3;
            this.textBox_12.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_11
            // 
            this.textBox_11.Location = new System.Drawing.Point(422, 10);
            this.textBox_11.Name = "textBox_11";
            this.textBox_11.Size = new System.Drawing.Size(100, 23);
            this.textBox_11.TabIndex = 3;
            this.textBox_11.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label_18
            // 
            this.label_18.AutoSize = true;
            this.label_18.Location = new System.Drawing.Point(8, 220);
            this.label_18.Name = "label_18";
            this.label_18.Size = new System.Drawing.Size(46, 17);
            this.label_18.TabIndex = 2;
            this.label_18.Text = "label1";
            // 
            // label_17
            // 
            this.label_17.AutoSize = true;
            this.label_17.Location = new System.Drawing.Point(8, 190);
            this.label_17.Name = "label_17";
            this.label_17.Size = new System.Drawing.Size(46, 17);
            this.label_17.TabIndex = 2;
            this.label_17.Text = "label1";
            // 
            // label_16
            // 
            this.label_16.AutoSize = true;
            this.label_16.Location = new System.Drawing.Point(8, 159);
            this.label_16.Name = "label_16";
            this.label_16.Size = new System.Drawing.Size(46, 17);
            this.label_16.TabIndex = 2;
            this.label_16.Text = "label1";
            // 
            // label_15
            // 
            this.label_15.AutoSize = true;
            this.label_15.Location = new System.Drawing.Point(8, 131);
            this.label_15.Name = "label_15";
            this.label_15.Size = new System.Drawing.Size(46, 17);
            this.label_15.TabIndex = 2;
            this.label_15.Text = "label1";
            // 
            // label_14
            // 
            this.label_14.AutoSize = true;
            this.label_14.Location = new System.Drawing.Point(8, 100);
            this.label_14.Name = "label_14";
            this.label_14.Size = new System.Drawing.Size(46, 17);
            this.label_14.TabIndex = 2;
            this.label_14.Text = "label1";
            // 
            // label_13
            // 
            this.label_13.AutoSize = true;
            this.label_13.Location = new System.Drawing.Point(8, 73);
            this.label_13.Name = "label_13";
            this.label_13.Size = new System.Drawing.Size(46, 17);
            this.label_13.TabIndex = 2;
            this.label_13.Text = "label1";
            // 
            // label_12
            // 
            this.label_12.AutoSize = true;
            this.label_12.Location = new System.Drawing.Point(8, 40);
            this.label_12.Name = "label_12";
            this.label_12.Size = new System.Drawing.Size(46, 17);
            this.label_12.TabIndex = 2;
            this.label_12.Text = "label1";
            // 
            // label_11
            // 
            this.label_11.AutoSize = true;
            this.label_11.Location = new System.Drawing.Point(8, 13);
            this.label_11.Name = "label_11";
            this.label_11.Size = new System.Drawing.Size(46, 17);
            this.label_11.TabIndex = 2;
            this.label_11.Text = "label1";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.textBox_28);
            this.tabPage2.Controls.Add(this.textBox_27);
            this.tabPage2.Controls.Add(this.textBox_26);
            this.tabPage2.Controls.Add(this.textBox_25);
            this.tabPage2.Controls.Add(this.textBox_24);
            this.tabPage2.Controls.Add(this.textBox_23);
            this.tabPage2.Controls.Add(this.textBox_22);
            this.tabPage2.Controls.Add(this.textBox_21);
            this.tabPage2.Controls.Add(this.label_28);
            this.tabPage2.Controls.Add(this.label_27);
            this.tabPage2.Controls.Add(this.label_26);
            this.tabPage2.Controls.Add(this.label_25);
            this.tabPage2.Controls.Add(this.label_24);
            this.tabPage2.Controls.Add(this.label_23);
            this.tabPage2.Controls.Add(this.label_22);
            this.tabPage2.Controls.Add(this.label_21);
            this.tabPage2.Controls.Add(this.buttonWriteFreq_2);
            this.tabPage2.Controls.Add(this.buttonReadFreq_2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(531, 312);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Частотный выход 2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // textBox_28
            // 
            this.textBox_28.Location = new System.Drawing.Point(423, 218);
            this.textBox_28.Name = "textBox_28";
            this.textBox_28.Size = new System.Drawing.Size(100, 23);
            this.textBox_28.TabIndex = 12;
            this.textBox_28.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_27
            // 
            this.textBox_27.Location = new System.Drawing.Point(423, 187);
            this.textBox_27.Name = "textBox_27";
            this.textBox_27.Size = new System.Drawing.Size(100, 23);
            this.textBox_27.TabIndex = 13;
            this.textBox_27.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_26
            // 
            this.textBox_26.Location = new System.Drawing.Point(423, 157);
            this.textBox_26.Name = "textBox_26";
            this.textBox_26.Size = new System.Drawing.Size(100, 23);
            this.textBox_26.TabIndex = 14;
            this.textBox_26.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_25
            // 
            this.textBox_25.Location = new System.Drawing.Point(423, 127);
            this.textBox_25.Name = "textBox_25";
            this.textBox_25.Size = new System.Drawing.Size(100, 23);
            this.textBox_25.TabIndex = 15;
            this.textBox_25.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_24
            // 
            this.textBox_24.Location = new System.Drawing.Point(423, 98);
            this.textBox_24.Name = "textBox_24";
            this.textBox_24.Size = new System.Drawing.Size(100, 23);
            this.textBox_24.TabIndex = 16;
            this.textBox_24.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_23
            // 
            this.textBox_23.Location = new System.Drawing.Point(423, 69);
            this.textBox_23.Name = "textBox_23";
            this.textBox_23.Size = new System.Drawing.Size(100, 23);
            this.textBox_23.TabIndex = 17;
            this.textBox_23.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_22
            // 
            this.textBox_22.Location = new System.Drawing.Point(423, 40);
            this.textBox_22.Name = "textBox_22";
            this.textBox_22.Size = new System.Drawing.Size(100, 23);
            this.textBox_22.TabIndex = 18;
            this.textBox_22.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_21
            // 
            this.textBox_21.Location = new System.Drawing.Point(423, 11);
            this.textBox_21.Name = "textBox_21";
            this.textBox_21.Size = new System.Drawing.Size(100, 23);
            this.textBox_21.TabIndex = 19;
            this.textBox_21.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label_28
            // 
            this.label_28.AutoSize = true;
            this.label_28.Location = new System.Drawing.Point(8, 221);
            this.label_28.Name = "label_28";
            this.label_28.Size = new System.Drawing.Size(46, 17);
            this.label_28.TabIndex = 4;
            this.label_28.Text = "label1";
            // 
            // label_27
            // 
            this.label_27.AutoSize = true;
            this.label_27.Location = new System.Drawing.Point(8, 190);
            this.label_27.Name = "label_27";
            this.label_27.Size = new System.Drawing.Size(46, 17);
            this.label_27.TabIndex = 5;
            this.label_27.Text = "label1";
            // 
            // label_26
            // 
            this.label_26.AutoSize = true;
            this.label_26.Location = new System.Drawing.Point(8, 160);
            this.label_26.Name = "label_26";
            this.label_26.Size = new System.Drawing.Size(46, 17);
            this.label_26.TabIndex = 6;
            this.label_26.Text = "label1";
            // 
            // label_25
            // 
            this.label_25.AutoSize = true;
            this.label_25.Location = new System.Drawing.Point(8, 130);
            this.label_25.Name = "label_25";
            this.label_25.Size = new System.Drawing.Size(46, 17);
            this.label_25.TabIndex = 7;
            this.label_25.Text = "label1";
            // 
            // label_24
            // 
            this.label_24.AutoSize = true;
            this.label_24.Location = new System.Drawing.Point(8, 101);
            this.label_24.Name = "label_24";
            this.label_24.Size = new System.Drawing.Size(46, 17);
            this.label_24.TabIndex = 8;
            this.label_24.Text = "label1";
            // 
            // label_23
            // 
            this.label_23.AutoSize = true;
            this.label_23.Location = new System.Drawing.Point(8, 72);
            this.label_23.Name = "label_23";
            this.label_23.Size = new System.Drawing.Size(46, 17);
            this.label_23.TabIndex = 9;
            this.label_23.Text = "label1";
            // 
            // label_22
            // 
            this.label_22.AutoSize = true;
            this.label_22.Location = new System.Drawing.Point(8, 43);
            this.label_22.Name = "label_22";
            this.label_22.Size = new System.Drawing.Size(46, 17);
            this.label_22.TabIndex = 10;
            this.label_22.Text = "label1";
            // 
            // label_21
            // 
            this.label_21.AutoSize = true;
            this.label_21.Location = new System.Drawing.Point(8, 14);
            this.label_21.Name = "label_21";
            this.label_21.Size = new System.Drawing.Size(46, 17);
            this.label_21.TabIndex = 11;
            this.label_21.Text = "label1";
            // 
            // buttonWriteFreq_2
            // 
            this.buttonWriteFreq_2.Location = new System.Drawing.Point(155, 270);
            this.buttonWriteFreq_2.Margin = new System.Windows.Forms.Padding(4);
            this.buttonWriteFreq_2.Name = "buttonWriteFreq_2";
            this.buttonWriteFreq_2.Size = new System.Drawing.Size(115, 32);
            this.buttonWriteFreq_2.TabIndex = 1;
            this.buttonWriteFreq_2.Text = "Записать";
            this.buttonWriteFreq_2.UseVisualStyleBackColor = true;
            this.buttonWriteFreq_2.Click += new System.EventHandler(this.buttonWriteFreqOut2_Click);
            // 
            // buttonReadFreq_2
            // 
            this.buttonReadFreq_2.Location = new System.Drawing.Point(9, 270);
            this.buttonReadFreq_2.Margin = new System.Windows.Forms.Padding(4);
            this.buttonReadFreq_2.Name = "buttonReadFreq_2";
            this.buttonReadFreq_2.Size = new System.Drawing.Size(115, 32);
            this.buttonReadFreq_2.TabIndex = 0;
            this.buttonReadFreq_2.Text = "Считать";
            this.buttonReadFreq_2.UseVisualStyleBackColor = true;
            this.buttonReadFreq_2.Click += new System.EventHandler(this.buttonReadFreqOut2_Click);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.textBox_36);
            this.tabPage3.Controls.Add(this.textBox_35);
            this.tabPage3.Controls.Add(this.textBox_34);
            this.tabPage3.Controls.Add(this.textBox_33);
            this.tabPage3.Controls.Add(this.textBox_32);
            this.tabPage3.Controls.Add(this.textBox_31);
            this.tabPage3.Controls.Add(this.label_36);
            this.tabPage3.Controls.Add(this.label_35);
            this.tabPage3.Controls.Add(this.label_34);
            this.tabPage3.Controls.Add(this.label_33);
            this.tabPage3.Controls.Add(this.label_32);
            this.tabPage3.Controls.Add(this.label_31);
            this.tabPage3.Controls.Add(this.buttonWrite_CurOut);
            this.tabPage3.Controls.Add(this.buttonRead_CurOut);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(531, 312);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Токовый выход";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // textBox_36
            // 
            this.textBox_36.Location = new System.Drawing.Point(423, 159);
            this.textBox_36.Name = "textBox_36";
            this.textBox_36.Size = new System.Drawing.Size(100, 23);
            this.textBox_36.TabIndex = 30;
            this.textBox_36.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_35
            // 
            this.textBox_35.Location = new System.Drawing.Point(423, 129);
            this.textBox_35.Name = "textBox_35";
            this.textBox_35.Size = new System.Drawing.Size(100, 23);
            this.textBox_35.TabIndex = 31;
            this.textBox_35.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_34
            // 
            this.textBox_34.Location = new System.Drawing.Point(423, 100);
            this.textBox_34.Name = "textBox_34";
            this.textBox_34.Size = new System.Drawing.Size(100, 23);
            this.textBox_34.TabIndex = 32;
            this.textBox_34.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_33
            // 
            this.textBox_33.Location = new System.Drawing.Point(423, 71);
            this.textBox_33.Name = "textBox_33";
            this.textBox_33.Size = new System.Drawing.Size(100, 23);
            this.textBox_33.TabIndex = 33;
            this.textBox_33.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_32
            // 
            this.textBox_32.Location = new System.Drawing.Point(423, 42);
            this.textBox_32.Name = "textBox_32";
            this.textBox_32.Size = new System.Drawing.Size(100, 23);
            this.textBox_32.TabIndex = 34;
            this.textBox_32.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox_31
            // 
            this.textBox_31.Location = new System.Drawing.Point(423, 13);
            this.textBox_31.Name = "textBox_31";
            this.textBox_31.Size = new System.Drawing.Size(100, 23);
            this.textBox_31.TabIndex = 35;
            this.textBox_31.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label_36
            // 
            this.label_36.AutoSize = true;
            this.label_36.Location = new System.Drawing.Point(8, 159);
            this.label_36.Name = "label_36";
            this.label_36.Size = new System.Drawing.Size(46, 17);
            this.label_36.TabIndex = 22;
            this.label_36.Text = "label1";
            // 
            // label_35
            // 
            this.label_35.AutoSize = true;
            this.label_35.Location = new System.Drawing.Point(8, 129);
            this.label_35.Name = "label_35";
            this.label_35.Size = new System.Drawing.Size(46, 17);
            this.label_35.TabIndex = 23;
            this.label_35.Text = "label1";
            // 
            // label_34
            // 
            this.label_34.AutoSize = true;
            this.label_34.Location = new System.Drawing.Point(8, 100);
            this.label_34.Name = "label_34";
            this.label_34.Size = new System.Drawing.Size(46, 17);
            this.label_34.TabIndex = 24;
            this.label_34.Text = "label1";
            // 
            // label_33
            // 
            this.label_33.AutoSize = true;
            this.label_33.Location = new System.Drawing.Point(8, 71);
            this.label_33.Name = "label_33";
            this.label_33.Size = new System.Drawing.Size(46, 17);
            this.label_33.TabIndex = 25;
            this.label_33.Text = "label1";
            // 
            // label_32
            // 
            this.label_32.AutoSize = true;
            this.label_32.Location = new System.Drawing.Point(8, 42);
            this.label_32.Name = "label_32";
            this.label_32.Size = new System.Drawing.Size(46, 17);
            this.label_32.TabIndex = 26;
            this.label_32.Text = "label1";
            // 
            // label_31
            // 
            this.label_31.AutoSize = true;
            this.label_31.Location = new System.Drawing.Point(8, 13);
            this.label_31.Name = "label_31";
            this.label_31.Size = new System.Drawing.Size(46, 17);
            this.label_31.TabIndex = 27;
            this.label_31.Text = "label1";
            // 
            // buttonWrite_CurOut
            // 
            this.buttonWrite_CurOut.Location = new System.Drawing.Point(170, 261);
            this.buttonWrite_CurOut.Margin = new System.Windows.Forms.Padding(4);
            this.buttonWrite_CurOut.Name = "buttonWrite_CurOut";
            this.buttonWrite_CurOut.Size = new System.Drawing.Size(115, 32);
            this.buttonWrite_CurOut.TabIndex = 3;
            this.buttonWrite_CurOut.Text = "Записать";
            this.buttonWrite_CurOut.UseVisualStyleBackColor = true;
            this.buttonWrite_CurOut.Click += new System.EventHandler(this.buttonWriteCurOut_Click);
            // 
            // buttonRead_CurOut
            // 
            this.buttonRead_CurOut.Location = new System.Drawing.Point(24, 261);
            this.buttonRead_CurOut.Margin = new System.Windows.Forms.Padding(4);
            this.buttonRead_CurOut.Name = "buttonRead_CurOut";
            this.buttonRead_CurOut.Size = new System.Drawing.Size(115, 32);
            this.buttonRead_CurOut.TabIndex = 2;
            this.buttonRead_CurOut.Text = "Считать";
            this.buttonRead_CurOut.UseVisualStyleBackColor = true;
            this.buttonRead_CurOut.Click += new System.EventHandler(this.buttonReadCurOut_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 333;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "Подсказка";
            // 
            // FormEditSettings_BP20EpOuts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(539, 360);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormEditSettings_BP20EpOuts";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройка выходных сигналов";
            this.Load += new System.EventHandler(this.FormEditSettings_OutSignals_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
