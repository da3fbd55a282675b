/*
 * Tests the APK signer against a real Java runtime and Debian's signapk jar, using a throwaway
 * OpenSSL key pair. The constructor builds a fresh temporary directory holding links to the jar
 * and to java, generates the key files beside the jar, and writes a two-entry APK. It then points
 * the Signer's static directory paths at these folders, so every test runs against this layout.
 * Dispose deletes the whole directory afterwards.
 */
using System.Diagnostics;
using System.IO.Compression;

namespace AndroidCtrl.Tests;

using Signer = AndroidCtrl.Signer.Signer;

/// <summary>Debian's signapk and JRE sign an APK with keys made by openssl. The signer looks for
/// <c>java.exe</c> in <see cref="Signer.PATH_DIRECTORY_JAVA"/>: a link of that name points at the real java.</summary>
public sealed class SignerTests : IDisposable
{
    /// <summary>Debian's signapk jar; its manifest's Class-Path names bouncycastle and apksig.</summary>
    private const string DebianJar = "/usr/share/signapk/signapk.jar";
    private readonly string _dir = Directory.CreateTempSubdirectory("signer-").FullName;
    private readonly string _apk;

    public SignerTests()
    {
        string signer = Directory.CreateDirectory(Path.Combine(_dir, "signer")).FullName;
        string java = Directory.CreateDirectory(Path.Combine(_dir, "java")).FullName;
        File.CreateSymbolicLink(Path.Combine(signer, "signapk.jar"), DebianJar);
        // Takes the first PATH directory that contains a file named java, falling back to /usr/bin
        // when PATH is unset; First throws if none matches.
        File.CreateSymbolicLink(Path.Combine(java, "java.exe"), (Environment.GetEnvironmentVariable("PATH") ?? "/usr/bin")
            .Split(':').Select(d => Path.Combine(d, "java")).First(File.Exists));
        string key = Path.Combine(_dir, "key.pem");
        // Creates an unencrypted RSA key and a self-signed certificate valid for one day.
        OpenSsl($"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=test -keyout \"{key}\" -out \"{Path.Combine(signer, "testkey.x509.pem")}\"");
        // Converts the same key to unencrypted DER PKCS#8, paired with testkey.x509.pem.
        OpenSsl($"pkcs8 -topk8 -inform PEM -outform DER -nocrypt -in \"{key}\" -out \"{Path.Combine(signer, "testkey.pk8")}\"");
        // These are static fields, so each constructor overwrites what an earlier test set.
        Signer.PATH_DIRECTORY = signer;
        Signer.PATH_DIRECTORY_JAVA = java;

        // An empty binary XML document (RES_XML_TYPE chunk) stands in for the compiled manifest.
        _apk = Path.Combine(_dir, "app.apk");
        using ZipArchive zip = ZipFile.Open(_apk, ZipArchiveMode.Create);
        using(Stream s = zip.CreateEntry("AndroidManifest.xml").Open())
            s.Write(new byte[] { 0x03, 0x00, 0x08, 0x00, 0x08, 0x00, 0x00, 0x00 });
        using(StreamWriter w = new(zip.CreateEntry("classes.dex").Open()))
            w.Write("dex");
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private static void OpenSsl(string args)
    {
        using Process p = Process.Start(new ProcessStartInfo("openssl", args) { RedirectStandardError = true })!;
        // Drains stderr before waiting, so a full pipe cannot stall openssl.
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    [Fact]
    public void SignWithTestKeys_WritesSignedApk()
    {
        Assert.True(Signer.IntegrityCheck());

        Signer.Instance.SignWithTestKeys(_apk);

        using ZipArchive zip = ZipFile.OpenRead(Path.Combine(_dir, "app_signed.apk"));
        string[] names = zip.Entries.Select(e => e.FullName).ToArray();
        Assert.Contains("META-INF/MANIFEST.MF", names);
        Assert.Contains(names, n => n.StartsWith("META-INF/") && n.EndsWith(".SF"));
        Assert.Contains(names, n => n.StartsWith("META-INF/") && n.EndsWith(".RSA"));
        Assert.Contains("classes.dex", names);
    }

    [Fact]
    public void Sign_WithoutJava_FailsIntegrityCheckAndThrows()
    {
        // Pointing at an empty directory makes the java.exe lookup fail.
        Signer.PATH_DIRECTORY_JAVA = Directory.CreateDirectory(Path.Combine(_dir, "nojava")).FullName;

        Assert.False(Signer.JavaExists);
        Assert.False(Signer.IntegrityCheck());
        Assert.Throws<FileNotFoundException>(() => Signer.Instance.SignWithTestKeys(_apk));
        // A failed signing must leave no output file behind.
        Assert.False(File.Exists(Path.Combine(_dir, "app_signed.apk")));
    }
}
