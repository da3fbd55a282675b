/*
 * Classifies a device file-system entry as a file, a directory, a symlink to either, or a
 * directory on the external SD card; IFileSystemCache exposes it as ID.
 */
namespace AndroidCtrl.ADB.Device.IO;

public enum FileType {
    /// <summary>The file type is a file.</summary>
    File,

    /// <summary>The file type is a directory.</summary>
    Directory,

    /// <summary>The file type is a symlink (soft link) file.</summary>
    SymlinkFile,

    /// <summary>The file type is a symlink (soft link) directory.</summary>
    SymlinkDirectory,

    /// <summary>The file type is a directory on the external_sdcard location.</summary>
    SDCard
}
