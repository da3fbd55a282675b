namespace AndroidCtrl.ADB.Device.IO;

using AndroidCtrl.Internal;

using System;
using System.Runtime.Serialization;

/// <summary>Contains information about a cached item from <see cref="IFSStore"/></summary>
[Serializable]
public sealed class FileSystemCache : IFileSystemCache, ISerializable, IEquatable<IFileSystemCache>, IEquatable<FileSystemCache>
{
    /// <summary>
    /// Constructor<br/>
    /// <b>For internal use only</b>
    /// </summary>
    public FileSystemCache(string name, string path, string? sympath, FileType id, ulong inode, string? type, string perm, string owner, string group, long size, DateTime time)
    {
        Name = name;
        Path = path;
        SymPath = sympath;
        ID = id;
        INode = inode;
        Type = type;
        Permission = perm;
        Owner = owner;
        Group = group;
        Size = size;
        ATime = CTime = MTime = time;
    }

    /// <summary>Gets the Group Owner of the Item</summary>
    public string Group { get; }
    /// <summary>Gets the Item type</summary>
    public FileType ID { get; }
    /// <summary>Gets the INode of the Item</summary>
    public ulong INode { get; }
    /// <summary>Gets the Name of the Item</summary>
    public string Name { get; }
    /// <summary>Gets the Owner of the Item</summary>
    public string Owner { get; }
    /// <summary>Gets the Absolute Path to the Item</summary>
    public string Path { get; }
    /// <summary>Gets the Permissions of the Item</summary>
    public string Permission { get; }
    /// <summary>Gets the Size of the File</summary>
    public long Size { get; internal set; }
    /// <summary>Gets the Absolute Path that the Item is pointing to (if applicable; otherwise <b>null</b>)</summary>
    public string? SymPath { get; }
    /// <summary>Gets the Last Access Time of the File</summary>
    public DateTime ATime { get; internal set; }
    /// <summary>Gets the Creation Time of the File</summary>
    public DateTime CTime { get; internal set; }
    /// <summary>Gets the Last Content Modification Time of the File</summary>
    public DateTime MTime { get; internal set; }
    /// <summary>Gets the Item type (if applicable; otherwise <b>null</b>)</summary>
    public string? Type { get; }

    /// <summary>Deserializes a <see cref="FileSystemCache"/> object</summary>
    /// <param name="info">Serialization Info</param>
    /// <param name="context">Serialization Context</param>
    private FileSystemCache(SerializationInfo info, StreamingContext context)
    {
        if (info is null)
            throw ExFactory.ArgumentNull(nameof(info), typeof(SerializationInfo));
        Group = (string)info.GetValue(nameof(Group), typeof(string));
        ID = (FileType)info.GetValue(nameof(ID), typeof(FileType));
        INode = (ulong)info.GetValue(nameof(INode), typeof(ulong));
        Name = (string)info.GetValue(nameof(Name), typeof(string));
        Owner = (string)info.GetValue(nameof(Owner), typeof(string));
        Path = (string)info.GetValue(nameof(Path), typeof(string));
        Permission = (string)info.GetValue(nameof(Permission), typeof(string));
        Size = (long)info.GetValue(nameof(Size), typeof(long));
        SymPath = (string)info.GetValue(nameof(SymPath), typeof(string));
        ATime = (DateTime)info.GetValue(nameof(ATime), typeof(DateTime));
        CTime = (DateTime)info.GetValue(nameof(CTime), typeof(DateTime));
        MTime = (DateTime)info.GetValue(nameof(MTime), typeof(DateTime));
        Type = (string)info.GetValue(nameof(Type), typeof(string));
    }

    /// <summary>Serializes the <see cref="FileSystemCache"/> object</summary>
    /// <param name="info">Serialization Info</param>
    /// <param name="context">Serialization Context</param>
    private void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        if (info is null)
            throw ExFactory.ArgumentNull(nameof(info), typeof(SerializationInfo));
        info.AddValue("Group", Group, typeof(string));
        info.AddValue("ID", ID, typeof(FileType));
        info.AddValue("INode", INode, typeof(ulong));
        info.AddValue("Name", Name, typeof(string));
        info.AddValue("Owner", Owner, typeof(string));
        info.AddValue("Path", Path, typeof(string));
        info.AddValue("Permission", Permission, typeof(string));
        info.AddValue("Size", Size, typeof(long));
        info.AddValue("SymPath", SymPath, typeof(string));
        info.AddValue("ATime", ATime, typeof(DateTime));
        info.AddValue("CTime", CTime, typeof(DateTime));
        info.AddValue("MTime", MTime, typeof(DateTime));
        info.AddValue("Type", Type, typeof(string));
    }

    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
        if (info is null)
            throw ExFactory.ArgumentNull(nameof(info), typeof(SerializationInfo));
        GetObjectData(info, context);
    }

    public bool Equals(FileSystemCache? obj)
    {
        return obj is not null && Group == obj.Group && ID == obj.ID && INode == obj.INode && Name == obj.Name && Owner == obj.Owner && Path == obj.Path && Permission == obj.Permission && Size == obj.Size && SymPath == obj.SymPath && ATime == obj.ATime && CTime == obj.CTime && MTime == obj.MTime && Type == obj.Type;
    }

    public bool Equals(IFileSystemCache? obj) => Equals(obj as FileSystemCache);

    public override bool Equals(object? obj)
    {
        return Equals(obj as FileSystemCache);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = (6263 * 103) + (Group?.GetHashCode(StringComparison.Ordinal) ?? 0);
            hash = ((((hash * 103) + ID.GetHashCode()) * 103) + INode.GetHashCode()) * 103;
            hash = (hash + (Name?.GetHashCode(StringComparison.Ordinal) ?? 0)) * 103;
            hash = (hash + (Owner?.GetHashCode(StringComparison.Ordinal) ?? 0)) * 103;
            hash = (hash + (Path?.GetHashCode(StringComparison.Ordinal) ?? 0)) * 103;
            hash = (hash + (Permission?.GetHashCode(StringComparison.Ordinal) ?? 0)) * 103;
            hash = ((hash + Size.GetHashCode()) * 103) + (SymPath?.GetHashCode(StringComparison.Ordinal) ?? 0);
            return ((((((hash * 103) + ATime.GetHashCode()) * 103) + CTime.GetHashCode()) * 103) + MTime.GetHashCode()) * 103 + (Type?.GetHashCode(StringComparison.Ordinal) ?? 0);
        }
    }

    public static bool operator ==(FileSystemCache? left, FileSystemCache? right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(FileSystemCache? left, FileSystemCache? right) => !(left == right);
}
