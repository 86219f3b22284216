/*
 * BufferImage creates a second native image that reads the pixel memory of a device's current
 * image through that memory's base pointer or VPAT, rather than copying pixels. ImageLayout first
 * inspects the image's planes. LinearLayout is used when all planes share a data type and the same
 * X and Y increments and sit at equal address steps; it builds one native image over the lowest
 * plane address. In every other case NonlinearLayout builds one image per plane from its VPAT and
 * concatenates them. The BufferImage subscribes to the device's ObjectDisposing event, so
 * disposing the device also disposes the image.
 */
namespace Evtetix.Cvb.Driver
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using Evtetix.Cvb;
	using Evtetix.Cvb.Runtime.InteropServices;

	/// <summary>
	/// Represents an externally allocated image if generically created or a
	/// non-ringbuffer stream tuple.
	/// </summary>
	public class BufferImage : StreamImage
	{
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public abstract class ImageLayout
		{
			internal abstract IntPtr CloneImage(Image image);

			/// <summary>
			/// The linear layout is tried first; NonlinearLayout is the fallback whenever TryCreate
			/// returns false.
			/// </summary>
			public static ImageLayout FromImage(Image image)
			{
				LinearLayout ll;
				if (LinearLayout.TryCreate(image, out ll))
					return ll;
				return new NonlinearLayout(image);
			}

			internal static ImageLayout FromIMGHandle(IntPtr handle)
			{
				// The temporary HandleImage only lives for this call, so the wrapper is disposed
				// as soon as the layout has been read.
				using (var handleImage = new HandleImage(handle))
					return FromImage(handleImage);
			}

			internal IntPtr CloneIMGHandle(IntPtr handle)
			{
				using (var handleImage = new HandleImage(handle))
					return CloneImage(handleImage);
			}

			private sealed class LinearLayout : ImageLayout
			{
				public readonly IntPtr MemSize;
				public readonly IntPtr XInc;
				public readonly IntPtr YInc;
				public readonly IntPtr PlaneInc;
				public readonly Int32[] PlaneOrder;

				private LinearLayout(IntPtr memSize, IntPtr xInc, IntPtr yInc, IntPtr planeInc, Int32[] planeOrder)
				{
					MemSize = memSize;
					XInc = xInc;
					YInc = yInc;
					PlaneInc = planeInc;
					PlaneOrder = planeOrder;
				}

				private struct PlaneIndexPair
				{
					public IntPtr BasePtr;
					public Int32 PlaneIndex;
				}

				/// <summary>
				/// Fails when plane data types differ, a plane has no linear access, a plane's
				/// increments differ from plane 0's, or the plane base addresses are not evenly
				/// spaced.
				/// </summary>
				public static bool TryCreate(Image image, out LinearLayout layout)
				{
					layout = null;
					var planes = image.Planes;
					if (!planes.DataTypesIdentical)
						return false;
					var numPlanes = planes.Count;
					var la = new LinearAccessData[numPlanes];
					var index = new PlaneIndexPair[numPlanes];
					for (var i = 0; i < la.Length; i++)
					{
						var plane = planes[i];
						if (!plane.TryGetLinearAccess(out la[i]))
							return false;
						if (i > 0)
						{
							if (la[i].XInc != la[0].XInc ||
								la[i].YInc != la[0].YInc)
								return false;
						}
						index[i] = new PlaneIndexPair { BasePtr = la[i].BasePtr, PlaneIndex = i };
					}
					IntPtr planeInc = IntPtr.Zero;
					if (numPlanes > 1)
					{
						// Sorting by base address gives PlaneOrder. For example, interleaved
						// planes with bases p+2, p+1 and p sort to indices [2,1,0] with a step of
						// 1.
						Array.Sort(index, (lhs, rhs) => lhs.BasePtr.ToInt64().CompareTo(rhs.BasePtr.ToInt64()));
						var step = index[1].BasePtr.ToInt64() - index[0].BasePtr.ToInt64();
						for (var i = 2; i < numPlanes; i++)
							if (index[i].BasePtr.ToInt64() - index[i - 1].BasePtr.ToInt64() != step)
								return false;
						planeInc = new IntPtr(step);
					}
					// MemSize is the offset of the last byte plus its width. For example, 3
					// planes, planeInc 1, 640x480, XInc 3, YInc 1920 and 1 byte per pixel give 2 +
					// 479*1920 + 639*3 + 1 = 921600.
					layout = new LinearLayout(
						new IntPtr((numPlanes - 1) * planeInc.ToInt64() + (image.Height - 1) * Math.Abs(la[0].YInc.ToInt64()) + (image.Width - 1) * Math.Abs(la[0].XInc.ToInt64()) + planes[0].DataType.BytesPerPixel),
						la[0].XInc, la[0].YInc, planeInc,
						index.Select(p => p.PlaneIndex).ToArray());
					return true;
				}

				internal override IntPtr CloneImage(Image image)
				{
					if (image == null)
						throw new ArgumentNullException("image");
					// PlaneOrder[0] is the plane with the lowest address, so its base pointer
					// becomes the start of the new image's memory.
					var basePlane = image.Planes[PlaneOrder[0]];
					return Processing.StandardProcessing<IntPtr>(
						(out IntPtr handle) => ImgLib.CreateImageFromPointer(basePlane.GetLinearAccess().BasePtr, MemSize,
							image.Width, image.Height, PlaneOrder.Length, basePlane.DataType.NativeDescriptor,
							XInc, YInc, PlaneInc, PlaneOrder, (FinalReleaseCallback)null, IntPtr.Zero, out handle));
				}
			}

			private class NonlinearLayout : ImageLayout
			{
				public NonlinearLayout(Image image)
				{
				}

				private static IntPtr MakeImageFromPlane(ImagePlane plane)
				{
					var width = plane.Parent.Width;
					var height = plane.Parent.Height;
					var dataType = plane.DataType;
					var vpat = plane.Vpat;
					// The increments passed here are only used to create the image; its pixel
					// access comes from the VPAT entries copied in below.
					var memSize = new IntPtr((long)width * (long)height * dataType.BytesPerPixel);
					var handle = Processing.StandardProcessing<IntPtr>(
						(out IntPtr created) =>
							ImgLib.CreateImageFromPointer(vpat.BasePtr, memSize,
								width, height, 1, dataType.NativeDescriptor,
								new IntPtr(1), new IntPtr(height), IntPtr.Zero, new int[1],
								(FinalReleaseCallback)null, IntPtr.Zero, out created));
					try
					{
						IntPtr baseAddress, vpatAddress;
						ImgLib.GetImageVPA(handle, 0, out baseAddress, out vpatAddress);
						unsafe
						{
							var pVpatOut = (Vpat.Entry*)vpatAddress.ToPointer();
							var pVpatIn = (Vpat.Entry*)(void*)vpat.VpatPtr;
							// Max(width, height) VPAT entries are copied from the source plane
							// into the new image.
							var n = Math.Max(width, height);
							for (var i = 0; i < n; i++)
								pVpatOut[i] = pVpatIn[i];
						}
					}
					catch
					{
						// The freshly created handle is released before rethrowing, so a failed
						// VPAT copy leaves no native image behind.
						ImgLib.ReleaseObject(ref handle);
						throw;
					}
					return handle;
				}

				internal override IntPtr CloneImage(Image image)
				{
					var planes = image.Planes;
					if (planes.Count == 1)
						return MakeImageFromPlane(planes[0]);
					IntPtr[] imgs = null;
					try
					{
						imgs = planes.Select(MakeImageFromPlane).ToArray();
						// The concatenated image is returned, and the finally block releases each
						// per-plane handle it was built from.
						if (!ImgLib.CreateConcatenatedImage(imgs, new IntPtr(imgs.Length), true, out var result))
							throw new InsufficientMemoryException();
						return result;
					}
					finally
					{
						if (imgs != null)
						{
							foreach (var handle in imgs)
								ImgLib.ReleaseImage(handle);
						}
					}
				}
			}
		}

		private class HandleImage : Image
		{
			internal HandleImage(IntPtr handle)
				: base(handle, ShareObject.Yes, UseMemoryPressure.No) { }

			/// <summary>
			/// Releases the image.
			/// </summary>
			/// <param name="disposing">
			/// If true, release all resources. Otherwise, release unmanaged
			/// resources only.</param>
			protected override void Dispose(bool disposing)
			{
				try { Detach(); }
				catch { }
				base.Dispose(disposing);
			}
		}
		
		public BufferImage(Device device)
			: this(device, ImageLayout.FromIMGHandle(device.Handle))
		{
		}

		public BufferImage(Device device, ImageLayout layout)
			: base(layout.CloneIMGHandle(device.Handle))
		{
			Parent = device;
			device.ObjectDisposing += Parent_ObjectDisposing;
			
		}

		/// <summary>
		/// Releases the image.
		/// </summary>
		/// <param name="disposing">
		/// If true, release all resources. Otherwise, release unmanaged
		/// resources only.</param>
		protected override void Dispose(bool disposing)
		{
			// The handler is removed only on an explicit dispose while the device is still alive.
			if (disposing && !Parent.IsDisposed)
            {
				Parent.ObjectDisposing -= Parent_ObjectDisposing;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Disposing this image when its device is disposed keeps it from outliving the device that
		/// supplied its memory.
		/// </summary>
		void Parent_ObjectDisposing(INativeHandle sender)
		{
			this.Dispose();
		}

		public INativeHandle Parent { get; private set; }
	}
}
