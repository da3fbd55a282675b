using System.ComponentModel;
using System.Diagnostics;
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl.Tests;

/// <summary>The device path helper (UPath) and the progress record of file transfers (TransferMessage).</summary>
public sealed class LocalPathTests
{
    [Theory]
    [InlineData("/sdcard//Download/", "/sdcard/Download", "/sdcard/Download/", "Download", "/sdcard")]
    [InlineData("/sdcard/a.txt", "/sdcard/a.txt", "/sdcard/a.txt/", "a.txt", "/sdcard")]
    [InlineData("/system", "/system", "/system/", "system", "/")]
    [InlineData("/", "/", "/", "", "/")]
    [InlineData("a.txt", "a.txt", "a.txt/", "a.txt", "")]
    public void UPath_NormalizesAndSplitsPaths(string path, string file, string dir, string name, string parent)
    {
        Assert.Equal(file, UPath.AdjustFile(path));
        Assert.Equal(dir, UPath.AdjustDirectory(path));
        Assert.Equal(name, UPath.GetName(path));
        Assert.Equal(parent, UPath.GetDirectory(path));
    }

    [Theory]
    [InlineData("/sdcard", "a.txt", "/sdcard/a.txt")]
    [InlineData("/sdcard/", "a.txt", "/sdcard/a.txt")]
    [InlineData("/", "data", "/data")]
    [InlineData("/sdcard", "/x.txt", "/sdcard/x.txt")]
    [InlineData(null, "x", "x")]
    public void UPath_Combine(string? path1, string path2, string expected) =>
        Assert.Equal(expected, UPath.Combine(path1, path2));

    [Theory]
    [InlineData("/sdcard/My Files/it's \"x\" $HOME `id`.txt")]
    [InlineData("/sdcard/*.apk")]
    [InlineData("/sdcard/back\\slash")]
    public void UPath_QuotedPath_IsReadLiterallyByTheShell(string path)
    {
        Assert.Equal(path, Shell("printf %s " + UPath.Quote(path)));
        Assert.Equal(path, Shell("printf %s " + UPath.Quote(path, UPath.Caller.File)));
        Assert.Equal(path + "/", Shell("printf %s " + UPath.AdjustDirectory(path, QuoteMode.Double)));
    }

    [Fact]
    public void UPath_QuoteModes()
    {
        Assert.Equal("/sdcard/a.txt", UPath.Quote("/sdcard/a.txt"));
        Assert.Equal("\"/sdcard/a.txt\"", UPath.Quote("/sdcard/a.txt", QuoteMode.QuoteAlways));
        Assert.Equal("\"/sdcard/a.txt\"", UPath.Quote("/sdcard/a.txt", space: false));
        Assert.Equal("/sdcard/a b", UPath.Quote("/sdcard/a b", QuoteMode.None));
        Assert.Equal("/sdcard/a.txt", UPath.AdjustFile("/sdcard/a.txt/", UPath.Caller.None));
    }

    [Fact]
    public void UPath_NormalizePath_GivesValidLocalNames()
    {
        Assert.Equal("a_b_c_.txt", UPath.NormalizePath("a:b?c*.txt"));
        Assert.Equal("_", UPath.NormalizePath(".."));
        Assert.Equal("name", UPath.NormalizePath("name. "));
    }

    [Fact]
    public void UPath_ToUnixTime() =>
        Assert.Equal(86400 + 1, UPath.ToUnixTime(new DateTime(1970, 1, 2, 0, 0, 1, DateTimeKind.Utc)));

    [Fact]
    public void TransferMessage_TracksProgressAndEnd()
    {
        var msg = new TransferMessage(TransferMode.Pull, "serial", "/sdcard/a", "/tmp/a", TransferState.Pending, 200, 0.0);
        var changed = new List<string?>();
        msg.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        msg.UpdateProgress(50);
        Assert.Equal(25.0, msg.Progress);
        Assert.Null(msg.EndTime);

        msg.UpdateState(TransferState.Done);
        Assert.Equal(TransferState.Done, msg.State);
        Assert.NotNull(msg.EndTime);
        Assert.Equal(100.0, msg.Progress);
        Assert.Contains(nameof(TransferMessage.Progress), changed);
        Assert.Contains(nameof(TransferMessage.State), changed);
        Assert.Equal("serial", msg.DestDeviceID);
    }

    [Fact]
    public void TransferMessage_UnknownSizeKeepsProgress()
    {
        var msg = new TransferMessage(TransferMode.Delete, "serial", "/sdcard/dir/", null, TransferState.Pending, -1, 0.0);

        msg.UpdateProgress(4096);
        msg.UpdateState(TransferState.Error);

        Assert.Equal(0.0, msg.Progress);
        Assert.Equal(string.Empty, msg.DestPath);
        Assert.NotNull(msg.EndTime);
    }

    private static string Shell(string cmd)
    {
        var psi = new ProcessStartInfo("/bin/sh") { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add("-c");
        psi.ArgumentList.Add(cmd);
        using var p = Process.Start(psi)!;
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }
}
