using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node holding a Boolean value.
    /// </summary>
    interface IConfigurableBooleanNode : IConfigurableValueNode, IBooleanNode
    {
        /// <remarks>Generated wrapper for GevServerLib function SetNodeOnValue</remarks>
        /// <summary>
        /// Gets or sets the integer value corresponding to a Boolean TRUE
        /// </summary>
        long OnValue { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetNodeOffValue</remarks>
        /// <summary>
        /// Gets or sets the integer value corresponding to a Boolean FALSE
        /// </summary>
        long OffValue { get; set; }
        /// <summary>
        /// Gets or sets the ValueConfig property of the <see cref="BooleanNode"/>
        /// <para>Most nodes have fixed values written to the XML file (static values). Some nodes, however,
        /// may not have a static value but rather refer to another node, which can be an
        /// IntSwissKnifeNode or a FloatSwissKnifeNode. All nodes that could have an 'indirect' value also have a
        /// static value, which is used as the default if the indirect referred node doesn't exist.</para>
        /// <para>Note that when reading the current property value of this BooleanNode, the value of the referred
        /// node (if any) is read, up and down the ownership tree until a non-zero OnValue or OffValue is found. If
        /// the value is neither OnValue or OffValue, false is returned.</para>
        /// </summary>
        ValueVariant<IConfigurableIntegerBaseNode, long> ValueConfig { get; set; }
    }
}
