using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node holding a string value.
    /// </summary>
    public interface IConfigurableStringNode : IConfigurableValueNode, IStringNode
    {
        /// <summary>
        /// Gets or sets the ValueConfig property of the <see cref="StringNode"/>, which is the string value of the referred node if it has one, or the static string value.
        /// <para>Most nodes have fixed values written to the XML file (static values). Some nodes, however, may not have a static value but rather refer to another node, which can be an IntSwissKnifeNode (in the case of an IntegerNode), a FloatSwissKnifeNode (in the case of a FloatNode), or to another IntegerNode, FloatNode, or EnumerationNode. All nodes that could have an 'indirect' value also have a static value, which is used as the default if the indirect referred node doesn't exist.</para>
        /// </summary>
        ValueVariant<IConfigurableStringNode, string> ValueConfig { get; set; }
    }
}
