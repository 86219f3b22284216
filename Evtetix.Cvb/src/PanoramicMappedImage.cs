using System;
using System.Diagnostics;
using System.Threading;

namespace Evtetix.Cvb
{
	/// <summary>
	/// PanoramicMappedImage derived class.
	/// Image that maps two images horizontally or vertically.
	/// </summary>
	public class PanoramicMappedImage : Image
	{
		/// <summary>
		/// Create a PanoramicMappedImage for two horizontally placed images.
		/// </summary>
		/// <param name="left">Left source image</param>
		/// <param name="right">Right source image</param>
		/// <returns>Created panorama image with horizontal orientation embedding two source images.</returns>
		public static PanoramicMappedImage CreateHorizontal(Image left, Image right)
		{
			if (left == null)
			{
				throw new ArgumentNullException("left");
			}

			if (right == null)
			{
				throw new ArgumentNullException("right");
			}

			// The first image always sits at the panorama origin. The second follows to the right
			// or below it.
			return Create(left, right, PanoramaDirection.Horizontal);
		}

		/// <summary>
		/// Create a PanoramicMappedImage for two vertically placed images.
		/// </summary>
		/// <param name="top">Top source image</param>
		/// <param name="bottom">Bottom source image</param>
		/// <returns>Created panorama image with vertical orientation embedding two source images.</returns>
		public static PanoramicMappedImage CreateVertical(Image top, Image bottom)
		{
			if (top == null)
			{
				throw new ArgumentNullException("top");
			}

			if (bottom == null)
			{
				throw new ArgumentNullException("bottom");
			}

			return Create(top, bottom, PanoramaDirection.Vertical);
		}

		/// <summary>
		///	Create a panorama with requested horizontal or vertical direction to place input images.
		/// </summary>
		/// <param name="image1">First source image</param>
		/// <param name="image2">Second source image</param>
		/// <param name="direction">Direction setting to place input images.</param>
		/// <returns></returns>
		private static PanoramicMappedImage Create(Image image1, Image image2, PanoramaDirection direction)
		{
			IntPtr hImage;
			if (!ImgLib.CreatePanoramicImageMap(image1.Handle, image2.Handle, (int)direction, out hImage))
			{
				// The native call reports only success or failure, so a fixed result code is
				// passed.
				throw CvbException.FromCvbResult(ErrorCodes.Error);
			}
			// Both sources are kept, because the panorama's buffers reference their data.
			return new PanoramicMappedImage(hImage, image1, image2);
		}

		/// <summary>
		/// Internal constructor
		/// </summary>
		/// <param name="handle">Handle to the native object</param>
		/// <param name="linkedImages">Linked images that are referenced by the internal buffers</param>
		private PanoramicMappedImage(IntPtr handle, params Image[] linkedImages)
			: base(handle)
		{
			// A params array is null only when a caller passes null explicitly.
			if (linkedImages == null)
			{
				throw new ArgumentNullException("linkedImages");
			}

			// Register for the dispose and update events of the linked images
			foreach (Image linkedImage in linkedImages)
			{
				// Disposing either source disposes the panorama. While these handlers are
				// attached, each source keeps the panorama reachable.
				linkedImage.ObjectDisposing += LinkedImage_ObjectDisposing;
				linkedImage.PixelContentChanged += LinkedImage_PixelContentChanged;
			}

			LinkedImages = linkedImages;
		}

		/// <summary>
		/// Releases the linked images.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Handlers are removed only on explicit disposal, not on the finalizer path.
			if (disposing)
			{
				// Unregister events
				foreach (Image linkedImage in LinkedImages)
				{
					linkedImage.PixelContentChanged -= LinkedImage_PixelContentChanged;
					linkedImage.ObjectDisposing -= LinkedImage_ObjectDisposing;
				}
			}
		}

		private void LinkedImage_ObjectDisposing(INativeHandle sender)
		{
			// This guard covers both sources disposing, or the panorama having been disposed
			// already.
			if (!IsDisposed)
			{
				Dispose();
			}
		}

		/// <summary>
		/// The counter marks an update that comes from a source, so OnPixelContentChanged does not
		/// send it back to the sources. A counter rather than a flag stays correct when several
		/// source updates overlap.
		/// </summary>
		private void LinkedImage_PixelContentChanged(object sender, RectEventArgs e)
		{
			// The variable is also used as lock to prevent updating linked images
			Interlocked.Increment(ref _linkedDataUpdateCount);

			try
			{
				OnPixelContentChanged(e.Area);
			}
			finally
			{
				// End of linked update
				Interlocked.Decrement(ref _linkedDataUpdateCount);
			}
		}

		/// <summary>
		/// Passes an update event down to all child images when this method is not called from
		/// one of the child images update events. If updating locking variable is set, its previous
		/// value must be zero, meaning that this update is the initial update, otherwise ignore the
		/// update.
		/// </summary>
		protected override void OnPixelContentChanged(Rect rect)
		{
			base.OnPixelContentChanged(rect);

			// Adding 0 is used as an atomic read of the counter.
			if (Interlocked.Add(ref _linkedDataUpdateCount, 0) == 0) // Check - if not in update
			{
				// Create origin relative rect for image1
				Rect rect1 = LinkedImages[0].Bounds;
				if (rect.IntersectsWith(rect1))
				{
					rect1.Intersect(rect);
					LinkedImages[0].RaisePixelContentChanged(rect1);
				}

				Rect rect2 = LinkedImages[1].Bounds;
				// This shifts image 2's bounds into panorama coordinates. Horizontally, with image
				// 1 640 wide, Left 0 becomes 640.
				MoveRightBottomRect(ref rect2);

				// Calculate the origin relative rect for image2
				if (rect.IntersectsWith(rect2))
				{
					// Restrict update area to area relative to this images origin
					rect2.Intersect(rect);
					// A factor of -1 shifts the clipped area back, so it is relative to image 2's
					// own origin.
					MoveRightBottomRect(ref rect2, -1);
					LinkedImages[1].RaisePixelContentChanged(rect2);
				}
			}
		}

		/// <summary>
		///	Move the rectangle to the right right/bottom image (whether horizontal/vertical direction is specified).
		/// </summary>
		private void MoveRightBottomRect(ref Rect bounds, int negateFactor = 1)
		{
			// Direction is not stored. It is inferred from height: a panorama taller than the
			// first source counts as vertical.
			if (Direction == PanoramaDirection.Horizontal)
			{
				bounds.Left += negateFactor * LinkedImages[0].Width;
				bounds.Right += negateFactor * LinkedImages[0].Width;
			}
			else // direction == PanoramaDirection.Vertical
			{
				bounds.Top += negateFactor * LinkedImages[0].Height;
				bounds.Bottom += negateFactor * LinkedImages[0].Height;
			}
		}

		/// <summary>
		/// Gets the original images of this panorama image.
		/// </summary>
		public Image[] LinkedImages { get; private set; }


		/// <summary>
		/// Return what direction is used to place input images within a panorama.
		/// </summary>
		public PanoramaDirection Direction => Height > LinkedImages[0].Height ? PanoramaDirection.Vertical : PanoramaDirection.Horizontal;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _linkedDataUpdateCount;
	}
}
