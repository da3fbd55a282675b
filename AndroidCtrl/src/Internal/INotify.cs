/*
 * Base class that raises PropertyChanged for a member name, filled in from the calling member's
 * name when omitted.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
#pragma warning disable SA1649 // File name should match first type name

namespace AndroidCtrl.Internal
{
    public class INotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Null or empty names are dropped, so no event is raised for them.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Handlers run on a thread-pool thread rather than the caller's, and the returned task
        /// completes after they return. With no handler attached, nothing is scheduled.
        /// </summary>
        protected virtual async Task OnPropertyChangedAsync([CallerMemberName] string? propertyName = null)
        {
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler != null && !string.IsNullOrEmpty(propertyName))
            {
                await Task.Run(() => handler.Invoke(this, new PropertyChangedEventArgs(propertyName))).ConfigureAwait(false);
            }
        }
    }
}
