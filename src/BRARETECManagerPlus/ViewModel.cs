using System.ComponentModel;

namespace Garlatix.BRARETECManagerPlus
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bindings of the views.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
