using System.Windows;
using System.Windows.Controls;

namespace BralaRel
{
    /// <summary>
    /// FunctionInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FunctionInfo : Page
    {
        /// <summary>
        /// Code-behind only builds the page; the function options are declared in XAML.
        /// </summary>
        public FunctionInfo()
        {
            InitializeComponent();
        }
    }
}
