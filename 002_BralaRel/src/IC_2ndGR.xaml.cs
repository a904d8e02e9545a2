/*
 * Sends the A9 command to the dongle while the window stays hidden, waits a few seconds for a
 * reply, then closes. Unlike the fallback windows, it has no visible countdown, no window hook and
 * no cancel path. It ends only through a dongle reply or the timer, both via Exit. Exit sends AO
 * and leaves ResCd and ResMsg in the shared ClsPayData. No card fields are read from the reply;
 * only its result code is kept.
 */
using BralaRel.Common;
using BralaRel.Data;
using BralaRel.Define;
using BralaRel.Spec;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using BralaRel.BizPos;

namespace BralaRel
{
    /// <summary>
    /// IC_2ndGR.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IC_2ndGR : System.Windows.Window
    {
        /// <summary>
        /// Fixed at 3 rather than taken from ClsPayData. With the post-decrement check, the timeout
        /// fires on the fourth one-second tick, about 4 seconds after load.
        /// </summary>
        private int m_nTimeOut = 3;
        /// <summary>
        /// Its Elapsed runs on a pool thread, so Timer_Elapsed re-posts itself to the dispatcher.
        /// </summary>
        System.Timers.Timer m_timer = new System.Timers.Timer();

        private bool m_bTimer = false;
        private ClsPayData m_clsPayData;
        private ClsSerial m_cls_IC_Serial;

        public IC_2ndGR()
        {
            InitializeComponent();
            // Uses the same shared serial port and payment data as the other card windows.
            m_cls_IC_Serial = App.g_clsPayData.Cls_Res_Serial;
            m_clsPayData = App.g_clsPayData;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden and never shown here, so the whole exchange runs without a visible window.
            ClsFunc.SetWindowHide(this);
            // If A9 cannot be sent, it exits with R105 before subscribing to replies or starting
            // the timer.
            if (ClsBizDongle.Dongle_CMD_A9(m_cls_IC_Serial, m_clsPayData, false) == false)
            {
                Exit("R105", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }
            m_cls_IC_Serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(this.Event_Dongle_CMD);


            this.StartTimer(1000);
        }

        void StartTimer(int param_n_interval)
        {
            // Clears any earlier Elapsed handler so ticks never double.
            this.StopTimer();
            m_timer.Interval = param_n_interval;
            m_timer.Elapsed += this.Timer_Elapsed;
            m_timer.Start();
            m_bTimer = true;
        }
        void StopTimer()
        {
            if (m_bTimer)
            {
                m_timer.Elapsed -= this.Timer_Elapsed;
                m_timer.Stop();
            }
            m_bTimer = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Timer_Elapsed(sender, e);
                }));
                return;
            }
            // No label is updated. Values 3, 2, 1 and 0 each pass one tick, and the tick that
            // finds 0 exits with R214.
            if (m_nTimeOut-- <= 0)
            {
                this.StopTimer();
                Exit("R214", ClsEnum.ENUM_RES_CODE.VCAT);
            }
        }

        private void Event_Dongle_CMD(object sender, PublisherEventArgs e)
        {
            // Replies can come from the serial side's thread and are replayed on the UI thread.
            if (!this.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Event_Dongle_CMD(sender, e);
                }));
                return;
            }

            ClsSerial cls_Sender = (ClsSerial)sender;
            string s_resCd = cls_Sender.GetRecvData("strResCd");

            // An A9 reply ends the wait with the dongle's code, "00" included. For other spec
            // codes, "00" becomes R106 and anything else keeps the dongle's value.
            if (cls_Sender.GetRecvData("strSpecCode") == "A9")
            {
                this.Exit(s_resCd, ClsEnum.ENUM_RES_CODE.DONGLE);
                return;
            }
            if (s_resCd == "00")
            {
                this.Exit("R106", ClsEnum.ENUM_RES_CODE.VCAT);
                return;
            }
            this.Exit(s_resCd, ClsEnum.ENUM_RES_CODE.DONGLE);
            return;
        }

        private void Exit(string param_s_rescd, ClsEnum.ENUM_RES_CODE param_enum = ClsEnum.ENUM_RES_CODE.VCAT)
        {
            StopTimer();
            // Detaches the reply handler and sends AO before the result is written and the window
            // closes.
            m_cls_IC_Serial.Event_dongle_result -= new ClsSerial.Delegete_dongle_result(this.Event_Dongle_CMD);
            ClsBizDongle.DongleEnd_CMD_AO(m_cls_IC_Serial, false);
            m_clsPayData.ResCd = param_s_rescd;
            // The message is looked up from the code and its category, DONGLE for reply codes and
            // VCAT for codes chosen here.
            m_clsPayData.ResMsg = ClsCode.GetResMsg(param_s_rescd, param_enum, false);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CARD, String.Format("RES_CD [{0}] RES_MSG [{1}]", m_clsPayData.ResCd, m_clsPayData.ResMsg), "Exit", 163);
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }
    }
}
