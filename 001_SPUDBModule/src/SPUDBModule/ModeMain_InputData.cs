/*
 * Base for the per-mode input parameters, plus the factory that rebuilds them from their
 * serialized byte form by dispatching on the mode byte to each subclass's CreateFromRawData.
 */
using System;
using GALDELIX;

namespace SPUDBModule
{
    internal abstract class ModeMain_InputData
    {
        /// <summary>
        /// ID режима, с которым работаем
        /// </summary>
        public readonly CheckModeEnum ModeID;

        /// <summary>
        /// The subclasses return null when parentMode differs from their own mode.
        /// </summary>
        public abstract byte[] GetRAWData(CheckModeEnum parentMode);
        public abstract string GetModeDataStr();

        protected ModeMain_InputData(CheckModeEnum _ModeID)
        {
            ModeID = _ModeID;
        }
        protected static BytesOrder S_BytesOrder64 = BytesOrder.LE8_12345678;
        protected readonly static BytesOrder S_BytesOrder32 = BytesOrder.LE4_1234;

        /// <summary>
        /// Создать объект из адресной части RAW данных
        /// </summary>
        public static ModeMain_InputData CreateFromRawData(byte[] rawData)
        {
            ModeMain_InputData newObj = null;
            CheckModeEnum _CheckMode;
            // Header layout: byte 0 is a nonzero version, byte 1 the count of bytes after the
            // first two, and byte 2 the mode ID. For example, an 11-byte array needs byte 1 equal
            // to 9.
            if ((rawData != null)
                  && (rawData.Length >= 3)
                  && (rawData[0] != 0)
                  && ((rawData[1] + 2) == rawData.Length)
                  && Enum.TryParse<CheckModeEnum>(rawData[2].ToString(), out _CheckMode))
            {
                // A mode value that parses but has no case here yields null.
                switch (_CheckMode)
                {
                    case CheckModeEnum.Mode4_Vstd:
                        newObj = ModeMain_InputData_Mode4.CreateFromRawData(rawData, _CheckMode);
                        break;
                    case CheckModeEnum.Mode3_Vwork_corrT_consts_P_Zk:
                        newObj = ModeMain_InputData_Mode3.CreateFromRawData(rawData, _CheckMode);
                        break;
                    case CheckModeEnum.Mode2_Vwork_corrT:
                        newObj = ModeMain_InputData_Mode2.CreateFromRawData(rawData, _CheckMode);
                        break;
                }//switch
            }//if (correct head RAW data)
            return newObj;
        }//Create

    }
}
