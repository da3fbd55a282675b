using System;
using System.Runtime.Serialization;

namespace AndroidCtrl.ADB.Device.IO;

/// <summary>Represents an instance of a cached file system item.</summary>
public interface IFileSystemCache : ISerializable, IEquatable<IFileSystemCache> {
    /// <summary>Gets the owning group.</summary>
    string Group { get; }

    /// <summary>Gets the file type.</summary>
    FileType ID { get; }

    /// <summary>Gets the inode number.</summary>
    ulong INode { get; }

    /// <summary>Gets the item name.</summary>
    string Name { get; }

    /// <summary>Gets the owning user.</summary>
    string Owner { get; }

    /// <summary>Gets the item path.</summary>
    string Path { get; }

    /// <summary>Gets the permission string.</summary>
    string Permission { get; }

    /// <summary>Gets the size in bytes.</summary>
    long Size { get; }

    /// <summary>Gets the symlink target path.</summary>
    string? SymPath { get; }

    /// <summary>Gets the last access time.</summary>
    DateTime ATime { get; }

    /// <summary>Gets the last status change time.</summary>
    DateTime CTime { get; }

    /// <summary>Gets the last modification time.</summary>
    DateTime MTime { get; }

    /// <summary>Gets the type string.</summary>
    string Type { get; }
}
