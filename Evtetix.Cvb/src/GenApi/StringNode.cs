/*
 * Exposes a node's content as a string property: reading calls ToString() and writing calls
 * FromString(), so Value adds no conversion or caching of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.GenApi
{
  public class StringNode : ValueNode, IStringNode
  {
    internal StringNode(NodeMap parent, IntPtr handle)
      : base(parent, handle)
    {
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public string Value
    {
      get
      {
        return ToString();
      }
      set
      {
        FromString(value);                
      }
    }
  }
}
