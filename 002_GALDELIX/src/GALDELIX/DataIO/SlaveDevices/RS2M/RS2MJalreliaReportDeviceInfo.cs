/*
 * Asks the flowmeter for its identity with a report-slave-id request and turns the reply into a
 * name, a serial number and a firmware version. WriteCommandToSndBuf has the device build the
 * request. ProcessAnswer checks the answer frame and passes its data block to LoadRawInfo, which
 * fills ServerIdValues; the Device* properties read that table. A block that fails to parse turns
 * an otherwise good frame into BadAnswer.
 */
using System;
using System.Text;

namespace GALDELIX.DataIO.SlaveDevices.RS2M
{
    /// <summary>
    /// Identity of the flowmeter (report slave id, 0x11): a 2-byte tag, the serial number in bytes
    /// 2..7 (most significant first), 0xFF, then "&lt;model&gt; v.&lt;version&gt;" ending with a zero, as
    /// in the TFG and GFG computers. The tag of this device is not known here, so it is not checked.
    /// </summary>
    class RS2MJalreliaReportDeviceInfo : HPTask_DeviceReport
    {
        /// <summary>
        /// With a limit of 1, the first failed answer ends the task with no retry.
        /// </summary>
        readonly int m_MaxRetriesHPTr = 1;
        string m_IdStr;

        public RS2MJalreliaReportDeviceInfo(SlaveDevice_UniModbus src, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag = null)
            : base(src, trBeginCallback, trDoneCallback, tag)
        {
            EnableStandartReport_TrBegin = false; EnableStandartReport_TrDone = false;
        }

        public override int WriteCommandToSndBuf(long globalTickMS, ref int _trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
        {
            _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswer_MS;
            int dataSize = 0;
            _FirstAnswerBlockSize = 0;
            trDescr = "Запрос сведений об устройстве...";
            bool res = ((SlaveDevice_UniModbus)TaskSource).MakeADU_ReportSlaveId(globalTickMS, sndBuf, ref dataSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
            // A request that cannot be built is reported as 0 bytes to send.
            return res ? dataSize : 0;
        }

        public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
        {
            var srcDev = (SlaveDevice_UniModbus)TaskSource;
            TransactionResult loadResult = srcDev.CheckAnswerPacket_SingleSlaveVar(sndBuf, sendedBytes, rcvBuf, receivedBytes, null, this);
            if (loadResult == TransactionResult.Done)
            {
                // The byte after PDUOffset gives the data length, and the data starts right after
                // it.
                if (LoadRawInfo(rcvBuf, srcDev.PDUOffset + 2, rcvBuf[srcDev.PDUOffset + 1]) != null)
                    loadResult = TransactionResult.BadAnswer;
                // A complete frame ends the task whether or not its block parsed.
                m_retryCnt = 0;
                newTrNumber = -1;
            }
            else if (++m_retryCnt >= m_MaxRetriesHPTr) newTrNumber = -1;
            return loadResult;
        }

        /// <summary>
        /// Rows are name, serial and version; column 0 holds the label and column 1 the value.
        /// </summary>
        public override string DeviceName { get { return ServerIdValues == null ? null : ServerIdValues[0, 1]; } }
        public override string DeviceSerialNum { get { return ServerIdValues == null ? null : ServerIdValues[1, 1]; } }
        public override string DeviceMtrFWVer { get { return ServerIdValues == null ? null : ServerIdValues[2, 1]; } }
        /// <summary>Only one firmware version is reported.</summary>
        public override string DeviceNonMtrFWVer { get { return DeviceMtrFWVer; } }

        /// <returns>null, or the reason the block was rejected</returns>
        public string LoadRawInfo(byte[] buf, int dataOffset, int dataSize)
        {
            // The closing zero is searched for only from byte 9 to the end of the block, so a
            // block of 9 bytes or fewer has none and is rejected.
            int zeroPos = dataSize > 9 ? Array.IndexOf<byte>(buf, 0, dataOffset + 9, dataSize - 9) : -1;
            // A zero found at byte 9 itself means an empty text, which is also rejected.
            if (buf[dataOffset + 8] != 0xFF || zeroPos <= dataOffset + 9)
                return "Неизвестный блок";
            m_IdStr = Encoding.GetEncoding(1251).GetString(buf, dataOffset + 9, zeroPos - (dataOffset + 9));
            // fwPos <= 0 rejects a text that has no " v." or has nothing before it; for example,
            // "ABC v.1.2" gives fwPos 3, model "ABC" and version "1.2".
            int fwPos = m_IdStr.IndexOf(" v.");
            if (fwPos <= 0)
                return "Неизвестный блок";
            // Block bytes 7 down to 2 fill Byte0..Byte5, which reverses their
            // most-significant-first order, and the two top bytes stay zero.
            Convert8BytesBlock snTmp = new Convert8BytesBlock() { Byte0 = buf[dataOffset + 7], Byte1 = buf[dataOffset + 6], Byte2 = buf[dataOffset + 5], Byte3 = buf[dataOffset + 4], Byte4 = buf[dataOffset + 3], Byte5 = buf[dataOffset + 2], };
            ServerIdValues = new string[,] { { "Прибор", m_IdStr.Substring(0, fwPos) }, { "Заводской номер", snTmp.QWord0.ToString() }, { "Версия ПО", m_IdStr.Substring(fwPos + 3) } };
            // The class has a single map of parameters.
            m_ParamsMapVersionDetected = "РС2М 1.0";
            return null;
        }
    }
}
