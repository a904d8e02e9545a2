using System;
using System.IO;
using System.Windows.Forms;

namespace DorvoZo
{
    static class Program
    {
        /// <summary>
        /// DorvoZo.exe "&lt;UpdateOption&gt; &lt;UpdateFlag&gt;": the offline update (FrmMainFIles) when
        /// &lt;exe dir&gt;\Files\ exists, otherwise the online update (FrmMain).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ClsConfig.SetArgs(args);

            ClsLog.Init(Log_LevelsT.DEBUG, "DorvoZo", ClsConfig.m_sDirLogPath);
            ClsConfig.LoadConfig();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (Directory.Exists(Application.StartupPath + "\\Files\\"))
            {
                Application.Run(new FrmMainFIles());
            }
            else
            {
                Application.Run(new FrmMain());
            }
        }
    }
}
