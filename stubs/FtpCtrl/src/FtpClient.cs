/*
 * Stand-in for the outside FtpCtrl library: the FTP client. All FTP work is done by FluentFTP's
 * AsyncFtpClient; one command runs at a time on the control connection, and a closed connection is
 * opened again before the next command. The blocking members run the work on the thread pool, so
 * they do not wait on the caller's synchronization context.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using FluentFTP.Exceptions;
using FtpCtrl.IO;

namespace FtpCtrl
{
    /// <summary>
    /// FTP client over FluentFTP.
    /// </summary>
    public sealed class FtpClient : IFtpClient, IDisposable
    {
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly AsyncFtpClient _ftp = new AsyncFtpClient();
        private string _host;
        private bool _disposed;

        internal FtpClient(string id)
        {
            ID = id;
            IO = new FtpIO(this);
        }

        /// <inheritdoc/>
        public string ID { get; }

        /// <inheritdoc/>
        public string Host
        {
            get => _host;
            set
            {
                _host = value;
                int i = value?.LastIndexOf(':') ?? -1;
                if (i > 0 && value.IndexOf(':') == i && int.TryParse(value.AsSpan(i + 1), NumberStyles.None, CultureInfo.InvariantCulture, out int port))
                {
                    _ftp.Host = value.Substring(0, i);
                    _ftp.Port = port;
                }
                else
                {
                    _ftp.Host = value;
                    _ftp.Port = 21;
                }
            }
        }

        /// <inheritdoc/>
        public bool KeepAlive
        {
            get => _ftp.Config.SocketKeepAlive;
            set
            {
                _ftp.Config.SocketKeepAlive = value;
                _ftp.Config.Noop = value;
            }
        }

        /// <inheritdoc/>
        public bool IsConnected => !_disposed && _ftp.IsConnected;

        /// <inheritdoc/>
        public IFtpIO IO { get; }

        /// <inheritdoc/>
        public void SetCredentials(string user, string password)
        {
            _ftp.Credentials = new NetworkCredential(user ?? string.Empty, password ?? string.Empty);
        }

        /// <inheritdoc/>
        public void Connect()
        {
            Run((f, ct) => Task.FromResult(true));
        }

        /// <inheritdoc/>
        public void Disconnect()
        {
            if (_disposed)
            {
                return;
            }
            Task.Run(async () =>
            {
                await _lock.WaitAsync().ConfigureAwait(false);
                try
                {
                    await _ftp.Disconnect().ConfigureAwait(false);
                }
                finally
                {
                    _lock.Release();
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs one job on the connection, opening it first when it is closed.
        /// </summary>
        internal async Task<T> RunAsync<T>(Func<AsyncFtpClient, CancellationToken, Task<T>> job, CancellationToken cancellationToken)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (!_ftp.IsConnected)
                {
                    await _ftp.Connect(cancellationToken).ConfigureAwait(false);
                }
                return await job(_ftp, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Blocking form of <see cref="RunAsync{T}"/>.
        /// </summary>
        internal T Run<T>(Func<AsyncFtpClient, CancellationToken, Task<T>> job)
        {
            return Task.Run(() => RunAsync(job, CancellationToken.None)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Disconnects and releases the connection.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                try
                {
                    Disconnect();
                }
                catch (Exception e) when (e is FtpException || e is System.IO.IOException || e is TimeoutException)
                {
                }
                _disposed = true;
                _ftp.Dispose();
            }
        }
    }
}
