using System.Collections.Generic;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// A blob filter.
    /// </summary>
    public sealed class BlobFilter
    {
        /// <summary>
        /// The border filter. May be null.
        /// </summary>
        public BlobBorderFilter BorderFilter { get; set; }

        /// <summary>
        /// The range filters to be applied. May be empty.
        /// </summary>
        public readonly IDictionary<RangeFilter, ValueRange<int>> RangeFilters = new Dictionary<RangeFilter, ValueRange<int>>();
    }
}
