/*
 * Signature for reporting a scene stage's progress with operation text.
 */
namespace SWL2.SceneStages
{
    internal delegate void ProcessStageDLG(ASceneStage myScene, int stageProgress, string operationText, object userData);
}
