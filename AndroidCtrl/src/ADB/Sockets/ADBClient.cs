/*
 * Exposes one device reached over an ADBSocket as an ADB client: channel, shell and framebuffer
 * requests go through the socket, and features, version, serial, state and transport are read from
 * it, while emulator, forward, reverse, reconnect and device-path calls throw. LastState is the
 * shared state, and its setter raises the private _waitRegister event on each change, which is how
 * WaitFor learns that its target state was reached. SetOffline and Dispose move the client to
 * Offline. Dispose also cancels _cts so any WaitFor in progress wakes and throws.
 */
using AndroidCtrl.ADB.Device.Screen;
using AndroidCtrl.ADB.Device.Shell;
using AndroidCtrl.ADB.Shares;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace AndroidCtrl.ADB.Sockets
{
    public sealed class ADBClient : ADBClientBase, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Cancelled by Dispose; WaitFor registers on this token, so disposal releases blocked
        /// waiters.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private bool _disposed;
        #endregion Private Fields

        #region Internal Constructors
        internal ADBClient(ADBSocket socket)
            : base(socket?.Device?.Serial)
        {
            ADBSocket = socket ?? throw ExFactory.ArgumentNull(nameof(socket), typeof(ADBSocket));
            LastState = socket.Device.State;
        }
        #endregion Internal Constructors

        #region Public Destructors
        ~ADBClient()
        {
            Dispose(false);
        }
        #endregion Public Destructors

        #region Public Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(obj: this);
        }
        #endregion Public Methods

        #region Private Methods
        private void Dispose(bool disposing)
        {
            // Runs once: the cancel wakes WaitFor callers, and SetOffline disconnects the socket
            // and may ask the monitor to rescan.
            if (!_disposed)
            {
                _cts?.Cancel();
                SetOffline(true);
                _disposed = true;
            }
            // Managed cleanup happens only on Dispose(), not on the finalizer path. Fields are
            // nulled so the null-conditional members return their fallbacks afterwards: empty
            // features, version 0, null channel, empty serial, Unknown state.
            if (disposing)
            {
                Thread.Sleep(100);
                ADBSocket?.Dispose();
                _cts?.Dispose();
                _cts = null;
                ADBSocket = null;
                _waitRegister = null;
            }
        }
        #endregion Private Methods

        #region Public Properties
        public override IEnumerable<string> Features => ADBSocket?.Features ?? Enumerable.Empty<string>();

        public override DeviceState LastState
        {
            get => base.LastState;
            internal set
            {
                // Raises _waitRegister only on an actual change, so setting the same state twice
                // wakes no waiter.
                if (base.LastState != value)
                {
                    base.LastState = value;
                    _waitRegister?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public override uint Version => ADBSocket is ADBSocket socket ? (uint)socket.Version : 0u;
        #endregion Public Properties

        #region Public Methods
        public override IChannel GetChannel() => ADBSocket?.GetChannel(CmdTimeout);

        /// <summary>
        /// A timeout of 0 means the client's CmdTimeout.
        /// </summary>
        public override IChannel GetChannel(int timeout) => ADBSocket?.GetChannel(timeout == 0 ? CmdTimeout : timeout);

        public override IFramebuffer GetFramebuffer() => ADBSocket?.Connected == true ? Device.Screen.GetFramebuffer() : null;

        /// <summary>
        /// A shell is offered only while the socket is connected and the last state is Device or
        /// Recovery; otherwise null.
        /// </summary>
        public override IShell GetShell() => ADBSocket?.Connected == true && (LastState == DeviceState.Device || LastState == DeviceState.Recovery)
                                                 ? new Shell(this)
                                                 : null;

        public override IEnumerable<string> Emu(string cmd, ProcessResponseEventHandler responseEventHandler, int timeout = 0) => throw ExFactory.NotImplementedFeature(typeof(ADB));

        public override IEnumerable<string> Forward(
            [AllowNull]string args,
            FRPortType localPortType,
            string localPort,
            FRPortType remotePortType,
            string remotePort)
            => throw ExFactory.NotImplementedFeature(typeof(ADB));

        public override string GetDevPath() => throw ExFactory.NotImplementedFeature(typeof(ADB));

        public override string GetSerial() => ADBSocket?.Device?.Serial ?? string.Empty;

        /// <summary>
        /// Refreshes LastState from the socket's device, which can wake WaitFor; it falls back to
        /// Unknown when the socket or device is gone.
        /// </summary>
        public override DeviceState GetState() => LastState = ADBSocket?.Device?.State ?? DeviceState.Unknown;

        public override Transport GetTransport() => ADBSocket?.Device?.Transport ?? Transport.None;

        public override bool Reconnect(Reconnect mode) => throw ExFactory.NotImplementedFeature(typeof(ADB));

        public override IEnumerable<string> Reverse(
            [AllowNull]string args,
            FRPortType remotePortType,
            string remotePort,
            FRPortType localPortType,
            string localPort)
            => throw ExFactory.NotImplementedFeature(typeof(ADB));

        public override void WaitFor(Transport transport, DeviceState state, CancellationToken cancellationToken)
        {
            // Only Device or Offline can be awaited, over any transport except None and USB.
            // Unknown and None are argument errors; other states and USB are unsupported.
            if (state == DeviceState.Unknown)
            { throw ExFactory.Argument(nameof(state), $"The {typeof(DeviceState)} can't be {DeviceState.Unknown}."); }
            else if (state != DeviceState.Device && state != DeviceState.Offline)
            { throw ExFactory.NotSupported($"The provided {state} isn't supported by {typeof(ADBClient)}."); }
            else if (transport == Transport.None)
            { throw ExFactory.Argument(nameof(transport), $"The {typeof(Transport)} can't be {Transport.None}."); }
            else if (transport == Transport.USB)
            { throw ExFactory.NotSupported($"The provided {transport} isn't supported by {typeof(ADBClient)}."); }

            // Returns at once if the client is already in the requested state.
            if (LastState != state)
            {
                using (AutoResetEvent re = new AutoResetEvent(initialState: false))
                {
                    CancellationToken cts = _cts.Token;
                    using (cts.Register(cts_Canceled))
                    using (cancellationToken.Register(cts_Canceled))
                    {
                        _waitRegister += new EventHandler(ADBClient__WaitRegister);
                        // Called once right after subscribing, so a state change between the check
                        // above and the subscription still ends the wait.
                        ADBClient__WaitRegister(this, EventArgs.Empty);

                        re.WaitOne();

                        // After waking, a cancellation from disposal or from the caller's token
                        // surfaces as OperationCanceledException; otherwise the state was reached.
                        cts.ThrowIfCancellationRequested();
                        cancellationToken.ThrowIfCancellationRequested();
                        return;
                    }

                    void ADBClient__WaitRegister(object s, EventArgs e)
                    {
                        if (LastState == state)
                        {
                            re.Set();
                            _waitRegister -= new EventHandler(ADBClient__WaitRegister);
                        }
                    }

                    // Either token's cancellation releases the wait and unsubscribes the handler.
                    void cts_Canceled()
                    {
                        re.Set();
                        _waitRegister -= new EventHandler(ADBClient__WaitRegister);
                    }
                }
            }
        }
        #endregion Public Methods

        #region Private Events
        private event EventHandler _waitRegister;
        #endregion Private Events

        #region Internal Properties
        internal ADBSocket ADBSocket { get; private set; }
        #endregion Internal Properties

        #region Internal Methods
        internal override void SetOffline(bool forceScan)
        {
            // Read before LastState changes, so the monitor scan is forced only when the client
            // moves into Offline and forceScan is set; a client that is already Offline skips it.
            bool forceScanNow = LastState == DeviceState.Offline;
            ADBSocket?.Disconnect();
            LastState = DeviceState.Offline;
            if (!forceScanNow && forceScan)
            { ADB.Monitor.ForceScan(); }
        }
        #endregion Internal Methods
    }
}
