/*
 * Wraps a complete, caller-supplied command string as a write-action ATCommand. The constructor
 * encodes it to ASCII bytes once and stores the answer timeout and the pauses before sending and
 * after the answer. WriteCommandToSndBuf copies those bytes unchanged.
 */
using System;
using System.Text;

namespace AsyncATModem
{
    /// <summary>Класс для передачи произвольной команды.</summary>
    internal class ATCommandRaw : ATCommand
    {
        public ATCommandRaw(string fullCmdStr, int _AnswerTimeout_MS, int delayBeforeSend_MS, int delayAfterRcv_MS) :
            base(ATCommandActions.WriteValue)
        {
            m_MainCmd = Encoding.ASCII.GetBytes(fullCmdStr);
            AnswerTimeout_MS = _AnswerTimeout_MS;
            PauseBeforeSendCmd_MS = delayBeforeSend_MS;
            PauseAfterRcvAnswer_MS = delayAfterRcv_MS;
        }

        /// <summary>Метод копирует байты в выходной буфер.</summary>
        /// <param name="loc_SndBuf">Выходной буфер.</param>
        /// <returns>Кол-во записанных байт в loc_SndBuf.</returns>
        internal override int WriteCommandToSndBuf(byte[] loc_SndBuf)
        {
            int locRes = 0;
            // Nothing is appended, so the line terminator must already be in the string; a send
            // buffer shorter than the command makes BlockCopy throw.
            System.Buffer.BlockCopy(m_MainCmd, 0, loc_SndBuf, 0, m_MainCmd.Length);
            locRes = m_MainCmd.Length;
            return locRes;
        }
    }
}
