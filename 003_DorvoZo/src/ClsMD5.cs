/*
 * Hashes a caller-supplied stream with MD5 and returns the digest as Base64, logging any error and
 * returning an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DorvoZo
{
    public class ClsMD5
    {
        private Stream stream;

        public ClsMD5(Stream stream)
        {
            this.stream = stream;
        }

        public string GetMD5()
        {
            string sRes = string.Empty;

            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    // Reads from the stream's current position to its end.
                    var hash = md5.ComputeHash(stream);
                    // The 16-byte MD5 digest always encodes to 24 Base64 characters.
                    return Convert.ToBase64String(hash);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "GetMD5");
            }

            return sRes;
        }
    }
}
