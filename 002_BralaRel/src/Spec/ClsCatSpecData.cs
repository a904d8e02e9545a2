/*
 * Defines the field layout of the CAT message packets: named field keys, a shared header with
 * fixed widths, and, for each packet code, an input table, an output table and a text template of
 * field order. The static constructor fills the tables once. It calls MakeSpecPkt for eleven codes
 * to turn header, input and output keys into templates. Only after that does it merge the header
 * keys and a strSpecCode entry of width 3 into every input and output table. Because of that
 * order, the templates name each header field once with an @ prefix, while the finished width
 * tables hold header and body fields together. Every table is a public static mutable field that
 * all callers share.
 */
using System.Text.Json;
using System.Collections.Generic;

namespace BralaRel.Spec
{
    /// <summary>
    /// Holds only constants and static tables. Reading a const such as CMD_ACK is inlined at
    /// compile time and does not run the static constructor; the first access to any dictionary
    /// field does.
    /// </summary>
    public static class ClsCatSpecData
    {
    /// <summary>
    /// These four hold the two hex digits of ASCII control codes as text, not as byte values: 06 is
    /// ACK, 15 is NAK, 1B is ESC and 04 is EOT.
    /// </summary>
    public const string CMD_ACK            = "06";	// Header ACK
    public const string CMD_NAK            = "15";	// Header NAK
    public const string CMD_ESC            = "1B";	// Device Open 후 체크
    public const string CMD_EOT            = "04";	// Device Close

    /// <summary>
    /// Each field-name constant's string is the key used in the width tables and templates below.
    /// All but the four sum_gbn_ constants carry the same text as their identifier. strSpecCode is
    /// not in any initializer; the constructor appends it to every input and output table at the
    /// end.
    /// </summary>
    public const string strSpecCode        = "strSpecCode";
    public const string cmd_id             = "cmd_id";		// 01
    public const string cat_model          = "cat_model";	// CAT Model Name
    public const string cat_firm_ver       = "cat_firm_ver" ;	// CAT F/W VERSION
    public const string strTimeOut         = "strTimeOut";
    public const string tid_cnt            = "tid_cnt";		// 다중 TID Count
    public const string tid_len            = "tid_len";
    public const string tid_list           = "tid_list";
    public const string pos_amt_yn         = "pos_amt_yn";	// 금액 OR 세부내역 설정여부
    public const string tax_info           = "tax_info";	// 세금 상세/일반 구분
    public const string point_gbn          = "point_gbn";

    /// <summary>
    /// The identifier has an underscore before the digit but the key text does not, so templates
    /// and table lookups see sum_gbn1 to sum_gbn4.
    /// </summary>
    public const string sum_gbn_1          = "sum_gbn1";		// 집계구분
    public const string sum_gbn_2          = "sum_gbn2";		// 집계구분
    public const string sum_gbn_3          = "sum_gbn3";		// 집계구분
    public const string sum_gbn_4          = "sum_gbn4";		// 집계구분
    public const string sum_start_dt       = "sum_start_dt";//20180521092200
    public const string sum_end_dt         = "sum_end_dt";
    

    public const string ic_input           = "ic_input";

    public const string biz_code           = "biz_code";
    public const string cpx_flag           = "cpx_flag";
    public const string msg_code           = "msg_code";
    public const string pos_mode           = "pos_mode";

    public const string msg_len            = "msg_len";
    public const string ipek_yn            = "ipek_yn";
    public const string reader_ver         = "reader_ver";

    public const string cat_ver            = "cat_ver";
    public const string work_type          = "work_type";
    public const string proc_type          = "proc_type";
    public const string sign_pad_flag      = "sign_pad_flag";

    public const string key_trans_cd       = "key_trans_cd";
    public const string emv_data_cd        = "emv_data_cd"; // 국내/해외 구분
    public const string term_id            = "term_id";
    public const string cat_serial         = "cat_serial";
    public const string reader_serial      = "reader_serial";
    public const string cat_trcno          = "cat_trcno";
    public const string taxno              = "taxno";		// 사업자 번호
                                           
    public const string ddd_num            = "ddd_num";		// 무전기 점 번호
    public const string res_code           = "res_code";		// 오류코드
    public const string res_msg_1          = "res_msg_1";		// 오류메시지
    public const string res_msg_2          = "res_msg_2";		// 오류메시지
    public const string res_msg_3          = "res_msg_3";		// 오류메시지
    public const string res_msg_4          = "res_msg_4";		// 오류메시지
    public const string tx_date            = "tx_date";		// YYYYMMDDhhmmss
    public const string mcht_name          = "mcht_name";		// 상점명
    public const string ceo_name           = "ceo_name";		// 대표자명
    public const string mcht_addr          = "mcht_addr";		// 상점주소
    public const string pstn_tel           = "pstn_tel";		// 상점전화번호
    public const string agent_tel          = "agent_tel";		// 대리점전화번호
    public const string mcht_tel           = "mcht_tel";		// 상점전화번호

    public const string bank_code          = "bank_code";		// 은행코드
    public const string bank_mcht_no       = "bank_mcht_no";	// 은행상점아이디
    public const string etc_1              = "etc_1";		// 별도사용안함
    public const string etc_2              = "etc_2";		// 별도사용안함
    public const string etc_3              = "etc_3";		// 별도사용안함
    public const string work_idx           = "work_idx";		// 별도사용안함
    public const string work_key           = "work_key";		// 전달 KEY
    public const string dr_pstn_tel        = "dr_pstn_tel";	// 별도사용안함
    public const string dr_ip              = "dr_ip";		// 별도사용안함
    public const string dr_port            = "dr_port";		// 별도사용안함


    public const string random             = "random";
    public const string hash               = "hash";
    public const string sign               = "sign";
    public const string pub_key_ver        = "pub_key_ver";
    public const string enc_data           = "enc_data";
    public const string ksn                = "ksn";
    public const string req_type           = "req_type";
    public const string req_data           = "req_data";
    public const string tms_seq            = "tms_seq";
                                           
    public const string domain             = "domain";
    public const string ver_cnt            = "ver_cnt";
    public const string ver_data           = "ver_data";
                                   
    public const string tx_type            = "tx_type";		// 승인구분
    public const string track_2            = "track_2";		// 카드번호
    public const string track_3            = "track_3";		// 카드데이터
    public const string passwd             = "passwd";          // 카드비밀번호
    
    public const string ins_mon            = "ins_mon";		// 할부개월
    public const string tot_amt            = "tot_amt";		// 총거래금액
    public const string org_amt            = "org_amt";		// 원 거래금액
    public const string duty_amt           = "duty_amt";		// 과세금액
    public const string svc_amt            = "svc_amt";		// 봉사료
    public const string tax_amt            = "tax_amt";		// 세금 
    public const string point_amt          = "point_amt";
    
    public const string otx_date           = "otx_date";		// 원 승인일자
    public const string auth_no            = "auth_no";		// 승인번호
    public const string point_auth_no      = "point_auth_no";

    public const string fallback_code      = "fallback_code";	// FALLBACK CODE
    public const string emv_data           = "emv_data";	// EMV DATA
    
    public const string firm_date          = "firm_date";	// F/W 버전
    public const string prog_date          = "prog_date";	// S/W 버전
    
    public const string oil_kind           = "oil_kind";
    public const string oil_code           = "oil_code";
    public const string oil_meter          = "oil_meter";
    public const string oil_price          = "oil_price";
    public const string oil_credit_date    = "oil_credit_date";
    
    public const string paper_less         = "paper_less";
    
    public const string user_data          = "user_data";
    public const string sign_res_yn        = "sign_res_yn";
    public const string sign_info          = "sign_info";	// 서명 IMAGE 정보 
    public const string sign_data          = "sign_data";	// 서명 IMAGE 데이터 
    public const string media_data         = "media_data";	// 멀티미디어 데이터

    public const string mtrs_no            = "mtrs_no";    // 멀티미디어 일련번호 
    public const string trans_code         = "trans_code"; // CAT거래 일련번호 
    public const string trans_no           = "trans_no";   // 상품권 일련번호
    public const string mc_code            = "mc_code";   // 마일리지 제휴사코드
    public const string mc_data            = "mc_data";
    public const string dcc_data           = "dcc_data";

    public const string reserved           = "reserved";
    public const string reserved_1         = "reserved_1";	//축산용 
    public const string reserved_2         = "reserved_2";	//축산용
    public const string reserved_3         = "reserved_3";	//축산용

    public const string masking_cdno       = "masking_cdno";
    public const string barcode            = "barcode";
    public const string ac_code            = "ac_code";//근태 거래   
    public const string ac_name            = "ac_name";//근태 거래   
    public const string cc_code            = "cc_code";//승인 카드사 코드
    public const string cc_name            = "cc_name";//승인 카드사 명
    public const string mcht_no            = "mcht_no";//승인 가맹점 번호 
    public const string tx_no              = "tx_no";//승인 번호
  
    public const string print_code         = "print_code";//프린트 0:승인전표 1:미조회요청전표
    public const string print_type         = "print_type";


    // 업무 구분
    //     0 - 1차 서명요청 미사용
    //     1 - 1차 서명요청 사용
    //     2 - 2차 서명요청 사용
    //     3 - 현금영수증 1차 서명요청만 사용
    public const string at_type            = "at_type";

    // 카드 구분/사인패드 설치 구분
    //     1 - Reader & Signpad
    //     2 - OutPad(숙박전용)
    //     3 - 외부 사인패드
    //     5 - 식권발급
    //     9 - 장묘전용
    public const string cd_type            = "cd_type";

    public const string fchip_flag         = "fchip_flag";

    public const string keydata_dl         = "keydata_dl";
    public const string emvdata_dl         = "emvdata_dl";

    public const string print_msg_1        = "print_msg_1";
    public const string print_msg_2        = "print_msg_2";
    public const string print_msg_3        = "print_msg_3";
    public const string print_msg_4        = "print_msg_4";

    public const string tel_no_1           = "tel_no_1";
    public const string tel_no_2           = "tel_no_2";

    /// <summary>
    /// Header fields and their widths, shared by every packet code; the widths add up to 45
    /// characters (2+1+4+6+10+10+6+6). The constructor uses these keys for the @ part of every
    /// template and then copies them into each input and output table.
    /// </summary>
    public static Dictionary<string, int> m_dic_hd_keys;

    /// <summary>
    /// Each *_pkt dictionary ends up with one entry. Its key is the packet code, and its string[3]
    /// value holds an empty slot, the request template and the response template built by
    /// MakeSpecPkt.
    /// </summary>
    public static Dictionary<string, string[]> m_dic_mdl_pkt;
    /// <summary>
    /// Each *_in_keys and *_out_keys table maps a field key to its width for that packet's request
    /// or response. Once the constructor finishes, each table also holds the header keys and
    /// strSpecCode.
    /// </summary>
    public static Dictionary<string, int> m_dic_mdl_in_keys;
    public static Dictionary<string, int> m_dic_mdl_out_keys;

    public static Dictionary<string, string[]> m_dic_mlt_pkt;
    public static Dictionary<string, int> m_dic_mlt_in_keys;
    public static Dictionary<string, int> m_dic_mlt_out_keys;

    /// <summary>
    /// BTR has no request body fields. Its response table lists the same keys and widths as the PAY
    /// response table, but the two are separate dictionaries, so editing one leaves the other
    /// unchanged.
    /// </summary>
    public static Dictionary<string, string[]> m_dic_btr_pkt;
    public static Dictionary<string, int> m_dic_btr_in_keys;
    public static Dictionary<string, int> m_dic_btr_out_keys;
            
    /// <summary>
    /// These van tables are registered under the packet code PAY, not under a code matching their
    /// name.
    /// </summary>
    public static Dictionary<string, string[]> m_dic_van_pkt;
    public static Dictionary<string, int> m_dic_van_in_keys;
    public static Dictionary<string, int> m_dic_van_out_keys;
            
    /// <summary>
    /// The SUM request is the only one that carries the four sum_gbn flags and a start and end date
    /// range.
    /// </summary>
    public static Dictionary<string, string[]> m_dic_sum_pkt;
    public static Dictionary<string, int> m_dic_sum_in_keys;
    public static Dictionary<string, int> m_dic_sum_out_keys;
            
    public static Dictionary<string, string[]> m_dic_sic_pkt;
    public static Dictionary<string, int> m_dic_sic_in_keys;
    public static Dictionary<string, int> m_dic_sic_out_keys;
            
    public static Dictionary<string, string[]> m_dic_scn_pkt;
    public static Dictionary<string, int> m_dic_scn_in_keys;
    public static Dictionary<string, int> m_dic_scn_out_keys;
            
    public static Dictionary<string, string[]> m_dic_sdg_pkt;
    public static Dictionary<string, int> m_dic_sdg_in_keys;
    public static Dictionary<string, int> m_dic_sdg_out_keys;
            
    public static Dictionary<string, string[]> m_dic_bar_pkt;
    public static Dictionary<string, int> m_dic_bar_in_keys;
    public static Dictionary<string, int> m_dic_bar_out_keys;
            
    public static Dictionary<string, string[]> m_dic_sin_pkt;
    public static Dictionary<string, int> m_dic_sin_in_keys;
    public static Dictionary<string, int> m_dic_sin_out_keys;
            
    public static Dictionary<string, string[]> m_dic_com_pkt;
    public static Dictionary<string, int> m_dic_com_in_keys;
    public static Dictionary<string, int> m_dic_com_out_keys;


    /// <summary>
    /// Runs once, before the first use of any static field. Order matters: the body tables are
    /// filled first, the templates are built from them next, and the header keys plus strSpecCode
    /// are merged into the tables last. Any exception here, such as a repeated key passed to Add,
    /// surfaces as TypeInitializationException and leaves the class unusable for the rest of the
    /// process.
    /// </summary>
    static ClsCatSpecData()
    {
        // Keys listed here must not appear in any body table, because the merge loop below uses
        // Add and a repeated key throws.
        m_dic_hd_keys = new Dictionary<string, int>
        {
            { msg_len, 2},
            { cmd_id, 1 },
            { work_type, 4 },
            { proc_type, 6 },
            { term_id, 10 },

            { cat_model, 10 },
            { cat_firm_ver, 6 },

            { cat_trcno, 6 },
        };

        // This empty dictionary is replaced by the MakeSpecPkt result further down, and the same
        // holds for every *_pkt assignment in this constructor.
        m_dic_mdl_pkt = new Dictionary<string, string[]>();
        // Empty, so the MDL request template is header only, and its final table holds just the
        // header keys and strSpecCode. MLT, BTR, SIC, SCN, SIN and COM follow the same pattern.
        m_dic_mdl_in_keys = new Dictionary<string, int>
        {
        };

        // Every response table starts with the same result block, res_code of 4 and four messages
        // of 16, which is 68 characters in all.
        m_dic_mdl_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
            { tx_date, 13 },
            { mcht_name, 32 },
            { ceo_name, 20 },
            { mcht_addr, 80 },
            { mcht_tel, 16  },
            { taxno, 10  },
        };

        m_dic_mlt_pkt = new Dictionary<string, string[]>();
        m_dic_mlt_in_keys = new Dictionary<string, int>
        {
        };

        // tid_list reserves 2048 characters, the largest single width in these tables, alongside
        // tid_cnt of 2 and tid_len of 4.
        m_dic_mlt_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },

            { tid_cnt, 2 },
            { tid_len, 4 },
            { tid_list, 2048 },
        };

        m_dic_btr_pkt = new Dictionary<string, string[]>();
        m_dic_btr_in_keys = new Dictionary<string, int>
        {
        };

        // Mirrors the PAY response key for key and width for width, including sign_data at 1700
        // and the three reserved_ fields at 128 each.
        m_dic_btr_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },

            { tx_type, 2 },
            { masking_cdno, 32 },

            { ac_code, 4 },
            { ac_name, 20 },
            { cc_code, 4 },
            { cc_name, 20 },
            { mcht_no, 15 },

            { tx_date, 13 },
            { tx_no, 12 },
            { ins_mon, 2 },


            { tot_amt, 9 },
            { org_amt, 9 },
            { duty_amt, 9 },
            { svc_amt, 9 },
            { tax_amt, 9 },
            { point_amt, 27 },
            { auth_no, 20 },
            { point_auth_no, 12 },

            { print_code, 1 },
            { at_type, 1 },
            { cd_type, 1 },

            { print_msg_1, 48 },
            { print_msg_2, 48 },
            { print_msg_3, 48 },
            { print_msg_4, 48 },

            { sign_data, 1700 },
            { reserved, 100 },
            { user_data, 256 },
            { point_gbn, 1 },

            { trans_code, 3 },
            { trans_no, 16 },

            { mc_code, 4 },
            { mc_data, 256 },

            { reserved_1 , 128 },
            { reserved_2 , 128 },
            { reserved_3 , 128 },
        };

        m_dic_van_pkt = new Dictionary<string, string[]>();
        // The same key can take a different width in each packet: auth_no is 12 here but 20 in the
        // PAY response, and print_msg_1 is 48 here but 16 in the SDG and BAR requests.
        m_dic_van_in_keys = new Dictionary<string, int>
        {
            { tx_type, 2 },
            { track_2, 40 },
            { passwd , 32 },             
            { ins_mon, 2 },
            { cpx_flag, 1 },
            { tot_amt, 9 },
            { org_amt, 9 },
            { duty_amt, 9 },
            { svc_amt, 9 },
            { tax_amt, 9 },
            { otx_date, 6 },
            { auth_no, 12 },
            { point_auth_no, 12 },
            { oil_kind, 1 },
            { oil_code, 1 },
            { oil_meter, 8 },
            { oil_price, 9 },
            { oil_credit_date, 6 },

            { print_code, 1 },
            { print_type, 1 },

            { print_msg_1, 48 },
            { print_msg_2, 48 },
            { print_msg_3, 48 },
            { print_msg_4, 48 },

            { sign_res_yn, 1 },
            { pos_amt_yn, 1 },
            { reserved , 100 },

            { sign_data, 1700 },
            { tax_info, 3 },
            { user_data, 256 },

            { mc_code, 4 },
            { mc_data, 256 },

            { reserved_1 , 128 },
            { reserved_2 , 128 },
            { reserved_3 , 128 },
        };

        // Same layout as the BTR response. The width tables give auth_no 20 here against 12 in the
        // PAY request, so request and response widths are looked up separately.
        m_dic_van_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
            
            { tx_type, 2 },

            { masking_cdno, 32 },
            
            { ac_code, 4 },
            { ac_name, 20 },
            { cc_code, 4 },
            { cc_name, 20 },
            { mcht_no, 15 },
            
            { tx_date, 13 },
            { tx_no, 12 },
            { ins_mon, 2 },


            { tot_amt, 9 },
            { org_amt, 9 },
            { duty_amt, 9 },
            { svc_amt, 9 },
            { tax_amt, 9 },
            { point_amt, 27 },
            { auth_no, 20 },
            { point_auth_no, 12 },
           
            { print_code, 1 },
            { at_type, 1 },
            { cd_type, 1 },
            
            { print_msg_1, 48 },
            { print_msg_2, 48 },
            { print_msg_3, 48 },
            { print_msg_4, 48 },
            
            { sign_data, 1700 },
            { reserved, 100 },
            { user_data, 256 },
            { point_gbn, 1 },

            { trans_code, 3 },
            { trans_no, 16 },

            { mc_code, 4 },
            { mc_data, 256 },

            { reserved_1 , 128 },
            { reserved_2 , 128 },
            { reserved_3 , 128 },
        };

        m_dic_sum_pkt = new Dictionary<string, string[]>();
        // Worked example: the body widths are 1+1+1+1+12+12 = 28. After the constructor adds the
        // 45-wide header and the 3-wide strSpecCode, this table's widths total 76.
        m_dic_sum_in_keys = new Dictionary<string, int>
        {
            { sum_gbn_1, 1 },
            { sum_gbn_2, 1 },
            { sum_gbn_3, 1 },
            { sum_gbn_4, 1 },
            { sum_start_dt, 12 },
            { sum_end_dt, 12 },
        };

        // The SUM response carries only the common result block, which is the same as the COM
        // response.
        m_dic_sum_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
        };

        m_dic_sic_pkt = new Dictionary<string, string[]>();
        m_dic_sic_in_keys = new Dictionary<string, int>
        {
        };

        // Adds a single 1-wide ic_input after the result block.
        m_dic_sic_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
            { ic_input, 1 },
        };

        m_dic_scn_pkt = new Dictionary<string, string[]>();
        m_dic_scn_in_keys = new Dictionary<string, int>
        {
        };

        // track_2 is 30 wide here, against 40 in the PAY request, because each packet keeps its
        // own width for the key.
        m_dic_scn_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
            { track_2, 30 },
        };

        m_dic_sdg_pkt = new Dictionary<string, string[]>();
        // masking_cdno is 17 wide in this request, against 32 in the PAY and BTR responses.
        m_dic_sdg_in_keys = new Dictionary<string, int>
        {
            { print_msg_1, 16 },
            { print_msg_2, 16 },
            { print_msg_3, 16 },
            { print_msg_4, 16 },
            { masking_cdno, 17 },
        };

        // The SDG response and the SIN response hold the same keys and widths: sign_info of 8 and
        // sign_data of 1700 after the result block.
        m_dic_sdg_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
            { sign_info, 8 },
            { sign_data, 1700 },
        };

        m_dic_bar_pkt = new Dictionary<string, string[]>();
        // The BAR tables give reserved 512 in both request and response, against 100 in the PAY
        // and BTR tables.
        m_dic_bar_in_keys = new Dictionary<string, int>
        {
            { print_msg_1, 16 },
            { print_msg_2, 16 },
            { print_msg_3, 16 },
            { print_msg_4, 16 },
            { reserved, 512 },
        };

        // barcode reserves 1024 characters after the result block.
        m_dic_bar_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
            { barcode, 1024 },
            { reserved, 512 },
        };

        m_dic_sin_pkt = new Dictionary<string, string[]>();
        m_dic_sin_in_keys = new Dictionary<string, int>
        {
        };

        m_dic_sin_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
            { sign_info, 8 },
            { sign_data, 1700 },
        };

        m_dic_com_pkt = new Dictionary<string, string[]>();
        m_dic_com_in_keys = new Dictionary<string, int>
        {
        };

        // Result block only, the smallest response layout here.
        m_dic_com_out_keys = new Dictionary<string, int>
        {
            { res_code, 4 },
            { res_msg_1, 16 },
            { res_msg_2, 16 },
            { res_msg_3, 16 },
            { res_msg_4, 16 },
        };

        // The templates are built here, before the header merge below. If these calls came after
        // that loop, every header key would appear twice in each template: once with @ and again
        // with FS.
        m_dic_mdl_pkt = MakeSpecPkt("MDL", m_dic_hd_keys, m_dic_mdl_in_keys, m_dic_mdl_out_keys);
        m_dic_mlt_pkt = MakeSpecPkt("MLT", m_dic_hd_keys, m_dic_mlt_in_keys, m_dic_mlt_out_keys);

        // The single entry of m_dic_van_pkt is keyed PAY.
        m_dic_van_pkt = MakeSpecPkt("PAY", m_dic_hd_keys, m_dic_van_in_keys, m_dic_van_out_keys);
        m_dic_sum_pkt = MakeSpecPkt("SUM", m_dic_hd_keys, m_dic_sum_in_keys, m_dic_sum_out_keys);
        m_dic_sic_pkt = MakeSpecPkt("SIC", m_dic_hd_keys, m_dic_sic_in_keys, m_dic_sic_out_keys);
        m_dic_scn_pkt = MakeSpecPkt("SCN", m_dic_hd_keys, m_dic_scn_in_keys, m_dic_scn_out_keys);
        m_dic_sdg_pkt = MakeSpecPkt("SDG", m_dic_hd_keys, m_dic_sdg_in_keys, m_dic_sdg_out_keys);
        m_dic_sin_pkt = MakeSpecPkt("SIN", m_dic_hd_keys, m_dic_sin_in_keys, m_dic_sin_out_keys);
        m_dic_com_pkt = MakeSpecPkt("COM", m_dic_hd_keys, m_dic_com_in_keys, m_dic_com_out_keys);
        m_dic_btr_pkt = MakeSpecPkt("BTR", m_dic_hd_keys, m_dic_btr_in_keys, m_dic_btr_out_keys);
        m_dic_bar_pkt = MakeSpecPkt("BAR", m_dic_hd_keys, m_dic_bar_in_keys, m_dic_bar_out_keys);

        // Copies each header key and width into all 22 input and output tables. Add throws on a
        // key already present, so a header key repeated in any body table stops the type from
        // initializing.
        foreach( var pkt in m_dic_hd_keys)
        {
            m_dic_mdl_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_mdl_out_keys.Add( pkt.Key , pkt.Value);

            m_dic_mlt_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_mlt_out_keys.Add( pkt.Key , pkt.Value);

            m_dic_van_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_van_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_sum_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_sum_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_sic_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_sic_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_scn_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_scn_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_sdg_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_sdg_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_sin_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_sin_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_com_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_com_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_btr_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_btr_out_keys.Add( pkt.Key , pkt.Value);
            
            m_dic_bar_in_keys.Add( pkt.Key , pkt.Value);
            m_dic_bar_out_keys.Add( pkt.Key , pkt.Value);
        }

        // strSpecCode is added last with width 3, the same length as each packet code such as PAY
        // or SUM. It is added after the templates are built and is not in the header table, so no
        // template names it.
        m_dic_mdl_in_keys.Add(strSpecCode , 3);
        m_dic_mdl_out_keys.Add(strSpecCode , 3);

        m_dic_mlt_in_keys.Add(strSpecCode , 3);
        m_dic_mlt_out_keys.Add(strSpecCode , 3);

        m_dic_van_in_keys.Add(strSpecCode , 3);
        m_dic_van_out_keys.Add(strSpecCode , 3);

        m_dic_sum_in_keys.Add(strSpecCode , 3);
        m_dic_sum_out_keys.Add(strSpecCode , 3);

        m_dic_sic_in_keys.Add(strSpecCode , 3);
        m_dic_sic_out_keys.Add(strSpecCode , 3);

        m_dic_scn_in_keys.Add(strSpecCode , 3);
        m_dic_scn_out_keys.Add(strSpecCode , 3);

        m_dic_sdg_in_keys.Add(strSpecCode , 3);
        m_dic_sdg_out_keys.Add(strSpecCode , 3);

        m_dic_sin_in_keys.Add(strSpecCode , 3);
        m_dic_sin_out_keys.Add(strSpecCode , 3);

        m_dic_com_in_keys.Add(strSpecCode , 3);
        m_dic_com_out_keys.Add(strSpecCode , 3);

        m_dic_btr_in_keys.Add(strSpecCode , 3);
        m_dic_btr_out_keys.Add(strSpecCode , 3);

        m_dic_bar_in_keys.Add(strSpecCode , 3);
        m_dic_bar_out_keys.Add(strSpecCode , 3);
    }


    static Dictionary<string , string[]> MakeSpecPkt(string param_s_pkt , Dictionary<string , int> param_dic_hd , Dictionary<string , int> param_dic_in , Dictionary<string , int> param_dic_out )
    {
        // Slots 1 and 2 start as null. C# string concatenation treats null as empty, so the first
        // += gives just the appended text. With an empty header and an empty body, a slot would
        // stay null.
        string[] s_temp = new string[3];
        Dictionary<string, string[]> dic_spec = new Dictionary<string, string[]>();

        // Slot 0 is set here and gets nothing more from this method.
        s_temp[0] = "";
        // Header keys go into both templates, each written as @, the key and a comma, so both
        // templates open with the same header part.
        foreach (var field in param_dic_hd)
        {
            s_temp[1] += "@" + field.Key + ",";
            s_temp[2] += "@" + field.Key + ",";
        }
        // Each input field adds the literal token FS, a comma, the key and a comma. With an empty
        // input table, as for MDL or COM, slot 1 ends right after the header part.
        foreach (var field in param_dic_in)
        {
            s_temp[1] += "FS," + field.Key + ",";
        }
        // Output fields are appended to slot 2 in the same FS, key form, so slot 2 never holds
        // input fields and slot 1 never holds output fields.
        foreach (var field in param_dic_out)
        {
            s_temp[2] += "FS," + field.Key + ",";
        }

        // The new dictionary is returned, and the constructor assigns it over the empty *_pkt
        // dictionary made earlier for the same code.
        dic_spec.Add(param_s_pkt, s_temp);
        return dic_spec;
    }

    }
}
