/*
 * Sends an A0 command over the end-side serial link while the window stays hidden, then closes
 * with a logged result code. Page_Loaded passes the timeout to the device and, only if the send
 * succeeds, subscribes to the reply event and starts a guard timer. Whichever of the reply or the
 * timer reaches Exit first stops the timer, logs the code and closes the window. Both callbacks
 * may arrive off the UI thread and re-post themselves through the Dispatcher before acting.
 */
using BralaRel.Define;
using BralaRel.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using BralaRel.Spec;
using System.Threading;
using System.Timers;
using static BralaRel.Define.ClsEnum;
namespace BralaRel
{
    /// <summary>
    /// IC_End_Init.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IC_End_Init : Window
    {
        System.Timers.Timer m_timer = new System.Timers.Timer();
        int m_nTimeOut;
        bool m_bTimer;
        ClsSerial m_cls_End_Serial;
        public IC_End_Init(int param_n_timeout)
        {
            InitializeComponent();
            m_nTimeOut = param_n_timeout;
            // A zero or negative timeout falls back to 2 seconds, which makes the guard timer
            // below 2500 ms.
            if (m_nTimeOut <= 0)
            {
                m_nTimeOut = 2;
            }
            m_cls_End_Serial = App.g_clsEndSerial;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            bool b = false;

            ClsFunc.SetWindowHide(this);

            if (m_cls_End_Serial != null)
            {
                m_cls_End_Serial.Init(TYPE_SPEC.NULL);
                m_cls_End_Serial.SetSendData("strTimeOut", m_nTimeOut.ToString());

                if (m_cls_End_Serial.DongleTrans("A0", false))
                {
                    m_cls_End_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A0);

                    // The guard runs half a second past the timeout given to the device. For
                    // example, 3 s becomes 3 * 1000 + 500 = 3500 ms.
                    StartTimer(m_nTimeOut * 1000 + 500);
                    b = true;
                }
            }

            if (!b)
            {
                // Reached when the serial object is null or the send fails; no handler or timer
                // has been set up on this path.
                Exit("R105", ENUM_RES_CODE.VCAT);
            }
        }
        #region TIMER

        void StartTimer(int param_n_interval)
        {
            // Stopping first detaches any earlier Elapsed handler, so repeated starts cannot
            // attach Timer_Elapsed twice and run Exit more than once per tick.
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
            // System.Timers.Timer raises Elapsed on a pool thread. The call is re-queued onto the
            // window's thread, where this check passes and Exit can safely touch the window.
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

            // A reply still carrying spec code A0 is reported with its own result code as a device
            // code. Otherwise "00" maps to R106, and any other code is reported as a device code.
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
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.END_INIT, $"RES_CD [{param_s_rescd}] RES_MSG [{ClsCode.GetResMsg(param_s_rescd, param_enum)}]");
            Topmost = false;

            Window.GetWindow(this).Close();
        }

    }
}
