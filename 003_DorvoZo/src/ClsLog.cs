using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace DorvoZo
{
    /// <summary>
    /// Daily log file (prefix_yyyyMMdd.log) of the patch program and of RallaRel (linked there), with 002's
    /// Log signature; CheckSaveLogFile removes old ones.
    /// </summary>
    public class ClsLog
    {
        static bool m_bInit = false;
        static StreamWriter m_File = null;
        static int m_nPreDay = 0;
        static string m_szPath = "";
        static string m_szPrefix = "";
        static Log_LevelsT m_nLogLevel;

        /// <summary>
        /// Logs are kept one month, the same span the fault report mails (PERIOD 31).
        /// </summary>
        public static int m_nSaveLogDay = 31;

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

        public static void End()
        {
            if (!m_bInit)
            {
                return;
            }

            try
            {
                if (m_File != null)
                {
                    m_File.Flush();
                    m_File.Close();
                    m_File = null;
                }
            }
            catch { }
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
#if DORVOZO
                szLogMsg.Append(ClsConfig.m_sTerm_Id.PadRight(10));
                szLogMsg.Append("|");
#endif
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

        /// <summary>
        /// 오래된 로그 삭제: removes the *.log files of the log folder last written more than
        /// m_nSaveLogDay whole days ago (time of day dropped, as the fault report counts).
        /// </summary>
        public static void CheckSaveLogFile()
        {
            try
            {
                foreach (FileInfo oFile in new DirectoryInfo(m_szPath).GetFiles("*.log"))
                {
                    if ((DateTime.Today - oFile.LastWriteTime.Date).Days > m_nSaveLogDay)
                    {
                        oFile.Delete();
                        Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("{0} 로그 삭제", oFile.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }
        }
    }
}
