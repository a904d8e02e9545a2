/*
 * Runs one NFC read through a dongle while showing a countdown popup, and writes the outcome into
 * the shared App.g_clsPayData. Window_Loaded sends the A0 command and waits for the serial
 * object's Event_dongle_result. If A0 succeeds, the A0 handler sends 6A, hooks WndProc, shows the
 * window and starts a one-second countdown. The 6A result, a timeout, the Cancel button, Escape or
 * Window_Cancel all end in Exit. Exit runs once: it detaches the handlers, ends the dongle
 * session, stores ResCd and ResMsg, logs them and closes the window.
 */
using BralaRel.Define;
using static BralaRel.Define.ClsEnum;
using System.Windows;
using System.Windows.Input;
using BralaRel.BizPos;
using BralaRel.Common;
using System;
using System.Timers;

namespace BralaRel
{
    /// <summary>
    /// NFC_Insert.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NFC_Insert : Window
    {
        /// <summary>
        /// Private window message id, posted by Window_Cancel and Window_PreviewKeyDown and matched
        /// in WndProc to cancel the read.
        /// </summary>
        private const int WM_COMMAND_CANCEL = 34773;

        /// <summary>
        /// Static, so one handle is shared by every instance; it is set only in EnableWinProc and
        /// stays IntPtr.Zero until then.
        /// </summary>
        private static IntPtr m_Handle;

        /// <summary>
        /// Seconds left in the countdown; the 30 here is replaced by m_clsPayData.TimeOut when the
        /// A0 step succeeds.
        /// </summary>
        private int m_nTimeOut = 30;

        /// <summary>
        /// True while Timer_Elapsed is subscribed and the timer runs, so StopTimer unsubscribes
        /// only what StartTimer added.
        /// </summary>
        private Boolean m_bTimer = false;
        private System.Timers.Timer m_timer = new Timer();
        private Data.ClsPayData m_clsPayData = null;
        private Spec.ClsSerial m_cls_IC_Serial = null;

        /// <summary>
        /// Set by the first Exit call, so later results, ticks or cancels cannot close the window
        /// or overwrite ResCd again.
        /// </summary>
        private Boolean m_bClose = false;

        /// ------------------------------------------------------------------------
        /// NFC_Insert()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// NFC_Insert 생성자
        /// </summary>
        /// ------------------------------------------------------------------------
        public NFC_Insert()
        {
            InitializeComponent();

            m_clsPayData = App.g_clsPayData;

            // Reuses the serial object already stored in the pay data and falls back to the global
            // IC serial only when none is stored.
            if (m_clsPayData.Cls_Res_Serial == null)
            {
                m_cls_IC_Serial = App.g_clsSerial_IC;
            }
            else
            {
                m_cls_IC_Serial = m_clsPayData.Cls_Res_Serial;
            }

            // Writes the chosen serial back, so the pay data and this window refer to the same
            // object.
            m_clsPayData.Cls_Res_Serial = m_cls_IC_Serial;
        }

        /// ------------------------------------------------------------------------
        /// Window_Cancel()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 윈도우 취소
        /// </summary>
        /// ------------------------------------------------------------------------
        public void Window_Cancel()
        {
            // Posting rather than calling Exit lets code outside the window request a cancel that
            // WndProc then handles on the UI thread.
            ClsWin32Api.PostMessage(m_Handle, WM_COMMAND_CANCEL, 0, 0);
        }

        /// ------------------------------------------------------------------------
        /// Window_Loaded()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// NFC 로딩 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ------------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the window on the monitor named by Pop_Screen and keeps it hidden until
            // EnableWinProc shows it after A0 succeeds.
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen); // 모니터 정보
            ClsFunc.SetWindowHide(this);

            m_clsPayData.PopTitle = m_clsPayData.PopTitle.Trim();
            m_clsPayData.PopMsg = m_clsPayData.PopMsg.Trim();

            // The resource text is used as the title only when both title and message are empty
            // after trimming; a message alone leaves the title empty.
            if (string.IsNullOrEmpty(m_clsPayData.PopTitle) && string.IsNullOrEmpty(m_clsPayData.PopMsg))
            {
                m_clsPayData.PopTitle = (string)this.FindResource("Insert_NFC");
            }

            this.txt_title.Text = m_clsPayData.PopTitle;
            this.txt_msg.Text = m_clsPayData.PopMsg;

            //ISO 메시지 case A0
            if (ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false, 2))
            {
                // The handler is attached only after the A0 command was accepted; if sending
                // fails, Exit ends with R105 and no handler is attached.
                m_cls_IC_Serial.Event_dongle_result += Event_Dongel_NFC_A0;
            }
            else
            {
                Exit("R105", ENUM_RES_CODE.VCAT);
            }
        }
        
        /// ------------------------------------------------------------------------
        /// StartTimer()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 타이머 시작
        /// </summary>
        /// <param name="param_n_interval"></param>
        /// ------------------------------------------------------------------------
        private void StartTimer(int param_n_interval)
        {
            // Stopping first removes any earlier Elapsed subscription, so repeated starts never
            // make one tick call Timer_Elapsed twice.
            StopTimer();

            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();

            m_bTimer = true;
        }
        /// ------------------------------------------------------------------------
        /// StopTimer()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 타이머 멈춤
        /// </summary>
        /// ------------------------------------------------------------------------
        private void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();

                m_bTimer = false;
            }
        }
        /// ------------------------------------------------------------------------
        /// Timer_Elapsed()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 타이머 경과
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ------------------------------------------------------------------------
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so the call is re-queued on the
            // dispatcher before any control is touched.
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => Timer_Elapsed(sender, e)));
                return;
            }

            // The post-decrement compares the old value: with TimeOut 3 the ticks show 2, 1 and 0,
            // and the fourth tick sees 0 and exits with R214, so the read lasts TimeOut plus one
            // ticks.
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();

                Exit("R214", ENUM_RES_CODE.VCAT);
            }
            else
            {
                this.txt_timer.Text = m_nTimeOut.ToString();
            }
        }
        /// ------------------------------------------------------------------------
        /// Event_Dongel_NFC_A0()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// NFC 동글 AO 이벤트 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ------------------------------------------------------------------------
        private void Event_Dongel_NFC_A0(object sender, Spec.PublisherEventArgs e)
        {
            // Dongle results arrive off the UI thread; the handler reruns itself through the
            // dispatcher before reading data or changing the window.
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => Event_Dongel_NFC_A0(sender, e)));
                return;
            }

            Spec.ClsSerial cls_serial = (Spec.ClsSerial)sender;

            string s_res_cd = cls_serial.GetRecvData("strResCd");

            // Both the spec code A0 and result code 00 are required; any other pair ends the read
            // with the received result code in the DONGLE category.
            if (
                (cls_serial.GetRecvData("strSpecCode").Equals("A0")) &&
                (s_res_cd.Equals("00"))
                )
            {
                m_clsPayData.PayOnTrType = "0";
                //ISO 메시지 case 6A
                if (ClsBizDongle.Dongle_CMD_6A(m_cls_IC_Serial, m_clsPayData, false))
                {
                    m_cls_IC_Serial.Event_dongle_result += Event_Dongle_NFC_6A;
                }
                else
                {
                    Exit("R105", ENUM_RES_CODE.VCAT);
                    return;
                }

                // Hooks WndProc, stores the window handle and shows the window unless Hidden is
                // set; Escape and Window_Cancel post to that handle.
                EnableWinProc(); // 메시지를 받기 위해 wndProc 활성화 해준다. 
                // Resets the countdown from the pay data and shows it at once, so the first tick
                // shows one less.
                m_nTimeOut = m_clsPayData.TimeOut;
                this.txt_timer.Text = m_nTimeOut.ToString();
                StartTimer(1000);
            }
            else
            {
                Exit(s_res_cd, ENUM_RES_CODE.DONGLE);
            }
        }
        /// ------------------------------------------------------------------------
        /// Event_Dongle_NFC_6A()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// NFC 동글 6A 이벤트 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ------------------------------------------------------------------------
        private void Event_Dongle_NFC_6A(object sender, Spec.PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => Event_Dongle_NFC_6A(sender, e)));
                return;
            }

            Spec.ClsSerial cls_serial = (Spec.ClsSerial)sender;

            string s_res_cd = cls_serial.GetRecvData("strResCd");

            // With spec code 6A, both outcomes pass the received result code on; only 00 also
            // stores the EMV data field as the card UID.
            if ((cls_serial.GetRecvData("strSpecCode").Equals("6A")))
            {
                if (s_res_cd.Equals("00"))
                {
                    m_clsPayData.UID = cls_serial.GetRecvData("strEMVData");
                    Exit(s_res_cd, ENUM_RES_CODE.DONGLE);
                }
                else
                {
                    Exit(s_res_cd, ENUM_RES_CODE.DONGLE);
                }
            }
            else
            {
                // A reply for some other spec code is R106 when its result was 00; otherwise its
                // own code is reported in the DONGLE category.
                if (s_res_cd == "00")
                {
                    Exit("R106", ENUM_RES_CODE.VCAT);
                }
                else
                {
                    Exit(s_res_cd, ENUM_RES_CODE.DONGLE);
                }
            }
        }
        /// ------------------------------------------------------------------------
        /// Cancel_Click()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 취소버튼 클릭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ------------------------------------------------------------------------
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Calls Exit directly; R203 also comes from WndProc when the cancel message arrives.
            Exit("R203"); // 사용자 취소
        }

        /// ------------------------------------------------------------------------
        /// Exit()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 팝업 종료
        /// </summary>
        /// <param name="param_s_rescd"></param>
        /// <param name="param_enum"></param>
        /// ------------------------------------------------------------------------
        private void Exit(string param_s_rescd, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {
            // The timer is stopped before the m_bClose check, so a repeat call still stops the
            // countdown.
            StopTimer();

            if (m_bClose)
            {
                return;
            }

            m_bClose = true;

            // Both handlers are detached, so any later dongle result sent to the serial object no
            // longer reaches this closing window.
            m_cls_IC_Serial.Event_dongle_result -= Event_Dongel_NFC_A0;
            m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_NFC_6A;

            // Ends the dongle session before the result is recorded, on every exit path, including
            // timeout and cancel.
            ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial);

            m_clsPayData.ResCd = param_s_rescd;
            // The message text is looked up from the code together with its category, so the same
            // code can map to different text under VCAT and DONGLE.
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);

            // 로그 Res_cd , Res_Msg 로그
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.NFC, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg), "Exit");

            // Topmost is cleared first, then the window is closed; the caller reads ResCd, ResMsg
            // and UID from the shared pay data.
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }

        /// ------------------------------------------------------------------------
        /// EnableWinProc()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 윈도우 표시
        /// </summary>
        /// ------------------------------------------------------------------------
        public void EnableWinProc()
        {
            // Requires the window to have a presentation source; it is called only from the A0
            // handler, after Window_Loaded.
            System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            m_Handle = source.Handle;
            source.AddHook(WndProc);

            // With Hidden set, the hook is still added, so cancel messages work, but the window
            // stays invisible and is not brought to the front.
            if (!m_clsPayData.Hidden)
            {
                ClsFunc.SetWindowShow(this);
                ClsWin32Api.SetForegroundWindow(m_Handle);
            }
        }

        /// ------------------------------------------------------------------------
        /// Window_PreviewKeyDown()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// 윈도우 프리 뷰키 다운
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// ------------------------------------------------------------------------
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The pressed key goes in wParam; WndProc reads only the message id and ends with
                // R203.
                ClsWin32Api.PostMessage(m_Handle, WM_COMMAND_CANCEL, (int)e.Key, 0); // 윈도우 쪽으로 메시지를 보낸다.
            }

            // Every key, not only Escape, is marked handled here, so no key press reaches the
            // window's controls.
            e.Handled = true;//특수키를 키다운, 키업 이벤트를 따로관리하므로 키다운에서 막아준다
        }

        /// ------------------------------------------------------------------------
        /// WndProc()
        /// -------------------------------------------------------------------------
        /// <summary>
        /// NFC 읽기 취소
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="uMessage"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        /// ------------------------------------------------------------------------
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Assumes the message is handled, then resets the flag for other messages so WPF still
            // processes them normally.
            handled = true;//메서드 외부에서 처리한다

            if (uMessage == WM_COMMAND_CANCEL)  // 특정 메세지 처리
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.NFC, "취소메시지", "WndProc");
                Exit("R203"); // 사용자 취소
            }
            else
            {
                handled = false;
            }

            return IntPtr.Zero;
        }
    }
}
