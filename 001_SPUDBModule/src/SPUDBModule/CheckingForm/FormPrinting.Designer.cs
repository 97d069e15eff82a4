namespace SPUDBModule.CheckingForm
{
    partial class FormPrinting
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
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonPrintUni = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton_PrintWin = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.comboBoxPrinters = new System.Windows.Forms.ComboBox();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPrintUni
            // 
            this.buttonPrintUni.Location = new System.Drawing.Point( 683, 88 );
            this.buttonPrintUni.Name = "buttonPrintUni";
            this.buttonPrintUni.Size = new System.Drawing.Size( 166, 73 );
            this.buttonPrintUni.TabIndex = 8;
            this.buttonPrintUni.Text = "Печать";
            this.buttonPrintUni.UseVisualStyleBackColor = true;
            this.buttonPrintUni.Click += new System.EventHandler( this.buttonPrintUni_Click );
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point( 416, 59 );
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size( 182, 24 );
            this.label14.TabIndex = 7;
            this.label14.Text = "Формат бумаги: А4";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point( 12, 112 );
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size( 88, 24 );
            this.label20.TabIndex = 5;
            this.label20.Text = "Принтер";
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point( 12, 9 );
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size( 326, 28 );
            this.radioButton1.TabIndex = 9;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Печать на встроенном принтере";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler( this.radioButton_PrintWin_CheckedChanged );
            // 
            // radioButton_PrintWin
            // 
            this.radioButton_PrintWin.AutoSize = true;
            this.radioButton_PrintWin.Location = new System.Drawing.Point( 12, 55 );
            this.radioButton_PrintWin.Name = "radioButton_PrintWin";
            this.radioButton_PrintWin.Size = new System.Drawing.Size( 298, 28 );
            this.radioButton_PrintWin.TabIndex = 9;
            this.radioButton_PrintWin.Text = "Печать на внешнем принтере";
            this.radioButton_PrintWin.UseVisualStyleBackColor = true;
            this.radioButton_PrintWin.CheckedChanged += new System.EventHandler( this.radioButton_PrintWin_CheckedChanged );
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point( 683, 9 );
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size( 166, 73 );
            this.button1.TabIndex = 8;
            this.button1.Text = "Закрыть";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler( this.button1_Click );
            // 
            // statusStrip1
            // 
            this.statusStrip1.Font = new System.Drawing.Font( "Segoe UI", 14F );
            this.statusStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1} );
            this.statusStrip1.Location = new System.Drawing.Point( 0, 176 );
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size( 866, 39 );
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 10;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.AutoSize = false;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size( 718, 34 );
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size( 100, 16 );
            this.toolStripProgressBar1.Visible = false;
            // 
            // printDocument1
            // 
            this.printDocument1.BeginPrint += new System.Drawing.Printing.PrintEventHandler( this.printDocument1_BeginPrint );
            this.printDocument1.EndPrint += new System.Drawing.Printing.PrintEventHandler( this.printDocument1_EndPrint );
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler( this.printDocument1_PrintPage );
            // 
            // comboBoxPrinters
            // 
            this.comboBoxPrinters.FormattingEnabled = true;
            this.comboBoxPrinters.Location = new System.Drawing.Point( 235, 109 );
            this.comboBoxPrinters.Name = "comboBoxPrinters";
            this.comboBoxPrinters.Size = new System.Drawing.Size( 424, 32 );
            this.comboBoxPrinters.TabIndex = 6;
            this.comboBoxPrinters.Text = "Выберите принтер";
            this.comboBoxPrinters.DropDown += new System.EventHandler( this.comboBoxPrinters_DropDown );
            this.comboBoxPrinters.SelectedIndexChanged += new System.EventHandler( this.comboBoxPrinters_SelectedIndexChanged );
            // 
            // FormPrinting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 11F, 24F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 866, 215 );
            this.Controls.Add( this.statusStrip1 );
            this.Controls.Add( this.radioButton_PrintWin );
            this.Controls.Add( this.radioButton1 );
            this.Controls.Add( this.button1 );
            this.Controls.Add( this.buttonPrintUni );
            this.Controls.Add( this.label14 );
            this.Controls.Add( this.comboBoxPrinters );
            this.Controls.Add( this.label20 );
            this.Font = new System.Drawing.Font( "Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( byte ) ( 204 ) ) );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding( 6 );
            this.Name = "FormPrinting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Печать протокола поверки";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.FormPrinting_FormClosing );
            this.Load += new System.EventHandler( this.FormPrinting_Load );
            this.statusStrip1.ResumeLayout( false );
            this.statusStrip1.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonPrintUni;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton_PrintWin;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private System.Windows.Forms.ComboBox comboBoxPrinters;
    }
}
