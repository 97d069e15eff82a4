// Stand-in: command line of the metering-device stand-in.
//   DeviceStandIn.exe --profile TFG2 --tcp 5020 [--silent]
//   DeviceStandIn.exe --profile TFG2 --serial [--silent]   (a pseudo-terminal: run the program with the preload library of stubs/serial)
//   --unit N puts the device on another unit id than its profile's; --fw VERSION starts it as another
//   firmware version of its device class (GFG_VRG, LVG: see --help).
// Prints one line when listening, then runs until killed or until its standard input closes
// (not when standard input is /dev/null).
using System;
using System.Threading;

namespace DeviceStandIn
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      string profile = null;
      int port = -1;
      bool silent = false;
      bool serial = false;
      int unit = -1;
      string fw = null;
      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == "--profile" && i + 1 < args.Length)
        {
          profile = args[++i];
        }
        else if (args[i] == "--tcp" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
        {
          i++;
        }
        else if (args[i] == "--serial")
        {
          serial = true;
        }
        else if (args[i] == "--unit" && i + 1 < args.Length && int.TryParse(args[i + 1], out unit))
        {
          i++;
        }
        else if (args[i] == "--fw" && i + 1 < args.Length)
        {
          fw = args[++i];
        }
        else if (args[i] == "--silent")
        {
          silent = true;
        }
        else
        {
          profile = null;
          break;
        }
      }
      if (profile == null || (port < 0) == !serial || Profiles.Find(profile, fw) == null)
      {
        Console.Error.WriteLine("usage: DeviceStandIn.exe --profile NAME (--tcp PORT | --serial) [--unit N] [--fw VERSION] [--silent]");
        Console.Error.WriteLine("  a Modbus RTU stand-in device on 127.0.0.1:PORT (0 = a free port). Profiles:");
        foreach (Profile p in Profiles.All)
        {
          Console.Error.WriteLine("  {0,-10} unit {1,-3} {2}", p.Name, p.UnitId, p.Description);
        }
        return 2;
      }
      Profile prof = unit < 0 ? Profiles.Find(profile, fw) : Profiles.Find(profile, fw).WithUnitId((byte)unit);
      StandInDevice dev = new StandInDevice(prof) { Silent = silent };
      string where = serial ? dev.StartSerial() : "127.0.0.1:" + dev.StartTcp(port);
      Console.WriteLine("DeviceStandIn: profile {0}, unit {1}, listening on {2}", profile, prof.UnitId, where);
      Console.Out.Flush();
      SerialStandIn.StandInConsole.RunUntilInputEnds();
      dev.Stop();
      return 0;
    }
  }
}
