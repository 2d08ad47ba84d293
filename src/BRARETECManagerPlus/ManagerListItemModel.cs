/*
 * Wraps one saved login entry for display in the manager list, reading the name, address and user
 * id live from the wrapped LoginData and tracking whether it is the connected entry.
 */
namespace Garlatix.BRARETECManagerPlus
{
    public class ManagerListItemModel : ViewModel
    {
        private LoginData _sourceData;
        public LoginData SourceData
        {
            get
            {
                return _sourceData;
            }
            set
            {
                _sourceData = value;
            }
        }

        /// <summary>
        /// These getters read through to SourceData on every access, so they return null while it
        /// is null and show edits made to the same LoginData once Update is called.
        /// </summary>
        public string DisplayName { get { return _sourceData?.DisplayName; } }

        public string Address { get { return _sourceData?.IPAddress; } }

        public string UserId { get { return _sourceData?.UserId; } }

        private bool _isConnected;
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                if(_isConnected != value)
                {
                    _isConnected = value;
                    OnPropertyChanged("IsConnected");
                }
            }
        }

        public ManagerListItemModel(LoginData loginData)
        {
            _sourceData = loginData;

        }

        public void Update()
        {
            // An empty property name tells WPF bindings that every property changed, so all three
            // read-through values refresh at once.
            OnPropertyChanged("");
        }
    }
}
