/*
 * Runs one card terminal exchange over either a serial port or a TCP socket. Init takes the
 * transport, port, baud rate and timeout from the request object or ClsConfig, and DongleTrans or
 * PrintTrans then builds and sends a request frame. Serial replies arrive through the SerialPort
 * DataReceived event and TCP replies through a background read loop; both fill one shared receive
 * buffer and check its start byte, length, end byte and LRC before passing a result code to
 * DataRecvComplete. DataRecvComplete either answers with an ACK and keeps waiting, or stores
 * res_code and calls PublisherEvent, which closes the link and raises Event_dongle_result. Two
 * System.Timers timers bound the serial open attempt and the wait for a reply, and their handlers
 * also close the link. The receive buffer, its length counter and the timer flags are shared
 * state, so each transaction resets them before sending.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using BralaRel.BizCat;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;

namespace BralaRel.Spec
{
    /// <summary>
    /// The constructor passes "PAY" to ClsCatSpec as the initial spec; Init can switch it later
    /// through NewSpec.
    /// </summary>
    public class ClsSerialTcpCat : ClsCatSpec
    {
        /// <summary>
        /// Raised from PublisherEvent with a PublisherEventArgs keyed "res_code" and a null value.
        /// Init removes every handler, so subscribers must attach after Init has run.
        /// </summary>
        public event Delegete_dongle_result Event_dongle_result;
        public delegate void Delegete_dongle_result(object sender, PublisherEventArgs pe);
        /// <summary>
        /// Init compares this against the upper-cased transfer mode; any other mode, including
        /// empty, selects the serial port.
        /// </summary>
        public const string TRAN_TCP = @"TCP";

        /// <summary>
        /// Created once in the constructor and reused. In TCP mode only its PortName is used,
        /// holding an "ip:port" label for the log lines.
        /// </summary>
        private SerialPort m_serial_port;
        /// <summary>
        /// Number of bytes collected so far in m_cRecv; Init_recv_buffer resets it to zero.
        /// </summary>
        private int m_nRecvLen;
        /// <summary>
        /// Receive buffer shared by the serial and TCP paths. A frame whose declared length would
        /// not fit in its 4097 bytes is rejected with code "41".
        /// </summary>
        private byte[] m_cRecv = new byte[4097];

        private string m_sCAT_MODE = @"";
        private string m_sCAT_IP = @"";        
        /// <summary>
        /// Stays -1 when neither the request nor the config gives a parsable port number.
        /// </summary>
        private int m_nPortNum = -1;
        private int m_nBaudRate = 115200;

        /// <summary>
        /// Armed for 5000 ms around a serial Open so that Open's retry loop cannot run unbounded.
        /// </summary>
        private System.Timers.Timer m_open_timer = new System.Timers.Timer();
        /// <summary>
        /// Bounds the whole wait for a reply; when it elapses, Timer_Recv_Elapsed closes the link
        /// and publishes a timeout code.
        /// </summary>
        private System.Timers.Timer m_recv_timer = new System.Timers.Timer();

        /// <summary>
        /// Reply timeout in seconds. Init sets it to 60, or to 5 for the "MDL" spec, when the
        /// request gives no positive value.
        /// </summary>
        private int m_nTimeOut = 60;
        private ClsRecvJson m_cls_RecvJson;

        /// <summary>
        /// True while the open timer runs with its handler attached. StopTimer acts only when this
        /// is set, and Open ends its retries once it turns false.
        /// </summary>
        private bool m_bOpenTime;
        /// <summary>
        /// Same role as m_bOpenTime, for the receive timer.
        /// </summary>
        private bool m_bRecvTime;

        /// <summary>
        /// Free key/value store for callers. Init clears it on every call.
        /// </summary>
        private Dictionary<string, string> m_dic_Save = new Dictionary<string, string>();
        public ClsBizCatMain m_clsBizCatMain;
        private Log_RolesT m_LogRole = Log_RolesT.CAT_SRL;
        /// <summary>
        /// True only after a PAY request was sent and before any frame is received or the link is
        /// closed. SendTransCancel sends ESC only while it is set.
        /// </summary>
        private bool m_bCancel = false;

        /// <summary>
        /// Complete prebuilt frames, always written with a length of 6 by SendACK and SendESC.
        /// </summary>
        private byte[] m_cACK = { 0x02, 0x00, 0x02, 0x06, 0x03, 0x27 };
        private byte[] m_cESC = { 0x02, 0x00, 0x02, 0x1B, 0x03, 0x3A };

        /// <summary>
        /// Kept across calls so that SendTCP can reuse a live connection. Close closes both the
        /// client and the stream and sets them to null.
        /// </summary>
        private TcpClient m_pTcpClient;
        private NetworkStream m_pNetSteram;

        /// <summary>
        /// Calls Close when the object is collected, so neither the port nor the socket stays open.
        /// </summary>
        ~ClsSerialTcpCat()
        {
            Close();
        }

        /// <summary>
        /// Sets 8 data bits, no parity, one stop bit, no handshake, 500 ms read and write timeouts,
        /// and raised RTS/DTR. The DataReceived handler is attached only here and stays for the
        /// object's lifetime. Port name and baud rate are left for Init to set.
        /// </summary>
        public ClsSerialTcpCat()
            : base("PAY")
        {
            m_serial_port = new SerialPort();
            m_serial_port.Parity = Parity.None;
            m_serial_port.DataBits = 8;
            m_serial_port.StopBits = StopBits.One;
            m_serial_port.Handshake = Handshake.None;
            m_serial_port.ReadTimeout = 500;
            m_serial_port.WriteTimeout = 500;
            m_serial_port.RtsEnable = true;
            m_serial_port.DtrEnable = true;
            m_serial_port.DataReceived += SerialDataReceived;
        }
        /// <summary>
        /// Sends ESC only while a PAY request is pending, using a 5 second read timeout.
        /// DongleTrans clears m_pNetSteram on the serial path, so SendESC then writes to the serial
        /// port instead. Returns false when no cancel is pending or when the write fails.
        /// </summary>
        public bool SendTransCancel()
        {
            if(m_bCancel == true)
            {
                if(SendESC(5, m_pNetSteram))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Stores the code as res_code and the message that ClsCode.GetResMsg returns for it from
        /// the CAT table as res_msg_1.
        /// </summary>
        public void SetResData(string param_s_code)
        {
            SetRecvData(@"res_code", param_s_code);
            SetRecvData(@"res_msg_1", ClsCode.GetResMsg(param_s_code, ClsEnum.ENUM_RES_CODE.CAT));
        }
        /// <summary>
        /// Resets the per-transaction state and resolves the connection settings. Each value comes
        /// from p_cls_RecvJson when non-empty and otherwise from ClsConfig. Returns false only when
        /// an exception is caught and logged.
        /// </summary>
        public bool Init(ClsRecvJson p_cls_RecvJson, string param_s_spec = "PAY")
        {
            try
            {
                m_bCancel = false;

                // A "PRT" spec keeps an already open connection; every other spec closes the
                // previous link first.
                if (param_s_spec != "PRT")
                {
                    Close();
                }
                RemoveAllEvent();
                InitSaveData();
                m_cls_RecvJson = p_cls_RecvJson;
                // Example: a CAT_TIMEOUT of "" or "0" becomes 0, so the timeout falls back to 60
                // s, or to 5 s when the spec is "MDL".
                m_nTimeOut = ClsString.NvlToInt32(p_cls_RecvJson.CAT_TIMEOUT, 0);                
                if (m_nTimeOut <= 0)
                {
                    m_nTimeOut = param_s_spec == "MDL" ? 5 : 60;
                }
                
                // An empty mode becomes TCP when the config TCP flag reads as true, and otherwise
                // becomes empty, which selects serial.
                if (string.IsNullOrEmpty(p_cls_RecvJson.CAT_TRANS_MODE))
                {
                    m_sCAT_MODE = ClsString.NvlToBool(ClsConfig.m_sCat_Tcp_YN) ? TRAN_TCP : "";
                }
                else
                {
                    m_sCAT_MODE = p_cls_RecvJson.CAT_TRANS_MODE;
                }
                if (string.IsNullOrEmpty(p_cls_RecvJson.CAT_PORT))
                {
                    // The fallback port is chosen by the config TCP flag, not by the resolved
                    // mode, and is -1 when the value is not a number.
                    if (ClsString.NvlToBool(ClsConfig.m_sCat_Tcp_YN))
                    {
                        m_nPortNum = ClsString.NvlToInt32(ClsConfig.m_sCat_Tcp_Port, -1);
                    }
                    else
                    {
                        m_nPortNum = ClsString.NvlToInt32(ClsConfig.m_sCat_Port, -1);
                    }
                }
                else
                {
                    m_nPortNum = ClsString.NvlToInt32(p_cls_RecvJson.CAT_PORT, -1);
                }

                if (string.IsNullOrEmpty(p_cls_RecvJson.CAT_BAUD_RATE))
                {
                    // Becomes -1 when the value is not a number; the serial branch below then
                    // falls back to 38400.
                    m_nBaudRate = ClsString.NvlToInt32(ClsConfig.m_sCat_Rate, -1);
                }
                else
                {
                    m_nBaudRate = ClsString.NvlToInt32(p_cls_RecvJson.CAT_BAUD_RATE, -1);
                }

                if (string.IsNullOrEmpty(p_cls_RecvJson.CAT_IP))
                {
                    m_sCAT_IP = ClsConfig.m_sCat_Tcp_IP;
                }
                else
                {
                    m_sCAT_IP = p_cls_RecvJson.CAT_IP;
                }

                // The mode is upper-cased so that "tcp" also selects TCP. The port name is changed
                // only while the serial port is closed, because SerialPort refuses to rename an
                // open port.
                if (m_sCAT_MODE.ToUpper() == TRAN_TCP)
                {
                    m_LogRole = Log_RolesT.CAT_TCP;

                    if (m_serial_port.IsOpen == false)
                    {
                        m_serial_port.PortName = string.Format("{0}:{1}", m_sCAT_IP, m_nPortNum);
                    }
                }
                else
                {
                    m_LogRole = Log_RolesT.CAT_SRL;

                    if (m_serial_port.IsOpen == false)
                    {
                        // Example: a port number of 3 gives "COM3".
                        m_serial_port.PortName = string.Format("COM{0}", m_nPortNum);

                        if (m_nBaudRate > 0)
                        {
                            m_serial_port.BaudRate = m_nBaudRate;
                        }
                        else
                        {
                            m_serial_port.BaudRate = 38400;
                        }
                    }
                }

                NewSpec(param_s_spec);

                return true;
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Empties the shared buffer so that the next frame starts at index 0. It runs before each
        /// request, before each ACK or ESC, and in PublisherEvent.
        /// </summary>
        private void Init_recv_buffer()
        {
            m_nRecvLen = 0;
            ClsFunc.ClearMemory(m_cRecv, m_cRecv.Length);
        }
        public string CAT_IP {
            get
            {
                return m_sCAT_IP;
            }
            set
            {
                m_sCAT_IP = value;
            }
        }
        /// <summary>
        /// The setter always writes a COM port name, even in TCP mode.
        /// </summary>
        public int PortNum
        {
            get
            {
                return m_nPortNum;
            }
            set
            {
                m_nPortNum = value;
                m_serial_port.PortName = string.Format("COM{0}", PortNum);
            }
        }

        /// <summary>
        /// The setter passes the value straight to the port, without the 38400 fallback that Init
        /// applies.
        /// </summary>
        public int BaudRate
        {
            get
            {
                return m_nBaudRate;
            }
            set
            {
                m_nBaudRate = value;
                m_serial_port.BaudRate = m_nBaudRate;
            }
        }
        
        public string GetCatMode()
        {
            return m_sCAT_MODE;
        }
        /// <summary>
        /// Final step of every published transaction. It stops the receive timer, then closes the
        /// link, which clears m_pNetSteram and so ends the TCP read loop. It then clears the buffer
        /// and raises Event_dongle_result once.
        /// </summary>
        private void PublisherEvent()
        {
            try
            {
                StopTimer();
                Close();
                Init_recv_buffer();

                // Waits at most five 100 ms rounds for a subscriber to attach. If none appears,
                // the null-conditional invoke below raises nothing.
                for (int i = 0; i < 5; i++)
                {
                    if (ExistEvent())
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }

                ClsLog.Log(Log_LevelsT.DEBUG, m_LogRole, string.Format("[{0}] <= [{1}] <이벤트발생> 응답코드[{2}]", m_serial_port.PortName, GetSendData(@"proc_type"), GetRecvData(@"res_code")));

                PublisherEventArgs pe = new PublisherEventArgs("res_code", null);
                Event_dongle_result?.Invoke(this, pe);
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
        }
        /// <summary>
        /// Returns true as soon as the invocation list has any entry; the loop returns on its first
        /// element.
        /// </summary>
        public bool ExistEvent()
        {
            try
            {
                if (Event_dongle_result != null)
                {
                    Delegate[] objDele = Event_dongle_result.GetInvocationList();
                    for (int i = 0; i < objDele.Length; i++)
                    {
                        var evetnTarget = (Delegete_dongle_result)objDele[i];
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Unsubscribes each delegate in turn and then sets the field to null, so no handler from
        /// an earlier transaction survives.
        /// </summary>
        public void RemoveAllEvent()
        {
            try
            {
                if (Event_dongle_result != null)
                {
                    foreach (Delegate del in Event_dongle_result.GetInvocationList())
                    {
                        Event_dongle_result -= (Delegete_dongle_result)del;
                    }
                    Event_dongle_result = null;
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
        }
        public void InitSaveData()
        {
            m_dic_Save.Clear();
        }
        /// <summary>
        /// Inserts the key or overwrites its value, and always returns true.
        /// </summary>
        public bool SetSaveData(string param_s_key, string param_s_val)
        {
            if(m_dic_Save.ContainsKey(param_s_key))
            {
                m_dic_Save[param_s_key] = param_s_val;
            }
            else
            {
                m_dic_Save.Add(param_s_key, param_s_val);
            }
            return true;
        }
        /// <summary>
        /// Returns "" for a missing key as well as for a null or empty stored value.
        /// </summary>
        public string GetSaveData(string param_s_key)
        {
            string s_result = string.Empty;
            m_dic_Save.TryGetValue(param_s_key, out s_result);
            if (string.IsNullOrEmpty(s_result))
            {
                s_result = "";
            }
            return s_result;
        }
        /// <summary>
        /// Stops the timer first, which also detaches its handler, so only one copy of the Elapsed
        /// handler is attached per start. Only m_open_timer and m_recv_timer are accepted; any
        /// other timer is logged and left alone. Example: StartTimer(m_recv_timer, 60 * 1000) fires
        /// Timer_Recv_Elapsed after 60 s unless StopTimer or Close runs first.
        /// </summary>
        private void StartTimer(System.Timers.Timer param_timer, int param_n_interval)
        {
            StopTimer(param_timer);
            try
            {
                param_timer.Interval = param_n_interval;
                if (param_timer == m_open_timer)
                {
                    m_open_timer.Elapsed += new ElapsedEventHandler(Timer_Open_Elapsed);
                }
                else if (param_timer == m_recv_timer)
                {
                    m_recv_timer.Elapsed += new ElapsedEventHandler(Timer_Recv_Elapsed);
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] 알수없는 타이머형식]", m_serial_port.PortName, GetSendData("strSpecCode")));
                    return;
                }
                param_timer.Start();
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
            
            // Setting the flag lets a later StopTimer detach the handler, and lets Open keep
            // retrying.
            if (param_timer == m_open_timer)
            {
                m_bOpenTime = true;
            }
            else
            {
                m_bRecvTime = true;
            }
        }
        /// <summary>
        /// A null argument means the receive timer. The call does nothing when the flag is already
        /// cleared, so repeated calls have no effect.
        /// </summary>
        private void StopTimer(System.Timers.Timer param_timer = null)
        {
            try
            {
                if (param_timer == null)
                {
                    param_timer = m_recv_timer;
                }

                if (param_timer == m_open_timer)
                {
                    if (m_bOpenTime)
                    {
                        m_bOpenTime = false;
                        m_open_timer.Elapsed -= Timer_Open_Elapsed;
                        m_open_timer.Stop();
                    }
                }

                if (param_timer == m_recv_timer)
                {
                    if (m_bRecvTime)
                    {
                        m_bRecvTime = false;
                        m_recv_timer.Elapsed -= Timer_Recv_Elapsed;
                        m_recv_timer.Stop();
                    }
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
        }
        /// <summary>
        /// Raised on a thread-pool thread while Open may still be retrying. Close(true) closes the
        /// port even if it never opened, and stopping the open timer clears m_bOpenTime, which ends
        /// Open's retry loop.
        /// </summary>
        private void Timer_Open_Elapsed(Object sender, ElapsedEventArgs e)
        {
            ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 시리얼포트 오픈 타임아웃]", m_serial_port.PortName, GetSendData("strSpecCode")));
            
            Close(true);
            ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] 시리얼포트 Close()]", m_serial_port.PortName));
        }
        /// <summary>
        /// Closes the link first. A "PRT" exchange then ends without raising the event. A PAY reply
        /// that was already parsed with "0000" becomes XX91, and every other case becomes XX96
        /// before the result is published.
        /// </summary>
        private void Timer_Recv_Elapsed(Object sender, ElapsedEventArgs e)
        {
            Close();
            if (GetPKTType() == "PRT")
            {
                return;
            }
            else if (GetPKTType() == "PAY" && GetRecvData("res_code") == "0000")
            {
                SetResData("XX91");
            }
            else
            {
                SetResData("XX96");
            }

            ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, GetSendData("proc_type"), GetRecvData("res_code")));
            PublisherEvent();
        }
        /// <summary>
        /// In TCP mode, SendTCP connects, writes the data and starts the receive timer. In serial
        /// mode the port is opened under the 5 s open timer, and the receive timer is started for
        /// param_n_timeout seconds (3 by default) before writing. Any failure closes the link.
        /// </summary>
        public bool PrintTrans(byte[] param_c_data, int param_n_len, int param_n_timeout = 3)
        {
            bool b_result = false;
            try
            {
                if (m_LogRole == Log_RolesT.CAT_TCP)
                {
                    b_result = SendTCP(param_c_data, param_n_len, param_n_timeout);
                }
                else
                {
                    StartTimer(m_open_timer, 5000);
                    if (Open())
                    {
                        StopTimer(m_open_timer);
                        StartTimer(m_recv_timer, param_n_timeout * 1000);
                        if (Send(param_c_data, param_n_len))
                        {
                            b_result = true;
                        }
                    }
                    else
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] 포트 OPEN 실패", m_serial_port.PortName));
                    }
                }
                
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
            finally
            {
                if (b_result == false)
                {
                    Close();
                }
            }
            return b_result;
        }
        /// <summary>
        /// Sends a terminal request and returns once it is written; the reply arrives later through
        /// Event_dongle_result. out_err_code is XX90 when the TCP send fails and XX51 when the
        /// serial port cannot be opened; it stays empty otherwise, including when MakeSpec yields
        /// no frame.
        /// </summary>
        public bool DongleTrans(string param_c_code, string param_s_signpad_yn, out string out_err_code)
        {
            bool b_result = false;
            int n_result_len = 0;
            out_err_code = string.Empty;

            try
            {
                Init_recv_buffer();

                InitData(INIT_DATA.RECV);

                byte[] c_send_data;
                StringBuilder sb = new StringBuilder();
                // Example: code "A12" with the signpad flag reading true gives "A" + "00" + "2" +
                // "12" = "A00212". A code shorter than 3 characters leaves proc_type empty.
                if (param_c_code.Length >= 3)
                {
                    sb.Append(param_c_code.Substring(0, 1));
                    sb.Append(@"00");
                    if (ClsString.NvlToBool(param_s_signpad_yn))
                    {
                        sb.Append(@"2");
                    }
                    else
                    {
                        sb.Append(@"0");
                    }
                    sb.Append(param_c_code.Substring(1, 2));
                }
                SetSendData(@"proc_type", sb.ToString());

                // A length of zero or less aborts the request, and the finally block closes the
                // link.
                n_result_len = MakeSpec(out c_send_data);
                if (n_result_len <= 0)
                {
                    return false;
                }

                ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] TIMEOUT[{2}]", m_serial_port.PortName, param_c_code, m_nTimeOut));
                ClsLog.Log(Log_LevelsT.TRACE, m_LogRole, string.Format("[{0}] => [{1}] TIMEOUT[{2}] - LEN[{3}] DATA[{4}]", m_serial_port.PortName, param_c_code, m_nTimeOut, n_result_len, ClsString.ByteArrayToHexString(c_send_data, n_result_len, true)));

                PrintSendData(m_LogRole, true);

                if (m_LogRole == Log_RolesT.CAT_TCP)
                {
                    if (ClsString.NvlToBool(m_cls_RecvJson.CAT_TRANS_POPUP_YN))
                    {
                        ClsMassge.SendCatProcMsg(m_cls_RecvJson, GetPKTType(), m_nTimeOut);
                    }
                    // m_nTimeOut is in seconds, and SendTCP converts its argument to milliseconds
                    // for the receive timer.
                    b_result = SendTCP(c_send_data, n_result_len, m_nTimeOut);
                    if (b_result == false)
                    {
                        out_err_code = "XX90";
                    }

                    // For PAY, m_bCancel is set so that a cancel can follow. RecvEventTCP is
                    // started only after a successful write; it runs in the background, and this
                    // method returns without waiting for it.
                    if (b_result)
                    {
                        if (GetPKTType() == "PAY")
                        {
                            m_bCancel = true;
                        }
                        RecvEventTCP();
                    }
                }
                else
                {
                    // With no stream, SendACK and SendESC write to the serial port.
                    m_pNetSteram = null;
                    // The open timer limits Open's retries to about 5 s. On success it is replaced
                    // by the receive timer, which covers the whole wait for a reply.
                    StartTimer(m_open_timer, 5000);
                    bool b_open = Open();
                    if(b_open == false)
                    {
                        out_err_code = "XX51";
                    }
                    if (b_open)
                    {
                        ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] 포트 OPEN 성공", m_serial_port.PortName, param_c_code));

                        StopTimer(m_open_timer);
                        StartTimer(m_recv_timer, m_nTimeOut * 1000);
                        if (ClsString.NvlToBool(m_cls_RecvJson.CAT_TRANS_POPUP_YN))
                        {
                            ClsMassge.SendCatProcMsg(m_cls_RecvJson, GetPKTType(), m_nTimeOut);
                        }
                        // Serial replies are collected by SerialDataReceived, not by this method.
                        if (Send(c_send_data, n_result_len))
                        {
                            if (GetPKTType() == "PAY")
                            {
                                m_bCancel = true;
                            }
                            b_result = true;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
            finally
            {
                // Any failure, including a caught exception, closes the port or socket so that the
                // next Init starts clean.
                if (b_result == false)
                {
                    Close();
                }
            }
            return b_result;
        }
        /// <summary>
        /// Reconnects only when there is no client or it has disconnected, and otherwise reuses the
        /// open socket. After the write it starts the receive timer in seconds; for example, 60
        /// gives 60000 ms. Returns false on a failed connect or write.
        /// </summary>
        private bool SendTCP(byte[] param_c_send, int param_n_len, int param_n_timeout = 3)
        {
            try
            {
                if (m_pTcpClient == null || m_pTcpClient.Connected == false)
                {
                    m_pTcpClient = new TcpClient();
                    ClsFunc.ConnetTimeout(m_pTcpClient, m_sCAT_IP, m_nPortNum, 3);
                }
                // The connect helper may return without a connection, so the connection state is
                // checked again here rather than relying on an exception.
                if(m_pTcpClient.Connected == false)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("단말기 TCP 접속실패"));
                    return false;
                }
                
                m_pNetSteram = m_pTcpClient.GetStream();
                m_pNetSteram.WriteTimeout = 3000;
                m_pNetSteram.Write(param_c_send, 0, param_n_len);
                ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] : 전문전송 성공 LEN[{2}]", m_serial_port.PortName, GetSendData("proc_type"), param_n_len));

                StartTimer(m_recv_timer, param_n_timeout * 1000);

                return true;
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Resets the buffer so that the terminal's next frame starts at index 0. On a stream it
        /// sets the read timeout that the TCP loop's next Read will use. On serial it restarts the
        /// receive timer for param_n_timeout seconds. If it fails it stores XX90, and the caller
        /// then publishes.
        /// </summary>
        private bool SendACK(int param_n_timeout, NetworkStream param_stream = null)
        {
            bool b_result = false;
            Init_recv_buffer();

            ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] ACK 전송", m_serial_port.PortName, GetSendData("proc_type")));

            if (param_stream != null)
            {
                try
                {
                    param_stream.Write(m_cACK, 0, 6);
                    param_stream.ReadTimeout = param_n_timeout * 1000;
                    b_result = true;
                }
                catch (Exception e)
                {
                    ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
                }
            }
            else
            {
                if (Send(m_cACK, 6))
                {
                    StartTimer(m_recv_timer, param_n_timeout * 1000);
                    b_result = true;
                }
            }
            if (b_result == false)
            {
                ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] ACK 전송실패", m_serial_port.PortName, GetSendData("proc_type")));
                SetResData("XX90");
            }

            return b_result;
        }
        /// <summary>
        /// Works like SendACK but sends the ESC frame. On serial it does not restart the timer, and
        /// on failure it stores no result code.
        /// </summary>
        public bool SendESC(int param_n_timeout, NetworkStream param_stream = null)
        {
            bool b_result = false;
            Init_recv_buffer();

            ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] ESC 전송", m_serial_port.PortName, GetSendData("proc_type")));

            if (param_stream != null)
            {
                try
                {
                    param_stream.Write(m_cESC, 0, 6);
                    param_stream.ReadTimeout = param_n_timeout * 1000;
                    b_result = true;
                }
                catch (Exception e)
                {
                    ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
                }
            }
            else
            {
                if (Send(m_cESC, 6))
                {
                    b_result = true;
                }
            }

            if (b_result == false)
            {
                ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] ESC 전송실패", m_serial_port.PortName, GetSendData("proc_type")));
            }

            return b_result;
        }

        /// <summary>
        /// Turns a frame check result into the transaction outcome. "00" means the frame passed the
        /// checks; any other code, such as "33", "41" or "90" from the callers, stores XX90.
        /// Returns false only after answering with an ACK while the exchange goes on; in every
        /// other case it publishes through PublisherEvent and returns true, which tells the TCP
        /// loop to stop.
        /// </summary>
        private bool DataRecvComplete(string param_s_result_code, NetworkStream param_stream = null)
        {
            try
            {
                if (param_s_result_code == "00")
                {
                    // The terminal has answered, so SendTransCancel no longer sends ESC.
                    m_bCancel = false;
                    // Index 3 is the first byte after the start byte and the two length bytes. The
                    // values 0x06, 0x15 and 0x04 are the ASCII ACK, NAK and EOT control codes, as
                    // the log lines label them.
                    if (m_cRecv[3] == 0x06)
                    {
                        ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] ACK 수신", m_serial_port.PortName, GetSendData("proc_type")));
                        // An ACK from the terminal is answered with an ACK, and the wait for the
                        // real response continues with the full timeout. If sending the ACK fails,
                        // XX90 has already been stored and the code falls through to publish.
                        if (SendACK(m_nTimeOut, param_stream))
                        {
                            return false;
                        }
                    }
                    else if(m_cRecv[3] == 0x15)
                    {
                        // On NAK, any parsed receive data is discarded before XX98 is stored.
                        InitData(INIT_DATA.RECV);
                        SetResData("XX98");
                        ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] NAK 수신", m_serial_port.PortName, GetSendData("proc_type")));
                    }
                    else if (m_cRecv[3] == 0x04)
                    {
                        // On EOT, the result is published with whatever res_code is already
                        // stored.
                        ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] EOT 수신", m_serial_port.PortName, GetSendData("proc_type")));
                    }
                    else if (ParseSpec(m_cRecv))
                    {
                        ClsLog.Log(Log_LevelsT.TRACE, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}] LEN[{3}] DATA[{4}]", m_serial_port.PortName, GetRecvData(@"proc_type"), GetRecvData(@"res_code"),
                            m_nRecvLen, ClsString.ByteArrayToHexString(m_cRecv, m_nRecvLen, true)));

                        ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, GetRecvData(@"proc_type"), GetRecvData(@"res_code")));
                        
                        PrintRecvData(m_LogRole);
                        // An approved PAY reply is acknowledged with a 5 s wait and not yet
                        // published. On serial, if nothing else arrives within those 5 s,
                        // Timer_Recv_Elapsed sees PAY with "0000" and stores XX91.
                        if (GetPKTType() == "PAY" && GetRecvData(@"res_code") == "0000")
                        {
                            if (SendACK(5, param_stream))
                            {
                                return false;
                            }
                        }

                    }
                    else
                    {
                        // A frame that passed the checks but that ParseSpec rejects ends as XX99.
                        SetResData("XX99");
                        ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, GetSendData("proc_type"), GetRecvData("res_code")));
                        ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}] LEN[{3}] DATA[{4}]", m_serial_port.PortName, GetRecvData(@"proc_type"), GetRecvData(@"res_code"),
                            m_nRecvLen, ClsString.ByteArrayToHexString(m_cRecv, m_nRecvLen, true)));
                    }
                }
                else
                {
                    SetResData("XX90");
                    ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, GetSendData("proc_type"), param_s_result_code));
                    ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}] LEN[{3}] DATA[{4}]", m_serial_port.PortName, GetRecvData(@"proc_type"), GetRecvData(@"res_code"),
                            m_nRecvLen, ClsString.ByteArrayToHexString(m_cRecv, m_nRecvLen, true)));
                }
                
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());

                // An exception anywhere above ends as XX99 and is still published below.
                SetResData("XX99");
                ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, GetSendData("proc_type"), GetRecvData("res_code")));
            }
            PublisherEvent();
            return true;
        }
        /// <summary>
        /// Tries to open the port up to 20 times, 50 ms apart. On success it discards both buffers
        /// so that stale bytes cannot mix into the new frame. It stops early once m_bOpenTime is
        /// false, so a call without a running open timer makes a single attempt. Only the first
        /// failure's text is logged. Returns the port's current state, which is true at once if the
        /// port is already open.
        /// </summary>
        public bool Open()
        {
            string s_result = string.Empty;
            try
            {
                if (m_serial_port.IsOpen == false)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        try
                        {
                            m_serial_port.Open();
                            if (m_serial_port.IsOpen)
                            {
                                m_serial_port.DiscardInBuffer();
                                m_serial_port.DiscardOutBuffer();
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            if (i == 0)
                            {
                                s_result = e.ToString();
                            }
                        }
                        if (m_bOpenTime == false)
                        {
                            ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] OPEN 타이머 종료로 인한 루프종료", m_serial_port.PortName, GetSendData(@"proc_type")));
                            break;
                        }
                        Thread.Sleep(50);
                    }
                    if (m_serial_port.IsOpen == false)
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, s_result);
                    }
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }

            return m_serial_port.IsOpen;
        }

        /// <summary>
        /// Stops both timers and clears m_bCancel in every case, then closes the serial port, the
        /// TCP client and the stream, and sets the latter two to null. With bOpenTimeout true, the
        /// serial Close is called even when IsOpen is false, and discarding the buffers and closing
        /// BaseStream are skipped.
        /// </summary>
        public void Close(bool bOpenTimeout = false)
        {
            try
            {
                StopTimer(m_open_timer);
                StopTimer(m_recv_timer);
                m_bCancel = false;
                if (bOpenTimeout || (m_serial_port != null && m_serial_port.IsOpen == true))
                {
                    ClsLog.Log(Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] 포트 CLOSE", m_serial_port.PortName));
                    if(bOpenTimeout == false)
                    { 
                        m_serial_port.DiscardInBuffer();
                        m_serial_port.DiscardOutBuffer();
                        m_serial_port.BaseStream.Close();
                    }
                    m_serial_port.Close();
                }
                if (m_pTcpClient != null)
                {
                    m_pTcpClient.Close();
                    m_pTcpClient = null;
                }
                if(m_pNetSteram != null)
                {
                    m_pNetSteram.Close();
                    m_pNetSteram = null;
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, e.ToString());
            }
        }
        /// <summary>
        /// Writes in chunks of at most 1024 bytes. Example: 2500 bytes are written as 1024, 1024
        /// and 452. Returns false when the port is closed or a write throws, for instance after the
        /// 500 ms write timeout. A length of 0 writes nothing and returns true.
        /// </summary>
        public bool Send(byte[] param_c_data, int param_n_len)
        {
            try
            {
                if (m_serial_port.IsOpen)
                {
                    int n_send_len = 0;
                    int n_len = 0;
                    do
                    {
                        n_len = param_n_len - n_send_len;
                        if (n_len >= 1024)
                        {
                            m_serial_port.Write(param_c_data, n_send_len, 1024);
                            n_send_len += 1024;
                        }
                        else
                        {
                            m_serial_port.Write(param_c_data, n_send_len, n_len);
                            n_send_len += n_len;
                        }
                    }
                    while (n_send_len < param_n_len);
                    return true;
                }
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Runs on a SerialPort worker thread and appends each chunk of received bytes to m_cRecv.
        /// A frame has 0x02 at index 0 and a length L in indices 1 and 2, with the end byte at L+2
        /// and the LRC at L+3, for L+4 bytes in all. Example: L = 2 is complete at 6 bytes, with
        /// the end byte at index 4 and the LRC at index 5. An incomplete frame waits for more
        /// events, and if it never completes the receive timer ends the exchange.
        /// </summary>
        private void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (m_serial_port == null || m_serial_port.IsOpen == false)
            {
                return;
            }
            try
            {
                int n_len = m_serial_port.BytesToRead;
                byte[] c_buf = new byte[n_len];
                n_len = m_serial_port.Read(c_buf, 0, n_len);
                if (n_len > 0)
                {
                    // A chunk that would overflow the buffer is reported as code "41".
                    if (m_nRecvLen < 0 || m_nRecvLen + n_len > m_cRecv.Length)
                    {
                        DataRecvComplete("41");
                        return;
                    }
                    Buffer.BlockCopy(c_buf, 0, m_cRecv, m_nRecvLen, n_len);
                    m_nRecvLen += n_len;

                    if (m_nRecvLen > 3)
                    {
                        // BitConverter follows host byte order, so on little-endian hosts index 1
                        // becomes the high byte. A negative length, or a length plus 4 over 4097,
                        // is reported as "41".
                        Int16 n_data_len = BitConverter.ToInt16(new byte[] { m_cRecv[2], m_cRecv[1] }, 0);
                        if (n_data_len < 0 || n_data_len + 4 > m_cRecv.Length)
                        {
                            DataRecvComplete("41");
                        }
                        else if (m_nRecvLen >= n_data_len + 4)
                        {
                            if (m_cRecv[0] == 0x02 && m_cRecv[n_data_len + 2] == 0x03)
                            {
                                // The LRC is computed over L+4 bytes and compared with the byte at
                                // L+3; a mismatch is reported as "33" and a match as "00".
                                byte c_lrc = CalcLrc(m_cRecv, (n_data_len + 4));
                                if (m_cRecv[(n_data_len + 3)] != c_lrc)
                                {
                                    DataRecvComplete("33");
                                }
                                else
                                {
                                    DataRecvComplete("00");
                                }
                            }
                            else
                            {
                                DataRecvComplete("41");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, m_LogRole, ex.ToString());
            }
        }

        /// <summary>
        /// An async void method whose work runs on the thread pool, so DongleTrans regains control
        /// at the await. The loop ends on a break, or when Close sets m_pNetSteram to null. An
        /// exception, including a read timeout, ends as code "90".
        /// </summary>
        private async void RecvEventTCP()
        {
            await Task.Run(() =>
            {
                try
                {
                    m_pNetSteram.ReadTimeout = m_nTimeOut * 1000;
                    while (m_pNetSteram != null)
                    {
                        // Each pass reads the 3-byte header into index 0. Read may return fewer
                        // bytes, or 0 on a closed connection, which leads to the "90" branch
                        // below.
                        m_nRecvLen += m_pNetSteram.Read(m_cRecv, 0, 3);

                        if (m_nRecvLen >= 3)
                        {
                            int n_recv_len;
                            Int16 n_data_len = BitConverter.ToInt16(new byte[] { m_cRecv[2], m_cRecv[1] }, 0);
                            // The expected total is the 3 header bytes plus L plus 1. Example: L =
                            // 2 gives 6, the same layout as the serial path, with the end byte at
                            // index 4 and the LRC at index 5.
                            int n_check_len = m_nRecvLen + n_data_len + 1;
                            if (n_data_len < 0 || n_check_len > m_cRecv.Length)
                            {
                                ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] : 전문체크 실패 LEN[{2}] TOTLEN[{3}]", m_serial_port.PortName, GetSendData("proc_type"), m_nRecvLen, n_check_len));
                                DataRecvComplete("41", m_pNetSteram);
                                break;
                            }
                            // Reads until the frame is complete, or until the stream returns no
                            // data.
                            while (m_nRecvLen < n_check_len)
                            {
                                n_recv_len = m_pNetSteram.Read(m_cRecv, m_nRecvLen, n_check_len - m_nRecvLen);
                                if (n_recv_len <= 0)
                                {
                                    break;
                                }
                                m_nRecvLen += n_recv_len;
                            }

                            // A short frame ends as "90", and since DataRecvComplete then returns
                            // true the loop stops.
                            if (m_nRecvLen <= 0 || m_nRecvLen != n_check_len)
                            {
                                ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] : 전문수신 실패 LEN[{2}] TOTLEN[{3}]", m_serial_port.PortName, GetSendData("proc_type"), m_nRecvLen, n_check_len));
                                if (DataRecvComplete("90", m_pNetSteram))
                                {
                                    break;
                                }
                            }

                            // The end byte is second to last and the LRC is last.
                            if (m_cRecv[0] != 0x02 || m_cRecv[m_nRecvLen - 2] != 0x03)
                            {
                                ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] : 전문체크 실패 STX[{2}] ETX[{3}]", m_serial_port.PortName, GetSendData("proc_type"), (char)m_cRecv[0], (char)m_cRecv[m_nRecvLen - 2]));
                                if (DataRecvComplete("41", m_pNetSteram))
                                {
                                    break;
                                }
                            }

                            byte c_lrc = CalcLrc(m_cRecv, m_nRecvLen);
                            if (m_cRecv[m_nRecvLen - 1] != c_lrc)
                            {
                                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("[{0}] <= [{1}] : 전문체크 실패 LRC[{2}] CHECK_LRC[{3}]", m_serial_port.PortName, GetSendData("proc_type"), (char)m_cRecv[m_nRecvLen - 1], (char)c_lrc));
                                if (DataRecvComplete("33", m_pNetSteram))
                                {
                                    break;
                                }
                            }

                            // After an ACK exchange this returns false and the loop reads the next
                            // frame into the buffer that SendACK reset. After a publish, Close has
                            // cleared the stream, so the while condition ends the loop.
                            DataRecvComplete("00", m_pNetSteram);
                        }
                        else
                        {
                            // Fewer than 3 header bytes arrived, so the exchange ends as "90".
                            if (DataRecvComplete("90", m_pNetSteram))
                            {
                                break;
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, m_LogRole, e.ToString());
                    // For example, an IOException from an expired ReadTimeout ends the exchange
                    // with XX90 and publishes it.
                    DataRecvComplete("90", m_pNetSteram);
                }
            });
        }
    }
}
