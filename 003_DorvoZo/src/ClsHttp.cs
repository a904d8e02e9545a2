/*
 * Reads files from an HTTP server whose base address is the HttpsPath prefix, with the file name
 * appended to it. For each call it opens a new request, then checks that the file exists, reads
 * its size or date, hashes its body, parses a fixed-offset text header, or streams it to disk.
 * During a download it raises BeforeDownloading, Downloading and AfterDownloading in that order.
 * The request and response fields are shared by every method and are reset at the start of each
 * call, so calls on one instance should not overlap. Failures are logged and turned into false,
 * empty or zero results rather than thrown.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Windows;
using System.Diagnostics;
using System.Windows.Forms;

namespace DorvoZo
{
    public class ClsHttp
    {
        /// <summary>
        /// Prefix joined to each file name by plain concatenation, so it must end with whatever
        /// separator the server path needs; the constructor leaves it empty.
        /// </summary>
        private string m_HttpsPath;
        private HttpWebRequest request;
        private HttpWebResponse response;

        public string HttpsPath
        {
            get { return m_HttpsPath; }
            set { m_HttpsPath = value; }
        }

        /// <summary>
        /// Per-chunk progress: the chunk buffer size, the bytes written so far, the caller-supplied
        /// expected size, and a KB/s rate.
        /// </summary>
        public delegate void DownloadingEventHandler(long lGetSize, int iCuntSize, long lTotalSize, Single fVal);
        public event DownloadingEventHandler Downloading;

        private void OnDownloading(long lGetSize,int iCuntSize,long lTotalSize,Single fVal)
        {
            if (Downloading != null)
            {
                Downloading(lGetSize, iCuntSize, lTotalSize, fVal);
            }
        }

        public delegate void AfterDownloadingEventHandler(long lFileSize, string sFileName);
        public event AfterDownloadingEventHandler AfterDownloading;

        private void OnAfterDownloading(long lFileSize, string sFileName)
        {
            if (AfterDownloading != null)
            {
                AfterDownloading(lFileSize, sFileName);
            }
        }

        public delegate void BeforeDownloadingEventHandler(long lFileSize, string sFileName);
        public event BeforeDownloadingEventHandler BeforeDownloading;

        private void OnBeforeDownloading(long lFileSize, string sFileName)
        {
            if (BeforeDownloading != null)
            {
                BeforeDownloading(lFileSize, sFileName);
            }
        }

        public ClsHttp()
        {
            m_HttpsPath = "";
        }

        /// <summary>
        /// 지정된 파일이 존재하는지 확인한다.
        /// </summary>
        public bool ExistsFile(string sFileName)
        {
            request = null;
            response = null;

            try
            {
                // GetResponse throws WebException for error status codes as well as for network
                // failures, and both land in the catch as false.
                request = (HttpWebRequest)WebRequest.Create(m_HttpsPath + sFileName);
                response = (HttpWebResponse)request.GetResponse();

                response.Close();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// 지정된 파일의 CRC를 가져온다.
        /// </summary>
        public string GetFileCRC(string sFileName)
        {
            string sResult = string.Empty;
            request = null;
            response = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(m_HttpsPath + sFileName);
                response = (HttpWebResponse)request.GetResponse();

                Stream oReponseStream = response.GetResponseStream();

                // The hash is computed by ClsCRC over the response stream as it is read; on any
                // failure the error is logged and an empty string is returned.
                ClsCRC oCRC = new ClsCRC(oReponseStream);

                sResult= oCRC.GetCrC(oCRC);
                

                oReponseStream.Close();
                response.Close();
                
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "GetFileCRC");
            }

            return sResult;
        }

        /// <summary>
        /// 지정된 파일의 MD5를 가져온다.
        /// </summary>
        public string GetFileMD5(string sFileName)
        {
            string sMD5 = string.Empty;
            request = null;
            response = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(m_HttpsPath + sFileName);
                response = (HttpWebResponse)request.GetResponse();

                Stream oReponseStream = response.GetResponseStream();

                // The MD5 is computed by ClsMD5 over the response stream, and the result stays
                // empty if the request or the hashing fails.
                ClsMD5 oMD5 = new ClsMD5(oReponseStream);

                sMD5 = oMD5.GetMD5();

                oReponseStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "GetFileMD5");
            }

            return sMD5;
        }

        /// <summary>
        /// 암호화된 파일의 정보(버전, MD5, DateTime, Size, Ext)를 가져온다.
        /// </summary>
        public void GetEncFileData(string sFileName, out string sVer, out string sMD5, out string sDT, out string sSize, out string sExt)
        {
            // Outputs are cleared first, so if parsing fails partway, fields parsed before the
            // failure keep their values and the later ones stay empty.
            sVer = string.Empty;
            sMD5 = string.Empty;
            sDT = string.Empty;
            sSize = string.Empty;
            sExt = string.Empty;
            request = null;
            response = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(m_HttpsPath + sFileName);
                response = (HttpWebResponse)request.GetResponse();

                Stream oReponseStream = response.GetResponseStream();

                // Field widths come from the enum descriptions converted to numbers. The fields
                // start at fixed offsets: version at 0, MD5 at 10, date-time at 40, size at 60 and
                // extension at 80.
                long lVerLen = ClsString.NvlToInt64(ClsString.ToEDesc(ClsEnum.ENUM_FILELEN_INFO.VERSION));
                long lMD5Len = ClsString.NvlToInt64(ClsString.ToEDesc(ClsEnum.ENUM_FILELEN_INFO.MD5));
                long lDTLen = ClsString.NvlToInt64(ClsString.ToEDesc(ClsEnum.ENUM_FILELEN_INFO.DATETIME));
                long lSizeLen = ClsString.NvlToInt64(ClsString.ToEDesc(ClsEnum.ENUM_FILELEN_INFO.SIZE));
                long lExtLen = ClsString.NvlToInt64(ClsString.ToEDesc(ClsEnum.ENUM_FILELEN_INFO.EXT));

                // Header length is the furthest field end. For example, with a 32-byte MD5 field
                // and nothing ending later, it would be 10 + 32 = 42 bytes.
                long lHeadLen = Math.Max(lVerLen, Math.Max(10 + lMD5Len, Math.Max(40 + lDTLen, Math.Max(60 + lSizeLen, 80 + lExtLen))));

                Byte[] lb = new Byte[lHeadLen];
                int iOffset = 0;
                // A single Read may return fewer bytes than asked, so the loop keeps reading until
                // the header is full or the stream ends.
                while (iOffset < lb.Length)
                {
                    int iRead = oReponseStream.Read(lb, iOffset, lb.Length - iOffset);
                    if (iRead <= 0)
                    {
                        break;
                    }
                    iOffset += iRead;
                }
                if (iOffset < lb.Length)
                {
                    // A short body shrinks the buffer, and any field copy that then runs past its
                    // end throws and is logged by the catch.
                    Array.Resize(ref lb, iOffset);
                }

                Byte[] lbVer = new Byte[lVerLen];
                Array.Copy(lb, 0, lbVer, 0, lbVer.Length);
                // Each field is decoded with the system default code page and trimmed of padding
                // spaces.
                sVer = Encoding.Default.GetString(lbVer).Trim();

                Byte[] lbMD5 = new Byte[lMD5Len];
                Array.Copy(lb, 10, lbMD5, 0, lbMD5.Length);
                sMD5 = Encoding.Default.GetString(lbMD5).Trim();

                Byte[] lbDT = new Byte[lDTLen];
                Array.Copy(lb, 40, lbDT, 0, lbDT.Length);
                sDT = Encoding.Default.GetString(lbDT).Trim(); 

                Byte[] lbSize = new Byte[lSizeLen];
                Array.Copy(lb, 60, lbSize, 0, lbSize.Length);
                sSize = Encoding.Default.GetString(lbSize).Trim(); ;

                Byte[] lbExt = new Byte[lExtLen];
                Array.Copy(lb, 80, lbExt, 0, lbExt.Length);
                sExt = Encoding.Default.GetString(lbExt).Trim();

                oReponseStream.Close();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "GetEncFileData");
            }
        }

        /// <summary>
        /// 지정된 서버파일의 사이즈를 얻어온다.
        /// </summary>
        public long GetFileSize(string sFileName)
        {
            long lRes = 0;

            request = null;
            response = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(m_HttpsPath + sFileName);
                response = (HttpWebResponse)request.GetResponse();

                // ContentLength is -1 when the server sends no length header; if the request
                // fails, 0 is returned instead.
                lRes = response.ContentLength;

                response.Close();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "GetFileSize");
            }

            return lRes;
        }

        /// <summary>
        /// 지정된 서버파일의 수정시간을 얻어온다.
        /// </summary>
        public string GetFileDate(string sFileName)
        {
            string sRes = string.Empty;

            request = null;
            response = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create(m_HttpsPath + sFileName);
                response = (HttpWebResponse)request.GetResponse();

                // Gives a 14-digit sortable timestamp from the Last-Modified value, or an empty
                // string on failure.
                sRes = response.LastModified.ToString("yyyyMMddHHmmss");

                response.Close();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "GetFileDate");
            }

            return sRes;
        }

        /// <summary>
        /// 지정된 파일을 다운로드 받는다. false: the download failed (the error is logged).
        /// </summary>
        public bool DownloadFile(string sFilePath, string sFileName, long lFileSize)
        {
            request = null;
            response = null;

            FileStream fsLocal = null;

            try
            {
                // FileMode.Create truncates an existing file. The local file is opened before the
                // request, so a failed request still leaves an empty file behind.
                fsLocal = new FileStream(sFilePath, FileMode.Create);

                request = (HttpWebRequest)WebRequest.Create(m_HttpsPath + sFileName);
                response = (HttpWebResponse)request.GetResponse();

                Stream strResponse = response.GetResponseStream();
                long lTotalSize = response.ContentLength;

                int iSize = 2048;
                int iRead;
                byte[] cpByte = new Byte[iSize];
                Stopwatch stpWatch = new Stopwatch();

                int iTotal = 0;
                int iUpperRes = 0;

                // The event receives the caller's lFileSize, not the server's ContentLength, and
                // Downloading reports that same figure as the total.
                OnBeforeDownloading(lFileSize, sFileName);

                // Reading one chunk ahead lets the loop end as soon as Read returns 0 at end of
                // stream.
                iRead = strResponse.Read(cpByte, 0, iSize);

                while (iRead > 0)
                {                    
                    // The stopwatch covers the write of the current chunk plus the read of the
                    // next one.
                    stpWatch.Start();

                    iUpperRes = iRead;

                    //파일 쓰기
                    fsLocal.Write(cpByte, 0, iRead);
                    iRead = strResponse.Read(cpByte, 0, iSize);

                    // Adds the smaller of the buffer size and the bytes just written, which equals
                    // the bytes written. For example, a final 500-byte chunk adds 500, not 2048.
                    iTotal = iTotal + ((iSize > iUpperRes) ? iUpperRes : iSize);

                    stpWatch.Stop();                    
                    Single fRes;
                    long lRes = stpWatch.ElapsedMilliseconds;

                    stpWatch.Reset();

                    if (lRes == 0)
                    {
                        fRes = 0;
                    }
                    else
                    {
                        // The rate uses the full 2048-byte buffer size, not the bytes actually
                        // read. For example, 4 ms gives (2048/1024) / (4/1000) = 500 KB/s. A 0 ms
                        // interval reports 0 to avoid dividing by zero.
                        fRes = Convert.ToSingle((Convert.ToDouble(iSize) / 1024) / (Convert.ToSingle(lRes) / 1000));
                    }

                    // The transfer runs on the calling thread, so DoEvents pumps pending Windows
                    // Forms messages so the UI can repaint progress between chunks.
                    Application.DoEvents();

                    OnDownloading(iSize, iTotal, lFileSize, fRes);
                }

                strResponse.Close();
                fsLocal.Close();

                response.Close();

                OnAfterDownloading(lFileSize, sFileName);
                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "DownloadFile");
                // On failure the local stream is closed but the partly written file is left at
                // sFilePath, and the method returns false.
                if (fsLocal != null)
                {
                    fsLocal.Close();
                }
            }
            return false;
        }
    }
}
