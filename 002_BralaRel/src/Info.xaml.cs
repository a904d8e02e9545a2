/*
 * Shows a message window that closes with a numeric result: 1 from the OK button or Enter, 0 from
 * Escape, and 99 when the optional timeout runs out. Keys are not handled by the controls.
 * Window_PreviewKeyDown posts a numbered message to the window's own handle. WndProc, hooked in by
 * EnableWinProc once the window is loaded, turns that message back into an OK click or an exit.
 * Callers read the code through GetResult after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using BralaRel.Common;

namespace BralaRel
{
    /// <summary>
    /// Info.xaml ýùÉ ?Çÿ??????´Ñöê?ä©?ÿ????
    /// </summary>
    public partial class Info : Window
    {
        /// <summary>
        /// Result read by GetResult; it stays 0 until Exit sets it.
        /// </summary>
        private System.Int32 m_nRet;
        private System.Int32 m_nTimeOut = 0;
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        private System.Boolean m_bTimer;

        /// <summary>
        /// param_n_timeout is in seconds; 0 or less means no timer, and the window waits for a key
        /// or click.
        /// </summary>
        public Info(System.Int32 param_n_timeout)
        {
            InitializeComponent();
            m_nTimeOut = param_n_timeout;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_nTimeOut > 0)
            {
                // Example: 3 becomes a 3000 ms timer that exits with 99.
                StartTimer(m_nTimeOut * 1000);
            }

            // Line breaks in the content are replaced with [<-] so the log entry stays on one
            // line.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POP_MSG, string.Format("TIMEOUT[{0}] TITLE[{1}] CONTENT[{2}]", m_nTimeOut, Info_Title.Text, Info_Content.Text.Replace("\r\n", "[<-]")));

            // The hook needs the window's presentation source, which exists once the window has
            // loaded.
            EnableWinProc();
        }

        public System.Int32 GetResult()
        {
            return m_nRet;
        }

        #region event
        /// <summary>
        /// Set by EnableWinProc and used as the target of the messages posted for Enter and Escape.
        /// </summary>
        private static IntPtr m_Handle; //?âê£ÿ¼Äë?─âèÜ¿? local ?ûÄ┼ù? ¢½¢À¿?

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Enter also ends here, because WndProc raises this button's Click event.
            Exit(1);
        }

        /// <summary>
        /// Shared by the button, Escape and the timer. It stores the code before closing, so
        /// GetResult returns it afterward.
        /// </summary>
        private void Exit(System.Int32 param_n_ret)
        {
            m_nRet = param_n_ret;
            StopTimer();
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }

        #endregion
        #region 1. Timer ?¿ï?
        //???? ?¿Éú▓ä?èï???èKÇû?
        private void StartTimer(System.Int32 param_n_interval)
        {
            StopTimer();

            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }
        //???? ?¿Éú▓ä?èï????ÿ???
        private void StopTimer()
        {
            if (m_bTimer == true)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
                m_bTimer = false;
            }
        }
        //???? ?º⌐þöù?Ç⌐┤???Timer_Elapsed
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread, so the call is re-queued onto the dispatcher before
            // the window closes.
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                Dispatcher.BeginInvoke(new Action(() => Timer_Elapsed(sender, e)));
                return;
            }
            Exit(99);
        }
        #endregion

        /// <summary>
        /// ?£ÿ??àü ?âé??Çû?
        /// </summary>
        public void EnableWinProc()
        {
            // The window's presentation source is cast to HwndSource to get its handle and attach
            // WndProc. SetForegroundWindow then brings the window forward so it receives keyboard
            // input.
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            m_Handle = source.Handle;
            source.AddHook(WndProc);
            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        /// <summary>
        /// ?£ÿ?┼░ÿÇâÇ???àê?? OnHotKeyDown
        /// Å«âè┼ﬂ ?▒ÇÅখ│ ??┼╗
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter and Escape are posted rather than acted on here, so the action runs
                    // later from WndProc. The two numbers must match the cases in WndProc.
                    ClsWin32Api.PostMessage(m_Handle, 34771, (System.Int32)e.Key, 0);
                    break;
                case Key.Escape:
                    ClsWin32Api.PostMessage(m_Handle, 34773, (System.Int32)e.Key, 0);
                    break;
            }

            // Every key is marked handled, so no key press reaches the OK button or other controls
            // directly.
            e.Handled = true;
        }
            
        /// <summary>
        /// ?£ÿ??àü ?¼ÆÅÿ£? ?£ÿ¿£ ???£╝
        /// </summary>
        /// <param name="hwnd">?£ÿ¿£ ???£ ?£ÿ?ë¢½â¡</param>
        /// <param name="uMessage">Windows 1; dd32 API ¢½¢À¿?┤ô┃?äó? ?£ÿËÜÿ┤å ?ÿ¿ØÇÅ?ê¿?£┤ ?£ÿ▓êÇïö ??┬ÀýºÇ??ê¢? ¢¼┤ë░⌐ÇÅ??ä╣??ôÄ? ¢¼┤â¿Ç╣¿ (0x0000)</param>
        /// <param name="wParam">?£ÿ¿£?┤ô┃ ?£ÿÇû? ÿÅï?ÿ£?╝┬¼ ÿ¿òÅï¿õ¿┬¼ ?¼Ü??ÇïèÇ░? ¢¼┤â¿Ç╣¿?╝ÅÇ ???ûÇïèÇ░? ÿ¼┤ë░⌐Å??ûÇ ?£┤▓êÇïö</param>
        /// <param name="lParam">?£ÿ¿£?┤ô┃ ?£ÿÇû? ÿÅï?ÿ£?╝┬¼ ÿ¿òÅï¿õ¿┼╗ ?¼Ü??ÇïèÇ░? ÿÅï┼╗ÿ£?╝┼╗ ÿ¿òÅï¿õ¿┼╗ ?¼Ü??ÇïèÇ░? ÿ¼┤ë░⌐Å??ûÇ ?£┤▓êÇïö</param>
        /// <param name="handled">ÿ©¿╝ô┼╗?</param>
        private IntPtr WndProc(IntPtr hwnd, System.Int32 uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = true;

            switch (uMessage)
            {
                case 34771:
                    // Raising the OK button's Click event makes Enter follow the same path as a
                    // mouse click, ending with result 1.
                    OK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, OK));
                    break;
                case 34773:
                    Exit(0);
                    break;
                default:
                    // Messages other than the two posted numbers are left unhandled so normal
                    // window processing continues.
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }
    }
}
