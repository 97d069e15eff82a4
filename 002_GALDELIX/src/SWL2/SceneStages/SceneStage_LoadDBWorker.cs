/*
 * Startup stage that opens the database through the SQLite worker it is given; an empty string
 * from OpenDatabase means OK and any other text becomes the error message.
 */
namespace SWL2.SceneStages
{
    internal sealed class SceneStage_LoadDBWorker : ASceneStage
    {
        GALDELIX.AccessControl.DBWorker_SQLite m_DBWorker;

        #region ASceneStage Members

        public SceneStage_LoadDBWorker(GALDELIX.AccessControl.DBWorker_SQLite _DBWorker, ProcessStageDLG reportDlg, object tag)
            : base(false, reportDlg, tag)
        {
            m_DBWorker = _DBWorker;
        }

        public override void StageProcessImpl()
        {
            this.ReportProgress(-1, "Загрузка модуля работы с БД...");
            // The next stage may run even if opening the database fails; only the result is set to
            // Error.
            m_GoodToNextStage = true;

            string res = m_DBWorker.OpenDatabase();
            m_SceneResult = (string.IsNullOrEmpty(res) ? SceneResult.OK : SceneResult.Error);
            m_SceneResultText = res;
        }
        #endregion
    }
}
