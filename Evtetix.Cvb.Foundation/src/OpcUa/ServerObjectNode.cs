/*
 * Wraps a native OPC UA object node on the server side, either by adopting an existing handle or
 * by creating a new node under a parent node with no server attached yet.
 */
namespace Evtetix.Cvb.Foundation.OpcUa
{
using PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using System;

public class ServerObjectNode : ServerNodeBase, IObjectNode
  { // -------------------------------------------------------------------------
  internal ServerObjectNode(IntPtr handle, OpcUaServer parent)
    : base(handle, parent)
    { }

  /// <summary>
  /// The parent is null-checked before CreateNode runs, so a null parent throws
  /// ArgumentNullException, reported under the name Server, before the namespace range is tested.
  /// </summary>
  public ServerObjectNode(int namespaceIndex, string identifier, IServerNode parent)
    : this(CreateNode(namespaceIndex, identifier, EnsureNonNull(parent, "Server").NodeId), null)
    { }

  private static IntPtr CreateNode(int namespaceIndex, string identifier, NodeId parent)
    {
    // NodeId validation rule tests
    if (namespaceIndex < 1 || namespaceIndex > UInt16.MaxValue)
       {
       throw new ArgumentOutOfRangeException("Namespace index must be between 1 and 65535");
       }
    if (identifier == null)
       {
       throw new ArgumentNullException("identifier");
       }

    return StringUtilities.UnmanagedStringCall(
       () => OpcUaLib.CreateObjectW((UInt16)namespaceIndex, identifier, parent.Handle),
       () => OpcUaLib.CreateObject((UInt16)namespaceIndex, identifier, parent.Handle));
    }
  }
}
