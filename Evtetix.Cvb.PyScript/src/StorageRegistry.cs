/*
 * Widens integer and single-precision geometry values to double-precision counterparts for
 * writing, and narrows them back on read. On a write, TryPromoteForWrite converts Size2D, Point2D,
 * Rect, Point3Df and Point3Dhf; it returns false with null storage for any other type. On a read,
 * ResolveStorageTypeForReadback names the type to fetch, and the fetched object goes to
 * TryConvertForReadback, keyed by the type originally requested. A type added to one of these
 * mappings needs matching entries in all three.
 */
using System;
using System.Collections.Generic;

namespace Evtetix.Cvb.PyScript
{
    internal delegate bool StoragePromoter(object value, out object storage);
    internal delegate bool ReadbackConverter(object storage, out object requested);

    internal static class StorageRegistry
    {
        /// <summary>
        /// Lookup uses the exact runtime type from GetType(), so a value of any type not listed is
        /// not promoted.
        /// </summary>
        static readonly Dictionary<Type, StoragePromoter> _promote = new Dictionary<Type, StoragePromoter>
        {
            { typeof(Size2D),     (object v, out object s) => { var t = (Size2D)v;     s = new Size2Dd(t.Width, t.Height);                                 return true; } },
            { typeof(Point2D),    (object v, out object s) => { var t = (Point2D)v;    s = new Point2Dd(t.X, t.Y);                                         return true; } },
            { typeof(Rect),       (object v, out object s) => { var t = (Rect)v;       s = new RectD(t.Left, t.Top, t.Right, t.Bottom);                    return true; } },
            { typeof(Point3Df),   (object v, out object s) => { var t = (Point3Df)v;   s = new Point3Dd(t.X, t.Y, t.Z);                                    return true; } },
            { typeof(Point3Dhf),  (object v, out object s) => { var t = (Point3Dhf)v;  s = new Point3Dhd(t.X, t.Y, t.Z, t.W);                               return true; } },
        };

        public static bool TryPromoteForWrite(object value, out object storage)
        {
            storage = null;
            // A null value has no runtime type to look up, so it is reported as not promoted.
            if (value is null) return false;
            return _promote.TryGetValue(value.GetType(), out var p) && p(value, out storage);
        }

        /// <summary>
        /// The table is keyed by the requested type, and each converter unboxes storage as the
        /// double type, so storage of any other type throws InvalidCastException. Integer targets
        /// use Math.Round's default to-even rounding, so 2.5 becomes 2 and 3.5 becomes 4; float
        /// targets are narrowed by a cast.
        /// </summary>
        static readonly Dictionary<Type, ReadbackConverter> _readback = new Dictionary<Type, ReadbackConverter>
        {
            { typeof(Size2D),     (object s, out object r) => { var t = (Size2Dd)s;     r = new Size2D((int)Math.Round(t.Width),  (int)Math.Round(t.Height));            return true; } },
            { typeof(Point2D),    (object s, out object r) => { var t = (Point2Dd)s;    r = new Point2D((int)Math.Round(t.X),     (int)Math.Round(t.Y));            return true; } },
            { typeof(Rect),       (object s, out object r) => { var t = (RectD)s;       r = new Rect((int)Math.Round(t.Left),     (int)Math.Round(t.Top),
                                                                                                     (int)Math.Round(t.Right),    (int)Math.Round(t.Bottom));        return true; } },
            { typeof(Point3Df),   (object s, out object r) => { var t = (Point3Dd)s;    r = new Point3Df((float)t.X, (float)t.Y, (float)t.Z);               return true; } },
            { typeof(Point3Dhf),  (object s, out object r) => { var t = (Point3Dhd)s;   r = new Point3Dhf((float)t.X, (float)t.Y, (float)t.Z, (float)t.W);     return true; } },
        };

        /// <summary>
        /// A type with no double counterpart is returned unchanged and is fetched as requested.
        /// </summary>
        public static Type ResolveStorageTypeForReadback(Type requested)
        {
            if (requested == typeof(Size2D))    return typeof(Size2Dd);
            if (requested == typeof(Rect))      return typeof(RectD);
            if (requested == typeof(Point2D))   return typeof(Point2Dd);
            if (requested == typeof(Point3Df))  return typeof(Point3Dd);
            if (requested == typeof(Point3Dhf)) return typeof(Point3Dhd);
            return requested;
        }

        public static bool TryConvertForReadback(Type requestedType, object storage, out object requested)
        {
            requested = null;
            // This returns false with null when requestedType has no converter, as for a type
            // stored as itself.
            return _readback.TryGetValue(requestedType, out var c) && c(storage, out requested);
        }
    }
}
