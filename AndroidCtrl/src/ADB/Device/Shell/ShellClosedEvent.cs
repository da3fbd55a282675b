using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Shell
{
    /// <summary>
    /// Represents a method that will handle the ClosedEvent event
    /// of a <see cref="IShell"/> class.
    /// </summary>
    /// <param name="sender">
    /// The <see cref="IShell"/> 
    /// that fired the event.
    /// </param>
    /// <param name="e">
    /// An empty event args.
    /// </param>
    public delegate void ShellClosedEventHandler(object sender, System.EventArgs e);
}
