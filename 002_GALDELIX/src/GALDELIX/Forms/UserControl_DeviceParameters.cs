/*
 * Shows a tree of connected slave devices and a grid of the variables under the selected node, and
 * turns user actions into read and write tasks queued on each device. Root nodes carry a
 * SlaveDevice_v3 in Tag; child nodes carry either a GroupOfVariables or the device's
 * NonGrpVariables list, and every grid row carries its ASlaveVariable in Tag. A value cell's Tag
 * holds a parsed value waiting to be written; a null Tag means nothing is pending. Tasks report
 * back through the *_Invoke callbacks, which marshal to the UI thread, and LoadTransactionResult
 * then repaints the affected rows. UpdateMyAppSettings with the view-settings overload must run
 * before any write, because the write paths read m_MyViewSettings without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GALDELIX.DataIO;
using VK_ZALLAZO_Ver8;


namespace GALDELIX.Forms
{
    /// <summary> Контрол для графического изображения параметров ведомого, с возможностью их опроса и записи
    /// </summary>
    partial class UserControl_DeviceParameters : UserControl
    {

        /// <summary>
        /// Holds the shared password cache. It is set only by the UpdateMyAppSettings overload that
        /// takes it. It is read before a group write to reuse a password, and written after a
        /// successful single write, in both cases only when PasswordCacheMode is DoEndSession.
        /// </summary>
        private GlobalMainFormCache m_GlobalMainFormCacheRef;
        /// <summary>
        /// View settings stored by UpdateMyAppSettings. LoadTransactionResult and
        /// buttonWriteAllOrPart_Click_New dereference this field directly, so it has to be non-null
        /// before the first write is queued.
        /// </summary>
        private DeviceParametersViewSettings m_MyViewSettings;

        /// <summary>
        /// Pairs of (TranslatorDevice, device reached through it), added in LoadSlaveDevice_New.
        /// RemoveSlaveDevice_New uses them to remove every device registered behind a translator
        /// when that translator is removed.
        /// </summary>
        [NonSerialized()]
        private List<KeyValuePair<SlaveDevice_v3, SlaveDevice_v3>> m_ParentsList = new List<KeyValuePair<SlaveDevice_v3, SlaveDevice_v3>>();
        /// <summary>
        /// Search hits as (device, index, group). The index points into the group's VariablesList,
        /// or into NonGrpVariables when the group is null. Because treeView1_AfterSelect fills the
        /// rows in list order, the index is also the grid row number once that node is shown.
        /// </summary>
        [NonSerialized()]
        private List<Tuple<SlaveDevice_v3, int, GroupOfVariables>> m_SearchResultsList = new List<Tuple<SlaveDevice_v3, int, GroupOfVariables>>();

        /// <summary>
        /// Gates the transaction callbacks, which may arrive off the UI thread; volatile makes
        /// their reads see the latest value. It becomes true when a device is loaded, and false on
        /// dispose or when the tree becomes empty.
        /// </summary>
        volatile bool mv_InvokeEnabled;

        /// <summary>
        /// When true, the begin-of-transaction callback blanks the value cells of the variables a
        /// high-priority read is about to fetch, so stale values are not shown while the read is in
        /// progress.
        /// </summary>
        bool m_ClearVariablesValues_OnBeginRead;

        public UserControl_DeviceParameters()
        {
            InitializeComponent();

            // Once disposed, the control must stop accepting callbacks; otherwise a late
            // transaction callback would call Invoke on a control that no longer has a handle.
            this.Disposed += UserControl_DeviceParameters_Disposed;
        }

        void UserControl_DeviceParameters_Disposed(object sender, EventArgs e)
        {
            mv_InvokeEnabled = false;
        }

        /// <summary>
        /// Walks a path whose segments are separated by '\0'. At each level it reuses a child whose
        /// Text equals the segment or creates one, and it returns the deepest node. Example: the
        /// path "A\0B" under a device node finds or creates A, then B under A, and returns B.
        /// Groups that share a path prefix therefore share their parent nodes.
        /// </summary>
        TreeNode CreateSubNodeAndAddByPath(TreeNode node, string path)
        {
            TreeNode subNode = null;
            // Only the first separator is used at this level; the remainder is handled by the
            // recursive call.
            int separatorPos = path.IndexOf('\0');
            string nodeName = separatorPos < 0 ? path : path.Substring(0, separatorPos); 

            foreach (TreeNode curSubNode in node.Nodes)
            {
                if (curSubNode.Text == nodeName)
                {
                    subNode = curSubNode;
                    break;
                }
            }
            // Nodes are matched by Text, so two groups whose paths are identical end up on one
            // node, and the later group's Tag replaces the earlier one in LoadSlaveDevice_New.
            if (subNode == null)
            {
                subNode = new TreeNode(nodeName);
                node.Nodes.Add(subNode);
            }

            // Recursion happens only when the separator is neither first nor last. For "A\0" there
            // is no second segment, so A is returned. For "\0B" the separator sits at position 0:
            // a node with an empty name is returned and "B" is never added.
            if (separatorPos > 0 && separatorPos + 1 < path.Length)
            {
                subNode = CreateSubNodeAndAddByPath(subNode, path.Substring(separatorPos+1));
            }

            return subNode;

        }

        TreeNode GetSubNodeByPath(TreeNode node, string path)
        {
            TreeNode subNode = null;

            int separatorPos = path.IndexOf('\0');
            string nodeName = separatorPos < 0 ? path : path.Substring(separatorPos+1); 

            foreach (TreeNode curSubNode in node.Nodes)
            {
                if (curSubNode.Name == nodeName)
                {
                }
            }
            return subNode;

        }

        /// <summary>
        /// Applies application-wide settings. The developer mode shows the 2-second polling box and
        /// the data type column. This overload does not store m_MyViewSettings or the cache
        /// reference, and it does not change the visibility of the remove-device menu item.
        /// </summary>
        public void UpdateMyAppSettings(JalvoZaSettings appSettings)
        {
            
            this.checkBoxAutoupdate2s.Enabled = appSettings.LastApplicable == SoftwareApplicationEnum.Developer;
            this.checkBoxAutoupdate2s.Visible = appSettings.LastApplicable == SoftwareApplicationEnum.Developer;                        
            ColumnDataType.Visible = appSettings.LastApplicable == SoftwareApplicationEnum.Developer;
            // Copies the read-on-select preference into the checkbox. LoadSlaveDevice_New and
            // RemoveSlaveDevice_New later overwrite that checkbox, so the preference holds only
            // until the next device load or removal.
            this.checkBoxReadIfSelected.Checked = appSettings.s_ParamsView.UseReadParamsAfterClick;
            this.m_ClearVariablesValues_OnBeginRead = appSettings.s_ParamsView.ClearVariablesValues_OnBeginRead;
            if (appSettings.FormsSkinSettingsEnabled)
            {
                this.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
                this.treeView1.BackColor = appSettings.FormsSkinSettings.MainForm_BackColorDark;
                this.dataGridView1.BackgroundColor = appSettings.FormsSkinSettings.MainForm_BackColorDark;
                this.dataGridView1.GridColor = appSettings.FormsSkinSettings.MainForm_BackColorDark;
                // WinForms ignores header BackColor while header visual styles are on, so they are
                // switched off here before the colours below are applied.
                this.dataGridView1.EnableHeadersVisualStyles = false;
                this.dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
                this.dataGridView1.RowHeadersDefaultCellStyle.BackColor = appSettings.FormsSkinSettings.MainForm_BackColor;
            }
        }
        
        /// <summary>
        /// Per-view overload. When settings are null the controls keep their current state, yet the
        /// null is still stored in m_MyViewSettings, and any later write would then dereference it.
        /// </summary>
        public void UpdateMyAppSettings(GlobalMainFormCache _GlobalMainFormCache, DeviceParametersViewSettings _MySettings)
        {
            if (_MySettings != null)
            {
                this.checkBoxReadIfSelected.Checked = _MySettings.UseReadParamsAfterClick;
                this.m_ClearVariablesValues_OnBeginRead = _MySettings.ClearVariablesValues_OnBeginRead;
                this.checkBoxAutoupdate2s.Enabled = _MySettings.LastApplicable == SoftwareApplicationEnum.Developer;
                this.checkBoxAutoupdate2s.Visible = _MySettings.LastApplicable == SoftwareApplicationEnum.Developer;
                this.ColumnDataType.Visible = _MySettings.LastApplicable == SoftwareApplicationEnum.Developer;
                // The remove-device menu item is shown only in the developer mode;
                // contextMenuStrip_Tree_Opening never changes it.
                this.ToolStripMenuItem_RemoveSlave.Visible = _MySettings.LastApplicable == SoftwareApplicationEnum.Developer;
                
            }
            m_GlobalMainFormCacheRef = _GlobalMainFormCache;
            m_MyViewSettings = _MySettings;
        }

        /// <summary>
        /// Adds one device as a new root node, builds its group nodes and an ungrouped node,
        /// enables search, and selects the new node. A null device is ignored.
        /// </summary>
        public void LoadSlaveDevice_New(SlaveDevice_v3 slaveDev, string suffix)
        {
            if (slaveDev == null)
            {
                return;
            }

            // A device reached through a translator is recorded against that translator so that
            // removing the translator also removes it.
            if (slaveDev.TranslatorDevice != null)
            {
                m_ParentsList.Add(new KeyValuePair<SlaveDevice_v3, SlaveDevice_v3>(slaveDev.TranslatorDevice, slaveDev));
            }

            string devName = slaveDev.DeviceName + (string.IsNullOrEmpty(suffix) == true ? string.Empty : suffix);

            // Duplicate-name handling applies only to devices without a translator. Only the first
            // root node whose Text equals the bare name is renamed. Nodes that already carry a
            // suffix no longer match, so a third device with the same name gets no suffix.
            if (slaveDev.TranslatorDevice == null)
            {
                int nameCnt = 1;

                // nameCnt equals the 1-based position of the node being checked. Example: a match
                // at the third root node gives the old node suffix number 3 and the new device
                // number 4.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    if (node.Text == devName)
                    {
                        var obj = node.Tag as SlaveDevice_v3;
                        
                        // Different addresses: both the old node and the new name get the address
                        // suffix, for example devices at addresses 5 and 7. Same address, or an
                        // old node without a device Tag: the numbered suffix is used instead.
                        if (obj != null && obj.Address != slaveDev.Address)
                        {
                            node.Text += ": адр." + obj.Address.ToString();
                            devName = devName + ": адр." + slaveDev.Address.ToString();
                            break;
                        }
                        else
                        {
                            node.Text += ": №" + nameCnt.ToString();
                            devName = devName + ": №" + (nameCnt + 1).ToString();
                            break;
                        }
                        
                    }
                    nameCnt++;
                }
            }
            
            
            
            TreeNode newNode = new TreeNode(devName);
            newNode.Tag = slaveDev;

            treeView1.Nodes.Add(newNode);

            // A group with an empty GroupPath gets no node at all, so it cannot be selected, and
            // search navigation cannot reach it.
            if (slaveDev.GroupsOfVariables != null)
            {
                for (int i = 0; i < slaveDev.GroupsOfVariables.Count; i++)
                {
                    if (string.IsNullOrEmpty(slaveDev.GroupsOfVariables[i].GroupPath) == false)
                    {                                               
                        TreeNode subNode = CreateSubNodeAndAddByPath(newNode, slaveDev.GroupsOfVariables[i].GroupPath);
                        if (subNode != null)
                        {
                            subNode.Tag = slaveDev.GroupsOfVariables[i];
                        }
                    }
                }
            }

            // The ungrouped node's Tag is the NonGrpVariables list itself. treeView1_AfterSelect
            // recognises it through the IList<ASlaveVariable> cast, and search navigation finds it
            // by reference.
            if (slaveDev.NonGrpVariables != null && slaveDev.NonGrpVariables.Count > 0)
            {
                TreeNode subNode = new TreeNode("Негруппированные параметры");
                subNode.Tag = slaveDev.NonGrpVariables;
                newNode.Nodes.Add(subNode);
            }

            this.groupBox2.Enabled = (slaveDev.NonGrpVariables != null && slaveDev.NonGrpVariables.Count > 0) || (slaveDev.GroupsOfVariables != null && slaveDev.GroupsOfVariables.Count > 0);
            this.checkBoxShowSearch.Enabled = this.groupBox2.Enabled;

            // Callbacks must be enabled before the selection below. A read started from that
            // selection would otherwise have its results dropped by the callback guard.
            mv_InvokeEnabled = true;
            // Setting SelectedNode from code raises BeforeSelect, which may ask about pending
            // writes and cancel the change. It then raises AfterSelect with
            // TreeViewAction.Unknown, so the root node is shown without an automatic read.
            this.treeView1.SelectedNode = newNode;
            this.checkBoxReadIfSelected.Checked = true;
            this.checkBoxShowSearch.Enabled = true;
        }

        /// <summary>
        /// Removes a device's root node and clears the grid. For a top-level device, it first
        /// recursively removes every device registered behind it in m_ParentsList. A null device is
        /// ignored.
        /// </summary>
        public void RemoveSlaveDevice_New(SlaveDevice_v3 slaveDev)
        {
            if (slaveDev == null)
            {
                return;
            }

            dataGridView1.Rows.Clear();
            int parCounter = 0;
            
            if (slaveDev.TranslatorDevice != null)
            {                
                // The device sits behind a translator: every pair naming it as the Value is
                // dropped. The index advances only when nothing was removed, because RemoveAt
                // shifts the next pair into the current slot.
                while (parCounter < m_ParentsList.Count)
                {
                    KeyValuePair<SlaveDevice_v3, SlaveDevice_v3> myKeyValuePair = m_ParentsList[parCounter];

                    if (object.ReferenceEquals(myKeyValuePair.Value, slaveDev))
                    {
                        m_ParentsList.RemoveAt(parCounter);
                    }
                    else
                    {
                        parCounter++;
                    }
                } // while (parCounter < m_ParentsList.Count)
            }
            else
            {
                // The device may be a translator. Example: the list [(T,A),(T,B),(U,C)] with T
                // removed. At index 0 the recursion removes A and its pair, then removes B at
                // index 0 again, then skips (U,C) and stops. The index does not advance after a
                // recursion because that call shrank the list.
                while (parCounter < m_ParentsList.Count)
                {
                    KeyValuePair<SlaveDevice_v3, SlaveDevice_v3> myKeyValuePair = m_ParentsList[parCounter];

                    if (object.ReferenceEquals(myKeyValuePair.Key, slaveDev))
                    {
                        RemoveSlaveDevice_New(m_ParentsList[parCounter].Value);
                    }
                    else
                    {
                        parCounter++;
                    }

                } // while (parCounter < m_ParentsList.Count)
            }


            // Only root nodes are searched, and the match is by reference to the device held in
            // Tag.
            int itemCounter = -1;
            for (int i = 0; i < treeView1.Nodes.Count; i++)
            {
                if (object.ReferenceEquals(treeView1.Nodes[i].Tag, slaveDev))
                {
                    itemCounter = i;
                    break;
                }
            }
            if (itemCounter >= 0)
            {                
                treeView1.Nodes.RemoveAt(itemCounter);
            }

            // Re-enables the remove-device item, which ToolStripMenuItem_RemoveSlave_Click
            // disables after asking the main form to remove a device.
            ToolStripMenuItem_RemoveSlave.Enabled = true;
            this.checkBoxShowSearch.Enabled = treeView1.Nodes.Count != 0;
            this.groupBox2.Enabled = treeView1.Nodes.Count != 0;
            // With the tree empty, callbacks are disabled so that late results for the removed
            // device are ignored.
            mv_InvokeEnabled = treeView1.Nodes.Count != 0;
            // When the removal left no selection, the last root node is selected. This is a
            // code-driven selection, so no automatic read is started.
            if (treeView1.Nodes.Count != 0 && treeView1.SelectedNode == null)
            {
                treeView1.SelectedNode = treeView1.Nodes[treeView1.Nodes.Count - 1];
            }
            this.checkBoxReadIfSelected.Checked = treeView1.Nodes.Count != 0;
        }

        /// <summary>
        /// Follows the I/O channel state. When ready, it enables reading, and for a selected group
        /// node it sets both write buttons from the group's CanWrite. Other node tags leave the
        /// write buttons as they are. When not ready, it disables reading and writing; the
        /// read-on-select checkbox is left as it is.
        /// </summary>
        public void UdpateByIOChannelReady(bool ioChannelReady)
        {
            if (ioChannelReady == true)
            {
                this.checkBoxReadIfSelected.Enabled = true;
                this.buttonRead.Enabled = true;
                if (this.treeView1.SelectedNode != null)
                {
                    var grpCast = this.treeView1.SelectedNode.Tag as GroupOfVariables;
                    if (grpCast == null)
                    {
                        var arrCast = this.treeView1.SelectedNode.Tag as List<ASlaveVariable>;
                        if (arrCast != null)
                        {
                            int writeableFlagsCounter = 0;
                            for (int i = 0; i < arrCast.Count; i++)
                            {
                                if (arrCast[i].CanWrite == true)
                                {
                                    writeableFlagsCounter++;
                                }
                            }
                        }
                    }
                    else
                    {
                        this.button_WriteChanged.Enabled = grpCast.CanWrite;
                        this.button_WriteAll.Enabled = grpCast.CanWrite;
                    }
                }
            }
            else
            {
                this.buttonRead.Enabled = false;
                this.button_WriteChanged.Enabled = false;
                this.button_WriteAll.Enabled = false;
            }
        }

        /// <summary>
        /// Applies a finished transaction to the grid. Callers reach it only through
        /// ReadOrWriteTransactionDone_Impl, which runs on the UI thread. Results are matched to
        /// rows through the task's Tag tree node or the row Tag references. A result for a node
        /// that is no longer selected switches the selection back to that node.
        /// </summary>
        private void LoadTransactionResult(TransactionCompletedEventArgs args)
        {
            // A missing channel or a missing answer stops the 2-second polling, so failing reads
            // are not queued again. The polling checkbox stays checked.
            if (args.TrResult == TransactionResult.ChannelNotReady || args.TrResult == TransactionResult.NoAnswer)
            {
                if (timer1.Enabled == true)
                {
                    timer1.Stop();
                }
            }

            if (args.TrObject is HighPriorityTask)
            {
                HighPriorityTask myTask_cast = (HighPriorityTask)args.TrObject;
                if (string.IsNullOrEmpty(myTask_cast.LastTrResultTxt) == false)
                {
                    // Stores the task's result text on the grid's context menu strip, but only
                    // when that text is not empty.
                    contextMenuStrip1.Text = myTask_cast.LastTrResultTxt;
                }

                // Re-enables reading, which buttonRead_Click_alternative disabled when it queued
                // the task. timer1_Tick polls only while this button is enabled.
                this.buttonRead.Enabled = true;

                var readVar_cast = args.TrObject as HPTask_ReadSingleVariable;
                var readVarsList_cast = args.TrObject as HPTask_ReadListOfVariables;
                var writeVar_cast = args.TrObject as HPTask_WriteSingleVariable;
                var writeVarsList_cast = args.TrObject as HPTask_WriteVariablesList;

                // Results of a list read are routed by the tree node that
                // buttonRead_Click_alternative stored as the task Tag.
                if (readVarsList_cast != null)
                {
                    var treeNodeCast = readVarsList_cast.Tag as TreeNode;
                    if (treeNodeCast != null)
                    {
                        if (object.ReferenceEquals(treeView1.SelectedNode, treeNodeCast))
                        {
                            // Rebuilds the rows from the current variable state, which also clears
                            // every pending Tag. The action is Unknown, so AfterSelect does not
                            // start another read, and a read-on-select loop is avoided.
                            this.treeView1_AfterSelect(treeView1, new TreeViewEventArgs(treeNodeCast, TreeViewAction.Unknown));

                            for (int i = 0; i < dataGridView1.RowCount; i++)
                            {
                                int varIndex = readVarsList_cast.SlaveVariablesList.IndexOf(dataGridView1.Rows[i].Tag as ASlaveVariable);
                                if (varIndex >= 0)
                                {
                                    // trExRes is null on success and otherwise holds the protocol
                                    // exception text. If that text is empty as well, the formatted
                                    // value is shown even though the read failed.
                                    string trExRes = (readVarsList_cast.SlaveVariablesList[varIndex].LastTransactionResult == TransactionResult.Done ? null : readVarsList_cast.SlaveVariablesList[varIndex].LastTrResultTxt_IfProtoException);
                                    dataGridView1[ColumnVariableValue.Index, i].Value = string.IsNullOrEmpty(trExRes) ? readVarsList_cast.SlaveVariablesList[varIndex].GetFormattedValue() : trExRes;
                                    dataGridView1[ColumnVariableValue.Index, i].Style.BackColor = readVarsList_cast.SlaveVariablesList[varIndex].CanWrite ? Color.White : Color.LightGray;
                                    dataGridView1[ColumnVariableValue.Index, i].Tag = null;
                                }
                            }
                        }
                        else
                        {
                            // The user moved to another node while the read ran; reselecting the
                            // task's node shows the new values there through AfterSelect.
                            // BeforeSelect may still cancel this if the current node has pending
                            // edits.
                            treeView1.SelectedNode = treeNodeCast;
                        }
                    }
                }


                // Single-variable reads come from считатьToolStripMenuItem_Click. Only the row
                // whose Tag is the read variable is refreshed, and its pending Tag is cleared.
                if (readVar_cast != null)
                {
                    var treeNodeCast = readVar_cast.Tag as TreeNode;
                    if (treeNodeCast != null)
                    {
                        if (object.ReferenceEquals(treeView1.SelectedNode, treeNodeCast))
                        {
                            for (int i = 0; i < dataGridView1.RowCount; i++)
                            {
                                if (object.ReferenceEquals(dataGridView1.Rows[i].Tag, readVar_cast.VariableToRead))
                                {
                                    string trExRes = (readVar_cast.LastTransactionResult == TransactionResult.Done ? null : readVar_cast.VariableToRead.LastTrResultTxt_IfProtoException);
                                    dataGridView1[ColumnVariableValue.Index, i].Value = string.IsNullOrEmpty(trExRes) ? readVar_cast.VariableToRead.GetFormattedValue() : trExRes;
                                    dataGridView1[ColumnVariableValue.Index, i].Style.BackColor = readVar_cast.VariableToRead.CanWrite ? Color.White : Color.LightGray;
                                    dataGridView1[ColumnVariableValue.Index, i].Tag = null;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            treeView1.SelectedNode = treeNodeCast;
                        }
                    }
                }

                // Read-on-select can be switched only while the target device reports one of the
                // two ready states.
                this.checkBoxReadIfSelected.Enabled = (args.Target.DeviceState == SlaveDeviceState.Ready_AllOK || args.Target.DeviceState == SlaveDeviceState.ReadyWithProtoExcep);

                if (writeVar_cast != null)
                {
                    // A successful single write with a password remembers that password for the
                    // session, but only in the DoEndSession cache mode.
                    if (writeVar_cast.LastTransactionResult == TransactionResult.Done && writeVar_cast.PasswordVar != null && m_MyViewSettings.PasswordCacheMode == PasswordCacheModeEnum.DoEndSession)
                    {
                        this.m_GlobalMainFormCacheRef.AddPasswordToCache(writeVar_cast.PasswordVar, writeVar_cast.PasswordStr);
                    }                                        

                    var grpCast = treeView1.SelectedNode.Tag as GroupOfVariables;

                    var groupOfWritingVar = writeVar_cast.VarToWrite.OwnerGroup;

                    // If the written variable belongs to the shown group, its row number equals
                    // its index in VariablesList. Otherwise the rows are searched by reference
                    // below.
                    if (grpCast != null && object.ReferenceEquals(groupOfWritingVar, grpCast))
                    {
                        int idx = groupOfWritingVar.VariablesList.IndexOf(writeVar_cast.VarToWrite);
                        if (idx >= 0)
                        {
                            // On success the cell turns white and loses its pending Tag. On
                            // failure it turns red and keeps the Tag, so the value still counts as
                            // pending in BeforeSelect and can be sent again with the
                            // changed-values button.
                            if (writeVar_cast.LastTransactionResult == TransactionResult.Done)
                            {
                                dataGridView1[ColumnVariableValue.Index, idx].Style.BackColor = Color.White;
                                dataGridView1[ColumnVariableValue.Index, idx].Tag = null;
                            }
                            else
                            {
                                dataGridView1[ColumnVariableValue.Index, idx].Style.BackColor = Color.Red;
                            }

                            if (writeVar_cast.LastTransactionResult != TransactionResult.Done)
                            {
                                // A failed write replaces the shown value with an error text and
                                // moves any result text into the cell tooltip.
                                dataGridView1[ColumnVariableValue.Index, idx].Value = "Ошибка записи: " + writeVar_cast.LastTransactionResult.ToString();
                                if (string.IsNullOrEmpty(writeVar_cast.LastTrResultTxt))
                                {
                                    dataGridView1[ColumnVariableValue.Index, idx].ToolTipText = string.Empty;
                                }
                                else
                                {
                                    dataGridView1[ColumnVariableValue.Index, idx].ToolTipText = writeVar_cast.LastTrResultTxt;
                                }
                            }
                            else
                            {
                                dataGridView1[ColumnVariableValue.Index, idx].ToolTipText = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        for (int rowCounter = 0; rowCounter < dataGridView1.RowCount; rowCounter++)
                        {
                            if (object.ReferenceEquals(dataGridView1.Rows[rowCounter].Tag, writeVar_cast.VarToWrite))
                            {
                                if (writeVar_cast.LastTransactionResult == TransactionResult.Done)
                                {
                                    dataGridView1[ColumnVariableValue.Index, rowCounter].Style.BackColor = Color.White;
                                    dataGridView1[ColumnVariableValue.Index, rowCounter].Tag = null;
                                }
                                else
                                {
                                    dataGridView1[ColumnVariableValue.Index, rowCounter].Style.BackColor = Color.Red;
                                }

                                if (writeVar_cast.LastTransactionResult != TransactionResult.Done)
                                {
                                    dataGridView1[ColumnVariableValue.Index, rowCounter].Value = "Ошибка записи: " + writeVar_cast.LastTransactionResult.ToString();
                                    if (string.IsNullOrEmpty(writeVar_cast.LastTrResultTxt))
                                    {
                                        dataGridView1[ColumnVariableValue.Index, rowCounter].ToolTipText = string.Empty;
                                    }
                                    else
                                    {
                                        dataGridView1[ColumnVariableValue.Index, rowCounter].ToolTipText = writeVar_cast.LastTrResultTxt;
                                    }
                                }
                                else
                                {
                                    dataGridView1[ColumnVariableValue.Index, rowCounter].ToolTipText = string.Empty;
                                }

                                break;
                            }
                        }
                        // Restores the write buttons after a single write that was not matched
                        // through the shown group: a group node follows its CanWrite, and other
                        // nodes re-enable both buttons.
                        if (grpCast != null)
                        {
                            this.button_WriteChanged.Enabled = grpCast.CanWrite;
                            this.button_WriteAll.Enabled = grpCast.CanWrite;
                        }
                        else
                        {
                            this.button_WriteChanged.Enabled = true;
                            this.button_WriteAll.Enabled = true;
                        }
                    }
                }

                // A list write reports per row. Only writable rows whose variable appears in
                // ToWriteVarsAndValues_Processed are touched, and each takes its outcome from the
                // variable's own LastTransactionResult.
                if (writeVarsList_cast != null)
                {
                    foreach (DataGridViewRow row in dataGridView1.Rows)
                    {
                        ASlaveVariable variable = row.Tag as ASlaveVariable;
                        if (variable != null && variable.CanWrite)
                        {
                            if (writeVarsList_cast.ToWriteVarsAndValues_Processed != null)
                            {
                                int foundRowIndex = -1;
                                int foundVarListItemIndex = -1;
                                for (int i = 0; i < writeVarsList_cast.ToWriteVarsAndValues_Processed.Count; i++)
                                {
                                    KeyValuePair<ASlaveVariable, object> oneItem = writeVarsList_cast.ToWriteVarsAndValues_Processed[i];
                                    if (object.ReferenceEquals(oneItem.Key, variable))
                                    {
                                        foundRowIndex = row.Index;
                                        foundVarListItemIndex = i;

                                        break;
                                    }
                                }
                                // The default case is success: white, pending Tag cleared, and the
                                // written value wrapped in a confirmation text. That text starts
                                // with the prefix that dataGridView1_CellValidated checks, so the
                                // cell is not turned yellow if the confirmation text is later
                                // validated as input.
                                if (foundRowIndex >= 0)
                                {
                                    Color color = Color.White;
                                    object cellValueObj = writeVarsList_cast.ToWriteVarsAndValues_Processed[foundVarListItemIndex].Value;
                                    string errMsg = string.Empty;
                                    if (variable.LastTransactionResult == TransactionResult.Done)
                                    {
                                        dataGridView1[ColumnVariableValue.Index, foundRowIndex].Tag = null;

                                        if (cellValueObj != null) cellValueObj = "Запись значения '" + cellValueObj.ToString() + "' выполнена";
                                    }
                                    else
                                    {
                                        // A failure keeps the pending Tag, paints the cell red,
                                        // and shows the result text; the tooltip prefers the
                                        // protocol exception text when there is one.
                                        color = Color.Red;
                                        cellValueObj = "Ошибка записи: " + SlaveDevice_v3.GetTransactionResultStr(variable.LastTransactionResult);
                                        if (string.IsNullOrEmpty(variable.LastTrResultTxt_IfProtoException) == true)
                                        {
                                            errMsg = cellValueObj as string;
                                        }
                                        else
                                        {
                                            errMsg = variable.LastTrResultTxt_IfProtoException;
                                        }
                                    }
                                    dataGridView1[ColumnVariableValue.Index, foundRowIndex].Style.BackColor = color;
                                    dataGridView1[ColumnVariableValue.Index, foundRowIndex].Value = cellValueObj;
                                    dataGridView1[ColumnVariableValue.Index, foundRowIndex].ToolTipText = errMsg;

                                }
                            } // if (writeVarsList_cast.ToWriteVarsAndValues_Processed != null)
                        } // if (variable != null && variable.CanWrite)
                    } //                    foreach (DataGridViewRow row in dataGridView1.Rows)

                    // Both write buttons come back after any list write, whatever the node and the
                    // outcome.
                    this.button_WriteChanged.Enabled = true;
                    this.button_WriteAll.Enabled = true;
                }
            } // if (args.TrObject is HighPriorityTask)
            else
            {
                // Tasks that are not high-priority only trigger a redraw, and only when their
                // TrObject is the selected node's Tag itself.
                if (this.treeView1.SelectedNode != null && object.ReferenceEquals(this.treeView1.SelectedNode.Tag, args.TrObject))
                {
                    this.treeView1_AfterSelect(this.treeView1, new TreeViewEventArgs(this.treeView1.SelectedNode, TreeViewAction.Unknown));
                }
            }
        }

        /// <summary>
        /// Guards against losing edits. Any value cell with a non-null Tag is a pending write; when
        /// there are any, the user must confirm the node change. This also runs for selections set
        /// from code, such as search navigation or a read result for another node.
        /// </summary>
        private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            int needToSaveVarsCnt = 0;

            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                var currentCell = row.Cells[ColumnVariableValue.Index];
                if (currentCell.Tag != null)
                {
                    needToSaveVarsCnt++;
                }
            }

            if (needToSaveVarsCnt > 0 && MessageBox.Show("В текущей вкладке имеются параметры, ожидающие записи (" + needToSaveVarsCnt + " шт.).\r\nПри переходе на другой узел изменения будут потеряны. Перейти?", "Имеются данные, ожидающие записи", MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning) == DialogResult.No)
            {
                e.Cancel = true;
            }

            if (e.Cancel == false)
            {
                // Leaving the node turns polling off. Unchecking raises
                // checkBoxAutoupdate2s_CheckedChanged, which stops the timer; the explicit Stop
                // covers a timer that is still running.
                this.checkBoxAutoupdate2s.Checked = false;
                if (this.timer1.Enabled == true)
                {
                    this.timer1.Stop();
                }
            }
        }

        /// <summary>
        /// Fills the grid from the node's Tag. A group shows its VariablesList, and a list is shown
        /// as it is; any other tag clears the grid. User-driven selections with read-on-select
        /// checked queue a read instead and return, and the grid is filled when the result arrives.
        /// </summary>
        void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            string errorStrFinal = null; 

            var selectedGrp = e.Node.Tag as GroupOfVariables;
            
            var selectedList = e.Node.Tag as IList<ASlaveVariable>;

            int writableVarsCounter = 0, readableVarsCounter = 0;
            // Readable and writable variables are counted to decide which of the read and write
            // buttons make sense for this node.
            if (selectedGrp != null)
            {
                for (int i = 0; i < selectedGrp.VariablesCount; i++)
                {
                    if (selectedGrp.VariablesList[i].CanWrite) writableVarsCounter++;
                    if (selectedGrp.VariablesList[i].CanRead) readableVarsCounter++;
                }
            }
                        
            if (selectedList != null)
            {
                for (int i = 0; i < selectedList.Count; i++)
                {
                    if (selectedList[i].CanWrite) writableVarsCounter++;
                    if (selectedList[i].CanRead) readableVarsCounter++;
                }

                this.buttonRead.Enabled = readableVarsCounter > 0;
                this.button_WriteAll.Enabled = writableVarsCounter > 0;
                this.button_WriteChanged.Enabled = writableVarsCounter > 0;
            }

            // This applies to both group and list tags. With neither, both counters stay zero, so
            // the read button and both write buttons are disabled.
            this.buttonRead.Enabled = readableVarsCounter > 0;
            this.button_WriteAll.Enabled = writableVarsCounter > 0;
            this.button_WriteChanged.Enabled = writableVarsCounter > 0;

            string addrRange = string.Empty;
            if (selectedGrp != null || selectedList != null)
            {
                if (selectedList == null && selectedGrp != null)
                {
                    selectedList = selectedGrp.VariablesList;
                    // EndAddress is exclusive. Example: BeginAddress 0x0010 and EndAddress 0x0020
                    // show "0x0010-0x001F".
                    addrRange = string.Format("; исп. адреса 0x{0:X4}-0x{1:X4}", selectedGrp.BeginAddress, selectedGrp.EndAddress-1);
                    // A group whose last result is neither Done nor zero shows the error text in
                    // every value cell instead of the values. The text is the protocol exception
                    // text if there is one, otherwise the result name.
                    if (selectedGrp.LastTransactionResult != TransactionResult.Done && (byte)selectedGrp.LastTransactionResult != 0)
                    {
                        errorStrFinal = string.IsNullOrEmpty(selectedGrp.LastTrResultTxt_IfProtoException) ? selectedGrp.LastTransactionResult.ToString() : selectedGrp.LastTrResultTxt_IfProtoException;
                    }
                }
            }            

            if (selectedList != null)
            {
                // Only mouse or keyboard selections carry an action other than Unknown. Redraws
                // called from code pass Unknown on purpose, so they fill the grid without queuing
                // yet another read.
                if (e.Action != TreeViewAction.Unknown)
                {
                    if (this.checkBoxReadIfSelected.Checked)
                    {
                        // The grid is emptied before reading so that the previous node's rows do
                        // not stay on screen while the read runs.
                        dataGridView1.RowCount = 0;
                        buttonRead_Click_alternative(this.buttonRead, EventArgs.Empty);
                        return;
                    }
                }
                this.groupBox1.Text = string.Format("{0} (параметров: {1}{2})", e.Node.Text, selectedList.Count, addrRange);
                dataGridView1.RowCount = selectedList.Count;
                
                string attributeStr;
                int columnFlagMin = 0, columnFlagDef = 0;
                for (int i = 0; i < selectedList.Count; i++)
                {
                    // The row Tag links each row to its variable. Every editing, copying, reading
                    // and writing handler in this control finds the variable through it.
                    dataGridView1.Rows[i].Tag = selectedList[i];
                    // Redrawing discards pending values: a cleared Tag means the shown text is no
                    // longer queued for writing.
                    dataGridView1[ColumnVariableValue.Index, i].Tag = null;
                    
                    // Access column: "R", "W", "RW", or empty when the variable is neither
                    // readable nor writable.
                    attributeStr = (selectedList[i].CanRead == true ? "R" : string.Empty) + (selectedList[i].CanWrite == true ? "W" : string.Empty);              
                    dataGridView1.Rows[i].SetValues(
                        selectedList[i].Name,
                        selectedList[i].DataTypeStr,
                        attributeStr,
                        string.IsNullOrEmpty(errorStrFinal) == false ? errorStrFinal : selectedList[i].GetFormattedValue(),
                        selectedList[i].MeasUnitStr,
                        selectedList[i].DefaultValueStr,
                        selectedList[i].MinimumValueStr,
                        selectedList[i].MaximumValueStr
                        );
                    // Read-only variables get a read-only value cell, so in-cell editing only
                    // starts on writable variables.
                    dataGridView1[ColumnVariableValue.Index, i].ReadOnly = !selectedList[i].CanWrite;

                    // Rows default to light gray; only the value cell of a writable variable is
                    // white, which marks it as editable.
                    dataGridView1.Rows[i].DefaultCellStyle.BackColor = Color.LightGray;
                    dataGridView1[ColumnVariableValue.Index, i].Style.BackColor = selectedList[i].CanWrite ? Color.White : Color.LightGray;
                    // The row header shows the start address as four hex digits. Example: address
                    // 26 shows "0x001A". The file export passes an address column name because of
                    // these headers.
                    dataGridView1.Rows[i].HeaderCell.Value = string.Format("0x{0:X4}", selectedList[i].BeginAddress);

                    // The min and max columns are shown together when any row has either bound;
                    // the default column is shown when any row has a default.
                    if (string.IsNullOrEmpty(selectedList[i].MinimumValueStr) == false || string.IsNullOrEmpty(selectedList[i].MaximumValueStr) == false)
                    {
                        columnFlagMin++;
                    }
                    if (string.IsNullOrEmpty(selectedList[i].DefaultValueStr) == false)
                    {
                        columnFlagDef++;
                    }
                }

                ColumnVariableMinValue.Visible = columnFlagMin != 0;
                ColumnVariableMaxValue.Visible = columnFlagMin != 0;
                Column_DefaultValue.Visible = columnFlagDef != 0;
            }
            else
            {
                this.groupBox1.Text = e.Node.Text;
                dataGridView1.Rows.Clear();
                this.buttonRead.Enabled = false;
            }
        }

        /// <summary>
        /// Searches every root device, ungrouped variables first and then each group in order. With
        /// address and name, a hit needs an exact address and a name that starts with the text,
        /// case-sensitive. With address only, the address must match exactly. With name only, any
        /// case-insensitive substring is a hit.
        /// </summary>
        private void button_Search_Click(object sender, EventArgs e)
        {
            numericUpDown1.Visible = false;
            m_SearchResultsList.Clear();
            var curCursor = this.Cursor;
            // The wait cursor is set and the control repainted before the loop, so the cursor
            // change is visible while all the variables are scanned.
            this.Cursor = Cursors.WaitCursor;
            this.Invalidate();
            this.Update();

            string searchName = textBox_SearchName.Text;

            ushort? searchAddr = null;
            if (checkBox_SearchByAddress.Checked == true)
            {
                // The address box allows at most 65535, so the decimal always fits into ushort.
                searchAddr = (ushort)numericUpDown_SearchAddress.Value;
            }

            

            foreach (TreeNode curNode in treeView1.Nodes)
            {
                if (curNode != null)
                {
                    SlaveDevice_v3 slaveDevObj = curNode.Tag as SlaveDevice_v3;
                    if (slaveDevObj != null)
                    {
                        if (slaveDevObj.NonGrpVariables != null)
                        {
                            for (int i = 0; i < slaveDevObj.NonGrpVariables.Count; i++)
                            {
                                bool searchRes = false;
                                if (searchAddr != null && searchName.Length > 0)
                                {
                                    // Example: address 0x0010 with the text "Temp" matches
                                    // "Temperature" at 0x0010, but not "temp" at 0x0010 and not
                                    // "Temperature" at 0x0011.
                                    searchRes = slaveDevObj.NonGrpVariables[i].BeginAddress == (ushort)searchAddr && slaveDevObj.NonGrpVariables[i].Name.IndexOf(searchName) == 0;
                                }
                                else if (searchAddr != null)
                                {
                                    searchRes = slaveDevObj.NonGrpVariables[i].BeginAddress == (ushort)searchAddr;
                                    
                                }
                                else if (searchName.Length > 0)
                                {
                                    searchRes = slaveDevObj.NonGrpVariables[i].Name.IndexOf(searchName, StringComparison.CurrentCultureIgnoreCase) >= 0;
                                }

                                if (searchRes == true)
                                {
                                    // The stored index is the variable's position in
                                    // NonGrpVariables; a null group marks an ungrouped hit.
                                    m_SearchResultsList.Add(new Tuple<SlaveDevice_v3, int, GroupOfVariables>(slaveDevObj, i, null));
                                }
                            }
                        }

                        if (slaveDevObj.GroupsOfVariables != null)
                        {
                            foreach (GroupOfVariables groupOfVars in slaveDevObj.GroupsOfVariables)
                            {
                                for (int i = 0; i < groupOfVars.VariablesList.Count; i++)
                                {
                                    bool searchRes = false;
                                    if (searchAddr != null && searchName.Length > 0)
                                    {
                                        searchRes = groupOfVars.VariablesList[i].BeginAddress == (ushort)searchAddr && groupOfVars.VariablesList[i].Name.IndexOf(searchName) == 0;
                                    }
                                    else if (searchAddr != null)
                                    {
                                        searchRes = groupOfVars.VariablesList[i].BeginAddress == (ushort)searchAddr;
                                        
                                    }
                                    else if (searchName.Length > 0)
                                    {   
                                        searchRes = groupOfVars.VariablesList[i].Name.IndexOf(searchName, StringComparison.CurrentCultureIgnoreCase) >= 0;
                                    }

                                    if (searchRes == true)
                                    {
                                        m_SearchResultsList.Add(new Tuple<SlaveDevice_v3, int, GroupOfVariables>(slaveDevObj, i, groupOfVars));
                                    }
                                }                                
                            }
                        }
                    }
                }
            }

            label_SearchResult.Text = "Найдено: " + m_SearchResultsList.Count;
            // Hits set the navigator to 1..count. ValueChanged is then raised explicitly, because
            // assigning 1 when the value was already 1 does not raise it, and the first hit would
            // otherwise not be shown.
            if (m_SearchResultsList.Count != 0)
            {
                numericUpDown1.Minimum = 1;
                numericUpDown1.Maximum = m_SearchResultsList.Count;
                numericUpDown1.Value = numericUpDown1.Minimum;
                numericUpDown1.Visible = true;
                
                numericUpDown1_ValueChanged(numericUpDown1, EventArgs.Empty);
            }

            

            this.Cursor = curCursor;
        }

        

        /// <summary>
        /// Command-line export: runs the address search for the address, shows the first hit's
        /// group redrawn from the values held, and returns that hit (null when nothing is found).
        /// </summary>
        internal Tuple<SlaveDevice_v3, int, GroupOfVariables> ShowFirstFoundByAddress(ushort address)
        {
            // Clearing the name makes this an exact address-only search. Checking the box raises
            // its handler, which enables the search button and the address box.
            textBox_SearchName.Text = string.Empty;
            checkBox_SearchByAddress.Checked = true;
            numericUpDown_SearchAddress.Value = address;
            button_Search_Click(button_Search, EventArgs.Empty);
            if (m_SearchResultsList.Count == 0)
                return null;
            // The search has already selected the first hit. Redrawing with Unknown refills the
            // rows from the values already held and queues no read.
            if (treeView1.SelectedNode != null)
                treeView1_AfterSelect(treeView1, new TreeViewEventArgs(treeView1.SelectedNode, TreeViewAction.Unknown));
            // This is the first hit in search order, so a device's ungrouped variables come before
            // its groups.
            return m_SearchResultsList[0];
        }

        /// <summary>The table of the shown group.</summary>
        internal DataGridView ParametersTable
        {
            // Returns the live grid, not a copy, so callers see and change the rows this control
            // is showing.
            get { return dataGridView1; }
        }

        /// <summary>
        /// Changing the criteria hides the navigator and clears the hit count. The old result list
        /// stays in m_SearchResultsList until the next search.
        /// </summary>
        private void checkBox_SearchByAddress_CheckedChanged(object sender, EventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb != null)
            {
                var curCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                this.Invalidate();
                this.Update();

                // Search needs a name or an address; checking the box allows searching with an
                // empty name.
                this.button_Search.Enabled = this.textBox_SearchName.TextLength > 0 || cb.Checked;
                this.numericUpDown_SearchAddress.Enabled = cb.Checked;
                this.numericUpDown1.Visible = false;
                this.label_SearchResult.Text = string.Empty;

                this.Cursor = curCursor;
            }
        }

        private void textBox_SearchName_TextChanged(object sender, EventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                // Same rule as the address checkbox: any text, or address search on, enables the
                // search button.
                this.button_Search.Enabled = tb.TextLength > 0 || checkBox_SearchByAddress.Checked;
                this.numericUpDown1.Visible = false;
                this.label_SearchResult.Text = string.Empty;
            }
            

        }

        
        /// <summary>
        /// Shows hit number Value (1-based) from m_SearchResultsList. It finds the device's root
        /// node by reference, then the group node or the ungrouped-list node below it, selects and
        /// expands it, and scrolls to the variable's row.
        /// </summary>
        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            var nud = sender as NumericUpDown;
            // Values outside 1..count are ignored, for example when the range no longer matches
            // the stored results.
            if (nud.Value > 0 && nud.Value <= m_SearchResultsList.Count)
            {
                var searchTuple = m_SearchResultsList[(int)nud.Value - 1];

                TreeNode slaveDevNode = null;
                foreach (TreeNode curNode in treeView1.Nodes)
                {
                    if (object.ReferenceEquals(curNode.Tag, searchTuple.Item1))
                    {
                        slaveDevNode = curNode;
                        break;
                    }
                }
                TreeNode nodeForSelect = null;
                if (slaveDevNode != null)
                {
                    // An ungrouped hit is found through the node whose Tag is the device's
                    // NonGrpVariables list.
                    nodeForSelect = GetNodeByTagObjRef(slaveDevNode, searchTuple.Item3 != null ? (object)searchTuple.Item3 : searchTuple.Item1.NonGrpVariables);
                }
                

                if (nodeForSelect != null)
                {
                    // This is a code-driven selection. BeforeSelect may refuse it over pending
                    // edits. If it goes ahead, AfterSelect fills the rows at once, because the
                    // Unknown action skips read-on-select.
                    treeView1.SelectedNode = nodeForSelect;
                    treeView1.SelectedNode.Expand();
                }

                // The row is highlighted only if the selection really moved to the hit's node and
                // the row exists. Row number equals list index because the rows follow list order.
                if (nodeForSelect != null && object.ReferenceEquals(treeView1.SelectedNode, nodeForSelect)
                    && searchTuple.Item2 >= 0 && searchTuple.Item2 < dataGridView1.RowCount)
                {
                    dataGridView1.ClearSelection();
                    dataGridView1.Rows[searchTuple.Item2].Selected = true;
                    dataGridView1.FirstDisplayedScrollingRowIndex = searchTuple.Item2;
                }
            }
        }

        /// <summary>
        /// Depth-first search below curNode, including curNode itself, for the first node whose Tag
        /// is tagObj by reference. Returns null when there is none, such as for a group that got no
        /// node because its path was empty.
        /// </summary>
        TreeNode GetNodeByTagObjRef(TreeNode curNode, object tagObj)
        {
            TreeNode searchRes = null;
            if (object.ReferenceEquals(curNode.Tag, tagObj) == true) return curNode;
            else
            {
                foreach (TreeNode subNode in curNode.Nodes)
                {
                    searchRes = GetNodeByTagObjRef(subNode, tagObj);
                    if (searchRes != null) break; 
                }
            }
            return searchRes;
        }

        private void textBox_SearchName_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Enter runs the search when it is allowed. Up and Down (key codes 0x26 and 0x28) step
        /// through the hits while the navigator is visible and there is more than one hit.
        /// Suppressing the key keeps the text box from handling it as well.
        /// </summary>
        private void textBox_SearchName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter && this.button_Search.Enabled)
            {
                button_Search_Click(this.button_Search, System.EventArgs.Empty);
                e.SuppressKeyPress = true;
            }

            if (numericUpDown1.Visible == true && this.button_Search.Enabled
                && numericUpDown1.Maximum > 1)
            {
                if (e.KeyValue == 0x26) // up
                {
                    // UpButton and DownButton stay within the navigator's Minimum and Maximum, and
                    // each step raises ValueChanged, which moves the selection to that hit.
                    numericUpDown1.UpButton();
                    e.SuppressKeyPress = true;
                }
                if (e.KeyValue == 0x28) // down
                {
                    numericUpDown1.DownButton();
                    e.SuppressKeyPress = true;
                }
            }

        }

        

        private void checkBoxShowSearch_CheckedChanged(object sender, EventArgs e)
        {
            var cb = sender as CheckBox;
            // The checkbox shows or hides the search panel; it is collapsed at load.
            this.splitContainer3.Panel1Collapsed = !cb.Checked;
        }

        /// <summary>
        /// Entry point for task-begin callbacks, which may come from another thread. The checks
        /// avoid calling Invoke on a disposed control or after callbacks were disabled. Invoke
        /// waits until the handler has run on the UI thread.
        /// </summary>
        void ReadOrWriteTransactionBegin_Invoke(object sender, TransactionBeginEventArgs trBeginArgs)
        {
            if (this.IsDisposed == true || this.Disposing == true || mv_InvokeEnabled == false)
            {
                return;
            }

            this.Invoke(new TransactionBeginEventDLG(ReadOrWriteTransactionBegin_Impl), sender, trBeginArgs);
        }

        void ReadOrWriteTransactionBegin_Impl(object sender, TransactionBeginEventArgs trBeginArgs)
        {
            // Checked again on the UI thread, since the control may have been disposed or emptied
            // between the callback and the marshalled call.
            if (this.IsDisposed == true || this.Disposing == true || mv_InvokeEnabled == false)
            {
                return;
            }

            // Blanking happens only for high-priority tasks and only when
            // ClearVariablesValues_OnBeginRead is set.
            if (m_ClearVariablesValues_OnBeginRead == true && trBeginArgs.TrObject as HighPriorityTask != null)
            {
                var targetHPtask_Read = trBeginArgs.TrObject as HPTask_ReadSingleVariable;
                var targetHPtask_ReadList = trBeginArgs.TrObject as HPTask_ReadListOfVariables;

                var curGrpVarsObj = treeView1.SelectedNode.Tag as GroupOfVariables;
                var curArrVarsObj = treeView1.SelectedNode.Tag as IList<ASlaveVariable>;

                if (targetHPtask_ReadList != null)
                {
                    // A list read clears cells only when it targets exactly what is shown. For a
                    // group, both the group reference and its VariablesList must match the task;
                    // for a list node, the task's list must be that list.
                    bool readingList_NodeTagFlag = (curGrpVarsObj != null && object.ReferenceEquals(targetHPtask_ReadList.GroupOfVariablesRef, curGrpVarsObj) && object.ReferenceEquals(targetHPtask_ReadList.SlaveVariablesList, curGrpVarsObj.VariablesList))
                        || (curArrVarsObj != null && object.ReferenceEquals(targetHPtask_ReadList.SlaveVariablesList, curArrVarsObj));

                    if (readingList_NodeTagFlag)
                    {
                        for (int i = 0; i < dataGridView1.RowCount; i++)
                        {
                            if (targetHPtask_ReadList.SlaveVariablesList.Contains(dataGridView1.Rows[i].Tag as ASlaveVariable))
                            {
                                dataGridView1[ColumnVariableValue.Index, i].Value = null;
                            }
                        }
                    }
                }

                // A single-variable read blanks only the row whose Tag is that variable.
                if (targetHPtask_Read != null)
                {
                    for (int i = 0; i < dataGridView1.RowCount; i++)
                    {
                        if (object.ReferenceEquals(targetHPtask_Read.VariableToRead, dataGridView1.Rows[i].Tag))
                        {
                            dataGridView1[ColumnVariableValue.Index, i].Value = null;
                            break;
                        }
                    }
                }
            }
        }

        void ReadOrWriteTransactionDone_Invoke(object sender, TransactionCompletedEventArgs trDoneArgs)
        {
            if (this.IsDisposed == true || this.Disposing == true || mv_InvokeEnabled == false)
            {
                return;
            }

            this.Invoke(new TransactionDoneEventDLG(ReadOrWriteTransactionDone_Impl), sender, trDoneArgs);
        }

        void ReadOrWriteTransactionDone_Impl(object sender, TransactionCompletedEventArgs trDoneArgs)
        {
            if (this.IsDisposed == true || this.Disposing == true || mv_InvokeEnabled == false)
            {
                return;
            }

            LoadTransactionResult(trDoneArgs);
        }        

        /// <summary>
        /// Queues a read of the selected node's variables on the device owning the node's tree, and
        /// disables the read button until the result arrives. It is also called by the timer and by
        /// read-on-select, both of which pass buttonRead as sender.
        /// </summary>
        private void buttonRead_Click_alternative(object sender, EventArgs e)
        {
            var readButton = sender as Button;

            if (this.treeView1.SelectedNode != null)
            {   
                var currentNodeForDev = this.treeView1.SelectedNode;
                // The owning device is always the Tag of the root node above the selection.
                while (currentNodeForDev.Parent != null)
                {
                    currentNodeForDev = currentNodeForDev.Parent;
                }                

                var ownerDevice = currentNodeForDev != null ? currentNodeForDev.Tag as SlaveDevice_v3 : null;
                if (ownerDevice != null)
                {
                    var curGrpVarsObj = treeView1.SelectedNode.Tag as GroupOfVariables;
                    var curArrVarsObj = treeView1.SelectedNode.Tag as IList<ASlaveVariable>;
                    // A selected device root reads its ungrouped variables.
                    if (curGrpVarsObj == null && curArrVarsObj == null && treeView1.SelectedNode.Tag is SlaveDevice_v3)
                    {
                        curArrVarsObj = ownerDevice.NonGrpVariables;
                    }

                    HPTask_ReadListOfVariables readListTask = null;

                    if (curGrpVarsObj != null)
                    {                        
                        readListTask = new HPTask_ReadListOfVariables(ownerDevice, null, null, curGrpVarsObj, new TransactionBeginEventDLG(ReadOrWriteTransactionBegin_Invoke), new TransactionDoneEventDLG(ReadOrWriteTransactionDone_Invoke), treeView1.SelectedNode);                        
                    }

                    // A non-empty list task replaces any group task built above; an empty or
                    // missing list queues nothing.
                    if (curArrVarsObj != null && curArrVarsObj.Count > 0)
                    {
                        // The selected node becomes the task Tag. LoadTransactionResult uses it to
                        // find where the result belongs even after the user has moved on.
                        readListTask = new HPTask_ReadListOfVariables(ownerDevice, null, null, curArrVarsObj, new TransactionBeginEventDLG(ReadOrWriteTransactionBegin_Invoke), new TransactionDoneEventDLG(ReadOrWriteTransactionDone_Invoke), treeView1.SelectedNode);
                    }                    

                    if (readListTask != null)
                    {
                        // Disabling the button blocks repeated reads, including timer ticks, until
                        // LoadTransactionResult enables it again.
                        readButton.Enabled = false;
                        ownerDevice.AddTransactionTask(readListTask);
                    }
                }
            }
            else
            {
                // With nothing selected the grid is emptied and the title reset.
                this.dataGridView1.RowCount = 0;
                this.groupBox1.Text = "Данные";
            }
            
        }

        /// <summary>
        /// Handles both write buttons. The changed-values button sends only cells with a pending
        /// Tag. The write-all button also parses the current text of every other value cell and
        /// sends whatever parses. Only writable variables are sent, in one list task on the owner
        /// device.
        /// </summary>
        private void buttonWriteAllOrPart_Click_New(object sender, EventArgs e)
        {
            // Writing everything needs an explicit Yes; the dialog's default button is No.
            if (object.ReferenceEquals(sender, this.button_WriteAll))
            {
                if (MessageBox.Show("Действительно выполнить запись данных?", "Необходимо подтверждение", MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
            }

            if (treeView1.SelectedNode == null) return;

            var writeButton = sender as Button;

            var curGrpVarsObj = treeView1.SelectedNode.Tag as GroupOfVariables;
            var curArrVarsObj = treeView1.SelectedNode.Tag as IList<ASlaveVariable>;
            if (curArrVarsObj == null && curGrpVarsObj != null)
            {
                curArrVarsObj = curGrpVarsObj.VariablesList;
            }

            if (curArrVarsObj == null || curArrVarsObj.Count == 0)
            {
                MessageBox.Show("В списке нет параметров");                
            }
            else
            {   
                List<KeyValuePair<ASlaveVariable, object>> writingList = new List<KeyValuePair<ASlaveVariable, object>>();
                
                this.dataGridView1.ClearSelection();
                int outOfDiapVarCnt = 0;
                foreach (DataGridViewRow dgRow in this.dataGridView1.Rows)
                {
                    var currentCell = dgRow.Cells[ColumnVariableValue.Index];

                    object cellTagBufferValue = currentCell.Tag;
                    // Write-all only: a cell without a pending Tag is parsed from its shown text.
                    // Cells whose text does not parse are left out, and parsed values outside the
                    // range are counted for the prompt below.
                    if (cellTagBufferValue == null && object.ReferenceEquals(sender, this.button_WriteAll))
                    {                           
                        object parsedCellValue = null;
                        bool validateRes = this.ValidateCell(dgRow, currentCell, currentCell.EditedFormattedValue.ToString(), 
                            out bool RangeOK, out parsedCellValue);
                        if (validateRes == true)
                        {
                            cellTagBufferValue = parsedCellValue;
                            if (RangeOK == false)
                            {
                                outOfDiapVarCnt++;
                            }
                        }
                    }
                    if (cellTagBufferValue != null)
                    {
                        if (dgRow.Tag is ASlaveVariable)
                        {
                            var curVar = (ASlaveVariable)dgRow.Tag;
                            if (curVar.CanWrite == true)
                            {                                
                                writingList.Add(new KeyValuePair<ASlaveVariable, object>(curVar, cellTagBufferValue));
                            }
                        }
                    }
                }

                int nullValsCnt = 0;
                for (int i = 0; i < writingList.Count; i++)
                {
                    if (writingList[i].Value == null)
                    {
                        nullValsCnt++;
                    }
                }

                
                string errMsg = "Невозможно начать запись";
                bool processingOK = true;
                if (object.ReferenceEquals(sender, this.button_WriteAll) && nullValsCnt > 0)
                {
                    processingOK = false;
                    MessageBox.Show("Для записи всех параметров в таблице нехватает значений: " + nullValsCnt.ToString(), errMsg);
                    errMsg = null;
                }
                else if (writingList.Count == 0 || writingList.Count == nullValsCnt)
                {
                    processingOK = false;
                    MessageBox.Show("Отсутствуют параметры с изменёнными значениями", "Невозможно начать запись");
                    errMsg = null;
                }

                // Values that are out of range need another confirmation, which also defaults to
                // No.
                if (processingOK == true && outOfDiapVarCnt > 0)
                {
                    processingOK = MessageBox.Show("Некоторые значения выходят за допустимый диапазон. Продолжить?", "Необходимо подтверждение", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
                    errMsg = null;
                }

                if (processingOK == true)
                {   
                    ASlaveVariable passwordVar = null;
                    string passwordRetStr = null;
                    // Only group nodes can require a password. In DoEndSession mode a cached
                    // password is reused; otherwise a dialog asks for one. If that dialog is
                    // cancelled, the task is still queued with a null password.
                    if (curGrpVarsObj != null && curGrpVarsObj.PasswordVariableForWriteGroup != null)
                    {
                        passwordVar = curGrpVarsObj.PasswordVariableForWriteGroup;
                        if (m_MyViewSettings.PasswordCacheMode == PasswordCacheModeEnum.DoEndSession)
                        {
                            passwordRetStr = m_GlobalMainFormCacheRef.GetPasswordByObject(curGrpVarsObj.PasswordVariableForWriteGroup);
                        }
                        if (passwordRetStr == null)
                        {
                            GALDELIX.Dialogs.FormEnterPassword passDlg = new Dialogs.FormEnterPassword((int)curGrpVarsObj.PasswordVariableForWriteGroup.DataSize - 1);
                            if (passDlg.ShowDialog() == DialogResult.OK)
                            {
                                passwordRetStr = passDlg.M_RetPassword;
                            }
                        }
                    }
                    

                    var currentNodeForDev2 = this.treeView1.SelectedNode;
                    while (currentNodeForDev2.Parent != null)
                    {
                        currentNodeForDev2 = currentNodeForDev2.Parent;
                    }

                    var ownerDevice = currentNodeForDev2 != null ? currentNodeForDev2.Tag as SlaveDevice_v3 : null;
                    if (ownerDevice != null)
                    {
                        HPTask_WriteVariablesList curTask = new HPTask_WriteVariablesList(ownerDevice, passwordVar, passwordRetStr, writingList, new TransactionBeginEventDLG(this.ReadOrWriteTransactionBegin_Invoke), 
                            new TransactionDoneEventDLG(this.ReadOrWriteTransactionDone_Invoke), null, null);
                        // The clicked button keeps whatever AddTransactionTask returns. Both write
                        // buttons are re-enabled when LoadTransactionResult handles the list
                        // write.
                        writeButton.Tag = ownerDevice.AddTransactionTask(curTask);
                    }
                    else
                    {
                        MessageBox.Show("Не удалось идентифицировать объект ведомого устройства");
                    }
                }
                else if (errMsg != null)
                {
                    MessageBox.Show(errMsg);
                }
                
            } // if (curArrVarsObj != null)
        }

        

        

        #region export
        /// <summary>
        /// Opens the grid menu only when the grid has rows. Item states are computed from two sets
        /// of counts: one over all rows, and one over the selected cells. A row with several
        /// selected cells is counted once per cell.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            var cms = sender as ContextMenuStrip;
            var dg = cms == null ? null : cms.SourceControl as DataGridView;

            bool shortMenuDisplay = dg != null && dg.RowCount > 0;
            saveToFileToolStripMenuItem.Enabled = shortMenuDisplay;
            SaveToMSExcelToolStripMenuItem.Enabled = shortMenuDisplay;
            SelectedVarsMenuItem.Visible = shortMenuDisplay;

            if (shortMenuDisplay == true)
            {   
                int defCntAll = 0, lastCntAll = 0, clearedCellsAll = 0, writtableVarsAll = 0;
                foreach (DataGridViewRow row in dg.Rows)
                {
                    if (row.Tag is ASlaveVariable)
                    {
                        var my_ASlaveVariable = row.Tag as ASlaveVariable;
                        if (my_ASlaveVariable.CanWrite) writtableVarsAll++;
                        if (my_ASlaveVariable.CanWrite && my_ASlaveVariable.DefaultValueStr != null) defCntAll++;
                        if (my_ASlaveVariable.IsLoaded == true) lastCntAll++;
                        // Counts value cells that are not empty, which are the cells a clear
                        // action would change.
                        if (dg[ColumnVariableValue.Index, row.Index].Value != null) clearedCellsAll++;
                    }
                }

                var cells = dg.SelectedCells;
                int defCntSelected = 0, lastCntSelected = 0, clearedCellsSelected = 0, writtableVarsSelected = 0, processCellCnt = 0;
                if (cells != null && cells.Count > 0)
                {
                    foreach (DataGridViewCell cell in cells)
                    {
                        var curVarMy = dg.Rows[cell.RowIndex].Tag as ASlaveVariable;
                        if (curVarMy != null)
                        {
                            if (curVarMy.CanWrite) writtableVarsSelected++;
                            if (curVarMy.CanWrite && curVarMy.DefaultValueStr != null) defCntSelected++;
                            if (curVarMy.IsLoaded == true) lastCntSelected++;
                            if (dg[ColumnVariableValue.Index, cell.RowIndex].Value != null) clearedCellsSelected++;
                            if (cell.ColumnIndex == ColumnVariableValue.Index) processCellCnt++;
                        }
                    }
                }

                this.toolStripMenuItem_SetDefValue.Enabled = writtableVarsSelected > 0 && defCntSelected > 0;
                this.toolStripMenuItem_SetLastValue.Enabled = writtableVarsSelected > 0 && lastCntSelected > 0;
                this.toolStripMenuItemClear.Enabled = clearedCellsSelected > 0;

                this.ToolStripMenuItem_AllToDefault.Enabled = writtableVarsAll > 0 && defCntAll > 0;
                // toolStripMenuItem1 is the all-rows last-read action. It needs a writable
                // variable and at least one variable that was read.
                this.toolStripMenuItem1.Enabled = writtableVarsAll > 0 && lastCntAll > 0;

                // Paste needs a selected writable variable and text on the clipboard.
                this.toolStripMenuItemPasteFromClipboardToolStripMenuItem.Enabled = writtableVarsSelected > 0 && Clipboard.ContainsText();

                // Copying the selection is offered only when a cell in the value column is
                // selected, since only those cells are copied.
                this.ToolStripMenuItem_CopyToClipboard.Enabled = processCellCnt > 0;
            }
            else
            {
                e.Cancel = true;
            }
        }

        

        /// <summary>
        /// Applies default, last-read or clear to the variables of the selected cells. This item
        /// sits in a submenu, whose owner is not the ContextMenuStrip, so it works on dataGridView1
        /// directly.
        /// </summary>
        private void toolStripMenuItem_Selected_SetDefOrLastValue_Click(object sender, EventArgs e)
        {
            var dg = dataGridView1;

            bool shortMenuDisplay = dg != null && dg.RowCount > 0;
            saveToFileToolStripMenuItem.Enabled = shortMenuDisplay;
            SaveToMSExcelToolStripMenuItem.Enabled = shortMenuDisplay;
            SelectedVarsMenuItem.Visible = shortMenuDisplay;

            if (shortMenuDisplay == true)
            {
                var cells = dg.SelectedCells;

                if (cells != null && cells.Count > 0)
                {
                    bool def = object.ReferenceEquals(sender, this.toolStripMenuItem_SetDefValue);
                    bool last = object.ReferenceEquals(sender, this.toolStripMenuItem_SetLastValue);
                    bool cleared = object.ReferenceEquals(sender, this.toolStripMenuItemClear);

                    foreach (DataGridViewCell cell in cells)
                    {
                        var curVarMy = dg.Rows[cell.RowIndex].Tag as ASlaveVariable;

                        if (curVarMy != null)
                        {
                            // A default that parses becomes pending: gray cell, parsed value in
                            // Tag. One that does not parse shows yellow and is not queued.
                            if (def == true && curVarMy.DefaultValueStr!=null)
                            {                                
                                dg[ColumnVariableValue.Index, cell.RowIndex].Value = curVarMy.DefaultValueStr;

                                bool rangeOK = false;
                                object parsedCellValue = null;
                                bool ValidRes = this.ValidateCell(dg.Rows[cell.RowIndex], dg[ColumnVariableValue.Index, cell.RowIndex],
                                    curVarMy.DefaultValueStr, out rangeOK, out parsedCellValue);

                                if (ValidRes == true)
                                {
                                    dg[ColumnVariableValue.Index, cell.RowIndex].Style.BackColor = Color.Gray;
                                    dg[ColumnVariableValue.Index, cell.RowIndex].Tag = parsedCellValue;
                                }
                                else
                                {
                                    dg[ColumnVariableValue.Index, cell.RowIndex].Style.BackColor = Color.Yellow;
                                }
                            }
                            // Last-read values are re-parsed from their formatted text and go
                            // through the same pending or yellow marking as defaults.
                            if (last == true && curVarMy.IsLoaded == true)
                            {
                                dg[ColumnVariableValue.Index, cell.RowIndex].Value = curVarMy.GetFormattedValue();

                                bool rangeOK = false;
                                object parsedCellValue = null;
                                bool ValidRes = this.ValidateCell(dg.Rows[cell.RowIndex], dg[ColumnVariableValue.Index, cell.RowIndex], 
                                    curVarMy.GetFormattedValue(), out rangeOK, out parsedCellValue);

                                if (ValidRes == true)
                                {
                                    dg[ColumnVariableValue.Index, cell.RowIndex].Style.BackColor = Color.Gray;
                                    dg[ColumnVariableValue.Index, cell.RowIndex].Tag = parsedCellValue;
                                }
                                else
                                {
                                    dg[ColumnVariableValue.Index, cell.RowIndex].Style.BackColor = Color.Yellow;
                                }                                
                            }
                            // Clearing only empties the shown text; the cell's Tag is not touched.
                            if (cleared == true)
                            {
                                dg[ColumnVariableValue.Index, cell.RowIndex].Value = null; 
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets the value text of every row to default, last read, or empty. No parsing happens and
        /// no Tag is set, so these values are sent only by write-all, which parses each non-pending
        /// cell's text; the changed-values button ignores them.
        /// </summary>
        private void toolStripMenuItem_ActionAll_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var dg = cms == null ? null : cms.SourceControl as DataGridView;

            if (dg != null)
            {
                bool all_def = object.ReferenceEquals(sender, this.ToolStripMenuItem_AllToDefault);
                bool all_last = object.ReferenceEquals(sender, this.toolStripMenuItem1);
                bool all_cleared = object.ReferenceEquals(sender, this.toolStripMenuItem_ClearAll);

                foreach (DataGridViewRow dRow in dg.Rows)
                {
                    var curVarMy = dRow.Tag as ASlaveVariable;

                    if (curVarMy != null)
                    {
                        if (all_def == true && curVarMy.DefaultValueStr != null)
                        {
                            dg[ColumnVariableValue.Index, dRow.Index].Value = curVarMy.DefaultValueStr;
                        }
                        if (all_last == true && curVarMy.IsLoaded == true)
                        {
                            dg[ColumnVariableValue.Index, dRow.Index].Value = curVarMy.GetFormattedValue();
                        }
                        if (all_cleared == true)
                        {
                            dg[ColumnVariableValue.Index, dRow.Index].Value = null;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Saves the grid as text. Filter index 1 or 3 (the CSV entries) uses ';' as separator, and
        /// 2 or 4 a tab. Indexes 1 and 2 are the UTF-8 entries, hence the last flag. The address
        /// header name is passed only while row headers are visible.
        /// </summary>
        private void saveToFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var dg = cms == null ? null : cms.SourceControl as DataGridView;

            if (dg != null)
            {
                saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FormMain.S_SaveTableContentToFile(dg, saveFileDialog1.FileName, dg.RowHeadersVisible ? "Адрес" : null, 
                        saveFileDialog1.FilterIndex == 1 || saveFileDialog1.FilterIndex == 3 ? ';' : '\t',
                        saveFileDialog1.FilterIndex == 1 || saveFileDialog1.FilterIndex == 2);
                }
            }
        }

        /// <summary>
        /// Builds a jagged table of the grid: row 0 holds the headers, and each later row one grid
        /// row. When row headers are visible, column 0 holds the address header and each row's
        /// address, and the grid columns shift right by one.
        /// </summary>
        private void saveToMSExcelFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var dg = cms == null ? null : cms.SourceControl as DataGridView;

            if (dg != null)
            {
                int rowsCnt = dg.RowCount + 1;
                int clmnCnt = dg.ColumnCount + (dg.RowHeadersVisible ? 1 : 0);
                object[][] allCells = new object[rowsCnt][];
                for (int i = 0; i < rowsCnt; i++)
                {
                    allCells[i] = new object[clmnCnt];
                }

                int defCol = 0;
                if (dg.RowHeadersVisible)
                {
                    defCol = 1;
                    allCells[0][0] = (dg.RowHeadersVisible ? "Адрес" : string.Empty);
                    for (int i = 1; i <= dg.RowCount; i++)
                    {
                        allCells[i][0] = dg.Rows[i - 1].HeaderCell.Value;
                    }
                }
                for (int i = 0; i < dg.ColumnCount; i++)
                {
                    allCells[0][i + defCol] = dg.Columns[i].HeaderText;
                }
                for (int r = 0; r < dg.RowCount; r++)
                {
                    for (int c = 0; c < dg.ColumnCount; c++)
                    {
                        allCells[r + 1][c + defCol] = dg[c, r].Value == null ? null : (allCells[r + 1][c + defCol] = dg[c, r].Value.ToString());
                    }
                }
            }
        }

        #endregion

        #region copy/paste

        /// <summary>
        /// Shared by two items. The all-values item writes every row's value text followed by CRLF,
        /// leaving an empty line for empty cells. The selected item copies only selected
        /// value-column cells, ordered by row and joined by CRLF. The selected item lives in a
        /// submenu, so the owner cast is null and dataGridView1 is used.
        /// </summary>
        private void ToolStripMenuItem_CopyToClipboard_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var dg = cms == null ? this.dataGridView1 : cms.SourceControl as DataGridView;
            bool copyAll = object.ReferenceEquals(sender, копироватьЗначенияВБуферToolStripMenuItem);

            if (dg != null)
            {
                string myText = string.Empty;
                if (copyAll == true)
                {
                    for (int i = 0; i < dg.RowCount; i++)
                    {
                        if (dg[ColumnVariableValue.Index, i].Value != null)
                        {
                            myText += dg[ColumnVariableValue.Index, i].FormattedValue.ToString();                            
                        }
                        myText += "\r\n";
                    }
                }
                else
                {
                    // SortedList orders the copied cells by row index whatever order the selection
                    // came in. Only one value-column cell exists per row, so keys do not repeat.
                    SortedList<int, string> sortedDict = new SortedList<int, string>();

                    foreach (DataGridViewCell cell in dg.SelectedCells)
                    {                        
                        if (cell.ColumnIndex == ColumnVariableValue.Index && cell.Value != null)
                        {
                            sortedDict.Add(cell.RowIndex, cell.EditedFormattedValue.ToString());
                        }
                    }

                    for (int i = 0; i < sortedDict.Count; i++)
                    {
                        if (myText.Length > 0)
                        {
                            myText += "\r\n";
                        }
                        myText += sortedDict.Values[i];
                    }
                }

                // An empty string is not placed on the clipboard; Clipboard.SetText does not
                // accept empty text.
                if (myText.Length > 0)
                {
                    Clipboard.SetText(myText);
                }                
            }
        }

        /// <summary>
        /// Pastes clipboard text into value cells, then parses each pasted cell. Parsed values
        /// become pending, gray with the value in Tag; values that do not parse turn yellow and are
        /// not queued.
        /// </summary>
        private void ToolStripMenuItem_PasteFromClipboard_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var dg = cms == null ? null : cms.SourceControl as DataGridView;
            bool pasteItem = object.ReferenceEquals(sender, this.toolStripMenuItemPasteFromClipboardToolStripMenuItem);

            string myText = null;
            if (dg != null)
            {
                if (string.IsNullOrEmpty(myText = Clipboard.GetText()) == false)
                {
                    if (pasteItem == true)
                    {
                        string[] parsed = myText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                        int srcRow = dg.RowCount;

                        var cells = dg.SelectedCells;

                        // A single line goes into every selected value cell of a writable
                        // variable.
                        if (parsed.Length == 1)
                        {
                            foreach (DataGridViewCell cell in cells)
                            {
                                if (cell.ColumnIndex == ColumnVariableValue.Index && cell.RowIndex < srcRow)
                                {
                                    var curVarMy = dg.Rows[cell.RowIndex].Tag as ASlaveVariable;
                                    if (curVarMy.CanWrite)
                                    {
                                        cell.Value = parsed[0];

                            
                                        bool rangeOK = false;
                                        object parsedCellValue = null;
                                        bool ValidRes = this.ValidateCell(dg.Rows[cell.RowIndex], cell, parsed[0], out rangeOK, out parsedCellValue);

                                        if (ValidRes == true)
                                        {
                                            cell.Style.BackColor = Color.Gray;
                                            cell.Tag = parsedCellValue;
                                        }
                                        else
                                        {
                                            cell.Style.BackColor = Color.Yellow;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Several lines fill rows downward from the lowest selected
                            // value-column row, or from row 0 when none is selected. RowCount
                            // serves as the "none found" marker.
                            foreach (DataGridViewCell cell in cells)
                            {
                                if (cell.ColumnIndex == ColumnVariableValue.Index && cell.RowIndex < srcRow)
                                {
                                    srcRow = cell.RowIndex;
                                }
                            }
                            
                            if (srcRow == dg.RowCount)
                            {
                                srcRow = 0;
                            }

                            // Stops when either the rows or the lines run out. Example: six rows,
                            // start row 4, text "1\r\n2\r\n3" gives rows 4 and 5 the values "1"
                            // and "2". Text from the copy-all item ends in CRLF, so Split yields a
                            // trailing empty element that is pasted like any other line.
                            for (int i = srcRow; i < dg.RowCount && i - srcRow < parsed.Length; i++)
                            {
                                dg[ColumnVariableValue.Index, i].Value = parsed[i - srcRow];
                            
                                
                                bool rangeOK = false;
                                object parsedCellValue = null;
                                var currentCell = dg[ColumnVariableValue.Index, i];
                                bool ValidRes = this.ValidateCell(dg.Rows[i], currentCell, parsed[i - srcRow], out rangeOK, out parsedCellValue);

                                if (ValidRes == true)
                                {
                                    currentCell.Style.BackColor = Color.Gray;
                                    currentCell.Tag = parsedCellValue;
                                }
                                else
                                {
                                    currentCell.Style.BackColor = Color.Yellow;
                                }
                            }
                        }
                    }                    
                    // The selection is cleared after any paste attempt with clipboard text, so it
                    // cannot be pasted over twice by accident.
                    dg.ClearSelection();
                } // if (string.IsNullOrEmpty(myText = Clipboard.GetText()) == false)
            }
        }

        #endregion


        /// <summary>
        /// Opens the settings dialog for the device of a selected root node, modally. A form shown
        /// with ShowDialog is not disposed on close, hence the explicit Dispose.
        /// </summary>
        private void toolStripMenuItemDevParams_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var tvCtrl = cms == null ? null : cms.SourceControl as TreeView;

            if (tvCtrl != null && tvCtrl.SelectedNode != null && tvCtrl.SelectedNode.Tag is SlaveDevice_v3)
            {
                var selectedDev = (SlaveDevice_v3)tvCtrl.SelectedNode.Tag;

                FormEditSlaveSettings dlg = new FormEditSlaveSettings(selectedDev);
                dlg.ShowDialog();
                dlg.Dispose();
                

            }            
        }

        private void развернутьСписокToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var tvCtrl = cms == null ? null : cms.SourceControl as TreeView;

            if (tvCtrl != null && tvCtrl.SelectedNode != null)
            {
                tvCtrl.SelectedNode.ExpandAll();
            }
        }

        private void свернутьСписокToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var tvCtrl = cms == null ? null : cms.SourceControl as TreeView;

            if (tvCtrl != null && tvCtrl.SelectedNode != null)
            {
                tvCtrl.SelectedNode.Collapse();
            }            
        }

        /// <summary>
        /// Queues one single-variable read per selected cell, on the device owning the selected
        /// node's tree. A row with several selected cells is read several times. The node is passed
        /// as the task Tag, so LoadTransactionResult can route each result.
        /// </summary>
        private void считатьToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var dg = dataGridView1;
            bool shortMenuDisplay = dg != null && dg.RowCount > 0;
            saveToFileToolStripMenuItem.Enabled = shortMenuDisplay;
            SaveToMSExcelToolStripMenuItem.Enabled = shortMenuDisplay;
            SelectedVarsMenuItem.Visible = shortMenuDisplay;

            var currentNodeForDev3 = this.treeView1.SelectedNode;
            while (currentNodeForDev3.Parent != null)
            {
                currentNodeForDev3 = currentNodeForDev3.Parent;
            }

            var ownerDevice = currentNodeForDev3 != null ? currentNodeForDev3.Tag as SlaveDevice_v3 : null;

            if (shortMenuDisplay && ownerDevice != null)
            {
                var cells = dg.SelectedCells;
                if (cells != null && cells.Count > 0)
                {
                    ASlaveVariable curVar;
                    HPTask_ReadSingleVariable requestForRead;
                    foreach (DataGridViewCell cell in cells)
                    {
                        curVar = dg.Rows[cell.RowIndex].Tag as ASlaveVariable;
                        if (curVar != null)
                        {
                            requestForRead = new HPTask_ReadSingleVariable(ownerDevice, curVar, 
                                new TransactionBeginEventDLG(this.ReadOrWriteTransactionBegin_Invoke), 
                                new TransactionDoneEventDLG(this.ReadOrWriteTransactionDone_Invoke), 
                                treeView1.SelectedNode);
                            ownerDevice.AddTransactionTask(requestForRead);
                        }
                    }
                }
            }
            else
            {
                if (ownerDevice == null)
                {
                    MessageBox.Show("Не удалось идентифицировать объект ведомого устройства");
                }
            }
        }

        /// <summary>
        /// The tree menu applies only to device root nodes. For any other node, or with nothing
        /// selected, all flags stay false and the menu is cancelled.
        /// </summary>
        private void contextMenuStrip_Tree_Opening(object sender, CancelEventArgs e)
        {
            var cms = (ContextMenuStrip)sender;
            var tvCtrl = cms == null ? null : cms.SourceControl as TreeView;

            bool devVis = false;
            bool colAll = false;
            bool colAll_part = false;
            

            if (tvCtrl != null)
            {
                devVis = tvCtrl.SelectedNode != null  && tvCtrl.SelectedNode.Tag is SlaveDevice_v3;
                colAll = devVis;
                colAll_part = devVis;
            }

            this.toolStripMenuItemDevParams.Visible = devVis;
            this.развернутьСписокToolStripMenuItem.Visible = colAll;
            this.свернутьСписокToolStripMenuItem.Visible = colAll_part;
            

            e.Cancel = devVis == false && colAll == false && colAll_part == false;
        }

        

        /// <summary>
        /// Parses cellValueStr into valueObj through the variable's own parser, without a buffer
        /// (null, offset 0). If parsing fails but the variable has a special editor setting, the
        /// text is accepted and the variable itself becomes the value. rangeOK is then recomputed
        /// by CheckMinMaxDiap, because ret is now true. Rows without a variable return false.
        /// </summary>
        private bool ValidateCell(DataGridViewRow curRow, DataGridViewCell curCell, string cellValueStr, out bool rangeOK, out object valueObj)
        {
            bool ret = false;
            rangeOK = false;
            valueObj = null;

            var my_asv = curRow.Tag as ASlaveVariable;
            if (my_asv != null)
            {
                ret = my_asv.TryLoadFormattedValueAndWriteToBuf(cellValueStr, null, 0, out valueObj);

                if (my_asv.UseSpecialEditingControlForView.HasValue == true && ret == false)
                {
                    ret = true;
                    rangeOK = true;
                    valueObj = my_asv;
                }
                if (ret == true)
                {
                    rangeOK = my_asv.CheckMinMaxDiap(cellValueStr);
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs only for the value column and only while the cell is being edited. Parsed text out
        /// of range is refused and keeps the editor open. Text that does not parse is refused only
        /// when the user says No, and that question comes only for a read, unwritten variable.
        /// Empty text passes.
        /// </summary>
        private void dataGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != ColumnVariableValue.Index)
            {
                return;
            }
            var dgv = (DataGridView)sender;
            var curCell = dgv[e.ColumnIndex, e.RowIndex];
            var curRow = dgv.Rows[e.RowIndex];
            
            string cellValueStr = curCell.IsInEditMode == false ? null : e.FormattedValue.ToString();

            if (cellValueStr != null)
            {
                bool rangeOK = false;
                object parsedCellValue = null;


                bool ValidRes = this.ValidateCell(dgv.Rows[e.RowIndex], curCell, cellValueStr, out rangeOK, out parsedCellValue);
                if (ValidRes == true)
                {
                    if (rangeOK == false)
                    {
                        MessageBox.Show("Введённое значение выходит за допустимые для данного параметра границы");
                        e.Cancel = true;
                    }
                }
                else
                {
                    if (cellValueStr.Length > 0)
                    {
                        var my_asv = curRow.Tag as ASlaveVariable;
                        if (my_asv.IsLoaded == true && my_asv.IsWrited == false)
                        {
                            if (MessageBox.Show("Заданное значение имеет неподходящий формат. Использовать его?", "Внимание!!!", MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.No)
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Commits an edit. Parsed text turns gray and its value goes into Tag, which marks it
        /// pending. Text that does not parse gets no Tag, so the changed-values button skips it.
        /// Such a cell turns yellow unless the variable was already written or the text is the
        /// write-confirmation message set by LoadTransactionResult.
        /// </summary>
        private void dataGridView1_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != ColumnVariableValue.Index)
            {
                return;
            }
            var dgv = (DataGridView)sender;
            var currentCell = dgv[e.ColumnIndex, e.RowIndex];


            string cellValueStr = currentCell.IsInEditMode == false ? null : currentCell.EditedFormattedValue.ToString();

            if (cellValueStr != null)
            {
                bool rangeOK = false;
                object parsedCellValue = null;
                bool ValidRes = this.ValidateCell(dgv.Rows[e.RowIndex], currentCell, cellValueStr, 
                    out rangeOK, out parsedCellValue);

                if (ValidRes == true)
                {
                    currentCell.Style.BackColor = Color.Gray;
                    currentCell.Tag = parsedCellValue;
                }
                else
                {
                    var my_asv = dgv.Rows[e.RowIndex].Tag as ASlaveVariable;
                    if (my_asv.IsWrited == false && cellValueStr.IndexOf("Запись значения '") != 0)
                    {
                        currentCell.Style.BackColor = Color.Yellow;
                    }
                }
            }
        }

        /// <summary>
        /// Before in-cell editing starts, the variable may supply a form that implements
        /// ISlaveVariableEditingControl. In that case the form is shown instead and the in-cell
        /// edit is always cancelled. Yes stores the new value as pending, and M_WriteNow also
        /// queues an immediate single write.
        /// </summary>
        private void dataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != ColumnVariableValue.Index)
            {
                return;
            }
            var dgv = (DataGridView)sender;
            var currentCell = dgv[e.ColumnIndex, e.RowIndex];

            currentCell.Style.BackColor = Color.White;

            var curRow = dgv.Rows[e.RowIndex];

            var curVar = curRow.Tag as ASlaveVariable;
            if (curVar != null)
            {
                // Called with false here; CellDoubleClick calls it with true to get a form for
                // read-only cells.
                Form myEditor = curVar.GetSpecialViewAndEditingControl(false);
                if (myEditor is ISlaveVariableEditingControl)
                {
                    if (myEditor.ShowDialog() == DialogResult.Yes)
                    {
                        var asvCast = (ISlaveVariableEditingControl)myEditor;
                        
                        object myValue = asvCast.M_NewValueObj;
                        currentCell.Tag = myValue;
                        currentCell.Value = curVar.GetFormattedValue(myValue);
                        currentCell.Style.BackColor = Color.Gray;
                        
                        if (asvCast.M_WriteNow == true)
                        {
                            string passwordRet = null;

                            // A group password is asked every time, with the full DataSize passed.
                            // The cache is not consulted on this path.
                            if (curVar.OwnerGroup != null && curVar.OwnerGroup.PasswordVariableForWriteGroup != null)
                            {
                                GALDELIX.Dialogs.FormEnterPassword passDlg = new Dialogs.FormEnterPassword((int)curVar.OwnerGroup.PasswordVariableForWriteGroup.DataSize, "Введите пароль для записи нового значения");
                                if (passDlg.ShowDialog() == DialogResult.OK)
                                {
                                    passwordRet = passDlg.M_RetPassword;
                                }
                            }

                            var currentNodeForDev = this.treeView1.SelectedNode;
                            while (currentNodeForDev.Parent != null)
                            {
                                currentNodeForDev = currentNodeForDev.Parent;
                            }

                            var ownerDevice = currentNodeForDev != null ? currentNodeForDev.Tag as SlaveDevice_v3 : null;
                            if (ownerDevice != null)
                            {
                                var curTask = new HPTask_WriteSingleVariable(ownerDevice, curVar, myValue, passwordRet, 
                                    new TransactionBeginEventDLG(this.ReadOrWriteTransactionBegin_Invoke), 
                                    new TransactionDoneEventDLG(this.ReadOrWriteTransactionDone_Invoke), null);
                                ownerDevice.AddTransactionTask(curTask);
                            }
                            else
                            {
                                MessageBox.Show("Не удалось идентифицировать объект ведомого устройства");
                            }
                        } // if (asvCast.M_WriteNow == true)
                    }

                    // Cancelled even when the form returned something other than Yes, so a value
                    // cell with a special form is never edited as text.
                    e.Cancel = true;

                    dgv.ClearSelection();
                }
            }
        }

        /// <summary>
        /// Only variables whose UseSpecialEditingControlForView is true react to a double click. A
        /// read-only cell opens the viewing form. A writable cell enters edit mode, which raises
        /// CellBeginEdit and so opens the editing form.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != ColumnVariableValue.Index)
            {
                return;
            }
            var dgv = (DataGridView)sender;
            var currentCell = dgv[e.ColumnIndex, e.RowIndex];

            var curRow = dgv.Rows[e.RowIndex];

            var curVar = curRow.Tag as ASlaveVariable;
            if (curVar != null)
            {
                if (curVar.UseSpecialEditingControlForView.HasValue == true)
                {
                    if (curVar.UseSpecialEditingControlForView == true)
                    {
                        if (currentCell.ReadOnly == true)
                        {   
                            Form currentEditor = curVar.GetSpecialViewAndEditingControl(true);
                            if (currentEditor != null)
                            {
                                currentEditor.ShowDialog();
                                currentEditor.Dispose();
                            }
                        }
                        else
                        {
                            this.dataGridView1.BeginEdit(false);
                            currentCell.Style.BackColor = Color.White;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every 2000 ms a read of the current node is started, but only while the read button is
        /// enabled. A tick while the previous read is still pending is skipped, so reads do not
        /// pile up.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (this.buttonRead.Enabled == true)
            {
                this.buttonRead_Click_alternative(this.buttonRead, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stopping before starting restarts the full interval when polling is switched on.
        /// </summary>
        private void checkBoxAutoupdate2s_CheckedChanged(object sender, EventArgs e)
        {
            var cb = (CheckBox)sender;
            if (this.timer1.Enabled == true)
            {
                this.timer1.Stop();
            }
            if (cb.Checked == true)
            {
                this.timer1.Start();
            }
        }

        void UserControl_DeviceParameters_Load(object sender, EventArgs e)
        {
            // The search panel starts hidden; checkBoxShowSearch toggles it.
            this.splitContainer3.Panel1Collapsed = true;
        }

        /// <summary>
        /// Asks the main form to take the selected device out of its scheduler and disables this
        /// item. This handler does not remove the tree node itself; RemoveSlaveDevice_New removes
        /// it and re-enables the item.
        /// </summary>
        private void ToolStripMenuItem_RemoveSlave_Click(object sender, EventArgs e)
        {
            FormMain mainForm = (FormMain)this.ParentForm;
            var toolMenuItem = sender as ToolStripMenuItem;
            var cms = toolMenuItem == null ? null : toolMenuItem.Owner as ContextMenuStrip;
            var tvCtrl = cms == null ? null : cms.SourceControl as TreeView;

            if (tvCtrl != null && tvCtrl.SelectedNode != null 
                && tvCtrl.SelectedNode.Tag is SlaveDevice_v3 
                && this.ParentForm != null && this.ParentForm is FormMain)
            {
                var selectedDev = (SlaveDevice_v3)tvCtrl.SelectedNode.Tag;
                
                mainForm.RemoveSecondaryDeviceFromSheduler(selectedDev);
                toolMenuItem.Enabled = false;
            }
        }


    }
}
