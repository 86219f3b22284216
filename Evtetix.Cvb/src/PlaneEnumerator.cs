using System;
using System.Collections.Generic;
using System.Diagnostics;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Provides collection of IPlane objects.
    /// </summary>
    public class PlaneEnumerator : INativeHandle, IDisposable, IList<Plane>
    {
        /// <summary>
        /// Create a new instance of this class.
        /// Share creates a copy of the image handle e.g. we can create a copy of
        /// an ImageStore or an SharedImage.
        /// </summary>
        /// <param name="handle">Native handle of a plane enum to wrap.</param>
        /// <param name="doShare">Indicates, if the given native handle should be shared or not.</param>
        /// <returns>Instance of PlaneEnumerator.</returns>
        public static PlaneEnumerator FromHandle(IntPtr handle, ShareObject doShare)
        {
            // The handle is wrapped first, so an invalid handle throws before ShareObject is
            // called.
            var ret = new PlaneEnumerator(handle);
            if (doShare == ShareObject.No) ImgLib.ShareObject(handle);
            return ret;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;

        #region Construction & Destruction

        /// <summary>
        /// Instantiate plane enumerator with given native handle.
        /// </summary>
        /// <param name="handle">Native handle.</param>
        /// <exception cref="ArgumentException">if native handle is null or doesn't refer to a valid IPlaneEnum object.</exception>
        protected PlaneEnumerator(IntPtr handle)
        {
            // The check runs before the safe handle is created, so a non-enum handle is never
            // owned here.
            if (!CVCoreLib.IsPlaneEnum(handle))
                throw new ArgumentException("Native handle is not an IPlaneEnum type");

            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// Destructor of PlaneEnumerator.
        /// </summary>
        ~PlaneEnumerator()
        {
            Dispose(false);
        }

        /// <summary>
        /// Native IPlaneEnum handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                SafeCvbObjectHandle h = _handle;
                return h == null ? IntPtr.Zero : h.NativeHandle;
            }
        }

        /// <summary>
        /// Specifies if this object is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _handle?.IsClosed ?? true; }
        }

        #region IHasDisposeNotification

        /// <summary>
        /// Event object is disposing
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Dispose plane enum object.
        /// </summary>
        public void Dispose()
        {
            if (ObjectDisposing != null)
                try { ObjectDisposing(this); }
                catch { } // We don't want exceptions during Dispose

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Frees native ressources.
        /// </summary>
        /// <param name="disposing">
        /// True, if called from Dispose() function;
        /// false, if called from destructor.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            _handle?.Dispose();
        }

        #endregion

        #region IPlaneEnum

        /// <summary>
        /// Every access queries the native enumerator. Loops that test Count re-query it on each
        /// pass.
        /// </summary>
        public int Count
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                int count;
                var result = CVCoreLib.PlaneEnumGetCount(Handle, out count);
                if (result < 0)
                    throw CvbException.FromCvbResult(result);

                return count;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object LockAnchor = new object();

        /// <summary>
        /// Keyed by native plane handle. Weak references let unused Plane wrappers be collected.
        /// Entries are never removed, only overwritten.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IDictionary<IntPtr, WeakReference> _planeCache = new Dictionary<IntPtr, WeakReference>();

        public Plane this[int index]
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                // First get a "fresh" object
                var plane = GetPlaneAt(index);

                // The new wrapper is built outside the lock, and the lock guards only the cache.
                lock (LockAnchor)
                {
                    // Now get or build reference
                    if (_planeCache.ContainsKey(plane.Handle))
                    {
                        // cached reference found
                        var cachedPlane = _planeCache[plane.Handle].Target as Plane;
                        // A collected or disposed cached plane counts as missing and is replaced
                        // below by the new wrapper.
                        if (!(cachedPlane?.IsDisposed ?? true))
                        {
                            // cached reference found and target is not disposed
                            // -> dispose new instance and return cached one (needs to be same handle)
                            plane.Dispose();
                            // The same native handle keeps returning the same Plane instance,
                            // which IndexOf relies on through ReferenceEquals.
                            return cachedPlane;
                        }
                    }

                    // no cached reference found -> add new reference
                    _planeCache[plane.Handle] = new WeakReference(plane);
                }

                return plane;
            }
        }

        private Plane GetPlaneAt(int index)
        {
            IntPtr plane;
            var result = CVCoreLib.PlaneEnumGetAt(Handle, index, out plane);
            if (result < 0)
                throw CvbException.FromCvbResult(result);

            // The enumerator's planes are wrapped with ShareObject.No.
            return Plane.FromHandle(plane, ShareObject.No);
        }

        /// <summary>
        /// Linear scan through the indexer. A Plane obtained from a different enumerator is a
        /// different instance and never matches.
        /// </summary>
        public int IndexOf(Plane item)
        {
            for (var i = 0; i < Count; ++i)
                if (ReferenceEquals(this[i], item)) return i;

            return -1;
        }

        public bool Contains(Plane item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(Plane[] array, int arrayIndex)
        {
            if (array == null) throw new ArgumentNullException("array");
            if (arrayIndex < 0) throw new ArgumentOutOfRangeException("arrayIndex");
            // Count is read from native here and again during enumeration. The array needs room
            // for Count items starting at arrayIndex.
            if (array.Length < Count + arrayIndex) throw new ArgumentException("Target array is too small");

            foreach (var obj in this) array[arrayIndex++] = obj;
        }

        public IEnumerator<Plane> GetEnumerator()
        {
            // The enumeration is lazy and re-reads Count on every step. Items come from the
            // indexer, so cached instances are returned.
            for (var i = 0; i < Count; ++i) yield return this[i];
        }

        /// <summary>
        /// The collection is read-only. Every mutating member throws NotSupportedException.
        /// </summary>
        bool ICollection<Plane>.IsReadOnly
        {
            get { return true; }
        }

        void ICollection<Plane>.Add(Plane item)
        {
            throw new NotSupportedException(String.Format(Properties.Messages.ReadOnlyCollection, GetType().Name));
        }

        void ICollection<Plane>.Clear()
        {
            throw new NotSupportedException(String.Format(Properties.Messages.ReadOnlyCollection, GetType().Name));
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool ICollection<Plane>.Remove(Plane item)
        {
            throw new NotSupportedException(String.Format(Properties.Messages.ReadOnlyCollection, GetType().Name));
        }

        void IList<Plane>.Insert(int index, Plane item)
        {
            throw new NotSupportedException(String.Format(Properties.Messages.ReadOnlyCollection, GetType().Name));
        }

        void IList<Plane>.RemoveAt(int index)
        {
            throw new NotSupportedException(String.Format(Properties.Messages.ReadOnlyCollection, GetType().Name));
        }

        Plane IList<Plane>.this[int index]
        {
            get { return this[index]; }
            // Only the setter is blocked, while reads go through the public indexer.
            set { throw new NotSupportedException(String.Format(Properties.Messages.ReadOnlyCollection, GetType().Name)); }
        }

        #endregion
    }
}
