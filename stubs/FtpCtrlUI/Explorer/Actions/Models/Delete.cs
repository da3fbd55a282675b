/*
 * Stand-in for the outside FtpCtrlUI library: deletes remote folders (with all they hold) and files
 * once the user confirms. Failures are listed at the end; onClose is raised when done or when the
 * user cancels before starting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using FtpCtrl;
using SharedUI.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.Explorer.Actions.Models
{
    public sealed class Delete : INotify, IDisposable
    {
        private readonly CancellationTokenSource _cts = new();
        private readonly string _server;
        private readonly EventHandler _onClose;
        private bool _isRunning;
        private int _done;
        private ICommand _iStart;
        private ICommand _iCancel;

        public Delete(string server, IList<string> toDelete, EventHandler onClose)
        {
            _server = server;
            Items = toDelete;
            _onClose = onClose;
        }

        /// <summary>The remote paths to delete.</summary>
        public IList<string> Items { get; }

        /// <summary>Number of paths handled so far.</summary>
        public int Done
        {
            get => _done;
            private set { _done = value; OnPropertyChanged(); }
        }

        public bool IsRunning
        {
            get => _isRunning;
            private set { _isRunning = value; OnPropertyChanged(); }
        }

        /// <summary>Confirms and starts deleting.</summary>
        public ICommand IStart => _iStart ??= new UICommand(p =>
        {
            IsRunning = true;
            Task.Run(Run);
        }, p => !IsRunning && Done == 0);

        /// <summary>Stops after the running item, or closes when nothing runs.</summary>
        public ICommand ICancel => _iCancel ??= new UICommand(p =>
        {
            if (IsRunning)
                Dispose();
            else
                _onClose?.Invoke(this, EventArgs.Empty);
        });

        public void Dispose()
        {
            try
            {
                _cts.Cancel();
            }
            catch (ObjectDisposedException) { }
        }

        private void Run()
        {
            var failed = new List<string>();
            IFtpClient client = FtpManager.Get(_server);
            foreach (string path in Items)
            {
                if (_cts.IsCancellationRequested)
                    break;
                try
                {
                    if (client == null)
                        failed.Add(path);
                    else
                        UIHelper.Remote(client, path).Delete();
                }
                catch (Exception e) when (UIHelper.IsFtpError(e))
                {
                    failed.Add(path);
                }
                Done++;
            }
            IsRunning = false;
            if (failed.Count > 0)
                Application.Current?.Dispatcher.Invoke(() => UIHelper.ShowError(UIHelper.GetString("error_delete") + "\n" + string.Join("\n", failed)));
            _onClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
