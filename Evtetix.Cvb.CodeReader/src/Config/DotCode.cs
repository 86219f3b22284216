using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the DotCode symbology.
    /// </summary>
    [PublicAPI]
    public class DotCode : ConfigBase<DotCode>
    {
        /// <summary>
        /// Dark OR light modules.
        /// </summary>
        public Polarity Polarity
        {
            // Cast without validation, so unknown values become unnamed Polarity values.
            get => (Polarity)Decoder.GetIntProperty(CVCRSymbologyPropertiesDotCode.CVCRSPDC_Polarity);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDotCode.CVCRSPDC_Polarity, (int)value);
        }

        /// <summary>
        /// Decode mirrored symbols.
        /// </summary>
        public bool IsMirrorDecodingEnabled
        {
            // Any nonzero stored value reads as true.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesDotCode.CVCRSPDC_Mirror));
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDotCode.CVCRSPDC_Mirror, Convert.ToInt32(value));
        }

        /// <summary>
        /// Binds to the DotCode enable flag on the shared decoder.
        /// </summary>
        internal DotCode(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_DotCode)
        { }

        /// <summary>
        /// Sets whether the dark OR light modules.
        /// </summary>
        /// <param name="polarity">Dark OR light modules.</param>
        public DotCode SetPolarity(Polarity polarity)
        {
            // Written immediately; returns this for chaining.
            Polarity = polarity;
            return this;
        }

        /// <summary>
        /// Sets whether mirrored symbols should be decoded or not.
        /// </summary>
        /// <param name="enable">Decode mirrored symbols.</param>
        public DotCode SetMirrorDecodingEnabled(bool enable)
        {
            IsMirrorDecodingEnabled = enable;
            return this;
        }
    }
}
