// How an AT command's answer is collected and parsed (ATCommand, ATCmd_3GPP_TS_27007), without a port.
using System.Text;
using AsyncATModem;
using Xunit;

namespace Tests.Modem
{
  /// <summary>
  /// Checks how an ATCommand frames its command and parses the answer, with no serial port
  /// involved. Load copies an ASCII answer into a 256-byte receive buffer and passes it to
  /// TryLoadAnswer with an empty send buffer, and each call carries the whole answer text so far. A
  /// command is written with a trailing CR, and its answer counts as complete only when a final
  /// result line ends in CR LF. The "+CREG: " prefix is stripped from the answer, and a +CME ERROR
  /// line is a complete, flagged answer that ParseAnswer_CPIN maps to NoSIM.
  /// </summary>
  public class ATCommandTests
  {
    private static bool Load(ATCommand cmd, string answer)
    {
      byte[] rcv = new byte[256];
      // GetBytes throws if the text needs more than 256 bytes, so test answers must stay short.
      int n = Encoding.ASCII.GetBytes(answer, 0, answer.Length, rcv, 0);
      return cmd.TryLoadAnswer(new byte[0], 0, rcv, n);
    }

    [Fact]
    public void Command_IsSentWithCR()
    {
      byte[] buf = new byte[64];
      ATCmd_3GPP_TS_27007 cmd = new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CLIP, ATCommandActions.WriteValue, "1");
      int n = cmd.WriteCommandToSndBuf(buf);
      Assert.Equal("AT+CLIP=1\r", Encoding.ASCII.GetString(buf, 0, n));
      Assert.Equal("AT+CLIP=1", cmd.ModemCommand);
    }

    [Fact]
    public void Answer_IsIncomplete_UntilFinalResultLine()
    {
      ATCmd_3GPP_TS_27007 cmd = new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CGMI, ATCommandActions.ReadValue);
      Assert.False(Load(cmd, "\r\nTelit\r\n"));
      Assert.False(Load(cmd, "\r\nTelit\r\n\r\nOK"));
      Assert.True(Load(cmd, "\r\nTelit\r\n\r\nOK\r\n"));
      Assert.Equal("Telit", cmd.AnswerFromModem);
      Assert.False(cmd.AnswerError);
      cmd.Reset();
      Assert.Null(cmd.AnswerFromModem);
    }

    [Fact]
    public void Answer_WithPrefix_IsStripped_AndErrorsAreFlagged()
    {
      ATCmd_3GPP_TS_27007 creg = new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CREG, ATCommandActions.ReadValue);
      Assert.Equal("AT+CREG?", creg.ModemCommand);
      Assert.True(Load(creg, "\r\n+CREG: 0,5\r\n\r\nOK\r\n"));
      Assert.Equal("0,5", creg.AnswerFromModem);

      ATCmd_3GPP_TS_27007 cpin = new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CPIN, ATCommandActions.ReadValue);
      Assert.True(Load(cpin, "\r\n+CME ERROR: SIM not inserted\r\n"));
      Assert.True(cpin.AnswerError);
      Assert.Equal("+CME ERROR: SIM not inserted", cpin.AnswerFromModem);
      SimCardStatusEnum sim;
      Assert.True(new ATModem_Generic(null).ParseAnswer_CPIN(cpin, null, out sim));
      Assert.Equal(SimCardStatusEnum.NoSIM, sim);
    }
  }
}
