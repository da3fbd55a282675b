namespace AndroidCtrl.ADB.Device.Shell
{
    /// <summary>
    /// Represents a method that will handle the output and error data events
    /// of a <see cref="IShell"/> class.
    /// </summary>
    /// <param name="sender">
    /// The <see cref="IShell"/> 
    /// that fired the event.
    /// </param>
    /// <param name="e">
    /// The event args holding the received data.
    /// </param>
    public delegate void ShellDataEventHandler(object sender, ShellDataEventArgs e);
}
