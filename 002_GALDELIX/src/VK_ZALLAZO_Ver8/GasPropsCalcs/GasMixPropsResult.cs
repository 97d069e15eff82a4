/*
 * Holds the output of one gas property calculation; every value starts as NaN, Clear resets them
 * to NaN, and CalculateSoundSpeed keeps its setting so callers choose whether sound speed is
 * computed.
 */
namespace VK_ZALLAZO_Ver8.GasPropsCalcs
{
    internal class GasMixPropsResult
    {
        public double Zs_20 = double.NaN;
        public double Density_20C = double.NaN;
        public double Density_0C = double.NaN;
        public double Density_CurT = double.NaN;
        public bool CalculateSoundSpeed = true;
        public double SoundSpeed = double.NaN;

        public void Clear()
        {
            Zs_20 = double.NaN;
            SoundSpeed = double.NaN;
            Density_20C = double.NaN;
            Density_0C = double.NaN;
            Density_CurT = double.NaN;
        }
    }
}
