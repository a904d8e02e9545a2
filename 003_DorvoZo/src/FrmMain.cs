/*
 * Runs an update client window. On start it stops the listed processes, then either finishes a
 * pending swap of its own patch executable or checks over TCP and HTTP whether that executable is
 * outdated. The background check reports back by posting two custom window messages to the form's
 * own handle, and WndProc turns these into either a download of the encoded patch or the start of
 * the file update. The file update is a chain driven by the web client's download-finished event
 * and m_eStep: fetch the server XML list, check whether this terminal qualifies, compare each
 * listed file's version and hash, download changed files one at a time into .temp, decode them,
 * then move them into place with backup and restore. A countdown timer and the cancel label can
 * end the run through Exit, and the FormClosed handler starts the main program, cleans up and ends
 * the process.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Data;
using System.Xml;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace DorvoZo
{
    public partial class FrmMain : Form    {
         
        /// <summary>
        /// Both progress bars use a 0 to MAX_SIZE scale. MAX_SIZE is the total bar's step when one
        /// download should fill it, and it is divided by the file count for per-file steps.
        /// </summary>
        const int   MAX_SIZE =100;
        const int   MIN_SIZE =0;

        //사용하는 변수들..
        ClsEnum.ENUM_PROCESS_STATE  m_eStep;            //현재 진행단계         
        /// <summary>
        /// m_ClsHttp answers metadata queries (server file size, version and hash), while
        /// m_ClsWebClient performs the downloads and raises RcvFileDnEvent when one ends. Both get
        /// the same base URL in Load and the same version folder appended in BeginUpdate, so their
        /// paths must stay in step.
        /// </summary>
        ClsHttp                     m_ClsHttp           = new ClsHttp();    //다운로드 체크를 위한 http
        ClsWebClient                m_ClsWebClient      = new ClsWebClient();
        /// <summary>
        /// Bare file name of the patch executable. It is compared case-insensitively with the
        /// running executable's name to tell whether this process is the installed patch program or
        /// its temporary copy.
        /// </summary>
        string                      m_strPatchFileName  = ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch);                                     // 패치파일에서 실행이름
        /// <summary>
        /// Full path of the installed patch executable. Its MD5 is compared with the server hash,
        /// and during a swap it is renamed to m_strPatchCdnFile and then overwritten from the
        /// temporary copy.
        /// </summary>
        string                      m_strPatchFile      = string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch));         // 패치파일에서 실행이름
        /// <summary>
        /// Name of the temporary copy. Its process is killed by name in the second stage of a swap.
        /// </summary>
        string                      m_strPatchTmpFileName = ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch_Tmp);                                  // 패치파일에서 실행이름
        /// <summary>
        /// Path of the temporary copy. If this file exists when the form is shown, a swap is in
        /// progress and FrmMain_Shown takes the ExecutePatchTmp path.
        /// </summary>
        string                      m_strPatchTmpFile   = string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch_Tmp));     // 패치파일에서 실행이름
        /// <summary>
        /// Receives the previous patch executable when it is moved aside during a swap. It is
        /// deleted before a fresh check and again when the form closes.
        /// </summary>
        string                      m_strPatchCdnFile   = string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch_Cdn));     // 패치파일에서 실행이름
        /// <summary>
        /// Local target of the downloaded encoded patch. PatchFileUpdate decodes it into
        /// m_strPatchTmpFile.
        /// </summary>
        string                      m_strPatchKexFile   = string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch_Kex));     // 패치파일에서 실행이름
        
        /// <summary>
        /// Rows of the server list that need downloading. The download, decode, apply and restore
        /// loops all walk these same rows by index, so the table must not change once downloading
        /// starts.
        /// </summary>
        DataTable                   m_DT_UpdateList     = new DataTable();  //다운로드 대상목록에 대한 데이터 테이블
        /// <summary>
        /// Index of the row being downloaded. It starts at 0 and is advanced by the
        /// download-finished handler and by CDN_UpdateFile_DownLoad when it skips a row that is
        /// missing on the server.
        /// </summary>
        int                         m_nCDN_DownLoadCnt; //cdn 다운로드 진행중인 파일 인덱스
        /// <summary>
        /// ClientLoc plus Name of the current row. It is used for the target path under .temp and
        /// for the status text.
        /// </summary>
        string                      m_sCDN_UpdateFile   = string.Empty;
        /// <summary>
        /// Seconds left on the countdown shown in lb_Timer. Setting it to 0 makes the next timer
        /// tick close the form.
        /// </summary>
        private int                 m_nTimeOut          = 5;                //초시간
        /// <summary>
        /// True while Timer_Elapsed is subscribed, so StopTimer unsubscribes only once.
        /// </summary>
        private bool                m_bTimer            = false;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why Timer_Elapsed
        /// marshals to the UI thread.
        /// </summary>
        System.Timers.Timer         m_timer             = new System.Timers.Timer();

        /// <summary>
        /// True only between Cancel_Flag(true) and Cancel_Flag(false). A click while it is false is
        /// logged and otherwise ignored.
        /// </summary>
        private bool                m_bCancel           = false;    

        /// <summary>
        /// Set by the cancel click. CDN_DownLoad_Complete checks it after decoding and then skips
        /// applying files.
        /// </summary>
        private bool                m_bExit             = false;            //에러 등으로 강제 종료되는 경우, 이벤트 처리의 진행을 막기 위해...

        // 정의 윈도우 메시지
        public const int WM_EVENT_GOTO_UPDATE = 0xD6D8;			            // 55000, 업데이트 시작
        /// <summary>
        /// Both message ids are posted from CheckPatchFile's worker thread to m_Handle and handled
        /// in WndProc on the UI thread.
        /// </summary>
        public const int WM_EVENT_GOTO_PATCH_DOWN = 0xD6D9;			        // 55001, 패치 프로그램 다운로드
        /// <summary>
        /// The window handle is captured on the UI thread in FrmMain_Load, so the worker thread can
        /// post messages without reading the Handle property itself.
        /// </summary>
        nint                        m_Handle        = IntPtr.Zero;

        // 타이머 시작 및 자동 종료 설정
        private void StartTimer(int nTimeout, int param_n_interval)
        {
            // Any earlier subscription is detached first, so a restart never leaves Timer_Elapsed
            // attached twice and one tick never runs Timer_Work twice.
            StopTimer();

            // 타이머 설정
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            // 타임아웃 설정
            m_nTimeOut = nTimeout;
            // The label shows the full count before the first tick. For example, nTimeout 15 shows
            // 15, then 14 after the first interval.
            lb_Timer.Visible = true;
            lb_Timer.Text = m_nTimeOut.ToString();

            //타이머 동작
            m_bTimer = true;
        }

        // 타이머 종료
        private void StopTimer()
        {            
            // Stopping the timer and unsubscribing happen only if StartTimer ran, so calling
            // StopTimer repeatedly is harmless.
            if( m_bTimer)
            {
                m_timer.Stop();
                m_timer.Elapsed -= Timer_Elapsed;
                lb_Timer.Visible = false;
            }
            m_bTimer = false;
        }

        /// <summary>
        /// Elapsed runs off the UI thread. BeginInvoke queues Timer_Work on the form's thread
        /// without blocking the timer thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            BeginInvoke(new TimerEventFiredDelegate(Timer_Work));
        }

        private void Timer_Work()
        {
            // The check uses the value before the decrement. Starting from 15 with a 1000 ms
            // interval, ticks one to fifteen show 14 down to 0, and the sixteenth tick sees 0 and
            // closes the form. Setting m_nTimeOut to 0 elsewhere therefore closes the form at the
            // next tick.
            if( m_nTimeOut-- <= 0)
            {
                ClsLog.Log( Log_LevelsT.INFO, Log_RolesT.MAIN, "타임아웃 종료처리");
                StopTimer();    
                Exit();

            } else {

                 lb_Timer.Text = m_nTimeOut.ToString();
            }
        }

        // 취소처리
        private void lb_Cancel_Click( object sender, EventArgs e)
        {
            // Cancel only acts while the label is enabled, which is from BeginUpdate until
            // CDN_DownLoad_Complete disables it before files are decoded and replaced.
            if( m_bCancel)
            {
                m_bCancel = false;
                // m_bExit makes CDN_DownLoad_Complete stop before applying files if that path is
                // still reached.
                m_bExit = true;

                PrintStatus("취소처리를 진행합니다...");
                // 그레이로그 추가
                ClsGrayLog.AddLog("취소버튼");
                
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "[취소버튼] 취소처리 진행");
                Exit();
            }
            else {

                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "[취소버튼] 취소불가한 상태");
            }
        }

        /// <summary>
        /// Shows or hides the cancel label and sets m_bCancel to the same state, so the label's
        /// visibility and the click's effect change together.
        /// </summary>
        private void Cancel_Flag( bool bCancel)
        {
            if( bCancel)
            {
                lb_Cancel.Visible = true;

                m_bCancel = true;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "취소가능 상태");

            } else {

                lb_Cancel.Visible = false;

                m_bCancel = false;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "취소불가 상태");
            }
        }

        /// <summary>
        /// With update flag "H", the form is minimized and hidden before its controls are built, so
        /// the update runs without a visible window.
        /// </summary>
        public FrmMain()
        {
            // 자동업데이트에서는 안보이게 처리
            if( ClsConfig.m_sUpdateFlag == "H"){

                WindowState = FormWindowState.Minimized;
                this.Hide();
            }

            InitializeComponent();     
        }

        /// <summary>
        /// Prepares URLs, handlers and bars and stops related processes. The actual work begins in
        /// FrmMain_Shown, after the window exists.
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            // 로드
            ClsGrayLog.AddLog("로드");
 
            // m_Handle 값을 미리 저장함
            m_Handle = this.Handle;

            string strConnUrl;        string strConnAddr;        int nConnPort;
            ClsDefine.GetVANConn( ClsConfig.m_sServer_Conn, out strConnUrl, out strConnAddr, out nConnPort);

            // IsTestPay selects the test or the production base URL. Both HTTP helpers get the
            // same one, and BeginUpdate later appends the version folder to it.
            if( ClsDefine.IsTestPay() )
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format( "테스트 접속 URL : [{0}]", ClsString.ToEDesc( ClsEnum.ENUM_PATCH_URL.Test)));
                m_ClsHttp.HttpsPath =  ClsString.ToEDesc(ClsEnum.ENUM_PATCH_URL.Test);                        
                m_ClsWebClient.m_HttpPath =  ClsString.ToEDesc(ClsEnum.ENUM_PATCH_URL.Test);             
            }
            else
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("운영 접속 URL : [{0}]", ClsString.ToEDesc(ClsEnum.ENUM_PATCH_URL.Real)));
                m_ClsHttp.HttpsPath = ClsString.ToEDesc(ClsEnum.ENUM_PATCH_URL.Real);                
                m_ClsWebClient.m_HttpPath = ClsString.ToEDesc(ClsEnum.ENUM_PATCH_URL.Real);
            }

            // These handlers only log the exception; they neither end nor restart the process.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(this.Application_ThreadException);            
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);

            // Every download started through m_ClsWebClient ends in Event_HttpFileDown, which
            // picks the next step from m_eStep.
            m_ClsWebClient.RcvFileDnEvent += new RcvFileDnEventHandler(this.Event_HttpFileDown);            

            // 변수 초기화
            cPrgBarTotal.Maximum    = MAX_SIZE;
            // The designer leaves preview values (30 and 50) in the bars; they are reset to 0
            // here.
            cPrgBarTotal.Value      = 0;

            cPrgBarSingle.Maximum   = MAX_SIZE;
            cPrgBarSingle.Value     = 0;
                                    
            lblDnSpeed.ResetText();
            txt_info.ResetText();

            // The web client drives the per-file bar and the speed label itself during each
            // download.
            m_ClsWebClient.m_ProcessBar = cPrgBarSingle;
            m_ClsWebClient.m_lblDnSpeed = lblDnSpeed;

            lb_ver.Text = string.Format( "v{0}", Application.ProductVersion);

            // Runs before the form is shown, so the related processes are stopped before any file
            // is checked or replaced.
            KillMainProcess();            
        }
        
        /// <summary>
        /// Logs a status and shows it in the info box. It is safe to call from the worker thread
        /// used by CheckPatchFile.
        /// </summary>
        private void PrintStatus(string strStatus)
        {
            // Line breaks are replaced with [>] so each status stays on a single log line.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, strStatus.Replace("\r\n","[>]"));
            
            // When called from the worker thread, the text box is updated through Invoke on the UI
            // thread.
            if (txt_info.InvokeRequired)
			{
                txt_info.Invoke(new MethodInvoker(delegate() { txt_info.Text = strStatus; })); 
			}
            else
            {
                txt_info.Text = strStatus;
            }

            // DoEvents lets the window repaint and handle input while long loops on the UI thread
            // call this repeatedly.
            Application.DoEvents();            
        }

        /// <summary>
        /// Also called from the worker thread in CheckPatchFile, hence the marshaling.
        /// </summary>
        private void PerformStep_Total()
        {
            if (cPrgBarTotal.InvokeRequired)
            {
                cPrgBarTotal.Invoke(new MethodInvoker(delegate() { cPrgBarTotal.PerformStep(); }));
            }
            else
            {
                cPrgBarTotal.PerformStep();
            }
        }

        // 프로그램 종료..
        private void Exit()
        {
            // Fills both bars to show completion, then calls Close. FrmMain_FormClosed does the
            // wrap-up and ends the process with Environment.Exit.
            try{

                cPrgBarTotal.Value      = cPrgBarTotal.Maximum;
                cPrgBarSingle.Value     = cPrgBarSingle.Maximum;
                
                Application.DoEvents();

            } catch( Exception mye ){

                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, mye.ToString());
            }

            // 폼 닫기        
            Close();            
        }

        /**
        * 업데이트 혹은 오류날때 VCAT을 종료시킨다..
        * @return
        */
        private void KillMainProcess()
        {
            // The main program is asked to end gracefully only when this process is the installed
            // patch executable, not its temporary copy. The one-second sleep follows a successful
            // request and gives the program time to exit before the forced kill below.
            if ( Path.GetFileName(Application.ExecutablePath).ToLower() == m_strPatchFileName.ToLower()){

                ClsGrayLog.AddLog("VCAT종료요청");
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "업데이트를 위해 VCAT 프로그램 종료 요청");        

                // MAIN이 실행 여부 체크 및 정상 종료 하기
                if (ClsFunc.ProcessCheck( string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Main)), true) &&
                     ClsConfig.Send_toVCAT_END()){
                                    
                    Thread.Sleep(1000);
                }
            }

            // 모든 프로세스 죽이기            
            foreach ( ClsEnum.ENUM_KILL_PROCESS value in Enum.GetValues( typeof(ClsEnum.ENUM_KILL_PROCESS)))
            {
                // Then each process listed in ENUM_KILL_PROCESS, as an .exe under the program
                // folder, is killed.
                ClsFunc.ProcessKill(string.Format("{0}{1}.exe", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(value)), true);
            }
        }

        /**
         * 메인 프로그램을 실행한다..
         * @return
         */
        private void ExecuteMainProcess()
        {
            // 모든 프로세스 죽이기            
            foreach ( ClsEnum.ENUM_KILL_PROCESS value in Enum.GetValues( typeof(ClsEnum.ENUM_KILL_PROCESS)))
            {
                // Called only from FrmMain_FormClosed. It clears the listed processes again,
                // starts the main program, then launches the LogDel helper in one of three modes.
                ClsFunc.ProcessKill(string.Format("{0}{1}.exe", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(value)), true);
            }

            ClsGrayLog.AddLog("시큐어VCAT 실행");
            ClsFunc.ProcessStart(string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Main)),"",false,false);

            // INI 쓰기할때 사용할 MAC 저장
            ClsConfig.m_sMACAddr = ClsFunc.GetMACAddressLRC();
     

            // Flag "B" writes a report INI with period 31 and starts LogDel with "<port> 1001 <ini
            // name> H". The method returns right after, so the default LogDel run below is
            // skipped.
            if( ClsConfig.m_sUpdateFlag == "B")     // 롤백 장애정보 접수
            {
                ClsGrayLog.AddLog("롤백 장애접수");
                string strIniFile;
                strIniFile = SendMail_INIWrite( "롤백스크립트", "31");
                ClsFunc.ProcessStart(string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.LogDel)), string.Format("{0} {1} {2} {3}", ClsConfig.m_sSock_Port, 1001, strIniFile, "H"), false, false);
                return;
            }

            // A SendMail value of at least 10 characters is searched for this terminal's
            // 10-character ID or its 14-character MAC string. A match sends a report with period
            // 93 the same way. CheckTermID fills m_sSendEmail from the server list.
            if( ClsConfig.m_sSendEmail.Length >= 10)
            {
                // 단말기 ID 또는 MAC 주소가 INI값과 비교하여 일치하는 경우 자동으로 장애정보 접수하기                    
                if ( (ClsConfig.m_sTerm_Id.Length == 10 && ClsConfig.m_sSendEmail.IndexOf( ClsConfig.m_sTerm_Id) >= 0) ||  
                     (ClsConfig.m_sMACAddr.Length == 14 && ClsConfig.m_sSendEmail.IndexOf( ClsConfig.m_sMACAddr) >= 0)) {

                    ClsGrayLog.AddLog("자동 장애접수");
                    string strIniFile;
                    strIniFile = SendMail_INIWrite( "자동장애접수", "93");
                    ClsFunc.ProcessStart(string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.LogDel)), string.Format("{0} {1} {2} {3}", ClsConfig.m_sSock_Port, 1001, strIniFile, "H"), false, false);
                    return;                
                }
            }

            ClsGrayLog.AddLog("오래된 로그삭제");
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("오래된 로그 삭제"));
            // Default mode: LogDel gets only "<port> 1000".
            ClsFunc.ProcessStart(string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.LogDel)), string.Format("{0} {1}", ClsConfig.m_sSock_Port, 1000), false, false);
        }

        /// <summary>
        /// Handles every close, whether from Exit or a direct Close.
        /// </summary>
        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {                        
            // The main program is started unless this run handed over to a new patch process (step
            // psSelfPatch). That new process goes through this same handler when it closes.
            try{       
                
                // Exit 판단에 따른 mainUpdate 실행                
                if ( m_eStep != ClsEnum.ENUM_PROCESS_STATE.psSelfPatch)                    
                    ExecuteMainProcess();
                
                //void Exit()를 타고 가지 않고 Close()로 바로 종료할때
                ClsGrayLog.AddLog("종료");
                // Cleanup runs after the log is sent: the backup and temp folders, the downloaded
                // server list, the moved-aside old patch and the encoded patch are removed.
                ClsGrayLog.SendGrayLog();

                ClsFunc.Delete_BackupFolder( ClsConfig.m_sCurrDirPath);       //프로그램 백업 폴더 삭제
                ClsFunc.Delete_TempFolder( ClsConfig.m_sCurrDirPath);         //프로그램 temp 폴더 삭제
                ClsFile.DeleteFile(ClsConfig.m_sCurrDirPath + ClsString.ToEDesc(ClsEnum.ENUM_PATCH_FILE.ServerXmlFile));
                ClsFile.DeleteFile(m_strPatchCdnFile);
                ClsFile.DeleteFile(m_strPatchKexFile);

            }catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
            }
        
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");

            // Ends the whole process with exit code 0 regardless of what happened above; failures
            // in the block are only logged.
            Environment.Exit(0);
            System.Diagnostics.Process.GetCurrentProcess().Kill();

        }

        /// <summary>
        /// Only logs; the exception is not rethrown.
        /// </summary>
        private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, e.Exception.ToString());            
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {            
            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, e.ExceptionObject.ToString());            
        }

        // 폼 보이기 부터 진행
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            // 표시
            ClsGrayLog.AddLog("시작");
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 업데이트 시작 ============");

            // There are two entry paths. A leftover temporary patch means a swap is in progress;
            // otherwise the patch executable itself is checked first.
            try{

                // 패치 파일이 있는 경우
                if ( File.Exists( m_strPatchTmpFile)) {
                    // ExecutePatchTmp returns false once it has launched the swapped patch
                    // program. In that case, or if BeginUpdate fails, control falls through to
                    // Exit below.
                    if (ExecutePatchTmp() && BeginUpdate())
                        return;                
                
                } else {

                    //cdn 접속
                    PrintStatus("cdn.update-server.example 접속중...");

                    // Leftovers from an earlier run are removed so a new download and swap start
                    // clean.
                    if( File.Exists( m_strPatchCdnFile)){                        
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "CDN파일이 존재하여 삭제");
                        ClsFile.DeleteFile(m_strPatchCdnFile);
                    }

                    if( File.Exists( m_strPatchKexFile)){                        
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "KEX파일이 존재하여 삭제");
                        ClsFile.DeleteFile(m_strPatchKexFile);
                    }

                    // 타이머 시작
                    StartTimer(15, 1000);

                    // 패치파일을 검사해봄
                    CheckPatchFile();                    
                    // CheckPatchFile returns at its first await, so this handler ends while the
                    // check is still running. The 15-second countdown closes the form unless a
                    // posted message takes over first.
                    return;
                }
            }
            catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
            }

            // Reached after an exception or when the swap path did not return above.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 업데이트 종료 ============");

            // 문제가 발생하면, 종료
            Exit();
        }

        /**
         * 패치프로그램을 검사한다..
         * @return
        */
        private async void CheckPatchFile()
        {
            // This is async void, so no caller can await it. Success is signalled through posted
            // window messages and failure through m_nTimeOut.
            bool bRet = false;

            try { 

                // The network checks run on a thread-pool thread so the window keeps painting.
                // Control updates go through PrintStatus and PerformStep_Total, which marshal to
                // the UI thread.
                await Task.Run( () => {
                    // The 3 is passed to ClsFunc.ConnetTimeout as its timeout. If the TCP connect
                    // fails, bRet stays false and the countdown is forced to zero below.
                    if( Check_ConnCDN( 3))
                    {
                        PrintStatus("프로그램 변경 검사 시작...");
                        PerformStep_Total();

                        ClsGrayLog.AddLog("패치파일 변경검사");
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 변경여부 검사[{0}]", m_strPatchFile));
                        string strPatchUrl;        string strSrvHash;        string strSrvVer;        string strSrvDT;        string strSrvSize;        string strSrvExt;
                        strPatchUrl = string.Format( "{0}/{1}", "PATCH/1.0.0.6", ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch_Kex));
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format( "패치프로그램 변경 검사 경로[{0}{1}]", m_ClsHttp.HttpsPath, strPatchUrl));
                        
                        m_ClsHttp.GetEncFileData(strPatchUrl, out strSrvVer, out strSrvHash, out strSrvDT, out strSrvSize, out strSrvExt);                                                
                        string strLocalHash = ClsFile.GetFileMD5(m_strPatchFile);
                        
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 변경 검사[{0}][{1}]", strLocalHash, strSrvHash));

                        //--------------------------------------------------------------                            
                        if( string.IsNullOrEmpty( strLocalHash) || string.IsNullOrEmpty( strSrvHash))
                        {
                            // 바로 전체 파일 업데이트하기..
                            ClsGrayLog.AddLog("패치파일 비교불가");
                            // An empty hash on either side cannot be compared, so the patch step
                            // is skipped and the file update starts directly.
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "패치파일 비교불가");                        

                            //@@ 업데이트 요청
                            ClsWin32Api.PostMessage(m_Handle, WM_EVENT_GOTO_UPDATE, 0, 0);
                            bRet = true;
                            return;
                        }

                        // The comparison is case-sensitive, so hashes that differ only in letter
                        // case, such as "ab12" and "AB12", also trigger a patch download.
                        if (string.Compare( strLocalHash,  strSrvHash, false) != 0)    // 같지 않으면.. MD5가 다른경우
                        {
                            ClsGrayLog.AddLog("패치파일 다운로드");
                            PrintStatus("패치 프로그램 다운로드 진행중...");

                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 다운로드 요청[{0}]", strPatchUrl));

                            // The download itself is started by WndProc on the UI thread.
                            ClsWin32Api.PostMessage(m_Handle, WM_EVENT_GOTO_PATCH_DOWN, 0, 0);
                            bRet = true;
                            return;
                        }
                        //---------------------------------------------------                            
                        
                        ClsGrayLog.AddLog("패치파일 일치");
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "패치파일 일치");

                        // 바로 전체 파일 업데이트하기..
                        ClsWin32Api.PostMessage(m_Handle, WM_EVENT_GOTO_UPDATE, 0, 0);
                        // Both hashes match, so the installed patch is current and the normal
                        // update starts.
                        bRet = true;
                    }
                } );

            } catch( Exception mye ){

                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, mye.ToString());
            }

            // After a connect failure or an exception, setting m_nTimeOut to 0 makes the next tick
            // of the still-running timer close the form.
            if ( !bRet){
                ClsGrayLog.AddLog("패치다운실패");
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "패치프로그램 다운요청실패");                            
                m_nTimeOut = 0;         //강제로 타임아웃 쳐서 종료 시킴
            }
        }

        // cdn 접속 체크
        private bool Check_ConnCDN(int nTimeOut)
        {
            // Tests only TCP reachability of port 80 on the update host. It returns true only if
            // ConnetTimeout reports a connection; any exception yields false.
            bool bRet = false;

            try{

                TcpClient tc = new TcpClient();

                bRet = ClsFunc.ConnetTimeout(tc, "cdn.update-server.example", 80, nTimeOut);

                tc.Close();

            } catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
            }

            return bRet;
        }

        /**
         * 패치 프로그램 파일을 업데이트 한다..
         * @return
        */
        private bool PatchFileUpdate()
        {            
            // Called after the encoded patch has finished downloading. It decodes the patch into
            // the temporary copy, starts that copy with the update option and flag, and closes. It
            // returns false, so the caller falls back to BeginUpdate, if the copy was not produced
            // or anything threw.
            try{

                // MD5 해시체크 되었음으로, 압축 파일을 푼다..
                ClsFile.MakeDecFile(m_strPatchKexFile, m_strPatchTmpFile);

                // psSelfPatch is set before the launch so FrmMain_FormClosed does not start the
                // main program while the swap continues in the new process.
                if ( File.Exists(m_strPatchTmpFile))
                {                    
                    ClsGrayLog.AddLog("패치파일 업데이트");
                    PrintStatus("패치 프로그램 변경 진행중...");

                    // 실행 단계 변경
                    m_eStep = ClsEnum.ENUM_PROCESS_STATE.psSelfPatch;

                    // 프로그램 실행
                    ClsFunc.ProcessStart( m_strPatchTmpFile, string.Format("{0} {1}", ClsConfig.m_sUpdateOption, ClsConfig.m_sUpdateFlag), false, false);

                    // 종료
                    Exit();

                    return true;
                } else {

                    ClsGrayLog.AddLog("패치파일 없음");
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "패치파일 없음");                    
                }

            } catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
            }

            return false;
        }

        /**
        * Tmp 패치 파일을 실행한다..
        * @return
        */
        private bool ExecutePatchTmp()
        {
            // Handles the two later stages of the swap. In stage one, running as the temporary
            // copy, it moves the installed patch aside, copies itself over it, kills any running
            // patch process, starts the new patch program and returns false. In stage two, running
            // as the patch program, it kills the temporary copy's process, deletes that file and
            // returns true so the update proceeds. If the installed patch file is missing in stage
            // one, nothing is swapped and true is returned.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 변경을 위해 실행됨[{0}]", Path.GetFileName( Application.ExecutablePath)));

            if( Path.GetFileName( Application.ExecutablePath).ToLower() != m_strPatchFileName.ToLower())
            {
                PrintStatus("패치 프로그램 업데이트 진행중...");

                //패치파일이 없경우, 실행하지 않게 한다...                
                if ( File.Exists( m_strPatchFile))
                {
                    ClsGrayLog.AddLog("(교체)패치파일실행");
                    Thread.Sleep(1000);


                    // 1. 패치프로그램 이름변경
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 이름변경[{0}][{1}]", m_strPatchFile, m_strPatchCdnFile));
                    // Moving keeps the old executable as m_strPatchCdnFile until FormClosed
                    // deletes it. Overwrite is requested so a leftover file there does not block
                    // the move.
                    ClsFile.MoveFile(m_strPatchFile, m_strPatchCdnFile, true);

                    // 2. 패치프로그램 변경
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 적용[{0}][{1}]", m_strPatchTmpFile, m_strPatchFile));
                    ClsFile.CopyFile(m_strPatchTmpFile, m_strPatchFile);
                            
                    // 3. 패치프로그램(tmp) 죽이기
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 종료[{0}]", m_strPatchFile));
                    ClsFunc.ProcessKill( string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch)), true);


                    // 4. 패치프로그램 실행
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 실행 [파라니터][{0} {1}]", m_strPatchFile, string.Format("{0} {1}", ClsConfig.m_sUpdateOption, ClsConfig.m_sUpdateFlag)));
                    // The new process gets the same option and flag, so it continues in the same
                    // update mode.
                    ClsFunc.ProcessStart( string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, m_strPatchFileName), string.Format("{0} {1}", ClsConfig.m_sUpdateOption, ClsConfig.m_sUpdateFlag), false, false);

                    // 실행 단계 변경
                    m_eStep = ClsEnum.ENUM_PROCESS_STATE.psSelfPatch;
                    // psSelfPatch keeps this process from starting the main program when the Exit
                    // in FrmMain_Shown closes it.
                    return false;
                }
            }
            else
            {
                ClsGrayLog.AddLog("(TMP)패치파일 삭제)");
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 종료[{0}]", m_strPatchTmpFile));
                // The temporary copy's process is killed first so its executable file can be
                // deleted.
                ClsFunc.ProcessKill( string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch_Tmp)), true);
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("패치프로그램 삭제[{0}]", m_strPatchTmpFile));
                ClsFile.DeleteFile(m_strPatchTmpFile);
            }
            return true;
        }

	    /**
	     * RENMETO Update 업데이트를 실행한다..
	     * @throws Exception the exception
	    */
        private bool BeginUpdate()
        {
            PrintStatus("업데이트 작업을 시작합니다.");            

            Cancel_Flag( true);
                            
            if (string.IsNullOrEmpty( ClsConfig.m_sUpdateVersion))
            {
                //VCAT 실행 여부 판단
                if (File.Exists( string.Format("{0}{1}", ClsConfig.m_sCurrDirPath, ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Main))))
                {
                    ClsGrayLog.AddLog("자동");
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "자동 업데이트 진행");

                    // URL을 최신 버전으로 
                    m_ClsHttp.HttpsPath = string.Format( "{0}{1}/", m_ClsHttp.HttpsPath, "0.0.0.0");
                    m_ClsWebClient.m_HttpPath = string.Format( "{0}{1}/", m_ClsWebClient.m_HttpPath, "0.0.0.0");

                
                } else {
                    ClsGrayLog.AddLog("안정화");
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "VCAT실행파일 없음. 안정화버전으로 진행");                   

                    // URL을 최신 버전이 아닌 안정화버전
                    m_ClsHttp.HttpsPath = string.Format( "{0}{1}/", m_ClsHttp.HttpsPath, "SETUP_VER");
                    m_ClsWebClient.m_HttpPath = string.Format( "{0}{1}/", m_ClsWebClient.m_HttpPath, "SETUP_VER");
                }                

            }else {

                //버전이 지정된 경우
                ClsGrayLog.AddLog("수동");
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "수동 업데이트 진행");

                m_ClsHttp.HttpsPath =  string.Format( "{0}{1}/", m_ClsHttp.HttpsPath, ClsConfig.m_sUpdateVersion);
                m_ClsWebClient.m_HttpPath = string.Format( "{0}{1}/", m_ClsWebClient.m_HttpPath, ClsConfig.m_sUpdateVersion);
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("HTTP URL {0}", m_ClsHttp.HttpsPath));
            // The final URL is also passed to the gray log.
            ClsGrayLog.cdn_url = m_ClsHttp.HttpsPath;

            //파일 업데이트 리스트 다운로드
            if (!RenmetoUpdateList_Down()){

                ClsGrayLog.AddLog("정보파일 다운실패");
                Exit();
                return false;
            }
            
            return true;
        }

        /**
        * 서버로 부터 다운로드 할 업데이트 파일 목록을 가져온다..
        * @param param_b_retry
        * @throws Exception the exception
	    */
        private bool RenmetoUpdateList_Down(bool param_b_retry = false)
        {
            // Requests the server XML list. The first attempt checks the file's size on the server
            // and fails on 0 or less; the retry skips that check. m_eStep is set before the
            // download so the finish handler knows which attempt it was.
            try{

                ClsGrayLog.AddLog("정보파일" + ( param_b_retry ?"재다운":"다운"));

                if( !param_b_retry)
                {
                    PrintStatus("업데이트 목록을 서버로 부터 전송 받습니다.");

                    //Head 함수로 파일 체크
                    if( m_ClsHttp.GetFileSize(ClsString.ToEDesc(ClsEnum.ENUM_PATCH_FILE.ServerXmlFile)) <= 0)
                    {
                        PrintStatus("업데이트 목록을 찾을 수 없습니다.");
                        return false;
                    }
                    m_eStep = ClsEnum.ENUM_PROCESS_STATE.psGetUpdatelist;

                } else {

                    PrintStatus("업데이트 목록을 서버로 부터 재전송 받습니다.");
                    m_eStep = ClsEnum.ENUM_PROCESS_STATE.psGetUpdatelistRetry;
                }

                // One step of MAX_SIZE fills the total bar when the list arrives.
                cPrgBarTotal.Step = MAX_SIZE;   //GetFileList + GetXMLFile + UnZip
                // Returns HttpDownload's result; any exception makes the method return false.
                if( !m_ClsWebClient.HttpDownload(ClsString.ToEDesc(ClsEnum.ENUM_PATCH_FILE.ServerXmlFile), ClsConfig.m_sCurrDirPath + ClsString.ToEDesc(ClsEnum.ENUM_PATCH_FILE.ServerXmlFile)))
                    return false;

                return true;

            }catch( Exception me){
                
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.HTTP, me.ToString());
            }

            return false;
        }

	    /**
	     * Http File Download 이벤트
	     * @param e the e
	    */
        private void Event_HttpFileDown(object sender, RcvFileDnEventArgs e)
        {
            // The event may arrive on another thread. Invoke re-enters this method on the UI
            // thread and blocks the caller until it finishes.
            if (this.InvokeRequired)
            {                
                Invoke( new Event_HttpFileDown_Delegate( Event_HttpFileDown), new object[] { sender, e});
                return;
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("STEP [{0}]", ClsString.ToEDesc(m_eStep)));

            // A cancelled download ends handling here and leaves m_eStep unchanged.
            if(e._bCancel)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "다운로드 취소");
                return;
            }

            try{
                // m_eStep acts as the state machine: psSelfDownLoad means the patch was
                // downloaded, psGetUpdatelist or its retry means the server list arrived, and
                // psDownloading means one update file arrived. Any other state is ignored.
                switch (m_eStep) {
                    //패치프로그램 다운로드 완료
                    //패치프로그램을 다운로드 하면 기존 업데이트 프로그램은 종료하고 패치프로그램으로 교체하고 업데이트 프로그램은 재실행 한다..
                    case ClsEnum.ENUM_PROCESS_STATE.psSelfDownLoad:

                        // 타이머 종료
                        StopTimer();

                        ClsGrayLog.AddLog("패치파일 다운완료");
                        // If the patch cannot be swapped, the normal update continues in this
                        // process instead.
                        cPrgBarTotal.PerformStep();
                        PrintStatus("패치 프로그램 다운로드 완료...");

                        // 패치 프로그램 변경
                        if( !PatchFileUpdate())
                            BeginUpdate();
                        break;

                    //서버에서 업데이트 파일 리스트를 다운로드 요청 완료
                    case ClsEnum.ENUM_PROCESS_STATE.psGetUpdatelist:
                    case ClsEnum.ENUM_PROCESS_STATE.psGetUpdatelistRetry:
                        cPrgBarTotal.PerformStep();

                        cPrgBarTotal.Refresh();

                        // A missing or empty list is deleted (delete flag true) and downloaded
                        // once more. A second failure, or a failed retry request, closes the form.
                        if (CheckLocalFile(ClsString.ToEDesc(ClsEnum.ENUM_PATCH_FILE.ServerXmlFile), true) == false){

                            if( m_eStep == ClsEnum.ENUM_PROCESS_STATE.psGetUpdatelistRetry)
                            {
                                ClsGrayLog.AddLog("정보파일 재다운실패");
                                // 종료
                                Exit();

                            } else {

                                //로컬 파일 체크 실패시 1회 재다운로드
                                //재다운로드 herf 주소 점검
                                if( !RenmetoUpdateList_Down(true))
                                {                                    
                                    ClsGrayLog.AddLog("정보파일 재다운실패");
                                    // 종료
                                    Exit();
                                }

                            }                            
                            return;

                        }else {

                            //단말기 정보 체크
                            if (CheckTermID()){
                                // The file comparison starts only when this terminal matches a
                                // condition in the list.
                                LoadUpdateList();   //업데이트 리스트 로드 
                            }
                            else {

                                ClsGrayLog.AddLog("업데이트 대상아님");
                                PrintStatus("업데이트 내용이 없습니다.\r\n업데이트를 종료합니다");                                

                                Exit();
                                return;
                            }
                        }
                        break;

                    //cdn 다운로드 진행중인 상태
                    case ClsEnum.ENUM_PROCESS_STATE.psDownloading:

                        // Each finished file advances the total bar and the row index, and the
                        // next row is requested until the count reaches the row total. For
                        // example, with 3 rows the third finish raises the count to 3 and
                        // completion runs.
                        cPrgBarTotal.PerformStep();
                        m_nCDN_DownLoadCnt++;

                        PrintStatus(m_sCDN_UpdateFile + "\r\n" + "을(를) 다운로드 했습니다." + "(" + m_nCDN_DownLoadCnt + "/" + m_DT_UpdateList.Rows.Count + ")");

                        if (m_nCDN_DownLoadCnt >= m_DT_UpdateList.Rows.Count){
                            CDN_DownLoad_Complete();    //모든 파일 다운로드 완료
                        }
                        else {                            
                            CDN_UpdateFile_DownLoad();  //한건씩 다운로드 요청
                        }
                        break;
                }
            
            }catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.HTTP, me.ToString());
            }
        }

        /**
        * cdn 다운로드 된 파일들에 대한 최종 처리
        * @throws Exception the exception
        */
        private void CDN_DownLoad_Complete()
        {
            // Cancel is disabled before files are decoded and replaced, then decoding runs, then
            // applying.
            Cancel_Flag( false);

            ClsGrayLog.AddLog("파일 다운완료");

            if( !DownLoad_FileExpanding())
            {
                ClsGrayLog.AddLog("파일 압축해제 실패");
                // 종료
                Exit();
                return;
            }

            // If a cancel click has set m_bExit, that click already called Exit, so nothing more
            // is done here.
            if( m_bExit)
                    return;

            // The form closes whether applying succeeds or fails. On failure, ExpandingFile_Update
            // has already called Restore_FileList.
            if( ExpandingFile_Update())
            {
                ClsGrayLog.AddLog("파일 적용 성공");

            }else {

                ClsGrayLog.AddLog("파일 적용 실패");
            }

            // 종료
            Exit();
        }

        /**
        * 압축 파일 해제된 업데이트 파일을  업데이트 한다..
        * 파일 교체 속도 개선에 따른 함수 변경
        * @throws Exception the exception
	    */
        private bool ExpandingFile_Update()
        {
            // Moves each decoded file from .temp into the program folder. For each row, the real
            // extension is read from the downloaded encoded file (GetEncFileData with argument 5)
            // and joined to Name up to its last dot. The target is backed up, an existing target
            // is moved to .bak, the decoded file is moved in and the .bak is deleted. Any
            // exception stops the loop and triggers the restore.
            ClsGrayLog.AddLog("파일 적용");
            
            string strSourcePath;
            string strTargetPath;
            string strSaveFile;
            string strExt;
            
            string strTempPath = ClsConfig.m_sCurrDirPath + ".temp\\";

	        PrintStatus("업데이트 파일을 적용합니다.");

            int nRows = m_DT_UpdateList.Rows.Count;

            try {

                for( int i = 0; i < nRows; i++) {

                    // 폴더 경로 얻기
                    string strSaveFilename = ClsString.Nvl(m_DT_UpdateList.Rows[i]["Name"]);
                    // ClientLoc uses '/' in the list; it is converted to Windows separators before
                    // paths are joined.
                    string strRootPath = ClsString.Nvl(m_DT_UpdateList.Rows[i]["ClientLoc"]).Replace('/', '\\');
                
                    strTargetPath = ClsConfig.m_sCurrDirPath + strRootPath;
                    strSourcePath = strTempPath + strRootPath;                    
                    
                    // For example, Name "Tool.pkg" with a stored extension "exe" gives "Tool.exe".
                    // A Name without a dot makes LastIndexOf return -1 and Substring throw, which
                    // leads to the restore below.
                    string f1 = strSaveFilename.Substring( 0, strSaveFilename.LastIndexOf('.'));
                    strExt     = ClsFile.GetEncFileData( strSourcePath + strSaveFilename, 5);
                    strSaveFile = f1 + "." + strExt;

                    strTargetPath = strTargetPath + strSaveFile;
                    strSourcePath = strSourcePath + strSaveFile;

                    //패치 업데이트 파일 목록을 백업   
                    ClsFunc.BackupFile( ClsConfig.m_sCurrDirPath, strRootPath, strSaveFile);

                    //패치 파일이 존재하지 않는 다면, 폴더를 생성한다.. 
                    if ( !Directory.Exists(Path.GetDirectoryName(strTargetPath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(strTargetPath));

                    // 기존 파일이 있는 경우, 이름 변경 처리 
                    if ( File.Exists(strTargetPath)) {
                        
                        // The original is moved aside rather than overwritten in place. The .bak
                        // is removed only after the new file has been moved in.
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("{0} 원본파일을 임시로 백업", strTargetPath + ".bak"));

                        //로컬의 기존 파일이 있을 경우 .bak 파일로 원본 파일을 이동
                        //파일 이동(덮어쓰기)                         
                        ClsFile.MoveFile( strTargetPath, strTargetPath + ".bak", true);
                    }

                    //압축 파일을 푼 패치 파일을 이동시킨다..
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("{0} 압축해제 파일 적용", strTargetPath));

                    // 파일 이동(덮어쓰기)
                    ClsFile.MoveFile( strSourcePath, strTargetPath, true);

                    // 파일 모두 이동이 완료되면, .bak는 삭제한다..
                    if ( File.Exists(strTargetPath + ".bak")) {

                        // A .bak that cannot be deleted is ignored, and the file still counts as
                        // applied.
                        try{

                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("{0} 백업했던 임시파일을 삭제", strTargetPath + ".bak"));
                            ClsFile.DeleteFile(strTargetPath + ".bak");

                        } catch ( Exception){ }
                    }

                    // 특정 파일 타입에 대한  수행 처리
                    switch( strExt.ToLower()) {
                            
                        // A font that is already installed is unregistered first and then
                        // registered again from the new file. ocx and crt files get their own
                        // registration below.
                        case "ttf":                         
                            // 폰트 처리 
                            if ( ClsFile.FindSystemFont(strTargetPath))
                                ClsFile.RemoveFontResource( ref strTargetPath);

                            ClsFile.AddFontResource( ref strTargetPath);
                            break;

                        case "ocx":
                            // OCX 파일인 경우 RegSvr32 수행
                            ClsFile.OcxDllRegister(strTargetPath, true);
                            break;
                        
                        case "crt":
                            // CRT 파일인 경우 인증서 등록 수행
                            ClsFile.CrtRegister( ClsConfig.m_sCurrDirPath + strRootPath, strTargetPath);
                            break;
                    }
                    PrintStatus( strSaveFile + "\r\n" + "을(를) 업데이트 하였습니다." + "(" + (i + 1) + "/" + m_DT_UpdateList.Rows.Count + ")");        
                }
                return true;
                
            } catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
                // The restore walks every row of m_DT_UpdateList, not just the rows already moved.
                Restore_FileList();
            }            
            return false;
        }

        /**
        * 압축 파일 해제된 업데이트 파일을 원복한다..
        * @throws Exception the exception
	    */
        private void Restore_FileList()
        {	
            // Rebuilds each row's final name the same way ExpandingFile_Update does, from the
            // encoded file in .temp, and asks ClsFunc.Restore_BackupFile to restore ClientLoc plus
            // that name. The first exception stops the loop and is only logged.
            ClsGrayLog.AddLog("파일 원복");

            string strTargetPath;
            string strSaveFile;            
            string strExt;

            string strTempPath = ClsConfig.m_sCurrDirPath + ".temp\\";

	        PrintStatus("업데이트중 오류가 발생하였습니다.\r\n이전버전으로 원복을 진행합니다.");
	
            try {

                int nRows = m_DT_UpdateList.Rows.Count;

                for( int i = 0; i < nRows; i++) {

                    // 폴더 경로 얻기                    
                    string strSaveFilename = ClsString.Nvl(m_DT_UpdateList.Rows[i]["Name"]);
                    string strRootPath = ClsString.Nvl(m_DT_UpdateList.Rows[i]["ClientLoc"]).Replace('/', '\\');

                    string f1 = strSaveFilename.Substring( 0, strSaveFilename.LastIndexOf('.'));                    
                    strExt     = ClsFile.GetEncFileData( strTempPath + strRootPath + strSaveFilename, 5);
                    strSaveFile = f1 + "." + strExt;

                    strTargetPath = strRootPath + strSaveFile;

                    //백업 폴더에 해당 파일 복원
                    ClsFunc.Restore_BackupFile( ClsConfig.m_sCurrDirPath, strTargetPath);
                    PrintStatus( strTargetPath + "\r\n" + "을(를) 원복 하였습니다." + "(" + (i + 1) + "/" + m_DT_UpdateList.Rows.Count + ")");
                }
            } catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
            }            
        }

        /**
        * 다운로드한 파일을 해제한다..
        * @return Boolean
        * @throws Exception the exception
	    */
        private bool DownLoad_FileExpanding()
        {
            // Decodes each downloaded file in .temp into a sibling file named with its real
            // extension; for example, ".temp\sub\Tool.pkg" becomes ".temp\sub\Tool.exe". A false
            // result from MakeDecFile only skips the status line; only an exception makes the
            // method return false.
            ClsGrayLog.AddLog("파일 압축해제");

            string     strTargetPath;
            string     strSaveFile;
            string      strExt;

            string strTempPath = ClsConfig.m_sCurrDirPath + ".temp\\";

	        PrintStatus("업데이트 파일 압축을 해제합니다.");

            try {

                int nRows = m_DT_UpdateList.Rows.Count;

                for( int i = 0; i < nRows; i++) {

                    // 폴더 경로 얻기
                    string strSaveFilename = ClsString.Nvl(m_DT_UpdateList.Rows[i]["Name"]);
                    string strRootPath = ClsString.Nvl(m_DT_UpdateList.Rows[i]["ClientLoc"]).Replace('/', '\\');

                    string strSrcPath = strTempPath + strRootPath;                    
                    string f1 = strSaveFilename.Substring( 0, strSaveFilename.LastIndexOf('.'));
                    strExt     = ClsFile.GetEncFileData( strSrcPath + strSaveFilename, 5);
                    strSaveFile = f1 + "." + strExt;

                    strTargetPath = strTempPath + strRootPath + strSaveFile;
                
                    //패치 파일이 존재하지 않는 다면, 폴더를 생성한다..
                    if ( !Directory.Exists(Path.GetDirectoryName(strTargetPath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(strTargetPath));
                    
                    //압축해제
                    if ( ClsFile.MakeDecFile( strSrcPath + strSaveFilename, strTargetPath)) {                    
                        PrintStatus( strRootPath + strSaveFilename + "\r\n" + "을(를) 압축해제 하였습니다." + "(" + (i + 1) + "/" + m_DT_UpdateList.Rows.Count + ")");
                    }
                }
                return true;

            } catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
            }
            return false;
        }

        // 서버 파일 리스를 로드하는 것..
        private void LoadUpdateList()
        {            
            // Builds m_DT_UpdateList from the server list and starts the downloads.
            ClsGrayLog.AddLog("업데이트 목록확인");
            PrintStatus("업데이트 목록을 확인중입니다.");

            // LoadServerList already closes the form on a read error; a null result here just
            // stops this method.
            DataSet ds = LoadServerList();
            if( ds == null)
            {
                ClsGrayLog.AddLog("업데이트 목록로드 실패");
                Exit();
                return;
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "업데이트 리스트 로드 완료");

            try {

                DataTable dt = new DataTable();
			
                dt = ds.Tables[0].Copy();

                //다운 받을 파일모음 Table
                m_DT_UpdateList         = ds.Tables[0].Copy();
                // Copy followed by Clear keeps the server table's columns with no rows, so
                // matching rows can be imported into it.
                m_DT_UpdateList.Clear();
			
                int m_nMax = dt.Rows.Count;
			
                // 업데이트 목록을 체크하여 업데이트 대상 파일 추출
                for ( int i = 0; i < m_nMax; i++) {

                    bool t_bUpdateFile = false;
				
                    //업데이트 대상 파일 행 지정
                    DataRow row = dt.Rows[i];
				
                    // 업데이트 파일 정보를 설정
                    string strServerLoc = ClsString.Nvl(row["ServerLoc"]);
                    string strClientLoc = ClsString.Nvl(row["ClientLoc"]);
                    string strSaveFilename = ClsString.Nvl(row["Name"]);
				
                    // When ServerLoc is set it is a prefix on the server, so the lookup name is
                    // ServerLoc plus Name.
                    string strExistFilename = string.Empty;

                    // 서버쪽 파일명 확인
                    if( string.IsNullOrEmpty(strServerLoc)) {
                        strExistFilename = strSaveFilename;

                    } else {
                        strExistFilename = strServerLoc + strSaveFilename;
                    }

                    // 서버 파일 정보를 확인
                    string SaveFileVer,SaveFileHash,SaveFileDT, SaveFileSize, SaveFileExt;
                    // The server record supplies the version, the hash and the real extension used
                    // for the comparison below.
                    m_ClsHttp.GetEncFileData( strExistFilename, out SaveFileVer, out SaveFileHash, out SaveFileDT, out SaveFileSize, out SaveFileExt);

                    // Drops the last four characters of Name (a dot and three letters); for
                    // example, "Tool.pkg" gives "Tool". With the server extension "exe", the local
                    // file checked is "Tool.exe" under ClientLoc. A Name shorter than 4 characters
                    // makes Substring throw, which goes to the catch below and closes the form.
                    string f1 = strSaveFilename.Substring( 0, strSaveFilename.Length - 4);       

                    string SaveFile = f1 + "." + SaveFileExt;
                    string targetpath = ClsConfig.m_sCurrDirPath + strClientLoc + SaveFile;
                
                    //로컬 파일 체크
                    if ( ClsFile.PathFileExists(targetpath)) {

                        string ltVer  = ClsFile.GetFileVer(targetpath);
                        string ltHash = ClsFile.GetFileMD5(targetpath);
                        string ltDT   = ClsFile.GetFileDT(targetpath);
                        string ltSize = ClsFile.GetFileSize(targetpath);
                        string ltExt  = ClsFile.GetFileExt(targetpath);
                
                                                                         
                        //업데이트 버전이 마지막 버전 번호가 낮거나
                        if ( ClsFunc.CompareTo( SaveFileVer, ltVer) != 0 ) {
                            t_bUpdateFile = true;
                            PrintStatus( SaveFile + "-[버전불일치]");
                            
                        //업데이트 해쉬값이 다르면...
                        } else if( string.Compare(SaveFileHash, ltHash, false) != 0 ) {
                            t_bUpdateFile = true;
                            PrintStatus( SaveFile + "-[해쉬불일치]");

                        } else {
                            PrintStatus( SaveFile + "-[정상]");
                        }                        

                        if ( t_bUpdateFile) {
                    
                            // A running program is stopped before its file is replaced: the one
                            // matching the Sniffer name gets an end message, and other exe files
                            // are killed.
                            if (f1 == ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_PROCESS.Sniffer)) {
                                ClsFunc.PostProcessEndMsg(targetpath, true);    // 프로세스 접근 확인하여 종료
                            }else {
                                if(SaveFileExt.ToLower() ==  "exe")
                                {
                                    ClsFunc.ProcessKill(targetpath, true);  // 프로세스 강제 종료                                
                                }
                            }
                            //다운로드 파일 리스트 등록
                            m_DT_UpdateList.ImportRow( row);
                            m_DT_UpdateList.AcceptChanges();
                        }
                        
                    } else {

                        // A file that is missing locally is always downloaded.
                        PrintStatus( SaveFile + "-[파일없음]");

                        //파일 없음
                        m_DT_UpdateList.ImportRow( row);
                        m_DT_UpdateList.AcceptChanges();
                    }                
                    //로컬 파일 체크 끝
                }     // 업데이트 목록을 체크 끝
			
                // No file is changed or missing, so there is nothing to do and the form closes.
                if( m_DT_UpdateList.Rows.Count <= 0) {

                    ClsGrayLog.AddLog("최신업데이트상태");
                    PrintStatus("최신 업데이트 상태입니다.\r\n업데이트를 종료합니다.");
                    // 종료
                    Exit();
                    return;
                }
			
                // 업데이트 파일이 있는 경우 업데이트 진행.
                // 설치된 모든 파일이 유효하고 업데이트 대상이 되면 업데이트를 실행합니다.
                ClsGrayLog.AddLog("파일다운시작");
			    // 업데이트 진행
			    PrintStatus("업데이트 대상 파일 다운로드를 시작합니다.");
                cPrgBarTotal.Maximum    = MAX_SIZE;
                // The step per file is an integer. For example, 3 files give 33, so three steps
                // reach 99 and Exit later fills the bar to 100; more than 100 files give a step of
                // 0.
                cPrgBarTotal.Step       = MAX_SIZE / m_DT_UpdateList.Rows.Count; //os check + update
                cPrgBarTotal.Value      = 0;

                cPrgBarSingle.Maximum   = MAX_SIZE;
                // m_eStep must be psDownloading before the first finish event arrives. Downloads
                // begin at row m_nCDN_DownLoadCnt.
                m_eStep = ClsEnum.ENUM_PROCESS_STATE.psDownloading;
                CDN_UpdateFile_DownLoad();
                
            } catch( Exception me){

                ClsGrayLog.AddLog("업데이트 목록확인 실패");
                PrintStatus("업데이트중 오류가 발생하였습니다.");
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.HTTP, me.ToString());
                // 종료
                Exit();
            }
        }

        /**
	     * cdn파일을 다운로드한다..
	     * @throws Exception the exception
	    */
        private void CDN_UpdateFile_DownLoad()
        {            
            // Starts at most one download per call. The loop only moves past rows whose server
            // size is 0 or less; those count as done for the bars, and if the last row is such a
            // row, completion runs directly. Otherwise one HttpDownload is started and the loop
            // breaks, and the finish event advances the index and calls this method again.
            try {
                for ( int i = m_nCDN_DownLoadCnt; i < m_DT_UpdateList.Rows.Count; i++) {

                    m_nCDN_DownLoadCnt = i;
                    cPrgBarSingle.Value = 0;

                    //파일 이름, 로컬 주소, 서버 주소 확인
                    string strSaveFilename = ClsString.Nvl(m_DT_UpdateList.Rows[m_nCDN_DownLoadCnt]["Name"]);
                    string strServerLoc    = ClsString.Nvl(m_DT_UpdateList.Rows[m_nCDN_DownLoadCnt]["ServerLoc"]);
                    string strClientLoc    = ClsString.Nvl(m_DT_UpdateList.Rows[m_nCDN_DownLoadCnt]["ClientLoc"]).Replace('/', '\\');

                    string strSaveFilepath = string.Empty;
                    string strSaveFilepath2 = string.Empty;

                    // 파일명 가져오기
                    if( !string.IsNullOrEmpty(strServerLoc)) {
                        strSaveFilepath = strServerLoc + strSaveFilename;
                    }
                    else {
                        strSaveFilepath = strSaveFilename;
                    }
                                
                    // The local name keeps ClientLoc, already using backslashes, plus Name. The
                    // file stays under .temp until it is applied.
                    if( !string.IsNullOrEmpty(strClientLoc)) {
                        strSaveFilepath2 = strClientLoc + strSaveFilename;
                    }
                    else {
                        strSaveFilepath2 = strSaveFilename;
                    }

                    m_sCDN_UpdateFile = strSaveFilepath2;

                    PrintStatus( strSaveFilepath + "\r\n" + "을(를) 다운로드 하고 있습니다."+ "(" + (m_nCDN_DownLoadCnt+1) + "/" + m_DT_UpdateList.Rows.Count + ")");
                    
                    if( m_ClsHttp.GetFileSize( strSaveFilepath) <= 0)
                    {
                        PrintStatus( strSaveFilepath + "\r\n" + "은(는) 서버에 존재하지 않습니다." + "("+ (m_nCDN_DownLoadCnt+1) + "/" + m_DT_UpdateList.Rows.Count + ")");
                        cPrgBarSingle.Value = MAX_SIZE;

                        cPrgBarTotal.PerformStep();

                        // 서버에 파일이 존재하지 않는 경우 다음 파일 
                        if(i+1 == m_DT_UpdateList.Rows.Count)
                        {                            
                            CDN_DownLoad_Complete();
                            break;
                        }
                        continue;
                    }

                    // For example, ClientLoc "sub\" and Name "Tool.pkg" download to m_sCurrDirPath
                    // + ".temp\" + "sub\Tool.pkg".
                    string targetpath = ClsConfig.m_sCurrDirPath + ".temp\\" + m_sCDN_UpdateFile;

                    // 경로 없으면 생성
                    if ( !ClsFile.PathFileExists( Path.GetDirectoryName(targetpath))) {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetpath));
                    }

                    //파일 다운로드 요청
                    m_ClsWebClient.HttpDownload(strSaveFilepath, targetpath);
                    break;                    
                }
            } catch( Exception me){
                ClsGrayLog.AddLog("파일다운오류");
                PrintStatus("업데이트중 오류가 발생하였습니다.");
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.HTTP, me.ToString());             
                Exit();
            }

        }

        // 패치 리스트 파일을 읽어옴
        private System.Data.DataSet LoadServerList()
        {				
            // Reads the downloaded list into a DataSet named UpdateFileList. DTDs are ignored and
            // no external resources are resolved. On any read error it shows a status, closes the
            // form and returns null.
            System.Data.DataSet ds = new System.Data.DataSet("UpdateFileList");

            try {
                
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(ClsConfig.m_sCurrDirPath + ClsString.ToEDesc(ClsEnum.ENUM_PATCH_FILE.ServerXmlFile), settings))
                {
                    ds.ReadXml(reader);
                }

            } catch( Exception me){

                PrintStatus("업데이트 목록을 찾을 수 없습니다.");
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, me.ToString());
            
                // 종료
                Exit();
                return null;
            }            	
            return ds;
        }

        /**
        * 다운로드 받은 파일 점검 처리
        * @param strFilename
        * @param param_b_delete
        * @return Boolean
        * @throws Exception the exception
	   */
        private bool CheckLocalFile( string strFileName, bool param_b_delete = false)
        {
            // Returns true only for an existing, non-empty file under the program folder; an empty
            // one is deleted when param_b_delete is set. The whole file is read just to get its
            // length.
            try {
                if ( ClsFile.PathFileExists( ClsConfig.m_sCurrDirPath + strFileName)) {

                    //파일 크기가 0일 경우
                    if( File.ReadAllBytes( ClsConfig.m_sCurrDirPath + strFileName).Length == 0) {
                        //로컬 다운로드 파일을 삭제
                        if ( param_b_delete) {
                            ClsFile.DeleteFile( ClsConfig.m_sCurrDirPath + strFileName);
                        }	                 
                        return false;
                    }
                    else{
                        return true;
                    }
                }

            } catch( Exception me){

                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.HTTP, me.ToString());
            }
            return false;
        }

        /**
        * 서버에서 다운로드한 파일 리스트 파일을  이용하여 업데이트 대상인지 체크한다.
	    */
        private bool CheckTermID()
        {
            // Reads the eligibility conditions from the server list: node ForceCheckTermID when
            // m_sUpdateVersion is empty, node CheckTermID otherwise. Missing attributes become
            // empty strings. A missing node throws, which is logged, and the method returns false.
            PrintStatus("업데이트 조건을 확인중입니다.");

            try {

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load( ClsConfig.m_sCurrDirPath + ClsString.ToEDesc(ClsEnum.ENUM_PATCH_FILE.ServerXmlFile));	// XML 로드
                XmlElement root = doc.DocumentElement;									                        // 루트노드 가져오기
                
                string forceChk = "";
                string attrBusi_No  = "";
                string attrTerm_No  = "";
                string attrPos_Cd   = "";
                string attrTerm_SubNo = "";
                string attrSendMail = "";

                //일반 업데이트인 경우..
                if( string.IsNullOrEmpty( ClsConfig.m_sUpdateVersion)) {

                    forceChk = "자동"; 
                    XmlNode node = doc.SelectSingleNode( "UpdateFileList/ForceCheckTermID");

                    attrBusi_No = ( node.Attributes[ "Busi_No"] == null) ? "" : node.Attributes[ "Busi_No"].Value;
                    attrTerm_No = ( node.Attributes[ "Term_No"] == null) ? "" : node.Attributes[ "Term_No"].Value;
                    attrPos_Cd = ( node.Attributes[ "Pos_Cd"] == null) ? "" : node.Attributes[ "Pos_Cd"].Value;
                    attrTerm_SubNo = ( node.Attributes[ "Term_SubNo"] == null) ? "" : node.Attributes[ "Term_SubNo"].Value;
                    attrSendMail = ( node.Attributes[ "SendMail"] == null) ? "" : node.Attributes[ "SendMail"].Value;

                    attrBusi_No = attrBusi_No.Trim();
                    attrTerm_No = attrTerm_No.Trim();
                    attrPos_Cd = attrPos_Cd.Trim();
                    attrTerm_SubNo = attrTerm_SubNo.Trim();
                    attrSendMail = attrSendMail.Trim();

                } else {
                    
                    forceChk = "수동"; 
                    XmlNode node = doc.SelectSingleNode( "UpdateFileList/CheckTermID");

                    attrBusi_No = ( node.Attributes[ "Busi_No"] == null) ? "" : node.Attributes[ "Busi_No"].Value;
                    attrTerm_No = ( node.Attributes[ "Term_No"] == null) ? "" : node.Attributes[ "Term_No"].Value;
                    attrPos_Cd = ( node.Attributes[ "Pos_Cd"] == null) ? "" : node.Attributes[ "Pos_Cd"].Value;
                    attrTerm_SubNo = ( node.Attributes[ "Term_SubNo"] == null) ? "" : node.Attributes[ "Term_SubNo"].Value;
                    attrSendMail = ( node.Attributes[ "SendMail"] == null) ? "" : node.Attributes[ "SendMail"].Value;
                    
                    attrBusi_No = attrBusi_No.Trim();
                    attrTerm_No = attrTerm_No.Trim();
                    attrPos_Cd = attrPos_Cd.Trim();                    
                    attrTerm_SubNo = attrTerm_SubNo.Trim();
                    attrSendMail = attrSendMail.Trim();
                }

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, 
                    string.Format( "[{0}] 업데이트 조건체크 : Busi_No[{1}] Term_No[{2}] Pos_Cd[{3}] Term_SubNo[{4}] ForceYN[{5}]", forceChk, attrBusi_No, attrTerm_No, attrPos_Cd, attrTerm_SubNo, ""));

                //장애정보
                ClsConfig.m_sSendEmail = attrSendMail.Trim();
                // The SendMail value was just stored in ClsConfig; ExecuteMainProcess compares it
                // with the terminal ID and MAC when the form closes.
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG,  string.Format( "장애접수 조건체크 : SendMail[{0}]", attrSendMail));

                //속성값 체크
                return CheckAttrList( attrBusi_No, attrTerm_No, attrPos_Cd, attrTerm_SubNo);

            }catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, me.ToString());
            }

            return false;
        }

        // INI와 비교하여 체크하고 업데이트를 수행 해야 하는지 판단..        
        public bool CheckAttrList(string strAttrBusiNo, string strAttrTermNo, string strAttrPosCd, string strAttrTermSubNo)
        {          
            // 1. 사업자 번호 체크
            if ( strAttrBusiNo.Length >= 10 &&  ClsConfig.m_sBusi_No.Length == 10 && (strAttrBusiNo.IndexOf( ClsConfig.m_sBusi_No) >= 0))
            {
                // The rules are tried in order and the first match wins. A configured 10-character
                // business number found anywhere in the attribute matches; for example, attribute
                // "1111111111,2222222222" with configured "2222222222" matches.
                ClsGrayLog.AddLog("사업자번호일치 업데이트");
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("사업자번호일치 업데이트 진행"));
                return true;
            }

            // 2. 단말기 번호 체크
            if (strAttrTermNo.Length >= 10 && ClsConfig.m_sTerm_Id.Length == 10 && (strAttrTermNo.IndexOf( ClsConfig.m_sTerm_Id) >= 0))
            {
                ClsGrayLog.AddLog("단말기번호일치 업데이트");
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("단말기번호일치 업데이트 진행"));
                return true;
            }

            // 3. 업체 코드 체크
            if (strAttrPosCd.Length >= 4 && ClsConfig.m_sPos_Cd.Length == 4 && (strAttrPosCd.ToUpper().IndexOf( ClsConfig.m_sPos_Cd.ToUpper()) >= 0))
            {
                // The company code match ignores letter case.
                ClsGrayLog.AddLog("업체코드일치 업데이트");
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, "업체코드일치 업데이트 진행");
                return true;
            }

            // 4. 단말기의 끝 자리 체크
            if( strAttrTermSubNo.Length > 0) 
            {
                // 쉼표로 파싱하고.. 끝 문자로 비교한다.. RID의 경우 T 끝 3자리가 아닌, 현재 단말기 ID의 끝 3자리를 자른 것임.
                string[] aFilter = strAttrTermSubNo.Split(',');
                // Items are not trimmed, so a space after a comma becomes part of the suffix being
                // compared.
                string c = string.Empty;

                foreach( string filter in aFilter)
                {                    
                    // "N" matches only terminals whose ID is blank.
                    if( filter == "N")
                    {
                        // 가상단말기 미지정하고 설치된경우
                        if( ClsConfig.m_sTerm_Id.Trim().Length <= 0)
                        {
                            ClsGrayLog.AddLog("단말기ID 없지만 업데이트");
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("단말기ID 없지만 업데이트 진행"));
                            return true;
                        }
                        else
                        {
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("단말기ID 존재함"));
                        }
                    }
                    else  if( ClsConfig.m_sTerm_Id.Length >= filter.Length)
                    {
                        // 단말기 ID의 끝에..있는 해당 문자열만 잘라서 반환한다..
                        c = ClsConfig.m_sTerm_Id.Substring(ClsConfig.m_sTerm_Id.Length - filter.Length, filter.Length);                        
                        // Suffix example: ID "AB12345678" with filter "678" takes the last 3
                        // characters "678" and matches; filter "12" takes "78" and does not.
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("끝자리비교 TERMID[{0}] SUBSTR[{1}] VALUE[{2}]", ClsConfig.m_sTerm_Id, c, filter));
                    
                        if( filter == c)
                        {
                            ClsGrayLog.AddLog("끝자리비교 업데이트");
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("단말기ID 끝자리비교 일치 업데이트 진행"));                        
                            return true;
                        }
                    }
                    else 
                    {
                        // A filter longer than the ID cannot be compared and is only logged.
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CONFIG, string.Format("끝자리비교 길이오류!! TERMID[{0}] VALUE[{1}]", ClsConfig.m_sTerm_Id, filter));
                    }
                }

                // 일치하는 조건이 없음.
                return false;
            }

            // Reached only when TermSubNo is empty; a non-empty list with no match has already
            // returned false above, without this log line.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("일치하는 조건이 없음. 업데이트 대상이 아님"));
            return false;
        }

        /**
        * 장애 정보를 위한 INI 생성 및 이메일 전송.        
        * @return
        */
        public string SendMail_INIWrite(string strTitle, string strPeriod = "31")
        {                       
            // Writes a small report-request INI into the log folder and returns only its file
            // name, not its path; ExecuteMainProcess passes that name to LogDel. The name is the
            // hex form of a new GUID plus .tmp, so each call gets a new file. The name is returned
            // even if writing failed.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("[{0}] 접수기간[{1}]", strTitle, strPeriod));

            string     isValueIniFile = String.Format( "{0}.tmp", ClsString.ByteArrayToHexString( Guid.NewGuid().ToByteArray()));
            // INI 파일 경로 조립하기            
            string     sIniFilePath = String.Format( "{0}\\{1}", ClsConfig.m_sDirLogPath, isValueIniFile);


            System.Text.StringBuilder sbIniText = new System.Text.StringBuilder();

            // LOCK 처리는.. 공용 자원으로 사용함..
            System.IO.FileStream f = null;

            try{

                 // INI 파일 생성
                f = System.IO.File.Create(sIniFilePath);
                // The monitor is taken on this new stream and released in finally before the
                // stream closes.
                System.Threading.Monitor.Enter( f);

                // COMMON 설정
                sbIniText.AppendLine("[COMMON]");

                System.Text.StringBuilder sbSubject = new System.Text.StringBuilder();
                sbSubject.Append( string.Format("[{0}]", strTitle));
                sbSubject.Append( string.Format("[{0}]", ClsConfig.m_sUpdateVersion));                
                sbSubject.Append( "한달 로그 - ");
                sbSubject.Append( ClsConfig.m_sShop_Name);
                sbSubject.Append( string.Format(" 매장 ({0})" , ClsConfig.m_sTerm_Id));
                
                sbIniText.AppendLine( string.Format("SUBJECT={0}", sbSubject.ToString()));
                sbIniText.AppendLine(string.Format("TERM_ID={0}", ClsConfig.m_sTerm_Id));
                sbIniText.AppendLine(string.Format("PERIOD={0}", strPeriod));

                //IPTIMEEUC-KR에서 예외처리됨으로  KSC5601로 파일생성 필요
                byte[] buf =System.Text.Encoding.GetEncoding( "ks_c_5601-1987").GetBytes(sbIniText.ToString());
                // The bytes are written in the ks_c_5601-1987 code page chosen above, without a
                // byte-order mark.
                f.Write(buf, 0, buf.Length);
                f.Flush();

            } catch( Exception me){

                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, me.ToString());

            } finally { 
                
                if ( f != null) {                    
                    System.Threading.Monitor.Exit( f);
                    f.Close();
                }
            }

            return isValueIniFile;
        }

        // user define 부분에 메세지 처리 부분
        protected override void WndProc(ref Message m)
        {
            // Handles the two custom messages, then passes every message, these included, to
            // base.WndProc.
            try{

                //타이머 넘기기
                if( m.Msg ==  WM_EVENT_GOTO_UPDATE)
                {
                    // The countdown stops because the update itself now runs, then the update
                    // begins.
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "[윈도우메시지] 업데이트 시작요청");

                    //타이머 종료                
                    StopTimer();

                    BeginUpdate();
                }
                else  if( m.Msg ==  WM_EVENT_GOTO_PATCH_DOWN)
                {
                    // The countdown keeps running but restarts from 15, which gives the patch
                    // download its own time limit. The finish handler stops it in the
                    // psSelfDownLoad case.
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "[윈도우메시지] 패치 프로그램 다운로드 시작요청");
                    
                    //패치 타임아웃 체크
                    m_nTimeOut = 15;
                
                    // 패치 프로그램 받기..
                    string strPatchCdnFile = string.Format("{0}/{1}", "PATCH/1.0.0.6", ClsString.ToEDesc(ClsEnum.ENUM_DAEMON_FILE.Patch_Kex));					
			        // m_eStep becomes psSelfDownLoad only when the request is accepted, and the
			        // finish handler depends on that state. A refused request sets the countdown
			        // to 0 so the form closes on the next tick.
			        if ( m_ClsWebClient.HttpDownload( strPatchCdnFile, m_strPatchKexFile)) {

                        // 실행 단계 변경
                        m_eStep = ClsEnum.ENUM_PROCESS_STATE.psSelfDownLoad;
                    } else {
                        ClsGrayLog.AddLog("패치다운실패");
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "패치프로그램 다운요청실패");                            
                        m_nTimeOut = 0;         //강제로 타임아웃 쳐서 종료 시킴
                    }

                }
            } catch( Exception me){
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, me.ToString());
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Used to re-run Event_HttpFileDown on the UI thread.
        /// </summary>
        private delegate void Event_HttpFileDown_Delegate(object sender, RcvFileDnEventArgs e);
        /// <summary>
        /// Used by Timer_Elapsed to queue Timer_Work on the UI thread.
        /// </summary>
        private delegate void TimerEventFiredDelegate();
    }
}
