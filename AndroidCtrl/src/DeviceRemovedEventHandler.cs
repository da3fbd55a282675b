namespace AndroidCtrl;

/// <summary>Represents the method that will handle a device has been removed event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="DeviceRemovedEventArgs"/> that contains the event data.</param>
public delegate void DeviceRemovedEventHandler(object sender, DeviceRemovedEventArgs e);
