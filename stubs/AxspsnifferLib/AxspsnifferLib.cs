// Stand-in for AxspsnifferLib, the ActiveX serial-port monitor (a driver that cannot be had here),
// with only the members DalriTo uses. The monitoring itself is done by Debian's socat:
// for a port COMn the environment setting SPSNIFFER_COMn=<application-side link>,<device> names
// the pseudo-terminal that socat makes for the application to open, and the device it relays to.
// Start runs `socat -x` between the two and raises OnWrite for application -> device chunks and
// OnRead for device -> application chunks from socat's hex dump, OnOpenClose when the relay opens
// and when it ends; Stop ends socat.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace AxspsnifferLib
{
    public delegate void _ISerialPortMonitorAxEvents_OnOpenCloseEventHandler(object sender, _ISerialPortMonitorAxEvents_OnOpenCloseEvent e);
    public delegate void _ISerialPortMonitorAxEvents_OnReadEventHandler(object sender, _ISerialPortMonitorAxEvents_OnReadEvent e);
    public delegate void _ISerialPortMonitorAxEvents_OnWriteEventHandler(object sender, _ISerialPortMonitorAxEvents_OnWriteEvent e);

    public class _ISerialPortMonitorAxEvents_OnOpenCloseEvent
    {
        public bool bOpen;
        public string szPath;
        public _ISerialPortMonitorAxEvents_OnOpenCloseEvent(bool bOpen, string szPath) { this.bOpen = bOpen; this.szPath = szPath; }
    }

    public class _ISerialPortMonitorAxEvents_OnReadEvent
    {
        public object data;
        public _ISerialPortMonitorAxEvents_OnReadEvent(object data) { this.data = data; }
    }

    public class _ISerialPortMonitorAxEvents_OnWriteEvent
    {
        public object data;
        public _ISerialPortMonitorAxEvents_OnWriteEvent(object data) { this.data = data; }
    }

    public class AxSerialPortMonitorAx : Control, ISupportInitialize
    {
        const string SETTING = "SPSNIFFER_";
        // Events of all monitors are raised one at a time, as the control raises them on one UI thread.
        static readonly object s_lock = new object();

        Process m_proc;
        Thread m_thread;
        bool m_bOpen;
        readonly ManualResetEvent m_started = new ManualResetEvent(false);

        public event _ISerialPortMonitorAxEvents_OnOpenCloseEventHandler OnOpenClose;
        public event _ISerialPortMonitorAxEvents_OnReadEventHandler OnRead;
        public event _ISerialPortMonitorAxEvents_OnWriteEventHandler OnWrite;

        public AxHost.State OcxState { get; set; }

        public bool IsSniffed { get { return m_proc != null && m_bOpen && !m_proc.HasExited; } }

        public int CountPorts { get { return Ports().Length; } }

        public string GetPortName(int index) { return Ports()[index]; }

        public void BeginInit() { }
        public void EndInit() { }

        static string[] Ports()
        {
            return Environment.GetEnvironmentVariables().Keys.Cast<string>().Where(k => k.StartsWith(SETTING))
                .Select(k => k.Substring(SETTING.Length)).OrderBy(k => k).ToArray();
        }

        public void Start(string port)
        {
            Stop();
            string[] s = (Environment.GetEnvironmentVariable(SETTING + port) ?? "").Split(',');
            if (s.Length != 2) throw new ArgumentException(SETTING + port + "=<link>,<device> is not set");

            ProcessStartInfo psi = new ProcessStartInfo("socat", string.Format("-d -d -x PTY,link={0},raw,echo=0 {1},raw,echo=0", s[0], s[1]));
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            m_started.Reset();
            Process proc = Process.Start(psi);
            m_proc = proc;
            m_thread = new Thread(() => ReadDump(proc, s[0]));
            m_thread.IsBackground = true;
            m_thread.Start();
            // Returns once socat relays (IsSniffed true) or has given up (IsSniffed false).
            m_started.WaitOne(5000);
        }

        public void Stop()
        {
            if (m_proc == null) return;
            // SIGTERM lets socat remove its link; the dump reader then raises the close.
            if (!m_proc.HasExited) kill(m_proc.Id, 15);
            m_proc.WaitForExit();
            m_thread.Join();
            m_proc.Dispose();
            m_proc = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Stop();
            base.Dispose(disposing);
        }

        // socat -x writes each chunk as "> date time  length=N from=a to=b" ('>' left to right, that is
        // application to device; '<' the other way) followed by the bytes in hex.
        void ReadDump(Process proc, string link)
        {
            string line;
            int need = 0;
            bool bWrite = false;
            List<byte> chunk = new List<byte>();
            while ((line = proc.StandardError.ReadLine()) != null)
            {
                if (need > 0)
                {
                    foreach (string h in line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        chunk.Add(byte.Parse(h, NumberStyles.HexNumber));
                        need--;
                    }
                    if (need <= 0)
                    {
                        object data = chunk.ToArray();
                        chunk.Clear();
                        lock (s_lock)
                        {
                            if (bWrite) { if (OnWrite != null) OnWrite(this, new _ISerialPortMonitorAxEvents_OnWriteEvent(data)); }
                            else if (OnRead != null) OnRead(this, new _ISerialPortMonitorAxEvents_OnReadEvent(data));
                        }
                    }
                }
                else if ((line.StartsWith("> ") || line.StartsWith("< ")) && line.Contains(" length="))
                {
                    bWrite = line[0] == '>';
                    string len = line.Substring(line.IndexOf(" length=") + 8);
                    need = int.Parse(len.Substring(0, len.IndexOf(' ')));
                }
                else if (line.Contains(" starting data transfer loop"))
                {
                    m_bOpen = true;
                    lock (s_lock) { if (OnOpenClose != null) OnOpenClose(this, new _ISerialPortMonitorAxEvents_OnOpenCloseEvent(true, link)); }
                    m_started.Set();
                }
            }
            proc.WaitForExit();
            if (m_bOpen)
            {
                m_bOpen = false;
                lock (s_lock) { if (OnOpenClose != null) OnOpenClose(this, new _ISerialPortMonitorAxEvents_OnOpenCloseEvent(false, link)); }
            }
            m_started.Set();
        }

        [DllImport("libc")]
        static extern int kill(int pid, int sig);
    }
}
