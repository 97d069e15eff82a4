/*
 * Lists a device's groups and variables that are both readable and writable in a grid. It reads
 * their values from the device row by row, saves them to a file, loads a file back into per-row
 * write packs, and writes those packs to the device row by row. Reading and writing are chains of
 * transaction tasks queued on m_slaveDeviceRef. Each button handler queues only the task for row
 * 0, and TransactionDoneEventImpl queues the next row's task when the previous one completes,
 * finding each task's grid row through its Tag. The Invoke wrappers pass the device's begin and
 * done callbacks to the form's thread before the Impl methods touch any control. Handlers share
 * m_DeviceReport, which a read fills and save and load use for binding, and buttonWriteConfig.Tag,
 * which load fills and write consumes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace GALDELIX.DataIO.SlaveDevices
{
    /// <summary>
    /// Экранная форма для сохранения/загрузки настроек
    /// </summary>
    [ASlaveDeviceInstrumentForm(
            SoftwareApplicationEnum.FirstTune | SoftwareApplicationEnum.Calibrate | SoftwareApplicationEnum.ResourceProvider | SoftwareApplicationEnum.SupportService,
            "Загрузка/сохранение настроек", "Загрузка/сохранение значений параметров прибора")]
    internal partial class FormLoadSaveDeviceValues : Form
    {
        /// <summary>
        /// Ссылка на устройство для конфигурирования
        /// </summary>
        SlaveDevice_v3 m_slaveDeviceRef;
        /// <summary>
        /// Отчет об устройстве из считанных параметров
        /// </summary>
        HPTask_DeviceReport m_DeviceReport;

        /// <summary>
        /// Какой тип приложения запросил диалог. 
        /// </summary>
        SoftwareApplicationEnum m_swApplicable = SoftwareApplicationEnum.CommercialUser;

        /// <summary>
        /// Переменная пароля, который необходимо ввести для записи
        /// </summary>
        ASlaveVariable m_CurPwdVar;
        /// <summary>
        /// Строка пароля, введенного пользователем
        /// </summary>
        string m_CurPwdStr;

        /// <summary>
        /// Конструктор формы – использовать на этапах отладки
        /// </summary>
        public FormLoadSaveDeviceValues()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Конструктор формы – это тот что нужен
        /// </summary>
        /// <param name="slaveDeviceRef">Устройство для конфигурирования</param>
        /// <param name="swApplicable">Тип приложения, запросившего диалог</param>
        public FormLoadSaveDeviceValues(SoftwareApplicationEnum swApplicable, SlaveDevice_v3 slaveDeviceRef)
            : this()
        {
            m_swApplicable = swApplicable;
            // Form_Load reads this reference without a null check, so the form must be built with
            // this constructor before it is shown.
            m_slaveDeviceRef = slaveDeviceRef;
        }

        /// <summary>
        /// Инициализация содержимого формы – создает список переменных для просмотра
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="e">Данные события</param>
        private void Form_Load(object sender, EventArgs e)
        {
            // Both binding check boxes depend only on the device advertising a device info report.
            // After a read, TransactionDoneEventImpl narrows the serial-number box further to
            // reports with a non-empty serial number.
            checkBoxBindBackupBySerialNum.Enabled = (m_slaveDeviceRef.MyFeaturesFlags & FeaturesFlagsEnum.HasDeviceInfoReport) == FeaturesFlagsEnum.HasDeviceInfoReport;
            checkBoxBindBackupByFWver.Enabled = (m_slaveDeviceRef.MyFeaturesFlags & FeaturesFlagsEnum.HasDeviceInfoReport) == FeaturesFlagsEnum.HasDeviceInfoReport;

            Int32 curRowNdx = 0;
            // The grid is rebuilt from scratch. Each row's Tag holds its group or variable, and
            // every later handler uses that Tag to go from a row to the object to read or write.
            dataGridView1.Rows.Clear();
            if (m_slaveDeviceRef.GroupsOfVariables != null) {
                for (Int32 i = 0; i < m_slaveDeviceRef.GroupsOfVariables.Count; ++i) {
                    // A group gets a row only when it is both readable and writable; any other
                    // group is never read or written by this form.
                    if ((m_slaveDeviceRef.GroupsOfVariables[i].CanWrite) && (m_slaveDeviceRef.GroupsOfVariables[i].CanRead)) {
                        // Path segments are separated by null characters and are shown with
                        // slashes instead, so a path stored as "A\0B" displays as "A/B".
                        curRowNdx = dataGridView1.Rows.Add(m_slaveDeviceRef.GroupsOfVariables[i].GroupPath.Replace('\0', '/'));
                        dataGridView1.Rows[curRowNdx].Tag = m_slaveDeviceRef.GroupsOfVariables[i];
                        // Row headers are numbered from 1, so row index 0 shows "1". Only group
                        // rows get a number.
                        dataGridView1.Rows[curRowNdx].HeaderCell.Value = (curRowNdx + 1).ToString();
                    }
                }
            }
            if (m_slaveDeviceRef.NonGrpVariables != null) {
                foreach (ASlaveVariable var in m_slaveDeviceRef.NonGrpVariables) {
                    // Ungrouped variables use the same read-and-write filter, but their rows get
                    // no header number.
                    if ((var.CanWrite) && (var.CanRead)) {
                        curRowNdx = dataGridView1.Rows.Add(var.Name);
                        dataGridView1.Rows[curRowNdx].Tag = var;
                    }
                }
            }

            // Save and write stay disabled until a read completes or a file is loaded. The binding
            // group box stays disabled until a read completes.
            groupBox1.Enabled = false;
            buttonSaveInfo.Enabled = false;
            buttonWriteConfig.Enabled = false;
        }

        /// <summary>
        /// Дополнительно слушать ответы устройства
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="args">Данные о начале транзакции</param>
        void TransactionBeginEventInvoke(object sender, TransactionBeginEventArgs args)
        {
            // Invoke runs TransactionBeginEventImpl on the thread that owns the form and blocks
            // the caller until it returns, so controls are touched only from that thread, whatever
            // thread raises the event.
            var invArgs = new TransactionBeginEventDLG(TransactionBeginEventImpl);
            Object[] Args = { sender, args };
            Invoke(invArgs, Args);
        }

        /// <summary>
        /// Дополнительно слушать ответы устройства
        /// </summary>
        /// <param name="sender">Источник события</param>
        /// <param name="args">Данные о завершении транзакции</param>
        void TransactionDoneEventInvoke(object sender, TransactionCompletedEventArgs args)
        {
            // Same pattern as the begin wrapper: the done handler always runs on the form's
            // thread, and the caller waits for it.
            var invArgs = new TransactionDoneEventDLG(TransactionDoneEventImpl);
            Object[] Args = { sender, args };
            Invoke(invArgs, Args);
        }

        void TransactionBeginEventImpl(object sender, TransactionBeginEventArgs args)
        {
            // The progress bar is shown on the first transaction and hidden again only when a read
            // chain finishes.
            if (!toolStripProgressBar1.Visible) {
                toolStripProgressBar1.Visible = true;
            }

            DataGridViewRow row = null;

            // Only the three task types that carry a grid row in their Tag are recognised. Any
            // other task, such as the device report, leaves row null and changes only the progress
            // bar.
            HPTask_WriteVariablesList writeVarsList = args.TrObject as HPTask_WriteVariablesList;
            HPTask_ReadListOfVariables readVars = args.TrObject as HPTask_ReadListOfVariables;
            HPTask_ReadSingleVariable readVar = args.TrObject as HPTask_ReadSingleVariable;

            if (readVars != null) {
                row = readVars.Tag as DataGridViewRow;
            }
            if (readVar != null) {
                row = readVar.Tag as DataGridViewRow;
            }
            if (writeVarsList != null) {
                row = writeVarsList.Tag as DataGridViewRow;
            }

            if (row != null) {
                // Cell 1 is ColumnState. Gray marks the row whose transaction is in progress.
                row.Cells[1].Style.BackColor = Color.Gray;
                if (writeVarsList != null) {
                    row.Cells[1].Value = "Запись...";
                    toolStripStatusLabel1.Text = "Запись параметров №" + (row.Index + 1).ToString();
                }
                else {
                    row.Cells[1].Value = "Чтение...";
                    toolStripStatusLabel1.Text = "Запрос параметров №" + (row.Index + 1).ToString();
                }
            }
        }

        void TransactionDoneEventImpl(object sender, TransactionCompletedEventArgs args)
        {
            // Completion is handled in three ways. A device report starts the read chain. A read
            // result advances the read chain. A write result advances the write chain.
            toolStripStatusLabel1.Text = "Запрос выполнен";

            HPTask_ReadListOfVariables readVar = args.TrObject as HPTask_ReadListOfVariables;
            HPTask_ReadSingleVariable readSingleVar = args.TrObject as HPTask_ReadSingleVariable;
            HPTask_DeviceReport devReport = args.TrObject as HPTask_DeviceReport;
            // This branch runs after the read button when the device supports reports. It keeps
            // the report for file binding and then queues the read of row 0. With an empty grid,
            // control goes to the else branch instead, where no row is found.
            if (devReport != null && dataGridView1.RowCount != 0) {
                m_DeviceReport = devReport;
                checkBoxBindBackupBySerialNum.Enabled = devReport != null && !String.IsNullOrEmpty(devReport.DeviceSerialNum);

                // Row 0 holds either a group, read as a list, or a single variable, read alone.
                // Any other Tag queues nothing.
                GroupOfVariables gr1 = dataGridView1.Rows[0].Tag as GroupOfVariables;
                ASlaveVariable sv1 = dataGridView1.Rows[0].Tag as ASlaveVariable;
                HighPriorityTask task = null;
                if (gr1 != null) {
                    task = new HPTask_ReadListOfVariables(m_slaveDeviceRef, null, null, gr1, TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[0]);
                }
                else
                    if (sv1 != null) {
                        task = new HPTask_ReadSingleVariable(m_slaveDeviceRef, sv1, TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[0]);
                    }
                if (task != null) {
                    m_slaveDeviceRef.AddTransactionTask(task);
                    // Returning here leaves the row reads to later completions of this same
                    // handler.
                    return;
                }
            }
            else {
                DataGridViewRow row = null;
                // A read task's Tag is the grid row it was created for; it is the link back to the
                // table.
                if (readVar != null) {
                    row = readVar.Tag as DataGridViewRow;
                }
                if (readSingleVar != null) {
                    row = readSingleVar.Tag as DataGridViewRow;
                }
                if (row != null) {
                    Int32 nNdxOfRowToRead = -1;
                    // Progress uses integer division on the finished row's index. For example,
                    // index 4 of 10 rows gives 4*100/10 = 40.
                    toolStripProgressBar1.Value = (row.Index * 100 / dataGridView1.RowCount);
                    // Done marks the row green as read. Any other result marks it red, and the
                    // chain still continues with the next row.
                    row.Cells[1].Value = args.TrResult == TransactionResult.Done ? "Считано" : "Ошибка чтения";
                    row.Cells[1].Style.BackColor = args.TrResult == TransactionResult.Done ? Color.LimeGreen : Color.Red;
                    // If the finished row lies above the first visible row or below the visible
                    // range, the grid scrolls so that row becomes the first visible one.
                    if ((row.Index < dataGridView1.FirstDisplayedScrollingRowIndex) ||
                        (row.Index > dataGridView1.FirstDisplayedScrollingRowIndex + dataGridView1.DisplayedRowCount(false))) {
                        dataGridView1.FirstDisplayedScrollingRowIndex = row.Index;
                    }
                    toolStripStatusLabel1.Text = "Запрос параметров №" + (row.Index + 1).ToString();

                    // Searches forward from the finished row for the next row whose Tag is a group
                    // or a variable to read.
                    for (Int32 i = row.Index + 1; i < dataGridView1.RowCount; i++) {
                        if (dataGridView1.Rows[i].Tag is GroupOfVariables || dataGridView1.Rows[i].Tag is ASlaveVariable) {
                            nNdxOfRowToRead = i;
                            break;
                        }
                    }

                    // The search starts at row.Index + 1, which is at least 1, so any found row
                    // gives a positive index and -1 means none was left.
                    if (nNdxOfRowToRead > 0) {
                        GroupOfVariables gr1 = dataGridView1.Rows[nNdxOfRowToRead].Tag as GroupOfVariables;
                        ASlaveVariable sv1 = dataGridView1.Rows[nNdxOfRowToRead].Tag as ASlaveVariable;
                        
                        if (gr1 != null) {
                            HighPriorityTask task = new HPTask_ReadListOfVariables(m_slaveDeviceRef, null, null, gr1, TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[nNdxOfRowToRead]);
                            m_slaveDeviceRef.AddTransactionTask(task);
                        }
                        else if (sv1 != null) {
                            HighPriorityTask task = new HPTask_ReadSingleVariable(m_slaveDeviceRef, sv1, TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[nNdxOfRowToRead]);
                            m_slaveDeviceRef.AddTransactionTask(task);
                        }
                        else {
                            toolStripStatusLabel1.Text = "Ошибка алгоритма: тип запрашиваемых данных неизвестен";
                        }
                        // After queuing, the chain continues when this new task completes.
                        return;
                    }
                    // End of the read chain: saving and binding options become available. The
                    // write button stays disabled until a file is loaded.
                    toolStripProgressBar1.Visible = false;
                    toolStripStatusLabel1.Text = "Чтение данных завершено";
                    groupBox1.Enabled = true;
                    buttonReadConfig.Enabled = true;
                    buttonSaveInfo.Enabled = true;
                    return;
                }

                HPTask_WriteVariablesList writeVarsList = args.TrObject as HPTask_WriteVariablesList;
                // Reached for write completions, and for any task that is neither a read nor a
                // report, in which case row stays null.
                if (writeVarsList != null)
                    row = writeVarsList.Tag as DataGridViewRow;
                Int32 nNdxOfRowToWrite = -1;
                if (row != null) {
                    // The next row to write is the one after the finished row. On the last row it
                    // stays -1, which ends the chain.
                    if (row.Index + 1 < dataGridView1.RowCount)
                        nNdxOfRowToWrite = row.Index + 1;

                    // The cell shows processed against original pair counts, for example "Записано
                    // 3 из 5" when 3 of 5 pairs were handled.
                    if (args.TrResult == TransactionResult.Done) {
                        // Пометить окошко в строке
                        row.Cells[1].Value = String.Format("Записано {0} из {1}", writeVarsList.ToWriteVarsAndValues_Processed.Count, writeVarsList.ToWriteVarsAndValues_Origin.Count);
                        row.Cells[1].Style.BackColor = Color.LimeGreen;
                        toolStripStatusLabel1.Text = "Записано \"" + row.Cells[0].Value.ToString() + "\"";
                    }
                    else {
                        // A failed write is marked magenta, but the chain still moves on to the
                        // next row.
                        row.Cells[1].Value = "СБОЙ";
                        row.Cells[1].Style.BackColor = Color.Magenta;
                    }
                }

                // These are the packs built by buttonLoadConfig_Click, one per grid row, so pack i
                // belongs to row i.
                var arrToWrite = buttonWriteConfig.Tag as List<List<KeyValuePair<ASlaveVariable, Object>>>;
                if (arrToWrite != null && nNdxOfRowToWrite > 0 && nNdxOfRowToWrite < arrToWrite.Count) {
                    // A null pack belongs to a row whose Tag was neither group nor variable when
                    // the file was loaded, and it stops the chain with a message.
                    if (arrToWrite[nNdxOfRowToWrite] != null) {
                        GroupOfVariables gr1 = arrToWrite == null ? null : dataGridView1.Rows[nNdxOfRowToWrite].Tag as GroupOfVariables;
                        ASlaveVariable sv1 = arrToWrite == null ? null : dataGridView1.Rows[nNdxOfRowToWrite].Tag as ASlaveVariable;
                        // The password comes from the group itself or, for a variable, from its
                        // owner group. A null result means the row is written without asking.
                        var pwdExpectVar = gr1 != null ? gr1.PasswordVariableForWriteGroup :
                                                        (sv1 != null && sv1.OwnerGroup != null ? sv1.OwnerGroup.PasswordVariableForWriteGroup : null);
                        string pwdStr = null;
                        if (pwdExpectVar != null) {
                            // The password field length is at least 4: DataSize 2 gives 4,
                            // DataSize 8 gives 8. If the dialog is cancelled, pwdStr stays null
                            // and the write is still queued.
                            GALDELIX.Dialogs.FormEnterPassword frmPwd = new GALDELIX.Dialogs.FormEnterPassword((Int32)(pwdExpectVar.DataSize < 4 ? 4 : pwdExpectVar.DataSize), String.Format("Введите пароль для записи данных (строка №{0})", nNdxOfRowToWrite));
                            if (frmPwd.ShowDialog() == DialogResult.OK) {
                                pwdStr = frmPwd.M_RetPassword;
                            }
                        }
                        HPTask_WriteVariablesList task = new HPTask_WriteVariablesList(m_slaveDeviceRef, pwdExpectVar, pwdStr, arrToWrite[nNdxOfRowToWrite], TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[nNdxOfRowToWrite]);
                        m_slaveDeviceRef.AddTransactionTask(task);
                        return;
                    }
                    else {
                        MessageBox.Show("Нет данных для записи");
                        return;
                    }
                }

                // Shown when no next row is left to write, which ends the write chain.
                toolStripStatusLabel1.Text = "Данные записаны";
            }
        }

        /// <summary>
        /// Кнопка чтения настроек из прибора в таблицу
        /// </summary>
        /// <param name="sender">Нажатая кнопка</param>
        /// <param name="e">Данные события</param>
        private void button1_Click(object sender, EventArgs e)
        {
            Button btnSender = sender as Button;

            // With no rows there is nothing to read, and no button state changes.
            if (dataGridView1.RowCount == 0)
                return;

            buttonWriteConfig.Enabled = false;
            for (Int32 i = 0; i < dataGridView1.RowCount; i++) {
                // Every row is reset to queued in orange before the chain starts, so leftover
                // results from earlier reads or loads are cleared.
                dataGridView1[ColumnState.Index, i].Value = "В очереди";
                dataGridView1[ColumnState.Index, i].Style.BackColor = Color.DarkOrange;
            }

            // The old report is dropped so that saving or loading cannot bind to it. A new one
            // arrives only if the device supports reports.
            m_DeviceReport = null;

            // Read, save and binding stay disabled until the read chain reaches its last row in
            // TransactionDoneEventImpl.
            btnSender.Enabled = false;
            groupBox1.Enabled = false;
            buttonSaveInfo.Enabled = false;

            // When reports are supported, the report is requested first and its completion starts
            // the row reads. Otherwise row 0 is read directly.
            if ((m_slaveDeviceRef.MyFeaturesFlags & FeaturesFlagsEnum.HasDeviceInfoReport) == FeaturesFlagsEnum.HasDeviceInfoReport) {
                var task = m_slaveDeviceRef.GetDeviceReportTask(TransactionBeginEventInvoke, TransactionDoneEventInvoke, null);
                m_slaveDeviceRef.AddTransactionTask(task);
            }
            else {
                GroupOfVariables gr1 = dataGridView1.Rows[0].Tag as GroupOfVariables;
                ASlaveVariable sv1 = dataGridView1.Rows[0].Tag as ASlaveVariable;
                if (gr1 != null) {
                    HighPriorityTask task = new HPTask_ReadListOfVariables(m_slaveDeviceRef, null, null, gr1, TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[0]);
                    m_slaveDeviceRef.AddTransactionTask(task);
                }
                else
                    if (sv1 != null) {
                        HighPriorityTask task = new HPTask_ReadSingleVariable(m_slaveDeviceRef, sv1, TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[0]);
                        m_slaveDeviceRef.AddTransactionTask(task);
                    }
            }
        }

        /// <summary>
        /// Сохранить считанные значения параметров в файл
        /// </summary>
        /// <param name="sender">Нажатая кнопка</param>
        /// <param name="e">Данные события</param>
        private void buttonSaveInfo_Click(object sender, EventArgs e)
        {
            string fileName = null;

            // A cancelled dialog leaves fileName null, which takes the cancelled path at the end.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK) {
                fileName = saveFileDialog1.FileName;
            }

            if (fileName != null) {
                // Serial and firmware binding apply only when a report was read in this session
                // and the matching box is checked; otherwise null is passed.
                string bindSerial = m_DeviceReport != null && checkBoxBindBackupBySerialNum.Checked ? m_DeviceReport.DeviceSerialNum : null;
                string bindVersion = m_DeviceReport != null && checkBoxBindBackupByFWver.Checked ? m_DeviceReport.DeviceMtrFWVer : null;
                String retFileName;
                // The returned error text is shown if not empty. The status bar then shows
                // retFileName, or is cleared when that is empty.
                String error = m_slaveDeviceRef.SaveVariableValuesMap(fileName, bindVersion, bindSerial, true, null, out retFileName);
                if (!String.IsNullOrEmpty(error)) {
                    MessageBox.Show(error, "Ошибка при сохранении файла", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                
                if (String.IsNullOrEmpty(retFileName)) {
                    toolStripStatusLabel1.Text = String.Empty;
                }
                else {
                    toolStripStatusLabel1.Text = retFileName;
                }
                return;
            }
            toolStripStatusLabel1.Text = "Сохранение в файл отменено пользователем";
        }

        /// <summary>
        /// Загрузить файл сохраненных настроек
        /// </summary>
        /// <param name="sender">Нажатая кнопка</param>
        /// <param name="e">Данные события</param>
        private void buttonLoadConfig_Click(object sender, EventArgs e)
        {
                String fileName = null;

                if (openFileDialog1.ShowDialog() == DialogResult.OK) {
                    fileName = openFileDialog1.FileName;
                }

                if (fileName != null) {
                    // Writing stays disabled while loading and is enabled again only after the
                    // packs are built without error.
                    buttonWriteConfig.Enabled = false;
                    String error;
                    // Binding values are chosen as for saving, from the current report and check
                    // boxes, and are passed to LoadVariableValuesMap with the file name.
                    String bindVersion = m_DeviceReport != null && checkBoxBindBackupByFWver.Checked ? m_DeviceReport.DeviceMtrFWVer : null;
                    String bindSerial = m_DeviceReport != null && checkBoxBindBackupBySerialNum.Checked ? m_DeviceReport.DeviceSerialNum : null;
                    Byte[] toWriteArr;
                    SavedValuesFileContainer dataToLoad = m_slaveDeviceRef.LoadVariableValuesMap(fileName, bindVersion, bindSerial, out toWriteArr, out error);
                    if (!String.IsNullOrEmpty(error)) {
                        MessageBox.Show(error, "Ошибка при загрузке файла", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }


                    // On any error, no packs are built and the write button stays disabled.
                    if (String.IsNullOrEmpty(error)) {
                        Int32 cntVarsToWrite = 0;
                        // Counts loaded pairs whose value is not null. This count appears in the
                        // status text, not in the packs.
                        for (int i = 0; i < dataToLoad.ValuesList.Count; i++) {
                            KeyValuePair<ASlaveVariable, Object> pair = dataToLoad.ValuesList[i];
                            if (pair.Value != null) {
                                cntVarsToWrite += 1;
                            }
                        }

                        // One pack per grid row keeps pack indices equal to row indices, which the
                        // write chain relies on.
                        List<List<KeyValuePair<ASlaveVariable, Object>>> writeToDevicePacks = new List<List<KeyValuePair<ASlaveVariable, Object>>>(dataGridView1.RowCount);
                        for (int i = 0; i < dataGridView1.RowCount; i++) {
                            GroupOfVariables gr1 = dataGridView1.Rows[i].Tag as GroupOfVariables;
                            ASlaveVariable sv1 = dataGridView1.Rows[i].Tag as ASlaveVariable;
                            Int32 count = 0;
                            List<KeyValuePair<ASlaveVariable, Object>> arrayToWriteAsVariables = null;
                            if (gr1 != null) {
                                arrayToWriteAsVariables = new List<KeyValuePair<ASlaveVariable, Object>>(gr1.VariablesCount);
                                // Group variables are taken in group order. Each one matches the
                                // first file pair whose key is the same object, not an equal one.
                                // Pairs with a null value are still added and counted. A group of
                                // 5 with 3 matches shows "На запись: 3 из 5".
                                for (int j = 0; j < gr1.VariablesCount; j++) {
                                    ASlaveVariable varToLink = gr1.VariablesList[j];
                                    for (int t = 0; t < dataToLoad.ValuesList.Count; t++) {
                                        KeyValuePair<ASlaveVariable, Object> pair = dataToLoad.ValuesList[t];
                                        if (Object.ReferenceEquals(pair.Key, varToLink)) {
                                            arrayToWriteAsVariables.Add(new KeyValuePair<ASlaveVariable, Object>(dataToLoad.ValuesList[t].Key, dataToLoad.ValuesList[t].Value));
                                            count++;
                                            break;
                                        }
                                    }
                                }
                                dataGridView1[ColumnState.Index, i].Value = String.Format("На запись: {0} из {1}", count, gr1.VariablesCount);
                                dataGridView1[ColumnState.Index, i].Style.BackColor = Color.Gray;
                            }
                            else
                                if (sv1 != null) {
                                    bool isExists = false;
                                    // A single variable gets a one-entry pack if its object
                                    // appears among the file's keys, and otherwise an empty pack.
                                    arrayToWriteAsVariables = new List<KeyValuePair<ASlaveVariable, Object>>(1);
                                    for (int t = 0; t < dataToLoad.ValuesList.Count; t++) {
                                        KeyValuePair<ASlaveVariable, Object> pair = dataToLoad.ValuesList[t];
                                        if (Object.ReferenceEquals(pair.Key, sv1)) {
                                            arrayToWriteAsVariables.Add(new KeyValuePair<ASlaveVariable, Object>(dataToLoad.ValuesList[t].Key, dataToLoad.ValuesList[t].Value));
                                            isExists = true;
                                            count++;
                                            break;
                                        }
                                    }

                                    dataGridView1[ColumnState.Index, i].Value = isExists ? "На запись" : "Нет значения";
                                }
                                else {
                                    // An unknown Tag still adds a null pack, so later indices stay
                                    // aligned with their rows.
                                    dataGridView1[ColumnState.Index, i].Value = "Неизвестный объект";
                                }
                            writeToDevicePacks.Add(arrayToWriteAsVariables);
                        }

                        buttonWriteConfig.Enabled = true;
                        // The packs travel to buttonWriteConfig_Click and TransactionDoneEventImpl
                        // through the button's Tag.
                        buttonWriteConfig.Tag = writeToDevicePacks;
                        // Placeholder {2} is the creation time, {1} the non-null count and {0} the
                        // total. A file with 10 entries, 8 of them non-null, reads "Загружено
                        // параметров: 8 из 10".
                        string toaster = String.Format("Файл был создан {2}. Загружено параметров: {1} из {0}", dataToLoad.ValuesList.Count, cntVarsToWrite, dataToLoad.CreatedDateTime);
                        if (!String.IsNullOrEmpty(dataToLoad.StoredVarsMapVer)) {
                            toaster += ". Версия КР '" + dataToLoad.StoredVarsMapVer + '\'';
                        }
                        if (!String.IsNullOrEmpty(dataToLoad.StoredSerial)) {
                            toaster += ". Устройство назначения №" + dataToLoad.StoredSerial;
                        }
                        toolStripStatusLabel1.Text = toaster;
                    }
                } else {
                    toolStripStatusLabel1.Text = "Загрузка из файла отменена пользователем";
                }
        }

        /// <summary>
        /// Нажать кнопку записи загруженных с сохраненного файла значений в прибор
        /// </summary>
        /// <param name="sender">Нажатая кнопка</param>
        /// <param name="e">Данные события</param>
        private void buttonWriteConfig_Click(object sender, EventArgs e)
        {
            Button btnSender = sender as Button;
            // The button stays disabled for the rest of the chain. In this form, only a later
            // successful file load enables it again.
            btnSender.Enabled = false;
            var arrToWrite = btnSender.Tag as List<List<KeyValuePair<ASlaveVariable, Object>>>;
            if (arrToWrite != null && arrToWrite.Count > 0) {
                GroupOfVariables gr1 = dataGridView1.Rows[0].Tag as GroupOfVariables;
                ASlaveVariable sv1 = dataGridView1.Rows[0].Tag as ASlaveVariable;
                // The password for row 0 is asked here and kept in fields. Passwords for later
                // rows are asked in TransactionDoneEventImpl when each row's turn comes.
                m_CurPwdVar = gr1 != null ? gr1.PasswordVariableForWriteGroup :
                    (sv1 != null && sv1.OwnerGroup != null ? sv1.OwnerGroup.PasswordVariableForWriteGroup : null);
                if (m_CurPwdVar != null) {
                    GALDELIX.Dialogs.FormEnterPassword frmPwd = new GALDELIX.Dialogs.FormEnterPassword((Int32)(m_CurPwdVar.DataSize < 4 ? 4 : m_CurPwdVar.DataSize), "Введите пароль для записи данных (строка №1)");
                    if (frmPwd.ShowDialog() == DialogResult.OK) {
                        m_CurPwdStr = frmPwd.M_RetPassword;
                    }
                }

                // Only pack 0 is queued here. Each completion queues the next pack.
                var taskForWriteToDevice = new HPTask_WriteVariablesList(m_slaveDeviceRef, m_CurPwdVar, m_CurPwdStr, 
                    arrToWrite[0], 
                    TransactionBeginEventInvoke, TransactionDoneEventInvoke, dataGridView1.Rows[0]);
                m_slaveDeviceRef.AddTransactionTask(taskForWriteToDevice);
            }
            else {
                MessageBox.Show("Нет данных для записи");
            }
        }
    }
}
