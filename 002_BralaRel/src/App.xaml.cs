using System.Collections.Generic;
using System.Threading;
using System.Windows;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Server;
using BralaRel.Spec;

namespace BralaRel
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// Holds the objects every payment step shares and starts the agent: log, config, serial
    /// objects, the hidden main window (tray icon, WM_COPYDATA hook) and the POS listener.
    /// </summary>
    public partial class App : Application
    {
        // 메인윈도우 (WM_COPYDATA 수신)
        public static System.IntPtr m_Main_Handle = System.IntPtr.Zero;
        public static MainWindow g_clsMainWindow = null;

        // 결제/서명 공유 데이터
        public static ClsPayData g_clsPayData = new ClsPayData();
        public static ClsSignPadData g_clsBizSignPadData = new ClsSignPadData();
        public static ClsPayConnData g_clsPosConnData = new ClsPayConnData(ClsPayConnData.CONN_TYPE_POS);
        public static ClsPayConnData g_clsCatConnData = new ClsPayConnData(ClsPayConnData.CONN_TYPE_CAT);

        // 시리얼 (보안리더기, NFC동글, 서명패드, 단말기 서명패드, 단말기, 바코드)
        public static ClsSerial g_clsSerial_IC = null;
        public static ClsSerial g_clsSerial_NFC = null;
        public static ClsSerial g_clsSerial_BizPAD = null;
        public static ClsSerial g_clsSerial_CatPAD = null;
        public static ClsSerialTcpCat g_clsSerial_Cat = null;
        public static ClsSerialBarcode g_cls_SerialB = null;
        public static ClsSerial g_clsEndSerial = null;
        public static Dictionary<TYPE_SPEC, ClsSerial> g_dicSerial = new Dictionary<TYPE_SPEC, ClsSerial>();

        private static Mutex m_Mutex = null;
        private static ClsListenSocket m_clsListenSocket = new ClsListenSocket();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 중복실행 방지
            m_Mutex = new Mutex(true, "BralaRel", out bool bCreatedNew);
            if (!bCreatedNew)
            {
                m_Mutex = null;
                Shutdown();
                return;
            }

            ClsLog.Init(Log_LevelsT.DEBUG, "BralaRel", ClsDefine.LOG_FILE_DIR);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 시작 ============");

            ClsConfig.LoadConfig(true);

            // VAN 전송용 단말 정보
            ClsFunc.GetOSVersion(out ClsConfig.m_arrOSInfo);
            ClsConfig.m_strMACAddr = ClsFunc.GetMACAddressLRC();

            ClsConfig.WriteSetUpConfig();

            // 무결성점검 이력: 하루 지난 항목 정리
            ClsConfig.m_clsIntegrityXML.DailyCreateXML(ClsConfig.m_sIC_IntegrityXMLPath);
            ClsConfig.m_clsIntegrityXML.DailyCreateXML(ClsConfig.m_sNFC_IntegrityXMLPath);

            g_clsSerial_IC = new ClsSerial(TYPE_SPEC.IC, ClsConfig.m_sReader_Port, ClsConfig.m_sReader_Rate);
            g_clsSerial_NFC = new ClsSerial(TYPE_SPEC.NFC, ClsConfig.m_sNFCDongle_Port, ClsConfig.m_sNFCDongle_Rate);
            g_clsSerial_BizPAD = new ClsSerial(TYPE_SPEC.PAD, ClsConfig.m_sSign_Port, ClsConfig.m_sSign_Rate);
            g_clsSerial_CatPAD = new ClsSerial(TYPE_SPEC.PAD, ClsConfig.m_sCat_Port, ClsConfig.m_sCat_Rate);
            g_clsSerial_Cat = new ClsSerialTcpCat();
            g_cls_SerialB = new ClsSerialBarcode(ClsConfig.m_sSerialBar_Port, ClsConfig.m_sSerialBar_Rate);
            g_dicSerial[TYPE_SPEC.IC] = g_clsSerial_IC;
            g_dicSerial[TYPE_SPEC.NFC] = g_clsSerial_NFC;
            g_dicSerial[TYPE_SPEC.PAD] = g_clsSerial_BizPAD;

            g_clsMainWindow = new MainWindow();
            MainWindow = g_clsMainWindow;
            SetMenuTagName(ClsConfig.m_sTrayIconName);

            m_clsListenSocket.start_server(ClsString.NvlToInt32(ClsConfig.m_sSock_Port), ClsString.NvlToBool(ClsConfig.m_sSock_TLS_YN));
        }

        /// <summary>
        /// WM_CLOSE closes the main window, which ends the app here: listener, ports and log.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (m_Mutex != null)
            {
                m_clsListenSocket.stop_server();
                foreach (ClsSerial cls_serial in new ClsSerial[] { g_clsSerial_IC, g_clsSerial_NFC, g_clsSerial_BizPAD, g_clsSerial_CatPAD })
                {
                    cls_serial?.Close();
                }
                g_clsSerial_Cat?.Close();
                g_cls_SerialB?.Close();
                g_clsMainWindow?.m_TrayIcon.Dispose();

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");
                ClsLog.End();
                m_Mutex.ReleaseMutex();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Tray text: the configured name, or the product name when none is set.
        /// </summary>
        public static void SetMenuTagName(string param_s_name)
        {
            if (g_clsMainWindow != null)
            {
                g_clsMainWindow.m_TrayIcon.Text = string.IsNullOrEmpty(param_s_name) ? System.Windows.Forms.Application.ProductName : param_s_name;
            }
        }
    }
}
