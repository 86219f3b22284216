namespace Evtetix.Cvb.Polimago.Training
{
    using System;
    using Evtetix.Cvb.SampleDatabase;    
    using Evtetix.Cvb.Polimago.Testing;

    /// <summary>
    /// Class for constructing a <see cref="RegressionPredictor">regression</see> predictor.
    /// </summary>
    public class RegressionPredictorFactory : PredictorFactoryBaseEx
    {
        /// <summary>
        /// Initializes an new instance of the <see cref="RegressionPredictorFactory"/> class.
        /// </summary>
        public RegressionPredictorFactory()
        { }

        /// <summary>
        /// Copies the settings from the <see cref="PredictorBase"/> object.
        /// </summary>
        /// <param name="clf">The <see cref="PredictorBase"/> object.</param>
        public void UseSettingsFromPredictor(RegressionPredictor clf)
        {
            // Regression has no usage setting. Only interpolation, preprocessing, lambda and
            // feature resolution are copied.
            UseSettingsFromPredictor((PredictorBaseEx)clf);
        }

        /// <summary>
        /// Copies the settings from the <see cref="TestResultBase"/> object.
        /// </summary>
        /// <param name="res">The <see cref="TestResultBase"/> object.</param>
        public void UseSettingsFromTestResult(RegressionTestResult res)
        {
            // Copies the same four settings from a test result.
            UseSettingsFromTestResult((TestResultBase)res);
        }

        /// <summary>
        /// Trains a <see cref="RegressionPredictor"/> using a <see cref="SampleRegressionImageList"/>.
        /// </summary>
        /// <param name="sil">Training samples.</param>
        /// <returns>Constructed <see cref="RegressionPredictor"/>.</returns>                
        public RegressionPredictor TrainPredictor(SampleRegressionImageList sil)
        {
            IntPtr clf = IntPtr.Zero;
            // Usage is always Regression, whatever else is set. This uses the same native entry
            // point as classification training.
            int err = PolimagoLib.PMTrainClassifierFromSil(
                sil.Handle,
                _progressDataPtr,
                (int)ClassifierUsageType.Regression,
                _preproCode,
                _featureResolution,
                _lambda,
                _interpolation == InterpolationType.Linear,
                out clf);

            // A zero code with no handle returns null rather than throwing.
            if (err != 0)
                throw new PolimagoFactoryException(err);
            else if (clf != IntPtr.Zero)
                return new RegressionPredictor(clf);
            else
                return null;
        }
    }
}
