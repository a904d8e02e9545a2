/*
 * Runs one command, chosen by ClsConfig.m_sCmdID, once the form is shown: restart a process, clean
 * up logs, or, for "1001", read a request file, zip recent log and dump files and mail them. The
 * mail path goes from FrmMain_Shown through LogSendMail, GetLogContent and logZipFile (which calls
 * SplitCompressedFile when the archive is too large) into SendMailStart, which sends one piece per
 * message asynchronously. Client_SendCompleted starts the next send until every piece has gone. A
 * one-second timer counts down each send, and Timer_Work cancels the send after 60 ticks. Every
 * Application.Exit call follows Minimized being set to false, because FrmMain_FormClosing
 * otherwise turns a close into a minimize.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Ionic.Zip;
using Microsoft;
using Microsoft.VisualBasic;


namespace RallaRel
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// True when the form runs in the background: hidden from the taskbar, minimized, and
        /// exiting by itself after a failed send instead of leaving the error links on screen.
        /// </summary>
        bool m_bHidden = false;
        /// <summary>
        /// Index of the piece currently being sent. Client_SendCompleted advances it after each
        /// successful message, so it also counts the messages sent.
        /// </summary>
        int m_Cnt = 0;      // 메일 보낸 횟수
        /// <summary>
        /// Ticks left before the pending send is cancelled. StartTimer sets it and Timer_Work
        /// decrements it once per tick.
        /// </summary>
        int m_nTimeOut = 60;
        /// <summary>
        /// Progress value where the mail phase starts. SendMailStart spreads the rest of the bar,
        /// up to MAX_SIZE, across the pieces.
        /// </summary>
        int m_Percent = 0;
        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so its handler hands the work back to the UI
        /// thread with BeginInvoke.
        /// </summary>
        System.Timers.Timer	m_timer = new System.Timers.Timer();
        const int MAX_SIZE = 100;				//프로그래스바 최대값
        const int MIN_SIZE = 0;
        /// <summary>
        /// This is 19 × 1024 × 1024 bytes. A saved archive longer than this is cut into pieces of
        /// at most this size, one piece per message.
        /// </summary>
        const int MAX_FILE_BYTE_SIZE = 19922944; // 메일 첨부 파일 최대 크기

        /// <summary>
        /// Request read by GetLogContent and shared by the send, completion and progress code for
        /// the whole mail sequence.
        /// </summary>
        LogEntry m_log;
        /// <summary>
        /// Client and message of the send in progress, stored by SendMailStart so that Timer_Work
        /// can cancel and dispose them when the countdown runs out.
        /// </summary>
        object m_objSMTPServer;
        object m_objMailMessage;        
        /// <summary>
        /// True while the countdown runs. StopTimer checks it, so the timer is stopped, its handler
        /// removed and its label hidden only once.
        /// </summary>
        private bool m_bTimer = false;

        #region Initialize
        public FrmMain()
        {
            InitializeComponent();

            // Only command "1001" with a request file name and an option other than "H" keeps the
            // window visible. Every other command runs hidden.
            if (ClsConfig.m_sCmdID == "1001")
            {
                // Without a request file name there is nothing to send, so the form is closed and
                // the constructor returns before the progress bar setup below.
                if(string.IsNullOrEmpty(ClsConfig.m_sSendMailFile))
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "장애접수 TMP파일이 누락되었습니다.");
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");
                    this.Close();

                    return;
                }

                else if(ClsConfig.m_sSendMailOpt == "H")
                {
                    m_bHidden = true;
                }
            }
            else
            {
                m_bHidden = true;
            }


            // Hidden mode keeps the window off the taskbar and minimized. FrmMain_Shown still runs
            // and carries out the command.
            if(m_bHidden)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "백그라운드 모드로 진행합니다.");    
                this.ShowInTaskbar = false;
                this.WindowState = FormWindowState.Minimized;   
            }
                   
            // The bar runs from 0 to 100, and the labels stay empty until the first PrintStatus
            // call.
            probarLogMail.Maximum = MAX_SIZE;
            probarLogMail.Minimum = MIN_SIZE;
            probarLogMail.Value = MIN_SIZE;
            lbStatus.ResetText();
            lbProgress.ResetText();

        }
      
        /// <summary>
        /// Runs after the window first appears, so the work below happens with the form already
        /// able to show progress.
        /// </summary>
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            switch (ClsConfig.m_sCmdID)
            {
                // Kills both executables in the program folder, waits half a second, then starts
                // the main one again and exits.
                case "0000":
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "===========================================");
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "메인 프로그램 실행만 처리");
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "===========================================");

                    ClsFunc.ProcessKill(string.Format("{0}\\{1}.exe", ClsConfig.m_sCurrDirPath, "BralaRelMonit"));
                    ClsFunc.ProcessKill(string.Format("{0}\\{1}.exe", ClsConfig.m_sCurrDirPath, "BralaRel"));

                    Thread.Sleep(500);  // 프로세스 0.5초 딜레이

                    ClsFunc.ProcessStart(string.Format("{0}\\{1}.exe", ClsConfig.m_sCurrDirPath, "BralaRel"));
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");

                    Minimized = false;
                    Application.Exit();
                    break;

                // Only calls the log housekeeping in ClsLog, then exits.
                case "1000":

                    // 로그 삭제
                    ClsLog.CheckSaveLogFile();

                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");

                    Minimized = false;
                    Application.Exit();
                    break;

                // Archives and pieces left by an earlier run are removed first. If LogSendMail
                // returns true, the window stays open, and the send completion or the timeout ends
                // the program later.
                case "1001":                
                    // 압축 파일 삭제
                    DeleteZipFile();
                    

                    if (!LogSendMail())
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");

                        Minimized = false;
                        Application.Exit();
                    }

                    break;

                // An unknown command is logged with its value, then the program exits.
                default:
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("{0} : 정의정의 되지 않은 명령어", ClsConfig.m_sCmdID));
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");

                    Minimized = false;
                    Application.Exit();
                    break;
            }

        }
        #endregion


        #region Status for Log sending
        /// <summary>
        /// Reads subject, terminal id, body, period and event-log flag from the COMMON section of
        /// the request file in the log folder, then deletes that file. On an exception the error is
        /// logged and the entry is returned with whatever was read; fields not read keep LogEntry's
        /// empty-string defaults.
        /// </summary>
        private LogEntry GetLogContent()
        {
            var objEntry = new LogEntry();

            try
            {
                var sPath = string.Format(@"{0}\{1}", @"C:\BralaRel\Log", ClsConfig.m_sSendMailFile);

                objEntry.Title = ClsConfig.ReadString("COMMON", "SUBJECT", "", sPath);
                objEntry.TID = ClsConfig.ReadString("COMMON", "TERM_ID", "", sPath);
                // The stored body goes through ClsString.Base64Convert before it is logged and
                // mailed.
                objEntry.Body = ClsString.Base64Convert(1, ClsConfig.ReadString("COMMON", "BODY", "", sPath));
                objEntry.Period = ClsString.Nvl(ClsConfig.ReadString("COMMON", "PERIOD", "", sPath));

                objEntry.EventLogYN = ClsString.Nvl(ClsConfig.ReadString("COMMON", "EVENT_LOG_YN", "", sPath));

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("단말기 ID : {0}", objEntry.TID));
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("장애접수 제목 : {0}", objEntry.Title));
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("장애접수 내용 : {0}", objEntry.Body));
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("장애접수 기간 : {0}", objEntry.Period));
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("이벤트로그 전송여부 : {0}", objEntry.EventLogYN));

                // After this delete, a second run with the same file name finds nothing to read.
                File.Delete(sPath);
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("{0} 파일 삭제 완료", sPath));
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }

            return objEntry;
        }

        /// <summary>
        ///  Zip file delete
        /// </summary>       
        private void DeleteZipFile()
        {
            try
            {
                // Deletes files with extension ".zip", and files whose extension starts with ".z"
                // and whose remaining text converts, with -1 passed as the fallback, to a number
                // above zero, so piece names like ".z01" qualify. Any exception ends the loop and
                // is only logged.
                var directory = new DirectoryInfo(@"C:\BralaRel\Data");
                foreach (var myFile in directory.GetFiles())
                {
                    var sExt = myFile.Extension;

                    // .zip, .zNN
                    if (sExt == ".zip" || (sExt.StartsWith(".z") && ClsString.NvlToInt32(sExt.Substring(2), -1) > 0))
                    {
                        File.Delete(myFile.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }

        }
             
        /// <summary>
        ///  로그 압축
        /// </summary>
        /// <returns>실패 시 빈 배열 리턴</returns>
        private string[] logZipFile(string sTermID, string logPeriod)
        {
            // Builds one archive from the log folder into the data folder. Returns one path, the
            // split pieces, or an empty array when an error comes before any path is added.
            var sLogPath = @"C:\BralaRel\Log";

            var sDataPath = @"C:\BralaRel\Data";

            var sZipFilePath = "";
            var arrZipFile = new List<string>();

            try
            {
                var oDi = new DirectoryInfo(sLogPath);

                // file 추출
                var arrLogFiles = oDi.GetFiles();


                // The archive is named from the current time to the second (yyyyMMddHHmmss), the
                // terminal id and "_log.zip".
                ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("file 수[{0}]", arrLogFiles.Length));

                //압축파일 경로 + 압축파일 명
                sZipFilePath = string.Format(@"{0}\{1}_{2}_log.zip", sDataPath, DateTime.Now.ToString("yyyyMMddHHmmss"), sTermID);

                ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "압축파일 전체 경로[" + sZipFilePath + "]");

                using (var objZip = new ZipFile(System.Text.Encoding.UTF8))
                {
                    ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "ZipFile 생성");

                    // Both handlers report progress through PrintStatus while AddEntry and Save
                    // run on this thread.
                    objZip.AddProgress += Zip_AddProgress;
                    objZip.SaveProgress += Zip_SaveProgress;

                    for (var i = 0; i < arrLogFiles.Length; i++)
                    {
                        // Only ".log" and ".dmp" files go into the archive; all other extensions
                        // are skipped.
                        if (!arrLogFiles[i].Exists)
                            continue;
					  
						/* 
						 *   파일확장자 체크 
						 *  dmp 파일은 무조건 첨부
						 */
						
						if (!arrLogFiles[i].Extension.Equals(".log") && !arrLogFiles[i].Extension.Equals(".dmp"))
							continue;

                        // Ages are counted in calendar days, with the time of day dropped. With
                        // period "7", a log written 8 days ago gives 8 > 7 and is skipped, while
                        // one written 7 days ago is kept. Dump files are kept at any age. 7 is
                        // passed as the fallback for the period.
                        try
                        {
                            // 파일 최종 수정 날짜 추출
                            DateTime logTime = new DateTime(arrLogFiles[i].LastWriteTime.Year, arrLogFiles[i].LastWriteTime.Month, arrLogFiles[i].LastWriteTime.Day);
                            // 시스템 날짜 추출
                            DateTime todaytime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

                            // 지정 기간(기본 7일) 이전 파일 제외
                            if (DateAndTime.DateDiff(DateInterval.Day, logTime, todaytime, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1) > ClsString.NvlToInt32(logPeriod, 7) && !arrLogFiles[i].Extension.Equals(".dmp"))
                                continue;
                            

                            //  압축 파일에 추가    
                            var sFileName = ClsString.GetEncoding(ClsString.ENCODING_TYPES.DEFAULT, arrLogFiles[i].Name);

                            // The file is read whole into memory. If that read throws, as it can
                            // for a file in use, the file is copied to a temporary name and the
                            // copy is read instead.
                            try
                            {
                                objZip.AddEntry(sFileName, File.ReadAllBytes(arrLogFiles[i].FullName));
                                ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "file 추가[" + sFileName + "]");
                            }
                            //ZIP 파일 에러 예외 처리
                            catch (Exception)
                            {
                                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("[Zip] => 사용중 파일 처리[{0}] ", arrLogFiles[i].FullName));

                                try
                                {
                                    // The temporary name comes from a new GUID's bytes as hex, so
                                    // it does not clash with existing files. Its .tmp extension
                                    // keeps it out of the .log/.dmp filter.
                                    var sTmpPath = string.Format(@"{0}\{1}.tmp", sLogPath, ClsString.ByteArrayToHexString(Guid.NewGuid().ToByteArray()));

                                    File.Copy(arrLogFiles[i].FullName, sTmpPath);

                                    objZip.AddEntry(sFileName, File.ReadAllBytes(sTmpPath));
                                    File.Delete(sTmpPath);
                                }
                                catch (Exception err)
                                {
                                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, err.ToString());
                                }


                            }
                        }
                        catch (Exception exFile)
                        {
                            // A failure on one file is logged and the loop moves on to the next
                            // file.
                            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, exFile.ToString());
                        }
                    }

                    // Saving raises the save progress events. The saved size on disk then decides
                    // whether the archive must be split.
                    objZip.Save(sZipFilePath);

                    ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "file 저장 완료");


                    FileInfo fInfo = new FileInfo(sZipFilePath);

                    // For example, a 30 MiB archive is over the 19 MiB limit and is split into two
                    // pieces, while a 5 MiB archive is mailed as it is.
                    if (fInfo.Length > MAX_FILE_BYTE_SIZE)
                    {
                        arrZipFile.AddRange(SplitCompressedFile(sZipFilePath));
                    }
                    else
                    {
                        arrZipFile.Add(sZipFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }

            return arrZipFile.ToArray();
        }

        /// <summary>
        /// Cuts the archive into consecutive chunks named "&lt;name&gt;.z01", "&lt;name&gt;.z02"
        /// and so on, deletes the original, then moves the last chunk to the original ".zip" name.
        /// A 45 MiB archive gives two 19 MiB chunks and a 7 MiB one, so the list returned is [.z01,
        /// .z02, .zip], which is also the order they are mailed in.
        /// </summary>
        private string[] SplitCompressedFile(string originZipPath)
        {
            var filePaths = new List<string>();

            string directory = Path.GetDirectoryName(originZipPath);
            string file = Path.GetFileNameWithoutExtension(originZipPath);

            string filePath;

            int fileNumber = 1;

            try
            {
                using (var stream = new FileStream(originZipPath, FileMode.Open))
                {
                    // One buffer is reused for every chunk. Only readBytesCount bytes are written,
                    // so each chunk holds exactly what that read returned.
                    byte[] bytesRead = new byte[MAX_FILE_BYTE_SIZE];

                    int readBytesCount;
                    while ((readBytesCount = stream.Read(bytesRead, 0, bytesRead.Length)) > 0)
                    {
                        // PadLeft gives "01" to "09" for the first nine pieces; from the tenth
                        // piece on, the number is used as it is.
                        filePath = Path.Combine(directory, file + ".z" + fileNumber.ToString().PadLeft(2, '0'));

                        using (var chunkStream = new FileStream(filePath, FileMode.Create))
                        {
                            chunkStream.Write(bytesRead, 0, readBytesCount);
                        }

                        filePaths.Add(filePath);
                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("Chunk {0} created: {1}", fileNumber, filePath));
                        fileNumber++;
                    }
                }

                // The original is deleted before the last chunk is copied to its path, because
                // File.Copy without overwrite fails when the target exists.
                File.Delete(originZipPath);


                // 마지막 조각화 파일 목록 내리기
                string removeFile = filePaths[filePaths.Count - 1];

                // 원본(.zip) 리스트 변경
                filePaths[filePaths.Count - 1] = originZipPath;

                // 실질 파일명 변경
                File.Copy(removeFile, originZipPath);
                // On error, the paths collected so far are returned and the error is only logged.
                File.Delete(removeFile);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }

            return filePaths.ToArray();
        }
        #endregion
  
        #region ZIP Event
        // 압축 진행
        void Zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // The start and end of saving move the bar to 60 and 70; other save events are
            // ignored.
            switch (e.EventType)
            {
                case ZipProgressEventType.Saving_Started:
                    PrintStatus("압축을 시작합니다.", 60);
                    break;

                case ZipProgressEventType.Saving_Completed:
                    PrintStatus("압축을 완료했습니다.", 70);
                    break;
            }
        }

        /// <summary>
        /// Each added entry moves the bar to 30 and shows the entry name; other add events are only
        /// logged by type.
        /// </summary>
        void Zip_AddProgress(object sender, AddProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Adding_AfterAddEntry)
            {
                PrintStatus(String.Format("Adding File {0}", e.CurrentEntry.FileName), 30);
            }
            else
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("이벤트 번호[{0}]", e.EventType));
            }
        }
        #endregion
        
        #region Send E-Mail
        /// <summary>
        /// Returns true once the first send has started; its outcome arrives later through
        /// Client_SendCompleted or Timer_Work. False means nothing was sent, and FrmMain_Shown then
        /// exits.
        /// </summary>
        private bool LogSendMail()
        {
            try
            {
                // 전송 내용
                m_log = GetLogContent();

                // Event log creation runs when the request asks for it or when the option is "H",
                // before zipping.
                if(ClsString.NvlToBool(m_log.EventLogYN) || ClsConfig.m_sSendMailOpt == "H")
                {
                    ClsFunc.CreateEventLog();
                }

                // zip 파일 생성
                m_log.ZipFileList = logZipFile(m_log.TID, m_log.Period);

                // An empty list means logZipFile failed before adding any path, so there is
                // nothing to mail.
                if (m_log.ZipCnt < 1)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "로그파일 압축 실패!!");
                    return false;
                }

                ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "로그파일 압축 성공");

                // 메일 전송
                m_Percent = 80;
                // 80 marks the start of the mail phase, and SendMailStart shares the last 20
                // points across the pieces.
                SendMailStart();

                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());

                return false;
            }
            
        }

        /// <summary>
        /// Sends piece nCnt of m_log.ZipFileList in its own message and returns at once;
        /// Client_SendCompleted calls it again with the next index. The bar value uses integer
        /// arithmetic: with three pieces, 20 / 3 = 6, so the bar shows 80, 86 and 92.
        /// </summary>
        private void SendMailStart(int nCnt = 0)
        {
            PrintStatus(string.Format("[{0}]번째 메일 전송을 시작합니다.", nCnt + 1), m_Percent + (((MAX_SIZE - m_Percent) / m_log.ZipCnt) * nCnt));

            try
            { 
                // Each piece gets the same subject. The body puts the piece's local path before
                // the request body, so the pieces can be told apart.
                var mail = new MailMessage();
                
                mail.From = new MailAddress("logs@support.example");

                //수신자
                mail.To.Add("logs@support.example");

                //제목
                mail.Subject = m_log.Title;
                mail.Body = m_log.Title + " - " + m_log.ZipFileList[nCnt] + "\r\n\r\n";
                mail.Body += m_log.Body;
                mail.BodyEncoding = System.Text.Encoding.UTF8;
                mail.SubjectEncoding = System.Text.Encoding.UTF8;
                
                //첨부파일 부분 시작
                //로그정보는 해당 경로에 zip으로 존재한다.
                var attachment = new Attachment(m_log.ZipFileList[nCnt]);
                mail.Attachments.Add(attachment);

                ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "메일 첨부 완료");

                var smptp = new SmtpClient("mail.support.example");
                smptp.Port = 25;
                smptp.EnableSsl = false;
                smptp.SendCompleted += new SendCompletedEventHandler(Client_SendCompleted);

                var mesg = mail;

                // The countdown starts before SendAsync, so a send that never completes is still
                // ended by Timer_Work.
                ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "보내기 시작");

                // 타이머 실행
                StartTimer(60, 1 * 1000);

                // 타임 아웃, 강제 종료를 위해
                this.m_objMailMessage = mail;
                // The message is also passed as the user state, so Client_SendCompleted gets it
                // back from e.UserState to read the subject and dispose it.
                this.m_objSMTPServer = smptp;

                smptp.SendAsync(mail, mesg);

            }
            catch (Exception ex)
            {
                // A failure while building or starting the send stops the countdown and reports
                // failure at once.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
                Minimized = false;
                StopTimer();
                PrintSendMailResult(false);
            }
        }

        /// <summary>
        /// Handles the end of one asynchronous send. It stops the countdown and disposes the
        /// message and the client. On success it starts the next piece and returns, or, after the
        /// last piece, deletes the local archives and reports success. A cancelled or failed send
        /// reports failure and leaves the archives in the data folder for the manual route that
        /// PrintErrMsg offers.
        /// </summary>
        private void Client_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var bSucc = false;

            //타이머 종료
            StopTimer();


            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "응답 받기 시작");
            try
            {              
                var mail = (MailMessage)e.UserState;

                var sTitle = mail.Subject;

                mail.Dispose();

                if (sender is SmtpClient)
                {
                    ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "STMP CLIENT 종료");
                    (sender as SmtpClient).Dispose();
                }

                Thread.Sleep(500);
                if (e.Cancelled)
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "장애접수 취소됨");
                }
                else if (e.Error == null)
                {
                    // 전송 성공
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("[장애 접수 성공] => [{0}][{1}번째]", sTitle, m_Cnt + 1));
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, m_log.ZipFileList[m_Cnt]);

                    // Pre-increment: after piece 0 of 3, m_Cnt becomes 1 and 3 > 1 sends piece 1.
                    // After piece 2, m_Cnt becomes 3, the test fails and the cleanup below runs.
                    if (m_log.ZipCnt > ++m_Cnt)
                    {     
                        SendMailStart(m_Cnt);

                        return;
                    }

                    // Zip 파일 로컬 삭제
                    foreach (string f in m_log.ZipFileList)
                    {
                        // Files are deleted only after every piece has gone through; on failure
                        // they stay for manual sending.
                        if (File.Exists(f))
                        {
                            File.Delete(f);
                        }
                    }

                    bSucc = true;
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("[장애 접수 실패] => [{0}]", e.Error));
                }

            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }

            PrintSendMailResult(bSucc);
        }
        #endregion

        #region Window Event
        /// <summary>
        /// Logs the text with line breaks replaced by a marker and sets the bar only for values
        /// above zero. It shows the value padded to three places, so 30 becomes " 30%". DoEvents
        /// lets the window repaint while the caller keeps the UI thread busy, as it does during
        /// zipping.
        /// </summary>
        private void PrintStatus(string strStatus, int nProgressValue = 0)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, strStatus.Replace("\r\n", "[>]"));                 

            try
            {
                if (nProgressValue > 0)
                {
                    probarLogMail.Value = nProgressValue;
                }     

                lbStatus.Text = strStatus;
                lbProgress.Text = string.Format("{0}%", nProgressValue.ToString().PadLeft(3));

            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }

            Application.DoEvents();
        }

        private void PrintSendMailResult(bool isSucc)
        {
            // Cleared first so the form can really close, whether Application.Exit runs here or
            // the user closes the window later.
            Minimized = false;

            // 프로그램 종료, 전송 성공
            if (isSucc)
            {
                // On success, 100 is shown for two seconds before the program exits.
                PrintStatus(string.Format("장애 접수를 완료했습니다."), MAX_SIZE);
                Thread.Sleep(2 * 1000);    // 2초 대기

                Application.Exit();
            }
            else
            {
                // 전송 실패
                probarLogMail.BackColor = Color.Red;
                // In visible mode the window stays open with the instructions from PrintErrMsg.
                // Hidden mode exits instead.
                probarLogMail.ForeColor = Color.Red;
                PrintStatus(string.Format("장애 접수를 실패했습니다."), MAX_SIZE);

                PrintErrMsg();

                // 백그라운드 일 때 프로그램 종료
                if (m_bHidden)
                    Application.Exit();
            }                         
        }

        /// <summary>
        /// Makes the window 320 pixels high to fit two link labels below the status line. In the
        /// first label only the first two characters form the link, which opens the data folder. In
        /// the second, the leading 20 characters form the link, which copies that text to the
        /// clipboard.
        /// </summary>
        private void PrintErrMsg()
        {
            this.Height = 320;

            LinkLabel linklbErr = new LinkLabel();
            linklbErr.BackColor = Color.Transparent;
            linklbErr.Font = new Font("돋움체", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(129)));
            linklbErr.Location = new Point(25, 200);
            linklbErr.Name = "linklbErr";
            linklbErr.Size = new Size(345, 40);
            linklbErr.ForeColor = Color.Black;
            linklbErr.LinkColor = Color.Blue;
            linklbErr.LinkArea = new LinkArea(0, 2);
            linklbErr.Text = "여기를 클릭하여 나타나는 폴더에서 압축된 파일을 아래메일 주소로 보내주세요.";

            LinkLabel linklbMail = new LinkLabel();
            linklbMail.BackColor = Color.Transparent;
            linklbMail.Font = new Font("돋움체", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(129)));
            linklbMail.Location = new Point(25, 250);
            linklbMail.Name = "linklbMail";
            linklbMail.AutoSize = true;
            linklbMail.ForeColor = Color.Black;
            linklbMail.LinkColor = Color.Blue;
            linklbMail.LinkArea = new LinkArea(0, 20);
            linklbMail.Text = "logs@support.example (클릭해서 복사하기)";

            this.Controls.Add(linklbErr);
            this.Controls.Add(linklbMail);

            linklbErr.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabel_Click);
            linklbMail.LinkClicked += new LinkLabelLinkClickedEventHandler(LinklbMail_Click);
        }

        private void LinklbMail_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Clipboard.SetText("logs@support.example");
        }

        /// <summary>
        /// Opens the data folder, where the archives remain after a failed send.
        /// </summary>
        private void LinkLabel_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", @"C:\BralaRel\Data");
        }

        /// <summary>
        /// Turns a close into a minimize while Minimized is true. Paths that end the program clear
        /// it first, so their close goes through.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Minimized)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// nTimeout is a count of ticks and param_n_interval the tick length in milliseconds, so
        /// (60, 1000) gives about 60 seconds. StopTimer runs first so that a restart never adds
        /// Elapsed twice, which would make each tick count twice.
        /// </summary>
        private void StartTimer(int nTimeout, int param_n_interval)
	    {
		    StopTimer();

		    m_timer.Interval = param_n_interval ;
		    m_timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
		    m_timer.Start();
		    m_nTimeOut   =	nTimeout	;
		    lb_Timer.Visible = true ;
		    lb_Timer.Text	= m_nTimeOut.ToString() ;	//남은시간 표시
		    m_bTimer	= true;
	    }

	    /// <summary>
	    /// Removing the handler through a new delegate works because delegates to the same method
	    /// on the same object compare equal.
	    /// </summary>
	    void  StopTimer()
	    {
		    if (m_bTimer)
		    {
			    m_timer.Stop()	;
			    m_timer.Elapsed -= new System.Timers.ElapsedEventHandler(Timer_Elapsed);
			    lb_Timer.Visible = false ;
		    }
		    m_bTimer	=	false;
	    }

        private delegate void TimerEventFiredDelegate();

        /// <summary>
        /// Moves each tick onto the UI thread, because Timer_Work updates controls.
        /// </summary>
        void  Timer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e )
	    {
		    this.BeginInvoke(new TimerEventFiredDelegate(Timer_Work));
        }

	    /// <summary>
	    /// The post-decrement tests the old value. Starting from 60, the first tick shows 59, and
	    /// the tick that finds 1 cancels the send; that is the 60th tick, about 60 seconds after
	    /// the start.
	    /// </summary>
	    void Timer_Work()
	    {
            if (m_nTimeOut-- <= 1)
		    {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "타임아웃 종료처리");			    

			    StopTimer();

                // Here the completion handler is removed and both objects are disposed, and the
                // failure is reported directly from this method.
                var smptp = (SmtpClient)this.m_objSMTPServer;
                smptp.SendAsyncCancel();
                smptp.SendCompleted -= new SendCompletedEventHandler(Client_SendCompleted);
                smptp.Dispose();

			    ((MailMessage)this.m_objMailMessage).Dispose();

                PrintSendMailResult(false);
		    }
		    else
		    {
			    lb_Timer.Text	= m_nTimeOut.ToString() ;	//남은시간 표시
		    }
        }
        #endregion


    }
    
    /// <summary>
    /// Holds one request. Its fields start as empty strings, so a request read that fails part-way
    /// leaves "" rather than null.
    /// </summary>
    public class LogEntry
    {
        string tid = "";
        string logTitle =  ""; // 제목
        string logBody = ""; // 내용
        string logPeriod = ""; // 기간
        string eventLogYN = "";
        List<string> zipFileList = new List<string>();

        public string TID
        {
            get
            {
                return tid;
            }
            set
            {
                tid = value;
            }

        }
        public string Title
        {
            get
            {
                return logTitle;
            }
            set
            {
                logTitle = value;
            }

        }

        public string Body
        {
            get
            {
                return logBody;
            }
            set
            {
                logBody = value;
            }
        }

        public string Period
        {
            get
            {
                return logPeriod;
            }
            set
            {
                logPeriod = value;
            }
        }

        public string EventLogYN
        {
            get
            {
                return eventLogYN;
            }
            set
            {
                eventLogYN = value;
            }
        }

        /// <summary>
        /// The getter returns a new array on every read. The setter appends instead of replacing,
        /// so a second assignment adds to the paths already stored.
        /// </summary>
        public string[] ZipFileList
        {
            get
            {
                return zipFileList.ToArray();
            }
            set
            {
                zipFileList.AddRange(value);
            }
        }

        /// <summary>
        /// Counted from a fresh copy on each read, so it always matches the list's current length.
        /// </summary>
        public int ZipCnt
        {
            get
            {
                return this.ZipFileList.Length;
            }
        }
    }

}
