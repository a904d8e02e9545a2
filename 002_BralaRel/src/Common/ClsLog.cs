/*
 * Writes pipe-separated log lines to a daily file and forwards TOAST entries to a log server over
 * HTTP. Init must run first: it stores the level, path and prefix, creates the folder and the
 * queue, and starts the sender thread; before that, Log and WriteLog return at once. Log filters
 * by level, with TOAST always passing, and writes the line through WriteLog; for TOAST it also
 * enqueues a ClsGrayLogJson under a lock on m_Queue. The sender thread dequeues records one at a
 * time for SendGrayLog, which posts each as JSON over a TcpClient. End closes the file and aborts
 * the thread.
 */
using BralaRel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using static BralaRel.Define.ClsDefine;
using static BralaRel.Define.ClsEnum;

namespace BralaRel.Common
{
    public class ClsLog
    {
        static bool m_bInit = false;

        // 로그
        static StreamWriter m_File = null;
        /// <summary>
        /// Day of month of the open file; WriteLog compares only this number with today's, so a
        /// change from 5 to 6 closes the file and opens one named with the new date.
        /// </summary>
        static int m_nPreDay = 0;
        static string m_szPath = "";
        static string m_szFileName = null;
        static string m_szPrefix = "";
        static string m_szTermID = "";

        // 로그 레벨
        static Log_LevelsT m_nLogLevel;

        // 목록
        static Queue m_Queue = null;
        /// <summary>
        /// Log drops new TOAST records once this many are waiting, so extra entries reach only the
        /// file.
        /// </summary>
        static int m_nQueueMaxSize = 10;

        // 스레드
        static Thread m_ToastLogThread = null;


        /// <summary>
        /// The queue is created before the thread starts because the thread reads m_Queue.Count
        /// with no null check; m_bInit is also set first, so an error the thread logs still reaches
        /// the file.
        /// </summary>
        public static void Init(Log_LevelsT param_log_level, string param_s_prefix, string param_s_path)
        {
            m_nLogLevel = param_log_level;
            m_szPath = param_s_path;
            m_Queue = new Queue();

            if (!Directory.Exists(m_szPath))
            {
                Directory.CreateDirectory(m_szPath);
            }


            m_szPrefix = param_s_prefix;

            m_bInit = true;


            // IsBackground is not set, so this is a foreground thread that keeps the process
            // running until End aborts it or an exception ends its loop.
            m_ToastLogThread = new Thread(new ThreadStart(ToastLogThreadCB));
            m_ToastLogThread.Start();
        }

        private static void ToastLogThreadCB()
        {
            try
            {
                while (true)
                {
                    if (m_Queue.Count == 0)
                    {
                        Thread.Sleep(1000);

                        continue;
                    }

                    // The lock covers only the Dequeue, so Log can keep enqueueing while
                    // SendGrayLog waits on the network.
                    Monitor.Enter(m_Queue);
                    ClsGrayLogJson clsGrayLogJson = (ClsGrayLogJson)m_Queue.Dequeue();
                    Monitor.Exit(m_Queue);

                    SendGrayLog(clsGrayLogJson);

                    Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                // Any exception leaves the while loop and ends the thread; this ERROR entry goes
                // only to the file, because only TOAST entries are queued.
                Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, e.ToString());
            }

        }

        /// <summary>
        /// Returns true only after the whole request has been written; returns false when the
        /// test-payment setting is on, when both connection attempts fail, or when an exception is
        /// thrown.
        /// </summary>
        static bool SendGrayLog(ClsGrayLogJson p_cls_log)
        {
            System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient();

            try
            {
                string s_log_Server;
                string s_log_Ipaddr;
                int n_log_Port;

                GetVANConn(ClsConfig.m_sServer_Conn, out s_log_Server, out s_log_Ipaddr, out n_log_Port);

                // When the setting points at the test server, nothing is sent.
                if (IsTestPay())
                {
                    return false;
                }

                s_log_Server = "logs.example";
                s_log_Ipaddr = "203.0.113.86";
                n_log_Port = 9850;

                p_cls_log.host = s_log_Server;
                string szLogJson = string.Empty;
                // IgnoreNullValues leaves out every property still null, such as _conn_id when
                // GetMainConnID returns null; WriteIndented only adds line breaks and spaces
                // between tokens.
                szLogJson = JsonSerializer.Serialize(p_cls_log, new JsonSerializerOptions
                {
                    WriteIndented = true,
                    IgnoreNullValues = true
                });
                szLogJson = Regex.Unescape(szLogJson);

                // Used only for Content-Length, which must be the UTF-8 byte count of the body;
                // non-ASCII text makes it larger than the character count.
                byte[] sendData = ClsString.GetUTF8B(szLogJson);

                StringBuilder sb = new StringBuilder();
                sb.Append("POST /gelf HTTP/1.1\n");
                sb.Append(string.Format("Host: {0}:{1}\n", s_log_Server, n_log_Port));
                sb.Append("Connection: Keep-Alive\n");
                sb.Append("Content-Type: application/json\n");
                sb.Append(string.Format("Content-Length: {0}\n", sendData.Length));
                sb.Append("\n");
                sb.Append(szLogJson);

                string s_bridge_Server = s_log_Server;
                string s_bridge_Ipaddr = s_log_Ipaddr;

                // When the DNS setting does not read as true, the address is tried first and the
                // host name second; otherwise the host name goes first.
                if (!ClsString.NvlToBool(ClsConfig.m_sDnsConn_YN))
                {
                    s_bridge_Server = s_log_Ipaddr;
                    s_bridge_Ipaddr = s_log_Server;
                }

                bool bConn = ClsFunc.ConnetTimeout(tcpClient, s_bridge_Server, n_log_Port, 3);

                if (!bConn || !tcpClient.Connected)
                {
                    tcpClient = new System.Net.Sockets.TcpClient();
                    bConn = ClsFunc.ConnetTimeout(tcpClient, s_bridge_Ipaddr, n_log_Port, 3);
                }

                if (bConn && tcpClient.Connected)
                {
                    byte[] sData = ClsString.GetUTF8B(sb.ToString());

                    System.Net.Sockets.NetworkStream stream = tcpClient.GetStream();

                    // The write times out after 1000 ms; the stream is closed right after writing,
                    // so the server's response is never read.
                    stream.WriteTimeout = 1000;
                    stream.Write(sData, 0, sData.Length);
                    stream.Close();

                    return true;
                }
            }
            catch (Exception e)
            {
                Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, e.ToString());
            }
            finally
            {
                //연결을 종료한다.
                tcpClient.Close();
            }

            return false;
        }

        /// <summary>
        /// Does nothing before Init; exceptions from closing or Abort are swallowed. m_bInit stays
        /// true and m_File becomes null, so a later Log opens the day's file again.
        /// </summary>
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

                if (m_ToastLogThread != null)
                {
                    m_ToastLogThread.Abort();
                }
            }
            catch { }
        }

        public static void SetTermID(string param_s_termid = "")
        {
            m_szTermID = param_s_termid;
        }

        public static string GetLogPath()
        {
            return m_szPath;
        }

        /// <summary>
        /// Takes effect only when WriteLog next opens a file, and unlike Init it does not create
        /// the folder.
        /// </summary>
        public static void SetLogPath(string szPath)
        {
            m_szPath = szPath;
        }


        /// <summary>
        /// Matching is exact and case-sensitive; anything else, including "DEBUG", "info" and null,
        /// sets DEBUG.
        /// </summary>
        public static void SetLogLevel(string param_s_level)
        {
            Log_LevelsT nLogLevel = Log_LevelsT.DEBUG;

            switch (param_s_level)
            {
                case "INFO":
                    nLogLevel = Log_LevelsT.INFO;
                    break;
                case "WARN":
                    nLogLevel = Log_LevelsT.WARN;
                    break;
                case "ERROR":
                    nLogLevel = Log_LevelsT.ERROR;
                    break;
                case "FATAL":
                    nLogLevel = Log_LevelsT.FATAL;
                    break;
                case "SYSTEM":
                    nLogLevel = Log_LevelsT.SYSTEM;
                    break;
                case "TRACE":
                    nLogLevel = Log_LevelsT.TRACE;
                    break;

            }

            m_nLogLevel = nLogLevel;

        }

        /// <summary>
        /// The compiler fills param_s_method and param_s_line with the caller's member name and
        /// line number. Levels are compared by enum value, and TOAST passes whatever level is set.
        /// </summary>
        public static void Log(Log_LevelsT level, Log_RolesT role, string param_s_log, [CallerMemberName] string param_s_method = "", [CallerLineNumber] int param_s_line = 0)
        {

            string szDate = "";

            string szLevel = "NONE";
            string szRoles = "NONE";

            string szThreadID = "";
            string szTermID = "";

            if (!m_bInit)
            {
                return;
            }

            if (level < m_nLogLevel && level != Log_LevelsT.TOAST)
            {
                return;
            }

            if (string.IsNullOrEmpty(m_szTermID))
            {
                szTermID = ClsConfig.m_sTerm_Id;
            }
            else
            {
                szTermID = m_szTermID;
            }

            try
            {
                szThreadID = Thread.CurrentThread.ManagedThreadId.ToString();

                szDate = string.Format("{0}", DateTime.Now.ToString("HH:mm:ss.fff"));

                szLevel = level.ToEDesc();
                szRoles = role.ToEDesc();


                // Columns are padded to 6, 8, 3, 10, 25 and 5 characters; PadRight never shortens,
                // so a 30-character method name widens that line by 5 instead of being cut.
                StringBuilder szLogMsg = new StringBuilder();

                szLogMsg.Append(szDate);
                szLogMsg.Append("|");
                szLogMsg.Append(szLevel.PadRight(6));
                szLogMsg.Append("|");
                szLogMsg.Append(szRoles.PadRight(8));
                szLogMsg.Append("|");
                szLogMsg.Append(szThreadID.PadRight(3));
                szLogMsg.Append("|");
                szLogMsg.Append(szTermID.PadRight(10));
                szLogMsg.Append("|");
                szLogMsg.Append(param_s_method.PadRight(25));
                szLogMsg.Append("|");
                szLogMsg.Append(param_s_line.ToString().PadRight(5));
                szLogMsg.Append("|");
                szLogMsg.Append(param_s_log);
                szLogMsg.Append("|");


                WriteLog(szLogMsg.ToString());



                if (level == Log_LevelsT.TOAST)
                {
                    ClsGrayLogJson clsGrayLogJson = new ClsGrayLogJson();

                    // Quotes become single quotes and backslashes are doubled so the text survives
                    // Regex.Unescape in SendGrayLog.
                    clsGrayLogJson.short_message = param_s_log.Replace("\"", "'").Replace("\\", "\\\\");
                    clsGrayLogJson._name = Application.ProductName;
                    clsGrayLogJson._log_level = szLevel;
                    clsGrayLogJson._log_role = szRoles;
                    clsGrayLogJson._version = ClsConfig.m_sAppVersion;
                    clsGrayLogJson._req_date = szDate;
                    clsGrayLogJson._thd_id = szThreadID;
                    clsGrayLogJson._term_id = szTermID;
                    clsGrayLogJson._method_name = param_s_method;
                    clsGrayLogJson._method_line = param_s_line.ToString();
                    clsGrayLogJson._mac_addr = ClsConfig.m_strMACAddr;
                    clsGrayLogJson._dir_path = ClsConfig.m_sAppStartupPath.Replace("\\", "\\\\");
                    clsGrayLogJson._conn_id = GetMainConnID();

                    clsGrayLogJson._shop_name = ClsConfig.m_sShop_Name;
                    clsGrayLogJson._pos_cd = ClsConfig.m_sPos_Cd;

                    Monitor.Enter(m_Queue);
                    // Once 10 records are waiting, this record is dropped with no log entry.
                    if (m_Queue.Count < m_nQueueMaxSize)
                    {
                        m_Queue.Enqueue(clsGrayLogJson);
                    }
                    Monitor.Exit(m_Queue);
                }

            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
            }
        }


        /// <summary>
        /// App (WPF) is reached only from here, so Log itself compiles and runs where WPF does
        /// not load (Mono); only TOAST entries need it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetMainConnID()
        {
            return App.g_clsPosConnData.GetMainConnID();
        }

        /// <summary>
        /// Opens the file on the first write and again when the day of month changes, in append
        /// mode, as m_szPath, a backslash, prefix, underscore, the eight-digit date and .log.
        /// </summary>
        static void WriteLog(string param_s_log)
        {

            if (!m_bInit)
            {
                return;
            }

            DateTime dateTime = DateTime.Now;
            try
            {

                if (m_File == null || m_nPreDay != dateTime.Day)
                {
                    m_nPreDay = dateTime.Day;
                    if (m_File != null)
                    {
                        m_File.Flush();
                        m_File.Close();
                        m_File = null;
                    }

                    m_szFileName = m_szPath + @"\" + m_szPrefix + "_" + dateTime.ToString("yyyyMMdd") + ".log";
                    // Registering CodePagesEncodingProvider makes extra code pages such as this
                    // one available to GetEncoding where the runtime does not include them.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    m_File = new StreamWriter(m_szFileName, true, Encoding.GetEncoding(51949));

                }



                if (m_File != null)
                {
                    StreamWriter file = m_File;
                    Monitor.Enter(file);
                    try
                    {
                        file.WriteLine(param_s_log);
                        file.Flush();
                    }
                    finally
                    {
                        Monitor.Exit(file);
                    }
                }

            }
            catch { }
        }


    }



}
