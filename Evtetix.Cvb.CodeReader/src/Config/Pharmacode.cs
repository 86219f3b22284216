using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Pharma Code symbology.
    /// </summary>
    [PublicAPI]
    public class Pharmacode : ConfigBase<Pharmacode>
    {
        /// <summary>
        /// Minimum numbers of bars and spaces in barcode image.
        /// </summary>
        public int MinimumNumberBars
        {
            // Counts bars and spaces together, as the summary states. Not checked against
            // MaximumNumberBars.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MinNumBars);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MinNumBars, value);
        }

        /// <summary>
        /// Maximum numbers of bars and spaces in barcode image.
        /// </summary>
        public int MaximumNumberBars
        {
            // Read live from the decoder and never cached.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MaxNumBars);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MaxNumBars, value);
        }

        /// <summary>
        /// Minimum barcode value.
        /// </summary>
        public int MinimumValue
        {
            // The minimum and maximum value settings are independent writes; their order is not
            // enforced here.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MinValue);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MinValue, value);
        }

        /// <summary>
        /// Maximum barcode value.
        /// </summary>
        public int MaximumValue
        {
            // Read live from the decoder.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MaxValue);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesPharmaCode.CVCRSPP_MaxValue, value);
        }

        /// <summary>
        /// Binds to the Pharmacode enable flag on the shared decoder.
        /// </summary>
        internal Pharmacode(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_Pharmacode)
        { }

        /// <summary>
        /// Sets the minimum numbers of bars and spaces in barcode image.
        /// </summary>
        /// <param name="value">Minimum numbers of bars and spaces in barcode image.</param>
        public Pharmacode SetMinimumNumberBars(int value)
        {
            // Written immediately with no validation; returns this for chaining.
            MinimumNumberBars = value;
            return this;
        }

        /// <summary>
        /// Sets the maximum numbers of bars and spaces in barcode image.
        /// </summary>
        /// <param name="value">Maximum numbers of bars and spaces in barcode image.</param>
        public Pharmacode SetMaximumNumberBars(int value)
        {
            MaximumNumberBars = value;
            return this;
        }

        /// <summary>
        /// Sets the minimum barcode value.
        /// </summary>
        /// <param name="value">Minimum barcode value.</param>
        public Pharmacode SetMinimumValue(int value)
        {
            MinimumValue = value;
            return this;
        }

        /// <summary>
        /// Sets the maximum barcode value.
        /// </summary>
        /// <param name="value">Maximum barcode value.</param>
        public Pharmacode SetMaximumValue(int value)
        {
            MaximumValue = value;
            return this;
        }
    }
}
