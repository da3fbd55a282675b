/*
 * Looks up the Google USB driver package in the remote addon2-3.xml listing obtained through the
 * base class. It records the package's revision, download URL and checksum for the current host
 * and reports whether that revision is newer than CurrentVersion. The constructor runs the base
 * CheckLocalFeature before any update check can be made. CheckForUpdates either fills Filename,
 * Checksum and UpdateVersion from the matching archive or, on a missing node or an XML or XPath
 * error, resets all three and returns false.
 */
using System.Xml;
using System.Xml.XPath;

namespace AndroidCtrl.SdkUpdate;

/// <summary>Update Google USB drivers.</summary>
public class SdkDriver : SdkUpdater
{
    /// <summary>Initializes a new USB driver.</summary>
    /// <param name="absoluteSdkDirectoryPath">Full path of the directory containing the USB driver.</param>
    public SdkDriver(string absoluteSdkDirectoryPath) : base(absoluteSdkDirectoryPath)
        => CheckLocalFeature();

    /// <summary>Check the desired features from the Google server repository.</summary>
    /// <returns><see langword="true"/> if the version of features can be found; otherwise <see langword="false"/>.</returns>
    public override bool CheckForUpdates()
    {
        if(GetDocument("addon2-3.xml") is { } xmlDoc)
        {
            try
            {
                XPathNavigator? nav = xmlDoc.CreateNavigator();
                // The navigator has to reach the first element so that the namespaces in scope
                // there, including the sdk prefix, can be copied into the manager that every later
                // XPath query uses.
                if(nav?.MoveToFollowing(XPathNodeType.Element) == true)
                {
                    XmlNamespaceManager nspace = new(xmlDoc.NameTable);
#pragma warning disable CS8604 // Possible null reference argument.
                    foreach(KeyValuePair<string, string> namespaces in nav?.GetNamespacesInScope(XmlNamespaceScope.All) ??
                        Enumerable.Empty<KeyValuePair<string, string>>())
                        nspace.AddNamespace(namespaces.Key, namespaces.Value);
#pragma warning restore CS8604
                    if(nspace.HasNamespace("sdk"))
                    {
                        try
                        {
                            if(xmlDoc.SelectSingleNode("sdk:sdk-addon/remotePackage[@path='extras;google;usb_driver']", nspace) is { } packageNode)
                            {
                                if(packageNode.SelectSingleNode("revision", nspace) is { } revisionNode)
                                {
                                    // Each part falls back to 0 when its element is missing or is
                                    // not an integer: for example, major 30, no minor element and
                                    // micro "x" give 30, 0, 0.
                                    UpdateVersion = new(
                                        int.TryParse(revisionNode.SelectSingleNode("major", nspace)?.InnerText ?? string.Empty, out int major) ? major : 0,
                                        int.TryParse(revisionNode.SelectSingleNode("minor", nspace)?.InnerText ?? string.Empty, out int minor) ? minor : 0,
                                        int.TryParse(revisionNode.SelectSingleNode("micro", nspace)?.InnerText ?? string.Empty, out int build) ? build : 0);
                                    if(packageNode.SelectSingleNode("archives/archive[host-os='" + System + "']", nspace) is { } archiveNode)
                                    {
                                        Filename = archiveNode.SelectSingleNode("complete/url", nspace)?.InnerText;
                                        Checksum = archiveNode.SelectSingleNode("complete/checksum", nspace)?.InnerText;
                                        return UpdateVersion > CurrentVersion;
                                    }
                                }
                            }
                        }
                        catch(XPathException) { }
                    }
                }
            }
            catch(XmlException) { }
        }
        // This is reached whenever a lookup fails or an exception is caught, including when a
        // revision was read but no archive matches the host, so the UpdateVersion set above is
        // discarded.
        Filename = string.Empty;
        Checksum = string.Empty;
        UpdateVersion = new();
        return false;
    }
}
