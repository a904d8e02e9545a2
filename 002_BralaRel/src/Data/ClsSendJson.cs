using BralaRel.Common;
using BralaRel.Define;
using System;
using System.Collections.Generic;
using System.Text;

namespace BralaRel.Data
{
    /// <summary>
    /// NH인증VCAT -> PSM 데이터 전달객체
    /// </summary>
    public class ClsSendJson
    {
        /// <summary>
        /// (필수)타겟별 연결되는 전송라우팅 값 CAT : CAT POS :POS
        /// </summary>
        public string TARGET { get; set; }
        /// <summary>
        /// 대몬프로그램버전
        /// </summary>
        public string API_VER { get; set; }
        /// <summary>
        /// SELVOLIN
        /// </summary>
        public string POS_CD { get; set; }
        /// <summary>
        /// (필수) 단말기번호 POS에서 사용하는 KIS, TOSS, NICE, RENMETO 4개사 중 단말기번호 값을 입력
        /// </summary>
        public string TERM_ID { get; set; }
        /// <summary>
        /// POS IP
        /// </summary>
        public string POS_ID { get; set; }
        /// <summary>
        /// POS SN
        /// </summary>
        public string POS_SN { get; set; }
        /// <summary>
        /// PROC CODE 'CA'
        /// </summary>
        public string PROC_CODE { get; set; }
        /// <summary>
        /// WORK CODE 'MODULE'
        /// </summary>
        public string WORK_CODE { get; set; }
        /// <summary>
        /// CAT에서 단말기전문번일련번호 채번 : CAT (기존 VAN) 반환값 나올경우 : VAN
        /// </summary>
        public string UTRANS_NO_YN { get; set; }
        /// <summary>
        /// 일반거래(0100) : 없음 , 이체(0430) : 화면숨김('5'이면 구동함)
        /// </summary>
        public string FORM_HIDE_YN { get; set; }
        /// <summary>
        /// (필수) VCAT응답코드
        /// </summary>
        public string RES_CD { get; set; }
        /// <summary>
        /// (필수) 1deps 응답코드에 대한 메시지 * 결제요청 스레드 코드(1deps) : R(NH단위) + PT(영문단위) PS(스레드단위) : PS[3push orebs]
        /// </summary>
        public string RES_MSG { get; set; }
        /// <summary>
        /// RES_MSG와 같은 값(POS에서 RES_MSG를 표시하지 않고 RES_MSG_1~2줄짜리 4줄에표)
        /// </summary>
        public string MC_CODE { get; set; }
        /// <summary>
        /// POS로 보내줄 MC_DATA (단독주유기 사용경우 주유기번호가 없을경우만 보내준다)
        /// </summary>
        public string MC_DATA { get; set; }
        /// <summary>
        /// RES_MSG_1을 8Byte씩 잘라서 4줄 전송처리(CAT이 응답한 RES_CD 유형에 맞는 RES_MSG로 단말기에 표시되는 메시지
        /// </summary>
        public string RES_MSG_1 { get; set; }
        /// <summary>
        /// RES_MSG_1을 8Byte씩 잘라서 4줄 전송처리(CAT이 응답한 RES_CD 유형에 맞는 RES_MSG로 단말기에 표시되는 메시지
        /// </summary>
        public string RES_MSG_2 { get; set; }
        /// <summary>
        /// RES_MSG_1을 8Byte씩 잘라서 4줄 전송처리(CAT이 응답한 RES_CD 유형에 맞는 RES_MSG로 단말기에 표시되는 메시지
        /// </summary>
        public string RES_MSG_3 { get; set; }
        /// <summary>
        /// RES_MSG_1을 8Byte씩 잘라서 4줄 전송처리(CAT이 응답한 RES_CD 유형에 맞는 RES_MSG로 단말기에 표시되는 메시지
        /// </summary>
        public string RES_MSG_4 { get; set; }
        /// <summary>
        /// 전문구분
        /// </summary>
        public string TX_TYPE { get; set; }
        /// <summary>
        /// 카드번호(BIN)
        /// </summary>
        public string CARD_BIN { get; set; }
        /// <summary>
        /// 원거래 번호
        /// </summary>
        public string OTC_NO { get; set; }
        /// <summary>
        /// 카드사구분
        /// </summary>
        public string CARD_TYPE { get; set; }
        /// <summary>
        /// 인증유형
        /// </summary>
        public string AT_TYPE { get; set; }
        /// <summary>
        /// 가맹점번호
        /// </summary>
        public string MCHT_NO { get; set; }
        /// <summary>
        /// (필수) 매입사코드
        /// </summary>
        public string AC_CODE { get; set; }
        /// <summary>
        /// 매입사명
        /// </summary>
        public string AC_NAME { get; set; }
        /// <summary>
        /// 발급사코드
        /// </summary>
        public string CC_CODE { get; set; }
        /// <summary>
        /// 발급사명
        /// </summary>
        public string CC_NAME { get; set; }
        /// <summary>
        /// 단말기전문일련번호
        /// </summary>
        public string TRANS_NO { get; set; }
        /// <summary>
        /// 화면표시 월/일
        /// </summary>
        public string OTX_DT { get; set; }
        /// <summary>
        /// 승인번호
        /// </summary>
        public string AUTH_NO { get; set; }
        /// <summary>
        /// 포인트승인번호
        /// </summary>
        public string POINT_AUTH_NO { get; set; }
        /// <summary>
        /// 거래일련번호
        /// </summary>
        public string TX_NO { get; set; }
        /// <summary>
        /// 가맹점순번 영업시작시 RENMETO call시마다 증가자는 Unique No ex) 000001 ~ 999999 000001-> 000002->999999->000001
        /// </summary>
        public string MTRS_NO { get; set; }
        /// <summary>
        /// (필수) 할부개월수
        /// </summary>
        public string INS_MON { get; set; }
        /// <summary>
        /// A(필수) 결제함 거래금액
        /// </summary>
        public string TOT_AMT { get; set; }
        /// <summary>
        /// 원 거래금액
        /// </summary>
        public string ORG_AMT { get; set; }
        /// <summary>
        /// 관세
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
        /// PUSH사 : ' 포인트 적립대상 금액(|) 포인트 사용대상 금액 '28060|0' OCB : ' Swing 카드번호2) 적립금사용금액3) 주유량4) 포인트 사용대상금액 8766150606890405|0.00|16.97|0'
        /// </summary>
        public string POINT_INFO { get; set; }
        /// <summary>
        /// 프린트 구분 0 : 전체출력 1 : 고객 2 : POS 3 : 가맹점
        /// </summary>
        public string PRINT_CD { get; set; }
        /// <summary>
        /// 추가메시지(30Byte)
        /// </summary>
        public string PRTMSG_1 { get; set; }
        /// <summary>
        /// 추가메시지(30Byte)
        /// </summary>
        public string PRTMSG_2 { get; set; }
        /// <summary>
        /// 추가메시지(30Byte)
        /// </summary>
        public string PRTMSG_3 { get; set; }
        /// <summary>
        /// 추가메시지(30Byte)
        /// </summary>
        public string PRTMSG_4 { get; set; }
        /// <summary>
        /// 서명사용여부
        /// </summary>
        public string SIGN_YN { get; set; }
        /// <summary>
        /// (필수) 서명데이터
        /// </summary>
        public string SIGN_DATA { get; set; }
        /// <summary>
        /// (필수) 서명 이미지 파일 패스
        /// </summary>
        public string SIGN_BMP_PATH { get; set; }
        /// <summary>
        /// PIN 데이터
        /// </summary>
        public string PIN_DATA { get; set; }
        /// <summary>
        /// 작업키 유효일 자 : IPEK, 3DES
        /// </summary>
        public string WORK_KEY_IDX { get; set; }
        /// <summary>
        /// 고객ID
        /// </summary>
        public string CUST_DATA { get; set; }
        /// <summary>
        /// 매입사 요청거래번호(CUST KEY)
        /// </summary>
        public string USER_DATA { get; set; }
        /// <summary>
        /// 결과출력전문유형 -> RENMETO 출력전문 컬럼 내부영역 구분 '0': 정상출력용 '1' : 재출력용
        /// </summary>
        public string RESERVED { get; set; }
        /// <summary>
        /// POS 추가 정보 (UC단말기의 경우 UAM번호)
        /// </summary>
        public string RESERVED_1 { get; set; }
        /// <summary>
        /// 가맹점 LINE에서 제품시리얼 정보(PNC일경우 2 입력) SOCAR 일경우 대표자명 입력해야되는 문제발생 추가입력 사업자명으로
        /// </summary>
        public string RESERVED_2 { get; set; }
        /// <summary>
        /// Money Point whole process version 사용여부 2: 2017년 컷오버 과제 연동한 벤더 VAN 전송전문에 POS ONLY버전으로 동작되는지 체크하기 위해서 사용
        /// </summary>
        public string RESERVED_3 { get; set; }
        /// <summary>
        /// UID
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// POS 거래 유일번호
        /// </summary>
        public string CONN_ID { get; set; }
        /// <summary>
        /// IPEK 사용 여부
        /// </summary>
        public string IPEK_YN { get; set; }
        /// <summary>
        /// CPx 사용 여부('CPx' 일 경우)
        /// </summary>
        public string CPX_FLAG { get; set; }
        /// <summary>
        /// 사업자등록번호
        /// </summary>
        public string TAX_NO { get; set; }
        /// <summary>
        /// (필수) 매입사명(명칭)
        /// </summary>
        public string MCHT_NAME { get; set; }
        /// <summary>
        /// (필수) 대표자명
        /// </summary>
        public string ONER_NAME { get; set; }
        /// <summary>
        /// (필수) 가맹점주소
        /// </summary>
        public string MCHT_ADDR { get; set; }
        /// <summary>
        /// (필수) 대표 전화번호
        /// </summary>
        public string MCHT_TEL_NO { get; set; }
        /// <summary>
        /// (필수) 매입사 고객센터 번호
        /// </summary>
        public string CALL_TEL_NO { get; set; }
        /// <summary>
        /// 팝업창 메시지
        /// </summary>
        public string SLU_CERT_ID { get; set; }
        /// <summary>
        /// MCHT_INFO List 
        /// </summary>
        public List<ClsMchtInfo> MCHT_INFO { get; set; }
        /// <summary>
        /// READER_INFO 객체
        /// </summary>
        public ClsReaderInfo READER_INFO { get; set; }
        /// <summary>
        /// 금액입력 여부 "Y" 면 금액 입력 없이 결제 진행
        /// </summary>
        public string INPUT_YN { get; set; }
        /// <summary>
        /// 금액입력 코드 'TF' : IC-GIFT
        /// </summary>
        public string INPUT_CD { get; set; }
        /// <summary>
        /// 포인트 서비스 구분(1:push,2:ocb)
        /// </summary>
        public string POINT_GBN { get; set; }
        /// <summary>
        /// POS로 부터 넘어오는 신용카드 '0100' 거래구분
        /// </summary>
        public string TRANS_CODE { get; set; }

        /// <summary>
        /// 객체 String 타입 속성 null check
        /// </summary>
        /// <param name="obj"></param>
        public void NullToEmpty(object obj)
        {
            // Uses the property list of ClsSendJson, so obj must be a ClsSendJson. Only string
            // properties are affected. MCHT_INFO and READER_INFO keep whatever value, including
            // null, they already had.
            foreach (System.Reflection.PropertyInfo pinfo in typeof(ClsSendJson).GetProperties())
            {
                if (pinfo.PropertyType.Name.ToUpper() == "STRING")
                {
                    if (String.IsNullOrEmpty((string)pinfo.GetValue(obj)))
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
            // Turns every empty string property back to null, with the same type precondition. The
            // list and object properties are not touched.
            foreach (System.Reflection.PropertyInfo pinfo in typeof(ClsSendJson).GetProperties())
            {
                if (pinfo.PropertyType.Name.ToUpper() == "STRING")
                {
                    if (String.IsNullOrEmpty((string)pinfo.GetValue(obj)))
                    {                        
                        pinfo.SetValue(obj, null);
                    }
                }
            }
        }

        /// <summary>
        /// 오브젝트 초기화 코드
        /// </summary>
        public void Init(object obj)
        {
            // Resets every property on obj. Strings become "" and everything else (MCHT_INFO,
            // READER_INFO) becomes null. Because GetProperties includes all public properties, the
            // KEY_DOWN_* fields declared below are reset too.
            foreach (System.Reflection.PropertyInfo pinfo in typeof(ClsSendJson).GetProperties())
            {
                if (pinfo.PropertyType.Name.ToUpper() == "STRING")
                {
                    pinfo.SetValue(obj, "");
                }
                else
                {
                    // Any non-string property added later, such as a bool or int, would be set to
                    // null here. A non-nullable value type would make SetValue throw.
                    pinfo.SetValue(obj, null);
                }
            }

        }

        /// <summary>
        /// KEY DOWN 랜덤키 (KEY INJECT용)
        /// </summary>
        public string KEY_DOWN_RANDOM { get; set; }
        /// <summary>
        /// KEY DOWN 해시 (카드정보를 전송하지 않고 업체에서 KEY정보만으로 승인요청할수 있는 해시값)
        /// </summary>
        public string KEY_DOWN_HASH { get; set; }
        /// <summary>
        /// KEY DOWN
        /// </summary>
        public string KEY_DOWN_SIGN { get; set; }
        /// <summary>
        /// KEY DOWN (IV (16Byte) + Encrypt (_KeyDown+KeyInject ) 승인요청 SEED - CBC PKCS 7.0
        /// </summary>
        public string KEY_DOWN_ENC_DATA { get; set; }

        /// <summary>
        /// 응답코드 셋팅
        /// </summary>
        /// <param name="param_s_code"></param>
        /// <param name="param_enum"></param>
        public void SetResData(string param_s_code, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            // The message is looked up with the code as received, before it is remapped below. For
            // "NC00", RES_MSG is the text for NC00 while RES_CD becomes "R206".
            this.RES_MSG = ClsCode.GetResMsg(param_s_code, param_enum, false);

            // The NC codes are not sent to the POS as-is. NC00 and NC01 collapse to R206, and NC02
            // and NC03 to R207. Every other code passes through unchanged.
            if(param_s_code == "NC00" || param_s_code == "NC01")
            {
                this.RES_CD = "R206";
            }
            else if(param_s_code == "NC02" || param_s_code == "NC03")
            {
                this.RES_CD = "R207";
            }
            else
            {
                this.RES_CD = param_s_code;
            }
        }

        /// <summary>
        /// 응답메시지 한글 16바이트에 맞춰 나누기
        /// 포스가 4개의 변수를 사용하여 한글로 출력하기 떄문에 한글 16바이트 처리를 위해 분리하여 입력
        /// </summary>
        public void SplitResMsg()
        {
            Int32 _bytcnt = 0;
            Int32 _allbytcnt = 0;

            // With no RES_MSG there is nothing to split, and the four lines keep their current
            // values, which may be null.
            if (String.IsNullOrEmpty(this.RES_MSG))
            {
                return;
            }

            // If RES_MSG_1 is already filled, the lines are assumed set by the caller and are not
            // overwritten. Calling this twice therefore keeps the first result.
            if (!String.IsNullOrEmpty(this.RES_MSG_1))
            {
                return;
            }

            // The lines are cleared before splitting so the Trim calls in finally never see null.
            // Any line the split does not reach stays "".
            this.RES_MSG_1 = "";
            this.RES_MSG_2 = "";
            this.RES_MSG_3 = "";
            this.RES_MSG_4 = "";

            try
            {
                // This is the total byte length of the whole message. The byte-split branch stops
                // as soon as the bytes consumed reach it.
                _allbytcnt = ClsString.GetByteSize(RES_MSG);

                if (RES_MSG.IndexOf('\u001C') > 0)
                {
                    // Each piece between separators becomes one display line as-is, with no byte
                    // limit applied.
                    String[] _s_res_msg = RES_MSG.Split('\u001C');

                    // At most four pieces are used. Anything after the fourth separator is dropped
                    // from both the lines and RES_MSG.
                    for (Int32 i = 0; i < 4; i++)
                    {
                        if (_s_res_msg.Length <= i)
                        {
                            break;
                        }

                        if (i == 0)
                        {
                            this.RES_MSG = _s_res_msg[i];
                        }
                        else
                        {
                            this.RES_MSG += " " + _s_res_msg[i];
                        }

                        switch (i)
                        {
                            case 0: this.RES_MSG_1 = _s_res_msg[i]; break;
                            case 1: this.RES_MSG_2 = _s_res_msg[i]; break;
                            case 2: this.RES_MSG_3 = _s_res_msg[i]; break;
                            case 3: this.RES_MSG_4 = _s_res_msg[i]; break;
                        }
                    }
                }
                else
                {
                    // Without separators, the message is cut into 16-byte chunks by byte position.
                    // The next offset advances by the byte size of what SubStringB actually
                    // returned, so a shorter chunk shifts the next start accordingly.
                    this.RES_MSG_1 = ClsString.SubStringB(RES_MSG, 0, 16, false);
                    _bytcnt += ClsString.GetByteSize(this.RES_MSG_1);
                    // Stops once the whole message is consumed. For example, a 40-byte message
                    // gives 16 + 16 + 8 bytes, RES_MSG_4 stays "", and bytes beyond 64 are never
                    // shown.
                    if (_bytcnt >= _allbytcnt) return;

                    this.RES_MSG_2 = ClsString.SubStringB(RES_MSG, _bytcnt, 16, false);
                    _bytcnt += ClsString.GetByteSize(this.RES_MSG_2);
                    if (_bytcnt >= _allbytcnt) return;

                    this.RES_MSG_3 = ClsString.SubStringB(RES_MSG, _bytcnt, 16, false);
                    _bytcnt += ClsString.GetByteSize(this.RES_MSG_3);
                    if (_bytcnt >= _allbytcnt) return;

                    // The fourth chunk is the last one taken. No check follows because there is no
                    // fifth line.
                    this.RES_MSG_4 = ClsString.SubStringB(RES_MSG, _bytcnt, 16, false);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            finally
            {
                // The trim runs even after an exception, so whatever lines were filled before the
                // failure are still sent, with surrounding spaces removed.
                this.RES_MSG_1 = this.RES_MSG_1.Trim();
                this.RES_MSG_2 = this.RES_MSG_2.Trim();
                this.RES_MSG_3 = this.RES_MSG_3.Trim();
                this.RES_MSG_4 = this.RES_MSG_4.Trim();
            }
        }

        /// <summary>
        /// 거래로그 표시
        /// </summary>
        /// <param name="obj"></param>
        public void PrintTrLog(object obj)
        {
            // Failures are logged to the error log and swallowed, so sending the response is never
            // blocked by logging.
            try
            {
                StringBuilder strBuf = new StringBuilder();
                // Uses the same format as the request log: only non-empty string values are
                // appended, without names. MCHT_INFO and READER_INFO are not included.
                foreach (System.Reflection.PropertyInfo pinfo in typeof(ClsSendJson).GetProperties())
                {
                    if (pinfo.PropertyType.Name.ToUpper() == "STRING")
                    {
                        if (!String.IsNullOrEmpty((string)pinfo.GetValue(obj)))
                        {
                            strBuf.Append("|");
                            // PIN_DATA, KEY_DOWN_* values, SIGN_DATA and CUST_DATA are masked here.
                            if (pinfo.Name == nameof(PIN_DATA)
                                || pinfo.Name == nameof(KEY_DOWN_RANDOM)
                                || pinfo.Name == nameof(KEY_DOWN_HASH)
                                || pinfo.Name == nameof(KEY_DOWN_SIGN)
                                || pinfo.Name == nameof(KEY_DOWN_ENC_DATA)
                                || pinfo.Name == nameof(SIGN_DATA)
                                || pinfo.Name == nameof(CUST_DATA))
                            {
                                strBuf.Append("****");
                            }
                            else
                            {
                                strBuf.Append((string)pinfo.GetValue(obj));
                            }
                        }                        
                    }
                }

                // Unlike the request log, no banner is written first. The line is matched to its
                // request by the CONN_ID in brackets.
                ClsTrLog.Log(string.Format("[POS<-VCAT][{0}]{1}", CONN_ID, strBuf.ToString()));
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }
    }
}
