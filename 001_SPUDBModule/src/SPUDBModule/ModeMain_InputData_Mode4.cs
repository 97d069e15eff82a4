using GALDELIX;

namespace SPUDBModule
{
    /// <summary>
    /// Settings for standard-volume mode: a constant Zk, or a GERG-91 mod or NX-19 mod calculation
    /// from the N2 and CO2 fractions and the density.
    /// </summary>
    internal class ModeMain_InputData_Mode4 : ModeMain_InputData
    {
        public CalcZk_MethodEnum CalcZk_Method;
        public double Zk = double.NaN;
        public float PBar_kPa = float.NaN;
        public float N2;
        public float CO2;
        public float Dencity;

        public ModeMain_InputData_Mode4()
            : base(CheckModeEnum.Mode4_Vstd)
        {
        }

        public override string GetModeDataStr()
        {
            // A NaN PBar_kPa means no barometric pressure was given, so the pressure part is left
            // out of the text.
            string ret = (float.IsNaN(PBar_kPa)) ? string.Empty : string.Format("Pбар={0:N3} кПа; ", PBar_kPa);
            switch (CalcZk_Method)
            {
                case CalcZk_MethodEnum.Const_Zk:
                    ret += string.Format("Ксж={0:N6}", Zk);
                    break;
                case CalcZk_MethodEnum.GERG91_mod:
                    ret += "GERG-91 mod";
                    break;
                case CalcZk_MethodEnum.Nx19_mod:
                    ret += "NX-19 mod";
                    break;
            }//switch
            // The gas composition and density are shown only when Zk is calculated, because a
            // constant Zk does not use them.
            if (CalcZk_Method != CalcZk_MethodEnum.Const_Zk)
                ret += string.Format("; плотность {0:N3} кг/м³; м. доля азота {1:N3}%; м. доля CO2 {2:N3}%",
                        Dencity, N2, CO2);
            return ret;
        }

        public override byte[] GetRAWData(CheckModeEnum parentMode)
        {
            // Settings are packed only for their own mode; a different parent mode gives null.
            if (parentMode != this.ModeID)
                return null;
            // The layout is 3 header bytes, one double and four floats: 3 + 8 + 16 = 27 bytes, so
            // the length byte is 25. A calculated Zk adds its method byte (28 bytes); a constant
            // Zk, the default, does not, so its bytes and stored hashes stay as they were.
            byte[] Output = new byte[sizeof(double) + 4 * sizeof(float) + 3 + (CalcZk_Method == CalcZk_MethodEnum.Const_Zk ? 0 : 1)];
            Output[0] = 1; //версия взаимодействия с драйвером
            Output[1] = unchecked((byte)(Output.Length - 2));   // длина полезных данных
            Output[2] = unchecked((byte)(this.ModeID));       //ID режима

            // The field order is Zk, N2, CO2, Dencity, PBar_kPa, CalcZk_Method. CreateFromRawData
            // reads them in the same order.
            Convert8BytesBlock _conv = new Convert8BytesBlock();
            _conv.Double0 = Zk;
            _conv.WriteBytes_8(Output, 3, S_BytesOrder64);
            _conv.Float0 = N2;
            _conv.WriteBytes_4(Output, 3 + sizeof(double), S_BytesOrder32);
            _conv.Float0 = CO2;
            _conv.WriteBytes_4(Output, 3 + sizeof(double) + sizeof(float), S_BytesOrder32);
            _conv.Float0 = Dencity;
            _conv.WriteBytes_4(Output, 3 + sizeof(double) + 2 * sizeof(float), S_BytesOrder32);
            _conv.Float0 = PBar_kPa;
            _conv.WriteBytes_4(Output, 3 + sizeof(double) + 3 * sizeof(float), S_BytesOrder32);
            if (CalcZk_Method != CalcZk_MethodEnum.Const_Zk)
                Output[3 + sizeof(double) + 4 * sizeof(float)] = (byte)CalcZk_Method;

            return Output;
        }

        /// <summary>
        /// Bytes without the CalcZk_Method byte (27 bytes) unpack with the enum's default value.
        /// </summary>
        public static ModeMain_InputData_Mode4 CreateFromRawData(byte[] rawData, CheckModeEnum _ModeID)
        {
            ModeMain_InputData_Mode4 newObj = null;
            // Unlike the base check, this requires version 1 and checks neither the length against
            // 27 or 28 bytes nor the mode byte. A shorter array that passes the header check fails
            // when the fields are read.
            if ((rawData != null)
                  && (rawData.Length >= 3)
                  && ((rawData[1] + 2) == rawData.Length)
                  && (_ModeID == CheckModeEnum.Mode4_Vstd)
                  && (rawData[0] == 1))
            {
                newObj = new ModeMain_InputData_Mode4();

                Convert8BytesBlock _conv = new Convert8BytesBlock();
                int dataIndex = 3;
                _conv.LoadBytes_8(rawData, dataIndex, S_BytesOrder64);
                dataIndex += sizeof(double);
                newObj.Zk = _conv.Double0;
                _conv.LoadBytes_4(rawData, dataIndex, S_BytesOrder32);
                dataIndex += sizeof(float);
                newObj.N2 = _conv.Float0;
                _conv.LoadBytes_4(rawData, dataIndex, S_BytesOrder32);
                dataIndex += sizeof(float);
                newObj.CO2 = _conv.Float0;
                _conv.LoadBytes_4(rawData, dataIndex, S_BytesOrder32);
                dataIndex += sizeof(float);
                newObj.Dencity = _conv.Float0;
                _conv.LoadBytes_4(rawData, dataIndex, S_BytesOrder32);
                dataIndex += sizeof(float);
                newObj.PBar_kPa = _conv.Float0;
                if (dataIndex < rawData.Length)
                    newObj.CalcZk_Method = (CalcZk_MethodEnum)rawData[dataIndex];
            }
            return newObj;
        }//Create

    }
}
