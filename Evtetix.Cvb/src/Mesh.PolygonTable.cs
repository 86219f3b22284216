using System;

namespace Evtetix.Cvb
{
    public partial class Mesh<T>
    {
        /// <summary>
        /// Skips the count slot and the indices of the entry the pointer is on.
        /// </summary>
        private static unsafe UIntPtr IncrementTablePtr(UIntPtr tablePtr)
        {
            var polygonTable = (UInt32*)tablePtr;
            return (UIntPtr)(polygonTable + 1 + *polygonTable);
        }

        private sealed partial class IndicesEnumerator
        {
            /// <summary>
            /// The first call stays on the first entry; each later call moves to the next entry.
            /// </summary>
            public unsafe bool MoveNext()
            {
                if (_currentPolygonIndex >= _numPolygons)
                    return false;
                if (_currentPolygonIndex > 0)
                    _tablePtrCurrent = (UInt32*)IncrementTablePtr((UIntPtr)_tablePtrCurrent);
                ++_currentPolygonIndex;
                return true;
            }
        }
    }
}
