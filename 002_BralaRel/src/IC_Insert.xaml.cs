/*
 * Drives the card-wait popup of a payment flow. Window_Loaded wakes the IC reader with an A0
 * command; its A0 answer arms the other inputs (serial or USB barcode, the NFC dongle, the sign
 * pad), shows the window and starts a one-second countdown. The reader, dongle, sign pad or
 * barcode that answers first claims the result by storing its serial in
 * m_clsPayData.Cls_Res_Serial, and answers that arrive later are ignored. Serial and timer
 * callbacks are re-posted to the UI thread through Dispatcher.BeginInvoke. Every path ends in
 * Exit, which runs once, releases the devices, writes ResCd/ResMsg into the shared pay data and
 * closes the window.
 */
using BralaRel.BizPos;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using static BralaRel.Common.ClsFunc;
using static BralaRel.Common.ClsString;
using static BralaRel.Common.ClsWin32Api;
using Timer = System.Timers.Timer;

namespace BralaRel
{
    /// <summary>
    /// ic_insert.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IC_Insert : Window
    {
        /// <summary>
        /// Window handle captured in EnableWinProc; Window_Cancel posts to it and Exit uses it to
        /// restore the IME state. Being static, every instance of this window shares it.
        /// </summary>
        private static IntPtr m_Handle = IntPtr.Zero;
        
        /// <summary>
        /// Countdown in timer ticks, reloaded from m_clsPayData.TimeOut when the IC reader answers
        /// A0 and shown in txt_timer.
        /// </summary>
        private int m_nTimeOut = 30;
        /// <summary>
        /// Fires every 1000 ms for the countdown; m_Bartimer fires every 300 ms to poll the USB
        /// barcode text box.
        /// </summary>
        private Timer m_timer = new Timer();
        private Timer m_Bartimer = new Timer();
        /// <summary>
        /// Barcode text seen on the previous bar-timer tick; a scan counts as finished once two
        /// ticks in a row see the same text.
        /// </summary>
        private string m_bTempBarcode = string.Empty;
        /// <summary>
        /// True while Timer_Elapsed is attached, so StopTimer detaches it only once and StartTimer
        /// never attaches it twice; m_bBarTimer does the same for m_Bartimer.
        /// </summary>
        private bool m_bTimer = false;
        private bool m_bBarTimer = false;

        /// <summary>
        /// Shared pay data from App; the result code, the transaction type and the card data are
        /// written here for the caller to read after the window closes.
        /// </summary>
        private ClsPayData m_clsPayData = null;

        private ClsSerial m_cls_IC_Serial;          //IC 시리얼
        private ClsSerial m_cls_NFC_Serial;         //NFC 시리얼
        private ClsSerial m_cls_SignPAD_Serial;     //서명패드 시리얼
        private ClsSerialBarcode m_cls_SerialB;     //시리얼 바코드

        /// <summary>
        /// Set when a command has gone to a device that must later get the end command; Exit sends
        /// DongleEnd_CMD_AO only to the devices whose flag is still true.
        /// </summary>
        private bool m_bIC_End_Init = false;        //IC 리더기 종료 여부 플래그(A0)
        private bool m_bNFC_End_Init = false;       //NFC 리더기 종료 여부 플래그(A0)
        private bool m_bSignPAD_End_Init = false;   //서명패드 종료 여부 플래그(A0)

        private int m_nIME_dw1 = 0;                 //IME 상태값
        private int m_nIME_dw2 = 0;                 //IME 상태값

        /// <summary>
        /// Set by the first Exit call so that later calls (timeout, cancel, late device answers)
        /// return early and do not close the window twice.
        /// </summary>
        private bool m_bClose = false;              //종료여부 플래그

        /// <summary>
        /// Takes the shared serial objects from App and clears Cls_Res_Serial. A null value means
        /// no input has claimed the result yet, and each device handler tests it before acting.
        /// </summary>
        public IC_Insert()
        {
            InitializeComponent();

            //공통 속성 설정
            m_clsPayData = App.g_clsPayData;
            m_cls_IC_Serial = App.g_clsSerial_IC;
            m_cls_NFC_Serial = App.g_clsSerial_NFC;
            m_cls_SerialB = App.g_cls_SerialB;
            m_cls_SignPAD_Serial = App.g_clsSerial_BizPAD; //서명 패드 추가

            //결과 시리얼 초기화
            m_clsPayData.Cls_Res_Serial = null;
        }

        //취소
        public void Window_Cancel()
        {
            // Posts the custom message 34773 instead of calling Exit directly, so a cancel from
            // any thread reaches WndProc on the window's own message loop.
            PostMessage(m_Handle, 34773, 0, 0);
        }

        /// <summary>
        /// Positions the window and keeps it hidden until the IC reader has answered A0. If the A0
        /// command cannot be sent, the window exits with R105 without ever being shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //팝업 센터 설정
            SetWindowScreen(this, m_clsPayData.Pop_Screen);

            //윈도우 숨김
            SetWindowHide(this);

            //테스트 여부 표시
            if (ClsDefine.IsTestPay())
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }

            //COMMENT: 대표님 요청 (11.26)
            if (m_clsPayData.Pos_TX_Type == "98")
            {
                // 포스문구만 교체
                Text_Title_1.Text = (string)FindResource("IC_Data_Wait");
                // When Pos_TX_Type is "98", only the texts and layout change: a second title line
                // is shown, the grid grows to 390 and the cancel button is removed, so cancelling
                // is left to ESC or the posted cancel message.
                Text_Title_2.Text = (string)FindResource("Wait");
                MAIN_GRID.Height = 390;
                Text_Title_2.Visibility = Visibility.Visible;
                Cancel.Visibility = Visibility.Collapsed;
            }

            //IC 웨이크업 
            if (ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false, 5))
            {
                // The A0 answer arrives later through this event; Event_Dongel_IC_A0 continues the
                // flow from there.
                m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
                return;
            }

            Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
            return;
        }       

        #region ○ ===================================================================================== 타이머
        /// <summary>
        /// Restarts the countdown timer. StopTimer runs first, so the Elapsed handler is attached
        /// only once however often this is called.
        /// </summary>
        private void StartTimer(int param_n_interval)
        {
            StopTimer();

            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
            m_timer.Start();

            m_bTimer = true;
        }

        // 타이머 STOP
        private void StopTimer()
        {
            // Detaches and stops only when the timer was started; the flag is cleared in either
            // case.
            if (m_bTimer)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
            }

            m_bTimer = false;
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the call re-posts itself to the dispatcher
        /// before it touches any controls.
        /// </summary>
        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Elapsed(sender, e);
                }));
                return;
            }

            //시간이 만료됐는지 체크
            if (m_nTimeOut-- <= 0)
            {
                // The post-decrement compares the old value. With TimeOut 2 the ticks show 1, then
                // 0, and the third tick sees 0 <= 0 and exits with R214. A TimeOut of 0 exits on
                // the first tick.
                StopTimer();
                Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }
            txt_timer.Text = m_nTimeOut.ToString();
        }

        /// <summary>
        /// Same pattern as StartTimer, for the 300 ms barcode poll used when USB barcodes end
        /// without an Enter key.
        /// </summary>
        private void StartBarTimer(int param_n_interval)
        {
            StopBarTimer();

            m_Bartimer.Interval = param_n_interval;
            m_Bartimer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Bar_Elapsed);
            m_Bartimer.Start();

            m_bBarTimer = true;
        }

        // 타이머 STOP
        private void StopBarTimer()
        {
            if (m_bBarTimer)
            {
                m_Bartimer.Elapsed -= Timer_Bar_Elapsed;
                m_Bartimer.Stop();
            }

            m_bBarTimer = false;
        }

        /// <summary>
        /// Polls the Barcode box while a USB scanner types into it. Text shorter than 6 characters
        /// is ignored.
        /// </summary>
        private void Timer_Bar_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Bar_Elapsed(sender, e);
                }));
                return;
            }

            if (this.Barcode.Text.Length >= 6)
            {
                // First tick that sees 6 or more characters only records the text. Example: tick 1
                // stores "123456", tick 2 sees "12345678" and stores it, tick 3 sees "12345678"
                // again and checks it.
                if (string.IsNullOrEmpty(m_bTempBarcode))
                {
                    m_bTempBarcode = Barcode.Text;
                    return;
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("TIMER => BARCODE [{0}] TEXT [{1}]", MaskBarcode(m_bTempBarcode), MaskBarcode(Barcode.Text)));

                    // Unchanged text between two 300 ms ticks is taken as the end of the scan.
                    if (m_bTempBarcode == Barcode.Text)
                    {
                        StopBarTimer();

                        // A valid barcode leads to Exit inside Check_Barcode. An invalid one
                        // clears the box and the stored text and restarts polling for the next
                        // scan.
                        if (!Check_Barcode(Barcode.Text))
                        {
                            m_bTempBarcode = "";
                            Barcode.Text = "";
                            Barcode.Focus();

                            StartBarTimer(300);
                        }
                        return;
                    }
                    else
                    {
                        m_bTempBarcode = Barcode.Text;
                    }
                }
            }
        }
        #endregion

        #region ○ ===================================================================================== IC 리더기 (A0)
        /// <summary>
        /// Handles the IC reader's answer to A0. Only spec code A0 with result "00" goes on to arm
        /// the inputs; any other answer becomes the result and exits with the device's code.
        /// </summary>
        private void Event_Dongel_IC_A0(object sender, PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongel_IC_A0(sender, e);
                }));
                return;
            }

            ClsSerial cls_Serial = (ClsSerial)sender;

            string s_res_serial = cls_Serial.GetRecvData("strResCd");
            if (cls_Serial.GetRecvData("strSpecCode") == "A0" && s_res_serial == "00")
            {
                // The serial barcode scanner is opened here and its events are wired only if it
                // opens; Exit closes it again.
                if (m_clsPayData.Barcode_Use)
                {
                    if (m_clsPayData.SerialBarcode && m_cls_SerialB.Open())
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "시리얼 바코드 대기");
                        m_cls_SerialB.Event_barcode_result += new ClsSerialBarcode.Delegete_barcode_result(Event_SerialBarcode);
                    }
                }

                //동글이(IC)에서 넘어왔으면 IC
                if (ClsBizDongle.Dongle_CMD_A7(m_cls_IC_Serial, m_clsPayData, false))
                {
                    // After A7 has been sent, the IC reader has to receive the end command if the
                    // window closes first.
                    m_bIC_End_Init = true;
                    m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_IC_A7);
                }
                else
                {
                    Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                    return;
                }

                //NFC
                if (m_clsPayData.NFCDongle && ClsBizDongle.Dongle_CMD_A0(m_cls_NFC_Serial, false, 2))
                {
                    // NFC and sign pad are woken with A0 only when they are configured. Their
                    // answers run their own flows in parallel with the IC reader, and a failed
                    // wake-up does not stop this flow.
                    m_cls_NFC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A0);
                }

                //SignPAD(서명패드)
                if (m_clsPayData.SignPAD_pay && ClsBizDongle.Dongle_CMD_A0(m_cls_SignPAD_Serial, false, 2))
                {
                    m_cls_SignPAD_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_SignPAD_A0);
                }

                // Hooks the window procedure and shows the window unless the pay data asks for it
                // to stay hidden.
                EnableWinProc();

                // The countdown starts only after the reader is ready, and runs from the
                // configured TimeOut value.
                m_nTimeOut = m_clsPayData.TimeOut;
                txt_timer.Text = m_nTimeOut.ToString();
                StartTimer(1000);


                //USB 바코드 일 경우에만 텍스트 초기화 이상 무시, 바코드가 오기 전에 연결될 수 있기 때문
                if (m_clsPayData.Barcode_Use && m_clsPayData.USBBarcode && m_clsPayData.USBBarEnter == false)
                {
                    // USB scanners that send Enter are handled in Barcode_PreviewKeyDown; the
                    // others are detected by polling the text box.
                    StartBarTimer(300);
                }

            }
            else
            {
                // Storing the sender lets the caller read the failing reader's response data after
                // the window closes.
                m_clsPayData.Cls_Res_Serial = (ClsSerial)sender;
                Exit(s_res_serial, ClsEnum.ENUM_RES_CODE.DONGLE);
            }

        }
        #endregion

        #region ○ ===================================================================================== NFC 리더기 (A0)
        /// <summary>
        /// On a good A0 answer, sends A7 to the NFC dongle and waits for it in Event_Dongle_NFC_A7.
        /// Other answers, or a failed A7 send, leave the IC flow running alone.
        /// </summary>
        private void Event_Dongle_NFC_A0(object sender, PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongle_NFC_A0(sender, e);
                }));
                return;
            }

            ClsSerial cls_Serial = (ClsSerial)sender;

            string s_res_serial = cls_Serial.GetRecvData("strResCd");
            if (cls_Serial.GetRecvData("strSpecCode") == "A0" && s_res_serial == "00")
            {
                //NFC
                if (ClsBizDongle.Dongle_CMD_A7(cls_Serial, m_clsPayData, false))
                {
                    // Marks the NFC dongle for the end command in Exit.
                    m_bNFC_End_Init = true;
                    cls_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A7);
                }
            }
        }
        #endregion

        #region ○ ===================================================================================== 서명 패드 A0
        //서명 패드
        private void Event_SignPAD_A0(object sender, PublisherEventArgs e)
        {
            // On a good A0 answer, starts the sign pad's C2 event with a fresh ClsSignPadData that
            // uses the same TimeOut as the countdown.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_SignPAD_A0(sender, e);
                }));
                return;
            }

            ClsSerial cls_Serial = (ClsSerial)sender;

            string s_res_serial = cls_Serial.GetRecvData("strResCd");
            if (cls_Serial.GetRecvData("strSpecCode") == "A0" && s_res_serial == "00")
            {
                //SignPAD(서명패드)
                var data = new ClsSignPadData();
                data.Init();
                data.TimeOut = m_clsPayData.TimeOut;
                if (ClsBizDongle.SignPAD_CMD_C2(cls_Serial, data, false)) //서명패드 이벤트 시작 (Biz POS에서는 C2사용)
                {
                    // Marks the sign pad for the end command in Exit, unless a C2 answer clears
                    // the flag again first.
                    m_bSignPAD_End_Init = true;
                    cls_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_SignPAD_C2);
                }
            }
        }
        #endregion
        
        #region ○ ===================================================================================== 서명패드 C2
        //서명패드 간편결제
        private void Event_SignPAD_C2(object sender, PublisherEventArgs e)
        {
            // Handles the sign pad's C2 answer, but only if no other input has claimed the result
            // yet; the sign pad's serial becomes the result serial.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_SignPAD_C2(sender, e);
                }));
                return;
            }

            ClsSerial cls_Serial = (ClsSerial)sender;
            // First-answer-wins check, shared with the IC and NFC A7 handlers and with
            // Check_Barcode.
            if (m_clsPayData.Cls_Res_Serial == null)
            {
                m_clsPayData.Cls_Res_Serial = cls_Serial;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "서명패드 간편결제 이벤트 처리");

                //정상 처리
                string result_message = cls_Serial.GetRecvData("strResCd");
                if (cls_Serial.GetRecvData("strSpecCode") == "C2") //C2
                {
                    // The C2 answer finishes the sign pad's session, so Exit skips the end command
                    // for it.
                    m_bSignPAD_End_Init = false;

                    if (result_message == "00") //00
                    {
                        string s_tx_type = cls_Serial.GetRecvData("strTxType");
                        // Maps the sign pad's strTxType: "01" is SWIPE, "02" is NFC_3SPAY, and
                        // "00" or any unknown value is BARCODE.
                        switch (s_tx_type)
                        {
                            case "00":
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.BARCODE;
                                break;
                            case "01":
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.SWIPE;
                                break;
                            case "02":
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.NFC_3SPAY;
                                break;
                            default:
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.BARCODE;
                                break;
                        }

                        string s_track2 = string.Empty;
                        string s_otcData = cls_Serial.GetRecvData("strOtcData");
                        try
                        {
                            // For types 01 and 02 the OTC data is converted with ClsString.Base64
                            // and scanned up to the first '=' or 'D'. Only that leading part goes
                            // to GetMaskingCdno for the masked card number.
                            if (s_tx_type == "01" || s_tx_type == "02")
                            {
                                s_otcData = ClsString.Base64(false, s_otcData);
                                // Example: a converted value "1234567890123456=2512..." stops at
                                // '=' and passes "1234567890123456" to the masking call.
                                for(int i = 0; i< s_otcData.Length; i++) {
                                    if (s_otcData[i] == '=' || s_otcData[i] == 'D')
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        s_track2 += s_otcData[i];
                                    }
                                }
                                
                                m_clsPayData.MaskCardNo = ClsFunc.GetMaskingCdno(s_track2);
                            }
                        }
                        catch(Exception ex)
                        {
                            // If the conversion throws, s_otcData keeps the raw value from the
                            // device, and that raw value is what gets stored in TRACK2 below.
                            ClsLog.Log(Log_LevelsT.WARN, Log_RolesT.SIGNPAD, ex.ToString());
                        }
                        //동글이 정보 저장
                        cls_Serial.SaveDongleInfo(true, true);
                        //자료 보관
                        m_clsPayData.TRACK2_CRYPT = false;
                        // TRACK2 holds the converted OTC data for types 01 and 02 and the raw
                        // value for every other type. TRACK2_CRYPT false marks it as not
                        // encrypted.
                        m_clsPayData.TRACK2 = s_otcData;
                    }
                }
                else
                {
                    // An answer whose spec code is not C2 is reported as "99". A C2 answer with a
                    // non-"00" code is passed through unchanged.
                    result_message = "99"; //응용프로그램 처리중 오류 99
                }
                // Exits on every C2 answer, successful or not, once the sign pad has claimed the
                // result.
                Exit(result_message, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
        }
        #endregion        

        #region ○ ===================================================================================== A7
        //IC리더기
        private void Event_Dongle_IC_A7(object sender, PublisherEventArgs e)
        {
            // The IC reader's A7 answer claims the result when nothing else has yet. It loads the
            // reader's fallback and Payon flags from config before handing off to Event_Proc_A7.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongle_IC_A7(sender, e);
                }));
                return;
            }

            if (m_clsPayData.Cls_Res_Serial == null)
            {
                m_clsPayData.Cls_Res_Serial = (ClsSerial)sender;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "IC 리더기 이벤트 처리");

                // NvlToBool turns the config strings into flags. Event_Proc_A7 reads Payon_YN in
                // its 6A branch.
                m_clsPayData.FallBack = ClsString.NvlToBool(ClsConfig.m_sReader_Fallback_YN);
                m_clsPayData.Payon_YN = ClsString.NvlToBool(ClsConfig.m_sReader_Payon_YN);
                Event_Proc_A7(m_clsPayData.Cls_Res_Serial);
            }
        }

        //NFC동글
        private void Event_Dongle_NFC_A7(object sender, PublisherEventArgs e)
        {
            // NFC counterpart of Event_Dongle_IC_A7. It uses the NFC dongle's own fallback and
            // Payon settings.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongle_NFC_A7(sender, e);
                }));
                return;
            }

            if (m_clsPayData.Cls_Res_Serial == null)
            {
                m_clsPayData.Cls_Res_Serial = (ClsSerial)sender;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "NFC 동글 이벤트 처리");

                m_clsPayData.FallBack = ClsString.NvlToBool(ClsConfig.m_sNFCDongle_Fallback_YN);
                m_clsPayData.Payon_YN = ClsString.NvlToBool(ClsConfig.m_sNFCDongle_Payon_YN);
                Event_Proc_A7(m_clsPayData.Cls_Res_Serial);
            }
        }
        #endregion

        #region ○ ===================================================================================== A8
        //IC 리더기
        private void Event_Dongle_A8(object sender, PublisherEventArgs e)
        {
            // Handles the A8 answer that Event_Proc_A7 asked for. There is no first-answer check
            // here, because this serial already claimed the result in the A7 step.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongle_A8(sender, e);
                }));
                return;
            }

            var evt = (ClsSerial)sender;
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "AID 선택 이벤트 처리");

            Event_Proc_A7(evt);
        }
        #endregion

        #region ○ ===================================================================================== 사용자 정의 메서드

        /// <summary>
        /// 리더기종류: A8또는 A7 (리더기 통신 완료 시 처리 함수)
        /// </summary>
        /// <param name="p_cls_serial"></param>
        private void Event_Proc_A7(ClsSerial p_cls_serial)
        {
            // Shared handler for the A7, A8, 9A, 6A and 7A answers. A successful A7 sends A8 and
            // returns to wait for it; every other handled code records its data and exits with the
            // device's result code.
            ClsSerial cls_serial = p_cls_serial;
            string serCd = cls_serial.GetRecvData("strResCd");

            // An unknown spec code returns without exiting, so the window keeps waiting until the
            // countdown runs out or the user cancels.
            switch (cls_serial.GetRecvData("strSpecCode"))
            {
                case "A7":
                    //거래에 필요한 처리가능하면
                    if (serCd == "00")
                    {
                        //화면 숨김
                        StopTimer();
                        // Once A7 succeeds, the countdown stops and the window hides while the AID
                        // selection is passed on through a WM_COPYDATA message.
                        SetWindowHide(this);
                        
                        //EMV에서 선택된 AID정보를 전역변수에 저장하고 윈도우즈 메시지를 보냄
                        m_clsPayData.AID_Data = cls_serial.GetRecvData("strAidData");
                        ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_SELECT_AID);

                        //취소 또는 시간초과 일 경우
                        if (m_clsPayData.ResCd == "R203" || m_clsPayData.ResCd == "R214")
                        {
                            // If ResCd already holds R203 or R214 (the codes Exit stores for
                            // cancel and timeout), the flow stops with that code instead of
                            // sending A8.
                            Exit(m_clsPayData.ResCd, ClsEnum.ENUM_RES_CODE.VCAT);
                            return;
                        }

                        //동글이(IC)에서 넘어왔으면 IC
                        if (ClsBizDongle.Dongle_CMD_A8(cls_serial, m_clsPayData, false))
                        {
                            // A8 goes to the same serial that answered A7, whether IC or NFC. Its
                            // answer comes back through Event_Dongle_A8 into this method again.
                            m_bIC_End_Init = true;
                            cls_serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_A8);
                            return;
                        }
                        else
                        {
                            // A failed A8 send ends the flow with R105, the same code used when
                            // the IC wake-up fails.
                            Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                            return;
                        }
                    }
                    break;
                case "A8":
                    //거래에 필요한 처리가능하면
                    if (serCd == "00")
                    {
                        // strIcTrType picks the transaction type. FallBack_Cd is set only for the
                        // fallback and PAYON cases, and an unknown value is treated as IC.
                        string s_fb = cls_serial.GetRecvData("strFb");
                        switch (cls_serial.GetRecvData("strIcTrType"))
                        {
                            case "0": //IC 정상
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.IC;
                                break;
                            case "1": //FallBack
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.FALLBACK;
                                m_clsPayData.FallBack_Cd = s_fb;
                                break;
                            case "2": //NFC
                                // For NFC, strFb is compared with the ToEDesc text of the
                                // NFC_3SPAY and PAYON values. Anything else counts as SWIPE.
                                if (s_fb == ClsEnum.ENUM_TX_TYPE.NFC_3SPAY.ToEDesc())
                                {
                                    m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.NFC_3SPAY;
                                }
                                else if (s_fb == ClsEnum.ENUM_TX_TYPE.PAYON.ToEDesc())
                                {
                                    m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.PAYON;
                                    m_clsPayData.FallBack_Cd = "05";
                                }
                                else
                                {
                                    m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.SWIPE;
                                }
                                break;
                            case "3": //저항책
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.JUST_TOUCH;
                                break;
                            case "4": //접촉식
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.IC_CONTACTLESS;
                                break;
                            default:
                                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.IC;
                                break;
                        }

                        // These card fields are copied only when the A8 result is "00". On any
                        // other code only the code itself reaches Exit.
                        m_clsPayData.Ksn = cls_serial.GetRecvData("strKsn");
                        m_clsPayData.TRACK2 = cls_serial.GetRecvData("strEncTrack2");
                        m_clsPayData.EMV_Data = cls_serial.GetRecvData("strEMVData");
                        m_clsPayData.CardType = cls_serial.GetRecvData("strCardType");
                        m_clsPayData.IssuerCountryCode = cls_serial.GetRecvData("strICC");
                        m_clsPayData.MaskCardNo = cls_serial.GetRecvData("strMaskCardNo");
                    }
                    break;
                case "9A":
                    // 9A carries a barcode read by the reader. TRACK2 holds the barcode text.
                    m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.BARCODE;
                    m_clsPayData.TRACK2 = cls_serial.GetRecvData("strQRBarcode");

                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, string.Format("SERIAL(9A) => BARCODE [{0}]", MaskBarcode(m_clsPayData.TRACK2)));
                    break;

                case "6A":
                    //페이온 단말 과금사 체크 추가
                    if (ClsDefine.Check_PAYON_YN(p_cls_serial.GetRecvData("strSwName").ToString()) == true && m_clsPayData.Payon_YN == false)
                    {
                        // A terminal that Check_PAYON_YN matches is refused with R225 when
                        // Payon_YN is off. The break then reaches the Exit below, which returns at
                        // once because m_bClose is already set.
                        Exit("R225", ClsEnum.ENUM_RES_CODE.VCAT);
                        break;
                    }
                    m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.PAYON;
                    m_clsPayData.Ksn = cls_serial.GetRecvData("strKsn");
                    m_clsPayData.EMV_Data = cls_serial.GetRecvData("strEMVData");
                    break;

                case "7A":
                    // 7A carries the OTC payment: the UUID goes to UID and the OTC value to
                    // TRACK2.
                    m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.OTC;
                    m_clsPayData.UID = cls_serial.GetRecvData("strPaycoUuid");
                    m_clsPayData.TRACK2 = cls_serial.GetRecvData("strPaycoOtc");
                    break;

                default:
                    // Returning here skips both the flag reset and the Exit call.
                    return;
            }

            //IC_EN_INIT 원복
            if (m_cls_IC_Serial == cls_serial)
            {
                // The answering device has finished its session, so its end flag is cleared and
                // Exit does not send it the end command. Any serial that is not the IC reader is
                // treated as the NFC dongle.
                m_bIC_End_Init = false;
            }
            else
            {
                m_bNFC_End_Init = false;
            }

            // Exits with the device's own result code, interpreted as a DONGLE code by
            // ClsCode.GetResMsg.
            Exit(serCd, ClsEnum.ENUM_RES_CODE.DONGLE);
        }
        #endregion

        #region ○ ===================================================================================== Barcode
        /// <summary>
        /// A serial scanner reports a whole barcode in one event, so it is checked directly without
        /// the polling used for USB input.
        /// </summary>
        private void Event_SerialBarcode(object sender, PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_SerialBarcode(sender, e);
                }));
                return;
            }
            // Only a masked form of the barcode is written to the log.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, string.Format("SERIAL => BARCODE [{0}]", MaskBarcode(e.m_sResult)));

            Check_Barcode(e.m_sResult);
        }

        /// <summary>
        /// Enter submits the Barcode box only in USB mode with an Enter terminator; in the other
        /// USB mode the bar timer does this. Escape cancels with R203 in every mode.
        /// </summary>
        private void Barcode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // A rejected barcode clears the box and refocuses it so the next scan starts from
                // empty text.
                if (m_clsPayData.Barcode_Use && m_clsPayData.USBBarcode && m_clsPayData.USBBarEnter)
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, string.Format("ENTER => BARCODE [{0}]", MaskBarcode(Barcode.Text)));
                    if (!Check_Barcode(Barcode.Text))
                    {
                        Barcode.Text = "";
                        Barcode.Focus();
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "ESC 키입력");
                Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        /// <summary>
        /// Accepts a barcode only while no device has claimed the result and ClsDefine.CheckBarcode
        /// recognises its type. It returns true only when it has accepted the barcode and called
        /// Exit.
        /// </summary>
        private bool Check_Barcode(string param_s_barcode)
        {
            if (m_clsPayData.Cls_Res_Serial == null)
            {
                if (ClsDefine.CheckBarcode(param_s_barcode) != ClsEnum.ENUM_BARCODE_TYPE.NONE)
                {
                    m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.BARCODE;
                    //화면에 보여질때는 바코드전체가 보여지나, 통신할때만 카드번호와 EXP값을 따로 나누어 보낸다.
                    m_clsPayData.TRACK2 = param_s_barcode;
                    // The IC reader's serial is stored as the result serial, so Cls_Res_Serial is
                    // not null after a barcode result either.
                    m_clsPayData.Cls_Res_Serial = m_cls_IC_Serial; //응답 시리얼에 IC리더기 설정

                    Exit("00", ClsEnum.ENUM_RES_CODE.DONGLE);
                    return true;
                }
            }
            // False covers both an unrecognised barcode and a barcode that arrives after a device
            // has already won.
            return false;
        }

        //로그용 바코드 마스킹
        private static string MaskBarcode(string param_s_value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(param_s_value))
            {
                return param_s_value;
            }
            // Keeps at most 6 leading characters and never more than half. "1234567890" keeps 5
            // and becomes "12345*****"; a 20-character code keeps 6; a 1-character code becomes
            // "*".
            int n_keep = Math.Min(6, param_s_value.Length / 2);
            return param_s_value.Substring(0, n_keep) + new string('*', param_s_value.Length - n_keep);
        }
        #endregion

        #region ○ ===================================================================================== IC_End_Init
        /// <summary>
        /// Cancel button path, using the same R203 code as ESC and the posted cancel message.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "취소버튼클릭");
            Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
        }
        #endregion

        #region ○ ===================================================================================== 종료
        /// <summary>
        /// Single exit point for every path. It stops both timers, releases the devices, stores the
        /// result code and message in the pay data, and closes the window.
        /// </summary>
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            //타이머 종료
            StopTimer();
            // The timers are stopped before the m_bClose check, so even a repeated call leaves
            // them stopped.
            StopBarTimer();

            if (m_bClose)
            {
                return;
            }
            m_bClose = true;

            // Every handler is detached from all three serials, which stops late device answers
            // from reaching a closed window. Removing a handler that was never attached has no
            // effect.
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_IC_A7);
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_A8);
            m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A0);
            m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A7);
            m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_A8);
            m_cls_SignPAD_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_SignPAD_A0);
            m_cls_SignPAD_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_SignPAD_C2);

            //IC/NFC/서명패드리더기 종료 처리
            if (m_bIC_End_Init)
            {
                // Only devices still marked as mid-command get the end command. Handlers that
                // received a final answer cleared their flag beforehand.
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial);
            }
            if (m_bNFC_End_Init)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_NFC_Serial);
            }

            //서명패드 초기화(AO)
            if (m_bSignPAD_End_Init)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_SignPAD_Serial);
            }

            // Serial barcode mode closes the port opened in Event_Dongel_IC_A0. USB mode restores
            // the IME state saved in EnableWinProc.
            if (m_clsPayData.Barcode_Use)
            {
                if (m_clsPayData.SerialBarcode)
                {
                    m_cls_SerialB.Close();
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "시리얼 바코드 종료");
                }
                else if (m_clsPayData.USBBarcode) 
                {
                    Set_IME_Status(m_Handle, m_nIME_dw1, m_nIME_dw2);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "USB 바코드 자판 원복");
                }
            }

            // GetResMsg looks up the text for the code within the given category (VCAT or DONGLE).
            m_clsPayData.ResCd = param_s_rescd;
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));

            // Topmost is cleared before the window closes.
            this.Topmost = false;

            GetWindow(this).Close();
        }
        #endregion

        #region ○ ===================================================================================== 윈도우 메시지
        /// <summary>
        /// Hooks WndProc and records the handle, which makes the posted cancel message work even
        /// when the window stays hidden. Only visible windows take focus and switch the IME.
        /// </summary>
        public void EnableWinProc()
        {
            //공통 Process 처리
            var source = PresentationSource.FromVisual(this) as HwndSource;
            // The HwndSource exists only after the window has been created, which is why this runs
            // from the A0 handler and not from the constructor.
            m_Handle = source.Handle;
            source.AddHook(WndProc);

            //화면 숨김 처리
            if (m_clsPayData.Hidden) return;

            //화면 보여짐 처리 (화면 보임-> 윈도우 메시지 넘김 세팅 -> 윈도우 메시지 넘김)
            SetWindowShow(this);

            //바코드 텍스트박스 활성화
            Barcode.Focus();

            if (m_clsPayData.Barcode_Use)
            {
                //USB 바코드 일때만
                if (m_clsPayData.USBBarcode)
                {
                    // The current IME values are saved before being set to 0,0 while the USB
                    // scanner types into the box. Exit puts the saved values back.
                    Get_IME_Status(m_Handle, out m_nIME_dw1, out m_nIME_dw2);
                    Set_IME_Status(m_Handle, 0, 0);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "USB 바코드 자판 처리");
                }
            }

            // Brings the window to the foreground so that keystrokes from the scanner and the ESC
            // key reach the Barcode box.
            SetForegroundWindow(m_Handle);
        }

        /// <summary>
        /// Only message 34773, the one Window_Cancel posts, is handled here; it cancels with R203.
        /// Every other message is passed on with handled set to false.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true; //메시지를 현재 정의한 메서드에서 처리하고 다음으로 넘어가지 않게(True)
            switch (uMessage)
            {
                case 34773: //취소 메시지
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "취소메시지");
                    Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
                    break;
                default:
                    handled = false; //메세지를 다음으로 넘김
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion
    }
}
