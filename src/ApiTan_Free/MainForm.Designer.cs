namespace ApiTan_Free
{
    partial class MainForm
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.CheckBox chkCSVSave;
        private System.Windows.Forms.PictureBox pbxSummary;
        private System.Windows.Forms.Label lblShiftPixels;
        private System.Windows.Forms.NumericUpDown nudShiftPixels;
        private System.Windows.Forms.PictureBox pbxApitanSeal_1024;
        private System.Windows.Forms.Label lblSeal;
        private System.Windows.Forms.RadioButton radSealTL;
        private System.Windows.Forms.GroupBox gbxSeal;
        private System.Windows.Forms.RadioButton radSealBR;
        private System.Windows.Forms.RadioButton radSealTR;
        private System.Windows.Forms.RadioButton radSealBL;
        private System.Windows.Forms.Timer tmrDisp;
        private System.Windows.Forms.TextBox tbxMessage;
        private System.ComponentModel.BackgroundWorker bkgMain;
        private System.Windows.Forms.PictureBox pbxApitanSeal_330;







        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージリソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.chkCSVSave = new System.Windows.Forms.CheckBox();
            this.lblShiftPixels = new System.Windows.Forms.Label();
            this.nudShiftPixels = new System.Windows.Forms.NumericUpDown();
            this.lblSeal = new System.Windows.Forms.Label();
            this.radSealTL = new System.Windows.Forms.RadioButton();
            this.gbxSeal = new System.Windows.Forms.GroupBox();
            this.radSealBR = new System.Windows.Forms.RadioButton();
            this.radSealTR = new System.Windows.Forms.RadioButton();
            this.radSealBL = new System.Windows.Forms.RadioButton();
            this.tmrDisp = new System.Windows.Forms.Timer(this.components);
            this.tbxMessage = new System.Windows.Forms.TextBox();
            this.bkgMain = new System.ComponentModel.BackgroundWorker();
            this.pbxApitanSeal_1024 = new System.Windows.Forms.PictureBox();
            this.pbxApitanSeal_330 = new System.Windows.Forms.PictureBox();
            this.pbxSummary = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.nudShiftPixels)).BeginInit();
            this.gbxSeal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxApitanSeal_1024)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxApitanSeal_330)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxSummary)).BeginInit();
            this.SuspendLayout();
            // 
            // chkCSVSave
            // 
            this.chkCSVSave.AutoSize = true;
            this.chkCSVSave.Location = new System.Drawing.Point(12, 12);
            this.chkCSVSave.Name = "chkCSVSave";
            this.chkCSVSave.Size = new System.Drawing.Size(221, 16);
            this.chkCSVSave.TabIndex = 0;
            this.chkCSVSave.Text = "LM,BRファイルを保存する(画角は未設定)";
            this.chkCSVSave.UseVisualStyleBackColor = true;
            this.chkCSVSave.Visible = false;
            // 
            // lblShiftPixels
            // 
            this.lblShiftPixels.AutoSize = true;
            this.lblShiftPixels.Location = new System.Drawing.Point(12, 31);
            this.lblShiftPixels.Name = "lblShiftPixels";
            this.lblShiftPixels.Size = new System.Drawing.Size(136, 12);
            this.lblShiftPixels.TabIndex = 3;
            this.lblShiftPixels.Text = "センターからのずれ量(Pixel)";
            this.lblShiftPixels.Visible = false;
            // 
            // nudShiftPixels
            // 
            this.nudShiftPixels.Location = new System.Drawing.Point(154, 29);
            this.nudShiftPixels.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudShiftPixels.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.nudShiftPixels.Name = "nudShiftPixels";
            this.nudShiftPixels.Size = new System.Drawing.Size(79, 19);
            this.nudShiftPixels.TabIndex = 1;
            this.nudShiftPixels.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudShiftPixels.Visible = false;
            // 
            // lblSeal
            // 
            this.lblSeal.AutoSize = true;
            this.lblSeal.Location = new System.Drawing.Point(243, 13);
            this.lblSeal.Name = "lblSeal";
            this.lblSeal.Size = new System.Drawing.Size(59, 12);
            this.lblSeal.TabIndex = 6;
            this.lblSeal.Text = "シール位置";
            this.lblSeal.Visible = false;
            // 
            // radSealTL
            // 
            this.radSealTL.AutoSize = true;
            this.radSealTL.Location = new System.Drawing.Point(6, 11);
            this.radSealTL.Name = "radSealTL";
            this.radSealTL.Size = new System.Drawing.Size(14, 13);
            this.radSealTL.TabIndex = 7;
            this.radSealTL.UseVisualStyleBackColor = true;
            this.radSealTL.CheckedChanged += new System.EventHandler(this.radSealTL_CheckedChanged);
            // 
            // gbxSeal
            // 
            this.gbxSeal.Controls.Add(this.radSealBR);
            this.gbxSeal.Controls.Add(this.radSealTR);
            this.gbxSeal.Controls.Add(this.radSealBL);
            this.gbxSeal.Controls.Add(this.radSealTL);
            this.gbxSeal.Location = new System.Drawing.Point(308, 3);
            this.gbxSeal.Name = "gbxSeal";
            this.gbxSeal.Size = new System.Drawing.Size(43, 49);
            this.gbxSeal.TabIndex = 8;
            this.gbxSeal.TabStop = false;
            this.gbxSeal.Visible = false;
            // 
            // radSealBR
            // 
            this.radSealBR.AutoSize = true;
            this.radSealBR.Checked = true;
            this.radSealBR.Location = new System.Drawing.Point(25, 30);
            this.radSealBR.Name = "radSealBR";
            this.radSealBR.Size = new System.Drawing.Size(14, 13);
            this.radSealBR.TabIndex = 10;
            this.radSealBR.TabStop = true;
            this.radSealBR.UseVisualStyleBackColor = true;
            this.radSealBR.CheckedChanged += new System.EventHandler(this.radSealBR_CheckedChanged);
            // 
            // radSealTR
            // 
            this.radSealTR.AutoSize = true;
            this.radSealTR.Location = new System.Drawing.Point(25, 11);
            this.radSealTR.Name = "radSealTR";
            this.radSealTR.Size = new System.Drawing.Size(14, 13);
            this.radSealTR.TabIndex = 9;
            this.radSealTR.UseVisualStyleBackColor = true;
            this.radSealTR.CheckedChanged += new System.EventHandler(this.radSealTR_CheckedChanged);
            // 
            // radSealBL
            // 
            this.radSealBL.AutoSize = true;
            this.radSealBL.Location = new System.Drawing.Point(6, 30);
            this.radSealBL.Name = "radSealBL";
            this.radSealBL.Size = new System.Drawing.Size(14, 13);
            this.radSealBL.TabIndex = 8;
            this.radSealBL.UseVisualStyleBackColor = true;
            this.radSealBL.CheckedChanged += new System.EventHandler(this.radSealBL_CheckedChanged);
            // 
            // tmrDisp
            // 
            this.tmrDisp.Enabled = true;
            this.tmrDisp.Interval = 500;
            this.tmrDisp.Tick += new System.EventHandler(this.tmrDisp_Tick);
            // 
            // tbxMessage
            // 
            this.tbxMessage.AllowDrop = true;
            this.tbxMessage.BackColor = System.Drawing.Color.White;
            this.tbxMessage.Location = new System.Drawing.Point(12, 28);
            this.tbxMessage.Multiline = true;
            this.tbxMessage.Name = "tbxMessage";
            this.tbxMessage.ReadOnly = true;
            this.tbxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbxMessage.Size = new System.Drawing.Size(359, 341);
            this.tbxMessage.TabIndex = 9;
            this.tbxMessage.TabStop = false;
            this.tbxMessage.Text = "\r\n\r\n\r\n\r\nここに JPEG画像をドラッグしてください。\r\n\r\n正方形に切り出した \r\n\r\n簡易輝度画像・明るさ画像・一覧画像\r\n\r\nの3枚が出力されます。";
            this.tbxMessage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbxMessage.DragDrop += new System.Windows.Forms.DragEventHandler(this.tbxMessage_DragDrop);
            this.tbxMessage.DragEnter += new System.Windows.Forms.DragEventHandler(this.tbxMessage_DragEnter);
            // 
            // bkgMain
            // 
            this.bkgMain.WorkerReportsProgress = true;
            this.bkgMain.WorkerSupportsCancellation = true;
            this.bkgMain.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bkgMain_DoWork);
            this.bkgMain.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bkgMain_ProgressChanged);
            this.bkgMain.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bkgMain_RunWorkerCompleted);
            // 
            // pbxApitanSeal_1024
            // 
            this.pbxApitanSeal_1024.Image = global::ApiTan_Free.Properties.Resources.apitan_PNG_B__2_;
            this.pbxApitanSeal_1024.Location = new System.Drawing.Point(357, 31);
            this.pbxApitanSeal_1024.Name = "pbxApitanSeal_1024";
            this.pbxApitanSeal_1024.Size = new System.Drawing.Size(26, 19);
            this.pbxApitanSeal_1024.TabIndex = 5;
            this.pbxApitanSeal_1024.TabStop = false;
            this.pbxApitanSeal_1024.Visible = false;
            // 
            // pbxApitanSeal_330
            // 
            this.pbxApitanSeal_330.Image = global::ApiTan_Free.Properties.Resources.apitan_PNG_330__2_;
            this.pbxApitanSeal_330.Location = new System.Drawing.Point(357, 56);
            this.pbxApitanSeal_330.Name = "pbxApitanSeal_330";
            this.pbxApitanSeal_330.Size = new System.Drawing.Size(26, 19);
            this.pbxApitanSeal_330.TabIndex = 10;
            this.pbxApitanSeal_330.TabStop = false;
            this.pbxApitanSeal_330.Visible = false;
            // 
            // pbxSummary
            // 
            this.pbxSummary.Image = global::ApiTan_Free.Properties.Resources.ApitanFigForm;
            this.pbxSummary.Location = new System.Drawing.Point(357, 12);
            this.pbxSummary.Name = "pbxSummary";
            this.pbxSummary.Size = new System.Drawing.Size(26, 16);
            this.pbxSummary.TabIndex = 2;
            this.pbxSummary.TabStop = false;
            this.pbxSummary.Visible = false;
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(383, 381);
            this.Controls.Add(this.tbxMessage);
            this.Controls.Add(this.gbxSeal);
            this.Controls.Add(this.lblSeal);
            this.Controls.Add(this.pbxApitanSeal_1024);
            this.Controls.Add(this.pbxApitanSeal_330);
            this.Controls.Add(this.nudShiftPixels);
            this.Controls.Add(this.lblShiftPixels);
            this.Controls.Add(this.pbxSummary);
            this.Controls.Add(this.chkCSVSave);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "無料版 あぴ探画像ツール";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
            ((System.ComponentModel.ISupportInitialize)(this.nudShiftPixels)).EndInit();
            this.gbxSeal.ResumeLayout(false);
            this.gbxSeal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbxApitanSeal_1024)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxApitanSeal_330)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxSummary)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
