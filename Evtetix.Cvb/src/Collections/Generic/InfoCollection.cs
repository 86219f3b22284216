/*
 * Exposes natively held info items as an enumerable collection whose subclasses supply only a
 * count and an indexed lookup. Count throws ObjectDisposedException once the parent is disposed,
 * then asks the subclass, while ToArray and both enumerators build on GetCount and GetInfo. A
 * debugger proxy shows the items as a flat array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Evtetix.Cvb.Collections.Generic
{
    /// <summary>
    /// Debugger proxy that materializes the sequence, so the debugger lists the items rather than
    /// enumerator internals.
    /// </summary>
    internal class InformationCollectionDebugView<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items => _enumerable.ToArray();

        public InformationCollectionDebugView(IEnumerable<T> collection)
        {
            _enumerable = collection ?? throw new ArgumentNullException(nameof(collection));
        }

        private readonly IEnumerable<T> _enumerable;
    }

    [DebuggerTypeProxy(typeof (InformationCollectionDebugView<>))]
    [DebuggerDisplay("Count = {Count}")]
    public abstract class InfoCollection<TParent, TInfo> : IEnumerable<TInfo>
        where TParent : INativeHandle
    {
        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                if (Parent.IsDisposed)
                    throw new ObjectDisposedException(Parent.GetType().Name);

                return GetCount();
            }
        }

        /// <summary>
        /// Gets a snapshot of the sequence as an array.
        /// </summary>
        /// <returns>The sequence as an array instance.</returns>
        public TInfo[] ToArray()
        {
            // Unlike Count, this reads the count without the disposal check; the array is a
            // snapshot taken at this call.
            var count = GetCount();
            var array = new TInfo[count];
            for (int i = 0; i < count; ++i)
            {
                array[i] = GetInfo(i);
            }
            return array;
        }

        IEnumerator<TInfo> IEnumerable<TInfo>.GetEnumerator()
        {
            var currentEnumIndex = 0;
            // Count is re-read on every step, so each step repeats the disposal check and follows
            // a count that changes mid-enumeration.
            while (currentEnumIndex < Count)
                yield return GetInfo(currentEnumIndex++);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            var currentEnumIndex = 0;
            while (currentEnumIndex < Count)
                yield return GetInfo(currentEnumIndex++);
        }

        protected InfoCollection(TParent parent)
        {
            Parent = parent;
        }

        protected readonly TParent Parent;
        protected abstract int GetCount();

        protected abstract TInfo GetInfo(int index);
    }
}
