using System;
using System.Collections.Generic;
using System.Linq;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Base class for node dictionaries.
    /// </summary>
    public abstract class NodeDictionaryBase<TNode> : IDictionary<string, TNode>, IDisposable
        where TNode : Node
    {
        /// <summary>
        /// Finalizes an instance of the <see cref="NodeDictionaryBase{TNode}"/> class.
        /// </summary>
        ~NodeDictionaryBase()
        {
            // The finalizer passes false, so Nodes is left alone there; managed objects may
            // already have been collected by then.
            Dispose(false);
        }

        /// <summary>
        /// See <see cref="IDisposable.Dispose"/> for information.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Finalizing after an explicit Dispose would do no further work, so the finalizer is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When <paramref name="disposing"/> is <see langword="true"/>, all resources used by this class are released.
        /// </summary>
        /// <param name="disposing">
        /// Set to <see langword="true"/> to release all resources
        /// used by this class or to <see langword="false"/> to only release unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting Nodes to null is what marks the instance as disposed, because IsDisposed
                // tests for null. Derived classes must therefore release their own resources
                // before calling this base method.
                Nodes = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <remarks>
        /// This property does not throw an <see cref="ObjectDisposedException"/>.
        /// </remarks>
        public bool IsDisposed
        {
            // This is the only disposal flag. Every member that touches Nodes checks it first, so
            // that an ObjectDisposedException is thrown instead of a NullReferenceException.
            get { return Nodes == null; }
        }

        /// <summary>
        /// Gets or sets the node indexed by <paramref name="key"/>.
        /// </summary>
        /// <exception cref="KeyNotFoundException">
        /// Thrown when the dictionary does not contain the node.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Thrown when object is disposed.
        /// </exception>
        public TNode this[string key]
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return GetNode(key);
            }

            set
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                AddNode(key, value);
            }
        }

        /// <summary>
        /// Gets the number of nodes.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown when object is disposed.
        /// </exception>
        public int Count
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return Nodes.Count;
            }
        }

        /// <summary>
        /// Gets the node indexed by <paramref name="key"/>.
        /// </summary>
        /// <param name="key">
        /// The node's key.
        /// </param>
        /// <returns>
        /// The node.
        /// </returns>
        /// <exception cref="KeyNotFoundException">
        /// Thrown when the dictionary does not contain the node.
        /// </exception>
        protected TNode GetNode(string key)
        {
            if (TryGetNode(key, out TNode value))
            {
                return value;
            }

            throw new KeyNotFoundException($"Key not found: '{key}'");
        }

        /// <summary>
        /// See <see cref="IDictionary{TKey,TValue}.Keys"/> for information.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown when object is disposed.
        /// </exception>
        public ICollection<string> Keys
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return Nodes.Keys;
            }
        }

        /// <summary>
        /// See <see cref="IDictionary{TKey,TValue}.Values"/> for information.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown when object is disposed.
        /// </exception>
        public ICollection<TNode> Values
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return Nodes.Values;
            }
        }

        /// <summary>
        /// See <see cref="IDictionary{TKey,TValue}.ContainsKey"/> for information.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown when object is disposed.
        /// </exception>
        public bool ContainsKey(string key)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // A key matches when it is stored as given or under one of the "Cust::", "Std::" or
            // "Priv::" prefixes, tried in that order, so a bare name such as "Gain" also finds
            // "Std::Gain". Only the first match counts.
            return Nodes.ContainsKey(key)
                || Nodes.ContainsKey("Cust::" + key)
                || Nodes.ContainsKey("Std::" + key)
                || Nodes.ContainsKey("Priv::" + key);
        }

        /// <summary>
        /// See <see cref="IDictionary{TKey,TValue}.Remove"/> for information.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown when object is disposed.
        /// </exception>
        public bool Remove(string key)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            return RemoveNode(key);
        }

        /// <summary>
        /// See <see cref="IDictionary{TKey,TValue}.TryGetValue"/> for information.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// Thrown when object is disposed.
        /// </exception>
        protected bool TryGetNode(string key, out TNode value)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // The order of the prefixes decides which node wins when the same bare name is stored
            // under more than one of them: the exact key first, then "Cust::", "Std::" and
            // "Priv::". Each failed TryGetValue resets value, so it is only meaningful when true
            // is returned.
            return Nodes.TryGetValue(key, out value)
                || Nodes.TryGetValue("Cust::" + key, out value)
                || Nodes.TryGetValue("Std::" + key, out value)
                || Nodes.TryGetValue("Priv::" + key, out value);
        }

        #region Explicit Interface Implementations

        void ICollection<KeyValuePair<string, TNode>>.Add(KeyValuePair<string, TNode> item)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            AddNode(item.Key, item.Value);
        }

        void IDictionary<string, TNode>.Add(string key, TNode value)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            AddNode(key, value);
        }

        void ICollection<KeyValuePair<string, TNode>>.Clear()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Keys are copied to an array first because RemoveNode changes Nodes, and enumerating
            // a Dictionary while it is modified throws.
            foreach (string name in Keys.ToArray())
            {
                RemoveNode(name);
            }
        }

        bool ICollection<KeyValuePair<string, TNode>>.Contains(KeyValuePair<string, TNode> item)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Unlike ContainsKey, this checks the exact key only, with no prefix lookup, and
            // compares the node by reference rather than by equality.
            return Nodes.TryGetValue(item.Key, out TNode value) && ReferenceEquals(item.Value, value);
        }

        void ICollection<KeyValuePair<string, TNode>>.CopyTo(KeyValuePair<string, TNode>[] array, int arrayIndex)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            Nodes.CopyTo(array, arrayIndex);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            return Nodes.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<KeyValuePair<string, TNode>> System.Collections.Generic.IEnumerable<KeyValuePair<string, TNode>>.GetEnumerator()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            return Nodes.GetEnumerator();
        }

        bool ICollection<KeyValuePair<string, TNode>>.Remove(KeyValuePair<string, TNode> item)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Removal only proceeds when both the exact key and the value match a stored pair; the
            // key alone is not enough.
            return Nodes.Contains(item) ? RemoveNode(item.Key) : false;
        }

        bool IDictionary<string, TNode>.TryGetValue(string key, out TNode value)
        {
            // This member has no disposal check of its own; TryGetNode throws when the instance is
            // disposed.
            return TryGetNode(key, out value);
        }

        #endregion Implementations

        /// <summary>
        /// Adds a node to the dictionary.
        /// </summary>
        /// <param name="key">
        /// The node's key.
        /// </param>
        /// <param name="value">
        /// The node.
        /// </param>
        protected abstract void AddNode(string key, TNode value);

        /// <summary>
        /// Removes a node from the dictionary.
        /// </summary>
        /// <param name="key">
        /// The node's key.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the node was successfully removed,
        /// otherwise <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// This method also returns <see langword="false"/> if the dictionary does not contain the specified node.
        /// </remarks>
        protected abstract bool RemoveNode(string key);

        /// <summary>
        /// Specifies whether this dictionary has been marked as read-only.
        /// </summary>
        public abstract bool IsReadOnly { get; }

        /// <summary>
        /// Gets the nodes in this dictionary.
        /// </summary>
        protected IDictionary<string, TNode> Nodes { get; private set; } = new Dictionary<string, TNode>();
    }
}
