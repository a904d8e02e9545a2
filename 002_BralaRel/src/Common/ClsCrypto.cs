using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BralaRel.Data;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace BralaRel.Common
{
    /// <summary>
    /// RSA (PKCS#1 v1.5) and SEED-128 (CBC, PKCS#7) over BouncyCastle, the PIN block, the sign
    /// image and the encrypted CONN_ID backup files. Every call returns the output length, or -1
    /// (logged) on failure.
    /// </summary>
    public static class ClsCrypto
    {
        /// <summary>
        /// PEM keys: the POS request key (private, decrypts ENC_DATA) and the VAN key (public).
        /// The maker's keys are not part of the source tree; until they are set, the RSA calls
        /// fail and the callers take their error paths.
        /// </summary>
        public static string m_sPOS_RSA_PRI_KEY = "";
        public static string m_sVAN_RSA_PUB_KEY = "";

        /// <summary> Process-lifetime key of the CONN_ID backup files. </summary>
        private static readonly byte[] m_cFileKey = GenerateKey16();

        public static byte[] GenerateKey16()
        {
            byte[] cKey = new byte[16];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(cKey);
            }
            return cKey;
        }

        #region RSA
        public static int RSA_Private(bool param_b_encrypt, string param_s_key, byte[] param_c_data, int param_n_len, out byte[] out_c_data)
        {
            return RSA(param_b_encrypt, param_s_key, true, param_c_data, param_n_len, out out_c_data);
        }

        public static int RSA_Public(bool param_b_encrypt, string param_s_key, byte[] param_c_data, int param_n_len, out byte[] out_c_data)
        {
            return RSA(param_b_encrypt, param_s_key, false, param_c_data, param_n_len, out out_c_data);
        }

        private static int RSA(bool param_b_encrypt, string param_s_key, bool param_b_private, byte[] param_c_data, int param_n_len, out byte[] out_c_data)
        {
            out_c_data = new byte[0];
            try
            {
                object objKey = new PemReader(new StringReader(param_s_key)).ReadObject();
                if (objKey is AsymmetricCipherKeyPair)
                {
                    objKey = param_b_private ? ((AsymmetricCipherKeyPair)objKey).Private : ((AsymmetricCipherKeyPair)objKey).Public;
                }

                var engine = new Pkcs1Encoding(new RsaEngine());
                engine.Init(param_b_encrypt, (AsymmetricKeyParameter)objKey);

                // Data longer than one RSA block is processed block by block.
                int nBlock = engine.GetInputBlockSize();
                using (var ms = new MemoryStream())
                {
                    for (int i = 0; i < param_n_len; i += nBlock)
                    {
                        byte[] cOut = engine.ProcessBlock(param_c_data, i, Math.Min(nBlock, param_n_len - i));
                        ms.Write(cOut, 0, cOut.Length);
                    }
                    out_c_data = ms.ToArray();
                }
                return out_c_data.Length;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
                return -1;
            }
        }
        #endregion

        #region SEED
        public static int SEED128(bool param_b_encrypt, byte[] param_c_key, byte[] param_c_iv, byte[] param_c_data, int param_n_len, out byte[] out_c_data)
        {
            out_c_data = new byte[0];
            try
            {
                var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SeedEngine()), new Pkcs7Padding());
                cipher.Init(param_b_encrypt, new ParametersWithIV(new KeyParameter(param_c_key, 0, 16), param_c_iv, 0, 16));
                out_c_data = cipher.DoFinal(param_c_data, 0, param_n_len);
                return out_c_data.Length;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
                return -1;
            }
        }
        #endregion

        #region PIN
        /// <summary>
        /// ISO 9564 format 0 PIN block as 16 hex characters: "0", PIN length, PIN, 'F' fill, XOR
        /// "0000" + the 12 rightmost card digits before the check digit. The PIN is 1 to 12 digits, as long as
        /// the caller asked for (the PG token's card password has 2).
        /// </summary>
        public static bool MakePinCrypt(string param_s_cardno, string param_s_pin, out string out_s_encpin)
        {
            out_s_encpin = "";
            param_s_pin = ClsString.Nvl(param_s_pin);
            if (param_s_pin.Length < 1 || param_s_pin.Length > 12 || !ClsString.CheckNumber(param_s_pin)) return false;

            string sDigits = "";
            foreach (char c in ClsString.Nvl(param_s_cardno))
            {
                if (c >= '0' && c <= '9') sDigits += c;
            }
            if (sDigits.Length > 0) sDigits = sDigits.Substring(0, sDigits.Length - 1);
            string sPan = "0000" + (sDigits.Length > 12 ? sDigits.Substring(sDigits.Length - 12) : sDigits.PadLeft(12, '0'));

            byte[] cPin = ClsString.HexStringToByteArray(("0" + param_s_pin.Length.ToString("X") + param_s_pin).PadRight(16, 'F'));
            byte[] cPan = ClsString.HexStringToByteArray(sPan);
            for (int i = 0; i < cPin.Length; i++) cPin[i] ^= cPan[i];

            out_s_encpin = ClsString.ByteArrayToHexString(cPin);
            return true;
        }
        #endregion

        #region Sign
        /// <summary> The sign data is the Base64 of the 1-bit BMP file; this writes it back as the file. </summary>
        public static bool MakeSignDatatoBMP(string param_s_signdata, string param_s_bmpfile)
        {
            try
            {
                byte[] cBmp = ClsString.Base64_Decode(param_s_signdata);
                if (cBmp.Length == 0) return false;
                File.WriteAllBytes(param_s_bmpfile, cBmp);
                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
                return false;
            }
        }

        public static bool MakeBMPtoSignData(string param_s_bmpfile, out string out_s_signdata)
        {
            out_s_signdata = "";
            try
            {
                out_s_signdata = Convert.ToBase64String(File.ReadAllBytes(param_s_bmpfile));
                return out_s_signdata.Length > 0;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
                return false;
            }
        }
        #endregion

        #region CONN_ID backup file
        private static byte[] FileIV(string param_s_id)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(ClsString.GetEucKrB(param_s_id));
            }
        }

        /// <summary> Writes the first param_n_len bytes SEED-encrypted to a new file in the data folder and returns its name. </summary>
        public static string File_Encrypt(string param_s_id, int param_n_len, byte[] param_c_data)
        {
            byte[] cEnc;
            if (SEED128(true, m_cFileKey, FileIV(param_s_id), param_c_data, param_n_len, out cEnc) <= 0)
            {
                throw new CryptographicException("File_Encrypt");
            }
            string sFile = ClsConfig.m_sDirDataPath + Guid.NewGuid().ToString("N") + ".dat";
            File.WriteAllBytes(sFile, cEnc);
            return sFile;
        }

        /// <summary> The data File_Encrypt stored for this CONN_ID, cut to param_s_len bytes; an empty array on failure. </summary>
        public static byte[] File_Decrypt(string param_s_id, string param_s_len, string param_s_file)
        {
            byte[] cOut;
            if (!File.Exists(param_s_file) || SEED128(false, m_cFileKey, FileIV(param_s_id), File.ReadAllBytes(param_s_file), (int)new FileInfo(param_s_file).Length, out cOut) <= 0)
            {
                return new byte[0];
            }
            int nLen = Math.Min(cOut.Length, ClsString.NvlToInt32(param_s_len, cOut.Length));
            Array.Resize(ref cOut, nLen);
            return cOut;
        }
        #endregion
    }
}
