using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Australian Post barcode symbology.
    /// </summary>
    [PublicAPI]
    public class AustraliaPost : ConfigBase<AustraliaPost>
    {
        /// <summary>
        /// Indicates whether the check characters are included in the result string or not.
        /// </summary>
        public bool IsStripCheckCharactersEnabled
        {
            // Any nonzero stored value reads as true.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesAustraliaPost.CVCRSPAP_StripCheckChars));
            // Writes 1 for true and 0 for false.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesAustraliaPost.CVCRSPAP_StripCheckChars, Convert.ToInt32(value));
        }

        /// <summary>
        /// The enum member's spelling (AustralianPost) differs from the class name; it selects this
        /// symbology's enable flag.
        /// </summary>
        internal AustraliaPost(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_AustralianPost)
        { }

        /// <summary>
        /// Sets whether the check characters are included in the result string or not.
        /// </summary>
        /// <param name="enable">Indicates whether the check characters are included in the result string or not.</param>
        public AustraliaPost SetStripCheckCharctersEnabled(bool enable)
        {
            // The method name is spelled SetStripCheckCharctersEnabled; renaming it would break
            // callers of the public API.
            IsStripCheckCharactersEnabled = enable;
            return this;
        }
    }
}
