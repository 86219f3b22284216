/*
 * Index-based view over registry entries: derived collections supply Count and GetData, and this
 * base adds a checked indexer and an enumerator built on it.
 */
using Evtetix.Cvb.Driver;
using System;
using System.Collections;
using System.Collections.Generic;

namespace EditBindings
{
    abstract class RegistryObjectCollection<T> : IEnumerable<T> where T : RegistryObject
    {
        protected readonly Registry _registry;
        public abstract int Count { get; }
        protected abstract T GetData(int index);
        public abstract void Remove(T data);
        public abstract T Add(DiscoveryInformation device, File file);

        public T this[int index] {
            get {
                if (_registry.IsDisposed)
                    throw new ObjectDisposedException("Registry");
                // Valid indexes run from 0 to Count - 1; anything else throws before GetData is
                // reached.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index), "Index must be > 0 and < Count");
                return GetData(index);
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            int currentIndex = 0;
            // Count is re-read on each step, so the enumeration follows the live registry rather
            // than a snapshot.
            while (currentIndex < Count) { 
                yield return this[currentIndex];
                ++currentIndex;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)this).GetEnumerator();
        }

        internal RegistryObjectCollection(Registry parent)
        {
            _registry = parent ?? throw new ArgumentNullException(nameof(parent));
        }
    }
}
