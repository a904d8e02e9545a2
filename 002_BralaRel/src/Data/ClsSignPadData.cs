using System;
using System.Windows.Forms;

namespace BralaRel.Data
{
    /// <summary>
    /// Holds one sign-pad or PIN-pad session: the display settings going in, and the result code,
    /// message, signature and PIN coming back. Init must be called before reuse, because the string
    /// properties start out null.
    /// </summary>
    public class ClsSignPadData
    {
        /// <summary>
        /// 인증정보 initialize
        /// </summary>
        public void Init()
        {
            // Every flag and result is cleared, so nothing from a previous card or signature
            // carries into the next session.
            Hidden = false;
            PinSignBtn = false;
            EncPin = false;
            MaskPin = false;
            ResCd = "";
            ResMsg = "";
            EncSignData = "";
            SignBMPFilePath = "";
            CardNo = "";
            PinLen = "";
            PinData = "";
            InfoMsg = "";
            SignPadMsg1 = "";
            SignPadMsg2 = "";
            SignPadMsg3 = "";
            SignPadMsg4 = "";
            // The PIN length limits are kept as two-digit strings, "01" to "32", not as numbers.
            // Any replacement value should keep the same two-character form.
            PinMinLen = "01";
            PinMaxLen = "32";
            // TimeOut is the only numeric setting and defaults to 30.
            TimeOut = 30;
            // Null leaves the choice of monitor open. Set it to a Screen to pin the pad window to
            // a specific display.
            Pop_Screen = null;
            Target = "";
            SelfYN = "";
        }

        /// <summary>
        /// 팝업될 대상
        /// </summary>
        public String Target { get; set; }
        /// <summary>
        /// 단독주유기 거래 여부
        /// </summary>
        public String SelfYN { get; set; }
        /// <summary>
        /// 팝업될 모니터 정보
        /// </summary>
        public Screen Pop_Screen { get; set; }

        /// <summary>
        /// 타임아웃
        /// </summary>
        public Int32 TimeOut { get; set; }

        /// <summary>
        /// 암호화핀 사용 여부
        /// </summary>
        public bool EncPin { get; set; }
        /// <summary>
        /// 마스킹 핀 사용여부
        /// </summary>
        public bool MaskPin { get; set; }
        /// <summary>
        /// 핀없이 서명받기 버튼 사용여부
        /// </summary>
        public bool PinSignBtn { get; set; }

        /// <summary>
        /// 서명패드 재전송(창켜짐 방지)
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// 사인패드에서 수집한 응답코드
        /// </summary>
        public String ResCd { get; set; }
        /// <summary>
        /// 사인패드에서 수집한 응답메시지
        /// </summary>
        public String ResMsg { get; set; }

        /// <summary>
        /// [암호화]서명데이터
        /// </summary>
        public String EncSignData { get; set; }
        /// <summary>
        /// 서명한 서명BMP파일경로
        /// </summary>
        public String SignBMPFilePath { get; set; }

        /// <summary>
        /// 핀 최소길이
        /// </summary>
        public String PinMinLen { get; set; }
        /// <summary>
        /// 핀 최대길이
        /// </summary>
        public String PinMaxLen { get; set; }
        /// <summary>
        /// 핀입력길이
        /// </summary>
        public String PinLen { get; set; }

        /// <summary>
        /// (암호화)핀 정보
        /// </summary>
        public String PinData { get; set; }
        /// <summary>
        /// 카드번호
        /// </summary>
        public String CardNo { get; set; }

        /// <summary>
        /// 서명패드에 표시될 FOOTER MSG
        /// </summary>
        public String InfoMsg { get; set; }
        /// <summary>
        /// 서명패드에 표시될 MSG1
        /// </summary>
        public String SignPadMsg1 { get; set; }
        /// <summary>
        /// 서명패드에 표시될 MSG2
        /// </summary>
        public String SignPadMsg2 { get; set; }
        /// <summary>
        /// 서명패드에 표시될 MSG3
        /// </summary>
        public String SignPadMsg3 { get; set; }
        /// <summary>
        /// 서명패드에 표시될 MSG4
        /// </summary>
        public String SignPadMsg4 { get; set; }
    }
}
