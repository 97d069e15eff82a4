/*
 * Describes an administrator-only visual component that builds the device-checking form. It takes
 * the database module and non-MT settings from the supplied component list and passes them to the
 * form. Device info and the full component list are then stored on the form. The other two
 * interface methods return a null string, meaning no error, or an error message.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SPU_33.CommonTypes;

namespace SPUDBModule
{
    [ASPUComponent]
    public class ISPUComponent_FormRunCheckMaster : ISPUVisualComponent
    {
        string ISPUVisualComponent.ComponentName
        {
            get
            {
                return "FormCheckingDeviceMaster";
            }
        }

        /// <summary>
        /// Bitwise test that passes whenever the administrator group bit is set, even when other
        /// group bits are set alongside it.
        /// </summary>
        bool ISPUVisualComponent.AccessEnabled(int aFlags)
        {
            //Доступ к администраторской форме возможен только для админа
            return ((aFlags & (int)(EDefaultGroups.uAdministrator)) != 0);
        }

        Form ISPUVisualComponent.CreateMainForm(SPUDeviceInfo spuInfo, IList<object> spuComponents)
        {

            SPUDBModule dbModuleRef = null;
            SPUNonMTSettings spuNonMTSettings = null;
            

            // Only the first instance of each type is kept. A missing type leaves null for the
            // form constructor.
            foreach (object aComponent in spuComponents)
            {
                if (dbModuleRef == null && aComponent is SPUDBModule)
                {
                    dbModuleRef = (SPUDBModule)aComponent;
                }

                if ((spuNonMTSettings == null) && (aComponent is SPUNonMTSettings))
                {
                    spuNonMTSettings =  ((SPUNonMTSettings)aComponent);
                }
            }

            //Создаем форму и устанавливаем некоторые поля, которые по идее должны быть в базовом классе формы спу
            FormCheckingDevice_v2 aForm = new FormCheckingDevice_v2(dbModuleRef, spuNonMTSettings);
            // These assignments happen after construction, so the fields are still unset while the
            // constructor runs.
            aForm.m_spuInfoRef = spuInfo;
            aForm.m_spuComponents = spuComponents;


            return aForm;

        }

        string ISPUVisualComponent.LoadInfoAndReturnTxtError(int aFlags, Form form, bool canEditData, object userData)
        {
            // Always null, reported to the caller as no error.
            string res = null;

            return res;
        }

        string ISPUVisualComponent.GetResultData(Form form, out object result)
        {
            result = null;
            string res = null;

            FormViewUsers aFormViewUsers = form as FormViewUsers;
            // A null return means success, with result left null. Any other form type gets the
            // error text instead.
            if (aFormViewUsers != null)
            {
                IList<SPUOperatorInfo> user = null;
                result = user;
            }
            else
            {
                res = "Неподходящий объект формы";
            }

            return res;
        }


    }

}
