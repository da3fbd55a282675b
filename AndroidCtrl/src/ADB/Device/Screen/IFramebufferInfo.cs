using System;

namespace AndroidCtrl.ADB.Device.Screen
{
    /// <summary>
    /// Frame buffer metadata.
    /// </summary>
    public interface IFramebufferInfo : IScreenDimension, IEquatable<IFramebufferInfo>
    {
        #region Properties
        /// <summary>
        /// Gets the version of the <see cref="IFramebufferInfo"/>.
        /// <list type="">
        ///   <listheader>
        ///     <description>value</description>
        ///     <description>meaning</description>
        ///   </listheader>
        ///   <item>
        ///     <description>1</description>
        ///     <description>Frame buffer info version 1</description>
        ///   </item>
        /// </list>
        /// </summary>
        uint Version
        {
            get;
        }

        /// <summary>
        /// Gets the number of bits per pixel of the <see cref="IFramebufferInfo"/>.
        /// </summary>
        /// <remarks>
        /// Known values for LG P705G:
        /// 
        /// 720 x 1184 x 16bpp
        /// 720 x 1232 x 16bpp
        /// 4x2142839264
        /// 4x2142840056
        /// </remarks>
        uint Bpp
        {
            get;
        }

        /// <summary>
        /// Gets the colorspace of the <see cref="IFramebufferInfo"/>.
        /// <list type="table">
        ///   <listheader>
        ///     <description>value</description>
        ///     <description>meaning</description>
        ///   </listheader>
        ///   <item>
        ///     <description>COLORSPACE_UNKNOWN</description>
        ///     <description>Unknown</description>
        ///   </item>
        ///   <item>
        ///     <description>COLORSPACE_sRGB</description>
        ///     <description>sRGB</description>
        ///   </item>
        ///   <item>
        ///     <description>COLORSPACE_DISPLAY_P3</description>
        ///     <description>Display P3 (used in Huawei P20 Pro and Samsung Galaxy S9)</description>
        ///   </item>
        /// </list>
        /// </summary>
        ColorSpace ColorSpace
        {
            get;
        }

        /// <summary>
        /// Gets the colorformat of the <see cref="IFramebufferInfo"/>.
        /// <list type="table">
        ///   <listheader>
        ///     <description>value</description>
        ///     <description>meaning</description>
        ///   </listheader>
        ///   <item>
        ///     <description>FORMAT_RGBA_8888</description>
        ///     <description>RGBA_8888 (32bit)</description>
        ///   </item>
        ///   <item>
        ///     <description>FORMAT_RGBX_8888</description>
        ///     <description>RGBX_8888 (32bit)</description>
        ///   </item>
        ///   <item>
        ///     <description>FORMAT_RGB_888</description>
        ///     <description>RGB_888 (24bit)</description>
        ///   </item>
        ///   <item>
        ///     <description>FORMAT_BGR_565</description>
        ///     <description>BGR_565 (16bit)</description>
        ///   </item>
        ///   <item>
        ///     <description>FORMAT_BGRA_8888</description>
        ///     <description>BGRA_8888 (32bit)</description>
        ///   </item>
        /// </list>
        /// </summary>
        ColorFormat ColorFormat
        {
            get;
        }

        /// <summary>
        /// Gets the size of the <see cref="IFramebufferInfo"/>.
        /// </summary>
        uint Size
        {
            get;
        }
        #endregion
    }
}
