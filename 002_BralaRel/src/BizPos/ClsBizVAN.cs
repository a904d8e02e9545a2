/*
 * Builds request messages for a VAN host, sends them, and copies the replies into an outgoing JSON
 * object. It also rebuilds an approved payment as a cancel request, either to send at once or to
 * store for later. BizSendVAN is the entry point for each transaction. It records the process and
 * work codes, selects a packet type, fills the header, then fills either key-download fields or
 * the amount, cancel, payment and user-data sections, and calls VANTrans. BizRecvVAN, BizNetcVAN
 * and MakeNetcVAN then read the same m_clsVAN send and receive buffers and the shared ClsPayData.
 * SendNetcVAN replays a cancel packet saved earlier under a connection ID.
 */
using System;
using System.Linq;
using System.Text;

using System.IO.Ports;
using System.Windows.Interop;
using System.Windows;

using BralaRel.Spec;
using BralaRel.Define;
using BralaRel.Data;
using BralaRel.Common;

namespace BralaRel.BizPos
{
    public class ClsBizVAN
    {
        /// <summary>
        /// Reused for every transaction. Init in BizSendVAN or SendNetcVAN resets its packet type
        /// before each send, and both the send and receive buffers are read back later during
        /// response and cancel handling.
        /// </summary>
        private ClsVAN m_clsVAN;
        /// <summary>
        /// Request values from the caller. Only cancel handling writes into this object: it sets
        /// PinData and InsMon from CASH_GBN and TX_NEXT_FLAG.
        /// </summary>
        private ClsRecvJson m_clsRecvJson;
        /// <summary>
        /// Result object filled from the host reply. Its RES_CD decides whether BizSendVAN's caller
        /// treats the outcome as approved, because BizRecvVAN returns true for declines as well.
        /// </summary>
        private ClsSendJson m_clsSendJson;
        /// <summary>
        /// Set at the start of each BizSendVAN call. Every builder and response handler branches on
        /// it, so none of them may run before BizSendVAN has assigned it.
        /// </summary>
        private ClsEnum.ENUM_PROC_CD m_ePROC_CODE;
        private ClsEnum.ENUM_WORK_CD m_eWORK_CODE;
        /// <summary>
        /// Card reader used for dongle and key fields. It stays null until BizSendVAN assigns it,
        /// so the header builder cannot run on its own.
        /// </summary>
        private ClsSerial m_cls_serial;
        /// <summary>
        /// Card data shared with the reader. The cancel logic edits this object in place (clearing
        /// SignData, TRACK2 and EMV_Data), which changes what the caller later sees in it.
        /// </summary>
        private ClsPayData m_clsPayData;

        #region 초기화(Function)
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="p_cls_rJson"></param>
        /// <param name="p_cls_sJson"></param>
        public ClsBizVAN(ClsRecvJson p_cls_rJson = null, ClsSendJson p_cls_sJson = null)
        {
            // Either argument may be omitted; a fresh object is created so the rest of the class
            // never checks these references for null.
            m_clsRecvJson = p_cls_rJson;
            m_clsSendJson = p_cls_sJson;

            if (m_clsRecvJson == null)
            {
                m_clsRecvJson = new ClsRecvJson();
            }

            if (m_clsSendJson == null)
            {
                m_clsSendJson = new ClsSendJson();
            }

            // Later code calls ToUpper, Length and StartsWith on fields of these objects without
            // null checks, so those fields must hold strings before any builder runs.
            m_clsRecvJson.NullToEmpty(m_clsRecvJson);
            m_clsSendJson.NullToEmpty(m_clsSendJson);

            // The empty arguments are placeholders; the real packet type and server connection are
            // set by Init on every send path.
            m_clsVAN = new ClsVAN("", "");
        }

        /// <summary>
        /// ClsVAN 객체 반환
        /// </summary>
        /// <returns></returns>
        public ClsVAN GetClsVAN()
        {
            return m_clsVAN;
        }

        /// <summary>
        ///  거래 전문 송신 데이터 생성 : 전문_공통 헤더
        /// </summary>
        /// <returns></returns>
        private bool BizSendVan_Header()
        {
            // An empty POS code in the request falls back to the configured one. Either way the
            // host echoes this value back as biz_code.
            if (String.IsNullOrEmpty(m_clsRecvJson.POS_CD))
                m_clsVAN.SetSendData("biz_code", ClsConfig.m_sPos_Cd);
            else
                m_clsVAN.SetSendData("biz_code", m_clsRecvJson.POS_CD);

            // NvlToInt64 turns the duty amount into a number. For example, "0" or an empty value
            // gives "N", while "1000" gives "Y".
            if (ClsString.NvlToInt64(m_clsRecvJson.DUTY_AMT) > 0)
                m_clsVAN.SetSendData("cpx_flag", "Y");
            else
                m_clsVAN.SetSendData("cpx_flag", "N");

            // KIOSK_YN is compared case-insensitively after ToUpper, so "y" also selects mode "4".
            if (m_clsRecvJson.KIOSK_YN.ToUpper() == "Y")
                m_clsVAN.SetSendData("pos_mode", "4");
            else
                m_clsVAN.SetSendData("pos_mode", "2");

            // The process code's description becomes proc_type. The reply's first three bytes of
            // proc_type later drive card-number masking in BizRecvVanData.
            m_clsVAN.SetSendData("proc_type", ClsString.ToEDesc(m_ePROC_CODE));

            // 서명유무(1:PAD 필수,2:PAD Option,3: ARS)
            if (ClsString.NvlToBool(ClsConfig.m_sSign_YN))
                m_clsVAN.SetSendData("sign_pad_flag", "2");
            else
                m_clsVAN.SetSendData("sign_pad_flag", "3");

            // 키전문구분(0:평문전송,1:Key다운로드,3:망취소)
            if (String.IsNullOrEmpty(m_clsRecvJson.TX_CANCEL_FLAG))
                m_clsVAN.SetSendData("key_trans_cd", "0");
            else
                m_clsVAN.SetSendData("key_trans_cd", m_clsRecvJson.TX_CANCEL_FLAG);

            // This is only a default. BizSendVan_PayData overwrites emv_data_cd for payment
            // packets, while key-download packets keep "0".
            m_clsVAN.SetSendData("emv_data_cd", "0");
            m_clsVAN.SetSendData("work_type", ClsString.ToEDesc(m_eWORK_CODE));

            // This is the starting value. BizSendVan_PayData may turn "N" into "X" and "P" into
            // "Z" when track 2 is not encrypted, so the header must be built first.
            if (ClsString.NvlToBool(m_clsRecvJson.PG_YN))
                m_clsVAN.SetSendData("ipek_yn", "P");
            else
                m_clsVAN.SetSendData("ipek_yn", "N");

            m_clsVAN.SetSendData("reader_ver", m_cls_serial.GetDongleInfo("strSwVer"));
            m_clsVAN.SetSendData("cat_ver", "KCPSECURECAT1002");
            m_clsVAN.SetSendData("term_id", m_clsRecvJson.TERM_ID);

            // With multiple terminals, the CAT serial comes from the merchant record for the
            // request's terminal ID. If no record is found, an empty serial is sent.
            String l_sCatSerial = String.Empty;
            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
            {
                ClsMchtData l_clsMchtData = ClsShopXML.GetSuccData(m_clsRecvJson.TERM_ID, "");
                if (l_clsMchtData != null)
                {
                    l_sCatSerial = l_clsMchtData.POS_ID;
                }
            }
            else
            {
                l_sCatSerial = ClsConfig.m_sShop_PosId;
            }

            m_clsVAN.SetSendData("cat_serial", l_sCatSerial);

            m_clsVAN.SetSendData("reader_serial", m_cls_serial.GetDongleInfo("strModuleID"));

            m_clsVAN.SetSendData("utrans_no_yn", m_clsRecvJson.UTRANS_NO_YN);

            // The three key and information processes get "KP00"; every other process gets "KP10".
            // The same three codes pick the non-PAY packet types in BizSendVAN.
            switch (m_ePROC_CODE)
            {
                case ClsEnum.ENUM_PROC_CD.D01:
                case ClsEnum.ENUM_PROC_CD.D03:
                case ClsEnum.ENUM_PROC_CD.D04:
                    m_clsVAN.SetSendData("msg_code", "KP00");
                    break;
                default:
                    m_clsVAN.SetSendData("msg_code", "KP10");
                    break;
            }

            // These fields exist only in the PAY layout, so Init must already have set the packet
            // type, which BizSendVAN does before calling here.
            if (m_clsVAN.GetPKTType() == "PAY")
            {
                m_clsVAN.SetSendData("trans_no", m_clsRecvJson.TRANS_NO);
                m_clsVAN.SetSendData("work_idx", "00");
                m_clsVAN.SetSendData("firm_date", m_cls_serial.GetDongleInfo("strSwDate"));
                m_clsVAN.SetSendData("prog_date", "230704");
            }

            return true;
        }

        /// <summary>
        /// 거래 전문 송신 데이터 생성 : 전문_금액
        /// </summary>
        /// <returns></returns>
        private bool BizSendVan_AMT()
        {
            // Each amount is trimmed and then zero-padded to 12 characters. For example, a trimmed
            // "1000" is sent as "000000001000". PadLeft leaves a value longer than 12 characters
            // unchanged.
            m_clsVAN.SetSendData("tot_amt", String.Format("{0}", ClsString.TrimAMT(m_clsRecvJson.TOT_AMT)).PadLeft(12, '0'));
            m_clsVAN.SetSendData("org_amt", String.Format("{0}", ClsString.TrimAMT(m_clsRecvJson.ORG_AMT)).PadLeft(12, '0'));
            m_clsVAN.SetSendData("duty_amt", String.Format("{0}", ClsString.TrimAMT(m_clsRecvJson.DUTY_AMT)).PadLeft(12, '0'));
            m_clsVAN.SetSendData("svc_amt", String.Format("{0}", ClsString.TrimAMT(m_clsRecvJson.SVC_AMT)).PadLeft(12, '0'));
            m_clsVAN.SetSendData("tax_amt", String.Format("{0}", ClsString.TrimAMT(m_clsRecvJson.TAX_AMT)).PadLeft(12, '0'));
            // The point amount is passed through without trimming or padding, unlike the five
            // amounts above.
            m_clsVAN.SetSendData("point_amt", m_clsRecvJson.POINT_AMT);

            return true;
        }

        /// <summary>
        /// 거래 전송 전문 생성 : 전문_부가정보(사용자정의)
        /// </summary>
        private bool BizSendVan_UserData()
        {
            // 빌키 발급시 알림톡 핸드폰번호는 payData(단말)에 있는 user-data 송신
            if (((m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A01 && m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.REQ_TOKEN) ||
                 (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A17 && m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.SEARCH)))
            {
                // Only these two process and work pairs take user data from the reader-side
                // payment data. Every other transaction forwards the caller's USER_DATA.
                m_clsVAN.SetSendData("user_data", m_clsPayData.USER_DATA);
            }
            else
            {
                m_clsVAN.SetSendData("user_data", m_clsRecvJson.USER_DATA);
            }

            // media_data is a string of 0x0F-separated fields: a four-letter channel code, app
            // version, OS info, MAC address, input type, IC fallback code, and a final "Y".
            StringBuilder l_sbMedia_Data = new StringBuilder();
            string l_sCurr_Media_Data = string.Empty;

            // The channel letter is W for WebSocket, H for HTTP, and T for any other connection
            // type, including an empty one.
            if (m_clsRecvJson.CONN_TCP_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.WS))
            {
                l_sCurr_Media_Data = "W";
            }
            else if (m_clsRecvJson.CONN_TCP_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.HTTP))
            {
                l_sCurr_Media_Data = "H";
            }
            else
            {
                l_sCurr_Media_Data = "T";
            }

            // The TLS flag and the fixed "VC" are appended. For example, an HTTP connection with
            // TLS on gives "HYVC".
            if (ClsString.NvlToBool(ClsConfig.m_sSock_TLS_YN))
            {
                l_sCurr_Media_Data = l_sCurr_Media_Data + "Y";
            }
            else
            {
                l_sCurr_Media_Data = l_sCurr_Media_Data + "N";
            }

            l_sCurr_Media_Data = l_sCurr_Media_Data + "VC";
            l_sbMedia_Data.Append(l_sCurr_Media_Data);
            l_sbMedia_Data.Append('\x0F');

            l_sbMedia_Data.Append(ClsConfig.m_sAppVersion);
            l_sbMedia_Data.Append('\x0F');

            // The OS-info array must have at least three entries, or this indexing throws.
            // BizSendVAN catches the exception and returns false.
            l_sbMedia_Data.Append(ClsConfig.m_arrOSInfo[2]);
            l_sbMedia_Data.Append('\x0F');

            l_sbMedia_Data.Append(ClsConfig.m_strMACAddr);
            l_sbMedia_Data.Append('\x0F');

            l_sbMedia_Data.Append(m_clsPayData.INPUT_Type);
            l_sbMedia_Data.Append('\x0F');

            // During a cancel, BizRecvVAN has already copied the card's reply code into IC_FCode,
            // so the cancel packet carries the code that triggered it.
            l_sbMedia_Data.Append(m_clsPayData.IC_FCode);
            l_sbMedia_Data.Append('\x0F');
            l_sbMedia_Data.Append("Y");

            m_clsVAN.SetSendData("media_data", l_sbMedia_Data.ToString());        //전송_매체정보

            m_clsVAN.SetSendData("mc_code", m_clsRecvJson.MC_CODE);        //전송_MC코드
            m_clsVAN.SetSendData("mc_data", m_clsRecvJson.MC_DATA);        //전송_MC데이터
            m_clsVAN.SetSendData("reserved", m_clsRecvJson.RESERVED);        //전송_예비데이터
            m_clsVAN.SetSendData("reserved_1", m_clsRecvJson.RESERVED_1);        //전송_예비데이터1
            m_clsVAN.SetSendData("reserved_2", m_clsRecvJson.RESERVED_2);        //전송_예비데이터2
            m_clsVAN.SetSendData("reserved_3", m_clsRecvJson.RESERVED_3);        //전송_예비데이터3

            return true;
        }

        /// <summary>
        /// 거래 전문 송신 데이터 생성 : 취소(원거래 정보)
        /// </summary>
        /// <returns></returns>
        private bool BizSendVan_Cencel()
        {	// 대상업무 = 취소, 거래조회
            // Original-transaction fields are added only for the cancel-style and inquiry work
            // codes; approvals skip this section.
            switch (m_eWORK_CODE)
            {
                case ClsEnum.ENUM_WORK_CD.CANCEL:
                case ClsEnum.ENUM_WORK_CD.DEALSCH:
                case ClsEnum.ENUM_WORK_CD.CANSAVE:
                case ClsEnum.ENUM_WORK_CD.CANUSE:
                case ClsEnum.ENUM_WORK_CD.CANSALE:
                    {
                        // SubStringB keeps the first 6 bytes of the original transaction date-time
                        // for otx_date.
                        m_clsVAN.SetSendData("otx_date", ClsString.SubStringB(m_clsRecvJson.OTX_DT, 0, 6)); //감사번호(원거래일자)
                        m_clsVAN.SetSendData("auth_no", m_clsRecvJson.AUTH_NO);   //취소_승인번호
                        m_clsVAN.SetSendData("point_auth_no", m_clsRecvJson.POINT_AUTH_NO);  //취소_포인트승인번호

                        break;
                    }

                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Copies card-read results into the send buffer. The network-cancel path also calls it,
        /// after MakeNetcVAN has edited the payment data, so its fields reflect those edits.
        /// </summary>
        private bool BizSendVan_PayData()
        {
            //거래유형
            m_clsSendJson.TX_TYPE = ClsString.ToEDesc(m_clsPayData.TX_Type);
            // TX_TYPE is stored in the result JSON as well as sent, so the caller can see the read
            // type even when the host declines.
            m_clsVAN.SetSendData("tx_type", m_clsSendJson.TX_TYPE);

            // 할부개월
            if (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.C01)   //지불수단 변경인 경우 : 현금영수증 2자리 처리
            {
                // C01, M01 and M02 send InsMon unpadded. Every other process pads it to two
                // digits, so "3" becomes "03".
                m_clsVAN.SetSendData("ins_mon", m_clsPayData.InsMon);
            }
            else if (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.M01 || m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.M02) //교통카드 : 현금영수증 일반 2자리, 소득공제삽입수정 2자리
            {
                m_clsVAN.SetSendData("ins_mon", m_clsPayData.InsMon);
            }
            else  //그외는 기존대로
            {
                m_clsVAN.SetSendData("ins_mon", m_clsPayData.InsMon.PadLeft(2, '0'));
            }

            // KSN
            m_clsVAN.SetSendData("ksn", m_clsPayData.Ksn);

            //트렉2 암복호화여부
            if(!m_clsPayData.TRACK2_CRYPT)
            {
                // When track 2 is not encrypted, "N" or "X" becomes "X" and any other value
                // becomes "Z". Running this twice is stable: "P" becomes "Z", then stays "Z".
                if (m_clsVAN.GetSendData("ipek_yn") == "N" || m_clsVAN.GetSendData("ipek_yn") == "X")
                    m_clsVAN.SetSendData("ipek_yn", "X");
                else
                    m_clsVAN.SetSendData("ipek_yn", "Z");
            }

            // TRACK2
            m_clsVAN.SetSendData("track_2", m_clsPayData.TRACK2);

            // TRACK3
            m_clsVAN.SetSendData("track_3", m_clsPayData.TRACK3);

            // FALLBACK_CODE("00":정상, "04":IC-fallback, "99":MS-fallback)
            m_clsVAN.SetSendData("fallback_code", m_clsPayData.FallBack_Cd);

            // EMV-DATA
            m_clsVAN.SetSendData("emv_data", m_clsPayData.EMV_Data);
            // This is "1" only for IC transactions with EMV data present, otherwise "0".
            if (m_clsPayData.TX_Type == ClsEnum.ENUM_TX_TYPE.IC && !String.IsNullOrEmpty(m_clsPayData.EMV_Data))
                m_clsVAN.SetSendData("emv_data_cd", "1");
            else
                m_clsVAN.SetSendData("emv_data_cd", "0");

            // 비밀번호
            m_clsVAN.SetSendData("passwd", m_clsPayData.PinData);

            //서명
            if (!String.IsNullOrEmpty(m_clsPayData.SignData))
            {
                // The sign_info and sign_data pair is set only when a signature exists.
                // MakeNetcVAN clears SignData before calling this, so a rebuilt cancel packet adds
                // no new signature.
                m_clsVAN.SetSendData("sign_info", "TN01YYRD");
                m_clsVAN.SetSendData("sign_data", m_clsPayData.SignData);
            }

            //유류
            if (!String.IsNullOrEmpty(m_clsRecvJson.OIL_CODE))
            {
                // The fuel fields are all sent together, and only when an oil code is present.
                m_clsVAN.SetSendData("oil_kind", m_clsRecvJson.OIL_KIND);
                m_clsVAN.SetSendData("oil_code", m_clsRecvJson.OIL_CODE);
                m_clsVAN.SetSendData("oil_meter", m_clsRecvJson.OIL_METER);
                m_clsVAN.SetSendData("oil_price", m_clsRecvJson.OIL_PRICE);
                m_clsVAN.SetSendData("oil_credit_date", m_clsRecvJson.OIL_CREDIT_DATE);
            }

            return true;
        }

        /// <summary>
        /// 거래 전문 송신 데이터 생성
        /// </summary>
        public bool BizSendVAN(ClsEnum.ENUM_PROC_CD param_proc_cd, ClsEnum.ENUM_WORK_CD param_work_cd, ClsSerial p_cls_serial, ClsPayData p_clsPayData = null)
        {
            // These assignments must come first, because every builder and response handler reads
            // the codes and the reader.
            m_ePROC_CODE = param_proc_cd;
            m_eWORK_CODE = param_work_cd;

            // A missing reader or missing payment data falls back to the application-wide IC
            // reader and payment objects.
            if (p_cls_serial == null)
                m_cls_serial = App.g_clsSerial_IC;
            else
                m_cls_serial = p_cls_serial;

            if (p_clsPayData == null)
                m_clsPayData = App.g_clsPayData;
            else
                m_clsPayData = p_clsPayData;

            try
            {
                // The packet type chosen here controls the PAY-only header fields, the PAY check
                // in MakeNetcVAN, and whether a cancel packet is stored later.
                switch (param_proc_cd)
                {
                    case ClsEnum.ENUM_PROC_CD.D01:
                        m_clsVAN.Init("MDL", ClsConfig.m_sServer_Conn);
                        break;
                    case ClsEnum.ENUM_PROC_CD.D03:
                        m_clsVAN.Init("KIF", ClsConfig.m_sServer_Conn);
                        break;
                    case ClsEnum.ENUM_PROC_CD.D04:
                        m_clsVAN.Init("KEY", ClsConfig.m_sServer_Conn);
                        break;
                    default:
                        m_clsVAN.Init("PAY", ClsConfig.m_sServer_Conn);
                        break;
                }

                if (!BizSendVan_Header())
                    return false;

                switch (param_proc_cd)
                {
                    case ClsEnum.ENUM_PROC_CD.D01:
                        m_clsVAN.SetSendData("taxno", m_clsRecvJson.TAX_NO);
                        // The reserved field for D01 is "VER", then the reader firmware date, a
                        // 0x0F separator, and the MAC address.
                        String l_sReserved = String.Format("VER{0}{1}{2}", m_cls_serial.GetDongleInfo("strSwDate"), '\x0F', ClsConfig.m_strMACAddr);
                        m_clsVAN.SetSendData("reserved", l_sReserved);
                        break;
                    case ClsEnum.ENUM_PROC_CD.D03:
                        m_clsVAN.SetSendData("taxno", ClsConfig.m_sBusi_No);
                        // D03 and D04 send the business number and key version that the reader
                        // returned. D04 also sends the reader's KSN and encrypted key-state data.
                        m_clsVAN.SetSendData("pub_key_ver", m_cls_serial.GetRecvData("strEncKeyVer"));
                        break;
                    case ClsEnum.ENUM_PROC_CD.D04:
                        m_clsVAN.SetSendData("taxno", ClsConfig.m_sBusi_No);
                        m_clsVAN.SetSendData("pub_key_ver", m_cls_serial.GetRecvData("strEncKeyVer"));
                        m_clsVAN.SetSendData("ksn", m_cls_serial.GetRecvData("strKsn"));
                        m_clsVAN.SetSendData("enc_data", m_cls_serial.GetRecvData("strStateEncKeyInfo"));
                        break;
                    default:
                        // The order of these calls matters. PayData reads ipek_yn from the header
                        // and overrides emv_data_cd, and UserData reads the payment data. The
                        // return values of Cencel, PayData and UserData are ignored.
                        if (!BizSendVan_AMT())
                            return false;
                        BizSendVan_Cencel();
                        BizSendVan_PayData();
                        BizSendVan_UserData();
                        break;
                }

                // The number 15 is passed unchanged to every VANTrans call in this class. Passing
                // null sends the freshly built buffer, unlike the stored packet in SendNetcVAN.
                int l_nResult = m_clsVAN.VANTrans(15, null);
                // A positive result processes the reply. A result of -99 processes it only if the
                // host declined. If -99 comes with "0000", the approval is reversed through a
                // network cancel. Zero and any other negative result return false.
                if (l_nResult > 0)
                    return BizRecvVAN();
                else if (l_nResult == -99)
                {
                    if (m_clsVAN.GetRecvData("res_code").Trim() != "0000")
                    {
                        return BizRecvVAN();
                    }
                    else
                    {
                        return BizNetcVAN("VAN 통신실패", "NC00", "NC02");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any builder or from VANTrans is logged and ends the call with
                // false.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
            }

            return false;
        }
        #endregion

        #region 응답데이터 처리(Function)
        /// <summary>
        /// 수신 전문  응답코드
        /// </summary>
        private bool BizRecvVanHeader()
        {
            // The response code is fully trimmed, while the message parts are only trimmed at the
            // end. Callers compare RES_CD with "0000".
            m_clsSendJson.RES_CD = m_clsVAN.GetRecvData("res_code").Trim();     // 응답_코드 
            m_clsSendJson.RES_MSG_1 = m_clsVAN.GetRecvData("res_msg_1").TrimEnd();   // 응답_메시지_1
            m_clsSendJson.RES_MSG_2 = m_clsVAN.GetRecvData("res_msg_2").TrimEnd();   // 응답_메시지_2
            m_clsSendJson.RES_MSG_3 = m_clsVAN.GetRecvData("res_msg_3").TrimEnd();   // 응답_메시지_3
            m_clsSendJson.RES_MSG_4 = m_clsVAN.GetRecvData("res_msg_4").TrimEnd();   // 응답_메시지_4
            m_clsSendJson.RES_MSG = String.Empty;

            // Non-empty parts are joined with single spaces. For example, parts "A", "", "B", ""
            // give "A B".
            if (m_clsSendJson.RES_MSG_1.Length > 0) m_clsSendJson.RES_MSG += m_clsSendJson.RES_MSG_1;
            if (m_clsSendJson.RES_MSG_2.Length > 0) m_clsSendJson.RES_MSG += (m_clsSendJson.RES_MSG.Length > 0 ? " " : "") + m_clsSendJson.RES_MSG_2;
            if (m_clsSendJson.RES_MSG_3.Length > 0) m_clsSendJson.RES_MSG += (m_clsSendJson.RES_MSG.Length > 0 ? " " : "") + m_clsSendJson.RES_MSG_3;
            if (m_clsSendJson.RES_MSG_4.Length > 0) m_clsSendJson.RES_MSG += (m_clsSendJson.RES_MSG.Length > 0 ? " " : "") + m_clsSendJson.RES_MSG_4;

            m_clsSendJson.TERM_ID = m_clsVAN.GetRecvData("term_id");      // 단말기_일련번호
            m_clsSendJson.POS_ID = m_clsVAN.GetRecvData("cat_serial");      // 단말기_일련번호(CAT)
            m_clsSendJson.POS_CD = m_clsVAN.GetRecvData("biz_code");      // 단말기_사업자코드
            // PROC_CODE holds the first three bytes of the returned proc_type. BizRecvVanData
            // branches on it, so this method must run before that one.
            m_clsSendJson.PROC_CODE = ClsString.SubStringB(m_clsVAN.GetRecvData("proc_type"), 0, 3);                         // 응답 전문_처리구분
            m_clsSendJson.OTX_DT = m_clsVAN.GetRecvData("tx_date");      // 거래일시
            m_clsSendJson.IPEK_YN = m_clsVAN.GetRecvData("ipek_yn");

            return true;
        }

        /// <summary>
        /// 수신 전문  응답데이터
        /// </summary>
        private bool BizRecvVanData()
        {
            // The returned card number is kept raw or masked depending on the process code that
            // the reply reports.
            string l_sMasking_cdno = m_clsVAN.GetRecvData("masking_cdno");

            if (m_clsSendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.C01) ||
                 m_clsSendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.M01) ||
                 m_clsSendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.M02))
            {
                // For C01, M01 and M02, values of length 10 or 11 stay unmasked. So does a value
                // starting with "154420" when the request turns masking off. Everything else goes
                // through GetMaskingCdno.
                if (l_sMasking_cdno.Length == 10 || l_sMasking_cdno.Length == 11 || ((l_sMasking_cdno.StartsWith("154420") && ClsString.NvlToBool(m_clsRecvJson.CASHCD_NOMASK_YN))))
                    m_clsSendJson.CARD_BIN = l_sMasking_cdno;
                else
                    m_clsSendJson.CARD_BIN = ClsFunc.GetMaskingCdno(l_sMasking_cdno, false);                                //마스킹 카드번호 (AES 암호화 시)
            }
            else if (m_clsSendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.C02))             // 카드번호
            {
                m_clsSendJson.CARD_BIN = l_sMasking_cdno;
            }
            else if (m_clsSendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.A16) && m_clsSendJson.WORK_CODE == ClsString.ToEDesc(ClsEnum.ENUM_WORK_CD.SEARCH))
            {
                // For A16 with SEARCH, the raw value goes into both OTC_NO and CARD_BIN, unmasked.
                m_clsSendJson.OTC_NO = l_sMasking_cdno;    //간편결제
                m_clsSendJson.CARD_BIN = l_sMasking_cdno;    //OK간편결제_업무코드07(OTC발급) 응답시 숫자 카드번호내려옴, OTC번호 화면에서 카드번호 끔.
            }
            else
            {
                m_clsSendJson.CARD_BIN = ClsFunc.GetMaskingCdno(l_sMasking_cdno, false);                                //마스킹 카드번호 (AES 암호화 시)
            }

            if (m_clsSendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.M01))
            {
                // CUST_DATA is filled from emv_data only for M01 searches whose MP_GBN starts with
                // "N"; otherwise it keeps its earlier value.
                if (m_clsRecvJson.MP_GBN.StartsWith("N") && m_clsRecvJson.WORK_CODE == ClsString.ToEDesc(ClsEnum.ENUM_WORK_CD.SEARCH))
                {
                    m_clsSendJson.CUST_DATA = m_clsVAN.GetRecvData("emv_data");   //고객정보_교통카드 잔액조회시
                }
            }

            m_clsSendJson.AC_CODE = m_clsVAN.GetRecvData("ac_code");      // 발급사코드
            m_clsSendJson.AC_NAME = m_clsVAN.GetRecvData("ac_name");      // 발급사명
            m_clsSendJson.CC_CODE = m_clsVAN.GetRecvData("cc_code");      // 매입사코드
            m_clsSendJson.CC_NAME = m_clsVAN.GetRecvData("cc_name");      // 매입사명
            m_clsSendJson.MCHT_NO = m_clsVAN.GetRecvData("mcht_no");      // 가맹점번호
            m_clsSendJson.INS_MON = m_clsVAN.GetRecvData("ins_mon");      // 할부개월
            // Amounts come back through TrimAMT, matching how they were trimmed before being
            // padded for sending.
            m_clsSendJson.TOT_AMT = ClsString.TrimAMT(m_clsVAN.GetRecvData("tot_amt"));//총금액
            m_clsSendJson.ORG_AMT = ClsString.TrimAMT(m_clsVAN.GetRecvData("org_amt"));//공급가
            m_clsSendJson.DUTY_AMT = ClsString.TrimAMT(m_clsVAN.GetRecvData("duty_amt"));//부가세
            m_clsSendJson.SVC_AMT = ClsString.TrimAMT(m_clsVAN.GetRecvData("svc_amt"));//봉사료
            m_clsSendJson.TAX_AMT = ClsString.TrimAMT(m_clsVAN.GetRecvData("tax_amt"));//면세
            m_clsSendJson.POINT_INFO = m_clsVAN.GetRecvData("point_amt");      // 포인트_정보
            m_clsSendJson.AUTH_NO = m_clsVAN.GetRecvData("auth_no");      // 승인번호
            m_clsSendJson.POINT_AUTH_NO = m_clsVAN.GetRecvData("point_auth_no");      // 포인트_승인번호
            m_clsSendJson.AT_TYPE = m_clsVAN.GetRecvData("at_type");      // AT_TYPE
            m_clsSendJson.CARD_TYPE = m_clsVAN.GetRecvData("cd_type");      // 카드구분(0:신용,1:체크)
            m_clsSendJson.USER_DATA = m_clsVAN.GetRecvData("user_data");      // 부가정보
            m_clsSendJson.TX_NO = m_clsVAN.GetRecvData("tx_no");          //포인트통합조회용 tx_no
            m_clsSendJson.MTRS_NO = m_clsVAN.GetRecvData("mtrs_no");         //포인트통합조회용 mtrs_no
            m_clsSendJson.TRANS_NO = m_clsVAN.GetRecvData("trans_no");       // 거래_일련번호
            m_clsSendJson.PRINT_CD = m_clsVAN.GetRecvData("print_code");      // 프린트 코드
            m_clsSendJson.PRTMSG_1 = m_clsVAN.GetRecvData("print_msg_1");      // 프린트 메세지 1~4 
            m_clsSendJson.PRTMSG_2 = m_clsVAN.GetRecvData("print_msg_2");
            m_clsSendJson.PRTMSG_3 = m_clsVAN.GetRecvData("print_msg_3");
            m_clsSendJson.PRTMSG_4 = m_clsVAN.GetRecvData("print_msg_4");
            m_clsSendJson.MC_CODE = m_clsVAN.GetRecvData("mc_code");      // 이통사코드
            m_clsSendJson.MC_DATA = m_clsVAN.GetRecvData("mc_data");      // 이통사데이터
            m_clsSendJson.RESERVED = m_clsVAN.GetRecvData("reserved");      // 예비데이터
            m_clsSendJson.RESERVED_1 = m_clsVAN.GetRecvData("reserved_1");      // 예비데이터1
            m_clsSendJson.RESERVED_2 = m_clsVAN.GetRecvData("reserved_2");      // 예비데이터2
            m_clsSendJson.RESERVED_3 = m_clsVAN.GetRecvData("reserved_3");      // 예비데이터3

            return true;
        }

        /// <summary>
        /// 응답 전문 수신 데이터 반영
        /// </summary>
        /// <returns>성공여부 반환</returns>
        private bool BizRecvVAN()
        {
            // This method returns false only on a terminal ID mismatch. Declines still return
            // true, so callers must check RES_CD.
            bool l_bRes = true;

            // Both IDs are trimmed before comparison. On a mismatch no response data is copied and
            // no cancel is attempted.
            if (m_clsVAN.GetSendData("term_id").Trim() != m_clsVAN.GetRecvData("term_id").Trim())
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, String.Format("POS<-VAN : 단말기ID 오류 => 요청TID[{0}] 응답TID[{1}]", m_clsVAN.GetSendData("term_id"), m_clsVAN.GetRecvData("term_id")));
                return false;
            }

            BizRecvVanHeader(); //공통 헤더 데이터

            if (m_clsSendJson.RES_CD == "0000")
            {
                switch (m_ePROC_CODE)
                {
                    // The key and information processes copy only their own fields. The full
                    // payment mapping and cancel storage apply only to PAY processes.
                    case ClsEnum.ENUM_PROC_CD.D01:
                        m_clsSendJson.MCHT_NAME = m_clsVAN.GetRecvData("mcht_name");   //가맹점 상호명
                        m_clsSendJson.ONER_NAME = m_clsVAN.GetRecvData("ceo_name");  //사업자명
                        m_clsSendJson.MCHT_ADDR = m_clsVAN.GetRecvData("mcht_addr");   //가맹점 주소
                        m_clsSendJson.MCHT_TEL_NO = m_clsVAN.GetRecvData("mcht_tel");   //가맹점 대표전화번호
                        m_clsSendJson.CALL_TEL_NO = m_clsVAN.GetRecvData("agent_tel");  //가맹점 고객센터 전화번호
                        break;
                    case ClsEnum.ENUM_PROC_CD.D03:
                        m_clsSendJson.KEY_DOWN_RANDOM = m_clsVAN.GetRecvData("random"); //화이트키 복호화용 Random Number
                        m_clsSendJson.KEY_DOWN_HASH = m_clsVAN.GetRecvData("hash"); //] 공개키 HASH
                        m_clsSendJson.KEY_DOWN_SIGN = m_clsVAN.GetRecvData("sign"); //공개키 SIGN
                        break;
                    case ClsEnum.ENUM_PROC_CD.D04:
                        m_clsSendJson.KEY_DOWN_ENC_DATA = m_clsVAN.GetRecvData("enc_data"); //복호화 PIN_KEY / ACI_KEY
                        break;
                    default:
                        #region VAN 결과 후처리

                        if (m_clsPayData != null)
                        {
                            // The chip check applies only to A01 or A02 approvals read by IC. It
                            // runs before any response data is copied, so an issuer-auth failure
                            // skips the normal mapping.
                            if ((m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A01 || m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A02) && m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.APPROVE && m_clsPayData.TX_Type == ClsEnum.ENUM_TX_TYPE.IC)
                            {
                                String fchip_flag = m_clsVAN.GetRecvData("fchip_flag");
                                m_clsPayData.EMV_Data = m_clsVAN.GetRecvData("emv_data");

                                if (ClsString.NvlToBool(fchip_flag))
                                {
                                    // After the reply, a window message is sent, and the card's
                                    // ResCd is then checked as it stands.
                                    ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_IC_2NDGR, 0);

                                    // When keydata_dl is "2", only ResCd "13" triggers a network
                                    // cancel. Otherwise any ResCd other than "00" does. IC_FCode
                                    // records the code for the cancel packet.
                                    if (m_clsVAN.GetRecvData("keydata_dl") == "2")
                                    {
                                        if (m_clsPayData.ResCd == "13")
                                        {
                                            m_clsPayData.IC_FCode = m_clsPayData.ResCd;
                                            return BizNetcVAN("발급사인증 실패", "NC01", "NC03");
                                        }
                                    }
                                    else if (m_clsPayData.ResCd != "00")
                                    {
                                        m_clsPayData.IC_FCode = m_clsPayData.ResCd;
                                        return BizNetcVAN("발급사인증 실패", "NC01", "NC03");
                                    }
                                }
                            }
                        }
                
                        BizRecvVanData();

                        // MakeNetcVAN("2") turns the send buffer into a cancel request for this
                        // approval. If the transaction does not qualify, the approved result is
                        // returned without storing anything.
                        if (!MakeNetcVAN("2"))
                        {
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, String.Format("POS<-VAN : 직전취소 대상 아님"));
                            return l_bRes;
                        }

                        int l_nLength = 0;
                        byte[] l_arrPKT;

                        // The rebuilt cancel packet is serialized and saved under "BTC" with the
                        // reader, so SendNetcVAN can replay it later by connection ID.
                        l_nLength = m_clsVAN.MakeEncSpec(out l_arrPKT);
                        
                        if(l_nLength > 0)
                        {
                            // A failed save is only logged. The method still returns true for the
                            // approved transaction.
                            if (App.g_clsPosConnData.Save_ConnID_Data("BTC", l_nLength, l_arrPKT, m_cls_serial))
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, String.Format("POS<-VAN : 직전취소 데이터 생성 성공"));
                            }
                            else
                            {
                                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, String.Format("POS<-VAN : 직전취소 데이터 생성 오류"));
                            }
                        }
                        else
                        {
                            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, String.Format("POS<-VAN : 직전취소 데이터 생성 오류"));
                        }
                        
                        #endregion
                        break;
                }//end switch
            }
            else
            {
                switch (m_ePROC_CODE)
                {
                    case ClsEnum.ENUM_PROC_CD.D01:
                    case ClsEnum.ENUM_PROC_CD.D03:
                    case ClsEnum.ENUM_PROC_CD.D04:
                        break;
                    default:
                        // Declined PAY replies still copy card and message data into the result,
                        // while declined key processes copy only the header.
                        BizRecvVanData();
                        break;
                }//end switch
            }

            return l_bRes;
        }

        /// <summary>
        /// IC망취소 처리
        /// </summary>
        /// <param name="param_str_gubun">구분값(페이백,시스템오류................</param>
        /// <param name="param_s_succCd">성공여부 MSG CODE</param>
        /// <param name="param_s_errCd">실패여부 MSG CODE</param>
        /// <returns></returns>
        private bool BizNetcVAN(String param_str_gubun, String param_s_succCd, String param_s_errCd)
        {
            // "3" marks an immediate network cancel. If MakeNetcVAN rejects the transaction, this
            // returns false and BizSendVAN passes that result on.
            if (!MakeNetcVAN("3"))
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, String.Format("POS<-VAN : 망취소 대상아님. PROC_CODE[{0}] WORK_CODE[{1}]", ClsString.ToEDesc(m_ePROC_CODE), ClsString.ToEDesc(m_eWORK_CODE)));
                return false;
            }

            // The send buffer now holds the cancel request built by MakeNetcVAN, so this call
            // sends the cancel and not the original request.
            if (m_clsVAN.VANTrans(15, null) > 0)
            {
                //VAN응답 정보 설정
                BizRecvVanHeader();
                String l_sUserAuthNoData = m_clsVAN.GetRecvData("auth_no");
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, $"{param_str_gubun} 망취소 처리결과 [{m_clsSendJson.RES_CD}][{m_clsSendJson.RES_MSG}][{l_sUserAuthNoData}]");
                // RES_MSG_1 is cleared after logging, and then SetResData sets the success or
                // error code passed in by the caller.
                m_clsSendJson.RES_MSG_1 = "";

                
                if (m_clsSendJson.RES_CD == "0000")
                    m_clsSendJson.SetResData(param_s_succCd, ClsEnum.ENUM_RES_CODE.VCAT);
                else
                    m_clsSendJson.SetResData(param_s_errCd, ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                // When no reply arrives, the error code is set and the log shows whatever RES_CD
                // and AUTH_NO were already in the result.
                m_clsSendJson.SetResData(param_s_errCd, ClsEnum.ENUM_RES_CODE.VCAT);
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, $"{param_str_gubun} 망취소 처리결과 [{m_clsSendJson.RES_CD}][{m_clsSendJson.RES_MSG}][{m_clsSendJson.AUTH_NO}]");
            }
            // This returns true whenever a cancel was sent, so BizSendVAN reports completion while
            // the result code shows the cancel outcome.
            return true;
        }

        /// <summary>
        /// 망취소를 위한 정보 확인
        /// </summary>
        /// <returns></returns>
        private bool MakeNetcVAN(String param_str_gubun)
        {
            // Unlike BizRecvVAN, this compares the IDs exactly, without trimming.
            if (m_clsVAN.GetSendData("term_id") != m_clsVAN.GetRecvData("term_id"))
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, String.Format("POS<-VAN : 단말기ID 오류 => 요청TID[{0}] 응답TID[{1}]", m_clsVAN.GetSendData("term_id"), m_clsVAN.GetRecvData("term_id")));
                return false;
            }

            try
            {
                // Only PAY packets with a "0000" reply qualify; there is nothing to cancel for key
                // downloads or declines.
                if (m_clsVAN.GetPKTType() != "PAY")
                    return false;

                if (m_clsVAN.GetRecvData("res_code").Trim() != "0000")
                    return false;

                // The work type must map to a non-NONE network-cancel code. The one exception is
                // mode "2" for A17 with a TBC_SEARCH reply, which skips that check.
                if (!(param_str_gubun == "2" && m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A17 && m_clsVAN.GetRecvData("work_type") == ClsString.ToEDesc(ClsEnum.ENUM_WORK_CD.TBC_SEARCH)))
                {
                    //망취소 처리 해당여부
                    if ((Int32)ClsString.GetValueFromDescription<ClsEnum.ENUM_NET_WORK_CD>(m_clsVAN.GetRecvData("work_type"), ClsEnum.ENUM_NET_WORK_CD.NONE) == 0)
                        return false;
                }

                // For A11, only an IC-fallback read ("04") is cancelled.
                if (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A11 && m_clsPayData.FallBack_Cd != "04")
                    return false;

                //정상처리 응답 되었다면, 업무구분만 CP추가
                ClsEnum.ENUM_WORK_CD l_eWorkCd = ClsEnum.ENUM_WORK_CD.NONE;
                // Approval work codes map to their cancel counterparts; for example, APPSAVE
                // becomes CANSAVE. Any other code becomes CANCEL.
                switch (m_eWORK_CODE)
                {
                    case ClsEnum.ENUM_WORK_CD.APPSAVE:
                        l_eWorkCd = ClsEnum.ENUM_WORK_CD.CANSAVE;
                        break;
                    case ClsEnum.ENUM_WORK_CD.APPUSE:
                        l_eWorkCd = ClsEnum.ENUM_WORK_CD.CANUSE;
                        break;
                    case ClsEnum.ENUM_WORK_CD.APPSALE:
                        l_eWorkCd = ClsEnum.ENUM_WORK_CD.CANSALE;
                        break;
                    case ClsEnum.ENUM_WORK_CD.ALP_APPROVE:
                        l_eWorkCd = ClsEnum.ENUM_WORK_CD.ALP_NETCAN;
                        break;
                    default:
                        l_eWorkCd = ClsEnum.ENUM_WORK_CD.CANCEL;
                        break;
                }

                m_clsVAN.SetSendData("work_type", ClsString.ToEDesc(l_eWorkCd));

                //서명데이터
                m_clsPayData.SignData = "";

                //트랙2
                if (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A14)
                {
                    m_clsPayData.TRACK2 = "";
                }
                else if (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A18)
                {
                    // For A18, the track-2 value is a fixed prefix followed by the trans_no from
                    // the reply.
                    m_clsPayData.TRACK2 = "871055" + m_clsVAN.GetRecvData("trans_no");
                }

                //비밀번호(pin - F4), 할부(C01L)
                if (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.C01)
                {
                    //첫번째 바이트는 현금영수증구분, 두번째 바이트는 인증수단을 1로세팅
                    m_clsPayData.PinData = String.Format("{0}{1}", m_clsRecvJson.CASH_GBN, "1");
                    // For C01, a TX_NEXT_FLAG of "01" empties InsMon, and BizSendVan_PayData then
                    // sends it unpadded.
                    if (m_clsRecvJson.TX_NEXT_FLAG == "01")
                        m_clsPayData.InsMon = "";
                }

                //EMV DATA(망취소시 클리)
                if (m_ePROC_CODE != ClsEnum.ENUM_PROC_CD.A11 && m_ePROC_CODE != ClsEnum.ENUM_PROC_CD.C02 && m_clsPayData.TX_Type != ClsEnum.ENUM_TX_TYPE.BC_QR)
                {
                    // EMV data is kept only for A11, C02 and BC_QR. Clearing it makes
                    // BizSendVan_PayData send emv_data_cd "0".
                    m_clsPayData.EMV_Data = "";
                }

                // Per the header's code list, "3" marks a network cancel. The original date,
                // approval numbers and transaction number come from the reply being cancelled.
                m_clsVAN.SetSendData("key_trans_cd", "3");
                m_clsVAN.SetSendData("otx_date", ClsString.SubStringB(m_clsVAN.GetRecvData("tx_date"), 0, 6)); //감사번호(원거래일자)
                m_clsVAN.SetSendData("auth_no", m_clsVAN.GetRecvData("auth_no"));   //취소_승인번호
                m_clsVAN.SetSendData("point_auth_no", m_clsVAN.GetRecvData("point_auth_no"));  //취소_포인트승인번호
                m_clsVAN.SetSendData("trans_no", m_clsVAN.GetRecvData("trans_no"));

                //망취소 데이터 생성
                BizSendVan_PayData();
                BizSendVan_UserData();

                //OK캐쉬백 특약일 경우
                if (m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A17)
                {
                    // A17 overrides the values just written: key_trans_cd becomes "4" and
                    // user_data is emptied. These lines must stay after BizSendVan_UserData, or
                    // that call would write user_data back.
                    m_clsVAN.SetSendData("key_trans_cd", "4");
                    m_clsVAN.SetSendData("trans_no", m_clsVAN.GetRecvData("trans_no"));
                    m_clsVAN.SetSendData("user_data", "");
                }
            }
            catch (Exception ex)
            {
                // An exception while rebuilding marks the transaction as not cancellable. Both
                // callers treat that as "not a cancel target".
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// 저장된 직전취소 전문 전송
        /// </summary>
        public bool SendNetcVAN(ClsPayConnData p_cls_conn_data, String param_s_ConnID, bool bPosNetCancel = false)
        {
            bool l_bRes = false;

            try
            {
                // R109 is set first, so a missing stored packet or a failed send still leaves that
                // result code.
                m_clsSendJson.SetResData("R109", ClsEnum.ENUM_RES_CODE.VCAT);

                byte[] p_arrRecvData;
                // The packet saved by BizRecvVAN under "BTC" is looked up by connection ID. If
                // none exists, nothing is sent.
                if (!p_cls_conn_data.Get_ConnID_Data("BTC", param_s_ConnID, out p_arrRecvData))
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, String.Format("직전취소 데이터 없음 CONN_ID : [{0}]", param_s_ConnID));
                    return false;
                }

                m_clsVAN.Init("PAY", ClsConfig.m_sServer_Conn);
                m_clsVAN.SetSendData("strSpecCode", "PAY");

                // The stored bytes are sent as they are, in place of a buffer built by this class.
                if (m_clsVAN.VANTrans(15, p_arrRecvData) > 0)
                {
                    BizRecvVanHeader();

                    if (m_clsSendJson.RES_CD == "0000")
                    {
                        // If the caller asked for a POS network cancel of a request whose work
                        // code is NET_CANCEL, card data and reader info are not copied.
                        if (!(bPosNetCancel && m_clsRecvJson.WORK_CODE == ClsString.ToEDesc(ClsEnum.ENUM_WORK_CD.NET_CANCEL)))
                        {
                            BizRecvVanData();

                            // Reader details come from the serial object saved with the packet. A
                            // PAD reader reports strSwName as its certification ID; other readers
                            // report strSwVer.
                            ClsSerial l_ClsSerial = p_cls_conn_data.m_BTC_ClsSerial;
                            if (l_ClsSerial != null)
                            {
                                m_clsSendJson.READER_INFO = new ClsReaderInfo();
                                m_clsSendJson.READER_INFO.READER_PORT = l_ClsSerial.PortNum.ToString();
                                m_clsSendJson.READER_INFO.READER_SERIAL_NO = l_ClsSerial.GetDongleInfo("strModuleID");
                                m_clsSendJson.READER_INFO.READER_FIRM_VER = l_ClsSerial.GetDongleInfo("strSwDate");
                                m_clsSendJson.READER_INFO.READER_NO = ClsString.ToEDesc(l_ClsSerial.m_nSpec_Type);
                                if (l_ClsSerial.m_nSpec_Type == TYPE_SPEC.PAD)
                                {
                                    m_clsSendJson.READER_INFO.READER_CERT_ID = l_ClsSerial.GetDongleInfo("strSwName");
                                }
                                else
                                {
                                    m_clsSendJson.READER_INFO.READER_CERT_ID = l_ClsSerial.GetDongleInfo("strSwVer");
                                }
                            }
                        }

                        // Success is reported only for a "0000" reply. Any other reply, or no
                        // reply, returns false.
                        l_bRes = true;
                    }
                }

                if (bPosNetCancel)
                {
                    // For NET_CANCEL requests the result is reset to R109 and RES_MSG_1 is cleared
                    // after the send. The return value still reflects the host reply.
                    if (m_clsRecvJson.WORK_CODE == ClsString.ToEDesc(ClsEnum.ENUM_WORK_CD.NET_CANCEL))
                    {
                        m_clsSendJson.RES_MSG_1 = "";
                        m_clsSendJson.SetResData("R109", ClsEnum.ENUM_RES_CODE.VCAT);
                        ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, String.Format("DLL 수신오류 직전취소 처리결과 [{0}][{1}][{2}][{3}]", m_clsSendJson.RES_CD, m_clsSendJson.RES_MSG, m_clsVAN.GetRecvData("auth_no"), param_s_ConnID));
                    }
                    else
                    {
                        ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, String.Format("포스 직전취소 처리결과 [{0}][{1}][{2}][{3}]", m_clsSendJson.RES_CD, m_clsSendJson.RES_MSG, m_clsSendJson.AUTH_NO, param_s_ConnID));
                    }
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, String.Format("응답전송 오류 직전취소 처리결과 [{0}][{1}][{2}][{3}]", m_clsSendJson.RES_CD, m_clsSendJson.RES_MSG, m_clsSendJson.AUTH_NO, param_s_ConnID));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method returns false with the R109 result set
                // above.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
            }

            return l_bRes;
        }
        #endregion
    }
}
