namespace NAPPluginProtocolClient
{
    public static class ClsComm
    {
        /// <summary>
        /// Key messages a PIN window posts to itself; the same ids as the WM_USER_KEY_* messages
        /// (WM_APP + 2000...) and the POS screen's keypad ids.
        /// </summary>
        public enum CODE
        {
            POS_MESSAGE_NUM = 34768,        // 메인 #0~#9
            POS_MESSAGE_NUM_EXT = 34769,    // 확장 #0~#9
            POS_MESSAGE_OK = 34771,         // 확인
            POS_MESSAGE_CLEAR = 34772,      // 정정
            POS_MESSAGE_CANCEL = 34773,     // 취소
            POS_MESSAGE_DEL = 34774         // 지우기 <
        }
    }
}
