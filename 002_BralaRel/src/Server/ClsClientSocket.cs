/*
 * Serves one accepted client connection. Client_Process polls and reads into a shared receive
 * buffer, then works out whether the bytes are a heartbeat, a length-prefixed TCP JSON message, an
 * HTTP request, a WebSocket frame after a handshake, or an STX-framed legacy message. JSON
 * requests are parsed into m_clsRecvJson, optionally decrypted, and dispatched by TARGET to
 * shutdown, environment-settings, POS or CAT handling; InitSendJson prepares m_clsSendJson for the
 * reply. Replies are framed according to the CONN_TCP_TYPE recorded on the request and written to
 * the plain socket or the SslStream. The send helpers finish with Client_Close, so an instance
 * normally handles a single exchange. When a POS or CAT transaction is accepted, this instance is
 * handed to a business object instead.
 */
using BralaRel.BizCat;
using BralaRel.BizPos;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace BralaRel.Server
{
    /// <summary>
    /// Holds the socket, the optional TLS stream and the request/response JSON for one client.
    /// Every read and write checks m_sslStream first and falls back to the raw socket when it is
    /// null.
    /// </summary>
    public class ClsClientSocket
    {
        /// <summary>
        /// The accepted client socket. Client_Close sets it to null after shutting it down, so
        /// methods that use it without a null check must run before the close.
        /// </summary>
        private Socket m_Sock = null;
        /// <summary>
        /// Client_Process reads this only as its loop condition. The receive loop keeps polling
        /// while it is non-null and checks nothing else about it.
        /// </summary>
        private Socket m_ServerSocket = null;
        /// <summary>
        /// Non-null only when the constructor ran with bSSL. When set, all traffic goes through it
        /// instead of m_Sock, including the handshake and close-frame writes.
        /// </summary>
        private SslStream m_sslStream = null;

        /// <summary>
        /// Sized 8192 + 1, but reads pass a count of 8192 - recvsize at offset recvsize, so the
        /// receive path never writes the last byte. A single message must fit in 8192 bytes: once
        /// recvsize reaches 8192 the read count is zero, which lands in the receive-error path.
        /// </summary>
        private byte[] m_cRecvBuff = new byte[8192 + 1];
        /// <summary>
        /// The send paths replace this array with the one returned by the WebSocket, HTTP or spec
        /// builders. Its length can therefore differ from 8193 after a send, and only the TCP
        /// framing branch writes into the original array.
        /// </summary>
        private byte[] m_cSendBuff = new byte[8192 + 1];
        /// <summary>
        /// Filled by DeserializeRecvJson, or created empty and filled by SplitSpec on the legacy
        /// path. Its CONN_TCP_TYPE decides reply framing and whether Client_Close sends a WebSocket
        /// close frame.
        /// </summary>
        public ClsRecvJson m_clsRecvJson = null;
        /// <summary>
        /// Created or reset by InitSendJson from the request's echo fields. The service methods set
        /// result codes on it before ClientSendData serializes it.
        /// </summary>
        public ClsSendJson m_clsSendJson = null;

        /// <summary>
        /// The TLS handshake runs synchronously inside the constructor, so a failed handshake
        /// throws to whoever creates the instance. leaveInnerStreamOpen is true, so closing the
        /// SslStream leaves the socket to be closed separately by Client_Close.
        /// </summary>
        public ClsClientSocket(Socket sock, Socket ServerSocket, bool bSSL = false)
        {
            m_Sock = sock;
            m_ServerSocket = ServerSocket;
            // A blocking Receive or SslStream.Read with no data for 3000 ms throws. In
            // Client_Process that exception lands in the outer catch, which logs and closes the
            // connection.
            m_Sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 3000);

            // 2022.10.11. 미인증키 SSL 사용
            if (bSSL)
            {
                // validateCertificate is registered as the remote-certificate callback. Because
                // client certificates are not required, it mostly sees the NotAvailable case.
                m_sslStream = new SslStream(new NetworkStream(sock), true, new RemoteCertificateValidationCallback(validateCertificate), null);
                // The path is built by plain concatenation, so m_sAppStartupPath must already end
                // with a directory separator for the file to be found.
                string cert_file_path = string.Format("{0}SecurePos-rootca.pfx", ClsConfig.m_sAppStartupPath);
                // Accepts TLS 1.0, 1.1 and 1.2 clients, requires no client certificate, and does
                // not check certificate revocation.
                m_sslStream.AuthenticateAsServer(new X509Certificate2(cert_file_path, "<PFX_PASSWORD>"), false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
            }
        }

        /// <summary>
        /// Returns the remote endpoint's port number as an identifier; it is not a descriptor. If
        /// m_Sock is null or its endpoint is not an IPEndPoint, the Port access throws.
        /// </summary>
        public int GetFD()
        {
            IPEndPoint remoteIpEndPoint = m_Sock.RemoteEndPoint as IPEndPoint;
            return remoteIpEndPoint.Port;
        }

        /// <summary>
        /// Used right before each reply is written. It combines the Connected flag with a 1 ms read
        /// poll, because Connected alone still reports true after the peer has closed.
        /// </summary>
        public bool Client_IsConnected(bool bWebSocket = false)
        {
            if (m_Sock == null)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "소켓이 비정상입니다. (NULL)");
                return false;
            }

            if (m_Sock.Connected == false)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, "소켓 연결이 끊어져있습니다.");
                return false;
            }

            try
            {
                // 끊어진 상태부터 체크
                bool part1 = m_Sock.Poll(1000, SelectMode.SelectRead);
                // Readable with zero bytes available is the standard sign of an orderly shutdown
                // by the peer, so this case reports the connection as gone.
                if (part1 && m_Sock.Available == 0)
                {
                    ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("클라이언트 연결이 끊어져있습니다. SOCKET[{0}]", m_Sock.Handle));
                    return false;
                }

                // 종료밋 에러메세지 처리
                if (bWebSocket & part1 && m_Sock.Available > 0)
                {
                    int n_ret = 0;
                    // The buffer is sized exactly to the bytes reported as available, so this read
                    // cannot run into data that has not arrived yet.
                    byte[] closebuff = new byte[m_Sock.Available];
                    if (m_sslStream == null)
                        n_ret = m_Sock.Receive(closebuff, 0, closebuff.Length, SocketFlags.None);
                    else
                    {
                        n_ret = m_sslStream.Read(closebuff, 0, closebuff.Length);
                    }

                    // A decoded payload equal to the literal "Close" is treated as the peer ending
                    // the WebSocket session. The reply is then abandoned because this method
                    // returns false.
                    string sClose = ClsClientWS.GetRecvData(closebuff, n_ret);

                    ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("종료시 전문 수신 SOCKET[{0}] [{1}]", m_Sock.Handle, sClose));

                    if (sClose == "Close")
                    {
                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("클라이언트 연결이 끊어져있습니다. SOCKET[{0}]", m_Sock.Handle));
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from polling or reading counts as disconnected, so the callers'
                // send paths skip writing and log a failed send.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Tears down in a fixed order: an optional WebSocket close frame, wiping both buffers,
        /// closing the TLS stream, then shutdown and close of the socket. The flag only controls
        /// the first log line. A second call finds m_Sock and m_sslStream null and only clears the
        /// buffers again.
        /// </summary>
        public void Client_Close(bool param_b_CloseLog = true)
        {
            try
            {
                if (m_Sock != null)
                {
                    if (param_b_CloseLog)
                    {
                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("연결종료처리 SOCKET[{0}]", m_Sock.Handle));
                    }

                    // 웹소켓이면 Close Frame 보내기
                    if (m_clsRecvJson != null && m_clsRecvJson.CONN_TCP_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.WS))
                    {
                        try
                        {
                            // Make_Close returns the frame length. A zero or negative length skips
                            // the write but not the rest of the teardown.
                            int sendsize = ClsClientWS.Make_Close(out byte[] senddata);
                            if (sendsize > 0)
                            {
                                if (m_sslStream == null)
                                    m_Sock.Send(senddata, sendsize, SocketFlags.None);
                                else
                                {
                                    m_sslStream.Write(senddata, 0, sendsize);
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failed close-frame write is logged here so that the buffers,
                            // stream and socket below are still released.
                            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
                        }
                    }
                }

                // Wipes whatever array m_cSendBuff refers to at this point, which may be a reply
                // array produced by a frame builder rather than the original 8193-byte buffer.
                ClsFunc.ClearMemory(m_cRecvBuff, m_cRecvBuff.Length);
                ClsFunc.ClearMemory(m_cSendBuff, m_cSendBuff.Length);

                if (m_sslStream != null)
                {
                    // The TLS stream is closed before the socket. Because the stream was created
                    // with leaveInnerStreamOpen, the socket still needs its own Shutdown and Close
                    // below.
                    m_sslStream.Close();
                    m_sslStream = null;
                }

                if (m_Sock != null)
                {
                    // Shutting down the send direction before Close lets the peer see an orderly
                    // end after the last reply bytes.
                    m_Sock.Shutdown(SocketShutdown.Send);
                    m_Sock.Close();
                    m_Sock = null;
                }

                // Both JSON objects become null here. Anything that reads m_clsRecvJson or
                // m_clsSendJson after a send helper has run sees null.
                m_clsRecvJson = null;
                m_clsSendJson = null;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString());
            }
        }

        // 2022.10.11. 미인증키 SSL 사용
        private bool validateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyEroors)
        {
            // No policy errors, or no certificate at all, is accepted as is.
            if (sslPolicyEroors == SslPolicyErrors.None)
            {
                return true;
            }

            // A chain error is accepted only when the chain reports exactly one status and that
            // status is UntrustedRoot, as with a certificate issued under a locally made root. Two
            // statuses, or any other single status, are rejected.
            if (sslPolicyEroors == SslPolicyErrors.RemoteCertificateChainErrors && chain.ChainStatus.Length == 1 && chain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot)
            {
                return true;
            }

            // Compared with ==, so only this flag on its own is accepted. For example,
            // RemoteCertificateNotAvailable combined with RemoteCertificateChainErrors falls
            // through to the log and returns false.
            if (sslPolicyEroors == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                return true;
            }

            // Any remaining combination is logged at debug level and fails the TLS handshake in
            // the constructor.
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.FUNC, sslPolicyEroors.ToString());
            return false;
        }

        /// <summary>
        /// Has the WaitCallback shape, and state is never read. The method reads one request,
        /// identifies its format, and then either answers directly or dispatches to a service
        /// method; nearly every exit path closes the connection.
        /// </summary>
        public void Client_Process(Object state)
        {
            try
            {
                //전체 비우기
                Array.Clear(m_cRecvBuff, 0, m_cRecvBuff.Length);
                // Both buffers start zeroed, so leftover bytes cannot reach the ETX scan or the
                // string decoders run on the accumulated buffer.
                Array.Clear(m_cSendBuff, 0, m_cSendBuff.Length);

                // ns_ret is the last read result, n_errcnt counts bad reads, recvsize is the
                // number of bytes accumulated across reads, and n_time_cnt counts 1-second polls
                // that found nothing.
                int ns_ret = 0, n_errcnt = 0, recvsize = 0, n_time_cnt = 1;
                string sdata = string.Empty;
                // Becomes NONE as soon as a poll finds data. It is later set to TCP, HTTP or WS by
                // whichever parser recognises the message, and that value becomes CONN_TCP_TYPE.
                ClsEnum.ENUM_TCP_TYPE enumTCP_Type = ClsEnum.ENUM_TCP_TYPE.HTTP;

                // 수신
                while (m_ServerSocket != null)
                {
                    // 타임아웃처리
                    if (n_time_cnt > 5)
                    {
                        // n_time_cnt only grows when a poll times out. Starting at 1, five empty
                        // one-second polls bring it to 6, so an idle client is dropped after
                        // roughly five seconds.
                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("전문 수신 타임아웃 SOCKET[{0}] LEN[{1}]]", m_Sock.Handle, recvsize));
                        Client_Close();
                        return;
                    }

                    // Waits up to 1,000,000 microseconds, that is one second, for readable data or
                    // a peer close.
                    if (m_Sock.Poll(1000000, SelectMode.SelectRead))
                    {
                        enumTCP_Type = ClsEnum.ENUM_TCP_TYPE.NONE;
                        // Keeps appending reads at recvsize until a parser accepts the accumulated
                        // bytes and breaks out. A partial message simply loops back here, and the
                        // next read adds to it.
                        while (true)
                        {
                            // Appends at offset recvsize with the room left below 8192 bytes. Each
                            // read blocks for at most the 3000 ms receive timeout set in the
                            // constructor.
                            if (m_sslStream == null)
                                ns_ret = m_Sock.Receive(m_cRecvBuff, recvsize, 8192 - recvsize, SocketFlags.None);
                            else
                                ns_ret = m_sslStream.Read(m_cRecvBuff, recvsize, 8192 - recvsize);

                            if (ns_ret > 0)
                            {
                                recvsize += ns_ret;

                                // Checked on the whole accumulated buffer each time, so only a
                                // buffer that begins with the heartbeat text matches.
                                if (CheckHeartBeat(m_cRecvBuff, recvsize))
                                {
                                    // 헬쓰체크 응답
                                    bool bret = false;
                                    // The heartbeat is answered by echoing the received bytes back
                                    // unchanged. The connection is then closed without the close
                                    // log line.
                                    if (m_sslStream == null)
                                        bret = m_Sock.Send(m_cRecvBuff, recvsize, SocketFlags.None) > 0;
                                    else
                                    {
                                        m_sslStream.Write(m_cRecvBuff, 0, recvsize);
                                        // SslStream.Write returns nothing, so success is assumed
                                        // whenever there was something to write.
                                        bret = recvsize > 0;
                                    }

                                    if (bret == false)
                                    {
                                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN,
                                        "MONIT 응답전문 전송 실패");
                                    }

                                    Client_Close(false);
                                    return;
                                }
                                else if (enumTCP_Type == ClsEnum.ENUM_TCP_TYPE.WS)
                                {
                                    // After a handshake every read is treated as a WebSocket
                                    // frame. An empty result means the frame could not be decoded
                                    // yet.
                                    sdata = ClsClientWS.GetRecvData(m_cRecvBuff, recvsize);
                                    if (sdata.Length > 0)
                                    {
                                        // A close frame ends the session here with a normal close,
                                        // and no JSON is processed.
                                        if (sdata == "Close")
                                        {
                                            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("종료 정상 수신 SOCKET[{0}]", m_Sock.Handle));
                                            Client_Close();
                                            return;
                                        }

                                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("전문 정상 수신 SOCKET[{0}][{1}]]", m_Sock.Handle, sdata));
                                        // Leaves the inner loop with sdata holding the frame
                                        // payload and the type still WS. The JSON handling after
                                        // the outer loop takes it from there.
                                        break;
                                    }

                                    // 수신오류
                                    ClsLog.Log(Log_LevelsT.WARN, Log_RolesT.MAIN, string.Format("수신 오류 [SOCKET[{0}] RET[{1}],  LEN[{2}], ERR_CNT[{3}]]", m_Sock.Handle, ns_ret, recvsize, n_errcnt++));
                                    // n_errcnt is post-incremented inside the log call, so the
                                    // three failures log ERR_CNT 0, 1 and 2, and the third closes
                                    // the connection.
                                    if (n_errcnt >= 3)
                                    {
                                        Client_Close();
                                        return;
                                    }

                                    // Waits 50 ms and reads again without resetting recvsize, so
                                    // the next bytes complete the partial frame.
                                    Thread.Sleep(50);
                                    continue;
                                }
                                else
                                {
                                    // The length-prefixed TCP form is tried before HTTP. A buffer
                                    // that starts with five digits and no STX byte is therefore
                                    // read as TCP.
                                    sdata = GetTCPRecvData(m_cRecvBuff, recvsize);
                                    if (sdata.Length > 0)
                                    {
                                        enumTCP_Type = ClsEnum.ENUM_TCP_TYPE.TCP;
                                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("전문 정상 수신 SOCKET[{0}][{1}]]", m_Sock.Handle, sdata));
                                        break;
                                    }

                                    // HTTP 수신 전문 체크 ** 2024.05.02 HTTP전문아닌 순수 1줄 RestAPI전문 처리 추가
                                    sdata = ClsClientHTTP.GetRecvData(m_cRecvBuff, recvsize);

                                    // Tried when the TCP parse fails. It yields the request
                                    // payload for HTTP requests, and also for a bare one-line REST
                                    // body, as the existing comment notes.
                                    if (sdata.Length > 0)
                                    {
                                        enumTCP_Type = ClsEnum.ENUM_TCP_TYPE.HTTP;

                                        // WS Handshake전 HTTPOPTIONS 체크 추가
                                        if (sdata == "OPTIONS")
                                        {
                                            // An OPTIONS request gets a header-only response built
                                            // from the request bytes. The connection is then
                                            // closed without any JSON processing, and m_cSendBuff
                                            // is replaced by the header bytes.
                                            m_cSendBuff = ClsString.GetUTF8B(ClsClientHTTP.Make_Herder(m_cRecvBuff, recvsize));

                                            int n_SendLen = m_cSendBuff.Length;

                                            if (m_sslStream == null)
                                            {
                                                int n_SendRet = m_Sock.Send(m_cSendBuff, n_SendLen, SocketFlags.None);
                                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT(OPTIONS) : Socket Send SOCKET[{0}] Ret:[{1}]", m_Sock.Handle, n_SendRet));
                                            }
                                            else
                                            {
                                                m_sslStream.Write(m_cSendBuff, 0, n_SendLen);
                                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT(OPTIONS) : SSL Send SOCKET[{0}] Len:[{1}]", m_Sock.Handle, n_SendLen));
                                            }

                                            Client_Close();
                                            return;
                                        }

                                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("전문 정상 수신 SOCKET[{0}][{1}]]", m_Sock.Handle, sdata));
                                        break;
                                    }
                                    else if (ClsClientWS.HandShake(m_Sock, m_sslStream, m_cRecvBuff, recvsize))
                                    {
                                        // The handshake helper gets the socket and stream itself.
                                        // On success the buffer and recvsize are reset, and the
                                        // next read blocks for the first frame until data comes or
                                        // the 3000 ms timeout throws.
                                        enumTCP_Type = ClsEnum.ENUM_TCP_TYPE.WS;
                                        ClsFunc.ClearMemory(m_cRecvBuff, m_cRecvBuff.Length);
                                        recvsize = 0;
                                        ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("웹소켓 접속 [핸드쉐이크] SOCKET[{0}]", m_Sock.Handle));
                                        continue;
                                    }
                                }

                                // 구버전 수신전문
                                sdata = GetDMONRecvData(m_cRecvBuff, recvsize);
                                // Reached only when the TCP, HTTP and handshake checks all fail.
                                // If the legacy check also finds nothing, control drops out of
                                // this block and the inner loop reads again, appending to the
                                // partial message.
                                if (sdata.Length > 0)
                                {
                                    ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("구)전문 정상 수신 SOCKET[{0}][{1}]]", m_Sock.Handle, sdata));
                                    // The legacy path builds the request object from the
                                    // fixed-format message. It never goes through
                                    // DeserializeRecvJson, decryption or the CAT dispatch.
                                    m_clsRecvJson = new ClsRecvJson();
                                    // procCode comes back even when the split fails, so the error
                                    // reply below can echo it.
                                    if (ClsBizDConv.SplitSpec(m_clsRecvJson, sdata, out string procCode))
                                    {
                                        // CloneJsonData must run before ServicePosMain, because
                                        // the service methods write result codes into the
                                        // m_clsSendJson that it creates.
                                        RecvJsonToPrintLog();
                                        CloneJsonData();
                                        ServicePosMain();
                                    }
                                    else
                                    {
                                        // 전문길이가 맞지 않으면. 오류 응답보내기.
                                        byte[] clearData = ClsString.GetEucKrB(ClsBizDConv.Make_ErrData(sdata, "R110", procCode, "요청전문"));
                                        // A message whose length does not match gets an R110 error
                                        // reply encoded in EUC-KR, and the connection is closed.
                                        if (m_sslStream == null)
                                            m_Sock.Send(clearData, clearData.Length, SocketFlags.None);
                                        else
                                            m_sslStream.Write(clearData, 0, clearData.Length);
                                        Client_Close();
                                    }

                                    // The legacy branch always returns, so the JSON handling after
                                    // the loops runs only for TCP, HTTP and WebSocket payloads.
                                    return;
                                }
                            }
                            else
                            {
                                // 수신오류
                                ClsLog.Log(Log_LevelsT.WARN, Log_RolesT.MAIN, string.Format("수신 오류 [SOCKET[{0}] RET[{1}],  LEN[{2}], ERR_CNT[{3}]]", m_Sock.Handle, ns_ret, recvsize, n_errcnt++));
                                // A zero return means the peer closed or no room was left in the
                                // buffer. As with a bad frame, three such reads in a row close the
                                // connection.
                                if (n_errcnt >= 3)
                                {
                                    Client_Close();
                                    return;
                                }

                                Thread.Sleep(50);
                                continue;
                            }
                        }

                        // Reached only after the inner loop breaks with a recognised message, and
                        // it leaves the outer polling loop.
                        break;
                    }
                    // Only a poll that timed out gets here, so time spent reading data does not
                    // count towards the five-poll limit.
                    n_time_cnt++;
                }

                ///////////////////////////////////////////////////////////////////////////////////////
                // 새버젼
                if (DeserializeRecvJson(sdata) == false)
                {
                    // An empty or malformed sdata fails here, including when the outer loop ends
                    // because m_ServerSocket became null. On success CONN_TCP_TYPE is set from the
                    // detected type, and any value other than HTTP or WS is recorded as TCP.
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("전문 파싱 오류 [{0}]]", sdata));
                    Client_Close();
                    return;
                }

                // 유형
                m_clsRecvJson.CONN_TCP_TYPE
                    = enumTCP_Type == ClsEnum.ENUM_TCP_TYPE.HTTP ? ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.HTTP)
                    : enumTCP_Type == ClsEnum.ENUM_TCP_TYPE.WS ? ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.WS)
                    : ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.TCP);

                // 복호화
                if (!string.IsNullOrEmpty(m_clsRecvJson.ENC_DATA.Trim()) && m_clsRecvJson.ENC_TYPE.ToUpper() != "X")
                {
                    // Decryption runs only when ENC_DATA is not blank and ENC_TYPE is not "X" in
                    // any letter case. The Base64 text is decoded, passed through RSA_Private with
                    // the POS key, and the result is stored back into ENC_DATA as EUC-KR text. A
                    // non-positive result closes the connection.
                    byte[] aes_dec_data = ClsString.Base64_Decode(m_clsRecvJson.ENC_DATA, false);
                    if (ClsCrypto.RSA_Private(false, ClsCrypto.m_sPOS_RSA_PRI_KEY, aes_dec_data, aes_dec_data.Length, out byte[] enc_data) > 0)
                    {
                        m_clsRecvJson.ENC_DATA = ClsString.GetEucKr(enc_data, 0);
                    }
                    else
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("복호화 오류 [{0}]]", m_clsRecvJson.ENC_DATA));
                        Client_Close();
                        return;
                    }
                }

                // Dispatch by TARGET, ignoring case. END posts WM_CLOSE to the main window and
                // sends no reply. ENV parses the same text again as an environment request. Any
                // other target runs CloneJsonData first, then goes to the CAT service when TARGET
                // is CAT and to the POS service otherwise.
                if (m_clsRecvJson.TARGET.ToUpper() == ClsEnum.ENUM_RESTAPI_TARGET.END.ToString())
                {
                    // 2024.05.02 RestApi호출시 프로그램 종료. "END"
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, "프로그램을 종료합니다.");
                    ClsWin32Api.PostMessage(App.m_Main_Handle, ClsWin32Api.WM_CLOSE, 0, 0);
                }
                else if (m_clsRecvJson.TARGET.ToUpper() == ClsEnum.ENUM_RESTAPI_TARGET.ENV.ToString())
                {
                    // ENV 서비스 추가
                    ClsEnvRecvJson json = DeserializeEnvRecvJson(sdata);
                    // DeserializeEnvRecvJson returns null on a parse failure, and ServiceEnvMain
                    // answers that case with the parse-error code.
                    ServiceEnvMain(json);
                }
                else
                {
                    // 2023.03.09. JSon데이터 복사
                    CloneJsonData();

                    // 포스
                    if (m_clsRecvJson.TARGET.ToUpper() != ClsEnum.ENUM_TARGET_CD.CAT.ToString())
                    {
                        // POS 서비스
                        ServicePosMain();
                    }
                    else
                    {
                        // CAT 서비스
                        ServiceCatMain();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the raw receive buffer, decoded as EUC-KR, together with the exception,
                // then closes. This covers read timeouts from the blocking reads as well.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, string.Format("[{0}] [{1}]", ClsString.GetEucKr(m_cRecvBuff, 0), ex.ToString()));
                Client_Close();
            }
        }

        //********************************************************************************************
        // VCAT 환경설정
        private void ServiceEnvMain(ClsEnvRecvJson p_cls_json)
        {
            // A null request gets a new response object carrying only TARGET and the parse-error
            // code, so the client still receives a formatted reply.
            if (p_cls_json == null)
            {
                p_cls_json = new ClsEnvRecvJson()
                {
                    TARGET = ClsEnum.ENUM_RESTAPI_TARGET.ENV.ToString(),        // ENV : 거래명
                    RES_CD = ClsConstantDefine.FMT_ERROR_CODE_PARSEERR          // R999 : 응답코드 (전문포맷이 부정확합니다.)
                };
            }
            else if (p_cls_json.PROC_CODE == ClsEnum.ENUM_ENV_PROC_CD.SET.ToString())       // SET : 처리구분(설정)
            {
                // 환경설정값 쓰기
                p_cls_json.WriteConfig(p_cls_json);
                // 환경설정 Read
                ClsConfig.LoadConfig(true);
                // The new settings are written before LoadConfig reloads, so the reloaded
                // configuration includes them. The request object itself is echoed back with the
                // success code.
                p_cls_json.RES_CD = ClsConstantDefine.FMT_ERROR_CODE_NORMAL;                // 0000 : 응답코드 (정상처리되었습니다.)
            }
            else if (p_cls_json.PROC_CODE == ClsEnum.ENUM_ENV_PROC_CD.GET.ToString())       // GET : 처리구분(조회)
            {
                // 환경설정값 조회
                p_cls_json = new ClsEnvRecvJson()
                {
                    TARGET = ClsEnum.ENUM_RESTAPI_TARGET.ENV.ToString(),
                    PROC_CODE = ClsEnum.ENUM_ENV_PROC_CD.GET.ToString()
                };
                // GET replaces the request with a fresh object holding only TARGET and PROC_CODE,
                // and ReadConfig fills it. Other request fields are not echoed back.
                if (p_cls_json.ReadConfig(p_cls_json))
                {
                    p_cls_json.RES_CD = ClsConstantDefine.FMT_ERROR_CODE_NORMAL;
                }
                else
                {
                    p_cls_json.RES_CD = ClsConstantDefine.FMT_ERROR_CODE_PARSEERR;
                }
            }
            else
            {
                // Any PROC_CODE other than SET or GET is answered with R107.
                p_cls_json.RES_CD = "R107";
            }
            // 응답코드 변환
            p_cls_json.RES_MSG = ClsCode.GetResMsg(p_cls_json.RES_CD, ClsEnum.ENUM_RES_CODE.VCAT);

            // RES_MSG is derived from RES_CD before sending. ClientSendEnvData also closes the
            // connection.
            ClientSendEnvData(p_cls_json);
        }

        private void CloneJsonData()
        {
            // Replaces null string fields so the comparisons and copies that follow never see
            // null.
            m_clsRecvJson.NullToEmpty(m_clsRecvJson);

            if (string.IsNullOrEmpty(m_clsRecvJson.POS_CD))
            {
                // A request without POS_CD takes the configured POS code, and InitSendJson then
                // copies that value into the response.
                m_clsRecvJson.POS_CD = ClsConfig.m_sPos_Cd;
            }

            // 2022.11.16. SendJson 공통 처리
            InitSendJson(m_clsRecvJson, ref m_clsSendJson);
        }

        // 2022.11.16. SendJson 공통 처리
        public void InitSendJson(ClsRecvJson p_cls_RecvJson, ref ClsSendJson p_cls_SendJson)
        {
            // Creates the response on first use, or resets an existing one through Init. The
            // caller's reference is updated through ref, which is how m_clsSendJson gets set.
            if (p_cls_SendJson == null)
            {
                // 2024.08.20 SendJson>Init함수 사용해서 전역공통으로 처리 하도록 수정
                p_cls_SendJson = new ClsSendJson();
            }
            else
            {
                p_cls_SendJson.Init(p_cls_SendJson);
            }

            // Copies the identifying request fields into the response so the reply echoes them.
            p_cls_SendJson.TARGET = p_cls_RecvJson.TARGET;
            p_cls_SendJson.API_VER = p_cls_RecvJson.API_VER;            // 0 ~ 2 로 이루어진 길이가 15인 문자열 0:SPEC, 1:RESTAPI 영수증HTML출력, 2:RESTAPI 영수증HTML미출력
            p_cls_SendJson.TAX_NO = p_cls_RecvJson.TAX_NO;              // 사업자번호	
            p_cls_SendJson.TERM_ID = p_cls_RecvJson.TERM_ID;            // 단말기번호
            p_cls_SendJson.PROC_CODE = p_cls_RecvJson.PROC_CODE;        // 처리구분
            p_cls_SendJson.WORK_CODE = p_cls_RecvJson.WORK_CODE;        // 업무구분(2022.08.03)
            p_cls_SendJson.POS_CD = p_cls_RecvJson.POS_CD;              // 포스구분
            p_cls_SendJson.POS_SN = p_cls_RecvJson.POS_SN;              // 매장구분
            p_cls_SendJson.UTRANS_NO_YN = p_cls_RecvJson.UTRANS_NO_YN;  // 2023.03.09. 전체거래번호 매칭사용여부
            p_cls_SendJson.FORM_HIDE_YN = p_cls_RecvJson.FORM_HIDE_YN;  // 2024.05.02. 영수증 폼 찍을지 여부
            // SLU_CERT_ID is the certificate ID cut to 12 positions and space-padded, followed by
            // the app version with dots removed, cut to 4 and padded. For example, version "1.2.3"
            // becomes "123" and then "123 ", so the full value is 16 characters.
            string subCertID = ClsString.SubStringB(ClsConstantDefine.STR_CERT_ID, 0, 12, false).PadRight(12, ' ');
            string appVer = ClsConfig.m_sAppVersion.Replace(".", "");
            p_cls_SendJson.SLU_CERT_ID = subCertID + ClsString.SubStringB(appVer, 0, 4, false).PadRight(4, ' ');     // 접근인증키

            // Runs after all the copies, so fields that were null in the request come out empty in
            // the response.
            p_cls_SendJson.NullToEmpty(p_cls_SendJson);
        }
        //********************************************************************************************
        // POS NET CANCEL
        private void PosNetCancel(ClsPayConnData p_cls_conn_data)
        {
            // The response starts as R109. Only a rejected EnterMain below changes the code inside
            // this method; after a cancel is sent, the code is whatever SendNetcVAN leaves.
            bool sendcancel = false;

            // 2022.08.03. 에러 코드 정리
            m_clsSendJson.SetResData("R109", ClsEnum.ENUM_RES_CODE.VCAT);

            // 2023.11.07. Conn Id 이전버전
            if (m_clsRecvJson.API_VER == "0")
            {
                // Legacy requests do not carry CONN_ID, so it is taken from the stored
                // connection-ID data of the last transaction.
                m_clsRecvJson.CONN_ID = p_cls_conn_data.m_sBTC_ConnID_Data[(int)ClsEnum.ENUM_SPEC_COUNTERPARTYID.CONNID];
            }
            m_clsSendJson.CONN_ID = m_clsRecvJson.CONN_ID;

            // Without a CONN_ID no cancel is attempted, and the R109 response is sent on a plain
            // reply.
            if (string.IsNullOrEmpty(m_clsRecvJson.CONN_ID) == false)
            {
                // The cancel is sent only if EnterMain accepts this CONN_ID. SendNetcVAN receives
                // the current request and response objects together with the connection data.
                if (p_cls_conn_data.EnterMain(m_clsRecvJson.CONN_ID, false, true))
                {
                    sendcancel = true;
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.POS_MAIN, string.Format("포스 직전취소 요청 CONNID=[{0}]", m_clsRecvJson.CONN_ID));
                    ClsBizVAN bizVAN = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
                    bizVAN.SendNetcVAN(p_cls_conn_data, m_clsRecvJson.CONN_ID, true);
                }
                else
                {
                    // 2022.08.03. 에러 코드 정리
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.POS_MAIN, string.Format("포스 직전취소 요청 불가 - 결제진행중 거래요청 CONNID=[{0}]", p_cls_conn_data.GetMainConnID()));
                    // EnterMain refused, which the log line reports as a payment already in
                    // progress, so the reply carries R108.
                    m_clsSendJson.SetResData("R108", ClsEnum.ENUM_RES_CODE.VCAT);
                }
            }
            else
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.POS_MAIN, string.Format("포스 직전취소 요청 CONN_ID 없음"));
            }

            // After a cancel was sent, the reply goes out with the connection data and the save
            // flag set. ExitMain pairs with the EnterMain call above.
            if (sendcancel)
            {
                ClientSendData(m_clsSendJson, p_cls_conn_data, true);
                App.g_clsPosConnData.ExitMain(m_clsRecvJson.CONN_ID);
            }
            else
            {
                ClientSendData(m_clsSendJson);
            }
        }

        //********************************************************************************************
        // POS 직전거래 요청
        private bool Find_Before_ResData(ClsPayConnData param_cls_conn_data)
        {
            // Waits for a transaction with the same CONN_ID to finish, then resends the stored
            // reply bytes for it. Returns false when nothing was found or the wait ran out, and
            // the caller then sends the R109 response.
            bool bsend = false;
            byte[] before_resdata = new byte[] { };

            // 전문수신시를 기다리며 최대 300초간 확인한다.
            try
            {
                // 2022.08.03. 에러 코드 정리
                m_clsSendJson.SetResData("R109", ClsEnum.ENUM_RES_CODE.VCAT);

                // Up to 300 one-second iterations, about five minutes. The loop stops as soon as
                // no transaction with this CONN_ID is in progress.
                for (int nt = 0; nt < 300; nt++)
                {
                    if (param_cls_conn_data.IsEnterMain() && param_cls_conn_data.GetMainConnID() == m_clsRecvJson.CONN_ID)
                    {
                        // Logs on iterations 0, 100 and 200, so a long wait leaves three log lines
                        // instead of three hundred.
                        if (nt % 100 == 0)
                        {
                            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, string.Format("재연결. 응답대기 CONN_ID [{0}]]", m_clsRecvJson.CONN_ID));
                        }
                    }
                    else
                    {
                        // 거래처리중이 아니면...
                        if (param_cls_conn_data.Get_ConnID_Data(ClsEnum.ENUM_CONNID_TYPE.BTS.ToString(), m_clsRecvJson.CONN_ID, out before_resdata))
                        {
                            bsend = true;
                        }
                        break;
                    }

                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.MAIN, ex.ToString());
            }

            ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, string.Format("직전거래 요청 [{0}][{1}] POS_VER[{2}] API_VER[{3}] CONN_ID[{4}]]", param_cls_conn_data.MAIN_CONN_TYPE, bsend ? "성공" : "실패", m_clsRecvJson.POS_VER, m_clsRecvJson.API_VER, m_clsRecvJson.CONN_ID));
            if (bsend)
            {
                // The stored bytes are sent exactly as they were saved, framing included, and
                // Client_SendByteData closes the connection.
                Client_SendByteData(before_resdata);
            }

            return bsend;
        }

        //********************************************************************************************
        // POS 처리
        private void ServicePosMain()
        {
            // PROC_CODE is matched against the enum descriptions. An unknown code maps to NONE and
            // takes the default branch as a new transaction.
            ClsEnum.ENUM_PROC_CD enumProcCode = ClsString.GetValueFromDescription(m_clsRecvJson.PROC_CODE, ClsEnum.ENUM_PROC_CD.NONE);
            switch (enumProcCode)
            {
                case ClsEnum.ENUM_PROC_CD.T02:      // 포스 직전취소 요청
                    PosNetCancel(App.g_clsPosConnData);
                    break;

                case ClsEnum.ENUM_PROC_CD.TTC:      // 원격 직전취소 요청
                    // A remote cancel broadcasts through the main window and closes the connection
                    // without a reply.
                    App.g_clsMainWindow.BrodcastCancel();
                    Client_Close();
                    break;

                case ClsEnum.ENUM_PROC_CD.TBS:      // 직전거래 요청
                    // A true return means the saved reply was already sent and the connection
                    // closed, so nothing more is sent here.
                    if (Find_Before_ResData(App.g_clsPosConnData)) return;
                    ClientSendData(m_clsSendJson);
                    break;

                default:

                    // Each flag is true when PROC_CODE is not listed in the matching enum, because
                    // a failed lookup returns NONE. Both flags are passed to EnterMain.
                    bool IsCheckBTC_None = ClsString.GetValueFromDescription(m_clsRecvJson.PROC_CODE, ClsEnum.ENUM_NOT_BTC_PROC_CD.NONE) == ClsEnum.ENUM_NOT_BTC_PROC_CD.NONE;
                    bool IsCheckBTC_None2 = ClsString.GetValueFromDescription(m_clsRecvJson.PROC_CODE, ClsEnum.ENUM_NOT_BTS_PROC_CD.NONE) == ClsEnum.ENUM_NOT_BTS_PROC_CD.NONE;
                    // When EnterMain accepts, the business object is built with this instance and
                    // nothing is sent or closed here. When it refuses, R108 is sent.
                    if (App.g_clsPosConnData.EnterMain(m_clsRecvJson.CONN_ID, IsCheckBTC_None, IsCheckBTC_None2))
                    {
                        // 2023.07.05. 거래종료를 MainWindow에서 하다보니 세부거래처리정보가 BizPos로 가는 시점이 늦어 원격취소시점 간헐적 빈번해져 Client소스에서 BizPos로 가는걸로 변경하고 BizPos에서는 끊김 체크만 수행
                        //        소스가 간결해져서 BizPos에서 Close도 가능하나. POS 결제취소 및 원격취소 빈번한 상황을 위해 Close는 MainWindow에서 처리
                        ClsBizMain bizMain = new ClsBizMain(this);
                    }
                    else
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.POS_MAIN, string.Format("결제진행중 거래요청 CONNID=[{0}]", App.g_clsPosConnData.GetMainConnID()));

                        // 2022.08.03. 에러 코드 정리
                        m_clsSendJson.SetResData("R108", ClsEnum.ENUM_RES_CODE.VCAT);
                        ClientSendData(m_clsSendJson);
                    }

                    break;
            }
        }

        //********************************************************************************************
        // CAT 처리
        private void ServiceCatMain()
        {
            // Same description lookup as the POS path, but against the CAT process codes.
            ClsEnum.ENUM_CAT_PROC_CD enumProcCode = ClsString.GetValueFromDescription(m_clsRecvJson.PROC_CODE, ClsEnum.ENUM_CAT_PROC_CD.NONE);
            switch (enumProcCode)
            {
                case ClsEnum.ENUM_CAT_PROC_CD.TTC:      // 포스 직전취소 요청
                                                        // 2021.04.30. 재시도 사용
                    if (App.g_clsSerial_Cat.SendTransCancel())
                    {
                        // A successful transaction cancel on the serial CAT device answers with
                        // the normal code. A failure answers with XX50 taken from the CAT code
                        // table.
                        m_clsSendJson.SetResData(ClsConstantDefine.FMT_ERROR_CODE_NORMAL, ClsEnum.ENUM_RES_CODE.VCAT);
                    }
                    else
                    {
                        // 2022.08.03. 에러 코드 정리
                        m_clsSendJson.SetResData("XX50", ClsEnum.ENUM_RES_CODE.CAT);
                    }
                    break;

                case ClsEnum.ENUM_CAT_PROC_CD.TBS:      // 직전거래 요청
                    // If no stored reply is found, the code falls through to the shared send below
                    // with the R109 set inside Find_Before_ResData.
                    if (Find_Before_ResData(App.g_clsCatConnData)) return;
                    break;

                default:
                    // Only the NOT_BTS check applies to CAT; the first EnterMain flag is always
                    // false here.
                    bool IsCheckBTC_None = ClsString.GetValueFromDescription(m_clsRecvJson.PROC_CODE, ClsEnum.ENUM_NOT_BTS_PROC_CD.NONE) == ClsEnum.ENUM_NOT_BTS_PROC_CD.NONE;
                    if (App.g_clsCatConnData.EnterMain(m_clsRecvJson.CONN_ID, false, IsCheckBTC_None))
                    {
                        // Returns so that the shared send below is skipped, leaving the reply to
                        // the business object that received this instance.
                        ClsBizCatMain bizMain = new ClsBizCatMain(this);
                        return;
                    }
                    else
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CAT_MAIN, string.Format("결제진행중 거래요청 CONNID=[{0}]", App.g_clsCatConnData.GetMainConnID()));

                        // 2022.08.03. 에러 코드 정리
                        m_clsSendJson.SetResData("R108", ClsEnum.ENUM_RES_CODE.VCAT);
                    }

                    break;
            }

            // Shared reply for the cancel result, a failed replay lookup and a refused EnterMain.
            ClientSendData(m_clsSendJson);
        }

        // 2024.05.21 SendData 용량 바이트개수만
        public void Client_SendByteData(byte[] param_c_data)
        {
            // Sends prebuilt bytes unchanged and closes the connection afterwards, even when the
            // send fails or throws.
            try
            {
                // An empty array sends nothing but still closes the connection.
                if (param_c_data.Length > 0)
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : \r\n{0}\r\n]", ClsString.GetEucKr(param_c_data, 0)));
                    if (m_sslStream == null)
                        m_Sock.Send(param_c_data, param_c_data.Length, SocketFlags.None);
                    else
                        m_sslStream.Write(param_c_data, 0, param_c_data.Length);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            Client_Close();
        }

        //********************************************************************************************
        // ClientSendEnvData
        public bool ClientSendEnvData(ClsEnvRecvJson p_cls_SendJson)
        {
            // Follows the same framing and sending steps as the REST branch of ClientSendData, for
            // the environment response type. It always closes the connection and returns whether
            // the write happened.
            bool bsend = false, bhttp = false, bws = false;
            int n_SendLen = 0;

            try
            {
                string resData = string.Empty;
                // Serialization fails only on an exception. In that case nothing is sent and the
                // failure log below reports it.
                if (SerializerEnvSendJson(p_cls_SendJson, ref resData))
                {
                    Array.Clear(m_cSendBuff, 0, m_cSendBuff.Length);

                    // WebSocket replies are wrapped by the frame builder, which replaces
                    // m_cSendBuff and returns the frame length.
                    if (m_clsRecvJson.CONN_TCP_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.WS))
                    {
                        bws = true;
                        n_SendLen = ClsClientWS.Make(ClsString.GetUTF8B(resData), 1, out m_cSendBuff);
                    }
                    else if (m_clsRecvJson.CONN_TCP_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.HTTP))
                    {
                        bhttp = true;
                        // HTTP replies are built from the callback name and the JSON, then UTF-8
                        // encoded into a new m_cSendBuff.
                        m_cSendBuff = ClsString.GetUTF8B(ClsClientHTTP.Make(m_clsRecvJson.CALLBACK_NM, resData));
                        n_SendLen = m_cSendBuff.Length;
                    }
                    else
                    {
                        // Plain TCP replies are a five-digit zero-padded byte count followed by
                        // the EUC-KR body. For example, a 123-byte body is sent as "00123" plus
                        // the body, which makes n_SendLen 128. The body has to fit in the
                        // 8193-byte buffer after the prefix.
                        byte[] szBuff = ClsString.GetEucKrB(resData);
                        string strSize = string.Format("{0,5:D5}", szBuff.Length);

                        Buffer.BlockCopy(Encoding.Default.GetBytes(strSize), 0, m_cSendBuff, 0, 5);
                        Buffer.BlockCopy(szBuff, 0, m_cSendBuff, 5, szBuff.Length);

                        n_SendLen = szBuff.Length + 5;
                    }
                    // 소켓 재교출력&전문전송
                    if (m_sslStream == null)
                    {
                        // Passing bws makes the check consume and inspect any pending WebSocket
                        // data, so a pending close frame cancels the send.
                        if (Client_IsConnected(bws))
                        {
                            int n_SendRet = m_Sock.Send(m_cSendBuff, n_SendLen, SocketFlags.None);
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : Socket Send  Ret:[{0}]", n_SendRet));

                            if (n_SendRet > 0) bsend = true;
                        }
                    }
                    else
                    {
                        if (Client_IsConnected(bws))
                        {
                            m_sslStream.Write(m_cSendBuff, 0, n_SendLen);
                            // Write does not return a count, so a positive length is taken as
                            // success.
                            if (n_SendLen > 0) bsend = true;

                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : SSL Send  Len:[{0}]", n_SendLen));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString());
            }

            // A failed send is only logged here; the connection is closed in either case.
            if (bsend == false)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN,
                            string.Format("POS<-VCAT : 응답전문 전송 실패 - HTTP[{0}] WebSocket[{1}] API_VER[{2}]",
                            bhttp ? "Y" : "N", bws ? "Y" : "N",
                            m_clsRecvJson.API_VER));
            }
            Client_Close();
            return bsend;
        }
        
        //********************************************************************************************
        // ClientSendData
        public bool ClientSendData(ClsSendJson p_cls_SendJson, ClsPayConnData p_cls_conn_data = null, bool param_b_SaveBTS = false)
        {
            // bhttp and bws record which framing was chosen. After a failed send they decide
            // whether the approved transaction gets cancelled.
            bool bsend = false, bhttp = false, bws= false;
            int n_SendLen = 0;
            // SplitResMsg runs before any framing, so both the legacy and REST formats get the
            // processed message fields.
            p_cls_SendJson.SplitResMsg();

            try
            {
                // 2022.11.16. VCAT2.0 시점~ TAX_NO로 BTC 응답 저장하므로 버전 선확인후 처리시 바로보내진다.
                if(m_clsRecvJson.API_VER == "0")
                {
                    // 2022.11.01. 구버전이거나 REGISTER>CREATEKEY 개발일때
                    n_SendLen = ClsBizDConv.MakeSpec(m_clsRecvJson, p_cls_SendJson, out m_cSendBuff);

                    // EmptyToNull runs before SendJsonToPrintLog, so the log leaves out empty
                    // fields just as a REST reply would.
                    p_cls_SendJson.EmptyToNull(p_cls_SendJson);         // 2022.05.19. BizPos모듈의 SendJson 데이터생성확인용도로 추가
                    SendJsonToPrintLog();

                    //2022.11.11. 소켓확인 검토
                    if (Client_IsConnected())
                    {
                        // Starts at n_SendLen so the TLS path, where Write returns nothing, counts
                        // as sent when the length is positive.
                        int n_SendRet = n_SendLen;
                        if (m_sslStream == null)
                            n_SendRet = m_Sock.Send(m_cSendBuff, n_SendLen, SocketFlags.None);
                        else
                            m_sslStream.Write(m_cSendBuff, 0, n_SendLen);
                        ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : Socket Send  Ret:[{0}][{1}]", n_SendRet, ClsString.GetEucKr(m_cSendBuff, 0)));

                        if (n_SendRet > 0) bsend = true;
                    }
                }
                else
                {
                    // RestAPI일때.
                    string resData = string.Empty;
                    // Serializing also applies the T03 log masking; a false result skips the send.
                    if (SerializerSendJson(p_cls_SendJson, ref resData))
                    {
                        Array.Clear(m_cSendBuff, 0, m_cSendBuff.Length);

                        // The framing choices are the same as in ClientSendEnvData: a WebSocket
                        // frame, an HTTP response, or a five-digit length prefix for plain TCP.
                        if (m_clsRecvJson.CONN_TCP_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.WS))
                        {
                            bws = true;
                            n_SendLen = ClsClientWS.Make(ClsString.GetUTF8B(resData), 1, out m_cSendBuff);
                        }
                        else if (m_clsRecvJson.CONN_TCP_TYPE == ClsString.ToEDesc(ClsEnum.ENUM_TCP_TYPE.HTTP))
                        {
                            bhttp = true;
                            m_cSendBuff = ClsString.GetUTF8B(ClsClientHTTP.Make(m_clsRecvJson.CALLBACK_NM, resData));
                            n_SendLen = m_cSendBuff.Length;
                        }
                        else
                        {
                            byte[] szBuff = ClsString.GetEucKrB(resData);
                            string strSize = string.Format("{0,5:D5}", szBuff.Length);

                            Buffer.BlockCopy(Encoding.Default.GetBytes(strSize), 0, m_cSendBuff, 0, 5);
                            Buffer.BlockCopy(szBuff, 0, m_cSendBuff, 5, szBuff.Length);

                            n_SendLen = szBuff.Length + 5;
                        }
                        // 소켓 재교출력&전문전송
                        if (m_sslStream == null)
                        {
                            if (Client_IsConnected(bws))
                            {
                                // The raw socket returns a byte count, and any positive count is
                                // taken as success.
                                int n_SendRet = m_Sock.Send(m_cSendBuff, n_SendLen, SocketFlags.None);
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : Socket Send  Ret:[{0}]", n_SendRet));

                                if (n_SendRet > 0) bsend = true;
                            }
                        }
                        else
                        {
                            if (Client_IsConnected(bws))
                            {
                                m_sslStream.Write(m_cSendBuff, 0, n_SendLen);
                                if (n_SendLen > 0) bsend = true;

                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : SSL Send  Len:[{0}]", n_SendLen));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString());
            }

            // The log records the framing, the connection type, whether saving was requested, the
            // API version and the main connection ID, to help trace a failed send.
            if (bsend == false)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN,
                            string.Format("POS<-VCAT : 응답전문 전송 실패 - HTTP[{0}] WebSocket[{1}] 타입[{2}] 거래저장[{3}] API_VER[{4}] CONN_ID[{5}]",
                            bhttp ? "Y" : "N", bws ? "Y" : "N",
                            p_cls_conn_data != null ? p_cls_conn_data.MAIN_CONN_TYPE : "",
                            param_b_SaveBTS ? "Y" : "N",
                            m_clsRecvJson.API_VER,
                            p_cls_conn_data != null ? p_cls_conn_data.GetMainConnID() : ""));
            }

            try
            {
                // After a failed send over HTTP, WebSocket, or the legacy format, a POS-type
                // transaction is cancelled through ClsBizVAN. A REST reply over plain TCP, for
                // example bhttp and bws false with API_VER "1", triggers no cancel.
                if (bsend == false)
                {
                    // 2023.10.16. 전송 실패시 POS 승인거래 취소
                    if ((bhttp || bws) || m_clsRecvJson.API_VER == "0")
                    {
                        if (p_cls_conn_data != null && p_cls_conn_data.MAIN_CONN_TYPE == ClsEnum.ENUM_CONNID_TYPE.POS.ToString())
                        {
                            ClsBizVAN bizVAN = new ClsBizVAN(null, null);
                            bizVAN.SendNetcVAN(p_cls_conn_data, p_cls_conn_data.GetMainConnID(), false);    // 승인거래 취소
                        }
                    }
                }

                // 2023.09.26. BTS 저장. - CONN_ID 저장후 직전거래 전문전송실패시에는 저장하지 않는다.
                if (param_b_SaveBTS && (bhttp || bws) == false && m_clsRecvJson.API_VER != "0" && p_cls_conn_data != null)
                {
                    // Saved only when requested, for non-legacy plain-TCP replies with connection
                    // data. The bytes saved are the framed reply, length prefix included, which
                    // Find_Before_ResData later resends unchanged.
                    p_cls_conn_data.Save_ConnID_Data(ClsEnum.ENUM_CONNID_TYPE.BTS.ToString(), n_SendLen, m_cSendBuff);
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString());
            }

            // Every path closes here, after the cancel and save steps, because Client_Close wipes
            // m_cSendBuff, which the save above reads.
            Client_Close();
            return bsend;
        }

        //********************************************************************************************
        // Json을 로그파일로 출력
        public void RecvJsonToPrintLog()
        {
            try
            {
                string jsonString = JsonSerializer.Serialize(m_clsRecvJson, new JsonSerializerOptions() { WriteIndented = true, IgnoreNullValues = true });
                jsonString = Regex.Unescape(jsonString);

                // The log body is prefixed with its byte size padded to five digits, in the same
                // layout as the length-prefixed TCP messages.
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS->VCAT : \r\n{0}{1}\r\n]", ClsString.GetByteSize(jsonString).ToString().PadLeft(5, '0'), jsonString));
            }
            catch(Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        public void SendJsonToPrintLog()
        {
            try
            {
                // Same logging format as RecvJsonToPrintLog, applied to m_clsSendJson.
                string jsonString = JsonSerializer.Serialize(m_clsSendJson, new JsonSerializerOptions() { WriteIndented = true, IgnoreNullValues = true });
                jsonString = Regex.Unescape(jsonString);

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : \r\n{0}{1}\r\n]", ClsString.GetByteSize(jsonString).ToString().PadLeft(5, '0'), jsonString));
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString());
            }
        }

        //********************************************************************************************
        // 2023.09.07. 받는 데이터 Json형태로 수신하기. UTF8 받아서 OS UTF16 or 8 저장후 처리한다.
        public bool DeserializeRecvJson(string param_s_JsonData)
        {
            // Returns true when m_clsRecvJson is non-null afterwards. A JSON null literal yields
            // null, which makes the NullToEmpty call throw, so the catch logs it and false is
            // returned.
            try
            {
                // The received text is parsed with default options, so property names must match
                // the class exactly.
                m_clsRecvJson = JsonSerializer.Deserialize<ClsRecvJson>(param_s_JsonData, null);
                string jsonString = JsonSerializer.Serialize(m_clsRecvJson, new JsonSerializerOptions() { WriteIndented = true, IgnoreNullValues = true });
                jsonString = Regex.Unescape(jsonString);

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS->VCAT : \r\n{0}{1}\r\n]", ClsString.GetByteSize(jsonString).ToString().PadLeft(5, '0'), jsonString));

                // TP로 받을 시, info이 블록에 대한 문제로 NULL로 받는 경우도 있어 Empty처리 필드기준.(INIT 처리로 재정)
                m_clsRecvJson.NullToEmpty(m_clsRecvJson);
                m_clsRecvJson.PrintTrLog(m_clsRecvJson);

            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            if (m_clsRecvJson != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when parsing throws, and ServiceEnvMain turns that into the parse-error
        /// response.
        /// </summary>
        public ClsEnvRecvJson DeserializeEnvRecvJson(string param_s_JsonData)
        {
            ClsEnvRecvJson envRecvData = null;
            try
            {
                envRecvData = JsonSerializer.Deserialize<ClsEnvRecvJson>(param_s_JsonData, null);

                string jsonString = JsonSerializer.Serialize(envRecvData, new JsonSerializerOptions() { WriteIndented = true, IgnoreNullValues = true });
                jsonString = Regex.Unescape(jsonString);

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS->VCAT : \r\n{0}{1}\r\n]", ClsString.GetByteSize(jsonString).ToString().PadLeft(5, '0'), jsonString));
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return envRecvData;
        }

        public bool SerializerEnvSendJson(ClsEnvRecvJson p_cls_SendJson, ref string out_s_data)
        {
            try
            {
                // Uses the same indented, null-skipping, unescaped form as the response sent on
                // the wire, and logs it with a five-digit size prefix.
                out_s_data = JsonSerializer.Serialize(p_cls_SendJson, new JsonSerializerOptions() { WriteIndented = true, IgnoreNullValues = true });
                out_s_data = Regex.Unescape(out_s_data);
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : \r\n{0}{1}\r\n]", ClsString.GetByteSize(out_s_data).ToString().PadLeft(5, '0'), out_s_data));
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
                return false;
            }

            return true;
        }

        public bool SerializerSendJson(ClsSendJson p_cls_SendJson, ref string out_s_data)
        {
            try
            {
                // Empty strings become null so that IgnoreNullValues leaves those fields out of
                // the JSON.
                p_cls_SendJson.EmptyToNull(p_cls_SendJson);         // 2023.08.28. 빈값처리

                // The reply text is produced here, before any masking, so the client receives the
                // real field values.
                out_s_data = JsonSerializer.Serialize(p_cls_SendJson, new JsonSerializerOptions() { WriteIndented = true, IgnoreNullValues = true });
                out_s_data = Regex.Unescape(out_s_data);

                // 2022.10.24. 금결원 인증결과 수신시 마스킹 처리
                if (p_cls_SendJson.PROC_CODE == ClsString.ToEDesc(ClsEnum.ENUM_PROC_CD.T03))
                {
                    // For T03 responses, PIN_DATA keeps its first six positions and the rest is
                    // replaced with asterisks. For example, "1234567890" becomes "123456****".
                    // This changes the object after out_s_data was built, so only the logged copy
                    // is masked.
                    if(!string.IsNullOrEmpty(p_cls_SendJson.PIN_DATA))
                    {
                        p_cls_SendJson.PIN_DATA = ClsString.SubStringB(p_cls_SendJson.PIN_DATA, 0, 6, false).PadRight(p_cls_SendJson.PIN_DATA.Length, '*');
                    }
                    string maskingMsg = JsonSerializer.Serialize(p_cls_SendJson, new JsonSerializerOptions() { WriteIndented = true, IgnoreNullValues = true });
                    maskingMsg = Regex.Unescape(maskingMsg);

                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : \r\n{0}{1}\r\n]", ClsString.GetByteSize(maskingMsg).ToString().PadLeft(5, '0'), maskingMsg));
                }
                else
                {
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("POS<-VCAT : \r\n{0}{1}\r\n]", ClsString.GetByteSize(out_s_data).ToString().PadLeft(5, '0'), out_s_data));
                }

                // PrintTrLog sees the object after masking, so a masked PIN_DATA stays masked
                // there too.
                p_cls_SendJson.PrintTrLog(p_cls_SendJson);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
                return false;
            }

            return true;
        }

        //********************************************************************************************
        // 수신 전문이 DMON 인경우
        private string GetDMONRecvData(byte[] param_c_data, int param_n_len)
        {
            // Accepts a legacy message starting with STX (0x02) once either an ETX (0x03) has
            // arrived or the declared length has been reached. Otherwise it returns an empty
            // string, and the caller reads more bytes.
            bool b_HaveETX = false;

            try
            {
                // ETX(0x03)가 있는지 확인
                for (int i = param_n_len - 1; i > 0; i--)
                {
                    if (param_c_data[i] == 0x03)
                    {
                        b_HaveETX = true;
                        break;
                    }
                }

                if (param_c_data[0] == 0x02)
                {
                    if (b_HaveETX == true)
                    {
                        return ClsString.GetEucKr(param_c_data, 0, param_n_len);
                    }
                    else if (param_n_len >= 67)     // 전문 75 => 0140107 ~ 3001 까지
                    {
                        // Without an ETX, bytes 1 to 4 hold the length, and 5 is added for the
                        // frame. For example, "0070" gives 75, which is accepted once at least 74
                        // bytes have arrived.
                        int n_len = ClsString.NvlToInt32(ClsString.GetEucKr(param_c_data, 1, 4)) + 5;
                        if (n_len <= param_n_len + 1)
                        {
                            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.MAIN, string.Format("ETX는 없지만 수용 : [{0}] <= [{1}]", n_len, param_n_len + 1));
                            return ClsString.GetEucKr(param_c_data, 0, param_n_len);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return "";
        }

        //********************************************************************************************
        // 수신 전문이 헬쓰체크인경우
        private bool CheckHeartBeat(byte[] param_c_data, int param_n_len)
        {
            try
            {
                // The whole accumulated buffer is decoded, and only a buffer starting with the
                // heartbeat text matches.
                if (ClsString.GetEucKr(param_c_data, 0, param_n_len).StartsWith("VCAT_HEART_BEAT"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return false;
        }

        //********************************************************************************************
        // 수신 전문이 TCP 인경우
        private string GetTCPRecvData(byte[] param_c_data, int param_n_len)
        {
            try
            {
                string sdata = ClsString.GetEucKr(param_c_data, 0, param_n_len);
                // Requires at least five bytes, no SECU_DATA=[ marker, and no leading STX, so
                // legacy and marked messages fall through to the other parsers.
                if (param_n_len >= 5 && sdata.IndexOf("SECU_DATA=[") < 0 && param_c_data[0] != 0x02)
                {
                    int nLen = ClsString.NvlToInt32(ClsString.SubStringB(sdata, 0, 5, false));
                    // For example, prefix "00012" with 17 bytes received returns everything after
                    // the prefix, while 15 bytes returns "" so that more is read. Bytes beyond the
                    // declared length are returned too.
                    if (nLen > 0 && param_n_len >= nLen + 5)
                    {
                        return ClsString.SubStringB(sdata, 5, param_n_len - 5, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }
            return "";
        }
    }
}
