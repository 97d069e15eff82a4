/*
 * Computes the compressibility, the density at working conditions and, optionally, the sound speed
 * of a gas from its standard density and the molar percentages of nitrogen and carbon dioxide. The
 * density and composition setters each store their input and call RecalculateCoeffs, which derives
 * zc, xg, Mg and H only once all three inputs are known, so they may be set in any order.
 * CalculateProperties then checks the working range and evaluates temperature polynomials. It
 * mixes them by molar fractions into a quadratic sum EPSINF and a cubic sum gabcG, solves for
 * compressibility with a cube-root expression, and writes the results into the caller's
 * GasMixPropsResult.
 */
#region Using directives
using System;
using System.Collections.Generic;
using VK_ZALLAZO_Ver8;    
#endregion


namespace VK_ZALLAZO_Ver8.GasPropsCalcs
{
    internal class VK_GERG91_mod : WorkWithGasMixProps_Common
    {
        /// <summary>
        /// Only these two components are read from the composition list; the rest of the gas is the
        /// remainder xg.
        /// </summary>
        private readonly GasMixComponentsEnum[] m_MyGasComponents = { GasMixComponentsEnum.Nitrogen, GasMixComponentsEnum.CarbonDioxide};
        public override GasMixComponentsEnum[] GetRequiredGasCmps(){return m_MyGasComponents;}
        
        /// <summary>
        /// xa and xy are stored as fractions of one, not percent; the derived fields stay NaN until
        /// RecalculateCoeffs has seen the density and both fractions.
        /// </summary>
        private double xa = double.NaN;
        private double xy = double.NaN;
        private double xg = double.NaN;
        private double zc = double.NaN;
        private double Mg = double.NaN;
        private double H = double.NaN;


        public VK_GERG91_mod() : base("GERG-91 мод", true) {}

        private void RecalculateCoeffs()
        {
            // If any input is NaN, the previous coefficients are kept; CalculateProperties then
            // rejects the NaN input, because every comparison with NaN is false.
            if (!double.IsNaN(xy) && !double.IsNaN(xa) && !double.IsNaN(m_Dencity_20))
            {
                // Example: xa = 0.05 and xy = 0.02 give xg = 0.93.
                xg = 1.0 - xa - xy;
                double tmp = 0.0741 * m_Dencity_20 - 0.0060 - 0.0630 * xa - 0.0575 * xy;
                zc = 1.0 - tmp * tmp;
                // Mg divides by xg, so xg = 0 would give an infinite or NaN value; the range
                // limits of 0.15 on each fraction keep xg at 0.7 or more whenever
                // CalculateProperties proceeds.
                Mg = (24.05525 * zc * m_Dencity_20 - 28.0135 * xa - 44.01 * xy) / xg;
                H  = 128.64 + 47.479 * Mg;
            }
        }

        public override void SetGasCmpsMolarParts(SortedList<GasMixComponentsEnum, double> cmpsMolarParts)
        {
            // Values arrive as percent and are divided by 100, so 5 becomes 0.05; the SortedList
            // indexer throws KeyNotFoundException if either component is missing.
            xa = cmpsMolarParts[GasMixComponentsEnum.Nitrogen] / 100.0;
            xy = cmpsMolarParts[GasMixComponentsEnum.CarbonDioxide] / 100.0;
            this.RecalculateCoeffs();
        }

        public override void SetGasMolarPart(GasMixComponentsEnum component, double value)
        {
            // Other components are ignored, but the coefficients are still recalculated.
            if (component == GasMixComponentsEnum.Nitrogen) xa = value / 100.0;
            if (component == GasMixComponentsEnum.CarbonDioxide) xy = value / 100.0;
            RecalculateCoeffs();
        }

        public override double GasDensity
        {
            get { return m_Dencity_20;}
            set 
            {
                m_Dencity_20 = value;
                this.RecalculateCoeffs();
            }
        }

        public override string CalculateProperties(double T_C, double P_MPa, ref GasMixPropsResult updatedProps)
        {
            // Results are cleared first, so a rejected or failed call leaves NaN rather than
            // values from an earlier call; CalculateSoundSpeed survives the clear.
            updatedProps.Clear();
            // T_C2 is the Celsius input plus the base-class offset for 0 °C.
            double T_C2 = T_C + VK_ZALLAZO_Ver8.WorkWithGasMixProps_Common.C_Temperature_0C_K;
            // Проверяем доступность данных методов расчета
            if ( !((0.66 <= m_Dencity_20) && (m_Dencity_20 <= 1.05) 
                &&  (0.0 <= xa) && (xa <= 0.15)
                &&  (0.0 <= xy) && (xy <= 0.15)
                &&  (250.0 <= T_C2) && (T_C2 <= 340)
                &&  (0.100 <= P_MPa) && (P_MPa <= 12.0)
                ))
            {
                // Reached when the density is outside 0.66–1.05, either fraction is outside
                // 0–0.15, T_C2 is outside 250–340 or the pressure is outside 0.1–12 MPa, or when
                // any of these is NaN; updatedProps stays cleared.
                return "Метод расчёта не пригоден для заданных значений";
            }
            // A null return means success; any text is an error message.
            string errTxt = null;

            try
            {
                // Начальные значения для расчета
                double rho20 = m_Dencity_20;
                // Расчет бинарных смесей
                double F = 0.72 + 1.875e-5 * (320.0 - T_C2) * (320.0 - T_C2);
                // Coefficients c0–c8 form a 3×3 table: the row picks the power of H (0, 1, 2) and
                // the column the power of T_C2 (0, 1, 2).
                const double c0 = -0.425468;
                const double c1 =  0.002865;
                const double c2 = -4.62073e-6;
                const double c3 =  0.000877118;
                const double c4 = -5.56281e-6;
                const double c5 =  8.81514e-9;
                const double c6 = -8.24747e-7;
                const double c7 =  4.31436e-9;
                const double c8 = -6.08319e-12;

                // Only g11 depends on H; g22, g12 and g33 depend on temperature alone.
                double g11 = c0 + (c1 + c2 * T_C2) * T_C2 + (c3 + (c4 + c5 * T_C2) * T_C2) * H + (c6 + (c7 + c8 * T_C2) * T_C2) * H*H;
                const double c10 = -0.1446;
                const double c11 =  0.00074091;
                const double c12 = -9.1195e-7;
                double g22 = c10 + (c11 + c12 * T_C2) * T_C2;
                const double c20 = -0.339693;
                const double c21 =  0.00161176;
                const double c22 = -2.04429e-6;
                double g12 = c20 + (c21 + c22 * T_C2) * T_C2;
                const double c30 = -0.86834;
                const double c31 =  0.0040376;
                const double c32 = -5.1657e-6;
                double g33 = c30 + (c31 + c32 * T_C2) * T_C2;
                // The xg·xa cross term is weighted by F, which is 0.72 at T_C2 = 320 and grows
                // away from it; Math.Sqrt(g11*g33) yields NaN, not an exception, if the product is
                // negative.
                double EPSINF = xg*xg*g11 + xg*xa*F*(g11+g22) - 1.73 * xg*xy * Math.Sqrt(g11*g33) + xa*xa*g22 + 2 * xa*xy*g12 + xy*xy*g33;

                double temp = 0.92 + 0.0013 * (T_C2 - 270.0);
                const double c00 = -0.302488;
                const double c01 =  0.00195861;
                const double c02 = -3.16302e-6;
                const double c10b = 0.000646422;
                const double c11b = -4.22876e-6;
                const double c12b = 6.88157e-9;
                const double c20b = -3.32805e-7;
                const double c21b = 2.2316e-9;
                const double c22b = -3.67713e-12;
                // bCO2 follows the same 3×3 layout in H and T_C2 as g11, with its own
                // coefficients.
                double bCO2 = (c00 + (c01 + c02 * T_C2) * T_C2) + (c10b + (c11b + c12b * T_C2) * T_C2) * H + (c20b + (c21b + c22b * T_C2) * T_C2) * H*H;
                const double c0CC = 0.0078498;
                const double c1CC = -3.9895e-5;
                const double c2CC = 6.1187e-8;
                double gaCCaC = c0CC + (c1CC + c2CC * T_C2) * T_C2;
                const double c0CaC = 0.0020513;
                const double c1CaC = 3.4888e-5;
                const double c2CaC =-8.3703e-8;
                double gaCaCC = c0CaC + (c1CaC + c2CaC * T_C2) * T_C2;
                const double c0CCCb = 0.00552066;
                const double c1CCCb =-1.68609e-5;
                const double c2CCCb = 1.57169e-8;
                double gaCCCb = c0CCCb + (c1CCCb + c2CCCb * T_C2) * T_C2;
                const double c0CaCCb = 0.00358783;
                const double c1CaCCb = 8.06674e-6;
                const double c2CaCCb =-3.25798e-8;
                double gaCaCCb = c0CaCCb + (c1CaCCb + c2CaCCb * T_C2) * T_C2;

                // Pure terms use their coefficients directly, while mixed terms use cube roots of
                // coefficient products; Math.Pow with a negative base and exponent 1/3 returns
                // NaN, which passes through without an exception.
                double gabcG = xg*xg*xg * bCO2;
                gabcG += 3.0 * xg*xg*xa * temp * Math.Pow(bCO2*bCO2*gaCCaC, 1.0/3.0);
                gabcG += 2.76 * xg*xg*xy * Math.Pow(bCO2*bCO2*gaCaCC, 1.0/3.0);
                gabcG += 3.0 * xg*xa*xa * temp * Math.Pow(bCO2*gaCCaC*gaCCaC, 1.0/3.0);
                gabcG += 6.6 * xg*xa*xy * Math.Pow(bCO2*gaCCaC*gaCaCC, 1.0/3.0);
                gabcG += 2.76 * xg*xy*xy * Math.Pow(bCO2*gaCaCC*gaCaCC, 1.0/3.0);
                gabcG +=       xa*xa*xa * gaCCaC;
                gabcG += 3.0 * xa*xa*xy * gaCCCb;
                gabcG += 3.0 * xa*xy*xy * gaCaCCb;
                gabcG +=       xy*xy*xy * gaCaCC;

                const double R = 2.7715;
                double RT = R * T_C2;
                // Example: P_MPa = 5 and T_C2 = 300 give RT = 831.45 and gr ≈ 6.01.
                double gr = 1000.0*P_MPa/RT;
                double grEPSINF = gr * EPSINF;
                double grG022gabcG = gr * gr * gabcG;
                double etta = 1.0 + 1.5*(grEPSINF + grG022gabcG);
                double _etta_ = 1.0 + grEPSINF;
                // zs is found in closed form from the cube root w; if etta² is below _etta_³, the
                // square root is NaN and so are all results, with a null return.
                double w = Math.Pow(etta - Math.Sqrt(etta*etta - _etta_*_etta_*_etta_), 1.0 / 3.0);
                double zs = (1.0 + w + _etta_ / w) / 3.0;
                // Density_CurT uses the same zs/zc ratio: rho20 · P · T_std / (P_std · T · Zs_20).
                updatedProps.Zs_20 = zs / zc;
                updatedProps.Density_CurT = rho20 * P_MPa * C_Temperature_Std_K / (C_Pressure_Std_MPa * T_C2 * zs / zc);
                if (updatedProps.CalculateSoundSpeed)
                {
                     // U starts as a linear function of the nitrogen fraction, temperature and
                     // density, and the next line adds a pressure term that vanishes as P_MPa
                     // approaches 0.
                     double U = 1.556 * (1.0 + 0.074 * xa) - 0.00039 * T_C2 * (1.0 - 0.68 * xa) - 0.208 * rho20;
                     // Используем уточненный расчет по документу GERG:
                     U += Math.Pow(P_MPa / T_C2, 1.43) * (384.0 * (1.0 - xa) * Math.Pow(P_MPa/T_C2, 0.8) + 26.4 * xa);
                     updatedProps.SoundSpeed = 18.591* Math.Sqrt(T_C2*U*updatedProps.Zs_20/rho20);
                }
            }
            catch(Exception exp)
            {
                // Any exception is turned into its message; fields written before it keep their
                // values.
                errTxt = exp.Message;
            }
            return errTxt;
        }
        
    }
}
