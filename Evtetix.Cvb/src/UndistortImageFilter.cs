using System;
using System.Runtime.InteropServices;
using System.Text;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents an image transformation filter that undistorts the given image.
	/// </summary>
	public sealed class UndistortImageFilter : INativeHandle
	{
		/// <summary>
		/// Gets the size of resulting images.
		/// </summary>
		/// <value>Size of resulting images.</value>
		public Size2D OutputSize { get; }
		
		private readonly SafeCvbObjectHandle _handle;
		
		/// <summary>
		/// Raised when this object is disposed.
		/// </summary>
		public event NativeHandleEventDelegate ObjectDisposing;
		
		/// <summary>
		/// Gets the native handle associated with this object.
		/// </summary>
		/// <value>The native handle associated with this object.</value>
		public IntPtr Handle => _handle.NativeHandle;

		/// <summary>
		/// Gets a value that indicates whether this object has already been disposed.
		/// </summary>
		/// <value>value that indicates whether this object has already been disposed</value>
		public bool IsDisposed
		{
			get { return _handle.IsInvalid; }
		}
		
		/// <summary>
		/// Disposes any resources associated with this object.
		/// </summary>
		public void Dispose(bool disposing)
		{
			// Disposal is tracked through the handle, so a second call returns early. The
			// finalizer path releases nothing here.
			if (IsDisposed) return;
			if (disposing)
			{
				_handle.Dispose();
			}
		}
		
		/// <summary>
		/// Disposes any resources associated with this object.
		/// </summary>
		~UndistortImageFilter()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			try
			{
				// Exceptions from handlers are swallowed so that disposal always goes ahead.
				ObjectDisposing?.Invoke(this);
			}
			catch {}
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Creates a new image undistortion filter.
		/// </summary>
		/// <param name="calibrationData">Calibration data that is used to create the undistortion filter from.</param>
		/// <param name="imageSize">Size of image to be undistorted.</param>
		/// <param name="crop">If set to true then the resulting image is cropped to the valid area.</param>
		/// <param name="interpolationMode">Interpolation mode used when warping pixels from the source to
		/// the target images.</param>
		/// <returns>New <see cref="UndistortImageFilter"/><br/>
		/// Uses Core2DLib: <see cref="Core2DLib.CreateUndistortionFilter"/></returns>
		public static UndistortImageFilter Create(string calibrationData, Size2D imageSize, bool crop,
													UndistortInterpolationMode interpolationMode = UndistortInterpolationMode.Bilinear)
		{
			if (String.IsNullOrEmpty(calibrationData))
			{
				throw new ArgumentException("calibrationData is null or empty", nameof(calibrationData));
			}
			// Appending '\0' before encoding makes the buffer a null-terminated UTF-8 string for
			// the native side, e.g. "abc" becomes 4 bytes.
			var data = Encoding.UTF8.GetBytes(calibrationData + '\0');
			// This unmanaged buffer is freed in the finally block even when the native call fails
			// and ThrowLastError throws.
			var cvcData = Marshal.AllocHGlobal(data.Length);
			try
			{
				Marshal.Copy(data, 0, cvcData, data.Length);
				// A negative return code signals failure. width and height give the output size,
				// which can differ from imageSize when crop is true.
				if (Core2DLib.CreateUndistortionFilter(cvcData, imageSize.Width, imageSize.Height, crop, 
														(CVC2DInterpolationMode)interpolationMode, out var undistFilter,
														out var width, out var height) < 0)
					SystemInfo.ThrowLastError(true);

				// The constructor rejects a zero handle, so a call that succeeds without producing
				// a filter still throws.
				return new UndistortImageFilter(undistFilter, new Size2D(width, height));
			}
			finally
			{
				Marshal.FreeHGlobal(cvcData);
			}
		}

		internal UndistortImageFilter(IntPtr handle, Size2D outputSize)
		{
			if (handle == IntPtr.Zero)
			{
				throw new ArgumentException("Invalid handle given", nameof(handle));
			}
			_handle = new SafeCvbObjectHandle(handle);
			OutputSize = outputSize;
		}

		/// <summary>
		/// Undistorts the given image.
		/// </summary>
		/// <param name="image">Image to be undistorted.</param>
		/// <returns>The undistorted image.<br/>
		/// Uses Core2DLib: <see cref="Core2DLib.UndistortionFilterRun"/></returns>
		public Image Undistort(Image image)
		{
			if (image == null)
			{
				throw new ArgumentNullException(nameof(image));
			}
			// The result image takes plane 0's data type for every plane, so inputs with mixed
			// plane types are refused.
			if (!image.Planes.DataTypesIdentical)
			{
				throw new ArgumentException("Plane data types must be identical", "Planes");
			}
			// The target image is allocated here with OutputSize and the source plane count, then
			// filled in place by the native run.
			var result = new Image(OutputSize, image.Planes.Count, image.Planes[0].DataType);
			var newHandle = result.Handle;
			if (Core2DLib.UndistortionFilterRun(Handle, CVC2DUndistThreads.CVC2DUndistThreadsSingle,
				image.Handle, ref newHandle) < 0)
				SystemInfo.ThrowLastError(true);

			return result;
		}
	}
}
