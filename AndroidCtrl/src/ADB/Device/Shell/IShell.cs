/*
 * Contract for a remote shell session on a device. A caller starts it, optionally with a command,
 * writes input, receives output and error data through events, and then waits for exit or forces
 * it. ExitCode, ExitTime and HasExited report the finished state, Mode and Version describe how
 * the session runs, and Dispose releases it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.Shell
{
    public interface IShell : IDisposable
    {
        #region Properties

        int ExitCode
        {
            get;
        }

        DateTime ExitTime
        {
            get;
        }

        bool HasExited
        {
            get;
        }

        int ID
        {
            get;
        }

        ShellMode Mode
        {
            get;
        }

        DateTime StartTime
        {
            get;
        }

        ShellVersion Version
        {
            get;
        }

        #endregion

        #region Methods

        void Close();

        void Kill();

        bool Start();

        bool Start(string cmd);

        bool Start(string cmd, bool hres);

        void WaitForExit();

        /// <summary>
        /// Takes a millisecond limit and returns a bool, whereas the parameterless overload returns
        /// nothing.
        /// </summary>
        bool WaitForExit(int milliseconds);

        void WindowMetrics(int rows, int columns, int x, int y);

        Task WindowMetricsAsync(int rows, int columns, int x, int y);

        /// <summary>
        /// Writing comes in span, array-slice and async forms; the array forms send count bytes
        /// starting at offset.
        /// </summary>
        void Write(ReadOnlySpan<byte> buffer);

        void Write(byte[] buffer, int offset, int count);

        ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default);

        Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default);

        /// <summary>
        /// Write to shell transfer (StandardInput)
        /// </summary>
        /// <param name="cmd">
        /// The command you want to write.
        /// </param>
        void WriteLine(string cmd);

        Task WriteLineAsync(string cmd, CancellationToken cancellationToken = default);

        #endregion

        #region Events

        event ShellClosedEventHandler ClosedEventHandler;

        event ShellDataEventHandler ErrorEventHandler;

        event ShellDataEventHandler OutputEventHandler;

        #endregion
    }
}
