namespace AndroidCtrl.ADB.Device.IO
{
    /// <summary>
    /// How <see cref="UPath"/> quotes a device path for the shell.
    /// </summary>
    public enum QuoteMode
    {
        /// <summary>The path is not quoted.</summary>
        None,

        /// <summary>The path is put in double quotes when it holds a space or another character the shell would read.</summary>
        Double,

        /// <summary>The path is always put in double quotes.</summary>
        QuoteAlways
    }
}
