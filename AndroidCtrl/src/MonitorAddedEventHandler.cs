namespace AndroidCtrl;

/// <summary>Represents the method that will handle the monitor's added event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="MonitorAddedEventArgs"/> that contains the event data.</param>
public delegate void MonitorAddedEventHandler(object sender, MonitorAddedEventArgs e);
