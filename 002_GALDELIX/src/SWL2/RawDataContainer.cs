/*
 * Shared static holder for splash screen background image bytes, null until some code assigns it.
 */
namespace SWL2
{
    internal class RawDataContainer
    {
        internal static byte[] SplashScreenBackgroundImage;
    }
}
