/*
 * Stand-in for the outside FtpCtrlUI library: the hooks through which the explorer asks the host to
 * show its delete and properties windows.
 */
using System.Collections.Generic;

namespace FtpCtrlUI.Explorer
{
    /// <summary>
    /// Shows the delete window for <paramref name="toDelete"/> on the server <paramref name="client"/>;
    /// <paramref name="view"/> is the explorer, refreshed afterwards when it still shows <paramref name="refreshPath"/>.
    /// </summary>
    public delegate void DeleteWindow(object view, string client, IList<string> toDelete, string refreshPath);

    /// <summary>
    /// Shows the properties window of <paramref name="item"/>, an FDirectoryInfo or FFileInfo.
    /// </summary>
    public delegate void PropertiesWindow(object view, object item, string refreshPath);
}
