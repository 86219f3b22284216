/*
 * Wraps one native int descriptor and decodes it with masks: the bit depth comes from the low
 * byte, and signedness, float and overlay come from single flag bits. Signed and unsigned integer
 * are both derived from the signed bit, but only when the float bit is clear. Equality, hashing
 * and the operators all compare the raw descriptor.
 */
using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Pixel data type as the native runtime encodes it: bits per pixel in the low byte, with the
    /// flags Signed (256), Float (512), Overlay (1024) and ComplexPacked (2048) ORed on top.
    /// </summary>
    public struct DataType : IEquatable<DataType>
    {
        private const int BitsMask = 0xFF;
        private const int SignedFlag = 256;
        private const int FloatFlag = 512;
        private const int OverlayFlag = 1024;

        public DataType(int nativeDescriptor)
        {
            NativeDescriptor = nativeDescriptor;
        }

        public static DataType FromUnmanagedDescriptor(int descriptor)
        {
            return new DataType(descriptor);
        }

        public int NativeDescriptor { get; }

        public int BitsPerPixel
        {
            // Masking keeps only the low byte, so the flags never change the depth: 264 (8 | 256)
            // gives 8.
            get { return NativeDescriptor & BitsMask; }
        }

        public int BytesPerPixel
        {
            // Rounds up to whole bytes: 12 bits gives (12 + 7) / 8 = 2, and 1 bit gives 1.
            get { return (BitsPerPixel + 7) / 8; }
        }

        public bool IsFloat
        {
            get { return (NativeDescriptor & FloatFlag) != 0; }
        }

        public bool IsSignedInteger
        {
            // When the float bit is set, the signed bit is ignored, so this and IsUnsignedInteger
            // are both false.
            get { return !IsFloat && (NativeDescriptor & SignedFlag) != 0; }
        }

        public bool IsUnsignedInteger
        {
            get { return !IsFloat && (NativeDescriptor & SignedFlag) == 0; }
        }

        public bool HasOverlayBit
        {
            get { return (NativeDescriptor & OverlayFlag) != 0; }
        }

        /// <summary>
        /// Value for pixels that carry no data: NaN for floating point, 0 otherwise.
        /// </summary>
        public double UndefinedVal
        {
            get { return IsFloat ? double.NaN : 0.0; }
        }

        /// <summary>
        /// The CLR type of one pixel, or null if there is none.
        /// </summary>
        public Type ClrType
        {
            get
            {
                if (IsFloat)
                    return BitsPerPixel == 32 ? typeof(float) : BitsPerPixel == 64 ? typeof(double) : null;
                bool signed = IsSignedInteger;
                // Integers are matched by byte count, so a 12-bit unsigned type maps to ushort,
                // and 24 bits (3 bytes) maps to null.
                switch (BytesPerPixel)
                {
                    case 1: return signed ? typeof(sbyte) : typeof(byte);
                    case 2: return signed ? typeof(short) : typeof(ushort);
                    case 4: return signed ? typeof(int) : typeof(uint);
                    case 8: return signed ? typeof(long) : typeof(ulong);
                    default: return null;
                }
            }
        }

        public bool Equals(DataType other)
        {
            // The whole descriptor is compared, so 8-bit data with and without the overlay flag
            // are unequal.
            return NativeDescriptor == other.NativeDescriptor;
        }

        public override bool Equals(object obj)
        {
            return obj is DataType && Equals((DataType)obj);
        }

        public override int GetHashCode()
        {
            return NativeDescriptor;
        }

        public static bool operator ==(DataType lhs, DataType rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(DataType lhs, DataType rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override string ToString()
        {
            // For example, 264 gives "Int8" and 1032 (8 | 1024) gives "UInt8 (Overlay)".
            return (IsFloat ? "Float" : IsSignedInteger ? "Int" : "UInt") + BitsPerPixel + (HasOverlayBit ? " (Overlay)" : string.Empty);
        }
    }
}
