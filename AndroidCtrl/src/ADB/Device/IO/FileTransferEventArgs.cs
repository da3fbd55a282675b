/*
 * Event data for a file transfer, pairing a device identifier with the transfer message.
 */
namespace AndroidCtrl.ADB.Device.IO;

using System;

public class FileTransferEventArgs : EventArgs
{
    public FileTransferEventArgs(string deviceID, ITransferMessage msg)
    {
        ID = deviceID;
        Message = msg;
    }

    public string ID { get; }
    public ITransferMessage Message { get; }
}
