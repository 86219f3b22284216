using System;
using System.Collections.Generic;
using System.Linq;
using Evtetix.Cvb.Foundation.Properties;

namespace Evtetix.Cvb.Foundation
{
    public static class HistogramExtensions
    {
        /// <summary>
        /// Returns gray values of smoothed histogram extrema ordered by smoothed height, highest
        /// first. Results are at least minDiff apart. blurSize must lie in 1..Count.
        /// </summary>
        public static int[] FindPeaks(this IList<int> histogram, int blurSize, int minDiff)
        {
            if (histogram == null)
            {
                throw new ArgumentNullException(nameof(histogram));
            }

            if (blurSize < 1 || blurSize > histogram.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 1, blurSize, histogram.Count));
            }

            if (minDiff < 1)
            {
                throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, nameof(minDiff), "> 0"));
            }

            // Smoothing first suppresses the many tiny sign changes that raw bin noise would
            // produce in the derivative.
            var blurredHistogram = histogram.Filter(MakeBlurFilter(blurSize));
            var derivedHistogram = blurredHistogram.Filter(DerivationFilter);

            return FindZeroCrossings(blurredHistogram, derivedHistogram).FilterByMinDistance(minDiff);
        }

        public static int[] FindPeaks(this IList<long> histogram, int blurSize, int minDiff)
        {
            if (histogram == null)
            {
                throw new ArgumentNullException(nameof(histogram));
            }

            if (blurSize < 1 || blurSize > histogram.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 1, blurSize, histogram.Count));
            }

            if (minDiff < 1)
            {
                throw new ArgumentOutOfRangeException(string.Format(Messages.UnsupportedValue, nameof(minDiff), "> 0"));
            }

            var blurredHistogram = histogram.Filter(MakeBlurFilter(blurSize));
            var derivedHistogram = blurredHistogram.Filter(DerivationFilter);

            return FindZeroCrossings(blurredHistogram, derivedHistogram).FilterByMinDistance(minDiff);
        }

        private static double[] MakeBlurFilter(int blurSize)
        {
            // Box kernel of equal weights summing to 1, so the average level is preserved. For
            // example, blurSize 4 gives {0.25, 0.25, 0.25, 0.25}.
            return Enumerable.Repeat(1.0 / blurSize, blurSize).ToArray();
        }

        private readonly struct PeakData
        {
            public readonly int GrayValue;
            public readonly double Quality;

            public PeakData(int grayValue, double quality)
            {
                GrayValue = grayValue;
                Quality = quality;
            }
        }

        private static IList<PeakData> FindZeroCrossings(double[] blurredHistogram, double[] derivedHistogram)
        {
            // Leading zero-slope bins carry no sign information. If the whole derivative is zero
            // (a flat histogram), there are no peaks at all.
            var start = derivedHistogram.FirstIndexNot(c => c == 0);

            if (start < 0)
            {
                return new PeakData[0];
            }

            var ret = new List<PeakData>();

            // i remembers the index of the last nonzero derivative, so flat runs (derivative 0)
            // are bridged rather than treated as crossings.
            var i = start++;
            var lastDerivativeSign = Math.Sign(derivedHistogram[i]);
            
            for (; start < derivedHistogram.Length; start++)
            {
                var derivativeSign = Math.Sign(derivedHistogram[start]);
                if (derivativeSign != 0)
                {
                    if (derivativeSign != lastDerivativeSign)
                    {
                        // A sign change in the derivative marks a local extremum. The peak is
                        // placed midway between the last nonzero-slope index and this one, so a
                        // flat top spanning 10..14 reports 12.
                        var peakPos = (start + i) / 2;
                        // Quality is the smoothed height at the peak, so later ranking is robust
                        // against single noisy bins.
                        ret.Add(new PeakData(peakPos, blurredHistogram[peakPos]));
                    }

                    lastDerivativeSign = derivativeSign;
                    i = start;
                }
            }

            return ret;
        }

        private static int FirstIndexNot<T>(this IList<T> list, Func<T, bool> fn)
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (!fn(list[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        private static int[] FilterByMinDistance(this IEnumerable<PeakData> zeroCrossings, int minDiff)
        {
            // Candidates are sorted by descending height, so when two lie closer than minDiff, the
            // higher one survives.
            var reliableMinimums = zeroCrossings.OrderByDescending(pos => pos.Quality).Select(pos => pos.GrayValue).ToList();
            // The pairwise pass is O(n²) in the number of crossings. It is greedy: a kept peak
            // suppresses all lower neighbours within minDiff.
            for (int i = 0; i < reliableMinimums.Count - 1; i++)
            {
                for (int k = i + 1; k < reliableMinimums.Count; k++)
                {
                    if (Math.Abs(reliableMinimums[i] - reliableMinimums[k]) < minDiff)
                    {
                        // k is decremented so the element shifted into position k is still
                        // examined. Positions earlier than i are already accepted and are never
                        // removed.
                        reliableMinimums.RemoveAt(k--);
                    }
                }
            }
            return reliableMinimums.ToArray();
        }
        
        /// <summary>
        /// Central difference: result[i] = h[i+1] - h[i-1]. The result is centred because the
        /// bordering pads one bin on each side.
        /// </summary>
        private static readonly double[] DerivationFilter = new[] { -1.0, 0.0, 1.0 };

        /// <summary>
        /// Filters a histogram with a generic one-dimensional array <paramref name="kernel"/>.
        /// </summary>
        /// <param name="histogram">A histogram.</param>
        /// <param name="kernel">An array to filter with.</param>
        /// <returns>An array containing the filtered data of <paramref name="histogram"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// One or more arguments are NULL.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The parameter <paramref name="kernel"/> has a <see cref="Array.Length"/> less than 1 or greater 
        /// than the <paramref name="histogram"/>'s <see cref="ICollection{T}.Count"/>.
        /// </exception>
        public static double[] Filter(this IList<int> histogram, double[] kernel)
        {
            if (histogram == null)
            {
                throw new ArgumentNullException(nameof(histogram));
            }

            if (kernel == null)
            {
                throw new ArgumentNullException(nameof(kernel));
            }

            if (kernel.Length < 1 || kernel.Length > histogram.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 1, "kernel.Length", histogram.Count));
            }

            return ApplyKernel(MakeBorderedHistogram(histogram, kernel.Length, v => v), kernel);
        }

        /// <summary>
        /// Filters a histogram with a generic one-dimensional array <paramref name="kernel"/>.
        /// </summary>
        /// <param name="histogram">A histogram.</param>
        /// <param name="kernel">An array to filter with.</param>
        /// <returns>An array containing the filtered data of <paramref name="histogram"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// One or more arguments are NULL.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The parameter <paramref name="kernel"/> has a <see cref="Array.Length"/> less than 1 or greater 
        /// than the <paramref name="histogram"/>'s <see cref="ICollection{T}.Count"/>.
        /// </exception>
        public static double[] Filter(this IList<long> histogram, double[] kernel)
        {
            if (histogram == null)
            {
                throw new ArgumentNullException(nameof(histogram));
            }

            if (kernel == null)
            {
                throw new ArgumentNullException(nameof(kernel));
            }

            if (kernel.Length < 1 || kernel.Length > histogram.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 1, "kernel.Length", histogram.Count));
            }

            return ApplyKernel(MakeBorderedHistogram(histogram, kernel.Length, v => (double)v), kernel);
        }
        
        /// <summary>
        /// Filters a histogram with a generic one-dimensional array <paramref name="kernel"/>.
        /// </summary>
        /// <param name="histogram">A histogram.</param>
        /// <param name="kernel">An array to filter with.</param>
        /// <returns>An array containing the filtered data of <paramref name="histogram"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// One or more arguments are NULL.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The parameter <paramref name="kernel"/> has a <see cref="Array.Length"/> less than 1 or greater 
        /// than the <paramref name="histogram"/>'s <see cref="ICollection{T}.Count"/>.
        /// </exception>
        public static double[] Filter(this IList<double> histogram, double[] kernel)
        {
            if (histogram == null)
            {
                throw new ArgumentNullException(nameof(histogram));
            }

            if (kernel == null)
            {
                throw new ArgumentNullException(nameof(kernel));
            }

            if (kernel.Length < 1 || kernel.Length > histogram.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format(Messages.ValueOutOfRange, 1, "kernel.Length", histogram.Count));
            }

            return ApplyKernel(MakeBorderedHistogram(histogram, kernel.Length, v => v), kernel);
        }

        private static double[] MakeBorderedHistogram<T>(IList<T> histogram, int kernelSize, Func<T, double> converter)
        {
            // The array is padded to Count + kernelSize - 1, so a sliding kernel yields exactly
            // Count outputs.
            var workingArray = new double[histogram.Count + kernelSize - 1];
            var pos = 0;

            // Edges are extended by repeating the border bins, so a box blur does not pull the
            // ends toward zero. Count must be at least 1, which the callers' kernel length check
            // guarantees.
            var firstValue = histogram[0];
            var lastValue = histogram[histogram.Count - 1];

            // kernelSize/2 copies of the first value go in front, and the remaining
            // (kernelSize-1)/2 copies of the last value go behind. An even kernel therefore pads
            // one more bin before than after. With size 4 that is 2 before and 1 after.
            for (int i = 0, iMax = kernelSize / 2; i < iMax; i++)
            {
                workingArray[pos++] = converter(firstValue);
            }

            for (var i = 0; i < histogram.Count; i++)
            {
                workingArray[pos++] = converter(histogram[i]);
            }

            while (pos < workingArray.Length)
            {
                workingArray[pos] = converter(lastValue);
                pos++;
            }

            return workingArray;
        }

        private static double[] ApplyKernel(double[] borderedHistogram, double[] kernel)
        {
            var resultArray = new double[borderedHistogram.Length - kernel.Length + 1];

            for (var i = 0; i < resultArray.Length; i++)
            {
                var value = 0.0;
                for (var k = 0; k < kernel.Length; k++)
                {
                    // The kernel is not reversed, so this is correlation. For the derivation
                    // filter, this is what makes positive mean rising.
                    value += borderedHistogram[i + k] * kernel[k];
                }

                resultArray[i] = value;
            }

            return resultArray;
        }

        /// <summary>
        /// Calculates the sum of the values within a histogram between the indices <paramref name="lowerLimit"/> and <paramref name="upperLimit"/>.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="lowerLimit">The lower and inclusive index.</param>
        /// <param name="upperLimit">The upper and inclusive index.</param>
        /// <returns>The sum.</returns>
        public static int SumBetween(this IList<int> histogram, int lowerLimit, int upperLimit)
        {
            // The sum is done in long and then cast back to int. A total beyond int range wraps
            // silently in the default unchecked context.
            return (int)SumBetween((from h in histogram select (long)h).ToArray(), lowerLimit, upperLimit);
        }

        /// <summary>
        /// Calculates the sum of the values within a histogram between the indices <paramref name="lowerLimit"/> and <paramref name="upperLimit"/>.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="lowerLimit">The lower and inclusive index.</param>
        /// <param name="upperLimit">The upper and inclusive index.</param>
        /// <returns>The sum.</returns>
        public static long SumBetween(this IList<long> histogram, int lowerLimit, int upperLimit)
        {
            if (lowerLimit < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lowerLimit));
            }

            if (upperLimit >= histogram.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(upperLimit));
            }

            var sum = 0L;

            // Both limits are inclusive. If lowerLimit exceeds upperLimit the loop does not run
            // and the sum is 0.
            for (var i = lowerLimit; i <= upperLimit; i++)
            {
                sum += histogram[i];
            }

            return sum;
        }
    }
}
