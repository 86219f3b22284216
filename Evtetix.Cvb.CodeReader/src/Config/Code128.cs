using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Code 128 barcode symbology.
    /// </summary>
    [PublicAPI]
    public class Code128 : ConfigBase<Code128>
    {
        /// <summary>
        /// Minimum number of characters.
        /// </summary>
        public int MinimumLength
        {
            // Read live from the decoder every time; nothing is cached.
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_MinLength);
            // Not validated here or checked against MaximumLength.
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_MinLength, value);
        }

        /// <summary>
        /// Maximum number of characters.
        /// </summary>
        public int MaximumLength
        {
            get => Decoder.GetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_MaxLength);
            set => Decoder.SetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_MaxLength, value);
        }

        /// <summary>
        /// Method to enhance "poor" Code 128 symbologies.
        /// </summary>
        public Enhancement EnhancementMethod
        {
            // The single enum is built from two separate boolean decoder properties, one for each
            // enhancement method.
            get
            {
                // Read on its own; nonzero counts as on.
                bool method1 = Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_EnhanceMethod1));
                bool method2 = Convert.ToBoolean(Decoder.GetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_EnhanceMethod2));

                Enhancement method = Enhancement.None;

                // Both checks must come before the single-flag cases, otherwise All would be
                // reported as Method1. Example: flags 1 and 1 give All (3).
                if (method1 && method2)
                {
                    method = Enhancement.All;
                }
                else if (method1)
                {
                    method = Enhancement.Method1;
                }
                else if (method2)
                {
                    method = Enhancement.Method2;
                }

                return method;
            }
            // Always writes both flags, so switching from All to Method2 also clears method 1.
            set
            {
                bool method1, method2;
                switch (value)
                {
                    case Enhancement.None:
                        method1 = false;
                        method2 = false;
                        break;

                    case Enhancement.Method1:
                        method1 = true;
                        method2 = false;
                        break;

                    case Enhancement.Method2:
                        method1 = false;
                        method2 = true;
                        break;

                    case Enhancement.All:
                        method1 = true;
                        method2 = true;
                        break;

                    // Any integer cast to Enhancement outside 0 to 3 is rejected before anything
                    // is written, so the decoder stays unchanged.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }

                // The two writes are separate calls. If the second throws, method 1 is already
                // updated and the pair is left inconsistent.
                Decoder.SetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_EnhanceMethod1, Convert.ToInt32(method1));
                Decoder.SetIntProperty(CVCRSymbologyPropertiesCode128.CVCRSPC128_EnhanceMethod2, Convert.ToInt32(method2));
            }
        }

        /// <summary>
        /// Binds to the Code 128 enable flag on the shared decoder.
        /// </summary>
        internal Code128(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_Code128)
        { }

        /// <summary>
        /// Sets the minimum number of characters.
        /// </summary>
        /// <param name="length">Minimum number of characters.</param>
        public Code128 SetMinimumLength(int length)
        {
            MinimumLength = length;
            return this;
        }

        /// <summary>
        /// Sets the maximum number of characters.
        /// </summary>
        /// <param name="length">Maximum number of characters.</param>
        public Code128 SetMaximumLength(int length)
        {
            MaximumLength = length;
            return this;
        }

        /// <summary>
        /// Sets the method to enhance "poor" Code 128 symbologies.
        /// </summary>
        /// <param name="method">Method to enhance "poor" Code 128 symbologies.</param>
        public Code128 SetEnhancementMethod(Enhancement method)
        {
            EnhancementMethod = method;
            return this;
        }

        /// <summary>
        /// Method to enhance "poor" Code 128 symbologies.
        /// </summary>
        public enum Enhancement
        {
            /// <summary>
            /// No enhancement.
            /// </summary>
            None = 0,

            /// <summary>
            /// Method 1.
            /// </summary>
            Method1 = 1,

            /// <summary>
            /// Method 2.
            /// </summary>
            Method2 = 2,

            /// <summary>
            /// Method 1 and method 2.
            /// </summary>
            All = 3,
        }
    }
}
