/*
 * Reading runs as a chain of asynchronous requests. The read button asks for the first record.
 * Each completion arrives on the scheduler's thread and is marshalled to the UI thread. RecordDone
 * then adds a row and requests the record one archive step later. m_Reading is the shared stop
 * flag: Stop, closing the form or any stop condition clears it, and a completion that arrives
 * after that is ignored. m_RecordsRead and m_LastRecordDT drive the count and repeat checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using GALDELIX.DataIO;

namespace GALDELIX.Forms.Devices
{
 /// <summary>
 /// Reads the archive records of a device (IHasArchivesAndReports) one after another from a
 /// date on, and shows them in a table: one row per record, one column per record variable.
 /// Reading stops when the count is reached, a record fails, or the device gives no newer record.
 /// </summary>
 internal class Form_Report_Universal: Form
 {
  readonly IHasArchivesAndReports m_Device;
  bool m_Reading;
  int m_RecordsRead;
  DateTime m_LastRecordDT;

  ComboBox comboBoxArchive;
  ComboBox comboBoxChannel;
  DateTimePicker dateTimePickerFrom;
  NumericUpDown numericCount;
  Button buttonRead;
  Button buttonStop;
  DataGridView dataGridView1;
  Label labelState;

  public Form_Report_Universal(IHasArchivesAndReports device)
  {
   InitializeComponent();
   m_Device = device;
   // A null list from the device leaves the combo empty; an empty archive list keeps the read
   // button disabled.
   foreach (KeyValuePair<ArchiveTypeEnum, string> a in device.SupportedArchives ?? new KeyValuePair<ArchiveTypeEnum, string>[0])
    comboBoxArchive.Items.Add(new Item(a.Key, a.Value));
   foreach (KeyValuePair<uint, string> c in device.AvailableChannels ?? new KeyValuePair<uint, string>[0])
    comboBoxChannel.Items.Add(new Item(c.Key, c.Value));
   if (comboBoxArchive.Items.Count != 0) comboBoxArchive.SelectedIndex = 0;
   if (comboBoxChannel.Items.Count != 0) comboBoxChannel.SelectedIndex = 0;
   // The channel combo is enabled only when there is a choice; with no channels the read uses
   // channel 0.
   comboBoxChannel.Enabled = comboBoxChannel.Items.Count > 1;
   buttonRead.Enabled = comboBoxArchive.Items.Count != 0;
  }

  /// <summary>A list entry: the value and its name.</summary>
  class Item
  {
   public readonly object Value;
   readonly string m_Text;
   public Item(object value, string text) { Value = value; m_Text = text; }
   public override string ToString() { return m_Text; }
  }

  /// <summary>
  /// Requires a selected archive, which the constructor ensures whenever the read button is
  /// enabled.
  /// </summary>
  ArchiveTypeEnum SelectedArchive { get { return (ArchiveTypeEnum)((Item)comboBoxArchive.SelectedItem).Value; } }

  void buttonRead_Click(object sender, EventArgs e)
  {
   dataGridView1.Rows.Clear();
   // Clearing the columns lets AddRow rebuild the headers from the first record of this read.
   dataGridView1.Columns.Clear();
   m_RecordsRead = 0;
   m_LastRecordDT = DateTime.MinValue;
   SetReading(true);
   uint channel = comboBoxChannel.SelectedItem == null ? 0 : (uint)((Item)comboBoxChannel.SelectedItem).Value;
   labelState.Text = "Чтение записи 1...";
   m_Device.BeginReadFirstArchiveRecord(SelectedArchive, channel, dateTimePickerFrom.Value, null, TransactionDone_THR, null);
  }

  void buttonStop_Click(object sender, EventArgs e)
  {
   // Only clears the flag; a transaction already in flight still completes, and RecordDone drops
   // it.
   SetReading(false);
   labelState.Text = "Чтение остановлено";
  }

  void SetReading(bool reading)
  {
   m_Reading = reading;
   buttonRead.Enabled = !reading;
   buttonStop.Enabled = reading;
   comboBoxArchive.Enabled = dateTimePickerFrom.Enabled = numericCount.Enabled = !reading;
   comboBoxChannel.Enabled = !reading && comboBoxChannel.Items.Count > 1;
  }

  /// <summary>Called by the scheduler's thread.</summary>
  void TransactionDone_THR(object sender, TransactionCompletedEventArgs e)
  {
   // BeginInvoke needs a window handle, so a completion that arrives before the handle exists or
   // after disposal is discarded.
   if (IsHandleCreated && !IsDisposed)
    BeginInvoke(new Action<TransactionCompletedEventArgs>(RecordDone), e);
  }

  void RecordDone(TransactionCompletedEventArgs e)
  {
   if (!m_Reading) return;
   IList<ASlaveVariable> vars = null;
   DateTime recDT = DateTime.MinValue;
   var generic = e.TrObject as HPTask_ReadSingleArchRecord_Generic;
   var uni = e.TrObject as HPTask_ReadSingleArchRecord_UniReport;
   // Only these two task types carry records; any other leaves vars null and ends the read as a
   // failure.
   if (generic != null)
   {
    vars = generic.SingleRecGroupOfVariables != null ? generic.SingleRecGroupOfVariables.VariablesList : generic.SingleRecVariables;
    recDT = generic.ReadedRecordDateTime;
   }
   else if (uni != null)
   {
    vars = uni.SingleRecVariables;
    recDT = uni.ReadedRecordDateTime;
   }
   if (e.TrResult != TransactionResult.Done || vars == null)
   {
    SetReading(false);
    labelState.Text = string.Format("Прочитано записей: {0}. Чтение прервано: {1}", m_RecordsRead, e.TrResult_Txt);
    return;
   }
   // A device past its last record answers with the last one again (or an older one).
   if (m_RecordsRead != 0 && recDT <= m_LastRecordDT)
   {
    SetReading(false);
    labelState.Text = string.Format("Прочитано записей: {0}. Больше записей нет", m_RecordsRead);
    return;
   }
   AddRow(vars);
   m_RecordsRead++;
   m_LastRecordDT = recDT;
   // For example, a count of 24 stops right after the 24th row is added.
   if (m_RecordsRead >= numericCount.Value)
   {
    SetReading(false);
    labelState.Text = string.Format("Прочитано записей: {0}", m_RecordsRead);
    return;
   }
   labelState.Text = string.Format("Чтение записи {0}...", m_RecordsRead + 1);
   // The next date comes from the record's own date, not from the requested one: a Day record
   // dated 05.03 00:00 asks for 06.03 00:00.
   m_Device.BeginReadNextArchiveRecord(NextRecordDT(recDT), null, null);
  }

  /// <summary>The date of the record after one of recDT in the chosen archive.</summary>
  DateTime NextRecordDT(DateTime recDT)
  {
   switch (SelectedArchive)
   {
    case ArchiveTypeEnum.Day: return recDT.AddDays(1);
    case ArchiveTypeEnum.Month: return recDT.AddMonths(1);
    case ArchiveTypeEnum.Minute: return recDT.AddMinutes(1);
    // Hour and any other archive type step by one hour.
    default: return recDT.AddHours(1);
   }
  }

  /// <summary>
  /// Hidden variables are skipped. Columns are named c0, c1, … and built once from the first
  /// record's visible variables. A later record with more visible variables is cut short, and one
  /// with fewer leaves its trailing cells empty.
  /// </summary>
  void AddRow(IList<ASlaveVariable> vars)
  {
   List<ASlaveVariable> shown = new List<ASlaveVariable>();
   foreach (ASlaveVariable v in vars)
    if ((v.SpecialApplicable & SpecialApplicableOfSlaveVar.Hidden) == 0) shown.Add(v);
   if (dataGridView1.Columns.Count == 0)
    foreach (ASlaveVariable v in shown)
     dataGridView1.Columns.Add("c" + dataGridView1.Columns.Count, string.IsNullOrEmpty(v.MeasUnitStr) ? v.Name : v.Name + ", " + v.MeasUnitStr);
   object[] cells = new object[dataGridView1.Columns.Count];
   for (int i = 0; i < cells.Length && i < shown.Count; i++)
    cells[i] = shown[i].GetFormattedValue();
   dataGridView1.Rows.Add(cells);
  }

  protected override void OnFormClosing(FormClosingEventArgs e)
  {
   // Any completion already queued through BeginInvoke then returns at once in RecordDone.
   m_Reading = false;
   base.OnFormClosing(e);
  }

  /// <summary>
  /// The start date defaults to yesterday at midnight and the count to 24; the grid and status
  /// label are anchored so they resize with the window.
  /// </summary>
  void InitializeComponent()
  {
   Label label1 = new Label { AutoSize = true, Location = new Point(12, 15), Text = "Архив" };
   comboBoxArchive = new ComboBox { Name = "comboBoxArchive", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 12), Size = new Size(200, 24), TabIndex = 0 };
   Label label2 = new Label { AutoSize = true, Location = new Point(290, 15), Text = "Канал" };
   comboBoxChannel = new ComboBox { Name = "comboBoxChannel", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(350, 12), Size = new Size(160, 24), TabIndex = 1 };
   Label label3 = new Label { AutoSize = true, Location = new Point(12, 47), Text = "С даты" };
   dateTimePickerFrom = new DateTimePicker { Name = "dateTimePickerFrom", Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy HH:mm", Location = new Point(80, 44), Size = new Size(200, 24), TabIndex = 2, Value = DateTime.Today.AddDays(-1) };
   Label label4 = new Label { AutoSize = true, Location = new Point(290, 47), Text = "Записей" };
   numericCount = new NumericUpDown { Name = "numericCount", Location = new Point(350, 44), Minimum = 1, Maximum = 10000, Value = 24, Size = new Size(80, 24), TabIndex = 3 };
   buttonRead = new Button { Name = "buttonRead", Location = new Point(520, 10), Size = new Size(110, 28), TabIndex = 4, Text = "Читать" };
   buttonRead.Click += new EventHandler(buttonRead_Click);
   buttonStop = new Button { Name = "buttonStop", Enabled = false, Location = new Point(520, 42), Size = new Size(110, 28), TabIndex = 5, Text = "Стоп" };
   buttonStop.Click += new EventHandler(buttonStop_Click);
   dataGridView1 = new DataGridView { Name = "dataGridView1", AllowUserToAddRows = false, AllowUserToDeleteRows = false, ReadOnly = true, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(12, 78), Size = new Size(760, 350), TabIndex = 6 };
   labelState = new Label { Name = "labelState", Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(12, 434), Size = new Size(760, 20) };
   ClientSize = new Size(784, 461);
   Controls.AddRange(new Control[] { label1, comboBoxArchive, label2, comboBoxChannel, label3, dateTimePickerFrom, label4, numericCount, buttonRead, buttonStop, dataGridView1, labelState });
   Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
   StartPosition = FormStartPosition.CenterParent;
   Text = "Архивы и отчёты";
  }
 }
}
