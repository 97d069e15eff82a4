namespace GALDELIX.Forms.Properties
{
    /// <summary>Form settings kept for the run (never saved); Reset restores the defaults.</summary>
    internal sealed class Settings
    {
        public static readonly Settings Default = new Settings();

        public double MaxVisualFlowSpeed = 10;

        public void Reset()
        {
            MaxVisualFlowSpeed = 10;
        }
    }
}
