using System;

namespace Evtetix.Cvb.GevServer
{

    /// <summary>
    /// Describes the format and size of an image buffer.
    /// </summary>
    public class ImageBufferDescription
    {
        #region --- Fields ---

        #region Hide non-browsable fields in debugger

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] private GevServerLib.ImageDataBlock _data;

        #endregion Hide non-browsable fields in debugger

        #endregion --- Fields ---

        #region --- Lifecycle ---

        /// <summary>
        /// Initializes a new instance of <c>ImageBufferDescription</c>.
        /// </summary>
        /// <param name="size">The size of the image.</param>
        /// <param name="colorModel">The color model of the image.</param>
        /// <param name="dataType">The data type of the image.</param>
        public ImageBufferDescription(Size2D size, ColorModel colorModel, DataType dataType)
            : this(size, PfncFormatValue.From(colorModel, dataType))
        { }

        /// <summary>
        /// Initializes a new instance of <c>ImageBufferDescription</c>.
        /// </summary>
        /// <param name="size">The size of the image.</param>
        /// <param name="pixelFormat">The pixelFormat for the image.</param>
        public ImageBufferDescription(Size2D size, PfncFormat pixelFormat)
        {
            if (size.Width < 1)
                throw new ArgumentOutOfRangeException("size", "Width must be larger or equal to 1");
            if (size.Height < 1)
                throw new ArgumentOutOfRangeException("size", "Height must be larger or equal to 1");
            if (pixelFormat == 0)
                throw new ArgumentException(string.Format("Must not be {0}", PfncFormat.InvalidPixelFormat), "pixelFormat");

            // Offsets and padding start at zero; only the payload type, pixel format and size are
            // set here.
            _data = new GevServerLib.ImageDataBlock()
            {
                PayloadType = GevServerLib.PayloadType.Image,
                PixelFormat = (UInt32)pixelFormat,
                Width = (UInt32)size.Width,
                Height = (UInt32)size.Height,
            };
        }

        #endregion --- Lifecycle ---

        internal GevServerLib.ImageDataBlock ImageDataBlock { get { return _data; } }

        /// <summary>
        /// Gets or sets the pixel format of the image.
        /// </summary>
        /// <exception cref="ArgumentException">Value was <see cref="PfncFormat.InvalidPixelFormat"/>.</exception>
        public PfncFormat PixelFormat
        {
            get { return (PfncFormat)_data.PixelFormat; }
            set
            {
                // Zero is the unknown pixel format and is refused, as in the constructor.
                if (value == 0)
                    throw new ArgumentException(string.Format("Must not be {0}", PfncFormat.InvalidPixelFormat), "PixelFormat");
                _data.PixelFormat = (UInt32)value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the image.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="Size"/>'s width and/or height was less than one.
        /// </exception>
        public Size2D Size
        {
            // The native width and height are unsigned; the setters keep them at or above 1, so
            // casting back to Int32 stays positive.
            get { return new Size2D((Int32)_data.Width, (Int32)_data.Height); }
            set
            {
                if (value.Width < 1)
                    throw new ArgumentOutOfRangeException("Size", "Width must be larger or equal to 1");
                if (value.Height < 1)
                    throw new ArgumentOutOfRangeException("Size", "Height must be larger or equal to 1");

                _data.Width = (UInt32)value.Width;
                _data.Height = (UInt32)value.Height;
            }
        }

        /// <summary>
        /// Gets or sets the offsets of the image.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="Offset"/>'s X and/or Y was less than zero.
        /// </exception>
        public Point2D Offset
        {
            get { return new Point2D((Int32)_data.XOffset, (Int32)_data.YOffset); }
            set
            {
                if (value.X < 0)
                    throw new ArgumentOutOfRangeException("Offset", "X must be larger or equal to 0");
                if (value.Y < 0)
                    throw new ArgumentOutOfRangeException("Offset", "Y must be larger or equal to 0");

                // Values are checked to be non-negative before the cast to unsigned, so no
                // negative number wraps into a huge offset.
                _data.XOffset = (UInt32)value.X;
                _data.YOffset = (UInt32)value.Y;
            }
        }

        /// <summary>
        /// Gets or sets the number of extra bytes after the image line.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="LinePadding"/>' was less than zero.
        /// </exception>
        public Int32 LinePadding
        {
            get { return (Int32)_data.XPadding; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("LinePadding", "LinePadding must be larger or equal to 0");

                _data.XPadding = (UInt32)value;
            }
        }
    }
}
