/*
 * Reads and writes single points of a dense point cloud whose X, Y, Z and optional W and
 * confidence components sit in separate memory planes. The constructor checks that T is one of six
 * supported point types and picks one typed getter and one typed setter for that type. The indexer
 * then range-checks (u, v) against the lattice size and calls those delegates. Each typed method
 * finds a component at BasePtr + (v * Width + u) * Increment in its own plane and reads or writes
 * it through a raw pointer. Rows are taken to follow each other with no gap, so Width times
 * Increment bytes make one row.
 */
using System;
using System.Runtime;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Manages access to underlying data buffers for a <see cref="DenseComponentsPointer3D{T}"/>
    /// </summary>
    /// <remarks>
    /// Instances of this type are available to managed code only implicitly by accessing the
    /// pointer components of a <see cref="DenseComponentsPointer3D{T}"/>. They should never be instantiated manually.
    /// <para/>
    /// To assign the contents of a <see cref="PointCloud3D"/> instance to a new cloud, one must first create
    /// the new cloud and get the pointer components. Getting and setting properties on this type sets
    /// or retrieves the individual components of the cloud independent of acquisition images.
    /// </remarks>
    public class DenseComponentsPointer3D<T> : ComponentsPointer3D where T : struct
    {
        /// <summary>
        /// Getter chosen in the constructor for T; it returns the point boxed as object, and the
        /// indexer unboxes it back to T.
        /// </summary>
        private readonly Func<int, int, object> _getPoint;
        /// <summary>
        /// Setter chosen in the constructor for T; it takes the point boxed as object and casts it
        /// back to the concrete point type before writing.
        /// </summary>
        private readonly Action<int, int, object> _setPoint;
        /// <summary>
        /// Gives the valid index range for the indexer, and its Width is the number of points per
        /// row in every address calculation.
        /// </summary>
        private readonly Size2D _latticeSize;

        internal DenseComponentsPointer3D(
            LinearPlaneAccess1D x, LinearPlaneAccess1D y, LinearPlaneAccess1D z, LinearPlaneAccess1D? w, LinearPlaneAccess1D? confidence, Size2D latticeSize)
            : base(x, y, z, w, confidence)
        {
            // T is checked before any delegate is built, so an unsupported type fails here and
            // never reaches the pointer code.
            var type = typeof(T);
            if (!CheckPointTypeValidity(type))
            {
                throw new ArgumentException(nameof(T), "T must be one of the Evtetix.Cvb.Point3D types");
            }
            // The lattice size is stored before the delegates are made, because the typed methods
            // read it on every call.
            _latticeSize = latticeSize;
            // The type is tested only once here, so later indexer calls do no type checks and just
            // call the stored delegate.
            _getPoint = MakeGetPointFunc(type);
            _setPoint = MakeSetPointAction(type);
        }

        /// <summary>
        /// Gets or sets the point at the given coordinates.
        /// </summary>
        /// <value>
        /// The point at the given coordinates.
        /// </value>
        /// <param name="u" />
        /// <param name="v" />
        public T this[int u, int v]
        {
            get
            {
                // With a width of 640, u must be from 0 to 639; any index outside the lattice
                // throws before memory is touched.
                if (u < 0 || u >= _latticeSize.Width)
                    throw new ArgumentOutOfRangeException(nameof(u), string.Format("Index must be positive and smaller than the point cloud width ({0})", _latticeSize.Width));
                if (v < 0 || v >= _latticeSize.Height)
                    throw new ArgumentOutOfRangeException(nameof(v), string.Format("Index must be positive and smaller than the point cloud height ({0})", _latticeSize.Height));
                // The unboxing cast always matches, because _getPoint was chosen for this same T.
                return (T) _getPoint(u, v);
            }
            set
            {
                if (u < 0 || u >= _latticeSize.Width)
                    throw new ArgumentOutOfRangeException(nameof(u), string.Format("Index must be positive and smaller than the point cloud width ({0})", _latticeSize.Width));
                if (v < 0 || v >= _latticeSize.Height)
                    throw new ArgumentOutOfRangeException(nameof(v), string.Format("Index must be positive and smaller than the point cloud height ({0})", _latticeSize.Height));
                // The value is boxed to object here, and the setter delegate unboxes it back to
                // the concrete point type.
                _setPoint(u, v, value);
            }
        }

        #region Point generic getters and setter

        /// <summary>
        /// Tests the same six types as CheckPointTypeValidity, mapping each one to the typed reader
        /// that builds that point type.
        /// </summary>
        private Func<int, int, object> MakeGetPointFunc(Type pointType)
        {
            if (pointType == typeof(Point3Dd)) return (u, v) => GetPoint3Dd(u, v);
            if (pointType == typeof(Point3Df)) return (u, v) => GetPoint3Df(u, v);
            if (pointType == typeof(Point3Dhd)) return (u, v) => GetPoint3Dhd(u, v);
            if (pointType == typeof(Point3Dhf)) return (u, v) => GetPoint3Dhf(u, v);
            if (pointType == typeof(Point3Dcd)) return (u, v) => GetPoint3Dcd(u, v);
            if (pointType == typeof(Point3Dcf)) return (u, v) => GetPoint3Dcf(u, v);
            throw new ArgumentException(nameof(T), "T must be one of the Evtetix.Cvb.Point3D types");
        }

        /// <summary>
        /// Reads three doubles, one from each of the X, Y and Z planes, at the same lattice
        /// position.
        /// </summary>
        private unsafe Point3Dd GetPoint3Dd(int u, int v)
        {
            // Increment is the byte step between neighbouring points in one plane. With Width 640,
            // Increment 8, u = 3 and v = 2, the offset is 2 * 640 * 8 + 3 * 8 = 10264 bytes from
            // BasePtr.
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            // The offset is added to BasePtr as a byte count, and the result is then read as one
            // double.
            var x = *(double*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement);
            var y = *(double*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement);
            var z = *(double*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement);
            return new Point3Dd(x, y, z);
        }

        /// <summary>
        /// Same layout as the double reader, but each component is read as a 4-byte float.
        /// </summary>
        private unsafe Point3Df GetPoint3Df(int u, int v)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            var x = *(float*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement);
            var y = *(float*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement);
            var z = *(float*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement);
            return new Point3Df(x, y, z);
        }

        /// <summary>
        /// Homogeneous double point: X, Y and Z are always read, and W is read only when the cloud
        /// has a W plane.
        /// </summary>
        private unsafe Point3Dhd GetPoint3Dhd(int u, int v)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            var x = *(double*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement);
            var y = *(double*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement);
            var z = *(double*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement);
            // This default never reaches the result; when W is missing, the three-argument
            // constructor is used instead.
            double w = 0d;
            if (W.HasValue)
            {
                var component = W.Value;
                var wIncrement = (int)component.Increment;
                // The W plane has its own base pointer and increment, but the same (v * Width + u)
                // position.
                w = *(double*) (component.BasePtr + v * _latticeSize.Width * wIncrement + u * wIncrement);
                return new Point3Dhd(x, y, z, w);
            }
            return new Point3Dhd(x, y, z);
        }

        /// <summary>
        /// Float form of the homogeneous reader, with the same rule for a missing W plane.
        /// </summary>
        private unsafe Point3Dhf GetPoint3Dhf(int u, int v)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            var x = *(float*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement);
            var y = *(float*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement);
            var z = *(float*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement);
            var w = 0f;
            if (W.HasValue)
            {
                var component = W.Value;
                var wIncrement = (int)component.Increment;
                w = *(float*) (component.BasePtr + v * _latticeSize.Width * wIncrement + u * wIncrement);
                return new Point3Dhf(x, y, z, w);
            }
            return new Point3Dhf(x, y, z);
        }

        /// <summary>
        /// Double point with confidence; the confidence value is read only when that plane exists,
        /// and otherwise the three-argument constructor is used.
        /// </summary>
        private unsafe Point3Dcd GetPoint3Dcd(int u, int v)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            var x = *(double*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement);
            var y = *(double*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement);
            var z = *(double*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement);
            double c = 0d;
            if (Confidence.HasValue)
            {
                var component = Confidence.Value;
                var cIncrement = (int)component.Increment;
                c = *(double*) (component.BasePtr + v * _latticeSize.Width * cIncrement + u * cIncrement);
                return new Point3Dcd(x, y, z, c);
            }
            return new Point3Dcd(x, y, z);
        }

        /// <summary>
        /// Float form of the confidence reader, with the same handling of a missing confidence
        /// plane.
        /// </summary>
        private unsafe Point3Dcf GetPoint3Dcf(int u, int v)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            var x = *(float*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement);
            var y = *(float*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement);
            var z = *(float*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement);
            var c = 0f;
            if (Confidence.HasValue)
            {
                var component = Confidence.Value;
                var cIncrement = (int)component.Increment;
                c = *(float*) (component.BasePtr + v * _latticeSize.Width * cIncrement + u * cIncrement);
                return new Point3Dcf(x, y, z, c);
            }
            return new Point3Dcf(x, y, z);
        }

        /// <summary>
        /// Mirrors MakeGetPointFunc, and each lambda unboxes the incoming object to the point type
        /// chosen for T.
        /// </summary>
        private Action<int, int, object> MakeSetPointAction(Type pointType)
        {
            if (pointType == typeof(Point3Dd)) return (u, v, p) => SetPoint3Dd(u, v, (Point3Dd) p);
            if (pointType == typeof(Point3Df)) return (u, v, p) => SetPoint3Df(u, v, (Point3Df) p);
            if (pointType == typeof(Point3Dhd)) return (u, v, p) => SetPoint3Dhd(u, v, (Point3Dhd) p);
            if (pointType == typeof(Point3Dhf)) return (u, v, p) => SetPoint3Dhf(u, v, (Point3Dhf) p);
            if (pointType == typeof(Point3Dcd)) return (u, v, p) => SetPoint3Dcd(u, v, (Point3Dcd) p);
            if (pointType == typeof(Point3Dcf)) return (u, v, p) => SetPoint3Dcf(u, v, (Point3Dcf) p);
            throw new ArgumentException(nameof(T), "T must be one of the Evtetix.Cvb.Point3D types");
        }

        /// <summary>
        /// Writes X, Y and Z into their three planes, using the same address formula as the
        /// matching reader.
        /// </summary>
        private unsafe void SetPoint3Dd(int u, int v, Point3Dd p)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            *(double*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement) = p.X;
            *(double*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement) = p.Y;
            *(double*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement) = p.Z;
        }

        /// <summary>
        /// Float form of the plain setter; each component is written as 4 bytes.
        /// </summary>
        private unsafe void SetPoint3Df(int u, int v, Point3Df p)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            *(float*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement) = p.X;
            *(float*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement) = p.Y;
            *(float*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement) = p.Z;
        }

        /// <summary>
        /// Writes X, Y and Z, then W only if a W plane exists.
        /// </summary>
        private unsafe void SetPoint3Dhd(int u, int v, Point3Dhd p)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            *(double*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement) = p.X;
            *(double*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement) = p.Y;
            *(double*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement) = p.Z;
            // When the cloud has no W plane, p.W is dropped without any error.
            if (W.HasValue)
            {
                var w = W.Value;
                var wIncrement = (int)w.Increment;
                *(double*) (w.BasePtr + v * _latticeSize.Width * wIncrement + u * wIncrement) = p.W;
            }
        }

        /// <summary>
        /// Float form of the homogeneous setter, also writing W only when that plane exists.
        /// </summary>
        private unsafe void SetPoint3Dhf(int u, int v, Point3Dhf p)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            *(float*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement) = p.X;
            *(float*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement) = p.Y;
            *(float*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement) = p.Z;
            if (W.HasValue)
            {
                var w = W.Value;
                var wIncrement = (int)w.Increment;
                *(float*) (w.BasePtr + v * _latticeSize.Width * wIncrement + u * wIncrement) = p.W;
            }
        }

        /// <summary>
        /// Writes X, Y and Z, then the confidence value only if a confidence plane exists.
        /// </summary>
        private unsafe void SetPoint3Dcd(int u, int v, Point3Dcd p)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            *(double*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement) = p.X;
            *(double*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement) = p.Y;
            *(double*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement) = p.Z;
            // When the cloud has no confidence plane, p.C is dropped and only the three
            // coordinates are stored.
            if (Confidence.HasValue)
            {
                var c = Confidence.Value;
                var cIncrement = (int)c.Increment;
                *(double*) (c.BasePtr + v * _latticeSize.Width * cIncrement + u * cIncrement) = p.C;
            }
        }

        /// <summary>
        /// Float form of the confidence setter, with the same handling of a missing confidence
        /// plane.
        /// </summary>
        private unsafe void SetPoint3Dcf(int u, int v, Point3Dcf p)
        {
            var xIncrement = (int)X.Increment;
            var yIncrement = (int)Y.Increment;
            var zIncrement = (int)Z.Increment;
            *(float*) (X.BasePtr + v * _latticeSize.Width * xIncrement + u * xIncrement) = p.X;
            *(float*) (Y.BasePtr + v * _latticeSize.Width * yIncrement + u * yIncrement) = p.Y;
            *(float*) (Z.BasePtr + v * _latticeSize.Width * zIncrement + u * zIncrement) = p.Z;
            if (Confidence.HasValue)
            {
                var c = Confidence.Value;
                var cIncrement = (int)c.Increment;
                *(float*) (c.BasePtr + v * _latticeSize.Width * cIncrement + u * cIncrement) = p.C;
            }
        }

        #endregion
    }
}
