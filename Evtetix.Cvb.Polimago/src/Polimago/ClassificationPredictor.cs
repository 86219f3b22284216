using Evtetix.Cvb.Polimago;
using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// A classification predictor uses a variable pattern analyzer to classify patterns around a given image position.
    /// A classification predictor must have been created before (e.g. using Polimago.Training.Classifier).
    /// </summary>
    public class ClassificationPredictor : PredictorBaseEx
    {
        internal const int ClassNameMaxLength = 256;

        const string ThisObjectName = "Polimago Classification Predictor";

        ReadOnlyCollection<string> _classes;

        /// <summary>
        /// Create Polimago classifier from handle.
        /// Handle must in a well-defined state or results are undefined.
        /// </summary>
        internal ClassificationPredictor(IntPtr handle)
            :
            base(handle)
        {
            Init();
        }

        /// <summary>
        /// Creates a Polimago classifier from file.
        /// </summary>
        public ClassificationPredictor(string fileName)
            :
            base(Load(fileName))
        {
            FileName = fileName;
            Init();
        }

        /// <summary>
        /// Rejects regression models. The handle is already wrapped by the base constructor, so if
        /// this throws, the native object is released through disposal or finalization.
        /// </summary>
        void Init()
        {
            if (_trainingParameters.Usage == (int)Training.ClassifierUsageType.Regression)
                throw new InvalidOperationException(string.Format(Messages.WrongObjectType, ThisObjectName));

            // Labels are read in class index order, so Classes[i] names class i. Each label is
            // read into a buffer of 256 characters.
            var inits = new string[NumClasses];
            for (int i = 0; i < NumClasses; ++i)
            {
                var name = new StringBuilder(ClassNameMaxLength);
                StringUtilities.UnmanagedStringCall(
                         new Func<bool>(() => PolimagoLib.PMGetClfClassLabelW(Handle, i, name)),
                         new Func<bool>(() => PolimagoLib.PMGetClfClassLabel(Handle, i, name))
                    );

                inits[i] = name.ToString();
            }
            _classes = Array.AsReadOnly(inits);
        }

        /// <summary>
        /// Environment variables are expanded only for opening and for error messages. FileName
        /// keeps the path exactly as passed in.
        /// </summary>
        static IntPtr Load(string fileName)
        {
            fileName = Environment.ExpandEnvironmentVariables(fileName);
            var handle = IntPtr.Zero;
            StringUtilities.UnmanagedStringCall(
                     new Func<bool>(() => PolimagoLib.PMOpenClfW(fileName, out handle)),
                     new Func<bool>(() => PolimagoLib.PMOpenClf(fileName, out handle))
                );

            // A zero handle means the open failed. A missing file gives FileNotFoundException and
            // an existing but unloadable one gives FileLoadException. Exceptions that FileInfo
            // raises for a malformed path propagate unchanged.
            if (handle == IntPtr.Zero)
            {
                try
                {
                    var f = new FileInfo(fileName);
                    if (!f.Exists)
                    {
                        throw new FileNotFoundException(string.Format(Messages.FileNotFound, ThisObjectName, fileName), fileName);
                    }
                }
                catch (Exception) { throw; }
                throw new FileLoadException(string.Format(Messages.LoadFailure, ThisObjectName, fileName), fileName);
            }
            return handle;
        }

        /// <summary>
        /// Save uses entry 0 on Windows and entry 1 on Linux.
        /// </summary>
        internal override SaveObjectDelegate[] SaveFunctions
        {
            get
            {
                return new SaveObjectDelegate[]
                {
                    new SaveObjectDelegate(PolimagoLib.PMSaveClfW),
                    new SaveObjectDelegate(PolimagoLib.PMSaveClf)
                };
            }
        }

        internal override string ObjectName { get { return ThisObjectName; } }

        /// <summary>
        /// Returns all class names of the classifier.
        /// </summary>
        public ReadOnlyCollection<string> Classes { get { return _classes; } }

        /// <summary>
        /// Gets the usage type of this classifier.
        /// </summary>
        public ClassificationType Classification
        {
            get
            {
                // Init already rejects regression models, so only usage values other than the two
                // classifying ones reach the throw.
                if (_trainingParameters.Usage == (int)Evtetix.Cvb.Polimago.Training.ClassifierUsageType.ClassifyOneVersusAll)
                    return ClassificationType.OneVersusAll;
                else if (_trainingParameters.Usage == (int)Evtetix.Cvb.Polimago.Training.ClassifierUsageType.ClassifyOneVersusOne)
                    return ClassificationType.OneVersusOne;
                else throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Gets the output dimension (either 2 or 3).
        /// </summary>
        public int OutputDimension { get { return PolimagoLib.PMGetOutputDimension(Handle); } }

        /// <summary>
        /// Gets the number of different classes this classifier can classify.
        /// </summary>
        public int NumClasses { get { return PolimagoLib.PMGetNumClasses(Handle); } }

        /// <summary>
        /// Classifies an image at the given position. 
        /// The position must be large enough such that the search window does not fall off the image border.
        /// The respective classifier object will create a copy of all provided images in order to guarantee thread safety:
        /// this means that the function can be called safely in a multithreaded environment.
        /// No guarantees for speed or decision quality can be given for such a mode.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <param name="pos">The position in the image.</param>
        /// <returns>The classification result.</returns>
        public ClassificationResult Classify(Image img, Point2D pos)
        {
            return _Classify(img, pos, IntPtr.Zero);
        }

        /// <summary>
        /// Classifies an image at the given position. 
        /// The position must be large enough such that the search window does not fall off the image border.
        /// The respective classifier object will create a copy of all provided images in order to guarantee thread safety:
        /// this means that the function can be called safely in a multithreaded environment.
        /// No guarantees for speed or decision quality can be given for such a mode.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <param name="pos">The position in the image.</param>
        /// <param name="confidences">An array of doubles holding the confidence values for all classes. Each confidence value denotes the influence of the class during classification; in particular, each output (i.e. confidence) value is roughly in [-1;1].</param>
        /// <returns>The classification result.</returns>
        public unsafe ClassificationResult Classify(Image img, Point2D pos, out double[] confidences)
        {
            // There is one slot per class. With zero classes, taking the address of element 0
            // throws IndexOutOfRangeException. The array stays pinned only for the duration of the
            // native call.
            confidences = new double[NumClasses];
            fixed (double* p = &confidences[0])
                return _Classify(img, pos, (IntPtr)p);
        }

        /// <summary>
        /// A zero pointer means no confidence values are requested. The label buffer's capacity is
        /// passed along as its size.
        /// </summary>
        ClassificationResult _Classify(Image img, Point2D pos, IntPtr p)
        {
            VerifyCompatibility(img, pos);

            var res = new StringBuilder(ClassNameMaxLength);
            var conf = (double)0;
            // A false return is reported as a plain Exception, not as a more specific type.
            if (!StringUtilities.UnmanagedStringCall(
                     new Func<bool>(() => PolimagoLib.PMClassifyW(Handle, img.Handle, pos.X, pos.Y, res, new UIntPtr((uint)res.Capacity), out conf, p)),
                     new Func<bool>(() => PolimagoLib.PMClassify(Handle, img.Handle, pos.X, pos.Y, res, new UIntPtr((uint)res.Capacity), out conf, p))
                ))
            {
                throw new Exception(Messages.ImplementationError);
            }

            return new ClassificationResult(res.ToString(), conf);
        }
    }

    /// <summary>
    /// Some extension methods related to Polimago types.
    /// </summary>
    public static class PolimagoExtensions
    {
        /// <summary>
        /// Converts a Polimago classification type to a Polimago classifier usage.
        /// </summary>
        internal static Training.ClassifierUsageType ToClassifierUsageType(this ClassificationType val)
        {
            // This is the inverse of ToClassificationType. Regression and any other value throw
            // InvalidCastException.
            switch (val)
            {
                case ClassificationType.OneVersusAll:
                    return Training.ClassifierUsageType.ClassifyOneVersusAll;
                case ClassificationType.OneVersusOne:
                    return Training.ClassifierUsageType.ClassifyOneVersusOne;
                default:
                    throw new InvalidCastException();
            }
        }



        /// <summary>
        /// Converts a Polimago classifier usage to a Polimago classification type.
        /// </summary>
        internal static ClassificationType ToClassificationType(this Training.ClassifierUsageType val)
        {
            switch (val)
            {
                case Training.ClassifierUsageType.ClassifyOneVersusOne:
                    return ClassificationType.OneVersusOne;
                case Training.ClassifierUsageType.ClassifyOneVersusAll:
                    return ClassificationType.OneVersusAll;
                default:
                    throw new InvalidCastException();
            }
        }
    }
}
