using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
namespace BralaRel.BizCat
{
    /// <summary>
    /// Handles one printer request per instance: it works out the work code, builds the printer
    /// command bytes, sends them and reports success or an error code back through ClsBizCatMain.
    /// </summary>
    public class ClsBizCatPrint
    {
        /// <summary>
        /// 설정정보 클래스
        /// </summary>
        private ClsBizCatMain m_clsBizCatMain;
        /// <summary>
        /// 수신정보 클래스
        /// </summary>
        private ClsRecvJson m_clsRecvJson;
        /// <summary>
        /// 송신정보 클래스
        /// </summary>
        private ClsSendJson m_clsSendJson;
        /// <summary>
        /// SERIAL/TCP 공통 클래스
        /// </summary>
        private Spec.ClsSerialTcpCat m_clsSerialCat;
        /// <summary>
        /// 수행 코드(프린터)
        /// </summary>
        private ClsEnum.ENUM_PRT_WORK_CD m_eWORK_CODE;
        /// <summary>
        /// mbp파일의 헤더(14byte)부터 픽셀 데이터 까지 위치정보 (시스템에 따라 픽셀 데이터 위치가 변경됨)
        /// </summary>
        private const int BMP_FILE_HEADER_SIZE = 14;
        /// <summary>
        /// bmp 파일의 픽셀 데이터 위치 핵심 정보(readwrite.bmp 파일 규격 : 1픽셀:4바이트 ,1라인 : 768픽셀 ,1line :3072(4픽셀 배수))
        /// </summary>
        private const int BMP_PICTURE_HEADER_SIZE = 40;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_cls"></param>
        public ClsBizCatPrint(ClsBizCatMain p_cls)
        {
            // All the work runs inside the constructor, so the response has already been sent by
            // the time the object exists.
            m_clsBizCatMain = p_cls;
            m_clsRecvJson = m_clsBizCatMain.m_clsRecvJson;
            m_clsSendJson = m_clsBizCatMain.m_clsSendJson;
            m_clsSerialCat = m_clsBizCatMain.m_clsSerialCat;
            ServiceMain();
        }

        private void ServiceMain()
        {
            int n_size = 0;
            byte[] c_data = new byte[] { };

            // 프린터 수행 코드 설정
            m_eWORK_CODE = ClsString.GetValueFromDescription(m_clsSendJson.WORK_CODE, ClsEnum.ENUM_PRT_WORK_CD.NONE);
            // 수행코드가 BYTES 아닌 경우 PRINT_STRING 항목이 BASE64 데이터로 인식하고 변환 처리
            if (m_eWORK_CODE != ClsEnum.ENUM_PRT_WORK_CD.BYPS)
            {
                // BYPS keeps PRINT_STRING encoded because its case decodes it straight to bytes;
                // every other code replaces it here with the decoded text.
                if (!string.IsNullOrEmpty(m_clsRecvJson.PRINT_STRING))
                {
                    m_clsRecvJson.PRINT_STRING = ClsString.Base64(false, m_clsRecvJson.PRINT_STRING, false);
                    if (string.IsNullOrEmpty(m_clsRecvJson.PRINT_STRING))
                    {
                        m_clsBizCatMain.Biz_Res_Send_Error("XX95");    	// SERIAL/TCP 수신데이터 처리 오류
                        m_clsSerialCat.Close();                                                 // SERIAL 포트 닫기 및 카운터 초기화(SERIAL 포트 오픈 중지)
                        return;
                    }
                }
            }

            m_clsSerialCat.Init(m_clsRecvJson, "PRT");
            // The "Y" default only matters for PRTC lines; LMSG and BARC requests always pass true
            // and append CR LF.
            if (string.IsNullOrEmpty(m_clsRecvJson.PRINT_FEED_YN))
                m_clsRecvJson.PRINT_FEED_YN = "Y";

            switch (m_eWORK_CODE)
            {
                case ClsEnum.ENUM_PRT_WORK_CD.PRTC:        // 출력 명령(\n여러줄 출력 시 사용) : 영수증 출력에 최적화됨
                    // PRTC sends its own commands and closes the port in its finally block, so it
                    // returns here instead of reaching the common send below.
                    if (!MakePrintCommand())
                    {
                        m_clsBizCatMain.Biz_Res_Send_Error("XX95");
                        return;
                    }
                    else
                    {
                        m_clsBizCatMain.Biz_Res_Send_Success();
                        return;
                    }
                case ClsEnum.ENUM_PRT_WORK_CD.PEND:        // 인쇄 종료
                    m_clsSerialCat.Close();  // SERIAL 포트 닫기 및 카운터 초기화(SERIAL 포트 오픈 중지)
                    m_clsBizCatMain.Biz_Res_Send_Success();
                    return;
                case ClsEnum.ENUM_PRT_WORK_CD.BYPS:        // 바이트 출력
                    c_data = ClsString.Base64_Decode(m_clsRecvJson.PRINT_STRING, false);
                    n_size = c_data.Length;
                    // An empty or undecodable payload is reported as XX95 without closing the
                    // port.
                    if (n_size <= 0)
                    {
                        m_clsBizCatMain.Biz_Res_Send_Error("XX95");
                        return;
                    }
                    break;
                case ClsEnum.ENUM_PRT_WORK_CD.INIT:        // 초기화 작업
                    n_size = MakeInit(out c_data);
                    break;
                case ClsEnum.ENUM_PRT_WORK_CD.LMSG:        // 문자 출력
                    n_size = MakeMessage(out c_data, m_clsRecvJson.PRINT_STRING, ClsString.NvlToInt32(m_clsRecvJson.PRINT_OPTION), true);
                    break;
                case ClsEnum.ENUM_PRT_WORK_CD.PBMP:        // 비트맵 출력
                    n_size = MakeBitmap(out c_data, m_clsRecvJson.PRINT_STRING, m_clsRecvJson.PRINT_OPTION);
                    break;
                case ClsEnum.ENUM_PRT_WORK_CD.BARC:        // 바코드 출력
                    n_size = MakeBarcode(out c_data, m_clsRecvJson.PRINT_STRING, ClsString.NvlToInt32(m_clsRecvJson.BARCODE_TYPE), ClsString.NvlToInt32(m_clsRecvJson.PRINT_OPTION), ClsString.NvlToInt32(m_clsRecvJson.PRINT_HSIZE), true);
                    break;
                case ClsEnum.ENUM_PRT_WORK_CD.CRLF:        // 줄바꿈
                    n_size = MakeLineFeed(out c_data, ClsString.NvlToInt32(m_clsRecvJson.PRINT_HSIZE));
                    break;
                case ClsEnum.ENUM_PRT_WORK_CD.PPCT:        // 용지 절단
                    n_size = MakePaperCut(out c_data);
                    break;
                case ClsEnum.ENUM_PRT_WORK_CD.OPEN:        // 캐셔 드로어 오픈
                    n_size = MakeCashDrawer(out c_data);
                    break;
                default:
                    m_clsBizCatMain.Biz_Res_Send_Error("XXXX");      	// SERIAL/TCP 수신 전문 내 명령어 코드 오류
                    return;
            }

            // A zero length also lands here, for example CRLF with a count of 0 or a BMP file that
            // is missing or rejected.
            if (n_size > 0)
            {
                if (m_clsSerialCat.PrintTrans(c_data, n_size))
                    m_clsBizCatMain.Biz_Res_Send_Success();
                else
                {
                    m_clsBizCatMain.Biz_Res_Send_Error("XX98");    // SERIAL/TCP 송신 처리 오류
                    m_clsSerialCat.Close();                                             // SERIAL 포트 닫기 및 카운터 초기화(SERIAL 포트 오픈 중지)
                }
            }
            else
            {
                m_clsBizCatMain.Biz_Res_Send_Error("XX98");        // SERIAL/TCP 송신 처리 오류
                m_clsSerialCat.Close();                                                 // SERIAL 포트 닫기 및 카운터 초기화(SERIAL 포트 오픈 중지)
            }
        }

        #region Method : PrinterProc

        /// <summary>
        /// 영수증 출력
        /// 
        /// 제품 초기화(ESC+@), 문자 출력(ESC+!+n+\r+\n), 문자출력후 줄바꿈(\r+\n) 기능으로만 구성되어 있어야 함
        /// </summary>
        /// <returns></returns>
        private bool MakePrintCommand()
        {
            // Each line of PRINT_STRING is one command, chosen by its first three bytes, for
            // example "[L]03" for three line feeds.
            int n_size;
            bool bCutFlag = false;  // 인쇄 출력 중 중지 버튼을 누른 경우 이후에 있는 명령어 인쇄 모두 취소

            try
            {
                string[] s_mData;
                string s_line;
                string s_mod;
                string s_wd;
                string s_ws;
                string s_wp;

                Dictionary<string, byte[]> dicComm = new Dictionary<string, byte[]>();
                byte[] c_data = new byte[] { };

                // 인쇄 문자열I 줄바꿈(\n) 기준으로 문자열 자름
                s_mData = m_clsRecvJson.PRINT_STRING.Split('\n');
                for (int i = 0; i < s_mData.Length; i++)
                {
                    n_size = 0;

                    // Lines with an unknown tag build nothing and are skipped rather than
                    // reported.
                    s_line = ClsString.SubStringB(s_mData[i], 0, 3);
                    switch (s_line)
                    {
                        case "[S]":        // 초기화(ESC +@) 작업
                            n_size = MakeInit(out c_data);
                            break;
                        case "[T]":        // 문자 출력(ESC + ! + n + \r + \n)
                            // Bytes 3 to 5 hold the ESC ! option and the text starts at byte 6, so
                            // the option must fill all three places.
                            s_mod = ClsString.SubStringB(s_mData[i], 3, 3); // 공백 필요
                            s_ws = ClsString.SubStringB(s_mData[i], 6, ClsString.GetByteSize(s_mData[i]) - 6);
                            n_size = MakeMessage(out c_data, s_ws, ClsString.NvlToInt32(s_mod), ClsString.NvlToBool(m_clsRecvJson.PRINT_FEED_YN));
                            break;
                        case "[I]":        // 비트맵 출력
                            s_ws = ClsString.SubStringB(s_mData[i], 3, ClsString.GetByteSize(s_mData[i]) - 3);
                            n_size = MakeBitmap(out c_data, s_ws);
                            break;
                        case "[i]":        // 비트맵 출력-버전 2
                            s_mod = ClsString.SubStringB(s_mData[i], 3, 1);
                            s_ws = ClsString.SubStringB(s_mData[i], 4, ClsString.GetByteSize(s_mData[i]) - 4);
                            n_size = MakeBitmap(out c_data, s_ws, s_mod);
                            break;
                        case "[B]":        // 바코드 출력
                            // Layout is barcode type (1 byte), text position (1 byte), height (3
                            // bytes), then the data from byte 8.
                            s_wd = ClsString.SubStringB(s_mData[i], 3, 1);
                            s_wp = ClsString.SubStringB(s_mData[i], 4, 1);
                            s_ws = ClsString.SubStringB(s_mData[i], 5, 3);
                            s_mod = ClsString.SubStringB(s_mData[i], 8, ClsString.GetByteSize(s_mData[i]) - 8);
                            n_size = MakeBarcode(out c_data, s_mod, ClsString.NvlToInt32(s_wd), ClsString.NvlToInt32(s_wp), ClsString.NvlToInt32(s_ws), ClsString.NvlToBool(m_clsRecvJson.PRINT_FEED_YN));
                            break;
                        case "[L]":        // 줄 바꿈
                            s_ws = ClsString.SubStringB(s_mData[i], 3, 2);
                            n_size = MakeLineFeed(out c_data, ClsString.NvlToInt32(s_ws));
                            break;
                        case "[C]":        // 용지 커팅
                            n_size = MakePaperCut(out c_data);
                            break;
                        case "[Q]":                    // 중지
                            bCutFlag = true;
                            break;
                    }

                    // The line index makes every key unique, and the byte count is packed into the
                    // key so it can be read back when sending.
                    if (n_size > 0)
                        dicComm.Add(i.ToString() + "," + n_size.ToString(), c_data);

                    // [Q] stops reading at that line, but commands collected from earlier lines
                    // are still sent.
                    if (bCutFlag)
                        break;
                }

                // If no line produced bytes, the request fails and the caller reports XX95.
                if (dicComm.Count <= 0)
                    return false;

                // Commands go out in the dictionary's enumeration order, and the first failed send
                // abandons the rest.
                foreach (var item in dicComm)
                {
                    n_size = ClsString.NvlToInt32(item.Key.Split(',')[1]);
                    c_data = item.Value;

                    if (!m_clsSerialCat.PrintTrans(c_data, n_size))
                        return false;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CAT_MAIN, ex.ToString());
                return false;
            }
            finally
            {
                // Runs on success, failure and exception alike, so every PRTC request ends with
                // the port closed.
                m_clsSerialCat.Close();  // 성공해도 SERIAL 포트 닫기 및 카운터 초기화(SERIAL 포트 오픈 중지)
            }
            return true;
        }

        /// <summary>
        /// 초기화(ESC+@) 작업
        /// </summary>
        /// <param name="out_c_data"></param>
        /// <returns></returns>
        private int MakeInit(out byte[] out_c_data)
        {
            int n_size = 0;
            out_c_data = new byte[2];

            // 초기화(ESC + @)
            out_c_data[n_size++] = 27;  // 1B
            out_c_data[n_size++] = 64;  // 40

            return n_size;
        }

        /// <summary>
        /// 문자 인쇄(ESC + ! + n + \r + \n)
        /// </summary>
        /// <param name="out_c_data"></param>
        /// <param name="param_s_data"></param>
        /// <param name="param_n_Opt"></param>
        /// <param name="param_b_FEED"></param>
        /// <returns></returns>
        private int MakeMessage(out byte[] out_c_data, string param_s_data, int param_n_Opt, bool param_b_FEED = true)
        {
            int n_size = 0;
            byte[] c_data = ClsString.GetEucKrB(param_s_data);
            // The 5 extra bytes are the 3-byte ESC ! n header and the optional CR LF; without
            // feed, the returned length is 2 less than the array.
            out_c_data = new byte[c_data.Length + 5];

            // 문자 출력(ESC + ! + n)
            out_c_data[n_size++] = 27;                                      // 1B
            out_c_data[n_size++] = 33;                                      // 21
            // Only the low byte of the option is sent, so 0x111 becomes 0x11.
            out_c_data[n_size++] = System.BitConverter.GetBytes(param_n_Opt)[0];  // n

            // string -> byte
            System.Buffer.BlockCopy(c_data, 0, out_c_data, n_size, c_data.Length);
            n_size += c_data.Length;

            if (param_b_FEED)
            {
                out_c_data[n_size++] = 13;      // Carriage Return
                out_c_data[n_size++] = 10;      // Line Feed
            }

            return n_size;
        }

        /// <summary>
        /// 바코드 인쇄(GS + k + m +..)
        /// </summary>
        /// <param name="out_c_data"></param>
        /// <param name="param_s_data"></param>
        /// <param name="param_n_Type"></param>
        /// <param name="param_n_TextPos"></param>
        /// <param name="param_n_HSize"></param>
        /// <param name="param_b_FEED"></param>
        /// <returns></returns>
        private int MakeBarcode(out byte[] out_c_data, string param_s_data, int param_n_Type, int param_n_TextPos, int param_n_HSize, bool param_b_FEED = true)
        {
            int n_size = 0;
            byte[] c_data = ClsString.GetEucKrB(param_s_data);
            // Fixed bytes total 18 (13 before the data, CR LF, and 3 for the reset), so 50 spare
            // bytes always suffice; only n_size bytes are sent.
            out_c_data = new byte[c_data.Length + 50];

            // 문자 정렬(ESC + a + 1)
            out_c_data[n_size++] = 27;   // 1B
            out_c_data[n_size++] = 97;   // 61
            out_c_data[n_size++] = 1;

            // 바코드 데이터 출력
            out_c_data[n_size++] = 29;   // 1D
            out_c_data[n_size++] = 72;   // 48

            // 바코드 문자열 위치 정보 : 바코드 위, 아래 등
            if (param_n_TextPos >= 0 && param_n_TextPos < 4)
                out_c_data[n_size++] = System.BitConverter.GetBytes(param_n_TextPos)[0];
            else
                out_c_data[n_size++] = 0x00;

            out_c_data[n_size++] = 29;  // 1D
            out_c_data[n_size++] = 104; // 68

            // 바코드 높이 ex)20, 30, 40 등
            if (param_n_HSize > 0 && param_n_HSize < 256)
                out_c_data[n_size++] = System.BitConverter.GetBytes(param_n_HSize)[0];
            else
                out_c_data[n_size++] = 0x64;    // 100
            out_c_data[n_size++] = 29;  // 1D
            out_c_data[n_size++] = 107; // 6B

            // 바코드 형식
            if (param_n_Type == 1)       // UPC
                out_c_data[n_size++] = 65;
            else if (param_n_Type == 2)  // EAN
                out_c_data[n_size++] = 67;
            else if (param_n_Type == 3)  // CODE 39
                out_c_data[n_size++] = 69;
            else
                out_c_data[n_size++] = 73;    // EAN 128 / CODE 128

            // 바코드 문자열 길이
            out_c_data[n_size++] = System.BitConverter.GetBytes(c_data.Length)[0];

            // 바코드 데이터 byte copy
            System.Buffer.BlockCopy(c_data, 0, out_c_data, n_size, c_data.Length);
            n_size += c_data.Length;

            if (param_b_FEED)
            {
                out_c_data[n_size++] = 13;      // Carriage Return
                out_c_data[n_size++] = 10;      // Line Feed
            }

            // 바코드 인쇄 후 원 상태로 복귀
            out_c_data[n_size++] = 27; // 1B
            out_c_data[n_size++] = 97; // 61
            out_c_data[n_size++] = 0;  // Reset

            return n_size;
        }

        /// <summary>
        /// 줄바꿈(\r+\n)
        /// </summary>
        /// <param name="param_n_Line"></param>
        /// <returns></returns>
        private int MakeLineFeed(out byte[] out_c_data, int param_n_Line)
        {
            int n_size = 0;
            // A count of 0 gives an empty array and length 0; a negative count makes the
            // allocation throw.
            out_c_data = new byte[param_n_Line * 2];

            for (int i = 0; i < param_n_Line; i++)
            {
                out_c_data[n_size++] = 13;      // Carriage Return
                out_c_data[n_size++] = 10;      // Line Feed
            }

            return n_size;
        }

        /// <summary>
        /// 종이 절단
        /// </summary>
        /// <param name="out_c_data"></param>
        /// <returns></returns>
        private int MakePaperCut(out byte[] out_c_data)
        {
            int n_size = 0;

            out_c_data = new byte[2];

            out_c_data[n_size++] = 0x1B;    // 27
            out_c_data[n_size++] = 0x69;    // 105

            return n_size;
        }
        /// <summary>
        /// 캐셔 드로어 오픈
        /// </summary>
        /// <param name="out_c_data"></param>
        /// <returns></returns>
        private int MakeCashDrawer(out byte[] out_c_data)
        {
            int n_size = 0;

            // ESC p with drawer pin 1; the two 50 values are the pulse on and off times.
            out_c_data = new byte[5];

            //Select Drawer for Pulse Generation[90 ratio time]
            out_c_data[n_size++] = 0x1B;    // 27
            out_c_data[n_size++] = 0x70;    // 112
            out_c_data[n_size++] = 0x1;
            out_c_data[n_size++] = 0x32;    // 50
            out_c_data[n_size++] = 0x32;    // 50

            return n_size;
        }

        #endregion

        #region Method : Etc

        /// <summary>
        /// 비트맵 출력
        /// </summary>
        /// <param name="out_c_data"></param>
        /// <param name="param_s_data"></param>
        /// <param name="paarm_s_mode"></param>
        /// <returns></returns>
        private int MakeBitmap(out byte[] out_c_data, string param_s_data, string paarm_s_mode = "0")
        {
            int n_size = 0;
            out_c_data = new byte[0] { };
            try
            {
                // A missing file or any exception while converting returns 0, which the caller
                // reports as a send error.
                if (!File.Exists(param_s_data))
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.CAT_MAIN, string.Format("BMP파일없음 - [{0}]", param_s_data));
                    return 0;
                }

                byte[] c_byte = File.ReadAllBytes(param_s_data);
                byte[] c_tmp = BitmapConvData(c_byte, paarm_s_mode);

                out_c_data = new byte[c_tmp.Length + 6];

                // Left Align
                //      ESC a 1
                out_c_data[n_size++] = 0x1B;    // 27
                out_c_data[n_size++] = 0x61;    // 97
                out_c_data[n_size++] = 0x1;

                System.Buffer.BlockCopy(c_tmp, 0, out_c_data, n_size, c_tmp.Length);
                n_size += c_tmp.Length;

                // Left Align Reset
                //      ESC a 0
                out_c_data[n_size++] = 0x1B;    // 27
                out_c_data[n_size++] = 0x61;    // 97
                out_c_data[n_size++] = 0x0;

            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CAT_MAIN, ex.ToString());
            }
            return n_size;
        }

        /// <summary>
        /// BMP 파일 속성값에 따라 조건에 맞는 BMP 데이터 Binary 구문으로 변환처리
        /// </summary>
        /// <param name="param_c_data">파일에서 읽어온 BMP 원본 Data(Source Binary 데이터)</param>
        /// <param name="paarm_s_mode">0.Convert Mode | 1.Revert Mode</param>
        /// <returns></returns>
        private byte[] BitmapConvData(byte[] param_c_data, string paarm_s_mode)
        {
            byte[] s_bs = new byte[128];
            byte[] c_filesize = new byte[4];
            byte[] c_offset = new byte[4];
            byte[] c_width = new byte[4];
            byte[] c_height = new byte[4];

            const int n_bufsize = 22001;
            byte[] c_tmp = new byte[n_bufsize];        // bitmap buffer

            Array.Clear(s_bs, 0, s_bs.Length);

            // The 54 bytes are the 14-byte file header plus the 40-byte info header; every field
            // read below lies inside them.
            if (param_c_data == null || param_c_data.Length < BMP_FILE_HEADER_SIZE + BMP_PICTURE_HEADER_SIZE)
                throw new InvalidDataException("BMP 헤더 크기 오류");

            // 파일 사이즈
            System.Buffer.BlockCopy(param_c_data, 2, c_filesize, 0, 4);

            // 파일 오프셋
            System.Buffer.BlockCopy(param_c_data, 10, c_offset, 0, 4);

            // 1줄당 픽셀수 ex)576
            System.Buffer.BlockCopy(param_c_data, 18, c_width, 0, 4);

            // 픽셀 행수 
            System.Buffer.BlockCopy(param_c_data, 22, c_height, 0, 4);

            // int 비교를 위해 변환처리
            int n_filesize = BitConverter.ToInt32(c_filesize, 0);
            int n_offset = BitConverter.ToInt32(c_offset, 0);
            int n_width = BitConverter.ToInt32(c_width, 0);
            int n_height = BitConverter.ToInt32(c_height, 0);

            // Pixel data must start after the headers, leave at most 128 palette bytes to fit
            // s_bs, and lie within the file.
            if (n_offset < BMP_FILE_HEADER_SIZE + BMP_PICTURE_HEADER_SIZE ||
                n_offset - (BMP_FILE_HEADER_SIZE + BMP_PICTURE_HEADER_SIZE) > s_bs.Length ||
                n_offset > param_c_data.Length)
                throw new InvalidDataException("BMP 오프셋 오류");
            // A width under 8 would give zero bytes per row; a height of 0 or less, which a
            // top-down bitmap stores, is rejected.
            if (n_width < 8 || n_height <= 0)
                throw new InvalidDataException("BMP 크기 오류");

            // 팔레트 데이터 크기
            int n_idx = n_offset - 54;

            // 팔레트 데이터 복사
            System.Buffer.BlockCopy(param_c_data, 54, s_bs, 0, n_idx);

            // 흰화면 처리
            var nType = 1; // 반전처리
            // A white first palette entry means a clear bit is white, so the bytes go out as they
            // are; anything else, including no palette at all, inverts every byte so that a set
            // bit marks a printed dot.
            if (s_bs[0] == 255 &&
              s_bs[1] == 255 &&
              s_bs[2] == 255) { nType = 0; }
            else { nType = 1; } // 역 화면처리가 아니면 반전처리

            // 인쇄 출력 문구를 위한 bitmap 데이터 재조합
            //               29  118  48  m(00)  xL xH yL yH
            c_tmp[0] = 29;
            c_tmp[1] = 118;
            c_tmp[2] = 48;
            // The mode's first byte becomes m of GS v 0; an empty mode and the default "0" both
            // give 48.
            if (string.IsNullOrEmpty(paarm_s_mode))
                c_tmp[3] = 48;
            else
                c_tmp[3] = ClsString.GetEucKrB(paarm_s_mode)[0];

            // 명령어 XL 정보
            int n_x = n_width / 8;

            // 명령어 YL 정보
            int n_y = (n_filesize - n_offset) / n_height;

            // A stride no larger than n_x counts as no padding.
            if (n_y > n_x) n_y -= n_x;
            else n_y = 0;

            // The raster must fit in c_tmp after its 8-byte header: at 72 bytes per row that
            // allows up to 305 rows.
            if ((long)n_offset + (long)n_height * ((long)n_x + n_y) > param_c_data.Length ||
                8L + (long)n_x * n_height > n_bufsize)
                throw new InvalidDataException("BMP 데이터 크기 오류");

            // xL xH and yL yH are the low two bytes of each value, low byte first.
            System.Buffer.BlockCopy(BitConverter.GetBytes(n_x), 0, c_tmp, 4, 2);
            System.Buffer.BlockCopy(BitConverter.GetBytes(n_height), 0, c_tmp, 6, 2);

            // Convert
            // Left Chop 
            int n_pos = n_offset + (n_height * (n_x + n_y));

            int n_imgnsize;
            byte[] c_timg;

            for (int i = 0; i < n_height; i++)
            {
                n_pos -= n_x + n_y;
                System.Buffer.BlockCopy(BitmapConvLog(param_c_data, n_pos, n_x, nType), 0, c_tmp, 8 + (n_x * i), n_x);
            }

            n_imgnsize = 8 + (n_x * n_height);
            c_timg = new byte[n_imgnsize];
            System.Buffer.BlockCopy(c_tmp, 0, c_timg, 0, n_imgnsize);

            return c_timg;
        }

        /// <summary>
        /// 비트맵 변환 처리
        /// </summary>
        /// <param name="param_c_data"></param>
        /// <param name="param_n_pos"></param>
        /// <param name="param_n_width8"></param>
        /// <param name="param_c_type"></param>
        /// <returns></returns>
        private byte[] BitmapConvLog(byte[] param_c_data, int param_n_pos, int param_n_width8, int param_c_type)
        {
            // Copies one row of param_n_width8 bytes from param_n_pos, inverting each byte when
            // param_c_type is 1.
            byte ch = 0;
            byte[] bwrt = new byte[param_n_width8];

            for (long i = 0; i < param_n_width8; i++)
            {
                ch = param_c_data[param_n_pos + i];

                if (param_c_type == 1)
                {
                    ch = (byte)~ch;
                }

                bwrt[i] = ch;
            }
            return bwrt;
        }

        #endregion
    }
}
