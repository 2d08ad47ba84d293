/*
 * Closes this overlay menu on any mouse press inside its Border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// MenuWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MenuWindow : OverlayWindow
    {
        public MenuWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A preview event fires before child elements handle the press, so any press on the Border
        /// closes the menu.
        /// </summary>
        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
