namespace AndroidCtrl;

/// <summary>Represents the method that will handle the monitor's changed event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="MonitorChangedEventArgs"/> that contains the event data.</param>
public delegate void MonitorChangedEventHandler(object sender, MonitorChangedEventArgs e);
