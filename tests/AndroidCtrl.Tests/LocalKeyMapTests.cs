/*
 * Drives the key-mapping and input-command extensions of IShell against RecordingShell, which only
 * keeps the lines written to it. SendMappedKeyEvent turns a Windows Forms or WPF key code, a
 * layout name and the Alt and Shift states into one "input" command line. A plain key becomes a
 * keyevent, while shifted or AltGr signs become a quoted text command. Unmapped keys and exited
 * shells produce no line, but a negative key code still throws.
 */
using AndroidCtrl.ADB.Device.Input;
using AndroidCtrl.ADB.Device.Shell;

namespace AndroidCtrl.Tests;

/// <summary>The key map: a Windows Forms or WPF key code, turned into the <c>input</c> command that an open
/// shell receives (InputExtensions.SendMappedKeyEvent and the other IShell input extensions).</summary>
public sealed class LocalKeyMapTests
{
    /// <summary>
    /// Shifted or AltGr keys are sent as text of the resulting sign, with a double quote escaped as
    /// \". An unknown layout such as "xx" falls back to en, where AltGr+Q has no sign, so the plain
    /// Q keyevent 45 is sent.
    /// </summary>
    [Theory]
    [InlineData(65, KeyMap.Forms, "en", false, false, "input keyevent 29")]           // A
    [InlineData(6, KeyMap.WPF, "en", false, false, "input keyevent 66")]              // Key.Return
    [InlineData(65, KeyMap.Forms, "en", false, true, "input touchscreen text \"A\"")]
    [InlineData(50, KeyMap.Forms, "en", false, true, "input touchscreen text \"@\"")]  // Shift+2
    [InlineData(187, KeyMap.Forms, "en", false, false, "input keyevent 70")]          // the =/+ key: =
    [InlineData(50, KeyMap.Forms, "de", false, true, "input touchscreen text \"\\\"\"")] // Shift+2 on a German layout
    [InlineData(81, KeyMap.Forms, "de", true, false, "input touchscreen text \"@\"")]  // AltGr+Q on a German layout
    [InlineData(81, KeyMap.Forms, "xx", true, false, "input keyevent 45")]            // unknown layout: en, no Alt sign
    public void SendMappedKeyEvent_WritesInputCommand(int key, KeyMap map, string lang, bool alt, bool shift, string expected)
    {
        var shell = new RecordingShell();

        shell.SendMappedKeyEvent(key, map, lang, alt, shift);

        Assert.Equal([expected], shell.Lines);
    }

    [Fact]
    public void SendMappedKeyEvent_UnmappedKeyOrExitedShellWritesNothing()
    {
        var shell = new RecordingShell();
        // This overload takes no layout name; key 255 has no mapping, so nothing is written.
        shell.SendMappedKeyEvent(255, KeyMap.Forms, false, false);
        Assert.Empty(shell.Lines);

        // HasExited is settable on the recording shell, so an exited shell can be simulated.
        shell.HasExited = true;
        shell.SendMappedKeyEvent(65, KeyMap.Forms, false, false);
        Assert.Empty(shell.Lines);

        // The shell is still marked exited here, yet -1 throws, so the key range is checked before
        // the exit state.
        Assert.Throws<ArgumentOutOfRangeException>(() => shell.SendMappedKeyEvent(-1, KeyMap.WPF, false, false));
    }

    [Fact]
    public async Task InputExtensions_WriteInputCommands()
    {
        var shell = new RecordingShell();

        // KeyEvent lines carry no source, while tap, swipe and text default to touchscreen and
        // wrap the text in double quotes.
        shell.SendKeyEvent(AKey.KeyPower, longPress: true);
        shell.SendTap(10, 20);
        shell.SendSwipe(1, 2, 3, 4, 300);
        shell.SendText("a b");
        await shell.SendMappedKeyEventAsync(65, KeyMap.Forms, false, false);

        Assert.Equal(["input keyevent --longpress 26", "input touchscreen tap 10 20", "input touchscreen swipe 1 2 3 4 300",
            "input touchscreen text \"a b\"", "input keyevent 29"], shell.Lines);
    }

    /// <summary>An open shell that records each line written to it.</summary>
    private sealed class RecordingShell : IShell
    {
        /// <summary>
        /// Filled only by WriteLine and WriteLineAsync; the byte writes and events discard their
        /// input.
        /// </summary>
        public List<string> Lines { get; } = [];
        public bool HasExited { get; set; }
        public int ExitCode => 0;
        public DateTime ExitTime => default;
        public int ID => 1;
        public ShellMode Mode => default;
        public DateTime StartTime => default;
        public ShellVersion Version => default;
        public event ShellClosedEventHandler? ClosedEventHandler { add { } remove { } }
        public event ShellDataEventHandler? ErrorEventHandler { add { } remove { } }
        public event ShellDataEventHandler? OutputEventHandler { add { } remove { } }
        public void WriteLine(string cmd) => Lines.Add(cmd);
        public Task WriteLineAsync(string cmd, CancellationToken cancellationToken = default) { Lines.Add(cmd); return Task.CompletedTask; }
        public void Close() { }
        public void Dispose() { }
        public void Kill() { }
        public bool Start() => true;
        public bool Start(string cmd) => true;
        public bool Start(string cmd, bool hres) => true;
        public void WaitForExit() { }
        public bool WaitForExit(int milliseconds) => true;
        public void WindowMetrics(int rows, int columns, int x, int y) { }
        public Task WindowMetricsAsync(int rows, int columns, int x, int y) => Task.CompletedTask;
        public void Write(ReadOnlySpan<byte> buffer) { }
        public void Write(byte[] buffer, int offset, int count) { }
        public ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) => ValueTask.CompletedTask;
        public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}
