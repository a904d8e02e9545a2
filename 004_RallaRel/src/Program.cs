using System;
using System.Threading;
using System.Windows.Forms;

namespace RallaRel
{
    public static class Program
    {
        /// <summary>
        /// Started as RallaRel.exe "&lt;Sock_Port&gt; &lt;cmd&gt; [&lt;arg&gt;] [&lt;opt&gt;]". One copy per command
        /// runs at a time: the agent checks the mutex RallaRel_1001 before a new fault report.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            ParseArgs(args);

            bool bCreatedNew;
            using (Mutex mutex = new Mutex(true, string.Format("{0}_{1}", "RallaRel", ClsConfig.m_sCmdID), out bCreatedNew))
            {
                ClsLog.Init(Log_LevelsT.DEBUG, "RallaRel", ClsConfig.m_sDirLogPath);
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 시작 ============");
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("실행인자 : [{0}]", string.Join(" ", args)));

                if (!bCreatedNew)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("{0} : 이미 실행중입니다.", ClsConfig.m_sCmdID));
                    ClsLog.End();
                    return;
                }

                Application.EnableVisualStyles();

                // FrmMain closes itself in its constructor when 1001 has no TMP file; a disposed
                // form is not run.
                Form frm = ClsConfig.m_sCmdID == "2000" ? (Form)new FrmCdnDown() : new FrmMain();
                if (!frm.IsDisposed)
                {
                    Application.Run(frm);
                }

                ClsLog.End();
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// The callers pass the words as separate arguments or as one quoted string. The third and
        /// fourth words are the TMP file and option for 1001, the URL and option for 2000.
        /// </summary>
        public static void ParseArgs(string[] args)
        {
            string[] arrArgs = string.Join(" ", args).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            ClsConfig.m_sSock_Port = arrArgs.Length > 0 ? arrArgs[0] : "";
            ClsConfig.m_sCmdID = arrArgs.Length > 1 ? arrArgs[1] : "";
            ClsConfig.m_sSendMailFile = ClsConfig.m_strDownFile = arrArgs.Length > 2 ? arrArgs[2] : "";
            ClsConfig.m_sSendMailOpt = ClsConfig.m_strDownOpt = arrArgs.Length > 3 ? arrArgs[3] : "";
        }
    }
}
