/*
 * Spec kinds with one-digit code strings; IC, VAN and CAT share "0" but are values 1, 4, 5.
 */
using System.ComponentModel;

namespace BralaRel.Spec
{
    public enum TYPE_SPEC
    {
        [Description("")]
        NULL = 0,
        [Description("0")]
        IC,
        [Description("1")]
        NFC,
        [Description("9")]
        PAD,
        [Description("0")]
        VAN,
        [Description("0")]
        CAT
    }

}
