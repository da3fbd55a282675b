using System;

namespace AndroidCtrl.ADB;

/// <summary>Represents the method that will handle the ADB stopped event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="EventArgs.Empty"/> event.</param>
public delegate void ADBStoppedEventHandler(object sender, EventArgs e);
