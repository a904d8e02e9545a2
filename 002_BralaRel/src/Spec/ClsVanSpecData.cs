/*
 * Defines the VAN message family as static data: key-name constants, header field widths,
 * per-message send and receive width tables, and comma-separated layouts. The static constructor
 * first builds a layout for each of five message kinds from the header and body tables, then
 * copies every header key and a 3-wide strSpecCode into each body table, so each table lists every
 * key a message of that kind can carry. Layouts mark header fields with '@' for space-padded fixed
 * width and put FS before each body field, which Put_in_buf and Put_out_dic read token by token.
 */
using System;
using System.Collections.Generic;

namespace BralaRel.Spec
{
    /// <summary>
    /// VAN 전문의 공통 데이터 정의
    /// </summary>
    public static class ClsVanSpecData
    {
        /// <summary>
        /// Header length as a single constant; the header layout itself is built from
        /// m_dic_hd_keys.
        /// </summary>
        public const int Header_Size = 107;     // VAN 전문 Header Size
        /// <summary>
        /// Each constant's value equals its name, and these strings are the keys used by
        /// SetSendData, GetRecvData and the layout tokens, so changing a value changes which field
        /// it names.
        /// </summary>
        public const string biz_code = "biz_code";              // 업무코드
        public const string cpx_flag = "cpx_flag";              // 암호화 여부
        public const string msg_code = "msg_code";              // 전문 CODE
        public const string pos_mode = "pos_mode";              // POS Mode
        public const string msg_len = "msg_len";                // 전문 길이
        public const string ipek_yn = "ipek_yn";                // IPEK 생성 완료 여부
        public const string reader_ver = "reader_ver";          // 단말기 S/W 버전
        public const string cat_ver = "cat_ver";                // CAT S/W 버전
        public const string work_type = "work_type";            // 업무구분
        public const string proc_type = "proc_type";            // 거래유형
        public const string sign_pad_flag = "sign_pad_flag";    // sing 패드 연결 여부
        public const string key_trans_cd = "key_trans_cd";      // 키전송 요청구분
        public const string emv_data_cd = "emv_data_cd";        // EMV Data 전송구분
        public const string term_id = "term_id";                // 단말기 ID
        public const string cat_serial = "cat_serial";          // CAT 시리얼
        public const string reader_serial = "reader_serial";    // Reader 시리얼
        public const string utrans_no_yn = "utrans_no_yn";      // 유니온페이 거래 일련번호 사용여부
        public const string taxno = "taxno";                    // 사업자번호
        public const string ddd_num = "ddd_num";                // 핸드폰 인증번호
        public const string res_code = "res_code";              // 응답코드
        public const string res_msg_1 = "res_msg_1";            // 응답메시지 1
        public const string res_msg_2 = "res_msg_2";            // 응답메시지 2
        public const string res_msg_3 = "res_msg_3";            // 응답메시지 3
        public const string res_msg_4 = "res_msg_4";            // 응답메시지 4
        public const string tx_date = "tx_date";                // 거래일시(MMDDhhmmss)
        public const string mcht_name = "mcht_name";
        public const string ceo_name = "ceo_name";
        public const string mcht_addr = "mcht_addr";
        public const string pstn_tel = "pstn_tel";
        public const string agent_tel = "agent_tel";
        public const string mcht_tel = "mcht_tel";
        public const string bank_code = "bank_code";
        public const string bank_mcht_no = "bank_mcht_no";
        public const string etc_1 = "etc_1";
        public const string etc_2 = "etc_2";
        public const string etc_3 = "etc_3";
        public const string work_idx = "work_idx";              // 모델링 작업 INDEX
        public const string work_key = "work_key";              // 모델링 작업 KEY
        public const string dr_pstn_tel = "dr_pstn_tel";
        public const string dr_ip = "dr_ip";
        public const string dr_port = "dr_port";
        public const string random = "random";                  // KIF 인증 Random
        public const string hash = "hash";                      // KIF 인증 Hash
        public const string sign = "sign";                      // KIF 인증 Signature
        public const string pub_key_ver = "pub_key_ver";        // 공개키 버젼
        public const string enc_data = "enc_data";
        /// <summary>
        /// ksn, track_2, track_3, passwd, emv_data, masking_cdno and sign_data are among the keys
        /// CheckMaskingData stars out in logs; changing their values would stop that masking.
        /// </summary>
        public const string ksn = "ksn";
        public const string req_type = "req_type";              // TMS 요청구분
        public const string req_data = "req_data";              // TMS 요청구분별 요청 데이터
        public const string tms_seq = "tms_seq";                // TMS Key 전송 일련번호
        public const string domain = "domain";                  // TMS 다운로드 도메인
        public const string ver_cnt = "ver_cnt";                // TMS 버전 개수
        public const string ver_data = "ver_data";              // TMS 다운로드 파일/버전 리스트
        public const string tx_type = "tx_type";
        public const string track_2 = "track_2";
        public const string track_3 = "track_3";
        public const string passwd = "passwd";
        public const string ins_mon = "ins_mon";
        public const string tot_amt = "tot_amt";
        public const string org_amt = "org_amt";
        public const string duty_amt = "duty_amt";
        public const string svc_amt = "svc_amt";
        public const string tax_amt = "tax_amt";
        public const string point_amt = "point_amt";
        public const string otx_date = "otx_date";
        public const string auth_no = "auth_no";
        public const string point_auth_no = "point_auth_no";
        public const string fallback_code = "fallback_code";
        public const string emv_data = "emv_data";
        public const string firm_date = "firm_date";
        public const string prog_date = "prog_date";
        public const string oil_kind = "oil_kind";
        public const string oil_code = "oil_code";
        public const string oil_meter = "oil_meter";
        public const string oil_price = "oil_price";
        public const string oil_credit_date = "oil_credit_date";
        public const string paper_less = "paper_less";
        public const string user_data = "user_data";
        public const string sign_info = "sign_info";
        public const string sign_data = "sign_data";
        public const string media_data = "media_data";          // Cash, Invoice와 같은 특수기능 부가데이터
        public const string mtrs_no = "mtrs_no";                // 원화/외화 식별코드 및 통화코드
        public const string trans_no = "trans_no";              // 원화/외화 식별코드에 따른 거래번호
        public const string mc_code = "mc_code";                // 마스터카드 상품코드
        public const string mc_data = "mc_data";                // Tag 87 : 마스터카드 Acceptance Data
        public const string dcc_data = "dcc_data";              // Tag 9F3B : 해외 가승인/취소 확인용 다통화액
        public const string reserved = "reserved";
        public const string reserved_1 = "reserved_1";
        public const string reserved_2 = "reserved_2";
        public const string reserved_3 = "reserved_3";
        public const string masking_cdno = "masking_cdno";      // 마스킹 된 카드번호
        public const string ac_code = "ac_code";                // 발급사 코드
        public const string ac_name = "ac_name";                // 발급사명
        public const string cc_code = "cc_code";                // 매입사코드(결제사코드)
        public const string cc_name = "cc_name";                // 매입사명(결제사명)
        public const string mcht_no = "mcht_no";                // 가맹점번호
        public const string tx_no = "tx_no";                    // 거래번호
        public const string print_code = "print_code";          // 영수증 출력 구분(0:인쇄메시지, 1:VAN 데이터 기반)
        public const string at_type = "at_type";                // 포인트 적립안내(P), 보너스 포인트(N), 할인(D), 포인트 사용안내(U)
        public const string cd_type = "cd_type";                // 마트 상품권 사용 구분(Y:사용, N:미사용)
        public const string fchip_flag = "fchip_flag";          // Fallback 여부 Y/N          Fallback여부 (Y/N)
        public const string keydata_dl = "keydata_dl";          // 키데이터 삭제flag          Y: 삭제, N: 미삭제
        public const string emvdata_dl = "emvdata_dl";          // EMV데이터 삭제flag       Y: 삭제, N: 미삭제
        public const string print_msg_1 = "print_msg_1";        // 프린트 메시지 1
        public const string print_msg_2 = "print_msg_2";        // 프린트 메시지 2
        public const string print_msg_3 = "print_msg_3";        // 프린트 메시지 3
        public const string print_msg_4 = "print_msg_4";        // 프린트 메시지 4
        public const string tel_no_1 = "tel_no_1";              // BC 정보                         
        public const string tel_no_2 = "tel_no_2";              // BC 상세정보
        /// <summary>
        /// Appears in no layout built here; the static constructor gives it width 3 in every table,
        /// and the print methods skip logging when its value is "A0".
        /// </summary>
        public const string strSpecCode = "strSpecCode";        // 전문코드

        // VAN 공통 전문 입출력 KEY 및 길이 : 별도의 전문쌍은 정의하지 않는다.
        public static Dictionary<string, int> m_dic_hd_keys = new Dictionary<string, int>()
        {
            {biz_code       , 4},       {cpx_flag           , 1},           {msg_code           , 4},
            {pos_mode       , 1},       {msg_len            , 4},           {ipek_yn            , 1},
            {reader_ver     , 16},      {cat_ver            , 16},          {work_type          , 4},
            {proc_type      , 3},       {sign_pad_flag      , 1},           {key_trans_cd       , 1},
            {emv_data_cd    , 1},       {term_id            , 10},          {cat_serial         , 16},
            {reader_serial  , 16},      {utrans_no_yn       , 1},           {"reseved_4", 5}
        };

        // 거래 업무구분에 따른 전문쌍 리스트 : 전문쌍 정의
        public static Dictionary<string, string[]> m_dic_mdl_pkt = new Dictionary<string, string[]>();
        /// <summary>
        /// MDL send body; SetSendData throws for a taxno over 10 bytes, and in the layout each key
        /// follows an FS and is sent at its own length.
        /// </summary>
        public static Dictionary<string, int> m_dic_mdl_in_keys = new Dictionary<string, int>()
        {
            {taxno, 10},        {ddd_num, 4},       {bank_code, 3},     {reserved, 256}
        };
        /// <summary>
        /// MDL receive body; Put_out_dic copies each delimited field into a buffer of this width,
        /// so a longer field fails the whole parse.
        /// </summary>
        public static Dictionary<string, int> m_dic_mdl_out_keys = new Dictionary<string, int>()
        {
            {res_code, 4},      {res_msg_1, 16},        {res_msg_2, 16},        {res_msg_3, 16},
            {res_msg_4, 16},    {tx_date, 13},          {mcht_name, 32},        {ceo_name, 20},
            {mcht_addr, 80},    {pstn_tel, 16},         {agent_tel, 16},        {mcht_tel, 16},
            {bank_code, 3},     {bank_mcht_no, 15},     {etc_1, 50},            {etc_2, 20},
            {etc_3, 20},        {work_idx, 2},          {work_key, 16},         {dr_pstn_tel, 16},
            {dr_ip, 50},        {dr_port, 20},          {reserved, 256}
        };

        /// <summary>
        /// Like the other *_pkt fields, this empty dictionary is replaced in the static constructor
        /// by a one-entry dictionary keyed "KIF".
        /// </summary>
        public static Dictionary<string, string[]> m_dic_kif_pkt = new Dictionary<string, string[]>();
        /// <summary>
        /// KIF send body: three fields, each preceded by FS in the layout.
        /// </summary>
        public static Dictionary<string, int> m_dic_kif_in_keys = new Dictionary<string, int>()
        {
            {taxno, 10},        {pub_key_ver, 2},       {reserved, 256}
        };
        /// <summary>
        /// The 'reserved' width differs by table, 256 here and 512 in the PAY tables, so the same
        /// key has a different limit per message kind.
        /// </summary>
        public static Dictionary<string, int> m_dic_kif_out_keys = new Dictionary<string, int>()
        {
            {res_code, 4},      {res_msg_1, 16},        {res_msg_2, 16},    {res_msg_3, 16},
            {res_msg_4, 16},    {random, 64},           {hash, 64},         {sign, 512},
            {reserved, 256}
        };

        /// <summary>
        /// KEY message tables: enc_data is limited to 512 on send and 144 on receive, each limit
        /// applying only to its own side.
        /// </summary>
        public static Dictionary<string, string[]> m_dic_key_pkt = new Dictionary<string, string[]>();
        public static Dictionary<string, int> m_dic_key_in_keys = new Dictionary<string, int>()
        {
            {taxno, 10},        {pub_key_ver, 2},       {enc_data, 512},    {ksn, 16},
            {reserved, 256}
        };
        public static Dictionary<string, int> m_dic_key_out_keys = new Dictionary<string, int>()
        {
            {res_code, 4},      {res_msg_1, 16},        {res_msg_2, 16},        {res_msg_3, 16},
            {res_msg_4, 16},    {enc_data, 144},        {reserved, 256}
        };

        /// <summary>
        /// TMS tables; Put_out_dic allocates a buffer of the listed width for each field, up to
        /// 2048 bytes for ver_data.
        /// </summary>
        public static Dictionary<string, string[]> m_dic_tms_pkt = new Dictionary<string, string[]>();
        public static Dictionary<string, int> m_dic_tms_in_keys = new Dictionary<string, int>()
        {
            {req_type, 2},      {req_data, 512},        {reserved, 256}
        };
        public static Dictionary<string, int> m_dic_tms_out_keys = new Dictionary<string, int>()
        {
            {res_code, 4},      {res_msg_1, 16},        {res_msg_2, 16},        {res_msg_3, 16},
            {res_msg_4, 16},    {tms_seq, 14},          {domain, 128},          {ver_cnt, 2},
            {ver_data, 2048},   {reserved, 256}
        };

        /// <summary>
        /// Filled under the kind name "PAY", not "VAN".
        /// </summary>
        public static Dictionary<string, string[]> m_dic_van_pkt = new Dictionary<string, string[]>();
        /// <summary>
        /// Payment send body; only fields holding a value emit bytes, but every key still gets its
        /// FS, so empty fields show up as adjacent FS bytes.
        /// </summary>
        public static Dictionary<string, int> m_dic_van_in_keys = new Dictionary<string, int>()
        {
            {tx_type, 2},       {ksn, 16},          {track_2, 70},          {track_3, 70},
            {passwd, 32},       {ins_mon, 2},       {tot_amt, 12},          {org_amt, 12},
            {duty_amt, 12},     {svc_amt, 12},      {tax_amt, 12},          {point_amt, 12},
            {otx_date, 6},      {auth_no, 20},      {point_auth_no, 12},    {fallback_code, 2},
            {emv_data, 3072},   {firm_date, 6},     {prog_date, 6},         {oil_kind, 1},
            {oil_code, 1},      {oil_meter, 8},     {oil_price, 9},         {oil_credit_date, 6},
            {work_idx, 2},      {paper_less, 4},    {user_data, 256},       {reserved, 512},
            {sign_info, 8},     {sign_data, 1700},  {media_data, 128},      {mtrs_no, 12},
            {trans_no, 16},     {mc_code, 4},       {mc_data, 256},         {dcc_data, 128},
            {reserved_1, 128},  {reserved_2, 128},  {reserved_3, 128}
        };
        /// <summary>
        /// Keys shared with the send side can have a different width here: point_amt is 12 when
        /// sent and 27 when received.
        /// </summary>
        public static Dictionary<string, int> m_dic_van_out_keys = new Dictionary<string, int>()
        {
            {res_code, 4},      {res_msg_1, 16},            {res_msg_2, 16},            {res_msg_3, 16},
            {res_msg_4, 16},    {masking_cdno, 30},         {ac_code, 4},               {ac_name, 20},
            {cc_code, 4},       {cc_name, 20},              {mcht_no, 20},              {tx_date, 13},
            {tx_no, 12},        {ins_mon, 2},               {tot_amt, 12},              {org_amt, 12},
            {duty_amt, 12},     {svc_amt, 12},              {tax_amt, 12},              {point_amt, 27},
            {auth_no, 20},      {point_auth_no, 12},        {print_code, 1},            {at_type, 1},
            {cd_type, 1},       {fchip_flag, 1},            {emv_data, 3072},           {keydata_dl, 1},
            {emvdata_dl, 1},    {user_data, 256},           {print_msg_1, 48},          {print_msg_2, 48},
            {print_msg_3, 48},  {print_msg_4, 48},          {tel_no_1, 50},             {tel_no_2, 50},
            {reserved, 512},    {media_data, 128},          {mtrs_no, 12},              {trans_no, 16},
            {mc_code, 4},       {mc_data, 256},             {dcc_data, 128},            {reserved_1, 128},
            {reserved_2, 128},  {reserved_3, 128} 
        };

        /// <summary>
        /// 전문쌍 만들기, Key 배열 구조 ['', 'IN', 'OUT']
        /// </summary>
        static ClsVanSpecData()
        {
            // Layouts are built before header keys are merged in below; reversing the order would
            // also put every header key into the FS-delimited body part.
            m_dic_mdl_pkt = MakeSpecPkt("MDL", m_dic_hd_keys, m_dic_mdl_in_keys, m_dic_mdl_out_keys);
            m_dic_kif_pkt = MakeSpecPkt("KIF", m_dic_hd_keys, m_dic_kif_in_keys, m_dic_kif_out_keys);
            m_dic_key_pkt = MakeSpecPkt("KEY", m_dic_hd_keys, m_dic_key_in_keys, m_dic_key_out_keys);
            m_dic_tms_pkt = MakeSpecPkt("TMS", m_dic_hd_keys, m_dic_tms_in_keys, m_dic_tms_out_keys);
            m_dic_van_pkt = MakeSpecPkt("PAY", m_dic_hd_keys, m_dic_van_in_keys, m_dic_van_out_keys);

            // The indexer overwrites instead of throwing on a key already present; afterwards
            // SetSendData and SetRecvData accept header keys such as term_id.
            foreach (KeyValuePair<string, int> key in m_dic_hd_keys)
            {
                m_dic_mdl_in_keys[key.Key]  = key.Value;
                m_dic_mdl_out_keys[key.Key] = key.Value;
                m_dic_kif_in_keys[key.Key]  = key.Value;
                m_dic_kif_out_keys[key.Key] = key.Value;
                m_dic_key_in_keys[key.Key]  = key.Value;
                m_dic_key_out_keys[key.Key] = key.Value;
                m_dic_tms_in_keys[key.Key]  = key.Value;
                m_dic_tms_out_keys[key.Key] = key.Value;
                m_dic_van_in_keys[key.Key]  = key.Value;
                m_dic_van_out_keys[key.Key] = key.Value;
            }

            // Added after the layouts, so strSpecCode passes set and get checks but is never
            // written to or read from a frame through these layouts.
            m_dic_mdl_in_keys[strSpecCode] = 3;
            m_dic_mdl_out_keys[strSpecCode] = 3;
            m_dic_kif_in_keys[strSpecCode] = 3;
            m_dic_kif_out_keys[strSpecCode] = 3;
            m_dic_key_in_keys[strSpecCode] = 3;
            m_dic_key_out_keys[strSpecCode] = 3;
            m_dic_tms_in_keys[strSpecCode] = 3;
            m_dic_tms_out_keys[strSpecCode] = 3;
            m_dic_van_in_keys[strSpecCode] = 3;
            m_dic_van_out_keys[strSpecCode] = 3;
        }

        /// <summary>
        /// 전문쌍 구조체 만들기
        /// </summary>
        /// <param name="param_s_pkt">전문구분</param>
        /// <param name="param_dic_hd">헤더 Key리스트</param>
        /// <param name="param_dic_in">Send Key리스트</param>
        /// <param name="param_dic_out">Recv Key리스트</param>
        /// <returns></returns>
        private static Dictionary<string, string[]> MakeSpecPkt(string param_s_pkt, Dictionary<string, int> param_dic_hd, Dictionary<string, int> param_dic_in, Dictionary<string, int> param_dic_out)
        {
            // Builds ["", send layout, receive layout]: both start with "@key," per header key,
            // then add "FS,key," per body key. For KIF the send layout is
            // "@biz_code,...,@reseved_4,FS,taxno,FS,pub_key_ver,FS,reserved,"; the trailing comma
            // yields an empty token that both parsers skip.
            string[] arr_str = new string[3];
            Dictionary<string, string[]> dic_out = new Dictionary<string, string[]>();

            // Indexes 1 and 2 start null, and += concatenation treats null as empty.
            arr_str[0] = "";
            // Field order follows the dictionary's enumeration order, so the wire order depends on
            // it.
            foreach (KeyValuePair<string, int> key in param_dic_hd)
            {
                arr_str[1] += "@" + key.Key + ",";
                arr_str[2] += "@" + key.Key + ",";
            }

            foreach (KeyValuePair<string, int> key in param_dic_in)
            {
                arr_str[1] += "FS," + key.Key + ",";
            }

            foreach (KeyValuePair<string, int> key in param_dic_out)
            {
                arr_str[2] += "FS," + key.Key + ",";
            }

            // Each call returns a new one-entry dictionary keyed by the kind name, with its own
            // array.
            dic_out.Add(param_s_pkt, arr_str);
            return dic_out;
        }
    }
}
