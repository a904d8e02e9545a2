using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RallaRel
{
    /// <summary>
    /// RallaRel's helpers: process start/kill, connect with timeout (as in the sniffer's ClsFunc)
    /// and the event log export for the fault report.
    /// </summary>
    public static class ClsFunc
    {
        /// <summary> 프로세스를 시작한다 </summary>
        public static bool ProcessStart(string strProcFullPath, string strArgs = "", bool bAliveChk = false, bool bWaitExit = false)
        {
            try
            {
                if (File.Exists(strProcFullPath))
                {
                    if (bAliveChk && ProcessCheck(strProcFullPath) == true)
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, "[" + strProcFullPath + "] => 프로세스가 실행중입니다.");
                        return false;
                    }

                    Process procCommand = new Process();
                    procCommand.StartInfo.FileName = strProcFullPath;
                    procCommand.StartInfo.Arguments = strArgs;

                    // Mono reads '\' in a program path as '/', so a "\\"-joined Windows path (one
                    // file name on Linux) is handed to the runtime as its argument instead.
                    if (Type.GetType("Mono.Runtime") != null && strProcFullPath.Contains("\\"))
                    {
                        procCommand.StartInfo.FileName = "mono";
                        procCommand.StartInfo.Arguments = string.Format("\"{0}\" {1}", strProcFullPath, strArgs);
                        procCommand.StartInfo.UseShellExecute = false;
                    }

                    procCommand.Start();
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "[" + strProcFullPath + "][" + strArgs + "] => 프로세스를 실행합니다.");

                    if (bWaitExit)
                    {
                        procCommand.WaitForExit();
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "[" + strProcFullPath + "] => 프로세스 실행이 종료되었습니다.");
                    }

                    return true;
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, "[" + strProcFullPath + "] => 실행파일이 존재하지 않습니다.");
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        /// <summary> 프로세스 실행상태 확인 </summary>
        public static bool ProcessCheck(string strProcFullPath)
        {
            try
            {
                foreach (var currentProcess in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strProcFullPath)))
                {
                    if (currentProcess.MainModule.FileName == strProcFullPath)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        /// <summary> 프로세스 종료 (같은 전체경로의 프로세스만) </summary>
        public static void ProcessKill(string strProcFullPath, bool bChkPath = true)
        {
            try
            {
                var procSig = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strProcFullPath));
                if (procSig.Length == 0)
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스가 실행되어 있지 않습니다.[" + strProcFullPath + "]");
                }

                foreach (var currentProcess in procSig)
                {
                    if (bChkPath && currentProcess.MainModule.FileName != strProcFullPath)
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스 실행경로 다름[" + currentProcess.MainModule.FileName + "][" + strProcFullPath + "]");
                        continue;
                    }

                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스를 종료합니다.[" + currentProcess.MainModule.FileName + "]");
                    currentProcess.Kill();
                    currentProcess.WaitForExit(3000);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 접속 체크 </summary>
        public static bool ConnetTimeout(TcpClient p_cls_client, String param_s_conn, int param_n_port, int param_n_time = 3)
        {
            IAsyncResult result = null;
            System.Threading.WaitHandle waitHandle = null;

            try
            {
                if (!ClsString.CheckNumber(param_s_conn.Replace(".", "")))
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(param_s_conn);
                    result = p_cls_client.BeginConnect(hostEntry.AddressList[0], param_n_port, null, null);
                }
                else
                {
                    result = p_cls_client.BeginConnect(param_s_conn, param_n_port, null, null);
                }
                waitHandle = result.AsyncWaitHandle;

                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(param_n_time), false))
                {
                    p_cls_client.Close();
                    return false;
                }

                p_cls_client.EndConnect(result);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, string.Format("{0}:{1} => {2}", param_s_conn, param_n_port, ex.ToString()));
                return false;
            }
            finally
            {
                if (waitHandle != null)
                {
                    waitHandle.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// 이벤트 로그 생성: writes the error and warning entries of the last 31 days from the
        /// Windows Application and System logs to EventLog_&lt;name&gt;.log in the log folder, so the
        /// fault report zips them with the other logs.
        /// </summary>
        public static void CreateEventLog()
        {
            foreach (string sLogName in new string[] { "Application", "System" })
            {
                try
                {
                    using (EventLog oEventLog = new EventLog(sLogName))
                    using (StreamWriter sw = new StreamWriter(string.Format("{0}\\EventLog_{1}.log", ClsConfig.m_sDirLogPath, sLogName), false, Encoding.UTF8))
                    {
                        foreach (EventLogEntry oEntry in oEventLog.Entries)
                        {
                            if (oEntry.TimeWritten < DateTime.Now.AddDays(-ClsLog.m_nSaveLogDay) || (oEntry.EntryType != EventLogEntryType.Error && oEntry.EntryType != EventLogEntryType.Warning))
                                continue;

                            sw.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss}|{1}|{2}|{3}", oEntry.TimeWritten, oEntry.EntryType, oEntry.Source, oEntry.Message.Replace("\r\n", " ")));
                        }
                    }
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("이벤트로그 생성 [{0}]", sLogName));
                }
                catch (Exception ex)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
                }
            }
        }
    }
}
