/*
 * Runs a polling master over one serial channel. A worker thread cycles through the registered
 * slave devices, sends each one its request, reads the reply in two parts and hands the bytes back
 * to the device. Queued high-priority group tasks are run between slave transactions and during
 * idle waits. Callers reach the worker only through lock-guarded shared lists that it drains, and
 * a Monitor.Pulse on the high-priority list cuts its waits short. Channel state, raw traffic and
 * transaction results are queued as event objects and raised by two separate reporter threads, so
 * subscribers never run on the worker. StartSheduler creates the threads; BeginStopSheduler,
 * followed by repeated CheckStopped calls until it returns true, ends them.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace GALDELIX.DataIO
{
  /// <summary>
  /// Public methods hand work to the worker by appending to shared lists under lock. The slave
  /// list, the send and receive buffers and the channel itself are used only by the worker thread.
  /// </summary>
  internal class UniversalMasterDevice
  {
    //##################################################################################
    const int C_MAX_EVENTS_IN_BUFS = 100;
    /// <summary>
    /// Windows scheduler granularity in ms. MakeSleep_Fine10ms pads remainders with it, and
    /// GetAndProcessHighPriorityTransaction does not block for waits shorter than it.
    /// </summary>
    const int C_WindowsShedulerTick_MS = 10;
    /// <summary>
    /// Marker placed in Item1 of a Tuple&lt;string,int&gt; command. Item2 carries the slave ID to
    /// remove, or -1 to remove every slave.
    /// </summary>
    const string C_REMOVE_SLAVE_FROM_TASK_LIST = "REMOVE_SLAVE_FROM_TASK_LIST";
    /// <summary>
    /// Upper bound of one polling cycle. After the slaves are visited, the worker keeps serving
    /// high-priority tasks and commands until this many ms have passed since the cycle began,
    /// unless a slave asked to be revisited sooner.
    /// </summary>
    const int C_MAX_RESCAN_SLAVEDEVICES_LIST_MS = 3000;
    //##################################################################################
    public volatile int M_SlaveDeviceQuantity = 0;
    /// <summary>
    /// Set by the worker to the channel's connection state during polling and cleared after every
    /// connection pass. Being volatile, it can be read from other threads.
    /// </summary>
    public volatile bool M_ChannelReady = false;
    public volatile bool M_MasterReady = false;  //работает MainWorkerThread
    /// <summary>
    /// Traffic counters, written only from the worker thread. A preamble byte counts as one packet
    /// and one byte. A reply counts as one received packet even when only part of it arrives.
    /// </summary>
    public volatile uint M_SendedPacketsCnt = 0;
    public volatile uint M_ReceivedPacketsCnt = 0;
    public volatile uint M_SendedBytesCnt = 0;
    public volatile uint M_ReceivedBytesCnt = 0;
    /// <summary>
    /// Counts every TryRestoreIOChannel attempt; the next field counts those after which the
    /// channel reported connected.
    /// </summary>
    public volatile uint M_TryReconnectsCnt = 0;
    public volatile uint M_GoodReconnectsCnt = 0;
    /// <summary>
    /// Foreground threads: the process cannot exit while they run, so they must be ended through
    /// BeginStopSheduler and CheckStopped.
    /// </summary>
    System.Threading.Thread m_IOShedulerThread = null;
    System.Threading.Thread m_IOStateReporterThread = null;
    System.Threading.Thread m_SlaveTrDoneReporterThread = null;
    /// <summary>
    /// Loop flag for the worker. MakeSleep_Fine10ms checks it between sleep chunks, so a stop
    /// request ends a long wait after at most one 200 ms chunk.
    /// </summary>
    volatile bool mv_IOShedulerDoWork = false;
    /// <summary>
    /// Loop flag for both reporter threads; CheckStopped joins them only once it is false.
    /// </summary>
    volatile bool mv_EventsSendersDoWork = false;
    /// <summary>
    /// Buffer sizes in bytes. The buffers themselves are allocated when the worker thread starts
    /// and reused for every request and reply.
    /// </summary>
    int m_SndBufSize = 2048;
    byte[] m_SndBufThr = null;
    int m_RcvBufSize = 2048;
    byte[] m_RcvBufThr = null;
    /// <summary>
    /// Pause between reconnect attempts after a broken connection or an exception. It is waited out
    /// in 200 ms chunks, so a stop request still ends it early.
    /// </summary>
    volatile int mv_TryReconnectPeriod_MS = 10000;
    /// <summary>
    /// Next slave ID. Starting at 1 keeps every assigned ID positive, which RemoveSlaveDevice and
    /// RemoveSlaveDeviceByID require.
    /// </summary>
    int m_CntOfSlaveDevice = 1;
    /// <summary>
    /// Incremented only under the high-priority list lock, so task IDs start at 1 and are unique
    /// per instance.
    /// </summary>
    ulong m_globalHighProirityTaskCounter = 0;
    /// <summary>
    /// UTC ticks recorded when the global stopwatch starts. A millisecond tick carried by an event
    /// maps to wall time as this value plus that many ms times 10000 ticks.
    /// </summary>
    long m_StartPacketWatcherUtcTick = 0;
    /// <summary>
    /// Millisecond timebase for every reported tick and deadline. It is created once per instance,
    /// on the first worker start.
    /// </summary>
    Stopwatch hpet_watcher_global = null;  //Internal - param for packet secvence
    //################
    List<object> m_SharedHighPriorityTaskList = new List<object>();
    /// <summary>
    /// Commands for the worker. Each is a SlaveDevice_v3 to add, a Tuple remove command, or a
    /// string that replaces the connection string and closes the channel. The queue is drained only
    /// in the idle phase of a polling cycle.
    /// </summary>
    List<object> m_SharedCommandsList = new List<object>();
    /// <summary>
    /// Channel-state and traffic events waiting for the IO reporter thread. Producers keep it near
    /// 100 entries by dropping the oldest 50 once it exceeds that.
    /// </summary>
    List<object> m_SharedIOStateEventsList = new List<object>();
    /// <summary>
    /// Transaction-completed events for the transaction reporter thread, bounded the same way.
    /// </summary>
    List<object> m_SharedTrDoneEventsList = new List<object>();
    //################
    public long StartPacketWatcherUtcTick { get { return System.Threading.Interlocked.Read(ref m_StartPacketWatcherUtcTick); } }
    /// <summary>
    /// Connection string as stored by StartSheduler, including the RS232; prefix.
    /// </summary>
    string m_RemoteEndPointStr = null;
    //##################################################################################
    /// <summary>
    /// пауза в интервалах между Windows501...508 Sleep(1), кратная 10 мСек для лучшей точности определения таймингов транзакций
    /// </summary>
    /// <param name="time_ms"></param>
    internal bool MakeSleep_Fine10ms(int time_ms)
    {
      //Note:  Windows501...508 Sleep(1) - может занять до 15 мСек
      int time10Count = time_ms / 200;
      // Splits the wait into 200 ms chunks plus a remainder: 455 ms gives two chunks of 200 and a
      // remainder of 55.
      int timeOst = time_ms % 200;
      while (time10Count-- > 0 && this.mv_IOShedulerDoWork) Thread.Sleep(200);
      if (this.mv_IOShedulerDoWork && timeOst != 0)
      {
        // A remainder that is not a multiple of 10 gets 10 added rather than being rounded: 55
        // sleeps 65 ms, while 50 sleeps exactly 50.
        Thread.Sleep(timeOst + (timeOst % C_WindowsShedulerTick_MS == 0 ? 0 : C_WindowsShedulerTick_MS));
      }
      // Returns the flag as it stands after waiting, so false tells the caller that a stop was
      // requested.
      return this.mv_IOShedulerDoWork;
    }//MakeSleep
    //##################################################################################

    #region //Public Section
    //####################################
    /// <param name="hpTask">объект класса HighPriorityTask</param>
    /// <returns>уникальный ID, котроый потребуется для дальнейшего поиска объекта HighPriorityTask</returns>
    public ulong AddHighPriorityTask_NonCopy(ref HighPriorityTask hpTask){
      // IDs are taken from the counter while the lock is held, so concurrent callers get distinct
      // IDs in the order their tasks join the queue.
      ulong newTaskId = 0;
      //объект QueueCommandObject передается по ссылке, не контролируется что запись не переписана в MainWorkerThread.AddSlaveDevice а спокойно ставиться в очередь
      lock (this.m_SharedHighPriorityTaskList) {
        newTaskId = ++this.m_globalHighProirityTaskCounter;
        hpTask._TaskID = newTaskId;
        this.m_SharedHighPriorityTaskList.Add(hpTask);
        // Clearing the caller's reference hands the object over to the worker. The caller keeps
        // only the returned ID.
        hpTask = null;//ссылку обнуляем в вызывающем проекте
        // Wakes the worker if it is idling in Monitor.Wait inside
        // GetAndProcessHighPriorityTransaction.
        System.Threading.Monitor.Pulse(this.m_SharedHighPriorityTaskList);
      }
      return newTaskId;
    }//AddHighPriorityTask_NonCopy
    //####################################
    /// <param name="slaveDevice">объект настроенного по свойствам SlaveDevice_v3</param>
    public void AddSlaveDevice(SlaveDevice_v3 slaveDevice)
    {
      //объект QueueCommandObject передается по ссылке, не контролируется что запись не переписана в MainWorkerThread а спокойно ставиться в очередь
      slaveDevice.ID = this.m_CntOfSlaveDevice++;
      // The device gets its ID here, before it is queued, along with a reference back to this
      // scheduler, which RemoveSlaveDevice clears.
      slaveDevice.m_PacketShedulerRef = this;
      lock (this.m_SharedCommandsList) {
        // The device joins the polling list only when the worker next drains this queue, at the
        // end of an idle wait.
        this.m_SharedCommandsList.Add(slaveDevice);
        System.Threading.Monitor.Pulse(this.m_SharedCommandsList);//в отдельном потоке ожидающем команду управления
      }
      // The worker idles on the high-priority list, not on this one. This pulse is what shortens
      // its wait, so the new device is picked up sooner.
      lock (this.m_SharedHighPriorityTaskList) System.Threading.Monitor.Pulse(this.m_SharedHighPriorityTaskList);
    }//AddSlaveDevice
    //####################################
    /// <param name="slaveDevice">объект настроенного по свойствам SlaveDevice_v3</param>
    public void RemoveSlaveDevice(SlaveDevice_v3 slaveDevice)
    { 
      // Devices never added, or already removed by the worker (which sets their ID to -1), are
      // ignored.
      if (slaveDevice != null && slaveDevice.ID > 0) {
        //объект QueueCommandObject передается по ссылке, не контролируется что запись не переписана в MainWorkerThread а спокойно ставиться в очередь
        lock (this.m_SharedCommandsList) {
          // Removal is queued, not immediate: the worker may still run a transaction with this
          // device before it drains the command.
          this.m_SharedCommandsList.Add(new Tuple<string, int >(C_REMOVE_SLAVE_FROM_TASK_LIST, slaveDevice.ID));
          System.Threading.Monitor.Pulse(this.m_SharedCommandsList);//в отдельном потоке ожидающем команду управления
        }
        lock (this.m_SharedHighPriorityTaskList) System.Threading.Monitor.Pulse(this.m_SharedHighPriorityTaskList);
        // The device is detached at once; the worker removes it from its own list later, when it
        // processes the queued command, and then clears its ID.
        slaveDevice.m_PacketShedulerRef = null;
      }
    }//RemoveSlaveDevice
    //####################################
    /// <param name="slaveDeviceID">положительное целое число полученное ранее из созданного по свойствам настроенного Create_SlaveDevice_v3</param>
    public void RemoveSlaveDeviceByID(int slaveDeviceID)
    {
      // Queues the same removal as RemoveSlaveDevice, but no device object is touched here, so a
      // device's scheduler reference stays set.
      if (slaveDeviceID > 0) {
        //объект QueueCommandObject передается по ссылке, не контролируется что запись не переписана в MainWorkerThread а спокойно ставиться в очередь
        lock (this.m_SharedCommandsList) {
          this.m_SharedCommandsList.Add(new Tuple<string, int>(C_REMOVE_SLAVE_FROM_TASK_LIST, slaveDeviceID));
          System.Threading.Monitor.Pulse(this.m_SharedCommandsList);//в отдельном потоке ожидающем команду управления
        }
        lock (this.m_SharedHighPriorityTaskList) System.Threading.Monitor.Pulse(this.m_SharedHighPriorityTaskList);
      }
    }//RemoveSlaveDeviceByID
    //####################################
    public void RemoveAllSlaveDevices()
    {
      // -1 tells the worker to drop every slave. In that case the worker does not reset the
      // removed devices' IDs, unlike removal by ID.
      lock (this.m_SharedCommandsList) {
        this.m_SharedCommandsList.Add(new Tuple<string, int>(C_REMOVE_SLAVE_FROM_TASK_LIST, -1));
        System.Threading.Monitor.Pulse(this.m_SharedCommandsList);//в отдельном потоке ожидающем команду управления
      }
      lock (this.m_SharedHighPriorityTaskList) System.Threading.Monitor.Pulse(this.m_SharedHighPriorityTaskList);
    }//RemoveAllSlaveDevices
    //####################################
    /// <param name="remoteEndPointStr">"COM23:9600,E,8,1"</param>
    public void StartSheduler(string remoteEndPointStr)
    {
      // The prefixed string is what the channel factory receives and what GetRemoteEndPointStr
      // later returns.
      remoteEndPointStr = "RS232;" + remoteEndPointStr;
      // Both reporter threads are started together, guarded only by the first thread field.
      // Calling again while it is set does not start them again.
      if (this.m_IOStateReporterThread == null) {
        this.mv_EventsSendersDoWork = true;
        this.m_IOStateReporterThread = new System.Threading.Thread(this.IOReporterThreadImpl);
        this.m_IOStateReporterThread.IsBackground = false;
        this.m_IOStateReporterThread.Start();
        this.m_SlaveTrDoneReporterThread = new System.Threading.Thread(this.TransactionReporterThreadImpl);
        this.m_SlaveTrDoneReporterThread.IsBackground = false;
        this.m_SlaveTrDoneReporterThread.Start();
      }
      // The worker is started once. A second call while it exists ignores the new connection
      // string.
      if (this.m_IOShedulerThread == null) {
        this.m_IOShedulerThread = new System.Threading.Thread(this.MainWorkerThreadImpl);
        this.m_IOShedulerThread.IsBackground = false;//the application will not die until the thread ends
        // The flag is set before Start so the worker's first loop test sees it.
        this.mv_IOShedulerDoWork = true;
        this.m_RemoteEndPointStr = remoteEndPointStr;  //сохраняем в свойстве для идентификации подключения
        this.m_IOShedulerThread.Start(remoteEndPointStr);
      }
    }//StartSheduler
    //####################################
    public bool NeedStopAndDispose {
      // True while either flag is still set, that is, until BeginStopSheduler(false) has been
      // called.
      get { return this.mv_EventsSendersDoWork || this.mv_IOShedulerDoWork; }
    }//NeedStopAndDispose
    /// <summary>
    /// Only clears flags and wakes waiting threads; it does not wait. Poll CheckStopped afterwards
    /// to learn when the threads have ended.
    /// </summary>
    public void BeginStopSheduler(bool _StopOnlyIOSheduler)
    {
      if (this.m_IOShedulerThread != null) {
        // Flags are cleared before pulsing, so a thread woken from Monitor.Wait sees the stop
        // request at once.
        this.mv_IOShedulerDoWork = false;
        lock (this.m_SharedHighPriorityTaskList) System.Threading.Monitor.Pulse(this.m_SharedHighPriorityTaskList);
        lock (this.m_SharedCommandsList) System.Threading.Monitor.Pulse(this.m_SharedCommandsList);
      }
      // With true, the reporter threads keep delivering queued events, including the disconnect
      // events the worker reports as it shuts down.
      if (!_StopOnlyIOSheduler) {
        this.mv_EventsSendersDoWork = false;
        if (this.m_SharedIOStateEventsList != null) lock (this.m_SharedIOStateEventsList) System.Threading.Monitor.Pulse(this.m_SharedIOStateEventsList);
        if (this.m_SharedTrDoneEventsList != null) lock (this.m_SharedTrDoneEventsList) System.Threading.Monitor.Pulse(this.m_SharedTrDoneEventsList);
      }
    }//BeginStopSheduler
    //####################################
    public bool CheckStopped()
    {
      // Both results default to stopped. Threads never started, fields already cleared, and
      // reporters still meant to run all count as stopped.
      bool WorkThread_IOSheduler_Stopped = true;
      bool WorkThread_EventsSender_Stopped = true;
      if (this.m_IOShedulerThread != null && this.m_IOShedulerThread.ThreadState != System.Threading.ThreadState.Unstarted) {
        // The worker is only joined, never aborted. Each call waits up to 500 ms and clears the
        // field once the thread has ended, so StartSheduler can create a new one.
        WorkThread_IOSheduler_Stopped = this.m_IOShedulerThread.Join(500);  //Wait for schedulers to exit
        if (WorkThread_IOSheduler_Stopped) this.m_IOShedulerThread = null;
      }
      // Reporter threads are examined only after BeginStopSheduler(false). Each gets 500 ms, is
      // then aborted and given another 500 ms, so one call can block for about 2.5 s in the worst
      // case.
      if (!this.mv_EventsSendersDoWork) {
        bool EventReporter_Stopped = true;
        if (this.m_IOStateReporterThread != null && this.m_IOStateReporterThread.ThreadState != System.Threading.ThreadState.Unstarted) {
          WorkThread_EventsSender_Stopped = this.m_IOStateReporterThread.Join(500);
          if (!WorkThread_EventsSender_Stopped) {
            this.m_IOStateReporterThread.Abort();
            WorkThread_EventsSender_Stopped = this.m_IOStateReporterThread.Join(500);
          }
          if (WorkThread_EventsSender_Stopped) this.m_IOStateReporterThread = null;
        }
        if (this.m_SlaveTrDoneReporterThread != null && this.m_SlaveTrDoneReporterThread.ThreadState != System.Threading.ThreadState.Unstarted) {
          EventReporter_Stopped = this.m_SlaveTrDoneReporterThread.Join(500);
          if (!EventReporter_Stopped) {
            this.m_SlaveTrDoneReporterThread.Abort();
            EventReporter_Stopped = this.m_SlaveTrDoneReporterThread.Join(500);
          }
          if (EventReporter_Stopped) this.m_SlaveTrDoneReporterThread = null;
        }
        // Both reporters must have ended for the event side to count as stopped.
        WorkThread_EventsSender_Stopped &= EventReporter_Stopped;
      }
      return (WorkThread_IOSheduler_Stopped && WorkThread_EventsSender_Stopped);
    }//CheckStopped
    //###########################################
    //###########################################
    //###########################################
    #endregion
    //##############################################################
    //##############################################################
    //##############################################################
    //##############################################################
    #region //Public Events Section

    public event DataSendedOrReceivedDLG DataSendedOrReceived_THR1;
    /// <summary>
    /// Returns the string stored by StartSheduler. A string command processed by the worker changes
    /// only the worker's own copy, not this field.
    /// </summary>
    public string GetRemoteEndPointStr() { 
      return this.m_RemoteEndPointStr;
    }//GetRemoteEndPointStr()

    /// <summary>
    /// Raised on the IO reporter thread, as is DataSendedOrReceived_THR1. Handlers run there, so a
    /// slow one delays later events of both kinds but never the worker.
    /// </summary>
    public event IOChannelStateChangedDLG IOChannelStateChanged_THR1;
    /// <summary>
    /// Raised on the separate transaction reporter thread.
    /// </summary>
    public event TransactionDoneEventDLG TransactionDone_THR2;

    /// <summary>
    /// Outer loop: one pass per connection attempt, repeated until the stop flag is cleared. In
    /// each pass the channel is created or restored, then polled in cycles while it stays
    /// connected. The local slave list changes only through commands drained on this thread, so it
    /// needs no lock.
    /// </summary>
    void MainWorkerThreadImpl(object startData)
    {
      string remoteEndPointStr = startData as string;
      this.m_SndBufThr = new byte[this.m_SndBufSize];
      this.m_RcvBufThr = new byte[this.m_RcvBufSize];
      List<SlaveDevice_v3> localSlaveDevicesList = new List<SlaveDevice_v3>();
      // The timebase is kept across worker restarts, so tick values stay comparable between them.
      if (this.hpet_watcher_global == null) {
        this.hpet_watcher_global = Stopwatch.StartNew();
        System.Threading.Thread.VolatileWrite(ref this.m_StartPacketWatcherUtcTick, DateTime.UtcNow.Ticks);
      }
      // Holds drained commands across cycles. Commands left behind by a connection-string change
      // are handled on a later drain.
      List<object> localDataForBGworker = new List<object>();
      VK_IOchannel iIOChannel = null;
      IOChannelType cannalType = IOChannelType.Undefined;
      do {
        // This timer restarts with every connection pass, so the first request of a pass waits out
        // the full packet-to-packet interval.
        Stopwatch hpet_watcher_packet_to_packet = Stopwatch.StartNew();
        string errMsg = string.Empty;
        int aduSize = 0, iAnswerBodyLength = 0, waitAnswer_MS = 0;
        int waitTimeBeforeProcessRequest_MS = 0;
        string logMsg = null;
        try{
          this.M_MasterReady = true;
          Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.BeginConnect, remoteEndPointStr, cannalType);
          // A channel is created only when none exists. A channel kept from the previous pass is
          // reused and, if it has dropped, restored below.
          if (iIOChannel == null)
          {
            // A null result means the string was not understood. The worker then stops for good at
            // the end of this pass.
            GALDELIX.IOChannels.DirectSerialPort_IOChannel serialIOCh = GALDELIX.IOChannels.DirectSerialPort_IOChannel.TryCreateFromConnectionString(remoteEndPointStr, true, out logMsg);
            if (serialIOCh != null) {
              iIOChannel = serialIOCh;
              cannalType = iIOChannel.ChannelType;
              logMsg = serialIOCh.Connect(remoteEndPointStr);
              if (serialIOCh.IsConnected) {
                Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Connected, remoteEndPointStr, cannalType);
                // Slaves already registered are told of the new connection. On the very first pass
                // the list is still empty.
                for (int i = 0; i < localSlaveDevicesList.Count; i++) {
                  localSlaveDevicesList[i].UpdateDeviceStateBy_IOChannel(IOChannelState.Connected);
                }
              }else
                Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError, string.IsNullOrEmpty(logMsg) ? "Канал связи не задействован: " : logMsg, cannalType); //ошибка при создании IOChannel
              // Clearing logMsg lets the restore attempt below run at once when Connect did not
              // succeed.
              logMsg = null;
            }
            else if (iIOChannel == null) {
              Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError, string.IsNullOrEmpty(logMsg) ? "Канал связи не поддерживается" : logMsg, cannalType);    //если формат строки правильный, но неизвестен порт или адрес
            }
            else cannalType = iIOChannel.ChannelType;
          }
          this.M_ChannelReady = (iIOChannel != null) ? iIOChannel.IsConnected : false;
          // A restore is tried only on an existing, disconnected channel that allows it, and only
          // when no message is pending from this pass; it is called with 200 as its argument.
          if (iIOChannel != null && String.IsNullOrEmpty(logMsg) && iIOChannel.CanTryReconnect && iIOChannel.IsConnected == false)
          {
            string tryConnectErrorMsg = null;
            tryConnectErrorMsg = iIOChannel.TryRestoreIOChannel(200);
            this.M_TryReconnectsCnt++;
            if (!string.IsNullOrEmpty(tryConnectErrorMsg)) errMsg += tryConnectErrorMsg;
            if (iIOChannel.IsConnected)
            {
              this.Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Reconnected, null, cannalType);
              this.M_GoodReconnectsCnt++;
              for (int i = 0; i < localSlaveDevicesList.Count; i++) {
                localSlaveDevicesList[i].UpdateDeviceStateBy_IOChannel(IOChannelState.Reconnected);
              }
            }else{
              Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError, tryConnectErrorMsg, cannalType);    //если формат строки правильный, но неизвестен порт или адрес
            }
          }
          // Polling cycle. Each test of IsConnected and InWork lets a channel failure end the
          // cycle and fall through to the reconnect wait.
          while (this.mv_IOShedulerDoWork && iIOChannel != null && iIOChannel.IsConnected && iIOChannel.InWork) {
            this.M_ChannelReady = iIOChannel.IsConnected;
            long packetSeqBeginTick_ms = this.hpet_watcher_global.ElapsedMilliseconds;
            // Default deadline: a cycle starting at 10000 ms idles for tasks and commands until
            // 13000 ms.
            long minWaitTick = packetSeqBeginTick_ms + C_MAX_RESCAN_SLAVEDEVICES_LIST_MS;
            for (int i = 0; i < localSlaveDevicesList.Count && this.mv_IOShedulerDoWork && iIOChannel.IsConnected && iIOChannel.InWork; i++) {
              long tickBeginTr_MS = this.hpet_watcher_global.ElapsedMilliseconds;
              waitTimeBeforeProcessRequest_MS = 0;
              // The slave returns a data container when it needs a transaction now, and may set a
              // delay after which it wants to be visited again.
              object dataContainerForSlave = localSlaveDevicesList[i].GetDataContainerToNeedTransaction(tickBeginTr_MS, ref waitTimeBeforeProcessRequest_MS);
              if (dataContainerForSlave != null) {
                iAnswerBodyLength = 0;
                waitAnswer_MS = 0;
                aduSize = 0;
                // The request is built into the shared send buffer, and the transaction runs only
                // if that succeeds.
                if (localSlaveDevicesList[i].MakeADU_ForUpdateObject(tickBeginTr_MS, this.m_SndBufThr, ref aduSize, ref waitAnswer_MS, ref iAnswerBodyLength, dataContainerForSlave)) logMsg = RunTransaction(iIOChannel, localSlaveDevicesList[i], ref this.hpet_watcher_global, ref hpet_watcher_packet_to_packet, aduSize, waitAnswer_MS, iAnswerBodyLength, dataContainerForSlave);//выполняем транзакцию со слэйвом
              }
              // A requested delay pulls the deadline in. At tick 10020 with 500 ms requested,
              // 10520 replaces 13000, so the slaves are rescanned sooner.
              if (waitTimeBeforeProcessRequest_MS > 0) {
                tickBeginTr_MS += waitTimeBeforeProcessRequest_MS;
                if (tickBeginTr_MS < minWaitTick) minWaitTick = tickBeginTr_MS;
              }
              // Between slaves, at most one queued high-priority task is run, without waiting, so
              // group transactions are not held up by a long slave list.
              logMsg = GetAndProcessHighPriorityTransaction(0, ref this.hpet_watcher_global, ref hpet_watcher_packet_to_packet, iIOChannel);
            }//for (каждый подключенный слэйв)
            this.M_ChannelReady = iIOChannel.IsConnected;
            if (this.mv_IOShedulerDoWork) {
              // Idle phase: waits on the high-priority queue for the time left to the deadline,
              // serves tasks as they arrive, and drains commands after each return.
              do{
                if (minWaitTick > hpet_watcher_global.ElapsedMilliseconds) {
                  // The remaining time is at most 3000 ms, because the deadline lies no later than
                  // the cycle start plus that bound.
                  logMsg = this.GetAndProcessHighPriorityTransaction((int)(minWaitTick - this.hpet_watcher_global.ElapsedMilliseconds), ref hpet_watcher_global, ref hpet_watcher_packet_to_packet, iIOChannel);
                  this.M_ChannelReady = iIOChannel.IsConnected;
                }else
                  logMsg = this.GetAndProcessHighPriorityTransaction(0, ref hpet_watcher_global, ref hpet_watcher_packet_to_packet, iIOChannel);
                if (this.mv_IOShedulerDoWork) {
                  lock (this.m_SharedCommandsList) {
                    if (this.m_SharedCommandsList.Count != 0) {
                      // The shared list is copied and cleared under the lock, so the commands
                      // below are processed without holding it.
                      localDataForBGworker.AddRange(this.m_SharedCommandsList);
                      this.m_SharedCommandsList.Clear();
                    }
                  }
                  if (localDataForBGworker.Count != 0) {
                    bool exit_DoWork_loop = false;
                    for (int i = 0; i < localDataForBGworker.Count; i++) {
                      // A string replaces the connection string and closes the channel. The loop
                      // stops here and leaves any later commands in the local list.
                      if (localDataForBGworker[i] is string) { 
                        remoteEndPointStr = (string)localDataForBGworker[i]; //remoteEndPointStr может изменяться потоком, при появлении ошибок(корректно обрабатываем)
                        localDataForBGworker.RemoveAt(i);
                        this.Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.BeginDisconnect, remoteEndPointStr, cannalType);
                        string closeLogMsg = iIOChannel.CloseChannelAndDispose();
                        this.Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Disconnected, closeLogMsg, cannalType);
                        exit_DoWork_loop = true;
                        break;
                      }
                      // A new slave is appended and is visited from the next cycle on.
                      if (localDataForBGworker[i] is SlaveDevice_v3) {
                        localSlaveDevicesList.Add((SlaveDevice_v3)localDataForBGworker[i]);
                        this.M_SlaveDeviceQuantity = localSlaveDevicesList.Count;
                        exit_DoWork_loop = true;
                        //обработка добавления слейва в принципе не требуется, т.к. есть обновление списка слейвов в цикле
                      }
                      if (localDataForBGworker[i] is Tuple<string, int>) {
                        Tuple<string, int> commandToRemoveDevice = (Tuple<string, int>)localDataForBGworker[i];
                        if (commandToRemoveDevice.Item1 == C_REMOVE_SLAVE_FROM_TASK_LIST) {
                          if (commandToRemoveDevice.Item2 < 0) {
                            for (int j = 0; j < localSlaveDevicesList.Count; j++) localSlaveDevicesList[j].UpdateDeviceStateBy_IOChannel(IOChannelState.Undefined);
                            localSlaveDevicesList.Clear();
                          } else {
                            SlaveDevice_v3 removedDevice = null;
                            // The index advances only when nothing is removed, so every entry with
                            // the ID is dropped. The last match then gets ID -1, which makes
                            // RemoveSlaveDevice ignore it.
                            for (int j = 0; j < localSlaveDevicesList.Count; ) {
                              if (localSlaveDevicesList[j].ID == commandToRemoveDevice.Item2) {
                                removedDevice = localSlaveDevicesList[j];
                                localSlaveDevicesList[j].UpdateDeviceStateBy_IOChannel(IOChannelState.Undefined);
                                localSlaveDevicesList.RemoveAt(j);
                              } else j++;
                            }
                            if (removedDevice != null) removedDevice.ID = -1;
                          }
                          this.M_SlaveDeviceQuantity = localSlaveDevicesList.Count;
                          exit_DoWork_loop = true;
                        }
                      }
                      // Handled devices and tuples are removed and the index stepped back. Tuples
                      // carrying any other marker are dropped as well.
                      if (localDataForBGworker[i] is SlaveDevice_v3 || localDataForBGworker[i] is Tuple<string, int>) {
                        localDataForBGworker.RemoveAt(i);
                        i--;
                      }//<-- Delete
                    }//for (обработка команд очереди задач MainWorkerThread - поиск и добавление объектов слейвов)
                    // Any handled command ends the idle phase early, so the changed slave list is
                    // polled at once.
                    if (exit_DoWork_loop) break;
                  }//if(получили какие-либо команды)
                }//if mv_IOShedulerDoWork == false
              } while (this.mv_IOShedulerDoWork && minWaitTick > this.hpet_watcher_global.ElapsedMilliseconds);
            }//if mv_IOShedulerDoWork == false
            if (this.mv_IOShedulerDoWork) {
              int packet_Sequence_time_ms = (int)(this.hpet_watcher_global.ElapsedMilliseconds - packetSeqBeginTick_ms);
              // The 100-event constant serves here as a 100 ms pause. A cycle shorter than 100 ms,
              // such as 40 ms, is followed by a full 100 ms sleep rather than a 60 ms top-up.
              if (packet_Sequence_time_ms < C_MAX_EVENTS_IN_BUFS) MakeSleep_Fine10ms(C_MAX_EVENTS_IN_BUFS);  //пауза обязательна для процессов верхнего уровня, т.к. эксклюзивно захватывает  потоки, много обращений к Watcher - в цикле при быстрой обработки пакетов
            }
            this.M_ChannelReady = iIOChannel.IsConnected;
          } //while communicating with slave
          // Without a channel, the connection string was not recognised, so the worker ends.
          if (iIOChannel == null) {
            errMsg = errMsg + "Строка подключения '" + remoteEndPointStr + "' не распознана\r\n";
            this.mv_IOShedulerDoWork = false;
          }else
          { //if (iIOChannel != null)
            errMsg += logMsg;
            // Only a broken or never-made connection waits out the reconnect period before the
            // next pass.
            if (iIOChannel.ConnectionState == ConnectionStateEnum.Broken || iIOChannel.ConnectionState == ConnectionStateEnum.NotConnected) MakeSleep_Fine10ms(this.mv_TryReconnectPeriod_MS);  //пауза - время повторного подключения в случае разрыва
          } //if (iIOChannel != null)
        } catch (Exception ex) {
          errMsg += ex.Message;
          errMsg += "\r\n";
          this.Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError, errMsg, cannalType);
          // An exception also waits out the reconnect period, so a failing channel is not retried
          // in a tight loop.
          MakeSleep_Fine10ms(this.mv_TryReconnectPeriod_MS);
        } finally {
          // While the worker keeps running, a still-connected channel is reported as disconnecting
          // and disconnected but left open for the next pass. It is closed only on stop.
          if (iIOChannel != null && iIOChannel.IsConnected) {
            this.Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.BeginDisconnect, remoteEndPointStr, cannalType);
            if (!this.mv_IOShedulerDoWork) iIOChannel.CloseChannelAndDispose();
            this.Report_IOChannelStateChanged(this.hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Disconnected, iIOChannel.RemoteEndPoint, cannalType);
          }
          if (!this.mv_IOShedulerDoWork) { iIOChannel = null; }
          this.M_ChannelReady = false;
        }
        // Every slave is told of the disconnect after each pass, even when the channel stays open.
        for (int i = 0; i < localSlaveDevicesList.Count; i++) localSlaveDevicesList[i].UpdateDeviceStateBy_IOChannel(IOChannelState.Disconnected);
      } while (this.mv_IOShedulerDoWork);//do
      this.M_SlaveDeviceQuantity = 0;
      this.M_MasterReady = false;
    }//MainWorkerThreadImpl

    /// <summary>
    /// Raises IO events outside the lock, so slow handlers never block the worker, which adds
    /// events under that same lock.
    /// </summary>
    void IOReporterThreadImpl()
    {
      List<object> localDataForBGworker = new List<object>();
      do {
        lock(this.m_SharedIOStateEventsList)
        {
          if (this.m_SharedIOStateEventsList.Count != 0)
          {
            localDataForBGworker.AddRange(this.m_SharedIOStateEventsList);
            this.m_SharedIOStateEventsList.Clear();
          }else if (mv_EventsSendersDoWork && System.Threading.Monitor.Wait(this.m_SharedIOStateEventsList, 15000))
          {//else wait for another command using Montor.Wait() - none busy wait
            // Monitor.Wait has already reacquired the lock, so this lock is a re-entry on a
            // monitor already held. The wait returns true only when pulsed, and the 15 s timeout
            // lets the loop re-check the stop flag.
            lock (this.m_SharedIOStateEventsList) {
              if (this.m_SharedIOStateEventsList.Count != 0) {
                localDataForBGworker.AddRange(this.m_SharedIOStateEventsList);
                this.m_SharedIOStateEventsList.Clear();
              }
            }
          }
        }
        // Delivery stops as soon as the stop flag is cleared. Events not yet raised are discarded
        // when the thread ends.
        if (localDataForBGworker.Count != 0){
          // Events with no subscriber for their type stay in the local list and are delivered
          // later, once someone subscribes; only the newest of them are kept.
          for (int i = 0; mv_EventsSendersDoWork && i < localDataForBGworker.Count; )
            if (localDataForBGworker[i] is DataSendedOrReceivedEventArgs && this.DataSendedOrReceived_THR1 != null) {
              this.DataSendedOrReceived_THR1(this, (DataSendedOrReceivedEventArgs)localDataForBGworker[i]);
              localDataForBGworker.RemoveAt(i);
            } else if (localDataForBGworker[i] is IOChannelStateChangedEventArgs && this.IOChannelStateChanged_THR1 != null) {
              this.IOChannelStateChanged_THR1(this, (IOChannelStateChangedEventArgs)localDataForBGworker[i]);
              localDataForBGworker.RemoveAt(i);
            } else i++;
          // Held-back events are capped at the newest 100: with 130 waiting, the oldest 30 are
          // dropped.
          if (localDataForBGworker.Count > C_MAX_EVENTS_IN_BUFS) localDataForBGworker.RemoveRange(0, localDataForBGworker.Count - C_MAX_EVENTS_IN_BUFS);
        }
      } while (mv_EventsSendersDoWork);
    }//IOReporterThreadImpl

    /// <summary>
    /// Runs the same snapshot-and-deliver loop as IOReporterThreadImpl, for transaction-completed
    /// events only. Because it has its own thread, slow transaction handlers do not delay traffic
    /// and state events.
    /// </summary>
    void TransactionReporterThreadImpl() {
      List<object> localDataForBGworker = new List<object>();
      do {
        lock (this.m_SharedTrDoneEventsList) {
          if (this.m_SharedTrDoneEventsList.Count != 0) {
            localDataForBGworker.AddRange(this.m_SharedTrDoneEventsList);
            this.m_SharedTrDoneEventsList.Clear();
          } else if (mv_EventsSendersDoWork && System.Threading.Monitor.Wait(this.m_SharedTrDoneEventsList, 15000)) {//else wait for another command using Montor.Wait() - none busy wait
            lock (this.m_SharedTrDoneEventsList) {
              if (this.m_SharedTrDoneEventsList.Count != 0) {
                localDataForBGworker.AddRange(this.m_SharedTrDoneEventsList);
                this.m_SharedTrDoneEventsList.Clear();
              }
            }
          }
        }
        if (localDataForBGworker.Count != 0) {
          for (int i = 0; mv_EventsSendersDoWork && i < localDataForBGworker.Count; ) 
            if (localDataForBGworker[i] is TransactionCompletedEventArgs && this.TransactionDone_THR2 != null) {
            this.TransactionDone_THR2(this, (TransactionCompletedEventArgs)localDataForBGworker[i]);
            localDataForBGworker.RemoveAt(i);
          }
          else i++;
          // Events kept back for lack of a TransactionDone_THR2 subscriber are likewise capped at
          // the newest 100.
          if (localDataForBGworker.Count > C_MAX_EVENTS_IN_BUFS) localDataForBGworker.RemoveRange(0, localDataForBGworker.Count - C_MAX_EVENTS_IN_BUFS);
        }
      } while (mv_EventsSendersDoWork);
    }//TransactionReporterThreadImpl
    #endregion
    //##############################################################
    //##############################################################
    //##############################################################
    //##############################################################
    #region //Internal section

    string GetAndProcessHighPriorityTransaction(int maxWaitNewTaskTime_MS, ref Stopwatch hpet_watcher_global, ref Stopwatch hpet_watcher_packet_to_packet, VK_IOchannel iIOChannel) {
      // Runs at most one queued task per call. Returns the last channel message from that task, or
      // null when no task ran.
      string logMsg = null;
      object task = null;
      lock (this.m_SharedHighPriorityTaskList) {
        // Tasks are taken from the front, so they run in the order added.
        if (this.m_SharedHighPriorityTaskList.Count != 0) {
          task = this.m_SharedHighPriorityTaskList[0];
          this.m_SharedHighPriorityTaskList.RemoveAt(0);
        } else if (maxWaitNewTaskTime_MS >= C_WindowsShedulerTick_MS && System.Threading.Monitor.Wait(this.m_SharedHighPriorityTaskList, maxWaitNewTaskTime_MS)) {
          // Reached only when the queue was empty and the allowed wait was at least 10 ms. A pulse
          // from a command method with nothing queued leaves task null, so the call returns early.
          lock (this.m_SharedHighPriorityTaskList) {
            if (this.m_SharedHighPriorityTaskList.Count != 0) {
              task = this.m_SharedHighPriorityTaskList[0];
              this.m_SharedHighPriorityTaskList.RemoveAt(0);
            }
          }
        }
      }
      if (task is HighPriorityTask) {
        HighPriorityTask hpTask = (HighPriorityTask)task;
        // The task moves curTrackPosition through ProcessAnswer, and a negative value ends its
        // sequence of packets.
        int curTrackPosition_SlaveHasNewDataWraper = 0, dataReadyByte_forGrpTransaction = 0, waitAnswer_MS = 0, write_errorCode;
        string cmdLogMsg;
        long reportTick = hpet_watcher_global.ElapsedMilliseconds;
        Report_DataSendedOrReceived(reportTick, IODataViewType.Message, null, 0, 0, String.Format("Групповая транзакция №{0} начата", hpTask.TaskID));
        hpTask.LastTransactionResult = TransactionResult.Undefined;
        do {
          // The return value is the number of request bytes written into the send buffer; 0 means
          // there is nothing to send in this step.
          write_errorCode = hpTask.WriteCommandToSndBuf(hpet_watcher_global.ElapsedMilliseconds, curTrackPosition_SlaveHasNewDataWraper, this.m_SndBufThr, out waitAnswer_MS, out dataReadyByte_forGrpTransaction, out cmdLogMsg);
          if (write_errorCode != 0) {
            int iSleepAdditionBeforeForTiming, iWrittenBytesCnt = 0;
            // Spacing uses the source device's interval minus the time since the last packet: with
            // 50 ms required and 20 ms elapsed, 30 ms is waited.
            iSleepAdditionBeforeForTiming = (int)(hpTask.TaskSource.IOTimingsAndRetries.PacketToPacketInterval_MS - hpet_watcher_packet_to_packet.ElapsedMilliseconds);
            if(iSleepAdditionBeforeForTiming > 0) MakeSleep_Fine10ms(iSleepAdditionBeforeForTiming);

            iWrittenBytesCnt = 0;
            // The preamble goes out as its own one-byte packet, and the device's preamble interval
            // is waited before the request.
            if ((this.mv_IOShedulerDoWork) && (hpTask.TaskSource.PreambleByte.HasValue)) {
              this.m_SndBufThr[0] = hpTask.TaskSource.PreambleByte.Value;
              iWrittenBytesCnt = iIOChannel.Send(this.m_SndBufThr, 0, 1, 0, out logMsg);
              ++this.M_SendedPacketsCnt;
              ++this.M_SendedBytesCnt;
              MakeSleep_Fine10ms(hpTask.TaskSource.PreambleInterval_MS);
            }
            int iLocalNextAnswerReadByte_SlaveHasReadyDataWraper = 0;
            iWrittenBytesCnt = 0;
            if (this.mv_IOShedulerDoWork && iIOChannel.IsConnected) {
              // Clearing stale input first keeps bytes from an earlier reply out of this answer.
              iIOChannel.ClearRxBuffer();//ClearRxBuffer is a programmer duty
              long tick_before, tick_Length;
              tick_before = hpet_watcher_global.ElapsedMilliseconds;
              iWrittenBytesCnt = iIOChannel.Send(this.m_SndBufThr, 0, write_errorCode, 0, out logMsg);
              ++this.M_SendedPacketsCnt;
              this.M_SendedBytesCnt += (uint)iWrittenBytesCnt;
              tick_Length = hpet_watcher_global.ElapsedMilliseconds - tick_before;
              Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.SendedData, this.m_SndBufThr, 0, iWrittenBytesCnt, cmdLogMsg);
              // The answer is awaited only when the whole request went out with no error message.
              if (iWrittenBytesCnt == write_errorCode && (String.IsNullOrEmpty(logMsg))) {
                if (hpTask.TaskSource.IOTimingsAndRetries.MinimumTimeToProcessRequest_MS > 0) MakeSleep_Fine10ms(hpTask.TaskSource.IOTimingsAndRetries.MinimumTimeToProcessRequest_MS);
                if ( this.mv_IOShedulerDoWork && dataReadyByte_forGrpTransaction > 0) {
                  //wait answer and receive with timeout for each (byte by byte)
                  Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.WaitAnswer, null, 0, waitAnswer_MS, null);
                  iLocalNextAnswerReadByte_SlaveHasReadyDataWraper = 0;
                  int availableRxBytes = iIOChannel.WaitAnswer(waitAnswer_MS, out logMsg);
                  if (this.mv_IOShedulerDoWork && availableRxBytes > 0) {
                    // The reply is read in two steps: a fixed first block, then the further size
                    // the task derives from that block.
                    int iReadedBytesCnt = iIOChannel.ReceiveNext(this.m_RcvBufThr, 0, dataReadyByte_forGrpTransaction, 0, out logMsg);
                    if (this.mv_IOShedulerDoWork && iReadedBytesCnt == dataReadyByte_forGrpTransaction) {
                      iLocalNextAnswerReadByte_SlaveHasReadyDataWraper = iReadedBytesCnt;
                      int moreBytesLength = hpTask.GetLastDataBlockSize(curTrackPosition_SlaveHasNewDataWraper, this.m_SndBufThr, this.m_RcvBufThr, (int)iReadedBytesCnt);
                      if (moreBytesLength > 0) {//program checked moreBytesLength < requiredSizeOfInformationalPart must be
                        iReadedBytesCnt = iIOChannel.ReceiveNext(this.m_RcvBufThr, iReadedBytesCnt, moreBytesLength, 0, out logMsg);
                        iLocalNextAnswerReadByte_SlaveHasReadyDataWraper += iReadedBytesCnt;
                      }
                    }
                    ++this.M_ReceivedPacketsCnt;
                    this.M_ReceivedBytesCnt += (uint)iLocalNextAnswerReadByte_SlaveHasReadyDataWraper;
                    // The spacing timer restarts only on a reply or a failed send. A request with
                    // no answer leaves it running from the previous packet.
                    hpet_watcher_packet_to_packet.Restart();
                    Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.ReceivedData, this.m_RcvBufThr, 0, iLocalNextAnswerReadByte_SlaveHasReadyDataWraper, logMsg);
                  }
                }
                if (this.mv_IOShedulerDoWork) {
                  // ProcessAnswer sees the request length and however many reply bytes arrived,
                  // possibly 0, and moves curTrackPosition.
                  hpTask.LastTransactionResult = hpTask.ProcessAnswer(hpet_watcher_global.ElapsedMilliseconds, ref curTrackPosition_SlaveHasNewDataWraper, this.m_SndBufThr, write_errorCode, this.m_RcvBufThr, iLocalNextAnswerReadByte_SlaveHasReadyDataWraper);//анализируем принятые данные 
                  if (iIOChannel.ConnectionState != ConnectionStateEnum.Connected && hpTask.LastTransactionResult != TransactionResult.ChannelNotReady) 
                    hpTask.LastTransactionResult = TransactionResult.ChannelNotReady; //если соединение рвалось во время транзакции, то результатом всегда есть ошибка
                  hpTask.TaskSource.UpdateDeviceState(hpTask.LastTransactionResult, (iIOChannel.ConnectionState == ConnectionStateEnum.Connected));
                }
              }else if (iWrittenBytesCnt > 0) {//при отправки пакета произошла ошибка
                  // A partial send that returned within 100 ms is followed by a 100 ms pause.
                  if (tick_Length < 100) MakeSleep_Fine10ms(C_MAX_EVENTS_IN_BUFS);  //защита от случайного закрытия портов в драйвере - выставление ошибки в порту
                  hpet_watcher_packet_to_packet.Restart();
              }
            }
          }
          // Nothing to send and nothing to read ends the task, even if curTrackPosition is still
          // non-negative.
          if (write_errorCode == 0 && dataReadyByte_forGrpTransaction == 0) break;
        }while (this.mv_IOShedulerDoWork && curTrackPosition_SlaveHasNewDataWraper >= 0);//do (цикл транзакций) - перекидка между слейвами без перевыбора ожидаемого массива
        // A task interrupted by a stop is neither handed back to its device nor reported.
        if (this.mv_IOShedulerDoWork) {
          long endTrTick = hpet_watcher_global.ElapsedMilliseconds;
          hpTask.TaskSource.LoadCompletedHighPriorityTask_TSAFE(hpTask);
          // The completion event carries the tick the task started at, and the message below
          // carries its total duration in ms.
          Report_TransactionComplete(reportTick, endTrTick, hpTask.TaskSource, hpTask.LastTransactionResult, hpTask);
          Report_DataSendedOrReceived(endTrTick, IODataViewType.Message, null, 0, 0, String.Format("Групповая транзакция №{0} завершена за {1} мс", hpTask.TaskID, endTrTick - reportTick));
        }
      }
      return logMsg;
    }//GetAndProcessHighPriorityTransaction
    //####################################
    string RunTransaction(VK_IOchannel iIOChannel, SlaveDevice_v3 slaveDevice, ref Stopwatch hpet_watcher_global, ref Stopwatch hpet_watcher_packet_to_packet, int aduSize, int maxWaitAnswer_MS, int firstAnswerBlockSize, object dataStorage)
    {
      // Runs one request and reply for a regular slave on the worker thread. While the worker
      // runs, a result is always decoded and reported, even when sending failed.
      long tickBeginTr_MS = hpet_watcher_global.ElapsedMilliseconds;
      int packetToPacketInterval_MS;
      // With a 50 ms interval and 20 ms since the last packet, 30 ms is waited first.
      if (hpet_watcher_packet_to_packet.ElapsedMilliseconds < slaveDevice.IOTimingsAndRetries.PacketToPacketInterval_MS) {
        packetToPacketInterval_MS = (int)(slaveDevice.IOTimingsAndRetries.PacketToPacketInterval_MS - hpet_watcher_packet_to_packet.ElapsedMilliseconds);
        MakeSleep_Fine10ms(packetToPacketInterval_MS);
      }
      string logMsg = null;
      int iWrittenBytesCnt = 0;
      // The preamble byte goes out as its own packet, followed by the device's preamble interval,
      // before the request.
      if (slaveDevice.PreambleByte.HasValue) {
        this.m_SndBufThr[0] = slaveDevice.PreambleByte.Value;
        iWrittenBytesCnt = iIOChannel.Send(this.m_SndBufThr, 0, 1, 0, out logMsg);
        ++this.M_SendedPacketsCnt;
        ++this.M_SendedBytesCnt;
        MakeSleep_Fine10ms(slaveDevice.PreambleInterval_MS);
      }
      int iLocalNextAnswerReadByte = 0;
      iWrittenBytesCnt = 0;
      if (this.mv_IOShedulerDoWork) {
        iIOChannel.ClearRxBuffer();//ClearRxBuffer is a programmer duty
        long tick_before, tick_Length;
        tick_before = hpet_watcher_global.ElapsedMilliseconds;
        iWrittenBytesCnt = iIOChannel.Send(this.m_SndBufThr, 0, aduSize, 0, out logMsg);
        ++this.M_SendedPacketsCnt;
        this.M_SendedBytesCnt += (uint)iWrittenBytesCnt;
        tick_Length = hpet_watcher_global.ElapsedMilliseconds - tick_before;
        Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.SendedData, this.m_SndBufThr, 0, iWrittenBytesCnt, logMsg);
        if (iWrittenBytesCnt == aduSize && (String.IsNullOrEmpty(logMsg)))
        {
          if (slaveDevice.IOTimingsAndRetries.MinimumTimeToProcessRequest_MS > 0) MakeSleep_Fine10ms(slaveDevice.IOTimingsAndRetries.MinimumTimeToProcessRequest_MS);
          if (this.mv_IOShedulerDoWork && firstAnswerBlockSize > 0) {
            Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.WaitAnswer, null, 0, maxWaitAnswer_MS, null);
            int availableRxBytes = iIOChannel.WaitAnswer(maxWaitAnswer_MS, out logMsg);
            if (this.mv_IOShedulerDoWork && availableRxBytes > 0) {
              // firstAnswerBlockSize comes from MakeADU_ForUpdateObject.
              // GetLastDataBlockSize_TSAFE inspects that block and returns how many bytes remain.
              int iReadedBytesCnt = iIOChannel.ReceiveNext(this.m_RcvBufThr, 0, firstAnswerBlockSize, 0, out logMsg);
              if (this.mv_IOShedulerDoWork && iReadedBytesCnt == firstAnswerBlockSize) {
                iLocalNextAnswerReadByte = iReadedBytesCnt;
                int moreBytesLength = slaveDevice.GetLastDataBlockSize_TSAFE(this.m_SndBufThr, this.m_RcvBufThr, (int)iReadedBytesCnt);
                if (moreBytesLength > 0) {//program checked moreBytesLength < requiredSizeOfInformationalPart must be
                  iReadedBytesCnt = iIOChannel.ReceiveNext(this.m_RcvBufThr, iReadedBytesCnt, moreBytesLength, 0, out logMsg);
                  iLocalNextAnswerReadByte += iReadedBytesCnt;
                }
              }
              ++this.M_ReceivedPacketsCnt;
              this.M_ReceivedBytesCnt += (uint)iLocalNextAnswerReadByte;
              hpet_watcher_packet_to_packet.Restart();
              Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.ReceivedData, this.m_RcvBufThr, 0, iLocalNextAnswerReadByte, logMsg);
            }
          }
        }else if (iWrittenBytesCnt > 0) {//при отправки пакета произошла ошибка
            if (tick_Length < 100) MakeSleep_Fine10ms(C_MAX_EVENTS_IN_BUFS);  //защита от случайного закрытия портов в драйвере - выставление ошибки в порту
            hpet_watcher_packet_to_packet.Restart();
        }
        long tickAnswerProcStart_MS = hpet_watcher_global.ElapsedMilliseconds;
        TransactionResult transactionResult = TransactionResult.Undefined;
        // The data container is locked while the reply is decoded into it, so threads locking the
        // same container never see it half updated. The boolean argument tells the device whether
        // an answer was expected.
        lock(dataStorage) transactionResult = slaveDevice.LoadDataFromBuf_TSAFE(dataStorage, tickAnswerProcStart_MS, this.m_SndBufThr, (int)iWrittenBytesCnt, (firstAnswerBlockSize != 0), this.m_RcvBufThr, (int)iLocalNextAnswerReadByte);//анализ кадра, запись в объект данных(через блокировку)
        if (iIOChannel.ConnectionState != ConnectionStateEnum.Connected && transactionResult != TransactionResult.ChannelNotReady) 
          transactionResult = TransactionResult.ChannelNotReady; //если соединение рвалось во время транзакции, то результатом всегда есть ошибка
        slaveDevice.UpdateDeviceState(transactionResult, (iIOChannel.ConnectionState == ConnectionStateEnum.Connected));
        // The reported end tick is when reply processing started, not when it finished.
        this.Report_TransactionComplete(tickBeginTr_MS, tickAnswerProcStart_MS, slaveDevice, transactionResult, dataStorage);
      }
      return logMsg;
    }//RunTransaction
    //####################################
    //вызывается из double-loop, а не создает вспомогательные потоки через ClassInstance.Begin_***
    void Report_IOChannelStateChanged(long tick_MS, IOChannelState iOChannelState, string remoteEndPointStr, IOChannelType chType) {
      // Called on the worker. The event is only queued here and raised later on the IO reporter
      // thread.
      lock (this.m_SharedIOStateEventsList) {
        // Over 100 queued entries drops the oldest 50, so the list holds at most 101: at 101, the
        // next call trims it to 51 and then adds one.
        if (this.m_SharedIOStateEventsList.Count > C_MAX_EVENTS_IN_BUFS) this.m_SharedIOStateEventsList.RemoveRange(0, 50);
        // Empty strings become null, and String.Copy gives the event its own string instance.
        this.m_SharedIOStateEventsList.Add(new IOChannelStateChangedEventArgs(tick_MS, iOChannelState, String.IsNullOrEmpty(remoteEndPointStr) ? null : String.Copy(remoteEndPointStr), chType));
        System.Threading.Monitor.Pulse(this.m_SharedIOStateEventsList);//сообщаем в свой лупинг метод 
      }
    }//Report_IOChannelStateChanged
    //####################################
    void Report_DataSendedOrReceived(long tick_MS, IODataViewType _MsgType, byte[] dataBuf, int dataOffset, int dataSize, string msg)
    {
      lock (this.m_SharedIOStateEventsList) {
        if (this.m_SharedIOStateEventsList.Count > C_MAX_EVENTS_IN_BUFS) this.m_SharedIOStateEventsList.RemoveRange(0, 50);
        // The payload is stored as hex text, so bytes 0x01 0x0A give 01-0A. For WaitAnswer calls,
        // dataSize carries the wait in ms and no bytes are formatted.
        string strMsg = (dataBuf == null || dataSize <= 0) ? null : System.BitConverter.ToString(dataBuf, dataOffset, dataSize);
        string strCopyMsg = String.IsNullOrEmpty(msg) ? null : String.Copy(msg);
        this.m_SharedIOStateEventsList.Add(new DataSendedOrReceivedEventArgs(tick_MS, _MsgType, dataSize, strMsg , strCopyMsg));
        System.Threading.Monitor.Pulse(this.m_SharedIOStateEventsList);//сообщаем в свой лупинг метод 
      }
    }//Report_DataSendedOrReceived
    //####################################
    void Report_TransactionComplete(long beginTrTick, long doneTrTick, SlaveDevice_v3 target, TransactionResult trResult, object trObj) {
      // Uses the same bounded queue as the other reporters, feeding the transaction reporter
      // thread. trObj is passed on as given: a data container or a HighPriorityTask.
      lock (this.m_SharedTrDoneEventsList) {
        if (this.m_SharedTrDoneEventsList.Count > C_MAX_EVENTS_IN_BUFS) this.m_SharedTrDoneEventsList.RemoveRange(0, 50);
        this.m_SharedTrDoneEventsList.Add(new TransactionCompletedEventArgs(target, beginTrTick, doneTrTick, trResult, trObj));
        System.Threading.Monitor.Pulse(this.m_SharedTrDoneEventsList);//сообщаем в свой лупинг метод 
      }
    }//Report_TransactionComplete
    #endregion
  }//UniversalMasterDevice
}//GALDELIX.DataIO
