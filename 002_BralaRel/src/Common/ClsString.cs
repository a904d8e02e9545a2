using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BralaRel.Common
{
    /// <summary>
    /// String helpers shared by all four programs. Byte lengths and byte positions are counted in
    /// EUC-KR (code page 51949, present in .NET Framework and in Mono), the encoding of the wire
    /// formats and the INI files.
    /// </summary>
    public static class ClsString
    {
        public enum ENCODING_TYPES { DEFAULT, EUCKR, UTF8 }

        public static readonly Encoding m_encEucKr = Encoding.GetEncoding(51949);

        #region Null/Value
        /// <summary> null, DBNull and "" give param_s_def; anything else its ToString(). </summary>
        public static string Nvl(object param_o_val, string param_s_def = "")
        {
            if (param_o_val == null || param_o_val is DBNull) return param_s_def;
            string sVal = param_o_val.ToString();
            return string.IsNullOrEmpty(sVal) ? param_s_def : sVal;
        }

        public static int NvlToInt32(object param_o_val, int param_n_def = 0)
        {
            int nVal;
            return int.TryParse(Nvl(param_o_val).Trim(), out nVal) ? nVal : param_n_def;
        }

        /// <summary> Extension form of NvlToInt32 (the object form stays callable by bare name through using static). </summary>
        public static int NvlToInt32(this string param_s_val, int param_n_def = 0)
        {
            return NvlToInt32((object)param_s_val, param_n_def);
        }

        public static long NvlToInt64(object param_o_val, long param_n_def = 0)
        {
            long nVal;
            return long.TryParse(Nvl(param_o_val).Trim(), out nVal) ? nVal : param_n_def;
        }

        /// <summary> "Y", "1" and "TRUE" (any case) are true; anything else is false. </summary>
        public static bool NvlToBool(object param_o_val)
        {
            string sVal = Nvl(param_o_val).Trim().ToUpper();
            return sVal == "Y" || sVal == "1" || sVal == "TRUE";
        }

        /// <summary> Extension form of NvlToBool. </summary>
        public static bool NvlToBool(this string param_s_val)
        {
            return NvlToBool((object)param_s_val);
        }

        public static string ToYN(bool param_b_val)
        {
            return param_b_val ? "Y" : "N";
        }

        /// <summary> true only for a non-empty string of the digits 0-9. </summary>
        public static bool CheckNumber(string param_s_val)
        {
            if (string.IsNullOrEmpty(param_s_val)) return false;
            foreach (char c in param_s_val)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }

        /// <summary> An amount field without padding: "000000001000" gives "1000", "" gives "0". </summary>
        public static string TrimAMT(string param_s_amt)
        {
            return NvlToInt64(Nvl(param_s_amt).Replace(",", "")).ToString();
        }
        #endregion

        #region Enum Description
        /// <summary> The enum member's [Description], or its name when it has none. </summary>
        public static string ToEDesc(this Enum param_e_val)
        {
            if (param_e_val == null) return "";
            string sName = param_e_val.ToString();
            var fi = param_e_val.GetType().GetField(sName);
            if (fi == null) return sName;
            var attrs = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attrs.Length > 0 ? attrs[0].Description : sName;
        }

        /// <summary> The member whose Description is param_s_desc, else param_e_def. </summary>
        public static T GetValueFromDescription<T>(this string param_s_desc, T param_e_def) where T : struct, Enum
        {
            foreach (T eVal in Enum.GetValues(typeof(T)))
            {
                if (ToEDesc(eVal) == param_s_desc) return eVal;
            }
            return param_e_def;
        }
        #endregion

        #region Encoding
        public static byte[] GetEucKrB(string param_s_val)
        {
            return m_encEucKr.GetBytes(param_s_val ?? "");
        }

        /// <summary> A length of 0 or less takes the rest of the array from param_n_idx. </summary>
        public static string GetEucKr(byte[] param_c_data, int param_n_idx, int param_n_len = 0)
        {
            if (param_c_data == null) return "";
            if (param_n_len <= 0) param_n_len = param_c_data.Length - param_n_idx;
            return m_encEucKr.GetString(param_c_data, param_n_idx, param_n_len);
        }

        public static byte[] GetUTF8B(string param_s_val)
        {
            return Encoding.UTF8.GetBytes(param_s_val ?? "");
        }

        public static string GetUTF8(byte[] param_c_data, int param_n_idx, int param_n_len)
        {
            return Encoding.UTF8.GetString(param_c_data, param_n_idx, param_n_len);
        }

        public static string GetUTF8(string param_s_val)
        {
            return Encoding.UTF8.GetString(GetUTF8B(param_s_val));
        }

        public static byte[] ToByte(string param_s_val)
        {
            return GetEucKrB(param_s_val);
        }

        public static string ToString(byte[] param_c_data)
        {
            return param_c_data == null ? "" : m_encEucKr.GetString(param_c_data);
        }

        /// <summary> The text as it reads after a round trip through the given encoding. </summary>
        public static string GetEncoding(ENCODING_TYPES param_e_type, string param_s_val)
        {
            Encoding enc = param_e_type == ENCODING_TYPES.UTF8 ? Encoding.UTF8
                         : param_e_type == ENCODING_TYPES.EUCKR ? m_encEucKr : Encoding.Default;
            return enc.GetString(enc.GetBytes(param_s_val ?? ""));
        }

        public static int GetByteSize(string param_s_val)
        {
            return string.IsNullOrEmpty(param_s_val) ? 0 : m_encEucKr.GetByteCount(param_s_val);
        }

        /// <summary>
        /// Substring by EUC-KR byte position and byte length. A two-byte character is never cut:
        /// one that straddles the end is left out (the result is shorter), one that straddles the
        /// start is skipped. A start past the end gives "". param_b_trim trims the end of the result (leading spaces align text).
        /// </summary>
        public static string SubStringB(this string param_s_val, int param_n_start, int param_n_len, bool param_b_trim = true)
        {
            byte[] arr = GetEucKrB(param_s_val);
            if (param_n_start < 0 || param_n_start >= arr.Length || param_n_len <= 0) return "";

            int nStart = param_n_start;
            int nEnd = Math.Min(arr.Length, param_n_start + param_n_len);
            for (int i = 0; i < nEnd;)
            {
                int nSize = arr[i] >= 0x80 ? 2 : 1;
                if (i < param_n_start && i + nSize > param_n_start) nStart = i + nSize;
                if (i + nSize > nEnd) { nEnd = i; break; }
                i += nSize;
            }
            if (nEnd <= nStart) return "";

            string sVal = m_encEucKr.GetString(arr, nStart, nEnd - nStart);
            return param_b_trim ? sVal.TrimEnd() : sVal;
        }
        #endregion

        #region Hex/Base64
        /// <summary> Upper-case hex; param_n_len limits the bytes (0 or less: all), param_b_space puts a space between bytes. </summary>
        public static string ByteArrayToHexString(byte[] param_c_data, int param_n_len = 0, bool param_b_space = false)
        {
            if (param_c_data == null) return "";
            if (param_n_len <= 0 || param_n_len > param_c_data.Length) param_n_len = param_c_data.Length;
            StringBuilder sb = new StringBuilder(param_n_len * 3);
            for (int i = 0; i < param_n_len; i++)
            {
                if (param_b_space && i > 0) sb.Append(' ');
                sb.Append(param_c_data[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary> Hex dump for the sniffer log: "02 41 03". </summary>
        public static string ConverHexToString(byte[] param_c_data)
        {
            return ByteArrayToHexString(param_c_data, 0, true);
        }

        public static byte[] HexStringToByteArray(string param_s_hex)
        {
            param_s_hex = Nvl(param_s_hex).Replace(" ", "");
            byte[] arr = new byte[param_s_hex.Length / 2];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = Convert.ToByte(param_s_hex.Substring(i * 2, 2), 16);
            }
            return arr;
        }

        /// <summary> Type 0: hex to decimal ("0A" gives "10"); otherwise decimal to hex. </summary>
        public static string HexStringToConvert(int param_n_type, string param_s_val)
        {
            return param_n_type == 0 ? Convert.ToInt64(param_s_val, 16).ToString() : NvlToInt64(param_s_val).ToString("X");
        }

        /// <summary>
        /// base64_encode true encodes text (serialize: the text is a hex string of the bytes) to
        /// Base64; false decodes Base64 to text (serialize: to a hex string of the bytes). b64_url
        /// uses the URL-safe alphabet. A failure gives "".
        /// </summary>
        public static string Base64(bool base64_encode, string text, bool serialize = false, bool b64_url = false)
        {
            try
            {
                if (base64_encode)
                {
                    string sVal = Convert.ToBase64String(serialize ? HexStringToByteArray(text) : GetEucKrB(text));
                    return b64_url ? sVal.Replace('+', '-').Replace('/', '_').TrimEnd('=') : sVal;
                }

                byte[] arr = Base64_Decode(text, b64_url);
                return serialize ? ByteArrayToHexString(arr) : ToString(arr);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary> Base64 (b64_url: URL-safe alphabet, padding optional) to bytes; a failure gives an empty array. </summary>
        public static byte[] Base64_Decode(string text, bool b64_url = false)
        {
            try
            {
                text = Nvl(text).Trim();
                if (b64_url)
                {
                    text = text.Replace('-', '+').Replace('_', '/');
                    text = text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
                }
                return Convert.FromBase64String(text);
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary> Type 0 encodes the text to Base64, type 1 decodes Base64 to text. A failure gives "". </summary>
        public static string Base64Convert(int param_n_type, string param_s_val)
        {
            return param_n_type == 1 ? Base64(false, param_s_val, false) : Base64(true, param_s_val, false);
        }
        #endregion

        #region Masking/Format
        /// <summary> Keeps the first param_n_plain characters and masks the rest with '*'. </summary>
        public static string GetMaskData(string param_s_val, int param_n_plain)
        {
            param_s_val = Nvl(param_s_val);
            if (param_s_val.Length <= param_n_plain) return param_s_val;
            return param_s_val.Substring(0, param_n_plain).PadRight(param_s_val.Length, '*');
        }

        /// <summary> Keeps the first 6 digits of a card number and turns the rest into '0'. </summary>
        public static string CardNo6to0(string param_s_cardno)
        {
            param_s_cardno = Nvl(param_s_cardno).Trim();
            if (param_s_cardno.Length <= 6) return param_s_cardno;
            return param_s_cardno.Substring(0, 6).PadRight(param_s_cardno.Length, '0');
        }

        /// <summary> 1234567 gives "1,234,567". </summary>
        public static string MaskMoney(long param_n_money)
        {
            return param_n_money.ToString("#,##0", CultureInfo.InvariantCulture);
        }

        /// <summary> Telephone number with dashes: "0212345678" gives "02-1234-5678", "15881234" gives "1588-1234". </summary>
        public static string ConvertCallNo(string param_s_telno)
        {
            string sTel = Nvl(param_s_telno).Replace("-", "").Trim();
            if (Regex.IsMatch(sTel, @"^\d{8}$")) return Regex.Replace(sTel, @"^(\d{4})(\d{4})$", "$1-$2");
            return Regex.Replace(sTel, @"^(02|0\d{2})(\d{3,4})(\d{4})$", "$1-$2-$3");
        }

        /// <summary> Left text, spaces, right text over param_n_width bytes (receipt line). </summary>
        public static string PrintAlign(string param_s_left, string param_s_right, int param_n_width)
        {
            int nSpace = param_n_width - GetByteSize(param_s_left) - GetByteSize(param_s_right);
            return Nvl(param_s_left) + new string(' ', Math.Max(0, nSpace)) + Nvl(param_s_right);
        }

        /// <summary> Centres the text in param_n_width bytes. </summary>
        public static string PrintAlignCenter(string param_s_val, int param_n_width)
        {
            int nSpace = Math.Max(0, param_n_width - GetByteSize(param_s_val));
            return new string(' ', nSpace / 2) + Nvl(param_s_val) + new string(' ', nSpace - nSpace / 2);
        }

        /// <summary> Title and the amount as "1,000원" (a cancel shows "-1,000원") over param_n_width bytes. </summary>
        public static string PrintAlignMoney(string param_s_title, string param_s_amt, bool param_b_cancel, int param_n_width)
        {
            string sAmt = string.Format("{0}{1}원", param_b_cancel ? "-" : "", MaskMoney(NvlToInt64(TrimAMT(param_s_amt))));
            return PrintAlign(param_s_title, sAmt, param_n_width);
        }
        #endregion
    }
}
