using System.Collections.Generic;

using BralaRel.Data;
using BralaRel.Spec;

namespace BralaRel.Define
{
    /// <summary>
    /// A named code (result code or device command).
    /// </summary>
    public class ClsCodeInfo
    {
        /// <summary>
        /// Set once in the constructor, so a shared instance such as RES_CODE_OK can never be
        /// changed by a caller.
        /// </summary>
        public readonly string CODE;

        public ClsCodeInfo(string param_s_code)
        {
            CODE = param_s_code;
        }
    }

    /// <summary>
    /// Result codes this agent sends and their messages, one table per origin: VCAT (the agent
    /// itself), DONGLE (reader / sign pad link, 2 digits) and CAT (card terminal link).
    /// </summary>
    public static class ClsCode
    {
        /// <summary>
        /// The same code can mean different things in different tables (VCAT and CAT both use
        /// "0000"), so every lookup names its origin. The DONGLE table uses two-digit codes.
        /// </summary>
        private static readonly Dictionary<ClsEnum.ENUM_RES_CODE, Dictionary<string, string>> m_dic_res_msg = new Dictionary<ClsEnum.ENUM_RES_CODE, Dictionary<string, string>>()
        {
            { ClsEnum.ENUM_RES_CODE.VCAT, new Dictionary<string, string>()
                {
                    { "0000", "정상처리되었습니다." },
                    { "R101", "서명 처리 중 오류가 발생하였습니다." },
                    { "R102", "서명 이미지 생성에 실패하였습니다." },
                    { "R104", "입력 데이터 암호화에 실패하였습니다." },
                    { "R105", "리더기 요청에 실패하였습니다." },
                    { "R106", "리더기 응답 데이터가 올바르지 않습니다." },
                    { "R107", "처리할 수 없는 요청입니다." },
                    { "R108", "결제 진행중인 거래가 있습니다." },
                    { "R109", "직전거래 처리에 실패하였습니다." },
                    { "R110", "요청 데이터가 올바르지 않습니다." },
                    { "R111", "입력 데이터 형식이 올바르지 않습니다." },
                    { "R112", "금액 정보가 올바르지 않습니다." },
                    { "R203", "사용자가 거래를 취소하였습니다." },
                    { "R204", "서명패드 요청에 실패하였습니다." },
                    { "R205", "VAN 통신에 실패하였습니다." },
                    { "R206", "망취소 처리되었습니다." },
                    { "R207", "망취소에 실패하였습니다." },
                    { "R209", "무결성 점검에 실패한 리더기입니다." },
                    { "R210", "가맹점 정보가 없습니다." },
                    { "R211", "OTC 번호가 없습니다." },
                    { "R212", "단말기 번호가 없습니다." },
                    { "R213", "다중 계좌 카드는 사용할 수 없습니다." },
                    { "R214", "입력 시간이 초과되었습니다." },
                    { "R215", "거래 고유번호가 없습니다." },
                    { "R219", "IC 카드를 삽입하여 주십시오." },
                    { "R220", "사용할 수 없는 카드입니다." },
                    { "R221", "가맹점 다운로드 정보가 없습니다." },
                    { "R222", "사업자번호가 없습니다." },
                    { "R223", "서명 입력 시간이 초과되었습니다." },
                    { "R224", "바코드 사용 설정이 되어 있지 않습니다." },
                    { "R225", "PAYON 사용 설정이 필요한 리더기입니다." },
                    { "R999", "전문포맷이 부정확합니다." },
                    { "BT00", "서명으로 진행합니다." },
                    { "BT01", "신용 IC 거래를 선택하였습니다." },
                    { "BT02", "현금 IC 거래를 선택하였습니다." },
                    { "NC00", "VAN 통신실패 (망취소 처리)" },
                    { "NC01", "발급사인증 실패 (망취소 처리)" },
                    { "NC02", "VAN 통신실패 (망취소 실패)" },
                    { "NC03", "발급사인증 실패 (망취소 실패)" },
                }
            },
            { ClsEnum.ENUM_RES_CODE.DONGLE, new Dictionary<string, string>()
                {
                    { "00", "정상처리되었습니다." },
                    { "33", "리더기 수신전문 LRC 오류" },
                    { "40", "리더기 통신 오류" },
                    { "41", "리더기 수신전문 형식 오류" },
                    { "42", "리더기 수신전문 파싱 오류" },
                    { "91", "리더기 응답 시간 초과" },
                    { "93", "바코드 리더기 포트를 열 수 없습니다." },
                    { "97", "서명패드 입력 시간 초과" },
                    { "99", "리더기 처리 중 오류가 발생하였습니다." },
                }
            },
            { ClsEnum.ENUM_RES_CODE.CAT, new Dictionary<string, string>()
                {
                    { "0000", "정상처리되었습니다." },
                    { "XX50", "취소할 단말기 거래가 없습니다." },
                    { "XX51", "단말기 포트를 열 수 없습니다." },
                    { "XX90", "단말기 통신 오류가 발생하였습니다." },
                    { "XX91", "승인 후 단말기 응답 시간이 초과되었습니다." },
                    { "XX95", "SERIAL/TCP 수신데이터 처리 오류" },
                    { "XX96", "단말기 응답 시간이 초과되었습니다." },
                    { "XX98", "SERIAL/TCP 송신 처리 오류" },
                    { "XX99", "거래시도중 오류가 발생하였습니다." },
                    { "XXXX", "수신 전문 내 명령어 코드 오류입니다." },
                }
            },
        };

        /// <summary>
        /// The CAT codes' texts under POS_LANG en-US, where ClsBizCatEvent prefers them to the
        /// terminal's lines.
        /// </summary>
        private static readonly Dictionary<string, string> m_dic_cat_msg_en = new Dictionary<string, string>()
        {
            { "0000", "Processed successfully." },
            { "XX50", "There is no terminal transaction to cancel." },
            { "XX51", "Cannot open the terminal port." },
            { "XX90", "A terminal communication error occurred." },
            { "XX91", "The terminal response timed out after approval." },
            { "XX95", "SERIAL/TCP receive data processing error" },
            { "XX96", "The terminal response timed out." },
            { "XX98", "SERIAL/TCP send processing error" },
            { "XX99", "An error occurred during the transaction." },
            { "XXXX", "Invalid command code in the received message." },
        };

        /// <summary>
        /// This is "00", the two-digit DONGLE success code, not VCAT's "0000".
        /// ClsPosCode.strResCdSuccess and ClsDongleSpec.ParseSpec rely on the two-digit form.
        /// </summary>
        public static readonly ClsCodeInfo RES_CODE_OK = new ClsCodeInfo("00");
        public static readonly ClsCodeInfo RES_CODE_R104 = new ClsCodeInfo("R104");
        public static readonly ClsCodeInfo RES_CODE_R203 = new ClsCodeInfo("R203");
        public static readonly ClsCodeInfo RES_CODE_R204 = new ClsCodeInfo("R204");
        public static readonly ClsCodeInfo RES_CODE_R214 = new ClsCodeInfo("R214");
        public static readonly ClsCodeInfo RES_CODE_BT00 = new ClsCodeInfo("BT00");

        /// <summary>
        /// Message of a result code in the table of its origin. A code not in that table gives a
        /// message naming the code, or "" when param_b_unknown is false, so that the caller can
        /// fall back to text of its own (the terminal's lines, for CAT).
        /// </summary>
        public static string GetResMsg(string param_s_code, ClsEnum.ENUM_RES_CODE param_enum, bool param_b_unknown = true)
        {
            string s_msg;
            // Only CAT is translated. VCAT and DONGLE codes stay Korean under en-US. The match is
            // exact and case-sensitive, so "en-us" gets Korean text. A CAT code added only to the
            // Korean table counts as unknown under en-US. An origin missing from m_dic_res_msg
            // throws KeyNotFoundException.
            var dic_msg = (param_enum == ClsEnum.ENUM_RES_CODE.CAT && ClsConfig.m_sPOS_LANG == "en-US") ? m_dic_cat_msg_en : m_dic_res_msg[param_enum];
            // The null check keeps TryGetValue from throwing on a null key. A null code falls
            // through to the unknown message, which then reads "...[]".
            if (param_s_code != null && dic_msg.TryGetValue(param_s_code, out s_msg))
            {
                return s_msg;
            }

            // For example, GetResMsg("R300", VCAT) gives "정의되지 않은 응답코드입니다.[R300]". The same call
            // with param_b_unknown false gives "".
            return param_b_unknown ? string.Format("정의되지 않은 응답코드입니다.[{0}]", param_s_code) : "";
        }
    }

    /// <summary>
    /// Sign pad commands and reply keys, named after ClsDngSpecData's values.
    /// </summary>
    public static class ClsPosCode
    {
        public const string strSpecCode = ClsDngSpecData.strSpecCode;
        public const string strResCd = ClsDngSpecData.strResCd;
        /// <summary>
        /// Static readonly rather than const because the value comes from a field. It must equal
        /// the "00" that reader replies carry as strResCd.
        /// </summary>
        public static readonly string strResCdSuccess = ClsCode.RES_CODE_OK.CODE;

        public static readonly ClsCodeInfo POS_CMD_A0 = new ClsCodeInfo(ClsDngSpecData.CMD_A0);   // 초기화
        public static readonly ClsCodeInfo POS_CMD_A3 = new ClsCodeInfo(ClsDngSpecData.CMD_A3);   // 일반 핀 입력 요청
        public static readonly ClsCodeInfo POS_CMD_A4 = new ClsCodeInfo(ClsDngSpecData.CMD_A4);   // 암호화 핀 입력 요청
        public static readonly ClsCodeInfo POS_CMD_B3 = new ClsCodeInfo(ClsDngSpecData.CMD_B3);   // 일반 핀 응답
        public static readonly ClsCodeInfo POS_CMD_B4 = new ClsCodeInfo(ClsDngSpecData.CMD_B4);   // 암호화 핀 응답
        public static readonly ClsCodeInfo POS_CMD_B6 = new ClsCodeInfo(ClsDngSpecData.CMD_B6);   // 실시간 핀 입력
    }
}
