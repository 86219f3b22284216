namespace Evtetix.Cvb.Polimago.Training
{
    using System;
    using Evtetix.Cvb.Polimago.Properties;    
    using Evtetix.Cvb.Polimago.Testing;

    /// <summary>
    /// Base class for classifier factory. 
    /// </summary>
    public abstract class PredictorFactoryBaseEx : PredictorFactoryBase
    {
        /// <summary>
        /// Default interpolation.
        /// </summary>
        public const InterpolationType InterpolationDefault = InterpolationType.Linear;
        internal InterpolationType _interpolation; 

        /// <summary>
        /// Gets or sets the interpolation type used for feature computation. 
        /// </summary>
        /// <value>
        /// Feature interpolation type.
        /// </value>
        public InterpolationType Interpolation
        {
            get { return _interpolation; }
            // No check is done. Any value other than Linear reaches native training as non-linear.
            set { _interpolation = value; }
        }

        /// <summary>
        /// Gets or sets the resolution level for feature computation. 
        /// </summary>
        /// <value>
        /// Feature resolution level.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">FeatureResolution</exception>
        public int FeatureResolution {
            get { return _featureResolution; }
            set
            {
                // Both bounds of 0..10 are inclusive.
                if ( value < FeatureResolutionRange.Min || value > FeatureResolutionRange.Max )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, FeatureResolutionRange.Min, value, FeatureResolutionRange.Max ) );
                _featureResolution = value;
            }
        }

        /// <summary>
        /// Interpolation is set first, then the base copies preprocessing, lambda and feature
        /// resolution. The two touch different fields, so their order does not matter.
        /// </summary>
        internal void UseSettingsFromPredictor( PredictorBaseEx clf )
        {
            _interpolation = (InterpolationType) clf._trainingParameters.FeatureMap.Interpolate;
            UseSettingsFromPredictor( (PredictorBase)clf );
        }

        /// <summary>
        /// This repeats the predictor copy field by field because a TestResultBase is not a
        /// PredictorBase. Keep the two methods in step when a setting is added.
        /// </summary>
        internal void UseSettingsFromTestResult( TestResultBase res )
        {
            _interpolation = (InterpolationType)res._trainingParameters.FeatureMap.Interpolate;
            _preproCode = InternalExtensions.GetPreprocessing(res._trainingParameters.FeatureMap);
            _lambda = res._trainingParameters.Lambda;
            _featureResolution = res._trainingParameters.FeatureMap.FeatureResolution;
        }
    }
}
