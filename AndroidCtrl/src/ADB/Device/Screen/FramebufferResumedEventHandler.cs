using System;
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Screen
{
    /// <summary>
    /// Represents the method that will handle the
    /// <see cref="IFramebuffer.Resumed"/> event of a
    /// <see cref="IFramebuffer"/> object.
    /// </summary>
    /// <param name="sender">
    /// The <see cref="IFramebuffer"/> that fired the event.
    /// </param>
    /// <param name="e">
    /// Empty events args.
    /// </param>
    public delegate void FramebufferResumedEventHandler(object sender, System.EventArgs e);
}
