/*
 * View-model state for the main window: the current web address, the visibility and text of the
 * web view and the error panel, the menu items and the menu button, and commands assigned from
 * outside. Setters report changes through the base ViewModel's OnPropertyChanged so bound views
 * refresh. WebUpdating and WebUpdated are delegate properties that the owner assigns and invokes.
 * Each WebAddress assignment also sets ForceUpdate to true.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// Carries a URL that can't be changed after construction.
    /// </summary>
    public class AccessEventArgs : EventArgs
    {
        private string _url;

        public string URL
        {
            get
            {
                return _url;
            }
        }

        public AccessEventArgs(string url)
        {
            _url = url;
        }
    }

    public class MainWindowModel : ViewModel
    {
        /// <summary>
        /// These are plain delegate properties, not events, so assigning one replaces any handler
        /// that was set before.
        /// </summary>
        public EventHandler<AccessEventArgs> WebUpdating { get; set; }

        public EventHandler<EventArgs> WebUpdated { get; set; }

        /// <summary>
        /// Starts false in the constructor and is set true by every WebAddress assignment; nothing
        /// in this class sets it back to false.
        /// </summary>
        public bool ForceUpdate { get; set; }

        private string _webAddress;

        public IScriptManager ScriptManager
        {
            get
            {
                return _scriptManager;
            }

            set
            {
                if(_scriptManager != value)
                {
                    _scriptManager = value;
                    OnPropertyChanged("ScriptManager");
                }
            }
        }

        public string WebAddress
        {
            get
            {
                return _webAddress;
            }

            set
            {
                // This setter has no equality check, so assigning the same address again still
                // sets ForceUpdate, logs the address and raises the change notification.
                _webAddress = value;
                ForceUpdate = true;
                Console.WriteLine("WebAddress : {0}", _webAddress);
                OnPropertyChanged("WebAddress");
            }
        }

        public Visibility WebVisibility
        {
            get { return _webVisibility; }
            set
            {
                // Returns early when the value is unchanged, so bindings are notified only on a
                // real change; the other text and visibility setters work the same way.
                if (_webVisibility == value)
                    return;
                _webVisibility = value;
                OnPropertyChanged("WebVisibility");
            }
        }

        public Visibility ErrorContentVisibility
        {
            get { return _errorContentVisibility; }
            set
            {
                if (_errorContentVisibility == value)
                    return;
                _errorContentVisibility = value;
                OnPropertyChanged("ErrorContentVisibility");
            }
        }
        public string ErrorTitleText
        {
            get { return _errorTitleText; }
            set
            {
                if (_errorTitleText == value)
                    return;
                _errorTitleText = value;
                OnPropertyChanged("ErrorTitleText");
            }
        }

        public string ErrorContentText
        {
            get { return _errorContentText; }
            set
            {
                if (_errorContentText == value)
                    return;
                _errorContentText = value;
                OnPropertyChanged("ErrorContentText");
            }
        }

        /// <summary>
        /// This auto-property raises no notification; replacing the collection won't update
        /// bindings, but adding or removing items is reported by the collection itself.
        /// </summary>
        public ObservableCollection<MenuItemViewModel> MenuList { get; set; }

        public Visibility MenuButtonVisibility
        {
            get
            {
                return _menuButtonVisibility;
            }
            set
            {
                if(_menuButtonVisibility != value)
                {
                    _menuButtonVisibility = value;
                    OnPropertyChanged("MenuButtonVisibility");
                }
            }
        }

        // Command
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Command properties stay null until the owner assigns them.
        /// </summary>
        public ICommand MenuCommand { get; set; }
        public ICommand MenuSelected { get; set; }

        private IScriptManager _scriptManager;
        private Visibility _menuButtonVisibility;
        private Visibility _errorContentVisibility;
        private string _errorTitleText;
        private string _errorContentText;
        private Visibility _webVisibility;

        public MainWindowModel()
        {
            ForceUpdate = false;
            MenuList = new ObservableCollection<MenuItemViewModel>();
        }
    }
}
