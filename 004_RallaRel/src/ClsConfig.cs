using System;
using System.Text;
using System.Windows.Forms;

namespace RallaRel
{
    //#####################################################################
    // Config 관련 (RallaRel: only what its forms read)
    //#####################################################################
    public static class ClsConfig
    {
        private static object m_lockCfgObj = new object();

        public static string m_sCurrDirPath     = Application.StartupPath;      // 실행 현재경로 (no trailing separator: joined with "\\")
        public static string m_sDirLogPath      = @"C:\BralaRel\Log";           // process log 경로

        public static String m_sCmdID = string.Empty;
        public static String m_sSock_Port = string.Empty;

        public static String m_sSendMailFile = string.Empty;                    // 1001 장애접수 TMP 파일명
        public static String m_sSendMailOpt = string.Empty;                     // 1001 옵션 (H: 백그라운드)
        public static String m_strDownFile = string.Empty;                      // 2000 다운로드 URL
        public static String m_strDownOpt = string.Empty;                       // 2000 옵션 (E: 실행)

        //*****************************
        // INI Read
        //*****************************
        public static String ReadString(string section, string key, string def, string file)
        {
            // Values longer than the buffer come back cut short.
            StringBuilder m_sbValue = new StringBuilder(2048);

            try
            {
                // Only one INI read runs at a time across threads.
                lock (m_lockCfgObj)
                {
                    ClsWin32Api.GetPrivateProfileString(section, key, def, m_sbValue, 2048, file);
                }
            }
            catch (Exception ex)
            {
                // A read that throws gives the default.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, ex.ToString());
                m_sbValue.Clear();
                m_sbValue.Append(def);
            }

            String sValue = m_sbValue.ToString();

            // A key that is present but blank also gives the default, so a setting can never be
            // made empty.
            if (sValue.Length <= 0)
            {
                sValue = def;
            }

            return sValue;
        }
    }
}
