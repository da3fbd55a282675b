/*
 * Contract for driving a device in fastboot mode: boot, erase, flash, format, query variables,
 * change lock state and reboot. Most operations return sequences of strings, while Reboot returns
 * only a bool. CmdTimeout holds a settable timeout, and Execute also takes its own timeout
 * argument.
 */
using AndroidCtrl.ProcessModels;
using System.Collections.Generic;
using System.ComponentModel;

namespace AndroidCtrl.Fastboot
{
    // https://android.googlesource.com/platform/system/core/+/master/fastboot/README.md
    // https://source.android.com/security/verifiedboot/verified-boot
    public enum BootMode
    {
        /// <summary>
        /// Bootloader is 1 and Reboot is 0, so default(BootMode) means a plain reboot.
        /// </summary>
        Bootloader = 1,

        Reboot = 0
    }

    public enum FlashingMode
    {
        GetUnlockAbility,

        GetUnlockBootloaderNonce,

        Lock,

        LockBootloader,

        LockCritical,

        Unlock,

        UnlockCritical
    }

    public interface IFastbootClient : INotifyPropertyChanged
    {
        #region Properties

        int CmdTimeout
        {
            get; set;
        }

        string ID
        {
            get;
        }

        DeviceState State
        {
            get;
        }

        OEM OEM
        {
            get;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The ramdisk path defaults to null, so a caller may boot with only a kernel path.
        /// </summary>
        IEnumerable<string> Boot(string kernelPath, string ramdiskPath = null);

        IEnumerable<string> Continue();

        IEnumerable<string> Erase(string partition);

        /// <summary>
        /// The timeout defaults to 0; the second overload also takes a handler for responses.
        /// </summary>
        IEnumerable<string> Execute(string cmd, int timeout = 0);

        IEnumerable<string> Execute(string cmd, ProcessResponseEventHandler responseEventHandler, int timeout = 0);

        IEnumerable<string> Flash(string partition, string localPath);

        IEnumerable<string> Flashing(FlashingMode mode);

        IEnumerable<string> Format(string partition);

        IEnumerable<string> GetVar(string var);

        bool Reboot(BootMode mode);

        IEnumerable<string> Update(string localPath);
        #endregion
    }
}
