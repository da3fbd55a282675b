namespace AndroidCtrl;

/// <summary>Represents the method that will handle the monitor's removed event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="MonitorRemovedEventArgs"/> that contains the event data.</param>
public delegate void MonitorRemovedEventHandler(object sender, MonitorRemovedEventArgs e);
