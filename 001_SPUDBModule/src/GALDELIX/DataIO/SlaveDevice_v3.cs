using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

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
        internal SlaveIOTimings IOTimings;
        /// <summary>The 001 name of IOTimings.</summary>
        internal SlaveIOTimings IOTimingsAndRetries { get { return IOTimings; } set { IOTimings = value; } }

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
        protected SlaveIORetries IORetries = new SlaveIORetries(1, 1, 1, 1);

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
        internal UniversalMasterDevice m_PacketShedulerRef_Internal { get { return m_PacketShedulerRef; } set { m_PacketShedulerRef = value; } }
        public UniversalMasterDevice PacketShedulerRef { get { return m_PacketShedulerRef; } }

        /// <summary>unique, readonly, uint in byter. MSB = 0xFF, nonzero allways. set by IODeviceMaster at device's base class constructor</summary>
        internal volatile int ID = -1;

        /// <summary>unique, readonly, consist Brand, Model, Soft, Interface name, version</summary>
        public String DeviceName = "SlaveDevice_v3";

        /// <summary>device's groups of variables . list must be created in device's derivered constructor</summary>
        public List<GroupOfVariables> GroupsOfVariables = new List<GroupOfVariables>();
        /// <summary>device's variables. list must be created in device's derivered constructor</summary>
        public List<ASlaveVariable> NonGrpVariables = new List<ASlaveVariable>();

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
            IOTimings = new SlaveIOTimings(_MaxWaitAnswer_MS, _PacketToPacketInterval_MS, _MinimumTimeToProcessRequest_MS);
            PreambleByte = _PreambleByte;
            PreambleInterval_MS = _PreambleInterval_MS;
            PreambleActiveTime_MS = _PreambleActiveTime_MS;
        }
        protected SlaveDevice_v3(Int32 _MaxWaitAnswer_MS, Int32 _PacketToPacketInterval_MS, Int32 _MinimumTimeToProcessRequest_MS)
        {
            IOTimings = new SlaveIOTimings(_MaxWaitAnswer_MS, _PacketToPacketInterval_MS, _MinimumTimeToProcessRequest_MS);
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
                // The switch reads the lastTrResult argument, so the state follows the result
                // of the transaction just reported.
                switch (lastTrResult)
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

        /// <summary>Stores the result of the last transaction, then updates the device state from it.</summary>
        internal void UpdateDeviceState_ByTrResult(TransactionResult lastTrResult, Boolean ioChannelReady)
        {
            m_LastTrResult = lastTrResult;
            UpdateDeviceState(lastTrResult, ioChannelReady);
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
        /// <summary>True for a 001 device whose GroupsOfVariables the scheduler polls by their UpdatePeriod_MS (GetDataContainerToNeedTransaction).</summary>
        internal virtual bool PollsGroupsOfVariables { get { return false; } }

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
            return mp_SupportedFWVersions == null ? null : Array.ConvertAll(mp_SupportedFWVersions, v => v.Key);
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

        #region 002 framework: map of parameters, auto-update groups, tasks
        public const string S_AuGrp_HCV = "HCV";
        public const string S_AuGrp_USR = "USR";
        /// <summary>Current values shown in the data table, in the trends, in the window header and in the device's own control</summary>
        public readonly AutoUpdatingGroup auto_DataTableVariables = new AutoUpdatingGroup("TBL", true, true, false);
        public readonly AutoUpdatingGroup auto_TrendsVariables = new AutoUpdatingGroup("TRD", true, false, true);
        public readonly AutoUpdatingGroup auto_HeaderVariables = new AutoUpdatingGroup(S_AuGrp_HCV, true, false, false);
        public readonly AutoUpdatingGroup auto_UserFormVariables = new AutoUpdatingGroup(S_AuGrp_USR, true, false, false);

        /// <summary>Firmware versions the device class knows and the map of parameters each one uses</summary>
        protected KeyValuePair<string, int>[] mp_SupportedFWVersions;
        protected int m_UsedFWverIndex = -1;
        protected int[] m_MySerialPortSpeeds;
        protected ASlaveVariable m_DeviceAddressConfigVarRef;
        protected SoftwareApplicationEnum m_Applicable;
        protected IOChannelType m_iOChannelType;
        internal volatile bool m_DeviceBusy;
        /// <summary>Device through which the requests to this one are relayed; null when it is on the channel itself</summary>
        public SlaveDevice_v3 TranslatorDevice;

        public SoftwareApplicationEnum Applicable { get { return m_Applicable; } }
        public bool OnlyForProducer { get { return (m_Applicable & (SoftwareApplicationEnum.Developer | SoftwareApplicationEnum.FirstTune)) != 0; } }
        public bool DeviceBusy { get { return m_DeviceBusy; } }
        public int[] MySerialPortSpeeds { get { return m_MySerialPortSpeeds; } }
        public FeaturesFlagsEnum MyFeaturesFlags
        {
            get
            {
                I_Am_SlaveDeviceImpl a = (I_Am_SlaveDeviceImpl)Attribute.GetCustomAttribute(GetType(), typeof(I_Am_SlaveDeviceImpl));
                return a == null ? FeaturesFlagsEnum.NoFeatures : a.FeaturesFlags;
            }
        }
        public string UsedMapOfParamsVersion
        {
            get { return (mp_SupportedFWVersions == null || m_UsedFWverIndex < 0 || m_UsedFWverIndex >= mp_SupportedFWVersions.Length) ? null : mp_SupportedFWVersions[m_UsedFWverIndex].Key; }
        }

        /// <summary>Builds GroupsOfVariables (and NonGrpVariables) for the map verID.</summary>
        protected virtual void LoadVersion_2015(int verID, SoftwareApplicationEnum swApp)
        { }

        /// <summary>Makes the map of parameters of version verName the one in use and fills the auto-update groups from it.</summary>
        public bool SetMapOfParamsVersionToUse(string verName, SoftwareApplicationEnum swApp)
        {
            int idx = mp_SupportedFWVersions == null ? -1 : Array.FindIndex(mp_SupportedFWVersions, v => v.Key == verName);
            if (idx < 0) return false;
            m_UsedFWverIndex = idx;
            m_Applicable = swApp;
            GroupsOfVariables.Clear();
            NonGrpVariables.Clear();
            foreach (AutoUpdatingGroup g in new[] { auto_DataTableVariables, auto_TrendsVariables, auto_HeaderVariables, auto_UserFormVariables })
                g.VariablesList.Clear();
            LoadVersion_2015(mp_SupportedFWVersions[idx].Value, swApp);
            foreach (ASlaveVariable v in GroupsOfVariables.SelectMany(g => g.VariablesList).Concat(NonGrpVariables))
            {
                if (v.AutoUpdateOptions == null) continue;
                AutoUpdateAppEnum app = v.AutoUpdateOptions.AutoUpdateApplicable;
                string fmt = v.AutoUpdateOptions.NewFormat;
                if ((app & AutoUpdateAppEnum.AU_AccTable) != 0) auto_DataTableVariables.AddContainer(v, fmt);
                if ((app & AutoUpdateAppEnum.AU_Trends) != 0) auto_TrendsVariables.AddContainer(v, fmt);
                if ((app & AutoUpdateAppEnum.AU_Header) != 0) auto_HeaderVariables.AddContainer(v, fmt);
                if ((app & AutoUpdateAppEnum.AU_UserView) != 0) auto_UserFormVariables.AddContainer(v, fmt);
            }
            return true;
        }

        /// <summary>Takes the saved connection settings: unit address, timings and the map of parameters (the entry's firmware version when the class has it).</summary>
        internal virtual void LoadConnectionInfo(SlaveDeviceConnectionInfo connInfo, SoftwareApplicationEnum swApp)
        {
            if (connInfo.DeviceAddress.HasValue) Address = connInfo.DeviceAddress.Value;
            SlaveIOTimings timings = connInfo.BaseSpecificSettings == null ? null : ObjectSerializator.DeserializeFromBytes(connInfo.BaseSpecificSettings) as SlaveIOTimings;
            if (timings != null) IOTimings = timings;
            if (!SetMapOfParamsVersionToUse(connInfo.DeviceFWVersion, swApp))
                SetMapOfParamsVersionToUse(UsedMapOfParamsVersion, swApp);
        }

        /// <summary>All variables of the map by linear address</summary>
        internal SortedList<uint, ASlaveVariable> GetVariablesMap()
        {
            SortedList<uint, ASlaveVariable> res = new SortedList<uint, ASlaveVariable>();
            foreach (ASlaveVariable v in GroupsOfVariables.SelectMany(g => g.VariablesList).Concat(NonGrpVariables))
                res[v.LinearBeginAddress] = v;
            return res;
        }

        #region Saved values of the map
        const string C_ValuesFileSignature = "GALDELIX values map 1";

        /// <summary>
        /// Writes the values of the variables of the map (or of varsToSave, an IEnumerable of
        /// ASlaveVariable) to fileName: the device, the map version, the firmware version and the
        /// serial number the file is bound to (null: not bound), then the address, name and raw
        /// value (ExportAsRAW) of each variable; onlyLoaded leaves out the variables not read.
        /// Returns null or the error text; retFileName is the file written.
        /// </summary>
        public string SaveVariableValuesMap(string fileName, string bindFWVer, string bindSerial, bool onlyLoaded, object varsToSave, out string retFileName)
        {
            retFileName = null;
            try
            {
                List<ASlaveVariable> vars = ((varsToSave as IEnumerable<ASlaveVariable>) ?? GroupsOfVariables.SelectMany(g => g.VariablesList).Concat(NonGrpVariables)).Where(v => !onlyLoaded || v.IsLoaded).ToList();
                using (BinaryWriter w = new BinaryWriter(File.Create(fileName), System.Text.Encoding.UTF8))
                {
                    w.Write(C_ValuesFileSignature);
                    w.Write(DateTime.Now.ToBinary());
                    w.Write(DeviceName ?? String.Empty); w.Write(bindFWVer ?? String.Empty); w.Write(bindSerial ?? String.Empty); w.Write(UsedMapOfParamsVersion ?? String.Empty);
                    w.Write((uint)m_Applicable);
                    w.Write(vars.Count);
                    byte[] buf = new byte[256];
                    foreach (ASlaveVariable v in vars)
                    {
                        byte[] extra;
                        int n = v.ExportAsRAW(buf, 0, out extra);
                        w.Write(v.LinearBeginAddress); w.Write(v.Name ?? String.Empty); w.Write(n); w.Write(extra ?? buf, 0, n);
                    }
                }
                retFileName = fileName;
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads a file written by SaveVariableValuesMap: the values are paired with this device's
        /// own variables (same address and name). A file of another device or map version, or one
        /// bound to another serial number or firmware version than bindSerial / bindFWVer (when both
        /// are known), gives an error. fileData is the content of the file.
        /// </summary>
        public SavedValuesFileContainer LoadVariableValuesMap(string fileName, string bindFWVer, string bindSerial, out byte[] fileData, out string error)
        {
            SavedValuesFileContainer res = new SavedValuesFileContainer();
            fileData = null;
            error = null;
            Func<string, string> nullIfEmpty = s => s.Length == 0 ? null : s;
            try
            {
                fileData = File.ReadAllBytes(fileName);
                using (BinaryReader r = new BinaryReader(new MemoryStream(fileData), System.Text.Encoding.UTF8))
                {
                    if (r.ReadString() != C_ValuesFileSignature)
                    {
                        error = "Файл не содержит сохранённых значений параметров";
                        return res;
                    }
                    res.CreatedDateTime = DateTime.FromBinary(r.ReadInt64());
                    res.StoredDeviceName = r.ReadString();
                    res.StoredFWVer = nullIfEmpty(r.ReadString());
                    res.StoredSerial = nullIfEmpty(r.ReadString());
                    res.StoredVarsMapVer = nullIfEmpty(r.ReadString());
                    res.StoredApplicableId = r.ReadUInt32();
                    if (res.StoredDeviceName != DeviceName)
                        error = String.Format("Файл сохранён для устройства \"{0}\"", res.StoredDeviceName);
                    else if (res.StoredVarsMapVer != null && UsedMapOfParamsVersion != null && res.StoredVarsMapVer != UsedMapOfParamsVersion)
                        error = String.Format("Файл сохранён для карты регистров версии {0}", res.StoredVarsMapVer);
                    else if (res.StoredSerial != null && bindSerial != null && res.StoredSerial != bindSerial)
                        error = String.Format("Файл сохранён для устройства №{0}", res.StoredSerial);
                    else if (res.StoredFWVer != null && bindFWVer != null && res.StoredFWVer != bindFWVer)
                        error = String.Format("Файл сохранён для версии ПО {0}", res.StoredFWVer);
                    if (error != null)
                        return res;
                    List<ASlaveVariable> all = GroupsOfVariables.SelectMany(g => g.VariablesList).Concat(NonGrpVariables).ToList();
                    for (int i = r.ReadInt32(); i > 0; i--)
                    {
                        uint addr = r.ReadUInt32();
                        string name = r.ReadString();
                        int n = r.ReadInt32();
                        byte[] raw = r.ReadBytes(n);
                        ASlaveVariable v = all.Find(x => x.LinearBeginAddress == addr && (x.Name ?? String.Empty) == name);
                        if (v != null)
                            res.ValuesList.Add(new KeyValuePair<ASlaveVariable, object>(v, n == 0 ? null : v.LoadFromRAW(raw, 0, n)));
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return res;
        }
        #endregion

        /// <summary>
        /// The auto-update groups due at globalTick_MS and the read subgroups that cover their
        /// enabled variables; syncOrDelta stays 0 (the device has no time of its own to keep).
        /// </summary>
        internal virtual void GetAuDataContainerToNeedUpdate(Int64 globalTick_MS, ref List<AutoUpdatingGroup> auGroups, ref List<SubGroupReadTask> subGroups, ref Int32 syncOrDelta)
        {
            List<ASlaveVariable> toRead = new List<ASlaveVariable>();
            foreach (AutoUpdatingGroup g in new[] { auto_HeaderVariables, auto_DataTableVariables, auto_TrendsVariables, auto_UserFormVariables })
            {
                if (!g.UpdateEnabled || g.TickToNextUpdate_MS > globalTick_MS) continue;
                List<ASlaveVariable> vars = g.VariablesList.FindAll(v => v.CanRead && v.AutoUpdateOptions != null && (v.AutoUpdateOptions.AutoUpdateEnabled || g == auto_HeaderVariables || g == auto_UserFormVariables));
                if (vars.Count == 0) continue;
                g.TickToNextUpdate_MS = globalTick_MS + g.UpdatePeriod_MS;
                auGroups.Add(g);
                toRead.AddRange(vars);
            }
            if (toRead.Count != 0)
                subGroups.AddRange(SubGroupReadTask.GetSubgroupsFromListOfVariables(this, toRead));
        }

        /// <summary>Called by the scheduler after each auto-update pass, when the containers hold new values; devices derive their own values here.</summary>
        internal virtual void AUVariablesValues_Update()
        { }

        /// <summary>Ticks or unticks a variable of auto_TrendsVariables for polling.</summary>
        public void SetTrendVariableUpdateState(ASlaveVariable trendVar, bool updateEnabled)
        {
            if (trendVar != null && trendVar.AutoUpdateOptions != null) trendVar.AutoUpdateOptions.AutoUpdateEnabled = updateEnabled;
        }

        internal void SetIOChannelType(IOChannelType chType)
        {
            m_iOChannelType = chType;
        }

        /// <summary>Queues the task on the scheduler of this device</summary>
        public ulong AddTransactionTask(HighPriorityTask task)
        {
            return m_PacketShedulerRef.AddHighPriorityTask_NonCopy(task);
        }

        internal virtual HPTask_DeviceReport GetDeviceReportTask(TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag)
        {
            return null;
        }

        internal virtual DeviceIdentityInfo TryParseDeviceIdentityInfo(byte[] buf, int offset)
        {
            return null;
        }

        internal abstract int MakeADU_WriteVariable(ASlaveVariable varToWrite, object newValue, byte[] buf, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize);
        internal abstract int MakeADU_WriteSubGroup(SubGroupWriteTask subGroup, byte[] buf, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize);
        internal abstract int MakeADU_WriteGroupOfVariables(GroupOfVariables grp, object[] values, byte[] buf, ref int maxWaitAnswer_MS, ref int firstAnswerBlockSize);
        internal abstract int MaxCellsToRead_OneTransaction(ushort segment);
        internal abstract int MaxCellsToWrite_OneTransaction(ushort segment);
        internal abstract int MaxDummyCellsToRead { get; }

        /// <summary>Device classes of the families given, by the name in their I_Am_SlaveDeviceImpl attribute</summary>
        public static SortedList<string, Type> S_GetSupportedSlaveDeviceTypes(AvailableDevicesFamiliesEnum families)
        {
            SortedList<string, Type> res = new SortedList<string, Type>();
            foreach (Type t in typeof(SlaveDevice_v3).Assembly.GetTypes())
            {
                if (t.IsAbstract || !typeof(SlaveDevice_v3).IsAssignableFrom(t)) continue;
                I_Am_SlaveDeviceImpl a = (I_Am_SlaveDeviceImpl)Attribute.GetCustomAttribute(t, typeof(I_Am_SlaveDeviceImpl));
                if (a != null && (a.MyDevicesGroup & families) != 0 && !res.ContainsKey(a.DeviceName))
                    res.Add(a.DeviceName, t);
            }
            return res;
        }

        public static I_Am_SlaveDeviceImpl S_GetSlaveAttributesByDeviceName(SortedList<string, Type> supportedTypes, string deviceName)
        {
            Type t;
            if (supportedTypes == null || deviceName == null || !supportedTypes.TryGetValue(deviceName, out t)) return null;
            return (I_Am_SlaveDeviceImpl)Attribute.GetCustomAttribute(t, typeof(I_Am_SlaveDeviceImpl));
        }

        public static SlaveDevice_v3 S_CreateSlaveDeviceByName(SortedList<string, Type> supportedTypes, string deviceName)
        {
            Type t;
            if (supportedTypes == null || deviceName == null || !supportedTypes.TryGetValue(deviceName, out t)) return null;
            return (SlaveDevice_v3)Activator.CreateInstance(t, true);
        }

        public static string GetTransactionResultStr(TransactionResult trResult)
        {
            return new TransactionCompletedEventArgs(null, 0, 0, trResult, null).TrResult_Txt;
        }

        /// <summary>Number of the single bit set in singleBitMask; -1 when not exactly one bit is set</summary>
        public static int GetFlagIndex(uint singleBitMask)
        {
            if (singleBitMask == 0 || (singleBitMask & (singleBitMask - 1)) != 0) return -1;
            int idx = 0;
            while ((singleBitMask >>= 1) != 0) idx++;
            return idx;
        }
        #endregion
    }
}
