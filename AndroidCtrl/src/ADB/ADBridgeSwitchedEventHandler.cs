namespace AndroidCtrl.ADB;

/// <summary>Represents the method that will handle the abstract ADB bridge switched event.</summary>
/// <param name="sender">The source of the event.</param>
/// <param name="e">A <see cref="ADBridgeSwitchedEventArgs"/> that contains the event data.</param>
public delegate void ADBridgeSwitchedEventHandler(object sender, ADBridgeSwitchedEventArgs e);
