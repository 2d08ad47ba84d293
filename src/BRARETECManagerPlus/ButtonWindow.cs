/*
 * Code-behind for an overlay window: its constructor only loads the window's markup-defined layout
 * and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// ButtonWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ButtonWindow : OverlayWindow
    {
        public ButtonWindow()
        {
            InitializeComponent();
        }
    }
}
