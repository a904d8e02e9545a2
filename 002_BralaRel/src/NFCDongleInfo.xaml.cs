/*
 * Runs an NFC dongle settings page: the user picks or auto-detects a COM port, runs an "A1"
 * integrity check and downloads an encryption key or firmware update over that port. SetSerialPort
 * builds or re-initialises the shared m_clsSerial from the selected port and speed, and every
 * dongle command goes through it. Replies arrive through serial events, which are re-posted onto
 * the UI thread. m_bIntegrity is set only by a successful A1 reply and cleared on port change, and
 * key download reruns the check first while it is false. Auto search sends "A0" to every port,
 * counts pending replies, and acts when the last reply arrives.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using BralaRel.BizPos;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace BralaRel
{
    /// <summary>
    /// NFCDongleInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NFCDongleInfo : Page
    {
        /// <summary>
        /// Supplies the main reader's port, excluded from auto search, the key-download terminal
        /// number, and the settings passed to the firmware update.
        /// </summary>
        Setting m_Setting;
        /// <summary>
        /// Created on the first SetSerialPort call and re-initialised on later calls, so the A1
        /// handler is attached to this one object.
        /// </summary>
        public ClsSerial m_clsSerial = null;
        private AutoPortList m_AutoPortList = null;
        Check m_check = null;
        /// <summary>
        /// Number of A0 replies still outstanding; while above zero a new auto search is refused,
        /// and each reply decrements it.
        /// </summary>
        private int m_nPortListCnt = 0;

        /// <summary>
        /// Keyed by port number without "COM"; each value is [SwVer, ModuleID, SwDate] from a
        /// dongle that answered A0.
        /// </summary>
        private Dictionary<string, string[]> m_dic_port_list = new Dictionary<string, string[]>();

        /// <summary>
        /// True only after an A1 reply with result code "00"; port changes and failed checks reset
        /// it.
        /// </summary>
        public bool m_bIntegrity;

        public string WaitTime { get; set; }


        public NFCDongleInfo(Setting shopInfo)
        {
            InitializeComponent();

            // Makes XAML bindings resolve against this page's own properties, such as WaitTime.
            DataContext = this;
            m_Setting = shopInfo;

            //timeout 숫자만허용
            this.tb_timeout.PreviewTextInput += delegate (object sender, TextCompositionEventArgs e)
            {
                // Marks the input handled when it has any non-digit, so typing "5" reaches the box
                // while "a" or "-" is dropped.
                e.Handled = Regex.IsMatch(e.Text, "[^0-9]");
            };

        }

        /// <summary>
        /// A new port makes the shown dongle data stale, so the fields and m_bIntegrity are cleared
        /// and the next key download checks again.
        /// </summary>
        private void CB_port_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tb_serialNo.Text = "";
            tb_KtcNo.Text = "";
            tb_firmwareVer.Text = "";
            m_bIntegrity = false;
            this.cb_payon.IsChecked = false;
            this.cb_payon.Visibility = Visibility.Hidden;
            this.lb_payon.Visibility = Visibility.Hidden;
        }

        public void Load_Control(ClsSerial p_cls_serial)
        {
            // Runs before the fields are filled, because a selection change clears them.
            SelectPort(p_cls_serial.PortNum.ToString());
            tb_serialNo.Text = p_cls_serial.GetDongleInfo("strModuleID");
            tb_KtcNo.Text = p_cls_serial.GetDongleInfo("strSwVer");
            tb_firmwareVer.Text = p_cls_serial.GetDongleInfo("strSwDate");

            // The PAYON label and checkbox are shown only when Check_PAYON_YN accepts the reported
            // strSwName.
            if (ClsDefine.Check_PAYON_YN(p_cls_serial.GetDongleInfo("strSwName")))
            {
                this.lb_payon.Visibility = Visibility.Visible;
                this.cb_payon.Visibility = Visibility.Visible;
            }
            else
            {
                this.lb_payon.Visibility = Visibility.Hidden;
                this.cb_payon.Visibility = Visibility.Hidden;
            }
        }

        private bool SetSerialPort(string strTitle)
        {
            // "COM3" becomes "3"; no selection or the blank first entry gives "", which the check
            // below rejects unless it converts to a positive number.
            string strPortNo = (cb_port.SelectedItem == null) ? "" : cb_port.SelectedItem.ToString().Replace("COM", "");          
            string strSpeed = tb_speed.Text;
            if (ClsString.NvlToInt32(strPortNo) <= 0)
            { 
                ClsMassge.SendPopup(strTitle, "연결포트가 선택되지 않았습니다.", 0);
                return false;
            }

            // One ClsSerial is kept and re-pointed at the current port and tb_speed value instead
            // of being replaced.
            if(m_clsSerial == null)
                m_clsSerial = new ClsSerial(TYPE_SPEC.NFC, strPortNo , strSpeed);
            else
                m_clsSerial.Init(TYPE_SPEC.NFC, strPortNo, strSpeed);
            return true;
        }

        private void Dongle_CMD_A1(ClsEnum.ENUM_REQ_INFO param_req_info, string strTitle = "무결성 점검")
        {
            if (!SetSerialPort(strTitle))
                return;

            ClsMassge.SendProcMsg("무결성 점검중입니다." + '\r' + '\n' + "잠시만 기다려주세요", 5);
            // The reply arrives later through Event_dongle_result, so the handler is attached only
            // when the send succeeded; otherwise failure is shown at once.
            if(true == ClsBizDongle.Dongle_CMD_A1(m_clsSerial, param_req_info))
                m_clsSerial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A1);
            else
                ClsMassge.SendPopup("무결성 점검", "무결성 점검에 실패 하였습니다.", 0);
        }

        public void Event_Dongle_CMD_A1(object sender, PublisherEventArgs e)
        {
            // Serial events can fire off the UI thread; the call is re-posted to the Dispatcher
            // and this pass returns so controls are touched only there.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new Action(() => { Event_Dongle_CMD_A1(sender, e); }));
                return;
            }

            string strFirmware = "";

            // Closes the progress message opened by Dongle_CMD_A1.
            ClsMassge.EndProcMsg();
            ClsSerial cls_serial = (ClsSerial)sender;

            string sSpecCode = cls_serial.GetRecvData("strSpecCode");
            string resCode = cls_serial.GetRecvData("strResCd");
            // Recovers which request started this check from the saved "strINFO" value, with AUTO
            // as the default.
            ClsEnum.ENUM_REQ_INFO req_info = ClsString.GetValueFromDescription<ClsEnum.ENUM_REQ_INFO>(cls_serial.GetSaveData("strINFO"),ClsEnum.ENUM_REQ_INFO.AUTO);
            if (resCode == "00")
            {
                // CONFIG checks come from key download, so the success popup is skipped and the
                // download continues below.
                if(req_info != ClsEnum.ENUM_REQ_INFO.CONFIG)
                    ClsMassge.SendPopup("무결성 점검", "무결성 점검에 성공 하였습니다.", 0);

                m_bIntegrity = true;
            }
            else
            {
                strFirmware = ClsCode.GetResMsg(resCode, ClsEnum.ENUM_RES_CODE.DONGLE, true);
                ClsMassge.SendPopup("무결성 점검", string.Format("무결성 점검에 실패 하였습니다.\r\n[{0}]", strFirmware), 0);
                m_bIntegrity = false;
            }

            if (sSpecCode == "A1" && resCode == "00")
            {
                Load_Control(cls_serial);
                // Re-raising the click lets a key download that was waiting on the check resume:
                // false flag, CONFIG check, "00" reply, flag true, click, and
                // BTN_keyDownload_Click now passes its check. AUTO checks only fill the fields.
                if (req_info == ClsEnum.ENUM_REQ_INFO.MANUAL|| req_info == ClsEnum.ENUM_REQ_INFO.CONFIG)
                    BTN_keyDownload.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, BTN_keyDownload));

            }
        }
        
        private void BTN_check_Click(object sender, RoutedEventArgs e)
        {
            // Every dongle action needs cb_used on; the user is asked to turn it on or the action
            // stops.
            if(false == cb_used.IsChecked.Value)
            {
                if (ClsMassge.SendPopupYesNo("무결성점검", "NFC동글을 사용하시겠습니까?", 0) == 1)
                    cb_used.IsChecked = true;
                else
                    return;
            }

            Dongle_CMD_A1(ClsEnum.ENUM_REQ_INFO.MANUAL, "무결성 점검");
        }

        private void BTN_keyDownload_Click(object sender, RoutedEventArgs e)
        {
            if (false == cb_used.IsChecked.Value)
            {
                if (ClsMassge.SendPopupYesNo("NFC동글 암호화키 다운로드", "NFC동글을 사용하시겠습니까?", 0) == 1)
                    cb_used.IsChecked = true;
                else
                    return;
            }

            //무결성 검사 사용시 key down전 무결성 검사
            if (!m_bIntegrity)
            {
                // Returns here; the download restarts from Event_Dongle_CMD_A1 once the check
                // succeeds.
                Dongle_CMD_A1(ClsEnum.ENUM_REQ_INFO.CONFIG, "무결성 점검");
                return;
            }

            if (!SetSerialPort("NFC동글 암호화키 다운로드"))
                return;

            // Shared pay data is reset, then given this serial object and the terminal number
            // before the key-down message is sent.
            App.g_clsPayData.Init();
            App.g_clsPayData.Cls_Res_Serial = this.m_clsSerial;

            App.g_clsPayData.TermId = m_Setting.shopInfo.Get_KeyDown_TermNo();

            ClsMassge.SendProcMsg("NFC동글 암호화키 다운로드중입니다." + '\r' + '\n' + "잠시만 기다려주세요", 10);

            ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_IC_KEY_DOWN, 0);
            // ResCd is read right after the send, so the result must already be stored by the time
            // SendCopyMessage returns.
            if (App.g_clsPayData.ResCd == "00")
                ClsMassge.SendPopup("NFC동글 암호화키 다운로드", "NFC동글 암호화키 다운로드에" + '\r' + '\n' + "성공 하였습니다.", 0);
            else
                ClsMassge.SendPopup("NFC동글  암호화키 다운로드", "NFC동글  암호화키 다운로드에" + '\r' + '\n' + "실패 하였습니다.", 0);
        }

        private void BTN_checkList_Click(object sender, RoutedEventArgs e)
        {
            // Closes any earlier Check window before a new one is opened on the integrity XML
            // path.
            if (m_check != null)
                m_check.Close();

            m_check = new Check(ClsConfig.m_sNFC_IntegrityXMLPath);
            m_check.ShowDialog();
        }

        private void SelectPort(string param_s_port)
        {
            // "3" becomes "COM3"; a port not in the list leaves the selection unchanged.
            string szSelectPort = "COM" + param_s_port;
            if (cb_port.Items.Contains(szSelectPort))
                cb_port.SelectedItem = szSelectPort;



        }
        private void BT_AutoPort_Click(object sender, RoutedEventArgs e)
        {
            if(false == cb_used.IsChecked.Value)
            {
                if (ClsMassge.SendPopupYesNo("자동포트검색", "NFC동글을 사용하시겠습니까?", 0) == 1)
                    cb_used.IsChecked = true;
                else
                    return;
            }


            if(m_nPortListCnt > 0)
            {
                ClsMassge.SendPopup("자동포트검색", "검색중입니다. 잠시만 기다려주세요.", 0);
                return;
            }

            ClsMassge.SendProcMsg("자동포트 검색중입니다.\r\n잠시만 기다려주세요", 15);

            // Names sort as strings, so "COM10" comes before "COM2".
            string[] ports = SerialPort.GetPortNames();
            if (ports.Length > 0)
            {
                Array.Sort(ports);
                m_dic_port_list.Clear();
                // The list is rebuilt with a blank first entry, which SetSerialPort treats as no
                // port.
                cb_port.Items.Clear();
                cb_port.Items.Add("");

                for (int i = 0; i < ports.Length; i++)
                {
                    cb_port.Items.Add(ports[i]);

                    // "COM4" becomes 4; a name that is not numeric after removing "COM" makes
                    // Convert.ToInt32 throw.
                    int n_port = Convert.ToInt32(ports[i].Replace("COM", ""));
                    ClsSerial cls_serial = new ClsSerial(TYPE_SPEC.NFC, n_port.ToString(), tb_speed.Text);
                    // Each port gets its own ClsSerial; only ports whose A0 send succeeds get the
                    // handler and raise the count.
                    if (true == cls_serial.DongleTrans("A0", false))
                    {
                        cls_serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A0);
                        m_nPortListCnt++;
                    }
                }
            }

            // With no successful send no reply will ever come, so failure is reported here.
            if (m_nPortListCnt <= 0)
                ClsMassge.SendPopup("자동검색", "리더기 자동검색에 실패 하였습니다.", 0);

        }


        private void Event_Dongle_CMD_A0(object sender, PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new Action(() => { Event_Dongle_CMD_A0(sender, e); }));
                return;
            }

            string strPortNum = string.Empty;
            // Filled in the order SwVer, ModuleID, SwDate, the order AutoPortList receives.
            string[] strArrayInfo = new string[3];
            ClsSerial cls_serial = (ClsSerial)sender;

            string sSpecCode = cls_serial.GetRecvData("strSpecCode");
            string resCode = cls_serial.GetRecvData("strResCd");
            if (sSpecCode == "A0" && resCode == "00")
            {
                strPortNum = cls_serial.PortNum.ToString();
                strArrayInfo[0] = cls_serial.GetDongleInfo("strSwVer");
                strArrayInfo[1] = cls_serial.GetRecvData("strModuleID");
                strArrayInfo[2] = cls_serial.GetRecvData("strSwDate");
                // A dongle answering on the main reader's port is left out, so with the reader on
                // "COM3" a reply from port 3 is not listed.
                string sMainPort = m_Setting.readerInfo.cb_port.Text.Replace("COM", "").Trim();
                if(strPortNum != sMainPort)
                    m_dic_port_list.Add(strPortNum, strArrayInfo);
            }


            // Every reply, failed ones included, lowers the count. With three ports sent, only the
            // third reply decides: no match fails, one match is selected and checked, several open
            // a chooser.
            if (--m_nPortListCnt <= 0)
            {
                if (m_dic_port_list.Count <= 0)
                {
                    ClsMassge.SendPopup("자동검색", "리더기 자동검색에 실패 하였습니다.", 0);
                }
                else if (m_dic_port_list.Count == 1)
                {
                    foreach (KeyValuePair<string, string[]> item in m_dic_port_list)
                    {
                        strPortNum = item.Key;
                    }
                    SelectPort(strPortNum);
                    ClsMassge.SendPopup("자동검색", "리더기 자동검색에 성공 하였습니다.", 0);

                    Dongle_CMD_A1(ClsEnum.ENUM_REQ_INFO.AUTO, "무결성 점검");
                }
                else
                {
                    // The progress message is closed before the modal chooser; an empty port
                    // number from it means nothing was picked and no check runs.
                    ClsMassge.EndProcMsg();
                    if (m_AutoPortList != null)
                        m_AutoPortList.Close();

                    m_AutoPortList = new AutoPortList(m_dic_port_list);
                    m_AutoPortList.ShowDialog();
                    string portNumber = m_AutoPortList.GetPortNum();
                    if (!string.IsNullOrEmpty(portNumber))
                    {
                        SelectPort(portNumber);
                        Dongle_CMD_A1(ClsEnum.ENUM_REQ_INFO.AUTO, "무결성 점검");
                    }
                }
            }


        }

        private void BTN_FirmUpdate_Click(object sender, RoutedEventArgs e)
        {
            BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, BralaRel.Common.Log_RolesT.CONFIG, "펌웨어 업데이트 시작");

            if (!SetSerialPort("펌웨어 업데이트"))
                return;

            // Firmware update runs on the port just set up, with the page's Setting.
            ClsFunc.Firm_Update_Proc(m_Setting, m_clsSerial);

        }
    }
}
