using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace GALDELIX.Forms.Properties
{
    /// <summary>
    /// A ResourceManager for resources that are not embedded: a missing image is a blank 64x64
    /// bitmap (when the strongly typed class named baseName declares it as a Bitmap), any other
    /// missing object is null.
    /// </summary>
    internal class BlankImagesResourceManager : ResourceManager
    {
        private readonly Type m_ResourcesType;

        public BlankImagesResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
        {
            m_ResourcesType = assembly.GetType(baseName);
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            try
            {
                return base.GetObject(name, culture);
            }
            catch (MissingManifestResourceException)
            {
                PropertyInfo prop = m_ResourcesType == null ? null :
                    m_ResourcesType.GetProperty(Regex.Replace(name, @"[^\w]", "_"), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                return (prop != null && prop.PropertyType == typeof(Bitmap)) ? new Bitmap(64, 64) : null;
            }
        }
    }
}
