using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB;

/// <summary>Represents an instance of a communication channel.</summary>
public interface IChannel : IDisposable {
    /// <summary>Gets a flag whether data is available to be read.</summary>
    bool DataAvailable { get; }

    /// <summary>Gets the device ID the channel is connected to.</summary>
    string? DeviceID { get; }

    /// <summary>Gets a list of features supported by the connection.</summary>
    IEnumerable<string>? Features { get; }

    /// <summary>Gets the channel ID.</summary>
    uint ID { get; }

    /// <summary>Gets the encoding used for reading input.</summary>
    Encoding InputEncoding { get; }

    /// <summary>Gets a flag whether the channel is connected.</summary>
    bool IsConnected { get; }

    /// <summary>Gets the encoding used for writing output.</summary>
    Encoding OutputEncoding { get; }

    /// <summary>Closes the channel.</summary>
    void Close();

    /// <summary>Opens the channel with the given arguments.</summary>
    /// <param name="args">The arguments used to open the channel.</param>
    /// <returns><c>true</c> if the channel was opened; otherwise <c>false</c>.</returns>
    bool Open(params string[] args);

    /// <summary>Opens the channel asynchronously with the given arguments.</summary>
    /// <param name="args">The arguments used to open the channel.</param>
    /// <returns><c>true</c> if the channel was opened; otherwise <c>false</c>.</returns>
    Task<bool> OpenAsync(params string[] args);

    /// <summary>Reads data from the channel into a buffer.</summary>
    /// <param name="buffer">The buffer to read into.</param>
    /// <returns>The number of bytes read.</returns>
    int Read(Span<byte> buffer);

    /// <summary>Reads data from the channel into a buffer.</summary>
    /// <param name="buffer">The buffer to read into.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <param name="count">The maximum number of bytes to read.</param>
    /// <returns>The number of bytes read.</returns>
    int Read(byte[] buffer, int offset, int count);

    /// <summary>Reads data from the channel into a buffer asynchronously.</summary>
    /// <param name="buffer">The buffer to read into.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The number of bytes read.</returns>
    ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default);

    /// <summary>Reads data from the channel into a buffer asynchronously.</summary>
    /// <param name="buffer">The buffer to read into.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <param name="count">The maximum number of bytes to read.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The number of bytes read.</returns>
    Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default);

    /// <summary>Writes data from a buffer to the channel.</summary>
    /// <param name="buffer">The buffer to write.</param>
    void Write(ReadOnlySpan<byte> buffer);

    /// <summary>Writes data from a buffer to the channel.</summary>
    /// <param name="buffer">The buffer to write.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <param name="count">The number of bytes to write.</param>
    void Write(byte[] buffer, int offset, int count);

    /// <summary>Writes data from a buffer to the channel asynchronously.</summary>
    /// <param name="buffer">The buffer to write.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default);

    /// <summary>Writes data from a buffer to the channel asynchronously.</summary>
    /// <param name="buffer">The buffer to write.</param>
    /// <param name="offset">The offset in the buffer.</param>
    /// <param name="count">The number of bytes to write.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default);

    /// <summary>Event triggered when the channel is closing.</summary>
    event EventHandler? Closing;
}
