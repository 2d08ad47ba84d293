using System;
using System.Windows;
using System.Windows.Media;
using Garlatix.BRARETECManagerPlus.Communication;
using Garlatix.BRARETECManagerPlus.Properties;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// Drives the main window: the server's pages and menu for a login, the overlays that stay
    /// with the window, and the register and account list windows opened over it.
    /// </summary>
    public class MainWindowPresenter : IDisposable
    {
        private MainWindow _window;
        private ButtonWindow _buttonWindow;
        private ErrorContentWindow _errorWindow;
        private readonly MainWindowModel _model;
        private readonly ScriptManager _scriptManager;

        /// <summary>
        /// The program's own menu entry, which opens the account list.
        /// </summary>
        private readonly MenuItemViewModel _managerListItem;

        /// <summary>
        /// The login whose pages are shown: the menu's entries and the page's reloads go to its server.
        /// </summary>
        private LoginData _login;

        private EditAccountWindowPresenter _editWindow;
        private ManagerListWindowPresenter _managerList;

        public MainWindowPresenter()
        {
            _managerListItem = new MenuItemViewModel(Resources.Menu_ManagerList, null, (ImageSource)null);
            _model = new MainWindowModel()
            {
                ErrorContentVisibility = Visibility.Collapsed,
                ErrorTitleText = Resources.Error_Server_Title,
                ErrorContentText = Resources.Error_Server_Content,
                MenuButtonVisibility = Visibility.Collapsed,
                CloseCommand = new RelayCommand(o => _window.Hide()),
                MenuCommand = new RelayCommand(OnMenuClick),
                MenuSelected = new RelayCommand(OnMenuSelected),
            };
            _scriptManager = new ScriptManager(Navigate);
            _model.ScriptManager = _scriptManager;
        }

        /// <summary>
        /// Shows the server's pages for the login, at url when one is given. Without a login (none
        /// saved yet) the register window opens over the main window.
        /// </summary>
        public void ShowWindow(LoginData login, string url)
        {
            if (login == null)
            {
                ShowRegisterWindow(null);
                return;
            }
            ShowMainWindow();
            Load(login, url);
        }

        /// <summary>
        /// Opens the register window over the main window, filled from the login when one is given.
        /// </summary>
        public void ShowRegisterWindow(LoginData login)
        {
            ShowMainWindow();
            _editWindow?.Dispose();
            _editWindow = new EditAccountWindowPresenter(EditAccountWindowPresenter.ViewMode.RegisterMode);
            _editWindow.EditCompleted += OnRegistered;
            _editWindow.Show(_window, GetContentRect(), login);
        }

        private void OnRegistered(LoginData login)
        {
            _editWindow.EditCompleted -= OnRegistered;
            _editWindow.Dispose();
            _editWindow = null;
            // The register checks have already saved the login as the latest one.
            if (login != null)
            {
                Load(login, null);
            }
        }

        private void ShowMainWindow()
        {
            if (_window == null)
            {
                _window = new MainWindow() { DataContext = _model };
                _window.Show();

                // An owner must have been shown before it is set. The buttons are shown last, so
                // that they stay above the error content.
                _errorWindow = new ErrorContentWindow() { DataContext = _model, Owner = _window };
                _buttonWindow = new ButtonWindow() { DataContext = _model, Owner = _window };
                PlaceOverlays();
                _errorWindow.Show();
                _buttonWindow.Show();

                _window.LocationChanged += (s, e) => PlaceOverlays();
                _window.IsVisibleChanged += (s, e) => _errorWindow.Visibility = _buttonWindow.Visibility = _window.Visibility;
            }
            _window.Show();
            if (_window.WindowState == WindowState.Minimized)
            {
                _window.WindowState = WindowState.Normal;
            }
            _window.Activate();
        }

        /// <summary>
        /// The main window's content area on the screen, where the windows over it are laid.
        /// </summary>
        private Rect GetContentRect()
        {
            var content = (FrameworkElement)_window.Content;
            return new Rect(content.PointToDpiScreen(new Point(0, 0)), new Size(content.ActualWidth, content.ActualHeight));
        }

        private void Place(Window overlay, Rect rect)
        {
            overlay.Left = rect.Left;
            overlay.Top = rect.Top;
            overlay.Width = rect.Width;
            overlay.Height = rect.Height;
        }

        private void PlaceOverlays()
        {
            var rect = GetContentRect();
            Place(_errorWindow, rect);
            Place(_buttonWindow, rect);
        }

        /// <summary>
        /// Goes to the login's pages and loads the server's menu. A server that does not answer
        /// for the menu gets the error content in place of the pages.
        /// </summary>
        private async void Load(LoginData login, string url)
        {
            _login = login;
            _model.WebAddress = login.CreateAutoLoginUrl(url);

            var menu = await new WebApiClient().GetMenuAsync(login);
            _model.WebVisibility = menu != null ? Visibility.Visible : Visibility.Collapsed;
            _model.ErrorContentVisibility = menu != null ? Visibility.Collapsed : Visibility.Visible;

            // The account list stays in the menu when the server does not answer, so that another
            // account can be chosen.
            _model.MenuList.Clear();
            if (menu != null)
            {
                menu.ForEach(info => _model.MenuList.Add(new MenuItemViewModel(info.Title, info.Url, info.ImageString)));
                _model.MenuList.Add(new MenuItemViewModel());
            }
            _model.MenuList.Add(_managerListItem);
            _model.MenuButtonVisibility = Visibility.Visible;
        }

        private void OnMenuClick(object arg)
        {
            var menuWindow = new MenuWindow() { DataContext = _model, Owner = _window };
            Place(menuWindow, GetContentRect());
            menuWindow.Show();
        }

        private void OnMenuSelected(object arg)
        {
            if (arg == _managerListItem)
            {
                _managerList = new ManagerListWindowPresenter();
                _managerList.Closed += OnManagerListClosed;
                _managerList.Show(_window, GetContentRect());
                return;
            }
            if (arg is MenuItemViewModel item)
            {
                Navigate(item.Url);
            }
        }

        /// <summary>
        /// Goes to the return url on the shown login's server.
        /// </summary>
        private void Navigate(string url)
        {
            if (_login != null)
            {
                _model.WebAddress = _login.CreateAutoLoginUrl(url);
            }
        }

        /// <summary>
        /// True means another login was checked and made the latest: it is saved and loaded.
        /// </summary>
        private void OnManagerListClosed(object sender, bool changed)
        {
            _managerList.Closed -= OnManagerListClosed;
            _managerList.Dispose();
            _managerList = null;
            if (changed)
            {
                LoginDataManager.Instance.Save();
                Load(LoginDataManager.Instance.LatestLogin, null);
            }
        }

        public void Dispose()
        {
            _scriptManager.Dispose();
            _editWindow?.Dispose();
            _managerList?.Dispose();
            _buttonWindow?.Close();
            _errorWindow?.Close();
            _window?.Close();
        }
    }
}
