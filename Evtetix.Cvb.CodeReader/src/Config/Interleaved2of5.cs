using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Interleaved 2 of 5 barcode symbology.
    /// </summary>
    [PublicAPI]
    public class Interleaved2of5 : ConfigBase<Interleaved2of5>
    {
        /// <summary>
        /// Minimum number of characters of the barcode.
        /// </summary>
        public int MinimumLength
        {
            // Nothing here stores the value; every read goes to the decoder, so it reflects
            // whatever the decoder currently holds.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_MinLength);
            // Passed through without range checks. Keeping it no greater than MaximumLength is
            // left to the caller and the decoder.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_MinLength, value);
        }

        /// <summary>
        /// Maximum number of characters of the barcode.
        /// </summary>
        public int MaximumLength
        {
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_MaxLength);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_MaxLength, value);
        }

        /// <summary>
        /// Checksum calculation and checking.
        /// </summary>
        public Checksum IsChecksumEnabled
        {
            // The raw integer is cast without validation, so a value with no named Checksum member
            // comes back as an unnamed enum value.
            get => (Checksum)Decoder.GetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_CheckSum);
            // Convert.ToInt32 on an enum yields its underlying number, so this writes the same
            // integer a plain cast would.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_CheckSum, Convert.ToInt32(value));
        }

        /// <summary>
        /// Reject all partial scans.
        /// </summary>
        public bool IsRejectPartialEnabled
        {
            // Any nonzero integer from the decoder reads as true, not only 1.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_RejectPartial));
            // Booleans are stored as 1 for true and 0 for false.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesInterleaved2of5.CVCRSPI25_RejectPartial, Convert.ToInt32(value));
        }

        /// <summary>
        /// Internal, so instances come only from inside this assembly and are bound to one Decoder
        /// for their lifetime.
        /// </summary>
        internal Interleaved2of5(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_Interleaved2of5)
        { }

        /// <summary>
        /// Sets the minimum number of characters of the barcode.
        /// </summary>
        /// <param name="length">Minimum number of characters of the barcode.</param>
        public Interleaved2of5 SetMinimumLength(int length)
        {
            // Each setter writes to the decoder right away and returns this, so calls can be
            // chained.
            MinimumLength = length;
            return this;
        }

        /// <summary>
        /// Sets the maximum number of characters of the barcode.
        /// </summary>
        /// <param name="length">Maximum number of characters of the barcode.</param>
        public Interleaved2of5 SetMaximumLength(int length)
        {
            MaximumLength = length;
            return this;
        }

        /// <summary>
        /// Sets the checksum calculation and checking.
        /// </summary>
        /// <param name="value">Checksum calculation and checking.</param>
        public Interleaved2of5 SetChecksumEnabled(Checksum value)
        {
            IsChecksumEnabled = value;
            return this;
        }

        /// <summary>
        /// Sets whether all partial scans should be rejected or not.
        /// </summary>
        /// <param name="enable">Reject all partial scans.</param>
        public Interleaved2of5 SetRejectPartialEnabled(bool enable)
        {
            IsRejectPartialEnabled = enable;
            return this;
        }
    }
}
