/*
 * Code-behind for the progress overlay, which only loads its markup.
 */
namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// ProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindow : OverlayWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
