/*
 * Collects the device parameters that can be both read and written, optionally refreshes their
 * values from the device, and writes them to a semicolon-separated text file. On load, the timer's
 * first tick, with a null Tag, scans the device's variable map. The save button then starts either
 * a device-report task or a read-list task. Their completion callbacks chain into each other and
 * finally into SaveValues. While the read task runs, the timer is reused to poll its progress.
 * Transaction callbacks are marshalled to the UI thread with Invoke and are gated by a volatile
 * flag that is cleared only when closing actually proceeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GALDELIX.DataIO.SlaveDevices
{
    [ASlaveDeviceInstrumentForm(SoftwareApplicationEnum.FirstTune | SoftwareApplicationEnum.Calibrate | SoftwareApplicationEnum.ResourceProvider | SoftwareApplicationEnum.SupportService,
        "Сохранение настроек (текст)", "Сохранение значений параметров прибора")]
    partial class FormLoadSaveDeviceValues_v2 : Form
    {
        /// <summary>
        /// Stays CommercialUser when the parameterless constructor is used; the two-argument
        /// constructor replaces it.
        /// </summary>
        private SoftwareApplicationEnum m_swApplicable = SoftwareApplicationEnum.CommercialUser;
        /// <summary>Ссылка на устройство, настройки которого сохраняем или загружаем</summary>
        private SlaveDevice_v3 m_slaveDeviceRef;
        /// <summary>Доступные для чтения и записи параметры</summary>
        private IList<ASlaveVariable> m_RWVariables_ForRead;
        /// <summary>Задача чтения всех текущий значений параметров</summary>
        private HPTask_ReadListOfVariables m_ReadVarsTask;
        /// <summary>Задача извлечения сведений об устройстве</summary>
        private HPTask_DeviceReport m_DeviceReportTask;

        /// <summary>Сведения об устройстве (для сохранения их в файл)</summary>
        private HPTask_DeviceReport m_DeviceReport;
        /// <summary>Разрешение для работы обработчиков событий</summary>
        volatile bool mv_InvokeEnabled = true;


        /// <summary>
        /// Only builds the controls; m_slaveDeviceRef stays null, and Form_Load returns before
        /// touching the device only in DesignMode.
        /// </summary>
        public FormLoadSaveDeviceValues_v2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so the controls exist before the device reference, later used by
        /// Form_Load, the scan and every task, is stored.
        /// </summary>
        public FormLoadSaveDeviceValues_v2(SoftwareApplicationEnum swApplicable, SlaveDevice_v3 slaveDeviceRef)
            : this()
        {
            m_swApplicable = swApplicable;
            m_slaveDeviceRef = slaveDeviceRef;
        }

        /// <summary>Извлечь только возможные для чтения и записи параметры</summary>
        /// <param name="device">Ссылка на исходное устройство</param>
        /// <returns></returns>
        private static IList<ASlaveVariable> GetRWVariables_ForRead(SlaveDevice_v3 device)
        {
            // Works in two passes over the same collections. The first counts qualifying variables
            // and the second fills a list with capacity count+5. When nothing qualifies it returns
            // null, not an empty list. Example: two of three non-grouped variables plus one of
            // four grouped ones are read-write, so the count is 3, the capacity is 8, and the list
            // holds the two non-grouped variables followed by the grouped one.
            List<ASlaveVariable> tmpList = null;

            //------------------------------------------------------------------
            //определение параметров:
            //групповые и не групповые параметра должены быть отмечены
            int varsCount = 0;
            // A null NonGrpVariables or GroupsOfVariables collection is skipped, so it adds
            // nothing rather than throwing.
            if (device.NonGrpVariables != null)
            {
                for (int ii = 0; ii < device.NonGrpVariables.Count; ii++)
                {
                    if (device.NonGrpVariables[ii].CanRead && device.NonGrpVariables[ii].CanWrite)
                    {
                        varsCount++;
                    }
                }
            }
            if (device.GroupsOfVariables != null)
            {
                for (int ii = 0; ii < device.GroupsOfVariables.Count; ii++)
                {
                    // VariablesCount bounds the index into VariablesList, so both must agree for
                    // each group.
                    for (int jj = 0; jj < device.GroupsOfVariables[ii].VariablesCount; jj++)
                    {
                        if (device.GroupsOfVariables[ii].VariablesList[jj].CanRead && device.GroupsOfVariables[ii].VariablesList[jj].CanWrite)
                        {
                            varsCount++;
                        }
                    }
                }
            }
            //------------------------------------------------------------------
            //определение параметров
            if (varsCount != 0)
            {
                // Non-grouped variables are added first, then each group's in order; this order
                // becomes the row order of the saved file.
                tmpList = new List<ASlaveVariable>(varsCount + 5);
                if (device.NonGrpVariables != null)
                {
                    for (int ii = 0; ii < device.NonGrpVariables.Count; ii++)
                    {
                        if (device.NonGrpVariables[ii].CanRead && device.NonGrpVariables[ii].CanWrite)
                        {
                            tmpList.Add(device.NonGrpVariables[ii]);
                        }
                    }
                }
                if (device.GroupsOfVariables != null)
                {
                    for (int ii = 0; ii < device.GroupsOfVariables.Count; ii++)
                    {
                        for (int jj = 0; jj < device.GroupsOfVariables[ii].VariablesCount; jj++)
                        {
                            if (device.GroupsOfVariables[ii].VariablesList[jj].CanRead && device.GroupsOfVariables[ii].VariablesList[jj].CanWrite)
                            {
                                tmpList.Add(device.GroupsOfVariables[ii].VariablesList[jj]);
                            }
                        }
                    }
                }
            }
            //------------------------------------------------------------------
            //возвращаем подходящие параметры
            return tmpList;
        }

        /// <summary>
        /// The Tag selects the mode. A null Tag is the one-shot scan started by Form_Load, whose
        /// timer is stopped on the first tick so the scan runs once after the form shows. A
        /// HPTask_ReadListOfVariables Tag, set by buttonSaveInfo_Click, makes each tick poll that
        /// task's progress.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            Timer timer = (Timer)sender;
            if (timer.Tag == null)
            {
                //запрошено сканирование параметров устройства
                timer.Stop();

                //получить список параметров и запросить текущие их значения
                m_RWVariables_ForRead = GetRWVariables_ForRead(m_slaveDeviceRef);
                // A null list from the scan counts as 0, which leaves the save button disabled, as
                // Form_Load left it.
                int count = m_RWVariables_ForRead != null ? m_RWVariables_ForRead.Count : 0;
                label2.Text = count.ToString();
                if (count > 0)
                {
                    //подходящие параметры есть
                    buttonSaveInfo.Enabled = true;
                    toolStripStatusLabel1.Text = null;
                }
                else
                {
                    toolStripStatusLabel1.Text = "Нет подходящих параметров";
                }
            }

            if (timer.Tag is HPTask_ReadListOfVariables)
            {
                HPTask_ReadListOfVariables taskRead = (HPTask_ReadListOfVariables)timer.Tag;
                toolStripStatusLabel1.Text = "Чтение значений..." + "(" + taskRead.Progress100 + "%)";
                // The bar is shown only strictly between 0 and 100: at 45 it shows 45, while at 0
                // or 100 it is hidden.
                if (taskRead.Progress100 > 0 && taskRead.Progress100 < 100)
                {
                    toolStripProgressBar1.Value = taskRead.Progress100;
                    if (toolStripProgressBar1.Visible == false)
                        toolStripProgressBar1.Visible = true;
                }
                else
                {
                    if (toolStripProgressBar1.Visible != false)
                        toolStripProgressBar1.Visible = false;
                }
            }
        }

        private void Form_Load(object sender, EventArgs e)
        {
            if (this.DesignMode)
                return;
            // The save button stays disabled until the first timer tick has counted suitable
            // parameters.
            toolStripStatusLabel1.Text = "Сканирование карты параметров...";
            buttonSaveInfo.Enabled = false;
            timer1.Start();

            //если у устройства есть эта функция, то разрешим пользователью добавлять эту информацию
            checkBox_AddDeviceInfo.Enabled = (m_slaveDeviceRef.MyFeaturesFlags & FeaturesFlagsEnum.HasDeviceInfoReport) != 0;
            if (checkBox_AddDeviceInfo.Enabled)
            {
                checkBox_AddDeviceInfo.Checked = true;
            }
            // On the first save the values are always read before writing. checkBox1 is unlocked
            // only when a read task finishes, in TransactionDoneEvent_AutoInvoke.
            checkBox1.Checked = true;
            checkBox1.Enabled = false;
        }

        /// <summary>Обработчик событий, что начали действия по обмену с устройством</summary>
        private void TransactionBeginEvent_AutoInvoke(object sender, TransactionBeginEventArgs args)
        {
            // Cleared in FormClosing once closing proceeds, so late callbacks no longer touch
            // controls.
            if (!mv_InvokeEnabled)
                return;
            if (this.InvokeRequired)
            {
                // Invoke blocks the calling thread until this same method runs again on the UI
                // thread, where InvokeRequired is false.
                this.Invoke(new TransactionBeginEventDLG(TransactionBeginEvent_AutoInvoke), new object[] { sender, args });
            }
            else
            {
                if (toolStripProgressBar1.Visible == false)
                {
                    toolStripProgressBar1.Visible = true;
                }

                // Each cast yields null for other task types. If several match, the later
                // assignment below wins. When the task's Tag is not a DataGridViewRow, only the
                // progress bar is affected.
                HPTask_WriteVariablesList taskForWrite = args.TrObject as HPTask_WriteVariablesList;
                HPTask_ReadListOfVariables taskReadList = args.TrObject as HPTask_ReadListOfVariables;
                HPTask_ReadSingleVariable tsakReadOne = args.TrObject as HPTask_ReadSingleVariable;
                DataGridViewRow rowVariables = null;
                if (taskReadList != null)
                    rowVariables = taskReadList.Tag as DataGridViewRow;
                if (tsakReadOne != null)
                    rowVariables = tsakReadOne.Tag as DataGridViewRow;
                if (taskForWrite != null)
                    rowVariables = taskForWrite.Tag as DataGridViewRow;
                if (rowVariables != null)
                {
                    rowVariables.Cells[1].Style.BackColor = Color.Gray;
                    if (taskForWrite != null)
                    {
                        rowVariables.Cells[1].Value = "Запись...";
                        // Index is zero-based, so the first row is reported as number 1.
                        toolStripStatusLabel1.Text = "Запись параметров №" + (rowVariables.Index + 1).ToString();
                    }
                    else
                    {
                        rowVariables.Cells[1].Value = "Чтение...";
                        toolStripStatusLabel1.Text = "Запрос параметров №" + (rowVariables.Index + 1).ToString();
                    }
                }
            }

        }

        /// <summary>Обработчик событий, что закончили действия по обмену с устройством</summary>
        private void TransactionDoneEvent_AutoInvoke(object sender, TransactionCompletedEventArgs args)
        {
            if (!mv_InvokeEnabled)
                return;
            if (this.InvokeRequired)
            {
                this.Invoke(new TransactionDoneEventDLG(TransactionDoneEvent_AutoInvoke), new object[]{ sender, args });
            }
            else
            {
                bool isKnowTransaction = false;

                //=================================
                if (object.ReferenceEquals(m_ReadVarsTask, args.TrObject))
                {
                    // Stopping the timer and clearing its Tag ends progress polling and lets
                    // FormClosing proceed. Unlocking checkBox1 lets later saves skip reading.
                    isKnowTransaction = true;
                    timer1.Stop();
                    timer1.Tag = null;
                    toolStripProgressBar1.Visible = false;
                    checkBox1.Enabled = true;
                    // The file is written only when every variable was read; otherwise the user
                    // gets a message and no file is created.
                    if (m_ReadVarsTask.AllVariablesIsReaded)
                    {
                        toolStripStatusLabel1.Text = "Все параметры считаны";
                        SaveValues();
                    }
                    else
                    {
                        toolStripStatusLabel1.Text = "Считаны не все параметры";
                        MessageBox.Show("Считаны не все параметры");
                    }
                    buttonSaveInfo.Enabled = true;

                }

                if (object.ReferenceEquals(args.TrObject, m_DeviceReportTask))
                {
                    //задача - запрос сведений об устройстве
                    isKnowTransaction = true;
                    // On success the click handler is re-entered with null EventArgs. The null
                    // makes it skip the report request and start the read task, so the report is
                    // followed by the values and then the file. The button stays disabled
                    // throughout.
                    if (m_DeviceReportTask.LastTransactionResult == TransactionResult.Done)
                    {
                        //сведения получены - далее читаем значения параметров и сохраняем
                        buttonSaveInfo_Click(buttonSaveInfo, null);
                    }
                    else
                    {
                        MessageBox.Show("Ошибка получения сведений об устройстве");
                        buttonSaveInfo.Enabled = true;
                    }
                }

                //=================================
                if (!isKnowTransaction)
                {
                    // Any transaction matching neither stored task reference only changes the
                    // status text.
                    toolStripStatusLabel1.Text = "Неидентифицированная транзакция";
                }
            }            
        }

        /// <summary>
        /// With checkBox1 checked, values are read first (preceded by the device report when that
        /// box is checked and the click is real). Unchecked, the file is written at once from the
        /// values already held.
        /// </summary>
        private void buttonSaveInfo_Click(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                //---запрос параметров устройства
                buttonSaveInfo.Enabled = false;
                //проверка на необходимость запроса сведений об устройстве:
                if (checkBox_AddDeviceInfo.Checked && e != null)
                {
                    //запрос сведений об устройстве
                    m_DeviceReportTask = m_slaveDeviceRef.GetDeviceReportTask(TransactionBeginEvent_AutoInvoke, TransactionDoneEvent_AutoInvoke, null);
                    // The task is kept in a field because the done handler recognises it by
                    // reference.
                    m_DeviceReportTask.Start();
                }
                else
                {
                    //запуск запроса значений параметров
                    m_ReadVarsTask = new HPTask_ReadListOfVariables(m_slaveDeviceRef, m_RWVariables_ForRead, TransactionBeginEvent_AutoInvoke, TransactionDoneEvent_AutoInvoke);
                    //Тэг таймера
                    timer1.Tag = m_ReadVarsTask;
                    // Lowered from the designer's 500 ms for smoother progress; the Tag set above
                    // routes ticks to the progress branch.
                    timer1.Interval = 200;
                    timer1.Start();
                    // The timer is already running, so FormClosing treats the read as in progress
                    // from the moment the task starts.
                    m_ReadVarsTask.Start();
                }
            }
            else
            {
                SaveValues();
            }
        }

        #region Вспомогательные методы

        /// <summary>
        /// While the timer runs, either the initial scan is pending or a read is in progress.
        /// Closing is then refused and a break is requested. The user must close again after the
        /// done callback stops the timer. The invoke flag is cleared only on the closing that goes
        /// through.
        /// </summary>
        private void FormLoadSaveDeviceValues_v2_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (timer1.Enabled == true)
            {
                toolStripStatusLabel1.Text = "Подготовка к закрытию формы...";
                if (m_ReadVarsTask != null)
                {
                    m_ReadVarsTask.RequestBreak();
                }
                e.Cancel = true;
            }
            else
            {
                mv_InvokeEnabled = false;
            }
        }

        /// <summary>Запись значений параметров в файл</summary>
        private void SaveValues()
        {
            // A cancelled dialog writes nothing and leaves no trace.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                System.IO.StreamWriter sw = null;
                try
                {
                    Encoding txtFileEncoding;
                    // FilterIndex is 1-based: 1 selects UTF-8, 2 selects Encoding.Default (the
                    // system ANSI code page), and any other value falls back to UTF-16.
                    switch (saveFileDialog1.FilterIndex)
                    {
                        default: txtFileEncoding = Encoding.Unicode; break;
                        case 1: txtFileEncoding = Encoding.UTF8; break;
                        case 2: txtFileEncoding = Encoding.Default; break;
                    }
                    // The false argument overwrites an existing file rather than appending to it.
                    sw = new System.IO.StreamWriter(saveFileDialog1.FileName, false, txtFileEncoding);
                    //информация времени
                    DateTime localAndUTC_Time = DateTime.UtcNow;
                    // A single UtcNow capture is printed both converted and raw, so both stamps
                    // describe the same instant.
                    sw.WriteLine("Дата/время (лок.): {0}. Дата/время (UTC): {1}", localAndUTC_Time.ToLocalTime(), localAndUTC_Time);
                    sw.WriteLine();

                    //если есть, то сведения об устройстве
                    if (checkBox_AddDeviceInfo.Checked && m_DeviceReportTask != null && m_DeviceReportTask.LastTransactionResult == TransactionResult.Done &&
                        m_DeviceReportTask.ServerIdValues != null)
                    {
                        // ServerIdValues is two-dimensional: each row holds a name in column 0 and
                        // a value in column 1, and GetLength(0) gives the number of rows.
                        for (int ii = 0; ii < m_DeviceReportTask.ServerIdValues.GetLength(0); ii++)
                        {
                            sw.WriteLine("{0}: {1}", m_DeviceReportTask.ServerIdValues[ii, 0], m_DeviceReportTask.ServerIdValues[ii, 1]);
                        }
                    }
                    else
                    {
                        // Used when the report was not requested, failed or returned no values.
                        sw.WriteLine("Устройство: {0}. Адрес: {1}. Карта параметров: {2}",
                            m_slaveDeviceRef.DeviceName, m_slaveDeviceRef.Address, m_slaveDeviceRef.UsedMapOfParamsVersion);
                    }
                    sw.WriteLine();

                    //+вычисление хэша
                    string writeAdditionalInformation = string.Empty;
                    if (checkBox_AddHashForValues.Checked)
                    {
                        //вычисление хэша (контрольной суммы)
                        ASlaveVariable[] variablesArray = m_RWVariables_ForRead.ToArray();
                        // Array.Sort(keys, items) reorders the variables by LinearBeginAddress, so
                        // the CRC does not depend on list order. The file rows below keep the
                        // unsorted order.
                        uint[] keysArray_VarAddr = new uint[m_RWVariables_ForRead.Count];
                        for (int ii = 0; ii < variablesArray.Length; ii++)
                        {
                            keysArray_VarAddr[ii] = variablesArray[ii].LinearBeginAddress;
                        }
                        Array.Sort(keysArray_VarAddr, variablesArray);

                        GALDELIX.Hash.CalculatorCRC32 CRC32Calc = new GALDELIX.Hash.CalculatorCRC32();
                        int rawValueLen = 0;
                        // The 128-byte buffer is reused for every variable. When ExportAsRAW
                        // outputs a non-null array, that array is hashed instead, using the same
                        // returned length.
                        byte[] rawValueBuf = new byte[128];
                        byte[] rawValueExtra;
                        for (int ii = 0; ii < variablesArray.Length; ii++)
                        {
                            rawValueLen = variablesArray[ii].ExportAsRAW(rawValueBuf, 0, out rawValueExtra);
                            CRC32Calc.UpdateCRC(rawValueExtra ?? rawValueBuf, 0, rawValueLen);
                        }
                        // X8 pads to eight uppercase hex digits, e.g. 0x0000ABCD.
                        writeAdditionalInformation = writeAdditionalInformation + ". Контрольная сумма (CRC32): 0x" + CRC32Calc.CRC32.ToString("X8");
                    }

                    //всего параметров
                    sw.WriteLine("Всего значений: {0}" + writeAdditionalInformation, m_RWVariables_ForRead.Count);
                    // This line and the next form the header; the data rows follow.
                    sw.WriteLine();

                    //Прочитанные значения
                    //заголовок
                    sw.WriteLine("Номер;Сегмент:Адрес;Тип данных;Параметр;Значение");

                    // Row numbers start at 0 and are padded to four digits. LinearBeginAddress is
                    // split into its high 16 bits as the segment and its low 16 bits as the
                    // address, e.g. 0x00021A30 becomes 0002:1A30.
                    for (int ii = 0; ii < m_RWVariables_ForRead.Count; ii++)
                    {
                        sw.WriteLine("{0:D4};{1:X4}:{2:X4};{3};{4};{5}", ii,
                            ((m_RWVariables_ForRead[ii].LinearBeginAddress >> 16) & 0xFFFF),
                            m_RWVariables_ForRead[ii].LinearBeginAddress & 0xFFFF,
                            m_RWVariables_ForRead[ii].DataTypeStr,
                            m_RWVariables_ForRead[ii].Name,
                            m_RWVariables_ForRead[ii].GetFormattedValue());
                    }

                    // Setting sw to null after closing stops finally from closing it twice. After
                    // an exception, finally closes the partly written file.
                    sw.Close();
                    sw = null;
                }
                catch (Exception ex)
                {
                    // Errors are shown to the user and not rethrown, so the caller continues
                    // normally.
                    MessageBox.Show(ex.Message, "Ошибка при сохранении файла", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                finally
                {
                    if (sw != null)
                        sw.Close();
                }
            }
        }
        #endregion
    }
}
