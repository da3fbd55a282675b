using System.Net;
using System.Xml;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;

namespace AndroidCtrl.SdkUpdate;

/// <summary>Updates the android sdk.</summary>
public abstract class SdkUpdater : INotify
{
    private const int DMAX        = 16384; // DOWNLOAD_MAX_BUFFER_SIZE = 16384
    private const string PATH     = "/android/repository/";
    private double _progress;
    /// <summary>Gets or sets the host of the sdk repository.</summary>
    public static Uri HOST { get; set; } = new("https://dl.google.com");
    private static readonly string[] VSYS = { "linux", "macosx", "windows" };
    private bool _isDownloading;
    private string _featurePath;
    private string? _filename;
    private string? _checksum;
    private string _system;

    /// <summary>Initializes a new sdk updater.</summary>
    /// <param name="featurePath">The path of the feature on the local system.</param>
    /// <exception cref="ArgumentNullException"><paramref name="featurePath"/> is <see langword="null"/> or <see cref="string.Empty"/>.</exception>
    protected SdkUpdater(string featurePath)
    {
        if(string.IsNullOrEmpty(featurePath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(featurePath), typeof(string));
        _featurePath = featurePath;
        _system = PlatformDetector.CurrentOS.GetDescription();
    }

    /// <summary>Check the desired features from the Google server repository.</summary>
    /// <returns><see langword="true"/> if the version of the features can be found; otherwise <see langword="false"/>.</returns>
    public abstract bool CheckForUpdates();

    private Version _cVersion = new();
    private Version _uVersion = new();

    /// <summary>Gets the URI checksum.</summary>
    /// <returns>The URI checksum.</returns>
    /// <value>URI checksum. Cannot be <see langword="null"/>.</value>
    public string? Checksum
    {
        get => _checksum;
        protected set
        {
            if(_checksum == value)
                return;
            _checksum = value!;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets a version of the feature on the local system.</summary>
    /// <returns>A version of the feature on the local system.</returns>
    /// <value>A version of the local feature. Cannot be null.</value>
    public Version CurrentVersion
    {
        get => _cVersion;
        protected set
        {
            if(_cVersion == value)
                return;
            _cVersion = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets a path of the feature on the local system.</summary>
    /// <returns>A path of the feature on the local system.</returns>
    public string FeaturePath
    {
        get => _featurePath;
        set
        {
            if(_featurePath == value)
                return;
            _featurePath = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets the name file latest version of the feature.</summary>
    /// <returns>The name file latest version.</returns>
    /// <value>The name file is latest version of a feature. Cannot be <see langword="null"/>.</value>
    public string? Filename
    {
        get => _filename;
        protected set
        {
            if(_filename == value)
                return;
            _filename = value!;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets the current state of download.</summary>
    /// <returns>The current state of download.</returns>
    /// <value><see langword="true"/> if downloading; otherwise <see langword="false"/>.</value>
    public bool IsDownloading
    {
        get => _isDownloading;
        protected set
        {
            if(_isDownloading == value)
                return;
            _isDownloading = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets the progress of the download process.</summary>
    /// <returns>The progress of the download process.</returns>
    /// <value>Progress of download. Min <c>0</c> to Max <c>100</c>.</value>
    public double Progress
    {
        get => _progress;
        protected set
        {
            _progress = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets the operating system.</summary>
    /// <returns>The current system.</returns>
    /// <value>The current system.</value>
    public string System
    {
        get => _system;
        set
        {
            if(value is null || _system == value || !VSYS.Contains(value))
                return;
            _system = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Gets a version of the latest version of the feature.</summary>
    /// <returns>A version of the latest version.</returns>
    /// <value>A version of latest version of the feature. Cannot be <see langword="null"/>.</value>
    public Version UpdateVersion
    {
        get => _uVersion;
        protected set
        {
            if(_uVersion == value)
                return;
            _uVersion = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Check the feature in local directory and obtain its version.</summary>
    /// <returns><see langword="true"/> if the version of features can be found; otherwise <see langword="false"/>.</returns>
    public virtual bool CheckLocalFeature()
    {
        string file_path = Path.Combine(FeaturePath, "source.properties");
        if(File.Exists(file_path))
        {
            using StreamReader stream = File.OpenText(file_path);
            while(!stream.EndOfStream)
            {
                if(stream.ReadLine() is { } line && line.StartsWith("Pkg.Revision", StringComparison.OrdinalIgnoreCase))
                {
                    CurrentVersion = Helper.ParseVersion(line.Split('=')[1]);
                    return true;
                }
            }
        }
        CurrentVersion = new();
        return false;
    }

    /// <summary>Download the latest feature (<c>zip</c> file).</summary>
    /// <param name="directoryPath">Path directory for saving the <c>*.zip</c> file.</param>
    /// <param name="cancellationToken">The token to monitor the cancellation request.</param>
    /// <returns><see langword="true"/> if the update <c>*.zip</c> file has been successfully downloaded; otherwise <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="directoryPath"/> is <see langword="null"/> or <see cref="string.Empty"/>.</exception>
    public virtual bool Download_(string directoryPath, CancellationToken cancellationToken)
    {
        if(string.IsNullOrEmpty(directoryPath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(directoryPath), typeof(string));
        if(!IsDownloading && !string.IsNullOrEmpty(Filename))
        {
            Progress = 0;
            IsDownloading = true;
            // Get the update (*.zip) file from the server
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(HOST, PATH + Filename));
            req.Method = "GET";
            req.MaximumAutomaticRedirections = 5;
            using HttpWebResponse rsp = GetResponseOrReset(req);
            if(req.HaveResponse && rsp.ResponseUri.Host == HOST.Host && rsp.StatusCode == HttpStatusCode.OK)
            {
                int read;
                long dRead = 0L; // Download Read
                long tSize = rsp.ContentLength; // Total Size
                Span<byte> buffer = stackalloc byte[DMAX];
                string path = Path.Combine(directoryPath, Filename);
                try
                {
                    using Stream rstream = rsp.GetResponseStream();
                    using FileStream wstream = new(path, FileMode.Create, FileAccess.Write);
                    while(!cancellationToken.IsCancellationRequested && dRead < tSize && (read = rstream.Read(buffer)) > 0)
                    {
                        wstream.Write(buffer[..read]);
                        dRead += read;
                        Progress = dRead / (tSize / 100);
                    }
                }
                catch(IOException) { }
                catch(ObjectDisposedException) { }
                catch(OperationCanceledException) { }
                if(dRead == tSize)
                {
                    try
                    {
                        if(string.Compare(Checksum, Hash.FromFile(path, HashMode.SHA1), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            IsDownloading = false;
                            return true;
                        }
                    }
                    catch(NotSupportedException)
                    {
                        File.Delete(path);
                        throw;
                    }
                }
                File.Delete(path);
            }
        }
        Progress = 0;
        IsDownloading = false;
        return false;
    }

    /// <summary>Asynchronously downloads the latest feature (<c>zip</c> file).</summary>
    /// <param name="directoryPath">Path directory for saving the <c>*.zip</c> file.</param>
    /// <param name="cancellationToken">The token to monitor the cancellation request.</param>
    /// <returns><see langword="true"/> if the update <c>*.zip</c> file has been successfully downloaded; otherwise <see langword="false"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="directoryPath"/> is <see langword="null"/> or <see cref="string.Empty"/>.</exception>
    public virtual async Task<bool> DownloadAsync(string directoryPath, CancellationToken cancellationToken)
    {
        if(string.IsNullOrEmpty(directoryPath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(directoryPath), typeof(string));
        if(!IsDownloading && !string.IsNullOrEmpty(Filename))
        {
            Progress = 0;
            IsDownloading = true;
            // Get the update (*.zip) file from the server
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(HOST, PATH + Filename));
            req.Method = "GET";
            req.MaximumAutomaticRedirections = 5;
            using HttpWebResponse rsp = await GetResponseOrResetAsync(req).ConfigureAwait(false);
            if(req.HaveResponse && rsp.ResponseUri.Host == HOST.Host && rsp.StatusCode == HttpStatusCode.OK)
            {
                long dRead = 0L; // Download Read
                long tSize = rsp.ContentLength; // Total Size
                Memory<byte> buffer = new byte[DMAX];
                string path = Path.Combine(directoryPath, Filename);
                try
                {
                    using Stream rstream = rsp.GetResponseStream();
                    using FileStream wstream = new(path, FileMode.Create, FileAccess.Write);
                    int read;
                    while(dRead < tSize && (read = await rstream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await wstream.WriteAsync(buffer[..read], cancellationToken).ConfigureAwait(false);
                        dRead += read;
                        Progress = dRead / (tSize / 100);
                    }
                }
                catch(IOException) { }
                catch(ObjectDisposedException) { }
                catch(OperationCanceledException) { }
                if(dRead == tSize)
                {
                    try
                    {
                        if(string.Compare(Checksum, Hash.FromFile(path, HashMode.SHA1), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            IsDownloading = false;
                            return true;
                        }
                    }
                    catch(NotSupportedException)
                    {
                        File.Delete(path);
                        throw;
                    }
                }
                File.Delete(path);
            }
        }
        Progress = 0;
        IsDownloading = false;
        return false;
    }

    private HttpWebResponse GetResponseOrReset(HttpWebRequest req)
    {
        try
        {
            return (HttpWebResponse)req.GetResponse();
        }
        catch
        {
            IsDownloading = false;
            throw;
        }
    }

    private async Task<HttpWebResponse> GetResponseOrResetAsync(HttpWebRequest req)
    {
        try
        {
            return (HttpWebResponse)await req.GetResponseAsync().ConfigureAwait(false);
        }
        catch
        {
            IsDownloading = false;
            throw;
        }
    }

    /// <summary>Search for features in a remote repository.</summary>
    /// <param name="filename">Names of the <c>*.xml</c> file.</param>
    /// <returns>Is a <see cref="XmlDocument"/> instance of the desired file; otherwise <see langword="null"/>.</returns>
    protected XmlDocument? GetDocument(string filename)
    {
        XmlUrlResolver resolver = new();
        XmlDocument doc = new() { XmlResolver = null };
        try
        {
            using Stream? stream = (Stream?)resolver.GetEntity(resolver.ResolveUri(HOST, PATH + filename), null, typeof(Stream));
            if(stream is null)
                return null;
            using XmlReader xml = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null });
            doc.Load(xml);
            return doc;
        }
        catch(XmlException) { return null; }
    }
}
