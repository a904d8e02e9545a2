using System;

namespace BralaRel.Common
{
    /// <summary>
    /// Sent with RcvFileDnEvent when a ClsWebClient download ends; _bCancel is set when the file
    /// did not arrive (cancelled or failed).
    /// </summary>
    public class RcvFileDnEventArgs : EventArgs
    {
        public bool _bCancel = false;

        public RcvFileDnEventArgs(bool bCancel)
        {
            _bCancel = bCancel;
        }
    }
}
