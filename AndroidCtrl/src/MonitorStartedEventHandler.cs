using System;

namespace AndroidCtrl;

/// <summary>Represents the method that will handle the monitor's started event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="EventArgs.Empty"/> that contains the event data.</param>
public delegate void MonitorStartedEventHandler(object sender, EventArgs e);
