namespace Evtetix.Cvb.Polimago.Training
{
    using Evtetix.Cvb.Minos;
    using Evtetix.Cvb.SampleDatabase;
    using System;
    using Evtetix.Cvb.Polimago.Testing;

    /// <summary>
    /// Class for constructing a <see cref="ClassificationPredictor">classifier</see>.
    /// </summary>
    public class ClassificationPredictorFactory : PredictorFactoryBaseEx
    {
        /// <summary>
        /// Stored in the internal usage form and passed to native training as an int. The public
        /// Usage property converts to and from ClassificationType on every access.
        /// </summary>
        internal ClassifierUsageType _usage;

        /// <summary>
        /// Initializes an new instance of the <see cref="ClassificationPredictorFactory"/> class.
        /// </summary>
        /// <param name="usageType">Classifier usage.</param>
        public ClassificationPredictorFactory(ClassificationType usageType)
        {
            // The usage is set through the Usage property, so the conversion to the internal form
            // happens here.
            Init(usageType);
        }

        void Init(ClassificationType usageType)
        {
            Usage = usageType;
        }

        /// <summary>
        /// Gets or sets the expected classifier usage.
        /// </summary>
        /// <value>
        /// Expected classifier usage.
        /// </value>
        public ClassificationType Usage
        {
            get { return _usage.ToClassificationType(); }
            set { _usage = value.ToClassifierUsageType(); }
        }

        /// <summary>
        /// Copies the settings from the <see cref="PredictorBase"/> object.
        /// </summary>
        /// <param name="clf">The <see cref="PredictorBase"/> object.</param>
        public void UseSettingsFromPredictor(ClassificationPredictor clf)
        {
            // Usage is cast straight from the predictor's training parameters without going
            // through the Usage setter. The base overload then copies interpolation,
            // preprocessing, lambda and feature resolution.
            _usage = (ClassifierUsageType)clf._trainingParameters.Usage;
            UseSettingsFromPredictor((PredictorBaseEx)clf);
        }

        /// <summary>
        /// Copies the settings from the <see cref="TestResultBase"/> object.
        /// </summary>
        /// <param name="res">The <see cref="TestResultBase"/> object.</param>
        public void UseSettingsFromTestResult(ClassificationTestResult res)
        {
            // Only interpolation, preprocessing, lambda and feature resolution are copied from a
            // test result. _usage keeps whatever value this factory already has.
            UseSettingsFromTestResult((TestResultBase)res);
        }

        /// <summary>
        /// Trains a <see cref="ClassificationPredictor"/> classifier using a <see cref="SampleClassificationImageList"/>.
        /// </summary>
        /// <param name="sil">Training samples.</param>
        /// <returns>Constructed <see cref="ClassificationPredictor"/> classifier.</returns>                
        public ClassificationPredictor TrainPredictor(SampleClassificationImageList sil)
        {
            IntPtr clf = IntPtr.Zero;
            // The progress block is handed to native code, so the progress events can be raised
            // while this call runs. Interpolation is sent as a bool that is true only for Linear;
            // every other value counts as non-linear.
            int err = PolimagoLib.PMTrainClassifierFromSil(
                sil.Handle,
                _progressDataPtr,
                (int)_usage,
                _preproCode,
                _featureResolution,
                _lambda,
                _interpolation == InterpolationType.Linear,
                out clf);

            // A nonzero code throws with the native message. A zero code with no handle returns
            // null instead of throwing, so callers must check for null.
            if (err != 0)
                throw new PolimagoFactoryException(err);
            else if (clf != IntPtr.Zero)
                return new ClassificationPredictor(clf);
            else
                return null;
        }

        /// <summary>
        /// Trains a <see cref="ClassificationPredictor"/> classifier using a <see cref="TrainingSet"/>.
        /// </summary>
        /// <param name="mts">Training samples.</param>
        /// <returns>Constructed <see cref="ClassificationPredictor"/> classifier.</returns>                
        public ClassificationPredictor TrainPredictor(TrainingSet mts)
        {
            IntPtr clf = IntPtr.Zero;
            // Same parameters and result rules as the sample-image-list overload, but read from a
            // TrainingSet handle.
            int err = PolimagoLib.PMTrainClassifierFromMts(
                mts.Handle,
                _progressDataPtr,
                (int)_usage,
                _preproCode,
                _featureResolution,
                _lambda,
                _interpolation == InterpolationType.Linear,
                out clf);

            if (err != 0)
                throw new PolimagoFactoryException(err);
            else if (clf != IntPtr.Zero)
                return new ClassificationPredictor(clf);
            else
                return null;
        }
    }
}
