using System;
using System.ComponentModel;
using System.IO;
using Evtetix.Cvb.ShapeFinder.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.ShapeFinder
{
	/// <summary>
	/// Base of the shape finder classifiers: owns the native classifier handle, which is loaded
	/// from file or handed over by the classifier factory.
	/// </summary>
	public abstract class ClassifierObject : IDisposable
	{
		private SafeShapeFinderClassifierHandle handle_;

		internal ClassifierObject(nint handle)
		{
			this.handle_ = new SafeShapeFinderClassifierHandle(handle);
		}

		/// <summary>
		/// Loads a classifier file; <paramref name="description"/> names the classifier kind in the
		/// error message. A file of another classifier kind fails the version check and is released.
		/// </summary>
		internal ClassifierObject(string fileName, string description)
		{
			nint handle;
			if (!ShapeFinderLib.LoadSFW(out handle, fileName) || handle == IntPtr.Zero)
				throw new FileLoadException(string.Format(Messages.LoadFailure, description, fileName), fileName);
			this.handle_ = new SafeShapeFinderClassifierHandle(handle);
			if (!this.VerifyClassifierVersion(handle))
			{
				this.handle_.Dispose();
				throw new FileLoadException(string.Format(Messages.LoadFailure, description, fileName), fileName);
			}
		}

		/// <summary>
		/// Tells whether the loaded native classifier is of the derived class's kind.
		/// </summary>
		internal abstract bool VerifyClassifierVersion(nint handle);

		/// <summary>
		/// Native handle of the classifier.
		/// </summary>
		[Browsable(false)]
		public IntPtr Handle
		{
			get { return this.handle_.NativeHandle; }
		}

		/// <summary>
		/// True once the native handle has been released.
		/// </summary>
		[Browsable(false)]
		public bool IsDisposed
		{
			get { return this.handle_.IsInvalid; }
		}

		public void Dispose()
		{
			this.handle_.Dispose();
		}
	}
}
