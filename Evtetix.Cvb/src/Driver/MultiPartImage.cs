using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// Represents an grayscale, color or infrared image.
	/// </summary>
	/// <remarks>
	/// This class wraps a <see cref="IImageVPA"/> object.
	/// </remarks>
	public class MultiPartImage : StreamImage
	{
		/// <summary>
		/// Creates a new <see cref="IImageVPA"/> backed MultiPartImage from an existing VPA <see cref="Composite"/>.
		/// </summary>
		/// <param name="obj">Composite to create the image from.</param>
		/// <returns>The new image sharing the native object.</returns>
		public static MultiPartImage FromComposite( Composite obj)
		{
			if( obj == null) { throw new System.ArgumentNullException( "obj"); }
			// The constructor does not add a reference, so the share call afterwards gives the new
			// image its own reference and leaves the composite's reference intact.
			var present = new MultiPartImage( obj.Handle);
			ImgLib.ShareObject( present.Handle);
			return present;
		}

		internal MultiPartImage(System.IntPtr handle)
			: base( handle)
		{
			if( !ImgLib.IsImage( handle) ) { throw new System.ArgumentException( "Native handle is not an IImageVPA type"); }
			// Parts shares the same native object with a separate reference, so the image and
			// Parts each release their own reference.
			this.Parts = Composite.FromHandle( handle, ShareObject.Yes);
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose( disposing);
			if( disposing == true)
			{
				// Parts holds its own reference and must be disposed along with the image.
				this.Parts.Dispose();
			}
		}

		/// <summary>
		/// Gets the individual parts as <see cref="Composite"/>.
		/// </summary>
		public Composite Parts { get; private set; }
	}
}
