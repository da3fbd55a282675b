/*
 * Handler signature for a framebuffer pause notification, which carries no data.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Screen
{
    public delegate void FramebufferPausedEventHandler(object sender, System.EventArgs e);
}
