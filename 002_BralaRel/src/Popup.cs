using System.Windows;

namespace BralaRel
{
    /// <summary>
    /// Borderless window that hosts the content a caller gives it (the POS screen's minimised icon,
    /// a shop's registration details).
    /// </summary>
    public class Popup : Window
    {
        public Popup()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
        }
    }
}
