namespace Evtetix.Cvb.Polimago.Training
{
    using Evtetix.Cvb.Minos;
    using System;
    using Evtetix.Cvb.SampleDatabase;
    using Evtetix.Cvb.Polimago.Properties;    

    /// <summary>
    /// Class for constructing a <see cref="SearchPredictor">search</see> predictor.
    /// </summary>
    public class SearchPredictorFactory : PredictorFactoryBase
    {
        /// <summary>
        /// Default value for <see cref="ScaleRange"/>.
        /// </summary>
        public static readonly ValueRange<double> ScaleFactorRangeDefault = new ValueRange<double>( 1.0, 1.0 );
        /// <summary>
        /// Default value for <see cref="SingularValueRange"/>.
        /// </summary>
        public static readonly ValueRange<double> SingularValueRangeDefault = new ValueRange<double>( 1.0, 1.0 );
        /// <summary>
        /// Value range of recognizable scale change.
        /// </summary>
        public static readonly ValueRange<double> ScaleFactorRange = new ValueRange<double>( 0.25, 10.0 );

        /// <summary>
        /// Default value for <see cref="SampleSize"/>.
        /// </summary>
        private const int SampleSizeDefault = 2000;
        /// <summary>
        /// Default value for <see cref="NumClassificationSteps"/>. 
        /// </summary>
        private const int NumClassificationStepsDefault = 6;

        /// <summary>
        /// Minimum value for <see cref="NumClassificationSteps"/>.
        /// </summary>
        public const int NumClassificationStepsMin = 3;
        /// <summary>
        /// Minimum value for <see cref="SampleSize"/>.
        /// </summary>
        public const int SampleSizeMin = 1;

        /// <summary>
        /// These parameters are handed to native search training. Most properties below write
        /// straight into its fields, while the scale fields are filled only at training time.
        /// </summary>
        private SearchPredictor.TTrainSearchParams _searchTrainingParameters;
        /// <summary>
        /// The 1.0..1.0 default means no scale change is learned until ScaleRange is set.
        /// </summary>
        private ValueRange<double> _scaleFactorRange = ScaleFactorRangeDefault;
        private ValueRange<double> _singularValueRange = SingularValueRangeDefault;

        /// <summary>
        /// Initializes an new instance of the <see cref="SearchPredictorFactory"/> class.
        /// </summary>
        public SearchPredictorFactory()
        {
            // Set directly instead of through the setter. The default of 6 is above the minimum of
            // 3.
            _searchTrainingParameters.NumClfs = NumClassificationStepsDefault;
            // Goes through the setter, so the default is checked against SampleSizeMin.
            SampleSize = SampleSizeDefault;
        }

        /// <summary>
        /// Gets or sets the number of (internally used) training samples. 
        /// </summary>
        /// <value>
        /// Number of training samples.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">SampleSize</exception>
        public int SampleSize
        {
            get { return _searchTrainingParameters.SampleSize; }
            set
            {
                // Only a lower bound applies. Any value from 1 up to int.MaxValue is accepted.
                if ( value < SampleSizeMin )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, SampleSizeMin, value, int.MaxValue ) );
                _searchTrainingParameters.SampleSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the factor that gets multiplied by the Gaussian sigma.
        /// <br />
        /// <c>1.0</c>: the width of the relevance window around the Gaussian location is equal to the sigma of the Gaussian.
        /// </summary>
        /// <value>
        /// Extraction radius.
        /// </value>
        public double ExtractionRadius
        {
            get { return _searchTrainingParameters.InvarianceParams.XYRadius; }
            set
            {
                // Zero is accepted; only negative values throw.
                if ( value < 0 )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, 0.0, value, double.MaxValue ) );
                _searchTrainingParameters.InvarianceParams.XYRadius = value;
            }
        }

        /// <summary>
        /// Gets or sets the value range of recognizable rotations.
        /// </summary>
        /// <value>
        /// Angle range.
        /// </value>
        /// <remarks>
        /// A range <c>[-0.0)..[0.0]</c> explicitely deactivates this kind of invariance. <br />
        /// Ranges greater or equal than 2 pi are mapped to [-pi..pi), since the estimation task is indifferent to multiples of 2 pi.
        /// </remarks>
        public ValueRange<Angle> AngleRange
        {
            // Builds a new range from the stored radians on every read.
            get { return new ValueRange<Angle>( Angle.FromRadians( _searchTrainingParameters.InvarianceParams.MinAngle ), Angle.FromRadians( _searchTrainingParameters.InvarianceParams.MaxAngle )   ); }
            set
            {
                // avoid numerical issues with range
                if ( ( value.Max.Rad - value.Min.Rad ) > ( 2 * Math.PI ) )
                {
                    _searchTrainingParameters.InvarianceParams.MinAngle = -Math.PI;
                    _searchTrainingParameters.InvarianceParams.MaxAngle = Math.PI;
                }
                else
                {
                    _searchTrainingParameters.InvarianceParams.MinAngle = value.Min.Rad;
                    _searchTrainingParameters.InvarianceParams.MaxAngle = value.Max.Rad;
                }
                // wrap unwise entered ranges
                if ( _searchTrainingParameters.InvarianceParams.MinAngle > _searchTrainingParameters.InvarianceParams.MaxAngle )
                {
                    double minAngle = _searchTrainingParameters.InvarianceParams.MinAngle;
                    _searchTrainingParameters.InvarianceParams.MinAngle = _searchTrainingParameters.InvarianceParams.MaxAngle;
                    _searchTrainingParameters.InvarianceParams.MaxAngle = minAngle;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value range of recognizable scale changes.
        /// </summary>
        /// <value>
        /// Scale range.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// value.Min
        /// or
        /// value.Max
        /// </exception>
        public ValueRange<double> ScaleRange
        {
            get { return _scaleFactorRange; }
            set
            {
                // Each end is checked on its own against the inclusive range 0.25..10.0. For
                // example, 0.2 for either end throws.
                if ( value.Min < ScaleFactorRange.Min || value.Min > ScaleFactorRange.Max )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, ScaleFactorRange.Min, "value.Min", ScaleFactorRange.Max ) );
                if ( value.Max < ScaleFactorRange.Min || value.Max > ScaleFactorRange.Max )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, ScaleFactorRange.Min, "value.Max", ScaleFactorRange.Max ) );
                _scaleFactorRange = value;
            }
        }

        /// <summary>
        /// Gets or sets the value range of possible singular values for affine matrix.
        /// </summary>
        /// <value>
        /// Singular value range.
        /// </value>
        public ValueRange<double> SingularValueRange
        {
            get { return _singularValueRange; }
            // No check is done. The value is used only when Invariances is AffineGroup.
            set { _singularValueRange = value; }
        }

        /// <summary>
        /// Gets or sets the invariance type.
        /// </summary>
        /// <value>
        /// Invariance type.
        /// </value>
        /// <exception cref="ArgumentException">
        /// </exception>
        public InvarianceType Invariances
        {
            get { return (InvarianceType) _searchTrainingParameters.InvarianceParams.InvarianceType; }
            set
            {
                // Only these three invariance types are accepted. Any other value throws an
                // ArgumentException and leaves the stored type unchanged.
                switch ( value )
                {
                    case InvarianceType.None:
                    case InvarianceType.RotationScaleTranslation:
                    case InvarianceType.AffineGroup:
                        _searchTrainingParameters.InvarianceParams.InvarianceType = (int)value;
                        break;
                    default:
                        throw new ArgumentException( string.Format( Messages.UnsupportedValue, value.ToString(), string.Empty ) );
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of classification steps.
        /// </summary>
        /// <value>
        /// Number of classification steps.
        /// </value>
        public int NumClassificationSteps
        {
            get { return _searchTrainingParameters.NumClfs; }
            set
            {
                // The minimum is 3, so 2 throws. This throws ArgumentException rather than
                // ArgumentOutOfRangeException.
                if ( value < NumClassificationStepsMin )
                    throw new ArgumentException( string.Format( Messages.UnsupportedValue, nameof( NumClassificationSteps ), "> 0" ) );
                _searchTrainingParameters.NumClfs = value;
            }
        }

        /// <summary>
        /// Gets or sets the resolution for features in the first two classification steps.
        /// </summary>
        /// <value>
        /// Feature resolution for stage one and two.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">FeatureResolutionStep1And2</exception>
        public int FeatureResolutionStep1And2 {
            get {
                return _searchTrainingParameters.Resolution12;
            }
            set
            {
                if ( value < FeatureResolutionRange.Min || value > FeatureResolutionRange.Max )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, FeatureResolutionRange.Min, value, FeatureResolutionRange.Max ) );
                _searchTrainingParameters.Resolution12 = value;
                // Also updates the shared base feature resolution, so that value always follows
                // stages one and two.
                _featureResolution = value;
            }
        }

        /// <summary>
        /// Gets or sets the feature resolution, for above two steps.
        /// </summary>
        /// <value>
        /// The resolution of feature.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">FeatureResolutionRest</exception>
        public int FeatureResolutionRest
        {
            get { return _searchTrainingParameters.ResolutionRest; }
            set
            {
                if ( value < FeatureResolutionRange.Min || value > FeatureResolutionRange.Max )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, FeatureResolutionRange.Min, value, FeatureResolutionRange.Max ) );
                // Unlike the stage-one-and-two setter, this leaves the base feature resolution
                // unchanged.
                _searchTrainingParameters.ResolutionRest = value;
            }
        }

        /// <summary>
        /// Copies the settings from the <see cref="PredictorBase"/> object.
        /// </summary>
        /// <param name="clf">The <see cref="PredictorBase"/> object.</param>
        public void UseSettingsFromPredictor( SearchPredictor clf )
        {
            // The base settings are copied first. The whole parameter block is then replaced,
            // overwriting the step count, sample size, invariance parameters and resolutions set
            // on this factory.
            UseSettingsFromPredictor( (PredictorBase)clf );
            _scaleFactorRange = clf.ScaleRange;
            _singularValueRange = clf.ScaleRange;
            _searchTrainingParameters = clf._searchTrainingParameters;
        }

        /// <summary>
        /// Trains a <see cref="SearchPredictor"/> using a <see cref="SampleRegressionImageList"/>.
        /// </summary>
        /// <param name="sil">Training samples.</param>
        /// <returns>Constructed <see cref="SearchPredictor"/>.</returns>                
        public SearchPredictor TrainPredictor( SampleRegressionImageList sil )
        {
            // Only the native call differs between the two sample sources. The shared helper fills
            // the scale fields and handles errors.
            return TrainPredictor( ( SearchPredictor.TTrainSearchParams p, out IntPtr clf ) => 
            {
                return PolimagoLib.PMTrainSearchClassifierFromSil( sil.Handle, _progressDataPtr, _preproCode, _lambda, p, out clf );
            } );
        }

        /// <summary>
        /// Trains a <see cref="SearchPredictor">detector</see> using a <see cref="TrainingSet"/>.
        /// </summary>
        /// <param name="mts">Training samples.</param>
        /// <returns>Constructed <see cref="SearchPredictor">detector</see>.</returns>                
        public SearchPredictor TrainPredictor( TrainingSet mts )
        {
            return TrainPredictor( ( SearchPredictor.TTrainSearchParams p, out IntPtr clf ) =>
            {
                return PolimagoLib.PMTrainSearchClassifierFromMts( mts.Handle, _progressDataPtr, _preproCode, _lambda, p, out clf );
            } );
        }

        /// <summary>
        /// Lets both training overloads share the same setup and result handling.
        /// </summary>
        private delegate int TrainPredictorFunction( SearchPredictor.TTrainSearchParams fn, out IntPtr clf );

        private SearchPredictor TrainPredictor( TrainPredictorFunction f )
        {
            // For RotationScaleTranslation the scale fields come from ScaleRange, and for
            // AffineGroup from SingularValueRange. For None they keep whatever was last written to
            // them.
            switch ( Invariances )
            {
                case InvarianceType.RotationScaleTranslation:
                    _searchTrainingParameters.InvarianceParams.MinScaleMinL = ScaleRange.Min;
                    _searchTrainingParameters.InvarianceParams.MaxScaleMaxL = ScaleRange.Max;
                    break;
                case InvarianceType.AffineGroup:
                    _searchTrainingParameters.InvarianceParams.MinScaleMinL = SingularValueRange.Min;
                    _searchTrainingParameters.InvarianceParams.MaxScaleMaxL = SingularValueRange.Max;
                    break;
            }
            IntPtr clf;
            // The parameters passed here already include the scale fields set just above.
            int err = f( _searchTrainingParameters, out clf );

            // A nonzero code throws. A zero code with no handle returns null.
            if ( err != 0 )
                throw new PolimagoFactoryException( err );
            else if ( clf != IntPtr.Zero )
                return new SearchPredictor( clf );
            else
                return null;
        }
    }
}
