/*
 * Base for models that raise PropertyChanged; Set stores a new value and notifies only when it
 * differs from the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace miraLor.DataModel
{
    public abstract class ObservableObject: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;


        protected void OnPropertyChanged([CallerMemberName] string? propName = null)
         => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string? propName = null)
        {
            // Equals uses the type's own equality, so assigning an equal value returns false
            // without raising the event.
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propName);
            return true;
        }
    }
}
