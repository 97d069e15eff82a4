/*
 * Computes the same outputs as the GERG-91 variant, namely compressibility, density at working
 * conditions and optional sound speed, by a scheme built on Ppk and Tpk. Setting the density or
 * either fraction stores it and calls RecalculateCoeffs, which derives zc, Ppk and Tpk once all
 * three inputs are known. CalculateProperties checks the same working range and reduces
 * temperature and pressure by Tpk and Ppk. It then picks one of three Bpk formulas from where the
 * reduced values fall and evaluates a cube-root expression for the compressibility.
 */
#region Using directives
using System;
using System.Collections.Generic;
using VK_ZALLAZO_Ver8;    
#endregion


namespace VK_ZALLAZO_Ver8.GasPropsCalcs
{
    internal class VK_NX19_mod : WorkWithGasMixProps_Common
    {
        private readonly GasMixComponentsEnum[] m_MyGasComponents = { GasMixComponentsEnum.Nitrogen, GasMixComponentsEnum.CarbonDioxide};
        public override GasMixComponentsEnum[] GetRequiredGasCmps(){return m_MyGasComponents;}

        /// <summary>
        /// Fractions are stored as parts of one; the derived fields stay NaN until the density and
        /// both fractions have been set.
        /// </summary>
        private double xa = double.NaN;
        private double xy = double.NaN;
        private double zc = double.NaN;
        private double Ppk = double.NaN;
        private double Tpk = double.NaN;

        public VK_NX19_mod() : base(@"NX19 мод", true) {}

        private void RecalculateCoeffs()
        {
            // Previous coefficients are kept when any input is NaN; the later range check rejects
            // NaN inputs because all comparisons with NaN are false.
            if (!double.IsNaN(xy) && !double.IsNaN(xa) && !double.IsNaN(m_Dencity_20))
            {
                double tmp = 0.0741 * m_Dencity_20 - 0.0060 - 0.0630 * xa - 0.0575 * xy;
                zc = 1.0 - tmp * tmp;
                // Example: density 0.7, xa 0.05 and xy 0.02 give Ppk = 2.9585 · 1.566442 ≈ 4.634
                // and Tpk = 88.25 · 2.11875 ≈ 186.98.
                Ppk = 2.9585 * (1.608 - 0.05994 * m_Dencity_20 + xy - 0.392 * xa);
                Tpk = 88.25 * (0.9915 + 1.759 * m_Dencity_20 - xy - 1.681 * xa);
            }
        }

        public override void SetGasCmpsMolarParts(SortedList<GasMixComponentsEnum, double> cmpsMolarParts)
        {
            // Percent values are divided by 100; the SortedList indexer throws
            // KeyNotFoundException if either component is missing.
            xa = cmpsMolarParts[GasMixComponentsEnum.Nitrogen] / 100.0;
            xy = cmpsMolarParts[GasMixComponentsEnum.CarbonDioxide] / 100.0;
            RecalculateCoeffs();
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
            // Results are cleared first, so a rejected call leaves NaN; CalculateSoundSpeed is
            // kept.
            updatedProps.Clear();
            // Проверяем доступность данного методу расчета
            double T_C2 = T_C + VK_ZALLAZO_Ver8.WorkWithGasMixProps_Common.C_Temperature_0C_K;
            if ( !((0.66 <= m_Dencity_20) && (m_Dencity_20 <= 1.05) 
                && (0.0 <= xa) && (xa <= 0.15)
                && (0.0 <= xy) && (xy <= 0.15)
                && (250.0 <= T_C2) && (T_C2 <= 340)
                && (0.100 <= P_MPa) && (P_MPa <= 12.0)
                ))
            {
                // Returned for the same range violations, or NaN inputs, as in the GERG-91
                // variant.
                return "Метод расчёта не пригоден для заданных значений";
            }
            string errTxt = null;

            try
            {
                // Начальные значения для расчета
                double rho20 = m_Dencity_20;
                // Continuing the example, T_C2 = 290 gives T ≈ 1.551, Ta ≈ 1.116 and DTa ≈ 0.026;
                // P_MPa = 5 gives P ≈ 1.079 and Pa ≈ 0.739, which selects the first Bpk branch.
                double T = T_C2 / Tpk;
                double P = P_MPa / Ppk;

                double Ta = 0.71892 * T + 0.0007;
                double Pa = 0.6714 * P + 0.0147;
                double Ta2 = Ta * Ta;
                double DTa = Ta - 1.09;
                double DTa2 = DTa*DTa;
                double DTa0 = DTa; 
                
                double Bpk;
                // The regions are DTa 0 to 0.30 with Pa 0 to 2; DTa −0.25 up to 0 with Pa below
                // 1.3; and DTa −0.21 up to 0 with Pa from 1.3 up to 2. DTa = 0 falls in the first.
                if((0.0 <= Pa && Pa <= 2.0) && ((0.0 <= DTa0) && (DTa0 <= 0.30)))
                {
                    var sqrtDTa0 = Math.Sqrt(DTa0);
                    double tmp = Pa * (2.17 - Pa + 1.40 * sqrtDTa0);
                    Bpk = 0.00075 * Math.Pow(Pa, 2.30) / Math.Exp(20.0*DTa0) + 0.0011 * sqrtDTa0 * tmp * tmp;
                } else {
                    if((0.0 <= Pa && Pa < 1.3) && ((-0.25 <= DTa) && (DTa < 0.0)))
                    {
                        Bpk = 0.00075 * Math.Pow(Pa, 2.30) * (2.0 - Math.Exp(20.0*DTa)) + 1.317 * Pa * (1.69 - Pa*Pa) * DTa2*DTa2; 
                    }
                    else
                    {
                        if((1.3 <= Pa && Pa < 2.0) && (-0.21 <= DTa) && (DTa < 0.0))
                        {
                            Bpk = 0.00075 * Math.Pow(Pa, 2.30) * (2.0 - Math.Exp(20.0*DTa)) + 0.455 * (1.30 - Pa) * (1.69 * Math.Pow(2.0, 1.25) - Pa*Pa) * (DTa * (0.03249 + 18.028*DTa2) + DTa2 * (2.0167 + DTa2 * (42.844 + 200.0*DTa2))); 
                        } else {
                            // Outside all three regions, for example Pa = 1.0 with DTa = −0.3, or
                            // any DTa above 0.30, this message is returned with updatedProps still
                            // cleared.
                            return "Неподходящие значения промежуточных параметров Ta, Pa";
                        }
                    }
                }
            
                 // M is a cube root that yields NaN rather than an exception for a negative
                 // argument, and that NaN then reaches the results with a null return.
                 double H = Ta2 * Ta2 * Ta / (Ta2 * (6.60756 * Ta - 4.42646) + 3.22706);
                 double J = (Ta2 * (1.77218 - 0.8879 * Ta) + 0.305131) * H / (Ta2 * Ta2);
                 double K = J * (H - J*J) + 0.1 * H * Pa * (Bpk - 1.0);
                 double L = 2.0*H/3.0 - J*J;
                 double M = Math.Pow(K + Math.Sqrt(K*K  + L*L*L), 1.0/3.0);
                 // Evaluated left to right: the squared (1 + 0.00132/Ta^3.25) factor is divided by
                 // (L/M − M + J), then multiplied by Pa and by 0.1.
                 double ETTA = (1.0 + 0.00132/Math.Pow(Ta, 3.25)) * (1.0 + 0.00132/Math.Pow(Ta, 3.25)) / (L/M - M + J)*Pa*0.1;

                 // Density_CurT uses the same ETTA/zc ratio: rho20 · P · T_std / (P_std · T ·
                 // Zs_20).
                 updatedProps.Zs_20 = ETTA /zc;
                 updatedProps.Density_CurT = rho20 * P_MPa * C_Temperature_Std_K / (C_Pressure_Std_MPa *  T_C2 * ETTA / zc);
                
                if(updatedProps.CalculateSoundSpeed)
                {
                     // The sound speed formula is identical to the GERG-91 variant and uses this
                     // method's Zs_20.
                     double U = 1.556 * (1.0 + 0.074 * xa) - 0.00039 * T_C2 * (1.0 - 0.68 * xa) - 0.208 * rho20;
                     // Используем уточненный расчет по документу GERG:
                     U += Math.Pow(P_MPa / T_C2, 1.43) * (384.0*(1.0 - xa)*Math.Pow(P_MPa/T_C2, 0.8) + 26.4 * xa);
                     updatedProps.SoundSpeed = 18.591 * Math.Sqrt(T_C2 * U * updatedProps.Zs_20 / rho20);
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
    }//end of class
}
