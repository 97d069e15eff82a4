/*
 * Masked password prompt limited to maxLen characters; a given prompt replaces the label text, and
 * OK copies the text into M_RetPassword and returns DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDELIX.Dialogs
{
 /// <summary>Asks for the password of a device group before a write (at most maxLen characters).</summary>
 internal class FormEnterPassword: Form
 {
  public string M_RetPassword;

  Label label1;
  TextBox textBoxPassword;
  Button buttonCancel;
  Button buttonOk;

  public FormEnterPassword(int maxLen, string prompt = null)
  {
   InitializeComponent();
   textBoxPassword.MaxLength = maxLen;
   if (prompt != null)
    label1.Text = prompt;
  }

  void buttonOk_Click(object sender, EventArgs e)
  {
   M_RetPassword = textBoxPassword.Text;
   DialogResult = DialogResult.OK;
  }

  void InitializeComponent()
  {
   label1 = new Label { AutoSize = true, Location = new Point(12, 12), Text = "Введите пароль" };
   textBoxPassword = new TextBox { Location = new Point(15, 38), Size = new Size(300, 24), TabIndex = 0, UseSystemPasswordChar = true };
   buttonCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(15, 74), Size = new Size(114, 33), TabIndex = 2, Text = "Отмена" };
   buttonOk = new Button { Location = new Point(201, 74), Size = new Size(114, 33), TabIndex = 1, Text = "OK" };
   buttonOk.Click += new EventHandler(buttonOk_Click);
   AcceptButton = buttonOk;
   CancelButton = buttonCancel;
   ClientSize = new Size(330, 120);
   Controls.AddRange(new Control[] { label1, textBoxPassword, buttonCancel, buttonOk });
   Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
   FormBorderStyle = FormBorderStyle.FixedToolWindow;
   StartPosition = FormStartPosition.CenterParent;
   Text = "Пароль";
  }
 }
}
