/*
 * Holds a window open until the user confirms with OK or Enter, cancels with Escape or
 * Window_Cancel, or a countdown ends, then writes the matching result code into the shared pay
 * data and closes. Window_Loaded places the window and hides it, then hooks WndProc, which shows
 * the window unless FB_Hidden is set. It then sends the window handle to the POS when a POS handle
 * is known, and starts a one-second countdown whose length can come from the pay data. Keys and
 * outside cancels become posted window messages, so WndProc is where they are acted on. Exit runs
 * its close logic at most once.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using BralaRel.Properties;
using System.Threading;

namespace BralaRel
{
    /// <summary>
    /// IC_Delete.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IC_Delete : Window
    {
        /// <summary>
        /// Static and set in EnableWinProc; it is both the handle reported to the POS and the
        /// target of every posted key message, so those posts need EnableWinProc to have run.
        /// </summary>
        static IntPtr m_Handle = IntPtr.Zero;
        private int m_nTimeOut = 30;
        private bool m_bTimer = false;
        System.Timers.Timer m_timer = new System.Timers.Timer();
        
        ClsPayData m_clsPayData = null;
        /// <summary>
        /// Set on the first Exit, so a later call, e.g. a timeout tick queued behind an OK click,
        /// cannot overwrite the result or close the window a second time.
        /// </summary>
        bool m_bClose = false;

        #region 생성자
        public IC_Delete()
        {
            InitializeComponent();
            m_clsPayData = App.g_clsPayData;
        }
        #endregion

        #region Window 부모 void : Window_Cancel()
        /// <summary>
        /// Lets outside code cancel by posting the same message Escape uses, with wParam 0, so it
        /// ends in WndProc as "R203".
        /// </summary>
        public void Window_Cancel()
        {
            ClsWin32Api.PostMessage(m_Handle, (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN), 0, 0);
        }
        #endregion

        #region Page Load : Window_Loaded(object sender, RoutedEventArgs e)
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);
            // The window starts hidden; EnableWinProc shows it unless FB_Hidden asks for it to
            // stay hidden.
            ClsFunc.SetWindowHide(this);

            //테스트 계약 배너 표시
            if (ClsDefine.IsTestPay())
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }

            //윈도우 메세지 활성화
            EnableWinProc();

            //POS에 윈도우 Hwnd전송
            if (!string.IsNullOrEmpty(m_clsPayData.Pos_Win_Handle))
            {   
                // Must come after EnableWinProc, which sets m_Handle; the handle is passed as an
                // int.
                ClsMassge.SendPos(m_clsPayData, ClsEnum.WM_POS.WM_POS_IC_DELETE, (int)m_Handle);
            }

            // A TimeOut of zero or less keeps the 30-second default.
            if (m_clsPayData.TimeOut > 0)
            {
                m_nTimeOut = m_clsPayData.TimeOut;
            }

            txt_timer.Text = m_nTimeOut.ToString();
            StartTimer(1000);
        }
        #endregion


        #region Delegese Event : Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        
        //타이머 스타트
        private void StartTimer(int param_n_interval)
        {
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }

        //타이머 STOP
        private void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
            }
            m_bTimer = false;
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new System.Action(() => { Timer_Elapsed(sender, e); }));
                return;
            }

            // Post-decrement trace: with a TimeOut of 10 the ticks show 9 down to 0, and the
            // eleventh tick exits with "R214".
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();
                Exit("R214");
                return;
            }

            txt_timer.Text = m_nTimeOut.ToString();
        }

        #endregion

        #region 버튼 클릭 : private void OK_Click(object sender, RoutedEventArgs e)
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Exit("00", ClsEnum.ENUM_RES_CODE.DONGLE);
        }
        #endregion

        #region private void Exit(string param_s_rescd)
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            // The timer is stopped before the guard, so a repeated call still leaves it stopped.
            StopTimer();

            if (m_bClose) return;
            m_bClose = true;

            m_clsPayData.ResCd = param_s_rescd;
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));

            this.Topmost = false;
            Window.GetWindow(this).Close();
        }
        #endregion

        #region 윈도우 메세지 활성화 : public void EnableWinProc()
        public void EnableWinProc()
        {
            HwndSource hw = (HwndSource)HwndSource.FromVisual(this);
            m_Handle = hw.Handle;
            hw.AddHook(this.WndProc);

            //숨김 옵션일 경우 리턴
            if(m_clsPayData.FB_Hidden) return;

            ClsFunc.SetWindowShow(this);
            ClsWin32Api.SetForegroundWindow(m_Handle);
        }
        #endregion

        #region private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //ESC
            if (e.Key == Key.Escape)
            {
                // Escape and Enter are posted as different messages so WndProc can tell cancel
                // (KEY_DOWN) from confirm (KEY_UP); every other key is swallowed.
                ClsWin32Api.PostMessage(m_Handle, (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN), (int)(e.Key), 0);
            }
            //엔터
            else if (e.Key == Key.Enter)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)(ClsEnum.WM_POS.WM_POS_KEY_UP), (int)(e.Key), 0);
            }
            e.Handled = true;
        }
        #endregion

        #region 윈도우 메세지 활성화 : private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;
            switch (uMessage)
            {
                //엔터
                case (int)(ClsEnum.WM_POS.WM_POS_KEY_UP):
                    // Raising Click runs OK_Click, so Enter and a mouse click share one path to
                    // "00".
                    OK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, OK));
                    break;
                case (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN):
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "취소메시지");
                    Exit("R203");
                    break;
                default:
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion
    }
}
