/*
 * Code-behind for the splash overlay window, which only loads its markup.
 */
namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : OverlayWindow
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
