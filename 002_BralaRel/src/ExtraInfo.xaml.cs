using System.Windows;
using System.Windows.Controls;
using BralaRel.Spec;
using BralaRel.Common;
using System.IO.Ports;

namespace BralaRel
{
    /// <summary>
    /// ExtraInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ExtraInfo : Page
    {
        /// <summary>
        /// Hosts the tab radio buttons and the frame that shows each settings page.
        /// </summary>
        public ExtraInfo()
        {
            InitializeComponent();
        }
    }
}
