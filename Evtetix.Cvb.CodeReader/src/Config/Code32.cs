using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Code 32 barcode symbology.
    /// </summary>
    [NoReorder, PublicAPI]
    public class Code32 : ConfigBase<Code32>
    {
        /// <summary>
        /// Only the enable flag inherited from ConfigBase is exposed for Code 32; there are no
        /// extra options.
        /// </summary>
        internal Code32(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_Code32)
        {
        }
    }
}
