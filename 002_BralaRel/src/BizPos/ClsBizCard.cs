/*
 * Runs one card-payment step entirely inside the constructor, using the pay data, serial reply and
 * request/response JSON objects that it takes from ClsBizMain. A key-in request goes straight to
 * Biz_SendVAN; any other request is dispatched on the spec code of the dongle reply. A card-read
 * reply (A7) can prompt for IC insertion, run fallback or switch to a cash IC flow; a PIN reply
 * (A8 or C2) checks the card BIN; an IC-insert reply (6A) hands over to ClsBizPayon.
 * Biz_PinAndSign decides whether a signature or an encrypted PIN is collected before the VAN
 * request, and most failure branches end in a ClsBizMain error response.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using BralaRel.UI;
using System;
using System.Windows;
using static BralaRel.Define.ClsEnum;

namespace BralaRel.BizPos
{
    /// <summary>
    /// 신용카드 서비스
    /// </summary>
    class ClsBizCard
    {
        /// <summary>
        /// Pay data shared with ClsBizMain. Its ResCd is read again after popups and copy messages,
        /// and the branches below depend on the new value found there.
        /// </summary>
        private ClsPayData m_clsPayData = null;

        private ClsBizMain m_clsBizMain = null;

        /// <summary>
        /// Serial reply taken from the pay data. It may be null: ServiceMain checks for this, and
        /// the constructor's catch passes it on as it is.
        /// </summary>
        private ClsSerial m_clsSerial = null;

        public ClsRecvJson m_clsRecvJson = null;

        public ClsSendJson m_clsSendJson = null;

        ///<summary>
        ///생성자
        ///</summary>    
        public ClsBizCard(ClsBizMain p_cls, ClsPayData p_cls_data)
        {
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.CARD, "신용카드 서비스 생성");

            try
            {
                m_clsBizMain = p_cls;

                m_clsPayData = p_cls_data;

                m_clsSerial = m_clsPayData.Cls_Res_Serial;

                m_clsRecvJson = m_clsBizMain.m_clsRecvJson;

                m_clsSendJson = m_clsBizMain.m_clsSendJson;

                // When TX_TYPE equals the description of MPad_KEY_IN, the reply dispatch is
                // skipped and PIN/sign plus the VAN request run directly.
                if (m_clsRecvJson.TX_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_POSIN_TX_TYPE.MPad_KEY_IN))
                {
                    Biz_SendVAN();
                }
                else
                {
                    ServiceMain();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the whole flow, nested calls included, ends here and is
                // answered with R999 as a VCAT result.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CARD, ex.ToString());

                // 전문파싱 에러코드 응답전문 처리
                m_clsBizMain.Biz_Res_Send_Error("R999", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        ///<summary>
        ///소멸자
        ///</summary>
        ~ClsBizCard()
        {
        }

        #region 응답전문처리

        private void ServiceMain()
        {
            // With no serial reply, the error response is sent with a null serial argument.
            if (m_clsSerial == null) //덩글 정보가 없음 
            {
                m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, null);
                return;
            }
            // The reply's strSpecCode picks the handler. C2 deliberately shares the A8 handler,
            // and an unknown code becomes an error response.
            switch (m_clsSerial.GetRecvData("strSpecCode"))
            {
                case "A7":
                    Biz_ResSpec_A7(); // 카드판독
                    break;

                case "A8":
                    Biz_ResSpec_A8(); // PIN 입력
                    break;

                case "6A":
                    Biz_ResSpec_6A(); // IC 삽입
                    break;

                case "C2":
                    Biz_ResSpec_A8();
                    break;

                default:
                    m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    break;
            }
        }

        /// <summary>
        /// IC 삽입
        /// </summary>
        private void Biz_ResSpec_6A()
        {
            // Only ResCd "00" continues to ClsBizPayon. Any other code goes to Biz_Fali_IC_Insert
            // with a DONGLE result type.
            if (m_clsPayData.ResCd == "00")
            {
                new ClsBizPayon(m_clsBizMain, m_clsPayData);
            }
            else
            {
                m_clsBizMain.Biz_Fali_IC_Insert(m_clsSerial, m_clsPayData.ResCd, ClsEnum.ENUM_RES_CODE.DONGLE);
            }
        }

        /// <summary>
        /// PIN 입력
        /// </summary>
        private void Biz_ResSpec_A8()
        {
            if (m_clsPayData.ResCd == "00")
            {
                // Compares the leading characters of the masked card number with the requested
                // BIN. For example, CARD_BIN "123456" with MaskCardNo "123456******7890" matches
                // and proceeds. A BIN shorter than 6 characters, including empty, skips the check.
                // A null CARD_BIN throws and so ends in R999.
                int INT_RANGE = m_clsRecvJson.CARD_BIN.Length;
                //응답에 올라오는 바이너리는 6자리임
                if (INT_RANGE >= 6 && m_clsPayData.MaskCardNo.SubStringB(0, INT_RANGE) != m_clsRecvJson.CARD_BIN)
                {
                    //R220 : 응답 카드 BIN과 실제 카드 BIN 비교(주민번호 체크카드 사용거부시)
                    m_clsBizMain.Biz_Res_Send_Error("R220", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);

                    return;
                }

                Biz_SendVAN();
            }
            else
            {
                // A non-"00" PIN result is sent back as an error carrying the pay data's own
                // result.
                m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
            }
        }

        #endregion

        #region 응답전션처리

        /// <summary>
        /// 카드 판독 여부
        /// </summary>
        private void Biz_ResSpec_A7()
        {
            // Branches on the card-read result code. Any code outside 02–05 is sent back as an
            // error.
            switch (m_clsPayData.ResCd)
            {
                case "02":
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "IC 우선거래 유도");
                    // The popup answer decides the path: 1 starts IC insertion, and any other
                    // value answers R203.
                    if (ClsMassge.SendPopup((System.Windows.Application.Current.FindResource("Pay_Method")).ToString(), (System.Windows.Application.Current.FindResource("IC_First")).ToString(), 15) == 1)
                    {
                        m_clsBizMain.Biz_Send_IC_Insert(m_clsPayData);
                    }
                    else
                    {
                        m_clsBizMain.Biz_Res_Send_Error("R203", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
                    }
                    break;

                case "03":                
                    // On failure, the error response carries whatever result Biz_FallBack left in
                    // the pay data, such as R219 or the dongle's reply code.
                    if (Biz_FallBack())
                    {
                        Biz_SendVAN();
                    }
                    else
                    {
                        m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    }
                    break;

                case "04":
                    // Only cash-IC multi cards are handled here; the rest become an error
                    // response.
                    if (m_clsPayData.IC_MultiCard)
                    {
                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, "현금IC 겸용카드(신용,체크)");

                        // After the pay-method selection message, ResCd is expected to hold the
                        // choice: BT01 goes to IC insertion, BT02 goes to cash insertion with C02,
                        // and anything else is an error.
                        ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_PAY_SELECT);

                        // Clears the RF and multi-card flags before the chosen path continues.
                        m_clsPayData.IC_RF = false;
                        m_clsPayData.IC_MultiCard = false;

                        if (m_clsPayData.ResCd == "BT01")
                        {
                            m_clsBizMain.Biz_Send_IC_Insert(m_clsPayData);
                        }
                        else if (m_clsPayData.ResCd == "BT02")
                        {
                            m_clsBizMain.Biz_Send_Cash_Insert(ClsEnum.ENUM_PROC_CD.C02, m_clsPayData);
                        }
                        else
                        {
                            m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                        }
                    }
                    else
                    {
                        m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    }
                    break;

                case "05":
                    if (m_clsPayData.IC_MultiCard)
                    {
                        // Marks the pay data with Pos_TX_Type "98" before cash insertion with C02.
                        m_clsPayData.Pos_TX_Type = "98"; //현금IC겸용처리

                        m_clsBizMain.Biz_Send_Cash_Insert(ClsEnum.ENUM_PROC_CD.C02, m_clsPayData);
                    }
                    else
                    {
                        m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    }
                    break;

                default:
                    m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    break;
            }
        }

        /// <summary>
        /// 폴백처리
        /// </summary>
        private bool Biz_FallBack()
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "폴백처리");

            // If fallback is not allowed, R219 is recorded so that case 03 answers with that
            // result.
            if (!m_clsPayData.FallBack)
            {
                m_clsPayData.SetResult("R219", ClsEnum.ENUM_RES_CODE.VCAT);  //R219 : IC 유도불가(요청시)

                return false;
            }

            // With auto-fallback configured and a reader that passes Check_IC_EAT_Reader, only
            // FB_DELETE is sent. Its outcome is checked only by the final ResCd test.
            if (ClsConfig.m_sReader_Auto_Fallback_YN.NvlToBool())
            {
                if (ClsDefine.Check_IC_EAT_Reader(m_clsSerial.GetDongleInfo("strSwName")))
                {
                    //폴백삭제처리
                    ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_FB_DELETE);
                }
                else
                {
                    // Otherwise the IC card must be removed successfully ("00") before the
                    // fallback insert message is sent. The else branch below follows the same
                    // order with IC_DELETE.
                    ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_IC_DELETE_CHECK);

                    if (m_clsPayData.ResCd != "00")
                    {
                        return false;
                    }

                    //폴백삽입처리
                    ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_FB_INSERT);
                }
            }
            else
            {
                ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_IC_DELETE);

                if (m_clsPayData.ResCd != "00")
                {
                    return false;
                }

                ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_FB_INSERT);
            }
            
            // Final gate: the last copy message's ResCd decides success in every branch that
            // reaches here.
            if (m_clsPayData.ResCd != "00")
            {
                return false;
            }

            return true;
        }

        #endregion


        #region VAN 전송

        /// <summary>
        /// 서명전송
        /// </summary>
        /// <returns></returns>
        private bool Biz_PinAndSign()
        {
            // Work codes outside the PIN/sign set return true, so the VAN request still goes
            // ahead.
            if (ClsDefine.CheckPinAndSign(m_clsBizMain.m_eWORK_CODE) == false)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "PIN, SIGN 처리 대상아님");

                return true;
            }
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "PIN, SIGN 처리");

            bool bool_CVM = false;
            // The CVM/PIN path applies only to approvals with process A02, or to IC cards of type
            // CU whose IssuerCountryCode is not "0410". Every other case sends a signature with
            // both flags true.
            if (m_clsBizMain.m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.APPROVE)
            {
                if (m_clsBizMain.m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.A02 || (m_clsPayData.TX_Type == ClsEnum.ENUM_TX_TYPE.IC && m_clsPayData.CardType == "CU" && m_clsPayData.IssuerCountryCode != "0410"))
                {
                    if (m_clsPayData.TX_Type == ClsEnum.ENUM_TX_TYPE.IC)
                    {
                        // The CVM is parsed only for IC data. For a non-IC A02 approval, bool_CVM
                        // stays false, so the PIN path runs.
                        ClsEMVParse cls_parse = new ClsEMVParse(m_clsPayData.EMV_Data);
                        bool_CVM = cls_parse.is_cvm_signature(m_clsSerial.GetDongleInfo("strSwVer"), m_clsSerial.GetDongleInfo("strSwDate"));
                    }

                    if (bool_CVM)
                    {
                        if (m_clsBizMain.Biz_Send_Sign(m_clsPayData, true) == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // After the encrypted-PIN request, ResCd "BT00" falls back to a forced
                        // signature, "00" continues to a signature, and any other code fails.
                        ClsMassge.SendCopyEncPin(App.g_clsBizSignPadData, m_clsPayData, true);

                        if (m_clsPayData.ResCd != "00")
                        {
                            if (m_clsPayData.ResCd == "BT00")
                            {
                                if (m_clsBizMain.Biz_Force_Send_Sign(m_clsPayData) == false)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (m_clsBizMain.Biz_Send_Sign(m_clsPayData, true, true) == false)
                            {
                                return false;
                            }
                        }

                    }
                }
                else
                {
                    if (m_clsBizMain.Biz_Send_Sign(m_clsPayData, true, true) == false)
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (m_clsBizMain.Biz_Send_Sign(m_clsPayData, true, true) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 신용 승인요청, 취소요청
        /// </summary>
        private void Biz_SendVAN()
        {
            // On false, the error response uses the result currently stored in the pay data.
            if (Biz_PinAndSign())
            {
                m_clsBizMain.Biz_SendVAN(m_clsSerial);
            }
            else
            {
                m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
            }
        }
        #endregion
    }

}
