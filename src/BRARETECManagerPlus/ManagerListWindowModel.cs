/*
 * Holds the bindable state of the manager list window: the item collection, the commands the
 * presenter assigns, and the visibility of the shadow shown while an edit dialog is open.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;

namespace Garlatix.BRARETECManagerPlus
{
    public class ManagerListWindowModel : ViewModel
    {
        private ObservableCollection<ManagerListItemModel> _collection;

        private Visibility _shadowVisibility;

        /// <summary>
        /// Only a getter is exposed, so the view stays bound to the same collection, which the
        /// presenter fills and edits in place.
        /// </summary>
        public ObservableCollection<ManagerListItemModel> ManagerList { get { return _collection; } }

        public ICommand BackCommand { get; set; }

        public ICommand AddCommand { get; set; }

        public ICommand EditCommand { get; set; }

        public ICommand DeleteCommand { get; set; }
        public ICommand SelectCommand { get; set; }

        public Visibility ShadowVisibility
        {
            get
            {
                return _shadowVisibility;
            }
            // A change notification is raised only when the value really changes, so setting the
            // same visibility twice does nothing.
            set
            {
                if (_shadowVisibility != value)
                {
                    _shadowVisibility = value;
                    OnPropertyChanged("ShadowVisibility");
                }
            }
        }

        public ManagerListWindowModel()
        {
            _collection = new ObservableCollection<ManagerListItemModel>();
            // The shadow starts hidden, and the presenter shows it only while an add or edit
            // dialog is open.
            _shadowVisibility = Visibility.Collapsed;
        }
    }
}
