/*
 * Shows a date-time variable in a picker and, when editable, hands a new value back through
 * ISlaveVariableEditingControl. Form_Load fills the controls from the variable and enables them.
 * Both write buttons share one handler, which stores the picker value, records whether
 * buttonWriteNow was pressed and closes with DialogResult.Yes; the write itself is left to the
 * caller. Cancel closes with DialogResult.Cancel and leaves M_NewValueObj null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GALDELIX.DataIO;

namespace GALDELIX.Forms
{
 /// <summary>Shows and edits the value of a date-time variable (SlaveVar_DateTime).</summary>
 internal class Form_ViewOrEditSlaveVarValue_DateTime: Form, ISlaveVariableEditingControl
 {
  readonly bool m_viewOnly;
  readonly SlaveVar_DateTime m_SlaveVar_Src;

  public object M_NewValueObj;
  public bool M_WriteNow;

  Label label1;
  DateTimePicker dateTimePicker1;
  Button buttonNow;
  Button buttonCancel;
  Button buttonWriteNow;
  Button buttonWriteAfter;

  public Form_ViewOrEditSlaveVarValue_DateTime(SlaveVar_DateTime slaveVar, bool viewOnly)
  {
   InitializeComponent();
   m_viewOnly = viewOnly;
   m_SlaveVar_Src = slaveVar;
  }

  ASlaveVariable ISlaveVariableEditingControl.SlaveVar { get { return m_SlaveVar_Src; } }
  object ISlaveVariableEditingControl.M_NewValueObj { get { return M_NewValueObj; } }
  bool ISlaveVariableEditingControl.M_WriteNow { get { return M_WriteNow; } }

  void Form_Load(object sender, EventArgs e)
  {
   Text = m_viewOnly ? m_SlaveVar_Src.Name : "Изменение значения";
   buttonCancel.Text = m_viewOnly ? "Закрыть" : "Отмена";
   // Only a loaded value inside the picker's MinDate..MaxDate range is shown, because assigning a
   // date outside that range throws; otherwise the picker keeps the current time it was created
   // with.
   if (m_SlaveVar_Src.IsLoaded && m_SlaveVar_Src.VariableValue >= dateTimePicker1.MinDate && m_SlaveVar_Src.VariableValue <= dateTimePicker1.MaxDate)
    dateTimePicker1.Value = m_SlaveVar_Src.VariableValue;
   // Editing needs both an editable dialog and a writable variable; otherwise the picker, the Now
   // button and both write buttons are disabled.
   bool canEdit = !m_viewOnly && m_SlaveVar_Src.CanWrite;
   dateTimePicker1.Enabled = canEdit;
   buttonNow.Enabled = canEdit;
   buttonWriteNow.Enabled = canEdit;
   buttonWriteAfter.Enabled = canEdit;
  }

  void buttonNow_Click(object sender, EventArgs e)
  {
   dateTimePicker1.Value = DateTime.Now;
  }

  void buttonWriteAfter_Click(object sender, EventArgs e)
  {
   M_NewValueObj = dateTimePicker1.Value;
   // The sender tells the two buttons apart: only buttonWriteNow sets M_WriteNow, while
   // buttonWriteAfter leaves it false.
   M_WriteNow = ReferenceEquals(sender, buttonWriteNow);
   DialogResult = DialogResult.Yes;
  }

  void InitializeComponent()
  {
   label1 = new Label { AutoSize = true, Location = new Point(12, 17), Text = "Значение" };
   dateTimePicker1 = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy HH:mm:ss", Location = new Point(101, 14), Size = new Size(200, 24), TabIndex = 0 };
   buttonNow = new Button { Location = new Point(307, 12), Size = new Size(89, 28), TabIndex = 1, Text = "Сейчас" };
   buttonNow.Click += new EventHandler(buttonNow_Click);
   buttonCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(15, 54), Size = new Size(114, 33), TabIndex = 2, Text = "Отмена" };
   buttonWriteNow = new Button { Location = new Point(135, 54), Size = new Size(114, 33), TabIndex = 3, Text = "Записать" };
   buttonWriteNow.Click += new EventHandler(buttonWriteAfter_Click);
   buttonWriteAfter = new Button { Location = new Point(255, 54), Size = new Size(141, 33), TabIndex = 4, Text = "Записать позже" };
   buttonWriteAfter.Click += new EventHandler(buttonWriteAfter_Click);
   AcceptButton = buttonWriteAfter;
   CancelButton = buttonCancel;
   ClientSize = new Size(408, 104);
   Controls.AddRange(new Control[] { label1, dateTimePicker1, buttonNow, buttonCancel, buttonWriteNow, buttonWriteAfter });
   Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
   FormBorderStyle = FormBorderStyle.FixedToolWindow;
   StartPosition = FormStartPosition.CenterParent;
   Load += new EventHandler(Form_Load);
  }
 }
}
