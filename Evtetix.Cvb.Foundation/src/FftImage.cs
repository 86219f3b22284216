using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
	#region --- Enumerations ---
	#endregion
	
	#region --- Semi-hand-written methods ---
	/// <summary>
	/// Image with data stored in frequency domain. Each individual pixel contains a complex value, consisting of a real part
	/// and an imaginary part. An FFT image cannot be handled by image handling functions directly - rather functions operating
	/// on the complex number representation will have to be used. This image type should usually only occur when performing FFT
	/// related operations in frequency domain but it can be used to handle purely real-valued frequency domain images as well.
	/// </summary>
	public class FftImage : Image
	{
		/// <summary>
		/// Normalization records whether the stored data has been normalized. This constructor sets
		/// it, and its setter is private.
		/// </summary>
		internal FftImage(System.IntPtr handle, Evtetix.Cvb.Runtime.InteropServices.ShareObject doShare, long memoryPressure, FftNormalization normalization) 
			:
		base(handle, doShare, memoryPressure)
		{
			Normalization = normalization;
		}

		/// <summary>
		/// Passes 0 as the memory pressure argument to the main constructor.
		/// </summary>
		internal FftImage(System.IntPtr handle, Evtetix.Cvb.Runtime.InteropServices.ShareObject doShare, FftNormalization normalization) 
			:
		this(handle, doShare, 0, normalization)
		{
		}

		/// <summary>
		/// In frequency domain, forward transforms will be normalized while inverse transforms will not. However, there are cases
		/// where both the forward and inverse FFT will cause normalization. This property indicates the normalization state the
		/// current object is in.
		/// </summary>
		public FftNormalization Normalization { get; private set; }

		/// <summary>
		/// Returns the phase portion of the complex number representation.
		/// </summary>
		/// <returns>A new image of the same size containing the phase value represented as radial value in the range [-pi, +pi].
		/// The image will contain only one channel.</returns>
		/// <exception cref="ObjectDisposedException">If this image has already been disposed.</exception>
		public Image ToPhaseImage()
		{
			// Only disposal is checked. The handle of this image is passed straight to the native
			// call.
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			// The result is a new one-channel image in radians, range [-pi, +pi]. This FftImage
			// stays valid and is still owned by the caller.
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(this, delegate(out IntPtr x) { return FoundationLib.FFTImageToPhase(Handle, out x); });
		}
		/// <summary>
		/// Returns the amplitude portion of the complex number representation.
		/// </summary>
		/// <returns>A new image of the same size containing the amplitude value represented as non-negative value.
		/// The image will contain only one channel.</returns>
		/// <exception cref="ObjectDisposedException">If this image has already been disposed.</exception>
		public Image ToAmplitudeImage()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			// Uses the native magnitude function. The result is a new image and this image is left
			// unchanged.
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(this, delegate(out IntPtr x) { return FoundationLib.FFTImageToMagnitude(Handle, out x); });
		}
		/// <summary>
		/// Converts a FFT image back to regular image. This can be useful for example if the FFT image was only used to store
		/// real information in ranged space. For example if a convolution was done the result would appear in the frequency
		/// plane via the pixel in the 0th, 0th position.
		/// </summary>
		public Image ToImage()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			// The result is a new regular Image that does not depend on this wrapper's
			// normalization state.
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(this, delegate(out IntPtr x) { return FoundationLib.FFTImageToCVBImage(Handle, out x); });
		}
		/// <summary>
		/// Creates a FFT image from an image. Note that the image content will not be modified in any way, it will simply
		/// be converted to an FFT image format.
		/// </summary>
		public static FftImage FromImage(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// StandardProcessing returns the raw native handle, which is wrapped with
			// ShareObject.Yes (the wrapper adopts the new reference). The state is marked None because the pixel data is only
			// repackaged, not transformed.
			return new FftImage(Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessing<IntPtr>(img, delegate(out IntPtr x) { return FoundationLib.CVBImageToFFTImage(img.Handle, out x); }), Evtetix.Cvb.Runtime.InteropServices.ShareObject.Yes, FftNormalization.None);
		}
	} // class
	#endregion

} // namespace
