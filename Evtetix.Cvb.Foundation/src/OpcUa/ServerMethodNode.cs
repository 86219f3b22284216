/*
 * Wraps a native OPC UA method node on the server side. It either creates a new native node or
 * adopts an existing one, mirrors the node's input and output parameter lists in two managed
 * collections, and turns native method invocations into the managed Called event. Parameters added
 * through a collection are registered natively first and only then appended locally, so list
 * positions match the native argument indices. When the node is given a server, the instance's
 * callback delegate is registered natively. On each call, inputs are read by index and type,
 * handlers fill an output array, and those values are written back by index and type.
 */
namespace Evtetix.Cvb.Foundation.OpcUa
{
using PInvoke;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

public class ServerMethodNode : ServerNodeBase, IServerMethodNode
  { // -------------------------------------------------------------------------
  /// <summary>
  /// Adopts an existing native handle and rebuilds both parameter collections from what the native
  /// node already declares, so parameters present before wrapping show up in Count and enumeration.
  /// </summary>
  internal ServerMethodNode(IntPtr handle, OpcUaServer parent)
    : base(handle, parent)
    { // initialize input parameter collection
    InputParameters = FillParameters(ParameterType.Input);

    // initialize output parameter collection
    OutputParameters = FillParameters(ParameterType.Output);

    // register method callback
    _called = new OpcUaLib.NodeCallback(OnCalled);
    }

  /// <summary>
  /// Creates a new native method node under the parent's NodeId with no server attached. The parent
  /// argument is checked before CreateNode runs, so a null parent throws ArgumentNullException even
  /// when the namespace index is also out of range.
  /// </summary>
  public ServerMethodNode(int namespaceIndex, string identifier, IServerNode parent)
    : this(CreateNode(namespaceIndex, identifier, EnsureNonNull(parent, "parent").NodeId), null)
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

    // Both a W and a plain variant of the native call are supplied, and the helper picks which one
    // to run; the returned handle becomes the node's native handle.
    return StringUtilities.UnmanagedStringCall(
       () => OpcUaLib.CreateMethodW((UInt16)namespaceIndex, identifier, parent.Handle),
       () => OpcUaLib.CreateMethod((UInt16)namespaceIndex, identifier, parent.Handle));
    }

  // --------------------------------------- Parameters
  private IServerMethodParameterCollection FillParameters(ParameterType type)
    { // retrieve number of parameters currently added for this node.
    // Only the count and the data types are read back, not the names, so parameters loaded this
    // way have a null Name.
    var count = this.NativeCall<UIntPtr>((out UIntPtr p) => OpcUaLib.NGetMethodParameterCount(Handle, type, out p)).ToUInt32();

    // create parameter collection
    var parameters = new IMethodParameter[count];

    // fill in parameters types
    for (var i = 0U; i < count; ++i)
       { // fetch data type for index
       // Index i is the native parameter position, and parameters[i] keeps that same position,
       // which GetInputArguments and SetOutputArguments later depend on.
       var dt = this.NativeCall<DataType>((out DataType p) => OpcUaLib.NGetMethodParameterType(Handle, type, (UIntPtr)i, out p));

       // add parameter
       parameters[i] = new MethodParameter() { DataType = dt };
       }

    // initialize collection
    return new ParameterCollection(this, type, parameters);
    }

  #region Nested type: ParameterCollection
  /// <summary>
  /// Managed mirror of one parameter direction of the owning node. It forwards additions to native
  /// code and keeps a local list for counting, lookup and enumeration; entries can only be
  /// appended, never cleared or removed.
  /// </summary>
  private class ParameterCollection : IServerMethodParameterCollection
    { // --------------------------------------- Fields
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ServerMethodNode _parent;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ParameterType _type;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<IMethodParameter> _list;

    // --------------------------------------- Initialization
    public ParameterCollection(ServerMethodNode parent, ParameterType type, IMethodParameter[] parameters)
      { // store instance variables
      _parent = parent;
      _type = type;
      // The list copies the given array, so later Adds do not touch the caller's array.
      _list = new List<IMethodParameter>(parameters);
      }

    #region Implementation of ICollection<MethodParameter>
    public int Count
      { // query our list as it is always up to date
      get { return _list.Count; }
      }

    public bool IsReadOnly
      { // parameters may be added
      get { return false; }
      }

    public void Add(string name, DataType dataType)
      { // convert to method item and call add
      Add(new MethodParameter() { Name = name, DataType = dataType });
      }

    /// <summary>
    /// Registers the parameter natively first and appends it locally only if that succeeds, so a
    /// failing native call or a rejected type leaves the list in step with the native parameter
    /// indices.
    /// </summary>
    public void Add(IMethodParameter item)
      { // make sure the item is valid
      if (item == null)
         { throw new ArgumentNullException("item"); }

      // make sure name is valid
      if (item.Name == null)
         { throw new ArgumentNullException("Name"); }

      // make sure data type is valid
      switch (item.DataType)
         {
         // Integer-like types, Boolean included, are registered with a long default of 0.
         case DataType.Boolean:
         case DataType.SByte:
         case DataType.Byte:
         case DataType.Int16:
         case DataType.UInt16:
         case DataType.Int32:
         case DataType.UInt32:
         case DataType.Int64:
         case DataType.UInt64:
            // add the parameter
            _parent.NativeCall(() => StringUtilities.UnmanagedStringCall(
               () => OpcUaLib.NAddMethodParameterW(_parent.Handle, item.Name, _type, item.DataType, 0L),
               () => OpcUaLib.NAddMethodParameter(_parent.Handle, item.Name, _type, item.DataType, 0L)));
            break;

         // Both floating-point types take a double default of 0.0.
         case DataType.Float:
         case DataType.Double:
            _parent.NativeCall(() => StringUtilities.UnmanagedStringCall(
               () => OpcUaLib.NAddMethodParameterW(_parent.Handle, item.Name, _type, item.DataType, 0.0),
               () => OpcUaLib.NAddMethodParameter(_parent.Handle, item.Name, _type, item.DataType, 0.0)));
            break;

         // String and ByteString take an empty string as their default.
         case DataType.String:
         case DataType.ByteString:
            _parent.NativeCall(() => StringUtilities.UnmanagedStringCall(
               () => OpcUaLib.NAddMethodParameterW(_parent.Handle, item.Name, _type, item.DataType, string.Empty),
               () => OpcUaLib.NAddMethodParameter(_parent.Handle, item.Name, _type, item.DataType, string.Empty)));
            break;
         default:
            // Any other type is rejected before native code is touched, and nothing is appended.
            throw new ArgumentException("Unsupported data type", "item");
         }
      _list.Add(item);
      }

    public void Clear()
      { // clearing of the parameter list is not supported
      // Clear and Remove throw, so existing entries never shift away from their native parameter
      // indices.
      throw new NotSupportedException();
      }

    public bool Contains(IMethodParameter item)
      { // query our list as it is always up to date
      return _list.Contains(item);
      }

    public void CopyTo(IMethodParameter[] array, int arrayIndex)
      { // query our list as it is always up to date
      _list.CopyTo(array, arrayIndex);
      }

    public IEnumerator<IMethodParameter> GetEnumerator()
      { // query our list as it is always up to date
      return _list.GetEnumerator();
      }

    public bool Remove(IMethodParameter item)
      { // removal of the parameter list is not supported
      throw new NotSupportedException();
      }
    #endregion

    #region Implementation of IEnumerable
    IEnumerator IEnumerable.GetEnumerator()
      { // query our list as it is always up to date
      return _list.GetEnumerator();
      }
    #endregion
    }
  #endregion

  /// <summary>
  /// Token from native registration, needed to deregister that same callback; it is overwritten
  /// each time callbacks are registered.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private IntPtr _callbackCookie;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private readonly OpcUaLib.NodeCallback _called;

  private IServerMethodParameterCollection _inputParameters;
  public IServerMethodParameterCollection InputParameters
    {
    get { return _inputParameters; }
    private set { _inputParameters = value; }
    }

  /// <summary>
  /// Exposes the same collection through the IMethodNode interface as a plain parameter collection.
  /// </summary>
  ICollection<IMethodParameter> IMethodNode.InputParameters
    {
    get { return InputParameters; }
    }

  private IServerMethodParameterCollection _outputParameters;
  public IServerMethodParameterCollection OutputParameters
    {
    get { return _outputParameters; }
    private set { _outputParameters = value; }
    }

  ICollection<IMethodParameter> IMethodNode.OutputParameters
    {
    get { return OutputParameters; }
    }

  public event EventHandler<MethodCalledEventArgs> Called;

  /// <summary>
  /// Invoked by native code when a client calls the method; pPrivate is ignored. Any exception,
  /// whether from reading inputs, from a handler or from writing outputs, is caught and dropped, so
  /// nothing propagates back into the native caller.
  /// </summary>
  private void OnCalled(IntPtr methodNode, IntPtr pPrivate)
    {
    try
       {
       var inArgs = GetInputArguments();
       // One slot per declared output, all null until a handler fills them; slot i is written to
       // native output i.
       var outArgs = new object[OutputParameters.Count];
       // Copying the event to a local makes the null check and the invocation use the same handler
       // list even if subscribers change in between.
       var calledHandler = Called;
       calledHandler?.Invoke(this, new MethodCalledEventArgs(inArgs, outArgs));
       // Slots left null are still written, because Convert turns null into 0, 0.0 or an empty
       // string depending on the declared type.
       SetOutputArguments(outArgs);
       }
    catch
       { }
    }

  private object[] GetInputArguments()
    {
    // Pairs each declared input with its position and reads that native argument, so the result
    // holds one entry per input, in declaration order.
    return InputParameters.Select((a, i) => new { DataType = a.DataType, Index = i }).Select(arg => GetInputArgument(arg.Index, arg.DataType)).ToArray();
    }

  private object GetInputArgument(int index, DataType dataType)
    {
    switch (dataType)
       {
       case DataType.Boolean:
       case DataType.SByte:
       case DataType.Byte:
       case DataType.Int16:
       case DataType.UInt16:
       case DataType.Int32:
       case DataType.UInt32:
       case DataType.Int64:
       case DataType.UInt64:
          // Every integer-like type, Boolean included, comes back as a boxed long; for example, a
          // Byte input of 7 yields 7L, not (byte)7.
          return this.NativeCall<long>((out long p) => OpcUaLib.NGetMethodArgument(Handle, ParameterType.Input, (UIntPtr)index, out p));

       case DataType.Float:
       case DataType.Double:
          // Both Float and Double come back as a boxed double.
          return this.NativeCall<double>((out double p) => OpcUaLib.NGetMethodArgument(Handle, ParameterType.Input, (UIntPtr)index, out p));

       case DataType.String:
       case DataType.ByteString:
          // This branch uses Handle directly rather than through NativeCall, and it rejects a
          // disposed node explicitly first.
          if (IsDisposed)
             { // N.B. this exception isn't entirely correct, but the native exception has the same effect
             throw new ObjectDisposedException(GetType().Name);
             }

          // Both string queries are offered to the helper. A non-negative native result counts as
          // success, and a negative one becomes a CvbException carrying the library's last error
          // text.
          return StringUtilities.GetUnmanagedString(new StringUtilities.StringQuery<int, UIntPtr>[]
                                                       {
                                                       (StringBuilder p, ref UIntPtr l) => OpcUaLib.NGetMethodArgumentAsStringW(Handle, ParameterType.Input, (UIntPtr)index, p, ref l),
                                                       (StringBuilder p, ref UIntPtr l) => OpcUaLib.NGetMethodArgumentAsString(Handle, ParameterType.Input, (UIntPtr)index, p, ref l)
                                                       },
                                                    x => x >= 0,
                                                    x => { throw CvbException.FromCvbResult(x, OpcUaLib.GetLastErrorText()); });
       default:
          // Any other declared type yields null at that position.
          return null;
       }
    }

  private void SetOutputArguments(object[] args)
    {
    // Relies on args having exactly one slot per output parameter, as created in OnCalled.
    foreach (var outArg in OutputParameters.Select((a, i) => new { DataType = a.DataType, Index = i }))
       { // set each out argument one-by-one
       SetOutputArgument(outArg.Index, args[outArg.Index], outArg.DataType);
       }
    }

  private void SetOutputArgument(int index, object value, DataType dataType)
    {
    switch (dataType)
       {
       case DataType.Boolean:
       case DataType.SByte:
       case DataType.Byte:
       case DataType.Int16:
       case DataType.UInt16:
       case DataType.Int32:
       case DataType.UInt32:
       case DataType.Int64:
       case DataType.UInt64:
          // Convert.ToInt64 accepts, for example, true (1), 3.7 (rounded to 4) or "12". A value it
          // cannot convert throws, and OnCalled's catch then leaves the later outputs unset.
          this.NativeCall(() => OpcUaLib.NSetMethodArgument(Handle, ParameterType.Output, (UIntPtr)index, Convert.ToInt64(value)));
          break;
       case DataType.Float:
       case DataType.Double:
          this.NativeCall(() => OpcUaLib.NSetMethodArgument(Handle, ParameterType.Output, (UIntPtr)index, Convert.ToDouble(value)));
          break;
       case DataType.String:
       case DataType.ByteString:
          this.NativeCall(() => StringUtilities.UnmanagedStringCall(
             () => OpcUaLib.NSetMethodArgumentAsStringW(Handle, ParameterType.Output, (UIntPtr)index, Convert.ToString(value)),
             () => OpcUaLib.NSetMethodArgumentAsString(Handle, ParameterType.Output, (UIntPtr)index, Convert.ToString(value))));
          break;
       // Outputs of any other type are skipped and not written.
       default:
          break;
       }
    }

  #region Overrides of CvbObject
  /// <summary>
  /// On explicit disposal the native callback is deregistered with the stored cookie before the
  /// base disposal runs.
  /// </summary>
  protected override void Dispose(bool disposing)
    {
    if (disposing)
       { // N.B. ignore result on purpose here
       OpcUaLib.NDeregisterMethodCallback(Handle, _callbackCookie);
       }
    base.Dispose(disposing);
    }
  #endregion

  #region Overrides of ServerNodeBase
  public override OpcUaServer Server
    {
    get { return base.Server; }
    // The order of steps matters here. Callbacks tied to the old server are deregistered while
    // Server still returns it, then the new server is stored, and then callbacks are registered
    // for it; setting null only deregisters.
    internal set
      { // if the server is currently set...
      if (Server != null)
         { // deregister callbacks, as those are bound to this instance of OpcServer
         OpcUaLib.NDeregisterMethodCallback(Handle, _callbackCookie);
         }

      // set base member
      base.Server = value;

      // in addition to the native handle, also register the events to our method
      if (value != null)
         {
         RegisterCallbacks();
         }
      }
    }

  private void RegisterCallbacks()
    {
    // IntPtr.Zero is passed as private data, which matches OnCalled ignoring pPrivate. The cookie
    // written here is what Dispose and the Server setter deregister with.
    var result = OpcUaLib.NRegisterMethodCallback(Handle, _called, IntPtr.Zero, out _callbackCookie);
    if (result < 0)
       { // throw exception
       throw CvbException.FromCvbResult(result, OpcUaLib.GetLastErrorText());
       }
    }
  #endregion
  }
}
