/*
 * Validates a received request before the main object processes it. CheckBizMain converts
 * PROC_CODE and WORK_CODE to enums, falling back to NONE when a value does not match. It then
 * checks terminal setup, per-process required fields, the RESERVED_3 amount, non-negative amounts
 * and the IC integrity record, in that order, stopping at the first failure. Each rejection sends
 * its own result code through Biz_Res_Send_Error with a null serial channel and returns false. T01
 * requests skip every check; F04 skips them in multi-terminal mode.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;

namespace BralaRel.BizPos
{
    public static class ClsBizReject
    {
        public static bool CheckBizMain(ClsBizMain p_cls_main)
        {
            ClsBizMain clsMain = p_cls_main;

            ClsRecvJson clsRecv = clsMain.m_clsRecvJson;

            ClsEnum.ENUM_PROC_CD eProcCd = ClsString.GetValueFromDescription<ClsEnum.ENUM_PROC_CD>(clsRecv.PROC_CODE, ClsEnum.ENUM_PROC_CD.NONE);
            ClsEnum.ENUM_WORK_CD eWorkCd = ClsString.GetValueFromDescription<ClsEnum.ENUM_WORK_CD>(clsRecv.WORK_CODE, ClsEnum.ENUM_WORK_CD.NONE);

            // 매입사 서비스는 비즈체크 하지 않음
            if (eProcCd == ClsEnum.ENUM_PROC_CD.T01)
            {
                return true;
            }

            // 단말기 ID 비교
            if (ClsString.NvlToBool(ClsConfig.m_sMultiTerm_YN))
            {
                // F04일 때 거래종류에 따른 safedb 정보가 없어 체크하지 않음
                if (eProcCd == ClsEnum.ENUM_PROC_CD.F04) { return true; }

                if (string.IsNullOrEmpty(clsRecv.TERM_ID))
                {
                    clsMain.Biz_Res_Send_Error("R212", null, ClsEnum.ENUM_RES_CODE.VCAT);
                    return false;
                }

                if (eProcCd != ClsEnum.ENUM_PROC_CD.D01 && ClsShopXML.GetSuccData(clsRecv.TERM_ID, "") == null)
                {
                    clsMain.Biz_Res_Send_Error("R221", null, ClsEnum.ENUM_RES_CODE.VCAT);
                    return false;
                }
            }
            else
            {
                // In single-terminal mode, non-D01 requests need a configured terminal ID and shop
                // date ("R210"). D01 checks its own TERM_ID in the switch below instead, except
                // for a flag-4 cancel.
                if (eProcCd != ClsEnum.ENUM_PROC_CD.D01)
                {
                    if (string.IsNullOrEmpty(ClsConfig.m_sTerm_Id) || string.IsNullOrEmpty(ClsConfig.m_sShop_Date))
                    {
                        clsMain.Biz_Res_Send_Error("R210", null, ClsEnum.ENUM_RES_CODE.VCAT);
                        return false;
                    }
                }
            }

            // 유효성 체크
            if (eWorkCd == ClsEnum.ENUM_WORK_CD.CANCEL && clsRecv.TX_CANCEL_FLAG == "4")
            {
                if (string.IsNullOrEmpty(clsRecv.TRANS_NO))
                {
                    clsMain.Biz_Res_Send_Error("R215", null, ClsEnum.ENUM_RES_CODE.VCAT);
                    return false;
                }
            }
            else
            {
                switch (eProcCd)
                {
                    case ClsEnum.ENUM_PROC_CD.D01:      // D01 : 현금영수증
                        {
                            if (string.IsNullOrEmpty(clsRecv.TERM_ID))
                            {
                                clsMain.Biz_Res_Send_Error("R212", null, ClsEnum.ENUM_RES_CODE.VCAT);
                                return false;
                            }
                            if (string.IsNullOrEmpty(clsRecv.TAX_NO))
                            {
                                clsMain.Biz_Res_Send_Error("R222", null, ClsEnum.ENUM_RES_CODE.VCAT);
                                return false;
                            }
                        }
                        break;
                    case ClsEnum.ENUM_PROC_CD.A01:      // A01 : SPEC 결제 (Onnuri_EMV, KFTC QR)
                    case ClsEnum.ENUM_PROC_CD.A02:      // A02 : Reading Kernel
                        {
                            // An OTC number is required ("R211") when TX_TYPE is the BC_QR
                            // description, or when Check_Redis_OTC is true for the work code and
                            // RESERVED_1.
                            if (clsRecv.TX_TYPE == ClsEnum.ENUM_POSIN_TX_TYPE.BC_QR.ToEDesc()
                                || ClsDefine.Check_Redis_OTC(eWorkCd, clsRecv.RESERVED_1))
                            {   // PayNow 거래는 OTC 번호가 필수 이다
                                if (string.IsNullOrEmpty(clsRecv.OTC_NO))
                                {
                                    clsMain.Biz_Res_Send_Error("R211", null, ClsEnum.ENUM_RES_CODE.VCAT);
                                    return false;
                                }
                            }
                        }
                        break;
                    case ClsEnum.ENUM_PROC_CD.A13:      // A13 : 카카오톡
                    case ClsEnum.ENUM_PROC_CD.A14:      // A14 : 카카오페이(취소) #2265
                    case ClsEnum.ENUM_PROC_CD.A16:      // A16 : 싸인액션
                    case ClsEnum.ENUM_PROC_CD.A18:      // A18 : QR 인식결제                                       
                        {
                            // 카카오페이 승인취소는 OTC 번호 필수항목 체크하지 않는다. #2265
                            if (eProcCd == ClsEnum.ENUM_PROC_CD.A14 && eWorkCd == ClsEnum.ENUM_WORK_CD.CANCEL)
                                break;

                            // Every code in this group requires OTC_NO, except an A14 cancel,
                            // which breaks out above.
                            if (string.IsNullOrEmpty(clsRecv.OTC_NO))
                            {
                                clsMain.Biz_Res_Send_Error("R211", null, ClsEnum.ENUM_RES_CODE.VCAT);
                                return false;
                            }
                        }
                        break;
                    case ClsEnum.ENUM_PROC_CD.A11:      // A11 : Pay SPEC 
                    case ClsEnum.ENUM_PROC_CD.A17:      // A17 : 디지털 현금영수증
                    // A11, A17 and any unlisted process code have no extra field checks.
                    default:
                        break;
                }
            }

            // These checks run after whichever branch above passed. Each one sends its own error
            // before returning false.
            if (CheckReserved_3(clsMain) == false)
            {
                return false;
            }

            if (CheckRecvAMT(clsMain) == false)
            {
                return false;
            }

            if (CheckLastIntegrity(clsMain, eProcCd, eWorkCd) == false)
            {
                return false;
            }

            return true;
        }

        #region 추가 프로세스

        public static bool CheckReserved_3(ClsBizMain p_cls_main)
        {
            ClsBizMain clsMain = p_cls_main;
            ClsRecvJson clsRecv = clsMain.m_clsRecvJson;

            try
            {
                // 2.5.0에서는 바코드 유효기간 정보가 금액 정보를 포함
                if (ClsDefine.IsTestPay() 
                    && clsRecv.RESERVED_3.StartsWith("A") && clsRecv.RESERVED_3.Length > 8)
                {
                    if (ClsString.NvlToInt64(ClsString.SubStringB(clsRecv.RESERVED_3, 1, 8)) <= 0)
                    {
                        clsMain.Biz_Res_Send_Error("R112", null, ClsEnum.ENUM_RES_CODE.VCAT);
                        return false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.POS_MAIN, ex.ToString());
            }


            return true;
        }

        /// <summary>
        /// 공급가액, 부가세, 봉사료, 면세금액, 금액에 대한 검증
        /// </summary>
        public static bool CheckRecvAMT(ClsBizMain p_cls_main)
        {
            ClsBizMain clsMain = p_cls_main;
            ClsRecvJson clsRecv = clsMain.m_clsRecvJson;

            // API_VER "0" skips the amount check entirely.
            if (clsRecv.API_VER == "0") return true;

            // Each of the five amounts is converted with NvlToInt64. Any value below zero rejects
            // the request with "R112".
            if (ClsString.NvlToInt64(clsRecv.TOT_AMT) < 0 ||
                ClsString.NvlToInt64(clsRecv.ORG_AMT) < 0 ||
                ClsString.NvlToInt64(clsRecv.DUTY_AMT) < 0 ||
                ClsString.NvlToInt64(clsRecv.SVC_AMT) < 0 ||
                ClsString.NvlToInt64(clsRecv.TAX_AMT) < 0 )
            {
                clsMain.Biz_Res_Send_Error("R112", null, ClsEnum.ENUM_RES_CODE.VCAT);
                return false;
            }

            return true;
        }

        public static bool CheckLastIntegrity(ClsBizMain p_cls_main, ClsEnum.ENUM_PROC_CD param_enum_proc, ClsEnum.ENUM_WORK_CD param_enum_work)
        {
            ClsBizMain clsMain = p_cls_main;
            ClsRecvJson clsRecv = p_cls_main.m_clsRecvJson;

            // part. --- Integrity 읽은 후 체크 ---
            // QR 및 RF_READER_PORT 가 없는 경우
            if (ClsString.GetValueFromDescription<ClsEnum.ENUM_POSIN_TX_TYPE>(clsMain.m_clsRecvJson.TX_TYPE, ClsEnum.ENUM_POSIN_TX_TYPE.NONE) != ClsEnum.ENUM_POSIN_TX_TYPE.NONE)
            {
                return true;
            }

            // With a negative IC PortNum, C01 passes, and so does an M01 SEARCH whose MP_GBN
            // starts with "N". All other cases continue.
            if (App.g_clsSerial_IC.PortNum < 0)
            {
                // 최초 IC 스펙 조회는 R099, C01, M01-(I) 인 경우 발생 할 수 있음
                if (param_enum_proc == ClsEnum.ENUM_PROC_CD.C01) return true;

                if (param_enum_proc == ClsEnum.ENUM_PROC_CD.M01
                    && param_enum_work == ClsEnum.ENUM_WORK_CD.SEARCH
                    && clsMain.m_clsRecvJson.MP_GBN.StartsWith("N"))
                {
                    return true;
                }
            }

            // 서비스 별로 
            if (ClsString.GetValueFromDescription<ClsEnum.ENUM_CHECK_PROC_CD>(clsMain.m_clsRecvJson.PROC_CODE, ClsEnum.ENUM_CHECK_PROC_CD.NONE) == ClsEnum.ENUM_CHECK_PROC_CD.NONE)
            {
                return true;
            }

            // Integrity 기록 확인
            if (ClsConfig.m_clsIntegrityXML.LastReadXML(ClsConfig.m_sIC_IntegrityXMLPath, App.g_clsSerial_IC.PortNum.ToString()) != "00")
            {
                // m_clsRecvJson.READER_PORT 정보는 최초 IC 스펙 조회에서 획득 가능하다
                // 최초 IC 스펙 조회 전 이므로 Auth 에러로 처리
                if (!string.IsNullOrEmpty(clsRecv.READER_PORT)
                    && App.g_clsSerial_IC.PortNum < 0)
                {
                    clsMain.Biz_Res_Send_Error("R111", null, ClsEnum.ENUM_RES_CODE.VCAT);
                    return false;
                }

                // Integrity 설정이 잘못되었이나 설정파일 자체가 없는 경우 재확인하여 조치
                clsMain.m_clsPayData.Cls_Res_Serial = App.g_clsSerial_IC;
                ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_IC_INTEGRITY);

                // 재확인 결과를 다시 확인
                if (ClsConfig.m_clsIntegrityXML.LastReadXML(ClsConfig.m_sIC_IntegrityXMLPath, App.g_clsSerial_IC.PortNum.ToString()) != "00")
                {
                    clsMain.Biz_Res_Send_Error("R209", null, ClsEnum.ENUM_RES_CODE.VCAT);
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
