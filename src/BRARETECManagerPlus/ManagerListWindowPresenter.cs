/*
 * Drives the manager list window: Show builds the search client, the view model and the window,
 * and the commands route add, edit, delete, select and back actions. Choosing another manager asks
 * for confirmation, then searches for it on the network and authenticates through the web API;
 * only a successful login becomes the latest login and closes the window. Search replies come in
 * on another thread into a shared locked list that the search loop polls. Closed reports true when
 * a new login was verified and false when the user backed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Garlatix.BRARETECManagerPlus.Communication;

namespace Garlatix.BRARETECManagerPlus
{
    public class ManagerListWindowPresenter : IDisposable
    {
        /// <summary>
        /// The search retries every interval until the timeout, so 3000 / 1000 gives three attempts
        /// of about one second each.
        /// </summary>
        private const int SEARCH_INTERVAL_MSEC = 1000;
        private const int SEARCH_TIMEOUT_MSEC = 3000;

        public event EventHandler<bool> Closed;

        private ManagerListWindow _window;
        private ManagerListWindowModel _viewModel;

        private EditAccountWindowPresenter _editWindow;

        /// <summary>
        /// Set when the current login was edited, so leaving the list has to verify that login
        /// again before it can be trusted.
        /// </summary>
        private bool _needToCheck;

        private MspClient _controller;
        private List<MspSearchData> _foundList;

        private void OnBackClick(object arg)
        {
            // If the current login was edited, Back re-verifies it and closes only on success;
            // otherwise it closes and reports false.
            if (_needToCheck)
            {
                var manager = LoginDataManager.Instance;
                this.CheckLoginData(manager.LatestLogin);
            }
            else
            {
                _window.Close();
                _window = null;
                this.Closed?.Invoke(this, false);
            }
        }

        private void OnAddClick(object arg)
        {
            _editWindow = new EditAccountWindowPresenter(EditAccountWindowPresenter.ViewMode.EditMode);
            _editWindow.EditCompleted += this.OnAddedLoginData;
            _editWindow.Show(_window, null);

            // The shadow stays visible until EditCompleted fires and the completion handler hides
            // it again.
            _viewModel.ShadowVisibility = Visibility.Visible;
        }

        private void OnEditClick(object arg)
        {
            _editWindow = new EditAccountWindowPresenter(EditAccountWindowPresenter.ViewMode.EditMode);
            _editWindow.EditCompleted += this.OnEditComplete;
            _editWindow.Show(_window, arg as LoginData);

            _viewModel.ShadowVisibility = Visibility.Visible;
        }
        private void OnAddedLoginData(LoginData loginData)
        {
            _editWindow.EditCompleted -= this.OnAddedLoginData;
            _editWindow = null;
            _viewModel.ShadowVisibility = Visibility.Collapsed;
            // A null result means the dialog was cancelled, so nothing is added.
            if (loginData == null)
            {
                return;
            }
            _viewModel.ManagerList.Add(new ManagerListItemModel(loginData));
        }

        private void OnEditComplete(LoginData loginData)
        {
            _editWindow.EditCompleted -= this.OnEditComplete;
            _editWindow = null;

            _viewModel.ShadowVisibility = Visibility.Collapsed;
            if(loginData == null)
            {
                return;
            }
            // Editing the current login marks it for a check on Back, because its address or
            // credentials may now differ.
            if (LoginDataManager.Instance.LatestLogin == loginData)
            {
                _needToCheck = true;
            }
            _viewModel.ManagerList.FirstOrDefault(item=>item.SourceData == loginData)?.Update();

        }

        private void OnSearchReceived(MspSearchData data)
        {
            // Replies arrive on the client's receive thread, so the list is locked.
            lock (_foundList)
            {
                _foundList.Add(data);
            }
        }

        private void OnSelectItem(object arg)
        {
            if(!(arg is LoginData loginData))
            {
                return;
            }
            // Selecting the login already in use needs no new connection, so it is handled like
            // Back.
            if (LoginDataManager.Instance.LatestLogin == loginData)
            {
                this.OnBackClick(null);
                return;
            }
            _window.ShowMessage(string.Format(Properties.Resources.Message_Connect_Confirm, loginData.DisplayName), MessageWindow.MessageButtonType.YesNo, (result) =>
            {
                if(result)
                {
                    this.CheckLoginData(loginData);
                }
            });
        }
        
        private void OnDeleteItem(object arg)
        {
            LoginData loginData = arg as LoginData;
            var manager = LoginDataManager.Instance;
            // The current login cannot be deleted, so the user is only told why and nothing
            // changes.
            if(manager.LatestLogin == loginData)
            {
                _window.ShowMessage(Properties.Resources.Message_Delete_Abort, MessageWindow.MessageButtonType.Ok);
                return;
            }
            _window.ShowMessage(string.Format(Properties.Resources.Message_Delete_Confirm, loginData.DisplayName), MessageWindow.MessageButtonType.YesNo, (result) =>
            {
                if (result)
                {
                    // The list item and the stored entry are removed, and the change is saved,
                    // only after the user confirms.
                    ManagerListItemModel target = _viewModel.ManagerList.FirstOrDefault(item => item.SourceData == loginData);
                    _viewModel.ManagerList.Remove(target);

                    manager.Delete(loginData);
                    manager.Save();
                }
            });


        }

        public void Dispose()
        {
            if(_controller != null)
            {
                _controller.OnSearchReceived -= this.OnSearchReceived;
                _controller.Dispose();
                _controller = null;
            }
            // The progress overlay is closed and the DataContext cleared before the window closes,
            // so no bindings stay on this presenter.
            if(_window != null)
            {
                _window.CloseProgress();
                _window.DataContext = null;
                _window.Close();
                _window = null;
            }
        }

        private async Task<bool> SearchManagerAsync(LoginData loginData)
        {
            // Runs on a pool thread because each attempt blocks for the full interval while it
            // waits for replies.
            return await Task.Run(() =>
            {
                for (int interval = 0; interval < ManagerListWindowPresenter.SEARCH_TIMEOUT_MSEC; interval += SEARCH_INTERVAL_MSEC)
                {
                    lock (_foundList)
                    {
                        // Earlier replies are cleared first, so only answers to this attempt's
                        // request are matched.
                        _foundList.Clear();
                    }
                    _controller.RequestSearch(new List<string>() { loginData.IPAddress });
                    Task.Delay(ManagerListWindowPresenter.SEARCH_INTERVAL_MSEC).Wait();

                    MspSearchData data;
                    lock (_foundList)
                    {
                        data = _foundList.FirstOrDefault(item => item.IPAddress == loginData.IPAddress);
                    }
                    if (data != null)
                    {
                        // On a match, the manager's reported name is stored as the login's host
                        // name.
                        loginData.HostName = data.Name;
                        return true;
                    }
                }
                return false;
            });
        }

        private void CheckLoginData(LoginData loginData)
        {
            _window.ShowProgress();

            this.SearchManagerAsync(loginData).ContinueWith((searchTask) =>
            {
                // A fault or a search that finds nothing both show the network error, because the
                // manager could not be reached.
                if (searchTask.IsFaulted || !searchTask.Result)
                {
                    _window.Dispatcher.Invoke(() =>
                    {
                        _window.CloseProgress();
                        _window.ShowMessage(Properties.Resources.Message_Network_Error, MessageWindow.MessageButtonType.Ok);
                    });
                    return;
                }

                WebApiClient client = new WebApiClient();
                client.AuthUserAsync(loginData).ContinueWith((task) =>
                {
                    _window.Dispatcher.Invoke(() =>
                    {
                        _window.CloseProgress();
                        // The auth result has three states: null means the request failed, false
                        // means rejected credentials, and true makes this the latest login and
                        // closes the list.
                        switch (task.Result)
                        {
                            case null:
                                _window.ShowMessage(Properties.Resources.Message_Network_Error, MessageWindow.MessageButtonType.Ok);
                                break;
                            case false:
                                _window.ShowMessage(Properties.Resources.Message_Login_Error, MessageWindow.MessageButtonType.Ok);
                                break;
                            default:
                                LoginDataManager.Instance.LatestLogin = loginData;

                                _window.Close();
                                this.Closed?.Invoke(this, true);
                                break;
                        }
                    });
                });
            });
        }

        private ManagerListWindowModel CreateViewModel()
        {
            ManagerListWindowModel vm = new ManagerListWindowModel()
            {
                BackCommand = new RelayCommand(OnBackClick),
                AddCommand = new RelayCommand(OnAddClick),
                EditCommand = new RelayCommand(OnEditClick),
                SelectCommand = new RelayCommand(OnSelectItem),
                DeleteCommand = new RelayCommand(OnDeleteItem),
            };

            var manager = LoginDataManager.Instance;
            manager.LoginDataList.ForEach((loginData) =>
            {
                ManagerListItemModel model = new ManagerListItemModel(loginData);
                // Only the entry equal to the latest login is marked connected when the list is
                // built.
                if (loginData == manager.LatestLogin)
                {
                    model.IsConnected = true;
                }
                vm.ManagerList.Add(model);
            });

            return vm;
        }

        public void Show(Window owner, Rect rect)
        {
            // The found list and search client are created before the window, because every
            // command that searches relies on them.
            _foundList = new List<MspSearchData>();
            _controller = new MspClient();
            _controller.OnSearchReceived += this.OnSearchReceived;

            _viewModel = this.CreateViewModel();
            _window = new ManagerListWindow()
            {
                DataContext = _viewModel,
                Owner = owner,
                Width = rect.Width,
                Height = rect.Height,
                Left = rect.Left,
                Top = rect.Top,
            };
            _window.Show();
        }
    }
}
