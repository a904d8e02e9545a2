/*
 * Runs the cash-transaction entry window. It collects a number typed on the on-screen keypad or
 * the keyboard, keyed on a separate sign pad, or read by swiping on the IC reader. The reader
 * encrypts the value with an A6 command, and the window closes with a result code written into the
 * shared App.g_clsPayData. Unless TRACK2 is already filled, Window_Loaded starts the reader with
 * A0, whose reply leads to Call_Reader and Call_SignPAD, then arms a once-per-second countdown and
 * a window-message hook. Device replies arrive on Event_dongle_result and are moved onto the UI
 * thread before touching controls, and every close goes through Exit.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using BralaRel.BizPos;
using static BralaRel.Define.ClsEnum;

namespace BralaRel
{
    /// <summary>
    /// Cash_Insert.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Cash_Insert : Window
    {
        //-------------------------------------------------------------------------------
        bool m_bReader;
        /// <summary>
        /// Set once a sign-pad A3 session is open, so KeyinEncrypt and Exit know to send the end
        /// command to the pad; m_bReader above plays the same role for the IC reader.
        /// </summary>
        bool m_bSignPad;
        //-------------------------------------------------------------------------------
        string m_strPin = string.Empty;
        /// <summary>
        /// m_strPin above is what the text box shows, possibly with '*' masks; this holds the plain
        /// digits that are actually encrypted, and Pin_Masking keeps the two in step.
        /// </summary>
        string m_strOrgPin = string.Empty;
        /// <summary>
        /// Scratch buffer used only while Pin_Masking builds the masked display string.
        /// </summary>
        string m_sMaskPin = string.Empty;

        /// <summary>
        /// Seconds left before the window exits with R214; reloaded from the pay data's TimeOut in
        /// SetControl and on every digit.
        /// </summary>
        int m_nTimeOut = 30;
        Timer m_timer = new Timer();
        /// <summary>
        /// One-shot guard for KeyinEncrypt; it is never cleared, so only the first encryption
        /// attempt runs.
        /// </summary>
        bool m_bEncKeyin;
        /// <summary>
        /// Tracks whether Timer_Elapsed is attached, so StopTimer detaches it only once.
        /// </summary>
        bool m_bTimer;

        /// <summary>
        /// Pay and sign-pad data are the App-wide instances, so everything written here and later
        /// is shared with the rest of the program through App.
        /// </summary>
        ClsPayData m_clsPayData;
        public ClsSignPadData m_clsSignPadData;
        public ClsSerial m_cls_IC_Serial;
        public ClsSerial m_cls_PAD_Serial;

        //-------------------------------------------------------------------------------
        
        private static IntPtr m_Handle = IntPtr.Zero;
        //-------------------------------------------------------------------------------
        public Cash_Insert()
        {
            InitializeComponent();

            // The sign-pad data is reset, then given a 20-character limit, the total amount line
            // and a prompt; the amount formats TOTAmt with thousands separators, e.g. 15000
            // becomes "15,000원".
            m_clsPayData = App.g_clsPayData;
            m_clsSignPadData = App.g_clsBizSignPadData;
            m_clsSignPadData.Init();
            // Kept as a string; Pin_Input parses it with NvlToInt32 on every digit.
            m_clsSignPadData.PinMaxLen = "20";
            m_clsSignPadData.SignPadMsg1 = string.Format("{0:#,0}{1}", ClsString.NvlToInt64(m_clsPayData.TOTAmt), "원");
            m_clsSignPadData.SignPadMsg2 = (string)FindResource("Cash_Insert_Num");
            m_cls_PAD_Serial = App.g_clsSerial_BizPAD;

            // Reuses the reader port already recorded in the pay data if there is one, otherwise
            // the global IC port, and writes the choice back so later steps see the same port.
            if (null == m_clsPayData.Cls_Res_Serial)
            { 
                m_cls_IC_Serial = App.g_clsSerial_IC;
            }
            else
            {
                m_cls_IC_Serial = m_clsPayData.Cls_Res_Serial;
            }
            m_clsPayData.Cls_Res_Serial = m_cls_IC_Serial;
            // The swipe picture stays hidden until the reader accepts A6 in Call_Reader.
            this.img_card_swipe.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 윈도우메시지로 오는 취소메시지 처리
        /// </summary>
        public void Window_Cancel()
        {
            // Posts rather than calling Exit, so a cancel requested from another thread is handled
            // on the window's thread by WndProc's EVENT_CANCEL case; it relies on the static
            // m_Handle set by EnableWinProc.
            ClsWin32Api.PostMessage(m_Handle, (uint)ClsWin32Api.WM_POPUP.EVENT_CANCEL, (IntPtr)0, (IntPtr)0);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);

            if (ClsDefine.IsTestPay())
            {
                this.tb_Test_Mode.Visibility = Visibility.Visible;
            }

            // A KEY_IN transaction that arrives with TRACK2 filled skips all input: the window is
            // hidden, the value is checked by isCashPlain (second argument true when CashType is
            // "1"), then encrypted or rejected with R111. The early return means no timer, hook or
            // device session starts on this path.
            if (m_clsPayData.TX_Type == ENUM_TX_TYPE.KEY_IN)
            {
                if (m_clsPayData.TRACK2.Length > 0)
                {
                    ClsFunc.SetWindowHide(this);
                    
                    if (ClsDefine.isCashPlain(m_clsPayData.TRACK2, m_clsPayData.CashType == "1"))
                    {
                        KeyinEncrypt(m_clsPayData.TRACK2);
                    }
                    else
                    {
                        Exit("R111", ENUM_RES_CODE.VCAT);
                    }
                    return;
                }
            }

            // The resource text holds line breaks as the literal characters \r\n, which are turned
            // into real newlines here and in the other prompts.
            SetTextPin(((string)FindResource("Cash_Insert_Phone")).Replace("\\r\\n", Environment.NewLine));

            // Asks the IC reader for A0 with two retries and no message box; when the request goes
            // out, the rest of the device setup waits for the reply in Event_Dongel_IC_A0. If it
            // can't be sent, the COM port error is shown (only for PortNum >= 0) and the sign pad
            // is tried directly.
            if (ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false/*bMsgDisplay*/, 2/*nRetryCnt*/))
            {
                m_cls_IC_Serial.Event_dongle_result += Event_Dongel_IC_A0;
            }
            else
            {
                if (m_cls_IC_Serial.PortNum >= 0)
                {
                    this.Text_Reader_Err.Visibility = Visibility.Visible;
                            this.Text_Reader_Err.Text = string.Format("{0} {1} {2} [COM{3}]",
                                                                                   (string)FindResource("reader"),
                                                                                   (string)FindResource("request"),
                                                                                   (string)FindResource("error"),
                                                                                   m_cls_IC_Serial.PortNum);
                }

                // 리더기 사용 불가 : 화면 변경 없이 기존 "휴대폰 화면" 유지.
                Call_SignPAD();
            }

            // Reached on both branches above; the message hook needs the window's HwndSource,
            // which exists once Loaded fires.
            SetControl();
        }

        private void Call_Reader()
        {
            // Swipe is offered only when the reader's software name passes Check_IC_MSR; TrType
            // and TX_Type get their swipe values before A6 is sent, so a swipe reply finds them in
            // place. A failed A6 leaves the window on keypad entry with an error line.
            if (ClsDefine.Check_IC_MSR(m_cls_IC_Serial.GetDongleInfo("strSwName")))
            {
                m_clsPayData.TrType = "1";
                m_clsPayData.TX_Type = ENUM_TX_TYPE.SWIPE;
                if (ClsBizDongle.Dongle_CMD_A6(m_cls_IC_Serial, m_clsPayData, true, false))
                {
                    this.img_card_swipe.Visibility = Visibility.Visible;
                    SetTextPin(((string)FindResource("Cash_Insert_Guide")).Replace("\\r\\n", Environment.NewLine));
                    m_cls_IC_Serial.Event_dongle_result += Event_Dongle_SWIPE;
                    // Makes Exit send the end command to the reader.
                    m_bReader = true;
                }
                else
                {
                    if (m_cls_IC_Serial.PortNum >= 0)
                    {
                        this.Text_Reader_Err.Visibility = Visibility.Visible;
                        this.Text_Reader_Err.Text = string.Format("{0} {1} {2} [COM{3}]",
                                                                                   (string)FindResource("reader"),
                                                                                   (string)FindResource("request"),
                                                                                   (string)FindResource("error"),
                                                                                   m_cls_IC_Serial.PortNum);
                    }
                }
            }
        }

        private void Call_SignPAD()
        {
            // The sign pad is skipped only when the IC reader is itself a PIN pad on the same port
            // as the pad; otherwise it is started unless ClsConfig.m_sSign_SelfYN reads as true. A
            // successful A3 leaves the pad waiting for digits, which arrive in Event_SignPAD.
            if (!ClsDefine.Check_IC_PIN_Pad(m_cls_IC_Serial.PortNum, m_cls_IC_Serial.GetDongleInfo("strSwName")) || m_cls_IC_Serial.PortNum != App.g_clsSerial_BizPAD.PortNum)
            {
                if (!ClsString.NvlToBool(ClsConfig.m_sSign_SelfYN))
                {
                    if (ClsBizDongle.SignPAD_CMD_A3(m_cls_PAD_Serial, m_clsSignPadData, true))
                    {
                        m_bSignPad = true;
                        m_cls_PAD_Serial.Event_dongle_result += Event_SignPAD;
                    }
                }
            }
        }

        //-------------------------------------------------------------------------------
        // 화면 제어 함수
        //-------------------------------------------------------------------------------
        private void SetControl()
        {
            // The countdown starts from the pay data's TimeOut; Pin_Input restores the same value
            // on every digit.
            m_nTimeOut = m_clsPayData.TimeOut;
            this.txt_timer.Text = m_nTimeOut.ToString();

            EnableWinProc();
            StartTimer(1000);
        }

        private void SetTextPin(string strMsg)
        {
            // The prompt is always stored in InfoMsg but only shown while no digits are entered,
            // so a device event never overwrites digits already on screen.
            m_clsSignPadData.InfoMsg = strMsg;
            if (m_strOrgPin.Length <= 0)
            {
                this.Text_Pin.Text = m_clsSignPadData.InfoMsg;
            }
        }
        //-------------------------------------------------------------------------------
        // 타이머 이벤트
        //-------------------------------------------------------------------------------
        private void StartTimer(int param_n_interval)
        {
            // Stopping first keeps a repeated StartTimer from attaching Timer_Elapsed twice, which
            // would make the countdown drop two steps per tick.
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }

        private void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
            }
            m_bTimer = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the tick re-queues
            // itself on the dispatcher before touching controls or m_nTimeOut; the device
            // callbacks below use the same pattern.
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => { Timer_Elapsed(sender, e); }));
                return;
            }

            // Post-decrement compares before the value drops: with TimeOut 30 the ticks show 29
            // down to 0, and the 31st tick sees 0 and exits with R214.
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();
                Exit("R214", ENUM_RES_CODE.VCAT);
                return;
            }

            this.txt_timer.Text = m_nTimeOut.ToString();
        }

        //-------------------------------------------------------------------------------
        // 전문기 통신 제어
        //-------------------------------------------------------------------------------
        private void KeyinEncrypt(string strPinData)
        {
            // Later OK presses, pad replies or repeated calls return here once an attempt has
            // begun.
            if (m_bEncKeyin)
            {
                return;
            }

            m_bEncKeyin = true;

            m_clsPayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
                
            // A value longer than six characters whose first six, as taken by SubStringB, are
            // "154420" has every "=" removed before it is stored; Event_Dongle_KEYIN checks the
            // same prefix.
            if (strPinData.Length > 6 && ClsString.SubStringB(strPinData, 0, 6, false) == "154420")
            {
                strPinData = strPinData.Replace("=", "");
            }

            m_clsPayData.TRACK2 = strPinData;

            // The pad session is ended before the reader is asked to encrypt, whichever source
            // supplied the digits.
            if (m_bSignPad)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_PAD_Serial, false);
                m_bSignPad = false;
            }

            // A6 with the flags reversed from Call_Reader sends TRACK2 to the reader for
            // encryption; the result comes back in Event_Dongle_KEYIN, and a send failure goes
            // straight to KeyinEncryptError.
            if (ClsBizDongle.Dongle_CMD_A6(m_cls_IC_Serial, m_clsPayData, false, true))
            {
                m_cls_IC_Serial.Event_dongle_result += Event_Dongle_KEYIN;
                m_bReader = true;
            }
            else
            {
                KeyinEncryptError(m_clsPayData.TRACK2);
            }
        }

        private void KeyinEncryptError(string strPinData)
        {
            // When the reader cannot encrypt, digits that still pass isCashPlain are accepted as
            // they are, with TRACK2_CRYPT set false and result "00" from the DONGLE table;
            // anything else ends with R104.
            if (ClsDefine.isCashPlain(strPinData, m_clsPayData.CashType == "1"))
            {
                m_clsPayData.TRACK2_CRYPT = false;
                Exit("00", ENUM_RES_CODE.DONGLE);
            }
            else
            {
                Exit("R104", ENUM_RES_CODE.VCAT);
            }
        }

        //-------------------------------------------------------------------------------
        // 전문기 콜백 처리
        //-------------------------------------------------------------------------------
        void Event_Dongel_IC_A0(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => { Event_Dongel_IC_A0(sender, e); }));
                return;
            }

            ClsSerial cls = (ClsSerial)sender;

            string strResCd = cls.GetRecvData("strResCd");
            // Only an A0 reply with result "00" opens the swipe path; any other reply shows the
            // port error.
            if (cls.GetRecvData("strSpecCode") == "A0" && strResCd == "00")
            {
                Call_Reader();
            }
            else
            {
                if (m_cls_IC_Serial.PortNum >= 0)
                {
                    this.Text_Reader_Err.Visibility = Visibility.Visible;
                    this.Text_Reader_Err.Text = string.Format("{0} {1} {2} [COM{3}]",
                                                                               (string)FindResource("reader"),
                                                                               (string)FindResource("request"),
                                                                               (string)FindResource("error"),
                                                                               m_cls_IC_Serial.PortNum);
                }
            }

            // Runs whatever the A0 result was, so pad entry is still offered when the reader
            // failed.
            Call_SignPAD();
        }

        void Event_SignPAD(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => { Event_SignPAD(sender, e); }));
                return;
            }

            ClsSerial cls = (ClsSerial)sender;

            string strResCd = cls.GetRecvData("strResCd");
            string strSpecCode = cls.GetRecvData("strSpecCode");

            // Only a B3 reply that parsed whole ("00") carries entered digits; any other pad reply
            // is ignored here, so the single encryption attempt is kept for valid digits.
            if (strSpecCode == "B3" && strResCd == "00")
            {
                // The digits keyed on the pad go through the same one-shot encryption as an OK
                // press.
                KeyinEncrypt(cls.GetRecvData("strPinData"));
            }
        }

        void Event_Dongle_SWIPE(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => { Event_Dongle_SWIPE(sender, e); }));
                return;
            }

            ClsSerial cls = (ClsSerial)sender;

            string strResCd = cls.GetRecvData("strResCd");

            // A successful swipe replaces TRACK2 with the encrypted track, stores the KSN and
            // masked card number, and exits with "00" at once; no OK press is needed.
            if (cls.GetRecvData("strSpecCode") == "A6" && strResCd == "00")
            {
                m_clsPayData.Ksn = cls.GetRecvData("strKsn");
                m_clsPayData.TRACK2 = cls.GetRecvData("strEncTrack2");
                m_clsPayData.MaskCardNo = cls.GetRecvData("strMaskCardNo");

                // For a reader that is a PIN pad, strETC starting with "1" marks the data as keyed
                // on the reader, so TX_Type becomes KEY_IN, otherwise the SWIPE set in Call_Reader
                // stays; any other reader is set to SWIPE.
                if (ClsDefine.Check_IC_PIN_Pad(cls.PortNum, cls.GetDongleInfo("strSwName")))
                {
                    if (cls.GetRecvData("strETC").StartsWith("1"))
                    {
                        m_clsPayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
                    }
                }
                else
                {
                    m_clsPayData.TX_Type = ENUM_TX_TYPE.SWIPE;
                }
                Exit(strResCd, ENUM_RES_CODE.DONGLE);
            }
            else
            {
                // A failed or unexpected reply returns to the keypad prompt; the handler stays
                // attached but no new A6 is sent here. The error line with the code and its DONGLE
                // message appears only if no digits are on screen and the reader is an MSR.
                m_clsSignPadData.InfoMsg = ((string)FindResource("Cash_Insert_Phone")).Replace("\\r\\n", Environment.NewLine);
                this.img_card_swipe.Visibility = Visibility.Hidden;

                if (m_strOrgPin.Length <= 0)
                {
                    SetTextPin(m_clsSignPadData.InfoMsg);

                    if (ClsDefine.Check_IC_MSR(m_cls_IC_Serial.GetDongleInfo("strSwName")))
                    {
                        this.Text_Reader_Err.Visibility = Visibility.Visible;
                        this.Text_Reader_Err.Text = string.Format("{0} {1} {2}[{3}] {4}[{5}]",
                                                                                   (string)FindResource("reader"),
                                                                                   (string)FindResource("error"),
                                                                                   (string)FindResource("code"),
                                                                                   strResCd,
                                                                                   (string)FindResource("message"),
                                                                                   ClsCode.GetResMsg(strResCd, ENUM_RES_CODE.DONGLE, false));
                    }
                }
            }
        }

        void Event_Dongle_KEYIN(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => { Event_Dongle_KEYIN(sender, e); }));
                return;
            }

            ClsSerial cls = (ClsSerial)sender;

            string strResCd = cls.GetRecvData("strResCd");

            if (cls.GetRecvData("strSpecCode") == "A6" && strResCd == "00")
            {
                // This test must run before TRACK2 is overwritten below, since it reads the plain
                // value KeyinEncrypt stored; e.g. "154420..." is reported as SWIPE.
                if (m_clsPayData.TRACK2.Length > 6 && ClsString.SubStringB(m_clsPayData.TRACK2, 0, 6, false) == "154420")
                {
                    m_clsPayData.TX_Type = ENUM_TX_TYPE.SWIPE;
                }

                m_clsPayData.Ksn = cls.GetRecvData("strKsn");
                m_clsPayData.TRACK2 = cls.GetRecvData("strEncTrack2");
                m_clsPayData.MaskCardNo = cls.GetRecvData("strMaskCardNo");

                Exit(strResCd, ENUM_RES_CODE.DONGLE);
            }
            else
            {
                // On a reader error the plain digits still in TRACK2 go through the same path as a
                // failed send.
                KeyinEncryptError(m_clsPayData.TRACK2);
            }
        }

        //-------------------------------------------------------------------------------
        // 화면 이벤트
        //-------------------------------------------------------------------------------
        private void Exit(string param_s_rescd, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {
            // Runs before the close guard, so every call, repeated ones included, passes the plain
            // digits to ClearString and stops the timer.
            ClsFunc.ClearString(ref m_strOrgPin);

            StopTimer();

            // Timeout, cancel and device replies can all reach Exit, some queued on the dispatcher
            // after the first has closed the window; the flag makes the rest run once.
            if (m_bClose)
            {
                return;
            }

            m_bClose = true;

            // All four handlers are detached whichever were attached, so the shared serial objects
            // stop calling into this window.
            m_cls_IC_Serial.Event_dongle_result -= Event_Dongel_IC_A0;
            m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_SWIPE;
            m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_KEYIN;
            m_cls_PAD_Serial.Event_dongle_result -= Event_SignPAD;

            // End commands go only to devices whose session flags are set.
            if (m_bReader)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial, false);
            }
            if (m_bSignPad)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_PAD_Serial, false);
            }

            // The result code and its message, looked up in the given code table, are the window's
            // output left in the shared pay data.
            m_clsPayData.ResCd = param_s_rescd;
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum, false);

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CASH, String.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg), "Exit");

            this.Topmost = false;
            Window.GetWindow(this).Close();
        }
        //-------------------------------------------------------------------------------
        // 버튼 이벤트
        //-------------------------------------------------------------------------------
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Same code as Escape and an outside cancel request.
            Exit("R203", ENUM_RES_CODE.VCAT);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Drops the last displayed character; Pin_Masking then sees m_strPin shorter than
            // m_strOrgPin and rebuilds both.
            if (m_strPin.Length > 0)
            {
                m_strPin = m_strPin.Remove(m_strPin.Length - 1, 1);
                Pin_Masking();
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // With digits entered, OK encrypts the plain digits; with none, it only puts the
            // prompt back in the text box.
            if (m_strOrgPin.Length > 0)
            {
                KeyinEncrypt(m_strOrgPin);
                return;
            }

            Text_Pin.Text = m_clsSignPadData.InfoMsg;
        }
        //-------------------------------------------------------------------------------
        // 숫자버튼 이벤트
        //-------------------------------------------------------------------------------
        private void Pin_Input(string param_s_num)
        {
            // Any digit restarts the countdown from TimeOut.
            m_nTimeOut = m_clsPayData.TimeOut;

            // Input stops once the displayed string is longer than PinMaxLen.
            if (m_strPin.Length > ClsString.NvlToInt32(m_clsSignPadData.PinMaxLen))
            {
                return;
            }

            // Validation runs on the plain digits plus the new one, so every prefix must pass
            // isCashPlain; a rejected digit shows a popup and is not added.
            if (!ClsDefine.isCashPlain(m_strOrgPin + param_s_num, m_clsPayData.CashType == "1"))
            {
                ClsMassge.SendPopup("입력검증", "입력이 잘못되었습니다.\r\n다시 입력해주세요.", 0);
                return;
            }

            m_strPin += param_s_num;

            Pin_Masking();
        }

        private void Pin_Init()
        {
            // The Delete key path: both strings and the box are cleared, so the next digit starts
            // a new value.
            m_strPin = "";
            m_strOrgPin = "";
            this.Text_Pin.Text = "";
        }

        private void Pin_Masking()
        {
            // After m_strPin gains or loses one character this rebuilds both strings: a gained
            // character is the last of m_strPin and is appended to the plain digits. The first
            // nRemainSight characters stay plain, none when EncPin is set.
            int nRemainSight = 6; // 평문 노출 개수

            if (m_clsSignPadData.EncPin) // 평문 입력 체크
            {
                nRemainSight = 0;
            }

            //(1) 입력값이 감소된 경우
            if (m_strPin.Length < m_strOrgPin.Length)
            {
                // After a backspace the shown string ends in a '*' that must become the new last
                // plain digit, e.g. "12345678" shown as "123456*8" leaves "123456*", which becomes
                // "1234567". When no masked part remains, the shown characters are plain and
                // become m_strOrgPin.
                if (m_strPin.Length > nRemainSight)
                {
                    //---------------------------
                    // 평문 입력값 처리
                    //---------------------------
                    // 현재 입력값의 우측 값 삭제(BackSpace)
                    m_strPin = m_strPin.Remove(m_strPin.Length - 1, 1);

                    // 원본 입력값의 우측 값 삭제(BackSpace)
                    m_strOrgPin = m_strOrgPin.Remove(m_strOrgPin.Length - 1, 1);

                    // 원본 입력값의 우측 값을 마스킹 스트에 추가
                    m_strPin += m_strOrgPin.Substring(m_strOrgPin.Length - 1, 1);
                }
                else
                {
                    // 전체 마스킹
                    m_strOrgPin = m_strPin;
                }
            }
            //(2) 입력갑이 증가된 경우
            else
            {
                // 원본 입력값에 우측 값 추가
                m_strOrgPin += m_strPin.Substring(m_strPin.Length - 1);
            }

            //---------------------------
            // 마스킹 처리
            //---------------------------
            if (m_clsSignPadData.EncPin)
            {
                // With EncPin set, every character is shown as '*'.
                int nLength = m_strPin.Length;
                m_strPin = "";
                for (int ncnt = 0; ncnt < nLength; ncnt++)
                {
                    m_strPin += "*";
                }
            }
            else
            {
                // Values longer than seven keep the first six and the last character plain and
                // mask the rest, e.g. "0101234567" shows as "010123***7"; up to seven characters
                // show as typed.
                if (m_strPin.Length > nRemainSight + 1)
                {
                    m_sMaskPin = m_strPin.Substring(0, nRemainSight);
                    for (int i = nRemainSight; i < m_strPin.Length - 1; i++)
                    {
                        m_sMaskPin += "*";
                    }

                    m_strPin = m_sMaskPin + m_strPin.Substring(m_strPin.Length - 1);
                }
            }

            this.Text_Pin.Text = m_strPin;
        }

        private void BTN_NUM_1_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("1");
        }

        private void BTN_NUM_2_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("2");
        }

        private void BTN_NUM_3_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("3");
        }

        private void BTN_NUM_4_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("4");
        }

        private void BTN_NUM_5_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("5");
        }

        private void BTN_NUM_6_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("6");
        }

        private void BTN_NUM_7_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("7");
        }

        private void BTN_NUM_8_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("8");
        }

        private void BTN_NUM_9_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("9");
        }

        private void BTN_NUM_0_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("0");
        }
        
        #region 전문기 윈도우 메시지 ##########################################
       
        /// <summary>
        /// Set by the first Exit; later calls return after stopping the timer.
        /// </summary>
        bool m_bClose = false;

        // 윈도우메시지 Handle 초기화 : 입력받을 키 이벤트 리스트 등록
        public void EnableWinProc()
        {
            //Handle
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // m_Handle is static, so the most recently hooked Cash_Insert window receives
            // Window_Cancel and the posted key messages.
            m_Handle = source.Handle;
            // WM_POPUP messages posted to this handle reach WndProc; SetForegroundWindow then
            // brings the window to the front.
            source.AddHook(new HwndSourceHook(WndProc));

            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        // 이벤트 리스트 등록된 이벤트에 대한 메시지받을 때 메시지 출력.
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A P S 키 처리 : 0-1-2-3-4-5-6-7-8-9-취소-확인-백스페이스
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                // Keys are posted as WM_POPUP messages with the WPF Key value in wParam, so
                // keyboard input and messages posted from outside share WndProc; top-row and
                // keypad digits use separate messages because their Key ranges differ.
                ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.WM_POPUP.APSKEY, (IntPtr)e.Key, IntPtr.Zero);
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.WM_POPUP.NUMKEY, (IntPtr)e.Key, IntPtr.Zero);
            }
            else if (e.Key == Key.Enter)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.WM_POPUP.EVENT_ENTER, (IntPtr)e.Key, IntPtr.Zero);
            }
            else if (e.Key == Key.Escape)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.WM_POPUP.EVENT_CANCEL, (IntPtr)e.Key, IntPtr.Zero);
            }
            else if (e.Key == Key.Back)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.WM_POPUP.EVENT_BACK, (IntPtr)e.Key, IntPtr.Zero);
            }
            else if (e.Key == Key.Delete)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.WM_POPUP.NUMKEYALL, (IntPtr)e.Key, IntPtr.Zero);
            }
            // Every key is marked handled, listed or not, so no control in the window receives
            // keyboard input.
            e.Handled = true;
        }

        //윈도우메시지 일 경우 처리
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled starts true and only the default case clears it, so messages this window
            // doesn't define still reach WPF.
            handled = true;

            switch (uMessage)
            {
                case (int)(ClsWin32Api.WM_POPUP.APSKEY):
                    if ((int)wParam >= (int)Key.D0 && (int)wParam <= (int)Key.D9)
                    {
                        // The digit comes from the Key enum offset: Key.D7 minus Key.D0 gives 7;
                        // the range check drops any other wParam.
                        int nKey = ((int)wParam) - (int)Key.D0;
                        Pin_Input(nKey.ToString());
                    }
                    break;
                case (int)(ClsWin32Api.WM_POPUP.NUMKEY):
                    if ((int)wParam >= (int)Key.NumPad0 && (int)wParam <= (int)Key.NumPad9)
                    {
                        // Same offset from Key.NumPad0, e.g. NumPad3 gives 3.
                        int nKey = ((int)wParam) - (int)Key.NumPad0;
                        Pin_Input(nKey.ToString());
                    }
                    break;
                case (int)(ClsWin32Api.WM_POPUP.EVENT_ENTER):
                    // Enter and Backspace raise the OK and Remove buttons' Click events, so they
                    // run the same handlers as a click.
                    OK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, OK));
                    break;
                case (int)(ClsWin32Api.WM_POPUP.NUMKEYALL):
                    Pin_Init();
                    break;
                case (int)(ClsWin32Api.WM_POPUP.EVENT_CANCEL):
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CASH, "취소메시지", "WndProc");
                    // Escape, Window_Cancel and any outside EVENT_CANCEL all end with R203.
                    Exit("R203", ENUM_RES_CODE.VCAT);
                    break;
                case (int)(ClsWin32Api.WM_POPUP.EVENT_BACK):
                    Remove.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, Remove));
                    break;
                default:
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }

        #endregion 전문기 윈도우 메시지 #######################################
    }
}
