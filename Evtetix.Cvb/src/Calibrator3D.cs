using System;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb {
	/// <summary>
	/// Represents the basic class for a 3D calibrator object.
	/// </summary>
	public class Calibrator3D : INativeHandle {
		private readonly SafeCvbObjectHandle _handle;

		/// <summary>
		/// Load an calibrator from disk.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static Calibrator3D FromFile(string fileName) {
			if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("fileName");

			// Environment variables are expanded first. Only rooted paths are normalised by
			// GetFullPath; relative paths are passed on unchanged.
			fileName = Environment.ExpandEnvironmentVariables(fileName);
			if (System.IO.Path.IsPathRooted(fileName))
				fileName = System.IO.Path.GetFullPath(fileName);

			// The handle is initialised because the lambdas assign it, and the compiler cannot
			// prove that either of them ran before FromHandle reads it.
			IntPtr handle = IntPtr.Zero;
			// Two native loader variants are supplied, one of them wide-character.
			// StringUtilities.UnmanagedStringCall decides which one runs.
			if (StringUtilities.UnmanagedStringCall<int>(() => CVCore3DLib.LoadCalibratorW(fileName, out handle), () => CVCore3DLib.LoadCalibrator(fileName, out handle)) < 0) throw SystemInfo.GetLastError();

			// The loaded handle is adopted without taking another reference.
			return FromHandle(handle, ShareObject.No);
		}

		/// <summary>
		/// Load an calibrator from disk.
		/// </summary>
		/// <param name="fileName"></param>
		public static T FromFile<T>(string fileName) where T : Calibrator3D {
			// Throws InvalidCastException when the file yields a different calibrator subclass
			// than T.
			return (T)FromFile(fileName);
		}

		#region life and death

		/// <summary>
		/// Initializes a managed <see cref="Calibrator3D"/> instance around an existing native handle.
		/// </summary>
		/// <param name="handle">The existing native instance.</param>
		/// <exception cref="ArgumentException">Native handle is not an ICalibrator3D type.</exception>
		protected Calibrator3D(IntPtr handle) {
			// Only IntPtr.Zero is rejected. Unlike Composite, the native object type is not
			// checked here.
			if (handle == IntPtr.Zero) throw new ArgumentException("handle");

			_handle = new SafeCvbObjectHandle(handle);
		}

		/// <summary>
		/// Factory that creates type specific generic calibrators from a handle.
		/// </summary>
		/// <param name="nativeHandle">The native handle.</param>
		/// <param name="doShare"></param>
		/// <returns>
		/// Calibrator3D subclass that exactly matches the native calibrator type
		/// </returns>
		public static Calibrator3D FromHandle(IntPtr nativeHandle, ShareObject doShare) {
			// The reference is shared before the type lookup, so the wrapper returned below owns
			// that extra reference.
			if (doShare == ShareObject.Yes) ImgLib.ShareObject(nativeHandle);

			// call factory
			switch (GetType(nativeHandle)) {
				case CalibratorType.Factors:
					return new FactorsCalibrator3D(nativeHandle);
				case CalibratorType.MatrixH:
					return new MatrixCalibrator3D(nativeHandle);
				case CalibratorType.Pinhole:
					return new PinholeCameraCalibrator3D(nativeHandle);
				case CalibratorType.LaserPlaneAT:
					return new AtCalibrator3D(nativeHandle);
				case CalibratorType.LaserPlaneMatrixH:
				// Both laser-plane homography and polynomial calibrators use the same managed
				// class.
				case CalibratorType.LaserPlanePolynom:
					return new LaserPlaneHomographyCalibrator3D(nativeHandle);
				case CalibratorType.LaserPlaneZigZag:
					return new LaserPlaneZigZagCalibrator3D(nativeHandle);
			}

			// Unknown or unlisted native types fall back to the base Calibrator3D.
			return new Calibrator3D(nativeHandle);
		}

		private static CalibratorType GetType(IntPtr handle) {
			int result;
			if (CVCore3DLib.GetCalibratorType(handle, out result) < 0) throw SystemInfo.GetLastError();

			// The integer is cast without validation. Values outside the enum reach the factory's
			// fallback branch.
			return (CalibratorType)result;
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets the associated low-level framework handle of this object.
		/// </summary>
		public IntPtr Handle {
			get { return _handle.NativeHandle; }
		}

		public bool IsDisposed {
			get { return _handle.IsInvalid; }
		}
		#endregion

		#region events

		public event NativeHandleEventDelegate ObjectDisposing;

		#endregion

		#region methods

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release
		/// unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing) {
			if (disposing)
				_handle.Dispose();
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="Calibrator3D"/> object is reclaimed by garbage collection.
		/// </summary>
		~Calibrator3D() {
			Dispose(false);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			try {
				ObjectDisposing?.Invoke(this);
			}
			catch {
			}
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Gets or sets the extrinsic camera matrix.
		/// </summary>
		/// <value>
		/// The extrinsic camera matrix.
		/// </value>
		public AffineMatrix3D ExtrinsicMatrix {
			get {
				AffineMatrix3D result;
				int r = CVCore3DLib.CalibratorGetExtrinsicMatrix(Handle, out result);
				if (r < 0) throw CvbException.FromCvbResult(r);

				return result;
			}
			set {
				// Passed by ref for marshalling. It is only the setter's local copy of the struct.
				int r = CVCore3DLib.CalibratorSetExtrinsicMatrix(Handle, ref value);
				if (r < 0) throw CvbException.FromCvbResult(r);
			}
		}

		/// <summary>
		/// Gets or sets the range map ignore value.
		/// </summary>
		/// <exception cref="ObjectDisposedException">calibrator is not initialized</exception>
		/// <exception cref="CvbException">Operation failed</exception>
		public double? RangeMapIgnoreValue {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

				double result;
				int r = CVCore3DLib.CalibratorGetRangeMapIgnoreValue(Handle, out result);
				if (r < 0) throw CvbException.FromCvbResult(r);

				// NaN is the native marker for "no ignore value" and is exposed as null. Setting
				// null writes NaN back, so NaN itself cannot be set as a distinct ignore value.
				if (Double.IsNaN(result)) return null;
				return result;
			}
			set {
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

				int r = CVCore3DLib.CalibratorSetRangeMapIgnoreValue(Handle, value ?? Double.NaN);
				if (r < 0) throw CvbException.FromCvbResult(r);
			}
		}

		/// <summary>
		/// Initializes a new <see cref="PointCloud" /> from a RangeMap image.
		/// </summary>
		/// <param name="rangeMap">The range map.</param>
		/// <typeparam name="T">The concrete type of point cloud to create. Can be one of C16, P16, X16, X32, Y16, Y32, Z16, Z32, G16, N16 and G32. N32 is also allowed for the types P32, X32, Y32, Z32 and I32.</typeparam>
		///
		/// <exception cref="System.ObjectDisposedException">calibrator is not initialized, or rangeMap</exception>
		/// <exception cref="System.ArgumentNullException">rangeMap</exception>
		/// <exception cref="CvbException">Error creating point cloud from range map</exception>
		public PointCloud CreatePointCloud<T>(Image rangeMap) where T : struct {
			// The point cloud flags are derived from the point type T.
			return CreatePointCloud(rangeMap, PointCloud.PointTypeToFlags<T>());
		}

		/// <summary>
		/// Initializes a new <see cref="PointCloud"/> from a RangeMap image.
		/// </summary>
		/// <param name="rangeMap">The range map.</param>
		/// <param name="flags">The flags.</param>
		/// <exception cref="System.ObjectDisposedException">calibrator is not initialized, or rangeMap</exception>
		/// <exception cref="System.ArgumentNullException">rangeMap</exception>
		/// <exception cref="CvbException">Error creating point cloud from range map</exception>
		public PointCloud CreatePointCloud(Image rangeMap, PointCloudFlags flags) {
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (rangeMap == null) throw new ArgumentNullException("rangeMap");
			// The calibrator is checked first, then rangeMap for null, then rangeMap for disposal.
			if (rangeMap.IsDisposed) throw new ObjectDisposedException(rangeMap.GetType().Name);

			IntPtr handle;
			int r = CVCore3DLib.CreateCalibratedPointCloudFromRangeMap(rangeMap.Handle, Handle, (int)flags, out handle);
			if (r < 0) throw CvbException.FromCvbResult(r, "Error creating point cloud from range map");

			// The new native point cloud handle is passed on. CreateTypedPointCloud chooses the
			// concrete point cloud type.
			return PointCloud.CreateTypedPointCloud(handle);
		}

		/// <summary>
		/// Initializes a new <see cref="PointCloud"/> from a RangeMap image and the settings.
		/// </summary>
		/// <param name="rangeMap">The range map.</param>
		/// <param name="flags">The flags.</param>
		/// <param name="settings">The settings.</param>
		/// <param name="encoderStep">The encoder step in m.</param>
		/// <exception cref="System.ObjectDisposedException">calibrator is not initialized, or rangeMap</exception>
		/// <exception cref="System.ArgumentNullException">rangeMap</exception>
		/// <exception cref="CvbException">Error creating point cloud from range map with settings</exception>
		public PointCloud CreatePointCloud(Image rangeMap, PointCloudFlags flags, SensorSettings settings, double encoderStep) {
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (rangeMap == null) throw new ArgumentNullException("rangeMap");
			if (rangeMap.IsDisposed) throw new ObjectDisposedException(rangeMap.GetType().Name);

			IntPtr handle;
			int r = CVCore3DLib.CreateCalibratedPointCloudFromRangeMapWithSettings(rangeMap.Handle, Handle, settings, encoderStep, (int)flags, out handle);
			if (r < 0) throw CvbException.FromCvbResult(r, "Error creating point cloud from range map with settings");

			return PointCloud.CreateTypedPointCloud(handle);
		}

		// Calibrator type 
		private enum CalibratorType {
			/// <summary>
			/// The values count up from 0, giving Factors = 1 through Pinhole = 7. They are
			/// compared with native type codes, so the members must not be reordered.
			/// </summary>
			Unknown = 0,
			Factors,
			LaserPlaneMatrixH,
			LaserPlanePolynom,
			LaserPlaneZigZag,
			LaserPlaneAT,
			MatrixH,
			Pinhole,
		}
	}
}
