/*
 * Keeps a list of merchant registration results in an XML file, one MCHT_DATA element per terminal
 * under a single root element. WriteXML creates the file if it is missing, removes any earlier
 * entry for the same terminal, and then appends a freshly built entry. GetSuccNode and GetSuccData
 * find an entry whose RES_CD is "0000" and turn it back into a Data.ClsMchtData. Every file method
 * falls back to the configured path when given an empty one, and logs and swallows exceptions, so
 * callers see only null or an unchanged file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace BralaRel.Common;

/// <summary>
/// 등록결과 XML 파일 읽기쓰기
/// </summary>
internal static class ClsShopXML
{
    /// <summary>
    /// Element names used in the file; TERM_ID is stored as an attribute of MCHT_DATA, and the
    /// other fields as its child elements.
    /// </summary>
    public const string MCHT_DATA = "MCHT_DATA";
    public const string RESULT = "RESULT";
    public const string TAX_NO = "TAX_NO";
    public const string TERM_ID = "TERM_ID";
    public const string POS_ID = "POS_ID";
    public const string RES_CD = "RES_CD";
    public const string RES_MSG = "RES_MSG";
    public const string MCHT_NAME = "MCHT_NAME";
    public const string ONER_NAME = "ONER_NAME";
    public const string MCHT_TEL_NO = "MCHT_TEL_NO";
    public const string MCHT_ADDR = "MCHT_ADDR";
    public const string CALL_TEL_NO = "CALL_TEL_NO";
    public const string OTX_DT = "OTX_DT";

    /// <summary>
    /// 해당 노드에 해당 속성의 값을 얻어옴
    /// </summary>
    public static string GetAttrValue(XmlElement param_node)
    {
        // Reads only the TERM_ID attribute, whatever the node; a missing attribute yields ""
        // rather than null.
        if (param_node.Attributes[TERM_ID] != null)
        {
            return param_node.Attributes[TERM_ID].Value;
        }
        return "";
    }

    /// <summary>
    /// 해당 노드에 해당 자식들의 값을 얻어옴
    /// </summary>
    public static string GetInnerText(XmlElement param_node, string param_key)
    {
        string text = string.Empty;
        // The indexer returns the first direct child element with that name, so a missing field
        // reads as "" rather than throwing.
        text = (param_node[param_key] == null ? "" : param_node[param_key].InnerText);
        if (param_key == POS_ID && !string.IsNullOrEmpty(text))
        {
            // POS_ID is passed through ClsString.Base64 with base64_encode false, the reverse of
            // the call WriteXML makes when storing it.
            text = ClsString.Base64(base64_encode: false, text, serialize: false, b64_url: false);
        }
        return text;
    }

    /// <summary>
    /// Every method below uses this configured path whenever its path argument is null or empty.
    /// </summary>
    public static string GetFilePath()
    {
        return Data.ClsConfig.m_sShopInfoXMLPath;
    }

    public static void CreateXML(string param_FilePath = "")
    {
        if (string.IsNullOrEmpty(param_FilePath))
        {
            param_FilePath = GetFilePath();
        }
        try
        {
            FileInfo fileInfo = new FileInfo(param_FilePath);
            // An existing file is not recreated; its MCHT_DATA entries are emptied and its root
            // and any other content are kept.
            if (fileInfo.Exists)
            {
                DelXML(param_FilePath);
            }
            else
            {
                // A new file gets only an empty SecurePOS root, which the later Load calls need in
                // order to succeed.
                new XElement("SecurePOS").Save(param_FilePath);
            }
        }
        catch (Exception ex)
        {
            ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "CreateXML");
        }
    }

    public static DataSet ReadXML(string param_FilePath = "")
    {
        if (string.IsNullOrEmpty(param_FilePath))
        {
            param_FilePath = GetFilePath();
        }
        try
        {
            if (!File.Exists(param_FilePath))
            {
                return null;
            }
            // ReadXml infers tables from the file's structure, so the columns depend on what was
            // last written.
            DataSet ds = new DataSet();
            ds.ReadXml(param_FilePath);
            return ds;
        }
        catch (Exception ex)
        {
            ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "ReadXML");
        }
        return null;
    }

    /// <summary>
    /// xml파일을 비워줌
    /// </summary>
    public static void DelXML(string param_FilePath = "")
    {
        if (string.IsNullOrEmpty(param_FilePath))
        {
            param_FilePath = GetFilePath();
        }
        try
        {
            if (!File.Exists(param_FilePath))
            {
                return;
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(param_FilePath);
            XmlNode documentElement = xmlDocument.DocumentElement;
            List<XmlElement> list = new List<XmlElement>();
            // Matches are first copied into a list, so that no node is removed while the selection
            // is still being enumerated.
            foreach (XmlElement item in documentElement.SelectNodes(MCHT_DATA))
            {
                list.Add(item);
            }
            foreach (XmlElement item2 in list)
            {
                // Only direct MCHT_DATA children of the root are removed.
                documentElement.RemoveChild(item2);
            }
            xmlDocument.Save(param_FilePath);
        }
        catch (Exception ex)
        {
            ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "DelXML");
        }
    }

    public static Data.ClsMchtData GetSuccData(string param_TermID = "", string param_FilePath = "")
    {
        Data.ClsMchtData clsMchtData = null;
        XmlElement succNode = GetSuccNode(param_TermID, param_FilePath);
        if (succNode != null)
        {
            // Only a successful entry is parsed; when none is found, the method returns null.
            return new Data.ClsMchtData
            {
                TERM_ID = GetAttrValue(succNode),
                TAX_NO = GetInnerText(succNode, "TAX_NO"),
                RES_CD = GetInnerText(succNode, "RES_CD"),
                RES_MSG = GetInnerText(succNode, "RES_MSG"),
                RESULT = GetInnerText(succNode, "RESULT"),
                MCHT_NAME = GetInnerText(succNode, "MCHT_NAME"),
                ONER_NAME = GetInnerText(succNode, "ONER_NAME"),
                MCHT_ADDR = GetInnerText(succNode, "MCHT_ADDR"),
                MCHT_TEL_NO = GetInnerText(succNode, "MCHT_TEL_NO"),
                CALL_TEL_NO = GetInnerText(succNode, "CALL_TEL_NO"),
                POS_ID = GetInnerText(succNode, "POS_ID"),
                OTX_DT = GetInnerText(succNode, "OTX_DT")
            };
        }
        return clsMchtData;
    }

    /// <summary>
    /// 단말기 ID에 해당하는 노드를 조회함
    /// </summary>
    public static XmlElement GetSuccNode(string param_TermID = "", string param_FilePath = "")
    {
        if (string.IsNullOrEmpty(param_FilePath))
        {
            param_FilePath = GetFilePath();
        }
        try
        {
            if (!File.Exists(param_FilePath))
            {
                return null;
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(param_FilePath);
            XmlNode documentElement = xmlDocument.DocumentElement;
            foreach (XmlElement item2 in documentElement.SelectNodes(MCHT_DATA))
            {
                foreach (XmlNode item3 in item2.SelectNodes(RES_CD))
                {
                    // With a terminal ID, both the TERM_ID attribute and a RES_CD of "0000" must
                    // match. Without one, the first successful entry of any terminal is returned.
                    // For example, with entries T1/"9999" and T2/"0000", "" returns T2, "T1"
                    // returns null, and "T2" returns T2.
                    if (!string.IsNullOrEmpty(param_TermID))
                    {
                        if (GetAttrValue(item2) == param_TermID && item3.InnerText == "0000")
                        {
                            return item2;
                        }
                    }
                    else if (item3.InnerText == "0000")
                    {
                        return item2;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "GetSuccNode");
        }
        return null;
    }

    /// <summary>
    /// 단말기 ID에 해당하는 노드를 지움
    /// </summary>
    public static void DelNode(string param_termID, string param_FilePath = "")
    {
        if (string.IsNullOrEmpty(param_FilePath))
        {
            param_FilePath = GetFilePath();
        }
        try
        {
            if (!File.Exists(param_FilePath))
            {
                return;
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(param_FilePath);
            XmlNode documentElement = xmlDocument.DocumentElement;
            foreach (XmlElement item in documentElement.SelectNodes(MCHT_DATA))
            {
                // An empty param_termID also matches entries that have no TERM_ID attribute,
                // because GetAttrValue returns "" for them.
                if (GetAttrValue(item) == param_termID)
                {
                    // Only the first match is removed and saved, and the loop stops at once; if
                    // nothing matches, the file is not rewritten.
                    documentElement.RemoveChild(item);
                    xmlDocument.Save(param_FilePath);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "DelNode");
        }
    }

    /// <summary>
    /// xml파일에 데이터를 씀
    /// </summary>
    public static void WriteXML(Data.ClsMchtData p_cls_data, string param_FilePath = "")
    {
        if (string.IsNullOrEmpty(param_FilePath))
        {
            param_FilePath = GetFilePath();
        }
        try
        {
            if (!File.Exists(param_FilePath))
            {
                CreateXML(param_FilePath);
            }
            // DelNode saves its change before the file is loaded again here. Loading first and
            // saving afterwards would write the old entry back, leaving a duplicate for the
            // terminal.
            DelNode(p_cls_data.TERM_ID, param_FilePath);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(param_FilePath);
            XmlNode documentElement = xmlDocument.DocumentElement;
            XmlElement xmlElement = xmlDocument.CreateElement("MCHT_DATA");
            // Each public property whose type is string becomes one field. The element takes the
            // property's name, so a property that is renamed or added changes the file format.
            PropertyInfo[] properties = typeof(Data.ClsMchtData).GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.PropertyType.Name.ToUpper() != "STRING")
                {
                    continue;
                }
                string name = propertyInfo.Name;
                string text = (string)propertyInfo.GetValue(p_cls_data);
                XmlElement xmlElement2 = xmlDocument.CreateElement(name);
                if (name == "TERM_ID")
                {
                    // TERM_ID goes on the MCHT_DATA element as an attribute, which is where
                    // GetAttrValue, GetSuccNode and DelNode look for it. The child element created
                    // above is simply dropped.
                    xmlElement.SetAttribute("TERM_ID", text);
                    continue;
                }
                if (name == "POS_ID")
                {
                    // Only a non-empty POS_ID is encoded; an empty one is stored as it is, and
                    // GetInnerText likewise skips decoding it.
                    if (!string.IsNullOrEmpty(text))
                    {
                        xmlElement2.InnerText = ClsString.Base64(base64_encode: true, text, serialize: false, b64_url: false);
                    }
                    else
                    {
                        xmlElement2.InnerText = text;
                    }
                    xmlElement.AppendChild(xmlElement2);
                    continue;
                }
                xmlElement2.InnerText = text;
                xmlElement.AppendChild(xmlElement2);
            }
            // The new entry is placed after the root's last child. When the root is empty,
            // LastChild is null and the entry becomes its only child.
            documentElement.InsertAfter(xmlElement, documentElement.LastChild);
            xmlDocument.Save(param_FilePath);
        }
        catch (Exception ex)
        {
            ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CONFIG, ex.ToString(), "WriteXML");
        }
    }
}
