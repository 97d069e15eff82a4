using System;
using System.Text;

namespace AsyncATModem
{
    /// <summary>
    /// Одна AT-команда: байты команды, ожидание ответа и разбор ответа модема до финальной строки
    /// (OK, ERROR, NO CARRIER, +CME ERROR, +CMS ERROR).
    /// </summary>
    internal abstract class ATCommand
    {
        /// <summary>Final result lines; any of them but OK marks the answer as an error.</summary>
        private static readonly string[] S_FinalResults = { "OK", "ERROR", "NO CARRIER", "+CME ERROR", "+CMS ERROR" };

        protected readonly ATCommandActions m_Action;

        /// <summary>Command bytes without the line end (ATCommandRaw keeps its own line end here).</summary>
        protected byte[] m_MainCmd;

        protected string m_AnswerFromModem;
        protected bool m_AnswerError;

        /// <summary>Wait for the first answer byte.</summary>
        public int AnswerTimeout_MS = 1000;
        public int PauseBeforeSendCmd_MS;
        public int PauseAfterRcvAnswer_MS;

        protected ATCommand(ATCommandActions action)
        {
            m_Action = action;
        }

        public string AnswerFromModem { get { return m_AnswerFromModem; } }
        public bool AnswerError { get { return m_AnswerError; } }
        public string ModemCommand { get { return Encoding.ASCII.GetString(m_MainCmd); } }

        internal virtual void Reset()
        {
            m_AnswerFromModem = null;
            m_AnswerError = false;
        }

        /// <summary>Copies the command and CR into buf; returns the byte count.</summary>
        internal virtual int WriteCommandToSndBuf(byte[] buf)
        {
            Buffer.BlockCopy(m_MainCmd, 0, buf, 0, m_MainCmd.Length);
            buf[m_MainCmd.Length] = (byte)'\r';
            return m_MainCmd.Length + 1;
        }

        /// <summary>
        /// Parses the whole answer received so far (called again as bytes arrive). Returns true once
        /// it ends with CR LF and its last line is a final result; the text before that line
        /// (or the final line itself, if there is none) becomes AnswerFromModem.
        /// </summary>
        internal virtual bool TryLoadAnswer(byte[] snd, int sndLen, byte[] rcv, int rcvLen)
        {
            string text = Encoding.ASCII.GetString(rcv, 0, rcvLen);
            if (!text.EndsWith("\r\n"))
            {
                return false;
            }
            string body = text.TrimEnd('\r', '\n');
            int lineStart = Math.Max(body.LastIndexOf('\r'), body.LastIndexOf('\n')) + 1;
            string lastLine = body.Substring(lineStart).Trim();
            foreach (string final in S_FinalResults)
            {
                if (lastLine == final || (final[0] == '+' && lastLine.StartsWith(final)))
                {
                    string before = body.Substring(0, lineStart).Trim();
                    m_AnswerFromModem = (before.Length > 0) ? before : lastLine;
                    m_AnswerError = (final != "OK");
                    return true;
                }
            }
            return false;
        }
    }
}
