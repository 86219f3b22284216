/*
 * Converts an image to another pixel format: 8-bit unsigned, 16-bit unsigned or signed, 32-bit
 * signed, or 32-bit float. Every method rejects a null or disposed image first. It then gives
 * Processing.StandardProcessingImg a delegate that calls the matching native FoundationLib routine
 * on img.Handle and hands back the resulting handle through its out parameter.
 */
using System;

namespace Evtetix.Cvb.Foundation
{
	#region --- Enumerations ---
	#endregion
	
	#region --- Semi-hand-written methods ---
	public static class Convert
	{
		public static Image To8BppUnsigned(Image /*!*/ img)
		{
			// Checked before IsDisposed, so a null argument raises ArgumentNullException rather
			// than a NullReferenceException.
			if (img == null)
				throw new ArgumentNullException("img");
			// This check must come before the delegate runs, because the delegate reads
			// img.Handle.
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// The delegate captures img, and its return value and x go to StandardProcessingImg,
			// which builds the returned Image.
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertTo8BPPUnsigned(img.Handle, out x); });
		}
		public static Image To16BppUnsigned(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertTo16BPPUnsigned(img.Handle, out x); });
		}
		public static Image To16BppSigned(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertTo16BPPSigned(img.Handle, out x); });
		}
		public static Image To32BppSigned(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertTo32BPPSigned(img.Handle, out x); });
		}
		public static Image To32BppFloat(Image /*!*/ img)
		{
			if (img == null)
				throw new ArgumentNullException("img");
			if (img.IsDisposed)
				throw new ObjectDisposedException(img.GetType().Name);
			// The float conversion follows the same pattern, and only the native routine differs.
			return Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingImg(img, delegate(out IntPtr x) { return FoundationLib.ConvertTo32BPPFloat(img.Handle, out x); });
		}
	} // class
	#endregion

} // namespace
