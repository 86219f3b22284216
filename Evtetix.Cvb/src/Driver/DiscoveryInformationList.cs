using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Driver.Exceptions;
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{

    /// <summary>
    /// Represents a collection of <see cref="DiscoveryInformation"/> which are returned from a discovery search operation.
    /// </summary>
    [DebuggerTypeProxy(typeof(DiscoveryInformationListDebugView))]
    [DebuggerDisplay("Count = {" + nameof(Count) + "}")]
    public class DiscoveryInformationList : IList<DiscoveryInformation>, INativeHandle
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Takes ownership of the native discovery handle; it is released when this list is
        /// disposed.
        /// </summary>
        internal DiscoveryInformationList(IntPtr handle)
        {
            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// Invokes the <see cref="Dispose(bool)"/> routine with the disposing parameter false.
        /// </summary>
        /// <remarks>
        /// This routine will suppress finalization for this instance.        
        /// </remarks>
        public void Dispose()
        {
            // Listeners are told before the handle is released, so they can still read entries.
            // Any exception they throw is swallowed so that disposal always completes.
            try
            {
                // Prevents that the event handler has to check the
                // IsDisposed property by eating the exception itself.
                // Event handler has to explicitly unregister.
                ObjectDisposing?.Invoke(this);
            }
            catch
            { }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the underlying native resources.
        /// </summary>
        /// <param name="disposing">
        /// Indicates if the routine is called within the <see cref="GC"/> finalizer thread or not.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Null-conditional because IsDisposed also treats a missing handle as disposed.
            _handle?.Dispose();
        }

        /// <summary>
        /// Retreives the handle which is used for calls to native functions.
        /// </summary>
        /// <value>a <see cref="IntPtr"/> for use with native  CVBDriver function which received
        /// this object as a parameter.</value>
        public IntPtr Handle => _handle.NativeHandle;

        /// <summary>
        /// Retreives whether this instance was disposed.
        /// </summary>
        /// <value>a <see cref="bool"/> indicates whether this instance was disposed.</value> 
        public bool IsDisposed => _handle?.IsClosed ?? true;

        /// <summary>
        /// An event which is raised when this instance is disposed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <value>
        /// The element at the specified index.</value>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">index was not within 0 and the <see cref="Count"/> - 1</exception>
        public DiscoveryInformation this[int index]
        {
            get
            {
                // Count asks native code on every access, so the bound check also throws
                // ObjectDisposedException on a disposed list.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index), string.Format(Messages.ValueOutOfRange, 0, index, Count));
                else
                    return new DiscoveryInformation(this, index);
            }
            set => throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, nameof(DiscoveryInformationList)));
        }

        /// <summary>
        /// Gets the number of elements contained in this <see cref="DiscoveryInformationList"/>.
        /// </summary>
        /// <value>The number of elements contained in the <see cref="DiscoveryInformationList"/>.</value>
        public int Count
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(nameof(DiscoveryInformationList));

                // The native count is pointer-sized and is narrowed to int here.
                return Processing.StandardProcessing<IntPtr>(DOGetNumEntries).ToInt32();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="DiscoveryInformationList"/> is read-only.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read-only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly => true;

        /// <summary>
        /// Throws a <see cref="NotSupportedException"/> because the collection is read-only.
        /// </summary>
        /// <param name="item"></param>
        public void Add(DiscoveryInformation item) => throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, nameof(DiscoveryInformationList)));

        /// <summary>
        /// Throws a <see cref="NotSupportedException"/> because the collection is read-only.
        /// </summary>
        public void Clear() => throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, nameof(DiscoveryInformationList)));

        /// <summary>
        /// Determines whether the <see cref="DiscoveryInformationList"/> contains the specific value. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(DiscoveryInformation item) => item.Parent == this && item.Index < Count;

        /// <summary>
        /// Copies the properties of the <see cref="DiscoveryInformationList"/> to an array, starting at a particular <paramref name="array"/> index. 
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        /// <exception cref="ArgumentNullException">
        /// array is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">arrayIndex is less than 0.
        /// </exception>
        /// <exception cref="ArgumentException">The number of <see cref="DiscoveryInformation"/> in the source IComponentCollection is greater than the available space from arrayIndex to the end of the destination array.
        /// </exception>
        public void CopyTo(DiscoveryInformation[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(arrayIndex));
            // Written as Count > Length - arrayIndex rather than arrayIndex + Count > Length, so a
            // large arrayIndex cannot overflow the sum.
            if (Count > array.Length - arrayIndex)
                throw new ArgumentException();

            foreach (var item in this)
                array[arrayIndex++] = item;
        }

        /// <summary>
        /// Determines the index of a specific <see cref="DiscoveryInformation"/> in the
        /// <see cref="DiscoveryInformationList"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(DiscoveryInformation item)
        {
            // Entries of another list, or default values with no parent, are never found. No range
            // check is made against Count.
            if (item.Parent != this)
                return -1;

            return item.Index;
        }

        /// <summary>
        /// Throws a <see cref="NotSupportedException"/> because the collection is read-only.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public void Insert(int index, DiscoveryInformation item) => throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, nameof(DiscoveryInformationList)));

        /// <summary>
        /// Throws a <see cref="NotSupportedException"/> because the collection is read-only.
        /// </summary>
        /// <param name="item"></param>
        public bool Remove(DiscoveryInformation item) => throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, nameof(DiscoveryInformationList)));

        /// <summary>
        /// Throws a <see cref="NotSupportedException"/> because the collection is read-only.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index) => throw new NotSupportedException(string.Format(Messages.ReadOnlyCollection, nameof(DiscoveryInformationList)));

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Returns a foreach-compatible enumerator for the <see cref="DiscoveryInformationList"/>.
        /// </summary>
        /// <returns>A <see cref="IEnumerator{T}"/> used to iterate over this <see cref="DiscoveryInformationList"/>.</returns>
        public IEnumerator<DiscoveryInformation> GetEnumerator()
        {
            // Count is read once, so the enumeration length is fixed at the start.
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                yield return this[i];
            }
        }

        private int DOGetNumEntries(out IntPtr numEntries)
        {
            return DriverLib.DOGetNumEntries(Handle, out numEntries);
        }
    }

    /// <summary>
    /// Provides a debug view for standard .NET collections implementing IList.
    /// </summary>
    internal class DiscoveryInformationListDebugView
    {
        private readonly DiscoveryInformationList _collection;

        ///<summary>
        /// The list items.
        ///</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public DiscoveryInformation[] Items => _collection.ToArray();

        /// <summary>
        /// Creates a new instance of <see cref="DiscoveryInformationListDebugView"/>.
        /// </summary>
        /// <param name="collection">The collection to view.</param>
        /// <exception cref="ArgumentNullException"><paramref name="collection"/> is null.</exception>
        public DiscoveryInformationListDebugView(DiscoveryInformationList collection)
        {
            _collection = collection ?? throw new ArgumentNullException(nameof(collection));
        }
    }
}
