using System;
using System.Collections.Generic;
using System.IO;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Polimago.Training;
using System.Collections.ObjectModel;

namespace Evtetix.Cvb.Polimago.Testing
{
    /// <summary>
    /// Represents an abstract base class for all 
    /// types that encapsulate the results of a predictor test.
    /// Inherited classes are <see cref="RegressionTestResult"/> and <see cref="ClassificationTestResult"/>.
    /// </summary>
    /// <remarks>
    /// This class exposes the parameters used to build the predictor and meta-attributes, such as
    /// the total mean square error. It does not expose the prediction results. These are accessed
    /// via subclasses of this class.
    /// </remarks>
    public abstract class TestResultBase : PolimagoFactoryCreatedObject
    {
        /// <summary>
        /// The per-example errors are copied once in the constructor; the other statistics are read
        /// from native code each time.
        /// </summary>
        private readonly ReadOnlyCollection<double> _exampleMeanSquareErrors;

        internal TestResultBase(IntPtr handle)
            : base(handle)
        {
            // The return code is ignored, so _trainingParameters holds whatever the native call
            // wrote out.
            PolimagoLib.
                    // PM_EXTERN int PM_API
                    PMGetTestResultTrainParams(
                    // :IN: void* pThis,
                    Handle,

                    // CVBPolimagoTrainParams* pTrainParams
                    out _trainingParameters
                    );

            double[] mse = new double[NumExamples];
            for (int i = 0; i < NumExamples; i++)
            {
                // The native side returns -1 for an index outside its range; the loop stays within
                // NumExamples.
                mse[i] =
                    // PM_EXTERN double PM_API
                    PolimagoLib.PMGetTestResultExampleMeanSquareError(
                        // :IN: void* pThis,
                        Handle,

                        // int nIndex,		// Index of sample for which mean square error of example shall be returned
                        i
                        // returns:	Mean square error of example with index nIndex (-1 if index not in range)
                        );
            }
            _exampleMeanSquareErrors = Array.AsReadOnly(mse);

        }

        #region ctors and methods

        internal static IntPtr Load(string fileName, string objectName)
        {
            // Environment variables such as %TEMP% are expanded before the path reaches native
            // code or FileInfo.
            fileName = Environment.ExpandEnvironmentVariables(fileName);
            IntPtr handle = IntPtr.Zero;
            // The wide-character open is tried with the ANSI one as an alternative, depending on
            // StringUtilities.
            StringUtilities.UnmanagedStringCall(
                () => PolimagoLib.PMOpenTestResultW(fileName, out handle),
                () => PolimagoLib.PMOpenTestResult(fileName, out handle));

            // A zero handle is the only failure signal; the code then works out whether the file
            // is missing or unreadable.
            if (handle == IntPtr.Zero)
            {
                FileLoadException ex;
                try
                {
                    var fi = new FileInfo(fileName);
                    // A file that does not exist raises FileNotFoundException; an existing file
                    // that fails to load raises FileLoadException.
                    if (!fi.Exists)
                        throw new FileNotFoundException(string.Format(Messages.FileNotFound, objectName, fileName), fileName);

                    ex = new FileLoadException(string.Format(Messages.LoadFailure, objectName, fileName), fileName);
                }
                catch (Exception) { throw; }

                throw ex;
            }
            return handle;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of test examples in the image that was stored for this test result.
        /// </summary>
        public int NumExamples
        {
            get
            {
                return PolimagoLib.
                        // PM_EXTERN int PM_CALL
                        PMGetTestResultNumExamples(
                        // :IN: void* pThis,
                        Handle
                        );
            }
        }

        /// <summary>
        /// Gets the total mean square error of all examples.
        /// </summary>
        /// <value>the total mean square error</value>
        public double TotalMeanSquareError
        {
            get
            {
                return PolimagoLib.
                        // PM_EXTERN double PM_CALL
                        PMGetTestResultTotalMeanSquareError(
                        // :IN: void* pThis,
                        Handle
                        );
            }
        }

        /// <summary>
        /// Gets the mean square error of a given example.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Zero indicates a mapping of the example point to exactly the correct target value,
        /// or a plane projection of the example exactly through one or the other barycentric coordinate. 
        /// Only the mapping is allowed to produce values above 1.0. (Note: Covers only the barycentric part 
        /// of the feature vectors. Does not include bias regions etc.)
        /// </para>
        /// </remarks>
        /// <value>the mean square error (MSE) that was reached for this example</value>
        public ReadOnlyCollection<double> ExampleMeanSquareError
        {
            get { return _exampleMeanSquareErrors; }
        }

        /// <summary>
        /// Gets the feature resolution with which the tested predictor was built.
        /// </summary>
        /// <value>the feature resolution that was used to build the predictor</value>
        public int FeatureResolution
        {
            get { return _trainingParameters.FeatureMap.FeatureResolution; }
        }

        /// <summary>
        /// Examines a given file and tries to load it as a classification or regression
        /// test result.
        /// </summary>
        /// <param name="filename">a file holding some type of test result</param>
        /// <returns>the test result, either a classification or a regression</returns>
        public static TestResultBase FromFile(string filename)
        {
            ClassificationTestResult ctr = null;
            RegressionTestResult rtr = null;

            Exception ex = null;
            // Both loaders are tried, even after the first one succeeds, and each failure
            // overwrites ex.
            try { ctr = new ClassificationTestResult(filename); }
            catch (Exception e) { ex = e; }

            try { rtr = new RegressionTestResult(filename); }
            catch (Exception e) { ex = e; }

            // When both fail, the regression loader's exception is the one rethrown.
            if (ctr == null && rtr == null)
                throw ex;

            // Classification wins if both loaders somehow succeed.
            if (ctr != null)
                return ctr;

            if (rtr != null)
                return rtr;
            
            return null;
        }
        #endregion

    }

}
