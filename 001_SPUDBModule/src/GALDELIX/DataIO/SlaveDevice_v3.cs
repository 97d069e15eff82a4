using System;
using System.Collections.Generic;
using System.Linq;

namespace GALDELIX.DataIO
{
    /// <summary>
    //  Base type for all slave devices
    /// </summary>
    abstract class SlaveDevice_v3
    {
        /// <summary>
        /// timings and retries setuped by user's logic, not changed by channel
        /// </summary>
        internal SlaveIOTimings IOTimingsAndRetries;

        protected volatile SlaveDeviceState mv_DeviceState;

        /// <summary>
        /// Slave must save last transaction attempt ending time
        /// </summary>
        protected Int64 m_LastTransactionEnd_MS;


        /// <summary>
        /// created on base class constructor
        /// </summary>
        protected SlaveIOCounters IOCounters = new SlaveIOCounters(); 

        /// <summary>
        /// created on base class constructor
        /// </summary>
        protected SlaveIORetries IORetries = new SlaveIORetries(500, 1, 1, 1, 1, 1);

        protected TransactionResult m_LastTrResult;

        /// <summary>
        /// A null PreambleByte means no preamble is configured; the short constructor leaves it
        /// null and keeps the 100 ms defaults.
        /// </summary>
        internal byte? PreambleByte = null;
        internal int PreambleInterval_MS = 100;
        internal int PreambleActiveTime_MS = 100;
        
        ///<summary>
        ///ссылка на наш планировщик пакетов. устанавливается при добавлении нового устройства.
        ///</summary>
        internal UniversalMasterDevice m_PacketShedulerRef;

        /// <summary>unique, readonly, uint in byter. MSB = 0xFF, nonzero allways. set by IODeviceMaster at device's base class constructor</summary>
        internal volatile int ID = -1;

        /// <summary>unique, readonly, consist Brand, Model, Soft, Interface name, version</summary>
        public String DeviceName = "SlaveDevice_v3";

        /// <summary>device's groups of variables . list must be created in device's derivered constructor</summary>
        public List<GroupOfVariables> GroupsOfVariables;
        /// <summary>device's variables. list must be created in device's derivered constructor</summary>
        public List<ASlaveVariable> NonGrpVariables;

        /// <summary>
        /// Derived devices build the request in buf for the object returned by
        /// GetDataContainerToNeedTransaction and report its size and answer timing through the ref
        /// parameters.
        /// </summary>
        internal abstract Boolean MakeADU_ForUpdateObject( Int64 globalTick_MS, Byte[] buf, ref Int32 aduSize, ref Int32 maxWaitAnswer_MS, ref Int32 firstAnswerBlockSize, Object needUpdateObj);
        internal abstract Int32 GetLastDataBlockSize_TSAFE(Byte[] sndbuf, Byte[] rcvbuf, Int32 firstReadedDataSize);
        internal abstract TransactionResult LoadDataFromBuf_TSAFE(Object requestDataObj, Int64 globalTick_MS,
                                                 Byte[] loc_SndBuf, Int32 sendedBytes, Boolean hasAnswer,
                                                 Byte[] loc_RcvBuf, Int32 readedBytes);

        // children must call this constructor
        protected SlaveDevice_v3(Int32 _MaxWaitAnswer_MS, Int32 _PacketToPacketInterval_MS, Int32 _MinimumTimeToProcessRequest_MS, Byte? _PreambleByte, Int32 _PreambleInterval_MS, Int32 _PreambleActiveTime_MS)
        {
            IOTimingsAndRetries = new SlaveIOTimings(_MaxWaitAnswer_MS, _PacketToPacketInterval_MS, _MinimumTimeToProcessRequest_MS);
            PreambleByte = _PreambleByte;
            PreambleInterval_MS = _PreambleInterval_MS;
            PreambleActiveTime_MS = _PreambleActiveTime_MS;
        }
        protected SlaveDevice_v3(Int32 _MaxWaitAnswer_MS, Int32 _PacketToPacketInterval_MS, Int32 _MinimumTimeToProcessRequest_MS)
        {
            IOTimingsAndRetries = new SlaveIOTimings(_MaxWaitAnswer_MS, _PacketToPacketInterval_MS, _MinimumTimeToProcessRequest_MS);
        }

        /// device state. d.b. updated after each transaction by parent PacketSheduler, d.b. updated also when IOChannel changes it's states
        internal void UpdateDeviceState(TransactionResult lastTrResult, Boolean ioChannelReady)
        {
            // A channel that is not ready forces NotConnected and leaves every counter untouched;
            // only a ready channel counts the call in AllTransactionCnt.
            if (ioChannelReady)
            {
                IOCounters.AllTransactionCnt++;
                // Starting from the current state means any result not listed in the switch leaves
                // the state unchanged.
                SlaveDeviceState newDevState = mv_DeviceState;
                // The switch reads the m_LastTrResult field, not the lastTrResult argument, so the
                // state follows whatever result was last stored in that field.
                switch (m_LastTrResult)
                {
                    case TransactionResult.Done:
                        newDevState = SlaveDeviceState.Ready_AllOK;
                        // A successful transaction clears the "Last" counters, so the retry limits
                        // below count consecutive failures only.
                        IOCounters.Reset_LastCounters();
                        break;
                    case TransactionResult.ChannelNotReady:
                    case TransactionResult.ServerError: // no channel or internal error of channel - from device viewpoint the same 
                        newDevState = SlaveDeviceState.NotConnected;
                        break;
                    case TransactionResult.NoAnswer:
                        IOCounters.NoAnswerCnt_All++;
                        IOCounters.NoAnswerCnt_Last++;
                        // The device drops to NotConnected only when consecutive no-answers exceed
                        // the limit. With MaxRetries_IfNoAnswer = 1, the first miss gives
                        // ReadyWithProtoErr and the second gives NotConnected.
                        newDevState = IOCounters.NoAnswerCnt_Last > IORetries.MaxRetries_IfNoAnswer
                            ? SlaveDeviceState.NotConnected
                            : SlaveDeviceState.ReadyWithProtoErr;
                        break;
                    case TransactionResult.BadAnswer:
                        IOCounters.BadAnswerCnt_All++;
                        IOCounters.BadAnswerCnt_Last++;
                        newDevState = IOCounters.BadAnswerCnt_Last >
                                      IORetries.MaxRetries_IfAnswerDamage
                            ? SlaveDeviceState.NotConnected
                            : SlaveDeviceState.ReadyWithProtoErr;
                        break;
                    case TransactionResult.ProtocolError: // slave can detect one
                        IOCounters.AnswerWithProtoErrorCnt_All++;
                        // This tests the all-time counter, which Reset_LastCounters does not clear
                        // as far as this code shows. So only the very first protocol error is
                        // tolerated and leaves the state as it was.
                        if (IOCounters.AnswerWithProtoErrorCnt_All > 1)
                        {
                            // first protocol error exception can be ignored and be reported as exception (master's bug)
                            newDevState = SlaveDeviceState.ReadyWithProtoExcep;
                        }
                        break;
                    case TransactionResult.ProtocolException:
                        IOCounters.AnswerWithProtoExceptionCnt_All++;
                        IOCounters.AnswerWithProtoExceptionCnt_Last++;
                        // The counter was incremented just above, so this comparison is false here
                        // and the result is always ReadyWithProtoExcep.
                        newDevState = IOCounters.AnswerWithProtoExceptionCnt_Last == 0
                            ? SlaveDeviceState.Ready_AllOK
                            : SlaveDeviceState.ReadyWithProtoExcep;
                        break;
                }
                mv_DeviceState = newDevState;
            }
            else
            {
                mv_DeviceState = SlaveDeviceState.NotConnected;
            }
        }

        internal void UpdateDeviceStateBy_IOChannel(IOChannelState newState)
        {
            switch (newState)
            {
                case IOChannelState.Connected:
                case IOChannelState.Reconnected:
                    // After a channel connect or reconnect the device is Undefined until a
                    // transaction result arrives, and the consecutive-failure counters start again
                    // from zero.
                    mv_DeviceState = SlaveDeviceState.Undefined;
                    IOCounters.Reset_LastCounters();
                    break;
                default:
                    // Every other channel state is treated as loss of the device.
                    mv_DeviceState = SlaveDeviceState.NotConnected;
                    break;
            }
        }



 
        // функция возвращает ссылку на контейнер данных, которые нужно запросить в цикле прогонки данных со всех устройств.
        // Если не нужно обновлять даные ни в каких контейнерах даннвх - возвращает NULL
        internal virtual Object GetDataContainerToNeedTransaction(Int64 globalTick_MS, out Int32 deltaTimeToNextRunMS)
        {
            WorkWithSheduler wws = null;
            Int64 needTime = -1;

            // groups of variables
            if (GroupsOfVariables != null && GroupsOfVariables.Count != 0)
            {
                for (int i = 0; i < GroupsOfVariables.Count; i++)
                {
                    // A zero or negative deltaT means this group is due now. Among several due
                    // items, the one with the earliest TickToNextUpdate_MS wins.
                    Int64 deltaT = GroupsOfVariables[i].TickToNextUpdate_MS - globalTick_MS;
                    if (deltaT <= 0)
                    {
                        if (wws == null)
                        {
                            wws = GroupsOfVariables[i];
                        }
                        else if (wws.TickToNextUpdate_MS > GroupsOfVariables[i].TickToNextUpdate_MS)
                        {
                            wws = GroupsOfVariables[i];
                        }
                        // minimum time between calls to this device
                        if (needTime < 0 || needTime > GroupsOfVariables[i].UpdatePeriod_MS)
                        {
                            needTime = GroupsOfVariables[i].UpdatePeriod_MS;
                        }

                    }
                    // update minimum time to next action
                    else if (needTime < 0 || needTime > deltaT)
                    {
                        needTime = deltaT;
                    }
                }
            }

            // non grp variables - update as independent units (should'nt update with group's transaction)
            if (NonGrpVariables != null && NonGrpVariables.Count != 0)
            {
                for (int i = 0; i < NonGrpVariables.Count; i++)
                {
                    Int64 deltaT = NonGrpVariables[i].TickToNextUpdate_MS - globalTick_MS;
                    if (deltaT <= 0)
                    {
                        if (wws == null)
                        {
                            wws = NonGrpVariables[i];
                        }
                        else if (wws.TickToNextUpdate_MS > NonGrpVariables[i].TickToNextUpdate_MS)
                        {
                            wws = NonGrpVariables[i];
                        }
                        // minimum time between calls to this device
                        if (needTime < 0 || needTime > NonGrpVariables[i].UpdatePeriod_MS)
                        {
                            needTime = NonGrpVariables[i].UpdatePeriod_MS;
                        }
                    }
                    // update minimum time to next action
                    else if (needTime < 0 || needTime > deltaT)
                    {
                        needTime = deltaT;
                    }
                }
            }
            // When nothing is configured, needTime stays -1 and clamps to 0, so the scheduler may
            // call again at once. Large tick differences are truncated by the Int32 cast.
            deltaTimeToNextRunMS = (Int32)needTime;
            if (deltaTimeToNextRunMS < 0)
                deltaTimeToNextRunMS = 0;
            // update time to next update
            if (wws != null)
            {
                // Only the chosen item is rescheduled, and from the current tick rather than its
                // old deadline, so a late poll does not cause catch-up bursts. Example: period
                // 1000, polled at tick 5300, next due at 6300.
                wws.TickToNextUpdate_MS = globalTick_MS + wws.UpdatePeriod_MS;
            }
            // A null return means nothing is due; deltaTimeToNextRunMS then tells the scheduler
            // how long to wait.
            return wws;
        }

        /// <summary>
        /// The default does nothing; derived devices that issue high-priority tasks override this
        /// to take in the results.
        /// </summary>
        internal virtual void LoadCompletedHighPriorityTask_TSAFE(HighPriorityTask task)
        { }


        // function must return parameters of corresponding connection. function is public because any IODevice setting utility must always show this parameters in readable format
        // that function returns infooo like COM port name, baudrate, parity, etc. All at  key·value structures

        public virtual KeyValuePair<IOChannelType, String>[] GetRemoteConnectionInfo()
        {
            return null;
        }
        /// <summary>device's address space.</summary>
        public virtual UInt32 AddressesDiap { get { return 0; } }

        /// <summary>all of firmware versions supported with this slave device class</summary>
        public virtual String[] GetSupportedFWVersions()
        {
            return null;
        }
        /// <summary>just returns all oscillogram's descriptions available from device</summary>
        public virtual KeyValuePair<String, String[]>[] GetAvailableOscillogramms()
        {
            return null;
        }

        /// <summary>which firmware version to use with this device EXAMPLE: AABBCC</summary>
        public virtual String FWVersionsToUse { get { return null; } set { } }
        /// <summary>must be a 1-2-byte number, will checked for duplicate</summary>
        public virtual UInt16 Address { get { return 0; } set { } }

        /// <summary>
        /// To enable, pass a state object that will be returned for 
        /// identification of the completed high-priority task in the CompletedHighPriorityTasksHandler
        /// </summary>
        public UInt64 BeginReadGroupOfVariables(GroupOfVariables grpVars, Object tag = null)
        {
            // The task is queued through the scheduler reference set when the device is added, so
            // this must not be called before then.
            HighPriorityTask t1 = new HPTask_ReadGroupOfVariables(this, grpVars, tag);
            // The returned number identifies the queued task; the tag comes back with it when the
            // task completes.
            return m_PacketShedulerRef.AddHighPriorityTask_NonCopy(ref t1);
        }

        public SlaveDeviceState DeviceState
        {
            get { return mv_DeviceState; }
        }

        /// <summary>
        /// hash of DeviceName in the low 32 bits
        /// </summary>
        public UInt64 GetSlaveDeviceID()
        {
            // GetHashCode of a string is not guaranteed stable across runtimes or processes, so
            // this ID should not be persisted.
            UInt32 f1 = (UInt32)this.DeviceName.GetHashCode(); // LSB
            UInt32 f2 = 0;
            // f2 is zero, so the high 32 bits are always empty.
            return f1 | (UInt64)f2;
        }
    }
}
