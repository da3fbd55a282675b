/*
 * Runs a process with redirected standard streams and turns its error and output bytes into line
 * events as they arrive. Start launches the process and, for each redirected stream, a background
 * task that reads 8192-byte chunks. Each task splits the chunks into lines, raises one event per
 * complete line and keeps the unfinished tail until more data or end of stream. Each reader sets
 * its own ManualResetEvent when it finishes, and WaitForExit waits on those events rather than on
 * the process. Kill and Dispose cancel the shared token source and set the events, so reader loops
 * stop and waiters are released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using AndroidCtrl.Internal;
using AndroidCtrl.Tools;


namespace AndroidCtrl.ProcessModels
{
    public class RealTimeBGExeV2 : IRealTimeBG
    {
        #region Constants (1)

        /// <summary>
        /// Bytes requested per Read call on each stream.
        /// </summary>
        private const int BUF_SIZE = 8192;

        #endregion Constants

        #region Fields (17)

        private Process           _proc;
        private Task              _errThread, _outThread;
        private Stream            _errorStream, _inputStream, _outputStream;
        private bool              _errDone,  _outDone, _disposed;
        /// <summary>
        /// Set by each reader when its stream is finished, and by Kill and Dispose; WaitForExit
        /// blocks on these.
        /// </summary>
        private ManualResetEvent  _waitError,  _waitOutput;

        private ProcessStartInfo  _startInfo;
        /// <summary>
        /// Cancelled by Kill and Dispose to end the reader loops; replaced on each Start.
        /// </summary>
        private CancellationTokenSource _exit;

        #region Events

        private event ProcessResponseEventHandler _eventError, _eventOutput;

        #endregion Events

        #region Thread Synchronization

        /// <summary>
        /// Starts true so IsAlive is false before the first Start; set by the process's Exited
        /// event and by Dispose.
        /// </summary>
        private bool _exited = true;
        private readonly object syncProcess = new object();

        #endregion Thread Synchronization

        #endregion Fields

        #region Constructor (2)



        /// <summary>
        /// Create an instance
        /// </summary>
        public RealTimeBGExeV2(ProcessStartInfo startInfo) =>
             _startInfo = startInfo ?? throw ExFactory.ArgumentNull(nameof(startInfo), typeof(ProcessStartInfo));

        /// <summary>
        /// Create an instance
        /// </summary>
        public RealTimeBGExeV2(string binary, string args)
        {

           if (string.IsNullOrEmpty(binary)) throw ExFactory.ArgumentNullOrEmpty(nameof(binary), typeof(string));
           // cmd.exe is taken as a bare name and skips the File.Exists check.
           if (binary != @"cmd.exe") if (! File.Exists(binary)) throw ExFactory.FileNotFound(binary);

            // All three streams are redirected with UTF-8 decoding and no shell or window, which
            // the reader tasks depend on; a null args becomes an empty string.
            _startInfo = new ProcessStartInfo()
            { Arguments = string.IsNullOrEmpty(args) ? string.Empty : args, CreateNoWindow = true, FileName = binary,
                RedirectStandardInput           = true,                     RedirectStandardError           = true,   RedirectStandardOutput = true,
                StandardErrorEncoding           = Helper.UTF8,              StandardOutputEncoding          = Helper.UTF8, UseShellExecute = false
            };
        }

        #endregion Constructor

        #region Properties (3)

        public int ID {get; private set;}

        /// <summary>
        /// True only when the process is not marked exited and at least one reader has not
        /// finished. A stream that is not redirected never sets its done flag, so in that case
        /// _exited alone decides.
        /// </summary>
        public bool IsAlive { get { return ! _exited && (! _errDone || ! _outDone); } }

        /// <summary>
        /// Assignments made while IsAlive is true are ignored without error.
        /// </summary>
        public ProcessStartInfo StartInfo { get { return _startInfo; } set { if (! IsAlive) _startInfo = value; } }

        #endregion Properties

        #region Events (2)

        #region Error

        public event ProcessResponseEventHandler ErrorEventHandler
        {
            add { _eventError += value; }
            remove { if (_eventError != null) _eventError -= value; }
        }

        #endregion Error

        #region Output

        /// <summary>
        /// Event for a full line received from the standard output stream
        /// </summary>
        public event ProcessResponseEventHandler OutputEventHandler
        {
            add { _eventOutput += value; }
            remove { if (_eventOutput != null) _eventOutput -= value; }
        }

        #endregion Output

        #endregion Events

        #region Methods (11)

        #region Public (9)

        /// <summary>
        /// Release all resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unmanaged dispose with native resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (! _disposed)
                if (disposing)
                {
                    // Marking exited and cancelling first makes the reader loops stop before their
                    // streams are disposed. A reader blocked in Read then gets
                    // ObjectDisposedException, which it treats as end of stream.
                    _exited = _disposed = true; _exit?.Cancel();

                    if (_proc is not null) { if (! _proc.HasExited) _proc.Kill(); _proc.Dispose(); }

                    _inputStream?.Dispose(); _errorStream?.Dispose(); _outputStream?.Dispose();

                    // Each event is set before disposal, so a thread waiting in WaitForExit is
                    // released rather than left blocked.
                    if (_waitError  is not null) { _waitError.Set();  _waitError.Dispose();  _waitError  = null; }
                    if (_waitOutput is not null) { _waitOutput.Set(); _waitOutput.Dispose(); _waitOutput = null; }

                    _exit?.Dispose();

                    // Dropping the handlers means no line event fires after disposal.
                    _eventError = null; _eventOutput = null;
                }
        }

        /// <summary>
        /// Close the process associated with this instance
        /// </summary>
        public void Close() { lock (syncProcess) { _proc?.Close(); } }

        /// <summary>
        /// Kill the process associated with this instance
        /// </summary>
        public void Kill()
        {
            lock (syncProcess)
            {
                if (_proc is not null)
                {
                    // Setting both events makes WaitForExit return at once, even though the
                    // readers may not have raised their last partial line.
                    _exit.Cancel(); _proc.Kill(); _waitError?.Set(); _waitOutput?.Set();
                }
            }
        }

        /// <summary>
        /// Start listening to events
        /// </summary>
        public bool Start()
        {
            // Returns false without doing anything when StartInfo is null or the previous run is
            // still alive.
            if (StartInfo is not null && ! IsAlive)
            {
                // A fresh token source is needed because Kill or Dispose may have cancelled the
                // old one.
                _exit?.Dispose(); _exit = new CancellationTokenSource();

                lock (syncProcess)
                {
                    _proc?.Dispose(); _waitError?.Dispose(); _waitError = null; _waitOutput?.Dispose(); _waitOutput = null;
                    // EnableRaisingEvents is required for the Exited handler below to fire; that
                    // handler is what lets the readers finish at end of stream.
                    _proc = new Process() { EnableRaisingEvents = true, StartInfo = StartInfo };

                    _proc.Exited += (s, e) => { _exited = true; };

                    // Reading HasExited straight after Start brings _exited in line with a process
                    // that has already ended.
                    _proc.Start(); ID = _proc.Id;
                    // In a non UI context, WaitforExit() could be used instead
                    _exited = _proc.HasExited; Thread.Sleep(10); // delay CPU intensive task

                    if (StartInfo.RedirectStandardError)
                    {
                        // The reader tasks take the raw BaseStream bytes and decode them
                        // themselves, so a chunk need not end on a line break.
                        _waitError   = new ManualResetEvent(false); _errorStream  = _proc.StandardError.BaseStream;
                        _errThread   = Task.Factory.StartNew(ReadError,  _exit.Token, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
                    }
                    if (StartInfo.RedirectStandardOutput)
                    {
                        _waitOutput  = new ManualResetEvent(false); _outputStream = _proc.StandardOutput.BaseStream;
                        _outThread   = Task.Factory.StartNew(ReadOutput, _exit.Token, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
                    }
                    // Standard input has no reader task; Write uses this stream directly.
                    if (StartInfo.RedirectStandardInput) _inputStream = _proc.StandardInput.BaseStream;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wait until the listening to stream is stopped
        /// </summary>
        public void WaitForExit() { if (_proc is not null) { _waitError?.WaitOne(); _waitOutput?.WaitOne(); } }
        /// <summary>
        /// Wait until the listening to stream is stopped
        /// </summary>
        /// <param name="milliseconds">Time in milliseconds to wait before leaving the method</param>
        public bool WaitForExit(int milliseconds)
        {
            if (_proc is not null)
            {
                if      ((_waitError  is not null) && (_waitOutput is not null))
                {
                    var sw = Stopwatch.StartNew();
                    // Both waits share one budget: with 1000 ms and the error reader done after
                    // 300 ms, the output wait gets 700 ms. A negative value means wait without
                    // limit and is passed on unchanged.
                    if (! _waitError.WaitOne(milliseconds)) return false;
                    return _waitOutput.WaitOne(milliseconds < 0 ? milliseconds : Math.Max(0, milliseconds - (int)sw.ElapsedMilliseconds));
                }
                else if (_waitError   is not null)                               return _waitError.WaitOne(milliseconds);
                else if (_waitOutput  is not null)                               return _waitOutput.WaitOne(milliseconds);
            }
            // Also false when Start was never called or neither error nor output is redirected.
            return false;
        }

        /// <summary>
        /// Write to the standard input stream
        /// </summary>
        public void Write(byte[] buffer, int offset, int length)
        {
            // Does nothing for a null buffer, when input is not redirected, or when the process is
            // not alive; the lock keeps writes from interleaving with Kill or Close.
            if (buffer is not null && StartInfo is not null && StartInfo.RedirectStandardInput)
                lock (syncProcess)
                    if (_proc is not null && _inputStream is not null && IsAlive)
                    {
                        // Flushing each write lets the process see the data at once rather than
                        // when a buffer fills.
                        _inputStream.Write(buffer, offset, length); _inputStream.Flush();
                    }
        }

        /// <summary>
        /// Write a line to the standard input stream
        /// </summary>
        public void WriteLine(string cmd)
        {
            // Appends CR LF and encodes as UTF-8 before writing.
            if (cmd is not null) { var buf = Helper.UTF8.GetBytes($"{cmd}\r\n"); Write(buf, 0, buf.Length); }
        }

        #endregion Public

        #region Private (2)

        /// <summary>
        /// Reader loop for standard error, run on its own task from Start until cancellation, until
        /// end of stream after exit, or until the stream is disposed.
        /// </summary>
        private void ReadError()
        {
            int cnt, i; string[] arr; string leftover = string.Empty;
            byte[] buf = new byte[BUF_SIZE];

            while (! _exit.IsCancellationRequested)
            {
                try
                {
                    // Read blocks until data arrives or the stream ends; a count of 0 means end of
                    // stream.
                    if ((cnt = _errorStream.Read(buf, 0, buf.Length)) > 0)
                    {
                        leftover += _proc.StartInfo.StandardErrorEncoding.GetString(buf, 0, cnt);

                        // After Helper.FixLine, splitting on '\n' puts every complete line before
                        // the last element, and the last element is the unfinished tail. Example:
                        // leftover "a\nb" raises "a" and keeps "b"; if the chunk ends with '\n',
                        // the tail is empty.
                        arr = Helper.FixLine(leftover).Split('\n');

                        for (i = 0; i < arr.Length - 1; i++) _eventError?.Invoke(@"error", new ProcessResponseEventArgs(ID, arr[i]));

                        leftover = arr[arr.Length - 1];
                    }
                    else if (_exited)
                    {
                        // At end of stream once the process has exited, a non-empty tail is raised
                        // as a final line before the done flag and event are set. If the stream
                        // has ended but the Exited event has not yet fired, the loop keeps polling
                        // with 5 ms waits.
                        if (! string.IsNullOrEmpty(leftover)) _eventError?.Invoke(@"error", new ProcessResponseEventArgs(ID, leftover));

                        _errDone = true; _waitError?.Set();
                        break;
                    }

                    // Waits up to 5 ms for the process to exit before the next read, which spaces
                    // out the loop.
                    _proc.WaitForExit(5);
                }
                catch (ObjectDisposedException)
                {
                    // Dispose closing the stream ends the reader like a normal finish, so waiters
                    // are still released.
                    _errDone = true; _waitError?.Set();
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors ReadError for standard output, raising output events and setting _outDone and
        /// _waitOutput.
        /// </summary>
        private void ReadOutput()
        {
            int cnt, i; string[] arr; string leftover = string.Empty;
            byte[] buf = new byte[BUF_SIZE];

            while (! _exit.IsCancellationRequested)
            {
                try
                {
                    if ((cnt = _outputStream.Read(buf, 0, buf.Length)) > 0)
                    {
                        leftover += _proc.StartInfo.StandardOutputEncoding.GetString(buf, 0, cnt);

                        arr = Helper.FixLine(leftover).Split('\n');

                        for (i = 0; i < arr.Length - 1; i++) _eventOutput?.Invoke(@"output", new ProcessResponseEventArgs(ID, arr[i]));

                        leftover = arr[arr.Length - 1];
                    }
                    else if (_exited)
                    {
                        // The final unterminated output line is raised only here, so a caller that
                        // stops waiting early through Kill misses it.
                        if (! string.IsNullOrEmpty(leftover)) _eventOutput?.Invoke(@"output", new ProcessResponseEventArgs(ID, leftover));

                        _outDone = true; _waitOutput?.Set();
                        break;
                    }

                    _proc.WaitForExit(5);
                }
                catch (ObjectDisposedException)
                {
                    _outDone = true; _waitOutput?.Set();
                    break;
                }
            }
        }

        #endregion Private

        #endregion Methods
    }
}
