/*
 * Holds the Mode3 constants (temperature, absolute, gauge and barometric pressure in MPa, and a
 * coefficient) and serializes them to a 43-byte record. It also turns them into the single
 * correction factor that GetAccumulatedVolume applies to the whole volume.
 */
using GALDELIX;

namespace SPUDBModule
{
    internal class ModeMain_InputData_Mode3 : ModeMain_InputData
    {
        public double T_C = double.NaN;
        public double Pabs_MPa = double.NaN;
        public double Pizb_MPa = double.NaN;
        public double Pbar_MPa = double.NaN;
        /// <summary>
        /// Used as a compressibility factor when both gauge and barometric pressure are set, and as
        /// the whole pressure and compressibility coefficient otherwise.
        /// </summary>
        public double Zk_Kpz = double.NaN;

        public override string GetModeDataStr()
        {
            string rv;
            // The detailed text needs both pressures; the values are shown in kPa by multiplying
            // MPa by 1000.
            if (double.IsNaN(Pizb_MPa) || double.IsNaN(Pbar_MPa))
            {
                rv = string.Format("Ккор={0:N3}", Zk_Kpz);
            }
            else
            {
                rv = string.Format("Pизб={0:N3} кПа; Pбар={1:N3} кПа; Ксж={2:N6}",
                    Pizb_MPa * 1000d, Pbar_MPa * 1000d, Zk_Kpz);
            }
            return rv;
        }//GetModeDataStr

        /// <summary>
        /// Возвращает поправочный коэффициент из чистых потоков
        /// в этом же режиме с коррекцией Tapp
        /// </summary>
        /// <param name="Tapp_C">в °C</param>
        public double GetCorr_P_Z_Tapp(double Tapp_C)
        {
            double Kfinish = Zk_Kpz;
            // Pressure is gauge plus barometric, divided by 0.101325 and then by Zk_Kpz; Pabs_MPa
            // and T_C are not used here. Example: 0.05 + 0.1 = 0.15 MPa gives 1.4804 with Zk_Kpz
            // 1.
            if (!(double.IsNaN(Pizb_MPa) || double.IsNaN(Pbar_MPa)))
            {
                Kfinish = ((Pizb_MPa + Pbar_MPa) / 0.101325) / Zk_Kpz;
            }
            // The temperature term brings the volume to 20 °C: at Tapp_C 30 the factor is
            // multiplied by 293.15/303.15 ≈ 0.967, and at 20 °C it is unchanged.
            return Kfinish * 293.15 / (273.15 + Tapp_C);
        }//GetCorr_P_Z_Tapp

        public ModeMain_InputData_Mode3()
            : base(CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk)
        {
        }//Mode3_InputData

        public override byte[] GetRAWData(CheckModeEnum parentMode)
        {
            if (parentMode != this.ModeID)
                return null;
            //3 + (8 * 5) байт
            byte[] Output = new byte[3 + 5 * sizeof(double)];
            Output[0] = 1; //версия взаимодействия с драйвером
            Output[1] = checked((byte)(Output.Length - 2));   // длина полезных данных
            Output[2] = unchecked((byte)(this.ModeID));       //ID режима

            Convert8BytesBlock _conv8 = new Convert8BytesBlock();
            int N = 3;

            // Fields are written in the order T_C, Pabs_MPa, Pizb_MPa, Pbar_MPa, Zk_Kpz at offsets
            // 3, 11, 19, 27 and 35. CreateFromRawData must read them in the same order.
            _conv8.Double0 = T_C;
            _conv8.WriteBytes_8(Output, N, S_BytesOrder64);
            N += sizeof(double);
            _conv8.Double0 = Pabs_MPa;
            _conv8.WriteBytes_8(Output, N, S_BytesOrder64);
            N += sizeof(double);
            _conv8.Double0 = Pizb_MPa;
            _conv8.WriteBytes_8(Output, N, S_BytesOrder64);
            N += sizeof(double);
            _conv8.Double0 = Pbar_MPa;
            _conv8.WriteBytes_8(Output, N, S_BytesOrder64);
            N += sizeof(double);
            _conv8.Double0 = Zk_Kpz;
            _conv8.WriteBytes_8(Output, N, S_BytesOrder64);
            N += sizeof(double);

            return Output;
        }

        /// <summary>
        /// Like Mode2, it checks only the length byte and the mode, not the version. It reads five
        /// doubles from offset 3 in the order they were written.
        /// </summary>
        public static ModeMain_InputData_Mode3 CreateFromRawData(byte[] rawData, CheckModeEnum _ModeID)
        {
            ModeMain_InputData_Mode3 newObj = null;
            if ((rawData != null)
                  && (rawData.Length >= 3)
                  && ((rawData[1] + 2) == rawData.Length)
                  && (_ModeID == CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk))
            {
                newObj = new ModeMain_InputData_Mode3();
                Convert8BytesBlock _conv8 = new Convert8BytesBlock();
                int N = 3;
                _conv8.LoadBytes_8(rawData, N, S_BytesOrder64);
                N += sizeof(double);
                newObj.T_C = _conv8.Double0;
                _conv8.LoadBytes_8(rawData, N, S_BytesOrder64);
                N += sizeof(double);
                newObj.Pabs_MPa = _conv8.Double0;
                _conv8.LoadBytes_8(rawData, N, S_BytesOrder64);
                N += sizeof(double);
                newObj.Pizb_MPa = _conv8.Double0;
                _conv8.LoadBytes_8(rawData, N, S_BytesOrder64);
                N += sizeof(double);
                newObj.Pbar_MPa = _conv8.Double0;
                _conv8.LoadBytes_8(rawData, N, S_BytesOrder64);
                N += sizeof(double);
                newObj.Zk_Kpz = _conv8.Double0;
            }//if (rawData != null)
            return newObj;
        }//Create

    }

}
