/*
 * Static helpers for a Windows Forms program on Windows: they raise events on the right thread,
 * read embedded bitmaps, edit the machine-wide Run key, list serial ports, find and close open
 * forms, and start, probe and kill processes by executable path. They also probe a named mutex,
 * report the OS version and user folder, nudge tray icons, compute XOR checksums, connect TCP
 * clients with a timeout, build a machine tag from the MAC address and C: volume serial, and order
 * file names naturally. Most methods catch their own exceptions, log them through ClsLog.Log at
 * ERROR level with the FUNC role, and do not rethrow. Callers see failure only through the return
 * value or the log. ProcessStart relies on ProcessCheck, GetMACAddressLRC on GetLRC, and CompareTo
 * on Compare, which uses IsHangul, CompareNumber and ScanNumber.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing;
using System.Linq;
using DalriTo;

namespace DalriTo
{
    /// <summary>
    /// 프레임워크에서 주로 사용하는 함수를 모은 클래스
    /// </summary>
    public static class ClsFunc
    {
        /// <summary> 이벤트의 핸들러를 체크한다. </summary>
        public static void GetHandler(Delegate ev, ref object[] args)
        {
            // Calls every subscriber of ev with args, one after another. A handler whose target is
            // an ISynchronizeInvoke, such as a control, on another thread is queued with
            // BeginInvoke, so this call does not wait for it. Any other handler runs here through
            // DynamicInvoke.
            if (ev != null)
            {
                foreach (Delegate handler in ev.GetInvocationList())
                {
                    bool calledAsynchronous = false;
                    try
                    {
                        // The cast throws InvalidCastException when the target is not an
                        // ISynchronizeInvoke. The flag is still false at that point, so the catch
                        // block runs the handler directly. A null target, as for a static method,
                        // passes the cast and reaches the else branch.
                        ISynchronizeInvoke syncInvoke = (ISynchronizeInvoke)handler.Target;
                        if (syncInvoke != null && syncInvoke.InvokeRequired)
                        {
                            calledAsynchronous = true;
                            syncInvoke.BeginInvoke(handler, args);
                        }
                        else
                        {
                            // The flag is set before the call so that a handler which itself
                            // throws is not run a second time by the catch block. That exception
                            // is swallowed, and the loop moves on to the next handler.
                            calledAsynchronous = true;
                            handler.DynamicInvoke(args);
                        }
                    }
                    catch (Exception)
                    {
                        if (!calledAsynchronous)
                            handler.DynamicInvoke(args);
                    }
                }
            }
        }

        /// <summary>프로젝트에 포함된 이미지 자원을 읽어온다.</summary>
        public static Bitmap GetResourceImage(string recName, string imgName)
        {
            Assembly objAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The resource base name is the executing assembly's simple name, a dot, then recName.
            // For example, assembly App and recName Properties.Resources give
            // App.Properties.Resources. A missing image gives null. A resource that is not a
            // Bitmap makes the cast throw, and nothing here catches it.
            ResourceManager rm = new ResourceManager(objAssembly.GetName().Name + "." + recName, objAssembly);
            object obj = rm.GetObject(imgName);
            if (null != obj)
                return (Bitmap)obj;

            return null;
        }

        /// <summary> 로그인 시 실행할 프로그램 레지스트리 추가 </summary>
        public static void CreateStartupProgram(string strProgName, string strExePath)
        {
            try
            {
                //로그인 시 실행할 프로그램 레지스트리 추가
                string strRegLocate = @"Software\Microsoft\Windows\CurrentVersion\Run";
                // Writes under HKEY_LOCAL_MACHINE, which needs write access to that hive. An
                // existing value of the same name is kept, not overwritten. Any failure, including
                // a key that cannot be opened, is logged instead of thrown.
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(strRegLocate, true))
                {
                    if (rKey.GetValue(strProgName) == null)
                    {
                        rKey.SetValue(strProgName, strExePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 로그인 시 실행할 프로그램 레지스트리 삭제 </summary>
        public static void RemoveStartupProgram(string strProgName)
        {
            try
            {
                //로그인 시 실행할 프로그램 레지스트리 삭제
                string strRegLocate = @"Software\Microsoft\Windows\CurrentVersion\Run";
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(strRegLocate, true))
                {
                    // The value is deleted only if present, so calling this when nothing is
                    // registered does nothing.
                    if (rKey.GetValue(strProgName) != null)
                    {
                        rKey.DeleteValue(strProgName);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 시리얼 포트 리스트를 가져온다 </summary>
        public static SortedList GetSerialPortList()
        {
            RegistryKey oLocalMachine = null;
            RegistryKey oSerialComm = null;
            SortedList oPortList = new SortedList();

            try
            {
                oLocalMachine = Registry.LocalMachine;
                // Each value under this key holds a port name, and the regex pulls every COMn out
                // of it. The SortedList key is the whole match, such as COM3, and its value is the
                // digits, 3. Keys sort as strings, so COM10 comes before COM2. A name found twice
                // is added once.
                oSerialComm = oLocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM", false);

                if (oSerialComm != null)
                {
                    string[] sSubKeys = oSerialComm.GetValueNames();
                    for (int i = 0; i <= sSubKeys.Length - 1; i++)
                    {
                        Regex ostrReg = new Regex(@"COM(?<port>\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        var matches = ostrReg.Matches(oSerialComm.GetValue(sSubKeys[i]).ToString());
                        foreach (Match match in matches)
                        {
                            if (!oPortList.Contains(match.Value))
                                oPortList.Add(match.Value, match.Result("${port}"));
                        }
                    }
                }
            }
            finally
            {
                // The finally block closes both keys even when reading a value throws. That
                // exception still reaches the caller, since there is no catch here.
                if (oLocalMachine != null) oLocalMachine.Close();
                if (oSerialComm != null) oSerialComm.Close();
            }

            return oPortList;
        }

        /// <summary> 폼을 가져온다. </summary>
        public static Form GetForm(String name)
        {
            Form f = null;

            // Returns the first open form whose Name matches exactly, or null when none does.
            foreach (Form fm in Application.OpenForms)
            {
                if (fm.Name == name)
                {
                    f = fm;
                    break;
                }
            }
            return f;
        }

        /// <summary> 폼을 종료시킨다. </summary>
        public static void DisposeForm(String name)
        {
            try
            {
                Form f = GetForm(name);
                if (f != null)
                {
                    f.Dispose();
                    f = null;
                    // DoEvents lets queued window messages be handled right after the form is
                    // disposed, before the caller continues.
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 프로세스를 시작한다 </summary>
        public static bool ProcessStart(string strProcFullPath, string strArgs = "", bool bAliveChk = false, bool bWaitExit = false)
        {
            // Returns true once the process has started; with bWaitExit, only after it has exited.
            // Returns false when the file is missing, when bAliveChk finds the same executable
            // path already running, or when starting throws.
            try
            {
                if (File.Exists(strProcFullPath))
                {
                    // ProcessCheck is called with path checking on, so a program of the same name
                    // in another folder does not block the start.
                    if (bAliveChk && ProcessCheck(strProcFullPath, true) == true)
                    {
                        ClsLog.Log(DalriTo.Log_LevelsT.ERROR, DalriTo.Log_RolesT.FUNC, "[" + strProcFullPath + "] => 프로세스가 실행중입니다.");
                        return false;
                    }

                    Process procCommand = new Process();
                    procCommand.StartInfo.FileName = strProcFullPath;
                    procCommand.StartInfo.Arguments = strArgs;
                    procCommand.Start();
                    ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "[" + strProcFullPath + "][" + strArgs + "] => 프로세스를 실행합니다.");

                    if (bWaitExit)
                    {
                        // Blocks the calling thread with no timeout. On a UI thread the window
                        // stops responding until the child exits.
                        procCommand.WaitForExit();
                        ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "[" + strProcFullPath + "] => 프로세스 실행이 종료되었습니다.");
                    }

                    return true;
                }
                else
                {
                    ClsLog.Log(DalriTo.Log_LevelsT.ERROR, DalriTo.Log_RolesT.FUNC, "[" + strProcFullPath + "] => 실행파일이 존재하지 않습니다.");
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(DalriTo.Log_LevelsT.ERROR, DalriTo.Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        /// <summary> 프로세스 실행상태 확인 </summary>
        public static bool ProcessCheck(string strProcFullPath, bool bChkPath = true)
        {
            try
            {
                // Processes are found by file name without extension; for example, C:\App\Tool.exe
                // becomes Tool. With bChkPath, the main module path must equal strProcFullPath
                // exactly, including letter case. Returns true at the first match. Returns false
                // when none matches, or when an exception is logged, such as one raised while
                // reading MainModule.
                var procSig = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(strProcFullPath));
                if (procSig != null)
                {
                    foreach (var currentProcess in procSig)
                    {
                        if (bChkPath)
                        {
                            if (currentProcess.MainModule.FileName == strProcFullPath)
                            {
                                ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스 실행상태 [" + currentProcess.MainModule.FileName + "]");
                                return true;
                            }
                            else
                            {
                                ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스 실행경로 다름[" + currentProcess.MainModule.FileName + "][" + strProcFullPath + "]");
                            }
                        }
                        else
                        {
                            ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스를 실행상태 [" + currentProcess.MainModule.FileName + "]");
                            return true;
                        }
                    }
                }
                else
                {
                    ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스 미실행상태 [" + strProcFullPath + "]");
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(DalriTo.Log_LevelsT.ERROR, DalriTo.Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        /// <summary> 프로세스 종료 </summary>
        public static void ProcessKill(string strProcFullPath, bool bChkPath = true)
        {
            try
            {
                // Uses the same lookup and path match as ProcessCheck, but every matching process
                // is killed and waited on for up to 3000 ms each. An exception ends the loop, so
                // matches after the failing one are left running.
                var procSig = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(strProcFullPath));
                if (procSig != null)
                {
                    foreach (var currentProcess in procSig)
                    {
                        if (bChkPath)
                        {
                            if (currentProcess.MainModule.FileName == strProcFullPath)
                            {
                                ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스를 종료합니다.[" + currentProcess.MainModule.FileName + "]");
                                currentProcess.Kill();
                                currentProcess.WaitForExit(3000);
                            }
                            else
                            {
                                ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스 실행경로 다름[" + currentProcess.MainModule.FileName + "][" + strProcFullPath + "]");
                            }
                        }
                        else
                        {
                            ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스를 종료합니다.[" + currentProcess.MainModule.FileName + "]");
                            currentProcess.Kill();
                            currentProcess.WaitForExit(3000);
                        }
                    }
                }
                else
                {
                    ClsLog.Log(DalriTo.Log_LevelsT.INFO, DalriTo.Log_RolesT.FUNC, "프로세스가 실행되어 있지 않습니다.[" + strProcFullPath + "]");
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(DalriTo.Log_LevelsT.ERROR, DalriTo.Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 프로세스가 실행되어 있는지 체크한다 </summary>
        public static bool CheckMutex(String param_s_mutex)
        {
            System.Threading.Mutex mutex = null;
            bool bMutually = false;

            try
            {
                // With initiallyOwned true, bMutually is true only when this call created the
                // mutex, that is, when no handle with this name is already open. The mutex is then
                // released and closed at once, so this only probes and does not keep the name
                // reserved. If creation throws, bMutually stays false.
                mutex = new System.Threading.Mutex(true, param_s_mutex, out bMutually);
            }
            catch
            {
            }
            finally
            {
                if (mutex != null && bMutually)
                {
                    mutex.ReleaseMutex();
                    mutex.Close();
                    mutex.Dispose();
                }
            }

            return bMutually;
        }

        /// <summary> 메모리 정리 </summary>
        public static void FlushMemory()
        {
            try
            {
                // GC
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // The full collection and finalizer wait run first so their freed memory is gone
                // before trimming. Passing -1 for both sizes to SetProcessWorkingSetSize asks
                // Windows to trim this process's working set.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // 사용하지 않는 메모리 정리
                    ClsWin32Api.SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary> 어느 Windows 버전인지 출력 </summary>
        public static bool GetOSVersionEnv(out String[] out_arr_osinfo)
        {
            // Fills three slots: [0] a display name, [1] Major.Minor.Build, [2] a four-digit code.
            // For example, version 6.1 gives Windows 7 and 0004. An NT version not listed, such as
            // 6.4, leaves [0] and [2] null, and the method still returns true. Non-NT platforms
            // get Unknown and 0000. False comes only after a logged exception.
            out_arr_osinfo = new String[3];
            try
            {
                OperatingSystem os = Environment.OSVersion;
                out_arr_osinfo[1] = string.Format("{0}.{1}.{2}", os.Version.Major, os.Version.Minor, os.Version.Build);

                if (os.Platform == PlatformID.Win32NT)
                {
                    switch (os.Version.Major)
                    {
                        case 4:
                            switch (os.Version.Minor)
                            {
                                case 0: out_arr_osinfo[0] = "Windows NT 4.0"; out_arr_osinfo[2] = "0001"; break;
                            }
                            break;
                        case 5:
                            switch (os.Version.Minor)
                            {
                                case 0: out_arr_osinfo[0] = "Windows 2000"; out_arr_osinfo[2] = "0001"; break;
                                case 1: out_arr_osinfo[0] = "Windows XP"; out_arr_osinfo[2] = "0001"; break;
                                case 2: out_arr_osinfo[0] = "Windows 2003"; out_arr_osinfo[2] = "0001"; break;
                            }
                            break;
                        case 6:
                            switch (os.Version.Minor)
                            {
                                case 0: out_arr_osinfo[0] = "Windows Vista"; out_arr_osinfo[2] = "0003"; break;
                                case 1: out_arr_osinfo[0] = "Windows 7"; out_arr_osinfo[2] = "0004"; break;
                                case 2: out_arr_osinfo[0] = "Windows 8"; out_arr_osinfo[2] = "0005"; break;
                                case 3: out_arr_osinfo[0] = "Windows 8.1"; out_arr_osinfo[2] = "0006"; break;
                            }
                            break;
                        case 10:
                            if (os.Version.Minor == 0)
                            {
                                out_arr_osinfo[0] = "Windows 10"; out_arr_osinfo[2] = "0005";
                            }
                            break;
                    }
                }
                else
                {
                    out_arr_osinfo[0] = "Unknown"; out_arr_osinfo[2] = "0000";
                }

                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        /// <summary> Windows 기본 유저 경로를 출력 </summary>
        public static String GetUserPath(bool bWindowXP = false)
        {
            string strUserPath = "C:\\";

            if (bWindowXP) strUserPath = "C:\\";
            else
            {
                string strUserName = WindowsIdentity.GetCurrent().Name;
                if (strUserName.Split('\\').Length > 1) { strUserName = strUserName.Split('\\')[strUserName.Split('\\').Length - 1]; }
                strUserPath = "C:\\Users\\" + strUserName + "\\";
            }

            return strUserPath;
        }

        #region 윈도우 트레이

        /// <summary> 윈도우 트레이 (Windows XP) </summary>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            // Sends WM_MOUSEMOVE to points on a 5-pixel grid across the window's client area, so
            // each toolbar button there receives a mouse move. lParam carries y in the high 16
            // bits and x in the low 16 bits; for example, x 10 and y 20 give (20 << 16) + 10 =
            // 1310730.
            const uint WM_MOUSEMOVE = 0x0200;
            ClsWin32Api.RECT rect;
            ClsWin32Api.GetClientRect(windowHandle, out rect);
            for (int x = 0; x < rect.right; x += 5)
            {
                for (int y = 0; y < rect.bottom; y += 5)
                {
                    ClsWin32Api.SendMessage(windowHandle, WM_MOUSEMOVE, 0, (y << 16) + x);
                }
            }
        }

        /// <summary> 윈도우 트레이 클리어 </summary>
        public static void RefreshTrayArea()
        {
            // Walks the taskbar's child windows down to the notification toolbar by class name and
            // title. If the toolbar is not found under the first title, it retries with another
            // class and title and also sweeps the overflow toolbar. The main toolbar handle is
            // swept last in both cases.
            IntPtr systemTrayContainerHandle = ClsWin32Api.FindWindow("Shell_TrayWnd", null);
            IntPtr systemTrayHandle = ClsWin32Api.FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "TrayNotifyWnd", null);
            IntPtr sysPagerHandle = ClsWin32Api.FindWindowEx(systemTrayHandle, IntPtr.Zero, "SysPager", null);
            IntPtr trayHandle1 = ClsWin32Api.FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow32", "Notification Area");

            if (trayHandle1 == IntPtr.Zero)
            {
                trayHandle1 = ClsWin32Api.FindWindowEx(sysPagerHandle, IntPtr.Zero, "ToolbarWindow3211", "User Promoted Notification Area");
                IntPtr wndHandle2 = ClsWin32Api.FindWindow("NotifyIconOverflowWindow", null);
                IntPtr trayHandle2 = ClsWin32Api.FindWindowEx(wndHandle2, IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area");
                RefreshTrayArea(trayHandle2);
            }

            RefreshTrayArea(trayHandle1);
        }
        #endregion

        #region LRC 체크
        /// <summary> LRC 얻기 </summary>
        public static byte GetLRC(byte[] bArray, int start, int end)
        {
            // XOR of bArray[start] through bArray[end], both ends inclusive. For the bytes 0x01,
            // 0x02, 0x03 the running value is 0x01, then 0x03, then 0x00. When end is less than
            // start the loop does not run and 0 is returned. Indexes outside the array throw.
            byte LRC = 0;
            for (int i = start; i <= end; i++)
            {
                LRC = (byte)(LRC ^ (byte)bArray[i]);
            }

            return LRC;
        }
        #endregion

        #region 파일 버전 정보 얻기
        /// <summary> 파일 버전 정보 얻기 </summary>
        public static String GetFileVersion(String strFilePath)
        {
            String strOutVersion = String.Empty;

            // Returns an empty string when the file does not exist or reading its version throws;
            // otherwise it returns FileVersion from the file's version information.
            try
            {
                if (File.Exists(strFilePath) == false)
                {
                    return strOutVersion;
                }
                var oFvi = FileVersionInfo.GetVersionInfo(strFilePath);

                strOutVersion = oFvi.FileVersion;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            return strOutVersion;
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

                // Waits param_n_time seconds, 3 by default. On timeout the caller's TcpClient is
                // closed and false is returned. Otherwise EndConnect completes the connection and
                // throws if it failed; that exception is logged and also gives false.
                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(param_n_time), false))
                {
                    m_clConn.Close();
                    return false;
                }

                m_clConn.EndConnect(result);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, "{0}:{1} => {2}", param_s_conn, param_n_port, ex.ToString());
                return false;
            }
            finally
            {
                // The wait handle is closed on every exit path, including the early return on
                // timeout.
                if (waitHandle != null)
                {
                    waitHandle.Close();
                }
            }

            return true;
        }
        #endregion

        #region MAC 어드레스
        /// <summary> 맥 어드레스 </summary>
        public static String GetMACAddress()
        {
            String strMAC = String.Empty;
            try
            {
                // Uses the first adapter in the order GetAllNetworkInterfaces returns them.
                // PhysicalAddress.ToString gives hex digits with no separators. Returns an empty
                // string if the list is empty or the call throws.
                strMAC = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            return strMAC;
        }

        /// <summary> 맥어드레스 LRC 값 </summary>
        public static String GetMACAddressLRC()
        {
            String strMAC = string.Empty;
            try
            {
                // Appends two hex digits to the MAC string: the GetLRC checksum of the bytes
                // ClsString.GetEucKrB gives for the C: volume serial written in uppercase hex,
                // such as 1A2B3C4D. If GetVolumeInformation returns 0, the serial text is empty.
                // An exception after the MAC has been read returns the MAC alone.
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
                    serialNumber = String.Format("{0:X}", dwVolumeSerialNumber);
                }

                byte[] arrBytes = ClsString.GetEucKrB(serialNumber);
                byte lrc = GetLRC(arrBytes, 0, arrBytes.Length - 1);
                // PadLeft keeps a one-digit checksum at two characters, so 0x5 becomes 05.
                strMAC += String.Format("{0:X}", lrc).PadLeft(2, '0');
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return strMAC;
        }
        #endregion

        /// <summary> 바이트 배열의 내용 삭제 </summary>
        public static void ClearMemory(byte[] param_c_bytes, int param_n_Len)
        {
            // Writes 0x00, 0xFF, then 0x00 to each of the first param_n_Len bytes, so they end as
            // zero. A length larger than the array throws IndexOutOfRangeException after the
            // earlier bytes are cleared.
            for (var i = 0; i < param_n_Len; i++)
            {
                param_c_bytes[i] = 0x00;
                param_c_bytes[i] = 0xff;
                param_c_bytes[i] = 0x00;
            }
        }

        /// <summary> 문자열 내용 삭제 </summary>
        public static void ClearString(ref String param_s_str)
        {
            // Assigns a random number string, then ten asterisks, then an empty string to the
            // caller's variable, which therefore ends empty. Only the variable is reassigned; the
            // string it referred to before is left as it was.
            Random randomNum = new Random();

            var arr_clear = new[] {
                ClsString.Nvl(randomNum.Next(1, 999999), "999999").ToString(),
                "**********",
                ""
            };
            for (int i = 0; i < arr_clear.Length; i++)
            {
                param_s_str = arr_clear[i];
            }
        }

        #region 파일명 정렬
        /// <summary>
        /// Natural file-name ordering for use as a comparison callback. Two strings go to Compare;
        /// any other pair, including two nulls, gives -1.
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
                // Null sorts before any string, and empty before any non-empty string. Two nulls,
                // or two empty strings, are equal.
                if (null == str1 && null == str2) return 0;
                if (null == str1) return -1;
                if (null == str2) return 1;
                if (str1.Equals(String.Empty) && str2.Equals(String.Empty)) return 0;
                if (str1.Equals(String.Empty)) return -1;
                if (str2.Equals(String.Empty)) return 1;

                // A name whose first character is neither a letter nor a digit, such as _tmp,
                // sorts before one that starts with a letter or digit.
                bool isStr1First = char.IsLetterOrDigit(str1, 0);
                bool isStr2First = char.IsLetterOrDigit(str2, 0);

                if (isStr1First && !isStr2First) return 1;
                if (!isStr1First && isStr2First) return -1;

                int currentIdx1 = 0;
                int currentIdx2 = 0;
                int result = 0;

                // Walks both strings in step. For two non-digits, Hangul comes before other
                // letters, other letters compare without case, and non-letters compare by char
                // code. A non-letter comes before a letter, and a digit before a non-digit. When
                // one string runs out first it sorts first, so ab comes before abc.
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

                                if (isCurrentCharHan1 && isCurrentCharHan2) result = str1[currentIdx1].CompareTo(str2[currentIdx2]);
                                else if (isCurrentCharHan1) result = -1;
                                else if (isCurrentCharHan2) result = 1;
                                else result = char.ToLower(str1[currentIdx1]).CompareTo(char.ToLower(str2[currentIdx2]));
                            }
                            else
                            {
                                result = str1[currentIdx1].CompareTo(str2[currentIdx2]);
                            }

                            if (0 != result) return result;
                        }
                        else
                        {
                            if (!isCurrentCharLetter1 && isCurrentCharLetter2) return -1;
                            else if (isCurrentCharLetter1 && !isCurrentCharLetter2) return 1;
                        }
                    }
                    else if (isCurrentCharDigit1 && isCurrentCharDigit2)
                    {
                        // Two digits start numeric runs. For file2 against file10, index 4 gives
                        // runs 2 and 10; the shorter significant length puts file2 first.
                        // CompareNumber leaves each index on its run's last digit, so the
                        // increments below step past the runs even when their lengths differ.
                        result = CompareNumber(str1, ref currentIdx1, str2, ref currentIdx2);
                        if (0 != result) return result;
                    }
                    else if (isCurrentCharDigit1) return -1;
                    else if (isCurrentCharDigit2) return +1;

                    currentIdx1++;
                    currentIdx2++;

                    if (currentIdx1 >= str1.Length && currentIdx2 >= str2.Length) return 0;
                    if (currentIdx1 >= str1.Length) return -1;
                    if (currentIdx2 >= str2.Length) return 1;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return 0;
        }

        private static bool IsHangul(char str)
        {
            try
            {
                int v = Convert.ToInt32(str);
                // These are the Unicode Hangul Syllables block, U+AC00 to U+D7AF, and Hangul
                // Compatibility Jamo, U+3130 to U+318F.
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
                // ScanNumber skips leading zeros, so runs are compared by their significant
                // digits: fewer digits means smaller, and equal lengths compare digit by digit.
                // When the values match, the run with more leading zeros sorts first. For 007
                // against 7, the raw lengths are 3 and 1, so 007 comes first.
                int startIdx1 = currentIdx1, startIdx2 = currentIdx2;
                int endIdx1 = currentIdx1, endIdx2 = currentIdx2;

                ScanNumber(str1, currentIdx1, ref startIdx1, ref endIdx1);
                ScanNumber(str2, currentIdx2, ref startIdx2, ref endIdx2);

                int temCidx1 = currentIdx1;
                currentIdx1 = endIdx1 - 1;

                int tmpCidx2 = currentIdx2;
                currentIdx2 = endIdx2 - 1;

                int len1 = endIdx1 - startIdx1;
                int len2 = endIdx2 - startIdx2;

                if (len1 < len2) return -1;
                if (len1 > len2) return 1;

                for (int i = startIdx1, j = startIdx2; i <= currentIdx1; i++, j++)
                {
                    int result = str1[i].CompareTo(str2[j]);
                    if (0 != result) return result;
                }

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
                // startIdx moves past each leading 0 and endIdx ends one past the last digit. For
                // example, the run 0042 at index 0 gives startIdx 2 and endIdx 4, and an all-zero
                // run ends with the two equal. The loop breaks at the string's end because
                // char.IsDigit throws at an index equal to the length.
                startIdx = currentIdx;
                endIdx = currentIdx;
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

                    if (endIdx >= str.Length) break;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }
        #endregion

        public static String GetCurrentDirName(String strPath)
        {
            try
            {
                // Returns the last non-empty segment between backslashes, so C:\Data\Logs\ gives
                // Logs. Segment 0 is never returned, so C:\ or text with no backslash gives an
                // empty string. Null input also gives an empty string, after its exception is
                // logged.
                var arrTemp = strPath.Split('\\');
                for (var i = arrTemp.Length - 1; i > 0; i--)
                {
                    if (!String.IsNullOrEmpty(arrTemp[i]))
                    {
                        return arrTemp[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return String.Empty;
        }
    }
}
