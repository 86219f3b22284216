/*
 * Exposes a wrapped dictionary for reading only. The public members (Count, Keys, Values, the
 * indexer, ContainsKey, TryGetValue) forward to it. Each IDictionary and ICollection mutator is
 * implemented explicitly and throws NotSupportedException, with a message naming the runtime type.
 * Derived classes fill or change the contents through the protected Dictionary property, and
 * readers see those changes because nothing is copied here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Collections.Generic
{
    /// <summary>
    /// Read-only dictionary over a wrapped dictionary that derived classes fill through the
    /// protected <see cref="Dictionary"/>. Every change through the interface throws
    /// <see cref="NotSupportedException"/>.
    /// </summary>
    public abstract class ReadOnlyDictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
    {
        protected ReadOnlyDictionaryBase(IDictionary<TKey, TValue> dictionary)
        {
            // A null dictionary is rejected at once; otherwise every member would fail later when
            // it forwards.
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));
            Dictionary = dictionary;
        }

        /// <summary>
        /// Derived classes use this reference to write; the read-only rule applies only to callers
        /// using the public and interface members.
        /// </summary>
        protected IDictionary<TKey, TValue> Dictionary { get; }

        public virtual int Count
        {
            get { return Dictionary.Count; }
        }

        /// <summary>
        /// Keys and Values come straight from the wrapped dictionary.
        /// </summary>
        public virtual ICollection<TKey> Keys
        {
            get { return Dictionary.Keys; }
        }

        public virtual ICollection<TValue> Values
        {
            get { return Dictionary.Values; }
        }

        public virtual TValue this[TKey key]
        {
            get { return Dictionary[key]; }
        }

        public virtual bool ContainsKey(TKey key)
        {
            return Dictionary.ContainsKey(key);
        }

        public virtual bool TryGetValue(TKey key, out TValue value)
        {
            return Dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Contains, CopyTo and GetEnumerator are protected, so outside code reaches them only
        /// through the explicit interface members below. Derived classes can still override them.
        /// </summary>
        protected virtual bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return Dictionary.Contains(item);
        }

        protected virtual void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            Dictionary.CopyTo(array, arrayIndex);
        }

        protected virtual IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Dictionary.GetEnumerator();
        }

        private NotSupportedException ReadOnlyError()
        {
            // Messages.ReadOnlyCollection gets the runtime class name, so the error names the
            // derived type.
            return new NotSupportedException(string.Format(Messages.ReadOnlyCollection, GetType().Name));
        }

        TValue IDictionary<TKey, TValue>.this[TKey key]
        {
            // The getter goes through the virtual indexer, so an override of it also applies
            // through the IDictionary interface.
            get { return this[key]; }
            set { throw ReadOnlyError(); }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return true; }
        }

        void IDictionary<TKey, TValue>.Add(TKey key, TValue value)
        {
            throw ReadOnlyError();
        }

        bool IDictionary<TKey, TValue>.Remove(TKey key)
        {
            throw ReadOnlyError();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            throw ReadOnlyError();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Clear()
        {
            throw ReadOnlyError();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            throw ReadOnlyError();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator reuses the generic one, so both see the same sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
