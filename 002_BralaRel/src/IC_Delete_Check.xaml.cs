/*
 * Polls the card reader with command "4A" until a reply reports strICIn as "1", then closes with
 * "00". A failing reply closes with the reader's own result code, a cancel with "R203", and an
 * expired countdown with "R214". Window_Loaded shows the window, notifies the POS and starts the
 * one-second timer, whose second tick sends the first poll. Each successful reply that does not
 * finish schedules the next poll one second later on a pool thread. Replies and ticks both run on
 * the UI thread and both check the shared cancel flag and the timeout, so whichever comes first
 * closes the window, and Exit records the result only once.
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
using System.Threading.Tasks;
using System.Threading;

namespace BralaRel
{
    /// <summary>
    /// IC_Delete_Check.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IC_Delete_Check : Window
    {
        /// <summary>
        /// Static and set in EnableWinProc; posted cancel messages target it, so Window_Cancel
        /// needs the window to have loaded.
        /// </summary>
        static IntPtr m_Handle = IntPtr.Zero;
        private int m_nTimeOut = 30;
        private bool m_bTimer = false;
        /// <summary>
        /// Counts ticks only to delay the first poll: the post-increment makes it equal 1 on the
        /// second tick, about two seconds after load, and never again, so later polls come only
        /// from Retray_CMD_4A.
        /// </summary>
        private int m_nStartCnt = 0;
        /// <summary>
        /// Cancel is only recorded here; the next timer tick or reader reply reads it, so the
        /// window closes then, not at once.
        /// </summary>
        private bool m_bUserCancel = false;
        System.Timers.Timer m_timer = new System.Timers.Timer();

        ClsPayData m_clsPayData = null;
        /// <summary>
        /// Reader connection taken from the shared pay data; when it is null no poll is sent, and
        /// only cancel or timeout can close the window.
        /// </summary>
        ClsSerial m_cls_IC_Serial = null;
        /// <summary>
        /// Set by the first Exit; Dongle_CMD_4A checks it, so a retry already waiting when the
        /// window closes sends nothing.
        /// </summary>
        bool m_bClose = false;
        
        #region 생성자
        public IC_Delete_Check()
        {
            InitializeComponent();
            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
            m_clsPayData = App.g_clsPayData;
        }
        #endregion

        #region Window 부모 void : Window_Cancel()
        public void Window_Cancel()
        {
            ClsWin32Api.PostMessage(m_Handle, (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN), 0, 0);
        }
        #endregion

        #region Page Load : Window_Loaded(object sender, RoutedEventArgs e)
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);
            ClsFunc.SetWindowHide(this);

            //테스트 계약 배너 표시
            if(ClsDefine.IsTestPay())
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }

            //윈도우 메세지 활성화
            EnableWinProc();

            //POS에 윈도우 Hwnd전송
            if (!string.IsNullOrEmpty(m_clsPayData.Pos_Win_Handle))
            {
                ClsMassge.SendPos(m_clsPayData, ClsEnum.WM_POS.WM_POS_IC_DELETE_CHECK);
            }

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

            //IC상태 확인 1초딜레이
            if (m_nStartCnt++ == 1) Dongle_CMD_4A();

            // Cancel and timeout are also acted on here, so a reader that stops replying cannot
            // keep the window open.
            if (m_bUserCancel)
            {
                Exit("R203");
                return;
            }
            // Post-decrement trace: from 30 the ticks show 29 down to 0 and the 31st tick exits,
            // but a reply handled once the count reaches 0 closes the window a tick sooner.
            if (m_nTimeOut-- <= 0)
            {
                Exit("R214");
                return;
            }

            txt_timer.Text = m_nTimeOut.ToString();
        }
        #endregion

        #region 동글 CMD : private bool Dongle_CMD_4A()
        /// <summary>
        /// Returns true only when the request went out and the reply handler was attached. If the
        /// send fails, no handler is added and polling stops, leaving the window to the timer's
        /// cancel and timeout checks.
        /// </summary>
        private bool Dongle_CMD_4A()
        {
            bool bRetVal = false;
            if (m_bClose || m_cls_IC_Serial == null || m_clsPayData == null) return false;

            try
            {
                m_cls_IC_Serial.Init();
                // Request fields: a reader timeout of "5", the terminal id, and the current local
                // time as fourteen digits with no separators.
                m_cls_IC_Serial.SetSendData("strTimeOut", "5");
                m_cls_IC_Serial.SetSendData("strTermId", m_clsPayData.TermId);
                m_cls_IC_Serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));

                if (m_cls_IC_Serial.DongleTrans("4A"))
                {
                    // The handler is attached only after a successful send; Init above removes
                    // every earlier subscription, so each retry keeps a single one.
                    m_cls_IC_Serial.Event_dongle_result += Event_Dongle_CMD_4A;
                    bRetVal = true;
                }

            }
            catch (Exception exp)
            {
                // An exception here is logged and counts as a failed send, so no further poll
                // follows.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.SERIAL, exp.ToString());
            }

            return bRetVal;
        }
        #endregion

        #region private void Event_Dongle_CMD_4A(object sender, PublisherEventArgs e)
        private void Event_Dongle_CMD_4A(object sender, PublisherEventArgs e)
        {
            // The reply is raised off the UI thread; re-posting it here keeps Exit, the flags and
            // the timer fields on one thread.
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new System.Action(() => { Event_Dongle_CMD_4A(sender, e); }));
                return;
            }

            ClsSerial cls_serial = (ClsSerial)sender;
            string s_code = cls_serial.GetRecvData("strSpecCode");
            string s_result = cls_serial.GetRecvData("strResCd");

            // Both the command code and "00" must match. Any other reply, including "00" for a
            // different command, goes to the else branch and closes with the reply's strResCd
            // looked up in the DONGLE table.
            if (s_code == "4A" && s_result == "00")
            {
                if(cls_serial.GetRecvData("strICIn") == "1")
                {
                    Exit("00", ClsEnum.ENUM_RES_CODE.DONGLE);
                    return;
                }

                // Timeout and user cancel are also checked here after a successful reply with the
                // card still in.
                if (m_nTimeOut <= 0)
                {
                    Exit("R214");
                    return;
                }
                if(m_bUserCancel)
                {
                    Exit("R203");
                    return;
                }

                // The reply did not report "1" for strICIn, so the reader is polled again after a
                // one-second pause.
                Retray_CMD_4A();
            }
            else
            {
                Exit(s_result, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
        }
        #endregion

        #region 다시 체크 : private async void Retray_CMD_4A()
        /// <summary>
        /// async void with its own try/catch, since no caller awaits it. The sleep and send run on
        /// a pool thread so the UI stays responsive, and the next reply comes back through
        /// Event_Dongle_CMD_4A.
        /// </summary>
        private async void Retray_CMD_4A()
        {
            try
            {
                await Task.Run(() =>
                {
                    Thread.Sleep(1000);
                    Dongle_CMD_4A();
                });
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, e.ToString());
            }
        }
        #endregion

        #region private void Exit(string param_s_rescd)
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            StopTimer();
            // Detaching happens before the guard, so every exit path, even a repeated one, leaves
            // the reply handler removed.
            if (m_cls_IC_Serial != null) m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_CMD_4A;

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
            if (m_clsPayData.FB_Hidden) return;

            // Reached only when FB_Hidden is off; otherwise the window stays hidden while still
            // polling and counting down.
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
                // Only Escape acts; every key is marked handled, so none reaches the window's
                // controls.
                ClsWin32Api.PostMessage(m_Handle, (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN), (int)(e.Key), 0);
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
                case (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN):                    
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "취소메시지");
                    // Does not close the window; the next timer tick or poll reply turns this flag into "R203".
                    m_bUserCancel = true;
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
