namespace VK_ZALLAZO_Ver8
{
    partial class FormDeviceConnectDisconnect_v2
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.Button button_Disconnect;
        private System.Windows.Forms.Button button_Connect;
        private System.Windows.Forms.Button button_RemoveDevice;
        private System.Windows.Forms.Button button_AddDevice;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Button button_EditDevice;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// MultiSelect is off, so at most one entry is selected. The Tile view set here is replaced
        /// by the saved view in Load.
        /// </summary>
        private System.Windows.Forms.ListView listView1;
        /// <summary>
        /// This column order must match the order in which SetListViewItemConnectionInfo appends
        /// subitems.
        /// </summary>
        private System.Windows.Forms.ColumnHeader columnHeader_Device;
        private System.Windows.Forms.ColumnHeader columnHeader_SN;
        private System.Windows.Forms.ColumnHeader columnHeader_Address;
        private System.Windows.Forms.ColumnHeader columnHeader_FWVer;
        private System.Windows.Forms.ColumnHeader columnHeader_LinkChannel;
        private System.Windows.Forms.ColumnHeader columnHeader_LastUsageDate;
        /// <summary>
        /// One 64x64 list serves as both the small and the large image list, so an item's
        /// ImageIndex means the same image in every view.
        /// </summary>
        private System.Windows.Forms.ImageList imageList64;
        private System.Windows.Forms.RadioButton radioButton_Tile;
        /// <summary>
        /// SmallIcon, List and LargeIcon start hidden and disabled. Load enables only Details and
        /// Tile.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButton_SmallIcon;
        private System.Windows.Forms.RadioButton radioButton_List;
        private System.Windows.Forms.RadioButton radioButton_Details;
        private System.Windows.Forms.RadioButton radioButton_LargeIcon;
        private System.Windows.Forms.CheckBox checkBox_ShowGroups;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBox_ShowGroups = new System.Windows.Forms.CheckBox();
            this.radioButton_Tile = new System.Windows.Forms.RadioButton();
            this.radioButton_SmallIcon = new System.Windows.Forms.RadioButton();
            this.radioButton_List = new System.Windows.Forms.RadioButton();
            this.radioButton_Details = new System.Windows.Forms.RadioButton();
            this.radioButton_LargeIcon = new System.Windows.Forms.RadioButton();
            this.button_EditDevice = new System.Windows.Forms.Button();
            this.button_RemoveDevice = new System.Windows.Forms.Button();
            this.button_Disconnect = new System.Windows.Forms.Button();
            this.button_AddDevice = new System.Windows.Forms.Button();
            this.button_Connect = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader_Device = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_SN = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Address = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_FWVer = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_LinkChannel = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_LastUsageDate = new System.Windows.Forms.ColumnHeader();
            this.imageList64 = new System.Windows.Forms.ImageList(this.components);
            this.statusStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 560);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1004, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(984, 17);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.toolStripProgressBar1.Value = 33;
            this.toolStripProgressBar1.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.checkBox_ShowGroups);
            this.groupBox1.Controls.Add(this.radioButton_Tile);
            this.groupBox1.Controls.Add(this.radioButton_SmallIcon);
            this.groupBox1.Controls.Add(this.radioButton_List);
            this.groupBox1.Controls.Add(this.radioButton_Details);
            this.groupBox1.Controls.Add(this.radioButton_LargeIcon);
            this.groupBox1.Location = new System.Drawing.Point(325, 474);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(316, 83);
            this.groupBox1.TabIndex = 100;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Вид";
            // 
            // checkBox_ShowGroups
            // 
            this.checkBox_ShowGroups.AutoSize = true;
            this.checkBox_ShowGroups.Location = new System.Drawing.Point(6, 58);
            this.checkBox_ShowGroups.Name = "checkBox_ShowGroups";
            this.checkBox_ShowGroups.Size = new System.Drawing.Size(139, 21);
            this.checkBox_ShowGroups.TabIndex = 4;
            this.checkBox_ShowGroups.Text = "Показать группы";
            this.checkBox_ShowGroups.UseVisualStyleBackColor = true;
            this.checkBox_ShowGroups.CheckedChanged += new System.EventHandler(this.checkBox_ShowGroups_CheckedChanged);
            // 
            // radioButton_Tile
            // 
            this.radioButton_Tile.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_Tile.Location = new System.Drawing.Point(108, 22);
            this.radioButton_Tile.Name = "radioButton_Tile";
            this.radioButton_Tile.Size = new System.Drawing.Size(91, 27);
            this.radioButton_Tile.TabIndex = 3;
            this.radioButton_Tile.TabStop = true;
            this.radioButton_Tile.Tag = "Tile";
            this.radioButton_Tile.Text = "Плитка";
            this.radioButton_Tile.UseVisualStyleBackColor = true;
            // 
            // radioButton_SmallIcon
            // 
            this.radioButton_SmallIcon.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_SmallIcon.AutoSize = true;
            this.radioButton_SmallIcon.Enabled = false;
            this.radioButton_SmallIcon.Location = new System.Drawing.Point(225, 50);
            this.radioButton_SmallIcon.Name = "radioButton_SmallIcon";
            this.radioButton_SmallIcon.Size = new System.Drawing.Size(85, 27);
            this.radioButton_SmallIcon.TabIndex = 2;
            this.radioButton_SmallIcon.TabStop = true;
            this.radioButton_SmallIcon.Tag = "SmallIcon";
            this.radioButton_SmallIcon.Text = "SmallIcons";
            this.radioButton_SmallIcon.UseVisualStyleBackColor = true;
            this.radioButton_SmallIcon.Visible = false;
            // 
            // radioButton_List
            // 
            this.radioButton_List.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_List.AutoSize = true;
            this.radioButton_List.Enabled = false;
            this.radioButton_List.Location = new System.Drawing.Point(159, 50);
            this.radioButton_List.Name = "radioButton_List";
            this.radioButton_List.Size = new System.Drawing.Size(40, 27);
            this.radioButton_List.TabIndex = 1;
            this.radioButton_List.TabStop = true;
            this.radioButton_List.Tag = "List";
            this.radioButton_List.Text = "List";
            this.radioButton_List.UseVisualStyleBackColor = true;
            this.radioButton_List.Visible = false;
            // 
            // radioButton_Details
            // 
            this.radioButton_Details.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_Details.Location = new System.Drawing.Point(6, 22);
            this.radioButton_Details.Name = "radioButton_Details";
            this.radioButton_Details.Size = new System.Drawing.Size(88, 27);
            this.radioButton_Details.TabIndex = 1;
            this.radioButton_Details.TabStop = true;
            this.radioButton_Details.Tag = "Details";
            this.radioButton_Details.Text = "Таблица";
            this.radioButton_Details.UseVisualStyleBackColor = true;
            // 
            // radioButton_LargeIcon
            // 
            this.radioButton_LargeIcon.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_LargeIcon.AutoSize = true;
            this.radioButton_LargeIcon.Enabled = false;
            this.radioButton_LargeIcon.Location = new System.Drawing.Point(225, 17);
            this.radioButton_LargeIcon.Name = "radioButton_LargeIcon";
            this.radioButton_LargeIcon.Size = new System.Drawing.Size(81, 27);
            this.radioButton_LargeIcon.TabIndex = 1;
            this.radioButton_LargeIcon.TabStop = true;
            this.radioButton_LargeIcon.Tag = "LargeIcon";
            this.radioButton_LargeIcon.Text = "LargeIcon";
            this.radioButton_LargeIcon.UseVisualStyleBackColor = true;
            this.radioButton_LargeIcon.Visible = false;
            // 
            // button_EditDevice
            // 
            this.button_EditDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button_EditDevice.Enabled = false;
            this.button_EditDevice.Location = new System.Drawing.Point(776, 474);
            this.button_EditDevice.Name = "button_EditDevice";
            this.button_EditDevice.Size = new System.Drawing.Size(113, 83);
            this.button_EditDevice.TabIndex = 5;
            this.button_EditDevice.Text = "Изменить";
            this.button_EditDevice.UseVisualStyleBackColor = true;
            this.button_EditDevice.Click += new System.EventHandler(this.button_AddOrEdit2_Click);
            // 
            // button_RemoveDevice
            // 
            this.button_RemoveDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button_RemoveDevice.Enabled = false;
            this.button_RemoveDevice.Location = new System.Drawing.Point(895, 474);
            this.button_RemoveDevice.Name = "button_RemoveDevice";
            this.button_RemoveDevice.Size = new System.Drawing.Size(106, 83);
            this.button_RemoveDevice.TabIndex = 6;
            this.button_RemoveDevice.Text = "Удалить";
            this.button_RemoveDevice.UseVisualStyleBackColor = true;
            this.button_RemoveDevice.Click += new System.EventHandler(this.button_RemoveDevice_Click);
            // 
            // button_Disconnect
            // 
            this.button_Disconnect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Disconnect.Location = new System.Drawing.Point(193, 474);
            this.button_Disconnect.Name = "button_Disconnect";
            this.button_Disconnect.Size = new System.Drawing.Size(126, 83);
            this.button_Disconnect.TabIndex = 3;
            this.button_Disconnect.Text = "Отключить";
            this.button_Disconnect.UseVisualStyleBackColor = true;
            this.button_Disconnect.Visible = false;
            this.button_Disconnect.Click += new System.EventHandler(this.button_AddOrEdit2_Click);
            // 
            // button_AddDevice
            // 
            this.button_AddDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button_AddDevice.Location = new System.Drawing.Point(647, 474);
            this.button_AddDevice.Name = "button_AddDevice";
            this.button_AddDevice.Size = new System.Drawing.Size(123, 83);
            this.button_AddDevice.TabIndex = 4;
            this.button_AddDevice.Text = "Добавить";
            this.button_AddDevice.UseVisualStyleBackColor = true;
            this.button_AddDevice.Click += new System.EventHandler(this.button_AddOrEdit2_Click);
            // 
            // button_Connect
            // 
            this.button_Connect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Connect.Location = new System.Drawing.Point(3, 474);
            this.button_Connect.Name = "button_Connect";
            this.button_Connect.Size = new System.Drawing.Size(184, 83);
            this.button_Connect.TabIndex = 2;
            this.button_Connect.Text = "Подключить";
            this.button_Connect.UseVisualStyleBackColor = true;
            this.button_Connect.Click += new System.EventHandler(this.button_Connect_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 190F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 132F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 129F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 119F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 112F));
            this.tableLayoutPanel1.Controls.Add(this.button_Connect, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.button_RemoveDevice, 5, 1);
            this.tableLayoutPanel1.Controls.Add(this.button_EditDevice, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this.button_Disconnect, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.button_AddDevice, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.listView1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 2, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 84.28571F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 15.71429F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1004, 560);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // listView1
            // 
            this.listView1.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Device,
            this.columnHeader_SN,
            this.columnHeader_Address,
            this.columnHeader_FWVer,
            this.columnHeader_LinkChannel,
            this.columnHeader_LastUsageDate});
            this.tableLayoutPanel1.SetColumnSpan(this.listView1, 6);
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.HideSelection = false;
            this.listView1.LargeImageList = this.imageList64;
            this.listView1.Location = new System.Drawing.Point(3, 3);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(998, 465);
            this.listView1.SmallImageList = this.imageList64;
            this.listView1.TabIndex = 101;
            this.listView1.TileSize = new System.Drawing.Size(325, 100);
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Tile;
            this.listView1.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView1_ItemSelectionChanged);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // columnHeader_Device
            // 
            this.columnHeader_Device.Text = "Прибор/устройство";
            this.columnHeader_Device.Width = 300;
            // 
            // columnHeader_SN
            // 
            this.columnHeader_SN.Text = "Заводской номер";
            this.columnHeader_SN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader_SN.Width = 150;
            // 
            // columnHeader_Address
            // 
            this.columnHeader_Address.Text = "Адрес";
            this.columnHeader_Address.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // columnHeader_FWVer
            // 
            this.columnHeader_FWVer.Text = "Версия ПО (КП)";
            this.columnHeader_FWVer.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader_FWVer.Width = 120;
            // 
            // columnHeader_LinkChannel
            // 
            this.columnHeader_LinkChannel.Text = "Канал связи";
            this.columnHeader_LinkChannel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader_LinkChannel.Width = 200;
            // 
            // columnHeader_LastUsageDate
            // 
            this.columnHeader_LastUsageDate.Text = "Посл. использ.";
            this.columnHeader_LastUsageDate.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader_LastUsageDate.Width = 150;
            // 
            // imageList64
            // 
            this.imageList64.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList64.ImageSize = new System.Drawing.Size(64, 64);
            this.imageList64.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FormDeviceConnectDisconnect_v2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1004, 582);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.statusStrip1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(1020, 616);
            this.Name = "FormDeviceConnectDisconnect_v2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Подключиться к прибору";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDeviceConnectDisconnect_FormClosing);
            this.Load += new System.EventHandler(this.FormDeviceConnectDisconnect_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
