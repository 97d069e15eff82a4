using System.Windows.Forms;

namespace SPUDBModule
{
    /// <summary>
    /// Форма списка операторов. Компоненты модуля узнают её в GetResultData (результат - список
    /// операторов); модуль её не создаёт.
    /// </summary>
    public class FormViewUsers : Form
    {
        public FormViewUsers()
        {
            Text = "Операторы";
        }
    }
}
