using System.ComponentModel;

namespace DorvoZo
{
    /// <summary>
    /// Code tables of the patch program; the Description is the text the code uses (file name,
    /// URL, header field length). ENUM_PROCESS_STATE is shared with RallaRel (004 links this file).
    /// </summary>
    public static class ClsEnum
    {
        /// <summary>
        /// 다운로드 진행단계
        /// </summary>
        public enum ENUM_PROCESS_STATE
        {
            [Description("패치프로그램 다운로드")]
            psSelfDownLoad = 0,
            [Description("패치프로그램 교체")]
            psSelfPatch,
            [Description("업데이트 목록 다운로드")]
            psGetUpdatelist,
            [Description("업데이트 목록 재다운로드")]
            psGetUpdatelistRetry,
            [Description("파일 다운로드")]
            psDownloading,
        }

        /// <summary>
        /// 실행 파일 (실행 폴더 기준 파일명)
        /// </summary>
        public enum ENUM_DAEMON_FILE
        {
            [Description("BralaRel.exe")]
            Main = 0,               // 메인(VCAT) 프로그램
            [Description("DorvoZo.exe")]
            Patch,                  // 패치 프로그램
            [Description("DorvoZoTmp.exe")]
            Patch_Tmp,              // 교체용 패치 프로그램
            [Description("DorvoZo.cdn")]
            Patch_Cdn,              // 교체전 패치 프로그램 이름변경
            [Description("DorvoZo.kex")]
            Patch_Kex,              // CDN 패치 프로그램 (헤더 + 압축)
            [Description("RallaRel.exe")]
            LogDel,                 // 로그삭제/장애접수 프로그램
            [Description("TORLEVEXSecureSetup.ini")]
            SetupINI,               // 설치경로 INI
        }

        /// <summary>
        /// 종료 메시지로 끝내는 프로세스 (확장자 제외)
        /// </summary>
        public enum ENUM_DAEMON_PROCESS
        {
            [Description("DalriTo")]
            Sniffer = 0,
        }

        /// <summary>
        /// 업데이트 전후 강제 종료 프로세스 (확장자 제외)
        /// </summary>
        public enum ENUM_KILL_PROCESS
        {
            [Description("BralaRel")]
            Main = 0,
            [Description("BralaRelMonit")]
            Monit,
            [Description("RallaRel")]
            LogDel,
        }

        /// <summary>
        /// CDN 기본 경로
        /// </summary>
        public enum ENUM_PATCH_URL
        {
            [Description("http://cdn.update-server.example/BralaRel/")]
            Real = 0,
            [Description("http://cdn.update-server.example/BralaRel_TEST/")]
            Test,
        }

        /// <summary>
        /// 업데이트 목록 파일
        /// </summary>
        public enum ENUM_PATCH_FILE
        {
            [Description("UpdateFileList.xml")]
            ServerXmlFile = 0,
        }

        /// <summary>
        /// 헤더 필드 길이 (위치 0/10/40/60/80, 헤더 100 바이트)
        /// </summary>
        public enum ENUM_FILELEN_INFO
        {
            [Description("10")]
            VERSION = 0,
            [Description("30")]
            MD5,
            [Description("20")]
            DATETIME,
            [Description("20")]
            SIZE,
            [Description("20")]
            EXT,
        }
    }
}
