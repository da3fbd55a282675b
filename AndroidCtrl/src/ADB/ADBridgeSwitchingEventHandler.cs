namespace AndroidCtrl.ADB;

/// <summary>Represents the method that will handle the abstract ADB bridge switching event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="ADBridgeSwitchingEventArgs"/> that contains the event data.</param>
public delegate void ADBridgeSwitchingEventHandler(object sender, ADBridgeSwitchingEventArgs e);
