/*
 * Keeps the program's settings in static string fields and moves them to and from an ini file
 * beside the executable, through the Win32 profile-string calls. The static constructor runs
 * first: it writes a default ini if none exists. If that file has no COMMON ExecuteDate, the run
 * counts as the first one: it stamps the date and seeds values from a legacy ini, or else from
 * FixConfig.ini. LoadConfig then copies every key into the fields and passes the result on to
 * logging, language resources, serial devices and the tray menu. ReadConfig and WriteConfig share
 * one lock, and each write through the merchant-data overload reloads everything by default.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using BralaRel.Common;


namespace BralaRel.Data
{
    /// <summary>
    /// Static field initializers run before the static constructor body, so the path fields and the
    /// lock object below are set by the time the constructor calls CreateConfig and ReadConfig.
    /// </summary>
    public static class ClsConfig
    {
        #region 전역변수
        /// <summary>
        /// Shared by ReadConfig and WriteConfig so that profile reads and writes from different
        /// threads run one at a time; the direct WritePrivateProfileString calls in
        /// WriteSetUpConfig do not take it.
        /// </summary>
        private static object m_lockCfgObj = new object();
        //서버와의 통신시의 무결성 XML
        public static ClsXML m_clsIntegrityXML = new ClsXML();
        #endregion


        #region 주요 경로

        /// <summary>
        /// 프로그램 명(예시: TORLEVEXSecure.exe)
        /// </summary>
        public static string m_sAppName = AppDomain.CurrentDomain.FriendlyName;

        /// <summary>
        /// 실행파일(*.exe)이 있는 곳(예시: D:\Solution\TORLEVEXSecureTest\TORLEVEXSecure\bin\Debug\net5.0-windows\)
        /// </summary>
        public static string m_sAppStartupPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Asesmbly 의 AssemblyVersion 적용
        /// </summary>
        public static string m_sAppVersion = System.Windows.Forms.Application.ProductVersion;


        /// <summary>
        /// MAC 주소 기준 장치 시리얼 생성을 위한 Mac 주소가공
        /// </summary>
        public static string[] m_arrOSInfo = null;
        public static string m_strMACAddr = string.Empty;

        /// <summary>
        /// 환경파일(*.ini) 경로
        /// </summary>
        public static string m_sDirConfigPath = m_sAppStartupPath + @"Config\";

        /// <summary>
        /// DB파일(*.dat) 경로
        /// </summary>
        public static string m_sDirDataPath = m_sAppStartupPath + @"Data\";

        /// <summary>
        /// Img 경로
        /// </summary>
        public static string m_sDirImgPath = m_sAppStartupPath + @"Img\";

        /// <summary>
        /// 환경파일
        /// </summary>
        public static string m_sCfgFullFilePath = m_sAppStartupPath + @"Config\" + System.Windows.Forms.Application.ProductName + ".ini";

        /// <summary>
        /// 시작배경 Png
        /// </summary>
        public static string m_sLogoFullFilePath = m_sAppStartupPath + @"Config\CashIC_Choice_CI.png";

        /// <summary>
        /// 실과금 서버와의 통신시의 무결성 XML 경로
        /// </summary>
        public static string m_sIC_IntegrityXMLPath = m_sAppStartupPath + @"Config\IC_IntegrityXML.xml";

        /// <summary>
        /// NFC서버와의 통신시의 무결성 XML 경로
        /// </summary>
        public static string m_sNFC_IntegrityXMLPath = m_sAppStartupPath + @"Config\NFC_IntegrityXML.xml";

        /// <summary>
        /// 가맹점정보 무결성 XML 경로
        /// </summary>
        public static string m_sShopInfoXMLPath = m_sAppStartupPath + @"Config\ShopInfoXML.xml";
        #endregion


        #region 주요변수
        /// <summary>
        /// 프로그램 SETUP 시작 여부
        /// </summary>
        public static bool m_bSetupStart = false;
        /// <summary> 사업자 번호    - 예시: 1234567890 </summary>
        public static string m_sBusi_No = "";
        /// <summary> 터미널 ID    - 예시: 1000000001 </summary>
        public static string m_sTerm_Id = "";
        /// <summary> 결제코드    </summary>
        public static string m_sPos_Cd = "";
        /// <summary> 가맹점 상호    - 한글 예시:가나다라마바사아자차카타파하 </summary>
        public static string m_sShop_Name = "";
        /// <summary> 대표자    - 한글 예시:가나다라마바사아자차카타파하 </summary>
        public static string m_sShop_Owner = "";
        /// <summary> 매장전화번호 </summary>
        public static string m_sShop_TelNo = "";
        /// <summary> 가맹점 주소 </summary>
        public static string m_sShop_Addr = "";
        /// <summary> 호출전화번호 </summary>
        public static string m_sShop_CallNo = "";
        /// <summary> POS ID </summary>
        public static string m_sShop_PosId = "";
        /// <summary> 설치날짜 </summary>
        public static string m_sShop_Date = "";
        /// <summary> 연결서버 </summary>
        public static string m_sServer_Conn = "";
        /// <summary> 무서명 비밀번호 생략 가능 금액    - 예시: 50000 </summary>
        public static string m_sNOCVM_Amt = "";
        /// <summary> 복수단말 운영여부    - 예시: Y </summary>
        public static string m_sMultiTerm_YN = "";
        /// <summary> 실과금 무서명, 비밀번호 생략 가능 여부    - 예시: N </summary>
        public static string m_sCashIC_NoPin_YN = "";
        /// <summary> 로그레벨    - 예시: DEBUG </summary>
        public static string m_sLogLevel = "";

        /// <summary> [READER_INFO] Port    - 예시: 9 </summary>
        public static string m_sReader_Port = "";
        /// <summary> [READER_INFO] 통신속도    - 예시: 9600 </summary>
        public static string m_sReader_Rate = "";
        /// <summary> [READER_INFO] 리더기대기시간 초    - 예시: 10 </summary>
        public static string m_sReader_WaitTime = "";
        /// <summary> [READER_INFO] 마그네틱 CARD FALLBACK 운영여부   - 예시: N </summary>
        public static string m_sReader_Fallback_YN = "";
        /// <summary> [READER_INFO] 자동 FALLBACK 운영여부    - 예시: N </summary>
        public static string m_sReader_Auto_Fallback_YN = "";
        /// <summary> [READER_INFO] NFC DONGLE Port    - 예시: 10 </summary>
        public static string m_sNFCDongle_Port = "";
        /// <summary> [READER_INFO] NFC DONGLE 통신속도    - 예시: 115200 </summary>
        public static string m_sNFCDongle_Rate = "";
        /// <summary> [READER_INFO] NFC DONGLE 연결여부    - 예시: N </summary>
        public static string m_sNFCDongle_YN = "";
        /// <summary> [SIGNPAD_INFO] 싸인패드 통신PORT    - 예시: 8 </summary>
        public static string m_sSign_Port = "";
        /// <summary> [SIGNPAD_INFO] 싸인패드 통신속도    - 예시: 38400 </summary>
        public static string m_sSign_Rate = "";
        /// <summary> [SIGNPAD_INFO] 싸인패드 연결여부    - 예시: Y </summary>
        public static string m_sSign_YN = "";
        /// <summary> [SIGNPAD_INFO] 셀프단말기 싸인 사용여부    - 예시: N </summary>
        public static string m_sSign_SelfYN = "";
        /// <summary> [SIGNPAD_INFO] 싸인시간    - 예시: 15 초 </summary>
        public static string m_sSign_Time = "";
        /// <summary> [SIGNPAD_INFO] 암호시간    - 예시: 30 초 </summary>
        public static string m_sPin_Time = "";
        /// <summary> [SIGNPAD_INFO] 디지털싸인 저장경로    - 예시: C:\TORLEVEXSecure\Save\Sign </summary>
        public static string m_sSign_Path = "";
        /// <summary> [SIGNPAD_INFO] 현금결제시 서명 운영여부    - 예시: Y </summary>
        public static string m_sSign_PayYN = "";
        /// <summary> [BARCODE_INFO] 바코드 스캐너 연결여부    - 예시: N </summary>
        public static string m_sBarcode_YN = "";
        /// <summary> [BARCODE_INFO] BarCode Port    - 예시: 12 </summary>
        public static string m_sSerialBar_Port = "";
        /// <summary> [BARCODE_INFO] BarCode 통신속도    - 예시: 9600 </summary>
        public static string m_sSerialBar_Rate = "";
        /// <summary> [BARCODE_INFO] USB BarCode 운영여부    - 예시: Y </summary>
        public static string m_sUSBBar_YN = "";
        /// <summary> [BARCODE_INFO] USB BarCode Enter Excute 운영여부    - 예시: Y </summary>
        public static string m_sUSBBarEnter_YN = "";
        /// <summary> [FUNCTION_INFO] 복수단말운영여부    - 예시: N </summary>
        public static string m_sMultiCard_YN = "";
        /// <summary> [FUNCTION_INFO] 무인택시매장 여부    - 예시: N </summary>
        public static string m_sPOS_SelfYN = "";
        /// <summary> [FUNCTION_INFO] 무인택시매장 인쇄가능번호    - 예시: 0 </summary>
        public static string m_sPOS_SelfPrt = "";
        /// <summary> [FUNCTION_INFO] 자동자금화 금지단말 여부    - 예시: N </summary>
        public static string m_sPOS_Self_OFFPG_YN = "";
        /// <summary> [FUNCTION_INFO] 언어설정    - 예시: ko-KR </summary>
        public static string m_sPOS_LANG = "";
        /// <summary> [FUNCTION_INFO] 무인택시매장 인쇄가능번호    - 예시: </summary>
        public static string m_sPOS_Self_Term_Id = "";


        /// <summary> 가맹점 서버의 Socket Port    - 예시: 29001 </summary>
        public static string m_sSock_Port = ""; //가맹점 서버의 Socket Port
        /// <summary> Tls 사용여부    - 예시: N </summary>
        public static string m_sSock_TLS_YN = "";
        /// <summary> Tray Icon </summary>
        public static string m_sTrayIconName = "";


        /// <summary> 캣장치포트    - 예시: 4 </summary>
        public static string m_sCat_Port = "";
        /// <summary> 캣장치 통신속도    - 예시: 38400 </summary>
        public static string m_sCat_Rate = "";
        /// <summary> 캣장치 TCP 사용여부    - 예시: N </summary>
        public static string m_sCat_Tcp_YN = "";
        /// <summary> 캣장치 TCP IP    - 예시:  </summary>
        public static string m_sCat_Tcp_IP = "";
        /// <summary> 캣장치 TCP PORT    - 예시:  </summary>
        public static string m_sCat_Tcp_Port = "";

        /// <summary>
        /// Filled only by LoadConfig from READER_INFO with no default, so each is an empty string
        /// when its key is missing or blank; nothing in this class writes them back to the ini.
        /// </summary>
        public static string m_sReader_SerialNo = ""; // 블루투스 리더기 장치 시리얼 번호
        public static string m_sReader_KtcNo = "";  // 블루투스 리더기 장치 KTC 번호
        public static string m_sReader_FirmVer = "";  // 블루투스 리더기 펌웨어 버전

        /// <summary>
        /// Read from READER_INFO like the reader fields above; the serial number, KTC number and
        /// firmware have no default, while the two YN flags default to "N".
        /// </summary>
        public static string m_sNFCDongle_SerialNo = ""; // NFC 리더기 장치 시리얼 번호
        public static string m_sNFCDongle_KtcNo = "";  // NFC 리더기 장치 KTC 번호
        public static string m_sNFCDongle_FirmVer = "";  // NFC 리더기 펌웨어 버전
        public static string m_sNFCDongle_Fallback_YN = ""; // NFC 리더기 운영여부
        /// <summary>
        /// Read from COMMON with no default, so it stays empty unless the ini sets it.
        /// </summary>
        public static string m_sDevOpt_YN = ""; // 개발시에 자동을 시작하기 위한 옵션
        public static string m_sReader_IPEK_YN = ""; //IC 리더기 신규 적용정보여부
        /// <summary>
        /// Defaults to "N" in both LoadConfig and the template written by CreateConfig.
        /// </summary>
        public static string m_sReader_Payon_YN = ""; //"Y") 실과금 + Payon 하나의 리더기로 사용 , N") 실과금 단독 사용
        public static string m_sNFCDongle_IPEK_YN = ""; //NFC 리더기 신규 적용정보여부
        /// <summary>
        /// Read from COMMON with no default value.
        /// </summary>
        public static string m_sSnifferDate = ""; // Sniffer.dll 사용을 위한 기준 날짜
        /// <summary>
        /// Defaults to "Y" when the key is missing, unlike most YN flags here.
        /// </summary>
        public static string m_sDnsConn_YN = ""; // 운영기는 "Y", 개발기는 "N"
        public static string m_sNFCDongle_CashIC_YN = ""; // NFC 리더기 NFC 결제 사용여부
        /// <summary>
        /// Unlike every other field, this one comes from the setup ini under the fixed
        /// C:\BralaRel\Config folder, not from m_sCfgFullFilePath.
        /// </summary>
        public static string m_sTransModal_YN = ""; // Modal 운영여부
        public static string m_sNFCDongle_Payon_YN = ""; // NFC 리더기 Payon 사용여부
        #endregion


        #region ○ ClsConfig : CCTOR (생성자와 같은 역할. static 이면 제일 처음 초기화 되는 영역) 
        /// <summary>
        /// 정적 생성자
        /// </summary>
        static ClsConfig()
        {
            // The first-run check depends on the order: CreateConfig runs before the read, and its
            // template has no ExecuteDate key, so a freshly created file always takes the
            // first-run branch.
            try
            {
                // 환경파일 생성
                CreateConfig();

                // 셋업파일 시작 수 신규가맹점 임을 인지
                if (string.IsNullOrEmpty(ReadConfig(@"COMMON", @"ExecuteDate", "")))
                {
                    // Set only here; a file that already carries ExecuteDate leaves it false for
                    // the whole run.
                    m_bSetupStart = true;
                    //최초 프로그램 실행일자 기록
                    WriteConfig(@"COMMON", @"ExecuteDate", ClsDate.GetNow_YYYYMMDDHHMMSS());
                    //해당 프로그램에서 만들어진 *.ini 가 없는 경우, *.ini 가 초기 설정시 만들어 지기 때문에
                    //제일 먼저 구버전 환경파일이 존재하는 경우 체크 후 반영
                    if (!LoadLagacyConfig())
                    {
                        //고정환경값 설정(ex:AppRestart 5분)
                        LoadFixConfig();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the type still initializes even when,
                // for example, creating the Config directory fails and the fields keep their
                // initial values.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, e.ToString());
            }
        }
        #endregion

        #region ○ ClsConfig : LoadConfig (환경파일을 읽어 전역 변수에 저장) 
        /// <summary>
        /// 환경파일을 읽어 전역 변수에 저장
        /// </summary>
        /// <param name="param_b_logging">상세 로깅</param>
        public static void LoadConfig(bool param_b_logging = false)
        {
            // Called again after each merchant-data write by default, so these banner lines appear
            // once per reload.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, "******************************** [가맹점 설정정보 LOAD] *****************************");
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("[{0}]", m_sCfgFullFilePath));

            // Any exception ends the remaining reads; fields read before it keep their new values
            // and later ones keep whatever they held before.
            try
            {
                // Path.Combine joins the fixed folder and file name with a backslash, so this path
                // does not follow the executable's location.
                string strSTN = System.IO.Path.Combine(@"C:\BralaRel\Config", "TORLEVEXSecureSetup.ini");
                m_sTransModal_YN = ReadConfig(@"COMMON", @"Trans_Modal_YN", "N", strSTN);

                // Keys read without a default get an empty string when they are missing or blank,
                // because ReadConfig falls back to its own default parameter.
                m_sPos_Cd = ReadConfig(@"COMMON", @"Pos_Cd");
                m_sServer_Conn = ReadConfig(@"COMMON", @"Server_Conn");
                m_sMultiTerm_YN = ReadConfig(@"COMMON", @"MultiTerm_YN", "N");
                m_sNOCVM_Amt = ReadConfig(@"COMMON", @"NOCVM_Amt", "50000");
                m_sTrayIconName = ReadConfig(@"COMMON", @"TrayIconName");
                m_sDevOpt_YN = ReadConfig(@"COMMON", @"DevOpt_YN");
                m_sDnsConn_YN = ReadConfig(@"COMMON", @"DnsConn_YN", "Y");
                // The level is applied to the logger right after it is read, so every ReadConfig
                // DEBUG line from here on is filtered by the new level.
                m_sLogLevel = ReadConfig(@"COMMON", @"Log_Level", "DEBUG");
                ClsLog.SetLogLevel(m_sLogLevel);
                m_sSnifferDate = ReadConfig(@"COMMON", @"SnifferDate");


                // If TCP_INFO has no Sock_Port, the default "29000" is used even though
                // CreateConfig's template writes 29000 explicitly.
                m_sSock_Port = ReadConfig(@"TCP_INFO", @"Sock_Port", "29000");
                m_sSock_TLS_YN = ReadConfig(@"TCP_INFO", @"Sock_TLS_YN", "N");


                m_sBusi_No = ReadConfig(@"SHOP_INFO", @"Busi_No");
                m_sTerm_Id = ReadConfig(@"SHOP_INFO", @"Term_Id");
                m_sShop_Name = ReadConfig(@"SHOP_INFO", @"Shop_Name");
                m_sShop_Owner = ReadConfig(@"SHOP_INFO", @"Shop_Owner");
                m_sShop_TelNo = ReadConfig(@"SHOP_INFO", @"Shop_TelNo");
                m_sShop_Addr = ReadConfig(@"SHOP_INFO", @"Shop_Addr");
                m_sShop_Date = ReadConfig(@"SHOP_INFO", @"Shop_Date");
                m_sShop_CallNo = ReadConfig(@"SHOP_INFO", @"Shop_CallNo");
                m_sShop_PosId = ReadConfig(@"SHOP_INFO", @"Shop_PosId");
                // The ini stores the POS ID in Base64 form, as WriteConfig(ClsMchtData) writes it,
                // so it is converted back here; an empty value is left as it is.
                if (!string.IsNullOrEmpty(m_sShop_PosId))
                    m_sShop_PosId = ClsString.Base64(false, m_sShop_PosId, false, false);

                // "-1" is the fallback for ports that are blank, for example the empty
                // Reader_Port= line in the template: ReadConfig turns an empty result into the
                // default, so the field becomes "-1" rather than "".
                m_sReader_Port = ReadConfig(@"READER_INFO", @"Reader_Port", "-1");
                m_sReader_Rate = ReadConfig(@"READER_INFO", @"Reader_Rate", "115200");
                m_sReader_WaitTime = ReadConfig(@"READER_INFO", @"Reader_WaitTime", "30");
                m_sReader_SerialNo = ReadConfig(@"READER_INFO", @"Reader_SerialNo");
                m_sReader_KtcNo = ReadConfig(@"READER_INFO", @"Reader_KtcNo");
                m_sReader_FirmVer = ReadConfig(@"READER_INFO", @"Reader_FirmVer");
                m_sReader_Fallback_YN = ReadConfig(@"READER_INFO", @"Reader_Fallback_YN", "Y");
                m_sReader_Auto_Fallback_YN = ReadConfig(@"READER_INFO", @"Reader_Auto_Fallback_YN", "N");
                m_sReader_IPEK_YN = ReadConfig(@"READER_INFO", @"Reader_IPEK_YN", "N");
                m_sReader_Payon_YN = ReadConfig(@"READER_INFO", @"Reader_Payon_YN", "N");

                // The NFC dongle keys live in READER_INFO, matching the template in CreateConfig,
                // which writes them after a blank line in that same section.
                m_sNFCDongle_Port = ReadConfig(@"READER_INFO", @"NFCDongle_Port", "-1");
                m_sNFCDongle_Rate = ReadConfig(@"READER_INFO", @"NFCDongle_Rate", "115200");
                m_sNFCDongle_YN = ReadConfig(@"READER_INFO", @"NFCDongle_YN", "N");
                m_sNFCDongle_SerialNo = ReadConfig(@"READER_INFO", @"NFCDongle_SerialNo");
                m_sNFCDongle_KtcNo = ReadConfig(@"READER_INFO", @"NFCDongle_KtcNo");
                m_sNFCDongle_FirmVer = ReadConfig(@"READER_INFO", @"NFCDongle_FirmVer");
                m_sNFCDongle_Fallback_YN = ReadConfig(@"READER_INFO", @"NFCDongle_Fallback_YN", "N");
                m_sNFCDongle_IPEK_YN = ReadConfig(@"READER_INFO", @"NFCDongle_IPEK_YN", "N");

                // These two flags exist only in READER_INFO and are not filled by
                // LoadLagacyConfig, so a migrated ini keeps the template's "N" unless it is
                // edited.
                m_sNFCDongle_CashIC_YN = ReadConfig(@"READER_INFO", @"NFCDongle_CashIC_YN", "N");
                m_sNFCDongle_Payon_YN = ReadConfig(@"READER_INFO", @"NFCDongle_Payon_YN", "N");


                // The signature pad port uses the same "-1" fallback as the other device ports,
                // which IsCAT_INFO-style checks treat as not configured.
                m_sSign_Port = ReadConfig(@"SIGNPAD_INFO", @"Sign_Port", "-1");
                m_sSign_Rate = ReadConfig(@"SIGNPAD_INFO", @"Sign_Rate", "38400");
                m_sSign_YN = ReadConfig(@"SIGNPAD_INFO", @"Sign_YN", "N");
                m_sSign_SelfYN = ReadConfig(@"SIGNPAD_INFO", @"Sign_SelfYN", "N");
                m_sSign_Time = ReadConfig(@"SIGNPAD_INFO", @"Sign_Time", "15");
                m_sPin_Time = ReadConfig(@"SIGNPAD_INFO", @"Pin_Time", "30");
                m_sSign_Path = ReadConfig(@"SIGNPAD_INFO", @"Sign_Path");
                m_sSign_PayYN = ReadConfig(@"SIGNPAD_INFO", @"Sign_PayYN", "N");

                m_sBarcode_YN = ReadConfig(@"BARCODE_INFO", @"BarCode_YN", "N");
                m_sSerialBar_Port = ReadConfig(@"BARCODE_INFO", @"SerialBar_Port", "-1");
                m_sSerialBar_Rate = ReadConfig(@"BARCODE_INFO", @"SerialBar_Rate", "9600");
                m_sUSBBar_YN = ReadConfig(@"BARCODE_INFO", @"USBBar_YN", "Y");
                m_sUSBBarEnter_YN = ReadConfig(@"BARCODE_INFO", @"USBBarEnter_YN", "Y");


                // Whether the TCP pair or the serial pair of these values matters is chosen by
                // CAT_Tcp_YN in IsCAT_INFO.
                m_sCat_Port = ReadConfig(@"CAT_INFO", @"CAT_Port", "-1");
                m_sCat_Rate = ReadConfig(@"CAT_INFO", @"CAT_Rate", "38400");
                m_sCat_Tcp_YN = ReadConfig(@"CAT_INFO", @"CAT_Tcp_YN", "N");
                m_sCat_Tcp_IP = ReadConfig(@"CAT_INFO", @"CAT_Tcp_IP");
                m_sCat_Tcp_Port = ReadConfig(@"CAT_INFO", @"CAT_Tcp_Port");


                // FUNCTION_INFO flags default to "N", and POS_SelfPrt to "0", when the keys are
                // missing.
                m_sMultiCard_YN = ReadConfig(@"FUNCTION_INFO", @"MultiCard_YN", "N");
                m_sPOS_SelfYN = ReadConfig(@"FUNCTION_INFO", @"POS_SelfYN", "N");
                m_sPOS_SelfPrt = ReadConfig(@"FUNCTION_INFO", @"POS_SelfPrt", "0");
                m_sPOS_Self_OFFPG_YN = ReadConfig(@"FUNCTION_INFO", @"POS_Self_OFFPG_YN", "N");
            
                // The key name reads ChshIC_NoPin_YN, the same spelling the template in
                // CreateConfig writes, so the two stay matched.
                m_sPOS_Self_Term_Id = ReadConfig(@"FUNCTION_INFO", @"POS_Self_Term_Id", "");
                m_sCashIC_NoPin_YN = ReadConfig(@"FUNCTION_INFO", @"ChshIC_NoPin_YN", "N");
                // The language is passed straight to LoadLangCulture, which stores it in
                // m_sPOS_LANG and skips all work when it equals the value already loaded.
                LoadLangCulture(ReadConfig(@"FUNCTION_INFO", @"POS_LANG", "ko-KR"));

                // Each device object is reinitialized only if it already exists, so a LoadConfig
                // call before those objects are created updates the fields but touches no device.
                if (App.g_clsSerial_IC != null)
                    App.g_clsSerial_IC.Init(Spec.TYPE_SPEC.IC, ClsConfig.m_sReader_Port, ClsConfig.m_sReader_Rate);
                if (App.g_clsSerial_NFC != null)
                    App.g_clsSerial_NFC.Init(Spec.TYPE_SPEC.NFC, ClsConfig.m_sNFCDongle_Port, ClsConfig.m_sNFCDongle_Rate);
                if (App.g_clsSerial_BizPAD != null)
                    App.g_clsSerial_BizPAD.Init(Spec.TYPE_SPEC.PAD, ClsConfig.m_sSign_Port, ClsConfig.m_sSign_Rate);
                if (App.g_clsSerial_CatPAD != null)
                    App.g_clsSerial_CatPAD.Init(Spec.TYPE_SPEC.PAD, ClsConfig.m_sCat_Port, ClsConfig.m_sCat_Rate);
                if (App.g_cls_SerialB != null)
                    App.g_cls_SerialB.Init(ClsConfig.m_sSerialBar_Port, ClsConfig.m_sSerialBar_Rate);

                // The tray menu tag is refreshed on every load, including an empty name when
                // TrayIconName is blank.
                App.SetMenuTagName(m_sTrayIconName);

                // 로깅
                if (param_b_logging) PrintConfig();
            }
            catch (Exception ex)
            {
                // A failure here is logged at TOAST level rather than ERROR as in the static
                // constructor.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Reports whether the current fields describe a usable CAT connection: in TCP mode both IP
        /// and port must be non-empty; otherwise the serial port must parse to zero or more and the
        /// rate must be non-empty.
        /// </summary>
        public static bool IsCAT_INFO()
        {
            // CAT_Tcp_YN picks the mode, so serial settings are ignored when it is on, and TCP
            // settings are ignored when it is off.
            if (ClsString.NvlToBool(m_sCat_Tcp_YN))
            {
                if (string.IsNullOrEmpty(m_sCat_Tcp_IP)
                || string.IsNullOrEmpty(m_sCat_Tcp_Port))
                {
                    return false;
                }
            }
            else
            {
                // With LoadConfig's fallback, a blank CAT_Port becomes "-1", which fails this
                // check; for example CAT_Port=4 with CAT_Rate=38400 passes.
                if (ClsString.NvlToInt32(m_sCat_Port, -1) < 0
                 || string.IsNullOrEmpty(m_sCat_Rate))
                {
                    return false;
                }
            }
            // Reached when the branch chosen above finds every needed value present.
            return true;
        }


        #region ○ ClsConfig : ReadConfig (환경파일의 섹션에서 키에 해당하는 값을 읽어들임) 
        /// <summary>환경파일의 섹션에서 키에 해당하는 값을 읽어들임</summary>
        /// <param name="section">환경파일 섹션(ex: [GATEWAY] = GATEWAY</param>
        /// <param name="key">키명</param>
        /// <param name="def">default 값</param>
        /// <param name="file">폴더 경로</param> 
        public static string ReadConfig(string section, string key, string def = "", string file = "")
        {
            // Reads one key with a 2048-character buffer; the file parameter lets the legacy
            // import and the setup ini use the same routine as the main ini.
            string retValue = string.Empty;
            // The same length is passed to GetPrivateProfileString below, so longer values come
            // back cut to fit the buffer.
            StringBuilder sbTmp = new StringBuilder(2048);

            // An empty file argument means the main ini under Config, named after the product.
            if (string.IsNullOrEmpty(file)) file = m_sCfgFullFilePath;

            try
            {
                // Holding the shared lock keeps a read from running alongside a WriteConfig on
                // another thread.
                lock (m_lockCfgObj)
                {
                    ClsWin32Api.GetPrivateProfileString(section, key, def, sbTmp, 2048, file);
                }
            }
            catch (Exception e)
            {
                // On an exception the result is forced to the default, so callers always get a
                // string and never see the error.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, e.ToString());
                sbTmp.Clear();
                sbTmp.Append(def);
            }

            retValue = sbTmp.ToString();
            // An empty result, whether from a missing key or an empty one like "Reader_Port=", is
            // replaced by def: Reader_Port with def "-1" yields "-1".
            if (retValue.Length <= 0) retValue = def;
            // Every read is logged at DEBUG with section, key, default and final value, which
            // makes the fallback visible in the log.
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.CONFIG, string.Format("[{0}][{1}][{2}][{3}]", section, key, def, retValue));
            return retValue;
        }
        #endregion


        #region ○ ClsConfig : WriteConfig (환경파일의 섹션에서 키를 찾아 해당하는 값을 기록) 
        /// <summary>환경파일의 섹션에서 키를 찾아 해당하는 값을 기록</summary>
        /// <param name="section">환경파일 섹션(ex: [GATEWAY] = GATEWAY</param>
        /// <param name="key">키명</param>
        /// <param name="value">값</param>
        /// <param name="file">폴더 경로</param> 
        public static void WriteConfig(string section, string key, string value, string file = "")
        {
            // The same empty-path rule as ReadConfig: with no file given, the main ini is written.
            if (string.IsNullOrEmpty(file)) file = m_sCfgFullFilePath;
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.CONFIG, string.Format("[{0}][{1}][{2}]", section, key, value));

            try
            {
                // Same lock as ReadConfig, so writes and reads through these two methods never
                // overlap.
                lock (m_lockCfgObj)
                {
                    ClsWin32Api.WritePrivateProfileString(section, key, value, file);
                }
            }
            catch (Exception ex)
            {
                // Write failures are logged only; callers such as LoadLagacyConfig carry on with
                // the next key.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Records the socket port and the executable's folder in the setup ini, without the shared
        /// lock, by calling the Win32 API directly.
        /// </summary>
        public static void WriteSetUpConfig()
        {
            try
            {

                string strSTN = System.IO.Path.Combine(@"C:\BralaRel\Config", "TORLEVEXSecureSetup.ini");
                // Uses whatever m_sSock_Port holds at call time, so LoadConfig must have run first
                // for it to be set.
                ClsWin32Api.WritePrivateProfileString(@"COMMON", @"Sock_Port", m_sSock_Port, strSTN);
                // The port value itself becomes the section name: with port 29000 this writes
                // Setup_Path into a [29000] section, giving one entry per port.
                ClsWin32Api.WritePrivateProfileString(m_sSock_Port, @"Setup_Path", m_sAppStartupPath, strSTN);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
        }

        /// <summary>
        /// 환경설정 파일에 데이터 저장
        /// </summary>
        /// <param name="p_cls_Data">가맹점 정보</param>
        /// <param name="param_b_reload">환경파일을 다시 조회 설정</param>
        public static void WriteConfig(ClsMchtData p_cls_Data, bool param_b_reload = true)
        {
            // A null argument writes nothing and does not reload.
            if (p_cls_Data == null) return;

            // The caller's object is changed here: after the call its POS_ID holds the Base64
            // form, the same form LoadConfig decodes.
            if (!string.IsNullOrEmpty(p_cls_Data.POS_ID))
                p_cls_Data.POS_ID = ClsString.Base64(true, p_cls_Data.POS_ID, false, false);

            // Each field goes through the single-key WriteConfig, so each write takes the lock
            // separately, and a failed key does not stop the others.
            WriteConfig(@"SHOP_INFO", @"Term_Id", p_cls_Data.TERM_ID);
            WriteConfig(@"SHOP_INFO", @"Busi_No", p_cls_Data.TAX_NO);
            WriteConfig(@"SHOP_INFO", @"Shop_Name", p_cls_Data.MCHT_NAME);
            WriteConfig(@"SHOP_INFO", @"Shop_Owner", p_cls_Data.ONER_NAME);
            WriteConfig(@"SHOP_INFO", @"Shop_Addr", p_cls_Data.MCHT_ADDR);
            WriteConfig(@"SHOP_INFO", @"Shop_TelNo", p_cls_Data.MCHT_TEL_NO);
            WriteConfig(@"SHOP_INFO", @"Shop_CallNo", p_cls_Data.CALL_TEL_NO);
            WriteConfig(@"SHOP_INFO", @"Shop_PosId", p_cls_Data.POS_ID);
            WriteConfig(@"SHOP_INFO", @"Shop_Date", p_cls_Data.OTX_DT);

            // Reloading by default puts the new shop values into the static fields and reruns
            // device init, logging and language setup.
            if (param_b_reload) LoadConfig();
        }


        #region ○ ClsConfig : PrintConfig (환경파일 Text 내용 로그) 
        /// <summary>
        /// 환경파일 Text 내용 로그
        /// </summary>
        public static void PrintConfig()
        {
            // Dumps the raw text of the main ini into the log between two banner lines.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, "******************************** [가맹점 설정정보 LOAD] *****************************");

            try
            {
                // A missing file is logged as an error instead of raising one.
                if (File.Exists(m_sCfgFullFilePath))
                {
                    // Non-Unicode code pages need this provider registered under .NET Core and
                    // later before GetEncoding can return them.
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    // The text is decoded with the same code page CreateConfig uses through
                    // ClsString.GetEucKrB, so Korean values in the file read back correctly.
                    System.Text.Encoding euckr = System.Text.Encoding.GetEncoding(51949);
                    // The whole file, shop details included, goes into the log at INFO level.
                    string TEXT = File.ReadAllText(m_sCfgFullFilePath, euckr);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, TEXT);
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, string.Format("환경파일없음[{0}]", m_sCfgFullFilePath));
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, "*************************************************************************************");
        }
        #endregion

        #region ○ ClsConfig : LoadLangCulture (환경파일의 언어설정 로딩) 
        /// <summary>
        /// 환경파일의 언어설정 로딩
        /// </summary>
        /// <param name="param_s_lang"> 언어설정</param>
        public static void LoadLangCulture(string param_s_lang)
        {
            // Repeated calls with the same culture, such as each LoadConfig reload, return here
            // without touching resources.
            if (m_sPOS_LANG == param_s_lang) return;
            // The new value is stored before the culture is applied, so a culture that throws
            // below is still recorded and the next call with that value returns early.
            m_sPOS_LANG = param_s_lang;

            try
            {
                // CultureInfo throws for an unknown name; that goes to the catch below and the
                // previous UI culture stays.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(param_s_lang);

                // The merged dictionaries are copied into a list first, so the collection can be
                // changed below without changing the list being searched.
                List<ResourceDictionary> objResourceDictionary_Array = new List<ResourceDictionary>();
                foreach (ResourceDictionary resourceDictionary in System.Windows.Application.Current.Resources.MergedDictionaries)
                {
                    objResourceDictionary_Array.Add(resourceDictionary);
                }

                // With culture ko-KR, for example, this builds "Lang/Localization.ko-KR.xaml",
                // which must equal the dictionary's Source string exactly.
                string requestedCulture =
                    @"Lang/" + string.Format("Localization.{0}.xaml", Thread.CurrentThread.CurrentUICulture);
                // Matching is by OriginalString, so the dictionary must have been merged with this
                // same relative URI.
                ResourceDictionary resourceDictionary1 =
                    objResourceDictionary_Array.Find(d => d.Source.OriginalString == requestedCulture);
                if (resourceDictionary1 == null)
                {
                    requestedCulture = "Localization.ko-KR" + ".xaml";
                    resourceDictionary1 =
                        objResourceDictionary_Array.Find(d => d.Source.OriginalString == requestedCulture);
                }
                else
                {
                    // Removing and re-adding moves the dictionary to the end of
                    // MergedDictionaries, and in WPF the last merged dictionary wins when keys
                    // clash, so its strings take effect.
                    System.Windows.Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary1);
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDictionary1);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
        }
        #endregion


        #region ○ ClsConfig : CreateConfig (신규가맹점을 위한 기본 환경파일 생성) 
        /// <summary>
        /// 신규가맹점을 위한 기본 환경파일 생성
        /// </summary>
        public static bool CreateConfig()
        {
            // Returns true only when a new file was written; an existing file is left untouched
            // and yields false.
            bool bRet = false;
            // Runs outside the try, so a failure to create the folder goes up to the caller, which
            // in the static constructor is logged there.
            if (!System.IO.Directory.Exists(m_sDirConfigPath))
                System.IO.Directory.CreateDirectory(m_sDirConfigPath);

            StringBuilder sb = new StringBuilder();
            FileStream fs = null;
            // The check is made once here; a file created by another process after this point is
            // not seen.
            FileInfo fileInfo = new FileInfo(m_sCfgFullFilePath);

            try
            {
                // An existing ini is never overwritten, so user edits survive restarts.
                if (!fileInfo.Exists)
                {
                    fs = File.Create(m_sCfgFullFilePath);
                    System.Threading.Monitor.Enter(fs);

                    // The template leaves out COMMON ExecuteDate, which is what makes the static
                    // constructor treat the run as the first one.
                    sb.AppendLine(@"[COMMON]");
                    sb.AppendLine(@"Pos_Cd=");
                    sb.AppendLine(@"Server_Conn=");
                    sb.AppendLine(@"MultiTerm_YN=N");
                    sb.AppendLine(@"NOCVM_Amt=50000");
                    sb.AppendLine(@"TrayIconName=");
                    sb.AppendLine(@"Log_Level=");
                    sb.AppendLine(string.Empty);

                    sb.AppendLine(@"[TCP_INFO]");
                    sb.AppendLine(@"Sock_Port=29000");
                    sb.AppendLine(string.Empty);

                    sb.AppendLine(@"[SHOP_INFO]");
                    sb.AppendLine(@"Busi_No=");
                    sb.AppendLine(@"Term_Id=");
                    sb.AppendLine(@"Shop_Name=");
                    sb.AppendLine(@"Shop_Owner=");
                    sb.AppendLine(@"Shop_TelNo=");
                    sb.AppendLine(@"Shop_Addr=");
                    sb.AppendLine(@"Shop_Date=");
                    sb.AppendLine(@"Shop_CallNo=");
                    sb.AppendLine(@"Shop_PosId=");
                    sb.AppendLine(string.Empty);

                    sb.AppendLine(@"[READER_INFO]");
                    // Port keys are left blank, which LoadConfig turns into "-1" through
                    // ReadConfig's default.
                    sb.AppendLine(@"Reader_Port=");
                    sb.AppendLine(@"Reader_Rate=115200");
                    sb.AppendLine(@"Reader_WaitTime=30");
                    sb.AppendLine(@"Reader_SerialNo=");
                    sb.AppendLine(@"Reader_KtcNo=");
                    sb.AppendLine(@"Reader_FirmVer=");
                    sb.AppendLine(@"Reader_Fallback_YN=Y");
                    sb.AppendLine(@"Reader_Auto_Fallback_YN=N");
                    sb.AppendLine(@"Reader_Payon_YN=N");
                    sb.AppendLine(string.Empty);
                    // These NFC keys continue the READER_INFO section after the blank line; there
                    // is no separate NFC section header.
                    sb.AppendLine(@"NFCDongle_YN=N");
                    sb.AppendLine(@"NFCDongle_Port=");
                    sb.AppendLine(@"NFCDongle_Rate=115200");
                    sb.AppendLine(@"NFCDongle_SerialNo=");
                    sb.AppendLine(@"NFCDongle_KtcNo=");
                    sb.AppendLine(@"NFCDongle_FirmVer=");
                    sb.AppendLine(@"NFCDongle_Fallback_YN=N");
                    sb.AppendLine(@"NFCDongle_CashIC_YN=N");
                    sb.AppendLine(@"NFCDongle_Payon_YN=N");
                    sb.AppendLine(string.Empty);

                    sb.AppendLine(@"[SIGNPAD_INFO]");
                    sb.AppendLine(@"Sign_Port=");
                    sb.AppendLine(@"Sign_Rate=38400");
                    sb.AppendLine(@"Sign_YN=N");
                    sb.AppendLine(@"Sign_SelfYN=N");
                    sb.AppendLine(@"Sign_Time=15");
                    sb.AppendLine(@"Pin_Time=30");
                    sb.AppendLine(@"Sign_Path=");
                    sb.AppendLine(@"Sign_PayYN=N");
                    sb.AppendLine(string.Empty);

                    sb.AppendLine(@"[BARCODE_INFO]");
                    sb.AppendLine(@"BarCode_YN=N");
                    sb.AppendLine(@"SerialBar_Port=");
                    sb.AppendLine(@"SerialBar_Rate=9600");
                    sb.AppendLine(@"USBBar_YN=Y");
                    sb.AppendLine(@"USBBarEnter_YN=Y");
                    sb.AppendLine(string.Empty);

                    sb.AppendLine(@"[CAT_INFO]");
                    sb.AppendLine(@"CAT_Tcp_YN=N");
                    sb.AppendLine(@"CAT_Port=");
                    sb.AppendLine(@"CAT_Rate=38400");
                    sb.AppendLine(@"CAT_Tcp_IP=");
                    sb.AppendLine(@"CAT_Tcp_Port=");
                    sb.AppendLine(string.Empty);

                    sb.AppendLine(@"[FUNCTION_INFO]");
                    sb.AppendLine(@"MultiCard_YN=N");
                    sb.AppendLine(@"POS_SelfYN=N");
                    sb.AppendLine(@"POS_Self_OFFPG_YN=N");
                    sb.AppendLine(@"ChshIC_NoPin_YN=N");
                    sb.AppendLine(@"POS_Self_Term_Id=");
                    sb.AppendLine(string.Empty);

                    // The text is stored in the Korean code page that PrintConfig also uses to
                    // read it back.
                    byte[] contents = ClsString.GetEucKrB(sb.ToString());
                    fs.Write(contents, 0, contents.Length);
                    fs.Flush();
                    // Set only after the bytes are written and flushed, so an exception before
                    // this point returns false.
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }
            finally
            {
                // The stream is closed in finally, so the new file is not left open when writing
                // fails.
                if (fs != null)
                {
                    System.Threading.Monitor.Exit(fs);
                    fs.Close();
                }
            }

            // False covers both "file already existed" and "creation failed"; the static
            // constructor ignores the result.
            return bRet;
        }
        #endregion


        #region ○ ClsConfig : LoadLagacyConfig (구버전 환경파일 설정에 필요한 값이 있는경우 환경파일 생성시 반영) 
        /// <summary>
        /// 구버전 환경파일 설정에 필요한 값이 있는경우 환경파일 생성시 반영
        /// </summary>
        private static bool LoadLagacyConfig()
        {
            // Copies settings from a legacy ini into the new one, mapping old sections and keys to
            // new names, and returns true whenever that legacy file exists and no exception
            // occurs.
            try
            {
                string strValue = string.Empty;
                // The legacy file is looked up under a user path from ClsFunc.GetUserPath rather
                // than beside the executable.
                string sLagacyConfigPath = string.Format(@"{0}{1}", ClsFunc.GetUserPath(false), @"RenmetoSet\DaemonCFG.ini");

                // With no legacy file, the method returns false, which makes the static
                // constructor apply FixConfig.ini instead.
                if (File.Exists(sLagacyConfigPath))
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("구버전 환경파일 로딩 [{0}]", sLagacyConfigPath));
                    // DaemonCFG.ini
                    strValue = ReadConfig(@"GENERAL", @"Pos_Cd", "", sLagacyConfigPath);
                    // Each legacy value is written even when empty: a missing legacy key yields
                    // the default given to ReadConfig, which for some keys is "" and blanks the
                    // template's value.
                    WriteConfig(@"COMMON", @"Pos_Cd", strValue);
                    strValue = ReadConfig(@"GENERAL", @"MultiTerm_YN", "N", sLagacyConfigPath);
                    WriteConfig(@"COMMON", @"MultiTerm_YN", strValue);
                    strValue = ReadConfig(@"GENERAL", @"NOCVM_Amt", "50000", sLagacyConfigPath);
                    WriteConfig(@"COMMON", @"NOCVM_Amt", strValue);
                    strValue = ReadConfig(@"GENERAL", @"Busi_No", "", sLagacyConfigPath);
                    WriteConfig(@"SHOP_INFO", @"Busi_No", strValue);
                    strValue = ReadConfig(@"GENERAL", @"Term_No", "", sLagacyConfigPath);
                    WriteConfig(@"SHOP_INFO", @"Term_Id", strValue);

                    strValue = ReadConfig(@"READER", @"Reader_Port", "", sLagacyConfigPath);
                    WriteConfig(@"READER_INFO", @"Reader_Port", strValue);
                    strValue = ReadConfig(@"READER", @"Reader_WaitTime", "30", sLagacyConfigPath);
                    WriteConfig(@"READER_INFO", @"Reader_WaitTime", strValue);
                    strValue = ReadConfig(@"READER", @"Fallback_YN", "Y", sLagacyConfigPath);
                    WriteConfig(@"READER_INFO", @"Reader_Fallback_YN", strValue);

                    strValue = ReadConfig(@"NFC_DONGLE", @"NFCDongle_Port", "", sLagacyConfigPath);
                    WriteConfig(@"READER_INFO", @"NFCDongle_Port", strValue);
                    strValue = ReadConfig(@"NFC_DONGLE", @"NFCDongle_YN", "N", sLagacyConfigPath);
                    WriteConfig(@"READER_INFO", @"NFCDongle_YN", strValue);

                    strValue = ReadConfig(@"SIGN", @"Sign_Port", "", sLagacyConfigPath);
                    WriteConfig(@"SIGNPAD_INFO", @"Sign_Port", strValue);
                    // With the empty default, a missing legacy Sign_Rate writes an empty rate, and
                    // LoadConfig then reads "38400" through its own default.
                    strValue = ReadConfig(@"SIGN", @"Sign_Rate", "", sLagacyConfigPath);
                    WriteConfig(@"SIGNPAD_INFO", @"Sign_Rate", strValue);
                    strValue = ReadConfig(@"SIGN", @"VSign_YN", "N", sLagacyConfigPath);
                    WriteConfig(@"SIGNPAD_INFO", @"Sign_SelfYN", strValue);
                    // A legacy VSign_YN of "Y" turns on both Sign_SelfYN and Sign_YN; otherwise
                    // Sign_YN is copied from the legacy key.
                    if (strValue == "Y") WriteConfig(@"SIGNPAD_INFO", @"Sign_YN", "Y");
                    else
                    {
                        strValue = ReadConfig(@"SIGN", @"Sign_YN", "N", sLagacyConfigPath);
                        WriteConfig(@"SIGNPAD_INFO", @"Sign_YN", strValue);
                    }
                    strValue = ReadConfig(@"SIGN", @"Sign_Time", "15", sLagacyConfigPath);
                    WriteConfig(@"SIGNPAD_INFO", @"Sign_Time", strValue);
                    strValue = ReadConfig(@"SIGN", @"Sign_Path", "", sLagacyConfigPath);
                    WriteConfig(@"SIGNPAD_INFO", @"Sign_Path", strValue);

                    // The USB and serial blocks run in order, so when both legacy flags are on the
                    // serial block runs last and leaves USBBar_YN as "N".
                    strValue = ReadConfig(@"BARCODE", @"USBBar_YN", "", sLagacyConfigPath);
                    if (ClsString.NvlToBool(strValue))
                    {
                        WriteConfig(@"BARCODE_INFO", @"BarCode_YN", "Y");
                        WriteConfig(@"BARCODE_INFO", @"USBBar_YN", "Y");
                        strValue = ReadConfig(@"BARCODE", @"USBBarEnter_YN", "Y", sLagacyConfigPath);
                        WriteConfig(@"BARCODE_INFO", @"USBBarEnter_YN", strValue);

                    }
                    // Either block sets BarCode_YN to "Y"; if neither flag is on, the template's
                    // barcode values are kept.
                    strValue = ReadConfig(@"BARCODE", @"SerialBar_YN", "", sLagacyConfigPath);
                    if (ClsString.NvlToBool(strValue))
                    {
                        WriteConfig(@"BARCODE_INFO", @"BarCode_YN", "Y");
                        WriteConfig(@"BARCODE_INFO", @"USBBar_YN", "N");
                        strValue = ReadConfig(@"BARCODE", @"SerialBar_Port", "", sLagacyConfigPath);
                        WriteConfig(@"BARCODE_INFO", @"SerialBar_Port", strValue);
                        strValue = ReadConfig(@"BARCODE", @"SerialBar_Rate", "", sLagacyConfigPath);
                        WriteConfig(@"BARCODE_INFO", @"SerialBar_Rate", strValue);
                    }

                    // The legacy keys map onto differently named new ones: CashIC_YN onto
                    // MultiCard_YN and Sale_YN onto POS_SelfYN.
                    strValue = ReadConfig(@"FUNCTION", @"CashIC_YN", "N", sLagacyConfigPath);
                    WriteConfig(@"FUNCTION_INFO", @"MultiCard_YN", strValue);
                    strValue = ReadConfig(@"FUNCTION", @"Sale_YN", "N", sLagacyConfigPath);
                    WriteConfig(@"FUNCTION_INFO", @"POS_SelfYN", strValue);

                    // Returning true here stops the static constructor from also applying
                    // FixConfig.ini.
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }

            // Reached when the legacy file is missing or an exception was logged.
            return false;
        }
        #endregion


        #region ○ ClsConfig : LoadFixConfig (고정환경값 설정) 
        /// <summary>
        /// 고정환경값 설정(ex:AppRestart 5분)
        /// </summary>
        private static bool LoadFixConfig()
        {
            // Applies fixed section, key and value triples from Config\FixConfig.ini to the main
            // ini, one WriteConfig call per valid line.
            try
            {
                string strValue = string.Empty;
                // m_sDirConfigPath already ends with a backslash, so plain concatenation gives
                // Config\FixConfig.ini.
                string sFileName = string.Format(@"{0}{1}", m_sDirConfigPath, "FixConfig.ini");

                // Returns true once the file exists and is read through, even if no line was
                // applied.
                if (File.Exists(sFileName))
                {
                    using (StreamReader objFile = new StreamReader(sFileName))
                    {
                        // The file is read line by line with StreamReader's default encoding.
                        while ((strValue = objFile.ReadLine()) != null)
                        {
                            strValue = strValue.Trim();

                            // A line containing '#' anywhere, not only at the start, is skipped,
                            // as is a blank line.
                            if (strValue.IndexOf('#') < 0 && strValue.Length > 0)
                            {
                                // For example "COMMON,Log_Level,INFO" splits into three parts and
                                // writes Log_Level=INFO under [COMMON].
                                string[] sValue = strValue.Split(',');
                                // Parts after the third are ignored, so a value that itself
                                // contains a comma is cut at that comma; a line with an empty part
                                // is skipped.
                                if (sValue.Length >= 3 && sValue[0].Length > 0 && sValue[1].Length > 0 && sValue[2].Length > 0)
                                    WriteConfig(sValue[0].ToString(), sValue[1].ToString(), sValue[2].ToString());
                            }
                        }
                    }
                    // Returned after the whole file is read, without counting how many lines were
                    // written.
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString());
            }

            // Reached when FixConfig.ini is missing or reading it threw.
            return false;
        }
        #endregion
    }
}
