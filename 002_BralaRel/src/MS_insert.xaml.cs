/*
 * A payment popup waits for one card or barcode input, writes the result into the shared pay data,
 * and then closes itself. Window_Loaded sends an A0 command to the IC reader. The A0 reply handler
 * sends an A6 command, optionally arms an NFC dongle and a serial scanner, hooks the window
 * procedure, and starts a countdown and a USB-barcode polling timer. Whichever A6 reply or valid
 * barcode first finds Cls_Res_Serial null claims it and calls Exit. Timeout, Escape, the Cancel
 * button and the posted cancel message also reach Exit, which runs its cleanup only once.
 */
namespace BralaRel
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;


    using System.Threading;
    using BralaRel.Spec;
    using BralaRel.BizPos;
    using BralaRel.Spec.Msg.WPF;
    using BralaRel.Spec.Msg.WPF.Payment;
    using BralaRel.Data;
    using BralaRel.Spec.Msg.WCF;
    using ACT.Common.WPF;
    using BralaRel.Define;
    using BralaRel.Common;

    /// <summary>
    /// MS_insert.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MS_insert : Window
    {
        /// <summary>
        /// Window message id that Window_Cancel posts and WndProc matches, so both sides must use
        /// this same constant.
        /// </summary>
        private const int WM_CANCEL_POPUP = 34773;

        /// <summary>
        /// Static, so it holds the handle of the most recently hooked instance; EnableWinProc sets
        /// it and Window_Cancel posts to it.
        /// </summary>
        private static System.IntPtr m_Handle;
        /// <summary>
        /// Remaining seconds shown in txt_timer; the IC A0 handler replaces the default with
        /// m_clsPayData.TimeOut before the countdown starts.
        /// </summary>
        private int m_nTimeOut = 30; // Default 30초
        /// <summary>
        /// These flags let Stop detach the Elapsed handler only when Start attached it, so the
        /// handler is never attached twice.
        /// </summary>
        private bool m_bTimer = false;
        private bool m_bBarTimer = false;

        private ClsPayData m_clsPayData;
        private ClsSerial m_cls_IC_Serial;
        private ClsSerial m_cls_NFC_Serial;
        private ClsSerialBarcode m_cls_SerialB;
        /// <summary>
        /// Set once an A6 command is accepted, telling Exit to send the end command to that reader.
        /// </summary>
        private bool m_bIC_End_Init = false;
        private bool m_bNFC_End_Init = false;
        /// <summary>
        /// One-shot guard that lets Exit's cleanup and Close run only on the first call.
        /// </summary>
        private bool m_bClose = false;

        /// <summary>
        /// IME state saved in EnableWinProc before switching it to 0,0 for a USB scanner, and
        /// restored in Exit.
        /// </summary>
        private int m_nIME_dw1 = 0;
        private int m_nIME_dw2 = 0;

        private System.Timers.Timer m_timer = new System.Timers.Timer();
        private System.Timers.Timer m_Bartimer = new System.Timers.Timer();

        /// <summary>
        /// Barcode text seen on the previous bar-timer tick; a match with the current text means
        /// typing has stopped.
        /// </summary>
        string m_bTempBarcode = string.Empty;
        public MS_insert()
        {
            InitializeComponent();

            this.m_clsPayData = App.g_clsPayData;
            this.m_cls_IC_Serial = App.g_clsSerial_IC;
            this.m_cls_NFC_Serial = App.g_clsSerial_NFC;
            this.m_cls_SerialB = App.g_cls_SerialB;
            // Reset to null because every result path treats null as "no input has claimed this
            // popup yet".
            m_clsPayData.Cls_Res_Serial = null;
        }
        public void Window_Cancel()
        {
            // PostMessage only queues the message, so this can be called from any thread; WndProc
            // then runs Exit on the window's thread.
            ClsWin32Api.PostMessage(m_Handle, (uint)WM_CANCEL_POPUP, 0, 0);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);
            // The window stays hidden until EnableWinProc shows it, after the IC reader has
            // accepted A0.
            ClsFunc.SetWindowHide(this);


            if(ClsDefine.IsTestPay())
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }
            // The result handler is subscribed only if the A0 command was sent; otherwise the
            // popup closes at once with R105.
            if (ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false, 2))
            {
                m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
            }
            else
            {
                Exit("R105");
                return;
            }

        }

        #region Timer
        private void StartTimer(int param_n_interval)
        {
            // Stopping first detaches any earlier handler, so a restart leaves exactly one Elapsed
            // subscription.
            StopTimer();

            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
            m_timer.Start();
            
            m_bTimer = true;
        }
        private void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
                m_timer.Stop();
            }

            m_bTimer = false;
        }
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so the call is re-posted to the
            // dispatcher before it touches txt_timer or calls Exit.
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Timer_Elapsed(sender, e);
                }));
                return;
            }

            // The test uses the value before the decrement. From 1, the tick fails the test,
            // leaves 0 and shows "0". On the next tick 0 <= 0 passes and Exit runs with R214, so a
            // TimeOut of 30 closes after about 31 one-second ticks.
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();
                
                Exit("R214");
                return;
            }

            txt_timer.Text = m_nTimeOut.ToString();

        }

        private void StartBarTimer(int param_n_interval)
        {
            StopBarTimer();

            m_Bartimer.Interval = param_n_interval;
            m_Bartimer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Bar_Elapsed);
            m_Bartimer.Start();

            m_bBarTimer = true;
        }
        private void StopBarTimer()
        {
            if (m_bBarTimer)
            {
                m_Bartimer.Elapsed -= new System.Timers.ElapsedEventHandler(this.Timer_Bar_Elapsed);
                m_Bartimer.Stop();
            }

            m_bBarTimer = false;
        }

        private void Timer_Bar_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Timer_Bar_Elapsed(sender, e);
                }));
                return;
            }

            // Polls a USB scanner that sends no Enter every 300 ms. Text shorter than 6 characters
            // is ignored. Otherwise the first sample is stored, and when the next sample matches
            // it, the text is treated as complete and checked.
            if (Barcode.Text.Length >= 6)
            {
                if(string.IsNullOrEmpty(m_bTempBarcode))
                {
                    m_bTempBarcode = Barcode.Text;
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("TIMER => BARCODE [{0}] TEXT [{1}]", ClsString.GetMaskData(m_bTempBarcode, 6), ClsString.GetMaskData(Barcode.Text, 6)));
                    if (m_bTempBarcode == Barcode.Text)
                    {
                        // The timer is stopped before checking. On success Check_Barcode calls
                        // Exit; on rejection the field is cleared and polling restarts below.
                        StopBarTimer();

                        if (!Check_Barcode(Barcode.Text))
                        {
                            m_bTempBarcode = "";
                            Barcode.Text = "";
                            Barcode.Focus();
                            StartBarTimer(300);
                            return;
                        }
                    }
                    else
                    {
                        // The text is still changing, so the new sample becomes the reference for
                        // the next tick.
                        m_bTempBarcode = Barcode.Text;
                    }
                }
            }
        }
        #endregion
        #region IC 동글1 처리
        /// <summary>
        /// Handles the IC reader's A0 reply on the UI thread. A "00" reply for A0 arms all input
        /// paths. Any other reply closes the popup with the reader's code, mapped through the
        /// DONGLE table.
        /// </summary>
        private void Event_Dongel_IC_A0(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Event_Dongel_IC_A0(sender, e);
                }));
                return;
            }

            ClsSerial cls_serial = (ClsSerial)sender;
            string s_rescd = cls_serial.GetRecvData("strResCd");

            if (cls_serial.GetRecvData("strSpecCode") == "A0" && s_rescd == "00")
            {
                // Open is attempted only when both scanner flags are set, and the result handler
                // is attached only when Open succeeds.
                if (m_clsPayData.Barcode_Use && m_clsPayData.SerialBarcode && m_cls_SerialB.Open())
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "시리얼 바코드 대기");
                    m_cls_SerialB.Event_barcode_result += new ClsSerialBarcode.Delegete_barcode_result(this.Event_SerialBarcode);
                }



                // A failed A6 send closes the popup with R105 before the NFC dongle, the window
                // hook or the timers are set up.
                if (ClsBizDongle.Dongle_CMD_A6(m_cls_IC_Serial, m_clsPayData, false, false))
                {
                    m_bIC_End_Init = true;
                    m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_IC_A6);
                }
                else
                {
                    Exit("R105");
                    return;
                }

                if (m_clsPayData.NFCDongle && m_cls_NFC_Serial != null)
                {
                    // The NFC dongle is armed only when its reported software name passes
                    // Check_IC_MSR. Failures on this path never close the popup.
                    if (ClsDefine.Check_IC_MSR(m_cls_NFC_Serial.GetRecvData("strSwName")))
                    {
                        if (ClsBizDongle.Dongle_CMD_A0(m_cls_NFC_Serial, false, 2))
                        {
                            m_cls_NFC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A0);
                        }
                    }
                }

                // Showing and hooking the window happens only after the IC reader is armed, so a
                // cancel message can arrive only once there is something to end.
                EnableWinProc();

                m_nTimeOut = m_clsPayData.TimeOut;
                txt_timer.Text = m_nTimeOut.ToString();
                StartTimer(1000);

                if (m_clsPayData.Barcode_Use)
                {
                    // A scanner that sends Enter is handled in Barcode_PreviewKeyDown instead, so
                    // polling is needed only when no Enter is sent.
                    if (m_clsPayData.USBBarcode && !m_clsPayData.USBBarEnter)
                        StartBarTimer(300);
                }

            }
            else
            {
                Exit(s_rescd, ClsEnum.ENUM_RES_CODE.DONGLE);
                return;
            }

            

        }

        /// <summary>
        /// Arms A6 on the NFC dongle after its A0 succeeds. Any failure is ignored and the IC path
        /// keeps running.
        /// </summary>
        private void Event_Dongle_NFC_A0(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Event_Dongle_NFC_A0(sender, e);
                }));
                return;
            }

            ClsSerial cls_serial = (ClsSerial)sender;
            string s_rescd = cls_serial.GetRecvData("strResCd");

            if (cls_serial.GetRecvData("strSpecCode") == "A0" && s_rescd == "00")
            {
                if (ClsBizDongle.Dongle_CMD_A6(cls_serial, m_clsPayData, false, false))
                {
                    m_bNFC_End_Init = true;
                    cls_serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A6);
                }
               
            }
        }

        private void Event_Dongle_IC_A6(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Event_Dongle_IC_A6(sender, e);
                }));
                return;
            }

            // The first reader to reply claims Cls_Res_Serial, and later replies from the other
            // reader are ignored. A barcode that passes Check_Barcode also fills this slot, which
            // blocks any A6 reply that follows.
            if (m_clsPayData.Cls_Res_Serial == null)
            {
                m_clsPayData.Cls_Res_Serial = (ClsSerial)sender;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "IC 리더기 이벤트 처리");
                Event_Proc_A6(m_clsPayData.Cls_Res_Serial);
            }
        }
        private void Event_Dongle_NFC_A6(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Event_Dongle_NFC_A6(sender, e);
                }));
                return;
            }

            if (m_clsPayData.Cls_Res_Serial == null)
            {
                m_clsPayData.Cls_Res_Serial = (ClsSerial)sender;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "NFC 동글 이벤트 처리");
                Event_Proc_A6(m_clsPayData.Cls_Res_Serial);
            }
        }
        /// <summary>
        /// Shared by the IC and NFC A6 handlers. A successful A6 reply stores the swipe data (KSN,
        /// encrypted track 2, masked card number) and exits with "00". Any other reply exits with
        /// R106 or with the reader's own code.
        /// </summary>
        private void Event_Proc_A6(ClsSerial p_cls_serial)
        {
            ClsSerial cls_serial = (ClsSerial)p_cls_serial;
            string s_rescd = cls_serial.GetRecvData("strResCd");

            if (cls_serial.GetRecvData("strSpecCode") == "A6" && s_rescd == "00")
            {
                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.SWIPE;
                m_clsPayData.Ksn = cls_serial.GetRecvData("strKsn");
                m_clsPayData.TRACK2 = cls_serial.GetRecvData("strEncTrack2");
                m_clsPayData.MaskCardNo = cls_serial.GetRecvData("strMaskCardNo");
                Exit(s_rescd, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
            else if (s_rescd == "00")
            {
                // 동글에서 마치 성공인 것처럼 응답 하면서 내용이 없는 경우 강제로 팝업 종료
                Exit("R106");
            }
            else
            {
                Exit(s_rescd, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
        }
        #endregion

        #region 바코드1 처리
        private void Barcode_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter is acted on only for a USB scanner that sends Enter. A rejected code
                // clears the field so the next scan starts empty.
                if (m_clsPayData.Barcode_Use && m_clsPayData.USBBarcode && m_clsPayData.USBBarEnter)
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, string.Format("ENTER => BARCODE [{0}]", ClsString.GetMaskData(Barcode.Text, 6)));
                    if (!Check_Barcode(Barcode.Text))
                    {
                        Barcode.Text = "";
                        Barcode.Focus();
                    }
                }
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape cancels in every configuration, using the same R203 code as the Cancel
                // button.
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "ESC 키입력");
                Exit("R203");
            }
        }
        #endregion
        #region 바코드2 처리
        /// <summary>
        /// Serial scanner results are checked on the UI thread. A rejected code is only logged, and
        /// the scanner stays open for another scan.
        /// </summary>
        private void Event_SerialBarcode(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Event_SerialBarcode(sender, e);
                }));
                return;
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, string.Format("SERIAL => BARCODE [{0}]", ClsString.GetMaskData(e.m_sResult, 6)));
            Check_Barcode(e.m_sResult);
        }
        #endregion
        private bool Check_Barcode(string param_s_barcode)
        {
            
            // Length is measured in bytes by ClsString.GetByteSize, not in characters, and the
            // range check below uses that count.
            int n_len = ClsString.GetByteSize(param_s_barcode);

            // Accepted only while no reader has claimed the popup and the byte length is 16 to 69.
            // For example, 20 bytes passes, while 15 or 70 is rejected.
            if (m_clsPayData.Cls_Res_Serial == null && n_len >= 16 && n_len < 70)
            {
                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.KEY_IN;
                // Barcode data is stored as scanned, so TRACK2_CRYPT is cleared to mark TRACK2 as
                // unencrypted, unlike a swipe.
                m_clsPayData.TRACK2_CRYPT = false;
                m_clsPayData.TRACK2 = param_s_barcode;
                // Filling the slot with the IC reader makes later A6 replies see a non-null value
                // and ignore themselves.
                m_clsPayData.Cls_Res_Serial = m_cls_IC_Serial;
                Exit("00", ClsEnum.ENUM_RES_CODE.DONGLE);
                return true;
            }
             return false;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Exit("R203");
        }
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            // Timers are stopped before the guard, so even a repeated call leaves them stopped.
            StopTimer();
            StopBarTimer();

            if (m_bClose)
                return;

            m_bClose = true;

            // Handlers are detached before the end commands are sent, so replies that arrive
            // during shutdown no longer reach this window. Removing a handler that was never added
            // has no effect.
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_IC_A6);
            m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A0);
            m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A6);

            if (m_bIC_End_Init)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial, false);
            }

            if (m_bNFC_End_Init)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_NFC_Serial, false);
            }


            // Cleanup mirrors the setup: the serial scanner is closed, or the USB scanner's IME
            // state saved in EnableWinProc is restored.
            if (m_clsPayData.Barcode_Use)
            {
                if (m_clsPayData.SerialBarcode)
                {
                    m_cls_SerialB.Close(false);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "시리얼 바코드 종료");
                }
                else if (m_clsPayData.USBBarcode)
                {
                    ClsFunc.Set_IME_Status(m_Handle, m_nIME_dw1, m_nIME_dw2);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "USB 바코드 자판 원복");
                }
            }

            m_clsPayData.ResCd = param_s_rescd;
            // The message table depends on where the code came from. DONGLE is used for reader
            // codes, and the default VCAT is used for local R-codes.
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum,false);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));

            // Topmost is cleared before Close.
            this.Topmost = false;
            Window.GetWindow(this).Close();



        }


        /// <summary>
        /// Needs the window's HWND, so it must run after Window_Loaded. It hooks WndProc and
        /// records the handle used by Window_Cancel and the IME calls. When not Hidden, it shows
        /// the window and focuses the Barcode box so scanner keystrokes land there. For a USB
        /// scanner it saves the IME state, then sets it to 0,0.
        /// </summary>
        public void EnableWinProc()
        {
            var Source = PresentationSource.FromVisual(this) as HwndSource;
            m_Handle = Source.Handle;

            Source.AddHook(new HwndSourceHook(WndProc));

            if (!m_clsPayData.Hidden)
            {
                ClsFunc.SetWindowShow(this);
                Barcode.Focus();

                if (m_clsPayData.Barcode_Use)
                {
                    if (m_clsPayData.USBBarcode)
                    {
                        ClsFunc.Get_IME_Status(m_Handle, out m_nIME_dw1, out m_nIME_dw2);
                        ClsFunc.Set_IME_Status(m_Handle, 0, 0);
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "USB 바코드 자판 처리");
                    }
                }

                ClsWin32Api.SetForegroundWindow(m_Handle);
            }
        }

        private System.IntPtr WndProc(
                System.IntPtr hwnd, int uMessage, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            // Only the cancel message is marked handled. Every other message returns with handled
            // false, so WPF processes it normally.
            handled = true;
            if (uMessage == WM_CANCEL_POPUP)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "취소메시지");
                Exit("R203");
            }
            else
                handled = false;

            return IntPtr.Zero;
        }
    }
}
