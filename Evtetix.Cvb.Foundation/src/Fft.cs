using System;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Provides several functions related to the Fast Fourier Transform.
    /// </summary>
    public static class Fft
    {
        /// <summary>
        /// Sets up a 2D Fast Fourier Transform for the speficied <paramref name="plane"/>.
        /// </summary>
        /// <param name="plane">A plane providing the image pixel values.</param>
        /// <param name="normalization">Specifies the normalization of the FFT result.</param>
        /// <param name="window">Specifies the window to apply before executing the Fourier Transform.</param>
        /// <returns>An <see cref="FftImage"/> that contains the resulting image of the performed Fourier Transform.</returns>
        public static FftImage Forward(ImagePlane plane, FftNormalization normalization, FftWindow window)
        {
            // The whole image bounds become the area, so every pixel of the plane is transformed.
            return Forward(plane, plane.Parent.Bounds, normalization, window);
        }

        /// <summary>
        /// Sets up a 2D Fast Fourier Transform for the speficied <paramref name="plane"/>.
        /// </summary>
        /// <param name="plane">A plane providing the image pixel values.</param>
        /// <param name="aoi">The part of the plane’s pixel values that is being processed.</param>
        /// <param name="normalization">Specifies the normalization of the FFT result.</param>
        /// <param name="window">Specifies the window to apply before executing the Fourier Transform.</param>
        /// <returns>An <see cref="FftImage"/> that contains the resulting image of the performed Fourier Transform.</returns>
        public static FftImage Forward(ImagePlane plane, Rect aoi, FftNormalization normalization, FftWindow window)
        {
            // Only the parent image is checked; a null plane fails here with
            // NullReferenceException, not ArgumentNullException.
            if (plane.Parent.IsDisposed)
                throw new ObjectDisposedException(plane.Parent.GetType().Name);

            // The result takes ownership of the new native handle (ShareObject.Yes) and records
            // the requested normalization, so a later Inverse without an explicit normalization
            // undoes the same one. The disposed check above runs before plane.Parent.Handle is
            // read inside the delegate.
            return new FftImage(StandardProcessing(delegate(out IntPtr x) { return FoundationLib.FFTFwd(plane.Parent.Handle, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, plane.Plane, (int)normalization, (int)window, out x); }), ShareObject.Yes, normalization);
        }
        /// <summary>
        /// Sets up the inverse Fast Fourier Transform, converting a frequency domain image back to its image plane representation.
        /// </summary>
        /// <param name="fftImg">An image that was outputted by the forward Fourier Transform.</param>
        /// <returns>An <see cref="Image"/> that results from the inverse FFT.</returns>
        public static Image Inverse(FftImage fftImg)
        {
            // The normalization recorded at Forward time is reused, so a round trip Forward then
            // Inverse pairs matching normalizations.
            return Inverse(fftImg, fftImg.Normalization);
        }

        /// <summary>
        /// Sets up the inverse Fast Fourier Transform, converting a frequency domain image back to its image plane representation.
        /// </summary>
        /// <param name="fftImg">An image that was outputted by the forward Fourier Transform.</param>
        /// <param name="normalization">Specifies the normalization for the inverse FFT.</param>
        /// <returns>An <see cref="Image"/> that results from the inverse FFT.</returns>
        public static Image Inverse(FftImage fftImg, FftNormalization normalization)
        {
            // Both checks must come before fftImg.Handle is read inside the delegate, or a
            // disposed image would pass a released handle to native code.
            if (fftImg == null)
                throw new ArgumentNullException(nameof(fftImg));
            if (fftImg.IsDisposed)
                throw new ObjectDisposedException(fftImg.GetType().Name);

            // The native call yields a new image handle that StandardProcessingImg wraps as the
            // returned Image; fftImg stays owned by the caller.
            return StandardProcessingImg(fftImg, delegate(out IntPtr x) { return FoundationLib.FFTInv(fftImg.Handle, (int)normalization, out x); });
        }

        /// <summary>
        /// Takes two original FFT images and creates a new image containing the multiplication of these images.
        /// </summary>
        /// <param name="img1">FFT image result of the Fast Fourier Transform.</param>
        /// <param name="img2">FFT image result of the Fast Fourier Transform.</param>
        /// <returns>An <see cref="FftImage"/> that contains the multiplied image.</returns>
        public static FftImage Multiply(FftImage img1, FftImage img2)
        {
            if (img1 == null)
                throw new ArgumentNullException(nameof(img1));
            if (img2 == null)
                throw new ArgumentNullException(nameof(img2));
            if (img1.IsDisposed)
                throw new ObjectDisposedException(img1.GetType().Name);
            if (img2.IsDisposed)
                throw new ObjectDisposedException(img2.GetType().Name);

            // Both images are passed to StandardProcessing along with the delegate, so both take
            // part in the processing of this call.
            var handle = StandardProcessing(img1, img2, delegate(out IntPtr x) { return FoundationLib.MultiplyFFTImages(img1.Handle, img2.Handle, out x); });
            // When the inputs disagree on normalization the product gets None, since no single
            // scaling describes it; equal inputs keep their shared value.
            var normalization = FftNormalization.None;
            if (img1.Normalization == img2.Normalization)
                normalization = img1.Normalization;

            return new FftImage(handle, ShareObject.Yes, normalization);
        }

        /// <summary>
        /// Takes two original FFT images and creates a new image containing the multiplication of the complex conjugate of the first FFT image with second FFT image.
        /// </summary>
        /// <param name="img1">FFT image result of the Fast Fourier Transform.</param>
        /// <param name="img2">FFT image result of the Fast Fourier Transform.</param>
        /// <returns>An <see cref="FftImage"/> that contains the conjugated multiplied image.</returns>
        public static FftImage MultiplyConjugated(FftImage img1, FftImage img2)
        {
            if (img1 == null)
                throw new ArgumentNullException(nameof(img1));
            if (img2 == null)
                throw new ArgumentNullException(nameof(img2));
            if (img1.IsDisposed)
                throw new ObjectDisposedException(img1.GetType().Name);
            if (img2.IsDisposed)
                throw new ObjectDisposedException(img2.GetType().Name);

            // Same rule as Multiply: the conjugate of img1 is taken, so swapping img1 and img2
            // changes the result.
            var handle = StandardProcessing(img1, img2, delegate(out IntPtr x) { return FoundationLib.MultiplyConjFFTImages(img1.Handle, img2.Handle, out x); });
            // A mixed pair of normalizations yields None; a matching pair passes its normalization
            // on unchanged.
            var normalization = FftNormalization.None;
            if (img1.Normalization == img2.Normalization)
                normalization = img1.Normalization;

            return new FftImage(handle, ShareObject.Yes, normalization);
        }

        /// <summary>
        /// Provides the functions to create several specific filters to be used in combination with the FFT functionality.
        /// </summary>
        public static class Filter
        {
            /// <summary>
            /// Creates a band-stop (notch) filter that multiplies a ring of specifically selected frequencies with zero.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center1">The first coordinate of the center of the filter ring.</param>
            /// <param name="center2">The second coordinate of the center of the filter ring.</param>
            /// <returns>An active band-stop filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateBandStop(FftImage img, float center1, float center2)
            {
                // The default transition width of 0.1 is shared by all four filter kinds below.
                return CreateBandStop(img, center1, center2, 0.1f);
            }

            /// <summary>
            /// Creates a band-stop (notch) filter that multiplies a ring of specifically selected frequencies with zero.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center1">The first coordinate of the center of the filter ring.</param>
            /// <param name="center2">The second coordinate of the center of the filter ring.</param>
            /// <param name="width">The width to use for the filter, describing how smooth the transition is between a multiplication of one or zero.</param>
            /// <returns>An active band-stop filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateBandStop(FftImage img, float center1, float center2, float width)
            {
                if (img == null)
                    throw new ArgumentNullException(nameof(img));
                if (img.IsDisposed)
                    throw new ObjectDisposedException(img.GetType().Name);

                // The filter is built to match img and inherits its normalization, so multiplying
                // it with img keeps the normalization rule in Multiply from dropping to None.
                return new FftImage(StandardProcessing(img, delegate(out IntPtr x) { return FoundationLib.CreateFFTBandStopFilter(img.Handle, center1, center2, width, out x); }), ShareObject.Yes, img.Normalization);
            }

            /// <summary>
            /// Creates a band-pass filter that multiplies a ring of specifically selected frequencies with one.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center1">The first coordinate of the center of the filter ring.</param>
            /// <param name="center2">The second coordinate of the center of the filter ring.</param>
            /// <returns>An active band-pass filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateBandPass(FftImage img, float center1, float center2)
            {
                return CreateBandPass(img, center1, center2, 0.1f);
            }

            /// <summary>
            /// Creates a band-pass filter that multiplies a ring of specifically selected frequencies with one.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center1">The first coordinate of the center of the filter ring.</param>
            /// <param name="center2">The second coordinate of the center of the filter ring.</param>
            /// <param name="width">The width to use for the filter, describing how smooth the transition is between a multiplication of one or zero.</param>
            /// <returns>An active band-pass filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateBandPass(FftImage img, float center1, float center2, float width)
            {
                if (img == null)
                    throw new ArgumentNullException(nameof(img));
                if (img.IsDisposed)
                    throw new ObjectDisposedException(img.GetType().Name);

                // As with the band-stop, the new filter owns its handle and copies img's
                // normalization.
                return new FftImage(StandardProcessing(img, delegate(out IntPtr x) { return FoundationLib.CreateFFTBandPassFilter(img.Handle, center1, center2, width, out x); }), ShareObject.Yes, img.Normalization);
            }

            /// <summary>
            /// Creates a high-pass filter that multiplies a ring of higher radii than center with one and otherwise zero.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center">The circle radius whereat the transition between one and zero should be exactly at the middle.</param>
            /// <returns>An active high-pass filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateHighPass(FftImage img, float center)
            {
                return CreateHighPass(img, center, 0.1f);
            }

            /// <summary>
            /// Creates a high-pass filter that multiplies a ring of higher radii than center with one and otherwise zero.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center">The circle radius whereat the transition between one and zero should be exactly at the middle.</param>
            /// <param name="width">The width to use for the filter, describing how smooth the transition is between a multiplication of one or zero.</param>
            /// <returns>An active high-pass filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateHighPass(FftImage img, float center, float width)
            {
                if (img == null)
                    throw new ArgumentNullException(nameof(img));
                if (img.IsDisposed)
                    throw new ObjectDisposedException(img.GetType().Name);

                // Unlike the band filters, high- and low-pass take a single radius instead of two
                // center coordinates.
                return new FftImage(StandardProcessing(img, delegate(out IntPtr x) { return FoundationLib.CreateFFTHighPassFilter(img.Handle, center, width, out x); }), ShareObject.Yes, img.Normalization);
            }

            /// <summary>
            /// Creates a low-pass filter that multiplies a ring of lower radii than center with one and otherwise zero.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center">The circle radius whereat the transition between one and zero should be exactly at the middle.</param>
            /// <returns>An active low-pass filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateLowPass(FftImage img, float center)
            {
                return CreateLowPass(img, center, 0.1f);
            }

            /// <summary>
            /// Creates a low-pass filter that multiplies a ring of lower radii than center with one and otherwise zero.
            /// </summary>
            /// <param name="img">The FFT center-filtered transformed image.</param>
            /// <param name="center">The circle radius whereat the transition between one and zero should be exactly at the middle.</param>
            /// <param name="width">The width to use for the filter, describing how smooth the transition is between a multiplication of one or zero.</param>
            /// <returns>An active low-pass filter in frequency domain to be used on FFT images.</returns>
            public static FftImage CreateLowPass(FftImage img, float center, float width)
            {
                if (img == null)
                    throw new ArgumentNullException(nameof(img));
                if (img.IsDisposed)
                    throw new ObjectDisposedException(img.GetType().Name);

                // The filter inherits img's normalization so that Multiply with img keeps it.
                return new FftImage(StandardProcessing(img, delegate(out IntPtr x) { return FoundationLib.CreateFFTLowPassFilter(img.Handle, center, width, out x); }), ShareObject.Yes, img.Normalization);
            }
        }
    }
}
