using System;
using System.Windows.Forms;

namespace DalriTo
{
    public static class Program
    {
        /// <summary>
        /// DalriTo.exe [CmdID] : BralaRel starts it with an empty argument or "1000".
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ClsConfig.m_sCmdID = (args.Length > 0) ? args[0] : string.Empty;
            ClsLog.Init(Log_LevelsT.INFO, "DalriTo", ClsConfig.m_sDirLogPath);
            ClsConfig.LoadConfig(true);

            // 만료일자가 지나면 스니핑 없이 종료
            if (IsExpired())
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, true, "Sniffer Date [{0}] has passed : exit", ClsConfig.m_sSnifferDate);
                ClsLog.End();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }

        /// <summary>
        /// SnifferDate is the end date BralaRel writes (ClsDate.GetAddDay): on and after that day
        /// the sniffer does not run.
        /// </summary>
        public static bool IsExpired()
        {
            return ClsDate.GetDiffNowDay(ClsConfig.m_sSnifferDate).StartsWith("-") == false;
        }
    }
}
