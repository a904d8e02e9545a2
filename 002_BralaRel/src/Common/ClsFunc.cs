/*
 * Static helper methods for a Windows desktop client that mixes WinForms and WPF. The helpers
 * cover several jobs: dispatching delegates onto UI threads, finding serial ports and forms,
 * starting, checking, closing and killing external processes by full path, probing a named mutex,
 * and writing a request INI before launching a companion executable from the startup folder. Other
 * helpers detect the OS version (a WMI query that falls back to Environment.OSVersion), turn ink
 * into a 128x64 1-bit BMP, sweep the tray, and compute an XOR checksum. More helpers mask card
 * numbers, time out TCP connects, place windows and check firmware against a downloaded XML list.
 * Shared input comes from ClsConfig, ClsDefine and App.g_clsPayData. Most methods catch their own
 * exceptions, log them through ClsLog and return false, null or an empty string instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using Microsoft.Win32;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Crypto.Paddings;
using BigInteger = System.Numerics.BigInteger;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Runtime;
using System.Xml;
using System.Security.AccessControl;
using System.ComponentModel;
using System.Threading;
using System.Security;
using System.Net.Sockets;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Security.Cryptography.X509Certificates;
using System.Security.Claims;
using System.Windows.Controls;
using BralaRel.Spec;
using BralaRel.Data;
using BralaRel.Define;
using TORLEVEXDonggle.Spec;
using TORLEVEXDonggle;

namespace BralaRel.Common
{
    /// <summary>
    /// Holds no fields of its own; every method works only on its arguments, on the static settings
    /// in ClsConfig and ClsDefine, on App.g_clsPayData, or on the operating system.
    /// </summary>
    public static class ClsFunc
    {

        /// <summary>  
        /// event냐 아니냐 구분용도  
        /// </summary>  
        /// <param name="ev"></param>  
        /// <param name="args"></param>  
        public static void GetHandler(System.Delegate ev, ref object[] args)
        {
            // A null multicast delegate means no subscribers, so nothing runs and args is left
            // untouched.
            if (ev != null)
            {
                // Each subscriber gets its own try block, so an exception from one handler does
                // not stop the handlers after it in the invocation list.
                foreach (Delegate del in ev.GetInvocationList())
                {
                    bool bChkInvok = false;
                    try
                    {
                        // A handler whose target is not an ISynchronizeInvoke (for example a plain
                        // object) makes this cast throw before any invoke. A static handler has a
                        // null target, which casts to null and falls through to the direct call.
                        ISynchronizeInvoke syncer = (ISynchronizeInvoke)del.Target;
                        if (syncer != null && syncer.InvokeRequired)
                        {
                            bChkInvok = true;
                            // BeginInvoke queues the call on the control's owning thread and
                            // returns at once, so the handler may run after GetHandler has
                            // returned; the same args array is handed to it.
                            syncer.BeginInvoke(del, args);
                        }
                        else
                        {
                            bChkInvok = true;
                            // When no marshalling is needed, the handler runs synchronously on the
                            // calling thread.
                            del.DynamicInvoke(args);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // The flag separates two kinds of failure. If the cast failed, nothing was
                        // invoked yet, so the handler is called directly here. If the handler
                        // itself threw, the flag is already true, so it is not called a second
                        // time and the exception is dropped.
                        if (!bChkInvok)
                        {
                            del.DynamicInvoke(args);
                        }
                    }
                }
            }
        }

        /// <summary>  
        /// 리소스에 있는 이미지 가져오기  
        /// </summary>  
        /// <param name="recName">리소스 파일 네임</param>  
        /// <param name="imgName">이미지 키값</param>  
        /// <returns></returns>  
        public static Bitmap GetResourceImage(string recName, string imgName)
        {
            // Resources are looked up in the assembly containing this code, not in the caller's
            // assembly.
            Assembly assem = Assembly.GetExecutingAssembly();
            // The resource base name is the assembly name plus "." plus recName; for an assembly
            // named App and recName "Images" the manager reads "App.Images".
            var recXMLImage = new ResourceManager(assem.GetName().Name + "." + recName, assem);
            // GetObject returns null for an unknown key. A missing resource set makes
            // ResourceManager throw, and nothing here catches that.
            var result = recXMLImage.GetObject(imgName);
            if (result != null)
            {
                // The cast throws InvalidCastException when the stored object is not a Bitmap.
                return (Bitmap)result;
            }
            return null;
        }

        /// <summary>
        /// 사용가능한 시리얼포트리스트얻기
        /// </summary>
        /// <returns></returns>
        public static SortedList GetSerialPortList()
        {
            // Each value under HARDWARE\DEVICEMAP\SERIALCOMM holds a port name as its data, so the
            // value data is read here rather than the value names.
            RegistryKey rk = null;
            RegistryKey subkey = null;
            // The key is the matched text such as "COM3" and the value is its number "3". A
            // SortedList orders keys as strings, so "COM10" sorts before "COM2".
            SortedList lists = new SortedList();
            try
            {
                rk = Registry.LocalMachine;
                subkey = rk.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM", false);

                if (subkey != null)
                {
                    // When the key is missing, as on a machine with no serial ports, the method
                    // returns an empty list instead of null.
                    string[] str = subkey.GetValueNames();
                    for (int i = 0; i <= str.Length - 1; i++)
                    {
                        Regex objRegEx = new Regex("COM(?<port>\\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        foreach (Match match in objRegEx.Matches(subkey.GetValue(str[i]).ToString()))
                        {
                            // The same port can appear under more than one device value; only the
                            // first occurrence is kept, because SortedList.Add throws on duplicate
                            // keys.
                            if (!lists.Contains(match.Value))
                            {
                                lists.Add(match.Value, match.Result("${port}"));
                            }
                        }
                    }
                }
            }
            finally
            {
                // Both handles are closed in finally, so they are released even when reading a
                // value throws. The exception itself still reaches the caller.
                if (rk != null)
                {
                    rk.Close();
                }
                if (subkey != null)
                {
                    subkey.Close();
                }
            }

            return lists;
        }

        /// <summary>
        /// 이름으로 화면 오브젝트 가져오기
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Form GetForm(string name)
        {
            // Returns the first open form whose Name matches exactly, with case counted, or null
            // when none does.
            Form fm = null;

            foreach (Form form in System.Windows.Forms.Application.OpenForms)
            {
                if (form.Name == name)
                {
                    fm = form;
                    break;
                }
            }

            return fm;
        }

        /// <summary>
        /// 생성한 화면 종료시키기
        /// </summary>
        /// <param name="name"></param>
        public static void DisposeForm(string name)
        {
            try
            {
                // Only the first form with this Name is disposed; other open forms with the same
                // Name stay open.
                Form form = GetForm(name);
                if (form != null)
                {
                    form.Dispose();
                    form = null;
                    // DoEvents pumps pending window messages so the disposed form's teardown is
                    // handled before the caller continues.
                    System.Windows.Forms.Application.DoEvents();
                }
                
            }
            catch (Exception ex)
            {
                // A failure is logged at TOAST level and not rethrown, so callers cannot tell
                // whether the form was closed.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary>
        /// 디버깅과 같이 파일을 지정하여 프로세스 실행
        /// </summary>
        /// <param name="pPath"></param>
        /// <param name="pArgs"></param>
        public static bool ProcessStart(string strProcFullPath, string strArgs = "", bool bAliveChk = false, bool bWaitExit = false)
        {
            // Returns true only after Start succeeds. A missing file, a running copy (when
            // bAliveChk is set) or any exception gives false.
            try
            {
                // File.Exists needs a full path that exists, so a bare program name that would be
                // found on PATH is rejected here.
                if (File.Exists(strProcFullPath))
                {
                    // With bAliveChk, ProcessCheck compares full paths, so a copy of the same exe
                    // started from another folder does not block the launch.
                    if (bAliveChk && ProcessCheck(strProcFullPath))
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, string.Format("[{0}] => 프로세스가 실행중입니다.", strProcFullPath));
                        return false;
                    }

                    Process p = new Process();
                    p.StartInfo.FileName = strProcFullPath;
                    // Arguments are passed through unchanged, so callers must quote values that
                    // contain spaces.
                    p.StartInfo.Arguments = strArgs;
                    p.Start();

                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("[{0}][{1}] => 프로세스를 실행합니다.", strProcFullPath, strArgs));

                    if (bWaitExit)
                    {
                        // With bWaitExit the calling thread blocks until the child exits; on a UI
                        // thread the window stops responding meanwhile.
                        p.WaitForExit();
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("[{0}] => 프로세스 실행이 종료되었습니다.", strProcFullPath));
                    }
                    return true;
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, string.Format("[{0}] => 실행파일이 존재하지 않습니다.", strProcFullPath));
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return false; ;
        }

        /// <summary>
        /// 프로세스 실행 중인지 여부 체크
        /// </summary>
        /// <param name="strProcFullPath"></param>
        /// <returns></returns>
        public static bool ProcessCheck(string strProcFullPath, bool bChkPath = true)
        {
            // Returns true as soon as one matching process is found, and false when none matches
            // or any step throws.
            try
            {
                Process[] openprocess;
                // Processes are found by file name without extension: for "C:\App\Tool.exe" every
                // process named "Tool" is a candidate.
                openprocess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strProcFullPath));

                if (openprocess != null)
                {
                    foreach (Process p in openprocess)
                    {
                        // With bChkPath the candidate's main module path must equal
                        // strProcFullPath exactly as strings, so a difference in letter case or a
                        // relative path gives no match.
                        if (bChkPath)
                        {
                            //실행 경로 확인
                            if (p.MainModule.FileName == strProcFullPath)
                            {
                                // Reading MainModule can throw for processes the caller may not
                                // inspect; the catch below then returns false, and the remaining
                                // candidates are never checked.
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스 실행상태 [{0}]", p.MainModule.FileName));
                                return true;
                            }
                            else
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스 실행경로 다름[{0}][{1}]", p.MainModule.FileName, strProcFullPath));
                            }
                        } else
                        {
                            // Without a path check, any process with the same name counts as
                            // running.
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스를 실행상태 [{0}]", p.MainModule.FileName));
                            return true;
                        }
                    }
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스 미실행상태 [{0}]", strProcFullPath));
                }
            }
            catch(System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// 프로세스 종료 시키기
        /// </summary>
        /// <param name="strProcFullPath"></param>
        public static void ProcessKill(string strProcFullPath, bool bChkPath = true)
        {
            // Kills every process with the same name, or only those at the same path when bChkPath
            // is set; failures are logged, not thrown.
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
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스를 종료합니다.[{0}]", p.MainModule.FileName));
                                // Kill ends the process without letting it save state.
                                // WaitForExit(3000) waits at most 3 seconds per process, and the
                                // loop continues whether or not it has exited.
                                p.Kill();
                                p.WaitForExit(3000);
                            }
                            else
                            {
                                // A same-name process from another folder is left running and only
                                // logged.
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스 실행경로 다름[{0}][{1}]", p.MainModule.FileName, strProcFullPath));
                            }
                        } else
                        {
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("프로세스를 종료합니다.[{0}]", p.MainModule.FileName));
                            p.Kill();
                            p.WaitForExit(3000);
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
                // An exception on one process, for example from reading MainModule, ends the loop,
                // so later matches are not killed.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary>
        /// 프로세스 종료 시키기
        /// </summary>
        /// <param name="strProcFullPath"></param>
        public static void PostProcessEndMsg(string strProcFullPath, bool bChkPath = true)
        {
            // Asks matching processes to close by posting WM_CLOSE to their windows instead of
            // killing them, and returns without waiting for them to exit.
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

                                // EnumThreadWindows calls the callback for each top-level window
                                // owned by the thread. Window handles are gathered from every
                                // thread of the process first, and messages are posted only after
                                // enumeration.
                                foreach (ProcessThread ProcessThread in p.Threads)
                                {
                                    //스레드 핸들 리스트에 추가하고, 핸들에대해 종료 메시지 WM_CLOSE 전송
                                    ClsWin32Api.EnumThreadWindows(ProcessThread.Id, ((hWnd, lParam) =>
                                    {
                                        // Returning true keeps the enumeration going, so every
                                        // window of the thread is collected.
                                        handles.Add(hWnd);
                                        return true;
                                    }), IntPtr.Zero);
                                }

                                //프로세스에 딸린 스레드 핸들 루프
                                foreach (IntPtr hdl in handles)
                                {
                                    //프로세스에 딸린 스레드 핸들에 종료 메시지 WM_CLOSE 전송
                                    ClsWin32Api.PostMessage(hdl, (int)ENUM_MESSAGE.WM_CLOSE, 0, 0);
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

                            // Same collection as the path-checked branch, but applied to every
                            // process with the same name.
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
                                ClsWin32Api.PostMessage(hdl, (int)ENUM_MESSAGE.WM_CLOSE, 0, 0);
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
                // A failure on one process ends the loop; processes not yet reached get no close
                // message.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary>
        /// 동일 프로세스 존재여부 체크
        /// false => 프로그램 이미 실행중
        /// </summary>
        /// <param name="param_s_mutex"></param>
        /// <returns></returns>
        public static bool CheckMutex(string param_s_mutex)
        {
            // Only probes the mutex name: if this call creates the mutex, it is released and
            // disposed at once, so the name is not held afterwards and a second call also returns
            // true.
            Mutex mutex = null;
            bool bOnlyResult = false;
            try
            {
                // initiallyOwned true with createdNew gives true only when no mutex of this name
                // existed. An existing mutex, owned by another running instance, gives false.
                mutex = new Mutex(true, param_s_mutex, out bOnlyResult);
            }
            catch
            {
                //프로그램 이미 실행중
                bOnlyResult = false;
            }
            finally
            {
                // Release happens only when this call created and owns the mutex. If the mutex
                // already existed, the handle is left to the garbage collector, because releasing
                // an unowned mutex would throw.
                if (mutex != null && bOnlyResult)
                {
                    mutex.ReleaseMutex();
                    mutex.Close();
                    mutex.Dispose();
                }
            }

            return bOnlyResult;
        }

        /// <summary>
        /// 장애접수 요청 파일(RallaRel 1001 이 읽는 INI)을 로그 폴더에 만들고 그 이름을 돌려준다.
        /// </summary>
        public static string SendMail_INIWrite(string strTitle, string strPeriod = "31")
        {
            // The file name is built from a fresh GUID's bytes through
            // ClsString.ByteArrayToHexString plus ".tmp", so repeated calls do not overwrite each
            // other's files.
            string sIniFile = string.Format("{0}.tmp", ClsString.ByteArrayToHexString(Guid.NewGuid().ToByteArray()));
            try
            {
                // The content is an INI with one [COMMON] section holding SUBJECT, TERM_ID and
                // PERIOD, with PERIOD defaulting to "31".
                StringBuilder sbIniText = new StringBuilder();
                sbIniText.AppendLine("[COMMON]");
                sbIniText.AppendLine(string.Format("SUBJECT=[{0}][{1}]한달 로그 - {2} 매장 ({3})", strTitle, ClsConfig.m_sAppVersion, ClsConfig.m_sShop_Name, ClsConfig.m_sTerm_Id));
                sbIniText.AppendLine(string.Format("TERM_ID={0}", ClsConfig.m_sTerm_Id));
                sbIniText.AppendLine(string.Format("PERIOD={0}", strPeriod));
                // The text is encoded as ks_c_5601-1987 so the Korean subject is written in that
                // code page. The file lives in ClsDefine.LOG_FILE_DIR, but only the bare name is
                // returned, so the reader must look in that folder.
                File.WriteAllBytes(string.Format("{0}\\{1}", ClsDefine.LOG_FILE_DIR, sIniFile), Encoding.GetEncoding("ks_c_5601-1987").GetBytes(sbIniText.ToString()));
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            // The name is returned even when writing failed, so a caller cannot tell from the
            // result alone that the file exists.
            return sIniFile;
        }

        /// <summary>
        /// 보안프로세스 호출
        /// </summary>
        /// <returns></returns>
        public static bool ExcuteSecureProcess(ClsEnum.ENUM_BATCH param_enum, string strTmpFileName = "")
        {
            // Launches the companion executable in ClsConfig.m_sAppStartupPath with "<socket port>
            // <batch text>" and, for LogSend, an optional temp file name appended as a third
            // argument.
            string strTitle = string.Empty;
            StringBuilder strbArg = new StringBuilder();

            try
            {
                // Restart example: with m_sSock_Port "9000" the argument is "9000 " followed by
                // ENUM_BATCH.Restart.ToEDesc().
                if (param_enum == ClsEnum.ENUM_BATCH.Restart)
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "프로그램 재시작 처리");
                    strTitle = "재시작";
                    strbArg.Append(ClsConfig.m_sSock_Port);
                    strbArg.Append(" ");
                    strbArg.Append(ClsEnum.ENUM_BATCH.Restart.ToEDesc());
                }
                else if (param_enum == ClsEnum.ENUM_BATCH.LogSend)
                {
                    // The mutex name is the executable name, an underscore and the LogSend
                    // description. CheckMutex returns false when that mutex already exists, which
                    // is read as a log send still in progress.
                    if (!CheckMutex(string.Format("{0}_{1}", "RallaRel", ClsEnum.ENUM_BATCH.LogSend.ToEDesc())))
                    {
                        // Answering yes (1) kills the running companion by full path and then
                        // starts a new one; any other answer ends the call with false and launches
                        // nothing.
                        if (ClsMassge.SendPopupYesNo("장애접수", "장애접수가 처리중입니다.\r\n종료하고 다시 전송하시겠습니까?") == 1)
                        {
                            ProcessKill(string.Format("{0}{1}.exe", ClsConfig.m_sAppStartupPath, "RallaRel"));
                        }
                        else
                        {
                            return false;
                        }
                    }
                    strTitle = "장애접수";
                    strbArg.Append(ClsConfig.m_sSock_Port);
                    strbArg.Append(" ");
                    strbArg.Append(ClsEnum.ENUM_BATCH.LogSend.ToEDesc());
                    // strTmpFileName is normally the name returned by SendMail_INIWrite; an empty
                    // value leaves only two arguments.
                    if (!string.IsNullOrEmpty(strTmpFileName))
                    {
                        strbArg.Append(" ");
                        strbArg.Append(strTmpFileName);
                    }
                }
                else
                {
                    // Batch kinds other than Restart and LogSend start nothing and return false.
                    return false;
                }

                // The path is the startup path followed directly by the file name, so
                // m_sAppStartupPath must end with a backslash. No alive check is requested, so a
                // second copy can be started.
                if (!ProcessStart(string.Format("{0}{1}.exe", ClsConfig.m_sAppStartupPath, "RallaRel"), strbArg.ToString()))
                {
                    ClsMassge.SendPopup(strTitle, "프로그램을 실행할 수 없습니다.");
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// 메모리 초기화
        /// </summary>
        public static void FlushMemory()
        {
            try
            {
                // Collect and then WaitForPendingFinalizers lets objects waiting on finalizers
                // run, so the managed heap is as small as it can be before the trim below.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Passing -1 for both sizes asks Windows to trim the working set, moving pages
                    // out of physical memory; they are paged back in when next touched.
                    ClsWin32Api.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary>
        /// OS버전 조회
        /// </summary>
        public static bool GetOSVersion(out string[] out_arr_osinfo)
        {
            // Fills [0] caption, [1] version text and [2] a four-digit OS code, with "0000"
            // meaning no known mapping.
            out_arr_osinfo = new string[3];
            try
            {
                // ManagementObjectSearcher 쿼리문 윈도우 2008에서 안되는 문제로 환경변수ㅗ 사용으로 처리
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                if (searcher != null)
                {
                    foreach (ManagementObject os_info in searcher.Get())
                    {
                        out_arr_osinfo[0] = os_info["Caption"] as string;
                        out_arr_osinfo[1] = os_info["Version"] as string; //6.1.7601
                        out_arr_osinfo[2] = "0000";
                        if (!string.IsNullOrEmpty(out_arr_osinfo[1]))
                        {
                            string[] str_mj_mi = out_arr_osinfo[1].Split('.');
                            // A version string with fewer than two parts keeps code "0000".
                            if (str_mj_mi.Length >= 2)
                            {
                                string sMj = str_mj_mi[0];
                                string sMi = str_mj_mi[1];
                                //3.0.0.0,4.0.0.0,4.1.1,4.2.2       98, 2000, XP 배제
                                if (sMj == "4" || sMj == "5")       //2000, XP
                                {
                                    out_arr_osinfo[2] = "0001"; //VISTA전 배제
                                }
                                else if (sMj == "6")
                                {
                                    if (sMi == "0")                 //VISTA
                                    {
                                        out_arr_osinfo[2] = "0003";
                                    }
                                    else if (sMi == "1")            //7
                                    {
                                        out_arr_osinfo[2] = "0004";
                                    }
                                    else if (sMi == "2")            //8
                                    {
                                        out_arr_osinfo[2] = "0005";
                                    }
                                    else if (sMi == "3")            //8.1
                                    {
                                        out_arr_osinfo[2] = "0006";
                                    }
                                }
                                else if (sMj == "10" && sMi == "0")     //10
                                {
                                    out_arr_osinfo[2] = "0007";
                                }
                            }
                        }
                        // Only the first operating system object is read; the method returns true
                        // from inside the loop.
                        return true;
                    }
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, "ManagementObjectSearcher 호출실패!!");
                }
            }
            catch (System.PlatformNotSupportedException ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            // Reached after an exception or when the query yields no objects; the
            // environment-based lookup then replaces the whole output array.
            return GetOSVersionEnv(out out_arr_osinfo);
        }

        /// <summary>
        /// OS환경변수 로부터 OS버전 조회
        /// </summary>
        public static bool GetOSVersionEnv(out string[] out_arr_osinfo)
        {
            // Works from Environment.OSVersion alone. For an unmapped NT version, [0] and [2] stay
            // null; non-NT platforms get "Unknown" and "0000".
            out_arr_osinfo = new string[3];
            try
            {
                // ManagementObjectSearcher 쿼리문 윈도우 2008에서 안되는 문제로 환경변수로 사용으로 처리
                OperatingSystem os = Environment.OSVersion;
                // Example: version 6.1 build 7601 becomes "6.1.7601". The numbers Windows reports
                // here depend on the application manifest: without one that declares support for
                // newer Windows, Windows 8.1 and later report 6.2.
                out_arr_osinfo[1] = string.Format("{0}.{1}.{2}", os.Version.Major, os.Version.Minor, os.Version.Build);
                if (os.Platform == PlatformID.Win32NT)
                {
                    if (os.Version.Major == 4)
                    {
                        if (os.Version.Minor == 0)
                        {
                            out_arr_osinfo[0] = "Windows NT 4.0";
                            out_arr_osinfo[2] = "0001";
                        }
                    }
                    else if (os.Version.Major == 5)
                    {
                        if (os.Version.Minor == 0)
                        {
                            out_arr_osinfo[0] = "Windows 2000";
                            out_arr_osinfo[2] = "0001";
                        }
                        else if (os.Version.Minor == 1)
                        {
                            out_arr_osinfo[0] = "Windows XP";
                            out_arr_osinfo[2] = "0001";
                        }
                        else if (os.Version.Minor == 2)
                        {
                            out_arr_osinfo[0] = "Windows 2003";
                            out_arr_osinfo[2] = "0001";
                        }
                    }
                    else if (os.Version.Major == 6)
                    {
                        if (os.Version.Minor == 0)
                        {
                            out_arr_osinfo[0] = "Windows Vista";
                            out_arr_osinfo[2] = "0003";
                        }
                        else if (os.Version.Minor == 1)
                        {
                            out_arr_osinfo[0] = "Windows 7";
                            out_arr_osinfo[2] = "0004";
                        }
                        else if (os.Version.Minor == 2)
                        {
                            out_arr_osinfo[0] = "Windows 8";
                            out_arr_osinfo[2] = "0005";
                        }
                        else if (os.Version.Minor == 3)
                        {
                            out_arr_osinfo[0] = "Windows 8.1";
                            out_arr_osinfo[2] = "0006";
                        }
                    }
                    else if (os.Version.Major == 10)
                    {
                        if (os.Version.Minor == 0)
                        {
                            out_arr_osinfo[0] = "Windows 10";
                            out_arr_osinfo[2] = "0005";
                        }
                    }
                }
                else
                {
                    out_arr_osinfo[0] = "Unknown";
                    out_arr_osinfo[2] = "0000";
                }
                // Returns true whenever no exception occurs, even when no caption was set.
                return true;
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// window xp 여부
        /// </summary>
        /// <returns></returns>
        public static string GetUserPath(bool bWindowXP = false)
        {
            // Both branches start from the C: drive; the XP flag gives "C:\" directly.
            string strAppPath = "C:\\";
            if (bWindowXP)
            {
                strAppPath = "C:\\";
            }
            else
            {
                // Example: identity "PC01\clerk" splits on the backslash and keeps the last part,
                // giving "C:\Users\clerk\". An identity without a backslash is used as it is.
                string strUserId = WindowsIdentity.GetCurrent().Name;
                if (strUserId.Split('\\').Length > 1)
                {
                    strUserId = strUserId.Split('\\')[(strUserId.Split('\\').Length - 1)];
                }
                strAppPath = "C:\\Users\\" + strUserId + "\\";
            }
            return strAppPath;
        }

        /// <summary>
        /// random필체데이타 파일생성
        /// </summary>
        /// <param name="inkCanvas1"></param>
        /// <returns></returns>
        public static bool RanderToSaveFile(InkCanvas param_InkCanvas, string param_s_dstfile)
        {
            // Renders the ink canvas at its current RenderSize into a 96-DPI bitmap and saves it
            // as JPEG, overwriting any existing file.
            bool bRes = false;
            try
            {
                // The width and height are truncated to whole pixels. A canvas that has not been
                // laid out yet has size 0, which makes this constructor throw, and the method then
                // returns false.
                RenderTargetBitmap rtb = new RenderTargetBitmap((Int32)param_InkCanvas.RenderSize.Width, (Int32)param_InkCanvas.RenderSize.Height, 96d, 96d, PixelFormats.Default);
                rtb.Render(param_InkCanvas);

                // FileShare.None keeps other readers out until the encoder has finished writing.
                using (Stream s = new FileStream(param_s_dstfile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    JpegBitmapEncoder jpeg = new JpegBitmapEncoder();
                    jpeg.Frames.Add(BitmapFrame.Create(rtb));

                    jpeg.Save(s);
                }
                bRes = true;
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return bRes;
        }

        /// <summary>
        /// 서명사이즈 리사이즈
        /// </summary>
        /// <param name="param_s_srcfile"></param>
        /// <returns></returns>
        public static bool ResizeSignFile(string param_s_srcfile, string param_s_dstfile)
        {
            // Turns an image file into a 128x64, 1-bit BMP: scale with ToBitCut, threshold with
            // To1Bitmap, then save.
            bool bRes = false;
            try
            {
                Bitmap src = new Bitmap(param_s_srcfile);
                Bitmap dst = ClsFunc.ToBitCut(src);
                // The source is disposed before the output is saved, which releases the lock GDI+
                // keeps on a file that a Bitmap was loaded from, so the source and destination can
                // be the same path.
                src.Dispose();

                // If ToBitCut returned null, To1Bitmap fails inside and returns null, and the Save
                // call then throws into the catch below, giving false.
                Bitmap bitmap = To1Bitmap(dst);
                dst.Dispose();

                bitmap.Save(param_s_dstfile, System.Drawing.Imaging.ImageFormat.Bmp);
                bitmap.Dispose();

                bRes = true;
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return bRes;
        }

        /// <summary>
        /// 파일 리사이즈
        /// 1bit깊이 변경
        /// </summary>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static Bitmap To1Bitmap(Bitmap bit)
        {
            // Thresholds each pixel into a new 1-bit image. The source must use 4 bytes per pixel
            // in B, G, R, A order, as the 32-bpp bitmap from ToBitCut does.
            try
            {
                System.Drawing.Imaging.BitmapData bmd = bit.LockBits(new Rectangle(0, 0, (int)bit.Width, (int)bit.Height),
                 System.Drawing.Imaging.ImageLockMode.ReadOnly, bit.PixelFormat);
                // A new 1-bpp bitmap starts with every bit at 0, so only pixels that pass the test
                // are written; all others keep index 0.
                Bitmap dest = new Bitmap((int)bit.Width, (int)bit.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                System.Drawing.Imaging.BitmapData bmdNew = dest.LockBits(new Rectangle(0, 0, dest.Width, dest.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                for (int h = 0; h < bit.Height; h++)
                {
                    for (int w = 0; w < bit.Width; w++)
                    {
                        // The byte offset is row times stride plus 4 bytes per column; for
                        // example, row 2, column 3 with stride 512 gives 1024 + 12 = 1036.
                        int s = h * bmd.Stride + w * 4;
                        // The bytes at offsets +2, +1 and +0 are red, green and blue; alpha at +3
                        // is ignored.
                        System.Drawing.Color clr = System.Drawing.Color.FromArgb(System.Runtime.InteropServices.Marshal.ReadByte(bmd.Scan0, s + 2), System.Runtime.InteropServices.Marshal.ReadByte(bmd.Scan0, s + 1), System.Runtime.InteropServices.Marshal.ReadByte(bmd.Scan0, s));
                        {
                            // GetBrightness is (max + min) / 2 of the RGB channels scaled to 0..1.
                            // Gray 128 gives about 0.502 and sets the bit; gray 127 gives about
                            // 0.498 and leaves it clear.
                            if (clr.GetBrightness() > 0.5f)
                                SetIndexedPixel(w, h, bmdNew, true);
                        }
                    }
                }
                // Both bitmaps are unlocked only on success; after an exception they stay locked
                // and null is returned.
                dest.UnlockBits(bmdNew);
                bit.UnlockBits(bmd);
                return dest;
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// 픽셀값 변경
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="bmd"></param>
        /// <param name="pixel"></param>
        public static void SetIndexedPixel(int x, int y, System.Drawing.Imaging.BitmapData bmd, bool pixel)
        {
            try
            {
                // Eight pixels share a byte, most significant bit first. Example: x 10, y 2,
                // stride 16 gives byte 2*16 + (10 >> 3) = 33.
                int index = y * bmd.Stride + (x >> 3);
                byte p = System.Runtime.InteropServices.Marshal.ReadByte(bmd.Scan0, index);
                // For x 10, x & 7 is 2, so the mask is 0x80 >> 2 = 0x20.
                byte mask = System.Convert.ToByte(0x80 >> (x & 0x7));
                // Setting ORs the mask in; clearing ANDs with the inverted mask, 0xDF in the
                // example, so the other seven pixels in the byte keep their values.
                if (pixel)
                    p = System.Convert.ToByte(p | mask);
                else
                    p = System.Convert.ToByte(p & System.Convert.ToByte(mask ^ 0xff));
                System.Runtime.InteropServices.Marshal.WriteByte(bmd.Scan0, index, p);
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary>
        /// 이미지 사이즈 재설정
        /// </summary>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static Bitmap ToBitCut(Bitmap bit)
        {
            try
            {
                System.Drawing.Bitmap org_bitmap = bit;
                // The output is always 128x64 regardless of the source's aspect ratio, so the
                // image is stretched to fit.
                System.Drawing.Bitmap new_bitmap = new System.Drawing.Bitmap(128, 64);
                System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(new_bitmap);
                gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // Bicubic interpolation blends neighbouring pixels, giving grey edges that
                // To1Bitmap's 0.5 threshold later turns into black or white.
                gfx.DrawImage(org_bitmap, new System.Drawing.Rectangle(0, 0, 128, 64));
                gfx.Dispose();
                // The source bitmap is not disposed here; the caller still owns it.
                return new_bitmap;
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// 트레이 정리
        /// </summary>
        /// <param name="windowHandle"></param>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            // Moves a simulated mouse across the tray toolbar so that it hit-tests every icon and
            // drops those whose owning process is gone.
            ClsWin32Api.RECT rect;
            ClsWin32Api.GetClientRect(windowHandle, out rect);

            // The grid step is 5 pixels in each direction. lParam packs y into the high word and x
            // into the low word: x 10, y 5 gives (5 << 16) + 10 = 327690.
            for (var x = 0; x < rect.right; x += 5)
                for (var y = 0; y < rect.bottom; y += 5)
                    ClsWin32Api.SendMessage(windowHandle, ClsWin32Api.WM_MOUSEMOVE, 0, (y << 16) + x);
        }

        /// <summary>
        /// 트레이 정리(정상종료시 호출)
        /// </summary>
        public static void RefreshTrayArea()
        {
            // Walks the taskbar window chain Shell_TrayWnd, TrayNotifyWnd, SysPager to reach the
            // notification toolbar captioned "Notification Area".
            IntPtr systemTrayContainerHandle = ClsWin32Api.FindWindowEx(ClsWin32Api.FindWindowEx(ClsWin32Api.FindWindow("Shell_TrayWnd", null), IntPtr.Zero, "TrayNotifyWnd", null), IntPtr.Zero, "SysPager", null), systemTrayHandle = ClsWin32Api.FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "ToolbarWindow32", "Notification Area");

            // When that caption is not found, the alternative caption is tried instead, and the
            // overflow window's toolbar is swept as well.
            if (systemTrayHandle == IntPtr.Zero)
            {
                systemTrayHandle = ClsWin32Api.FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "ToolbarWindow3211", "User Promoted Notification Area");
                RefreshTrayArea(ClsWin32Api.FindWindowEx(ClsWin32Api.FindWindow("NotifyIconOverflowWindow", null), IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area"));
            }

            // The toolbar handle found above is swept in both cases; a zero handle gives an empty
            // client rectangle and no messages.
            RefreshTrayArea(systemTrayHandle);
        }

        /// <summary>
        /// LRC 데이터 체크섬
        /// </summary>
        /// <returns> byte obect </returns>
        public static byte GetLRC(byte[] bArray, int start, int end)
        {
            // XOR of the bytes from start to end, both inclusive. Example: 0x02, 0x31, 0x03 gives
            // 0x02 ^ 0x31 = 0x33, then 0x33 ^ 0x03 = 0x30. When end is less than start the result
            // is 0; end must be a valid index.
            byte chkSum = 0x00;
            for (int i = start; i <= end; i++)
            {
                chkSum ^= bArray[i];
            }

            return chkSum;
        }

        /// <summary>
        /// 카드번호 마스킹
        /// </summary>
        /// <param name="s_cdno"></param>
        /// <returns></returns>
        public static string GetMaskingCdno(string param_s_cdno, bool param_b_ChkMask = true)
        {
            // The first 8 units stay visible; input shorter than 8 is returned unchanged.
            int nPlain = 8;
            string strTemp = param_s_cdno;
            try
            {
                // A null input throws here, and the catch returns the null unchanged.
                if (strTemp.Length < nPlain)
                {
                    return strTemp;
                }

                if (param_b_ChkMask)
                {
                    // With the check on, masking happens only when the input already contains '*';
                    // an all-digit number comes back unmasked.
                    if (param_s_cdno.IndexOf('*') >= 0)
                    {
                        // The result keeps whatever ClsString.SubStringB returns for the first 8
                        // units and pads it with '*' up to ClsString.GetByteSize of the input. For
                        // a 16-digit ASCII number "1234567812345678" that reads as
                        // "12345678********".
                        strTemp = ClsString.SubStringB(param_s_cdno, 0, nPlain, false).PadRight(ClsString.GetByteSize(param_s_cdno), '*');
                    }
                }
                else
                {
                    // With the check off, the same masking is applied to any input of 8 or more.
                    strTemp = ClsString.SubStringB(param_s_cdno, 0, nPlain, false).PadRight(ClsString.GetByteSize(param_s_cdno), '*');
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return strTemp;
        }

        /// <summary>
        /// n초 연결 체크
        /// </summary>
        public static bool ConnetTimeout(TcpClient p_cls_client, string param_s_conn, int param_n_port, int param_n_time = 3)
        {
            // Connects the caller's TcpClient, waiting at most param_n_time seconds (3 by
            // default). A timeout closes that client, so the caller cannot reuse it.
            TcpClient tmpClient = p_cls_client;
            IAsyncResult result = null;
            WaitHandle wait = null;
            try
            {
                // 소켓 대상
                if (!ClsString.CheckNumber(param_s_conn.Replace(".", "")))
                {
                    IPHostEntry Host = Dns.GetHostEntry(param_s_conn);
                    // Only the first resolved address is tried; other addresses of the host are
                    // ignored.
                    result = tmpClient.BeginConnect(Host.AddressList[0], param_n_port, null, null);
                }
                else
                {
                    result = tmpClient.BeginConnect(param_s_conn, param_n_port, null, null);
                }

                wait = result.AsyncWaitHandle;

                // If the wait ends without a result, the connect is abandoned: Close cancels the
                // pending attempt and false is returned.
                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(param_n_time), false))
                {
                    tmpClient.Close();
                    return false;
                }

                // EndConnect rethrows a refused or failed connection, which the catch turns into
                // false with the host and port logged.
                tmpClient.EndConnect(result);
                return true;
            }

            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, string.Format("{0}:{1} => {2}", param_s_conn, param_n_port, ex.ToString()));
                return false;
            }
            finally
            {
                // The wait handle is closed whether the connect succeeded, timed out or threw.
                if (wait != null)
                {
                    wait.Close();
                }
            }
        }

        /// <summary>
        /// Mac어드레스 Lrc조회
        /// </summary>
        /// <returns></returns>
        public static string GetMACAddressLRC()
        {
            // Returns the first network interface's physical address as hex text, followed by a
            // two-digit XOR checksum of the C: drive's volume serial as hex text.
            string strResult = string.Empty;
            try
            {
                // Uses the first entry in the order GetAllNetworkInterfaces returns. With no
                // interfaces the indexing throws, and the catch leaves the result empty.
                strResult = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();

                string sVolumeName = @"C:\";
                uint serialNumber = 0;
                uint maxComponentLen = 0, flags = 0;
                StringBuilder fileSystemName = new System.Text.StringBuilder(256);
                StringBuilder volumeName = new System.Text.StringBuilder(256);

                string sHDDSerial = string.Empty;
                // A zero return means the volume query failed; the serial part is then empty, its
                // checksum is 0, and the suffix is "00".
                if (ClsWin32Api.GetVolumeInformation(sVolumeName, fileSystemName, (UInt32)fileSystemName.Capacity, ref serialNumber, ref maxComponentLen, ref flags, volumeName, (UInt32)volumeName.Capacity) == 0)
                {
                    sHDDSerial = "";
                }
                else
                {
                    // The serial is written in upper-case hex without leading zeros, for example
                    // 0x1A2B as "1A2B".
                    sHDDSerial = string.Format("{0:X}", serialNumber);
                }

                // 널테입불가값  x00 ~ x1F
                byte[] bnameArr = ClsString.GetEucKrB(sHDDSerial);
                // For ASCII text "1A2B" the bytes 0x31, 0x41, 0x32, 0x42 XOR to 0x00.
                byte lrc = ClsFunc.GetLRC(bnameArr, 0, bnameArr.Length - 1);
                // PadLeft keeps the suffix at two digits: 0x0A formats as "A" and becomes "0A".
                strResult += string.Format("{0:X}", lrc).PadLeft(2, '0');
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return strResult;
        }

        /// <summary>
        /// Byte[] 메모리 정리
        /// </summary>
        /// <param name="param_c_bytes"></param>
        /// <param name="param_n_Len"></param>
        public static void ClearMemory(byte[] param_c_bytes, int param_n_Len)
        {
            // Overwrites the first param_n_Len bytes with 0, then 0xFF, then 0, so each ends at 0.
            // A length larger than the array throws IndexOutOfRangeException.
            for (int i = 0; i < param_n_Len; i++)
            {
                param_c_bytes[i] = 0;
                param_c_bytes[i] = 0xFF;
                param_c_bytes[i] = 0;
            }
        }

        /// <summary>
        /// String 메모리 정리
        /// </summary>
        /// <param name="rfstr"></param>
        public static void ClearString(ref string param_s_str)
        {
            // Assigns three values in turn to the caller's variable, ending with string.Empty;
            // only the caller's reference changes, not the old string object.
            Random rnd = new Random();
            string[] arr_s_clear = { ClsString.Nvl(rnd.Next(1, 999999), "999999"), "**********", "" };

            for (int i = 0; i < arr_s_clear.Length; i++)
            {
                param_s_str = arr_s_clear[i];
            }
        }

        /// <summary>
        /// Window 활성화시키기
        /// </summary>
        /// <param name="param_window"></param>
        public static void SetWindowShow(Window param_window)
        {
            // Changes only the window's opacity; the window is not reopened or activated, and its
            // Visibility is untouched.
            param_window.Opacity = (double)100;
        }


        /// <summary>
        /// 윈도우 위치지정
        /// </summary>
        /// <param name="param_window"></param>
        /// <param name="param_screen"></param>
        public static void SetWindowScreen(Window param_window, System.Windows.Forms.Screen param_screen)
        {
            // Centers the window on the given screen's working area; a null screen leaves the
            // position unchanged.
            try
            {
                if (param_screen != null)
                {
                    param_window.WindowStartupLocation = WindowStartupLocation.Manual;
                    // Example: a secondary working area at Left 1920, 1920 wide and 1040 high,
                    // with an 800x600 window, gives Left (1920 - 800) / 2 + 1920 = 2480.
                    param_window.Left = ((param_screen.WorkingArea.Width - param_window.Width) / 2) + param_screen.WorkingArea.Left;
                    // Top uses the working area's height alone without adding its Top offset,
                    // giving 220 in the example. The window's Width and Height must be set, and
                    // Screen pixels equal WPF units only at 96 DPI.
                    param_window.Top = (param_screen.WorkingArea.Height - param_window.Height) / 2;
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
        }

        /// <summary>
        /// 듀얼모니터 조회
        /// P : Primary,  S : Secondary
        /// </summary>
        /// <returns></returns>
        public static System.Windows.Forms.Screen GetWindowScreen(string param_s_flag)
        {
            // The flag is case-insensitive; anything other than P or S returns null without
            // looking at screens.
            if (string.IsNullOrEmpty(param_s_flag)) return null;
            param_s_flag = param_s_flag.ToUpper();
            if (param_s_flag != "P" && param_s_flag != "S") return null;
            try
            {
                foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                {
                    // S returns the first non-primary screen in AllScreens order; on a
                    // single-monitor system it returns null.
                    if (screen.Primary && param_s_flag == "P")
                    {
                        return screen;
                    }
                    else if (!screen.Primary && param_s_flag == "S")
                    {
                        return screen;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Window 비활성화시키기
        /// </summary>
        /// <param name="param_window"></param>
        public static void SetWindowHide(Window param_window)
        {
            // Sets opacity to zero; the window stays open.
            param_window.Opacity = (double)0;
        }

        /// <summary>
        /// 현재 TCP포트사용중인지 여부 체크
        /// false -> 사용중    true -> 미사용중
        /// </summary>
        /// <param name="tcpPort"></param>
        /// <returns></returns>
        public static bool IsTcpPortAvailable(int tcpPort)
        {
            // Returns false only when a TCP listener on any local address uses the port.
            // Established connections and UDP are not checked, and an exception gives true.
            try
            {
                foreach (IPEndPoint listenEndPoint in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
                {
                    if (listenEndPoint.Port == tcpPort)
                        return false;
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// 포커스된 프로세스 IME 상태체크
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="dw1"></param>
        /// <param name="dw2"></param>
        /// <returns></returns>
        public static void Get_IME_Status(IntPtr hWnd, out int dw1, out int dw2)
        {
            // Reads the IME context of the given window; dw1 receives the conversion mode and dw2
            // the sentence mode.
            IntPtr ipImmContext = ClsWin32Api.ImmGetContext(hWnd);
            ClsWin32Api.ImmGetConversionStatus(ipImmContext, out dw1, out dw2);
        }

        /// <summary>
        /// 포커스된 프로세스 IME 상태변경
        /// </summary>
        /// <param name="_hWND1"></param>
        /// <param name="IME_MODE"></param>
        /// <returns></returns>
        public static void Set_IME_Status(IntPtr hWnd, int dw1, int dw2)
        {
            // Writes the two modes, usually values read earlier by Get_IME_Status, back to the
            // window's IME context.
            IntPtr ipImmContext = ClsWin32Api.ImmGetContext(hWnd);
            ClsWin32Api.ImmSetConversionStatus(ipImmContext, dw1, dw2);
        }

        /// <summary>
        /// 현재 디렉토리명 가져오는 함수(C:\text -> text)
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetCurrentDirName(string strPath)
        {
            // Returns the last non-empty segment: "C:\text\" splits into "C:", "text", "" and
            // gives "text".
            try
            {
                string[] arrPath = strPath.Split('\\');
                // Index 0 is never examined, so "C:\" and a plain "text" both return string.Empty.
                for (int i = arrPath.Length - 1; i > 0; i--)
                {
                    if (!string.IsNullOrEmpty(arrPath[i]))
                    {
                        return arrPath[i];
                    }
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// 외부인터넷망 아이피 가져오기
        /// http://checkip.dyndns.org/
        /// </summary>
        /// <param name="param_n_timeout"></param>
        /// <returns></returns>
        public static string GetMyIP_External(int param_n_timeout = 3)
        {
            // Downloads the lookup page with a timeout of param_n_timeout seconds and returns the
            // text between its body tags, or empty on failure.
            string strResult = string.Empty;
            try
            {
                string url = @"http://checkip.dyndns.org/";
                TimeoutWebClient cTimeOutWebClient = new TimeoutWebClient(param_n_timeout * 1000);
                string sLocalIP = cTimeOutWebClient.DownloadString(url);

                // IndexOf returns -1 when "<body>" is missing, making beginPos 5; the length check
                // below then normally rejects the result.
                int beginPos = sLocalIP.IndexOf("<body>") + 6;
                int endPos = sLocalIP.IndexOf("</body>") - beginPos;

                // Only lengths from 1 to 255 are accepted. The whole body text is returned,
                // including any label around the address.
                if (endPos > 0 && endPos < 256)
                {
                    strResult = ClsString.SubStringB(sLocalIP, beginPos, endPos, false);
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return strResult;
        }

        /// <summary>
        /// 웹클라이언트 타임아웃 기능 추가
        /// </summary>
        private class TimeoutWebClient : WebClient
        {
            /// <summary>
            /// Timeout in milliseconds, applied to each request this client creates.
            /// </summary>
            int nTimeout;
            public TimeoutWebClient(int param_n_timeout)
            {
                nTimeout = param_n_timeout;
            }

            /// <summary>
            /// WebClient has no timeout property of its own, so the value is set on each WebRequest
            /// as it is created.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest webRequest = base.GetWebRequest(address);
                webRequest.Timeout = nTimeout;
                return webRequest;
            }
        }

        /// <summary>
        /// 해당 경로로 파일 생성되는지 체크(트림, 파일존재여부 상관없음, 파일만생성되는지만 체크)
        /// </summary>
        /// <param name="param_s_FilaPath"></param>
        /// <returns></returns>
        public static bool CheckFileCreate(string param_s_FilaPath)
        {
            // Returns true only when a file can be created at the trimmed path and then deleted.
            // An existing file at that path is truncated and removed.
            bool bRes = false;
            try
            {
                param_s_FilaPath = param_s_FilaPath.Trim();
                // A blank path gives false without touching the disk.
                if (param_s_FilaPath.Length > 0)
                {
                    using (var fs = new FileStream(param_s_FilaPath, FileMode.Create))
                    {
                        fs.Write(new byte[0], 0, 0);
                        fs.Close();
                    }
                    File.Delete(param_s_FilaPath);
                    bRes = true;
                }
            }
            catch(System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            return bRes;
        }

        /// <summary>
        /// 펌웨어 자동 업데이트
        /// </summary>
        public static void Firm_Update_Proc(Setting p_cls_setting, ClsSerial p_cls_serial)
        {
            // 시스템 설치 펌웨어 리스트 가져오기
            ClsMassge.SendProcMsg("펌웨어 정보를 조회중입니다.\r\n잠시만 기다려주세요", 10);
            // Clears the shared payment data and attaches the serial port before the IC init
            // message is sent, because the result code read below is taken from the same object.
            App.g_clsPayData.Init();
            App.g_clsPayData.Cls_Res_Serial = p_cls_serial;
            ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_IC_INIT, 5);
            // Any result code other than "00" stops the update with a popup showing the code and
            // message.
            if (App.g_clsPayData.ResCd != "00")
            {
                ClsMassge.SendPopup("펌웨어 업데이트", string.Format("펌웨어 정보를 조회하는데 실패하였습니다.\r\n[({0}) {1}]", App.g_clsPayData.ResCd, App.g_clsPayData.ResMsg));
                return;
            }
            // The firmware list is fetched with a 3-second timeout; 1 starts an update, 0 means
            // unsupported, and -1 means the list could not be read.
            int nRes = ClsFunc.CheckFirmSevice(p_cls_serial, 3);
            ClsMassge.EndProcMsg();
            if (nRes == 1)
            {
                // 펌웨어 업데이트
                p_cls_setting.Topmost = false;
                // Topmost is turned off first so the launched updater window can appear above this
                // settings window. The updater is started from a fixed folder with fixed arguments
                // plus "COM" and the serial port number.
                if (File.Exists("C:\\TORLEVEX_FWUpdate\\TORLEVEX_FWUpdatePatch.exe"))
                {
                    ClsFunc.ProcessStart(string.Format("{0}", "C:\\TORLEVEX_FWUpdate\\TORLEVEX_FWUpdatePatch.exe"), string.Format("{0} {1} COM{2} {3}", "0.0.0.0", "M", p_cls_serial.PortNum, "VCAT"));
                }
                else
                {
                    // Answering yes (1) launches the companion executable with the socket port,
                    // 2000, the setup download address and E, asking it to download the updater
                    // setup.
                    if (ClsMassge.SendPopupYesNo("펌웨어 업데이트", "원클릭 펌웨어 업데이트 프로그램이\r\n설치되어 있지 않습니다.\r\n다운로드 후 설치하시겠습니까?") == 1)
                    {
                        if (!ClsFunc.ProcessStart(string.Format("{0}{1}.exe", ClsConfig.m_sAppStartupPath, "RallaRel"), string.Format("{0} 2000 {1} E", ClsConfig.m_sSock_Port, "http://cdn.vendor.example/offline/FWUpdate/Setup/TORLEVEX_FWUpdateSetup.exe"), false))
                        {
                            ClsMassge.SendPopup("펌웨어 업데이트", "프로그램을 실행할 수 없습니다.");
                        }
                    }
                }
            }
            else if (nRes == 0)
            {
                ClsMassge.SendPopup("펌웨어 업데이트", "원클릭 펌웨어 업데이트 프로그램에서\r\n 지원하고 있지 않는 펌웨어입니다.");
            }
            else
            {
                ClsMassge.SendPopup("펌웨어 업데이트", "펌웨어 정보조회에 실패하였습니다.\r\n[CDN 서버접속 실패]");
            }
        }

        /// <summary>
        /// CDN 펌웨어 정보조회
        /// 1 : 업데이트 프로그램 시작, 0: 지원하고 있지 않는 펌웨어, -1: CDN 서버접속 실패
        /// </summary>
        /// <param name="p_cls_serial"></param>
        /// <returns></returns>
        public static int CheckFirmSevice(ClsSerial p_cls_serial, int nTimeOut)
        {
            // Returns 1 or 0 from the first list entry whose Name matches the device's software
            // name, 0 when no entry matches or p_cls_serial is null, and -1 on any exception.
            string strUrl;
            XmlDocument xmlDoc = new XmlDocument();
            // A null XmlResolver stops the parser from fetching external DTDs or entities named in
            // the downloaded list.
            xmlDoc.XmlResolver = null;
            // ClsDefine.IsTestPay chooses between the test and the real firmware list.
            if (ClsDefine.IsTestPay())
            {
                strUrl = "http://cdn.vendor.example/offline/Firmware/Test/FWService_List.xml";
            }
            else
            {
                strUrl = "http://cdn.vendor.example/offline/Firmware/Real/FWService_List.xml";
            }
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CDN, string.Format("HTTP 통신 : {0}", strUrl));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
            request.Method = "GET";
            request.Timeout = nTimeOut * 1000;
            try
            {
                using (HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    // 결과 화면에 표시
                    System.Console.WriteLine(httpResponse.StatusCode);
                    using (StreamReader reader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        // 결과 화면에 표시
                        xmlDoc.Load(reader);
                        // The list must have an UpdateFileList root with File children, each
                        // holding Name and Date; a File without them throws and gives -1.
                        XmlNodeList nodes_File = xmlDoc.SelectNodes("UpdateFileList/File");
                        if (p_cls_serial != null && nodes_File != null)
                        {
                            // Leading and trailing '#' characters are trimmed from the dongle's
                            // software name before it is compared.
                            string sSwName = p_cls_serial.GetDongleInfo("strSwName").Trim('#');
                            string sSwDate = p_cls_serial.GetDongleInfo("strSwDate");
                            string sName = "";
                            string sDate = "";
                            // The device date is parsed as yyMMdd before the loop, so an
                            // unreadable device date returns -1 even when the download worked.
                            DateTime dt1 = new DateTime(), dt2 = DateTime.ParseExact(sSwDate, "yyMMdd", null);
                            foreach (XmlNode itm in nodes_File)
                            {
                                sName = itm.SelectSingleNode("Name").InnerText;
                                sDate = itm.SelectSingleNode("Date").InnerText;

                                if (sName == sSwName)
                                {
                                    // A list date of "000000" accepts any device date.
                                    if (sDate == "000000")
                                    {
                                        // 업데이트 프로그램 시작
                                        return 1;
                                    }
                                    else
                                    {
                                        dt1 = DateTime.ParseExact(sDate, "yyMMdd", null);
                                        // Example: device "230415" and list "230301" give 45 days,
                                        // so 1; list "230501" gives -16 days, so 0.
                                        TimeSpan tmsp = dt2 - dt1;
                                        if (tmsp.Days >= 0)
                                        {
                                            // 업데이트 프로그램 시작
                                            return 1;
                                        }
                                        else
                                        {
                                            // 지원하고 있지 않는 펌웨어
                                            return 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Network, XML and date parsing failures all end up here and give -1.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
                return -1;
            }
            // 지원하고 있지 않는 펌웨어
            return 0;
        }

        /// <summary>
        /// 키보드 윈도우 이벤트 발생(숫자, 백스페이스키 및 동사동작)
        /// </summary>
        public static void SendSystemInput()
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, "키보드 이벤트를 위한 시스템입력");
            try
            {
                // Sends one INPUT record built with ClsWin32Api.INPUT's default field values; its
                // effect depends on that structure's layout.
                ClsWin32Api.INPUT[] arr_input = new ClsWin32Api.INPUT[1] { new ClsWin32Api.INPUT() };
                // The size argument must equal the marshalled size of one INPUT, otherwise
                // SendInput rejects the call.
                ClsWin32Api.SendInput(1, arr_input, Marshal.SizeOf(typeof(ClsWin32Api.INPUT)));
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }
    }
}
