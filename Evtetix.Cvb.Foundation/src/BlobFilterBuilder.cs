using System.Diagnostics;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Builder for <see cref="BlobFilter"/>
    /// </summary>
    public sealed class BlobFilterBuilder
    {
        /// <summary>
        /// The builder owns a single BlobFilter for its whole life; every With call mutates that
        /// same instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly BlobFilter _filters;

        /// <summary>
        /// Creates a new instance of <see cref="BlobFilterBuilder"/>.
        /// </summary>
        public BlobFilterBuilder()
        {
            _filters = new BlobFilter();
        }

        /// <summary>
        /// Adds a border filter.
        /// </summary>
        /// <param name="filter">The border filter to add.</param>
        /// <returns>This <see cref="BlobFilterBuilder"/> instance.</returns>
        public BlobFilterBuilder WithBorderFilter(BlobBorderFilter filter)
        {
            // Replaces any border filter set earlier; passing null clears it, since BlobFilter
            // allows a null border filter.
            _filters.BorderFilter = filter;
            return this;
        }

        /// <summary>
        /// Adds a <see cref="RangeFilter.Size"/> filter.
        /// </summary>
        /// <param name="min">The minimum value of the range.</param>
        /// <param name="max">The maximum value of the range.</param>
        /// <returns>This <see cref="BlobFilterBuilder"/> instance.</returns>
        public BlobFilterBuilder WithSizeFilter(int min, int max)
        {
            // Indexer assignment, not Add, so calling this twice keeps only the last range instead
            // of throwing on a duplicate key.
            _filters.RangeFilters[RangeFilter.Size] = new ValueRange<int>(min, max);
            return this;
        }

        /// <summary>
        /// Adds a <see cref="RangeFilter.Width"/> filter.
        /// </summary>
        /// <param name="min">The minimum value of the range.</param>
        /// <param name="max">The maximum value of the range.</param>
        /// <returns>This <see cref="BlobFilterBuilder"/> instance.</returns>
        public BlobFilterBuilder WithWidthFilter(int min, int max)
        {
            _filters.RangeFilters[RangeFilter.Width] = new ValueRange<int>(min, max);
            return this;
        }

        /// <summary>
        /// Adds a <see cref="RangeFilter.Height"/> filter.
        /// </summary>
        /// <param name="min">The minimum value of the range.</param>
        /// <param name="max">The maximum value of the range.</param>
        /// <returns>This <see cref="BlobFilterBuilder"/> instance.</returns>
        public BlobFilterBuilder WithHeightFilter(int min, int max)
        {
            _filters.RangeFilters[RangeFilter.Height] = new ValueRange<int>(min, max);
            return this;
        }

        /// <summary>
        /// Builds a new <see cref="BlobFilter"/> instance.
        /// </summary>
        /// <returns>The new <see cref="BlobFilter"/> instance.</returns>
        public BlobFilter Build()
        {
            // Returns the same instance each time, not a copy, so later With calls also change
            // filters already built.
            return _filters;
        }
    }
}
