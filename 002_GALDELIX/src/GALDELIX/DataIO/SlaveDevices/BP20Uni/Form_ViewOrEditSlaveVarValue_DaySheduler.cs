/*
 * Edits a slave variable's schedule value in a dialog. The constructor unpacks mode, day, hour and
 * minute into the controls. Form_Load enables the controls only when editing is allowed and the
 * variable is writable, and the mode list shows only the fields that mode uses. Either write
 * button packs the controls back through the virtual Pack into M_NewValueObj, sets M_WriteNow and
 * sets DialogResult.Yes; the caller reads both through ISlaveVariableEditingControl. The subclass
 * differs only in reading and packing bytes instead of words.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDELIX.DataIO.SlaveDevices.BP20Uni
{
 /// <summary>
 /// Shows and edits a connection schedule ("Выход на связь"): mode 0 off, 1 hourly, 2 daily,
 /// 3 on the weekdays of a mask (bit x = day x+1), 4 monthly on a day; plus hour and minute.
 /// This one edits the Гранд value (words: mode, day, hour, minute from Word3 down to Word0).
 /// </summary>
 internal class Form_ViewOrEditSlaveVarValue_DaySheduler: Form, ISlaveVariableEditingControl
 {
  readonly bool m_viewOnly;
  readonly ASlaveVariable m_SlaveVar_Src;

  public object M_NewValueObj;
  public bool M_WriteNow;

  ComboBox comboBoxMode;
  CheckBox[] checkBoxDays;
  NumericUpDown numericDay;
  NumericUpDown numericHour;
  NumericUpDown numericMinute;
  Label labelDay;
  Button buttonCancel;
  Button buttonWriteNow;
  Button buttonWriteAfter;

  public Form_ViewOrEditSlaveVarValue_DaySheduler(Grands.Device_GrandUni.SlaveVar_Shedule_Grand slaveVar, bool viewOnly)
   : this(slaveVar, viewOnly, slaveVar.VariableValue.Word3, slaveVar.VariableValue.Word2, slaveVar.VariableValue.Word1, slaveVar.VariableValue.Word0)
  {
  }

  /// <summary>
  /// Out-of-range values fall back: a mode outside the list becomes 0, a day outside 1..31 becomes
  /// 1, hour is capped at 23 and minute at 59. For example, mode 3 with day 21 (binary 10101)
  /// checks Пн, Ср and Пт. An unloaded variable leaves the defaults with mode 0.
  /// </summary>
  protected Form_ViewOrEditSlaveVarValue_DaySheduler(ASlaveVariable slaveVar, bool viewOnly, int mode, int day, int hour, int minute)
  {
   InitializeComponent();
   m_viewOnly = viewOnly;
   m_SlaveVar_Src = slaveVar;
   if (slaveVar.IsLoaded)
   {
    comboBoxMode.SelectedIndex = mode >= 0 && mode < comboBoxMode.Items.Count ? mode : 0;
    for (int x = 0; x < 7; x++) checkBoxDays[x].Checked = mode == 3 && ((day >> x) & 1) != 0;
    numericDay.Value = mode == 4 && day >= 1 && day <= 31 ? day : 1;
    numericHour.Value = Math.Min(hour, 23);
    numericMinute.Value = Math.Min(minute, 59);
   }
   else comboBoxMode.SelectedIndex = 0;
  }

  ASlaveVariable ISlaveVariableEditingControl.SlaveVar { get { return m_SlaveVar_Src; } }
  object ISlaveVariableEditingControl.M_NewValueObj { get { return M_NewValueObj; } }
  bool ISlaveVariableEditingControl.M_WriteNow { get { return M_WriteNow; } }

  /// <summary>The value in the variable's own layout.</summary>
  protected virtual Convert8BytesBlock Pack(int mode, int day, int hour, int minute)
  {
   // The controls keep every value small: the mask is at most 127, day at most 31, hour at most 23
   // and minute at most 59.
   return new Convert8BytesBlock { Word3 = (ushort)mode, Word2 = (ushort)day, Word1 = (ushort)hour, Word0 = (ushort)minute };
  }

  void Form_Load(object sender, EventArgs e)
  {
   Text = m_viewOnly ? m_SlaveVar_Src.Name : "Изменение расписания";
   buttonCancel.Text = m_viewOnly ? "Закрыть" : "Отмена";
   // Every control except the cancel button gets this flag, so in view mode only Закрыть responds.
   bool canEdit = !m_viewOnly && m_SlaveVar_Src.CanWrite;
   foreach (Control c in Controls)
    if (c != buttonCancel) c.Enabled = canEdit;
   // Applies the visibility for the mode set in the constructor; the handler ignores its
   // arguments, so nulls are accepted.
   comboBoxMode_SelectedIndexChanged(null, null);
  }

  void comboBoxMode_SelectedIndexChanged(object sender, EventArgs e)
  {
   // Mode 1 shows only minutes, 2 adds the hour, 3 adds the weekday boxes and 4 the day of month.
   int mode = comboBoxMode.SelectedIndex;
   foreach (CheckBox cb in checkBoxDays) cb.Visible = mode == 3;
   labelDay.Visible = numericDay.Visible = mode == 4;
   numericHour.Visible = mode >= 2;
   numericMinute.Visible = mode >= 1;
  }

  void buttonWriteAfter_Click(object sender, EventArgs e)
  {
   // Shared by both write buttons. Hidden fields are sent as 0; for example, hourly at :30 packs
   // mode 1, day 0, hour 0, minute 30.
   int mode = comboBoxMode.SelectedIndex;
   int day = 0;
   if (mode == 3)
    for (int x = 0; x < 7; x++) day |= checkBoxDays[x].Checked ? 1 << x : 0;
   else if (mode == 4) day = (int)numericDay.Value;
   M_NewValueObj = Pack(mode, day, mode >= 2 ? (int)numericHour.Value : 0, mode >= 1 ? (int)numericMinute.Value : 0);
   // Only the Записать button requests an immediate write; Записать позже stores the value alone.
   M_WriteNow = ReferenceEquals(sender, buttonWriteNow);
   DialogResult = DialogResult.Yes;
  }

  /// <summary>
  /// The weekday boxes and the day-of-month row share one row, and each mode shows at most one of
  /// them. Enter triggers Записать позже.
  /// </summary>
  void InitializeComponent()
  {
   comboBoxMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 12), Size = new Size(384, 24), TabIndex = 0 };
   comboBoxMode.Items.AddRange(new object[] { "Выход на связь отключен", "Ежечасно", "Ежедневно", "По дням недели", "Ежемесячно" });
   comboBoxMode.SelectedIndexChanged += new EventHandler(comboBoxMode_SelectedIndexChanged);
   string[] dayNames = { "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Вс" };
   checkBoxDays = new CheckBox[7];
   for (int x = 0; x < 7; x++)
    checkBoxDays[x] = new CheckBox { AutoSize = true, Location = new Point(12 + 55 * x, 44), Text = dayNames[x], TabIndex = 1 + x };
   labelDay = new Label { AutoSize = true, Location = new Point(12, 47), Text = "Число месяца" };
   numericDay = new NumericUpDown { Location = new Point(130, 44), Minimum = 1, Maximum = 31, Value = 1, Size = new Size(60, 24), TabIndex = 8 };
   Label labelTime = new Label { AutoSize = true, Location = new Point(12, 79), Text = "Время (ч : мин)" };
   numericHour = new NumericUpDown { Location = new Point(130, 76), Maximum = 23, Size = new Size(60, 24), TabIndex = 9 };
   numericMinute = new NumericUpDown { Location = new Point(196, 76), Maximum = 59, Size = new Size(60, 24), TabIndex = 10 };
   buttonCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(15, 112), Size = new Size(114, 33), TabIndex = 11, Text = "Отмена" };
   buttonWriteNow = new Button { Location = new Point(135, 112), Size = new Size(114, 33), TabIndex = 12, Text = "Записать" };
   buttonWriteNow.Click += new EventHandler(buttonWriteAfter_Click);
   buttonWriteAfter = new Button { Location = new Point(255, 112), Size = new Size(141, 33), TabIndex = 13, Text = "Записать позже" };
   buttonWriteAfter.Click += new EventHandler(buttonWriteAfter_Click);
   AcceptButton = buttonWriteAfter;
   CancelButton = buttonCancel;
   ClientSize = new Size(408, 160);
   Controls.Add(comboBoxMode);
   Controls.AddRange(checkBoxDays);
   Controls.AddRange(new Control[] { labelDay, numericDay, labelTime, numericHour, numericMinute, buttonCancel, buttonWriteNow, buttonWriteAfter });
   Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
   FormBorderStyle = FormBorderStyle.FixedToolWindow;
   StartPosition = FormStartPosition.CenterParent;
   Load += new EventHandler(Form_Load);
  }
 }

 /// <summary>The schedule editor of the BP-20 value (bytes: mode, day, hour, minute from Byte3 down to Byte0).</summary>
 internal class Form_ViewOrEditSlaveVarValue_DayShedulerV2: Form_ViewOrEditSlaveVarValue_DaySheduler
 {
  /// <summary>
  /// Same editor, but the value is read from the low four bytes.
  /// </summary>
  public Form_ViewOrEditSlaveVarValue_DayShedulerV2(Device_BP20Uni.SlaveVar_Shedule_BP20 slaveVar, bool viewOnly)
   : base(slaveVar, viewOnly, slaveVar.VariableValue.Byte3, slaveVar.VariableValue.Byte2, slaveVar.VariableValue.Byte1, slaveVar.VariableValue.Byte0)
  {
  }

  protected override Convert8BytesBlock Pack(int mode, int day, int hour, int minute)
  {
   // The byte casts keep only the low 8 bits, which is enough for every value the controls allow.
   return new Convert8BytesBlock { Byte3 = (byte)mode, Byte2 = (byte)day, Byte1 = (byte)hour, Byte0 = (byte)minute };
  }
 }
}
