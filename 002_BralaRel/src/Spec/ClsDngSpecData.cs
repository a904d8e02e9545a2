/*
 * Holds fixed message layouts and field widths for two serial devices, dng and pad, keyed by
 * two-character hex command codes. Each field constant's value equals its own name, so the same
 * text works both as a dictionary key and as a token inside layout strings. A static constructor
 * fills six shared dictionaries, one layout table and two width tables (input and output) per
 * device. Tokens in a device's layout strings name fields whose widths appear in that device's
 * width tables.
 */
using System.Collections.Generic;

namespace BralaRel.Spec
{
    public static class ClsDngSpecData
    {
        /// <summary>
        /// These four codes are keys only in the pad table, and every one of them has three empty
        /// layout strings there.
        /// </summary>
        public const string CMD_ACK = "06";      //ACK
        public const string CMD_NAK = "15";      //NAK
        public const string CMD_ESC = "1B";      //ESC
        public const string CMD_EOT = "04";      //EOT

        /// <summary>
        /// Command codes are text, not bytes: "A0" is two characters. The default Dictionary
        /// comparer is ordinal and case-sensitive, so "a0" would not match. A0 through A4 are keys
        /// in both the dng and pad tables with entirely different layouts, so the table must be
        /// chosen by device before the code is looked up.
        /// </summary>
        public const string CMD_A0 = "A0";
        public const string CMD_A1 = "A1";
        public const string CMD_A2 = "A2";
        public const string CMD_A3 = "A3";
        public const string CMD_A4 = "A4";
        public const string CMD_A5 = "A5";
        public const string CMD_A6 = "A6";
        public const string CMD_A7 = "A7";
        public const string CMD_A8 = "A8";
        public const string CMD_A9 = "A9";
        public const string CMD_1A = "1A";
        public const string CMD_2A = "2A";
        public const string CMD_3A = "3A";
        public const string CMD_4A = "4A";
        public const string CMD_5A = "5A";
        public const string CMD_6A = "6A";
        public const string CMD_7A = "7A";
        public const string CMD_8A = "8A";
        public const string CMD_9A = "9A";
        public const string CMD_AF = "AF";

        /// <summary>
        /// Of this group, AC, B2, B3, B4, BC and C2 are keys in the pad table and in no dng entry.
        /// </summary>
        public const string CMD_AC = "AC";
        public const string CMD_B1 = "B1";
        public const string CMD_B2 = "B2";
        public const string CMD_B3 = "B3";
        public const string CMD_B4 = "B4";
        public const string CMD_B6 = "B6";
        public const string CMD_BC = "BC";
        public const string CMD_C2 = "C2";

        /// <summary>
        /// The layout strings in the static constructor spell these same names as literal text.
        /// Changing a value here without editing those strings breaks the match between a layout
        /// token and its width entry. Matching is case-sensitive, so spellings such as
        /// strSIgnEncode must stay exactly as written. strSpecCode has a width of 2 in all four
        /// width tables but appears in no layout.
        /// </summary>
        public const string strSpecCode = "strSpecCode";
        public const string strVAN = "strVAN";
        public const string strMsg1 = "strMsg1";
        public const string strMsg2 = "strMsg2";
        public const string strMsg3 = "strMsg3";
        public const string strMsg4 = "strMsg4";
        public const string strPinDisFlag = "strPinDisFlag";
        public const string strPinMinLen = "strPinMinLen";
        public const string strPinMaxLen = "strPinMaxLen";
        public const string strPinMsgTime = "strPinMsgTime";
        public const string strResCd = "strResCd";
        public const string strPinLen = "strPinLen";
        public const string strPinData = "strPinData";

        /// <summary>
        /// strTimeOut, iSrPort, iBaudRate and iSrWaitTime have widths in the input tables but
        /// appear in no layout string; iBaudRate, for example, is given 6.
        /// </summary>
        public const string strTimeOut = "strTimeOut";
        public const string iSrPort = "iSrPort";
        public const string iBaudRate = "iBaudRate";
        public const string iSrWaitTime = "iSrWaitTime";
        public const string strRqTime = "strRqTime";
        public const string strRnd = "strRnd";
        public const string strHash = "strHash";
        public const string strSign = "strSign";
        public const string strEncKey = "strEncKey";
        public const string strTrCd = "strTrCd";
        public const string strTxType = "strTxType";
        public const string strTrType = "strTrType";
        public const string strRqAmt = "strRqAmt";
        public const string strTermId = "strTermId";
        public const string strIcTrType = "strIcTrType";
        public const string strAidIndex = "strAidIndex";
        public const string strAidData = "strAidData";
        public const string strEMVData = "strEMVData";
        public const string strETC = "strETC";
        public const string strAccIdx = "strAccIdx";
        public const string strRndN = "strRndN";
        public const string strEncPw = "strEncPw";
        public const string strSelectAid = "strSelectAid";
        public const string strReaderCtrl = "strReaderCtrl";

        /// <summary>
        /// Apart from strEncTrack2, which also has an input width, the names here have widths only
        /// in the output tables. strSwCodeV, for instance, is 16 in the pad output table.
        /// </summary>
        public const string strResMsg = "strResMsg";
        public const string strModuleID = "strModuleID";
        public const string strSwDate = "strSwDate";
        public const string strSwInf = "strSwInf";
        public const string strSwName = "strSwName";
        public const string strSwVer = "strSwVer";
        public const string strSwCodeV = "strSwCodeV";
        public const string strIntegrity = "strIntegrity";
        public const string strEncKeyVer = "strEncKeyVer";
        public const string strKsn = "strKsn";
        public const string strStateEncKeyInfo = "strStateEncKeyInfo";
        public const string strEncTrack2 = "strEncTrack2";
        public const string strFb = "strFb";
        public const string strKRnTime = "strKRnTime";
        public const string strERnTime = "strERnTime";
        public const string strICC = "strICC";
        public const string strCardType = "strCardType";
        public const string strETvr = "strETvr";
        public const string strEArqc = "strEArqc";
        public const string strElad = "strElad";
        public const string strAccCnt = "strAccCnt";
        public const string strMaskAcc = "strMaskAcc";
        public const string strAccInfo = "strAccInfo";
        public const string strEncTrack3 = "strEncTrack3";
        public const string strCBData = "strCBData";
        public const string strICIn = "strICIn";
        public const string strPaycoUuid = "strPaycoUuid";
        public const string strPaycoOtc = "strPaycoOtc";
        public const string strQRBarcode = "strQRBarcode";

        /// <summary>
        /// strSignLen, strSignData and strHashResult appear only in the pad B2 reply, with widths
        /// 2, 1536 and 32. strMaskCardNo is 70 in the dng output table but 30 in the pad input
        /// table.
        /// </summary>
        public const string strSignHashFlag = "strSignHashFlag";
        public const string strSIgnEncode = "strSIgnEncode";
        public const string strMaskCardNo = "strMaskCardNo";
        public const string strWorkKeyIdx = "strWorkKeyIdx";
        public const string strWorkKey = "strWorkKey";
        public const string strSignLen = "strSignLen";
        public const string strSignData = "strSignData";
        public const string strHashResult = "strHashResult";

        /// <summary>
        /// strOtcData appears only in the pad C2 reply, with a width of 1024.
        /// </summary>
        public const string strOtcData = "strOtcData";

        /// <summary>
        /// Maps a dng command code to three layout strings. Index 0 is either a comma-separated
        /// list of names or, for A2, A5 and A9, a single field constant. Index 1 uses names that
        /// have widths in m_dic_dng_in_keys, and index 2 uses names that have widths in
        /// m_dic_dng_out_keys. Tokens are separated by a comma and a space, so splitting on ','
        /// leaves leading spaces to trim. FS stands as its own token, and some names carry an @
        /// prefix.
        /// </summary>
        public static Dictionary<string, string[]> m_dic_dng_pkt;
        /// <summary>
        /// Widths for dng input fields, keyed by name. For example, the A2 index 1 layout
        /// "strRqTime, FS, strETC" resolves to 14 and 50 on either side of the FS token.
        /// </summary>
        public static Dictionary<string, int> m_dic_dng_in_keys;
        /// <summary>
        /// Widths for dng output fields. The A0 reply resolves to strResCd 2, strModuleID 10,
        /// strSwDate 6, strSwInf 4 and strSwName 12, a total of 34 before its closing FS.
        /// </summary>
        public static Dictionary<string, int> m_dic_dng_out_keys;
        /// <summary>
        /// Has the same three-string shape as m_dic_dng_pkt, but for the pad device. An empty
        /// string means no layout at that index, as for every index of ACK, NAK, ESC, EOT, A2, AC
        /// and BC. B2's reply is the only layout with a # prefix, which it puts on strSignLen.
        /// </summary>
        public static Dictionary<string, string[]> m_dic_pad_pkt;
        /// <summary>
        /// Widths for pad input fields. The A3 request begins with strPinDisFlag 1, strPinMaxLen 2
        /// and strMsg1 16, a total of 19, and each later message and strPinMsgTime follows its own
        /// FS.
        /// </summary>
        public static Dictionary<string, int> m_dic_pad_in_keys;
        /// <summary>
        /// Widths for pad output fields. The B4 reply resolves to strPinLen 2, strWorkKeyIdx 2 and
        /// strPinData 49.
        /// </summary>
        public static Dictionary<string, int> m_dic_pad_out_keys;

        /// <summary>
        /// The static constructor runs once, before the first use of any of these dictionaries. A
        /// repeated key in any initializer below makes Add throw; that surfaces as a
        /// TypeInitializationException and leaves the class unusable for the rest of the process.
        /// The fields are public static and not readonly, so any change made to them is seen
        /// process-wide.
        /// </summary>
        static ClsDngSpecData()
        {
            // Each entry must keep exactly three strings so that lookups at indexes 0, 1 and 2
            // stay valid. In A6 the request layout carries strEncTrack2 after an FS with input
            // width 40, while the reply's strEncTrack2 uses output width 70.
            m_dic_dng_pkt = new Dictionary<string, string[]>() {
                { CMD_A0, new string[] { "", "", "@strResCd, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS" } },
                { CMD_A1, new string[] { "", "FS, strETC", "@strResCd, @strIntegrity, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strETC" } },
                { CMD_A2, new string[] { strRqTime, "strRqTime, FS, strETC", "@strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strETC" } },
                { CMD_A3, new string[] { "", "FS, strETC", "@strResCd, @strModuleID, @strSwDate, @strSwInf, @strSwName, @strEncKeyVer, FS, strETC" } },
                { CMD_A4, new string[] { "strRnd, strHash, strSign", "FS, strRnd, FS, strHash, FS, strSign, FS, strETC", "@strResCd, @strModuleID, @strSwDate, @strSwInf, @strSwName, @strEncKeyVer, FS, strKsn, FS, strStateEncKeyInfo, FS, strETC" } },
                { CMD_A5, new string[] { strEncKey, "strEncKey, FS, strETC", "@strResCd, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strETC" } },
                { CMD_A6, new string[] { "strTrType, strTxType, strRqTime", "@strTrType, @strTxType, @strRqTime, FS, strEncTrack2, FS, strETC","@strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strMaskCardNo, FS, strKsn, FS, strEncTrack2, FS, strETC" } },
                { CMD_A7, new string[] { "strIcTrType, strTermId, strRqAmt, strRqTime", "@strIcTrType, @strTermId, @strRqAmt, @strRqTime, FS, strETC","@strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strAidData, FS, strETC" } },
                { CMD_A8, new string[] { "strIcTrType, strTermId, strRqAmt, strRqTime, strAidIndex", "@strIcTrType, @strTermId, @strRqAmt, @strRqTime, @strAidIndex, FS, strETC","@strIcTrType, @strTrType, @strResCd, @strFb, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, @strCardType, @strICC, FS, strMaskCardNo, FS, strKsn, FS, strEncTrack2, FS, strEMVData, FS, strKRnTime, FS, strERnTime, FS, strETC" } },
                { CMD_A9, new string[] { strEMVData, "strEMVData, FS, strETC","@strResCd, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strETvr, FS, strEArqc, FS, strElad, strETC" } },
                { CMD_1A, new string[] { "strTermId, strRqTime", "@strTermId, @strRqTime, FS, strETC", "@strResCd, @strRqTime,, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strAccCnt, FS, strETC" } },
                { CMD_2A, new string[] { "strTermId, strRqTime, strTrType", "@strTermId, @strRqTime, FS, @strTrType, @strAccIdx, @strRndN, @strEncPw, FS, strETC", "@strResCd, @strRqTime,, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strMaskAcc, FS, strKsn, FS, strEncTrack2, FS, strEncTrack3, FS, strKRnTime, FS, strERnTime, FS, strETC" } },
                { CMD_3A, new string[] { "strTermId, strRqTime, strRndN, strEncPw", "@strTermId, @strRqTime, FS, @strRndN, @strEncPw, FS, strETC", "@strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strAccCnt, FS, strAccInfo, FS, strETC" } },
                { CMD_4A, new string[] { "strTermId, strRqTime", "@strTermId, @strRqTime, FS, strETC", "@strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strICIn, FS, strETC" } },
                { CMD_5A, new string[] { "strRqTime, strSelectAid", "@strRqTime, FS, strSelectAid, FS, strETC", "@strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strETC" } },
                { CMD_6A, new string[] { "strTrType, strTermId, strRqAmt, strRqTime", "@strTrType, @strTermId, @strRqAmt, @strRqTime, FS, strEMVData, FS, strETC", "@strTrType, @strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strKsn, FS, strEMVData, FS, strKRnTime, FS, strERnTime, FS, strETC" } },
                { CMD_7A, new string[] { "", "", "@strIcTrType, @strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strPaycoUuid, FS, strPaycoOtc, FS, strKRnTime, FS, strERnTime, FS, strETC" } },
                { CMD_8A, new string[] { "strRqTime, strReaderCtrl", "@strRqTime, FS, strReaderCtrl, FS, strETC", "@strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strReaderCtrl, FS, strETC" } },
                { CMD_9A, new string[] { "", "@strTrType, @strRqTime, FS, strETC", "@strTrType, @strResCd, @strRqTime, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strQRBarcode, FS, strKRnTime, FS, strERnTime, FS, strETC" } },
                { CMD_AF, new string[] { "", "", "@strResCd" } }
            };

            // One name can have different widths in different tables. strTrType is 1 here but 2 in
            // m_dic_pad_in_keys, and strETC is 50 here but 128 for the pad. Widths must therefore
            // come from the table for the same device and direction.
            m_dic_dng_in_keys = new Dictionary<string, int>() {
                { strSpecCode,2 },{ strTimeOut,10 },{ iSrPort,2 },{ iBaudRate,6 },{ iSrWaitTime,2 },{ strRqTime,14 }
                ,{ strRnd,64 },{ strHash, 64 }    ,{ strSign, 512 }  ,{ strEncKey, 144 },{ strEncTrack2 ,40},{ strTxType ,1}
                ,{ strTrType ,1},{ strRqAmt ,9},{ strTermId ,10},{ strIcTrType ,1},{ strAidData ,160},{ strAidIndex ,1}
                ,{ strEMVData ,1024},{ strETC ,50},{ strAccIdx ,2},{ strRndN ,16},{ strEncPw ,16},{ strSelectAid ,20}
                ,{ strReaderCtrl ,2 }
            };

            // strRqTime is 14 in both dng tables, so an A2 request and its reply use the same time
            // width. The widest dng output fields are strEMVData and strQRBarcode, at 1024 each.
            m_dic_dng_out_keys = new Dictionary<string, int>() {
                { strSpecCode,2 },{ strResCd,2 },{ strResMsg,50 },{ strModuleID,10 },{ strSwDate,6 },{ strSwInf,4 }
                ,{ strSwName,12 },{ strIntegrity,1 },{ strRqTime, 14 },{ strEncKeyVer,2 },{ strKsn,20 },{ strStateEncKeyInfo,512 }
                ,{ strMaskCardNo,70},{ strEncTrack2,70 },{ strAidIndex,1 },{ strAidData,160 },{ strIcTrType,1},{ strTrType,1}
                ,{ strFb,2},{ strEMVData,1024 },{ strETC,50 },{ strKRnTime,6 },{ strERnTime,6 },{ strICC,4 },{ strCardType,2 }
                ,{ strETvr,10 },{ strEArqc,16 },{ strElad,40 },{ strAccCnt,2 },{ strRndN,16 },{ strMaskAcc,54 },{ strAccInfo,180}
                ,{ strEncTrack3,256},{ strCBData,256 },{ strICIn,2},{ strReaderCtrl,2 },{ strPaycoUuid,64 },{ strPaycoOtc,70 }
                ,{ strQRBarcode,1024 }
            };

            // C2 is the only pad command with both a request and a reply layout, and each of the
            // two ends with strETC at 128.
            m_dic_pad_pkt = new Dictionary<string, string[]>()
            {
                { CMD_ACK, new string[] { "",""        ,""}},
                { CMD_NAK, new string[] { "",""        ,""}},
                { CMD_ESC, new string[] { "",""        ,""}},
                { CMD_EOT, new string[] { "",""        ,""}},
                { CMD_A0 , new string[] { strVAN,"@strVAN" ,"" } },
                { CMD_A1 , new string[] { "","@strSignHashFlag, @strSIgnEncode, @strWorkKey, @strMsg1, FS, @strMsg2, FS, @strMsg3, FS, @strMsg4" ,"" } },
                { CMD_A2 , new string[] { "","",""}},
                { CMD_A3 , new string[] { "","@strPinDisFlag, @strPinMaxLen, @strMsg1, FS, @strMsg2, FS, @strMsg3, FS, @strMsg4, FS, @strPinMsgTime",""}},
                { CMD_A4 , new string[] { "","strMaskCardNo, FS, @strWorkKeyIdx, @strWorkKey, @strPinMinLen, @strPinMaxLen, @strMsg1, FS, @strMsg2, FS, @strMsg3, FS, @strMsg4, FS, @strPinMsgTime",""}},
                { CMD_AC , new string[] { "","",""}},
                { CMD_B2 , new string[] { "","","@strSwCodeV, #strSignLen, strSignData, FS, strHashResult"}},
                { CMD_B3 , new string[] { "","","@strPinLen, strPinData"}},
                { CMD_B4 , new string[] { "","","@strPinLen, @strWorkKeyIdx, strPinData"}},
                { CMD_BC , new string[] { "","",""}},
                { CMD_C2 , new string[] { "","@strTrType, @strMsg1, FS, @strMsg2, FS, @strMsg3, FS, @strMsg4, FS, strETC","@strTxType, @strResCd, @strModuleID, @strSwDate, @strSwInf, @strSwName, FS, strOtcData, FS, strETC" }}
            };

            // strMsg1 through strMsg4 each have width 16. Each sits in its own FS-delimited
            // segment in A1, A3, A4 and C2.
            m_dic_pad_in_keys = new Dictionary<string, int>() {
                { strSpecCode,2 },{ strVAN,2 },{ strTimeOut,10 },{ strMsg1,16 },{ strMsg2,16 },{ strMsg3,16 },{ strMsg4,16 }
                ,{ strPinDisFlag,1 },{ strPinMinLen,2 },{ strPinMaxLen,2 },{ strPinMsgTime,2 },{ strMaskCardNo,30 },{ strWorkKeyIdx,2 }
                ,{ strWorkKey,16 },{ strSIgnEncode,1},{ strSignHashFlag,1},{ strTrType,2 },{ strETC,128 }
            };

            // strSignData, at 1536, is the widest pad field. Together with strSwCodeV 16,
            // strSignLen 2 and strHashResult 32, the named widths of the B2 reply total 1586.
            m_dic_pad_out_keys = new Dictionary<string, int>() {
                { strSpecCode,2 },{ strResCd,2 },{ strSwCodeV,16 },{ strPinLen,2 },{ strPinData,49 },{ strSignLen,2 },{ strSignData,1536 }
                ,{ strHashResult, 32 },{ strWorkKeyIdx, 2 },{ strTxType, 2 },{ strModuleID, 10 },{ strSwDate, 6 },{ strSwInf, 4 },{ strSwName, 12 }
                ,{ strOtcData,1024 },{ strETC,128 }
            };
        }
    }
}
