/*
 * Maintains a small XML record file whose root is SecurePOS and whose INTEGRITY children each log
 * one result for a port. Each entry stores its date as an attribute and its codes Base64-encoded.
 * WriteXML appends entries, LastReadXML returns the newest result code for a port, DelXML and
 * DailyCreateXML drop entries from earlier days, and ReadXML loads the file into a DataSet.
 * WriteXML, ReadXML and LastReadXML create an empty file first if none exists. When WriteXML or
 * LastReadXML fails, BrokenXML deletes the file and starts a new one holding a single 99 entry.
 */
using BralaRel.Define;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BralaRel.Common
{
    /// <summary>
    /// xml 파일 처리 함수
    /// </summary>
    public class ClsXML
    {
        /// <summary>
        /// Set only on the instance that BrokenXML creates, so a failing write during recovery does
        /// not start another recovery.
        /// </summary>
        private bool m_bRecovering = false;

        /// <summary>
        /// Leaves an existing file untouched; only a missing file gets an empty SecurePOS root.
        /// Errors are only logged, so the caller's following Load is what fails.
        /// </summary>
        private void CreateXMLFile(string param_s_FilePath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(param_s_FilePath);
                if (fileInfo.Exists != true)
                {
                    XElement xEle = new XElement("SecurePOS");
                    xEle.Save(param_s_FilePath);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "CreateXMLFile");
            }
        }

        public void DailyCreateXML(string param_s_FilePath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(param_s_FilePath);
                // An existing file is pruned of entries from earlier days instead of being
                // replaced; only a missing file is created.
                if (fileInfo.Exists == true)
                {
                    DelXML(param_s_FilePath);
                    return;
                }
                // XML 파일 생성
                XElement xEle = new XElement("SecurePOS");
                xEle.Save(param_s_FilePath);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "DailyCreateXML");
            }
        }

        public void DelXML(string param_s_FilePath)
        {
            try
            {
                XmlDocument docXml = new XmlDocument();
                docXml.Load(param_s_FilePath);
                XmlNode nodeChild = docXml.DocumentElement;
                // The selected nodes are copied into a list first, so removing elements from the
                // document while iterating over it does not skip any entries.
                foreach (XmlElement ele in docXml.SelectNodes("SecurePOS/INTEGRITY").Cast<XmlElement>().ToList())
                {
                    // The first 10 characters of DATE are the yyyy-MM-dd part written by WriteXML.
                    // Both sides are compared at midnight, so Days > 0 means any earlier calendar
                    // day: an entry from yesterday at 23:59 gives 1 and is removed, while one from
                    // today gives 0 and stays. A missing or unparsable DATE throws, and then
                    // nothing is saved.
                    DateTime dtp_Date = Convert.ToDateTime(ele.Attributes["DATE"].Value.Substring(0, 10));
                    TimeSpan DiffDate = (Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd")) - dtp_Date);
                    if (DiffDate.Days > 0)
                        nodeChild.RemoveChild(ele);
                }

                docXml.Save(param_s_FilePath);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "DelXML");
            }
        }
        public void WriteXML(string param_s_FilePath, string strPort,
                                       ClsEnum.ENUM_REQ_INFO eInfo,
                                       string ResCd, string ResMsg)
        {
            CreateXMLFile(param_s_FilePath);
            try
            {
                XmlDocument docXml = new XmlDocument();
                docXml.Load(param_s_FilePath);
                XmlNode nodeChild = docXml.DocumentElement;
                // Each entry records the write time, the port, the TYPE text of eInfo, and the
                // encoded codes.
                XmlElement element = docXml.CreateElement("INTEGRITY");
                element.SetAttribute("DATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                XmlElement element_0 = docXml.CreateElement("PORT");
                element_0.InnerText = strPort;
                element.AppendChild(element_0);
                XmlElement element_1 = docXml.CreateElement("TYPE");
                element_1.InnerText = ClsString.ToEDesc(eInfo);
                element.AppendChild(element_1);
                XmlElement element_2 = docXml.CreateElement("ResCd");
                element_2.InnerText = ClsString.Base64(true, ResCd, false, false);
                element.AppendChild(element_2);
                XmlElement element_3 = docXml.CreateElement("ResMsg");
                element_3.InnerText = ClsString.Base64(true, ResMsg, false, false);
                element.AppendChild(element_3);

                XmlElement element_4 = docXml.CreateElement("Result");
                // Result is Y only when ResCd is exactly 00. ResCd, ResMsg and Result go through
                // the same Base64 helper that LastReadXML calls with false to read them back.
                element_4.InnerText = ClsString.Base64(true, (ResCd == "00" ? "Y" : "N"), false, false);
                element.AppendChild(element_4);

                // Inserting after the last child keeps entries in write order, which LastReadXML
                // relies on when it scans backward.
                nodeChild.InsertAfter(element, nodeChild.LastChild);
                docXml.Save(param_s_FilePath);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "WriteXML");
                // The recovery instance skips recovery, so a second failure stops here.
                if (!m_bRecovering)
                    BrokenXML(param_s_FilePath, strPort);
            }
        }
        /// <summary>
        /// XML 파일 읽기
        /// </summary>
        /// <param name="param_s_FilePath"></param>
        /// <returns></returns>
        public DataSet ReadXML(string param_s_FilePath)
        {
            CreateXMLFile(param_s_FilePath);
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(param_s_FilePath);
                return ds;
            }
            catch (Exception ex)
            {
                // Unlike LastReadXML, a failure here only logs and returns null, with no file
                // recovery.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "ReadXML");
            }

            return null;
        }

        /// <summary>
        /// 마지막 통합단말 상태 값
        /// </summary>
        /// <param name="param_s_FilePath"></param>
        /// <param name="param_s_port"></param>
        /// <returns></returns>
        public string LastReadXML(string param_s_FilePath, string param_s_port)
        {
            string s_InfoType = string.Empty;
            string s_InfoData = string.Empty;
            // 99 is returned whenever no entry for the port exists or the file cannot be read.
            string s_ResultCd = "99";
            CreateXMLFile(param_s_FilePath);
            try
            {
                XmlDocument docXml = new XmlDocument();
                docXml.Load(param_s_FilePath);
                XmlNode nodeChild = docXml.DocumentElement;
                XmlNodeList nodeList = docXml.SelectNodes("SecurePOS/INTEGRITY");

                if (nodeList.Count > 0)
                {
                    // Scanning from the last entry backward means the newest entry for the port
                    // wins.
                    for (int Loop = nodeList.Count - 1; Loop >= 0; Loop--)
                    {
                        XmlNode xNode = nodeList[Loop];
                        string sCaptionObj = (xNode["PORT"] == null) ? "" : xNode["PORT"].InnerText;

                        if (ClsString.Nvl(sCaptionObj) == param_s_port)
                        {
                            string ResultData = (xNode["ResCd"] == null) ? "" : xNode["ResCd"].InnerText;
                            s_ResultCd = ClsString.Base64(false, ClsString.Nvl(ResultData), false, false);

                            ResultData = (xNode["ResMsg"] == null) ? "" : xNode["ResMsg"].InnerText;
                            ClsString.Base64(false, ClsString.Nvl(ResultData), false, false);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "LastReadXML");
                // Any load or parse failure rebuilds the file, and the caller still gets 99.
                BrokenXML(param_s_FilePath, param_s_port);
            }

            return s_ResultCd;
        }

        public void BrokenXML(string param_s_FilePath, string param_s_port)
        {
            try
            {
                ClsXML clsXML = new ClsXML();
                clsXML.m_bRecovering = true;
                FileInfo fileInfo = new FileInfo(param_s_FilePath);
                // Nothing happens if the file is already gone. Otherwise it is deleted, recreated
                // empty and seeded with a 99 entry for the port, so LastReadXML reports 99 until a
                // new result is written.
                if (fileInfo.Exists)
                {
                    fileInfo.Delete();
                    clsXML.DailyCreateXML(param_s_FilePath); // 새로운 XML 생성
                    // If this write also fails, WriteXML only logs and does not call back into BrokenXML.
                    clsXML.WriteXML(param_s_FilePath, param_s_port, ClsEnum.ENUM_REQ_INFO.NEW, "99", "파일손상"); // 시작 데이타
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "BrokenXML");
            }
        }
    }
}
