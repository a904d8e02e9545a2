/*
 * Handles the card-read result for a PG token request. The constructor binds to the shared
 * business object, the pay data and the serial channel stored on that pay data, and then
 * dispatches on the spec code received over that channel. "A7" results go through IC-first
 * prompting or fallback handling. "A8" results continue only when the response code is "00". Both
 * paths collect the birth-date input and, optionally, a card password before the main object's VAN
 * send. Failures are reported through the main object rather than thrown; a construction exception
 * is logged and reported as "R219"-free code "R999".
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Windows;

namespace BralaRel.BizPos
{
    class ClsBizPGToken
    {

        /// <summary>
        /// Shared pay data. Its ResCd is re-checked after each copy-message or sign-pad call, and
        /// any value other than "00" stops the flow at that point.
        /// </summary>
        ClsPayData m_clsPayData = null;
        ClsBizMain m_clsBizMain = null;
        /// <summary>
        /// Serial channel taken from the pay data's Cls_Res_Serial. It is the source of the spec
        /// code and the channel every error response is sent with.
        /// </summary>
        ClsSerial m_clsSerial = null;


        public ClsRecvJson m_clsRecvJson = null;
        public ClsSendJson m_clsSendJson = null;

        public ClsBizPGToken(ClsBizMain p_cls, ClsPayData p_cls_data)
        {

            ClsLog.Log(Common.Log_LevelsT.DEBUG, Common.Log_RolesT.CARD, "PG결제토큰(배치키) 서비스 생성");

            try
            {
                m_clsBizMain = p_cls;
                m_clsPayData = p_cls_data;
                m_clsSerial = m_clsPayData.Cls_Res_Serial;

                m_clsRecvJson = m_clsBizMain.m_clsRecvJson;
                m_clsSendJson = m_clsBizMain.m_clsSendJson;

                // ServiceMain runs inside the constructor, so the whole exchange finishes or
                // errors before the object is returned. Any exception it throws reaches the catch
                // below.
                ServiceMain();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Common.Log_LevelsT.TOAST, Common.Log_RolesT.CARD, ex.ToString());
                m_clsBizMain.Biz_Res_Send_Error("R999", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
            }

        }

        private void ServiceMain()
        {
            // Without a serial channel there is no spec code to read, so "R999" is sent at once,
            // with the null channel.
            if (m_clsSerial == null)
            {
                m_clsBizMain.Biz_Res_Send_Error("R999", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }

            // 수신된 spec_code를 기준으로 단말기 거래 요청
            string strSpecCode = m_clsSerial.GetRecvData("strSpecCode");

            switch (strSpecCode)
            {
                case "A7":
                    {   // IC 폴백
                        Biz_ResSpec_A7();
                    }
                    break;

                case "A8":
                    {   // RF, FEID
                        Biz_ResSpec_A8();
                    }
                    break;
                default:
                    {
                        m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    }
                    break;
            }
        }

        private void Biz_ResSpec_A8()
        {
            // Any response code other than "00" is reported as-is from the pay data, and no PIN
            // input is requested.
            if (m_clsPayData.ResCd != "00")
            {
                m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                return;
            }

            Biz_SendVAN();
        }

        private void Biz_ResSpec_A7()
        {
            switch (m_clsPayData.ResCd)
            {
                // IC단말기 읽은 직후
                case "02":
                    {
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "IC 우선거래 유도");

                        object obj1 = System.Windows.Application.Current.FindResource("Pay_Method");
                        string title = (string)obj1;

                        object obj2 = System.Windows.Application.Current.FindResource("IC_First");
                        string msg = (string)obj2;

                        // Popup title and text come from application resources, with 15 as the
                        // third argument. A return of 1 re-sends the PG token request instead of
                        // continuing; any other return breaks out of the switch to the "R203"
                        // error.
                        int nRet = ClsMassge.SendPopup(title, msg, 15);

                        if (nRet == 1)
                        {
                            m_clsBizMain.Biz_Send_PGToken(m_clsPayData);
                            return;
                        }

                        break;
                    }
                // IC칩 훼손 및 정상적 카드리딩 실패
                case "03":
                    {
                        if (Biz_FallBack()) Biz_SendVAN();
                        else m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);

                        return;
                    }
                default:
                    m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
                    return;
            }
            // Reached only when case "02" breaks, that is, when the IC-first popup did not return
            // 1.
            m_clsBizMain.Biz_Res_Send_Error("R203", m_clsSerial, ClsEnum.ENUM_RES_CODE.VCAT);
        }

        private bool Biz_FallBack()
        {

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, "폴백처리");

            // Fallback must be allowed on the pay data. If it is not, "R219" is written as the
            // result, so the caller's Biz_Res_Send_Error(m_clsPayData, ...) reports it.
            if (!m_clsPayData.FallBack)
            {
                m_clsPayData.SetResult("R219", ClsEnum.ENUM_RES_CODE.VCAT);
                return false;
            }

            // The IC delete message must succeed before the fallback card-read message is sent.
            // Each step is checked through ResCd.
            ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_IC_DELETE);                      // 짝수 ICDelete
            if (m_clsPayData.ResCd != "00") return false;

            ClsMassge.SendCopyMessage(ClsEnum.WM_COPY_DATA.WM_COPYDATA_FB_INSERT);                      // 짝수 카드읽기
            if (m_clsPayData.ResCd != "00") return false;

            return true;
        }

        private bool Biz_InputPIN()
        {

            ClsMassge.SendCopyBirthDate6(App.g_clsBizSignPadData, m_clsPayData);                // 생년월일 6자 입력
            if (m_clsPayData.ResCd != "00") return false;


            // The birth-date input's PinData is copied to USER_DATA before the optional password
            // prompt runs.
            m_clsPayData.USER_DATA = m_clsPayData.PinData;

            // The password prompt is skipped when SKIP_PASSWORD_YN converts to true.
            if (!ClsString.NvlToBool(m_clsRecvJson.SKIP_PASSWORD_YN))
            {
                ClsMassge.SendCopyPass2(App.g_clsBizSignPadData, m_clsPayData);                 // 카드비밀번호 입력
                if (m_clsPayData.ResCd != "00") return false;
            }

            return true;
        }

        private void Biz_SendVAN()
        {
            // The VAN send happens only after every input step leaves ResCd at "00". Otherwise the
            // error held in the pay data is reported.
            if (Biz_InputPIN())
            {
                m_clsBizMain.Biz_SendVAN(m_clsSerial);
            }
            else
            {
                m_clsBizMain.Biz_Res_Send_Error(m_clsPayData, m_clsSerial);
            }
        }
    }
}
