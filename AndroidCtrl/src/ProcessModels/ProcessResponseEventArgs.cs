namespace AndroidCtrl.ProcessModels;

/// <summary>An <see cref="EventArgs"/> that carries data of the process response.</summary>
public class ProcessResponseEventArgs : EventArgs
{
    /// <summary>Initializes a new instance of the <see cref="ProcessResponseEventArgs"/> class.</summary>
    public ProcessResponseEventArgs(int pid, string? data)
    {
        Data = data;
        PID  = pid;
    }

    /// <summary>Gets the response data issued by the process.</summary>
    /// <returns>The response data issued by the process.</returns>
    public string? Data { get; }

    /// <summary>Gets the starting PID of the process.</summary>
    /// <returns>The starting PID of the process.</returns>
    public int PID { get; }
}
