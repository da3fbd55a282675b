namespace AndroidCtrl.ProcessModels;

/// <summary>A background process whose standard output and error streams are raised line by line.</summary>
public interface IRealTimeBG : IDisposable
{
    /// <summary>Gets the ID of the started process.</summary>
    int ID { get; }

    /// <summary>Gets whether the process is running or its streams are still being read.</summary>
    bool IsAlive { get; }

    /// <summary>Raised for each line of the standard error stream.</summary>
    event ProcessResponseEventHandler ErrorEventHandler;

    /// <summary>Raised for each line of the standard output stream.</summary>
    event ProcessResponseEventHandler OutputEventHandler;

    /// <summary>Kills the process.</summary>
    void Kill();

    /// <summary>Starts the process.</summary>
    /// <returns><see langword="true"/> if the process was started.</returns>
    bool Start();

    /// <summary>Waits at most <paramref name="milliseconds"/> (-1 infinite) for the process to exit.</summary>
    /// <returns><see langword="true"/> if the process exited in time.</returns>
    bool WaitForExit(int milliseconds);
}
