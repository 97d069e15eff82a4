/*
 * Wraps one received remote-control request as a slice of a byte array, plus the buffer its answer
 * is written to. AnswerDataSize and AnswerErrorStr start at 0 and null.
 */
namespace SPUDBModule.SPUCalibrate
{
    class RemoteControlCommand
    {
        public readonly byte[] RcvData;
        public readonly int RcvDataOffset;
        public readonly int RcvDataSize;
        public byte[] BufForAnswerData;
        public readonly int AnswerDataOffset;
        public int AnswerDataSize = 0;
        public string AnswerErrorStr = null;
         //-----------------------------------
         public RemoteControlCommand(byte[] _RcvData, int _RcvDataOffset, int _RcvDataSize, byte[] _BufForAnswerData, int _AnswerDataOffset)
        {
            RcvData = _RcvData; RcvDataOffset = _RcvDataOffset; RcvDataSize = _RcvDataSize;
            BufForAnswerData = _BufForAnswerData; AnswerDataOffset = _AnswerDataOffset;
        }
        public int FunCode
        {
            // Reads absolute index 19, ignoring RcvDataOffset. The value is 0–255, and the read
            // throws if RcvData is shorter than 20 bytes.
            get { return RcvData[19]; }
        }
    }
}
