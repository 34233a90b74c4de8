/*
 * Base for view models that raise PropertyChanged. Setting IsBusy always notifies, even when the
 * value is unchanged. Subclasses report their own properties through OnPropertyChanged, passing
 * the property's name.
 */
using System.ComponentModel;

namespace AlsaRex.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
