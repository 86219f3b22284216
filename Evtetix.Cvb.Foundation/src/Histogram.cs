using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using Evtetix.Cvb.Foundation.Properties;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Provides the results of a call to <see cref="HistogramAnalyzer.Create(ImagePlane)"/> and its overloads.
    /// </summary>
    public class Histogram : IList<long>
    {
        /// <summary>
        /// Reads every result for one plane from an analyzer on which LMExecute has already run;
        /// the analyzer must stay undisposed until this constructor returns, after which the
        /// histogram holds no native reference.
        /// </summary>
        internal Histogram(HistogramAnalyzer.Analyzer analyzer, int plane)
        {
            // The native entry count sets the bin count, so Count follows the pixel format rather
            // than a fixed 256.
            var analysisCount = StandardProcessing((out IntPtr x) => LightMeterLib.LMGetDataBufferEntries(analyzer.Handle, plane, out x)).ToInt32();
            _histogram = new long[analysisCount];
            for (int i = 0; i < analysisCount; i++)
            {
                LightMeterLib.LMGetSingleHistogramEntry(analyzer.Handle, plane, (IntPtr)i, out double dblVal);
                // Counts arrive as double and are truncated to long.
                _histogram[i] = (long)dblVal;
            }                
            // NumPixels is the native total, which reflects the sampled density, so it can be less
            // than the area's pixel count.
            NumPixels = (long)StandardProcessing((out double x1) => LightMeterLib.LMGetStatisticTotal(analyzer.Handle, plane, out x1));
            Mean = StandardProcessing((out double x2) => LightMeterLib.LMGetStatisticMean(analyzer.Handle, plane, out x2));
            Mode = StandardProcessing((out double x3) => LightMeterLib.LMGetStatisticMode(analyzer.Handle, plane, out x3));
            Min = StandardProcessing((out double x4) => LightMeterLib.LMGetStatisticMin(analyzer.Handle, plane, out x4));
            Max = StandardProcessing((out double x5) => LightMeterLib.LMGetStatisticMax(analyzer.Handle, plane, out x5));
            Variance = StandardProcessing((out double x6) => LightMeterLib.LMGetStatisticVariance(analyzer.Handle, plane, out x6));
            StandardDeviation = StandardProcessing((out double x7) => LightMeterLib.LMGetStatisticStdDev(analyzer.Handle, plane, out x7));
            // Must run last: it reads NumPixels and the filled bins.
            Median = CalculateMedian();
        }

        /// <summary>
        /// Returns the first bin at which the running count reaches half the total. Example: bins
        /// {2,3,5}, NumPixels 10: sums 2, 5 stop at index 1. An empty histogram returns 0; if
        /// the total is never reached the result is Count.
        /// </summary>
        private int CalculateMedian()
        {
            int index = 0;
            // (NumPixels + 1) / 2 rounds up, so for 11 pixels the target is 6.
            for (long numPixInHalf = 0; index < Count && (numPixInHalf += this[index]) < (NumPixels + 1) / 2; index++) { }
            return index;
        }

        /// <summary>
        /// Gets the number of pixels used to obtain this histogram.
        /// </summary>
        public long NumPixels { get; private set; }

        /// <summary>
        /// Gets the median of this histogram.
        /// </summary>
        public long Median { get; private set; }

        /// <summary>
        /// Gets the mean value of the pixel value distribution.
        /// </summary>
        public double Mean { get; private set; }

        /// <summary>
        /// Gets the mode of this histogram.
        /// </summary>
        public double Mode { get; private set; }

        /// <summary>
        /// Gets the lowest pixel value of the image.
        /// </summary>
        public double Min { get; private set; }

        /// <summary>
        /// Gets the highest pixel value of the image.
        /// </summary>
        public double Max { get; private set; }

        /// <summary>
        /// Gets the variance of the pixel values.
        /// </summary>
        public double Variance { get; private set; }

        /// <summary>
        /// Gets the standard deviation of the pixel values.
        /// </summary>
        public double StandardDeviation { get; private set; }

        #region IList<long> related members
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private readonly long[] _histogram;

        /// <summary>
        /// Gets the number of elements in the <see cref="Histogram"/>. 
        /// </summary>
        public int Count { get { return _histogram.Length; } }

        /// <summary>
        /// Gets the histogram value of the pixel value <paramref name="i"/>.
        /// </summary>
        /// <param name="i">A pixel value between 0 and 255 (for 8-bit images).</param>
        /// <returns>The number of pixels having the value <paramref name="i"/> in the analyzed region.</returns>
        public long this[int i] { get { return _histogram[i]; } }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Histogram"/> is read-only.
        /// </summary>
        public bool IsReadOnly { get { return true; } }

        /// <summary>
        /// The explicit IList indexer exists only to satisfy the interface; writing always throws
        /// because the data is a snapshot of one analysis.
        /// </summary>
        long IList<long>.this[int index]
        {
            get
            {
                return _histogram[index];
            }
            set
            {
                throw new InvalidOperationException(Messages.CollectionReadOnly);
            }
        }

        /// <summary>
        /// Determines the index of the first occurence of the specified element.
        /// </summary>
        /// <param name="count">The number of pixels to locate in this histogram.</param>
        /// <returns>The zero-based index of the first occurrence of a pixel count of <paramref name="count"/> within the histogram.</returns>
        public int IndexOf(long count)
        {
            // Searches pixel counts, not pixel values; the result is the first bin holding that
            // count, or -1.
            return Array.IndexOf(_histogram, count);
        }

        /// <summary>
        /// This member is not supported by a <see cref="Histogram"/> object.
        /// </summary>
        /// <param name="index">Ignored.</param>
        /// <param name="count">Ignored.</param>
        /// <exception cref="InvalidOperationException">The <see cref="Histogram"/> object is read-only.</exception>
        public void Insert(int index, long count)
        {
            throw new InvalidOperationException(Messages.CollectionReadOnly);
        }

        /// <summary>
        /// This member is not supported by a <see cref="Histogram"/> object.
        /// </summary>
        /// <param name="index">Ignored.</param>
        /// <exception cref="InvalidOperationException">The <see cref="Histogram"/> object is read-only.</exception>
        public void RemoveAt(int index)
        {
            throw new InvalidOperationException(Messages.CollectionReadOnly);
        }

        /// <summary>
        /// This member is not supported by a <see cref="Histogram"/> object.
        /// </summary>
        /// <param name="count">Ignored.</param>
        /// <exception cref="InvalidOperationException">The <see cref="Histogram"/> object is read-only.</exception>
        public void Add(long count)
        {
            throw new InvalidOperationException(Messages.CollectionReadOnly);
        }

        /// <summary>
        /// This member is not supported by a <see cref="Histogram"/> object.
        /// </summary>
        /// <exception cref="InvalidOperationException">The <see cref="Histogram"/> object is read-only.</exception>
        public void Clear()
        {
            throw new InvalidOperationException(Messages.CollectionReadOnly);
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="Histogram"/>.
        /// </summary>
        /// <param name="count">The number of pixels to check.</param>
        /// <returns>True if item count is found in the <see cref="Histogram"/>; otherwise, false.</returns>
        public bool Contains(long count)
        {
            return IndexOf(count) >= 0;
        }

        /// <summary>
        /// Copies the entire <see cref="Histogram"/> to a compatible one-dimensional array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from <see cref="Histogram"/>.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(long[] array, int arrayIndex)
        {
            // Throws through Array.CopyTo when array is null or too short from arrayIndex on.
            _histogram.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// This member is not supported by a <see cref="Histogram"/> object.
        /// </summary>
        /// <param name="count">Ignored.</param>
        /// <returns><see langword="false"/>, always.</returns>
        /// <exception cref="InvalidOperationException">The <see cref="Histogram"/> object is read-only.</exception>
        public bool Remove(long count)
        {
            throw new InvalidOperationException(Messages.CollectionReadOnly);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the histogram values.
        /// </summary>
        /// <returns>An enumerator for the <see cref="Histogram"/>.</returns>
        public IEnumerator<long> GetEnumerator()
        {
            return ((IEnumerable<long>)_histogram).GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _histogram.GetEnumerator();
        }
        #endregion
    }
}
