/*
 * Runs one key-in card capture over the shared dongle serial link and writes the outcome into the
 * shared payment data before the window closes itself. On load the window stays hidden and sends
 * A0. The A0 response handler then sends A6 with the transaction set to key-in, installs the
 * message hook, shows the window unless Hidden is set, and starts a one-second countdown. The A6
 * answer, the countdown running out, the Cancel button, Escape or a Window_Cancel call all end in
 * Exit, which does its cleanup only once, fills ResCd and ResMsg and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.BizPos;
using BralaRel.Spec;
using System.Threading;
using System.Windows.Interop;

namespace BralaRel
{
    /// <summary>
    /// MPad_Keyin.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MPad_Keyin : Window
    {
        #region [ 멤버변수 ]

        // 취소 메시지
        private const int WM_BAR_CMD = 34773;

        // 핸들
        private static IntPtr m_Handle = IntPtr.Zero;

        // 대기시간
        private int m_nTimeOut = 30;

        // 타이머
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        /// <summary>
        /// True only while Timer_Elapsed is attached to m_timer. StopTimer checks it so the handler
        /// is detached once and StartTimer never stacks a second subscription.
        /// </summary>
        private bool m_bTimer = false;
        private ClsPayData m_clsPayData;

        /// <summary>
        /// Dongle serial link taken from the shared payment data. Both response handlers subscribe
        /// to its result event, and Exit detaches them.
        /// </summary>
        private ClsSerial m_cls_IC_Serial;

        /// <summary>
        /// Set by the first Exit call. Later calls from a queued timer tick, another dongle answer
        /// or a cancel return early, so the result is written and Close is called once.
        /// </summary>
        private bool m_bClose = false;
        /// <summary>
        /// Stays true unless a successful A6 answer arrives. While it is true, Exit sends the
        /// dongle end command.
        /// </summary>
        private bool m_bIC_End_Init = true;
        #endregion

        #region [ 생성자 ]
        public MPad_Keyin()
        {
            InitializeComponent();

            // Both references come from App.g_clsPayData, so the card fields and ResCd written
            // later land in that application-wide object.
            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
            m_clsPayData = App.g_clsPayData;
        }


        #endregion

        #region [ 공개함수 ]

        /// <summary>
        /// Posts instead of calling Exit, so the cancel runs in WndProc on the window's own thread.
        /// m_Handle is static and reaches this window's hook only after EnableWinProc has run.
        /// </summary>
        public void Window_Cancel()
        {
            ClsWin32Api.PostMessage(m_Handle, WM_BAR_CMD, 0, 0);
        }

        #endregion

        #region [ 이벤트 ]
        /// <summary>
        /// 로드완료 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // 화면 위치
            ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);

            // 화면 숨김
            ClsFunc.SetWindowHide(this);

            // 테스트결제 화면 표시
            if (ClsDefine.IsTestPay() == true)
            {
                tb_Test_Mode.Visibility = Visibility.Visible;
            }


            // IC A0 요청
            if (ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false, 2) == true)
            {
                // Subscribed only when Dongle_CMD_A0 returns true. The handler continues the
                // sequence when the dongle answers.
                m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
            }
            else
            {
                // R105 reports a failed A0 send. Exit still sends the end command here because
                // m_bIC_End_Init is true.
                Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
            }


        }
        #endregion


        #region [ IC 함수 ]
        /// <summary>
        ///  시작 타이머
        /// </summary>
        /// <param name="param_n_interval">시작시간</param>
        private void StartTimer(int param_n_interval)
        {
            // Stopping first detaches any earlier Elapsed subscription, so a restart changes the
            // interval without doubling the ticks.
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }

        /// <summary>
        /// 종료 타이머
        /// </summary>
        private void StopTimer()
        {

            if (m_bTimer == true)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
            }

            m_bTimer = false;

        }

        /// <summary>
        /// 타이머 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the call is queued
            // onto the dispatcher before it touches txt_timer or closes the window.
            if (this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Elapsed(sender, e);
                }));

                return;
            }

            // 종료
            if (m_nTimeOut-- <= 0)
            {
                // The test uses the value before the decrement. With TimeOut 30, the ticks show 29
                // down to 0 and the 31st tick ends with R214, about 31 seconds at 1000 ms. A
                // TimeOut of 0 or less ends on the first tick.
                StopTimer();
                Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                txt_timer.Text = m_nTimeOut.ToString();
            }
        }

        #endregion


        #region [ 동글IC 송수신 이벤트 ]
        /// <summary>
        /// 수신 이벤트 - Serial IC(DONE)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_Dongel_IC_A0(object sender, PublisherEventArgs e)
        {
            // Serial results can arrive off the UI thread, so the handler re-posts itself to the
            // dispatcher and returns.
            if (this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongel_IC_A0(sender, e);
                }));

                return;
            }

            ClsSerial csl_Serial = (ClsSerial)sender;


            // 동글 결과  
            string strResult = csl_Serial.GetRecvData("strResCd");



            // 응답코드가 성공이면 키인 가맹점 결제진행 - Spec_A6
            if (csl_Serial.GetRecvData("strSpecCode") == "A0" && strResult == "00")
            {

                // Key-in type and TrType "3" are set before Dongle_CMD_A6 runs, because that call
                // receives m_clsPayData.
                m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.KEY_IN;
                m_clsPayData.TrType = "3";

                // 동글 결제요청
                if (ClsBizDongle.Dongle_CMD_A6(m_cls_IC_Serial, m_clsPayData, false, false) == true)
                {
                    m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD);
                }
                else
                {
                    Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                    return;
                }

                // 상태 처리
                EnableWinProc();

                // 타이머 시작
                m_nTimeOut = m_clsPayData.TimeOut;
                // The countdown starts only once A6 has been sent, and it uses the configured
                // TimeOut, not the field's initial 30.
                txt_timer.Text = m_nTimeOut.ToString();
                StartTimer(1000);
            }
            else
            {
                // Any other spec code or a non-00 result ends with the dongle's own code under the
                // DONGLE table.
                Exit(strResult, ClsEnum.ENUM_RES_CODE.DONGLE);
            }

            return;

        }


        /// <summary>
        /// 수신 이벤트 - Serial IC
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_Dongle_CMD(object sender, PublisherEventArgs e)
        {
            if (this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongle_CMD(sender, e);
                }));

                return;
            }

            ClsSerial csl_Serial = (ClsSerial)sender;


            // 동글 결과 코드
            string strResult = csl_Serial.GetRecvData("strResCd");


            // A6
            if (csl_Serial.GetRecvData("strSpecCode") == "A6")
            {
                if (strResult == "00")
                {
                    m_clsPayData.Ksn = csl_Serial.GetRecvData("strKsn");
                    m_clsPayData.TRACK2 = csl_Serial.GetRecvData("strEncTrack2");
                    m_clsPayData.MaskCardNo = csl_Serial.GetRecvData("strMaskCardNo");

                    // Clearing the flag makes Exit skip the dongle end command after a successful
                    // read.
                    m_bIC_End_Init = false;
                }

                // Success and failure both close here, and the dongle code, 00 or otherwise,
                // becomes ResCd.
                Exit(strResult, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
            else
            {
                // 인식 실패
                if (strResult == "00")
                {
                    // A 00 result carrying an unexpected spec code is reported as a recognition
                    // failure, R106.
                    Exit("R106", ClsEnum.ENUM_RES_CODE.VCAT);
                }
                else
                {
                    Exit(strResult, ClsEnum.ENUM_RES_CODE.DONGLE);
                }
            }
        }

        #endregion



        #region [ 윈도우 함수(X) ]
        /// <summary>
        /// 취소버튼
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
        }
        #endregion

        #region [ 공통함수 ]
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            // Stopping before the m_bClose check means that even a repeated call halts the
            // countdown.
            StopTimer();

            if (m_bClose == true) return;

            m_bClose = true;

            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD);

            // IC 종료
            if (m_bIC_End_Init)
            {
                // Sent on every exit except after a successful A6 read.
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial);
            }

            // 결과 저장
            m_clsPayData.ResCd = param_s_rescd;
            // param_enum tells GetResMsg whether the code is a VCAT code such as R203 or a code
            // returned by the dongle.
            m_clsPayData.ResMsg = Define.ClsCode.GetResMsg(param_s_rescd, param_enum);

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, String.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));

            this.Topmost = false;

            // 윈도우 닫기
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// 윈도우 메시지 처리
        /// </summary>
        public void EnableWinProc()
        {
            HwndSource src = PresentationSource.FromVisual(this) as HwndSource;
            m_Handle = src.Handle;
            // The hook is added only here, so WM_BAR_CMD reaches WndProc only after the A0 step
            // has succeeded.
            src.AddHook(new HwndSourceHook(WndProc)); // 윈도우 핸들함수 추가(WndProc)


            // 창 처리
            if (m_clsPayData.Hidden == false)
            {
                // With Hidden set, the window is neither shown nor brought forward, but the dongle
                // flow and countdown still run.
                ClsFunc.SetWindowShow(this);
                ClsWin32Api.SetForegroundWindow(m_Handle);
            }

        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape goes through the posted message, so it takes the same path as
                // Window_Cancel and yields R203.
                ClsWin32Api.PostMessage(m_Handle, WM_BAR_CMD, (int)e.Key, (int)0);
            }

            // Every key, not only Escape, is marked handled, which stops further key routing in
            // this window.
            e.Handled = true;

        }

        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_BAR_CMD is claimed. All other messages go on to normal WPF processing.
            handled = true;

            // 취소 메시지
            if (uMessage == WM_BAR_CMD)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "취소메시지");
                Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                handled = false;
            }

            return IntPtr.Zero;
        }


        #endregion
    }
}
