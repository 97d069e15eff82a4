namespace SPUDBModule
{
    using System.Resources;
    using System.Collections.Generic;
    using System.Collections;
    using System.Windows.Forms;

    using SPU_33.CommonTypes;


    /// <summary>
    /// Определение ГЛОБАЛЬНОГО компонента СПУ
    /// Класс "Просмотр результатов проведенных проверок из базы данных"  
    /// </summary>
    [ASPUComponent]
    public class ISPUComponent_FormViewCheckResultsFromDB : ISPUVisualComponent
    {
        // Наименоание компонента
        string ISPUVisualComponent.ComponentName
        {
            get
            {
                // The host identifies this component by this returned name, which matches the
                // viewer form class.
                return "FormViewCheckResultsFromDB";
            }
        }

        bool ISPUVisualComponent.AccessEnabled(int aFlags)
        {
            // Access is granted only when bit 2 of the operator access flags is set. For example,
            // flags 10 (8 + 2) grant access, while flags 8 alone do not.
            bool isAccess = ((aFlags & 2) != 0);
            return isAccess;
        }

        /// <summary>
        /// Создает корневую форму компонента
        /// </summary>
        /// <param name="spuInfo">Ссылка на SPU_33 для доступа необходимым процедурам системы</param>
        /// <param name="spuComponents">Список компонентов проекта.</param>
        /// <returns></returns>
        Form ISPUVisualComponent.CreateMainForm(SPUDeviceInfo spuInfo, IList<object> spuComponents)
        {
            // Either reference stays null when no component of that type is present, and it is
            // passed to the form as null.
            SPUDBModule spuDBModule = null;
            SPUNonMTSettings spuNonMTSettings = null;

            // находим ссылку на компонент по работе с базой данных
            foreach (object ob in spuComponents)
            {
                // находим наш компонент по типу
                if (spuDBModule == null && ob is SPUDBModule)
                {
                    // The first match wins, so duplicates later in the list are ignored.
                    spuDBModule = (SPUDBModule)ob;
                }

                // This is an independent check, so one object list yields both references in one
                // pass.
                if (spuNonMTSettings == null && ob is SPUNonMTSettings)
                {
                    spuNonMTSettings = (SPUNonMTSettings)ob;
                }
            }

            // Создать форму
            FormViewCheckResultsFromDB form = new FormViewCheckResultsFromDB(spuInfo, spuComponents, spuDBModule, spuNonMTSettings);
            
            return form;
        }

        /// <summary>
        /// Операции перед отображением – загрузка данных и прочее
        /// К сожалению, из-за сложности интерактивного взаимодействия библиотек – пришлось все делать в вызывающей программе
        /// </summary>
        /// <param name="aFlags"></param>
        /// <param name="form"></param>
        /// <param name="canEditData"></param>
        /// <returns></returns>
        string ISPUVisualComponent.LoadInfoAndReturnTxtError(int aFlags, Form form, bool canEditData, object userData)
        {
            // Nothing is loaded here, so the method always returns null, meaning no error.
            string strError = null;

            return strError;
        }

        /// <summary>
        /// Работа в текущей версии – не завершена, можно будет добавить просмотр профилей, аварий и истории измерений
        /// 
        /// </summary>
        /// <param name="form">Ссылка на форму</param>
        /// <returns>null или текст ошибки</returns>
        string ISPUVisualComponent.GetResultData(Form form, out object result)
        {

            // The result is null in every case, so callers get only the error text from this
            // viewer.
            result = null;
            string strError = null;

            var formFormCheckingDevice = form as FormViewCheckResultsFromDB;


            if (formFormCheckingDevice == null)
            {

                // Error text is returned when the form is not the results viewer.
                strError = "Неподходящий объект формы";
            }

            return strError;
        }
    }
}
