/*
 * Converts between the text frames exchanged with the POS and the ClsRecvJson and ClsSendJson
 * objects used on the business side. SplitSpec takes a received string, drops anything after its
 * last ETX, splits it on __RS__, and decodes the fixed-position header with Split_Header. It then
 * passes the remaining fields to one Split_* method, chosen by the decoded process code, and that
 * method fills the same ClsRecvJson. MakeSpec works the other way: Make_Header and one Make_* body
 * builder produce text that is wrapped as STX, a four-digit length, header, body and ETX, then
 * encoded with ClsString.GetEucKrB. Make_ErrData builds a header-only reply from a received
 * frame's own header. The process codes F02 and F03 travel on the wire as F01001 and F01002, and
 * both directions map them.
 */
using System;
using System.Text;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;

namespace BralaRel.BizPos
{
    /// <summary>
    /// [단말업무]
    /// [Biz<-->Pos] 구전문 변환
    /// </summary>
    public static class ClsBizDConv
    {
        /// <summary>
        /// Pos에서 수신한 구전문을 분리(Json으로 변환)
        /// </summary>
        /// <param name="p_cls_RecvJson">분리된 응답</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <param name="out_s_err">오류 내역(Desc)</param>
        /// <returns>성공여부</returns>
        public static Boolean SplitSpec(ClsRecvJson p_cls_RecvJson, string param_s_data, out string out_s_err)
        {
            // Preset error text. Only the header-length check below replaces it, so every other
            // false return, including one caused by an exception, reports this text.
            out_s_err = "파싱 오류";

            try
            {
                // Holds the input with anything after the final ETX removed, so that bytes
                // trailing the frame never become fields.
                string sData;

                //마지막 ETX 이후의 데이터는 제거(사인이미지에 ETX가 들어갈수 있음)
                int iPos_Last_ETB = param_s_data.LastIndexOf(ClsDefineConst.__ETX__);
                // LastIndexOf returns -1 when there is no ETX. The cut happens only when the ETX
                // lies past the header length. A frame with no ETX, or with its only ETX inside
                // the header area, is parsed whole.
                if (iPos_Last_ETB > ClsDefineConst.g_iPRO_HEADER)
                {
                    // The cut is made at the character position of the last ETX and keeps the ETX
                    // itself. The ETX then becomes a space in the next step.
                    sData = param_s_data.Substring(0, iPos_Last_ETB + 1);
                }
                else
                {
                    sData = param_s_data;
                }

                //Header-Record-Tailer를 RS로 분리
                string[] asData = sData.Replace(ClsDefineConst.__ETX__, ' ').Split(ClsDefineConst.__RS__);

                if (asData == null || asData.Length == 0)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, String.Format("구전문) 파싱 오류"));
                    return false;
                }

                //Header길이 확인
                int iHead = ClsString.GetByteSize(asData[0]);
                // The byte size is taken from asData[0], the text before the first __RS__.
                // Split_Header reads fixed offsets from that segment, so a shorter segment is
                // rejected here with its own error text.
                if (iHead < ClsDefineConst.g_iPRO_HEADER)
                {
                    out_s_err = "헤더길이오류";
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, String.Format("구전문) 헤더길이 오류 [{0}] != [{1}])", iHead, ClsDefineConst.g_iPRO_HEADER));
                    return false;
                }

                // Fills WORK_CODE, PROC_CODE, terminal identity and flags from the header segment.
                // The process code it leaves behind drives the dispatch below and is also read
                // again inside Split_PayData. The ETX kept by the cut above became a trailing
                // space on the last field, and the Split_* methods remove it with TrimEnd.
                if (Split_Header(p_cls_RecvJson, asData[0]) == false)
                {
                    return false;
                }

                // The dispatch uses exact string matches on the three-character code. Any code not
                // listed here, such as "M01", "A01" or "C02", falls through to the final else and
                // is parsed with the payment layout.
                if (p_cls_RecvJson.PROC_CODE == "C01")
                {
                    //단말 현금IC 승인 처리
                    if (Split_CashData(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "C06")
                {
                    //수표정보 등록
                    if (Split_ChkData(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "D01" || p_cls_RecvJson.PROC_CODE == "F02")
                {
                    //단말 다운로드 요청(F02-NICE사용)
                    if (Split_PosDownData(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "R02")
                {
                    //IC삽입 체크 요청
                    if (Split_Check_IC_Insert(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "R03")
                {
                    //Reader통신 모션
                    if (Split_ReaderMotionData(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "R05")
                {
                    //RFUID
                    if (Split_RFUIDData(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "R06")
                {
                    //단품식별정보(QR/Barcode)
                    if (Split_QRBarcode(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "T01")
                {
                    //Test통신
                    if (Split_AliveCheck(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "T02")
                {
                    //네트워크 취소 정보
                    if (Split_NetCancel_Insert(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else if (p_cls_RecvJson.PROC_CODE == "T03")
                {
                    //강제 종료 정보
                    p_cls_RecvJson.PROC_CODE = ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.TTC);
                    // PROC_CODE is overwritten with the description string of ENUM_PROC_CD.TTC
                    // before the record is parsed. Anything that reads the object afterwards sees
                    // that value instead of "T03".
                    if (Split_UserCancel_Insert(p_cls_RecvJson, asData) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    // The body is parsed only when the whole original input, measured before the
                    // ETX cut, is more than two bytes longer than the header. A shorter input is
                    // treated as header-only: the body properties keep their prior values and the
                    // call still succeeds.
                    if (ClsString.GetByteSize(param_s_data) > ClsDefineConst.g_iPRO_HEADER + 2)
                    {
                        //가변길이Record인지 확인
                        if (Split_PayData(p_cls_RecvJson, asData) == false)
                        {
                            return false;
                        }
                    }
                }

                // Set on every path that reaches this point, including a header-only frame.
                p_cls_RecvJson.API_VER = "0";
            }
            catch (Exception e)
            {
                // Any exception from the steps above is logged with its full text at TOAST level
                // and becomes a false return, with out_s_err still holding the preset text.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, e.ToString());
                return false;
            }

            return true;
        }

        #region 전문 각 항목 처리
        /// <summary>
        /// [Header] 
        /// </summary>
        /// <param name="p_cls_RecvJson">Header정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_Header(ClsRecvJson p_cls_RecvJson, string param_s_data)
        {
            // iPos is the running offset passed to ClsString.SubStringB, and each field advances
            // it by its declared width. Widening or inserting a field therefore shifts every field
            // after it. The offsets are: work code 5, process code 9, terminal ID 15, terminal
            // code 25, serial 29, certificate 45, module version 57, then the three flags at 61–63
            // and the reserved area at 64.
            int iPos = 0;
            String sTemp = String.Empty;

            //E2EE구분
            iPos += 1;

            //명령코드(4)
            iPos += 4;
            // The first five positions (one counted as the E2EE flag and four more) are skipped
            // unread. This is the same five-position prefix that Make_ErrData drops with
            // SubStringB(sHeader, 5, ...).
            p_cls_RecvJson.WORK_CODE = ClsString.SubStringB(param_s_data, iPos, 4).TrimEnd();
            iPos += 4;

            //업무코드(6)
            sTemp = ClsString.SubStringB(param_s_data, iPos, 6).TrimEnd();
            iPos += 6;
            // The six-character code is mapped back: "F01001" becomes "F02" and "F01002" becomes
            // "F03", which reverses what Make_Header does. Any other code keeps only its first
            // three characters, so "A01000" becomes "A01" and the trailing three characters are
            // discarded.
            if (sTemp == "F01001")
            {
                sTemp = "F02";
            }
            else if (sTemp == "F01002")
            {
                sTemp = "F03";
            }
            // This three-character value is what SplitSpec branches on.
            p_cls_RecvJson.PROC_CODE = ClsString.SubStringB(sTemp, 0, 3).TrimEnd();

            //단말기ID(10)
            p_cls_RecvJson.TERM_ID = ClsString.SubStringB(param_s_data, iPos, 10).TrimEnd();
            iPos += 10;

            //단말기코드(4)
            p_cls_RecvJson.POS_CD = ClsString.SubStringB(param_s_data, iPos, 4).TrimEnd();
            iPos += 4;

            //단말시리얼(16)
            p_cls_RecvJson.POS_SN = ClsString.SubStringB(param_s_data, iPos, 16).TrimEnd();
            // After the serial number (offsets 29–44), the certificate number (12) and module
            // version (4) are stepped over without being stored, which brings iPos to 61.
            iPos += 16;

            //단말인증번호(12)
            iPos += 12;

            //단말모듈버전(4)
            iPos += 4;

            //UTRANS_NO문전발급YN(1)
            p_cls_RecvJson.UTRANS_NO_YN = ClsString.SubStringB(param_s_data, iPos, 1).TrimEnd();
            iPos += 1;

            //단말영수증인쇄여부(Y외에는 전부 N)(1)
            p_cls_RecvJson.FORM_HIDE_YN = ClsString.SubStringB(param_s_data, iPos, 1).TrimEnd();
            iPos += 1;

            //화면사용플래그(1)
            p_cls_RecvJson.SCREEN_FLAG = ClsString.SubStringB(param_s_data, iPos, 1).TrimEnd();
            iPos++;

            //예약영역(3)
            p_cls_RecvJson.HEADER_RESERVED = ClsString.SubStringB(param_s_data, iPos, 3).TrimEnd();
            // Ends at offset 67. This method does no length check of its own; SplitSpec has
            // already required the segment to be at least g_iPRO_HEADER bytes.
            iPos += 3;

            // No path in this method returns false.
            return true;
        }

        /// <summary>
        /// [결재데이터] 
        /// </summary>
        /// <param name="p_cls_RecvJson">결제데이터 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_PayData(ClsRecvJson p_cls_RecvJson, string[] param_s_data )
        {
            // Fields are identified only by their index in the __RS__ split, and index 0 is the
            // header, so the loop starts at 1. Each field is trimmed in the caller's array itself.
            // An empty field is skipped, so the matching property keeps whatever value it held
            // before.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        // Transaction type "97" also sets TX_CANCEL_FLAG to "4"; TX_TYPE itself
                        // still stores "97".
                        if (param_s_data[i] == "97")
                        {
                            p_cls_RecvJson.TX_CANCEL_FLAG = "4";
                        }
                        p_cls_RecvJson.TX_TYPE = param_s_data[i];
                    }
                    else if (i == 2)
                    {
                        p_cls_RecvJson.INS_MON = param_s_data[i];
                    }
                    else if (i == 3)
                    {
                        p_cls_RecvJson.TOT_AMT = param_s_data[i];
                    }
                    else if (i == 4)
                    {
                        p_cls_RecvJson.ORG_AMT = param_s_data[i];
                    }
                    else if (i == 5)
                    {
                        p_cls_RecvJson.DUTY_AMT = param_s_data[i];
                    }
                    else if (i == 6)
                    {
                        p_cls_RecvJson.SVC_AMT = param_s_data[i];
                    }
                    else if (i == 7)
                    {
                        p_cls_RecvJson.TAX_AMT = param_s_data[i];
                    }
                    else if (i == 8)
                    {
                        p_cls_RecvJson.OTX_DT = param_s_data[i];
                    }
                    else if (i == 9)
                    {
                        p_cls_RecvJson.AUTH_NO = param_s_data[i];
                    }
                    else if (i == 10)
                    {
                        //유종(정유/주유소 전용)   
                        if (param_s_data[i].Length > 0)
                        {
                            // The oil field is cut at fixed positions: kind at 0, code at 1, meter
                            // at 2–9, price at 10–18 and date at 19–24, which is 25 characters in
                            // all. Each part is read only when the field reaches its start. For
                            // example, a 10-character field sets kind, code and meter but not
                            // price or date.
                            p_cls_RecvJson.OIL_KIND = ClsString.SubStringB(param_s_data[i], 0, 1);                         //유종(1)
                        }
                        if (param_s_data[i].Length > 1)
                        {
                            p_cls_RecvJson.OIL_CODE = ClsString.SubStringB(param_s_data[i], 1, 1);                         //유종코드(1)
                        }
                        if (param_s_data[i].Length > 2)
                        {
                            p_cls_RecvJson.OIL_METER = ClsString.SubStringB(param_s_data[i], 2, 8);                        //주유량(8)
                        }
                        if (param_s_data[i].Length > 10)
                        {
                            p_cls_RecvJson.OIL_PRICE = ClsString.SubStringB(param_s_data[i], 10, 9);                       //주유단가(9)
                        }
                        if (param_s_data[i].Length > 19)
                        {
                            p_cls_RecvJson.OIL_CREDIT_DATE = ClsString.SubStringB(param_s_data[i], 19, 6);                 //단말통신일시(6)
                        }

                    }
                    else if (i == 11)
                    {
                        p_cls_RecvJson.SIGN_RES_YN = param_s_data[i];
                    }
                    else if (i == 12)
                    {
                        p_cls_RecvJson.SIGN_REQ_DATA = param_s_data[i];
                    }
                    else if (i == 13)
                    {
                        p_cls_RecvJson.MP_GBN = param_s_data[i];
                    }
                    else if (i == 14)
                    {
                        p_cls_RecvJson.POINT_CASH_GBN = param_s_data[i];
                    }
                    else if (i == 15)
                    {
                        // The meaning of index 15 depends on how many fields arrived. With 16 or
                        // fewer (index 15 is the last one) it is stored as RESERVED; with 17 or
                        // more it is PG_YN. Indexes 17 and 20 follow the same pattern below.
                        if (param_s_data.Length <= 16)//예약
                        {
                            p_cls_RecvJson.RESERVED = param_s_data[i];
                        }
                        else
                        {
                            p_cls_RecvJson.PG_YN = param_s_data[i];
                        }
                    }
                    else if (i == 16)
                    {
                        p_cls_RecvJson.USER_DATA = param_s_data[i];
                    }
                    else if (i == 17)
                    {
                        // Index 17 is stored only when it is the last field (18 fields or fewer).
                        // When more fields follow, its content is not kept.
                        if (param_s_data.Length <= 18)//예약
                        {
                            p_cls_RecvJson.RESERVED = param_s_data[i];
                        }

                    }
                    else if (i == 18)
                    {
                        // Index 18 is used only when its first four characters equal
                        // ClsDefineConst.PORT; the next two characters become READER_PORT. No
                        // branch reads index 19, so its content is not stored.
                        if ((ClsString.SubStringB(param_s_data[i], 0, 4)) == ClsDefineConst.PORT)
                        {
                            p_cls_RecvJson.READER_PORT = ClsString.SubStringB(param_s_data[i], 4, 2);
                        }
                    }
                    else if (i == 20)
                    {
                        // With 21 or fewer fields, index 20 is the last one and goes to RESERVED;
                        // with 22 or more it is KIOSK_YN.
                        if (param_s_data.Length <= 21)//예약
                        {
                            p_cls_RecvJson.RESERVED = param_s_data[i];
                        }
                        else
                        {
                            p_cls_RecvJson.KIOSK_YN = param_s_data[i];
                        }

                    }
                    else if (i == 21)
                    {
                        // RESERVED can be written from indexes 15, 17, 20 and 21. Because the loop
                        // ascends, the highest non-empty one wins. For example, in a 22-field
                        // frame a non-empty index 21 overwrites the value taken earlier.
                        p_cls_RecvJson.RESERVED = param_s_data[i];
                    }
                    else if (i == 22)
                    {
                        // Index 22 holds encrypted card data for process codes M01 and M02 and
                        // OTC_NO for every other code. This relies on Split_Header having already
                        // set PROC_CODE.
                        if (p_cls_RecvJson.PROC_CODE == "M01" || p_cls_RecvJson.PROC_CODE == "M02")
                        {
                            p_cls_RecvJson.ENC_DATA = param_s_data[i];  //대면 암호화 데이터
                        }
                        else
                        {
                            p_cls_RecvJson.OTC_NO = param_s_data[i];
                        }
                    }
                    else if (i == 23)
                    {
                        p_cls_RecvJson.TRANS_NO = param_s_data[i];
                    }
                    else if (i == 24)
                    {
                        p_cls_RecvJson.CARD_BIN = param_s_data[i];
                    }
                    else if (i == 25)
                    {
                        p_cls_RecvJson.RESERVED_1 = param_s_data[i];
                    }
                    else if (i == 26)
                    {
                        p_cls_RecvJson.RESERVED_2 = param_s_data[i];
                    }
                    else if (i == 27)
                    {
                        p_cls_RecvJson.RESERVED_3 = param_s_data[i];
                    }
                    else if (i == 28)
                    {
                        p_cls_RecvJson.MC_CODE = param_s_data[i];
                    }
                    else if (i == 29)
                    {
                        // Index 29 is the last mapped position. Any later fields are trimmed but
                        // not stored.
                        p_cls_RecvJson.MC_DATA = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [단말 현금IC 승인 처리] 
        /// </summary>
        /// <param name="p_cls_RecvJson">결제데이터 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_CashData(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Follows the same conventions as Split_PayData (index 0 is the header, fields are
            // trimmed in place, empty fields are skipped), but with the cash IC layout: encrypted
            // data at 2 and the cash type at 3, before the amounts.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        // TX_TYPE is first stored as received and then rewritten for the two
                        // special codes: "T1" becomes type "99" with TX_NEXT_FLAG "01", and "T2"
                        // becomes type "10" with TX_NEXT_FLAG "02". "97" keeps its type and sets
                        // the cancel flag to "4".
                        p_cls_RecvJson.TX_TYPE = param_s_data[i];
                        if (param_s_data[i] == "97")
                        {
                            p_cls_RecvJson.TX_CANCEL_FLAG = "4";
                        }
                        else if (param_s_data[i] == "T1")
                        {
                            p_cls_RecvJson.TX_TYPE = "99";
                            p_cls_RecvJson.TX_NEXT_FLAG = "01";
                        }
                        else if (param_s_data[i] == "T2")
                        {
                            p_cls_RecvJson.TX_TYPE = "10";
                            p_cls_RecvJson.TX_NEXT_FLAG = "02";
                        }
                    }
                    else if (i == 2)
                    {
                        p_cls_RecvJson.ENC_DATA = param_s_data[i];
                    }
                    else if (i == 3)
                    {
                        p_cls_RecvJson.CASH_GBN = param_s_data[i];
                    }
                    else if (i == 4)
                    {
                        p_cls_RecvJson.TOT_AMT = param_s_data[i];
                    }
                    else if (i == 5)
                    {
                        p_cls_RecvJson.ORG_AMT = param_s_data[i];
                    }
                    else if (i == 6)
                    {
                        p_cls_RecvJson.DUTY_AMT = param_s_data[i];
                    }
                    else if (i == 7)
                    {
                        p_cls_RecvJson.SVC_AMT = param_s_data[i];
                    }
                    else if (i == 8)
                    {
                        p_cls_RecvJson.TAX_AMT = param_s_data[i];
                    }
                    else if (i == 9)
                    {
                        p_cls_RecvJson.OTX_DT = param_s_data[i];
                    }
                    else if (i == 10)
                    {
                        p_cls_RecvJson.AUTH_NO = param_s_data[i];
                    }
                    else if (i == 11)
                    {
                        p_cls_RecvJson.CANCEL_CD = param_s_data[i];
                    }
                    else if (i == 12)
                    {
                        p_cls_RecvJson.PG_YN = param_s_data[i];
                    }
                    else if (i == 13)
                    {
                        p_cls_RecvJson.USER_DATA = param_s_data[i];
                    }
                    else if (i == 14)
                    {
                        // Index 14 becomes KIOSK_YN only when at least 16 fields arrived; when it
                        // is the last field it is RESERVED. Index 15, if present, then sets
                        // RESERVED.
                        if (param_s_data.Length <= 15)//예약
                        {
                            p_cls_RecvJson.RESERVED = param_s_data[i];
                        }
                        else
                        {
                            p_cls_RecvJson.KIOSK_YN = param_s_data[i];
                        }
                    }
                    else if (i == 15)
                    {
                        p_cls_RecvJson.RESERVED = param_s_data[i];
                    }
                    else if (i == 16)
                    {
                        p_cls_RecvJson.TRANS_NO = param_s_data[i];
                    }
                    else if (i == 17)
                    {
                        p_cls_RecvJson.RESERVED_1 = param_s_data[i];
                    }
                    else if (i == 18)
                    {
                        p_cls_RecvJson.RESERVED_2 = param_s_data[i];
                    }
                    else if (i == 19)
                    {
                        p_cls_RecvJson.RESERVED_3 = param_s_data[i];
                    }
                    else if (i == 20)
                    {
                        p_cls_RecvJson.MC_CODE = param_s_data[i];
                    }
                    else if (i == 21)
                    {
                        // Index 21 is the last mapped position in this layout.
                        p_cls_RecvJson.MC_DATA = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [수표정보] 
        /// </summary>
        /// <param name="p_cls_RecvJson">수표정보 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_ChkData(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Reads the check type, number, amount, date, account and ID from indexes 1 to 6. An
            // empty field leaves its property unchanged.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        p_cls_RecvJson.CHK_TYPE = param_s_data[i];
                    }
                    else if (i == 2)
                    {
                        p_cls_RecvJson.CHK_NO = param_s_data[i];
                    }
                    else if (i == 3)
                    {
                        p_cls_RecvJson.CHK_AMT = param_s_data[i];
                    }
                    else if (i == 4)
                    {
                        p_cls_RecvJson.CHK_DATE = param_s_data[i];
                    }
                    else if (i == 5)
                    {
                        p_cls_RecvJson.CHK_ACC = param_s_data[i];
                    }
                    else if (i == 6)
                    {
                        p_cls_RecvJson.CHK_ID = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [단말 다운로드 요청] 
        /// </summary>
        /// <param name="p_cls_RecvJson">단말 다운로드 요청정보 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_PosDownData(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Reached for both D01 and F02 requests. Only index 1 (the business registration
            // number) is stored.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        p_cls_RecvJson.TAX_NO = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [IC삽입 체크 요청] 
        /// </summary>
        /// <param name="p_cls_RecvJson">IC삽입 체크 요청 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_Check_IC_Insert(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Only index 1 is stored, as MST_YN.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        p_cls_RecvJson.MST_YN = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [Test통신] 
        /// </summary>
        /// <param name="p_cls_RecvJson">Test통신 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_AliveCheck(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Only index 1 is stored, as the request time.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        p_cls_RecvJson.REQ_DT = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [네트워크 취소 정보] 
        /// </summary>
        /// <param name="p_cls_RecvJson">네트워크 취소 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_NetCancel_Insert(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Only trims the fields; nothing is stored on p_cls_RecvJson.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();
            }

            return true;
        }

        /// <summary>
        /// [강제 종료 정보] 
        /// </summary>
        /// <param name="p_cls_RecvJson">강제 종료 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_UserCancel_Insert(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Only trims the fields. SplitSpec has already replaced PROC_CODE before this call.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();
            }

            return true;
        }

        /// <summary>
        /// [Reader통신 모션] 
        /// </summary>
        /// <param name="p_cls_RecvJson">결제데이터 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_ReaderMotionData(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Only index 1 is stored, as READER_MOTION.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        p_cls_RecvJson.READER_MOTION = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [RFUID] 
        /// </summary>
        /// <param name="p_cls_RecvJson">RFUID 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_RFUIDData(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Index 1 is stored as the popup title and index 2 as the popup message.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();

                if (param_s_data[i].Length > 0)
                {
                    if (i == 1)
                    {
                        p_cls_RecvJson.POP_TITLE = param_s_data[i];
                    }
                    else if (i == 2)
                    {
                        p_cls_RecvJson.POP_MSG = param_s_data[i];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// [단품식별정보(QR/Barcode)] 
        /// </summary>
        /// <param name="p_cls_RecvJson">단품식별정보(QR/Barcode) 정보가 추가된 Json객체</param>
        /// <param name="param_s_data">문자열 원본</param>
        /// <returns>성공여부</returns>
        public static Boolean Split_QRBarcode(ClsRecvJson p_cls_RecvJson, string[] param_s_data)
        {
            // Only trims the fields; nothing is stored on p_cls_RecvJson.
            for (int i = 1; i < param_s_data.Length; i++)
            {
                param_s_data[i] = param_s_data[i].TrimEnd();
            }

            return true;
        }

        #endregion

        #region Pos로 보낼 구전문 생성

        /// <summary>
        /// Returns the byte count of the whole frame written to out_data, or 0 when an exception
        /// occurs before the length is computed.
        /// </summary>
        public static Int32 MakeSpec(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson, out byte[] out_data)
        {
            int iLength = 0;
            // Preset so that callers get a non-null empty array when building fails.
            out_data = new byte[0];

            try
            {
                string sHeader = Make_Header(p_cls_RecvJson, p_cls_SendJson);
                string sData = String.Empty;
                string sProcCode = p_cls_SendJson.PROC_CODE;

                // The body is chosen by the first character alone: every code starting with A, C
                // or M uses the payment layout, whatever follows. An empty code skips this test
                // and reaches the switch default.
                if (sProcCode.Length > 0 && (sProcCode[0] == 'A' || sProcCode[0] == 'C' || sProcCode[0] == 'M'))
                {
                    // 표준승인/조회, 현금IC/수표, 대면 거래
                    sData = Make_PayData(p_cls_RecvJson, p_cls_SendJson);
                }
                else
                {
                    switch (sProcCode)
                    {
                        // Network-cancel replies reuse the full payment layout.
                        case "T02":
                            {
                                sData = Make_PayData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "D01":
                            {
                                sData = Make_PosDownData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "T01": //Test통신
                            {
                                sData = Make_AliveData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }

                        // The F cases use the decoded three-character codes. Make_Header turns F02
                        // and F03 back into F01001 and F01002 on the wire.
                        case "F01":// 무결성 점검
                            {
                                sData = Make_IntegrityData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "F02":// 암호화키 다운로드
                            {
                                sData = Make_KeyDownData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "F03":// 가맹점정보 다운로드
                            {
                                sData = Make_MchtDownData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "R01"://카드 조회 요청
                        case "R04"://카드 조회 요청(지문인식)
                            {
                                sData = Make_CardSchData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "R02"://카드 입력 요청
                            {
                                sData = Make_CardInputData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "R05"://RFUID
                            {
                                sData = Make_RFUIDData(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        case "R06"://단품식별정보(QR/Barcode)
                            {
                                sData = Make_QRBarcode(p_cls_RecvJson, p_cls_SendJson);
                                break;
                            }
                        // Codes without a case, such as R03 or T03, get an empty body, so the
                        // frame carries only the header and response fields.
                        default:
                            {
                                break;
                            }
                    }
                }
                StringBuilder sb = new StringBuilder();

                sb.Append(ClsDefineConst.__STX__);

                // Counts the header and body bytes plus one; the only byte written after them is
                // the trailing ETX. For example, a T01 reply with empty messages has a 71-byte
                // header (62 fixed, five separators, four-character "0000") and a 17-byte body
                // (separator, 14-character time, separator, "Y"), giving 71 + 17 + 1 = 89.
                iLength = ClsString.GetByteSize(sHeader) + ClsString.GetByteSize(sData) + 1;   //구분자(RS) Caharactor Length

                // Written as four zero-padded digits, so 89 becomes "0089".
                sb.Append(iLength.ToString().PadLeft(4, '0'));           //전문전체길이
                sb.Append(sHeader);
                sb.Append(sData);
                sb.Append(ClsDefineConst.__ETX__);

                // The full frame string, including STX and ETX, is encoded into the byte array
                // that is sent.
                out_data = ClsString.GetEucKrB(sb.ToString());               //  Server로 보낼 Byte[]
            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, e.ToString());
            }

            // iLength stays 0 only when an exception is thrown before the length is computed; the
            // caller then receives 0 and the empty array.
            if (iLength <= 0)
            {
                return iLength;
            }

            // Adds 5 for the STX and the four length digits. In the example above this gives 89 +
            // 5 = 94, which equals 1 + 4 + 71 + 17 + 1, the size of the whole frame.
            return iLength + 5;                                             //STX + 전문전체길이 사이즈 4
        }
        /// <summary>
        /// Builds a fixed 62-byte block (4+6+10+4+16+12+4+1+1+1+3), then the response code and four
        /// message lines. Each fixed field is cut to its width with SubStringB and then padded with
        /// spaces, so longer values are truncated and shorter ones filled.
        /// </summary>
        public static string Make_Header(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            StringBuilder sb = new StringBuilder();

            //명령코드(4)
            sb.Append(ClsString.SubStringB(p_cls_SendJson.WORK_CODE, 0, 4).PadRight(4, ' '));

            //업무코드(6)
            if (p_cls_SendJson.PROC_CODE == "F02")
            {
                // F02 and F03 are sent as the six-character codes that Split_Header maps back;
                // every other code is written as three characters followed by "000".
                sb.Append("F01001");
            }
            else if (p_cls_SendJson.PROC_CODE == "F03")
            {
                sb.Append("F01002");
            }
            else
            {
                // PadRight only pads, so the code must already be at most three characters for the
                // header to stay 62 bytes.
                sb.Append(p_cls_SendJson.PROC_CODE.PadRight(3, ' '));        //전문구분(3)
                sb.Append("000");                                            //전문차수(3)
            }

            //단말기ID(10)
            sb.Append(ClsString.SubStringB(p_cls_SendJson.TERM_ID, 0, 10).PadRight(10, ' '));

            //단말기코드(4)
            sb.Append(ClsString.SubStringB(p_cls_SendJson.POS_CD, 0, 4).PadRight(4, ' '));

            //단말시리얼(16)
            sb.Append(ClsString.SubStringB(p_cls_SendJson.POS_SN, 0, 16).PadRight(16, ' '));

            //단말인증번호(12)
            sb.Append(ClsString.SubStringB(p_cls_SendJson.SLU_CERT_ID, 0, 12).PadRight(12, ' '));

            //단말모듈버전(4)            
            string sPOS_MODULE_VER = ClsConfig.m_sAppVersion.Replace(".", "");
            sb.Append(ClsString.SubStringB(sPOS_MODULE_VER, 0, 4).PadRight(4, ' '));

            //UTRANS_NO문전발급YN(1)
            sb.Append(ClsString.SubStringB(p_cls_SendJson.UTRANS_NO_YN, 0, 1).PadRight(1, ' '));

            //단말영수증인쇄여부(Y외에는 전부 N)(1)
            sb.Append(ClsString.SubStringB(p_cls_SendJson.FORM_HIDE_YN, 0, 1).PadRight(1, ' '));

            //화면사용플래그(1)
            sb.Append(ClsString.SubStringB(p_cls_RecvJson.SCREEN_FLAG, 0, 1).PadRight(1, ' '));    //Pos로부터 전달된 화면정보

            //예약영역(3)
            sb.Append(ClsString.SubStringB(p_cls_RecvJson.HEADER_RESERVED, 0, 3).PadRight(3, ' '));    //Pos로부터 전달된 예약영역

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //응답코드영역(4)
            sb.Append(p_cls_SendJson.RES_CD);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //단말기표출메시지(16*4)
            sb.Append(p_cls_SendJson.RES_MSG_1);

            //GS
            sb.Append(ClsDefineConst.__RS__);
            // The response code and message lines are appended as given, without cutting or
            // padding, each led by __RS__, the same character SplitSpec splits on. Their widths
            // therefore follow the values.
            sb.Append(p_cls_SendJson.RES_MSG_2);

            //GS
            sb.Append(ClsDefineConst.__RS__);
            sb.Append(p_cls_SendJson.RES_MSG_3);

            //GS
            sb.Append(ClsDefineConst.__RS__);
            sb.Append(p_cls_SendJson.RES_MSG_4);

            // Ends with RES_MSG_4 and no trailing separator; each body builder starts with its own
            // __RS__.
            return sb.ToString();
        }

        /// <summary>
        /// Every field is led by __RS__ and identified only by its position, so the order of
        /// appends is the layout. The five amounts are left-padded with zeros to nine characters,
        /// so "1000" becomes "000001000".
        /// </summary>
        public static string Make_PayData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //발급사BIN           
            sb.Append(p_cls_SendJson.CARD_BIN);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //승인사코드       
            sb.Append(p_cls_SendJson.AC_CODE);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //승인사명

            sb.Append(p_cls_SendJson.AC_NAME);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //매입사코드
            sb.Append(p_cls_SendJson.CC_CODE);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //매입사명
            sb.Append(p_cls_SendJson.CC_NAME);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점관리번호           
            sb.Append(p_cls_SendJson.MCHT_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //거래일시                
            sb.Append(p_cls_SendJson.OTX_DT);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //거래일련번호           
            sb.Append(p_cls_SendJson.TX_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //할부개월               
            sb.Append(p_cls_SendJson.INS_MON);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //거래금액               
            sb.Append(p_cls_SendJson.TOT_AMT.PadLeft(9, '0'));

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //원거래금액(체크카드-현금비율거래 매출전표인쇄용)
            sb.Append(p_cls_SendJson.ORG_AMT.PadLeft(9, '0'));

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //부가세
            sb.Append(p_cls_SendJson.DUTY_AMT.PadLeft(9, '0'));

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //봉사료                 
            sb.Append(p_cls_SendJson.SVC_AMT.PadLeft(9, '0'));

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //세금계산서              
            sb.Append(p_cls_SendJson.TAX_AMT.PadLeft(9, '0'));

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //발생포인트정보
            sb.Append(p_cls_SendJson.POINT_INFO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //승인번호
            sb.Append(p_cls_SendJson.AUTH_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //포인트승인번호
            sb.Append(p_cls_SendJson.POINT_AUTH_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //단말기카드인식구분     
            sb.Append(p_cls_SendJson.AT_TYPE);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //카드구분                
            sb.Append(p_cls_SendJson.CARD_TYPE);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //예약영역                
            sb.Append(p_cls_SendJson.USER_DATA);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //전표출력메시지         
            sb.Append(p_cls_SendJson.PRTMSG_1);

            //GS
            sb.Append(ClsDefineConst.__RS__);
            sb.Append(p_cls_SendJson.PRTMSG_2);

            //GS
            sb.Append(ClsDefineConst.__RS__);
            sb.Append(p_cls_SendJson.PRTMSG_3);

            //GS
            sb.Append(ClsDefineConst.__RS__);
            sb.Append(p_cls_SendJson.PRTMSG_4);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //거래구분               
            sb.Append(p_cls_SendJson.TX_TYPE);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //단말사인유무
            if (p_cls_SendJson.SIGN_DATA.Length > 0)
            {
                // The sign flag is "Y" whenever SIGN_DATA is non-empty. It is computed before the
                // branch below decides what fills the following field.
                sb.Append("Y");
            }
            else
            {
                sb.Append("N");
            }

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //결재일 경우 거래재발생여부
            if (p_cls_SendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.M01)
                && p_cls_RecvJson.MP_GBN.StartsWith("N")
                && p_cls_RecvJson.WORK_CODE == ClsString.ToEDesc(ClsEnum.ENUM_WORK_CD.SEARCH))
            {
                // For an M01 search request whose MP_GBN starts with "N", CUST_DATA takes the slot
                // that normally holds the signature; the flag above still reflects SIGN_DATA. Both
                // branches append exactly one separator, so the field count is the same either
                // way.
                sb.Append(p_cls_SendJson.CUST_DATA);
                sb.Append(ClsDefineConst.__RS__);
            }
            else
            {
                sb.Append(p_cls_SendJson.SIGN_DATA);                            //서명데이터               

                sb.Append(ClsDefineConst.__RS__);
            }

            // RESERVED follows the signature or customer data. The record then ends with MC_DATA
            // and no trailing separator.
            sb.Append(p_cls_SendJson.RESERVED);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //결제통합관리번호
            sb.Append(p_cls_SendJson.TRANS_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //예약영역
            sb.Append(p_cls_SendJson.RESERVED_1);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //예약영역
            sb.Append(p_cls_SendJson.RESERVED_2);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //예약영역
            sb.Append(p_cls_SendJson.RESERVED_3);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //MC코드(생협처리코드)            
            sb.Append(p_cls_SendJson.MC_CODE);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //MC데이터(생협카드사변형매출데)
            sb.Append(p_cls_SendJson.MC_DATA);

            return sb.ToString();
        }

        /// <summary>
        /// Six separated fields: transaction time, merchant name, owner name, address, call-center
        /// number and merchant phone.
        /// </summary>
        public static string Make_PosDownData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //거래일시              
            sb.Append(p_cls_SendJson.OTX_DT);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점명             
            sb.Append(p_cls_SendJson.MCHT_NAME);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //대표자               
            sb.Append(p_cls_SendJson.ONER_NAME);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점주소           
            sb.Append(p_cls_SendJson.MCHT_ADDR);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점콜센터전화번호   
            sb.Append(p_cls_SendJson.CALL_TEL_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점전화번호          
            sb.Append(p_cls_SendJson.MCHT_TEL_NO);

            return sb.ToString();
        }

        /// <summary>
        /// Two fields: the transaction time, then a "Y"/"N" status.
        /// </summary>
        public static string Make_AliveData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //거래일시
            sb.Append(p_cls_SendJson.OTX_DT);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //응답정보
            if (p_cls_SendJson.RES_CD == "0000")
            {
                // "Y" only when RES_CD is exactly "0000"; any other value, including an empty one,
                // gives "N".
                sb.Append("Y");
            }
            else
            {
                sb.Append("N");
            }

            return sb.ToString();
        }

        public static string Make_IntegrityData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            // The result code is the first two characters of RES_CD, so "0000" is sent as "00".
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //결과코드
            sb.Append(ClsString.SubStringB(p_cls_SendJson.RES_CD, 0, 2));

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //Reader SN
            if (p_cls_SendJson.READER_INFO != null)
            {
                // When reader information exists, its serial number, certificate ID and firmware
                // version fill three separated fields.
                sb.Append(p_cls_SendJson.READER_INFO.READER_SERIAL_NO);

                //GS
                sb.Append(ClsDefineConst.__RS__);

                //Reader인증번호
                sb.Append(p_cls_SendJson.READER_INFO.READER_CERT_ID);

                //GS
                sb.Append(ClsDefineConst.__RS__);

                //Reader펌웨어버전
                sb.Append(p_cls_SendJson.READER_INFO.READER_FIRM_VER);
            }
            else
            {
                // Without reader information, two extra separators leave the same three fields
                // empty. Both branches end with four separators, so field positions do not change.
                sb.Append(ClsDefineConst.__RS__);
                sb.Append(ClsDefineConst.__RS__);
            }

            return sb.ToString();
        }

        public static string Make_KeyDownData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            // One field: the two-character result code.
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //결과코드
            sb.Append(ClsString.SubStringB(p_cls_SendJson.RES_CD, 0, 2));

            return sb.ToString();
        }

        /// <summary>
        /// [가맹점 정보 다운로드] 
        /// </summary>
        /// <param name="p_cls_RecvJson">수신정보 정보가 추가된 Json객체</param>
        /// <param name="p_cls_SendJson">송신정보 정보가 추가된 Json객체</param>
        /// <returns>구전문</returns>
        public static String Make_MchtDownData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            // Differs from Make_PosDownData by leading with the terminal ID and business number
            // and carrying no transaction time.
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //단말기 ID
            sb.Append(p_cls_SendJson.TERM_ID);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //사업자번호
            sb.Append(p_cls_SendJson.TAX_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점명             
            sb.Append(p_cls_SendJson.MCHT_NAME);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //대표자               
            sb.Append(p_cls_SendJson.ONER_NAME);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점주소           
            sb.Append(p_cls_SendJson.MCHT_ADDR);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점콜센터전화번호   
            sb.Append(p_cls_SendJson.CALL_TEL_NO);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //가맹점전화번호          
            sb.Append(p_cls_SendJson.MCHT_TEL_NO);

            return sb.ToString();
        }

        /// <summary>
        /// [카드 조회 요청] 
        /// </summary>
        /// <param name="p_cls_RecvJson">수신정보 정보가 추가된 Json객체</param>
        /// <param name="p_cls_SendJson">송신정보 정보가 추가된 Json객체</param>
        /// <returns>구전문</returns>
        public static String Make_CardSchData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            // One field: the card BIN.
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //카드BIN번호
            sb.Append(p_cls_SendJson.CARD_BIN);

            return sb.ToString();
        }

        /// <summary>
        /// [카드 입력 요청] 
        /// </summary>
        /// <param name="p_cls_RecvJson">수신정보 정보가 추가된 Json객체</param>
        /// <param name="p_cls_SendJson">송신정보 정보가 추가된 Json객체</param>
        /// <returns>구전문</returns>
        public static String Make_CardInputData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            // Two fields: the input flag and the input code.
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //Y:UI로입력, N:바로결제 
            sb.Append(p_cls_SendJson.INPUT_YN);

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //UI로 거래 할 경우 : F1(결제), CC(종료)
            sb.Append(p_cls_SendJson.INPUT_CD);

            return sb.ToString();
        }

        /// <summary>
        /// [RFUID] 
        /// </summary>
        /// <param name="p_cls_RecvJson">수신정보 정보가 추가된 Json객체</param>
        /// <param name="p_cls_SendJson">송신정보 정보가 추가된 Json객체</param>
        /// <returns>구전문</returns>
        public static String Make_RFUIDData(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            // One field: the UID.
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);

            //19.1. UID
            sb.Append(p_cls_SendJson.UID);

            return sb.ToString();
        }

        /// <summary>
        /// [단품식별정보(QR/Barcode)] 
        /// </summary>
        /// <param name="p_cls_RecvJson">수신정보 정보가 추가된 Json객체</param>
        /// <param name="p_cls_SendJson">송신정보 정보가 추가된 Json객체</param>
        /// <returns>구전문</returns>
        public static String Make_QRBarcode(ClsRecvJson p_cls_RecvJson, ClsSendJson p_cls_SendJson)
        {
            // One field: OTC_NO carries the QR/barcode data.
            StringBuilder sb = new StringBuilder();

            //GS
            sb.Append(ClsDefineConst.__RS__);
            
            //단품식별정보(QR/Barcode)
            sb.Append(p_cls_SendJson.OTC_NO);

            return sb.ToString();
        }


        /// <summary>
        /// [수신자료 전체 Error시 응답코드 넣어주기] 
        /// </summary>
        /// <param name="param_s_JsonData">수신자료</param>
        /// <param name="param_s_rescode">응답코드</param>
        /// <param name="param_s_resMsg1">표시메시지</param>
        /// <param name="param_s_resMsg2">표시메시지</param>
        /// <returns>구전문</returns>
        public static String Make_ErrData(String param_s_JsonData, String param_s_rescode, String param_s_resMsg1, String param_s_resMsg2)
        {
            string sHeader = string.Empty;
            // Stays empty if an exception occurs before the STX is appended, and an empty string
            // is then returned.
            StringBuilder sbReturn = new StringBuilder();
            StringBuilder sbHeaderMerge = new StringBuilder();

            try
            {
                //Header-Record-Tailer를 RS로 분리
                string[] asData = param_s_JsonData.Replace(ClsDefineConst.__ETX__, ' ').Split(ClsDefineConst.__RS__);

                if (asData == null || asData.Length == 0)
                {
                    sHeader = param_s_JsonData;
                }
                else
                {
                    // The text before the first __RS__ is the header of the received frame.
                    sHeader = asData[0];
                }

                //Header길이 맞춤
                sHeader = sHeader.PadRight(ClsDefineConst.g_iPRO_HEADER, ' ');

                int iHead = ClsString.GetByteSize(sHeader);
                // The header is first space-padded to g_iPRO_HEADER characters, then its first
                // five positions are dropped, which is the prefix Split_Header skips. The rest of
                // the received header is echoed unchanged, including its certificate number and
                // module version, whereas Make_Header regenerates those fields.
                sHeader = ClsString.SubStringB(sHeader, 5, iHead - 5, false);

                // The separator sequence gives the response code and two message lines, followed
                // by empty third and fourth message fields and no body, matching the tail that
                // Make_Header writes.
                sbHeaderMerge.Append(ClsDefineConst.__RS__);
                sbHeaderMerge.Append(param_s_rescode);
                sbHeaderMerge.Append(ClsDefineConst.__RS__);
                sbHeaderMerge.Append(param_s_resMsg1);
                sbHeaderMerge.Append(ClsDefineConst.__RS__);
                sbHeaderMerge.Append(param_s_resMsg2);
                sbHeaderMerge.Append(ClsDefineConst.__RS__);
                sbHeaderMerge.Append(ClsDefineConst.__RS__);

                string sHeadrMerge = sbHeaderMerge.ToString();

                sbReturn.Append(ClsDefineConst.__STX__);

                // Counted as in MakeSpec: header and response-field bytes plus one for the
                // trailing ETX.
                int iLength = ClsString.GetByteSize(sHeader) + ClsString.GetByteSize(sHeadrMerge) + 1;   //구분자(RS) Caharactor Length

                sbReturn.Append(iLength.ToString().PadLeft(4, '0'));           //전문전체길이
                sbReturn.Append(sHeader);
                sbReturn.Append(sHeadrMerge);
                sbReturn.Append(ClsDefineConst.__ETX__);

            }
            catch (Exception e)
            {
                // Logged at ERROR level. Whatever had been built so far is still returned.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, e.ToString());
            }

            // Returns the frame as a string; unlike MakeSpec, it does not encode it to bytes.
            return sbReturn.ToString();
        }
        #endregion
    }
}
