/*
 * Holds the program's shared constants and code tables: one window-message base and enums whose
 * members mostly carry a System.ComponentModel Description string. In most code enums the
 * Description is the code text, while the integer comes from declaration order. So the same name,
 * such as T01, F02 or APPROVE, has a different number in each enum, and casting one enum to
 * another lands on a different member. The transaction-type enums instead set each value equal to
 * its Description digits. The message enums are offsets from WM_APP or fixed bands, so their
 * numbers stay fixed as members are added.
 */
using System.ComponentModel;

namespace BralaRel.Define
{
    /// <summary>
    /// Static holder only: every member is a constant or a nested enum, so there is no state to set
    /// up and callers name them as ClsEnum.X.
    /// </summary>
    public static class ClsEnum
    {
        /// <summary>
        /// 윈도우 메시지
        /// </summary>
        public const int WM_APP = 0x8000;

        /// <summary>
        /// Values run 0 to 2, but each Description is a four-digit job code, so the stored integer
        /// and the code text differ: LogDel is 1 but "1000".
        /// </summary>
        public enum ENUM_BATCH
        {
            [Description("0000")]
            Restart = 0,//VCAT 재시작
            [Description("1000")]
            LogDel = 1,//로그파일 삭제
            [Description("1001")]
            LogSend = 2,//로그파일 보내기
        }
        /// <summary>
        /// Only NONE is set; the rest count up in order, so PRT is 1, T01 is 2, E01 is 7 and E25 is
        /// 31. Each Description repeats the member name, and NONE's empty Description means no
        /// code. Inserting a member shifts every later value.
        /// </summary>
        public enum ENUM_CAT_PROC_CD
        {
            [Description("")]
            NONE = 0,
            [Description("PRT")]
            PRT,
            [Description("T01")]
            T01,
            [Description("T03")]
            T03,
            [Description("T04")]
            T04,
            [Description("TTC")]
            TTC,
            [Description("TBS")]
            TBS,
            [Description("E01")]
            E01,
            [Description("E02")]
            E02,
            [Description("E03")]
            E03,
            [Description("E04")]
            E04,
            [Description("E05")]
            E05,
            [Description("E06")]
            E06,
            [Description("E07")]
            E07,
            [Description("E08")]
            E08,
            [Description("E09")]
            E09,
            [Description("E10")]
            E10,
            [Description("E11")]
            E11,
            [Description("E12")]
            E12,
            [Description("E13")]
            E13,
            [Description("E14")]
            E14,
            [Description("E15")]
            E15,
            [Description("E16")]
            E16,
            [Description("E17")]
            E17,
            [Description("E18")]
            E18,
            [Description("E19")]
            E19,
            [Description("E20")]
            E20,
            [Description("E21")]
            E21,
            [Description("E22")]
            E22,
            [Description("E23")]
            E23,
            [Description("E24")]
            E24,
            [Description("E25")]
            E25,
        }
        /// <summary>
        /// Uses names from ENUM_PROC_CD but numbers them separately: F02 is 1 here and 5 in
        /// ENUM_PROC_CD. Map between the two by name or Description, not by the integer.
        /// </summary>
        public enum ENUM_CHECK_PROC_CD
        {
            [Description("")]
            NONE = 0,
            [Description("F02")]
            F02,
            [Description("A01")]
            A01,
            [Description("A02")]
            A02,
            [Description("A11")]
            A11,
            [Description("C01")]
            C01,
            [Description("C02")]
            C02,
            [Description("M01")]
            M01,
            [Description("M02")]
            M02,
        }
        /// <summary>
        /// Unlike the code enums, the Descriptions are Korean display labels (not applicable,
        /// security reader, barcode) rather than codes.
        /// </summary>
        public enum ENUM_MEDIA_CD
        {
            [Description("해당없음")]
            NONE = 0,
            [Description("보안리더기")]
            IC,
            [Description("바코드")]
            BAR,
        }
        /// <summary>
        /// Each Description is the matching ENUM_WORK_CD code with its third digit turned from 0 to
        /// 1; APPROVE is "0100" there and "0110" here. The integers agree only for APPROVE through
        /// ALP_APPROVE (1 to 3), since APPSAVE is 4 here but 13 in ENUM_WORK_CD.
        /// </summary>
        public enum ENUM_NET_WORK_CD
        {
            [Description("")]
            NONE = 0,
            [Description("0110")]
            APPROVE,
            [Description("0111")]
            SCH_APPROVE,
            [Description("0112")]
            ALP_APPROVE,

            [Description("1110")]
            APPSAVE,//적립 승인
            [Description("2110")]
            APPUSE,//사용 승인
            [Description("3110")]
            APPSALE,//적립&사용 승인
        }
        /// <summary>
        /// R01 to R06 take 1 to 6, then T01 is 7, so the same T01 is 2 in ENUM_CAT_PROC_CD and 27
        /// in ENUM_PROC_CD.
        /// </summary>
        public enum ENUM_NOT_BTC_PROC_CD
        {
            [Description("")]
            NONE = 0,
            [Description("R01")]
            R01,
            [Description("R02")]
            R02,
            [Description("R03")]
            R03,
            [Description("R04")]
            R04,
            [Description("R05")]
            R05,
            [Description("R06")]
            R06,
            [Description("T01")]
            T01,
            [Description("T02")]
            T02,
            [Description("T03")]
            T03,
            [Description("T04")]
            T04,
            [Description("TTC")]
            TTC,
            [Description("TBS")]
            TBS,
        }
        /// <summary>
        /// T01 is 1 and TBS is 2 here, again different numbers from the same names in the other
        /// code enums.
        /// </summary>
        public enum ENUM_NOT_BTS_PROC_CD
        {
            [Description("")]
            NONE = 0,
            [Description("T01")]
            T01,
            [Description("TBS")]
            TBS,
        }
        /// <summary>
        /// Each value is set equal to its two-digit Description, so (int)BARCODE is 80 and its code
        /// is "80"; NONE is 0 with an empty code. Members shared with ENUM_TX_TYPE have the same
        /// numbers there. MPad_KEY_IN (19) has no counterpart, so a cast of it names no
        /// ENUM_TX_TYPE member.
        /// </summary>
        public enum ENUM_POSIN_TX_TYPE
        {
            [Description("")]
            NONE = 0,
            [Description("10")]
            KEY_IN = 10,
            [Description("19")]
            MPad_KEY_IN = 19,
            [Description("80")]
            BARCODE = 80,
            [Description("81")]
            OTC = 81,
            [Description("82")]
            OTC_KEY_IN = 82,
            [Description("85")]
            OTC_FACE = 85,
            [Description("90")]
            BC_QR = 90,
        }
        /// <summary>
        /// The full code list runs in the order D, F, A, C, M, R, T, with values taken from
        /// position: D01 1, F01 4, A01 8, C01 16, M01 19, R01 21, T01 27, TBS 32.
        /// </summary>
        public enum ENUM_PROC_CD
        {
            [Description("")]
            NONE = 0,
            [Description("D01")]
            D01,
            [Description("D03")]
            D03,
            [Description("D04")]
            D04,
            [Description("F01")]
            F01,
            [Description("F02")]
            F02,
            [Description("F03")]
            F03,
            [Description("F04")]
            F04,
            [Description("A01")]
            A01,
            [Description("A02")]
            A02,
            [Description("A11")]
            A11,
            [Description("A13")]
            A13,
            [Description("A14")]
            A14,
            [Description("A16")]
            A16,
            [Description("A17")]
            A17,
            [Description("A18")]
            A18,
            [Description("C01")]
            C01,
            [Description("C02")]
            C02,
            [Description("C06")]
            C06,
            [Description("M01")]
            M01,
            [Description("M02")]
            M02,
            [Description("R01")]
            R01,
            [Description("R02")]
            R02,
            [Description("R03")]
            R03,
            [Description("R04")]
            R04,
            [Description("R05")]
            R05,
            [Description("R06")]
            R06,
            [Description("T01")]
            T01,
            [Description("T02")]
            T02,
            [Description("T03")]
            T03,
            [Description("T04")]
            T04,
            [Description("TTC")]
            TTC,
            [Description("TBS")]
            TBS,
        }
        /// <summary>
        /// IFDLL is 0 and the others follow. The Description holds a DLL file name for IFDLL and a
        /// plain name for the other two.
        /// </summary>
        public enum ENUM_PROGRAM
        {
            /// <summary>
            /// 스펙
            /// </summary>
            [Description("libRENMETOSecure.dll")]
            IFDLL = 0,
            /// <summary>
            /// 업데이트
            /// </summary>
            [Description("VCAT")]
            UPDATE,
            /// <summary>
            /// 무결성 체크 외 PROC
            /// </summary>
            [Description("DONGLE")]
            PROC
        }
        /// <summary>
        /// Each Description is four letters equal to the member name; values run from NONE 0 to
        /// PEND 10.
        /// </summary>
        public enum ENUM_PRT_WORK_CD
        {
            [Description("")]
            NONE = 0,
            [Description("PRTC")]
            PRTC,
            [Description("BYPS")]
            BYPS,
            [Description("INIT")]
            INIT,
            [Description("LMSG")]
            LMSG,
            [Description("BARC")]
            BARC,
            [Description("PBMP")]
            PBMP,
            [Description("CRLF")]
            CRLF,
            [Description("PPCT")]
            PPCT,
            [Description("OPEN")]
            OPEN,
            [Description("PEND")]
            PEND,
        }
        /// <summary>
        /// AUTO is 0, so a field of this type that is never set reads as AUTO. The Descriptions are
        /// Korean labels: auto, manual, POS, settings, new.
        /// </summary>
        public enum ENUM_REQ_INFO  // 요청처 정보
        {
            [Description("자동")]
            AUTO = 0,
            [Description("수동")]
            MANUAL,
            [Description("포스")]
            POS,
            [Description("설정")]
            CONFIG,
            [Description("생성")]
            NEW,
        }
        /// <summary>
        /// There is no NONE member here: CAT is 0 and is also the default value of a field of this
        /// type.
        /// </summary>
        public enum ENUM_RES_CODE  // 무결성점검 처리기관
        {
            [Description("CAT")]
            CAT,
            [Description("VCAT")]
            VCAT,
            [Description("DONGLE")]
            DONGLE,
        }
        /// <summary>
        /// NONE keeps the Description "NONE", not the empty string the other code enums use for
        /// their NONE.
        /// </summary>
        public enum ENUM_TCP_TYPE
        {
            [Description("NONE")]
            NONE = 0,
            [Description("HTTP")]
            HTTP,
            [Description("WS")]
            WS,
            [Description("TCP")]
            TCP
        }
        /// <summary>
        /// As in ENUM_POSIN_TX_TYPE, each value equals its Description digits (IC 30, FALLBACK 60),
        /// with gaps between them. A cast from an unlisted number such as 40 still succeeds but
        /// names no member.
        /// </summary>
        public enum ENUM_TX_TYPE   // 거래구분
        {
            [Description("")]
            NONE = 0,
            [Description("10")]
            KEY_IN = 10,
            [Description("20")]
            SWIPE = 20,
            [Description("21")]
            NFC_3SPAY = 21,
            [Description("23")]
            PAYON = 23,
            [Description("30")]
            IC = 30,
            [Description("31")]
            JUST_TOUCH = 31,
            [Description("32")]
            IC_CONTACTLESS = 32,
            [Description("60")]
            FALLBACK = 60,
            [Description("80")]
            BARCODE = 80,
            [Description("81")]
            OTC = 81,
            [Description("82")]
            OTC_KEY_IN = 82,
            [Description("85")]
            OTC_FACE = 85,
            [Description("90")]
            BC_QR = 90,
        }
        /// <summary>
        /// The Descriptions are Korean display names, and values count from NONE 0 to LPAY 7.
        /// </summary>
        public enum ENUM_BARCODE_TYPE
        {
            [Description("")]
            NONE = 0,
            [Description("SSG페이")]
            SSGPAY,
            [Description("제로페이")]
            ZEROPAY,
            [Description("카카오페이")]
            KAKAOPAY,
            [Description("알리페이")]
            ALIPAY,
            [Description("BCQR")]
            BC_QR,
            [Description("APP카드")]
            CARD_APP,
            [Description("L페이")]
            LPAY,
        }
        /// <summary>
        /// Values follow position, not the Description, so the codes are out of numeric order:
        /// SEARCH "4100" is 7, REQ_TOKEN "9100" is 12, APPSAVE "1100" is 13. SCH_CANCEL through
        /// REQ_OT_BILL have no Description and take 19 to 22. REQ_OT is assigned APPROVE, so both
        /// are the value 1. They compare equal, they cannot be separate cases in one switch, and
        /// ToString on that value may give either name.
        /// </summary>
        public enum ENUM_WORK_CD
        {
            [Description("")]
            NONE = 0,
            [Description("0100")]
            APPROVE,
            [Description("0101")]
            SCH_APPROVE,
            [Description("0102")]
            ALP_APPROVE,
            [Description("0103")]
            ALP_NETCAN,
            [Description("0420")]
            CANCEL,
            [Description("0430")]
            NET_CANCEL,
            [Description("4100")]
            SEARCH,
            [Description("4110")]
            TBC_SEARCH,
            [Description("4102")]
            DEALSCH,
            [Description("4107")]
            BINSCH,
            [Description("8100")]
            QRSCH,
            [Description("9100")]
            REQ_TOKEN,
            /// <summary>
            /// The point codes repeat one shape: approval x100 with cancel x420, as CANSAVE "1420"
            /// pairs with APPSAVE "1100", matching APPROVE "0100" and CANCEL "0420".
            /// </summary>
            [Description("1100")]
            APPSAVE, //적립 승인
            [Description("2100")]
            APPUSE, //사용 승인
            [Description("3100")]
            APPSALE, //적립&사용 승인
            [Description("1420")]
            CANSAVE, //적립 취소
            [Description("2420")]
            CANUSE, //사용 취소
            [Description("3420")]
            CANSALE, //적립&사용 취소

            // Kinds that the code handles but whose wire codes appear nowhere here.
            SCH_CANCEL,
            /// <summary>
            /// Numbering continues without a gap after SCH_CANCEL (19): NEXTCANCEL is 20, INQCANCEL
            /// 21, REQ_OT_BILL 22.
            /// </summary>
            NEXTCANCEL,
            INQCANCEL,
            REQ_OT_BILL,

            // 신용 승인 요청: the approval's own code (ClsBizCard treats APPROVE as a PIN/sign case)
            [Description("0100")]
            REQ_OT = APPROVE,
        }
        /// <summary>
        /// The values 1, 2, 4 and 8 are single bits, the same as the Win32 KEYEVENTF keyboard-input
        /// flags, so they can be combined with |. Without [Flags], ToString of a combination prints
        /// the number.
        /// </summary>
        public enum KeyEvent
        {
            KEYEVENT_NONE = 0,
            KEYEVENT_EXTENDEDKEY = 1,
            KEYEVENT_KEYUP = 2,
            KEYEVENT_UNICODE = 4,
            KEYEVENT_SCANCODE = 8
        }
        // 자식창 활성화 시 상태 변경
        public enum POPUP_RESULT
        {
            /// <summary>
            /// TIMEOUT sits at 99, away from NO 0 and YES 1. Because NO is 0, a result that is
            /// never set reads as NO, not TIMEOUT.
            /// </summary>
            TIMEOUT = 99,
            NO = 0,
            YES = 1,
        }
        /// <summary>
        /// Values start at 1 and there is no 0 member, so default(SETTING_TAB_INDEX) is 0 and names
        /// no tab.
        /// </summary>
        public enum SETTING_TAB_INDEX
        {
            [Description("부가기능")]
            SHOP_INFO = 1,// 가맹점정보
            [Description("부가기능")]
            FUNCTION_INFO = 2,// 부가기능
        }
        /// <summary>
        /// These are plain integers, not WM_APP offsets, in three bands: 10000s for popups, 20000s
        /// for card-reading and payment-entry steps (IC, fallback, MS, NFC, QR), and 21000s for pad
        /// input and the CDN download. Each Description is the Korean step label.
        /// </summary>
        public enum WM_COPY_DATA
        {
            /// <summary>
            /// 확인안됨
            /// </summary>
            [Description("확인안됨")]
            WM_COPYDATA_NONE = 10000,
            /// <summary>
            /// 안내팝업
            /// </summary>
            [Description("안내팝업")]
            WM_COPYDATA_POPUP = 10001,
            /// <summary>
            /// 선택팝업
            /// </summary>
            [Description("선택팝업")]
            WM_COPYDATA_POPUP_YN = 10002,
            /// <summary>
            /// 진행팝업 시작
            /// </summary>
            [Description("진행팝업 시작")]
            WM_COPYDATA_POPUP_PROC_S = 10003,
            /// <summary>
            /// 진행팝업 종료
            /// </summary>
            [Description("진행팝업 종료")]
            WM_COPYDATA_POPUP_PROC_E = 10004,
            /// <summary>
            /// 단말기 진행팝업 시작
            /// </summary>
            [Description("단말기 진행팝업 시작")]
            WM_COPYDATA_POPUP_CAT_S = 10005,
            /// <summary>
            /// 단말기 진행팝업 종료
            /// </summary>
            [Description("단말기 진행팝업 종료")]
            WM_COPYDATA_POPUP_CAT_E = 10006,
            /// <summary>
            /// 무결성점검 실행
            /// </summary>
            [Description("무결성점검")]
            WM_COPYDATA_IC_INTEGRITY = 20000,
            /// <summary>
            /// 초기화 실행
            /// </summary>
            [Description("초기화")]
            WM_COPYDATA_IC_INIT = 20001,
            /// <summary>
            /// 종료시 초기화 실행
            /// </summary>
            [Description("종료시 초기화")]
            WM_COPYDATA_IC_END_INIT = 20002,
            /// <summary>
            /// 암호화키 다운로드 실행
            /// </summary>
            [Description("암호화키 다운로드")]
            WM_COPYDATA_IC_KEY_DOWN = 20003,
            /// <summary>
            /// 카드 삽입 실행
            /// </summary>
            [Description("신용카드 삽입")]
            WM_COPYDATA_IC_INSERT = 20004,
            /// <summary>
            /// 발급사인증
            /// </summary>
            [Description("발급사인증")]
            WM_COPYDATA_IC_2NDGR = 20005,
            /// <summary>
            /// 카드 탈착 실행
            /// </summary>
            [Description("신용카드 제거")]
            WM_COPYDATA_IC_DELETE = 20006,
            /// <summary>
            /// 카드 탈착 실행(자동)
            /// </summary>
            [Description("신용카드 제거(자동)")]
            WM_COPYDATA_IC_DELETE_CHECK = 20007,
            /// <summary>
            /// 폴백처리
            /// </summary>
            [Description("폴백처리")]
            WM_COPYDATA_FB_INSERT = 20008,
            /// <summary>
            /// 폴백처리(탈착)
            /// </summary>
            [Description("폴백처리(탈착)")]
            WM_COPYDATA_FB_DELETE = 20009,
            /// <summary>
            /// 카드 종류 선택
            /// </summary>
            [Description("카드선택")]
            WM_COPYDATA_PAY_SELECT = 20010,
            /// <summary>
            /// ENUM_PROC_CD 현금IC 거래 
            /// </summary>
            [Description("현금IC 삽입")]
            WM_COPYDATA_CASHIC_INSERT = 20011,
            /// <summary>
            /// 카드 종류 선택
            /// </summary>
            [Description("카드종류선택")]
            WM_COPYDATA_SELECT_AID = 20012,
            /// <summary>
            /// ENUM_PROC_CD MS 거래 
            /// </summary>
            [Description("SWIPE 대기")]
            WM_COPYDATA_MS_INSERT = 20013,
            /// <summary>
            /// ENUM_PROC_CD 현금영수증 거래 
            /// </summary>
            [Description("현금영수증")]
            WM_COPYDATA_CASH_INSERT = 20014,
            /// <summary>
            /// ENUM_PROC_CD NFC 거래 
            /// </summary>
            [Description("NFC터치 대기")]
            WM_COPYDATA_NFC_INSERT = 20015,
            /// <summary>
            /// L.POINT 거래
            /// </summary>
            [Description("L.POINT")]
            WM_COPYDATA_LPOINT_INSERT = 20016,
            /// <summary>
            /// MPM QR 거래
            /// </summary>
            [Description("MPM QR 결제")]
            WM_COPYDATA_MQR_INSERT = 20017,
            /// <summary>
            /// 2511 부터 사인처리
            /// </summary>
            [Description("서명 입력")]
            WM_COPYDATA_SIGNPAD = 21000,
            /// <summary>
            /// ENUM_PROC_CD 핀입력
            /// </summary>
            [Description("일반핀 입력")]
            WM_COPYDATA_PINPAD = 21001,
            /// <summary>
            /// ENUM_PROC_CD 암호화핀 입력 
            /// </summary>
            [Description("암호화핀 입력")]
            WM_COPYDATA_ENC_PINPAD = 21002,
            /// <summary>
            /// ENUM_PROC_CD KEY-IN 거래 
            /// </summary>
            [Description("멀티패드 수기거래")]
            WM_COPYDATA_MPAD_KEYIN = 21003,
            /// <summary>
            /// ENUM_PROC_CD QR 거래 
            /// </summary>
            [Description("멀티패드 QR바코드거래")]
            WM_COPYDATA_MPAD_QRBARCODE = 21004,
            /// <summary>
            /// 추가 CDN 다운로드 시작
            /// </summary>
            [Description("CDN 다운로드")]
            WM_COPYDATA_CDN_DOWNLOAD = 21005,
        }
        /// <summary>
        /// Only the first member is set: WM_APP + 8000 is 0x8000 + 8000 = 40768. The rest follow by
        /// one, so WM_POS_KEY_UP is 40773.
        /// </summary>
        public enum WM_POS
        {
            [Description("카드제거 확인")]
            WM_POS_IC_DELETE = WM_APP + 8000,
            [Description("카드제거 체크")]
            WM_POS_IC_DELETE_CHECK,
            [Description("카드제거 폴백")]
            WM_POS_FB_DELETE,
            [Description("카드폴백 대기")]
            WM_POS_FB_INSERT,
            [Description("키 입력")]
            WM_POS_KEY_DOWN,
            [Description("키 입력(Enter)")]
            WM_POS_KEY_UP,
        }
        /// <summary>
        /// Messages a popup posts to itself from its key handler: OK and cancel.
        /// </summary>
        public enum ENUM_WINDOW_MESSAGE
        {
            /// <summary>
            /// WM_APP + 3000 is 35768 and MESSAGE_WIN_CANCEL follows at 35769, clear of the 33768,
            /// 34768 and 40768 blocks of WM_USER and WM_POS.
            /// </summary>
            MESSAGE_WIN_OK = WM_APP + 3000,
            MESSAGE_WIN_CANCEL,
        }
        /// <summary>
        /// TARGET values of a REST request that are not payments; compared by name.
        /// </summary>
        public enum ENUM_RESTAPI_TARGET
        {
            /// <summary>
            /// END is 0 and ENV 1. Since requests are matched by name, renaming a member changes
            /// which TARGET text is recognised.
            /// </summary>
            END,    // 프로그램 종료
            ENV,    // 환경설정
        }
        /// <summary>
        /// TARGET of a payment request: CAT goes to the card terminal, anything else to the POS
        /// service. Compared by name.
        /// </summary>
        public enum ENUM_TARGET_CD
        {
            CAT,
        }
        /// <summary>
        /// PROC_CODE of an ENV request, compared by name.
        /// </summary>
        public enum ENUM_ENV_PROC_CD
        {
            /// <summary>
            /// SET is 0 and GET 1; the spelling, not the number, is what has to match the request.
            /// </summary>
            SET,    // 설정
            GET,    // 조회
        }
        /// <summary>
        /// Index into ClsPayConnData's saved-reply arrays: [0] CONN_ID, [1] length, [2] file.
        /// </summary>
        public enum ENUM_SPEC_COUNTERPARTYID
        {
            /// <summary>
            /// Only index 0 is named here; the length and file slots at 1 and 2 have no member.
            /// </summary>
            CONNID = 0,
        }
        /// <summary>
        /// Caller and saved-reply kinds of a connection, compared by name (BTS: sign pad reply).
        /// </summary>
        public enum ENUM_CONNID_TYPE
        {
            /// <summary>
            /// POS is 0, so it is the default value of a field of this type.
            /// </summary>
            POS,
            BTS,
        }
        /// <summary>
        /// Two blocks off WM_APP, each value written out so that inserting a member shifts nothing.
        /// 1000 to 1006 (33768 to 33774) cover screens such as settings, standalone payment and the
        /// sign pad. 2000 to 2007 (34768 to 34775) cover keypad keys.
        /// </summary>
        public enum WM_USER
        {
            /// <summary>
            /// 확인안됨
            /// </summary>
            [Description("확인안됨")]
            WM_USER_NONE = WM_APP + 1000,
            /// <summary>
            /// 환경설정
            /// </summary>
            [Description("환경설정")]
            WM_USER_SETTING = WM_APP + 1001,
            /// <summary>
            /// 단독결제
            /// </summary>
            [Description("단독결제")]
            WM_USER_POS = WM_APP + 1002,
            /// <summary>
            /// 장애접수
            /// </summary>
            [Description("장애접수")]
            WM_USER_SUPPORT = WM_APP + 1003,
            /// <summary>
            /// 프로그램정보
            /// </summary>
            [Description("프로그램정보")]
            WM_USER_ABOUT = WM_APP + 1004,
            /// <summary>
            /// 사인패드
            /// </summary>
            [Description("사인패드")]
            WM_USER_SIGNPAD = WM_APP + 1005,
            /// <summary>
            /// 무결성점검실패
            /// </summary>
            [Description("무결성점검실패")]
            WM_USER_CHECK_FAIL = WM_APP + 1006,
            /// <summary>
            /// The key messages have no Description. WM_USER_KEY_NUM and WM_USER_KEY_NUMBER are
            /// distinct values, 34768 and 34769.
            /// </summary>
            WM_USER_KEY_NUM = WM_APP + 2000,
            WM_USER_KEY_NUMBER = WM_APP + 2001,
            WM_USER_KEY_CHAR = WM_APP + 2002,
            WM_USER_KEY_ENTER = WM_APP + 2003,
            WM_USER_KEY_DELETE = WM_APP + 2004,
            WM_USER_KEY_CANCEL = WM_APP + 2005,
            WM_USER_KEY_BACKSPACE = WM_APP + 2006,
            WM_USER_KEY_EXIT = WM_APP + 2007
        }
    }
}
