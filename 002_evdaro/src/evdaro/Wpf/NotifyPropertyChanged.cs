using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace evdaro.Wpf
{
    /// <summary>
    /// Base class for bindable objects that raise PropertyChanged.
    /// </summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property (the calling property when no name is given).
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
