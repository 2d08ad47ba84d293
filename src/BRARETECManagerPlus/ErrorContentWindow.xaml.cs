/*
 * A window class built on OverlayWindow, whose layout comes from its XAML markup and is loaded in
 * the constructor.
 */
namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// ErrorContentWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ErrorContentWindow : OverlayWindow
    {
        public ErrorContentWindow() : base()
        {
            InitializeComponent();
        }
    }
}
