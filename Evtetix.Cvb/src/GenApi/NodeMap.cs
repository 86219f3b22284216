using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.GenApi
{
  /// <summary>
  /// Read-only view of a device's nodes keyed by name. Keys are filled from the native node list on
  /// first use of Count, Keys or ContainsKey, with null values; a node object is created and cached
  /// only when its name is looked up.
  /// </summary>
  [DebuggerTypeProxy(typeof(NodeMapDebugView))]
  [DebuggerDisplay("Count = {Count}", Name = "{ModuleName}")]
  public sealed class NodeMap : ReadOnlyDictionaryBase<string, Node>, INodeMap, INativeHandle
  {
    /// <summary>
    /// The map owns the handle from here on. _lastPoll starts now, so the first PollNodes reports
    /// the time since construction.
    /// </summary>
    internal NodeMap(IntPtr handle)
      : base(new Dictionary<string, Node>())
    {
      _handle = new SafeCvbObjectHandle(handle);
      _lastPoll = DateTime.Now;
    }
    #region Construction
    /// <summary>
    /// Runs its body once per map, under the lock. A native failure throws with the last error
    /// text, or "Error" when there is none.
    /// </summary>
    private void FillNodeDictionaryKeys()
    {
      lock (LockAnchor)
      {
        if (_nodeKeysFilled)
        {
          return;
        }
        Action<Func<int>> callChecked = fn =>
        {
          int result = fn.Invoke();
          if (result < 0)
          {
            var lastErr = SystemInfo.GetLastErrorMessage();
            if (string.IsNullOrEmpty(lastErr))
            {
              lastErr = "Error";
            }
            throw CvbException.FromCvbResult(result, (typeof(NodeMap)).Name + ": " + lastErr);
          }
        };

        var numNodes = 0;
        callChecked(() =>
         {
           return GenApiLib.NMNodeCount(Handle, out numNodes);
         });
        for (var i = 0; i < numNodes; i++)
        {
          var name = StringUtilities.GetUnmanagedString<int, IntPtr>(
            new StringUtilities.StringQuery<int, IntPtr>[]
            {
              (StringBuilder s, ref IntPtr len) => GenApiLib.NMListNodeW(_handle.NativeHandle, i, s, ref len),
              (StringBuilder s, ref IntPtr len) => GenApiLib.NMListNode(_handle.NativeHandle, i, s, ref len)
            },
            x => x >= 0,
            r =>
            {
              var lastErr = SystemInfo.GetLastErrorMessage();
              if (string.IsNullOrEmpty(lastErr))
              {
                lastErr = "Error";
              }
              throw CvbException.FromCvbResult(r, (typeof(NodeMap)).Name + ": " + lastErr);
            });
          // Keys can already exist because a lookup stored a node before the fill, or because an
          // earlier fill failed part-way. Add would throw on them, and overwriting would replace a
          // created node with null.
          if (!Dictionary.ContainsKey(name))
          {
            Dictionary.Add(name, null);
          }
        }
        // Set only after every name is in. A failed fill is retried on the next call.
        _nodeKeysFilled = true;
      }
    }

    /// <summary>
    ///   Create a <see cref = "NodeMap" /> from an existing native module handle.
    /// </summary>
    /// <param name = "nativeHandle">An existing native handle for an existing evaluation node map that will be used as the basis of the new .NET class.</param>
    public static NodeMap FromHandle(IntPtr nativeHandle)
    {
      // Defaults to ShareObject.No, so the map takes over the caller's reference.
      return FromHandle(nativeHandle, ShareObject.No);
    }
    /// <summary>
    ///   Create a <see cref = "NodeMap" /> from an existing native module handle.
    /// </summary>
    /// <param name = "nativeHandle">An existing native handle for an existing evaluation node map that will be used as the basis of the new .NET class.</param>
    /// <param name = "doShare">Whether the passed <see cref="nativeHandle"/> must be shared by calling <see cref="ImgLib.ShareObject"/></param>
    public static NodeMap FromHandle(IntPtr nativeHandle, ShareObject doShare)
    {
      // A zero handle gives null rather than an exception.
      if (nativeHandle == IntPtr.Zero)
      {
        return null;
      }
      var nm = new NodeMap(nativeHandle);
      if (doShare == ShareObject.Yes)
      {
        ImgLib.ShareObject(nativeHandle);
      }
      return nm;
    }

    #endregion

    #region IDisposable Member
    /// <summary>
    ///   Releases resources used by the <see cref = "NodeMap" />.
    /// </summary>
    /// <seealso cref = "Close()" />
    ~NodeMap()
    {
      Dispose(false);
    }
    /// <summary>
    ///   Gets whether an object is disposed (no longer carries a native valid handle) or not.
    /// </summary>
    public bool IsDisposed
    {
      get
      {
        return _handle.IsClosed;
      }
    }
    /// <summary>
    ///   Called when the native object is about to be destroyed.
    /// </summary>
    /// <remarks>
    ///   <para>
    ///     This can be used by an application to release external resources the native handle depends on.
    ///   </para>
    /// </remarks>
    public event NativeHandleEventDelegate ObjectDisposing;

    /// <summary>
    ///   Releases resources used by the <see cref = "NodeMap" />.
    /// </summary>
    public void Dispose()
    {
      // Subscribers run before the handle is released, so Handle is still usable inside the event.
      // Their exceptions are dropped so disposal always goes on.
      try
      {
        var t = ObjectDisposing;
        if (t != null)
        {
          t(this);
        }
      }
      catch
      {
        // nop
      }
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    ///   Releases resources used by the <see cref = "NodeMap" />.
    /// </summary>
    private void Dispose(bool disposing)
    {
      // On the finalizer path nothing is touched here, because the handle wrapper and the nodes
      // may already have been finalized.
      if (!disposing)
      {
        return;
      }
      if (_handle != null)
      {
        _handle.Dispose();
      }
      // Null placeholders from the key fill are skipped. Only created, still-live nodes are
      // disposed.
      foreach (var node in (from v in Dictionary.Values where v != null && !v.IsDisposed select v))
      {
        node.Dispose();
      }
    }
    #endregion

    #region Operations
    /// <summary>
    ///   Release/destroy the underlying native <see cref = "NodeMap" />.
    /// </summary>
    public void Close()
    {
      Dispose();
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly SafeCvbObjectHandle _handle;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _nodeKeysFilled;
    /// <summary>
    /// Gets the internal native handle to the handled class.
    /// </summary>
    /// <remarks>
    /// <see cref="Handle" /> is only valid until <see cref="IsDisposed" /> is <b>true</b>.
    /// </remarks>
    public IntPtr Handle
    {
      get
      {
        return _handle.NativeHandle;
      }
    }
    #endregion
    #region IDictionary<String,Node> Member
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object LockAnchor = new object();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Func<string> _descriptionReader;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _descriptionRead;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _description = string.Empty;

    /// <summary>
    ///   Gets the number of elements actually contained in the <see cref = "System.Collections.Generic.ICollection{T}" />.
    /// </summary>
    public override int Count
    {
      // The first read lists every node name from the device.
      get
      {
        FillNodeDictionaryKeys();
        return base.Count;
      }
    }
    /// <summary>
    ///   Gets an <see cref = "System.Collections.Generic.ICollection{T}">ICollection</see> containing
    ///   the keys of the <see cref = "System.Collections.Generic.IDictionary{TKey,TValue}">IDictionary</see>.
    /// </summary>
    public override ICollection<string> Keys
    {
      get
      {
        FillNodeDictionaryKeys();
        return base.Keys;
      }
    }

    /// <summary>
    /// Determines whether the <see cref="ReadOnlyDictionaryBase"/> contains an element with the specified value.
    /// </summary>
    /// <param name="name">The value.</param>
    /// <returns><b>true</b> if the <see cref="ReadOnlyDictionaryBase"/> contains an element with the specified value; otherwise, <b>false</b>.</returns>
    public override bool ContainsKey(string name)
    {
      FillNodeDictionaryKeys();
      return base.ContainsKey(name);
    }
    /// <summary>
    ///   Gets the value associated with the specified key.
    /// </summary>
    /// <param name = "name">The key of the value to get.</param>
    /// <param name = "node">
    ///   When this method returns, contains the value associated with the specified key, 
    ///   if the key is found; otherwise, the <b>null</b> value. 
    ///   This parameter is passed uninitialized.
    /// </param>
    /// <returns>
    ///   <b>true</b> if a node with the specified name exists and is of type
    ///   <typeparamref name="TNode">TNode</typeparamref>; otherwise, <b>false</b>.
    /// </returns>
    public bool TryGetValue<TNode>(string name, out TNode node) where TNode : INode
    {
      // Returns false both for an unknown name and for a node of another type. In the second case
      // the node is still created and cached.
      Node n;
      if (TryGetNode(name, out n))
      {
        var i = n as INode;
        if (i is TNode)
        {
          node = (TNode)i;
          return true;
        }
      }
      node = default(TNode);
      return false;
    }

    /// <summary>
    /// Unlike a plain dictionary lookup, this can create the node, and it throws
    /// ArgumentNullException for a null name.
    /// </summary>
    public override bool TryGetValue(string name, out Node value)
    {
      if (TryGetNode(name, out value))
      {
        return true;
      }
      value = null;
      return false;
    }

    /// <summary>
    ///   Determines whether the collection contains the specified item.
    /// </summary>
    /// <param name = "item">
    ///   <b>KeyValuePair</b>&lt;<b>string</b>, <see cref="Node">Node</see>&gt; which both 
    ///   <b>key</b> and <b>value</b> will be matched to the collection items
    /// </param>
    /// <returns>
    ///   <b>true</b> if the collection contains the specified item; otherwise, <b>false</b>.
    /// </returns>
    protected override bool Contains(KeyValuePair<string, Node> item)
    {
      if (!ContainsKey(item.Key))
      {
        return false;
      }
      // Compares by reference against the node the indexer returns, which may be created by this
      // call.
      return item.Value == this[item.Key];
    }

    #region private methods
    /// <summary>
    /// Lookup order is the exact name, then "Cust::", then "Std::". For example, "Gain" resolves to
    /// "Cust::Gain" when both prefixed forms exist. On false, prefixedName is the name unchanged.
    /// </summary>
    private bool TryMakePrefixedName(string name, out string prefixedName)
    {
      FillNodeDictionaryKeys();
      prefixedName = name; // make sure we will return something
      if (ContainsKey(name))
      {
        return true;
      }
      if (ContainsKey("Cust::" + name))
      {
        prefixedName = "Cust::" + name;
        return true;
      }
      if (ContainsKey("Std::" + name))
      {
        prefixedName = "Std::" + name;
        return true;
      }
      return false;
    }
    #endregion

    /// <summary>
    ///   Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
    /// </returns>
    protected override IEnumerator<KeyValuePair<string, Node>> GetEnumerator()
    {
      // Creates every node first, so enumerated pairs carry node objects instead of null
      // placeholders.
      UpdateNodeDictionaryValues();
      return base.GetEnumerator();
    }

    /// <summary>
    ///   Gets an <see cref = "System.Collections.Generic.ICollection{T}">ICollection</see> containing the values 
    ///   of the <see cref = "System.Collections.Generic.IDictionary{TKey,TValue}">IDictionary</see>.
    /// </summary>
    public override ICollection<Node> Values
    {
      get
      {
        UpdateNodeDictionaryValues();
        return base.Values;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _updateDone;

    /// <summary>
    /// Gets the element with the specified <see cref="name" />.
    /// </summary>
    /// <param name="name">The key.</param>
    /// <returns>The element that has the specified <see cref="name" />.</returns>
    /// <exception cref="System.Collections.Generic.KeyNotFoundException">
    ///   <paramref name="name"/> is not contained in the node map.
    /// </exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="name"/> is null.</exception>
    public override Node this[string name]
    {
      get
      {
        Node node;

        if (TryGetNode(name, out node))
        {
          return node;
        }

        // The message lists all keys, so this fills the key list if it is still empty.
        throw new KeyNotFoundException(string.Format(Messages.UnsupportedValue, name, string.Join(", ", Keys)));
      }
    }

    INode INodeMap.this[string name]
    {
      get
      {
        return this[name];
      }
    }
    #endregion

    #region NodeMap custom
    /// <summary>
    /// Resolves a node in two locked phases. The first tries a cached live node, then a native
    /// lookup by the exact name. The second tries the prefixed forms, and a cached node that was
    /// disposed is replaced by a new one. A null name throws instead of returning false.
    /// </summary>
    private bool TryGetNode(string name, out Node node)
    {
      if (name == null)
      {
        throw new ArgumentNullException(nameof(name));
      }
      string prefixedName;
      lock (LockAnchor)
      {
        if (Dictionary.TryGetValue(name, out node) && node != null && !node.IsDisposed)
        {
          return true;
        }
        int kind;
        if (Node.TryFromName(this, name, out node, out kind))
        {
          // Stored under the name as asked. If the native lookup accepts a name the node listing
          // does not return, that name becomes a key too.
          Dictionary[name] = node;
          return true;
        }
      }

      // Done outside the lock. This call fills the key list itself, which takes the lock.
      if (!TryMakePrefixedName(name, out prefixedName))
      {
        node = null;
        return false;
      }

      lock (LockAnchor)
      {
        if (Dictionary.TryGetValue(prefixedName, out node) && node != null)
        {
          if (!node.IsDisposed)
          {
            return true;
          }
          node = null;
        }
        node = Node.FromName(this, prefixedName);
        Dictionary[prefixedName] = node;
      }
      return true;
    }

    /// <summary>
    /// Gets the GenApi version.
    /// </summary>
    /// <value>The GenApi version.</value>
    public static GenApiVersion GenApiVersion
    {
      get
      {
        int v, x, rev;
        var result = GenApiLib.GetGenApiVersion(out v, out x, out rev);
        if (result < 0)
        {
          throw CvbException.FromCvbResult(result, SystemInfo.GetLastErrorMessage());
        }
        // The native values are narrowed to short.
        return new GenApiVersion()
          {
            Major = (short)v,
            Minor = (short)x,
            SubMinor = (short)rev
          };
      }
    }

    /// <summary>
    ///   Gets and internally sets the module name of the associated device access module.
    /// </summary>
    public string ModuleName { get; internal set; }

    /// <summary>
    /// Gets and internally sets the node map description.
    /// </summary>
    public string Description
    {
      get
      {
        lock (LockAnchor)
        {
          // The reader runs at most once until DescriptionReader is set again. If it throws, the
          // flag stays false and the next read tries again.
          if (!_descriptionRead)
          {
            _description = _descriptionReader != null
              ? _descriptionReader.Invoke()
              : string.Empty;
            _descriptionRead = true;
          }
          return _description;
        }
      }

      internal set
      {
        lock (LockAnchor)
        {
          // An explicit value wins over any reader. Null is stored as an empty string.
          _description = value ?? string.Empty;
          _descriptionRead = true;
        }
      }
    }

    /// <summary>
    /// Provides a delegate for reading a description.
    /// </summary>
    internal Func<string> DescriptionReader
    {
      private get
      {
        return _descriptionReader;
      }

      set
      {
        lock (LockAnchor)
        {
          _descriptionReader = value;
          // Drops the cached text so the next Description read uses the new reader.
          _descriptionRead = false;
        }
      }
    }

    /// <summary>
    ///   Gets the name of the node map's vendor.
    /// </summary>
    public string VendorName
    {
      get
      {
        return GetInfoAsString(NodeMapInfo.Vendor);
      }
    }
    /// <summary>
    ///   Gets the model's name of the node map.
    /// </summary>
    public string ModelName
    {
      get
      {
        return GetInfoAsString(NodeMapInfo.Model);
      }
    }

    /// <summary>
    /// Gets the transport layer namespace.
    /// </summary>
    public string TransportLayerNamespace
    {
      get
      {
        return GetInfoAsString(NodeMapInfo.Namespace);
      }
    }

    /// <summary>
    /// Gets the tool tip.
    /// </summary>
    public string ToolTip
    {
      get
      {
        return GetInfoAsString(NodeMapInfo.Tooltip);
      }
    }



    /// <summary>
    ///   Gets the version number of the node map's xml description.
    /// </summary>
    public GenApiVersion XmlFileVersion
    {
      get
      {
        return new GenApiVersion()
          {
            Major = (short)GetInfoAsInt(NodeMapInfo.DeviceVersionMajor),
            Minor = (short)GetInfoAsInt(NodeMapInfo.DeviceVersionMinor),
            SubMinor = (short)GetInfoAsInt(NodeMapInfo.DeviceVersionSubMinor)
          };
      }
    }
    /// <summary>
    ///   Gets the version number of the node map's xml schema description.
    /// </summary>
    public GenApiVersion XmlFileSchemaVersion
    {
      get
      {
        return new GenApiVersion()
          {
            Major = (short)GetInfoAsInt(NodeMapInfo.SchemaVersionMajor),
            Minor = (short)GetInfoAsInt(NodeMapInfo.SchemaVersionMinor),
            SubMinor = (short)GetInfoAsInt(NodeMapInfo.SchemaVersionSubMinor)
          };
      }
    }

    public void PollNodes()
    {
      var now = DateTime.Now;
      try
      {
        // Passes the milliseconds since the previous poll. For example, calls 250 ms apart pass
        // 250.
        NativeCall(() => GenApiLib.NMPollNodes(Handle, (int)(now - _lastPoll).TotalMilliseconds));
      }
      finally
      {
        // Updated even when the native call fails, so the next poll measures from this attempt.
        _lastPoll = now;
      }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DateTime _lastPoll;

    /// <summary>
    ///   Loads the settings (configuration) from a file.
    /// </summary>
    /// <param name="filename">The name of the file.</param>
    public void LoadSettings(string filename)
    {
      NativeCall(() => StringUtilities.UnmanagedStringCall(() => GenApiLib.NMLoadSetW(Handle, filename, null, IntPtr.Zero),
                                             () => GenApiLib.NMLoadSet(Handle, filename, (NodeProcessCallback)null, IntPtr.Zero)));
    }


    /// <summary>
    ///   Saves all the settings (configuration) to a file.
    /// </summary>
    /// <param name="filename">The name of the file.</param>
    public void SaveSettings(string filename)
    {
      NativeCall(() => StringUtilities.UnmanagedStringCall(() => GenApiLib.NMSaveSetW(Handle, filename, null, IntPtr.Zero),
                                             () => GenApiLib.NMSaveSet(Handle, filename, (NodeProcessCallback)null, IntPtr.Zero)));
    }

    /// <summary>
    ///   Saves the settings (configuration) of the named nodes to a file.
    /// </summary>
    /// <param name="filename">The name of the file.</param>
    /// <param name="nodeNames">The node names.</param>
    public void SaveSettings(string filename, params string[] nodeNames)
    {
      // Names are joined with "|": {"Gain", "ExposureTime"} becomes "Gain|ExposureTime". A null
      // array throws ArgumentNullException from string.Join.
      NativeCall(() => StringUtilities.UnmanagedStringCall(() => GenApiLib.NMSaveSetExW(Handle, filename, string.Join("|", nodeNames), null, IntPtr.Zero),
                                             () => GenApiLib.NMSaveSetEx(Handle, filename, string.Join("|", nodeNames), (NodeProcessCallback)null, IntPtr.Zero)));
    }

    /// <summary>
    /// Saves the settings (configuration) of the specified nodes to a file.
    /// </summary>
    /// <param name="filename">The name of the file.</param>
    /// <param name="nodes">The nodes.</param>
    public void SaveSettings(string filename, IEnumerable<Node> nodes)
    {
      // Uses each node's own Name, which may carry a "Cust::" or "Std::" prefix.
      SaveSettings(filename, nodes.Select(n=>n.Name).ToArray());
    }

    /// <summary>
    /// Gets all available files in the file selector or in a <see cref="FileNode"/>.
    /// </summary>
    /// <returns></returns>
    public string[] GetAvailableFiles()
    {
      Node fileSelector;
      // Gives an empty array when there is no "FileSelector" node. A node of another kind throws
      // InvalidCastException from the cast. Only available entries are listed.
      return !this.TryGetValue<Node>("FileSelector", out fileSelector)
        ? new string[0]
        : ((EnumerationNode)fileSelector).Entries.Where(n => n.IsAvailable).Select(n => n.SymbolicValue).
          ToArray();
    }

    /// <summary>
    ///   Puts the file contents to the file on the device.
    /// </summary>
    /// <param name="filename">The name of the file on disk.</param>
    /// <param name="fileSelectorEntryName">Name of the file selector entry.</param>
    public void DownloadFile(string filename, string fileSelectorEntryName)
    {
      // Copies the host file to the device entry. Note the native argument order: entry name
      // first, then file name.
      NativeCall(() => StringUtilities.UnmanagedStringCall(() => GenApiLib.NMDownloadFileW(Handle, fileSelectorEntryName, filename),
                                             () => GenApiLib.NMDownloadFile(Handle, fileSelectorEntryName, filename)));
    }

    /// <summary>
    ///   Gets the file contents from the specified file on the device.
    /// </summary>
    /// <param name="filename">The name.</param>
    /// <param name="fileSelectorEntryName">Name of the file selector entry.</param>
    public void UploadFile(string filename, string fileSelectorEntryName)
    {
      // Copies the device entry into the host file. The argument order is the same as in
      // DownloadFile.
      NativeCall(() => StringUtilities.UnmanagedStringCall(() => GenApiLib.NMUploadFileW(Handle, fileSelectorEntryName, filename),
                                             () => GenApiLib.NMUploadFile(Handle, fileSelectorEntryName, filename)));
    }

    internal void NativeCall(StandardProcessingFunctionVoid fn)
    {
      // Checked first so a closed handle is never passed to native code.
      if (IsDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
      int result = fn.Invoke();
      if (result < 0)
      {
        // Read before the message pulls vendor, model and namespace, so those further native
        // queries do not replace it.
        var lastErr = SystemInfo.GetLastErrorMessage();
        if (lastErr == null || lastErr.Length == 0)
        {
          lastErr = "Error";
        }
        throw CvbException.FromCvbResult(result, (GetType()).Name + "[" + VendorName + " " + ModelName + " (" + TransportLayerNamespace + ")]: " + lastErr);
      }
    }

    private void UpdateNodeDictionaryValues()
    {
      if (_updateDone)
      {
        return;
      }
      FillNodeDictionaryKeys();
      // Keys are copied first because the indexer writes to Dictionary, which would break a live
      // key enumeration.
      foreach (var key in Dictionary.Keys.ToArray())
      {
        var node = this[key];
      }
      // Set once. Later Values and enumeration return the cached nodes, including any disposed
      // since.
      _updateDone = true;
    }
    internal long GetInfoAsInt(NodeMapInfo command)
    {
      // Needs an initial value because the assignment inside the lambda does not count for
      // definite assignment.
      long value = 0;
      NativeCall(() => GenApiLib.NMInfoAsInteger(Handle, (int)command, out value));
      return value;
    }
    private string GetInfoAsString(NodeMapInfo command)
    {
      return StringUtilities.GetUnmanagedString<int, IntPtr>(
        new StringUtilities.StringQuery<int, IntPtr>[]
        {
          (StringBuilder s, ref IntPtr len) => GenApiLib.NMInfoAsStringW(Handle, (int)command, s, ref len),
          (StringBuilder s, ref IntPtr len) => GenApiLib.NMInfoAsString(Handle, (int)command, s, ref len)
        },
        x => x >= 0,
        result =>
        {
          var lastErr = SystemInfo.GetLastErrorMessage();
          if (lastErr == null || lastErr.Length == 0)
          {
            lastErr = "Error";
          }
          throw CvbException.FromCvbResult(result, (GetType()).Name + ": " + lastErr);
        });
    }
    #endregion
    #region INodeMap Member

    bool ICollection<KeyValuePair<string, INode>>.IsReadOnly
    {
      get
      {
        return true;
      }
    }
    INode IDictionary<string, INode>.this[string key]
    {
      get
      {
        return this[key];
      }
      set
      {
        throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
      }
    }

    ICollection<INode> IDictionary<string, INode>.Values
    {
      get
      {
        // A snapshot array, which also creates every node. Later changes to the map are not
        // reflected in it.
        return Values.Select(n => (INode)n).ToArray();
      }
    }
    bool IDictionary<string, INode>.TryGetValue(string key, out INode value)
    {
      Node v;
      if (TryGetValue<Node>(key, out v))
      {
        value = v;
        return true;
      }
      value = null;
      return false;
    }
    bool ICollection<KeyValuePair<string, INode>>.Contains(KeyValuePair<string, INode> item)
    {
      return Contains(new KeyValuePair<string, Node>(item.Key, item.Value as Node));
    }
    void ICollection<KeyValuePair<string, INode>>.CopyTo(KeyValuePair<string, INode>[] array, int arrayIndex)
    {
      if (array == null)
      {
        throw new ArgumentNullException(nameof(array));
      }
      // The Count read here fills the key list before the copy.
      if (array.Length - arrayIndex < Count)
      {
        throw new ArgumentException(string.Format(Messages.ValueOutOfRange, 0, arrayIndex, array.Length - Count + 1), nameof(arrayIndex));
      }
      foreach (var key in Keys)
      {
        array[arrayIndex++] = new KeyValuePair<string, INode>(key, (INode)this[key]);
      }
    }
    IEnumerator<KeyValuePair<string, INode>> IEnumerable<KeyValuePair<string, INode>>.GetEnumerator()
    {
      foreach (var key in Keys)
      {
        yield return new KeyValuePair<string, INode>(key, (INode)this[key]);
      }
    }

    void IDictionary<string, INode>.Add(string key, INode value)
    {
      throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }
    bool IDictionary<string, INode>.Remove(string key)
    {
      throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }
    void ICollection<KeyValuePair<string, INode>>.Add(KeyValuePair<string, INode> item)
    {
      throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }
    void ICollection<KeyValuePair<string, INode>>.Clear()
    {
      throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }
    bool ICollection<KeyValuePair<string, INode>>.Remove(KeyValuePair<string, INode> item)
    {
      throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
    }
    #endregion
    #region JSON
    /// <summary>
    /// Creates a string containing all nodes.
    /// </summary>
    /// <param name="serializationErrorCallback">Callback function which is invoked when serializing a node fails.</param>
    /// <returns>A string containing all nodes.</returns>
    public string ToJson(Action<Node, string> serializationErrorCallback = null)
    {
      // Values creates every node. A map with no nodes therefore throws ArgumentException below.
      return ToJson(Values, serializationErrorCallback);
    }

    /// <summary>
    /// Creates a JSON string containing the specified nodes.
    /// </summary>
    /// <param name="serializationErrorCallback">Callback function which is invoked when serializing a node fails.</param>
    /// <param name="nodes">The nodes to serialize.</param>
    /// <returns>
    /// A string containing all nodes.
    /// </returns>
    public string ToJson(IEnumerable<Node> nodes, Action<Node, string> serializationErrorCallback = null)
    {
      if (IsDisposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
      if (nodes == null)
      {
        throw new ArgumentNullException("nodes");
      }
      if(!nodes.Any())
      {
        throw new ArgumentException("Node list can't be empty", nameof(nodes));
      }
      // Stays zero if stream creation fails; the finally block releases it on every path.
      var nodeMapStream = IntPtr.Zero;
      try
      {
        var result = GenApiLib.NMCreateStream(Handle, 0, out nodeMapStream);
        if (result < 0)
        {
          SystemInfo.ThrowLastError(true);
        }
        foreach (var node in nodes)
        {
          // With a callback, a node that fails to push is reported and skipped, and the rest still
          // go into the dump. Without one, the first failure throws.
          result = GenApiLib.NMStreamPush(nodeMapStream, node.Handle);
          if (result >= 0)
          {
            continue;
          }
          if (serializationErrorCallback != null)
          {
            serializationErrorCallback(node, node.Name + ": " + SystemInfo.GetLastErrorMessage());
          }
          else
          {
            SystemInfo.ThrowLastError(true);
          }
        }
        var dump = StringUtilities.GetUnmanagedString<int, IntPtr>(
          new StringUtilities.StringQuery<int, IntPtr>[]
          {
            (StringBuilder s, ref IntPtr len) => GenApiLib.NMStreamDumpW(nodeMapStream, s, ref len),
            (StringBuilder s, ref IntPtr len) => GenApiLib.NMStreamDump(nodeMapStream, s, ref len)
          },
          x => x >= 0,
          r =>
            {
              SystemInfo.ThrowLastError(true);
            });
        return dump;
      }
      finally
      {
        ImgLib.ReleaseObject(ref nodeMapStream);
      }
    }
    #endregion
  }
}
