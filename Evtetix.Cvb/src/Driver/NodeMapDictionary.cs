/*
 * Exposes the node maps of a native driver handle as a read-only dictionary keyed by node map
 * name. The key set is read from the driver once, on first use, and each NodeMap is created only
 * when it is looked up. Keys come from the NMH2 interface when the handle supports it; otherwise a
 * single "Device" key is offered if the older node map interface is available. Every lookup goes
 * through TryGetNodeMap, which reuses a cached, undisposed map or asks the driver for a new one
 * and stores it. Enumeration and Values first create every map. Dispose disposes the created maps
 * and clears the dictionary, and the buffer subclass also shares and later releases the parent
 * handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// Provides a dictionary that creates <see cref="NodeMap"/> entries upon accessing them.
	/// </summary>
	[DebuggerTypeProxy(typeof (NodeMapDictionaryDebugView))]
	[DebuggerDisplay("Count = {Count}")]
	public abstract class NodeMapDictionary : ReadOnlyDictionaryBase<string, NodeMap>, IDisposable
	{
		/// <summary>
		/// Native handle the node maps are read from. Only BufferNodeMapDictionary takes a share of
		/// it, in its constructor, and releases it on dispose.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected IntPtr ParentHandle;
		/// <summary>
		/// Guards key filling and the check-then-create step in TryGetNodeMap, so two threads do
		/// not both create a map for the same name.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly object LockAnchor = new object();
		/// <summary>
		/// Set once the key set has been read. Until a map is created, its key holds a null value
		/// as a placeholder.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _nodeMapKeysFilled;
		/// <summary>
		/// Set once every key has been looked up, so only the first enumeration creates maps. This
		/// flag is checked without the lock.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _valuesUpdated;

		internal NodeMapDictionary(IntPtr handle) :
			base(new Dictionary<string, NodeMap>())
		{
			ParentHandle = handle;
		}

		private void FillNodeMapDictionaryKeys()
		{
			lock (LockAnchor)
			{
				if (_nodeMapKeysFilled)
					return; // already done

				if (DriverLib.CanNodeMapHandle2(ParentHandle))
				{
					// Number of node maps the driver reports for this handle. Each one is
					// addressed by index below.
					var num = StandardProcessing((out IntPtr count) => DriverLib.NMH2GetNum(ParentHandle, out count)).ToInt32();
					for (var i = 0; i < num; i++)
					{
						// Two-call pattern: this call passes no buffer and only gets the needed
						// length, then the second call fills a StringBuilder of that capacity.
						var bufferLength = StandardProcessing((out IntPtr length) => DriverLib.NMH2GetID(ParentHandle, new IntPtr(i), IntPtr.Zero, out length));
						var buffer = new StringBuilder(bufferLength.ToInt32());
						StandardProcessing(() => DriverLib.NMH2GetID(ParentHandle, new IntPtr(i), buffer, ref bufferLength));

						var bufferString = buffer.ToString();
						// A duplicate ID is kept once. Its value stays null until TryGetNodeMap
						// creates the map.
						if (!Dictionary.ContainsKey(bufferString))
							Dictionary.Add(bufferString, null);
					}
				}
				else
				{
					if (DriverLib.CanNodeMapHandle(ParentHandle))
					{
						// Handles that only support the older interface expose just the device
						// node map, under the fixed name "Device".
						if (!Dictionary.ContainsKey("Device"))
							Dictionary.Add("Device", null);
					}
				}
				// Set even when neither interface is supported. In that case the dictionary stays
				// empty and is not queried again.
				_nodeMapKeysFilled = true;
			}
		}

		public static NodeMapDictionary FromImage(MultiPartImage image)
		{
			return new BufferNodeMapDictionary(image);
		}

		public static NodeMapDictionary FromPointCloud(PointCloud pointCloud)
		{
			return new BufferNodeMapDictionary(pointCloud);
		}

		public static NodeMapDictionary FromComposite(Composite composite)
		{
			return new BufferNodeMapDictionary(composite);
		}

		~NodeMapDictionary()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual bool IsDisposed
		{
			// Reads the underlying dictionary directly, without filling keys, so any empty
			// dictionary counts as disposed.
			get { return Dictionary.Count == 0; }
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Null placeholders for maps never created are skipped, and so are maps already
				// disposed elsewhere.
				foreach (var nm in Dictionary.Values.Where(nm => nm?.IsDisposed == false))
					nm.Dispose();

				Dictionary.Clear();
			}
		}

		public override int Count
		{
			get
			{
				// Count, Keys and ContainsKey need only the names, so they fill keys but create no
				// node maps.
				FillNodeMapDictionaryKeys();
				return base.Count;
			}
		}

		public override ICollection<string> Keys
		{
			get
			{
				FillNodeMapDictionaryKeys();
				return base.Keys;
			}
		}

		public override bool ContainsKey(string name)
		{
			FillNodeMapDictionaryKeys();
			return base.ContainsKey(name);
		}

		public override NodeMap this[string name]
		{
			get
			{
				NodeMap value;
				if (TryGetNodeMap(name, out value))
					return value;
				// The message lists every known key. Reading Keys here fills the key set if that
				// has not happened yet.
				throw new KeyNotFoundException(string.Format(Messages.UnsupportedValue, name, string.Join(", ", Keys)));
			}
		}

		public override ICollection<NodeMap> Values
		{
			get
			{
				// Creates every map first, so callers never see null placeholders.
				UpdateNodeMapDictionaryValues();
				return base.Values;
			}
		}

		protected override bool Contains(KeyValuePair<string, NodeMap> item)
		{
			if (!ContainsKey(item.Key))
				return false;
			// Matches only the exact NodeMap instance. Looking it up through the indexer may
			// create the map as a side effect.
			return ReferenceEquals(item.Value, this[item.Key]);
		}

		protected override void CopyTo(KeyValuePair<string, NodeMap>[] array, int arrayIndex)
		{
			UpdateNodeMapDictionaryValues();
			base.CopyTo(array, arrayIndex);
		}

		protected override IEnumerator<KeyValuePair<string, NodeMap>> GetEnumerator()
		{
			UpdateNodeMapDictionaryValues();
			return base.GetEnumerator();
		}

		public override bool TryGetValue(string name, out NodeMap value)
		{
			return TryGetNodeMap(name, out value);
		}

		private NodeMap CreateNodeMapFromName(string name)
		{
			NodeMap nodeMap;
			if (TryCreateNodeMapFromName(name, out nodeMap))
				return nodeMap;
			FillNodeMapDictionaryKeys();
			throw new KeyNotFoundException(string.Format(Messages.UnsupportedValue, name, string.Join(", ", Dictionary.Keys.ToArray())));
		}

		private bool TryCreateNodeMapFromName(string name, out NodeMap nodeMap)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			// With NMH2, any name is passed to the driver, and a negative result means it is
			// unknown. The description is not read now but later, through DescriptionReader.
			if (DriverLib.CanNodeMapHandle2(ParentHandle))
			{
				if (DriverLib.NMH2GetNodeMap(ParentHandle, name, out var handle) < 0)
				{
					nodeMap = null;
					return false;
				}

				nodeMap = new NodeMap(handle) { ModuleName = name };
				// Copied into a local so the reader keeps the handle's current value even if the
				// field is later zeroed on dispose.
				var parentHandle = ParentHandle;
				nodeMap.DescriptionReader = () => GetNodeMapDescription(parentHandle, name);
				return true;
			}
			// Without NMH2, only "Device" resolves. This path goes through StandardProcessing
			// instead of testing for a negative result.
			if (name == "Device")
			{
				nodeMap = new NodeMap(StandardProcessing((out IntPtr nodeMapHandle) => DriverLib.NMHGetNodeMap(ParentHandle, out nodeMapHandle))) { ModuleName = name };
				return true;
			}
			nodeMap = null;
			return false;
		}

		private static string GetNodeMapDescription(IntPtr parentHandle, string name)
		{
			IntPtr bufferLength;
			if (DriverLib.NMH2GetDescription(parentHandle, name, IntPtr.Zero, out bufferLength) < 0)
				return string.Empty;

			// A failed call or a reported length of 1 or less yields an empty string instead of a
			// description.
			if (bufferLength.ToInt32() <= 1)
				return string.Empty;

			var buf = new StringBuilder(bufferLength.ToInt32());
			if (DriverLib.NMH2GetDescription(parentHandle, name, buf, ref bufferLength) < 0)
				return string.Empty;

			return buf.ToString();
		}

		private void UpdateNodeMapDictionaryValues()
		{
			if (_valuesUpdated)
				return;
			FillNodeMapDictionaryKeys();
			// The keys are copied to an array because the indexer writes into Dictionary inside
			// the loop, which would break a live enumerator over its keys.
			var names = Dictionary.Keys.ToArray();
			foreach (var name in names)
				// Request all nodemaps now
				_ = this[name];
			_valuesUpdated = true;
		}

		private bool TryGetNodeMap(string name, out NodeMap nodeMap)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			lock (LockAnchor)
			{
				// A cached entry is reused only if it is non-null and not disposed. Otherwise a
				// new map is created and replaces the entry.
				if (Dictionary.TryGetValue(name, out nodeMap))
					if ((nodeMap != null) && !nodeMap.IsDisposed) return true;

				if (TryCreateNodeMapFromName(name, out nodeMap))
				{
					Dictionary[name] = nodeMap;
					return true;
				}
			}

			// Runs outside the lock, and FillNodeMapDictionaryKeys takes the lock itself.
			FillNodeMapDictionaryKeys();
			nodeMap = null;
			return false;
		}
	}

	/// <summary>
	/// Provides a dictionary that creates new <see cref="NodeMap"/> upon request.
	/// </summary>
	public class DeviceNodeMapDictionary : NodeMapDictionary
	{
		internal DeviceNodeMapDictionary(Device parent) :
			base(parent.Handle)
		{
			Parent = parent;
		}

		/// <summary>
		/// The parent device.
		/// </summary>
		public Device Parent { get; private set; }
	}


	/// <summary>
	/// Provides a dictionary that creates new <see cref="NodeMap"/> upon request.
	/// </summary>
	public class StreamNodeMapDictionary : NodeMapDictionary
	{
		internal StreamNodeMapDictionary(CompositeStreamBase parent) :
			base(parent.Handle)
		{
			Parent = parent;
		}

		/// <summary>
		/// The parent stream.
		/// </summary>
		public CompositeStreamBase Parent { get; private set; }
	}

	/// <summary>
	/// Node maps of a buffer-type object. It holds its own share of the native object and exposes
	/// that object as its Handle.
	/// </summary>
	internal class BufferNodeMapDictionary : NodeMapDictionary, INativeHandle
	{
		internal BufferNodeMapDictionary(INativeHandle parent) :
			base(parent.Handle)
		{
			// Paired with ReleaseObject in Dispose.
			ImgLib.ShareObject(ParentHandle);
		}

		public IntPtr Handle
		{
			get { return ParentHandle; }
		}

		public override bool IsDisposed
		{
			// Here disposed means the shared handle was released, not an empty dictionary as in
			// the base class.
			get { return ParentHandle == IntPtr.Zero; }
		}

		public event NativeHandleEventDelegate ObjectDisposing;

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The delegate is copied before it is invoked, and handler exceptions are
				// swallowed, so the handle below is still released.
				var evt = ObjectDisposing;
				evt?.Invoke(this);
			}
			catch
			{
				// do not throw exceptions from event handlers
			}

			base.Dispose(disposing);
			// Runs on both the dispose and the finalizer path, unlike the base cleanup, which runs
			// only when disposing. Zeroing the handle makes IsDisposed true.
			ImgLib.ReleaseObject(ref ParentHandle);
			ParentHandle = IntPtr.Zero;
		}
	}
}
