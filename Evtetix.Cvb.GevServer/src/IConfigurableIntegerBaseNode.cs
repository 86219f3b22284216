using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node which holds an integer value.
    /// </summary>
    public interface IConfigurableIntegerBaseNode : IConfigurableSelectorNode, IIntegerNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetIntBufferRepresentation</remarks>
        /// <summary>
        /// Gets or sets the number representation(how the bits in
        /// memory should be interpreted, assuming a byte order as in the register class)
        /// for the value in a register.
        /// </summary>
        NumberRepresentation Representation {
            // The bits are interpreted using the byte order of the register.
            get;
            set;
        }

    }
}
