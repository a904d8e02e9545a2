using System;

namespace BralaRel.Spec
{
    /// <summary>
    /// Packet spec of the card terminal (CAT) over ClsCatSpecData's tables. Frame: STX, 2-byte
    /// big-endian length (the header's msg_len), header and body fields, ETX, LRC. The length
    /// counts the bytes after it through ETX, so a frame is length + 4 bytes.
    /// </summary>
    public class ClsCatSpec : ClsSpec
    {
        private string s_pkt_type = string.Empty;

        public ClsCatSpec(string param_s_type = "PAY")
        {
            NewSpec(param_s_type);
        }

        #region 프로토콜 설정하기
        /// <summary>
        /// A type with no table of its own (PRT) uses the payment tables, as in ClsVANSpec.
        /// </summary>
        public void NewSpec(string param_s_type = "PAY")
        {
            s_pkt_type = param_s_type;
            m_nSpec_Type = TYPE_SPEC.CAT;
            InitData(INIT_DATA.ALL);

            switch (s_pkt_type)
            {
                case "MDL": m_dic_pkt = ClsCatSpecData.m_dic_mdl_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_mdl_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_mdl_out_keys; break;
                case "MLT": m_dic_pkt = ClsCatSpecData.m_dic_mlt_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_mlt_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_mlt_out_keys; break;
                case "BTR": m_dic_pkt = ClsCatSpecData.m_dic_btr_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_btr_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_btr_out_keys; break;
                case "SUM": m_dic_pkt = ClsCatSpecData.m_dic_sum_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_sum_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_sum_out_keys; break;
                case "SIC": m_dic_pkt = ClsCatSpecData.m_dic_sic_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_sic_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_sic_out_keys; break;
                case "SCN": m_dic_pkt = ClsCatSpecData.m_dic_scn_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_scn_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_scn_out_keys; break;
                case "SDG": m_dic_pkt = ClsCatSpecData.m_dic_sdg_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_sdg_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_sdg_out_keys; break;
                case "BAR": m_dic_pkt = ClsCatSpecData.m_dic_bar_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_bar_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_bar_out_keys; break;
                case "SIN": m_dic_pkt = ClsCatSpecData.m_dic_sin_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_sin_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_sin_out_keys; break;
                case "COM": m_dic_pkt = ClsCatSpecData.m_dic_com_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_com_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_com_out_keys; break;
                default: m_dic_pkt = ClsCatSpecData.m_dic_van_pkt; m_dic_in_keys = ClsCatSpecData.m_dic_van_in_keys; m_dic_out_keys = ClsCatSpecData.m_dic_van_out_keys; break;
            }
        }
        #endregion

        public string GetPKTType()
        {
            return s_pkt_type;
        }

        /// <summary>
        /// The table of a type is stored under its own code, except that PRT uses PAY's.
        /// </summary>
        private string[] GetSpecField()
        {
            string[] arrStrSpecField;
            if (m_dic_pkt.TryGetValue(s_pkt_type, out arrStrSpecField) == false)
            {
                m_dic_pkt.TryGetValue("PAY", out arrStrSpecField);
            }
            return arrStrSpecField;
        }

        #region 전문을 생성
        /// <summary>
        /// Returns the frame length, -1 without a table, -3 on a build error.
        /// </summary>
        public int MakeSpec(out byte[] out_c_data)
        {
            int nRet = 0;

            SetSendData(ClsCatSpecData.strSpecCode, s_pkt_type);
            SetSendData(ClsCatSpecData.cmd_id, "\x01"); // 데이터 요청 (제어 프레임은 06/15/1B/04)
            out_c_data = new byte[8193];

            try
            {
                string[] arrStrSpecField = GetSpecField();
                if (arrStrSpecField == null)
                {
                    return -1;
                }

                out_c_data[nRet++] = STX;

                // 헤더(@msg_len 포함) + 바디
                nRet = Put_in_buf(nRet, ref out_c_data, arrStrSpecField[1]);

                // msg_len: STX 다음부터 ETX 까지 (길이 2byte 제외)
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
        /// Parses a whole data frame by the current type's reply layout, from the length field on.
        /// </summary>
        public bool ParseSpec(byte[] param_c_data)
        {
            m_dic_Recv.Clear();
            SetRecvData(ClsCatSpecData.strSpecCode, s_pkt_type);

            string[] arrStrSpecField = GetSpecField();
            if (arrStrSpecField == null)
            {
                return false;
            }

            return Put_out_dic(ref param_c_data, 1, arrStrSpecField[2]);
        }
        #endregion
    }
}
