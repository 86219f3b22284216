namespace Evtetix.Cvb.Foundation.OpcUa
{
using PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

/// <summary>
/// Base for nodes held by a server; Server is null until the node is added.
/// </summary>
public class ServerNodeBase : NodeBase, IServerNode
  { // -------------------------------------------------------------------------
 
  // --------------------------------------- Initialization
  protected ServerNodeBase(IntPtr handle, OpcUaServer parent)
    : base(handle)
    { // store native handle and owner
    Server = parent;
    }

  /// <summary>
  /// Picks the wrapper class from the native node class; unknown classes fall back to
  /// GenericServerNode, so the result is never null.
  /// </summary>
  public static ServerNodeBase FromHandle(IntPtr handle, OpcUaServer parent)
    {
    // examine the node class
    switch (NodeClassFromHandle(handle))
       {
       case NodeClass.Object:
          return new ServerObjectNode(handle, parent);
       case NodeClass.Variable:
          return ServerVariableNodeBase.FromHandle(handle, parent);
       case NodeClass.Method:
          return new ServerMethodNode(handle, parent);

       // generic types for lazy implementation, in case users don't know the **exact** node type yet
       case NodeClass.ObjectType:
          return new ServerObjectTypeNode(handle, parent);
       case NodeClass.VariableType:
          return new ServerVariableTypeNode(handle, parent);

       default:
          return new GenericServerNode(handle, parent);
       }
    }

  /// <summary>
  /// Use ShareObject.Yes only for handles not already shared, so each wrapper has one matching
  /// release.
  /// </summary>
  public static ServerNodeBase FromHandle(IntPtr handle, ShareObject doShare, OpcUaServer parent)
    {
    var returnObject = FromHandle(handle, parent);
    if (doShare == ShareObject.Yes)
       { // perform a share on node from native code to make sure native 
       // resources are keepalive until the user releases the object.

       // N.B. we could have done that in FromHandle as well, but that method is
       //      also used when receiving native nodes we already have shared.
       //      Sharing here makes sure that we have the same amount of Share/Release
       //      calls even though the object might be initialized from different
       //      points in the code. Cross-platform.
       ImgLib.ShareObject(handle);
       }
    return returnObject;
    }

  #region Implementation of INode
  /// <summary>
  ///   Gets the <see cref = "OpcUaServer" /> that owns/uses this node
  /// </summary>
  public virtual OpcUaServer Server
    {
    get;
    internal set;
    }
  #endregion

  // --------------------------------------- Helpers
  protected static T EnsureNonNull<T>(T value, string name = null)
     where T : class
    {
    if (value == null)
       {
       throw new ArgumentNullException(name ?? "value");
       }
    return value;
    }
  }
}
