using AndroidCtrl.Properties;
using Device = AndroidCtrl.ADB.Binary.ADB;

namespace AndroidCtrl.Tools
{
    /// <summary>
    ///     Provides tools to re-deploy the internal resources of this library.
    /// </summary>
    public static class Deploy
    {
        /// <summary>
        ///     MD5 hash of the ADB executable.
        /// </summary>
        private const string adb = "F6E68C4CC8CC3288FD5A411F54D8CAE2";
        /// <summary>
        ///     MD5 hash of the Fastboot executable.
        /// </summary>
        private const string fastboot = "D6F80781D3B23EAA83DCB8468965BB0C";
        /// <summary>
        ///     MD5 hash of the WinUSB ADB interface.
        /// </summary>
        private const string adbWinApi = "ED5A809DC0024D83CBAB4FB9933D598D";
        /// <summary>
        ///     MD5 hash of the legacy ADB interface.
        /// </summary>
        private const string adbWinUsbApi = "0E24119DAF1909E398FA1850B6112077";
        /// <summary>
        ///     MD5 hash of the threading support library.
        /// </summary>
        private const string libwinpthread = "95DECA9CA898F8DAEB3288A06F4A020A";
        /// <summary>
        ///     MD5 hash of the Android SDK properies.
        /// </summary>
        private const string sdkProp = "1EF96B088C7472F00F45E976314EA649";
        /// <summary>
        ///     MD5 hash of the Signer executable.
        /// </summary>
        private const string signApk = "AEC6985FE2314E4D032BA6D192AC4163";
        /// <summary>
        ///     MD5 hash of the Signer test key.
        /// </summary>
        private const string testKey = "1823E4BCADB53E275A8FF8E1B261B7AD";
        /// <summary>
        ///     MD5 hash of the Signer test key certificate.
        /// </summary>
        private const string testKeyX509 = "4033DAFC873DC7271E205B83CC9B4B17";
        /// <summary>
        ///     MD5 hash of the ADB licence notice.
        /// </summary>
        private const string licenseADB = "A000EA605279FF75F025311E74F2206C";
        /// <summary>
        ///     MD5 hash of the Signer licence notice.
        /// </summary>
        private const string licenseSignApk = "175792518E4AC015AB6696D16C4F607E";

        /// <summary>
        ///     Re-deploys the results from the Android SDK build of ADB in the current working directory.
        /// </summary>
        public static void ADB()
        {
            ADB(Path.GetDirectoryName(Device.PATH_BINARY)!);
        }

        /// <summary>
        ///     Re-deploys the results from the Android SDK build of ADB in the specified <paramref name="localPath" />.
        /// </summary>
        /// <param name="localPath">The local root working directory.</param>
        public static void ADB(string localPath)
        {
            ExtractResource(Resources.adb, Path.Combine(localPath, "adb.exe"), adb);
            ExtractResource(Resources.AdbWinApi, Path.Combine(localPath, "AdbWinApi.dll"), adbWinApi);
            ExtractResource(Resources.AdbWinUsbApi, Path.Combine(localPath, "AdbWinUsbApi.dll"), adbWinUsbApi);
            ExtractResource(Internal.Helper.UTF8.GetBytes(Resources.license_adb),
                Path.Combine(localPath, "NOTICE.txt"), licenseADB);
            ExtractResource(Resources.source_props, Path.Combine(localPath, "source.properties"), sdkProp);
        }

        /// <summary>
        ///     Re-deploys the results from the Android SDK build of Fastboot in the current working directory.
        /// </summary>
        public static void Fastboot()
        {
            Fastboot(Path.GetDirectoryName(AndroidCtrl.Fastboot.Fastboot.PATH_BINARY)!);
        }

        /// <summary>
        ///     Re-deploys the results from the Android SDK build of Fastboot.
        /// </summary>
        /// <param name="localPath">The local root working directory.</param>
        public static void Fastboot(string localPath)
        {
            ExtractResource(Resources.fastboot, Path.Combine(localPath, "fastboot.exe"), fastboot);
            ExtractResource(Resources.AdbWinApi, Path.Combine(localPath, "AdbWinApi.dll"), adbWinApi);
            ExtractResource(Resources.AdbWinUsbApi, Path.Combine(localPath, "AdbWinUsbApi.dll"), adbWinUsbApi);
            ExtractResource(Resources.libwinpthread_1, Path.Combine(localPath, "libwinpthread-1.dll"), libwinpthread);
            ExtractResource(Internal.Helper.UTF8.GetBytes(Resources.license_adb),
                Path.Combine(localPath, "NOTICE.txt"), licenseADB);
            ExtractResource(Resources.source_props, Path.Combine(localPath, "source.properties"), sdkProp);
        }

        /// <summary>
        ///     Re-deploys the results from the AOSP build of Signer in the current working directory.
        /// </summary>
        public static void Signer()
        {
            Signer(AndroidCtrl.Signer.Signer.PATH_DIRECTORY!);
        }

        /// <summary>
        ///     Re-deploys the results from the AOSP build of Signer in the specified <paramref name="localPath" />.
        /// </summary>
        /// <param name="localPath">The local root working directory.</param>
        public static void Signer(string localPath)
        {
            ExtractResource(Resources.signapk, Path.Combine(localPath, "signapk.jar"), signApk);
            ExtractResource(Resources.testkey, Path.Combine(localPath, "testkey.pk8"), testKey);
            ExtractResource(Resources.testkey_x509, Path.Combine(localPath, "testkey.x509.pem"), testKeyX509);
            ExtractResource(Internal.Helper.UTF8.GetBytes(Resources.license_signapk),
                Path.Combine(localPath, "NOTICE.txt"), licenseSignApk);
        }

        /// <summary>
        ///     Extracts the provided <paramref name="resource" />, replacing an existing file.
        /// </summary>
        /// <param name="resource">The resource to store.</param>
        /// <param name="file">The local file to save to, overwrites existing files.</param>
        /// <param name="hash">The expected MD5 hash of the extracted file.</param>
        /// <returns>
        ///     <see langword="true" /> if the file was successfully extracted and matches the expected hash,
        ///     otherwise <see langword="false" />.
        /// </returns>
        private static bool ExtractResource(byte[] resource, string file, string hash)
        {
            try
            {
                var fileInfo = new FileInfo(file);

                if (fileInfo.Exists)
                    fileInfo.Delete();

                var dir = fileInfo.Directory;

                if (dir is null)
                    return false;

                if (!dir.Exists)
                    fileInfo.Directory!.Create();

                using (var fs = fileInfo.Open(FileMode.Create, FileAccess.Write))
                {
                    fs.Write(resource, 0, resource.Length);
                }

                fileInfo.Refresh();

                if (!fileInfo.Exists)
                    return false;

                if (Hash.FromFile(file) == hash)
                    return true;

                fileInfo.Delete();
            }
            catch (DirectoryNotFoundException) { }
            catch (FileNotFoundException) { }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }

            return false;
        }
    }
}
