namespace SPUDBModule
{
    using System.Resources;
    using System.Collections.Generic;
    using System.Collections;
    using System.Windows.Forms;

    using SPU_33.CommonTypes;

    /// <summary>
    /// Определение ГЛОБАЛЬНОГО компонента СПУ
    /// Класс "Проведение проверки УУРГ" 
    ///
    /// </summary>
    [ASPUComponent]
    public class ISPUComponent_FormRunCheck : ISPUVisualComponent
    {
        // Наименоание компонента
        string ISPUVisualComponent.ComponentName
        {
            get
            {
                // The host identifies this component by this returned name, which matches the form
                // class it creates.
                return "FormCheckingDevice";
            }
        }

        bool ISPUVisualComponent.AccessEnabled(int aFlags)
        {
            // Access is granted only when bit 8 of the operator access flags is set, whatever the
            // other bits hold. For example, flags 10 (8 + 2) grant access, while flags 2 do not.
            bool isAccess = ((aFlags & 8) != 0);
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
            // Both references stay null if no component of that type is loaded, and the form is
            // then created with null for it.
            SPUDBModule spuDBModule = null;

            SPUNonMTSettings spuNonMTSettings = null;

            // находим ссылку на компонент по работе с базой данных
            foreach (object ob in spuComponents)
            {
                // находим наш компонент по типу
                if (spuDBModule == null && ob is SPUDBModule)
                {
                    // Only the first database module in the list is kept, because the null check
                    // skips any later matches.
                    spuDBModule = (SPUDBModule)ob;
                }
                // This is a separate check, not an else branch, so a single pass can pick up both
                // the database module and the settings.
                if (spuNonMTSettings == null && ob is SPUNonMTSettings)
                {
                    spuNonMTSettings = (SPUNonMTSettings)ob;
                }
            }

            // Создать форму
            FormCheckingDevice form = new FormCheckingDevice(spuDBModule, spuNonMTSettings, false);

            // ссылка на общую информацию
            form.m_spuInfoRef = spuInfo;
            // The form keeps the whole component list as well as the host info, so it can look up
            // other components itself.
            form.m_spuComponents = spuComponents;

            return form;
        }

        /// <summary>
        /// Операции перед отображением – загрузка данных и прочее
        /// К сожалению, из-за сложности интерактивного взаимодействия библиотек – пришлось все делать в вызывающей программе
        /// Вызывается сразу после загрузки проекта
        /// </summary>
        /// <param name="aFlags"></param>
        /// <param name="form"></param>
        /// <param name="canEditData"></param>
        /// <returns></returns>
        string ISPUVisualComponent.LoadInfoAndReturnTxtError(int aFlags, Form form, bool canEditData, object userData)
        {
            // No loading is done here, so this method always reports success with null.
            string strError = null;

            return strError;
        }

        /// <summary>
        /// Получить результирующие данные – получаем список операторов
        /// 
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        string ISPUVisualComponent.GetResultData(Form form, out object result)
        {
            
            result = null;
            string strError = null;

            FormViewUsers formFormCheckingDevice = form as FormViewUsers;

            if (formFormCheckingDevice != null)
            {
                IList<SPUOperatorInfo> list = null;
                result = list;
            }

            else
            {
                // A form of an unexpected type is reported as error text instead of an exception,
                // leaving result null.
                strError = "Неподходящий объект формы";
            }

            return strError;
        }
    }
}
