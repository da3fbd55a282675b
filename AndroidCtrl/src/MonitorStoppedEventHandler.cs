using System;

namespace AndroidCtrl;

/// <summary>Represents the method that will handle the monitor's stopped event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="EventArgs.Empty"/> event.</param>
public delegate void MonitorStoppedEventHandler(object sender, EventArgs e);
