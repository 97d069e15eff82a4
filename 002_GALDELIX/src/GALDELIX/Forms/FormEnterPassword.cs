using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALDELIX.Dialogs
{
    /// <summary>
    /// Asks for a password of at most maxLen characters (hidden input); M_RetPassword holds it
    /// after OK.
    /// </summary>
    internal class FormEnterPassword : Form
    {
        public string M_RetPassword;

        private readonly TextBox m_TextBox = new TextBox();

        public FormEnterPassword(int maxLen) : this(maxLen, null)
        {
        }

        public FormEnterPassword(int maxLen, string prompt)
        {
            Text = "Пароль";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(320, 110);

            Label label = new Label { Text = string.IsNullOrEmpty(prompt) ? "Введите пароль" : prompt, Location = new Point(10, 10), Size = new Size(300, 20) };
            m_TextBox.Location = new Point(10, 35);
            m_TextBox.Size = new Size(300, 20);
            m_TextBox.UseSystemPasswordChar = true;
            if (maxLen > 0)
                m_TextBox.MaxLength = maxLen;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 70), Size = new Size(75, 27) };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(235, 70), Size = new Size(75, 27) };
            ok.Click += (s, e) => M_RetPassword = m_TextBox.Text;
            Controls.AddRange(new Control[] { label, m_TextBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
