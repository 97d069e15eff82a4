/*
 * Registers a visual component named "FormCalibrate" that opens the calibration form.
 * AccessEnabled decides from the user's flags whether it may be used. CreateMainForm takes the
 * device info and the list of loaded components and passes the database module and the non-MT
 * settings component to the form.
 */
using System.Collections.Generic;
using SPU_33.CommonTypes;
using System.Windows.Forms;

namespace SPUDBModule.SPUCalibrate
{
    [ASPUComponent]
    public class ISPUComponent_FormCalibrate : ISPUVisualComponent
    {
        #region ISPUVisualComponent
        string ISPUVisualComponent.ComponentName { get { return "FormCalibrate"; } }

        bool ISPUVisualComponent.AccessEnabled(int aFlags)
        {
            // Access is allowed if bit 0x40 is set, or if the bits under 0x07000000 equal exactly
            // 0x06000000. So 0x06000000 passes and 0x07000000 fails.
            return (aFlags & 0x40) != 0 || (aFlags & 0x07000000) == 0x06000000;
        }

        Form ISPUVisualComponent.CreateMainForm(SPU_33.CommonTypes.SPUDeviceInfo spuInfo, IList<object> spuComponents)
        {
            SPUDBModule spuDBComponent = null;
            SPUNonMTSettings spuNonMTSettingsComponent = null;
            foreach (var comp in spuComponents)
            {
                // Only the first instance of each type is kept. A type absent from the list
                // reaches the form as null.
                if (spuDBComponent == null && (comp is SPUDBModule)) spuDBComponent = (SPUDBModule)comp;
                if (spuNonMTSettingsComponent == null && (comp is SPUNonMTSettings)) spuNonMTSettingsComponent = (SPUNonMTSettings)comp;
            }
            {
                var res = new SPUCalibrateForm(spuDBComponent, spuNonMTSettingsComponent, false);
                res.m_spuInfoRef = spuInfo; res.m_spuComponents = spuComponents;
                return res;
            }
        }

        string ISPUVisualComponent.LoadInfoAndReturnTxtError(int aFlags, Form form, bool canEditData, object userData)
        {
            // Returns null without loading anything.
            string retStr = null;
            return retStr;
        }

        string ISPUVisualComponent.GetResultData(Form form, out object result)
        {
            result = null;
            string retStr = null;
            if (form is FormViewUsers)
            {
                IList<SPUOperatorInfo> userInfos = null;
                result = userInfos;
            }
            else
                retStr = "Неподходящий объект формы";
            return retStr;
        }
        #endregion
    }

}
