/*
 * Runs real processes through General.ExecuteBGv2 and checks ToolBox's quoting and process lookup.
 * Each test gets a fresh temp folder holding args.sh, which prints every argument it receives in
 * brackets, one per line, so the tests can see exactly how an argument string was split. Timeout
 * and cancellation tests expect an empty result and a killed process within a bound well below the
 * 30 s sleep. The Shell helper runs text through /bin/sh -c to check that quoted values are read
 * back literally.
 */
using System.Diagnostics;
using AndroidCtrl.ProcessModels;
using AndroidCtrl.Tools;

namespace AndroidCtrl.Tests;

/// <summary>Running a binary in the background (General.ExecuteBGv2 over RealTimeBGExeV2) and forming
/// its arguments, with real processes (/bin/sh and a script that prints each argument it gets).</summary>
public sealed class LocalProcessTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("process-").FullName;
    private readonly string _args;

    public LocalProcessTests()
    {
        _args = Path.Combine(_dir, "args.sh");
        File.WriteAllText(_args, "#!/bin/sh\nfor a in \"$@\"; do printf '[%s]\\n' \"$a\"; done\n");
        // The script needs the execute bit to be started directly as a binary; this call is
        // Unix-only.
        File.SetUnixFileMode(_args, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ExecuteBGv2_CollectsOutputAndErrorLines()
    {
        var seen = new List<(string Sender, int Pid, string? Data)>();

        // The callback gets the stream name ("output" or "error") as sender along with the PID. It
        // may be called from both streams at once, hence the lock.
        var lines = General.ExecuteBGv2("/bin/sh", "-c \"echo one; echo two 1>&2; printf three\"",
            (s, e) => { lock (seen) seen.Add(((string)s, e.PID, e.Data)); }, 10000).ToList();

        // stdout and stderr lines arrive in no fixed order, so they are sorted. "three" has no
        // trailing newline but is still collected.
        Assert.Equal(["one", "three", "two"], lines.Order());
        Assert.Contains(seen, x => x is { Sender: "output", Data: "three" });
        Assert.Contains(seen, x => x is { Sender: "error", Data: "two" });
        Assert.All(seen, x => Assert.True(x.Pid > 0));
    }

    [Fact]
    public void ExecuteBGv2_Timeout_KillsProcessAndReturnsNothing()
    {
        int pid = 0;
        var sw = Stopwatch.StartNew();

        // exec makes sleep replace the shell, so the PID seen in the callback is the process that
        // must be killed when the 1000 ms timeout expires.
        var lines = General.ExecuteBGv2("/bin/sh", "-c \"echo started; exec sleep 30\"", (s, e) => pid = e.PID, 1000);

        // "started" was already printed, yet a timed-out run returns no lines at all.
        Assert.Empty(lines);
        // Finishing well under the 30 s sleep shows the process was killed rather than left to
        // end.
        Assert.True(sw.Elapsed < TimeSpan.FromSeconds(20));
        Assert.True(pid > 0);
        Assert.True(HasExited(pid));
    }

    [Fact]
    public void ExecuteBGv2_Cancellation_KillsProcessAndReturnsNothing()
    {
        using var cts = new CancellationTokenSource(1000);
        var sw = Stopwatch.StartNew();

        var lines = General.ExecuteBGv2("/bin/sh", "-c \"exec sleep 30\"", cts.Token);

        Assert.Empty(lines);
        Assert.True(sw.Elapsed < TimeSpan.FromSeconds(20));
    }

    [Fact]
    public void ExecuteBGv2_RejectsMissingBinaryAndEmptyArgs()
    {
        // A missing binary throws FileNotFoundException, and empty arguments throw
        // ArgumentNullException.
        Assert.Throws<FileNotFoundException>(() => General.ExecuteBGv2(Path.Combine(_dir, "missing"), "x"));
        Assert.Throws<ArgumentNullException>(() => General.ExecuteBGv2("/bin/sh", string.Empty));
    }

    [Fact]
    public void FormProcessArgs_PassesSerialAsOneArgument()
    {
        // An empty serial leaves the arguments unchanged, with no -s option.
        Assert.Equal("devices", General.FormProcessArgs(string.Empty, "devices"));

        var lines = General.ExecuteBGv2(_args, General.FormProcessArgs("emulator 5554", ["wait-for-device", "shell"]), 10000);

        // The serial with a space stays one argument after -s, and each array item becomes its own
        // argument.
        Assert.Equal(["[-s]", "[emulator 5554]", "[wait-for-device]", "[shell]"], lines);
    }

    [Fact]
    public void Quote_DoubleQuotesReachAProcessAsOneArgument()
    {
        // Mode 2 wraps each value in double quotes and escapes inner ones, so args.sh sees two
        // arguments with the inner quotes intact.
        var lines = General.ExecuteBGv2(_args, ToolBox.Quote("my \"signed\" app.apk", 2) + " " + ToolBox.Quote("b", 2), 10000);

        Assert.Equal(["[my \"signed\" app.apk]", "[b]"], lines);
    }

    [Theory]
    [InlineData("two words")]
    [InlineData("it's a \"test\" $HOME; `id` *")]
    public void Quote_SingleQuotedValue_IsReadLiterallyByTheShell(string value)
    {
        // Mode 1 with escaping single-quotes the value, so $HOME, backticks, * and ; reach printf
        // unexpanded. The default Quote is tried only on values without a single quote.
        Assert.Equal(value, Shell("printf %s " + ToolBox.Quote(value, 1, noEscape: false)));
        if (!value.Contains('\''))
            Assert.Equal(value, Shell("printf %s " + ToolBox.Quote(value)));
    }

    [Fact]
    public void ProcessAlive_FindsARunningProcessByPathAndPid()
    {
        // The running test host has no file extension on Linux.
        Assert.True(ToolBox.ProcessAlive(Environment.ProcessPath!, true));
        Assert.True(ToolBox.ProcessAlive(Environment.ProcessId));

        using var ended = Process.Start("/bin/true")!;
        ended.WaitForExit();
        // After WaitForExit the id belongs to no running process, so ProcessAlive reports false.
        Assert.False(ToolBox.ProcessAlive(ended.Id));
    }

    /// <summary>
    /// ArgumentList passes cmd to sh -c as one argument without further quoting. stdout is read
    /// fully before waiting so the process cannot block on a full pipe.
    /// </summary>
    internal static string Shell(string cmd)
    {
        var psi = new ProcessStartInfo("/bin/sh") { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add("-c");
        psi.ArgumentList.Add(cmd);
        using var p = Process.Start(psi)!;
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    /// <summary>
    /// GetProcessById throws ArgumentException when no process has that id, which counts as exited;
    /// otherwise the process gets up to 5 s to end.
    /// </summary>
    private static bool HasExited(int pid)
    {
        try
        {
            using var p = Process.GetProcessById(pid);
            return p.WaitForExit(5000);
        }
        catch (ArgumentException)
        {
            return true;
        }
    }
}
