using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Data Matrix symbology.
    /// </summary>
    [PublicAPI]
    public class DataMatrix : ConfigBase<DataMatrix>
    {
        /// <summary>
        /// Dark OR light modules.
        /// </summary>
        public Polarity Polarity
        {
            // Cast without validation, so unknown values become unnamed Polarity values.
            get => (Polarity)Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Polarity);
            // The enum's numeric value is sent to the decoder as is.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Polarity, (int)value);
        }

        /// <summary>
        /// Decode mirrored symbols.
        /// </summary>
        public bool IsMirrorDecodingEnabled
        {
            // Any nonzero stored value reads as true.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Mirror));
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Mirror, Convert.ToInt32(value));
        }

        /// <summary>
        /// Decode rectangular symbols.
        /// </summary>
        public RectangularDecoding IsRectangularDecodingEnabled
        {
            // Two decoder flags are mapped onto one three-state enum.
            get
            {
                // The extended flag is checked first, so it wins if both flags are 1.
                var rectangularDetection = Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_RectExtended);
                // Only exactly 1 counts here. Other nonzero values fall through, unlike the
                // boolean properties, which treat any nonzero as true.
                if (rectangularDetection == 1)
                {
                    return RectangularDecoding.ExtendedEnabled;
                }

                rectangularDetection = Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Rect);
                if (rectangularDetection == 1)
                {
                    return RectangularDecoding.SimpleEnabled;
                }

                // Also returned when either flag holds a value other than 0 or 1.
                return RectangularDecoding.Disabled;
            }
            set
            {
                // Every case writes both flags, so the two modes never end up set at the same time
                // through this setter.
                switch (value)
                {
                    case RectangularDecoding.SimpleEnabled:
                        Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Rect, 1);
                        Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_RectExtended, 0);
                        break;
                    case RectangularDecoding.ExtendedEnabled:
                        Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Rect, 0);
                        Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_RectExtended, 1);
                        break;
                    // Disabled and any unnamed enum value both clear both flags, so nothing throws
                    // here, unlike Code128.EnhancementMethod.
                    default:
                        Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_Rect, 0);
                        Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_RectExtended, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Maximum size of data matrix symbol in modules.
        /// </summary>
        public int MaximumSize
        {
            // Counted in modules, not pixels. Not checked against MinimumSize.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaximumSize);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaximumSize, value);
        }

        /// <summary>
        /// Minimum size of data matrix symbol in modules.
        /// </summary>
        public int MinimumSize
        {
            // Counted in modules. The order of the minimum and maximum settings is not enforced
            // here.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MinimumSize);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MinimumSize, value);
        }

        /// <summary>
        /// Maximum line filter size in pixel.
        /// </summary>
        public int MaxLineFilterSize
        {
            // Given in pixels, unlike MinimumSize and MaximumSize, which are in modules.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaxLineFilterSize);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaxLineFilterSize, value);
        }

        /// <summary>
        /// Maximum module size in pixel.
        /// </summary>
        public int MaxModuleSize
        {
            // Given in pixels.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaxModuleSize);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaxModuleSize, value);
        }

        /// <summary>
        /// Maximum number of detectable modules.
        /// </summary>
        public int MaxNumModules
        {
            // A count of modules, distinct from MaxModuleSize, which is in pixels.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaxNumModule);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_MaxNumModule, value);
        }

        /// <summary>
        /// Search to look for much faster for extremely small data matrix codes.
        /// </summary>
        public bool IsFastDataMatrixSearchEnabled
        {
            // Any nonzero stored value reads as true.
            get => Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_FastDataMatrixSearch));
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesDataMatrix.CVCRSPDM_FastDataMatrixSearch, Convert.ToInt32(value));
        }

        /// <summary>
        /// Binds to the Data Matrix enable flag on the shared decoder.
        /// </summary>
        internal DataMatrix(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_DataMatrix)
        { }

        /// <summary>
        /// Sets whether the dark OR light modules.
        /// </summary>
        /// <param name="polarity">Dark OR light modules.</param>
        public DataMatrix SetPolarity(Polarity polarity)
        {
            Polarity = polarity;
            return this;
        }

        /// <summary>
        /// Sets whether mirrored symbols should be decoded or not.
        /// </summary>
        /// <param name="enable">Decode mirrored symbols.</param>
        public DataMatrix SetMirrorDecodingEnabled(bool enable)
        {
            IsMirrorDecodingEnabled = enable;
            return this;
        }

        /// <summary>
        /// Sets whether rectangular symbols should be decoded or not.
        /// </summary>
        /// <param name="rectangularDecoding">Decode rectangular symbols.</param>
        public DataMatrix SetRectangularDecodingEnabled(RectangularDecoding rectangularDecoding)
        {
            // Writes two decoder properties in sequence. If the second write fails, the first
            // stays applied.
            IsRectangularDecodingEnabled = rectangularDecoding;
            return this;
        }

        /// <summary>
        /// Sets the maximum size of data matrix symbol in modules.
        /// </summary>
        /// <param name="size">Maximum size of data matrix symbol in modules.</param>
        public DataMatrix SetMaximumSize(int size)
        {
            // Written immediately with no validation; returns this for chaining.
            MaximumSize = size;
            return this;
        }

        /// <summary>
        /// Sets the minimum size of data matrix symbol in modules.
        /// </summary>
        /// <param name="size">Minimum size of data matrix symbol in modules.</param>
        public DataMatrix SetMinimumSize(int size)
        {
            MinimumSize = size;
            return this;
        }

        /// <summary>
        /// Sets the maximum line filter size in pixel.
        /// </summary>
        /// <param name="size">Maximum line filter size in pixel.</param>
        public DataMatrix SetMaxLineFilterSize(int size)
        {
            MaxLineFilterSize = size;
            return this;
        }

        /// <summary>
        /// Sets the maximum module size in pixel.
        /// </summary>
        /// <param name="size">Maximum module size in pixel.</param>
        public DataMatrix SetMaxModuleSize(int size)
        {
            MaxModuleSize = size;
            return this;
        }
        /// <summary>
        /// Sets the maximum number of detectable modules.
        /// </summary>
        /// <param name="number">Maximum number of detectable modules.</param>
        public DataMatrix SetMaxNumModules(int number)
        {
            MaxNumModules = number;
            return this;
        }

        /// <summary>
        /// Sets whether the search to look for much faster for extremely small data matrix codes must be enabled or not.
        /// </summary>
        /// <param name="enable">Search to look for much faster for extremely small data matrix codes.</param>
        public DataMatrix SetFastDataMatrixSearchEnabled(bool enable)
        {
            IsFastDataMatrixSearchEnabled = enable;
            return this;
        }
    }
}
