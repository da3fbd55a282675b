namespace AndroidCtrl.ProcessModels;

/// <summary>Represents the method that handles one line written by an external process.</summary>
/// <param name="sender"><c>"output"</c> for the standard output, <c>"error"</c> for the standard error stream.</param>
/// <param name="e">The process ID and the line.</param>
public delegate void ProcessResponseEventHandler(object sender, ProcessResponseEventArgs e);
