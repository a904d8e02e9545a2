using System;
using System.Windows.Forms;
using System.Drawing;

namespace RallaRel
{
    partial class FrmMain : Form {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.probarLogMail = new System.Windows.Forms.ProgressBar();
            this.lbStatus = new System.Windows.Forms.Label();
            this.lbProgress = new System.Windows.Forms.Label();
            this.lb_Timer = new System.Windows.Forms.Label();
            this.SuspendLayout();
			
            this.probarLogMail.ForeColor = System.Drawing.Color.LimeGreen;
            this.probarLogMail.Location = new System.Drawing.Point(15, 120);
            this.probarLogMail.Name = "probarLogMail";
            this.probarLogMail.Size = new System.Drawing.Size(350, 23);
            this.probarLogMail.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.probarLogMail.TabIndex = 0;
			
            this.lbStatus.AutoSize = true;
            this.lbStatus.BackColor = System.Drawing.Color.Gainsboro;
            this.lbStatus.Font = new System.Drawing.Font("돋움체", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lbStatus.Location = new System.Drawing.Point(12, 156);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(183, 16);
            this.lbStatus.TabIndex = 2;
            this.lbStatus.Text = "장애접수를 시작합니다.";
            this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			
            this.lbProgress.AutoSize = true;
            this.lbProgress.BackColor = System.Drawing.Color.Gainsboro;
            this.lbProgress.Font = new System.Drawing.Font("돋움체", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lbProgress.Location = new System.Drawing.Point(326, 101);
            this.lbProgress.Name = "lbProgress";
            this.lbProgress.Size = new System.Drawing.Size(39, 16);
            this.lbProgress.TabIndex = 3;
            this.lbProgress.Text = "  0%";
			
			this.lb_Timer.AutoSize = true;
			this.lb_Timer.BackColor = System.Drawing.Color.Gainsboro ;
            this.lb_Timer.Font = new System.Drawing.Font("돋움체", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lb_Timer.Location = new System.Drawing.Point(342, 156);
			this.lb_Timer.Name = "lb_Timer";
			this.lb_Timer.Size = new System.Drawing.Size(23, 16);
			this.lb_Timer.TabIndex = 4;
			this.lb_Timer.Text = "60";
            this.lb_Timer.Visible = false;
			
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::RallaRel.Properties.Resources.failreceipt;
            this.ClientSize = new System.Drawing.Size(384, 191);
            this.Controls.Add(this.lb_Timer);
            this.Controls.Add(this.lbProgress);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.probarLogMail);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BralaRel 프로세스";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.Shown += new System.EventHandler(this.FrmMain_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ProgressBar probarLogMail;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Label lbProgress;
        private bool Minimized = true;
        private Label lb_Timer;
    }
}
