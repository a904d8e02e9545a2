/*
 * Manages a WPF settings page for a serial card reader: choosing its COM port, running the
 * integrity check (A1), searching every serial port for a reader (A0), downloading the encryption
 * key and starting a firmware update. Auto search sends A0 to each port and counts the pending
 * replies. The last reply picks a port, either directly or through a selection dialog, and then
 * starts an A1 check. A successful A1 reply fills the reader fields and sets the integrity flag.
 * For AUTO or CONFIG requests it then clicks the key-download button from code. Key download
 * refuses to run until that flag is set, and changing the port clears it.
 */
using BralaRel.BizPos;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static BralaRel.Define.ClsEnum;

namespace BralaRel
{
    /// <summary>
    /// Interaction logic for ReaderInfo.xaml
    /// </summary>
    public partial class ReaderInfo : Page
    {
        /// <summary>
        /// Integrity-list window; any previous instance is closed before a new one is opened.
        /// </summary>
        private Check m_check = null;

        /// <summary>
        /// Selection dialog, shown only when more than one port answers A0.
        /// </summary>
        private AutoPortList m_AutoPortList = null;
        private Setting m_Setting = null;
        /// <summary>
        /// Shared serial object for A1, key download and firmware update. SetSerialPort creates it
        /// on first use and afterwards re-initializes the same instance instead of replacing it.
        /// </summary>
        private ClsSerial?  m_clsSerial = null;

        public string WaitTime { set; get; }

        /// <summary>
        /// Auto-search results keyed by port number without the "COM" prefix, for example "3". Each
        /// value holds the software version, module ID and software date from that port's A0 reply.
        /// </summary>
        private Dictionary<string, string[]> m_dic_port_list = new Dictionary<string, string[]>();

        /// <summary>
        /// Number of A0 requests still waiting for a reply. While it is above zero, a new search is
        /// refused.
        /// </summary>
        private int m_nPortListCnt = 0;

        /// <summary>
        /// Set only by an A1 reply with result code "00"; cleared whenever the port selection
        /// changes. BTN_keyDownload_Click checks it before downloading.
        /// </summary>
        public bool m_bIntegrity = false;   //무결성성공여부

        #region 초기화
        /// <summary>
        /// 리더기정보 설정 페이지
        /// </summary>
        public ReaderInfo(Setting clsSetting)
        {
            
            InitializeComponent();
            DataContext = this;
            m_Setting = clsSetting;

            this.tb_timeout.PreviewTextInput += new TextCompositionEventHandler((s, e) =>
            {
                // Marks the input as handled when the typed text contains any non-digit, so only
                // digits reach the timeout box.
                e.Handled = Regex.IsMatch(e.Text, "[^0-9]");
            });
        }
        #endregion

        /*-------------------------------------------------
         *  리더기정보 팝업 - 포트정보 인자값 변경 
         --------------------------------------------------*/
        private void CB_port_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The shown details belong to the previously selected reader, so they are cleared, and
            // the integrity flag is reset so the next key download re-checks first.
            this.tb_serialNo.Text = "";
            this.tb_KtcNo.Text = "";
            this.tb_firmwareVer.Text = "";

            this.m_bIntegrity = false;

            this.cb_payon.IsChecked = false;
            this.cb_payon.Visibility = Visibility.Collapsed;
            this.lb_payon.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// fallback 체크
        /// </summary>
        private void cb_fallback_Click(object sender, RoutedEventArgs e)
        {
            // Auto fallback depends on fallback, so unchecking fallback also unchecks it.
            if (this.cb_fallback.IsChecked == false)
            {
                this.cb_auto_fallback.IsChecked = false;
            }
        }

        /// <summary>
        /// auto fallback 체크
        /// </summary>
        private void cb_auto_fallback_Click(object sender, RoutedEventArgs e)
        {
            CheckBox clicked = (CheckBox)sender;

            // Reverts the click when fallback is off, so auto fallback cannot be turned on alone.
            if (this.cb_fallback.IsChecked == false)
            {
                clicked.IsChecked = false;
            }
        }
        
        /// <summary>
        /// Control Load
        /// </summary>
        public void Load_Control(ClsSerial p_cls_serial)
        {
            // Selecting the port raises CB_port_SelectionChanged, which clears the fields. That is
            // why the fields are filled only after the selection.
            SelectPort(p_cls_serial.PortNum.ToString());
            tb_serialNo.Text = p_cls_serial.GetDongleInfo("strModuleID");          //모듈패스번호
            tb_KtcNo.Text = p_cls_serial.GetDongleInfo("strSwVer");                 //KTC 버전
            tb_firmwareVer.Text = p_cls_serial.GetDongleInfo("strSwDate");           //Firmware_ver

            // The PAYON option appears only when Check_PAYON_YN accepts the reported software
            // name.
            if (ClsDefine.Check_PAYON_YN(p_cls_serial.GetDongleInfo("strSwName")))
            {
                lb_payon.Visibility = Visibility.Visible;
                cb_payon.Visibility = Visibility.Visible;
            }
            else
            {
                lb_payon.Visibility = Visibility.Collapsed;
                cb_payon.Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// ClsSerial 초기화
        /// </summary>
        private bool SetSerialPort(string strTitle)
        {
            // Strips the prefix, so "COM3" becomes "3"; no selection becomes an empty string.
            string sPort = (cb_port.SelectedItem is null?"": cb_port.SelectedItem.ToString()).Replace("COM","");
            string sBaud = this.tb_speed.Text;

            // Shows a popup and returns false; every caller stops when this fails.
            if (sPort.NvlToInt32() <= 0)
            {
                ClsMassge.SendPopup(strTitle, "연결포트가 선택되지 않았습니다.");
                return false;
            }

            if (m_clsSerial == null)
            {
                m_clsSerial = new ClsSerial(TYPE_SPEC.IC, sPort, sBaud);
            }
            else
            {
                m_clsSerial.Init(TYPE_SPEC.IC, sPort, sBaud);
            }
            return true;
        }
        
        /// <summary>
        ///  기능키 - 무결성 점검
        /// </summary>
        private void Dongle_CMD_A1(ENUM_REQ_INFO param_req_info, string strTitle = "무결성 점검")
        {
            if (SetSerialPort(strTitle) == false)
            {
                return;
            }

            // This progress message is ended by Event_Dongle_CMD_A1 when the reply arrives.
            ClsMassge.SendProcMsg("무결성 점검중입니다.\r\n잠시만 기다려주세요", 5);
            
            if (ClsBizDongle.Dongle_CMD_A1(m_clsSerial, param_req_info) == true)     //무결성 점검
            {
                 // The reply handler is attached only after the request was sent successfully; the
                 // result is handled in Event_Dongle_CMD_A1.
                 m_clsSerial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A1);
            }
            else
            {
                ClsMassge.SendPopup(strTitle, "무결성 점검에 실패 하였습니다.");
            }
        }

        /// <summary>
        ///  수동 무결성 점검
        /// </summary>
        private void BTN_check_Click(object sender, RoutedEventArgs e)
        {
        
            Dongle_CMD_A1(ENUM_REQ_INFO.MANUAL);
        }

        /// <summary>
        /// CMD_A1에 대한 이벤트 처리
        /// </summary>
        public void Event_Dongle_CMD_A1(object sender, PublisherEventArgs e)
        {
            // Serial replies may arrive on another thread, so the call is re-posted to the UI
            // thread before any control is touched.
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new Action(() => Event_Dongle_CMD_A1(sender, e)));
                return;
            }

            ClsMassge.EndProcMsg();

            ClsSerial resSerial = (ClsSerial)sender;

            string strReqSpecCode = resSerial.GetRecvData("strSpecCode");
            string strResCode= resSerial.GetRecvData("strResCd");          //응답코드

            // Reads back which kind of request this reply answers; AUTO is passed as the default
            // kind.
            ENUM_REQ_INFO enReqInfo = resSerial.GetSaveData("strINFO").GetValueFromDescription(ENUM_REQ_INFO.AUTO);
            
            // For CONFIG the success popup is skipped, because the key download follows straight
            // away.
            if (strResCode == "00")
            {

                //키다운로드가 아닌 경우는 팝업 
                if (enReqInfo != ENUM_REQ_INFO.CONFIG)
                {
                    ClsMassge.SendPopup( "무결성 점검", "무결성 점검에 성공 하였습니다.");
                }
                    
                // 성공
                m_bIntegrity = true;
            }
            else
            {
                //무결성 실패 
                string strResMsg = ClsCode.GetResMsg(strResCode, ENUM_RES_CODE.DONGLE);
                ClsMassge.SendPopup("무결성 점검", string.Format("무결성 점검에 실패 하였습니다.\r\n[{0}]", strResMsg));
                m_bIntegrity = false;
            }

            //무결성 점검
            if (strReqSpecCode == "A1" && strResCode == "00")
            {
                //정보 뿌려주기
                Load_Control(resSerial);

                // AUTO and CONFIG replies chain into key download by raising the button's Click
                // event. By then m_bIntegrity is true, so the download proceeds. A MANUAL check
                // stops here.
                if (enReqInfo == ENUM_REQ_INFO.AUTO || enReqInfo == ENUM_REQ_INFO.CONFIG)     //환경설정 저장버튼을 누른 경우 또는 초기진입시 리더기 설정과 앱 설정 불일치 가능성 있기에 모듈 정보 재확인 
                {
                    BTN_keyDownload.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, BTN_keyDownload));
                }
            }
        }

        /// <summary>
        /// 리더기 키다운
        /// </summary>
        public void BTN_keyDownload_Click(object sender, RoutedEventArgs e)
        {
            //리더기 키다운 시 무결성 선체크 후 키다운
            if (!m_bIntegrity)
            {
                // Runs the check as CONFIG and returns. A successful reply raises this click
                // again, this time with the flag set; a failed one ends with a popup.
                Dongle_CMD_A1(ENUM_REQ_INFO.CONFIG, "보안리더기 암호화키 다운로드");
                return;
            }

            if (SetSerialPort("보안리더기 암호화키 다운로드") == false)
            {
                return;
            }
            
            // The global pay data is reset and loaded with this serial object and the key-download
            // terminal number. ResCd is read immediately after the copy message is sent.
            App.g_clsPayData.Init();
            App.g_clsPayData.Cls_Res_Serial = m_clsSerial;
            // 보안리더기 암호화키 다운로드 터미널번호
            App.g_clsPayData.TermId = m_Setting.shopInfo.Get_KeyDown_TermNo();
            ClsMassge.SendProcMsg("보안리더기 암호화키 다운로드중입니다.\r\n잠시만 기다려주세요", 10);
            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_KEY_DOWN);

            if (App.g_clsPayData.ResCd == "00")
            {
                ClsMassge.SendPopup("보안리더기 암호화키 다운로드", "보안리더기 암호화키 다운로드에\r\n성공 하였습니다.");
            }
            else
            {
                ClsMassge.SendPopup("보안리더기 암호화키 다운로드", "보안리더기 암호화키 다운로드에\r\n실패 하였습니다.");
            }
        }
        
        /// <summary>
        ///  무결성 점검 목록
        /// </summary>
        private void BTN_checkList_Click(object sender, RoutedEventArgs e)
        {
            if (m_check != null)
            {
                m_check.Close();
            }

            // Opens the integrity list from the configured XML path as a modal dialog.
            m_check = new Check(ClsConfig.m_sIC_IntegrityXMLPath);
            m_check.ShowDialog();
        }

        /// <summary>
        /// 선택 포트 설정
        /// </summary>
        private void SelectPort(string param_s_port)
        {
            string sPort = "COM" + param_s_port;
            // Only ports already in the list can be selected; an unknown number leaves the
            // selection unchanged.
            if (cb_port.Items.Contains(sPort))
            {
                cb_port.SelectedItem = sPort;
            }
        }

        /// <summary>
        /// 자동포트 검색
        /// </summary>
        private void BT_AutoPort_Click(object sender, RoutedEventArgs e)
        {
            // Replies from an earlier search are still pending.
            if (m_nPortListCnt > 0)
            {
                ClsMassge.SendPopup("자동포트검색", "검색중입니다. 잠시만 기다려주세요.");
                return;
            }

            ClsMassge.SendProcMsg("자동포트 검색중입니다.\r\n잠시만 기다려주세요", 15);

            string[] ports = System.IO.Ports.SerialPort.GetPortNames();

            if (ports.Length > 0)
            {
                // Sorts as strings, so "COM10" comes before "COM2". The list is rebuilt with an
                // empty first entry.
                Array.Sort(ports);
                m_dic_port_list.Clear();
                cb_port.Items.Clear();
                cb_port.Items.Add("");
                
                for (int i = 0; i < ports.Length; i++)
                {
                    cb_port.Items.Add(ports[i]);
                    int nPortNum = Convert.ToInt32(ports[i].Replace("COM", ""));

                    // Each port gets its own serial object at the current speed. Only ports whose
                    // A0 send succeeds add to the pending count.
                    ClsSerial cls_Serial = new ClsSerial(TYPE_SPEC.IC, nPortNum.ToString(), tb_speed.Text);

                    if (cls_Serial.DongleTrans("A0",false))
                    {
                        cls_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A0);
                        m_nPortListCnt++;
                    }
                }
            }

            // No port accepted the request, or none exist, so no reply will come and the search
            // fails at once.
            if (m_nPortListCnt <= 0)
            {
                ClsMassge.SendPopup( "자동검색", "리더기 자동검색에 실패 하였습니다.");
            }
        }

        #region CMD_A0 이벤트
        /// <summary>
        /// CMD_A0에 대한 이벤트 처리
        /// </summary>
        private void Event_Dongle_CMD_A0(object sender, PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new Action(() => Event_Dongle_CMD_A0(sender, e)));
                return;
            }

            string sDongle_port = string.Empty;
            // Order: software version, module ID, software date.
            string[] sDongle_Array = new string[3];
            ClsSerial resSerial = (ClsSerial)sender;

            string strReqSpecCode = resSerial.GetRecvData("strSpecCode");
            string strResCode = resSerial.GetRecvData("strResCd");          //응답코드

            if (strReqSpecCode == "A0" && strResCode == "00")
            {
                sDongle_port = resSerial.PortNum.ToString();

                sDongle_Array[0] = resSerial.GetDongleInfo("strSwVer");         //버젼  (약칭 KTC)   
                sDongle_Array[1] = resSerial.GetRecvData("strModuleID");    //시리얼번호
                sDongle_Array[2] = resSerial.GetRecvData("strSwDate");    //펌웨어 버전

                //NFC 동글로 사용 중인 포트는 제외
                bool boolCheckBox = m_Setting.nfcDongleInfo.cb_used.IsChecked.Value;
                // When the NFC dongle is enabled, its port is skipped. For example, an NFC port of
                // "COM4" becomes "4", and a reply from port 4 is not added.
                string strMetaCom = m_Setting.nfcDongleInfo.cb_port.Text.Replace("COM","").Trim();
                if (!boolCheckBox || (boolCheckBox && !(sDongle_port == strMetaCom)))
                {
                    m_dic_port_list.Add(sDongle_port, sDongle_Array);
                }
                
            }
            
            // The count drops for every reply, failed or not, so the last reply to arrive decides
            // the outcome.
            m_nPortListCnt -= 1;
            if (m_nPortListCnt <= 0)
            {
                if (m_dic_port_list.Count <= 0)
                {
                    ClsMassge.SendPopup("자동검색", "리더기 자동검색에 실패 하였습니다.");
                }
                else if (m_dic_port_list.Count == 1)
                {
                    // Exactly one entry exists, so the loop just takes its key.
                    foreach (var item in m_dic_port_list)
                    {
                        sDongle_port = item.Key;
                    }
                    SelectPort(sDongle_port);
                    ClsMassge.SendPopup("자동검색", "리더기 자동검색에 성공 하였습니다.");

                    // With a single reader found, it is checked right away as AUTO, which
                    // continues into key download on success.
                    Dongle_CMD_A1(ENUM_REQ_INFO.AUTO);
                }
                else
                {
                    // The progress message is closed before the modal dialog opens.
                    ClsMassge.EndProcMsg();

                    if (m_AutoPortList != null)
                    {
                        m_AutoPortList.Close();
                    }

                    m_AutoPortList = new AutoPortList(m_dic_port_list);
                    m_AutoPortList.ShowDialog();
                    sDongle_port = m_AutoPortList.GetPortNum();
                    // If the dialog returns no port, nothing further happens.
                    if (!String.IsNullOrEmpty(sDongle_port))
                    {
                        SelectPort(sDongle_port);
                        Dongle_CMD_A1(ENUM_REQ_INFO.AUTO);
                    }
                }
            }
        }

        /// <summary>
        /// 펌웨어 업데이트
        /// </summary>
        private void BTN_FirmUpdate_Click(object sender, RoutedEventArgs e)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, "펌웨어 업데이트 시작", "BTN_FirmUpdate_Click", 446);

            if (SetSerialPort("펌웨어 업데이트") == false)
            {
                return;
            }
            
            // Firmware update runs with the shared settings and the serial object prepared above.
            ClsFunc.Firm_Update_Proc(m_Setting,m_clsSerial);
        }

        #endregion
    }
}
