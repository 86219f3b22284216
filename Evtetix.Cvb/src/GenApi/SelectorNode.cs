using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Evtetix.Cvb.GenApi
{
  /// <summary>
  /// A value node that other features may depend on as their selector.
  /// </summary>
  public abstract class SelectorNode : ValueNode, ISelectorNode
  {
    internal SelectorNode(NodeMap parent, IntPtr handle)
      : base(parent, handle)
    {
    }
    /// <summary>
    /// Gets a value indicating whether this instance is selector.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The returned value depends on the value of the <c><see cref="SelectedNodes"/></c> property.
    /// </para>
    /// </remarks>
    public bool IsSelector
    {
      get
      {
        // Queried once and cached, so later changes in dependencies are not reflected.
        if (!_isSelector.HasValue)
        {
          _isSelector = GetDependentNodeCount(Node.NodeList.Selected) > 0;
        }
        return _isSelector.Value;
      }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool? _isSelector;

    IEnumerable<IValueNode> ISelectorNode.SelectedNodes
    {
      get
      {
        return SelectedNodes;
      }
    }

    /// <summary>
    /// Contains all features that are dependent on this selector.
    /// </summary>
    public IEnumerable<ValueNode> SelectedNodes
    {
      get
      {
        // Queried anew on every read.
        return GetDependentNodes<ValueNode>(Node.NodeList.Selected);
      }
    }
  }

  /// <summary>
  /// Second wrapper over the handle of an existing selector node.
  /// </summary>
  internal class SelectorNodeRef : SelectorNode
  {
    internal SelectorNodeRef(SelectorNode referencedNode) : base(referencedNode.NodeMap, referencedNode.Handle)
    {
    }
    protected override void Dispose(bool disposing)
    {
      try
      {
        // Detach errors are ignored so the base disposal still runs.
        Detach();
      }
      catch
      {
      }
      base.Dispose(disposing);
    }
  }
}
