using System;
using System.Linq;
using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Polimago.Training;

namespace Evtetix.Cvb.Polimago.Testing
{
    /// <summary>
    /// Represents a factory for generating test results.
    /// </summary>
    /// <remarks>
    /// All test result factories expose the interpolation, lambda, and preprocessing 
    /// parameters used to generate the predictors to be tested.
    /// </remarks>
    public class HoldoutTestResultFactory : TestResultFactory
    {
        #region Private and Internal Classes and Fields

        /// <summary>
        /// These defaults go to the native test until the properties change them; they mirror the
        /// property documentation.
        /// </summary>
        internal InterpolationType _interpolation = InterpolationType.Linear;
        internal string _preproCode = string.Empty;
        internal double _lambda = PredictorFactoryBase.LambdaDefault;
        internal int _featureResolution = PredictorFactoryBase.FeatureResolutionDefault;

        /// <summary>
        /// The shared path for all holdout overloads; only the native test function and the usage
        /// value differ.
        /// </summary>
        private IntPtr RunTest(int holdoutSize, int usage, IntPtr database, TestFunction testFn)
        {
            IntPtr hResult = IntPtr.Zero;

            // Every field is read at call time, so property changes made after construction affect
            // the next test.
            int retVal =
                // PM_EXTERN int PM_API
                testFn(
                    // const void* pSampleData,
                    database,
                    // CVBProgressData* pProgressData,
                    _progressDataPtr,

                    // int HoldoutSize,	// Percentual HoldoutSize to be used for test.
                    holdoutSize,
                    // int Usage, // Usage flags for use in classifier training.
                    usage,
                    // const char* pszPreProcessingCode, // preprocessing code
                    _preproCode,
                    // int featureResolution, // feature resolution
                    _featureResolution,
                    // double lambda, // regularization parameter
                    _lambda,
                    // int Interpolate, // Use local linear interpolation?
                    _interpolation == InterpolationType.Linear,
                    // void** ppResult
                    out hResult
                    );

            // Only negative return codes count as failure; zero and positive values pass and
            // return the handle.
            if (retVal < 0)
                throw new PolimagoFactoryException(retVal);

            // The result handle is passed on to a result object wrapping it; this method does not
            // free it.
            return hResult;
        }

        /// <summary>
        /// The parameter order has to match the native test functions exactly, since the delegate
        /// is bound to them by signature.
        /// </summary>
        private delegate int TestFunction(
                    /*const*/ IntPtr database,
                    /*CVBProgressData**/ IntPtr progress,
                    int holdoutSize, int usage,
                    string preproCode, int featureRes, double lambda, bool interpolate,
                    out /*void**/IntPtr result
                );

        #endregion

        /// <summary>
        /// Performs a balanced holdout test with respect to the given <c>SampleClassificationImageList</c>.
        /// </summary>
        /// <param name="holdoutSize">the size of the holdout set; must be between 1 and 47 percent</param>
        /// <param name="usage">the classification type</param>
        /// <param name="database">the test data</param>
        /// <returns>the classification test result</returns>
        /// <exception cref="ArgumentOutOfRangeException">if parameter 'holdoutSize' was out 
        /// of the valid range of 1 up to 47 percent</exception>
        public ClassificationTestResult RunTest(int holdoutSize, ClassificationType usage,
                Evtetix.Cvb.SampleDatabase.SampleClassificationImageList database)
        {
            // The holdout size is passed unchanged; the 1 to 47 percent range is not checked here,
            // so any error comes back as the native return code.
            return new ClassificationTestResult(
                RunTest(holdoutSize, (int)usage.ToClassifierUsageType(),
                     database.Handle, PolimagoLib.PMLeaveOutTestOnSil));
        }

        /// <summary>
        /// Performs a balanced holdout test with respect to the given <c>SampleRegressionImageList</c>.
        /// </summary>
        /// <param name="holdoutSize">the size of the holdout set; must be between 1 and 47 percent</param>
        /// <param name="database">the test data</param>
        /// <returns>the regression test result</returns>
        /// <exception cref="ArgumentOutOfRangeException">if parameter 'holdoutSize' was out 
        /// of the valid range of 1 up to 47 percent</exception>
        public RegressionTestResult RunTest(int holdoutSize,
                Evtetix.Cvb.SampleDatabase.SampleRegressionImageList database)
        {
            // The regression overload passes a fixed usage constant instead of a
            // ClassificationType, but uses the same native entry point as the classification image
            // list.
            return new RegressionTestResult(
                RunTest(holdoutSize,
                        (int)ClassifierUsageType.Regression,
                        database.Handle, PolimagoLib.PMLeaveOutTestOnSil));
        }

        /// <summary>
        /// Performs a balanced holdout test with respect to the given <c>TrainingSet</c>.
        /// </summary>
        /// <param name="holdoutSize">the size of the holdout set; must be between 1 and 47 percent</param>
        /// <param name="usage">the classification type</param>
        /// <param name="database">the test data</param>
        /// <returns>the classification test result</returns>
        /// <exception cref="ArgumentOutOfRangeException">if parameter 'holdoutSize' was out 
        /// of the valid range of 1 up to 47 percent</exception>
        public ClassificationTestResult RunTest(int holdoutSize, ClassificationType usage, Evtetix.Cvb.Minos.TrainingSet database)
        {
            // A TrainingSet needs the Mts variant of the native test; the image-list overloads use
            // the Sil variant.
            return new ClassificationTestResult(
                RunTest(holdoutSize, (int)usage.ToClassifierUsageType(),
                        database.Handle, PolimagoLib.PMLeaveOutTestOnMts));
        }


        #region Properties

        /// <summary>
        /// Gets/sets the global interpolation setting for this instance.
        /// </summary>
        /// <remarks>
        /// Interpolation settings will be applied to ALL predictors generated from this factory.
        /// This includes training. Therefore, the value of this property is normally determined
        /// ONCE at application startup and then fixed. See <see cref="InterpolationType"/>
        /// for more information.
        /// </remarks>
        /// <value>the global interpolation and thus prediction setting; default is <c>InterpolationType.Linear</c></value>
        public InterpolationType Interpolation
        {
            get { return _interpolation; }
            set { _interpolation = value; }
        }

        /// <summary>
        /// Gets/sets the regularization factor.
        /// </summary>
        /// <value>the regularization factor</value>
        public double Lambda
        {
            get { return _lambda; }
            set
            {
                // Both bounds of the shared predictor range are inclusive.
                if (value < PredictorFactoryBase.LambdaRange.Min || value > PredictorFactoryBase.LambdaRange.Max)
                    throw new ArgumentOutOfRangeException(string.Format(
                            Messages.ValueOutOfRange, PredictorFactoryBase.LambdaRange.Min, value, PredictorFactoryBase.LambdaRange.Max));
                _lambda = value;
            }
        }

        /// <summary>
        /// Gets/sets the preprocessing setting of this predictor factory.
        /// </summary>
        /// <remarks>
        /// See <see href="polimago://classpm_predictor_factory.html#pm_predictor_fact_2template_01_tclass_01/frame_9_2/frame_9_2_3_2">
        /// the preprocessing manual entry polimago.chm</see> for a detailed description.
        /// </remarks>
        /// <value>the preprocessing setting; string must not be longer than 15 characters</value>
        /// <exception cref="ArgumentOutOfRangeException">if the supplied preprocessing code was
        /// found to be invalid</exception>
        public string Preprocessing
        {
            get { return _preproCode; }
            set
            {
                // A null value is stored as an empty string, so the native call never gets null.
                if (value == null) value = string.Empty;
                else
                {
                    // The length is checked before lower-casing, so the 15-character limit applies
                    // to the input as given.
                    if (value.Length > PredictorFactoryBase.PreprocessingMaxLength)
                        throw new ArgumentOutOfRangeException(string.Format(
                                Messages.InvalidPreprocessingCode, value, "codes must not be longer than 15 characters"));

                    // only these characters are allowed
                    value = value.ToLower();
                    // Every character must be one of 'p', 'a', 's' or '+'; an empty string passes
                    // the check.
                    for (int i = 0; i < value.Length; i++)
                        if (!PredictorFactoryBase.PreprocessingValidCharacters.Contains(value[i]))
                            throw new ArgumentOutOfRangeException(string.Format(
                                    Messages.InvalidPreprocessingCode, value, "it contains invalid characters"));
                }
                _preproCode = value;
            }
        }

        /// <summary>
        /// Gets/sets the feature resolution, which must be between zero and two.
        /// </summary>
        /// <value>the feature resolution to be used for training</value>
        /// <exception cref="ArgumentOutOfRangeException">if an attempt is made to assign a 
        /// value that is not in the range of 0 to 2</exception>
        public int FeatureResolution
        {
            get { return _featureResolution; }
            set
            {
                // Both bounds are inclusive, using the same range as the predictor factories.
                if (value < PredictorFactoryBase.FeatureResolutionRange.Min ||
                        value > PredictorFactoryBase.FeatureResolutionRange.Max)
                    throw new ArgumentOutOfRangeException(string.Format(
                            Messages.ValueOutOfRange, PredictorFactoryBase.FeatureResolutionRange.Min, value,
                            PredictorFactoryBase.FeatureResolutionRange.Max));
                _featureResolution = value;
            }
        }

        #endregion
    }
}
