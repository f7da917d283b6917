/*
 * Base class that raises PropertyChanged, taking the caller's member name when none is passed so
 * setters can call it without arguments.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Solrevo.Office365Backup.Views
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
