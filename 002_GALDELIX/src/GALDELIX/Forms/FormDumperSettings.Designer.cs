using System;

namespace GALDELIX.Forms
{
    partial class FormDumperSettings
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button2 = new System.Windows.Forms.Button();
            this.buttonSelectFile = new System.Windows.Forms.Button();
            this.checkBox_CompressFiles = new System.Windows.Forms.CheckBox();
            this.radioButton_Directory = new System.Windows.Forms.RadioButton();
            this.radioButton_File = new System.Windows.Forms.RadioButton();
            this.radioButton_Table = new System.Windows.Forms.RadioButton();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.radioButton_StartInTime = new System.Windows.Forms.RadioButton();
            this.radioButton_StartManual = new System.Windows.Forms.RadioButton();
            this.radioButton_StartByTimer = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDown_Hours = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDown_Minutes = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_Period = new System.Windows.Forms.NumericUpDown();
            this.button_OK = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Hours)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Minutes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Period)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.buttonSelectFile);
            this.groupBox1.Controls.Add(this.checkBox_CompressFiles);
            this.groupBox1.Controls.Add(this.radioButton_Directory);
            this.groupBox1.Controls.Add(this.radioButton_File);
            this.groupBox1.Controls.Add(this.radioButton_Table);
            this.groupBox1.Location = new System.Drawing.Point(13, 169);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox1.Size = new System.Drawing.Size(299, 278);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Контейнер данных";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(234, 155);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(55, 52);
            this.button2.TabIndex = 2;
            this.button2.Text = "...";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // buttonSelectFile
            // 
            this.buttonSelectFile.Location = new System.Drawing.Point(234, 91);
            this.buttonSelectFile.Name = "buttonSelectFile";
            this.buttonSelectFile.Size = new System.Drawing.Size(55, 52);
            this.buttonSelectFile.TabIndex = 2;
            this.buttonSelectFile.Text = "...";
            this.buttonSelectFile.UseVisualStyleBackColor = true;
            this.buttonSelectFile.Click += new System.EventHandler(this.buttonSelectFile_Click);
            // 
            // checkBox_CompressFiles
            // 
            this.checkBox_CompressFiles.Location = new System.Drawing.Point(8, 224);
            this.checkBox_CompressFiles.Name = "checkBox_CompressFiles";
            this.checkBox_CompressFiles.Size = new System.Drawing.Size(219, 38);
            this.checkBox_CompressFiles.TabIndex = 1;
            this.checkBox_CompressFiles.Text = "Сжимать файлы";
            this.checkBox_CompressFiles.UseVisualStyleBackColor = true;
            // 
            // radioButton_Directory
            // 
            this.radioButton_Directory.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_Directory.Location = new System.Drawing.Point(8, 153);
            this.radioButton_Directory.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton_Directory.Name = "radioButton_Directory";
            this.radioButton_Directory.Size = new System.Drawing.Size(219, 52);
            this.radioButton_Directory.TabIndex = 0;
            this.radioButton_Directory.TabStop = true;
            this.radioButton_Directory.Text = "Каталог";
            this.radioButton_Directory.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton_Directory.UseVisualStyleBackColor = true;
            this.radioButton_Directory.CheckedChanged += new System.EventHandler(this.radioButton_Targets_CheckedChanged);
            // 
            // radioButton_File
            // 
            this.radioButton_File.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_File.Location = new System.Drawing.Point(8, 91);
            this.radioButton_File.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton_File.Name = "radioButton_File";
            this.radioButton_File.Size = new System.Drawing.Size(219, 52);
            this.radioButton_File.TabIndex = 0;
            this.radioButton_File.TabStop = true;
            this.radioButton_File.Text = "Файл\r\n";
            this.radioButton_File.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton_File.UseVisualStyleBackColor = true;
            this.radioButton_File.CheckedChanged += new System.EventHandler(this.radioButton_Targets_CheckedChanged);
            // 
            // radioButton_Table
            // 
            this.radioButton_Table.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_Table.Location = new System.Drawing.Point(8, 29);
            this.radioButton_Table.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton_Table.Name = "radioButton_Table";
            this.radioButton_Table.Size = new System.Drawing.Size(281, 52);
            this.radioButton_Table.TabIndex = 0;
            this.radioButton_Table.TabStop = true;
            this.radioButton_Table.Text = "Таблица";
            this.radioButton_Table.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton_Table.UseVisualStyleBackColor = true;
            this.radioButton_Table.CheckedChanged += new System.EventHandler(this.radioButton_Targets_CheckedChanged);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "Файл CSV (UTF-8)|*.csv|Файл TXT (UTF-8)|*.txt";
            this.saveFileDialog1.SupportMultiDottedExtensions = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.dateTimePicker1);
            this.groupBox2.Controls.Add(this.radioButton_StartInTime);
            this.groupBox2.Controls.Add(this.radioButton_StartManual);
            this.groupBox2.Controls.Add(this.radioButton_StartByTimer);
            this.groupBox2.Location = new System.Drawing.Point(319, 169);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(236, 207);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Запуск записи данных";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 148);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 20);
            this.label4.TabIndex = 2;
            this.label4.Text = "Начать в";
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.CustomFormat = "yyyy.MM.dd HH:mm:ss";
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new System.Drawing.Point(7, 172);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(219, 26);
            this.dateTimePicker1.TabIndex = 1;
            // 
            // radioButton_StartInTime
            // 
            this.radioButton_StartInTime.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_StartInTime.Location = new System.Drawing.Point(7, 91);
            this.radioButton_StartInTime.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton_StartInTime.Name = "radioButton_StartInTime";
            this.radioButton_StartInTime.Size = new System.Drawing.Size(219, 52);
            this.radioButton_StartInTime.TabIndex = 0;
            this.radioButton_StartInTime.TabStop = true;
            this.radioButton_StartInTime.Text = "В заданное время";
            this.radioButton_StartInTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton_StartInTime.UseVisualStyleBackColor = true;
            this.radioButton_StartInTime.CheckedChanged += new System.EventHandler(this.radioButton_StartMode_CheckedChanged);
            // 
            // radioButton_StartManual
            // 
            this.radioButton_StartManual.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_StartManual.Location = new System.Drawing.Point(7, 29);
            this.radioButton_StartManual.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton_StartManual.Name = "radioButton_StartManual";
            this.radioButton_StartManual.Size = new System.Drawing.Size(219, 52);
            this.radioButton_StartManual.TabIndex = 0;
            this.radioButton_StartManual.TabStop = true;
            this.radioButton_StartManual.Text = "Вручную (Кнопка ПУСК)";
            this.radioButton_StartManual.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton_StartManual.UseVisualStyleBackColor = true;
            this.radioButton_StartManual.CheckedChanged += new System.EventHandler(this.radioButton_StartMode_CheckedChanged);
            // 
            // radioButton_StartByTimer
            // 
            this.radioButton_StartByTimer.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton_StartByTimer.Enabled = false;
            this.radioButton_StartByTimer.Location = new System.Drawing.Point(7, 72);
            this.radioButton_StartByTimer.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton_StartByTimer.Name = "radioButton_StartByTimer";
            this.radioButton_StartByTimer.Size = new System.Drawing.Size(219, 52);
            this.radioButton_StartByTimer.TabIndex = 0;
            this.radioButton_StartByTimer.TabStop = true;
            this.radioButton_StartByTimer.Text = "По таймеру";
            this.radioButton_StartByTimer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton_StartByTimer.UseVisualStyleBackColor = true;
            this.radioButton_StartByTimer.Visible = false;
            this.radioButton_StartByTimer.CheckedChanged += new System.EventHandler(this.radioButton_StartMode_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(376, 108);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(22, 20);
            this.label2.TabIndex = 3;
            this.label2.Text = "ч.";
            // 
            // numericUpDown_Hours
            // 
            this.numericUpDown_Hours.Location = new System.Drawing.Point(306, 105);
            this.numericUpDown_Hours.Maximum = new decimal(new int[] {
            95,
            0,
            0,
            0});
            this.numericUpDown_Hours.Name = "numericUpDown_Hours";
            this.numericUpDown_Hours.Size = new System.Drawing.Size(64, 26);
            this.numericUpDown_Hours.TabIndex = 4;
            this.numericUpDown_Hours.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_Hours.ValueChanged += new System.EventHandler(this.numericUpDown_Hours_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(302, 44);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(158, 20);
            this.label1.TabIndex = 6;
            this.label1.Text = "Период опроса, сек";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(466, 108);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 20);
            this.label3.TabIndex = 3;
            this.label3.Text = "мин.";
            // 
            // numericUpDown_Minutes
            // 
            this.numericUpDown_Minutes.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown_Minutes.Location = new System.Drawing.Point(413, 106);
            this.numericUpDown_Minutes.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.numericUpDown_Minutes.Name = "numericUpDown_Minutes";
            this.numericUpDown_Minutes.Size = new System.Drawing.Size(47, 26);
            this.numericUpDown_Minutes.TabIndex = 4;
            this.numericUpDown_Minutes.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_Minutes.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown_Minutes.ValueChanged += new System.EventHandler(this.numericUpDown_Minutes_ValueChanged);
            // 
            // numericUpDown_Period
            // 
            this.numericUpDown_Period.DecimalPlaces = 1;
            this.numericUpDown_Period.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_Period.Location = new System.Drawing.Point(466, 42);
            this.numericUpDown_Period.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            65536});
            this.numericUpDown_Period.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_Period.Name = "numericUpDown_Period";
            this.numericUpDown_Period.Size = new System.Drawing.Size(56, 26);
            this.numericUpDown_Period.TabIndex = 4;
            this.numericUpDown_Period.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numericUpDown_Period.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown_Period.ValueChanged += new System.EventHandler(this.numericUpDown_Period_ValueChanged);
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(319, 382);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(236, 65);
            this.button_OK.TabIndex = 7;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioButton2);
            this.groupBox3.Controls.Add(this.radioButton1);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.numericUpDown_Period);
            this.groupBox3.Controls.Add(this.numericUpDown_Hours);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.numericUpDown_Minutes);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Location = new System.Drawing.Point(13, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(542, 151);
            this.groupBox3.TabIndex = 8;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Продолжительность записи и период опроса";
            // 
            // radioButton2
            // 
            this.radioButton2.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton2.Location = new System.Drawing.Point(7, 91);
            this.radioButton2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(271, 52);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "Заданное время";
            this.radioButton2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton1
            // 
            this.radioButton1.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButton1.Location = new System.Drawing.Point(7, 29);
            this.radioButton1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(271, 52);
            this.radioButton1.TabIndex = 1;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Непрерывно\r\n(останов вручную)\r\n";
            this.radioButton1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // FormDumperSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 455);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDumperSettings";
            this.ShowInTaskbar = false;
            this.Text = "Настройка регистратора";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDumperSettings_FormClosing);
            this.Load += new System.EventHandler(this.FormDumperSettings_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Hours)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Minutes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Period)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButton_Directory;
        private System.Windows.Forms.RadioButton radioButton_File;
        private System.Windows.Forms.RadioButton radioButton_Table;
        private System.Windows.Forms.CheckBox checkBox_CompressFiles;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButton_StartManual;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.RadioButton radioButton_StartInTime;
        private System.Windows.Forms.RadioButton radioButton_StartByTimer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDown_Hours;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDown_Minutes;
        private System.Windows.Forms.NumericUpDown numericUpDown_Period;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button buttonSelectFile;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton1;


    }
}
