using System;
using System.Collections.Generic;

using BralaRel.Common;

namespace BralaRel.Spec
{
    /// <summary>
    /// Packet spec of the card readers (IC, NFC) and the sign pad (PAD) over ClsDngSpecData's
    /// tables. Frame: STX, 2-byte big-endian length, command byte, fields, ETX, LRC. The length
    /// counts the command byte through ETX, so a frame is length + 4 bytes.
    /// </summary>
    public class ClsDongleSpec : ClsSpec
    {
        /// <summary>
        /// Reader module info kept from the replies (strModuleID, strSwDate, strSwInf, strSwName)
        /// and strSwVer, the 16-byte certification id: strSwName (12) followed by strSwInf (4).
        /// </summary>
        private Dictionary<string, string> m_dic_dongle = new Dictionary<string, string>();

        public ClsDongleSpec(TYPE_SPEC param_spec_type)
        {
            NewSpec(param_spec_type);
        }

        #region 프로토콜 설정하기
        /// <summary>
        /// The sign pad uses the pad tables, every other type the reader tables.
        /// </summary>
        public void NewSpec(TYPE_SPEC param_spec_type)
        {
            m_nSpec_Type = param_spec_type;
            InitData(INIT_DATA.ALL);

            if (m_nSpec_Type == TYPE_SPEC.PAD)
            {
                m_dic_pkt = ClsDngSpecData.m_dic_pad_pkt;
                m_dic_in_keys = ClsDngSpecData.m_dic_pad_in_keys;
                m_dic_out_keys = ClsDngSpecData.m_dic_pad_out_keys;
            }
            else
            {
                m_dic_pkt = ClsDngSpecData.m_dic_dng_pkt;
                m_dic_in_keys = ClsDngSpecData.m_dic_dng_in_keys;
                m_dic_out_keys = ClsDngSpecData.m_dic_dng_out_keys;
            }
        }
        #endregion

        #region 전문을 생성
        /// <summary>
        /// Builds the request for a command code ("A0", "1A", ...). Returns the frame length, -1
        /// for a code not in the table, -2 when a required input is empty, -3 on a build error.
        /// </summary>
        public int MakeSpec(string param_s_code, out byte[] out_c_data)
        {
            int nRet = 0;
            out_c_data = new byte[8193];

            string[] arrStrSpecField;
            if (m_dic_pkt.TryGetValue(param_s_code, out arrStrSpecField) == false)
            {
                return -1;
            }

            SetSendData(ClsDngSpecData.strSpecCode, param_s_code);

            try
            {
                // [0]필수 입력 필드, [1]송신 스펙, [2]수신 스펙
                if (arrStrSpecField[0].Length > 0 && Check_InEmptyData(arrStrSpecField[0]) == false)
                {
                    return -2;
                }

                out_c_data[nRet++] = STX;
                nRet += 2;                                                  // 길이(2)
                out_c_data[nRet++] = Convert.ToByte(param_s_code, 16);      // 명령코드

                if (arrStrSpecField[1].Length > 0)
                {
                    nRet = Put_in_buf(nRet, ref out_c_data, arrStrSpecField[1]);
                }

                nRet = EndFrame(out_c_data, nRet);
            }
            catch
            {
                return -3; // 전문생성에러
            }

            return nRet;
        }
        #endregion

        #region 수신전문값 처리
        /// <summary>
        /// Parses a whole frame by the layout of the command byte it carries (the pad answers A1
        /// with B2, A3 with B3 ...). strSpecCode becomes that code, also for a code without a
        /// layout (false). A well-formed frame is a
        /// success ("00") unless its layout carries its own strResCd, as every reader reply does;
        /// the pad's replies carry none.
        /// </summary>
        public bool ParseSpec(byte[] param_c_data)
        {
            m_dic_Recv.Clear();

            string s_code = param_c_data[3].ToString("X2");
            SetRecvData(ClsDngSpecData.strSpecCode, s_code);

            string[] arrStrSpecField;
            if (m_dic_pkt.TryGetValue(s_code, out arrStrSpecField) == false)
            {
                return false;
            }

            SetRecvData(ClsDngSpecData.strResCd, "00");

            if (arrStrSpecField[2].Length > 0)
            {
                return Put_out_dic(ref param_c_data, 4, arrStrSpecField[2]);
            }

            return true;
        }
        #endregion

        #region 동글정보
        /// <summary>
        /// Keeps the module info of the last reply. Fields the reply lacks keep their earlier
        /// value (pad PIN/sign replies carry none); param_b_clear drops the earlier info first.
        /// param_b_log writes the kept info to the log.
        /// </summary>
        public void SaveDongleInfo(bool param_b_log, bool param_b_clear)
        {
            if (param_b_clear)
            {
                m_dic_dongle.Clear();
            }

            foreach (string s_key in new string[] { ClsDngSpecData.strModuleID, ClsDngSpecData.strSwDate, ClsDngSpecData.strSwInf, ClsDngSpecData.strSwName })
            {
                string s_val = GetRecvData(s_key);
                if (s_val.Length > 0)
                {
                    m_dic_dongle[s_key] = s_val;
                }
            }

            if (GetDongleInfo(ClsDngSpecData.strSwName).Length > 0)
            {
                m_dic_dongle[ClsDngSpecData.strSwVer] = GetDongleInfo(ClsDngSpecData.strSwName).PadRight(12, ' ') + GetDongleInfo(ClsDngSpecData.strSwInf);
            }

            if (param_b_log)
            {
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.SERIAL, string.Format("동글정보 저장 MODULE[{0}] DATE[{1}] VER[{2}]",
                    GetDongleInfo(ClsDngSpecData.strModuleID), GetDongleInfo(ClsDngSpecData.strSwDate), GetDongleInfo(ClsDngSpecData.strSwVer)));
            }
        }

        /// <summary>
        /// Module info entered on the settings screen: module id, certification id (strSwVer) and
        /// firmware date. strSwName and strSwInf are taken back out of the certification id.
        /// </summary>
        public void SaveDongleInfo(string param_s_module_id, string param_s_sw_ver, string param_s_sw_date)
        {
            m_dic_dongle[ClsDngSpecData.strModuleID] = param_s_module_id;
            m_dic_dongle[ClsDngSpecData.strSwVer] = param_s_sw_ver;
            m_dic_dongle[ClsDngSpecData.strSwDate] = param_s_sw_date;
            m_dic_dongle[ClsDngSpecData.strSwName] = ClsString.SubStringB(param_s_sw_ver, 0, 12).TrimEnd();
            m_dic_dongle[ClsDngSpecData.strSwInf] = ClsString.SubStringB(param_s_sw_ver, 12, 4).TrimEnd();
        }

        /// <summary>
        /// A key never saved gives "".
        /// </summary>
        public string GetDongleInfo(string param_s_key)
        {
            string s_val;
            m_dic_dongle.TryGetValue(param_s_key, out s_val);
            return s_val ?? "";
        }
        #endregion
    }
}
