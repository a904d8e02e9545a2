/*
 * Logs for the whole program through static state, to one file per day and, if enabled, to a
 * TextBox. Init must run first; until it sets the level, folder and prefix, Log returns without
 * writing. Log formats the message, adds a timestamp and hands the line to WriteLog, which opens
 * or rolls the file and appends under a lock. The overload with bDate can also echo the line
 * through PrintLog. End closes the file, and a later Log call reopens it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DalriTo
{
	public class ClsLog
	{
		public static int SocketID
		{
			set
			{
				ClsLog.m_nFD = value;
			}
		}

		public static string TrID
		{
			get
			{
				return ClsLog.m_szTrID;
			}
			set
			{
				// An empty value is replaced by a new GUID in Base64 with its trailing == removed.
				// The 16 bytes give 24 Base64 characters, so the ID is 22 characters long.
				if (value == "")
				{
					ClsLog.m_szTrID = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("==", "");
					return;
				}
				ClsLog.m_szTrID = value;
			}
		}

		public static string TermID
		{
			set
			{
				ClsLog.m_szTermID = value;
			}
		}

		public static string LogPath
		{
			get
			{
				return ClsLog.m_szPath;
			}
			set
			{
				ClsLog.m_szPath = value;
			}
		}

		public static string LogFileName
		{
			get
			{
				return ClsLog.m_szFileName;
			}
			// WriteLog overwrites this each time it opens a file, so a value set here lasts only
			// until the next open.
			set
			{
				ClsLog.m_szFileName = value;
			}
		}

		public static string LogPrefix
		{
			set
			{
				ClsLog.m_szPrefix = value;
			}
		}

		public static bool Logging
		{
			get
			{
				return ClsLog.m_bLogging;
			}
			set
			{
				ClsLog.m_bLogging = value;
			}
		}

		public static bool UILogging
		{
			get
			{
				return ClsLog.m_bUILogging;
			}
			set
			{
				ClsLog.m_bUILogging = value;
			}
		}

		public static TextBox LogTextBox
		{
			get
			{
				return ClsLog.m_txtLog;
			}
			set
			{
				ClsLog.m_txtLog = value;
			}
		}

		/// <summary>
		/// Only the folder is created here; the file is opened by the first WriteLog. A
		/// CreateDirectory failure is not caught.
		/// </summary>
		public static void Init(Log_LevelsT param_log_level, string param_s_prefix, string param_s_path)
		{
			ClsLog.m_nLogLevel = param_log_level;
			ClsLog.m_szPath = param_s_path;
			if (!Directory.Exists(ClsLog.m_szPath))
			{
				Directory.CreateDirectory(ClsLog.m_szPath);
			}
			ClsLog.m_szPrefix = param_s_prefix;
			ClsLog.m_bInit = true;
		}

		public static void End()
		{
			if (!ClsLog.m_bInit)
			{
				return;
			}
			try
			{
				if (ClsLog.m_File != null)
				{
					ClsLog.m_File.Flush();
					ClsLog.m_File.Close();
					ClsLog.m_File = null;
				}
			}
			catch (Exception)
			{
			}
		}

		public static void Log(Log_LevelsT level, Log_RolesT role, string param_s_format, params object[] param_obj)
		{
			string s = "";
			if (!ClsLog.m_bInit)
			{
				return;
			}
			// Levels compare by enum value; a message below the level given to Init is dropped.
			if (level < ClsLog.m_nLogLevel)
			{
				return;
			}
			try
			{
				string str = Thread.CurrentThread.ManagedThreadId.ToString();
				string str2 = string.Concat(new string[]
				{
					"[",
					DateTime.Now.ToString("yyyy.MM.dd"),
					" ",
					DateTime.Now.ToString("HH:mm:ss.fff"),
					"]"
				});
				// Braces are read as format items even with no arguments, so unmatched braces make
				// string.Format throw. The catch block then writes that exception's text in place
				// of the message.
				s = string.Format(param_s_format, param_obj);
				ClsString.ToEDesc(level);
				ClsString.ToEDesc(role);
				ClsLog.WriteLog(str2 + s);
			}
			catch (Exception ex)
			{
				ClsLog.WriteLog(ex.ToString());
			}
		}

		public static void Log(Log_LevelsT level, Log_RolesT role, bool bDate, string param_s_format, params object[] param_obj)
		{
			string str = "";
			string str2 = "";
			if (!ClsLog.m_bInit)
			{
				return;
			}
			if (level < ClsLog.m_nLogLevel)
			{
				return;
			}
			try
			{
				string str3 = Thread.CurrentThread.ManagedThreadId.ToString();
				if (bDate)
				{
					str = string.Concat(new string[]
					{
						"[",
						DateTime.Now.ToString("yyyy.MM.dd"),
						" ",
						DateTime.Now.ToString("HH:mm:ss.fff"),
						"]"
					});
				}
				else
				{
					str = "";
				}
				str2 = string.Format(param_s_format, param_obj);
				ClsString.ToEDesc(level);
				ClsString.ToEDesc(role);
				ClsLog.WriteLog(str + str2);
				if (ClsLog.UILogging)
				{
					ClsLog.PrintLog(str + str2, new object[0]);
				}
			}
			catch (Exception ex)
			{
				ClsLog.WriteLog(ex.ToString());
			}
		}

		public static void PrintLog(string param_s_format, params object[] param_obj)
		{
			if (ClsLog.m_txtLog == null)
			{
				return;
			}
			// Calls from other threads are passed to the TextBox's thread with Invoke, which waits
			// until the text has been appended.
			if (ClsLog.m_txtLog.InvokeRequired)
			{
				ClsLog.PrintLogCallback method = new ClsLog.PrintLogCallback(ClsLog.PrintLog);
				ClsLog.m_txtLog.Invoke(method, new object[]
				{
					param_s_format,
					param_obj
				});
				return;
			}
			ClsLog.m_txtLog.AppendText(string.Format(param_s_format, param_obj) + "\r\n");
			ClsLog.m_txtLog.Refresh();
		}

		private static void WriteLog(string param_s_log)
		{
			if (!ClsLog.m_bInit)
			{
				return;
			}
			DateTime now = DateTime.Now;
			try
			{
				// A file is opened on first use and whenever the day of the month changes. It is
				// named Path\Prefix_yyyyMMdd.log and opened for appending in code page 51949, so
				// restarts on the same day keep adding to one file.
				if (ClsLog.m_File == null || ClsLog.m_nPreDay != now.Day)
				{
					ClsLog.m_nPreDay = now.Day;
					if (ClsLog.m_File != null)
					{
						ClsLog.m_File.Flush();
						ClsLog.m_File.Close();
						ClsLog.m_File = null;
					}
					ClsLog.m_szFileName = string.Concat(new string[]
					{
						ClsLog.m_szPath,
						"\\",
						ClsLog.m_szPrefix,
						"_",
						now.ToString("yyyyMMdd"),
						".log"
					});
					ClsLog.m_File = new StreamWriter(ClsLog.m_szFileName, true, Encoding.GetEncoding(51949));
				}
				if (ClsLog.m_File != null)
				{
					// The write and flush run under a lock on the writer, so lines from different
					// threads do not interleave. Each line is flushed at once, and any exception
					// is swallowed.
					StreamWriter lockedFile = ClsLog.m_File;
					Monitor.Enter(lockedFile);
					try
					{
						ClsLog.m_File.WriteLine(param_s_log);
						ClsLog.m_File.Flush();
					}
					finally
					{
						Monitor.Exit(lockedFile);
					}
				}
			}
			catch
			{
			}
		}

		private static bool m_bInit = false;

		private static bool m_bExit = false;

		private static StreamWriter m_File = null;

		private static TextBox m_txtLog = null;

		private static int m_nPreDay = 0;

		private static string m_szPath = "";

		private static string m_szFileName = null;

		private static string m_szPrefix = "";

		private static int m_nFD = 0;

		private static string m_szTrID = "";

		private static string m_szTermID = "";

		private static bool m_bLogging = true;

		private static bool m_bUILogging = false;

		private static Log_LevelsT m_nLogLevel;

		private delegate void PrintLogCallback(string param_s_format, params object[] param_obj);
	}
}
