// Stand-in: the SPU-3 host program, only the host's part of the plug-in contract. It loads
// SPUDBModule.dll, finds the [ASPUComponent] classes, builds the component list (the module's
// SPUDBModule and the settings), and for the component named on the command line checks
// AccessEnabled with the given access flags, creates the form, calls LoadInfoAndReturnTxtError,
// shows the form and then calls GetResultData.
//
//   mono SPU_33.exe [--component FormCalibrate] [--flags 0x6A] [--module SPUDBModule.dll]
//                   [--settings FILE] [--KEY VALUE ...]
//
// Settings (from FILE as "KEY = VALUE" lines, then from --KEY VALUE): GFGAmod_Port,
// GFGAmod_Address, Prn_Name, Prn_SerialPort, Prn_SkipBeforeMM, Prn_FeedMM, Prn_UseAutocutPaper,
// BatLevelForExternalPowerSupplyOn, BatLevelForExternalPowerSupplyOff, SPUName, SPUDeviceSN,
// SPUInitDate (yyyy-MM-dd), ValveTimes ("2,2,2" seconds), Ranges ("begin-end:activeMask:openMask"
// per range, ';' between ranges, numbered 1.. in the reference meter), DbFile (the database of
// check protocols, passed to the SPUDBModule constructor; empty = the module's default).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SPU_33.CommonTypes;

namespace SPU_33
{
  public static class Program
  {
    private const string C_DefaultRanges = "0.04-0.6:7:1;0.6-6:7:3;6-40:7:7";

    [STAThread]
    public static int Main(string[] args)
    {
      Dictionary<string, string> opt;
      try
      {
        opt = ReadOptions(args);
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(ex.Message);
        return 2;
      }
      string componentName = Get(opt, "component", "FormCalibrate");
      int flags = ParseInt(Get(opt, "flags", "0x6A"));
      string modulePath = Get(opt, "module", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SPUDBModule.dll"));

      SPUNonMTSettings settings = new SPUNonMTSettings();
      settings.GFGAmod_Port = Get(opt, "GFGAmod_Port", settings.GFGAmod_Port);
      settings.GFGAmod_Address = (byte)ParseInt(Get(opt, "GFGAmod_Address", settings.GFGAmod_Address.ToString()));
      settings.Prn_Name = Get(opt, "Prn_Name", settings.Prn_Name);
      settings.Prn_SerialPort = Get(opt, "Prn_SerialPort", settings.Prn_SerialPort);
      settings.Prn_SkipBeforeMM = ParseInt(Get(opt, "Prn_SkipBeforeMM", settings.Prn_SkipBeforeMM.ToString()));
      settings.Prn_FeedMM = ParseInt(Get(opt, "Prn_FeedMM", settings.Prn_FeedMM.ToString()));
      settings.Prn_UseAutocutPaper = bool.Parse(Get(opt, "Prn_UseAutocutPaper", settings.Prn_UseAutocutPaper.ToString()));
      settings.BatLevelForExternalPowerSupplyOn = ParseInt(Get(opt, "BatLevelForExternalPowerSupplyOn", "0"));
      settings.BatLevelForExternalPowerSupplyOff = ParseInt(Get(opt, "BatLevelForExternalPowerSupplyOff", "0"));

      int[] valveTimes = Get(opt, "ValveTimes", "2,2,2").Split(',').Select(ParseInt).ToArray();
      SPUDeviceInfo info = new SPUDeviceInfo(Get(opt, "SPUName", "СПУ-3"), Get(opt, "SPUDeviceSN", "000001"),
        DateTime.ParseExact(Get(opt, "SPUInitDate", "2024-01-15"), "yyyy-MM-dd", CultureInfo.InvariantCulture),
        ParseRanges(Get(opt, "Ranges", C_DefaultRanges)),
        Tuple.Create(valveTimes[0], valveTimes[1], valveTimes[2]));

      Assembly module = Assembly.LoadFrom(modulePath);
      Type dbModuleType = module.GetType("SPUDBModule.SPUDBModule", true);
      string dbFile = Get(opt, "DbFile", "");
      object dbModule = dbFile.Length == 0 ? Activator.CreateInstance(dbModuleType) : Activator.CreateInstance(dbModuleType, dbFile);
      IList<object> spuComponents = new List<object> { dbModule, settings };

      Application.EnableVisualStyles();
      foreach (Type t in module.GetTypes().Where(t => t.GetCustomAttributes(typeof(ASPUComponentAttribute), false).Length != 0))
      {
        ISPUVisualComponent component = (ISPUVisualComponent)Activator.CreateInstance(t);
        if (component.ComponentName != componentName)
        {
          continue;
        }
        if (!component.AccessEnabled(flags))
        {
          Console.Error.WriteLine("{0}: no access with flags 0x{1:X}", componentName, flags);
          return 3;
        }
        Form form = component.CreateMainForm(info, spuComponents);
        string err = component.LoadInfoAndReturnTxtError(flags, form, true, null);
        if (err != null)
        {
          Console.Error.WriteLine("{0}: {1}", componentName, err);
          return 4;
        }
        Application.Run(form);
        object result;
        err = component.GetResultData(form, out result);
        Console.WriteLine("{0}: closed{1}", componentName, err == null ? "" : " (" + err + ")");
        return 0;
      }
      Console.Error.WriteLine("no component {0} in {1}", componentName, modulePath);
      return 2;
    }

    private static Dictionary<string, string> ReadOptions(string[] args)
    {
      Dictionary<string, string> opt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      for (int i = 0; i < args.Length; i++)
      {
        if (!args[i].StartsWith("--") || i + 1 >= args.Length)
        {
          throw new ArgumentException("usage: SPU_33.exe [--component NAME] [--flags N] [--module DLL] [--settings FILE] [--KEY VALUE ...]");
        }
        string key = args[i].Substring(2);
        string value = args[++i];
        if (key.Equals("settings", StringComparison.OrdinalIgnoreCase))
        {
          foreach (string line in File.ReadAllLines(value))
          {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#"))
            {
              opt[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
          }
        }
        else
        {
          opt[key] = value;
        }
      }
      return opt;
    }

    private static string Get(Dictionary<string, string> opt, string key, string def)
    {
      string v;
      return opt.TryGetValue(key, out v) ? v : def;
    }

    private static int ParseInt(string s)
    {
      s = s.Trim();
      return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
        ? int.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
        : int.Parse(s, CultureInfo.InvariantCulture);
    }

    private static IEnumerable<SingleDiapasonInfo> ParseRanges(string s)
    {
      string[] ranges = s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < ranges.Length; i++)
      {
        string[] p = ranges[i].Split(':');
        string[] bounds = p[0].Split('-');
        yield return new SingleDiapasonInfo
        {
          DiapBegin = double.Parse(bounds[0], CultureInfo.InvariantCulture),
          DiapEnd = double.Parse(bounds[1], CultureInfo.InvariantCulture),
          ValvesCnt = 3,
          MaskOfActiveValves = ParseInt(p[1]),
          MaskOfNeedOpenValves = ParseInt(p[2]),
          DiapNumberInFlowSensor = i + 1,
        };
      }
    }
  }
}
