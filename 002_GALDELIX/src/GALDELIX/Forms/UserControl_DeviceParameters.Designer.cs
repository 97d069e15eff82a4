namespace GALDELIX.Forms
{
    partial class UserControl_DeviceParameters
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.checkBoxAutoupdate2s = new System.Windows.Forms.CheckBox();
            this.checkBoxReadIfSelected = new System.Windows.Forms.CheckBox();
            this.button_WriteChanged = new System.Windows.Forms.Button();
            this.button_WriteAll = new System.Windows.Forms.Button();
            this.buttonRead = new System.Windows.Forms.Button();
            this.checkBoxShowSearch = new System.Windows.Forms.CheckBox();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.checkBox_SearchByAddress = new System.Windows.Forms.CheckBox();
            this.numericUpDown_SearchAddress = new System.Windows.Forms.NumericUpDown();
            this.textBox_SearchName = new System.Windows.Forms.TextBox();
            this.button_Search = new System.Windows.Forms.Button();
            this.label_SearchResult = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.contextMenuStrip_Tree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemDevParams = new System.Windows.Forms.ToolStripMenuItem();
            this.развернутьСписокToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.свернутьСписокToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_RemoveSlave = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnVariableName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnDataType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVariableAccess = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVariableValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVariableMeasUnit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_DefaultValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVariableMinValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnVariableMaxValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.копироватьЗначенияВБуферToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPasteFromClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveToMSExcelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem_ClearAll = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_AllToDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.SelectedVarsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_SetDefValue = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_SetLastValue = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemClear = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.считатьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItem_CopyToClipboard = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_SearchAddress)).BeginInit();
            this.contextMenuStrip_Tree.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer1);
            this.splitContainer2.Panel1MinSize = 300;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.groupBox1);
            this.splitContainer2.Size = new System.Drawing.Size(873, 408);
            this.splitContainer2.SplitterDistance = 300;
            this.splitContainer2.TabIndex = 1;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.checkBoxAutoupdate2s);
            this.splitContainer1.Panel1.Controls.Add(this.checkBoxReadIfSelected);
            this.splitContainer1.Panel1.Controls.Add(this.button_WriteChanged);
            this.splitContainer1.Panel1.Controls.Add(this.button_WriteAll);
            this.splitContainer1.Panel1.Controls.Add(this.buttonRead);
            this.splitContainer1.Panel1.Controls.Add(this.checkBoxShowSearch);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer3);
            this.splitContainer1.Size = new System.Drawing.Size(300, 408);
            this.splitContainer1.SplitterDistance = 110;
            this.splitContainer1.TabIndex = 2;
            // 
            // checkBoxAutoupdate2s
            // 
            this.checkBoxAutoupdate2s.AutoSize = true;
            this.checkBoxAutoupdate2s.Location = new System.Drawing.Point(194, 84);
            this.checkBoxAutoupdate2s.Name = "checkBoxAutoupdate2s";
            this.checkBoxAutoupdate2s.Size = new System.Drawing.Size(88, 17);
            this.checkBoxAutoupdate2s.TabIndex = 3;
            this.checkBoxAutoupdate2s.Text = "Опрос 2 сек";
            this.checkBoxAutoupdate2s.UseVisualStyleBackColor = true;
            this.checkBoxAutoupdate2s.CheckedChanged += new System.EventHandler(this.checkBoxAutoupdate2s_CheckedChanged);
            // 
            // checkBoxReadIfSelected
            // 
            this.checkBoxReadIfSelected.AutoSize = true;
            this.checkBoxReadIfSelected.Checked = true;
            this.checkBoxReadIfSelected.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxReadIfSelected.Enabled = false;
            this.checkBoxReadIfSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.checkBoxReadIfSelected.Location = new System.Drawing.Point(3, 82);
            this.checkBoxReadIfSelected.Name = "checkBoxReadIfSelected";
            this.checkBoxReadIfSelected.Size = new System.Drawing.Size(179, 21);
            this.checkBoxReadIfSelected.TabIndex = 2;
            this.checkBoxReadIfSelected.Text = "Считывать при выборе";
            this.checkBoxReadIfSelected.UseVisualStyleBackColor = true;
            // 
            // button_WriteChanged
            // 
            this.button_WriteChanged.Enabled = false;
            this.button_WriteChanged.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_WriteChanged.Image = global::GALDELIX.Forms.Properties.Resources.WriteToChip_64;
            this.button_WriteChanged.Location = new System.Drawing.Point(149, 4);
            this.button_WriteChanged.Name = "button_WriteChanged";
            this.button_WriteChanged.Size = new System.Drawing.Size(70, 70);
            this.button_WriteChanged.TabIndex = 1;
            this.toolTip1.SetToolTip(this.button_WriteChanged, "Записать изменения");
            this.button_WriteChanged.UseVisualStyleBackColor = true;
            this.button_WriteChanged.Click += new System.EventHandler(this.buttonWriteAllOrPart_Click_New);
            // 
            // button_WriteAll
            // 
            this.button_WriteAll.Enabled = false;
            this.button_WriteAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_WriteAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.button_WriteAll.Image = global::GALDELIX.Forms.Properties.Resources.save_upload_all2;
            this.button_WriteAll.Location = new System.Drawing.Point(73, 4);
            this.button_WriteAll.Name = "button_WriteAll";
            this.button_WriteAll.Size = new System.Drawing.Size(70, 70);
            this.button_WriteAll.TabIndex = 1;
            this.toolTip1.SetToolTip(this.button_WriteAll, "Записать все");
            this.button_WriteAll.UseVisualStyleBackColor = true;
            this.button_WriteAll.Click += new System.EventHandler(this.buttonWriteAllOrPart_Click_New);
            // 
            // buttonRead
            // 
            this.buttonRead.Enabled = false;
            this.buttonRead.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonRead.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.buttonRead.Image = global::GALDELIX.Forms.Properties.Resources.refresh_48х48;
            this.buttonRead.Location = new System.Drawing.Point(224, 4);
            this.buttonRead.Name = "buttonRead";
            this.buttonRead.Size = new System.Drawing.Size(70, 70);
            this.buttonRead.TabIndex = 1;
            this.toolTip1.SetToolTip(this.buttonRead, "Считать значения из устройства");
            this.buttonRead.UseVisualStyleBackColor = true;
            this.buttonRead.Click += new System.EventHandler(this.buttonRead_Click_alternative);
            // 
            // checkBoxShowSearch
            // 
            this.checkBoxShowSearch.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxShowSearch.Enabled = false;
            this.checkBoxShowSearch.FlatAppearance.BorderSize = 2;
            this.checkBoxShowSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBoxShowSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.checkBoxShowSearch.Image = global::GALDELIX.Forms.Properties.Resources.search;
            this.checkBoxShowSearch.Location = new System.Drawing.Point(3, 3);
            this.checkBoxShowSearch.Name = "checkBoxShowSearch";
            this.checkBoxShowSearch.Size = new System.Drawing.Size(63, 57);
            this.checkBoxShowSearch.TabIndex = 0;
            this.checkBoxShowSearch.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip1.SetToolTip(this.checkBoxShowSearch, "Поиск параметра");
            this.checkBoxShowSearch.CheckedChanged += new System.EventHandler(this.checkBoxShowSearch_CheckedChanged);
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.groupBox2);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.treeView1);
            this.splitContainer3.Size = new System.Drawing.Size(300, 294);
            this.splitContainer3.SplitterDistance = 121;
            this.splitContainer3.TabIndex = 1;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numericUpDown1);
            this.groupBox2.Controls.Add(this.checkBox_SearchByAddress);
            this.groupBox2.Controls.Add(this.numericUpDown_SearchAddress);
            this.groupBox2.Controls.Add(this.textBox_SearchName);
            this.groupBox2.Controls.Add(this.button_Search);
            this.groupBox2.Controls.Add(this.label_SearchResult);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Enabled = false;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(300, 121);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Поиск  параметра";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(224, 88);
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(70, 20);
            this.numericUpDown1.TabIndex = 6;
            this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
            // 
            // checkBox_SearchByAddress
            // 
            this.checkBox_SearchByAddress.AutoSize = true;
            this.checkBox_SearchByAddress.Location = new System.Drawing.Point(9, 52);
            this.checkBox_SearchByAddress.Name = "checkBox_SearchByAddress";
            this.checkBox_SearchByAddress.Size = new System.Drawing.Size(88, 17);
            this.checkBox_SearchByAddress.TabIndex = 5;
            this.checkBox_SearchByAddress.Text = "Адрес (HEX)";
            this.checkBox_SearchByAddress.UseVisualStyleBackColor = true;
            this.checkBox_SearchByAddress.CheckedChanged += new System.EventHandler(this.checkBox_SearchByAddress_CheckedChanged);
            // 
            // numericUpDown_SearchAddress
            // 
            this.numericUpDown_SearchAddress.Enabled = false;
            this.numericUpDown_SearchAddress.Hexadecimal = true;
            this.numericUpDown_SearchAddress.Location = new System.Drawing.Point(103, 51);
            this.numericUpDown_SearchAddress.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDown_SearchAddress.Name = "numericUpDown_SearchAddress";
            this.numericUpDown_SearchAddress.Size = new System.Drawing.Size(76, 20);
            this.numericUpDown_SearchAddress.TabIndex = 4;
            this.numericUpDown_SearchAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // textBox_SearchName
            // 
            this.textBox_SearchName.Location = new System.Drawing.Point(76, 22);
            this.textBox_SearchName.Name = "textBox_SearchName";
            this.textBox_SearchName.Size = new System.Drawing.Size(218, 20);
            this.textBox_SearchName.TabIndex = 3;
            this.toolTip1.SetToolTip(this.textBox_SearchName, "Нажмите Enter для поиска. Стрелки ВВЕРХ/ВНИЗ для навигации по результатам поиска" +
        "");
            this.textBox_SearchName.TextChanged += new System.EventHandler(this.textBox_SearchName_TextChanged);
            this.textBox_SearchName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_SearchName_KeyDown);
            // 
            // button_Search
            // 
            this.button_Search.Enabled = false;
            this.button_Search.Location = new System.Drawing.Point(9, 79);
            this.button_Search.Name = "button_Search";
            this.button_Search.Size = new System.Drawing.Size(88, 35);
            this.button_Search.TabIndex = 2;
            this.button_Search.Text = "Найти";
            this.button_Search.UseVisualStyleBackColor = true;
            this.button_Search.Click += new System.EventHandler(this.button_Search_Click);
            // 
            // label_SearchResult
            // 
            this.label_SearchResult.AutoSize = true;
            this.label_SearchResult.Location = new System.Drawing.Point(103, 90);
            this.label_SearchResult.Name = "label_SearchResult";
            this.label_SearchResult.Size = new System.Drawing.Size(0, 13);
            this.label_SearchResult.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 25);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(57, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "Название";
            // 
            // treeView1
            // 
            this.treeView1.ContextMenuStrip = this.contextMenuStrip_Tree;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.treeView1.HideSelection = false;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.ShowNodeToolTips = true;
            this.treeView1.Size = new System.Drawing.Size(300, 169);
            this.treeView1.TabIndex = 1;
            this.treeView1.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // contextMenuStrip_Tree
            // 
            this.contextMenuStrip_Tree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDevParams,
            this.развернутьСписокToolStripMenuItem,
            this.свернутьСписокToolStripMenuItem,
            this.ToolStripMenuItem_RemoveSlave});
            this.contextMenuStrip_Tree.Name = "contextMenuStrip_Tree";
            this.contextMenuStrip_Tree.Size = new System.Drawing.Size(202, 92);
            this.contextMenuStrip_Tree.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Tree_Opening);
            // 
            // toolStripMenuItemDevParams
            // 
            this.toolStripMenuItemDevParams.Name = "toolStripMenuItemDevParams";
            this.toolStripMenuItemDevParams.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemDevParams.Text = "Свойства устройства";
            this.toolStripMenuItemDevParams.Click += new System.EventHandler(this.toolStripMenuItemDevParams_Click);
            // 
            // развернутьСписокToolStripMenuItem
            // 
            this.развернутьСписокToolStripMenuItem.Name = "развернутьСписокToolStripMenuItem";
            this.развернутьСписокToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
            this.развернутьСписокToolStripMenuItem.Text = "Развернуть список";
            this.развернутьСписокToolStripMenuItem.Click += new System.EventHandler(this.развернутьСписокToolStripMenuItem_Click);
            // 
            // свернутьСписокToolStripMenuItem
            // 
            this.свернутьСписокToolStripMenuItem.Name = "свернутьСписокToolStripMenuItem";
            this.свернутьСписокToolStripMenuItem.Size = new System.Drawing.Size(201, 22);
            this.свернутьСписокToolStripMenuItem.Text = "Свернуть список";
            this.свернутьСписокToolStripMenuItem.Click += new System.EventHandler(this.свернутьСписокToolStripMenuItem_Click);
            // 
            // ToolStripMenuItem_RemoveSlave
            // 
            this.ToolStripMenuItem_RemoveSlave.Name = "ToolStripMenuItem_RemoveSlave";
            this.ToolStripMenuItem_RemoveSlave.Size = new System.Drawing.Size(201, 22);
            this.ToolStripMenuItem_RemoveSlave.Text = "Отключить устройство";
            this.ToolStripMenuItem_RemoveSlave.Click += new System.EventHandler(this.ToolStripMenuItem_RemoveSlave_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dataGridView1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(569, 408);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Параметры";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeColumns = false;
            this.dataGridView1.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnVariableName,
            this.ColumnDataType,
            this.ColumnVariableAccess,
            this.ColumnVariableValue,
            this.ColumnVariableMeasUnit,
            this.Column_DefaultValue,
            this.ColumnVariableMinValue,
            this.ColumnVariableMaxValue});
            this.dataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.EnableHeadersVisualStyles = false;
            this.dataGridView1.Location = new System.Drawing.Point(3, 16);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.dataGridView1.RowHeadersWidth = 90;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.dataGridView1.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.RowTemplate.DefaultCellStyle.BackColor = System.Drawing.Color.Yellow;
            this.dataGridView1.Size = new System.Drawing.Size(563, 389);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dataGridView1_CellBeginEdit);
            this.dataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            this.dataGridView1.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValidated);
            this.dataGridView1.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView1_CellValidating);
            // 
            // ColumnVariableName
            // 
            this.ColumnVariableName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnVariableName.HeaderText = "Название";
            this.ColumnVariableName.MinimumWidth = 250;
            this.ColumnVariableName.Name = "ColumnVariableName";
            this.ColumnVariableName.ReadOnly = true;
            this.ColumnVariableName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnDataType
            // 
            this.ColumnDataType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.ColumnDataType.DefaultCellStyle = dataGridViewCellStyle2;
            this.ColumnDataType.HeaderText = "Тип данных";
            this.ColumnDataType.Name = "ColumnDataType";
            this.ColumnDataType.ReadOnly = true;
            this.ColumnDataType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnDataType.Width = 80;
            // 
            // ColumnVariableAccess
            // 
            this.ColumnVariableAccess.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.ColumnVariableAccess.DefaultCellStyle = dataGridViewCellStyle3;
            this.ColumnVariableAccess.HeaderText = "Доступ";
            this.ColumnVariableAccess.Name = "ColumnVariableAccess";
            this.ColumnVariableAccess.ReadOnly = true;
            this.ColumnVariableAccess.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnVariableAccess.Width = 60;
            // 
            // ColumnVariableValue
            // 
            this.ColumnVariableValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.ColumnVariableValue.DefaultCellStyle = dataGridViewCellStyle4;
            this.ColumnVariableValue.HeaderText = "Текущее значение";
            this.ColumnVariableValue.MinimumWidth = 80;
            this.ColumnVariableValue.Name = "ColumnVariableValue";
            this.ColumnVariableValue.ReadOnly = false;
            this.ColumnVariableValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnVariableMeasUnit
            // 
            this.ColumnVariableMeasUnit.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.ColumnVariableMeasUnit.DefaultCellStyle = dataGridViewCellStyle5;
            this.ColumnVariableMeasUnit.HeaderText = "Ед. изм.";
            this.ColumnVariableMeasUnit.Name = "ColumnVariableMeasUnit";
            this.ColumnVariableMeasUnit.ReadOnly = true;
            this.ColumnVariableMeasUnit.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnVariableMeasUnit.Width = 70;
            // 
            // Column_DefaultValue
            // 
            this.Column_DefaultValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.Column_DefaultValue.DefaultCellStyle = dataGridViewCellStyle6;
            this.Column_DefaultValue.HeaderText = "Значение по-умолчанию";
            this.Column_DefaultValue.Name = "Column_DefaultValue";
            this.Column_DefaultValue.ReadOnly = true;
            this.Column_DefaultValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnVariableMinValue
            // 
            this.ColumnVariableMinValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.ColumnVariableMinValue.DefaultCellStyle = dataGridViewCellStyle7;
            this.ColumnVariableMinValue.HeaderText = "Мин. значение";
            this.ColumnVariableMinValue.MinimumWidth = 50;
            this.ColumnVariableMinValue.Name = "ColumnVariableMinValue";
            this.ColumnVariableMinValue.ReadOnly = true;
            this.ColumnVariableMinValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnVariableMaxValue
            // 
            this.ColumnVariableMaxValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.ColumnVariableMaxValue.DefaultCellStyle = dataGridViewCellStyle8;
            this.ColumnVariableMaxValue.HeaderText = "Макс. значение";
            this.ColumnVariableMaxValue.MinimumWidth = 50;
            this.ColumnVariableMaxValue.Name = "ColumnVariableMaxValue";
            this.ColumnVariableMaxValue.ReadOnly = true;
            this.ColumnVariableMaxValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.копироватьЗначенияВБуферToolStripMenuItem,
            this.toolStripMenuItemPasteFromClipboardToolStripMenuItem,
            this.toolStripSeparator5,
            this.saveToFileToolStripMenuItem,
            this.SaveToMSExcelToolStripMenuItem,
            this.toolStripSeparator2,
            this.toolStripMenuItem_ClearAll,
            this.ToolStripMenuItem_AllToDefault,
            this.toolStripMenuItem1,
            this.toolStripSeparator1,
            this.SelectedVarsMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(262, 198);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // копироватьЗначенияВБуферToolStripMenuItem
            // 
            this.копироватьЗначенияВБуферToolStripMenuItem.Name = "копироватьЗначенияВБуферToolStripMenuItem";
            this.копироватьЗначенияВБуферToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.копироватьЗначенияВБуферToolStripMenuItem.Text = "Копировать все значения в буфер";
            this.копироватьЗначенияВБуферToolStripMenuItem.Click += new System.EventHandler(this.ToolStripMenuItem_CopyToClipboard_Click);
            // 
            // toolStripMenuItemPasteFromClipboardToolStripMenuItem
            // 
            this.toolStripMenuItemPasteFromClipboardToolStripMenuItem.Name = "toolStripMenuItemPasteFromClipboardToolStripMenuItem";
            this.toolStripMenuItemPasteFromClipboardToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.toolStripMenuItemPasteFromClipboardToolStripMenuItem.Text = "Вставить значения из буфера";
            this.toolStripMenuItemPasteFromClipboardToolStripMenuItem.Click += new System.EventHandler(this.ToolStripMenuItem_PasteFromClipboard_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(258, 6);
            // 
            // saveToFileToolStripMenuItem
            // 
            this.saveToFileToolStripMenuItem.Name = "saveToFileToolStripMenuItem";
            this.saveToFileToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.saveToFileToolStripMenuItem.Text = "Сохранить таблицу в файл";
            this.saveToFileToolStripMenuItem.Click += new System.EventHandler(this.saveToFileToolStripMenuItem_Click);
            // 
            // SaveToMSExcelToolStripMenuItem
            // 
            this.SaveToMSExcelToolStripMenuItem.Name = "SaveToMSExcelToolStripMenuItem";
            this.SaveToMSExcelToolStripMenuItem.Size = new System.Drawing.Size(261, 22);
            this.SaveToMSExcelToolStripMenuItem.Text = "Сохранить таблицу в MS Excel (!)";
            this.SaveToMSExcelToolStripMenuItem.Click += new System.EventHandler(this.saveToMSExcelFileToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(258, 6);
            // 
            // toolStripMenuItem_ClearAll
            // 
            this.toolStripMenuItem_ClearAll.Name = "toolStripMenuItem_ClearAll";
            this.toolStripMenuItem_ClearAll.Size = new System.Drawing.Size(261, 22);
            this.toolStripMenuItem_ClearAll.Text = "Очистить все";
            this.toolStripMenuItem_ClearAll.ToolTipText = "Очистить столбец значений";
            this.toolStripMenuItem_ClearAll.Click += new System.EventHandler(this.toolStripMenuItem_ActionAll_Click);
            // 
            // ToolStripMenuItem_AllToDefault
            // 
            this.ToolStripMenuItem_AllToDefault.Name = "ToolStripMenuItem_AllToDefault";
            this.ToolStripMenuItem_AllToDefault.Size = new System.Drawing.Size(261, 22);
            this.ToolStripMenuItem_AllToDefault.Text = "Все по-умолчанию";
            this.ToolStripMenuItem_AllToDefault.ToolTipText = "Установить значения  по-умолчанию";
            this.ToolStripMenuItem_AllToDefault.Click += new System.EventHandler(this.toolStripMenuItem_ActionAll_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(261, 22);
            this.toolStripMenuItem1.Text = "Последние считанные";
            this.toolStripMenuItem1.ToolTipText = "Установить значения в столце на последние считанные из устройства";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem_ActionAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(258, 6);
            // 
            // SelectedVarsMenuItem
            // 
            this.SelectedVarsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_SetDefValue,
            this.toolStripMenuItem_SetLastValue,
            this.toolStripMenuItemClear,
            this.toolStripSeparator3,
            this.считатьToolStripMenuItem,
            this.toolStripSeparator4,
            this.ToolStripMenuItem_CopyToClipboard});
            this.SelectedVarsMenuItem.Name = "SelectedVarsMenuItem";
            this.SelectedVarsMenuItem.Size = new System.Drawing.Size(261, 22);
            this.SelectedVarsMenuItem.Text = "Выбранные параметры";
            // 
            // toolStripMenuItem_SetDefValue
            // 
            this.toolStripMenuItem_SetDefValue.Name = "toolStripMenuItem_SetDefValue";
            this.toolStripMenuItem_SetDefValue.Size = new System.Drawing.Size(240, 22);
            this.toolStripMenuItem_SetDefValue.Text = "По-умолчанию";
            this.toolStripMenuItem_SetDefValue.Click += new System.EventHandler(this.toolStripMenuItem_Selected_SetDefOrLastValue_Click);
            // 
            // toolStripMenuItem_SetLastValue
            // 
            this.toolStripMenuItem_SetLastValue.Name = "toolStripMenuItem_SetLastValue";
            this.toolStripMenuItem_SetLastValue.Size = new System.Drawing.Size(240, 22);
            this.toolStripMenuItem_SetLastValue.Text = "Исходные (из устройства)";
            this.toolStripMenuItem_SetLastValue.Click += new System.EventHandler(this.toolStripMenuItem_Selected_SetDefOrLastValue_Click);
            // 
            // toolStripMenuItemClear
            // 
            this.toolStripMenuItemClear.Name = "toolStripMenuItemClear";
            this.toolStripMenuItemClear.Size = new System.Drawing.Size(240, 22);
            this.toolStripMenuItemClear.Text = "Очистить";
            this.toolStripMenuItemClear.Click += new System.EventHandler(this.toolStripMenuItem_Selected_SetDefOrLastValue_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(237, 6);
            // 
            // считатьToolStripMenuItem
            // 
            this.считатьToolStripMenuItem.Name = "считатьToolStripMenuItem";
            this.считатьToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.считатьToolStripMenuItem.Text = "Считать";
            this.считатьToolStripMenuItem.Click += new System.EventHandler(this.считатьToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(237, 6);
            // 
            // ToolStripMenuItem_CopyToClipboard
            // 
            this.ToolStripMenuItem_CopyToClipboard.Name = "ToolStripMenuItem_CopyToClipboard";
            this.ToolStripMenuItem_CopyToClipboard.Size = new System.Drawing.Size(240, 22);
            this.ToolStripMenuItem_CopyToClipboard.Text = "Копировать значения в буфер";
            this.ToolStripMenuItem_CopyToClipboard.Click += new System.EventHandler(this.ToolStripMenuItem_CopyToClipboard_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "Файл CSV (UTF-8)|*.csv|Файл TXT (UTF-8)|*.txt|Файл CSV (ANSI)|*.csv|Файл TXT (ANSI" +
    ")|*.txt";
            this.saveFileDialog1.SupportMultiDottedExtensions = true;
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // UserControl_DeviceParameters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer2);
            this.DoubleBuffered = true;
            this.Name = "UserControl_DeviceParameters";
            this.Size = new System.Drawing.Size(873, 408);
            this.Load += new System.EventHandler(this.UserControl_DeviceParameters_Load);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_SearchAddress)).EndInit();
            this.contextMenuStrip_Tree.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox checkBox_SearchByAddress;
        private System.Windows.Forms.NumericUpDown numericUpDown_SearchAddress;
        private System.Windows.Forms.TextBox textBox_SearchName;
        private System.Windows.Forms.Button button_Search;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label_SearchResult;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckBox checkBoxShowSearch;
        private System.Windows.Forms.CheckBox checkBoxReadIfSelected;        
        private System.Windows.Forms.Button buttonRead;        
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem saveToFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SaveToMSExcelToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem SelectedVarsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_SetDefValue;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_SetLastValue;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_ClearAll;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemClear;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_AllToDefault;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.Button button_WriteChanged;
        private System.Windows.Forms.Button button_WriteAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem считатьToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPasteFromClipboardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem копироватьЗначенияВБуферToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_CopyToClipboard;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox checkBoxAutoupdate2s;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVariableName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnDataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVariableAccess;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVariableValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVariableMeasUnit;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_DefaultValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVariableMinValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVariableMaxValue;                
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_Tree;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDevParams;
        private System.Windows.Forms.ToolStripMenuItem развернутьСписокToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem свернутьСписокToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_RemoveSlave;
    }
}
