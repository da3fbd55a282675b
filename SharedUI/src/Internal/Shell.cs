/*
 * Copies, moves and deletes files and folders through the Windows shell, which shows its own
 * progress, conflict and confirmation dialogs, and runs shell verbs (open, open with, properties)
 * on a path with ShellExecuteEx.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SharedUI.Internal
{
    internal static class Shell
    {
        /// <summary>
        /// Copies each src[k] to dst[k + 1]; dst[0] is the destination folder. Null entries are
        /// skipped together with their target.
        /// </summary>
        public static bool Copy(string[] src, string[] dst)
        {
            return Transfer(NativeMethods.FO_COPY, src, dst);
        }

        /// <summary>
        /// Moves each src[k] to dst[k + 1]; dst[0] is the destination folder. Null entries are
        /// skipped together with their target.
        /// </summary>
        public static bool Move(string[] src, string[] dst)
        {
            return Transfer(NativeMethods.FO_MOVE, src, dst);
        }

        /// <summary>
        /// Deletes the paths, into the recycle bin unless permanent is true.
        /// </summary>
        public static bool Delete(string[] paths, bool permanent)
        {
            var from = new List<string>();
            foreach (var path in paths)
            {
                if (!string.IsNullOrEmpty(path)) from.Add(path);
            }
            if (from.Count == 0) return false;

            var op = new NativeMethods.SHFILEOPSTRUCT
            {
                wFunc = NativeMethods.FO_DELETE,
                pFrom = ToMultiString(from),
                fFlags = permanent ? (ushort)0 : NativeMethods.FOF_ALLOWUNDO
            };
            return NativeMethods.SHFileOperation(ref op) == 0 && !op.fAnyOperationsAborted;
        }

        /// <summary>
        /// Runs the shell verb on path, for example the properties dialog of a file or folder.
        /// </summary>
        public static bool Execute(string path, NativeMethods.SHEXInfoVerb verb, NativeMethods.AW_State show)
        {
            if (string.IsNullOrEmpty(path)) return false;

            var info = new NativeMethods.SHELLEXECUTEINFO
            {
                cbSize = Marshal.SizeOf<NativeMethods.SHELLEXECUTEINFO>(),
                fMask = NativeMethods.SEE_MASK_INVOKEIDLIST,
                lpVerb = verb.ToString().ToLowerInvariant(),
                lpFile = path,
                nShow = (int)show
            };
            return NativeMethods.ShellExecuteEx(ref info);
        }

        private static bool Transfer(uint func, string[] src, string[] dst)
        {
            List<string> from = new(), to = new();
            for (int i = 0; i < src.Length && i + 1 < dst.Length; i++)
            {
                if (!string.IsNullOrEmpty(src[i]) && !string.IsNullOrEmpty(dst[i + 1]))
                {
                    from.Add(src[i]);
                    to.Add(dst[i + 1]);
                }
            }
            if (from.Count == 0) return false;

            var op = new NativeMethods.SHFILEOPSTRUCT
            {
                wFunc = func,
                pFrom = ToMultiString(from),
                pTo = ToMultiString(to),
                fFlags = NativeMethods.FOF_MULTIDESTFILES | NativeMethods.FOF_ALLOWUNDO
            };
            return NativeMethods.SHFileOperation(ref op) == 0 && !op.fAnyOperationsAborted;
        }

        /// <summary>
        /// The shell expects a list of null-terminated names ending with an extra null; the
        /// marshaller adds the last one.
        /// </summary>
        private static string ToMultiString(List<string> paths)
        {
            return string.Join("\0", paths) + "\0";
        }
    }
}
