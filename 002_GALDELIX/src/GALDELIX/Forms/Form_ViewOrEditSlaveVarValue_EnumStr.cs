/*
 * Dialog for picking a new value of an enumerated slave variable from its ValuesMap. On load, the
 * map's values fill the combo box in map order, and the entry whose key equals the current
 * VariableValue is selected. The combo index then maps back to a key when a write button is
 * pressed. Both write buttons use one handler. It stores the chosen key in M_NewValueObj, sets
 * M_WriteNow only for the immediate-write button and closes with DialogResult.Yes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GALDELIX.DataIO;

using AUValue = GALDELIX.DataIO.SlaveVar_Enums;
using AUValueObj = System.UInt64;


namespace GALDELIX.Forms
{
 internal class Form_ViewOrEditSlaveVarValue_EnumStr: Form, ISlaveVariableEditingControl
 {
  readonly bool m_viewOnly;
  readonly AUValue m_SlaveVar_Src;

  public object M_NewValueObj;
  public bool M_WriteNow;

  System.ComponentModel.IContainer components;
  Label label1;
  Button buttonCancel;
  Button buttonWriteNow;
  Button buttonWriteAfter;
  ComboBox comboBox1;

  public Form_ViewOrEditSlaveVarValue_EnumStr()
  {
   InitializeComponent();
  }

  public Form_ViewOrEditSlaveVarValue_EnumStr(AUValue slaveVar): this()
  {
   m_viewOnly = false;
   m_SlaveVar_Src = slaveVar;
  }

  ASlaveVariable ISlaveVariableEditingControl.SlaveVar
  {
   get
   {
    return m_SlaveVar_Src;
   }
  }

  object ISlaveVariableEditingControl.M_NewValueObj
  {
   get
   {
    return M_NewValueObj;
   }
  }

  bool ISlaveVariableEditingControl.M_WriteNow
  {
   get
   {
    return M_WriteNow;
   }
  }

  void Form_Load(object sender, EventArgs e)
  {
   buttonCancel.Enabled = true;
   buttonCancel.Text = m_viewOnly ? "Закрыть" : "Отмена";
   Text = "Изменение значения";

   int idxToSelect = -1;

   // Combo index i matches map index i, which the write handler relies on when it reads Keys by
   // SelectedIndex.
   for(int i = 0; i < m_SlaveVar_Src.ValuesMap.Count; i++)
   {
    comboBox1.Items.Add(m_SlaveVar_Src.ValuesMap.Values[i]);
    if (m_SlaveVar_Src.ValuesMap.Keys[i] == m_SlaveVar_Src.VariableValue)
    {
     idxToSelect = i;
    }
   }

   if (idxToSelect >= 0)
   {
    comboBox1.SelectedIndex = idxToSelect;
   }else
   {
    // If no key matches the current value, nothing is selected and both write buttons stay
    // disabled.
    MessageBox.Show("Неизвестный элемент " + m_SlaveVar_Src.VariableValue);
   }

   // Writing is offered only for a known current value on a writable variable; the
   // selection-change handler keeps this rule afterwards.
   buttonWriteNow.Enabled  = idxToSelect >= 0 && m_SlaveVar_Src.CanWrite;
   buttonWriteAfter.Enabled = idxToSelect >= 0 && m_SlaveVar_Src.CanWrite;
  }

  void buttonWriteAfter_Click(object sender, EventArgs e)
  {
   if (comboBox1.SelectedIndex >= 0)
   {
    M_NewValueObj = m_SlaveVar_Src.ValuesMap.Keys[comboBox1.SelectedIndex];
    // The sender tells the two buttons apart: the immediate-write button gives true, the other
    // gives false.
    M_WriteNow = ReferenceEquals(sender, buttonWriteNow);
    DialogResult = DialogResult.Yes;
   }else{
    MessageBox.Show("Выберите значение или нажмите Отмена");
   }
  }

  void buttonCancel_Click(object sender, EventArgs e)
  {
   DialogResult = DialogResult.No;
  }

  void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
  {
   var idx = ((ComboBox)sender).SelectedIndex;
   buttonWriteNow.Enabled = idx >= 0 && m_SlaveVar_Src.CanWrite;
   buttonWriteAfter.Enabled = idx >= 0 && m_SlaveVar_Src.CanWrite;
  }

  protected override void Dispose(bool disposing)
  {
   if (disposing && components != null)
   {
    components.Dispose();
   }
   base.Dispose(disposing);
  }

  void InitializeComponent()
  {
   label1 = new Label();
   buttonCancel = new Button();
   buttonWriteNow = new Button();
   buttonWriteAfter = new Button();
   comboBox1 = new ComboBox();
   SuspendLayout();
   //
   // label1
   //
   label1.AutoSize = true;
   label1.Location = new Point(12, 17);
   label1.Name = "label1";
   label1.Size = new Size(73, 17);
   label1.TabIndex = 10;
   label1.Text = "Значение";
   //
   // buttonCancel
   //
   buttonCancel.DialogResult = DialogResult.Cancel;
   buttonCancel.Enabled = false;
   buttonCancel.Location = new Point(15, 54);
   buttonCancel.Name = "buttonCancel";
   buttonCancel.Size = new Size(114, 33);
   buttonCancel.TabIndex = 1;
   buttonCancel.Text = "Отмена";
   buttonCancel.UseVisualStyleBackColor = true;
   //
   // buttonWriteNow
   //
   buttonWriteNow.Enabled = false;
   buttonWriteNow.Location = new Point(135, 54);
   buttonWriteNow.Name = "buttonWriteNow";
   buttonWriteNow.Size = new Size(114, 33);
   buttonWriteNow.TabIndex = 2;
   buttonWriteNow.Text = "Записать";
   buttonWriteNow.UseVisualStyleBackColor = true;
   buttonWriteNow.Click += new EventHandler(buttonWriteAfter_Click);
   //
   // buttonWriteAfter
   //
   buttonWriteAfter.Enabled = false;
   buttonWriteAfter.Location = new Point(255, 54);
   buttonWriteAfter.Name = "buttonWriteAfter";
   buttonWriteAfter.Size = new Size(141, 33);
   buttonWriteAfter.TabIndex = 3;
   buttonWriteAfter.Text = "Записать позже";
   buttonWriteAfter.UseVisualStyleBackColor = true;
   buttonWriteAfter.Click += new EventHandler(buttonWriteAfter_Click);
   //
   // comboBox1
   //
   comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
   comboBox1.FormattingEnabled = true;
   comboBox1.Location = new Point(101, 14);
   comboBox1.Name = "comboBox1";
   comboBox1.Size = new Size(295, 24);
   comboBox1.TabIndex = 11;
   comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
   //
   // Form_ViewOrEditSlaveVarValue_EnumStr
   //
   AcceptButton = buttonWriteAfter;
   AutoScaleDimensions = new SizeF(8F, 16F);
   AutoScaleMode = AutoScaleMode.Font;
   CancelButton = buttonCancel;
   ClientSize = new Size(408, 104);
   Controls.Add(comboBox1);
   Controls.Add(buttonWriteAfter);
   Controls.Add(buttonWriteNow);
   Controls.Add(buttonCancel);
   Controls.Add(label1);
   Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
   FormBorderStyle = FormBorderStyle.FixedToolWindow;
   Margin = new Padding(4);
   Name = "Form_ViewOrEditSlaveVarValue_EnumStr";
   StartPosition = FormStartPosition.CenterParent;
   Load += new EventHandler(Form_Load);
   ResumeLayout(false);
   PerformLayout();
  }
 }
}
