// Stand-in support: how a stand-in started from a shell runs until it is no longer wanted.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SerialStandIn
{
  public static class StandInConsole
  {
    /// <summary>
    /// Returns when the standard input ends; when it is /dev/null (a background job) it never
    /// returns, and the stand-in runs until it is killed.
    /// </summary>
    public static void RunUntilInputEnds()
    {
      if (StdinTarget() != "/dev/null")
      {
        Console.In.ReadToEnd();
        return;
      }
      Thread.Sleep(Timeout.Infinite);
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int readlink(string path, byte[] buf, int size);

    private static string StdinTarget()
    {
      try
      {
        byte[] b = new byte[256];
        int n = readlink("/proc/self/fd/0", b, b.Length);
        return n > 0 ? Encoding.UTF8.GetString(b, 0, n) : null;
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
