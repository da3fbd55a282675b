namespace AndroidCtrl.ADB.Device.Screen
{
    public interface IScreenDimension
    {
        #region Properties
        /// <summary>
        /// Gets the number of pixels in horizontal.
        /// </summary>
        uint Width
        {
            get;
        }

        /// <summary>
        /// Gets the number of pixels in vertical.
        /// </summary>
        uint Height
        {
            get;
        }
        #endregion
    }
}
