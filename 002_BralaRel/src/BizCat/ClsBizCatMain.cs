/*
 * Runs one terminal-link request received on a client socket from inside the constructor: it takes
 * the socket's request and reply JSON objects, attaches itself to the shared terminal object and
 * calls ServiceMain. ServiceMain turns PROC_CODE into an enum and either replies at once (unknown
 * code, inquiry, signature pad) or hands off to ClsBizCatPrint, or initialises the terminal with a
 * mode string. On that last path, Cat_Trans_Data fills the send fields and DongleTrans starts the
 * exchange, whose later result is handled by a ClsBizCatEvent subscribed to Event_dongle_result.
 * The replies built here all leave through Biz_Res_Send_Data, which sends once over the socket and
 * then releases the session captured in m_sConnID.
 */
using System;
using System.Text;
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Server;
using BralaRel.Spec;
using static BralaRel.Define.ClsEnum;


namespace BralaRel.BizCat
{
    public class ClsBizCatMain
    {
        /// <summary>
        /// Reply channel; Biz_Res_Send_Data sets it to null after the first send, so a later call
        /// sends nothing more over the socket.
        /// </summary>
        private ClsClientSocket m_clsClientSocket;

        /// <summary>
        /// Taken from the client socket in the constructor: request fields are read from it
        /// throughout, and ServiceMain may rewrite some of them before they are copied to the
        /// terminal.
        /// </summary>
        public ClsRecvJson m_clsRecvJson;
        public ClsSendJson m_clsSendJson;
        /// <summary>
        /// Global terminal object App.g_clsSerial_Cat; the constructor points its m_clsBizCatMain
        /// back at this instance, replacing whatever instance was set before.
        /// </summary>
        public ClsSerialTcpCat m_clsSerialCat;
        /// <summary>
        /// Created only when DongleTrans returns true; its Event_Dongle_CAT handler is what
        /// receives the terminal result for the normal payment path.
        /// </summary>
        private ClsBizCatEvent m_clsBizCatEvent;

        /// <summary>
        /// Parsed in ServiceMain from the reply JSON's PROC_CODE description; a value that matches
        /// no description becomes NONE and is answered with XXXX.
        /// </summary>
        public ENUM_CAT_PROC_CD m_ePROC_CODE;
        /// <summary>
        /// Parsed the same way from WORK_CODE; it selects the cancel fields, the point passwd rules
        /// and the E09 approve rewrite in Cat_Trans_Data.
        /// </summary>
        public ENUM_WORK_CD m_eWORK_CODE;

        /// <summary>
        /// CONN_ID of the session this request entered; ExitMain releases only that session.
        /// </summary>
        private string m_sConnID = App.g_clsCatConnData.GetMainConnID();

        /// <summary>
        /// The whole request runs inside this constructor; any exception is logged and answered
        /// with XX99. If it occurs before m_clsSerialCat is assigned, the error reply is sent
        /// without reader info because Biz_Res_Send_Data skips that block for null.
        /// </summary>
        public ClsBizCatMain(ClsClientSocket p_cls)
        {
            ClsLog.Log(Log_LevelsT.DEBUG, Log_RolesT.CAT_MAIN, "단말연동 서비스 생성");

            try
            {
                this.m_clsClientSocket = p_cls;


                this.m_clsRecvJson = p_cls.m_clsRecvJson;
                this.m_clsSendJson = p_cls.m_clsSendJson;

                this.m_clsSerialCat = App.g_clsSerial_Cat;
                this.m_clsSerialCat.m_clsBizCatMain = this;
                // Stamped on the reply before ServiceMain, so every reply sent from this instance
                // carries the main CONN_ID.
                this.m_clsSendJson.CONN_ID = App.g_clsCatConnData.GetMainConnID();

                ClsLog.SetTermID(m_clsRecvJson.TERM_ID);
                this.ServiceMain();
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.CAT_MAIN, ex.ToString());
                Biz_Res_Send_Error("XX99"); //거래시도중 오류가 발생하였습니다.
            }
        }

        ~ClsBizCatMain()
        {
        }

        /// <summary>
        /// Dispatches on m_ePROC_CODE. Cases that return finish the request themselves; cases that
        /// break only pick the terminal mode and fall through to the common send path below, e.g.
        /// E02 → Init(..., "PAY") → Cat_Trans_Data → DongleTrans.
        /// </summary>
        private void ServiceMain()
        {
            m_ePROC_CODE = ClsString.GetValueFromDescription<ENUM_CAT_PROC_CD>(m_clsSendJson.PROC_CODE, ENUM_CAT_PROC_CD.NONE);
            m_eWORK_CODE = ClsString.GetValueFromDescription<ENUM_WORK_CD   >(m_clsSendJson.WORK_CODE, ENUM_WORK_CD.NONE);
            var nTemp    = ClsString.NvlToInt32(m_clsRecvJson.CAT_TIMEOUT, 0);

            switch (m_ePROC_CODE)
            {
                default: //QWP-0003 : 수신 전문오류입니다
					Biz_Res_Send_Error("XXXX");
					return;

                case ENUM_CAT_PROC_CD.PRT: //영수증 인쇄
                    new ClsBizCatPrint(this);
					return;

                case ENUM_CAT_PROC_CD.T01: //경동부 singkey 재요청 수신종단
					Biz_Send_Inq_Deamon(m_eWORK_CODE);
					return;

                case ENUM_CAT_PROC_CD.T03: //서명패드 초기화
                case ENUM_CAT_PROC_CD.T04: //서명패드 요청

					// Transport choice: an empty CAT_TRANS_MODE falls back to the config flag
					// m_sCat_Tcp_YN; otherwise TCP is used only when the mode is "TCP" in any
					// case, so "tcp" picks TCP and any other value picks serial.
					var blsSigntTrans = false;
					if (string.IsNullOrEmpty(m_clsRecvJson.CAT_TRANS_MODE) == true)
						blsSigntTrans = ClsString.NvlToBool(ClsConfig.m_sCat_Tcp_YN);
					else
						blsSigntTrans = m_clsRecvJson.CAT_TRANS_MODE.ToUpper() == "TCP";

                    if (blsSigntTrans == true)
                    {
                        var s_SignPadTrCatTcpIP = ClsConfig.m_sCat_Tcp_IP;
                        var s_SignPadTrCatTcpPort = ClsConfig.m_sCat_Tcp_Port;

                        // Request values override config only when non-empty; the same CAT_PORT
                        // field serves as the TCP port or the COM port depending on the transport.
                        if (string.IsNullOrEmpty(m_clsRecvJson.CAT_PORT) == false)
                            s_SignPadTrCatTcpPort = m_clsRecvJson.CAT_PORT;
                        if (string.IsNullOrEmpty(m_clsRecvJson.CAT_IP) == false)
                            s_SignPadTrCatTcpIP = m_clsRecvJson.CAT_IP;

						// In TCP mode Init receives port then IP; in serial mode (below) it
						// receives COM port then baud rate, with the flag telling it which.
						App.g_clsSerial_CatPAD.Init(TYPE_SPEC.PAD, s_SignPadTrCatTcpPort, s_SignPadTrCatTcpIP, blsSigntTrans);
                    }
                    else
					{
						var s_SignPadTrCatComPort = ClsConfig.m_sCat_Port;
						var s_SignPadTrCatBaudRate = ClsConfig.m_sCat_Rate;

						if (string.IsNullOrEmpty(m_clsRecvJson.CAT_PORT) == false)
							s_SignPadTrCatComPort = m_clsRecvJson.CAT_PORT;
						if (string.IsNullOrEmpty(m_clsRecvJson.CAT_BAUD_RATE) == false)
							s_SignPadTrCatBaudRate = m_clsRecvJson.CAT_BAUD_RATE;
						App.g_clsSerial_CatPAD.Init(TYPE_SPEC.PAD, s_SignPadTrCatComPort, s_SignPadTrCatBaudRate, blsSigntTrans);
					}

					// The pad path replies right after forwarding the request, calling
					// Biz_Res_Send_Data with no terminal object, so no reader info is attached.
					ClsMassge.SendCopyPosSignPad(ClsString.ToEDesc(m_ePROC_CODE), App.g_clsBizSignPadData, m_clsRecvJson, m_clsSendJson);
                    Biz_Res_Send_Data();
					return;

                case ENUM_CAT_PROC_CD.E01: // 체크단말기 변환
					m_clsSerialCat.Init(m_clsRecvJson, "MDL");
					break;

                case ENUM_CAT_PROC_CD.E20: //ISP/EV 단말기 종합 승인
					m_clsSerialCat.Init(m_clsRecvJson, "MLT");
					break;

                case ENUM_CAT_PROC_CD.E07: // 단말기 S/N 확인
					m_clsSerialCat.Init(m_clsRecvJson, "SIN");
					break;

                case ENUM_CAT_PROC_CD.E08: // (단종)서명보기
                case ENUM_CAT_PROC_CD.E09: //서명보기 
                case ENUM_CAT_PROC_CD.E10: //카드번호서명보기
					m_clsSerialCat.Init(m_clsRecvJson, "SDG");
					break;

                case ENUM_CAT_PROC_CD.E11: //매출집실현황
					m_clsSerialCat.Init(m_clsRecvJson, "SUM");
					break;

                case ENUM_CAT_PROC_CD.E12: //통신체크
					m_clsSerialCat.Init(m_clsRecvJson, "COM");
					break;

                case ENUM_CAT_PROC_CD.E16: //전문정보확인
					m_clsSerialCat.Init(m_clsRecvJson, "SIC");
					break;

                case ENUM_CAT_PROC_CD.E22: //단말토큰 스캔 요청 추가
					m_clsSerialCat.Init(m_clsRecvJson, "SCN");
					break;

                case ENUM_CAT_PROC_CD.E23: //바코드 승인
					m_clsSerialCat.Init(m_clsRecvJson, "BAR");
					break;

                case ENUM_CAT_PROC_CD.E06: //BIT-Player 자금이체 업무
					m_clsSerialCat.Init(m_clsRecvJson, "BTR");
					break;

                case ENUM_CAT_PROC_CD.E02: //신용승인
                case ENUM_CAT_PROC_CD.E03: //신용취소
                case ENUM_CAT_PROC_CD.E04: //현금IC
                case ENUM_CAT_PROC_CD.E05: //현금취소IC
                case ENUM_CAT_PROC_CD.E14: //포인트승인/취소(신청포인트 적립/사용)
                case ENUM_CAT_PROC_CD.E15: //포인트승인/취소
                case ENUM_CAT_PROC_CD.E17: //OK캐쉬백포인트승인/취소
                case ENUM_CAT_PROC_CD.E18: //OK캐쉬백현금IC승인/취소
                case ENUM_CAT_PROC_CD.E19: //TK패이 거래 요청
                case ENUM_CAT_PROC_CD.E21: //해외캐피탈직불카드IC거래
                case ENUM_CAT_PROC_CD.E24: //제로페이
                case ENUM_CAT_PROC_CD.E25: //제로페이 취소
					m_clsSerialCat.Init(m_clsRecvJson, "PAY");
					break;
            }

            // For E05/E18 a CASH_GBN of "S" in either case is rewritten before Cat_Trans_Data, so
            // the passwd field built there starts with "0". A null CASH_GBN throws here and ends
            // in the constructor's XX99 reply.
            if (m_clsRecvJson.CASH_GBN.ToUpper() == "S")
            {
				if (m_ePROC_CODE == ENUM_CAT_PROC_CD.E05 || m_ePROC_CODE == ENUM_CAT_PROC_CD.E18)
				{
					m_clsRecvJson.CASH_GBN = "0";
					m_clsRecvJson.TX_TYPE  = "10";
					m_clsRecvJson.ENC_DATA = "0100001234";
				}
            }

            // Fills the terminal's send fields after Init has chosen the mode and before
            // DongleTrans uses them.
            Cat_Trans_Data();

            // True means the exchange started and the result arrives later through the subscribed
            // event; false replies at once with the returned code, or XX99 when none was given.
            if (m_clsSerialCat.DongleTrans(ClsString.ToEDesc(m_ePROC_CODE), m_clsRecvJson.POS_SIGNPAD_YN, out string rescd))
            {
				m_clsBizCatEvent = new ClsBizCatEvent(this);
				m_clsSerialCat.Event_dongle_result += m_clsBizCatEvent.Event_Dongle_CAT;
			}
            else
            {
                if (string.IsNullOrEmpty(rescd) == false)
                    Biz_Res_Send_Error(rescd);
                else
                    Biz_Res_Send_Error("XX99"); //거래시도중 오류가 발생하였습니다
            }
        }

        //서명키 재요청 및 수신종단 데몬
		public void Biz_Send_Inq_Deamon(ENUM_WORK_CD param_enum_work)
		{
			// Reinitialises the terminal in PAY mode and replies success immediately, with the
			// terminal's reader info attached.
			m_clsSerialCat.Init(m_clsRecvJson, "PAY");
			Biz_Res_Send_Success();
		}

        /// <summary>
        /// Common fields are set first; the PROC_CODE switch and the point block then set some keys
        /// a second time (track_2, tot_amt, ins_mon, print_msg_1..4, work_type, reserved,
        /// oil_credit_date, passwd) with code-specific values.
        /// </summary>
        void Cat_Trans_Data()
        {
            var s_send_passwd_msg = new StringBuilder();

            m_clsSerialCat.SetSendData("term_id", m_clsRecvJson.TERM_ID);
            m_clsSerialCat.SetSendData("work_type", m_clsRecvJson.WORK_CODE);
            m_clsSerialCat.SetSendData("tx_type", m_clsRecvJson.TX_TYPE);

            if (m_ePROC_CODE == ENUM_CAT_PROC_CD.E24 || m_ePROC_CODE == ENUM_CAT_PROC_CD.E25) //제로페이
            {
                // Zero-pay track_2 is TRANS_CODE, the U+000F control character, then TRANS_NO;
                // other codes send OTC_NO when present, else ENC_DATA.
                m_clsSerialCat.SetSendData("track_2", $"{m_clsRecvJson.TRANS_CODE}{'\u000F'}{m_clsRecvJson.TRANS_NO}");
            }
            else if (string.IsNullOrEmpty(m_clsRecvJson.OTC_NO) == true)
            {
                m_clsSerialCat.SetSendData("track_2", m_clsRecvJson.ENC_DATA); //시스템에서 넘어온 정보
            }
            else
            {
                m_clsSerialCat.SetSendData("track_2", m_clsRecvJson.OTC_NO); //QR 바코드 정보
            }

			// GetPadData pads only non-empty values: INS_MON "3" → "03", TOT_AMT "15000" →
			// "000015000", while an empty value is sent empty.
			m_clsSerialCat.SetSendData("ins_mon", GetPadData(m_clsRecvJson.INS_MON, "할부개월"));
			m_clsSerialCat.SetSendData("cpx_flag", ClsString.NvlToBool(m_clsRecvJson.CPX_FLAG) ? "Y" : "N");
			m_clsSerialCat.SetSendData("tot_amt", GetPadData(m_clsRecvJson.TOT_AMT, "금액"));
			m_clsSerialCat.SetSendData("org_amt", GetPadData(m_clsRecvJson.ORG_AMT, "금액"));
			m_clsSerialCat.SetSendData("duty_amt", GetPadData(m_clsRecvJson.DUTY_AMT, "금액"));
			m_clsSerialCat.SetSendData("svc_amt", GetPadData(m_clsRecvJson.SVC_AMT, "금액"));
			m_clsSerialCat.SetSendData("tax_amt", GetPadData(m_clsRecvJson.TAX_AMT, "금액"));

			switch (m_eWORK_CODE)
			{
			    case ENUM_WORK_CD.CANCEL:
			    case ENUM_WORK_CD.SCH_CANCEL:
			    case ENUM_WORK_CD.NEXTCANCEL:
			    case ENUM_WORK_CD.INQCANCEL:
					// Cancel work codes only: the original date is cut to its first 6 bytes with
					// SubStringB, plus both approval numbers.
					m_clsSerialCat.SetSendData("otx_date", ClsString.SubStringB(m_clsRecvJson.OTX_DT, 0, 6));
					m_clsSerialCat.SetSendData("auth_no", m_clsRecvJson.AUTH_NO);
					m_clsSerialCat.SetSendData("point_auth_no", m_clsRecvJson.POINT_AUTH_NO);
					break;
			}

			m_clsSerialCat.SetSendData("oil_kind", m_clsRecvJson.OIL_KIND);
			m_clsSerialCat.SetSendData("oil_code", m_clsRecvJson.OIL_CODE);
			m_clsSerialCat.SetSendData("oil_meter", m_clsRecvJson.OIL_METER);
			m_clsSerialCat.SetSendData("oil_price", GetPadData(m_clsRecvJson.OIL_PRICE, "금액"));
			m_clsSerialCat.SetSendData("oil_credit_date", m_clsRecvJson.OIL_CREDIT_DATE);

			// PadLeft(1, '0') only turns an empty code into "0"; longer values pass unchanged.
			m_clsSerialCat.SetSendData("print_code", m_clsRecvJson.PRINT_CODE.PadLeft(1, '0'));
			m_clsSerialCat.SetSendData("print_type", m_clsRecvJson.PRINT_TYPE.PadLeft(1, '0'));
			m_clsSerialCat.SetSendData("print_msg_1", m_clsRecvJson.PRINT_MSG_1);
			m_clsSerialCat.SetSendData("print_msg_2", m_clsRecvJson.PRINT_MSG_2);
			m_clsSerialCat.SetSendData("print_msg_3", m_clsRecvJson.PRINT_MSG_3);
			m_clsSerialCat.SetSendData("print_msg_4", m_clsRecvJson.PRINT_MSG_4);
			m_clsSerialCat.SetSendData("sign_res_yn", ClsString.NvlToBool(m_clsRecvJson.SIGN_RES_YN) ? "Y" : "N");
			m_clsSerialCat.SetSendData("pos_amt_yn", ClsString.NvlToBool(m_clsRecvJson.POS_AMT_YN) ? "Y" : "N");
			
            m_clsSerialCat.SetSendData("reserved", m_clsRecvJson.RESERVED);
			m_clsSerialCat.SetSendData("sign_data", m_clsRecvJson.SIGN_REQ_DATA);
			m_clsSerialCat.SetSendData("tax_info", m_clsRecvJson.TAX_INFO);
			m_clsSerialCat.SetSendData("user_data", m_clsRecvJson.USER_DATA);
			m_clsSerialCat.SetSendData("mc_code", m_clsRecvJson.MC_CODE);
			m_clsSerialCat.SetSendData("mc_data", m_clsRecvJson.MC_DATA);
			m_clsSerialCat.SetSendData("reserved_1", m_clsRecvJson.RESERVED_1);
			m_clsSerialCat.SetSendData("reserved_2", m_clsRecvJson.RESERVED_2);
			m_clsSerialCat.SetSendData("reserved_3", m_clsRecvJson.RESERVED_3);

			switch (m_ePROC_CODE)
			{
                case ENUM_CAT_PROC_CD.E05: //IC카드현금취소
                case ENUM_CAT_PROC_CD.E18: //IC카드현금취소
					// passwd is two characters, the first byte of CASH_GBN and of CANCEL_CD, each
					// "0" when empty; e.g. CASH_GBN "S" rewritten to "0" with CANCEL_CD "1" gives
					// "01".
					s_send_passwd_msg.Append(ClsString.SubStringB(m_clsRecvJson.CASH_GBN, 0, 1).PadLeft(1, '0')); //IC카드현금거래 사업자,소득공제구분, 현금취소:0
					s_send_passwd_msg.Append(ClsString.SubStringB(m_clsRecvJson.CANCEL_CD, 0, 1).PadLeft(1, '0')); //현금취소 취소구분, pipe 로 입력받은 값 그대로 송신
					m_clsSerialCat.SetSendData("passwd", s_send_passwd_msg.ToString());
					break;

                case ENUM_CAT_PROC_CD.E24: //제로페이
                case ENUM_CAT_PROC_CD.E25: //제로페이 취소

                    // Zero-pay sets passwd only when TRANS_CODE equals the description of
                    // ENUM_PROC_CD.C01; otherwise no passwd is set here.
                    if (m_clsRecvJson.TRANS_CODE == ClsString.ToEDesc(ENUM_PROC_CD.C01)) //제로페이는 사업자번호를 전문에 보내는데 소득공제에 관한 필드가 있음, 기본 '1'로 되있지만 수정할수 있도록 여지를 둠
					{
						s_send_passwd_msg.Append(ClsString.SubStringB(m_clsRecvJson.CASH_GBN, 0, 1).PadLeft(1, '0')); //제로페이
						s_send_passwd_msg.Append(ClsString.SubStringB(m_clsRecvJson.CANCEL_CD, 0, 1).PadLeft(1, '0')); //제로페이 취소
						m_clsSerialCat.SetSendData("passwd", s_send_passwd_msg.ToString());
					}
					break;
				case ENUM_CAT_PROC_CD.E11: //매출집계실시간
					m_clsSerialCat.SetSendData("sum_gbn1", m_clsRecvJson.SUM_GBN_1.PadLeft(1, '0'));
					m_clsSerialCat.SetSendData("sum_gbn2", m_clsRecvJson.SUM_GBN_2.PadLeft(1, '0'));
					m_clsSerialCat.SetSendData("sum_gbn3", m_clsRecvJson.SUM_GBN_3.PadLeft(1, '0'));
					m_clsSerialCat.SetSendData("sum_gbn4", m_clsRecvJson.SUM_GBN_4.PadLeft(1, '0'));
					m_clsSerialCat.SetSendData("sum_start_dt", m_clsRecvJson.SUM_START_DT);
					m_clsSerialCat.SetSendData("sum_end_dt", m_clsRecvJson.SUM_END_DT);
					break;

                case ENUM_CAT_PROC_CD.E08: //카드번호서명보기(단종)
                case ENUM_CAT_PROC_CD.E09: //서명보기
                case ENUM_CAT_PROC_CD.E10: //매출/취소(상세)
					m_clsSerialCat.SetSendData("print_msg_1", m_clsRecvJson.SIGNPAD_MSG_1);
					m_clsSerialCat.SetSendData("print_msg_2", m_clsRecvJson.SIGNPAD_MSG_2);
					m_clsSerialCat.SetSendData("print_msg_3", m_clsRecvJson.SIGNPAD_MSG_3);
					m_clsSerialCat.SetSendData("print_msg_4", m_clsRecvJson.SIGNPAD_MSG_4);
					// E09 with SCH_APPROVE is sent as an APPROVE work type with masking_cdno "P";
					// E10 sends ENC_DATA as masking_cdno; E08 sets neither.
					if (m_ePROC_CODE == ENUM_CAT_PROC_CD.E09 && m_eWORK_CODE == ENUM_WORK_CD.SCH_APPROVE)
					{
						m_clsSerialCat.SetSendData("work_type", ClsString.ToEDesc(ENUM_WORK_CD.APPROVE));
						m_clsSerialCat.SetSendData("masking_cdno", "P");
					}
					else if (m_ePROC_CODE == ENUM_CAT_PROC_CD.E10)
					{
						m_clsSerialCat.SetSendData("masking_cdno", m_clsRecvJson.ENC_DATA);
					}
					break;
                case ENUM_CAT_PROC_CD.E23: //바코드 승인
					m_clsSerialCat.SetSendData("print_msg_1", m_clsRecvJson.PRINT_MSG_1);
					m_clsSerialCat.SetSendData("print_msg_2", m_clsRecvJson.PRINT_MSG_2);
					m_clsSerialCat.SetSendData("print_msg_3", m_clsRecvJson.PRINT_MSG_3);
					m_clsSerialCat.SetSendData("print_msg_4", m_clsRecvJson.PRINT_MSG_4);
					m_clsSerialCat.SetSendData("reserved", m_clsRecvJson.RESERVED);
					break;
                case ENUM_CAT_PROC_CD.E21: //해외캐피탈직불카드IC거래   
					// Fixed-width check block: CHK_TYPE right-aligned in 1, then CHK_NO, CHK_ACC
					// and CHK_ID left-aligned in 16, 6 and 13, at least 36 characters; longer
					// values are not cut. CHK_NO "1234" becomes "1234" plus 12 spaces.
					var strChkInfo = $"{m_clsRecvJson.CHK_TYPE,1}{m_clsRecvJson.CHK_NO,-16}{m_clsRecvJson.CHK_ACC,-6}{m_clsRecvJson.CHK_ID,-13}";
					m_clsSerialCat.SetSendData("track_2", strChkInfo);
					// Padded directly rather than through GetPadData, so an empty CHK_AMT is sent
					// as nine zeros.
					m_clsSerialCat.SetSendData("tot_amt", m_clsRecvJson.CHK_AMT.PadLeft(9, '0'));
					m_clsSerialCat.SetSendData("oil_credit_date", m_clsRecvJson.CHK_DATE);
					break;
            }

			// Point codes send MP_GBN in place of the installment months. For E14, save work codes
			// send POINT_CASH_GBN as passwd, or "2" when empty; use and sale codes send PASS_WD;
			// other work codes add no passwd here.
			if (m_ePROC_CODE == ENUM_CAT_PROC_CD.E14 || m_ePROC_CODE == ENUM_CAT_PROC_CD.E15)
			{
				m_clsSerialCat.SetSendData("ins_mon", m_clsRecvJson.MP_GBN);
				if (m_ePROC_CODE == ENUM_CAT_PROC_CD.E14)
				{
					if (m_eWORK_CODE == ENUM_WORK_CD.APPSAVE || m_eWORK_CODE == ENUM_WORK_CD.CANSAVE)
					{
						if (string.IsNullOrEmpty(m_clsRecvJson.POINT_CASH_GBN) == true)
							m_clsSerialCat.SetSendData("passwd", "2");
						else m_clsSerialCat.SetSendData("passwd", m_clsRecvJson.POINT_CASH_GBN);
					}
					else if (m_eWORK_CODE == ENUM_WORK_CD.APPUSE || m_eWORK_CODE == ENUM_WORK_CD.CANUSE || m_eWORK_CODE == ENUM_WORK_CD.APPSALE || m_eWORK_CODE == ENUM_WORK_CD.CANSALE)
						m_clsSerialCat.SetSendData("passwd", m_clsRecvJson.PASS_WD);
				}
			}
		}

        /// <summary>
        /// "할부개월" pads to 2 digits and "금액" to 9, each only when the value is non-empty; other
        /// types and empty values return unchanged. A null value reaches .Length and throws for the
        /// two known types.
        /// </summary>
        public string GetPadData(string strData, string strType = "")
		{
			switch (strType)
			{
			    case "할부개월":
			        if (strData.Length > 0) return strData.PadLeft(2, '0');
			        break;

			    case "금액":
			        if (strData.Length > 0) return strData.PadLeft(9, '0');
			        break;

			    default: break;
			}

			return strData;
		}


		public void Biz_Res_Send_Success()
		{
			// "0000" with the VCAT result type marks success, and the terminal's reader info is
			// attached.
			m_clsSendJson.SetResData("0000", ENUM_RES_CODE.VCAT);
			Biz_Res_Send_Data(m_clsSerialCat);
		}

		public void Biz_Res_Send_Error(string param_s_rescd)
		{
			// A "0000" passed in as an error becomes XX99, so an error reply never carries the
			// success code.
			if (param_s_rescd == "0000")
				m_clsSendJson.SetResData("XX99", ENUM_RES_CODE.CAT); //거래시도중 오류가 발생하였습니다
			else
				m_clsSendJson.SetResData(param_s_rescd, ENUM_RES_CODE.CAT);

			Biz_Res_Send_Data(m_clsSerialCat);
		}

		/// <summary>
		/// Order: close the progress popup when CAT_TRANS_POPUP_YN is set, attach reader info,
		/// SplitResMsg builds the reply, send it once, then release the session. A repeat call
		/// skips the send but still calls ExitMain.
		/// </summary>
		public void Biz_Res_Send_Data(ClsSerialTcpCat p_cls_serial = null)
		{

            if (ClsString.NvlToBool(m_clsRecvJson.CAT_TRANS_POPUP_YN) == true)
				ClsMassge.EndProcMsg();

			//QWP 자기장비정보 전송
			if (p_cls_serial != null)
			{
				//조회용단말정보
				m_clsSendJson.READER_INFO = new ClsReaderInfo() { READER_PORT = p_cls_serial.PortNum.ToString(), READER_CERT_ID = p_cls_serial.GetRecvData("cat_model"), READER_FIRM_VER = p_cls_serial.GetRecvData("cat_firm_ver") };
			}

			//응답전문 설정하기
			m_clsSendJson.SplitResMsg();

			// Clearing the socket after sending keeps a second call, such as a late event after an
			// error reply, from sending twice.
			if (m_clsClientSocket != null)
            {
				//QWP 자기장비정보 전송
				m_clsClientSocket.ClientSendData(m_clsSendJson, App.g_clsCatConnData, true);
				m_clsClientSocket = null;
			}
			// Uses the CONN_ID captured by the field initialiser when this object was created, so
			// only that session is released.
			App.g_clsCatConnData.ExitMain(m_sConnID);
		}
	}
}
