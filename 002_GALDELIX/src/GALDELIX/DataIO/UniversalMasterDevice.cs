/*
 * Runs a polling master over one I/O channel, which is a serial port, an outgoing TCP connection
 * or an accepted incoming one. A dedicated scheduler thread mixes periodic auto-update reads of
 * registered slave devices with a FIFO queue of high-priority tasks. The Modbus TCP server side
 * turns each valid incoming request into such a task and writes the reply from the task's
 * completion callback. Threads exchange work through lock-guarded lists signalled with
 * Monitor.Pulse: a task queue, a command queue (add device, remove device, disconnect), and two
 * event queues that two reporter threads drain to raise the public events. Callers use
 * StartSheduler, then AddSlaveDevice_Begin, then BeginStopSheduler, then CheckStopped repeatedly
 * until it returns true; masters may be chained to share the start time of each scan.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using GALDELIX.IOChannels;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Dispose here only unlinks this instance from the chain of synchronised masters; threads are
    /// stopped through BeginStopSheduler and CheckStopped.
    /// </summary>
    internal class UniversalMasterDevice : VK_TcpSocket_BaseServer, IDisposable
    {
        #region CONST_PARAM
        /// <summary>
        /// Used as the receive timeout for each part of a Modbus TCP frame, as the argument to
        /// TryRestoreIOChannel, and as the response delay above which a send report wakes the
        /// reporter thread at once.
        /// </summary>
        const int C_DUALREPORT_CONCAT_INTERVAL_MS = 100;
        /// <summary>
        /// Event queues are capped: when a queue holds more than 200 entries, the oldest 100 are
        /// dropped before the next one is added. For example, 201 queued entries become 101, then
        /// 102 after the add.
        /// </summary>
        const int C_MAX_EVENTS_IN_BUFS = 200;
        /// <summary>
        /// Granularity of the OS sleep that the sleep helpers round to. It is also the shortest
        /// wait for which the task queue blocks, and the lag below which a follower master ignores
        /// drift.
        /// </summary>
        const int C_WindowsShedulerTick_MS = 10;
        /// <summary>
        /// Tag placed in Item1 of the Tuple command that removes one slave device (by positive ID)
        /// or all of them (ID -1).
        /// </summary>
        const string C_REMOVE_SLAVE_FROM_TASK_LIST = "REMOVE_SLAVE_FROM_TASK_LIST";
        /// <summary>
        /// Default length of a scan cycle: the idle phase after a pass ends at most this long after
        /// the pass started, unless a device asks for an earlier time.
        /// </summary>
        const int C_MAX_RESCAN_SLAVEDEVICES_LIST_MS = 3000;
        /// <summary>
        /// Lags larger than this between a follower and the sync master are not applied as measured
        /// but replaced by a fixed 833 ms correction.
        /// </summary>
        const int C_MAX_SYNCMASTER_MS = 2500;
        /// <summary>
        /// Initial sizes of the send and receive buffers that the scheduler thread allocates when
        /// it starts.
        /// </summary>
        const int C_DEFAULT_SNDBUFSIZE = 2048;
        const int C_DEFAULT_RCVBUFSIZE = 2048;
        #endregion
        #region MODBUS_TCP_PART
        private SortedList<UInt64, TransactionCompletedEventArgs> MbTcp_DoneTransactionsList =
            new SortedList<UInt64, TransactionCompletedEventArgs>();
        /// <summary>
        /// Completion callback handed to each gateway task; it runs on the transaction reporter
        /// thread and answers the TCP client that sent the request. Only tasks of type
        /// HPTask_TransactionFromTcpGateway whose Caller is a VK_TcpSocket_Common are handled. Done
        /// and ProtocolException send the device's answer frame as built by the task. NoAnswer
        /// turns the stored request into a Modbus exception reply. Every other result leaves the
        /// client without a reply.
        /// </summary>
        void TransactionDoneEventImpl_thrSafe(object sender, TransactionCompletedEventArgs args)
        {
            var tr = args.TrObject as HPTask_TransactionFromTcpGateway;
            if ((tr != null) && (tr.Caller is VK_TcpSocket_Common))
            {
                VK_TcpSocket_Common VK_TCP = (VK_TcpSocket_Common)tr.Caller;
                string s;
                if ((tr.LastTransactionResult == TransactionResult.Done) ||
                    (tr.LastTransactionResult == TransactionResult.ProtocolException))
                {
                    // The whole answer buffer is sent with a 1000 ms send timeout; any error text
                    // from the socket is ignored.
                    VK_TCP.SendData(tr.RawData_Answer, 0, tr.RawData_Answer.Length, 1000, out s);
                }
                else if (tr.LastTransactionResult == TransactionResult.NoAnswer)
                {
                    // Rewrites the request in place: the MBAP length becomes 3 (unit id, function
                    // code, exception code), and adding 128 to the function code sets the Modbus
                    // exception bit. Exception code 0x0B is the standard Modbus "gateway target
                    // device failed to respond". Only the first 9 bytes are sent: the 6-byte
                    // header plus those 3 bytes.
                    tr.RawData_Received[5] = 3;
                    tr.RawData_Received[7] += 128;
                    tr.RawData_Received[8] = 0x0B;
                    VK_TCP.SendData(tr.RawData_Received, 0, 9, 1000, out s);
                }
                lock (MbTcp_DoneTransactionsList)
                {
                }
            }
        }
        /// <summary>
        /// Looks up, under the shared-device lock, the first device that implements
        /// IModbusTCPSupport and has the given address. If that device is busy, the method returns
        /// null with _SlaveIsBusy set. It also returns null when the channel is not ready or no
        /// device matches; in those cases the flag stays false. Otherwise the device builds the
        /// task, which is queued for the scheduler and returned.
        /// </summary>
        public HighPriorityTask FindSlaveAndBeginRawTransaction_ThSafe(object caller, byte[] modbusTcpPacket, int dataSize, ushort deviceAddress, out bool _SlaveIsBusy)
        {
            HighPriorityTask tr = null;
            _SlaveIsBusy = false;
            IModbusTCPSupport dev = null;
            _SlaveIsBusy = false;

            if (this.M_ChannelReady == true)
            {
                lock (m_SharedSlaveDevs)
                {
                    for (int i = 0; i < m_SharedSlaveDevs.Count; i++)
                    {
                        // Only the first device with a matching address is considered; any later
                        // device with the same address is never chosen.
                        if ((m_SharedSlaveDevs[i] is IModbusTCPSupport) && (m_SharedSlaveDevs[i].Address == deviceAddress))
                        {
                            // A busy device stops the search without producing a task, so the
                            // caller can answer with a busy exception instead of a path error.
                            _SlaveIsBusy = m_SharedSlaveDevs[i].DeviceBusy;
                            if (_SlaveIsBusy)
                                break;
                            dev = (IModbusTCPSupport)m_SharedSlaveDevs[i];
                            break;
                        }
                    }
                }
                if (dev != null)
                {
                    tr = dev.GetModbusTcpTransactionTask(
                            caller,
                            TransactionDoneEventImpl_thrSafe,
                            modbusTcpPacket,
                            dataSize);
                }
            }
            if (tr != null)
            {
                // Queuing stamps the creation time and task ID and wakes the scheduler if it is
                // waiting for tasks.
                AddHighPriorityTask_NonCopy(tr);
            }
            return tr;
        }
        /// <summary>
        /// Serves one client socket of the base TCP server until that socket or listening is
        /// disabled. It reads a 6-byte MBAP header, checks it, reads the rest of the frame into the
        /// same buffer and hands the frame to a slave device. The 260-byte buffer fits the largest
        /// accepted frame: a length byte of 254 (0xFF is rejected) plus the 6 header bytes ends
        /// exactly at 260.
        /// </summary>
        protected override void WorkWithConnectionImpl(VK_TcpSocket_Common ioVKSocket)
        {
            string s;
            int rx_count, readCount;
            byte[] buf = new byte[256 + 4];
            bool slaveIsBusy = false;
            do
            {
                // Blocks up to 10 s for incoming data; zero means nothing arrived, and the loop
                // only rechecks its exit conditions.
                rx_count = ioVKSocket.WaitAnswer(true, 10000, out s);
                if (rx_count != 0)
                {
                    rx_count = ioVKSocket.ReceiveData(buf, 0, 6, C_DUALREPORT_CONCAT_INTERVAL_MS, out s);
                    // Bytes 2 and 3 are the Modbus protocol identifier and must be zero. Only byte
                    // 5 of the length field is used. Lengths 0 and 1 are too short to hold a unit
                    // id and a function code. A header that fails this check is simply consumed,
                    // and the next read starts after it.
                    if ((rx_count == 6) && (buf[2] == 0) && (buf[3] == 0) &&
                        (buf[5] != 0) && (buf[5] != 1) && (buf[5] != 0xFF))
                    {
                        readCount = ioVKSocket.ReceiveData(buf, 6, buf[5], C_DUALREPORT_CONCAT_INTERVAL_MS, out s);
                        // Byte 6 is the unit id, used as the device address; byte 7 is the
                        // function code. Codes of 128 and above already carry the exception bit
                        // and are rejected, as is 0.
                        if ((readCount == buf[5]) && (buf[7] > 0) && (buf[7] < 128))
                        {
                            // The frame size passed is 6 plus the body length. When a task is
                            // created, the reply is sent later by
                            // TransactionDoneEventImpl_thrSafe, not here.
                            HighPriorityTask tr = FindSlaveAndBeginRawTransaction_ThSafe(ioVKSocket, buf, rx_count + readCount, buf[6], out slaveIsBusy);
                            if ((slaveIsBusy == true) || (tr == null))
                            {
                                // Builds an immediate exception reply in the same way as the
                                // no-answer case. 0x0A is the standard Modbus "gateway path
                                // unavailable", used when no device or task was obtained; a busy
                                // device gets 0x0C instead.
                                buf[5] = 3;
                                buf[7] += 128;
                                buf[8] = slaveIsBusy == true ? (byte)0x0c : (byte)0x0A;
                                ioVKSocket.SendData(buf, 0, 9, 1000, out s);
                            }
                        }
                        else
                        {
                            // A short body or an invalid function code leaves the stream out of
                            // step, so all pending input is discarded before the next header is
                            // read.
                            ioVKSocket.ClearRxBuffer(out s);
                        }
                    }
                }
            }
            while ((ioVKSocket.ChannelReady) && (ioVKSocket.WorkEnable) && (mv_ListenEnable == true));
        }
        #endregion //MODBUS_TCP_PART
        #region DATA_VARS
        /// <summary>
        /// THREAD-SAFE
        /// </summary>
        public volatile int M_SlaveDeviceQuantity = 0;
        /// <summary>
        /// THREAD-SAFE
        /// </summary>
        public volatile IOChannelState M_IOChannelState = IOChannelState.Undefined;
        /// <summary>
        /// Written by the scheduler thread from the channel's IsConnected state; the gateway
        /// refuses to create tasks while it is false.
        /// </summary>
        public volatile bool M_ChannelReady = false;
        /// <summary>
        /// Set true at the start of each connection attempt and cleared only after the scheduler
        /// thread leaves its outer loop.
        /// </summary>
        public volatile bool M_MasterReady = false;
        /// <summary>
        /// Traffic counters are incremented only on the scheduler thread; other threads only read
        /// them.
        /// </summary>
        public volatile uint M_SendedPacketsCnt = 0;
        public volatile uint M_ReceivedPacketsCnt = 0;
        public volatile uint M_SendedBytesCnt = 0;
        public volatile uint M_ReceivedBytesCnt = 0;
        public volatile uint M_TryReconnectsCnt = 0;
        public volatile uint M_GoodReconnectsCnt = 0;
        public object Tag1 = null;
        /// <summary>
        /// Sizes used when the scheduler thread allocates its I/O buffers at start-up.
        /// </summary>
        int m_SndBufSize = C_DEFAULT_SNDBUFSIZE;
        int m_RcvBufSize = C_DEFAULT_RCVBUFSIZE;
        /// TryReconnect - время ожидания
        private volatile int mv_TryReconnectPeriod_MS = 10000;

        /// <summary>
        /// Scheduler thread; it runs MainWorkerThreadImpl and owns the channel and both I/O
        /// buffers.
        /// </summary>
        Thread m_IOShedulerThread = null;
        /// <summary>
        /// Reporter threads: one delivers channel and data events, the other delivers transaction
        /// begin and completion events.
        /// </summary>
        Thread m_IOStateReporterThread = null;
        Thread m_SlaveTrDoneReporterThread = null;
        /// <summary>
        /// Stop flag for the scheduler. It is checked between every blocking step and inside every
        /// sleep slice, so clearing it ends the current transaction early.
        /// </summary>
        volatile bool mv_IOShedulerDoWork = false;
        /// <summary>
        /// Stop flag for both reporter threads; they also stop delivering the rest of a batch once
        /// it is cleared.
        /// </summary>
        volatile bool mv_EventsSendersDoWork = false;
        /// <summary>
        /// Next slave device ID. It starts at 1 so that valid IDs are positive: removal ignores IDs
        /// of 0 or less, and -1 means remove all.
        /// </summary>
        int m_CntOfSlaveDeviceId = 1;
        /// <summary>
        /// FIFO of pending high-priority tasks, filled by AddHighPriorityTask_NonCopy and taken one
        /// at a time by the scheduler. Adding or removing a device also pulses it so that a
        /// scheduler waiting here wakes up and applies the command.
        /// </summary>
        List<object> m_SharedHighPriorityTaskList = new List<object>();
        /// <summary>
        /// Commands for the scheduler: a SlaveDevice_v3 to add, a Tuple&lt;String, Int32&gt; to
        /// remove, or a String that closes the channel. They are applied only during the idle phase
        /// between scans.
        /// </summary>
        List<object> m_SharedCommandsList = new List<object>();
        /// <summary>
        /// Channel-state and data events, in the order produced, for IOReporterThreadImpl.
        /// </summary>
        List<object> m_SharedIOStateEventsList = new List<object>();    
        /// <summary>
        /// Transaction begin and completion events for TransactionReporterThreadImpl.
        /// </summary>
        List<object> m_SharedTrBeginAndDoneEventsList = new List<object>();    
        
        /// <summary>
        /// Copy of the scheduler's private device list that the gateway threads can search under
        /// lock. The scheduler appends to and removes from both lists together, keeping the same
        /// order, and removal by ID relies on matching indexes.
        /// </summary>
        List<SlaveDevice_v3> m_SharedSlaveDevs = new List<SlaveDevice_v3>();
        /// <summary>
        /// Send and receive buffers used only by the scheduler thread. Tasks and devices write
        /// commands into the send buffer, and answers are read into the receive buffer.
        /// </summary>
        byte[] m_SndBufThr;
        byte[] m_RcvBufThr;
        /// <summary>
        /// Connection string given to the last StartSheduler call, returned by
        /// GetRemoteEndPointStr.
        /// </summary>
        string m_RemoteEndPointStr = null;
        
        /// <summary>
        /// Both ends of a link are always set together: SetParentMasterDevice and
        /// SetSecondMasterDevice call each other once and form a doubly linked chain.
        /// </summary>
        UniversalMasterDevice[] m_SyncDevicesList = new UniversalMasterDevice[2]; // [0 - parent; [1] - next;
        /// <summary>
        /// True when this master has no parent. The head of the chain publishes the start time of
        /// each scan, and followers measure their lag against it.
        /// </summary>
        volatile bool mv_ImSyncMaster = true; //Я - синхронизирую этот Мастер
        /// <summary>
        /// When true on a sync master, one queued task is served, without waiting, after every
        /// sub-group read inside a scan.
        /// </summary>
        volatile bool mv_EnableShortTransactionsWhenAutoUpdate = true;
        /// <summary>
        /// Incremented under the task-queue lock, so task IDs are unique per instance and the first
        /// one is 1.
        /// </summary>
        ulong m_globalHighProirityTaskCounter = 0;
        #endregion
        #region SHEDULER_MAIN_MATHODS
        /// <summary>
        /// THREAD-SAFE
        /// </summary>
        public volatile bool MbTcp_Return_TargetDeviceFailedToRespond_IfNoAnswer = true;
        
        /// <summary>
        /// Holds the listening channel only while WaitConnection blocks, so that BeginStopSheduler
        /// can close it and release the scheduler thread.
        /// </summary>
        TCP_IOChannel m_TcpIOChannelSrv;
        /// <summary>
        /// Raw Stopwatch timestamp taken when the global stopwatch was started.
        /// </summary>
        long m_StartPacketWatcherUtcTick = 0;
        /// <summary>
        /// Raw Stopwatch timestamp of the sync master's latest scan start. Another master in the
        /// chain writes it, and the scheduler reads it with VolatileRead.
        /// </summary>
        long mv_SyncMaster_LastAUTimeStamp = 0;
        /// <summary>
        /// Created on the first start of the scheduler thread and kept across reconnects and
        /// restarts; every tick in the reports is its ElapsedMilliseconds.
        /// </summary>
        Stopwatch hpet_watcher_global = null; //startwatch тиков жизни сервера и таймстамп

        /// <summary>
        /// Sleeps in 100 ms slices and returns early once the stop flag is cleared. A remainder of
        /// up to 10 ms becomes one 10 ms sleep. A larger remainder that is a multiple of 10 is
        /// slept as is; any other is slept with a full 10 ms added. For example, 255 ms gives two
        /// 100 ms slices and then 55 + 10 = 65 ms; 7 ms gives 10 ms. Returns whether work should go
        /// on.
        /// </summary>
        private bool MakeSleep_Fine10ms(int time_ms)
        {
            int fullSlices = time_ms / 100;
            int remainder = time_ms % 100;
            while ((fullSlices-- > 0) && (mv_IOShedulerDoWork == true))
            {
                Thread.Sleep(100);
            }
            if ((mv_IOShedulerDoWork == true) && (remainder != 0))
            {
                if (remainder > C_WindowsShedulerTick_MS)
                {
                    Thread.Sleep(remainder + (remainder % C_WindowsShedulerTick_MS == 0 ? 0 : C_WindowsShedulerTick_MS));
                }
                else
                {
                    Thread.Sleep(C_WindowsShedulerTick_MS);
                }
            }
            return mv_IOShedulerDoWork;
        }
        /// <summary>
        /// Precise sleep measured against the global stopwatch. It sleeps in 200 ms slices, then in
        /// whole 10 ms ticks of the remainder, then yields and spins until time_ms have passed
        /// since entry. For example, 435 ms gives two 200 ms sleeps, then 30 ms, then spinning for
        /// about 5 ms. When time_ms is an exact multiple of 200, the spin step is skipped.
        /// </summary>
        private bool MakeSleep_Fine_1ms(int time_ms, ref Stopwatch hpet_watcher_global)
        {
            long begin_ms = hpet_watcher_global.ElapsedMilliseconds;
            long end_ms = begin_ms + time_ms;
            int fullSlices = time_ms / 200;
            int remainder = time_ms % 200;
            while ((fullSlices-- > 0) && (mv_IOShedulerDoWork == true))
            {
                Thread.Sleep(200);
            }
            if ((mv_IOShedulerDoWork == true) && (remainder != 0))
            {
                int tickRemainder;
                int ticks = Math.DivRem(remainder, C_WindowsShedulerTick_MS, out tickRemainder);
                if (ticks > 0)
                {
                    Thread.Sleep(ticks * C_WindowsShedulerTick_MS);
                }
                // The end time comes from the stopwatch, so if the sleeps above overslept, this
                // loop does not run at all.
                while (end_ms - hpet_watcher_global.ElapsedMilliseconds > 0)
                {
                    Thread.Sleep(0);
                    Thread.SpinWait(1000);
                }
            }
            return mv_IOShedulerDoWork;
        }
        /// <summary>
        /// Takes the oldest queued task and runs all of its stages on the channel, reporting
        /// progress and completion. If the queue is empty and the wait is at least 10 ms, it waits
        /// on the queue until pulsed or timed out. A wait of 0 never blocks, which lets the scan
        /// loop serve at most one task between reads without losing time. Returns the last error
        /// text from the channel, or null when no task ran.
        /// </summary>
        private string GetAndProcessHighPriorityTransaction(int maxWaitNewTaskTime_MS, ref Stopwatch hpet_watcher_global, ref Stopwatch hpet_watcher_packet_to_packet, VK_IOchannel iIOChannel)
        {
            string rxAnsTxt = null;
            object trObj = null;
            int taskQ_LeftAfterRemove_Q = 0;
            lock (m_SharedHighPriorityTaskList)
            {
                if (m_SharedHighPriorityTaskList.Count > 0)
                {
                    trObj = m_SharedHighPriorityTaskList[0];
                    m_SharedHighPriorityTaskList.RemoveAt(0);
                }
                else
                {
                    if (maxWaitNewTaskTime_MS >= C_WindowsShedulerTick_MS)
                    {
                        // Monitor.Wait releases the queue lock while waiting and takes it back
                        // before returning. A pulse sent for a device command leaves the queue
                        // empty, so the method returns at once and the idle loop gets to its
                        // command handling.
                        if (Monitor.Wait(m_SharedHighPriorityTaskList, maxWaitNewTaskTime_MS) == true)
                        {
                            lock (m_SharedHighPriorityTaskList)
                            {
                                if (m_SharedHighPriorityTaskList.Count > 0)
                                {
                                    trObj = m_SharedHighPriorityTaskList[0];
                                    m_SharedHighPriorityTaskList.RemoveAt(0);
                                }
                            }
                        }
                    }
                }
                // The number of tasks still waiting is stored on the task being run.
                taskQ_LeftAfterRemove_Q = m_SharedHighPriorityTaskList.Count;
            }
            // On a timeout trObj is still null, so the method returns without running anything.
            if (trObj is HighPriorityTask)
            {
                HighPriorityTask hp = (HighPriorityTask)trObj;
                hp.Progress100 = 0;
                hp.TaskQuantity_WaitInQueue = taskQ_LeftAfterRemove_Q;
                #region SERVER_TIME_OUT_CANCELING
                if (Stopwatch.Frequency != 0)
                {
                    // Age in seconds since the task was queued, taken from raw timestamps. With a
                    // frequency of 10,000,000, a difference of 25,000,000 is 2.5 s, which exceeds
                    // a 2 s lifetime and fails the task with TaskLifeTimeout.
                    double serverLife = ((double)(Stopwatch.GetTimestamp() - hp.CreateTaskTS)) / Stopwatch.Frequency;
                    if (serverLife > hp.TaskMaxTimeToLife_Sec)
                    {
                        hp.LastTrResultTxt = String.Format("Время жизни ({0:N3} сек) задания №{1} истекло", hp.TaskMaxTimeToLife_Sec, hp.TaskID);
                        hp.LastTransactionResult = TransactionResult.TaskLifeTimeout;
                        // While stopping, an expired task is dropped without any report.
                        if (mv_IOShedulerDoWork == true)
                        {
                            long tick_ms = hpet_watcher_global.ElapsedMilliseconds;
                            // The device stores the finished task before the completion event is
                            // queued, so listeners see the device already updated.
                            hp.TaskSource.LoadCompletedHighPriorityTask_TSAFE(hp);
                            Report_TransactionComplete(tick_ms, tick_ms, hp.TaskSource, hp.LastTransactionResult, hp);
                            Report_DataSendedOrReceived(tick_ms, IODataViewType.Message, null, 0, 0, hp.LastTrResultTxt);
                        }
                        return rxAnsTxt;
                    }
                }
                #endregion
                #region PROCESS_TRANSACTION
                // doneStageNumber is owned by the task: WriteCommandToSndBuf and ProcessAnswer
                // advance it by reference. A negative value, a negative packet size, cancellation
                // or a stop request ends the stage loop.
                int doneStageNumber = 0;
                int rcvSize, sendPacketSize, waitAnswerMaxTime_ms, minResponseShift_ms;
                int readReamind;
                int tickDelta_ms;
                long beginTrAu_MS;
                beginTrAu_MS = hpet_watcher_global.ElapsedMilliseconds;
                Int32? maxTransactions = hp.MaxTransactionsCount;
                String msg = maxTransactions.HasValue ?
                    String.Format("Групповая транзакция №{0} (операций: {1}) начата", hp.TaskID, maxTransactions.Value) :
                    String.Format("Групповая транзакция №{0} начата", hp.TaskID);
                Report_DataSendedOrReceived(beginTrAu_MS, IODataViewType.Message, null, 0, 0, msg);
                // The result is reset so that a stage producing no packet does not keep a result
                // from an earlier run.
                hp.LastTransactionResult = TransactionResult.Undefined;
                Report_TransactionBegin(beginTrAu_MS, hp.TaskSource, hp);
                do
                {
                    // The task writes the next command into the send buffer. It also returns the
                    // answer timeout, the size of the first answer block to read, and the message
                    // text for the report.
                    sendPacketSize = hp.WriteCommandToSndBuf(hpet_watcher_global.ElapsedMilliseconds, ref doneStageNumber, m_SndBufThr, out waitAnswerMaxTime_ms, out readReamind, out msg);
                    if (sendPacketSize > 0)
                    {
                        // Keeps the device's minimum gap since the last answer. For example, with
                        // a 50 ms interval and 20 ms already passed, it sleeps 30 ms.
                        tickDelta_ms = (int)(hp.TaskSource.IOTimings.PacketToPacketInterval_MS - hpet_watcher_packet_to_packet.ElapsedMilliseconds);
                        if (tickDelta_ms > 0)
                        {
                            MakeSleep_Fine_1ms(tickDelta_ms, ref hpet_watcher_global);
                        }
                        Int32 txCnt = 0;
                        #region PREAMBULA_If needed
                        if (mv_IOShedulerDoWork == true)
                        {
                            if (hp.TaskSource.PreambleByte.HasValue)
                            {
                                // The preamble byte is placed just after the command in the send
                                // buffer and sent alone, so the command bytes are left untouched.
                                // The buffer therefore needs one byte more than the packet. The
                                // device's preamble interval follows before the command is sent.
                                m_SndBufThr[sendPacketSize] = hp.TaskSource.PreambleByte.Value;
                                txCnt = iIOChannel.Send(m_SndBufThr, sendPacketSize, 1, 0, out rxAnsTxt);
                                M_SendedPacketsCnt++;
                                M_SendedBytesCnt++;
                                Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.SendedData, m_SndBufThr, sendPacketSize, txCnt, "Преамбула отправлена", false);
                                MakeSleep_Fine_1ms(hp.TaskSource.PreambleInterval_MS, ref hpet_watcher_global);
                            }
                        }
                        #endregion PREAMBULA_If needed
                        rcvSize = 0;
                        txCnt = 0;
                        if (mv_IOShedulerDoWork == true && iIOChannel.IsConnected == true)
                        {
                            if (maxTransactions.HasValue)
                            {
                                // Progress is a truncated percentage. For example, stage 3 of 8
                                // gives 3 * 100 / 8 = 37.5, reported as 37.
                                if ((doneStageNumber < maxTransactions.Value) && (maxTransactions.Value > 0))
                                {
                                    int p = (int)((float)doneStageNumber * 100 / maxTransactions.Value);
                                    if ((p >= 0) && (p <= 100))
                                    {
                                        hp.Progress100 = p;
                                        // No buffer is passed, so no hex text is built; the
                                        // percentage travels in the size field.
                                        Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.Message, null, 0, p, msg, false);
                                    }
                                }
                            }
                            // Stale input is discarded before sending, so that whatever is read
                            // next belongs to this request.
                            iIOChannel.ClearRxBuffer();
                            long beginTxAu_MS = hpet_watcher_global.ElapsedMilliseconds;
                            txCnt = iIOChannel.Send(m_SndBufThr, 0, sendPacketSize, 0, out rxAnsTxt);
                            M_SendedPacketsCnt++;
                            M_SendedBytesCnt += (uint)txCnt;
                            long txTime = hpet_watcher_global.ElapsedMilliseconds - beginTxAu_MS;
                            // Earliest time an answer can arrive: the device's processing time
                            // plus the channel's transfer delay once out and once back. For
                            // example, 20 + 5 + 5 = 30 ms.
                            minResponseShift_ms = hp.TaskSource.IOTimings.MinimumTimeToProcessRequest_MS + iIOChannel.MinDataTransferDelay_MS + iIOChannel.MinDataTransferDelay_MS;
                            // The reporter is woken at once only when the answer is expected after
                            // more than 100 ms. A faster exchange leaves the send report queued
                            // until the receive report pulses.
                            Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.SendedData, m_SndBufThr, 0, txCnt, msg, minResponseShift_ms > C_DUALREPORT_CONCAT_INTERVAL_MS);
                            // Only a complete send with no error text goes on to the answer phase;
                            // otherwise no result is recorded for this pass.
                            if ((txCnt == sendPacketSize) && (String.IsNullOrEmpty(rxAnsTxt) == true))
                            {
                                if (minResponseShift_ms > 0)
                                {
                                    MakeSleep_Fine_1ms(minResponseShift_ms, ref hpet_watcher_global);
                                }
                                if (mv_IOShedulerDoWork == true)
                                {
                                    // A first-block size of 0 means no answer is expected;
                                    // ProcessAnswer then sees a received size of 0.
                                    if (readReamind > 0)
                                    {
                                        Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.WaitAnswer, null, 0, waitAnswerMaxTime_ms, null);
                                        rcvSize = 0;
                                        // Waits up to the task's timeout for input; a positive
                                        // count means data is available to read.
                                        int rxCnt = iIOChannel.WaitAnswer(false, waitAnswerMaxTime_ms, out rxAnsTxt);
                                        if (mv_IOShedulerDoWork == true && rxCnt > 0)
                                        {
                                            // Reads exactly the first block. The task then works
                                            // out from it how many bytes remain, and they are
                                            // appended after it. For example, a 5-byte first block
                                            // that announces 20 more gives a received size of 25.
                                            rxCnt = iIOChannel.ReceiveNext(m_RcvBufThr, 0, readReamind, 0, out rxAnsTxt);
                                            if (mv_IOShedulerDoWork == true && rxCnt == readReamind)
                                            {
                                                rcvSize = rxCnt;
                                                Int32 tmp = hp.GetLastDataBlockSize(doneStageNumber, m_SndBufThr, m_RcvBufThr, rxCnt);
                                                if (tmp > 0)
                                                {
                                                    rxCnt = iIOChannel.ReceiveNext(m_RcvBufThr, rxCnt, tmp, 0, out rxAnsTxt);
                                                    rcvSize += rxCnt;
                                                }
                                            }
                                            // Counters and the packet-gap stopwatch are updated
                                            // whenever any input arrived, even if the first block
                                            // was short and the received size stays 0.
                                            M_ReceivedPacketsCnt++;
                                            M_ReceivedBytesCnt += (uint)rcvSize;
                                            hpet_watcher_packet_to_packet.Restart();
                                            Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.ReceivedData, m_RcvBufThr, 0, rcvSize, rxAnsTxt);
                                        }
                                    }
                                }
                                // ProcessAnswer judges the answer and may move doneStageNumber on
                                // or make it negative to finish the task.
                                hp.LastTransactionResult = hp.ProcessAnswer(hpet_watcher_global.ElapsedMilliseconds, ref doneStageNumber, m_SndBufThr, txCnt, m_RcvBufThr, rcvSize);
                                // A channel that is no longer connected turns any other result
                                // into ChannelNotReady, so the device state shows the link
                                // failure.
                                if ((iIOChannel.ConnectionState != ConnectionStateEnum.Connected) && 
                                    (hp.LastTransactionResult != TransactionResult.ChannelNotReady))
                                {
                                    hp.LastTransactionResult = TransactionResult.ChannelNotReady;
                                }
                                hp.TaskSource.UpdateDeviceState_ByTrResult(hp.LastTransactionResult, iIOChannel.ConnectionState == ConnectionStateEnum.Connected);
                            }
                            else
                            {
                                // After a failed or partial send, a send that returned in under 10
                                // ms is followed by a 10 ms pause so that the loop cannot spin.
                                // The gap stopwatch restarts only if some bytes went out.
                                if (txCnt > 0)
                                {
                                    if (txTime < 10)
                                    {
                                        MakeSleep_Fine10ms(C_WindowsShedulerTick_MS);
                                    }
                                    hpet_watcher_packet_to_packet.Restart();
                                }
                            }
                        }
                        else
                        {
                            // Stopping or a lost connection ends the task at once with
                            // ChannelNotReady.
                            hp.LastTransactionResult = TransactionResult.ChannelNotReady;
                            hp.TaskSource.UpdateDeviceState_ByTrResult(hp.LastTransactionResult, false);
                            break;
                        }
                    }
                    else
                    {
                        // A packet size of 0 skips the send for this pass; a negative size marks a
                        // ServerError and ends the loop through its condition.
                        if (sendPacketSize < 0)
                        {
                            hp.LastTransactionResult = TransactionResult.ServerError;
                        }
                        if ((iIOChannel.ConnectionState != ConnectionStateEnum.Connected) && 
                            (hp.LastTransactionResult != TransactionResult.ChannelNotReady))
                        {
                            hp.LastTransactionResult = TransactionResult.ChannelNotReady;
                        }
                        hp.TaskSource.UpdateDeviceState_ByTrResult(hp.LastTransactionResult, iIOChannel.ConnectionState == ConnectionStateEnum.Connected);
                    }
                }
                while (mv_IOShedulerDoWork == true && hp.TaskWorkEnabled == true && doneStageNumber >= 0 && sendPacketSize >= 0);
                // Completion is reported only while running; a task interrupted by a stop is
                // dropped without a report.
                if (mv_IOShedulerDoWork == true)
                {
                    long tick_ms = hpet_watcher_global.ElapsedMilliseconds;
                    // Cancellation overrides whatever result the last stage produced.
                    if (hp.TaskWorkEnabled == false)
                    {
                        hp.LastTransactionResult = TransactionResult.Cancelled;
                        hp.LastTrResultTxt = "Отменено";
                    }
                    hp.TaskSource.LoadCompletedHighPriorityTask_TSAFE(hp);
                    Report_TransactionComplete(beginTrAu_MS, tick_ms, hp.TaskSource, hp.LastTransactionResult, hp);
                    msg = String.Format("Групповая транзакция №{0} завершена за {1} мс", hp.TaskID, tick_ms - beginTrAu_MS);
                    // No buffer is passed here either; the size field, which carries the progress
                    // percent above, holds 100.
                    Report_DataSendedOrReceived(tick_ms, IODataViewType.Message, null, C_DUALREPORT_CONCAT_INTERVAL_MS, C_DUALREPORT_CONCAT_INTERVAL_MS, msg);
                }
                #endregion
            }
            return rxAnsTxt;
        }
        /// <summary>
        /// Runs one auto-update exchange for a packet that MakeADU_ForUpdateObject has already
        /// written into the send buffer. It keeps the packet gap, sends the optional preamble and
        /// then the packet, and reads the answer in two blocks. The data is then loaded into
        /// dataStorage under that object's lock, and the device state is updated. The caller reads
        /// the outcome back from the storage object. Returns the last error text from the channel.
        /// </summary>
        private string RunAutoUpdateTransaction(VK_IOchannel iIOChannel, SlaveDevice_v3 slaveDevice,
            ref Stopwatch hpet_watcher_global, ref Stopwatch hpet_watcher_packet_to_packet,            
            Int32 aduSize, Int32 maxWaitAnswer_MS, Int32 firstAnswerBlockSize,
            object dataStorage)
        {
            long begin_ms = hpet_watcher_global.ElapsedMilliseconds;
            int tickDelta_ms;
            // The packet gap is kept exactly as for high-priority tasks.
            if (hpet_watcher_packet_to_packet.ElapsedMilliseconds < slaveDevice.IOTimings.PacketToPacketInterval_MS)
            {
                tickDelta_ms = (int)(slaveDevice.IOTimings.PacketToPacketInterval_MS - hpet_watcher_packet_to_packet.ElapsedMilliseconds);
                MakeSleep_Fine_1ms(tickDelta_ms, ref hpet_watcher_global);
            }
            #region SEND_PACKET
            String txAnsTxt = null;
			int txCnt = 0;
            // The preamble byte goes after the packet in the buffer and is sent alone; unlike the
            // task path, it is not reported.
            if (slaveDevice.PreambleByte.HasValue)
            {
                m_SndBufThr[aduSize] = slaveDevice.PreambleByte.Value;
                txCnt = iIOChannel.Send(m_SndBufThr, aduSize, 1, 0, out txAnsTxt);
                M_SendedPacketsCnt++; M_SendedBytesCnt++;
                MakeSleep_Fine_1ms(slaveDevice.PreambleInterval_MS, ref hpet_watcher_global);
            }
            TransactionResult trRes = TransactionResult.Undefined;
            int rxCnt = 0;
            int rc;
			// The preamble byte is not counted as part of the packet sent.
			txCnt = 0;
            if (mv_IOShedulerDoWork == true)
            {
                iIOChannel.ClearRxBuffer();
                long tx_begin_ms = hpet_watcher_global.ElapsedMilliseconds;
                iIOChannel.ClearRxBuffer();
                txCnt = iIOChannel.Send(m_SndBufThr, 0, aduSize, 0, out txAnsTxt);
                M_SendedPacketsCnt++;
                M_SendedBytesCnt += (uint)txCnt;
                long txTime = hpet_watcher_global.ElapsedMilliseconds - tx_begin_ms;
                Int32 minResponseShift_ms = slaveDevice.IOTimings.MinimumTimeToProcessRequest_MS + iIOChannel.MinDataTransferDelay_MS + iIOChannel.MinDataTransferDelay_MS;
                Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.SendedData, m_SndBufThr, 0, txCnt, txAnsTxt, minResponseShift_ms > C_DUALREPORT_CONCAT_INTERVAL_MS);
                if ((txCnt == aduSize) && (String.IsNullOrEmpty(txAnsTxt) == true))
                {
                    if (minResponseShift_ms > 0)
                    {
                        MakeSleep_Fine_1ms(minResponseShift_ms, ref hpet_watcher_global);
                    }
                    if (mv_IOShedulerDoWork == true)
                    {
                        // A first-block size of 0 means no answer is read, and
                        // LoadDataFromBuf_TSAFE is told that no answer was expected.
                        if (firstAnswerBlockSize > 0)
                        {
                            Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.WaitAnswer, null, 0, maxWaitAnswer_MS, null);
                            rc = iIOChannel.WaitAnswer(false, maxWaitAnswer_MS, out txAnsTxt);
                            if (mv_IOShedulerDoWork == true && rc > 0)
                            {
                                // As in the task path, the device computes the size of the rest of
                                // the answer from the first block, and the rest is appended.
                                rc = iIOChannel.ReceiveNext(m_RcvBufThr, 0, firstAnswerBlockSize, 0, out txAnsTxt);
                                if (mv_IOShedulerDoWork == true && rc == firstAnswerBlockSize)
                                {
                                    rxCnt = rc;
                                    Int32 tmp = slaveDevice.GetLastDataBlockSize_TSAFE(m_SndBufThr, m_RcvBufThr, rc);
                                    if (tmp > 0)
                                    {
                                        rc = iIOChannel.ReceiveNext(m_RcvBufThr, rc, tmp, 0, out txAnsTxt);
                                        rxCnt += rc;
                                    }
                                }
                                M_ReceivedPacketsCnt++;
                                M_ReceivedBytesCnt += (uint)rxCnt;
                                hpet_watcher_packet_to_packet.Restart();
                                Report_DataSendedOrReceived(hpet_watcher_global.ElapsedMilliseconds, IODataViewType.ReceivedData, m_RcvBufThr, 0, rxCnt, txAnsTxt);
                            }
                        }
                    }
                }
                else
                {
                    // After a failed send that returned in under 10 ms, a 10 ms pause keeps the
                    // scan loop from spinning.
                    if (txCnt > 0)
                    {
                        if (txTime < 10)
                        {
                            MakeSleep_Fine10ms(C_WindowsShedulerTick_MS);
                        }
                        hpet_watcher_packet_to_packet.Restart();
                    }
                }
				// The storage is loaded even after a failed send or a missing answer, with the
				// counts that were reached, so the device records a result for every exchange made
				// while running.
				long ticks = hpet_watcher_global.ElapsedMilliseconds;
                lock (dataStorage)
                {
                    trRes = slaveDevice.LoadDataFromBuf_TSAFE(dataStorage, ticks, m_SndBufThr, txCnt, firstAnswerBlockSize == 0 ? false : true, m_RcvBufThr, rxCnt);
                }
				// A dropped connection overrides the result, so the device is marked as
				// unreachable rather than as having answered badly.
				if ((iIOChannel.ConnectionState != ConnectionStateEnum.Connected) && (trRes != TransactionResult.ChannelNotReady))
				{
					trRes = TransactionResult.ChannelNotReady;
				}
				slaveDevice.UpdateDeviceState_ByTrResult(trRes, iIOChannel.ConnectionState == ConnectionStateEnum.Connected);
            }
            #endregion
            return txAnsTxt;
        }
        #endregion

        #region REPORT_EVENTS
        /// <summary>
        /// Publishes the new state in M_IOChannelState at once for polling readers, then queues the
        /// event and wakes the IO reporter.
        /// </summary>
        private void Report_IOChannelStateChanged(long tick_MS, IOChannelState iOChannelState, string remoteEndPointStr, IOChannelType chType)
        {
            IOChannelStateChangedEventArgs a =
                new IOChannelStateChangedEventArgs(tick_MS, iOChannelState,
                    String.IsNullOrEmpty(remoteEndPointStr) == true ?
                        null : String.Copy(remoteEndPointStr),
                    chType);
            M_IOChannelState = iOChannelState;
            lock (m_SharedIOStateEventsList)
            {
                if (m_SharedIOStateEventsList.Count > C_MAX_EVENTS_IN_BUFS)
                {
                    m_SharedIOStateEventsList.RemoveRange(0, 100);
                }
                m_SharedIOStateEventsList.Add(a);
                Monitor.Pulse(m_SharedIOStateEventsList);
            }
        }
        /// <summary>
        /// Queues a traffic or message event. The data is turned into hyphen-separated hex by
        /// BitConverter.ToString, or left null when there is no buffer or the size is 0 or less.
        /// With withPulse false, the event waits for a later pulse or for the reporter's 5 s wait
        /// to end.
        /// </summary>
        private void Report_DataSendedOrReceived(long tick_MS, IODataViewType _MsgType, Byte[] dataBuf, Int32 dataOffset, Int32 dataSize, string msg, bool withPulse=true)
        {
            String s = dataBuf == null || dataSize <= 0 ? null :
                BitConverter.ToString(dataBuf, dataOffset, dataSize);
            String msg2 = String.IsNullOrEmpty(msg) == true ? null : String.Copy(msg);
            DataSendedOrReceivedEventArgs a =
                new DataSendedOrReceivedEventArgs(tick_MS, _MsgType, dataSize, s, msg2);
            lock (m_SharedIOStateEventsList)
            {
                if (m_SharedIOStateEventsList.Count > C_MAX_EVENTS_IN_BUFS)
                {
                    m_SharedIOStateEventsList.RemoveRange(0, 100);
                }
                m_SharedIOStateEventsList.Add(a);
                if (withPulse == true)
                {
                    Monitor.Pulse(m_SharedIOStateEventsList);
                }

            }
        }
        /// <summary>
        /// Transaction begin events share one queue with completion events, so listeners get begin
        /// and end in the order they happened.
        /// </summary>
        private void Report_TransactionBegin(long beginTrTick, SlaveDevice_v3 target, object trObj)
        {
            TransactionBeginEventArgs a =
                new TransactionBeginEventArgs(target, beginTrTick, trObj);
            lock (m_SharedTrBeginAndDoneEventsList)
            {
                if (m_SharedTrBeginAndDoneEventsList.Count > C_MAX_EVENTS_IN_BUFS)
                {
                    m_SharedTrBeginAndDoneEventsList.RemoveRange(0, 100);
                }
                m_SharedTrBeginAndDoneEventsList.Add(a);
                Monitor.Pulse(m_SharedTrBeginAndDoneEventsList);
            }
        }
        /// <summary>
        /// Used for high-priority tasks and for groups polled one at a time; the task or group
        /// object is passed on as TrObject.
        /// </summary>
        private void Report_TransactionComplete(long beginTrTick, long doneTrTick, SlaveDevice_v3 target, TransactionResult trResult, object trObj)
        {
            TransactionCompletedEventArgs a =
                new TransactionCompletedEventArgs(target, beginTrTick, doneTrTick, trResult, trObj);
            lock (m_SharedTrBeginAndDoneEventsList)
            {
                if (m_SharedTrBeginAndDoneEventsList.Count > C_MAX_EVENTS_IN_BUFS)
                {
                    m_SharedTrBeginAndDoneEventsList.RemoveRange(0, 100);
                }
                m_SharedTrBeginAndDoneEventsList.Add(a);
                Monitor.Pulse(m_SharedTrBeginAndDoneEventsList);
            }
        }
        /// <summary>
        /// Reports the end of a whole auto-update pass for one device, including the wall-clock
        /// time when it ended.
        /// </summary>
        private void Report_AUTransactionComplete(long beginTrTick, long doneTrTick, DateTime _LastUpdatedEndTime, SlaveDevice_v3 target, TransactionResult trResult)
        {
            AUTransactionCompletedEventArgs a =
                new AUTransactionCompletedEventArgs(target, beginTrTick, doneTrTick, _LastUpdatedEndTime, trResult);
            lock (m_SharedTrBeginAndDoneEventsList)
            {
                if (m_SharedTrBeginAndDoneEventsList.Count > C_MAX_EVENTS_IN_BUFS)
                {
                    m_SharedTrBeginAndDoneEventsList.RemoveRange(0, 100);
                }
                m_SharedTrBeginAndDoneEventsList.Add(a);
                Monitor.Pulse(m_SharedTrBeginAndDoneEventsList);
            }
        }
        #endregion
        #region Two_Master_Integration_Functions
        /// <summary>
        /// Links the given master as this one's parent and asks it to take this one as its next
        /// master. The reference check stops the two setters from calling each other more than
        /// once. A master without a parent becomes sync master. Passing null detaches only this
        /// side of the link.
        /// </summary>
        public void SetParentMasterDevice(UniversalMasterDevice mdevRef)
        {
            bool b = mv_ImSyncMaster;
            lock (m_SyncDevicesList)
            {
                if (object.ReferenceEquals(m_SyncDevicesList[0], mdevRef) == false)
                {
                    m_SyncDevicesList[0] = mdevRef;
                    if (mdevRef != null)
                        mdevRef.SetSecondMasterDevice(this);
                }
                b = mdevRef == null;
            }
            mv_ImSyncMaster = b;
        }
        /// <summary>
        /// Sets the next master in the chain and makes this one its parent; null only clears this
        /// side.
        /// </summary>
        public void SetSecondMasterDevice(UniversalMasterDevice mdevRef)
        {
            lock (m_SyncDevicesList)
            {
                if (object.ReferenceEquals(m_SyncDevicesList[1], mdevRef) == false)
                {
                    m_SyncDevicesList[1] = mdevRef;
                    if (mdevRef != null)
                        mdevRef.SetParentMasterDevice(this);
                }
            }
        }

        /// <summary>
        /// Sent by the sync master at the start of every scan and passed down the chain. Each
        /// master that has a parent stores the timestamp; the head only forwards it. The next
        /// master is called after this instance's lock is released, so no two chain locks are held
        /// at once.
        /// </summary>
        public void UpdateTimeStamp_BeginRead_AUVars(long globalTick)
        {
            UniversalMasterDevice next;
            lock (m_SyncDevicesList)
            {
                next = m_SyncDevicesList[1];
                if (m_SyncDevicesList[0] != null)
                {
                    Thread.VolatileWrite(ref mv_SyncMaster_LastAUTimeStamp, globalTick);
                }
            }
            if (next != null)
            {
                next.UpdateTimeStamp_BeginRead_AUVars(globalTick);
            }
        }
        #endregion
        /// <summary>
        /// Scheduler thread body. The outer loop creates or restores the channel. While the channel
        /// stays connected, the inner loop runs scan passes: for each device it reads the due
        /// auto-update sub-groups and any due polled group, then serves one queued task. An idle
        /// phase follows until the next scan time; it serves tasks as they arrive and applies
        /// device commands. When the channel drops or an exception occurs, the channel is closed
        /// and disconnection is reported, and the outer loop tries again until stopped.
        /// </summary>
        private void MainWorkerThreadImpl(object startData)
        {
            IOChannelConnectionProps connProp = startData as IOChannelConnectionProps;

            List<AutoUpdatingGroup> auGroups = new List<AutoUpdatingGroup>();
            List<SubGroupReadTask> subGroups = new List<SubGroupReadTask>();
            m_SndBufThr = new byte[m_SndBufSize];
            m_RcvBufThr = new byte[m_RcvBufSize];
            // Stopwatch time at which the idle phase ends and the next scan pass starts.
            long beginRead_autoUpdate = -1;

            // The scheduler's own device list. It is changed only here, when commands are applied,
            // and so needs no lock while scanning.
            List<SlaveDevice_v3> deviceList = new List<SlaveDevice_v3>();

            // The global stopwatch survives a restart of the scheduler thread, so tick values stay
            // increasing for the life of the instance.
            if (hpet_watcher_global == null)
            {
                hpet_watcher_global = Stopwatch.StartNew();
                Thread.VolatileWrite(ref m_StartPacketWatcherUtcTick, Stopwatch.GetTimestamp());
            }
            List<Object> disposeList = new List<Object>();
            // The channel object is kept across outer passes; after it is closed in finally, the
            // next pass reconnects it rather than creating a new one, unless the thread is
            // stopping.
            VK_IOchannel iIOChannel = null;
            IOChannelType lastChType = IOChannelType.Undefined;
            do
            {
                // A new gap stopwatch for each connection attempt, so the first packet after a
                // reconnect is not delayed.
                Stopwatch hpet_watcher_packet_to_packet = Stopwatch.StartNew();

                string err = String.Empty;
                string connStr = String.Empty;
                int sleepValue, sleepNext;
                int rxCnt = 0;
                string msg = null;
                try
                {
                    M_MasterReady = true;
                    connStr = connProp.ConnectionStr;
                    if (String.IsNullOrEmpty(connStr) == false)
                    {
                        if (connProp.IsIncomingConnection == true)
                        {
                            // The waiting or connecting state is reported before the channel
                            // exists, with the channel type of the previous connection (Undefined
                            // the first time).
                            Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.WaitConnection, connProp.ConnectionStr, lastChType);
                        }
                        else
                        {
                            Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.BeginConnect, connProp.ConnectionStr, lastChType);
                        }
                    }
                    if ((iIOChannel == null) && (String.IsNullOrEmpty(connStr) == false))
                    {
                        #region CREATE_IO_CHANNEL

                        // The serial parser and one TCP parser both try the connection string.
                        // Whichever recognises it returns a channel, and msg keeps the text of the
                        // last attempt.
                        DirectSerialPort_IOChannel serialChannel = DirectSerialPort_IOChannel.TryCreateFromConnectionString(connProp.ConnectionStr, out msg);
                        TCP_IOChannel  tcpClientChannel = null;
                        TCP_IOChannel tcpIncomingChannel = null;
                        if (connProp.IsIncomingConnection == true)
                        {
                            tcpIncomingChannel = TCP_IOChannel.TryCreateFromConnectionString(connProp.ConnectionStr, out msg);
                        }
                        else
                        {
                            tcpClientChannel = TCP_IOChannel.TryCreateFromConnectionString(connProp.ConnectionStr, out msg);
                        }
                        if (serialChannel != null)
                        {
                            iIOChannel = serialChannel;
                            msg = serialChannel.Connect(connProp.ConnectionStr);
                        }
                        if (tcpIncomingChannel != null)
                        {
                            // WaitConnection blocks until a client connects or the listener is
                            // closed by BeginStopSheduler. The listener is published only for that
                            // time and then disposed, and the accepted channel, if any, is used.
                            m_TcpIOChannelSrv = tcpIncomingChannel;
                            Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.WaitConnection, connProp.ConnectionStr, lastChType);
                            tcpClientChannel = tcpIncomingChannel.WaitConnection(connProp.ConnectionStr, out msg);
                            m_TcpIOChannelSrv = null;
                            iIOChannel = tcpClientChannel;
                            tcpIncomingChannel.CloseChannelAndDispose();
                            tcpIncomingChannel = null;
                        }
                        else if (tcpClientChannel != null)
                        {
                            msg = tcpClientChannel.Connect(connProp.ConnectionStr);
                            iIOChannel = tcpClientChannel;
                        }
                        if (iIOChannel != null)
                        {
                            #region UpdateDevices
                            lastChType = iIOChannel.ChannelType;
                            if (iIOChannel.IsConnected == true)
                            {
                                connStr = iIOChannel.RemoteEndPoint;
                                Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Connected, connStr, lastChType);
                                for (int i = 0; i < deviceList.Count; i++)
                                {
                                    deviceList[i].UpdateDeviceStateBy_IOChannel(IOChannelState.Connected);
                                }
                            }
                            else
                            {
                                Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError,
                                    String.IsNullOrEmpty(msg) == true ? "Канал связи не задействован: " : msg, lastChType);
                            }
                            // msg is cleared so that the reconnect branch below handles a channel
                            // that was created but failed to connect.
                            msg = null;

                            #endregion
                        }
                        if (iIOChannel == null)
                        {
                            Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError,
                                String.IsNullOrEmpty(msg) == true ? "Канал связи не поддерживается" : msg, lastChType);
                        }
                        else
                        {
                            lastChType = iIOChannel.ChannelType;
                        }
                        #endregion CREATE_IO_CHANNEL
                    }
                    // The ready flag follows the channel, so the gateway refuses requests while
                    // disconnected.
                    M_ChannelReady = iIOChannel != null ? iIOChannel.IsConnected : false;
                    if ((iIOChannel != null) && (String.IsNullOrEmpty(msg) == true))
                    {
                        // A disconnected channel that supports it gets one restore attempt per
                        // outer pass. Success counts a good reconnect; failure counts an attempt
                        // and waits for the reconnect period. Either way the work loop below runs
                        // only if the channel is now connected.
                        if ((iIOChannel.CanTryReconnect == true) && (iIOChannel.IsConnected == false))
                        {
                            String s = null;
                            Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.BeginReconnect, iIOChannel.RemoteEndPoint, lastChType);
                            s = iIOChannel.TryRestoreIOChannel(C_DUALREPORT_CONCAT_INTERVAL_MS);
                            int i;
                            if (iIOChannel.IsConnected == true)
                            {
                                Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Reconnected, iIOChannel.RemoteEndPoint, lastChType);
                                M_GoodReconnectsCnt++;
                                for (i = 0; i < deviceList.Count; i++)
                                {
                                    deviceList[i].UpdateDeviceStateBy_IOChannel(IOChannelState.Reconnected);
                                }
                            }
                            else
                            {
                                Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError, s, lastChType);
                                M_TryReconnectsCnt++;
                                MakeSleep_Fine10ms(mv_TryReconnectPeriod_MS);
                            }
                            if (String.IsNullOrEmpty(s) == false)
                                err += s;
                        }
                        // One pass of this loop is one scan over all devices followed by the idle
                        // phase; it repeats while running and connected.
                        while ((mv_IOShedulerDoWork == true) && (iIOChannel.IsConnected == true) && (iIOChannel.InWork == true))
                        {
                            M_ChannelReady = iIOChannel.IsConnected;
                            #region WORK_SHEDULER
                            long hpet_watcher_tick = hpet_watcher_global.ElapsedMilliseconds;
                            {
                                long tsNow = Stopwatch.GetTimestamp();
                                Int32 syncDeltaTime = 0;
                                // By default the next scan starts 3000 ms after this one started;
                                // devices can bring it earlier.
                                beginRead_autoUpdate = hpet_watcher_tick + C_MAX_RESCAN_SLAVEDEVICES_LIST_MS;
                                // The sync master publishes its scan start to the chain. A
                                // follower instead measures how long ago the master's last scan
                                // started and uses that to shorten its own wait.
                                if (mv_ImSyncMaster == true)
                                {
                                    UpdateTimeStamp_BeginRead_AUVars(tsNow);
                                }
                                else
                                {
                                    //Second
                                    long lastTsUpdate = Thread.VolatileRead(ref mv_SyncMaster_LastAUTimeStamp);
                                    long diffTimestamp = tsNow - lastTsUpdate;
                                    // Lag in milliseconds from raw timestamps. For example, with a
                                    // frequency of 10,000,000, a difference of 4,000,000 is 400
                                    // ms. Under 10 ms it is ignored, and over 2500 ms it is
                                    // replaced by 833.
                                    syncDeltaTime = (int)(1000d * diffTimestamp / Stopwatch.Frequency);
                                    Report_DataSendedOrReceived(hpet_watcher_tick, IODataViewType.Message, null, 0, 0, "Рассинхронизация с ведущим устройством на " + syncDeltaTime + " мс");
                                    if (syncDeltaTime < C_WindowsShedulerTick_MS)
                                    {
                                        syncDeltaTime = 0;
                                    }
                                    if (syncDeltaTime > C_MAX_SYNCMASTER_MS)
                                    {
                                        syncDeltaTime = 500 + 333;
                                    }
                                }
                                #region CHECKOUT_DEVICES_AND_MAKE_READ
                                // The device loop stops early on a stop request or a lost
                                // connection; the remaining devices wait for the next pass.
                                for (int i = 0; (i < deviceList.Count) && (mv_IOShedulerDoWork == true) && (iIOChannel.IsConnected == true) && (iIOChannel.InWork == true); i++)
                                {
                                    long beginUpdateTick_MS = hpet_watcher_global.ElapsedMilliseconds;
                                    int SyncOrDelta;
                                    SyncOrDelta = 0;
                                    //1
                                    subGroups.Clear();
                                    auGroups.Clear();
                                    // The device lists its due auto-update groups and the
                                    // sub-group reads they need. A positive SyncOrDelta moves the
                                    // pass start back and may bring the next scan earlier. For
                                    // example, with a pass starting at 4900 and SyncOrDelta 200 at
                                    // tick 5000, the start becomes 4800 and the next scan,
                                    // formerly 7900, becomes 4800, so the idle phase runs only
                                    // once.
                                    deviceList[i].GetAuDataContainerToNeedUpdate(beginUpdateTick_MS, ref auGroups, ref subGroups, ref SyncOrDelta);
                                    if (SyncOrDelta > 0)
                                    {
                                        beginUpdateTick_MS -= SyncOrDelta;
                                        if (beginUpdateTick_MS < beginRead_autoUpdate)
                                        {
                                            beginRead_autoUpdate = beginUpdateTick_MS;
                                        }
                                    }
                                    // Groups are read only when there is at least one group and at
                                    // least one sub-group read.
                                    if ((auGroups.Count > 0) && (subGroups.Count > 0))
                                    {
                                        long transactionStarted_tick = hpet_watcher_global.ElapsedMilliseconds;
                                        //2
                                        for (int tgrp = 0; tgrp < auGroups.Count; tgrp++)
                                        {
                                            // Every group gets the same start tick and its own
                                            // begin event before any read is made.
                                            auGroups[tgrp].LastBeginUpdateTick_MS = beginUpdateTick_MS;
                                            Report_TransactionBegin(beginUpdateTick_MS, deviceList[i], auGroups[tgrp]);
                                        }
                                        TransactionResult lastTransactionResult = TransactionResult.Undefined;
                                        //3
                                        Int32 subId = 0;
                                        // Sub-groups are read in order. The loop goes on while the
                                        // last result is Undefined, Done or ProtocolException, so
                                        // a NoAnswer or a channel failure skips the remaining
                                        // sub-groups of this device.
                                        do
                                        {
                                            // The names are reused: MakeADU_ForUpdateObject
                                            // returns the packet size in rxCnt, the answer timeout
                                            // in sleepValue and the first answer block size in
                                            // sleepNext, which RunAutoUpdateTransaction then takes
                                            // in that order.
                                            sleepValue = deviceList[i].IOTimings.MaxWaitAnswer_MS;
                                            rxCnt = 0;
                                            sleepNext = 0;
                                            lastTransactionResult = TransactionResult.Undefined;
                                            #region COMMUTATE_TURN_PARAM_SETUP
                                            if (deviceList[i].MakeADU_ForUpdateObject(beginUpdateTick_MS, m_SndBufThr, ref rxCnt, ref sleepValue, ref sleepNext, subGroups[subId]) == true)
                                            {
                                                msg = RunAutoUpdateTransaction(iIOChannel, deviceList[i],
                                                    ref hpet_watcher_global, ref hpet_watcher_packet_to_packet,
                                                    rxCnt, sleepValue, sleepNext, subGroups[subId]);
                                            }
                                            // The result is read from the sub-group even when no
                                            // packet was built.
                                            lastTransactionResult = subGroups[subId].LastTransactionResult;
                                            // When allowed, one queued task is served between
                                            // sub-group reads without waiting, so high-priority
                                            // work is not held up for a whole scan.
                                            if ((mv_ImSyncMaster == true) && (mv_EnableShortTransactionsWhenAutoUpdate == true))
                                            {
                                                msg = GetAndProcessHighPriorityTransaction(0, ref hpet_watcher_global, ref hpet_watcher_packet_to_packet, iIOChannel);
                                            }
                                            subId++;
                                            #endregion COMMUTATE_TURN_PARAM_SETUP
                                        } while (((lastTransactionResult == TransactionResult.Undefined) ||
                                                (lastTransactionResult == TransactionResult.Done) ||
                                                (lastTransactionResult == TransactionResult.ProtocolException)
                                                ) && (subGroups.Count > subId));
                                        long tickEnd = hpet_watcher_global.ElapsedMilliseconds;
                                        DateTime lastUpdEnd = DateTime.Now;

                                        for (int tgrp = 0; tgrp < auGroups.Count; tgrp++)
                                        {
                                            // After NoAnswer, every group of the device is next
                                            // due DelayTime_MS_IfNoAnswer after this pass.
                                            // Otherwise, a follower with a measured lag moves the
                                            // HCV and USR groups earlier by the lag minus 5 ms; a
                                            // lag of 40 ms moves them 35 ms earlier.
                                            if (lastTransactionResult == TransactionResult.NoAnswer)
                                            {
                                                auGroups[tgrp].TickToNextUpdate_MS = tickEnd + deviceList[i].IOTimings.DelayTime_MS_IfNoAnswer;
                                            }
                                            else if ((syncDeltaTime != 0) && (auGroups[tgrp].TickToNextUpdate_MS != 0))
                                            {
                                                if (auGroups[tgrp].Name == SlaveDevice_v3.S_AuGrp_HCV || auGroups[tgrp].Name == SlaveDevice_v3.S_AuGrp_USR)
                                                {
                                                    auGroups[tgrp].TickToNextUpdate_MS -= syncDeltaTime - 5;
                                                }
                                            }
                                            auGroups[tgrp].LastUpdatedEndTime = DateTime.Now;
                                            auGroups[tgrp].LastUpdatedTick_MS = tickEnd;
                                        }
                                        // Values are refreshed after all sub-groups are read,
                                        // before the pass is reported as complete.
                                        deviceList[i].AUVariablesValues_Update();
                                        Report_AUTransactionComplete(transactionStarted_tick, tickEnd, lastUpdEnd, deviceList[i], lastTransactionResult);
                                    }
                                    if (deviceList[i].PollsGroupsOfVariables)
                                    {
                                        // A 001 device (the SPU meter): one due group of its GroupsOfVariables per
                                        // pass, reported as a completed transaction of that group.
                                        object dueGroup = deviceList[i].GetDataContainerToNeedTransaction(hpet_watcher_global.ElapsedMilliseconds, out SyncOrDelta);
                                        // The time until the next due group comes back in
                                        // SyncOrDelta, and the group itself is cast to
                                        // WorkWithSheduler to read its result.
                                        rxCnt = 0; sleepValue = deviceList[i].IOTimings.MaxWaitAnswer_MS; sleepNext = 0;
                                        long grpBegin_MS = hpet_watcher_global.ElapsedMilliseconds;
                                        if ((dueGroup != null) && deviceList[i].MakeADU_ForUpdateObject(grpBegin_MS, m_SndBufThr, ref rxCnt, ref sleepValue, ref sleepNext, dueGroup))
                                        {
                                            msg = RunAutoUpdateTransaction(iIOChannel, deviceList[i], ref hpet_watcher_global, ref hpet_watcher_packet_to_packet, rxCnt, sleepValue, sleepNext, dueGroup);
                                            Report_TransactionComplete(grpBegin_MS, hpet_watcher_global.ElapsedMilliseconds, deviceList[i], ((WorkWithSheduler)dueGroup).LastTransactionResult, dueGroup);
                                        }
                                        // The idle phase ends when the next group is due.
                                        if ((SyncOrDelta > 0) && (grpBegin_MS + SyncOrDelta < beginRead_autoUpdate))
                                        {
                                            // For example, a group started at 10000 with the next
                                            // due 150 ms later ends the idle phase at 10150 if
                                            // that is earlier than the planned time.
                                            beginRead_autoUpdate = grpBegin_MS + SyncOrDelta;
                                        }
                                    }
                                    // After each device, one queued task is served without
                                    // waiting.
                                    msg = GetAndProcessHighPriorityTransaction(0, ref hpet_watcher_global, ref hpet_watcher_packet_to_packet, iIOChannel);
                                }
                                #endregion
                                M_ChannelReady = iIOChannel.IsConnected;
                                // A follower's lag moves the end of the idle phase earlier by the
                                // same amount.
                                beginRead_autoUpdate -= syncDeltaTime;
                                if (mv_IOShedulerDoWork == true)
                                {
                                    if (beginRead_autoUpdate > 0)
                                    {
                                        do
                                        {
                                            // Waits for tasks only for the time left before the
                                            // next scan, so a new task, or a pulse from a device
                                            // command, wakes the scheduler at once. If the time is
                                            // already past, it only checks the queue once.
                                            if (beginRead_autoUpdate > hpet_watcher_global.ElapsedMilliseconds)
                                            {
                                                msg = GetAndProcessHighPriorityTransaction((int)(beginRead_autoUpdate - hpet_watcher_global.ElapsedMilliseconds),
                                                    ref hpet_watcher_global, ref hpet_watcher_packet_to_packet, iIOChannel);
                                                M_ChannelReady = iIOChannel.IsConnected;
                                            }
                                            else
                                            {
                                                msg = GetAndProcessHighPriorityTransaction(0, ref hpet_watcher_global, ref hpet_watcher_packet_to_packet, iIOChannel);
                                            }
                                            #region Изменения конфигурации
                                            // Device and channel commands are taken from the
                                            // shared queue into a local list and applied in order.
                                            if (mv_IOShedulerDoWork == true)
                                            {
                                                lock (m_SharedCommandsList)
                                                {
                                                    if (m_SharedCommandsList.Count > 0)
                                                    {
                                                        disposeList.AddRange(m_SharedCommandsList);
                                                        m_SharedCommandsList.Clear();
                                                    }
                                                }
                                                if (disposeList.Count > 0)
                                                {
                                                    bool needExit = false;
                                                    for (int dispId = 0; dispId < disposeList.Count; dispId++)
                                                    {
                                                        if (disposeList[dispId] is String)
                                                        {
                                                            // A String command closes the channel. Once it is
                                                            // closed, the connection checks end the work loop,
                                                            // and the outer loop then reconnects or stops.
                                                            connStr = (String)disposeList[dispId];
                                                            disposeList.RemoveAt(dispId);
                                                            Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.BeginDisconnect, connStr, lastChType);
                                                            String strErr = iIOChannel.CloseChannelAndDispose();
                                                            Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Disconnected, strErr, lastChType);
                                                            needExit = true;
                                                            break;
                                                        }
                                                        else if (disposeList[dispId] is SlaveDevice_v3)
                                                        {
                                                            SlaveDevice_v3 tmpSl = (SlaveDevice_v3)disposeList[dispId];
                                                            deviceList.Add(tmpSl);
                                                            tmpSl.SetIOChannelType(iIOChannel.ChannelType);
                                                            M_SlaveDeviceQuantity = deviceList.Count;
                                                            needExit = true;
                                                            lock (m_SharedSlaveDevs)
                                                            {
                                                                m_SharedSlaveDevs.Add(tmpSl);
                                                            }
                                                            if (SlaveDeviceAddedOrRemoved_MTHR != null)
                                                            {
                                                                SlaveDeviceAddedOrRemoved_MTHR.Invoke(this, tmpSl, false);
                                                            }
                                                        }
                                                        if (disposeList[dispId] is Tuple<String, Int32>)
                                                        {
                                                            Tuple<String, Int32> tmpTu = (Tuple<String, Int32>)disposeList[dispId];
                                                            if (tmpTu.Item1 == C_REMOVE_SLAVE_FROM_TASK_LIST) 
                                                            {
                                                                // ID -1 removes every device: each is disposed if it
                                                                // implements IDisposable, reset to Undefined and
                                                                // announced with removed = true.
                                                                if (tmpTu.Item2 < 0)
                                                                {
                                                                lock (m_SharedSlaveDevs)
                                                                {
                                                                    m_SharedSlaveDevs.Clear();
                                                                }
                                                                    for (int dv = 0; dv < deviceList.Count; dv++)
                                                                    {
                                                                        if (deviceList[dv] is IDisposable)
                                                                        {
                                                                            ((IDisposable)deviceList[dv]).Dispose();
                                                                        }
                                                                        deviceList[dv].UpdateDeviceStateBy_IOChannel(IOChannelState.Undefined);
                                                                        if (SlaveDeviceAddedOrRemoved_MTHR != null)
                                                                        {
                                                                            SlaveDeviceAddedOrRemoved_MTHR.Invoke(this, deviceList[dv], true);
                                                                        }
                                                                    }
                                                                    deviceList.Clear();
                                                                }
                                                                else
                                                                {
                                                                    // Removal by ID removes the entry at the same index
                                                                    // from the shared list, relying on both lists having
                                                                    // the same order. The removal event is raised while
                                                                    // deviceList[dv] still refers to the removed device.
                                                                    for (int dv = 0; dv < deviceList.Count; )
                                                                    {
                                                                        if (deviceList[dv].ID == tmpTu.Item2)
                                                                        {
                                                                            deviceList[dv].UpdateDeviceStateBy_IOChannel(IOChannelState.Undefined);
                                                                            if (deviceList[dv] is IDisposable)
                                                                            {
                                                                                ((IDisposable)deviceList[dv]).Dispose();
                                                                            }
                                                                            lock (m_SharedSlaveDevs)
                                                                            {
                                                                                m_SharedSlaveDevs.RemoveAt(dv);
                                                                            }
                                                                            if (SlaveDeviceAddedOrRemoved_MTHR != null)
                                                                            {
                                                                                SlaveDeviceAddedOrRemoved_MTHR.Invoke(this, deviceList[dv], true);
                                                                            }
                                                                            deviceList.RemoveAt(dv);
                                                                            continue;
                                                                        }
                                                                        dv++;
                                                                    }
                                                                }

                                                                M_SlaveDeviceQuantity = deviceList.Count;
                                                                needExit = true;
                                                            }
                                                        }
                                                        // Applied add and remove commands are removed from
                                                        // the local list, and the index is stepped back so
                                                        // that the next entry is not skipped.
                                                        if ((disposeList[dispId] is SlaveDevice_v3) ||
                                                            (disposeList[dispId] is Tuple<String, Int32>))
                                                        {
                                                            disposeList.RemoveAt(dispId);
                                                            dispId--;
                                                        }
                                                    }
                                                    // After any applied command, the idle phase ends and
                                                    // a new scan pass starts with the updated device
                                                    // list.
                                                    if (needExit == true)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            #endregion
                                        } while ((mv_IOShedulerDoWork == true) && (beginRead_autoUpdate > hpet_watcher_global.ElapsedMilliseconds));
                                    }
                                    if (mv_IOShedulerDoWork == true)
                                    {
                                        // The name timeRemind holds the time this pass has taken
                                        // so far. If it is under 20 ms, a further 20 ms pause
                                        // keeps an empty or fast scan from spinning; a 5 ms pass
                                        // therefore takes about 25 ms.
                                        Int32 timeRemind = (int)(hpet_watcher_global.ElapsedMilliseconds - hpet_watcher_tick);
                                        if (timeRemind < 20)
                                        {
                                            MakeSleep_Fine10ms(20);
                                        }
                                    }
                                }
                                M_ChannelReady = iIOChannel.IsConnected;
                            }
                            #endregion
                        }
                    }
                    // A connection string that no parser recognised stops the scheduler for good.
                    if (iIOChannel == null)
                    {
                        err += "Строка подключения '" + connStr + "' не распознана\r\n";
                        mv_IOShedulerDoWork = false;
                    }
                    else
                    {
                        err += msg;
                        if (mv_IOShedulerDoWork == true)
                        {
                            // A broken or unconnected channel is given the reconnect period before
                            // the next attempt.
                            if ((iIOChannel.ConnectionState == ConnectionStateEnum.Broken) ||
                                (iIOChannel.ConnectionState == ConnectionStateEnum.NotConnected))
                            {
                                MakeSleep_Fine10ms(mv_TryReconnectPeriod_MS);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends this connection attempt; its text is reported as an I/O
                    // error and the reconnect period passes before the next attempt.
                    err += ex.Message;
                    err += "\r\n";
                    Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.IOError, err, lastChType);
                    MakeSleep_Fine10ms(mv_TryReconnectPeriod_MS);
                }
                finally
                {
                    // The channel is closed unless it is not connected. The object stays in
                    // iIOChannel so that the next pass can restore it.
                    if ((iIOChannel != null) && (iIOChannel.ConnectionState != ConnectionStateEnum.NotConnected))
                    {
                        Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.BeginDisconnect, connStr, lastChType);
                        iIOChannel.CloseChannelAndDispose();
                    }
                }
                // Disconnection is reported after every connection attempt, whether it succeeded
                // or not.
                Report_IOChannelStateChanged(hpet_watcher_global.ElapsedMilliseconds, IOChannelState.Disconnected,
                    iIOChannel != null ? iIOChannel.RemoteEndPoint : null, lastChType);
                if (mv_IOShedulerDoWork == false)
                    iIOChannel = null;
                
                M_ChannelReady = false;
                // Every device is told the channel is gone, so a scan over a dropped link does not
                // leave stale states.
                for (int i = 0; i < deviceList.Count; i++)
                {
                    deviceList[i].UpdateDeviceStateBy_IOChannel(IOChannelState.Disconnected);
                }
            }
            while (mv_IOShedulerDoWork == true);
            // Final state after a stop; the reporter threads may still be running.
            M_IOChannelState = IOChannelState.Disconnected;
            M_SlaveDeviceQuantity = 0;
            M_MasterReady = false;

        }

        /// <summary>
        /// Moves all queued channel and data events into a local list under the lock and delivers
        /// them outside it, so slow handlers never block the scheduler. When nothing is queued it
        /// waits up to 5 s for a pulse, then checks the stop flag again. Events for which there is
        /// no subscriber are discarded.
        /// </summary>
        private void IOReporterThreadImpl()
        {
            List<Object> tmpList = new List<object>();
            do
            {
                lock (m_SharedIOStateEventsList)
                {
                    if (m_SharedIOStateEventsList.Count > 0)
                    {
                        tmpList.AddRange(m_SharedIOStateEventsList);
                        m_SharedIOStateEventsList.Clear();
                    }
                    else
                    {
                        if (tmpList.Count == 0)
                        {
                            // On a timeout Wait returns false and the loop only checks the stop
                            // flag; BeginStopSheduler pulses the queue so that a stop does not
                            // wait out the 5 s.
                            if (Monitor.Wait(m_SharedIOStateEventsList, 5000) == true)
                            {
                                lock (m_SharedIOStateEventsList)
                                {
                                    if (m_SharedIOStateEventsList.Count > 0)
                                    {
                                        tmpList.AddRange(m_SharedIOStateEventsList);
                                        m_SharedIOStateEventsList.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
                if (tmpList.Count > 0)
                {
                    if ((DataSendedOrReceived_THR1 != null) || (IOChannelStateChanged_THR1 != null))
                    {
                        // Clearing the stop flag ends delivery in the middle of a batch, and the
                        // rest of that batch is discarded.
                        for (int i = 0; (mv_EventsSendersDoWork == true) && (i < tmpList.Count); i++)
                        {
                            if ((tmpList[i] is DataSendedOrReceivedEventArgs) &&
                                (DataSendedOrReceived_THR1 != null))
                            {
                                DataSendedOrReceived_THR1.Invoke(this, (DataSendedOrReceivedEventArgs)tmpList[i]);
                            }
                            else if ((tmpList[i] is IOChannelStateChangedEventArgs) &&
                                (IOChannelStateChanged_THR1 != null))
                            {
                                IOChannelStateChanged_THR1.Invoke(this, (IOChannelStateChangedEventArgs)tmpList[i]);
                            }
                        }
                    }
                    tmpList.Clear();
                }
            }
            while (mv_EventsSendersDoWork == true);
        }

        /// <summary>
        /// Same draining pattern as IOReporterThreadImpl, for transaction events. Auto-update
        /// completions go to AutoupdateTransactionCompleted and to the optional second handler. For
        /// a high-priority task, the begin and done events are raised only if the task allows it,
        /// and the task's own callbacks are always called when set.
        /// </summary>
        private void TransactionReporterThreadImpl()
        {
            List<Object> tmpList = new List<object>();
            do
            {
                lock (m_SharedTrBeginAndDoneEventsList)
                {
                    if (m_SharedTrBeginAndDoneEventsList.Count > 0)
                    {
                        tmpList.AddRange(m_SharedTrBeginAndDoneEventsList);
                        m_SharedTrBeginAndDoneEventsList.Clear();
                    }
                    else
                    {
                        if (tmpList.Count == 0)
                        {
                            if (Monitor.Wait(m_SharedTrBeginAndDoneEventsList, 5000) == true)
                            {
                                lock (m_SharedTrBeginAndDoneEventsList)
                                {
                                    if (m_SharedTrBeginAndDoneEventsList.Count > 0)
                                    {
                                        tmpList.AddRange(m_SharedTrBeginAndDoneEventsList);
                                        m_SharedTrBeginAndDoneEventsList.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
                if (tmpList.Count > 0)
                {
                    for (int i = 0; (mv_EventsSendersDoWork == true) && (i < tmpList.Count); i++)
                    {
                        if (tmpList[i] is AUTransactionCompletedEventArgs)
                        {
                            AUTransactionCompletedEventArgs argsAU = (AUTransactionCompletedEventArgs)tmpList[i];
                            if (this.AutoupdateTransactionCompleted != null)
                                this.AutoupdateTransactionCompleted.Invoke(this, argsAU);
                            // The handler is copied first, so that if it is replaced or cleared
                            // during the check, the call does not fail.
                            AutoupdateTransactionCompleted handler2 = m_AutoupdateTransactionCompleted_2;
                            if ((m_AutoupdateTransactionCompleted_2_Enabled == true) &&
                                (handler2 != null))
                                handler2.Invoke(this, argsAU);
                        }
                        if (tmpList[i] is TransactionCompletedEventArgs)
                        {
                            TransactionCompletedEventArgs trDone = (TransactionCompletedEventArgs)tmpList[i];
                            var hpTr = trDone.TrObject as HighPriorityTask;
                            if (hpTr == null)
                            {
                                if (this.TransactionDone_THR2 != null)
                                    this.TransactionDone_THR2.Invoke(this, trDone);
                            }
                            else
                            {
                                if ((hpTr.EnableStandartReport_TrDone == true) && (this.TransactionDone_THR2 != null))
                                {
                                    this.TransactionDone_THR2.Invoke(this, trDone);
                                }
                                if (hpTr.Callback_TransactionDone != null)
                                {
                                    hpTr.Callback_TransactionDone.Invoke(this, trDone);
                                }
                            }
                        }
                        else if (tmpList[i] is TransactionBeginEventArgs)
                        {
                            TransactionBeginEventArgs trBegin = (TransactionBeginEventArgs)tmpList[i];
                            var hpTr = trBegin.TrObject as HighPriorityTask;
                            if (hpTr == null)
                            {
                                if (this.TransactionBegin_THR2 != null)
                                    this.TransactionBegin_THR2.Invoke(this, trBegin);
                            }
                            else
                            {
                                if ((hpTr.EnableStandartReport_TrBegin == true) && (this.TransactionBegin_THR2 != null))
                                {
                                    this.TransactionBegin_THR2.Invoke(this, trBegin);
                                }
                                if (hpTr.Callback_TransactionBegin != null)
                                {
                                    hpTr.Callback_TransactionBegin.Invoke(this, trBegin);
                                }
                            }
                        }
                    }
                    tmpList.Clear();
                }
            }
            while (mv_EventsSendersDoWork == true);
        }

        public String GetRemoteEndPointStr()
        {
            return m_RemoteEndPointStr;
        }

        /// <summary>
        /// True while either stop flag is still set, that is, until BeginStopSheduler(false) has
        /// been called.
        /// </summary>
        public bool NeedStopAndDispose
        {
            get
            {
                return (mv_EventsSendersDoWork || mv_IOShedulerDoWork);
            }
        }

        /// <summary>
        /// Queues the task object itself, so the caller sees its stages, progress and result as the
        /// scheduler updates it. The creation timestamp set here is what the lifetime check
        /// measures. The ID is assigned under the queue lock, and the pulse wakes a scheduler
        /// waiting for work.
        /// </summary>
        public UInt64 AddHighPriorityTask_NonCopy(HighPriorityTask hpTask)
        {
            UInt64 retVal = 0;
            hpTask.CreateTaskTS = Stopwatch.GetTimestamp();
            lock (m_SharedHighPriorityTaskList)
            {
                retVal = ++m_globalHighProirityTaskCounter;
                hpTask._TaskID = retVal;
                m_SharedHighPriorityTaskList.Add(hpTask);
                Monitor.Pulse(m_SharedHighPriorityTaskList);
            }
            return retVal;
        }
        /// <summary>The 001 form (by reference), used by the SPU module.</summary>
        public UInt64 AddHighPriorityTask_NonCopy(ref HighPriorityTask hpTask) { return AddHighPriorityTask_NonCopy(hpTask); }

        /// <summary>
        /// Assigns the next device ID, links the device back to this master and queues it as a
        /// command. The device is scanned only after the scheduler applies the command in its idle
        /// phase. Pulsing the task queue wakes a scheduler that is waiting for a task there.
        /// </summary>
        public void AddSlaveDevice_Begin(SlaveDevice_v3 slaveDevice)
        {
            SlaveDevice_v3 sd = slaveDevice;
            sd.ID = m_CntOfSlaveDeviceId++;
            slaveDevice.m_PacketShedulerRef_Internal = this;
            lock (m_SharedCommandsList)
            {
                m_SharedCommandsList.Add(slaveDevice);
                Monitor.Pulse(m_SharedCommandsList);
            }
            lock (m_SharedHighPriorityTaskList)
            {
                Monitor.Pulse(m_SharedHighPriorityTaskList);
            }
        }
        /// <summary>The 001 name of AddSlaveDevice_Begin, used by the SPU module.</summary>
        public void AddSlaveDevice(SlaveDevice_v3 slaveDevice) { AddSlaveDevice_Begin(slaveDevice); }
        public void RemoveSlaveDevice_Begin(SlaveDevice_v3 slaveDevice)
        {
            if (slaveDevice != null)
            {
                RemoveSlaveDeviceByID(slaveDevice.ID);
            }
        }
        private void RemoveSlaveDeviceByID(int slaveDeviceID)
        {
            // IDs of 0 or less are never assigned, so they are ignored; removing all devices uses
            // a separate command.
            if (slaveDeviceID > 0)
            {
                lock (m_SharedCommandsList)
                {
                    m_SharedCommandsList.Add(new Tuple<String, Int32>(C_REMOVE_SLAVE_FROM_TASK_LIST, slaveDeviceID));
                    Monitor.Pulse(m_SharedCommandsList);
                }
                lock (m_SharedHighPriorityTaskList)
                {
                    Monitor.Pulse(m_SharedHighPriorityTaskList);
                }
            }
        }
        public void RemoveAllSlaveDevices_Begin()
        {
            // With no live scheduler thread, nothing would apply a command, so the shared list is
            // cleared directly.
            if ((m_IOShedulerThread != null) && (m_IOShedulerThread.IsAlive == true))
            {
                lock (m_SharedCommandsList)
                {
                    m_SharedCommandsList.Add(new Tuple<String, Int32>(C_REMOVE_SLAVE_FROM_TASK_LIST, -1));
                    Monitor.Pulse(m_SharedCommandsList);
                }
                lock (m_SharedHighPriorityTaskList)
                {
                    Monitor.Pulse(m_SharedHighPriorityTaskList);
                }
            }
            else
            {
                m_SharedSlaveDevs.Clear();
            }
        }

        /// <summary>
        /// Starts the two reporter threads once per instance. A scheduler thread that has stopped
        /// is joined and replaced; a running one is left as is, and the new connection settings are
        /// ignored. All three are foreground threads, so they keep the process alive until stopped.
        /// </summary>
        public void StartSheduler(IOChannelConnectionProps connectionProps)
        {
            if (m_IOStateReporterThread == null)
            {
                mv_EventsSendersDoWork = true;
                m_IOStateReporterThread = new Thread(IOReporterThreadImpl);
                m_IOStateReporterThread.IsBackground = false;
                m_IOStateReporterThread.Start();
                m_SlaveTrDoneReporterThread = new Thread(TransactionReporterThreadImpl);
                m_SlaveTrDoneReporterThread.IsBackground = false;
                m_SlaveTrDoneReporterThread.Start();
            }
            if ((m_IOShedulerThread != null) && (m_IOShedulerThread.ThreadState == System.Threading.ThreadState.Stopped))
            {
                m_IOShedulerThread.Join();
                m_IOShedulerThread = null;
            }
            if (m_IOShedulerThread == null)
            {
                m_IOShedulerThread = new Thread(MainWorkerThreadImpl);
                m_IOShedulerThread.IsBackground = false;
                mv_IOShedulerDoWork = true;
                m_RemoteEndPointStr = connectionProps.ConnectionStr;
                m_IOShedulerThread.Start(connectionProps);
            }
        }

        /// <summary>The 001 form: a serial port "port;baud;parity;stopbits", used by the SPU module.</summary>
        public void StartSheduler(string serialPortSettings) { StartSheduler(new IOChannelConnectionProps("RS232;" + serialPortSettings, false)); }

        /// <summary>
        /// Unlike the other overload, this one never replaces a scheduler thread that has finished,
        /// since it only checks for null.
        /// </summary>
        public void StartSheduler(SlaveDeviceConnectionInfo slaveConnection)
        {
            if (m_IOStateReporterThread == null)
            {
                mv_EventsSendersDoWork = true;
                m_IOStateReporterThread = new Thread(IOReporterThreadImpl);
                m_IOStateReporterThread.IsBackground = false;
                m_IOStateReporterThread.Start();
                m_SlaveTrDoneReporterThread = new Thread(TransactionReporterThreadImpl);
                m_SlaveTrDoneReporterThread.IsBackground = false;
                m_SlaveTrDoneReporterThread.Start();
            }
            if (m_IOShedulerThread == null)
            {
                IOChannelConnectionProps connectionProps =
                    new IOChannelConnectionProps(slaveConnection.ConnectionStr, slaveConnection.IncomingConnection);
                m_IOShedulerThread = new Thread(MainWorkerThreadImpl);
                m_IOShedulerThread.IsBackground = false;
                mv_IOShedulerDoWork = true;
                m_RemoteEndPointStr = slaveConnection.ConnectionStr;
                m_IOShedulerThread.Start(connectionProps);
            }
        }
        /// <summary>
        /// Requests a stop without waiting; CheckStopped completes it. Closing the listener
        /// releases a pending WaitConnection. Queued tasks and commands are discarded without
        /// reports, and the pulses wake a scheduler that is waiting on them. With
        /// _StopOnlyIOSheduler false, the TCP server and both reporter threads are stopped as well.
        /// </summary>
        public void BeginStopSheduler(bool _StopOnlyIOSheduler)
        {
            if (m_IOShedulerThread != null)
            {
                TCP_IOChannel tci = m_TcpIOChannelSrv;
                if (tci != null)
                {
                    tci.CloseChannelAndDispose();
                }
                mv_IOShedulerDoWork = false;
                lock (m_SharedHighPriorityTaskList)
                {
                    m_SharedHighPriorityTaskList.Clear();
                    Monitor.Pulse(m_SharedHighPriorityTaskList);
                }
                lock (m_SharedCommandsList)
                {
                    m_SharedCommandsList.Clear();
                    Monitor.Pulse(m_SharedCommandsList);
                }
            }
            if (_StopOnlyIOSheduler == false)
            {
                this.BeginStop_TcpServer();
                lock (MbTcp_DoneTransactionsList)
                {
                    MbTcp_DoneTransactionsList.Clear();
                }
                mv_EventsSendersDoWork = false;
                if (m_SharedIOStateEventsList != null)
                {
                    lock (m_SharedIOStateEventsList)
                    {
                        Monitor.Pulse(m_SharedIOStateEventsList);
                    }
                }
                if (m_SharedTrBeginAndDoneEventsList != null)
                {
                    lock (m_SharedTrBeginAndDoneEventsList)
                    {
                        Monitor.Pulse(m_SharedTrBeginAndDoneEventsList);
                    }
                }
            }
        }

        /// <summary>
        /// Waits up to 500 ms for each thread and returns true only when every joined thread has
        /// ended. Once the reporters are told to stop, the base TCP server must also report
        /// stopped, and the chain links are removed through Dispose. It is meant to be called
        /// repeatedly after BeginStopSheduler until it returns true.
        /// </summary>
        public bool CheckStopped()
        {
            bool retVal1 = true;
            bool retVal2 = true;

            if ((m_IOShedulerThread != null) && (m_IOShedulerThread.ThreadState != System.Threading.ThreadState.Unstarted))
            {
                retVal1 = m_IOShedulerThread.Join(500);
                if (retVal1 == true)
                {
                    m_IOShedulerThread = null;
                }
            }

            if (mv_EventsSendersDoWork == false)
            {
                if ((m_IOStateReporterThread != null) && (m_IOStateReporterThread.ThreadState != System.Threading.ThreadState.Unstarted))
                {
                    retVal2 = m_IOStateReporterThread.Join(500);
                    if (retVal2 == true)
                    {
                        m_IOStateReporterThread = null;
                    }
                }
                bool retVal3 = true;
                if ((m_SlaveTrDoneReporterThread != null) && (m_SlaveTrDoneReporterThread.ThreadState != System.Threading.ThreadState.Unstarted))
                {
                    retVal3 = m_SlaveTrDoneReporterThread.Join(500);
                    if (retVal3 == true)
                    {
                        m_SlaveTrDoneReporterThread = null;
                    }
                }
                retVal2 = retVal2 && (retVal3 == true) && base.CheckStopped_TcpServer();
                Dispose();
            }
            if ((retVal1 == true) && (retVal2 == true))
            {
                m_SharedSlaveDevs.Clear();
            }
            return (retVal1 == true) && (retVal2 == true);
        }
        #region PUBLIC_EVENTS
        /// <summary>
        /// The THR1 events are raised on the IO reporter thread and the THR2 events on the
        /// transaction reporter thread; device add and remove events are raised on the scheduler
        /// thread.
        /// </summary>
        public event DataSendedOrReceivedDLG DataSendedOrReceived_THR1;
        public event IOChannelStateChangedDLG IOChannelStateChanged_THR1;
        public event TransactionDoneEventDLG TransactionDone_THR2;
        public event TransactionBeginEventDLG TransactionBegin_THR2;
        public event SlaveDeviceAddedOrRemovedEventDLG SlaveDeviceAddedOrRemoved_MTHR;
        public event AutoupdateTransactionCompleted AutoupdateTransactionCompleted;
        AutoupdateTransactionCompleted m_AutoupdateTransactionCompleted_2;
        volatile bool m_AutoupdateTransactionCompleted_2_Enabled = false;
        /// <summary>
        /// The enable flag is cleared before the handler is swapped and set again only for a
        /// non-null handler, so the reporter thread never calls a handler that was being cleared.
        /// </summary>
        public AutoupdateTransactionCompleted AutoupdateTransactionCompleted_2
        {
            get { return m_AutoupdateTransactionCompleted_2; }
            set
            {
                m_AutoupdateTransactionCompleted_2_Enabled = false;
                m_AutoupdateTransactionCompleted_2 = value;
                if (value != null)
                    m_AutoupdateTransactionCompleted_2_Enabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Removes this master from the chain. A middle node links its parent and next to each
        /// other, and an end node clears the link on its single neighbour. It can be called more
        /// than once, since later calls find both links empty.
        /// </summary>
        public void Dispose()
        {
            lock (m_SyncDevicesList)
            {
                if ((m_SyncDevicesList[0] != null) || (m_SyncDevicesList[1] != null))
                {
                    if ((m_SyncDevicesList[0] != null) && (m_SyncDevicesList[1] == null)) //Только с Parent
                    {
                        m_SyncDevicesList[0].SetSecondMasterDevice(null);
                    }
                    if ((m_SyncDevicesList[0] != null) && (m_SyncDevicesList[1] != null))  // промежуточное звено
                    {
                        m_SyncDevicesList[0].SetSecondMasterDevice(m_SyncDevicesList[1]);
                        m_SyncDevicesList[1].SetParentMasterDevice(m_SyncDevicesList[0]);
                    }
                    if ((m_SyncDevicesList[0] == null) && (m_SyncDevicesList[1] != null)) // только Next
                    {
                        m_SyncDevicesList[1].SetParentMasterDevice(null);
                    }
                    m_SyncDevicesList[0] = null;
                    m_SyncDevicesList[1] = null;
                }
            }
        }
        /// <summary>
        /// The finalizer unlinks this instance only if it is still in a chain.
        /// </summary>
        ~UniversalMasterDevice()
        {
            if ((m_SyncDevicesList[0] != null) || (m_SyncDevicesList[1] != null))
            {
                Dispose();
            }
        }
    }
}
