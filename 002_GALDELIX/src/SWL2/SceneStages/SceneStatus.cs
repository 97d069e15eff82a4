/*
 * Scene lifecycle from waiting to running, cancelling and stopped.
 */
namespace SWL2.SceneStages
{
    internal enum SceneStatus
    {
        Undefined = 0,
        WaitStart,
        Running,
        Cancelling,
        Stopped
    }
}
