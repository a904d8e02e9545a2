using System.Windows;
using System.Windows.Controls;

namespace BralaRel
{
    /// <summary>
    /// ExtraCat.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ExtraCat : Page
    {
        /// <summary>
        /// Code-behind only builds the page; the serial and network fields have no handlers here.
        /// </summary>
        public ExtraCat()
        {
            InitializeComponent();
        }
    }
}
