using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using Evtetix.Cvb.Foundation.Properties;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Analyzes the properties of a grayscale image by calculatiing a histogram of the pixel values.
    /// </summary>
    public static class HistogramAnalyzer
    {
        #region Create overloads for single plane images
        /// <summary>
        /// Analyzes the properties of the specified image plane by calculatiing the histogram of the pixel values.
        /// </summary>
        /// <param name="plane">The image plane to analyze.</param>
        /// <returns>A new <see cref="Histogram"/> object.</returns>
        public static Histogram Create(ImagePlane plane)
        {
            return Create(plane, 1.0);
        }

        /// <summary>
        /// Analyzes the specified density of the specified image plane by calculating a histogram of the pixel values.
        /// </summary>
        /// <param name="plane">The image plane to analyze.</param>
        /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
        /// <returns>A new <see cref="Histogram"/> object.</returns>
        public static Histogram Create(ImagePlane plane, double density)
        {
            return Create(plane, plane.Parent.Bounds, density);
        }

        /// <summary>
        /// Analyzes the selected area of the specified image plane by calculating a histogram of the pixel values.
        /// </summary>
        /// <param name="plane">The image plane to analyze.</param>
        /// <param name="aoi">The part of the plane’s pixel values that is included when calculating the histogram.</param>
        /// <returns>A new <see cref="Histogram"/> object.</returns>
        public static Histogram Create(ImagePlane plane, Rect aoi)
        {
            return Create(plane, aoi, 1.0);
        }

        /// <summary>
        /// Analyzes the specified density of the selected area of the specified image plane by calculating a histogram of the pixel values.
        /// </summary>
        /// <param name="plane">The image plane to analyze.</param>
        /// <param name="aoi">The part of the plane’s pixel values that is included when calculating the histogram.</param>
        /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
        /// <returns>A new <see cref="Histogram"/> object.</returns>
        public static Histogram Create(ImagePlane plane, Rect aoi, double density)
        {
            // The plane is mapped to a single-plane image, so index 0 is its only histogram; the
            // mapped image is disposed after the histogram is built, which is safe since Histogram
            // copies all data.
            using (var image = plane.Map())
                return Create(image, aoi, density)[0];
        }

        /// <summary>
        /// Analyzes the selected area of the specified image plane by calculating a histogram of the pixel values.
        /// </summary>
        /// <param name="plane">The image plane to analyze.</param>
        /// <param name="aoi">The part of the plane’s pixel values that is included when calculating the histogram.</param>
        /// <returns>A new <see cref="Histogram"/> object.</returns>
        public static Histogram Create(ImagePlane plane, Area2D aoi)
        {
            return Create(plane, aoi, 1.0);
        }

        /// <summary>
        /// Analyzes the specified density of the selected area of the specified image plane by calculating a histogram of the pixel values.
        /// </summary>
        /// <param name="plane">The image plane to analyze.</param>
        /// <param name="aoi">The part of the plane’s pixel values that is included when calculating the histogram.</param>
        /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
        /// <returns>A new <see cref="Histogram"/> object.</returns>
        public static Histogram Create(ImagePlane plane, Area2D aoi, double density)
        {
            // Same mapping as the Rect overload; only the area type differs.
            using (var image = plane.Map())
                return Create(image, aoi, density)[0];
        }
        #endregion

        #region Create overloads for images with multiple planes
        /// <summary>
        /// Analyzes the properties of the specified image by calculatiing a histogram of the pixel values per channel.
        /// </summary>
        /// <param name="image">The image to analyze.</param>
        /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
        public static Histogram[] Create(Image image)
        {
            return Create(image, 1.0);
        }

        /// <summary>
        /// Analyzes the specified density of the properties of the specified image by calculatiing a histogram of the pixel values per channel.
        /// </summary>
        /// <param name="image">The image to analyze.</param>
        /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
        /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
        public static Histogram[] Create(Image image, double density)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            // Null is checked here because image.Bounds would otherwise throw
            // NullReferenceException first.
            return Create(image, image.Bounds, density);
        }

        /// <summary>
        /// Analyzes the selected area of the specified image by calculating a histogram of the pixel values per channel.
        /// </summary>
        /// <param name="image">The image to analyze.</param>
        /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
        /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
        public static Histogram[] Create(Image image, Rect aoi)
        {
            return Create(image, aoi, 1.0);
        }

        /// <summary>
        /// Analyzes the specified density of the selected area of the specified image by calculating a histogram of the pixel values per channel.
        /// </summary>
        /// <param name="image">The image to analyze.</param>
        /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
        /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
        /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
        public static Histogram[] Create(Image image, Rect aoi, double density)
        {
            // The analyzer lives only for this call; the returned histograms hold copied values
            // and survive its disposal.
            using (var display = new Analyzer { Image = image })
                return display.Run(aoi, density);
        }

        /// <summary>
        /// Analyzes the selected area of the specified image by calculating a histogram of the pixel values per channel.
        /// </summary>
        /// <param name="image">The image to analyze.</param>
        /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
        /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
        public static Histogram[] Create(Image image, Area2D aoi)
        {
            return Create(image, aoi, 1.0);
        }

        /// <summary>
        /// Analyzes the specified density of the selected area of the specified image by calculating a histogram of the pixel values per channel.
        /// </summary>
        /// <param name="image">The image to analyze.</param>
        /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
        /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
        /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
        public static Histogram[] Create(Image image, Area2D aoi, double density)
        {
            // An Area2D here keeps the image coordinate system in use, whereas the Rect overload
            // ignores it.
            using (var h = new Analyzer { Image = image })
                return h.Run(aoi, density);
        }
        #endregion

        internal class Analyzer : IDisposable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly SafeLightMeterHandle _handle;
            private Image _image;

            /// <summary>
            /// Gets the native handle of this object.
            /// </summary>
            [Browsable(false)]
            public IntPtr Handle { get { return _handle.NativeHandle; } }

            /// <summary>
            /// Tests if the native handle has already been disposed.
            /// </summary>
            [Category("Behavior"), Description("Tests if the native handle has already been disposed.")]
            public bool IsDisposed { get { return _handle.IsInvalid; } }

            public Analyzer()
            {
                IntPtr handle;
                // The native create reports failure only through a zero handle, which is mapped to
                // a CVB error result.
                LightMeterLib.LMCreate(out handle);
                if (handle == IntPtr.Zero)
                    throw CvbException.FromCvbResult(ErrorCodes.Memory);
                _handle = new SafeLightMeterHandle(handle);
            }
            ~Analyzer()
            {
                Dispose(false);
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing)
            {
                // The null check covers a finalizer running after the constructor threw before
                // _handle was set.
                _handle?.Dispose();
            }

            public Image Image
            {
                get
                {
                    if (IsDisposed)
                        throw new ObjectDisposedException(GetType().Name);

                    return _image;
                }
                set
                {
                    if (IsDisposed)
                        throw new ObjectDisposedException(GetType().Name);
                    if (value == null)
                        throw new ArgumentNullException(nameof(value));
                    if (value.IsDisposed)
                        throw new ObjectDisposedException(value.GetType().Name);

                    // The image must be bound before setting per-plane flags, which address planes
                    // of that image.
                    StandardProcessing(value, () => LightMeterLib.LMSetImage(Handle, value.Handle));

                    // Every plane is enabled and limited to an explicit area instead of the entire
                    // image, so Run's area setting applies to all planes.
                    for (int i = 0; i < value.Planes.Count; ++i)
                    {
                        // The lambdas capture the loop variable i; they run synchronously inside
                        // StandardProcessing, so each sees the current index.
                        StandardProcessing(() => LightMeterLib.LMSetEntireImageFlag(Handle, i, false));
                        StandardProcessing(() => LightMeterLib.LMSetProcessFlag(Handle, i, true));
                    }

                    _image = value;
                }
            }

            internal Histogram[] Run(Area2D aoi, double density, bool ignoreImageCs)
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                // Density outside [0, 1] is rejected before any native state changes.
                if (density < 0.0 || density > 1.0)
                    throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 0.0, nameof(density), 1.0));

                for (int i = 0; i < Image.Planes.Count; ++i)
                {
                    // Density is sent as rounded per-mille. Example: 0.4567 gives 456.7 + 0.5 =
                    // 457.2, truncated to 457; 1.0 gives 1000.
                    StandardProcessing(() => LightMeterLib.LMSetDensity(Handle, i, (int)(density * 1000 + 0.5)));
                    // A Rect area carries no coordinate system of its own, so Rect callers pass
                    // ignoreImageCs = true and Area2D callers false.
                    StandardProcessing(() => LightMeterLib.LMSetUseCSFlag(Handle, i, !ignoreImageCs));
                    StandardProcessing(() => LightMeterLib.LMSetArea(Handle, i, aoi));
                }
                // All planes are configured before one execute; histograms read afterwards reflect
                // this run.
                StandardProcessing(() => LightMeterLib.LMExecute(Handle));

                // ToArray forces every Histogram to be built now, while the analyzer is still
                // alive, since callers dispose it right after Run returns.
                return Enumerable.Range(0, Image.Planes.Count).Select((int plane) => new Histogram(this, plane)).ToArray();
            }

            /// <summary>
            /// Analyzes the properties of the specified image plane by calculatiing the histogram of the pixel values.
            /// </summary>
            /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
            /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
            /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
            public Histogram[] Run(Area2D aoi, double density)
            {
                return Run(aoi, density, false);
            }
            /// <summary>
            /// Analyzes the properties of the specified image plane by calculatiing the histogram of the pixel values.
            /// </summary>
            /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
            /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
            /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
            public Histogram[] Run(Rect aoi, double density)
            {
                // The Rect becomes an Area2D and the image coordinate system is ignored.
                return Run(new Area2D(aoi), density, true);
            }
            /// <summary>
            /// Analyzes the properties of the specified image plane by calculatiing the histogram of the pixel values.
            /// </summary>
            /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
            /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
            public Histogram[] Run(Rect aoi)
            {
                return Run(aoi, 1.0);
            }
            /// <summary>
            /// Analyzes the properties of the specified image plane by calculatiing the histogram of the pixel values.
            /// </summary>
            /// <param name="aoi">The part of the image's pixel values that is included when calculating the histogram.</param>
            /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
            public Histogram[] Run(Area2D aoi)
            {
                return Run(aoi, 1.0, false);
            }
            /// <summary>
            /// Analyzes the full area of the specified image plane by calculating a histogram.
            /// </summary>
            /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
            public Histogram[] Run()
            {
                // Image throws if the analyzer is disposed, and is null if no image was ever set.
                return Run(Image.Bounds, 1.0);
            }
            /// <summary>
            /// Analyzes the full area of the specified image plane by by calculating a histogram.
            /// </summary>
            /// <param name="density">The density in percent on a scale from 0 to 1 (1 means density of 100%).</param>
            /// <returns>A list of <see cref="Histogram"/> objects, one for each plane of the image.</returns>
            public Histogram[] Run(double density)
            {
                return Run(Image.Bounds, density);
            }
        }
    }
}
