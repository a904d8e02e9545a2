/*
 * Shows a window where a card holder enters a PIN, either on the on-screen keypad and keyboard or
 * on an attached sign pad, and returns the result through the shared ClsSignPadData object. On
 * load it sends an A0 request to the pad, and a successful A0 reply leads to an A3 or A4 request
 * whose B3 or B4 reply carries the PIN. Keypad digits go to Pin_Input and Pin_Masking, which keep
 * the real digits in m_strOrgPin and the masked display in m_strPin. A one-second countdown, the
 * Cancel and Sign buttons, OK and pad replies all end in Exit. Exit stops the timer, detaches the
 * pad handlers, writes PinLen, PinData, ResCd and ResMsg, and closes the window.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BralaRel.Common;
using BralaRel.Define;
using BralaRel.Spec;
using BralaRel.Data;
using BralaRel.BizPos;

using System.Timers;
using System.Windows.Interop;

namespace BralaRel
{
    /// <summary>
    /// Interaction logic for NormalPin.xaml
    /// </summary>
    public partial class NormalPin : Window
    {
        #region DECLARATION
        /// <summary>
        /// Receives the PIN result in Exit; when the constructor gets no data object this is the
        /// application-wide App.g_clsBizSignPadData, which callers can read after the window
        /// closes.
        /// </summary>
        public BralaRel.Data.ClsSignPadData m_clsSignPadData;
        public BralaRel.Spec.ClsSerial m_clsSerial;

        /// <summary>
        /// Holds the text shown in Text_Pin, where some or all digits are replaced by '*', while
        /// m_strOrgPin holds the real digits; Pin_Masking keeps the two the same length.
        /// </summary>
        string m_strPin = string.Empty;
        string m_strOrgPin = string.Empty;
        string m_sMaskPin = string.Empty;
        string m_strPinLen = string.Empty;
        string m_strPinData = string.Empty;

        /// <summary>
        /// Set once the pad has accepted the A3 or A4 request, so that Exit knows it must end the
        /// pad session.
        /// </summary>
        bool m_bSignPad = false;

        /// <summary>
        /// Static, so every NormalPin instance shares it; EnableWinProc stores this window's handle
        /// here, and PostMessage and SetForegroundWindow use it.
        /// </summary>
        private static IntPtr m_Handle;

        /// <summary>
        /// These defaults are replaced in the constructor with the data object's PinMinLen and
        /// PinMaxLen.
        /// </summary>
        int m_nPinMaxLen = 20;
        int m_nPinMinLen = 0;

        /// <summary>
        /// Remaining seconds of the countdown; SetControl and each key press in Pin_Input reset it
        /// from TimeOut when that is above zero.
        /// </summary>
        private int m_nTimeOut = 30;
        private bool m_bTimer = false;
        System.Timers.Timer m_timer = new System.Timers.Timer();
        #endregion

        #region INIT
        public NormalPin(BralaRel.Data.ClsSignPadData p_cls_data = null, BralaRel.Spec.ClsSerial p_cls_serial = null)
        {
            InitializeComponent();

            // Without a data object the window reads and writes the global
            // App.g_clsBizSignPadData.
            if (p_cls_data == null)
            {
                m_clsSignPadData = App.g_clsBizSignPadData;
            }
            else
            {
                m_clsSignPadData = p_cls_data;
            }

            m_nPinMinLen = BralaRel.Common.ClsString.NvlToInt32(m_clsSignPadData.PinMinLen);
            m_nPinMaxLen = BralaRel.Common.ClsString.NvlToInt32(m_clsSignPadData.PinMaxLen);


            // A Target of "CAT" in any letter case always uses the CAT pad port, even when a
            // serial object was passed in.
            if (m_clsSignPadData.Target.ToUpper() == "CAT")
            {
                m_clsSerial = App.g_clsSerial_CatPAD;
            }
            else if (p_cls_serial == null)
            {
                m_clsSerial = App.g_clsSerial_BizPAD;
            }
            else
            {
                m_clsSerial = p_cls_serial;
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, m_clsSignPadData.Pop_Screen);

            // The pad is only contacted when the Sign_SelfYN setting is false; otherwise only the
            // on-screen keypad and keyboard can enter the PIN.
            if (ClsConfig.m_sSign_SelfYN.NvlToBool() == false)
            {
                // The reply comes back asynchronously through Event_dongle_result, so the handler
                // is attached only after the request was sent successfully.
                if (ClsBizDongle.Dongle_CMD_A0(m_clsSerial, false) == true)
                {
                    m_clsSerial.Event_dongle_result += Event_SignPAD_CMD_A0;
                }
                else
                {
                    // A negative port number gets no error text, so no "[COM-1]"-style message
                    // appears.
                    if (m_clsSerial.PortNum >= 0)
                    {
                        Text_Reader_Err.Visibility = Visibility.Visible;
                        Text_Reader_Err.Text = string.Format("{0} {1} {2} [COM{3}]",
                            FindResource("signpad"), FindResource("request"), FindResource("error"),
                            m_clsSerial.PortNum);
                    }
                }
            }

            SetControl();
        }

        private void SetControl()
        {
            // A TimeOut of zero or less keeps the default of 30 seconds.
            if (m_clsSignPadData.TimeOut > 0)
                m_nTimeOut = m_clsSignPadData.TimeOut;

            txt_timer.Text = m_nTimeOut.ToString();

            // With the Sign button the four buttons are 120 wide and share the row; without it the
            // remaining three are 150 wide and shifted to fill the same row.
            if (m_clsSignPadData.PinSignBtn == true)
            {
                Cancel.Width = 120;
                Cancel.Margin = new Thickness(40, 404, 0, 0);
                Remove.Width = 120;
                Remove.Margin = new Thickness(180, 404, 0, 0);
                OK.Width = 120;
                OK.Margin = new Thickness(460, 404, 0, 0);
                Sign.Width = 120;
                Sign.Margin = new Thickness(320, 404, 0, 0);

                Sign.Visibility = Visibility.Visible;
            }
            else
            {
                Cancel.Width = 150;
                Cancel.Margin = new Thickness(73, 404, 0, 0);
                Remove.Width = 150;
                Remove.Margin = new Thickness(235, 404, 0, 0);
                OK.Width = 150;
                OK.Margin = new Thickness(397, 404, 0, 0);

                Sign.Visibility = Visibility.Hidden;
            }

            Text_Pin.Text = m_clsSignPadData.InfoMsg;
            // The PIN box is disabled, so digits only arrive through the keypad buttons or the key
            // messages handled in WndProc.
            Text_Pin.IsEnabled = false;

            // Must run after the window is shown, because it needs the window's HwndSource to
            // attach WndProc.
            EnableWinProc();

            StartTimer(1000);
        }

        private void StartTimer(int param_n_interval)
        {
            // Stopping first removes any earlier Elapsed handler, so repeated starts do not make
            // one tick count several seconds.
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            m_timer.Start();
            m_bTimer = true;
            
        }
        private void StopTimer()
        {
            if (m_bTimer == true )
            {
                m_timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                m_timer.Stop();
            }
            m_bTimer = false;
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the call is posted to the
        /// dispatcher and run again on the UI thread before any control is touched.
        /// </summary>
        void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Elapsed(sender, e);
                }));
                return;
            }

            // Post-decrement: with 30 seconds the box shows 29 down to 0, and the tick after
            // showing 0 ends the window with R214.
            if (m_nTimeOut-- <= 0)
            {
                StopTimer();
                Exit(ClsCode.RES_CODE_R214.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                txt_timer.Text = m_nTimeOut.ToString();
            }
        }


        #endregion

        #region 컨트롤 이벤트
        /// <summary>
        /// Runs for the pad's reply to the A0 request; on the UI thread it checks that the reply is
        /// a successful A0 and then sends the PIN request.
        /// </summary>
        private void Event_SignPAD_CMD_A0(object sender, BralaRel.Spec.PublisherEventArgs e)
        {
            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_SignPAD_CMD_A0(sender, e);
                }));
                return;
            }
            BralaRel.Spec.ClsSerial s = (BralaRel.Spec.ClsSerial)sender;

            string res_cd = s.GetRecvData(ClsPosCode.strResCd);
            string spec_cd = s.GetRecvData(ClsPosCode.strSpecCode);

            if (spec_cd == ClsPosCode.POS_CMD_A0.CODE)
            {
                if (res_cd == ClsPosCode.strResCdSuccess)
                {
                    // EncPin picks A4, otherwise A3; both attach Event_SignPAD for the reply that
                    // carries the PIN.
                    if (m_clsSignPadData.EncPin == true)
                    {
                        //eKEY 단말기
                        if (BralaRel.BizPos.ClsBizDongle.SignPAD_CMD_A4(s, m_clsSignPadData) == true)
                        {
                            m_bSignPad = true;
                            s.Event_dongle_result += Event_SignPAD;
                        }
                    }
                    else
                    {
                        if (BralaRel.BizPos.ClsBizDongle.SignPAD_CMD_A3(s, m_clsSignPadData) == true)
                        {
                            m_bSignPad = true;
                            s.Event_dongle_result += Event_SignPAD;
                        }
                    }
                }
            }
            // Any reply that is not a successful A0, or a failed A3 or A4 send, shows the request
            // error on the screen while the window stays open for keypad entry.
            if (m_bSignPad == false)
            {
                if (s.PortNum >= 0)
                {
                    Text_Reader_Err.Visibility = Visibility.Visible;
                    Text_Reader_Err.Text = string.Format("{0} {1} {2} [COM{3}]",
                        FindResource("signpad"), FindResource("request"), FindResource("error"),
                        s.PortNum);
                }
            }
        }

        /// <summary>
        /// Handles the pad's reply to the PIN request; B3 and B4 replies carry the PIN length and
        /// data and end the window as a success with the DONGLE result type.
        /// </summary>
        private void Event_SignPAD(object sender, BralaRel.Spec.PublisherEventArgs e)
        {

            if (!Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_SignPAD(sender, e);
                }));
                return;
            }
            ClsSerial s = (ClsSerial)sender;

            string res_cd = s.GetRecvData(ClsPosCode.strResCd);
            string spec_cd = s.GetRecvData(ClsPosCode.strSpecCode);

            if (spec_cd == ClsPosCode.POS_CMD_B3.CODE)
            {
                m_strPinLen = s.GetRecvData("strPinLen");
                m_strPinData = s.GetRecvData("strPinData");

                Exit(ClsCode.RES_CODE_OK.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.DONGLE);
            }
            else if (spec_cd == ClsPosCode.POS_CMD_B4.CODE)
            {
                m_strPinLen = s.GetRecvData("strPinLen");
                m_strPinData = s.GetRecvData("strPinData");

                Exit(ClsCode.RES_CODE_OK.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.DONGLE);
            }
            else if (spec_cd == ClsPosCode.POS_CMD_B6.CODE)
            {
                //timeout 입력을 설정하였을 경우 단독을경우 해당 화면에서 종결함.
            }
            else if (spec_cd == ClsPosCode.POS_CMD_A3.CODE ||
                     spec_cd == ClsPosCode.POS_CMD_A4.CODE ||
                     spec_cd == "04" ||
                     spec_cd == "15" ||
                     spec_cd == "1B")
            {
                Exit(ClsCode.RES_CODE_R204.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        /// <summary>
        /// Every way out ends here: the timer stops before the results are written so a late tick
        /// cannot call Exit again, and both pad handlers are removed so later replies do not reach
        /// a closed window.
        /// </summary>
        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            StopTimer();

            // The pad session is ended only when the PIN request was accepted.
            if (m_bSignPad == true)
            {
                ClsBizDongle.DongleEnd_CMD_AO(m_clsSerial, true);
            }
            m_clsSerial.Event_dongle_result -= Event_SignPAD_CMD_A0;
            m_clsSerial.Event_dongle_result -= Event_SignPAD;
            // PinLen and PinData stay empty unless a pad reply or OK_Click set them, for example
            // on cancel or timeout.
            m_clsSignPadData.PinLen = m_strPinLen;
            m_clsSignPadData.PinData = m_strPinData;
            m_clsSignPadData.ResCd = param_s_rescd;
            m_clsSignPadData.ResMsg = BralaRel.Define.ClsCode.GetResMsg(param_s_rescd, param_enum);

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.PIN, $"RES_CD [{m_clsSignPadData.ResCd}] RES_MSG [{m_clsSignPadData.ResMsg}]");

            // Topmost is cleared before closing, so the window no longer stays above the caller.
            Topmost = false;
            Window.GetWindow(this).Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Exit(ClsCode.RES_CODE_R203.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.VCAT);
        }
        /// <summary>
        /// Removes one character from the displayed text; Pin_Masking then sees the display shorter
        /// than m_strOrgPin and removes the matching real digit.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (m_strPin.Length > 0)
            {
                m_strPin = m_strPin.Remove(m_strPin.Length - 1, 1);
                Pin_Masking();
            }
        }
        /// <summary>
        /// Ends the window with BT00 and no PIN; the button is visible only when PinSignBtn is set.
        /// </summary>
        private void Sign_Click(object sender, RoutedEventArgs e)
        {
            Exit(ClsCode.RES_CODE_BT00.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.VCAT);
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // With a minimum length of 0 an empty entry passes this check and returns PinLen "00".
            if (m_strOrgPin.Length >= m_nPinMinLen)
            {
                // PIN 암호화 여부 구분
                if (m_clsSignPadData.EncPin == true)
                {
                    string strEncPin;
                    // The card number is passed along with the digits; a failed encryption ends
                    // the window with R104 and does not fall through to the OK exit.
                    if (BralaRel.Common.ClsCrypto.MakePinCrypt(m_clsSignPadData.CardNo, m_strOrgPin, out strEncPin) == true)
                    {
                        // The length is padded to two digits, so a four-digit PIN gives "04".
                        m_strPinLen = m_strOrgPin.Length.ToString().PadLeft(2, '0');
                        m_strPinData = strEncPin;
                    }
                    else
                    {
                        Exit(ClsCode.RES_CODE_R104.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.VCAT);
                        return;
                    }
                }
                else
                {
                    m_strPinLen = m_strOrgPin.Length.ToString().PadLeft(2, '0');
                    m_strPinData = m_strOrgPin;
                }

                Exit(ClsCode.RES_CODE_OK.CODE, BralaRel.Define.ClsEnum.ENUM_RES_CODE.DONGLE);
            }
            else
            {
                // A too-short non-empty entry stays on screen, while an empty one gets the
                // information message back in the box.
                if (m_strOrgPin.Length <= 0)
                {
                    Text_Pin.Text = m_clsSignPadData.InfoMsg;
                }
            }
        }

        /// <summary>
        /// Each key press restarts the countdown from TimeOut, so the timeout counts idle time
        /// since the last digit.
        /// </summary>
        private void Pin_Input(string param_s_num)
        {
            if (m_clsSignPadData.TimeOut > 0)
                m_nTimeOut = m_clsSignPadData.TimeOut;
            // Digits beyond m_nPinMaxLen are ignored; counting uses the display string, which is
            // always as long as the real digits.
            if (m_strPin.Length >= m_nPinMaxLen)
            {
                return;
            }
            else
            {
                m_strPin += param_s_num;
                Pin_Masking();
            }
        }

        /// <summary>
        /// Clears both strings and the box; unlike an empty OK, the information message is not
        /// shown again.
        /// </summary>
        private void Pin_Init()
        {
            m_strPin = "";
            m_strOrgPin = "";
            Text_Pin.Text = "";
        }

        /// <summary>
        /// n is how many leading digits stay readable: 6 normally, 0 when EncPin or MaskPin asks
        /// for full masking.
        /// </summary>
        private void Pin_Masking()
        {
            int n = 6;

            if (m_clsSignPadData.EncPin == true || m_clsSignPadData.MaskPin == true)
            {
                n = 0;
            }


            // 1) BackSpace
            if (m_strPin.Length < m_strOrgPin.Length)
            {
                if (m_strPin.Length > n)
                {
                    m_strPin = m_strPin.Remove(m_strPin.Length - 1, 1);
                    m_strOrgPin = m_strOrgPin.Remove(m_strOrgPin.Length - 1, 1);
                    m_strPin += m_strOrgPin.Substring(m_strOrgPin.Length - 1, 1);
                }
                else
                {
                    // Within the first n characters the display holds the real digits, so copying
                    // it resyncs m_strOrgPin.
                    m_strOrgPin = m_strPin;
                }
            }
            // 2) Add
            else
            {
                // After an add, the display's last character is always the new real digit, because
                // masking is applied only after this step.
                m_strOrgPin += m_strPin.Substring(m_strPin.Length - 1);
            }

            // Full masking replaces every character with '*', so the box shows only how many
            // digits were entered.
            if (m_clsSignPadData.EncPin == true || m_clsSignPadData.MaskPin == true)
            {
                int nLen = m_strPin.Length;
                m_strPin = "";

                for (int i = 0; i < nLen; i++)
                {
                    m_strPin += "*";
                }
            }
            // 3) Input Last Char Display
            else if (m_strPin.Length > n + 1)
            {
                m_sMaskPin = m_strPin.Substring(0, n);

                for (int i = n; i < m_strPin.Length - 1; i++)
                {
                    m_sMaskPin += "*";
                }
                m_strPin = m_sMaskPin + m_strPin.Substring(m_strPin.Length - 1);
            }

            Text_Pin.Text = m_strPin;
        }

        private void BTN_NUM_1_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("1");
        }
        private void BTN_NUM_2_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("2");
        }
        private void BTN_NUM_3_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("3");
        }
        private void BTN_NUM_4_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("4");
        }
        private void BTN_NUM_5_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("5");
        }
        private void BTN_NUM_6_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("6");
        }
        private void BTN_NUM_7_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("7");
        }
        private void BTN_NUM_8_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("8");
        }
        private void BTN_NUM_9_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("9");
        }
        private void BTN_NUM_0_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("0");
        }
        #endregion

        #region Event Listener
        /// <summary>
        /// 윈도우 프로시저
        /// </summary>
        public void EnableWinProc()
        {
            ClsFunc.SetWindowShow(this); //팝업창 보여주기

            // The hook lets key presses, posted as custom window messages, come back to WndProc on
            // this window.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            m_Handle = source.Handle;
            source.AddHook(new HwndSourceHook(WndProc));

            // 가장먼저 뜨는 창을 고객이 입력하는 창으로 활성화함.
            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        /// <summary>
        /// Turns keys into posted messages for WndProc; every key is marked handled, so keys not
        /// listed are dropped.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                // 메인 #0~#9
                ClsWin32Api.PostMessage(m_Handle, (uint)NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_NUM, (int)e.Key, 0);
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                // 확장 #0~#9
                ClsWin32Api.PostMessage(m_Handle, (uint)NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_NUM_EXT, (int)e.Key, 0);
            }
            else if (e.Key == Key.Back)
            {
                // 지우기 <
                ClsWin32Api.PostMessage(m_Handle, (uint)NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_DEL, (int)e.Key, 0);
            }
            else if (e.Key == Key.Enter)
            {
                // 확인 Enter
                ClsWin32Api.PostMessage(m_Handle, (uint)NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_OK, (int)e.Key, 0);
            }
            else if (e.Key == Key.Escape)
            {
                // 취소 Esc
                ClsWin32Api.PostMessage(m_Handle, (uint)NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_CANCEL, (int)e.Key, 0);
            }
            else if (e.Key == Key.Space)
            {
                // 정정 Space
                ClsWin32Api.PostMessage(m_Handle, (uint)NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_CLEAR, (int)e.Key, 0);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Proc 처리
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="uMessage"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the listed message codes are handled here; any other message is passed on
            // through the default case.
            handled = true;
            switch ((NAPPluginProtocolClient.ClsComm.CODE)uMessage)
            {
                // 숫자 키 값 처리
                case NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_NUM:
                    if ((int)wParam >= (int)Key.D0 && (int)wParam <= (int)Key.D9)
                    {
                        // Key.D0 to Key.D9 are consecutive in the WPF Key enum, so Key.D7 minus
                        // Key.D0 gives the digit 7; the NumPad case works the same way from
                        // Key.NumPad0.
                        Pin_Input(((int)wParam - (int)Key.D0).ToString());
                    }
                    break;

                // 숫자 키 값 처리 (확장)
                case NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_NUM_EXT:
                    if ((int)wParam >= (int)Key.NumPad0 && (int)wParam <= (int)Key.NumPad9)
                    {
                        Pin_Input(((int)wParam - (int)Key.NumPad0).ToString());
                    }
                    break;

                // 확인
                case NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_OK:

                    // OK, Cancel and Remove are raised as button clicks, so keys and on-screen
                    // buttons run the same handlers.
                    OK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, OK));

                    break;

                // 정정
                case NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_CLEAR:

                    Pin_Init();

                    break;

                // 취소
                case NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_CANCEL:

                    Cancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, Cancel));

                    break;

                // 지우기 <
                case NAPPluginProtocolClient.ClsComm.CODE.POS_MESSAGE_DEL:

                    Remove.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, Remove));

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
