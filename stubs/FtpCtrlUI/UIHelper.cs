/*
 * Stand-in for the outside FtpCtrlUI library: text lookup in the library's dictionaries (keys
 * "ftpctrlui_*") and the error box the models show when the server refuses a job.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using FluentFTP.Exceptions;
using FtpCtrl;
using FtpCtrl.IO;

namespace FtpCtrlUI
{
    internal static class UIHelper
    {
        /// <summary>
        /// Looks up "ftpctrlui_" + key, lower-cased; stored "\n" become line breaks; the prefixed key when missing.
        /// </summary>
        internal static string GetString(string key)
        {
            string x = $"ftpctrlui_{key}".ToLowerInvariant();
            if (Application.Current?.Dispatcher.Invoke(() => Application.Current.TryFindResource(x)) is string r && r.Length > 0)
            {
                return r.Replace("\\n", "\n", StringComparison.Ordinal);
            }
            return x;
        }

        /// <summary>
        /// Whether an exception is a failed FTP job (server answer, connection, local file).
        /// </summary>
        internal static bool IsFtpError(Exception e)
        {
            return e is FtpException || e is IOException || e is SocketException || e is TimeoutException || e is UnauthorizedAccessException;
        }

        /// <summary>
        /// The remote folder (path ending with '/') or file at <paramref name="path"/>.
        /// </summary>
        internal static FFileSystemInfo Remote(IFtpClient client, string path)
        {
            return path.EndsWith('/') ? client.IO.DirectoryInfo(path) : client.IO.FileInfo(path);
        }

        internal static void ShowError(string message)
        {
            MessageBox.Show(message, GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
