/*
 * Runs a dialog that reads barometric-pressure settings from a BP-20 device and writes a new Pbar
 * value both to a device reached through it and to the BP-20 itself. Load builds a read task and
 * parks it in timer1.Tag; each tick queues the parked task on its device. The completion callback
 * then drives a chain of write tasks: enable transport, write Pbar to the relayed device, then
 * disable transport and write Pbar to the BP-20. Begin and done callbacks arrive on worker threads
 * and are marshalled to the UI thread before any control is touched. The stage flags, retry
 * counter and task fields are shared between the click handler and that callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GALDELIX.DataIO.SlaveDevices.UFG;

namespace GALDELIX.DataIO.SlaveDevices.UFG
{
    /// <summary>
    /// The attribute tags the form with a set of application flags, a caption and a description,
    /// with null as its last argument.
    /// </summary>
    [ASlaveDeviceInstrumentForm(SoftwareApplicationEnum.FirstTune |
                                SoftwareApplicationEnum.Calibrate |
                                SoftwareApplicationEnum.ResourceProvider |
                                SoftwareApplicationEnum.CommercialUser |
                                SoftwareApplicationEnum.SupportService |
                                SoftwareApplicationEnum.DeviceCheck,
                                "Настройка бар. давления",
                                "Настройка барометрического давления для UFG",
                                null)]

    internal class Device_BP20_EditForm_Pbar : Form
    {
        /// <summary>
        /// The BP-20 that every read and most writes go through; set only by the two-argument
        /// constructor.
        /// </summary>
        private Device_BP20_UFG_Ep m_Device_UFG_BP20;
        /// <summary>
        /// A device object created in Load, addressed through the BP-20 as its translator, that
        /// receives the Pbar write in the middle stage.
        /// </summary>
        private Device_UFG_Seva_Small m_Device_UFG_SevaSmall;
        
        // Флаг для отключения члена TransactionBeginEvent_AutoInvoke, TransactionDoneEvent_AutoInvoke
        private volatile bool mv_InvokeDisabled;

        /// <summary>
        /// Consecutive failures of the current write stage. It is reset to 0 on any successful
        /// completion and on the fallback disable-transport completion.
        /// </summary>
        private int m_CntOfWriteFailPasses;
        /// <summary>
        /// With pre-increment, three failures end a stage: counts 1 and 2 retry, count 3 stops.
        /// </summary>
        readonly int m_MaxCntOfWriteFail = 3;

        /// <summary>
        /// The three BP-20 variables read on open: ISP address, Pbar and the control register.
        /// </summary>
        private ASlaveVariable[] m_VarsToRead_1;

        private HPTask_ReadListOfVariables m_TaskReadSettingsFromBP20;
        private HPTask_WriteSingleVariable m_Task_EnableTransport;
        private HPTask_WriteSingleVariable m_Task_WritePbarToISP;
        /// <summary>
        /// Clears transport and writes Pbar to the BP-20 in one list task guarded by the
        /// write-group password.
        /// </summary>
        private HPTask_WriteVariablesList m_Task_DisableTransportAndWritePbarToBP20;
        /// <summary>
        /// Fallback used only after the relayed Pbar write has failed three times, so transport is
        /// turned off again.
        /// </summary>
        private HPTask_WriteSingleVariable m_Task_DisableTransport;

        /// <summary>
        /// Built once in Load and passed to every task, so one pair of handlers sees all
        /// completions.
        /// </summary>
        private TransactionBeginEventDLG trBeginCallback;
        private TransactionDoneEventDLG  trDoneCallback;

        /// <summary>
        /// Cached after the first successful password prompt, so later clicks on Apply do not ask
        /// again.
        /// </summary>
        private string m_LastPasswordStr;

        private VK_ZALLAZO_Ver8.FormMain m_mainFormRef;

        private bool m_FormClosing;

        private System.ComponentModel.IContainer components;
        private Timer timer1;
        private ToolTip toolTip1;
        private Label label1;
        private Label label2;
        private RadioButton radioButton_DI;
        private RadioButton radioButton_DA;
        private Button buttonAccept;
        private Label label3;
        private Label label4;
        private Button buttonClose;
        private TextBox textBox_Pbar_cur;
        private TextBox textBox_Pbar_new;
        private Label label_LastAction;

        #region --- Конструктор(ы) (1)
        public Device_BP20_EditForm_Pbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as cast yields null when the device is of another type, and Load then dereferences
        /// that field. swApplicable is not stored.
        /// </summary>
        public Device_BP20_EditForm_Pbar(SoftwareApplicationEnum swApplicable, SlaveDevice_v3 slaveDeviceRef)
            : this()
        {   
            this.m_Device_UFG_BP20 = slaveDeviceRef as Device_BP20_UFG_Ep;
        }
        #endregion

        private void FormEnableTransport_BP20_Load(object sender, EventArgs e)
        {
            if ( this.DesignMode )
                return;

            // The address 16 is only a starting value. Once the read completes, it is replaced by
            // the ISP address read from the BP-20.
            m_Device_UFG_SevaSmall = new Device_UFG_Seva_Small();
            m_Device_UFG_SevaSmall.Address = 16;
            m_Device_UFG_SevaSmall.TranslatorDevice = m_Device_UFG_BP20;
            m_Device_UFG_SevaSmall.SetMapOfParamsVersionToUse(m_Device_UFG_SevaSmall.UsedMapOfParamsVersion, m_Device_UFG_BP20.Applicable);

            trBeginCallback = new TransactionBeginEventDLG(TransactionBeginEvent_AutoInvoke);
            trDoneCallback = new TransactionDoneEventDLG(TransactionDoneEvent_AutoInvoke);

            // The order here matters only for the read task; the done handler checks the variables
            // individually.
            m_VarsToRead_1 = new ASlaveVariable[] { m_Device_UFG_BP20.Var_IspAddress, m_Device_UFG_BP20.Var_Pbar, m_Device_UFG_BP20.Var_CtrlReg };

            m_TaskReadSettingsFromBP20 = new HPTask_ReadListOfVariables(m_Device_UFG_BP20, m_VarsToRead_1, trBeginCallback, trDoneCallback, null);

            // Queuing is deferred to the first tick, 500 ms later, instead of being done inside
            // Load.
            timer1.Tag = m_TaskReadSettingsFromBP20;
            timer1.Start();
        }

        private void FormEnableTransport_BP20_FormClosing(object sender, FormClosingEventArgs e)
        {
        
        }

        /// <summary>
        /// Tag acts as a one-slot mailbox. A task is queued once because the timer stops first. A
        /// null Tag ends the dialog with OK. Any other object is ignored, and the timer keeps
        /// ticking.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            Timer timerRef = (Timer)sender;

            if (timerRef.Tag is HighPriorityTask)
            {
                timerRef.Stop();

                HighPriorityTask taskRef = (HighPriorityTask)timerRef.Tag;

                // Controls are locked only for the initial read. Write stages lock them in the
                // click handler.
                if (ReferenceEquals(timerRef.Tag, m_TaskReadSettingsFromBP20))
                {
                    label_LastAction.Text = "Чтение настроек из BP-20...";
                    buttonClose.Enabled = false;
                    buttonAccept.Enabled = false;
                    textBox_Pbar_new.ReadOnly = true;
                    radioButton_DA.Enabled = false;
                    radioButton_DI.Enabled = false;
                }

                // TaskSource is the device the task was built on. The read goes to the BP-20 and
                // the relayed Pbar write goes to the other device.
                taskRef.TaskSource.AddTransactionTask(taskRef);
                
                return;
            }

            // There are no specific pending tasks .Finish form execution...
            if (timerRef.Tag == null) 
            {
                timerRef.Stop();
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Invoke blocks the worker until the UI thread has run the handler again. The disposed and
        /// disabled checks are repeated on that second pass.
        /// </summary>
        private void TransactionBeginEvent_AutoInvoke(object sender, TransactionBeginEventArgs args)
        {
            if (this.Disposing || this.IsDisposed || mv_InvokeDisabled)
                return;

            if (this.InvokeRequired)
            {
                // This is a worker thread so delegate the task.
                if (!mv_InvokeDisabled)
                    this.Invoke(new TransactionBeginEventDLG(this.TransactionBeginEvent_AutoInvoke), new object[] { sender, args });
            }
            else
            {
                // This is the UI thread so perform the task.
                if (ReferenceEquals(args.TrObject, m_TaskReadSettingsFromBP20))
                {
                    label_LastAction.Text = "Чтение настроек из BP-20 начато";
                }
            }
        }

        /// <summary>
        /// Each completion is matched by reference against the task fields. At most one branch
        /// applies, and two flags decide the tail. tasksIsDone re-enables editing and writeResult
        /// resets the counter or reports final failure.
        /// </summary>
        private void TransactionDoneEvent_AutoInvoke(object sender, TransactionCompletedEventArgs args)
        {
            if (this.Disposing || this.IsDisposed || mv_InvokeDisabled)
                return;

            if (this.InvokeRequired)
            {
                // This is a worker thread so delegate the task.
                if (!mv_InvokeDisabled)
                    this.Invoke(new TransactionDoneEventDLG(this.TransactionDoneEvent_AutoInvoke), new object[] { sender, args });
            }
            else
            {
                // This is the UI thread so perform the task.
                if (ReferenceEquals(m_TaskReadSettingsFromBP20, args.TrObject ))
                {
                    buttonClose.Enabled = true;
                    // If either value failed to load, Close is enabled here. Because tasksIsDone
                    // stays true, Accept and the new-value box are still enabled below.
                    if( m_Device_UFG_BP20.Var_IspAddress.IsLoaded && m_Device_UFG_BP20.Var_Pbar.IsLoaded )
                    {
                        int n = m_Device_UFG_BP20.Var_IspAddress.GetAsInt32;

                        // The cast keeps the low 16 bits; for example, 70000 becomes 4464.
                        m_Device_UFG_SevaSmall.Address = (ushort)n;

                        // Bit 0x08 of the control register selects the sensor type. A value of
                        // 0x04 gives 0 and selects absolute, while 0x0C gives 0x08 and selects
                        // gauge.
                        bool absPressBool = (m_Device_UFG_BP20.Var_CtrlReg.GetAsInt32 & 0x08) == 0x00;
                        if(absPressBool)
                            this.radioButton_DA.Checked = true;
                        else
                            this.radioButton_DI.Checked = true;

                        textBox_Pbar_cur.Text = m_Device_UFG_BP20.Var_Pbar.GetFormattedValue();
                        textBox_Pbar_new.Text = m_Device_UFG_BP20.Var_Pbar.GetFormattedValue();

                        textBox_Pbar_new.ReadOnly = false;
                        this.buttonAccept.Enabled = true;

                        label_LastAction.Text = "Настройки считаны";
                    }
                }

                bool tasksIsDone = true;
                bool writeResult = true;

                // Stage 1. On success, the relayed device joins the BP-20 scheduler and its Pbar
                // write is parked in the timer, so it is queued 500 ms later.
                if (ReferenceEquals(m_Task_EnableTransport, args.TrObject ))
                {
                    writeResult = m_Device_UFG_BP20.Var_EnableTransport.IsWrited;

                    if (writeResult)
                    {
                        tasksIsDone = false;

                        label_LastAction.Text = "Выполнено операций: 1 из 3-х...";

                        m_Device_UFG_BP20.PacketShedulerRef.AddSlaveDevice_Begin(m_Device_UFG_SevaSmall);
                        timer1.Tag = m_Task_WritePbarToISP;
                        timer1.Start();
                    }
                    else if (++m_CntOfWriteFailPasses < m_MaxCntOfWriteFail)
                    {
                        m_Device_UFG_BP20.AddTransactionTask(m_Task_EnableTransport);
                    }
                }

                // Stage 2. Failures retry on the relayed device. After the third failure,
                // transport is switched off, and the tail below also shows the failure message.
                if (ReferenceEquals(m_Task_WritePbarToISP, args.TrObject))
                {
                    writeResult = m_Device_UFG_SevaSmall.Settings_Pbar_MPa.IsWrited;

                    if (writeResult)
                    {
                        tasksIsDone = false;

                        label_LastAction.Text = "Выполнено операций: 2 из 3-х...";
    
                        m_Device_UFG_BP20.AddTransactionTask(m_Task_DisableTransportAndWritePbarToBP20);
                    }
                    else
                    {
                        m_CntOfWriteFailPasses++;
                        if (m_CntOfWriteFailPasses < m_MaxCntOfWriteFail)
                        {
                            m_Device_UFG_SevaSmall.AddTransactionTask(m_Task_WritePbarToISP);
                        }
                        else
                        {
                            m_Device_UFG_BP20.AddTransactionTask(m_Task_DisableTransport);
                        }
                    }
                }

                // Stage 3 succeeds only if both Pbar and the transport flag report written. A null
                // Tag then makes the next tick close the form with OK.
                if (ReferenceEquals(m_Task_DisableTransportAndWritePbarToBP20, args.TrObject))
                {
                    writeResult = m_Device_UFG_BP20.Var_Pbar.IsWrited && m_Device_UFG_BP20.Var_EnableTransport.IsWrited;

                    if (writeResult)
                    {
                        tasksIsDone = true;

                        m_CntOfWriteFailPasses = 0;
                        label_LastAction.Text = "Переход на новое Рбар выполнен";
                        // Removing the relayed device mirrors the add in stage 1, on both the
                        // success path and the fallback path.
                        m_Device_UFG_BP20.PacketShedulerRef.RemoveSlaveDevice_Begin(m_Device_UFG_SevaSmall);
                        timer1.Tag = null;
                        timer1.Start();
                    }
                    else if (++m_CntOfWriteFailPasses < m_MaxCntOfWriteFail)
                    {
                        m_Device_UFG_BP20.AddTransactionTask(m_Task_DisableTransportAndWritePbarToBP20);
                    }
                }

                // The fallback completes whatever the write result. writeResult stays true here,
                // so the counter is reset below and no second message appears.
                if (ReferenceEquals(m_Task_DisableTransport, args.TrObject))
                {
                    tasksIsDone = true;

                    m_CntOfWriteFailPasses = 0;
                    label_LastAction.Text = "Переход на новое Рбар не выполнен";
                    m_Device_UFG_BP20.PacketShedulerRef.RemoveSlaveDevice_Begin(m_Device_UFG_SevaSmall);
                }

                if (tasksIsDone)
                {
                    buttonClose.Enabled = true;
                    buttonAccept.Enabled = true;
                    textBox_Pbar_new.ReadOnly = false;
                }

                // If stage 1 or stage 3 fails three times, the message is shown without a further
                // task being queued.
                if (writeResult)
                {
                    m_CntOfWriteFailPasses = 0;
                }
                else if (m_CntOfWriteFailPasses >= m_MaxCntOfWriteFail)
                {
                    // None keeps the dialog open after the failure message.
                    this.DialogResult = DialogResult.None;

                    label_LastAction.Text = null;
                    MessageBox.Show(@"Переход на новое Рбар не выполнен");
                }
            }
        }

        public void SetFormMainRef(VK_ZALLAZO_Ver8.FormMain mainFormRef)
        {
            this.m_mainFormRef = mainFormRef;
        }

        /// <summary>
        /// The four tasks are rebuilt on every confirmed click with the parsed value and the cached
        /// password. Only stage 1 is queued here, and the done handler chains the rest.
        /// </summary>
        private void buttonAccept_Click(object sender, EventArgs e)
        {
            float newPbarValue = 0.0f;
            bool valuesError_h = false;

            // Разбор новых значений
            valuesError_h = !float.TryParse(textBox_Pbar_new.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float, 
                    System.Globalization.NumberFormatInfo.InvariantInfo, out newPbarValue);

            bool cancelCloseByPass = false;
            // Отправка пароля
            if (m_Device_UFG_BP20.Var_EnableTransport.PasswordVariableForWriteGroup != null && m_LastPasswordStr == null )
            {
                // The prompt appears only when the transport variable has a write-group password
                // and none is cached yet.
                GALDELIX.Dialogs.FormEnterPassword fep = new GALDELIX.Dialogs.FormEnterPassword( 20, null );
                if (fep.ShowDialog() == DialogResult.OK)
                {
                    m_LastPasswordStr = fep.M_RetPassword;
                }
                else
                {
                    cancelCloseByPass = true;
                }
             }

            // Ошибка в новом значении или отмена выполнения задачи из за неправильного пароля
            if (valuesError_h || cancelCloseByPass)
            {
                // A parse error or a cancelled prompt leaves the form open and queues nothing.
                this.DialogResult = DialogResult.None;
                label_LastAction.Text = null;
                MessageBox.Show(@"Новое значение не передано в устройство");

                return;
            }
            
            // The enable task writes the key at index 1 of the transport variable's value map,
            // while both disable paths write the key at index 0.
            m_Task_EnableTransport = new HPTask_WriteSingleVariable(m_Device_UFG_BP20,
                                                                m_Device_UFG_BP20.Var_EnableTransport,
                                                                m_Device_UFG_BP20.Var_EnableTransport.ValuesMap.Keys[1],
                                                                m_LastPasswordStr,
                                                                trBeginCallback, trDoneCallback, null);

            m_Task_WritePbarToISP = new HPTask_WriteSingleVariable(m_Device_UFG_SevaSmall,
                                                                m_Device_UFG_SevaSmall.Settings_Pbar_MPa,
                                                                newPbarValue,
                                                                null,
                                                                trBeginCallback, trDoneCallback, null);


            m_Task_DisableTransportAndWritePbarToBP20 = new HPTask_WriteVariablesList(m_Device_UFG_BP20,
                                                                m_Device_UFG_BP20.Var_EnableTransport.PasswordVariableForWriteGroup,
                                                                m_LastPasswordStr,
                                                                new List<KeyValuePair<ASlaveVariable, Object>>()
                                                                {
                                                                    new KeyValuePair<ASlaveVariable, Object>(m_Device_UFG_BP20.Var_EnableTransport, m_Device_UFG_BP20.Var_EnableTransport.ValuesMap.Keys[0]),
                                                                    new KeyValuePair<ASlaveVariable, Object>(m_Device_UFG_BP20.Var_Pbar,            newPbarValue)
                                                                },
                                                                trBeginCallback, trDoneCallback, null);
            
            m_Task_DisableTransport = new HPTask_WriteSingleVariable(m_Device_UFG_BP20,
                                                                m_Device_UFG_BP20.Var_EnableTransport,
                                                                m_Device_UFG_BP20.Var_EnableTransport.ValuesMap.Keys[0],
                                                                m_LastPasswordStr,
                                                                trBeginCallback, trDoneCallback, null);

            // The default button is No, so pressing Enter at the question does not start the
            // writes.
            if (MessageBox.Show("Передать новые значения в прибор?", "Необходимо подтверждение",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                label_LastAction.Text = "Переход на новое значение Рбар...";
                buttonClose.Enabled = false;
                buttonAccept.Enabled = false;
                textBox_Pbar_new.ReadOnly = true;
                radioButton_DA.Enabled = false;
                radioButton_DI.Enabled = false;

                m_Device_UFG_BP20.AddTransactionTask(m_Task_EnableTransport);
            }
            else
            { 
                label_LastAction.Text = "Запись нового значения не выполнена";
            }
        }

        /// <summary>
        /// Disposes the container that owns timer1 and toolTip1, then the form's own resources.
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
        /// The timer's 500 ms interval is the delay between parking a task and queuing it. Close
        /// carries DialogResult.Cancel and is the CancelButton, so Esc cancels whenever Close is
        /// enabled. The borderless form is pinned to 625×230.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new Label();
            this.timer1 = new Timer(this.components);
            this.toolTip1 = new ToolTip(this.components);
            this.label2 = new Label();
            this.radioButton_DA = new RadioButton();
            this.radioButton_DI = new RadioButton();
            this.buttonAccept = new Button();
            this.label3 = new Label();
            this.label4 = new Label();
            this.buttonClose = new Button();
            this.textBox_Pbar_cur = new TextBox();
            this.textBox_Pbar_new = new TextBox();
            this.label_LastAction = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 100);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(274, 24);
            this.label1.TabIndex = 32;
            this.label1.Text = "Текущее значение Рбар, МПа";
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ToolTipIcon = ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "Подсказка";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 142);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(255, 24);
            this.label2.TabIndex = 32;
            this.label2.Text = "Новое значение Рбар, МПа";
            // 
            // radioButton_DA
            // 
            this.radioButton_DA.AutoSize = true;
            this.radioButton_DA.Enabled = false;
            this.radioButton_DA.Location = new System.Drawing.Point(251, 55);
            this.radioButton_DA.Name = "radioButton_DA";
            this.radioButton_DA.Size = new System.Drawing.Size(67, 28);
            this.radioButton_DA.TabIndex = 0;
            this.radioButton_DA.TabStop = true;
            this.radioButton_DA.Text = "Абс.";
            this.radioButton_DA.UseVisualStyleBackColor = true;
            // 
            // radioButton_DI
            // 
            this.radioButton_DI.AutoSize = true;
            this.radioButton_DI.Enabled = false;
            this.radioButton_DI.Location = new System.Drawing.Point(340, 55);
            this.radioButton_DI.Name = "radioButton_DI";
            this.radioButton_DI.Size = new System.Drawing.Size(90, 28);
            this.radioButton_DI.TabIndex = 0;
            this.radioButton_DI.TabStop = true;
            this.radioButton_DI.Text = "Избыт.";
            this.radioButton_DI.UseVisualStyleBackColor = true;
            // 
            // buttonAccept
            // 
            this.buttonAccept.Enabled = false;
            this.buttonAccept.Location = new System.Drawing.Point(476, 163);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(137, 53);
            this.buttonAccept.TabIndex = 34;
            this.buttonAccept.Text = "Применить";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 57);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(217, 24);
            this.label3.TabIndex = 35;
            this.label3.Text = "Тип датчика давления:";
            // 
            // label4
            // 
            this.label4.Dock = DockStyle.Top;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(625, 35);
            this.label4.TabIndex = 36;
            this.label4.Text = "Настройка барометрического давления для UFG";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(476, 99);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(137, 53);
            this.buttonClose.TabIndex = 34;
            this.buttonClose.Text = "Закрыть";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // textBox_Pbar_cur
            // 
            this.textBox_Pbar_cur.Location = new System.Drawing.Point(305, 97);
            this.textBox_Pbar_cur.Name = "textBox_Pbar_cur";
            this.textBox_Pbar_cur.ReadOnly = true;
            this.textBox_Pbar_cur.Size = new System.Drawing.Size(125, 29);
            this.textBox_Pbar_cur.TabIndex = 37;
            // 
            // textBox_Pbar_new
            // 
            this.textBox_Pbar_new.Location = new System.Drawing.Point(305, 139);
            this.textBox_Pbar_new.Name = "textBox_Pbar_new";
            this.textBox_Pbar_new.ReadOnly = true;
            this.textBox_Pbar_new.Size = new System.Drawing.Size(125, 29);
            this.textBox_Pbar_new.TabIndex = 37;
            // 
            // label_LastAction
            // 
            this.label_LastAction.AutoSize = true;
            this.label_LastAction.Location = new System.Drawing.Point(11, 195);
            this.label_LastAction.Name = "label_LastAction";
            this.label_LastAction.Size = new System.Drawing.Size(100, 24);
            this.label_LastAction.TabIndex = 38;
            this.label_LastAction.Text = "Операция";
            // 
            // Device_BP20_EditForm_Pbar
            // 
            this.AcceptButton = this.buttonAccept;
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(625, 230);
            this.Controls.Add(this.label_LastAction);
            this.Controls.Add(this.textBox_Pbar_new);
            this.Controls.Add(this.textBox_Pbar_cur);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.radioButton_DI);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.radioButton_DA);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(6);
            this.MaximumSize = new System.Drawing.Size(625, 230);
            this.MinimumSize = new System.Drawing.Size(625, 230);
            this.Name = "Device_BP20_EditForm_Pbar";
            this.Opacity = 0.9D;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormClosing += new FormClosingEventHandler(this.FormEnableTransport_BP20_FormClosing);
            this.Load += new EventHandler(this.FormEnableTransport_BP20_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
