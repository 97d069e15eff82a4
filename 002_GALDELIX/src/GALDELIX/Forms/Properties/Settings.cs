using System.Configuration;

namespace GALDELIX.Forms.Properties
{
    /// <summary>User settings of the device controls.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Limit of the flow-speed axis of the velocity profile, m/s; 0 or less scales it automatically.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double MaxVisualFlowSpeed
        {
            get { return (double)this["MaxVisualFlowSpeed"]; }
            set { this["MaxVisualFlowSpeed"] = value; }
        }
    }
}
