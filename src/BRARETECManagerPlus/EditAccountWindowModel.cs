/*
 * Holds the form state for adding or editing a login, together with the presenter that drives it.
 * The model's setters raise PropertyChanged only when a value changes, and its button visibilities
 * follow UseRegister, which the presenter sets when it builds the model. The presenter picks
 * register or edit mode at construction, and Show must run before any command fires, because the
 * commands use the window it creates. Saving goes through RegistData. Outside register mode it
 * writes to LoginDataManager at once. In register mode it first finds the device on the network
 * and checks the credentials through the web API, then saves and closes the window itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Garlatix.BRARETECManagerPlus
{
    public class EditAccountWindowModel : ViewModel
    {
        private string _title;
        private string _displayName;
        private string _iPAddress;
        private string _portNumber;
        private string _userId;
        private string _password;
        private bool _showSearchResult;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Set by the presenter when it builds the model; changing it raises no notice, so the
        /// three visibility properties below are read as fixed.
        /// </summary>
        public bool UseRegister { get; set; }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public string IPAddress
        {
            get { return _iPAddress; }
            set
            {
                if (_iPAddress != value)
                {
                    _iPAddress = value;
                    OnPropertyChanged("IPAddress");
                }
            }
        }

        public string PortNumber
        {
            get { return _portNumber; }
            set
            {
                if (_portNumber != value)
                {
                    _portNumber = value;
                    OnPropertyChanged("PortNumber");
                }
            }
        }

        public string UserId
        {
            get { return _userId; }
            set
            {
                if (_userId != value)
                {
                    _userId = value;
                    OnPropertyChanged("UserId");
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// In register mode only the register button shows; otherwise OK and Cancel show.
        /// </summary>
        public Visibility OkButtonVisibility
        {
            get { return UseRegister ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility CancelButtonVisibility
        {
            get { return UseRegister ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility RegistButtonVisibility
        {
            get { return UseRegister ? Visibility.Visible : Visibility.Collapsed; }
        }

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand RegistCommand { get; set; }
        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// Setting this to true asks the window to show and fill the search popup; the window sets
        /// it back to false when the popup loses focus.
        /// </summary>
        public bool ShowSearchResult
        {
            get { return _showSearchResult; }
            set
            {
                if (_showSearchResult != value)
                {
                    _showSearchResult = value;
                    OnPropertyChanged(nameof(ShowSearchResult));
                }
            }
        }
    }

    /// <summary>
    /// Receives the saved login, or null when the user cancels or saves an unchanged entry.
    /// </summary>
    public delegate void EditCompleteEventHandler(LoginData data);

    public class EditAccountWindowPresenter : IDisposable
    {
        /// <summary>
        /// Together these give three search rounds of one second each (i = 0, 1000, 2000) before
        /// giving up.
        /// </summary>
        const int SEARCH_INTERVAL_MSEC = 1000;
        const int SEARCH_TIMEOUT_MSEC = 3000;

		EditAccountWindow _window;
        EditAccountWindowModel _model;

        /// <summary>
        /// The login passed to Show, or null when none was given.
        /// </summary>
        LoginData _baseData;

        /// <summary>
        /// Created only in register mode, the only mode whose save runs the network search; null
        /// otherwise.
        /// </summary>
        Communication.MspClient _controller;
        List<Communication.MspSearchData> _foundList;

        public event EditCompleteEventHandler EditCompleted;

        public enum ViewMode
        {
            RegisterMode,
            EditMode,
        }

        public EditAccountWindowPresenter(ViewMode mode)
        {
            _model = CreateViewModel(mode);
            _baseData = null;

            if (mode == ViewMode.RegisterMode)
            {
                _foundList = new List<Communication.MspSearchData>();
                _controller = new Communication.MspClient();
                _controller.OnSearchReceived += OnSearchReceived;
            }
        }

        private void OnSearchReceived(Communication.MspSearchData data)
        {
            // Replies arrive on the client's receive thread, so the list is locked.
            lock (_foundList)
            {
                _foundList.Add(data);
            }
        }

		/// <summary>
		/// Backs CanExecute for OK and register: the address must be in IP format, the port an
		/// integer from 1 to 65535 (so "0" and "65536" fail and "8080" passes), the user id an
		/// e-mail address, and the password at least six characters.
		/// </summary>
		private bool ValidateData()
		{
			string address = _model.IPAddress;
			if (string.IsNullOrEmpty(address) || address.IsIpAddressFormat() == false) return false;

			string port = _model.PortNumber;
            int portValue;
            if(string.IsNullOrEmpty(port) || int.TryParse(port, out portValue) == false || portValue <= 0 || 65535 < portValue)
            {
                return false;
            }

			string userId = _model.UserId;
			if (string.IsNullOrEmpty(userId) || userId.IsEmailFormat() == false) return false;

			string password = _model.Password;
			if (string.IsNullOrEmpty(password) || password.Length < 6) return false;

			return true;
        }

        /// <summary>
        /// Runs on the thread pool so the blocking one-second waits leave the UI free; each round
        /// clears earlier replies, asks for this one address, waits, then looks for a reply with
        /// exactly that IP.
        /// </summary>
        private async Task<bool> SearchManagerAsync(LoginData loginData)
        {
            return await Task.Run(() =>
            {
                for (int i = 0; i < SEARCH_TIMEOUT_MSEC; i += SEARCH_INTERVAL_MSEC)
                {
                    lock (_foundList)
                    {
                        _foundList.Clear();
                    }
                    _controller.RequestSearch(new List<string>() { loginData.IPAddress });
                    Task.Delay(SEARCH_INTERVAL_MSEC).Wait();

                    Communication.MspSearchData found = null;
                    lock (_foundList)
                    {
                        found = _foundList.FirstOrDefault(data => data.IPAddress == loginData.IPAddress);
                    }
                    if (found != null)
                    {
                        // A match copies the device's name into the login's HostName before
                        // reporting success.
                        loginData.HostName = found.Name;
                        return true;
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// True means the caller may close the window now; false keeps it open, either because a
        /// message was shown or because register mode finishes later and closes the window itself.
        /// </summary>
        private bool RegistData()
        {
            #region "Validate"
            LoginData loginData = null;
            var manager = LoginDataManager.Instance;
            // Another entry with the same IP and port counts as a duplicate; the login being
            // edited is excluded by its Id, so saving it back is not flagged.
            var duplicateData = manager.LoginDataList.FirstOrDefault(data =>
                data.Id != _baseData?.Id && data.IPAddress == _model.IPAddress && data.PortNumber == _model.PortNumber);
            if (duplicateData != null)
            {
                _window.ShowMessage(string.Format(Properties.Resources.Message_Login_Duplicated,
                    duplicateData.DisplayName, duplicateData.IPAddress, duplicateData.PortNumber, duplicateData.UserId));
                return false;
            }
            #endregion `Validate'

            // In register mode a login passed in is registered anew, through the checks below.
            if (_baseData != null && !_model.UseRegister)
            {
                // Nothing changed: report null and allow closing without saving.
                if (_baseData.DisplayName == _model.DisplayName &&
                    _baseData.IPAddress == _model.IPAddress &&
                    _baseData.PortNumber == _model.PortNumber &&
                    _baseData.UserId == _model.UserId &&
                    _baseData.Password == _model.Password)
                {
                    EditCompleted?.Invoke(null);
                    return true;
                }

                // The existing object is updated in place; it is added to the manager only when no
                // entry has its IP, and then everything is saved.
                loginData = _baseData;
                loginData.DisplayName = _model.DisplayName;
                loginData.IPAddress = _model.IPAddress;
                loginData.PortNumber = _model.PortNumber;
                loginData.UserId = _model.UserId;
                loginData.Password = _model.Password;

                if (!manager.LoginDataList.Any(data => data.IPAddress == loginData.IPAddress))
                {
                    manager.Add(loginData, false);
                }
                manager.Save();
            }

            else
            {
                // UseSsl carries over from the login passed in, or is false when there is none.
                loginData = new LoginData(_model.DisplayName, _model.IPAddress, _model.PortNumber, _model.UserId, _model.Password) { UseSsl = _baseData?.UseSsl ?? false };
                if (_model.UseRegister)
                {
                    _window.ShowProgress();
                    #region "接続チェック"
                    DebugLog.Output("Register :: Start Search");
                    // Search and authentication run as chained continuations off the UI thread, so
                    // every window call inside them goes through the dispatcher.
                    SearchManagerAsync(loginData).ContinueWith((searchTask) =>
                    {
                        // IsFaulted is checked first so a failed search counts as false instead of
                        // rethrowing from Result.
                        bool result = !searchTask.IsFaulted && searchTask.Result;
                        DebugLog.Output("Register :: Search Result : {0}",result);

                        if (result == false)
                        {
                            _window.Dispatcher.Invoke(() =>
                            {
                                _window.CloseProgress();
                                _window.ShowMessage(Properties.Resources.Message_Network_Error);
                            });
                            return;
                        }
                        DebugLog.Output("Register :: Start Auth");
                        new Communication.WebApiClient().AuthUserAsync(loginData).ContinueWith((authTask) =>
                        {
							_window.Dispatcher.Invoke(() =>
							{
								_window.CloseProgress();
                                var isValid = authTask.Result;
                                // Null means no answer (network error), false means the
                                // credentials were rejected, and true means they were accepted.
                                if (isValid == null)
                                {
                                    _window.ShowMessage(Properties.Resources.Message_Network_Error);
                                }
								else if (isValid == false)
								{
									_window.ShowMessage(Properties.Resources.Message_Login_Error);
								}
								else
								{
									// On success any earlier entry is replaced by the new one,
									// which also becomes the latest login before saving; the
									// window closes before EditCompleted fires.
									if (_baseData != null)
									{
										manager.Delete(_baseData);
									}
									manager.Add(loginData, false);
									manager.LatestLogin = loginData;

									manager.Save();

									_window.Close();
									EditCompleted?.Invoke(loginData);
								}
							});
                        });
                    });
                    #endregion "接続チェック"

                    // Returning false keeps the window open while the checks run; the continuation
                    // above closes it on success.
                    return false;
                }

                // Outside register mode, with no login passed in, the new login is saved without
                // any network check.
                manager.Add(loginData, false);
                manager.Save();
            }

            EditCompleted?.Invoke(loginData);
            return true;
        }


        #region "Command"
        /// <summary>
        /// OK and register share RegistData and close the window only when it returns true.
        /// </summary>
        private void OnOkButtonClick(object arg)
        {
            if (RegistData())
            {
                _window.Close();
            }
        }
        private bool CanOkButtonClick(object arg)
        {
            return ValidateData();
        }

        /// <summary>
        /// Cancel reports null so listeners know nothing was saved.
        /// </summary>
        private void OnCancelButtonClick(object arg)
        {
            EditCompleted?.Invoke(null);
            _window.Close();
        }

        private void OnRegistButtonClick(object arg)
        {
            if (RegistData())
            {
                _window.Close();
            }
        }
        private bool CanRegistButtonClick(object arg)
        {
            return ValidateData();
        }

        private void OnSearchButtonClick(object arg)
        {
            _model.ShowSearchResult = true;
        }
        #endregion
        /// <summary>
        /// The mode is fixed here through UseRegister, and OK and register stay enabled only while
        /// ValidateData passes.
        /// </summary>
        private EditAccountWindowModel CreateViewModel(ViewMode mode)
        {
            var model = new EditAccountWindowModel()
            {
                UseRegister = mode == ViewMode.RegisterMode,
                OkCommand = new RelayCommand(OnOkButtonClick, CanOkButtonClick),
                CancelCommand = new RelayCommand(OnCancelButtonClick),
                RegistCommand = new RelayCommand(OnRegistButtonClick, CanRegistButtonClick),
                SearchCommand = new RelayCommand(OnSearchButtonClick),
            };

            return model;
        }

        /// <summary>
        /// Detaches and disposes the search client, then closes the progress overlay and the
        /// window, clearing DataContext first so the window no longer binds to the model.
        /// </summary>
        public void Dispose()
        {
            if (_controller != null)
            {
                _controller.OnSearchReceived -= OnSearchReceived;
                _controller.Dispose();
                _controller = null;
            }

            if (_window != null)
            {
                _window.CloseProgress();
                _window.DataContext = null;
                _window.Close();
            }
        }

        /// <summary>
        /// The window is inset 10 pixels from each side of the owner and 36 below its top, with its
        /// height fitted to content; e.g. an owner 500 wide at Left 200 gives a window 480 wide at
        /// Left 210.
        /// </summary>
        public void Show(Window owner, LoginData loginData = null)
        {
            if (loginData != null)
            {
                _model.Title = string.Format(Properties.Resources.Registration_Register_Edit, loginData.DisplayName);
            }
            else
            {
                _model.Title = Properties.Resources.Registration_Register_Title;
            }

            _window = new EditAccountWindow(_model)
            {
                Owner = owner,
                Width = owner.ActualWidth - 10 * 2,
                Left = owner.Left + 10,
                Top = owner.Top + 36,
                SizeToContent = SizeToContent.Height,
            };
            if (loginData != null)
            {
                _model.DisplayName = loginData.DisplayName;
                _model.IPAddress = loginData.IPAddress;
                _model.PortNumber = loginData.PortNumber;
                _model.UserId = loginData.UserId;
                _model.Password = loginData.Password;

                // A non-null _baseData marks this as an edit for RegistData, outside register mode.
                _baseData = loginData;
            }

            _window.Show();
        }

        /// <summary>
        /// Like the other Show but with explicit bounds; here the edit title is used only outside
        /// register mode. A login passed in still becomes _baseData, and register mode takes its
        /// UseSsl and deletes it once authentication succeeds.
        /// </summary>
        public void Show(Window owner, Rect rect, LoginData loginData = null)
        {
            if (loginData != null && _model.UseRegister == false)
            {
                _model.Title = string.Format(Properties.Resources.Registration_Register_Edit, loginData.DisplayName);
            }
            else
            {
                _model.Title = Properties.Resources.Registration_Register_Title;
            }

            _window = new EditAccountWindow(_model)
            {
                Owner = owner,
                Left = rect.Left,
                Top = rect.Top,
                Width = rect.Width,
                Height = rect.Height,
            };
            if (loginData != null)
            {
                _model.DisplayName = loginData.DisplayName;
                _model.IPAddress = loginData.IPAddress;
                _model.PortNumber = loginData.PortNumber;
                _model.UserId = loginData.UserId;
                _model.Password = loginData.Password;

                _baseData = loginData;
            }

            _window.Show();
        }
    }
}
