extern alias dalri;

using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AxspsnifferLib;
using dalri::DalriTo;
using Xunit;

namespace DalriTo.Tests
{
    // Runs under Mono with a display (xvfb-run) and Debian's socat on PATH.
    public class DalriToTests : IDisposable
    {
        readonly string m_sDir = Path.Combine(Path.GetTempPath(), "dalrito_" + Guid.NewGuid().ToString("N"));

        public DalriToTests()
        {
            Directory.CreateDirectory(m_sDir);
            // Each test points the config at its own temporary folder, so the INI files stay
            // separate.
            ClsConfig.m_sCfgFullFilePath = Path.Combine(m_sDir, "BralaRel.ini");
            ClsLog.Init(Log_LevelsT.INFO, "DalriTo", Path.Combine(m_sDir, "log"));
        }

        public void Dispose()
        {
            ClsLog.End();
            Directory.Delete(m_sDir, true);
        }

        void LoadIni(string ini)
        {
            File.WriteAllText(ClsConfig.m_sCfgFullFilePath, ini);
            ClsConfig.LoadConfig();
        }

        string Log()
        {
            // ClsLog.End comes first, so the log is written out before the file is read.
            ClsLog.End();
            return File.ReadAllText(ClsLog.LogFileName);
        }

        static void AssertInOrder(string log, params string[] lines)
        {
            int[] pos = lines.Select(l => log.IndexOf(l)).ToArray();
            // A missing later line gives -1 and breaks the strictly increasing order; the log is
            // the failure message.
            Assert.True(pos[0] >= 0 && pos.Zip(pos.Skip(1), (a, b) => a < b).All(b => b), log);
        }

        [Fact]
        public void HiddenFormSniffsAConfiguredPortBothWaysUntilClosed()
        {
            string dev = Path.Combine(m_sDir, "dev"), ctl = Path.Combine(m_sDir, "ctl"), app = Path.Combine(m_sDir, "COM3");
            // a pty pair stands for the device: the sniffer relays to dev, the test plays the device on ctl
            using (Process device = Process.Start(new ProcessStartInfo("socat", $"PTY,link={dev},raw,echo=0 PTY,link={ctl},raw,echo=0") { UseShellExecute = false }))
            {
                // This waits up to 5 s (100 × 50 ms) for socat to create both links.
                for (int i = 0; i < 100 && !(File.Exists(dev) && File.Exists(ctl)); i++) Thread.Sleep(50);
                Environment.SetEnvironmentVariable("SPSNIFFER_COM3", app + "," + dev);
                // A SnifferDate two days ahead is not yet expired, and Reader_Port=3 makes COM3
                // the READER port.
                LoadIni($"[COMMON]\r\nSnifferDate={DateTime.Today.AddDays(2):yyyyMMdd}\r\n[READER_INFO]\r\nReader_Port=3\r\n");

                FrmMain frm = new FrmMain();
                frm.Show();
                using (FileStream fsApp = new FileStream(app, FileMode.Open, FileAccess.ReadWrite))
                using (FileStream fsDev = new FileStream(ctl, FileMode.Open, FileAccess.ReadWrite))
                {
                    fsApp.Write(new byte[] { 0x02, 0x41, 0x03 }, 0, 3);
                    fsApp.Flush();
                    // The pauses let each direction be relayed and logged before the other side
                    // writes.
                    Thread.Sleep(300);
                    fsDev.Write(new byte[] { 0x06 }, 0, 1);
                    fsDev.Flush();
                    Thread.Sleep(300);
                }
                frm.Close();
                device.Kill();
                // Closing the form removes the COM3 link.
                Assert.False(File.Exists(app));
            }

            AssertInOrder(Log(), "[COM3][READER][OPEN]", "[COM3][->] READER (3) [02 41 03]", "[COM3][<-] READER (1) [06]",
                "[COM3][READER][CLOSE]", "Serial Port [READER][COM3] Monitoring is stop");
        }

        [Fact]
        public void SnifferDateFromTodayOnOrUnreadableIsExpired()
        {
            LoadIni("");
            // With no SnifferDate the program is not expired; today's date and an unreadable date
            // both count as expired.
            Assert.False(Program.IsExpired());
            LoadIni($"[COMMON]\r\nSnifferDate={DateTime.Today:yyyyMMdd}\r\n");
            Assert.True(Program.IsExpired());
            LoadIni("[COMMON]\r\nSnifferDate=2099-01-01\r\n");
            Assert.True(Program.IsExpired());
        }

        [Fact]
        public void PortListTakesDevicesInUseOncePerPort()
        {
            LoadIni("[READER_INFO]\r\nReader_Port=3\r\nNFCDongle_Port=4\r\nNFCDongle_YN=N\r\n[SIGNPAD_INFO]\r\nSign_Port=3\r\nSign_YN=Y\r\n" +
                    "[BARCODE_INFO]\r\nSerialBar_Port=7\r\nUSBBar_YN=N\r\n[CAT_INFO]\r\nCAT_Port=-1\r\n");
            SortedList list = FrmMain.GetSniffPortList();
            // COM3 appears once, as READER, even though the sign pad also uses it; the NFC dongle
            // is switched off and CAT_Port -1 adds nothing.
            Assert.Equal(new[] { "COM3", "COM7" }, list.Keys.Cast<string>());
            Assert.Equal(new[] { "READER", "BARCODE" }, list.Values.Cast<string>());
        }

        [Fact]
        public void ReadsAreLoggedAsOneLineBeforeTheNextWrite()
        {
            CtlSerialSniffing ctl = new CtlSerialSniffing("SIGNPAD", "COM9");
            // The two reads (1 + 2 bytes) are held and logged as one 3-byte line when the write
            // arrives.
            Raise(ctl, "OnRead", new _ISerialPortMonitorAxEvents_OnReadEvent(new byte[] { 0x01 }));
            Raise(ctl, "OnRead", new _ISerialPortMonitorAxEvents_OnReadEvent(new byte[] { 0x02, 0x03 }));
            Raise(ctl, "OnWrite", new _ISerialPortMonitorAxEvents_OnWriteEvent(new byte[] { 0x06 }));

            AssertInOrder(Log(), "[COM9][<-] SIGNPAD (3) [01 02 03]", "[COM9][->] SIGNPAD (1) [06]");
        }

        static void Raise(CtlSerialSniffing ctl, string name, object e)
        {
            // The handlers are non-public, so they are called by reflection with a null sender.
            typeof(CtlSerialSniffing).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctl, new object[] { null, e });
        }
    }
}
