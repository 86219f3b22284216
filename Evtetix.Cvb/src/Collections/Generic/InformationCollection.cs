/*
 * Exposes a parent handle's indexed items as a read-only sequence: subclasses supply the item
 * count and a per-index lookup, and this base class builds Count, array copies and enumeration
 * from those two calls. Count first throws ObjectDisposedException when the parent reports itself
 * disposed.
 */
using System;

namespace Evtetix.Cvb.Collections.Generic
{
[System.Diagnostics.DebuggerTypeProxy(typeof(InformationCollectionDebugView<>))]
[System.Diagnostics.DebuggerDisplay("Count = {Count}")]
public abstract class InformationCollection<TParent, TInfo> : System.Collections.Generic.IEnumerable<TInfo>
	where TParent : INativeHandle
{
	protected readonly TParent Parent;

	protected abstract int GetCount();

	protected abstract TInfo GetInfo( int index );

	protected InformationCollection( TParent parent )
	{
		Parent = parent;
	}

	public int Count
	{
		get
		{
			var p = Parent;
			if ( p.IsDisposed )
				throw new ObjectDisposedException( String.Format( Properties.Messages.GenericObjectDisposed, typeof( Image ).Name ) );
			return GetCount();
		}
	}

	public TInfo[] ToArray()
	{
		int count = GetCount();
		var array = new TInfo[count];
		for ( int i = 0; i < count; i++ )
			array[i] = GetInfo( i );
		return array;
	}

	System.Collections.Generic.IEnumerator<TInfo> System.Collections.Generic.IEnumerable<TInfo>.GetEnumerator() 
	{
		int currentEnumIndex = 0;
		// Count is read again on every step, so each iteration rechecks the parent's disposal
		// state and sees the current number of items.
		while ( currentEnumIndex < Count )
		{
			yield return GetInfo( currentEnumIndex );
			currentEnumIndex ++;
		}
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		int currentEnumIndex = 0;
		while ( currentEnumIndex < Count )
		{
			yield return GetInfo( currentEnumIndex );
			currentEnumIndex ++;
		}
	}
}
}
