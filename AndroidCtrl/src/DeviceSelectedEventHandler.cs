namespace AndroidCtrl;

/// <summary>Represents the method that will handle a device has been selected event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="DeviceSelectedEventArgs"/> that contains the event data.</param>
public delegate void DeviceSelectedEventHandler(object sender, DeviceSelectedEventArgs e);
