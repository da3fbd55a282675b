using System.Text.RegularExpressions;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using AndroidCtrl.ProcessModels;

#pragma warning disable IDE0078
#pragma warning disable IDE0090

namespace AndroidCtrl.Signer;

/// <summary>Application package file signer.</summary>
public sealed class Signer : INotify
{
    private static readonly object syncInstance = new();
    private int _cmdTimeout = -1;
    private readonly object syncCmdTimeout = new();
    private static readonly object syncPath = new();
    private static string? _path_directory;
    private static string? _path_directory_java;

    private Signer() { }

    private static Signer? _instance;

    /// <summary>Gets a unique instance of the <see cref="Signer"/>.</summary>
    /// <returns>A unique instance of the <see cref="Signer"/>.</returns>
    public static Signer Instance
    {
        get
        {
            lock(syncInstance)
                return _instance ?? (_instance = new());
        }
    }

    /// <summary>Java executable exists in working directory.</summary>
    /// <returns><see langword="true"/> if <c>java.exe</c> exists in the path; otherwise <see langword="false"/>.</returns>
    public static bool JavaExists => File.Exists(PATH_JAVA);

    /// <summary>Full path to the <c>java.exe</c>.</summary>
    /// <returns>Gets the full path to the <c>java.exe</c> that is specified.</returns>
    public static string PATH_JAVA => Path.Combine(PATH_DIRECTORY_JAVA ?? string.Empty, "java.exe");

    /// <summary>Directory for storing Java files.</summary>
    public static string PATH_DIRECTORY_JAVA
    {
        get
        {
            lock(syncPath)
                return _path_directory_java!;
        }
        set
        {
            lock(syncPath)
                _path_directory_java = value!;
        }
    }

    /// <summary>Full path to the <c>signapk.jar</c> that is specified.</summary>
    /// <returns>Gets the full path to the <c>signapk.jar</c>.</returns>
    public static string PATH_JAR => Path.Combine(PATH_DIRECTORY, "signapk.jar");

    /// <summary>Directory for storing Signer class files.</summary>
    /// <remarks><c>"/signer"</c> should be replaced when the working directory is changed.</remarks>
    public static string PATH_DIRECTORY
    {
        get
        {
            lock(syncPath)
                return _path_directory ?? (_path_directory = Path.Combine(Helper.BasePath, "signer"));
        }
        set
        {
            lock(syncPath)
                _path_directory = value!;
        }
    }

    /// <summary>Full path to the <c>testkey.x509.pem</c> that is specified.</summary>
    /// <returns>Gets the full path to the <c>testkey.x509.pem</c>.</returns>
    public static string PATH_PUBLIC_TEST_KEY => Path.Combine(PATH_DIRECTORY, "testkey.x509.pem");

    /// <summary>Full path to the <c>testkey.pk8</c> that is specified.</summary>
    /// <returns>Gets the full path to the <c>testkey.pk8</c>.</returns>
    public static string PATH_PRIVATE_TEST_KEY => Path.Combine(PATH_DIRECTORY, "testkey.pk8");

    /// <summary>Verify that all required files exist.</summary>
    /// <returns><see langword="true"/> if all pre-defined files exist; otherwise <see langword="false"/>.</returns>
    public static bool IntegrityCheck()
    {
        bool state = true;
        if(!File.Exists(PATH_JAVA))
            state = false;
        if(!File.Exists(PATH_JAR))
            state = false;
        if(!File.Exists(PATH_PUBLIC_TEST_KEY))
            state = false;
        if(!File.Exists(PATH_PRIVATE_TEST_KEY))
            state = false;
        return state;
    }

    /// <summary>Specify a raw process timeout (<c>ms</c>) when try to read the raw data stream.</summary>
    /// <returns>The signer process timeout.</returns>
    public int CmdTimeout
    {
        get
        {
            lock(syncCmdTimeout)
                return _cmdTimeout;
        }
        set
        {
            lock(syncCmdTimeout)
            {
                if(_cmdTimeout == value)
                    return;
                _cmdTimeout = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>Start signapk process.</summary>
    /// <param name="cmd">Apply the arguments.</param>
    /// <param name="timeout">The maximum timeout (<c>ms</c>) to execute the task.</param>
    /// <returns>Response raw data stream.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="cmd"/> is <see langword="null"/> or <see cref="string.Empty"/>.</exception>
    public IEnumerable<string> Execute(string cmd, int timeout = 0) => Exec(cmd, timeout: timeout);

    /// <summary>Start signapk process.</summary>
    /// <param name="cmd">Apply the arguments.</param>
    /// <param name="responseEventHandler">The event raised when the process has issued a response.</param>
    /// <param name="timeout">The maximum timeout (<c>ms</c>) to execute the task.</param>
    /// <returns>Response raw data stream.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="cmd"/> is <see langword="null"/> or <see cref="string.Empty"/>.</exception>
    public IEnumerable<string> Execute(string cmd, ProcessResponseEventHandler responseEventHandler, int timeout = 0)
    {
        if(string.IsNullOrEmpty(cmd))
            throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
        return Exec(cmd, responseEventHandler: responseEventHandler, timeout: timeout);
    }

    /// <summary>Sign the <c>*.apk</c> file.</summary>
    /// <param name="localPath">Full path to the apk file.</param>
    /// <param name="publickey">Full path to the public key.</param>
    /// <param name="privatekey">Full path to the private key.</param>
    public void Sign(string localPath, string publickey, string privatekey)
    {
        if(string.IsNullOrEmpty(localPath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
        if(string.IsNullOrEmpty(publickey))
            throw ExFactory.ArgumentNullOrEmpty(nameof(publickey), typeof(string));
        if(string.IsNullOrEmpty(privatekey))
            throw ExFactory.ArgumentNullOrEmpty(nameof(privatekey), typeof(string));
        if(!File.Exists(localPath))
            throw ExFactory.FileNotFound(localPath);
        if(!File.Exists(publickey))
            throw ExFactory.FileNotFound(publickey);
        if(!File.Exists(privatekey))
            throw ExFactory.FileNotFound(privatekey);
        FileInfo finfo = new(localPath);
        if(string.IsNullOrEmpty(finfo.Extension))
            return; // nothing to be done
        if(!finfo.Extension.EndsWith("apk", StringComparison.OrdinalIgnoreCase) &&
            !finfo.Extension.EndsWith("zip", StringComparison.OrdinalIgnoreCase))
            return; // nothing to be done
        string outputPath = Regex.Replace(localPath, Regex.Escape(finfo.Extension) + "$",
            "_signed" + finfo.Extension, RegexOptions.IgnoreCase);
        Exec($"{UPath.Quote(publickey, 2, false)} " +
            $"{UPath.Quote(privatekey, 2, false)} " +
            $"{UPath.Quote(localPath, 2, false)} " +
            $"{UPath.Quote(outputPath, 2, false)}", null, -1);
    }

    /// <summary>Sign the <c>*.apk</c> file with test keys.</summary>
    /// <param name="localPath">Full path to the apk file.</param>
    public void SignWithTestKeys(string localPath)
    {
        if(string.IsNullOrEmpty(localPath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(localPath), typeof(string));
        Sign(localPath, PATH_PUBLIC_TEST_KEY, PATH_PRIVATE_TEST_KEY);
    }

    private IEnumerable<string> Exec(string cmd, ProcessResponseEventHandler? responseEventHandler = null, int timeout = 0)
    {
        if(string.IsNullOrEmpty(cmd))
            throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
        timeout = timeout == 0 ? CmdTimeout : timeout;
        return General.ExecuteBGv2(PATH_JAVA,
            "-jar " + UPath.Quote(PATH_JAR, 2, false) + " " + cmd,
            responseEventHandler,
            timeout);
    }
}
