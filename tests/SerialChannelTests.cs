using System.IO.Ports;
using System.Linq;
using GALDELIX.DataIO;
using GALDELIX.DataIO.SlaveDevices;
using GALDELIX.IOChannels;
using Xunit;

namespace Tests
{
  public class SerialChannelTests
  {
    [Fact]
    public void ReadsAndWritesOverSerialPortOnPseudoTerminal()
    {
      // Reading /proc/self/maps makes the test fail at once unless libptyshim.so is loaded into
      // this process.
      Assert.Contains("libptyshim.so", System.IO.File.ReadAllText("/proc/self/maps"));
      var standIn = new DeviceStandIn.StandInDevice("TFG2");
      string port = standIn.StartSerial();
      // The connection string as the serial settings are saved: RS232;<port>;9600;N;2
      string connStr = DirectSerialPort_IOChannel.SerialPortOptions.SerializeSettings(port,
        new DirectSerialPort_IOChannel.SerialPortOptions { IsRS232 = true, BaudRate = 9600, Parity = Parity.None, StopBits = StopBits.Two });
      using (var s = new DeviceSession(standIn, new Device_TFG2_VRG(), connStr))
      {
        GroupOfVariables cur = s.Group("Мгновенные значения");
        Assert.Equal(TransactionResult.Done, s.Run(d => new HPTask_ReadListOfVariables(s.Device, null, null, cur, null, d, null)).TrResult);
        Assert.Equal(s.StandIn.GetFloat(0x4_5000), ((SlaveVar_Float)cur.VariablesList[0]).GetAsFloat32);

        ASlaveVariable qMin = s.Group("Диапазоны расхода").VariablesList.First(v => v.Name == "Минимальный расход");
        Assert.Equal(TransactionResult.Done, s.Run(d => new HPTask_WriteSingleVariable(s.Device, qMin, 2.5f, null, null, d)).TrResult);
        Assert.Equal(2.5f, s.StandIn.GetFloat(qMin.LinearBeginAddress));
      }
    }
  }
}
