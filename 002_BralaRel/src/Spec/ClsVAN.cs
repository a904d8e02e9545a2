/*
 * Sends one request frame to the VAN server over TCP, then reads and checks its reply, using the
 * frame building and parsing inherited from ClsVANSpec. VANTrans drives the exchange: it builds or
 * takes the frame, connects to the DNS or IP endpoint with the other as fallback, and waits for a
 * double ENQ. It then writes the frame, waits for STX with NAK-driven resends, reads the
 * length-prefixed reply and checks its STX, ETX and LRC. Finally it decrypts if needed, parses,
 * sends ACK+EOT and waits for EOT. Frames whose msg_code contains KP1 are wrapped by Encrypt,
 * which replaces everything after the 107-byte header with an RSA-wrapped key and SEED128
 * ciphertext; Decrypt reverses that on qualifying replies.
 */
using System;
using System.Net.Sockets;
using System.Text;

using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;

namespace BralaRel.Spec
{
    public class ClsVAN : ClsVANSpec
    {
        /// <summary>
        /// IV used by both Encrypt and Decrypt, turned into bytes with Encoding.Default.
        /// </summary>
        private const string SEED128_ENC_IV = "7185B829E05F381C";

        private int m_nVAN_PORT = 0;
        /// <summary>
        /// Only a log label: VCAT for frames this class builds, NETC for frames handed to VANTrans.
        /// </summary>
        private string m_strTag = "VCAT";
        private string m_sVAN_DNS = string.Empty;
        private string m_sVAN_IP = string.Empty;


        public ClsVAN(string param_s_spec = "", string param_s_conn_str = "")
        {
            Init(param_s_spec, param_s_conn_str);
        }

        public void Init(string param_s_spec = "", string param_s_conn_str = "")
        {
            // The DNS name, IP address and port come from the connection string; VANTrans reads
            // all three.
            ClsDefine.GetVANConn(param_s_conn_str, out m_sVAN_DNS, out m_sVAN_IP, out m_nVAN_PORT);

            NewSpec(param_s_spec);
        }

        #region 전문생성

        /// <summary>
        /// Passes MakeSpec's or Encrypt's zero or negative codes through; otherwise returns the
        /// frame length. Both builders hand back 8193-byte buffers, so only the first nRet bytes of
        /// send_data are the frame.
        /// </summary>
        public int MakeEncSpec(out byte[] send_data)
        {
            int nRet = 0;
            send_data = new byte[] { };

            try
            {
                byte[] cPlainData;
                nRet = MakeSpec(out cPlainData);
                if (nRet <= 0)
                {
                    return nRet;
                }

                // 핵폰 
                if (GetSendData("msg_code").IndexOf("KP1") >= 0)
                {
                    nRet = Encrypt(cPlainData, out send_data);
                    if (nRet <= 0)
                    {
                        return nRet;
                    }
                }
                // 가상앱카드 
                else
                {
                    send_data = cPlainData;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
            }

            return nRet;
        }

        #endregion


        #region 전문 송수신 처리
        /// <summary>
        /// Returns 1 after a full exchange, -99 when the reply was parsed and acknowledged but the
        /// closing EOT did not arrive, and 0 for every other failure including exceptions.
        /// nReadTimeOut is the number of seconds to wait for the reply's STX. A given cNetcData is
        /// sent whole, so its array must hold exactly one frame.
        /// </summary>
        public int VANTrans(int nReadTimeOut = 15, byte[] cNetcData = null)
        {
            int nRet = 0;
            int nLen = 0;
            int nTotLen = 0;
            int nRem = 0;
            int nSendLen = 0;
            byte[] send_data;
            TcpClient client = null;
            NetworkStream stream = null;

            try
            {
                // 밴 네트워크 구성
                if (cNetcData == null)
                {
                    m_strTag = "VCAT";
                    // 전송 데이터 생성
                    nRet = MakeEncSpec(out send_data);
                    if (nRet <= 0)
                    {
                        return 0;//사용자에게 오류로 보여줄필요없으니 0으로 리턴한다.
                    }
                }
                else // 상용화 네트워크 구성
                {
                    m_strTag = "NETC";
                    send_data = cNetcData;
                    nRet = send_data.Length;
                }

                // Log
                PrintSendData(Log_RolesT.VAN, true);

                // 밴 접속
                string strVanConnOne = m_sVAN_DNS;
                string strVanConnTwo = m_sVAN_IP;
                // The DNS name goes first unless the DNS flag is off; then the IP address leads
                // and the name becomes the fallback.
                if (!ClsString.NvlToBool(ClsConfig.m_sDnsConn_YN))
                {
                    strVanConnOne = m_sVAN_IP;
                    strVanConnTwo = m_sVAN_DNS;
                }

                client = new TcpClient();
                bool bConn = ClsFunc.ConnetTimeout(client, strVanConnOne, m_nVAN_PORT, 3);
                if (!bConn || !client.Connected)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("접속실패로 재전송 시도 [{0}] -> [{1}]", strVanConnOne, strVanConnTwo));
                    // The second endpoint gets a fresh TcpClient with the same port and timeout
                    // argument.
                    client = new TcpClient();
                    bConn = ClsFunc.ConnetTimeout(client, strVanConnTwo, m_nVAN_PORT, 3);
                }
                if (!bConn || !client.Connected)
                {
                    ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, string.Format("VAN 서버 접속실패[{0}][{1}][{2}]", m_sVAN_DNS, m_sVAN_IP, m_nVAN_PORT));
                    return 0;//사용자에게 오류로 보여줄필요없으니 0으로 리턴한다.
                }

                // Nothing is written until Read_ENQorEOT sees the server's double ENQ; without it
                // the frame is never sent and 0 is returned.
                stream = client.GetStream();

                // 데이터 쓰기전 수신값 초기화
                if (Read_ENQorEOT(stream, (byte)PROTOCOLS.ENQ) == false)
                {
                    return 0;
                }

                stream.WriteTimeout = 3000;
                stream.Write(send_data, 0, nRet);
                // Frames over 107 bytes are logged only up to byte 107, the size of the header
                // Encrypt leaves in the clear.
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, string.Format("{0}->VAN : 전문전송 성공 LEN[{1}] DATA[{2}...] DNS[{3}] PORT[{4}]", m_strTag, nRet, nRet > 107 ? ClsString.SubStringB(ClsString.GetEucKr(send_data, 0, 0), 0, 107) : ClsString.GetEucKr(send_data, 0, 0), m_sVAN_DNS, m_nVAN_PORT));



                bool bReadACK = false;
                byte[] b_recv_data = new byte[8193];
                // At most two reply attempts are made. The second first sends NAK and waits only 3
                // seconds for STX. The loop stops at the first frame that passes the length,
                // STX/ETX and LRC checks.
                for (int i = 0; i < 2; i++)
                {
                    if (i > 0)
                    {
                        nReadTimeOut = 3; // 재전문수신 제한시간 3초
                        SendNAK(stream);
                    }

                    // 수신값 초기화
                    ClsFunc.ClearMemory(b_recv_data, b_recv_data.Length);

                    if (Read_STX(stream, nReadTimeOut, send_data, nRet) == true)
                    {
                        nTotLen = 1;
                        // Read_STX consumes the STX, so it is put back at index 0 to keep the
                        // offsets that the checks and ParseSpec rely on.
                        b_recv_data[0] = (byte)PROTOCOLS.STX;
                        stream.ReadTimeout = 3000;
                        // The header is 15 bytes. A single Read may return fewer than the 14 asked
                        // for; nTotLen then stays below 15, nRem is not set from this header, and
                        // the length check below rejects the frame.
                        nTotLen += stream.Read(b_recv_data, 1, 14);
                        if (nTotLen >= 15)
                        {
                            // Bytes 11-14 hold the body length as four decimal digits; 2 is added
                            // for ETX and LRC. Example: 0200 gives nLen 202 and nRem 15 + 202 =
                            // 217, a frame with ETX at index 215 and LRC at 216.
                            nLen = Convert.ToInt32(System.Text.Encoding.Default.GetString(b_recv_data, 11, 4)) + 2;//전문길이
                            nRem = nTotLen + nLen;
                            while (nTotLen < nRem)
                            {
                                // Requests only the bytes still missing, so the read stops at the
                                // frame's end. A zero read ends the loop and the length check then
                                // fails; a read timeout throws to the catch.
                                nSendLen = stream.Read(b_recv_data, nTotLen, nLen);

                                if (nSendLen <= 0)
                                {
                                    break;
                                }

                                nTotLen += nSendLen;
                                nLen -= nSendLen;
                            }
                        }

                        if (nTotLen <= 0 || nTotLen != nRem)
                        {
                            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("{0}<-VAN : 전문수신 실패 LEN[{1}] TOTLEN[{2}]", m_strTag, nTotLen, nRem));
                        }
                        else if (b_recv_data[0] != (byte)PROTOCOLS.STX || b_recv_data[nTotLen - 2] != (byte)PROTOCOLS.ETX)
                        {
                            ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("{0}<-VAN : 전문체크 실패 STX[{1}] ETX[{2}]", m_strTag, (char)b_recv_data[0], (char)b_recv_data[nTotLen - 2]));
                        }
                        else
                        {
                            // CalcLrc gets the full received length, the same way MakeSpec calls
                            // it when filling the LRC slot.
                            byte bCheckLrc = CalcLrc(b_recv_data, nTotLen);
                            if (b_recv_data[nTotLen - 1] != bCheckLrc)
                            {
                                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("{0}<-VAN : 전문체크 실패 LRC[{1}] CHECK_LRC[{2}]", m_strTag, (char)b_recv_data[nTotLen - 1], (char)bCheckLrc));
                            }
                            else
                            {
                                bReadACK = true;
                                break;
                            }
                        }
                    }
                }

                // Zeroed whether or not a reply arrived; when cNetcData was given, this clears the
                // caller's own array.
                ClsFunc.ClearMemory(send_data, send_data.Length);

                if (!bReadACK)
                {
                    return 0;
                }

                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, string.Format("{0}<-VAN : 전문수신 성공 LEN[{1}] DATA[{2}...]", m_strTag, nTotLen, nTotLen > 107 ? ClsString.SubStringB(ClsString.GetEucKr(b_recv_data, 0, 0), 0, 107) : ClsString.GetEucKr(b_recv_data, 0, 0)));
                // Decryption applies only when bytes 6-9 of the reply contain KP1 and the spec
                // code recorded for this request is PAY. Any other reply is parsed as received.
                if (ClsString.GetEucKr(b_recv_data, 6, 4).IndexOf("KP1") < 0 || GetSendData(MetaData.IN_ID.strSpecCode.ToString()) != "PAY") //핵폰
                {
                    ParseSpec(b_recv_data);
                }
                else //가상앱카드
                {
                    b_recv_data = Decrypt(b_recv_data);
                    // Decrypt returns an all-zero buffer on any failed step, so a missing STX here
                    // is how that failure shows.
                    if (b_recv_data[0] != (byte)PROTOCOLS.STX)
                    {
                        ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("{0}<-VAN : 전문복호화 실패", m_strTag));
                        return 0;
                    }
                    ParseSpec(b_recv_data);
                }



                // Log
                PrintRecvData(Log_RolesT.VAN);

                // ACK, EOT 보내기
                SendACKEOT(stream);

                // By this point the reply is parsed; a missing closing EOT returns -99, distinct
                // from the 0 of earlier failures.
                if (Read_ENQorEOT(stream, (byte)PROTOCOLS.EOT) == false)
                {
                    return -99;
                }

                ClsFunc.ClearMemory(b_recv_data, b_recv_data.Length);
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
                return 0; //사용자에게 오류로 보여줄필요없으니 0으로 리턴한다.
            }
            finally
            {
                // Runs on every return path, including the early returns of 0 after a connection
                // was made.
                if (stream != null)
                    stream.Close();
                if (client != null)
                    client.Close();
            }

            return 1;
        }

        /// <summary>
        /// ENQ or EOT
        /// </summary>
        /// <param name="p_cls_stream"></param>
        /// <param name="param_c_protocol">0x05 (ENQ),  0x04 (EOT)</param>
        /// <returns></returns>
        private bool Read_ENQorEOT(NetworkStream p_cls_stream, byte param_c_protocol)
        {
            NetworkStream stream = p_cls_stream;
            int nRet = 0;
            int nLoop = 0;
            // 21-byte window, zeroed before each of the up to two reads so bytes from an earlier
            // read cannot match.
            byte[] cTmpData = new byte[21];

            // ENQ waits up to 5 seconds per read and EOT up to 3; a timeout throws and the catch
            // returns false.
            if (param_c_protocol == (byte)PROTOCOLS.ENQ)
            {
                stream.ReadTimeout = 5000;
            }
            else 
            {
                stream.ReadTimeout = 3000;
            }

            

            try
            {
                for (nLoop = 0; nLoop < 2; nLoop++)
                {
                    ClsFunc.ClearMemory(cTmpData, cTmpData.Length);
                    nRet = stream.Read(cTmpData, 0, cTmpData.Length);
                    if (nRet > 0)
                    {
                        // ENQ needs two adjacent ENQ bytes at some index pair from 0-1 to 18-19;
                        // EOT needs one EOT at any index from 0 to 18. Example: a read of 05 05
                        // matches at k = 1, but a lone 05 followed by zeros does not.
                        for (int k = 1; k < cTmpData.Length - 1; k++)
                        {
                            if ((param_c_protocol == (byte)PROTOCOLS.ENQ && (cTmpData[k] == param_c_protocol) && (cTmpData[k - 1] == param_c_protocol))
                                || (param_c_protocol == (byte)PROTOCOLS.EOT && ( cTmpData[k - 1] == param_c_protocol)))
                            {
                                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, string.Format("{0}<-VAN : {1} 수신성공[{2}]", m_strTag, param_c_protocol == (byte)PROTOCOLS.ENQ ? "ENQ" : "EOT", ClsString.ByteArrayToHexString(cTmpData).TrimEnd('0')));
                                stream.Flush(); // 데이터 쓰기전 수신값 초기화
                                return true;
                            }
                        }
                    }
                }

                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("{0}<-VAN : {1} 수신실패[{2}]", m_strTag, param_c_protocol == (byte)PROTOCOLS.ENQ ? "ENQ" : "EOT", ClsString.ByteArrayToHexString(cTmpData)));
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
            }

            return false;
        }

        private bool Read_STX(NetworkStream p_cls_stream, int param_n_timeout, byte[] param_c_send_data, int param_n_send_len)
        {
            NetworkStream stream = p_cls_stream;
            // Only the first byte waits the full timeout; each later byte gets 500 ms, and at most
            // 107 bytes are scanned for STX.
            stream.ReadTimeout = (param_n_timeout * 1000);

            bool bReadNAK = false;
            byte[] cTmpData = new byte[1];

            try
            {
                int k;
                for (k = 0; k < 107; k++)
                {
                    if (stream.Read(cTmpData, 0, 1) <= 0)
                    {
                        break;
                    }

                    stream.ReadTimeout = 500;

                    if (cTmpData[0] == (byte)PROTOCOLS.STX)
                    {
                        return true;
                    }

                    // On NAK the whole frame is written again and the scan restarts once for STX;
                    // in that second scan a further NAK is just another skipped byte.
                    if (cTmpData[0] == (byte)PROTOCOLS.NAK)
                    {
                        bReadNAK = true;
                        break;
                    }
                }

                if (bReadNAK)
                {
                    stream.Flush();
                    stream.Write(param_c_send_data, 0, param_n_send_len);
                    ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, string.Format("{0}<-VAN : NAK 전문수신 (전문재전송)", m_strTag));

                    stream.ReadTimeout = (param_n_timeout * 1000);
                    for (k = 0; k < 107; k++)
                    {
                        if (stream.Read(cTmpData, 0, 1) <= 0)
                        {
                            break;
                        }

                        stream.ReadTimeout = 500;

                        if (cTmpData[0] == (byte)PROTOCOLS.STX)
                        {
                            return true;
                        }
                    }
                }

                ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.VAN, string.Format("{0}<-VAN : STX 수신실패", m_strTag));
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// NAK 보내기  
        /// </summary>
        private bool SendNAK(NetworkStream p_cls_stream)
        {
            NetworkStream stream = p_cls_stream;
            byte[] cTmpData = new byte[1];
            cTmpData[0] = (byte)PROTOCOLS.NAK;

            try
            {
                stream.Write(cTmpData, 0, 1);
                stream.Flush();  // 전송용량 버퍼 비우기  Clearing buffer 
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, string.Format("{0}->VAN : NAK 송신성공", m_strTag));
                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// ACK 보내기
        /// </summary>
        private bool SendACKEOT(NetworkStream p_cls_stream)
        {
            NetworkStream stream = p_cls_stream;
            // ACK and EOT go out in one write. VANTrans ignores this method's result and next
            // waits for the server's own EOT.
            byte[] cTmpData = new byte[2];
            cTmpData[0] = (byte)PROTOCOLS.ACK;
            cTmpData[1] = (byte)PROTOCOLS.EOT;

            try
            {
                stream.Write(cTmpData, 0, 2);
                stream.Flush();
                ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.VAN, string.Format("{0}->VAN : ACK+EOT 송신성공", m_strTag));
                return true;
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.VAN, ex.ToString());
            }
            return false;
        }

        #endregion


        #region 핵폰제조사

        public int Encrypt(byte[] param_c_data, out byte[] out_c_data)
        {
            int nRet = 0;
            // Returns the rebuilt frame's length, or the non-positive code of RSA_Public or
            // SEED128. out_c_data is an 8193-byte buffer, of which only that many bytes count.
            out_c_data = new byte[8193];

            byte[] cKey = new byte[17];
            byte[] cEncKey = new byte[] { };
            byte[] cInput = new byte[] { };
            byte[] cOut = new byte[] { };

            // 1. Random Key(16byte) 생성
            cKey = ClsCrypto.GenerateKey16();

            // 2. Random Key 암호화
            int nKeyLen = ClsCrypto.RSA_Public(true
                                            , ClsCrypto.m_sVAN_RSA_PUB_KEY
                                            , cKey
                                            , 16, out cEncKey);
            if (nKeyLen <= 0)
            {
                return nKeyLen;
            }

            // 3. String 길이 16변환
            string sRsaLen = Convert.ToBase64String(cEncKey);

            // 4. 개인정보 길이산출
            byte[] cLen = new byte[5];
            // Reads the body length that MakeSpec wrote at bytes 11-14.
            Buffer.BlockCopy(param_c_data, 11, cLen, 0, 4);
            int nLen = Convert.ToInt32(System.Text.Encoding.Default.GetString(cLen));

            // 5. 개인정보 암호화
            cInput = new byte[nLen - 92 + 1];
            // nLen - 92 bytes from offset 107 is exactly what lies between the 107-byte header and
            // ETX: for length 0200, ETX sits at 215 and bytes 107-214 are 108 = 200 - 92. cInput
            // holds one more zeroed byte, and its full length is passed to SEED128.
            Buffer.BlockCopy(param_c_data, 107, cInput, 0, nLen - 92);
            nRet = ClsCrypto.SEED128(true, cKey, Encoding.Default.GetBytes(SEED128_ENC_IV), cInput, cInput.Length, out cOut);
            if (nRet <= 0)
            {
                return nRet;
            }

            // 6. String 길이변환
            string sSeedData = Convert.ToBase64String(cOut);

            // 7. 전문재조립
            Buffer.BlockCopy(param_c_data, 0, out_c_data, 0, 107);
            // The rebuilt frame is the 107 header bytes, Base64 of the RSA-wrapped key, FS, Base64
            // of the ciphertext, ETX, a rewritten length field and a new LRC. Base64 is ASCII, so
            // character counts equal byte counts.
            nRet = 107;
            Buffer.BlockCopy(Encoding.Default.GetBytes(sRsaLen), 0, out_c_data, nRet, sRsaLen.Length);
            nRet += sRsaLen.Length;
            out_c_data[nRet++] = (byte)PROTOCOLS.FS;
            Buffer.BlockCopy(Encoding.Default.GetBytes(sSeedData), 0, out_c_data, nRet, sSeedData.Length);
            nRet += sSeedData.Length;
            out_c_data[nRet++] = (byte)PROTOCOLS.ETX;
            // Same rule as MakeSpec, bytes through ETX minus 16: with K key characters and D
            // ciphertext characters, the field is 107 + K + 1 + D + 1 - 16 = 93 + K + D.
            Buffer.BlockCopy(Encoding.Default.GetBytes($"{nRet - 16,4:D4}"), 0, out_c_data, 11, 4);
            out_c_data[nRet++] = CalcLrc(out_c_data, nRet);

            return nRet;
        }

        public byte[] Decrypt(byte[] param_c_data)
        {
            int nSendLenXOR = 0;
            int nRecvLenXOR = 0;
            byte[] cOutData;
            byte[] cOut;
            byte[] Recv_data = new byte[8193];

            // The reply is split as text on FS: part 1 is the Base64 wrapped key, and part 2 is
            // the Base64 ciphertext followed by ETX and the rest of the buffer.
            string[] arrstrRecvTmp = Encoding.Default.GetString(param_c_data).Split((char)PROTOCOLS.FS);
            byte[] arrByteDecoded = ClsString.Base64_Decode(arrstrRecvTmp[1]);

            // Opened with the same public key Encrypt uses; cOutData then serves as the SEED128
            // key for part 2.
            nRecvLenXOR = ClsCrypto.RSA_Public(false, ClsCrypto.m_sVAN_RSA_PUB_KEY, arrByteDecoded, arrByteDecoded.Length, out cOutData);
            if (nRecvLenXOR <= 0)
            {
                // Each failure returns the still-zero buffer, which VANTrans detects by the
                // missing STX.
                return Recv_data;
            }

            arrstrRecvTmp = arrstrRecvTmp[2].Split((char)PROTOCOLS.ETX);
            byte[] arrByteDecryptIn = Convert.FromBase64String(arrstrRecvTmp[0]);
            nSendLenXOR = ClsCrypto.SEED128(false, cOutData, Encoding.Default.GetBytes(SEED128_ENC_IV), arrByteDecryptIn, arrByteDecryptIn.Length, out cOut);
            if (nSendLenXOR <= 0)
            {
                return Recv_data;
            }

            // The result is the 107 header bytes, the decrypted body and ETX. No LRC is added, and
            // the header's length field is left as received.
            nRecvLenXOR = 107;
            Buffer.BlockCopy(param_c_data, 0, Recv_data, 0, nRecvLenXOR);
            Buffer.BlockCopy(cOut, 0, Recv_data, nRecvLenXOR, nSendLenXOR);
            nRecvLenXOR += nSendLenXOR;
            Recv_data[nRecvLenXOR++] = (byte)PROTOCOLS.ETX;

            return Recv_data;
        }

        #endregion
    }
}
