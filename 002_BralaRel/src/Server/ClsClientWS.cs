/*
 * Implements the server side of the WebSocket protocol on an already accepted connection.
 * HandShake answers the HTTP upgrade request, GetRecvData unpacks the frames in one received
 * buffer into text, and Make and Make_Close build unmasked outgoing frames. A client only starts
 * sending frames after the 101 reply, so HandShake comes first on a connection. No per-connection
 * state is kept: each call works only on the buffer and length it is given, so a frame split
 * across two calls is not joined here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using BralaRel.Common;

namespace BralaRel.Server
{
    public static class ClsClientWS
    {
        private static readonly Random Random = new Random();
        /// <summary>
        /// Returns true only when the upgrade request was recognised and the 101 reply was handed
        /// to the socket or stream; any other input sends nothing and returns false.
        /// </summary>
        public static bool HandShake(Socket p_Socket, SslStream p_SslStream, byte[] param_c_data, int param_n_len)
        {
            bool b_rsp = false;

            try
            {
                // Only the first param_n_len bytes are decoded; the header names searched for
                // below are plain ASCII, so this decoding finds them.
                string protocol_response = ClsString.GetEucKr(param_c_data, 0, param_n_len);

                if (protocol_response.StartsWith("GET") && protocol_response.IndexOf("Sec-WebSocket-Key") != -1)
                {
                    ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : \r\n{0}\r\n]", protocol_response), "HandShake");

                    // The capture runs to the end of the line, and since '.' also matches the '\r'
                    // before '\n', Trim removes it; the fixed GUID from the WebSocket standard is
                    // then appended to the client key.
                    string key = Regex.Match(protocol_response, @"Sec-WebSocket-Key: (.*)").Groups[1].Value.Trim() + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
                    SHA1 sha1 = SHA1.Create();
                    // Base64 of the 20-byte SHA-1 hash gives the 28-character Sec-WebSocket-Accept
                    // value the client checks against its own key.
                    string secWebSocketAccept = Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(key)));
                    // The empty line at the end closes the header block; without it the client
                    // keeps waiting for more headers.
                    string response = "HTTP/1.1 101 Switching Protocols\r\n" + "Connection: Upgrade\r\n" + "Upgrade: websocket\r\n" + "Sec-WebSocket-Accept: " + secWebSocketAccept + "\r\n\r\n";
                    byte[] rsp_data = Encoding.UTF8.GetBytes(response);

                    ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS<-VCAT : \r\n{0}\r\n]", ClsString.GetEucKr(rsp_data, 0, 0)), "HandShake");

                    // A TLS connection must be written through the SslStream, because bytes sent
                    // on the raw socket would bypass the encryption.
                    if (p_SslStream == null)
                        b_rsp = p_Socket.Send(rsp_data, rsp_data.Length, SocketFlags.None) > 0;
                    else
                    {
                        // SslStream.Write returns no byte count, so success is taken as the call
                        // returning without an exception.
                        p_SslStream.Write(rsp_data, 0, rsp_data.Length); b_rsp = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a closed connection, is logged and leaves the result
                // false.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "HandShake");
            }

            return b_rsp;
        }

        /// <summary>
        /// Walks every frame in param_c_data up to param_n_len, joining the decoded UTF-8 payloads
        /// of data frames into one string. It returns "Close" as soon as a complete close frame is
        /// seen, skips ping and pong frames, and on a parse error returns whatever text was
        /// gathered before it.
        /// </summary>
        public static string GetRecvData(byte[] param_c_data, int param_n_len)
        {
            string strData = string.Empty;
            try
            {
                int pos = 0;
                // Holds the opcode of the first frame of the current message, so that continuation
                // frames (opcode 0) are treated as the same kind of message.
                int messageOpcode = 0;

                List<byte> p_frame = new List<byte>();
                while (pos < param_n_len)
                {
                    p_frame.Clear();
                    // The first header byte keeps FIN in its high bit and the opcode in its low
                    // four bits; for example 0x81 is a final text frame.
                    p_frame.Add(param_c_data[pos++]); // 헤더 1바이트

                    bool p_fin = (p_frame[0] & 0x80) != 0;
                    int p_opcode = p_frame[0] & 0x0f;
                    switch (p_opcode)
                    {
                        case 0x0:
                        case 0x1:
                        case 0x2:
                        case 0x8:
                            {
                                // A continuation frame does not overwrite the stored opcode, so a
                                // close check still applies to the message it continues.
                                if (p_opcode != 0x0)
                                    messageOpcode = p_opcode;

                                p_frame.Add(param_c_data[pos++]); // 페이로드 1바이트

                                bool p_mask = (p_frame[1] & 0x80) != 0;
                                // The high bit of the second byte is the mask flag and the other
                                // seven bits are the length code; for example 0x85 is a masked
                                // frame with 5 payload bytes.
                                int payloadLength = p_frame[1] - (p_mask ? 0x80 : 0);

                                ulong p_unsigned_length = 0;
                                // A length code of 0 leaves the length at 0, so no payload bytes
                                // are read, although a mask key is still skipped.
                                if (payloadLength > 0 && payloadLength < 0x7e)
                                {
                                    p_unsigned_length = (ulong)payloadLength;
                                }
                                else if (payloadLength == 0x7e)
                                {
                                    byte[] extended = new byte[2];
                                    Buffer.BlockCopy(param_c_data, pos, extended, 0, extended.Length);
                                    pos += extended.Length;
                                    p_frame.AddRange(extended);
                                    // The extended length is sent in big-endian order, and
                                    // reversing it gives the order BitConverter reads on a
                                    // little-endian host; for example 01 2C becomes 300.
                                    Array.Reverse(extended);
                                    p_unsigned_length = BitConverter.ToUInt16(extended, 0);
                                }
                                else if (payloadLength == 0x7f)
                                {
                                    byte[] extended = new byte[8];
                                    Buffer.BlockCopy(param_c_data, pos, extended, 0, extended.Length);
                                    pos += extended.Length;
                                    p_frame.AddRange(extended);
                                    Array.Reverse(extended);
                                    p_unsigned_length = BitConverter.ToUInt64(extended, 0);
                                }

                                byte[] mask = new byte[4];
                                // The 4-byte masking key follows the length field and comes before
                                // the payload.
                                if (p_mask)
                                {
                                    Buffer.BlockCopy(param_c_data, pos, mask, 0, mask.Length);
                                    pos += mask.Length;
                                    p_frame.AddRange(mask);
                                }

                                try
                                {
                                    if (p_unsigned_length > 0)
                                    {
                                        // Checked before allocating, so a length field larger than
                                        // the bytes actually received raises an error instead of
                                        // reading past param_n_len.
                                        if (pos > param_n_len || p_unsigned_length > (ulong)(param_n_len - pos))
                                            throw new InvalidDataException(string.Format("Payload length [{0}] exceeds received data [{1}/{2}]", p_unsigned_length, pos, param_n_len));
                                        byte[] data = new byte[p_unsigned_length];
                                        Buffer.BlockCopy(param_c_data, pos, data, 0, data.Length);
                                        pos += data.Length;
                                        p_frame.AddRange(data);
                                        if (p_mask)
                                            data = ApplyMask(data, mask);
                                        // The payload of a close frame (status code and reason) is
                                        // not added to the returned text.
                                        if (messageOpcode != 0x08)
                                            strData += ClsString.GetUTF8(data, 0, data.Length);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.FUNC, ex.ToString(), "GetRecvData");
                                    // After a length error, nothing from this frame's payload is
                                    // appended and the close check below is skipped.
                                    break;
                                }

                                // For a frame without FIN, its payload has already been appended;
                                // only the logging and close check below are skipped.
                                if (!p_fin)
                                {
                                    ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : Not fin"), "GetRecvData");
                                    break;
                                }

                                switch (messageOpcode)
                                {
                                    case 0x0:
                                        {
                                            ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : messageOpcode(0x0) nPos[{0}] nLen[{1}]", pos, param_n_len), "GetRecvData");
                                        }
                                        break;
                                    case 0x1:
                                        {
                                            ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : messageOpcode(0x1) nPos[{0}] nLen[{1}]", pos, param_n_len), "GetRecvData");
                                        }
                                        break;
                                    case 0x2:
                                        {
                                            ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : messageOpcode(0x2) nPos[{0}] nLen[{1}]", pos, param_n_len), "GetRecvData");
                                        }
                                        break;
                                    case 0x8:
                                        {
                                            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.MAIN, string.Format("POS->VCAT : messageOpcode(0x8) nPos[{0}] nLen[{1}], strData[{2}]", pos, param_n_len, strData), "GetRecvData");
                                            // Text gathered from earlier frames in the same buffer
                                            // is discarded once a close frame is found.
                                            return "Close";
                                        }
                                    default:
                                        throw new Exception("Invalid opcode: " + messageOpcode);
                                }
                            }
                            break;
                        case 0x9:
                            {
                                ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : WebSocket Ping"), "GetRecvData");
                                // Ping and pong frames are stepped over without adding anything to
                                // the result.
                                pos = SkipControlFrame(param_c_data, pos);
                            }
                            break;
                        case 0xA:
                            {
                                ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : WebSocket Pong"), "GetRecvData");
                                pos = SkipControlFrame(param_c_data, pos);
                                break;
                            }
                        default:
                            {
                                ClsLog.Log(Log_LevelsT.TRACE, Log_RolesT.MAIN, string.Format("POS->VCAT : WebSocket Reserved"), "GetRecvData");
                                // For other opcodes only the header byte is consumed, so the next
                                // byte is read as a new frame header.
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reading past the end of a truncated header throws here; the text gathered so far
                // is still returned.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString(), "GetRecvData");
            }

            return strData;
        }

        /// <summary>
        /// Builds a close frame with an empty payload, which Make encodes as the two bytes 0x88
        /// 0x00.
        /// </summary>
        public static int Make_Close(out byte[] out_c_data)
        {
            return Make(new byte[] { }, 0x08, out out_c_data);
        }

        /// <summary>
        /// Builds one unmasked frame with FIN set and returns its total length. Returns 0 if an
        /// exception occurs, and out_c_data then stays an empty array.
        /// </summary>
        public static int Make(byte[] param_c_data, int opcode, out byte[] out_c_data)
        {
            out_c_data = new byte[] { };
            try
            {
                using (var ms = new MemoryStream())
                {
                    byte p_frame1 = 0;

                    p_frame1 |= 0x80; // FIN TRUE 
                    // The opcode fills the low four bits, so text (0x1) gives a first byte of
                    // 0x81.
                    p_frame1 += (byte)opcode; // no mask

                    ms.WriteByte(p_frame1);

                    byte p_frame2 = 0;

                    // The payload length picks the header form: up to 125 fits in the seven bits,
                    // up to 65535 uses code 126 plus 2 bytes, and anything larger uses code 127
                    // plus 8 bytes.
                    if (param_c_data.Length <= 125)
                    {
                        p_frame2 |= (byte)param_c_data.Length;
                        ms.WriteByte(p_frame2);
                    }
                    else if (param_c_data.Length <= 65535)
                    {
                        p_frame2 |= 0x7e;
                        ms.WriteByte(p_frame2);
                        // On a little-endian host the low two bytes come first; reversing them
                        // puts the length in network order, so 300 (0x012C) is written as 01 2C.
                        var lenBytes = BitConverter.GetBytes((long)param_c_data.Length);
                        Array.Reverse(lenBytes, 0, 2);
                        ms.Write(lenBytes, 0, 2);
                    }
                    else
                    {
                        p_frame2 |= 0x7f;
                        ms.WriteByte(p_frame2);
                        // Reversing all eight bytes writes the 64-bit length in big-endian order.
                        var lenBytes = BitConverter.GetBytes((long)param_c_data.Length);
                        Array.Reverse(lenBytes, 0, 8);
                        ms.Write(lenBytes, 0, 8);
                    }
                    ms.Write(param_c_data, 0, param_c_data.Length);

                    out_c_data = ms.ToArray();
                    return out_c_data.Length;
                }
            }
              catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.MAIN, ex.ToString(), "Make");
            }

            return 0;
        }

        /// <summary>
        /// Takes pos just after the header byte and returns the position just after the frame: one
        /// length byte, 4 mask bytes if masked, then the payload. For example, a length byte of
        /// 0x85 moves pos forward by 1 + 4 + 5 = 10.
        /// </summary>
        private static int SkipControlFrame(byte[] data, int pos)
        {
            int b = data[pos++];
            // Control frames carry at most 125 payload bytes, so the 7-bit length is used.
            return pos + ((b & 0x80) != 0 ? 4 : 0) + (b & 0x7f);
        }

        /// <summary>
        /// XORs each payload byte with the key byte at the same index modulo 4, so byte 5 uses
        /// mask[1]; applying the same key a second time restores the original bytes.
        /// </summary>
        private static byte[] ApplyMask(IReadOnlyList<byte> msg, IReadOnlyList<byte> mask)
        {
            var decoded = new byte[msg.Count];
            for (var i = 0; i < msg.Count; i++)
                decoded[i] = (byte)(msg[i] ^ mask[i % 4]);

            return decoded;
        }
    }
}
