/*
 * Shows the CDN download window, which does nothing on load and closes, with a log entry, when its
 * close button is clicked.
 */
using BralaRel.Common;
using System.Windows;
using System.Windows.Interop;

namespace BralaRel
{
    /// <summary>
    /// CDN_DownLoad.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CDN_DownLoad : Window
    {
        public CDN_DownLoad()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //종료
        private void Exit()
        {
            // The close is logged first, then Topmost is dropped and the hosting window is closed;
            // btn_close_Click is the only caller.
            ClsLog.Log(Log_LevelsT.INFO, Log_RolesT.CDN, "CDN 다운로드 화면 종료");
            this.Topmost = false;
            Window.GetWindow(this).Close();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Exit();
        }
    }
}
