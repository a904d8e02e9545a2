using System.Linq;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using Xunit;

namespace BralaRel.Tests
{
    /// <summary>
    /// Packets made by the three specs pass their receivers' frame checks (ClsVAN, ClsSerial,
    /// ClsSerialTcpCat) and parse back; result messages; barcode kinds.
    /// </summary>
    public class SpecTests
    {
        [Fact]
        public void VanPacketIsFramedAndParsesBack()
        {
            ClsVANSpec spec = new ClsVANSpec();
            spec.NewSpec("MDL");
            spec.SetSendData("biz_code", "0001");
            spec.SetSendData("msg_code", "KP00");
            spec.SetSendData("term_id", "1002003001");

            int n = spec.MakeSpec(out byte[] pkt);

            // ClsVAN: total = 15 + the 4-digit length at byte 11 + 2, ETX before the LRC.
            Assert.Equal(n, 17 + int.Parse(System.Text.Encoding.ASCII.GetString(pkt, 11, 4)));
            Assert.Equal(0x02, pkt[0]);
            Assert.Equal(0x03, pkt[n - 2]);
            Assert.Equal(spec.CalcLrc(pkt, n), pkt[n - 1]);

            ClsVANSpec recv = new ClsVANSpec();
            recv.NewSpec("MDL");
            Assert.True(recv.ParseSpec(pkt));
            Assert.Equal("MDL", recv.GetRecvData("strSpecCode"));
            Assert.Equal("KP00", recv.GetRecvData("msg_code"));
            Assert.Equal("1002003001", recv.GetRecvData("term_id"));
        }

        [Fact]
        public void DonglePacketIsFramedAndParsesBack()
        {
            ClsDongleSpec pad = new ClsDongleSpec(TYPE_SPEC.PAD);
            pad.SetSendData("strVAN", "19");
            Assert.Equal(-1, pad.MakeSpec("ZZ", out _));

            int n = pad.MakeSpec("A0", out byte[] pkt);

            // ClsSerial: STX, big-endian length, command byte 0xA0, "19", ETX, LRC (len + 4 bytes).
            Assert.Equal(new byte[] { 0x02, 0x00, 0x04, 0xA0, (byte)'1', (byte)'9', 0x03 }, pkt.Take(7));
            int len = (pkt[1] << 8) | pkt[2];
            Assert.Equal(len + 4, n);
            Assert.Equal(pad.CalcLrc(pkt, len + 4), pkt[len + 3]);

            // The pad's A0 reply carries no fields: a well-formed frame is success.
            Assert.True(pad.ParseSpec(pkt));
            Assert.Equal(ClsPosCode.POS_CMD_A0.CODE, pad.GetRecvData(ClsPosCode.strSpecCode));
            Assert.Equal(ClsPosCode.strResCdSuccess, pad.GetRecvData(ClsPosCode.strResCd));

            // A reader reply carries its own result code and module info.
            ClsDongleSpec reader = new ClsDongleSpec(TYPE_SPEC.IC);
            byte[] reply = System.Text.Encoding.ASCII.GetBytes("\u0002\0\0x41MOD0000001230101V100##KYT-7300KC\u001C\u0003");
            reply[3] = 0xA0;
            Assert.True(reader.ParseSpec(reply));
            Assert.Equal("41", reader.GetRecvData("strResCd"));
            Assert.Equal("##KYT-7300KC", reader.GetRecvData("strSwName"));
            reader.SaveDongleInfo(false, false);
            Assert.Equal("##KYT-7300KCV100", reader.GetDongleInfo("strSwVer"));
        }

        [Fact]
        public void CatPacketIsFramedAndParsesBack()
        {
            ClsCatSpec spec = new ClsCatSpec("COM");
            spec.SetSendData("work_type", "0100");
            spec.SetSendData("proc_type", "T01000");
            spec.SetSendData("term_id", "1002003001");

            int n = spec.MakeSpec(out byte[] pkt);

            // ClsSerialTcpCat: big-endian length n - 4, ETX at len + 2, LRC at len + 3.
            int len = (pkt[1] << 8) | pkt[2];
            Assert.Equal(len + 4, n);
            Assert.Equal(0x01, pkt[3]); // data request; control frames carry 06/15/1B/04 here
            Assert.Equal(0x03, pkt[len + 2]);
            Assert.Equal(spec.CalcLrc(pkt, len + 4), pkt[len + 3]);

            ClsCatSpec recv = new ClsCatSpec("COM");
            Assert.True(recv.ParseSpec(pkt));
            Assert.Equal("COM", recv.GetRecvData("strSpecCode"));
            Assert.Equal("T01000", recv.GetRecvData("proc_type"));
            Assert.Equal("1002003001", recv.GetRecvData("term_id"));
        }

        [Fact]
        public void ResultMessageComesFromTheTableOfItsOrigin()
        {
            Assert.Equal("사용자가 거래를 취소하였습니다.", ClsCode.GetResMsg(ClsCode.RES_CODE_R203.CODE, ClsEnum.ENUM_RES_CODE.VCAT));
            Assert.Equal("리더기 응답 시간 초과", ClsCode.GetResMsg("91", ClsEnum.ENUM_RES_CODE.DONGLE));
            Assert.Contains("XX91", ClsCode.GetResMsg("XX91", ClsEnum.ENUM_RES_CODE.VCAT));
            Assert.Equal("", ClsCode.GetResMsg("XX91", ClsEnum.ENUM_RES_CODE.VCAT, false));
            Assert.NotEmpty(ClsCode.GetResMsg("XXXX", ClsEnum.ENUM_RES_CODE.CAT, false));
            Assert.DoesNotContain("93", ClsCode.GetResMsg("93", ClsEnum.ENUM_RES_CODE.DONGLE));
            string sLang = ClsConfig.m_sPOS_LANG;
            try
            {
                ClsConfig.m_sPOS_LANG = "en-US"; // ClsBizCatEvent prefers the CAT table's text
                Assert.Equal("The terminal response timed out.", ClsCode.GetResMsg("XX96", ClsEnum.ENUM_RES_CODE.CAT, false));
                Assert.Equal("리더기 응답 시간 초과", ClsCode.GetResMsg("91", ClsEnum.ENUM_RES_CODE.DONGLE));
            }
            finally { ClsConfig.m_sPOS_LANG = sLang; }
        }

        [Fact]
        public void OldPosRequestWithHangulKeepsItsLastField()
        {
            string sHeader = " " + "    " + "0100" + "A11000" + "1234567890";
            string[] asFields = Enumerable.Range(1, 23).Select(i => i == 1 ? "01" : i == 3 ? "1004" : i == 16 ? "홍길동" : i == 23 ? "1234567890" : "").ToArray();
            string sData = sHeader.PadRight(ClsDefineConst.g_iPRO_HEADER) + '\x1e' + string.Join("\x1e", asFields) + '\x03';

            ClsRecvJson clsRecv = new ClsRecvJson();
            Assert.True(BizPos.ClsBizDConv.SplitSpec(clsRecv, sData + "Z", out _));
            Assert.Equal("A11", clsRecv.PROC_CODE);
            Assert.Equal("홍길동", clsRecv.USER_DATA);
            Assert.Equal("1234567890", clsRecv.TRANS_NO);
        }

        [Fact]
        public void WebSocketTextAfterAPingIsRead()
        {
            byte[] mask = { 1, 2, 3, 4 };
            byte[] text = System.Text.Encoding.UTF8.GetBytes("{\"PROC_CODE\":\"A11\"}");
            byte[] frames = new byte[] { 0x89, 0x82 }.Concat(mask).Concat(new byte[] { (byte)('h' ^ 1), (byte)('i' ^ 2) })
                .Concat(new byte[] { 0x81, (byte)(0x80 | text.Length) }).Concat(mask).Concat(text.Select((b, i) => (byte)(b ^ mask[i % 4]))).ToArray();

            Assert.Equal("{\"PROC_CODE\":\"A11\"}", Server.ClsClientWS.GetRecvData(frames, frames.Length));
        }

        [Fact]
        public void LateExitOfATimedOutSessionLeavesTheNextSessionAlone()
        {
            ClsPayConnData conn = new ClsPayConnData();
            Assert.True(conn.EnterMain("FIRST"));
            // the five-minute timeout releases the first session
            typeof(ClsPayConnData).GetMethod("Timer_Elapsed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(conn, new object[] { null, null });
            Assert.True(conn.EnterMain("SECOND"));

            Assert.False(conn.ExitMain("FIRST"));
            Assert.True(conn.IsEnterMain());
            Assert.Equal("SECOND", conn.GetMainConnID());
        }

        [Theory]
        [InlineData("1712345678901234567890\r\n", ClsEnum.ENUM_BARCODE_TYPE.SSGPAY)]
        [InlineData("281006123456789012345678", ClsEnum.ENUM_BARCODE_TYPE.KAKAOPAY)]
        [InlineData("281106123456789012345678", ClsEnum.ENUM_BARCODE_TYPE.ALIPAY)]
        [InlineData("123456789012345678901", ClsEnum.ENUM_BARCODE_TYPE.CARD_APP)]
        [InlineData("12345678901234567890A", ClsEnum.ENUM_BARCODE_TYPE.NONE)]
        public void BarcodeKindFollowsPrefixAndLength(string barcode, ClsEnum.ENUM_BARCODE_TYPE kind)
        {
            Assert.Equal(kind, ClsDefine.CheckBarcode(barcode));
        }

        [Theory]
        [InlineData("0100", true)]     // approval: PIN / signature step
        [InlineData("0420", true)]     // cancel
        [InlineData("4100", false)]    // search
        public void PinAndSignStepFollowsThePosWorkCode(string work_code, bool pin_and_sign)
        {
            Assert.Equal(pin_and_sign, ClsDefine.CheckPinAndSign(Common.ClsString.GetValueFromDescription(work_code, ClsEnum.ENUM_WORK_CD.NONE)));
        }
    }
}
