using System;
using System.Collections.Generic;

namespace BralaRel.Data
{
    /// <summary>
    /// 가맹점 정보 조회 데이터
    /// </summary>
    public class ClsMchtData : ICloneable<ClsMchtData>
    {
        /// <summary>
        /// 자료, 조회 결과
        /// </summary>
        public List<ClsMchtData> ITEMS { get; set; } = null;
        /// <summary>
        /// 가맹점 사업자 번호
        /// </summary>
        public string TAX_NO { get; set; }

        /// <summary>
        /// POS 단말기 번호
        /// </summary>
        public string TERM_ID { get; set; }
        /// <summary>
        /// POS 기기번호
        /// </summary>
        public string POS_ID { get; set; }
        /// <summary>
        /// 처리결과
        /// </summary>
        public string RESULT { get; set; } = "대기";
        /// <summary>
        /// 처리결과 코드
        /// </summary>
        public string RES_CD { get; set; }
        /// <summary>
        /// 처리결과 메세지
        /// </summary>
        public string RES_MSG { get; set; }

        /// <summary>
        /// 가맹점 명
        /// </summary>
        public string MCHT_NAME { get; set; }

        /// <summary>
        /// 대표자 명
        /// </summary>
        public string ONER_NAME { get; set; }

        /// <summary>
        /// 가맹점 전화번호
        /// </summary>
        public string MCHT_TEL_NO { get; set; }

        /// <summary>
        /// 가맹점 주소
        /// </summary>
        public string MCHT_ADDR { get; set; }

        /// <summary>
        /// 콜센터 전화번호
        /// </summary>
        public string CALL_TEL_NO { get; set; }

        /// <summary>
        /// 가맹점 승인시간
        /// </summary>
        public string OTX_DT { get; set; }

        /// <summary>
        /// 처리결과 성공
        /// </summary>
        public const string SUCCESS = "정상";
        /// <summary>
        /// 처리결과 실패
        /// </summary>
        public const string FAIL = "실패";

        /// <summary>
        /// 객체 복제
        /// </summary>
        /// <returns></returns>
        public ClsMchtData Clone()
        {
            // ITEMS is not copied, so a clone always has a null ITEMS list. The remaining fields
            // are strings, so the copies share no mutable state.
            ClsMchtData clsMcht = new ClsMchtData
            {
                TAX_NO = TAX_NO,
                TERM_ID = TERM_ID,
                RESULT = RESULT,
                POS_ID = POS_ID,
                RES_CD = RES_CD,
                RES_MSG = RES_MSG,
                MCHT_NAME = MCHT_NAME,
                ONER_NAME = ONER_NAME,
                MCHT_TEL_NO = MCHT_TEL_NO,
                MCHT_ADDR = MCHT_ADDR,
                CALL_TEL_NO = CALL_TEL_NO,
                OTX_DT = OTX_DT
            };
            return clsMcht;
        }
    }
}
