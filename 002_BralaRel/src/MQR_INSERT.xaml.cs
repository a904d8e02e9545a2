using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using BralaRel.BizPos;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using QRCoder;

namespace BralaRel
{
	/// <summary>
	/// MQR_Insert.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class MQR_Insert : Window
	{
		private const int WM_OK_CLICK = 34771;
		private const int WM_EXIT_CLICK = 34775;

		private static IntPtr m_Handle;

		// TimeOut
		private int m_nTimeOut = 30;
		private bool m_bTimer = false;
		private readonly System.Timers.Timer m_timer = new System.Timers.Timer();
		private bool m_bTimeOut = false;

		// QR코드
		public ClsRecvJson m_clsRecvJson;
		public ClsSendJson m_clsSendJson;
		private ClsPayData m_clsPayData;

		// 방어코드
		private bool m_bClose = false;
		private bool m_bOK = false;

		// Object
		private ClsBizMain m_clsBizMain = null;
		#region MQR_Insert

		/// <summary>
		/// Constructor
		/// </summary>
		public MQR_Insert()
		{
			InitializeComponent();

			// 인스턴스 초기화
			m_clsPayData = App.g_clsPayData;
			m_clsBizMain = m_clsPayData.p_cls_bizMain;
			if (m_clsBizMain != null)
			{
				m_clsRecvJson = m_clsBizMain.m_clsRecvJson;
				m_clsSendJson = m_clsBizMain.m_clsSendJson;
			}
		}
		
		#endregion

		#region Window_Loaded

		/// <summary>
		/// Window_Loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// 화면에 위치
			ClsFunc.SetWindowScreen(this, m_clsPayData.Pop_Screen);

			// 모의테스트
			if (ClsDefine.IsTestPay()) tb_Test_Mode.Visibility = Visibility.Visible;

			string s_barcode = ClsString.Base64(false, m_clsPayData.USER_DATA, false, false);
			string s_etc_info = ClsString.Base64(false, m_clsPayData.RESERVED, false, false);

			if (s_barcode.Length <= 0)
			{
				PostExit("R111");
				return;
			}

			m_clsPayData.USER_DATA = string.Format("{0}{1}{2}", s_etc_info, '\u000F', m_clsPayData.Etc_Info);
			if (string.IsNullOrEmpty(m_clsPayData.USER_DATA))
			{
				PostExit("R110");
				return;
			}

			// English
			if (ClsConfig.m_sPOS_LANG == "en-US")
			{
				Text_QR_Insert_1.FontSize = 18;
				Text_QR_Insert_2.FontSize = 18;
				OK.Width = OK.Width * 2.0;
				Text_QR_Insert_4.Text = (string)FindResource("QR_Insert_4");
			}

			// QR바코드 생성
			QRCodeGenerator qrGenerator = new QRCodeGenerator();
			QRCodeData qrCodeData = qrGenerator.CreateQrCode((s_barcode), QRCodeGenerator.ECCLevel.Q);

			QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
			System.Drawing.Bitmap bap = qrCode.GetGraphic(20);
			Img_QRCode.Source = BitmapToImageSource(bap);

			// TimeOut 체크
			EnableWinProc();
			if (m_clsPayData.TimeOut > 0) { m_nTimeOut = m_clsPayData.TimeOut; }

			txt_timer.Text = m_nTimeOut.ToString();
			StartTimer(1000);
		} 
		#endregion

		// 이미지변경
		private System.Windows.Media.ImageSource BitmapToImageSource(System.Drawing.Bitmap bitmap)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				bitmap.Save(memory, ImageFormat.Bmp);
				memory.Position = 0;
				System.Windows.Media.Imaging.BitmapImage bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
				bitmapimage.BeginInit();
				bitmapimage.StreamSource = memory;
				bitmapimage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapimage.EndInit();
				return bitmapimage;
			}
		}

		#region StartTimer

		/// <summary>
		/// StartTimer
		/// </summary>
		/// <param name="param_n_interval"></param>
		private void StartTimer(int param_n_interval)
		{
			StopTimer();

			m_timer.Interval = param_n_interval;
			m_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
			m_timer.Start();
			m_bTimer = true;
		}
		#endregion

		#region StopTimer

		/// <summary>
		/// StopTimer
		/// </summary>
		private void StopTimer()
		{
			if (m_bTimer)
			{
				m_timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
				m_timer.Stop();
			}
			m_bTimer = false;
		}
		#endregion

		#region Timer_Elapsed

		/// <summary>
		/// Timer_Elapsed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (Dispatcher.Thread.Equals(Thread.CurrentThread) == false)
			{
				Dispatcher.BeginInvoke(new Action(() => { Timer_Elapsed(sender, e); }));
				return;
			}

			if (m_nTimeOut-- <= 0)
			{
				m_bTimeOut = true;
				StopTimer();

				// 타임아웃 => OK버튼 누른것처럼
				ClsWin32Api.PostMessage(m_Handle, WM_OK_CLICK, 0, 0);
			}
			else
				txt_timer.Text = m_nTimeOut.ToString();
		}
		#endregion

		#region OK_Click

		/// <summary>
		/// OK_Click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			if (m_bOK) return;

			OK.Content = (string)FindResource("PayCheck");
			m_bOK = true;

			// English
			if (ClsConfig.m_sPOS_LANG == "en-US")
			{
				OK.Width = OK.Width / 2.0;
			}

			StartCheckQrPay();
		}
		#endregion

		#region StartCheckQrPay

		/// <summary>
		/// StartCheckQrPay
		/// </summary>
		private async void StartCheckQrPay()
		{
			bool bRetry = false;
			try
			{
				// 메세지 처리 쓰레드 생성
				await Task.Run(() =>
				{
					while (true)
					{
						m_clsBizMain.InitSendJson(ref m_clsSendJson, true);
						ClsBizVAN clsBizVAN = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
						if (clsBizVAN.BizSendVAN(ClsEnum.ENUM_PROC_CD.A17, ClsEnum.ENUM_WORK_CD.SEARCH, App.g_clsSerial_IC, m_clsPayData) && m_clsSendJson.RES_CD != "RQ")
						{
							// 승인완료
							PostExit("00", ClsEnum.ENUM_RES_CODE.DONGLE);
							return;
						}

						// Timeout 발생
						if (m_bTimeOut)
						{
							// Timeout 발생 후 요청 당 1회 체크
							if (bRetry)
							{
								PostExit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
								return;
							}

							// Timeout 발생 후 1회 체크
							bRetry = true;
							Thread.Sleep(1000);
						}
						else
							Thread.Sleep(2000);
					}
				});
			}
			catch (Exception e)
			{
				ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, e.ToString());
				PostExit("R999", ClsEnum.ENUM_RES_CODE.VCAT);
			}
		}
		#endregion

		#region PostExit

		/// <summary>
		/// PostExit
		/// </summary>
		/// <param name="param_s_rescd"></param>
		private void PostExit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
		{
			m_clsPayData.ResCd = param_s_rescd;
			m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);

			// 승인완료가 아닌 경우 승인번호 초기화
			if (m_clsBizMain != null && param_s_rescd != "00") m_clsBizMain.InitSendJson(ref m_clsSendJson, true);

			if (Dispatcher.Thread.Equals(Thread.CurrentThread))
				Exit();
			else
				ClsWin32Api.PostMessage(m_Handle, WM_EXIT_CLICK, 0, 0);
		}
		#endregion

		#region Exit

		/// <summary>
		/// Exit
		/// </summary>
		private void Exit()
		{
			StopTimer();

			if (m_bClose) return;
			m_bClose = true;

			// 로그
			ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));

			Topmost = false;
			Close();

		}
		#endregion

		#region EnableWinProc

		/// <summary>
		/// WinProc Add
		/// </summary>
		public void EnableWinProc()
		{
			System.Windows.Interop.HwndSource hwndSource = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
			m_Handle = hwndSource.Handle;
			hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(this.WndProc));
			ClsWin32Api.SetForegroundWindow(m_Handle);
		}
		#endregion

		#region MQR_Insert_PreviewKeyDown

		/// <summary>
		/// MQR_Insert_PreviewKeyDown
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// 엔터키 => OK버튼 누른것처럼
			if (e.Key == Key.Enter)
				ClsWin32Api.PostMessage(m_Handle, WM_OK_CLICK, (int)e.Key, 0);

			e.Handled = true;
		}

		#endregion

		#region WndProc

		/// <summary>
		/// WndProc
		/// </summary>
		/// <param name="hwnd"></param>
		/// <param name="uMessage"></param>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		/// <param name="handled"></param>
		/// <returns></returns>
		private IntPtr WndProc(IntPtr hwnd, int uMessage, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			handled = true;
			switch (uMessage)
			{
				case WM_OK_CLICK:
					OK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent, OK));
					break;
				case WM_EXIT_CLICK: 
					Exit(); 
					break;
				default:
					handled = false;
					break;
			}
			return IntPtr.Zero;
		} 
		#endregion
	}
}
