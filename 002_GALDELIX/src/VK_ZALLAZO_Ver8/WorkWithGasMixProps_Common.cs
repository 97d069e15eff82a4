using System.Collections.Generic;
using VK_ZALLAZO_Ver8.GasPropsCalcs;

namespace VK_ZALLAZO_Ver8
{
    /// <summary>
    /// A method of calculating gas-mixture properties (compressibility, density, sound speed) from
    /// the standard-condition density and the molar parts of the components the method needs.
    /// </summary>
    internal abstract class WorkWithGasMixProps_Common
    {
        public const double C_Temperature_0C_K = 273.15;
        public const double C_Temperature_Std_K = 293.15;
        public const double C_Pressure_Std_MPa = 0.101325;

        /// <summary>Density at standard conditions (20 °C, 101.325 kPa), kg/m3; NaN until set.</summary>
        protected double m_Dencity_20 = double.NaN;

        public readonly string Name;
        public readonly bool NeedEnterDencity;

        protected WorkWithGasMixProps_Common(string name, bool needEnterDencity)
        {
            Name = name;
            NeedEnterDencity = needEnterDencity;
        }

        public override string ToString() { return Name; }

        public abstract GasMixComponentsEnum[] GetRequiredGasCmps();
        public abstract void SetGasCmpsMolarParts(SortedList<GasMixComponentsEnum, double> cmpsMolarParts);
        public abstract void SetGasMolarPart(GasMixComponentsEnum component, double value);
        public abstract double GasDensity { get; set; }
        /// <summary>Returns the error text, or null when the properties are calculated.</summary>
        public abstract string CalculateProperties(double T_C, double P_MPa, ref GasMixPropsResult updatedProps);
    }
}
