/*
 * Holds a three-part version whose parts can never be set negative. Equality, hashing and ordering
 * all work part by part, with Major weighted highest, then Minor, then SubMinor. A default
 * instance reads 0.0.0 and prints as "0.0.0" through ToString.
 */
using System;
using System.Diagnostics;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Version number consisting of major, minor and sub-minor part.
    /// </summary>
    public struct GenApiVersion
        : IEquatable<GenApiVersion>, IComparable<GenApiVersion>, IComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _major;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _minor;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private short _subMinor;

        /// <summary>
        /// Each setter rejects negative values with ArgumentOutOfRangeException, so every stored
        /// part lies in 0..32767.
        /// </summary>
        public short Major
        {
            get { return _major; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                _major = value;
            }
        }

        public short Minor
        {
            get { return _minor; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                _minor = value;
            }
        }

        public short SubMinor
        {
            get { return _subMinor; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                _subMinor = value;
            }
        }

        public override string ToString()
        {
            return Major + "." + Minor + "." + SubMinor;
        }

        public override bool Equals(object obj)
        {
            // A null or a boxed value of another type yields false.
            return obj is GenApiVersion && Equals((GenApiVersion)obj);
        }

        public bool Equals(GenApiVersion other)
        {
            return Minor == other.Minor && SubMinor == other.SubMinor && Major == other.Major;
        }

        public override int GetHashCode()
        {
            // Packs the parts into separate 16-bit slots, which cannot overlap since each part is
            // non-negative; 1.2.3 becomes 0x000100020003.
            long combined = Major;
            combined <<= 16;
            combined += Minor;
            combined <<= 16;
            combined += SubMinor;
            return combined.GetHashCode();
        }

        int IComparable.CompareTo(object obj)
        {
            // Null or any other type fails this test and throws ArgumentException.
            if (obj is GenApiVersion)
                return CompareTo((GenApiVersion)obj);
            throw new ArgumentException("obj");
        }

        public int CompareTo(GenApiVersion other)
        {
            // Compares numerically part by part, so 1.10.0 sorts after 1.9.5, unlike a string
            // comparison of the ToString output.
            if (Major != other.Major)
                return Major.CompareTo(other.Major);
            if (Minor != other.Minor)
                return Minor.CompareTo(other.Minor);
            return SubMinor.CompareTo(other.SubMinor);
        }
    }
}
