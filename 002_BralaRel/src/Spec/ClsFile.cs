using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using BralaRel.Common;

namespace BralaRel.Spec
{
    /// <summary>
    /// File helpers shared by BralaRel, DorvoZo and RallaRel.
    /// An update file is a 100-byte header (version 0/10, MD5 10/30, date 40/20, size 60/20,
    /// extension 80/20; space padded, as ClsHttp.GetEncFileData reads it) followed by the
    /// GZip-compressed content; the header MD5 is the Base64 MD5 of the content (as ClsMD5 gives).
    /// </summary>
    public static class ClsFile
    {
        /// <summary>
        /// Content starts at this offset. GetEncFileData reads exactly this many bytes, and
        /// MakeDecFile seeks past them.
        /// </summary>
        public const int HEAD_SIZE = 100;
        /// <summary>
        /// Offset and length of each header item, indexed by item number minus one. Each offset
        /// plus its length gives the next offset, and the last item ends at 80 + 20 = 100.
        /// </summary>
        private static readonly int[] m_aHeadPos = { 0, 10, 40, 60, 80 };
        private static readonly int[] m_aHeadLen = { 10, 30, 20, 20, 20 };

        /// <summary> 파일 또는 폴더 존재여부 </summary>
        public static bool PathFileExists(string strPath)
        {
            return File.Exists(strPath) || Directory.Exists(strPath);
        }

        public static bool DeleteFile(string strFile)
        {
            try
            {
                // A missing file counts as success. Only an exception from the check or the delete
                // returns false.
                if (File.Exists(strFile))
                {
                    File.Delete(strFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            return false;
        }

        /// <summary> 복사 (덮어쓰기), 실패시 예외 </summary>
        public static void CopyFile(string strSrcFile, string strDestFile)
        {
            File.Copy(strSrcFile, strDestFile, true);
        }

        /// <summary> 이동, 실패시 예외 (호출측에서 원복) </summary>
        public static void MoveFile(string strSrcFile, string strDestFile, bool bOverwrite)
        {
            // File.Move throws when the destination exists, so it is deleted first when
            // overwriting is wanted.
            if (bOverwrite && File.Exists(strDestFile))
            {
                File.Delete(strDestFile);
            }
            File.Move(strSrcFile, strDestFile);
        }

        public static string GetFileMD5(string strFile)
        {
            try
            {
                using (FileStream fs = File.OpenRead(strFile))
                using (MD5 md5 = MD5.Create())
                {
                    // The Base64 of the 16-byte digest is 24 characters, which fits the 30-byte
                    // MD5 header field.
                    return Convert.ToBase64String(md5.ComputeHash(fs));
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            return string.Empty;
        }

        /// <summary> 파일 버전 (버전 정보가 없는 파일은 빈값) </summary>
        public static string GetFileVer(string strFile)
        {
            try
            {
                // FileVersion is null for a file without version information. Any exception also
                // gives an empty string, and nothing is logged.
                return FileVersionInfo.GetVersionInfo(strFile).FileVersion ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetFileDT(string strFile)
        {
            // Local time as 14 digits, which fits the 20-byte date field.
            return File.GetLastWriteTime(strFile).ToString("yyyyMMddHHmmss");
        }

        public static string GetFileSize(string strFile)
        {
            return new FileInfo(strFile).Length.ToString();
        }

        public static string GetFileExt(string strFile)
        {
            // "a.txt" gives "txt". A name without an extension gives an empty string.
            return Path.GetExtension(strFile).TrimStart('.');
        }

        /// <summary> 헤더 항목 (1:버전 2:MD5 3:일시 4:크기 5:확장자), 없으면 빈값 </summary>
        public static string GetEncFileData(string strFile, int nIndex)
        {
            try
            {
                byte[] aHead = new byte[HEAD_SIZE];
                using (FileStream fs = File.OpenRead(strFile))
                {
                    // A file shorter than the header gives an empty string for every item.
                    if (fs.Read(aHead, 0, HEAD_SIZE) < HEAD_SIZE)
                    {
                        return string.Empty;
                    }
                }
                // nIndex is 1-based. A value of 0 or above 5 throws, is logged, and gives an empty
                // string. Trim drops the space padding.
                return Encoding.Default.GetString(aHead, m_aHeadPos[nIndex - 1], m_aHeadLen[nIndex - 1]).Trim();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            return string.Empty;
        }

        /// <summary> 헤더를 떼고 압축을 풀어 strDestFile 생성; 헤더 MD5가 다르면 만들지 않고 false </summary>
        public static bool MakeDecFile(string strSrcFile, string strDestFile)
        {
            try
            {
                // An unreadable header gives an empty string, which never equals a 24-character
                // digest, so no file is written.
                string strMD5 = GetEncFileData(strSrcFile, 2);
                byte[] aData;

                using (FileStream fs = File.OpenRead(strSrcFile))
                using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
                using (MemoryStream ms = new MemoryStream())
                {
                    // GZipStream reads from fs only when CopyTo starts, so seeking here still
                    // makes decompression begin at byte 100.
                    fs.Seek(HEAD_SIZE, SeekOrigin.Begin);
                    gz.CopyTo(ms);
                    // The whole decompressed content is held in memory.
                    aData = ms.ToArray();
                }

                string strDataMD5;
                using (MD5 md5 = MD5.Create())
                {
                    strDataMD5 = Convert.ToBase64String(md5.ComputeHash(aData));
                }

                // On a mismatch the destination file is left untouched.
                if (strDataMD5 != strMD5)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, string.Format("MD5 불일치 [{0}] 헤더[{1}] 파일[{2}]", strSrcFile, strMD5, strDataMD5));
                    return false;
                }

                // Any existing destination file is overwritten.
                File.WriteAllBytes(strDestFile, aData);
                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
            return false;
        }

        // 폰트 / OCX / 인증서 등록 : no counterpart off Windows here, logged only
        public static bool FindSystemFont(string strFontFile)
        {
            // This only checks for a file of the same name in the fonts folder, not whether the
            // font is registered.
            return File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), Path.GetFileName(strFontFile)));
        }

        public static void AddFontResource(ref string strFontFile)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("폰트 등록 [{0}]", strFontFile));
        }

        public static void RemoveFontResource(ref string strFontFile)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("폰트 해제 [{0}]", strFontFile));
        }

        public static void OcxDllRegister(string strFile, bool bRegister)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("OCX 등록 [{0}][{1}]", strFile, bRegister));
        }

        public static void CrtRegister(string strPath, string strCrtFile)
        {
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.FUNC, string.Format("인증서 등록 [{0}][{1}]", strPath, strCrtFile));
        }
    }
}
