/*
 * Runs a borderless, topmost progress window that applies a local update package as soon as it is
 * shown. On load it stops every process listed in ENUM_KILL_PROCESS. On Shown it reads the numeric
 * section names from the setup INI and decrypts each file in the Files folder into a .temp
 * subfolder. It then calls BeginLocalUpdate once for each section whose Setup_Path exists, or once
 * for a fixed fallback directory if none does. BeginLocalUpdate copies the decrypted files and the
 * Files subfolders into the target and registers fonts, OCX controls and certificates by
 * extension. Closing the form relaunches the main program for each section and then ends the
 * process.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace DorvoZo
{
    public class FrmMainFIles : Form
    {
        #region 상수
        /// <summary>
        /// Initial Maximum for both bars at load. FrmMain_Shown and BeginLocalUpdate later replace
        /// it with section and item counts.
        /// </summary>
        private const int MAX_SIZE = 100;
        private const int MIN_SIZE = 0;
        #endregion

        #region IContainer 멤버
        private IContainer components = null;
        #endregion

        #region 컨트롤
        private ProgressBar cPrgBarTotal;
        private ProgressBar cPrgBarSingle;
        private Label lblDnSpeed;
        private TextBox txt_info;
        #endregion

        private string m_strPatchFileName = ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch);

        #region 생성자
        public FrmMainFIles()
        {
            InitializeComponent();
        }
        #endregion        

        #region 초기화 폼로드 이벤트 함수
        /// <summary>
        /// The exception handlers attached here only log. The loop passes false as the second
        /// ProcessKill argument for every ENUM_KILL_PROCESS value.
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            cPrgBarTotal.Maximum = MAX_SIZE;
            cPrgBarTotal.Value = MIN_SIZE;

            cPrgBarSingle.Maximum = MAX_SIZE;
            cPrgBarSingle.Value = MIN_SIZE;

            lblDnSpeed.ResetText();
            txt_info.ResetText();
     
            // 실행중인 프로세스 확인 및 프로세스 종료
            foreach (ClsEnum.ENUM_KILL_PROCESS ekp in Enum.GetValues(typeof(ClsEnum.ENUM_KILL_PROCESS)))
            {               
                ClsFunc.ProcessKill(ClsString.ToEDesc(ekp),false);
            } 
        }
        #endregion

        #region PrintStatus
        /// <summary>
        /// CRLF is replaced with "[&gt;]" so a two-line status stays on one log line. DoEvents lets
        /// the textbox repaint, because all update work runs synchronously on the UI thread.
        /// </summary>
        private void PrintStatus(string strStatus)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, strStatus.Replace("\r\n", "[>]"), "PrintStatus", 63);
            txt_info.Text = strStatus;
            Application.DoEvents();
        }
        #endregion

        #region ExecuteMainProcess
        /// <summary>
        /// Kills the listed processes again, then starts the Main file from every numeric section's
        /// Setup_Path. Unlike FrmMain_Shown, it does not check that the directory exists. For
        /// example, Setup_Path "D:\App" becomes "D:\App\" followed by the Main file name.
        /// </summary>
        private void ExecuteMainProcess()
        {
            // File Patch 종료될때는 무조건 메인 프로그램 실행해야함                   
            // 실행중인 프로세스 확인 및 프로세스 종료
            foreach (ClsEnum.ENUM_KILL_PROCESS ekp in Enum.GetValues(typeof(ClsEnum.ENUM_KILL_PROCESS)))
            {
                ClsFunc.ProcessKill(ClsString.ToEDesc(ekp), false);
            }

            // 1. 설정 시스템 Config에 있는 개수만큼 실행
            string strSetupPath = ClsConfig.m_sDirSetPath + "\\" + ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.SetupINI);                
            ArrayList sectionNames = GetSectionNames(strSetupPath);

            if (sectionNames.Count > 0)
            {
                foreach (string strName in sectionNames)
	            {                                
                    string sSetupBasePath = ClsConfig.ReadConfig(strName, "Setup_Path", "", strSetupPath);
                    
                    if (!sSetupBasePath.EndsWith("\\") && !sSetupBasePath.EndsWith(Path.DirectorySeparatorChar.ToString())) // "/" ends a setup path under Mono
                    {
                        sSetupBasePath += "\\";
                    }                    

                    ClsFunc.ProcessStart(string.Format("{0}{1}", sSetupBasePath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Main)),"",false,false);                    
	            }
            }
            else
            {
                // With no numeric sections, the main program is started from the same fallback
                // directory that FrmMain_Shown updates.
                ClsFunc.ProcessStart(string.Format("{0}{1}", "C:\\BralaRel\\", ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Main)), "", false, false);                
            }       
        }
        #endregion

        #region 폼은 종료될때...
        /// <summary>
        /// Runs after the Close call at the end of FrmMain_Shown, so the main program is relaunched
        /// only after the update attempt.
        /// </summary>
        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============", "FrmMain_FormClosed", 104);
            ExecuteMainProcess();
            // Environment.Exit ends the process with code 0, so ExecuteMainProcess must run before
            // it.
            Environment.Exit(0);
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
        #endregion

        #region Thread / Domain UnhandledException
        /// <summary>
        /// Logs unhandled UI-thread exceptions without closing or retrying anything.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, e.Exception.ToString(), "Application_ThreadException", 115);
        }
        #endregion

        #region CurrentDomain_UnhandledException
        /// <summary>
        /// Logs exceptions that reach the AppDomain. Nothing else is done here.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, e.ExceptionObject.ToString(), "CurrentDomain_UnhandledException", 120);
        }
        #endregion

        #region 폼 Shown 이벤트 함수
        /// <summary>
        /// Performs the whole update when the window first appears. Decryption runs once before the
        /// section loop, and the copy stage runs whatever FileExpanding returns.
        /// </summary>
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            bool bSetupReturn = false;

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 업데이트 시작 ============", "FrmMain_Shown", 127);

            try
            {
                //압축풀기먼저 수행
                string strSetupPath = ClsConfig.m_sDirSetPath + "\\" + ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.SetupINI);
                ArrayList sectionNames = GetSectionNames(strSetupPath);

                FileExpanding();

                if (sectionNames.Count > 0)
                {
                    //프로그래스바 리셋
                    cPrgBarTotal.Maximum = sectionNames.Count;
                    // The total bar gets one step per section, and BeginLocalUpdate performs that
                    // step. Sections whose path is missing still count toward Maximum, so with 3
                    // sections and 2 existing paths the bar ends at 2 of 3.
                    cPrgBarTotal.Step = 1;
                    cPrgBarTotal.Value = 0;
                    
                    foreach (string strName in sectionNames)
                    {                                         
                        string sSetupBasePath = ClsConfig.ReadConfig(strName, "Setup_Path", "", strSetupPath);

                        if (Directory.Exists(sSetupBasePath)) //경로 존재하는 설치본일경우
                        {
                            // Marks that at least one section was updated. The path gets a
                            // trailing separator because BeginLocalUpdate appends file and folder
                            // names by plain concatenation.
                            bSetupReturn = true;                            
                            BeginLocalUpdate(sSetupBasePath.EndsWith("\\") || sSetupBasePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? sSetupBasePath : sSetupBasePath + "\\");
                        }
                    }                                        
                }

                // Reached when there are no numeric sections or none of their paths exist. The
                // fallback directory is created first so the copies have a target.
                if(!bSetupReturn)
                {
                    //프로그래스바 리셋
                    cPrgBarTotal.Maximum = 1;
                    cPrgBarTotal.Step = 1;
                    cPrgBarTotal.Value = 0;

                    string strBase = "C:\\BralaRel\\";
                    if(!Directory.Exists(strBase))
                    {
                        Directory.CreateDirectory(strBase);
                    }
                    BeginLocalUpdate(strBase);
                }

                Application.DoEvents();
            }
            catch (Exception ex)
            {
                // An exception stops any remaining sections, but the Files cleanup call and Close
                // below still run.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "FrmMain_Shown", 181);
            }            
  
            // 패치 수행 완료 후 Temp폴더 삭제 수행
            ClsFunc.Delete_TempFolder(Application.StartupPath + "\\Files\\");

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 업데이트 종료 ============", "FrmMain_Shown", 188);
            // Triggers FrmMain_FormClosed, which relaunches the main program and exits.
            Close(); // 프로그램 종료
        }
        #endregion

        #region 업데이트 파일 압축 해제
        /// <summary>
        /// Only files directly inside Files are decrypted; subfolders are left for BeginLocalUpdate
        /// to copy. GetFiles runs before the try, so a missing Files folder throws to
        /// FrmMain_Shown's catch.
        /// </summary>
        private bool FileExpanding()
        {           
            // Files 폴더내에 temp폴더 생성            
            PrintStatus("업데이트 파일 압축을 해제합니다.");
            string strSearchPath = Application.StartupPath + "\\Files\\";
            string strTempPath = strSearchPath + ".temp" + "\\";
            DirectoryInfo diSrcDirInfo = new DirectoryInfo(strSearchPath);

            //폴더들
            diSrcDirInfo.GetDirectories();
            //파일들
            FileInfo[] fiFiles = diSrcDirInfo.GetFiles();

            try
            {
                if (!Directory.Exists(strTempPath))
                {
                    Directory.CreateDirectory(strTempPath);
                }

                foreach (FileInfo file in fiFiles)
                {
                    // Files 폴더에 파일들 압축 해제 -> Dec.dat -> Temp 폴더 -> 실제 파일 이름으로 변경
                    string strSrcFileName = file.FullName;
                    // The name is cut at the last dot. A name without a dot makes Substring throw,
                    // which the catch below turns into a false return and skips the remaining
                    // files.
                    string fileOnlyName = file.Name.Substring(0, file.Name.LastIndexOf('.'));
                    string strExt = file.Extension.ToLower();

                    // 암호정보 Get
                    string strEncryptKey = ClsFile.GetEncFileData(strSrcFileName, 5);

                    // 복원 대상 파일명 설정 (확장자 Enc 대신 Key값으로 치환)
                    string strDestFile = fileOnlyName + "." + strEncryptKey;
                    // The output name is the base name plus the value GetEncFileData returns. For
                    // example, "app.enc" returning "exe" becomes ".temp\app.exe".
                    string tempDestFile = Path.Combine(strTempPath, strDestFile); // Path.Combine: inside the .temp folder also under Mono

                    if (ClsFile.MakeDecFile(strSrcFileName, tempDestFile)) // 파일 복호화 + Temp폴더로 생성
                    {
                        PrintStatus(string.Format("{0}\r\n{1}", strSrcFileName, "을(를) 압축해제 하였습니다."));
                    }
                }
                // Returns true even when some MakeDecFile calls returned false. Only an exception
                // yields false.
                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "FileExpanding", 242);
            }
            return false;
        }
        #endregion

        #region 로컬 업데이트 실행 함수
        /// <summary>
        /// Copies the decrypted files from .temp and the subfolders of Files itself into
        /// strSetupPath. strSetupPath must already end with a separator, since names are appended
        /// directly.
        /// </summary>
        private void BeginLocalUpdate(string strSetupPath)
        {            
            // 파일 복사 Source
            string strSearchPath = Application.StartupPath + "\\Files\\";
            string strTempPath = strSearchPath + ".temp" + "\\";

            cPrgBarTotal.PerformStep();

            PrintStatus("업데이트 작업을 시작합니다.");              

            try
            {
                DirectoryInfo diSrcDirInfo = new DirectoryInfo(strTempPath);                
                DirectoryInfo diSrcSearchDirInfo = new DirectoryInfo(strSearchPath);

                //폴더들
                DirectoryInfo[] diSrcSubDirs = diSrcSearchDirInfo.GetDirectories();
                //파일들
                FileInfo[] fiFiles = diSrcDirInfo.GetFiles();

                cPrgBarSingle.Value = 0;
                // The .temp folder is counted among the subfolders and still increments below. For
                // example, 4 files and 2 subfolders give Maximum 6 and six increments.
                cPrgBarSingle.Maximum = diSrcSubDirs.Length + fiFiles.Length;

                //파일복사
                foreach (FileInfo file in fiFiles)
                {                    
                    cPrgBarSingle.Value += 1;                  

                    Application.DoEvents();

                    string strSrcFileName = file.FullName;
                    string fileOnlyName = file.Name.Substring(0, file.Name.LastIndexOf('.'));                    
                    string fileExtName = file.Extension.ToLower();
                    string strDestPath = strSetupPath; // Default 경로
                    string strDestFileName = strDestPath + fileOnlyName + fileExtName;
                    // A file named like the Sniffer process gets an end message, and any other
                    // .exe has its destination process killed. Both wait one second before being
                    // overwritten.
                    if(fileOnlyName==ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_PROCESS.Sniffer))
                    {
                        ClsFunc.PostProcessEndMsg(strDestFileName, true);
                        Thread.Sleep(1000);
                    }
                    else if (fileExtName.CompareTo(".exe") == 0)
                    {
                        ClsFunc.ProcessKill(strDestFileName, true);
                        Thread.Sleep(1000);
                    }
                    
                    // The destination is the setup path plus the decrypted file's name and
                    // extension.
                    ClsFile.CopyFile(strSrcFileName, strDestFileName);

                    PrintStatus(string.Format("Copying...[{0}]", strDestFileName));

                    switch (fileExtName.ToLower())
                    {
                        case ".ttf":

                            // An already installed font is removed before being added again, so
                            // the font resource is refreshed from the newly copied file.
                            if (ClsFile.FindSystemFont(strDestFileName))
                            {
                                ClsFile.RemoveFontResource(ref strDestFileName);

                            }

                            ClsFile.AddFontResource(ref strDestFileName);
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("AddFontResource [{0}]", strDestFileName), "BeginLocalUpdate", 316);
                           
                            break;
                        case ".ocx":
                            ClsFile.OcxDllRegister(strDestFileName, true);
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("OcxDllRegister [{0}]", strDestFileName), "BeginLocalUpdate", 320);
                            break;
                        case ".crt": // CRT 인증서는 설치 경로에 인증서 폴더에 셋팅

                            // Receives both the install directory and the copied file, unlike the
                            // font and OCX branches, which get only the file.
                            ClsFile.CrtRegister(strDestPath, strDestFileName);
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("CrtRegister [{0}]", strDestFileName), "BeginLocalUpdate", 328);
                            break;
                    }
                }
               
                //폴더복사
                foreach (DirectoryInfo dir in diSrcSubDirs)
                {
                    cPrgBarSingle.Value += 1;
                    if (dir.Name != ".temp") // Temp Folder 제외
                    {
                        PrintStatus(string.Format("Copying...[{0}]", strSetupPath + dir.Name));
                        // The overwrite flag merges the folder into any existing one at the
                        // target, replacing files with the same name.
                        FileSystem.CopyDirectory(dir.FullName, strSetupPath + dir.Name, true);                        
                    }
                }
               
                // Pins the single bar to full after both loops.
                cPrgBarSingle.Value = diSrcSubDirs.Length + fiFiles.Length;
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "BeginLocalUpdate", 351);
            }            
        }
        #endregion

        #region ArrayList GetSectionNames(string path)
        /// <summary>
        /// GetPrivateProfileSectionNames fills the 1024-byte buffer with null-separated names, so a
        /// longer list is cut off. The text is decoded with the system default code page, split on
        /// nulls, and only the pieces ClsString.CheckNumber accepts are kept.
        /// </summary>
        public ArrayList GetSectionNames(string path)
        {
            byte[] returnBuffer = new byte[1024];
            ClsWin32Api.GetPrivateProfileSectionNames(returnBuffer, returnBuffer.Length, path);

            string strAllSectionName = Encoding.Default.GetString(returnBuffer);

            ArrayList sectionList = new ArrayList();
            foreach (string strName in strAllSectionName.Split(new char[] { '\0' }))
            {
                if (ClsString.CheckNumber(strName))
                {
                    sectionList.Add(strName);
                }
            }
            return sectionList;
        }
        #endregion
       
        #region 폼 빌더에 의해 생성된 코드
        /// <summary>
        /// Standard designer disposal of the components container before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer's sample values (bar values 30 and 50, speed text) are reset in
        /// FrmMain_Load. The icon is read from FrmMain's resources. This method is the only place
        /// the Load, Shown and FormClosed handlers are attached.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.cPrgBarTotal = new System.Windows.Forms.ProgressBar();
            this.cPrgBarSingle = new System.Windows.Forms.ProgressBar();
            this.lblDnSpeed = new System.Windows.Forms.Label();
            this.txt_info = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cPrgBarTotal
            // 
            this.cPrgBarTotal.BackColor = System.Drawing.Color.White;
            this.cPrgBarTotal.Location = new System.Drawing.Point(82, 131);
            this.cPrgBarTotal.Margin = new System.Windows.Forms.Padding(4);
            this.cPrgBarTotal.Name = "cPrgBarTotal";
            this.cPrgBarTotal.Size = new System.Drawing.Size(285, 17);
            this.cPrgBarTotal.TabIndex = 0;
            this.cPrgBarTotal.Value = 30;
            // 
            // cPrgBarSingle
            // 
            this.cPrgBarSingle.Location = new System.Drawing.Point(81, 182);
            this.cPrgBarSingle.Margin = new System.Windows.Forms.Padding(4);
            this.cPrgBarSingle.Name = "cPrgBarSingle";
            this.cPrgBarSingle.Size = new System.Drawing.Size(286, 16);
            this.cPrgBarSingle.TabIndex = 1;
            this.cPrgBarSingle.Value = 50;
            // 
            // lblDnSpeed
            // 
            this.lblDnSpeed.BackColor = System.Drawing.Color.Transparent;
            this.lblDnSpeed.Font = new System.Drawing.Font("맑은 고딕", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lblDnSpeed.Location = new System.Drawing.Point(169, 112);
            this.lblDnSpeed.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblDnSpeed.Name = "lblDnSpeed";
            this.lblDnSpeed.Size = new System.Drawing.Size(200, 17);
            this.lblDnSpeed.TabIndex = 2;
            this.lblDnSpeed.Text = "123,456 KB/Sec";
            this.lblDnSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txt_info
            // 
            this.txt_info.BackColor = System.Drawing.SystemColors.Window;
            this.txt_info.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txt_info.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.txt_info.Location = new System.Drawing.Point(81, 202);
            this.txt_info.Multiline = true;
            this.txt_info.Name = "txt_info";
            this.txt_info.ReadOnly = true;
            this.txt_info.Size = new System.Drawing.Size(286, 46);
            this.txt_info.TabIndex = 4;
            this.txt_info.TabStop = false;
            this.txt_info.Text = "변경사항을 검색중입니다.";
            // 
            // FrmMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = global::DorvoZo.Properties.Resources.pop_update_bg;
            this.ClientSize = new System.Drawing.Size(420, 260);
            this.ControlBox = false;
            this.Controls.Add(this.txt_info);
            this.Controls.Add(this.lblDnSpeed);
            this.Controls.Add(this.cPrgBarSingle);
            this.Controls.Add(this.cPrgBarTotal);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BralaRel";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmMain_FormClosed);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.Shown += new System.EventHandler(this.FrmMain_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion 폼 빌더에 의해 생성된 코드
    }
}
