// Runs an ATModemWorker against the stand-in GSM modem (stubs/ModemStandIn) and collects what the
// worker reports. Needs libptyshim.so preloaded into the test host (stubs/serial/ptyshim.c).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AsyncATModem;
using ModemStandIn;

namespace Tests.Modem
{
  internal sealed class ModemWorkerRun : IDisposable
  {
    public readonly GsmModem Modem;
    public readonly ATModemWorker Worker = new ATModemWorker();
    private readonly List<ModemStateReportEventArg> m_States = new List<ModemStateReportEventArg>();
    private readonly HashSet<BaseTaskForModem> m_Done = new HashSet<BaseTaskForModem>();

    /// <summary>setUp changes the stand-in's state before the worker opens the port.</summary>
    public ModemWorkerRun(Action<GsmModem> setUp = null)
    {
      if (!System.IO.File.ReadAllText("/proc/self/maps").Contains("libptyshim.so"))
      {
        throw new InvalidOperationException("the test host runs without LD_PRELOAD=<repo>/stubs/serial/libptyshim.so");
      }
      Modem = new GsmModem();
      setUp?.Invoke(Modem);
      Worker.ModemStateReport_Thr += (s, e) => { lock (m_States) { m_States.Add(e); Monitor.PulseAll(m_States); } };
      Worker.StartWorker(new ModemConnectionInfo { SerialPortName = Modem.PortName });
    }

    /// <summary>The task callback: records the task as done when the worker completes it.</summary>
    public void TaskReport(object sender, TaskStateReportEventArg e)
    {
      if (e.TaskState == ModemTaskState.Completed)
      {
        lock (m_States)
        {
          m_Done.Add(e.TaskRef_ThrUnsafe);
          Monitor.PulseAll(m_States);
        }
      }
    }

    public ModemStateReportEventArg WaitState(Predicate<ModemStateReportEventArg> match, int timeout_MS = 10000)
    {
      ModemStateReportEventArg found = null;
      Wait(() => (found = m_States.Find(match)) != null, timeout_MS, "no matching modem state report");
      return found;
    }

    /// <summary>Queues the task on the worker and waits until it is completed.</summary>
    public T Run<T>(T task, int timeout_MS = 10000) where T : BaseTaskForModem
    {
      task.TaskStatusReportCallback = TaskReport;
      Worker.AddTask(task);
      Wait(() => m_Done.Contains(task), timeout_MS, task.GetType().Name + " not completed");
      return task;
    }

    private void Wait(Func<bool> done, int timeout_MS, string what)
    {
      Stopwatch sw = Stopwatch.StartNew();
      lock (m_States)
      {
        while (!done())
        {
          int left = timeout_MS - (int)sw.ElapsedMilliseconds;
          if (left <= 0)
          {
            throw new TimeoutException(what + " within " + timeout_MS + " ms");
          }
          Monitor.Wait(m_States, left);
        }
      }
    }

    public void Dispose()
    {
      Worker.Dispose();
      Modem.Dispose();
    }
  }
}
