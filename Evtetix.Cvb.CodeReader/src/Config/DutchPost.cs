using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the Dutch Post barcode symbology.
    /// </summary>
    [PublicAPI]
    public class DutchPost : ConfigBase<DutchPost>
    {
        /// <summary>
        /// Dutch Post exposes only the inherited enable flag.
        /// </summary>
        internal DutchPost(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_DutchPost)
        { }
    }
}
