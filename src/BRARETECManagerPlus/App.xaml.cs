using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Garlatix.BRARETECManagerPlus.Communication;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// The program lives in the tray: only the tray's Exit ends it.
    /// </summary>
    public partial class App : Application
    {
        private NotifyIconWrapper _notifyIcon;
        private MainWindowPresenter _mainWindow;

        /// <summary>
        /// The program's folder in the user's local application data, where the menu icons are kept.
        /// </summary>
        public static string GetStorePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "garlatix", "BRARETEC Manager Plus");
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // WebApiClient builds its Accept-Language header from this.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;

            var splash = new SplashWindow();
            splash.Show();

            _notifyIcon = new NotifyIconWrapper();
            _mainWindow = new MainWindowPresenter();
            _notifyIcon.MainWindow = _mainWindow;
            EventReceiver.Instance.Notified += (s, list) => Dispatcher.Invoke(() => _notifyIcon.PushNotificationList(list));
            EventReceiver.Instance.Start();

            // A braretec-plus:// URL may be given as the first argument.
            var info = e.Args.Length > 0 ? CustomUrlHelper.AnalyzeCustomUrl(e.Args[0]) : null;
            switch (info?.UrlPathType)
            {
                case UrlPath.Register:
                    _mainWindow.ShowRegisterWindow(info.Login);
                    break;
                case UrlPath.Open:
                    _mainWindow.ShowWindow(info.Login, info.ReturnUrl);
                    break;
                default:
                    _mainWindow.ShowWindow(LoginDataManager.Instance.LatestLogin, null);
                    break;
            }
            splash.Close();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            EventReceiver.Release();
            _notifyIcon.Dispose();
            _mainWindow.Dispose();
        }
    }
}
