using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated prototype for GevServerLib API</remarks>
    /// <summary>
    /// Represents a node which value is represented as a float value..
    /// </summary>
    interface IConfigurableFloatNode : IConfigurableFloatBaseNode
    {
        /// <summary>
        /// Each of these settings holds either a referred float node or a static double.
        /// </summary>
        ValueVariant<IConfigurableFloatBaseNode, double> MinConfig { get; set; }
        ValueVariant<IConfigurableFloatBaseNode, double> MaxConfig { get; set; }
        ValueVariant<IConfigurableFloatBaseNode, double> IncrementConfig { get; set; }
        ValueVariant<IConfigurableFloatBaseNode, double> ValueConfig { get; set; }
        /// <remarks>Generated wrapper for GevServerLib function SetNodeDisplayPrecision</remarks>
        /// <summary>
        /// Gets or sets the value of this node.
        /// </summary>
        double DisplayPrecision { get; set; }
    }
}
