/*
 * A WPF window that waits for a card on an IC reader dongle, and optionally an NFC dongle, then
 * collects its encrypted card data into the shared payment data. Control runs as a chain of dongle
 * events: the A0 reply triggers the 1A request, and the first 1A reply from either reader claims
 * Cls_Res_Serial. That reply may lead to a sign-pad PIN request before 2A is sent, and the 2A
 * reply fills the card fields. A one-second countdown runs while waiting. Every outcome ends in
 * Exit, which writes ResCd and ResMsg to App.g_clsPayData for the caller, detaches handlers, ends
 * the dongles and closes the window.
 */
using System;
using System.Text;
using System.Timers;

using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;


using BralaRel.Views.Common;
using BralaRel.Spec;
using BralaRel.Common;
using BralaRel.Define;
using BralaRel.Data;
using BralaRel.BizPos;

namespace BralaRel
{
    /// <summary>
    /// CashIC_Insert.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CashIC_Insert : Window
    {
        /// <summary>
        /// Private window message that Window_Cancel posts so that another thread's cancel is
        /// handled on this window's thread through WndProc.
        /// </summary>
        private const int WM_BEFORE_CANCEL = 34773;

        /// <summary>
        /// Static, so it holds the handle of the most recent window that ran EnableWinProc. It is
        /// set only there, after the IC reader accepts A0.
        /// </summary>
        private static IntPtr m_Handle;        


        /// <summary>
        /// Records whether Timer_Elapsed is attached, so StopTimer detaches it at most once and
        /// StartTimer never attaches it twice.
        /// </summary>
        private bool m_bTimer = false;
        /// <summary>
        /// Seconds left on the countdown. The default of 30 is replaced by the payment data's
        /// TimeOut once the IC reader answers A0.
        /// </summary>
        private int m_nTimeOut = 30;
        private System.Timers.Timer m_timer = new System.Timers.Timer();


        private ClsPayData m_clsPayData;
        private ClsSerial m_cls_IC_Serial;
        private ClsSerial m_cls_NFC_Serial;
        private ClsSignPadData m_clsSignPadData;

        /// <summary>
        /// True once a reader has accepted 1A (or 2A), meaning Exit must send it the end command.
        /// </summary>
        private bool m_bIC_End_Init = false; 
        private bool m_bNFC_End_Init = false;
        /// <summary>
        /// Makes Exit run its cleanup only once, even when timeout, cancel and dongle replies race.
        /// </summary>
        private bool m_bClose = false;

        //--------------------------------------------------------------------

        public CashIC_Insert()
        {
            InitializeComponent();

            m_clsPayData = App.g_clsPayData; //카드사 결제 데이터

            // When an earlier step left a reader in Cls_Res_Serial, only that reader is reused and
            // NFC stays off. Otherwise the global IC reader is used, plus the NFC dongle if the
            // config flag is on.
            if(m_clsPayData.Cls_Res_Serial != null)
            {
                m_cls_IC_Serial = m_clsPayData.Cls_Res_Serial;
            }
            else
            {
                m_cls_IC_Serial = App.g_clsSerial_IC;
                if (ClsString.NvlToBool(ClsConfig.m_sNFCDongle_CashIC_YN)) m_cls_NFC_Serial = App.g_clsSerial_NFC;
            }

            m_clsSignPadData = App.g_clsBizSignPadData;

            // Cleared so the first 1A reply in this window can claim it.
            m_clsPayData.Cls_Res_Serial = null;
        }


        /// <summary>
        /// Public entry for cancelling from outside. It posts instead of calling Exit directly, so
        /// Exit runs on the UI thread.
        /// </summary>
        public void Window_Cancel()
        {
            ClsWin32Api.PostMessage(m_Handle, WM_BEFORE_CANCEL, 0, 0);
           
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is placed on the configured screen but kept hidden until the IC reader
            // answers; EnableWinProc shows it.
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);
            ClsFunc.SetWindowHide(this);

            if (ClsDefine.IsTestPay())
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }

            // Transaction type "98" shows a wait message on a taller grid and hides the Cancel
            // button, though Escape and Window_Cancel can still cancel.
            if (m_clsPayData.Pos_TX_Type == "98")
            {
                Text_Title_1.Text = (String)FindResource("CashIC_Data_Wait");
                Text_Title_2.Text = (String)FindResource("Wait");
                MAIN_GRID.Height = 390;
                Text_Title_2.Visibility = Visibility.Visible;
                Cancel.Visibility = Visibility.Hidden;
            }

            // Sends A0 to the IC reader. The reply arrives later through Event_dongle_result, and
            // a failed send exits with R105.
            if(ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false, 2))
            {
                m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);

            }
            else
            {
                Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }


        }


        //타이머
        #region StartTimer StopTimer

        private void StartTimer(int param_n_interval)
        {
            // Stopping first keeps Elapsed from being attached twice when a countdown is
            // restarted.
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }

        private void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
            }
            m_bTimer = false;
        }


        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //STA 스레드가 메시지펌프를 돌면서 처리
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                // System.Timers.Timer fires on a pool thread, so the tick is re-posted to the UI
                // thread before touching controls or state.
                this.Dispatcher.BeginInvoke(new Action(() => this.Timer_Elapsed(sender, e)));

                return;
            }

            // Post-decrement compares before subtracting. From 30, ticks display 29 down to 0, and
            // the 31st tick sees 0 and exits with R214.
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();
                Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);

                return;
            }

            this.txt_timer.Text = m_nTimeOut.ToString();
        }


        #endregion

        //이벤트 처리
        #region Event_Dongel_IC_A0

        private void Event_Dongel_IC_A0(object sender, PublisherEventArgs e)
        {
            //STA 스레드가 메시지펌프를 돌면서 처리
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                this.Dispatcher.BeginInvoke(new Action(() => this.Event_Dongel_IC_A0(sender, e)));

                return;
            }

            ClsSerial cls_serial = (ClsSerial)sender;

            string strResCd = cls_serial.GetRecvData("strResCd");

            // A0 counts as accepted only when the reply is for A0 and the result code is "00";
            // anything else exits with the dongle's code.
            if (cls_serial.GetRecvData("strSpecCode") == "A0" && strResCd == "00")
            {

                #region CMD_1A

                //환경 설정
                if (ClsBizDongle.Dongle_CMD_1A(cls_serial, m_clsPayData, false))
                {

                    // Set as soon as 1A is sent, so Exit ends this reader even if no reply ever
                    // comes.
                    m_bIC_End_Init = true;

                    cls_serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_IC_1A);

                }
                else
                {
                    Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                    return;
                }


                // NFC is tried only when the payment data allows it, an NFC serial was assigned,
                // and Check_IC_MSR accepts its reported software name.
                if (m_clsPayData.NFCDongle && m_cls_NFC_Serial != null && ClsDefine.Check_IC_MSR(m_cls_NFC_Serial.GetRecvData("strSwName")))
                {
                    if (ClsBizDongle.Dongle_CMD_A0(m_cls_NFC_Serial, false, 2))
                    {
                        m_cls_NFC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A0);
                    }
                }

                #endregion

                // Hooks the message procedure and shows the window, then starts the countdown from
                // the payment data's TimeOut.
                EnableWinProc();

                m_nTimeOut = m_clsPayData.TimeOut;
                this.txt_timer.Text = m_nTimeOut.ToString();
                StartTimer(1000);

            }
            else
            {
                Exit(strResCd, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
        }


        #endregion

        #region Event_Dongle_NFC_A0

        /// <summary>
        /// Failures from the NFC dongle are ignored here, so the IC path carries on alone.
        /// </summary>
        private void Event_Dongle_NFC_A0(object sender, PublisherEventArgs e)
        {
            //STA 스레드가 메시지펌프를 돌면서 처리
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                this.Dispatcher.BeginInvoke(new Action(() => this.Event_Dongle_NFC_A0(sender, e)));

                return;
            }

            ClsSerial cls_serial = (ClsSerial)sender;

            string strResCd = cls_serial.GetRecvData("strResCd");

            if (cls_serial.GetRecvData("strSpecCode") == "A0" && strResCd == "00")
            {

                if (ClsBizDongle.Dongle_CMD_1A(cls_serial, m_clsPayData, false))
                {
                    m_bNFC_End_Init = true;  
                    // Subscribed only after 1A was sent successfully, and only then is the NFC
                    // dongle marked for ending on exit.
                    cls_serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_1A);
                }

            }
        }


        #endregion


        #region Event_Dongle_IC_1A

        private void Event_Dongle_IC_1A(object sender, PublisherEventArgs e)
        {
            //STA 스레드가 메시지펌프를 돌면서 처리
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                this.Dispatcher.BeginInvoke(new Action(() => this.Event_Dongle_IC_1A(sender, e)));

                return;
            }

            // First reply wins. Whichever reader answers 1A first claims Cls_Res_Serial, and the
            // later reply is ignored. Both handlers run on the UI thread, so this check and set
            // never interleave.
            if (m_clsPayData.Cls_Res_Serial == null) //IC, MSR 리딩
            {
                m_clsPayData.Cls_Res_Serial = (ClsSerial)sender;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "IC 리더기 이벤트 처리", "Event_Dongle_IC_1A");

                Event_Proc_1A(m_clsPayData.Cls_Res_Serial);
            }


        }


        #endregion


        #region Event_Dongle_NFC_1A

        private void Event_Dongle_NFC_1A(object sender, PublisherEventArgs e)
        {
            //STA 스레드가 메시지펌프를 돌면서 처리
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                this.Dispatcher.BeginInvoke(new Action(() => this.Event_Dongle_NFC_1A(sender, e)));

                return;
            }


            // Same first-wins claim as the IC handler, so an NFC tap and an IC insert cannot both
            // be processed.
            if (m_clsPayData.Cls_Res_Serial == null) //IC, MSR, NFC 리딩
            {
                m_clsPayData.Cls_Res_Serial = (ClsSerial)sender;
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "NFC 동글 이벤트 처리", "Event_Dongle_NFC_1A");

                Event_Proc_1A(m_clsPayData.Cls_Res_Serial);
            }


        }


        #endregion


        /// <summary>
        /// Handles the 1A reply of the reader that won. A reply for another command exits with R105
        /// when its code is "00" and with the dongle code otherwise. A good reply must report
        /// exactly one account ("01"), or the window exits with R213.
        /// </summary>
        private void Event_Proc_1A(ClsSerial p_cls_serial)
        {

            ClsSerial cls_serial = p_cls_serial;

            string strResCd = cls_serial.GetRecvData("strResCd");

            string strResMsg = ClsCode.GetResMsg(strResCd, ClsEnum.ENUM_RES_CODE.DONGLE);


            if (cls_serial.GetRecvData("strSpecCode") != "1A")
            { 
                if (strResCd == "00")
                {
                    Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                    return;
                }
                else
                {
                    Exit(strResCd, ClsEnum.ENUM_RES_CODE.DONGLE);

                    return;
                }
         
            }


            if (strResCd == "00")
            {
                string strAccCnt = cls_serial.GetRecvData("strAccCnt");

                if (strAccCnt == "01")
                {
                    #region CMD_2A

                    string strEncPin_Data = string.Empty;
  
                    // For TrType other than "1", MaskCardNo is first filled with 16 random decimal
                    // digits; a successful 2A reply overwrites it with strMaskAcc.
                    if(m_clsPayData.TrType != "1")
                    {
                        Random rnd = new Random();
                        StringBuilder stb = new StringBuilder();

                        for (int i = 0; i < 16; i++) stb.Append(rnd.Next(10));

                        m_clsPayData.MaskCardNo = stb.ToString();

                        // A PIN is required when the total exceeds 50000 or no-PIN is not enabled.
                        // For example, TOTAmt "30000" with no-PIN on skips it and sends 2A with an
                        // empty PIN, while "60000" asks for one.
                        if(ClsString.NvlToInt64(m_clsPayData.TOTAmt) > 50000 || !ClsString.NvlToBool(ClsConfig.m_sCashIC_NoPin_YN))
                        {
                            // The countdown stops and the window hides while the sign pad is used,
                            // and the reader that did not win is ended now.
                            StopTimer();

                            ClsFunc.SetWindowHide(this);

                            if (m_bIC_End_Init && m_cls_IC_Serial != null && cls_serial != m_cls_IC_Serial)
                                m_cls_IC_Serial.DongleEnd_CMD_AO(true, 2);

                            if (m_bNFC_End_Init && m_cls_NFC_Serial != null && cls_serial != m_cls_NFC_Serial)
                                m_cls_NFC_Serial.DongleEnd_CMD_AO(true, 2);

                            // The sign-pad result comes back through the payment data, in ResCd
                            // and PinData.
                            ClsMassge.SendCopyEncPin(m_clsSignPadData, m_clsPayData);

                            if (m_clsPayData.ResCd != "00") {
                                Exit(m_clsPayData.ResCd, ClsEnum.ENUM_RES_CODE.VCAT);
                                return;
                            }
                            else {

                                strEncPin_Data = m_clsPayData.PinData;
                                // PinData is cleared from the shared payment data once copied into
                                // the local.
                                m_clsPayData.PinData = "";

                                // The encrypted PIN must be exactly 16 bytes, or the window exits
                                // with R111.
                                if (ClsString.GetByteSize(strEncPin_Data) != 16) {
                                        Exit("R111", ClsEnum.ENUM_RES_CODE.VCAT);
                                        return;
                                }

                                // Resets the countdown value and its display after the PIN step.
                                m_nTimeOut = m_clsPayData.TimeOut;
                                this.txt_timer.Text = m_nTimeOut.ToString();
                            }
                        }
                    }



                    // Sends 2A on the reader that read the card, with the PIN or an empty string,
                    // and listens for its reply on that same serial.
                    if (ClsBizDongle.Dongle_CMD_2A(cls_serial, m_clsPayData, strEncPin_Data, false))
                    {

                        m_bIC_End_Init = true;
                        cls_serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_2A);

                    }
                    else
                    {
                        Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                        return;
                    }
                    #endregion
                }
                else
                {
                    Exit("R213", ClsEnum.ENUM_RES_CODE.VCAT);
                    return;
                }

            }
            else
            {
                Exit(strResCd, ClsEnum.ENUM_RES_CODE.DONGLE);
                return;
            }

        }


        #region Event_Dongle_CMD_2A

        private void Event_Dongle_CMD_2A(object sender, PublisherEventArgs e)
        {
            //STA 스레드가 메시지펌프를 돌면서 처리
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                this.Dispatcher.BeginInvoke(new Action(() => this.Event_Dongle_CMD_2A(sender, e)));

                return;
            }

            ClsSerial cls_serial = (ClsSerial)sender;

            string strResCd = cls_serial.GetRecvData("strResCd");

            // On success, the KSN, encrypted track data and masked account are copied into the
            // payment data. Execution then falls through to Exit with "00", so success and failure
            // share one exit.
            if (cls_serial.GetRecvData("strSpecCode") == "2A" && strResCd == "00")
            {
                m_clsPayData.Ksn = cls_serial.GetRecvData("strKsn");
                m_clsPayData.TRACK2 = cls_serial.GetRecvData("strEncTrack2");
                m_clsPayData.EMV_Data = cls_serial.GetRecvData("strEncTrack3");
                m_clsPayData.MaskCardNo = cls_serial.GetRecvData("strMaskAcc");
            }
            else if (strResCd == "00")
            {
                Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }

            Exit(strResCd, ClsEnum.ENUM_RES_CODE.DONGLE);

        }
      

        #endregion



        /// <summary>
        /// Cancel button, Escape and posted cancel messages all end here with R203.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Exit("R203");
        }


        //윈도우 닫기
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            // The timer is stopped before the guard, so even a repeated call leaves no countdown
            // running.
            StopTimer();

            if (m_bClose) return;

            m_bClose = true;

            // Removing a new delegate works because delegates compare by target and method.
            // Removing one that was never added does nothing, so every handler can be detached
            // here unconditionally.
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_IC_1A);
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_2A);
            if (m_cls_NFC_Serial != null)
            {
                m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_A0);
                m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_NFC_1A);
                m_cls_NFC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_2A);
            }

            // Only readers marked as initialised are sent the end command.
            if (m_bIC_End_Init)
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial);

            if (m_bNFC_End_Init)
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_NFC_Serial);

            // The caller reads the outcome from the shared payment data after the window closes.
            m_clsPayData.ResCd = param_s_rescd;

            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CASHIC, $"RES_CD [{this.m_clsPayData.ResCd}] RES_MSG [{this.m_clsPayData.ResMsg}]", "Exit");

            Topmost = false;
            GetWindow(this).Close();
        }


        //--------------------------------------------------------------------
        public void EnableWinProc()
        {
            //핸들 얻기
            HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            // Stored for Window_Cancel, which posts WM_BEFORE_CANCEL to this handle.
            m_Handle = hwndSource.Handle;

            //프로시저 후킹하기
            hwndSource.AddHook(WndProc);

            // In hidden mode the hook is still installed, so posted cancels work, but the window
            // is never shown or focused.
            if (m_clsPayData.Hidden)
            {
                return;
            }
            //윈도우 활성화
            //--------------------------------------------------------------------
            ClsFunc.SetWindowShow(this);
            ClsWin32Api.SetForegroundWindow(m_Handle);

        }
        //--------------------------------------------------------------------

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CASHIC, "취소메시지", "Window_PreviewKeyDown");
                Exit("R203");
            }

            // Every key is marked handled, so keystrokes never reach the window's controls and
            // only Escape has an effect.
            e.Handled = true;
        }

        /// <summary>
        /// 프로시저후킹. C#에서 윈도우관련 메시지를 받을 수 있는 메서드를 만들어준다.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam,
                                  IntPtr lParam, ref bool handled)
        {
            // Only WM_BEFORE_CANCEL is claimed. Raising Click on Cancel runs Cancel_Click even
            // when the button is hidden, and every other message is left for default processing.
            handled = true;
            if (uMessage == WM_BEFORE_CANCEL)
            {
                Cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, Cancel));
            }
            else
            {
                handled = false;
            }

            return IntPtr.Zero;
        }


    }
}
