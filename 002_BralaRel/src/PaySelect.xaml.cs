/// ***********************************************
/// * @file  : PaySelect.xaml.cs
/// * @brief : ºÐÇÒ, ÇÒºÎ ¼±ÅÃ »õ¹®
/// * @DATE  : 2018 / 11 / 28
/// ***********************************************

using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace BralaRel
{
	/// <summary>
	/// PaySelect.xaml
	/// </summary>
	public partial class PaySelect : Window
	{
        /// <summary>
        /// Shows a choice between two card options and a cancel button, with a countdown displayed
        /// on screen. Every way out (a button click, the Escape key, or the countdown running out)
        /// goes through Exit. Exit stops the timer, writes a result code and message into the
        /// shared pay data object and closes the window. Escape is not acted on directly: the key
        /// handler posts a custom window message to this window's handle, and the hook installed by
        /// EnableWinProc turns it into a Cancel click. The countdown starts only in Loaded, after
        /// the handle exists and the timeout value has been read.
        /// </summary>
        private const int WM_USER_USEENTER = 34773;

        /// <summary>
        /// Static, so it holds the handle of the most recently loaded instance;
        /// Window_PreviewKeyDown posts to this handle.
        /// </summary>
        private static IntPtr m_Handle;

        int m_nTimeOut = 30;
		bool m_bTimer;
		System.Timers.Timer m_timer = new System.Timers.Timer();
        
        private ClsPayData m_clsPayData;

		public PaySelect()
		{
            this.InitializeComponent();

            // Results are written into this shared object rather than returned, so whoever holds
            // App.g_clsPayData sees them after the window closes.
            this.m_clsPayData = App.g_clsPayData;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ClsFunc.SetWindowScreen(this, this.m_clsPayData.Pop_Screen);

            tb_Credit_IC.Text = ((string) FindResource("Bank_Card_Credit")).Replace(@"\r\n", Environment.NewLine);
            tb_Cash_IC.Text = ((string) FindResource("Bank_Card_Cash_IC")).Replace(@"\r\n", Environment.NewLine);

            // Must run in Loaded: before the window is shown it has no HwndSource, so neither the
            // handle nor the hook would be available.
            this.EnableWinProc();

            this.m_nTimeOut = this.m_clsPayData.TimeOut;
			this.txt_timer.Text = this.m_nTimeOut.ToString();

            // The logo replaces the text title only when the configured file exists; otherwise the
            // text title stays visible.
            if(File.Exists(ClsConfig.m_sLogoFullFilePath) == true)
			{
				Img_logo.Visibility = Visibility.Visible;
				txt_title.Visibility = Visibility.Collapsed;

				Img_logo.Source = new BitmapImage(new Uri(ClsConfig.m_sLogoFullFilePath, UriKind.RelativeOrAbsolute));
				Img_logo.Stretch = Stretch.Uniform;
				Img_logo.Height = 80;
			}
			else
			{
				Img_logo.Visibility = Visibility.Collapsed;
				txt_title.Visibility = Visibility.Visible;
			}

            StartTimer(1000);
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Exit("R203", ClsEnum.ENUM_RES_CODE.VCAT);
		}

		private void Credit_IC_Click(object sender, RoutedEventArgs e)
		{
			Exit("BT01", ClsEnum.ENUM_RES_CODE.VCAT);
		}

		private void Cash_IC_Click(object sender, RoutedEventArgs e)
		{
			Exit("BT02", ClsEnum.ENUM_RES_CODE.VCAT);
		}

		private void StartTimer(int param_n_interval)
		{
			// Stopping first removes any earlier Elapsed subscription, so the handler stays
			// attached only once even if StartTimer is called again.
			this.StopTimer();
			this.m_timer.Interval = param_n_interval;
			this.m_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
			this.m_timer.Start();
			this.m_bTimer = true;
		}

		private void StopTimer()
		{
			if (this.m_bTimer)
			{
                this.m_timer.Elapsed -= new System.Timers.ElapsedEventHandler(this.Timer_Elapsed);
                this.m_timer.Stop();
			}
			this.m_bTimer = false;
		}

		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on a pool thread, so the call is re-queued onto
			// the UI thread before touching controls.
			if (this.Dispatcher.Thread.Equals(Thread.CurrentThread) == false)
			{
                this.Dispatcher.BeginInvoke(new Action(() => Timer_Elapsed(sender, e)));
				return;
			}

			// Post-decrement: with TimeOut 30 the display counts 29 down to 0, and the next tick,
			// which finds 0, closes the window about 31 seconds after loading; a zero or negative
			// TimeOut closes on the first tick.
			if (this.m_nTimeOut-- <= 0)
			{
                StopTimer();
                this.Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
			}

			this.txt_timer.Text = this.m_nTimeOut.ToString();
        }

		private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
		{
            this.StopTimer();

            this.m_clsPayData.ResCd = param_s_rescd;
            this.m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum, false);

			ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]",
                                                                 this.m_clsPayData.ResCd, this.m_clsPayData.ResMsg));

            Topmost = false;
            Window.GetWindow(this).Close();
        }


        /// <summary>
        /// Keyboard Escape Press Event »ç¿ëÀ» À§ÇÑ µî·Ï
        /// </summary>
        public void EnableWinProc()
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

            m_Handle = source.Handle;

            source.AddHook(new HwndSourceHook(WndProc));

            ClsWin32Api.SetForegroundWindow(m_Handle);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClsWin32Api.PostMessage(m_Handle, WM_USER_USEENTER, (int)e.Key, 0);
            }

            // Every key is marked handled, so no key reaches the window's controls; only Escape
            // leads to an action.
            e.Handled = true;
        }

        private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the custom message is consumed; every other message is passed back as unhandled
            // for normal processing.
            handled = true;

            // Raising Cancel's Click runs Cancel_Click, so Escape ends with the same R203 result
            // as pressing the button.
            if ( uMessage == WM_USER_USEENTER)
                Cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, Cancel));
            else
                handled = false;

            return IntPtr.Zero;
        }
    }
}
