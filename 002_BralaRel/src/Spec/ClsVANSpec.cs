/*
 * Builds outgoing VAN frames (STX, body fields, ETX, LRC) from the send data and parses replies
 * into the receive data, using field tables chosen by packet type. NewSpec must run first: it
 * records the type, calls InitData(ALL) and points m_dic_pkt and the in/out key tables at the MDL,
 * KIF, KEY or TMS set, or at the VAN set for any other value. MakeSpec and ParseSpec look the type
 * up in m_dic_pkt and use its three strings: header fields checked for input, body fields to write
 * and output fields to read. Both store the type under the spec-code key; MakeSpec's copy is what
 * ClsVAN checks against PAY when deciding on decryption.
 */
using System;
using System.Text;

using BralaRel.Common;


namespace BralaRel.Spec
{
    public class ClsVANSpec : ClsSpec
    {
        private string s_pkt_type = string.Empty;


        #region 전문 스팩 정의


        #region 프로토콜 설정하기

        /// <summary>
        /// 프로토콜 설정하기
        /// </summary>
        /// <param name="param_s_type">PAY</param>
        public void NewSpec(string param_s_type = "PAY")
        {
            s_pkt_type = param_s_type;
            m_nSpec_Type = TYPE_SPEC.VAN;
            InitData(INIT_DATA.ALL);

            // 필드 조립 스펙 초기화
            if (s_pkt_type == "MDL")
            {
                m_dic_pkt = ClsVanSpecData.m_dic_mdl_pkt;
                m_dic_in_keys = ClsVanSpecData.m_dic_mdl_in_keys;
                m_dic_out_keys = ClsVanSpecData.m_dic_mdl_out_keys;
            }
            else if (s_pkt_type == "KIF")
            {
                m_dic_pkt = ClsVanSpecData.m_dic_kif_pkt;
                m_dic_in_keys = ClsVanSpecData.m_dic_kif_in_keys;
                m_dic_out_keys = ClsVanSpecData.m_dic_kif_out_keys;
            }
            else if (s_pkt_type == "KEY")
            {
                m_dic_pkt = ClsVanSpecData.m_dic_key_pkt;
                m_dic_in_keys = ClsVanSpecData.m_dic_key_in_keys;
                m_dic_out_keys = ClsVanSpecData.m_dic_key_out_keys;
            }
            else if (s_pkt_type == "TMS")
            {
                m_dic_pkt = ClsVanSpecData.m_dic_tms_pkt;
                m_dic_in_keys = ClsVanSpecData.m_dic_tms_in_keys;
                m_dic_out_keys = ClsVanSpecData.m_dic_tms_out_keys;
            }
            else
            {
                // Any other value lands here, including PAY, an empty string or an unknown type.
                m_dic_pkt = ClsVanSpecData.m_dic_van_pkt;
                m_dic_in_keys = ClsVanSpecData.m_dic_van_in_keys;
                m_dic_out_keys = ClsVanSpecData.m_dic_van_out_keys;
            }



        }
        #endregion


        public string GetPKTType()
        {
            return s_pkt_type;
        }

        #endregion


        #region 전문을 생성
        /// <summary>
        /// 입력 데이터로 전문을 생성
        /// </summary>
        /// <param name="out_c_data">완성 전문 버퍼</param>

        /// <returns></returns>
        public int MakeSpec(out byte[] out_c_data)
        {
            int nRet = 0;

            SetSendData(MetaData.IN_ID.strSpecCode.ToString(), s_pkt_type);
            out_c_data = new byte[8193];

            try
            {
                //전문초기화
                Array.Clear(out_c_data, 0, out_c_data.Length);

                // [0]스펙 헤더, [1]바디 스펙, [2]출력 필드명 
                string[] arrStrSpecField;
                // If the key is absent, arrStrSpecField stays null, so the Length access throws
                // and the catch returns -3.
                m_dic_pkt.TryGetValue(s_pkt_type, out arrStrSpecField);
                if (arrStrSpecField.Length > 0)
                {
                    // 스펙 헤더
                    out_c_data[nRet++] = (byte)PROTOCOLS.STX;//STX

                    // 필드 검색
                    if (arrStrSpecField[0].Length > 0)
                    {
                        // 입력 데이터 체크
                        if (Check_InEmptyData(arrStrSpecField[0]) == false)
                        { 
                            // Returns -2 when Check_InEmptyData rejects the fields named by the
                            // header spec. Other results are -1 for an empty spec entry, -3 for
                            // any exception, and otherwise the frame length.
                            return -2;
                        }
                    }

                    // BODY 스펙 조립
                    if (arrStrSpecField[1].Length > 0) // 스펙바디, 출력 필드명
                    {
                        // Body fields are written from offset 1, right after STX; Put_in_buf
                        // returns the next free offset.
                        nRet = Put_in_buf(nRet, ref out_c_data, arrStrSpecField[1]);
                    }
                }
                else
                {
                    return -1;
                }

                // 바디 스펙 조립
                out_c_data[nRet++] = (byte)PROTOCOLS.ETX; //ETX

                // Length field = bytes through ETX minus 16, written as four zero-padded digits
                // over bytes 11-14 after the body is in place. Example: ETX at index 215 makes
                // nRet 216 and the field 0200.
                string strBodyLen = $"{nRet - 16,4:D4}";
                Buffer.BlockCopy(Encoding.Default.GetBytes(strBodyLen), 0, out_c_data, 11, 4);
                // nRet++ is evaluated before CalcLrc runs, so CalcLrc receives the length
                // including the still-zero LRC slot; the returned length also covers that slot.
                out_c_data[nRet++] = CalcLrc(out_c_data, nRet); //LRC
            }
            catch
            {
                return -3; // 전문생성에러    
            }

            return nRet; // 생성 전문길이 반환
        }
        #endregion


        #region 수신전문값 처리
        public bool ParseSpec(byte[] param_c_data)
        {
            // Earlier results are cleared first, so fields absent from this frame cannot survive
            // from a previous parse.
            m_dic_Recv.Clear();
            SetRecvData(MetaData.IN_ID.strSpecCode.ToString(), s_pkt_type);

            // [0]스펙 헤더, [1]바디 스펙, [2]출력 필드명 
            string[] arrStrSpecField;
            // Unlike MakeSpec there is no catch here, so an absent key throws to the caller.
            m_dic_pkt.TryGetValue(s_pkt_type, out arrStrSpecField);
            if (arrStrSpecField.Length > 0)
            {
                // [2]출력 필드명          
                if (arrStrSpecField[2].Length > 0)
                {
                    // 데이터 파싱
                    Put_out_dic(ref param_c_data, 1, arrStrSpecField[2]);
                }

                // Returns true whenever the spec entry exists, even if it names no output fields;
                // parsing starts at offset 1, past STX.
                return true;
            }

            return false;
        }
        #endregion
    }
}
