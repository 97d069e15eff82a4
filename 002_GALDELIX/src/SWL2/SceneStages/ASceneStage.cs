namespace SWL2.SceneStages
{
    /// <summary>
    /// One loading step run by the splash screen: StageProcessImpl does the work and sets the
    /// result; ReportProgress hands the step text to whoever shows it (reportDlg may be set later).
    /// </summary>
    internal abstract class ASceneStage
    {
        protected bool m_GoodToNextStage;
        protected SceneResult m_SceneResult = SceneResult.Undefined;
        protected string m_SceneResultText;
        private readonly object m_Tag;

        public ProcessStageDLG ReportDlg;

        public bool GoodToNextStage { get { return m_GoodToNextStage; } }
        public SceneResult Result { get { return m_SceneResult; } }
        public string ResultText { get { return m_SceneResultText; } }

        protected ASceneStage(bool unused, ProcessStageDLG reportDlg, object tag)
        {
            ReportDlg = reportDlg;
            m_Tag = tag;
        }

        public abstract void StageProcessImpl();

        protected void ReportProgress(int stageProgress, string operationText)
        {
            ProcessStageDLG dlg = ReportDlg;
            if (dlg != null)
                dlg(this, stageProgress, operationText, m_Tag);
        }
    }
}
