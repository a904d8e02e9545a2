/*
 * Parses a Base64-wrapped reader reply that ClsString turns into a hex string. Run reads a fixed
 * header and three fixed-width fields by position, then finds a list of EMV tags by text search.
 * Each value is stored as hex text in dic_emv_data, keyed by tag or by "LEN" and "CD_GBN". The
 * constructor calls Init and then Run, so the dictionary is filled on construction; Init alone
 * changes the input without re-parsing until Run is called again. GetTLVData reads the results
 * back, and is_cvm_signature combines the 9F34 value with the reader's model code and version
 * date.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BralaRel.Common
{
    class ClsEMVParse
    {

        private string s_b64emv = string.Empty;
        /// <summary>
        /// Filled by Run; it is public, so callers can also read or change it directly.
        /// </summary>
        public Dictionary<string, string> dic_emv_data = new Dictionary<string, string>();
        public ClsEMVParse(string param_s_b4emv)
        {
            Init(param_s_b4emv);
            Run();
        }
        ~ClsEMVParse()
        {
            s_b64emv = string.Empty;
        }

        public void Init (string param_s_b4emv)
        {
            s_b64emv = param_s_b4emv;
        }

        /// <summary>
        /// Returns "" instead of null both when the key is absent and when it was stored with an
        /// empty value, so callers can test Length without a null check.
        /// </summary>
        public string GetTLVData(string param_s_key)
        {
            string s_data = string.Empty;
            dic_emv_data.TryGetValue(param_s_key, out s_data);
            if (string.IsNullOrEmpty(s_data))
            {
                s_data = "";
            }

            return s_data;
        }

        /// <summary>
        /// Reads a hex length field: "1A" gives 26. Text that is empty or not hex gives 0, which
        /// the callers then treat as an empty field.
        /// </summary>
        public int GetEmvLen(string param_s_hex)
        {
            int n_len = 0;
           
            int.TryParse(param_s_hex, System.Globalization.NumberStyles.HexNumber, null, out n_len);
            return n_len;
        }

        /// <summary>
        /// Returns true only for a reader model that is_cvm_result_model accepts and whose stored
        /// 9F34 value starts with one of four codes. Without a 9F34 value, or with a model that is
        /// not accepted, it returns false.
        /// </summary>
        public bool is_cvm_signature(string param_s_reader_kno, string param_s_ver_date)
        {
            string s_cvm_code = string.Empty;

            if (is_cvm_result_model(param_s_reader_kno, param_s_ver_date))
            {
                s_cvm_code = GetTLVData(Define.TAG_9F34);
                if (s_cvm_code.Length > 0)
                {
                    // Only the first byte (two hex characters) is compared. The four accepted
                    // codes share the low six bits 0x1E and differ only in the top two bits.
                    s_cvm_code = ClsString.SubStringB(s_cvm_code, 0, 2);
                    if (s_cvm_code == "1E" || s_cvm_code == "5E" || s_cvm_code == "9E" || s_cvm_code == "DE")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Any exception, such as a version date that is not six digits in yyMMdd form, lands in
        /// the empty catch and gives false.
        /// </summary>
        private bool is_cvm_result_model(string param_s_reader_kno, string param_s_ver_date)
        {
            bool b_result = false;
            try
            {
                // The listed model codes are padded with '#' to twelve characters, so exactly the
                // first twelve characters of the reader number are compared.
                string s_model_code = ClsString.SubStringB(param_s_reader_kno, 0, 12);

                //서명기준적용 단말기 적용 여부
                if (s_model_code == "###KCP-6000S" || s_model_code == "####KCP-440D" || s_model_code == "TDR-R210R-KB" || s_model_code == "####KCP-Q460" || s_model_code == "#####KCP-800" ||  s_model_code == "##KCP-RA100N" || s_model_code == "###TCP-21-KB")
                {
                    return true;
                }

                DateTime dt_s = default(DateTime);
                

                // The date is parsed only for models missing from the list above, so listed models
                // qualify whatever their date.
                DateTime dt_param = DateTime.ParseExact(param_s_ver_date, "yyMMdd", null);

                //기준 일자
                 if (s_model_code == "#####NIC-100" || s_model_code == "####NIC-100H")
                {
                    dt_s = DateTime.ParseExact("200520", "yyMMdd", null);
                }
                else if (s_model_code == "#DUALPAY633R")
                {
                    dt_s = DateTime.ParseExact("200710", "yyMMdd", null);
                }                
                else if (s_model_code == "#####KCP-500")
                {
                    dt_s = DateTime.ParseExact("211123", "yyMMdd", null); 
                }
                else
                {
                    return false;
                }

                TimeSpan ts = dt_param - dt_s;


                // A version date on or after the cut-off qualifies. For #DUALPAY633R, "200710"
                // gives 0 days and true, while "200709" gives -1 and false.
                if (ts.Days >= 0)
                {
                    return true;
                }    

            }
            catch
            {
            }

            return b_result;
        }



        /// <summary>
        /// Finds the tag text at or after the start position and reads the two characters after it
        /// as a byte count. It doubles that count to get hex characters and stores that many as the
        /// tag's value. It returns the position just past the value, or just past the tag when the
        /// length is zero or unreadable. When the tag is not found it returns 0, so Run's next
        /// search starts again from the beginning.
        /// </summary>
        public int SetTLVData(string param_s_key, int param_n_start_pos, string param_s_data)
        {

            int head_pos = 0;
            int n_tmp_len = 0;
            string s_data = string.Empty;

            try
            {
                // This is a plain text search, so the tag's characters match wherever they first
                // appear, and a match at index 0 counts as not found.
                head_pos = param_s_data.IndexOf(param_s_key, param_n_start_pos);
                if (head_pos > 0)
                {
                    head_pos = head_pos + param_s_key.Length;
                    n_tmp_len = ClsString.NvlToInt32(ClsString.SubStringB(param_s_data, head_pos, 2), 0);
                    if (n_tmp_len > 0)
                    {
                        n_tmp_len = n_tmp_len * 2;
                        s_data = ClsString.SubStringB(param_s_data, head_pos + 2, n_tmp_len);
                        Emv_Data_ADD(param_s_key, s_data);
                        // For "9F2701" found at 100 with a length read as 1, head_pos is 104, the
                        // value is the two characters at 104, and 108 is returned.
                        head_pos = head_pos + 2 + n_tmp_len;
                    }
                }
                else
                {
                    head_pos = 0;
                }
            }
            catch
            {
            }
            return head_pos;
        }



        /// <summary>
        /// A later value for a key overwrites the earlier one instead of throwing on the duplicate
        /// key.
        /// </summary>
        private void Emv_Data_ADD(string param_s_key, string param_s_value)
        {

            if (dic_emv_data.ContainsKey(param_s_key))
            {
                dic_emv_data[param_s_key] = param_s_value;
            }
            else
            {
                dic_emv_data.Add(param_s_key, param_s_value);
            }
        }

        public void Print_Emv_Data()
        {
            foreach (var entry in dic_emv_data)
            {
                string s_key = entry.Key ;
                string s_val = entry.Value ;
            }
        }
     

        /// <summary>
        /// Returns false when there is no input or the decoded text runs out before a fixed field;
        /// entries added before that point stay in the dictionary. An exception in any step ends
        /// parsing silently, and Run still returns true.
        /// </summary>
        public bool Run()
        {
            var head_pos = 0;
            int data_len = 0;
            int tmp_len = 0;
            byte[] byteArray;
            string tmp_data = string.Empty;
            string s_emv_data_b64dec = string.Empty;
            // Cleared first so that a re-run never mixes old and new entries.
            dic_emv_data.Clear();


            if (s_b64emv.Length <= 0)
            {
                return false;
            }

            try
            {

                s_emv_data_b64dec = ClsString.Base64(false, s_b64emv);
                data_len = s_emv_data_b64dec.Length;
                // Text of 12 characters or fewer holds at most the two header fields, so it is
                // rejected before they are read.
                if (string.IsNullOrEmpty(s_emv_data_b64dec) || data_len <= 12) return false;

                // Header: 8 hex characters (4 bytes) for LEN, then 4 (2 bytes) for CD_GBN, both
                // stored as text that ClsString.ToString makes from the bytes.
                byteArray = ClsString.HexStringToByteArray(ClsString.SubStringB(s_emv_data_b64dec, head_pos, 8));
                Emv_Data_ADD("LEN", ClsString.ToString(byteArray));
                head_pos += 8;

                byteArray = ClsString.HexStringToByteArray(ClsString.SubStringB(s_emv_data_b64dec, head_pos, 4));
                Emv_Data_ADD("CD_GBN", ClsString.ToString(byteArray));
                head_pos += 4;
                if (data_len <= (head_pos + 2)) return false;


                // A length-prefixed field that is skipped: a length of "03" at position 12 moves
                // head_pos to 20.
                tmp_len = GetEmvLen(ClsString.SubStringB(s_emv_data_b64dec, head_pos, 2));
                head_pos = head_pos + 2 + (tmp_len * 2);

                //Arqc Reportweb Set 
                if (data_len <= (head_pos + 4)) return false;
                // The next three fields are fixed at 4 hex characters each and are stored as raw
                // hex, not found by tag.
                tmp_data = ClsString.SubStringB(s_emv_data_b64dec, head_pos, 4);
                Emv_Data_ADD(Define.TAG_9F15, tmp_data);
                head_pos = head_pos + 4;
                
                if (data_len <= (head_pos + 4)) return false;
                tmp_data = ClsString.SubStringB(s_emv_data_b64dec, head_pos, 4);
                Emv_Data_ADD(Define.TAG_9F39, tmp_data);
                head_pos = head_pos + 4;

                //Arqc Reportweb Set 
                if (data_len <= (head_pos + 4)) return false;
                tmp_data = ClsString.SubStringB(s_emv_data_b64dec, head_pos, 4);
                Emv_Data_ADD(Define.TAG_5F34, tmp_data);
                head_pos = head_pos + 4;


                if (data_len <= (head_pos + 2)) return false;
                // Another length-prefixed field, then 24 fixed characters, are skipped without
                // being stored.
                tmp_len = GetEmvLen(ClsString.SubStringB(s_emv_data_b64dec, head_pos, 2));
                head_pos = head_pos + 2 + (tmp_len * 2);                

                if (data_len <= (head_pos + 24)) return false;                
                head_pos += 24;

                if (data_len <= (head_pos + 2)) return false;


                //Arqc Reportweb Set
                tmp_len = GetEmvLen(ClsString.SubStringB(s_emv_data_b64dec, head_pos, 2));
                // Steps over the two-character length in front of the tag block; the searches
                // below are not bounded by it.
                head_pos = head_pos + 2;

                // Order matters: each search starts where the previous tag's value ended, or from
                // the start when the previous tag was missing.
                head_pos = SetTLVData(Define.TAG_9F27, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_9F03, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_9F34, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_9F35, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_9F1E, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_9F53, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_84, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_9F09, head_pos, s_emv_data_b64dec);
                head_pos = SetTLVData(Define.TAG_9F41, head_pos, s_emv_data_b64dec);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// EMV tags kept from the reader's reply, named as the code reads them (Define.TAG_xxxx); the
        /// value is the tag in hex, as SetTLVData searches for it. Nested here so that "Define" in
        /// this class does not hide the namespace BralaRel.Define from the rest of BralaRel.Common.
        /// </summary>
        private static class Define
        {
            public const string TAG_9F15 = "9F15";
            public const string TAG_9F39 = "9F39";
            public const string TAG_5F34 = "5F34";
            public const string TAG_9F27 = "9F27";
            public const string TAG_9F03 = "9F03";
            public const string TAG_9F34 = "9F34";
            public const string TAG_9F35 = "9F35";
            public const string TAG_9F1E = "9F1E";
            public const string TAG_9F53 = "9F53";
            public const string TAG_84 = "84";
            public const string TAG_9F09 = "9F09";
            public const string TAG_9F41 = "9F41";
        }
    }
}
