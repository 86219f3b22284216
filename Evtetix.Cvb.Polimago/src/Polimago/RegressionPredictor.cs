using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.IO;
using System.Linq;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// A regression predictor. A regression predictor uses a variable patterns to estimate alignment parameters for a given image around the given position.
    /// A regression predictor must have been created before (e.g. using Polimago.Training.Regressor).
    /// </summary>
    public class RegressionPredictor : PredictorBaseEx
    {
        const string ThisObjectName = "Polimago Regression Predictor";

        /// <summary>
        /// Create Polimago regressor from handle.
        /// Handle must in a well-defined state or results are undefined.
        /// </summary>
        internal RegressionPredictor(IntPtr handle)
            :
            base(handle)
        {
            Init();
        }

        /// <summary>
        /// Creates a Polimago regressor from file.
        /// </summary>
        public RegressionPredictor(string fileName)
            :
            base(Load(fileName))
        {
            FileName = fileName;
            Init();
        }

        void Init()
        {
            // Only regression models are accepted. The handle is already wrapped, so a rejected
            // object is released through disposal or finalization.
            if (_trainingParameters.Usage != (int)Training.ClassifierUsageType.Regression)
                throw new InvalidOperationException(string.Format(Messages.WrongObjectType, ThisObjectName));
        }

        static IntPtr Load(string fileName)
        {
            // The expanded path is used only for opening and for error messages; FileName keeps
            // the original path.
            fileName = Environment.ExpandEnvironmentVariables(fileName);
            var handle = IntPtr.Zero;
            StringUtilities.UnmanagedStringCall(
                     new Func<bool>(() => PolimagoLib.PMOpenClfW(fileName, out handle)),
                     new Func<bool>(() => PolimagoLib.PMOpenClf(fileName, out handle))
                );

            // A zero handle means the open failed: a missing file gives FileNotFoundException and
            // an existing one gives FileLoadException.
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
        /// Get the dimension of the prediction vector (e.g. the number of alignment parameters which can be predicted).
        /// </summary>
        public int RegressionDimension { get { return PolimagoLib.PMGetOutputDimension(Handle); } }

        /// <summary>
        /// Predicts the alignment parameters at a given position and input image.
        /// </summary>
        /// <param name="img">The input image.</param>
        /// <param name="pos">The position.</param>
        public unsafe double[] PredictVector(Image img, Point2D pos)
        {
            VerifyCompatibility(img, pos);

            // There is one slot per predicted parameter. With a dimension of zero, taking element
            // 0 throws IndexOutOfRangeException.
            var res = new double[RegressionDimension];
            {
                fixed (double* p = &res[0])
                {
                    // The array stays pinned only for this call. A false return becomes a plain
                    // Exception.
                    if (!PolimagoLib.PMPredictVector(Handle, img.Handle, pos.X, pos.Y, (IntPtr)p))
                        throw new Exception(Messages.ImplementationError);
                }
            }
            return res;
        }
    }
}
