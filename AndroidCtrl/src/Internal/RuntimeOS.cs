using System.ComponentModel;

namespace AndroidCtrl.Internal
{
    /// <summary>The operating system detected by <see cref="PlatformDetector"/>; the description is its SDK repository name (host-os).</summary>
    public enum RuntimeOS
    {
        Unknown,

        [Description("windows")]
        Windows,

        [Description("linux")]
        Linux,

        [Description("macosx")]
        MacOSX
    }
}
