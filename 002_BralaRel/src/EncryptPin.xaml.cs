/*
 * Collects an encrypted PIN from a serial-connected sign pad and writes the outcome into a
 * ClsSignPadData object. On load the window is hidden and an A0 command is sent. When the A0 reply
 * has result 00, A4 is sent with the pad data, then the window is shown, Win32 messages are hooked
 * and a one-second countdown starts. A B4 reply carries the PIN length and data and ends with code
 * 00; certain other replies, the Cancel and Sign buttons, Escape and the countdown end with their
 * own codes. Every close goes through Exit, which detaches the serial handlers, sends the end
 * command and stores the result.
 */
using BralaRel.BizPos;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Timers;

namespace BralaRel
{
    /// <summary>
    /// EncryptPin.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EncryptPin : Window
    {
        public EncryptPin(ClsSerial p_cls_serial = null, ClsSignPadData p_cls_data = null)
        {
            InitializeComponent();

            // Without arguments the window works on the shared App serial port and sign-pad data,
            // so results land in App.g_clsBizSignPadData.
            if (p_cls_serial == null)
            {
                this.m_clsSerial = App.g_clsSerial_BizPAD;
            }
            else
            {
                this.m_clsSerial = p_cls_serial;
            }

            if (p_cls_data == null)
            {
                this.m_clsSignPadData = App.g_clsBizSignPadData;
            }
            else
            {
                this.m_clsSignPadData = p_cls_data;
            }
        }

        //TIMEOUT
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        private String m_strPinLen = String.Empty;
        private String m_strPinData = String.Empty;
        private bool m_bTimer;
        /// <summary>
        /// Default countdown in seconds; SetControl replaces it with the pad data's TimeOut only
        /// when that value is positive.
        /// </summary>
        private int m_nTimeOut = 30;
        private static IntPtr m_Handle;

        public ClsSignPadData m_clsSignPadData;          // 통신에 필요한 데이터........
        public ClsSerial m_clsSerial;                    // PORT

        //페이지로드시
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, m_clsSignPadData.Pop_Screen);
            ClsFunc.SetWindowHide(this);

            // If A0 cannot be sent, Exit runs at once with R204 and SetControl is skipped, while
            // the window is still hidden.
            if (ClsBizDongle.Dongle_CMD_A0(m_clsSerial, false, 2))
            {
                m_clsSerial.Event_dongle_result += Event_SignPAD_CMD_A0;
            }
            else
            {
                Exit("R204", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }

            SetControl();
        }

        private void SetControl()
        {
            if (m_clsSignPadData.TimeOut > 0)
            {
                m_nTimeOut = m_clsSignPadData.TimeOut;
            }
            txt_timer.Text = m_nTimeOut.ToString();

            // With PinSignBtn, Cancel and Sign sit side by side; otherwise Sign is hidden and
            // Cancel is moved to x=235.
            if (m_clsSignPadData.PinSignBtn == true)
            {
                this.Cancel.Margin = new Thickness(93, 404, 0, 0);
                this.Sign.Margin = new Thickness(356, 404, 0, 0);
                this.Sign.Visibility = Visibility.Visible;
            }
            else
            {
                this.Cancel.Margin = new Thickness(235, 404, 0, 0);
                this.Sign.Visibility = Visibility.Hidden;
            }
        }

        //타이머 실행
        private void StartTimer(int param_n_interval)
        {
            StopTimer();

            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }

        //타이머 중지
        private void StopTimer()
        {
            if (m_bTimer == true)
            {
                m_timer.Stop();
                m_timer.Elapsed -= Timer_Elapsed;
            }

            m_bTimer = false;
        }

        //타이머 시간 지났을때
        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke((Action)(() => Timer_Elapsed(sender, e)));
                return;
            }

            // Post-decrement: with a 30 s timeout, the ticks show 29 down to 0, and the 31st tick
            // sees 0, stops the timer and exits with R214.
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();

                Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                txt_timer.Text = m_nTimeOut.ToString();
            }
        }


        private void Event_SignPAD_CMD_A0(object sender, PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke((Action)(() => Event_SignPAD_CMD_A0(sender, e)));
                return;
            }

            ClsSerial v_clsSerial = (ClsSerial)sender;

            String v_strResCd = v_clsSerial.GetRecvData("strResCd");
            String v_strCmd = v_clsSerial.GetRecvData("strSpecCode");


            // Any other command or result code, or a failed A4 send, falls through to Exit with
            // R204.
            if (v_strCmd == "A0" && v_strResCd == "00")
            {
                if (ClsBizDongle.SignPAD_CMD_A4(v_clsSerial, m_clsSignPadData))
                {
                    // The B4 handler is added only once A4 is sent; only from here is the window
                    // shown, hooked and counted down.
                    v_clsSerial.Event_dongle_result += Event_SignPAD;
                    this.EnableWinProc();
                    StartTimer(1000);
                    return;
                }
            }

            Exit("R204", ClsEnum.ENUM_RES_CODE.VCAT);
        }

        //사인패드 표시요청 EVEN T
        private void Event_SignPAD(object sender, PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke((Action)(() => Event_SignPAD(sender, e)));
                return;
            }

            ClsSerial v_clsSerial = (ClsSerial)sender;

            String v_strResCd = v_clsSerial.GetRecvData("strResCd");
            String v_strCmd = v_clsSerial.GetRecvData("strSpecCode");

            // B4 ends with code 00, looked up under DONGLE; A4, 04, 15 and 1B end with R204. Any
            // other command is ignored, and the countdown keeps running.
            if (v_strCmd == "B4")
            {
                m_strPinLen = v_clsSerial.GetRecvData("strPinLen");
                m_strPinData = v_clsSerial.GetRecvData("strPinData");

                Exit("00", ClsEnum.ENUM_RES_CODE.DONGLE);

            }
            else if (v_strCmd == "A4"
                  || v_strCmd == "04"
                  || v_strCmd == "15"
                  || v_strCmd == "1B")
            {
                Exit("R204", ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        //종료
        private void Exit(String param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            StopTimer();
            // Removing a handler that was never added does nothing, so Exit works from any stage
            // of the exchange.
            m_clsSerial.Event_dongle_result -= Event_SignPAD_CMD_A0;
            m_clsSerial.Event_dongle_result -= Event_SignPAD;

            // The end command is sent on every exit. PinLen and PinData stay empty unless a B4
            // reply arrived first.
            ClsBizDongle.DongleEnd_CMD_AO(m_clsSerial, true);
            m_clsSignPadData.PinLen = this.m_strPinLen;
            m_clsSignPadData.PinData = this.m_strPinData;
            // The result code and its message are written into the public shared data object,
            // where they remain after the window closes.
            m_clsSignPadData.ResCd = param_s_rescd;
            m_clsSignPadData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.PIN, String.Format("RES_CD [{0}] RES_MSG [{1}]", this.m_clsSignPadData.ResCd, this.m_clsSignPadData.ResMsg));
            this.Topmost = false;

            Window.GetWindow(this).Close();
        }

        //카운셀눌렀을때
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
        }

        //사인눌렀을때
        private void Sign_Click(object sender, RoutedEventArgs e)
        {
            // Sign exits with BT00 instead of R203, so the result code shows which button ended
            // the window.
            Exit("BT00", ClsEnum.ENUM_RES_CODE.VCAT);
        }

        //윈문 EVENT 설정
        public void EnableWinProc()
        {
            // The window is made visible only here; from Window_Loaded until A4 succeeds it stays
            // hidden.
            ClsFunc.SetWindowShow(this);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

            m_Handle = source.Handle;

            source.AddHook(new HwndSourceHook(this.WndProc));

            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        //키다운 이벤트
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_CANCEL, (int)e.Key, 0);
            }

            e.Handled = true;
        }

        //원도 Proce
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;

            switch (uMessage)
            {
                case (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_CANCEL:
                    // Raising Click reuses Cancel_Click, so Escape and the Cancel button both end
                    // with R203.
                    this.Cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this.Cancel));
                    break;
                default:
                    handled = false;
                    break;
            }

            return IntPtr.Zero;
        }
    }
}
