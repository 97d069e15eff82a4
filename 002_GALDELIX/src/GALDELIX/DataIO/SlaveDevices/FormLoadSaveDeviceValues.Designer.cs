namespace GALDELIX.DataIO.SlaveDevices
{
    partial class FormLoadSaveDeviceValues
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnVariableName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxBindBackupByFWver = new System.Windows.Forms.CheckBox();
            this.checkBoxBindBackupBySerialNum = new System.Windows.Forms.CheckBox();
            this.buttonLoadConfig = new System.Windows.Forms.Button();
            this.buttonSaveInfo = new System.Windows.Forms.Button();
            this.buttonWriteConfig = new System.Windows.Forms.Button();
            this.buttonReadConfig = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(4);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
            this.splitContainer1.Panel2.Controls.Add(this.groupBox1);
            this.splitContainer1.Panel2.Controls.Add(this.buttonLoadConfig);
            this.splitContainer1.Panel2.Controls.Add(this.buttonSaveInfo);
            this.splitContainer1.Panel2.Controls.Add(this.buttonWriteConfig);
            this.splitContainer1.Panel2.Controls.Add(this.buttonReadConfig);
            this.splitContainer1.Size = new System.Drawing.Size(1121, 476);
            this.splitContainer1.SplitterDistance = 861;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 0;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnVariableName,
            this.ColumnState});
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersWidth = 60;
            this.dataGridView1.RowTemplate.Height = 35;
            this.dataGridView1.Size = new System.Drawing.Size(861, 476);
            this.dataGridView1.TabIndex = 1;
            // 
            // ColumnVariableName
            // 
            this.ColumnVariableName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ColumnVariableName.DefaultCellStyle = dataGridViewCellStyle2;
            this.ColumnVariableName.FillWeight = 120F;
            this.ColumnVariableName.HeaderText = "Наименование группы/параметра";
            this.ColumnVariableName.MinimumWidth = 150;
            this.ColumnVariableName.Name = "ColumnVariableName";
            this.ColumnVariableName.ReadOnly = true;
            this.ColumnVariableName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnState
            // 
            this.ColumnState.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.ColumnState.DefaultCellStyle = dataGridViewCellStyle3;
            this.ColumnState.FillWeight = 80F;
            this.ColumnState.HeaderText = "Состояние";
            this.ColumnState.MinimumWidth = 80;
            this.ColumnState.Name = "ColumnState";
            this.ColumnState.ReadOnly = true;
            this.ColumnState.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ColumnState.Width = 200;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxBindBackupByFWver);
            this.groupBox1.Controls.Add(this.checkBoxBindBackupBySerialNum);
            this.groupBox1.Location = new System.Drawing.Point(5, 219);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(242, 254);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Варианты сохранения";
            // 
            // checkBoxBindBackupByFWver
            // 
            this.checkBoxBindBackupByFWver.AutoSize = true;
            this.checkBoxBindBackupByFWver.Location = new System.Drawing.Point(6, 88);
            this.checkBoxBindBackupByFWver.Name = "checkBoxBindBackupByFWver";
            this.checkBoxBindBackupByFWver.Size = new System.Drawing.Size(194, 38);
            this.checkBoxBindBackupByFWver.TabIndex = 1;
            this.checkBoxBindBackupByFWver.Text = "Привязать к версии\r\nвстроенного ПО прибора";
            this.checkBoxBindBackupByFWver.UseVisualStyleBackColor = true;
            this.checkBoxBindBackupByFWver.Visible = false;
            // 
            // checkBoxBindBackupBySerialNum
            // 
            this.checkBoxBindBackupBySerialNum.AutoSize = true;
            this.checkBoxBindBackupBySerialNum.Location = new System.Drawing.Point(6, 32);
            this.checkBoxBindBackupBySerialNum.Name = "checkBoxBindBackupBySerialNum";
            this.checkBoxBindBackupBySerialNum.Size = new System.Drawing.Size(179, 38);
            this.checkBoxBindBackupBySerialNum.TabIndex = 1;
            this.checkBoxBindBackupBySerialNum.Text = "Привязать к прибору\r\n по заводскому номеру";
            this.checkBoxBindBackupBySerialNum.UseVisualStyleBackColor = true;
            // 
            // buttonLoadConfig
            // 
            this.buttonLoadConfig.Location = new System.Drawing.Point(4, 112);
            this.buttonLoadConfig.Margin = new System.Windows.Forms.Padding(4);
            this.buttonLoadConfig.Name = "buttonLoadConfig";
            this.buttonLoadConfig.Size = new System.Drawing.Size(242, 46);
            this.buttonLoadConfig.TabIndex = 0;
            this.buttonLoadConfig.Text = "Загрузить настройки из файла в таблицу";
            this.buttonLoadConfig.UseVisualStyleBackColor = true;
            this.buttonLoadConfig.Click += new System.EventHandler(this.buttonLoadConfig_Click);
            // 
            // buttonSaveInfo
            // 
            this.buttonSaveInfo.Location = new System.Drawing.Point(4, 58);
            this.buttonSaveInfo.Margin = new System.Windows.Forms.Padding(4);
            this.buttonSaveInfo.Name = "buttonSaveInfo";
            this.buttonSaveInfo.Size = new System.Drawing.Size(242, 46);
            this.buttonSaveInfo.TabIndex = 0;
            this.buttonSaveInfo.Text = "Сохранить настройки из таблицы в файл";
            this.buttonSaveInfo.UseVisualStyleBackColor = true;
            this.buttonSaveInfo.Click += new System.EventHandler(this.buttonSaveInfo_Click);
            // 
            // buttonWriteConfig
            // 
            this.buttonWriteConfig.Location = new System.Drawing.Point(4, 166);
            this.buttonWriteConfig.Margin = new System.Windows.Forms.Padding(4);
            this.buttonWriteConfig.Name = "buttonWriteConfig";
            this.buttonWriteConfig.Size = new System.Drawing.Size(242, 46);
            this.buttonWriteConfig.TabIndex = 0;
            this.buttonWriteConfig.Text = "Записать настройки из таблицы в прибор";
            this.buttonWriteConfig.UseVisualStyleBackColor = true;
            this.buttonWriteConfig.Click += new System.EventHandler(this.buttonWriteConfig_Click);
            // 
            // buttonReadConfig
            // 
            this.buttonReadConfig.Location = new System.Drawing.Point(4, 4);
            this.buttonReadConfig.Margin = new System.Windows.Forms.Padding(4);
            this.buttonReadConfig.Name = "buttonReadConfig";
            this.buttonReadConfig.Size = new System.Drawing.Size(242, 46);
            this.buttonReadConfig.TabIndex = 0;
            this.buttonReadConfig.Text = "Считать настройки из прибора в таблицу";
            this.buttonReadConfig.UseVisualStyleBackColor = true;
            this.buttonReadConfig.Click += new System.EventHandler(this.button1_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 476);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1121, 26);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(966, 21);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(133, 20);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "pvb3";
            this.saveFileDialog1.FileName = "ParamValuesBackup";
            this.saveFileDialog1.Filter = "Файлы значений параметров|*.pvb3";
            this.saveFileDialog1.SupportMultiDottedExtensions = true;
            this.saveFileDialog1.Title = "Укажите имя файла для сохранения значений параметров";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "pvb3";
            this.openFileDialog1.FileName = "ParamValuesBackup";
            this.openFileDialog1.Filter = "Файлы значений параметров|*.pvb3";
            this.openFileDialog1.Title = "Выберите файл резервной копии для загрузки значений параметров";
            // 
            // FormLoadSaveDeviceValues
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1121, 502);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormLoadSaveDeviceValues";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Просмотр и изменение настроек прибора";
            this.Load += new System.EventHandler(this.Form_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.Button buttonReadConfig;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxBindBackupBySerialNum;
        private System.Windows.Forms.CheckBox checkBoxBindBackupByFWver;
        private System.Windows.Forms.Button buttonSaveInfo;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button buttonLoadConfig;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button buttonWriteConfig;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVariableName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnState;
    }
}
