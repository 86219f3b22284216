/*
 * Declares a node map that is also a name-keyed dictionary of configurable nodes and records its
 * GenApi XML file version.
 */
using System.Collections.Generic;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    public interface IConfigurableNodeMap : INodeMap, IDictionary<string, IConfigurableNode>
    {
        IConfigurableNode this[string name] { get; set; }
        void Add(IConfigurableNode node);
        bool Remove(IConfigurableNode node);
        GenApiVersion XmlFileVersion { get; set; }
    }
}
