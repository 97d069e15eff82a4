/*
 * Builds the byte form of AT commands and trims the modem's replies to them. Each CommandsEnum
 * value packs a sequence number in its low bits and behaviour flags in its high bits. The
 * constructor turns a command and an action into "AT", the command name and a suffix of "=?", "?"
 * or "=value" in m_MainCmd, and records where the name sits. TryLoadAnswer runs the base answer
 * handling first. For commands flagged as repeating their name in the reply, it then cuts the
 * stored answer text down to what follows "name:". Both methods depend on the name span the
 * constructor records.
 */
namespace AsyncATModem
{
    using System;
    using System.Text;

    /// <summary>
    /// One instance represents one command with one action; the bytes to send and the name span are
    /// fixed at construction, since both index fields are readonly.
    /// </summary>
    internal class ATCmd_3GPP_TS_27007 : ATCommand
    {
        #region Commands
        /// <summary>
        /// Values in the 0x00000001 to 0x0000004A range only tell the commands apart, while the
        /// high bits are flags read by the helpers below. For example, CSQ = 0x18000029 carries
        /// both the read-only bit (0x10000000) and the answer-contains-command bit (0x08000000) on
        /// top of sequence number 0x29.
        /// </summary>
        internal enum CommandsEnum : uint
        {
            /// <summary>
            /// The read-only bit makes a ReadValue request send the bare name with no '?', so CGMI
            /// with ReadValue becomes "AT+CGMI".
            /// </summary>
            CGMI = 0x10000001 /* ReadOnly, Answer doesn't contain part of the command */,
            CGMM = 0x10000002 /* ReadOnly, Answer doesn't contain part of the command */,
            CGMR = 0x10000003 /* ReadOnly, Answer doesn't contain part of the command */,
            CGSN = 0x10000004 /* ReadOnly, Answer doesn't contain part of the command */,
            CSCS = 0x00000005,
            CIMI = 0x10000006 /* ReadOnly, Answer doesn't contain part of the command */,
            CMUX = 0x00000007,
            WS46 = 0x00000008,
            CPWC = 0x00000009,
            CHUP = 0x0000000A,
            CBST = 0x0000000B,
            CRLP = 0x0000000C,
            CR = 0x0000000D,
            CEER = 0x0000000E,
            CRC = 0x0000000F,
            CSNS = 0x00000010,
            CVHU = 0x00000011,
            CNUM = 0x00000012,
            COPN = 0x00000013,
            /// <summary>
            /// The 0x08000000 bit makes TryLoadAnswer look for "+CREG:" in the reply and keep only
            /// the text after it.
            /// </summary>
            CREG = 0x08000014 /* Answer contains part of the command */,
            COPS = 0x00000015,
            CLCK = 0x00000016,
            CLCK2 = 0x00000017,
            CPWD = 0x00000018,
            CLIP = 0x00000019,
            CLIR = 0x0000001A,
            CCFC = 0x0000001B,
            CCWA = 0x0000001C,
            CHLD = 0x0000001D,
            CUSD = 0x0000001E,
            CAOC = 0x0000001F,
            CLCC = 0x00000020,
            CSSN = 0x00000021,
            CCUG = 0x00000022,
            CPOL = 0x00000023,
            CPLS = 0x00000024,
            CTFR = 0x00000025,
            CPAS = 0x00000026,
            CFUN = 0x00000027,
            CPIN = 0x08000028 /* Answer contains part of the command */,
            /// <summary>
            /// The only member carrying two flags: it is sent without '?' on ReadValue, and its
            /// reply is also trimmed after "+CSQ:".
            /// </summary>
            CSQ = 0x18000029 /* ReadOnly, Answer contains part of the command */,
            CIND = 0x0000002A,
            CMER = 0x0000002B,
            CPBS = 0x0000002C,
            CPBR = 0x0000002D,
            CPBF = 0x0000002E,
            CPBW = 0x0000002F,
            CCLK = 0x00000030,
            CALA = 0x00000031,
            CAPD = 0x00000032,
            CSDF = 0x00000033,
            CSTF = 0x00000034,
            CTZR = 0x00000035,
            CTZU = 0x00000036,
            CRSM = 0x00000037,
            CALM = 0x00000038,
            CRSL = 0x00000039,
            CLVL = 0x0000003A,
            CMUT = 0x0000003B,
            CSIL = 0x0000003C,
            CACM = 0x0000003D,
            CAMM = 0x0000003E,
            CPUC = 0x0000003F,
            CCWE = 0x00000040,
            CLAC = 0x00000041,
            CALD = 0x00000042,
            CCID = 0x00000043,
            CSIM = 0x00000044,
            CSVM = 0x00000045,
            CMEE = 0x00000046,
            CMEEMODE = 0x00000047,
            VTS = 0x00000048,
            VTD = 0x00000049,
            /// <summary>
            /// The only member with the 0x40000000 bit; its name bytes are "S0" with no leading
            /// '+'.
            /// </summary>
            ATS0 = 0x4000004A /* S-parameters - can write, Answer doesn't contain part of the command */,
        }
               
        /// <summary>
        /// A flag bit tested with a bitwise AND, so it coexists with the sequence number and other
        /// flags in one value.
        /// </summary>
        internal const uint C_ReadOnlyValue = 0x10000000;
        /// <summary>
        /// A flag bit kept in the same high range as the other flags; ATS0 is the only member that
        /// sets it.
        /// </summary>
        internal const uint C_CanWriteValue = 0x40000000;
        /// <summary>
        /// Returns true when the 0x10000000 bit is set, whatever the other bits are. For CSQ,
        /// 0x18000029 &amp; 0x10000000 gives 0x10000000, which is non-zero, so the result is true.
        /// </summary>
        protected static bool IsReadOnlyCmd(CommandsEnum atCommand)
        {
            return ((((uint)atCommand) & C_ReadOnlyValue) != 0x00000000); 
        }

        /// <summary>
        /// The flag bit that marks commands whose reply repeats the command name followed by ':'.
        /// </summary>
        internal const uint C_AnswerContainsPartOfCmd = 0x08000000;
        /// <summary>
        /// Returns true for CREG, CPIN and CSQ, the only members with the 0x08000000 bit;
        /// TryLoadAnswer uses it to decide whether to trim the answer.
        /// </summary>
        protected static bool AnswerContainsPartOfCmd(CommandsEnum atCommand)
        {
            return ((((uint)atCommand) & C_AnswerContainsPartOfCmd) != 0x00000000); 
        }

        #region Const Chars
        
        /// <summary>
        /// ASCII byte values used to spell the command names in the constructor.
        /// </summary>
        internal const byte C_PLUS = (byte)'+';

        //digits
        internal const byte C_CHAR_0 = (byte)'0';

        //uppercase
        internal const byte C_CHAR_A = (byte)'A';
        internal const byte C_CHAR_B = (byte)'B';
        internal const byte C_CHAR_C = (byte)'C';
        internal const byte C_CHAR_D = (byte)'D';
        internal const byte C_CHAR_E = (byte)'E';
        internal const byte C_CHAR_F = (byte)'F';
        internal const byte C_CHAR_G = (byte)'G';
        internal const byte C_CHAR_H = (byte)'H';
        internal const byte C_CHAR_I = (byte)'I';
        internal const byte C_CHAR_J = (byte)'J';
        internal const byte C_CHAR_K = (byte)'K';
        internal const byte C_CHAR_L = (byte)'L';
        internal const byte C_CHAR_M = (byte)'M';
        internal const byte C_CHAR_N = (byte)'N';
        internal const byte C_CHAR_O = (byte)'O';
        internal const byte C_CHAR_P = (byte)'P';
        internal const byte C_CHAR_Q = (byte)'Q';
        internal const byte C_CHAR_R = (byte)'R';
        internal const byte C_CHAR_S = (byte)'S';
        internal const byte C_CHAR_T = (byte)'T';
        internal const byte C_CHAR_U = (byte)'U';
        internal const byte C_CHAR_V = (byte)'V';
        internal const byte C_CHAR_W = (byte)'W';
        internal const byte C_CHAR_X = (byte)'X';
        internal const byte C_CHAR_Y = (byte)'Y';
        internal const byte C_CHAR_Z = (byte)'Z';
        #endregion

        /// <summary>
        /// Stored so TryLoadAnswer can test the command's flag bits after construction.
        /// </summary>
        public readonly CommandsEnum AtCommand_Gen; 
        #endregion 

        /// <summary>
        /// Start index, inclusive, of the command name inside m_MainCmd. The constructor always
        /// sets it to 2, right after "AT"; -1 is only the initializer value.
        /// </summary>
        protected readonly int m_BeginCmdP2_index = -1;
        /// <summary>
        /// End index, exclusive, of the command name. For "AT+CREG?" the name "+CREG" spans 2..7,
        /// and TryLoadAnswer needs end &gt; begin before it searches.
        /// </summary>
        protected readonly int m_EndCmdP2_index = -1;

        /// <summary>
        /// newValue is read only for WriteValue, where it must be non-null, because
        /// Encoding.ASCII.GetByteCount throws ArgumentNullException on null. Other actions ignore
        /// it.
        /// </summary>
        public ATCmd_3GPP_TS_27007(CommandsEnum atCommand, ATCommandActions atAction, string newValue = null)
            : base(atAction)
        {
            AtCommand_Gen = atCommand;
            // Holds the name bytes that follow "AT"; every named member sets it in the switch
            // below, and a non-null array is needed for the length computation after it.
            byte[] p2_commandBytes = null;
            // The number of bytes appended after the name: 0, 1 for '?', 2 for "=?", or 1 plus the
            // value length for "=value".
            int p2_setSize = 0;
            // Most names are '+' followed by four letters. Exceptions: CR, CRC, CSQ, VTS and VTD
            // are shorter, CMEEMODE is longer, CLCK2 and CMEEMODE start with another symbol, and
            // ATS0 has no prefix.
            switch (atCommand)
            {
                case CommandsEnum.CGMI:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_G, C_CHAR_M, C_CHAR_I }; 
                    break;
                case CommandsEnum.CGMM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_G, C_CHAR_M, C_CHAR_M }; 
                    break;
                case CommandsEnum.CGMR:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_G, C_CHAR_M, C_CHAR_R }; 
                    break;
                case CommandsEnum.CGSN:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_G, C_CHAR_S, C_CHAR_N }; 
                    break;
                case CommandsEnum.CSCS:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_C, C_CHAR_S }; break;
                case CommandsEnum.CIMI:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_I, C_CHAR_M, C_CHAR_I }; break;
                case CommandsEnum.CMUX:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_M, C_CHAR_U, C_CHAR_X }; break;
                case CommandsEnum.WS46:
                    // The digits are written as character literals because only '0' has a named
                    // constant.
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_W, C_CHAR_S, (byte)'4', (byte)'6' }; break;
                case CommandsEnum.CPWC:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_W, C_CHAR_C }; break;
                case CommandsEnum.CHUP:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_H, C_CHAR_U, C_CHAR_P }; break;
                case CommandsEnum.CBST:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_B, C_CHAR_S, C_CHAR_T }; break;
                case CommandsEnum.CRLP:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_R, C_CHAR_L, C_CHAR_P }; break;
                case CommandsEnum.CR:
                    // A three-byte name, so the buffer for "AT+CR?" is 2 + 3 + 1 = 6 bytes.
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_R }; break;
                case CommandsEnum.CEER:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_E, C_CHAR_E, C_CHAR_R }; break;
                case CommandsEnum.CRC:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_R, C_CHAR_C }; break;
                case CommandsEnum.CSNS:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_N, C_CHAR_S }; break;
                case CommandsEnum.CVHU:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_V, C_CHAR_H, C_CHAR_U }; break;
                case CommandsEnum.CNUM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_N, C_CHAR_U, C_CHAR_M }; break;
                case CommandsEnum.COPN:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_O, C_CHAR_P, C_CHAR_N }; break;
                case CommandsEnum.CREG:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_R, C_CHAR_E, C_CHAR_G }; break;
                case CommandsEnum.COPS:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_O, C_CHAR_P, C_CHAR_S }; break;
                case CommandsEnum.CLCK:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_L, C_CHAR_C, C_CHAR_K }; break;
                case CommandsEnum.CLCK2:
                    // Shares the letters of CLCK but starts with '@' instead of '+', so it
                    // produces a different command on the wire.
                    p2_commandBytes = new byte[] { (byte)'@', C_CHAR_C, C_CHAR_L, C_CHAR_C, C_CHAR_K }; break;
                case CommandsEnum.CPWD:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_W, C_CHAR_D }; break;
                case CommandsEnum.CLIP:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_L, C_CHAR_I, C_CHAR_P }; break;
                case CommandsEnum.CLIR:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_L, C_CHAR_I, C_CHAR_R }; break;
                case CommandsEnum.CCFC:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_C, C_CHAR_F, C_CHAR_C }; break;
                case CommandsEnum.CCWA:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_C, C_CHAR_W, C_CHAR_A }; break;
                case CommandsEnum.CHLD:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_H, C_CHAR_L, C_CHAR_D }; break;
                case CommandsEnum.CUSD:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_U, C_CHAR_S, C_CHAR_D }; break;
                case CommandsEnum.CAOC:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_A, C_CHAR_O, C_CHAR_C }; break;
                case CommandsEnum.CLCC:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_L, C_CHAR_C, C_CHAR_C }; break;
                case CommandsEnum.CSSN:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_S, C_CHAR_N }; break;
                case CommandsEnum.CCUG:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_C, C_CHAR_U, C_CHAR_G }; break;
                case CommandsEnum.CPOL:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_O, C_CHAR_L }; break;
                case CommandsEnum.CPLS:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_L, C_CHAR_S }; break;
                case CommandsEnum.CTFR:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_T, C_CHAR_F, C_CHAR_R }; break;
                case CommandsEnum.CPAS:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_A, C_CHAR_S }; break;
                case CommandsEnum.CFUN:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_F, C_CHAR_U, C_CHAR_N }; break;
                case CommandsEnum.CPIN:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_I, C_CHAR_N }; break;
                case CommandsEnum.CSQ:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_Q }; break;
                case CommandsEnum.CIND:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_I, C_CHAR_N, C_CHAR_D }; break;
                case CommandsEnum.CMER:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_M, C_CHAR_E, C_CHAR_R }; break;
                case CommandsEnum.CPBS:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_B, C_CHAR_S }; break;
                case CommandsEnum.CPBR:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_B, C_CHAR_R }; break;
                case CommandsEnum.CPBF:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_B, C_CHAR_F }; break;
                case CommandsEnum.CPBW:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_B, C_CHAR_W }; break;
                case CommandsEnum.CCLK:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_C, C_CHAR_L, C_CHAR_K }; break;
                case CommandsEnum.CALA:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_A, C_CHAR_L, C_CHAR_A }; break;
                case CommandsEnum.CAPD:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_A, C_CHAR_P, C_CHAR_D }; break;
                case CommandsEnum.CSDF:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_D, C_CHAR_F }; break;
                case CommandsEnum.CSTF:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_T, C_CHAR_F }; break;
                case CommandsEnum.CTZR:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_T, C_CHAR_Z, C_CHAR_R }; break;
                case CommandsEnum.CTZU:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_T, C_CHAR_Z, C_CHAR_U }; break;
                case CommandsEnum.CRSM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_R, C_CHAR_S, C_CHAR_M }; break;
                case CommandsEnum.CALM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_A, C_CHAR_L, C_CHAR_M }; break;
                case CommandsEnum.CRSL:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_R, C_CHAR_S, C_CHAR_L }; break;
                case CommandsEnum.CLVL:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_L, C_CHAR_V, C_CHAR_L }; break;
                case CommandsEnum.CMUT:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_M, C_CHAR_U, C_CHAR_T }; break;
                case CommandsEnum.CSIL:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_I, C_CHAR_L }; break;
                case CommandsEnum.CACM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_A, C_CHAR_C, C_CHAR_M }; break;
                case CommandsEnum.CAMM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_A, C_CHAR_M, C_CHAR_M }; break;
                case CommandsEnum.CPUC:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_P, C_CHAR_U, C_CHAR_C }; break;
                case CommandsEnum.CCWE:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_C, C_CHAR_W, C_CHAR_E }; break;
                case CommandsEnum.CLAC:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_L, C_CHAR_A, C_CHAR_C }; break;
                case CommandsEnum.CALD:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_A, C_CHAR_L, C_CHAR_D }; break;
                case CommandsEnum.CCID:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_C, C_CHAR_I, C_CHAR_D }; break;
                case CommandsEnum.CSIM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_I, C_CHAR_M }; break;
                case CommandsEnum.CSVM:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_S, C_CHAR_V, C_CHAR_M }; break;
                case CommandsEnum.CMEE:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_C, C_CHAR_M, C_CHAR_E, C_CHAR_E }; break;
                case CommandsEnum.CMEEMODE:
                    // Nine bytes starting with '#'; with ReadValue the buffer is 2 + 9 + 1 = 12
                    // bytes, "AT#CMEEMODE?".
                    p2_commandBytes = new byte[] { (byte)'#', C_CHAR_C, C_CHAR_M, C_CHAR_E, C_CHAR_E, C_CHAR_M, C_CHAR_O, C_CHAR_D, C_CHAR_E }; break;
                case CommandsEnum.VTS:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_V, C_CHAR_T, C_CHAR_S }; break;
                case CommandsEnum.VTD:
                    p2_commandBytes = new byte[] { C_PLUS, C_CHAR_V, C_CHAR_T, C_CHAR_D }; break;
                case CommandsEnum.ATS0:
                    // S-register access; for example, WriteValue with "2" gives 2 + 2 + 2 = 6
                    // bytes, "ATS0=2".
                    p2_commandBytes = new byte[] { C_CHAR_S, C_CHAR_0 }; break;
            }
            // Any action not listed here leaves p2_setSize at 0, so only "AT" plus the name is
            // sent.
            switch (atAction)
            {
                // Reserves room for the two characters "=?"; CPIN with ReadAvailables becomes
                // "AT+CPIN=?", 9 bytes.
                case ATCommandActions.ReadAvailables: p2_setSize = 2; break;
                // Read-only commands get no suffix. CGSN with ReadValue is "AT+CGSN", while CREG
                // with ReadValue is "AT+CREG?".
                case ATCommandActions.ReadValue:
                    if (!IsReadOnlyCmd(atCommand)) 
                        p2_setSize = 1;
                    break;
                case ATCommandActions.WriteValue:
                    // One byte for '=' plus the ASCII length of the value. CFUN with "1" gives 1 +
                    // 1 = 2, so the buffer is 2 + 5 + 2 = 9 bytes, "AT+CFUN=1".
                    p2_setSize = 1 + Encoding.ASCII.GetByteCount(newValue); 
                    break;
            }

            //AT +commands
            m_MainCmd = new byte[2 + p2_commandBytes.Length + p2_setSize];
            // Every command starts with "AT", which is why the name span always begins at index 2.
            m_MainCmd[0] = C_CHAR_A; m_MainCmd[1] = C_CHAR_T;
            int index; 
            // These indexes are recorded before the suffix is written, so the span covers only the
            // name and never the '=', '?' or value.
            m_BeginCmdP2_index = 2;
            index = 2 + p2_commandBytes.Length;
            // index now points at the first suffix byte; the switch below advances it as it
            // writes.
            m_EndCmdP2_index = index;
            // Copies the name into place after "AT". The suffix switch then fills the remaining
            // p2_setSize bytes, so the buffer is filled exactly with no trailing bytes left over.
            Buffer.BlockCopy(p2_commandBytes, 0, m_MainCmd, 2, p2_commandBytes.Length);
            //write =, question mark or read ?
            if (p2_setSize > 0)
            {
                // Each case writes exactly as many bytes as the first switch reserved for that
                // action, so the writes stay inside m_MainCmd.
                switch (atAction)
                {
                    case ATCommandActions.ReadAvailables:
                        // Writes "=?" into the last two bytes reserved for ReadAvailables.
                        m_MainCmd[index++] = (byte)'=';
                        m_MainCmd[index++] = (byte)'?';
                        break;
                    case ATCommandActions.ReadValue:
                        // Reached only for commands without the read-only bit, because read-only
                        // ones reserved no byte here.
                        m_MainCmd[index++] = (byte)'?';
                        break;
                    case ATCommandActions.WriteValue:
                        m_MainCmd[index++] = (byte)'=';
                        // Copies newValue.Length characters; with ASCII each character becomes one
                        // byte, so this fills the GetByteCount bytes reserved above.
                        Encoding.ASCII.GetBytes(newValue, 0, newValue.Length, m_MainCmd, index);
                        break;
                }
            }
        }

        #region TryLoadAnswer
        /// <summary>
        /// The base class decides first whether the reply is acceptable. This override only adds
        /// trimming for commands whose reply repeats their name, and it never turns a false result
        /// into true.
        /// </summary>
        internal override bool TryLoadAnswer(byte[] loc_SndBuf, int bytesToSend, byte[] loc_RcvBuf, int readedBytes)
        {
            // Any base failure is passed straight through, because the trimming below runs only
            // when this is true.
            bool returnValue = base.TryLoadAnswer(loc_SndBuf, bytesToSend, loc_RcvBuf, readedBytes);

            // Only CREG, CPIN and CSQ pass the flag test. Every constructed instance has end >
            // begin, because each name is at least two bytes long.
            if (AnswerContainsPartOfCmd(AtCommand_Gen) && (m_EndCmdP2_index > m_BeginCmdP2_index))
            {
                // This answer contain new data in answer
                // Example : +XXXX:
                // +CREG?+CREG:0,0

                if (returnValue)
                {
                    // Search the command in the received bytes
                    bool foundInRcvBuffer = false;

                    // Tries every start position in the received bytes until the name bytes, such
                    // as "+CREG", match in full. The echoed command "+CREG?" already matches at
                    // its '+', so this step only confirms that the name appears somewhere.
                    for (int indexRcv = 0; indexRcv < readedBytes && !foundInRcvBuffer; indexRcv++)
                    {
                        // The position is assumed to match until the inner loop finds a differing
                        // byte; the outer loop then stops as soon as one position survives.
                        foundInRcvBuffer = true;

                        for (int indexCmd = m_BeginCmdP2_index; indexCmd < m_EndCmdP2_index; indexCmd++)
                        {
                            // Compares the received byte at the offset from indexRcv with the
                            // matching name byte; for "+CREG" the offsets run from 0 to 4.
                            if (loc_RcvBuf[indexRcv + indexCmd - m_BeginCmdP2_index] != m_MainCmd[indexCmd])
                            {
                                foundInRcvBuffer = false;
                                break;
                            }
                        }
                    }//for (int indexRcv = 0; indexRcv < readedBytes && !foundInRcvBuffer; indexRcv++)

                    // When the name is absent from the raw bytes, the answer text and the base
                    // result are left unchanged.
                    if (foundInRcvBuffer)
                    {
                        // Rebuilds the name as text, for example "+CREG", and then adds ':' so
                        // that the echoed "+CREG?" is not taken as the reply.
                        string atCommandAnswerString = Encoding.ASCII.GetString(m_MainCmd, m_BeginCmdP2_index, m_EndCmdP2_index - m_BeginCmdP2_index);
                        // + ':'
                        atCommandAnswerString += ':';

                        // When the answer text already holds content, that text is searched; only
                        // an empty or null answer is rebuilt from the whole received buffer.
                        if (string.IsNullOrEmpty(this.m_AnswerFromModem))
                        {
                            // Decodes all readedBytes bytes as ASCII, echo included, so the prefix
                            // search below can skip past the echo.
                            this.m_AnswerFromModem = Encoding.ASCII.GetString(loc_RcvBuf, 0, readedBytes);
                        }

                        {
                            // find the command prefix in the answer
                            int posAtAnswer = this.m_AnswerFromModem.IndexOf(atCommandAnswerString);

                            // the command prefix is in the answer
                            if ((posAtAnswer >= 0) && (posAtAnswer + atCommandAnswerString.Length < this.m_AnswerFromModem.Length))
                            {
                                // Keeps only what follows the prefix. For "+CREG?+CREG:0,0" the
                                // prefix "+CREG:" is found at 6, and 6 + 6 = 12 < 15, so the
                                // result is "0,0". A prefix with nothing after it fails the length
                                // check and leaves the text unchanged.
                                this.m_AnswerFromModem = this.m_AnswerFromModem.Substring(posAtAnswer + atCommandAnswerString.Length);
                                // Removes surrounding whitespace, such as a space after the colon
                                // or trailing line breaks.
                                this.m_AnswerFromModem = this.m_AnswerFromModem.Trim();
                                // Marks the trimmed answer as a success and clears the error flag,
                                // so callers read the value after the colon as the result.
                                returnValue = true;
                                this.m_AnswerError = false;
                            }
                        }
                    }//if (foundInRcvBuffer)
                }
            }

            // True when the base accepted the reply; the trimming step only changes the answer
            // text and the error flag, not this result.
            return returnValue;
        }
        #endregion
    }
}
