using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// This class provides access to the configuration options of the USPS Intelligent Mail symbology.
    /// </summary>
    [PublicAPI]
    public class UspsIntelligentMail : ConfigBase<UspsIntelligentMail>
    {
        /// <summary>
        /// USPS Intelligent Mail exposes only the inherited enable flag.
        /// </summary>
        internal UspsIntelligentMail(Decoder decoder)
            : base(decoder, CVCRSymbologies.CVCRS_USPSIntelligentMail)
        { }
    }
}
