/*
 * Checks a remote XML manifest for a newer version while the page is being constructed, then
 * finishes with a one-second timer that either closes the window or restarts the program.
 * UpdateCheck sends a GET request, and UpdateInfo fills the four remote fields from the reply. The
 * remote version is then compared with the running file's product version. If it is newer, the zip
 * is downloaded to the temp folder, CheckSum verifies its MD5, and Unzip extracts it. TimerHandler
 * reads the timer's Tag: null closes the window, while any other value shuts down and relaunches
 * the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;

namespace BralaRel
{
    /// <summary>
    /// Update.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Update : System.Windows.Controls.Page
    {
        //자동 업데이트
        private string updateUrl = "http://localhost/update.xml";

        /// <summary>
        /// Set only by UpdateInfo and null until then; if several item nodes match, the last one's
        /// values remain.
        /// </summary>
        private string remoteVersion;
        private string remoteChangelog;
        private string remoteUrl;
        private string remoteChecksum;

        /// <summary>
        /// Both paths sit under the user's temp directory, so each run reuses the same zip file and
        /// extraction folder.
        /// </summary>
        private string downloadFile = Path.Combine(Path.GetTempPath(), "update.zip");
        private string updateDir = Path.Combine(Path.GetTempPath(), "update");

        public Update()
        {
            InitializeComponent();
            // Runs synchronously, so the network request, download and extraction all finish
            // before the constructor returns.
            UpdateCheck();
        }

        private void TimerHandler(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick, so this handler acts once per UpdateCheck.
            System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
            timer.Stop();
            if (timer.Tag == null)
            {
                System.Windows.Window window = System.Windows.Window.GetWindow(this);
                window.Close();
                return;
            }
            if (System.Windows.Application.Current != null)
            {
                Console.WriteLine("프로그램 재시작");
                // Shutdown is queued through BeginInvoke and runs after this handler returns,
                // while Process.Start launches the new instance immediately with the argument
                // "Updated".
                System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                }));
                Process.Start(System.Windows.Application.ResourceAssembly.Location, "Updated");
            }

            return;
        }

        private void UpdateInfo(StreamReader sr)
        {
            XmlDocument xmlDOC = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities named in
            // the manifest.
            xmlDOC.XmlResolver = null;
            try
            {
                xmlDOC.Load(sr);
                // Evaluated from the document node, "item" matches only a root element named item,
                // so the manifest's root must be item with these four child elements.
                XmlNodeList items = xmlDOC.SelectNodes("item");
                if (items != null)
                {
                    foreach (XmlNode item in items)
                    {
                        // SelectSingleNode returns null for a missing child, and the resulting
                        // exception is swallowed below, leaving any fields already assigned.
                        remoteVersion = item.SelectSingleNode("version").InnerText;
                        remoteChangelog = item.SelectSingleNode("changelog").InnerText;
                        remoteUrl = item.SelectSingleNode("url").InnerText;
                        remoteChecksum = item.SelectSingleNode("checksum").InnerText;

                        Console.WriteLine(remoteVersion);
                        Console.WriteLine(remoteChangelog);
                        Console.WriteLine(remoteUrl);
                        Console.WriteLine(remoteChecksum);
                    }
                }
            }
            catch (Exception)
            {
                return;
            }

            return;
        }

        private bool CheckSum(string filePath)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    // Hash bytes print as "AB-CD-..."; lowercasing and removing the dashes gives
                    // "abcd...", so the manifest value must be 32 lowercase hex digits for this
                    // case-sensitive match.
                    string localChecksum = BitConverter.ToString(md5.ComputeHash(stream)).ToLower().Replace("-", "");
                    if (!remoteChecksum.Equals(localChecksum))
                    {
                        Console.WriteLine(localChecksum);
                        return false;
                    }
                }
            }

            return true;
        }

        private void Unzip(string filePath, string destPath)
        {
            using (Package package = Package.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                foreach (PackagePart part in package.GetParts())
                {
                    // A part URI such as "/bin/a.dll" becomes destPath\bin\a.dll once its leading
                    // slash is trimmed.
                    string fileName = Path.GetFullPath(Path.Combine(destPath, part.Uri.OriginalString.TrimStart('/')));
                    // The folder is cut at the last backslash, which relies on GetFullPath
                    // yielding Windows separators.
                    string dir = fileName.Remove(fileName.LastIndexOf('\\'));

                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    using (Stream source = part.GetStream(FileMode.Open, FileAccess.Read))
                    {
                        // File.Create overwrites any existing file of the same name.
                        FileStream target = File.Create(fileName);
                        source.CopyTo(target);
                        target.Close();
                    }
                }

                return;
            }
        }

        public void UpdateCheck()
        {
            HttpWebRequest httpWR = (HttpWebRequest)WebRequest.Create(updateUrl);
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

            httpWR.Method = "GET";
            // Timeout is in milliseconds, so 10000 gives ten seconds.
            httpWR.Timeout = 10000;

            timer.Tick += new EventHandler(TimerHandler);
            // The arguments are days, hours, minutes and seconds, giving a one-second delay.
            timer.Interval = new TimeSpan(0, 0, 0, 1);
            
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)httpWR.GetResponse())
                {
                    Console.WriteLine(response.StatusCode);
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        UpdateInfo(sr);
                        Version version = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
                        // A null remoteVersion from a failed parse throws here; the outer catch
                        // then starts the timer with a null Tag, which closes the window.
                        if (new Version(remoteVersion) > version)
                        {
                            try
                            {
                                WebClient wc = new WebClient();
                                //현재 파일 다운 로드 경로
                                wc.DownloadFile(remoteUrl, downloadFile);
                                if(!CheckSum(downloadFile))
                                {
                                    // On a mismatch the timer is never started, so the page stays
                                    // open.
                                    return;
                                }
                                Unzip(downloadFile, updateDir);
                                // Any non-null Tag selects the restart branch in TimerHandler.
                                timer.Tag = "Restart";
                                timer.Start();
                                return;
                            }
                            catch (Exception)
                            {
                                // A download or extraction error starts the timer without a Tag,
                                // so the window closes after one second.
                                timer.Start();
                                return;
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                timer.Start();
                return;
            }

            // Reached when the remote version is not newer, and the window closes after one
            // second.
            timer.Start();
            return;
        }

    }
}
