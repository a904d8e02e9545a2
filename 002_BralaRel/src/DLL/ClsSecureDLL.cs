using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using BralaRel.Common;

namespace BralaRel.DLL
{
    /// <summary>
    /// The standalone POS window's client of this agent. The maker's native module
    /// (ENUM_PROGRAM.IFDLL) is not available, so the request goes the way every POS sends one:
    /// 5-digit length + JSON to 127.0.0.1:Sock_Port (Server/ClsClientSocket.cs). SetData fills the
    /// next request and GetData reads the last call's reply: after TransData the request is empty
    /// and the module holds that call's reply only, or nothing when the call failed. The window gets
    /// message param_n_msg with wParam 1, or -99 when the call failed.
    /// </summary>
    public class ClsSecureDLL
    {
        private Dictionary<string, string> m_dicData = new Dictionary<string, string>();
        private Dictionary<string, string> m_dicRecv = new Dictionary<string, string>();
        private bool m_bTrans = false;

        public bool LoadLibrary()
        {
            return true;
        }

        public void InitData()
        {
            m_dicData.Clear();
            m_dicRecv.Clear();
        }

        public void SetData(string param_s_key, string param_s_value)
        {
            m_dicData[param_s_key] = param_s_value;
        }

        /// <summary> A byte field goes as the Base64 of its EUC-KR bytes, as the agent reads PRINT_STRING. </summary>
        public void SetByte(string param_s_key, string param_s_value)
        {
            m_dicData[param_s_key] = ClsString.Base64(true, param_s_value);
        }

        public string GetData(string param_s_key)
        {
            return m_dicRecv.TryGetValue(param_s_key, out string value) ? value : "";
        }

        public bool isTrans()
        {
            return m_bTrans;
        }

        /// <summary>
        /// Returns 1 once the request is under way (the reply is posted later), 0 when one is
        /// still running.
        /// </summary>
        public int TransData(string param_s_tls_yn, IntPtr param_h_wnd, string param_s_port, int param_n_msg)
        {
            if (m_bTrans) return 0;
            m_bTrans = true;

            // Korean text goes as EUC-KR bytes, as a POS sends it, not as \u escapes.
            byte[] body = ClsString.GetEucKrB(JsonSerializer.Serialize(m_dicData, new JsonSerializerOptions() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            byte[] req = new byte[body.Length + 5];
            Buffer.BlockCopy(ClsString.GetEucKrB(string.Format("{0,5:D5}", body.Length)), 0, req, 0, 5);
            Buffer.BlockCopy(body, 0, req, 5, body.Length);
            InitData();

            new Thread(() =>
            {
                int nResult = -99;
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", ClsString.NvlToInt32(param_s_port)))
                    {
                        Stream stream = client.GetStream();
                        if (ClsString.NvlToBool(param_s_tls_yn))
                        {
                            // The agent serves its own root CA certificate.
                            SslStream ssl = new SslStream(stream, false, (s, c, ch, e) => true);
                            ssl.AuthenticateAsClient("127.0.0.1");
                            stream = ssl;
                        }
                        stream.Write(req, 0, req.Length);

                        byte[] res = new byte[5];
                        Read(stream, res, 5);
                        res = new byte[ClsString.NvlToInt32(ClsString.GetEucKr(res, 0, 5))];
                        Read(stream, res, res.Length);

                        foreach (KeyValuePair<string, JsonElement> item in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(ClsString.GetEucKr(res, 0, res.Length), null))
                        {
                            m_dicRecv[item.Key] = item.Value.ToString();
                        }
                        nResult = 1;
                    }
                }
                catch (Exception ex)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "TransData");
                }
                m_bTrans = false;
                ClsWin32Api.PostMessage(param_h_wnd, param_n_msg, nResult, 0);
            }) { IsBackground = true }.Start();

            return 1;
        }

        private static void Read(Stream stream, byte[] buff, int len)
        {
            for (int n = 0, ret; n < len; n += ret)
            {
                if ((ret = stream.Read(buff, n, len - n)) <= 0) throw new IOException("연결종료");
            }
        }
    }
}
