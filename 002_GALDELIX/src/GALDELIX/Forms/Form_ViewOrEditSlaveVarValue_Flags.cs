/*
 * Lists the named bits of a flags variable as checkboxes, ticked from the loaded value, and
 * returns an edited value through ISlaveVariableEditingControl. Form_Load adds one FlagItem for
 * each bit that has a non-empty name and lies within DataSize·8 bits. CheckedValue ORs together
 * the bits of the ticked items. The shared write handler merges that into the current value so
 * unnamed bits are kept, stores whether buttonWriteNow was pressed, and closes with
 * DialogResult.Yes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GALDELIX.DataIO;

namespace GALDELIX.Forms
{
 /// <summary>Shows the bits of a flags variable (SlaveVar_Flags) with their names, and edits them.</summary>
 internal class Form_ViewOrEditSlaveVarValue_Flags: Form, ISlaveVariableEditingControl
 {
  readonly bool m_viewOnly;
  readonly SlaveVar_Flags m_SlaveVar_Src;

  public object M_NewValueObj;
  public bool M_WriteNow;

  CheckedListBox checkedListBox1;
  Label labelValue;
  Button buttonCancel;
  Button buttonWriteNow;
  Button buttonWriteAfter;

  public Form_ViewOrEditSlaveVarValue_Flags(SlaveVar_Flags slaveVar, bool viewOnly)
  {
   InitializeComponent();
   m_viewOnly = viewOnly;
   m_SlaveVar_Src = slaveVar;
  }

  ASlaveVariable ISlaveVariableEditingControl.SlaveVar { get { return m_SlaveVar_Src; } }
  object ISlaveVariableEditingControl.M_NewValueObj { get { return M_NewValueObj; } }
  bool ISlaveVariableEditingControl.M_WriteNow { get { return M_WriteNow; } }

  /// <summary>Value of the ticked bits</summary>
  ulong CheckedValue
  {
   get
   {
    ulong v = 0;
    for (int i = 0; i < checkedListBox1.Items.Count; i++)
     if (checkedListBox1.GetItemChecked(i)) v |= 1UL << (int)((FlagItem)checkedListBox1.Items[i]).Bit;
    return v;
   }
  }

  class FlagItem
  {
   public int Bit;
   public string Name;
   /// <summary>
   /// Padding the bit number to two digits keeps the list aligned, so bit 3 shows as "03: "
   /// followed by its name.
   /// </summary>
   public override string ToString() { return Bit.ToString("D2") + ": " + Name; }
  }

  void Form_Load(object sender, EventArgs e)
  {
   Text = m_viewOnly ? m_SlaveVar_Src.Name : "Изменение значения";
   buttonCancel.Text = m_viewOnly ? "Закрыть" : "Отмена";
   string[] names = m_SlaveVar_Src.FlagValuesArray ?? new string[0];
   // The loop stops at whichever is shorter, the name array or the variable's bit width; a null
   // name array yields no items.
   for (int bit = 0; bit < Math.Min(names.Length, m_SlaveVar_Src.DataSize * 8); bit++)
   {
    if (string.IsNullOrEmpty(names[bit])) continue;
    checkedListBox1.Items.Add(new FlagItem { Bit = bit, Name = names[bit] }, m_SlaveVar_Src.IsLoaded && (m_SlaveVar_Src.VariableValue & (1UL << bit)) != 0);
   }
   bool canEdit = !m_viewOnly && m_SlaveVar_Src.CanWrite;
   // Without edit rights the list gets SelectionMode.None, and the write buttons are hidden rather
   // than disabled.
   checkedListBox1.SelectionMode = canEdit ? SelectionMode.One : SelectionMode.None;
   buttonWriteNow.Visible = canEdit;
   buttonWriteAfter.Visible = canEdit;
   // An unloaded variable shows the variable's own formatting, called without a value argument.
   labelValue.Text = m_SlaveVar_Src.IsLoaded ? m_SlaveVar_Src.GetFormattedValue(m_SlaveVar_Src.VariableValue) : m_SlaveVar_Src.GetFormattedValue();
  }

  void buttonWriteAfter_Click(object sender, EventArgs e)
  {
   // Bits without a name keep the value they had.
   ulong named = 0;
   foreach (FlagItem item in checkedListBox1.Items) named |= 1UL << item.Bit;
   // Worked example: with a current value of 0b1110, named bits 0 and 1 (mask 0b0011) and only bit
   // 0 ticked, the result is (0b1110 & ~0b0011) | 0b0001 = 0b1101, so unnamed bits 2 and 3 keep
   // their value.
   M_NewValueObj = (m_SlaveVar_Src.VariableValue & ~named) | CheckedValue;
   M_WriteNow = ReferenceEquals(sender, buttonWriteNow);
   DialogResult = DialogResult.Yes;
  }

  void InitializeComponent()
  {
   checkedListBox1 = new CheckedListBox { CheckOnClick = true, Location = new Point(12, 12), Size = new Size(384, 260), TabIndex = 0 };
   labelValue = new Label { AutoSize = true, Location = new Point(12, 285) };
   buttonCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(15, 310), Size = new Size(114, 33), TabIndex = 1, Text = "Отмена" };
   buttonWriteNow = new Button { Location = new Point(135, 310), Size = new Size(114, 33), TabIndex = 2, Text = "Записать" };
   buttonWriteNow.Click += new EventHandler(buttonWriteAfter_Click);
   buttonWriteAfter = new Button { Location = new Point(255, 310), Size = new Size(141, 33), TabIndex = 3, Text = "Записать позже" };
   buttonWriteAfter.Click += new EventHandler(buttonWriteAfter_Click);
   CancelButton = buttonCancel;
   ClientSize = new Size(408, 355);
   Controls.AddRange(new Control[] { checkedListBox1, labelValue, buttonCancel, buttonWriteNow, buttonWriteAfter });
   Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
   FormBorderStyle = FormBorderStyle.FixedToolWindow;
   StartPosition = FormStartPosition.CenterParent;
   Load += new EventHandler(Form_Load);
  }
 }
}
