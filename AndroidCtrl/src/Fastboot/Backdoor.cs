/*
 * Sends "oem backdoor" subcommands to a device through a FastbootClient and returns whatever that
 * client's Execute returns.
 */
using System.Collections.Generic;

namespace AndroidCtrl.Fastboot
{
    public sealed class Backdoor
    {
        private readonly FastbootClient _fastboot;

        /// <summary>
        /// Only code in this assembly can create one, passing the client that every command goes
        /// through.
        /// </summary>
        internal Backdoor(FastbootClient fastboot)
        {
            _fastboot = fastboot;
        }

        public IEnumerable<string> End()
        {
            return Exec("end");
        }

        /// <summary>
        /// Rejects a null or empty val. Otherwise it sends "oem backdoor get " followed by val
        /// unchanged.
        /// </summary>
        public IEnumerable<string> Get(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                throw AndroidCtrl.Internal.ExFactory.ArgumentNullOrEmpty(nameof(val), typeof(string));
            }

            return Exec("get " + val);
        }

        public IEnumerable<string> Info()
        {
            return Exec("info");
        }

        /// <summary>
        /// All three public commands pass through here, so every command text is "oem backdoor "
        /// plus cmd.
        /// </summary>
        private IEnumerable<string> Exec(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
            {
                throw AndroidCtrl.Internal.ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
            }

            return _fastboot.Execute("oem backdoor " + cmd, 0);
        }
    }
}
