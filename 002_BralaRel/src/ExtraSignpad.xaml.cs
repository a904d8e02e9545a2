/*
 * Code-behind for a sign pad settings page with digit-only timeout boxes, linked checkboxes and a
 * serial port search. A search pass opens a ClsSerial on each port, sends A0, and counts pending
 * replies in m_nPortListCnt. Each reply handler records ports answering A0 with 00 and decrements
 * the count. When the count reaches zero with no hits, a new pass runs at the next rate from
 * m_Auto_sign_rate. One hit is selected directly, and several are offered in an AutoPortList
 * dialog.
 */
using BralaRel.Common;
using BralaRel.Spec;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BralaRel
{
    /// <summary>
    /// ExtraSignpad.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ExtraSignpad : Page
    {
        /// <summary>
        /// Public so that bindings can reach it, since the constructor makes the page its own
        /// DataContext.
        /// </summary>
        public string waitTime { get; set; }

        public ClsSerial m_clsSerial;
        /// <summary>
        /// Dialog for choosing among several responding ports; any earlier instance is closed
        /// before a new one is made.
        /// </summary>
        AutoPortList m_AutoPortList;

        /// <summary>
        /// Ports that answered A0 with result 00 in the current pass, keyed by number without the
        /// COM prefix, such as "3".
        /// </summary>
        Dictionary<string, string> m_dic_port_list = new Dictionary<string, string>();
        /// <summary>
        /// Replies still awaited in the current pass; a nonzero value means a search is running,
        /// and bt_AutoPort_Click refuses to start another.
        /// </summary>
        int m_nPortListCnt = 0;
        /// <summary>
        /// Next position in m_Auto_sign_rate to try; once a rate is taken from the list this points
        /// one past it, so index minus one is the rate of the latest pass.
        /// </summary>
        int m_nAuto_Rate_Index = 0;
        /// <summary>
        /// Fallback rates, tried in this order when the selected speed finds no pad.
        /// </summary>
        private string[] m_Auto_sign_rate = { "38400", "115200", "57600", "19200", "9600" };

        public ExtraSignpad()
        {
            InitializeComponent();
            this.DataContext = this;

            // Marks input containing a non-digit as handled, so it never reaches the box.
            this.tb_sign_timeout.PreviewTextInput += delegate (object sender, TextCompositionEventArgs e)
            {
                e.Handled = Regex.IsMatch(e.Text, "[^0-9]"); 
            };

            this.tb_pin_timeout.PreviewTextInput += delegate (object sender, TextCompositionEventArgs e)
            {
                e.Handled = Regex.IsMatch(e.Text, "[^0-9]");
            };
        }

        /// <summary>
        /// Takes a bare number such as "3" and selects "COM3" only if the combo lists it; otherwise
        /// the selection stays.
        /// </summary>
        private void SelectPort(string param_s_port)
        {
            string s_port = "COM" + param_s_port;

            if (cb_port.Items.Contains(s_port))
            {
                cb_port.SelectedItem = s_port;
            }
        }

        private void SelectRate(string param_s_Rate)
        {
            if (cb_speed.Items.Contains(param_s_Rate))
            {
                cb_speed.SelectedItem = param_s_Rate;
            }
        }

        private void cb_Sign_Click(object sender, RoutedEventArgs e) // 서명패드 설정 체크시 셀프 설정 사용안함
        {
            CheckBox c = (CheckBox)sender;

            // Clearing the sign pad option also clears the self option, which depends on it.
            if (c.IsChecked == false)
            {
                this.cb_selfSign.IsChecked = false;
            }
        }

        private void cb_selfSign_Click(object sender, RoutedEventArgs e) // 셀프 설정 체크시 서명패드 설정 사용여부 체크
        {
            CheckBox c = (CheckBox)sender;

            // The self option cannot be turned on while the sign pad option is off, so the click
            // is undone.
            if (this.cb_Sign.IsChecked == false)
            {
                c.IsChecked = false;
            }
        }

        private void bt_AutoPort_Click(object sender, RoutedEventArgs e) // 자동포트 클릭
        {
            // A search implies using the pad, so the user is asked to enable it, and declining
            // stops here.
            if (!this.cb_Sign.IsChecked.Value)
            {
                if (ClsMassge.SendPopupYesNo("자동포트검색", "서명패드를 사용하시겠습니까?") == 1)
                {
                    this.cb_Sign.IsChecked = true;
                }
                else
                    return;
            }

            // Starting again would clear the shared hit list and rate index while handlers of the
            // running pass still use them.
            if (m_nPortListCnt > 0) //  검색중인경유 다시 검색시 INDEX 오류발생
            {
                ClsMassge.SendPopup("자동포트검색", "검색중입니다. 잠시만 기다려주세요.");
                return;
            }

            // The first pass uses the selected speed, and fallback rates start again from the top
            // of the list.
            m_nAuto_Rate_Index = 0;
            AutoPortSignPad(this.cb_speed.SelectedItem.ToString());
        }

        private void AutoPortSignPad(string strSignPadRate)
        {
            ClsMassge.SendProcMsg("자동포트 검색중입니다.\r\n잠시만 기다려주세요", 15);
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CONFIG, string.Format("자동포트검색 통신속도 [{0}]", strSignPadRate));

            string[] ports = SerialPort.GetPortNames();

            if (ports.Length == 0)
            {
                ClsMassge.SendPopup("자동검색", "서명패드 자동검색에 실패 하였습니다.");
                return;
            }

            // String order, so "COM10" sorts before "COM2".
            Array.Sort(ports); // COM포트 오름차순 정렬

            // Each pass rebuilds the port combo from scratch, starting with an empty entry, and
            // drops hits from the previous pass.
            m_dic_port_list.Clear();
            this.cb_port.Items.Clear();
            this.cb_port.Items.Add("");

            // COM1~COM256 까지 빠르게 확인하기위해 쓰레드 사용
            for (int i = 0; i < ports.Length; i++)
            {
                this.cb_port.Items.Add(ports[i]);
                int nPortNum = 0;
                // Strips the prefix to get the port number, so "COM7" gives 7.
                nPortNum = Convert.ToInt32(ports[i].Replace("COM", ""));

                ClsSerial serial = new ClsSerial(TYPE_SPEC.PAD, nPortNum.ToString(), strSignPadRate);
                
                // Only ports whose A0 send succeeded get a handler and count as pending; if none
                // succeeds, the count stays 0 and no handler ends the pass.
                if (serial.DongleTrans("A0"))
                {
                    serial.Event_dongle_result += new ClsSerial.Delegete_dongle_result(Event_Dongle_CMD_A0);
                    m_nPortListCnt += 1;
                }  // if
            }  // for
        }

        private void Event_Dongle_CMD_A0(object sender, PublisherEventArgs e)
        {
            // Replies may come on another thread; the handler posts itself to the dispatcher
            // because it touches controls and shared fields.
            if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                this.Dispatcher.BeginInvoke(new Action(() => Event_Dongle_CMD_A0(sender, e)));
                return;
            }

            string s_port = "";
            ClsSerial serial = (ClsSerial)sender;

            string strSpec = serial.GetRecvData("strSpecCode");
            string strResCd = serial.GetRecvData("strResCd");

            // Any other reply still counts as answered but is not recorded.
            if (strSpec == "A0" && strResCd == "00")
            {
                s_port = serial.PortNum.ToString();
                m_dic_port_list.Add(s_port, "서명패드");
            } // if

            // The last pending reply decides how the pass ends.
            if (--m_nPortListCnt <= 0)
            {
                if (m_dic_port_list.Count <= 0)
                {
                    if(m_nAuto_Rate_Index >= m_Auto_sign_rate.Length)
                    {
                        ClsMassge.SendPopup("자동검색", "서명패드 자동검색에 실패 하였습니다.");
                        return;
                    }

                    // Skips the rate equal to the selected speed, which the first pass already
                    // used. With 38400 selected at index 0, it is skipped, 115200 is tried, and
                    // the index becomes 2.
                    for (int i = m_nAuto_Rate_Index; i < m_Auto_sign_rate.Length; i++)
                    {
                        if (m_Auto_sign_rate[m_nAuto_Rate_Index] != cb_speed.SelectedItem.ToString())
                        {
                            break;
                        }

                        m_nAuto_Rate_Index++;
                    }

                    // The selected speed may have been the last list entry, leaving nothing to
                    // try.
                    if (m_nAuto_Rate_Index >= m_Auto_sign_rate.Length)
                    {
                        ClsMassge.SendPopup("자동검색", "서명패드 자동검색에 실패 하였습니다.");
                        return;
                    }

                    AutoPortSignPad(m_Auto_sign_rate[m_nAuto_Rate_Index++]);
                }
                else
                {
                    if (m_dic_port_list.Count == 1)
                    {
                        foreach (KeyValuePair<string, string> kvp in m_dic_port_list)
                        {
                            s_port = kvp.Key;
                        }

                        SelectPort(s_port);

                        // Index 0 means the hit came at the selected speed, so the speed combo
                        // stays as it is.
                        if (m_nAuto_Rate_Index > 0)
                        {
                            SelectRate(m_Auto_sign_rate[m_nAuto_Rate_Index - 1]);
                        }

                        ClsMassge.SendPopup("자동검색", "서명패드 자동검색에 성공 하였습니다.");
                    }
                    else
                    {
                        // The progress message is closed first because the modal dialog blocks
                        // until the user picks a port or closes it.
                        ClsMassge.EndProcMsg();
                        if (m_AutoPortList != null)
                        {
                            m_AutoPortList.Close();
                        }

                        m_AutoPortList = new AutoPortList(m_dic_port_list);
                        m_AutoPortList.ShowDialog();

                        // An empty result means no choice, leaving port and speed unchanged.
                        string nPortNum = m_AutoPortList.GetPortNum();
                        if (!string.IsNullOrEmpty(nPortNum))
                        {
                            SelectPort(nPortNum);

                            if (m_nAuto_Rate_Index > 0)
                            {
                                SelectRate(m_Auto_sign_rate[m_nAuto_Rate_Index - 1]);
                            }
                        }
                    }
                } // if - else
            }  // if
        }

        private void FolderSelect_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog saveFileDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Stores the full path of a bitmap file inside the chosen folder, not the
                    // folder itself.
                    this.tb_signImagePath.Text = string.Format("{0}\\{1}", saveFileDialog.SelectedPath, "RenmetoSign.bmp");
                }
            }
        }

    }
}
