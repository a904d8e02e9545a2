using BralaRel.Common;
using System;
using System.Text;


namespace BralaRel.Data
{
    /// <summary>
    /// PSM -> NH인증VCAT 데이터 전달객체
    /// </summary>
    public class ClsRecvJson
    {
        /// <summary>
        /// 통신타입 ( TCP / COM ) 벤더 전달
        /// </summary>
        public string CONN_TCP_TYPE { get; set; }
        /// <summary>
        /// 신용카드 
        /// </summary>
        public string TARGET { get; set; }
        /// <summary>
        /// POS IP
        /// </summary>
        public string AGENT_IP { get; set; }
        /// <summary>
        /// POS 버전 + RELEASE_VER  ex) 포스버전 : 1.8.6.9, Release 버전 : 1, 포스 버전 보내는 폼 : 1_1.8.6.9
        /// </summary>
        public string POS_VER { get; set; }
        /// <summary>
        /// CPnet API 버전: 1.0.0
        /// </summary>
        public string API_VER { get; set; }
        /// <summary>
        /// API 특정화면 Display후 Return 할 Callback function명
        /// </summary>
        public string CALLBACK_NM { get; set; }
        /// <summary>
        /// POS 언어 구분 
        /// </summary>
        public string POS_LANG { get; set; }
        /// <summary>
        /// POS 숨김여부 설정 ( Y/N ) 
        /// </summary>
        public string SCREEN_FLAG { get; set; }
        /// <summary>
        /// POS CODE 'SELVOLIN' : SELVOLIN
        /// </summary>
        public string POS_CD { get; set; }
        /// <summary>
        /// POS S/N
        /// </summary>
        public string POS_SN { get; set; }
        /// <summary>
        /// PROC_CODE
        /// </summary>
        public string PROC_CODE { get; set; }
        /// <summary>
        /// WORK_CODE
        /// </summary>
        public string WORK_CODE { get; set; }
        /// <summary>
        /// 단말기번호 - 13자리 
        /// </summary>
        public string TERM_ID { get; set; }
        /// <summary>
        /// 사업자등록번호 - 10자리
        /// </summary>
        public string TAX_NO { get; set; }
        /// <summary>
        /// PG 서비스 Y/N 구분
        /// </summary>
        public string PG_YN { get; set; }
        /// <summary>
        /// 키오스크 여부 Y/N 구분
        /// </summary>
        public string KIOSK_YN { get; set; }
        /// <summary>
        /// 화면안내문구 숨김여부 (Y/N)
        /// </summary>
        public string FORM_HIDE_YN { get; set; }
        /// <summary>
        /// 화면안내문구 숨김여부 (Y/N)
        /// </summary>
        public string FORM_FB_HIDE_YN { get; set; }
        /// <summary>
        /// POS form WINDOW HANDLE
        /// </summary>
        public string POS_WIN_HANDLE { get; set; }
        /// <summary>
        /// 데이터 ENC 구분 ( '1' : RENMETO, '2' : 도미니온)
        /// </summary>
        public string ENC_TYPE { get; set; }
        /// <summary>
        /// 암호화구분
        /// </summary>
        public string ENC_DATA { get; set; }
        /// <summary>
        /// 전문 구분 ( "0400" : 신용승인 ) ( "0420" : 잔액조회, IPEK)
        /// </summary>
        public string TX_TYPE { get; set; }
        /// <summary>
        /// 취소거래 본인성 체크플래그 ( '1' : 미사용 '2' : 사용 ) 
        /// </summary>
        public string TX_CANCEL_FLAG { get; set; }
        /// <summary>
        /// 금액입력후 다음단계 진행을 위한 Flag ( 'Y' : 진행안함 'N' : 진행 )
        /// </summary>
        public string TX_NEXT_FLAG { get; set; }
        /// <summary>
        /// 원거래 번호
        /// </summary>
        public string OTC_NO { get; set; }
        /// <summary>
        /// 카드번호(BIN)
        /// </summary>
        public string CARD_BIN { get; set; }
        /// <summary>
        /// 일반카드/간편결제 구분
        /// </summary>
        public string MP_GBN { get; set; }
        /// <summary>
        /// 포인트/현금성 거래 구분
        /// </summary>
        public string POINT_CASH_GBN { get; set; }
        /// <summary>
        /// 현금전용카드 사용 구분 ( 1 : PG 미사용 2: PG 사용 )
        /// </summary>
        public string CASH_GBN { get; set; }
        /// <summary>
        /// 기본서명생략구분 서명미사용 SIGN_YN  IC카드(EMV처리 ) 인경우 ( 0 : 서명미사용 1 : 서명사용 )
        /// </summary>
        public string CANCEL_CD { get; set; }
        /// <summary>
        /// 간편/보훈/ 서명미사용 시 현금IC카드 일반화면 감춤 사용 ( '1' : NPK(간편결제) 서명미사용을 최근 JUST 2) '2' : 보훈) 서명미사용 4) '4' : EMV 서명미사용시 현금IC 일반화면 감춤 5) '5' : 간편/보훈/ 서명미사용 시 현금IC 일반화면 감춤 사용 ( 2018년 02월 8일 시점에서는 '1': NPK(간편결제) 서명미사용을 최근 JUST 반영하면서 업체별 기능을 위해 잠시 팔아 놓은 상태이며 , 향후 '5' 번을 사용하게 됨.
        /// </summary>
        public string CASHCD_NOMASK_YN { get; set; }
        /// <summary>
        /// S/W인증사용 여부  (Y/N)
        /// </summary>
        public string SW_CERT { get; set; }
        /// <summary>
        /// 버전 정보
        /// </summary>
        public string SW_VER { get; set; }
        /// <summary>
        /// CAT에서 단말기전문번일련번호 채번 : CAT (기존 VAN) 반환값 나올경우 : VAN
        /// </summary>
        public string UTRANS_NO_YN { get; set; }
        /// <summary>
        /// 전문구분자 : DATA
        /// </summary>
        public string HEADER_RESERVED { get; set; }
        /// <summary>
        /// 단말기전문일련번호 원거래 단말기전문일련번호 : 0400인 경우 KCP거래
        /// </summary>
        public string TRANS_NO { get; set; }
        /// <summary>
        /// 원거래 일지 : 0400인 경우 KCP거래번호
        /// </summary>
        public string OTX_DT { get; set; }
        /// <summary>
        /// PSM AUTH NO
        /// </summary>
        public string AUTH_NO { get; set; }
        /// <summary>
        /// 포인트 AUTH NO
        /// </summary>
        public string POINT_AUTH_NO { get; set; }
        /// <summary>
        /// 할부개월수
        /// </summary>
        public string INS_MON { get; set; }
        /// <summary>
        /// 결제total거래금액
        /// </summary>
        public string TOT_AMT { get; set; }
        /// <summary>
        /// 취소거래의 원거래 승인금액
        /// </summary>
        public string ORG_AMT { get; set; }
        /// <summary>
        /// 관세 : 고정값(0)
        /// </summary>
        public string DUTY_AMT { get; set; }
        /// <summary>
        /// 봉사료
        /// </summary>
        public string SVC_AMT { get; set; }
        /// <summary>
        /// 세금
        /// </summary>
        public string TAX_AMT { get; set; }
        /// <summary>
        /// 포인트결제 금액
        /// </summary>
        public string POINT_AMT { get; set; }
        /// <summary>
        /// 서명사용여부
        /// </summary>
        public string SIGN_YN { get; set; }
        /// <summary>
        /// 서명모듈 사용여부
        /// </summary>
        public string SIGN_RES_YN { get; set; }
        /// <summary>
        /// 서명요청데이터
        /// </summary>
        public string SIGN_REQ_DATA { get; set; }
        /// <summary>
        /// OCB 번호 OCB번호 입력 시 저장 포인트거래 시 OCB 번호 입력
        /// </summary>
        public string USER_DATA { get; set; }
        /// <summary>
        /// 'LC' 로컬응답
        /// </summary>
        public string MC_CODE { get; set; }
        /// <summary>
        /// 로컬응답 데이터
        /// </summary>
        public string MC_DATA { get; set; }
        /// <summary>
        /// 결제 결과 출력전문 유형 출력결과 전문을 출력용으로만 사용
        /// </summary>
        public string RESERVED { get; set; }
        /// <summary>
        /// 유효기간 암호화 미사용
        /// </summary>
        public string RESERVED_1 { get; set; }
        /// <summary>
        /// OCB 잔액조회시 원거래에 Swing(스윙카드번호) 입력
        /// </summary>
        public string RESERVED_2 { get; set; }
        /// <summary>
        /// Money Point whole process version 사용 : 2017 Release 버전
        /// </summary>
        public string RESERVED_3 { get; set; }
        /// <summary>
        /// 결제 요청일
        /// </summary>
        public string REQ_DT { get; set; }
        /// <summary>
        /// POS 거래 유일번호
        /// </summary>
        public string CONN_ID { get; set; }
        /// <summary>
        /// 팝업창 제목
        /// </summary>
        public string POP_TITLE { get; set; }
        /// <summary>
        /// 팝업창 메시지
        /// </summary>
        public string POP_MSG { get; set; }
        /// <summary>
        /// 잔액조회등 비밀번호 미사용일 경우 'Y' 
        /// </summary>
        public string SKIP_PASSWORD_YN { get; set; }
        /// <summary>
        /// 수표거래시 요청자료
        /// </summary>
        public string CHK_TYPE { get; set; }
        /// <summary>
        /// 수표거래시 요청자료
        /// </summary>
        public string CHK_NO { get; set; }
        /// <summary>
        /// 수표거래시 요청자료
        /// </summary>
        public string CHK_AMT { get; set; }
        /// <summary>
        /// 수표거래시 요청자료
        /// </summary>
        public string CHK_DATE { get; set; }
        /// <summary>
        /// 수표거래시 요청자료
        /// </summary>
        public string CHK_ACC { get; set; }
        /// <summary>
        /// 수표거래시 요청자료
        /// </summary>
        public string CHK_ID { get; set; }
        /// <summary>
        /// 카드리더기 타입(바코드, 시리얼, 모토로라)
        /// </summary>
        public string READER_NO { get; set; }
        /// <summary>
        /// 포트번호
        /// </summary>
        public string READER_PORT { get; set; }
        /// <summary>
        /// 바코드 모션정보
        /// </summary>
        public string READER_MOTION { get; set; }
        /// <summary>
        /// 바코드 컨트롤용
        /// </summary>
        public string READER_BARCODE_YN { get; set; }
        /// <summary>
        /// MST 여부 구분
        /// </summary>
        public string MST_YN { get; set; }
        /// <summary>
        /// 사인패드용 문구
        /// </summary>
        public string SIGNPAD_MSG_1 { get; set; }
        /// <summary>
        /// 사인패드용 문구
        /// </summary>
        public string SIGNPAD_MSG_2 { get; set; }
        /// <summary>
        /// 사인패드용 문구
        /// </summary>
        public string SIGNPAD_MSG_3 { get; set; }
        /// <summary>
        /// 사인패드용 문구
        /// </summary>
        public string SIGNPAD_MSG_4 { get; set; }
        /// <summary>
        /// 서명 이미지 파일 패스
        /// </summary>
        public string SIGN_BMP_PATH { get; set; }
        /// <summary>
        /// CPx 사용 여부('CPX' 일 경우)
        /// </summary>
        public string CPX_FLAG { get; set; }
        /// <summary>
        /// CAT연동제어드 1 IC(PG) : 신용카드 PG 승인시에도 CAT으로 출력
        /// </summary>
        public string CAT_TRANS_MODE { get; set; }
        /// <summary>
        /// CAT 팝업 표시 여부
        /// </summary>
        public string CAT_TRANS_POPUP_YN { get; set; }
        /// <summary>
        /// CAT ip
        /// </summary>
        public string CAT_IP { get; set; }
        /// <summary>
        /// CAT 포트
        /// </summary>
        public string CAT_PORT { get; set; }
        /// <summary>
        /// CAT Baud rate
        /// </summary>
        public string CAT_BAUD_RATE { get; set; }
        /// <summary>
        /// POS에서 서명받기 Y/N 구분
        /// </summary>
        public string POS_SIGNPAD_YN { get; set; }
        /// <summary>
        /// 거래구분
        /// </summary>
        public string TRANS_CODE { get; set; }
        /// <summary>
        /// 비밀번호
        /// </summary>
        public string PASS_WD { get; set; }
        /// <summary>
        /// 주유제품족종
        /// </summary>
        public string OIL_KIND { get; set; }
        /// <summary>
        /// 포인트 연동 용역코드 OCB용 26, SOCAR용 21
        /// </summary>
        public string OIL_CODE { get; set; }
        /// <summary>
        /// 주유량
        /// </summary>
        public string OIL_METER { get; set; }
        /// <summary>
        /// CAT 주유가격
        /// </summary>
        public string OIL_PRICE { get; set; }
        /// <summary>
        /// 유효기간
        /// </summary>
        public string OIL_CREDIT_DATE { get; set; }
        /// <summary>
        /// 출력구분 : 1=고객용 2=매장용 3=가맹점용 4=사용자
        /// </summary>
        public string PRINT_CODE { get; set; }
        /// <summary>
        /// DLL 출력 선언 1 : 신용승인 0 : 현금영소득수증 , 현금 IC 승인
        /// </summary>
        public string PRINT_TYPE { get; set; }
        /// <summary>
        /// 추가메시지 1
        /// </summary>
        public string PRINT_MSG_1 { get; set; }
        /// <summary>
        /// 추가메시지 2
        /// </summary>
        public string PRINT_MSG_2 { get; set; }
        /// <summary>
        /// 추가메시지 3
        /// </summary>
        public string PRINT_MSG_3 { get; set; }
        /// <summary>
        /// 추가메시지 4
        /// </summary>
        public string PRINT_MSG_4 { get; set; }
        /// <summary>
        /// 금액 입력 화면 제어 (NULL : 금액입력화면 ON , Y : 해당 화면 OFF(화면 전체 건너뜀))
        /// </summary>
        public string POS_AMT_YN { get; set; }
        /// <summary>
        /// 세금계산서 용 금액 : (공급가액|부가세|봉사료|택스프리) 1234|123|1234|1234
        /// </summary>
        public string TAX_INFO { get; set; }
        /// <summary>
        /// TimeOut 시간설정 
        /// </summary>
        public string CAT_TIMEOUT { get; set; }
        /// <summary>
        /// (매출출력) 출력 문구 1줄 마감집계 조회구분 1 예) 카드마감 2. 매출집계 3. 환불집계
        /// </summary>
        public string SUM_GBN_1 { get; set; }
        /// <summary>
        /// (매출출력) 출력 문구 2줄 마감집계 조회구분 2 예) 마감시점부터 매출집계 요청분
        /// </summary>
        public string SUM_GBN_2 { get; set; }
        /// <summary>
        /// (매출출력) 출력 문구 3줄
        /// </summary>
        public string SUM_GBN_3 { get; set; }
        /// <summary>
        /// (매출출력) 출력 문구 4줄
        /// </summary>
        public string SUM_GBN_4 { get; set; }
        /// <summary>
        /// 조회시작 일자 ex)2018-02-23일 00시부터 요청했을시 : 2018022300
        /// </summary>
        public string SUM_START_DT { get; set; }
        /// <summary>
        /// 조회마감 일자 ex)2018-02-23일 마감까지 요청했을시 : 2018022323
        /// </summary>
        public string SUM_END_DT { get; set; }
        /// <summary>
        /// 기프트카드 바코드 타입 (2D/1D) default : 2D
        /// </summary>
        public string BARCODE_TYPE { get; set; }
        /// <summary>
        /// 인쇄문자열
        /// </summary>
        public string PRINT_STRING { get; set; }
        /// <summary>
        /// 인쇄옵션 숫자값(1BYTE)
        /// </summary>
        public string PRINT_OPTION { get; set; }
        /// <summary>
        /// 인쇄 폰트 사이즈
        /// </summary>
        public string PRINT_HSIZE { get; set; }
        /// <summary>
        /// 인쇄후 용지절단여부
        /// </summary>
        public string PRINT_FEED_YN { get; set; }

        /// <summary>
        /// 객체 String 타입 속성 null check
        /// </summary>
        /// <param name="obj"></param>
        public void NullToEmpty(object obj)
        {
            // Walks the properties of ClsRecvJson itself, not of obj's runtime type, so obj must
            // be a ClsRecvJson. Passing any other type makes GetValue throw. After the call, every
            // string property holds "" instead of null, so later code can call string methods
            // without null checks.
            foreach (System.Reflection.PropertyInfo pinfo in typeof(ClsRecvJson).GetProperties())
            {
                // Only string properties are touched. The comparison is on the simple type name,
                // upper-cased, so it matches System.String.
                if (pinfo.PropertyType.Name.ToUpper() == "STRING")
                {
                    // Both null and "" land here, so an already-empty value is rewritten to ""
                    // with no change. Whitespace-only values are left as they are.
                    if(String.IsNullOrEmpty((string)pinfo.GetValue(obj)))
                    {
                        pinfo.SetValue(obj, "");
                    }
                }
            }
        }

        /// <summary>
        /// 객체 String 타입 속성 empty check
        /// </summary>
        /// <param name="obj"></param>
        public void EmptyToNull(object obj)
        {
            // Does the reverse of NullToEmpty, with the same rule that obj must be a ClsRecvJson.
            // Every string property that is "" or null ends up null, which lets a serializer treat
            // the field as absent.
            foreach (System.Reflection.PropertyInfo pinfo in typeof(ClsRecvJson).GetProperties())
            {
                if (pinfo.PropertyType.Name.ToUpper() == "STRING")
                {
                    // Non-empty values, including whitespace-only ones, are kept unchanged.
                    if (String.IsNullOrEmpty((string)pinfo.GetValue(obj)))
                    {
                        pinfo.SetValue(obj, null);
                    }
                }
            }
        }

        /// <summary>
        /// 거래로그 표시
        /// </summary>
        /// <param name="obj"></param>
        public void PrintTrLog(object obj)
        {
            // Any failure while building or writing the log line is caught and written to the
            // error log. Logging a request therefore never interrupts the transaction flow.
            try
            {
                StringBuilder strBuf = new StringBuilder();
                // Only values are appended, never property names, and empty fields are skipped
                // entirely. The position of a value in the line therefore depends on which other
                // fields were filled. For example, with only TARGET="CAT" and CONN_ID="1" set, the
                // body would be "|CAT|1". The order is whatever GetProperties returns.
                foreach (System.Reflection.PropertyInfo pinfo in typeof(ClsRecvJson).GetProperties())
                {
                    if (pinfo.PropertyType.Name.ToUpper() == "STRING")
                    {
                        // A field that is null or "" adds nothing, not even its "|" separator.
                        if (!String.IsNullOrEmpty((string)pinfo.GetValue(obj)))
                        {
                            strBuf.Append("|");
                            // PASS_WD and the card, check, point card and signature fields are
                            // masked in this line. Any other field holding secret data is written
                            // as-is unless it is added to this check.
                            if (pinfo.Name == nameof(PASS_WD) || pinfo.Name == nameof(ENC_DATA)
                                || pinfo.Name == nameof(CHK_ACC) || pinfo.Name == nameof(CHK_ID)
                                || pinfo.Name == nameof(USER_DATA) || pinfo.Name == nameof(RESERVED_2)
                                || pinfo.Name == nameof(SIGN_REQ_DATA))
                            {
                                // The mask has a fixed length, so the log does not reveal the
                                // value's length either.
                                strBuf.Append("****");
                            }
                            else
                            {
                                strBuf.Append((string)pinfo.GetValue(obj));
                            }
                        }                        
                    }
                }

                // The blank line and the version banner are written before the request line. Each
                // incoming request therefore starts a visibly separate block in the transaction
                // log.
                ClsTrLog.Log("");
                ClsTrLog.Log(string.Format("=================== 프로그램 버전 {0} =======================", ClsConfig.m_sAppVersion));
                // CONN_ID is logged again in brackets even though it also appears in the body. The
                // bracketed copy is what ties this request line to the matching "[POS<-VCAT]"
                // response line.
                ClsTrLog.Log(string.Format("[POS->VCAT][{0}]{1}", CONN_ID, strBuf.ToString()));
            }
            catch (Exception ex)
            {
                // The exception goes to the general log, not the transaction log, so a failed
                // request line leaves only the blank line and banner in the transaction log.
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }
    }

    /// <summary>
    /// POS에서 요청을 전문코드에 'ET' (단독주유기 거래)을 제외하고는 데이터가 필요한다면 넘어옴
    /// </summary>
    public class ClsReaderInfo
    {
        /// <summary>
        /// 리더기 타입 ( 모토로라, 델타, modem  )
        /// </summary>
        public string READER_NO { get; set; }
        /// <summary>
        /// Reader port
        /// </summary>
        public string READER_PORT { get; set; }
        /// <summary>
        /// 리더기 시리얼번호
        /// </summary>
        public string READER_SERIAL_NO { get; set; }
        /// <summary>
        /// 리더기 인증 ID
        /// </summary>
        public string READER_CERT_ID { get; set; }
        /// <summary>
        /// boot 버전정보 char 8
        /// </summary>
        public string READER_FIRM_VER { get; set; }
    }

    /// <summary>
    /// 단독주유기 사용시 매장나누기가 있으면 멀티 사업자 리스트 받음
    /// </summary>
    public class ClsMchtInfo
    {
        /// <summary>
        /// 단말기 번호
        /// </summary>
        public string TERM_ID { get; set; }
        /// <summary>
        /// 사업자등록번호
        /// </summary>
        public string TAX_NO { get; set; }
        /// <summary>
        /// 거래일시
        /// </summary>
        public string OTX_DT { get; set; }
        /// <summary>
        /// 가맹점명
        /// </summary>
        public string MCHT_NAME { get; set; }
        /// <summary>
        /// 대표자명
        /// </summary>
        public string ONER_NAME { get; set; }
        /// <summary>
        /// 가맹점 주소
        /// </summary>
        public string MCHT_ADDR { get; set; }
        /// <summary>
        /// 가맹점 전화번호
        /// </summary>
        public string MCHT_TEL_NO { get; set; }
    }
}
