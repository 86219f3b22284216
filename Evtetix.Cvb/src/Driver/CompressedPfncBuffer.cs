using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// Wraps compressed PFNC data e.g. Mono12P, BayerRG10p etc.
	/// in an <see cref="Buffer"/> and also provides the compressed type.
	/// </summary>
	/// <remarks>
	/// CVB properly supplies callers with <see cref="ICompressedPfncBuffer"/>
	/// when provided with encoded data by the supplying device driver.
	/// Please use this class as is for the intended purpose;
	/// never construct an instance yourselves or use it as surrogate for other types.
	/// </remarks>
	public sealed class CompressedPfncBuffer : PfncBuffer, ICompressedPfncBuffer
	{
		/// <summary>
		/// Creates a new <see cref="CompressedPfncBuffer"/> from the given <paramref name="handle"/>.
		/// </summary>
		/// <param name="handle">Native handle</param>
		/// <param name="doShare">Pass <see cref="ShareObject.Yes"/> to share <paramref name="handle"/>.
		/// Pass <see cref="ShareObject.No"/> to not share. Ownership is taken over.</param>
		/// <returns>An .NET-based <see cref="CompressedPfncBuffer"/> referencing the native handle.</returns>
		public static CompressedPfncBuffer FromHandle(System.IntPtr handle, ShareObject doShare)
		{
			// With Yes, the native object is shared so the caller keeps its own reference. With
			// No, the new wrapper takes over the caller's reference.
			if( doShare == ShareObject.Yes) { ImgLib.ShareObject( handle); }
			return new CompressedPfncBuffer( handle);
		}

		internal CompressedPfncBuffer(System.IntPtr handle)
			: base( handle)
		{
			// The base constructor has already checked for a PFNC buffer. This adds the compressed
			// check, so a plain PFNC handle is refused.
			if( !CVCoreLib.IsCompressedPfncBuffer( handle) ) { throw new System.ArgumentException( "Native handle is not an ICompressedPfncBuffer type"); }
		}

		#region ICompressedPfncBuffer Member
		/// <summary>
		/// Gets the <see cref="Driver.CompressionType"/> property of this <see cref="ICompressedPfncBuffer"/> type..
		/// </summary>
		public CompressionType CompressionType
		{
			get
			{
				if( IsDisposed == true) { throw new ObjectDisposedException( GetType().Name); }
				int present;
				int result = CVCoreLib.BufferGetCompressedType( Handle, out present);
				if( result < 0) { throw CvbException.FromCvbResult( result); }
				// The native code is cast straight to the enum, so a code without a named member
				// comes through as an unnamed value.
				return (CompressionType)present;
			}
		}
		#endregion
	}
}
