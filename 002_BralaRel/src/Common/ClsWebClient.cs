using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;

namespace BralaRel.Common
{
    /// <summary>
    /// Downloads one file from m_HttpPath + name in the background, shows the percent on
    /// m_ProcessBar and the speed on m_lblDnSpeed / m_txt_DnSpeed, and raises RcvFileDnEvent when
    /// the download ends.
    /// </summary>
    public class ClsWebClient
    {
        public string m_HttpPath = "";
        public ProgressBar m_ProcessBar = null;
        public Label m_lblDnSpeed = null;
        public TextBox m_txt_DnSpeed = null;

        public event RcvFileDnEventHandler RcvFileDnEvent;

        private Stopwatch m_swDown = new Stopwatch();

        /// <summary>
        /// Starts the download and returns at once; false when it could not be started.
        /// </summary>
        public bool HttpDownload(string sFileName, string sLocalPath)
        {
            try
            {
                WebClient oClient = new WebClient();
                oClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                oClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);

                m_swDown.Restart();
                oClient.DownloadFileAsync(new Uri(m_HttpPath + sFileName), sLocalPath);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (m_ProcessBar != null)
            {
                m_ProcessBar.Value = Math.Min(e.ProgressPercentage, m_ProcessBar.Maximum);
            }

            double dSec = m_swDown.Elapsed.TotalSeconds;
            string sSpeed = string.Format("{0:#,##0} KB/Sec", dSec > 0 ? e.BytesReceived / 1024.0 / dSec : 0);

            if (m_lblDnSpeed != null)
            {
                m_lblDnSpeed.Text = sSpeed;
            }

            if (m_txt_DnSpeed != null)
            {
                m_txt_DnSpeed.Text = sSpeed;
            }
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            m_swDown.Stop();
            ((WebClient)sender).Dispose();

            bool bCancel = e.Cancelled || e.Error != null;

            if (!bCancel && m_ProcessBar != null)
            {
                m_ProcessBar.Value = m_ProcessBar.Maximum;
            }

            if (RcvFileDnEvent != null)
            {
                RcvFileDnEvent(this, new RcvFileDnEventArgs(bCancel));
            }
        }
    }
}
