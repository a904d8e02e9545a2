namespace DalriTo
{
    partial class CtlSerialSniffing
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlSerialSniffing));
            this.axSerialPortMonitorAx1 = new AxspsnifferLib.AxSerialPortMonitorAx();
            ((System.ComponentModel.ISupportInitialize)(this.axSerialPortMonitorAx1)).BeginInit();
            this.SuspendLayout();
            // 
            // axSerialPortMonitorAx1
            // 
            this.axSerialPortMonitorAx1.Enabled = true;
            this.axSerialPortMonitorAx1.Location = new System.Drawing.Point(38, 22);
            this.axSerialPortMonitorAx1.Name = "axSerialPortMonitorAx1";
            this.axSerialPortMonitorAx1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axSerialPortMonitorAx1.OcxState")));
            this.axSerialPortMonitorAx1.Size = new System.Drawing.Size(32, 32);
            this.axSerialPortMonitorAx1.TabIndex = 0;
            this.axSerialPortMonitorAx1.OnOpenClose += new AxspsnifferLib._ISerialPortMonitorAxEvents_OnOpenCloseEventHandler(this.OnOpenClose);
            this.axSerialPortMonitorAx1.OnRead += new AxspsnifferLib._ISerialPortMonitorAxEvents_OnReadEventHandler(this.OnRead);
            this.axSerialPortMonitorAx1.OnWrite += new AxspsnifferLib._ISerialPortMonitorAxEvents_OnWriteEventHandler(this.OnWrite);
            // 
            // CtlSerialSniffing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.axSerialPortMonitorAx1);
            this.Name = "CtlSerialSniffing";
            ((System.ComponentModel.ISupportInitialize)(this.axSerialPortMonitorAx1)).EndInit();
            this.ResumeLayout(false);

        }

        private AxspsnifferLib.AxSerialPortMonitorAx axSerialPortMonitorAx1;
    }
}
