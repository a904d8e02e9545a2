/*
 * Runs one cash transaction in the constructor. It takes the shared objects from ClsBizMain,
 * stores the given process code on it, then lets ServiceMain prepare the request and send it to
 * the VAN. Any exception is answered with R999.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Windows;
using BralaRel.UI;

namespace BralaRel.BizPos
{
    class ClsBizCash
    {
        private ClsPayData m_clsPayData = null;

        private ClsBizMain m_clsBizMain = null;

        private ClsSerial m_clsSerial = null;

        public ClsRecvJson m_clsRecvJson = null;

        public ClsSendJson m_clsSendJson = null;

        public ClsBizCash(ClsBizMain p_cls, ClsEnum.ENUM_PROC_CD param_enum_proc, ClsPayData p_cls_data)
        {
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.CASH, "현금 서비스 생성");

            try
            {
                m_clsBizMain = p_cls;

                m_clsPayData = p_cls_data;

                m_clsSerial = m_clsPayData.Cls_Res_Serial;

                m_clsRecvJson = m_clsBizMain.m_clsRecvJson;

                m_clsSendJson = m_clsBizMain.m_clsSendJson;

                // Must be set before ServiceMain, which reads the process code back from
                // ClsBizMain.
                m_clsBizMain.m_ePROC_CODE = param_enum_proc;

                ServiceMain();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CASH, ex.ToString());

                // 전문파싱 에러코드 응답전문 처리
                m_clsBizMain.Biz_Res_Send_Error("R999", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
            }

        }

        ~ClsBizCash()
        {
        }

        private bool ServiceMain()
        {
            if (m_clsSerial == null)
            {
                // Uses App.g_clsSerial_IC when the pay data carries no serial reply.
                m_clsSerial = App.g_clsSerial_IC;
            }
            if (m_clsBizMain.m_ePROC_CODE == ClsEnum.ENUM_PROC_CD.C01)
            {
                // CANCEL_CD is forced to "0" only for approvals; other work codes keep the
                // request's value.
                if (m_clsBizMain.m_eWORK_CODE == ClsEnum.ENUM_WORK_CD.APPROVE)
                {
                    m_clsRecvJson.CANCEL_CD = "0"; //승인
                }
                if (string.IsNullOrEmpty(m_clsRecvJson.CASH_GBN)) {
                    m_clsRecvJson.CASH_GBN = "0"; //소득 
                }
                // PinData joins the two flags. For example, CASH_GBN "0" and CANCEL_CD "0" give
                // "00". It is set only for process C01.
                m_clsPayData.PinData = string.Format("{0}{1}", m_clsRecvJson.CASH_GBN, m_clsRecvJson.CANCEL_CD); //27. 현금C01: 현금영수증 번호 구분 “0” : 소득공제, “1” : 지출증빙 36. 현금C01: 승인/취소 구분 “0” : 승인 “1” : 취소
            }

            m_clsBizMain.Biz_SendVAN(m_clsSerial);

            // Always returns true, and the constructor ignores the result.
            return true;
        }
    }
}
