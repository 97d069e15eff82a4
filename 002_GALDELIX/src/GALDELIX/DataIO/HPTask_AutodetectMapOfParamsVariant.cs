/*
 * Works out which version of a slave device's parameter map the connected device uses, through
 * numbered transactions driven by WriteCommandToSndBuf and ProcessAnswer. The constructor prepares
 * an optional device-identity request, and BuildCommands lays out the transaction ranges: 0 for
 * identity, then reads of common variables, then reads of variables added between neighbouring
 * supported versions, then reads of variables removed between them. An identity answer that names
 * a known version, or a device ID mismatch, jumps straight to the end. A protocol exception while
 * reading added or removed variables records the version step it belongs to and jumps past that
 * stage. ParamsMapVersionDetected then combines the identity result, the recorded steps and the
 * load state of all variables into one version string, or null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace GALDELIX.DataIO
{
    class HPTask_AutodetectMapOfParamsVariant : HighPriorityTask
    {
        /// <summary>
        /// Difference between two neighbouring entries of the supported-version list: variables
        /// whose keys appear only in CurVersion go to NewVariables, and those whose keys appear
        /// only in PrevVersion go to RemovedVariables.
        /// </summary>
        protected class MapVersionInfo
        {
            public string PrevVersion;
            public string CurVersion;
            public IList<ASlaveVariable> NewVariables;
            public IList<ASlaveVariable> RemovedVariables;

        }
        /// <summary>
        /// One entry per neighbouring pair of supported versions, or null when the device lists
        /// fewer than two; built in BuildCommands.
        /// </summary>
        private List<MapVersionInfo> m_MapOfTestVars;
        /// <summary>
        /// Ready-to-send identity request frame; stays null when the slave isn't a
        /// SlaveDevice_UniModbus or building the frame fails, and then transaction 0 is skipped.
        /// </summary>
        protected byte[] m_DeviceReportCommand;
        /// <summary>
        /// Wait time and first answer block size returned together with the identity frame; used
        /// only for transaction 0.
        /// </summary>
        private int m_DeviceReport_MaxWaitAnswer = 0;
        private int m_DeviceReport_FirstAnswerBlockSize = 0;
        /// <summary>
        /// Version chosen from the identity answer; when set it overrides everything else in
        /// ParamsMapVersionDetected.
        /// </summary>
        private string m_Stage1ResultVer = null;

        protected IList<ASlaveVariable> m_CommonTestVars;

        /// <summary>
        /// Stage 2 subgroups for the common variables, one transaction each, indexed by trNumber
        /// minus m_Stage2BeginTrNumber.
        /// </summary>
        private IList<SubGroupReadTask> m_Stage2_ReadSubgrpTasks;

        /// <summary>
        /// One container per version step that adds variables, in version-list order; their
        /// subgroups are numbered one after another across containers in stage 3.
        /// </summary>
        protected List<StageSubstepContainer> m_Stage3_ReadSubgrpTasks_AddedVarsX;
        /// <summary>
        /// Container whose read gave a protocol exception in stage 3; null until that happens.
        /// </summary>
        protected StageSubstepContainer Stage3_DetectedContainerRef = null;

        /// <summary>
        /// Same as the stage 3 list, for version steps that remove variables; the next field holds
        /// the stage 4 container that gave a protocol exception.
        /// </summary>
        protected List<StageSubstepContainer> m_Stage4_ReadSubgrpTasks_RemovedVarsX;
        protected StageSubstepContainer Stage4_DetectedContainerRef = null;

        /// <summary>
        /// Switches the slave to each supported version in turn and compares its variable map with
        /// the previous one by key. Example: versions A, B, C give two entries, A→B and B→C; a key
        /// present in B but not in A goes to NewVariables of the first. Fewer than two versions
        /// yields null. The last switch made passes the final version in the list, so the slave is
        /// left on that map after the call.
        /// </summary>
        protected static List<MapVersionInfo> GetMapVersionInfo(SlaveDevice_v3 slaveRef)
        {
            List<MapVersionInfo> ret = null;
            string[] allVers = slaveRef.GetSupportedFWVersions();
            if (allVers.Length > 1)
            {
                ret = new List<MapVersionInfo>(allVers.Length - 1);

                SoftwareApplicationEnum appType = slaveRef.Applicable;
                SortedList<uint, ASlaveVariable> prevVars = null;
                string prevVer = null;

                for (int i = 0; i < allVers.Length; i++)
                {
                    slaveRef.SetMapOfParamsVersionToUse(allVers[i], appType);
                    // The first version only seeds the comparison; no entry is produced for it.
                    if (prevVars == null)
                    {
                        prevVars = slaveRef.GetVariablesMap();
                        prevVer = allVers[i];
                        continue;
                    }

                    SortedList<uint, ASlaveVariable> curVars = slaveRef.GetVariablesMap();
                    List<ASlaveVariable> newVarsInCur = new List<ASlaveVariable>();
                    List<ASlaveVariable> removedVarsInCur = new List<ASlaveVariable>();

                    for (int k = 0; k < curVars.Count; k++)
                    {
                        if (!prevVars.ContainsKey(curVars.Keys[k]))
                            newVarsInCur.Add(curVars.Values[k]);
                    }   //~for

                    for (int k = 0; k < prevVars.Count; k++)
                    {
                        if (!curVars.ContainsKey(prevVars.Keys[k]))
                            removedVarsInCur.Add(prevVars.Values[k]);
                    }   //~for

                    MapVersionInfo mvi = new MapVersionInfo()
                    {
                        PrevVersion = prevVer,
                        CurVersion = allVers[i],
                        NewVariables = newVarsInCur,
                        RemovedVariables = removedVarsInCur
                    };
                    ret.Add(mvi);
                    // The current map becomes the baseline for the next step, so each diff is
                    // between neighbours, not against the first version.
                    prevVars = curVars;
                    prevVer = allVers[i];
                }   //~for
            }   //if(allVers.Length > 1)
            return ret;
        }
        /// <summary>
        /// True when no variable in the common list or in any added or removed list is still
        /// unloaded. Null lists count as nothing to read, so it is also true when all of them are
        /// null.
        /// </summary>
        public bool AllVariablesIsReaded
        {
            get
            {
                int cntNotReadVars = 0;
                if (m_CommonTestVars != null)
                {
                    for (int i = 0; i < m_CommonTestVars.Count; i++)
                    {
                        if (!m_CommonTestVars[i].IsLoaded)
                            cntNotReadVars++;
                    }
                }
                if (m_MapOfTestVars != null)
                {
                    for (int i = 0; i < m_MapOfTestVars.Count; i++)
                    {
                        if (m_MapOfTestVars[i].NewVariables != null)
                        {
                            for (int j = 0; j < m_MapOfTestVars[i].NewVariables.Count; j++)
                            {
                                if (!m_MapOfTestVars[i].NewVariables[j].IsLoaded)
                                    cntNotReadVars++;
                            }   //~for
                        }
                        if (m_MapOfTestVars[i].RemovedVariables != null)
                        {
                            for (int j = 0; j < m_MapOfTestVars[i].RemovedVariables.Count; j++)
                            {
                                if (!m_MapOfTestVars[i].RemovedVariables[j].IsLoaded)
                                    cntNotReadVars++;
                            }   //~for
                        }
                    }//~for
                }
                return cntNotReadVars == 0;
            }
        }

        /// <summary>
        /// Lays out the transaction numbers. Example: common variables in 3 subgroups take 1–3, so
        /// stage 3 starts at 4; added-variable containers with 2 and 1 subgroups take 4–6, so stage
        /// 4 starts at 7; one removed-variable container with 2 subgroups takes 7–8, and
        /// m_EndTrNumber is 9. A stage with no subgroups has equal begin and end, so its range is
        /// empty.
        /// </summary>
        protected void BuildCommands(IList<ASlaveVariable> _CommonTestVars)
        {
            // Clears any earlier identity result so a rebuilt layout starts undecided.
            m_Stage1ResultVer = null;
            m_CommonTestVars = _CommonTestVars;
            if (_CommonTestVars != null)
            {
                m_Stage2_ReadSubgrpTasks = SubGroupReadTask.GetSubgroupsFromListOfVariables(TaskSource, _CommonTestVars);
                m_Stage3BeginTrNumber = m_Stage2BeginTrNumber + m_Stage2_ReadSubgrpTasks.Count;

                // Stages 3 and 4 start out empty at the end of stage 2 and are pushed forward
                // below.
                m_Stage4BeginTrNumber = m_Stage3BeginTrNumber;
                m_EndTrNumber = m_Stage3BeginTrNumber;
            }

            m_MapOfTestVars = GetMapVersionInfo(TaskSource);
            if (m_MapOfTestVars != null)
            {
                m_Stage3_ReadSubgrpTasks_AddedVarsX = new List<StageSubstepContainer>();
                m_Stage4_ReadSubgrpTasks_RemovedVarsX = new List<StageSubstepContainer>();
                Stage3_DetectedContainerRef = null;
                Stage4_DetectedContainerRef = null;

                for (int verNo = 0; verNo < m_MapOfTestVars.Count; verNo++)
                {
                    // Version steps with no added variables get no container, so container indexes
                    // need not match m_MapOfTestVars indexes.
                    if (m_MapOfTestVars[verNo].NewVariables != null && m_MapOfTestVars[verNo].NewVariables.Count > 0)
                    {
                        StageSubstepContainer curSst = new StageSubstepContainer();

                        curSst.MapVersion = m_MapOfTestVars[verNo].CurVersion;
                        curSst.MapVersion_Prev = m_MapOfTestVars[verNo].PrevVersion;

                        IList<SubGroupReadTask> SubVarsGrp_tmpp = SubGroupReadTask.GetSubgroupsFromListOfVariables(TaskSource, m_MapOfTestVars[verNo].NewVariables);
                        curSst.ListOfVars = SubVarsGrp_tmpp;

                        m_Stage3_ReadSubgrpTasks_AddedVarsX.Add(curSst);

                        m_Stage4BeginTrNumber += SubVarsGrp_tmpp.Count;
                    }
                }

                // Stage 4 transactions follow straight after the last stage 3 one.
                m_EndTrNumber = m_Stage4BeginTrNumber;

                for (int verNo = 0; verNo < m_MapOfTestVars.Count; verNo++)
                {
                    if (m_MapOfTestVars[verNo].RemovedVariables != null && m_MapOfTestVars[verNo].RemovedVariables.Count > 0)
                    {
                        StageSubstepContainer curSst = new StageSubstepContainer();

                        curSst.MapVersion = m_MapOfTestVars[verNo].CurVersion;
                        curSst.MapVersion_Prev = m_MapOfTestVars[verNo].PrevVersion;

                        IList<SubGroupReadTask> SubVarsGrp_tmpp = SubGroupReadTask.GetSubgroupsFromListOfVariables(TaskSource, m_MapOfTestVars[verNo].RemovedVariables);
                        curSst.ListOfVars = SubVarsGrp_tmpp;

                        m_Stage4_ReadSubgrpTasks_RemovedVarsX.Add(curSst);

                        m_EndTrNumber += SubVarsGrp_tmpp.Count;
                    }
                }

                // MapVersion_Next points to the next container in the same stage, which may skip
                // version steps that had nothing to read.
                for (int i = 0; i < m_Stage3_ReadSubgrpTasks_AddedVarsX.Count - 1; i++)
                    m_Stage3_ReadSubgrpTasks_AddedVarsX[i].MapVersion_Next = m_Stage3_ReadSubgrpTasks_AddedVarsX[i + 1].MapVersion;

                for (int i = 0; i < m_Stage4_ReadSubgrpTasks_RemovedVarsX.Count - 1; i++)
                    m_Stage4_ReadSubgrpTasks_RemovedVarsX[i].MapVersion_Next = m_Stage4_ReadSubgrpTasks_RemovedVarsX[i + 1].MapVersion;

            }   //if(m_MapOfTestVars != null)
        }

        #region class StageSubstepContainer
        /// <summary>
        /// One version step's reads in stage 3 or 4: the version the step leads to, the one it
        /// comes from, the next container's version, and the subgroups to read.
        /// </summary>
        protected class StageSubstepContainer
        {
            public string MapVersion;
            public string MapVersion_Prev;
            public string MapVersion_Next;
            public IList<SubGroupReadTask> ListOfVars;
        }
        #endregion
        /// <summary>
        /// Transaction ranges are half-open: stage 2 is [m_Stage2BeginTrNumber,
        /// m_Stage3BeginTrNumber), and so on up to m_EndTrNumber; transaction 0 is the identity
        /// request.
        /// </summary>
        protected int m_Stage2BeginTrNumber = 1;
        protected int m_Stage3BeginTrNumber = 1;
        protected int m_Stage4BeginTrNumber = 1;
        protected int m_EndTrNumber = 1;

        /// <summary>
        /// Turns off the standard begin and done reports, builds the identity request for
        /// Modbus-style slaves, and then lays out the transactions.
        /// </summary>
        internal HPTask_AutodetectMapOfParamsVariant(SlaveDevice_v3 slaveRef, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback, object tag, IList<ASlaveVariable> _CommonTestVars = null)
            : base(slaveRef, tag, trBeginCallback, trDoneCallback, null)
        {
            EnableStandartReport_TrBegin = false;
            EnableStandartReport_TrDone = false;

            SlaveDevice_UniModbus tmpSlave = TaskSource as SlaveDevice_UniModbus;
            if (tmpSlave != null)
            {
                // The frame is built into a 2048-byte scratch buffer and copied out at its real
                // length.
                byte[] iBuf = new byte[2048];
                int sendedBytes = 0;
                bool cRes = tmpSlave.MakeADU_ReportSlaveId(0, iBuf, ref sendedBytes, ref m_DeviceReport_MaxWaitAnswer, ref m_DeviceReport_FirstAnswerBlockSize);
                // A failed or empty build leaves m_DeviceReportCommand null, which makes
                // WriteCommandToSndBuf skip transaction 0.
                if (cRes && sendedBytes > 0)
                {
                    m_DeviceReportCommand = new byte[sendedBytes];
                    Buffer.BlockCopy(iBuf, 0, m_DeviceReportCommand, 0, sendedBytes);
                }
            }

            BuildCommands(_CommonTestVars);
        }

        /// <summary>
        /// m_EndTrNumber counts transaction 0 too, since numbering starts at 0 and the last read is
        /// m_EndTrNumber − 1.
        /// </summary>
        internal override int? MaxTransactionsCount
        {
            get { return m_EndTrNumber; }
        }

        /// <summary>
        /// Builds the frame for trNumber into sndBuf and returns its length, or -1 when nothing was
        /// built, including when trNumber lies outside every stage range. The default wait is the
        /// slave's write timeout, and each branch may replace it.
        /// </summary>
        public override int WriteCommandToSndBuf(long globalTickMS, ref int trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
        {
            trDescr = null;
            _MaxWaitAnswer_MS = TaskSource.IOTimings.MaxWaitAnswerWrite_MS;
            int sendedBytes = 0;
            _FirstAnswerBlockSize = 0;
            // A negative number restarts from the identity request.
            if (trNumber < 0)
                trNumber = 0;


            // Without an identity frame the first transaction is 1; trNumber is passed by ref, so
            // the caller sees the skip.
            if (trNumber == 0 && m_DeviceReportCommand == null)
                trNumber++;

            if (trNumber == 0)
            {
                _MaxWaitAnswer_MS = m_DeviceReport_MaxWaitAnswer;
                _FirstAnswerBlockSize = m_DeviceReport_FirstAnswerBlockSize;

                Buffer.BlockCopy(m_DeviceReportCommand, 0, sndBuf, 0, m_DeviceReportCommand.Length);
                sendedBytes = m_DeviceReportCommand.Length;
                trDescr = "Запрос сведений об устройстве...";
            }
            else
            {
                // The second number in the description is the count of stage blocks from this one
                // to the end of the stage.
                if (trNumber >= m_Stage2BeginTrNumber && trNumber < m_Stage3BeginTrNumber)
                {
                    bool cRes = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref sendedBytes, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, m_Stage2_ReadSubgrpTasks[trNumber - m_Stage2BeginTrNumber]);
                    if (cRes)
                        trDescr = String.Format("Стадия 2. Чтение блока {0} из {1}", trNumber - m_Stage2BeginTrNumber + 1, m_Stage3BeginTrNumber - trNumber);
                    else
                    {
                        trDescr = String.Format("Стадия 2. Ошибка при формировании запроса на чтение блока {0}", trNumber - m_Stage2BeginTrNumber + 1);
                        sendedBytes = 0;
                    }
                }
                if (trNumber >= m_Stage3BeginTrNumber && trNumber < m_Stage4BeginTrNumber)
                {
                    SubGroupReadTask stage3_CurSgrpRef = null;
                    int stage3RealTrNo = trNumber - m_Stage3BeginTrNumber;
                    int stage3VirtTrCnt = 0;

                    // Walks every container's subgroups in order to find the one at flat index
                    // stage3RealTrNo. Example: containers with 2 and 1 subgroups and index 2 pick
                    // container 1, subgroup 0. The loop runs to the end without stopping.
                    for (int k = 0; k < m_Stage3_ReadSubgrpTasks_AddedVarsX.Count; k++)
                    {
                        for (int m = 0; m < m_Stage3_ReadSubgrpTasks_AddedVarsX[k].ListOfVars.Count; m++)
                        {
                            if (stage3VirtTrCnt == stage3RealTrNo)
                                stage3_CurSgrpRef = m_Stage3_ReadSubgrpTasks_AddedVarsX[k].ListOfVars[m];
                            stage3VirtTrCnt++;
                        }//~for
                    }   //~for

                    bool cRes = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref sendedBytes, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, stage3_CurSgrpRef);
                    if (cRes)
                        trDescr = String.Format("Стадия 3. Чтение блока {0} из {1}", stage3RealTrNo + 1, m_Stage4BeginTrNumber - trNumber);
                    else
                    {
                        trDescr = String.Format("Стадия 3. Ошибка при формировании запроса на чтение блока {0}", stage3RealTrNo + 1);
                        sendedBytes = 0;
                    }
                }

                if (trNumber >= m_Stage4BeginTrNumber && trNumber < m_EndTrNumber)
                {
                    SubGroupReadTask stage4_CurSgrpRef = null;
                    int stage4RealTrNo = trNumber - m_Stage4BeginTrNumber;
                    int stage4VirtTrCnt = 0;

                    // Same flat lookup, over the removed-variable containers.
                    for (int k = 0; k < m_Stage4_ReadSubgrpTasks_RemovedVarsX.Count; k++)
                    {
                        for (int s = 0; s < m_Stage4_ReadSubgrpTasks_RemovedVarsX[k].ListOfVars.Count; s++)
                        {
                            if (stage4VirtTrCnt == stage4RealTrNo)
                                stage4_CurSgrpRef = m_Stage4_ReadSubgrpTasks_RemovedVarsX[k].ListOfVars[s];
                            stage4VirtTrCnt++;
                        }//~for
                    }   //~for

                    bool cRes = TaskSource.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref sendedBytes, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, stage4_CurSgrpRef);
                    if (cRes)
                        trDescr = String.Format("Стадия 4. Чтение блока {0} из {1}", stage4RealTrNo + 1, m_EndTrNumber - trNumber);
                    else
                    {
                        trDescr = String.Format("Стадия 4. Ошибка при формировании запроса на чтение блока {0}", stage4RealTrNo + 1);
                        sendedBytes = 0;
                    }
                }

            }
            // Zero bytes, from a failed build or no matching range, is reported as -1.
            if (sendedBytes == 0)
            {
                sendedBytes = -1;
            }
            return sendedBytes;
        }

        /// <summary>
        /// Loads the answer for trNumber and sets trNumber to the next transaction to run, or to -1
        /// when the task is over.
        /// </summary>
        public override TransactionResult ProcessAnswer(long globalTickMS, ref int trNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
        {
            TransactionResult ret = TransactionResult.Undefined;
            int? retChangedTrNo = null;

            // Preliminary result for a silent device; any branch that loads the answer replaces
            // it.
            if (receivedBytes == 0 && sendedBytes != 0)
                ret = TransactionResult.NoAnswer;

            if (trNumber == 0)
            {
                // A throwaway one-byte variable lets the shared answer loader check the identity
                // reply; its result decides whether the identity is parsed.
                SlaveVar_Integer tmpVD = new SlaveVar_Integer(0, SlaveVar_Integer.ValueTypes.UInt8, BytesOrder.BE2_21, "__DUMMY__");
                ret = TaskSource.LoadDataFromBuf_TSAFE(tmpVD, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);

                if (ret == TransactionResult.Done)
                {
                    DeviceIdentityInfo tmpDII;
                    if ((tmpDII = TaskSource.TryParseDeviceIdentityInfo(rcvBuf, receivedBytes)) != null)
                    {
                        // A device ID that differs from this slave's is treated as a protocol
                        // exception, which ends the task below.
                        if (tmpDII.DeviceID != TaskSource.GetSlaveDeviceID())
                            ret = TransactionResult.ProtocolException;
                        else
                        {
                            string[] allVers = TaskSource.GetSupportedFWVersions();
                            // Scans the supported versions from the last entry back; the first one
                            // whose comparison with the reported version returns zero or more is
                            // taken, and all reads are skipped. If none qualifies or parsing
                            // fails, the result stays Done and stage 2 follows.
                            for (int vNo = allVers.Length - 1; vNo >= 0; vNo--)
                            {
                                int? curVerCompareRes = tmpDII.TryCompareVK_Versions(allVers[vNo]);
                                if (curVerCompareRes != null && curVerCompareRes >= 0)
                                {
                                    m_Stage1ResultVer = allVers[vNo];
                                    retChangedTrNo = m_EndTrNumber;
                                    break;
                                }
                            }   //~for
                        }
                    }
                }

                if (ret == TransactionResult.ProtocolException)
                {
                    //типо тут выход, это сигнализирует о неинформативном вычитке либо о ссути
                    retChangedTrNo = m_EndTrNumber;
                }
            }
            else
            {
                if (trNumber >= m_Stage2BeginTrNumber && trNumber < m_Stage3BeginTrNumber)
                {
                    ret = TaskSource.LoadDataFromBuf_TSAFE(m_Stage2_ReadSubgrpTasks[trNumber - m_Stage2BeginTrNumber], globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                }

                if (trNumber >= m_Stage3BeginTrNumber && trNumber < m_Stage4BeginTrNumber)
                {
                    SubGroupReadTask stage3_TrRef = null;
                    int stage3RealTrNo = trNumber - m_Stage3BeginTrNumber;
                    int stage3VirtTrCnt = 0;
                    int stage3ContainerNo = stage3VirtTrCnt;
                    // Same flat lookup as in WriteCommandToSndBuf, but it also remembers which
                    // container the subgroup came from; the outer loop condition stops the search
                    // after the inner break.
                    for (int k = 0; stage3_TrRef == null && k < m_Stage3_ReadSubgrpTasks_AddedVarsX.Count; k++)
                    {
                        for (int s = 0; s < m_Stage3_ReadSubgrpTasks_AddedVarsX[k].ListOfVars.Count; s++)
                        {
                            if (stage3VirtTrCnt == stage3RealTrNo)
                            {
                                stage3_TrRef = m_Stage3_ReadSubgrpTasks_AddedVarsX[k].ListOfVars[s];
                                stage3ContainerNo = k;
                                break;
                            }
                            stage3VirtTrCnt++;
                        }   //~for
                    }   //~for
                    if (stage3_TrRef == null)
                        stage3ContainerNo = stage3VirtTrCnt;

                    ret = TaskSource.LoadDataFromBuf_TSAFE(stage3_TrRef, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                    // A protocol exception means the device doesn't accept a variable added in
                    // this container's version; the container is stored and the rest of stage 3 is
                    // skipped.
                    if (ret == TransactionResult.ProtocolException)
                    {
                        Stage3_DetectedContainerRef = m_Stage3_ReadSubgrpTasks_AddedVarsX[stage3ContainerNo];
                        //типо тут выход, это сигнализирует о неинформативном вычитке либо о ссути
                        retChangedTrNo = m_Stage4BeginTrNumber;
                    }
                }

                if (trNumber >= m_Stage4BeginTrNumber && trNumber < m_EndTrNumber)
                {
                    SubGroupReadTask stage3_TrRef = null;
                    int stage3RealTrNo = trNumber - m_Stage4BeginTrNumber;
                    int stage3VirtTrCnt = 0;
                    int stage4ContainerNo = stage3VirtTrCnt;
                    for (int k = 0; stage3_TrRef == null && k < m_Stage4_ReadSubgrpTasks_RemovedVarsX.Count; k++)
                    {
                        for (int s = 0; s < m_Stage4_ReadSubgrpTasks_RemovedVarsX[k].ListOfVars.Count; s++)
                        {
                            if (stage3VirtTrCnt == stage3RealTrNo)
                            {
                                stage3_TrRef = m_Stage4_ReadSubgrpTasks_RemovedVarsX[k].ListOfVars[s];
                                stage4ContainerNo = k;
                                break;
                            }
                            stage3VirtTrCnt++;
                        }   //~for
                    }   //~for
                    if (stage3_TrRef == null)
                        stage4ContainerNo = stage3VirtTrCnt;

                    ret = TaskSource.LoadDataFromBuf_TSAFE(stage3_TrRef, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                    // In stage 4 a protocol exception stores the container and skips to the end.
                    if (ret == TransactionResult.ProtocolException)
                    {
                        Stage4_DetectedContainerRef = m_Stage4_ReadSubgrpTasks_RemovedVarsX[stage4ContainerNo];
                        //типо тут выход, это сигнализирует о неинформативном вычитке либо о ссути
                        retChangedTrNo = m_EndTrNumber;
                    }
                }
            }


            // A jump requested above wins over the normal advance. Done moves on to the next
            // transaction and clears the retry counter. Any other defined result keeps trNumber,
            // so the same transaction is retried, and the second failure in a row stops the task
            // with -1. Undefined changes nothing.
            if (retChangedTrNo != null)
                trNumber = (int)retChangedTrNo;
            else if (ret == TransactionResult.Done)
            {
                m_retryCnt = 0;
                //если отработал вычитать след. блок (т.е. задачу)
                trNumber++;
            }
            else if (ret != TransactionResult.Undefined)
            {
                if (++m_retryCnt >= 2)
                    trNumber = -1;
            }
            //тут проверяем надобность завершения процесса
            if (trNumber == m_EndTrNumber)
                trNumber = -1;

            return ret;
        }

        /// <summary>
        /// Returns the identity version if one was found. Otherwise, with no step recorded, it
        /// returns the last container's MapVersion (stage 4's over stage 3's), but only once every
        /// variable has loaded, else null. When steps were recorded, the MapVersion_Prev of the
        /// recorded step is used, and if stage 3 and stage 4 recorded steps with different previous
        /// versions the result is null. Example: stage 3 records a step from B and stage 4 records
        /// none → B.
        /// </summary>
        public string ParamsMapVersionDetected
        {
            get
            {
                string ret = m_Stage1ResultVer;
                if (ret == null)
                {
                    if (Stage3_DetectedContainerRef == null
                        && Stage4_DetectedContainerRef == null)
                    {
                        if (AllVariablesIsReaded)
                        {
                            if (m_Stage3_ReadSubgrpTasks_AddedVarsX != null && m_Stage3_ReadSubgrpTasks_AddedVarsX.Count > 0)
                                ret = m_Stage3_ReadSubgrpTasks_AddedVarsX[m_Stage3_ReadSubgrpTasks_AddedVarsX.Count - 1].MapVersion;
                            if (m_Stage4_ReadSubgrpTasks_RemovedVarsX != null && m_Stage4_ReadSubgrpTasks_RemovedVarsX.Count > 0)
                                ret = m_Stage4_ReadSubgrpTasks_RemovedVarsX[m_Stage4_ReadSubgrpTasks_RemovedVarsX.Count - 1].MapVersion;
                        }

                    }
                    else
                    {
                        if (Stage3_DetectedContainerRef != null)
                            ret = Stage3_DetectedContainerRef.MapVersion_Prev;
                        if (Stage4_DetectedContainerRef != null)
                        {
                            if (ret != null && ret != Stage4_DetectedContainerRef.MapVersion_Prev)
                                ret = null;
                            else
                                ret = Stage4_DetectedContainerRef.MapVersion_Prev;
                        }
                    }
                }

                return ret;
            }
        }
    }
}
