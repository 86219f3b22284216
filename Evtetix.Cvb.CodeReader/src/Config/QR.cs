using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the QR symbology.
    /// </summary>
    [PublicAPI]
    public class QR : ConfigBase<QR>
    {
        /// <summary>
        /// Dark OR light modules.
        /// </summary>
        public Polarity Polarity
        {
            // Cast without validation, so an unknown stored value becomes an unnamed Polarity.
            get => (Polarity)Decoder.GetIntProperty(CVCRSymbologyPropertiesQR.CVCRSPQR_Polarity);
            // The Polarity member's numeric value is sent to the decoder as is.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesQR.CVCRSPQR_Polarity, (int)value);
        }

        /// <summary>
        /// Decode mirrored symbols.
        /// </summary>
        public bool IsMirrorDecodingEnabled
        {
            // Any nonzero stored value reads as true.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesQR.CVCRSPQR_Mirror));
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesQR.CVCRSPQR_Mirror, Convert.ToInt32(value));
        }

        /// <summary>
        /// Find precise corners of QR code.
        /// </summary>
        public bool IsPreciseCornersEnabled
        {
            // Stored as an integer flag; nonzero reads as true.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesQR.CVCRSPQR_PreciseCornerQR));
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesQR.CVCRSPQR_PreciseCornerQR, Convert.ToInt32(value));
        }

        /// <summary>
        /// Binds to the QR enable flag on the shared decoder.
        /// </summary>
        internal QR(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_QR)
        { }

        /// <summary>
        /// Sets whether the dark OR light modules.
        /// </summary>
        /// <param name="polarity">Dark OR light modules.</param>
        public QR SetPolarity(Polarity polarity)
        {
            // Written immediately; returns this for chaining.
            Polarity = polarity;
            return this;
        }

        /// <summary>
        /// Sets whether mirrored symbols should be decoded or not.
        /// </summary>
        /// <param name="enable">Decode mirrored symbols.</param>
        public QR SetMirrorDecodingEnabled(bool enable)
        {
            IsMirrorDecodingEnabled = enable;
            return this;
        }

        /// <summary>
        /// Sets whether the precise corners of QR code must be found or not.
        /// </summary>
        /// <param name="enable">Find precise corners of QR code.</param>
        public QR SetPreciseCornersEnabled(bool enable)
        {
            IsPreciseCornersEnabled = enable;
            return this;
        }
    }
}
