/*
 * Sends requests to the window at App.m_Main_Handle as WM_COPYDATA messages, each naming its
 * request by a WM_COPY_DATA code in dwData and, where needed, carrying a string whose fields are
 * separated by character 0x1c. The sign and PIN helpers reset a ClsSignPadData, fill its prompts,
 * limits and timeout, send the request, then read ResCd, ResMsg and the entered data straight back
 * from that object, so they rely on the handler having filled it before SendMessage returns.
 * SendPos alone posts a window message, to a POS handle kept as a string in ClsPayData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BralaRel.Data;
using BralaRel.Define;
using static BralaRel.Define.ClsEnum;
using static BralaRel.Define.ClsDefine;
using static BralaRel.Define.ClsDefine_Spec;
using BralaRel.Spec;

namespace BralaRel.Common
{
    public static class ClsMassge
    {

        /// <summary>
        /// cdData is the byte count from ClsString.ToByte plus one for the terminating zero;
        /// param_n_timeout travels as the wParam argument.
        /// </summary>
        public static int SendProcMsg(string param_s_msg, int param_n_timeout = 10)
        {


            ClsWin32Api.ST_COPYDATA stMsg = new ClsWin32Api.ST_COPYDATA()
            {
                dwData = (IntPtr)ClsEnum.WM_COPY_DATA.WM_COPYDATA_POPUP_PROC_S,
                cdData = ClsString.ToByte(param_s_msg).Length + 1,
                lpData = param_s_msg
            };

            // The wrapper's result is narrowed to int and returned; its meaning is set by the
            // receiving window.
            return (int)(ClsWin32Api.SendMessage(App.m_Main_Handle, (uint)Define.ClsDefine_Spec.WindowMessage.WM_COPYDATA, param_n_timeout, ref stMsg));

        }


        /// <summary>
        /// With no ClsRecvJson the payload is just the packet type; otherwise it is FORM_HIDE_YN,
        /// 0x1c, SCREEN_FLAG, 0x1c, packet type, so Y, 2 and T01 give Y, 0x1c, 2, 0x1c, T01.
        /// </summary>
        public static int SendCatProcMsg(ClsRecvJson p_cls_RecvJson, string param_s_PKT_TYPE, int param_n_timeout = 10)
        {
            string szMsg = param_s_PKT_TYPE;

            if (p_cls_RecvJson != null)
            {
                szMsg = p_cls_RecvJson.FORM_HIDE_YN;
                szMsg += ((char)0x1c).ToString();

                szMsg += p_cls_RecvJson.SCREEN_FLAG;
                szMsg += ((char)0x1c).ToString();

                szMsg += param_s_PKT_TYPE;
            }

            ClsWin32Api.ST_COPYDATA stMsg = new ClsWin32Api.ST_COPYDATA()
            {
                dwData = (IntPtr)ClsEnum.WM_COPY_DATA.WM_COPYDATA_POPUP_CAT_S,
                cdData = ClsString.ToByte(szMsg).Length + 1,
                lpData = szMsg
            };

            return (int)(ClsWin32Api.SendMessage(App.m_Main_Handle, (uint)Define.ClsDefine_Spec.WindowMessage.WM_COPYDATA, param_n_timeout, ref stMsg));

        }

        /// <summary>
        /// No payload is set, so cdData and lpData keep their defaults, and wParam is 0.
        /// </summary>
        public static int EndProcMsg()
        {

            ClsWin32Api.ST_COPYDATA stMsg = new ClsWin32Api.ST_COPYDATA()
            {
                dwData = (IntPtr)ClsEnum.WM_COPY_DATA.WM_COPYDATA_POPUP_PROC_E,
            };


            return (int)(ClsWin32Api.SendMessage(App.m_Main_Handle, (uint)Define.ClsDefine_Spec.WindowMessage.WM_COPYDATA, 0, ref stMsg));
        }

        /// <summary>
        /// Payload is the title, character 0x1c, then the message; the default timeout argument is
        /// 0.
        /// </summary>
        public static int SendPopup(string param_s_title, string param_s_msg, int param_n_timeout = 0)
        {

            ClsWin32Api.ST_COPYDATA stMsg = new ClsWin32Api.ST_COPYDATA();

            string s_send_data = param_s_title;
            s_send_data += ((char)0x1c).ToString();
            s_send_data += param_s_msg;

            stMsg.dwData = (IntPtr)ClsEnum.WM_COPY_DATA.WM_COPYDATA_POPUP;
            stMsg.cdData = ClsString.ToByte(s_send_data).Length + 1;
            stMsg.lpData = s_send_data;

            return (int)(ClsWin32Api.SendMessage(App.m_Main_Handle, (uint)Define.ClsDefine_Spec.WindowMessage.WM_COPYDATA, param_n_timeout, ref stMsg));

        }

        /// <summary>
        /// Same title and message layout as SendPopup under the yes/no code; the int from the
        /// SendMessage wrapper is passed back unchanged.
        /// </summary>
        public static int SendPopupYesNo(string param_s_title, string param_s_msg, int param_n_timeout = 0)
        {

            ClsWin32Api.ST_COPYDATA stMsg = new ClsWin32Api.ST_COPYDATA();

            string s_send_data = param_s_title;
            s_send_data += ((char)0x1c).ToString();
            s_send_data += param_s_msg;

            stMsg.dwData = (IntPtr)ClsEnum.WM_COPY_DATA.WM_COPYDATA_POPUP_YN;
            stMsg.cdData = ClsString.ToByte(s_send_data).Length + 1;
            stMsg.lpData = s_send_data;

            return (int)(ClsWin32Api.SendMessage(App.m_Main_Handle, (uint)Define.ClsDefine_Spec.WindowMessage.WM_COPYDATA, param_n_timeout, ref stMsg));

        }


        /// <summary>
        /// Sends only the message code, with wParam passed through and no payload.
        /// </summary>
        public static int SendCopyMessage(WM_COPY_DATA param_e_msgId, int wParam = 0)
        {

            ClsWin32Api.ST_COPYDATA stMsg = new ClsWin32Api.ST_COPYDATA()
            {
                dwData = (IntPtr)param_e_msgId,
            };

            return (int)(ClsWin32Api.SendMessage(App.m_Main_Handle, (uint)Define.ClsDefine_Spec.WindowMessage.WM_COPYDATA, wParam, ref stMsg));
        }
        /// <summary>
        /// A null or empty sParam sends the message with no payload, the same as the overload
        /// above.
        /// </summary>
        public static int SendCopyMessage(WM_COPY_DATA param_e_msgId, string sParam, int wParam = 0)
        {

            ClsWin32Api.ST_COPYDATA stMsg = new ClsWin32Api.ST_COPYDATA()
            {
                dwData = (IntPtr)param_e_msgId,
            };


            if (!string.IsNullOrEmpty(sParam))
            {
                stMsg.cdData = ClsString.ToByte(sParam).Length + 1;
                stMsg.lpData = sParam;
            }

            return (int)(ClsWin32Api.SendMessage(App.m_Main_Handle, (uint)Define.ClsDefine_Spec.WindowMessage.WM_COPYDATA, wParam, ref stMsg));

        }

        /// <summary>
        /// The serial object is stored in App.g_clsEndSerial before sending, since the request
        /// itself carries no payload; param_n_timeout is sent as wParam.
        /// </summary>
        public static void SendCopyEndInit(ClsSerial p_cls_Serial, int param_n_timeout = 2)
        {

            App.g_clsEndSerial = p_cls_Serial;

            SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_IC_END_INIT, param_n_timeout);

        }

        /// <summary>
        /// The first line is the total with thousands separators plus 원, so TOTAmt 1234500 gives
        /// 1,234,500원; the timeout comes from m_sSign_Time with 30 passed as NvlToInt32's default.
        /// </summary>
        public static void SendCopySignData(ClsSignPadData p_cls_SignPadData, ClsPayData p_cls_PayData)
        {

            p_cls_SignPadData.Init();
            p_cls_SignPadData.SignPadMsg1 = string.Format("{0:#,0}{1}", ClsString.NvlToInt64(p_cls_PayData.TOTAmt), "원");
            // FindResource looks the text up in the application resources and throws if the key is
            // missing.
            p_cls_SignPadData.SignPadMsg2 = (String)Application.Current.FindResource("Req_Sign");
            p_cls_SignPadData.SignPadMsg3 = (String)Application.Current.FindResource("Thank_You");

            p_cls_SignPadData.Pop_Screen = p_cls_PayData.Pop_Screen;  // 윈도우 화면번호
            p_cls_SignPadData.TimeOut = ClsString.NvlToInt32(ClsConfig.m_sSign_Time, 30);


            // 자체서명, 서명 종류가 0 또는 '' 이면서, 서명패드 포트가 없을 경우
            if (ClsString.NvlToBool(ClsConfig.m_sSign_SelfYN) || (!ClsString.NvlToBool(ClsConfig.m_sSign_YN) && ClsString.NvlToInt32(ClsConfig.m_sSign_Port) <= 0))
            {
                p_cls_SignPadData.SelfYN = "Y";
            }

            SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_SIGNPAD, 0);


            // Results are read right after the send: result code, message, encrypted sign data and
            // bitmap path are copied into the pay data.
            p_cls_PayData.ResCd = p_cls_SignPadData.ResCd;
            p_cls_PayData.ResMsg = p_cls_SignPadData.ResMsg;

            p_cls_PayData.SignData = p_cls_SignPadData.EncSignData;
            p_cls_PayData.SignBMPFilePath = p_cls_SignPadData.SignBMPFilePath;


        }



        /// <summary>
        /// Builds the pad request from the POS JSON fields; process code T03 opens the sign pad
        /// with m_sSign_Time, any other code opens the PIN pad with m_sPin_Time, both with 30 as
        /// default.
        /// </summary>
        public static void SendCopyPosSignPad(string param_s_proc, ClsSignPadData p_cls_SignPadData, ClsRecvJson p_cls_recvJson, ClsSendJson p_cls_sendJson)
        {

            p_cls_SignPadData.Init();

            p_cls_SignPadData.Target = p_cls_recvJson.TARGET;
            p_cls_SignPadData.InfoMsg = p_cls_recvJson.POP_MSG;
            p_cls_SignPadData.SignPadMsg1 = p_cls_recvJson.SIGNPAD_MSG_1;
            p_cls_SignPadData.SignPadMsg2 = p_cls_recvJson.SIGNPAD_MSG_2;
            p_cls_SignPadData.SignPadMsg3 = p_cls_recvJson.SIGNPAD_MSG_3;
            p_cls_SignPadData.SignPadMsg4 = p_cls_recvJson.SIGNPAD_MSG_4;
            p_cls_SignPadData.Pop_Screen = ClsFunc.GetWindowScreen(p_cls_recvJson.SCREEN_FLAG);
            p_cls_SignPadData.SignBMPFilePath = p_cls_recvJson.SIGN_BMP_PATH;
            p_cls_SignPadData.Hidden = ClsString.NvlToBool(p_cls_recvJson.FORM_HIDE_YN);

            if (param_s_proc == ENUM_PROC_CD.T03.ToEDesc())
            {
                p_cls_SignPadData.TimeOut = ClsString.NvlToInt32(ClsConfig.m_sSign_Time, 30);
                SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_SIGNPAD, 0);
            }
            else
            {
                p_cls_SignPadData.TimeOut = ClsString.NvlToInt32(ClsConfig.m_sPin_Time, 30);
                SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_PINPAD, 0);
            }

            // Pad result code 00 is reported as 0000; any other code is passed on unchanged.
            if (p_cls_SignPadData.ResCd == "00")
            {
                p_cls_sendJson.RES_CD = "0000";
            }
            else
            {
                p_cls_sendJson.RES_CD = p_cls_SignPadData.ResCd;
            }

            p_cls_sendJson.RES_MSG = p_cls_SignPadData.ResMsg;


            p_cls_sendJson.SIGN_DATA = p_cls_SignPadData.EncSignData;
            // Each backslash in the path is doubled, so C:\sign\a.bmp becomes C:\\sign\\a.bmp.
            p_cls_sendJson.SIGN_BMP_PATH = p_cls_SignPadData.SignBMPFilePath.Replace("\\", @"\\");
            p_cls_sendJson.PIN_DATA = p_cls_SignPadData.PinData;


        }


        /// <summary>
        /// Requests a masked 2 to 6 digit entry on the plain PIN pad; unlike the other PIN helpers
        /// it copies no result into p_cls_PayData, so the caller reads p_cls_SignPadData.
        /// </summary>
        public static void SendCopyPointPin(ClsSignPadData p_cls_SignPadData, ClsPayData p_cls_PayData)
        {
            p_cls_SignPadData.Init();

            p_cls_SignPadData.InfoMsg = (string)Application.Current.FindResource("Input_Pass");

            // For en-US the two resource strings change places between the first and second pad
            // lines; every other language shows Password first.
            if (ClsConfig.m_sPOS_LANG == "en-US")
            {
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("Password");
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("Input");
            }
            else
            {
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("Password");
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("Input");
            }

            p_cls_SignPadData.Pop_Screen = p_cls_PayData.Pop_Screen;  // 윈도우 화면번호
            p_cls_SignPadData.TimeOut = ClsString.NvlToInt32(ClsConfig.m_sPin_Time, 30);
            p_cls_SignPadData.MaskPin = true;


            p_cls_SignPadData.PinMinLen = "02";
            p_cls_SignPadData.PinMaxLen = "06";


            SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_PINPAD, 0);
        }





        /// <summary>
        /// PIN length is 4 to 6 with the sign button for UnionPay, and exactly 4 otherwise because
        /// PinMaxLen is then reset to 04.
        /// </summary>
        public static void SendCopyEncPin(ClsSignPadData p_cls_SignPadData, ClsPayData p_cls_PayData, bool param_b_UnionPay = false)
        {
            p_cls_SignPadData.Init();

            p_cls_SignPadData.InfoMsg = (string)Application.Current.FindResource("Input_Pass");

            if (ClsConfig.m_sPOS_LANG == "en-US")
            {
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("Password");
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("Input");
            }
            else
            {
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("Password");
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("Input");
            }


            p_cls_SignPadData.Pop_Screen = p_cls_PayData.Pop_Screen;  // 윈도우 화면번호
            p_cls_SignPadData.TimeOut = ClsString.NvlToInt32(ClsConfig.m_sPin_Time, 30);
            p_cls_SignPadData.EncPin = true;
            p_cls_SignPadData.CardNo = p_cls_PayData.MaskCardNo;


            p_cls_SignPadData.PinMinLen = "04";
            p_cls_SignPadData.PinMaxLen = "06";


            if (param_b_UnionPay)
            {
                p_cls_SignPadData.PinSignBtn = true;

            }
            else
            {
                p_cls_SignPadData.PinMaxLen = "04";
            }


            // Under the same self-signing test as SendCopySignData the plain PIN pad is used;
            // otherwise the encrypting one.
            if (ClsString.NvlToBool(ClsConfig.m_sSign_SelfYN) || (!ClsString.NvlToBool(ClsConfig.m_sSign_YN) && ClsString.NvlToInt32(ClsConfig.m_sSign_Port) <= 0))
            {
                SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_PINPAD, 0);
            }
            else
            {
                SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_ENC_PINPAD, 0);
            }


            // Result code, message and PIN data are copied back from the pad object after the
            // send.
            p_cls_PayData.ResCd = p_cls_SignPadData.ResCd;
            p_cls_PayData.ResMsg = p_cls_SignPadData.ResMsg;

            p_cls_PayData.PinData = p_cls_SignPadData.PinData;


        }

        /// <summary>
        /// Asks for exactly 6 digits on the plain PIN pad and copies the result code, message and
        /// entered digits into the pay data.
        /// </summary>
        public static void SendCopyBirthDate6(ClsSignPadData p_cls_SignPadData, ClsPayData p_cls_PayData)
        {
            p_cls_SignPadData.Init();

            p_cls_SignPadData.InfoMsg = (string)Application.Current.FindResource("Input_BirthDate6");

            if (ClsConfig.m_sPOS_LANG == "en-US")
            {
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("BirthDate6");
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("Input");
            }
            else
            {
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("BirthDate6");
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("Input");
            }


            p_cls_SignPadData.Pop_Screen = p_cls_PayData.Pop_Screen;  // 윈도우 화면번호
            p_cls_SignPadData.TimeOut = ClsString.NvlToInt32(ClsConfig.m_sPin_Time, 30);


            p_cls_SignPadData.PinMinLen = "06";
            p_cls_SignPadData.PinMaxLen = "06";


            SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_PINPAD, 0);

            p_cls_PayData.ResCd = p_cls_SignPadData.ResCd;
            p_cls_PayData.ResMsg = p_cls_SignPadData.ResMsg;

            p_cls_PayData.PinData = p_cls_SignPadData.PinData;


        }

        /// <summary>
        /// Asks for exactly 2 digits; EncPin and CardNo are set, but the request still goes to the
        /// plain PIN pad code.
        /// </summary>
        public static void SendCopyPass2(ClsSignPadData p_cls_SignPadData, ClsPayData p_cls_PayData)
        {


            p_cls_SignPadData.Init();

            p_cls_SignPadData.InfoMsg = (string)Application.Current.FindResource("Input_Pass2");

            if (ClsConfig.m_sPOS_LANG == "en-US")
            {
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("Password2");
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("Input");
            }
            else
            {
                p_cls_SignPadData.SignPadMsg1 = (string)Application.Current.FindResource("Password2");
                p_cls_SignPadData.SignPadMsg2 = (string)Application.Current.FindResource("Input");
            }

            p_cls_SignPadData.Pop_Screen = p_cls_PayData.Pop_Screen;  // 윈도우 화면번호
            p_cls_SignPadData.TimeOut = ClsString.NvlToInt32(ClsConfig.m_sPin_Time, 30);
            p_cls_SignPadData.EncPin = true;
            p_cls_SignPadData.CardNo = p_cls_PayData.MaskCardNo;


            p_cls_SignPadData.PinMinLen = "02";
            p_cls_SignPadData.PinMaxLen = "02";


            SendCopyMessage(WM_COPY_DATA.WM_COPYDATA_PINPAD, 0);

            p_cls_PayData.ResCd = p_cls_SignPadData.ResCd;
            p_cls_PayData.ResMsg = p_cls_SignPadData.ResMsg;

            p_cls_PayData.PinData = p_cls_SignPadData.PinData;


        }

        /// <summary>
        /// An empty handle string sends nothing; otherwise the string is converted with NvlToInt32
        /// to the window handle and the message is posted, so this returns without waiting for the
        /// POS window. Exceptions are logged, not thrown.
        /// </summary>
        public static void SendPos(ClsPayData p_cls_PayData, ClsEnum.WM_POS enum_pos, int wParam = 0, int lParam = 0)
        {
            try
            {
                if (string.IsNullOrEmpty(p_cls_PayData.Pos_Win_Handle))
                {
                    return;
                }

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("POS 윈도우 메시지 전송 [{0}][{1}]", (int)enum_pos, enum_pos.ToEDesc()));
                ClsWin32Api.PostMessage((IntPtr)(ClsString.NvlToInt32(p_cls_PayData.Pos_Win_Handle)), (int)enum_pos, wParam, lParam);

            }
            catch (Exception e)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, e.ToString());
            }

        }
    }
}
