extern alias ralla;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Ionic.Zip;
using ralla::RallaRel;
using Xunit;

namespace RallaRel.Tests
{
    /// <summary>
    /// RallaRel.exe is run under Mono as the agent starts it, from a run folder of its own where the
    /// Windows paths C:\BralaRel\Log and C:\BralaRel\Data are folders of that literal name. The tests
    /// start the SMTP sink (stubs/SmtpSink) on 127.0.0.1:25 and the CDN (python3 -m http.server) on
    /// 127.0.0.1:80; /etc/hosts points mail.support.example and cdn.download.example there.
    /// </summary>
    public class RallaRelTests : IDisposable
    {
        const string LOG = @"C:\BralaRel\Log";
        static readonly Encoding EucKr = Encoding.GetEncoding(51949);
        static readonly string Repo = Path.GetFullPath(Path.Combine(Src(), "..", "..", ".."));
        static string Src([CallerFilePath] string p = "") => p;
        string m_sRunDir;

        public void Dispose()
        {
            try { if (m_sRunDir != null) Directory.Delete(m_sRunDir, true); } catch (IOException) { }
        }

        [Fact]
        public void Cmd1001_MailsZipOfRecentLogs_SplitPast19MiB()
        {
            string dir = NewRun(), mail = Path.Combine(dir, "mail");
            WriteLog(dir, "a.log", 0);
            WriteLog(dir, "b.log", 7);          // PERIOD 7: seven whole days old is still sent
            WriteLog(dir, "c.log", 8);
            WriteLog(dir, "crash.dmp", 30);     // dumps are sent whatever their age
            WriteLog(dir, "note.txt", 0);
            byte[] big = new byte[20 << 20];
            new Random(1).NextBytes(big);       // does not compress: the zip passes 19 MiB
            File.WriteAllBytes(Path.Combine(dir, LOG, "big.log"), big);
            WriteTmp(dir);

            Process sink = Serve($"\"{Repo}/stubs/SmtpSink/smtp_sink.py\" 127.0.0.1 25 \"{mail}\"", 25);
            try { Run(dir, "29000 1001 req.tmp"); } finally { sink.Kill(); }

            byte[][] parts = Directory.GetFiles(mail).OrderBy(f => f).Select(f => Attachment(File.ReadAllText(f))).ToArray();
            Assert.Equal(19922944, parts[0].Length);     // .z01 first, the .zip last
            using (ZipFile zip = ZipFile.Read(new MemoryStream(parts.SelectMany(p => p).ToArray())))
                Assert.Equal(new[] { "a.log", "b.log", "big.log", "crash.dmp" }, zip.EntryFileNames.OrderBy(n => n));
            Assert.False(File.Exists(Path.Combine(dir, LOG + @"\req.tmp")));
        }

        [Fact]
        public void Cmd1001_MailsTheTrayRequest()
        {
            // The tray's 장애접수 item: BralaRel writes the request and starts "<port> 1001 <file>".
            string dir = NewRun(), mail = Path.Combine(dir, "mail");
            WriteLog(dir, "a.log", 0);
            BralaRel.Data.ClsConfig.m_sShop_Name = "본점";
            BralaRel.Data.ClsConfig.m_sTerm_Id = "1234567890";
            string sTmp = BralaRel.Common.ClsFunc.SendMail_INIWrite("장애접수");
            File.Move(LOG + @"\" + sTmp, Path.Combine(dir, LOG + @"\" + sTmp));

            Process sink = Serve($"\"{Repo}/stubs/SmtpSink/smtp_sink.py\" 127.0.0.1 25 \"{mail}\"", 25);
            try { Run(dir, "29000 1001 " + sTmp); } finally { sink.Kill(); }

            string eml = File.ReadAllText(Directory.GetFiles(mail).Single());
            Assert.Matches(@"^\[장애접수\]\[[0-9.]+\]한달 로그 - 본점 매장 \(1234567890\)$", Subject(eml));
            Assert.Contains("_1234567890_log.zip", eml);
        }

        [Fact]
        public void Cmd1001_SinkDown_FailsAndKeepsZip()
        {
            string dir = NewRun();
            WriteLog(dir, "a.log", 0);
            WriteTmp(dir);
            Assert.Contains("장애 접수를 실패했습니다.", Run(dir, "29000 1001 req.tmp H"));
            Assert.Single(Directory.GetFiles(dir), f => f.EndsWith("_log.zip"));
        }

        [Fact]
        public void Cmd1001_WithoutTmpFile_LogsAndEnds()
        {
            Assert.Contains("장애접수 TMP파일이 누락되었습니다.", Run(NewRun(), "29000 1001"));
        }

        [Fact]
        public void Cmd2000_DownloadsAndRunsWithE()
        {
            string dir = NewRun(), cdn = Path.Combine(dir, "cdn");
            Directory.CreateDirectory(Path.Combine(cdn, "offline"));
            File.Copy(Path.Combine(dir, "app", "RallaRel.exe"), Path.Combine(cdn, "offline", "Setup.exe"));    // any managed exe

            Process http = Serve($"-m http.server 80 --bind 127.0.0.1 --directory \"{cdn}\"", 80);
            try { Run(dir, "29000 2000 http://cdn.download.example/offline/Setup.exe E"); } finally { http.Kill(); }

            Assert.Equal(File.ReadAllBytes(Path.Combine(cdn, "offline", "Setup.exe")), File.ReadAllBytes(Path.Combine(dir, @"app\Downloads\Setup.exe")));
            AssertStarted(dir, @"app\Downloads\Setup.exe");
        }

        [Fact]
        public void Cmd1000_DeletesLogsOlderThanAMonth()
        {
            string dir = NewRun();
            WriteLog(dir, "old.log", 32);
            WriteLog(dir, "month.log", 31);
            WriteLog(dir, "old.dmp", 40);
            Run(dir, "29000 1000");
            Assert.Equal(new[] { "month.log", "old.dmp" }, Directory.GetFiles(Path.Combine(dir, LOG)).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void Cmd0000_StartsAgent()
        {
            string dir = NewRun();
            File.Copy(Path.Combine(dir, "app", "RallaRel.exe"), Path.Combine(dir, @"app\BralaRel.exe"));     // <dir>\BralaRel.exe
            Run(dir, "29000 0000");
            AssertStarted(dir, @"app\BralaRel.exe");
        }

        [Fact]
        public void UnknownCommand_LogsAndEnds()
        {
            Assert.Contains("9999 : 정의정의 되지 않은 명령어", Run(NewRun(), "29000 9999"));
        }

        [Fact]
        public void ParseArgs_TakesOneStringOrSeparateWords()
        {
            Program.ParseArgs(new[] { "29000 1001 req.tmp H" });
            Assert.Equal(("29000", "1001", "req.tmp", "H"), (ClsConfig.m_sSock_Port, ClsConfig.m_sCmdID, ClsConfig.m_sSendMailFile, ClsConfig.m_sSendMailOpt));
            Program.ParseArgs(new[] { "29000", "2000", "http://cdn.download.example/a/Setup.exe" });
            Assert.Equal(("2000", "http://cdn.download.example/a/Setup.exe", ""), (ClsConfig.m_sCmdID, ClsConfig.m_strDownFile, ClsConfig.m_strDownOpt));
        }

        [Fact]
        public void Main_EndsWhenItsCommandRunsAlready()
        {
            // Mono keeps named mutexes inside one process, so the rule is checked in-process.
            string log = LOG + @"\RallaRel_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            File.Delete(log);
            using (new Mutex(true, "RallaRel_1000"))
                Program.Main(new[] { "29000 1000" });
            Assert.Contains("1000 : 이미 실행중입니다.", File.ReadAllText(log, EucKr));
        }

        /// <summary> A run folder holding a copy of the program in app/ and the empty log and data folders. </summary>
        string NewRun()
        {
            string dir = m_sRunDir = Path.Combine(Path.GetTempPath(), "rallarel_" + Guid.NewGuid().ToString("N"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;     // the build output (assemblies may run from a shadow copy)
            Directory.CreateDirectory(Path.Combine(dir, "app"));
            foreach (string f in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "RallaRel.exe*")))
                File.Copy(f, Path.Combine(dir, "app", Path.GetFileName(f)));
            Directory.CreateDirectory(Path.Combine(dir, LOG));
            Directory.CreateDirectory(Path.Combine(dir, @"C:\BralaRel\Data"));
            return dir;
        }

        /// <summary> RallaRel.exe "&lt;args&gt;" in the run folder; gives its log. </summary>
        static string Run(string dir, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("mono", $"app/RallaRel.exe \"{args}\"") { WorkingDirectory = dir, UseShellExecute = false }))
            {
                bool bEnded = p.WaitForExit(120000);
                if (!bEnded) p.Kill();
                Assert.True(bEnded && p.ExitCode == 0, "RallaRel did not end cleanly");
            }
            return ReadLog(dir);
        }

        static string ReadLog(string dir) => File.ReadAllText(Path.Combine(dir, LOG + @"\RallaRel_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), EucKr);

        /// <summary> The exe started is a RallaRel copy: without arguments it logs its start with empty arguments. </summary>
        static void AssertStarted(string dir, string exe)
        {
            Assert.Contains(exe + "][] => 프로세스를 실행합니다.", ReadLog(dir));
            for (int i = 0; i < 100 && !ReadLog(dir).Contains("실행인자 : []"); i++) Thread.Sleep(100);
            Assert.Contains("실행인자 : []", ReadLog(dir));
        }

        static Process Serve(string args, int port)
        {
            Process p = Process.Start(new ProcessStartInfo("python3", args) { UseShellExecute = false });
            for (int i = 0; i < 50 && !Listening(port); i++) Thread.Sleep(100);
            Assert.False(p.HasExited, "port " + port + " is taken");
            return p;
        }

        static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        static void WriteLog(string dir, string name, int nDaysOld)
        {
            string f = Path.Combine(dir, LOG, name);
            File.WriteAllText(f, name);
            File.SetLastWriteTime(f, DateTime.Now.AddDays(-nDaysOld));
        }

        /// <summary> The request as the agent leaves it: an EUC-KR INI named C:\BralaRel\Log\req.tmp. </summary>
        static void WriteTmp(string dir) => File.WriteAllText(Path.Combine(dir, LOG + @"\req.tmp"),
            "[COMMON]\r\nSUBJECT=[test] fault report\r\nTERM_ID=1234567890\r\nBODY=" + Convert.ToBase64String(EucKr.GetBytes("화면이 멈춥니다"))
            + "\r\nPERIOD=7\r\nEVENT_LOG_YN=N\r\n", EucKr);

        /// <summary> The Subject header of a stored mail, a UTF-8 Q-encoded word, decoded. </summary>
        static string Subject(string eml) => Encoding.UTF8.GetString(Regex.Matches(Regex.Match(eml, @"^Subject: =\?utf-8\?Q\?(.*)\?=\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value, "=([0-9A-F]{2})|.")
            .Cast<Match>().Select(m => m.Groups[1].Success ? Convert.ToByte(m.Groups[1].Value, 16) : (byte)(m.Value == "_" ? ' ' : m.Value[0])).ToArray());

        /// <summary> The base64 attachment of a stored mail. </summary>
        static byte[] Attachment(string eml)
        {
            string sBoundary = Regex.Match(eml, "boundary=\"?([^\";\\s]+)").Groups[1].Value;
            string sPart = eml.Split(new[] { "--" + sBoundary }, StringSplitOptions.None).First(s => s.Contains("attachment;"));
            return Convert.FromBase64String(sPart.Substring(sPart.IndexOf("\r\n\r\n")).Trim());
        }
    }
}
