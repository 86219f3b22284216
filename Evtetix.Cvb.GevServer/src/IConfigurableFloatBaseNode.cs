using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Interface for a FloatNode or FloatRegNode.
    /// </summary>
    public interface IConfigurableFloatBaseNode : IConfigurableSelectorNode, IFloatNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetFloatBufferRepresentation</remarks>
        /// <summary>
        /// Gets or sets the representation for the raw floating point value. This property
        /// is ignored on bigendian systems as an AS IEEE conform representation is needed.
        /// </summary>
        NumberRepresentation Representation {
            // The summary states that the setting is ignored on big-endian systems.
            get;
            set;
        }

    }
}
