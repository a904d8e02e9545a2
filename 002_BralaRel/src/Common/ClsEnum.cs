/*
 * Enumerations naming log severity levels and log areas, each member tagged with a Description
 * attribute whose text equals the member name, plus one window message constant. Explicit values
 * pin the start of each group so later members keep fixed numbers.
 */
using System.ComponentModel;

namespace BralaRel.Common
{
    /// <summary>
    /// 로그 레벨 구분
    /// </summary>
    public enum Log_LevelsT
    {
        [Description("TRACE")]
        TRACE = 0,
        [Description("DEBUG")]
        DEBUG,
        [Description("INFO")]
        INFO,
        [Description("WARN")]
        WARN,
        [Description("ERROR")]
        ERROR,
        [Description("FATAL")]
        FATAL,
        [Description("SYSTEM")]
        SYSTEM,

        /// <summary>
        /// SYSTEM counts up to 6 from TRACE, so NONE at 7 continues the run without a gap.
        /// </summary>
        [Description("NONE")]
        NONE = 7,
        /// <summary>
        /// TOAST sits well outside the 0 to 7 run; the printer code logs caught exceptions at this
        /// level.
        /// </summary>
        [Description("TOAST")]
        TOAST = 99,
    }

    /// <summary>
    /// 로그 영역 구분
    /// </summary>
    public enum Log_RolesT
    {
        [Description("MAIN")]
        MAIN = 0,
        [Description("SERVER")]
        SERVER,
        [Description("FUNC")]
        FUNC,
        [Description("VAN")]
        VAN,
        [Description("CARD")]
        CARD,
        [Description("NFC")]
        NFC,
        [Description("PAYON")]
        PAYON,
        [Description("SIGNPAD")]
        SIGNPAD,
        [Description("SIGN")]
        SIGN,
        [Description("PIN")]
        PIN,
        [Description("SERIAL")]
        SERIAL,
        [Description("BAR")]
        BAR,
        [Description("CASH")]
        CASH,
        [Description("CASHIC")]
        CASHIC,
        [Description("SPEC")]
        SPEC,
        [Description("CONFIG")]
        CONFIG,

        /// <summary>
        /// CONFIG counts up to 15, so the explicit values from here through HTTP at 24 leave no
        /// gaps.
        /// </summary>
        [Description("POS_MAIN")]
        POS_MAIN = 16,
        [Description("VIEW")]
        VIEW,
        [Description("POP_MSG")]
        POP_MSG,

        [Description("CAT_MAIN")]
        CAT_MAIN = 19,
        [Description("CAT_SRL")]
        CAT_SRL,
        [Description("CAT_TCP")]
        CAT_TCP,

        [Description("END_INIT")]
        END_INIT = 22,
        [Description("CDN")]
        CDN = 23,
        [Description("HTTP")]
        HTTP = 24,
    }

    /// <summary> Window messages posted to another process's windows (ClsFunc.PostProcessEndMsg). </summary>
    public enum ENUM_MESSAGE
    {
        /// <summary>
        /// Standard Win32 close message, 16 in decimal.
        /// </summary>
        WM_CLOSE = 0x0010,
    }
}
