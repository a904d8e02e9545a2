using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace RallaRel
{
	public class FrmCdnDown : Form
	{
		const int MAX_SIZE = 100;
		const int MIN_SIZE = 0;

		private ClsHttp m_ClsHttp = new ClsHttp();
		private ClsWebClient m_ClsWebClient = new ClsWebClient();

		private ClsEnum.ENUM_PROCESS_STATE m_eStep;

		public const string FILE_DOWN_DIR = "Downloads";

		private string m_strDownFilePath = string.Empty;

		private string m_sCDN_DownLoadFile = string.Empty;

		private IContainer components;

		private ProgressBar cPrgBarSingle;

		private PictureBox pictureBox1;

		private TextBox txt_info;

		private TextBox txt_DnSpeed;

		public FrmCdnDown()
		{
			this.InitializeComponent();
		}

		private void FrmCdnDown_Load(object sender, EventArgs e)
		{
			string[] array = ClsConfig.m_strDownFile.Trim(new char[]
			{
				'/'
			}).Split(new char[]
			{
				'/'
			});
			string strDirName = "";
			for (int i = 0; i < array.Length; i++)
			{
				if (i == array.Length - 1)
				{
					this.m_sCDN_DownLoadFile = array[i];
				}
				else
				{
					strDirName = strDirName + array[i] + "/";
				}
			}
			this.m_ClsHttp.HttpsPath = strDirName;
			this.m_ClsWebClient.m_HttpPath = strDirName;
			Application.ThreadException += new ThreadExceptionEventHandler(this.Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);
			this.m_ClsWebClient.RcvFileDnEvent += new RcvFileDnEventHandler(this.Event_HttpFileDown);
			this.cPrgBarSingle.Maximum = 100;
			this.cPrgBarSingle.Value = 0;
			this.txt_DnSpeed.ResetText();
			this.txt_info.ResetText();
			this.m_ClsWebClient.m_ProcessBar = this.cPrgBarSingle;
			this.m_ClsWebClient.m_txt_DnSpeed = this.txt_DnSpeed;
		}

		private void FrmCdnDown_FormClosed(object sender, FormClosedEventArgs e)
		{
			ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 프로그램 종료 ============");
			Environment.Exit(0);
			Process.GetCurrentProcess().Kill();
		}

		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, e.Exception.ToString());
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, e.ExceptionObject.ToString());
		}

		private void PrintStatus(string strStatus)
		{
			ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, strStatus.Replace("\r\n", "[>]"));
			if (this.txt_info.InvokeRequired)
			{
				this.txt_info.Invoke(new MethodInvoker(delegate
				{
					this.txt_info.Text = strStatus;
				}));
			}
			else
			{
				this.txt_info.Text = strStatus;
			}
			Application.DoEvents();
		}

		private void FrmCdnDown_Shown(object sender, EventArgs e)
		{
			ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "============ 다운로드 시작 ============");
			this.PrintStatus("cdn.download.example 접속중...");
			if (this.Check_ConnCDN(3))
			{
				try
				{
					if (this.m_ClsHttp.GetFileSize(this.m_sCDN_DownLoadFile) <= 0L)
					{
						this.PrintStatus(string.Format("다운로드 파일을 찾을 수 없습니다\r\n[{0}]", this.m_sCDN_DownLoadFile));
						Thread.Sleep(3000);
						base.Close();
					}
					else
					{
						this.PrintStatus(string.Format("다운로드를 시작합니다...\r\n[{0}]", this.m_sCDN_DownLoadFile));
						this.cPrgBarSingle.Value = 0;
						this.cPrgBarSingle.Maximum = 100;
						this.m_eStep = ClsEnum.ENUM_PROCESS_STATE.psDownloading;
						this.m_strDownFilePath = this.GetDownFilePath();
						this.m_ClsWebClient.HttpDownload(this.m_sCDN_DownLoadFile, this.m_strDownFilePath);
					}
				}
				catch (Exception ex)
				{
					ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
				}
				return;
			}
			this.PrintStatus("서버접속에 실패하였습니다.\r\n[cdn.download.example]");
		}

		private string GetDownFilePath()
		{
			string text = ClsConfig.m_sCurrDirPath + "\\Downloads\\" + this.m_sCDN_DownLoadFile;
			if (!ClsFile.PathFileExists(Path.GetDirectoryName(text)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(text));
			}
			if (ClsFile.PathFileExists(text))
			{
				ClsFile.DeleteFile(text);
			}
			return text;
		}

		private bool Check_ConnCDN(int nTimeOut)
		{
			bool result = false;
			try
			{
				TcpClient tcpClient = new TcpClient();
				result = ClsFunc.ConnetTimeout(tcpClient, "cdn.download.example", 80, nTimeOut);
				tcpClient.Close();
			}
			catch (Exception ex)
			{
				ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
			}
			return result;
		}

		private void CDN_DownLoad_Complete()
		{
			Application.DoEvents();
			Thread.Sleep(1000);
			try
			{
				this.PrintStatus(string.Format("다운로드를 완료되었습니다.\r\n[{0}]", this.m_sCDN_DownLoadFile));
				if (ClsConfig.m_strDownOpt == "E")
				{
					this.PrintStatus(string.Format("다운로드 파일을 실행합니다.\r\n[{0}]", this.m_sCDN_DownLoadFile));
					if (!ClsFunc.ProcessStart(this.m_strDownFilePath, "", false, false))
					{
						this.PrintStatus(string.Format("다운로드 파일실행에 실패하였습니다.\r\n[{0}]", this.m_sCDN_DownLoadFile));
						Process.Start("explorer.exe", ClsConfig.m_sCurrDirPath + "\\Downloads");
						return;
					}
				}
				base.Close();
			}
			catch (Exception ex)
			{
				ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
			}
		}

		private void Event_HttpFileDown(object sender, RcvFileDnEventArgs e)
		{
			if (base.InvokeRequired)
			{
				base.Invoke(new FrmCdnDown.Event_HttpFileDown_Delegate(this.Event_HttpFileDown), new object[]
				{
					sender,
					e
				});
				return;
			}
			ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("STEP [{0}]", ClsString.ToEDesc(this.m_eStep)));
			if (e._bCancel)
			{
				ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "다운로드 취소");
				return;
			}
			try
			{
				if (this.m_eStep == ClsEnum.ENUM_PROCESS_STATE.psDownloading)
				{
					this.CDN_DownLoad_Complete();
				}
			}
			catch (Exception ex)
			{
				ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.HTTP, ex.ToString());
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FrmCdnDown));
			this.cPrgBarSingle = new ProgressBar();
			this.pictureBox1 = new PictureBox();
			this.txt_info = new TextBox();
			this.txt_DnSpeed = new TextBox();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			base.SuspendLayout();
			this.cPrgBarSingle.ForeColor = Color.LimeGreen;
			this.cPrgBarSingle.Location = new Point(21, 114);
			this.cPrgBarSingle.Name = "cPrgBarSingle";
			this.cPrgBarSingle.Size = new Size(343, 23);
			this.cPrgBarSingle.Style = ProgressBarStyle.Continuous;
			this.cPrgBarSingle.TabIndex = 4;
			this.pictureBox1.Image = Properties.Resources.img_cdn_download;
			this.pictureBox1.InitialImage = null;
			this.pictureBox1.Location = new Point(21, 3);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(350, 69);
			this.pictureBox1.TabIndex = 7;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.WaitOnLoad = true;
			this.txt_info.BackColor = SystemColors.Window;
			this.txt_info.BorderStyle = BorderStyle.None;
			this.txt_info.Font = new Font("맑은 고딕", 12f, FontStyle.Regular, GraphicsUnit.Point, 129);
			this.txt_info.Location = new Point(20, 143);
			this.txt_info.Multiline = true;
			this.txt_info.Name = "txt_info";
			this.txt_info.ReadOnly = true;
			this.txt_info.Size = new Size(343, 58);
			this.txt_info.TabIndex = 8;
			this.txt_info.TabStop = false;
			this.txt_info.Text = "다운로드를 시작합니다.";
			this.txt_DnSpeed.BackColor = SystemColors.Window;
			this.txt_DnSpeed.BorderStyle = BorderStyle.None;
			this.txt_DnSpeed.Font = new Font("맑은 고딕", 9f, FontStyle.Regular, GraphicsUnit.Point, 129);
			this.txt_DnSpeed.Location = new Point(21, 96);
			this.txt_DnSpeed.Name = "txt_DnSpeed";
			this.txt_DnSpeed.ReadOnly = true;
			this.txt_DnSpeed.Size = new Size(343, 16);
			this.txt_DnSpeed.TabIndex = 9;
			this.txt_DnSpeed.TabStop = false;
			this.txt_DnSpeed.Text = "123,456 KB/Sec";
			this.txt_DnSpeed.TextAlign = HorizontalAlignment.Right;
			base.AutoScaleDimensions = new SizeF(7f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Window;
			base.ClientSize = new Size(383, 205);
			base.Controls.Add(this.txt_DnSpeed);
			base.Controls.Add(this.txt_info);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.cPrgBarSingle);
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.Name = "FrmCdnDown";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "BralaRel 프로세스";
			base.TopMost = true;
			base.FormClosed += new FormClosedEventHandler(this.FrmCdnDown_FormClosed);
			base.Load += new EventHandler(this.FrmCdnDown_Load);
			base.Shown += new EventHandler(this.FrmCdnDown_Shown);
			((ISupportInitialize)this.pictureBox1).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private delegate void Event_HttpFileDown_Delegate(object sender, RcvFileDnEventArgs e);
	}
}
