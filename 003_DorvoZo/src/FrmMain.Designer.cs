namespace DorvoZo
{
    partial class FrmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.cPrgBarTotal = new System.Windows.Forms.ProgressBar();
            this.cPrgBarSingle = new System.Windows.Forms.ProgressBar();
            this.lblDnSpeed = new System.Windows.Forms.Label();
            this.txt_info = new System.Windows.Forms.TextBox();
            this.lb_Timer = new System.Windows.Forms.Label();
            this.lb_Cancel = new System.Windows.Forms.Label();
            this.lb_ver = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cPrgBarTotal
            // 
            this.cPrgBarTotal.BackColor = System.Drawing.Color.White;
            this.cPrgBarTotal.Location = new System.Drawing.Point(82, 131);
            this.cPrgBarTotal.Margin = new System.Windows.Forms.Padding(4);
            this.cPrgBarTotal.Name = "cPrgBarTotal";
            this.cPrgBarTotal.Size = new System.Drawing.Size(285, 17);
            this.cPrgBarTotal.TabIndex = 0;
            this.cPrgBarTotal.Value = 30;
            // 
            // cPrgBarSingle
            // 
            this.cPrgBarSingle.Location = new System.Drawing.Point(81, 182);
            this.cPrgBarSingle.Margin = new System.Windows.Forms.Padding(4);
            this.cPrgBarSingle.Name = "cPrgBarSingle";
            this.cPrgBarSingle.Size = new System.Drawing.Size(286, 16);
            this.cPrgBarSingle.TabIndex = 1;
            this.cPrgBarSingle.Value = 50;
            // 
            // lblDnSpeed
            // 
            this.lblDnSpeed.BackColor = System.Drawing.Color.Transparent;
            this.lblDnSpeed.Font = new System.Drawing.Font("맑은 고딕", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lblDnSpeed.Location = new System.Drawing.Point(169, 112);
            this.lblDnSpeed.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblDnSpeed.Name = "lblDnSpeed";
            this.lblDnSpeed.Size = new System.Drawing.Size(200, 17);
            this.lblDnSpeed.TabIndex = 2;
            this.lblDnSpeed.Text = "123,456 KB/Sec";
            this.lblDnSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txt_info
            // 
            this.txt_info.BackColor = System.Drawing.SystemColors.Window;
            this.txt_info.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txt_info.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.txt_info.Location = new System.Drawing.Point(81, 202);
            this.txt_info.Multiline = true;
            this.txt_info.Name = "txt_info";
            this.txt_info.ReadOnly = true;
            this.txt_info.Size = new System.Drawing.Size(286, 46);
            this.txt_info.TabIndex = 4;
            this.txt_info.TabStop = false;
            this.txt_info.Text = "변경사항을 검색중입니다.";
            // 
            // lb_Timer
            // 
            this.lb_Timer.BackColor = System.Drawing.Color.Transparent;
            this.lb_Timer.Font = new System.Drawing.Font("맑은 고딕", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_Timer.Location = new System.Drawing.Point(372, 183);
            this.lb_Timer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_Timer.Name = "lb_Timer";
            this.lb_Timer.Size = new System.Drawing.Size(32, 17);
            this.lb_Timer.TabIndex = 5;
            this.lb_Timer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lb_Timer.Visible = false;
            // 
            // lb_Cancel
            // 
            this.lb_Cancel.BackColor = System.Drawing.Color.Transparent;
            this.lb_Cancel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lb_Cancel.Font = new System.Drawing.Font("맑은 고딕", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_Cancel.Location = new System.Drawing.Point(372, 182);
            this.lb_Cancel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_Cancel.Name = "lb_Cancel";
            this.lb_Cancel.Size = new System.Drawing.Size(32, 17);
            this.lb_Cancel.TabIndex = 6;
            this.lb_Cancel.Text = "취소";
            this.lb_Cancel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lb_Cancel.Visible = false;
            this.lb_Cancel.Click += new System.EventHandler(this.lb_Cancel_Click);
            // 
            // lb_ver
            // 
            this.lb_ver.BackColor = System.Drawing.Color.Transparent;
            this.lb_ver.Font = new System.Drawing.Font("맑은 고딕", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_ver.Location = new System.Drawing.Point(369, 240);
            this.lb_ver.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_ver.Name = "lb_ver";
            this.lb_ver.Size = new System.Drawing.Size(53, 19);
            this.lb_ver.TabIndex = 7;
            this.lb_ver.Text = "v1.0.0.0";
            this.lb_ver.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FrmMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = global::DorvoZo.Properties.Resources.pop_update_bg;
            this.ClientSize = new System.Drawing.Size(420, 260);
            this.ControlBox = false;
            this.Controls.Add(this.lb_ver);
            this.Controls.Add(this.lb_Cancel);
            this.Controls.Add(this.lb_Timer);
            this.Controls.Add(this.txt_info);
            this.Controls.Add(this.lblDnSpeed);
            this.Controls.Add(this.cPrgBarSingle);
            this.Controls.Add(this.cPrgBarTotal);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BralaRel";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmMain_FormClosed);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.Shown += new System.EventHandler(this.FrmMain_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ProgressBar cPrgBarTotal;
        private System.Windows.Forms.ProgressBar cPrgBarSingle;
        private System.Windows.Forms.Label lblDnSpeed;
        private System.Windows.Forms.TextBox txt_info;
        private System.Windows.Forms.Label lb_Timer;
        private System.Windows.Forms.Label lb_Cancel;
        private System.Windows.Forms.Label lb_ver;
    }
}
