/*
 * Handles dongle replies that arrive on a serial port: each handler casts the sender to ClsSerial,
 * reads the spec code and result code from the received data, and counts the reply as a success
 * only when the spec code matches its own command and the result code is "00". The A0 handler only
 * logs the outcome. The A1 handler logs it, writes it to the integrity XML, and replies only for
 * POS requests. The 4A and 8A handlers always reply through Biz_Res_Serial, which fills the send
 * JSON and hands it to ClsBizMain for sending.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;

namespace BralaRel.BizPos
{ 
    public static class ClsBizDongleEvent
    {
        #region 무결성_점검 0xA0
        /// <summary>
        /// 무결성_점검 0xA0
        /// </summary>
        public static void Event_Dongle_CMD_A0(object sender, PublisherEventArgs e)
        {
            bool b_result = false;

            // The cast throws if the event is raised by anything other than a ClsSerial.
            ClsSerial cls_serial = (ClsSerial)sender;

            string strSpecCode = cls_serial.GetRecvData("strSpecCode");
            string strResCd = cls_serial.GetRecvData("strResCd");

            //사양서 코드 A0 일때 성공/실패
            if (strSpecCode == "A0" && strResCd == "00")
            {
                b_result = true;
            }

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERIAL, b_result ? "성공" : "실패", "Event_Dongle_CMD_A0");
        }
        #endregion

        #region 무결성_검사 0xA1
        /// <summary>
        /// 무결성_검사 0xA1
        /// </summary>
        public static void Event_Dongle_CMD_A1(object sender, PublisherEventArgs e) //#######OK
        {
            //처리 결과
            bool b_result = false;

            ClsSerial cls_serial = (ClsSerial)sender;
            ClsBizMain cls_BizMain = cls_serial.m_clsBizMain;

            string strSpecCode = cls_serial.GetRecvData("strSpecCode");
            string strResCd    = cls_serial.GetRecvData("strResCd");
            // The message looked up from the dongle code table is kept only on failure, because a
            // success replaces it with a fixed text.
            string strResMsg   = ClsCode.GetResMsg(strResCd, ClsEnum.ENUM_RES_CODE.DONGLE);
            
            #region 무결성검사에 대한 결과를 담는다
            //정상 00
            if (strSpecCode == "A1" && strResCd == "00") 
            {
                strResMsg = "리더기 상태 정상";
                b_result  = true;
            }
            #endregion

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERIAL, string.Format("무결성 점검 [COM{0}] [{1}]", cls_serial.PortNum, b_result ? "성공" : "실패"), "Event_Dongle_CMD_A1");

            // Reads the saved request source by its enum description, with AUTO passed as the
            // default.
            ClsEnum.ENUM_REQ_INFO eREQ_INFO = cls_serial.GetSaveData("strINFO").GetValueFromDescription<ClsEnum.ENUM_REQ_INFO>(ClsEnum.ENUM_REQ_INFO.AUTO);

            // The result is written to the XML for every request source, before the POS check.
            ClsConfig.m_clsIntegrityXML.WriteXML(cls_serial.GetSaveData("strXMLFile"), cls_serial.PortNum.ToString(), eREQ_INFO, strResCd, strResMsg);

            // Requests from any source other than POS get no reply.
            if (eREQ_INFO == ClsEnum.ENUM_REQ_INFO.POS)
            {
                Biz_Res_Serial(cls_BizMain, cls_serial, b_result);
            }
        }
        #endregion 무결성_검사 0xA1

        #region VCAT 요청 0x4A
        /// <summary>
        /// VCAT 요청 0x4A
        /// </summary>
        public static void Event_Dongle_CMD_4A(object sender, PublisherEventArgs e)
        {
            ClsSerial clsSerial = (ClsSerial)sender;
            ClsBizMain cls_BizMain = clsSerial.m_clsBizMain;

            string strSpecCode = clsSerial.GetRecvData("strSpecCode");
            string strResCd    = clsSerial.GetRecvData("strResCd");
            
            string strICIn = clsSerial.GetRecvData("strICIn");
            // Maps "0" to "Y" and "2" to "S". Any other value, including an empty one, becomes
            // "N". This and INPUT_CD are set before the result check, so they are filled in even
            // when the request fails.
            switch (strICIn)
            {
                case "0": cls_BizMain.m_clsSendJson.INPUT_YN = "Y"; break;
                case "2": cls_BizMain.m_clsSendJson.INPUT_YN = "S"; break;
                default: cls_BizMain.m_clsSendJson.INPUT_YN = "N"; break;
            }
            cls_BizMain.m_clsSendJson.INPUT_CD = clsSerial.GetRecvData("strETC");

            if (strSpecCode == "4A" && strResCd == "00")
            {
                // Dongle info is saved only after a successful 4A reply.
                clsSerial.SaveDongleInfo(true, false);
                Biz_Res_Serial(cls_BizMain, clsSerial, true);
            }
            else
            {
                Biz_Res_Serial(cls_BizMain, clsSerial, false);
            }
        }
        #endregion

        #region 인증결과 조회 0x8A
        /// <summary>
        /// 인증결과 조회 0x8A
        /// </summary>
        public static void Event_Dongle_CMD_8A(object sender, PublisherEventArgs e) //#######OK
        {
            ClsSerial clsSerial = (ClsSerial)sender;
            ClsBizMain cls_BizMain = clsSerial.m_clsBizMain;

            string strSpecCode = clsSerial.GetRecvData("strSpecCode");
            string strResCd    = clsSerial.GetRecvData("strResCd");

            if (strSpecCode == "8A" && strResCd == "00")
            {
                Biz_Res_Serial(cls_BizMain, clsSerial, true);
            }
            else
            {
                Biz_Res_Serial(cls_BizMain, clsSerial, false);
            }
        }

        #endregion
        
        #region 통신결과 처리 - 무결성 검사, VCAT 요청, 인증결과 조회
        /// <summary>
        /// 통신결과 처리 - 무결성 검사, VCAT 요청, 인증결과 조회
        /// </summary>
        /// <param name="p_cls_BizMain"></param>
        /// <param name="p_cls_serial"></param>
        /// <param name="param_b_result"></param>
        private static void Biz_Res_Serial(ClsBizMain p_cls_BizMain, ClsSerial p_cls_serial, bool param_b_result) //########OK
        {
            if(param_b_result)
            {
                // A success always reports "0000" from the VCAT code set, not the dongle's own
                // "00".
                p_cls_BizMain.m_clsSendJson.SetResData("0000", ClsEnum.ENUM_RES_CODE.VCAT);
            }
            else
            {
                // On failure, the dongle's result code is read again and resolved through the
                // DONGLE code table.
                p_cls_BizMain.m_clsSendJson.SetResData(p_cls_serial.GetRecvData("strResCd"), ClsEnum.ENUM_RES_CODE.DONGLE);
            }
            
            // Sends everything held in m_clsSendJson, including any input fields that the 4A
            // handler set.
            p_cls_BizMain.Biz_Res_Send_Data(p_cls_serial);
        }
        #endregion
    }
}
