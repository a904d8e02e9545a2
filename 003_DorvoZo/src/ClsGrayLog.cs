using System;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;

namespace DorvoZo
{
    /// <summary>
    /// Collects the update's steps (AddLog) and sends them once, at the end, as one GELF entry
    /// (002's ClsGrayLogJson) by HTTP POST /gelf to the GrayLog_Server setting, port 9850.
    /// </summary>
    public static class ClsGrayLog
    {
        public static string cdn_url = string.Empty;

        private static StringBuilder m_sbLog = new StringBuilder();
        private const int GRAYLOG_PORT = 9850;

        public static void AddLog(string strLog)
        {
            lock (m_sbLog)
            {
                // The separator goes only between steps, so AddLog("A") then AddLog("B") gives "A
                // > B".
                m_sbLog.Append(m_sbLog.Length > 0 ? " > " : "").Append(strLog);
            }
        }

        public static bool SendGrayLog()
        {
            TcpClient tcpClient = new TcpClient();

            try
            {
                ClsGrayLogJson clsGrayLogJson = new ClsGrayLogJson();
                clsGrayLogJson.host = ClsConfig.m_sGrayLog_Server;
                // Steps are never cleared here, so a later call sends every step collected since
                // start.
                clsGrayLogJson.short_message = string.Format("[{0}] {1}", cdn_url, m_sbLog.ToString());
                clsGrayLogJson._name = Application.ProductName;
                clsGrayLogJson._log_level = Log_LevelsT.INFO.ToEDesc();
                clsGrayLogJson._log_role = Log_RolesT.CDN.ToEDesc();
                clsGrayLogJson._version = Application.ProductVersion;
                clsGrayLogJson._req_date = DateTime.Now.ToString("yyyyMMddHHmmss");
                clsGrayLogJson._term_id = ClsConfig.m_sTerm_Id;
                clsGrayLogJson._shop_name = ClsConfig.m_sShop_Name;
                clsGrayLogJson._pos_cd = ClsConfig.m_sPos_Cd;
                clsGrayLogJson._mac_addr = ClsConfig.m_sMACAddr;
                clsGrayLogJson._dir_path = ClsConfig.m_sCurrDirPath;

                // Null fields are left out of the JSON instead of being written as null.
                byte[] sendData = ClsString.GetUTF8B(JsonSerializer.Serialize(clsGrayLogJson, new JsonSerializerOptions { IgnoreNullValues = true }));

                StringBuilder sb = new StringBuilder();
                sb.Append("POST /gelf HTTP/1.1\r\n");
                sb.Append(string.Format("Host: {0}:{1}\r\n", ClsConfig.m_sGrayLog_Server, GRAYLOG_PORT));
                sb.Append("Content-Type: application/json\r\n");
                // Content-Length counts the UTF-8 bytes of the body, not its characters, so Korean
                // text counts three bytes per character; the empty line ends the headers.
                sb.Append(string.Format("Content-Length: {0}\r\n\r\n", sendData.Length));
                byte[] headData = ClsString.GetUTF8B(sb.ToString());

                if (ClsFunc.ConnetTimeout(tcpClient, ClsConfig.m_sGrayLog_Server, GRAYLOG_PORT, 3))
                {
                    NetworkStream stream = tcpClient.GetStream();
                    stream.WriteTimeout = 1000;
                    stream.Write(headData, 0, headData.Length);
                    stream.Write(sendData, 0, sendData.Length);
                    // No response is read, so true means only that the bytes were written.
                    stream.Close();

                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CDN, string.Format("그레이로그 전송 [{0}]", clsGrayLogJson.short_message));
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CDN, ex.ToString());
            }
            finally
            {
                // Runs on every path, including a failed connect.
                tcpClient.Close();
            }

            return false;
        }
    }
}
