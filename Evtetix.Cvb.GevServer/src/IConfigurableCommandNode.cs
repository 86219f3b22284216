using System;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a command node, which allows an application to initiate an
    /// operation, such as acquiring images or restoring default camera settings.
    /// </summary>
    public interface IConfigurableCommandNode : IConfigurableValueNode, ICommandNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetEnumerationEntryBuffer,SetCommandPollingTime</remarks>
        /// <summary>
        /// Gets or sets the polling interval. Returns 0 if polling is not appropriate.
        /// </summary>
        TimeSpan PollingTime { get; set; }
        /// <summary>
        /// Gets or sets the CommandConfig property of this <see cref="CommandNode"/>, 
        /// which is the the 'command value' to be written to the CommandNode to trigger
        /// execution, normally static, though may be an indirect reference as used by the
        /// ValueConfig property.
        /// </summary>
        ValueVariant<IConfigurableIntegerBaseNode, long> CommandConfig { get; set; }
        /// <summary>
        /// Gets or sets the ValueConfig property of the <see cref="CommandNode"/>, which is the value of the referred node if it has one, or the static value.
        /// </summary>
        ValueVariant<IConfigurableIntegerBaseNode, long> ValueConfig { get; set; }
    }
}
