namespace AndroidCtrl.ADB.Device.IO;

/// <summary>Represents the method that will handle an incoming byte for file transfer.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="FileTransferEventArgs"/> that contains the event data.</param>
public delegate void FileTransferEventHandler(object sender, FileTransferEventArgs e);
