/*
 * Runs one adb shell session over a channel from the client and turns its byte stream into line
 * events. Start opens the channel with the shell v2 protocol when the device advertises it, falls
 * back to v1, and launches a reader task that does all the reads. Writes, window size and line
 * input go straight to the channel from the caller's thread. The reader splits text into complete
 * lines, keeps the unfinished tail in _lOutput/_lError, records the exit code and time, and ends
 * in SignalClosed, which disposes the channel and raises the closed event. Close only flags _exit,
 * while Kill closes the channel itself.
 */
using System.Buffers.Binary;
using System.Text;
using System.Text.RegularExpressions;
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB.Device.Shell;

public sealed class Shell : IShell, IDisposable
{
    /// <summary>
    /// Size of a shell v2 packet header: one type byte followed by the four-byte payload length,
    /// which ReadPacketAsync reads at offset 1.
    /// </summary>
    private const int HLEN = 5;
    /// <summary>
    /// Initial read buffer size (65536 bytes); ReadPacketAsync replaces _data with a larger array
    /// when a packet announces a longer payload.
    /// </summary>
    private const int DMAX = 0x10000;

    /// <summary>
    /// Epoch value used as the 'not set' marker for StartTime and ExitTime; code compares against
    /// it so that the first recorded exit time is never overwritten.
    /// </summary>
    private static readonly DateTime ET = new(1970, 1, 1, 0, 0, 0);
    /// <summary>
    /// Single space byte that CheckResizeBugAsync sends to make the shell print a fresh prompt.
    /// </summary>
    private static readonly ReadOnlyMemory<byte> B_SP = new byte[] { 0x20 };

    /// <summary>
    /// _isHres means the v1 command was suffixed with the exit-status echo; _isSu means a 'su' line
    /// was sent in v1, so the next 'exit' only leaves su.
    /// </summary>
    private bool _disposed, _isHres, _isSu;

    /// <summary>
    /// Payload length from the last packet header, set by ReadPacketAsync even when the payload
    /// read stops early.
    /// </summary>
    private int _len;
    private string[] _lines;

    /// <summary>
    /// _exit starts true, so HasExited reports true until a reader loop starts and clears it;
    /// Close, exit packets and SignalClosed set it again.
    /// </summary>
    private bool _exit = true,
                 _useSu;

    /// <summary>
    /// Unfinished trailing text of stdout and stderr, kept between reads until a newline arrives or
    /// the reader ends.
    /// </summary>
    private string _lError = string.Empty,
                   _lOutput = string.Empty;

    private Memory<byte> _data = new byte[DMAX];
    private readonly Memory<byte> _head = new byte[HLEN];

    // Members
    private IChannel? _ch;
    /// <summary>
    /// Reader task started by Start; WaitForExit blocks on it.
    /// </summary>
    private Task? _reader;
    private IADBClient _adb;
    /// <summary>
    /// One-shot timer that closes the channel 250 ms after a v1 'exit', because v1 sends no exit
    /// packet.
    /// </summary>
    private Timer? _exited;

    // Events
    private event ShellDataEventHandler? _eventError;
    private event ShellDataEventHandler? _eventOutput;
    private event ShellClosedEventHandler? _eventClosed;

    public Shell(IADBClient adb) : this(adb, false) { }

    /// <summary>
    /// useSu makes the interactive readers send 'su' after startup when the device reports an su
    /// binary.
    /// </summary>
    public Shell(IADBClient adb, bool useSu)
    {
        _adb = adb ?? throw ExFactory.ArgumentNull(nameof(adb), typeof(IADBClient));
        _useSu = useSu;
    }

    ~Shell()
    {
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Close here only sets flags. The channel, timer and handlers are released only on an explicit
    /// Dispose, and only while a channel is still held, because SignalClosed nulls _ch.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            Close();
            _exit = true;

            _disposed = true;
        }

        if (disposing && _ch is not null)
        {
            _ch.Dispose();
            _exited?.Dispose();
            _exited = null;

            _eventError = null;
            _eventClosed = null;
            _eventOutput = null;
        }
    }

    public int ExitCode { get; private set; } = -1;

    public DateTime ExitTime { get; private set; } = ET;

    public bool HasExited
    {
        get
        {
            // True when there is no channel, the channel is disconnected, or _exit is set; so it
            // is true both before Start and after SignalClosed.
            return !(_ch?.IsConnected ?? false) || _exit;
        }
    }

    public int ID { get; private set; } = -1;

    public ShellMode Mode { get; private set; }

    public DateTime StartTime { get; private set; } = ET;

    public ShellVersion Version { get; private set; }

    /// <summary>
    /// Asks the reader loop to stop without touching the channel; the loop leaves after its pending
    /// read returns, and SignalClosed then disposes the channel.
    /// </summary>
    public void Close()
    {
        if (!HasExited)
        {
            _exit = true;
            if (ExitTime == ET)
            {
                ExitTime = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Closes the channel directly so that a blocked read ends; the reader then stops through
    /// HasExited once IsConnected turns false.
    /// </summary>
    public void Kill()
    {
        if (!HasExited)
        {
            _ch?.Close();
            if (ExitTime == ET)
            {
                ExitTime = DateTime.Now;
            }
        }
    }

    public bool Start()
    {
        // A start only happens while no channel is held; SignalClosed clears _ch, so a finished
        // instance can be started again.
        if (_ch is null)
        {
            if ((_ch = _adb.GetChannel(-1)) is not null)
            {
                ExitTime = ET;
                ExitCode = -1;
                // v2 with a pty is tried first; if the feature is missing or the open fails, the
                // same channel is tried with the plain v1 'shell:' service.
                if (_ch.Features.Contains("shell_v2") && _ch.Open("shell,v2,pty:"))
                {
                    ID = (int)_ch.ID;
                    Mode = ShellMode.Interactive;
                    StartTime = DateTime.Now;
                    Version = ShellVersion.V2;
                    _reader = ShellV2InteractiveAsync();
                    return true;
                }
                else if (_ch.Open("shell:"))
                {
                    ID = (int)_ch.ID;
                    Mode = ShellMode.Interactive;
                    StartTime = DateTime.Now;
                    Version = ShellVersion.V1;
                    _reader = ShellV1InteractiveAsync();
                    return true;
                }
                else
                {
                    // On failure _ch stays assigned, so later Start calls on this instance return
                    // false.
                    StartTime = ET;
                }
            }
        }

        return false;
    }

    public bool Start(string cmd)
    {
        return Start(cmd, false);
    }

    /// <summary>
    /// Runs a single command. v2 uses the raw (no pty) service and reports the exit code in a
    /// packet, so hres only matters on v1.
    /// </summary>
    public bool Start(string cmd, bool hres)
    {
        if (_ch is null)
        {
            if ((_ch = _adb.GetChannel(-1)) is not null)
            {
                ExitTime = ET;
                ExitCode = -1;
                if (_ch.Features.Contains("shell_v2") && _ch.Open("shell,v2,raw:" + cmd))
                {
                    ID = (int)_ch.ID;
                    Mode = ShellMode.CMD;
                    StartTime = DateTime.Now;
                    Version = ShellVersion.V2;
                    _reader = ShellV2CmdAsync();
                    return true;
                }
                else if (_ch.Open("shell:" + cmd + (hres ? "; echo HRES#$?#" : string.Empty)))
                {
                    _isHres = hres;
                    ID = (int)_ch.ID;
                    Mode = ShellMode.CMD;
                    StartTime = DateTime.Now;
                    Version = ShellVersion.V1;
                    _reader = ShellV1CmdAsync();
                    return true;
                }
            }
        }

        return false;
    }

    public void WaitForExit()
    {
        if (!HasExited)
        {
            _reader?.Wait();
        }
    }

    public bool WaitForExit(int milliseconds)
    {
        // Returns true when the shell was started and its reader task has finished, at once if a
        // short command already ended before the call.
        return _reader is not null && _reader.Wait(milliseconds);
    }

    /// <summary>
    /// Sends the terminal size to a v2 shell as a type 5 packet whose payload is the text
    /// 'rowsxcolumns,xxy'; for example, 25, 80, 0, 0 gives '25x80,0x0'. On v1 the call does
    /// nothing.
    /// </summary>
    public void WindowMetrics(int rows, int columns, int x, int y)
    {
        if (!HasExited && Version == ShellVersion.V2)
        {
            var buf1 = _ch!.InputEncoding.GetBytes($"{rows}x{columns},{x}x{y}");
            var buf2 = new byte[HLEN + buf1.Length];

            buf2[0] = 5;
            buf2.AsSpan().SetInt32LE(1, buf1.Length);
            buf1.CopyTo(buf2.AsSpan()[HLEN..]);

            _ch.Write(buf2);
        }
    }

    /// <summary>
    /// Async twin of WindowMetrics; ShellV2InteractiveAsync uses it to send 25x80 at startup.
    /// </summary>
    public async Task WindowMetricsAsync(int rows, int columns, int x, int y)
    {
        if (!HasExited && Version == ShellVersion.V2)
        {
            var buf1 = _ch!.InputEncoding.GetBytes($"{rows}x{columns},{x}x{y}");
            var buf2 = new byte[HLEN + buf1.Length];

            buf2[0] = 5;
            buf2.AsSpan().SetInt32LE(1, buf1.Length);
            buf1.CopyTo(buf2.AsMemory()[HLEN..]);

            await _ch.WriteAsync(buf2).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// v1 writes the bytes as they are. v2 prefixes a header with type 0 and the payload length, so
    /// 3 input bytes go out as 8 bytes. After SignalClosed, _ch is null and Version is None, so
    /// nothing is written.
    /// </summary>
    public void Write(ReadOnlySpan<byte> buffer)
    {
        if (_ch is not null)
        {
            if (Version == ShellVersion.V1)
            {
                _ch.Write(buffer);
            }
            else if (Version == ShellVersion.V2)
            {
                Span<byte> buf = new byte[HLEN + buffer.Length];

                buf[0] = 0;
                buf.SetInt32LE(1, buffer.Length);
                buffer.CopyTo(buf[HLEN..]);
                _ch.Write(buf);
            }
        }
    }

    /// <summary>
    /// Checks the range before slicing so that bad arguments raise the library's own exceptions;
    /// count is checked against the bytes left after offset.
    /// </summary>
    public void Write(byte[] buffer, int offset, int count)
    {
        if (buffer is null)
        {
            throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));
        }
        else if (offset < 0 || offset > buffer.Length)
        {
            throw ExFactory.IndexOutOfRange(nameof(offset));
        }
        else if (count < 0 || count > buffer.Length - offset)
        {
            throw ExFactory.IndexOutOfRange(nameof(count));
        }

        Write(buffer.AsSpan(offset, count));
    }

    /// <summary>
    /// Same framing as the span Write, awaited on the channel.
    /// </summary>
    public async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        if (_ch is not null)
        {
            if (Version == ShellVersion.V1)
            {
                await _ch.WriteAsync(buffer, cancellationToken).ConfigureAwait(false);
            }
            else if (Version == ShellVersion.V2)
            {
                Memory<byte> buf = new byte[HLEN + buffer.Length];

                buf.Span[0] = 0;
                buf.Span.SetInt32LE(1, buffer.Length);

                buffer.CopyTo(buf[HLEN..]);
                await _ch.WriteAsync(buf, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    public async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        if (buffer is null)
        {
            throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));
        }
        else if (offset < 0 || offset > buffer.Length)
        {
            throw ExFactory.IndexOutOfRange(nameof(offset));
        }
        else if (count < 0 || count > buffer.Length - offset)
        {
            throw ExFactory.IndexOutOfRange(nameof(count));
        }

        await WriteAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the command ended by a carriage return. On v1 it also tracks 'su' and 'exit',
    /// case-insensitively and ignoring surrounding spaces: an 'exit' outside su schedules the
    /// channel close, while one inside su only clears _isSu.
    /// </summary>
    public void WriteLine(string cmd)
    {
        if (cmd is null)
        {
            throw ExFactory.ArgumentNull(nameof(cmd), typeof(string));
        }
        else if (_ch is not null)
        {
            Write(_ch.InputEncoding.GetBytes(cmd + "\r"));
            if (Version == ShellVersion.V1)
            {
                if (cmd.ToUpperInvariant().Trim() == "SU")
                {
                    _isSu = true;
                }
                if (cmd.ToUpperInvariant().Trim() == "EXIT")
                {
                    if (!_isSu)
                    {
                        // Closing after 250 ms rather than at once lets output that arrives in
                        // that window still reach the reader.
                        _exited = new Timer((a) => _ch?.Close(), null, 250, Timeout.Infinite);
                    }
                    _isSu = false;
                }
            }
        }
    }

    /// <summary>
    /// Async twin of WriteLine with the same su/exit tracking; the interactive readers call it to
    /// send 'su'.
    /// </summary>
    public async Task WriteLineAsync(string cmd, CancellationToken cancellationToken = default)
    {
        if (cmd is null)
        {
            throw ExFactory.ArgumentNull(nameof(cmd), typeof(string));
        }
        else if (_ch is not null)
        {
            await WriteAsync(_ch.InputEncoding.GetBytes(cmd + "\r"), cancellationToken).ConfigureAwait(false);
            if (Version == ShellVersion.V1)
            {
                if (cmd.ToUpperInvariant().Trim() == "SU")
                {
                    _isSu = true;
                }
                if (cmd.ToUpperInvariant().Trim() == "EXIT")
                {
                    if (!_isSu)
                    {
                        _exited = new Timer((a) => _ch?.Close(), null, 250, Timeout.Infinite);
                    }
                    _isSu = false;
                }
            }
        }
    }

    /// <summary>
    /// Removal is skipped when no handler is registered; the backing delegates are cleared on
    /// Dispose.
    /// </summary>
    public event ShellClosedEventHandler ClosedEventHandler
    {
        add
        {
            _eventClosed += value;
        }
        remove
        {
            if (_eventClosed is not null)
            {
                _eventClosed -= value;
            }
        }
    }

    public event ShellDataEventHandler ErrorEventHandler
    {
        add
        {
            _eventError += value;
        }
        remove
        {
            if (_eventError is not null)
            {
                _eventError -= value;
            }
        }
    }

    public event ShellDataEventHandler OutputEventHandler
    {
        add
        {
            _eventOutput += value;
        }
        remove
        {
            if (_eventOutput is not null)
            {
                _eventOutput -= value;
            }
        }
    }

    // adb root/unroot has an annoying bug which causes the shell to resize after the first command/prompt in the body of their code,
    // instead of where it should be and be communicated say in the shell_v2 protocol. If there is a datalength, see if it ends with them #/$.
    // If it doesn't send a dummy command to see if the resize has occurred and then process the data.
    private async Task CheckResizeBugAsync()
    {
        try
        {
            if (Version == ShellVersion.V1)
            {
                int len;
                // Reads the first chunk and keeps it in _lOutput so that the reader loop emits it
                // later. The byte before the last is checked because a prompt ends in '#' or '$'
                // followed by a space; anything else means no prompt yet, so a space is sent to
                // get a new one.
                if ((len = await _ch!.ReadAsync(_data[..DMAX]).ConfigureAwait(false)) > 0)
                {
                    _lOutput += _ch.OutputEncoding.GetString(_data[..len].Span);
                    var lastByte = _data.Span[Math.Max(len - 2, 0)];
                    if (len > 2 && lastByte != 0x23 && lastByte != 0x24)
                    {
                        await WriteAsync(B_SP).ConfigureAwait(false);
                    }
                }
            }
            else if (Version == ShellVersion.V2)
            {
                if (await ReadPacketAsync().ConfigureAwait(false))
                {
                    // Only a stdout packet longer than 2 bytes is checked for a prompt; stderr and
                    // exit packets read here are kept for the reader loop.
                    if (_head.Span[0] == 0x01)
                    {
                        _lOutput += _ch!.OutputEncoding.GetString(_data[.._len].Span);
                        var lastByte = _data.Span[Math.Max(_len - 2, 0)];
                        if (_len > 2 && lastByte != 0x23 && lastByte != 0x24)
                        {
                            await WriteAsync(B_SP).ConfigureAwait(false);
                        }
                    }
                    else if (_head.Span[0] == 0x02)
                    {
                        _lError += _ch!.OutputEncoding.GetString(_data[.._len].Span);
                    }
                    else if (_head.Span[0] == 0x03)
                    {
                        if (ExitTime == ET)
                        {
                            ExitTime = DateTime.Now;
                        }
                        ExitCode = _data.Span[0];
                        _exit = true;
                    }
                }
            }
        }
        catch (Exception e) when (e is ObjectDisposedException or IOException)
        {
            // A disposed or closed channel during this check ends the session.
            Close();
        }
    }

    /// <summary>
    /// Reads one v2 packet: the 5-byte header into _head, then _len payload bytes into _data,
    /// looping because a read may return fewer bytes. Returns true only when the whole payload
    /// arrived; a short header closes the session.
    /// </summary>
    private async Task<bool> ReadPacketAsync()
    {
        try
        {
            var ok = !HasExited;
            if (ok)
            {
                ok = await _ch!.ReadAsync(_head).ConfigureAwait(false) == HLEN;
            }
            if (ok)
            {
                int lenx, leni;
                _len = lenx = _head.Span.GetInt32LE(1);
                // _data only grows: a 70000-byte payload replaces the 65536-byte buffer, and the
                // larger one is kept.
                if (lenx > _data.Length)
                {
                    _data = new byte[_len];
                }

                var total = 0;
                // Stops early when the shell exits or a read returns 0 or less; total then stays
                // below _len, so the result is false.
                while (!HasExited && total < _len)
                {
                    if ((leni = await _ch!.ReadAsync(_data.Slice(total, _len - total))
                        .ConfigureAwait(false)) <= 0)
                    {
                        break;
                    }
                    total += leni;
                }

                return total == _len;
            }
            else
            {
                Close();
            }
        }
        catch (Exception e) when (e is ObjectDisposedException or IOException)
        {
            Close();
        }
        return false;
    }

    /// <summary>
    /// Reads raw v1 command output until a read returns nothing and no data is pending, emitting
    /// each complete line. With hres it keeps the last non-empty line, since the echoed exit status
    /// is printed last.
    /// </summary>
    private async Task ShellV1CmdAsync()
    {
        _exit = false;
        var res = string.Empty;
        while (!HasExited)
        {
            try
            {
                var len = await _ch!.ReadAsync(_data).ConfigureAwait(false);
                if (len > 0)
                {
                    _lOutput += _ch.OutputEncoding.GetString(_data[..len].Span);
                    // The text goes through FixLine and is split on '\n'; every element but the
                    // last is a complete line. For example, 'a\nb' emits 'a' and keeps 'b' in
                    // _lOutput until more data arrives or the loop ends.
                    _lines = _lOutput.FixLine().Split('\n');
                    for (var i = 0; i < _lines.Length - 1; i++)
                    {
                        if (_isHres && !string.IsNullOrEmpty(_lines[i]))
                        {
                            res = _lines[i];
                        }
                        _eventOutput?.Invoke("output", new(ID, _lines[i]));
                    }
                    _lOutput = _lines[^1];
                }
                else if (!_ch.DataAvailable)
                {
                    // Exit of the shell
                    break;
                }
            }
            catch (Exception e) when (e is ObjectDisposedException or IOException)
            {
                Close();
            }
        }

        // A leftover tail without a newline is emitted and also taken as the candidate status
        // line.
        if (!string.IsNullOrEmpty(_lOutput))
        {
            _eventOutput?.Invoke("output", new(ID, res = _lOutput));
        }

        if (_isHres && !string.IsNullOrEmpty(res))
        {
            // Takes the text between 'HRES#' and the '#' ending the line, also after output without a
            // final newline; if it is not an integer, ExitCode stays -1.
            if (int.TryParse(Regex.Match(res, @"HRES\#(?<HRES>[^#]*)\#\s{0,}$").Groups["HRES"].Value, out var exitcode))
            {
                ExitCode = exitcode;
            }
        }

        SignalClosed();
    }

    /// <summary>
    /// Dispatches v2 packets by type. 0x03 records the exit time and code and ends the loop; 0x01
    /// goes to output events and 0x02 to error events, each with its own unfinished tail. Failed
    /// reads retry until HasExited turns true.
    /// </summary>
    private async Task ShellV2CmdAsync()
    {
        _exit = false;
        while (!HasExited)
        {
            if (await ReadPacketAsync().ConfigureAwait(false))
            {
                switch (_head.Span[0])
                {
                    case 0x03:
                        if (ExitTime == ET)
                        {
                            ExitTime = DateTime.Now;
                        }
                        // Only the first payload byte is used, so the code is in 0-255.
                        ExitCode = _data.Span[0];
                        _exit = true;
                        continue;

                    case 0x01:
                        _lOutput += _ch!.OutputEncoding.GetString(_data[.._len].Span);
                        _lines = _lOutput.FixLine().Split('\n');
                        for (var i = 0; i < _lines.Length - 1; i++)
                        {
                            _eventOutput?.Invoke("output", new(ID, _lines[i]));
                        }
                        _lOutput = _lines[^1];
                        continue;

                    case 0x02:
                        _lError += _ch!.OutputEncoding.GetString(_data[.._len].Span);
                        _lines = _lError.FixLine().Split('\n');
                        for (var i = 0; i < _lines.Length - 1; i++)
                        {
                            _eventError?.Invoke("error", new(ID, _lines[i]));
                        }
                        _lError = _lines[^1];
                        continue;
                }
            }
        }

        // Flushes the unterminated tails, errors first, before signalling close.
        if (!string.IsNullOrEmpty(_lError))
        {
            _eventError?.Invoke("error", new(ID, _lError));
        }
        if (!string.IsNullOrEmpty(_lOutput))
        {
            _eventOutput?.Invoke("output", new(ID, _lOutput));
        }

        SignalClosed();
    }

    /// <summary>
    /// Interactive v1 loop: the resize check, then optional su, then reads until Close, Kill, the
    /// exit timer or a disconnect ends it. Reads returning 0 just loop, relying on HasExited to
    /// stop.
    /// </summary>
    private async Task ShellV1InteractiveAsync()
    {
        _exit = false;
        await CheckResizeBugAsync().ConfigureAwait(false);
        // su is sent only when requested, the client's last state is Device and the device reports
        // su; WriteLineAsync then sets _isSu, so the first 'exit' leaves su instead of closing.
        if (_useSu && _adb.LastState == DeviceState.Device && _adb.Device.Su.Exists)
        {
            await WriteLineAsync("su").ConfigureAwait(false);
        }

        while (!HasExited)
        {
            try
            {
                var len = await _ch!.ReadAsync(_data).ConfigureAwait(false);
                if (len > 0)
                {
                    _lOutput += _ch.OutputEncoding.GetString(_data[..len].Span);
                    _lines = _lOutput.FixLine().Split('\n');
                    for (var i = 0; i < _lines.Length - 1; i++)
                    {
                        _eventOutput?.Invoke("output", new(ID, _lines[i]));
                    }
                    _lOutput = _lines[^1];
                }
            }
            catch (Exception e) when (e is ObjectDisposedException or IOException)
            {
                Close();
            }
        }

        if (!string.IsNullOrEmpty(_lOutput))
        {
            _eventOutput?.Invoke("output", new(ID, _lOutput));
        }

        SignalClosed();
    }

    /// <summary>
    /// Same packet handling as ShellV2CmdAsync, after the resize check, an initial 25x80 window
    /// size and optional su.
    /// </summary>
    private async Task ShellV2InteractiveAsync()
    {
        _exit = false;
        await CheckResizeBugAsync().ConfigureAwait(false);
        await WindowMetricsAsync(25, 80, 0, 0).ConfigureAwait(false);
        if (_useSu && _adb.LastState == DeviceState.Device && _adb.Device.Su.Exists)
        {
            await WriteLineAsync("su").ConfigureAwait(false);
        }

        while (!HasExited)
        {
            if (await ReadPacketAsync().ConfigureAwait(false))
            {
                switch (_head.Span[0])
                {
                    case 0x03:
                        if (ExitTime == ET)
                        {
                            ExitTime = DateTime.Now;
                        }
                        ExitCode = _data.Span[0];
                        _exit = true;
                        continue;

                    case 0x01:
                        _lOutput += _ch!.OutputEncoding.GetString(_data[.._len].Span);
                        _lines = _lOutput.FixLine().Split('\n');
                        for (var i = 0; i < _lines.Length - 1; i++)
                        {
                            _eventOutput?.Invoke("output", new(ID, _lines[i]));
                        }
                        _lOutput = _lines[^1];
                        continue;

                    case 0x02:
                        _lError += _ch!.OutputEncoding.GetString(_data[.._len].Span);
                        _lines = _lError.FixLine().Split('\n');
                        for (var i = 0; i < _lines.Length - 1; i++)
                        {
                            _eventError?.Invoke("error", new(ID, _lines[i]));
                        }
                        _lError = _lines[^1];
                        continue;
                }
            }
        }

        if (!string.IsNullOrEmpty(_lError))
        {
            _eventError?.Invoke("error", new(ID, _lError));
        }
        if (!string.IsNullOrEmpty(_lOutput))
        {
            _eventOutput?.Invoke("output", new(ID, _lOutput));
        }

        SignalClosed();
    }

    /// <summary>
    /// Common end of every reader. It sets ExitTime if unset, disposes the channel and timer, sets
    /// Version to None so writes stop, raises the closed event, then clears _ch and _exited so
    /// Start can run again. Handlers run while _ch still refers to the disposed channel.
    /// </summary>
    private void SignalClosed()
    {
        if (ExitTime == ET)
        {
            ExitTime = DateTime.Now;
        }
        _exit = true;
        _lOutput = string.Empty;
        _lError = string.Empty;
        _isHres = false;

        _ch?.Dispose();
        _exited?.Dispose();
        Version = ShellVersion.None;

        _eventClosed?.Invoke(this, EventArgs.Empty);
        _ch = null;
        _exited = null;
    }
}
