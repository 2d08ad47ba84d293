/*
 * Hosts a web browser that shows the page whose address the bound MainWindowModel holds. When the
 * DataContext becomes a MainWindowModel, the window subscribes to its PropertyChanged, hands its
 * ScriptManager to the browser as the page's script object and navigates. Later WebAddress changes
 * navigate again. The start of each navigation and the end of each load go back to the model
 * through its WebUpdating and WebUpdated delegates.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// Shows the server's pages for MainWindowModel. Closing it hides it to the tray.
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindowModel _model;

        public MainWindow()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // The model can still be null here, or its delegates unset, so both are called
            // null-conditionally.
            webBrowser.Navigating += (s, e) => _model?.WebUpdating?.Invoke(this, new AccessEventArgs(e.Uri?.ToString()));
            webBrowser.LoadCompleted += (s, e) => _model?.WebUpdated?.Invoke(this, EventArgs.Empty);
            Closing += (s, e) =>
            {
                // Cancelling the close keeps this window object alive, so that MainWindowPresenter
                // can call Show on it again later.
                e.Cancel = true;
                Hide();
            };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_model != null)
            {
                // Unhooking the previous model stops it from still moving this browser after it
                // has been replaced.
                _model.PropertyChanged -= OnModelPropertyChanged;
            }
            _model = DataContext as MainWindowModel;
            if (_model != null)
            {
                _model.PropertyChanged += OnModelPropertyChanged;
                webBrowser.ObjectForScripting = _model.ScriptManager;
                Navigate();
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MainWindowModel.WebAddress):
                    Navigate();
                    break;
                case nameof(MainWindowModel.ScriptManager):
                    webBrowser.ObjectForScripting = _model.ScriptManager;
                    break;
            }
        }

        /// <summary>
        /// Goes to WebAddress when another page is shown, or when ForceUpdate says to go even to
        /// the same address.
        /// </summary>
        private void Navigate()
        {
            // If WebAddress equals the current Source and ForceUpdate is false, nothing happens;
            // if ForceUpdate is true, the same page loads again.
            if (string.IsNullOrEmpty(_model.WebAddress) ||
                (!_model.ForceUpdate && webBrowser.Source?.ToString() == _model.WebAddress))
            {
                return;
            }
            // The flag is cleared before navigating, so a forced reload happens once and a later
            // unchanged address is skipped again.
            _model.ForceUpdate = false;
            webBrowser.Navigate(_model.WebAddress);
        }
    }
}
