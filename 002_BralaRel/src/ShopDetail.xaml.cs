using System.Windows;
using System.Windows.Controls;
using BralaRel.Data;

namespace BralaRel
{
    /// <summary>
    /// ShopDetail.xaml에 대한 상호 작용 논리
    /// A successful registration's details, shown by ShopInfo inside a Popup.
    /// </summary>
    public partial class ShopDetail : UserControl
    {
        public ShopDetail(ClsMchtData p_cls_data)
        {
            InitializeComponent();
            DataContext = p_cls_data;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
