/*
 * Drives a card dongle or sign pad over a serial port, or over TCP when TCP mode is on, exchanging
 * framed commands and turning each reply into a result code for subscribers. DongleTrans closes
 * any old link, builds a frame through the base class's MakeSpec, opens the link, sends, and arms
 * a receive timer. Replies build up in one shared buffer, from SerialDataReceived or the
 * RecvEventTCP loop, until a whole frame is there and checked. DataRecvComplete then parses the
 * frame and, if needed, sends the held command after an A0 init. PublisherEvent closes the link
 * and raises Event_dongle_result with strResCd. Timeouts and framing errors take the same path
 * with a fixed code in place of the parsed one.
 */
using System;
using System.Collections.Generic;

using BralaRel.Common;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BralaRel.Spec
{
    /// <summary>
    /// Keeps one link, one receive buffer and one pair of timers per instance, so it runs one
    /// exchange at a time; starting a new exchange closes the old link first.
    /// </summary>
    public class ClsSerial : ClsDongleSpec
    {
        #region==================================================(Variable)

        /// <summary>
        /// Set when DongleTrans sent A0 ahead of the command the caller asked for; DataRecvComplete
        /// then sends the held command once the A0 reply succeeds.
        /// </summary>
        private bool b_req_init;
        /// <summary>
        /// Created once in the constructor and reused; Init and the PortNum and BaudRate setters
        /// only change its name and speed.
        /// </summary>
        private SerialPort m_serial_port;

        /// <summary>
        /// Receive buffer holding one frame, with m_nRecvLen counting the valid bytes; any frame
        /// longer than this array is rejected.
        /// </summary>
        private byte[] m_cRecv = new byte[4097];
        private int m_nRecvLen;

        /// <summary>
        /// -1 means no port set; Open refuses to open while it is negative. In TCP mode it holds
        /// the remote port number.
        /// </summary>
        private int m_nPortNum = -1;
        private int m_nBaudRate = 115200;

        /// <summary>
        /// The open timer limits how long Open may keep retrying; the receive timer limits the wait
        /// for a reply.
        /// </summary>
        private System.Timers.Timer m_open_timer = new System.Timers.Timer();
        private System.Timers.Timer m_recv_timer = new System.Timers.Timer();
        /// <summary>
        /// True while the matching Elapsed handler is attached; StopTimer checks it so a handler is
        /// never detached twice or left attached twice.
        /// </summary>
        private bool m_bOpenTime;
        private bool m_bRecvTime;

        /// <summary>
        /// Key/value store that Init clears; GetSaveData returns "" for a missing key.
        /// </summary>
        private Dictionary<string, string> m_dic_Save = new Dictionary<string, string>() { };

        public delegate void Delegete_dongle_result(Object sender, PublisherEventArgs pe);
        public event Delegete_dongle_result Event_dongle_result;

        public const string strINFO = "strINFO";
        public const string strXMLFile = "strXMLFile";

        // 비즈니스
        public BizPos.ClsBizMain m_clsBizMain;

        /// <summary>
        /// Chosen again in Init, so log lines show whether the link serves a sign pad or a plain
        /// serial device.
        /// </summary>
        BralaRel.Common.Log_RolesT m_LogRole = BralaRel.Common.Log_RolesT.SERIAL;

        /// <summary>
        /// Chosen through Init's param_b_TCP; when true, frames go over m_pTcpClient and the serial
        /// port object only supplies a "ip:port" label for the logs.
        /// </summary>
        private bool m_bTransTCP = false;
        private TcpClient m_pTcpClient;
        private NetworkStream m_pNetSteram;
        private string m_sTCP_IP = "";

        /// <summary>
        /// Fixed 6-byte frame sent back to a sign pad after a reply whose command byte is 0xB3 or
        /// 0xB4.
        /// </summary>
        private byte[] m_cEOT = { 0x02, 0x00, 0x02, 0x04, 0x03, 0x05 };

        #endregion

        #region==================================================(Constructor)
        /// <summary>
        /// The base is always built with TYPE_SPEC.IC; the real spec type comes from Init, which
        /// calls NewSpec with param_spec_type. The port is set to 8N1 with no handshake and 500 ms
        /// read/write timeouts.
        /// </summary>
        public ClsSerial(TYPE_SPEC param_spec_type, string param_s_port="", string param_s_baudrate="")
            : base(TYPE_SPEC.IC)
        {
            // 시리얼 포트 초기화
            m_serial_port = new SerialPort
            {
                Parity = Parity.None, DataBits = 8, StopBits = StopBits.One, Handshake = Handshake.None,
                ReadTimeout = 500, WriteTimeout = 500,
                RtsEnable = true, DtrEnable = true
            };

            // Runs before the DataReceived handler is attached, so nothing received during setup
            // reaches the buffer.
            Init(param_spec_type, param_s_port, param_s_baudrate);
            m_serial_port.DataReceived += SerialDataReceived;
        }
        #endregion

        #region==================================================(Destructor)
        /// <summary>
        /// Detaches the receive handler before closing, so bytes that arrive while the port closes
        /// are not handled.
        /// </summary>
        ~ClsSerial()
        {
            m_serial_port.DataReceived -= SerialDataReceived;
            Close();
        }
        #endregion

        #region==================================================(Method)

        #region ClsSerial
        /// <summary>
        /// Changes only what it is given: null param_b_TCP keeps the current transport,
        /// TYPE_SPEC.NULL keeps the current spec type, and empty port or baud strings keep the
        /// stored values. Returns false only if an exception was logged.
        /// </summary>
        public bool Init(TYPE_SPEC param_spec_type = TYPE_SPEC.NULL, string param_s_port = "", string param_s_baudrate = "", bool? param_b_TCP = null)
        {
            try
            {
                // Closes the link and drops every subscriber before reconfiguring, so no reply or
                // handler from an earlier setup survives.
                Close();
                RemoveAllEvent();
                InitSaveData();

                if (null != param_b_TCP)
                {
                    m_bTransTCP = (true == param_b_TCP);
                }
                if (TYPE_SPEC.NULL == param_spec_type)
                {
                    param_spec_type = m_nSpec_Type;
                }

                if(false == string.IsNullOrEmpty(param_s_port))
                {
                    // A port string that cannot be parsed becomes -1, and Open will then refuse to
                    // open.
                    m_nPortNum = BralaRel.Common.ClsString.NvlToInt32(param_s_port, -1);
                }

                if (true == m_bTransTCP)
                {
                    // In TCP mode the baud-rate parameter carries the IP address instead.
                    if (false == string.IsNullOrEmpty(param_s_baudrate))
                    {
                        m_sTCP_IP = param_s_baudrate;
                    }
                    m_serial_port.PortName = string.Format("{0}:{1}", m_sTCP_IP, m_nPortNum);
                }
                else
                {
                    if (false == string.IsNullOrEmpty(param_s_baudrate))
                    {
                        // An unparsable baud string stores -1, which the check below replaces with
                        // 115200 on the port itself.
                        m_nBaudRate = BralaRel.Common.ClsString.NvlToInt32(param_s_baudrate, -1);
                    }

                    m_serial_port.PortName = string.Format("COM{0}", m_nPortNum);

                    if (0 < m_nBaudRate)
                    {
                        m_serial_port.BaudRate = m_nBaudRate;
                    }
                    else
                    {
                        m_serial_port.BaudRate = 115200;
                    }
                }

                // Marks the instance as set up; Check_DongleEnd_CMD_AO returns false until this is
                // true.
                END_INIT = true;

                // 로그 역할 세팅
                if (TYPE_SPEC.PAD == m_nSpec_Type)
                {
                    m_LogRole = BralaRel.Common.Log_RolesT.SIGNPAD;
                }
                else
                {
                    m_LogRole = BralaRel.Common.Log_RolesT.SERIAL;
                }

                NewSpec(param_spec_type);
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "Init");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the count and zeroes the whole buffer, so byte checks made before a full frame
        /// arrives see zeros and not leftovers.
        /// </summary>
        private void Init_recv_buffer()
        {
            m_nRecvLen = 0;
            BralaRel.Common.ClsFunc.ClearMemory(m_cRecv, m_cRecv.Length);
        }

        /// <summary>
        /// The setter always builds a "COM" name, even in TCP mode.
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
        /// The value goes straight to SerialPort.BaudRate, which throws on zero or negative values.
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

        /// <summary>
        /// Ends an exchange: stops the receive timer, closes the link, clears the buffer, then
        /// raises Event_dongle_result with strResCd.
        /// </summary>
        private void PublisherEvent()
        {
            try
            {
                StopTimer();
                Close();
                Init_recv_buffer();

                // 핸들러 걸릴때까지 대기
                for (int i = 0; i < 5; i++)
                {
                    if (true == ExistEvent())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }

                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.DEBUG, m_LogRole, string.Format("[{0}] <= [{1}] <이벤트발생> 응답코드[{2}]", 
                    m_serial_port.PortName, GetSendData("strSpecCode"), GetRecvData("strResCd")));
                // Raised with no handler if none attached during the wait; the result is then only
                // logged.
                Event_dongle_result?.Invoke(this, new PublisherEventArgs(GetRecvData("strResCd")));
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "PublisherEvent");
            }
        }
        #endregion


        #region 이벤트
        /// <summary>
        /// True once at least four bytes are buffered and the fourth (index 3) is 0xB2.
        /// </summary>
        public bool Is_receiving_B2()
        {
            try
            {
                if (3 < m_nRecvLen && m_cRecv[3] == 0xB2)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, ex.ToString(), "Is_receiving_B2");
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as the invocation list has any entry, so it only tells whether a
        /// handler is attached.
        /// </summary>
        public bool ExistEvent()
        {
            try
            {
                if (null != Event_dongle_result)
                {
                    Delegate[] ADelegates = Event_dongle_result.GetInvocationList();
                    for (int i = 0; i < ADelegates.Length; i++)
                    {
                        Delegete_dongle_result handle = (Delegete_dongle_result)ADelegates[i];
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "ExistEvent");
            }
            return false;
        }

        /// <summary>
        /// Detaches each handler and then sets the event to null, so the next exchange starts with
        /// no subscribers.
        /// </summary>
        public void RemoveAllEvent()
        {
            try
            {
                if (null != Event_dongle_result)
                {
                    Delegate[] ADelegates = Event_dongle_result.GetInvocationList();
                    for (int i = 0; i < ADelegates.Length; i++)
                    {
                        Delegete_dongle_result handle = (Delegete_dongle_result)ADelegates[i];
                        Event_dongle_result -= handle;
                    }
                    Event_dongle_result = null;
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "RemoveAllEvent");
            }
        }
        #endregion

        #region 동글데이터 Save - 방식

        public void InitSaveData()
        {
            m_dic_Save.Clear();
        }

        /// <summary>
        /// Adds the key or overwrites its value; always returns true.
        /// </summary>
        public bool SetSaveData(string param_s_key, string param_s_val)
        {
            if (true == m_dic_Save.ContainsKey(param_s_key))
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
        /// TryGetValue leaves null for a missing key, and null or empty both come back as "".
        /// </summary>
        public string GetSaveData(string param_s_key)
        {
            string s_val = string.Empty;
            m_dic_Save.TryGetValue(param_s_key, out s_val);

            if (true == string.IsNullOrEmpty(s_val))
            {
                s_val = "";
            }

            return s_val;
        }
        #endregion

        #region 타이머
        /// <summary>
        /// Stops the timer first, which detaches any handler that is attached, then attaches the
        /// Elapsed handler for this timer and starts it. The interval is in milliseconds.
        /// </summary>
        private void StartTimer(System.Timers.Timer param_timer, int param_n_interval)
        {
            StopTimer(param_timer);

            try
            {
                param_timer.Interval = param_n_interval;

                if (param_timer == m_open_timer)
                {
                    m_open_timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Open_Elapsed);
                }
                else if (param_timer == m_recv_timer)
                {
                    m_recv_timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Recv_Elapsed);
                }
                else
                {
                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] 알수없는 타이머형식]", m_serial_port.PortName, GetSendData("strSpecCode")));
                    // An unknown timer returns here, before the flags below are set.
                    return;
                }

                param_timer.Start();
                
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "StartTimer");
            }

            // The flag is set even if Start threw, so StopTimer will still detach the handler.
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
        /// With no argument only the receive timer stops; Close stops both timers by name.
        /// </summary>
        private void StopTimer(System.Timers.Timer param_timer = null)
        {
            try
            {
                if (null == param_timer)
                {
                    param_timer = m_recv_timer;
                }
                if (param_timer == m_open_timer)
                {
                    if (true == m_bOpenTime)
                    {
                        m_bOpenTime = false;
                        // A new delegate for the same instance method compares equal to the
                        // attached one, so this detaches it.
                        m_open_timer.Elapsed -= new System.Timers.ElapsedEventHandler(Timer_Open_Elapsed);
                        m_open_timer.Stop();
                    }
                }
                if (param_timer == m_recv_timer)
                {
                    if (true == m_bRecvTime)
                    {
                        m_bRecvTime = false;
                        m_recv_timer.Elapsed -= new System.Timers.ElapsedEventHandler(Timer_Recv_Elapsed);
                        m_recv_timer.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "StopTimer");
            }
        }

        /// <summary>
        /// Close(true) clears m_bOpenTime through StopTimer, which makes Open's retry loop stop on
        /// its next pass.
        /// </summary>
        private void Timer_Open_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 시리얼포트 오픈 타임아웃]", m_serial_port.PortName, GetSendData("strSpecCode")));

            // 연결 해제
            Close(true);
            BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] 시리얼포트 Close()]", m_serial_port.PortName));
        }

        /// <summary>
        /// A missing reply ends the exchange with code "91" through the usual publish path.
        /// </summary>
        private void Timer_Recv_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // 연결 해제
            Close();

            // 수신 응답코드 세팅
            SetRecvData("strResCd", "91");

            // 이벤트 발생
            BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", 
                m_serial_port.PortName, GetSendData("strSpecCode"), GetRecvData("strResCd")));
            PublisherEvent();
        }
        #endregion


        #region 동글 송수신
        /// <summary>
        /// Drops earlier subscribers and, only if the send worked, attaches a handler that just
        /// logs the reply.
        /// </summary>
        public bool DongleSendOnly(string param_c_code)
        {
            bool b_result = false;

            try
            {
                RemoveAllEvent();
                b_result = DongleTrans(param_c_code, false);
                if (true == b_result)
                {
                    Event_dongle_result += new Delegete_dongle_result(Event_DongleSendOnly);
                }
            }
            catch (Exception ex)
            {   
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, ex.ToString(), "DongleSendOnly");
            }
            return b_result;
        }

        /// <summary>
        /// Reads the codes from the sender, which is this instance since PublisherEvent passes
        /// this.
        /// </summary>
        private void Event_DongleSendOnly(object sender, PublisherEventArgs e)
        {
            ClsSerial clsSerial = (ClsSerial)sender;

            string s_spec_code = clsSerial.GetRecvData("strSpecCode");
            string s_res_code = clsSerial.GetRecvData("strResCd");

            BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, s_spec_code, s_res_code));
        }

        // 완료 명령어 전송
        public bool END_INIT
        {
            get;
            set;
        }

        //  param_b_sync : true - 동기방식의 명령어전송 / false - 비동기방식의 명령어전송
        public bool DongleEnd_CMD_AO(bool param_b_sync, int param_n_timeout = 1)
        {
            if (true == Check_DongleEnd_CMD_AO())
            {
                if (true == param_b_sync)
                {
                    BralaRel.Common.ClsMassge.SendCopyEndInit(this, param_n_timeout);
                }
                else
                {
                    SetSendData("strTimeOut", param_n_timeout.ToString());
                    DongleSendOnly("A0");
                }
            }
            return true;
        }

        /// <summary>
        /// False before Init has run, or when the last command sent was A0, 4A or 8A.
        /// </summary>
        public bool Check_DongleEnd_CMD_AO()
        {
            if (true != END_INIT)
            {
                return false;
            }

            string spec_code = GetSendData("strSpecCode");
            if (spec_code == "A0" || spec_code == "4A" || spec_code == "8A")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the old link, builds the frame with MakeSpec, and sends it over TCP or serial
        /// with a timeout in seconds. It returns once the frame is written; the reply arrives later
        /// through the receive path. With param_b_init set and a command other than A0, it sends A0
        /// first and keeps the command for DataRecvComplete to send afterwards.
        /// </summary>
        public bool DongleTrans(string param_c_code, bool param_b_init = false)
        {
            bool b_result = false;
            int n_timeout = 0;
            int n_send_len = 0;

            try
            {
                // 서명패드는 통신을 계속 유지 해야한다.
                if (m_nSpec_Type == TYPE_SPEC.PAD)
                {
                    // On a sign pad the link stays open for A2.
                    if (param_c_code != "A2")
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }

                // 버퍼를 초기화
                Init_recv_buffer();
                // Clears the receive-side data, so a reply to this command never mixes with fields
                // parsed from the last one.
                InitData(INIT_DATA.RECV);

                byte[] cSend;

                // 동글 초기화 명령어가 아니라면 명령어 전송
                if (true == param_b_init && "A0" != param_c_code)
                {
                    // Later, DataRecvComplete sends the held command after A0 succeeds.
                    b_req_init = true;

                    if (m_nSpec_Type == TYPE_SPEC.PAD)
                    {
                        SetSendData("strVAN", "19");
                    }

                    n_send_len = MakeSpec("A0", out cSend);

                    if (0 < n_send_len)
                    {
                        // Stores the held command; DataRecvComplete reads it back from strSpecCode
                        // when the A0 reply comes in. The A0 wait is fixed at 2 seconds.
                        SetSendData("strSpecCode", param_c_code);
                        n_timeout = 2;
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] TIMEOUT[{2}]", m_serial_port.PortName, "A0", n_timeout));
                    }
                    else
                    {
                        return b_result;
                    }
                }
                else
                {
                    b_req_init = false;

                    if (TYPE_SPEC.PAD == m_nSpec_Type && "A0" == param_c_code)
                    {
                        SetSendData("strVAN", "19");
                    }

                    n_send_len = MakeSpec(param_c_code, out cSend);

                    if (0 >= n_send_len)
                    {
                        return b_result;
                    }

                    // The caller may set strTimeOut in seconds; missing or non-positive values
                    // give 2 seconds for A0 and 30 seconds for any other command.
                    int.TryParse(GetSendData("strTimeOut"), out n_timeout);
                    if (0 >= n_timeout)
                    {
                        if ("A0" == param_c_code)
                        {
                            n_timeout = 2;
                        }
                        else
                        {
                            n_timeout = 30;
                        }
                    }

                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] TIMEOUT[{2}]", m_serial_port.PortName, param_c_code, n_timeout));
                }

                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TRACE, m_LogRole, string.Format("[{0}] => [{1}] TIMEOUT[{2}] - LEN[{3}] DATA[{4}]", 
                    m_serial_port.PortName, (true == param_b_init ? "A0" : param_c_code), n_timeout, n_send_len, BralaRel.Common.ClsString.ByteArrayToHexString(cSend, n_send_len)));

                // TCP로 전송
                if (true == m_bTransTCP)
                {
                    b_result = SendTCP(cSend, n_send_len, n_timeout * 1000);
                    if (true == b_result)
                    {
                        RecvEventTCP(n_timeout);
                    }
                }
                else
                {
                    // Clearing the stream makes any RecvEventTCP loop left from a TCP exchange see
                    // a changed stream and stop.
                    m_pNetSteram = null;
                    // The 5-second open timer runs only around Open; on timeout its handler ends
                    // the retry loop.
                    StartTimer(m_open_timer, 5000);
                    if (true == Open())
                    {
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [{1}] 포트 OPEN 성공", m_serial_port.PortName, (true == param_b_init ? "A0" : param_c_code)));
                        StopTimer(m_open_timer);

                        PrintSendData(m_LogRole, (false == param_b_init) ? true : false);

                        // The receive timer starts before the write, so the wait covers the whole
                        // exchange, including a slow write.
                        StartTimer(m_recv_timer, n_timeout * 1000);
                        if (true == Send(cSend, n_send_len))
                        {
                            b_result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "DongleTrans");
            }
            finally
            {
                // Any failed path, including the early returns, closes the link here, which also
                // stops timers started above.
                if (false == b_result)
                {
                    Close();
                }
            }
            return b_result;
        }

        /// <summary>
        /// Connects only when there is no client or it is disconnected, then writes the frame with
        /// a 3-second write timeout and starts the receive timer. Returns false on a failed connect
        /// or any exception.
        /// </summary>
        private bool SendTCP(byte[] param_c_send, int param_n_len, int param_n_timeout = 3)
        {
            try
            {
                // TCP로 연결 됐는지 확인
                if (null == m_pTcpClient || false == m_pTcpClient.Connected)
                {
                    m_pTcpClient = new TcpClient();

                    BralaRel.Common.ClsFunc.ConnetTimeout(m_pTcpClient, m_sTCP_IP, m_nPortNum, 3);
                }

                if (false == m_pTcpClient.Connected)
                {
                    // 단말기 TCP 접속실패
                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, "단말기 TCP 접속실패");
                    return false;
                }

                m_pNetSteram = m_pTcpClient.GetStream();
                m_pNetSteram.WriteTimeout = 3000;
                m_pNetSteram.Write(param_c_send, 0, param_n_len);

                StartTimer(m_recv_timer, param_n_timeout * 1000);
                return true;
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "SendTCP");
            }
            return false;
        }

        /// <summary>
        /// Handles a finished frame or an error code. On "00" the frame is parsed; an unparsable
        /// frame gives "42", and other codes are stored as strResCd unchanged. It then publishes
        /// the result, except in the two early returns.
        /// </summary>
        private void DataRecvComplete(string param_s_result_code)
        {
            try
            {
                if (param_s_result_code == "00")
                {
                    // A 0xB6 reply to A6 is dropped without publishing; the link and timer stay as
                    // they are, so the next frame can still arrive.
                    if (m_cRecv[3] == 0xB6 && GetSendData("strSpecCode") == "A6")
                    {
                        Init_recv_buffer();
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [B6] 실시간 핀입력 응답 (무시함)", m_serial_port.PortName));
                        return;
                    }

                    // 수신 데이터 파싱
                    if (true == ParseSpec(m_cRecv))
                    {
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TRACE, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}] LEN[{3}] DATA[{4}]", 
                            m_serial_port.PortName, GetRecvData("strSpecCode"), GetRecvData("strResCd"), m_nRecvLen, BralaRel.Common.ClsString.ByteArrayToHexString(m_cRecv, m_nRecvLen)));
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", 
                            m_serial_port.PortName, GetRecvData("strSpecCode"), GetRecvData("strResCd")));
                        PrintRecvData(m_LogRole);

                        if (true == (GetRecvData("strResCd") == "00"))
                        {
                            // Only a successful parsed reply reaches SaveDongleInfo.
                            SaveDongleInfo(false, false);

                            if (true == b_req_init)
                            {
                                bool b_result;

                                // 동글 초기화 명령어를 보냈다면, 원래의 명령어 전송
                                b_result = DongleTrans(GetSendData("strSpecCode"));
                                if (true == b_result)
                                {
                                    return;
                                }
                                else
                                {
                                    // If the held command cannot be sent, the A0 success becomes
                                    // "40".
                                    SetRecvData("strResCd", "40");
                                }
                            }
                        }
                    }
                    else
                    {
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, GetSendData("strSpecCode"), "42"));
                        SetRecvData("strResCd", "42");
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}] LEN[{3}] DATA[{4}]", 
                            m_serial_port.PortName, GetRecvData("strSpecCode"), GetRecvData("strResCd"), m_nRecvLen, BralaRel.Common.ClsString.ByteArrayToHexString(m_cRecv, m_nRecvLen)));
                    }
                }
                else
                {
                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}]", m_serial_port.PortName, GetSendData("strSpecCode"), param_s_result_code));
                    SetRecvData("strResCd", param_s_result_code);
                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] 응답코드[{2}] LEN[{3}] DATA[{4}]", 
                        m_serial_port.PortName, GetRecvData("strSpecCode"), GetRecvData("strResCd"), m_nRecvLen, BralaRel.Common.ClsString.ByteArrayToHexString(m_cRecv, m_nRecvLen)));
                }
            }
            catch (Exception ex)
            {   
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "DataRecvComplete");
                // Exceptions while parsing still publish, with code "99".
                SetRecvData("strResCd", "99");
            }
            // PublisherEvent closes the link, so each published result ends the exchange.
            PublisherEvent();
        }

        /// <summary>
        /// Decodes sign-pad coordinate records 6 bytes each, taking bytes 2 and 3 of each record as
        /// x and y. Leftover bytes move to the buffer start to join the next read. Example: 15
        /// buffered bytes give two records (indexes 0 and 6), and 3 bytes stay for the next call.
        /// </summary>
        private void SignDataRecv()
        {
            try
            {
                int n_recv_len = m_nRecvLen;
                int n_tmp_idx = 0;
                // Copies the buffer, then clears it, so the leftover bytes can be written back
                // from the copy.
                byte[] c_recv_tmp = new byte[n_recv_len + 1];

                Buffer.BlockCopy(m_cRecv, 0, c_recv_tmp, 0, n_recv_len);
                Init_recv_buffer();

                System.Collections.ArrayList aCoordNList = new System.Collections.ArrayList();
                byte[] c_x = new byte[2];
                byte[] c_y = new byte[2];

                while (n_recv_len >= (n_tmp_idx + 6))
                {
                    // Only the first byte of each 2-byte array is ever written, so each coordinate
                    // comes out between 0 and 255.
                    c_x[0] = c_recv_tmp[n_tmp_idx + 2];
                    c_y[0] = c_recv_tmp[n_tmp_idx + 3];

                    int[] coord = { BitConverter.ToInt16(c_x, 0), BitConverter.ToInt16(c_y, 0) };
                    aCoordNList.Add(coord);

                    n_tmp_idx += 6;
                }

                if (0 < (n_recv_len - n_tmp_idx))
                {
                    m_nRecvLen = n_recv_len - n_tmp_idx;
                    Buffer.BlockCopy(c_recv_tmp, n_tmp_idx, m_cRecv, 0, m_nRecvLen);
                }

                if ((0 < aCoordNList.Count) && (null != Event_dongle_result))
                {
                    SetRecvData("strSpecCode", "B1");

                    // Coordinates are raised straight to the current handlers with "00" and the
                    // link stays open, so more records can follow.
                    Event_dongle_result(this, new PublisherEventArgs("00", aCoordNList));
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "SignDataRecv");
            }
        }

        /// <summary>
        /// Looks only at the serial port; a TCP link never counts as open here.
        /// </summary>
        public bool IsOpen()
        {
            bool b_ret = false;

            try
            {
                if (null != m_serial_port)
                {
                    b_ret = m_serial_port.IsOpen;
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, ex.ToString(), "IsOpen");
            }

            return b_ret;
        }

        /// <summary>
        /// Opens the serial port with retries 50 ms apart: 20 tries, or 40 for a sign pad. The loop
        /// ends early if the open timer has fired and cleared m_bOpenTime. Returns the port's final
        /// IsOpen.
        /// </summary>
        public bool Open()
        {
            int n_try_count;
            string s_ex = string.Empty;
            
            try
            {
                if (false == m_serial_port.IsOpen)
                {
                    if (m_nPortNum < 0)
                    {
                        return false;
                    }

                    if (TYPE_SPEC.PAD == m_nSpec_Type)
                    {
                        n_try_count = 40;
                    }
                    else
                    {
                        n_try_count = 20;
                    }

                    // 0 -> 20 (약 1초 정도 소요), 10 -> 40
                    for (int i = 0; i < n_try_count; i++)
                    {
                        try
                        {
                            m_serial_port.Open();
                            if (true == m_serial_port.IsOpen)
                            {
                                // Drops bytes left in the driver buffers, so the reply is not
                                // mixed with old data.
                                m_serial_port.DiscardInBuffer();
                                m_serial_port.DiscardOutBuffer();
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (0 == i)
                            {
                                // Only the first failure is kept, and it is logged once after all
                                // tries fail.
                                s_ex = ex.ToString();
                            }
                        }

                        if (false == m_bOpenTime)
                        {
                            BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] OPEN 타이머 종료로 인한 루프종료", m_serial_port.PortName, GetSendData("strSpecCode")));
                            break;
                        }
                        System.Threading.Thread.Sleep(50);
                    }

                    if (false == m_serial_port.IsOpen)
                    {
                        // 시리얼포트 오픈실패
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, s_ex);
                    }
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "Open");
            }
            return m_serial_port.IsOpen;
        }

        /// <summary>
        /// Stops both timers, closes the serial port, and drops the TCP client and stream. Dropping
        /// the stream also ends any RecvEventTCP loop.
        /// </summary>
        public void Close(bool bOpenTimeout = false)
        {
            try
            {
                StopTimer(m_open_timer);
                StopTimer(m_recv_timer);

                if ((true == bOpenTimeout) || (null != m_serial_port && true == m_serial_port.IsOpen))
                {
                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] 포트 CLOSE", m_serial_port.PortName));
                    // After an open timeout the port may not be open, and the discard calls and
                    // BaseStream throw on a closed port, so only Close is called then.
                    if (false == bOpenTimeout)
                    {
                        m_serial_port.DiscardInBuffer();
                        m_serial_port.DiscardOutBuffer();
                        m_serial_port.BaseStream.Close();
                    }
                    m_serial_port.Close();
                }

                // TCP연결 해제
                if (null != m_pTcpClient)
                {
                    m_pTcpClient.Close();
                    m_pTcpClient = null;
                }

                // Stream 연결 해제
                if (null != m_pNetSteram)
                {
                    m_pNetSteram.Close();
                    m_pNetSteram = null;
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, ex.ToString(), "Close");
            }
        }

        /* 단말기로 data 송신 */
        public bool Send(byte[] param_c_data, int param_n_len)
        {
            try
            {
                if (m_serial_port.IsOpen)
                {
                    int n_offset = 0;
                    int n_write_len = 0;

                    /* write buff size가 1024이므로 1024 이상인경우 */
                    do
                    {
                        n_write_len = param_n_len - n_offset;
                        if (n_write_len >= 1024)
                        {
                            m_serial_port.Write(param_c_data, n_offset, 1024);
                            n_offset += 1024;
                        }
                        else
                        {
                            m_serial_port.Write(param_c_data, n_offset, n_write_len);
                            n_offset += n_write_len;
                        }
                    }
                    while (n_offset < param_n_len);

                    return true;
                }
            }
            catch (Exception ex)
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "Send");
            }

            return false;
        }

        /// <summary>
        /// Runs on the serial port's event thread each time bytes arrive. It appends them to
        /// m_cRecv and checks for a full frame, which is STX, two length bytes (high first), the
        /// body, ETX at length+2 and LRC at length+3, so length+4 bytes in all. Nothing happens
        /// until more than three bytes are buffered.
        /// </summary>
        private void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (null == m_serial_port || false == m_serial_port.IsOpen)
            {
                return;
            }

            try
            {
                int n_recv_len = m_serial_port.BytesToRead;

                byte[] c_recv_tmp = new byte[n_recv_len];
                n_recv_len = m_serial_port.Read(c_recv_tmp, 0, n_recv_len);

                if (0 < n_recv_len)
                {
                    // Data that would overflow the buffer ends the exchange with "40".
                    if (m_nRecvLen + n_recv_len > m_cRecv.Length)
                    {
                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] : 전문수신 실패 LEN[{2}] TOTLEN[{3}]", 
                            m_serial_port.PortName, GetSendData("strSpecCode"), m_nRecvLen + n_recv_len, m_cRecv.Length));
                        DataRecvComplete("40");
                        return;
                    }

                    Buffer.BlockCopy(c_recv_tmp, 0, m_cRecv, m_nRecvLen, n_recv_len);
                    m_nRecvLen += n_recv_len;

                    if (3 < m_nRecvLen)
                    {
                        // 서명패드의 서명데이터 수신
                        if (m_nSpec_Type == TYPE_SPEC.PAD && GetSendData("strSpecCode") == "A1" && m_cRecv[1] == 0xB1)
                        {
                            if (m_cRecv[2] == 0xEE && m_cRecv[3] == 0xEE && m_cRecv[4] == 0x03 && m_cRecv[5] == 0xB2)
                            {
                                SetRecvData("strSpecCode", "B1");
                                DataRecvComplete("97");
                            }
                            else
                            {
                                SignDataRecv();
                            }

                            return;
                        }


                        // Builds a little-endian Int16 from the high and low length bytes.
                        // Example: bytes 0x00 0x05 give 5, so the frame is complete at 9 bytes.
                        // Values above 0x7FFF come out negative and are rejected.
                        byte[] n_len = { m_cRecv[2], m_cRecv[1] };
                        int n_res_len = BitConverter.ToInt16(n_len, 0);
                        if (n_res_len < 0 || (n_res_len + 4) > m_cRecv.Length)
                        {
                            DataRecvComplete("41");
                            return;
                        }
                        // A frame that is still short just waits for the next DataReceived; the
                        // receive timer limits that wait.
                        if (m_nRecvLen >= (n_res_len + 4))
                        {
                            // STX, ETX, LRC 확인
                            if (m_cRecv[0] == 0x02 && m_cRecv[n_res_len + 2] == 0x03)
                            {
                                // 체크섬 확인
                                if (m_cRecv[n_res_len + 3] == CalcLrc(m_cRecv, n_res_len + 4))
                                {
                                    if (m_nSpec_Type == TYPE_SPEC.PAD)
                                    {
                                        if (m_cRecv[3] == 0xB3 || m_cRecv[3] == 0xB4)
                                        {
                                            BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [EOT] 전송", m_serial_port.PortName));
                                            // The EOT frame is written before DataRecvComplete,
                                            // because publishing closes the port.
                                            Send(m_cEOT, 6);
                                        }
                                    }

                                    DataRecvComplete("00");
                                }
                                else
                                {
                                    DataRecvComplete("33");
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
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.TOAST, m_LogRole, ex.ToString(), "SerialDataReceived");
            }
        }

        /// <summary>
        /// Reads replies from the TCP stream on a worker task. Each pass reads three header bytes
        /// and then the rest of the frame, and passes the result to DataRecvComplete. The loop runs
        /// as long as m_pNetSteram is the stream it started with, so a Close or a new exchange ends
        /// it.
        /// </summary>
        private async void RecvEventTCP(int nTimeOut)
        {
            await Task.Run(() =>
            {
                try
                {
                    // A read that goes past this timeout throws, and the catch turns that into
                    // "40".
                    m_pNetSteram.ReadTimeout = nTimeOut * 1000;
                    NetworkStream pStream = m_pNetSteram;
                     

                    while (null != m_pNetSteram && pStream == m_pNetSteram)
                    {
                        // 전문 길이 수신
                        int n_head_len;
                        do
                        {
                            // Reads only up to the third header byte. In sign mode a buffer
                            // already holding 3 leftover bytes reads 3 more, so one full 6-byte
                            // record is ready.
                            n_head_len = m_pNetSteram.Read(m_cRecv, m_nRecvLen, (m_nRecvLen < 3) ? (3 - m_nRecvLen) : 3);
                            m_nRecvLen += n_head_len;
                        }
                        while (0 < n_head_len && m_nRecvLen < 3);
                        // A read of zero bytes means the peer closed the connection; that ends the
                        // exchange with "40" in the else branch.
                        if (0 < n_head_len && m_nRecvLen >= 3)
                        {
                            // Pad sign data over TCP is decoded three bytes at a time with no
                            // end-pattern check.
                            if (m_nSpec_Type == TYPE_SPEC.PAD && GetSendData("strSpecCode") == "A1" && m_cRecv[1] == 0xB1)
                            {
                                SignDataRecv();
                            }
                            else
                            {
                                int n_recv_len;
                                byte[] n_len = { m_cRecv[2], m_cRecv[1] };
                                int n_res_len = BitConverter.ToInt16(n_len, 0);
                                // After the 3 header bytes this totals length+4, the same size as
                                // the serial check: header, body, ETX and LRC.
                                int n_read_cnt = m_nRecvLen + n_res_len + 1;

                                if (n_res_len < 0 || n_read_cnt > m_cRecv.Length)
                                {
                                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] : 전문수신 실패 LEN[{2}] TOTLEN[{3}]", 
                                        m_serial_port.PortName, GetSendData("strSpecCode"), m_nRecvLen, n_read_cnt));
                                    DataRecvComplete("41");
                                    break;
                                }

                                // 수신전문 완료될때 까지 수신
                                while (m_nRecvLen < n_read_cnt)
                                {
                                    n_recv_len = m_pNetSteram.Read(m_cRecv, m_nRecvLen, n_read_cnt - m_nRecvLen);
                                    if (0 >= n_recv_len)
                                    {
                                        break;
                                    }
                                    m_nRecvLen += n_recv_len;
                                }

                                if ((0 >= m_nRecvLen) || (m_nRecvLen != n_read_cnt))
                                {
                                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] : 전문수신 실패 LEN[{2}] TOTLEN[{3}]", 
                                        m_serial_port.PortName, GetSendData("strSpecCode"), m_nRecvLen, n_read_cnt));
                                    DataRecvComplete("40");
                                    break;
                                }

                                // STX, ETX 여부 확인
                                if (m_cRecv[0] != 0x02 || m_cRecv[m_nRecvLen - 2] != 0x03)
                                {
                                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, string.Format("[{0}] <= [{1}] : 전문체크 실패 STX[{2}] ETX[{3}]", 
                                        m_serial_port.PortName, GetSendData("strSpecCode"), (char)m_cRecv[0], (char)m_cRecv[m_nRecvLen - 2]));
                                    DataRecvComplete("41");
                                    break;
                                }

                                // 체크섬 확인
                                byte lrc = CalcLrc(m_cRecv, m_nRecvLen);
                                if (m_cRecv[m_nRecvLen - 1] != lrc)
                                {
                                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, BralaRel.Common.Log_RolesT.VAN, 
                                        string.Format("[{0}] <= [{1}] : 전문체크 실패 LRC[{2}] CHECK_LRC[{3}]", m_serial_port.PortName, GetSendData("strSpecCode"), (char)m_cRecv[m_nRecvLen - 1], (char)lrc));
                                    DataRecvComplete("33");
                                    break;
                                }

                                // 서명패드 TCP일때 ACK
                                if (m_nSpec_Type == TYPE_SPEC.PAD)
                                {
                                    if (m_cRecv[3] == 0xB3 || m_cRecv[3] == 0xB4)
                                    {
                                        BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, m_LogRole, string.Format("[{0}] => [EOT] 전송", m_serial_port.PortName));
                                        // Goes through SendTCP, which writes on the current stream
                                        // and restarts the receive timer.
                                        SendTCP(m_cEOT, 6);
                                    }
                                }
                                
                                // A published result closes the stream and ends the loop; an
                                // ignored B6 reply keeps the stream, so the loop reads the next
                                // frame.
                                DataRecvComplete("00");
                            }
                        }
                        else
                        {
                            DataRecvComplete("40");
                            break;
                        }
                    }

                    
                }
                catch (Exception ex)
                {
                    BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.ERROR, m_LogRole, ex.ToString(), "RecvEventTCP");
                    DataRecvComplete("40");
                }
                return;
            });
        }
        #endregion


        #endregion
    }
}
