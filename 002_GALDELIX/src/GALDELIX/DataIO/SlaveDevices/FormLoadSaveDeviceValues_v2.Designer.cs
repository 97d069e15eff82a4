namespace GALDELIX.DataIO.SlaveDevices
{
    partial class FormLoadSaveDeviceValues_v2
    {
        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonSaveInfo = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBox_AddDeviceInfo = new System.Windows.Forms.CheckBox();
            this.checkBox_AddHashForValues = new System.Windows.Forms.CheckBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonSaveInfo
            // 
            this.buttonSaveInfo.Location = new System.Drawing.Point(431, 52);
            this.buttonSaveInfo.Margin = new System.Windows.Forms.Padding(4);
            this.buttonSaveInfo.Name = "buttonSaveInfo";
            this.buttonSaveInfo.Size = new System.Drawing.Size(292, 46);
            this.buttonSaveInfo.TabIndex = 0;
            this.buttonSaveInfo.Text = "Сохранить";
            this.buttonSaveInfo.UseVisualStyleBackColor = true;
            this.buttonSaveInfo.Click += new System.EventHandler(this.buttonSaveInfo_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 160);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(732, 26);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(577, 21);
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
            this.saveFileDialog1.DefaultExt = "csv";
            this.saveFileDialog1.FileName = "Значения параметров";
            this.saveFileDialog1.Filter = "Текст в UTF-8 (CSV)|*.csv|Текст в ANSI (CSV)|*.csv";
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
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 17);
            this.label1.TabIndex = 3;
            this.label1.Text = "Всего параметров: ";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(431, 12);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(292, 21);
            this.checkBox1.TabIndex = 4;
            this.checkBox1.Text = "Обновить значения перед сохранением";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Location = new System.Drawing.Point(154, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 22);
            this.label2.TabIndex = 5;
            this.label2.Text = "-";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // checkBox_AddDeviceInfo
            // 
            this.checkBox_AddDeviceInfo.AutoSize = true;
            this.checkBox_AddDeviceInfo.Location = new System.Drawing.Point(15, 76);
            this.checkBox_AddDeviceInfo.Name = "checkBox_AddDeviceInfo";
            this.checkBox_AddDeviceInfo.Size = new System.Drawing.Size(279, 21);
            this.checkBox_AddDeviceInfo.TabIndex = 6;
            this.checkBox_AddDeviceInfo.Text = "Добавить в файл сведения о приборе";
            this.checkBox_AddDeviceInfo.UseVisualStyleBackColor = true;
            // 
            // checkBox_AddHashForValues
            // 
            this.checkBox_AddHashForValues.AutoSize = true;
            this.checkBox_AddHashForValues.Location = new System.Drawing.Point(15, 119);
            this.checkBox_AddHashForValues.Name = "checkBox_AddHashForValues";
            this.checkBox_AddHashForValues.Size = new System.Drawing.Size(347, 21);
            this.checkBox_AddHashForValues.TabIndex = 6;
            this.checkBox_AddHashForValues.Text = "Добавить в файл хэш-код значений параметров";
            this.checkBox_AddHashForValues.UseVisualStyleBackColor = true;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FormLoadSaveDeviceValues_v2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(732, 186);
            this.Controls.Add(this.checkBox_AddHashForValues);
            this.Controls.Add(this.checkBox_AddDeviceInfo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonSaveInfo);
            this.Controls.Add(this.statusStrip1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximumSize = new System.Drawing.Size(748, 220);
            this.MinimumSize = new System.Drawing.Size(748, 220);
            this.Name = "FormLoadSaveDeviceValues_v2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Сохранение настроек прибора в файл";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLoadSaveDeviceValues_v2_FormClosing);
            this.Load += new System.EventHandler(this.Form_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.Button buttonSaveInfo;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBox_AddDeviceInfo;
        private System.Windows.Forms.CheckBox checkBox_AddHashForValues;
        private System.Windows.Forms.Timer timer1;
    }
}
