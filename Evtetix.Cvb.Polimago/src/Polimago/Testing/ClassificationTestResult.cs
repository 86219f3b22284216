namespace Evtetix.Cvb.Polimago.Testing
{
    using System;
    using System.Collections.ObjectModel;
    using System.Text;
    using Evtetix.Cvb.Runtime.InteropServices;

    /// <summary>
    /// Class containing classifer test results.
    /// </summary>
    public class ClassificationTestResult : TestResultBase
    {
        /// <summary>
        /// These collections are filled once in Init and not refreshed. NumClasses, NumErrors and
        /// ErrorRate query native code on each access.
        /// </summary>
        ReadOnlyCollection<string> _classes;
        ReadOnlyCollection<double> _exampleConfidences;
        ReadOnlyCollection<double[]> _exampleConfidenceDistributions;
        ReadOnlyCollection<int> _trueClassIndices;
        ReadOnlyCollection<int> _predictedClassIndices;

        /// <summary>
        /// The name of this object.
        /// </summary>
        const string ThisObjectName = "Polimago Classification Test Result";

        /// <summary>
        /// Needs a valid handle. NumClasses and NumExamples are read from native code on every loop
        /// test.
        /// </summary>
        void Init()
        {
            var classes = new string[NumClasses];
            for (int i = 0; i < NumClasses; i++)
            {
                // Class labels are read into a 256-character buffer. Either the wide or the narrow
                // native call fills it.
                var sb = new StringBuilder(256);
                StringUtilities.UnmanagedStringCall(
                    () => PolimagoLib.PMGetTestResultClassLabelW(Handle, i, sb),
                    () => PolimagoLib.PMGetTestResultClassLabel(Handle, i, sb));
                classes[i] = sb.ToString();
            }
            _classes = Array.AsReadOnly(classes);

            // One confidence is stored per example.
            var confidences = new double[NumExamples];
            for (int i = 0; i < NumExamples; i++)
                confidences[i] = PolimagoLib.PMGetTestResultConfidence(Handle, i);
            _exampleConfidences = Array.AsReadOnly(confidences);

            // This is a jagged array of NumExamples by NumClasses. For example, 3 examples and 4
            // classes give 3 arrays of 4 values. The collection is read-only, but the inner arrays
            // can still be written.
            var confidenceDistributions = new double[NumExamples][];
            for (int i = 0; i < NumExamples; i++)
            {
                confidenceDistributions[i] = new double[NumClasses];
                for (int j = 0; j < NumClasses; j++)
                    confidenceDistributions[i][j] = PolimagoLib.PMGetTestResultConfidenceDistribution(Handle, i, j);
            }
            _exampleConfidenceDistributions = Array.AsReadOnly(confidenceDistributions);

            // One true class index is stored per example.
            var trueClassIndices = new int[NumExamples];
            for (int i = 0; i < NumExamples; i++)
                trueClassIndices[i] = PolimagoLib.PMGetTestResultTrueClassIndex(Handle, i);
            _trueClassIndices = Array.AsReadOnly(trueClassIndices);

            // One predicted class index is stored per example.
            var predictedClassIndices = new int[NumExamples];
            for (int i = 0; i < NumExamples; i++)
                predictedClassIndices[i] = PolimagoLib.PMGetTestResultPredictedClass(Handle, i);
            _predictedClassIndices = Array.AsReadOnly(predictedClassIndices);
        }

        /// <summary>
        /// Loads a classification test result from file.
        /// </summary>
        /// <param name="fileName">The file path.</param>
        public ClassificationTestResult(string fileName) : base(Load(fileName, ThisObjectName))
        {
            // A file that loads but reports zero classes is rejected before Init runs. The
            // InvalidCastException carries the LoadFailure message.
            if( NumClasses == 0 )
                throw new System.InvalidCastException( string.Format( Properties.Messages.LoadFailure, ObjectName, fileName ) );

            Init();
        }

        /// <summary>
        /// Unlike the file constructor, this does not check for zero classes.
        /// </summary>
        internal ClassificationTestResult(System.IntPtr handle) : base(handle)
        {
            Init();
        }

        /// <summary>
        /// Functions to save object.
        /// </summary>
        internal override SaveObjectDelegate[] SaveFunctions
        {
            get
            {
                // The wide save entry is listed first and the narrow one second.
                return new SaveObjectDelegate[]
                {
                    (fn, h) => PolimagoLib.PMSaveTestResultW(fn, h),
                    (fn, h) => PolimagoLib.PMSaveTestResult(fn, h)
                };
            }
        }

        /// <summary>
        /// The name of this object.
        /// </summary>
        internal override string ObjectName
        {
            get { return ThisObjectName; }
        }

        /// <summary>
        /// Gets the number of confusion matrix rows/colum/classes.
        /// </summary>
        /// <value>
        /// The number of classes.
        /// </value>
        public int NumClasses
        {
            get
            {
                // Calls native code on every access. Read it once before looping over classes.
                return PolimagoLib.PMGetTestResultNumClasses(Handle);
            }
        }

        /// <summary>
        /// Gets the output dimensionality (number of outputs).
        /// </summary>
        /// <value>
        /// The output dimensionality.
        /// </value>
        public int OutputDimension
        {
            get
            {
                return PolimagoLib.PMGetTestResultOutputDimension(Handle);
            }
        }

        /// <summary>
        /// Gets the number of errors.
        /// </summary>
        /// <value>
        /// The number of errors.
        /// </value>
        public int NumErrors
        {
            get
            {
                return PolimagoLib.PMGetTestResultNumErrors(Handle);
            }
        }

        /// <summary>
        /// Gets the error rate.
        /// </summary>
        /// <value>
        /// The error rate.
        /// </value>
        public double ErrorRate
        {
            get
            {
                return PolimagoLib.PMGetTestResultErrorRate(Handle);
            }
        }

        /// <summary>
        /// Gets the classes.
        /// </summary>
        /// <value>
        /// The classes.
        /// </value>
        public ReadOnlyCollection<string> Classes
        {
            get { return _classes; }
        }

        /// <summary>
        /// Gets the example confidences.
        /// </summary>
        /// <value>
        /// The example confidences.
        /// </value>
        public ReadOnlyCollection<double> ExampleConfidences
        {
            get { return _exampleConfidences; }
        }

        /// <summary>
        /// Gets the example confidence distributions.
        /// </summary>
        /// <value>
        /// The example confidence distributions.
        /// </value>
        public ReadOnlyCollection<double[]> ExampleConfidenceDistributions
        {
            get { return _exampleConfidenceDistributions; }
        }

        /// <summary>
        /// Gets the indices of true classes.
        /// </summary>
        /// <value>
        /// The indices of true classes.
        /// </value>
        public ReadOnlyCollection<int> TrueClassIndices
        {
            get { return _trueClassIndices; }
        }

        /// <summary>
        /// Gets the indices of predicted classes.
        /// </summary>
        /// <value>
        /// The indices of predicted classes.
        /// </value>
        public ReadOnlyCollection<int> PredictedClassIndices
        {
            get { return _predictedClassIndices; }
        }
    }
}
