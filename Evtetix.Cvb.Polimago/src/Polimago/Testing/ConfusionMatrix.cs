using System;
using System.Collections.Generic;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Polimago.Properties;
using System.Collections.ObjectModel;

namespace Evtetix.Cvb.Polimago.Testing
{
    /// <summary>
    /// Represents a confusion matrix based on the results of a classification test.
    /// </summary>
    public class ConfusionMatrix
    {
        /// <summary>
        /// Encapsulates all available information about an individual image classification.
        /// </summary>
        public struct PredictionResult
        {
            /// <summary>
            /// Gets the zero-based index of the corresponding example in the classification test result.
            /// </summary>
            public int ExampleIndex { get; private set; }

            /// <summary>
            /// Gets the confidence in the predicted class.
            /// </summary>
            public double Confidence { get; private set; }

            /// <summary>
            /// Gets the discriminant (distribution) of the confidence over all classes.
            /// </summary>
            public ReadOnlyCollection<double> ConfidenceDistribution { get; private set; }

            /// <summary>
            /// Copies the confidence for one example and wraps its distribution array read-only;
            /// the index must lie below the result's NumExamples.
            /// </summary>
            internal PredictionResult(ClassificationTestResult res, int exampleIndex)
                : this()
            {
                ExampleIndex = exampleIndex;
                Confidence = res.ExampleConfidences[exampleIndex];
                ConfidenceDistribution =
                    Array.AsReadOnly(res.ExampleConfidenceDistributions[exampleIndex]);
            }
        }

        /// <summary>
        /// Thresholds outside 0 to 1.5 are refused by the ConfidenceThreshold setter, so the range
        /// bounds what callers may set.
        /// </summary>
        private static readonly ValueRange<double> ThresholdRange = new ValueRange<double>(0, 1.5);
        /// <summary>
        /// At this value UpdateVisibleMatrix takes a shortcut and rejects nothing, so every
        /// prediction stays visible.
        /// </summary>
        private const double ThresholdDefault = 0;
        /// <summary>
        /// Holds every prediction, indexed [true class, predicted class], whatever the threshold;
        /// the unfiltered totals read from it.
        /// </summary>
        private List<PredictionResult>[,] _indexArray;
        /// <summary>
        /// Holds the same layout as _indexArray, minus predictions below the threshold; the indexer
        /// and the correct and error counts read from here.
        /// </summary>
        private List<PredictionResult>[,] _visibleArray;
        /// <summary>
        /// Holds one list per true class of predictions below the threshold; it is refilled on
        /// every threshold change.
        /// </summary>
        private List<PredictionResult>[] _rejects;
        private double _confidenceThreshold;

        /// <summary>
        /// Creates a new instance of a <see cref="ConfusionMatrix"/> from
        /// the results of a classification test.
        /// </summary>
        /// <param name="res">the classification test result</param>
        public ConfusionMatrix(ClassificationTestResult res)
        {
            // The raw matrix must exist before the visible one, because UpdateVisibleMatrix
            // derives the visible matrix from it.
            BuildConfusionMatrix(res);
            // With the threshold still at its default, this only produces the unfiltered view.
            UpdateVisibleMatrix();
        }

        private void BuildConfusionMatrix(ClassificationTestResult res)
        {
            // One reject list per class, created up front so that Rejects(i) never returns null,
            // even with no rejects.
            _rejects = new List<PredictionResult>[res.NumClasses];
            for (int i = 0; i < res.NumClasses; i++)
            {
                _rejects[i] = new List<PredictionResult>();
            }

            // The matrix is square, NumClasses by NumClasses; NumClasses later reads back its
            // first dimension.
            _indexArray = new List<PredictionResult>[res.NumClasses, res.NumClasses];
            for (int t = 0; t < res.NumClasses; t++)
            {
                for (int p = 0; p < res.NumClasses; p++)
                {
                    // Every cell gets a list, so empty cells count as zero instead of null.
                    _indexArray[p, t] = new List<PredictionResult>();
                }
            }

            for (int ex = 0; ex < res.NumExamples; ex++)
            {
                int trueclass = res.TrueClassIndices[ex];
                int predclass = res.PredictedClassIndices[ex];
                // The cell is chosen by the example's true class first and predicted class second;
                // class indices outside 0..NumClasses-1 throw IndexOutOfRangeException.
                _indexArray[trueclass, predclass].Add(new PredictionResult(res, ex));
            }
        }

        private void UpdateVisibleMatrix()
        {
            // Clear the rejects first, because they are rebuilt from scratch below; otherwise they
            // would pile up over repeated threshold changes.
            foreach (var list in _rejects)
                list.Clear();

            // The shortcut applies only to an exact match with the default; any other value,
            // however small, goes through the filtering loop.
            if (ConfidenceThreshold == ThresholdDefault)
            {
                // Clone is shallow: the visible array shares the same List objects as _indexArray,
                // so any change to a visible list also changes the raw matrix.
                _visibleArray = (List<PredictionResult>[,])_indexArray.Clone();
                return;
            }

            // A threshold other than the default gets fresh lists, so filtering never removes
            // entries from _indexArray.
            _visibleArray = new List<PredictionResult>[_indexArray.GetLength(0), _indexArray.GetLength(1)];
            for (int i = 0; i < _visibleArray.GetLength(0); i++)
            {
                for (int j = 0; j < _visibleArray.GetLength(1); j++)
                {
                    _visibleArray[i, j] = new List<PredictionResult>();
                    foreach (var p in _indexArray[i, j])
                    {
                        // A confidence equal to the threshold stays visible; only a strictly lower
                        // confidence is rejected. For example, at 0.5 a prediction with 0.5 is
                        // kept and one with 0.49 is rejected.
                        if (p.Confidence >= ConfidenceThreshold)
                            _visibleArray[i, j].Add(p);
                        else
                            _rejects[i].Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of samples/examples that are actually of a certain class.
        /// </summary>
        /// <param name="classIndex">the index of the class</param>
        /// <returns>the number of examples that are actually of class 'classIndex'</returns>
        /// <remarks>
        /// This method does not respect <see cref="ConfidenceThreshold"/>.
        /// </remarks>
        public int TotalSamples(int classIndex)
        {
            // Sums the row of the unfiltered matrix, so rejected predictions are still counted
            // here.
            int total = 0;
            for (int i = 0; i < NumClasses; i++)
                total += _indexArray[classIndex, i].Count;
            return total;
        }

        /// <summary>
        /// Gets the total number of samples.
        /// </summary>
        /// <returns>the total number of samples</returns>
        /// <remarks>
        /// This method does not respect <see cref="ConfidenceThreshold"/>.
        /// </remarks>
        public int TotalSamples()
        {
            // This equals NumExamples of the source result, because every example was placed in
            // exactly one cell.
            int sum = 0;
            for (int i = 0; i < NumClasses; i++)
                sum += TotalSamples(i);
            return sum;
        }

        /// <summary>
        /// Gets the number of properly classified examples of a certain class.
        /// </summary>
        /// <param name="classIndex">the class index</param>
        /// <returns>the number of properly classified samples of class 'classIndex'</returns>
        public int TotalCorrect(int classIndex)
        {
            // Reads through the indexer, so predictions below the threshold are not counted as
            // correct.
            return this[classIndex, classIndex].Count;
        }

        /// <summary>
        /// Gets the total number of properly classified samples.
        /// </summary>
        /// <returns>the total number of properly classified samples</returns>
        public int TotalCorrect()
        {
            // The sum of TotalCorrect, TotalErrors and TotalRejects equals TotalSamples(), since
            // each example is either visible in one cell or rejected.
            int sum = 0;
            for (int i = 0; i < NumClasses; i++)
                sum += TotalCorrect(i);
            return sum;
        }

        /// <summary>
        /// Gets the number of falsely classified examples of a certain class.
        /// </summary>
        /// <param name="classIndex">the index of the class</param>
        /// <returns>the number of falsely classified samples of class 'classIndex'</returns>
        public int TotalErrors(int classIndex)
        {
            // Only off-diagonal cells of the visible row count; rejected predictions are in
            // neither the errors nor the correct count.
            int sum = 0;
            for (int i = 0; i < NumClasses; i++)
                if (i != classIndex)
                    sum += this[classIndex, i].Count;
            return sum;
        }

        /// <summary>
        /// Gets the total number of falsely classified samples.
        /// </summary>
        /// <returns>the total number of falsely classified samples</returns>
        public int TotalErrors()
        {
            int sum = 0;
            for (int i = 0; i < NumClasses; i++)
                sum += TotalErrors(i);
            return sum;
        }

        /// <summary>
        /// Gets the total number of samples whose confidence was below <see cref="ConfidenceThreshold"/>.
        /// </summary>
        /// <returns>the total number of samples that were rejected</returns>
        public int TotalRejects()
        {
            // Counts only what the last UpdateVisibleMatrix put here; at the default threshold
            // this is zero.
            int sum = 0;
            foreach (var list in _rejects)
                sum += list.Count;
            return sum;
        }

        /// <summary>
        /// Gets the rejects of a certain class.
        /// </summary>
        /// <param name="classIndex">index of the class</param>
        /// <returns>a collection of all <see cref="PredictionResult"/>s of class 'classIndex' that were considered unsure</returns>
        public ReadOnlyCollection<PredictionResult> Rejects(int classIndex)
        {
            return _rejects[classIndex].AsReadOnly();
        }

        /// <summary>
        /// Gets the number of classes.
        /// </summary>
        /// <value>the number of classes</value>
        public int NumClasses
        {
            // Rows and columns are equal, so either dimension would give the class count.
            get { return _indexArray.GetLength(0); }
        }

        /// <summary>
        /// Gets a list of all samples of class 'trueClass' that 
        /// have been classified as class 'predictedClass'.
        /// </summary>
        /// <param name="trueClass">the true class, i.e. all examples must have this true class</param>
        /// <param name="predictedClass">the predicted class, i.e. all examples must have been classified
        /// as this class</param>
        /// <value>a list of examples with true class index 'trueClass' that were predicted as class 'predictedClass'</value>
        public ReadOnlyCollection<PredictionResult> this[int trueClass, int predictedClass]
        {
            get { return _visibleArray[trueClass, predictedClass].AsReadOnly(); }
        }

        /// <summary>
        /// Gets/sets the classification certainty threshold. All examples that have a 
        /// certainty below this threshold are considered unsure and will not become visible.
        /// </summary>
        /// <returns>the current threshold, all currently visible predctions have confidences higher 
        /// than or equal to this value</returns>
        /// <exception cref="ArgumentOutOfRangeException">if the threshold was invalid, note that 
        /// the assigned value must be between 0 and 1.5</exception>
        public double ConfidenceThreshold
        {
            get { return _confidenceThreshold; }
            set
            {
                // Both bounds are inclusive: 0 and 1.5 are accepted.
                if (value < ThresholdRange.Min || value > ThresholdRange.Max)
                    throw new ArgumentOutOfRangeException(string.Format(
                            Messages.ValueOutOfRange, ThresholdRange.Min, value, ThresholdRange.Max));

                // The value is stored before the rebuild, because UpdateVisibleMatrix reads it
                // back through the property.
                _confidenceThreshold = value;
                // Each assignment rebuilds every cell, even if the value did not change.
                UpdateVisibleMatrix();
            }
        }

    }

}
