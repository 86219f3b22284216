using System;
using System.Runtime.InteropServices;
using System.Text;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Represents a point transformation filter that undistorts points in terms of coordinates.
	/// </summary>
	public sealed class UndistortPointFilter : INativeHandle
	{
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
			// Disposal is tracked through the handle's validity, so repeated calls do nothing.
			if (IsDisposed) return;
			if (disposing)
			{
				_handle.Dispose();
			}
		}
		
		/// <summary>
		/// Disposes any resources associated with this object.
		/// </summary>
		~UndistortPointFilter()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			try
			{
				// Exceptions from handlers are swallowed so that the handle is still disposed.
				ObjectDisposing?.Invoke(this);
			}
			catch {}
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Creates a new point undistortion filter.
		/// </summary>
		/// <param name="calibrationData">Calibration data that is used to create the undistortion filter from.</param>
		/// <returns>New <see cref="UndistortPointFilter"/><br/>
		/// Uses Core2DLib: <see cref="Core2DLib.CreateUndistortionPointFilter"/></returns>
		public static UndistortPointFilter Create(string calibrationData)
		{
			if (String.IsNullOrEmpty(calibrationData))
			{
				throw new ArgumentException("calibrationData is null or empty", nameof(calibrationData));
			}
			// Appending '\0' makes the buffer a null-terminated UTF-8 string, e.g. "abc" becomes 4
			// bytes.
			var data = Encoding.UTF8.GetBytes(calibrationData + '\0');
			// This buffer is only needed during the native call and is freed in finally on both
			// the success and the failure path.
			var cvcData = Marshal.AllocHGlobal(data.Length);
			try
			{
				Marshal.Copy(data, 0, cvcData, data.Length);
				// A negative return code signals failure, and ThrowLastError then raises the
				// native error.
				if (Core2DLib.CreateUndistortionPointFilter(cvcData, out var undistFilter) < 0)
					SystemInfo.ThrowLastError(true);
				return new UndistortPointFilter(undistFilter);
			}
			finally
			{
				Marshal.FreeHGlobal(cvcData);
			}
		}

		/// <summary>
		/// Creates a undistortion point filter from a native handle.
		/// </summary>
		/// <param name="handle">Native handle to wrap into the filter.</param>
		/// <returns><see cref="UndistortPointFilter"/></returns>
		/// <remarks><b>Use with care!</b>
		/// No checks will be performed on the provided data, resulting in possible
		/// application failure!</remarks>
		public static UndistortPointFilter FromHandle(IntPtr handle)
		{
			// Only a zero handle is rejected; any other value is wrapped unchecked. The new object
			// disposes this handle when it is disposed.
			return new UndistortPointFilter(handle);
		}
		internal UndistortPointFilter(IntPtr handle)
		{
			if (handle == IntPtr.Zero)
			{
				throw new ArgumentException("Invalid handle given", nameof(handle));
			}
			_handle = new SafeCvbObjectHandle(handle);
		}
	}
}
