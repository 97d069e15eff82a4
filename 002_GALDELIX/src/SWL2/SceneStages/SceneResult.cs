/*
 * Scene outcome, where Undefined is 0, then cancelled, error and OK.
 */
namespace SWL2.SceneStages
{
    internal enum SceneResult
    {
        Undefined = 0,
        Cancelled,
        Error,
        OK
    }
}
