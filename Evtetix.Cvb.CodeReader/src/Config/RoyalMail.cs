using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Royal Mail Postcode Code barcode symbology.
    /// </summary>
    [PublicAPI]
    public class RoyalMail : ConfigBase<RoyalMail>
    {
        /// <summary>
        /// Indicates whether the check character is included in the result string or not.
        /// </summary>
        public bool IsSendCheckCharacterEnabled
        {
            // Any nonzero stored value reads as true.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesRoyalMail.CVCRSPRM_SendCheckChar));
            // Writes 1 for true and 0 for false.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesRoyalMail.CVCRSPRM_SendCheckChar, Convert.ToInt32(value));
        }

        /// <summary>
        /// Binds to the Royal Mail enable flag on the shared decoder.
        /// </summary>
        internal RoyalMail(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_RoyalMail)
        { }

        /// <summary>
        /// Sets whether the check character is included in the result string or not.
        /// </summary>
        /// <param name="value">Indicates whether the check character is included in the result string or not.</param>
        public RoyalMail SetSendCheckCharacterEnabled(bool value)
        {
            // Written to the decoder immediately; returns this for chaining.
            IsSendCheckCharacterEnabled = value;
            return this;
        }
    }
}
