/*
 * Base for change-notifying models. Null or empty property names are ignored. The async variant
 * raises the event on a thread-pool thread, so handlers run off the caller's thread.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace SharedUI.Base
{
    public class INotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            if (!string.IsNullOrEmpty(propertyName)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual async Task OnPropertyChangedAsync([CallerMemberName] string? propertyName = null)
        {
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler != null && !string.IsNullOrEmpty(propertyName))
            {
                await Task.Run(() => handler(this, new PropertyChangedEventArgs(propertyName))).ConfigureAwait(false);
            }
        }
    }
}
