using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Describes a point in an @e x, @e y coordinate system.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Point2D : IEquatable<Point2D>
    {
        /// <summary>
        /// Create a new point as copy of <paramref name="p"/>.
        /// </summary>
        public Point2D(Point2D p)
            : this(p.X, p.Y)
        { }

        /// <summary>
        /// Create a new <see cref="Point2D"/> initialized to <paramref name="x"/>, <paramref name="y"/>.
        /// </summary>
        /// <param name="x">The coordinate value in horizontal direction.</param>
        /// <param name="y">The coordinate value in vertical direction.</param>
        public Point2D(int x, int y) : this()
        {
            // Chaining to this() zeroes the auto-property backing fields first; a struct
            // constructor must do that before it can assign its properties.
            X = x;
            Y = y;
        }

        /// <summary>
        /// Create a new <see cref="Point2D"/> initialized to <paramref name="n"/>, <paramref name="n"/>.
        /// </summary>
        /// <param name="n">The coordinate value in horizontal and vertical direction.</param>
        public Point2D(int n)
            : this(n, n)
        { }

        /// <summary>
        /// Returns or <b>sets</b> the coordinate value in horizontal direction.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Returns or <b>sets</b> the coordinate value in vertical direction.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Returns or <b>sets</b> the coordinate value in a direction specified
        /// by a row index.
        /// </summary>
        /// <param name="row">
        /// Specifies the coordinate row.
        /// <list type="number">
        /// <item><description>Horizontal row.</description></item>
        /// <item><description>Vertical row.</description></item>
        /// </list>
        /// </param>
        /// <returns>
        /// <c>[0]</c> gives <see cref="X"/> and <c>[1]</c> gives <see cref="Y"/>.
        /// </returns>
        public int this[int row]
        {
            get
            {
                // Row 0 is X and row 1 is Y. Any other index, negatives included, throws
                // ArgumentOutOfRangeException on both read and write.
                switch (row)
                {
                    case 0: return X;
                    case 1: return Y;
                    default: throw new ArgumentOutOfRangeException("row");
                }
            }
            set
            {
                switch (row)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    default: throw new ArgumentOutOfRangeException("row");
                }
            }
        }

        public override bool Equals(object obj)
        {
            // Null and any non-Point2D object compare unequal, including a boxed Size2D with the
            // same numbers.
            return (obj is Point2D) && Equals((Point2D)obj);
        }

        public bool Equals(Point2D rhs)
        {
            return X == rhs.X && Y == rhs.Y;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() | Y.GetHashCode();
        }

        public override string ToString()
        {
            // Example: (3, 4) gives "[x=3; y=4]".
            return string.Format("[x={0}; y={1}]", X, Y);
        }

        public double Length
        {
            get
            {
                // Euclidean distance from the origin; for example, (3, 4) gives 5.
                return Math.Sqrt(X * X + Y * Y);
            }
        }

        /// <summary>
        /// Empty point.
        /// </summary>
        public static readonly Point2D Empty = new Point2D();

        /// <summary>
        /// Unit vector in X dimension.
        /// </summary>
        public static readonly Point2D UnitVectorX = new Point2D(1, 0);

        /// <summary>
        /// Unit vector in Y dimension.
        /// </summary>
        public static readonly Point2D UnitVectorY = new Point2D(0, 1);

        /// <summary>
        /// Subtract two points.
        /// </summary>
        public static Point2D operator -(Point2D lhs, Point2D rhs)
        {
            // Component-wise: (5, 7) - (2, 3) gives (3, 4).
            return new Point2D(lhs.X - rhs.X, lhs.Y - rhs.Y);
        }

        /// <summary>
        /// Adds two point coordinates.
        /// </summary>
        public static Point2D operator +(Point2D lhs, Point2D rhs)
        {
            return new Point2D(lhs.X + rhs.X, lhs.Y + rhs.Y);
        }

        /// <summary>
        /// Compares two points.
        /// </summary>
        public static bool operator !=(Point2D lhs, Point2D rhs)
        {
            return lhs.X != rhs.X || lhs.Y != rhs.Y;
        }

        /// <summary>
        /// Compares two points.
        /// </summary>
        public static bool operator ==(Point2D lhs, Point2D rhs)
        {
            // Defined through != so that both operators always agree; both also agree with
            // Equals(Point2D).
            return !(lhs != rhs);
        }

        /// <summary>
        /// Dot product of two points.
        /// </summary>
        public static double operator *(Point2D lhs, Point2D rhs)
        {
            // Dot product: (1, 2) * (3, 4) = 3 + 8 = 11.
            return lhs.X * rhs.X + lhs.Y * rhs.Y;
        }

        /// <summary>
        /// Multiply a point with an <see cref="Int32"/> value.
        /// </summary>
        public static Point2D operator *(int lhs, Point2D rhs)
        {
            // Scales both coordinates: 2 * (3, 4) gives (6, 8). Only the form with the int on the
            // left is defined.
            return new Point2D(lhs * rhs.X, lhs * rhs.Y);
        }
    }

    /// <summary>
    /// Describes an extension in two dimensional Euclidean space.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Size2D
    {
        /// <summary>
        /// Defines empty size.
        /// </summary>
        public static readonly Size2D Empty = new Size2D();

        /// <summary>
        /// Defines the size with given width and height.
        /// </summary>
        public Size2D(int width, int height) : this()
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// <inheritdoc cref="Size2D(int, int)"/>
        /// </summary>
        public Size2D(Point2D pt) : this(pt.X, pt.Y)
        {
        }

        /// <summary>
        /// Gets or sets the width value.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height value.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Adds two sizes.
        /// </summary>
        public static Size2D Add(Size2D sz1, Size2D sz2)
        {
            // Component-wise: (2, 3) + (4, 5) gives (6, 8).
            return new Size2D(sz1.Width + sz2.Width, sz1.Height + sz2.Height);
        }

        /// <summary>
        /// Subtracts one size from another.
        /// </summary>
        public static Size2D Subtract(Size2D sz1, Size2D sz2)
        {
            // Results may be negative: (2, 3) - (4, 5) gives (-2, -2).
            return new Size2D(sz1.Width - sz2.Width, sz1.Height - sz2.Height);
        }

        /// <summary>
        /// Example: width 640 and height 480 give "[640; 480]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}; {1}]", Width, Height);
        }

        /// <summary>
        /// Width maps to X and Height to Y. The reverse direction is the Size2D(Point2D)
        /// constructor.
        /// </summary>
        public static explicit operator Point2D(Size2D sz)
        {
            return new Point2D(sz.Width, sz.Height);
        }

        /// <summary>
        /// let size act like coordinates, add both.
        /// </summary>
        public static Size2D operator +(Size2D sz1, Size2D sz2)
        {
            return Add(sz1, sz2);
        }

        /// <summary>
        /// let size act like coordinates, subtract both.
        /// </summary>
        public static Size2D operator -(Size2D sz1, Size2D sz2)
        {
            return Subtract(sz1, sz2);
        }

        /// <summary>
        /// Tests whether two <see cref="Size2D"/> objects have equal width and height values.
        /// </summary>
        public static bool operator ==(Size2D sz1, Size2D sz2)
        {
            return sz1.Width == sz2.Width && sz1.Height == sz2.Height;
        }

        /// <summary>
        /// Tests whether two <see cref="Size2D"/> objects have different width or height values.
        /// </summary>
        public static bool operator !=(Size2D sz1, Size2D sz2)
        {
            return sz1.Width != sz2.Width || sz1.Height != sz2.Height;
        }

        /// <summary>
        /// Evaluates whether the specified object is a <see cref="Size2D"/> and whether
        /// it is equivalent to this <see cref="Size2D"/>.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Boxed values of other types, such as a Point2D with the same numbers, compare
            // unequal.
            if (!(obj is Size2D)) return false;
            else return ((Size2D)obj) == this;
        }

        public override int GetHashCode() { return base.GetHashCode(); }
    }
}
