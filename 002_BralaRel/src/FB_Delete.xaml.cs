/*
 * Runs one fallback card read. On load it marks the shared payment data as a fallback transaction
 * and sends the A7 command to the dongle. It then waits for one of four endings: a dongle reply,
 * the countdown running out, the Cancel button, or a WM_QUIT message posted by Escape or
 * Window_Cancel. Every ending goes through Exit, which stops the timer, detaches the dongle
 * handler, sends the AO end command, writes ResCd and ResMsg into the shared ClsPayData and closes
 * the window. The outcome is left in that shared object rather than returned.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using BralaRel.BizPos;

namespace BralaRel
{
    /// <summary>
    /// FB_Delete.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FB_Delete : System.Windows.Window
    {
        /// <summary>
        /// Seconds left in the countdown. Window_Loaded overwrites it from ClsPayData.TimeOut
        /// before the timer starts, and each tick takes one away.
        /// </summary>
        private int m_nTimeOut = 30;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why Timer_Elapsed
        /// re-queues itself on the dispatcher.
        /// </summary>
        System.Timers.Timer m_timer = new System.Timers.Timer();


        /// <summary>
        /// Static, so every FB_Delete instance shares it, and it holds the HWND from the most
        /// recent EnableWinProc call. Window_Cancel and the Escape key post to it.
        /// </summary>
        private static IntPtr m_Handle;
        /// <summary>
        /// True while Timer_Elapsed is attached to m_timer, so StopTimer only detaches a handler
        /// that was actually added.
        /// </summary>
        private bool m_bTimer = false;
        private ClsPayData m_clsPayData;
        private ClsSerial m_cls_IC_Serial;
        /// <summary>
        /// Set by the first Exit so later calls skip the teardown and the second Close. A later
        /// call can come from a tick already queued on the dispatcher or from a dongle reply
        /// arriving after Cancel.
        /// </summary>
        private bool m_bClose = false;



        public FB_Delete()
        {
            InitializeComponent();
            // Both fields refer to the shared App.g_clsPayData, so the serial port and result
            // fields are the same objects other windows use.
            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
            m_clsPayData = App.g_clsPayData;
        }

        /// <summary>
        /// Posts WM_QUIT instead of calling Exit directly, so the cancel runs on the window's own
        /// message loop through WndProc. It needs EnableWinProc to have set m_Handle first.
        /// </summary>
        public void Window_Cancel()
        {
            ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.ENUM_WM_MESSAGES.WM_QUIT, 0, 0);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Placed on the configured screen but kept hidden until EnableWinProc decides whether
            // to show it.
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);
            ClsFunc.SetWindowHide(this);

            if (ClsDefine.IsTestPay())
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }
            m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.FALLBACK;        // [FALLBACK] 결제
            m_clsPayData.TrType = "2";//2018.08.08 결제구분값 사용하도록 수정(자체클라에서 추가)

            // If A7 cannot be sent, the window exits with R105 before the dongle handler, the hook
            // or the timer are set up.
            if (ClsBizDongle.Dongle_CMD_A7(m_cls_IC_Serial, m_clsPayData, false) == false)
            {
                Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }
            m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(this.Event_Dongle_CMD);

            EnableWinProc();

            // The POS is notified only when a POS window handle string is configured.
            if ( ! string.IsNullOrEmpty( m_clsPayData.Pos_Win_Handle ) )
            {
                ClsMassge.SendPos(m_clsPayData, ClsEnum.WM_POS.WM_POS_FB_DELETE, 0, 0);
            }
            m_nTimeOut = m_clsPayData.TimeOut;
            txt_timer.Text = m_nTimeOut.ToString();
            // Ticks every 1000 ms. With TimeOut 30, the label shows 29 down to 0 and the 31st tick
            // exits.
            this.StartTimer(1000);
        }

        void StartTimer(int param_n_interval)
        {
            // Stopping first keeps Elapsed from being attached twice if StartTimer is called
            // again.
            this.StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += this.Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }
        void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= this.Timer_Elapsed;
                m_timer.Stop();
            }
            m_bTimer = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Touching txt_timer or calling Exit needs the window's thread, so a tick from the
            // pool thread is re-posted through BeginInvoke and handled there.
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Elapsed(sender, e);
                }));
                return;
            }
            // The post-decrement compares the value before subtracting, so the exit comes on the
            // tick after 0 is shown. A TimeOut of 0 or less exits on the first tick.
            if (m_nTimeOut-- <= 0)
            {
                this.StopTimer();
                Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }
            txt_timer.Text = m_nTimeOut.ToString();
        }

        private void Event_Dongle_CMD(object sender, PublisherEventArgs e)
        {
            // Dongle replies can arrive off the UI thread and are re-queued onto the dispatcher,
            // like timer ticks.
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Event_Dongle_CMD(sender, e);
                }));
                return;
            }

            ClsSerial cls_Sender = (ClsSerial)sender;
            string s_resCd = cls_Sender.GetRecvData("strResCd");

            // An A8 reply ends the read. Its KSN, encrypted track 2, fallback code, EMV data and
            // masked card number are copied only when strResCd is "00", and the dongle's own code
            // is returned either way.
            if (cls_Sender.GetRecvData("strSpecCode") == "A8")
            {
                if (s_resCd == "00")
                {
                    m_clsPayData.Ksn = cls_Sender.GetRecvData("strKsn");
                    m_clsPayData.TRACK2 = cls_Sender.GetRecvData("strEncTrack2");
                    m_clsPayData.FallBack_Cd = cls_Sender.GetRecvData("strFb");
                    m_clsPayData.EMV_Data = cls_Sender.GetRecvData("strEMVData");
                    m_clsPayData.MaskCardNo = cls_Sender.GetRecvData("strMaskCardNo");
                }
                this.Exit(s_resCd, ClsEnum.ENUM_RES_CODE.DONGLE);
                return;
            }
            // Any other spec code also ends the read. A "00" there is turned into R106, and any
            // other code is passed on with the DONGLE category.
            if (s_resCd == "00")
            {
                this.Exit("R106", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }
            this.Exit(s_resCd, ClsEnum.ENUM_RES_CODE.DONGLE);
            return;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
        }

        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            // StopTimer runs before the m_bClose check, so even a repeated call leaves the timer
            // stopped.
            StopTimer();

            if (m_bClose == true) return;
            m_bClose = true;
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(this.Event_Dongle_CMD);
            // AO is sent on the first exit of every kind, including timeout and cancel.
            ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial, false);
            m_clsPayData.ResCd = param_s_rescd;
            // ResMsg is looked up from the code and its category: VCAT for codes this window
            // picks, DONGLE for codes copied from the reply.
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum, false);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, String.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg), "Exit", 241);
            this.Topmost = false;

            Window.GetWindow( this ).Close();
        }

        public void EnableWinProc()
        {
            // Needs the window's HWND, which exists once Window_Loaded runs. The hook is added
            // even if the window stays hidden, so WM_QUIT cancels still reach Exit.
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            m_Handle = source.Handle;
            source.AddHook(WndProc);

            // With FB_Hidden set, the window stays hidden as Window_Loaded left it.
            if (m_clsPayData.FB_Hidden)
                return;

            ClsFunc.SetWindowShow(this);
            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClsWin32Api.PostMessage(m_Handle, (int)ClsWin32Api.ENUM_WM_MESSAGES.WM_QUIT, (int)e.Key, 0);                                
            }
            // Every key is marked handled, so none reaches controls in the window. Escape takes
            // the same WM_QUIT path as Window_Cancel, and WndProc ignores the key code put in
            // wParam.
            e.Handled = true;
        }

        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_QUIT is consumed. For every other message, handled is reset to false so WPF
            // processes it normally.
            handled = true;
            if (uMessage == (int)ClsWin32Api.ENUM_WM_MESSAGES.WM_QUIT)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "취소메시지", "WndProc", 288);
                this.Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                handled = false;
            }
            return IntPtr.Zero;
        }
    }
}
