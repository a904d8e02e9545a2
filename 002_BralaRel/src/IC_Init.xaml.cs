/*
 * Sends an A0 command over the serial link held by the shared payment data while the window stays
 * hidden, and records the outcome back into that same payment data. Page_Loaded subscribes to the
 * reply event and starts a guard timer only when the send succeeds. The reply handler or the timer
 * then calls Exit, which stops the timer, detaches the reply handler, writes ResCd and ResMsg,
 * logs them and closes the window. Timer and reply callbacks are moved to the UI thread before
 * they act.
 */
using BralaRel.Define;
using BralaRel.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using BralaRel.Data;
using BralaRel.Spec;
using System.Threading;
using System.Timers;
using static BralaRel.Define.ClsEnum;
namespace BralaRel
{
    /// <summary>
    /// IC_Init.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IC_Init : Window
    {
        System.Timers.Timer m_timer = new System.Timers.Timer();
        int m_nTimeOut;
        bool m_bTimer;
        ClsPayData m_clsPayData;
        ClsSerial m_cls_IC_Serial;
        public IC_Init(int param_n_timeout)
        {
            InitializeComponent();
            m_nTimeOut = param_n_timeout;
            if (m_nTimeOut <= 0)
            {
                // A zero or negative timeout falls back to 2 seconds, giving a 2500 ms guard
                // timer.
                m_nTimeOut = 2;
            }
            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
            m_clsPayData = App.g_clsPayData;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            bool b = false;
            ClsFunc.SetWindowHide(this);

            if (m_cls_IC_Serial != null)
            {
                m_cls_IC_Serial.Init(TYPE_SPEC.NULL);
                m_cls_IC_Serial.SetSendData("strTimeOut", m_nTimeOut.ToString());

                if (m_cls_IC_Serial.DongleTrans("A0", false))
                {
                    m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A0);
                    // Guard interval is the device timeout plus half a second. For example, 5 s
                    // gives 5500 ms, and Timer_Elapsed then reports R214.
                    StartTimer(m_nTimeOut * 1000 + 500);
                    b = true;
                }
            }

            if (!b)
            {
                // A null serial object or a failed send stores R105 in the payment data without
                // any handler or timer being active.
                Exit("R105", ENUM_RES_CODE.VCAT);
            }
        }
        #region TIMER
        void StartTimer(int param_n_interval)
        {
            // Clearing the previous run first keeps exactly one Timer_Elapsed subscription on the
            // shared timer.
            StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            m_timer.Start();

            m_bTimer = true;
        }
        void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                m_timer.Stop();
            }
            m_bTimer = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a pool thread. Re-invoking through the Dispatcher reruns this
            // method on the window's thread, where Exit can update the window and close it.
            if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Elapsed(sender, e);
                }));
                return;
            }

            Exit("R214", ENUM_RES_CODE.VCAT);
        }
        #endregion

        private void Event_Dongle_CMD_A0(object sender, PublisherEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Event_Dongle_CMD_A0(sender, e);
                }));
                return;
            }

            ClsSerial cls = (ClsSerial)sender;
            string strRes = cls.GetRecvData("strResCd");

            // Spec code A0 in the reply passes its result code through as a device code. A "00"
            // result becomes R106, and any other result is also passed through as a device code.
            if (cls.GetRecvData("strSpecCode") == "A0")
            {
                Exit(strRes, ENUM_RES_CODE.DONGLE);
                return;
            }

            if (strRes == "00")
            {
                Exit("R106", ENUM_RES_CODE.VCAT);
                return;
            }

            Exit(strRes, ENUM_RES_CODE.DONGLE);
        }

        void Exit(string param_s_rescd, ENUM_RES_CODE param_enum = ENUM_RES_CODE.VCAT)
        {
            StopTimer();
            // A new delegate instance still removes the one added in Page_Loaded, because delegate
            // equality compares target and method.
            if (m_cls_IC_Serial != null)
            {
                m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A0);
            }
            // These values overwrite whatever the shared payment data held, and they are set
            // before logging because the log line reads them back.
            m_clsPayData.ResCd = param_s_rescd;
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum);

            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, $"RES_CD [{m_clsPayData.ResCd}] RES_MSG [{m_clsPayData.ResMsg}]");

            Topmost = false;

            Window.GetWindow(this).Close();
        }
    }
}
