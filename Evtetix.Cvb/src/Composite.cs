using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb {
	/// <summary>
	/// Debugger view that shows the purpose and lists the items flat, without a Count wrapper.
	/// </summary>
	internal class CompositeDebugView {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Composite _list;

		
/// <summary>
/// Initializes a new instance of the <see cref="CompositeDebugView"/> class.
/// </summary>
/// <exception cref="System.ArgumentNullException">composite</exception>
		public CompositeDebugView(Composite composite) {
			_list = composite ?? throw new ArgumentNullException("composite");
		}

		public CompositePurpose Purpose {
			get {
				return _list.Purpose;
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public INativeHandle[] Items {
			get {
				// Building the array goes through the indexer, so viewing it in the debugger calls
				// native code and can add cache entries.
				return _list.ToArray();
			}
		}
	}

	/// <summary>
	/// Represents a composite class implementing IComposite and providing extension functions
	/// </summary>
	[DebuggerTypeProxy(typeof(CompositeDebugView))]
	[DebuggerDisplay("Count = {Count}")]
	public class Composite : INativeHandle, IList<INativeHandle> {
		/// <summary>
		/// Fallback wrapper for child handles that match none of the known object types in
		/// ElementFromHandle.
		/// </summary>
		private class HandleType : INativeHandle {
			#region private data

			[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly SafeCvbObjectHandle _handle;

			#endregion

			#region life and death

			public HandleType(IntPtr handle) {
				_handle = new SafeCvbObjectHandle(handle);
			}

			/// <summary>
			/// Releases unmanaged resources and performs other cleanup operations before the
			/// <see cref="HandleType"/> is reclaimed by garbage collection.
			/// </summary>
			~HandleType() {
				Dispose(false);
			}

			#endregion

			#region properties

			/// <summary>
			/// Gets the associated low-level framework handle of this object.
			/// </summary>
			/// <remarks>
			/// The handle is closed automatically on disposition. Use DangerousAddRef to increment the references counter and prevent that.
			/// </remarks>
			public IntPtr Handle {
				get {
					var safeHandle = _handle;
					// Returns Zero rather than throwing when no safe handle is held.
					return safeHandle != null ? safeHandle.NativeHandle : IntPtr.Zero;
				}
			}

			public bool IsDisposed {
				// Counts as disposed when no safe handle exists or it is closed.
				get { return _handle?.IsClosed ?? true; }
			}

			#endregion

			#region events

			public event NativeHandleEventDelegate ObjectDisposing;

			#endregion

			#region methods

			/// <summary>
			/// Closes the native handle.
			/// </summary>
			public void Dispose() {
				try {
					// Subscriber exceptions are swallowed so that the handle is still released.
					ObjectDisposing?.Invoke(this);
				}
				catch {
				}
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected virtual void Dispose(bool disposing) {
				_handle?.Dispose();
			}

			#endregion
		}

		#region static functions

		/// <summary>
		/// Create a new type with an existing IMGENGEN handle (uses SafeHandle to automatically release native resource)
		/// </summary>
		/// <param name="obj">native object the composite shall wrap</param>
		/// <returns>
		/// a new instance of <see cref="Composite"/> with the provided native handle associated with it
		/// </returns>
		/// <exception cref="System.ArgumentNullException">obj</exception>
		public static Composite FromObject(INativeHandle obj) {
			if (obj == null) throw new ArgumentNullException("obj");

			// Shares the handle, so the composite holds its own reference independent of obj's
			// lifetime.
			return FromHandle(obj.Handle, ShareObject.Yes);
		}

		/// <summary>
		/// Create a new type with an existing IMGENGEN handle (uses SafeHandle to automatically release native resource)
		/// </summary>
		/// <param name="handle">native handle the composite shall wrap</param>
		/// <param name="doShare">flag indicating whether the oject reference counter shall be incremented or not</param>
		/// <returns>
		/// a new instance of <see cref="Composite"/> with the provided native handle associated with it
		/// </returns>
		public static Composite FromHandle(IntPtr handle, ShareObject doShare) {
			// always wrap it in case of some unexpected error
			var obj = new Composite(handle);

			// share the IMGENGEN handle if requested, but afterwards freed automatically again
			if (doShare == ShareObject.Yes) ImgLib.ShareObject(handle);

			return obj;
		}

		#endregion

		#region private data

		/// <summary>
		/// Guards the cache lookup and update in the indexer getter.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object LockAnchor = new object();

		/// <summary>
		/// Maps a native handle to its wrapper, so repeated reads of the same child return the same
		/// managed object. Two indices holding one handle share a single entry.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IDictionary<IntPtr, INativeHandle> _elementCache = new Dictionary<IntPtr, INativeHandle>();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly SafeCvbObjectHandle _handle;

		#endregion

		#region life and death

		/// <summary>
		/// Initializes a new native <see cref="Composite"/> instance.
		/// </summary>
		/// <param name="purpose">The purpose for the container.</param>
		/// <exception cref="CvbException">Creation of native instance failed.</exception>
		public Composite(CompositePurpose purpose)
			: this(CVCoreLib.CreateComposite((int) purpose)) {
		}

		/// <summary>
		/// Initializes a managed <see cref="Composite"/> instance around an existing native handle.
		/// </summary>
		/// <param name="handle">The existing native instance.</param>
		/// <exception cref="System.ArgumentException">Native handle is not an IComposite type</exception>
		protected Composite(IntPtr handle) {
			// The handle is checked before it is wrapped, so a non-composite handle is never taken
			// into the safe handle of this instance.
			if (!CVCoreLib.IsComposite(handle)) throw new ArgumentException("Native handle is not an IComposite type");

			_handle = new SafeCvbObjectHandle(handle);
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="Composite"/> is reclaimed by garbage collection.
		/// </summary>
		~Composite() {
			Dispose(false);
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets the associated low-level framework handle of this object.
		/// </summary>
		/// <remarks>
		/// The handle is closed automatically on disposition. Use DangerousAddRef to increment the references counter and prevent that.
		/// </remarks>
		public IntPtr Handle {
			get {
				var safeHandle = _handle;
				return safeHandle != null ? safeHandle.NativeHandle : IntPtr.Zero;
			}
		}

		public bool IsDisposed {
			get { return _handle?.IsClosed ?? true; }
		}
		#endregion

		#region events

		public event NativeHandleEventDelegate ObjectDisposing;

		#endregion

		#region methods

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			try {
				ObjectDisposing?.Invoke(this);
			}
			catch {
			}
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c>
		/// to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing) {
			// The native handle is released first. Cached child wrappers are disposed only on the
			// Dispose() path, not from the finalizer.
			if (_handle != null) _handle.Dispose();

			if (disposing) {
				foreach (var childHandle in _elementCache.Values) {
					if (!childHandle.IsDisposed) childHandle.Dispose();
				}
			}
		}

		#endregion

		#region public members

		/// <summary>
		/// Gets the composites purpose (data carrier, or video container)
		/// </summary>
		public CompositePurpose Purpose {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

				int purpose;
				// A negative native result means failure, and the error details come from
				// SystemInfo.GetLastError.
				if (CVCoreLib.CompositeGetPurpose(Handle, out purpose) < 0) throw SystemInfo.GetLastError();

				return (CompositePurpose) purpose;
			}
		}

		/// <summary>
		/// Gets the number of elements contained in the composite.
		/// </summary>
		public int Count {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

				int count;
				if (CVCoreLib.CompositeGetCount(Handle, out count) < 0) throw SystemInfo.GetLastError();

				return count;
			}
		}
		
		/// <summary>
		/// Gets or sets the <see cref="INativeHandle"/> at the specified index.
		/// </summary>
		/// <remarks>
		/// The global cache guarantess that the same object is returned if the handle at the
		/// specified index did not change. The technique emulates the .NET design of value types.
		/// </remarks>
		public INativeHandle this[int index] {
			get {
				if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

				// construct a new wrapper object for the element
				INativeHandle element = NewWrapperFrom(index);
				lock (LockAnchor) {
					// emulate value types by addressing element by native handle
					if (_elementCache.ContainsKey(element.Handle)) {
						// return cached..
						var cachedElement = _elementCache[element.Handle];

						// ..if object is not disposed..
						if (!cachedElement.IsDisposed) {
							// ..and cleanup helper object from below
							element.Dispose();
							// Returning the cached instance preserves reference identity, which
							// IndexOf relies on through ReferenceEquals.
							return cachedElement;
						}
					}
					// (re)cache
					_elementCache[element.Handle] = element;
				}

				// return helper
				return element;
			}
			set {
				// Implemented as remove then insert. If Insert throws, the old element stays
				// removed.
				RemoveAt(index);
				Insert(index, value);
			}
		}

		/// <summary>
		/// Creates a wrapper object from the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to get or set.</param>
		/// <exception cref="Evtetix.Cvb.CvbException">Get composite child failed.</exception>
		private INativeHandle NewWrapperFrom(int index) {
			return ElementFromHandle(HandleAt(index));
		}

		/// <summary>
		/// Gets the unowned native handle of the item at the specified index.
		/// </summary>
		private IntPtr HandleAt(int index) {
			// retreive unowned native pointer from the item at the specified index
			IntPtr itemPtr;
			// The index is not range-checked here. An invalid index surfaces as a CvbException
			// built from the native result.
			int result = CVCoreLib.CompositeGetAt(Handle, index, out itemPtr);
			if (result < 0) throw CvbException.FromCvbResult(result);

			return itemPtr;
		}

		/// <summary>
		/// Determines whether any element of the composite holds the specified native handle.
		/// </summary>
		private bool ContainsHandle(IntPtr handle) {
			for (var i = 0; i < Count; i++) {
				if (HandleAt(i) == handle) return true;
			}
			return false;
		}

		/// <summary>
		/// The tests run in this order and the first match wins. A handle that passes several tests
		/// gets the earliest wrapper type, so reordering can change the returned type.
		/// </summary>
		private static INativeHandle ElementFromHandle(IntPtr handle) {
			// find the runtime type..
			if (ImgLib.IsImage(handle)) {
				return Image.FromHandle(handle, ShareObject.No);
			}
			if (CVCoreLib.IsPlaneEnum(handle)) {
				return PlaneEnumerator.FromHandle(handle, ShareObject.No);
			}
			if (CVCoreLib.IsPlane(handle)) {
				return Plane.FromHandle(handle, ShareObject.No);
			}
			if (CVCoreLib.IsCompressedPfncBuffer(handle)) {
				return CompressedPfncBuffer.FromHandle(handle, ShareObject.No);
			}
			if (CVCoreLib.IsPfncBuffer(handle)) {
				return PfncBuffer.FromHandle(handle, ShareObject.No);
			}
			if (CVCoreLib.IsBuffer(handle)) {
				return Driver.Buffer.FromHandle(handle, ShareObject.No);
			}

			// ..simple and simple everbody can handle
			return new HandleType(handle);
		}

		#endregion

		#region IList implementation

		/// <summary>
		/// Determines the index of a specific item in the <see cref="IList{T}"/>.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="IList{T}"/>.</param>
		/// <returns>
		/// The index of <paramref name="item"/> if found in the list; otherwise, -1.
		/// </returns>
		/// <remarks>
		/// This method performs a linear search at indexed runtime.
		/// </remarks>
		public int IndexOf(INativeHandle item) {
			// Count is re-read on every pass and each this[i] calls native code, so a search costs
			// several native calls per element. A match requires the exact cached wrapper
			// instance, not just the same handle.
			for (var i = 0; i < Count; i++) {
				if (ReferenceEquals(this[i], item)) return i;
			}
			return -1;
		}

		/// <summary>
		/// Inserts an item to the <see cref="IList{T}"/> at the specified index.
		/// </summary>
		/// <param name="item">The object to insert into the <see cref="IList{T}"/>.</param>
		/// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
		/// <exception cref="CvbException">Native Composite method failed.</exception>
		public void Insert(int index, INativeHandle item) {
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
			if (item == null) throw new ArgumentNullException("item");

			int result = CVCoreLib.CompositeInsertAt(Handle, index, item.Handle);
			if (result < 0) throw CvbException.FromCvbResult(result);

			// cache newly formed element for this[int] indexer
			// the referenced native object does not need another sharing, as this is done before
			// the native buffer instance is created by Composite.NewWrapperFrom
			if (!_elementCache.ContainsKey(item.Handle)) _elementCache.Add(item.Handle, item);
		}

		/// <summary>
		/// Removes the <see cref="IList{T}"/> item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		/// <exception cref="CvbException">Native Composite method failed.</exception>
		public void RemoveAt(int index) {
			if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

			// retreive unowned native pointer from the item at the specified index..
			INativeHandle itemPtr = NewWrapperFrom(index);

			// ..remove composite child by exchanging ownership
			int result = CVCoreLib.CompositeRemoveAt(Handle, index);
			if (result < 0) throw CvbException.FromCvbResult(result);

			// emulate value types by addressing element by native handle..
			if (!ContainsHandle(itemPtr.Handle)) {
				// ..decache comtainer if the child is not contained anymore
				// Note: this needs to be changed to use the count of available handles if duplicates are allowed in the future
				_elementCache.Remove(itemPtr.Handle);
			}
		}

		/// <summary>
		/// Adds an item to the <see cref="ICollection{T}"/>.
		/// </summary>
		/// <param name="item">The object to add to the <see cref="ICollection{T}"/>.</param>
		/// <remarks>
		/// The native handle is copied by the native library, so you may dispose <paramref name="item"/> afterwards.
		/// </remarks>
		public void Add(INativeHandle item) {
			// Appending means inserting at the current Count, so an empty composite gets the item
			// at index 0.
			Insert(Count, item);
		}

		/// <summary>
		/// Removes all items from the <see cref="ICollection{T}"/>.
		/// </summary>
		public void Clear() {
			// Removes from the end, so each index is still valid when it is reached. With 3 items
			// it removes 2, then 1, then 0.
			for (var i = Count - 1; i >= 0; i--) {
				RemoveAt(i);
			}
		}

		/// <summary>
		/// Determines whether the <see cref="ICollection{T}" /> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
		/// <returns>
		///   <c>true</c> if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(INativeHandle item) {
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Copies to.
		/// </summary>
		/// <param name="array">The array.</param>
		/// <param name="arrayIndex">Index of the array.</param>
		///
		public void CopyTo(INativeHandle[] array, int arrayIndex) {
			if (array == null) throw new ArgumentNullException("array");
			if (arrayIndex < 0) throw new ArgumentOutOfRangeException("arrayIndex");
			// There must be room for Count items from arrayIndex on: Count 5 with arrayIndex 2
			// needs a length of at least 7.
			if (array.Length < Count + arrayIndex) throw new ArgumentException("Target array is too small");

			foreach (var item in this) {
				array[arrayIndex++] = item;
			}
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="ICollection{T}"/>.
		/// </summary>
		/// <param name="item">The object to remove from the <see cref="ICollection{T}"/>.</param>
		/// <returns>
		/// true if <paramref name="item"/> was successfully removed from the <see cref="ICollection{T}"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="ICollection{T}"/>.
		/// </returns>
		public bool Remove(INativeHandle item) {
			int index = IndexOf(item);
			// Only the first matching position is removed.
			if (index >= 0) RemoveAt(index);

			return index >= 0;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="System.Collections.Generic.IEnumerator{T}"/> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<INativeHandle> GetEnumerator() {
			// Count is re-read on every step, so changes made during enumeration shift what is
			// yielded. No InvalidOperationException is raised.
			for (int i = 0; i < Count; i++) {
				yield return this[i];
			}
		}

		bool ICollection<INativeHandle>.IsReadOnly {
			get { return false; }
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

	}
}
