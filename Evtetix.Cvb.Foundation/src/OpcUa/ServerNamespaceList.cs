/*
 * Keeps a managed list of namespace names alongside an OPC UA server, where each name's list
 * position is meant to equal the namespace index the server assigns. The list starts with two
 * preset entries at indices 0 and 1. The only way to grow it is Add, which registers the name
 * natively before appending it, and every other mutation through the list interfaces throws
 * NotSupportedException.
 */
namespace Evtetix.Cvb.Foundation.OpcUa
{
using PInvoke;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class ServerNamespaceList : IList<string>
  { // -------------------------------------------------------------------------
  
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly OpcUaServer Parent;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly List<string> Container;

  public ServerNamespaceList(OpcUaServer parent)
    {
    if (parent == null)
       { throw new ArgumentNullException("parent"); }

    // The two preset entries occupy indices 0 and 1, so the first added namespace is expected at
    // index 2.
    Container = new List<string>(new[] { "Namespace0", "URI::QuaroRo" });

    Parent = parent;
    }

  #region Implementation of IList<string>
  public string this[int index]
    { // return element at requested location
    get { return Container[index]; }
    }

  /// <summary>
  /// The interface setter throws, so entries can only be read by index.
  /// </summary>
  string IList<string>.this[int index]
    {
    get { return this[index]; }
    set { throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name)); }
    }


  public int Count
    {
    get { return Container.Count; }
    }

  /// <summary>
  /// Forwards to Add and discards the returned namespace index.
  /// </summary>
  void ICollection<string>.Add(string item)
    {
    Add(item);
    }

  /// <summary>
  /// Returns the index the server assigned, after asserting that the name's list position equals
  /// it; for example, the first Add after construction expects index 2. Because IndexOf finds the
  /// first match, adding a name already in the list trips the assert unless the server returns that
  /// earlier index.
  /// </summary>
  public int Add(string name)
    {
    if (name == null)
       {
       throw new ArgumentNullException("name");
       }
    // register new namespace to server
    ushort namespaceIndex = 0;

    // Windows uses the W variant and Linux the plain one; on any other system the method throws
    // before the list changes.
    if (Evtetix.Cvb.Runtime.InteropServices.OperatingSystem.IsWindows())
       {
       namespaceIndex = Parent.NativeCall<ushort>((out ushort p) => OpcUaLib.ServerAddNameSpaceW(Parent.Handle, name, out p));
       }
    else if(Evtetix.Cvb.Runtime.InteropServices.OperatingSystem.IsLinux())
       {
       namespaceIndex = Parent.NativeCall<ushort>((out ushort p) => OpcUaLib.ServerAddNameSpace(Parent.Handle, name, out p));
       }
    else
       {
       throw new InvalidOperationException("incompatible operating system encountered");
       }

    // store namespace
    Container.Add(name);

    // sanity check
    Trace.Assert(Container.IndexOf(name) == namespaceIndex);

    // return new namespace index
    return namespaceIndex;
    }

  public bool Contains(string name)
    {
    return Container.Contains(name);
    }

  public void CopyTo(string[] array, int arrayIndex)
    {
    Container.CopyTo(array, arrayIndex);
    }

  public IEnumerator<string> GetEnumerator()
    {
    return Container.GetEnumerator();
    }

  /// <summary>
  /// Returns the first matching position, or -1 if the name is absent.
  /// </summary>
  public int IndexOf(string name)
    {
    return Container.IndexOf(name);
    }

  /// <summary>
  ///   This collection is read-only
  /// </summary>
  bool ICollection<string>.IsReadOnly
    {
    get { return true; }
    }

  // N.B. these methods are hidden on purpose as this collection is read-only!!
  void ICollection<string>.Clear()
    {
    throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }

  void IList<string>.Insert(int index, string item)
    {
    throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }

  bool ICollection<string>.Remove(string item)
    {
    throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }

  void IList<string>.RemoveAt(int index)
    {
    throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }
  #endregion

  #region Implementation of IEnumerable
  IEnumerator IEnumerable.GetEnumerator()
    {
    return Container.GetEnumerator();
    }
  #endregion
  }
  // -------------------------------------------------------------------------
}
