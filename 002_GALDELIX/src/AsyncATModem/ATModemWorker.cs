/*
 * Runs an AT-command modem over a serial port on a dedicated worker thread and passes everything
 * it observes to callers through three reporter threads. StartWorker starts the worker thread,
 * which opens the port and initializes the modem. It then identifies the modem's implementation,
 * polls SIM, network and signal state, and runs the tasks queued by AddTask, one per pass; on a
 * broken channel it closes the port, waits ReconnectPause_MS and reconnects. Sends, receives,
 * channel changes, task steps and modem states are added to locked lists and pulsed, so the worker
 * never waits on event handlers. The volatile flags are the only stop signals: StopWorker clears
 * them and pulses the wait monitor, and Dispose runs StopWorker before ending the reporter
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.IO.Ports;

namespace AsyncATModem
{
    /// <summary>
    /// Owns one worker thread and three reporter threads; the reporter threads start in the
    /// constructor and run until Dispose, while the worker runs between StartWorker and StopWorker.
    /// </summary>
    internal
    class ATModemWorker :
        IDisposable
    {

        //-----------------------------------------------------------------------------------------
        private const int C_WindowsShedulerTick_MS = 10;
        /// <summary>
        /// Base silence window in ReceiveNext: once no new byte has arrived for this many
        /// milliseconds, plus any extra the caller adds, a read is considered finished.
        /// </summary>
        private const int C_ReadCharToCharTimeout_MS = 20;
        /// <summary>
        /// Extra per-byte silence window added while the modem is in CSD data mode, giving 20 + 800
        /// = 820 ms before ReceiveNext stops waiting for more bytes.
        /// </summary>
        private const int C_GsmModem_CsdModeBytePerByteMaxDelay_MS = 800;

        /// <summary>
        /// Cleared only by StopWorker; it ends both the reconnect loop and the main loop, and
        /// ProcessTaskForModem checks it before each step.
        /// </summary>
        protected volatile bool mv_MainLoopEnable;
        /// <summary>
        /// Cuts short every wait, sleep and read loop in this class; the main thread sets it back
        /// to true after each connect, before each task and before each reconnect pause, so only
        /// StopWorker keeps it false.
        /// </summary>
        protected volatile bool mv_OperationEnable;
        /// <summary>
        /// True only while a wait method is blocked, so the DataReceived handler pulses the monitor
        /// only when a wait can be listening.
        /// </summary>
        protected volatile bool mv_WaitDataEnable;
        /// <summary>
        /// True only during WaitForReadOrNewTaskAdded, so AddTask wakes the main thread only when
        /// it is idle.
        /// </summary>
        protected volatile bool mv_WaitCommandEnable;
        /// <summary>
        /// Keeps the three reporter threads looping; cleared by Dispose.
        /// </summary>
        protected volatile bool mv_ReporterMainLoopEnable;
        /// <summary>
        /// Set during Dispose so the report methods that check it stop adding new events.
        /// </summary>
        protected bool IsDisposing;
        /// <summary>
        /// Makes repeated Dispose calls return at once.
        /// </summary>
        protected bool IsDisposed;

        /// <summary>
        /// Monitor shared by the two wait methods, the DataReceived handler, AddTask and
        /// StopWorker; a pulse on it wakes whichever wait method is blocked.
        /// </summary>
        [NonSerialized]
        protected Object m_DataOrTaskReceivedMutex = new Object();
        /// <summary>
        /// Created once in the constructor, so the same delegate instance is attached to each newly
        /// opened port.
        /// </summary>
        protected SerialDataReceivedEventHandler modemIOChannel_DataReceivedHandle;

        /// <summary>
        /// Runs on a serial-port event thread and only wakes the worker; the worker reads
        /// BytesToRead itself after waking.
        /// </summary>
        protected void modemIOChannel_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (mv_WaitDataEnable)
            {
                lock (m_DataOrTaskReceivedMutex)
                {
                    // A pulse with no thread waiting does nothing, so the wait loops also re-check
                    // BytesToRead on every slice rather than relying on the pulse alone.
                    Monitor.Pulse(m_DataOrTaskReceivedMutex);
                }
            }
        }

        //-----------------------------------------------------------------------------------------

        //-----------
        private
        ulong m_MyTaskNumber;

        /// <summary>
        /// Inbound queue that AddTask fills from any thread under its own lock; on each pass the
        /// main thread moves everything in it into its local queue.
        /// </summary>
        private
        Queue<BaseTaskForModem> m_CommandsForModem = new Queue<BaseTaskForModem>();

        /// <summary>
        /// Worker thread running M_MainThreadImpl; set by StartWorker and cleared by StopWorker
        /// after the join.
        /// </summary>
        private
        Thread MainThread;

        /// <summary>
        /// Last I/O error text of the worker thread, written under MainThreadResultMutex when the
        /// thread ends.
        /// </summary>
        private
        String MainThreadResult;

        private
        Object MainThreadResultMutex = new Object();

        /// <summary>
        /// Set once the modem's implementation has been chosen and reset to null on each
        /// disconnect, so ModemRef is null while no identified modem is connected.
        /// </summary>
        private
        ATModem_Generic m_ModemRef;

        public
        ATModem_Generic ModemRef { get { return m_ModemRef; } }

        /// <summary>
        /// True only while the main loop is enabled and its thread exists and is alive; it stays
        /// true during reconnect pauses.
        /// </summary>
        public
        bool IsWorking { get { return (mv_MainLoopEnable && MainThread != null && MainThread.IsAlive); } }

        #region Tasks Executor Methods
        /// <summary>
        /// Idle wait of the main loop: blocks in 500 ms slices until bytes are buffered, a pulse
        /// arrives from DataReceived or AddTask, the timeout runs out or operation is stopped. It
        /// then returns the buffered byte count, which is 0 when only a new task woke it.
        /// </summary>
        private
        int WaitForReadOrNewTaskAdded( SerialPort sPort, int waitTimeoutMS, out string errorStr )
        {
            errorStr = null;
            int readedBytes = 0;
            int waitTime_MS;
            try
            {
                mv_WaitDataEnable = true;
                mv_WaitCommandEnable = true;
                waitTime_MS = waitTimeoutMS;
                // With a 2500 ms timeout the loop allows at most five unsignalled 500 ms slices;
                // the last slice still lasts up to 500 ms even when less timeout remains.
                while (mv_OperationEnable && sPort.BytesToRead == 0 && waitTime_MS > 0)
                {
                    lock ( m_DataOrTaskReceivedMutex )
                    {
                        // A pulse ends the wait at once, whether it came from data or from a
                        // queued task; the caller tells the two apart by the returned count.
                        if (Monitor.Wait(m_DataOrTaskReceivedMutex, 500))//Ждём данные или команду в очереди
                        {
                            break;
                        }
                        else
                        {
                            waitTime_MS -= 500;
                        }
                    }
                }

                // Both flags are cleared before returning, so later DataReceived and AddTask calls
                // stop pulsing a monitor that no one waits on.
                mv_WaitDataEnable = false;
                mv_WaitCommandEnable = false;
                readedBytes = sPort.BytesToRead;
            }
            catch (Exception exc)
            {
                // Timeouts are not treated as errors; the text of any other exception goes to
                // errorStr, which the main loop takes as a broken channel.
                if (!(exc is TimeoutException))
                {
                    errorStr = exc.Message;
                }
            }
            return readedBytes;
        }

        /// <summary>
        /// Waits for the first bytes of a command's answer, and only DataReceived can wake it.
        /// After a pulse the loop re-checks BytesToRead instead of breaking, so it returns once
        /// bytes are buffered, the timeout is used up in 100 ms slices, or operation stops.
        /// </summary>
        private
        int WaitForReadData( SerialPort sPort, int waitTimeoutMS, out string errorStr )
        {
            errorStr = null;
            int readedBytes = 0;
            int waitTime_MS;
            try
            {
                mv_WaitDataEnable = true;
                mv_WaitCommandEnable = false;
                waitTime_MS = waitTimeoutMS;
                while ( mv_OperationEnable && sPort.BytesToRead == 0 && waitTime_MS > 0 )
                {
                    lock ( m_DataOrTaskReceivedMutex )
                    {
                        if ( !Monitor.Wait( m_DataOrTaskReceivedMutex, 100 ) )
                        {
                            // Only unsignalled slices use up the timeout, so a 1000 ms timeout
                            // allows at most ten quiet 100 ms slices; pulses that find no bytes
                            // yet cost nothing.
                            waitTime_MS -= 100;
                        }
                    }
                }

                mv_WaitDataEnable = false;
                readedBytes = sPort.BytesToRead;
            }
            catch ( Exception exc )
            {
                if ( !( exc is TimeoutException ) )
                {
                    errorStr = exc.Message;
                }
            }
            return readedBytes;
        }

        /// <summary>
        /// Writes bytesToWrite bytes in pieces no larger than the free space in the port's output
        /// buffer, sleeping 100 ms whenever it is full. Returns the count written, or -1 with an
        /// error text if operation stopped before all bytes went out.
        /// </summary>
        private
        int Send(SerialPort sPort, Byte[] dataBuf, int bytesToWrite, out string errorStr)
        {
            errorStr = null;
            int blockSize;
            int bytesWrited = 0;
            int dataPassed;
            int timeout_ms = 0;
            try
            {
                do
                {
                    // Free space is the buffer size minus the bytes still pending, e.g. 2048 -
                    // 2000 = 48 bytes may be written in this round.
                    blockSize = sPort.WriteBufferSize - sPort.BytesToWrite;
                    if (blockSize > 0)
                    {
                        timeout_ms = 0;
                        // The piece is the smaller of the free space and what is left, e.g. 48
                        // free and 300 left gives 48, while 48 free and 20 left gives 20.
                        dataPassed = (bytesToWrite - bytesWrited) > blockSize ? blockSize : (bytesToWrite - bytesWrited);
                        sPort.Write(dataBuf, bytesWrited, dataPassed);
                        bytesWrited += dataPassed;
                    }
                    else
                    {
                        Thread.Sleep(100);
                        timeout_ms += 100;
                    }
                }
                while (bytesWrited < bytesToWrite && mv_OperationEnable);
                if (bytesWrited < bytesToWrite)
                {
                    if (mv_OperationEnable)
                    {
                        errorStr = "Превышен таймаут ожидания записи из-за переполнения буфера";
                    }
                    else
                    {
                        errorStr = "Компонент завершает работу";
                        // -1 lets a caller tell a shutdown apart from a partial write.
                        bytesWrited = -1;
                    }
                }
            }
            catch (Exception exc)
            {
                errorStr = exc.Message;
            }
            return bytesWrited;
        }

        /// <summary>
        /// Reads up to bytesToRead bytes into dataBuf at offset: it takes whatever is buffered,
        /// then polls in 10 ms steps for more. It returns when the count is reached, operation
        /// stops, or no new byte arrives within 20 ms plus additionalTimeoutMS. Each successful
        /// read stamps lastRcvDataTS with the watcher's time, which callers use for the pause
        /// before a send and for NO CARRIER timing.
        /// </summary>
        private
        int ReceiveNext(SerialPort sPort, Byte[] dataBuf, int offset, int bytesToRead, int additionalTimeoutMS, out string errorStr, Stopwatch watcher, ref TimeSpan lastRcvDataTS )
        {
            errorStr = null;
            int readedBytes = 0;
            try
            {
                int read;
                int available = sPort.BytesToRead;
                do
                {
                    int need2Read = bytesToRead - readedBytes;
                    // Only bytes already buffered are requested, so Read does not block waiting
                    // for the rest; with none buffered it is not called at all.
                    int toRead = (available < need2Read) ? available : need2Read;
                    read = (toRead > 0) ? sPort.Read(dataBuf, offset + readedBytes, toRead) : 0;
                    if (read > 0)
                    {
                        lastRcvDataTS = watcher.Elapsed;
                    }
                    readedBytes += read;
                    // Refreshed after each read, so the outer loop continues only while more bytes
                    // are already waiting.
                    available = sPort.BytesToRead;
                    if ( readedBytes < bytesToRead)
                    {
                        // The silence window restarts after every read. With additionalTimeoutMS 0
                        // it is 20 ms, so two 10 ms sleeps without a new byte end the read; in CSD
                        // mode it is 820 ms.
                        int waitingByte = C_ReadCharToCharTimeout_MS + additionalTimeoutMS;
                        int pause = C_WindowsShedulerTick_MS;
                        do
                        {
                            // When less than one scheduler tick remains, Sleep(0) only yields and
                            // waitingByte is not reduced.
                            pause = ( waitingByte < C_WindowsShedulerTick_MS ) ? 0 : C_WindowsShedulerTick_MS;
                            Thread.Sleep(pause);
                            waitingByte -= pause;
                            available = sPort.BytesToRead;
                        }
                        while (mv_OperationEnable && available == 0 && waitingByte > 0);
                    }
                }
                while (mv_OperationEnable && available > 0 && readedBytes < bytesToRead);
            }
            catch (Exception exc)
            {
                // An exception ends the read; the bytes already stored are still counted in the
                // return value.
                errorStr = exc.Message;
            }
            return readedBytes;
        }

        /// <summary>
        /// Sleeps time_ms in 100 ms chunks, then rounds the remainder up to a multiple of the 10 ms
        /// tick. It checks mv_OperationEnable between chunks so a stop cuts the pause short, and
        /// returns whether operation is still enabled.
        /// </summary>
        private
        bool MakeSleep_Fine10ms(int time_ms)
        {
            int c = time_ms / 100;
            int f = time_ms % 100;

            while (c > 0 && mv_OperationEnable)
            {
                Thread.Sleep(100);
                c--;
            }

            if (mv_OperationEnable && f != 0)
            {
                if (f > C_WindowsShedulerTick_MS)
                {
                    // Example: 255 ms gives two 100 ms sleeps and f = 55, which is not a multiple
                    // of 10, so Sleep(65); 250 ms gives Sleep(50); a remainder of 5 ms sleeps a
                    // full 10 ms.
                    Thread.Sleep(f + (f % C_WindowsShedulerTick_MS == 0 ? 0 : C_WindowsShedulerTick_MS));
                }
                else
                {
                    Thread.Sleep(C_WindowsShedulerTick_MS);
                }
            }
            return mv_OperationEnable;
        }

        /// <summary>
        /// Sleeps in 200 ms chunks, then in whole 10 ms ticks of the remainder. It then spins with
        /// Sleep(0) and SpinWait until the shared Stopwatch reaches the start time plus time_ms, so
        /// the pause ends close to the exact millisecond.
        /// </summary>
        private
        bool MakeSleep_Fine_1ms( int time_ms, ref Stopwatch hpet_watcher_global )
        {
            long beginPausePoint = hpet_watcher_global.ElapsedMilliseconds;
            long doPausePoint = beginPausePoint + time_ms;

            int cycle,rem,ticks;
            //Выполняем сон в шагах по 200 мс
            cycle = Math.DivRem( time_ms, 200, out rem );
            // A stop is checked between 200 ms sleeps, so it can take up to 200 ms to be seen.
            while ( cycle -- > 0 && mv_OperationEnable )
            {
                Thread.Sleep( 200 );
            }
            //Остаток выполняем через примерно 10 мс шаг
            if ( mv_OperationEnable && rem != 0 )
            {
                // Example: 450 ms gives two 200 ms sleeps; rem 50 gives five ticks and Sleep(50),
                // and the spin covers any shortfall against the 450 ms target. When time_ms is a
                // multiple of 200 this whole stage, spin included, is skipped.
                ticks = Math.DivRem( rem, C_WindowsShedulerTick_MS, out rem );
                if ( ticks > 0 )
                {
                    Thread.Sleep( ticks * C_WindowsShedulerTick_MS );
                }
                while ( doPausePoint - hpet_watcher_global.ElapsedMilliseconds > 0 )
                {
                    Thread.Sleep( 0 );
                    // SpinWait after Sleep(0) spends CPU time to hit the end point more precisely
                    // than the 10 ms tick allows.
                    Thread.SpinWait( 1000 );
                }
            }
            return mv_OperationEnable;
        }

        /// <summary>
        /// Returns null when the port opened, otherwise the error text. The name is checked against
        /// the system's port list first, so a missing port gives a message rather than an
        /// exception.
        /// </summary>
        private static
        string SetupSerialPortAndOpen(SerialPort serPortRef, ModemConnectionInfo connInfo)
        {
            string result =  null;
            string[] serialPorts = SerialPort.GetPortNames();
            if (Array.IndexOf(serialPorts, connInfo.SerialPortName) >= 0)
            {
                try
                {
                    // Data bits are fixed at 8; speed, stop bits, parity and handshake come from
                    // connInfo.
                    serPortRef.DataBits = 8;//D8
                    serPortRef.PortName = connInfo.SerialPortName;//COM2, COM3, COM4, COM5
                    serPortRef.BaudRate = connInfo.BaudRate;//9600, 19200, 38400, 57600, 115200
                    serPortRef.StopBits = connInfo.StopBits;//StopBits.None, StopBits.One, StopBits.Two
                    serPortRef.Parity = connInfo.Parity;//Parity.None, Parity.Odd, Parity.Even, Parity.Mark
                    serPortRef.Handshake = connInfo.Handshake;
                    serPortRef.Open();
                }
                catch (Exception exc)
                {
                    result = exc.Message;
                }
            }
            else
            {
                result = "Порт " + connInfo.SerialPortName + " не существует";
            }
            return result;
        }

        /// <summary>
        /// Blocks until minPause_MS have passed since lastEndRcvData, the time the last byte of an
        /// earlier answer was read: coarse 50 ms sleeps first, then whole 10 ms ticks, then a spin
        /// to the exact point. Example: last byte at 1000 ms, minimum 120 ms and now 1030 ms give a
        /// pause of 90, which becomes one 50 ms sleep, about 40 ms as four 10 ms ticks, and a spin
        /// for any remainder.
        /// </summary>
        private
        void WaitTimeBeforeSendCommand( Stopwatch hpet_watcher, TimeSpan lastEndRcvData, int minPause_MS  )
        { 
            double absoluteEndPause = (lastEndRcvData.TotalMilliseconds + minPause_MS);
            int pause = (int)Math.Ceiling( absoluteEndPause- hpet_watcher.ElapsedMilliseconds);
            if (pause > 0)
            {
                int c50ms = pause / 50;
                if (c50ms > 0)
                {
                    while (c50ms-- > 0 && mv_OperationEnable)
                    {
                        Thread.Sleep(50);
                    }
                    // The remainder is recomputed from the clock, since Sleep(50) returns no
                    // earlier than asked and often later, so the later stages work from the real
                    // time left.
                    pause = (int)Math.Ceiling(absoluteEndPause - hpet_watcher.ElapsedMilliseconds);
                }
                if (mv_OperationEnable && pause > 0)
                {
                    int rem;
                    int ticks = Math.DivRem(pause, C_WindowsShedulerTick_MS, out rem);
                    if (ticks > 0)
                    {
                        Thread.Sleep(ticks * C_WindowsShedulerTick_MS);
                    }
                    if (mv_OperationEnable)
                    {
                        while ((absoluteEndPause - hpet_watcher.ElapsedMilliseconds) > 0)
                        {
                            Thread.Sleep(0);
                            Thread.SpinWait(1000);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detects NO CARRIER: the received bytes must start with one of the first two entries of
        /// TaskForCallRemoteModem.EndATCommandSubstrings. The timing must also show more than
        /// maxRcvDataTimeout ms in delta_RcvEnd_RcvBeg, with delta_RcvBegEnd at most 0.05 ms. A
        /// matching prefix with other timing returns false, and only the first matching variant is
        /// tested.
        /// </summary>
        private static
        bool IsReceived_NOCARRIER(double delta_RcvBegEnd, double delta_RcvEnd_RcvBeg, double maxRcvDataTimeout, Byte[] rcvDataBuf, int readedBytes )
        {
            if (readedBytes <= 0 )
            {
                return false;
            }

            bool result = false;

            for (int checkVariant = 0; checkVariant < 2; checkVariant++)
            {
                if (readedBytes >= TaskForCallRemoteModem.EndATCommandSubstrings[checkVariant].Length)
                {
                    bool isEqualString = true;
                    for (int charIndex = 0; isEqualString && charIndex < TaskForCallRemoteModem.EndATCommandSubstrings[checkVariant].Length; charIndex++)
                    {
                        // Only the start of the buffer is compared, byte by byte against the
                        // string's characters, so the text does not match when other bytes come
                        // before it.
                        isEqualString = TaskForCallRemoteModem.EndATCommandSubstrings[checkVariant][charIndex] == rcvDataBuf[charIndex];
                    }
                    if (isEqualString)
                    {
                        result = (delta_RcvEnd_RcvBeg > maxRcvDataTimeout && delta_RcvBegEnd <= 0.05);
                        break;
                    }
                }
            }

            return result;
        }

        #endregion


        //-----------
        #region Main Thread Method

        private
        void M_MainThreadImpl(object myConnInfoObj)
        {
            // The connection settings come from StartWorker and stay the same for every reconnect
            // of this thread.
            ModemConnectionInfo myConnInfo = myConnInfoObj as ModemConnectionInfo;
            SerialPort modemIOChannel = null;

            // The initialization task is created once and Reset before each connection attempt.
            TaskForInitializeModem t_AtInit = new TaskForInitializeModem();

            string IOErrorStr = null;
            string WorkerErrorStr = null;

            // ioChannelStateNow is the last reported state and ioChannelStateNew the target; each
            // change is reported with both before Now is updated, so every report carries its
            // previous state.
            IOChannelState ioChannelStateNow = IOChannelState.Undefined;
            IOChannelState ioChannelStateNew = IOChannelState.Undefined;
            IOChannelStateArg iocsArg = null;
            Stopwatch hpet_watcher = Stopwatch.StartNew();//Точность порядка 100-200 нс
            //-----------
            Queue<BaseTaskForModem> tasksWaitingQueue = new Queue<BaseTaskForModem>();
            // Command mode is used while AT commands are exchanged. CSD mode starts after a
            // successful TaskForCallRemoteModem and lasts until NO CARRIER or a successful
            // TaskForCloseDataSession; each mode change switches both flags together.
            bool cmdModeOnModem = true;
            bool csdModeOnModem = false;
            // Both 4096-byte buffers are reused for every task and every unsolicited read, so
            // their contents are valid only until the next read or write.
            Byte[] rcvDataBuf = new Byte[4096];
            Byte[] sndDataBuf = new Byte[4096];
            // Holds the size of the last task answer in rcvDataBuf, which the CSD NO CARRIER check
            // after a task reads.
            int rcvDataBufAnswIdx = 0;
            TimeSpan lastBeginReceivedDataTimeStamp = TimeSpan.Zero;//Время предыдущего события получения данных из буфера
            TimeSpan lastReceivedDataTimeStamp = TimeSpan.Zero;//Время предыдущего завершения получения данных из буфера
            //-----------
            TaskForATCommands repotTask = null;
            // Polling tasks built from the modem object after initialization and Reset before each
            // reuse.
            TaskForUpdateSimStatusAndSetupTA refoConfig = null;
            int refoCounter = 0;
            SimCardStatusEnum simStatNow = SimCardStatusEnum.Undefined, simStatNew = SimCardStatusEnum.Undefined;
            NetStatusEnum netStatNow = NetStatusEnum.Undefined;
            // Time of the last state report; the 10 s polling interval for network and signal
            // state is measured from it.
            TimeSpan lastReportModemSavedSimTime = (TimeSpan.Zero);
            ATModem_Generic cur_modem_object = null, impl_modem_object = null;

            // Each pass of this loop is one connection: open, initialize, serve, close, then pause
            // before retrying while mv_MainLoopEnable is set.
            do
            {
                try
                {
                    ioChannelStateNew = IOChannelState.Connecting;
                    iocsArg = new IOChannelStateArg(hpet_watcher.Elapsed, myConnInfo.SerialPortName, ioChannelStateNow, ioChannelStateNew);
                    // Connecting is reported before the port is created, then Connected or Broken
                    // depending on whether it opened.
                    Report_IOChannelStateChanged(iocsArg);
                    modemIOChannel = new SerialPort();
                    IOErrorStr = SetupSerialPortAndOpen(modemIOChannel, myConnInfo);
                    ioChannelStateNow = ioChannelStateNew;
                    ioChannelStateNew = (string.IsNullOrEmpty(IOErrorStr)) ? IOChannelState.Connected : IOChannelState.Broken;
                    iocsArg = new IOChannelStateArg(hpet_watcher.Elapsed, myConnInfo.SerialPortName, ioChannelStateNow, ioChannelStateNew);
                    Report_IOChannelStateChanged(iocsArg);
                    ioChannelStateNow = ioChannelStateNew;
                    if (string.IsNullOrEmpty(IOErrorStr))
                    {
                        int AdditionalForAnswerTimeoutMS = 0;
                        rcvDataBufAnswIdx = 0;
                        modemIOChannel.ReadTimeout = 1000;
                        modemIOChannel.WriteTimeout = 1000;
                        // Attached only after a successful open; from then on the handler pulses
                        // the wait monitor whenever bytes arrive.
                        modemIOChannel.DataReceived += modemIOChannel_DataReceivedHandle;

                        // Every wait, sleep and read loop checks this flag, so it must be true
                        // before the first task runs.
                        mv_OperationEnable = true;

                        
                        // Per-connection modem state starts over, so the modem is identified and
                        // polled from scratch after every reconnect.
                        repotTask = null;
                        refoConfig = null;
                        refoCounter = 0;
                        simStatNow = SimCardStatusEnum.Undefined;
                        simStatNew = SimCardStatusEnum.Undefined;
                        netStatNow = NetStatusEnum.Undefined;
                        lastReportModemSavedSimTime = TimeSpan.Zero;

                        cur_modem_object = null;
                        impl_modem_object = null;

                        t_AtInit.Reset();
                        IOErrorStr = null;

                        // Initialization runs as an ordinary task; an I/O error in it marks the
                        // channel Broken and the main loop is skipped.
                        ProcessTaskForModem(t_AtInit, AdditionalForAnswerTimeoutMS,
                            modemIOChannel, ref IOErrorStr, ref WorkerErrorStr,
                            hpet_watcher, rcvDataBuf, sndDataBuf,
                            ref lastBeginReceivedDataTimeStamp, ref lastReceivedDataTimeStamp, ref rcvDataBufAnswIdx);
                        if (!string.IsNullOrEmpty(IOErrorStr))
                        {
                            ioChannelStateNew = IOChannelState.Broken;
                        }
                        else
                        {
                            // Without ModemInitialized, cur_modem_object stays null, the main loop
                            // does not run, and the port is closed and reopened after the
                            // reconnect pause.
                            if (t_AtInit.ModemInitialized)
                            {
                                cur_modem_object = new ATModem_Generic(null);
                                cur_modem_object.ModemIOChannel = myConnInfo;
                                cur_modem_object.ModemWorkerRef = this;
                                repotTask = cur_modem_object.GetTask_ModemStateReport();
                                refoConfig = cur_modem_object.GetTask_SimStatusReport();
                                cmdModeOnModem = true;
                            }
                            // Reported even when initialization failed, then with a null modem
                            // object.
                            Report_ModemStateChanged(hpet_watcher.Elapsed, 0, cur_modem_object);
                        }

                        //Основной цикл
                        while (mv_MainLoopEnable && cur_modem_object != null && ioChannelStateNew == IOChannelState.Connected)
                        {
                            // Identification repeats on every pass until the info report gives a
                            // non-empty Manufacturer; until then the polling, reading and task
                            // sections below are skipped.
                            if (impl_modem_object == null)
                            {
                                ATModem_Generic check4type;
                                TaskForATCommands infoReportTask = cur_modem_object.GetTask_ModemInfoReport();
                                ProcessTaskForModem(infoReportTask, AdditionalForAnswerTimeoutMS,
                                    modemIOChannel, ref IOErrorStr, ref WorkerErrorStr,
                                    hpet_watcher, rcvDataBuf, sndDataBuf,
                                    ref lastBeginReceivedDataTimeStamp, ref lastReceivedDataTimeStamp, ref rcvDataBufAnswIdx);
                                cur_modem_object.LoadTaskResult_AtCmd_Internal(infoReportTask);
                                Report_ModemStateChanged(hpet_watcher.Elapsed, 0, cur_modem_object);

                                if (!String.IsNullOrEmpty(cur_modem_object.Manufacturer))
                                {
                                    // A specific implementation is used when one is found for the
                                    // reported modem, otherwise the generic object; either one is
                                    // published through ModemRef.
                                    check4type = ATModem_Generic.S_GetImplementationForModem(cur_modem_object);
                                    if (check4type == null)
                                    {
                                        check4type = cur_modem_object;
                                    }
                                    impl_modem_object = check4type;
                                    m_ModemRef = impl_modem_object;
                                }
                            }

                            if (!string.IsNullOrEmpty(IOErrorStr))
                            {
                                ioChannelStateNew = IOChannelState.Broken;
                            }

                            if (impl_modem_object != null)
                            {
                                if (cmdModeOnModem && ioChannelStateNew == IOChannelState.Connected)
                                {
                                    // SIM status is polled on every pass until it reads READY.
                                    // After that this block is skipped, unless a failed CSQ or
                                    // CREG parse below sets simStatNew to UndefinedError.
                                    if (simStatNew != SimCardStatusEnum.READY)
                                    {
                                        refoConfig.Reset();
                                        ProcessTaskForModem(refoConfig,
                                            AdditionalForAnswerTimeoutMS,
                                            modemIOChannel, ref IOErrorStr, ref WorkerErrorStr,
                                            hpet_watcher, rcvDataBuf, sndDataBuf,
                                            ref lastBeginReceivedDataTimeStamp, ref lastReceivedDataTimeStamp, ref rcvDataBufAnswIdx);
                                        // ParseAnswer_CPIN gets the task's first two command
                                        // entries; a failed parse leaves simStatNow and the
                                        // reported state unchanged.
                                        bool parse_PinWasOk = impl_modem_object.ParseAnswer_CPIN(refoConfig.MyCommands[0], refoConfig.MyCommands[1], out simStatNew);
                                        if (parse_PinWasOk && simStatNew != simStatNow)
                                        {
                                            // On the first READY after Undefined the report time
                                            // is backdated by new TimeSpan(0, 0, 10), which is ten
                                            // seconds, so the 10 s check below is already met and
                                            // the network report runs on this same pass.
                                            if (simStatNew == SimCardStatusEnum.READY && simStatNow == SimCardStatusEnum.Undefined)
                                            {
                                                lastReportModemSavedSimTime = hpet_watcher.Elapsed.Subtract(new TimeSpan(0, 0, C_WindowsShedulerTick_MS));
                                            }
                                            Report_ModemStateChanged(lastReportModemSavedSimTime, 0, impl_modem_object, simStatNew, netStatNow, null, 0);
                                            simStatNow = simStatNew;
                                            // The modem object's own SIM field is kept in step
                                            // with the last reported status.
                                            impl_modem_object.mv_SimCardStatus = simStatNew;
                                        }
                                    }

                                    if (simStatNew == SimCardStatusEnum.READY)
                                    {
                                        // Network and signal state are refreshed at most once per
                                        // 10 s, counted from lastReportModemSavedSimTime.
                                        TimeSpan needPause = hpet_watcher.Elapsed - lastReportModemSavedSimTime;
                                        if (needPause.TotalSeconds >= 10)
                                        {
                                            repotTask.Reset();
                                            ProcessTaskForModem(repotTask, AdditionalForAnswerTimeoutMS,
                                                modemIOChannel, ref IOErrorStr, ref WorkerErrorStr,
                                                hpet_watcher, rcvDataBuf, sndDataBuf,
                                                ref lastBeginReceivedDataTimeStamp, ref lastReceivedDataTimeStamp, ref rcvDataBufAnswIdx);
                                            //Очень важно, чтобы объект уже получил задание + верные данные радиочасти для успешного парсинга
                                            lastReportModemSavedSimTime = hpet_watcher.Elapsed;
                                            string parse_berInfo = null;
                                            int parse_SINADValue = 0;
                                            // CREG is parsed from command entry 0 and CSQ from
                                            // entry 1. If either fails, the SIM status becomes
                                            // UndefinedError, so the SIM poll above runs again on
                                            // the next pass.
                                            bool parse_csqWasOk = impl_modem_object.ParseAnswer_CSQ(repotTask.MyCommands[1], out parse_berInfo, out parse_SINADValue);
                                            bool parse_cregWasOk = impl_modem_object.ParseAnswer_CREG(repotTask.MyCommands[0], out netStatNow);
                                            if (!parse_csqWasOk || !parse_cregWasOk)
                                            {
                                                simStatNew = SimCardStatusEnum.UndefinedError;
                                            }
                                            impl_modem_object.mv_NetStatus = netStatNow;
                                            // Cell info is optional: an implementation that
                                            // returns no task still gets a state report, without
                                            // cell data.
                                            TaskForATCommands check4repotTask = impl_modem_object.GetTask_GsmCellsInfoReport();
                                            if (check4repotTask != null)
                                            {
                                                ProcessTaskForModem(check4repotTask, AdditionalForAnswerTimeoutMS,
                                                    modemIOChannel, ref IOErrorStr, ref WorkerErrorStr,
                                                    hpet_watcher, rcvDataBuf, sndDataBuf,
                                                    ref lastBeginReceivedDataTimeStamp, ref lastReceivedDataTimeStamp, ref rcvDataBufAnswIdx);
                                                //Безопасно использовать поля объекта AtTask, т.к. это поток ATModemWorker, а от треда TModemForm события приходят только в ответ на исполнение задачи
                                                GsmCellInfo[] gci = impl_modem_object.ParseAnswer_GsmCellsInfoReport(check4repotTask);
                                                // This overload also recomputes ModemIsReady from
                                                // the SIM, network and SINAD values passed in.
                                                Report_ModemStateChanged(lastReportModemSavedSimTime, 0, impl_modem_object, simStatNew, netStatNow, parse_berInfo, parse_SINADValue, gci);
                                            }
                                            else
                                            {
                                                Report_ModemStateChanged(lastReportModemSavedSimTime, 0, impl_modem_object, simStatNew, netStatNow, parse_berInfo, parse_SINADValue, null);
                                            }
                                        }
                                    }
                                }

                                if (!String.IsNullOrEmpty(IOErrorStr))
                                {
                                    ioChannelStateNew = IOChannelState.Broken;
                                }

                                if (ioChannelStateNew == IOChannelState.Connected)
                                {
                                    //Читаем данные из порта
                                    TimeSpan readDataWaitingForTimeBegin;
                                    int need2Read;
                                    int readedBytesInAnswerCount;
                                    int tempReaded;
                                    int bufferIndex;
                                    double delta_RcvBegEnd, delta_RcvEnd_RcvBeg;

                                    // When tasks are already waiting, only the bytes buffered
                                    // right now are taken, so the next task is not delayed;
                                    // otherwise the thread idles up to 2500 ms for data or a new
                                    // task.
                                    if (tasksWaitingQueue.Count > 0)
                                    {
                                        need2Read = modemIOChannel.BytesToRead;
                                    }
                                    else
                                    {
                                        need2Read = WaitForReadOrNewTaskAdded(modemIOChannel, 2500, out IOErrorStr);
                                        if (!string.IsNullOrEmpty(IOErrorStr))
                                        {
                                            ioChannelStateNew = IOChannelState.Broken;
                                        }
                                    }

                                    // Data seen here was not requested by a task, e.g. unsolicited
                                    // modem messages or CSD data.
                                    if (ioChannelStateNew == IOChannelState.Connected && need2Read > 0)
                                    {
                                        readDataWaitingForTimeBegin = hpet_watcher.Elapsed;
                                        bufferIndex = 0;
                                        readedBytesInAnswerCount = 0;
                                        do
                                        {
                                            // The first call takes everything announced, up to the
                                            // buffer size; later calls ask for one byte each. The
                                            // loop therefore ends once one silence window passes
                                            // without a byte, or when the 4096-byte buffer is
                                            // full.
                                            tempReaded = ReceiveNext(modemIOChannel, rcvDataBuf, bufferIndex,
                                                bufferIndex == 0 ? Math.Min(need2Read, rcvDataBuf.Length) : 1,
                                                AdditionalForAnswerTimeoutMS + ((cmdModeOnModem) ?
                                                0 : C_GsmModem_CsdModeBytePerByteMaxDelay_MS),
                                                out IOErrorStr, hpet_watcher, ref lastReceivedDataTimeStamp);
                                            // A zero count means the silence window passed; an
                                            // error also ends reading, and its text marks the
                                            // channel Broken below.
                                            if (tempReaded <= 0 || !string.IsNullOrEmpty(IOErrorStr))
                                            {
                                                break;
                                            }
                                            bufferIndex += tempReaded;
                                            readedBytesInAnswerCount++;
                                        }
                                        while (mv_OperationEnable && bufferIndex < rcvDataBuf.Length);

                                        
                                        // Both deltas are in ms: the first runs from the start of
                                        // this read to its last byte, the second from the start of
                                        // the last task answer to this read's last byte.
                                        // IsReceived_NOCARRIER takes them in that order.
                                        delta_RcvBegEnd = (lastReceivedDataTimeStamp - readDataWaitingForTimeBegin).TotalMilliseconds;
                                        delta_RcvEnd_RcvBeg = (lastReceivedDataTimeStamp - lastBeginReceivedDataTimeStamp).TotalMilliseconds;

                                        // Received bytes are reported as hyphen-separated hex,
                                        // e.g. bytes 0x4F and 0x4B become 4F-4B.
                                        String showStr = BitConverter.ToString(rcvDataBuf, 0, bufferIndex);
                                        Report_DataSendedOrReceived(hpet_watcher.Elapsed, DataDirection.Received, showStr);

                                        // Only in CSD mode can unsolicited data switch the worker
                                        // back to command mode.
                                        if (csdModeOnModem)
                                        {
                                            bool checkIfNOCARRIER = IsReceived_NOCARRIER(delta_RcvBegEnd, delta_RcvEnd_RcvBeg, 2000, rcvDataBuf, bufferIndex );
                                            if (checkIfNOCARRIER)
                                            {
                                                cmdModeOnModem = true;
                                                csdModeOnModem = false;
                                            }
                                        }
                                    }
                                }

                                if (!string.IsNullOrEmpty(IOErrorStr))
                                {
                                    ioChannelStateNew = IOChannelState.Broken;
                                }

                                if (ioChannelStateNew == IOChannelState.Connected)
                                {
                                    //Активация загруженных комманд
                                    lock (m_CommandsForModem)
                                    {
                                        if (m_CommandsForModem.Count != 0)
                                        {
                                            while (m_CommandsForModem.Count != 0)
                                            {
                                                tasksWaitingQueue.Enqueue(m_CommandsForModem.Dequeue());
                                            }
                                        }
                                    }

                                    if (mv_MainLoopEnable && ioChannelStateNew == IOChannelState.Connected)
                                    {
                                        //Проверка очереди заданий
                                        if (tasksWaitingQueue.Count > 0)
                                        {
                                            // Re-enabled before each task so that
                                            // ProcessTaskForModem's step loop can run.
                                            mv_OperationEnable = true;
                                            // Only one task runs per pass; the loop then reads
                                            // again and, because tasks remain queued, does not
                                            // idle before the next one.
                                            BaseTaskForModem newTask = tasksWaitingQueue.Dequeue();
                                            if (newTask != null)
                                            {
                                                // Time of the last byte before this task, used below
                                                // to measure how long the task waited before its
                                                // answer began.
                                                TimeSpan time_point_12 = lastReceivedDataTimeStamp;
                                                // In CSD mode every byte gets the 800 ms extra
                                                // silence window, for task answers just as for
                                                // unsolicited reads.
                                                ProcessTaskForModem(newTask, AdditionalForAnswerTimeoutMS + ((cmdModeOnModem) ? 0 : C_GsmModem_CsdModeBytePerByteMaxDelay_MS), modemIOChannel, ref IOErrorStr, ref WorkerErrorStr,
                                                    hpet_watcher, rcvDataBuf, sndDataBuf,
                                                    ref lastBeginReceivedDataTimeStamp, ref lastReceivedDataTimeStamp, ref rcvDataBufAnswIdx);
                                                //Считаем прошедше время для фильтрации запроса на отключение CSD вызова
                                                if (newTask is TaskForCallRemoteModem)
                                                {
                                                    TaskForCallRemoteModem csdCallTask = (TaskForCallRemoteModem)newTask;
                                                    // Only a successful call switches to CSD mode; later
                                                    // reads then use the long byte window and the NO
                                                    // CARRIER checks.
                                                    if (csdCallTask.CallOK)
                                                    {
                                                        csdModeOnModem = true;
                                                        cmdModeOnModem = false;
                                                    }
                                                }
                                                else if (newTask is TaskForCloseDataSession)
                                                {
                                                    TaskForCloseDataSession closeCallTask = (TaskForCloseDataSession)newTask;
                                                    // An empty error text counts as the session being
                                                    // closed; with an error the worker stays in CSD
                                                    // mode.
                                                    if (string.IsNullOrEmpty(closeCallTask.TaskErrorTxt))
                                                    {
                                                        csdModeOnModem = false;
                                                        cmdModeOnModem = true;
                                                    }
                                                }
                                                else if (csdModeOnModem)
                                                {
                                                    // Any other task run in CSD mode has its answer
                                                    // checked for NO CARRIER. The answer's own receive
                                                    // span is passed as the first delta, and the gap
                                                    // from the previous data to the answer's start as
                                                    // the second.
                                                    double delta_command_send_time = (lastBeginReceivedDataTimeStamp - time_point_12).TotalMilliseconds;
                                                    double delta_receiving_time = (lastReceivedDataTimeStamp - lastBeginReceivedDataTimeStamp).TotalMilliseconds;
                                                    bool checkIfNOCARRIER = IsReceived_NOCARRIER(delta_receiving_time, delta_command_send_time, 2000, rcvDataBuf, rcvDataBufAnswIdx);
                                                    if (checkIfNOCARRIER)
                                                    {
                                                        cmdModeOnModem = true;
                                                        csdModeOnModem = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // State changes inside the loop are reported once, at the end of
                                // the pass.
                                if (ioChannelStateNew != ioChannelStateNow)
                                {
                                    iocsArg = new IOChannelStateArg(hpet_watcher.Elapsed, myConnInfo.SerialPortName, ioChannelStateNow, ioChannelStateNew);
                                    Report_IOChannelStateChanged(iocsArg);
                                    ioChannelStateNow = ioChannelStateNew;
                                }
                            }
                        }

                        //Уведомляем модем об окончании сессии
                        if (impl_modem_object != null)
                        {
                            // A connection ending in CSD mode hands the implementation's
                            // close-session task to ProcessTaskForModem before the port is closed.
                            if (csdModeOnModem)
                            {
                                TaskForCloseDataSession closeCallTask = impl_modem_object.GetTask_CloseDataSession(null);
                                ProcessTaskForModem(closeCallTask, AdditionalForAnswerTimeoutMS, modemIOChannel, ref IOErrorStr, ref WorkerErrorStr,
                                    hpet_watcher, rcvDataBuf, sndDataBuf,
                                    ref lastBeginReceivedDataTimeStamp, ref lastReceivedDataTimeStamp, ref rcvDataBufAnswIdx);
                                if (string.IsNullOrEmpty(closeCallTask.TaskErrorTxt))
                                {
                                    csdModeOnModem = false;
                                    cmdModeOnModem = true;
                                }
                            }
                        }

                        //Очищаем очередь заданий
                        tasksWaitingQueue.Clear();
                        // Tasks not yet run are dropped on disconnect, including those still in
                        // the shared queue, and they get no Completed report.
                        lock (m_CommandsForModem)
                        {
                            m_CommandsForModem.Clear();
                        }

                        // Reports a Broken state reached on the last pass, which left the loop
                        // before its own report.
                        if (ioChannelStateNow != ioChannelStateNew)
                        {
                            iocsArg = new IOChannelStateArg(hpet_watcher.Elapsed, myConnInfo.SerialPortName, ioChannelStateNow, ioChannelStateNew);
                            Report_IOChannelStateChanged(iocsArg);
                            ioChannelStateNow = ioChannelStateNew;
                        }
                        // Clearing these makes the next connection identify the modem again.
                        impl_modem_object = null;
                        m_ModemRef = null;
                    }
                }
                catch (Exception exc)
                {
                    // An exception ends this connection; its text becomes the thread result if the
                    // worker then stops.
                    IOErrorStr = exc.Message;
                }
                finally
                {
                    if (modemIOChannel != null)
                    {
                        try
                        {
                            // Disconnecting is reported only for an open port and is followed by
                            // Disconnected; if Close or Dispose throws, the final report is Error
                            // instead.
                            if (modemIOChannel.IsOpen)
                            {
                                ioChannelStateNew = IOChannelState.Disconnecting;
                                iocsArg = new IOChannelStateArg(hpet_watcher.Elapsed, myConnInfo.SerialPortName, ioChannelStateNow, ioChannelStateNew);
                                Report_IOChannelStateChanged(iocsArg);
                                modemIOChannel.Close();
                                ioChannelStateNow = ioChannelStateNew;
                                ioChannelStateNew = IOChannelState.Disconnected;
                            }
                            modemIOChannel.Dispose();
                        }
                        catch
                        {
                            ioChannelStateNew = IOChannelState.Error;
                        }
                        m_ModemRef = null;
                        modemIOChannel = null;
                        // The final report is sent even when the port never opened, and then
                        // carries the state reached before.
                        iocsArg = new IOChannelStateArg(hpet_watcher.Elapsed, myConnInfo.SerialPortName, ioChannelStateNow, ioChannelStateNew);
                        Report_IOChannelStateChanged(iocsArg);
                    }
                }
                // MakeSleep_Fine10ms sleeps only while mv_OperationEnable is true, so the flag is
                // set first; StopWorker clears it again to cut the pause short.
                if (mv_MainLoopEnable)
                {
                    mv_OperationEnable = true;
                    MakeSleep_Fine10ms(myConnInfo.ReconnectPause_MS);
                }
            }
            while (mv_MainLoopEnable);
            // Only the last connection's error text is kept as the thread result.
            lock (MainThreadResultMutex)
            {
                MainThreadResult = IOErrorStr;
            }
        }//Конец главного контрол-метода - потока
        #endregion

        //-----------
        #region Private Methods


        private
        void ProcessTaskForModem(BaseTaskForModem taskForModem,
            int AdditionalByteToByteTimeoutMS,
            SerialPort modemIOChannel, ref string IOErrorStr, ref string WorkerErrorStr,
            Stopwatch hpet_watcher_local, Byte[] loc_RcvBuf, Byte[] loc_SndBuf,
            ref TimeSpan lastBeginReceivedDataTimeStamp, ref TimeSpan lastReceivedDataTimeStamp, ref int lastReceivedDataSize )
        {
            // Runs one task as a sequence of steps. Each step sends the command the task writes
            // into loc_SndBuf and waits for the answer, reading it either as a fixed length plus
            // an announced extra part or byte by byte until TryLoadAnswer accepts it; ParseAnswer
            // then decides whether the step succeeded. A failed step is retried until MaxStepTries
            // answers have been parsed, then skipped. Errors return through IOErrorStr, which the
            // main loop treats as a broken channel, and through WorkerErrorStr.
            int AllStepsInTask = taskForModem.AllSteps;
            //-----------
            #region Local Variables

            int steptOfTask = 0;
            // Counts steps begun, not tries, because only the first try of a step increments it;
            // together with steptOfTask it limits the loop to AllSteps.
            int attemptInTask = 0;
            int need2Write = 1;
            //Работотехнические переменные
            int toWrite, wrote;
            int answerFromModemPause;
            //Переменные для чтения
            int need2ReadPart, readed, readedPart, rcvDataBufAnswIdx;
            int stepSkipClock = 0;
            // Example: with MaxStepTries 3, a step whose answer never parses as final is sent
            // three times before the task moves to the next step.
            int maxSkipSteps = taskForModem.MaxStepTries;
            #endregion

            try
            {
                Report_TasksStatesChanged(hpet_watcher_local.Elapsed, taskForModem, steptOfTask, ModemTaskState.Started);

                // Any I/O error or a stop ends the task early; the Completed report below is still
                // sent.
                while (IOErrorStr == null && mv_MainLoopEnable && mv_OperationEnable
                        && attemptInTask < AllStepsInTask && steptOfTask < AllStepsInTask)
                {
                    //Подготовка данных для передачи
                    bool firstTryOfStep = (stepSkipClock == 0);
                    // The task may move steptOfTask itself. It returns the byte count to send,
                    // toWrite, which is used below as the answer wait in milliseconds, and
                    // answerFromModemPause, which is used as a fixed answer length in bytes; zero
                    // or less selects the byte-by-byte read.
                    need2Write = taskForModem.WriteCommandToSndBuf(loc_SndBuf, ref steptOfTask, out toWrite, out answerFromModemPause, out WorkerErrorStr);

                    if (need2Write > 0 )
                    {
                        Int32 minimalPause = taskForModem.GetPauseBeforeSend_MS(steptOfTask);
                        if (minimalPause > 0)
                        {
                            // The gap before a command is measured from the last byte received,
                            // not from the last send.
                            WaitTimeBeforeSendCommand(hpet_watcher_local, lastReceivedDataTimeStamp, minimalPause);
                        }
                        // Both buffers are discarded first, so only bytes arriving after this
                        // write are taken as the answer.
                        modemIOChannel.DiscardOutBuffer();
                        modemIOChannel.DiscardInBuffer();
                        modemIOChannel.Write(loc_SndBuf, 0, need2Write);
                        Report_DataSendedOrReceived(hpet_watcher_local.Elapsed,
                            DataDirection.Sended,
                            BitConverter.ToString(loc_SndBuf, 0, need2Write));
                    }

                    wrote = 0;
                    if (toWrite > 0)
                    {
                        // wrote holds the number of answer bytes already buffered. Zero, including
                        // when toWrite is 0, sends the step to the else branch below, which
                        // records an error and moves on without a retry.
                        wrote = WaitForReadData(modemIOChannel, toWrite, out IOErrorStr);
                    }

                    bool TrySearchFinalAnserWasOk = false;
                    need2ReadPart = 0;
                    readed = 0;
                    rcvDataBufAnswIdx = 0;
                    if (wrote > 0)
                    {
                        // Start of this answer; the CSD NO CARRIER checks measure from it.
                        lastBeginReceivedDataTimeStamp = hpet_watcher_local.Elapsed;
                        //Если задан фиксированный размер имеющегося ответа 
                        if (answerFromModemPause > 0)
                        {
                            //Пробуем прочитать **answerFromModemPause** байт
                            readed = ReceiveNext(modemIOChannel, loc_RcvBuf, 0, answerFromModemPause,
                                AdditionalByteToByteTimeoutMS, out IOErrorStr,
                                hpet_watcher_local, ref lastReceivedDataTimeStamp);
                            // Only a complete fixed part is passed to GetBytesInAnswerP2, which
                            // returns how many more bytes to read; a short fixed part gets no
                            // extra read.
                            if (readed == answerFromModemPause)
                            {
                                //Пробуем получить размер дополнительных данных по прочитанному
                                need2ReadPart = taskForModem.GetBytesInAnswerP2(steptOfTask, loc_SndBuf, need2Write, loc_RcvBuf);
                                if (need2ReadPart > 0)
                                {
                                    //Если размер дополнительных данных > 0 - читаем их
                                    rcvDataBufAnswIdx = ReceiveNext(modemIOChannel, loc_RcvBuf, readed, need2ReadPart,
                                        AdditionalByteToByteTimeoutMS, out IOErrorStr,
                                        hpet_watcher_local, ref lastReceivedDataTimeStamp);
                                }
                            }
                        }
                        else
                        {
                            //Иначе пытаемся прочитать данные от модема посимвольно с задержками + таймаутами до распознания ОК или ERROR
                            do
                            {
                                // The first read takes as many bytes as were already buffered and
                                // later reads take one byte each; TryLoadAnswer is asked after
                                // every read whether the answer is final.
                                readedPart = ReceiveNext(modemIOChannel, loc_RcvBuf, rcvDataBufAnswIdx,
                                    (rcvDataBufAnswIdx == 0) ? Math.Min(wrote, loc_RcvBuf.Length) : 1,
                                    AdditionalByteToByteTimeoutMS, out IOErrorStr,
                                    hpet_watcher_local, ref lastReceivedDataTimeStamp);
                                //Распознание ОК или ERROR происходит несколько циклов
                                if (readedPart <= 0 || !string.IsNullOrEmpty(IOErrorStr))
                                {
                                    break;
                                }
                                rcvDataBufAnswIdx += readedPart;
                                TrySearchFinalAnserWasOk = taskForModem.TryLoadAnswer(steptOfTask, loc_SndBuf, need2Write, loc_RcvBuf, rcvDataBufAnswIdx);
                            }
                            while (!TrySearchFinalAnserWasOk && mv_OperationEnable && rcvDataBufAnswIdx < loc_RcvBuf.Length);
                        }

                        // In the fixed-length path this is the fixed part plus the extra part; in
                        // the byte path readed is 0 and the whole count is in rcvDataBufAnswIdx.
                        // The caller sees it through the ref parameter.
                        lastReceivedDataSize = readed + rcvDataBufAnswIdx;

                        //Выводим визуализацию принятых данных из буфера

                        Report_DataSendedOrReceived(lastReceivedDataTimeStamp,
                                DataDirection.Received,
                                (lastReceivedDataSize > 0) ?
                                    BitConverter.ToString(loc_RcvBuf, 0, lastReceivedDataSize) :
                                    null);

                        // ParseAnswer's result, not TryLoadAnswer's, decides whether the step
                        // counts as done, and ParseAnswer may also move steptOfTask.
                        TrySearchFinalAnserWasOk = taskForModem.ParseAnswer(ref steptOfTask, loc_SndBuf, need2Write, loc_RcvBuf, lastReceivedDataSize);

                        // Progress is reported only for steps before the last; the last step's
                        // state comes with Completed.
                        if (steptOfTask < AllStepsInTask - 1)
                        {
                            //Если шаг задания - не последний в задании
                            Report_TasksStatesChanged(hpet_watcher_local.Elapsed, taskForModem, steptOfTask, ModemTaskState.ProgressReport);
                        }
                        
                        // Because of the short-circuit, stepSkipClock is incremented only on a
                        // failed parse.
                        if (TrySearchFinalAnserWasOk || ++stepSkipClock >= maxSkipSteps)
                        {
                            stepSkipClock = 0;
                            ++steptOfTask;
                        }
                    }
                    else
                    {
                        WorkerErrorStr = "Нет данных для отправки";
                        ++steptOfTask;
                    }
                    if (firstTryOfStep)
                    {
                        ++attemptInTask;//Т.к. из-за особенностей реализации операция парсинга может быть вызвана и не 1 раз, то придется считать ее отдельно
                    }
                }

                // An error already set by the task takes precedence; the worker's text only fills
                // an empty one.
                if (string.IsNullOrEmpty(taskForModem.TaskErrorTxt) && !string.IsNullOrEmpty(WorkerErrorStr) )
                {
                    taskForModem.TaskErrorTxt = WorkerErrorStr;
                }
                // IOErrorTxt is overwritten on every run, with null after a clean one.
                taskForModem.IOErrorTxt = IOErrorStr;
                Report_TasksStatesChanged(hpet_watcher_local.Elapsed, taskForModem, steptOfTask, ModemTaskState.Completed);
            }
            catch (Exception exc)
            {
                // An exception gives the task no Completed report; IOErrorStr, which includes the
                // stack trace, marks the channel Broken in the main loop.
                WorkerErrorStr = String.Format("Ошибка выполнения задания {0} на шаге {1}", taskForModem.TaskId, steptOfTask) + exc.Message;
                IOErrorStr = exc.Message + "\r\n" + exc.StackTrace;
            }
        }//Конец метода ProcessTaskForModem


        #endregion

        //-----------
        #region Event Report ModemStateChanged_Thr to Main Thread - TModemForm

        public
        event DLG_ModemStateReport ModemStateReport_Thr;

        /// <summary>
        /// Thread that raises ModemStateReport_Thr, fed by both Report_ModemStateChanged overloads.
        /// </summary>
        private
        Thread m_Thread_ModemStateReporter;

        private
        List<Object> m_ModemStateReporterMessages = new List<Object>();

        /// <summary>
        /// Recomputed by each full state report and read by other threads, hence volatile.
        /// </summary>
        public
        volatile bool ModemIsReady;

        /// <summary>
        /// Consumer loop: takes the whole pending batch under the lock, then raises events outside
        /// it, so a slow handler does not block the worker. With nothing pending it waits up to 5 s
        /// for a pulse, re-checks the list, and loops again while mv_ReporterMainLoopEnable is set.
        /// </summary>
        private
        void m_Thread_ModemStateReporterImpl()
        {
            List<Object> mxMess = new List<Object>();
            do
            {
                lock (m_ModemStateReporterMessages)
                {
                    if (m_ModemStateReporterMessages.Count != 0)
                    {
                        mxMess.AddRange(m_ModemStateReporterMessages);
                        m_ModemStateReporterMessages.Clear();
                    }
                    else
                    {
                        if (Monitor.Wait(m_ModemStateReporterMessages, 5000))
                        {
                            // Monitor allows a thread to re-enter a lock it already holds, so this
                            // block only repeats the batch copy after a pulse.
                            lock (m_ModemStateReporterMessages)
                            {
                                if (m_ModemStateReporterMessages.Count != 0)
                                {
                                    mxMess.AddRange(m_ModemStateReporterMessages);
                                    m_ModemStateReporterMessages.Clear();
                                }
                            }
                        }
                    }
                }
                // Handler exceptions are swallowed per event, so one failing subscriber does not
                // stop delivery; clearing the flag stops delivery partway through a batch.
                for (int i = 0; mv_ReporterMainLoopEnable && i < mxMess.Count; i++)
                {
                    try
                    {
                        if (mxMess[i] is ModemStateReportEventArg)
                        {
                            if (ModemStateReport_Thr != null)
                            {
                                ModemStateReport_Thr(this, mxMess[i] as ModemStateReportEventArg);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // When stopping, the undelivered remainder is left in the local list and discarded
                // along with the thread.
                if (mv_ReporterMainLoopEnable)
                {
                    mxMess.Clear();
                }
            }
            while (mv_ReporterMainLoopEnable);
        }//m_Thread_ModemStateReporterImpl

        private
        void Report_ModemStateChanged(TimeSpan _TsTick, ulong _TaskId, ATModem_Generic _ATModemRef, SimCardStatusEnum _SimCardStatus, NetStatusEnum _NetStatus, string _BER, int _SINAD, GsmCellInfo[] _advCellsInfo = null)
        {
            // Example: READY, RegInHomeNet and SINAD 12 give true; SINAD 9 or any other network
            // status gives false.
            ModemIsReady =
                _SimCardStatus == SimCardStatusEnum.READY
                && _NetStatus == NetStatusEnum.RegInHomeNet
                && _SINAD >= 10;
            // Posting is skipped while disposing, but ModemIsReady is still updated.
            if (!IsDisposing)
            {
                ModemStateReportEventArg ev = new ModemStateReportEventArg(_TsTick, _TaskId, _ATModemRef, _SimCardStatus, _NetStatus, _BER, _SINAD, _advCellsInfo);
                lock (m_ModemStateReporterMessages)
                {
                    m_ModemStateReporterMessages.Add(ev);
                    Monitor.Pulse(m_ModemStateReporterMessages);
                }
            }
        }//Report_ModemStateChanged

        /// <summary>
        /// Short form without SIM, network or signal data; it leaves ModemIsReady unchanged.
        /// </summary>
        private
        void Report_ModemStateChanged(TimeSpan _TsTick, ulong _TaskId, ATModem_Generic _ATModemRef)
        {
            if (!IsDisposing)
            {
                ModemStateReportEventArg ev = new ModemStateReportEventArg(_TsTick, _TaskId, _ATModemRef);
                lock (m_ModemStateReporterMessages)
                {
                    m_ModemStateReporterMessages.Add(ev);
                    Monitor.Pulse(m_ModemStateReporterMessages);
                }
            }
        }//Report_ModemStateChanged
        #endregion

        //-----------
        #region Event Report IOChannelStateChanged_Thr to Main Thread - TModemForm

        public
        event DLG_IOChannelStateChanged IOChannelStateChanged_Thr;

        #endregion

        //-----------
        #region Event Report DataSendedOrReceived_Thr to Main Thread - TModemForm

        public
        event DLG_DataSendedOrReceived DataSendedOrReceived_Thr;

        /// <summary>
        /// Single thread for both DataSendedOrReceived_Thr and IOChannelStateChanged_Thr, so the
        /// two kinds of events reach subscribers in the order they were posted.
        /// </summary>
        private
        Thread MessagesReporter;

        private
        List<Object> m_MessagesToReporter = new List<Object>();

        /// <summary>
        /// Same batching scheme as the modem state reporter, dispatching by argument type; objects
        /// of any other type are skipped.
        /// </summary>
        private
        void MessagesReporterImpl()
        {
            List<Object> mxMess = new List<Object>();
            do
            {
                lock (m_MessagesToReporter)
                {
                    if (m_MessagesToReporter.Count != 0)
                    {
                        mxMess.AddRange(m_MessagesToReporter);
                        m_MessagesToReporter.Clear();
                    }
                    else
                    {
                        if (Monitor.Wait(m_MessagesToReporter, 5000))
                        {
                            lock (m_MessagesToReporter)
                            {
                                if (m_MessagesToReporter.Count != 0)
                                {
                                    mxMess.AddRange(m_MessagesToReporter);
                                    m_MessagesToReporter.Clear();
                                }
                            }
                        }
                    }
                }
                for (int i = 0; mv_ReporterMainLoopEnable && i < mxMess.Count; i++)
                {
                    try
                    {
                        if (mxMess[i] is DataSendedOrReceivedEventArg)
                        {
                            if (DataSendedOrReceived_Thr != null)
                            {
                                DataSendedOrReceived_Thr(this, mxMess[i] as DataSendedOrReceivedEventArg);
                            }
                        }
                        else if (mxMess[i] is IOChannelStateArg)
                        {
                            if (IOChannelStateChanged_Thr != null)
                            {
                                IOChannelStateChanged_Thr(this, mxMess[i] as IOChannelStateArg);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if (mv_ReporterMainLoopEnable)
                {
                    mxMess.Clear();
                }
            }
            while (mv_ReporterMainLoopEnable);
        }

        /// <summary>
        /// Only queues the change; IOChannelStateChanged_Thr is raised later on MessagesReporter.
        /// </summary>
        private
        void Report_IOChannelStateChanged(IOChannelStateArg changes)
        {
            if (!IsDisposing)
            {
                lock (m_MessagesToReporter)
                {
                    m_MessagesToReporter.Add(changes);
                    Monitor.Pulse(m_MessagesToReporter);
                }
            }
        }

        /// <summary>
        /// Called for every write and read the worker reports; _DataStr is the hex text, or null
        /// for an empty answer.
        /// </summary>
        private
        void Report_DataSendedOrReceived(TimeSpan _TsTick, DataDirection _Direction, String _DataStr, int _Progress100 = 0)
        {
            if (!IsDisposing)
            {
                DataSendedOrReceivedEventArg ev = new DataSendedOrReceivedEventArg(_TsTick, _Direction, _DataStr, _Progress100);
                lock (m_MessagesToReporter)
                {
                    m_MessagesToReporter.Add(ev);
                    Monitor.Pulse(m_MessagesToReporter);
                }
            }
        }

        #endregion

        //-----------
        #region Event Report TaskStateChanged_Thr to Main Thread - TModemForm

        public
        event DLG_TaskStateReport TaskStateChanged_Thr;

        private
        Thread TasksStatesReporter;

        private
        List<TaskStateReportEventArg> m_TasksStatesToReporter = new List<TaskStateReportEventArg>();

        /// <summary>
        /// Delivers task state reports: a task's own TaskStatusReportCallback takes precedence, and
        /// TaskStateChanged_Thr is raised only for tasks without one.
        /// </summary>
        private
        void TasksStatesReporterImpl()
        {
            List<TaskStateReportEventArg> mxTaskReport = new List<TaskStateReportEventArg>();
            do
            {
                lock (m_TasksStatesToReporter)
                {
                    if (m_TasksStatesToReporter.Count != 0)
                    {
                        mxTaskReport.AddRange(m_TasksStatesToReporter);
                        m_TasksStatesToReporter.Clear();
                    }
                    else
                    {
                        if (Monitor.Wait(m_TasksStatesToReporter, 5000))
                        {
                            lock (m_TasksStatesToReporter)
                            {
                                if (m_TasksStatesToReporter.Count != 0)
                                {
                                    mxTaskReport.AddRange(m_TasksStatesToReporter);
                                    m_TasksStatesToReporter.Clear();
                                }
                            }
                        }
                    }
                }
                for (int i = 0; mv_ReporterMainLoopEnable && i < mxTaskReport.Count; i++)
                {
                    try
                    {
                        if (mxTaskReport[i] != null)
                        {
                            if (mxTaskReport[i].TaskRef_ThrUnsafe.TaskStatusReportCallback != null)
                            {
                                mxTaskReport[i].TaskRef_ThrUnsafe.TaskStatusReportCallback(this, mxTaskReport[i]);
                            }
                            else if (TaskStateChanged_Thr != null)
                            {
                                TaskStateChanged_Thr(this, mxTaskReport[i]);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Unlike the other reporters, this one clears the batch even when stopping.
                mxTaskReport.Clear();
            }
            while (mv_ReporterMainLoopEnable);
        }

        /// <summary>
        /// Unlike the other report methods, it does not check IsDisposing.
        /// </summary>
        private
        void Report_TasksStatesChanged(TimeSpan _TsTick, BaseTaskForModem _TaskRef, int curStep, ModemTaskState _TaskState)
        {
            TaskStateReportEventArg ev = new TaskStateReportEventArg(_TsTick, _TaskRef, curStep, _TaskState);
            lock (m_TasksStatesToReporter)
            {
                m_TasksStatesToReporter.Add(ev);
                Monitor.Pulse(m_TasksStatesToReporter);
            }
        }

        #endregion


        //-----------
        #region Общие методы интерфейса и системы
        /// <summary>Запуск модулей платформы</summary>
        public
        ATModemWorker()
        {
            // Set before the threads start, so their loops run from the first pass.
            mv_ReporterMainLoopEnable = true;

            MessagesReporter = new Thread(MessagesReporterImpl);
            // Foreground threads keep the process alive until Dispose ends them.
            MessagesReporter.IsBackground = false;
            MessagesReporter.Start();

            TasksStatesReporter = new Thread(TasksStatesReporterImpl);
            TasksStatesReporter.IsBackground = false;
            TasksStatesReporter.Start();
            
            m_Thread_ModemStateReporter = new Thread(m_Thread_ModemStateReporterImpl);
            m_Thread_ModemStateReporter.IsBackground = false;
            m_Thread_ModemStateReporter.Start();

            modemIOChannel_DataReceivedHandle = new SerialDataReceivedEventHandler(modemIOChannel_DataReceived);
        }

        public
        void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            else
            {
                // The worker is stopped first, so no new reports are produced while the reporters
                // shut down.
                StopWorker();

                IsDisposing = true;
                // The flag is cleared before the pulses, so each woken reporter leaves its loop.
                mv_ReporterMainLoopEnable = false;
                lock (m_TasksStatesToReporter)
                {
                    Monitor.Pulse(m_TasksStatesToReporter);
                }

                lock (m_MessagesToReporter)
                {
                    // Pending channel, data and modem state messages are dropped rather than
                    // delivered.
                    m_MessagesToReporter.Clear();
                    Monitor.Pulse(m_MessagesToReporter);
                }

                lock (m_ModemStateReporterMessages)
                {
                    m_ModemStateReporterMessages.Clear();
                    Monitor.Pulse(m_ModemStateReporterMessages);
                }
                //Дожидаемся завершения ранее запущенных потоков событий, т.к. они используют ссылку на передаваемый визуальный объект (форму-монитора)
                if (TasksStatesReporter != null && TasksStatesReporter.IsAlive)
                {
                    TasksStatesReporter.Join();
                    TasksStatesReporter = null;
                }
                // Joined in 3 s slices until the thread ends.
                if (MessagesReporter != null && MessagesReporter.IsAlive)
                {
                    while (!MessagesReporter.Join(3000)) ;
                    MessagesReporter = null;
                }
                if (m_Thread_ModemStateReporter != null && m_Thread_ModemStateReporter.IsAlive)
                {
                    while (!m_Thread_ModemStateReporter.Join(3000)) ;
                    m_Thread_ModemStateReporter = null;
                }
                IsDisposed = true;
                IsDisposing = false;
            }
        }

        public
        void StartWorker(ModemConnectionInfo myConnInfo)
        {
            // A new foreground thread is created on each call; the connection info is handed to it
            // as the thread argument.
            MainThread = new Thread(M_MainThreadImpl);
            MainThread.IsBackground = false;
            // Enabled before the thread starts, so the thread's first loop check passes.
            mv_MainLoopEnable = true;
            MainThread.Start(myConnInfo);
        }

        public
        void StopWorker()
        {
            // Clearing mv_OperationEnable first makes any running wait, read or sleep give up at
            // its next check.
            mv_OperationEnable = false;
            mv_MainLoopEnable = false;
            //Дожидаемся завершения активного потока
            if (MainThread != null && MessagesReporter.IsAlive)
            {
                // The pulse wakes the main thread if it is idle in WaitForReadOrNewTaskAdded;
                // otherwise it could stay there for up to 500 ms.
                lock ( m_DataOrTaskReceivedMutex )
                {
                    Monitor.Pulse( m_DataOrTaskReceivedMutex );
                }
                // Blocks the caller until the thread has closed the port and stored its result.
                MainThread.Join();
                MainThread = null;
            }
        }


        public
        ulong AddTask(BaseTaskForModem task)
        {
            // Numbers tasks from 1 upward and returns the number; the task runs later on the main
            // thread, and its progress arrives through the task state reports.
            ulong taskId = ++m_MyTaskNumber;
            task.TaskId = taskId;
            lock (m_CommandsForModem)
            {
                m_CommandsForModem.Enqueue(task);
            }
            // The pulse is needed only while the main thread is idle; otherwise it drains the
            // queue on its next pass anyway.
            if (mv_WaitCommandEnable)
            {
                lock (m_DataOrTaskReceivedMutex)
                {
                    Monitor.Pulse(m_DataOrTaskReceivedMutex);
                }
            }
            return taskId;
        }
        #endregion
    }
}// Enf of namespace
