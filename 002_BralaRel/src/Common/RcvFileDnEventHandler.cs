namespace BralaRel.Common
{
    /// <summary>
    /// 파일 다운로드 수신 이벤트 핸들러
    /// </summary>
    public delegate void RcvFileDnEventHandler(object sender, RcvFileDnEventArgs e);
}
