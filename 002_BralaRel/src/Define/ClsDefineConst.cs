namespace BralaRel.Define
{
    /// <summary>
    /// Window message ids of the Win32 API that this agent sends itself.
    /// </summary>
    public static class ClsDefine_Spec
    {
        public enum WindowMessage : uint
        {
            WM_COPYDATA = 0x004A,
        }
    }

    /// <summary>
    /// Framing of the POS's fixed-length request: STX, 4-digit length, header, RS-separated
    /// records, ETX.
    /// </summary>
    public static class ClsDefineConst
    {
        public const char __STX__ = (char)0x02;
        public const char __ETX__ = (char)0x03;
        public const char __RS__ = (char)0x1E;

        /// <summary>
        /// STX(1) 길이(4) 명령코드(4) 업무코드(6) 단말기ID(10) 단말기코드(4) 단말시리얼(16)
        /// 단말인증번호(12) 단말모듈버전(4) UTRANS_NO(1) 영수증인쇄(1) 화면플래그(1) 예약(3)
        /// </summary>
        public const int g_iPRO_HEADER = 67;

        /// <summary>
        /// Prefix of the record that carries the reader port ("PORT" + 2 digits).
        /// </summary>
        public const string PORT = "PORT";
    }

    public static class ClsConstantDefine
    {
        public const string FMT_ERROR_CODE_NORMAL = "0000";     // 정상처리되었습니다.
        public const string FMT_ERROR_CODE_PARSEERR = "R999";   // 전문포맷이 부정확합니다.

        /// <summary>
        /// 접근인증키: the first 12 bytes go out with the app version (SLU_CERT_ID).
        /// </summary>
        public const string STR_CERT_ID = ClsDefine.SW_CERT_VER;
    }
}
