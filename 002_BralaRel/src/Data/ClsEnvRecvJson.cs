/*
 * Holds the environment settings message (header fields plus seven section objects) and copies the
 * sections to and from configuration storage through ClsConfig by reflection. WriteConfig walks
 * the properties of ClsEnvRecvJson. For each non-null section object whose type is one of the
 * seven section classes, it writes every non-empty string property, using the outer property name
 * as the section and the inner property name as the key. ReadConfig does the reverse on a passed
 * object: it replaces each section with a new instance and fills only the keys that read back
 * non-empty. The header strings such as TARGET and RES_CD are never stored or loaded.
 */
using System;
using System.Reflection;


using BralaRel.Common;

namespace BralaRel.Data
{
    /// <summary>
    /// 프로그램 시작시 밴사에서 내려오는 파라메타 값
    /// </summary>
    public class ClsEnvCommon
    {
        /// <summary>
        /// POS 번호
        /// </summary>
        public string Pos_Cd { get; set; }

        /// <summary>
        /// Server 연결 N:DNS미사용 Y:DNS사용
        /// </summary>
        public string Server_Conn { get; set; }

        /// <summary>
        /// 무서명 거래한도
        /// </summary>
        public string NOCVM_Amt { get; set; }

        /// <summary>
        /// 다중단말 사용 여부
        /// </summary>
        public string MultiTerm_YN { get; set; }

        /// <summary>
        /// 트레이아이콘 이름
        /// </summary>
        public string TrayIconName { get; set; }

        /// <summary>
        /// Host연결 DNS 미사용 여부 Y이면 Sock_IP로 연결
        /// </summary>
        public string DnsConn_YN { get; set; }

        /// <summary>
        /// 실행 모드 Y:Modal N:NonModal
        /// </summary>
        public string Trans_Modal_YN { get; set; }

    }

    /// <summary>
    /// [TCP SETTING]
    /// </summary>
    public class ClsEnvTcp
    {
        /// <summary>
        /// Like every string property of the section classes, this property's name is the key and
        /// the owning property name on ClsEnvRecvJson (here TCP_INFO) is the section when
        /// WriteConfig and ReadConfig move values, so renaming either changes where the value is
        /// stored.
        /// </summary>
        public string Sock_Port { get; set; }  // 소켓포트
                                               /// <summary>
                                               /// 소켓 TLS 통신 N - 미사용 Y -사용
                                               /// </summary>
        public string Sock_TLS_YN { get; set; }
    }

    /// <summary>
    /// [READER SETTING]
    /// </summary>
    public class ClsEnvReader
    {
        /// <summary>
        /// Stored under section READER_INFO with this name as key. Every value here stays a string
        /// and is read back as a string, so any conversion to numbers or flags happens outside this
        /// class.
        /// </summary>
        public string Reader_Port { get; set; }   // 리더기 COM포트
        public string Reader_Rate { get; set; }
        public string Reader_Fallback_YN { get; set; }
        public string Reader_Auto_Fallback_YN { get; set; }
        public string Reader_WaitTime { get; set; }

        /// <summary>
        /// NFC 동글 COM 포트번호
        /// </summary>
        public string NFCDongle_Port { get; set; }

        /// <summary>
        /// NFC 동글 통신속도
        /// </summary>
        public string NFCDongle_Rate { get; set; }

        /// <summary>
        /// NFC 동글기 사용여부
        /// </summary>
        public string NFCDongle_YN { get; set; }

        /// <summary>
        /// FallBack 여부
        /// </summary>
        public string NFCDongle_Fallback_YN { get; set; }

        /// <summary>
        /// NFC 현금영수증 IC 근거리일시 IC처리 여부
        /// </summary>
        public string NFCDongle_CashIC_YN { get; set; }
    }

    /// <summary>
    /// [SIGNPAD SETTING]
    /// </summary>
    public class ClsEnvSign
    {
        public string Sign_Port { get; set; } // 사인패드 COM포트
        public string Sign_Rate { get; set; }
        public string Sign_YN { get; set; } // 사인패드 서명 여부
        public string Sign_SelfYN { get; set; } // 서명전문 자가생성 여부
        public string Sign_Time { get; set; }
        public string Sign_Path { get; set; }
        public string Pin_Time { get; set; }

        /// <summary>
        /// 사인패드 결제용 여부
        /// </summary>
        public string Sign_PayYN { get; set; }

    }

    /// <summary>
    /// [BARCORD SETTING]
    /// </summary>
    public class ClsEnvBarcode
    {
        public string BarCode_YN { get; set; }  // 바코드 사용여부
        public string SerialBar_Port { get; set; }    // 바코드 COM포트
        public string SerialBar_Rate { get; set; }
        public string USBBar_YN { get; set; } // USB바코드 사용여부
        public string USBBarEnter_YN { get; set; } // USBBar 문자열 마지막 엔터제거 여부
    }

    /// <summary>
    /// [CAT SETTING]
    /// </summary>
    public class ClsEnvCat
    {
        public string Cat_Port { get; set; }    // CAT RS232 COM포트번호
        public string Cat_Rate { get; set; }  // CAT RS232 전송속도
        public string CAT_Tcp_YN { get; set; } // CAT TCP 사용여부 (Y/N)
        public string CAT_Tcp_IP { get; set; }    // CAT TCP IP
        public string CAT_Tcp_Port { get; set; } // CAT TCP PORT
    }

    /// <summary>
    /// [FUNCTION SETTING]
    /// </summary>
    public class ClsEnvFunction
    {
        public string MultiCard_YN { get; set; } // IC단말 멀티카드 사용 여부
        public string POS_SelfYN { get; set; }    // POS에서 전문생성 여부
        public string POS_LANG { get; set; }   // UI언어 (KR,US)
        public string ChshIC_NoPin_YN { get; set; } // 현금IC거래 PIN 바이패스 여부 Y : Bypass, N : Pin실행
    }

    /// <summary>
    /// 환경설정 데이터 형식
    /// </summary>
    public class ClsEnvRecvJson
    {
        /// <summary>
        /// These header fields are skipped by WriteConfig and ReadConfig because their type is
        /// string rather than one of the section classes, so they never reach configuration
        /// storage.
        /// </summary>
        public string TARGET { get; set; }
        public string PROC_CODE { get; set; }
        public string CONN_ID { get; set; }
        public string RES_CD { get; set; }
        public string RES_MSG { get; set; }
        /// <summary>
        /// The names of this and the next six properties are the section names passed to ClsConfig,
        /// and their types are matched by name in the switch statements of both methods. A new
        /// section class needs a case in each switch (twice in ReadConfig), or it is skipped.
        /// </summary>
        public ClsEnvCommon COMMON { get; set; }
        public ClsEnvTcp TCP_INFO { get; set; }
        public ClsEnvReader READER_INFO { get; set; }
        public ClsEnvSign SIGNPAD_INFO { get; set; }
        public ClsEnvBarcode BARCODE_INFO { get; set; }
        public ClsEnvCat CAT_INFO { get; set; }
        public ClsEnvFunction FUNCTION_INFO { get; set; }


        /// <summary>
        /// Takes object, but the properties come from typeof(ClsEnvRecvJson), so obj must be a
        /// ClsEnvRecvJson. Any other type makes GetValue throw, which the catch turns into false.
        /// Returns true once the walk completes, even if nothing was written.
        /// </summary>
        public bool WriteConfig(object obj)
        {

            // Null input is rejected before any reflection or write happens.
            if (obj == null)
                return false;

            PropertyInfo[] Parametas;
            PropertyInfo[] ChildParametas = null;
            // Only the public properties of ClsEnvRecvJson are walked, and only the seven section
            // properties produce writes.
            Parametas = typeof(ClsEnvRecvJson).GetProperties();

            try
            {
                object objChild = null;
                foreach (PropertyInfo property in Parametas)
                {
                    ChildParametas = null;
                    if (property == null)
                        continue;

                    // A null section is skipped entirely, so sections absent from the received
                    // message leave their stored keys untouched.
                    objChild = property.GetValue(obj);
                    if (objChild != null)
                    {
                        string s = property.PropertyType.Name;
                        // The property type name selects the section class whose properties become
                        // keys. The header strings fall to default, which continues with the next
                        // outer property.
                        switch (s)
                        {
                            case "ClsEnvCommon":
                                ChildParametas = typeof(ClsEnvCommon).GetProperties();
                                break;
                            case "ClsEnvTcp":
                                ChildParametas = typeof(ClsEnvTcp).GetProperties();
                                break;
                            case "ClsEnvReader":
                                ChildParametas = typeof(ClsEnvReader).GetProperties();
                                break;
                            case "ClsEnvSign":
                                ChildParametas = typeof(ClsEnvSign).GetProperties();
                                break;
                            case "ClsEnvBarcode":
                                ChildParametas = typeof(ClsEnvBarcode).GetProperties();
                                break;
                            case "ClsEnvCat":
                                ChildParametas = typeof(ClsEnvCat).GetProperties();
                                break;
                            case "ClsEnvFunction":
                                ChildParametas = typeof(ClsEnvFunction).GetProperties();
                                break;
                            default:
                                continue;
                        }

                        foreach (PropertyInfo child in ChildParametas)
                        {
                            if (child == null)
                                continue;

                            // Only string properties are written, and the cast below relies on
                            // this check.
                            if (child.PropertyType.Name.ToUpper() == "STRING")
                            {
                                // Null or empty values are not written, so an empty value in the
                                // message never clears a previously stored key.
                                if (!string.IsNullOrEmpty((string)child.GetValue(objChild)))
                                {
                                    // An empty path is passed for every key except Trans_Modal_YN,
                                    // leaving the file choice for those keys to ClsConfig.
                                    // Trans_Modal_YN alone goes to the fixed file built below.
                                    string sIni = "";
                                    // AT연동 EXE모드 설정 - VCAT팝업 실행모드(NonModal,Modal)
                                    if (child.Name == "Trans_Modal_YN")
                                    {
                                        sIni = string.Format(@"{0}\{1}", @"C:\BralaRel\Config", "TORLEVEXSecureSetup.ini");
                                    }

                                    // Example: COMMON.Pos_Cd = "01" becomes
                                    // ClsConfig.WriteConfig("COMMON", "Pos_Cd", "01", "").
                                    ClsConfig.WriteConfig(property.Name, child.Name, (string)child.GetValue(objChild), sIni);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ERROR TOAST
                BralaRel.Common.ClsLog.Log(Common.Log_LevelsT.TOAST, Common.Log_RolesT.CONFIG, ex.ToString());
                // Keys written before the exception stay written. The caller only sees false, and
                // the error goes to the log at TOAST level.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the passed obj, not this instance, and returns true when every section was walked
        /// without an exception.
        /// </summary>
        public bool ReadConfig(ClsEnvRecvJson obj)
        {

            if (obj == null)
                return false;


            PropertyInfo[] Parametas;
            PropertyInfo[] ChildParametas = null;
            // Walks the properties of ClsEnvRecvJson so the outer property names serve as section
            // names, matching WriteConfig.
            Parametas = typeof(ClsEnvRecvJson).GetProperties();

            try
            {
                foreach (PropertyInfo property in Parametas)
                {
                    ChildParametas = null;
                    if (property == null)
                        continue;

                    string s = property.PropertyType.Name;
                    switch (s)
                    {
                        case "ClsEnvCommon":
                            ChildParametas = typeof(ClsEnvCommon).GetProperties();
                            // Each matched section is replaced by a fresh instance before reading.
                            // Values already on obj are discarded, and keys with no stored value
                            // end up null instead of keeping their old value.
                            obj.COMMON = new ClsEnvCommon();
                            break;
                        case "ClsEnvTcp":
                            ChildParametas = typeof(ClsEnvTcp).GetProperties();
                            obj.TCP_INFO = new ClsEnvTcp();
                            break;
                        case "ClsEnvReader":
                            ChildParametas = typeof(ClsEnvReader).GetProperties();
                            obj.READER_INFO = new ClsEnvReader();
                            break;
                        case "ClsEnvSign":
                            ChildParametas = typeof(ClsEnvSign).GetProperties();
                            obj.SIGNPAD_INFO = new ClsEnvSign();
                            break;
                        case "ClsEnvBarcode":
                            ChildParametas = typeof(ClsEnvBarcode).GetProperties();
                            obj.BARCODE_INFO = new ClsEnvBarcode();
                            break;
                        case "ClsEnvCat":
                            ChildParametas = typeof(ClsEnvCat).GetProperties();
                            obj.CAT_INFO = new ClsEnvCat();
                            break;
                        case "ClsEnvFunction":
                            ChildParametas = typeof(ClsEnvFunction).GetProperties();
                            obj.FUNCTION_INFO = new ClsEnvFunction();
                            break;
                        default:
                            continue;
                    }

                    foreach (PropertyInfo child in ChildParametas)
                    {
                        if (child == null)
                            continue;

                        if (child.PropertyType.Name.ToUpper() == "STRING")
                        {
                            // Both names come from reflection and are the section and key passed
                            // to ClsConfig.
                            if (!string.IsNullOrEmpty(property.Name) && !string.IsNullOrEmpty(child.Name))
                            {

                                String sIni = "";
                                // AT연동 EXE모드 설정 - VCAT팝업 실행모드(NonModal,Modal)
                                if (child.Name == "Trans_Modal_YN")
                                {
                                    // Uses the same file selection as WriteConfig, so
                                    // Trans_Modal_YN is read back from where it was written.
                                    sIni = string.Format(@"{0}\{1}", @"C:\BralaRel\Config", "TORLEVEXSecureSetup.ini");
                                }

                                // An empty string is passed as the default value, which the next
                                // check treats the same as a missing key.
                                string strValue = ClsConfig.ReadConfig(property.Name, child.Name, "", sIni);

                                // Empty results are not assigned, leaving the property null on the
                                // fresh section object.
                                if (!string.IsNullOrEmpty(strValue))
                                {
                                    // The section type name picks which new section object
                                    // receives the value. For example, a stored COMMON/Pos_Cd of
                                    // "01" sets obj.COMMON.Pos_Cd to "01".
                                    switch (s)
                                    {
                                        case "ClsEnvCommon":
                                            child.SetValue(obj.COMMON, strValue);
                                            break;
                                        case "ClsEnvTcp":
                                            child.SetValue(obj.TCP_INFO, strValue);
                                            break;
                                        case "ClsEnvReader":
                                            child.SetValue(obj.READER_INFO, strValue);
                                            break;
                                        case "ClsEnvSign":
                                            child.SetValue(obj.SIGNPAD_INFO, strValue);
                                            break;
                                        case "ClsEnvBarcode":
                                            child.SetValue(obj.BARCODE_INFO, strValue);
                                            break;
                                        case "ClsEnvCat":
                                            child.SetValue(obj.CAT_INFO, strValue);
                                            break;
                                        case "ClsEnvFunction":
                                            child.SetValue(obj.FUNCTION_INFO, strValue);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Log
                BralaRel.Common.ClsLog.Log(Common.Log_LevelsT.ERROR, Common.Log_RolesT.CONFIG, ex.ToString());
                // Sections already replaced stay replaced, possibly only partly filled. The caller
                // gets false, and the error is logged at ERROR level rather than as a toast.
                return false;
            }

            return true;
        }


    }

}
