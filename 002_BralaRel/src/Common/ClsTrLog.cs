using System;
using System.IO;

namespace BralaRel.Common
{
    /// <summary>
    /// Transaction log: the POS requests and replies, one line each, in a daily file
    /// TRLOG_yyyyMMdd.log beside ClsLog's files. Nothing is written before ClsLog.Init.
    /// </summary>
    public static class ClsTrLog
    {
        private static readonly object m_objLock = new object();

        public static void Log(string param_s_log)
        {
            string sPath = ClsLog.GetLogPath();
            if (string.IsNullOrEmpty(sPath)) return;

            DateTime dt = DateTime.Now;
            try
            {
                lock (m_objLock)
                {
                    File.AppendAllText(sPath + @"\TRLOG_" + dt.ToString("yyyyMMdd") + ".log",
                        string.IsNullOrEmpty(param_s_log) ? "\r\n" : string.Format("{0}|{1}\r\n", dt.ToString("HH:mm:ss.fff"), param_s_log), ClsString.m_encEucKr);
                }
            }
            catch { }
        }
    }
}
