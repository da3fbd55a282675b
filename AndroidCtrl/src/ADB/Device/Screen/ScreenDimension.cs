namespace AndroidCtrl.ADB.Device.Screen
{
    /// <summary>
    /// Represents the screen diemension container.
    /// </summary>
    public class ScreenDimension : IScreenDimension
    {
        /// <summary>
        /// Initialize a new isntance of <see cref="ScreenDimension"/> class.
        /// </summary>
        /// <param name="width">The width of the screen.</param>
        /// <param name="height">The height of the screen.</param>
        public ScreenDimension(uint width, uint height)
        {
            Width = width;
            Height = height;
        }

        ///<inheritdoc/>
        public uint Width
        {
            get;
        }

        ///<inheritdoc/>
        public uint Height
        {
            get;
        }
    }
}
