/*
 * Hosts the login edit form as an overlay window bound to an EditAccountWindowModel passed in.
 * Once loaded, it builds a hidden search-result popup and shows it whenever the model's
 * ShowSearchResult turns true. A result picked there is copied into the model. The form follows
 * its owner as the owner moves, and carries the popup and the progress and message overlays along
 * with it. ShowProgress, CloseProgress and ShowMessage let a presenter cover the form while work
 * runs or report an outcome.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// EditAccountWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EditAccountWindow : OverlayWindow
    {
        ProgressWindow _progress = null;
        /// <summary>
        /// Offset from the owner's top-left corner, taken on load, that OnOwnerLocationChanged
        /// reapplies so this window keeps its place relative to the owner.
        /// </summary>
        private Point _marginFromWindow = new Point();
        private SearchResultWindow _searchWindow = null;
        private MessageWindow _messageWindow = null;

        public EditAccountWindow(EditAccountWindowModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            // Setup that needs real sizes and screen points waits for Loaded, once the window has
            // been laid out.
            Loaded += (s, e) =>
            {
                var buttonPos = SearchButton.PointToDpiScreen(new Point(0, 0));
                // Popup width is the form width minus twice the gap from the search button's left
                // edge to the form's right edge; e.g. Left 100, ActualWidth 400 and the button at
                // X 450 give a gap of 50 and a width of 300.
                _searchWindow = new SearchResultWindow()
                {
                    Width = ActualWidth - (Left + ActualWidth - buttonPos.X) * 2,
                    SizeToContent = SizeToContent.Height,
                    Owner = this,
                    ItemSelected = new RelayCommand(o =>
                    {
                        SearchedListItem item = o as SearchedListItem;
                        System.Console.WriteLine("ItemSelected {0}", item?.Address);
                        if (item != null)
                        {
                            // Name, address and port come from the found device, user id and
                            // password are blanked, and focus moves to the user id box whether or
                            // not an item was picked.
                            var data = item.SearchData;
                            viewModel.DisplayName = data.Name;
                            viewModel.IPAddress = data.IPAddress;
                            viewModel.PortNumber = data.PortNumber.ToString();
                            viewModel.UserId = string.Empty;
                            viewModel.Password = string.Empty;
                        }
                        UserIdText.Focus();
                    }),
                    Visibility = Visibility.Collapsed,
                };
                // Losing focus hides the popup and sets ShowSearchResult back to false; since the
                // model raises a change only when the value differs, this reset lets the next
                // search click show the popup again.
                _searchWindow.Deactivated += (s1, e1) =>
                {
                    System.Console.WriteLine("Search deactivated");
                    if (viewModel.ShowSearchResult)
                    {
                        _searchWindow.Visibility = Visibility.Collapsed;
                        viewModel.ShowSearchResult = false;
                    }
                };

                if (Owner != null)
                {
                    _marginFromWindow = new Point(Left - Owner.Left, Top - Owner.Top);
                    System.Console.WriteLine("Margin From Window {0} / Current[{1}, {2}]", _marginFromWindow, Left, Top);
                    Owner.LocationChanged += OnOwnerLocationChanged;
                }

                // Only the switch to true acts here: the popup's right edge goes to the search
                // button's left edge, its top level with the button, then it is shown and told to
                // start a fresh search.
                viewModel.PropertyChanged += (s1, e1) =>
                {
                    if (e1.PropertyName == nameof(viewModel.ShowSearchResult))
                    {
                        var pos = SearchButton.PointToDpiScreen(new Point(0, 0));
                        if (viewModel.ShowSearchResult)
                        {
                            _searchWindow.Focus();
                            _searchWindow.Left = pos.X - _searchWindow.Width;
                            _searchWindow.Top = pos.Y;
                            _searchWindow.Visibility = Visibility.Visible;
                            _searchWindow.SearchManager();
                        }
                    }
                };
            };

            // Unhooking from the owner stops later owner moves from repositioning a closed form.
            Closed += (s, e) =>
            {
                if (Owner != null)
                {
                    Owner.LocationChanged -= OnOwnerLocationChanged;
                }
            };
        }

        void OnOwnerLocationChanged(object sender, System.EventArgs arg)
        {
            System.Console.WriteLine("OnOwnerLocationChanged : Owner[{0}, {1}] Current[{2},{3}]", Owner.Left, Owner.Top, Left, Top);
            Left = Owner.Left + _marginFromWindow.X;
            Top = Owner.Top + _marginFromWindow.Y;
            System.Console.WriteLine("Move to [{0}, {1}]", Left, Top);

            // After an owner move the popup is placed one pixel below the IP address box rather
            // than beside the search button.
            var ipPos = IPAddressText.PointToDpiScreen(new Point(0, IPAddressText.ActualHeight + 1));
            _searchWindow.Left = ipPos.X;
            _searchWindow.Top = ipPos.Y;

            // The progress and message overlays are moved to the form's new screen position so
            // they keep covering it.
            var pos = this.PointToDpiScreen(new Point(0, 0));
            if (_progress != null)
            {
                _progress.Top = pos.Y;
                _progress.Left = pos.X;
            }
            if (_messageWindow != null)
            {
                _messageWindow.Top = pos.Y;
                _messageWindow.Left = pos.X;
            }
        }

        public void ShowProgress()
        {
            // A second call while an overlay is up does nothing, so at most one progress window
            // exists at a time.
            if (_progress != null) { return; }

            // The overlay copies the form's current size and position so it covers the whole form.
            _progress = new ProgressWindow()
            {
                Owner = this,
                Width = ActualWidth,
                Height = ActualHeight,
                Left = Left,
                Top = Top,
            };
            _progress.Show();
        }

        public void CloseProgress()
        {
            // With no overlay open this only resets the field; clearing it lets ShowProgress
            // create a new one later.
            _progress?.Close();
            _progress = null;
        }

        public void ShowMessage(string message)
        {
            // An earlier message is replaced: its Closed handler is detached before closing it, so
            // closing the old window cannot clear the field that is about to hold the new one.
            System.Action action = () =>
            {
                if (_messageWindow != null)
                {
                    _messageWindow.Closed -= OnMessageWindowClosed;
                    _messageWindow.Close();
                }

                _messageWindow = new MessageWindow(message)
                {
                    Owner = this,
                    Width = ActualWidth,
                    Height = ActualHeight,
                    Left = Left,
                    Top = Top,
                };
                _messageWindow.Closed += OnMessageWindowClosed;
                _messageWindow.Show();
            };
            // Callers on other threads, such as task continuations, are marshalled onto the
            // window's dispatcher before any window is touched.
            if (Dispatcher.CheckAccess()) { action(); }
            else { Dispatcher.Invoke(action); }
        }

        private void OnMessageWindowClosed(object sender, System.EventArgs e)
        {
            // Clearing the field stops OnOwnerLocationChanged and ShowMessage from using a message
            // window that has closed.
            _messageWindow.Closed -= OnMessageWindowClosed;
            _messageWindow = null;
        }
    }
}
