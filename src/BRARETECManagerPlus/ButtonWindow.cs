using System.Windows;
using System.Windows.Controls;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// ButtonWindow.xaml гБЃзЫЄдЇТдљЬзФ®гГ≠гВЄгГГгВѓ
    /// </summary>
    public partial class ButtonWindow : OverlayWindow
    {
        public ButtonWindow()
        {
            InitializeComponent();
        }
    }
}
