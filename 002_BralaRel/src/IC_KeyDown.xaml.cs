/*
 * Runs a three-step exchange with the shared serial device while the window is hidden. A3 comes
 * first, then a VAN call D03 whose output feeds A4, then a VAN call D04 whose output feeds A5.
 * Each step detaches the current result handler, attaches the next and restarts a timer one second
 * longer than the timeout value sent to the device. m_clsRecvJson and m_clsSendJson are created
 * once and passed to both VAN calls, so values produced by one call are available to the device
 * commands that follow. Every outcome ends in Exit, which stores the code and message in
 * App.g_clsPayData and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BralaRel.Data;
using BralaRel.Spec;
using BralaRel.Common;
using BralaRel.Define;
using BralaRel.BizPos;
using static BralaRel.Define.ClsEnum;

namespace BralaRel
{
    public partial class IC_KeyDown : Window
    {
        #region Param

        //????┬ÀýºÇ??
        private System.Int32 m_nTimeOut = 5;

        //???? ???¿Éµ¥ä?
        private System.Timers.Timer m_timer = new System.Timers.Timer();

        //???Ç©â×¸???? 
        private System.Boolean m_bTimer;

        //?£ï???────èñ°┤??ÿÿÇû?
        private ClsPayData m_clsPayData;

        //PinPad ?£ÿ??
        private ClsSerial m_cls_IC_Serial = null;

        /// <summary>
        /// Request and response objects handed to each ClsBizVAN. The receive side starts with the
        /// terminal id; the send side is read for the A4 and A5 fields.
        /// </summary>
        private ClsRecvJson m_clsRecvJson;
        private ClsSendJson m_clsSendJson;

        #endregion

        #region Init

        public IC_KeyDown()
        {
            InitializeComponent();
            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
            m_clsPayData = App.g_clsPayData;

            // TERM_ID is copied once here; a later change to App.g_clsPayData.TermId is not seen
            // by this window.
            m_clsRecvJson = new ClsRecvJson()
            {
                TERM_ID = m_clsPayData.TermId
            };
            m_clsSendJson = new ClsSendJson();
        }

        #endregion
        #region Form Event

        //???? ?£ÿ???¢©Á©¥?
        private void Window_Loaded(System.Object sender, RoutedEventArgs e)
        {
            System.Boolean b_ok = false;

            #region ?£ÿ?çÇ???▓âè§

            ClsFunc.SetWindowHide(this);

            #endregion

            // With no serial object, b_ok stays false and the window exits with R105. The same
            // happens when the A3 request cannot be sent.
            if (m_cls_IC_Serial != null) 
            {
                // CAT - ?£ÿ??? 
                m_cls_IC_Serial.Init();
                // CAT - ?£ÿ???? [ A3 ]
                m_cls_IC_Serial.SetSendData("strTimeOut", m_nTimeOut.ToString());								// ?¿Éú▓ä
                if (m_cls_IC_Serial.DongleTrans("A3", true) == true)
                {
                    m_cls_IC_Serial.Event_dongle_result += Event_Dongle_CMD_A3;
                    // 5 seconds gives a 6000 ms window timer, one second beyond the strTimeOut
                    // value sent to the device.
                    StartTimer((m_nTimeOut * 1000) + 1000);
                    b_ok = true;
                }
            }

            if (b_ok == false)
            {
                Exit("R105", ENUM_RES_CODE.VCAT);
                return;
            }

        }
        #endregion
        #region Timer
        //???? èKÇû?
        private void StartTimer(System.Int32 param_n_interval)
        {
            // Called at every step; stopping first detaches the old Elapsed handler, so each
            // restart leaves exactly one attached.
            StopTimer();

            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }
        //???? ?ÿ???
        private void StopTimer()
        {
            if (m_bTimer == true)
            {
                m_timer.Elapsed -= Timer_Elapsed;
                m_timer.Stop();
                m_bTimer = false;
            }
        }
        //???? Timer_Elapsed
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed fires on a pool thread; the call is moved to the dispatcher before closing
            // the window.
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                Dispatcher.BeginInvoke(new Action(() => Timer_Elapsed(sender, e)));
                return;
            }
            // Whichever step is pending, a timeout ends the whole exchange with R214.
            Exit("R214", ENUM_RES_CODE.VCAT);
        }
        #endregion
        #region Event
        //?? ?£ÿ???? [ A3 ]ÿÇï│ ???¿ÿñ¿┬¼ 
        private void Event_Dongle_CMD_A3(Object sender, PublisherEventArgs e)
        {
            // Serial results may come from another thread, so the handler re-runs itself on the
            // dispatcher.
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                Dispatcher.BeginInvoke(new Action(() => Event_Dongle_CMD_A3(sender, e)));
                return;
            }

            ClsSerial spec = (ClsSerial)sender;
            // VAN - 1000 ?£ÿ??? 
            string s_retCd = spec.GetRecvData("strResCd");
            // Only an A3 reply with code "00" moves on. A "00" under a different tag gives R106,
            // and any non-"00" code is reported as a device code.
            if (spec.GetRecvData("strSpecCode") == "A3" && s_retCd == "00")
            {
                ClsBizVAN van = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
                // D03 passes the device reply (spec) to the VAN. On failure the exchange stops
                // with R205 and no A4 is sent.
                if(!van.BizSendVAN(ENUM_PROC_CD.D03, ENUM_WORK_CD.APPROVE, spec))
                {
                    Exit("R205", ENUM_RES_CODE.VCAT);
                    return;
                }
                else
                {
                    // CAT - ?£ÿ???? [ A4 ]
                    spec.Init();
                    spec.SetSendData("strTimeOut", m_nTimeOut.ToString());								// ?¿Éú▓ä
                    // KEY_DOWN_RANDOM, KEY_DOWN_HASH and KEY_DOWN_SIGN are read from m_clsSendJson
                    // only after the D03 call returned true.
                    spec.SetSendData("strRnd", m_clsSendJson.KEY_DOWN_RANDOM);
                    spec.SetSendData("strHash", m_clsSendJson.KEY_DOWN_HASH);
                    spec.SetSendData("strSign", m_clsSendJson.KEY_DOWN_SIGN);
                    if (spec.DongleTrans("A4", false) == true)
                    {
                        // The handler is swapped only once A4 has been sent. If sending fails,
                        // Exit removes the A3 handler, which is still attached.
                        spec.Event_dongle_result -= Event_Dongle_CMD_A3;
                        spec.Event_dongle_result += Event_Dongle_CMD_A4;
                        // Restarting gives the A4 reply a fresh 6000 ms.
                        StartTimer((m_nTimeOut * 1000) + 1000);
                    }
                    else
                    {
                        Exit("R105", ENUM_RES_CODE.VCAT);
                        return;
                    }
                }
            }
            else
            {
                if (s_retCd == "00")
                {
                    Exit("R106", ENUM_RES_CODE.VCAT);
                    return;
                }
                else
                {
                    Exit(s_retCd, ENUM_RES_CODE.DONGLE);
                    return;
                }
            }
        }
        //?? ?£ÿ???? [ A4 ]ÿÇï│ ???¿ÿñ¿┬¼ 
        private void Event_Dongle_CMD_A4(Object sender, PublisherEventArgs e)
        {
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                Dispatcher.BeginInvoke(new Action(() => Event_Dongle_CMD_A4(sender, e)));
                return;
            }
            ClsSerial spec = (ClsSerial)sender;

            // VAN - 1000 ?£ÿ??? 
            string s_retCd = spec.GetRecvData("strResCd");
            // Same gate as A3: tag A4 with "00" continues to the D04 VAN call, and anything else
            // ends the exchange here.
            if (spec.GetRecvData("strSpecCode") == "A4" && s_retCd == "00")
            {
                ClsBizVAN van = new ClsBizVAN(m_clsRecvJson, m_clsSendJson);
                if(!van.BizSendVAN(ENUM_PROC_CD.D04, ENUM_WORK_CD.APPROVE, spec))
                {
                    Exit("R205", ENUM_RES_CODE.VCAT);
                    return;
                }
                else
                {
                    // CAT - ?£ÿ???? [ A5 ]
                    spec.Init();
                    spec.SetSendData("strTimeOut", m_nTimeOut.ToString());								// ?¿Éú▓ä
                    // KEY_DOWN_ENC_DATA is read from m_clsSendJson after the D04 call succeeded.
                    spec.SetSendData("strEncKey", m_clsSendJson.KEY_DOWN_ENC_DATA);
                    if (spec.DongleTrans("A5", false) == true)
                    {
                        // The A4 handler is replaced by the A5 handler before the timer restarts,
                        // so the next reply goes to the final step.
                        spec.Event_dongle_result -= Event_Dongle_CMD_A4;
                        spec.Event_dongle_result += Event_Dongle_CMD_A5;
                        StartTimer((m_nTimeOut * 1000) + 1000);
                    }
                    else
                    {
                        Exit("R105", ENUM_RES_CODE.VCAT);
                        return;
                    }
                }
            }
            else
            {
                if (s_retCd == "00")
                {
                    Exit("R106", ENUM_RES_CODE.VCAT);
                    return;
                }
                else
                {
                    Exit(s_retCd, ENUM_RES_CODE.DONGLE);
                    return;
                }
            }
        }
        //?? ?£ÿ???? [ A5 ]ÿÇï│ ???¿ÿñ¿┬¼ 
        private void Event_Dongle_CMD_A5(Object sender, PublisherEventArgs e)
        {
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                Dispatcher.BeginInvoke(new Action(() => Event_Dongle_CMD_A5(sender, e)));
                return;
            }
            ClsSerial spec = (ClsSerial)sender;
            // VCAT- ?£ÿ???? [ A5 ]ÿÇï│ ???¿ÿñ¿┬¼ 
            string s_retCd = spec.GetRecvData("strResCd");
            // Final step: an A5 reply with "00" ends the exchange, and that "00" is stored as a
            // device code.
            if (spec.GetRecvData("strSpecCode") == "A5" && s_retCd == "00") Exit(s_retCd, ENUM_RES_CODE.DONGLE);
            else
            {
                // Example: if this handler sees tag "A4" with "00", the result is R106. An error
                // code under any tag is passed through unchanged.
                if (s_retCd == "00")
                {
                    Exit("R106", ENUM_RES_CODE.VCAT);
                    return;
                }
                else
                {
                    Exit(s_retCd, ENUM_RES_CODE.DONGLE);
                    return;
                }
            }

        }
        #endregion
        #region Etc
        /// <summary>
        /// Exit can be reached from any step, so it removes all three handlers rather than tracking
        /// which one is attached. It then writes ResCd and ResMsg into the shared pay data, which
        /// outlives this window, before logging and closing.
        /// </summary>
        private void Exit(System.String param_s_rescd, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {
            StopTimer();
            if (m_cls_IC_Serial != null)
            {
                m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_CMD_A3;
                m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_CMD_A4;
                m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_CMD_A5;
            }
            m_clsPayData.ResCd = param_s_rescd;
            m_clsPayData.ResMsg = ClsCode.GetResMsg(m_clsPayData.ResCd, param_enum, false);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg));
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }
        #endregion
    }
}
