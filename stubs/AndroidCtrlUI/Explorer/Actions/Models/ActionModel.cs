/*
 * Stands in for the outside AndroidCtrlUI library. Common part of the transfer windows' models (copy,
 * delete, tar, sideload): runs one job on a worker thread with a cancellation token, lists every
 * AndroidCtrl transfer message the job reports (their state and progress update in place), has
 * finished media files scanned on the device that holds them, and tells the host through onClose
 * when the job is over (without onClose, it closes the window that shows the model).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Internal;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    public abstract class ActionModel : INotify, IDisposable
    {
        private bool _isRunning;
        private string _status;
        private ICommand _iCancel;

        private readonly EventHandler _onClose;
        private readonly CancellationTokenSource _cts = new();
        private readonly HashSet<ITransferMessage> _known = new();

        protected ActionModel(EventHandler onClose)
        {
            _onClose = onClose;
            Context = SynchronizationContext.Current;
        }

        /// <summary>Gets the transfer messages of the running or finished job.</summary>
        public ObservableCollection<ITransferMessage> Messages { get; } = new();

        /// <summary>Gets whether the job runs.</summary>
        public bool IsRunning
        {
            get => _isRunning;
            private set { if (_isRunning != value) { _isRunning = value; OnPropertyChanged(); } }
        }

        /// <summary>Gets the outcome of the job.</summary>
        public string Status
        {
            get => _status;
            protected set { if (_status != value) { _status = value; OnPropertyChanged(); } }
        }

        /// <summary>Cancels the running job, or closes the window when nothing runs.</summary>
        public ICommand ICancel => _iCancel ??= new UICommand(p =>
        {
            if (IsRunning)
                _cts.Cancel();
            else
                Close();
        });

        protected SynchronizationContext Context { get; }

        /// <summary>Clients on which finished files are announced to the media scanner; empty for none.</summary>
        protected List<IADBClient> ScanClients { get; } = new();

        /// <summary>Runs <paramref name="job"/> on a worker thread, then reports the outcome and closes on success.</summary>
        protected async Task RunAsync(Func<CancellationToken, bool> job)
        {
            if (IsRunning)
                return;
            IsRunning = true;
            Status = Res.GetString("general_running");

            bool ok;
            string error = null;
            try
            {
                ok = await Task.Run(() => job(_cts.Token)).ConfigureAwait(true);
            }
            catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException or NotSupportedException or OperationCanceledException)
            {
                ok = false;
                error = ex.Message;
            }

            IsRunning = false;
            Status = _cts.IsCancellationRequested ? Res.GetString("general_canceled")
                : ok ? Res.GetString("general_done")
                : error == null ? Res.GetString("general_failed") : $"{Res.GetString("general_failed")}: {error}";

            if (ok)
                Close();
        }

        private void Close()
        {
            if (_onClose != null)
                _onClose(this, EventArgs.Empty);
            else
                Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == this)?.Close();
        }

        /// <summary>Transfer handler given to AndroidCtrl: lists new messages and scans finished media files.</summary>
        protected void OnTransfer(object sender, FileTransferEventArgs e)
        {
            ITransferMessage msg = e.Message;
            lock (_known)
            {
                if (_known.Add(msg))
                    Clients.Post(Context, () => Messages.Add(msg));
            }

            if (msg.State == TransferState.Done && ScanClients.Count > 0)
            {
                string id = msg.Mode == TransferMode.Delete ? msg.SrcDeviceID : msg.DestDeviceID ?? msg.SrcDeviceID;
                ScanClients.FirstOrDefault(c => c.ID == id)?.Device.IO.MediaScanner.ScanObject(msg, MediaScanMode.Media);
            }
        }

        public virtual void Dispose()
        {
            if (!_cts.IsCancellationRequested)
                _cts.Cancel();
            GC.SuppressFinalize(this);
        }
    }
}
