/*
 * Shows a "terminal link in progress" popup while a card terminal works, and lets a payment be
 * cancelled. The constructor parses the message into a hide flag, a screen flag and a type, and
 * lays out the popup for PAY or for any other type. On load the window is hidden or placed on a
 * screen, an optional timeout timer starts, and a Win32 hook is installed. Escape and
 * Window_Cancel both post a custom cancel message, which WndProc turns into a terminal cancel
 * request; within this class, only the timer closes the window.
 */
using BralaRel.Common;
using BralaRel.Define;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Timers;

namespace BralaRel
{
    /// <summary>
    /// CatProcMsg.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CatProcMsg : Window
    {
        public CatProcMsg(String param_s_msg, int param_n_timeout)
        {
            InitializeComponent();

            this.m_nTimeOut = param_n_timeout;

            // The message may carry three fields separated by U+001C: hide flag, screen flag and
            // type. With fewer than three, the whole text becomes the type and both flags stay
            // empty.
            String[] v_strArr = param_s_msg.Split('\u001C');

            if (v_strArr.Length >= 3)
            {
                m_strHideYN = v_strArr[0];
                m_strScreenFlag = v_strArr[1];
                m_strType = v_strArr[2];
            }
            else
            {
                m_strType = param_s_msg;
            }

            // Both branches show the same text and differ only in layout: PAY keeps the Cancel
            // button, while other types collapse it and shrink the grid to 270.
            if (m_strType == "PAY")
            {
                param_s_msg = "단말기 연동 진행중";
                Cancel.Content = "취소";
                Img_cat.Margin = new Thickness(0, 70, 10, 0);
                Info_Content.Margin = new Thickness(40, 130, 10, 0);
            }
            else
            {
                param_s_msg = "단말기 연동 진행중";
                this.Cancel.Visibility = Visibility.Collapsed;
                this.Pop_Grid.Height = 270;
                Img_cat.Margin = new Thickness(0, 80, 10, 0);
                Info_Content.Margin = new Thickness(40, 140, 10, 0);
            }

            this.Info_Content.Text = param_s_msg;
        }

        //TIMEOUT
        private System.Timers.Timer m_timer = new System.Timers.Timer();

        private bool m_bTimer;
        private String m_strType = String.Empty;
        /// <summary>
        /// Static, so it holds the handle of the most recently loaded CatProcMsg; Window_Cancel and
        /// Escape post to that handle.
        /// </summary>
        private static IntPtr m_Handle; //컨펌창 핸들

        private String m_strHideYN = String.Empty;  //화면숨김
        private String m_strScreenFlag = String.Empty;
        private int m_nTimeOut;


        //창강제 조절
        public void Window_Cancel()
        {
            // Posting, rather than calling CatTransCancel directly, lets the request run later on
            // the window's own message loop through WndProc.
            ClsWin32Api.PostMessage(m_Handle, (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_CANCEL, 0, 0);
        }

        //페이지로드시
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ClsString.NvlToBool(this.m_strHideYN))
            {
                ClsFunc.SetWindowHide(this);
            }
            else
            {
                ClsFunc.SetWindowScreen(this, ClsFunc.GetWindowScreen(m_strScreenFlag));
            }

            // Zero or less starts no timer; a value of 5 gives a 5000 ms interval, after which
            // Exit closes the popup.
            if (this.m_nTimeOut > 0)
            {
                StartTimer(this.m_nTimeOut * 1000);
            }
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POP_MSG, String.Format("TIMEOUT[{0}] CONTENT[{1}]", this.m_nTimeOut, this.Info_Content.Text.Replace("\r\n", "[<-]")));

            EnableWinProc();
        }

        //취소눌렀을때
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CatTransCancel();
        }

        //카트 결제 취소
        private void CatTransCancel()
        {
            // Only PAY popups cancel anything; for other types both the hidden button and Escape
            // do nothing.
            if (m_strType != "PAY")
            {
                return;
            }

            // If the terminal refuses, the button text becomes "취소불가", and the log line records
            // that text as the outcome.
            if (!App.g_clsSerial_Cat.SendTransCancel())
            {
                this.Cancel.Content = "취소불가";
            }
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POP_MSG, String.Format("단말기 진행 취소 요청 [{0}]", this.Cancel.Content));
        }

        //종료
        private void Exit()
        {
            StopTimer();
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        //타임아웃
        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        //타이머 실행
        private void StartTimer(int param_n_interval)
        {
            // Stopping first removes any earlier Elapsed subscription, so a restart never attaches
            // the handler twice.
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
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
            }
            m_bTimer = false;
        }

        //타이머 시간 지났을때
        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so the call re-posts itself to
            // the UI dispatcher before touching the window.
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke((Action)(() => Timer_Elapsed(sender, e)));
                return;
            }

            Exit();
        }

        //윈문 EVENT 설정
        public void EnableWinProc()
        {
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
                // Every key, Escape or not, is marked handled and goes no further.
                ClsWin32Api.PostMessage(m_Handle, (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_CANCEL, (int)e.Key, 0);
            }
            e.Handled = true;
        }

        //원도 Proce
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the custom cancel message is claimed; every other message is left for WPF's
            // normal processing.
            handled = true;

            switch (uMessage)
            {
                case (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_CANCEL:
                    CatTransCancel();
                    break;

                default:
                    handled = false;
                    break;
            }

            return IntPtr.Zero;
        }


    }
}
