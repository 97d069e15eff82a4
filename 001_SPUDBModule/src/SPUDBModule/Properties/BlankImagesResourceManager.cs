using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace SPUDBModule.Properties
{
    /// <summary>
    /// The module's images are not part of this build: a resource that is not embedded is given
    /// as a blank bitmap (all resources of the module are bitmaps) instead of throwing.
    /// </summary>
    internal class BlankImagesResourceManager : ResourceManager
    {
        public BlankImagesResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
        {
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            try
            {
                return base.GetObject(name, culture);
            }
            catch (MissingManifestResourceException)
            {
                return new Bitmap(32, 32);
            }
        }
    }
}
