/*
 * Holds the Mode2 target temperature and converts it to and from an 11-byte record: the shared
 * three-byte header followed by one double in the shared 64-bit byte order.
 */
using GALDELIX;

namespace SPUDBModule
{
    /// <summary>
    /// Instances come from the parameterless constructor with Tdest_C NaN, or from
    /// CreateFromRawData.
    /// </summary>
    internal class ModeMain_InputData_Mode2 : ModeMain_InputData
    {
        /// <summary>
        /// °C
        /// </summary>
        public double Tdest_C = double.NaN;

        /// <summary>
        /// A NaN Tdest_C selects the first description; with NaN, the volume code also leaves
        /// increments uncorrected for temperature.
        /// </summary>
        public override string GetModeDataStr()
        {
            string ret;
            if (double.IsNaN(Tdest_C))
            {
                ret = string.Format("Приведение Vсч к температуре эталона");
            }
            else
            {
                ret = string.Format("Приведение Vсч и Vэт к температуре {0} °C",
                    Tdest_C.ToString(SPU_33.Consts_SPUCommon.S_TermoFormat));
            }
            return ret;
        }//GetModeDataStr

        public ModeMain_InputData_Mode2()
            : base(CheckModeEnum.Mode2_Vwork_corrT)
        {
        }//Mode2_InputData

        public override byte[] GetRAWData(CheckModeEnum parentMode)
        {
            if (parentMode != this.ModeID)
                return null;
            // Three header bytes plus eight data bytes, so byte 1 holds 9. The checked cast would
            // throw if the array ever exceeded 257 bytes.
            byte[] Output = new byte[sizeof(double) + 3];
            Output[0] = 1; //версия взаимодействия с драйвером
            Output[1] = checked((byte)(Output.Length - 2));   // длина полезных данных
            Output[2] = unchecked((byte)(this.ModeID));       //ID режима

            Convert8BytesBlock _conv8 = new Convert8BytesBlock();
            int N = 3;

            _conv8.Double0 = Tdest_C;
            _conv8.WriteBytes_8(Output, N, S_BytesOrder64);
            N += sizeof(double);

            return Output;
        }

        /// <summary>
        /// Accepts any version byte and relies on the header length check. The double is read from
        /// offset 3, matching GetRAWData.
        /// </summary>
        public static ModeMain_InputData_Mode2 CreateFromRawData(byte[] rawData, CheckModeEnum _ModeID)
        {
            ModeMain_InputData_Mode2 newObj = null;
            if ((rawData != null)
                  && (rawData.Length >= 3)
                  && ((rawData[1] + 2) == rawData.Length)
                  && (_ModeID == CheckModeEnum.Mode2_Vwork_corrT))
            {
                newObj = new ModeMain_InputData_Mode2();
                Convert8BytesBlock _conv8 = new Convert8BytesBlock();
                int N = 3;
                _conv8.LoadBytes_8(rawData, N, S_BytesOrder64);
                N += sizeof(double);
                newObj.Tdest_C = _conv8.Double0;
            }
            return newObj;
        }//CreateFromRawData

    }

}
