namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// SplashWindow.xaml гБЃзЫЄдЇТдљЬзФ®гГ≠гВЄгГГгВѓ
    /// </summary>
    public partial class SplashWindow : OverlayWindow
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
