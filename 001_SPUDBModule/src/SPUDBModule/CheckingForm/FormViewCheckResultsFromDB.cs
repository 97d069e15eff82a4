/*
 * Searches stored check protocols, lists them, and shows the selected one with its points, a
 * recomputed hash check and a reprint option. The search bar is turned into criteria for the
 * database module's SearchProtocols, and the results fill the upper grid. Selecting a row calls
 * ShowProtocol, which loads the protocol through LoadProtocol. ShowProtocol recomputes the hash of
 * the protocol record and of each point record, and compares each with the stored value. The
 * loaded protocol and the hash verdict are kept in fields, and the print button only works from
 * that state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SPU_33.CommonTypes;
using SPUDBModule.CheckingForm;

namespace SPUDBModule
{
    /// <summary>
    /// Просмотр результатов проведённых проверок из базы данных: поиск протоколов, протокол с
    /// точками и данными режима, проверка целостности записи (хэш) и повторная печать.
    /// </summary>
    public class FormViewCheckResultsFromDB : Form
    {
        private readonly SPUDeviceInfo m_spuInfo;
        private readonly IList<object> m_spuComponents;
        /// <summary>
        /// Database module used both for the protocol search and for loading a single protocol.
        /// </summary>
        private readonly SPUDBModule m_SPUDBModule;
        private readonly SPUNonMTSettings m_NonMTSettings;

        /// <summary> Показанный протокол (с точками); null - нет </summary>
        private CounterCheckResultData m_Protocol = null;
        /// <summary> Результат проверки хэшей показанного протокола и его точек </summary>
        private bool m_ProtocolHashOk = false;

        #region Элементы формы
        private TextBox textBoxSerNumber = new TextBox();
        private TextBox textBoxProtocolNumber = new TextBox();
        private DateTimePicker dateTimePickerFrom = new DateTimePicker();
        private DateTimePicker dateTimePickerTo = new DateTimePicker();
        private ComboBox comboBoxMode = new ComboBox();
        private Button buttonSearch = new Button();
        private DataGridView dataGridViewProtocols = new DataGridView();
        private TextBox textBoxProtocol = new TextBox();
        private Label labelHash = new Label();
        private DataGridView dataGridViewPoints = new DataGridView();
        private Button buttonPrint = new Button();
        private Button buttonExit = new Button();
        private StatusStrip statusStrip1 = new StatusStrip();
        private ToolStripStatusLabel toolStripStatusLabel1 = new ToolStripStatusLabel();
        #endregion

        public FormViewCheckResultsFromDB(SPUDeviceInfo spuInfo, IList<object> spuComponents, SPUDBModule _SPUDBModule, SPUNonMTSettings _SPUNonMTSettings)
        {
            m_spuInfo = spuInfo;
            m_spuComponents = spuComponents;
            m_SPUDBModule = _SPUDBModule;
            m_NonMTSettings = _SPUNonMTSettings;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "Результаты проверок";
            this.ClientSize = new Size(1200, 800);
            this.Font = new Font(FontFamily.GenericSansSerif, 9f);

            dateTimePickerFrom.ShowCheckBox = true;
            dateTimePickerFrom.Checked = false;
            dateTimePickerFrom.Format = DateTimePickerFormat.Short;
            dateTimePickerTo.ShowCheckBox = true;
            dateTimePickerTo.Checked = false;
            dateTimePickerTo.Format = DateTimePickerFormat.Short;
            comboBoxMode.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxMode.Items.Add("Любой");
            comboBoxMode.Items.AddRange(new object[] { CheckModeEnum.Mode2_Vwork_corrT, CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk, CheckModeEnum.Mode4_Vstd });
            comboBoxMode.Format += (s, e) => { if (e.ListItem is CheckModeEnum) e.Value = "Режим " + (byte)(CheckModeEnum)e.ListItem; };
            comboBoxMode.SelectedIndex = 0;
            buttonSearch.Text = "Найти";
            buttonSearch.AutoSize = true;
            buttonSearch.Click += buttonSearch_Click;

            FlowLayoutPanel search = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            search.Controls.AddRange(new Control[] {
                new Label { Text = "Заводской №", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, textBoxSerNumber,
                new Label { Text = "с", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, dateTimePickerFrom,
                new Label { Text = "по", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, dateTimePickerTo,
                new Label { Text = "Режим", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, comboBoxMode,
                new Label { Text = "Протокол №", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, textBoxProtocolNumber,
                buttonSearch });
            textBoxSerNumber.Width = 120;
            textBoxProtocolNumber.Width = 60;

            foreach (DataGridView g in new[] { dataGridViewProtocols, dataGridViewPoints })
            {
                g.ReadOnly = true;
                g.AllowUserToAddRows = false;
                g.AllowUserToDeleteRows = false;
                g.RowHeadersVisible = false;
                g.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                g.MultiSelect = false;
                g.Dock = DockStyle.Fill;
            }
            foreach (string h in new[] { "Протокол №", "Дата", "Заводской №", "Тип счётчика", "Режим", "Точек", "Результат" })
                dataGridViewProtocols.Columns.Add("p" + dataGridViewProtocols.Columns.Count, h);
            dataGridViewProtocols.SelectionChanged += dataGridViewProtocols_SelectionChanged;
            foreach (string h in new[] { "№", "Диапазон", "Vсч нач., м³", "Vсч кон., м³", "Vсч, м³", "Vэт, м³", "Tсч, °C", "Qр, м³/ч", "δ, %", "Допуск, %", "Годен" })
                dataGridViewPoints.Columns.Add("c" + dataGridViewPoints.Columns.Count, h);

            textBoxProtocol.Multiline = true;
            textBoxProtocol.ReadOnly = true;
            textBoxProtocol.Dock = DockStyle.Fill;
            textBoxProtocol.ScrollBars = ScrollBars.Vertical;
            labelHash.AutoSize = true;
            labelHash.Font = new Font(this.Font, FontStyle.Bold);
            buttonPrint.Text = "Печать протокола";
            buttonPrint.AutoSize = true;
            buttonPrint.Enabled = false;
            buttonPrint.Click += buttonPrint_Click;
            buttonExit.Text = "Выход";
            buttonExit.AutoSize = true;
            buttonExit.Click += (s, e) => this.Close();

            TableLayoutPanel main = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
            main.RowStyles.Add(new RowStyle(SizeType.Percent, 35));
            main.RowStyles.Add(new RowStyle(SizeType.Percent, 25));
            main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            main.RowStyles.Add(new RowStyle(SizeType.Percent, 40));
            main.Controls.Add(dataGridViewProtocols);
            main.Controls.Add(textBoxProtocol);
            main.Controls.Add(labelHash);
            main.Controls.Add(dataGridViewPoints);
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] { buttonPrint, buttonExit });

            statusStrip1.Items.Add(toolStripStatusLabel1);
            this.Controls.Add(main);
            this.Controls.Add(bottom);
            this.Controls.Add(search);
            this.Controls.Add(statusStrip1);
            this.Load += (s, e) => this.BackColor = SPU_33.Consts_Forms.BackColor_MainControl;
        }

        /// <summary>
        /// Builds the search criteria from the bar. The protocol number is set only when the text
        /// parses as an int, so "12a" or an empty box leaves it unset. The serial number is always
        /// set, even when it is an empty string. Dates are used only when their checkbox is ticked,
        /// and their time part is dropped.
        /// </summary>
        private SearchCriterias_CheckResults GetCriterias()
        {
            SearchCriterias_CheckResults c = new SearchCriterias_CheckResults();
            int n;
            if (int.TryParse(textBoxProtocolNumber.Text.Trim(), out n))
                c.ProtocolNumber = n;
            c.CounterNumber = textBoxSerNumber.Text.Trim();
            if (dateTimePickerFrom.Checked)
                c.BeginDate = dateTimePickerFrom.Value.Date;
            if (dateTimePickerTo.Checked)
                c.LastDate = dateTimePickerTo.Value.Date;
            // The first item "Любой" is a string rather than a CheckModeEnum, so choosing it gives
            // Undefined.
            c.CheckMode = (comboBoxMode.SelectedItem is CheckModeEnum) ? (CheckModeEnum)comboBoxMode.SelectedItem : CheckModeEnum.Undefined;
            return c;
        }

        /// <summary>
        /// If the search throws, only the status bar changes, and the grid keeps the rows from the
        /// previous search.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            List<CounterCheckResultData> found;
            try
            {
                found = m_SPUDBModule.SearchProtocols(GetCriterias());
            }
            catch (Exception ex)
            {
                toolStripStatusLabel1.Text = "Ошибка базы данных: " + ex.Message;
                return;
            }
            dataGridViewProtocols.Rows.Clear();
            foreach (CounterCheckResultData p in found)
            {
                // The point-count column is left empty here. ShowProtocol fills it once the
                // protocol's points are loaded.
                int row = dataGridViewProtocols.Rows.Add(p.ProtocolNumber, p.DoneCheckTime.ToString("dd.MM.yyyy HH:mm"), p.CounterSerNumber,
                    p.CounterType.DeviceTypeName, (byte)p.CheckMode, "", ResultText(p.CheckResult));
                // The row's Tag holds the protocol number. The selection handler and ShowProtocol
                // match rows by this value.
                dataGridViewProtocols.Rows[row].Tag = p.ProtocolNumber;
            }
            toolStripStatusLabel1.Text = string.Format("Найдено протоколов: {0}", found.Count);
            // No results clears the detail panel. Otherwise the handler is called directly, so the
            // details match whichever row is selected after the refill.
            if (found.Count == 0)
                ShowProtocol(-1);
            else
                dataGridViewProtocols_SelectionChanged(dataGridViewProtocols, EventArgs.Empty);
        }

        private static string ResultText(bool? result)
        {
            return (result == null) ? "не определён" : (result.Value ? "ГОДЕН" : "НЕ ГОДЕН");
        }

        private void dataGridViewProtocols_SelectionChanged(object sender, EventArgs e)
        {
            // Acts only on a single selected row tagged with an int. With no selection, the
            // details on screen stay as they are.
            if (dataGridViewProtocols.SelectedRows.Count == 1 && dataGridViewProtocols.SelectedRows[0].Tag is int)
                ShowProtocol((int)dataGridViewProtocols.SelectedRows[0].Tag);
        }

        /// <summary> Загрузить и показать протокол, проверить хэши его записи и записей точек </summary>
        private void ShowProtocol(int protocolNumber)
        {
            // Resets everything first, so a load error or a missing protocol leaves an empty panel
            // with printing disabled.
            m_Protocol = null;
            m_ProtocolHashOk = false;
            textBoxProtocol.Text = "";
            labelHash.Text = "";
            dataGridViewPoints.Rows.Clear();
            buttonPrint.Enabled = false;
            if (protocolNumber < 0)
                return;

            int spuDeviceId, operatorId;
            CounterCheckResultData p;
            try
            {
                // Besides the protocol, the load returns the device and operator ids that take
                // part in the protocol's hash.
                p = m_SPUDBModule.LoadProtocol(protocolNumber, out spuDeviceId, out operatorId);
            }
            catch (Exception ex)
            {
                toolStripStatusLabel1.Text = "Ошибка базы данных: " + ex.Message;
                return;
            }
            // A protocol that is not found leaves the panel blank, with no status message.
            if (p == null)
                return;

            ISPUHashCalc hasher = new SPUDbHasher();
            // The stored hash is kept aside and passed to UpdateMyDataHash, whose result is the
            // match flag. It is then written back, so the stored value is what remains on the
            // object.
            byte[] dbHash = p.MyDataHash;
            bool hashOk = p.UpdateMyDataHash(hasher, spuDeviceId, operatorId, dbHash);
            p.MyDataHash = dbHash;
            int badPoints = 0;
            // Points with a mismatching hash are counted, and every point is still added to the
            // grid.
            foreach (CheckedPointData pt in p.CheckedPointsList)
            {
                byte[] ptHash = pt.MyDataHash;
                if (!pt.UpdateMyDataHash(hasher, ptHash))
                    badPoints++;
                pt.MyDataHash = ptHash;
                FormCheckingDevice.AddPointRow(dataGridViewPoints, pt);
            }
            m_Protocol = p;
            // The record counts as intact only if the protocol hash matches and no point fails.
            m_ProtocolHashOk = hashOk && badPoints == 0;

            textBoxProtocol.Text = string.Join(Environment.NewLine, new[] {
                string.Format("Протокол №{0}; начало {1:dd.MM.yyyy HH:mm:ss}, окончание {2:dd.MM.yyyy HH:mm:ss}", p.ProtocolNumber, p.BeginCheckTime, p.DoneCheckTime),
                string.Format("Счётчик: {0}, заводской №{1}; показания {2} - {3} м³", p.CounterType.DeviceTypeName, p.CounterSerNumber, p.CounterFirstValue, p.CounterLastValue),
                string.Format("Абонент: {0}; оператор: {1}", p.AbonentID, p.OperatorID),
                string.Format("{0}; {1}", SPU_33.Consts_SPUCommon.S_MeasuringModes[p.CheckModeId - 1],
                    (p.CheckMode_InputData == null) ? "данные режима не прочитаны" : p.CheckMode_InputData.GetModeDataStr()),
                "Результат: " + ResultText(p.CheckResult) });
            // On failure, the label states the protocol's own hash status and the number of bad
            // points. For example, a good protocol with 2 altered points shows "верен" and 2.
            labelHash.Text = m_ProtocolHashOk ? "Контрольная сумма записи верна"
                : string.Format("Запись протокола изменена вне программы! (протокол: {0}, точек с ошибкой: {1})", hashOk ? "верен" : "ошибка", badPoints);
            labelHash.ForeColor = m_ProtocolHashOk ? Color.Green : Color.Red;
            // Printing is allowed even when the hash check failed.
            buttonPrint.Enabled = true;
            // Fills the "Точек" column of the matching list row now that the point count is known.
            foreach (DataGridViewRow row in dataGridViewProtocols.Rows)
                if (row.Tag is int && (int)row.Tag == protocolNumber)
                    row.Cells[5].Value = p.CheckedPointsList.Count;
        }

        private void buttonPrint_Click(object sender, EventArgs e)
        {
            if (m_Protocol == null)
                return;
            // Opens the printing dialog modally for the shown protocol and disposes it when the
            // dialog closes.
            using (FormPrinting f = new FormPrinting(null, null, m_spuInfo, m_NonMTSettings, m_Protocol))
            {
                f.ShowDialog(this);
            }
        }
    }
}
