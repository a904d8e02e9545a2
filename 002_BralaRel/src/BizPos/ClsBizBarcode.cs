/*
 * Runs one barcode or QR payment from start to end as soon as an instance is constructed. It uses
 * the pay data and the JSON request/response objects it shares with ClsBizMain. The constructor
 * derives a barcode type from the current process code. ServiceMain then cleans TRACK2, detects or
 * adjusts the type, rewrites the process and work codes, and dispatches. BC_QR text is TLV-parsed
 * and may prompt for an AID choice before signing; ALIPAY goes straight to its own VAN call, and
 * the other types sign through Biz_Sign and send through ClsBizMain. An RQ answer for BC_QR or
 * ALIPAY is polled again with repeated VAN queries, and ALIPAY polling may end in an ALP_NETCAN
 * request.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Windows.Forms;

namespace BralaRel.BizPos
{
    public class ClsBizBarcode
    {
        /// <summary>
        /// Transaction data shared with ClsBizMain. This class rewrites TX_Type, TRACK2, EMV_Data,
        /// FallBack_Cd, AID_Data and USER_DATA on it in place.
        /// </summary>
        private ClsPayData m_clsPayData;
        private ClsBizMain m_clsBizMain;
        /// <summary>
        /// Values of tag 4F collected by BC_QR_TLVParser, capped at nine entries. Biz_BC_QR offers
        /// a choice among them only when there are two or more.
        /// </summary>
        private System.Collections.ArrayList m_arr_Aid_list;
        public ClsRecvJson m_clsRecvJson;
        /// <summary>
        /// Both JSON objects come from ClsBizMain, but the retry loops pass m_clsSendJson by ref to
        /// InitSendJson, so the reference held here can be reassigned there.
        /// </summary>
        public ClsSendJson m_clsSendJson;
        /// <summary>
        /// Starts from the process code and may be replaced in ServiceMain, either by content
        /// detection or by the USER_DATA check. Biz_Sign and Biz_SendVAN branch on the final value.
        /// </summary>
        private ClsEnum.ENUM_BARCODE_TYPE m_eBARCOCE_TYPE;

        /// <summary>
        /// Taken from the pay data, with ServiceMain falling back to App.g_clsSerial_IC when it is
        /// null. Every reply and error is sent through it.
        /// </summary>
        private ClsSerial m_clsSerial;

        public ClsBizBarcode(ClsBizMain p_cls, ClsPayData p_cls_data)
        {
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.BAR, "바코드 서비스 생성");
            try
            {
                m_clsBizMain = p_cls;
                m_clsPayData = p_cls_data;
                m_clsSerial = m_clsPayData.Cls_Res_Serial;
                m_arr_Aid_list = new System.Collections.ArrayList();
                m_clsRecvJson = m_clsBizMain.m_clsRecvJson;
                m_clsSendJson = m_clsBizMain.m_clsSendJson;

                // The type must be set before ServiceMain runs, because ServiceMain reads it to
                // decide whether TRACK2 has to be examined.
                m_eBARCOCE_TYPE = ProcCodeBarType();

                // The whole transaction, including the VAN calls and the final reply, runs inside
                // the constructor, so creating the object is what starts it.
                ServiceMain();
            }
            catch (Exception ex)
            {
                // Any exception from the flow is logged and answered with the generic R999 error.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.BAR, ex.ToString());
                m_clsBizMain.Biz_Res_Send_Error("R999", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }
        }

        ~ClsBizBarcode()
        {

        }

        /// <summary>
        /// 바코드 구분자로 바코드 구분
        /// </summary>
        /// <returns></returns>
        private ClsEnum.ENUM_BARCODE_TYPE ProcCodeBarType()
        {
            ClsEnum.ENUM_BARCODE_TYPE return_Val;

            // Only A13, A14, A16 and A18 name a barcode type directly. Any other process code, A01
            // included, yields NONE, so ServiceMain detects the type from TRACK2 instead.
            switch (m_clsBizMain.m_ePROC_CODE)
            {
                case ClsEnum.ENUM_PROC_CD.A13: // 신세계
                    return_Val = ClsEnum.ENUM_BARCODE_TYPE.SSGPAY;
                    break;
                case ClsEnum.ENUM_PROC_CD.A14: // 제로페이
                    return_Val = ClsEnum.ENUM_BARCODE_TYPE.ZEROPAY;
                    break;
                case ClsEnum.ENUM_PROC_CD.A16: // 카카오페이
                    return_Val = ClsEnum.ENUM_BARCODE_TYPE.KAKAOPAY;
                    break;
                case ClsEnum.ENUM_PROC_CD.A18: // LPAY
                    return_Val = ClsEnum.ENUM_BARCODE_TYPE.LPAY;
                    break;
                default:
                    return_Val = ClsEnum.ENUM_BARCODE_TYPE.NONE;
                    break;
            }

            return return_Val;
        }

        /// <summary>
        /// 거래 타입에 따른 서비스 프로세스
        /// </summary>
        private void ServiceMain()
        {
            // When the pay data carries no serial, the IC serial is used so that error and result
            // replies still have a channel.
            if (m_clsSerial == null)
            {
                m_clsSerial = App.g_clsSerial_IC;
            }

            m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.BARCODE;
            // Line breaks are removed before TRACK2 is classified or Base64-decoded, so a trailing
            // CR or LF cannot change the result.
            m_clsPayData.TRACK2 = m_clsPayData.TRACK2.Replace("\r", "").Replace("\n", "");

            if (m_eBARCOCE_TYPE == ClsEnum.ENUM_BARCODE_TYPE.NONE)
            {
                // Content-based detection runs only when the process code did not already fix a
                // type.
                m_eBARCOCE_TYPE = ClsDefine.CheckBarcode(m_clsPayData.TRACK2);
            }
            else if (m_eBARCOCE_TYPE == ClsEnum.ENUM_BARCODE_TYPE.KAKAOPAY)
            {
                // A KAKAOPAY request whose USER_DATA starts with 3 is handled as ALIPAY. A null
                // USER_DATA throws here and ends in the constructor's R999 reply.
                if (m_clsRecvJson.USER_DATA.StartsWith("3"))
                {
                    m_eBARCOCE_TYPE = ClsEnum.ENUM_BARCODE_TYPE.ALIPAY;
                }
            }

            m_clsPayData.TRACK2_CRYPT = false;

            // Each case sets the process code the VAN layer will use; CARD_APP and BC_QR both
            // become A01.
            switch (m_eBARCOCE_TYPE)
            {
                case ClsEnum.ENUM_BARCODE_TYPE.CARD_APP:
                    m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A01;
                    break;
                case ClsEnum.ENUM_BARCODE_TYPE.BC_QR:
                    m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A01;
                    // Parsing fails on empty decoded data, on a tag, length or value running past
                    // the end, or on an exception. Each of these gives R110 before anything is
                    // sent.
                    if (BC_QR_TLVParser(m_clsPayData.TRACK2) != true)
                    {
                        m_clsBizMain.Biz_Res_Send_Error("R110", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
                        return;
                    }
                    // Biz_BC_QR returns false only when the AID choice comes back with R203 or
                    // R214. That code stays in the pay data and is what gets sent as the error.
                    if (Biz_BC_QR() != true)
                    {
                        m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                        return;
                    }
                    break;
                case ClsEnum.ENUM_BARCODE_TYPE.SSGPAY:
                    m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A13;
                    break;
                case ClsEnum.ENUM_BARCODE_TYPE.ZEROPAY:
                    m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A14;
                    break;
                case ClsEnum.ENUM_BARCODE_TYPE.KAKAOPAY:
                    m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A16;
                    // An APPROVE request for KAKAOPAY is turned into a SEARCH. The new work code
                    // is also written into m_clsSendJson.WORK_CODE, so the reply carries SEARCH
                    // instead of the requested code.
                    if (m_clsBizMain.m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.APPROVE)
                    {
                        m_clsBizMain.m_eWORK_CODE = ClsEnum.ENUM_WORK_CD.SEARCH;
                        m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A16; // 해당 타입 명확화
                        m_clsSendJson.WORK_CODE = ClsString.ToEDesc(m_clsBizMain.m_eWORK_CODE); // 해당 타입 명확화
                    }
                    break;
                case ClsEnum.ENUM_BARCODE_TYPE.ALIPAY:
                    m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A16;
                    // ALIPAY returns here, skipping both Biz_Sign and Biz_SendVAN; its own path
                    // sends the reply.
                    Biz_ALIPAY_SendVAN();
                    return;
                case ClsEnum.ENUM_BARCODE_TYPE.LPAY:
                    m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A18;
                    break;
                default:
                    // Any type not listed, NONE included, ends with R211 and no VAN call.
                    m_clsBizMain.Biz_Res_Send_Error("R211", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
                    return;
            }

            Biz_SendVAN();
        }

        /// <summary>
        /// Switches the pay data to EMV handling: the QR text moves from TRACK2 to EMV_Data, TRACK2
        /// is emptied, and FallBack_Cd defaults to 01. With zero or one AID nothing else happens
        /// and the result is true.
        /// </summary>
        private bool Biz_BC_QR()
        {
            m_clsPayData.TX_Type = ClsEnum.ENUM_TX_TYPE.BC_QR;
            m_clsPayData.FallBack_Cd = "01";
            m_clsPayData.EMV_Data = m_clsPayData.TRACK2;

            m_clsPayData.TRACK2 = "";
            // AID_Data is the AID count followed by one 16-character label per AID, chosen from
            // characters 14-15 of each value; values with any other code there add no label.
            // Because the parser keeps at most nine AIDs, the count is a single digit. For
            // example, two AIDs coded 01 and 02 give '2' followed by 'UICC Debit' and 'UICC
            // Credit', each padded to 16, 33 characters in all.
            if (m_arr_Aid_list.Count > 1)
            {
                System.Text.StringBuilder sbAid = new System.Text.StringBuilder();
                sbAid.Append(m_arr_Aid_list.Count.ToString());

                for (int Loop = 0; Loop < m_arr_Aid_list.Count; Loop++)
                {
                    if (ClsString.SubStringB((string)m_arr_Aid_list[Loop], 14, 2, false) == "01")
                        sbAid.Append("UICC Debit".PadRight(16));
                    else if (ClsString.SubStringB((string)m_arr_Aid_list[Loop], 14, 2, false) == "02")
                        sbAid.Append("UICC Credit".PadRight(16));
                    else if (ClsString.SubStringB((string)m_arr_Aid_list[Loop], 14, 2, false) == "03")
                        sbAid.Append("UICC QuasiCredit".PadRight(16));
                    else if (ClsString.SubStringB((string)m_arr_Aid_list[Loop], 14, 2, false) == "06")
                        sbAid.Append("Electronic Cash".PadRight(16));
                }

                m_clsPayData.AID_Data = sbAid.ToString();
                // The lines below read ResCd and AID_Index from the pay data right after this
                // message call returns.
                ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_SELECT_AID, 0);

                if ((m_clsPayData.ResCd == "R203") || (m_clsPayData.ResCd == "R214"))
                    return false;

                // The chosen index replaces the default fallback code, so AID_Index 3 gives 03.
                m_clsPayData.FallBack_Cd = string.Format("0{0}", m_clsPayData.AID_Index);
            }

            return true;
        }

        /// <summary>
        /// Decodes the Base64 QR text into a hex string and walks it as TLV, with two hex
        /// characters per byte. A tag is one byte, or two bytes when the first is 9F or 5F, and it
        /// is followed by a one-byte length counted in bytes. For example, '4F03112233' yields tag
        /// 4F, length 3, iLen 6 and value '112233'.
        /// </summary>
        private bool BC_QR_TLVParser(string param_s_data)
        {
            try
            {
                int Loop = 0;
                string TAG;
                string Value;

                int Tlen = 0;
                int iLen = 0;
                string TData;

                // Cleared first so that values from an earlier parse never mix with this one.
                m_arr_Aid_list.Clear();
                TData = ClsString.Base64(false, param_s_data, true, false);
                if (string.IsNullOrEmpty(TData))
                {
                    return false;
                }

                Tlen = ClsString.GetByteSize(TData);

                while (Loop < Tlen)
                {
                    // Every read is bounds-checked against Tlen, so a truncated tag, length or
                    // value fails the whole parse instead of reading short.
                    if (Loop + 2 > Tlen)
                    {
                        return false;
                    }

                    TAG = ClsString.SubStringB(TData, Loop, 2, false);
                    Loop += 2;
                    if (TAG == "9F" || TAG == "5F")
                    {
                        TAG += ClsString.SubStringB(TData, Loop, 2, false);
                        Loop += 2;
                    }

                    if (Loop + 2 > Tlen)
                    {
                        return false;
                    }
                    int iLengthOfData = ClsString.NvlToInt32(ClsString.HexStringToConvert(0, ClsString.SubStringB(TData, Loop, 2, false)));
                    Loop += 2;

                    iLen = iLengthOfData * 2;

                    if (Loop + iLen > Tlen)
                    {
                        return false;
                    }

                    Value = ClsString.SubStringB(TData, Loop, iLen, false);
                    // For tags 61 and 63 the position stays at the start of the value, so the next
                    // pass parses the nested TLVs inside it. Every other value is skipped whole.
                    if (TAG != "61" && TAG != "63")
                    {
                        Loop += iLen;
                    }

                    if (TAG == "4F")
                    {
                        if (ClsString.SubStringB(Value, 0, 4, false) == "D410") // 카카오뱅크 단말에 한해서 KPASS를 apk에서 구분처리 할 수 없어서, KPASS에 대한 처리는 VCAT 단에서 한번 필터링 하도록 처리
                        {
                            // Returning here with an empty list makes Biz_BC_QR skip the
                            // selection, so FallBack_Cd stays 01.
                            m_arr_Aid_list.Clear();
                            return true;
                        }
                        else
                        {
                            // Only the first nine 4F values are kept; later ones are parsed past
                            // and dropped.
                            if (m_arr_Aid_list.Count < 9)
                                m_arr_Aid_list.Add(Value);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.BAR, ex.ToString());
            }

            // Reached only after a logged exception.
            return false;
        }

        private void Biz_SendVAN()
        {
            // Signing comes first. If Biz_Sign returns false, the error held in the pay data is
            // sent and the VAN is never called.
            if (Biz_Sign())
            {
                // BC_QR uses its own VAN object so it can poll on RQ; every other type goes
                // through ClsBizMain.
                if (m_eBARCOCE_TYPE == ClsEnum.ENUM_BARCODE_TYPE.BC_QR)
                    Biz_BCQR_SendVAN();
                else
                    m_clsBizMain.Biz_SendVAN(m_clsSerial);
            }
            else
            {
                m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
            }
        }

        private void Biz_BCQR_SendVAN()
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "VAN통신 처리 [BCQR]");
            // The VAN object shares the request and response JSON, so its result codes are read
            // straight from m_clsSendJson afterwards.
            ClsBizVAN objClsBizVAN = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
            if (objClsBizVAN.BizSendVAN(m_clsBizMain.m_ePROC_CODE, m_clsBizMain.m_eWORK_CODE, m_clsSerial, m_clsPayData))
            {
                // Polling runs before the reply, so the reply carries the final polled result
                // rather than the first RQ.
                Biz_Retry_BCQR(m_clsSerial, objClsBizVAN);
                m_clsBizMain.Biz_Res_Send_Data(m_clsSerial);
            }
            else
            {
                // A failed first VAN call gives R205 and no polling.
                m_clsBizMain.Biz_Res_Send_Error("R205", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        /// <summary>
        /// Follows the same flow as Biz_BCQR_SendVAN with the ALIPAY polling. That polling may end
        /// in a cancel that sets NC00 or NC02 before the reply is sent.
        /// </summary>
        private void Biz_ALIPAY_SendVAN()
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "VAN통신 처리 [알리페이]");
            ClsBizVAN objClsBizVAN = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
            if (objClsBizVAN.BizSendVAN(m_clsBizMain.m_ePROC_CODE, m_clsBizMain.m_eWORK_CODE, m_clsSerial, m_clsPayData))
            {
                Biz_Retry_ALIPAY(m_clsSerial, objClsBizVAN);
                m_clsBizMain.Biz_Res_Send_Data(m_clsSerial);
            }
            else
            {
                m_clsBizMain.Biz_Res_Send_Error("R205", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        /// <summary>
        /// Returns true when the work code needs no PIN or signature, or when the needed signature
        /// succeeded, and false only when Biz_Send_Sign fails. ZEROPAY, and any type not listed,
        /// takes no signature.
        /// </summary>
        private bool Biz_Sign()
        {
            if (!ClsDefine.CheckPinAndSign(m_clsBizMain.m_eWORK_CODE))
            {
                BralaRel.Common.ClsLog.Log(BralaRel.Common.Log_LevelsT.INFO, BralaRel.Common.Log_RolesT.BAR, string.Format("SIGN 처리 대상아님"));
                return true;
            }
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.BAR, "SIGN 처리");

            switch (m_eBARCOCE_TYPE)
            {
                case ClsEnum.ENUM_BARCODE_TYPE.SSGPAY:
                case ClsEnum.ENUM_BARCODE_TYPE.BC_QR:
                case ClsEnum.ENUM_BARCODE_TYPE.CARD_APP:
                case ClsEnum.ENUM_BARCODE_TYPE.LPAY:
                    if (!m_clsBizMain.Biz_Send_Sign(m_clsPayData, true, true))
                        return false;
                    break;
                case ClsEnum.ENUM_BARCODE_TYPE.KAKAOPAY:
                    // Only the first character of USER_DATA matters. KAKAOPAY signs only on
                    // SCH_APPROVE or CANCEL, and only when that character is neither 2 nor 3. A
                    // SEARCH, which ServiceMain makes out of APPROVE, never signs.
                    string sUserData = ClsString.SubStringB(m_clsRecvJson.USER_DATA, 0, 1, false);
                    if (m_clsBizMain.m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.SCH_APPROVE || m_clsBizMain.m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.CANCEL)
                    {
                        if (sUserData != "2" && sUserData != "3") // 파트너사 조회거래 일때는 서명실행 x 
                        {
                            if (!m_clsBizMain.Biz_Send_Sign(m_clsPayData, true, true))
                                return false;
                        }
                    }
                    break;
            }
            return true;
        }

        public void Biz_Retry_BCQR(ClsSerial p_cls_serial, ClsBizVAN p_cls_BizVAN)
        {
            // Polling happens only when the VAN answered RQ; any other code leaves the response
            // untouched.
            if (m_clsSendJson.RES_CD == "RQ")
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "============ BCQR 재조회 =============");
                ClsMassge.SendProcMsg("거래가 지연되고 있습니다.\r\n잠시만 기다려주세요", 35);

                // Each of the 30 attempts is preceded by a 2-second sleep, so the sleeps alone add
                // up to 60 seconds before any request time.
                int retryCount = 6 * 5; // 6 * 5 = 30(sec)
                string transNo = m_clsSendJson.TRANS_NO;
                string userData = string.Format("{0}{1}{2}", m_clsSendJson.USER_DATA, '\u000F', m_clsSendJson.AC_CODE);

                for (int Loop = 0; Loop < retryCount; Loop++)
                {
                    System.Threading.Thread.Sleep(2000);
                    m_clsBizMain.InitSendJson(ref m_clsSendJson, true);
                    m_clsRecvJson.TRANS_NO = transNo;
                    m_clsPayData.USER_DATA = userData;
                    // Each poll is an A17 SEARCH. The loop stops at the first answered poll whose
                    // code is no longer RQ; otherwise the last answer stays once the attempts run
                    // out.
                    if (p_cls_BizVAN.BizSendVAN(ClsEnum.ENUM_PROC_CD.A17, ClsEnum.ENUM_WORK_CD.SEARCH, p_cls_serial, m_clsPayData))
                    {
                        if ((m_clsSendJson.RES_CD == "0000") || (m_clsSendJson.RES_CD != "RQ"))
                            break;
                    }
                }

                // The polls ran under A17, so the request's own PROC_CODE is put back into the
                // response.
                m_clsSendJson.PROC_CODE = m_clsRecvJson.PROC_CODE;

                ClsMassge.EndProcMsg();
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "=====================================");
            }

        }

        public void Biz_Retry_ALIPAY(ClsSerial p_cls_serial, ClsBizVAN p_cls_BizVAN)
        {
            if (m_clsSendJson.RES_CD == "RQ")
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "============ 알리페이 재조회 =============");
                ClsMassge.SendProcMsg("거래가 지연되고 있습니다.\r\n잠시만 기다려주세요", 35);

                // Six attempts 5 seconds apart, each sent as ALP_APPROVE under the current process
                // code.
                int retryCount = 6;
                string transNo = m_clsSendJson.TRANS_NO;
                string userData = m_clsSendJson.USER_DATA;
                bool isNetCancel = false;
                DateTime delayDT = DateTime.Now;
                for (int Loop = 0; Loop < retryCount; Loop++)
                {
                    System.Threading.Thread.Sleep(5000);
                    m_clsBizMain.InitSendJson(ref m_clsSendJson, true);
                    m_clsRecvJson.TRANS_NO = transNo;
                    // Unlike the BC_QR poll, TRANS_NO and USER_DATA are restored on the request
                    // JSON rather than on the pay data.
                    m_clsRecvJson.USER_DATA = userData;
                    if (p_cls_BizVAN.BizSendVAN(m_clsBizMain.m_ePROC_CODE, ClsEnum.ENUM_WORK_CD.ALP_APPROVE, p_cls_serial, m_clsPayData))
                    {
                        if ((m_clsSendJson.RES_CD == "0000") || (m_clsSendJson.RES_CD != "RQ"))
                            break;
                        else
                        {
                            // An answer still reading RQ on the sixth attempt triggers the cancel
                            // request.
                            if (Loop == retryCount - 1)
                            {
                                isNetCancel = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A failed poll triggers the cancel once 30 seconds have passed since
                        // polling began. With 5-second sleeps, a failure on the sixth attempt is
                        // always past 30 seconds, while one on the first attempt is not unless the
                        // request took over 25 seconds. The log shows only the Seconds component
                        // of the span.
                        TimeSpan DiffDate = DateTime.Now - delayDT;
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, $"지연조회 시간체크 - 지연시간 [{DiffDate.Seconds}초]");
                        if (DiffDate.TotalSeconds >= 30)
                        {
                            isNetCancel = true;
                            break;
                        }
                    }
                }

                // If the loop ends without either trigger, no cancel is sent and the last poll
                // result stays.
                if (isNetCancel)
                {
                    m_clsBizMain.InitSendJson(ref m_clsSendJson, true);
                    bool isRecvCan = p_cls_BizVAN.BizSendVAN(m_clsBizMain.m_ePROC_CODE, ClsEnum.ENUM_WORK_CD.ALP_NETCAN, p_cls_serial, m_clsPayData);
                    ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, $"{"알리페이"} 망취소 처리결과 [{m_clsSendJson.RES_CD}][{m_clsSendJson.RES_MSG}][{transNo}]");
                    // The cancel outcome overrides the response code: NC00 only when the cancel
                    // call succeeded with 0000, and NC02 otherwise.
                    if (isRecvCan && m_clsSendJson.RES_CD == "0000")
                    {
                        m_clsSendJson.SetResData("NC00", ClsEnum.ENUM_RES_CODE.VCAT);
                    }
                    else
                    {
                        m_clsSendJson.SetResData("NC02", ClsEnum.ENUM_RES_CODE.VCAT);
                    }
                }

                ClsMassge.EndProcMsg();
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, "=====================================");
            }
        }
    }
}
