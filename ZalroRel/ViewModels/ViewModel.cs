/*
 * Base for bindable view models. NotifyPropertyChanged raises PropertyChanged with the given name,
 * or with the calling member's name when a setter passes none.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZalroRel.ViewModels
{
    /**
     * Abstract base class: can't create instances directly
     */
    public abstract class ViewModel : INotifyPropertyChanged
    {
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
