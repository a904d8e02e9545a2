/*
 * Drives a WPF payment window: the operator picks an approval or cancel for card, union card, cash
 * receipt or cash IC, types the requested values on a keypad, and the collected fields go to a
 * ClsSecureDLL module. Step_Switch routes each OK press to Step_Pay or Step_Cash, which advance
 * m_eSaleStep and store each typed value with SetData. SendTransData hands TransData the window
 * handle and the menu value, and WndProc later handles the message with that number by calling
 * RecvTransData, which displays the reply and may print. ClsPayData keeps the last successful sale
 * for reprint and previous-transaction cancel until SetClear resets it.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.DLL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace BralaRel
{
    /// <summary>
    /// POS.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class POS : Window
    {
        /// <summary>
        /// Each value also serves as a window message number: WndProc matches incoming messages
        /// against these values, and TransData is given (int)m_eSaleInfo or PrintCommand. Numbering
        /// starts at 10000 and rises by one, so PrintCommand is 10001, Credit is 10002 and
        /// CashICCancel is 10009. The Description text is what ToEDesc returns for the title and
        /// the confirm dialog.
        /// </summary>
        public enum ENUM_MENU_INFO
        {
            [System.ComponentModel.Description("NONE")] NONE = 10000,
            [System.ComponentModel.Description("[전표프린트]")] PrintCommand,
            [System.ComponentModel.Description("[신용카드 승인]")] Credit,
            [System.ComponentModel.Description("[신용카드 취소]")] CreditCancel,
            [System.ComponentModel.Description("[은련카드 승인]")] UnionCredit,
            [System.ComponentModel.Description("[은련카드 취소]")] UnionCreditCancel,
            [System.ComponentModel.Description("[현금영수증 승인]")] Cashreceipt,
            [System.ComponentModel.Description("[현금영수증 취소]")] CashreceiptCancel,
            [System.ComponentModel.Description("[현금IC 승인]")] CashIC,
            [System.ComponentModel.Description("[현금IC 취소]")] CashICCancel
        }
        /// <summary>
        /// Input stages of a flow, where one step means different things per flow. Step4 is the
        /// amount that is sent at once for cash IC, but for cash receipts it is the amount that
        /// comes before the user-type digit. Step5 is the amount for card sales but the user-type
        /// digit for cash receipts. Step0 marks idle or waiting for a reply.
        /// </summary>
        enum ENUM_STEP_INFO
        {
            [System.ComponentModel.Description("NONE")] Step0,
            [System.ComponentModel.Description("판매금액/원거래일자")] Step1,
            [System.ComponentModel.Description("할부개월/사용자정보/원승인번호")] Step2,
            [System.ComponentModel.Description("판매금액")] Step3,
            [System.ComponentModel.Description("승인/취소 요청")] Step4,
            [System.ComponentModel.Description("할부개월/사용자정보")] Step5,
            [System.ComponentModel.Description("승인/취소 요청")] Step6
        }

        /// <summary>
        /// Private message numbers that Window_PreviewKeyDown posts to m_Handle and WndProc
        /// dispatches. They share WndProc's switch with the ENUM_MENU_INFO values, so a number
        /// between 10000 and 10009 would be a duplicate case label there.
        /// </summary>
        private const int POS_KEYPAD_NUM_INPUT = 34768;
        private const int POS_KEYPAD_NUM_INPUT_KEYPAD = 34769;
        private const int POS_KEYPAD_OK = 34771;
        private const int POS_KEYPAD_DEL = 34772;
        private const int POS_KEYPAD_CANCEL = 34773;
        private const int POS_KEYPAD_BACK = 34774;

        /// <summary>
        /// Icon window shown while this window is hidden by the minimize button; Window_Closed
        /// closes it with this window.
        /// </summary>
        private Popup m_popup;
        /// <summary>
        /// Holds the request and reply fields: SetData fills fields, TransData sends them, GetData
        /// reads the reply, and InitData clears them, so the order of InitData and SetData calls
        /// matters throughout this class.
        /// </summary>
        private ClsSecureDLL m_clsDLL;
        private ClsPayData m_clsPayData;

        /// <summary>
        /// Captured in OnSourceInitialized and used by every TransData call and every posted key
        /// message, so nothing can be sent before the window source exists. Being static, it is
        /// shared by all POS instances.
        /// </summary>
        private static IntPtr m_Handle;
        /// <summary>
        /// Raw digits typed for the current step, without the unit text shown in POS_Input; the
        /// step code reads it when OK is pressed.
        /// </summary>
        private string m_strInData = string.Empty;
        /// <summary>
        /// Digit limit for m_strInData: 1 makes each key replace the value, and 0, set while
        /// waiting for a reply, makes Pin_Input ignore digits.
        /// </summary>
        private int m_nInMaxLen = 9;
        /// <summary>
        /// The flow in progress, NONE when idle; together with m_eSaleStep it is reset by SetClear.
        /// </summary>
        private ENUM_MENU_INFO m_eSaleInfo = ENUM_MENU_INFO.NONE;
        private ENUM_STEP_INFO m_eSaleStep;

        public POS()
        {
            // The library inside m_clsDLL is not loaded here; OnSourceInitialized loads it once
            // the native window exists.
            InitializeComponent();

            m_clsPayData = new ClsPayData();
            m_clsDLL = new ClsSecureDLL();
        }

        #region Inner class ...
        /// <summary>
        /// Copy of the last flow's values that outlives the module's field set. PAY_TYPE is set
        /// only by a successful final reply, so BTN_Before_Cancel_Click finds a previous sale only
        /// after one.
        /// </summary>
        private class ClsPayData
        {
            public ENUM_MENU_INFO PAY_TYPE { get; set; }
            public string PROC_CODE { get; set; }
            public string RES_CD { get; set; }
            public string RES_MSG { get; set; }
            public string TOT_AMT { get; set; }
            public string INS_MON { get; set; }
            public string OTX_DT { get; set; }
            public string AUTH_NO { get; set; }
            public string CASH_GBN { get; set; }
            public string USER_DATA { get; set; }
            public string OTC_NO { get; set; }

            /// <summary>
            /// Receipt strings built by PrintResult and replayed by BTN_RePrint_Click; Init,
            /// PrintResult and a complete reprint clear it.
            /// </summary>
            public List<string> PRINT_MSG = new List<string>();

            /// <summary>
            /// Returns every field to empty and PAY_TYPE to NONE; SetClear calls it on every reset,
            /// including each Step_Start.
            /// </summary>
            public void Init()
            {
                this.PAY_TYPE = ENUM_MENU_INFO.NONE;
                this.RES_CD = "";
                this.RES_MSG = "";
                this.TOT_AMT = "";
                this.INS_MON = "";
                this.OTX_DT = "";
                this.AUTH_NO = "";
                this.CASH_GBN = "";
                this.USER_DATA = "";
                this.OTC_NO = "";
                this.PROC_CODE = "";
                this.PRINT_MSG.Clear();
            }
        }
        #endregion

        #region Main Function ...
        /// <summary>
        /// Runs once the native window exists, the earliest point an HwndSource and its handle are
        /// available. If the library fails to load, a popup is shown and the window closes before
        /// the hook is added or the screen is reset.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            if (false == m_clsDLL.LoadLibrary())
            {
                ClsMassge.SendPopup("단독결제", string.Format("라이브러리 로드 실패 [{0}])", Define.ClsEnum.ENUM_PROGRAM.IFDLL.ToEDesc()), 0);
                Close();
                return;
            }

            // The hook routes every window message through WndProc, where transaction replies,
            // print replies and the posted keyboard messages are all handled.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            m_Handle = source.Handle;
            source.AddHook(new HwndSourceHook(WndProc));

            // Full reset, so labels, keypad state and module data start empty.
            SetClear(true, true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the checkbox from the saved configuration.
            cb_offpg.IsChecked = ClsString.NvlToBool(ClsConfig.m_sPOS_Self_OFFPG_YN);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // With several terminals allowed, an unset self-terminal id opens the selector;
            // otherwise only the single configured id is checked, and a missing one gets a notice.
            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
            {
                if (string.IsNullOrEmpty(ClsConfig.m_sPOS_Self_Term_Id))
                {
                    SelectTermID();
                }
            }
            else
            {
                if (string.IsNullOrEmpty(ClsConfig.m_sTerm_Id))
                {
                    ShowErrorMsg();
                }
            }
        }

        private void cb_offpg_Click(object sender, RoutedEventArgs e)
        {
            // Saved at once so the setting survives a restart; SendTransData reads the checkbox
            // itself, not this configuration value.
            ClsConfig.m_sPOS_Self_OFFPG_YN = ClsString.ToYN((bool)cb_offpg.IsChecked);
            ClsConfig.WriteConfig("FUNCTION_INFO", "POS_Self_OFFPG_YN", ClsConfig.m_sPOS_Self_OFFPG_YN);
        }

        /// <summary>
        /// bInit resets the prompt and keypad state and bSale blanks the last-transaction panel.
        /// Whatever the flags, it also clears the module fields, ClsPayData, the flow and the step,
        /// then redraws the reader and terminal lines. Step_Start calls it with both flags false,
        /// so starting any flow discards the data that reprint and previous cancel rely on.
        /// </summary>
        private void SetClear(bool bInit, bool bSale)
        {
            string shop_name = "";
            string term_id = "";

            if (bInit)
            {
                POS_Title.Text = "[결제수단]";
                POS_Notice.Text = "결제방법을 선택하세요";
                POS_Result.Text = "";
                POS_Input.Text = "";
                m_strInData = "";
                // A limit of 0 keeps Pin_Input from accepting digits until a flow sets a limit.
                m_nInMaxLen = 0;
                POS_Input.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }

            if (bSale)
            {
                POS_TranType.Text = "";
                POS_TranAmount.Text = "0원";
                POS_TranVAT.Text = "0원";
                POS_TranService.Text = "0원";
                POS_TranDate.Text = "YYYY-MM-DD";
                POS_TranTime.Text = "HH:MM:SS";
                POS_TranInstallment.Text = "0개월";
                POS_TranAuthNo.Text = "";
            }

            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
            {
                // Made visible here when multi-terminal mode is on; this class never hides it
                // again.
                BTN_MultiTID_Select.Visibility = Visibility.Visible;
            }

            if (m_clsDLL != null)
            {
                m_clsDLL.InitData();
            }
            m_clsPayData.Init();
            m_eSaleInfo = ENUM_MENU_INFO.NONE;
            m_eSaleStep = ENUM_STEP_INFO.Step0;
            // Timestamp, a fixed reader label and the software version string read from
            // App.g_clsSerial_IC.
            this.POS_ReaderInfo.Text = string.Format("{0} {1}{2}", DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss]"), "KCPSECURECAT1002", App.g_clsSerial_IC.GetDongleInfo("strSwVer"));

            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
            {
                // A stored id that IsRegisterdStore rejects is wiped from memory and config;
                // term_id and shop_name still show what that call set for the info line.
                if (false == MultiTID_Select.IsRegisterdStore(ClsConfig.m_sPOS_Self_Term_Id, out term_id, out shop_name))
                {
                    ClsConfig.m_sPOS_Self_Term_Id = "";
                    ClsConfig.WriteConfig("FUNCTION_INFO", "POS_Self_Term_Id", ClsConfig.m_sPOS_Self_Term_Id);
                }
            }
            else
            {
                shop_name = ClsConfig.m_sShop_Name;
                term_id = ClsConfig.m_sTerm_Id;
            }

            // Names over 32 bytes by GetByteSize are cut to 32 bytes with SubStringB and get "..."
            // appended; for example a 40-byte name shows its first 32 bytes, then the dots.
            if (ClsString.GetByteSize(shop_name) > 32)
            {
                shop_name = string.Format("{0}...", ClsString.SubStringB(shop_name, 0, 32));
            }

            POS_Info.Text = string.Format("[ TERM ID : {0} - {1} ]", term_id, shop_name);
        }

        /// <summary>
        /// Opens the selector only when REG_SHOP_CNT is above zero. After the modal dialog closes,
        /// whatever TID it holds is stored and written to config, and the info line is redrawn with
        /// the same 32-byte trim as SetClear.
        /// </summary>
        private void SelectTermID()
        {
            MultiTID_Select multi = new MultiTID_Select();
            if (multi.REG_SHOP_CNT > 0)
            {
                multi.ShowDialog();

                ClsConfig.m_sPOS_Self_Term_Id = multi.TID;
                ClsConfig.WriteConfig("FUNCTION_INFO", "POS_Self_Term_Id", ClsConfig.m_sPOS_Self_Term_Id);

                string shop_name = multi.SHOP_NAME;
                if (ClsString.GetByteSize(shop_name) > 32)
                {
                    shop_name = string.Format("{0}...", ClsString.SubStringB(shop_name, 0, 32));
                }

                POS_Info.Text = string.Format("[ TERM ID : {0} - {1} ]", ClsConfig.m_sPOS_Self_Term_Id, shop_name);
            }
            else
            {
                ShowErrorMsg();
            }
        }

        /// <summary>
        /// Shown non-modal and topmost, so the main window stays usable while the notice is
        /// visible.
        /// </summary>
        private void ShowErrorMsg()
        {
            Info _info = new Info(0);

            _info.Info_Title.Text = "단말기번호 선택";
            _info.Info_Content.Text = "개시등록된 단말기번호가 없습니다.";
            _info.Topmost = true;
            _info.Show();
        }

        #endregion

        #region Input/Step/DISPLAY functions ...
        /// <summary>
        /// Moves to a new step and primes its input: param_Input is the visible text and
        /// param_in_data the buffer. The unit word in param_Input ("원" or "개월") decides how
        /// DisPlay_Input redraws later digits, so a step's preset text sets its input mode.
        /// </summary>
        private void NextStepSetData(ENUM_STEP_INFO param_enum, string param_Notice, string param_Input, string param_in_data, int param_n_MaxLen, HorizontalAlignment param_align = HorizontalAlignment.Right)
        {
            m_eSaleStep = param_enum;
            POS_Result.Text = "";
            POS_Notice.Text = param_Notice;
            POS_Input.Text = param_Input;
            m_strInData = param_in_data;
            m_nInMaxLen = param_n_MaxLen;
            POS_Input.HorizontalAlignment = param_align;
        }

        /// <summary>
        /// Resets module and pay data but keeps the previous sale panel. It then runs Step1 at
        /// once, so the first prompt appears without an OK press.
        /// </summary>
        private void Step_Start(ENUM_MENU_INFO param_enum)
        {
            SetClear(false, false);
            m_eSaleInfo = param_enum;
            m_eSaleStep = ENUM_STEP_INFO.Step1;
            Step_Switch();
        }

        /// <summary>
        /// Called by Step_Start and on each OK press; with no flow it returns the screen to the
        /// method choice.
        /// </summary>
        private void Step_Switch()
        {
            if (m_eSaleInfo == ENUM_MENU_INFO.NONE)
            {
                SetClear(true, false);
                return;
            }

            switch (m_eSaleInfo)
            {
                case ENUM_MENU_INFO.Credit:
                case ENUM_MENU_INFO.CreditCancel:
                case ENUM_MENU_INFO.UnionCredit:
                case ENUM_MENU_INFO.UnionCreditCancel:
                case ENUM_MENU_INFO.CashIC:
                case ENUM_MENU_INFO.CashICCancel:
                    Step_Pay();
                    break;
                case ENUM_MENU_INFO.Cashreceipt:
                case ENUM_MENU_INFO.CashreceiptCancel:
                    Step_Cash();
                    break;
            }
        }

        /// <summary>
        /// Handles card, union card and cash IC flows in two stages. The first block handles the
        /// flow-specific early steps and the shared switch below handles amount and installment.
        /// Because the first block can advance m_eSaleStep, the second switch sees the new step in
        /// the same call. Amount steps then wait while the parsed input is not positive, so a
        /// freshly shown prompt stays put. Exceptions are logged instead of being shown as a
        /// failure.
        /// </summary>
        private void Step_Pay()
        {
            try
            {
                this.POS_Title.Text = m_eSaleInfo.ToEDesc();

                if (m_eSaleInfo == ENUM_MENU_INFO.Credit || m_eSaleInfo == ENUM_MENU_INFO.UnionCredit || m_eSaleInfo == ENUM_MENU_INFO.CashIC)
                {
                    // Sales skip the date and approval-number steps: cash IC goes to Step4, which
                    // sends right after the amount, and card sales go to Step5, which asks for an
                    // installment after the amount.
                    if (m_eSaleStep == ENUM_STEP_INFO.Step1)
                    {
                        if (m_eSaleInfo == ENUM_MENU_INFO.CashIC)
                        { 
                            NextStepSetData(ENUM_STEP_INFO.Step4, "판매 금액", "0 원", "", 12);
                        }
                        else
                        {
                            NextStepSetData(ENUM_STEP_INFO.Step5, "판매 금액", "0 원", "", 12);
                        }
                    }
                }
                else if (m_eSaleInfo == ENUM_MENU_INFO.CreditCancel || m_eSaleInfo == ENUM_MENU_INFO.UnionCreditCancel || m_eSaleInfo == ENUM_MENU_INFO.CashICCancel)
                {
                    switch (m_eSaleStep)
                    {
                        case ENUM_STEP_INFO.Step1:
                            // Today's date in yyyyMMdd is preset as both text and buffer, so OK
                            // accepts it unchanged; at most 8 digits.
                            string otx_dt = DateTime.Now.ToString("yyyyMMdd");
                            NextStepSetData(ENUM_STEP_INFO.Step2, "원거래 승인 일자를 입력 하세요.", otx_dt, otx_dt, 8, HorizontalAlignment.Center);
                            break;
                        case ENUM_STEP_INFO.Step2:
                            if (string.IsNullOrEmpty(m_strInData))
                            {
                                this.POS_Input.Text = DateTime.Now.ToString("yyyyMMdd");
                                return;
                            }

                            // Six characters from byte offset 2 are sent, turning yyyyMMdd into
                            // yyMMdd.
                            m_clsDLL.SetData("OTX_DT", ClsString.SubStringB(m_strInData, 2, 6).ToString());
                            NextStepSetData(ENUM_STEP_INFO.Step3, "원거래 승인 번호를 입력 하세요.", "", "", 15, HorizontalAlignment.Center);
                            break;
                        case ENUM_STEP_INFO.Step3:
                            if (string.IsNullOrEmpty(m_strInData))
                            {
                                return;
                            }

                            // Any non-empty number of up to 15 digits is accepted as the original
                            // approval number.
                            m_clsDLL.SetData("AUTH_NO", m_strInData);
                            if (m_eSaleInfo == ENUM_MENU_INFO.CashICCancel)
                            {
                                NextStepSetData(ENUM_STEP_INFO.Step4, "판매 금액", "0 원", "", 12);
                            }
                            else
                            {
                                NextStepSetData(ENUM_STEP_INFO.Step5, "판매 금액", "0 원", "", 12);
                            }
                            break;

                    }
                }

                switch (m_eSaleStep)
                {
                    case ENUM_STEP_INFO.Step4:
                        // The amount goes to both TOT_AMT and ORG_AMT, the keypad is locked with a
                        // limit of 0, and SendTransData adds the codes and sends.
                        if (ClsString.NvlToInt64(m_strInData) <= 0)
                        {
                            return;
                        }

                        m_clsDLL.SetData("TOT_AMT", ClsString.TrimAMT(m_strInData));
                        m_clsDLL.SetData("ORG_AMT", ClsString.TrimAMT(m_strInData));
                        NextStepSetData(ENUM_STEP_INFO.Step0, "카드정보를 조회중입니다", "", "", 0);
                        SendTransData();
                        break;

                    case ENUM_STEP_INFO.Step5:
                        if (ClsString.NvlToInt64(m_strInData) <= 0)
                        {
                            return;
                        }

                        // Also kept in m_clsPayData, because the A16 second leg and the
                        // previous-transaction cancel send the amount again after InitData.
                        m_clsPayData.TOT_AMT = ClsString.TrimAMT(m_strInData);
                        m_clsDLL.SetData("TOT_AMT", m_clsPayData.TOT_AMT);
                        m_clsDLL.SetData("ORG_AMT", m_clsPayData.TOT_AMT);
                        NextStepSetData(ENUM_STEP_INFO.Step6, "할부 개월", "00 개월", "", 2);
                        break;

                    case ENUM_STEP_INFO.Step6:
                        // An empty installment leaves INS_MON unset, which is possible because
                        // BTN_OK_Click lets OK through when the input shows "개月"; otherwise it is
                        // left-padded, so "3" becomes "03".
                        if (string.IsNullOrEmpty(m_strInData) == false)
                        {
                            m_clsPayData.INS_MON = m_strInData.PadLeft(2, '0');
                            m_clsDLL.SetData("INS_MON", m_clsPayData.INS_MON);
                        }
                        NextStepSetData(ENUM_STEP_INFO.Step0, "카드정보를 조회중입니다", "", "", 0);
                        SendTransData();
                        break;
                }
            }
            catch (Exception exception)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, exception.ToString(), "Step_Pay");
            }
        }

        /// <summary>
        /// Cash receipt flows, built the same two-stage way as Step_Pay: cancels first collect the
        /// original date and approval number, then both kinds reach Step4 for the amount and Step5
        /// for the user type.
        /// </summary>
        private void Step_Cash()
        {
            try
            {
                this.POS_Title.Text = m_eSaleInfo.ToEDesc();

                if (m_eSaleInfo == ENUM_MENU_INFO.Cashreceipt)
                {
                    if (m_eSaleStep == ENUM_STEP_INFO.Step1)
                    {
                        NextStepSetData(ENUM_STEP_INFO.Step4, "판매 금액", "0 원", "", 12);
                    }
                }
                else if (m_eSaleInfo == ENUM_MENU_INFO.CashreceiptCancel)
                {
                    switch (m_eSaleStep)
                    {
                        case ENUM_STEP_INFO.Step1:
                            string otx_dt = DateTime.Now.ToString("yyyyMMdd");
                            NextStepSetData(ENUM_STEP_INFO.Step2, "원거래 승인 일자를 입력 하세요.", otx_dt, otx_dt, 8, HorizontalAlignment.Center);
                            break;
                        case ENUM_STEP_INFO.Step2:
                            if (string.IsNullOrEmpty(m_strInData))
                            {
                                this.POS_Input.Text = DateTime.Now.ToString("yyyyMMdd");
                                return;
                            }

                            m_clsDLL.SetData("OTX_DT", ClsString.SubStringB(m_strInData, 2, 6).ToString());
                            NextStepSetData(ENUM_STEP_INFO.Step3, "원거래 승인 번호를 입력 하세요.", "", "", 15, HorizontalAlignment.Center);
                            break;
                        case ENUM_STEP_INFO.Step3:
                            if (string.IsNullOrEmpty(m_strInData))
                            {
                                return;
                            }

                            m_clsDLL.SetData("AUTH_NO", m_strInData);
                            NextStepSetData(ENUM_STEP_INFO.Step4, "판매 금액", "0 원", "", 12);
                            break;

                    }
                }

                switch (m_eSaleStep)
                {
                    case ENUM_STEP_INFO.Step4:
                        if (ClsString.NvlToInt64(m_strInData) <= 0)
                        {
                            return;
                        }

                        m_clsDLL.SetData("TOT_AMT", ClsString.TrimAMT(m_strInData));
                        m_clsDLL.SetData("ORG_AMT", ClsString.TrimAMT(m_strInData));
                        // Step5 takes one digit preset to 0; with a limit of 1 each key replaces
                        // it, so the last key pressed before OK is what is sent.
                        NextStepSetData(ENUM_STEP_INFO.Step5, "사용자 정보 (0 : 개인, 1 : 사업자)", "0", "0", 1, HorizontalAlignment.Center);
                        break;

                    case ENUM_STEP_INFO.Step5:
                        // The digit is sent as typed and kept in CASH_GBN for a later
                        // previous-transaction cancel; CANCEL_CD "1" is set for both approval and
                        // cancel in this flow.
                        m_clsDLL.SetData("CASH_GBN", m_strInData);

                        m_clsPayData.CASH_GBN = m_strInData;
                        m_clsDLL.SetData("CANCEL_CD", "1");
                        NextStepSetData(ENUM_STEP_INFO.Step0, "현금영수증 정보를 조회중입니다.", "", "", 0);
                        SendTransData();
                        break;
                }
            }
            catch (Exception exception)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, exception.ToString(), "Step_Cash");
            }
        }
        #endregion

        #region Send Recv functions
        /// <summary>
        /// Reversal path for a previous A14 sale, used only by BTN_Before_Cancel_Click. It fixes
        /// PROC_CODE A14 with WORK_CODE 0420 instead of mapping from the menu, and unlike
        /// SendTransData it does not add PG_YN. Amount, date and approval number must already be
        /// set by the caller.
        /// </summary>
        private void SendZeroPayCancel(ENUM_MENU_INFO param_enum = ENUM_MENU_INFO.NONE)
        {
            // Returns without sending while isTrans() returns true.
            if (m_clsDLL.isTrans())
            {
                return;
            }

            try
            {
                if (param_enum != ENUM_MENU_INFO.NONE)
                {
                    m_eSaleInfo = param_enum;
                }

                m_clsDLL.SetData("PROC_CODE", "A14");
                m_clsDLL.SetData("WORK_CODE", "0420");

                if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
                {
                    m_clsDLL.SetData("TERM_ID", ClsConfig.m_sPOS_Self_Term_Id);
                }

                // A non-positive result shows the failure here; a positive one leaves the outcome
                // to the WndProc case numbered (int)m_eSaleInfo.
                if(m_clsDLL.TransData(ClsConfig.m_sSock_TLS_YN, m_Handle, ClsConfig.m_sSock_Port, (int)m_eSaleInfo) <= 0)
                {
                    POS_Notice.Text = "결제진행실패";
                    POS_Result.Text = "";
                    POS_Input.Text = "";
                }
            }
            catch (Exception exception)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, exception.ToString(), "SendZeroPayCancel");
            }
        }

        /// <summary>
        /// Adds the PROC_CODE and WORK_CODE pair for the flow to the fields the steps already
        /// stored, then sends. Card flows use A01, union card A02, cash receipt C01 and cash IC
        /// C02; approvals use 0100 and cancels 0420, which PrintResult also reads to mark a cancel
        /// slip. Passing param_enum switches m_eSaleInfo first, as the previous cancel does.
        /// </summary>
        private void SendTransData(ENUM_MENU_INFO param_enum = ENUM_MENU_INFO.NONE)
        {
            // Returns without sending while isTrans() returns true, for example when OK is pressed
            // twice.
            if (m_clsDLL.isTrans())
            {
                return;
            }

            try
            {
                if (param_enum != ENUM_MENU_INFO.NONE)
                {
                    m_eSaleInfo = param_enum;
                }

                switch (m_eSaleInfo)
                {
                    case ENUM_MENU_INFO.Credit:
                        m_clsDLL.SetData("PROC_CODE", "A01");
                        m_clsDLL.SetData("WORK_CODE", "0100");
                        break;
                    case ENUM_MENU_INFO.CreditCancel:
                        m_clsDLL.SetData("PROC_CODE", "A01");
                        m_clsDLL.SetData("WORK_CODE", "0420");
                        break;
                    case ENUM_MENU_INFO.UnionCredit:
                        m_clsDLL.SetData("PROC_CODE", "A02");
                        m_clsDLL.SetData("WORK_CODE", "0100");
                        break;
                    case ENUM_MENU_INFO.UnionCreditCancel:
                        m_clsDLL.SetData("PROC_CODE", "A02");
                        m_clsDLL.SetData("WORK_CODE", "0420");
                        break;
                    case ENUM_MENU_INFO.Cashreceipt:
                        m_clsDLL.SetData("PROC_CODE", "C01");
                        m_clsDLL.SetData("WORK_CODE", "0100");
                        break;
                    case ENUM_MENU_INFO.CashreceiptCancel:
                        m_clsDLL.SetData("PROC_CODE", "C01");
                        m_clsDLL.SetData("WORK_CODE", "0420");
                        break;
                    case ENUM_MENU_INFO.CashIC:
                        m_clsDLL.SetData("PROC_CODE", "C02");
                        m_clsDLL.SetData("WORK_CODE", "0100");
                        break;
                    case ENUM_MENU_INFO.CashICCancel:
                        m_clsDLL.SetData("PROC_CODE", "C02");
                        m_clsDLL.SetData("WORK_CODE", "0420");
                        break;
                }

                // In multi-terminal mode the chosen self-terminal id goes out with the request.
                if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
                {
                    m_clsDLL.SetData("TERM_ID", ClsConfig.m_sPOS_Self_Term_Id);
                }
                // PG_YN is only ever set to Y here; when the box is cleared the field is left as
                // the module holds it.
                if (true == cb_offpg.IsChecked)
                {
                    m_clsDLL.SetData("PG_YN", "Y");
                }

                if (m_clsDLL.TransData(ClsConfig.m_sSock_TLS_YN, m_Handle, ClsConfig.m_sSock_Port, (int)m_eSaleInfo) <= 0)
                {
                    POS_Notice.Text = "결제진행실패";
                    POS_Result.Text = "";
                    POS_Input.Text = "";
                }

            }
            catch (Exception exception)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, exception.ToString(), "SendTransData");
            }

        }

        /// <summary>
        /// Second leg of an A16 sale, started when the first reply has WORK_CODE 4100. USER_DATA,
        /// OTC_NO and TRANS_NO are read before InitData, because InitData wipes them from the module.
        /// </summary>
        private void KakaoPayApproval()
        {
            m_clsPayData.USER_DATA = m_clsDLL.GetData("USER_DATA");
            m_clsPayData.OTC_NO = m_clsDLL.GetData("OTC_NO");
            string sTransNo = m_clsDLL.GetData("TRANS_NO");

            m_clsDLL.InitData();
            // m_eSaleInfo is unchanged and passed below, so this reply comes back through the same
            // WndProc case and RecvTransData runs again for the final result.
            m_clsDLL.SetData("PROC_CODE", "A16");
            m_clsDLL.SetData("WORK_CODE", "0101");
            m_clsDLL.SetData("OTC_NO", m_clsPayData.OTC_NO);
            // Amount and installment come from m_clsPayData, which Steps 5 and 6 of Step_Pay
            // filled.
            m_clsDLL.SetData("TOT_AMT", m_clsPayData.TOT_AMT);
            m_clsDLL.SetData("ORG_AMT", m_clsPayData.TOT_AMT);
            m_clsDLL.SetData("INS_MON", m_clsPayData.INS_MON);
            m_clsDLL.SetData("USER_DATA", m_clsPayData.USER_DATA);
            m_clsDLL.SetData("TRANS_NO", sTransNo);
            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
            {
                m_clsDLL.SetData("TERM_ID", ClsConfig.m_sPOS_Self_Term_Id);
            }
            if (m_clsDLL.TransData(ClsConfig.m_sSock_TLS_YN, m_Handle, ClsConfig.m_sSock_Port, (int)m_eSaleInfo) <= 0)
            {
                POS_Notice.Text = "결제진행실패";
                POS_Result.Text = "";
                POS_Input.Text = "";
            }
        }


        /// <summary>
        /// Handles a reply message for a transaction flow; nResult is that message's wParam. RES_CD
        /// "0000" counts as success and anything else shows the code and message. An A16 reply with
        /// WORK_CODE 4100 is an intermediate answer: it starts the second request and returns
        /// before anything is displayed or stored in PAY_TYPE.
        /// </summary>
        private void RecvTransData(int nResult)
        {
            // The panel's type label copies the title set by the flow or by the previous-cancel
            // button.
            this.POS_TranType.Text=  this.POS_Title.Text;

            m_clsPayData.PROC_CODE = m_clsDLL.GetData("PROC_CODE");
            m_clsPayData.RES_CD = m_clsDLL.GetData("RES_CD");
            m_clsPayData.RES_MSG = m_clsDLL.GetData("RES_MSG");

            m_clsPayData.OTX_DT = m_clsDLL.GetData("OTX_DT");

            if (m_clsPayData.RES_CD == "0000")
            {
                if (m_clsPayData.PROC_CODE == Define.ClsEnum.ENUM_PROC_CD.A16.ToEDesc())
                {
                    if (m_clsDLL.GetData("WORK_CODE") == "4100")
                    {
                        KakaoPayApproval();
                        return;
                    }
                }
                // PAY_TYPE is only set here, so a flow becomes the previous sale only after a
                // successful final reply.
                m_clsPayData.PAY_TYPE = m_eSaleInfo;
                m_clsPayData.TOT_AMT = m_clsDLL.GetData("TOT_AMT");
                this.POS_TranAmount.Text = string.Format("{0} 원", ClsString.MaskMoney(ClsString.NvlToInt64(m_clsPayData.TOT_AMT)));
                this.POS_TranVAT.Text = string.Format("{0} 원", ClsString.MaskMoney(ClsString.NvlToInt64(m_clsDLL.GetData("TAX_AMT"))));
                this.POS_TranService.Text = string.Format("{0} 원", ClsString.MaskMoney(ClsString.NvlToInt64(m_clsDLL.GetData("SVC_AMT"))));

                // OTX_DT is read as six two-character fields after a ClsDate.GetNow_YY prefix:
                // offsets 0, 2 and 4 give the date and 6, 8 and 10 the time.
                this.POS_TranDate.Text= string.Format("{0}{1}-{2}-{3}",  ClsDate.GetNow_YY(), ClsString.SubStringB(m_clsPayData.OTX_DT, 0,2), ClsString.SubStringB(m_clsPayData.OTX_DT, 2, 2), ClsString.SubStringB(m_clsPayData.OTX_DT, 4, 2));
                this.POS_TranTime.Text = string.Format("{0}:{1}:{2}", ClsString.SubStringB(m_clsPayData.OTX_DT, 6, 2), ClsString.SubStringB(m_clsPayData.OTX_DT, 8, 2), ClsString.SubStringB(m_clsPayData.OTX_DT, 10, 2));

                string card_name = m_clsDLL.GetData("CC_NAME");

                m_clsPayData.AUTH_NO = m_clsDLL.GetData("AUTH_NO");
                // With a card name, the name is appended in brackets to both the notice and the
                // approval number.
                if (string.IsNullOrEmpty(card_name))
                {
                    POS_Notice.Text = m_clsPayData.RES_MSG;
                    POS_TranAuthNo.Text = m_clsPayData.AUTH_NO;
                }
                else
                {
                    POS_Notice.Text = string.Format("{0} [{1}]", m_clsPayData.RES_MSG, card_name);
                    POS_TranAuthNo.Text = string.Format("{0}[{1}]", m_clsPayData.AUTH_NO, card_name);
                }

                m_clsPayData.INS_MON = m_clsDLL.GetData("INS_MON");
                // Left-padded to two digits, so "3" shows as "03 개월".
                this.POS_TranInstallment.Text = string.Format("{0} 개월", m_clsPayData.INS_MON.PadLeft(2, '0'));
                POS_Input.Text = this.POS_TranAmount.Text;

                POS_Result.Text = string.Format("승인번호 : {0}", m_clsPayData.AUTH_NO);

                // Printing only happens when IsCAT_INFO is true. An installment over zero on an A
                // code other than A14 prints without asking; otherwise a POS_SelfPrt of "0" asks
                // first, and any other value prints nothing.
                if (ClsConfig.IsCAT_INFO())
                {
                    if (ClsString.NvlToInt32(m_clsPayData.INS_MON) > 0 && m_clsPayData.PROC_CODE.StartsWith("A") && m_clsPayData.PROC_CODE != Define.ClsEnum.ENUM_PROC_CD.A14.ToEDesc())
                    {
                        PrintResult();
                    }
                    else if (ClsConfig.m_sPOS_SelfPrt == "0")
                    {
                        if (ClsMassge.SendPopupYesNo("영수증출력", "영수증을 출력하시겠습니까?", 0) == 1)
                        {
                            PrintResult();
                        }
                    }
                }
            }
            else
            {
                POS_Notice.Text = "처리실패";
                // An empty RES_CD together with nResult -99 gets the fixed R999 text; otherwise
                // the message is prefixed with the bracketed code.
                if (m_clsPayData.RES_CD.Length <= 0 && nResult == -99)
                {
                    m_clsPayData.RES_MSG = string.Format("[{0}]{1}", "R999", "모듈호출오류");
                }
                else
                {
                    m_clsPayData.RES_MSG = string.Format("[{0}]{1}", m_clsPayData.RES_CD, m_clsPayData.RES_MSG);
                    // Messages of 26 characters or more are cut to their first 24 bytes plus
                    // "...", so a 30-character "[code]text" shows 24 bytes and the dots.
                    if (m_clsPayData.RES_MSG.Length >= 26)
                    {
                        m_clsPayData.RES_MSG = string.Format("{0}...", ClsString.SubStringB(m_clsPayData.RES_MSG, 0, 24));
                    }

                }
                POS_Result.Text = m_clsPayData.RES_MSG;
            }
        }

        /// <summary>
        /// Builds one receipt string from the reply fields in m_clsDLL, keeps it in PRINT_MSG, and
        /// sends it with TARGET CAT and PROC_CODE PRT under PrintCommand. It must run before
        /// anything re-initialises the module, since every value comes from the current reply. The
        /// print reply arrives in WndProc's PrintCommand case.
        /// </summary>
        private void PrintResult()
        {
            StringBuilder strXmlData = new StringBuilder();
            bool bCancel = false;

            m_clsPayData.PRINT_MSG.Clear();

            string proc_cd = m_clsDLL.GetData("PROC_CODE");
            string work_code = m_clsDLL.GetData("WORK_CODE");
            string at_type = m_clsDLL.GetData("AT_TYPE");
            string mcht_no = m_clsDLL.GetData("MCHT_NO");
            string tot_amt = m_clsDLL.GetData("TOT_AMT");
            string org_amt = m_clsDLL.GetData("ORG_AMT");
            string duty_amt = m_clsDLL.GetData("DUTY_AMT");
            string svc_amt = m_clsDLL.GetData("SVC_AMT");
            string tax_amt = m_clsDLL.GetData("TAX_AMT");
            string card_bin = m_clsDLL.GetData("CARD_BIN");
            string auth_no = m_clsDLL.GetData("AUTH_NO");
            string ins_mon = m_clsDLL.GetData("INS_MON");
            string tx_type = m_clsDLL.GetData("TX_TYPE");
            string ac_name = m_clsDLL.GetData("AC_NAME");
            string cc_name = m_clsDLL.GetData("CC_NAME");
            string otx_dt = m_clsDLL.GetData("OTX_DT");
            string prt_msg_1 = m_clsDLL.GetData("PRTMSG_1");
            string prt_msg_2 = m_clsDLL.GetData("PRTMSG_2");
            string prt_msg_3 = m_clsDLL.GetData("PRTMSG_3");
            string prt_msg_4 = m_clsDLL.GetData("PRTMSG_4");
            string tx_no = m_clsDLL.GetData("TX_NO");
            string term_id = m_clsDLL.GetData("TERM_ID");
            // Drops the first three characters and prints *** in their place, so a ten-character
            // id shows *** and its last seven.
            if (term_id.Length > 3)
            {
                term_id = term_id.Substring(3);
            }

            // WORK_CODE 0420 marks a cancel slip, changing the title and the bCancel flag passed
            // to PrintAlignMoney.
            if (work_code == "0420")
            {
                bCancel = true;
            }

            // Runs once with i = 0, so the customer-copy footer further down is added on that
            // pass.
            for (int nCount = 1, i = 0; i < nCount; i++)
            {

                strXmlData.Clear();
                // The bracketed tags are passed to the print target as they are; this method only
                // concatenates them with the text lines.
                strXmlData.Append("\n[S]");

                // The top image line is included only if that file exists under m_sDirImgPath.
                string adimg_path = string.Format("{0}ad_top.bmp", ClsConfig.m_sDirImgPath);
                if (File.Exists(adimg_path))
                {
                    strXmlData.Append("\n[I]");
                    strXmlData.Append(adimg_path);
                }

                strXmlData.Append("\n[T]040");

                string title = "";
                // Known PROC_CODE values get a short label followed by a cancel or approve word;
                // any other code falls back to a generic slip title chosen by bCancel.
                if (proc_cd.Equals("A01") || proc_cd.Equals("A02"))
                {
                    title = "신용";
                }
                else if (proc_cd.Equals("A13"))
                {
                    title = "SSG페이";
                }
                else if (proc_cd.Equals("A14"))
                {
                    title = "제로페이";
                }
                else if (proc_cd.Equals("A16"))
                {
                    title = "카카오페이";
                }
                else if (proc_cd.Equals("A18"))
                {
                    title = "L페이";
                }
                else if (proc_cd.Equals("C01"))
                {
                    title = "현금영수증";
                }
                else if (proc_cd.Equals("C02"))
                {
                    title = "현금IC";
                }

                if (string.IsNullOrEmpty(title))
                {
                    if (bCancel)
                    {
                        title = "취소매출전표";
                    }
                    else
                    {
                        title = "승인매출전표";
                    }
                }
                else
                {
                    if (bCancel)
                    {
                        title = string.Format("{0} 취소", title);
                    }
                    else
                    {
                        title = string.Format("{0} 승인", title);
                    }
                }
                strXmlData.Append(ClsString.PrintAlignCenter(title, 42));

                strXmlData.Append("\n[L]01");
                strXmlData.Append("\n[T]008");
                strXmlData.Append(ClsString.PrintAlign(string.Format("TID : ***{0}", term_id), ClsString.PrintAlign("전표NO : ", tx_no, 21), 42));

                strXmlData.Append("\n[T]008");


                // With a two-character prefix and a twelve-character otx_dt, "CCyyMMddHHmmss"
                // becomes "CCyy/MM/dd HH:mm:ss" after the five inserts, each position counting the
                // characters already inserted. The string must reach 16 characters by the last
                // Insert.
                string otx_date = ClsDate.GetNow_YY() + otx_dt;
                otx_date = otx_date.Insert(4, "/");
                otx_date = otx_date.Insert(7, "/");
                otx_date = otx_date.Insert(10, " ");
                otx_date = otx_date.Insert(13, ":");
                otx_date = otx_date.Insert(16, ":");

                strXmlData.Append(ClsString.PrintAlign(otx_date, string.Format("{0}", ClsString.PrintAlign(cc_name, ac_name, 21)), 42));

                strXmlData.Append("\n[T]008");
                string msg = "";
                // AT_TYPE picks a note for the card line; an unknown type leaves it blank.
                if (at_type.Equals("D"))
                {
                    msg = "RENMETO 제출요망";
                }
                else if (at_type.Equals("K"))
                {
                    msg = "전자서명전표";
                }
                else if (at_type.Equals("N"))
                {
                    msg = "은행제출요망";
                }
                else if (at_type.Equals("S") || at_type.Equals("E"))
                {
                    msg = "매입사제출요망";
                }
                else if (at_type.Equals("X"))
                {
                    msg = "은행/카드사 제출불가";
                }

                string ins = "";
                if (!string.IsNullOrEmpty(ins_mon))
                {
                    if (ins_mon == "00")
                    {
                        ins = "일시불";
                    }
                    else
                    {
                        ins = string.Format("{0}개월", ins_mon);
                    }

                    // Any installment value, "00" included, replaces the AT_TYPE note with this
                    // fixed text.
                    msg = "제출불가";
                }

                strXmlData.Append(ClsString.PrintAlign(card_bin, ClsString.PrintAlign(msg, ins, 21), 42));
                strXmlData.Append("\n[T]008");
                strXmlData.Append("------------------------------------------");

                strXmlData.Append("\n[T]024");
                strXmlData.Append(ClsString.PrintAlignMoney("금    액", tot_amt, bCancel, 42));
                strXmlData.Append("\n[T]008");
                strXmlData.Append("------------------------------------------");
                strXmlData.Append("\n[T]024");

                // TX_TYPE codes are turned into short entry-mode labels printed beside the
                // approval number; an unknown code prints no label.
                string type = "";
                if (tx_type.Equals("30"))
                {
                    type = "IC";
                }
                else if (tx_type.Equals("31"))
                {
                    type = "NFC";
                }
                else if (tx_type.Equals("10"))
                {
                    type = "KeyIn";
                }
                else if (tx_type.Equals("20"))
                {
                    type = "Swipe";
                }
                else if (tx_type.Equals("23"))
                {
                    type = "Payon";
                }
                else if (tx_type.Equals("60"))
                {
                    type = "FB(S)";
                }
                else if (tx_type.Equals("61"))
                {
                    type = "FB(K)";
                }
                else if (tx_type.Equals("80"))
                {
                    type = "BarC";
                }
                else if (tx_type.Equals("81") || tx_type.Equals("82") || tx_type.Equals("83") || tx_type.Equals("84") || tx_type.Equals("85"))
                {
                    type = "BarC";
                }
                else if (tx_type.Equals("90"))
                {
                    type = "QR";
                }

                strXmlData.Append(ClsString.PrintAlign(string.Format("승인번호 : {0}", auth_no), type, 42));

                strXmlData.Append("\n[T]008");
                strXmlData.Append("------------------------------------------");

                strXmlData.Append("\n[T]008");
                strXmlData.Append(string.Format("가맹점 명 : {0}", ClsConfig.m_sShop_Name));
                strXmlData.Append("\n[T]008");

                string busi_no = ClsConfig.m_sBusi_No;
                // A ten-character number is grouped 3-3-4, so "1234567890" prints as
                // "123-456-7890"; any other length prints as stored.
                if (busi_no.Length == 10)
                {
                    busi_no = string.Format("{0}-{1}-{2}", busi_no.Substring(0, 3), busi_no.Substring(3, 3), busi_no.Substring(6));
                }
                strXmlData.Append(ClsString.PrintAlign(string.Format("대표자 명 : {0}", ClsConfig.m_sShop_Owner), busi_no, 42));

                strXmlData.Append("\n[T]008");
                strXmlData.Append(string.Format("전화 번호 : {0}", ClsString.ConvertCallNo(ClsConfig.m_sShop_TelNo)));
                strXmlData.Append("\n[T]008");
                strXmlData.Append(string.Format("{0}", ClsConfig.m_sShop_Addr));
                strXmlData.Append("\n[T]008");
                strXmlData.Append("------------------------------------------");
                
                // Up to four extra lines from PRTMSG_1 to PRTMSG_4 are printed, skipping empty
                // ones.
                if (!string.IsNullOrEmpty(prt_msg_1))
                {
                    strXmlData.Append("\n[T]008");
                    strXmlData.Append(prt_msg_1);
                }
                if (!string.IsNullOrEmpty(prt_msg_2))
                {
                    strXmlData.Append("\n[T]008");
                    strXmlData.Append(prt_msg_2);
                }
                if (!string.IsNullOrEmpty(prt_msg_3))
                {
                    strXmlData.Append("\n[T]008");
                    strXmlData.Append(prt_msg_3);
                }
                if (!string.IsNullOrEmpty(prt_msg_4))
                {
                    strXmlData.Append("\n[T]008");
                    strXmlData.Append(prt_msg_4);
                }
                strXmlData.Append("\n[T]008");
                strXmlData.Append("------------------------------------------");

                if (i == 0)
                {
                    strXmlData.Append("\n[T]008");
                    strXmlData.Append("         * 감사합니다 *           (고객용)");
                }

                strXmlData.Append("\n[L]02");
                strXmlData.Append("\n[C]");
                strXmlData.Append("\n[Q]");

                // Stored before sending, so reprint still has the slip if this send fails.
                m_clsPayData.PRINT_MSG.Add(strXmlData.ToString());

                m_clsDLL.SetData("TARGET", "CAT");
                m_clsDLL.SetData("PROC_CODE", "PRT");
                m_clsDLL.SetData("WORK_CODE", "PRTC");
                m_clsDLL.SetByte("PRINT_STRING", strXmlData.ToString());
                // A non-positive result shows a popup and stops; on a positive one, WndProc's
                // PrintCommand case reports a bad RES_CD when the reply arrives.
                if (m_clsDLL.TransData(ClsConfig.m_sSock_TLS_YN, m_Handle, ClsConfig.m_sSock_Port, (int)ENUM_MENU_INFO.PrintCommand) <= 0)
                {
                    ClsMassge.SendPopup("영수증출력", string.Format("영수증출력에 실패하였습니다."), 0);
                    return;
                }
            }

        }

        /// <summary>
        /// Re-sends each stored slip after InitData, so fields left from the sale are not sent with
        /// it. The list is cleared only after every send succeeded, so a failed reprint can be
        /// tried again, while a successful one empties it.
        /// </summary>
        private void BTN_RePrint_Click(object sender, RoutedEventArgs e)
        {
            if (m_clsPayData.PRINT_MSG.Count <= 0)
            {
                ClsMassge.SendPopup("재인쇄", "출력할 정보가 없습니다.", 0);
                return;
            }

            foreach (string strping in m_clsPayData.PRINT_MSG)
            {
                m_clsDLL.InitData();
                m_clsDLL.SetData("TARGET", "CAT");
                m_clsDLL.SetData("PROC_CODE", "PRT");
                m_clsDLL.SetData("WORK_CODE", "PRTC");
                m_clsDLL.SetByte("PRINT_STRING", strping);
                if (m_clsDLL.TransData(ClsConfig.m_sSock_TLS_YN, m_Handle, ClsConfig.m_sSock_Port, (int)ENUM_MENU_INFO.PrintCommand) <= 0)
                {
                    ClsMassge.SendPopup("영수증출력", string.Format("영수증출력에 실패하였습니다."), 0);
                    return;
                }
            }
            m_clsPayData.PRINT_MSG.Clear();
        }

        #endregion

        #region Window Status Button functions

        private void Window_Closed(object sender, EventArgs e)
        {
            // The icon popup is a separate window and would otherwise stay open after this one
            // closes.
            if (null != m_popup)
            {
                m_popup.Close();
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so the module, the handle and the message hook stay alive.
            Hide();
        }

        /// <summary>
        /// Hides this window and shows the icon popup modally, reusing any open window with the
        /// popup's title instead of building a second one. Because ShowDialog blocks, this handler
        /// returns only after the popup is closed or hidden.
        /// </summary>
        private void Mini_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            foreach (Window app_w in Application.Current.Windows)
            {
                if (app_w.Title.Equals("SelfPayApp"))
                {
                    app_w.ShowDialog();
                    return;
                }
            }

            m_popup = new Popup();

            System.Windows.Controls.Image _image = new System.Windows.Controls.Image();
            m_popup.Title = "SelfPayApp";
            _image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/BralaRel;component/Resources/icon.ico", UriKind.RelativeOrAbsolute));
            _image.Width = 128;
            _image.MouseLeftButtonDown += new MouseButtonEventHandler(Image_MouseClick);
            m_popup.Content = _image;
            // The popup sits at the top-left corner of the screen and stays off the taskbar.
            m_popup.WindowStartupLocation = WindowStartupLocation.Manual;
            m_popup.Left = 0;
            m_popup.Top = 0;

            m_popup.ShowInTaskbar = false;

            m_popup.ShowDialog();

        }

        /// <summary>
        /// A double-click hides the popup and reopens this window modally at the popup's position;
        /// a single press drags the popup.
        /// </summary>
        private void Image_MouseClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Image _image = e.Source as System.Windows.Controls.Image;
            if (e.ClickCount == 2)
            {
                Window win = Window.GetWindow(_image);
                win.Hide();

                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = m_popup.Left;
                this.Top = m_popup.Top;

                this.ShowDialog();
                return;
            }
            Window.GetWindow(_image).DragMove();
            e.Handled = true;
        }
        #endregion
        #region Button On Click / Keypad functions

        /// <summary>
        /// Each menu button starts its flow at Step1; pressing one in the middle of another flow
        /// drops that flow's collected data.
        /// </summary>
        private void BTN_Credit_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.Credit);
        }

        private void BTN_Credit_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.CreditCancel);
        }

        private void BTN_UnionCredit_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.UnionCredit);
        }

        private void BTN_UnionCredit_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.UnionCreditCancel);
        }

        private void BTN_Cash_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.Cashreceipt);
        }

        private void BTN_Cash_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.CashreceiptCancel);
        }

        private void BTN_CashIC_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.CashIC);
        }

        private void BTN_CashIC_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Step_Start(ENUM_MENU_INFO.CashICCancel);
        }

        private void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Starting NONE clears module and pay data, then Step_Switch returns the screen to the
            // method choice while the last-sale panel stays filled.
            Step_Start(ENUM_MENU_INFO.NONE);
        }

        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            // OK is ignored with an empty buffer, except on the installment step, where an empty
            // buffer means no installment was typed.
            if (string.IsNullOrEmpty(m_strInData) && POS_Input.Text.IndexOf("개월") < 0)
                return;
            Step_Switch();
        }

        private void BTN_MultiTID_Select_Click(object sender, RoutedEventArgs e)
        {
            SelectTermID();
        }

        /// <summary>
        /// Builds the reversal of the last successful sale from ClsPayData. Each reversible
        /// PAY_TYPE clears the module and sets its cancel-only fields, while cancel flows and NONE
        /// get a popup. The confirm label comes from the stored PROC_CODE for A13, A14, A16 and
        /// A18, and from the cancel menu description otherwise.
        /// </summary>
        private void BTN_Before_Cancel_Click(object sender, RoutedEventArgs e)
        {
            ENUM_MENU_INFO eResend = ENUM_MENU_INFO.NONE;
            switch (m_clsPayData.PAY_TYPE)
            {
                case ENUM_MENU_INFO.Credit:
                    // InitData comes first, so only the fields set here and after confirmation are
                    // sent.
                    m_clsDLL.InitData();
                    eResend = ENUM_MENU_INFO.CreditCancel;
                    m_clsDLL.SetData("INS_MON", m_clsPayData.INS_MON);
                    break;

                case ENUM_MENU_INFO.UnionCredit:
                    m_clsDLL.InitData();
                    eResend = ENUM_MENU_INFO.UnionCreditCancel;
                    m_clsDLL.SetData("INS_MON", m_clsPayData.INS_MON);
                    break;

                case ENUM_MENU_INFO.Cashreceipt:
                    m_clsDLL.InitData();
                    eResend = ENUM_MENU_INFO.CashreceiptCancel;
                    m_clsDLL.SetData("CASH_GBN", m_clsPayData.CASH_GBN);
                    m_clsDLL.SetData("CANCEL_CD", "1");
                    break;

                case ENUM_MENU_INFO.CashIC:
                    m_clsDLL.InitData();
                    eResend = ENUM_MENU_INFO.CashICCancel;
                    break;
                default:
                    ClsMassge.SendPopup("직전취소", "직전승인거래가 없습니다.", 0);
                    return;
            }


            string strType = string.Empty;

            if (m_clsPayData.PROC_CODE == Define.ClsEnum.ENUM_PROC_CD.A13.ToEDesc())
            {
                strType = "SSG페이 취소";
            }
            else if (m_clsPayData.PROC_CODE == Define.ClsEnum.ENUM_PROC_CD.A14.ToEDesc())
            {
                strType = "제로페이 취소";
            }
            else if (m_clsPayData.PROC_CODE == Define.ClsEnum.ENUM_PROC_CD.A16.ToEDesc())
            {
                strType = "카카오페이 취소";
            }
            else if (m_clsPayData.PROC_CODE == Define.ClsEnum.ENUM_PROC_CD.A18.ToEDesc())
            {
                strType = "L페이 취소";
            }
            else
            {
                strType = eResend.ToEDesc();
            }

            // By this point the module has already been cleared, whether or not the operator
            // confirms.
            if (ClsMassge.SendPopupYesNo("직전취소", string.Format("{0} 를 진행 하시겠습니까?", strType), 0) == 1)
            {
                POS_Title.Text = eResend.ToEDesc();
                POS_Notice.Text = "직전취소 거래를 진행중입니다";

                m_clsDLL.SetData("TOT_AMT", m_clsPayData.TOT_AMT);
                m_clsDLL.SetData("ORG_AMT", m_clsPayData.TOT_AMT);
                // Only the first six characters of the stored OTX_DT are sent, the same date-only
                // form the manual cancel steps send.
                m_clsDLL.SetData("OTX_DT", ClsString.SubStringB(m_clsPayData.OTX_DT, 0, 6));
                m_clsDLL.SetData("AUTH_NO", m_clsPayData.AUTH_NO);
                // A14 sales go through SendZeroPayCancel, which keeps the A14 code; all others get
                // the code pair mapped from eResend.
                if (m_clsPayData.PROC_CODE == Define.ClsEnum.ENUM_PROC_CD.A14.ToEDesc())
                {
                    SendZeroPayCancel(eResend);
                }
                else
                {
                    SendTransData(eResend);
                }
            }
            return;
        }
        /// <summary>
        /// Digits are ignored while no flow runs. With a limit of 1 each digit replaces the buffer;
        /// otherwise digits append up to the limit, so with 12 a thirteenth digit is dropped, and
        /// with 0 nothing is accepted.
        /// </summary>
        private void Pin_Input(String param_s_num)
        {
            if (m_eSaleInfo == ENUM_MENU_INFO.NONE)
                return;

            if (m_nInMaxLen == 1)
            {
                m_strInData = param_s_num;
            }
            else if (m_strInData.Length < m_nInMaxLen)
            {
                m_strInData += param_s_num;
            }

            DisPlay_Input();
        }

        /// <summary>
        /// Picks the format from the unit word already in POS_Input, set by NextStepSetData:
        /// amounts redraw as MaskMoney of the parsed buffer plus 원, months as the raw digits plus
        /// 개월, anything else as the raw buffer. An empty buffer restores the zero placeholder.
        /// </summary>
        private void DisPlay_Input()
        {
            if (POS_Input.Text.IndexOf("원") >= 0)
            {
                if (string.IsNullOrEmpty(m_strInData))
                {
                    POS_Input.Text = "0 원";
                    return;
                }
                POS_Input.Text = string.Format("{0} 원", ClsString.MaskMoney(ClsString.NvlToInt64(m_strInData)));
            }
            else if (POS_Input.Text.IndexOf("개월") >= 0)
            {
                if (string.IsNullOrEmpty(m_strInData))
                {
                    POS_Input.Text = "00 개월";
                    return;
                }
                POS_Input.Text = string.Format("{0} 개월", m_strInData);
            }
            else
            {
                POS_Input.Text = m_strInData;
            }
        }
        private void BTN_NUM_0_Click(object sender, RoutedEventArgs e)
        {
            Pin_Input("0");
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

        private void BTN_NUM_00_Click(object sender, RoutedEventArgs e)
        {
            // Two single-digit inputs, each checked against the limit, so at a limit of 1 the
            // result is a single 0.
            Pin_Input("0");
            Pin_Input("0");
        }

        private void BTN_DEL_Click(object sender, RoutedEventArgs e)
        {
            // Clears the whole buffer; DisPlay_Input then shows the placeholder for amount and
            // month steps.
            m_strInData = "";
            DisPlay_Input();
        }

        private void BTN_Back_Click(object sender, RoutedEventArgs e)
        {
            // Removes the last digit only when there is one.
            if (m_strInData.Length > 0)
            {
                m_strInData = m_strInData.Remove(m_strInData.Length - 1, 1);
                DisPlay_Input();
            }
        }
        #endregion

        #region Special key function ...
        private void Window_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click anywhere acts as a press of the minimize button.
            BTN_MINI.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, BTN_MINI));
        }

        /// <summary>
        /// Turns keys into private messages posted to this window instead of acting at once;
        /// WndProc handles them later on the same message loop. Because e.Handled is set for every
        /// key, no key press reaches the focused control.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                // wParam carries the WPF Key value; for example Key.D7 is turned back into 7 in
                // WndProc by subtracting Key.D0.
                ClsWin32Api.PostMessage(m_Handle, POS_KEYPAD_NUM_INPUT, (int)e.Key, 0);
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                ClsWin32Api.PostMessage(m_Handle, POS_KEYPAD_NUM_INPUT_KEYPAD, (int)e.Key, 0);
            }
            else if (e.Key == Key.Enter)
            {
                ClsWin32Api.PostMessage(m_Handle, POS_KEYPAD_OK, (int)e.Key, 0);
            }
            else if (e.Key == Key.Escape)
            {
                ClsWin32Api.PostMessage(m_Handle, POS_KEYPAD_CANCEL, (int)e.Key, 0);
            }
            else if (e.Key == Key.Back)
            {
                ClsWin32Api.PostMessage(m_Handle, POS_KEYPAD_BACK, (int)e.Key, 0);
            }
            else if (e.Key == Key.Delete)
            {
                ClsWin32Api.PostMessage(m_Handle, POS_KEYPAD_DEL, (int)e.Key, 0);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Single entry point for transaction replies, print replies and posted keys. handled
        /// starts true and is reset only in the default branch, so unknown messages continue to
        /// default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;

            switch (uMessage)
            {
                case (int)ENUM_MENU_INFO.Credit:
                case (int)ENUM_MENU_INFO.CreditCancel:
                case (int)ENUM_MENU_INFO.UnionCredit:
                case (int)ENUM_MENU_INFO.UnionCreditCancel:
                case (int)ENUM_MENU_INFO.Cashreceipt:
                case (int)ENUM_MENU_INFO.CashreceiptCancel:
                case (int)ENUM_MENU_INFO.CashIC:
                case (int)ENUM_MENU_INFO.CashICCancel:
                    // wParam is passed on as nResult, where -99 with an empty RES_CD gets the R999
                    // message.
                    RecvTransData((int)wParam);
                    break;

                case (int)ENUM_MENU_INFO.PrintCommand:
                    string strRes = m_clsDLL.GetData("RES_CD");
                    string strResMsg = m_clsDLL.GetData("RES_MSG");

                    // Only a failing print reply produces a popup; a successful print is silent.
                    if (strRes != "0000")
                    {
                        ClsMassge.SendPopup("영수증출력", 
                            string.Format("영수증출력에 실패하였습니다.\r\n[({0}){1}]", strRes, strResMsg), 0);
                    }
                    break;

                case POS_KEYPAD_NUM_INPUT:
                    // The range check drops any wParam outside the digit keys before the offset is
                    // computed.
                    if ((int)wParam >= (int)Key.D0 && (int)wParam <= (int)Key.D9)
                    {
                        int nNum = (int)wParam - (int)Key.D0;
                        Pin_Input(nNum.ToString());
                    }
                    break;
                case POS_KEYPAD_NUM_INPUT_KEYPAD:
                    if ((int)wParam >= (int)Key.NumPad0 && (int)wParam <= (int)Key.NumPad9)
                    {
                        int nNum = (int)wParam - (int)Key.NumPad0;
                        Pin_Input(nNum.ToString());
                    }
                    break;
                case POS_KEYPAD_OK:
                    // Raising Click runs the same handler as the on-screen button, including its
                    // empty-input check.
                    BTN_OK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, BTN_OK));
                    break;
                case POS_KEYPAD_CANCEL:
                    BTN_Cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, BTN_Cancel));
                    break;
                case POS_KEYPAD_BACK:
                    BTN_Back.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, BTN_Back));
                    break;
                case POS_KEYPAD_DEL:
                    BTN_DEL.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, BTN_DEL));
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
