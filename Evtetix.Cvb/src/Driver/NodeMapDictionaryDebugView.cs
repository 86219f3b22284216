/*
 * Debugger proxy for a NodeMapDictionary that shows its node maps as a flat array without their
 * keys; a null dictionary is rejected at construction.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.Driver
{
    internal class NodeMapDictionaryDebugView
    {
        private readonly NodeMapDictionary _dictionary;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public NodeMap[] Items => _dictionary.Values.ToArray();

        public NodeMapDictionaryDebugView(NodeMapDictionary dictionary)
        {
            _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
        }
    }
}
