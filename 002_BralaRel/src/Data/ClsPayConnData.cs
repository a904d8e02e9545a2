/*
 * Serializes payment sessions. A caller claims the single session through EnterMain, which, under
 * a Monitor lock on this instance, sets an entry flag, assigns a CONN_ID and starts a timeout
 * timer. The caller gives the session back through ExitMain, which clears the session and the
 * shared payment data. If the timer fires first, the entry flag is dropped but the CONN_ID stays,
 * so a later ExitMain with that id still matches unless another caller has entered since. Within a
 * session, Save_ConnID_Data keeps encrypted backups of reader (BTC) and sign pad (BTS) data tagged
 * with the CONN_ID, and Get_ConnID_Data returns them only for a matching id.
 */
using System;
using System.Threading;
using System.Timers;

using BralaRel.Common;
using BralaRel.Spec;
using BralaRel.BizPos;

namespace BralaRel.Data
{
    /// <summary>
    /// 연결 정보
    /// </summary>
    public class ClsPayConnData
    {
        /// <summary>
        /// 임계영역 진입 여부
        /// </summary>
        private bool m_bEnterMain = false;
        /// <summary>
        /// 임계시간 타이머 동작여부
        /// </summary>
        private bool m_bTimer = false;
        /// <summary>
        /// 단말기 호출자 타입
        /// </summary>
        public string MAIN_CONN_TYPE { get; set; }
        /// <summary>
        /// CONN_ID
        /// </summary>
        private string m_strMainConnID = string.Empty;
        /// <summary>
        /// Timeout 시간
        /// </summary>
        private int m_nTimeOut = 300;
        /// <summary>
        /// Timeout Timer
        /// </summary>
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        /// <summary>
        /// 단말기 판독 데이타 백업 명령 수행 여부
        /// </summary>
        private bool m_bBTCBackupData = true;
        /// <summary>
        /// 단말기 판독 데이타 백업
        /// </summary>
        public string[] m_sBTC_ConnID_Data = new string[3];
        /// <summary>
        /// 사인패드 서명 데이타 백업 명령 수행 여부
        /// </summary>
        private bool m_bBTSBackupData = true;
        /// <summary>
        /// 사인패드 서명 데이타 백업
        /// </summary>
        public string[] m_sBTS_ConnID_Data = new string[3];

        /// <summary>
        /// 단말기 판독 요청 시리얼 백업
        /// </summary>
        public ClsSerial m_BTC_ClsSerial;

        /// <summary>
        /// Pay Connect
        /// </summary>
        /// <param name="param_s_type">유형</param>
        public ClsPayConnData(string param_s_type = ClsPayConnData.CONN_TYPE_POS)
        {
            // Any string is accepted, and within this class the type only appears in log lines.
            MAIN_CONN_TYPE = param_s_type;
        }

        /// <summary>
        /// Values for MAIN_CONN_TYPE, with POS as the constructor default.
        /// </summary>
        public const string CONN_TYPE_POS = "POS";
        public const string CONN_TYPE_CAT = "CAT";
        /// <summary>
        /// 임계영역으로 진입합니다.
        /// </summary>
        /// <param name="param_s_id">CONN_ID</param>
        /// <returns></returns>
        public bool EnterMain(string param_s_id = "", bool param_b_SaveBTC = true, bool param_b_SaveBTS = true)
        {
            // Makes up to 15 attempts with a 100 ms sleep after each failed one, so a busy session
            // makes the call give up with false after about 1.5 seconds.
            bool isEnter = false;
            for (int i = 0; i < 15; i++)
            {
                // The flag check, backup options, CONN_ID and timer are all set while holding the
                // lock, so two callers cannot both see the flag clear. The sleep happens after
                // Exit, so waiting does not block ExitMain or the timer handler.
                System.Threading.Monitor.Enter(this);
                if (!m_bEnterMain)
                {
                    // The backup flags are set before SetMainConnID because that method uses them
                    // to decide which backup slots to reset.
                    m_bBTCBackupData = param_b_SaveBTC;
                    m_bBTSBackupData = param_b_SaveBTS;
                    m_bEnterMain = true;
                    SetMainConnID(param_s_id);
                    // m_nTimeOut is in seconds: 300 × 1000 = 300000 ms, a five-minute limit on the
                    // whole session.
                    StartTimer(m_nTimeOut * 1000);
                    isEnter = true;
                }
                System.Threading.Monitor.Exit(this);
                if (isEnter) break;
                Thread.Sleep(100);
            }
            return isEnter;
        }
        /// <summary>
        /// 임계영역을 해제합니다.
        /// </summary>
        /// <param name="param_s_id">CONN_ID of the session that ends; a session released by the
        /// timeout and since entered by another caller is then left alone (false).</param>
        /// <returns></returns>
        public bool ExitMain(string param_s_id = null)
        {
            System.Threading.Monitor.Enter(this);
            // A null id releases unconditionally; otherwise the id must equal the current CONN_ID.
            // A timeout keeps the CONN_ID, so the old owner still matches until a new EnterMain
            // replaces it.
            bool bOwner = param_s_id == null || param_s_id == m_strMainConnID;
            if (bOwner)
            {
                // StopTimer does nothing if the timer already fired, since the handler cleared
                // m_bTimer.
                StopTimer();
                ClearMainConnID();
            }
            System.Threading.Monitor.Exit(this);
            // The term ID reset, memory flush and closing log line run outside the lock and only
            // for the owner.
            if (!bOwner) return false;
            BralaRel.Common.ClsLog.SetTermID("");
            BralaRel.Common.ClsFunc.FlushMemory();
            BralaRel.Common.ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");
            return true;
        }
        /// <summary>
        /// 임계영역 여부 리턴
        /// </summary>
        /// <returns></returns>
        public bool IsEnterMain()
        {
            return m_bEnterMain;
        }

        /// <summary>
        /// CONN_ID return
        /// </summary>
        /// <returns></returns>
        public string GetMainConnID()
        {
            return m_strMainConnID;
        }
        /// <summary>
        /// 임계영역 Timer 실행
        /// </summary>
        /// <param name="param_n_interval">Timeout 시간(밀리초단위)</param>
        private void StartTimer(int param_n_interval)
        {
            // Stopping first removes any existing Elapsed subscription, so the handler is attached
            // only once per start.
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }
        /// <summary>
        /// 임계영역 Timer 해제
        /// </summary>
        private void StopTimer()
        {
            // m_bTimer records whether the handler is attached, so the unsubscribe and Stop run
            // only after a matching StartTimer.
            if (m_bTimer)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
            }
            m_bTimer = false;
        }
        /// <summary>
        /// 임계영역 Timer 동작
        /// 동작되면 임계영역 해제
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the handler takes the same lock as
            // EnterMain and ExitMain before changing the flag.
            System.Threading.Monitor.Enter(this);
            StopTimer();
            BralaRel.Common.ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("총 결제 시간 초과 CONN_ID [{0}]]", m_strMainConnID));
            // Only the entry flag is cleared here; the CONN_ID, the backup slots and
            // App.g_clsPayData are not touched.
            m_bEnterMain = false;
            System.Threading.Monitor.Exit(this);
        }

        /// <summary>
        /// 운용 ID 를 설정합니다.
        /// </summary>
        /// <param name="param_s_id">CONN_ID</param>
        /// <returns></returns>
        public string SetMainConnID(string param_s_id = "")
        {
            // A null or empty id gets a new GUID with its dashes removed, a 32-character hex
            // string.
            if (string.IsNullOrEmpty(param_s_id))
            {
                m_strMainConnID = System.Guid.NewGuid().ToString().Replace("-", "");
            }
            else
            {
                m_strMainConnID = param_s_id;
            }
            BralaRel.Common.ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, ">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
            BralaRel.Common.ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("프로그램 버전 : [{0}] 프로그램 시작경로 : [{1}]", ClsConfig.m_sAppVersion, ClsConfig.m_sAppStartupPath));
            BralaRel.Common.ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("CONN_ID 발급 : [{0}][{1}]", MAIN_CONN_TYPE, m_strMainConnID));
            // Backup slots are reset only for types whose saving is enabled. A disabled type keeps
            // its earlier data, which Get_ConnID_Data still returns only if the id matches slot 0.
            if (m_bBTCBackupData) InitBTData("BTC");
            if (m_bBTSBackupData) InitBTData("BTS");
            return m_strMainConnID;
        }

        /// <summary>
        /// 파일로 저장했던 데이터 초기화
        /// </summary>
        /// <param name="param_s_type">BTC/BTS/공백(all)</param>
        public void InitBTData(string param_s_type = "")
        {
            // An empty type resets both sets of slots and the saved serial. "BTC" in any case
            // resets the BTC slots and serial, and any other string resets the BTS slots.
            if (string.IsNullOrEmpty(param_s_type))
            {
                for (int i = 0; i < 3; i++)
                {
                    m_sBTC_ConnID_Data[i] = string.Empty;
                    m_sBTS_ConnID_Data[i] = string.Empty;
                }
                m_BTC_ClsSerial = null;
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    if (param_s_type.ToUpper() == "BTC")
                    {
                        m_sBTC_ConnID_Data[i] = string.Empty;
                        m_BTC_ClsSerial = null;
                    }
                    else
                    {
                        m_sBTS_ConnID_Data[i] = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// 운용ID 해제
        /// </summary>
        public void ClearMainConnID()
        {
            try
            {
                // The CONN_ID is logged before it is blanked, so the log line shows the id being
                // released.
                m_bEnterMain = false;

                BralaRel.Common.ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("CONN_ID 해제 : [{0}][{1}]", MAIN_CONN_TYPE, m_strMainConnID));

                // 운영데이터 초기화
                App.g_clsPayData.Init();
                m_strMainConnID = "";

                // Every serial object in App.g_dicSerial drops its m_clsBizMain reference as part
                // of ending the session.
                foreach (var item in App.g_dicSerial)
                {
                    item.Value.m_clsBizMain = null;
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString());
            }
        }

        /// <summary>
        /// 판독 데이터를 읽습니다.
        /// </summary>
        /// <param name="param_s_type">BTC/BTS</param>
        /// <param name="param_s_id">CONN_ID</param>
        /// <param name="out_c_data">결과 데이터</param>
        /// <returns></returns>
        public bool Get_ConnID_Data(string param_s_type, string param_s_id, out byte[] out_c_data)
        {
            bool bRetVal = false;
            // Starts as an empty array so callers get a non-null result even on failure or a
            // caught exception.
            out_c_data = new byte[0];
            try
            {
                // Any type other than BTC, in any case, reads the BTS slots.
                if (param_s_type.ToUpper() == "BTC")
                {
                    // Slot 0 holds the CONN_ID the data was saved under, slot 1 its length as
                    // text, and slot 2 the file name from ClsCrypto.File_Encrypt. A different id
                    // returns false without decrypting.
                    if (param_s_id == m_sBTC_ConnID_Data[0])
                    {
                        out_c_data = BralaRel.Common.ClsCrypto.File_Decrypt(param_s_id, m_sBTC_ConnID_Data[1], m_sBTC_ConnID_Data[2]);
                        // Success also needs decryption to return data; an empty result counts as
                        // failure.
                        if (out_c_data.Length != 0) bRetVal = true;
                    }
                }
                else
                {
                    if (param_s_id == m_sBTS_ConnID_Data[0])
                    {
                        out_c_data = BralaRel.Common.ClsCrypto.File_Decrypt(param_s_id, m_sBTS_ConnID_Data[1], m_sBTS_ConnID_Data[2]);
                        if (out_c_data.Length != 0) bRetVal = true;
                    }
                }
                BralaRel.Common.ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("[{0}] CONN_ID 데이터읽기 : [{1}][{2}][{3}]", param_s_type, MAIN_CONN_TYPE, param_s_id, bRetVal ? "성공" : "실패"));
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return bRetVal;
        }
        /// <summary>
        /// 판독 데이터를 저장합니다.
        /// </summary>
        /// <param name="param_s_type">BTC/BTS</param>
        /// <param name="param_n_len">데이터 길이</param>
        /// <param name="param_c_send">데이터</param>
        /// <param name="p_cls_serial">Serial 객체</param>
        /// <returns></returns>
        public bool Save_ConnID_Data(string param_s_type, int param_n_len, byte[] param_c_send, ClsSerial p_cls_serial = null)
        {
            // Nothing is saved for a non-positive length or when no CONN_ID is set, for example
            // after ClearMainConnID has blanked it.
            if (param_n_len <= 0 || string.IsNullOrEmpty(m_strMainConnID))
            {
                return false;
            }
            // Saving is refused for a type whose backup was switched off at EnterMain. Types other
            // than BTC and BTS pass these checks.
            if (param_s_type.ToUpper() == "BTC" && !m_bBTCBackupData)
            {
                return false;
            }
            else if (param_s_type.ToUpper() == "BTS" && !m_bBTSBackupData)
            {
                return false;
            }
            try
            {
                string encFileName = BralaRel.Common.ClsCrypto.File_Encrypt(m_strMainConnID, param_n_len, param_c_send);
                // Example: Save_ConnID_Data("BTC", 120, data, serial) under CONN_ID "abc" fills
                // the BTC slots with "abc", "120" and the returned file name, and keeps serial.
                // Any non-BTC type goes to the BTS slots, and the serial argument is ignored.
                if (param_s_type.ToUpper() == "BTC")
                {
                    m_sBTC_ConnID_Data[0] = m_strMainConnID;
                    m_sBTC_ConnID_Data[1] = param_n_len.ToString();
                    m_sBTC_ConnID_Data[2] = encFileName;
                    m_BTC_ClsSerial = p_cls_serial;
                }
                else
                {
                    m_sBTS_ConnID_Data[0] = m_strMainConnID;
                    m_sBTS_ConnID_Data[1] = param_n_len.ToString();
                    m_sBTS_ConnID_Data[2] = encFileName;
                }
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("CONN_ID 데이터저장 : [{0}][{1}]", MAIN_CONN_TYPE, m_strMainConnID));
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
                // If File_Encrypt throws, the slots keep their previous values, the error is
                // logged as a toast and false is returned.
                return false;
            }
            return true;
        }
    }
}
