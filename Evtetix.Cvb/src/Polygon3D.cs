using System;
using System.Linq;

namespace Evtetix.Cvb {
    /// <summary>
    /// A set of 3-dimensional points that is used to define a 2D area in three-dimensional space, for instance a polygon in a triangle mesh.
    /// </summary>
    public readonly struct Polygon3D<T> where T : struct {
        public Collections.Generic.ReadOnlyCollection<T> Points { get; }

        /// <summary>
        /// Creates a polygon from array of <see cref="Point3D{T}"/>.
        /// </summary>
        /// <param name="points">Array of points defining the polygon</param>
        public Polygon3D(T[] points) {
            Type type = typeof(T);
            // The type is checked first, so a wrong T is reported even when points is null.
            if (type != typeof(Point3Dd) && type != typeof(Point3Df)) {
                throw new ArgumentException("T must be either Point3Dd or Point3Df", "T");
            }
            if (points == null) {
                throw new ArgumentNullException("points");
            }

            // At least 3 points are needed to span an area.
            if (points.Length <= 2) {
                throw new ArgumentException("Polygon must have at least 3 points", "points");
            }
            // The array is copied, so later changes to the caller's array don't alter the polygon.
            this.Points = new Collections.Generic.ReadOnlyCollection<T>((T[])points.Clone());
        }

        public override bool Equals(object obj) {
            return obj is Polygon3D<T> && Equals((Polygon3D<T>)obj);
        }

        public bool Equals(Polygon3D<T> obj) {
            // The comparison is order-sensitive. The same points in rotated order are not equal.
            return this.Points.SequenceEqual(obj.Points);
        }

        public override int GetHashCode() {
            int hashCode = 0;
            foreach (var point in this.Points) {
                // OR-ing ignores order, so equal polygons always get equal hashes.
                hashCode |= point.GetHashCode();
            }

            return hashCode;
        }

        public static bool operator ==(Polygon3D<T> left, Polygon3D<T> right) {
            return left.Equals(right);
        }

        public static bool operator !=(Polygon3D<T> left, Polygon3D<T> right) {
            return !(left == right);
        }
    }
}
