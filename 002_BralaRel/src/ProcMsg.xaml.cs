/// ***********************************************
/// * @file  : ProcMsg.cs
/// * @brief : ÁøÇà °æ°í ¸Þ¼¼Áö(°³ÀÎÁ¤º¸ Ãë±Þ¹æÄ¡, ÁÖ¹®Ãë¼Ò,)
/// * @DATE  : 2018 / 07 / 25
/// ***********************************************

using System.Windows;
using BralaRel.Common;
using System;
using System.Threading;

namespace BralaRel
{
	/// <summary>
	/// ProcMsg.xaml ÀÌ ÇÔ¼ö ÀÔ´Ï´Ù
	/// </summary>
	public partial class ProcMsg : Window
	{
		/// <summary>
		/// Displays a message window that closes itself after a given number of seconds. The
		/// constructor sets the text and timeout. Loaded starts the timer, and the timer's first
		/// Elapsed, marshalled onto the UI thread, calls Exit to stop it and close the window.
		/// </summary>
		int m_nTimeOut;

		bool m_bTimer;
		System.Timers.Timer m_timer = new System.Timers.Timer();

		public ProcMsg(string param_s_msg, int param_n_timeout)
		{
			this.InitializeComponent();

			// The timeout is in seconds; zero or negative means no timer is started, so the window
			// stays open until closed some other way.
			m_nTimeOut = param_n_timeout;

			Info_Content.Text = param_s_msg;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (m_nTimeOut > 0)
			{
				this.StartTimer(m_nTimeOut * 1000);
			}
			// Line breaks are replaced by a marker so that the message is logged as a single line.
			ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POP_MSG, string.Format("TIMEOUT[{0}] CONTENT[{1}]", m_nTimeOut, Info_Content.Text.Replace("\r\n", "[<-]")));
		}

		private void Exit()
		{
			StopTimer();
			Topmost = false;

			Window.GetWindow(this).Close();
		}

		private void StartTimer(int param_n_interval)
		{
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
			if (this.Dispatcher.Thread.Equals(Thread.CurrentThread) == false)
			{
				// Elapsed arrives on a pool thread, while closing the window must happen on the UI
				// thread.
				this.Dispatcher.BeginInvoke(new Action(() => Timer_Elapsed(sender, e)));
				return;
			}

			this.Exit();
		}
	}
}
