/*
 * Builds Modbus requests for three kinds of request object (a single variable, a group of
 * variables, a subgroup task), then checks each answer and loads its data into the variables.
 * GetCells reduces each kind to a first linear address, a cell count, a cell size and a list of
 * variables. The frame builders take the function code from the segment (the upper 16 bits of the
 * address) and wrap the PDU with BeginADU and FinishADU. On the receive side,
 * GetLastDataBlockSize_TSAFE tells the channel how many bytes remain after the first block, and
 * LoadDataFromBuf_TSAFE validates the answer with CheckAnswerPacket_SingleSlaveVar before
 * spreading the data or the written state over the variables. In TCP mode, m_TransactionID
 * advances with every frame and the answer check compares its echo.
 */
using System;
using System.Collections.Generic;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Modbus master side of a device: builds the request frames and checks and loads the
    /// answers. RTU frames [unit][function][data][CRC-16, low byte first], or, when UseModbus_TCP
    /// is set, MBAP frames [transaction id][0][length][unit][function][data]. The segment of a
    /// linear address names the function that reads it: 3 holding registers (0x03), 4 input
    /// registers (0x04), 0x11 the report-slave-id block (byte cells); writes use 0x10.
    /// </summary>
    internal abstract class SlaveDevice_UniModbus : SlaveDevice_v3
    {
        /// <summary>
        /// Also exposed as Address; the setter keeps only the low byte, so an Address of 300
        /// becomes unit 44.
        /// </summary>
        public byte UnitID = 1;
        public bool UseModbus_TCP;
        /// <summary>
        /// Incremented before each TCP frame; as a ushort it goes from 65535 back to 0.
        /// </summary>
        protected ushort m_TransactionID;
        public readonly string ShortName;
        /// <summary>A hidden device is not offered in the lists of devices (it works behind another one).</summary>
        public bool IsHidden;
        /// <summary>
        /// Used for every segment except 0x11, which allows 255 cells per read.
        /// </summary>
        protected int m_MaxCellsToRead_OneTransaction = 120;
        protected int m_MaxCellsToWrite_OneTransaction = 120;
        /// <summary>Unused cells between variables that one read may take in.</summary>
        protected int m_MaxDummyCellsToRead = 0;

        /// <summary>
        /// The constructor passes 2000 as the first base argument.
        /// </summary>
        protected SlaveDevice_UniModbus(string name, string shortName, int packetToPacketInterval_MS, int minimumTimeToProcessRequest_MS = 10, byte? preambleByte = null, int preambleInterval_MS = 0, int preambleActiveTime_MS = 0)
            : base(2000, packetToPacketInterval_MS, minimumTimeToProcessRequest_MS, preambleByte, preambleInterval_MS, preambleActiveTime_MS)
        {
            DeviceName = name;
            ShortName = shortName;
        }

        protected SlaveDevice_UniModbus(int packetToPacketInterval_MS, int minimumTimeToProcessRequest_MS)
            : base(2000, packetToPacketInterval_MS, minimumTimeToProcessRequest_MS)
        {
        }

        public override UInt16 Address { get { return UnitID; } set { UnitID = (byte)value; } }

        /// <summary>Index of the function code in a frame.</summary>
        public int PDUOffset { get { return m_PDUOffset; } }
        /// <summary>
        /// With TCP the six MBAP bytes (transaction, protocol, length) come first and the unit is
        /// at 6, so the function code sits at 7. With RTU the unit is at 0 and the function code at
        /// 1.
        /// </summary>
        protected int m_PDUOffset { get { return UseModbus_TCP ? 7 : 1; } }

        internal override int MaxCellsToRead_OneTransaction(ushort segment) { return segment == 0x11 ? 255 : m_MaxCellsToRead_OneTransaction; }
        internal override int MaxCellsToWrite_OneTransaction(ushort segment) { return m_MaxCellsToWrite_OneTransaction; }
        internal override int MaxDummyCellsToRead { get { return m_MaxDummyCellsToRead; } }

        /// <summary>Modbus CRC-16 (polynomial 0xA001, start 0xFFFF); sent low byte first.</summary>
        public static int S_GetCRC(byte[] buf, int offset, int count)
        {
            // Reflected CRC-16: each byte is XORed into the low end, then eight shifts each XOR
            // 0xA001 when the bit shifted out was 1.
            int crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                // The result stays within 16 bits because every step shifts right.
                crc ^= buf[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        #region Frames
        /// <summary>Writes the unit and function code; returns the index after them.</summary>
        private int BeginADU(byte[] buf, byte function)
        {
            if (UseModbus_TCP)
            {
                // The new id goes into bytes 0 and 1, high byte first; bytes 2 and 3 (the protocol
                // id) are zero.
                m_TransactionID++;
                buf[0] = (byte)(m_TransactionID >> 8); buf[1] = (byte)m_TransactionID;
                buf[2] = 0; buf[3] = 0;
            }
            // The unit sits just before the function code in both layouts: byte 0 for RTU, byte 6
            // for TCP.
            buf[m_PDUOffset - 1] = UnitID;
            buf[m_PDUOffset] = function;
            return m_PDUOffset + 1;
        }

        /// <summary>Closes a frame of end bytes with the CRC or the MBAP length; returns its size.</summary>
        private int FinishADU(byte[] buf, int end)
        {
            if (UseModbus_TCP)
            {
                // The MBAP length counts from the unit byte on. A read of holding registers ends
                // at 12 (unit 6, function 7, address 8 and 9, count 10 and 11), which gives a
                // length of 6.
                int len = end - 6;
                buf[4] = (byte)(len >> 8); buf[5] = (byte)len;
                return end;
            }
            // The CRC covers the whole frame so far and is appended low byte first.
            int crc = S_GetCRC(buf, 0, end);
            buf[end] = (byte)crc; buf[end + 1] = (byte)(crc >> 8);
            return end + 2;
        }

        private static int PutAddressAndCount(byte[] buf, int pos, uint linAddress, int registers)
        {
            // Only the low 16 bits of the linear address are sent, high byte first; for 0x00030010
            // the bytes are 0x00 0x10 and the segment is dropped.
            buf[pos] = (byte)(linAddress >> 8); buf[pos + 1] = (byte)linAddress;
            buf[pos + 2] = (byte)(registers >> 8); buf[pos + 3] = (byte)registers;
            return pos + 4;
        }

        /// <summary>Cells (first linear address, count, cell size) that a read or write of obj covers; false for another object.</summary>
        private static bool GetCells(object obj, out uint first, out uint cells, out uint cellSize, out IList<ASlaveVariable> vars)
        {
            // The defaults apply when obj is none of the three kinds, and then the method returns
            // false.
            first = 0; cells = 0; cellSize = 1; vars = null;
            if (obj is ASlaveVariable)
            {
                ASlaveVariable v = (ASlaveVariable)obj;
                first = v.LinearBeginAddress; cells = v.GetQuantityOfCells(); cellSize = v.CellSizeBytes; vars = new[] { v };
            }
            else if (obj is GroupOfVariables)
            {
                GroupOfVariables g = (GroupOfVariables)obj;
                if (g.VariablesCount == 0) return false;
                // EndAddress is exclusive, so the cell count is EndAddress minus BeginAddress. The
                // group's cell size in bytes comes from bits 8 and up of CellStoreType.
                first = g.BeginAddress; cells = g.EndAddress - first; cellSize = (uint)g.CellStoreType >> 8; vars = g.VariablesList;
            }
            else if (obj is SubGroupBaseTask)
            {
                SubGroupBaseTask t = (SubGroupBaseTask)obj;
                if (t.ListOfVariablesRef.Count == 0) return false;
                // A subgroup takes its cell size from its first variable.
                first = t.FirstAddress; cells = t.EndAddress - t.FirstAddress; cellSize = t.ListOfVariablesRef[0].CellSizeBytes; vars = t.ListOfVariablesRef;
            }
            return vars != null;
        }

        internal override bool MakeADU_ForUpdateObject(long globalTick_MS, byte[] buf, ref int aduSize, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize, object needUpdateObj)
        {
            uint first, cells, cellSize;
            IList<ASlaveVariable> vars;
            if (!GetCells(needUpdateObj, out first, out cells, out cellSize, out vars)) return false;
            // The segment picks the function: 3 and 4 read registers, 0x11 reads the slave-id
            // block, and any other segment gives no frame.
            ushort segment = (ushort)(first >> 16);
            int pos;
            if (segment == 0x11)
            {
                // Report slave id carries no address or count.
                pos = BeginADU(buf, 0x11);
            }
            else if (segment == 3 || segment == 4)
            {
                pos = BeginADU(buf, (byte)segment);
                // Bytes are rounded up to whole 16-bit registers: 3 one-byte cells give (3 + 1) /
                // 2 = 2 registers, and 5 two-byte cells give 5.
                pos = PutAddressAndCount(buf, pos, first, (int)((cells * cellSize + 1) / 2));
            }
            else return false;
            aduSize = FinishADU(buf, pos);
            // The first block to read is the unit, the function and one more byte (a byte count or
            // an exception code), after the MBAP header in TCP mode.
            firstAnswerBlockSize = m_PDUOffset + 2;
            return true;
        }

        internal bool MakeADU_ReportSlaveId(long globalTick_MS, byte[] buf, ref int aduSize, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize)
        {
            aduSize = FinishADU(buf, BeginADU(buf, 0x11));
            // Unlike MakeADU_ForUpdateObject, this sets the answer timeout from IOTimings.
            maxWaitAnswer_MS = IOTimings.MaxWaitAnswer_MS;
            firstAnswerBlockSize = m_PDUOffset + 2;
            return true;
        }

        /// <summary>Write-multiple (0x10) frame of the cells first..first+cells with the data that fill writes in; 0 when it fails.</summary>
        private int MakeADU_Write(byte[] buf, uint first, uint cells, uint cellSize, ref int firstAnswerBlockSize, Func<int, int, bool> fill)
        {
            // Cell bytes are rounded up to registers. For 3 one-byte cells: 3 bytes, 2 registers,
            // and a byte count of 4 whose last byte stays zero.
            int bytes = (int)(cells * cellSize);
            int registers = (bytes + 1) / 2;
            int pos = PutAddressAndCount(buf, BeginADU(buf, 0x10), first, registers);
            buf[pos++] = (byte)(registers * 2);
            // The data area is cleared first, so any padding byte and any cells that fill leaves
            // alone are sent as zero.
            Array.Clear(buf, pos, registers * 2);
            // A failing fill yields 0, which means no frame.
            if (!fill(pos, registers * 2)) return 0;
            firstAnswerBlockSize = m_PDUOffset + 2;
            return FinishADU(buf, pos + registers * 2);
        }

        private static bool WriteValue(ASlaveVariable v, object value, byte[] buf, int offset)
        {
            object processed;
            // A string is parsed as a formatted value; any other object is written as a raw value.
            return value is string ? v.TryLoadFormattedValueAndWriteToBuf((string)value, buf, offset, out processed) : v.TryLoadValueAndWriteToBuf(value, buf, offset);
        }

        internal override int MakeADU_WriteVariable(ASlaveVariable varToWrite, object newValue, byte[] buf, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize)
        {
            // A null variable or null value gives 0 and no frame.
            if (varToWrite == null || newValue == null) return 0;
            return MakeADU_Write(buf, varToWrite.LinearBeginAddress, varToWrite.GetQuantityOfCells(), varToWrite.CellSizeBytes, ref firstAnswerBlockSize,
                (pos, len) => WriteValue(varToWrite, newValue, buf, pos));
        }

        /// <summary>The 001 name of MakeADU_WriteVariable, value first.</summary>
        internal int MakeADU_WriteVariable_x10(object newValue, ASlaveVariable varToWrite, byte[] buf, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize)
        {
            // Only the argument order differs from MakeADU_WriteVariable.
            return MakeADU_WriteVariable(varToWrite, newValue, buf, ref maxWaitAnswer_MS, ref firstAnswerBlockSize);
        }

        internal override int MakeADU_WriteSubGroup(SubGroupWriteTask subGroup, byte[] buf, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize)
        {
            uint first, cells, cellSize;
            IList<ASlaveVariable> vars;
            if (!GetCells(subGroup, out first, out cells, out cellSize, out vars)) return 0;
            // The subgroup writes its own data into the cleared area.
            return MakeADU_Write(buf, first, cells, cellSize, ref firstAnswerBlockSize, (pos, len) => subGroup.TryWriteDataToBuffer(buf, pos));
        }

        /// <summary>Writes values[i] into the i-th variable of the group; the frame ends with the last variable that has a value.</summary>
        internal override int MakeADU_WriteGroupOfVariables(GroupOfVariables grp, object[] values, byte[] buf, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize)
        {
            // Extra values, or extra variables, beyond the shorter of the two lists are ignored.
            int n = Math.Min(values.Length, grp.VariablesCount);
            if (n == 0) return 0;
            uint first = grp.BeginAddress;
            uint end = first;
            // The frame runs from the group start to the highest last address among the first n
            // variables, taking the largest end even when the list is out of address order.
            for (int i = 0; i < n; i++) end = Math.Max(end, grp.VariablesList[i].LinearLastAddress + 1);
            return MakeADU_Write(buf, first, end - first, (uint)grp.CellStoreType >> 8, ref firstAnswerBlockSize, (pos, len) =>
            {
                for (int i = 0; i < n; i++)
                {
                    // A null value is skipped, but its cells stay inside the frame and are sent as
                    // zeros.
                    if (values[i] == null) continue;
                    // The offset of the variable inside the data area; null when it falls outside,
                    // and that abandons the whole frame.
                    int? off = grp.VariablesList[i].GetDataOffsetInBuffer(first, buf, pos, (uint)len);
                    if (!off.HasValue || !WriteValue(grp.VariablesList[i], values[i], buf, off.Value)) return false;
                }
                return true;
            });
        }
        #endregion

        #region Answers
        /// <summary>Bytes still to read after the first block (unit, function and byte count or exception code).</summary>
        internal override int GetLastDataBlockSize_TSAFE(byte[] sndbuf, byte[] rcvbuf, int firstReadedDataSize)
        {
            // RTU answers end with two CRC bytes; TCP answers have none.
            int crcSize = UseModbus_TCP ? 0 : 2;
            byte function = rcvbuf[m_PDUOffset];
            int rest;
            // An exception answer has already delivered its code in the first block, so only the
            // CRC remains. A 0x10 answer echoes address and count (4 bytes), one of which is
            // already read, which leaves 3. A read answer has as many data bytes as its byte
            // count.
            if ((function & 0x80) != 0) rest = 0;
            else if (function == 0x10) rest = 3;
            else rest = rcvbuf[m_PDUOffset + 1];
            // Bytes read beyond the first block are subtracted. Example: an RTU read answer with a
            // byte count of 6 and only the first block read gives 6 + 2 - 0 = 8.
            return rest + crcSize - (firstReadedDataSize - (m_PDUOffset + 2));
        }

        /// <summary>Checks an answer against its request: unit, CRC or transaction id, function, exception, size.</summary>
        internal TransactionResult CheckAnswerPacket_SingleSlaveVar(byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes, ASlaveVariable variable, HighPriorityTask task)
        {
            string txt = null;
            TransactionResult res = TransactionResult.Done;
            int crcSize = UseModbus_TCP ? 0 : 2;
            // The checks run in this order and the first one that fails decides the result.
            if (receivedBytes == 0) res = TransactionResult.NoAnswer;
            else if (receivedBytes < m_PDUOffset + 2 + crcSize || rcvBuf[m_PDUOffset - 1] != sndBuf[m_PDUOffset - 1]) res = TransactionResult.BadAnswer;
            else if (UseModbus_TCP ? (rcvBuf[0] != sndBuf[0] || rcvBuf[1] != sndBuf[1]) : S_GetCRC(rcvBuf, 0, receivedBytes - 2) != (rcvBuf[receivedBytes - 2] | (rcvBuf[receivedBytes - 1] << 8)))
                res = TransactionResult.BadAnswer;
            else if (rcvBuf[m_PDUOffset] == (sndBuf[m_PDUOffset] | 0x80))
            {
                res = TransactionResult.ProtocolException;
                txt = "Исключение Modbus: " + (ModBusError)rcvBuf[m_PDUOffset + 1];
            }
            else if (rcvBuf[m_PDUOffset] != sndBuf[m_PDUOffset]) res = TransactionResult.BadAnswer;
            else if (sndBuf[m_PDUOffset] == 0x10)
            {
                // A write answer must echo the request's address and register count (bytes 1 to 4
                // after the function).
                for (int i = 1; i <= 4; i++) if (rcvBuf[m_PDUOffset + i] != sndBuf[m_PDUOffset + i]) res = TransactionResult.BadAnswer;
            }
            else if (receivedBytes < m_PDUOffset + 2 + rcvBuf[m_PDUOffset + 1] + crcSize) res = TransactionResult.BadAnswer;
            // Without an exception, txt is null, so a message from an earlier transaction is
            // cleared.
            if (variable != null) variable.LastTrResultTxt_IfProtoException = txt;
            if (task != null) task.LastTrResultTxt = txt;
            return res;
        }

        /// <summary>The 001 name of CheckAnswerPacket_SingleSlaveVar.</summary>
        internal TransactionResult CheckAnswerPacket(ASlaveVariable variable, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
        {
            return CheckAnswerPacket_SingleSlaveVar(sndBuf, sendedBytes, rcvBuf, receivedBytes, variable, null);
        }

        /// <summary>
        /// Takes the answer to a request made for requestDataObj (a variable, a group or a
        /// subgroup): a read loads the variables, a write marks them written. The result is kept
        /// in the object too.
        /// </summary>
        internal override TransactionResult LoadDataFromBuf_TSAFE(object requestDataObj, long globalTick_MS, byte[] loc_SndBuf, int sendedBytes, bool hasAnswer, byte[] loc_RcvBuf, int readedBytes)
        {
            uint first, cells, cellSize;
            IList<ASlaveVariable> vars;
            bool known = GetCells(requestDataObj, out first, out cells, out cellSize, out vars);
            // Without an answer, the result depends only on whether bytes were sent, and no
            // variable is updated.
            if (!hasAnswer) return sendedBytes > 0 ? TransactionResult.Done : TransactionResult.ChannelNotReady;
            TransactionResult res = CheckAnswerPacket_SingleSlaveVar(loc_SndBuf, sendedBytes, loc_RcvBuf, readedBytes, null, null);
            string txt = res == TransactionResult.ProtocolException ? "Исключение Modbus: " + (ModBusError)loc_RcvBuf[m_PDUOffset + 1] : null;
            // For an unknown request object, only the check result is returned.
            if (!known) return res;
            if (res == TransactionResult.Done)
            {
                if (loc_SndBuf[m_PDUOffset] == 0x10)
                {
                    // A successful write marks every covered variable as written.
                    foreach (ASlaveVariable v in vars) v.IsWrited = true;
                }
                else
                {
                    int dataOffset = m_PDUOffset + 2;
                    int dataSize = loc_RcvBuf[m_PDUOffset + 1];
                    foreach (ASlaveVariable v in vars)
                    {
                        // Each variable finds its own offset from the first requested address.
                        // Variables that cannot be read, or that lie outside the returned data,
                        // are skipped.
                        int? off = v.CanRead ? v.GetDataOffsetInBuffer(first, loc_RcvBuf, dataOffset, (uint)dataSize) : null;
                        // The length passed is the number of data bytes from the variable's offset
                        // to the end of the data area.
                        if (off.HasValue) v.LoadDataFromBuffer(loc_RcvBuf, off.Value, dataOffset + dataSize - off.Value);
                    }
                }
            }
            // Every covered variable gets the result, including on a failure, so a failed read
            // shows on each variable.
            foreach (ASlaveVariable v in vars)
            {
                v.LastTransactionResult = res;
                v.LastTrResultTxt_IfProtoException = txt;
            }
            // Subgroup and group objects also keep the result; a group also keeps the exception
            // text.
            if (requestDataObj is SubGroupReadTask) ((SubGroupReadTask)requestDataObj).LastTransactionResult = res;
            if (requestDataObj is GroupOfVariables)
            {
                ((GroupOfVariables)requestDataObj).LastTransactionResult = res;
                ((GroupOfVariables)requestDataObj).LastTrResultTxt_IfProtoException = txt;
            }
            return res;
        }
        #endregion
    }
}
