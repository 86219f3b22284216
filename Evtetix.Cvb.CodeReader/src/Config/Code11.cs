using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Code 11 barcode symbology.
    /// </summary>
    [PublicAPI]
    public class Code11 : ConfigBase<Code11>
    {
        /// <summary>
        /// Checksum check type.
        /// </summary>
        public Code11ChecksumCheck ChecksumCheck
        {
            // An integer outside 0 to 2 is cast as is and yields an unnamed Code11ChecksumCheck
            // value.
            get => (Code11ChecksumCheck)Decoder.GetIntProperty(CVCRSymbologyPropertiesCode11.CVCRSPC11_CheckSum);
            // The enum's numeric value is the decoder's setting: 0 disabled, 1 one digit, 2 two
            // digits.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode11.CVCRSPC11_CheckSum, (int)value);
        }

        /// <summary>
        /// Indicates whether the checksum character is included in the result string or not.
        /// </summary>
        public bool IsChecksumStrippingEnabled
        {
            // The name says stripping while the summary speaks of inclusion. Going by the name,
            // true (1) is written to the strip property.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesCode11.CVCRSPC11_StripChar));
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode11.CVCRSPC11_StripChar, Convert.ToInt32(value));
        }

        /// <summary>
        /// Binds this view to the Code 11 enable flag on the shared decoder.
        /// </summary>
        internal Code11(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_Code11)
        { }

        /// <summary>
        /// Sets the checksum check type.
        /// </summary>
        /// <param name="checksumCheck">Checksum check type.</param>
        public Code11 SetChecksumCheck(Code11ChecksumCheck checksumCheck)
        {
            // Written immediately; there is no batching, and a chained call that fails leaves the
            // earlier settings in place.
            ChecksumCheck = checksumCheck;
            return this;
        }

        /// <summary>
        /// Sets whether the checksum character is included in the result string or not.
        /// </summary>
        /// <param name="enable">Indicates whether the checksum character is included in the result string or not.</param>
        public Code11 SetChecksumStrippingEnabled(bool enable)
        {
            IsChecksumStrippingEnabled = enable;
            return this;
        }

        /// <summary>
        /// Checksum check type.
        /// </summary>
        public enum Code11ChecksumCheck
        {
            /// <summary>
            /// Checksum calculation/checking disabled.
            /// </summary>
            Disabled = 0,

            /// <summary>
            /// Calculate a 1 digit checksum (MOD 11). The first checksum digit (C) will be included in the symbol.
            /// </summary>
            Enabled1Digit = 1,

            /// <summary>
            /// Calculate a 2 digit checksum (MOD 11) (Default). The second checksum digit (K) will be included in the symbol.
            /// </summary>
            Enabled2Digit = 2,
        }
    }
}
