using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BralaRel.Common;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

namespace Tests.BralaRel
{
    /// <summary> The shared string, date, INI/window-message and crypto rules of BralaRel.Common. </summary>
    public class ClsCommonTests
    {
        /// <summary>
        /// "A가나" is 1 + 2 + 2 bytes, so GetByteSize counts 5 where Length would give 3.
        /// </summary>
        [Fact]
        public void SubStringB_CountsEucKrBytes_AndNeverCutsAHangulCharacter()
        {
            // "가나" is 4 bytes in EUC-KR; 3 bytes from 0 leave "가" (the half of "나" is dropped).
            Assert.Equal(5, ClsString.GetByteSize("A가나"));
            // With the leading "A" the same rule holds: byte 4 falls inside "나", so that half is
            // dropped and "A가" comes back.
            Assert.Equal("A가", ClsString.SubStringB("A가나", 0, 4, false));
            Assert.Equal("나", ClsString.SubStringB("A가나", 2, 4, false));   // start inside "가" skips it
            // A start past the end gives an empty string, not an exception.
            Assert.Equal("", ClsString.SubStringB("AB", 5, 2));
            Assert.Equal(" 12", ClsString.SubStringB(" 12 ", 0, 4));           // default trims the end
            Assert.Equal(" 12 ", " 12 ".SubStringB(0, 4, false));
        }

        [Fact]
        public void Nvl_Defaults_And_Amounts()
        {
            Assert.Equal("x", ClsString.Nvl(DBNull.Value, "x"));
            Assert.Equal(-1, ClsString.NvlToInt32("", -1));
            Assert.Equal(12, "12".NvlToInt32());
            // Text that is not a number falls back to the default, which is 0 when none is passed.
            Assert.Equal(0L, ClsString.NvlToInt64("1A"));
            Assert.True(ClsString.NvlToBool("y"));
            Assert.False("N".NvlToBool());
            // Leading zeros of the fixed-width amount are dropped, and an empty amount becomes
            // "0".
            Assert.Equal("1000", ClsString.TrimAMT("000000001000"));
            Assert.Equal("0", ClsString.TrimAMT(""));
            Assert.Equal("1,234,567", ClsString.MaskMoney(1234567));
            Assert.False(ClsString.CheckNumber(""));
            Assert.True(ClsString.CheckNumber("0123"));
        }

        [Fact]
        public void Masking_Hex_Base64_Description()
        {
            // All characters after the first 6 become '*', so the length stays 12.
            Assert.Equal("123456******", ClsString.GetMaskData("123456789012", 6));
            // The first 6 digits are kept and the other 10 become '0', so the 16-digit length is
            // unchanged.
            Assert.Equal("1234560000000000", ClsString.CardNo6to0("1234567890123456"));
            Assert.Equal("02-1234-5678", ClsString.ConvertCallNo("0212345678"));
            // Only the first 2 bytes are converted, so 0x01 is left out; true puts a space between
            // bytes.
            Assert.Equal("0A FF", ClsString.ByteArrayToHexString(new byte[] { 0x0A, 0xFF, 0x01 }, 2, true));
            Assert.Equal(new byte[] { 0x9F, 0x34 }, ClsString.HexStringToByteArray("9F34"));
            // Here the hex "0A" comes back as the decimal text "10".
            Assert.Equal("10", ClsString.HexStringToConvert(0, "0A"));
            // decodes to EUC-KR text, or with serialize to a hex string of the bytes
            Assert.Equal("00", ClsString.Base64(false, "MDA="));
            // "3030" is the hex of the two '0' bytes that "MDA=" decodes to in the line above.
            Assert.Equal("3030", ClsString.Base64(false, "MDA=", true));
            Assert.Equal("한글", ClsString.Base64(false, ClsString.Base64(true, "한글")));
            // Input that is not Base64 gives an empty string rather than throwing.
            Assert.Equal("", ClsString.Base64(false, "%%", false));
            Assert.Equal("TRACE", Log_LevelsT.TRACE.ToEDesc());
            Assert.Equal(Log_LevelsT.WARN, "WARN".GetValueFromDescription(Log_LevelsT.NONE));
            // A description that matches no member returns the given default.
            Assert.Equal(Log_LevelsT.NONE, ClsString.GetValueFromDescription("??", Log_LevelsT.NONE));
        }

        [Fact]
        public void SnifferDate_WrittenByGetAddDay_ReadsBackByGetDiffNowDay()
        {
            // The sign is today minus the stored date: a date 5 days ahead reads back as -5 and
            // one 3 days back as 3.
            Assert.Equal("-5", ClsDate.GetDiffNowDay(ClsDate.GetAddDay(5)));
            Assert.Equal("3", ClsDate.GetDiffNowDay(ClsDate.GetAddDay(-3)));
            // An empty date reads as zero days.
            Assert.Equal("0", ClsDate.GetDiffNowDay(""));
        }

        [Fact]
        public void Ini_ManagedReadWrite_KeepsOtherEntries()
        {
            string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                ClsWin32Api.WritePrivateProfileString("COMMON", "Sock_Port", "9000", sFile);
                ClsWin32Api.WritePrivateProfileString("9000", "Setup_Path", "C:\\매장", sFile);
                // Section names are case-insensitive, so "common" writes into COMMON and the file
                // keeps two sections.
                ClsWin32Api.WritePrivateProfileString("common", "Log", "INFO", sFile);
                // Keys are case-insensitive too: this replaces the Sock_Port value instead of
                // adding a second entry.
                ClsWin32Api.WritePrivateProfileString("COMMON", "SOCK_PORT", "9001", sFile);
                var sb = new StringBuilder(2048);
                ClsWin32Api.GetPrivateProfileString("COMMON", "sock_port", "", sb, 2048, sFile);
                Assert.Equal("9001", sb.ToString());
                ClsWin32Api.GetPrivateProfileString("9000", "Setup_Path", "", sb, 2048, sFile);
                Assert.Equal("C:\\매장", sb.ToString());
                // A missing key copies the default and returns its length, 3 for "def".
                Assert.Equal(3, ClsWin32Api.GetPrivateProfileString("COMMON", "none", "def", sb, 2048, sFile));
                byte[] buf = new byte[64];
                ClsWin32Api.GetPrivateProfileSectionNames(buf, buf.Length, sFile);
                // Names are NUL-separated and the list ends in a double NUL; 13 bytes cover
                // "COMMON", "9000" and the terminators.
                Assert.Equal("COMMON\09000\0\0", Encoding.ASCII.GetString(buf, 0, 13));
            }
            finally { File.Delete(sFile); }
        }

        private class MsgForm : Form
        {
            public string m_sData;
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x004A)
                {
                    // For WM_COPYDATA (0x004A) LParam points at the sender's struct, which is only
                    // valid during this call, so it is copied out here.
                    var st = (ClsWin32Api.ST_COPYDATA)Marshal.PtrToStructure(m.LParam, typeof(ClsWin32Api.ST_COPYDATA));
                    m_sData = (int)st.dwData + ":" + st.lpData;
                    // The test checks that SendMessage returns this 1.
                    m.Result = (IntPtr)1;
                    return;
                }
                base.WndProc(ref m);
            }
        }

        [Fact]
        public void SendMessage_CopyData_ReachesOwnWindow()
        {
            using (var frm = new MsgForm())
            {
                var st = new ClsWin32Api.ST_COPYDATA { dwData = (IntPtr)7, cdData = 4, lpData = "PRC" };
                // SendMessage waits for WndProc to finish, so m_sData is already set when it
                // returns.
                Assert.Equal(1, (int)ClsWin32Api.SendMessage(frm.Handle, 0x004A, 0, ref st));
                Assert.Equal("7:PRC", frm.m_sData);
            }
        }

        [Fact]
        public void Seed128_RoundTrip()
        {
            byte[] cKey = ClsCrypto.GenerateKey16();
            byte[] cIV = Encoding.ASCII.GetBytes("7185B829E05F381C");
            byte[] cPlain = Encoding.ASCII.GetBytes("card data of 23 bytes..");
            // SEED uses 16-byte blocks, so the 23 bytes are padded to two blocks and 32 is
            // returned.
            Assert.Equal(32, ClsCrypto.SEED128(true, cKey, cIV, cPlain, cPlain.Length, out byte[] cEnc));
            // Decryption returns the length without the padding, 23.
            Assert.Equal(23, ClsCrypto.SEED128(false, cKey, cIV, cEnc, cEnc.Length, out byte[] cDec));
            Assert.Equal(cPlain, cDec);
            // Decrypting with a different key returns -1 instead of bytes.
            Assert.Equal(-1, ClsCrypto.SEED128(false, ClsCrypto.GenerateKey16(), cIV, cEnc, cEnc.Length, out cDec));
        }

        private static string Pem(object key)
        {
            var sw = new StringWriter();
            var pw = new PemWriter(sw);
            pw.WriteObject(key);
            // Flush before reading so that all of the PEM text is in sw.
            pw.Writer.Flush();
            return sw.ToString();
        }

        [Fact]
        public void Rsa_RoundTrips_BothDirections()
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair kp = gen.GenerateKeyPair();
            // Pem(kp) writes the whole pair, which gives the private key PEM.
            string sPub = Pem(kp.Public), sPri = Pem(kp);
            byte[] cKey = ClsCrypto.GenerateKey16();

            // POS request: encrypted with the public key, read with the private key
            Assert.Equal(128, ClsCrypto.RSA_Public(true, sPub, cKey, 16, out byte[] cEnc));
            Assert.Equal(16, ClsCrypto.RSA_Private(false, sPri, cEnc, cEnc.Length, out byte[] cDec));
            Assert.Equal(cKey, cDec);
            // VAN reply: encrypted with the private key, read with the public key
            ClsCrypto.RSA_Private(true, sPri, cKey, 16, out cEnc);
            Assert.Equal(16, ClsCrypto.RSA_Public(false, sPub, cEnc, cEnc.Length, out cDec));
            Assert.Equal(cKey, cDec);
            // the maker's keys are not in the tree: an empty key fails
            Assert.Equal(-1, ClsCrypto.RSA_Public(true, ClsCrypto.m_sVAN_RSA_PUB_KEY, cKey, 16, out cEnc));
        }

        [Fact]
        public void PinBlock_IsIsoFormat0()
        {
            Assert.True(ClsCrypto.MakePinCrypt("4000001234567899", "1234", out string sBlock));
            // PIN field "04" + "1234" + F padding XOR "0000" + the 12 PAN digits before the check
            // digit ("000123456789"): FFFFFFFFFF XOR 0123456789 gives FEDCBA9876.
            Assert.Equal("041234FEDCBA9876", sBlock);
            // the PG token's 2-digit card password
            Assert.True(ClsCrypto.MakePinCrypt("4000001234567899", "12", out sBlock));
            // Same PAN field; the PIN field "0212" + 12 F's gives FF in the third byte, which the
            // PAN field leaves unchanged.
            Assert.Equal("0212FFFEDCBA9876", sBlock);
            // An empty PIN gives no block and returns false.
            Assert.False(ClsCrypto.MakePinCrypt("4000001234567899", "", out sBlock));
        }
    }
}
