using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace DorvoZo
{
    /// <summary>
    /// Daily log file of the patch program (prefix_yyyyMMdd.log), with 002's Log signature.
    /// </summary>
    public class ClsLog
    {
        static bool m_bInit = false;
        static StreamWriter m_File = null;
        static int m_nPreDay = 0;
        static string m_szPath = "";
        static string m_szPrefix = "";
        static Log_LevelsT m_nLogLevel;

        public static void Init(Log_LevelsT param_log_level, string param_s_prefix, string param_s_path)
        {
            m_nLogLevel = param_log_level;
            m_szPath = param_s_path;
            m_szPrefix = param_s_prefix;

            if (!Directory.Exists(m_szPath))
            {
                Directory.CreateDirectory(m_szPath);
            }

            m_bInit = true;
        }

        public static void Log(Log_LevelsT level, Log_RolesT role, string param_s_log, [CallerMemberName] string param_s_method = "", [CallerLineNumber] int param_s_line = 0)
        {
            if (!m_bInit || level < m_nLogLevel)
            {
                return;
            }

            try
            {
                StringBuilder szLogMsg = new StringBuilder();
                szLogMsg.Append(DateTime.Now.ToString("HH:mm:ss.fff"));
                szLogMsg.Append("|");
                szLogMsg.Append(level.ToEDesc().PadRight(6));
                szLogMsg.Append("|");
                szLogMsg.Append(role.ToEDesc().PadRight(8));
                szLogMsg.Append("|");
                szLogMsg.Append(Thread.CurrentThread.ManagedThreadId.ToString().PadRight(3));
                szLogMsg.Append("|");
                szLogMsg.Append(ClsConfig.m_sTerm_Id.PadRight(10));
                szLogMsg.Append("|");
                szLogMsg.Append(param_s_method.PadRight(25));
                szLogMsg.Append("|");
                szLogMsg.Append(param_s_line.ToString().PadRight(5));
                szLogMsg.Append("|");
                szLogMsg.Append(param_s_log);
                szLogMsg.Append("|");

                WriteLog(szLogMsg.ToString());
            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
            }
        }

        static void WriteLog(string param_s_log)
        {
            DateTime dateTime = DateTime.Now;
            try
            {
                lock (typeof(ClsLog))
                {
                    if (m_File == null || m_nPreDay != dateTime.Day)
                    {
                        m_nPreDay = dateTime.Day;
                        if (m_File != null)
                        {
                            m_File.Close();
                        }
                        m_File = new StreamWriter(m_szPath + @"\" + m_szPrefix + "_" + dateTime.ToString("yyyyMMdd") + ".log", true, ClsString.m_encEucKr);
                    }

                    m_File.WriteLine(param_s_log);
                    m_File.Flush();
                }
            }
            catch { }
        }
    }
}
