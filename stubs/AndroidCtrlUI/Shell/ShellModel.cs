/*
 * Stands in for the outside AndroidCtrlUI library. An interactive shell on a device: AndroidCtrl's
 * IShell runs "sh" on the device, its output and errors are appended to Output, the input line is
 * written to it on Execute.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrlUI.Internal;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Shell
{
    public sealed class ShellModel : INotify, IDisposable
    {
        private bool _disposed;
        private string _input;
        private IShell _shell;
        private ICommand _iExecute;
        private ICommand _iOnKeyDown;

        private readonly IADBClient _client;
        private readonly SynchronizationContext _context;
        private readonly StringBuilder _output = new();

        public ShellModel(IDeviceInfo device)
        {
            Device = device;
            _client = Clients.Get(device);
            _context = SynchronizationContext.Current;
            Open();
        }

        public IDeviceInfo Device { get; }

        /// <summary>Gets what the shell wrote so far.</summary>
        public string Output => _output.ToString();

        /// <summary>Gets or sets the command line to send.</summary>
        public string Input
        {
            get => _input;
            set { if (_input != value) { _input = value; OnPropertyChanged(); } }
        }

        /// <summary>Gets whether the shell runs.</summary>
        public bool IsRunning => _shell != null && !_shell.HasExited;

        public ICommand IExecute => _iExecute ??= new UICommand(p =>
        {
            _shell.WriteLine(Input ?? string.Empty);
            Input = string.Empty;
        }, p => IsRunning);

        /// <summary>Enter in the input line executes it.</summary>
        public ICommand IOnKeyDown => _iOnKeyDown ??= new UICommand<KeyEventArgs>(p =>
        {
            if (p.Key == Key.Enter && IExecute.CanExecute(null))
            {
                IExecute.Execute(null);
                p.Handled = true;
            }
        });

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            Close();
        }

        private void Open()
        {
            _shell = _client?.GetShell();
            if (_shell == null)
            {
                Append(Res.GetString("shell_no_shell") + Environment.NewLine);
                return;
            }

            _shell.OutputEventHandler += OnData;
            _shell.ErrorEventHandler += OnData;
            _shell.ClosedEventHandler += OnClosed;
            if (!_shell.Start())
                Append(Res.GetString("shell_no_shell") + Environment.NewLine);
            OnPropertyChanged(nameof(IsRunning));
        }

        private void Close()
        {
            if (_shell == null)
                return;
            _shell.OutputEventHandler -= OnData;
            _shell.ErrorEventHandler -= OnData;
            _shell.ClosedEventHandler -= OnClosed;
            _shell.Dispose();
            _shell = null;
        }

        private void OnData(object sender, ShellDataEventArgs e) => Append(e.Data + Environment.NewLine);

        private void OnClosed(object sender, EventArgs e) => Clients.Post(_context, () =>
        {
            OnPropertyChanged(nameof(IsRunning));
            CommandManager.InvalidateRequerySuggested();
        });

        private void Append(string text) => Clients.Post(_context, () =>
        {
            _output.Append(text);
            OnPropertyChanged(nameof(Output));
        });
    }
}
