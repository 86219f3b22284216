/*
 * Presents an Image to WPF as a BitmapSource, so WPF image consumers can draw it. Properties may
 * be set only between BeginInit and EndInit. EndInit picks the WPF pixel format and decides
 * whether pixels can be copied straight from the image or must first be converted through a 24-bit
 * GDI+ bitmap. It can also build a downscaled mapped image. The CopyPixels overloads pass through
 * argument checks into CopyPixelsCore, which wraps the target memory as an image and copies the
 * requested rectangle into it. The clone and freeze overrides carry this derived state across, and
 * Dispose releases the mapped image and the cached bitmap.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Evtetix.Cvb.Extensions;
using DBitmap = System.Drawing.Bitmap;
using DImaging = System.Drawing.Imaging;
using WpfBitmapSource = System.Windows.Media.Imaging.BitmapSource;

namespace Evtetix.Cvb.Wpf.Imaging
{
    using Rectangle = System.Drawing.Rectangle;

    public sealed class BitmapSource : WpfBitmapSource, IDisposable, ISupportInitialize
    {
        /// <summary>
        /// These are registered in the static constructor. All four share OnPropertyChanged, which
        /// rejects changes made outside initialization.
        /// </summary>
        public static readonly DependencyProperty HighBitScaleModeProperty;
        public static readonly DependencyProperty MaxDecodePixelHeightProperty;
        public static readonly DependencyProperty MaxDecodePixelWidthProperty;
        public static readonly DependencyProperty SourceProperty;


        static BitmapSource()
        {
            HighBitScaleModeProperty = DependencyProperty.Register(
                "HighBitScaleMode", typeof(HighBitScaleMode), typeof(BitmapSource), new PropertyMetadata(HighBitScaleMode.Default, OnPropertyChanged));

            MaxDecodePixelHeightProperty = DependencyProperty.Register(
                "MaxDecodePixelHeight", typeof(int), typeof(BitmapSource), new PropertyMetadata(0, OnPropertyChanged));

            MaxDecodePixelWidthProperty = DependencyProperty.Register(
                "MaxDecodePixelWidth", typeof(int), typeof(BitmapSource), new PropertyMetadata(0, OnPropertyChanged));

            SourceProperty = DependencyProperty.Register(
                "Source", typeof(Image), typeof(BitmapSource), new PropertyMetadata(null, OnPropertyChanged));
        }


        private System.Windows.Media.PixelFormat _format = PixelFormats.Default;
        /// <summary>
        /// This is null before BeginInit, true between BeginInit and EndInit, and false afterwards.
        /// BeginInit accepts only the null state, so an instance is initialized at most once.
        /// </summary>
        private bool? _doInit;
        /// <summary>
        /// True when pixels are produced through the cached 24-bit bitmap rather than copied
        /// directly from the image.
        /// </summary>
        private bool _useToBitmap;
        /// <summary>
        /// A resized copy of Source, built in EndInit when a decode limit applies. A null value
        /// means Source is used as it is.
        /// </summary>
        private Image _mappedImage;
        /// <summary>
        /// Holds the top row of the last bitmap-path copy. Starting at Int32.MaxValue makes the
        /// first copy always build the cache.
        /// </summary>
        private int _lastBitmapLine = Int32.MaxValue;
        /// <summary>
        /// Owned by this instance. It is replaced by RecacheBitmap and disposed in Dispose.
        /// </summary>
        private DBitmap _cachedBitmap;


        /// <summary>
        /// Leaves the instance uninitialized. Property assignments must be wrapped in
        /// BeginInit/EndInit, or OnPropertyChanged throws.
        /// </summary>
        public BitmapSource()
        {
        }


        /// <summary>
        /// A decode limit of zero leaves that side unconstrained. Both zero means no mapped image
        /// is built.
        /// </summary>
        public BitmapSource(Image source, int maxDecodePixelWidth = 0, int maxDecodePixelHeight = 0, HighBitScaleMode highBitScaleMode = HighBitScaleMode.Default)
        {
            BeginInit();
            Source = source;
            MaxDecodePixelWidth = maxDecodePixelWidth;
            MaxDecodePixelHeight = maxDecodePixelHeight;
            HighBitScaleMode = highBitScaleMode;
            EndInit();
        }


        public void BeginInit()
        {
            if (_doInit.HasValue)
            {
                throw new InvalidOperationException("Initialization may only be done once");
            }

            // WritePreamble throws if this Freezable is frozen or is used from a thread other than
            // its own.
            WritePreamble();
            _doInit = true;
        }



        public void EndInit()
        {
            if (!_doInit.HasValue || !_doInit.Value)
            {
                throw new InvalidOperationException("No initialization in progress");
            }

            WritePreamble();

            // A null Source leaves Format at Default, which later makes CopyPixelsCore refuse to
            // copy.
            var img = Source;
            if (img == null)
            {
                _format = PixelFormats.Default;
                _useToBitmap = false;
            }
            else if (UseImageToBitmap(img))
            {
                _format = PixelFormats.Bgr24;
                _useToBitmap = true;
            }
            else
            {
                _format = GetPixelFormatFromImage(img);
                _useToBitmap = false;
            }

            // Runs after the properties are final, so the mapped image reflects the decode limits
            // set during initialization.
            _mappedImage = CreateMappedImageIfNecessary();

            _doInit = false;
            // Notifies WPF listeners that this bitmap changed.
            WritePostscript();
        }



        /// <summary>
        /// Each limit is clamped to the source size, so a limit larger than the image never
        /// upscales. For example, a 640x480 source with MaxDecodePixelWidth 320 and height 0 gives
        /// w=320, h=0, ratio 1.333, and maps to 320x240. When both limits are set, the result is
        /// exactly w by h, without keeping the aspect ratio.
        /// </summary>
        private Image CreateMappedImageIfNecessary()
        {
            if (Source == null)
            {
                return null;
            }

            var w = Math.Min(MaxDecodePixelWidth, Source.Width);
            var h = Math.Min(MaxDecodePixelHeight, Source.Height);

            if (w == 0 && h == 0)
            {
                return null;
            }

            var ratio = ((double)Source.Width) / Source.Height;

            if (h == 0)
            {
                return Source.Map(new Size2D(w, (int)Math.Round((w / ratio))));
            }

            if (w == 0)
            {
                return Source.Map(new Size2D((int)Math.Round((h * ratio)), h));
            }

            return Source.Map(new Size2D(w, h));
        }



        /// <summary>
        /// Any property change outside BeginInit/EndInit throws. This keeps Format and the mapped
        /// image, which EndInit computes, consistent with the property values.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BitmapSource bs && (!bs._doInit.HasValue || !bs._doInit.Value))
            {
                throw new InvalidOperationException("Not in initialization mode");
            }
        }


        /// <summary>
        /// From the finalizer, only the handle-release part of Dispose runs.
        /// </summary>
        ~BitmapSource()
        {
            Dispose(false);
        }


        public HighBitScaleMode HighBitScaleMode
        {
            get
            {
                return (HighBitScaleMode)GetValue(HighBitScaleModeProperty);
            }
            set
            {
                SetValue(HighBitScaleModeProperty, value);
            }
        }


        public int MaxDecodePixelHeight
        {
            get
            {
                return (int)GetValue(MaxDecodePixelHeightProperty);
            }
            set
            {
                SetValue(MaxDecodePixelHeightProperty, value);
            }
        }


        public int MaxDecodePixelWidth
        {
            get
            {
                return (int)GetValue(MaxDecodePixelWidthProperty);
            }
            set
            {
                SetValue(MaxDecodePixelWidthProperty, value);
            }
        }


        public Image Source
        {
            get
            {
                return (Image)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Looks up a non-public instance field named _wicSource on the runtime type. If it holds a
        /// valid SafeHandle, that handle is disposed and the field is set to null. Any exception in
        /// this step is swallowed, so the managed cleanup below still runs.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                var sourceField = GetType().GetField("_wicSource", BindingFlags.Instance | BindingFlags.NonPublic);
                SafeHandle safeHandle = sourceField.GetValue(this) as SafeHandle;
                if (safeHandle != null && !safeHandle.IsInvalid)
                {
                    safeHandle.Dispose();
                    sourceField.SetValue(this, null);
                }
            }
            catch (Exception)
            {
            }

            // Managed images are disposed only on an explicit Dispose call, never from the
            // finalizer.
            if (disposing)
            {
                _mappedImage?.Dispose();
                _cachedBitmap?.Dispose();
            }
        }


        protected override Freezable CreateInstanceCore()
        {
            return new BitmapSource();
        }


        /// <summary>
        /// In all four copy overrides, _doInit is set to true before the base call so that the
        /// property values the base copies do not trip OnPropertyChanged. CopyCore then takes over
        /// the original's initialization state.
        /// </summary>
        protected override void CloneCore(Freezable source)
        {
            _doInit = true;
            base.CloneCore(source);
            var original = (BitmapSource)source;
            CopyCore(original, false, false);
        }


        protected override void CloneCurrentValueCore(Freezable source)
        {
            _doInit = true;
            base.CloneCurrentValueCore(source);
            var original = (BitmapSource)source;
            CopyCore(original, true, false);
        }


        protected override void GetAsFrozenCore(Freezable source)
        {
            _doInit = true;
            base.GetAsFrozenCore(source);
            var original = (BitmapSource)source;
            CopyCore(original, false, true);
        }


        protected override void GetCurrentValueAsFrozenCore(Freezable source)
        {
            _doInit = true;
            base.GetCurrentValueAsFrozenCore(source);
            var original = (BitmapSource)source;
            CopyCore(original, true, true);
        }


        /// <summary>
        /// Carries over what EndInit derived. The mapped image is cloned so each instance holds its
        /// own. The cached bitmap and last-line marker are not copied; they keep their initial
        /// values, so the first bitmap-path copy rebuilds the cache.
        /// </summary>
        private void CopyCore(BitmapSource original, bool useCurrentValue, bool willBeFrozen)
        {
            _useToBitmap = original._useToBitmap;
            _format = original._format;

            if (original._mappedImage != null)
            {
                _mappedImage = original._mappedImage.Clone();
            }
            else
            {
                _mappedImage = null;
            }

            _doInit = original._doInit;
        }


        /// <summary>
        /// Pixel size and copies come from the mapped image when one exists, and from Source
        /// otherwise.
        /// </summary>
        private Image EffectiveSource
        {
            get
            {
                return _mappedImage ?? Source;
            }
        }


        public override System.Windows.Media.PixelFormat Format
        {
            get
            {
                return _format;
            }
        }


        public override int PixelWidth
        {
            get
            {
                var img = EffectiveSource;
                return img == null ? 0 :  img.Width;
            }
        }

        public override int PixelHeight
        {
            get
            {
                var img = EffectiveSource;
                return img == null ? 0 :  img.Height;
            }
        }

        /// <summary>
        /// A fixed 96 DPI makes WPF lay the bitmap out at one device-independent unit per pixel.
        /// </summary>
        public override double DpiX
        {
            get
            {
                return 96;
            }
        }

        public override double DpiY
        {
            get
            {
                return 96;
            }
        }

        /// <summary>
        /// No palette is supplied; the Gray8 and Bgr24 formats this class reports do not use one.
        /// </summary>
        public override BitmapPalette Palette
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Direct copying is chosen only for one or three planes of identical, unsigned integer
        /// type with at most 8 bits per pixel and no overlay mask. A 16-bit mono image, a signed
        /// type, or a 4-plane image all take the ToBitmap path.
        /// </summary>
        private static bool UseImageToBitmap(Image image)
        {
            switch (image.Planes.Count)
            {
                case 1:
                case 3:
                    if (image.HasOverlayMask || !image.Planes.DataTypesIdentical)
                        return true;

                    var dt = image.Planes[0].DataType;
                    return dt.BitsPerPixel > 8 || !dt.IsUnsignedInteger;
            }
            return true;
        }


        /// <summary>
        /// Reached only when UseImageToBitmap returned false, so the plane count here is 1 (Gray8)
        /// or 3 (Bgr24).
        /// </summary>
        private static System.Windows.Media.PixelFormat GetPixelFormatFromImage(Image image)
        {
            if (image.Planes.Count == 1)
            {
                return PixelFormats.Gray8;
            }

            return PixelFormats.Bgr24;
        }


        /// <summary>
        /// The full rectangle uses PixelWidth and PixelHeight, which is the mapped size when a
        /// decode limit applies.
        /// </summary>
        public override void CopyPixels(Array pixels, int stride, int offset)
        {
            var sourceRect = new Int32Rect(0, 0, PixelWidth, PixelHeight);
            CopyPixels(sourceRect, pixels, stride, offset);
        }


        /// <summary>
        /// Here, offset counts array elements, not bytes. For example, an int[100] with offset 10
        /// gives elementSize 4 and bufferOffset 40, leaving 360 of the 400 bytes for the copy.
        /// </summary>
        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            int elementSize;
            int sourceBufferSize;
            Type elementType;
            ValidateArrayAndGetInfo(pixels, out elementSize, out sourceBufferSize, out elementType);

            // Only value-type elements have a fixed byte layout that the pinned pointer can be
            // written through.
            if (elementType == null || !elementType.IsValueType)
            {
                throw new ArgumentException("pixels");
            }

            int bufferOffset = checked(offset * elementSize);
            if (bufferOffset >= sourceBufferSize)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            // The array is pinned so the GC cannot move it while its raw address is in use. The
            // finally block unpins it even if the copy throws.
            var gch = GCHandle.Alloc(pixels, GCHandleType.Pinned);

            try
            {
                IntPtr bufferPointer = gch.AddrOfPinnedObject();
                bufferPointer = new IntPtr(checked((long)bufferPointer + bufferOffset));
                sourceBufferSize = checked(sourceBufferSize - bufferOffset);

                CopyPixels(sourceRect, bufferPointer, sourceBufferSize, stride);
            }
            finally
            {
                gch.Free();
            }
        }


        /// <summary>
        /// Checks the rectangle, stride and buffer size against the reported Format before any
        /// pixels are written.
        /// </summary>
        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
            // An empty rectangle is widened to the full image width and height.
            if (sourceRect.IsEmpty)
            {
                sourceRect.Width = PixelWidth;
                sourceRect.Height = PixelHeight;
            }

            if (sourceRect.X < 0 || sourceRect.Width < 0 || (sourceRect.X + sourceRect.Width) > PixelWidth ||
                sourceRect.Y < 0 || sourceRect.Height < 0 || (sourceRect.Y + sourceRect.Height) > PixelHeight)
            {
                throw new ArgumentOutOfRangeException("sourceRect");
            }

            if (buffer == IntPtr.Zero)
            {
                throw new ArgumentNullException("buffer");
            }

            // This is the number of bytes one row of the rectangle needs, rounded up to whole
            // bytes. A 10-pixel-wide Bgr24 rectangle needs (240+7)/8 = 30 bytes, and a Gray8 one
            // needs 10.
            var numBytes = checked((uint)(sourceRect.Width * Format.BitsPerPixel + 7) / 8u);

            if (stride < numBytes)
            {
                throw new ArgumentOutOfRangeException("stride");
            }

            // The last row needs only its pixel bytes, not a full stride. Four rows with stride 32
            // and 30 bytes per row need 3*32+30 = 126 bytes.
            var minSharedBufferSize = checked((uint)((sourceRect.Height - 1) * stride + numBytes));

            if (bufferSize < minSharedBufferSize)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }

            CopyPixelsCore(sourceRect, buffer, bufferSize, stride);
        }


        private void RecacheBitmap()
        {
            var source = EffectiveSource;
            var bmp = source.ToBitmap(
                0, 0, DImaging.PixelFormat.Format24bppRgb, source.Bounds, new PlaneConfiguration(source), 1, 0, HighBitScaleMode);
            _cachedBitmap?.Dispose();
            _cachedBitmap = bmp;
        }


        /// <summary>
        /// Throws if EndInit saw no Source. On the bitmap path, the conversion is redone whenever a
        /// copy starts at or above the previous copy's top row. Strips requested at Y=0, 16, 32
        /// convert once, at Y=0. A later request at Y=0 counts as a new pass and converts again.
        /// </summary>
        private void CopyPixelsCore(Int32Rect sourceRect, IntPtr buffer, long bufferSize, int stride)
        {
            if (_format == PixelFormats.Default)
            {
                throw new InvalidOperationException("No valid image is set.");
            }

            if (_useToBitmap)
            {
                if (_cachedBitmap == null || sourceRect.Y <= _lastBitmapLine)
                {
                    RecacheBitmap();
                }

                _lastBitmapLine = sourceRect.Y;
                CopyBitmapPixels(_cachedBitmap, sourceRect, buffer, bufferSize, stride);
            }
            else
            {
                CopyCvbImagePixels(EffectiveSource, sourceRect, buffer, bufferSize, stride);
            }
        }


        /// <summary>
        /// The destination origin: the selected rectangle is written to the top-left of the target
        /// memory.
        /// </summary>
        private static readonly Point2D NullPoint = new Point2D(0, 0);

        /// <summary>
        /// Wraps the target memory as an 8-bit image matching the reported format. It then copies
        /// the selected rectangle of the source into that wrapper.
        /// </summary>
        internal static void CopyCvbImagePixels(Image image, Int32Rect sourceRect, IntPtr buffer, long bufferSize, int stride)
        {
            Image dest = null;

            try
            {
                var planesCount = image.Planes.Count;
                if (planesCount == 1)
                {
                    // A single-plane 8-bit grey view over the caller's memory, using the caller's
                    // stride. It matches Gray8.
                    dest = WrappedImage.FromGreyPixels(buffer, bufferSize, sourceRect.Width, sourceRect.Height, PixelDataType.Int, 8, 1, stride);
                }
                else if (planesCount == 3)
                {
                    // A three-plane 8-bit view over the caller's memory in BGR order. It matches
                    // Bgr24.
                    dest = WrappedImage.FromBgrPixels(buffer, bufferSize, sourceRect.Width, sourceRect.Height, PixelDataType.Int, 8, 3, stride, 1);
                }

                var s = new Rect(new Point2D(sourceRect.X, sourceRect.Y), new Size2D(sourceRect.Width, sourceRect.Height));
                image.CopyTo(dest, s, NullPoint);
            }
            finally
            {
                // Releases the wrapper image after the copy, including when CopyTo throws.
                dest?.Dispose();
            }
        }


        /// <summary>
        /// Locks the whole bitmap read-only in its own pixel format and views the locked data as an
        /// image. It then delegates to CopyCvbImagePixels. The finally block unlocks the bitmap
        /// even if the copy fails.
        /// </summary>
        internal static void CopyBitmapPixels(DBitmap bitmap, Int32Rect sourceRect, IntPtr buffer, long bufferSize, int stride)
        {
            var bdata = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), DImaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

            try
            {
                using (var img = bdata.ToCvbWrappedImage())
                {
                    CopyCvbImagePixels(img, sourceRect, buffer, bufferSize, stride);
                }
            }
            finally
            {
                bitmap.UnlockBits(bdata);
            }
        }


        /// <summary>
        /// Accepts only non-empty one- or two-dimensional arrays. The element size and type are
        /// read from the first element, and the total byte size is the element count times that
        /// size. A 2x3 array of bytes gives 6 bytes.
        /// </summary>
        private void ValidateArrayAndGetInfo(Array pixels, out int elementSize, out int sourceBufferSize, out Type elementType)
        {
            if (pixels == null)
            {
                throw new ArgumentNullException("pixels");
            }

            if (pixels.Rank == 1)
            {
                if (pixels.GetLength(0) <= 0)
                {
                    throw new ArgumentException("pixels");
                }

                var firstElement = pixels.GetValue(0);
                elementSize = Marshal.SizeOf(firstElement);
                sourceBufferSize = checked(pixels.GetLength(0) * elementSize);
                elementType = firstElement.GetType();
            }
            else if (pixels.Rank == 2)
            {
                if (pixels.GetLength(0) <= 0 || pixels.GetLength(1) <= 0)
                {
                    throw new ArgumentException("pixels");
                }

                var firstElement = pixels.GetValue(0, 0);
                elementSize = Marshal.SizeOf(firstElement);
                sourceBufferSize = checked(pixels.GetLength(0) * pixels.GetLength(1) * elementSize);
                elementType = firstElement.GetType();
            }
            else
            {
                throw new ArgumentException("pixels");
            }
        }

        /// <summary>
        /// Pixels come from an in-memory image, so no download is ever reported as in progress.
        /// </summary>
        public override bool IsDownloading
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The download and decode events are stored in local delegate fields. They are raised only
        /// through RaiseDownloadCompleted and RaiseDecodeFailed.
        /// </summary>
        private EventHandler _downloadCompleted;
        public override event EventHandler DownloadCompleted
        {
            add
            {
                _downloadCompleted += value;
            }
            remove
            {
                _downloadCompleted -= value;
            }
        }

        protected void RaiseDownloadCompleted()
        {
            _downloadCompleted?.Invoke(this, EventArgs.Empty);
        }

        private EventHandler<ExceptionEventArgs> _decodeFailed;
        public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            add
            {
                _decodeFailed += value;
            }
            remove
            {
                _decodeFailed -= value;
            }
        }

        protected void RaiseDecodeFailed(ExceptionEventArgs e)
        {
            _decodeFailed?.Invoke(this, e);
        }
    }
}
