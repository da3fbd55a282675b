/*
 * Tests the SDK updaters against a repository served from an HttpListener on a free loopback port,
 * with SdkUpdater.HOST pointed at it. The constructor builds one in-memory zip, and
 * ServeRepository publishes an XML package list at version 35.0.2 plus that zip under one name per
 * host OS. Serve answers each request from the _files map. Each test writes a local
 * source.properties when needed, then checks CheckForUpdates, the chosen file name, and Download_
 * or DownloadAsync against the SHA-1 the list states.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using AndroidCtrl.SdkUpdate;

namespace AndroidCtrl.Tests;

/// <summary>The updaters read a repository that the test serves itself from a local HTTP listener
/// (<see cref="SdkUpdater.HOST"/> points at it), check the version, download and verify the SHA-1.</summary>
public sealed class SdkUpdateTests : IDisposable
{
    private static readonly string[] Systems = { "linux", "macosx", "windows" };
    private readonly Dictionary<string, byte[]> _files = new();
    private readonly HttpListener _listener = new();
    private readonly string _dir = Directory.CreateTempSubdirectory("sdk-").FullName;
    private readonly byte[] _archive;

    public SdkUpdateTests()
    {
        using(MemoryStream ms = new())
        {
            using(ZipArchive zip = new(ms, ZipArchiveMode.Create))
            {
                using(StreamWriter w = new(zip.CreateEntry("platform-tools/source.properties").Open()))
                    w.Write("Pkg.Desc=Android SDK Platform-Tools\nPkg.Revision=35.0.2\n");
                using(StreamWriter w = new(zip.CreateEntry("platform-tools/adb").Open()))
                    w.Write("#!/bin/sh\necho adb\n");
            }
            _archive = ms.ToArray();
        }
        // Binding port 0 lets the OS pick a free port; the probe is stopped so HttpListener can
        // take that port.
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Task.Run(Serve);
        // HOST is static, so each test instance points the updaters at its own listener.
        SdkUpdater.HOST = new Uri($"http://127.0.0.1:{port}");
    }

    public void Dispose()
    {
        _listener.Close();
        Directory.Delete(_dir, true);
    }

    private async Task Serve()
    {
        while(_listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once Dispose closes the listener, which ends the serve loop.
            try { ctx = await _listener.GetContextAsync(); }
            catch(Exception) { return; }
            // Requests carry the repository prefix; stripping it leaves the key ServeRepository
            // stored.
            string name = ctx.Request.Url!.AbsolutePath.Replace("/android/repository/", string.Empty);
            byte[]? body;
            // Tests add files while the loop serves requests, so the map is read under the same
            // lock.
            lock(_files)
                _files.TryGetValue(name, out body);
            // Unknown names get a 404 with an empty body.
            ctx.Response.StatusCode = body is null ? 404 : 200;
            ctx.Response.ContentLength64 = body?.Length ?? 0;
            if(body is not null)
                await ctx.Response.OutputStream.WriteAsync(body);
            ctx.Response.Close();
        }
    }

    /// <summary>Serves a repository list with one package at version 35.0.2, an archive per host system.</summary>
    private void ServeRepository(string file, string root, string ns, string path, string checksum)
    {
        StringBuilder archives = new();
        foreach(string os in Systems)
        {
            // Every host OS gets the same archive, size and checksum, so any System value finds a
            // matching entry.
            archives.Append($"<archive><complete><size>{_archive.Length}</size><checksum type=\"sha1\">{checksum}</checksum>" +
                $"<url>{path}-{os}.zip</url></complete><host-os>{os}</host-os></archive>");
            lock(_files)
                _files[$"{path}-{os}.zip"] = _archive;
        }
        string xml = $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><sdk:{root} xmlns:sdk=\"{ns}\">" +
            $"<remotePackage path=\"{path}\"><revision><major>35</major><minor>0</minor><micro>2</micro></revision>" +
            $"<archives>{archives}</archives></remotePackage></sdk:{root}>";
        lock(_files)
            _files[file] = Encoding.UTF8.GetBytes(xml);
    }

    private SdkPlatformTools PlatformTools(string? revision, string checksum)
    {
        // With a null revision, no source.properties is written, so no local version exists.
        if(revision is not null)
            File.WriteAllText(Path.Combine(_dir, "source.properties"), $"Pkg.Desc=Android SDK Platform-Tools\nPkg.Revision={revision}\n");
        ServeRepository("repository2-2.xml", "sdk-repository", "http://schemas.android.com/sdk/android/repo/repository2/02",
            "platform-tools", checksum);
        return new SdkPlatformTools(_dir);
    }

    private string Sha1 => Convert.ToHexStringLower(SHA1.HashData(_archive));

    [Fact]
    public void CheckForUpdates_FindsNewerPlatformTools()
    {
        SdkPlatformTools sdk = PlatformTools("34.0.5", Sha1);

        // The local revision parses to four components, padding the last with 0, while
        // UpdateVersion has three. Version equality treats these as different forms, so both are
        // spelled out.
        Assert.Equal(new Version(34, 0, 5, 0), sdk.CurrentVersion);
        Assert.True(sdk.CheckForUpdates());
        Assert.Equal(new Version(35, 0, 2), sdk.UpdateVersion);
        // The file name comes from the package path plus the detected System, as the served URL is
        // built.
        Assert.Equal($"platform-tools-{sdk.System}.zip", sdk.Filename);
        Assert.Equal(Sha1, sdk.Checksum);
    }

    [Fact]
    public void CheckForUpdates_SameVersionIsNoUpdate()
    {
        SdkPlatformTools sdk = PlatformTools("35.0.2", Sha1);

        Assert.False(sdk.CheckForUpdates());
        // The same version is no update, yet UpdateVersion is still filled from the list.
        Assert.Equal(new Version(35, 0, 2), sdk.UpdateVersion);
    }

    [Fact]
    public void CheckForUpdates_WithoutLocalFeature_FindsUsbDriverInAddonList()
    {
        // The USB driver is looked up in the add-on list; its semicolon path is kept verbatim in
        // the file name.
        ServeRepository("addon2-3.xml", "sdk-addon", "http://schemas.android.com/sdk/android/repo/addon2/03",
            "extras;google;usb_driver", Sha1);
        SdkDriver driver = new(_dir);

        Assert.False(driver.CheckLocalFeature());
        Assert.True(driver.CheckForUpdates());
        Assert.Equal(new Version(35, 0, 2), driver.UpdateVersion);
        Assert.Equal($"extras;google;usb_driver-{driver.System}.zip", driver.Filename);
    }

    [Fact]
    public async Task Download_SavesArchiveWithMatchingChecksum()
    {
        // The list states the checksum in uppercase, yet the download must still verify, so hex
        // case is ignored.
        SdkPlatformTools sdk = PlatformTools("34.0.5", Sha1.ToUpperInvariant());
        Assert.True(sdk.CheckForUpdates());
        string syncDir = Directory.CreateDirectory(Path.Combine(_dir, "sync")).FullName;
        string asyncDir = Directory.CreateDirectory(Path.Combine(_dir, "async")).FullName;
        // Files 100 bytes longer than the archive already sit at the target; after download they
        // must equal the archive exactly, so an existing file is fully replaced.
        File.WriteAllBytes(Path.Combine(syncDir, sdk.Filename!), new byte[_archive.Length + 100]);
        File.WriteAllBytes(Path.Combine(asyncDir, sdk.Filename!), new byte[_archive.Length + 100]);

        Assert.True(sdk.Download_(syncDir, CancellationToken.None));
        Assert.True(await sdk.DownloadAsync(asyncDir, CancellationToken.None));

        Assert.Equal(_archive, File.ReadAllBytes(Path.Combine(syncDir, sdk.Filename!)));
        Assert.Equal(_archive, File.ReadAllBytes(Path.Combine(asyncDir, sdk.Filename!)));
        Assert.False(sdk.IsDownloading);
    }

    [Fact]
    public async Task Download_WrongChecksum_FailsAndDeletesArchive()
    {
        // Forty zeros never match the archive's SHA-1, so both downloads must fail.
        SdkPlatformTools sdk = PlatformTools("34.0.5", new string('0', 40));
        Assert.True(sdk.CheckForUpdates());

        Assert.False(sdk.Download_(_dir, CancellationToken.None));
        Assert.False(await sdk.DownloadAsync(_dir, CancellationToken.None));

        // After a failed check no archive remains, and Progress reads 0.
        Assert.False(File.Exists(Path.Combine(_dir, sdk.Filename!)));
        Assert.Equal(0, sdk.Progress);
    }
}
