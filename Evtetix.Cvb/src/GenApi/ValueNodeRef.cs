/*
 * Node object sharing another node's map and handle; disposing it detaches first, ignoring any
 * failure, then runs base disposal.
 */
namespace Evtetix.Cvb.GenApi
{
internal class ValueNodeRef : ValueNode
{
	internal ValueNodeRef( ValueNode referencedNode )
		: base( referencedNode.NodeMap, referencedNode.Handle )
	{ }

	protected override void Dispose( bool disposing )
	{
		try
		{
			Detach();
		}
		catch { }
		base.Dispose( disposing );
	}
}
}
