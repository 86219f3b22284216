using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// Wraps Pfnc data <see cref="Buffer"/> and also provides access to this
	/// special <see cref="IPfncBuffer"/> type's properties.
	/// </summary>
	/// <remarks>
	/// CVB properly supplies callers with <see cref="IPfncBuffer"/>
	/// and <see cref="ICompressedPfncBuffer"/>.
	/// Please use this class as is for the intended purpose;
	/// never construct an instance yourself or use it as surrogate for another <see cref="Buffer"/>.
	/// </remarks>
	public class PfncBuffer : Buffer, IPfncBuffer
	{
		/// <summary>
		/// Creates a new <see cref="PfncBuffer"/> from the given <paramref name="handle"/>.
		/// </summary>
		/// <param name="handle">Native handle</param>
		/// <param name="doShare">Pass <see cref="ShareObject.Yes"/> to share <paramref name="handle"/>.
		/// Pass <see cref="ShareObject.No"/> to not share. Ownership is taken over.</param>
		/// <returns>An .NET-based <see cref="PfncBuffer"/> referencing the native handle.</returns>
		public static PfncBuffer FromHandle(System.IntPtr handle, ShareObject doShare)
		{
			// With Yes, the native object is shared so the caller keeps its own reference. With
			// No, the new wrapper takes over the caller's reference.
			if( doShare == ShareObject.Yes) { ImgLib.ShareObject( handle); }
			return new PfncBuffer( handle);
		}

		/// <summary>
		/// Creates the pfnc buffer from the given native handle.
		/// </summary>
		/// <param name="handle">Native handle</param>
		protected PfncBuffer(System.IntPtr handle)
			: base( handle)
		{
			// Derived types rely on this check, so every PfncBuffer wraps a PFNC buffer handle.
			if( !CVCoreLib.IsPfncBuffer( handle) ) { throw new System.ArgumentException( "Native handle is not an IPfncBuffer type"); }
		}

		#region IPfncBuffer Member

		/// <summary>
		/// Gets the PFNC of this buffer.
		/// </summary>
		public PfncFormat PfncFormat
		{
			get
			{
				if( IsDisposed == true) { throw new ObjectDisposedException( GetType().Name); }
				uint present;
				int result = CVCoreLib.BufferGetPFNCValue( Handle, out present);
				if( result < 0) { throw CvbException.FromCvbResult( result); }
				// The native value is unsigned and is converted through int. In the default
				// unchecked context, a value above int.MaxValue wraps instead of throwing.
				return (PfncFormat)(int)present;
			}
		}

		/// <summary>
		/// Gets the rank.
		/// </summary>
		public int Rank
		{
			get
			{
				if( IsDisposed == true) { throw new ObjectDisposedException( GetType().Name); }
				int present;
				int result = CVCoreLib.BufferGetRank( Handle, out present);
				if( result < 0) { throw CvbException.FromCvbResult( result); }
				return present;
			}
		}
		/// <summary>
		/// Gets the &apos;offset&apos; or increment of dimension
		/// </summary>
		public IntPtr GetIncrement(int dimension)
		{
			// The increment comes back as IntPtr, so it is pointer-sized and signed.
			if( IsDisposed == true) { throw new ObjectDisposedException( GetType().Name); }
			System.IntPtr present;
			int result = CVCoreLib.BufferGetIncrement( Handle, dimension, out present);
			if( result < 0) { throw CvbException.FromCvbResult( result); }
			return present;
		}
		/// <summary>
		/// Gets the length of the array in the given dimension,
		/// or 1 if the dimension does not belong to the array rank.
		/// </summary>
		/// <param name="dimension">Dimension to query.</param>
		/// <returns>The length in the given dimension.</returns>
		public long GetLength(int dimension)
		{
			if( IsDisposed == true) { throw new ObjectDisposedException( GetType().Name); }
			long present;
			int result = CVCoreLib.BufferGetLength( Handle, dimension, out present);
			// A negative native result throws; the length is returned only on success.
			if( result < 0) { throw CvbException.FromCvbResult( result); }
			return present;
		}
		#endregion
	}
}
