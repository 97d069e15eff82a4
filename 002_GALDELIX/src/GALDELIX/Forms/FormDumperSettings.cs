/*
 * Edits a recorder settings object through a dialog. The two-argument constructor stores a clone,
 * and Load copies it into the controls. The radio and numeric handlers then write each choice back
 * into that clone at once. The OK button asks for a missing file or folder and closes the dialog,
 * and FormClosing can veto the close for table recording. The caller then reads the result through
 * GetNewSettings. Load and every handler dereference m_DataDumperSettings, so the form must be
 * built with the two-argument constructor, not the parameterless one.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GALDELIX.Forms
{
    internal partial class FormDumperSettings : Form 
    {
        /// <summary>
        /// Макс.кол-во строк в таблице
        /// </summary>
        const int C_MaxTableRows = 2000;
        /// <summary>
        /// Ссылка на структуру. которую должен настроить диалог
        /// </summary>
        private DataRegistratorSettings m_DataDumperSettings;

        /// <summary>
        /// Кол-во параметров для регистрации
        /// </summary>
        private int m_ParamsForUpdateCnt;

        /// <summary>
        /// Признак того, что выполняется программное заполнение полей формы
        /// </summary>
        private bool isFormLoading = true;

        public FormDumperSettings()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Handlers edit m_DataDumperSettings (the MakeClone result) and GetNewSettings returns it,
        /// so the caller obtains the edited settings only through GetNewSettings.
        /// </summary>
        public FormDumperSettings(DataRegistratorSettings dataDumperSettings, int paramsForUpdateCnt)
            : this()
        {
            // получаем клон структуру для настройки
            m_DataDumperSettings = dataDumperSettings.MakeClone();
            m_ParamsForUpdateCnt = paramsForUpdateCnt;

        }

        /// <summary>
        /// Called after the dialog closes; copies the picker, period, compression and duration
        /// controls into the clone and returns that same instance.
        /// </summary>
        public DataRegistratorSettings GetNewSettings()
        { 
            // Only the time of day is kept; the date part of the picker is dropped for both
            // fields.
            m_DataDumperSettings.StartDumpTime = dateTimePicker1.Value.TimeOfDay;
            m_DataDumperSettings.TimeToStartDump = dateTimePicker1.Value.TimeOfDay;
            // The control holds seconds with one decimal, so 0.5 becomes 500 ms and 9.9 becomes
            // 9900 ms.
            m_DataDumperSettings.UpdatePeriod_MSec = (int)(numericUpDown_Period.Value * 1000);
            m_DataDumperSettings.CompressFiles_Zip = checkBox_CompressFiles.Checked;

            // A fixed duration of 0 h 0 min is replaced by 10 minutes, and the control is updated
            // too, so the dialog and the settings agree.
            if (radioButton2.Checked)
            {
                if (numericUpDown_Minutes.Value == 0 && numericUpDown_Hours.Value == 0)
                    numericUpDown_Minutes.Value = 10;

                m_DataDumperSettings.RegDurationTime = new TimeSpan((int)numericUpDown_Hours.Value, (int)numericUpDown_Minutes.Value, 0);
            }
            else
            {
                // A zero duration is how Load later recognises continuous recording (anything <=
                // TimeSpan.Zero).
                m_DataDumperSettings.RegDurationTime = TimeSpan.Zero;
            }
            
            return  m_DataDumperSettings;
        }

        /// <summary>
        /// Setting Checked and Value here fires the same handlers a user click would, so the clone
        /// is rewritten from the controls as they are filled.
        /// </summary>
        private void FormDumperSettings_Load(object sender, EventArgs e)
        {
            if (this.DesignMode)
                return;

            // A zero or negative duration selects continuous mode and hides the hour and minute
            // inputs.
            if (m_DataDumperSettings.RegDurationTime <= TimeSpan.Zero)
            {
                radioButton2.Checked = false;
                radioButton1.Checked = true;
                numericUpDown_Hours.Visible = false;
                label2.Visible = false;
                numericUpDown_Minutes.Visible = false;
                label3.Visible = false;
            }
            else
            {
                radioButton2.Checked = true;
                radioButton1.Checked = false;
                numericUpDown_Hours.Visible = true;
                label2.Visible = true;
                numericUpDown_Minutes.Visible = true;
                label3.Visible = true;
                // Whole hours are truncated and capped at the control maximum, e.g. 100 h 30 min
                // shows as 95 h 30 min. Setting the minutes then fires
                // numericUpDown_Minutes_ValueChanged, which writes the shown values back into
                // RegDurationTime. For a duration under one minute, e.g. 30 s, both values become
                // 0, so that handler sets hours to 1.
                numericUpDown_Hours.Value = Math.Min((int)m_DataDumperSettings.RegDurationTime.TotalHours, (int)numericUpDown_Hours.Maximum);
                numericUpDown_Minutes.Value = m_DataDumperSettings.RegDurationTime.Minutes;
            }

            // Milliseconds are converted to seconds and clamped to the control's range, e.g. 50 ms
            // gives 0.05 and is raised to the minimum, 20000 ms gives 20 and is lowered to the
            // maximum.
            decimal val = (decimal) m_DataDumperSettings.UpdatePeriod_MSec / 1000;

            if (val < numericUpDown_Period.Minimum)
                val = numericUpDown_Period.Minimum;

            if (val > numericUpDown_Period.Maximum)
                val = numericUpDown_Period.Maximum;

            numericUpDown_Period.Value = val;

            // Checking a target button fires radioButton_Targets_CheckedChanged, which also sets
            // the compression checkbox; an unknown mode falls back to the table.
            switch(m_DataDumperSettings.RegistrationMode)
            {
                case DataRegistratorSettings.RegistrationModes.InTable:
                    radioButton_Table.Checked = true;
                    break;
                case DataRegistratorSettings.RegistrationModes.InSingleFile:
                    radioButton_File.Checked = true;
                    break;
                case DataRegistratorSettings.RegistrationModes.InDirectory:
                    radioButton_Directory.Checked = true;
                    break;
                default:
                    radioButton_Table.Checked = true;
                    break;
            }

            // Checking a start button fires radioButton_StartMode_CheckedChanged, which shows or
            // hides the picker; the timer button is hidden and disabled in the designer but can
            // still be checked here.
            switch (m_DataDumperSettings.RunMode)
            { 
                case DataRegistratorSettings.RunModes.Manual:
                    radioButton_StartManual.Checked = true;
                    break;
                case DataRegistratorSettings.RunModes.AfterWaitTime:
                    radioButton_StartByTimer.Checked = true;
                    break;
                case DataRegistratorSettings.RunModes.AfterSystemTime:
                    radioButton_StartInTime.Checked = true;
                    break;
                default:
                    radioButton_StartManual.Checked = true;
                    break;
             }

            // Only the file name, without its folder, is appended to the button caption.
            if (!string.IsNullOrEmpty(m_DataDumperSettings.DumpFileName))
                radioButton_File.Text = "Файл\r\n" + Path.GetFileName(m_DataDumperSettings.DumpFileName);

            if (!string.IsNullOrEmpty(m_DataDumperSettings.DumpDirectory))
            {
                // The caption shows the last path segment, e.g. "D:\logs\run1" gives "run1". When
                // the separator is missing, first or last, e.g. "D:\" where it is the final
                // character, the whole path is shown.
                var n = m_DataDumperSettings.DumpDirectory.LastIndexOf(Path.DirectorySeparatorChar);

                if (n > 0 && n < m_DataDumperSettings.DumpDirectory.Length  - 1)
                    radioButton_Directory.Text = "Каталог\r\n" + m_DataDumperSettings.DumpDirectory.Substring(n + 1);
                else
                    radioButton_Directory.Text = "Каталог\r\n" + m_DataDumperSettings.DumpDirectory;
            }
                
            isFormLoading = false;
        }

        /// <summary>
        /// Shared by the three target buttons; writes the chosen mode into the clone and allows
        /// compression only for single-file output.
        /// </summary>
        private void radioButton_Targets_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;

            // Switching buttons raises the event for the button being unchecked as well; only the
            // newly checked one is handled.
            if (rb == null || !rb.Checked)
                return;

            if (ReferenceEquals(sender, radioButton_Table))
            {
                m_DataDumperSettings.RegistrationMode = DataRegistratorSettings.RegistrationModes.InTable;
                checkBox_CompressFiles.Enabled = false;
                checkBox_CompressFiles.Checked = false;
            }
                
            if (ReferenceEquals(sender, radioButton_File))
            {
                m_DataDumperSettings.RegistrationMode = DataRegistratorSettings.RegistrationModes.InSingleFile;
                checkBox_CompressFiles.Enabled = true;
                // The stored flag is not changed by clearing the checkbox in the other modes, so
                // returning to file mode restores the earlier choice until GetNewSettings writes
                // the checkbox back.
                checkBox_CompressFiles.Checked = this.m_DataDumperSettings.CompressFiles_Zip;
            }

            if (ReferenceEquals(sender, radioButton_Directory))
            {
                m_DataDumperSettings.RegistrationMode = DataRegistratorSettings.RegistrationModes.InDirectory;
                checkBox_CompressFiles.Enabled = false;
                checkBox_CompressFiles.Checked = false;
            }

        }

        /// <summary>
        /// Shared by the three start buttons; stores the run mode and shows the picker and its
        /// label only for the two timed modes.
        /// </summary>
        private void radioButton_StartMode_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb != null && rb.Checked)
            {
                if (ReferenceEquals(sender, radioButton_StartManual))
                {
                    m_DataDumperSettings.RunMode = DataRegistratorSettings.RunModes.Manual;
                    dateTimePicker1.Visible = false;
                    label4.Visible = false;
                    radioButton_StartManual.Checked = true;
                }

                if (ReferenceEquals(sender, radioButton_StartByTimer))
                {
                    m_DataDumperSettings.RunMode = DataRegistratorSettings.RunModes.AfterWaitTime;
                    // The picker shows today's date plus the stored wait time; GetNewSettings
                    // keeps only its time of day.
                    dateTimePicker1.Value = DateTime.Today.Add(m_DataDumperSettings.TimeToStartDump);
                    dateTimePicker1.Visible = true;
                    label4.Text = "До запуска";
                    label4.Visible = true;
                    radioButton_StartByTimer.Checked = true;
                }

                if (ReferenceEquals(sender, radioButton_StartInTime))
                {
                    m_DataDumperSettings.RunMode = DataRegistratorSettings.RunModes.AfterSystemTime;
                    // A scheduled start is preset to one minute ahead of now, not to the stored
                    // time.
                    dateTimePicker1.Value = DateTime.Now.AddSeconds(60);
                    dateTimePicker1.Visible = true;
                    label4.Text = "Запуск в ";
                    label4.Visible = true;
                    radioButton_StartInTime.Checked = true;
                }
            }
        }
        

        /// <summary>
        /// Before closing, asks for a target file or folder if the chosen mode has none yet, and
        /// raises a too-short period for table recording.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            if (radioButton_File.Checked && string.IsNullOrEmpty(m_DataDumperSettings.DumpFileName))
            {

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    m_DataDumperSettings.DumpFileName = saveFileDialog1.FileName;

                    // Filter index 2 is the TXT entry and gets tab separators; CSV or any other
                    // index gets semicolons.
                    switch(saveFileDialog1.FilterIndex)
                    { 
                        case 2:
                            m_DataDumperSettings.FileCellsSpacer = '\t';
                            break;
                        default:
                            m_DataDumperSettings.FileCellsSpacer = ';';
                            break;
                    }

                }
            }

            if (radioButton_Directory.Checked && string.IsNullOrEmpty(m_DataDumperSettings.DumpDirectory) )
            {
                if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                {
                    m_DataDumperSettings.DumpDirectory = this.folderBrowserDialog1.SelectedPath;
                }
            }

            // A period below 0.3 s is raised to 0.3 s after a message.
            if (radioButton_Table.Checked)
            {
                if (numericUpDown_Period.Value < 0.3M)
                {
                    MessageBox.Show("Регистрация данных в таблицу с периодом 0.3 сек не поддерживается. Период опроса будет установлен в 0.3 сек");
                    numericUpDown_Period.Value = (decimal)0.3;
                }
            }

            // Setting DialogResult closes a form shown with ShowDialog, which raises
            // FormDumperSettings_FormClosing.
            this.DialogResult = DialogResult.OK;

        }

        /// <summary>
        /// Checks only table recording: it needs a period of at least 0.3 s, a fixed duration and
        /// an expected row count within C_MaxTableRows. With any complaint the user chooses between
        /// closing anyway (OK) and returning (Cancel).
        /// </summary>
        private void FormDumperSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            string msg = null;

            if (this.radioButton_Table.Checked)
            {
                if (numericUpDown_Period.Value < 0.3M)
                {
                    msg = "Выбранный период опроса слишком мал для регистрации данных в таблицу";
                }
                else if (this.radioButton2.Checked)
                {
                    // Same zero-duration rule as GetNewSettings: 0 h 0 min becomes 10 minutes, and
                    // the duration is stored even when no warning follows.
                    if (numericUpDown_Minutes.Value == 0 && numericUpDown_Hours.Value == 0)
                        numericUpDown_Minutes.Value = 10;

                    m_DataDumperSettings.RegDurationTime = new TimeSpan((int)this.numericUpDown_Hours.Value, (int)numericUpDown_Minutes.Value, 0);

                    double dumpPeriodInSeconds = (double)this.numericUpDown_Period.Value;
                    // Rows expected = duration in seconds divided by the period, e.g. 1 h at 0.3 s
                    // gives 12000 rows and a warning, while 10 min at 0.3 s gives exactly 2000 and
                    // passes.
                    double linesCnt = m_DataDumperSettings.RegDurationTime.TotalSeconds / dumpPeriodInSeconds;

                    if (linesCnt > C_MaxTableRows)
                        msg = "Кол-во ожидаемых строк в таблице слишком большое. Необходимо уменьшить период или продолжительность опроса";
                }
                else
                    msg = "Для регистрации данных в таблицу необходимо задать фиксированное время сбора данных";
            }

            // The warning is shown only for closes started by the user; e.Cancel keeps the dialog
            // open when Cancel is chosen.
            if (
                e.CloseReason == CloseReason.UserClosing
                && !string.IsNullOrEmpty(msg)
                )
            {
                e.Cancel = MessageBox.Show(msg + ". Нажмите 'Отмена' для изменения параметров", "Внимание! Неподходящие настройки регистрации данных", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Cancel;
            }

        }

        /// <summary>
        /// Keeps a fixed duration from reaching zero: stepping minutes to 0 while hours are 0 sets
        /// hours to 1, giving 1:00. Hour changes alone do not update RegDurationTime, since the
        /// hours handler is empty.
        /// </summary>
        private void numericUpDown_Minutes_ValueChanged(object sender, EventArgs e)
        {
            if (numericUpDown_Minutes.Value == 0 && numericUpDown_Hours.Value == 0)
                numericUpDown_Hours.Value = 1;

            m_DataDumperSettings.RegDurationTime = new TimeSpan((int)numericUpDown_Hours.Value, (int)numericUpDown_Minutes.Value, 0);
        }

        private void numericUpDown_Period_ValueChanged(object sender, EventArgs e)
        {

        }

        private void numericUpDown_Hours_ValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Wired only to the fixed-duration button; unchecking it, when continuous is chosen, hides
        /// the hour and minute inputs.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            numericUpDown_Hours.Visible = rb.Checked;
            numericUpDown_Minutes.Visible = rb.Checked;
            label2.Visible = rb.Checked;
            label3.Visible = rb.Checked;
        }

        /// <summary>
        /// Opens the save dialog at the current file, stores the chosen name and separator, and
        /// shows the file name on the file button.
        /// </summary>
        private void buttonSelectFile_Click(object sender, EventArgs e)
        {
            if (
                !string.IsNullOrEmpty(m_DataDumperSettings.DumpFileName)
                )
            { 
                this.saveFileDialog1.FileName = m_DataDumperSettings.DumpFileName;
            }


            if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                m_DataDumperSettings.DumpFileName = this.saveFileDialog1.FileName;

                switch (saveFileDialog1.FilterIndex)
                {
                    case 2:
                        m_DataDumperSettings.FileCellsSpacer = '\t';
                        break;
                    default:
                        m_DataDumperSettings.FileCellsSpacer = ';';
                        break;
                }

                radioButton_File.Text = "Файл\r\n" + Path.GetFileName(saveFileDialog1.FileName);
            }
        }

       
        /// <summary>
        /// Opens the folder dialog at the current directory, stores the choice and shows its last
        /// segment on the directory button by the same rule as Load.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(m_DataDumperSettings.DumpDirectory))
            { 
                folderBrowserDialog1.SelectedPath = m_DataDumperSettings.DumpDirectory;
            }
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                m_DataDumperSettings.DumpDirectory = this.folderBrowserDialog1.SelectedPath;

                var n = m_DataDumperSettings.DumpDirectory.LastIndexOf(Path.DirectorySeparatorChar);

                if (n > 0 && n < m_DataDumperSettings.DumpDirectory.Length - 1)
                    radioButton_Directory.Text = "Каталог\r\n" + m_DataDumperSettings.DumpDirectory.Substring(n + 1);
                else
                    radioButton_Directory.Text = "Каталог\r\n" + m_DataDumperSettings.DumpDirectory;
            }
            
        }



    }
}
