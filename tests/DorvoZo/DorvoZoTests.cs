extern alias dz;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using dz::BralaRel.Spec;
using dz::DorvoZo;
using Xunit;

namespace Tests.DorvoZo
{
    /// <summary>
    /// DorvoZo's online update (FrmMain) against the local CDN and its offline update (FrmMainFIles),
    /// each run as the program under Mono, and the rules they rest on.
    /// Needs: xvfb-run, "cdn.update-server.example" in /etc/hosts and python3 -m http.server on its
    /// port 80 serving $DORVOZO_CDN (default /tmp/cdn); the data comes from cdn.py beside this file.
    /// </summary>
    [CollectionDefinition("DorvoZo", DisableParallelization = true)]
    public class DorvoZoCollection { }

    // Alone: the offline update ends BralaRel/RallaRel processes by name, as FrmMainFIles does.
    [Collection("DorvoZo")]
    public class DorvoZoTests : IDisposable
    {
        static readonly string m_sCdn = Environment.GetEnvironmentVariable("DORVOZO_CDN") ?? "/tmp/cdn";
        readonly string m_sRun = Path.Combine(Path.GetTempPath(), "dorvozo_" + Guid.NewGuid().ToString("N"));
        string App(string f) => Path.Combine(m_sRun, "app", f);

        public void Dispose()
        {
            if (Directory.Exists(m_sRun)) Directory.Delete(m_sRun, true);
        }

        static string Script([CallerFilePath] string f = "") => Path.Combine(Path.GetDirectoryName(f), "cdn.py");

        static void Run(string sFile, string sArgs, string sDir)
        {
            Process p = Process.Start(new ProcessStartInfo(sFile, sArgs) { UseShellExecute = false, WorkingDirectory = sDir, RedirectStandardError = true });
            if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(sFile + " " + sArgs); }
            Assert.True(p.ExitCode == 0, p.StandardError.ReadToEnd());
        }

        /// <summary> cdn.py online|offline: the CDN data and the run folder. </summary>
        void Prepare(string sMode, string sTermId = "1000000001")
        {
            string sBin = AppDomain.CurrentDomain.BaseDirectory;    // the build output (xunit shadow-copies assemblies one by one)
            Directory.CreateDirectory(m_sRun);
            Run("python3", sMode == "online" ? $"{Script()} online {m_sCdn} {m_sRun} {sBin} {sTermId}" : $"{Script()} offline {m_sRun} {sBin}", m_sRun);
        }

        /// <summary> Prepare, then DorvoZo.exe "ARGS" from the run folder; returns app/started.log. </summary>
        string Update(string sMode, string sArgs, string sTermId = "1000000001")
        {
            Prepare(sMode, sTermId);
            Run("mono", $"{App("DorvoZo.exe")} \"{sArgs}\"", m_sRun);
            return File.Exists(App("started.log")) ? File.ReadAllText(App("started.log")) : "";
        }

        /// <summary> DorvoZo's log: the file "C:\BralaRel\Log\DorvoZo_yyyyMMdd.log" of the run folder (EUC-KR). </summary>
        string Log() => File.ReadAllText(Directory.GetFiles(m_sRun).Single(f => Path.GetFileName(f).StartsWith("C:\\BralaRel\\Log\\DorvoZo_")), System.Text.Encoding.GetEncoding(51949));

        [Fact]
        public void OnlineUpdate_ReplacesTheChangedFiles_KeepsTheUnchanged_ThenStartsRallaRel1000()
        {
            string sStarted = Update("online", "0.0.0.0 H");

            Assert.Equal("a new\n", File.ReadAllText(App("a.txt")));
            Assert.Equal("b new\n", File.ReadAllText(App("b.txt")));
            Assert.Equal("c same\n", File.ReadAllText(App("c.txt")));
            Assert.Contains("BralaRel.exe", sStarted);
            Assert.Contains("RallaRel.exe 29000 1000", sStarted);
        }

        [Fact]
        public void OnlineUpdate_TerminalNotInTheList_GetsNoUpdate()
        {
            string sStarted = Update("online", "0.0.0.0 H", "1000000009");

            Assert.Equal("a old\n", File.ReadAllText(App("a.txt")));
            Assert.Equal("b old\n", File.ReadAllText(App("b.txt")));
            Assert.Contains("RallaRel.exe 29000 1000", sStarted);
        }

        [Fact]
        public void OnlineUpdate_HeaderMD5Mismatch_StopsThatFile_AndRestoresTheBackup()
        {
            // manual update 1.0.0.9: a is good, b's header MD5 does not match its content
            Update("online", "1.0.0.9 H");

            Assert.Equal("a old\n", File.ReadAllText(App("a.txt")));
            Assert.Equal("b old\n", File.ReadAllText(App("b.txt")));
            Assert.Contains("MD5 불일치", Log());
            Assert.Contains("원복", Log());
        }

        [Fact]
        public void OnlineUpdate_LastFileMissingOnTheCdn_EndsTheDownload_RestoresAndStartsThePrograms()
        {
            // before, the download step waited for a completion that never came (Run times out)
            string sStarted = Update("online", "1.0.0.8 H");

            Assert.Equal("a old\n", File.ReadAllText(App("a.txt")));
            Assert.Contains("BralaRel.exe", sStarted);
            Assert.Contains("RallaRel.exe 29000 1000", sStarted);
        }

        [Fact]
        public void OfflineUpdate_CopiesFilesIntoEachSetupPath_ThenStartsTheMainProgramThere()
        {
            Update("offline", "");

            foreach (string s in new[] { "setupA", "setupB" })
            {
                Assert.Equal("x offline\n", File.ReadAllText(Path.Combine(m_sRun, s, "x.txt")));
                Assert.Equal("y offline\n", File.ReadAllText(Path.Combine(m_sRun, s, "y.dat")));
                Assert.Equal("BralaRel.exe \n", File.ReadAllText(Path.Combine(m_sRun, s, "started.log")));
            }
        }

        [Fact]
        public void ServerConnTest_TakesTheTestCdn()
        {
            Prepare("online");
            string sIni = App("Config\\BralaRel.ini");
            File.WriteAllText(sIni, File.ReadAllText(sIni).Replace("Server_Conn=", "Server_Conn=TEST"));
            Run("mono", $"{App("DorvoZo.exe")} \"0.0.0.0 H\"", m_sRun);

            Assert.Contains("cdn.update-server.example/BralaRel_TEST/0.0.0.0/", Log());
            Assert.Equal("a old\n", File.ReadAllText(App("a.txt")));
        }

        [Fact]
        public void CheckAttrList_MatchesBusiNo_TermNo_PosCd_TermIdEnding_OrEmptyTermId()
        {
            ClsConfig.m_sBusi_No = "1234567890"; ClsConfig.m_sTerm_Id = "1000000123"; ClsConfig.m_sPos_Cd = "ab12";
            using (FrmMain frm = new FrmMain())
            {
                Assert.True(frm.CheckAttrList("9999999999,1234567890", "", "", ""));
                Assert.True(frm.CheckAttrList("", "1000000123", "", ""));
                Assert.True(frm.CheckAttrList("", "", "XX00,AB12", ""));
                Assert.True(frm.CheckAttrList("", "", "", "7,23"));
                Assert.False(frm.CheckAttrList("123456789", "100000012", "AB1", "N,4"));
                ClsConfig.m_sTerm_Id = "";
                Assert.True(frm.CheckAttrList("", "", "", "N"));
            }
        }

        [Fact]
        public void Header_IsParsedAlike_FromTheCdn_AndFromTheDownloadedFile_AndUnpacksOnlyWhenItsMD5Matches()
        {
            Prepare("online");
            string sKex = Path.Combine(m_sCdn, "BralaRel", "0.0.0.0", "a.kex");

            ClsHttp http = new ClsHttp { HttpsPath = "http://cdn.update-server.example/BralaRel/0.0.0.0/" };
            http.GetEncFileData("a.kex", out string sVer, out string sMD5, out string sDT, out string sSize, out string sExt);
            Assert.Equal(("", "6", "txt", 14), (sVer, sSize, sExt, sDT.Length));
            Assert.Equal(new[] { sVer, sMD5, sDT, sSize, sExt }, new[] { 1, 2, 3, 4, 5 }.Select(n => ClsFile.GetEncFileData(sKex, n)));

            Assert.True(ClsFile.MakeDecFile(sKex, App("a.dec")));
            Assert.Equal("a new\n", File.ReadAllText(App("a.dec")));
            Assert.Equal(sMD5, ClsFile.GetFileMD5(App("a.dec")));

            Assert.False(ClsFile.MakeDecFile(Path.Combine(m_sCdn, "BralaRel", "1.0.0.9", "b.kex"), App("b.dec")));
            Assert.False(File.Exists(App("b.dec")));
        }

        [Fact]
        public void Download_OfAFileMissingOnTheCdn_ReportsFailure()
        {
            Prepare("online");
            ClsHttp http = new ClsHttp { HttpsPath = "http://cdn.update-server.example/BralaRel/0.0.0.0/" };

            Assert.True(http.DownloadFile(App("a.dl"), "a.kex", 0));
            Assert.False(http.DownloadFile(App("z.dl"), "z.kex", 0));
        }

        [Fact]
        public void VersionCompare_IsNumeric_AndLocalMD5_IsTheHeadersBase64MD5()
        {
            Assert.True(ClsFunc.CompareTo("1.0.0.10", "1.0.0.9") > 0);
            Assert.Equal(0, ClsFunc.CompareTo("1.0.1.6", "1.0.1.6"));

            // a file without version information compares equal to the header's empty version
            string sFile = Path.Combine(Directory.CreateDirectory(m_sRun).FullName, "c.txt");
            File.WriteAllText(sFile, "c same\n");
            Assert.Equal(0, ClsFunc.CompareTo("", ClsFile.GetFileVer(sFile)));
            using (FileStream fs = File.OpenRead(sFile))
            {
                Assert.Equal(new ClsMD5(fs).GetMD5(), ClsFile.GetFileMD5(sFile));
            }
        }

        [Fact]
        public void BackupFile_ThenRestore_BringsBackTheOldFile_AndTheBackupFolderIsDeleted()
        {
            string sBase = m_sRun + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(m_sRun);
            File.WriteAllText(sBase + "a.txt", "old");

            ClsFunc.BackupFile(sBase, "", "a.txt");
            File.WriteAllText(sBase + "a.txt", "new");
            ClsFunc.Restore_BackupFile(sBase, "a.txt");
            Assert.Equal("old", File.ReadAllText(sBase + "a.txt"));

            ClsFunc.Delete_BackupFolder(sBase);
            Assert.False(Directory.Exists(Path.Combine(sBase, ".backup")));
        }
    }
}
