/*
 * Startup stage that loads the settings for a given subtype UID from the registry or a file. It
 * exposes them through SWSettings, together with the previous settings hash in
 * OldSWSettingsHashStr. If nothing is found it reports Error with a message, yet it still lets the
 * next stage run.
 */
namespace SWL2.SceneStages
{
    internal sealed class SceneStage_LoadConfig : ASceneStage
    {
        private readonly string m_SWSubTypeUIDStr;
        private VK_ZALLAZO_Ver8.JalvoZaSettings m_SWSettings;
        public string OldSWSettingsHashStr;

        #region ASceneStage Members

        public VK_ZALLAZO_Ver8.JalvoZaSettings SWSettings
        {
            get { return m_SWSettings; }
        }

        public SceneStage_LoadConfig(string _SWSubTypeUIDStr, ProcessStageDLG reportDlg = null, object tag = null)
            : base(false, reportDlg, tag)
        {
            m_SWSubTypeUIDStr = _SWSubTypeUIDStr;
        }

        public override void StageProcessImpl()
        {
            this.ReportProgress(-1, "Загрузка настроек...");

            m_SWSettings = VK_ZALLAZO_Ver8.JalvoZaSettings.LoadFromRegistryOrFile(m_SWSubTypeUIDStr, out OldSWSettingsHashStr);

            // Set even when loading fails, so later stages such as SceneStage_LoadDevTypes must
            // cope with a null SWSettings.
            m_GoodToNextStage = true;
            if (m_SWSettings == null)
            {
                m_SceneResultText = "Настройки не найдены";
            }

            m_SceneResult = (m_SWSettings == null ? SceneResult.Error : SceneResult.OK);
        }
        #endregion
    }
}
