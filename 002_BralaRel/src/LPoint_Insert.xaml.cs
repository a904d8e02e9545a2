/*
 * Runs a modal WPF window that collects a customer's phone number for a payment, by keypad, by
 * card swipe on the IC reader, by PIN entry on a sign pad, or by a serial barcode. On load it
 * starts each device that is configured. Each device answers through an event from a serial class,
 * and every handler re-posts itself to the UI thread before it reads the reply. Keyboard keys and
 * the public cancel call are posted as custom window messages and handled in one WndProc hook.
 * Every outcome, whether success, device error, cancel or timeout, goes through Exit. Exit ends
 * the devices that were started, writes a result code and message into the shared pay data, and
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using BralaRel.BizPos;
using static BralaRel.Define.ClsEnum;
using System.Timers;
using System.IO.Ports;


namespace BralaRel
{
    /// <summary>
    /// LPoint_Insert.xaml에 대한 상호 작용 논리
    /// </summary>

    public partial class LPoint_Insert : Window
    {
        /// <summary>
        /// LPoint 번호 입력 화면 클래스
        /// </summary>
        /// 
        #region 상태변수
        private bool m_bReader = false;
        /// <summary>
        /// Set only when the device was started. Exit sends an end command or closes the port only
        /// for devices whose flag is true.
        /// </summary>
        private bool m_bSignPad = false;
        private bool m_bBarcode = false;
        /// <summary>
        /// Guards StopTimer so the Elapsed handler is removed and the timer stopped only after
        /// StartTimer has run.
        /// </summary>
        private bool m_bTimer = false;
        #endregion

        #region 데이터 클래스
        /// <summary>
        /// Shared objects taken from App in the constructor. Results written here stay visible
        /// after the window closes.
        /// </summary>
        private ClsPayData m_clsPayData;
        public ClsSignPadData m_clsSignPadData;
        #endregion

        #region COM포트 클래스
        public ClsSerial m_cls_IC_Serial;
        public ClsSerial m_cls_PAD_Serial;
        private ClsSerialBarcode m_cls_SerialB;
        #endregion
        
        #region 변수
        /// <summary>
        /// Base of a block of private message ids. WndProc subtracts this base and switches on
        /// offsets 0 to 6. Posting and handling must use the same offsets.
        /// </summary>
        private const int WM_KEY_INPUT = 34768;
        private const int WM_KEY_INPUT_NUM = WM_KEY_INPUT + 0;
        private const int WM_KEY_INPUT_NUMPAD = WM_KEY_INPUT + 1;
        private const int WM_KEY_INPUT_ENTER = WM_KEY_INPUT + 3;
        private const int WM_KEY_INPUT_INIT = WM_KEY_INPUT + 4;
        private const int WM_KEY_INPUT_CANCEL = WM_KEY_INPUT + 5;
        private const int WM_KEY_INPUT_REMOVE = WM_KEY_INPUT + 6;

        /// <summary>
        /// Static, so one handle is shared by every instance. EnableWinProc sets it, and until then
        /// PostMessage calls target IntPtr.Zero.
        /// </summary>
        private static IntPtr m_Handle = IntPtr.Zero;
        /// <summary>
        /// m_strPin holds the text as displayed, partly masked. m_strOrgPin holds the real digits
        /// typed, which is what OK_Click sends for encryption.
        /// </summary>
        private string m_strPin = string.Empty;
        private string m_strOrgPin = string.Empty;
        private string m_sMaskPin = string.Empty;
        
        /// <summary>
        /// Seconds left before the window closes on its own. It is reset to TimeOut on every digit
        /// entered.
        /// </summary>
        private int m_nTimeOut = 30;

        /// <summary>
        /// Makes Exit run its shutdown only once, even when a timer tick, a device event and a key
        /// press all reach it.
        /// </summary>
        private bool m_bClose = false;

        private System.Timers.Timer m_timer = new System.Timers.Timer();
        #endregion

        #region Event 
        public LPoint_Insert()
        {
            InitializeComponent();
            // Clears the sign pad data and limits its PIN input to 11 characters, the longest
            // number KeyinEncrypt accepts.
            m_clsPayData = App.g_clsPayData;
            m_clsSignPadData = App.g_clsBizSignPadData;
            m_clsSignPadData.Init();

            m_clsSignPadData.PinMaxLen = "11";

            // Formats the total with thousands separators and the won suffix for the sign pad
            // screen. For example, 12345 becomes "12,345원".
            m_clsSignPadData.SignPadMsg1 = string.Format("{0:#,0}{1}", ClsString.NvlToInt64(m_clsPayData.TOTAmt), "원");
            m_clsSignPadData.SignPadMsg2 = (string)this.FindResource("LPoint_Insert_Num");

            m_cls_PAD_Serial = App.g_clsSerial_BizPAD;
            // Reuses a reader already stored on the pay data if there is one. The choice is
            // written back, so later steps and Check_Barcode use the same port.
            if (m_clsPayData.Cls_Res_Serial == null)
                m_cls_IC_Serial = App.g_clsSerial_IC;
            else
                m_cls_IC_Serial = m_clsPayData.Cls_Res_Serial;

            m_cls_SerialB = App.g_cls_SerialB;

            m_clsPayData.Cls_Res_Serial = m_cls_IC_Serial;
            //사진 숨김 처리
            img_card_swipe.Visibility = Visibility.Hidden;
        }

        public void Window_Cancel()
        {
            // Posts the cancel message rather than calling Exit directly, so the cancel runs on
            // the UI thread through WndProc.
            ClsWin32Api.PostMessage(m_Handle, WM_KEY_INPUT_CANCEL, 0, 0);
        }

        /// <summary>
        /// 창 표시 직전에 발생하는 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //서로다른 스크린간의 윈도우 Show
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);


            // In test payment mode a visible marker is shown on the window.
            if (ClsDefine.IsTestPay())
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }

            //가맹점 키인 데이터가 있으면 처리
            if (m_clsPayData.TX_Type == ENUM_TX_TYPE.KEY_IN && m_clsPayData.TRACK2.Length > 0)
            {
                // The number is already known, so the window is hidden and the number goes
                // straight to encryption. This return skips SetControl, so no timer or key hook is
                // set up in this path.
                ClsFunc.SetWindowHide(this);
                KeyinEncrypt(m_clsPayData.TRACK2);
                return;
            }
            else
            {
                // The "\\r\\n" text in the resource is turned into real line breaks before it is
                // displayed.
                SetTextPin(((string)this.FindResource("LPoint_Insert_Phone")).Replace("\\r\\n", Environment.NewLine));
                //Dongle 카드리더기 초기화 
                if (ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false, 2))
                    m_cls_IC_Serial.Event_dongle_result += (object s, PublisherEventArgs ev) => 
                    { Event_Dongel_IC_A0(s, ev); };
                else
                {
                    // The error text is shown only when a port number is assigned, that is, when
                    // PortNum is not negative.
                    if (m_cls_IC_Serial.PortNum >= 0)
                    {
                        Text_Reader_Err.Visibility = Visibility.Visible;
                        Text_Reader_Err.Text = string.Format("{0} {1} {2} [{3}]", 
                            (string)this.FindResource("reader"), 
                            (string)this.FindResource("request"), 
                            (string)this.FindResource("error"),
                            "COM" + m_cls_IC_Serial.PortNum);
                    }

                    //카드리더 초기명령이 실패 했으면 싸인패드 초기화 시작
                    Call_SignPAD();
                    // When the reader command fails, the sign pad and barcode start here at once.
                    // Otherwise they are started later by Event_Dongel_IC_A0.
                    Call_Barcode();
                }

            }
            // Starts the countdown and the message hook for both branches that do not return
            // early.
            SetControl();
        }

        /// <summary>
        /// POS에서 Dongle 리더기 초기화 후 결제 요청 처리
        /// </summary>
        private void Call_Reader()
        {
            // Only readers that pass the MSR check are put into swipe mode. For any other reader
            // this method does nothing, and no reader end command is sent at Exit.
            if (ClsDefine.Check_IC_MSR(m_cls_IC_Serial.GetDongleInfo("strSwName")))
            {
                // 카드리더 초기화 
                m_clsPayData.TrType = "1";//결제거래 
                // Marks the transaction as a card read. Event_Dongle_SWIPE may later change it to
                // KEY_IN.
                m_clsPayData.TX_Type = ENUM_TX_TYPE.SWIPE;//카드리딩 거래 
                m_clsPayData.Etc_Info = "핸드폰번호 입력";

                //리더기 초기화 
                if (ClsBizDongle.Dongle_CMD_A6(m_cls_IC_Serial, m_clsPayData, true, false))
                {
                    //사진 보이기
                    img_card_swipe.Visibility = Visibility.Visible;
                    // This guide text replaces the phone prompt only if the user has not typed any
                    // digits yet.
                    SetTextPin(((string)this.FindResource("LPoint_Insert_Guide")).Replace("\\r\\n", Environment.NewLine));
                    // A new handler is added on each call. Replies from this reader go to
                    // Event_Dongle_SWIPE.
                    m_cls_IC_Serial.Event_dongle_result += (object s, PublisherEventArgs ev) => { Event_Dongle_SWIPE(s, ev); ; };

                    // Tells Exit to send the end command to the IC reader.
                    m_bReader = true;
                }
                else
                {
                    // A failed swipe setup only shows an error. Keypad, sign pad and barcode input
                    // remain available.
                    if (m_cls_IC_Serial.PortNum >= 0)
                    {
                        Text_Reader_Err.Visibility = Visibility.Visible;
                        Text_Reader_Err.Text = string.Format("{0} {1} {2} [{3}]",
                            (string)this.FindResource("reader"),
                            (string)this.FindResource("request"),
                            (string)this.FindResource("error"),
                            "COM" + m_cls_IC_Serial.PortNum);
                    }
                }
            }
        }

        /// <summary>
        /// Sign Pad 초기화
        /// </summary>
        private void Call_SignPAD()
        {
            // When the IC reader is itself a PIN pad and shares the sign pad's port, the sign pad
            // is not started. Starting it would send a second command to the same device.
            if (ClsDefine.Check_IC_PIN_Pad(m_cls_IC_Serial.PortNum, m_cls_IC_Serial.GetDongleInfo("strSwName")))
            {
                // SP-100C인 경우에는 핀패드 초기화를 진행하지 않는다.
                if (m_cls_IC_Serial.PortNum == App.g_clsSerial_BizPAD.PortNum)
                    return;
            }
            // The sign pad is used only when the self-sign setting is false and its start command
            // succeeds. Its replies go to Event_SignPAD.
            if (!ClsString.NvlToBool(ClsConfig.m_sSign_SelfYN) && ClsBizDongle.SignPAD_CMD_A3(m_cls_PAD_Serial, m_clsSignPadData, true))
            {
                m_bSignPad = true;
                m_cls_PAD_Serial.Event_dongle_result += (object s, PublisherEventArgs ev) => { Event_SignPAD(s, ev); ; };
            }
        }

        /// <summary>
        /// Opens the serial barcode port only when barcode use and serial barcode are both enabled
        /// on the pay data. Scans are delivered to Event_SerialBarcode.
        /// </summary>
        private void Call_Barcode()
        {
            if (m_clsPayData.Barcode_Use)
            {
                if(m_clsPayData.SerialBarcode)
                {
                    if(m_cls_SerialB.Open())
                    {
                        // The log message reads "waiting for serial barcode".
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "시리얼 바코드 대기");
                        m_bBarcode = true;
                        m_cls_SerialB.Event_barcode_result += (object s, PublisherEventArgs ev) => { Event_SerialBarcode(s, ev); };
                    }
                }
            }
        }
        /// <summary>
        /// Must run after the window has a handle, because EnableWinProc reads it from the
        /// presentation source. The timer ticks every 1000 ms, so TimeOut counts in seconds.
        /// </summary>
        private void SetControl()
        {
            m_nTimeOut = m_clsPayData.TimeOut;
            txt_timer.Text = m_nTimeOut.ToString();
            EnableWinProc();
            StartTimer(1000);
        }

        /// <summary>
        /// Stores the message so OK_Click and the swipe error path can show it again. The display
        /// changes only while no digits have been typed, so partial input is never overwritten.
        /// </summary>
        private void SetTextPin(string strMsg)
        {
            m_clsSignPadData.InfoMsg = strMsg;
            if(m_strOrgPin.Length <= 0)
                Text_Pin.Text = m_clsSignPadData.InfoMsg;
        }
        #endregion

        #region Timer Function
        /// <summary>
        /// 타이머 시작 
        /// </summary>
        /// <param name="param_n_interval"></param>
        private void StartTimer(int param_n_interval)
        {
            // Stops and unhooks the timer first, so that calling StartTimer again does not attach
            // Timer_Elapsed twice.
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            m_timer.Start();
            m_bTimer = true;
        }

        /// <summary>
        /// 타이머 정지 
        /// </summary>
        private void StopTimer()
        {
            if (m_bTimer)
            {
                // A new delegate for the same method compares equal, so this removes the handler
                // that StartTimer added.
                m_timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                m_timer.Stop();
            }
            m_bTimer = false;
        }

        /// <summary>
        /// 타이머 작동 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // UI작업을 위한 스레드 체크
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                // System.Timers.Timer raises Elapsed on a pool thread. The call is queued on the
                // UI dispatcher because the handler changes controls.
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Timer_Elapsed(sender, e);
                });
                return;
            }

            // The count is compared before it is decremented. Starting from 30, the ticks show 29
            // down to 0, and the tick after that closes the window with result "R214".
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();
                Exit("R214");
            }
            else
            {
                txt_timer.Text = m_nTimeOut.ToString();
            }
        }
        #endregion

        #region 데이터 암호화
        /// <summary>
        /// 핀패드로 부터 받은 데이터 암호화로 재전송
        /// </summary>
        /// <param name="strPinData"></param>
        private void KeyinEncrypt(string strPinData)
        {
            // Marks the number as typed input and stores it in plain form, until the reader
            // replaces it with the encrypted track.
            m_clsPayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
            m_clsPayData.TRACK2 = strPinData;

            // The sign pad is stopped as soon as a number arrives from any source, so it no longer
            // waits for input.
            if (m_bSignPad)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_PAD_Serial, false);
                m_bSignPad = false;
            }

            //0으로 시작하는 10~11자리 번호만 암호화 요청
            if (m_clsPayData.TRACK2.StartsWith("0") == true && 
                (m_clsPayData.TRACK2.Length == 10 || m_clsPayData.TRACK2.Length == 11))
            {
                // A number that passes this check is sent to the IC reader for encryption, and the
                // reply arrives in Event_Dongle_KEYIN. For example, "01012345678" passes, but
                // "1012345678" and "010123" go to KeyinEncryptError.
                if (ClsBizDongle.Dongle_CMD_A6(m_cls_IC_Serial, m_clsPayData, false, true))
                {
                    m_cls_IC_Serial.Event_dongle_result += (object s, PublisherEventArgs ev) => { Event_Dongle_KEYIN(s, ev); ; };
                    m_bReader = true;
                }
                else
                    KeyinEncryptError(m_clsPayData.TRACK2);
            }
            else
                KeyinEncryptError(m_clsPayData.TRACK2);
        }

        /// <summary>
        /// The result is still "00". TRACK2 keeps the plain number, and TRACK2_CRYPT is set to
        /// false to record that it was not encrypted.
        /// </summary>
        private void KeyinEncryptError(string strPinData)
        {
            m_clsPayData.TRACK2_CRYPT = false;
            Exit("00", ENUM_RES_CODE.DONGLE);
        }
        #endregion

        /// <summary>
        /// IC리더기 초기화 이벤트 함수
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ev"></param>
        private void Event_Dongel_IC_A0(object sender, PublisherEventArgs e)
        {
            // UI작업을 위한 스레드 체크
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                // Reader replies arrive on the serial thread, so this handler re-queues itself on
                // the UI dispatcher.
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Event_Dongel_IC_A0(sender, e);
                });
                return;
            }

            ClsSerial cls = (ClsSerial)sender;
            string sResCd = cls.GetRecvData("strResCd");

            // Swipe mode is started only when the reply is to the A0 command and its result code
            // is "00".
            if (cls.GetRecvData("strSpecCode") == "A0" && sResCd == "00")
            {
                Call_Reader();
            }
            else
            {
                if (m_cls_IC_Serial.PortNum >= 0)
                {
                    Text_Reader_Err.Visibility = Visibility.Visible;
                    Text_Reader_Err.Text = string.Format("{0} {1} {2} [{3}]",
                        (string)this.FindResource("reader"),
                        (string)this.FindResource("request"),
                        (string)this.FindResource("error"),
                        "COM" + m_cls_IC_Serial.PortNum);
                }
            }

            // The sign pad and barcode start whatever the reader reply was, so these inputs do not
            // depend on the reader.
            Call_SignPAD();
            Call_Barcode();
        }

        /// <summary>
        /// 핀패드 초기화 이벤트 함수
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_SignPAD(object sender, PublisherEventArgs e)
        {
            // UI작업을 위한 스레드 체크
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                // Sign pad replies also arrive off the UI thread.
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Event_SignPAD(sender, e);
                });
                return;
            }

            ClsSerial cls = (ClsSerial)sender;
            string sResCd = cls.GetRecvData("strResCd");
            // Only B3, the entered number, is acted on. Every other code is accepted and ignored,
            // so a non-"00" reply never ends the window.
            string sSerialCode = cls.GetRecvData("strSpecCode");

            // 응답값이 00이 아니어도 POS 무반응으로 인해 MSR 또는 서명 진행될 수 있도록 조치
            if (sSerialCode == "B3")        //핀 입력 결과
            {
                // The number typed on the pad goes through the same length check and encryption as
                // a number typed on the screen keypad.
                KeyinEncrypt(cls.GetRecvData("strPinData"));
            }
            else if (sSerialCode == "B6")   //취소
            {
            }
            else if (sSerialCode == "A3")   //싸인패드 초기화
            {
            }
            else if (sSerialCode == "04")   //처리완료
            {
            }
            else if (sSerialCode == "15")   //NAK(Fail)
            {
            }
            else if (sSerialCode == "1B")   //메신저 중단요구 
            {
            }
        }

        /// <summary>
        /// 카드 리더 (SWIPE) 결과 수신 이벤트 함수
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_Dongle_SWIPE(object sender, PublisherEventArgs e)
        {
            // UI작업을 위한 스레드 체크
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                // Swipe replies also arrive off the UI thread.
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Event_Dongle_SWIPE(sender, e);
                });
                return;
            }

            ClsSerial cls = (ClsSerial)sender;
            string sResCd = cls.GetRecvData("strResCd");

            if (cls.GetRecvData("strSpecCode") == "A6" && sResCd == "00")
            //1차 검증 완료
            {
                // The KSN, the encrypted track and the masked number are copied into the pay data
                // before Exit, which closes the window with result "00".
                m_clsPayData.Ksn = cls.GetRecvData("strKsn");
                m_clsPayData.TRACK2 = cls.GetRecvData("strEncTrack2");
                //key_res 수신 데이터와 일치 여부 검사 완료 후 Mask 데이터 할당
                m_clsPayData.MaskCardNo = cls.GetRecvData("strMaskCardNo");
                // For a PIN-pad reader, KEY_IN is chosen only when the extra field starts with
                // "1". Otherwise TX_Type stays at the SWIPE value set in Call_Reader.
                if (ClsDefine.Check_IC_PIN_Pad(cls.PortNum, cls.GetDongleInfo("strSwName")))
                {
                    // SP-100인 경우 카드리딩 응답이 오는 것으로 서명 가능여부를 결정하므로
                    // 카드리딩이 된 경우는 KEYIN처리로 안하고 SWIPE(POS Application의 CARD_Client.cs가 중복거래 처리 하지 않도록 조치)
                    if (cls.GetRecvData("strETC").StartsWith("1"))
                        m_clsPayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
                }
                else
                    m_clsPayData.TX_Type = ENUM_TX_TYPE.SWIPE;

                Exit(sResCd, ENUM_RES_CODE.DONGLE);
            }
            else
            {
                // After a failed swipe the phone prompt comes back and the card image is hidden.
                // The window stays open for another try.
                m_clsSignPadData.InfoMsg = ((string)this.FindResource("LPoint_Insert_Phone")).Replace("\\r\\n", Environment.NewLine);

                //사진 숨김 처리
                img_card_swipe.Visibility = Visibility.Hidden;

                // The error is shown only when nothing has been typed, so a user partway through
                // typing keeps the digits on screen.
                if (m_strOrgPin.Length <= 0)
                {
                    SetTextPin(m_clsSignPadData.InfoMsg);

                    //SWIPE 실패할 경우 ERROR로 메시지 출력
                    if (ClsDefine.Check_IC_MSR(m_cls_IC_Serial.GetDongleInfo("strSwName")))
                    {
                        Text_Reader_Err.Visibility = Visibility.Visible;
                        Text_Reader_Err.Text = string.Format("{0} {1} {2}[{3}] {4}[{5}]",
                            (string)this.FindResource("reader"),
                            (string)this.FindResource("error"),
                            (string)this.FindResource("code"),
                            sResCd,
                            (string)this.FindResource("message"),
                            ClsCode.GetResMsg(sResCd, ENUM_RES_CODE.DONGLE, false));
                    }
                }
            }
        }

        /// <summary>
        /// 키입력에 대한 암호화된 전문 수신 (정상이 아닐 경우 가지고 있는 카드번호 전송)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_Dongle_KEYIN(object sender, PublisherEventArgs e)
        {
            // UI작업을 위한 스레드 체크
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                // Replies to the encryption request also arrive off the UI thread.
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Event_Dongle_KEYIN(sender, e);
                });
                return;
            }

            ClsSerial cls = (ClsSerial)sender;
            string sResCd = cls.GetRecvData("strResCd");

            if (cls.GetRecvData("strSpecCode") == "A6" && sResCd == "00")
            {
                m_clsPayData.Ksn = cls.GetRecvData("strKsn");
                m_clsPayData.TRACK2 = cls.GetRecvData("strEncTrack2");
                //key_res 수신 데이터와 일치 여부 검사 완료 후 Mask 데이터 할당
                m_clsPayData.MaskCardNo = cls.GetRecvData("strMaskCardNo");
                Exit(sResCd, ENUM_RES_CODE.DONGLE);
            }
            else
            {

                // On a failed encryption the window still closes with "00", and the plain number
                // remains in TRACK2.
                KeyinEncryptError(m_clsPayData.TRACK2);

            }
        }

        /// <summary>
        /// 창 닫기
        /// </summary>
        private void Exit(string param_s_rescd, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {

            // The typed digits are cleared before the close guard, so they are wiped on every
            // call.
            ClsFunc.ClearString(ref m_strOrgPin);   // 비밀번호 문자열 메모리 초기화 
            StopTimer(); // 타이머 STOP
                         
            // A second call stops here, so end commands and the window close run only once.
            if (m_bClose)
                return;
            m_bClose = true;

            if (m_bReader == true)
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial, false);

            // SignPAD 취소
            if (m_bSignPad == true)
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_PAD_Serial, false);

            // Barcode 종료
            if (m_bBarcode == true)
            {
                m_cls_SerialB.Close(false);
            }

            // 리턴 메시지 세팅
            m_clsPayData.ResCd = param_s_rescd;
            // The message text comes from the code table chosen by param_enum. Timeout and cancel
            // use the default VCAT table, and device results use DONGLE.
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum, false);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CASH, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));

            // Topmost is turned off before the window closes.
            this.Topmost = false;

            // 창 닫기
            Window window = Window.GetWindow(this);
            window.Close();
        }

        #region Event

        /// <summary>
        /// 취소
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The on-screen Cancel button and the Escape key, through WndProc, both close the
            // window with result "R203".
            Exit("R203");
        }

        /// <summary>
        /// 한글자 역제거
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Drops the last displayed character. Pin_Masking sees that the display is shorter
            // than m_strOrgPin and trims the real digits to match.
            if (m_strPin.Length > 0)
            {
                m_strPin = m_strPin.Remove(m_strPin.Length - 1, 1);
                Pin_Masking();
            }
        }
        #endregion
        #region 바코드 대기 함수

        /// <summary>
        /// 시리얼 바코드 수신 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_SerialBarcode(object sender, PublisherEventArgs e)
        {
            // UI작업을 위한 스레드 체크
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                // Scanner data arrives off the UI thread.
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    Event_SerialBarcode(sender, e);
                });
                return;
            }

            // The scan is logged only in masked form.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, string.Format("SERIAL => BARCODE [{0}]", ClsString.GetMaskData(e.m_sResult, 6)));
            this.Check_Barcode(e.m_sResult);
        }

        private bool Check_Barcode(string param_s_barcode)
        {
            // A scan is accepted only if its byte size is from 16 to 69. It is taken as plain
            // key-in data, and the window closes with "00". Shorter or longer scans are ignored,
            // and the window keeps waiting.
            int nByte = ClsString.GetByteSize(param_s_barcode);
            if (nByte >= 16 && nByte < 70)
            {
                m_clsPayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
                m_clsPayData.TRACK2_CRYPT = false;
                m_clsPayData.TRACK2 = param_s_barcode;
                m_clsPayData.Cls_Res_Serial = m_cls_IC_Serial;
                Exit("00", ENUM_RES_CODE.DONGLE);
                return true;
            }
            return false;

        }
        #endregion

        #region 확인
        /// <summary>
        /// 확인
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing typed, OK only shows the prompt again. Otherwise the real digits go to
            // KeyinEncrypt, not the masked display text.
            if (m_strOrgPin.Length <= 0)
            {
                Text_Pin.Text = m_clsSignPadData.InfoMsg;
            }
            else
            {
                KeyinEncrypt(m_strOrgPin);
            }
        }
        #endregion

        #region 키패드 숫자 입력

        /// <summary>
        /// 핀 입력
        /// </summary>
        /// <param name="param_s_num"></param>
        private void Pin_Input(string param_s_num)
        {
            // Every key press restarts the countdown.
            m_nTimeOut = m_clsPayData.TimeOut;
            m_strPin += param_s_num;

            Pin_Masking();
        }

        /// <summary>
        /// 핀 초기화
        /// </summary>
        private void Pin_Init()
        {
            // Clears both the display and the real digits, so the two strings stay the same
            // length.
            m_strPin = "";
            m_strOrgPin = "";
            Text_Pin.Text = "";
        }

        /// <summary>
        /// 핀 마스킹 함수
        /// </summary>
        private void Pin_Masking()
        {
            // In plain mode the first 6 digits stay visible. When EncPin is true the index is 0,
            // and every digit is hidden.
            int nOkIndex = 6;
            if (m_clsSignPadData.EncPin == true)
                nOkIndex = 0;

            // 입력값이 원본 길이보다 작으면 삭제이므로 원본 문자열을 자른다
            if (m_strPin.Length < m_strOrgPin.Length)
            {
                // On delete, the real string loses its last digit, and the masked last character
                // shown is replaced with the new last real digit. For example, "010123**6" trimmed
                // to "010123**" becomes "010123*5" when the real digits are "01012345".
                if (m_strPin.Length > nOkIndex)
                {
                    m_strPin = m_strPin.Remove(m_strPin.Length - 1, 1);
                    m_strOrgPin = m_strOrgPin.Remove(m_strOrgPin.Length - 1, 1);
                    m_strPin += m_strOrgPin.Substring(m_strOrgPin.Length - 1, 1);
                }
                else
                    m_strOrgPin = m_strPin;
            }
            else
            {
                // On input, the new digit is copied to the real string before the display is
                // masked.
                m_strOrgPin += m_strPin.Substring(m_strPin.Length - 1);
            }

            // 마스킹 처리
            if (m_clsSignPadData.EncPin == true)
            {
                // EncPin mode shows one asterisk for each character.
                int nPinLen = m_strPin.Length;
                m_strPin = "";
                for (int i = 0; i < nPinLen; ++i)
                    m_strPin += "*";
            }
            else
            {
                // 숫자가 원본 비밀번호 IndexOk와 1자리 자르기 이후 길이보다 적으면 마스킹 처리
                if (m_strPin.Length > nOkIndex + 1)
                {
                    // 원본 비밀번호 IndexOk까지 복사
                    m_sMaskPin = m_strPin.Substring(0, nOkIndex);
                    // 마지막 입력을 제외한 길이만큼 마스킹
                    for (int i = nOkIndex; i < m_strPin.Length - 1; ++i)
                        m_sMaskPin += "*";
                    // 마지막 입력 붙여넣기
                    m_strPin = m_sMaskPin + m_strPin.Substring(m_strPin.Length - 1);
                }
            }
            Text_Pin.Text = m_strPin;
        }
        #endregion

        #region 키패드 숫자 이벤트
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
        #endregion

        #region 윈도우 전역 KEY 활성화
        /// <summary>
        /// Hooks WndProc into this window's message loop and stores the handle that all key and
        /// cancel messages are posted to. The source exists only after the window is shown.
        /// </summary>
        public void EnableWinProc()
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            m_Handle = source.Handle;
            source.AddHook(WndProc);

            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        /// <summary>
        /// Keys are turned into posted messages and are not handled in place. Every key is marked
        /// handled, so other keys never reach the controls.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //키보드에서 입력된 숫자 처리
            if ((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9)
            {
                ClsWin32Api.PostMessage(m_Handle, WM_KEY_INPUT_NUM, (int)e.Key, 0);
            }
            else if ((int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9)
            {
                ClsWin32Api.PostMessage(m_Handle, WM_KEY_INPUT_NUMPAD, (int)e.Key, 0);
            }
            else if (e.Key == Key.Enter)   // 확인
            {
                ClsWin32Api.PostMessage(m_Handle, WM_KEY_INPUT_ENTER, (int)e.Key, 0);
            }
            else if (e.Key == Key.Escape)    // 취소
            {
                ClsWin32Api.PostMessage(m_Handle, WM_KEY_INPUT_CANCEL, (int)e.Key, 0);
            }
            else if (e.Key == Key.Back)// 한글자 역제거
            {
                ClsWin32Api.PostMessage(m_Handle, WM_KEY_INPUT_REMOVE, (int)e.Key, 0);
            }
            else if (e.Key == Key.Delete)// 전체 삭제
            {
                ClsWin32Api.PostMessage(m_Handle, WM_KEY_INPUT_INIT, (int)e.Key, 0);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Runs for every message the window receives. handled starts as true and is set back to
        /// false in the default case, so only the seven custom offsets are consumed.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;
            switch (uMessage - WM_KEY_INPUT)
            {
                case 0:
                    {
                        // wParam carries the WPF Key value. Subtracting Key.D0 gives the digit.
                        // For example, Key.D7 minus Key.D0 gives "7".
                        if ((int)wParam >= (int)Key.D0 && (int)wParam <= (int)Key.D9)
                            Pin_Input((wParam - (int)Key.D0).ToString());
                        break;
                    }
                case 1:
                    {
                        if ((int)wParam >= (int)Key.NumPad0 && (int)wParam <= (int)Key.NumPad9)
                            Pin_Input((wParam - (int)Key.NumPad0).ToString());
                        break;
                    }
                case 2:
                    {
                        break;
                    }
                case 3: // 확인
                    {
                        // Enter is routed as a click on the OK button, so OK_Click runs as it
                        // would for a mouse click.
                        OK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, OK));
                        break;
                    }
                case 4: // 전체삭제
                    {
                        Pin_Init();
                        break;
                    }
                case 5: // 취소
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CASH, "취소메시지");
                        Exit("R203");
                        break;
                    }
                case 6:// 한글자 역제거
                    {
                        // Backspace raises the Remove button's click, so Remove_Click handles the
                        // key and the button the same way.
                        Remove.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, Remove));
                        break;
                    }
                default:
                    {
                        handled = false;
                        break;
                    }

            }

            return IntPtr.Zero;
        }
        #endregion
    }
}
