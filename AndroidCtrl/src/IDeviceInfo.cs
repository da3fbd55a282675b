/*
 * Describes one device as the bridge reports it: serial, connection state, product, model and
 * device names, connection mode, transport and its ID, plus an IP address and port when the serial
 * carried an address. It extends ISerializable, so implementations can be serialized. The binary
 * monitor keys its cache on Serial and compares only State to detect changes. For a device that
 * disappears, it builds an Offline copy from the other fields.
 */
using System.Net;
using System.Runtime.Serialization;
using AndroidCtrl.ADB;

namespace AndroidCtrl;

/// <summary>
/// IP can be null when the serial had no parsable address; in that case Port carries no meaningful
/// endpoint.
/// </summary>
public interface IDeviceInfo : ISerializable {
    /// <summary>Gets the device TCP/IP device name. This is not the sam as <see cref="Product"/>, <see cref="Model"/>, or <see cref="Serial"/>.</summary>
    /// <value>The device name of the device supplied by ADB.</value>
    string Device { get; }

    /// <summary>Gets the device IP address, if device available through ADB port 5555.</summary>
    /// <value>A supplied IP that device is accessible through, if ADB is running port 5555.</value>
    IPAddress? IP { get; }

    /// <summary>Gets the connection mode of the device.</summary>
    /// <value>The connection mode of the device for communication between host and client.</value>
    DeviceMode Mode { get; }

    /// <summary>Gets the model name of the device.</summary>
    /// <value>The model of the device supplied by ADB.</value>
    string Model { get; }

    /// <summary>Gets the port number, if device available through ADB port.</summary>
    /// <value>A supplied port number the device is accessible through, if ADB is running port 5555.</value>
    int Port { get; }

    /// <summary>Gets the product alias string for the device.</summary>
    /// <value>The product name of the device supplied by ADB.</value>
    string Product { get; }

    /// <summary>The device serial number, can also be its IP address and port number.</summary>
    /// <value>The device serial supplied by ADB. This can also be the devices IP address and port number.</value>
    string Serial { get; }

    /// <summary>Gets the connection state of the device.</summary>
    /// <value>The connection state of the device for communication between host and client.</value>
    DeviceState State { get; }

    /// <summary>Gets the device transport being used.</summary>
    Transport Transport { get; }

    /// <summary>Gets the device transport ID being used.</summary>
    int TransportID { get; }
}
