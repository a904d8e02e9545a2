using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace DorvoZo
{
    /// <summary>
    /// 001's ClsFunc (the members the patch program calls), 002's PostProcessEndMsg, the
    /// backup/temp folder helpers of the update and RallaRel's event log export (linked there).
    /// </summary>
    public static class ClsFunc
    {
        /// <summary> 프로세스를 시작한다 </summary>
        public static bool ProcessStart(string strProcFullPath, string strArgs = "", bool bAliveChk = false, bool bWaitExit = false)
        {
            try
            {
                // When the file is missing, the failure is logged and false is returned without
                // starting anything.
                if (File.Exists(strProcFullPath))
                {
                    // With bAliveChk, only an instance at the same full path blocks the start. A
                    // same-named process elsewhere does not.
                    if (bAliveChk && ProcessCheck(strProcFullPath, true) == true)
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
                        // The runtime is started directly rather than through the shell, with the
                        // quoted path as its first argument.
                        procCommand.StartInfo.UseShellExecute = false;
                    }

                    procCommand.Start();
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "[" + strProcFullPath + "][" + strArgs + "] => 프로세스를 실행합니다.");

                    // Blocks with no timeout until the child exits.
                    if (bWaitExit)
                    {
                        procCommand.WaitForExit();
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "[" + strProcFullPath + "] => 프로세스 실행이 종료되었습니다.");
                    }

                    // True means the process was started, not that it finished or succeeded.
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
        public static bool ProcessCheck(string strProcFullPath, bool bChkPath = true)
        {
            try
            {
                // When none is running the array is empty, the loop does nothing, and false is
                // returned.
                var procSig = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(strProcFullPath));
                if (procSig != null)
                {
                    foreach (var currentProcess in procSig)
                    {
                        if (bChkPath)
                        {
                            // Ordinal, case-sensitive comparison of full paths. An exception from
                            // MainModule on any candidate ends the scan and returns false.
                            if (currentProcess.MainModule.FileName == strProcFullPath)
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스 실행상태 [" + currentProcess.MainModule.FileName + "]");
                                return true;
                            }
                            else
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스 실행경로 다름[" + currentProcess.MainModule.FileName + "][" + strProcFullPath + "]");
                            }
                        }
                        else
                        {
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스를 실행상태 [" + currentProcess.MainModule.FileName + "]");
                            return true;
                        }
                    }
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스 미실행상태 [" + strProcFullPath + "]");
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        /// <summary> 프로세스 종료 </summary>
        public static void ProcessKill(string strProcFullPath, bool bChkPath = true)
        {
            try
            {
                // An exception on one process leaves the remaining ones unkilled.
                var procSig = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(strProcFullPath));
                if (procSig != null)
                {
                    foreach (var currentProcess in procSig)
                    {
                        if (bChkPath)
                        {
                            if (currentProcess.MainModule.FileName == strProcFullPath)
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스를 종료합니다.[" + currentProcess.MainModule.FileName + "]");
                                currentProcess.Kill();
                                // Waits up to 3 seconds for each killed process before moving to
                                // the next one.
                                currentProcess.WaitForExit(3000);
                            }
                            else
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스 실행경로 다름[" + currentProcess.MainModule.FileName + "][" + strProcFullPath + "]");
                            }
                        }
                        else
                        {
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스를 종료합니다.[" + currentProcess.MainModule.FileName + "]");
                            currentProcess.Kill();
                            currentProcess.WaitForExit(3000);
                        }
                    }
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로세스가 실행되어 있지 않습니다.[" + strProcFullPath + "]");
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        #region LRC 체크
        /// <summary> LRC 얻기 </summary>
        public static byte GetLRC(byte[] bArray, int start, int end)
        {
            byte LRC = 0;
            // XOR over bArray[start..end], with end inclusive. End below start gives 0. For
            // example, {0x01, 0x02, 0x04} gives 0x07.
            for (int i = start; i <= end; i++)
            {
                LRC = (byte)(LRC ^ (byte)bArray[i]);
            }

            return LRC;
        }
        #endregion
        #region 접속 체크
        /// <summary> 접속 체크 </summary>
        public static bool ConnetTimeout(TcpClient p_cls_client, String param_s_conn, int param_n_port, int param_n_time = 3)
        {
            TcpClient m_clConn = p_cls_client;
            IAsyncResult result = null;
            System.Threading.WaitHandle waitHandle = null;

            try
            {
                if (!ClsString.CheckNumber(param_s_conn.Replace(".", "")))
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(param_s_conn);
                    result = m_clConn.BeginConnect(hostEntry.AddressList[0], param_n_port, null, null);
                }
                else
                {
                    result = m_clConn.BeginConnect(param_s_conn, param_n_port, null, null);
                }
                waitHandle = result.AsyncWaitHandle;

                // The timeout is in seconds. On expiry the client is closed, which ends the
                // pending connect.
                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(param_n_time), false))
                {
                    m_clConn.Close();
                    return false;
                }

                // A refused connection throws here and returns false.
                m_clConn.EndConnect(result);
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
        #endregion
        public static String GetMACAddressLRC()
        {
            String strMAC = string.Empty;
            try
            {
                // The first interface in enumeration order, as hex digits without separators.
                strMAC = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();
                string strDriveLetter = "C:\\";
                uint dwVolumeSerialNumber = 0;
                uint dwMaximumComponentLength = 0;
                StringBuilder VolumeNameBuffer = new StringBuilder(256);
                uint dwFileSystemFlags = 0;
                StringBuilder FileSystemNameBuffer = new StringBuilder(256);

                String serialNumber = String.Empty;
                if (ClsWin32Api.GetVolumeInformation(
                    strDriveLetter,
                    VolumeNameBuffer,
                    (uint)VolumeNameBuffer.Capacity,
                    ref dwVolumeSerialNumber,
                    ref dwMaximumComponentLength,
                    ref dwFileSystemFlags,
                    FileSystemNameBuffer,
                    (uint)FileSystemNameBuffer.Capacity) == 0)
                {
                    serialNumber = "";
                }
                else
                {
                    // Hex without leading zeros.
                    serialNumber = String.Format("{0:X}", dwVolumeSerialNumber);
                }

                byte[] arrBytes = ClsString.GetEucKrB(serialNumber);
                // If the serial encodes to no bytes, end is -1, the loop does not run, and the
                // suffix is "00".
                byte lrc = GetLRC(arrBytes, 0, arrBytes.Length - 1);
                // Always two hex digits. For example, 0x0A becomes "0A".
                strMAC += String.Format("{0:X}", lrc).PadLeft(2, '0');
            }
            catch (Exception ex)
            {
                // On an exception, whatever was built so far is returned, possibly the MAC without
                // a suffix or an empty string.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return strMAC;
        }
        #region 파일명 정렬
        /// <summary>
        /// Any non-string argument gives -1, whichever side it is on.
        /// </summary>
        public static int CompareTo(object x, object y)
        {
            try
            {
                if ((x is String) && (y is String))
                {
                    return Compare((String)x, (String)y);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return -1;
        }

        private static int Compare(String str1, String str2)
        {
            try
            {
                // Null sorts before empty, and empty sorts before any other text.
                if (null == str1 && null == str2) return 0;
                if (null == str1) return -1;
                if (null == str2) return 1;
                if (str1.Equals(String.Empty) && str2.Equals(String.Empty)) return 0;
                if (str1.Equals(String.Empty)) return -1;
                if (str2.Equals(String.Empty)) return 1;

                // A name starting with a character that is neither letter nor digit sorts before
                // one starting with a letter or digit.
                bool isStr1First = char.IsLetterOrDigit(str1, 0);
                bool isStr2First = char.IsLetterOrDigit(str2, 0);

                if (isStr1First && !isStr2First) return 1;
                if (!isStr1First && isStr2First) return -1;

                int currentIdx1 = 0;
                int currentIdx2 = 0;
                int result = 0;

                while (true)
                {
                    bool isCurrentCharDigit1 = char.IsDigit(str1, currentIdx1);
                    bool isCurrentCharDigit2 = char.IsDigit(str2, currentIdx2);

                    if (!isCurrentCharDigit1 && !isCurrentCharDigit2)
                    {
                        bool isCurrentCharLetter1 = char.IsLetter(str1, currentIdx1);
                        bool isCurrentCharLetter2 = char.IsLetter(str2, currentIdx2);

                        if (isCurrentCharLetter1 && isCurrentCharLetter2 || !isCurrentCharLetter1 && !isCurrentCharLetter2)
                        {
                            if (isCurrentCharLetter1 && isCurrentCharLetter2)
                            {
                                bool isCurrentCharHan1 = IsHangul(str1[currentIdx1]);
                                bool isCurrentCharHan2 = IsHangul(str2[currentIdx2]);

                                // Hangul letters sort before other letters. Hangul compares by
                                // code point, other letters case-insensitively.
                                if (isCurrentCharHan1 && isCurrentCharHan2) result = str1[currentIdx1].CompareTo(str2[currentIdx2]);
                                else if (isCurrentCharHan1) result = -1;
                                else if (isCurrentCharHan2) result = 1;
                                else result = char.ToLower(str1[currentIdx1]).CompareTo(char.ToLower(str2[currentIdx2]));
                            }
                            else
                            {
                                // Two characters that are neither letters nor digits compare by
                                // code point.
                                result = str1[currentIdx1].CompareTo(str2[currentIdx2]);
                            }

                            if (0 != result) return result;
                        }
                        else
                        {
                            // A symbol sorts before a letter at the same position.
                            if (!isCurrentCharLetter1 && isCurrentCharLetter2) return -1;
                            else if (isCurrentCharLetter1 && !isCurrentCharLetter2) return 1;
                        }
                    }
                    else if (isCurrentCharDigit1 && isCurrentCharDigit2)
                    {
                        result = CompareNumber(str1, ref currentIdx1, str2, ref currentIdx2);
                        if (0 != result) return result;
                    }
                    else if (isCurrentCharDigit1) return -1;
                    else if (isCurrentCharDigit2) return +1;

                    // Both indices advance together. CompareNumber leaves each one on the last
                    // digit of its run, so this step moves past the number.
                    currentIdx1++;
                    currentIdx2++;

                    // When one name is a prefix of the other, the shorter sorts first.
                    if (currentIdx1 >= str1.Length && currentIdx2 >= str2.Length) return 0;
                    if (currentIdx1 >= str1.Length) return -1;
                    if (currentIdx2 >= str2.Length) return 1;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            // An exception makes the two names compare equal.
            return 0;
        }

        private static bool IsHangul(char str)
        {
            try
            {
                int v = Convert.ToInt32(str);
                // 44032–55215 is U+AC00–U+D7AF, the Hangul syllables. 12592–12687 is
                // U+3130–U+318F, the compatibility jamo.
                if (v >= 44032 && v <= 55215) return true;
                if (v >= 12592 && v <= 12687) return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        private static int CompareNumber(String str1, ref int currentIdx1, String str2, ref int currentIdx2)
        {
            try
            {
                int startIdx1 = currentIdx1, startIdx2 = currentIdx2;
                int endIdx1 = currentIdx1, endIdx2 = currentIdx2;

                // startIdx is moved past leading zeros, so for "007" it points at '7'.
                ScanNumber(str1, currentIdx1, ref startIdx1, ref endIdx1);
                ScanNumber(str2, currentIdx2, ref startIdx2, ref endIdx2);

                int temCidx1 = currentIdx1;
                currentIdx1 = endIdx1 - 1;

                int tmpCidx2 = currentIdx2;
                currentIdx2 = endIdx2 - 1;

                int len1 = endIdx1 - startIdx1;
                int len2 = endIdx2 - startIdx2;

                // After leading zeros, the longer digit run is the larger number. "9" sorts before
                // "10" without parsing, and long runs cannot overflow.
                if (len1 < len2) return -1;
                if (len1 > len2) return 1;

                // Runs of equal length compare digit by digit.
                for (int i = startIdx1, j = startIdx2; i <= currentIdx1; i++, j++)
                {
                    int result = str1[i].CompareTo(str2[j]);
                    if (0 != result) return result;
                }

                // For equal values, the run with more leading zeros sorts first: "007" (run length
                // 3) comes before "7" (run length 1).
                int left1 = endIdx1 - temCidx1;
                int left2 = endIdx2 - tmpCidx2;

                if (left1 == left2) return 0;
                return left1 > left2 ? -1 : 1;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return 0;
        }

        private static void ScanNumber(String str, int currentIdx, ref int startIdx, ref int endIdx)
        {
            try
            {
                startIdx = currentIdx;
                endIdx = currentIdx;
                // An all-zero run such as "000" leaves startIdx equal to endIdx, a length of 0, so
                // "0" and "00" are equal in value.
                bool firstZeroSkipped = true;

                while (char.IsDigit(str, endIdx))
                {
                    if (firstZeroSkipped && str[endIdx] == '0')
                    {
                        startIdx++;
                        endIdx++;
                    }
                    else
                    {
                        firstZeroSkipped = false;
                        endIdx++;
                    }

                    // Stops at the end of the string, since char.IsDigit(str, index) throws at
                    // str.Length.
                    if (endIdx >= str.Length) break;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 프로세스 종료 시키기
        /// </summary>
        public static void PostProcessEndMsg(string strProcFullPath, bool bChkPath = true)
        {
            try
            {
                Process[] openprocess;
                openprocess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strProcFullPath));

                if (openprocess != null)
                {
                    foreach (Process p in openprocess)
                    {
                        if (bChkPath)
                        {
                            // 실행 경로 확인
                            if (p.MainModule.FileName == strProcFullPath)
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스 종료메시지 전달.[{0}]", p.MainModule.FileName));

                                //스레드 핸들을 멤버로 가지는 List
                                List<IntPtr> handles = new List<IntPtr>();

                                // Collects the non-child windows of every thread, then posts
                                // WM_CLOSE to each. PostMessage does not wait, so the process may
                                // still be running when this returns.
                                foreach (ProcessThread ProcessThread in p.Threads)
                                {
                                    //스레드 핸들 리스트에 추가하고, 핸들에대해 종료 메시지 WM_CLOSE 전송
                                    ClsWin32Api.EnumThreadWindows(ProcessThread.Id, ((hWnd, lParam) =>
                                    {
                                        handles.Add(hWnd);
                                        return true;
                                    }), IntPtr.Zero);
                                }

                                //프로세스에 딸린 스레드 핸들 루프
                                foreach (IntPtr hdl in handles)
                                {
                                    //프로세스에 딸린 스레드 핸들에 종료 메시지 WM_CLOSE 전송
                                    ClsWin32Api.PostMessage(hdl, ClsWin32Api.WM_CLOSE, 0, 0);
                                }
                            }
                            else
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스 실행경로 다름[{0}][{1}]", p.MainModule.FileName, strProcFullPath));
                            }
                        } else
                        {
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스 종료메시지 전달.[{0}]", p.MainModule.FileName));

                            //스레드 핸들을 멤버로 가지는 List
                            List<IntPtr> handles = new List<IntPtr>();

                            foreach (ProcessThread ProcessThread in p.Threads)
                            {
                                //스레드 핸들 리스트에 추가하고, 핸들에대해 종료 메시지 WM_CLOSE 전송
                                ClsWin32Api.EnumThreadWindows(ProcessThread.Id, ((hWnd, lParam) =>
                                {
                                    handles.Add(hWnd);
                                    return true;
                                }), IntPtr.Zero);
                            }

                            //프로세스에 딸린 스레드 핸들 루프
                            foreach (IntPtr hdl in handles)
                            {
                                //프로세스에 딸린 스레드 핸들에 종료 메시지 WM_CLOSE 전송
                                ClsWin32Api.PostMessage(hdl, ClsWin32Api.WM_CLOSE, 0, 0);
                            }
                        }
                    }
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스가 실행되어 있지 않습니다.[{0}]", strProcFullPath));
                }
            }
            catch (System.Exception ex)
            {
                // Logged at TOAST level, unlike the other failures here.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 업데이트 대상 파일을 백업 폴더에 복사한다. </summary>
        public static void BackupFile(string strBasePath, string strRootPath, string strFileName)
        {
            try
            {
                // Parts are joined directly. strBasePath must end with a separator, and
                // strRootPath must end with one or be empty. For example, "C:\App\" + "bin\" +
                // "a.dll".
                string strSrcFile = strBasePath + strRootPath + strFileName;
                if (File.Exists(strSrcFile))
                {
                    // The backup mirrors the relative path under ".backup".
                    string strBackupFile = Path.Combine(strBasePath, ".backup", strRootPath + strFileName);
                    // Subfolders are created first because File.Copy does not create them.
                    Directory.CreateDirectory(Path.GetDirectoryName(strBackupFile));
                    // Overwrites any earlier backup of the same file.
                    File.Copy(strSrcFile, strBackupFile, true);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("파일 백업 [{0}]", strBackupFile));
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 백업 폴더의 파일을 원래 위치로 복원한다. </summary>
        public static void Restore_BackupFile(string strBasePath, string strTargetPath)
        {
            try
            {
                // strTargetPath is the root-plus-file relative path, the same one given to
                // BackupFile.
                string strBackupFile = Path.Combine(strBasePath, ".backup", strTargetPath);
                if (File.Exists(strBackupFile))
                {
                    // Without a backup nothing is copied, and the current target stays as it is.
                    File.Copy(strBackupFile, strBasePath + strTargetPath, true);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("파일 복원 [{0}]", strBasePath + strTargetPath));
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 백업 폴더 삭제 </summary>
        public static void Delete_BackupFolder(string strBasePath)
        {
            DeleteFolder(Path.Combine(strBasePath, ".backup"));
        }

        /// <summary> temp 폴더 삭제 (strBasePath + ".temp\", as the update builds it) </summary>
        public static void Delete_TempFolder(string strBasePath)
        {
            // Joined directly, so strBasePath must end with a separator.
            DeleteFolder(strBasePath + ".temp\\");
        }

        private static void DeleteFolder(string strPath)
        {
            try
            {
                if (Directory.Exists(strPath))
                {
                    // Recursive, removing everything inside.
                    Directory.Delete(strPath, true);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary>
        /// 이벤트 로그 생성: writes the error and warning entries of the last 31 days from the
        /// Windows Application and System logs to EventLog_&lt;name&gt;.log in the log folder, so the
        /// fault report zips them with the other logs.
        /// </summary>
        public static void CreateEventLog()
        {
            // Each log is handled separately, so a failure on one still lets the other be written.
            foreach (string sLogName in new string[] { "Application", "System" })
            {
                try
                {
                    using (EventLog oEventLog = new EventLog(sLogName))
                    using (StreamWriter sw = new StreamWriter(string.Format("{0}\\EventLog_{1}.log", ClsConfig.m_sDirLogPath, sLogName), false, Encoding.UTF8))
                    {
                        foreach (EventLogEntry oEntry in oEventLog.Entries)
                        {
                            // Keeps only Error and Warning entries written within
                            // ClsLog.m_nSaveLogDay days before now.
                            if (oEntry.TimeWritten < DateTime.Now.AddDays(-ClsLog.m_nSaveLogDay) || (oEntry.EntryType != EventLogEntryType.Error && oEntry.EntryType != EventLogEntryType.Warning))
                                continue;

                            // "\r\n" pairs become spaces so each entry stays on one line. A lone
                            // '\n' is kept.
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
