/*
 * Extracts the payload a client sends between SECU_DATA=[ and ]SECU_END, and builds the raw
 * HTTP/1.1 replies written back. GetRecvData returns one of four things: that payload, a JSON
 * object prefixed with the JSONP callback name, the literal OPTIONS, or an empty string when the
 * request is unusable. Make puts reply data in a header block and wraps it as callback(data).
 * Make_Herder sends headers only, echoing the request's Origin as found by GetOrginURL. Header
 * lines end in a bare newline, and both replies carry Connection: close.
 */
using System;
using System.Text;

using BralaRel.Common;
using BralaRel.Data;


namespace BralaRel.Server
{
    public static class ClsClientHTTP
    {
        public static string GetRecvData(byte[] param_c_data, int param_n_len)
        {
            int nStart, nLen;
            bool bUseJsonp = false;
            string sNM = string.Empty;

            try
            {
                string sRecvMsg = ClsString.GetEucKr(param_c_data, 0, param_n_len);

                // A match at index 0 is not taken. The name begins 20 characters after the match,
                // past the 19-letter parameter and one separator, and ends at the next '&'. With
                // no '&', the negative length makes Substring throw and an empty string is
                // returned.
                int nNmIdx = sRecvMsg.IndexOf("jsonp_callback_vcat");
                if (nNmIdx > 0)
                {
                    bUseJsonp = true;
                    nStart = nNmIdx + 20;
                    nLen = sRecvMsg.IndexOf("&", nStart) - nStart;
                    sNM = sRecvMsg.Substring(nStart, nLen);
                    // In JSONP mode the whole message is unescaped here; the plain branch
                    // unescapes only the extracted payload.
                    sRecvMsg = Uri.UnescapeDataString(sRecvMsg);
                }

                if (sRecvMsg.IndexOf("SECU_DATA=[") != -1 && sRecvMsg.IndexOf("]SECU_END") != -1)
                {
                    ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, $"POS->VCAT : \r\n{sRecvMsg}\r\n]");

                    // 가상 앱카드 브라우저 지원여부 파악
                    if (ClsString.SubStringB(sRecvMsg, 0, 7).ToUpper() == "OPTIONS")
                    {
                        // This is reached only when both markers are present, so a request without
                        // them yields an empty string, not OPTIONS.
                        return "OPTIONS";
                    }

                    if (bUseJsonp)
                    {
                        nStart = sRecvMsg.IndexOf("SECU_DATA=[") + 11;
                        // Skipping past the first '{' drops the payload's opening brace, so
                        // CALLBACK_NM becomes its first member. Example: callback cb1 with
                        // SECU_DATA=[{"A":"1"}]SECU_END gives {"CALLBACK_NM":"cb1","A":"1"}.
                        nStart = sRecvMsg.IndexOf("{", nStart) + 1;
                        nLen = sRecvMsg.IndexOf("]SECU_END") - nStart;
                        sRecvMsg = sRecvMsg.Substring(nStart, nLen);
                        sRecvMsg = "{\"CALLBACK_NM\":\"" + sNM + "\"," + sRecvMsg;
                    }
                    else
                    {
                        nStart = sRecvMsg.IndexOf("SECU_DATA=[") + 11;
                        nLen = sRecvMsg.IndexOf("]SECU_END") - nStart;
                        sRecvMsg = sRecvMsg.Substring(nStart, nLen);
                        sRecvMsg = Uri.UnescapeDataString(sRecvMsg);
                    }

                    return sRecvMsg;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            // Reached when a marker is missing or when any step threw.
            return "";
        }

        public static string Make(string param_s_Callback_NM, string param_s_data)
        {
            string sHttpData = string.Empty;
            StringBuilder sbHttpData = new StringBuilder();

            try
            {
                sbHttpData.Append("HTTP/1.1 200\n");
                sbHttpData.Append("Content-Type: application/json\n");
                sbHttpData.Append("Host: 127.0.0.1\n");
                sbHttpData.Append("Accept: */*\n");
                sbHttpData.Append("User-Agent: RENMETO SECURE POS TEAM : Java Web - NonAxSupport\n");

                string tmp = $"{param_s_Callback_NM}({param_s_data})";
                tmp = ClsString.GetUTF8(tmp);

                // No Content-Length is sent, so the body after the blank line is delimited by the
                // connection closing.
                sbHttpData.Append("Connection: close\n\n");
                sbHttpData.Append(tmp);

                sHttpData = sbHttpData.ToString();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString());
            }

            return sHttpData;
        }


        public static string Make_Herder(byte[] param_c_data, int param_n_len)
        {
            string sHttpData = string.Empty;
            StringBuilder sbHttpData = new StringBuilder();

            try
            {
                sbHttpData.Append("HTTP/1.1 200\n");
                sbHttpData.Append("Content-Type: application/json\n");
                sbHttpData.Append("Host: 127.0.0.1\n");
                sbHttpData.Append("Accept: */*\n");
                sbHttpData.Append("Access-Control-Allow-Credentials: true\n");
                // The caller's own origin is echoed instead of a wildcard, since browsers reject a
                // wildcard origin when Allow-Credentials is true.
                sbHttpData.Append($"Access-Control-Allow-Origin: {GetOrginURL(param_c_data, param_n_len)}\n");
                sbHttpData.Append("Access-Control-Allow-Private-Network: true\n");
                sbHttpData.Append("User-Agent: RENMETO SECURE POS TEAM : Java Web - NonAxSupport\n");
                sbHttpData.Append("Connection: close\n\n");

                sHttpData = sbHttpData.ToString();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return sHttpData;
        }

        public static string GetOrginURL(byte[] param_c_data, int param_n_len)
        {
            string sOrginUrl = $"http{(ClsString.NvlToBool(ClsConfig.m_sSock_TLS_YN) ? "s" : "")}://127.0.0.1:{ClsConfig.m_sSock_Port}";

            try
            {
                // Herder에 Orgin을 kcpuser.html의 url로 변환
                string sRecvMsg = ClsString.GetEucKr(param_c_data, 0, param_n_len);

                // The search is case-sensitive. With no Origin header, IndexOf returns -1 and the
                // next IndexOf throws on that start index, so the catch keeps the fallback. A URL
                // with no newline after it ends the same way.
                int nStart = sRecvMsg.IndexOf("Origin");
                int nUrlStart = sRecvMsg.IndexOf("http", nStart); // ip, domainn 예외처리
                int nLen = sRecvMsg.IndexOf("\n", nUrlStart) - nUrlStart;

                sRecvMsg = sRecvMsg.Substring(nUrlStart, nLen);
                // Removes the CR of a CRLF line ending so only the URL remains.
                sRecvMsg = sRecvMsg.Replace("\r", "");
                sRecvMsg = sRecvMsg.Replace("\n", "");

                if (sRecvMsg.StartsWith("http"))
                {
                    sOrginUrl = sRecvMsg;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }

            return sOrginUrl;
        }
    }
}
