namespace AndroidCtrl.Fastboot
{
    /// <summary>
    /// Groups the <c>fastboot oem ...</c> commands of a <see cref="FastbootClient"/>.
    /// </summary>
    public sealed class OEM
    {
        private readonly FastbootClient _fastboot;
        private Backdoor? _backdoor;
        private readonly object syncBackdoor = new object();

        internal OEM(FastbootClient fastboot)
        {
            _fastboot = fastboot;
        }

        /// <summary>
        /// Gets the <c>oem backdoor</c> commands.
        /// </summary>
        public Backdoor Backdoor
        {
            get
            {
                lock (syncBackdoor) { return _backdoor ??= new Backdoor(_fastboot); }
            }
        }
    }
}
