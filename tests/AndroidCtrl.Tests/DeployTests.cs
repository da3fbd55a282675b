using AndroidCtrl.Tools;

namespace AndroidCtrl.Tests;

/// <summary>Job 48: the embedded Windows binaries, jar, test keys and licence texts are blank placeholders,
/// so Deploy writes each one, finds its MD5 unlike the original's and removes it again.</summary>
public sealed class DeployTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("deploy-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Deploy_BlankPlaceholders_AreNotDeployed()
    {
        string adb = Path.Combine(_dir, "platform-tools"), signer = Path.Combine(_dir, "signer");

        Deploy.ADB(adb);
        Deploy.Fastboot(adb);
        Deploy.Signer(signer);

        Assert.Empty(Directory.GetFiles(adb));
        Assert.Empty(Directory.GetFiles(signer));
    }
}
