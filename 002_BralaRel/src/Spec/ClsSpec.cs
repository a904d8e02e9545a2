/*
 * Holds one message's outgoing and incoming fields as key-to-string dictionaries, checked against
 * per-key width tables, and converts between those fields and byte frames. Callers fill fields
 * with SetSendData, Put_in_buf lays them into a buffer following a comma-separated key layout, and
 * EndFrame closes STX-and-length frames with ETX, the length and an LRC. Incoming bytes go through
 * Put_out_dic into the receive dictionary and are read back with GetRecvData. m_dic_in_keys and
 * m_dic_out_keys are read but not assigned in this class, so they must be set before any set, get
 * or size call.
 */
using BralaRel.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BralaRel.Spec
{
    public class ClsSpec
    {
        public enum INIT_DATA
        {
            ALL = 0,
            SEND,
            RECV
        }

        /// <summary>
        /// Framing bytes: Put_in_buf writes FS between fields, Put_out_dic treats FS and ETX as
        /// field ends, and EndFrame writes ETX before the LRC.
        /// </summary>
        protected const byte STX = 0x02;       // 전문 STX 
        protected const byte ETX = 0x03;       // 전문 ETX
        protected const byte EOT = 0x04;
        protected const byte ENQ = 0x05;
        protected const byte ACK = 0x06;
        protected const byte NAK = 0x15;
        protected const byte ESC = 0x1B;
        protected const byte FS = 0x1C;
        protected const byte CR = 0x0D;
        protected const byte LF = 0x0A;
        protected const byte SI = 0x0F;

        /// <summary>
        /// 전문 송수신에 필요한 변수
        /// </summary>
        protected Dictionary<string, string[]> m_dic_pkt; // 전문파싱에 이용
        /// <summary>
        /// Send-side key to field width; SetSendData refuses keys absent here, and GetSendKeySize
        /// gives them width 0.
        /// </summary>
        protected Dictionary<string, int> m_dic_in_keys; // 입력 KEY 리스트
        /// <summary>
        /// Receive-side key to field width; Put_out_dic sizes fixed and delimited fields from it,
        /// and SetRecvData refuses unlisted keys.
        /// </summary>
        protected Dictionary<string, int> m_dic_out_keys; // 출력 KEY 리스트
        protected Dictionary<string, string> m_dic_Send = new Dictionary<string, string>(); // 송신 KEY 및 DATA
        /// <summary>
        /// Entries stay until InitData clears them, so a failed parse can leave fields from a
        /// partly read frame.
        /// </summary>
        protected Dictionary<string, string> m_dic_Recv = new Dictionary<string, string>(); // 수신 KEY 및 DATA
        /// <summary>
        /// CAT suppresses the unknown-key warning in SetSendData; VAN or CAT set bit 0x20 in
        /// CalcLrc.
        /// </summary>
        public TYPE_SPEC m_nSpec_Type;

        public ClsSpec()
        {
            m_nSpec_Type = TYPE_SPEC.IC;
        }

        /// <summary>
        /// Returns only keys that currently hold a value, not every key the spec allows, in the
        /// dictionary's enumeration order.
        /// </summary>
        public string[] GetSendKeyList()
        {
            List<string> list = new List<string>();

            foreach(KeyValuePair<string, string> key in m_dic_Send)
            {
                list.Add(key.Key);
            }

            return list.ToArray();
        }

        public string[] GetRecvKeyList()
        {
            List<string> list = new List<string>();

            foreach (KeyValuePair<string, string> key in m_dic_Recv)
            {
                list.Add(key.Key);
            }

            return list.ToArray();
        }

        /// <summary>
        /// SEND or RECV clears that side only and returns; ALL falls through to clear both. Width
        /// tables are untouched.
        /// </summary>
        public void InitData(INIT_DATA param_n_flag = INIT_DATA.ALL)
        {
            if(param_n_flag == INIT_DATA.SEND)
            {
                m_dic_Send.Clear();
                return;
            }
            else if(param_n_flag == INIT_DATA.RECV)
            {
                m_dic_Recv.Clear();
                return;
            }

            m_dic_Send.Clear();
            m_dic_Recv.Clear();
        }

        /// <summary>
        /// Accepts a value only for a key in m_dic_in_keys whose ClsString.GetByteSize does not
        /// exceed the key's width; exactly the width is kept and an existing value is replaced.
        /// Example: width 4 with a 5-byte value throws, with both lengths, key and value in the
        /// message; an unknown key returns false and stores nothing.
        /// </summary>
        public bool SetSendData(string param_s_key, string param_s_val)
        {
            if (m_dic_in_keys.ContainsKey(param_s_key))
            {
                int nFullLen = GetSendKeySize(param_s_key);
                int nInLen = ClsString.GetByteSize(param_s_val);

                if (nFullLen < nInLen)
                {
                    var sException = string.Format("데이터길이 오버플로우 LEN[{0}<{1}] KEY[{2}] VAL[{3}]", nFullLen, nInLen, param_s_key, param_s_val);

                    throw new Exception(sException);
                }

                if (m_dic_Send.ContainsKey(param_s_key))
                {
                    m_dic_Send[param_s_key] = param_s_val;
                }
                else
                {
                    m_dic_Send.Add(param_s_key, param_s_val);
                }

                return true;
            }
            else
            {
                // Unknown keys are logged as warnings except under the CAT spec, where they are
                // dropped silently.
                if(m_nSpec_Type != TYPE_SPEC.CAT)
                {
                    ClsLog.Log(Log_LevelsT.WARN, Log_RolesT.SPEC, string.Format("SPEC에 존재하지 않는 KEY 입력 시도[{0}]", param_s_key));
                }
            }

            return false;
        } // SetSendData

        /// <summary>
        /// Missing or empty entries read as ""; trailing whitespace is removed, then
        /// ClsString.SubStringB cuts the value if it is still longer than the key's width.
        /// Buffer_data_copy reads values through here, so they arrive trimmed and cut.
        /// </summary>
        public string GetSendData(string param_s_key)
        {
            string sVal;
            m_dic_Send.TryGetValue(param_s_key, out sVal);

            if (string.IsNullOrEmpty(sVal))
            {
                sVal = "";
            }

            sVal = sVal.TrimEnd();
            int nFullLen = GetSendKeySize(param_s_key);

            if (ClsString.GetByteSize(sVal) > nFullLen)
            {
                sVal = ClsString.SubStringB(sVal, 0, nFullLen);
            }

            return sVal;
        }

        /// <summary>
        /// Writes each non-empty send field at DEBUG level between two separator lines, masked by
        /// CheckMaskingData; nothing is written when bPrint is false or the send strSpecCode is
        /// "A0".
        /// </summary>
        public void PrintSendData(Log_RolesT param_log_Roles, bool bPrint = true)
        {
            if (!bPrint || GetSendData("strSpecCode") == "A0")
            {
                return;
            }

            ClsLog.Log(Log_LevelsT.DEBUG, param_log_Roles, "=====================================");

            foreach (KeyValuePair<string, string> log in m_dic_Send)
            {
                string strKey = log.Key;
                string strVal = CheckMaskingData(strKey, log.Value);

                if (strVal.Length > 0)
                {
                    ClsLog.Log(Log_LevelsT.DEBUG, param_log_Roles, string.Format("[{0}] [{1}]", strKey, strVal));
                }
            }

            ClsLog.Log(Log_LevelsT.DEBUG, param_log_Roles, "=====================================");
        }

        /// <summary>
        /// Same output as PrintSendData for the receive side, skipped when the received strSpecCode
        /// is "A0"; it has no switch to turn it off.
        /// </summary>
        public void PrintRecvData(Log_RolesT param_log_Roles)
        {
            if (GetRecvData("strSpecCode") == "A0")
            {
                return;
            }

            ClsLog.Log(Log_LevelsT.DEBUG, param_log_Roles, "=====================================");

            foreach (KeyValuePair<string, string> log in m_dic_Recv)
            {
                string strKey = log.Key;
                string strVal = CheckMaskingData(strKey, log.Value);

                if (strVal.Length > 0)
                {
                    ClsLog.Log(Log_LevelsT.DEBUG, param_log_Roles, string.Format("[{0}] [{1}]", strKey, strVal));
                }
            }

            ClsLog.Log(Log_LevelsT.DEBUG, param_log_Roles, "=====================================");
        }

        /// <summary>
        /// 마스킹대상 체크 및 처리 (로그 기록시 사용)
        /// </summary>
        /// <param name="param_s_key">검사대상 key</param>
        /// <param name="param_s_val">검사대상 value</param>
        /// <returns>마스킹 처리된 값</returns>
        private string CheckMaskingData(string param_s_key, string param_s_val)
        {
            // An empty result makes the print loops skip the key.
            if (string.IsNullOrEmpty(param_s_val))
            {
                return "";
            }

            string sRet = param_s_val.TrimEnd();          // 왼쪽 마스킹 처리는 안함

            int nLen = sRet.Length;

            // Sensitive keys are listed in two naming styles; any other key is returned only
            // trimmed.
            switch (param_s_key)
            {
                case "strMaskCardNo":
                case "strKsn":
                case "strEncTrack2":
                case "strEncTrack3":
                case "strEMVData":
                case "strPinData":
                case "strWorkKey":
                case "ksn":
                case "emv_data":
                case "track_2":
                case "track_3":
                case "masking_cdno":
                case "passwd":
                case "sign_data":
                    // Keeps the first 6 characters and stars out the rest at the trimmed length. A
                    // 10-character value becomes 6 characters plus "****". Values of 6 characters
                    // or fewer are starred out entirely.
                    if (nLen > 6)
                    {
                        sRet = sRet.Substring(0, 6).PadRight(nLen, '*');
                    }
                    else
                    {
                        sRet = new string('*', nLen);
                    }
                    break;
                default:
                    break;
            }

            return sRet;
        }

        public int GetSendKeySize(string param_s_key)
        {
            int nSize;
            m_dic_in_keys.TryGetValue(param_s_key, out nSize);
            return nSize;
        }

        /// <summary>
        /// Unlike SetSendData, no width check and no log: a listed key is stored or replaced, an
        /// unlisted one returns false.
        /// </summary>
        public bool SetRecvData(string param_s_key, string param_s_val)
        {
            if (m_dic_out_keys.ContainsKey(param_s_key))
            {
                if (m_dic_Recv.ContainsKey(param_s_key))
                {
                    m_dic_Recv[param_s_key] = param_s_val;
                }
                else
                {
                    m_dic_Recv.Add(param_s_key, param_s_val);
                }

                return true;
            }

            return false;
        } // SetRecvData

        /// <summary>
        /// Trailing whitespace is removed, so space padding from fixed-width fields does not reach
        /// callers.
        /// </summary>
        public string GetRecvData(string param_s_key)
        {
            string sVal;
            m_dic_Recv.TryGetValue(param_s_key, out sVal);

            if (string.IsNullOrEmpty(sVal))
            {
                sVal = "";
            }
            else
            {
                sVal = sVal.TrimEnd();
            }

            return sVal;
        }

        /// <summary>
        /// Returns 0 for an unknown key; Put_out_dic then fails on any non-empty delimited field
        /// under that key.
        /// </summary>
        public int GetRecvKeySize(string param_s_key)
        {
            int nSize;
            m_dic_out_keys.TryGetValue(param_s_key, out nSize);
            return nSize;
        }

        /// <summary>
        /// Blank entries in the comma list are skipped and the first key whose trimmed send value
        /// is empty gives false; an empty list gives true. Example: "taxno, ,ksn" with ksn unset
        /// returns false.
        /// </summary>
        protected bool Check_InEmptyData(string param_s_str)
        {
            string[] dic_key = param_s_str.Split(new char[] { ',' });
            int i;

            for (i = 0; i < dic_key.Length; i++)
            {
                if (dic_key[i].Trim().Length <= 0)
                {
                    continue;
                }

                if (GetSendData(dic_key[i].Trim()).Length <= 0)
                {
                    return false;
                }
            }

            return true;
        } // Check_InEmptyData

        /// <summary>
        ///  Key 리스트를 패킷 포맷에 맞게 넣기. (송신 패킷임)
        /// </summary>
        /// <param name="param_n_pos">From Position</param>
        /// <param name="ref_c_data">입력포지션 전문(소스)</param>
        /// <param name="param_s_str">Key List</param>
        /// <returns>넣은 데이터 전체길이</returns>
        protected int Put_in_buf(int param_n_pos, ref byte[] ref_c_data, string param_s_str)
        {
            // nPos is an absolute index, so the return value is the position after the last byte
            // written, equal to the written length only when param_n_pos is 0.
            int nPos = param_n_pos;
            string s_key = string.Empty;

            foreach (var sKey in param_s_str.Split(new char[] { ',' }))
            {
                s_key = sKey.Trim();

                if (s_key.Length <= 0)
                {
                    continue;
                }

                if (s_key == "FS")
                {
                    ref_c_data[nPos++] = (byte)FS;
                }
                else if (s_key[0] == '@') // 데이터 패딩 사용
                {
                    // '@' marks a fixed-width field padded with spaces: width 4 and value "AB"
                    // writes "AB" plus two spaces and advances 4.
                    nPos += Buffer_data_copy(s_key.Substring(1), nPos, ref ref_c_data, true);
                }
                else
                {
                    // Other keys are variable-length: only the value's bytes are written, so an
                    // empty value writes nothing and the following FS marks its end.
                    nPos += Buffer_data_copy(s_key, nPos, ref ref_c_data);
                }
            }

            return nPos;
        } // Put_in_buf

        private int Buffer_data_copy(string param_s_key, int param_n_pos, ref byte[] ref_c_data, bool param_b_padding = false)
        {
            byte[] arr_data = null;
            int s_len = 0;
            int d_len = 0;

            // The text is turned into bytes with ClsString.GetEucKrB and copied at param_n_pos;
            // the buffer must have room, or the copy or the padding store throws.
            arr_data = ClsString.GetEucKrB(GetSendData(param_s_key));
            s_len = arr_data.Length;

            if (s_len > 0)
            {
                Buffer.BlockCopy(arr_data, 0, ref_c_data, param_n_pos, s_len);
            }

            if (param_b_padding)
            {
                // Pads from the end of the data up to the key's width and does nothing when the
                // data already fills it; the return is data bytes plus pad bytes.
                for (int _i = s_len; _i < GetSendKeySize(param_s_key); _i++)
                {
                    ref_c_data[param_n_pos + _i] = (byte)' ';
                    d_len++;
                }
            }

            return (s_len + d_len);
        }

        /// <summary>
        /// Key 리스트를 패킷 포맷에 맞게 넣기. (수신 패킷임)
        /// </summary>
        /// <param name="ref_c_data">수신 전문</param>
        /// <param name="nPos">From Position</param>
        /// <param name="param_s_str">Key List</param>
        /// <returns></returns>
        protected bool Put_out_dic(ref byte[] ref_c_data, int nPos, string param_s_str)
        {
            int nPos2;
            string s_key = string.Empty;
            // Tokens are walked while nPos moves through the received bytes; any exception, such
            // as reading past the buffer or a field longer than its width, returns false.
            string[] param_dic_Key = param_s_str.Split(new char[] { ',' });

            try
            {
                for (int nKLoop = 0; nKLoop < param_dic_Key.Length; nKLoop++)
                {
                    s_key = param_dic_Key[nKLoop].Trim();

                    if (s_key.Length <= 0)
                    {
                        continue;
                    }

                    if (s_key == "FS")
                    {
                        // Skips to the next FS; if ETX comes first, parsing stops and true is
                        // returned with later keys unset. If neither byte follows nPos, the index
                        // check throws and false is returned.
                        nPos2 = nPos;

                        for (; nPos2 < ref_c_data.Length; nPos2++)
                        {
                            if ((ref_c_data[nPos2] == FS) || (ref_c_data[nPos2] == ETX))
                            {
                                break;
                            }
                        }

                        if (ref_c_data[nPos2] == ETX)
                        {
                            break;
                        }

                        nPos = nPos2 + 1;
                    }
                    else if (s_key[0] == '@')
                    {
                        int nCpdatalen = GetRecvKeySize(s_key.Substring(1));

                        if (ref_c_data.Length < nPos + nCpdatalen)
                        {
                            return false;
                        }

                        // An FS at the field start means the field is absent: nothing is stored
                        // and nPos stays on the FS for the next FS token.
                        if (ref_c_data[nPos] != FS)
                        {
                            SetRecvData(s_key.Substring(1), ClsString.GetEucKr(ref_c_data, nPos, nCpdatalen));
                            nPos += nCpdatalen;
                        }
                    }
                    // 수신패킷에서 병문길이 추가타입 : 길이를 숫자로 가져옴
                    else if (s_key[0] == '#')
                    {
                        int nCpdatalen = GetRecvKeySize(s_key.Substring(1));

                        if (ref_c_data.Length < nPos + nCpdatalen)
                        {
                            return false;
                        }

                        // Bytes are swapped before BitConverter.ToInt16, which on little-endian
                        // hosts reads them big-endian: 0x01 0x2C becomes "300". A set high bit
                        // gives a negative number; nPos advances by the key's full width.
                        int nRet = BitConverter.ToInt16(new byte[] { ref_c_data[nPos + 1], ref_c_data[nPos] }, 0);

                        SetRecvData(s_key.Substring(1), nRet.ToString());
                        nPos += nCpdatalen;
                    }
                    else
                    {
                        int i = 0;
                        // Bytes up to the next FS or ETX go into a buffer of the key's receive
                        // width, so a longer field throws and returns false. An empty field stores
                        // nothing, and nPos is left on the delimiter for the next FS token.
                        byte[] arrData = new byte[GetRecvKeySize(s_key)];
                        Array.Clear(arrData, 0, arrData.Length);

                        nPos2 = nPos;
                        for (; nPos2 < ref_c_data.Length; nPos2++)
                        {
                            if ((ref_c_data[nPos2] == FS) || (ref_c_data[nPos2] == ETX))
                            {
                                break;
                            }

                            arrData[i++] = ref_c_data[nPos2];

                        }

                        if (i > 0)
                        {
                            SetRecvData(s_key, ClsString.GetEucKr(arrData, 0, i));
                        }

                        nPos = nPos2;
                    }

                }
            }
            catch
            {
                return false;
            }

            return true;
        } // Put_out_dic

        /// <summary>
        /// Ends a frame that starts with STX and a 2-byte length (the CAT and reader/pad frames):
        /// writes ETX, the big-endian length of what follows the length field through ETX, then
        /// the LRC. Returns the frame length.
        /// </summary>
        protected int EndFrame(byte[] ref_c_data, int param_n_pos)
        {
            ref_c_data[param_n_pos++] = ETX;

            // Assumes STX at index 0 and the length at indexes 1 and 2; with ETX at index 10 the
            // length written is 8, covering indexes 3 to 10.
            int nBodyLen = param_n_pos - 3;
            ref_c_data[1] = (byte)(nBodyLen >> 8);
            ref_c_data[2] = (byte)(nBodyLen & 0xFF);
            // The index expression runs first, so param_n_pos is already one past the LRC slot
            // when CalcLrc reads it: with ETX at 10, CalcLrc gets 12 and 12 is returned.
            ref_c_data[param_n_pos++] = CalcLrc(ref_c_data, param_n_pos); //LRC
            return param_n_pos;
        }

        public virtual byte CalcLrc(byte[] param_calcData, int param_nlen)
        {
            int i;
            byte s_lrc = 0;
            byte[] calc_buf = new byte[8193];
            // Copies param_nlen - 2 bytes from index 1, the length field through ETX when called
            // from EndFrame; the loop XORs one more byte, which is zero in the new buffer. A
            // param_nlen - 2 above 8193 makes the copy throw.
            Buffer.BlockCopy(param_calcData, 1, calc_buf, 0, param_nlen - 2);	// LRC is calculated after [STX] up to [ETX]

            for (i = 0; i < param_nlen - 1; i++)
            {
                s_lrc ^= calc_buf[i];
            }

            // Setting bit 0x20 keeps the LRC at 0x20 or above, so it cannot equal STX, ETX or FS.
            if (m_nSpec_Type == TYPE_SPEC.VAN || m_nSpec_Type == TYPE_SPEC.CAT)
            {
                s_lrc |= 0x20;
            }

            calc_buf.Initialize();

            return s_lrc;
        }
    }
}
