// The jobs of the AT modem worker (002_GALDELIX/src/AsyncATModem) against the stand-in GSM modem on
// a pseudo-terminal. Run with LD_PRELOAD=<repo>/stubs/serial/libptyshim.so in the environment.
using System;
using System.Linq;
using System.Text;
using AsyncATModem;
using Xunit;

namespace Tests.Modem
{
  /// <summary>
  /// Runs an ATModemWorker through ModemWorkerRun against a GsmModem on a pseudo-terminal and
  /// checks what the worker reports: initialisation, which modem class it picks, SIM states,
  /// registration, a data call and raw AT commands. Each test sets the GsmModem's fields in the
  /// setUp delegate and then waits for a ModemStateReportEventArg that matches a condition, because
  /// the worker reports from its own thread. Only after such a report is ModemRef used to build
  /// tasks, which Run queues and waits on until they complete. The GsmModem's Commands log shows
  /// which AT commands the worker did or did not send.
  /// </summary>
  public class ModemWorkerTests
  {
    [Fact]
    public void Worker_InitialisesModem_ReportsIdentitySimSignalAndCells()
    {
      using (ModemWorkerRun run = new ModemWorkerRun(m => m.Rssi = 23))
      {
        ModemStateReportEventArg st = run.WaitState(e => e.NetStatus == NetStatusEnum.RegInHomeNet);

        Assert.False(run.Modem.Echo); // ATE0 sent by the init task after the echoed AT
        Assert.Equal(SimCardStatusEnum.READY, st.SimCardStatus);
        // The report derives SINAD from the RSSI set above: -115 + 2 * 23 = -69.
        Assert.Equal(-115 + 2 * 23, st.SINAD);
        Assert.Equal("< 0,2% ", st.BER);
        ATModem_Generic modem = st.ATModemRef;
        // The worker chooses the maker-specific class from the identity the modem reports; the
        // next test shows that another maker gets the generic class.
        Assert.IsType<ATModem_Telit_GL868>(modem);
        Assert.Equal("GL868-DUAL", modem.Model);
        Assert.Equal(run.Modem.Revision, modem.Revision);
        Assert.Equal(run.Modem.Imei, modem.ProductSerialNumber);
        Assert.Equal(run.Modem.Imsi, modem.AbonentIMSI);
        Assert.Same(modem, run.Worker.ModemRef);

        // #MONI=0..6: the serving cell, two neighbours, then ERROR answers (no cell).
        Assert.Equal(7, st.AdvancedCellsInfo.Length);
        Assert.Equal("NET1", st.AdvancedCellsInfo[0].Operator);
        Assert.Equal("18C9D", st.AdvancedCellsInfo[0].Cell_Id);
        Assert.Equal("EGSM900", st.AdvancedCellsInfo[0].Band);
        Assert.Equal("-76", st.AdvancedCellsInfo[0].RxLevel);
        Assert.Equal("1", st.AdvancedCellsInfo[0].TimingAdvance);
        Assert.Null(st.AdvancedCellsInfo[1].Operator);
        Assert.Equal("GSM900", st.AdvancedCellsInfo[1].Band);
        Assert.Equal("GSM1800", st.AdvancedCellsInfo[2].Band);
        // Entries for cells that answered ERROR stay null rather than empty objects, so readers of
        // AdvancedCellsInfo must null-check each element.
        Assert.Null(st.AdvancedCellsInfo[3]);
      }
    }

    [Fact]
    public void Worker_ModemOfOtherMaker_IsGeneric_WithoutCellReport()
    {
      // Under 3GPP TS 27.007, CREG status 5 means registered while roaming, which the worker
      // reports as NetStatusEnum.Roaming.
      using (ModemWorkerRun run = new ModemWorkerRun(m => { m.Manufacturer = "ACME"; m.RegStatus = 5; }))
      {
        ModemStateReportEventArg st = run.WaitState(e => e.NetStatus == NetStatusEnum.Roaming);

        Assert.IsType<ATModem_Generic>(st.ATModemRef);
        Assert.Equal("ACME", st.ATModemRef.Manufacturer);
        Assert.Null(st.AdvancedCellsInfo);
        // With the generic class no cell report is built, and the Commands log confirms that no
        // #MONI query was sent.
        Assert.DoesNotContain(run.Modem.Commands, c => c.StartsWith("AT#MONI"));
      }
    }

    [Fact]
    public void Worker_NoSimCard_ReportsNoSim_AndDoesNotPollNetwork()
    {
      using (ModemWorkerRun run = new ModemWorkerRun(m => m.SimState = null))
      {
        // The test waits for any defined SIM status rather than NoSIM itself, so a wrong status
        // fails the assert below instead of ending in a timeout.
        ModemStateReportEventArg st = run.WaitState(e => e.SimCardStatus != SimCardStatusEnum.Undefined);

        Assert.Equal(SimCardStatusEnum.NoSIM, st.SimCardStatus);
        Assert.Null(st.ATModemRef.AbonentIMSI);
        Assert.DoesNotContain(run.Modem.Commands, c => c == "AT+CREG?" || c == "AT+CSQ");
      }
    }

    [Fact]
    public void Worker_SimReadyAfterPin_ReadsImsi()
    {
      using (ModemWorkerRun run = new ModemWorkerRun(m => m.SimState = "SIM PIN"))
      {
        run.WaitState(e => e.SimCardStatus == SimCardStatusEnum.SIM_PIN);
        // The SIM turns READY only after the SIM_PIN report, so the worker has to notice the
        // change on a later poll; the 30 s timeout leaves room for that.
        run.Modem.SimState = "READY";
        ModemStateReportEventArg st = run.WaitState(e => e.NetStatus == NetStatusEnum.RegInHomeNet, 30000);

        Assert.Equal(run.Modem.Imsi, st.ATModemRef.AbonentIMSI);
      }
    }

    [Fact]
    public void DataCall_Connects_PassesDataBothWays_AndHangsUp()
    {
      // Remote acts as the far end of the call: it gets the bytes the modem passes on and returns
      // "ECHO:" followed by them, so the reply proves data went both ways.
      using (ModemWorkerRun run = new ModemWorkerRun(m => m.Remote = d => Encoding.ASCII.GetBytes("ECHO:" + Encoding.ASCII.GetString(d))))
      {
        run.WaitState(e => e.NetStatus == NetStatusEnum.RegInHomeNet);

        TaskForCallRemoteModem call = run.Run(run.Worker.ModemRef.GetTask_CallRemoteModem(null, "5551234"));
        Assert.True(call.CallOK, call.TaskErrorTxt);
        Assert.Equal("5551234", run.Modem.DialledNumber);

        TaskForSendAndRcvData data = run.Run(new TaskForSendAndRcvData(null, Encoding.ASCII.GetBytes("HELLO"), 0, 5, 1000));
        Assert.Equal("ECHO:HELLO", Encoding.ASCII.GetString(data.ReceivedData));

        // Closing must take the GsmModem out of the call and out of data mode.
        TaskForCloseDataSession close = run.Run(run.Worker.ModemRef.GetTask_CloseDataSession(null));
        Assert.True(close.SessionClosed);
        Assert.Null(close.TaskErrorTxt);
        Assert.False(run.Modem.InCall);
        Assert.False(run.Modem.DataMode);
      }
    }

    [Fact]
    public void DataCall_NotRegistered_FailsWithModemText()
    {
      // Under 27.007, CREG status 2 means not registered but searching, reported as
      // NoReg_InSearch.
      using (ModemWorkerRun run = new ModemWorkerRun(m => m.RegStatus = 2))
      {
        run.WaitState(e => e.NetStatus == NetStatusEnum.NoReg_InSearch);

        TaskForCallRemoteModem call = run.Run(run.Worker.ModemRef.GetTask_CallRemoteModem(null, "5551234"));
        Assert.False(call.CallOK);
        // The call's error text is the modem's own final result, passed through unchanged.
        Assert.Equal("NO CARRIER", call.TaskErrorTxt);
        Assert.False(run.Modem.InCall);
      }
    }

    [Fact]
    public void RawATCommand_AnswerComesBack()
    {
      using (ModemWorkerRun run = new ModemWorkerRun())
      {
        run.WaitState(e => e.NetStatus == NetStatusEnum.RegInHomeNet);

        TaskForATCommands task = run.Run(new TaskForATCommands(null, new ATCommand[]
        {
          new ATCommandRaw("AT+CSQ\r\n", 1000, 0, 0),
          new ATCommandRaw("AT+NOSUCH\r\n", 1000, 0, 0),
        }));
        // Raw commands keep the answer prefix: "+CSQ: 20,0" is not stripped, unlike the typed CREG
        // command.
        Assert.Equal("+CSQ: 20,0", task.MyCommands[0].AnswerFromModem);
        Assert.False(task.MyCommands[0].AnswerError);
        Assert.Equal("ERROR", task.MyCommands[1].AnswerFromModem);
        // An unknown command answers ERROR, which becomes the answer text and also sets
        // AnswerError.
        Assert.True(task.MyCommands[1].AnswerError);
      }
    }
  }
}
