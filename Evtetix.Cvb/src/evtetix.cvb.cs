using Evtetix.Cvb.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb {
    /// <summary>
    /// Defines a rectangle with point of origin P0[Left, Top] and
    /// end point P1[Right = Left + Width - 1, Bottom = Top + Height - 1].
    /// The members Width and Height are the length of the rectangle in
    /// the coordinte system.
    /// </summary>
    public struct RectD : IAreaOfInterest {
        /// <summary>
        /// Initializes a new instance of the <see cref="RectD"/> structure with the specified location and size. 
        /// </summary>
        /// <param name="left">The x-coordinate of the  point of origin.</param>
        /// <param name="top">The y-coordinate of the  point of origin.</param>
        /// <param name="right">The x-coordinate of the  end point.</param>
        /// <param name="bottom">The y-coordinate of the  end point.</param>
        public RectD(double left, double top, double right, double bottom) {
            // Edges are stored as given; nothing here enforces Left <= Right or Top <= Bottom.
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RectD"/> structure with the specified location and size. 
        /// </summary>
        /// <param name="location">The location of the point of orign.</param>
        /// <param name="size">The width and height of this rectangle.</param>
        public RectD(Point2Dd location, Size2Dd size) : this(location.X, location.Y, location.X + size.Width - 1.0, location.Y + size.Height - 1.0) {
        }

        /// <summary>
        /// Gets or sets the x-coordinate of the point of origin.
        /// </summary>
        public double Left;

        /// <summary>
        /// Gets or sets the y-coordinate of the point of origin.
        /// </summary>
        public double Top;

        /// <summary>
        /// Gets or sets the x-coordinate of the end point.
        /// </summary>
        public double Right;

        /// <summary>
        /// Gets or sets the y-coordinate of the end point.
        /// </summary>
        public double Bottom;

        /// <summary>
        /// Gets or sets the width of this rectangle.
        /// </summary>
        public double Width {
            // Right is inclusive: Left 10 and Right 14 give a width of 5.
            get => Right - Left + 1.0;
            // Keeps Left fixed and moves Right; a width of 0 puts Right at Left - 1.
            set => Right = Left + value - 1.0;
        }

        /// <summary>
        /// Gets or sets the height of this rectangle.
        /// </summary>
        public double Height {
            get => Bottom - Top + 1.0;
            set => Bottom = Top + value - 1.0;
        }

        /// <summary>
        /// Gets or sets the point of origin.
        /// </summary>
        public Point2Dd Location {
            get => new Point2Dd(Left, Top);
            set {
                // Right and Bottom are computed before Left and Top change, because Width and
                // Height read the old Left and Top. Moving a 5x3 rectangle at (10, 20) to (0, 0)
                // gives Right 4 and Bottom 2; with the other order the size would change.
                Right = value.X + Width - 1.0;
                Bottom = value.Y + Height - 1.0;
                Left = value.X;
                Top = value.Y;
            }
        }

        /// <summary>
        /// Tests whether this RectD structure has width and height of 0.
        /// </summary>
        public bool IsEmpty => Width.Equals(0.0) && Height.Equals(0.0);

        /// <summary>
        /// Determines if the specified point is contained within this rectangle.
        /// </summary>
        /// <param name="pt">The point to test.</param>
        public bool Contains(Point2Dd pt) => pt.X >= Left && pt.Y >= Top && pt.X <= Right && pt.Y <= Bottom;

        /// <summary>
        /// Determines if the specified point is contained within this rectangle.
        /// </summary>
        /// <param name="x">The x-coordinate of the point to test.</param>
        /// <param name="y">The y-coordinate of the point to test.</param>
        public bool Contains(double x, double y) => Contains(new Point2Dd(x, y));

        /// <summary>
        /// Determines if this rectangle intersects with rect.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        public bool IntersectsWith(RectD rect) => !Intersect(this, rect).IsEmpty;

        /// <summary>
        /// Creates a rectangle the represents the intersection between this rectangle and rect.
        /// </summary>
        /// <param name="rect">The rectangle to intersect.</param>
        public void Intersect(RectD rect) => this = Intersect(this, rect);

        /// <summary>
        /// Creates a rectangle the represents the intersection between a and b.
        /// </summary>
        /// <param name="a">The first rectangle to intersect.</param>
        /// <param name="b">The second rectangle to intersect.</param>
        public static RectD Intersect(RectD a, RectD b) {
            // Inverted inputs (Left > Right or Top > Bottom) are first reordered, so the result
            // never depends on which corner was given first.
            RectD absoluteA = new RectD(Math.Min(a.Left, a.Right), Math.Min(a.Top, a.Bottom),
                Math.Max(a.Left, a.Right), Math.Max(a.Top, a.Bottom));
            RectD absoluteB = new RectD(Math.Min(b.Left, b.Right), Math.Min(b.Top, b.Bottom),
                Math.Max(b.Left, b.Right), Math.Max(b.Top, b.Bottom));
            double a_left = Math.Max(absoluteA.Left, absoluteB.Left);
            double a_top = Math.Max(absoluteA.Top, absoluteB.Top);
            double a_right = Math.Min(absoluteA.Right, absoluteB.Right);
            double a_bottom = Math.Min(absoluteA.Bottom, absoluteB.Bottom);
            // Equal edges also give Empty, so an overlap of one column or one row is reported as
            // no intersection. Callers such as IntersectsWith inherit this rule.
            if (a_left >= a_right || a_top >= a_bottom)
                return Empty;
            return new RectD(a_left, a_top, a_right, a_bottom);
        }

        /// <summary>
        /// Creates a rectangle the represents the union of a and b.
        /// </summary>
        /// <param name="a">The first rectangle to form the union.</param>
        /// <param name="b">The second rectangle to form the union.</param>
        public static RectD Union(RectD a, RectD b) => new RectD(Math.Min(a.Left, b.Left), Math.Min(a.Top, b.Top),
            Math.Max(a.Right, b.Right), Math.Max(a.Bottom, b.Bottom));

        /// <summary>
        /// Creates a rectangle with the specified edge locations.
        /// </summary>
        /// <param name="left">The x-coordinate of the origin.</param>
        /// <param name="top">The y-coordinate of the origin.</param>
        /// <param name="right">The x-coordinate of the end point.</param>
        /// <param name="bottom">The y-coordiante of the end point.</param>
        public static RectD FromLTRB(double left, double top, double right, double bottom) => new RectD(left, top, right, bottom);

        /// <summary>
        /// Represents an empty rectangle.
        /// </summary>
        public static readonly RectD Empty = new RectD(0.0, 0.0, -1.0, -1.0);

        /// <summary>
        /// Tests whether two RectD structures have different Origin or Width or Height.
        /// </summary>
        /// <param name="lhs"> A rectangle to test.</param>
        /// <param name="rhs"> A rectangle to test.</param>
        public static bool operator !=(RectD lhs, RectD rhs) => lhs.Left != rhs.Left || lhs.Top != rhs.Top || lhs.Right != rhs.Right || lhs.Bottom != rhs.Bottom;

        /// <summary>
        /// Tests whether two RectD structures have equal Origin and Width and Height.
        /// </summary>
        /// <param name="lhs"> A rectangle to test.</param>
        /// <param name="rhs"> A rectangle to test.</param>
        public static bool operator ==(RectD lhs, RectD rhs) => !(lhs != rhs);

        /// <summary>
        /// Compares the specified Object with this Object.
        /// </summary>
        /// <param name="obj">Specifies the Object to compare.</param>
        public override bool Equals(object obj) {
            if (!(obj is RectD))
                return false;

            RectD rect = (RectD)obj;
            // Exact double comparison of all four edges.
            return rect.Left == this.Left && rect.Top == this.Top && rect.Right == this.Right && rect.Bottom == this.Bottom;
        }

        /// <summary>
        /// Returns a hash value for a specified object.
        /// </summary>
        public override int GetHashCode()
            => base.GetHashCode();

        /// <summary>
        /// Gets a human-readable string the users the values of this class.
        /// </summary>
        public override string ToString() => $"[l={Left}; t={Top}; r={Right}; b={Bottom}]";

        /// <summary>
        /// Provide implicit conversion between Rect and RectD.
        /// </summary>
        /// <param name="rect">The Rect to implicit convert to RectD.</param>
        public static implicit operator RectD(Rect rect) => new RectD(rect.Left, rect.Top, rect.Right, rect.Bottom);

        #region IAreaOfInterest Members
        public CoordinateSystemType CoordinateSystem => CoordinateSystemType.PixelCoordinates;
        /// <summary>
        /// Uses the inclusive Width and Height; RectD(0, 0, 9, 4) has an area of 10 * 5 = 50.
        /// </summary>
        public double Area => Width * Height;
        #endregion
    }
}

namespace Evtetix.Cvb {
    /// <summary>
    /// A lower and an upper limit of a valid value range.
    /// </summary>
    /// <typeparam name="TValue">The type of the <see cref="Min"/> and <see cref="Max"/> value.</typeparam>
    public struct ValueRange<TValue> where TValue : IComparable<TValue> {
        TValue _min;
        TValue _max;

        /// <summary>
        /// Creates a value range.
        /// </summary>
        /// <param name="min">The minimum valid value.</param>
        /// <param name="max">The maximum valid value.</param>
        public ValueRange(TValue min, TValue max) {
            // Equal bounds are allowed and give a range that holds a single value.
            if (min.CompareTo(max) > 0) {
                throw new ArgumentException(string.Format(Properties.Messages.UnsupportedValue, min, "<= " + max));
            }
            _min = min;
            _max = max;
        }

        /// <summary>
        /// The minimum allowed value.
        /// </summary>
        /// <exception cref="System.ArgumentException"><paramref name="value"/> is greater than <see cref="Max"/>.</exception>
        public TValue Min {
            get => _min;
            set {
                // Min is checked against the current Max, and Max against the current Min. To move
                // [0, 10] to [20, 30], set Max first and then Min; the other order throws.
                if (value.CompareTo(_max) > 0) {
                    throw new ArgumentException(string.Format(Properties.Messages.UnsupportedValue, value, "<= " + _max));
                }
                _min = value;
            }
        }

        /// <summary>
        /// The maximum allowed value.
        /// </summary>
        /// <exception cref="System.ArgumentException"><paramref name="value"/> is less than <see cref="Min"/>.</exception>
        public TValue Max {
            get => _max;
            set {
                if (value.CompareTo(_min) < 0) {
                    throw new ArgumentException(string.Format(Properties.Messages.UnsupportedValue, value, ">= " + _min));
                }
                _max = value;
            }
        }

        /// <summary>
        /// Tests whether <paramref name="val"/> lies between the <see cref="Min"/> boundary and the <see cref="Max"/> boundary.
        /// </summary>
        /// <param name="val">The value to test.</param>
        /// <returns></returns>
        bool Contains(TValue val) => val.CompareTo(_min) >= 0 && val.CompareTo(_max) <= 0;

        /// <summary>
        /// Returns a hash value for a specified object.
        /// </summary>
        public override int GetHashCode()
            => base.GetHashCode();

        /// <summary>
        /// Compares the specified Object with this Object.
        /// </summary>
        /// <param name="obj">Specifies the Object to compare.</param>
        public override bool Equals(object obj) {
            if (obj == null || obj.GetType() != GetType())
                return false;
            // Equality goes through CompareTo, not Equals, so two bounds that compare as 0 count
            // as equal.
            return this == (ValueRange<TValue>)obj;
        }

        /// <summary>
        /// Tests whether two <see cref="ValueRange{T}"/> structures have the same Min and Max members.
        /// </summary>
        /// <param name="lhs"> A value range to test.</param>
        /// <param name="rhs"> A value range to test.</param>
        public static bool operator ==(ValueRange<TValue> lhs, ValueRange<TValue> rhs) => lhs.Min.CompareTo(rhs.Min) == 0 && lhs.Max.CompareTo(rhs.Max) == 0;

        /// <summary>
        /// Tests whether two <see cref="ValueRange{T}"/> structures have different Min or Max members.
        /// </summary>
        /// <param name="lhs"> A value range to test.</param>
        /// <param name="rhs"> A value range to test.</param>
        public static bool operator !=(ValueRange<TValue> lhs, ValueRange<TValue> rhs) => !(lhs == rhs);
    }
}

namespace Evtetix.Cvb {
    /// <summary>
    /// Describes the data layout of a vpat.
    /// </summary>
    /// <seealso cref="Vpat.VpatLayout"/>
    /// <seealso cref="Vpat.XVpatLayout"/>
    /// <seealso cref="Vpat.YVpatLayout"/>
    [DebuggerDisplay("Layout = {VpatLayout}")]
    public struct Vpat {
        
        internal const Int32 VpatFringe = 4;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly IntPtr pbase_;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly IntPtr pvpat_;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly Image parent_;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly Int32 plane_;

        internal Vpat(Image parent, Int32 plane) {
            parent_ = parent;
            plane_ = plane;
            // A failed table lookup throws at construction, so a Vpat that exists always holds the
            // base and table pointers returned for this plane.
            if (!ImgLib.GetImageVPA(parent_.Handle, plane, out pbase_, out pvpat_))
                throw new AccessViolationException(string.Format(Properties.Messages.EntityInaccessible, "VPAT"));
        }

        internal VpatLayout AnalyzeXVpat() {
            IntPtr xEntry = IntPtr.Zero;
            var vt = UtilitiesLib.AnalyseXVPAT(parent_.Handle, plane_, ref xEntry);

            // A zero entry overrides whatever code the analysis returned and forces Confuse.
            if (xEntry == IntPtr.Zero)
                vt = (Int32)VpatLayout.Confuse;

            switch (vt) {
                case 0: return VpatLayout.Confuse;
                case 1: return VpatLayout.LinearWithDataType;
                case 2:
                    // With code 2, the sign of the returned entry decides the direction: positive
                    // means Linear, negative means ReverseLinear. Zero was already turned into
                    // Confuse above.
                    if (xEntry.ToInt64() > 0) return VpatLayout.Linear;
                    return VpatLayout.ReverseLinear;
            }

            // Any code outside 0 to 2 throws instead of guessing a layout.
            throw new Exception(Properties.Messages.Unexpected);
        }

        /// <summary>
        /// Analyzes the Y-part of the vpat data for known layouts and returns the recognized (or not).
        /// </summary>
        internal VpatLayout AnalyzeYVpat() {
            IntPtr yEntry = IntPtr.Zero;
            Int32 vt = UtilitiesLib.AnalyseYVPAT(parent_.Handle, plane_, ref yEntry);

            if (yEntry == IntPtr.Zero)
                vt = (Int32)VpatLayout.Confuse;

            // Unlike the x analysis, the y analysis reports the direction through separate codes,
            // 2 and 3, so the entry's sign is not checked here.
            switch (vt) {
                case 0: return VpatLayout.Confuse;
                case 1: return VpatLayout.LinearWithDataType;
                case 2: return VpatLayout.Linear;
                case 3: return VpatLayout.ReverseLinear;
            }

            // Any code outside 0 to 3 throws.
            throw new Exception(Properties.Messages.Unexpected);
        }

        /// <summary>
        /// Gets the layout type of the x-part of the vpat data.
        /// </summary>
        public VpatLayout XVpatLayout => AnalyzeXVpat();

        /// <summary>
        /// Gets the layout type of the y-part of the vpat data.
        /// </summary>
        public VpatLayout YVpatLayout => AnalyzeYVpat();

        /// <summary>
        /// Gets the layout type of the vpat data.
        /// </summary>
        public VpatLayout VpatLayout {
            get {
                // Each read of XVpatLayout and YVpatLayout runs the native analysis again; nothing
                // is cached.
                VpatLayout xLayout = XVpatLayout;
                VpatLayout yLayout = YVpatLayout;

                // if even OneofBoth is confused we are confused
                if (xLayout == VpatLayout.Confuse || yLayout == VpatLayout.Confuse)
                    return VpatLayout.Confuse;
                // Confuse takes precedence; after that, Linear in either direction makes the whole
                // layout Linear.
                if (xLayout == VpatLayout.Linear || yLayout == VpatLayout.Linear)
                    return VpatLayout.Linear;
                if (xLayout == VpatLayout.ReverseLinear && yLayout == VpatLayout.ReverseLinear)
                    return VpatLayout.ReverseLinear;
                if (xLayout == VpatLayout.LinearWithDataType && yLayout == VpatLayout.LinearWithDataType)
                    return VpatLayout.LinearWithDataType;
                // Mixed results that are not covered above, for example X LinearWithDataType with
                // Y ReverseLinear, also report Linear.
                return VpatLayout.Linear;
            }
        }

        /// <summary>
        /// Gets the rotation type of the image data.
        /// </summary>
        /// <seealso cref="VpatRotation"/>
        public VpatRotation Rotation {
            get {
                int rotation;
                int result = UtilitiesLib.AnalyzeVPATRotation(parent_.Handle, plane_, out rotation);
                // A negative native result is turned into an exception; otherwise the raw value is
                // cast to VpatRotation unchecked.
                if (result < 0)
                    throw CvbException.FromCvbResult(result);

                return (VpatRotation)rotation;
            }
        }

        internal enum VpatDirection {
            X,
            Y
        }

        public struct Entry {
            public IntPtr OffsetX { get; set; }
            public IntPtr OffsetY { get; set; }
        }

        /// <summary>
        /// Gets the vpat data for the x-direction as unsafe pointer
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IntPtrIndexer XEntry => new IntPtrIndexer(this, VpatDirection.X);

        /// <summary>
        /// Gets the vpat data for the y-direction as unsafe pointer
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IntPtrIndexer YEntry => new IntPtrIndexer(this, VpatDirection.Y);

        /// <summary>
        /// Gets the vpat data for the x-direction as integer
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IntIndexer IntXEntry => new IntIndexer(this, VpatDirection.X);

        /// <summary>
        /// Gets the vpat data for the y-direction as integer
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IntIndexer IntYEntry => new IntIndexer(this, VpatDirection.Y);

        /// <summary>
        /// Gets the vpat data for the x-direction as 64 bit value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public LongIndexer LongXEntry => new LongIndexer(this, VpatDirection.X);

        /// <summary>
        /// Gets the vpat data for the y-direction as 64 bit value
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public LongIndexer LongYEntry => new LongIndexer(this, VpatDirection.Y);

        public IntPtr BasePtr => pbase_;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] public IntPtr VpatPtr => pvpat_;

        /// <summary>
        /// Marked non-CLS-compliant because the derived classes expose a pointer field.
        /// </summary>
        [CLSCompliant(false)]
        public abstract class IndexerBase {
            private readonly Vpat _parent;
            protected readonly unsafe IntPtr* VpatBasePtr;
            protected readonly int MaxIndex;
            internal unsafe IndexerBase(Vpat parent, VpatDirection dir) {
                _parent = parent;
                // The table pointer is read once when the indexer is created; the indexer keeps
                // using it.
                VpatBasePtr = (IntPtr*)parent.VpatPtr.ToPointer();
                switch (dir) {
                    case VpatDirection.X:
                        // The limit is Width + VpatFringe for x and Height + VpatFringe for y, so
                        // each direction has its own bound.
                        MaxIndex = parent.parent_.Size.Width + VpatFringe;
                        break;
                    // alter the pointer to reference the y-vpat 
                    // happens because data is sequentially x, y, x, y, ...
                    case VpatDirection.Y:
                        MaxIndex = parent.parent_.Size.Height + VpatFringe;
                        // Moves the start one slot forward onto the first y entry; GetEntry then
                        // keeps the stride of two for both directions.
                        VpatBasePtr++;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(dir));
                }
            }

            internal unsafe IntPtr* GetEntry(int index) {
                // Valid indexes run from -3 to MaxIndex - 1, because the table reaches VpatFringe
                // - 1 entries before the origin and VpatFringe entries past the last pixel; for a
                // width of 640 that is -3 through 643.
                if (index <= -VpatFringe || index >= MaxIndex) {
                    throw new ArgumentOutOfRangeException("index", string.Format(Properties.Messages.ValueOutOfRange, -3, index, MaxIndex));
                }
                // Entries are interleaved x, y, x, y, so entry i of either direction sits 2 * i
                // IntPtr slots from its start; x entry 5 is slot 10 and y entry 5 is slot 11.
                return VpatBasePtr + index * 2;
            }
        }

        public class IntPtrIndexer : IndexerBase, System.Collections.Generic.IEnumerable<IntPtr> {
            internal IntPtrIndexer(Vpat parent, VpatDirection dir) : base(parent, dir) {}

            public unsafe IntPtr this[int index] {
                get => *GetEntry(index);
                set => *GetEntry(index) = value;
            }

            // Yields the entries of the pixels, without the fringe.
            IEnumerator<IntPtr> IEnumerable<IntPtr>.GetEnumerator() {
                for (int i = 0; i < MaxIndex - VpatFringe; ++i)
                    yield return this[i];
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return ((IEnumerable<IntPtr>)this).GetEnumerator();
            }
        }

        public class IntIndexer : IndexerBase, System.Collections.Generic.IEnumerable<int> {
            internal IntIndexer(Vpat parent, VpatDirection dir) : base(parent, dir) { }

            public unsafe int this[int index] {
                // IntPtr.ToInt32 throws OverflowException in a 64-bit process when the stored
                // value does not fit in 32 bits.
                get => (*GetEntry(index)).ToInt32();
                // Widens the int to pointer size before storing, so negative offsets keep their
                // sign.
                set => *GetEntry(index) = (IntPtr)value;
            }

            // Yields the entries of the pixels, without the fringe.
            IEnumerator<int> IEnumerable<int>.GetEnumerator() {
                for (int i = 0; i < MaxIndex - VpatFringe; ++i)
                    yield return this[i];
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return ((IEnumerable<int>)this).GetEnumerator();
            }
        }

        public class LongIndexer : IndexerBase, System.Collections.Generic.IEnumerable<long> {
            internal LongIndexer(Vpat parent, VpatDirection dir) : base(parent, dir) { }

            public unsafe long this[int index] {
                get => (*GetEntry(index)).ToInt64();
                // In a 32-bit process, converting a long outside the Int32 range to IntPtr throws
                // OverflowException.
                set => *GetEntry(index) = (IntPtr)value;
            }

            // Yields the entries of the pixels, without the fringe.
            IEnumerator<long> IEnumerable<long>.GetEnumerator() {
                for (int i = 0; i < MaxIndex - VpatFringe; ++i)
                    yield return this[i];
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return ((IEnumerable<long>)this).GetEnumerator();
            }
        }
    }

    /// <summary>
    /// Contains data for fast linear access to an Cvb image without the use of vpat (assuming VpatLayout is Linear).
    /// </summary>
    public readonly struct LinearAccessData {
        /// <summary>
        /// The pointer to the image origin.
        /// </summary>
        public readonly IntPtr BasePtr;

        /// <summary>
        /// The incremental value to apply in x direction (per pixel)
        /// </summary>
        public readonly IntPtr XInc;

        /// <summary>
        /// The incremental value to apply in y direction (per line)
        /// </summary>
        public readonly IntPtr YInc;

        internal LinearAccessData(IntPtr pBase, IntPtr xInc, IntPtr yInc) {
            this.BasePtr = pBase;
            this.XInc = xInc;
            this.YInc = yInc;
        }
    }

    /// <summary>
    /// Contains data for typed, fast linear access to an Cvb image without the use of vpat (assuming VpatLayout is Linear).
    /// </summary>
    public readonly struct LinearAccessData<T> where T : struct {
        private readonly unsafe byte* _pBase;
        private readonly long _xInc;
        private readonly long _yInc;

        /// <summary>
        /// Initializes a new instance of LinearAccessData.
        /// </summary>
        /// <param name="pBase">The pointer to the image origin.</param>
        /// <param name="xInc">The increment of the address per pixel in x direction</param>
        /// <param name="yInc">The increment of the address per line in y direction</param>
        internal unsafe LinearAccessData(IntPtr pBase, IntPtr xInc, IntPtr yInc) {
            // The base is kept as a byte pointer and the increments as signed 64-bit values, so an
            // address is BasePtr + x * XInc + y * YInc in bytes. With XInc 1 and YInc 640, pixel
            // (3, 2) is at BasePtr + 1283. Negative increments step backwards.
            _pBase = (byte*)pBase;
            _xInc = xInc.ToInt64();
            _yInc = yInc.ToInt64();
        }

        /// <summary>
        /// The pointer to the image origin.
        /// </summary>
        public unsafe IntPtr BasePtr => (IntPtr)_pBase;

        /// <summary>
        /// The incremental value to apply in x direction (per pixel)
        /// </summary>
        public IntPtr XInc => (IntPtr)_xInc;

        /// <summary>
        /// The incremental value to apply in y direction (per line)
        /// </summary>
        public IntPtr YInc => (IntPtr)_yInc;
    }

    /// <summary>
    /// Loads data from Cvb Vpat objects in a form that is efficient to use in loops.
    /// </summary>
    public readonly struct VpatAccessData<T> where T : struct {
        private readonly unsafe byte* _pBase;
        private readonly long[] _xOffsets;
        private readonly long[] _yOffsets;

        internal unsafe VpatAccessData(Vpat vpat) {
            _pBase = (byte*)vpat.BasePtr;
            // Copies both offset tables into managed arrays once; later writes through the Vpat
            // indexers are not seen by this instance.
            _xOffsets = vpat.LongXEntry.ToArray();
            _yOffsets = vpat.LongYEntry.ToArray();
        }
    }
}

namespace Evtetix.Cvb {
    public struct WhiteBalanceFactors {
        const double MaxFactor = 16.0;
        const double ConversionFactor = 256.0;
        int _scaleFactorR, _scaleFactorG, _scaleFactorB;

        public WhiteBalanceFactors(double r, double g, double b) {
            // The struct must be fully assigned before the property setters can run, so it is
            // zeroed first.
            this = new WhiteBalanceFactors();
            Red = r;
            Green = g;
            Blue = b;
        }

        public double Red {
            get => _scaleFactorR / ConversionFactor;
            set {
                // The range is 0 to 16 inclusive; values outside it leave the stored factor
                // unchanged.
                if (value < 0.0 || value > MaxFactor)
                    throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, 0.0, nameof(Red), MaxFactor));
                // Stored as fixed point with 256 steps per unit, truncated toward zero. 1.5
                // becomes 384 and reads back as 1.5, while 1.003 becomes 256 and reads back as
                // 1.0. The largest value, 16.0, becomes 4096.
                _scaleFactorR = (int)(value * ConversionFactor);
            }
        }

        public double Green {
            get => _scaleFactorG / ConversionFactor;
            set {
                if (value < 0.0 || value > MaxFactor)
                    throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, 0.0, nameof(Green), MaxFactor));
                _scaleFactorG = (int)(value * ConversionFactor);
            }
        }

        public double Blue {
            get => _scaleFactorB / ConversionFactor;
            set {
                if (value < 0.0 || value > MaxFactor)
                    throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, 0.0, nameof(Blue), MaxFactor));
                _scaleFactorB = (int)(value * ConversionFactor);
            }
        }

        /// <summary>
        /// Identity stores 256 for each channel; default(WhiteBalanceFactors) is all zero and is
        /// not the identity.
        /// </summary>
        public static readonly WhiteBalanceFactors Identity = new WhiteBalanceFactors(1.0, 1.0, 1.0);
    }

    public static class WhiteBalance {
        public static WhiteBalanceFactors CalculateFactors(Image image, Area2D aoi) {
            // The null and disposed checks come before Handle is read for the native call.
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (image.IsDisposed) throw new ObjectDisposedException(image.GetType().Name);
            double sfR, sfG, sfB;
            // Factors from the native calculation also pass through the range check in the
            // constructor, so a result above 16 throws there.
            if (!ImgLib.CalculateWhiteBalance(image.Handle, aoi, out sfR, out sfG, out sfB))
                SystemInfo.ThrowLastError(true);
            return new WhiteBalanceFactors(sfR, sfG, sfB);
        }

        public static void ApplyFactors(Image image, WhiteBalanceFactors factors) {
            if (image == null) throw new ArgumentNullException(nameof(image));
            if (image.IsDisposed) throw new ObjectDisposedException(image.GetType().Name);
            // The quantized values are passed, always multiples of 1/256, not the doubles
            // originally given to the setters.
            if (!ImgLib.ApplyWhiteBalance(image.Handle, factors.Red, factors.Green, factors.Blue))
                SystemInfo.ThrowLastError(true);
            // Raised after the native call because the pixels were changed in place.
            image.RaisePixelContentChanged();
        }
    }
}

namespace Evtetix.Cvb {
    /// <summary>
    /// Defines a area ([P0, P1, P2]) in terms of three points in image coordinate system.
    /// </summary>
    /// <remarks>
    /// Coordinate System Origin [1, 1]
    ///  +----> u
    ///  |
    ///  |    x
    ///  |
    ///  V
    ///  v
    /// 
    /// P3 - - >  P2
    /// ^          |
    /// |          |
    /// |          V
    /// P0 - - -> P1
    /// </remarks>
    public struct Area2D : IAreaOfInterest {
        /// <summary>
        /// Initializes a new instance of the <see cref="Area2D"/> structure with the specified rectangle.
        /// </summary>
        /// <param name="r">The left, top coordinate - intialises point P0, the right top coordinate - initializes point P1 and
        /// the left bottom coordinate - initialises point P2 of the area.</param>
        public Area2D(Rect r) : this(r.Left, r.Top, r.Right, r.Top, r.Left, r.Bottom) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Area2D"/> structure with the specified rectangle. The r parameter will
        /// be transformed using the matrix m.
        /// </summary>
        /// <param name="r">The left, top coordinate - intialises point P0, the right top coordinate - initializes point P1 and
        /// the left bottom coordinate - initialises point P2 of the area.</param>
        public Area2D(Rect r, AffineMatrix2D m) { ImgLib.CoordinateMapTransformArea(new Area2D(r), m, out this); }

        /// <summary>
        /// Initializes a new instance of the <see cref="Area2D"/> structure with the specified points.
        /// </summary>
        /// <param name="x0">The x-coordinate of the point P0.</param>
        /// <param name="y0">The y-coordinate of the point P0.</param>
        /// <param name="x1">The x-coordinate of the point P1.</param>
        /// <param name="y1">The y-coordinate of the point P1.</param>
        /// <param name="x2">The x-coordinate of the point P2.</param>
        /// <param name="y2">The y-coordinate of the point P2.</param>
        public Area2D(double x0, double y0, double x1, double y1, double x2, double y2) : this(new Point2Dd(x0, y0), new Point2Dd(x1, y1), new Point2Dd(x2, y2)) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Area2D"/> structure with the specified points.
        /// </summary>
        /// <param name="p0">The point P0.</param>
        /// <param name="p1">The point P1.</param>
        /// <param name="p2">The point P2.</param>
        public Area2D(Point2Dd p0, Point2Dd p1, Point2Dd p2) {
            // Auto-properties cannot be set until every field is assigned, so the struct is zeroed
            // first.
            this = new Area2D();
            P0 = p0;
            P1 = p1;
            P2 = p2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Area2D"/> structure with the specified points.
        /// </summary>
        /// <param name="p0">The point P0.</param>
        /// <param name="p1">The point P1.</param>
        /// <param name="p2">The point P2.</param>
        public Area2D(Point2D p0, Point2D p1, Point2D p2) : this(new Point2Dd(p0), new Point2Dd(p1), new Point2Dd(p2)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Area2D"/> structure with the specified radius.
        /// </summary>
        /// <param name="radius">The radius of the area.</param>
        public Area2D(double radius) : this(-radius, -radius, -radius, radius, radius, -radius) {
        }

        /// <summary>
        /// An empty area.
        /// </summary>
        public static readonly Area2D Empty = new Area2D();

        /// <summary>
        /// Gets or sets the point P0.
        /// </summary>
        public Point2Dd P0 { get; set; }

        /// <summary>
        /// Gets or sets the point P1.
        /// </summary>
        public Point2Dd P1 { get; set; }

        /// <summary>
        /// Gets or sets the point P2.
        /// </summary>
        public Point2Dd P2 { get; set; }

        /// <summary>
        /// Gets the point P3.
        /// It is calculated as follows: P3 = P1 + P2 - P0
        /// </summary>
        public Point2Dd P3 => P1 + P2 - P0;

        private static void ExpandBBByPoint(ref RectD bb, Point2Dd p) {
            // The else-if relies on Left <= Right, so that a point can extend only one side of the
            // box per axis.
            if (p.X < bb.Left)
                bb.Left = p.X;
            else if (p.X > bb.Right)
                bb.Right = p.X;
            if (p.Y >= bb.Top) {
                if (p.Y > bb.Bottom)
                    bb.Bottom = p.Y;
            } else {
                bb.Top = p.Y;
            }
        }

        /// <summary>
        /// Gets the bounding rectangle enclosing this area.
        /// </summary>
        public RectD BoundingRectangle {
            get {
                RectD bb = new RectD(P0.X, P0.Y, P0.X, P0.Y);
                ExpandBBByPoint(ref bb, P1);
                ExpandBBByPoint(ref bb, P2);
                // P3 is P1 + P2 - P0, the fourth corner of the parallelogram. It has to be
                // included because a rotated area can reach beyond P0 to P2. For P0 (0, 0), P1 (9,
                // 0) and P2 (0, 4), P3 is (9, 4).
                ExpandBBByPoint(ref bb, P3);
                return bb;
            }
        }

        /// <summary>
        /// Gets the size of the area.
        /// Note: the value is calculated as follows: Width = Length [P0P2] Height = Length [P0P1]
        /// Since we are working with real world coordinates the returned size may return a non-integer.
        /// </summary>
        public Size2Dd Size {
            get {
                Point2Dd deltaPoint = P2 - P0;
                Point2Dd deltaCoord = P1 - P0;
                // Width is the distance from P0 to P2 and Height the distance from P0 to P1, not
                // inclusive pixel counts. For the area built from Rect(0, 0, 9, 4), P0 is (0, 0),
                // P1 is (9, 0) and P2 is (0, 4), so Size is (4, 9).
                return new Size2Dd(deltaPoint.Length, deltaCoord.Length);
            }
        }

        /// <summary>
        /// Returns the area of the area calculated as follows: Area = Abs (P0P1 x P0P2).
        /// </summary>
        public double Area {
            get {
                Point2Dd deltaSpan = P2 - P0;
                Point2Dd deltaPitch = P1 - P0;
                // Absolute value of the cross product, so the result does not depend on the
                // orientation of the points. For (0, 4) and (9, 0): |0 * 0 - 4 * 9| = 36.
                return Math.Abs(deltaSpan.X * deltaPitch.Y - deltaSpan.Y * deltaPitch.X);
            }
        }

        /// <summary>
        /// Gets the <see cref="CoordinateSystemType"/> used by this object.
        /// </summary>
        /// <value>The enumeration constant <see cref="CoordinateSystemType.ImageCoordinates"/>.</value>
        public CoordinateSystemType CoordinateSystem => CoordinateSystemType.ImageCoordinates;

        /// <summary>
        /// Gets a human-readable string the users the values of this class.
        /// </summary>
        public override string ToString() => $"[{P0.ToString()}; {P1.ToString()}; {P2.ToString()}]";

        /// <summary>
        /// Tests whether two Area2D structures have different P0 and P1 and P2 members.
        /// </summary>
        /// <param name="lhs"> A rectangle to test.</param>
        /// <param name="rhs"> A rectangle to test.</param>
        public static bool operator !=(Area2D lhs, Area2D rhs) => lhs.P0 != rhs.P0 || lhs.P1 != rhs.P1 || lhs.P2 != rhs.P2;

        /// <summary>
        /// Tests whether two Area2D structures have equal P0 and P1 and P2 members.
        /// </summary>
        /// <param name="lhs"> A rectangle to test.</param>
        /// <param name="rhs"> A rectangle to test.</param>
        public static bool operator ==(Area2D lhs, Area2D rhs) => !(lhs != rhs);

        /// <summary>
        /// Compares the specified Object with this Object.
        /// </summary>
        /// <param name="obj"></param>
        public override bool Equals(object obj) {
            if (!(obj is Area2D))
                return false;
            // Exact double comparison of all three points. GetHashCode sums the coordinates, so
            // equal areas always hash alike, while different areas with the same sum collide.
            return (Area2D)obj == this;
        }

        /// <summary>
        /// Returns a hash value for a specified object.
        /// </summary>
        public override int GetHashCode()
            => (P0.X + P0.Y + P1.X + P1.Y + P2.X + P2.Y).GetHashCode();

        /// <summary>
        /// Transforms the points P - P2 with the provided matrix m.
        /// </summary>
        /// <param name="m">the matrix used for transformation</param>
        public void Transform(Matrix2D m) {
            // Only P0 to P2 are stored, so P3 follows the transformed points automatically.
            P0 = m * P0;
            P1 = m * P1;
            P2 = m * P2;
        }

        /// <summary>
        /// Transforms the points P0 - P2 with the provided matrix m.
        /// </summary>
        /// <param name="m">the matrix used for transformation</param>
        public void Transform(AffineMatrix2D m) {
            P0 = m * P0;
            P1 = m * P1;
            P2 = m * P2;
        }

        /// <summary>
        /// Offsets the coordinates by vec.
        /// </summary>
        /// <param name="vec">The vector added to the coordinates.</param>
        public void Offset(Point2Dd vec) {
            P0 += vec;
            P1 += vec;
            P2 += vec;
        }

        /// <summary>
        /// Switches the x and y axis.
        /// </summary>
        public void SwapOrientation() {
            // Swapping P1 and P2 swaps Width and Height in Size; Area stays the same.
            Point2Dd point = P1;
            P1 = P2;
            P2 = point;
        }
    }

    /// <summary>
    /// Holds access to the x and y entries of a vpat
    /// NOTE: Array layout is the same as in vpat structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VPAEntry {
        /// <summary>
        /// Sequential layout of two IntPtr fields, x first and then y, matching the interleaved
        /// table that IndexerBase walks with a stride of two.
        /// </summary>
        private IntPtr xEntry_;
        private IntPtr yEntry_;

        public IntPtr XEntry { get => this.xEntry_; set => this.xEntry_ = value; }

        public IntPtr YEntry { get => this.yEntry_; set => this.yEntry_ = value; }

        public VPAEntry(IntPtr xEntry, IntPtr yEntry) {
            this.xEntry_ = xEntry;
            this.yEntry_ = yEntry;
        }

        public override string ToString() => "[" + XEntry.ToString() + ";" + YEntry.ToString() + "]";
    }
}

namespace Evtetix.Cvb {
    /// <summary>
    /// Defines a rectangle with point of origin P0[Left, Top] and
    /// end point P1[Right = Left + Width - 1, Bottom = Top + Height - 1].
    /// The members Width and Height are the length of the rectangle in
    /// the coordinte system.
    /// </summary>
    public struct Rect : IAreaOfInterest {
        /// <summary>
        /// The an empty rectangle.
        /// </summary>
        public static readonly Rect Empty = new Rect(0, 0, -1, -1);

        /// <summary>
        /// Initializes a new instance of the <see cref="Rect"/> structure with the specified location and size. 
        /// </summary>
        /// <param name="left">The x-coordinate of the  point of origin.</param>
        /// <param name="top">The y-coordinate of the  point of origin.</param>
        /// <param name="right">The x-coordinate of the  end point.</param>
        /// <param name="bottom">The y-coordinate of the  end point.</param>
        public Rect(int left, int top, int right, int bottom) {
            // Zeroes the struct so the auto-property setters can run in the constructor.
            this = new Rect();
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rect"/> structure with the specified location and size. 
        /// </summary>
        /// <param name="location">The location of the point of orign.</param>
        /// <param name="size">The width and height of this rectangle.</param>
        public Rect(Point2D location, Size2D size) : this(location.X, location.Y, location.X + size.Width - 1, location.Y + size.Height - 1) {
        }

        /// <summary>
        /// Gets or sets the x-coordinate of the point of origin.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate of the point of origin.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the x-coordinate of the end point.
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Gets or sets the y-coordinate of the end point.
        /// </summary>
        public int Bottom { get; set; }

        /// <summary>
        /// Gets or sets the width of this rectangle.
        /// </summary>
        public int Width {
            get => this.Right - this.Left + 1;
            set => this.Right = this.Left + value - 1;
        }

        /// <summary>
        /// Gets or sets the height of this rectangle.
        /// </summary>
        public int Height {
            get => this.Bottom - this.Top + 1;
            set => this.Bottom = this.Top + value - 1;
        }

        /// <summary>
        /// Gets or sets the point of origin.
        /// </summary>
        public Point2D Location {
            get => new Point2D(this.Left, this.Top);
            set {
                // Right and Bottom must be set before Left and Top for the same reason as in
                // RectD: Width and Height still need the old origin to keep the size.
                this.Right = value.X + this.Width - 1;
                this.Bottom = value.Y + this.Height - 1;
                this.Left = value.X;
                this.Top = value.Y;
            }
        }

        /// <summary>
        /// Tests whether this Rectangle structure has width and height of 0.
        /// </summary>
        public bool IsEmpty => Width == 0 && Height == 0;

        /// <summary>
        /// Gets or sets the size of this rectangle.
        /// </summary>
        public Size2D Size {
            get => new Size2D(this.Width, this.Height);
            set {
                // Width is set before Height; both keep the origin fixed and move only Right and
                // Bottom.
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        /// <summary>
        /// Creates a rectangle that does not cover more area than the RectD but coordinates are truncated to int.
        /// </summary>
        /// <param name="rect">The rectangle to truncate.</param>
        public static Rect TruncateCeiling(RectD rect) => new Rect((int)rect.Left, (int)rect.Top, (int)Math.Ceiling(rect.Right), (int)Math.Ceiling(rect.Bottom));

        /// <summary>
        /// Every edge is rounded up. TruncateCeiling differs only in truncating Left and Top toward
        /// zero: (1.7, 2.2, 5.3, 6.8) becomes (1, 2, 6, 7) there and (2, 3, 6, 7) here.
        /// </summary>
        public static Rect Ceiling(RectD rect) => new Rect((int)Math.Ceiling(rect.Left), (int)Math.Ceiling(rect.Top),
                    (int)Math.Ceiling(rect.Right), (int)Math.Ceiling(rect.Bottom));

        /// <summary>
        /// Determines if the specified point is contained within this rectangle.
        /// </summary>
        /// <param name="pt">The point to test.</param>
        public bool Contains(Point2D pt) => pt.X >= Left && pt.Y >= Top && pt.X <= Right && pt.Y <= Bottom;

        /// <summary>
        /// Determines if the specified point is contained within this rectangle.
        /// </summary>
        /// <param name="pt">The point to test.</param>
        public bool Contains(Point2Dd pt) => Contains(pt, 1e-10);

        /// <summary>
        /// Determines if the specified point is contained within this rectangle.
        /// </summary>
        /// <param name="pt">The point to test.</param>
        /// <param name="epsilon">A numeric epsilon to stretch the boundaries of the rectangle.</param>
        public bool Contains(Point2Dd pt, double epsilon) {
            // Each edge is widened by epsilon; the single-argument overload uses 1e-10, so a point
            // at Right + 1e-11 still counts as inside.
            if (pt.X + epsilon < Left)
                return false;
            if (pt.Y + epsilon < Top)
                return false;
            if (pt.X - epsilon > Right)
                return false;
            if (pt.Y - epsilon > Bottom)
                return false;
            return true;
        }

        /// <summary>
        /// Determines if the specified point is contained within this rectangle.
        /// </summary>
        /// <param name="x">The x-coordinate of the point to test.</param>
        /// <param name="y">The y-coordinate of the point to test.</param>
        public bool Contains(int x, int y) => Contains(new Point2D(x, y));

        /// <summary>
        /// Compares the specified Object with this Object.
        /// </summary>
        /// <param name="obj">Specifies the Object to compare.</param>
        public override bool Equals(object obj) {
            if (!(obj is Rect))
                return false;

            Rect rect = (Rect)obj;
            return rect.Left == this.Left && rect.Top == this.Top && rect.Right == this.Right && rect.Bottom == this.Bottom;
        }

        /// <summary>
        /// Creates a Rectangle that has been rounded from the values of the specified RectangleD structure.
        /// </summary>
        /// <param name="rect">The RectangleD to be rounded.</param>
        public static Rect Round(RectD rect) => new Rect((int)Math.Round(rect.Left), (int)Math.Round(rect.Top), (int)Math.Round(rect.Right), (int)Math.Round(rect.Bottom));

        /// <summary>
        /// Creates a Rectangle that has been truncated from the values of the specified RectangleD structure.
        /// </summary>
        /// <param name="rect">The RectangleD to be rounded.</param>
        public static Rect Truncate(RectD rect) => new Rect((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);

        /// <summary>
        /// Returns a hash value for a specified object.
        /// </summary>
        public override int GetHashCode()
            => base.GetHashCode();

        /// <summary>
        /// Gets a human-readable string the users the values of this class.
        /// </summary>
        public override string ToString() => $"[l={Left}; t={Top}; r={Right}; b={Bottom}]";

        /// <summary>
        /// Determines if this rectangle intersects with rect.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        public bool IntersectsWith(Rect rect) => Intersect(this, rect) != Empty;

        /// <summary>
        /// Creates a rectangle the represents the intersection between this rectangle and rect.
        /// </summary>
        /// <param name="rect">The rectangle to intersect.</param>
        public void Intersect(Rect rect) => this = Intersect(this, rect);

        /// <summary>
        /// Creates a rectangle the represents the intersection between a and b.
        /// </summary>
        /// <param name="a">The first rectangle to intersect.</param>
        /// <param name="b">The second rectangle to intersect.</param>
        public static Rect Intersect(Rect a, Rect b) {
            // Edges are reordered first, so Rect(9, 4, 0, 0) intersects like Rect(0, 0, 9, 4).
            Rect absoluteA = new Rect(Math.Min(a.Left, a.Right), Math.Min(a.Top, a.Bottom),
                Math.Max(a.Left, a.Right), Math.Max(a.Top, a.Bottom));
            Rect absoluteB = new Rect(Math.Min(b.Left, b.Right), Math.Min(b.Top, b.Bottom),
                Math.Max(b.Left, b.Right), Math.Max(b.Top, b.Bottom));
            int a_left = Math.Max(absoluteA.Left, absoluteB.Left);
            int a_top = Math.Max(absoluteA.Top, absoluteB.Top);
            int a_right = Math.Min(absoluteA.Right, absoluteB.Right);
            int a_bottom = Math.Min(absoluteA.Bottom, absoluteB.Bottom);
            // As in RectD, a shared single row or column (left == right or top == bottom) returns
            // Empty.
            if (a_left >= a_right || a_top >= a_bottom)
                return Empty;
            return new Rect(a_left, a_top, a_right, a_bottom);
        }

        /// <summary>
        /// Creates a rectangle the represents the union of a and b.
        /// </summary>
        /// <param name="a">The first rectangle to form the union.</param>
        /// <param name="b">The second rectangle to form the union.</param>
        public static Rect Union(Rect a, Rect b) => new Rect(Math.Min(a.Left, b.Left), Math.Min(a.Top, b.Top),
            Math.Max(a.Right, b.Right), Math.Max(a.Bottom, b.Bottom));

        /// <summary>
        /// Creates a rectangle with the specified edge locations.
        /// </summary>
        /// <param name="left">The x-coordinate of the origin.</param>
        /// <param name="top">The y-coordinate of the origin.</param>
        /// <param name="right">The x-coordinate of the end point.</param>
        /// <param name="bottom">The y-coordiante of the end point.</param>
        public static Rect FromLTRB(int left, int top, int right, int bottom) => new Rect(left, top, right, bottom);

        /// <summary>
        /// Corrects extent according to image size and position.
        /// </summary>
        /// <param name="ext">The raw extent of an area (just taking the area size into account.</param>
        /// <param name="pos">The x- and y-coordinates of the upper left corner of the area.</param>
        /// <param name="imageSize">The image size.</param>
        /// <returns>The corrected extent of the area regarding the position of it and the image size.</returns>
        public static Rect CropExtent(Rect ext, Point2D pos, Size2D imageSize) {
            // Cut to normal: Left & Top must be negative or zero and Right & Bottom must be positive or zero
            if (ext.Left > 0) ext.Left = 0;
            if (ext.Top > 0) ext.Top = 0;
            if (ext.Right < 0) ext.Right = 0;
            if (ext.Bottom < 0) ext.Bottom = 0;
            //Cut outside of image at the left edge of the image  ((as image start at [0; 0])
            if (ext.Left + pos.X < 0) ext.Left = -pos.X;
            // Clipping leaves pos + Left at exactly 0, the first image row or column.
            if (ext.Top + pos.Y < 0) ext.Top = -pos.Y;
            // Cut outside of image at right edge
            if (imageSize != Size2D.Empty) {
                // Right is clipped so that pos.X + Right is the last image column. With a width of
                // 640, pos.X 630 and Right 20, Right becomes 9.
                if (ext.Right + pos.X >= imageSize.Width) ext.Right = imageSize.Width - pos.X - 1;
                if (ext.Bottom + pos.Y >= imageSize.Height) ext.Bottom = imageSize.Height - pos.Y - 1;
            }
            // ext was passed by value, so the caller's rectangle is unchanged unless it uses the
            // returned value.
            return ext;
        }

        #region IAreaOfInterest Members
        public CoordinateSystemType CoordinateSystem => CoordinateSystemType.PixelCoordinates;
        /// <summary>
        /// Inclusive extents: Empty (0, 0, -1, -1) has an area of 0, and Rect(0, 0, 9, 4) has an
        /// area of 50.
        /// </summary>
        public double Area => Width * Height;
        #endregion
        /// <summary>
        /// Tests whether two Rectangle structures have different Origin or Width or Height.
        /// </summary>
        /// <param name="lhs"> A rectangle to test.</param>
        /// <param name="rhs"> A rectangle to test.</param>
        public static bool operator !=(Rect lhs, Rect rhs) => lhs.Left != rhs.Left || lhs.Top != rhs.Top || lhs.Right != rhs.Right || lhs.Bottom != rhs.Bottom;

        /// <summary>
        /// Tests whether two RectD structures have equal Origin and Width and Height.
        /// </summary>
        /// <param name="lhs"> A rectangle to test.</param>
        /// <param name="rhs"> A rectangle to test.</param>
        public static bool operator ==(Rect lhs, Rect rhs) => !(lhs != rhs);

        /// <summary>
        /// Provide explict conversion between RectD and Rect.
        /// </summary>
        /// <param name="rect">The RectD to convert to Rect.</param>
        public static explicit operator Rect(RectD rect) => Rect.Truncate(rect);
    }
}
