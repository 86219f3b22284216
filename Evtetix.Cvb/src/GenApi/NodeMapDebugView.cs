/*
 * Gives the debugger a flattened view of a node map. Info exposes the map's descriptive strings
 * and XML versions, and Items lists the nodes from the map's Values.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Evtetix.Cvb.GenApi
{
    internal sealed class NodeMapDebugView
    {
        /// <summary>
        /// RootHidden shows Info's properties directly at the top level instead of under an
        /// Information entry.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Info Information { get; private set; }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Node[] Items
        {
            // Builds a new array on every read, a snapshot of the nodes currently held; RootHidden
            // lists them as direct children.
            get { return Information.Dictionary.Values.ToArray(); }
        }

        public NodeMapDebugView(NodeMap dictionary)
        {
            Information = new Info(dictionary);
        }

        public class Info
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public readonly NodeMap Dictionary;

            public Info(NodeMap dictionary)
            {
                // Rejects a null map here, since every property below dereferences Dictionary.
                if (dictionary == null)
                    throw new ArgumentNullException("dictionary");
                Dictionary = dictionary;
            }

            public string ModuleName
            {
                get { return Dictionary.ModuleName; }
            }

            public string ModelName
            {
                get { return Dictionary.ModelName; }
            }

            public string VendorName
            {
                get { return Dictionary.VendorName; }
            }

            public string Description
            {
                get { return Dictionary.Description; }
            }

            public string ToolTip
            {
                get { return Dictionary.ToolTip; }
            }

            public string TransportLayerNamespace
            {
                get { return Dictionary.TransportLayerNamespace; }
            }

            /// <summary>
            /// Displayed with the XML prefix in capitals, while the NodeMap properties it reads use
            /// Xml.
            /// </summary>
            public GenApiVersion XMLFileSchemaVersion
            {
                get { return Dictionary.XmlFileSchemaVersion; }
            }

            public GenApiVersion XMLFileVersion
            {
                get { return Dictionary.XmlFileVersion; }
            }
        }
    }
}
