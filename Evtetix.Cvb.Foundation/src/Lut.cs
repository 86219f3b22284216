/*
 * Builds new images by passing one image plane and a lookup table to native foundation routines.
 * The 8-bit path needs a table of at least 256 entries and an 8 bits-per-pixel plane. The
 * level-based path splits LutLevel pairs into parallel level and value arrays, then picks a native
 * routine by interpolation mode. Each native call goes through Processing.StandardProcessingImg
 * with the plane's parent image, as a lambda whose out parameter carries the resulting image
 * handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// One table entry for the interpolated lookup: the input level at which the output should
    /// equal Value.
    /// </summary>
    public struct LutLevel
    {
        public LutLevel(double level, double value)
        {
            Level = level;
            Value = value;
        }

        public double Level { get; set; }

        public double Value { get; set; }
    }

    public static class Lut
    {
        public static Image Apply(ImagePlane plane, byte[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // One entry is needed per possible 8-bit input, so the table must have at least 256
            // entries.
            if (values.Length < byte.MaxValue + 1)
            {
                throw new ArgumentException(string.Format(Messages.InsufficientData, "8 bit lookup table"), nameof(values));
            }

            // Extra entries beyond 256 are dropped before widening to int. For example, a 300-byte
            // table passes only indices 0 to 255.
            return Apply(plane, values.Take(byte.MaxValue + 1).Select(v => (int)v).ToArray());
        }

        public static Image Apply(ImagePlane plane, int[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            if (values.Length < byte.MaxValue + 1)
            {
                throw new ArgumentException(string.Format(Messages.InsufficientData, "8 bit lookup table"), nameof(values));
            }

            // This check runs only after the table checks, so a short or null table fails first,
            // even on a plane that is not 8 bits per pixel.
            if (plane.DataType.BitsPerPixel != 8)
            {
                throw CvbException.FromCvbResult(ErrorCodes.InvalidDatatype);
            }

            return Processing.StandardProcessingImg(plane.Parent, (out IntPtr x) => FoundationLib.ApplyLUT8Bit(plane.Parent.Handle, plane.Plane, values, out x));
        }
        
        public static Image Apply(ImagePlane plane, IEnumerable<LutLevel> levels, LutInterpolation interpolation)
        {
            // A null sequence is not an IList, so it falls through to the null check below instead
            // of taking this shortcut.
            if (levels is IList<LutLevel>)
            {
                return Apply(plane, levels as IList<LutLevel>, interpolation);
            }

            if (levels == null)
            {
                throw new ArgumentNullException(nameof(levels));
            }

            // The sequence is enumerated once, filling both lists in step so that index i of each
            // comes from the same LutLevel.
            var l = new List<double>();
            var v = new List<double>();
            foreach (var level in levels)
            {
                l.Add(level.Level);
                v.Add(level.Value);
            }

            return Apply(plane, l.ToArray(), v.ToArray(), interpolation);
        }

        public static Image Apply(ImagePlane plane, IList<LutLevel> levels, LutInterpolation interpolation)
        {
            if (levels == null)
            {
                throw new ArgumentNullException(nameof(levels));
            }

            var l = new double[levels.Count];
            var v = new double[levels.Count];

            for (var i = 0; i < levels.Count; i++)
            {
                l[i] = levels[i].Level;
                v[i] = levels[i].Value;
            }

            return Apply(plane, l, v, interpolation);
        }

        private static Image Apply(ImagePlane plane, double[] levels, double[] values, LutInterpolation interpolation)
        {
            // The disposed check is made before interpolation is checked, so a disposed parent
            // image is reported even when the mode is invalid.
            if (plane.Parent.IsDisposed)
            {
                throw new ObjectDisposedException(plane.Parent.GetType().Name);
            }

            switch (interpolation)
            {
                case LutInterpolation.Constant:
                    return Processing.StandardProcessingImg(plane.Parent,
                        (out IntPtr x) => FoundationLib.ApplyLUTGeneric(plane.Parent.Handle, plane.Plane, levels.Length, levels, values, out x));

                case LutInterpolation.Linear:
                    return Processing.StandardProcessingImg(plane.Parent,
                        (out IntPtr x) => FoundationLib.ApplyLUTLinear(plane.Parent.Handle, plane.Plane, levels.Length, levels, values, out x));

                case LutInterpolation.Cubic:
                    return Processing.StandardProcessingImg(plane.Parent,
                        (out IntPtr x) => FoundationLib.ApplyLUTCubic(plane.Parent.Handle, plane.Plane, levels.Length, levels, values, out x));

                default:
                    // Any mode outside the three handled ones, such as an undefined cast value, is
                    // rejected, and the message lists every defined mode name.
                    throw new ArgumentException(string.Format(Messages.UnsupportedValue, interpolation.ToString(), string.Join(",", Enum.GetNames(typeof(LutInterpolation)))));
            }
        }
    }
}
