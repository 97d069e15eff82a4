using System.Collections.Generic;
using VK_ZALLAZO_Ver8.GasPropsCalcs;

namespace VK_ZALLAZO_Ver8
{
    /// <summary>
    /// Base of the gas-mixture property methods (GERG-91 mod, NX19 mod): the components and the
    /// density a method needs, and the calculation of Z, densities and sound speed at T, P.
    /// </summary>
    internal abstract class WorkWithGasMixProps_Common
    {
        public const double C_Temperature_0C_K = 273.15;
        /// <summary>Standard conditions: 20 °C, 101.325 kPa.</summary>
        public const double C_Temperature_Std_K = 293.15;
        public const double C_Pressure_Std_MPa = 0.101325;

        /// <summary>Density at standard conditions, kg/m³; NaN until set.</summary>
        protected double m_Dencity_20 = double.NaN;

        public readonly string MethodName;

        /// <summary>The method needs the density at standard conditions (GasDensity) besides the components.</summary>
        public bool NeedEnterDencity { get; private set; }

        protected WorkWithGasMixProps_Common(string name, bool needEnterDencity)
        {
            MethodName = name;
            NeedEnterDencity = needEnterDencity;
        }

        public abstract GasMixComponentsEnum[] GetRequiredGasCmps();

        /// <summary>Molar parts in percent.</summary>
        public abstract void SetGasCmpsMolarParts(SortedList<GasMixComponentsEnum, double> cmpsMolarParts);

        public abstract void SetGasMolarPart(GasMixComponentsEnum component, double value);

        public abstract double GasDensity { get; set; }

        /// <summary>Fills updatedProps for T_C (°C) and P_MPa (absolute); returns an error text or null.</summary>
        public abstract string CalculateProperties(double T_C, double P_MPa, ref GasMixPropsResult updatedProps);
    }
}
