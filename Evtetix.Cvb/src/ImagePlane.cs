using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Plane of an Image
	/// </summary>
    [DebuggerDisplay("DT = {DataType}")]
    public readonly partial struct ImagePlane
	{
#pragma warning disable RCS1205
		/// <summary>
		/// Parent image
		/// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly Image _parent;

		/// <summary>
		/// Plane Number
		/// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly int _plane;
#pragma warning restore RCS1205

		#region --- Constructors ---

		/// <summary>
		/// Creates a plane form a given image
		/// </summary>
		/// <param name="parent">Parent image</param>
		/// <param name="plane">Plane number of the image</param>
		internal ImagePlane(Image parent, int plane)
		{
			_parent = parent;
			_plane = plane;
		}

		#endregion


		#region --- Public Properties ---

		/// <summary>
		/// Returns the parent of the image plane
		/// </summary>
		public Image Parent => _parent;
		/// <summary>
		/// Image Plane Number
		/// </summary>
		public int Plane => _plane;
		/// <summary>
		/// Binarypixel band encoding type of the image 
		/// </summary>
        public DataType DataType
        {
			get
            {
				// A zero handle means the parent image is disposed; it is checked before the
				// native query.
				if (_parent.Handle == IntPtr.Zero)
                {
					throw new ObjectDisposedException(_parent.GetType().Name);
				}

				return new DataType(ImgLib.ImageDatatype(_parent.Handle, _plane));
            }
        }

        /// <summary>
        /// VPAT for addressing the pixels of the image
        /// </summary>
        public Vpat Vpat
        {
            get
            {
                // A new Vpat is built on every read.
                return new Vpat(_parent, _plane);
            }
        }
		#endregion


		#region --- Memory support (Pointers / (V)PAT) ---

        /// <summary>
        /// Return <see langword="true"/> if the image plane supports linear access to the pixel data
        /// </summary>
        /// <param name="access">Access parameters</param>
        public bool TryGetLinearAccess(out LinearAccessData access)
		{
			// A disposed image throws instead of returning false.
			if (_parent.Handle == IntPtr.Zero)
			{
				throw new ObjectDisposedException(_parent.GetType().Name);
			}
			var basePtr = IntPtr.Zero;
			var xInc = IntPtr.Zero;
			var yInc = IntPtr.Zero;
			if (UtilitiesLib.GetLinearAccess(_parent.Handle, _plane, ref basePtr, ref xInc, ref yInc))
            {
                access = new LinearAccessData(basePtr, xInc, yInc);
                return true;
            }

            // Without linear access the result is default, with all pointers zero.
            access = default;
            return false;
		}

        /// <summary>
        /// Return <see langword="true"/> if the image plane supports linear access to the pixel data and matches the expected data type
        /// </summary>
        /// <param name="access">Access parameters</param>
        public bool TryGetLinearAccess<T>(out LinearAccessData<T> access) where T: struct
		{
			// Consistency check
			if (Marshal.SizeOf(typeof(T)) != DataType.BytesPerPixel)
			{
				// The size of T is checked before linear access is tried, so a mismatched T throws
				// even on a plane without linear access. Example: ushort (2 bytes) on a plane with
				// one byte per pixel.
				throw new InvalidOperationException(Properties.Messages.ImageFormatNotSupported + ": " + typeof(T).Name + " !~ " + DataType);
			}
			if (!TryGetLinearAccess(out var access2))
			{
				access = default;
				return false;
			}

			// Same base address and increments, only typed as T.
			access = new LinearAccessData<T>(access2.BasePtr, access2.XInc, access2.YInc);
			return true;
		}

        /// <summary>
        /// Retrieve linear access to the image plane
		/// </summary>
		public LinearAccessData GetLinearAccess()
        {
            // Unlike TryGetLinearAccess, missing linear access is an error here, raised as
            // CvbException.
            if (!TryGetLinearAccess(out var access))
                throw CvbException.FromCvbResult(ErrorCodes.LinearOnly, 
                                                 string.Format(Properties.Messages.LinearOnly, "Linear Access"));
            return access;
        }

        /// <summary>
        /// Retrieve linear access to the image plane and checks consistency with marshalable type <see cref="T"/>
        /// </summary>
        public LinearAccessData<T> GetLinearAccess<T>() where T : struct
        {
			if (!TryGetLinearAccess<T>(out var access)) 
                throw CvbException.FromCvbResult(ErrorCodes.LinearOnly,
                                                 string.Format(Properties.Messages.LinearOnly, "Linear Access"));
            return access;
        }

        /// <summary>
        /// Retrieve VPAT access to the image plane and checks consistency with marshalable type <see cref="T"/>
        /// </summary>
        public VpatAccessData<T> GetVPATAccess<T>() where T : struct
        {
            // Consistency check
            if (Marshal.SizeOf(typeof(T)) != DataType.BytesPerPixel)
            {
                throw new InvalidOperationException(Properties.Messages.ImageFormatNotSupported + ": " + typeof(T).Name + " !~ " + DataType);
            }
            // VPAT access needs no linear layout; only the size of T is checked.
            return new VpatAccessData<T>(Vpat);
        }

		/// <summary>
		/// Provides direct access to the underlying image information.
		/// </summary>
		/// <param name="lockMode">Specifies the kind of lock to utilize</param>
		/// <returns>Returns a <see cref="ImageData"/> container that allows non-protected informations to be accessed until it is disposed</returns>
		public ImageData GetLockedAccess(ImageDataLockMode lockMode)
		{
			// The returned ImageData holds the image lock until it is disposed; threads needing a
			// conflicting lock wait until then.
			return new ImageData(this, lockMode);
		}

        /// <summary>
        /// Enumerates the pointers of all pixels.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IEnumerable<IntPtr> AllPixels => new PixelPointerEnum(this);

        /// <summary>
        /// Returns the pixel pointers (in row order) for all pixels in <paramref name="aoi"/> inside the image
        /// </summary>
        /// <param name="aoi">Area of interest</param>
        /// <seealso cref="AllPixels"/>
        public IEnumerable<IntPtr> GetAllPixelsIn(Area2D aoi)
        {
            // The library is told to honour the area's coordinate system only when it is
            // ImageCoordinates.
            return GetAreaPixelPointers(aoi, aoi.CoordinateSystem == CoordinateSystemType.ImageCoordinates);
        }

        /// <summary>
        /// Returns the pixel pointers (in row order) for all pixels in <paramref name="aoi"/> inside the image (default coordinate system is ImageCoordinates)
        /// </summary>
        /// <param name="aoi">(Rectangular) area of interest</param>
        /// <seealso cref="GetAllPixelsIn(Area2D)"/>
        /// <seealso cref="AllPixels"/>
        public IEnumerable<IntPtr> GetAllPixelsIn(Rect aoi)
        {
            return GetAreaPixelPointers(new Area2D(aoi), aoi.CoordinateSystem == CoordinateSystemType.ImageCoordinates);
        }

        private IntPtr[] GetAreaPixelPointers(Area2D aoi, bool useCoordinateSystem)
        {
            // All pointers are gathered into an array before returning; they are raw addresses
            // into the image memory and are valid only as long as that memory is.
            var list = new List<IntPtr>();

            var callback = new PixelUnaryCallback((_, pPixel, x, y) =>
             {
                 list.Add(pPixel);
                 return true;
             });

            // A negative result signals that the scan failed and is reported through SystemInfo.
            if (ImgLib.ScanPlaneUnary(Parent.Handle, Plane, aoi, 1000, useCoordinateSystem, callback, null, null, IntPtr.Zero) < 0)
            {
                SystemInfo.ThrowLastError(true);
            }

            return list.ToArray();
        }


        private readonly partial struct PixelPointerEnum : IEnumerable<IntPtr>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly ImagePlane parent_;

            public PixelPointerEnum(ImagePlane parent)
            {
                parent_ = parent;
            }

            public IEnumerator<IntPtr> GetEnumerator()
            {
                // The access mode is chosen on each GetEnumerator call, not when the enumerable is
                // created; linear access is preferred and VPAT is the fallback. Both walk the
                // parent image's full Size.
                if (parent_.TryGetLinearAccess(out var access))
                {
                    return new LinearEnumerator(access, parent_.Parent.Size);
                }
                else
                {
                    return new VpatEnumerator(parent_.Vpat, parent_.Parent.Size);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<IntPtr>)this).GetEnumerator();
            }

            private sealed partial class LinearEnumerator : IEnumerator<IntPtr>
            {
                private readonly long xInc_;
                private readonly long yInc_;
                private readonly long lineOffset_;
                private readonly unsafe byte* pBase_;
                private unsafe byte* pLine_;
                private readonly unsafe byte* pLineEnd_;
                private unsafe byte* pPix_;
                private unsafe byte* pPixEnd_;

                /// <summary>
                /// Current is a raw pixel address, not the pixel value.
                /// </summary>
                public unsafe IntPtr Current => (IntPtr)pPix_;

                /// <summary>
                /// The pointers lead into image memory owned by the image, so there is nothing to
                /// release.
                /// </summary>
                public void Dispose()
                {
                    
                }

                object IEnumerator.Current => Current;
            }

            private sealed partial class VpatEnumerator : IEnumerator<IntPtr>
            {
                private readonly IntPtr[] yOffsets_;
                private readonly IntPtr[] xOffsets_;

                private readonly unsafe byte *pBase_;
                private unsafe byte *pLine_;
                private Point2D location_;

                /// <summary>
                /// Only managed offset arrays are held, so there is nothing to release.
                /// </summary>
                public void Dispose()
                {

                }

                object IEnumerator.Current => Current;
            }
        }

        #endregion


        #region --- Fast Copy Methods ---

        /// <summary>
        /// Copies the pixel of this image plane to the target plane
        /// </summary>
        /// <param name="targetPlane">The target plane to copy to</param>
        public void CopyTo(ImagePlane targetPlane)
        {
            // Copies the whole plane to the target's top-left corner.
            CopyTo(targetPlane, Parent.Bounds, Point2D.Empty);
        }

        /// <summary>
        /// Copies the pixel of this image plane (given by its source rectangle) to the target plane (given by the target position)
        /// </summary>
        /// <param name="targetPlane">The target plane to copy to</param>
        /// <param name="sourceRect">Source rectangle</param>
		/// <param name="targetPosition">Target position (left/top corner where the source rectangle will be placed)</param>
		public void CopyTo(ImagePlane targetPlane, Rect sourceRect, Point2D targetPosition)
        {
            // The disposed check covers the source image; failures of the native copy are raised
            // through SystemInfo.
            if (_parent.Handle == IntPtr.Zero)
            {
                throw new ObjectDisposedException(_parent.GetType().Name);
            }

            // The rectangle goes to the library as its four edges and the target position as the
            // top-left corner.
            if (!ImgLib.CopyImageRect(Parent.Handle, targetPlane.Parent.Handle, 
                                      _plane, targetPlane._plane, 
                                      sourceRect.Left, sourceRect.Top, sourceRect.Right, sourceRect.Bottom, targetPosition.X, targetPosition.Y))
			{
                SystemInfo.ThrowLastError(true);
            }
        }

        /// <summary>
		/// Read pixel value
		/// </summary>
		/// <param name="position">Point</param>
        public double GetPixel(Point2D position)
		{
			return GetPixel(position.X, position.Y);
		}

		/// <summary>
		/// Initialize image with value
		/// </summary>
		/// <param name="value">Initial Pixel Value</param>
        public void Initialize(double value)
        {
            // Checked here as well because Parent.Bounds is read before the overload's own check
            // could run.
            if (_parent.IsDisposed)
			{
                throw new ObjectDisposedException(_parent.GetType().Name);
            }
            Initialize(new Area2D(Parent.Bounds), value);
        }

		/// <summary>
		/// Initialize a rectangular area with value
		/// </summary>
		/// <param name="area">Rectangle to initialize</param>
		/// <param name="value">Initial Pixel Value</param>
        public void Initialize(Area2D area, double value)
        {
            if (_parent.IsDisposed)
			{
                throw new ObjectDisposedException(_parent.GetType().Name);
			}

			// value is passed as a double whatever the plane's data type.
			var result = ImgLib.InitializeImageAreaEx(Parent.Handle, _plane, area, value);
            if (!result)
            {
                SystemInfo.ThrowLastError(true);
            }
		}

        /// <summary>
        /// Creates a "mapped" image (i.e., an image sharing the same memory)
        /// </summary>
        /// <returns>Mapped image</returns>
        public MappedImage Map()
        {
            if (_parent.Handle == IntPtr.Zero)
			{
                throw new ObjectDisposedException(_parent.GetType().Name);
            }
			IntPtr map = IntPtr.Zero;
			// The mapped image shares this plane's memory, so writes through either one are seen
			// by the other.
			var result = ImgLib.CreateImageSubList(Parent.Handle, _plane, 1, true, out map);
            if (!result)
            {
                SystemInfo.ThrowLastError(true);
            }
            return new MappedImage(map, Runtime.InteropServices.ShareObject.Yes, new[] { this });
        }

        #endregion
    }
}
