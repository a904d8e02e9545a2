/*
 * Shows the settings window and saves its values. The constructor builds the page objects, fills
 * their serial port combo boxes, copies the values held in ClsConfig into each page's controls,
 * and opens either the function page or the shop page. The side buttons and the extra-device sub
 * buttons switch pages inside PageArea and ExtraInfoArea. Saving first runs Save_Check, then
 * writes every page back through WriteConfig, starts or stops the sniffer process, and reloads the
 * configuration. It then compares the socket port, the TLS flag and the test-server state captured
 * before the save, and either closes the window or restarts the program, triggering a key download
 * when the server type changed.
 */
namespace BralaRel
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using BralaRel.Common;
    using BralaRel.Data;
    using BralaRel.Define;
    using System.IO.Ports;
    using System.Threading;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using BralaRel.Spec;

    using static BralaRel.Common.ClsDate;
    using static BralaRel.Common.ClsFunc;
    using static BralaRel.Common.ClsWin32Api;
    using static BralaRel.Common.ClsMassge;

    using static BralaRel.Define.ClsDefine;
    using static BralaRel.Define.ClsEnum;

    using static BralaRel.Data.ClsConfig;
    using static BralaRel.Common.ClsString;

    /// <summary>
    /// Setting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Setting : Window
    {
        #region [변수선언]

        /// <summary>
        /// The three device pages are built with a reference to this window, and the save and
        /// validation code reads their controls directly.
        /// </summary>
        public ShopInfo shopInfo;
        public ReaderInfo readerInfo;
        public NFCDongleInfo nfcDongleInfo;
        /// <summary>
        /// The extra-device container page and its four sub pages are created here, before the
        /// constructor runs, so SerialPort_Scan and the value loading can fill their controls at
        /// once.
        /// </summary>
        private ExtraInfo extraInfo = new ExtraInfo();
        private FunctionInfo functionInfo = new FunctionInfo();
        private ExtraSignpad extraSignpad = new ExtraSignpad();
        private ExtraBarcode extraBarcode = new ExtraBarcode();
        private ExtraCat extraCat = new ExtraCat();
        private ExtraDev extraDev = new ExtraDev();
        /// <summary>
        /// Set by Save_Click only after Save_Check passes. Once it is true, Exit_Click closes
        /// without asking for confirmation.
        /// </summary>
        private bool m_bSave;
        /// <summary>
        /// True when CbSnifferDay found a nonzero day count for the stored sniffer date. Save_Click
        /// uses it to choose the argument passed when the sniffer process is restarted.
        /// </summary>
        private bool m_bSniffer;
        /// <summary>
        /// Test-server state captured in the constructor. CheckSeverChange compares it with the
        /// state after the save.
        /// </summary>
        private bool m_bTestServer;

        #endregion

        #region [환경설정 화면초기화]

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="param_n_index">초기화면: 2:추가기능, 그외:가맹점정보</param>
        public Setting(int param_n_index = 0)
        {
            // Must run first, because the pages and the PageArea frame used below come from the
            // XAML.
            InitializeComponent();

            //화면클래스 중 WPF Control 연결이 필요한 화면을 연결
            shopInfo    = new ShopInfo(this);
            // These pages must exist before SerialPort_Scan, which clears and fills their port
            // combo boxes.
            readerInfo  = new ReaderInfo(this);
            nfcDongleInfo = new NFCDongleInfo(this);

            //serial포트 스캔
            SerialPort_Scan();

            //환경설정화면의 Header에 표시되는 버전,날짜명시
            txt_POS_Ver.Text = string.Format("v{0} ({1})", ClsConfig.m_sAppVersion, "230704");

            //가맹점정보
            shopInfo.tb_busiNo.Text     = ClsConfig.m_sBusi_No;
            shopInfo.tb_termNo.Text     = ClsConfig.m_sTerm_Id;
            shopInfo.tb_posCode.Text    = ClsConfig.m_sPos_Cd;

            // Grid_Toggle receives the same nullable checkbox value, so the shop layout matches
            // the stored multi-terminal flag from the start.
            shopInfo.cb_multiTerm.IsChecked = NvlToBool(ClsConfig.m_sMultiTerm_YN);
            shopInfo.Grid_Toggle(shopInfo.cb_multiTerm.IsChecked);

            shopInfo.tb_name.Text       = ClsConfig.m_sShop_Name;
            shopInfo.tb_owner.Text      = ClsConfig.m_sShop_Owner;
            shopInfo.tb_telNo.Text      = ClsConfig.m_sShop_TelNo;
            shopInfo.tb_addr.Text       = ClsConfig.m_sShop_Addr;
            shopInfo.tb_NoCVM.Text      = ClsConfig.m_sNOCVM_Amt;

            shopInfo.tb_Call_TelNo.Text = ClsConfig.m_sShop_CallNo;
            shopInfo.tb_shopDate.Text   = ClsConfig.m_sShop_Date;
            // Kept in a field on the page rather than in a control, so SaveShopInfo can write it
            // back unchanged.
            shopInfo.m_Shop_PosID       = ClsConfig.m_sShop_PosId;

            // Init is called with the stored port before Load_Control, so the reader page loads
            // its controls from a serial object that is already set to that port.
            App.g_clsSerial_IC.Init(TYPE_SPEC.IC, ClsConfig.m_sReader_Port);
            readerInfo.Load_Control(App.g_clsSerial_IC);
            readerInfo.tb_timeout.Text = ClsConfig.m_sReader_WaitTime;

            // Fallback for when Load_Control left the serial number blank: the serial number, KTC
            // number and firmware version stored in the configuration are shown instead.
            if (string.IsNullOrEmpty(readerInfo.tb_serialNo.Text))
            {
                readerInfo.tb_serialNo.Text = ClsConfig.m_sReader_SerialNo;
                readerInfo.tb_KtcNo.Text = ClsConfig.m_sReader_KtcNo;
                readerInfo.tb_firmwareVer.Text = ClsConfig.m_sReader_FirmVer;
                // Only the first 12 characters of the KTC number are checked, so a stored KTC
                // number shorter than 12 characters is not checked.
                if (false == string.IsNullOrEmpty(ClsConfig.m_sReader_KtcNo) && ClsConfig.m_sReader_KtcNo.Length >= 12 && ClsDefine.Check_PAYON_YN(ClsConfig.m_sReader_KtcNo.Substring(0, 12)))
                {   //페이온 대상
                    // The label and the checkbox are hidden unless this test passes. The checkbox
                    // value is still loaded from configuration below, whether or not it is
                    // visible.
                    readerInfo.lb_payon.Visibility = readerInfo.cb_payon.Visibility = Visibility.Visible;
                }
            }
            readerInfo.cb_fallback.IsChecked = NvlToBool(ClsConfig.m_sReader_Fallback_YN);
            readerInfo.cb_auto_fallback.IsChecked = NvlToBool(ClsConfig.m_sReader_Auto_Fallback_YN);
            readerInfo.cb_payon.IsChecked = NvlToBool(ClsConfig.m_sReader_Payon_YN);

            // The dongle page follows the same pattern as the reader page: load from the serial
            // object, then fall back to the stored values when the serial number is blank.
            nfcDongleInfo.Load_Control(App.g_clsSerial_NFC);
            nfcDongleInfo.cb_used.IsChecked = NvlToBool(ClsConfig.m_sNFCDongle_YN);

            if (string.IsNullOrEmpty(nfcDongleInfo.tb_serialNo.Text))
            {
                nfcDongleInfo.tb_serialNo.Text = ClsConfig.m_sNFCDongle_SerialNo;
                nfcDongleInfo.tb_KtcNo.Text = ClsConfig.m_sNFCDongle_KtcNo;
                nfcDongleInfo.tb_firmwareVer.Text = ClsConfig.m_sNFCDongle_FirmVer;
                // Same 12-character KTC prefix rule as for the reader.
                if (false == string.IsNullOrEmpty(ClsConfig.m_sNFCDongle_KtcNo) && ClsConfig.m_sNFCDongle_KtcNo.Length >= 12 && ClsDefine.Check_PAYON_YN(ClsConfig.m_sNFCDongle_KtcNo.Substring(0, 12)))
                {   //페이온 대상
                    nfcDongleInfo.lb_payon.Visibility = nfcDongleInfo.cb_payon.Visibility = Visibility.Visible;
                }
            }
            nfcDongleInfo.cb_fallback.IsChecked = NvlToBool(ClsConfig.m_sNFCDongle_Fallback_YN);
            nfcDongleInfo.cb_CashIC.IsChecked = NvlToBool(ClsConfig.m_sNFCDongle_CashIC_YN);
            nfcDongleInfo.cb_payon.IsChecked = NvlToBool(ClsConfig.m_sNFCDongle_Payon_YN);

            //부가장치설정
            extraSignpad.cb_Sign.IsChecked = NvlToBool(ClsConfig.m_sSign_YN);
            // Ports are stored without the prefix, so "COM" is added back. SelectedItem only takes
            // effect when that name is among the scanned ports; otherwise the combo box stays on
            // its blank or earlier selection.
            extraSignpad.cb_port.SelectedItem = string.Format("COM{0}", ClsConfig.m_sSign_Port);
            // The stored rate selects an item only if it matches one of the five speeds added by
            // SerialPort_Scan exactly. Otherwise the default chosen there (38400) stays.
            extraSignpad.cb_speed.SelectedItem = ClsConfig.m_sSign_Rate;
            extraSignpad.tb_sign_timeout.Text = ClsConfig.m_sSign_Time;
            extraSignpad.tb_pin_timeout.Text = ClsConfig.m_sPin_Time;
            extraSignpad.cb_selfSign.IsChecked = NvlToBool(ClsConfig.m_sSign_SelfYN);
            extraSignpad.tb_signImagePath.Text = ClsConfig.m_sSign_Path;
            extraSignpad.cb_sign_pay.IsChecked = NvlToBool(ClsConfig.m_sSign_PayYN);

            extraBarcode.cb_BarcodeYN.IsChecked = NvlToBool(ClsConfig.m_sBarcode_YN);
            extraBarcode.cb_port.SelectedItem = string.Format("COM{0}", ClsConfig.m_sSerialBar_Port);
            extraBarcode.cb_speed.SelectedItem = ClsConfig.m_sSerialBar_Rate;
            // The checkbox means serial barcode, so it holds the inverse of the USB flag.
            // Save_Click inverts it again when writing USBBar_YN.
            extraBarcode.cb_type.IsChecked = !NvlToBool(ClsConfig.m_sUSBBar_YN);
            extraBarcode.cb_USBEnterYN.IsChecked = NvlToBool(ClsConfig.m_sUSBBarEnter_YN);

            extraCat.cb_port.SelectedItem = string.Format("COM{0}", ClsConfig.m_sCat_Port);
            extraCat.cb_speed.SelectedItem = ClsConfig.m_sCat_Rate;
            extraCat.cb_tcp.IsChecked = NvlToBool(ClsConfig.m_sCat_Tcp_YN);
            extraCat.tb_tcp_ip.Text = ClsConfig.m_sCat_Tcp_IP;
            extraCat.tb_tcp_Port.Text = ClsConfig.m_sCat_Tcp_Port;
            string strSubServer, strMainProtocol;
            Int32 tcpPort;
            // The same GetVANConn and IsTestPay sequence is repeated in CheckSeverChange after the
            // reload, so the before and after values are obtained the same way.
            ClsDefine.GetVANConn(ClsConfig.m_sServer_Conn, out strSubServer, out strMainProtocol, out tcpPort);
            // Remembers whether the setting points at the test server so
            // CheckSeverChange can detect a switch between test and live after saving.
            m_bTestServer = ClsDefine.IsTestPay();

            // Filled even when the developer page is hidden. Save_Click always writes this text
            // back, so the stored server connection stays unchanged unless it is edited here.
            extraDev.tb_ServerConn.Text = ClsConfig.m_sServer_Conn;
            // The developer sub button is shown only when developer options are on.
            // ContentControl_MouseDoubleClick can toggle it later.
            if (NvlToBool(ClsConfig.m_sDevOpt_YN))
            {
                extraInfo.ExtraDev.Visibility = Visibility.Visible;
            }
            else
            {
                extraInfo.ExtraDev.Visibility = Visibility.Collapsed;
            }

            // Both helpers fill combo boxes on the developer page. CbSnifferDay also sets
            // m_bSniffer and the sniffer checkbox.
            CbLogLevel();
            CbSnifferDay();
            extraDev.cb_Dns.IsChecked = NvlToBool(ClsConfig.m_sDnsConn_YN);

            //추가기능
            functionInfo.tb_tcpPort.Text        = ClsConfig.m_sSock_Port;
            functionInfo.cb_Use_TLS.IsChecked   = NvlToBool(ClsConfig.m_sSock_TLS_YN);
            functionInfo.tb_trayIconName.Text   = ClsConfig.m_sTrayIconName;
            functionInfo.cb_multiCard.IsChecked = NvlToBool(ClsConfig.m_sMultiCard_YN);
            functionInfo.cb_pos.IsChecked = NvlToBool(ClsConfig.m_sPOS_SelfYN);
            functionInfo.cb_pos_prt.Items.Add("선택출력");
            functionInfo.cb_pos_prt.Items.Add("미출력");
            // The stored value is used as an index into the two items just added, so "0" selects
            // the first and "1" the second. Save_Click writes SelectedIndex back as text.
            functionInfo.cb_pos_prt.SelectedIndex = NvlToInt32(ClsConfig.m_sPOS_SelfPrt);
            functionInfo.cb_CashIC_NoPin.IsChecked = NvlToBool(ClsConfig.m_sCashIC_NoPin_YN);
            // Only the exact string "en-US" clears the checkbox. Any other value, including an
            // empty one, leaves it checked, and saving then stores "ko-KR".
            if (ClsConfig.m_sPOS_LANG == "en-US")
            {
                functionInfo.cb_lang.IsChecked = false;
            }
            else
            {
                functionInfo.cb_lang.IsChecked = true;
            }

            functionInfo.cb_Use_TransModal.IsChecked = NvlToBool(ClsConfig.m_sTransModal_YN);

            //초기화면
            if (param_n_index == 2)
                PageArea.Navigate(functionInfo);
            else
                PageArea.Navigate(shopInfo);

            #region [부가장치설정]

            // The sub pages are separate objects rather than parts of this window's XAML, so their
            // button clicks are wired up here in code.
            extraInfo.ExtraSignpad.Click += this.ExtraSignpad_Click;
            extraInfo.ExtraBarcode.Click += this.ExtraBarcode_Click;
            extraInfo.ExtraCat.Click += this.ExtraCat_Click;
            extraInfo.ExtraDev.Click += this.ExtraDev_Click;

            #endregion
        }

        /// <summary>
        /// Returns false at the first failing rule, after showing a popup and, for timeout and path
        /// errors, navigating to the page that holds the value. The order is: payment in progress,
        /// NFC dongle port, barcode port, sign pad port, reader timeout, sign and PIN timeouts,
        /// sign image path, and sign pad payment port.
        /// </summary>
        private bool Save_Check()
        {
            // "COM" is stripped so the ports compare as numbers in text form, e.g. "COM3" becomes
            // "3". A blank selection gives an empty string, and the Length > 0 tests keep it out
            // of the duplicate checks.
            string strPort = this.readerInfo.cb_port.Text.Replace("COM", "").Trim();
            string strNFCDonglePort = this.nfcDongleInfo.cb_port.Text.Replace("COM", "").Trim();
            string strBarcode = this.extraBarcode.cb_port.Text.Replace("COM", "").Trim();
            string strSign = this.extraSignpad.cb_port.Text.Replace("COM", "").Trim();

            //결제 진행중일 때는 환경설정 저장이 실행되지 않도록 체크
            if(App.g_clsPosConnData.IsEnterMain() || App.g_clsCatConnData.IsEnterMain())
            {
                ClsMassge.SendPopup("환경설정", "결제진행중에는 저장할 수 없습니다.");
                return false;
            }

            // NFC 리더
            if (nfcDongleInfo.cb_used.IsChecked.Value)
            {
                // A blank selection fails this test, so an enabled dongle needs a real port.
                if (ClsString.NvlToInt32(strNFCDonglePort) <= 0)
                {
                    ClsMassge.SendPopup("NFC동글", "연결포트가 선택되지 않았습니다.");
                    return false;
                }

                // 카드단말기 중복 포트 체크
                if (strPort.Length > 0 && strPort == strNFCDonglePort)
                {
                    ClsMassge.SendPopup("환경설정", "보안리더기와 NFC동글 포트가 중복됩니다.");
                    return false;
                }
            }

            // 바코드 체크
            if (extraBarcode.cb_BarcodeYN.IsChecked.Value)
            {
                // Port rules apply only to a serial barcode reader. With the checkbox off, the
                // barcode is USB and no port is needed.
                if (extraBarcode.cb_type.IsChecked.Value)
                {
                    if (ClsString.NvlToInt32(strBarcode) <= 0)
                    {
                        ClsMassge.SendPopup("부가장치->바코드", "연결포트가 선택되지 않았습니다.");
                        return false;
                    }

                    // 카드단말기 중복 포트 체크
                    if (strPort.Length > 0 && strPort == strBarcode)
                    {
                        ClsMassge.SendPopup("환경설정", "보안리더기와 바코드 포트가 중복됩니다.");
                        return false;
                    }

                    if (nfcDongleInfo.cb_used.IsChecked.Value && strNFCDonglePort.Length > 0 && strNFCDonglePort == strBarcode)
                    {
                        ClsMassge.SendPopup("환경설정", "NFC동글과 바코드 포트가 중복됩니다.");
                        return false;
                    }

                    // A shared port counts as a conflict only when the sign pad's payment mode is
                    // on. A plain sign pad may share the barcode port.
                    if (extraSignpad.cb_sign_pay.IsChecked.Value && strSign.Length > 0 && strSign == strBarcode)
                    {
                        ClsMassge.SendPopup("환경설정", "서명패드와 바코드 포트가 중복됩니다.\r\n(간편결제사용여부를 OFF 시켜주세요)");
                        return false;
                    }
                }
            }

            // 서명패드 체크
            if (extraSignpad.cb_Sign.IsChecked.Value)
            {
                // With self-signing on, no sign pad port is required.
                if (extraSignpad.cb_selfSign.IsChecked.Value == false && ClsString.NvlToInt32(strSign) <= 0)
                {
                    //서명사용에 연결포트가 잘못 선택되어있을때
                    ClsMassge.SendPopup("부가장치->서명패드", "연결포트가 선택되지 않았습니다.");
                    return false;
                }
            }

            //보안리더기 최소 타임아웃 체크
            if (ClsString.NvlToInt32(this.readerInfo.tb_timeout.Text) < 10)
            {
                ClsMassge.SendPopup("보안리더기", "리더기대기시간을 10초이상으로 설정해주세요");
                PageArea.Navigate(readerInfo);
                ReaderInfo.IsChecked = true;
                return false;
            }

            //서명패드 최소 타임아웃 체크
            if (ClsString.NvlToInt32(this.extraSignpad.tb_sign_timeout.Text) < 10)
            {
                ClsMassge.SendPopup("서명패드", "서명 타임아웃을 10초이상으로 설정해주세요");

                // The extra-device page is opened first, then its inner frame is switched to the
                // sign pad, so the field in error is visible. The same two steps repeat for the
                // PIN timeout and the image path.
                PageArea.Navigate(extraInfo);
                this.extraInfo.ExtraInfoArea.Navigate(this.extraSignpad);

                ExtraInfo.IsChecked = true;
                return false;
            }

            //서명패드 핀 최소 타임아웃 체크
            if (ClsString.NvlToInt32(this.extraSignpad.tb_pin_timeout.Text) < 10)
            {
                ClsMassge.SendPopup("서명패드", "핀 타임아웃을 10초이상으로 설정해주세요");

                PageArea.Navigate(extraInfo);
                this.extraInfo.ExtraInfoArea.Navigate(this.extraSignpad);

                ExtraInfo.IsChecked = true;
                return false;
            }

            // An empty path is allowed. Only a non-blank path is tested with CheckFileCreate.
            if (this.extraSignpad.tb_signImagePath.Text.Trim().Length > 0 && !ClsFunc.CheckFileCreate(this.extraSignpad.tb_signImagePath.Text))
            {
                ClsMassge.SendPopup("서명패드", "서명이미지 임시저장경로가\r\n잘못 지정되었습니다.");

                PageArea.Navigate(extraInfo);
                this.extraInfo.ExtraInfoArea.Navigate(this.extraSignpad);

                ExtraInfo.IsChecked = true;
                return false;
            }

            //서명패드(간편결제) 포트 체크
            if (this.extraSignpad.cb_sign_pay.IsChecked.Value)
            {
                // Payment mode needs its own port, independent of the self-sign exemption that
                // applies to the plain sign pad check.
                if (ClsString.NvlToInt32(strSign) <= 0)
                {
                    ClsMassge.SendPopup("서명패드(간편결제)", "연결포트가 선택되지 않았습니다.");
                    return false;
                }

                //카드단말기 중복 포트 체크
                if (strPort.Length > 0 && strPort == strSign)
                {
                    ClsMassge.SendPopup("서명패드(간편결제)", "보안리더기와 서명패드 포트가 중복됩니다.\r\n(간편결제사용여부를 OFF 시켜주세요)");
                    return false;
                }

                if (this.nfcDongleInfo.cb_used.IsChecked.Value && strNFCDonglePort.Length > 0 && strNFCDonglePort == strSign)
                {
                    ClsMassge.SendPopup("서명패드(간편결제)", "NFC동글과 서명패드 포트가 중복됩니다.\r\n(간편결제사용여부를 OFF 시켜주세요)");
                    return false;
                }
            }

            return true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written when validation fails, and m_bSave stays false.
            if (Save_Check() == false)
            {
                return;
            }

            m_bSave = true;
            // Used only for Trans_Modal_YN below, which is written straight to this file with the
            // Win32 WritePrivateProfileString call instead of through WriteConfig.
            string strIniPath = string.Format("{0}\\{1}", "C:\\BralaRel\\Config", "TORLEVEXSecureSetup.ini");

            WriteConfig("COMMON", "Pos_Cd",       shopInfo.tb_posCode.Text);
            WriteConfig("COMMON", "NOCVM_Amt",    shopInfo.tb_NoCVM.Text);
            WriteConfig("COMMON", "TrayIconName", functionInfo.tb_trayIconName.Text);

            WriteConfig("COMMON", "Server_Conn", extraDev.tb_ServerConn.Text);
            // Writes the in-memory flag, so a developer-option toggle made by double-click is
            // persisted when the window is saved.
            WriteConfig("COMMON", "DevOpt_YN", ClsConfig.m_sDevOpt_YN);
            WriteConfig("COMMON", "Log_Level", extraDev.cb_logLevel.Text);
            WriteConfig("COMMON", "DnsConn_YN", ToYN(extraDev.cb_Dns.IsChecked.Value));

            WriteConfig("TCP_INFO", "Sock_Port",   functionInfo.tb_tcpPort.Text);
            WriteConfig("TCP_INFO", "Sock_TLS_YN", ToYN(functionInfo.cb_Use_TLS.IsChecked.Value));

            // 가맹점정보 저장
            shopInfo.SaveShopInfo();

            //==================================
            //보안리더기 설정
            //==================================
            WriteConfig("READER_INFO", "Reader_Port",     readerInfo.cb_port.Text.Replace("COM", ""));
            // The reader and dongle speeds come from the text boxes that SerialPort_Scan set to
            // 115200.
            WriteConfig("READER_INFO", "Reader_Rate",     readerInfo.tb_speed.Text);
            WriteConfig("READER_INFO", "Reader_WaitTime", readerInfo.tb_timeout.Text);

            WriteConfig("READER_INFO", "Reader_SerialNo", readerInfo.tb_serialNo.Text);
            WriteConfig("READER_INFO", "Reader_KtcNo", readerInfo.tb_KtcNo.Text);
            WriteConfig("READER_INFO", "Reader_FirmVer", readerInfo.tb_firmwareVer.Text);
            WriteConfig("READER_INFO", "Reader_Fallback_YN", ToYN(readerInfo.cb_fallback.IsChecked.Value));
            WriteConfig("READER_INFO", "Reader_Auto_Fallback_YN", ToYN(readerInfo.cb_auto_fallback.IsChecked.Value));
            WriteConfig("READER_INFO", "Reader_Payon_YN", ToYN(readerInfo.cb_payon.IsChecked.Value));

            //NFC리더
            WriteConfig("READER_INFO", "NFCDongle_Port", nfcDongleInfo.cb_port.Text.Replace("COM", ""));
            WriteConfig("READER_INFO", "NFCDongle_Rate", nfcDongleInfo.tb_speed.Text);

            WriteConfig("READER_INFO", "NFCDongle_YN", ToYN(nfcDongleInfo.cb_used.IsChecked.Value));
            WriteConfig("READER_INFO", "NFCDongle_SerialNo", nfcDongleInfo.tb_serialNo.Text);
            WriteConfig("READER_INFO", "NFCDongle_KtcNo", nfcDongleInfo.tb_KtcNo.Text);
            WriteConfig("READER_INFO", "NFCDongle_FirmVer", nfcDongleInfo.tb_firmwareVer.Text);
            WriteConfig("READER_INFO", "NFCDongle_Fallback_YN", ToYN(nfcDongleInfo.cb_fallback.IsChecked.Value));
            WriteConfig("READER_INFO", "NFCDongle_CashIC_YN", ToYN(nfcDongleInfo.cb_CashIC.IsChecked.Value));
            WriteConfig("READER_INFO", "NFCDongle_Payon_YN", ToYN(nfcDongleInfo.cb_payon.IsChecked.Value));

            //==================================
            // 부가설정 서명패드
            //==================================
            WriteConfig("SIGNPAD_INFO", "Sign_Port",    extraSignpad.cb_port.Text.Replace("COM", ""));
            WriteConfig("SIGNPAD_INFO", "Sign_Rate",    extraSignpad.cb_speed.Text);
            WriteConfig("SIGNPAD_INFO", "Sign_YN",      ToYN(extraSignpad.cb_Sign.IsChecked.Value));
            WriteConfig("SIGNPAD_INFO", "Sign_SelfYN",  ToYN(extraSignpad.cb_selfSign.IsChecked.Value));
            WriteConfig("SIGNPAD_INFO", "Sign_Time",    extraSignpad.tb_sign_timeout.Text);
            WriteConfig("SIGNPAD_INFO", "Pin_Time",     extraSignpad.tb_pin_timeout.Text);
            WriteConfig("SIGNPAD_INFO", "Sign_Path",    extraSignpad.tb_signImagePath.Text);
            WriteConfig("SIGNPAD_INFO", "Sign_PayYN",   ToYN(extraSignpad.cb_sign_pay.IsChecked.Value));

            //==================================
            // 부가설정 바코드
            //==================================
            WriteConfig("BARCODE_INFO", "BarCode_YN",      ToYN(extraBarcode.cb_BarcodeYN.IsChecked.Value));
            // Ports are saved without the "COM" prefix, e.g. "COM4" is stored as "4". The
            // constructor formats "COM4" again to reselect it.
            WriteConfig("BARCODE_INFO", "SerialBar_Port",  extraBarcode.cb_port.Text.Replace("COM", ""));
            WriteConfig("BARCODE_INFO", "SerialBar_Rate",  extraBarcode.cb_speed.Text);
            // Inverts the serial-barcode checkbox back into the USB flag. Checked means serial, so
            // USBBar_YN is stored as N.
            WriteConfig("BARCODE_INFO", "USBBar_YN",       ToYN(!extraBarcode.cb_type.IsChecked.Value));
            WriteConfig("BARCODE_INFO", "USBBarEnter_YN",  ToYN(extraBarcode.cb_USBEnterYN.IsChecked.Value));

            //==================================
            // 부가설정 카드단말기
            //==================================
            WriteConfig("CAT_INFO", "CAT_Tcp_YN", ToYN(extraCat.cb_tcp.IsChecked.Value));
            WriteConfig("CAT_INFO", "CAT_Port", extraCat.cb_port.Text.Replace("COM", ""));
            WriteConfig("CAT_INFO", "CAT_Rate", extraCat.cb_speed.Text);
            WriteConfig("CAT_INFO", "CAT_Tcp_IP", extraCat.tb_tcp_ip.Text);
            WriteConfig("CAT_INFO", "CAT_Tcp_Port", extraCat.tb_tcp_Port.Text);

            //==================================
            //추가기능
            //==================================
            WriteConfig("FUNCTION_INFO", "MultiCard_YN",    ToYN(functionInfo.cb_multiCard.IsChecked.Value));
            WriteConfig("FUNCTION_INFO", "POS_SelfYN",      ToYN(functionInfo.cb_pos.IsChecked.Value));
            // Stores the index, 0 or 1, not the item text. The constructor reads it back with
            // NvlToInt32.
            WriteConfig("FUNCTION_INFO", "POS_SelfPrt",     functionInfo.cb_pos_prt.SelectedIndex.ToString());
            WriteConfig("FUNCTION_INFO", "POS_LANG",        ToYN(functionInfo.cb_lang.IsChecked.Value));
            WriteConfig("FUNCTION_INFO", "ChshIC_NoPin_YN", ToYN(functionInfo.cb_CashIC_NoPin.IsChecked.Value));
            WritePrivateProfileString("COMMON", "Trans_Modal_YN", ToYN(functionInfo.cb_Use_TransModal.IsChecked.Value), strIniPath);

            // The checkbox is stored as a locale string here, which is what the constructor
            // compares against "en-US".
            if (functionInfo.cb_lang.IsChecked.Value)
            {
                WriteConfig("FUNCTION_INFO", "POS_LANG", "ko-KR");
            }
            else
            {
                WriteConfig("FUNCTION_INFO", "POS_LANG", "en-US");
            }

            // 일자별 로그저장 기능 S
            string strSnifferEx2 = string.Format("{0}{1}.exe", m_sAppStartupPath, "DalriTo");

            // The sniffer runs only when enabled with a day count above zero. The chosen index is
            // passed to GetAddDay, and any running instance is ended before a new one starts.
            if ((extraDev.cb_sniffer.IsChecked.Value) && (extraDev.cb_snifferDay.SelectedIndex > 0))
            {
                WriteConfig("COMMON", "SnifferDate", GetAddDay(extraDev.cb_snifferDay.SelectedIndex));
                ClsFunc.PostProcessEndMsg(strSnifferEx2, true);         // 기존 실행중이면 종료
                // Pauses one second between asking the old process to end and starting the new
                // one.
                Thread.Sleep(1000);
                // The argument is empty when a sniffer date was already active at open, and "1000"
                // when none was.
                ClsFunc.ProcessStart(strSnifferEx2, m_bSniffer ? "" : "1000");
            }
            else  if (string.IsNullOrEmpty(m_sSnifferDate) == false)
            {
                // Reached when the sniffer is disabled or set to 0 days but a date was stored. The
                // date is cleared and the process ended.
                WriteConfig("COMMON", "SnifferDate", "");
                ClsFunc.PostProcessEndMsg(strSnifferEx2, true);         // 기존 실행중이면 종료
            }

            // 일자별 로그저장 기능 E

            string strCurrSock = ClsConfig.m_sSock_Port;
            // Both values are read before LoadConfig(true) runs below, so the comparison uses the
            // socket port and TLS flag held before this save.
            string strCurrTLS  = ClsConfig.m_sSock_TLS_YN;

            //보안리더기 정보
            if (App.g_clsSerial_IC != null)
            {
                // Device identity is also handed to the serial objects after the configuration
                // writes. Each call is skipped when its object is null.
                App.g_clsSerial_IC.SaveDongleInfo(this.readerInfo.tb_serialNo.Text,
                    this.readerInfo.tb_KtcNo.Text, this.readerInfo.tb_firmwareVer.Text);
            }
            // NFC동글 정보
            if (App.g_clsSerial_NFC != null)
            {
                App.g_clsSerial_NFC.SaveDongleInfo(this.nfcDongleInfo.tb_serialNo.Text,
                    this.nfcDongleInfo.tb_KtcNo.Text, this.nfcDongleInfo.tb_firmwareVer.Text);
            }

            // Must run before CheckSeverChange, which reads the reloaded server connection and
            // port settings.
            ClsConfig.LoadConfig(true);
            // An unchanged socket port and TLS flag lead to a normal close. Any change to either
            // means the program must restart.
            if(strCurrSock == functionInfo.tb_tcpPort.Text && NvlToBool(strCurrTLS) == functionInfo.cb_Use_TLS.IsChecked)
            {
                ClsMassge.SendPopup("환경설정", "현재 설정내역이 저장되었습니다");

                CheckSeverChange();

                this.Close();

            }
            else
            {
                CheckSeverChange();

                //접속정보가 변경되면 재시작처리
                ClsMassge.SendPopup("환경설정", "접속정보 변경으로 프로그램을 재시작합니다.");
                ClsFunc.ExcuteSecureProcess(ENUM_BATCH.Restart);
                // After the restart batch is launched, WM_CLOSE is posted to the main window
                // handle. PostMessage returns at once, so the close happens when the main window
                // processes its queue.
                PostMessage(App.m_Main_Handle, WM_CLOSE, 0, 0);
            }

        }

        /// <summary>
        /// Compares the test-server state taken in the constructor with the state after the reload.
        /// When it changed, it starts a key download on each configured device or asks the user to
        /// do it by hand.
        /// </summary>
        private void CheckSeverChange()
        {
            string strSubServer, strMainProtocol;
            Int32 tcpPort;
            ClsDefine.GetVANConn(ClsConfig.m_sServer_Conn, out strSubServer, out strMainProtocol, out tcpPort);
            bool bTestServer = ClsDefine.IsTestPay();

            if (m_bTestServer != bTestServer)
            {
                // A port value above 0 counts as configured. With neither the reader nor the
                // dongle configured, only the manual key download message is shown.
                if (NvlToInt32(ClsConfig.m_sReader_Port) > 0 || NvlToInt32(ClsConfig.m_sNFCDongle_Port) > 0)
                {
                    ClsMassge.SendPopup("환경설정", "서버접속 정보변경으로\r\n암호화키 다운로드를 실행합니다.");

                    if (NvlToInt32(ClsConfig.m_sReader_Port) > 0)
                    {
                        this.readerInfo.m_bIntegrity = true;
                        // Raising the Click event runs the page's key download handler as if the
                        // button had been pressed. m_bIntegrity is set first so that handler can
                        // see it.
                        readerInfo.BTN_keyDownload.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, readerInfo.BTN_keyDownload));
                    }
                    // The dongle also requires its enabled checkbox. A stored port alone is not
                    // enough.
                    if (this.nfcDongleInfo.cb_used.IsChecked.Value && NvlToInt32(ClsConfig.m_sNFCDongle_Port) > 0)
                    {
                        this.nfcDongleInfo.m_bIntegrity = true;
                        nfcDongleInfo.BTN_keyDownload.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, nfcDongleInfo.BTN_keyDownload));
                    }
                }
                else
                {
                    ClsMassge.SendPopup("환경설정", "서버접속 정보가 변경되었으므로\r\n암호화키 다운로드를 실행하세요.");
                }

            }
        }



        /// <summary>
        /// Fills the log level combo box and selects the stored level. The loop adds only the first
        /// six names, TRACE through FATAL. If the stored level matches none of them, nIndex stays 0
        /// and TRACE is selected.
        /// </summary>
        private void CbLogLevel()
        {
            try
            {
                string[] strArray = { "TRACE", "DEBUG", "INFO", "WARN", "ERROR", "FATAL", "SYSTEM" };

                this.extraDev.cb_logLevel.Items.Clear();
                int nIndex = 0;

                // The upper bound is 6, so the seventh array entry is never added.
                for (int i = 0; i < 6; i++)
                {
                    this.extraDev.cb_logLevel.Items.Add(strArray[i]);
                    if (strArray[i] == ClsConfig.m_sLogLevel) nIndex = i;
                }
                this.extraDev.cb_logLevel.SelectedIndex = nIndex;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "CbLogLevel", 660);

            }


        }

        /// <summary>
        /// Fills the day count combo box with 0 to 31 and selects the day count derived from the
        /// stored sniffer date. m_bSniffer and the sniffer checkbox are true whenever that count is
        /// not 0.
        /// </summary>
        private void CbSnifferDay()
        {
            try
            {
                int nIndex = 0;
                string strDiffDay = ClsDate.GetDiffNowDay(ClsConfig.m_sSnifferDate);
                // A result starting with "-" has the sign removed, e.g. "-5" becomes "5" and
                // selects item 5. Any other result is treated as "0".
                if(strDiffDay.StartsWith("-") == false)
                {
                    strDiffDay = "0";
                }
                else
                {
                    strDiffDay = strDiffDay.Replace("-", "");
                }

                for (int i = 0; i < 32; i++)
                {
                    this.extraDev.cb_snifferDay.Items.Add(i.ToString());
                    // A count above 31 matches no item, so nIndex stays 0 and the sniffer shows as
                    // off.
                    if (i.ToString() == strDiffDay) nIndex = i;
                }
                
                this.extraDev.cb_snifferDay.SelectedIndex = nIndex;

                m_bSniffer = nIndex != 0;
                this.extraDev.cb_sniffer.IsChecked = m_bSniffer;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "CbSnifferDay", 694);

            }


        }


        #endregion

        #region [SerialPort 스캔]

        /// <summary>
        /// Called from the constructor before any stored values are applied, because SelectedItem
        /// needs matching items to be present. An exception is logged and leaves the lists as far
        /// as they were filled.
        /// </summary>
        private void SerialPort_Scan()
        {
            try
            {
                string[] ports = System.IO.Ports.SerialPort.GetPortNames();
                // Sorting uses the default string comparer, so "COM10" comes before "COM2".
                Array.Sort<string>(ports);

                String[] strSpeed = { "9600", "19200", "38400", "57600", "115200" };

                //콤보박스 초기화
                this.readerInfo.cb_port.Items.Clear();
                this.nfcDongleInfo.cb_port.Items.Clear();
                this.extraSignpad.cb_port.Items.Clear();
                this.extraBarcode.cb_port.Items.Clear();
                this.extraCat.cb_port.Items.Clear();

                //콤보박스에 아이템 추가
                this.readerInfo.cb_port.Items.Add("");
                this.nfcDongleInfo.cb_port.Items.Add("");
                this.extraSignpad.cb_port.Items.Add("");
                this.extraBarcode.cb_port.Items.Add("");
                this.extraCat.cb_port.Items.Add("");

                foreach (string port in ports)
                {
                    this.readerInfo.cb_port.Items.Add(port);
                    this.nfcDongleInfo.cb_port.Items.Add(port);
                    this.extraSignpad.cb_port.Items.Add(port);
                    this.extraBarcode.cb_port.Items.Add(port);
                    this.extraCat.cb_port.Items.Add(port);
                }

                foreach (string speed in strSpeed)
                {
                    this.extraSignpad.cb_speed.Items.Add(speed);
                    this.extraBarcode.cb_speed.Items.Add(speed);
                    this.extraCat.cb_speed.Items.Add(speed);
                }

                // Default speeds are set before the constructor applies the stored rates: index 0
                // is 9600 for the barcode and index 2 is 38400 for the others. A stored rate that
                // matches a list item replaces the default.
                this.extraBarcode.cb_speed.SelectedIndex = 0;
                // 서명패드 기본 Speed 38400
                this.extraSignpad.cb_speed.SelectedIndex = 2;
                // 카드단말 기본 Speed 38400
                this.extraCat.cb_speed.SelectedIndex = 2;
                // The reader and dongle have no speed list. Their speed is always set to 115200
                // here and saved from these text boxes.
                this.readerInfo.tb_speed.Text = "115200";
                this.nfcDongleInfo.tb_speed.Text = "115200";
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "SerialPort_Scan", 763);

            }

        }

        #endregion

        #region [이벤트핸들러]

        private void ShopInfo_Click(object sender, RoutedEventArgs e)
        {
            this.PageArea.Navigate(shopInfo);
        }

        private void ReaderInfo_Click(object sender, RoutedEventArgs e)
        {
            this.PageArea.Navigate(readerInfo);
        }


        /// <summary>
        /// Reopens the sub page whose button is checked. With none checked, it falls back to the
        /// sign pad page.
        /// </summary>
        private void ExtraInfo_Click(object sender, RoutedEventArgs e)
        {

            // 부가장치 레이아웃 보여지기 처리
            this.PageArea.Navigate(this.extraInfo);

            if (this.extraInfo.ExtraSignpad.IsChecked == true)
            {
                this.extraInfo.ExtraInfoArea.Navigate(this.extraSignpad);
            }
            else if (this.extraInfo.ExtraBarcode.IsChecked == true)
            {
                this.extraInfo.ExtraInfoArea.Navigate(this.extraBarcode);
            }
            else if (this.extraInfo.ExtraCat.IsChecked == true)
            {
                this.extraInfo.ExtraInfoArea.Navigate(this.extraCat);
            }
            else if (this.extraInfo.ExtraDev.IsChecked == true)
            {
                this.extraInfo.ExtraInfoArea.Navigate(this.extraDev);
            }
            else
            {
                this.extraInfo.ExtraInfoArea.Navigate(this.extraSignpad);
            }
        }

        private void ExtraSignpad_Click(object sender, RoutedEventArgs e)
        {
            // 부가장치의 서명페드 화면 보여지기 처리
            this.extraInfo.ExtraInfoArea.Navigate(this.extraSignpad);
        }

        private void ExtraBarcode_Click(object sender, RoutedEventArgs e)
        {
            // 부가장치의 바코드 화면 보여지기 처리
            this.extraInfo.ExtraInfoArea.Navigate(this.extraBarcode);
        }

        private void ExtraCat_Click(object sender, RoutedEventArgs e)
        {
            // 부가장치의 카드단말 화면 보여지기 처리
            this.extraInfo.ExtraInfoArea.Navigate(this.extraCat);
        }
        private void ExtraDev_Click(object sender, RoutedEventArgs e)
        {
            // 부가장치의 개발자옵션 화면 보여지기 처리
            this.extraInfo.ExtraInfoArea.Navigate(this.extraDev);
        }

        private void FunctionInfo_Click(object sender, RoutedEventArgs e)
        {
            this.PageArea.Navigate(functionInfo);
        }



        private void NFCDongleInfo_Click(object sender, RoutedEventArgs e)
        {
            this.PageArea.Navigate(this.nfcDongleInfo);
        }


        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // If the user has saved at least once in this session, the window closes directly.
            // Otherwise it closes only when the Yes/No popup returns 1.
            if (m_bSave == false)
            {
                if (ClsMassge.SendPopupYesNo("환경설정", "저장하지 않고 종료하시겠습니까?") == 1)
                {
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Toggles developer options in memory on each double-click. Save_Click later writes
        /// m_sDevOpt_YN, so the toggle is kept if the user saves afterward.
        /// </summary>
        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (NvlToBool(ClsConfig.m_sDevOpt_YN))
            {
                //저장은 하지 않음
                ClsConfig.m_sDevOpt_YN = "N";
                ClsMassge.SendPopup("개발자옵션", "개발자옵션이 비활성화 되었습니다.");
                this.extraInfo.ExtraDev.Visibility = Visibility.Collapsed;

                //개발자옵션 화면이 보여지는 상태일 경우 부가장치초기화면으로 변경
                if (this.extraInfo.ExtraDev.IsChecked == true)
                {
                    this.extraInfo.ExtraInfoArea.Navigate(this.extraSignpad);
                    this.extraInfo.ExtraSignpad.IsChecked = true;
                }
            }
            else
            {
                ClsConfig.m_sDevOpt_YN = "Y";
                ClsMassge.SendPopup("개발자옵션", "개발자옵션이 활성화 되었습니다.\r\n[부가장치설정]->[개발자옵션]");
                this.extraInfo.ExtraDev.Visibility = Visibility.Visible;

                //개발자옵션 화면으로 자동 변경
                this.PageArea.Navigate(this.extraInfo);
                this.extraInfo.ExtraInfoArea.Navigate(this.extraDev);
                this.extraInfo.ExtraDev.IsChecked = true;
            }
        }

        #endregion
    }


}
