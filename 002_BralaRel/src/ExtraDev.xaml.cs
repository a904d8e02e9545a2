/*
 * Code-behind for a settings page that keeps the sniffer checkbox and its day combo in step, and
 * fills the server-connection text box from two buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace BralaRel
{
    /// <summary>
    /// ExtraDev.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ExtraDev : Page
    {
        public ExtraDev()
        {
            InitializeComponent();
        }

        private void cb_sniffer_Click(object sender, RoutedEventArgs e) // 스니퍼 사용시 파일생성일 자동설정
        {
            if (cb_sniffer.IsChecked.Value)
            {
                // Index 0 means not used, so switching the sniffer on moves to index 1 only when
                // nothing was chosen, and an earlier choice is kept.
                if (cb_snifferDay.SelectedIndex == 0)
                {
                    cb_snifferDay.SelectedIndex = 1;    // 1달
                }
               
            }
            else
            {
                cb_snifferDay.SelectedIndex = 0;        // 사용안함
            }
        }   

        private void bt_Server_test_Click(object sender, RoutedEventArgs e)
        {
            tb_ServerConn.Text = "TEST";    // 테스트 서버접속
        }

        private void bt_Server_real_Click(object sender, RoutedEventArgs e)
        {
            tb_ServerConn.Text = "";        // 실서버 접속
        }
    }
}
