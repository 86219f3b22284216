using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Polimago.Properties;
using System.Collections.ObjectModel;

namespace Evtetix.Cvb.Polimago.Testing
{
    /// <summary>
    /// Encapsulates the results of a regression predictor test.
    /// </summary>
    public class RegressionTestResult : TestResultBase
    {
        /// <summary>
        /// This name is passed to the load error messages.
        /// </summary>
        private const string ThisObjectName = "Polimago Regression Test Result";

        private ReadOnlyCollection<double[]> _targetValues;
        private ReadOnlyCollection<double[]> _predictionResults;

        /// <summary>
        /// Both tables are copied out of native memory once here, so the properties never call into
        /// native code again.
        /// </summary>
        private void Init()
        {
            // Each example gets an array of RegressionDimension values; NumExamples and
            // RegressionDimension are native calls, repeated at every loop check.
            double[][] res = new double[NumExamples][];
            for (int i = 0; i < NumExamples; i++)
            {
                res[i] = new double[RegressionDimension];
                for (int d = 0; d < RegressionDimension; d++)
                {
                    res[i][d] =
                        // PM_EXTERN PM_API double
                        PolimagoLib.PMGetTestResultTargetValue(
                            // :IN: void* pThis,
                            Handle,
                            // int Sample,		// Index of sample for which values shall be returned
                            i,
                            // int Output		// Index of regression output
                            d);
                }
            }
            // The outer collection is read-only, but the inner double arrays can still be written
            // by callers.
            _targetValues = Array.AsReadOnly(res);

            // The same shape is built for the predictions, so TargetValues[i][d] and
            // PredictedValues[i][d] refer to the same sample and output.
            res = new double[NumExamples][];
            for (int i = 0; i < NumExamples; i++)
            {
                res[i] = new double[RegressionDimension];
                for (int d = 0; d < RegressionDimension; d++)
                {
                    res[i][d] =
                        // PM_EXTERN PM_API double
                        PolimagoLib.PMGetTestResultNumericalPrediction(
                            // :IN: void* pThis,
                            Handle,
                            // int Sample,		// Index of sample for which values shall be returned
                            i,
                            // int Output		// Index of regression output
                            d
                            );
                }
            }
            _predictionResults = Array.AsReadOnly(res);
        }

        #region ctors and methods

        /// <summary>
        /// Initializes a new instance of the <see cref="RegressionTestResult"/> class from a file stored on disk.
        /// </summary>
        /// <param name="fileName">the name of the file</param>
        /// <exception cref="ArgumentException">if the given filename contains illegal characters, or the given file does not appear to be a valid file</exception>
        /// <exception cref="ArgumentNullException">if parameter 'filename' is set to <c>null</c></exception>
        /// <exception cref="FileNotFoundException">if the file was not found or the file loading failed because
        /// the data could not be read from the file or the file is not accessible</exception>
        /// <exception cref="InvalidCastException">if the file could be loaded, but was a classification test result object rather than a regression test result object</exception>
        public RegressionTestResult(string fileName)
            : base(Load(fileName, ThisObjectName))
        {
            // A result with a nonzero class count is treated as a classification result and
            // refused, so FromFile can tell the two kinds apart.
            if (PolimagoLib.PMGetTestResultNumClasses(Handle) != 0)
                throw new InvalidCastException(string.Format(Messages.LoadFailure, ObjectName, fileName));
            // Init runs only after the type check passes, so classification files never reach the
            // regression readers.
            Init();
        }

        internal RegressionTestResult(IntPtr handle) : base(handle) { Init(); }

        #endregion

        internal override PolimagoFactoryCreatedObject.SaveObjectDelegate[] SaveFunctions
        {
            get
            {
                // Two save functions are offered, the wide-character one first; the base class
                // decides which one to use.
                return new PolimagoFactoryCreatedObject.SaveObjectDelegate[] {
					(filename, hObject) => PolimagoLib.PMSaveTestResultW(filename, hObject),
					(filename, hObject) => PolimagoLib.PMSaveTestResult(filename, hObject),
				};
            }
        }

        internal override string ObjectName
        {
            get { return ThisObjectName; }
        }

        /// <summary>
        /// Gets the regression dimension, i.e. the number of real-valued regression 
        /// variables the underlying regression predictor was trained for.
        /// </summary>
        public int RegressionDimension
        {
            // Each read calls into native code; the value is not cached.
            get
            {
                return PolimagoLib.
                        // PM_EXTERN PM_API int PM_CALL
                        PMGetTestResultOutputDimension(
                        // :IN: void* pThis,
                        Handle
                        );
            }
        }

        #region Properties

        /// <summary>
        /// Gets the target for a given image.
        /// </summary>
        public ReadOnlyCollection<double[]> TargetValues
        {
            get { return _targetValues; }
        }

        /// <summary>
        /// Gets the predicted value for a given image.
        /// </summary>
        public ReadOnlyCollection<double[]> PredictedValues
        {
            get { return _predictionResults; }
        }

        #endregion
    }
}
