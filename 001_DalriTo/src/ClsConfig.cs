/*
 * Keeps the program's settings as public static strings and moves them to and from an INI file in
 * the executable's Config folder. The static constructor makes sure that folder exists. LoadConfig
 * fills the fields through ReadConfig, and calls PrintConfig to log them when asked. ReadConfig
 * and WriteConfig both reach the file through ClsWin32Api under one shared lock. Both log
 * exceptions instead of throwing them, so a read always returns a string.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

namespace DalriTo
{
    //#####################################################################
    // Config 관련
    //#####################################################################
    public static class ClsConfig
    {
        /// <summary>
        /// ReadConfig and WriteConfig share this lock, so reads and writes made through this class
        /// never overlap across threads.
        /// </summary>
        private static object m_lockCfgObj = new object();

        public static string m_sCurrDirPath     = System.AppDomain.CurrentDomain.BaseDirectory;                                     // 실행 현재경로
        public static string m_sDirConfigPath   = System.AppDomain.CurrentDomain.BaseDirectory + "Config\\";                        // config ini 경로
        /// <summary>
        /// BaseDirectory ends with a path separator, so plain concatenation gives a valid path.
        /// ReadConfig and WriteConfig use this file when they get no file argument.
        /// </summary>
        public static string m_sCfgFullFilePath = string.Format("{0}Config\\BralaRel.ini", System.AppDomain.CurrentDomain.BaseDirectory);     // config ini 파일
        public static string m_sDirLogPath      = @"C:\BralaRel\Log";                                                       // process log 경로
        public static string m_sDirSetPath      = @"C:\BralaRel\Config";                                                    // 윈도우 ini 경로

        public static String m_sCmdID = string.Empty;
        public static String m_sSock_Port = string.Empty;
        public static String m_sReader_Port = string.Empty;
        public static String m_sNFCDongle_Port = string.Empty;
        public static String m_sNFCDongle_YN = string.Empty;
        public static String m_sSign_Port = string.Empty;
        public static String m_sSign_YN = string.Empty;
        public static String m_SerialBar_Port = string.Empty;
        public static String m_Cat_Port = string.Empty;
        public static String m_USBBar_YN = string.Empty;
        public static String m_sSnifferDate = string.Empty;

        //*****************************
        // 설정 Config 경로 생성
        //*****************************
        static ClsConfig()
        {
            // Runs once, before the first use of any static member. The folder then exists before
            // WriteConfig first creates the INI file inside it.
            if (Directory.Exists(m_sDirConfigPath) == false)
            {
                Directory.CreateDirectory(m_sDirConfigPath);
            }
        }

        //*****************************
        // 환경설정 로드
        //*****************************
        public static void LoadConfig(bool param_b_logging = false)
        {

            // The ClsDate.GetAddDay(1) value is used only when the key is missing or blank.
            m_sSnifferDate = ClsConfig.ReadConfig("COMMON", "SnifferDate", ClsDate.GetAddDay(1));

            // Keys given no default here come back as an empty string when absent. Sock_Port falls
            // back to "29000".
            m_sSock_Port = ClsConfig.ReadConfig("TCP_INFO", "Sock_Port", "29000");
            m_sReader_Port = ClsConfig.ReadConfig("READER_INFO", "Reader_Port");
            m_sNFCDongle_Port = ClsConfig.ReadConfig("READER_INFO", "NFCDongle_Port");
            m_sNFCDongle_YN = ClsConfig.ReadConfig("READER_INFO", "NFCDongle_YN", "N");
            m_sSign_Port = ClsConfig.ReadConfig("SIGNPAD_INFO", "Sign_Port");
            m_sSign_YN = ClsConfig.ReadConfig("SIGNPAD_INFO", "Sign_YN");
            m_SerialBar_Port = ClsConfig.ReadConfig("BARCODE_INFO", "SerialBar_Port");
            m_USBBar_YN = ClsConfig.ReadConfig("BARCODE_INFO", "USBBar_YN");
            m_Cat_Port = ClsConfig.ReadConfig("CAT_INFO", "CAT_Port");

                       
            // PrintConfig runs only after every field above is loaded, so the log shows the values
            // just read.
            if (param_b_logging) { PrintConfig(); }
        }

        //*****************************
        // 환경설정 Read
        //*****************************
        public static String ReadConfig(string section, string key, string def = "", string file = "")
        {
            String sValue = String.Empty;
            // The size passed to the read below is this same 2048, which bounds the longest value
            // that can come back.
            StringBuilder m_sbValue = new StringBuilder(2048);

            // A null or empty file argument selects the main config file.
            if (System.String.IsNullOrEmpty(file))
            {
                file = m_sCfgFullFilePath;
            }

            try
            {
                lock (m_lockCfgObj)
                {
                    ClsWin32Api.GetPrivateProfileString(section, key, def, m_sbValue, 2048, file);
                }
            }
            catch (Exception ex)
            {
                // After a failure the buffer holds only the default, so the caller still gets def
                // rather than an exception.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, ex.ToString());
                m_sbValue.Clear();
                m_sbValue.Append(def);
            }

            sValue = m_sbValue.ToString();

            // An entry that is present but blank returns nothing from the read. For example,
            // "Sock_Port=" with def "29000" leaves an empty buffer, and this branch returns
            // "29000".
            if (sValue.Length <= 0)
            {
                sValue = def;
            }

            return sValue;
        }

        //*****************************
        // 환경설정 Write
        //*****************************
        public static void WriteConfig(string section, string key, String value, string file = "")
        {
            if (System.String.IsNullOrEmpty(file))
            {
                file = m_sCfgFullFilePath;
            }

            try
            {
                lock (m_lockCfgObj)
                {
                    // The exception is logged and swallowed, so the caller can't tell that the
                    // write failed.
                    ClsWin32Api.WritePrivateProfileString(section, key, value, file);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, ex.ToString());
            }
        }

        /// <summary>
        /// Logs a header with the file path and the program version, then one INFO line per setting
        /// in a fixed order.
        /// </summary>
        public static void PrintConfig()
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, @"===========================================");
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"환경설정로드 : [{0}]", m_sCfgFullFilePath));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, @"===========================================");
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"프로그램버전 : [{0}]", Application.ProductVersion));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"명령어 : [{0}]", m_sCmdID));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"만료일자 : [{0}]", m_sSnifferDate));

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"접속포트 : [{0}]", m_sSock_Port));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"리더기포트 : [{0}]", m_sReader_Port));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"NFC동글포트 : [{0}]", m_sNFCDongle_Port));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"NFC동글 사용여부 : [{0}]", m_sNFCDongle_YN));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"서명포드 : [{0}]", m_sSign_Port));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"서명사용여부 : [{0}]", m_sSign_YN));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"시리얼바코드포트 : [{0}]", m_SerialBar_Port));
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, String.Format(@"USB바코드사용여부 : [{0}]", m_USBBar_YN));

        }
    }
}
