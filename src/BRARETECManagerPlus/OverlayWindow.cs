using System.Windows;
using System.Windows.Media;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// A window laid over the main window: no border, transparent background, not in the taskbar.
    /// </summary>
    public class OverlayWindow : Window
    {
        public OverlayWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
        }
    }
}
