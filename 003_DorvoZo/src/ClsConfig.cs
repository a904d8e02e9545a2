using System;
using System.Net.Sockets;
using System.Text;

namespace DorvoZo
{
    //#####################################################################
    // Config 관련 (001's paths and ReadConfig, 002's shop fields, the update arguments)
    //#####################################################################
    public static class ClsConfig
    {
        /// <summary>
        /// Serialises profile reads across threads.
        /// </summary>
        private static object m_lockCfgObj = new object();

        public static string m_sCurrDirPath     = System.AppDomain.CurrentDomain.BaseDirectory;                                     // 실행 현재경로
        /// <summary>
        /// BaseDirectory ends with a separator, so "Config" is appended directly.
        /// </summary>
        public static string m_sCfgFullFilePath = string.Format("{0}Config\\BralaRel.ini", System.AppDomain.CurrentDomain.BaseDirectory);     // config ini 파일
        public static string m_sDirLogPath      = @"C:\BralaRel\Log";                                                       // process log 경로
        public static string m_sDirSetPath      = @"C:\BralaRel\Config";                                                    // 윈도우 ini 경로

        // 실행 인자 : DorvoZo.exe "<UpdateOption> <UpdateFlag>"
        public static String m_sUpdateOption = string.Empty;    // 버전 (0.0.0.0 또는 없음 = 자동)
        public static String m_sUpdateFlag = string.Empty;      // H : 숨김 자동, B : 롤백 후 장애접수
        public static String m_sUpdateVersion = string.Empty;   // 수동 업데이트 버전 (자동은 빈값)
        public static String m_sSendEmail = string.Empty;       // 업데이트 목록의 SendMail 조건
        public static String m_sMACAddr = string.Empty;

        public static String m_sServer_Conn = string.Empty;
        public static String m_sPos_Cd = string.Empty;
        public static String m_sBusi_No = string.Empty;
        public static String m_sTerm_Id = string.Empty;
        public static String m_sShop_Name = string.Empty;
        public static String m_sSock_Port = string.Empty;
        public static String m_sGrayLog_Server = string.Empty;  // 그레이로그 서버 (호스트명 또는 IP)

        //*****************************
        // 실행 인자
        //*****************************
        public static void SetArgs(string[] args)
        {
            // "<UpdateOption> <UpdateFlag>" may come as one quoted argument or as two
            string[] aArgs = string.Join(" ", args).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            m_sUpdateOption = aArgs.Length > 0 ? aArgs[0] : string.Empty;
            m_sUpdateFlag = aArgs.Length > 1 ? aArgs[1] : string.Empty;
            m_sUpdateVersion = (m_sUpdateOption == "0.0.0.0") ? string.Empty : m_sUpdateOption;
        }

        //*****************************
        // 환경설정 로드
        //*****************************
        public static void LoadConfig()
        {
            m_sServer_Conn = ReadConfig("COMMON", "Server_Conn");
            m_sPos_Cd = ReadConfig("COMMON", "Pos_Cd");
            m_sGrayLog_Server = ReadConfig("COMMON", "GrayLog_Server", "logs.example");
            m_sBusi_No = ReadConfig("SHOP_INFO", "Busi_No");
            m_sTerm_Id = ReadConfig("SHOP_INFO", "Term_Id");
            m_sShop_Name = ReadConfig("SHOP_INFO", "Shop_Name");
            // Send_toVCAT_END connects to this port, and 29000 is used when the key is absent or
            // empty.
            m_sSock_Port = ReadConfig("TCP_INFO", "Sock_Port", "29000");

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("환경설정로드 [{0}] 인자[{1}][{2}] 버전[{3}] 사업자[{4}] 단말기[{5}] 업체[{6}] 포트[{7}]",
                m_sCfgFullFilePath, m_sUpdateOption, m_sUpdateFlag, m_sUpdateVersion, m_sBusi_No, m_sTerm_Id, m_sPos_Cd, m_sSock_Port));
        }

        //*****************************
        // 환경설정 Read
        //*****************************
        public static String ReadConfig(string section, string key, string def = "", string file = "")
        {
            String sValue = String.Empty;
            // Values longer than the 2048-character buffer are cut by the API.
            StringBuilder m_sbValue = new StringBuilder(2048);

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
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, ex.ToString());
                // A failed call still returns the default.
                m_sbValue.Clear();
                m_sbValue.Append(def);
            }

            sValue = m_sbValue.ToString();

            // An empty value in the file also falls back to def, not only a missing key.
            if (sValue.Length <= 0)
            {
                sValue = def;
            }

            return sValue;
        }

        //*****************************
        // 메인(VCAT)에 종료 요청 : {"TARGET":"END"} (길이 5자리 + JSON)
        //*****************************
        public static bool Send_toVCAT_END()
        {
            TcpClient tcpClient = new TcpClient();

            try
            {
                // Connects to the local host with a 3-second timeout.
                if (ClsFunc.ConnetTimeout(tcpClient, "127.0.0.1", ClsString.NvlToInt32(m_sSock_Port), 3))
                {
                    string sJson = "{\"TARGET\":\"END\"}";
                    // The 5-digit zero-padded prefix counts the JSON bytes only, not the prefix
                    // itself.
                    byte[] sData = ClsString.GetEucKrB(ClsString.GetByteSize(sJson).ToString().PadLeft(5, '0') + sJson);

                    tcpClient.GetStream().Write(sData, 0, sData.Length);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("VCAT 종료요청 [{0}]", sJson));
                    // True means the request was written. No reply is read.
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }
            finally
            {
                // Runs on every path, including a timeout where ConnetTimeout has already closed
                // the client.
                tcpClient.Close();
            }

            return false;
        }
    }
}
