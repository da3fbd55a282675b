using System;
using System.ComponentModel;

namespace AndroidCtrl.ADB.Device.Screen
{
    /// <summary>
    /// Represents a graphical framebuffer. This class allows you to retrieve the raw framebuffer 
    /// from an Android device.
    /// </summary>
    /// <remarks>
    /// This code is based on
    /// http://forum.xda-developers.com/showthread.php?t=2380823 and
    /// http://forum.xda-developers.com/attachment.php?attachmentid=2141319&d=1375200494
    /// </remarks>
    public interface IFramebuffer : INotifyPropertyChanged, IDisposable
    {
        #region Properties
        IFramebufferInfo BufferInfo
        {
            get;
        }

        string ID
        {
            get;
        }

        /// <summary>
        /// Gets the number of frames rendered in the previous second.
        /// </summary>
        int FPS
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the
        /// <see cref="IFramebuffer"/> is currently running and receiving
        /// updated from the device.
        /// </summary>
        bool IsAlive
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the
        /// <see cref="IFramebuffer"/> is paused.
        /// </summary>
        bool IsPaused
        {
            get;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copy the pixel buffer to a user allocation
        /// </summary>
        void CopyPixelBuffer(Span<byte> pixelBuffer, bool xGxSwap);

        /// <summary>
        /// Pauses the framebuffer thread, allowing you to inspect the
        /// framebuffer while the device changes the current framebuffer.
        /// </summary>
        void Pause();

        /// <summary>
        /// Starts the framebuffer and receives updates from the device
        /// until <see cref="Close"/> or <see cref="Dispose"/> is called.
        /// </summary>
        bool Start();

        /// <summary>
        /// Closes the framebuffer, if it is running, or resumes the framebuffer,
        /// if it is paused.
        /// </summary>
        void Close();
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the framebuffer has been paused.
        /// </summary>
        event FramebufferPausedEventHandler Paused;

        /// <summary>
        /// Occurs when the framebuffer has been resumed.
        /// </summary>
        event FramebufferResumedEventHandler Resumed;

        /// <summary>
        /// Occurs when the framebuffer has been started.
        /// </summary>
        event FramebufferStartedEventHandler Started;

        /// <summary>
        /// Occurs when the framebuffer has been stopped.
        /// </summary>
        event FramebufferStoppedEventHandler Stopped;

        /// <summary>
        /// Occurs when a new framebuffer has been captured.
        /// </summary>
        event FramebufferUpdatedEventHandler Updated;
        #endregion
    }
}
