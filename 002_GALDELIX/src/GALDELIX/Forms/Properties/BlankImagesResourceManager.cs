using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace GALDELIX.Forms.Properties
{
    /// <summary>
    /// The images of the program are not part of this build: a resource that is not embedded is
    /// given as a blank bitmap (an icon or data entry as null) instead of throwing.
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
                // The strongly typed class of this manager tells the type of the resource.
                PropertyInfo pi = MainAssembly.GetType(BaseName)?.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                return pi == null || pi.PropertyType == typeof(Bitmap) ? new Bitmap(64, 64) : null;
            }
        }
    }
}
