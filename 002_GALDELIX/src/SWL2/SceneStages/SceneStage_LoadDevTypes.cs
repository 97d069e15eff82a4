/*
 * Startup stage that settles which device family to use and loads the slave device types supported
 * for it. The family comes from the config stage's settings unless useThisDevicesTypes is set or
 * no settings are available, in which case the value passed to the constructor is used. No loaded
 * types means Error and blocks the next stage.
 */
using System;
using System.Collections.Generic;
using GALDELIX.DataIO;

namespace SWL2.SceneStages
{
    internal sealed class SceneStage_LoadDevTypes : ASceneStage
    {
        System.Collections.Generic.SortedList<string, System.Type> m_SupportedSlaveDevices;
        SceneStage_LoadConfig m_configStageRef; // Могли не загружать конфигурацию - тогда здесь NULL
        GALDELIX.DataIO.AvailableDevicesFamiliesEnum m_UsedDevicesFamily;

        public SortedList<string, Type> SupportedSlaveDevices
        {
            get { return m_SupportedSlaveDevices; }
        }

        /// <summary>
        /// With a null config stage or null settings, the constructor's family is used whatever
        /// this flag says.
        /// </summary>
        bool m_useThisDevicesTypes = false; // Если тру и явно задали m_UsedDevicesFamily - то берём тот, что явно задали, а не тот, что прописан в конфиге
        public string OldSWSettingsHashStr;

        #region ASceneStage Members

        /// <summary>
        /// configStageRef может быть и null
        /// </summary>
        public SceneStage_LoadDevTypes(SceneStage_LoadConfig configStageRef, ProcessStageDLG reportDlg, GALDELIX.DataIO.AvailableDevicesFamiliesEnum _UsedDevicesFamily, bool useThisDevicesTypes, object tag = null)
            : base(false, reportDlg, tag)
        {
            m_configStageRef = configStageRef;
            m_UsedDevicesFamily = _UsedDevicesFamily;
            m_useThisDevicesTypes = useThisDevicesTypes;
        }

        public override void StageProcessImpl()
        {
            this.ReportProgress(-1, "Загрузка поддерживаемых устройств...");

            // This handles both an absent config stage and one that found no settings.
            VK_ZALLAZO_Ver8.JalvoZaSettings configStage = m_configStageRef != null ? m_configStageRef.SWSettings : null;
            if (configStage != null && !m_useThisDevicesTypes)
                m_UsedDevicesFamily = configStage.UsedDevicesFamily;
            m_SupportedSlaveDevices = GALDELIX.DataIO.SlaveDevice_v3.S_GetSupportedSlaveDeviceTypes(m_UsedDevicesFamily);

            // Unlike the other stages, this one stops the sequence when the result is empty.
            m_GoodToNextStage = m_SupportedSlaveDevices.Count != 0;
            m_SceneResult = (m_SupportedSlaveDevices.Count == 0 ? SceneResult.Error : SceneResult.OK);
            // The count is reported even when it is zero.
            m_SceneResultText = "Загружено " + m_SupportedSlaveDevices.Count.ToString();
        }

        #endregion
    }
}
