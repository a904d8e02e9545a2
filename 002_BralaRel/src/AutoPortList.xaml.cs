using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BralaRel
{
    /// <summary>
    /// AutoPortList.xaml에 대한 상호 작용 논리
    /// Lists the ports that answered an automatic search; GetPortNum is empty when none was chosen.
    /// </summary>
    public partial class AutoPortList : Window
    {
        private string m_strPortNum = string.Empty;

        // 리더기/NFC동글: 포트, {버전, 시리얼번호, 펌웨어}
        public AutoPortList(Dictionary<string, string[]> param_dic_port)
        {
            InitializeComponent();
            foreach (KeyValuePair<string, string[]> item in param_dic_port)
            {
                AddPort(item.Key, string.Join(" / ", item.Value));
            }
        }

        // 서명패드: 포트, 장치명
        public AutoPortList(Dictionary<string, string> param_dic_port)
        {
            InitializeComponent();
            foreach (KeyValuePair<string, string> item in param_dic_port)
            {
                AddPort(item.Key, item.Value);
            }
        }

        private void AddPort(string param_s_port, string param_s_info)
        {
            LB_Port.Items.Add(new ListBoxItem() { Content = string.Format("COM{0}   {1}", param_s_port, param_s_info), Tag = param_s_port });
        }

        public string GetPortNum()
        {
            return m_strPortNum;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (LB_Port.SelectedItem is ListBoxItem item)
            {
                m_strPortNum = (string)item.Tag;
                Close();
            }
        }
    }
}
