using AndroidCtrl.Internal;
using System;

namespace AndroidCtrl.ADB.Device.Screen
{
    /// <summary>
    /// Represents a structure of informations that a framebuffer contains.
    /// </summary>
    public class FramebufferInfo : IFramebufferInfo, IEquatable<IFramebufferInfo>, IEquatable<FramebufferInfo>
    {
        /// <summary>
        /// Initialize a new instance of <see cref="FramebufferInfo"/> class.
        /// </summary>
        /// <param name="header">The header informations of a framebuffer.</param>
        /// <exception cref="ArgumentException">If the provided value doesn't match to 52 or 56 length of <see cref="byte"/>.</exception>
        /// <exception cref="ArgumentNullException">If the provided value is <see langword="null"/>.</exception>
        public FramebufferInfo(ReadOnlySpan<byte> header)
        {
            if (header.Length == 0)
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(header), typeof(ReadOnlySpan<byte>));
            }

            switch (header.Length)
            {
                case 52 or 56:

                    #region Parse header

                    int index = 0;
                    Version = header.GetUInt32LE(index);
                    Bpp = header.GetUInt32LE(index += 4);
                    ColorSpace = Version == 2 ? header.GetUInt32LE(index += 4) switch
                    {
                        1 => ColorSpace.sRGB,
                        2 => ColorSpace.DCIP3D65,
                        _ => ColorSpace.None,
                    } : ColorSpace.None;
                    Size = header.GetUInt32LE(index += 4);
                    Width = header.GetUInt32LE(index += 4);
                    Height = header.GetUInt32LE(index += 4);

                    if (Width * Height * (Bpp / 8) != Size)
                    {
                        throw ExFactory.Format("The header informations are invalid. (Width * Height * (Bpp / 8) != Size)");
                    }

                    // Bitfields
                    uint[] bitfields = new uint[]
                    {
                        header.GetUInt32LE(index += 4),
                        header.GetUInt32LE(index += 4),
                        header.GetUInt32LE(index += 4),
                        header.GetUInt32LE(index += 4),
                        header.GetUInt32LE(index += 4),
                        header.GetUInt32LE(index += 4),
                        header.GetUInt32LE(index += 4),
                        header.GetUInt32LE(index += 4)
                    };

                    #endregion

                    #region Check colorformat

                    if (Bpp == 16 && bitfields[6] == 0 && bitfields[0] == 11 && bitfields[4] == 5 && bitfields[2] == 0)
                    {
                        ColorFormat = ColorFormat.BGR565;
                        return;
                    }

                    if (Bpp == 24 && bitfields[6] == 24 && bitfields[0] == 0 && bitfields[4] == 8 && bitfields[2] == 16)
                    {
                        ColorFormat = ColorFormat.RGB888;
                        return;
                    }

                    if (Bpp == 32 && bitfields[6] == 24)
                    {
                        if (bitfields[7] == 0 && bitfields[0] == 0 && bitfields[4] == 8 && bitfields[2] == 16)
                        {
                            ColorFormat = ColorFormat.RGBX8888;
                            return;
                        }
                        if (bitfields[7] == 8 && bitfields[0] == 0 && bitfields[4] == 8 && bitfields[2] == 16)
                        {
                            ColorFormat = ColorFormat.RGBA8888;
                            return;
                        }
                        if (bitfields[7] == 8 && bitfields[0] == 16 && bitfields[4] == 8 && bitfields[2] == 0)
                        {
                            ColorFormat = ColorFormat.BGRA8888;
                        }
                    }

                    #endregion

                    return;
                default:
                    throw ExFactory.Format("The provided byte[] doesn't match to 52 or 56 byte in length.");
            }
        }

        /// <summary>
        /// Initialize a new instance of <see cref="FramebufferInfo"/> class.
        /// </summary>
        /// <param name="width">The width of a framebuffer.</param>
        /// <param name="height">The height of a framebuffer.</param>
        /// <param name="bpp">The bits per pixel of a framebuffer.</param>
        /// <exception cref="ArgumentOutOfRangeException">If the provided width or height is zero or bpp is lower than 16.</exception>
        public FramebufferInfo(uint width, uint height, uint bpp)
        {
            if (width == 0)
            {
                throw ExFactory.ArgumentOutOfRange(nameof(width), "The provided value is zero.");
            }
            if (height == 0)
            {
                throw ExFactory.ArgumentOutOfRange(nameof(height), "The provided value is zero.");
            }

            Version = 0;
            Bpp = bpp;
            Width = width;
            Height = height;
            ColorSpace = ColorSpace.sRGB;
            ColorFormat = bpp switch
            {
                16 => ColorFormat.BGR565,
                24 => ColorFormat.RGB888,
                32 => ColorFormat.RGBX8888,
                _ => throw ExFactory.ArgumentOutOfRange(nameof(bpp), bpp, "16, 24 or 32"),
            };

            Size = Width * Height * (Bpp / 8);
        }

        /// <inheritdoc/>
        public uint Version
        {
            get;
        }

        /// <inheritdoc/>
        public uint Bpp
        {
            get;
        }

        /// <inheritdoc/>
        public ColorSpace ColorSpace
        {
            get;
        }

        /// <inheritdoc/>
        public ColorFormat ColorFormat
        {
            get;
        }

        /// <inheritdoc/>
        public uint Size
        {
            get;
        }

        /// <inheritdoc/>
        public uint Width
        {
            get;
        }

        /// <inheritdoc/>
        public uint Height
        {
            get;
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The instance to compare.</param>
        /// <returns>
        ///   <see langword="true"/> if the specified object is equal to this instance; otherwise, <see langword="false"/>.
        /// </returns>
        public bool Equals(FramebufferInfo? obj)
        {
            if (obj is null)
            {
                return false;
            }

            return Version == obj.Version &&
                   Bpp == obj.Bpp &&
                   ColorSpace == obj.ColorSpace &&
                   ColorFormat == obj.ColorFormat &&
                   Size == obj.Size &&
                   Width == obj.Width &&
                   Height == obj.Height;
        }

        /// <inheritdoc/>
        public bool Equals(IFramebufferInfo? obj)
        {
            return Equals(obj as FramebufferInfo);
        }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            return Equals(obj as FramebufferInfo);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return unchecked((((((((3414 * 506) + Version.GetHashCode()) * 506 +
                   Bpp.GetHashCode()) * 506 +
                   ColorSpace.GetHashCode()) * 506 +
                   ColorFormat.GetHashCode()) * 506 +
                   Size.GetHashCode()) * 506 +
                   Width.GetHashCode()) * 506 +
                   Height.GetHashCode());
        }

        /// <summary>
        /// Compares left instance with right instance.
        /// </summary>
        /// <param name="left">The left instance that is going to compare.</param>
        /// <param name="right">The right instance that is going to compare.</param>
        /// <returns><see langword="true"/> if the parameters are equal to each other; otherwise, <see langword="false"/>.</returns>
        public static bool operator ==(FramebufferInfo? left, FramebufferInfo? right)
        {
            return left is not null ? left.Equals(right) : right is null;
        }

        /// <summary>
        /// Compares left instance with right instance.
        /// </summary>
        /// <param name="left">The left instance that is going to compare.</param>
        /// <param name="right">The right instance that is going to compare.</param>
        /// <returns><see langword="true"/> if the parameters are not equal to each other; otherwise, <see langword="false"/>.</returns>
        public static bool operator !=(FramebufferInfo? left, FramebufferInfo? right)
        {
            return !(left == right);
        }
    }
}
