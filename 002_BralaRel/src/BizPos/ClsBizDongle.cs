/*
 * Builds device commands for a card-reader dongle and a sign/PIN pad, and sends them over a
 * ClsSerial connection. Almost every method follows the same sequence: reset the serial's request
 * state with Init, load named fields with SetSendData (or SetSaveData), then call DongleTrans with
 * a two-character command code. The method returns true only when DongleTrans succeeds; any
 * exception is logged and becomes false. A0, A1, 4A and 8A also subscribe a ClsBizDongleEvent
 * handler to Event_dongle_result after a successful send. A1, 4A and 8A report an "R105" error
 * through the serial's m_clsBizMain on failure, and most transaction timeouts are the pay data's
 * TimeOut plus 10.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using static BralaRel.Define.ClsEnum;

namespace BralaRel.BizPos
{
	/// <summary>
	/// Holds no fields of its own; all request state lives in the ClsSerial instance passed to each
	/// method.
	/// </summary>
	public static class ClsBizDongle
	{		
		/// <summary>
		/// Dongle [A0]
		/// </summary>
		public static bool Dongle_CMD_A0(ClsSerial p_cls_serial, bool param_b_event = true, int nTimeOut = 2)
		{
			bool b_ret = false;

			// A null serial returns false before Init, without logging and without subscribing any
			// handler.
			if (p_cls_serial == null)
			{				
				return false;
			}

			try
			{
				// Init with TYPE_SPEC.NULL and an empty string runs before any field is set, in
				// every method here; new SetSendData calls must stay after it.
				p_cls_serial.Init(TYPE_SPEC.NULL, "");

				// The timeout goes out as decimal text, so the default of 2 is sent as "2".
				p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString()); //dial up timeout 2s : Dongle

				// Send Data!!
				if (p_cls_serial.DongleTrans("A0", false))
				{
					// The result handler is attached only after a successful send and only when
					// param_b_event is true; with false the caller must handle the A0 result
					// itself.
					if (param_b_event)
						p_cls_serial.Event_dongle_result += ClsBizDongleEvent.Event_Dongle_CMD_A0;

					b_ret = true;
				}
            }
			catch (Exception ex)
			{
				// Exceptions end up here and leave b_ret false, so the caller sees the same result
				// as a failed send.
				ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
			}  

			return b_ret;
		}

		/// <summary>
		/// Dongle [A0-A]
		/// </summary>
		public static bool DongleEnd_CMD_AO(ClsSerial p_cls_serial, bool param_b_sync = false)
		{
			bool b_ret = false;

			if (p_cls_serial == null)
			{
				return false;
			}

			try
			{
				// Hands the whole end request to ClsSerial.DongleEnd_CMD_AO with the sync flag;
				// there is no Init or field setup on this path.
				b_ret = p_cls_serial.DongleEnd_CMD_AO(param_b_sync);
            }
			catch (Exception ex)
			{
				ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
			}			

            return b_ret;
        }

		/// <summary>
        /// Dongle [6A] 현금영수증 처리요청
        /// </summary>
        public static bool Dongle_CMD_6A(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool param_b_init = true)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_clsPayData == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // The timeout is 5 unless PayOnTrType is "0", in which case it is TimeOut + 10;
                // for example, TimeOut 30 gives "40".
                int nTimeOut = 5;
				if (p_clsPayData.PayOnTrType == "0") // 직접발급
					nTimeOut = p_clsPayData.TimeOut + 10;

				p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
				p_cls_serial.SetSendData("strTrType", p_clsPayData.PayOnTrType);
				p_cls_serial.SetSendData("strTermId", p_clsPayData.TermId);
				// PadLeft fills the amount with leading zeros to nine characters, so "15000"
				// becomes "000015000"; a value longer than nine characters is sent unchanged.
				p_cls_serial.SetSendData("strRqAmt", p_clsPayData.TOTAmt.PadLeft(9, '0'));
				// The request time is the local clock as 14 digits, for example "20240101093000"
				// style yyyyMMddHHmmss text.
				p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
				p_cls_serial.SetSendData("strEMVData", p_clsPayData.EMV_Data);			// 현금영수증 신분확인번호.ICCINF

				// Send Data!!
				if (p_cls_serial.DongleTrans("6A", param_b_init))
                {
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
		}
		
		/// <summary>
        /// Dongle [A6] IC 자기 분기 선택
        /// </summary>
		public static bool Dongle_CMD_A6(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool param_b_CheckICPin, bool param_b_init)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_clsPayData == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // strTimeOut is set from TimeOut + 10 first and may be set again below for key-in.
                int nTimeOut = p_clsPayData.TimeOut + 10;

				p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
				p_cls_serial.SetSendData("strTrType", p_clsPayData.TrType);

				//"0":IC, "1":KEY, "2":패드유, "3":MSR
				string s_TxType = "0";
				// The branches are checked in order: TrType "3" first, then KEY_IN, then the
				// PIN-pad check; if none applies, strTxType stays "0".
				if (p_clsPayData.TrType == "3")
                {
					s_TxType = "2";
					// In this branch strTxType becomes "2", and strEncTrack2 is filled from
					// TOTAmt.
					p_cls_serial.SetSendData("strEncTrack2", p_clsPayData.TOTAmt);
				}
				else if (p_clsPayData.TX_Type == ENUM_TX_TYPE.KEY_IN)
                {
					// The key-in branch sets strTrType and strTimeOut a second time, to "1" and
					// "3", after the values set above.
					s_TxType = "1";
					p_cls_serial.SetSendData("strTrType", "1");
					nTimeOut = 3;
					p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
					p_cls_serial.SetSendData("strEncTrack2", p_clsPayData.TRACK2);
				}
				else if (param_b_CheckICPin)
				{
					// The pad check uses the port number and the dongle's reported "strSwName";
					// strTxType becomes "2" only when the check returns true.
					var b_CheckPad = ClsDefine.Check_IC_PIN_Pad(p_cls_serial.PortNum, p_cls_serial.GetDongleInfo("strSwName"));
					if (b_CheckPad)
						s_TxType = "2";
				}

				p_cls_serial.SetSendData("strTxType", s_TxType);
				p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
				p_cls_serial.SetSendData("strETC", p_clsPayData.Etc_Info);

				// Send Data!!
				if (p_cls_serial.DongleTrans("A6", param_b_init))
				{
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
		}		

		/// <summary>
		/// Dongle [A7] IC거래 - R05
		/// </summary>
		public static bool Dongle_CMD_A7(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool param_b_init = true)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_clsPayData == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // A7 uses the field name strIcTrType rather than strTrType for the same TrType
                // value.
                int nTimeOut = p_clsPayData.TimeOut + 10;

				p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
				p_cls_serial.SetSendData("strIcTrType", p_clsPayData.TrType);
				p_cls_serial.SetSendData("strTermId", p_clsPayData.TermId);
				p_cls_serial.SetSendData("strRqAmt", p_clsPayData.TOTAmt.PadLeft(9, '0'));
				p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));

                // strETC stays empty when TrType is "2", and also when RF and multi-card are both
                // false and the barcode reader is in use.
                string s_Etc_Info = string.Empty;
				if (p_clsPayData.TrType != "2")	// 취소거래
				{
					// Examples: RF only with the barcode reader in use gives "Y"; RF with no
					// barcode reader gives "Y|N|N"; no RF with multi-card and no barcode reader
					// gives "N|Y|N".
					if (p_clsPayData.IC_RF 
                        || p_clsPayData.IC_MultiCard
                        || !p_clsPayData.Reader_Barcode_Use
                        )
                    {
                        // #203550 삼성페이 가맹점(통합테스트下가맹점) 양수카드사용 포스 A7 거래시 2카드가 이상함
                        s_Etc_Info = p_clsPayData.IC_RF ? "Y" : "N";
                        // With multi-card the string gets "|Y", plus "|N" only when the barcode
                        // reader is not used; without multi-card it gets "|N|N" or nothing.
                        if (p_clsPayData.IC_MultiCard)
                        {
                            s_Etc_Info += "|Y";
                            s_Etc_Info += !p_clsPayData.Reader_Barcode_Use ? "|N" : "";
                        }
                        else
                            s_Etc_Info += !p_clsPayData.Reader_Barcode_Use ? "|N|N" : "";
                    }
				}
				p_cls_serial.SetSendData("strETC", s_Etc_Info);		// [RF 여부 Y/N][양수카드여부 Y/N]

				// Send Data!!
				if (p_cls_serial.DongleTrans("A7", param_b_init))
                {
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
		}

		/// <summary>
        /// Dongle [A8] 직접거래
        /// </summary>
	    public static bool Dongle_CMD_A8(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool param_b_init = true)
	    {
		    bool b_ret = false;

            if (p_cls_serial == null || p_clsPayData == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                int nTimeOut = p_clsPayData.TimeOut + 10;

				p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
				p_cls_serial.SetSendData("strIcTrType", p_clsPayData.TrType);
				p_cls_serial.SetSendData("strTermId", p_clsPayData.TermId);
				p_cls_serial.SetSendData("strRqAmt", p_clsPayData.TOTAmt.PadLeft(9, '0'));
				p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
				// A8 sends the same fields as A7, except that AID_Index is added and no strETC is
				// built.
				p_cls_serial.SetSendData("strAidIndex", p_clsPayData.AID_Index);
				
				// Send Data!!
				if (p_cls_serial.DongleTrans("A8", param_b_init))
                {
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
		}

		/// <summary>
        /// Dongle [A9] EMV 정보
        /// </summary>
		public static bool Dongle_CMD_A9(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool param_b_init = true)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_clsPayData == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // The EMV information request uses a fixed 5-second timeout and carries only the
                // EMV data.
                p_cls_serial.SetSendData("strTimeOut", "5");
				p_cls_serial.SetSendData("strEMVData", p_clsPayData.EMV_Data);

				// Send Data!!
				if (p_cls_serial.DongleTrans("A9", param_b_init))
                {
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
		}

        /// <summary>
        /// Dongle [1A] 선불카드 잔액조회거래
        /// </summary>
        public static bool Dongle_CMD_1A(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool param_b_init = true)
        {
            bool b_ret = false;

            // Neither argument is null-checked here; a null serial or pay data throws inside the
            // try, is logged, and returns false.
            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                int nTimeOut = p_clsPayData.TimeOut + 10;

                p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
                p_cls_serial.SetSendData("strTermId", p_clsPayData.TermId);
                p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));

                // Send Data!!
                if (p_cls_serial.DongleTrans("1A", param_b_init))
                {
                    b_ret = true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
        }

		/// <summary>
        /// Dongle [2A] 카드정보(+비밀번호) 데이터 요청
        /// </summary>
		public static bool Dongle_CMD_2A(ClsSerial p_cls_serial, ClsPayData p_clsPayData, string param_s_pass, bool param_b_init = true)
		{
			bool b_ret = false;

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                int nTimeOut = p_clsPayData.TimeOut + 10;

				p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
				p_cls_serial.SetSendData("strTermId", p_clsPayData.TermId);
				p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
				// The account index is always "00" in this request.
				p_cls_serial.SetSendData("strAccIdx", "00");

				// Only TrType "0" sends the random number and the encrypted password; any other
				// TrType sends only strTrType "1".
				if (p_clsPayData.TrType == "0")
                {
					p_cls_serial.SetSendData("strTrType", "0");
					// A caller-supplied password is sent as strEncPw unchanged.
					if (!string.IsNullOrEmpty(param_s_pass))
                    {
						p_cls_serial.SetSendData("strRndN", p_clsPayData.MaskCardNo);	// 6 or 6:0 or 6~계측
						p_cls_serial.SetSendData("strEncPw", param_s_pass);
					}
                    else
                    {
						p_cls_serial.SetSendData("strRndN", p_clsPayData.MaskCardNo);
                        string s_pass;
                        // With no password given, one is built from MaskCardNo and "0000"; if
                        // MakePinCrypt returns false, strEncPw is not set but the 2A command is
                        // still sent.
                        if ( ClsCrypto.MakePinCrypt(p_clsPayData.MaskCardNo, "0000", out s_pass) )
							p_cls_serial.SetSendData("strEncPw", s_pass);
					}
				}
                else
                {
					p_cls_serial.SetSendData("strTrType", "1");
				}

				// Send Data!!
				if (p_cls_serial.DongleTrans("2A", param_b_init))
                {
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
		}

		/// <summary>
        /// Dongle [A1] EMV 인테리티 체크로직
        /// </summary>
		public static bool Dongle_CMD_A1(ClsSerial p_cls_serial, ENUM_REQ_INFO info = ENUM_REQ_INFO.POS)
		{
			bool b_ret = false;

            if (p_cls_serial == null)
            {
                return false;
            }

            // The XML path is chosen from m_nSpec_Type before Init runs below, because Init is
            // called with TYPE_SPEC.NULL.
            string s_xmlFile;

            // NFC Spec Check
            if (p_cls_serial.m_nSpec_Type == TYPE_SPEC.NFC)
                s_xmlFile = ClsConfig.m_sNFC_IntegrityXMLPath;
            else
                s_xmlFile = ClsConfig.m_sIC_IntegrityXMLPath;

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                p_cls_serial.SetSendData("strTimeOut", "5");
				// INFO and the XML path go through SetSaveData, not SetSendData; info.ToEDesc()
				// supplies the text for the requester.
				p_cls_serial.SetSaveData("strINFO", info.ToEDesc());         //요청 application 정보 (1:POS, 0:AOS)
				p_cls_serial.SetSaveData("strXMLFile", s_xmlFile);

                // Send Data!!
                if ( p_cls_serial.DongleTrans("A1", true) )
                {
					// The A1 result handler is attached only after DongleTrans succeeds; the init
					// flag is fixed at true here.
					p_cls_serial.Event_dongle_result += ClsBizDongleEvent.Event_Dongle_CMD_A1;
                    b_ret = true;
                }
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }
            finally
            {
				// This runs after both a failed send and an exception. A null serial returns
				// before the try, so it never reaches this block.
				if (!b_ret)
                {
                    ClsLog.Log(Log_LevelsT.ERROR, Log_RolesT.SERIAL, $"[COM{p_cls_serial.PortNum}] [{"실패"}]");
					// The R105 error is sent back only when POS made the request; the integrity
					// XML below is written for every requester with code "99".
					if (info == ENUM_REQ_INFO.POS)
                    {
						// 에러 전문 전송
						p_cls_serial.m_clsBizMain.Biz_Res_Send_Error("R105");
					}

					// Integrity_log.xml
					ClsConfig.m_clsIntegrityXML.WriteXML(s_xmlFile, p_cls_serial.PortNum.ToString(), info, "99", "요청실패");
				}           
			}

            return b_ret;
		}
		
		/// <summary>
        /// Dongle [4A] 서명/패스워드패드 버전 요청(DB214401 이상)
        /// </summary>
		public static bool Dongle_CMD_4A(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool pamra_b_Init)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_clsPayData == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // The 4A request uses a fixed 5-second timeout written through string
                // interpolation.
                p_cls_serial.SetSendData("strTimeOut", $"{5}");
				p_cls_serial.SetSendData("strTermId", p_clsPayData.TermId);
				p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
				// strETC carries MST_YN as given.
				p_cls_serial.SetSendData("strETC", p_clsPayData.MST_YN);

				// Send Data!!
				if (p_cls_serial.DongleTrans("4A", pamra_b_Init))
                {
					p_cls_serial.Event_dongle_result += ClsBizDongleEvent.Event_Dongle_CMD_4A;
                    b_ret = true;
                }					
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }
            finally
            {
				// Any failure, whether a false send or an exception, sends R105 through
				// m_clsBizMain.
				if (!b_ret)
					p_cls_serial.m_clsBizMain.Biz_Res_Send_Error("R105");
			}
			
            return b_ret;
		}
		
		/// <summary>
        /// Dongle [8A] 리더기 제어
        /// </summary>
	    public static bool Dongle_CMD_8A(ClsSerial p_cls_serial, ClsPayData p_clsPayData)
	    {
		    bool b_ret = false;

            if (p_cls_serial == null || p_clsPayData == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // Reader control uses a fixed 7-second timeout and always passes true as the init
                // flag.
                p_cls_serial.SetSendData("strTimeOut", "7");
				p_cls_serial.SetSendData("strReaderCtrl", p_clsPayData.ReaderCtrl);
                p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));

				// Send Data!!
				if (p_cls_serial.DongleTrans("8A", true))
                {
					p_cls_serial.Event_dongle_result += ClsBizDongleEvent.Event_Dongle_CMD_8A;
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }
            finally
            {
				// As with 4A, every failed or thrown attempt reports R105.
				if (!b_ret)
					p_cls_serial.m_clsBizMain.Biz_Res_Send_Error("R105");
			}
			
            return b_ret;
	    }

		/// <summary>
		/// Dongle [9A] 가상계좌
		/// </summary>
		public static bool Dongle_CMD_9A(ClsSerial p_cls_serial, ClsPayData p_clsPayData, bool param_b_init = true)
		{
			bool b_ret = false;

			if (p_cls_serial == null || p_clsPayData == null)
			{
				return false;
			}

			try
			{
				p_cls_serial.Init(TYPE_SPEC.NULL, "");

				int nTimeOut = p_clsPayData.TimeOut + 10;

				p_cls_serial.SetSendData("strTimeOut", nTimeOut.ToString());
				// strTrType is always "0" here; the pay data's TrType is not used, and only its
				// TimeOut is read.
				p_cls_serial.SetSendData("strTrType", "0");
				p_cls_serial.SetSendData("strRqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));				

				// Send Data!!
				if (p_cls_serial.DongleTrans("9A", param_b_init))
				{
					b_ret = true;
				}
			}
			catch (Exception ex)
			{
				ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
			}

			return b_ret;
		}

		/// <summary>
        /// Dongle [SignPAD-A3] 비밀번호 패드 - 비밀번호 암호화 단순화
        /// </summary>
		public static bool SignPAD_CMD_A3(ClsSerial p_cls_serial, ClsSignPadData p_cls_data, bool param_b_init = true)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_cls_data == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // The PIN pad gets a fixed timeout of 1200.
                p_cls_serial.SetSendData("strTimeOut", $"{1200}");
				// MaskPin true sends "0", false sends "1".
				if (p_cls_data.MaskPin)
					p_cls_serial.SetSendData("strPinDisFlag", "0");
				else
					p_cls_serial.SetSendData("strPinDisFlag", "1");

				p_cls_serial.SetSendData("strPinMaxLen", $"{p_cls_data.PinMaxLen}");
                p_cls_serial.SetSendData("strPinMsgTime", "2");

                // Defaults apply only when Msg1 is empty, and they then overwrite Msg2 and Msg3
                // even if those were set; the defaults are written back into p_cls_data, so the
                // caller sees them afterward.
                if (string.IsNullOrEmpty(p_cls_data.SignPadMsg1))
                {
					p_cls_data.SignPadMsg1 = "입력후확인키입력";
					// EncPin chooses between the two default texts for the second message line.
					if (p_cls_data.EncPin)
						p_cls_data.SignPadMsg2 = "비밀번호 처리중";
					else
						p_cls_data.SignPadMsg2 = "개인정보 처리중";
					p_cls_data.SignPadMsg3 = "잠시 기다리세요";
				}

				p_cls_serial.SetSendData("strMsg1", p_cls_data.SignPadMsg1);
				p_cls_serial.SetSendData("strMsg2", p_cls_data.SignPadMsg2);
				p_cls_serial.SetSendData("strMsg3", p_cls_data.SignPadMsg3);
				// Msg4 is never defaulted and is sent as the caller left it.
				p_cls_serial.SetSendData("strMsg4", p_cls_data.SignPadMsg4);

                // Send Data!!
				if (p_cls_serial.DongleTrans("A3", param_b_init))
                {
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.SERIAL, ex.ToString());
            }

            return b_ret;
	
		}

		/// <summary>
        /// Dongle [SignPAD-A4] 비밀번호 암호화 요청
        /// </summary>
		public static bool SignPAD_CMD_A4(ClsSerial p_cls_serial, ClsSignPadData p_cls_data, bool param_b_init = true)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_cls_data == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                p_cls_serial.SetSendData("strTimeOut", $"{1200}");
				p_cls_serial.SetSendData("strPinMsgTime", "2");

				// Unlike A3, each of the first three messages is defaulted on its own, and the
				// defaults are also stored back into p_cls_data.
				if (string.IsNullOrEmpty(p_cls_data.SignPadMsg1))
					p_cls_data.SignPadMsg1 = "입력후확인키입력";

                if (string.IsNullOrEmpty(p_cls_data.SignPadMsg2))
                    p_cls_data.SignPadMsg2 = "비밀번호 처리중";

                if (string.IsNullOrEmpty(p_cls_data.SignPadMsg3))
                    p_cls_data.SignPadMsg3 = "잠시 기다리세요";

				// CardNo passes through ClsString.CardNo6to0, and the result is sent as
				// strMaskCardNo.
				string s_MaskCardNo = ClsString.CardNo6to0(p_cls_data.CardNo);
				p_cls_serial.SetSendData("strMaskCardNo", s_MaskCardNo);		//6자리 카드번호
				// The work key index and work key fields are fixed values here, not taken from
				// p_cls_data.
				p_cls_serial.SetSendData("strWorkKeyIdx", "00");	//WorkKey index
				p_cls_serial.SetSendData("strWorkKey", "YOUR_WORKKEY_HEX");		//WorkKey 16 HEX

				//최소입력길이
				p_cls_serial.SetSendData("strPinMinLen", $"{p_cls_data.PinMinLen}");
                //최대입력길이
                p_cls_serial.SetSendData("strPinMaxLen", $"{p_cls_data.PinMaxLen}");

				p_cls_serial.SetSendData("strMsg1", p_cls_data.SignPadMsg1);
				p_cls_serial.SetSendData("strMsg2", p_cls_data.SignPadMsg2);
				p_cls_serial.SetSendData("strMsg3", p_cls_data.SignPadMsg3);
				p_cls_serial.SetSendData("strMsg4", p_cls_data.SignPadMsg4);
                
                // Send Data!!
				if (p_cls_serial.DongleTrans("A4", param_b_init))
                {
					b_ret = true;
				}
            }
            catch (Exception ex)
            {
                // Sign-pad failures are logged under the FUNC role, while the dongle commands
                // above use SERIAL.
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return b_ret;
		}
		
		/// <summary>
        /// Dongle [C2] EMV 간편결제 대기거래
        /// </summary>
		public static bool SignPAD_CMD_C2(ClsSerial p_cls_serial, ClsSignPadData p_cls_data, bool param_b_init = true)
		{
			bool b_ret = false;

            if (p_cls_serial == null || p_cls_data == null)
            {
                return false;
            }

            try
            {
                p_cls_serial.Init(TYPE_SPEC.NULL, "");

                // The wait time is the sign-pad data's TimeOut + 10; for example, 20 gives "30".
                int nTimeOut = p_cls_data.TimeOut + 10;

				p_cls_serial.SetSendData("strTimeOut", $"{nTimeOut}");

				// Only Msg1 gets a default; Msg2 to Msg4 are sent as the caller set them.
				if (string.IsNullOrEmpty(p_cls_data.SignPadMsg1))
					p_cls_data.SignPadMsg1 = "간편결제 대기중";

				p_cls_serial.SetSendData("strMsg1", p_cls_data.SignPadMsg1);
				p_cls_serial.SetSendData("strMsg2", p_cls_data.SignPadMsg2);
				p_cls_serial.SetSendData("strMsg3", p_cls_data.SignPadMsg3);
				p_cls_serial.SetSendData("strMsg4", p_cls_data.SignPadMsg4);

				// Send Data!!
				if (p_cls_serial.DongleTrans("C2", param_b_init))
                {
					b_ret = true;
				}					
            }
            catch (Exception ex)
            {
                ClsLog.Log(Log_LevelsT.TOAST, Log_RolesT.FUNC, ex.ToString());
            }

            return b_ret;
		}
	}
}
