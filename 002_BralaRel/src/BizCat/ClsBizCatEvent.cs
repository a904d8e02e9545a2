/*
 * Takes a response that a card terminal module has received, copies its fields into the send JSON
 * object held by ClsBizCatMain, and then hands control back to that object to send it. The event
 * handler casts the sender and passes it to Cat_Result_Data. That method fills the common response
 * fields and builds a display message, then fills further fields according to the packet type, and
 * ends by calling Biz_Res_Send_Data. The receive and send JSON references are copied from the main
 * object once, in the constructor. Card BIN and PIN handling also depend on the request's
 * PROC_CODE.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Collections.Generic;
using System.Windows;

// <summary>카드사 이벤트 처리</summary>

namespace BralaRel.BizCat {
    /// <summary>
    /// Has no state of its own beyond references to the main object and its two JSON objects, so
    /// each response is written straight into the main object's send data.
    /// </summary>
    public class ClsBizCatEvent {
        private ClsBizCatMain m_clsBizCatMain;
        private ClsRecvJson m_clsRecvJson;
        private ClsSendJson m_clsSendJson;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="p_cls">ClsBizCatMain</param>
        public ClsBizCatEvent(ClsBizCatMain p_cls) {
            // The JSON references are captured here and never refreshed, so the main object must
            // have created both before this constructor runs.
            m_clsBizCatMain = p_cls;
            m_clsRecvJson = m_clsBizCatMain.m_clsRecvJson;
            m_clsSendJson = m_clsBizCatMain.m_clsSendJson;
        }

        /// <summary>
        /// 인증 수신 처리
        /// </summary>
        /// <param name="sender">ClsSerialTcpCat</param>
        /// <param name="e">EventArgs</param>
        public void Event_Dongle_CAT(object sender, PublisherEventArgs e) {
            // The cast throws InvalidCastException if the event is raised by anything other than a
            // ClsSerialTcpCat.
            ClsSerialTcpCat Interface = (ClsSerialTcpCat)sender;

            Cat_Result_Data(Interface);
        }

        /// <summary>
        /// 인증 결과 처리
        /// </summary>
        /// <param name="p_cls_catSerial">CAT사 Interface Serial 모듈</param>
        public void Cat_Result_Data(ClsSerialTcpCat p_cls_catSerial) {
            ClsSerialTcpCat clsSerialTcpCat = p_cls_catSerial;

            // --------------------------
            // Send Data
            // --------------------------
            m_clsSendJson.RES_CD = clsSerialTcpCat.GetRecvData("res_code");
            // TrimEnd assumes GetRecvData returns a non-null string and removes trailing
            // whitespace before the message parts are joined below.
            m_clsSendJson.RES_MSG_1 = clsSerialTcpCat.GetRecvData("res_msg_1").TrimEnd();
            m_clsSendJson.RES_MSG_2 = clsSerialTcpCat.GetRecvData("res_msg_2").TrimEnd();
            m_clsSendJson.RES_MSG_3 = clsSerialTcpCat.GetRecvData("res_msg_3").TrimEnd();
            m_clsSendJson.RES_MSG_4 = clsSerialTcpCat.GetRecvData("res_msg_4").TrimEnd();
            m_clsSendJson.WORK_CODE = clsSerialTcpCat.GetRecvData("work_type");

            // RES_MSG is reset first so that the empty checks below see only what this response
            // produces.
            m_clsSendJson.RES_MSG = string.Empty;
            // Only the en-US setting tries the code table first; for any other language the
            // message comes from the terminal's own text lines.
            if (ClsConfig.m_sPOS_LANG == "en-US") {
                string message = ClsCode.GetResMsg(m_clsSendJson.RES_CD, ClsEnum.ENUM_RES_CODE.CAT, false);
                if (!string.IsNullOrEmpty(message)) {
                    m_clsSendJson.RES_MSG = message;
                }
            }

            // Non-empty parts are joined with single spaces, so "Approved", "", "Thank you", ""
            // gives "Approved Thank you" with no double space.
            if (string.IsNullOrEmpty(m_clsSendJson.RES_MSG)) {
                if (m_clsSendJson.RES_MSG_1.Length > 0) {
                    m_clsSendJson.RES_MSG += m_clsSendJson.RES_MSG_1;
                }
                if (m_clsSendJson.RES_MSG_2.Length > 0) {
                    m_clsSendJson.RES_MSG += (m_clsSendJson.RES_MSG.Length > 0 ? " " : "") + m_clsSendJson.RES_MSG_2;
                }
                if (m_clsSendJson.RES_MSG_3.Length > 0) {
                    m_clsSendJson.RES_MSG += (m_clsSendJson.RES_MSG.Length > 0 ? " " : "") + m_clsSendJson.RES_MSG_3;
                }
                if (m_clsSendJson.RES_MSG_4.Length > 0) {
                    m_clsSendJson.RES_MSG += (m_clsSendJson.RES_MSG.Length > 0 ? " " : "") + m_clsSendJson.RES_MSG_4;
                }
            }

            // If the code table gave nothing and all four lines were empty, the code table is
            // tried again here for every language; the result may still be empty.
            if (string.IsNullOrEmpty(m_clsSendJson.RES_MSG)) {
                m_clsSendJson.RES_MSG = ClsCode.GetResMsg(m_clsSendJson.RES_CD, ClsEnum.ENUM_RES_CODE.CAT, false);
            }

            m_clsSendJson.OTX_DT = clsSerialTcpCat.GetRecvData("tx_date");
            m_clsSendJson.MCHT_NAME = clsSerialTcpCat.GetRecvData("mcht_name");
            m_clsSendJson.ONER_NAME = clsSerialTcpCat.GetRecvData("ceo_name");
            m_clsSendJson.MCHT_ADDR = clsSerialTcpCat.GetRecvData("mcht_addr");
            m_clsSendJson.MCHT_TEL_NO = clsSerialTcpCat.GetRecvData("mcht_tel");
            m_clsSendJson.TERM_ID = clsSerialTcpCat.GetRecvData("term_id");
            m_clsSendJson.TAX_NO = clsSerialTcpCat.GetRecvData("taxno");

            // BTR and PAY responses carry the full payment result, so only these types fill the
            // approval, amount, card and print fields below.
            if ((clsSerialTcpCat.GetPKTType() == "BTR") || (clsSerialTcpCat.GetPKTType() == "PAY")) {
                m_clsSendJson.TX_TYPE = clsSerialTcpCat.GetRecvData("tx_type");

                // 신용/보안 승인번호
                m_clsSendJson.AUTH_NO = clsSerialTcpCat.GetRecvData("auth_no");

                // 은련 승인번호
                m_clsSendJson.POINT_AUTH_NO = clsSerialTcpCat.GetRecvData("point_auth_no");

                // Response PRINT CODE
                m_clsSendJson.PRINT_CD = clsSerialTcpCat.GetRecvData("print_code");

                string temp_card_bin = clsSerialTcpCat.GetRecvData("masking_cdno");

                //카드사 별 BAR, SIC, SAV 불가능으로 인한 예외처리
                if ((m_clsRecvJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_CAT_PROC_CD.E05))
                    || (m_clsRecvJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_CAT_PROC_CD.E14))
                    || (m_clsRecvJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_CAT_PROC_CD.E15))) {
                    // For E05, E14 and E15, a value that is 10 or 11 characters long is passed
                    // through unchanged; any other length goes through GetMaskingCdno.
                    if (temp_card_bin.Length == 10 || temp_card_bin.Length == 11) {
                        m_clsSendJson.CARD_BIN = temp_card_bin;
                    }
                    else {
                        m_clsSendJson.CARD_BIN = ClsFunc.GetMaskingCdno(temp_card_bin, false);
                    }
                }
                else if (m_clsRecvJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_CAT_PROC_CD.E03)) { //KB III Type SCN 카드번호 full data return
                    // E03 sends the card number exactly as received, without masking.
                    m_clsSendJson.CARD_BIN = temp_card_bin;
                }
                else {
                    m_clsSendJson.CARD_BIN = ClsFunc.GetMaskingCdno(temp_card_bin, false);
                }


                m_clsSendJson.AC_CODE = clsSerialTcpCat.GetRecvData("ac_code");
                m_clsSendJson.AC_NAME = clsSerialTcpCat.GetRecvData("ac_name");
                m_clsSendJson.CC_CODE = clsSerialTcpCat.GetRecvData("cc_code");
                m_clsSendJson.CC_NAME = clsSerialTcpCat.GetRecvData("cc_name");
                m_clsSendJson.MCHT_NO = clsSerialTcpCat.GetRecvData("mcht_no");
                m_clsSendJson.TX_NO = clsSerialTcpCat.GetRecvData("tx_no"); // 승인번호
                m_clsSendJson.INS_MON = clsSerialTcpCat.GetRecvData("ins_mon"); // 할부 개월 수
                // All five amount fields go through TrimAMT, while POINT_INFO below is copied raw.
                m_clsSendJson.TOT_AMT = ClsString.TrimAMT(clsSerialTcpCat.GetRecvData("tot_amt"));
                m_clsSendJson.ORG_AMT = ClsString.TrimAMT(clsSerialTcpCat.GetRecvData("org_amt"));
                m_clsSendJson.DUTY_AMT = ClsString.TrimAMT(clsSerialTcpCat.GetRecvData("duty_amt"));
                m_clsSendJson.SVC_AMT = ClsString.TrimAMT(clsSerialTcpCat.GetRecvData("svc_amt"));
                m_clsSendJson.TAX_AMT = ClsString.TrimAMT(clsSerialTcpCat.GetRecvData("tax_amt"));
                m_clsSendJson.POINT_INFO = clsSerialTcpCat.GetRecvData("point_amt");

                // WIN
                m_clsSendJson.AT_TYPE = clsSerialTcpCat.GetRecvData("at_type");

                // 은련
                m_clsSendJson.CARD_TYPE = clsSerialTcpCat.GetRecvData("cd_type");

                // 현건
                m_clsSendJson.PRTMSG_1 = clsSerialTcpCat.GetRecvData("print_msg_1");
                m_clsSendJson.PRTMSG_2 = clsSerialTcpCat.GetRecvData("print_msg_2");
                m_clsSendJson.PRTMSG_3 = clsSerialTcpCat.GetRecvData("print_msg_3");
                m_clsSendJson.PRTMSG_4 = clsSerialTcpCat.GetRecvData("print_msg_4");

                // B1
                m_clsSendJson.SIGN_DATA = clsSerialTcpCat.GetRecvData("sign_data");
                m_clsSendJson.RESERVED = clsSerialTcpCat.GetRecvData("reserved");
                m_clsSendJson.USER_DATA = clsSerialTcpCat.GetRecvData("user_data");
                m_clsSendJson.POINT_GBN = clsSerialTcpCat.GetRecvData("point_gbn");

                // GC
                m_clsSendJson.TRANS_CODE = clsSerialTcpCat.GetRecvData("trans_code");
                m_clsSendJson.TRANS_NO = clsSerialTcpCat.GetRecvData("trans_no");
                m_clsSendJson.MC_CODE = clsSerialTcpCat.GetRecvData("mc_code");
                m_clsSendJson.MC_DATA = clsSerialTcpCat.GetRecvData("mc_data");
                m_clsSendJson.RESERVED_1 = clsSerialTcpCat.GetRecvData("reserved_1");
                m_clsSendJson.RESERVED_2 = clsSerialTcpCat.GetRecvData("reserved_2");
                m_clsSendJson.RESERVED_3 = clsSerialTcpCat.GetRecvData("reserved_3");
            }
            else if (clsSerialTcpCat.GetPKTType() == "SIC") {
                // Only an ic_input of exactly "0" gives "Y"; any other value, including an empty
                // one, gives "N".
                m_clsSendJson.INPUT_YN = clsSerialTcpCat.GetRecvData("ic_input") == "0" ? "Y" : "N";
            }
            else if (clsSerialTcpCat.GetPKTType() == "SCN") {
                // SCN puts the raw track_2 data into CARD_BIN with no masking step.
                m_clsSendJson.CARD_BIN = clsSerialTcpCat.GetRecvData("track_2");
            }
            else if (clsSerialTcpCat.GetPKTType() == "SIN") {
                m_clsSendJson.SIGN_DATA = clsSerialTcpCat.GetRecvData("sign_data");
            }
            else if (clsSerialTcpCat.GetPKTType() == "SDG") {
                // SDG uses the same sign_data field for three purposes, chosen by the request's
                // PROC_CODE: a signature for E08, and PIN data in every other case.
                if (m_clsRecvJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_CAT_PROC_CD.E08)) {
                    m_clsSendJson.SIGN_DATA = clsSerialTcpCat.GetRecvData("sign_data");
                }
                else if (m_clsRecvJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_CAT_PROC_CD.E10)) {
                    m_clsSendJson.PIN_DATA = clsSerialTcpCat.GetRecvData("sign_data");
                    // Only a value longer than 4 characters is split; a shorter one stays in
                    // PIN_DATA whole and WORK_KEY_IDX is left unchanged.
                    if (m_clsSendJson.PIN_DATA.Length > 4) {
                        m_clsSendJson.WORK_KEY_IDX = ClsString.SubStringB(m_clsSendJson.PIN_DATA, 2, 2, false);
                        // For example, a 20-character value leaves its last 16 characters as the
                        // PIN block once the leading 4 characters, which hold the key index, are
                        // removed.
                        m_clsSendJson.PIN_DATA = m_clsSendJson.PIN_DATA.Substring(4);
                    }
                }
                else {
                    m_clsSendJson.PIN_DATA = clsSerialTcpCat.GetRecvData("sign_data");
                    // Outside E08 and E10, only the first 2 characters are dropped, and a value of
                    // 2 characters or fewer is kept as is.
                    if (m_clsSendJson.PIN_DATA.Length > 2) {
                        m_clsSendJson.PIN_DATA = m_clsSendJson.PIN_DATA.Substring(2);
                    }
                }
            }
            else if (clsSerialTcpCat.GetPKTType() == "MLT") {
                // NvlToInt32 converts tid_cnt; if the result is zero or less, MCHT_INFO is not
                // touched and keeps any earlier list.
                if (ClsString.NvlToInt32(clsSerialTcpCat.GetRecvData("tid_cnt")) > 0) {
                    m_clsSendJson.MCHT_INFO = new List<ClsMchtInfo>();
                    string[] TidList = (clsSerialTcpCat.GetRecvData("tid_list")).Split('\u000F');
                    foreach (string temp in TidList) {
                        string[] _arr_tid = temp.Replace('\u0003', '\u001C').Split('\u001C');
                        ClsMchtInfo mchtInfo = new ClsMchtInfo();
                        for (int i = 0; i < _arr_tid.Length; i++) {
                            if (i == 0) {
                                mchtInfo.TERM_ID = _arr_tid[i];
                            }
                            else if (i == 1) {
                                mchtInfo.TAX_NO = _arr_tid[i];
                            }
                            else if (i == 2) {
                                mchtInfo.OTX_DT = _arr_tid[i];
                            }
                            else if (i == 3) {
                                mchtInfo.MCHT_NAME = _arr_tid[i];
                            }
                            else if (i == 4) {
                                mchtInfo.ONER_NAME = _arr_tid[i];
                            }
                            else if (i == 5) {
                                mchtInfo.MCHT_ADDR = _arr_tid[i];
                            }
                            else if (i == 6) {
                                mchtInfo.MCHT_TEL_NO = _arr_tid[i];
                            }
                        }
                        m_clsSendJson.MCHT_INFO.Add(mchtInfo);
                    }
                }
            }
            else if (clsSerialTcpCat.GetPKTType() == "BAR") { // 카드사 BAR는 JSON 요청
                // BAR returns only the barcode and reserved data; no card or amount fields are set
                // for this type.
                m_clsSendJson.OTC_NO = clsSerialTcpCat.GetRecvData("barcode"); // 발급번호, 바코드 Data
                m_clsSendJson.RESERVED = clsSerialTcpCat.GetRecvData("reserved"); // 예비, 스마트폰바코드 응답전문 (절단기에서 사용)
            }

            // Sending happens only after every field has been filled, so this call must stay last.
            m_clsBizCatMain.Biz_Res_Send_Data(clsSerialTcpCat);
        }
    }
}
