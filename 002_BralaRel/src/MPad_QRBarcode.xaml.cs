/*
 * Captures one QR or barcode value into OTC_Data of the shared payment data, then closes with a
 * result code. When Reader_No is "B", a barcode reader supplies the value: a serial reader through
 * its result event, or a USB reader by typing into the Barcode box, accepted on Enter or, with
 * USBBarEnter off, by a 300 ms poll that waits for the text to settle. Any other Reader_No sends
 * A0 and then a 9A read request to the dongle. Both routes install the cancel hook through
 * EnableWinProc, run a countdown and end in Exit, which cleans up once and releases the reader.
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
using static BralaRel.Spec.ClsFile;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using QRCoder;

namespace BralaRel
{
    /// <summary>
    /// MPad_QRBarcode.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MPad_QRBarcode : Window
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
        /// Polls the Barcode box for a USB reader that sends no Enter. It runs separately from the
        /// countdown timer m_timer.
        /// </summary>
        private System.Timers.Timer m_Bartimer = new System.Timers.Timer();

        /// <summary>
        /// Barcode text seen on the previous poll. A scan is accepted when the next poll finds the
        /// same text.
        /// </summary>
        private string m_bTempBarcode = string.Empty;
        private ClsPayData m_clsPayData;

        private ClsSerial m_cls_IC_Serial;
        /// <summary>
        /// Serial barcode reader from App.g_cls_SerialB. It is opened in Window_Loaded and closed
        /// in Exit when SerialBarcode is set.
        /// </summary>
        private ClsSerialBarcode m_cls_SerialB;
        
        private bool m_bTimer;
        /// <summary>
        /// Plays the same role as m_bTimer, but for m_Bartimer: true only while Timer_Bar_Elapsed
        /// is attached.
        /// </summary>
        private bool m_bBarTimer;

        /// <summary>
        /// IME status pair saved by EnableWinProc before it sets both values to 0, and written back
        /// by Exit for a USB reader. If Hidden made EnableWinProc skip the save, both stay 0.
        /// </summary>
        private int m_nIME_dw1;
        private int m_nIME_dw2;

        /// <summary>
        /// Set by the first Exit, so cleanup, result writing and Close happen once.
        /// </summary>
        private bool m_bClose = false;
        /// <summary>
        /// Only a successful 9A answer clears this flag. On the reader-"B" route it stays true, so
        /// Exit sends the dongle end command there too.
        /// </summary>
        private bool m_bIC_End_Init = true;
        #endregion

        #region [ 생성자 ]
        public MPad_QRBarcode()
        {
            InitializeComponent();

            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
            m_cls_SerialB = App.g_cls_SerialB;
            m_clsPayData = App.g_clsPayData;
        }


        #endregion

        #region [ 공개함수 ]

        /// <summary>
        /// Posts WM_BAR_CMD so the cancel runs in WndProc on the window's thread. m_Handle is
        /// static and is set only when EnableWinProc runs.
        /// </summary>
        public void Window_Cancel()
        {
            ClsWin32Api.PostMessage(m_Handle, WM_BAR_CMD, 0, 0);
        }

        #endregion

        #region [ 이벤트 ]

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

            // 바코드 리더
            if (m_clsPayData.Reader_No == "B")
            {
                Text_Title.Text = (string)FindResource("QRBarcode");                

                // 바코드
                if (m_clsPayData.Barcode_Use == false)
                {
                    // 바코드 사용안함
                    Exit("R224", ClsEnum.ENUM_RES_CODE.VCAT);
                    // R224 ends the window before any timer, hook or reader is started.
                    return;
                }

                // 시리얼 바코드
                if (m_clsPayData.Barcode_Use && m_clsPayData.SerialBarcode)
                {
                    // The result event is subscribed only if Open succeeds. Exit closes the reader
                    // again.
                    if (m_cls_SerialB.Open() == true)
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "시리얼 바코드 대기");

                        m_cls_SerialB.Event_barcode_result += new ClsSerialBarcode.Delegete_barcode_result(Event_SerialBarcode);
                    }
                    else
                    {
                        // A failed open reports 93 under the DONGLE table, and nothing further is
                        // started.
                        Exit("93", ClsEnum.ENUM_RES_CODE.DONGLE);
                        return;
                    }
                }


                // 상태 처리
                EnableWinProc();

                // 타이머 시작
                m_nTimeOut = m_clsPayData.TimeOut;
                // Timer_Elapsed then shows TimeOut-1 down to 0 and exits with R214 on the next
                // tick, so a TimeOut of 30 lasts about 31 seconds.
                txt_timer.Text = m_nTimeOut.ToString();
                StartTimer(1000);

                // Polling runs only for a USB reader without Enter. With USBBarEnter on,
                // Barcode_PreviewKeyDown takes the scan, and a serial reader needs neither.
                if ((m_clsPayData.Barcode_Use && m_clsPayData.USBBarcode) && m_clsPayData.USBBarEnter == false)
                {
                    // 바코드 타이머
                    StartBarTimer(300);
                }
            }
            else
            {
                // IC A0 요청
                if (ClsBizDongle.Dongle_CMD_A0(m_cls_IC_Serial, false, 2) == true)
                {
                    // On the dongle route, the A0 answer comes to this handler, which then sends
                    // the 9A read request.
                    m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
                }
                else
                {
                    // R105 reports a failed A0 send.
                    Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                }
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
            // Stopping first keeps at most one Elapsed subscription on m_timer.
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

            // Elapsed fires on a thread-pool thread, so the call is re-queued to the dispatcher
            // before it touches txt_timer or closes the window.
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
                // The test uses the value before m_nTimeOut-- lowers it. At 0 or below the window
                // ends with R214; otherwise the lowered value is shown.
                StopTimer();
                Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                // 정상적인 타이머동작
                txt_timer.Text = m_nTimeOut.ToString();
            }
        }

        /// <summary>
        ///  시작 바코드 타이머
        /// </summary>
        /// <param name="param_n_interval">시작시간</param>
        private void StartBarTimer(int param_n_interval)
        {
            StopBarTimer();
            m_Bartimer.Interval = param_n_interval;
            m_Bartimer.Elapsed += Timer_Bar_Elapsed;
            m_Bartimer.Start();
            m_bBarTimer = true;
        }

        /// <summary>
        /// 종료 바코드 타이머
        /// </summary>
        private void StopBarTimer()
        {

            if (m_bBarTimer == true)
            {
                m_Bartimer.Elapsed -= Timer_Bar_Elapsed;
                m_Bartimer.Stop();
            }

            m_bBarTimer = false;

        }

        /// <summary>
        /// 타이머 바코드 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Bar_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The Barcode box belongs to the UI thread, so the tick is moved there before its text
            // is read.
            if (this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Bar_Elapsed(sender, e);
                }));

                return;
            }

            // Text shorter than 6 characters is ignored and does not update the snapshot.
            if (Barcode.Text.Length >= 6)
            {
                if (string.IsNullOrEmpty(m_bTempBarcode))
                {
                    // The first qualifying text is only recorded, and acceptance needs a later
                    // tick.
                    m_bTempBarcode = Barcode.Text;
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, String.Format("TIMER => BARCODE [{0}] TEXT [{1}]", m_bTempBarcode, Barcode.Text));

                    // 마지막 입력에 대한 후처리
                    if (m_bTempBarcode == Barcode.Text)
                    {
                        // Text unchanged across two ticks 300 ms apart counts as a finished scan.
                        // For example, "1234567", then "12345678901", then "12345678901" again is
                        // accepted on the third tick. The poll stops first so the same text is not
                        // submitted twice.
                        StopBarTimer();


                        if (Check_Barcode(Barcode.Text) == false)
                        {
                            m_bTempBarcode = "";
                            Barcode.Text = "";
                            Barcode.Focus();

                            StartBarTimer(300);
                        }
                    }
                    else
                    {
                        // The text is still growing, so it becomes the snapshot for the next
                        // comparison.
                        m_bTempBarcode = Barcode.Text;
                    }
                }
            }
        }


        #endregion


        #region [ 수신 이벤트 ]
        /// <summary>
        /// 수신 이벤트 - Serial IC
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_Dongel_IC_A0(object sender, PublisherEventArgs e)
        {
            // Dongle results are moved to the UI thread before the window is touched.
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



            // 응답코드가 성공이면 QR/바코드 읽기 요청 - Spec_9A
            if (csl_Serial.GetRecvData("strSpecCode") == "A0" && strResult == "00")
            {
                // 동글 결제요청
                if (ClsBizDongle.Dongle_CMD_9A(m_cls_IC_Serial, m_clsPayData, false) == true)
                {
                    // Event_Dongle_9A handles the read result. Exit removes both dongle handlers.
                    m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_9A);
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
                // The hook and countdown start only after A0 succeeded and 9A was sent.
                txt_timer.Text = m_nTimeOut.ToString();
                StartTimer(1000);
            }
            else
            {
                // Any other spec code or a non-00 result ends with the dongle's code under the
                // DONGLE table.
                Exit(strResult, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
        }


        /// <summary>
        /// 수신 이벤트 - Serial IC
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_Dongle_9A(object sender, PublisherEventArgs e)
        {
            if (this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongle_9A(sender, e);
                }));

                return;
            }

            ClsSerial csl_Serial = (ClsSerial)sender;


            // 동글 결과 코드
            string strResult = csl_Serial.GetRecvData("strResCd");


            // 9A
            if (csl_Serial.GetRecvData("strSpecCode") == "9A")
            {
                if (strResult == "00")
                {
                    // The read value goes into OTC_Data, the same field that the barcode-reader
                    // route fills.
                    m_clsPayData.OTC_Data = csl_Serial.GetRecvData("strQRBarcode");
                    
                    // Clearing the flag makes Exit skip the dongle end command after a successful
                    // read.
                    m_bIC_End_Init = false;
                }

                // The dongle code becomes ResCd whether or not the read succeeded.
                Exit(strResult, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
            else
            {
                // 인식 실패
                if (strResult == "00")
                {
                    // A 00 result carrying an unexpected spec code is reported as R106.
                    Exit("R106", ClsEnum.ENUM_RES_CODE.VCAT);
                }
                else
                {
                    Exit(strResult, ClsEnum.ENUM_RES_CODE.DONGLE);
                }
            }
        }


        #endregion



        #region [ 바코드 체크 ]

        /// <summary>
        /// 시리얼
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_SerialBarcode(object sender, PublisherEventArgs e)
        {
            if (this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_SerialBarcode(sender, e);
                }));

                return;
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, String.Format("SERIAL => BARCODE [{0}]", e.m_sResult));

            // Serial input goes straight to Check_Barcode, without the length check or settling
            // poll used for USB input.
            Check_Barcode(e.m_sResult);
        }

        /// <summary>
        /// 바코드 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Barcode_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // 엔터키
            if (e.Key == Key.Enter)
            {
                // 자판 입력
                if ((m_clsPayData.Barcode_Use && m_clsPayData.USBBarcode) && m_clsPayData.USBBarEnter == true)
                {
                    // Enter submits the box text only when USBBarEnter is on. Otherwise Enter does
                    // nothing here.
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, String.Format("ENTER => BARCODE [{0}]", Barcode.Text));

                    if (Check_Barcode(Barcode.Text) == false)
                    {
                        Barcode.Text = "";
                        Barcode.Focus();
                    }
                }
            }

            // ESC키
            else if (e.Key == Key.Escape)
            {
                // Escape exits directly with R203 rather than posting WM_BAR_CMD, and ends with
                // the same code as the Cancel button.
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "ESC 키입력");

                Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        /// <summary>
        /// 바코드 체크
        /// </summary>
        private bool Check_Barcode(string param_s_barcode)
        {
            // Every value is accepted: it is stored in OTC_Data and the window exits with 00 under
            // the DONGLE table, so this method always returns true.
            m_clsPayData.OTC_Data = param_s_barcode;

            Exit("00", ClsEnum.ENUM_RES_CODE.DONGLE);

            return true;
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
            StopTimer();
            // Both timers are stopped before the m_bClose check, so even a repeated call leaves no
            // poll or countdown running.
            StopBarTimer();

            if (m_bClose == true) return;

            m_bClose = true;

            // Only the dongle handlers are removed here. The serial reader is closed further down
            // instead.
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongel_IC_A0);
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_9A);

            // IC 종료
            if (m_bIC_End_Init)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial);
            }

            // Release follows the flags that Window_Loaded used: a serial reader is closed, and a
            // USB reader gets its saved IME pair back.
            if (m_clsPayData.Barcode_Use && m_clsPayData.Reader_No == "B")
            {
                if (m_clsPayData.SerialBarcode)
                {
                    m_cls_SerialB.Close();
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "시리얼 바코드 종료");
                }
                else if (m_clsPayData.USBBarcode)
                {
                    // 자판 원복
                    ClsFunc.Set_IME_Status(m_Handle, m_nIME_dw1, m_nIME_dw2);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "USB 바코드 자판 원복");
                }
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
            // WM_BAR_CMD reaches WndProc only after one of the two start routes has called
            // EnableWinProc.
            src.AddHook(new HwndSourceHook(WndProc)); // 윈도우 핸들함수 추가(WndProc)

            // 창 처리
            if (m_clsPayData.Hidden == false)
            {
                ClsFunc.SetWindowShow(this);
                // Focus goes to the Barcode box so that a USB reader's keystrokes land in it.
                Barcode.Focus();

                // usb 입력
                if ((m_clsPayData.Barcode_Use && m_clsPayData.USBBarcode) && m_clsPayData.Reader_No == "B")
                {
                    // 자판으로 처리 - 자판 임시처리
                    ClsFunc.Get_IME_Status(m_Handle, out m_nIME_dw1, out m_nIME_dw2);
                    // The current pair was just saved into m_nIME_dw1 and m_nIME_dw2. Both values
                    // are now set to 0 until Exit restores them.
                    ClsFunc.Set_IME_Status(m_Handle, 0, 0);

                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "USB 바코드 자판 처리");
                }

                ClsWin32Api.SetForegroundWindow(m_Handle);
            }
        }

        /// <summary>
        /// 윈도우 메시지 처리(고정)
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="uMessage"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_BAR_CMD is marked handled. All other messages go on to WPF.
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
