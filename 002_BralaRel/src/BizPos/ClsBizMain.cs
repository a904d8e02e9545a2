/*
 * Runs one POS payment or inquiry request from start to finish. The constructor copies the
 * received JSON into the shared payment data (the same object as App.g_clsPayData) and checks the
 * request with ClsBizReject.CheckBizMain. ServiceMain then picks a Biz_Send_* handler by PROC_CODE
 * and WORK_CODE. Most handlers post a window message through ClsMassge to drive the reader, PIN
 * pad or sign pad, then read ResCd from the payment data. Depending on that code they pass the
 * work to ClsBizCard, ClsBizBarcode, ClsBizCash or ClsBizPGToken, call the VAN through ClsBizVAN,
 * or reply directly. Replies built here go through Biz_Res_Send_Data, which sends the JSON, resets
 * the reader, clears the global payment and sign-pad data and releases the session captured at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Server;
using BralaRel.Spec;
using static BralaRel.Define.ClsEnum;

namespace BralaRel.BizPos
{
    /// <summary>
    /// Constructing an instance runs the whole request inside the constructor, so callers only need
    /// `new ClsBizMain(socket)`. The handlers below share state through the fields, not through
    /// return values.
    /// </summary>
    public class ClsBizMain
    {
        #region Biz_main

        /// <summary>
        /// json응답 전문의 공통적인 정보
        /// </summary>
        public ClsPayData m_clsPayData;

        /// <summary>
        /// 서버정보
        /// </summary>
        public ClsClientSocket m_clsClientSocket;

        /// <summary>
        /// 수신된 JSON결과
        /// </summary>
        public ClsRecvJson m_clsRecvJson;


        /// <summary>
        /// 보내는 전문 데이터
        /// </summary>
        public ClsSendJson m_clsSendJson;

        /// <summary>
        /// Set from the request in ServiceMain. Biz_Fali_IC_Insert can overwrite it with A01 before
        /// it retries the IC flow, and the VAN calls read it when they are made.
        /// </summary>
        public ENUM_PROC_CD m_ePROC_CODE;
        /// <summary>
        /// Set from the request in ServiceMain and read by the handlers to choose sub-flows such as
        /// approve, search, cancel, save and use.
        /// </summary>
        public ENUM_WORK_CD m_eWORK_CODE;

        /// <summary>
        /// CONN_ID of the session this request entered; ExitMain releases only that session.
        /// </summary>
        private string m_sConnID = App.g_clsPosConnData.GetMainConnID();

        #endregion

        #region 1. 생성자, 소멸자
        /// <summary>
        /// The order matters here: the payment data must be filled before the reject check and the
        /// dispatch, because both read TermId, the serial setup and the send JSON that
        /// CloneJsonPayData prepares.
        /// </summary>
        public ClsBizMain(ClsClientSocket p_cls)
        {
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.POS_MAIN, "결제 서비스 생성");

            try
            {
                // The receive and send JSON objects are taken from the socket itself, so anything
                // written to m_clsSendJson is what ClientSendData later transmits.
                m_clsClientSocket = p_cls;
                m_clsRecvJson = p_cls.m_clsRecvJson;
                m_clsSendJson = p_cls.m_clsSendJson;

                // Must run before the serial loop and ServiceMain. It resets the global payment
                // data and initialises the IC serial port for this request.
                CloneJsonPayData();

                // Points every registered serial port back to this instance, so reader callbacks
                // reach the request that is currently running.
                foreach (var k in App.g_dicSerial)
                {
                    k.Value.m_clsBizMain = this;
                }

                #region ▶ 다국어 지원
                // An empty POS_LANG leaves the current culture unchanged. Any non-empty value
                // other than exactly "en-US" loads ko-KR, so "en-GB" also gets Korean.
                if (!String.IsNullOrEmpty(m_clsRecvJson.POS_LANG))
                {
                    if (m_clsRecvJson.POS_LANG == "en-US")
                    {                        
                        ClsConfig.LoadLangCulture("en-US");
                    }
                    else
                    {
                        ClsConfig.LoadLangCulture("ko-KR");
                    }                    
                }
                #endregion

                // When CheckBizMain returns false, nothing is dispatched and no reply is sent from
                // this class.
                if (ClsBizReject.CheckBizMain(this) == true)
                {
                    ServiceMain();
                }
            }
            catch (Exception ee)
            {
                // Any exception in setup or in a handler is logged at toast level and answered
                // with R999, through the error path that also resets the serial port and releases
                // the session.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.POS_MAIN, ee.ToString());
                Biz_Res_Send_Error("R999", m_clsPayData.Cls_Res_Serial);
            }
        }

        ~ClsBizMain()
        {
        }
        #endregion

        #region 2. Json데이터 => m_clsPayData 클래스에 저장한다.
        /// <summary>
        /// Copies the request fields into the shared payment object. In a few cases it rewrites
        /// request fields first, and at the end it stamps the terminal and connection IDs on the
        /// send JSON.
        /// </summary>
        private void CloneJsonPayData()
        {
            /// 결제 공통변수 - INIT
            m_clsPayData = App.g_clsPayData;
            // m_clsPayData is the global App.g_clsPayData, so Init here clears whatever a previous
            // request left behind.
            m_clsPayData.Init();

            m_clsPayData.Pop_Screen = ClsFunc.GetWindowScreen(m_clsRecvJson.SCREEN_FLAG);

            // Only a CANCEL work code sets TrType to "1". Other work codes keep the value set by
            // Init, unless a handler changes it later.
            if (m_clsRecvJson.WORK_CODE == ClsString.ToEDesc(ENUM_WORK_CD.CANCEL))
            {
                m_clsPayData.TrType = "1";
            }

            // In multi-terminal mode the terminal ID comes from the request. Otherwise the
            // configured terminal ID overwrites the request's, except for D01, which keeps the
            // request TERM_ID and leaves TermId as Init set it.
            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN) == true)
            {
                m_clsPayData.TermId = m_clsRecvJson.TERM_ID;
            }
            else
            {
                if (m_clsRecvJson.PROC_CODE != ClsString.ToEDesc(ENUM_PROC_CD.D01))
                {
                    m_clsRecvJson.TERM_ID = ClsConfig.m_sTerm_Id;
                    m_clsPayData.TermId = ClsConfig.m_sTerm_Id;
                }
            }
            // Tags later log lines with the terminal chosen above.
            ClsLog.SetTermID(m_clsPayData.TermId);

            // A C01 request with CASH_GBN "S" (either case) has CASH_GBN, TX_TYPE and ENC_DATA
            // replaced with fixed values. This must happen before the copies below, which read
            // those fields. Biz_Send_Cash_Insert compares TRACK2 with the same ENC_DATA literal,
            // so this case does not get INPUT_Type "02".
            if (m_clsRecvJson.PROC_CODE == ClsString.ToEDesc(ENUM_PROC_CD.C01) && m_clsRecvJson.CASH_GBN.ToUpper() == "S")
            {
                m_clsRecvJson.CASH_GBN = "0";
                m_clsRecvJson.TX_TYPE = "10";
                m_clsRecvJson.ENC_DATA = "0100001234";
            }

            // The amount is normalised by ClsString.TrimAMT before Biz_Send_Sign compares it with
            // the no-CVM limit.
            m_clsPayData.TOTAmt = ClsString.TrimAMT(m_clsRecvJson.TOT_AMT);
            m_clsPayData.InsMon = m_clsRecvJson.INS_MON;           
            m_clsPayData.SignData = m_clsRecvJson.SIGN_REQ_DATA;

            m_clsPayData.CashType = m_clsRecvJson.CASH_GBN;
            m_clsPayData.ReaderCtrl = m_clsRecvJson.READER_MOTION;
            m_clsPayData.MST_YN = m_clsRecvJson.MST_YN.ToUpper();
            m_clsPayData.PopTitle = m_clsRecvJson.POP_TITLE;
            m_clsPayData.PopMsg = m_clsRecvJson.POP_MSG;
            m_clsPayData.Hidden = ClsString.NvlToBool(m_clsRecvJson.FORM_HIDE_YN);
            m_clsPayData.FB_Hidden = ClsString.NvlToBool(m_clsRecvJson.FORM_FB_HIDE_YN);
            m_clsPayData.Pos_TX_Type = m_clsRecvJson.TX_TYPE;
            m_clsPayData.Pos_Win_Handle = m_clsRecvJson.POS_WIN_HANDLE;

            #region 리더기 바코드 사용여부 체크
            // Only an explicit "N" (either case) turns reader barcode off. Any other value keeps
            // the default from Init.
            if (m_clsRecvJson.READER_BARCODE_YN.ToUpper() == "N")
                m_clsPayData.Reader_Barcode_Use = false;
            #endregion

            // The port named in the request takes priority over the configured reader port for
            // this request's IC serial setup.
            if (!String.IsNullOrEmpty(m_clsRecvJson.READER_PORT))
            {
                App.g_clsSerial_IC.Init(TYPE_SPEC.IC, m_clsRecvJson.READER_PORT);                
            }
            else
            {
                App.g_clsSerial_IC.Init(TYPE_SPEC.IC, ClsConfig.m_sReader_Port);
            }

            // false skips the socket rebuild. Only TERM_ID and CONN_ID are stamped on the send
            // JSON the socket already prepared.
            InitSendJson(ref m_clsSendJson, false);
        }

        /// <summary>
        /// With param_b_init true, the socket rebuilds the send JSON from the received JSON, which
        /// discards fields written by an earlier step (Biz_Send_MPMQR uses this between its two VAN
        /// steps). The terminal and connection IDs are set again in both cases.
        /// </summary>
        public void InitSendJson(ref ClsSendJson p_cls_SendJson, bool param_b_init = true)
        {
            if (param_b_init == true)
            {
                m_clsClientSocket.InitSendJson(m_clsRecvJson, ref p_cls_SendJson);
            }        

            p_cls_SendJson.TERM_ID = m_clsPayData.TermId;
            p_cls_SendJson.CONN_ID = App.g_clsPosConnData.GetMainConnID();
        }
        #endregion

        #region 3. 각 POS에서 올라온 결제요청 전문에 따른 서비스를 실행한다.

        /// <summary>
        /// 각 업무프로세서를 실행한다.
        /// </summary>
        private void ServiceMain()
        {
            // A description that matches no enum value becomes NONE, which falls to the default
            // case and is answered with R107.
            m_ePROC_CODE = ClsString.GetValueFromDescription(m_clsRecvJson.PROC_CODE, ENUM_PROC_CD.NONE);
            m_eWORK_CODE = ClsString.GetValueFromDescription(m_clsRecvJson.WORK_CODE, ENUM_WORK_CD.NONE);

            // The reply reader is the NFC serial only when READER_NO equals the NFC port's spec
            // description. Any other value, including empty, uses the IC serial.
            if(m_clsRecvJson.READER_NO == ClsString.ToEDesc(App.g_clsSerial_NFC.m_nSpec_Type))
            {
                m_clsPayData.Cls_Res_Serial = App.g_clsSerial_NFC;
            }
            else
            {
                m_clsPayData.Cls_Res_Serial = App.g_clsSerial_IC;
            }            

            // A CANCEL with TX_CANCEL_FLAG "4" skips the PROC_CODE switch entirely and cancels by
            // transaction number.
            if(m_eWORK_CODE == ENUM_WORK_CD.CANCEL && m_clsRecvJson.TX_CANCEL_FLAG == "4")
            {
                Biz_Send_Cancel_TRANS_NO(m_clsPayData);
            }
            else
            {
                switch (m_ePROC_CODE)
                {
                    // Shop information download goes to the VAN and also updates local
                    // configuration.
                    case ENUM_PROC_CD.D01: Biz_Send_ShopInfoDL(m_clsPayData); break;
                    // F01 is passed straight to the dongle command helper, with the reply serial
                    // and POS as the requester.
                    case ENUM_PROC_CD.F01: ClsBizDongle.Dongle_CMD_A1(m_clsPayData.Cls_Res_Serial, ENUM_REQ_INFO.POS); break;
                    case ENUM_PROC_CD.F02: Biz_Send_IC_KeyDown(m_clsPayData); break;
                    case ENUM_PROC_CD.F03: Biz_Send_Mcht_Info(m_clsPayData); break;
                    case ENUM_PROC_CD.F04: Biz_Send_MT_Mcht_Info(m_clsPayData); break;                    
                    case ENUM_PROC_CD.A01:
                    case ENUM_PROC_CD.A02:
                        // The checks are tried in order: token request (A01 only), then barcode or
                        // QR TX_TYPE, then MPad key-in, then Redis OTC (A01 only), and finally the
                        // card IC flow. For example, an A02 with a barcode TX_TYPE goes to
                        // ClsBizBarcode even if Check_Redis_OTC would pass.
                        if (m_ePROC_CODE == ENUM_PROC_CD.A01 && m_eWORK_CODE == ENUM_WORK_CD.REQ_TOKEN) Biz_Send_PGToken(m_clsPayData);
                        else if (m_clsRecvJson.TX_TYPE == ClsString.ToEDesc(ENUM_POSIN_TX_TYPE.BARCODE) || m_clsRecvJson.TX_TYPE == ClsString.ToEDesc(ENUM_POSIN_TX_TYPE.BC_QR))
                        {
                            // The barcode flow reads the code from TRACK2, and INPUT_Type "02" is
                            // set on that path.
                            m_clsPayData.TRACK2 = m_clsRecvJson.OTC_NO;
                            m_clsPayData.INPUT_Type = "02";
                            new ClsBizBarcode(this, m_clsPayData);
                        }
                        else if (m_clsRecvJson.TX_TYPE == ClsString.ToEDesc(ENUM_POSIN_TX_TYPE.MPad_KEY_IN)) Biz_Send_MPad_Keyin(m_clsPayData);
                        else if (m_ePROC_CODE == ENUM_PROC_CD.A01 && ClsDefine.Check_Redis_OTC(m_eWORK_CODE, m_clsRecvJson.RESERVED_1)) Biz_Send_Redis_OTC(m_clsPayData);
                        else Biz_Send_IC_Insert(m_clsPayData);
                        break;
                    // These codes always take the barcode flow with OTC_NO as TRACK2, whatever
                    // TX_TYPE holds.
                    case ENUM_PROC_CD.A13:
                    case ENUM_PROC_CD.A14:
                    case ENUM_PROC_CD.A16:
                    case ENUM_PROC_CD.A18:
                        m_clsPayData.TRACK2 = m_clsRecvJson.OTC_NO;
                        m_clsPayData.INPUT_Type = "02";
                        new ClsBizBarcode(this, m_clsPayData);
                        break;                    
                    case ENUM_PROC_CD.A17: Biz_Send_MPMQR(m_clsPayData); break;
                    case ENUM_PROC_CD.C01:
                    case ENUM_PROC_CD.C02:
                        // Cash requests drop the reply serial, so replies sent by
                        // Biz_Send_Cash_Insert carry no READER_INFO and skip the reader reset in
                        // Biz_Res_Send_Data.
                        m_clsPayData.Cls_Res_Serial = null;
                        Biz_Send_Cash_Insert(m_ePROC_CODE, m_clsPayData);
                        break;
                    case ENUM_PROC_CD.C06: Biz_Send_Inq_Check(m_clsPayData); break;
                    case ENUM_PROC_CD.M01:
                    case ENUM_PROC_CD.M02:
                        // An M01 whose MP_GBN starts with "N" takes the L.Point flow. Every other
                        // M01, and every M02, takes the MS flow.
                        if (m_ePROC_CODE == ENUM_PROC_CD.M01 && m_clsRecvJson.MP_GBN.StartsWith("N")) Biz_Send_LPoint_Insert(m_clsPayData);
                        else Biz_Send_MS_Insert(m_clsPayData);
                        break;
                    case ENUM_PROC_CD.R01: Biz_Send_Inq_CardNo(m_clsPayData); break;
                    // R02 and R03 are passed straight to the dongle helpers with the reply serial
                    // and payment data.
                    case ENUM_PROC_CD.R02: ClsBizDongle.Dongle_CMD_4A(m_clsPayData.Cls_Res_Serial, m_clsPayData, false); break;
                    case ENUM_PROC_CD.R03: ClsBizDongle.Dongle_CMD_8A(m_clsPayData.Cls_Res_Serial, m_clsPayData); break;
                    case ENUM_PROC_CD.R04: Biz_Send_Inq_MaskCardNo(m_clsPayData); break;
                    case ENUM_PROC_CD.R05: Biz_Send_Inq_RFUID(m_clsPayData); break;
                    case ENUM_PROC_CD.R06: Biz_Send_Inq_QRBarcode(m_clsPayData); break;
                    case ENUM_PROC_CD.T01: Biz_Send_Inq_Deamon(m_eWORK_CODE, m_clsPayData); break;
                    // The sign-pad request is forwarded as a copy message, and the reply is
                    // whatever the send JSON then holds, sent without reader information.
                    case ENUM_PROC_CD.T03:
                    case ENUM_PROC_CD.T04:
                        ClsMassge.SendCopyPosSignPad(ClsString.ToEDesc(m_ePROC_CODE), App.g_clsBizSignPadData, m_clsRecvJson, m_clsSendJson);
                        Biz_Res_Send_Data();
                        break;
                    // Also reached when PROC_CODE matched no enum value and became NONE.
                    default: Biz_Res_Send_Error("R107"); break;
                }
            }
        }
        #endregion

        #region 3-3. 결제 서비스 실행 - IC칩 / MSR / NFC / 핀패드 IC
        /// <summary>
        /// Returns true when the work code needs no PIN or sign step, or when Biz_Send_Sign
        /// succeeds. It returns false only when the sign pad reports a failure.
        /// </summary>
        public bool Biz_MainSign()
        {
            if (ClsDefine.CheckPinAndSign(m_eWORK_CODE) == false)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "SIGN 처리 대상아님");
                return true;
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "SIGN 처리");

            if (Biz_Send_Sign(m_clsPayData) == false)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region 3-4. 결제 서비스 실행 - 그 외 PG인증 등등.
        /// <summary>
        /// Redis OTC payments send the OTC number unencrypted as key-in track data and go to the
        /// VAN only after the sign step passes.
        /// </summary>
        public void Biz_Send_Redis_OTC(ClsPayData p_cls_PayData)
        {
            p_cls_PayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
            p_cls_PayData.TRACK2 = m_clsRecvJson.OTC_NO;
            p_cls_PayData.TRACK2_CRYPT = false;

            if (Biz_MainSign() == true)
            {
                Biz_SendVAN(m_clsPayData.Cls_Res_Serial);
            }
            else
            {
                // A sign failure is reported with the ResCd and ResMsg the sign pad left in the
                // payment data.
                Biz_Res_Send_Error(m_clsPayData, m_clsPayData.Cls_Res_Serial);
            }            
        }

        /// <summary>
        /// Runs the MPad key-in screen, then hands a successful result to ClsBizCard. ServiceMain
        /// passes m_clsPayData as the argument, so checking m_clsPayData.ResCd reads the same
        /// object.
        /// </summary>
        public void Biz_Send_MPad_Keyin(ClsPayData p_cls_PayData)
        {
            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_MPAD_KEYIN);

            if (m_clsPayData.ResCd == "00")
            {
                new ClsBizCard(this, p_cls_PayData);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        /// <summary>
        /// Turns off barcode, multi-card, RF and sign-pad payment before the IC insert message, so
        /// only a chip read can supply the token. The amount is forced to "0" on the shared payment
        /// data.
        /// </summary>
        public void Biz_Send_PGToken(ClsPayData p_cls_PayData)
        {
            p_cls_PayData.Barcode_Use = false;
            p_cls_PayData.IC_MultiCard = false;
            p_cls_PayData.IC_RF = false;
            p_cls_PayData.SignPAD_pay = false;

            m_clsPayData.TOTAmt = "0";

            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_INSERT);

            // R203 and R214 are answered without a serial, so they carry no READER_INFO and skip
            // the reader reset. The IC insert and mask-card flows follow the same rule.
            if (p_cls_PayData.ResCd == "R203" || p_cls_PayData.ResCd == "R214")
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg);
            }
            else
            {
                new ClsBizPGToken(this, p_cls_PayData);
            }
        }

        /// <summary>
        /// Handles QR payments under A17. APPROVE first runs a QRSCH query at the VAN. SEARCH and
        /// every other work code run a single VAN call with the request's own work code. All
        /// replies here are sent without reader information.
        /// </summary>
        public void Biz_Send_MPMQR(ClsPayData p_cls_PayData)
        {
            #region MPMQR - Single
            p_cls_PayData.TX_Type = ENUM_TX_TYPE.BC_QR;
            p_cls_PayData.TRACK2_CRYPT = false;

            if (m_eWORK_CODE == ENUM_WORK_CD.APPROVE)
            {
                p_cls_PayData.TimeOut = 60;       // QR결제는 시간체크를 위해 60초 설정

                ClsBizVAN l_cls = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
                // A false return from BizSendVAN means the VAN exchange itself failed and is
                // reported as R205. A VAN response code other than "0000" is not treated as an
                // error here.
                if (l_cls.BizSendVAN(ENUM_PROC_CD.A17, ENUM_WORK_CD.QRSCH, App.g_clsSerial_IC, p_cls_PayData) == false)
                {
                    Biz_Res_Send_Error("R205");
                    return;
                }

                // Only a "0000" QRSCH result goes on to the QR screen. Any other code skips the
                // block and Biz_Res_Send_Data sends the QRSCH response as it is.
                if (m_clsSendJson.RES_CD == "0000")
                {
                    p_cls_PayData.p_cls_bizMain = this;

                    // USER_DATA, RESERVED and AC_CODE from the QRSCH response are kept in the
                    // payment data before the send JSON is rebuilt, because the rebuild discards
                    // them from m_clsSendJson.
                    m_clsPayData.USER_DATA = m_clsSendJson.USER_DATA;
                    m_clsPayData.RESERVED = m_clsSendJson.RESERVED;
                    m_clsPayData.Etc_Info = m_clsSendJson.AC_CODE;

                    InitSendJson(ref m_clsSendJson);

                    ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_MQR_INSERT);

                    // The QR screen's result replaces the QRSCH result. A non-"00" code is
                    // reported with the screen's own message.
                    if (p_cls_PayData.ResCd != "00")
                    {
                        Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
                        return;
                    }
                }

                Biz_Res_Send_Data();
            }
            else if (m_eWORK_CODE == ENUM_WORK_CD.SEARCH)
            {
                // For a search, the request's USER_DATA goes into the payment data before the VAN
                // call.
                m_clsPayData.USER_DATA = m_clsRecvJson.USER_DATA;

                ClsBizVAN l_cls = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
                if (l_cls.BizSendVAN(ENUM_PROC_CD.A17, m_eWORK_CODE, App.g_clsSerial_IC, p_cls_PayData) == false)
                {
                    Biz_Res_Send_Error("R205");
                    return;
                }

                Biz_Res_Send_Data();
            }
            else
            {
                ClsBizVAN l_cls = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
                if (l_cls.BizSendVAN(ENUM_PROC_CD.A17, m_eWORK_CODE, App.g_clsSerial_IC, p_cls_PayData) == false)
                {
                    Biz_Res_Send_Error("R205");
                    return;
                }

                Biz_Res_Send_Data();
            }
            #endregion
        }

        /// <summary>
        /// The VAN is called with null payment data. The reply sent back to the POS is the VAN
        /// response in m_clsSendJson, whether or not it succeeded.
        /// </summary>
        public void Biz_Send_ShopInfoDL(ClsPayData p_cls_PayData)
        {
            ClsBizVAN l_cls = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
            if (l_cls.BizSendVAN(ENUM_PROC_CD.D01, ENUM_WORK_CD.APPROVE, App.g_clsSerial_IC, null) == false)
            {
                Biz_Res_Send_Error("R205");
                return;
            }

            ClsMchtData clsMchtData = new ClsMchtData();
            clsMchtData.RES_CD      = m_clsSendJson.RES_CD;
            clsMchtData.RES_MSG     = m_clsSendJson.RES_MSG;
            clsMchtData.TERM_ID     = m_clsSendJson.TERM_ID;
            clsMchtData.TAX_NO      = m_clsSendJson.TAX_NO;

            // Configuration, and in multi-terminal mode the shop XML, are written only for a
            // "0000" result, so a failed download leaves the saved merchant data unchanged.
            if (clsMchtData.RES_CD == "0000")
            {
                clsMchtData.RESULT      = "정상";
                clsMchtData.MCHT_NAME   = m_clsSendJson.MCHT_NAME;
                clsMchtData.ONER_NAME   = m_clsSendJson.ONER_NAME;
                clsMchtData.MCHT_TEL_NO = m_clsSendJson.MCHT_TEL_NO;
                clsMchtData.MCHT_ADDR   = m_clsSendJson.MCHT_ADDR;
                clsMchtData.CALL_TEL_NO = m_clsSendJson.CALL_TEL_NO;
                clsMchtData.OTX_DT      = m_clsSendJson.OTX_DT;
                clsMchtData.POS_ID      = m_clsSendJson.POS_ID;

                ClsConfig.WriteConfig(clsMchtData, true);

                //멀티단말기 사용
                if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN) == true)
                {
                    clsMchtData.POS_ID = m_clsSendJson.POS_ID;
                    ClsShopXML.WriteXML(clsMchtData);
                }
            }
            else
            {
                clsMchtData.RESULT = "실패";
            }

            Biz_Res_Send_Data();
        }

        /// <summary>
        /// Answers from local data without calling the VAN. The result starts as "0000" and is
        /// changed to R109 when multi-terminal mode has no saved record for the request's TERM_ID.
        /// </summary>
        public void Biz_Send_Mcht_Info(ClsPayData p_cls_PayData)
        {
            // SUCC CODE
            m_clsSendJson.SetResData("0000");

            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN) == true)
            {
                ClsMchtData clsMchtData = ClsShopXML.GetSuccData(m_clsRecvJson.TERM_ID);

                if (clsMchtData != null)
                {
                    m_clsSendJson.TERM_ID       = clsMchtData.TERM_ID;
                    m_clsSendJson.TAX_NO        = clsMchtData.TAX_NO;
                    m_clsSendJson.MCHT_NAME     = clsMchtData.MCHT_NAME;
                    m_clsSendJson.ONER_NAME     = clsMchtData.ONER_NAME;
                    m_clsSendJson.MCHT_ADDR     = clsMchtData.MCHT_ADDR;
                    m_clsSendJson.CALL_TEL_NO   = clsMchtData.CALL_TEL_NO;
                    m_clsSendJson.MCHT_TEL_NO   = clsMchtData.MCHT_TEL_NO;
                }
                else
                {
                    // 해당 TID의 로컬 정보가 없는 경우 가맹점 인증을 해야한다.
                    m_clsSendJson.SetResData("R109");                    
                }
            }
            else
            {
                // In single-terminal mode the configured shop values are returned. No check is
                // made here that a download ever happened.
                m_clsSendJson.TERM_ID       = ClsConfig.m_sTerm_Id;                
                m_clsSendJson.TAX_NO        = ClsConfig.m_sBusi_No;
                m_clsSendJson.MCHT_NAME     = ClsConfig.m_sShop_Name;
                m_clsSendJson.ONER_NAME     = ClsConfig.m_sShop_Owner;
                m_clsSendJson.MCHT_ADDR     = ClsConfig.m_sShop_Addr;
                m_clsSendJson.CALL_TEL_NO   = ClsConfig.m_sShop_CallNo;
                m_clsSendJson.MCHT_TEL_NO   = ClsConfig.m_sShop_TelNo;
            }

            Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
        }

        /// <summary>
        /// Returns every locally known merchant as a list and answers R210 when the list ends up
        /// empty.
        /// </summary>
        public void Biz_Send_MT_Mcht_Info(ClsPayData p_cls_PayData)
        {
            // SUCC CODE
            m_clsSendJson.SetResData("0000");
            m_clsSendJson.MCHT_INFO = new System.Collections.Generic.List<ClsMchtInfo>();

            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN) == true)
            {
                try
                {
                    DataSet ds = ClsShopXML.ReadXML();
                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                // Only rows of the first XML table whose RESULT column is "정상" are
                                // added. For example, three rows with one "정상" give one entry and
                                // a "0000" result.
                                foreach (DataRow dtRow in ds.Tables[0].Rows)
                                {
                                    if (dtRow["RESULT"].ToString() == "정상")
                                    {
                                        ClsMchtInfo tMchtInfo = new ClsMchtInfo();

                                        tMchtInfo.TERM_ID     = dtRow["TERM_ID"].ToString();
                                        tMchtInfo.TAX_NO      = dtRow["TAX_NO"].ToString();
                                        tMchtInfo.OTX_DT      = dtRow["OTX_DT"].ToString();
                                        tMchtInfo.ONER_NAME   = dtRow["ONER_NAME"].ToString();
                                        tMchtInfo.MCHT_NAME   = dtRow["MCHT_NAME"].ToString();
                                        tMchtInfo.MCHT_ADDR   = dtRow["MCHT_ADDR"].ToString();
                                        tMchtInfo.MCHT_TEL_NO = dtRow["MCHT_TEL_NO"].ToString();

                                        m_clsSendJson.MCHT_INFO.Add(tMchtInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.POS_MAIN, ee.ToString());
                }
            }
            else
            {
                // In single-terminal mode an empty stored shop date means no merchant entry, which
                // leads to R210.
                if(String.IsNullOrEmpty(ClsConfig.m_sShop_Date) == false)
                { 
                    ClsMchtInfo tMchtInfo = new ClsMchtInfo();

                    tMchtInfo.TERM_ID     = ClsConfig.m_sTerm_Id;
                    tMchtInfo.TAX_NO      = ClsConfig.m_sBusi_No;
                    tMchtInfo.OTX_DT      = ClsConfig.m_sShop_Date;
                    tMchtInfo.ONER_NAME   = ClsConfig.m_sShop_Owner;
                    tMchtInfo.MCHT_NAME   = ClsConfig.m_sShop_Name;
                    tMchtInfo.MCHT_ADDR   = ClsConfig.m_sShop_Addr;
                    tMchtInfo.MCHT_TEL_NO = ClsConfig.m_sShop_TelNo;

                    m_clsSendJson.MCHT_INFO.Add(tMchtInfo);
                }
            }

            if(m_clsSendJson.MCHT_INFO.Count <= 0)
            {
                m_clsSendJson.SetResData("R210");
            }
            Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
        }

        /// <summary>
        /// APPROVE sends the IC init message with argument 2 and replies with the reader's result.
        /// Any other work code clears END_INIT on the reply serial and replies "0000" without
        /// touching the reader.
        /// </summary>
        public void Biz_Send_Inq_Deamon(ENUM_WORK_CD param_enum_work, ClsPayData p_cls_PayData)
        {
            if(param_enum_work == ENUM_WORK_CD.APPROVE)
            {
                ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_INIT, 2);

                // R203 and R214 are sent without a serial, like the other reader-open failures in
                // this class.
                if (p_cls_PayData.ResCd == "R203" || p_cls_PayData.ResCd == "R214")
                {
                    Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg);
                }
                else if (p_cls_PayData.ResCd == "00")
                {
                    m_clsSendJson.SetResData("0000");
                    Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
                }
                else
                {
                    Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
                }
            }
            else
            { 
                p_cls_PayData.Cls_Res_Serial.END_INIT = false;

                // SUCC CODE
                m_clsSendJson.SetResData("0000");
                Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
            }            
        }
       
        /// <summary>
        /// Builds the check data as fixed-width fields: CHK_NO left-aligned to 16 characters,
        /// CHK_DATE and CHK_ACC to 6, and CHK_ID to 13. It trims the trailing padding, encodes the
        /// result with ClsString.Base64, and sends it to the VAN as key-in EMV data.
        /// </summary>
        public void Biz_Send_Inq_Check(ClsPayData p_cls_PayData)
        {
            m_clsPayData.TX_Type = ENUM_TX_TYPE.KEY_IN;

            m_clsPayData.EMV_Data = string.Format("{0,1}{1,-16}{2,00000000}{3,-6}{4,-6}{5,-13}",
                m_clsRecvJson.CHK_TYPE,
                m_clsRecvJson.CHK_NO,
                m_clsRecvJson.CHK_AMT,
                m_clsRecvJson.CHK_DATE,
                m_clsRecvJson.CHK_ACC,
                m_clsRecvJson.CHK_ID);

            m_clsPayData.EMV_Data = ClsString.Base64(true, m_clsPayData.EMV_Data.TrimEnd(), false);

            // The overload without a serial is used, so the reply has no READER_INFO.
            Biz_SendVAN();
        }

        /// <summary>
        /// Runs the IC insert screen, then routes by what the reader produced: a barcode read goes
        /// to ClsBizBarcode and anything else goes to ClsBizCard.
        /// </summary>
        public void Biz_Send_IC_Insert(ClsPayData p_cls_PayData)
        {
            // A CARD_BIN of 6 or more characters sets Hidden on the payment data before the screen
            // is shown.
            if (m_clsRecvJson.CARD_BIN.Length >= 6)
            {
                p_cls_PayData.Hidden = true;
            }

            // A BIN search turns off multi-card input, so only the single card read is used.
            if(m_eWORK_CODE == ENUM_WORK_CD.BINSCH)
            {
                p_cls_PayData.IC_MultiCard = false;
            }

            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_INSERT);

            if (p_cls_PayData.ResCd == "R203" || p_cls_PayData.ResCd == "R214")
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg);
            }
            else if (p_cls_PayData.TX_Type == ENUM_TX_TYPE.BARCODE)
            {
                #region 겸용 단말기 BARCODE 처리
                new ClsBizBarcode(this, p_cls_PayData);
                #endregion
            }
            else
            {
                new ClsBizCard(this, p_cls_PayData);
            }
        }

        /// <summary>
        /// Cancels by transaction number with empty track data as key-in.
        /// </summary>
        public void Biz_Send_Cancel_TRANS_NO(ClsPayData p_cls_PayData)
        {
            m_clsPayData.TRACK2 = "";
            m_clsPayData.TRACK3 = "";
            m_clsPayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
            m_clsPayData.INPUT_Type = "02";
            // For C01, PinData is CASH_GBN followed by CANCEL_CD. For example, CASH_GBN "0" and
            // CANCEL_CD "2" give "02". APPROVE forces CANCEL_CD to "0" first.
            if (m_ePROC_CODE == ENUM_PROC_CD.C01)
            {
                if (m_eWORK_CODE == ENUM_WORK_CD.APPROVE)
                {
                    m_clsRecvJson.CANCEL_CD = "0";
                }
                m_clsPayData.PinData = ($"{m_clsRecvJson.CASH_GBN}{m_clsRecvJson.CANCEL_CD}");
            }

            Biz_SendVAN(m_clsPayData.Cls_Res_Serial);
        }
       
        /// <summary>
        /// Reads a card through the IC screen with barcode, multi-card and RF turned off, and
        /// returns only the masked card number.
        /// </summary>
        public void Biz_Send_Inq_MaskCardNo(ClsPayData p_cls_PayData)
        {
            p_cls_PayData.Barcode_Use = false;
            p_cls_PayData.IC_MultiCard = false;
            p_cls_PayData.IC_RF = false;

            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_INSERT);

            if (p_cls_PayData.ResCd == "R203" || p_cls_PayData.ResCd == "R214")
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg);
            }
            else
            {
                string l_s = p_cls_PayData.Cls_Res_Serial.GetRecvData("strSpecCode");
                // Success requires both ResCd "00" and a reader spec code of A8 or C2. Any other
                // spec code is reported as an error with the reader's ResCd and ResMsg.
                if (p_cls_PayData.ResCd == "00" && (l_s == "A8" || l_s == "C2"))
                {
                    m_clsSendJson.SetResData("0000");

                    // API_VER "0" returns MaskCardNo as the reader gave it. Any other version
                    // returns it through ClsFunc.GetMaskingCdno.
                    if (m_clsRecvJson.API_VER == "0")
                    {
                        m_clsSendJson.CARD_BIN = p_cls_PayData.MaskCardNo;
                    }
                    else
                    {
                        m_clsSendJson.CARD_BIN = ClsFunc.GetMaskingCdno(p_cls_PayData.MaskCardNo, true);
                    }

                    Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
                }
                else
                {
                    Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
                }
            }
        }

        /// <summary>
        /// Runs the IC key-down message and replies "0000" on reader code "00".
        /// </summary>
        public void Biz_Send_IC_KeyDown(ClsPayData p_cls_PayData)
        {
            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_KEY_DOWN);

            if (p_cls_PayData.ResCd == "00")
            {
                m_clsSendJson.SetResData("0000");
                Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        /// <summary>
        /// Reads an RF card UID through the NFC insert message and returns it in UID.
        /// </summary>
        public void Biz_Send_Inq_RFUID(ClsPayData p_cls_PayData)
        {
            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_NFC_INSERT);

            if (p_cls_PayData.ResCd == "00")
            {
                m_clsSendJson.SetResData("0000");
                m_clsSendJson.UID = p_cls_PayData.UID;
                Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        public void Biz_Send_Inq_QRBarcode(ClsPayData p_cls_PayData)
        {
            // The NFC switch is tried only when the request names no reader and an NFC dongle is
            // configured.
            if (String.IsNullOrEmpty(m_clsRecvJson.READER_NO) && ClsString.NvlToBool(ClsConfig.m_sNFCDongle_YN) == true)
            {
                // 바코드를 지원하지 않는 리더기라면 NFC 동글로 자동반환한다.
                if (ClsDefine.Check_BAR_Reader(App.g_clsSerial_IC.GetDongleInfo("strSwName")) == false)
                {
                    // When the NFC port reports no software name, a 12-length prefix of the
                    // configured NFC dongle value, taken with ClsString.SubStringB, is checked
                    // instead. The reply serial changes only if that name passes Check_BAR_Reader.
                    string l_s = App.g_clsSerial_NFC.GetDongleInfo("strSwName");
                    if (String.IsNullOrEmpty(l_s))
                    {
                        l_s = ClsString.SubStringB(ClsConfig.m_sNFCDongle_KtcNo, 0, 12);
                    }

                    if (ClsDefine.Check_BAR_Reader(l_s) == true)
                    {
                        m_clsPayData.Cls_Res_Serial = App.g_clsSerial_NFC;
                    }
                }
            }

            // The request's READER_NO is copied even when the reply serial was switched above.
            p_cls_PayData.Reader_No = m_clsRecvJson.READER_NO;

            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_MPAD_QRBARCODE);

            if (p_cls_PayData.ResCd == "00")
            {
                m_clsSendJson.SetResData("0000");
                m_clsSendJson.OTC_NO = p_cls_PayData.OTC_Data;
                Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        /// <summary>
        /// Reads a card through the MS insert message with TrType "2" and barcode turned off, and
        /// returns the masked number the same way as Biz_Send_Inq_MaskCardNo.
        /// </summary>
        public void Biz_Send_Inq_CardNo(ClsPayData p_cls_PayData)
        {
            p_cls_PayData.Barcode_Use = false;
            p_cls_PayData.TrType = "2";

            ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_MS_INSERT);

            if (p_cls_PayData.ResCd == "00")
            {
                m_clsSendJson.SetResData("0000");

                if (m_clsRecvJson.API_VER == "0")
                {
                    m_clsSendJson.CARD_BIN = p_cls_PayData.MaskCardNo;
                }
                else
                {
                    m_clsSendJson.CARD_BIN = ClsFunc.GetMaskingCdno(p_cls_PayData.MaskCardNo, true);
                }

                Biz_Res_Send_Data(p_cls_PayData.Cls_Res_Serial);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        /// <summary>
        /// Non-empty ENC_DATA is used directly as unencrypted key-in track data and marked
        /// successful without reading a card. Otherwise the MS insert message reads a card with
        /// TrType "1".
        /// </summary>
        public void Biz_Send_MS_Insert(ClsPayData p_cls_PayData)
        {
            if (!String.IsNullOrEmpty(m_clsRecvJson.ENC_DATA))
            {
                p_cls_PayData.ResCd = "00";
                p_cls_PayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
                p_cls_PayData.TRACK2 = m_clsRecvJson.ENC_DATA.Trim();
                p_cls_PayData.TRACK2_CRYPT = false;

                m_clsPayData.INPUT_Type = "02";
            }
            else
            {
                m_clsPayData.TrType = "1";
                ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_MS_INSERT);
            }

            if (p_cls_PayData.ResCd == "00")
            {
                // MP_GBN is stored in InsMon before the point step and the VAN call.
                m_clsPayData.InsMon = m_clsRecvJson.MP_GBN;
                // Only M01 needs the point step. M02 goes straight to the VAN.
                if (m_ePROC_CODE == ENUM_PROC_CD.M01 && Biz_Send_Point(p_cls_PayData) == false)
                {
                    Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
                    return;
                }

                Biz_SendVAN(m_clsPayData.Cls_Res_Serial);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        /// <summary>
        /// 엘포인트.
        /// REQ : MS_GBN
        /// 응답 : MP_GBN
        /// </summary>
        public void Biz_Send_LPoint_Insert(ClsPayData p_cls_PayData)
        {
            // Handles L.Point: ENC_DATA supplies the track data when present, otherwise a card is
            // read. Biz_Send_Point must then pass before the VAN call.
            if (!String.IsNullOrEmpty(m_clsRecvJson.ENC_DATA))
            {
                p_cls_PayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
                p_cls_PayData.TRACK2 = m_clsRecvJson.ENC_DATA.Trim();

                // ENC_DATA that starts with "0" and is 10 or 11 characters long triggers the
                // L.Point insert message. Any other ENC_DATA is used as it is, unencrypted.
                if (p_cls_PayData.TRACK2.StartsWith("0"))
                {
                    /// Decrypt가 변환된 카드번호를 전송한건인지 검사한다.
                    if (p_cls_PayData.TRACK2.Length == 10 || p_cls_PayData.TRACK2.Length == 11)
                    {
                        /// 기존값일 경우
                        ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_LPOINT_INSERT);
                    }
                    else
                    {
                        p_cls_PayData.TRACK2 = m_clsRecvJson.ENC_DATA;
                        p_cls_PayData.TRACK2_CRYPT = false;
                    }
                }
                else
                {
                    p_cls_PayData.TRACK2 = m_clsRecvJson.ENC_DATA;
                    p_cls_PayData.TRACK2_CRYPT = false;
                }

                m_clsPayData.INPUT_Type = "02";
                // ResCd is set after both branches above, so a request that has ENC_DATA always
                // goes on to Biz_Send_Point.
                p_cls_PayData.ResCd = "00";
            }
            else
            {
                m_clsPayData.TrType = "1";

                // Without ENC_DATA, a SEARCH reads through the L.Point insert message and every
                // other work code reads through the MS insert message.
                if (m_eWORK_CODE == ENUM_WORK_CD.SEARCH)
                {
                    ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_LPOINT_INSERT);
                }
                else
                {
                    ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_MS_INSERT);
                }
            }

            if (p_cls_PayData.ResCd == "00")
            {
                m_clsPayData.InsMon = m_clsRecvJson.MP_GBN;

                if (Biz_Send_Point(p_cls_PayData) == false)
                {
                    Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
                    return;
                }

                Biz_SendVAN(m_clsPayData.Cls_Res_Serial);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        /// <summary>
        /// Fills PinData for point transactions. It returns false only when the sign-pad PIN entry
        /// fails, and in that case it copies the pad's code and message into the payment data.
        /// </summary>
        public bool Biz_Send_Point(ClsPayData p_cls_PayData)
        {
            // For save and cancel-save, PinData is POINT_CASH_GBN, or "2" when that field is
            // empty.
            if (m_eWORK_CODE == ENUM_WORK_CD.APPSAVE || m_eWORK_CODE == ENUM_WORK_CD.CANSAVE)
            {
                if (String.IsNullOrEmpty(m_clsRecvJson.POINT_CASH_GBN))
                {
                    p_cls_PayData.PinData = "2";
                }
                else
                {
                    p_cls_PayData.PinData = m_clsRecvJson.POINT_CASH_GBN;
                }
            }
            else if (!m_clsRecvJson.MP_GBN.StartsWith("N"))
            {
                if (m_eWORK_CODE == ENUM_WORK_CD.APPUSE || m_eWORK_CODE == ENUM_WORK_CD.CANUSE || m_eWORK_CODE == ENUM_WORK_CD.APPSALE || m_eWORK_CODE == ENUM_WORK_CD.CANSALE)
                {
                    ClsMassge.SendCopyPointPin(App.g_clsBizSignPadData, p_cls_PayData);

                    if (App.g_clsBizSignPadData.ResCd == "00")
                    {
                        p_cls_PayData.PinData = App.g_clsBizSignPadData.PinData;
                    }
                    else
                    {
                        p_cls_PayData.ResCd = App.g_clsBizSignPadData.ResCd;
                        p_cls_PayData.ResMsg = App.g_clsBizSignPadData.ResMsg;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// C01 can skip the reader for key-in. C02 always runs the cash IC insert. On "00" the work
        /// passes to ClsBizCash.
        /// </summary>
        public void Biz_Send_Cash_Insert(ENUM_PROC_CD param_enum_proc, ClsPayData p_cls_PayData)
        {
            if (param_enum_proc == ENUM_PROC_CD.C01)
            {
                if(m_clsRecvJson.TX_TYPE == ClsString.ToEDesc(ENUM_POSIN_TX_TYPE.KEY_IN))
                {
                    p_cls_PayData.TX_Type = ENUM_TX_TYPE.KEY_IN;
                    p_cls_PayData.TRACK2 = m_clsRecvJson.ENC_DATA;

                    // INPUT_Type becomes "02" only when TRACK2 is non-empty and differs from the
                    // fixed ENC_DATA value set in CloneJsonPayData for CASH_GBN "S".
                    if(p_cls_PayData.TRACK2 != "0100001234" && String.IsNullOrEmpty(p_cls_PayData.TRACK2) == false)
                    {
                        m_clsPayData.INPUT_Type = "02";
                    }
                }

                // A non-empty TX_NEXT_FLAG overrides the instalment field that CloneJsonPayData
                // filled from INS_MON.
                if (!String.IsNullOrEmpty(m_clsRecvJson.TX_NEXT_FLAG))
                {
                    p_cls_PayData.InsMon = m_clsRecvJson.TX_NEXT_FLAG;
                }

                // Key-in with InsMon "02" is marked successful without the cash input screen, and
                // its track data is flagged as unencrypted.
                if (m_clsRecvJson.TX_TYPE == ClsString.ToEDesc(ENUM_POSIN_TX_TYPE.KEY_IN) && p_cls_PayData.InsMon == "02")
                {
                    p_cls_PayData.ResCd = "00";
                    m_clsPayData.ResMsg = ClsCode.GetResMsg("00", ENUM_RES_CODE.DONGLE);
                    m_clsPayData.TRACK2_CRYPT = false;
                }
                else
                {
                    ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_CASH_INSERT);
                }
            }
            else
            {
                p_cls_PayData.TX_Type = ENUM_TX_TYPE.IC;

                // A DEALSCH lookup uses TrType "1" for the cash IC read.
                if (m_eWORK_CODE == ENUM_WORK_CD.DEALSCH)
                {
                    p_cls_PayData.TrType = "1";
                }

                ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_CASHIC_INSERT);
            }

            if (p_cls_PayData.ResCd == "00")
            {
                new ClsBizCash(this, param_enum_proc, p_cls_PayData);
            }
            else
            {
                Biz_Res_Send_Error(p_cls_PayData.ResCd, p_cls_PayData.ResMsg, p_cls_PayData.Cls_Res_Serial);
            }
        }

        /// <summary>
        /// Always asks the sign pad and skips every skip rule used by Biz_Send_Sign. On success it
        /// sets SIGN_YN and echoes the signature when SIGN_RES_YN is set.
        /// </summary>
        public bool Biz_Force_Send_Sign(ClsPayData p_cls_PayData)
        {
            ClsMassge.SendCopySignData(App.g_clsBizSignPadData, p_cls_PayData);

            if (p_cls_PayData.ResCd == "00")
            {
                m_clsSendJson.SIGN_YN = "Y";
                if (ClsString.NvlToBool(m_clsRecvJson.SIGN_RES_YN) == true)
                {
                    m_clsSendJson.SIGN_DATA = p_cls_PayData.SignData;
                }

                return true;
            }

            return false;
        }
      
        /// <summary>
        /// The skip checks are tried in order: a signature already sent by the POS (if
        /// param_b_chkPosSign), an amount at or under the no-CVM limit (if param_b_chkNoCvm),
        /// signing turned off in the configuration, and a request SIGN_YN of "N". Only after all of
        /// them is the pad asked.
        /// </summary>
        public bool Biz_Send_Sign(ClsPayData p_cls_PayData, bool param_b_chkPosSign = true, bool param_b_chkNoCvm = true)
        {
            if(param_b_chkPosSign == true && String.IsNullOrEmpty(p_cls_PayData.SignData) == false)
            {
                if (ClsString.NvlToBool(m_clsRecvJson.SIGN_RES_YN) == true)
                {
                    m_clsSendJson.SIGN_DATA = p_cls_PayData.SignData;
                }
                return true;
            }

            // No Sign 금액인 경우
            if(param_b_chkNoCvm == true && ClsString.NvlToInt64(p_cls_PayData.TOTAmt) <= ClsString.NvlToInt64(ClsConfig.m_sNOCVM_Amt))
            {
                return true;
            }

            // 서명생략 설정일 경우. 설정값을 체크하여 패드는 요청하지 않는다.
            if (ClsString.NvlToBool(ClsConfig.m_sSign_YN) == false)
            {
                return true;
            }

            // ToUpper makes "n" skip the signature as well.
            if (m_clsRecvJson.SIGN_YN.ToUpper() == "N")
            {
                return true;
            }

            ClsMassge.SendCopySignData(App.g_clsBizSignPadData, p_cls_PayData);

            if (p_cls_PayData.ResCd == "00")
            {
                m_clsSendJson.SIGN_YN = "Y";
                if (ClsString.NvlToBool(m_clsRecvJson.SIGN_RES_YN) == true)
                {
                    m_clsSendJson.SIGN_DATA = p_cls_PayData.SignData;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When the reader's software name passes Check_IC_PAYON, it clears the RF, fallback, KSN
        /// and EMV fields and restarts as an A01 IC insert. Otherwise it replies with the given
        /// code, and an empty code becomes R999.
        /// </summary>
        public void Biz_Fali_IC_Insert(ClsSerial p_cls_serial, string param_s_ResCd = "", ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {
            if (ClsDefine.Check_IC_PAYON(p_cls_serial.GetRecvData("strSwName")) == true)
            {
                m_clsPayData.IC_RF = false;
                m_clsPayData.FallBack_Cd = "";
                m_clsPayData.Ksn = "";
                m_clsPayData.EMV_Data = "";

                m_ePROC_CODE = ENUM_PROC_CD.A01;

                Biz_Send_IC_Insert(m_clsPayData);
            }
            else
            {
                Biz_Res_Send_Error(param_s_ResCd, p_cls_serial, param_enum);
            }
        }
		#endregion

        #region 3-5. 결제 서비스 실행 - 전문 VAN통신
        /// <summary>
        /// m_clsRecvJson , m_clsPayData 속성을 이용하여 전송 및 결과 메세지 담는다.
        /// </summary>
        public void Biz_SendVAN()
        {
            // The VAN call always uses the IC serial, but the reply is sent without a serial, so
            // it has no READER_INFO and no reader reset.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "VAN통신 처리");

            ClsBizVAN l_cls = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
            if (l_cls.BizSendVAN(m_ePROC_CODE, m_eWORK_CODE, App.g_clsSerial_IC, m_clsPayData) == true)
            {                
                Biz_Res_Send_Data();
            }
            else
            {
                Biz_Res_Send_Error("R205");
            }
        }

        /// <summary>
        /// m_clsRecvJson , m_clsPayData 속성을 이용하여 전송 및 결과 메세지 담는다.
        /// p_cls_serial 외부 리더기 주소를 전달하여 상태값 변경
        /// </summary>
        public void Biz_SendVAN(ClsSerial p_cls_serial)
        {
            // The given serial is used both for the VAN call and for the reply, so READER_INFO,
            // the IPEK flag update and the reader reset all apply to it.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "VAN통신 처리");

            ClsBizVAN l_cls = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
            if (l_cls.BizSendVAN(m_ePROC_CODE, m_eWORK_CODE, p_cls_serial, m_clsPayData) == true)
            {
                Biz_Res_Send_Data(p_cls_serial);
            }
            else
            {
                Biz_Res_Send_Error("R205", p_cls_serial);
            }
        }
        #endregion

        #region 3-6. 결제 서비스 실행 - 에러처리 (전문 전송후 동글종료)
        /// <summary>
        /// An empty code or "0000" is turned into R999, so this path never reports success. Other
        /// codes get their message from SetResData for the given code table.
        /// </summary>
        public void Biz_Res_Send_Error(string param_s_rescd, ClsSerial p_cls_serial = null, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {
            if (String.IsNullOrEmpty(param_s_rescd) || param_s_rescd == "0000")
            {
                // FAIL CODE
                m_clsSendJson.SetResData("R999");
            }
            else
            {
                m_clsSendJson.SetResData(param_s_rescd, param_enum);
            }

            Biz_Res_Send_Data(p_cls_serial);
        }

        /// <summary>
        /// Copies the code and message from the payment data as they are. Empty, "00" and "0000"
        /// count as success and become R999.
        /// </summary>
        public void Biz_Res_Send_Error(ClsPayData p_cls_PayData, ClsSerial p_cls_serial = null)
        {
            if (String.IsNullOrEmpty(p_cls_PayData.ResCd) || p_cls_PayData.ResCd == "00" || p_cls_PayData.ResCd == "0000")
            {
                m_clsSendJson.SetResData("R999");
            }
            else
            {
                m_clsSendJson.RES_CD = p_cls_PayData.ResCd;
                m_clsSendJson.RES_MSG = p_cls_PayData.ResMsg;
            }

            Biz_Res_Send_Data(p_cls_serial);
        }

        /// <summary>
        /// Same rule as the payment-data overload, but for an explicit code and message. The
        /// message is used exactly as given.
        /// </summary>
        public void Biz_Res_Send_Error(string param_s_rescd, string param_s_resmsg, ClsSerial p_cls_serial = null)
        {
            if (String.IsNullOrEmpty(param_s_rescd) || param_s_rescd == "00" || param_s_rescd == "0000")
            {
                // FAIL CODE
                m_clsSendJson.SetResData("R999");
            }
            else
            {
                m_clsSendJson.RES_CD = param_s_rescd;
                m_clsSendJson.RES_MSG = param_s_resmsg;
            }

            Biz_Res_Send_Data(p_cls_serial);
        }

        /// <summary>
        /// Sends the reply and ends the request. It fills default fields, adds reader details,
        /// transmits once, resets the reader, waits for the ports to close, clears the global data
        /// and releases the session.
        /// </summary>
        public void Biz_Res_Send_Data(ClsSerial p_cls_serial = null)
        {
            // A reply that has no transaction time gets the current time in YYMMDDHHMMSS form.
            if (String.IsNullOrEmpty(m_clsSendJson.OTX_DT))
            {
                m_clsSendJson.OTX_DT = ClsDate.GetNow_YYMMDDHHMMSS();
            }

            if (p_cls_serial != null)
            {
                m_clsSendJson.READER_INFO = new ClsReaderInfo
                {
                    READER_PORT = p_cls_serial.PortNum.ToString(),
                    READER_SERIAL_NO = p_cls_serial.GetDongleInfo("strModuleID"),
                    READER_FIRM_VER = p_cls_serial.GetDongleInfo("strSwDate"),
                    READER_NO = ClsString.ToEDesc(p_cls_serial.m_nSpec_Type)
                };

                // The certification ID comes from the software name for a PAD and from the
                // software version for any other reader type.
                if (p_cls_serial.m_nSpec_Type == TYPE_SPEC.PAD)
                {
                    m_clsSendJson.READER_INFO.READER_CERT_ID = p_cls_serial.GetDongleInfo("strSwName");
                }
                else
                {
                    m_clsSendJson.READER_INFO.READER_CERT_ID = p_cls_serial.GetDongleInfo("strSwVer");
                }

                // When the reply reports IPEK, the flag is saved once for the matching port. The
                // IC port is checked first, and because of the else-if only one flag is written
                // per reply.
                if (ClsString.NvlToBool(m_clsSendJson.IPEK_YN) == true)
                {
                    if(ClsString.NvlToBool(ClsConfig.m_sReader_IPEK_YN) == false && p_cls_serial.PortNum == App.g_clsSerial_IC.PortNum)
                    {
                        ClsConfig.m_sReader_IPEK_YN = "Y";
                        ClsConfig.WriteConfig("READER_INFO", "Reader_IPEK_YN", "Y");
                    }
                    else if (ClsString.NvlToBool(ClsConfig.m_sNFCDongle_IPEK_YN) == false && p_cls_serial.PortNum == App.g_clsSerial_NFC.PortNum)
                    {
                        ClsConfig.m_sNFCDongle_IPEK_YN = "Y";
                        ClsConfig.WriteConfig("READER_INFO", "NFCDongle_IPEK_YN", "Y");
                    }
                }
            }

            // Cleared after the check above, so the IPEK value does not go out in the reply.
            m_clsSendJson.IPEK_YN = ""; // 없는 변수값 변환처리

            // 응답전문 전송처리
            if (m_clsClientSocket != null)
            {
                // The socket is nulled after sending, so a second call on this instance skips
                // transmission but still runs the cleanup below.
                m_clsClientSocket.ClientSendData(m_clsSendJson, App.g_clsPosConnData, true);
                m_clsClientSocket = null;
            }

            if (p_cls_serial != null)
            {
                // When the reader still needs an end command, it becomes the global reply serial
                // and the IC init message with argument 1 is posted before its data is reset.
                if (p_cls_serial.Check_DongleEnd_CMD_AO() == true)
                {
                    App.g_clsPayData.Cls_Res_Serial = p_cls_serial;
                    ClsMassge.SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_INIT,1);
                }

                p_cls_serial.InitData(ClsSpec.INIT_DATA.ALL);
            }

            foreach (KeyValuePair<TYPE_SPEC, ClsSerial> k in App.g_dicSerial)
            {
                if (k.Value != null)
                {
                    if (k.Value.IsOpen() == true)
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "응답전문 전송후 시리얼포트 종료대기");
                        // Waits up to 10 × 100 ms, so at most one second per port, for each open
                        // port to close. The wait stops early once the port reports closed.
                        for (int i = 0; i < 10; i++)
                        {
                            System.Threading.Thread.Sleep(100);
                            if (k.Value.IsOpen() == false) break;
                        }
                    }
                }
            }


            // 결제공통변수
            App.g_clsPayData.Init();
            // Both global objects are cleared here, so anything still holding App.g_clsPayData
            // sees a reset object after the reply.
            App.g_clsBizSignPadData.Init();

            // Releases the connection ID captured when this instance was created, not whatever
            // GetMainConnID returns now.
            App.g_clsPosConnData.ExitMain(m_sConnID);
        }
        #endregion
    }
}
