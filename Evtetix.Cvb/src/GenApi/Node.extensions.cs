/*
 * Reuses another node's native handle without owning it: disposal detaches first, so base disposal
 * never deregisters or releases it.
 */
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.GenApi
{
    internal class NodeRef : Node
    {
        internal NodeRef(Node referencedNode)
            : base(referencedNode.NodeMap, referencedNode.Handle)
        {
        }

        protected override void Dispose(bool disposing)
        {
            try { Detach(); } catch { }
            base.Dispose(disposing);
        }
    }
}
