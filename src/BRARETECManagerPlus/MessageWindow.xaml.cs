/*
 * Shows a message as an overlay with one or two buttons chosen by MessageButtonType, and records
 * which one was pressed.
 */
using System.Windows;
using System.Windows.Controls;

using Garlatix.BRARETECManagerPlus.Properties;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : OverlayWindow
    {
        public enum MessageButtonType
        {
            Ok,
            OkCancel,
            YesNo,
        }

        /// <summary>
        /// It stays false unless the positive button is clicked, so closing the window any other
        /// way counts as a negative answer.
        /// </summary>
        public bool ButtonResult { get; private set; }

        public MessageWindow(string message) : this(message, MessageButtonType.Ok) { }

        public MessageWindow(string message, MessageButtonType type)
        {
            this.InitializeComponent();

            // The message string itself is the DataContext, so the XAML binds to it directly.
            this.DataContext = message;

            switch (type)
            {
                case MessageButtonType.Ok:
                    // Ok shows only the positive button, so the only possible answer is true
                    // unless the window is closed some other way.
                    _negative.Visibility = Visibility.Collapsed;
                    _positive.Content = Properties.Resources.Button_OK;
                    break;
                case MessageButtonType.OkCancel:
                    _positive.Content = Properties.Resources.Button_OK;
                    _negative.Content = Properties.Resources.Button_Cancel;
                    break;
                case MessageButtonType.YesNo:
                    _positive.Content = Properties.Resources.Button_Yes;
                    _negative.Content = Properties.Resources.Button_No;
                    break;
            }
        }

        void Positive_Click(object sender, RoutedEventArgs e)
        {
            this.ButtonResult = true;
            this.Close();
        }

        void Negative_Click(object sender, RoutedEventArgs e)
        {
            this.ButtonResult = false;
            this.Close();
        }
    }
}
