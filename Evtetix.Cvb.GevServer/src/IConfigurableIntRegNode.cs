using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node which values are composed from register buffers.
    /// </summary>
    public interface IConfigurableIntRegNode : IConfigurableRegisterNode, IConfigurableIntegerBaseNode
    {
        
        /// <summary>
        /// Gets or sets whether the integer value is treated as a signed value.
        /// </summary>
        bool IsSigned { get; set; }
    }
}
