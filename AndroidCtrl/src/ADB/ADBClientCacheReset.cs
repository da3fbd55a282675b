using System;

namespace AndroidCtrl.ADB;

/// <summary>Represents the method that will handle the ADB client cache has been reset, other references should be  cleared to dispose of other classes.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="EventArgs.Empty"/> that contains the event data.</param>
public delegate void ADBClientCacheReset(object sender, EventArgs e);
