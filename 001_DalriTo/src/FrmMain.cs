using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DalriTo
{
    //#####################################################################
    // 숨김 호스트 폼 : 설정된 포트마다 CtlSerialSniffing 하나
    //#####################################################################
    public class FrmMain : Form
    {
        List<CtlSerialSniffing> m_lstSniffing = new List<CtlSerialSniffing>();

        public FrmMain()
        {
            this.Name = "FrmMain";
            this.Text = "DalriTo";
            this.ShowInTaskbar = false;
            this.FormClosing += new FormClosingEventHandler(this.FrmMain_FormClosing);

            // 실행 중에 만료일자가 지나면 종료 (1시간마다 확인)
            Timer tmrExpire = new Timer() { Interval = 3600 * 1000, Enabled = true };
            // This is the WinForms timer, so it ticks on the UI thread. Close here runs
            // FormClosing and SniffingStop, and 3600 * 1000 ms is one hour.
            tmrExpire.Tick += (s, e) =>
            {
                if (Program.IsExpired())
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "Sniffer Date [{0}] has passed : exit", ClsConfig.m_sSnifferDate);
                    Close();
                }
            };
        }

        /// <summary>
        /// Ports of the loaded config, "COMn" -> device name (BralaRel stores bare port numbers).
        /// A port used by two devices is sniffed once.
        /// </summary>
        public static SortedList GetSniffPortList()
        {
            SortedList oPortList = new SortedList();
            // Each row holds port, enabled flag and device name. The reader and the CAT are always
            // sniffed; the serial barcode only when the USB barcode is not selected.
            string[,] arrPort = {
                { ClsConfig.m_sReader_Port,    "Y",                                     "READER" },
                { ClsConfig.m_sNFCDongle_Port, ClsConfig.m_sNFCDongle_YN,               "NFC" },
                { ClsConfig.m_sSign_Port,      ClsConfig.m_sSign_YN,                    "SIGNPAD" },
                { ClsConfig.m_SerialBar_Port,  (ClsConfig.m_USBBar_YN == "Y") ? "N" : "Y", "BARCODE" },
                { ClsConfig.m_Cat_Port,        "Y",                                     "CAT" } };

            for (int i = 0; i < arrPort.GetLength(0); i++)
            {
                string strPort = "COM" + arrPort[i, 0];
                // A blank or non-numeric port is skipped. On a duplicate the earlier row keeps its
                // name, e.g. READER over CAT on the same port.
                if (arrPort[i, 1] == "Y" && ClsString.CheckNumber(arrPort[i, 0]) && !oPortList.Contains(strPort))
                {
                    oPortList.Add(strPort, arrPort[i, 2]);
                }
            }
            return oPortList;
        }

        public void SniffingStart()
        {
            foreach (DictionaryEntry de in GetSniffPortList())
            {
                CtlSerialSniffing ctl = new CtlSerialSniffing((string)de.Value, (string)de.Key);
                // Controls.Add ties the control to the form's disposal; SniffingStop walks
                // m_lstSniffing.
                this.Controls.Add(ctl);
                m_lstSniffing.Add(ctl);
                ctl.SniffingStart();
            }
        }

        public void SniffingStop()
        {
            foreach (CtlSerialSniffing ctl in m_lstSniffing)
            {
                ctl.SniffingStop();
            }
            ClsLog.End();
        }

        // Hidden: the window gets its handle, so that the close message reaches it, but is never shown.
        protected override void SetVisibleCore(bool value)
        {
            // Application.Run shows the form, which lands here. Sniffing starts on that first call
            // only, because later calls find the handle already created.
            if (!IsHandleCreated)
            {
                CreateHandle();
                SniffingStart();
            }
            base.SetVisibleCore(false);
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            SniffingStop();
        }
    }
}
