using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// Base class for classification and regression predictors.
    /// </summary>
    public abstract class PredictorBaseEx : PredictorBase
    {
        internal PredictorBaseEx(IntPtr handle)
            :
            base(handle)
        {
            // This runs before any derived constructor body, so Usage and the feature map are
            // already filled when ClassificationPredictor.Init or RegressionPredictor.Init checks
            // them.
            PolimagoLib.PMGetClfTrainParams(handle, out _trainingParameters);
        }

        /// <summary>
        /// How much the feature resolution is reduced for classification compared to the resolution for
        /// image retina feature extraction, which is determined by the model image size (corresponding to the granularity)
        /// and the retina size.
        /// </summary>
        public int FeatureResolution { get { return _trainingParameters.FeatureMap.FeatureResolution; } }
    }
}
