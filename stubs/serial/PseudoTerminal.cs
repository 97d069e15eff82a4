// Stand-in: a serial port for tests. Opens a pseudo-terminal pair, puts it in raw mode and links
// its slave side (/dev/pts/N) as /dev/ttyUSB<n> (n >= 50), a name that Mono's SerialPort lists
// and opens (with libptyshim.so preloaded). The stand-in device reads and writes the master side
// through Master. Dispose removes the link and closes the pair.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SerialStandIn
{
  public sealed class PseudoTerminal : IDisposable
  {
    private const int O_RDWR = 2, O_NOCTTY = 0x100, EEXIST = 17, EINTR = 4, EAGAIN = 11, TCSANOW = 0;
    private const short POLLIN = 1;

    private int m_Master = -1, m_Slave = -1;
    private volatile bool m_Disposed;

    /// <summary>The name to give SerialPort: /dev/ttyUSB&lt;n&gt;.</summary>
    public string PortName { get; private set; }

    /// <summary>The slave device, /dev/pts/N.</summary>
    public string SlavePath { get; private set; }

    /// <summary>The master side: what the program writes to the port is read here, and the reverse.</summary>
    public Stream Master { get; private set; }

    public PseudoTerminal()
    {
      m_Master = posix_openpt(O_RDWR | O_NOCTTY);
      if (m_Master < 0 || grantpt(m_Master) != 0 || unlockpt(m_Master) != 0)
      {
        throw Error("posix_openpt");
      }
      byte[] name = new byte[128];
      if (ptsname_r(m_Master, name, name.Length) != 0)
      {
        throw Error("ptsname_r");
      }
      SlavePath = System.Text.Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
      // Lines left by an earlier pair of the same number (a stand-in that was killed) do not apply.
      if (File.Exists(ShimFile))
      {
        File.Delete(ShimFile);
      }
      // The stand-in keeps the slave open itself, so the master never reads EIO while the program
      // has the port closed, and the raw mode set here stays.
      m_Slave = open(SlavePath, O_RDWR | O_NOCTTY);
      if (m_Slave < 0)
      {
        throw Error("open " + SlavePath);
      }
      byte[] termios = new byte[256];
      if (tcgetattr(m_Slave, termios) != 0)
      {
        throw Error("tcgetattr");
      }
      cfmakeraw(termios);
      if (tcsetattr(m_Slave, TCSANOW, termios) != 0)
      {
        throw Error("tcsetattr");
      }
      for (int n = 50; PortName == null; n++)
      {
        string link = "/dev/ttyUSB" + n;
        if (symlink(SlavePath, link) == 0)
        {
          PortName = link;
        }
        else if (Marshal.GetLastWin32Error() != EEXIST || n > 999)
        {
          throw Error("symlink " + link);
        }
      }
      Master = new MasterStream(this);
    }

    /// <summary>
    /// Sets the modem lines the program sees (through libptyshim.so); DTR and RTS are the program's.
    /// </summary>
    public void SetModemLines(bool cts, bool dsr, bool cd, bool ri = false)
    {
      Directory.CreateDirectory(ShimDir);
      File.WriteAllText(ShimFile, (cts ? "CTS " : "") + (dsr ? "DSR " : "") + (cd ? "CD " : "") + (ri ? "RI" : ""));
    }

    private static string ShimDir
    {
      get
      {
        string dir = Environment.GetEnvironmentVariable("PTYSHIM_DIR");
        return string.IsNullOrEmpty(dir) ? "/tmp/ptyshim" : dir;
      }
    }

    private string ShimFile
    {
      get { return Path.Combine(ShimDir, "pts" + SlavePath.Substring("/dev/pts/".Length)); }
    }

    public void Dispose()
    {
      if (m_Disposed)
      {
        return;
      }
      m_Disposed = true;
      if (PortName != null)
      {
        unlink(PortName);
      }
      if (SlavePath != null && File.Exists(ShimFile))
      {
        File.Delete(ShimFile);
      }
      // A read or write in progress ends first (a read polls in 100 ms steps): the fd numbers are
      // not closed under it, since another pair may get them at once.
      m_FdLock.EnterWriteLock();
      try
      {
        if (m_Slave >= 0)
        {
          close(m_Slave);
        }
        if (m_Master >= 0)
        {
          close(m_Master);
        }
      }
      finally
      {
        m_FdLock.ExitWriteLock();
      }
    }

    private readonly ReaderWriterLockSlim m_FdLock = new ReaderWriterLockSlim();

    private static IOException Error(string what)
    {
      return new IOException(what + " failed, errno " + Marshal.GetLastWin32Error());
    }

    /// <summary>The master fd as a stream. Read blocks until data, ReadTimeout or Dispose (then 0).</summary>
    private sealed class MasterStream : Stream
    {
      private readonly PseudoTerminal m_Pty;
      private int m_ReadTimeout = Timeout.Infinite;

      public MasterStream(PseudoTerminal pty)
      {
        m_Pty = pty;
      }

      public override bool CanRead { get { return true; } }
      public override bool CanWrite { get { return true; } }
      public override bool CanSeek { get { return false; } }
      public override bool CanTimeout { get { return true; } }
      public override int ReadTimeout { get { return m_ReadTimeout; } set { m_ReadTimeout = value; } }

      public override int Read(byte[] buffer, int offset, int count)
      {
        int waited = 0;
        while (true)
        {
          m_Pty.m_FdLock.EnterReadLock();
          try
          {
            if (m_Pty.m_Disposed)
            {
              return 0;
            }
            PollFd p = new PollFd { fd = m_Pty.m_Master, events = POLLIN };
            if (poll(ref p, 1, 100) > 0)
            {
              byte[] tmp = new byte[count];
              int n = read(m_Pty.m_Master, tmp, (IntPtr)count).ToInt32();
              if (n > 0)
              {
                Buffer.BlockCopy(tmp, 0, buffer, offset, n);
                return n;
              }
              int err = Marshal.GetLastWin32Error();
              if (n < 0 && err != EINTR && err != EAGAIN)
              {
                throw Error("read");
              }
            }
            else if (m_ReadTimeout != Timeout.Infinite && (waited += 100) >= m_ReadTimeout)
            {
              throw new TimeoutException();
            }
          }
          finally
          {
            m_Pty.m_FdLock.ExitReadLock();
          }
        }
      }

      public override void Write(byte[] buffer, int offset, int count)
      {
        byte[] tmp = new byte[count];
        Buffer.BlockCopy(buffer, offset, tmp, 0, count);
        m_Pty.m_FdLock.EnterReadLock();
        try
        {
          if (m_Pty.m_Disposed)
          {
            throw new ObjectDisposedException("PseudoTerminal");
          }
          WriteAll(tmp, count);
        }
        finally
        {
          m_Pty.m_FdLock.ExitReadLock();
        }
      }

      private void WriteAll(byte[] tmp, int count)
      {
        int done = 0;
        while (done < count)
        {
          byte[] rest = (done == 0) ? tmp : new byte[count - done];
          if (done > 0)
          {
            Buffer.BlockCopy(tmp, done, rest, 0, rest.Length);
          }
          int n = write(m_Pty.m_Master, rest, (IntPtr)rest.Length).ToInt32();
          if (n < 0 && Marshal.GetLastWin32Error() != EINTR)
          {
            throw Error("write");
          }
          done += Math.Max(n, 0);
        }
      }

      public override void Flush() { }
      public override long Length { get { throw new NotSupportedException(); } }
      public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
      public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
      public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
      public int fd;
      public short events;
      public short revents;
    }

    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, int len);
    [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
    [DllImport("libc", SetLastError = true)] private static extern void cfmakeraw(byte[] termios);
    [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string link);
    [DllImport("libc", SetLastError = true)] private static extern int unlink(string path);
    [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, int n, int timeout);
    [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
    [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
  }
}
