/*
 * Shows a confirmation popup and yields 1 for OK, 0 for Cancel or 99 when the optional timeout
 * expires; GetResult reads it after the window closes. Enter and Escape are posted as custom
 * messages to the window's own handle, and WndProc turns them into OK or Cancel clicks. Keyboard
 * and mouse therefore share one path into Exit, which stores the result, stops the timer and
 * closes the window.
 */
using BralaRel.Common;
using BralaRel.Define;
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
    /// Choice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Choice : Window
    {
        public Choice(int param_n_timeout)
        {
            InitializeComponent();

            m_nTimeOut = param_n_timeout;
        }

        //TIMEOUT
        private System.Timers.Timer m_timer = new System.Timers.Timer();

        private bool m_bTimer;
        /// <summary>
        /// Stays 0 until Exit sets it, so a value read before any choice looks the same as Cancel.
        /// </summary>
        private int m_nRet;
        private int m_nTimeOut;
        /// <summary>
        /// Static, so each loaded Choice overwrites it; key presses post to whichever handle was
        /// stored last.
        /// </summary>
        private static IntPtr m_Handle; //컨펌창 핸들

        //페이지로드시
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.m_nTimeOut > 0)
            {
                // Zero or less means no timeout; a value of 10 gives a 10000 ms interval, after
                // which the result is 99.
                StartTimer(this.m_nTimeOut * 1000);
            }
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POP_MSG, String.Format("TIMEOUT[{0}] TITLE[{1}] CONTENT[{2}]", this.m_nTimeOut, this.Info_Title.Text, this.Info_Content.Text.Replace("\r\n", "[<-]")));

            EnableWinProc();
        }

        //return 값
        public int GetResult()
        {
            return m_nRet;
        }

        //확인눌렀을때
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Exit(1);
        }

        //취소눌렀을때
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Exit(0);
        }

        //종료
        private void Exit(int param_n_ret)
        {
            // The result is stored before closing, so GetResult already holds it when the close
            // completes.
            m_nRet = param_n_ret;
            StopTimer();
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////
        //타임아웃
        ////////////////////////////////////////////////////////////////////////////////////////////////////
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
            // The flag lets Exit call StopTimer even when no timer was started, for example when
            // the timeout was 0.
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
            if (!Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                // Elapsed arrives on a pool thread; re-posting to the dispatcher makes Exit touch
                // the window on the UI thread.
                Dispatcher.BeginInvoke((Action)(() => Timer_Elapsed(sender, e)));
                return;
            }

            Exit(99);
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
                ClsWin32Api.PostMessage(m_Handle, (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_CANCEL, (int)e.Key, 0);
            }
            else if (e.Key == Key.Enter)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_OK, (int)e.Key, 0);
            }

            // Every key is marked handled, so only Enter and Escape do anything and no key reaches
            // the buttons directly.
            e.Handled = true;
        }

        //원도 Proce
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the OK and cancel messages are claimed; all others fall through to WPF.
            handled = true;

            switch (uMessage)
            {
                case (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_OK:
                    this.OK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this.OK));
                    break;

                case (int)ClsEnum.ENUM_WINDOW_MESSAGE.MESSAGE_WIN_CANCEL:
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
