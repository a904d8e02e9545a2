using BralaRel.Common;
using BralaRel.Spec;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace BralaRel
{
    /// <summary>
    /// ExtraBarcode.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ExtraBarcode : Page
    {
        /// <summary>
        /// Code-behind only builds the page; the barcode controls are declared in XAML and have no
        /// handlers here.
        /// </summary>
        public ExtraBarcode()
        {
            InitializeComponent();
        }
    }
}
