/*
 * Shows the saved device connections taken from the shared settings object as a list and lets the
 * user add, edit or remove entries, switch between table and tile view, and connect to the
 * selected entry. Load builds one list group per AvailableDevicesFamiliesEnum value, fills the
 * list from LastUfgDeviceConnectionsInfo2, selects the entry matching LastUfgDeviceConnectionInfo2
 * and, on the first call, may connect to it at once. Each ListViewItem keeps its
 * SlaveDeviceConnectionInfo in Tag, and its ImageIndex points into imageList64, which grows in
 * step with the items. Connect builds a SlaveDevice_v3 for the selected entry, fills
 * SelectedSlaveDevice and SelectedConnectionInfo for the caller, sets DialogResult OK and closes
 * the form. FormClosing writes the view mode, the groups flag and at most the last 20 list entries
 * back into the settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using GALDELIX.DataIO;

namespace VK_ZALLAZO_Ver8
{
    /// <summary>
    /// Форма подключения к УФГ - для новой версии ф-ии GALDELIX.DataIO.ISlaveDevice
    /// </summary>
    internal partial class FormDeviceConnectDisconnect_v2 : Form
    {
        #region private vars

        /// <summary>
        /// Выбранное семейство приборов
        /// </summary>
        [NonSerialized]
        AvailableDevicesFamiliesEnum m_SelectedDeviceFamily = AvailableDevicesFamiliesEnum.Group_ALL;
        /// <summary>
        /// Досутпные устройства по семействам
        /// </summary>
        [NonSerialized]
        SortedList<string, Type> S_SupportedSlaveDevicesTypes = null;
        /// <summary>
        /// Модуль плановой загрузки реальных данных
        /// </summary>
        [NonSerialized]
        UniversalMasterDevice m_PacketShedulerRef = null;
        /// <summary>
        /// Выбранная ф-я протокола УФГ
        /// </summary>
        [NonSerialized]
        public SlaveDevice_v3 SelectedSlaveDevice = null;
        /// <summary>
        /// Сохранённое подключение выбранного прибора
        /// </summary>
        [NonSerialized]
        public SlaveDeviceConnectionInfo SelectedConnectionInfo = null;
        /// <summary>
        /// Ссылка на параметры главной формы
        /// </summary>
        [NonSerialized]
        JalvoZaSettings m_MainFormSettingsRef = null;
        /// <summary>
        /// Признак вызова формы самым первым в программе
        /// </summary>
        [NonSerialized]
        bool m_IsFirstCall = false;
        /// <summary>
        /// Вариант программного приложения
        /// </summary>
        [NonSerialized]
        SoftwareApplicationEnum m_swApplicable = SoftwareApplicationEnum.CommercialUser;

        /// <summary>
        /// Прибор, к которму надобно провести авто конекцию
        /// </summary>
        [NonSerialized]
        SlaveDeviceConnectionInfo ar_deviceToAutoconnectInfo = null;

        #endregion

        /// <summary>
        /// Only creates the controls and leaves the settings reference null. Load and FormClosing
        /// read m_MainFormSettingsRef without a null check, so at run time the form must be built
        /// with the other constructor.
        /// </summary>
        public FormDeviceConnectDisconnect_v2()
        {
            //Инициализация компонентов формы
            InitializeComponent();
        } //public FormDeviceConnectDisconnect()


        /// <summary>
        /// Chains to this() so the controls exist before any field is set. The settings object is
        /// kept as a reference, not copied, so the writes in FormClosing reach the caller's
        /// instance.
        /// </summary>
        public FormDeviceConnectDisconnect_v2(bool _IsFirstCall, 
            SortedList<string, Type> _SupportedSlaveDevices,
            UniversalMasterDevice _PacketSheduler, 
            JalvoZaSettings _MySettings,
            SoftwareApplicationEnum _swApplicable,
            SlaveDeviceConnectionInfo ar_deviceToAutoconnectInfo)
            : this()
        {
            // In design mode every field keeps its default value.
            if (this.DesignMode == false)
            {
                m_IsFirstCall = _IsFirstCall;
                this.S_SupportedSlaveDevicesTypes = _SupportedSlaveDevices;
                m_PacketShedulerRef = _PacketSheduler;
                m_MainFormSettingsRef = _MySettings;
                m_swApplicable = _swApplicable;
                this.ar_deviceToAutoconnectInfo = ar_deviceToAutoconnectInfo;
            }//if (this.DesignMode == false)
        } // public FormDeviceConnectDisconnect_v2()

        /// <summary>
        /// Добавить информацию об УФГ
        /// </summary>
        /// <param name="newDevConnInfo"></param>
        private ListViewItem AddConnectionInfo(SlaveDeviceConnectionInfo newDevConnInfo)
        {
            // Stays null when the connection info is incomplete or its device name is not among
            // the supported types. The caller then has no item to select.
            ListViewItem newItem = null;
            //Есть имя прибора + метод подключения?
            if (newDevConnInfo != null && newDevConnInfo.DeviceName != null && 
                newDevConnInfo.ChannelType != IOChannelType.Undefined &&
                string.IsNullOrEmpty(newDevConnInfo.ConnectionStr) == false)
            {
                //Объект атрибутов прибора
                I_Am_SlaveDeviceImpl atributesObj =
                    SlaveDevice_v3.S_GetSlaveAttributesByDeviceName(S_SupportedSlaveDevicesTypes, newDevConnInfo.DeviceName);
                // A null result means the device name is not among the supported types, so nothing
                // is added.
                if (atributesObj != null)
                {
                    //Картинка
                    Image newImage = null;
                    // Image order: the image stored with the connection first, then the device
                    // type's PNG, then the built-in resource image.
                    if (newDevConnInfo.DeviceImage64 == null)
                    {
                        if (atributesObj.DeviceTypePngImage64 != null)
                        {
                            newImage = Image.FromStream(new MemoryStream(atributesObj.DeviceTypePngImage64));
                        }
                    }
                    else
                    {
                        newImage = Image.FromStream(new MemoryStream(newDevConnInfo.DeviceImage64));
                    }//if (newDevConnInfo.DeviceImage64 == null)
                    if (newImage == null)
                    {
                        newImage = GALDELIX.Forms.Properties.Resources.device_and_hardware_w_64;
                    }//if (newImage == null)
                    // Each added item gets its own image appended, so an item's image index equals
                    // the image count just after the append. For example, with 3 images already
                    // present, the new item uses index 3.
                    imageList64.Images.Add(newImage);

                    // The returned item's Text is the device name, which shows as subitem 0 under
                    // the Device column.
                    newItem = listView1.Items.Add(newDevConnInfo.DeviceName);
                    newItem.ImageIndex = imageList64.Images.Count - 1;
                    newItem.UseItemStyleForSubItems = true;
                    // On this first call the five remaining subitems are appended. The second call
                    // below finds them all present and rewrites the same texts in place.
                    SetListViewItemConnectionInfo(newItem, newDevConnInfo);

                    //Группа по семейству приборов
                    foreach (ListViewGroup newGrfoup in listView1.Groups)
                    {
                        // Groups carry an enum value in Tag (set in Load), and the match compares
                        // its name with the device's MyDevicesGroup name. If no group matches, the
                        // item stays without a group.
                        if (newGrfoup.Tag != null &&
                            newGrfoup.Tag.ToString() == atributesObj.MyDevicesGroup.ToString())
                        {
                            newGrfoup.Items.Add(newItem);
                            break;
                        }//if (newGrfoup.Tag != null && ...
                    }//foreach (ListViewGroup newGrfoup in listView1.Groups)

                    //Атрибуты
                    SetListViewItemConnectionInfo(newItem, newDevConnInfo);
                }//if (atributesObj != null)
            }//if (newDevConnInfo != null && newDevConnInfo.DeviceName != null &&...

            return newItem;
        } 
        // private void AddConnectionInfo(SlaveDeviceConnectionInfo newDevConnInfo)

        /// <summary>
        /// Удаление записи об устройстве из списка
        /// </summary>
        private void button_RemoveDevice_Click(object sender, EventArgs e)
        {
            //Запись для удаления
            ListViewItem selectedItem = null;
            // MultiSelect is off in the designer, so normally at most one item is selected, but
            // the code still handles several.
            ListView.SelectedListViewItemCollection selItems = listView1.SelectedItems;
            if (selItems != null && selItems.Count > 0 &&
                selItems[0].Tag is SlaveDeviceConnectionInfo)
            {
                selectedItem = selItems[0];

                String msg = null;
                // With several items selected, the prompt is just their names joined by commas,
                // for example "A,B".
                if (selItems.Count > 1)
                {
                    msg = string.Empty;
                    foreach (ListViewItem li in selItems)
                    {
                        if (msg.Length > 0)
                        {
                            msg += ',';
                        }//if (msg.Length > 0)
                        msg += li.Text;
                    }//foreach (ListViewItem li in selItems)
                }
                else
                {
                    // Subitems are read by column index. This relies on
                    // SetListViewItemConnectionInfo having appended them in column order.
                    msg = String.Format("Удалить запись №{0}: Устройство {1},\r\n адрес {2}, канал {3}",
                        selectedItem.Index,
                        selectedItem.SubItems[this.columnHeader_Device.Index].Text,
                        selectedItem.SubItems[this.columnHeader_Address.Index].Text,
                        selectedItem.SubItems[this.columnHeader_LinkChannel.Index].Text);
                }//if (selItems.Count > 1)
                if (MessageBox.Show(msg,
                    "Необходимо подтвердить удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.Yes)
                {
                    foreach (ListViewItem li in selItems)
                    {
                        listView1.Items.RemoveAt(li.Index);
                    }//foreach (ListViewItem li in selItems)
                }//if (MessageBox.Show(...
            }//if (selItems != null && selItems.Count > 0 &&...
            else
            {
                // Shown when nothing is selected or when the first selected item has no connection
                // info in its Tag.
                MessageBox.Show("Запись для удаления не выбрана");
            }//if (selItems != null && selItems.Count > 0 &&...
        } //private void button_RemoveDevice_Click(object sender, EventArgs e)

        /// <summary>
        /// Закрытия формы
        /// </summary>
        private void FormDeviceConnectDisconnect_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The view is saved as its enum name. Load parses it back with Enum.TryParse and falls
            // back to Details.
            m_MainFormSettingsRef.LastConnectionsList_View = listView1.View.ToString();
            m_MainFormSettingsRef.LastConnectionsList_ShowGroups = listView1.ShowGroups;

            //Сформировать список последних действий с УФГ
            if (m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2 == null)
            {
                m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2 = new List<SlaveDeviceConnectionInfo>();
            }//if (m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2 == null)
            // The saved list is rebuilt from the list items as they are now, so additions, edits
            // and removals made in this form are persisted.
            m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2.Clear();
            if (listView1.Items.Count > 0)
            {
                int sti = 0;
                // Only the last 20 items are kept. With 25 items, sti is 5 and items 5 through 24
                // are saved, so the most recently appended entries are the ones that remain.
                if (listView1.Items.Count >  20)
                {
                    sti = listView1.Items.Count - 20;
                }//if (listView1.Items.Count >  20)
                for (int i = sti; i < listView1.Items.Count; i++)
                {
                    // Items without connection info in their Tag are skipped, so fewer than 20
                    // entries can be saved.
                    if (listView1.Items[i].Tag is SlaveDeviceConnectionInfo)
                    {
                        m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2
                            .Add((SlaveDeviceConnectionInfo)listView1.Items[i].Tag);
                    }//if (listView1.Items[i].Tag is SlaveDeviceConnectionInfo)
                }//for (int i = sti; i < listView1.Items.Count; i++)
            }//if (listView1.Items.Count > 0)
        } // private void FormDeviceConnectDisconnect_FormClosing(object sender, FormClosingEventArgs e)

        /// <summary>
        /// Подключиться к УФГ
        /// </summary>
        private void button_Connect_Click(object sender, EventArgs e)
        {
            // When called from Load, the Connect button itself is passed as sender, so the cast
            // gives a button in that path too.
            Button clickedBtn = sender as Button;

            //Находим запись об УФГ в списке
            SlaveDeviceConnectionInfo selSlvDevCnInInfo = null;
            ListView.SelectedListViewItemCollection selected = listView1.SelectedItems;
            if (selected != null && selected.Count > 0)
            {
                // Only the first selected item is used. With no selection the method does nothing.
                selSlvDevCnInInfo = selected[0].Tag as SlaveDeviceConnectionInfo;
            }//if (selected != null && selected.Count > 0)

            if (selSlvDevCnInInfo != null)
            {
                //Создаем протокол обмена с приборов
                SelectedSlaveDevice = SlaveDevice_v3.S_CreateSlaveDeviceByName(this.S_SupportedSlaveDevicesTypes, selSlvDevCnInInfo.DeviceName);
                // Null means the device name is not resolved among the supported types. The form
                // stays open and the caller gets no device.
                if (SelectedSlaveDevice == null)
                {
                    MessageBox.Show("Устройство '" + selSlvDevCnInInfo.DeviceName + "' не поддерживается", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                //Загружаем параметры прибора
                SelectedSlaveDevice.LoadConnectionInfo(selSlvDevCnInInfo, this.m_swApplicable);
                // Set only after LoadConnectionInfo has run, so a caller that sees DialogResult OK
                // finds both SelectedSlaveDevice and SelectedConnectionInfo filled.
                SelectedConnectionInfo = selSlvDevCnInInfo;
                // Disables the button and repaints at once, because Invalidate followed by Update
                // paints right away instead of waiting for the message loop.
                clickedBtn.Enabled = false;
                this.Invalidate();
                this.Update();
                // The modal caller of ShowDialog gets OK. Close then raises FormClosing, which
                // saves the list.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
        } //private void button_Connect_Click(object sender, EventArgs e)

        /// <summary>
        /// Добавить или изменить прибор
        /// </summary>
        private void button_AddOrEdit2_Click(object sender, EventArgs e)
        {
            // The designer attaches this one handler to the Add, Edit and Disconnect buttons.
            SlaveDeviceConnectionInfo selDevConnInfo = null;
            ListViewItem selItem = null;
            ListView.SelectedListViewItemCollection selected = listView1.SelectedItems;
            if (selected != null && selected.Count > 0)
            {
                selDevConnInfo = selected[0].Tag as SlaveDeviceConnectionInfo;
                selItem = selected[0];
            }//if (selected != null && selected.Count > 0)
            // Edit mode needs both the Edit button as sender and a selected entry with connection
            // info. The Add and Disconnect buttons open the dialog in new-entry mode, though the
            // selected info is still passed along.
            bool isEdit = object.ReferenceEquals(sender, this.button_EditDevice) && selDevConnInfo != null;
            //Передать выбранное в форму FormNewOrEditConnection_v2
            FormNewOrEditConnection_v2 frmNewOrEdit = new FormNewOrEditConnection_v2(isEdit, this.S_SupportedSlaveDevicesTypes, selDevConnInfo, m_PacketShedulerRef, m_MainFormSettingsRef, m_SelectedDeviceFamily);
            // The result is read from M_ResultUfgDeviceConnectionInfo only when the dialog returns
            // OK.
            if (frmNewOrEdit.ShowDialog() == DialogResult.OK)
            {
                SlaveDeviceConnectionInfo connInfo = frmNewOrEdit.M_ResultUfgDeviceConnectionInfo;
                //Есть имя прибора + метод подключения?
                if (connInfo != null && connInfo.DeviceName != null &&
                    connInfo.ChannelType != IOChannelType.Undefined &&
                    string.IsNullOrEmpty(connInfo.ConnectionStr) == false)
                {
                    if (selDevConnInfo != null && selItem != null && isEdit != false)
                    {
                        // Image order for an edit: the image in the new info, then the type PNG
                        // found by the old entry's device name, then the resource image.
                        byte[] bmp64byte = connInfo.DeviceImage64;

                        if (bmp64byte == null)
                        {
                            I_Am_SlaveDeviceImpl atributesObj =
                                SlaveDevice_v3.S_GetSlaveAttributesByDeviceName(this.S_SupportedSlaveDevicesTypes, selDevConnInfo.DeviceName);
                            if (atributesObj.DeviceTypePngImage64 != null)
                            {
                                bmp64byte = atributesObj.DeviceTypePngImage64;
                            }
                        }
                        Image newImage = null;
                        if (bmp64byte != null)
                        {
                            newImage = Image.FromStream(new MemoryStream(bmp64byte));
                        }
                        else
                        {
                            newImage = GALDELIX.Forms.Properties.Resources.device_and_hardware_w_64;
                        }

                        // Replaces the image in the item's existing slot, so the image count and
                        // the other items' indexes stay unchanged. The item is detached (index -1)
                        // and reattached around the swap.
                        int oldIndex = selItem.ImageIndex;
                        selItem.ImageIndex = -1;
                        imageList64.Images[oldIndex] = newImage;
                        selItem.ImageIndex = oldIndex;

                        // Existing subitems are overwritten in place and Tag is set to the new
                        // info object.
                        SetListViewItemConnectionInfo(selItem, connInfo);
                    }
                    else
                    {
                        // A new entry goes to the end of the list. The result is null if its
                        // device name cannot be resolved.
                        selItem = AddConnectionInfo(connInfo);
                    }//if (selDevConnInfo != null && selItem != null && isEdit != false)
                }

                // After an edit, or after an OK with an incomplete result, this reselects the item
                // that was selected before. After an add it selects the new item.
                if (selItem != null)
                {
                    selItem.Focused = true;
                    selItem.Selected = true;
                }//if (selItem != null)
            }//if (frmNewOrEdit.ShowDialog() == DialogResult.OK)
            // The dialog is disposed whatever the result.
            frmNewOrEdit.Dispose();
            return;
        } //private void button_AddOrEdit2_Click(object sender, EventArgs e)

        /// <summary>
        /// Временная ф-я обработки событий нажатия на кнопки
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            return;
        } //private void button1_Click(object sender, EventArgs e)

        /// <summary>Выбор вида отображения списка</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButton_SelectedListView_CheckedChanged(object sender, EventArgs e)
        {
            // Load attaches this handler only to the Details and Tile buttons. Their Tag strings
            // are View enum names.
            RadioButton currentRadioBtn = sender as RadioButton;
            string strView = (currentRadioBtn != null && currentRadioBtn.Tag != null) ?
                currentRadioBtn.Tag.ToString() : null;
            // CheckedChanged fires on the button being unchecked as well as on the one being
            // checked. The Checked test applies only the latter.
            View lstViewEnum;
            //Если кнопка выбрана и вид распознан - применить его
            if (currentRadioBtn.Checked && strView != null &&
                Enum.TryParse<View>(strView, out lstViewEnum))
            {
                listView1.View = lstViewEnum;
            }//if (currentRadioBtn.Checked && strView != null)
        }//private void radioButton_SelectedListView_CheckedChanged(object sender, EventArgs e)


        /// <summary>Сохранить атрибут девайса</summary>
        /// <param name="item"></param>
        /// <param name="connInfo"></param>
        private void SetListViewItemConnectionInfo(
            ListViewItem item,
            SlaveDeviceConnectionInfo connInfo)
        {
            // Other handlers read the connection info back from Tag. An item starts with one
            // subitem (its text), and each block below appends a subitem while there are fewer
            // subitems than columns, or else overwrites the one at that column's index. With 6
            // columns, the first call grows the count from 1 to 6.
            item.Tag = connInfo;
            if (item.SubItems.Count < this.listView1.Columns.Count)
            {
                item.SubItems.Add(connInfo.DeviceSerialNumber);
            }
            else
            {
                item.SubItems[this.columnHeader_SN.Index].Text = connInfo.DeviceSerialNumber;
            }//if (item.SubItems.Count < this.listView1.Columns.Count)
            
            // A missing address is shown as "-".
            string strAddress = "-"; if (connInfo.DeviceAddress.HasValue)
            { strAddress = connInfo.DeviceAddress.Value.ToString(); }
            if (item.SubItems.Count < this.listView1.Columns.Count)
            {
                item.SubItems.Add(strAddress);
            }
            else
            {
                item.SubItems[this.columnHeader_Address.Index].Text = strAddress;
            }//if (item.SubItems.Count < this.listView1.Columns.Count)
            
            // A null firmware version is shown as the word for "automatically".
            string strFWVer = connInfo.DeviceFWVersion == null ? "Автоматически" : connInfo.DeviceFWVersion;
            if (item.SubItems.Count < this.listView1.Columns.Count)
            {
                item.SubItems.Add(strFWVer);
            }
            else
            {
                item.SubItems[this.columnHeader_FWVer.Index].Text = strFWVer;
            }//if (item.SubItems.Count < this.listView1.Columns.Count)

            if (item.SubItems.Count < this.listView1.Columns.Count)
            {
                item.SubItems.Add(connInfo.ConnectionStr);
            }
            else
            {
                item.SubItems[this.columnHeader_LinkChannel.Index].Text = connInfo.ConnectionStr;
            }//if (item.SubItems.Count < this.listView1.Columns.Count)

            // strAddress is reused for the last-connection time, shown as year.month.day and
            // 24-hour time, or "-" when there is none.
            strAddress = "-"; if (connInfo.LastConnectedDateTime.HasValue)
            { strAddress = connInfo.LastConnectedDateTime.Value.ToString("yyyy.MM.dd HH:mm:ss"); }
            if (item.SubItems.Count < this.listView1.Columns.Count)
            {
                item.SubItems.Add(strAddress);
            }
            else
            {
                item.SubItems[this.columnHeader_LastUsageDate.Index].Text = strAddress;
            }//if (item.SubItems.Count < this.listView1.Columns.Count)
        }//private void SetListViewItemConnectionInfo(...


        /// <summary>. Событие "Загрузка формы"</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormDeviceConnectDisconnect_Load(object sender, EventArgs e)
        {
            // Returns in the designer, where no settings object exists.
            if (this.DesignMode)
            {
                return;
            }//if (this.DesignMode)

            ListViewItem itemIcTrLast = null;

            //Группы в списке отображения
            listView1.Groups.Clear();
            //для отображаемых групп приборов заполняем псевдонимы и синонимы
            System.Type enumType = typeof(AvailableDevicesFamiliesEnum);
            // Enum.GetValues returns an array of the enum type itself, so the cast below gives a
            // typed array.
            System.Array enumValues = Enum.GetValues(enumType);
            AvailableDevicesFamiliesEnum[] arDevFamilies = enumValues as AvailableDevicesFamiliesEnum[];
            if (arDevFamilies != null)
            {
                for (int i = 0; i < arDevFamilies.Length; i++)
                {
                    FieldInfo fld = enumType.GetField(arDevFamilies[i].ToString());
                    DescriptionAttribute descrAtr = Attribute.GetCustomAttribute(fld, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    // The group key is the enum name, and the header is its Description attribute
                    // when present, otherwise the name.
                    ListViewGroup childGr = listView1.Groups.Add(arDevFamilies[i].ToString(),
                        descrAtr == null ? arDevFamilies[i].ToString() : descrAtr.Description);
                    // The enum value in Tag is what items are matched against, through its name.
                    childGr.Tag = arDevFamilies[i];
                }//for (int i = 0; i < arDevFamilies.Length; i++)
            }//if (arDevFamilies != null)

            //Добавляем имена последних подключавшихся приборов!!!
            listView1.Items.Clear();
            // Images are cleared along with the items, so image index and item order start out
            // aligned.
            imageList64.Images.Clear();
            // Entries whose device name is unsupported are skipped. Because FormClosing rebuilds
            // the settings list from the visible items, those entries are dropped once the form
            // closes.
            if (m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2 != null && m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2.Count > 0)
            {
                for (int i = 0; i < m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2
                    .Count; i++)
                {
                    //Объект атрибутов прибора
                    I_Am_SlaveDeviceImpl atributesObj =
                        SlaveDevice_v3.S_GetSlaveAttributesByDeviceName(S_SupportedSlaveDevicesTypes,
                        m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceName);
                    if (atributesObj != null)
                    {
                        //Картинка
                        byte[] bmp64byte = m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceImage64;

                        Image newImage = null;
                        if (bmp64byte == null)
                        {
                            if (atributesObj.DeviceTypePngImage64 != null)
                            {
                                newImage = Image.FromStream(new MemoryStream(atributesObj.DeviceTypePngImage64));
                                // Stores the type image in the saved entry, so it is persisted and
                                // the next load takes the branch that uses bmp64byte directly.
                                m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceImage64 = atributesObj.DeviceTypePngImage64;
                            }
                            else
                            {
                                newImage = GALDELIX.Forms.Properties.Resources.device_and_hardware_w_64;
                                m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceImage64 = null;
                            }
                        }
                        else
                        {
                            newImage = Image.FromStream(new MemoryStream(bmp64byte));
                        }

                        imageList64.Images.Add(newImage);

                        // This Add overload sets the text and the image index in one call.
                        ListViewItem newItem = listView1.Items.Add(m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceName,
                            imageList64.Images.Count - 1);
                        newItem.UseItemStyleForSubItems = true;
                        SetListViewItemConnectionInfo(newItem, m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i]);
                        
                        //Группа по семейству приборов
                        foreach (ListViewGroup newGrfoup in listView1.Groups)
                        {
                            if (newGrfoup.Tag != null &&
                                newGrfoup.Tag.ToString() == atributesObj.MyDevicesGroup.ToString())
                            {
                                newGrfoup.Items.Add(newItem);
                                break;
                            }//if (newGrfoup.Tag != null && ...
                        }//foreach (ListViewGroup newGrfoup in listView1.Groups)
                        // The last used connection is found by comparing connection string, device
                        // ID, address and firmware version rather than by reference. If several
                        // entries match, the last one in the list is selected.
                        if (m_MainFormSettingsRef.LastUfgDeviceConnectionInfo2 != null &&
                            m_MainFormSettingsRef.LastUfgDeviceConnectionInfo2.ConnectionStr ==
                                m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].ConnectionStr &&
                            m_MainFormSettingsRef.LastUfgDeviceConnectionInfo2.DeviceID ==
                                 m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceID &&
                            m_MainFormSettingsRef.LastUfgDeviceConnectionInfo2.DeviceAddress ==
                                 m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceAddress &&
                            m_MainFormSettingsRef.LastUfgDeviceConnectionInfo2.DeviceFWVersion ==
                                 m_MainFormSettingsRef.LastUfgDeviceConnectionsInfo2[i].DeviceFWVersion)
                        {
                            itemIcTrLast = newItem;
                        }//if (m_MainFormSettingsRef.LastUfgDeviceConnectionInfo2 != null &&...
                    }//if (atributesObj != null)
                }
            }
            //Вид и режим отображения
            View vi;
            // A null or unknown saved string makes TryParse fail, and the view falls back to
            // Details.
            if (Enum.TryParse<View>(m_MainFormSettingsRef.LastConnectionsList_View, out vi) == false)
            {
                vi = View.Details;
            }//if (Enum.TryParse<View>(m_MainFormSettingsRef.LastConnectionsList_View, out vi) == false)
            listView1.View = vi;
            listView1.ShowGroups = m_MainFormSettingsRef.LastConnectionsList_ShowGroups;
            // Setting Checked raises checkBox_ShowGroups_CheckedChanged, which sets ShowGroups to
            // the same value.
            this.checkBox_ShowGroups.Checked = listView1.ShowGroups;

            //Выбран вид отображения и включить радибатоны
            RadioButton[] lstViewRadios = new RadioButton[2] {
                    this.radioButton_Details,
                    this.radioButton_Tile };
            // Only the Details and Tile buttons are turned on here. The other three stay hidden
            // and disabled as the designer left them.
            for (int i = 0; i < lstViewRadios.Length; i++)
            {
                if (lstViewRadios[i].Tag != null)
                {
                    lstViewRadios[i].Visible = true;
                    lstViewRadios[i].Enabled = true;
                    // If the saved view is, for example, List, neither button ends up checked.
                    if (lstViewRadios[i].Tag.ToString() == vi.ToString())
                    {
                        lstViewRadios[i].Checked = true;
                    }//if (lstViewRadios[i].Tag == vi.ToString())
                    // The handler is attached after Checked is set, so restoring the saved view
                    // does not run it.
                    lstViewRadios[i].CheckedChanged += new EventHandler(radioButton_SelectedListView_CheckedChanged);
                }
                else
                {
                    lstViewRadios[i].Enabled = false;
                    lstViewRadios[i].Visible = false;
                }//if (lstViewRadios[i].Tag != null)
            }//for (int i = 0; i < lstViewRadios.Length; i++)

            // Selects the last used entry, gives it focus and scrolls it into view.
            if (itemIcTrLast != null)
            {
                itemIcTrLast.Focused = false;
                itemIcTrLast.Selected = true;
                itemIcTrLast.Focused = true;
                itemIcTrLast.EnsureVisible();
            }
            else
            {
                // Without a match, the selection is cleared, so the auto-connect check below
                // fails.
                for (int i = 0; i < listView1.Items.Count; i++)
                    listView1.Items[i].Selected = false;
            }//if (itemIcTrLast != null)

            //Если первый вызов и охота сразу конектиться
            if (this.m_IsFirstCall &&
                this.m_MainFormSettingsRef.ConnectToLastDeviceAfterLoading &&
                this.listView1.SelectedItems != null && this.listView1.SelectedItems.Count == 1)
            {
                // Passing the Connect button as sender lets button_Connect_Click disable it as on
                // a real click.
                this.button_Connect_Click(
                    this.button_Connect,
                    System.EventArgs.Empty);
            }//if (this.m_IsFirstCall && this.m_MainFormSettingsRef.ConnectToLastDeviceAfterLoading)
        }


        private void checkBox_ShowGroups_CheckedChanged(object sender, EventArgs e)
        {
            // Only toggles grouped display. The current value is saved by FormClosing.
            listView1.ShowGroups = checkBox_ShowGroups.Checked;
        }

        private void listView1_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected)
            {
                int trik = e.ItemIndex;
            }
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Edit and Remove are usable only while something is selected, and the designer starts
            // them disabled. Connect is not toggled and simply does nothing without a selection.
            if (listView1.SelectedIndices.Count > 0)
            {
                this.button_EditDevice.Enabled = true;
                this.button_RemoveDevice.Enabled = true;
            }
            else
            {
                this.button_EditDevice.Enabled = false;
                this.button_RemoveDevice.Enabled = false;
            }//if (listView1.SelectedIndices.Count > 0)
        }
    } // partial class FormDeviceConnectDisconnect_v2
} // namespace VK_ZALLAZO_Ver8
