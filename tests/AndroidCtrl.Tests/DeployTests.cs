using AndroidCtrl.Tools;

namespace AndroidCtrl.Tests;

/// <summary>The embedded Windows binaries, jar, test keys and licence texts are blank placeholders,
/// so Deploy replaces each file already there with one, finds its MD5 unlike the original's and removes it again.</summary>
public sealed class DeployTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("deploy-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Deploy_BlankPlaceholders_AreNotDeployed()
    {
        string adb = Path.Combine(_dir, "platform-tools"), signer = Path.Combine(_dir, "signer");
        Stale(adb, "adb.exe", "fastboot.exe", "AdbWinApi.dll", "AdbWinUsbApi.dll", "libwinpthread-1.dll", "NOTICE.txt", "source.properties");
        Stale(signer, "signapk.jar", "testkey.pk8", "testkey.x509.pem", "NOTICE.txt");

        Deploy.ADB(adb);
        Deploy.Fastboot(adb);
        Deploy.Signer(signer);

        Assert.Empty(Directory.GetFiles(adb));
        Assert.Empty(Directory.GetFiles(signer));
    }

    private static void Stale(string dir, params string[] names)
    {
        Directory.CreateDirectory(dir);
        foreach (var name in names) File.WriteAllText(Path.Combine(dir, name), "stale");
    }
}
