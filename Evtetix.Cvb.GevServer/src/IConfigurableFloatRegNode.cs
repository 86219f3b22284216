using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node which value is composed from register buffers.
    /// </summary>
    public interface IConfigurableFloatRegNode : IConfigurableRegisterNode, IConfigurableFloatBaseNode
    {
        
        /// <summary>
        /// Gets or sets whether the float value is treated as a signed value.
        /// </summary>
        bool IsSigned { get; set; }
    }
}
