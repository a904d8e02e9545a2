/*
 * Shows one button per AID held in the shared pay data, lets the user pick one, and closes the
 * window after writing a result code back into that pay data. Window_Loaded builds the buttons,
 * hooks the window procedure and starts a one-second countdown. A click stores the chosen index
 * and exits with "00", and a build failure exits with "42". Escape travels as a posted window
 * message into WndProc and exits with "R203", and the countdown running out exits with "R214".
 * Exit is the one place that stops the timer, records the code and its message, and closes the
 * window.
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
    /// IC_AIDSelect.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IC_AIDSelect : Window
    {
        /// <summary>
        /// Static, so it holds the handle of the most recently loaded instance of this window;
        /// EnableWinProc fills it in, and Escape's message is posted to it.
        /// </summary>
        static IntPtr m_Handle = IntPtr.Zero;
        /// <summary>
        /// Seconds left; decremented once per tick and shown in txt_timer.
        /// </summary>
        private int m_nTimeOut = 30;
        /// <summary>
        /// True while Timer_Elapsed is attached and the timer runs, so StopTimer detaches only what
        /// was attached.
        /// </summary>
        private bool m_bTimer = false;
        System.Timers.Timer m_timer = new System.Timers.Timer();

        ClsPayData m_clsPayData = null;

        /// <summary>
        /// A null argument falls back to the application-wide pay data, so results land in
        /// App.g_clsPayData unless a caller passes its own object.
        /// </summary>
        public IC_AIDSelect(ClsPayData p_cls_PayData = null)
        {
            InitializeComponent();

            if (p_cls_PayData == null)
            {
                m_clsPayData = App.g_clsPayData;
            }
            else
            {
                m_clsPayData = p_cls_PayData;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);

            // A false result means no AID list could be laid out, so the window closes with "42"
            // before any hook or timer is set up.
            if (!CreateControl())
            {
                Exit("42", ClsEnum.ENUM_RES_CODE.DONGLE);
                return;
            }

            EnableWinProc();

            txt_timer.Text = m_nTimeOut.ToString();
            StartTimer(1000);
        }

        /// <summary>
        /// AID_Data is read as one count character followed by fixed 16-character entries; e.g. "2"
        /// followed by 32 characters yields two buttons whose captions are the trimmed entries.
        /// Data too short for the count makes Substring throw, which is logged and reported as
        /// false.
        /// </summary>
        private bool CreateControl()
        {
            int nPos = 0;
            string strAID = string.Empty;
            int nMargin = 125;

            
            if(string.IsNullOrEmpty(m_clsPayData.AID_Data))
            {
                return false;
            }

            try
            {
                int nCnt = ClsString.NvlToInt32(m_clsPayData.AID_Data.Substring(0, 1));
                string strAIDTemp = m_clsPayData.AID_Data.Substring(1);
                

                for (int i = 0; i < nCnt; i++)
                {
                    strAID = strAIDTemp.Substring(nPos, 16);
                    nPos += 16;

                    Button btn = new Button() { Tag = "Exit", Height = 45, Width = 260};
                    btn.Name = string.Format("BTN{0}", i.ToString());
                    btn.Content = strAID.Trim();

                    // Two buttons per row: even indexes go in the left column at x 26, odd ones in
                    // the right column at x 312, and the row top advances 65 only after a
                    // right-hand button. Trace: i=0 sits left at 125, i=1 sits right at 125 and
                    // the top becomes 190, then i=2 sits left at 190 and the window and grid each
                    // grow by 65 for that new row.
                    if (i % 2 == 0)
                    {
                        if(i != 0)
                        {
                            IC_AIDSelect_PAGE.Height += 65;
                            Gird_Main.Height += 65;
                        }
                        btn.Margin = new System.Windows.Thickness(26, nMargin, 0, 0);
                    }
                    else
                    {
                        btn.Margin = new System.Windows.Thickness(312, nMargin, 0, 0);
                        nMargin += 65;
                    }

                    // btn is declared inside the loop, so each handler captures its own button and
                    // passes that button's "BTN{i}" name.
                    btn.Click += (s, e) => {SelectedAID(btn.Name); };

                    Gird_Main.Children.Add(btn);
                }
            }
            catch(Exception exp)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, exp.ToString());
                return false;
            }

            return true;
        }

        private void SelectedAID(string param_s_index)
        {
            // Stripping the prefix turns "BTN3" into "3", the zero-based position of the entry in
            // AID_Data, stored as a string.
            param_s_index = param_s_index.Replace("BTN", "");
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("AID 선택 INDEX[{0}]", param_s_index));
            m_clsPayData.AID_Index = param_s_index;
            
            Exit("00", ClsEnum.ENUM_RES_CODE.DONGLE);
        }

        //타이머 스타트
        private void StartTimer(int param_n_interval)
        {
            // Stopping first keeps Timer_Elapsed from being attached twice if this is called
            // again.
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
            // System.Timers.Timer raises Elapsed on a pool thread; the call is re-posted to the UI
            // thread because it updates txt_timer and may close the window.
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new System.Action(() => { Timer_Elapsed(sender, e); }));
                return;
            }

            // The post-decrement compares the old value: starting at 30, the ticks show 29 down to
            // 0, and the 31st tick exits with "R214".
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();
                Exit("R214");
                return;
            }

            txt_timer.Text = m_nTimeOut.ToString();
        }

        /// <summary>
        /// The code goes into ResCd, and its text is looked up in the given table, which is VCAT
        /// unless a caller names DONGLE.
        /// </summary>
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            StopTimer();
            m_clsPayData.ResCd = param_s_rescd;
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));

            this.Topmost = false;
            Window.GetWindow(this).Close();
        }

        public void EnableWinProc()
        {
            // FromVisual needs the window's native handle to exist, which is why this runs from
            // Window_Loaded.
            HwndSource hw = (HwndSource)HwndSource.FromVisual(this);
            m_Handle = hw.Handle;
            hw.AddHook(this.WndProc);
            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN), (int)(e.Key), 0);
            }
            // Every key is marked handled, so no keystroke reaches the buttons; only Escape has an
            // effect.
            e.Handled = true;
        }

        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the posted key message is claimed; the default branch releases every other
            // message to normal processing.
            handled = true;
            switch (uMessage)
            {
                case (int)(ClsEnum.WM_POS.WM_POS_KEY_DOWN):
                    Exit("R203");
                    break;
                default:
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }
    }
}
