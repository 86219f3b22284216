namespace Evtetix.Cvb.Foundation.OpcUa
{
using PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using System;
using System.Collections.Generic;

/// <summary>
/// Caches wrappers by node id string so repeated lookups return the same object.
/// </summary>
public sealed class ServerNodes : IDisposable
  { // -------------------------------------------------------------------------
  // --------------------------------------- Variables
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly OpcUaServer Parent;

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private readonly IDictionary<string, ServerNodeBase> RequestedNodes;

  // --------------------------------------- Initialization
  /// <summary>
  ///   Initializes the node collection for the given <see cref = "Parent" />
  /// </summary>
  internal ServerNodes(OpcUaServer parent)
    {
    if (parent == null)
       { throw new ArgumentNullException("parent"); }

    Parent = parent;
    RequestedNodes = new Dictionary<string, ServerNodeBase>();
    }

  ~ServerNodes()
    {
    Dispose(false);
    }

  #region Implementation of IDisposable
  public void Dispose()
    {
    Dispose(true);
    GC.SuppressFinalize(this);
    }

  /// <summary>
  /// Only the managed wrappers are disposed; exceptions from one node are swallowed so the rest are
  /// still disposed.
  /// </summary>
  private void Dispose(bool disposing)
    { // dispose any obtained nodes
    if (disposing)
       {
       foreach (var node in RequestedNodes.Values)
          {
          // N.B. the native handles are automatically deleted when the server is deleted,
          //      so we don't dispose of the native objects.
          try
             {
             if (node != null && !node.IsDisposed)
                {
                node.Dispose();
                }
             }
          catch
             { }
          }
       }
    }
  #endregion

  // --------------------------------------- Public access
  /// <summary>
  ///   Gets the root folder node
  /// </summary>
  public IServerNode RootFolder
    {
    get
       { // Retrieve OPC root folder object
       // The temporary id is disposed after lookup; the cache key is its string form, not the
       // object.
       using (var nodeId = new NumericNodeId(NativeNamespace0NodeIDs.ROOTFOLDER))
          {
          return this[nodeId];
          }
       }
    }

    public IServerNode this[int namespaceIndex, string identifier]
    { // return requested node
    get
       {
       using (var id = new StringNodeId(namespaceIndex, identifier))
          {
          return this[id];
          }
       }
    }

  public IServerNode this[int namespaceIndex, long identifier]
    { // return requested node
    get
       {
       using (var id = new NumericNodeId(namespaceIndex, identifier))
          {
          return this[id];
          }
       }
    }

  public IServerNode this[int namespaceIndex, Guid identifier]
    { // return requested node
    get
       {
       using (var id = new GuidNodeId(namespaceIndex, identifier))
          {
          return this[id];
          }
       }
    }

  public IServerNode this[int namespaceIndex, byte[] identifier]
    { // return requested node
    get
       {
       using (var id = new OpaqueNodeId(namespaceIndex, identifier))
          {
          return this[id];
          }
       }
    }

  /// <summary>
  /// A cached wrapper is reused unless it has been disposed, in which case a new one is fetched and
  /// cached.
  /// </summary>
  public IServerNode this[NodeId key]
    { // return requested node
    get
       {
       // check parameters
       if (key == null)
          { throw new ArgumentNullException("key"); }

       ServerNodeBase node = null;

       // N.B. key.ToString() is the node string represenation of the nodeid
       var nodeId = key.ToString();
       if (RequestedNodes.ContainsKey(nodeId))
          { node = RequestedNodes[nodeId]; }

       if (node == null || node.IsDisposed)
          {
          // The handle must be released if wrapping fails, or the native reference would leak.
          var id = Parent.NativeCall<IntPtr>((out IntPtr p) => OpcUaLib.ServerGetNode(Parent.Handle, key.Handle, out p));
          try
             {
             node = ServerNodeBase.FromHandle(id, Parent);
             }
          catch
             { // if the object couldn't be created, release it as well
             ImgLib.ReleaseObject(ref id);
             
             // rethrow exception
             throw; 
             }

          // Retrieved node now owns an own shared instance - store in dictionary for later use
          RequestedNodes[nodeId] = node;
          }

       return node;
       }
    }

  #region Public Access
  /// <summary>
  /// Only ServerNodeBase instances are accepted because the native call needs their handle.
  /// </summary>
  public void Add(IServerNode node)
    {
    // check parameters
    if (node == null)
       { throw new ArgumentNullException("node"); }

    var serverNode = node as ServerNodeBase;
    if (serverNode == null)
       { throw new ArgumentException("Node is not a ServerNode"); }

    // add this node to the servers address space
    Parent.NativeCall(() => OpcUaLib.ServerAddNode(Parent.Handle, serverNode.Handle));

    // let the node know which server is using it
    serverNode.Server = Parent;

    // store in the request cache for lazy initialization
    RequestedNodes.Add(node.NodeId.ToString(), serverNode);
    }

  /// <summary>
  /// Server is cleared first so method callbacks are deregistered before the native node is
  /// removed.
  /// </summary>
  public void Remove(IServerNode node)
    {
    // check parameters
    if (node == null)
       { throw new ArgumentNullException("node"); }

    var serverNode = node as ServerNodeBase;
    if (serverNode == null)
       { throw new ArgumentException("Node is not a ServerNode"); }

    // let the node know that it's not being used anymore
    serverNode.Server = null;

    // remove this node from the servers address space
    Parent.NativeCall(() => OpcUaLib.ServerRemoveNode(Parent.Handle, serverNode.Handle));

    // remove from the request cache
    RequestedNodes.Remove(node.NodeId.ToString());
    }
  #endregion
  }
}
