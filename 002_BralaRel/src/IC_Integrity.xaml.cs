/*
 * Hides itself on load, asks the shared serial device (App.g_clsPayData.Cls_Res_Serial) for an A1
 * exchange through ClsBizDongle, then waits for either the serial result event or a 10-second
 * timer. Both paths end in Exit, which stops the timer, detaches the result handler, logs the code
 * with its message and closes the window. The handler is attached only after the request is sent.
 * Every outcome goes through Exit, so the shared serial object is not left holding this window's
 * handler.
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
    public partial class IC_Integrity : Window
    {
        #region Param

        //????┬ÀýºÇ??
        private int m_nTimeOut = 10;

        //???? ???¿Éµ¥ä?
        private System.Timers.Timer m_timer = new System.Timers.Timer();

        //???Ç©â×¸???? 
        private bool m_bTimer;

        //PinPad ?£ÿ??
        private ClsSerial m_cls_IC_Serial = null;

        #endregion

        #region Init

        /// <summary>
        /// The serial object comes from app-wide pay data and outlives this window, which is why
        /// Exit removes the handler added here.
        /// </summary>
        public IC_Integrity()
        {
            InitializeComponent();
            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
        }

        #endregion
        #region Form Event

        //???? ?£ÿ???¢©Á©¥?
        private void Page_Loaded(System.Object sender, RoutedEventArgs e)
        {
            #region ?£ÿ?çÇ???▓âè§

            ClsFunc.SetWindowHide(this);

            #endregion

            #region ?£ÿ?Çû?

            // If the request cannot be sent, the window exits with R105 before any handler or
            // timer is set up; Exit's cleanup then has nothing to undo.
            if (ClsBizDongle.Dongle_CMD_A1(m_cls_IC_Serial, ENUM_REQ_INFO.AUTO) == false)
            {
                Exit("R105", ENUM_RES_CODE.VCAT);
                return;
            }

            m_cls_IC_Serial.Event_dongle_result += Event_Dongle_CMD_A1;
            // 10 seconds becomes a 10000 ms interval; if no result arrives first, Timer_Elapsed
            // exits with R214.
            StartTimer(m_nTimeOut * 1000);

            #endregion
        }
        #endregion
        #region Timer
        //???? èKÇû?
        private void StartTimer(System.Int32 param_n_interval)
        {
            // Stopping first detaches any earlier Elapsed handler, so a restart never leaves
            // Timer_Elapsed attached twice.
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
            // System.Timers.Timer raises Elapsed on a pool thread, so the call is re-queued onto
            // the window's dispatcher before it touches or closes the window.
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                Dispatcher.BeginInvoke(new Action(() => Timer_Elapsed(sender, e)));
                return;
            }
            Exit("R214", ENUM_RES_CODE.VCAT);
        }
        #endregion
        #region Event

        //?? ?£ÿ???? [ A1 ]ÿÇï│ ???¿ÿñ¿┬¼ 
        private void Event_Dongle_CMD_A1(Object sender, PublisherEventArgs e)
        {
            // The result event may arrive off the UI thread; the same method is re-invoked on the
            // dispatcher before reading the reply and closing.
            if (Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread) == false)
            {
                Dispatcher.BeginInvoke(new Action(() => Event_Dongle_CMD_A1(sender, e)));
                return;
            }
            ClsSerial spec = (ClsSerial)sender;

            // VCAT- ?£ÿ???? [ A1 ]ÿÇï│ ???¿ÿñ¿┬¼ 
            string s_retCd = spec.GetRecvData("strResCd");
            // A reply tagged A1 ends with the device's own code, even when that code is "00". A
            // reply with any other tag and "00" becomes R106. Any other code is reported as a
            // device code. Example: tag "A3" with "00" gives R106.
            if (spec.GetRecvData("strSpecCode") == "A1") Exit(s_retCd, ENUM_RES_CODE.DONGLE);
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
        #endregion
        #region Etc
        /// <summary>
        /// Single exit path for the timer, the result event and a send failure; StopTimer is
        /// guarded by m_bTimer and the handler removal by a null check, so it can run at any stage.
        /// </summary>
        private void Exit(System.String param_s_rescd, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {
            StopTimer();
            if (m_cls_IC_Serial != null) m_cls_IC_Serial.Event_dongle_result -= Event_Dongle_CMD_A1;
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, string.Format("RES_CD [{0}] RES_MSG [{1}]", param_s_rescd, ClsCode.GetResMsg(param_s_rescd, param_enum, false)));
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }
        #endregion
    }
}
