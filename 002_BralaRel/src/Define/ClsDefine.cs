using System;
#if !DORVOZO // DorvoZo links this file for GetVANConn; its ClsConfig is DorvoZo's
using BralaRel.Data;

using System.Windows;
using System.Windows.Controls;
#endif

using BralaRel.Common;

namespace BralaRel.Define
{
    public static class ClsDefine
    {
        

        // 버전 정보
        public const string SLU_VER_DATE = "230704"; // 1.0.1.6
        

        // Data CRC Check에 추가 됨.
        public const string SW_CERT_VER = "KCPSECURECAT1002";




        // 사인 파일 명
        public const string RENMETO_SING_FILE = "RenmetoSign.bmp";

        // 로그 디렉토리
        public const string LOG_FILE_DIR = @"C:\BralaRel\Log";

        // 설정 디렉토리
        public const string SETUP_CONFIG_DIR = @"C:\BralaRel\Config";

        // 설정 파일
        public const string SETUP_CONFIG_FILE = "TORLEVEXSecureSetup.ini";

        // 모닉터링 프로그램 파일명
        public const string MONIT_PROCESS_NAME = "BralaRelMonit";

        // 단말 리드 후 대기 프로세스
        public const string PROC_PROCESS_NAME = "RallaRel";

        // 단말 패치 프로세스
        public const string PATCH_PROCESS_NAME = "DorvoZo";

        // SnifferProcess
        public const string SNIFFER_PROCESS_NAME = "DalriTo";

        // 단말 FWUpdate 경로
        public const string FWUPDATE_PATCH_PROCESS_PATH = @"C:\TORLEVEX_FWUpdate\TORLEVEX_FWUpdatePatch.exe";

        // 단말 FWUpdateSetup
        public const string FWUPDATE_SETUP_URL = "http://downloads.example/offline/FWUpdate/Setup/TORLEVEX_FWUpdateSetup.exe";

        // 몇 번 사인 이상이면 체크 하지 않을 것인지? 
        public const int SIGN_CHECK_LIMIT = 5;

        // 서버 소캣 리슨 포트 개수
        public const int LISTEN_PORT = 5;

        // 결제 쓰레드 풀 개수
        public const int THREAD_POOL_CNT = 100;

        // 비동기 IO 쓰레드 풀 개수
        public const int THREAD_AYNC_IO_CNT = 200;

        // 폴 타임 아웃
        public const int POLL_TIMEOUT = 1000;

        // kr 
        public const string POS_LANG_KOR = "ko-KR";

        // en
        public const string POS_LANG_ENG = "en-US";

        // Cash sefl identify info
        public const string CASH_SELF_ID_INFO = "0100001234";

        // 제어 문자들

        // STX
        public const byte STX = 0x02;

        // ETX
        public const byte ETX = 0x03;

        // EOT
        public const byte EOT = 0x04;

        // ENQ
        public const byte ENQ = 0x05;

        // ACK
        public const byte ACK = 0x06;

        // NAK
        public const byte NAK = 0x15;

        // ESC
        public const byte ESC = 0x1B;

        // FS
        public const byte FS = 0x1C;

        // CR
        public const byte CR = 0x0D;

        // LF
        public const byte LF = 0x0A;

        // SI  바코드/OCB 구분자 
        public const byte SI = 0x0F;

        // 기프티콘 사인 방식
        public const string BT_TYPE_BTC = "BTC";    // 기프트 콘 사인
        public const string BT_TYPE_BTS = "BTS";    // 기프트 콘 사서 사인

        // 작업 구분
        public const string PKT_TYPE_MDL = "MDL";    // 모델 조회
        public const string PKT_TYPE_MLT = "MLT";    // 로그인
        public const string PKT_TYPE_KIF = "KIF";    // Key 입력
        public const string PKT_TYPE_KEY = "KEY";    // Key 다운로드
        public const string PKT_TYPE_TMS = "TMS";    // TMS 파일 확인 및 다운로드
        public const string PKT_TYPE_BTR = "BTR";    // 가상 키보드 이벤트
        public const string PKT_TYPE_PAY = "PAY";    // 결제
        public const string PKT_TYPE_SUM = "SUM";    // 전문 요약
        public const string PKT_TYPE_SIC = "SIC";    // Sign Data 체크
        public const string PKT_TYPE_SCN = "SCN";   // 바코드 Scan.
        public const string PKT_TYPE_BAR = "BAR";   // 바코드 Scan
        public const string PKT_TYPE_SIN = "SIN";   // 사인 요구
        public const string PKT_TYPE_SDG = "SDG";   // 사인 요구(기프트)
        public const string PKT_TYPE_COM = "COM";   // 통신 테스트.
        public const string PKT_TYPE_PRT = "PRT";   // 프린트 하기.

        // 핀 패드 및 사인패드 체크 여부.
        public static bool CheckPinAndSign(ClsEnum.ENUM_WORK_CD param_enum_work)
        {
            bool bRet = false;

            switch (param_enum_work)
            {
                // 신용 승인 요청
                case ClsEnum.ENUM_WORK_CD.REQ_OT:
                case ClsEnum.ENUM_WORK_CD.REQ_OT_BILL:

                // 신용 카드 결제 취소 요청
                case ClsEnum.ENUM_WORK_CD.CANCEL:
                    bRet = true;
                    break;
            }

            return bRet;
        }

        // Cash Plain 체크 
        public static bool isCashPlain(string param_s_pin, bool param_b_busi = false)
        {
            int n_len = param_s_pin.Length;

            // 앞의 여섯자리로 체크
            if (n_len > 6 && ClsString.SubStringB(param_s_pin, 0, 6) == "154420")
            {
                return true;
            }

            // 현금 인식 코드로 체크
            if (param_s_pin == CASH_SELF_ID_INFO)
            {
                return true;
            }

            // In business mode, lengths up to 13 pass, length 15 passes only with a "10" or "30"
            // prefix, and length 14 or 16 and above fails. Outside business mode, any length up to
            // 13 passes, including an empty string.
            if (param_b_busi == true)
            {
                // 사업자 번호로 현금 인식 체크
                if (n_len < 14)
                {
                    // 대충 10자리의 사업자 번호라고 가정
                    return true;
                }

                if (n_len == 15)
                {
                    string s_prefix = param_s_pin.Substring(0, 2);
                    if (s_prefix == "10" || s_prefix == "30")
                    {
                        // 사업자 번호가 10이나 30으로 시작하는 15자리인 케이스
                        return true;
                    }
                }

            }
            else
            {
                // 일반적인 현금 영수증 고객 인식 체크
                if (n_len <= 13)
                {
                    // 만일 고객 인식 정보가 13자리 이하라면 카드 번호가 될 수 없다.
                    return true;
                }
            }

            return false;
        }

        
        // True : 포인트 조회
        public static bool Check_Redis_OTC(ClsEnum.ENUM_WORK_CD param_eWORK_CD, string param_sRecv_RESERVED_1)
        {
            try
            {
                bool b_ret;
                // 신용 승인 or 결제 취소 에 해당되는 경우만 체크
                switch (param_eWORK_CD)
                {
                    // 신용 승인 요청
                    case ClsEnum.ENUM_WORK_CD.REQ_OT:
                    case ClsEnum.ENUM_WORK_CD.REQ_OT_BILL:

                    // 신용 카드 결제 취소 요청
                    case ClsEnum.ENUM_WORK_CD.CANCEL:
                        b_ret = true;
                        break;

                    default:
                        return false;
                }

                string s_val = param_sRecv_RESERVED_1.TrimEnd();
                if (string.IsNullOrEmpty(s_val))
                {
                    return false;
                }
                else
                {
                    string[] result = s_val.Split('\u000F');

                    if (result.Length >= 3 && result[2] == "02")
                    {
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "Check_Redis_OTC", 233);
            }

            return false;
        }

        /// <summary>
        /// IC 단말 체크 으로 체크
        /// </summary>
        /// <param name="param_s_name"></param>
        /// <returns></returns>
        public static bool Check_IC_PAYON(string param_s_name)
        {
            // Names are compared exactly, including the leading '#' padding, so a model name with
            // different padding does not match.
            if (param_s_name == "#####NIC-100" ||
                param_s_name == "####NIC-100H" ||
                param_s_name == "##RENMETO-RA100N" ||
                param_s_name == "##RENMETO-KA100N" )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 특정 단말 체크 
        /// CR100UF(RENMETO-RA100N) 1차, CR200UF(RENMETO-KA100N) 
        /// </summary>
        public static bool Check_PAYON_YN(string param_s_name)
        {
            if (param_s_name == "##RENMETO-RA100N" || param_s_name == "##RENMETO-KA100N")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// MSR 읽는지? 단말 체크 으로 체크. 600만 MSR 타지 않음
        /// </summary>
        /// <param name="param_s_name"></param>
        /// <returns></returns>
        public static bool Check_IC_MSR(string param_s_name)
        {
            if (param_s_name == "#####RENMETO-600")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// IC 단말 체크 으로 체크
        /// 테이블 단말기(KYT-7300, TDR-R210), 테이블 단말기(TCP-21)
        /// </summary>
        /// <param name="param_s_name"></param>
        /// <returns></returns>
        public static bool Check_IC_EAT_Reader(string param_s_name)
        {
            // 테이블 단말기
            if (param_s_name == "##KYT-7300KC" || param_s_name == "TDR-R210R-KB")
            {
                return true;
            }

            // 테이블 단말기
            if (param_s_name == "###TCP-21-KB")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 바코드 단말 체크
        /// 
        /// </summary>
        /// <param name="param_s_name"></param>
        /// <returns></returns>
        public static bool Check_BAR_Reader(string param_s_name)
        {
            if (param_s_name == "#####RENMETO-500" ||    // 신용카드, 바코드 리더
                param_s_name == "####RENMETO-Q460" ||    // 신용카드, 바코드 리더
                param_s_name == "#####RENMETO-800" ||    // Titan
                param_s_name == "#####RENMETO-600" ||    // Can100(바코드 리더로 사용하므로 필요)
                param_s_name == "###TCP-21-KB"        // 단말기 (바코드 리더로만 사용중 / 영어 혼재 바코드는 인식 못함)
            )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// IC PIP PAD 단말인지 체크
        /// </summary>
        /// <param name="param_n_port"></param>
        /// <param name="param_s_name"></param>
        /// <returns></returns>
        public static bool Check_IC_PIN_Pad(int param_n_port, string param_s_name)
        {
            // C2100 은 PIN 패드이나 CLOSE 상태이므로 그냥 재입력 같이 처리
            if (param_s_name == "###RENMETO-6000S" || 
                param_s_name == "###RENMETO-C2100" ||
                param_s_name == "#####RENMETO-500" ||    // 신용카드, 바코드 리더
                param_s_name == "####RENMETO-Q460" ||    // 신용카드, 바코드 리더
                param_s_name == "#####RENMETO-800"      // Titan
                )
            {
                return true;
            }
            else if(Check_IC_MSR(param_s_name) == false)
            {
                return false;
            }

#if !DORVOZO
            // 서명 사용이고 자체 서명이 아닌 경우 사인패드 포트만 핀패드로 사용
            if (ClsString.NvlToBool(ClsConfig.m_sSign_YN) == true && ClsString.NvlToBool(ClsConfig.m_sSign_SelfYN) == false && param_n_port == App.g_clsSerial_BizPAD.PortNum)
            {
                return true;
            }
#endif

            return false;
        }

        // 테스트 서버에서 결제 VAN ip로 가는 지 여부
        public static bool IsTestPay()
        {
            string s_dns_name;
            string s_ip;
            int n_port;
            GetVANConn(ClsConfig.m_sServer_Conn, out s_dns_name, out s_ip, out n_port);


            if (s_ip == "203.0.113.156" || s_ip == "172.17.176.156")
            {
                return true;
            }

            return false;
        }

        // 결제 대상 주소
        public static void GetVANConn(string param_s_conn_str, out string out_s_dns, out string out_s_ip, out int out_n_port)
        {
            // 오픈서버 기본값
            out_s_dns = "pay-gateway.example";
            out_s_ip = "203.0.113.150";
            out_n_port = 9976;

            // 키워드 지정 시 대상 변경
            if (param_s_conn_str.ToUpper() == "TEST")
            {
                out_s_ip = "203.0.113.156";
                out_n_port = 19991;
            }
            else if (param_s_conn_str.ToUpper() == "TEST_IN")
            {
                out_s_ip = "172.17.176.156";
                out_n_port = 19991;
            }

            // TEST가 있는 경우
            if (param_s_conn_str.ToUpper().IndexOf("TEST") >= 0)
            {
                out_s_dns = "staging-gateway.example";
                out_n_port = 19991;
            }

            // IP:포트 지정 시
            if (param_s_conn_str.IndexOf(":") > 0)
            {
                string[] a_ip_info = param_s_conn_str.Split(':');
                out_s_ip = a_ip_info[0];

                // 개발 망 IP
                if (out_s_ip == "172.17.176.156" || out_s_ip == "203.0.113.156")
                {
                    out_s_dns = "staging-gateway.example";
                }

                out_n_port = Convert.ToInt32(a_ip_info[1]);
            }

            return;
        }

        /// <summary>
        /// The order of the checks matters: the KAKAOPAY prefix "281006" also starts with "28", so
        /// moving the ALIPAY check above it would classify a 24-byte KAKAOPAY code as ALIPAY.
        /// Lengths are byte sizes from ClsString.GetByteSize, not character counts.
        /// </summary>
        public static ClsEnum.ENUM_BARCODE_TYPE CheckBarcode(string param_s_barcode)
        {
            // CR and LF from the scanner are stripped first so that the length checks count only
            // the payload. A null barcode throws here.
            param_s_barcode = param_s_barcode.Replace("\r", "").Replace("\n", "");

            // 17으로 시작하고 22자리인 경우 SSGPAY 결제
            if (ClsString.SubStringB(param_s_barcode, 0, 2) == "17" && ClsString.GetByteSize(param_s_barcode) == 22)
            {
                return ClsEnum.ENUM_BARCODE_TYPE.SSGPAY;
            }
            // 871055으로 시작하고 22자리인 경우 LPAY 결제
            else if (ClsString.SubStringB(param_s_barcode, 0, 6) == "871055" && ClsString.GetByteSize(param_s_barcode) == 22)
            {
                return ClsEnum.ENUM_BARCODE_TYPE.LPAY;
            }
            // 800으로 시작하고 24자리인 경우 ZEROPAY 결제
            else if ((ClsString.GetByteSize(param_s_barcode) == 24 && ClsString.SubStringB(param_s_barcode, 0, 3) == "800") || //기존조건
                    (ClsString.SubStringB(param_s_barcode, 0, 2) == "3-") ||
                    (ClsString.GetByteSize(param_s_barcode) == 34 && ClsString.SubStringB(param_s_barcode, 0, 3) == "800") ||
                    (ClsString.SubStringB(param_s_barcode, 0, 2) == "4-")
                    )
            {
                return ClsEnum.ENUM_BARCODE_TYPE.ZEROPAY;
            }
            // 281006으로 시작하고 24자리인 경우 KAKAOPAY 결제
            else if (ClsString.GetByteSize(param_s_barcode) == 24 && ClsString.SubStringB(param_s_barcode, 0, 6) == "281006")
            {
                return ClsEnum.ENUM_BARCODE_TYPE.KAKAOPAY;
            }
            // 28으로 시작하는 18자리 이상인 경우 ALIPAY 결제
            else if (ClsString.GetByteSize(param_s_barcode) >= 18 && ClsString.SubStringB(param_s_barcode, 0, 2) == "28")
            {
                return ClsEnum.ENUM_BARCODE_TYPE.ALIPAY;
            }
            // 바코드 길이가 21자리인 경우 카드 이미지 바코드로 결제
            else if (ClsString.GetByteSize(param_s_barcode) == 21     // 21자리
                && ClsString.CheckNumber(param_s_barcode) == true)   // 숫자
            {
                return ClsEnum.ENUM_BARCODE_TYPE.CARD_APP;
            }
            // 바코드 길이가 50자리 보다 크고 HQ로 시작하는 경우 BC QR 결제
            else if (ClsString.GetByteSize(param_s_barcode) > 50     // 50자리 보다 크면 
                && ClsString.SubStringB(param_s_barcode, 0, 2).ToUpper() == "HQ")
            {
                return ClsEnum.ENUM_BARCODE_TYPE.BC_QR;
            }
            else
            {
                // 등록된 바코드 형식이 아닌 경우
                return ClsEnum.ENUM_BARCODE_TYPE.NONE;
            }
        }
    }
}
