/*
 * Runs a multi-step exchange that alternates between the VAN and a dongle on the serial channel.
 * The constructor sets process code A11, creates one ClsBizVAN that every step reuses, and starts
 * the first VAN send with FallBack_Cd "01". The EMV data returned from that send goes to dongle
 * command 6A. The dongle's replies arrive through the channel's Event_dongle_result event and are
 * handled by Event_Dongle_BLOACK_1 and then Event_Dongle_BLOACK_2, each of which unsubscribes
 * itself first. Intermediate VAN sends suppress the success response; only the final send returns
 * one to the caller.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;

namespace BralaRel.BizPos
{
    class ClsBizPayon
    {

        ClsPayData m_clsPayData = null;
        ClsBizMain m_clsBizMain = null;
        ClsSerial m_clsSerial = null;

        ClsRecvJson m_clsRecvJson = null;
        ClsSendJson m_clsSendJson = null;

        /// <summary>
        /// Single VAN helper shared by all three sends. After each intermediate send, the
        /// "emv_data" value is read from its GetClsVAN().
        /// </summary>
        ClsBizVAN m_clsBizVAN = null;


        public ClsBizPayon(ClsBizMain p_cls, ClsPayData p_cls_data)
        {

            ClsLog.Log(Common.Log_LevelsT.DEBUG, Common.Log_RolesT.PAYON, "페이온 서비스 생성");

            try
            {
                m_clsBizMain = p_cls;
                m_clsPayData = p_cls_data;
                m_clsSerial = m_clsPayData.Cls_Res_Serial;

                m_clsRecvJson = m_clsBizMain.m_clsRecvJson;
                m_clsSendJson = m_clsBizMain.m_clsSendJson;

                // The process code is set on the shared main object before any send, because
                // Biz_SendVAN passes m_ePROC_CODE on every step.
                m_clsBizMain.m_ePROC_CODE = ClsEnum.ENUM_PROC_CD.A11;

                m_clsBizVAN = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);

                ServiceMain();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Common.Log_LevelsT.TOAST, Common.Log_RolesT.PAYON, ex.ToString());
                m_clsBizMain.Biz_Res_Send_Error("R999", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }
        ~ClsBizPayon()
        {

        }



        private void ServiceMain()
        {
            // FallBack_Cd marks the stage: "01" here, "02" after the first dongle reply, and "04"
            // before the final send.
            m_clsPayData.FallBack_Cd = "01";

            // Passing false suppresses the success response. On a failed send, Biz_SendVAN has
            // already reported "R205", so nothing more happens here.
            if (Biz_SendVAN(m_clsBizVAN, false))
            {
                if (m_clsSendJson.RES_CD == "0000")
                {
                    m_clsPayData.PayOnTrType = "1";

                    // The VAN's returned EMV data replaces the pay data's EMV data, which then
                    // goes to the dongle with the 6A command.
                    m_clsPayData.EMV_Data = m_clsBizVAN.GetClsVAN().GetRecvData("emv_data");

                    if (ClsBizDongle.Dongle_CMD_6A(m_clsSerial, m_clsPayData))
                    {
                        // The reply handler is attached only after the 6A command is accepted. A
                        // false return reports "R105" instead, and no handler waits.
                        m_clsSerial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_BLOACK_1);
                    }
                    else
                    {
                        m_clsBizMain.Biz_Fali_IC_Insert(m_clsSerial, "R105", ClsEnum.ENUM_RES_CODE.VCAT);
                    }

                }
                else
                {
                    m_clsBizMain.Biz_Fali_IC_Insert(m_clsSerial, "R205", ClsEnum.ENUM_RES_CODE.VCAT);
                }

            }
        }


        private void Event_Dongle_BLOACK_1(object sender, PublisherEventArgs e)
        {
            // Removing itself first means this handler runs once per subscription. The next step's
            // handler can then use the same event without this one firing again.
            m_clsSerial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_BLOACK_1);

            ClsSerial clsSerial = (ClsSerial)sender;

            // The dongle's response code is stored on the pay data, and its message is looked up
            // in the DONGLE code table.
            m_clsPayData.ResCd = clsSerial.GetRecvData("strResCd");
            m_clsPayData.ResMsg = ClsCode.GetResMsg(m_clsPayData.ResCd, ClsEnum.ENUM_RES_CODE.DONGLE);


            string strSpecCode = clsSerial.GetRecvData("strSpecCode");
            string strTrType = clsSerial.GetRecvData("strTrType");

            // The step is accepted only for spec "6A", code "00" and tr type "1", the value set as
            // PayOnTrType before the command was sent. Anything else reports "R106".
            if (strSpecCode == "6A" && m_clsPayData.ResCd == "00" && strTrType == "1")
            {
                m_clsPayData.Ksn = clsSerial.GetRecvData("strKsn");
                m_clsPayData.EMV_Data = clsSerial.GetRecvData("strEMVData");
                m_clsPayData.FallBack_Cd = "02";

                if (Biz_SendVAN(m_clsBizVAN, false))
                {
                    if (m_clsSendJson.RES_CD == "0000")
                    {
                        m_clsPayData.PayOnTrType = "2";

                        m_clsPayData.EMV_Data = m_clsBizVAN.GetClsVAN().GetRecvData("emv_data");

                        if (ClsBizDongle.Dongle_CMD_6A(m_clsSerial, m_clsPayData))
                        {
                            m_clsSerial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_BLOACK_2);
                        }
                        else
                        {
                            m_clsBizMain.Biz_Fali_IC_Insert(m_clsSerial, "R105", ClsEnum.ENUM_RES_CODE.VCAT);
                        }
                    }
                    else
                    {
                        m_clsBizMain.Biz_Fali_IC_Insert(m_clsSerial, "R205", ClsEnum.ENUM_RES_CODE.VCAT);
                    }
                }
            }
            else
            {
                m_clsBizMain.Biz_Fali_IC_Insert(m_clsSerial, "R106", ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }


        private void Event_Dongle_BLOACK_2(object sender, PublisherEventArgs e)
        {
            m_clsSerial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_BLOACK_2);

            ClsSerial clsSerial = (ClsSerial)sender;

            m_clsPayData.ResCd = clsSerial.GetRecvData("strResCd");
            m_clsPayData.ResMsg = ClsCode.GetResMsg(m_clsPayData.ResCd, ClsEnum.ENUM_RES_CODE.DONGLE);

            string strSpecCode = clsSerial.GetRecvData("strSpecCode");
            string strTrType = clsSerial.GetRecvData("strTrType");

            // Same check as the first handler, but it expects tr type "2", set before the second
            // 6A command.
            if (strSpecCode == "6A" && m_clsPayData.ResCd == "00" && strTrType == "2")
            {
                m_clsPayData.Ksn = clsSerial.GetRecvData("strKsn");
                m_clsPayData.EMV_Data = clsSerial.GetRecvData("strEMVData");
                m_clsPayData.FallBack_Cd = "04";

                // PIN 사용 안함 가맹점
                if (ClsDefine.CheckPinAndSign(m_clsBizMain.m_eWORK_CODE) == false)
                {

                    Biz_SendVAN(m_clsBizVAN);

                }
                else
                {

                    // 정상인 경우 서명패드
                    if (m_clsBizMain.Biz_Send_Sign(m_clsPayData))
                    {
                        Biz_SendVAN(m_clsBizVAN);
                    }
                    else
                    {
                        m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    }
                }
            }
            else
            {
                        m_clsBizMain.Biz_Fali_IC_Insert(m_clsSerial, "R106", ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        /// <summary>
        /// Sends through the given VAN helper with the main object's process and work codes. A
        /// failed send always reports "R205". A successful send returns the success response only
        /// when param_b_res_succ is true, which is the default. The result is returned so
        /// intermediate steps can decide whether to continue.
        /// </summary>
        private bool Biz_SendVAN(ClsBizVAN p_cls_van, bool param_b_res_succ = true)
        {
            ClsLog.Log(Common.Log_LevelsT.DEBUG, Common.Log_RolesT.PAYON, "VAN통신 처리");

            bool b = p_cls_van.BizSendVAN(m_clsBizMain.m_ePROC_CODE, m_clsBizMain.m_eWORK_CODE, m_clsSerial, m_clsPayData);

            if (b)
            {
                if(param_b_res_succ)
                    m_clsBizMain.Biz_Res_Send_Data(m_clsSerial);
            }
            else
            {
                m_clsBizMain.Biz_Res_Send_Error("R205", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
            }


            return b;
        }



    }
}
