/*
 * The constructor builds a version header, a bottom status label and a close timer, and nothing
 * runs until the form is shown. OnShown then runs the stages synchronously, pointing each stage's
 * ReportDlg at ShowStageProgress so its reports update the label, and starts the timer once the
 * loop ends. The timer's tick stops the timer before calling Close, so Close runs only once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SWL2.SceneStages;

namespace SWL2
{
    /// <summary>
    /// Splash screen: when shown, runs every non-null loading stage in order on the UI thread,
    /// showing each stage's progress text, and closes delayMs after the last stage. A stage that
    /// says it is not good to go on stops the run of the following stages.
    /// </summary>
    internal class SolveNoSplashScreen : Form
    {
        private readonly ASceneStage[] m_Stages;
        private readonly Label m_LabelText = new Label();
        private readonly Timer m_CloseTimer = new Timer();

        public SolveNoSplashScreen(int stagesCount, string softwareVersionStr, ASceneStage[] stages, int delayMs)
        {
            m_Stages = stages;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 200);
            BackColor = Color.White;
            // When raw image bytes are present, they are decoded as the background image;
            // otherwise the white back colour shows.
            if (RawDataContainer.SplashScreenBackgroundImage != null)
                BackgroundImage = Image.FromStream(new MemoryStream(RawDataContainer.SplashScreenBackgroundImage));
            Controls.Add(new Label { Text = softwareVersionStr, Font = new Font(Font.FontFamily, 16f), Dock = DockStyle.Top, Height = 60, TextAlign = ContentAlignment.MiddleCenter });
            m_LabelText.Dock = DockStyle.Bottom;
            m_LabelText.Height = 40;
            m_LabelText.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(m_LabelText);
            // Timer.Interval rejects values below 1, so a delay of 0 or less becomes 1 ms.
            m_CloseTimer.Interval = Math.Max(1, delayMs);
            m_CloseTimer.Tick += (s, e) => { m_CloseTimer.Stop(); Close(); };
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Stages run one after another on the UI thread inside OnShown, after the form is
            // first shown; window messages are not pumped while they run.
            foreach (ASceneStage stage in m_Stages)
            {
                if (stage == null)
                    continue;
                // Overwriting ReportDlg routes each stage's ReportProgress calls to this form's
                // label, whatever delegate the stage was created with.
                stage.ReportDlg = ShowStageProgress;
                stage.StageProcessImpl();
                if (!stage.GoodToNextStage)
                {
                    // A failing stage's ResultText replaces the label; progress is passed as -1 so
                    // no percentage is appended.
                    ShowStageProgress(stage, -1, stage.ResultText, null);
                    break;
                }
            }
            // The timer starts after success or failure alike, so the form closes about delayMs
            // after the loop ends.
            m_CloseTimer.Start();
        }

        private void ShowStageProgress(ASceneStage myScene, int stageProgress, string operationText, object userData)
        {
            // For example, progress 40 with the text "Loading" shows "Loading 40%", while a
            // negative progress shows the text alone.
            m_LabelText.Text = stageProgress < 0 ? operationText : operationText + " " + stageProgress + "%";
            // Refresh paints the label at once, because the stage loop is blocking the message
            // loop that would otherwise repaint it.
            m_LabelText.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is a field and not in Controls, so it is disposed here rather than with
            // the child controls.
            if (disposing)
                m_CloseTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
