/*
 * Tests whether a file is held open elsewhere by opening it without sharing: an IOException gives
 * true, and a successful open gives false because a stream length is never negative.
 */
using System.IO;

namespace SharedUI.Internal
{
    internal static class Extensions
    {
        public static bool IsInUse(this FileInfo fileInfo)
        {
            try
            {
                using (FileStream stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return stream.Length < 0;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
