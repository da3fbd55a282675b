using System.Diagnostics;

namespace AndroidCtrl.ProcessModels;

/// <summary>A background process whose standard output and error streams are raised line by line.</summary>
public interface IRealTimeBG : IDisposable
{
    /// <summary>Gets the ID of the started process.</summary>
    int ID { get; }

    /// <summary>Gets whether the process is running or its streams are still being read.</summary>
    bool IsAlive { get; }

    /// <summary>Gets or sets the start info (only while the process is not alive).</summary>
    ProcessStartInfo StartInfo { get; set; }

    /// <summary>Raised for each line of the standard error stream.</summary>
    event ProcessResponseEventHandler ErrorEventHandler;

    /// <summary>Raised for each line of the standard output stream.</summary>
    event ProcessResponseEventHandler OutputEventHandler;

    /// <summary>Closes the process.</summary>
    void Close();

    /// <summary>Kills the process.</summary>
    void Kill();

    /// <summary>Starts the process.</summary>
    /// <returns><see langword="true"/> if the process was started.</returns>
    bool Start();

    /// <summary>Waits until the process has exited and both streams are read.</summary>
    void WaitForExit();

    /// <summary>Waits at most <paramref name="milliseconds"/> (-1 infinite) for the process to exit.</summary>
    /// <returns><see langword="true"/> if the process exited in time.</returns>
    bool WaitForExit(int milliseconds);

    /// <summary>Writes bytes to the standard input.</summary>
    void Write(byte[] buffer, int offset, int length);

    /// <summary>Writes a line to the standard input.</summary>
    void WriteLine(string cmd);
}
