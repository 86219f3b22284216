using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.IO;
using System.Linq;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// Some representation of neural network data.
    /// </summary>
    public abstract class PolimagoFactoryCreatedObject : PolimagoRefCountedObject
    {
        internal delegate bool SaveObjectDelegate(string fileName, IntPtr obj);

        /// <summary>
        /// Filled by the PredictorBaseEx constructor or by SearchPredictor.Init; this class never
        /// writes it.
        /// </summary>
        internal TTrainParamsInternal _trainingParameters;

        /// <summary>
        /// Create Polimago object from handle.
        /// Handle must in a well-defined state or results are undefined.
        /// </summary>
        internal PolimagoFactoryCreatedObject(IntPtr handle)
            :
            base(handle)
        {
            // Overwritten by the file constructors and by a successful Save.
            FileName = string.Empty;
        }

        internal abstract SaveObjectDelegate[] SaveFunctions { get; }
        internal abstract string ObjectName { get; }

        /// <summary>
        /// The file name from where the object was loaded or to where it was saved.
        /// </summary>
        public string FileName { get; protected set; }
        /// <summary>
        /// Saves the objects to disk.
        /// </summary>
        /// <param name="fileName">The path to save to.</param>
        public void Save(string fileName)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, GetType().Name));

            if (fileName == null)
                throw new ArgumentNullException("fileName");
            {
                // Windows uses entry 0 and Linux uses entry 1. On any other system success stays
                // false, so the save fails.
                var saveFnc = SaveFunctions;
                var success = false;
                if (Evtetix.Cvb.Runtime.InteropServices.OperatingSystem.IsWindows())
                    success = saveFnc[0](fileName, Handle);
                else if (Evtetix.Cvb.Runtime.InteropServices.OperatingSystem.IsLinux())
                    success = saveFnc[1](fileName, Handle);

                // On failure, any file at that path is deleted, including one that existed before
                // the call. FileName is updated only after a successful save.
                if (!success)
                {
                    var file = new FileInfo(fileName);
                    if (file.Exists)
                        file.Delete();
                    throw new IOException(string.Format(Messages.SaveFailure, ObjectName, fileName));
                }
                FileName = fileName;
            }
        }

        /// <summary>
        /// Defines the principal smoothing scale for early coarse-to-fine searches (at 32x32 resolution or below).
        /// Lower values correspond to weaker low-pass filtering during feature extraction.
        /// </summary>
        public double Lambda { get { return _trainingParameters.Lambda; } }

        /// <summary>
        /// Offset value that is used when an entropy-based loss function is used for training a new pattern search.
        /// Lower values correspond more to the so-called intrinsic error, higher values more to the generalization error.
        /// </summary>
        public double Offset { get { return _trainingParameters.Offset; } }

        /// <summary>
        /// The interpolation used for Polimago feature extraction. 
        /// </summary>
        public InterpolationType Interpolation
        {
            get
            {
                // Only zero means no interpolation; every other value maps to Linear.
                if (_trainingParameters.FeatureMap.Interpolate == 0)
                    return InterpolationType.None;
                else
                    return InterpolationType.Linear;
            }
        }

        /// <summary>
        /// Returns the number of model image channels required to train the model.
        /// </summary>
        public int ImagePlanes { get { return _trainingParameters.FeatureMap.NumImgPlanes; } }
        /// <summary>
        /// Returns the rectangle given by the size of the Polimago feature window.
        /// </summary>
        public Rect FeatureWindowExtent
        {
            get
            {
                // The argument order is left, top, right, bottom, as stored in the feature map.
                return new Rect(_trainingParameters.FeatureMap.FWL, _trainingParameters.FeatureMap.FWT, _trainingParameters.FeatureMap.FWR, _trainingParameters.FeatureMap.FWB);
            }
        }
        /// <summary>
        /// Returns the size of a Polimago feature retina, as determined by the feature window and pixel granularity setting.
        /// </summary>
        public Size2D RetinaSize { get { return new Size2D(_trainingParameters.FeatureMap.RetinaW, _trainingParameters.FeatureMap.RetinaH); } }
        /// <summary>
        /// Retina-based correction factors to offline/online feature aliasing effects.
        /// </summary>
        public Point2Dd Correction { get { return new Point2Dd(_trainingParameters.FeatureMap.CorrectX, _trainingParameters.FeatureMap.CorrectY); } }

        /// <summary>
        /// The preprocessing used for training a Polimago entity.
        /// </summary>
        public string Preprocessing { get { return _trainingParameters.FeatureMap.GetPreprocessing(); } }
    }
}
