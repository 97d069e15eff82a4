// Stand-in: command line of the printer stand-in.
//   PrinterStandIn.exe --model NAME [--out paper.png] [--silent]
// NAME: FTP639MCL, CP405MRS, CP405MRS_LS or "Custom PLUS4" (the plug-in's Prn_Name). Prints the
// port name (/dev/ttyUSB5x; run the program with the preload library of stubs/serial), then logs
// each command; the paper is rewritten to --out after each print. Runs until its standard input
// ends (or until killed when standard input is /dev/null).
using System;
using System.Threading;

namespace PrinterStandIn
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      string model = null, output = null;
      bool silent = false;
      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == "--model" && i + 1 < args.Length)
        {
          model = args[++i];
        }
        else if (args[i] == "--out" && i + 1 < args.Length)
        {
          output = args[++i];
        }
        else if (args[i] == "--silent")
        {
          silent = true;
        }
        else
        {
          model = null;
          break;
        }
      }
      if (Array.IndexOf(StandInPrinter.Models, model) < 0)
      {
        Console.Error.WriteLine("usage: PrinterStandIn.exe --model NAME [--out paper.png] [--silent]");
        Console.Error.WriteLine("  a stand-in serial printer on a pseudo-terminal. NAME: " + string.Join(", ", StandInPrinter.Models));
        return 2;
      }
      using (StandInPrinter printer = new StandInPrinter(model, silent) { ImagePath = output })
      {
        printer.Logged += s => Console.WriteLine(s);
        Console.WriteLine("PrinterStandIn: {0}{1}, port {2}", model, silent ? " (silent)" : "", printer.PortName);
        Console.Out.Flush();
        SerialStandIn.StandInConsole.RunUntilInputEnds();
      }
      return 0;
    }
  }
}
