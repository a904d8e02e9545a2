using System.Windows.Forms;

using BralaRel.BizPos;
using BralaRel.Common;
using BralaRel.Define;
using BralaRel.Spec;

namespace BralaRel.Data
{
    /// <summary>
    /// 결제 수행 데이터
    /// </summary>
    public class ClsPayData
    {
        /// <summary>
        /// 결제 수행 클래스
        /// </summary>
        public ClsBizMain p_cls_bizMain;


        /// <summary>
        /// 결과 코드와 메세지를 설정합니다.
        /// </summary>
        /// <param name="param_s_code">메세지 코드</param>
        public void SetResult(string param_s_code, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            ResCd = param_s_code;
            ResMsg = ClsCode.GetResMsg(param_s_code, param_enum, false);
        }

        /// <summary>
        /// 결제 유형
        /// </summary>
        public ClsEnum.ENUM_TX_TYPE TX_Type { get; set; }

        /// <summary>
        /// POS에서 요청한 거래코드
        /// </summary>
        public string Pos_TX_Type { get; set; }

        /// <summary>
        /// POS 윈도우 핸들 값
        /// </summary>
        public string Pos_Win_Handle { get; set; }

        /// <summary>
        /// 팝업 표출할 Screen
        /// </summary>
        public Screen Pop_Screen { get; set; }

        /// <summary>
        /// 카드 Track2 데이터 암호화 여부
        /// </summary>
        public bool TRACK2_CRYPT { get; set; }

        /// <summary>
        /// Fallback 코드
        /// </summary>
        public string FallBack_Cd { get; set; }

        /// <summary>
        /// Response Get 시리얼 Class
        /// </summary>
        public ClsSerial Cls_Res_Serial { get; set; }

        /// <summary>
        /// ReadTimeout
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// IC 화면 숨김여부
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Fallback 숨김여부
        /// </summary>
        public bool FB_Hidden { get; set; }

        /// <summary>
        /// NFC 동글 사용 여부  True, False
        /// </summary>
        public bool NFCDongle { get; set; }

        /// <summary>
        /// 사인패드 결제 사용 여부 True, False
        /// </summary>
        public bool SignPAD_pay { get; set; }

        /// <summary>
        /// KSN 데이터
        /// </summary>
        public string Ksn { get; set; }

        /// <summary>
        /// Track2 데이터
        /// </summary>
        public string TRACK2 { get; set; }

        /// <summary>
        /// Track3 데이터
        /// </summary>
        public string TRACK3 { get; set; }

        /// <summary>
        /// 마스킹 처리된 카드번호
        /// </summary>
        public string MaskCardNo { get; set; }

        /// <summary>
        /// EMV 데이터
        /// </summary>
        public string EMV_Data { get; set; }

        /// <summary>
        /// 카드종류(NO 카드번호, IC IC카드, RF RF카드, CP 카드사포인트, MS MS카드 등)
        /// </summary>
        public string CardType { get; set; }

        /// <summary>
        /// 현금영수증 구분
        /// </summary>
        public string CashType { get; set; }

        /// <summary>
        /// IC카드 IssuerCountryCode
        /// </summary>
        public string IssuerCountryCode { get; set; }

        /// <summary>
        /// Fallback 여부
        /// </summary>
        public bool FallBack { get; set; }

        /// <summary>
        /// IC카드 AID 데이터
        /// </summary>
        public string AID_Data { get; set; }

        /// <summary>
        /// IC카드 AID 인덱스 데이터
        /// </summary>
        public string AID_Index { get; set; }

        /// <summary>
        /// IC카드 RF구분
        /// </summary>
        public bool IC_RF { get; set; }

        /// <summary>
        /// 바코드 사용여부
        ///  True 바코드, False 카드번호 입력창
        /// </summary>
        public bool Barcode_Use { get; set; }

        /// <summary>
        /// 시리얼 바코드 사용여부True, False
        /// </summary>
        public bool SerialBarcode { get; set; }

        /// <summary>
        /// USB 바코드 사용여부 True, False
        /// </summary>
        public bool USBBarcode { get; set; }

        /// <summary>
        /// USBBarcode Text Enter Remove 여부
        /// </summary>
        public bool USBBarEnter { get; set; }

        /// <summary>
        /// IC 멀티카드 사용여부 True, False
        /// </summary>
        public bool IC_MultiCard { get; set; }

        /// <summary>
        /// 마그네틱카드 수동입력 여부
        /// </summary>        
        public string MST_YN { get; set; }

        /// <summary>
        /// 리더기 바코드 사용여부(KCP에서 설정을 변경할 수 있음)
        /// </summary>
        public bool Reader_Barcode_Use { get; set; }

        /// <summary>
        /// 결과코드
        /// </summary>
        public string ResCd { get; set; }

        /// <summary>
        /// 전송구분
        /// 0.일반거래
        /// 1.IC카드-이미지요청 
        /// </summary>
        public string TrType { get; set; }

        /// <summary>
        /// 결제시 TxType 신용, 체크 구분 
        /// </summary>
        public string PayOnTrType { get; set; }

        /// <summary>
        /// UID 단말기 전원 구분
        /// UID1 전원 on, UID2 전원 off
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// 리더 컨트롤 비트맵
        /// </summary>
        public string ReaderCtrl { get; set; }

        /// <summary>
        /// 단말기번호
        /// </summary>
        public string TermId { get; set; }

        /// <summary>
        /// 거래금액
        /// </summary>
        public string TOTAmt { get; set; }

        /// <summary>
        /// 할부개월
        /// </summary>
        public string InsMon { get; set; }

        /// <summary>
        /// 결과 메시지
        /// </summary>
        public string ResMsg { get; set; }

        /// <summary>
        /// 서명데이터
        /// </summary>
        public string SignData { get; set; }

        /// <summary>
        /// 서명파일 경로
        /// </summary>
        public string SignBMPFilePath { get; set; }

        /// <summary>
        /// PIN데이터
        /// </summary>
        public string PinData { get; set; }

        /// <summary>
        /// 팝업에서 사용할 제목
        /// </summary>	
        public string PopTitle { get; set; }

        /// <summary>
        /// 팝업에서 사용할 메시지
        /// </summary>	
        public string PopMsg { get; set; }

        /// <summary>
        /// 사용자 정의값 RENMETO 활용불가능
        /// </summary>
        public string USER_DATA { get; set; }

        /// <summary>
        /// 결제결과 OTC데이터 생성시 사용 예약필드
        /// </summary>
        public string RESERVED { get; set; }

        /// <summary>
        /// 성공/실패 팝업에 표출할 정보
        /// </summary>
        public string Etc_Info { get; set; }

        /// <summary>
        /// POS/CAT 보안토큰 연동 데이타
        /// </summary>
        public string OTC_Data { get; set; }

        /// <summary>
        /// 입력 유형
        /// </summary>
        public string INPUT_Type { get; set; }

        /// <summary>
        /// POS 요청 FCode 값
        /// </summary>
        public string IC_FCode { get; set; }

        /// <summary>
        /// POS 요청 리더기 번호
        /// </summary>
        public string Reader_No { get; set; }

        /// <summary>
        /// 결제 여부(결제 후 취소 시에만 사용됨)
        /// </summary>
        public bool Payon_YN { get; set; }

        /// <summary>
        /// 판독 데이터를 초기화합니다.
        /// </summary>
        public void Init()
        {
            // These flags are reloaded from ClsConfig on every reset, so a setting changed
            // mid-session applies from the next session on.
            IC_MultiCard = BralaRel.Common.ClsString.NvlToBool(ClsConfig.m_sMultiCard_YN);
            NFCDongle = BralaRel.Common.ClsString.NvlToBool(ClsConfig.m_sNFCDongle_YN);
            SignPAD_pay = BralaRel.Common.ClsString.NvlToBool(ClsConfig.m_sSign_PayYN);
            // 바코드
            Barcode_Use = BralaRel.Common.ClsString.NvlToBool(ClsConfig.m_sBarcode_YN);
            USBBarcode = BralaRel.Common.ClsString.NvlToBool(ClsConfig.m_sUSBBar_YN);
            // Serial barcode is always the opposite of USB barcode; there is no setting for it
            // alone.
            SerialBarcode = !USBBarcode;
            USBBarEnter = BralaRel.Common.ClsString.NvlToBool(ClsConfig.m_sUSBBarEnter_YN);

            // ReadTime 내려오지 않았을경우
            int tmpTimeOut = BralaRel.Common.ClsString.NvlToInt32(ClsConfig.m_sReader_WaitTime, 30);
            // A missing, zero or negative wait time falls back to 30.
            if (tmpTimeOut > 0)
                TimeOut = tmpTimeOut;
            else
                TimeOut = 30;

            System.Random rand = new System.Random();

            // Every card-data field is overwritten three times: first with a random number as
            // text, then with asterisks, and last with an empty string, which is the value left
            // once Init returns.
            string[] values = new string[] { BralaRel.Common.ClsString.Nvl(rand.Next(1, 999999), "999999"), "**********", "" };
            for (int i = 0; i < values.Length; i++)
            {
                Ksn = values[i];
                EMV_Data = values[i];
                TRACK2 = values[i];
                TRACK3 = values[i];
                MaskCardNo = values[i];
                PinData = values[i];
                SignData = values[i];
            }
            Cls_Res_Serial = null;
            TX_Type = ClsEnum.ENUM_TX_TYPE.NONE;
            Hidden = false;
            FB_Hidden = false;
            // After reset the defaults are: RF enabled, Track2 encryption on, and card type NO,
            // meaning no card.
            IC_RF = true;
            TRACK2_CRYPT = true;
            ResCd = "";
            ResMsg = "";
            TrType = "0";
            PayOnTrType = "0";

            TOTAmt = "0";
            AID_Index = "0";
            CashType = "0";
            ReaderCtrl = "00";
            CardType = "NO";
            TermId = "";
            FallBack = false;
            FallBack_Cd = "";
            IssuerCountryCode = "";
            UID = "";
            MST_YN = "";
            SignBMPFilePath = "";
            Etc_Info = "";
            Pos_TX_Type = "";
            Pop_Screen = null;
            // This clears the business-object reference kept with the payment data. The per-serial
            // references are cleared separately in ClearMainConnID.
            p_cls_bizMain = null;
            USER_DATA = "";
            RESERVED = "";
            OTC_Data = "";
            INPUT_Type = "01";
            IC_FCode = "";
            Pos_Win_Handle = "";
            Reader_No = "";
            Reader_Barcode_Use = true;
            Payon_YN = false;
        }
    }
}
