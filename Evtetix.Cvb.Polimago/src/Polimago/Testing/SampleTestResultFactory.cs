using System;
using Evtetix.Cvb.Polimago.Training;

namespace Evtetix.Cvb.Polimago.Testing
{
    /// <summary>
    /// <para>
    /// Represents a factory object for creating test result objects.
    /// </para>
    /// <para>
    /// For performance reasons, Polimago sample test results are exclusively
    /// computed on native memory that is never directly presented to .NET. Therefore, the types of the available
    /// test methods are strictly defined by the class. You cannot register your own test algorithms.
    /// </para>
    /// </summary>
    /// <remarks>
    /// <para>Sample tests are faster than leave-out (holdout) tests as they do not involve any training.
    /// However, the predictor will perform better in classification tests if it has actually seen the data that
    /// it is tested on. Therefore, sample tests are ALWAYS optimistic.</para>
    /// <para>Quite nicely, it is not necessary to decide beforehand what kind of test result will be generated.
    /// That is, exactly the same predictor may be used to generate one (or more) sample tests 
    /// (which may be optimistic, with training and testing set being equal) or to generate one or more 
    /// holdout tests (which will consist of completely separated or overlapping training and test data).
    /// The quality of the holdout tests will depend on the quality of the training set, of course.</para>
    /// <para>Predictor factories (and test result factories) notify the application 
    /// of the tests' progress by raising the corresponding events. Applications can thus gracefully and interactively
    /// visualize the tests' progress without actually freezing. See <see cref="TestResultFactory.StartProgressReport"/>
    /// for more information.
    /// </para>
    /// </remarks>
    public class SampleTestResultFactory : TestResultFactory
    {
        #region Private and Internal Classes and Fields

        /// <summary>
        /// Sample tests only pass the trained predictor handle; no training parameters are
        /// involved.
        /// </summary>
        private IntPtr RunTest(IntPtr database, IntPtr clf, TestFunction testFn)
        {
            IntPtr hResult = IntPtr.Zero;

            int retVal =
                // PM_EXTERN int PM_API
                testFn(
                    // const void* pSampleData,
                    database,
                    // CVBProgressData* pProgressData,
                    _progressDataPtr,

                    // void* pLDFBuilder
                    clf,
                    // void** ppResult
                    out hResult
                    );

            // Negative codes throw, and otherwise the native handle goes to the result object.
            if (retVal < 0)
                throw new PolimagoFactoryException(retVal);

            return hResult;
        }

        private delegate int TestFunction(
                    /*const*/ IntPtr database,
                    /*CVBProgressData**/ IntPtr progress,
                    /*const*/ IntPtr clf,
                    out /*void**/IntPtr result
                );

        #endregion

        /// <summary>
        /// Performs a sample test with respect to the given <c>SampleClassificationImageList</c>.
        /// </summary>
        /// <param name="clf">the classification predictor to be tested</param>
        /// <param name="database">the test data</param>
        /// <returns>the classification test result</returns>
        public ClassificationTestResult RunTest(ClassificationPredictor clf,
                Evtetix.Cvb.SampleDatabase.SampleClassificationImageList database)
        {
            // Regression and image-list classification share the Sil entry point; the kind of
            // result is decided by the wrapper chosen here.
            return new ClassificationTestResult(
                RunTest(database.Handle, clf.Handle, PolimagoLib.PMSampleTestOnSil));
        }

        /// <summary>
        /// Performs a sample test with respect to the given <c>SampleRegressionImageList</c>.
        /// </summary>
        /// <param name="clf">the regression predictor to be tested</param>
        /// <param name="database">the test data</param>
        /// <returns>the regression test result</returns>
        public RegressionTestResult RunTest(RegressionPredictor clf,
                Evtetix.Cvb.SampleDatabase.SampleRegressionImageList database)
        {
            return new RegressionTestResult(
                RunTest(database.Handle, clf.Handle, PolimagoLib.PMSampleTestOnSil));
        }

        /// <summary>
        /// Performs a sample test with respect to the given <c>TrainingSet</c>.
        /// </summary>
        /// <param name="clf">the classification predictor to be tested</param>
        /// <param name="database">the test data</param>
        /// <returns>the classification test result</returns>
        public ClassificationTestResult RunTest(ClassificationPredictor clf,
                Evtetix.Cvb.Minos.TrainingSet database)
        {
            // TrainingSet data needs the Mts variant.
            return new ClassificationTestResult(
                RunTest(database.Handle, clf.Handle, PolimagoLib.PMSampleTestOnMts));
        }
    }
}
