using System;
using System.Collections.Generic;
using System.Linq;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// A wrapper class to wrap a <see cref="ICollection{TInner}"/> inside a <see cref="ICollection{TOuter}"/> <br/>
	/// Provide covariance support
	/// </summary>
	/// <typeparam name="TOuter">The collection generic of the wrapper</typeparam>
	/// <typeparam name="TInner">The collection generic of the wrapped collection</typeparam>
	internal class CollectionWrapper<TOuter, TInner> : ICollection<TOuter> where TInner : TOuter
	{
		/// <summary>
		/// The wrapped collection
		/// </summary>
		public ICollection<TInner> InnerCollection { get; private set; }

		public CollectionWrapper(ICollection<TInner> innerCollection)
		{
			// A null inner collection is rejected up front, so the members below never have to
			// check for it.
			InnerCollection = innerCollection ?? throw new ArgumentNullException(nameof(innerCollection));
		}

		public int Count => InnerCollection.Count;

		public bool IsReadOnly => InnerCollection.IsReadOnly;

		public void Add(TOuter item)
		{
			// Items of the outer type that are not TInner cannot be stored and throw
			// InvalidCastException.
			if(item is TInner)
				InnerCollection.Add((TInner)item);
			else
				throw new InvalidCastException(string.Format("item is not a {0}", typeof(TInner)));
		}

		public void Clear()
		{
			InnerCollection.Clear();
		}

		public bool Contains(TOuter item)
		{
			// An item of the wrong type simply is not contained and gives false without throwing.
			return item is TInner && InnerCollection.Contains((TInner)item);
		}

		public void CopyTo(TOuter[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			// The bounds are checked before copying, so a short array throws before any element is
			// written.
			if (array.Length - arrayIndex < Count)
				throw new ArgumentException("This collection exceeds the array size");

			foreach (var innerItem in InnerCollection)
				array[arrayIndex++] = innerItem;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		public IEnumerator<TOuter> GetEnumerator()
		{
			foreach (var innerItem in InnerCollection)
				yield return innerItem;
		}

		public bool Remove(TOuter item)
		{
			if(item is TInner)
				return InnerCollection.Remove((TInner)item);
			// Unlike Contains, an item of the wrong type throws here instead of returning false.
			throw new InvalidCastException(string.Format("item is not a {0}", typeof(TInner)));
		}
	}
}
