/*
 * Streams the device's screen into a byte buffer on a background task and lets callers copy the
 * latest frame out, with an optional swap of the first and third byte of each pixel. Start picks
 * one of two readers. The device file is read directly on rooted or recovery devices; otherwise
 * the ADB framebuffer service is read, and a header describes each frame. Both readers loop until
 * Close or an I/O exception ends them, and both wait after each frame on a reset event that Pause
 * clears and Start or Close signals. They count complete frames, which a one-second timer turns
 * into FPS, and raise Updated per frame and Stopped at the end. Dispose calls Close before
 * releasing the event and detaching handlers.
 */
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.Screen
{
  /// <summary>
  /// Obtain access to the device's display.
  /// <para>Framebuffer Service: Send raw framebuffer images to local clients in RGB_565 format. (Android 8.0+)</para>
  /// </summary>
  public sealed partial class Framebuffer : INotify, INotifyPropertyChanged, IFramebuffer, IDisposable
  {
    private const string FB_C = "/sys/class/graphics/fb0/";
    /// <summary>
    /// Device node that the direct reader reopens and reads once per frame.
    /// </summary>
    private const string FB_D = "/dev/graphics/fb0";
    /// <summary>
    /// Milliseconds waited after each frame, so a loop runs at most 1000 / 25 = 40 iterations per
    /// second.
    /// </summary>
    private const int FPS_MAX = 25;
    /// <summary>
    /// Header lengths in bytes for service protocol versions 1 and 2, including the 4-byte version
    /// field.
    /// </summary>
    private const int V1_LEN = 52;
    private const int V2_LEN = 56;
    /// <summary>
    /// _fpsc counts complete frames since the last timer tick, and _fps is the count published at
    /// each tick.
    /// </summary>
    private int _fps, _fpsc;
    private bool _isPaused;
    /// <summary>
    /// True whenever no reader loop runs. It starts true so that the first Start launches a reader,
    /// and readers loop while it is false.
    /// </summary>
    private bool _exit = true;
    private bool _disposed;

    private IFramebufferInfo _head;
    private Memory<byte> _pixelBuffer;
    /// <summary>
    /// One-second timer that publishes the frame count. It exists only while streaming and not
    /// paused.
    /// </summary>
    private Timer _cfps;
    private Task _reader;
    private readonly IADBClient _adb;
    /// <summary>
    /// Starts signaled. Readers await it after every frame, so resetting it holds the loop until it
    /// is signaled again.
    /// </summary>
    private readonly ManualResetEvent _pause = new ManualResetEvent(true);

    internal Framebuffer(IADBClient adb) => _adb = adb ?? throw ExFactory.ArgumentNull(nameof(adb), typeof(IADBClient));

    #region IDisposable
    ~Framebuffer() => Dispose(false);

    /// <inheritdoc/>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // Close runs only on the first call. Managed resources are released only on the Dispose
      // path, not from the finalizer.
      if (!_disposed)
      {
        Close();
        _disposed = true;
      }
      if (disposing)
      {
        _pause?.Dispose();
        _cfps?.Dispose();
        _cfps = null;
        _head = null;
        _pixelBuffer = null;
        // Clearing the handler fields means the reader raises no further events after disposal.
        _eventUpdated = null;
        _eventPaused = null;
        _eventResumed = null;
        _eventStarted = null;
        _eventStopped = null;
      }
    }
    #endregion

    /// <inheritdoc/>
    public IFramebufferInfo BufferInfo
    {
      get => _head;
      private set
      {
        // Interface values are compared by reference, so a new header object with equal contents
        // still counts as a change.
        if (_head != value)
        {
          _head = value;
          OnPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Gets the device's serial number.
    /// </summary>
    public string ID => _adb?.ID;

    /// <inheritdoc/>
    public int FPS
    {
      get => _fps;
      private set
      {
        if (_fps != value)
        {
          _fps = value;
          OnPropertyChanged();
        }
      }
    }

    /// <inheritdoc/>
    public bool IsAlive => !_exit;

    /// <inheritdoc/>
    public bool IsPaused
    {
      get => _isPaused;
      private set
      {
        if (_isPaused != value)
        {
          _isPaused = value;
          OnPropertyChanged();
        }
      }
    }

    /// <inheritdoc/>
    public void CopyPixelBuffer(Span<byte> pixelBuffer, bool xGxSwap)
    {
      // A frame must have been read, so the header and buffer exist. The caller's span must be
      // exactly BufferInfo.Size bytes.
      if (_head == null) throw ExFactory.NullReference("The internal buffer info is null.");
      if (_pixelBuffer.Length == 0) throw ExFactory.NullReference("The internal pixel-buffer is null.");
      if (pixelBuffer.Length != BufferInfo?.Size) throw ExFactory.ArgumentNull(nameof(pixelBuffer), "The buffer MUST match with BufferInfo.Size!");

      int count = pixelBuffer.Length, i;
      Span<byte> b = _pixelBuffer.Span;

      // The copy runs only when the length is a multiple of the pixel size. Formats not handled
      // below, or lengths that don't divide evenly, leave the destination untouched.
      if ((_head.ColorFormat == ColorFormat.BGRA8888 || _head.ColorFormat == ColorFormat.RGBA8888 || _head.ColorFormat == ColorFormat.RGBX8888) && count % 4 == 0)
      {
        // The fourth byte of RGBX is padding, so it is written as 255 for opaque alpha.
        if (_head.ColorFormat == ColorFormat.RGBX8888)
        {
          // The swap exchanges the first and third bytes of each pixel: source bytes 10,20,30,40
          // become 30,20,10,40.
          if (xGxSwap)
            for (i = 0; i <= count - 4; i += 4) // swap R and B
            {
              pixelBuffer[i] = b[i + 2];
              pixelBuffer[i + 1] = b[i + 1];
              pixelBuffer[i + 2] = b[i];
              pixelBuffer[i + 3] = 255;
            }
          else
            for (i = 0; i <= count - 4; i += 4)
            {
              pixelBuffer[i] = b[i];
              pixelBuffer[i + 1] = b[i + 1];
              pixelBuffer[i + 2] = b[i + 2];
              pixelBuffer[i + 3] = 255;
            }
        }
        else
        {
          if (xGxSwap)
            for (i = 0; i <= count - 4; i += 4) // swap R and B
            {
              pixelBuffer[i] = b[i + 2];
              pixelBuffer[i + 1] = b[i + 1];
              pixelBuffer[i + 2] = b[i];
              pixelBuffer[i + 3] = b[i + 3];
            }
          else
            for (i = 0; i <= count - 4; i += 4)
            {
              pixelBuffer[i] = b[i];
              pixelBuffer[i + 1] = b[i + 1];
              pixelBuffer[i + 2] = b[i + 2];
              pixelBuffer[i + 3] = b[i + 3];
            }
        }
      }
      else if (_head.ColorFormat == ColorFormat.RGB888 && count % 3 == 0)
      {
        if (xGxSwap)
          for (i = 0; i <= count - 3; i += 3) // swap R and B
          {
            pixelBuffer[i] = b[i + 2];
            pixelBuffer[i + 1] = b[i + 1];
            pixelBuffer[i + 2] = b[i];
          }
        else
          for (i = 0; i <= count - 3; i += 3)
          {
            pixelBuffer[i] = b[i];
            pixelBuffer[i + 1] = b[i + 1];
            pixelBuffer[i + 2] = b[i + 2];
          }
      }
      else if (_head.ColorFormat == ColorFormat.BGR565 && count % 2 == 0)
      {
        // Two-byte pixels are copied unchanged, and xGxSwap is ignored.
        for (i = 0; i <= count - 2; i += 2)
        {
          pixelBuffer[i] = b[i];
          pixelBuffer[i + 1] = b[i + 1];
        }
      }
    }

    /// <inheritdoc/>
    public void Pause()
    {
      // Only a running, unpaused stream pauses. The reader finishes its current frame and then
      // blocks at the wait.
      if (!IsPaused && IsAlive)
      {
        IsPaused = true;
        _ = _pause?.Reset();

        _eventPaused?.Invoke(this, EventArgs.Empty);
        // The timer is dropped and the counters are zeroed, so paused time never shows as FPS.
        _cfps?.Dispose();
        _cfps = null;
        FPS = _fpsc = 0;
      }
    }

    /// <inheritdoc/>
    public bool Start()
    {
      // Creates the FPS timer if it is absent. Its first tick comes after one second, then every
      // second, and each tick publishes and resets the count.
      bool created = _cfps is null;
      _cfps ??= new Timer(_ =>
      {
        FPS = _fpsc;
        _fpsc = 0;
      }, null, 1000, 1000);

      // Resume path: signaling the event releases the reader waiting after its last frame.
      if (IsPaused && IsAlive)
      {
        _ = _pause?.Set();
        IsPaused = false;
        _eventResumed?.Invoke(this, EventArgs.Empty);
        return true;
      }
      // A new reader starts only when none is running.
      if (_exit)
      {
        _exit = false;

        // Recovery mode or root selects the direct file reader; otherwise the service reader is
        // used. The task is stored but not awaited, and it ends itself once _exit is set.
        _reader = _adb.LastState == DeviceState.Recovery ? FramebufferRaw() : _adb.IsRoot ? FramebufferRaw() : FramebufferService();
        OnPropertyChanged(nameof(IsAlive));

        _eventStarted?.Invoke(this, EventArgs.Empty);
        return true;
      }
      else
      {
        // Already running and not paused, so Start returns false.
        if (created)
        {
          _cfps?.Dispose();
          _cfps = null;
        }
        return false;
      }
    }

    /// <inheritdoc/>
    public void Close()
    {
      // Close sets the flag and wakes a paused reader so it can see the flag. It does not wait for
      // the task, so the reader raises Stopped later.
      if (!_exit)
      {
        _exit = true;
        _ = _pause?.Set();
        IsPaused = false;

        _cfps?.Dispose();
        _cfps = null;
      }
    }

    private async Task FramebufferRaw()
    {
      // One shell call prints the mode, bits per pixel and stride on separate lines. Null output
      // or fewer than three lines skips straight to the stop steps.
      string[] desc = (await _adb.ShellCmdAsync("cat /sys/class/graphics/fb0/modes; cat /sys/class/graphics/fb0/bits_per_pixel; cat /sys/class/graphics/fb0/stride").ConfigureAwait(false))?.ToArray();
      if (desc?.Length >= 3)
      {
        // The mode line is a letter, a colon, then WIDTHxHEIGHTp-FPS, so "U:720x1280p-60" gives
        // width 720 and height 1280.
        GroupCollection gc = Regex.Match(desc[0], @"^[A-Z]{1}:(?<WIDTH>[0-9]{1,})x(?<HEIGHT>[0-9]{1,})p\-(?<FPS>[0-9]{1,})$", RegexOptions.IgnoreCase).Groups;

        // Bits per pixel and stride are taken from the last two lines. Any failed parse ends the
        // stream at once.
        if (uint.TryParse(gc["WIDTH"].Value, out uint width) && uint.TryParse(gc["HEIGHT"].Value, out uint height) && uint.TryParse(desc[desc.Length - 2], out uint bpp) && uint.TryParse(desc[desc.Length - 1], out uint stride))
        {
          BufferInfo = new FramebufferInfo(width, height, bpp);
          // The buffer is sized once from this header, which is never read again during the loop.
          _pixelBuffer = new byte[(int)BufferInfo.Size];

          int rl = 0;
          while (!_exit)
          {
            try
            {
              using (AFileStream fs = new AFileStream(_adb, FB_D, AFileAccess.Read))
              {
                int position = 0;
                // Reads accumulate until the buffer is full, exit is requested, or a read returns
                // zero bytes.
                for (; position != _pixelBuffer.Length && !_exit && (rl = await fs.ReadAsync(_pixelBuffer.Slice(position, _pixelBuffer.Length - position)).ConfigureAwait(false)) > 0; position += rl) ;

                if (position == _pixelBuffer.Length)
                {
                  // The handler runs on the thread pool and is awaited, so the next frame isn't
                  // read until the handlers return.
                  if (_eventUpdated is not null)
                    await Task.Run(() => _eventUpdated(this, EventArgs.Empty)).ConfigureAwait(false);

                  ++_fpsc;
                }
              }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.IO.IOException || ex is NotSupportedException || ex is SocketException) { break; }

            // Only the listed exception types end the loop through break and reach the stop steps.
            // Other exceptions escape and fault the task without them.
            await Task.Delay(FPS_MAX).ConfigureAwait(false);
            _ = await _pause.WaitOneAsync().ConfigureAwait(false);
          }
        }
      }

      // Stop steps shared by every exit path: mark the reader not alive, zero the counters, notify
      // IsAlive and raise Stopped.
      _exit = true;
      FPS = _fpsc = 0;
      OnPropertyChanged("IsAlive");
      if (_eventStopped is not null)
        await Task.Run(() => _eventStopped(this, EventArgs.Empty)).ConfigureAwait(false);
    }

    private async Task FramebufferService()
    {
      // A single buffer sized for the longer header serves both protocol versions.
      Memory<byte> buffer = new byte[V2_LEN];
      int rl = 0;

      while (!_exit)
      {

        try
        {
          // A channel is opened and disposed on every iteration, so each frame comes from a fresh
          // service request. Without a channel the loop ends.
          using (IChannel ch = _adb.GetChannel(-1))
          {
            if (ch is null) break;

            // The first 4 bytes are the protocol version, read as little-endian.
            if (await ch.OpenAsync("framebuffer:").ConfigureAwait(false) && await ch.ReadAsync(buffer.Slice(0, 4)).ConfigureAwait(false) == 4)
            {
              // Version 1 maps to 52 and version 2 to 56. Any other version gives -1, so the frame
              // is skipped and retried after the delay.
              int rc = buffer.Span.GetUInt32LE(0) switch
              {
                1 => V1_LEN,
                2 => V2_LEN,
                _ => -1,
              };
              // The rest of the header is read: 48 bytes for version 1 or 52 for version 2.
              if (rc > 0 && await ch.ReadAsync(buffer.Slice(4, rc - 4)).ConfigureAwait(false) == rc - 4)
              {
                IFramebufferInfo ifb = new FramebufferInfo(buffer.Slice(0, rc).Span);

                // The buffer is reallocated only when the frame size differs from the previous
                // one.
                if (_pixelBuffer.Length != ifb.Size)
                  _pixelBuffer = new byte[(int)ifb.Size];

                int position = 0;
                for (; position < _pixelBuffer.Length && !_exit && (rl = await ch.ReadAsync(_pixelBuffer.Slice(position, _pixelBuffer.Length - position)).ConfigureAwait(false)) > 0; position += rl) ;
                if (position == _pixelBuffer.Length)
                {
                  // ifb is a new object every frame and the comparison is by reference, so
                  // BufferInfo is replaced and PropertyChanged raised on each complete frame.
                  if (BufferInfo != ifb)
                    BufferInfo = ifb;
                  if (_eventUpdated is not null)
                    await Task.Run(() => _eventUpdated(this, EventArgs.Empty)).ConfigureAwait(false);

                  ++_fpsc;
                }
              }
            }
          }
        }
        catch (Exception ex) when (ex is InvalidOperationException || ex is System.IO.IOException || ex is SocketException) { break; }

        // Only the three listed exception types end this loop. NotSupportedException is not among
        // them here.
        await Task.Delay(FPS_MAX).ConfigureAwait(false);
        _ = await _pause.WaitOneAsync().ConfigureAwait(false);
      }

      _exit = true;
      FPS = _fpsc = 0;
      OnPropertyChanged("IsAlive");
      if (_eventStopped is not null)
        await Task.Run(() => _eventStopped(this, EventArgs.Empty)).ConfigureAwait(false);
    }

    #region INotifyPropertyChanged
    /// <inheritdoc cref="PropertyChanged"/>
    public event FramebufferPausedEventHandler Paused { add => _eventPaused += value; remove => _eventPaused -= value; }

    /// <inheritdoc cref="PropertyChanged"/>
    public event FramebufferResumedEventHandler Resumed { add => _eventResumed += value; remove => _eventResumed -= value; }

    /// <inheritdoc cref="PropertyChanged"/>
    public event FramebufferStartedEventHandler Started { add => _eventStarted += value; remove => _eventStarted -= value; }

    /// <inheritdoc cref="PropertyChanged"/>
    public event FramebufferStoppedEventHandler Stopped { add => _eventStopped += value; remove => _eventStopped -= value; }

    /// <inheritdoc cref="PropertyChanged"/>
    public event FramebufferUpdatedEventHandler Updated { add => _eventUpdated += value; remove => _eventUpdated -= value; }

    /// <summary>
    /// Private backing fields for the public events. Dispose sets them to null.
    /// </summary>
    private event FramebufferPausedEventHandler _eventPaused;
    private event FramebufferResumedEventHandler _eventResumed;
    private event FramebufferStartedEventHandler _eventStarted;
    private event FramebufferStoppedEventHandler _eventStopped;
    private event FramebufferUpdatedEventHandler _eventUpdated;
    #endregion
  }
}
