namespace Evtetix.Cvb.Polimago.Training
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;    
    using Evtetix.Cvb.Polimago.Properties;    

    /// <summary>
    /// Base class for predictor factories.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public abstract class PredictorFactoryBase : IDisposable
    {
        /// <summary>
        /// The default value for <see cref="Lambda"/>.
        /// </summary>
        public const double LambdaDefault = 0.1;

        /// <summary>
        /// The default value for FeatureResolution.
        /// </summary>
        public const int FeatureResolutionDefault = 1;

        /// <summary>
        /// The maximum length for a preprocessing code.
        /// </summary>
        public const int PreprocessingMaxLength = 15;

        /// <summary>
        /// Valid characters for a preprocessing code.
        /// </summary>
        public const string PreprocessingValidCharacters = "pas+";

        /// <summary>
        /// Empty means no preprocessing. The Preprocessing setter turns null into this same empty
        /// value.
        /// </summary>
        internal string _preproCode = string.Empty;
        /// <summary>
        /// Starts at LambdaDefault, which lies inside LambdaRange.
        /// </summary>
        internal double _lambda = LambdaDefault;
        /// <summary>
        /// The internal feature resolution.
        /// </summary>
        internal int _featureResolution = FeatureResolutionDefault;

        /// <summary>
        /// Holds the three callback delegates. Native training never sees this field directly, only
        /// the unmanaged copy at _progressDataPtr.
        /// </summary>
        internal TProgressDataInternal _progressData;
        internal IntPtr _progressDataPtr = IntPtr.Zero;
        /// <summary>
        /// The handles keep the delegates reachable so the garbage collector cannot collect them
        /// while native code holds their function pointers. There is one handle per ReportType key.
        /// </summary>
        private readonly IDictionary<ReportType, GCHandle> _callbackHandles = new Dictionary<ReportType, GCHandle>();

        /// <summary>
        /// The value range for <see cref="Lambda"/>.
        /// </summary>
        public static readonly ValueRange<double> LambdaRange = new ValueRange<double>( 0.0, 10.0 );
        /// <summary>
        /// The value range for FeatureResolution.
        /// </summary>
        public static readonly ValueRange<int> FeatureResolutionRange = new ValueRange<int>( 0, 10 );

        /// <summary>
        /// Initializes a new instance of the <see cref="PredictorFactoryBase"/> class.
        /// </summary>
        protected PredictorFactoryBase()
        {
            // The first native argument is ignored. Only the report ID and payload are forwarded
            // to the event.
            _progressData.StartProgressReport = (IntPtr notUsed, int id, string caption, int stepsTotal) =>
            {
                OnStartProgressReport( id, caption, stepsTotal );
            };
            _callbackHandles[ReportType.StartProgress] = GCHandle.Alloc( _progressData.StartProgressReport );

            // retval starts at true, and the handler's Continue value is what native code receives
            // as the keep-going answer.
            _progressData.ProgressReport = (IntPtr notUsed, int id) =>
            {
                bool retval = true;
                OnProgressReport( id, ref retval );
                return retval;
            };
            _callbackHandles[ReportType.Progress] = GCHandle.Alloc( _progressData.ProgressReport );

            _progressData.ReleaseProgressReport = (IntPtr notUsed, int id) =>
            {
                OnEndProgressReport( id );
            };
            _callbackHandles[ReportType.ReleaseProgress] = GCHandle.Alloc( _progressData.ReleaseProgressReport );

            // This must run after all three delegates are assigned. StructureToPtr captures the
            // function pointers at this moment, so delegates assigned later would never reach the
            // unmanaged copy.
            int size = Marshal.SizeOf( _progressData );
            _progressDataPtr = Marshal.AllocHGlobal( size );
            // fDeleteOld is false because the freshly allocated block holds no earlier structure
            // to release.
            Marshal.StructureToPtr( _progressData, _progressDataPtr, false );
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="PredictorFactoryBase"/> class.
        /// </summary>
        ~PredictorFactoryBase()
        {
            Dispose( false );
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose( bool disposing )
        {
            // The pointer is reset to zero after freeing, so a second Dispose call, or the
            // finalizer after Dispose, skips this block.
            if ( _progressDataPtr != IntPtr.Zero )
            {
                // Releases the marshalled field data inside the block before the block itself is
                // freed.
                Marshal.DestroyStructure( _progressDataPtr, typeof( TProgressDataInternal ) );
                Marshal.FreeHGlobal( _progressDataPtr );
                _progressDataPtr = IntPtr.Zero;
            }
            // Delegate handles are released only from Dispose(). By this point the unmanaged block
            // has already been freed above.
            if ( disposing )
            {
                foreach ( GCHandle delegateHandle in _callbackHandles.Values )
                    delegateHandle.Free();
                _callbackHandles.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Raises when a training procedure is starting. 
        /// </summary>
        public event EventHandler<StartProgressReportEventArgs> StartProgressReport;

        /// <summary>
        /// Raises the <see cref="StartProgressReport"/> event.
        /// </summary>
        /// <param name="id">Identifier of progress report.</param>
        /// <param name="caption">Caption header of new progress report.</param>
        /// <param name="stepsTotal">Total number of steps for training classifier.</param>
        protected virtual void OnStartProgressReport( int id, string caption, int stepsTotal )
        {
            StartProgressReport?.Invoke( this, new StartProgressReportEventArgs( id, caption, stepsTotal ) );
        }

        /// <summary>
        /// Raises after each training step, allows to control/cancel the training procedure.
        /// </summary>
        public event EventHandler<ProgressReportEventArgs> ProgressReport;

        /// <summary>
        /// Raises the <see cref="ProgressReport"/> event.
        /// </summary>
        /// <param name="id">Identifier of progress report.</param>
        /// <param name="retval">Progress state (<c>true</c>: Not canceled, <c>false</c>: Canceled).</param>
        protected virtual void OnProgressReport( int id, ref bool retval )
        {
            var e = new ProgressReportEventArgs( id );
            ProgressReport?.Invoke( this, e );
            // With no subscribers, Continue stays true. All subscribers share one args object, so
            // the last one to set Continue decides.
            retval = e.Continue;
        }

        /// <summary>
        /// Raises when a training procedure is complete or canceled.
        /// </summary>
        public event EventHandler<EndProgressReportEventArgs> EndProgressReport;

        /// <summary>
        /// Raises the <see cref="EndProgressReport"/> event.
        /// </summary>
        /// <param name="id">Identifier of progress report.</param>
        protected virtual void OnEndProgressReport( int id )
        {
            EndProgressReport?.Invoke( this, new EndProgressReportEventArgs( id ) );
        }


        /// <summary>
        /// Gets or sets the lambda regularization parameter for training.
        /// </summary>
        /// <value>
        /// Lambda Regularization Parameter.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">Lambda</exception>
        public double Lambda
        {
            get { return _lambda; }
            set
            {
                // Both bounds are inclusive, so 0.0 and 10.0 are accepted.
                if ( value < LambdaRange.Min || value > LambdaRange.Max )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.ValueOutOfRange, LambdaRange.Min, value, LambdaRange.Max ) );
                _lambda = value;
            }
        }

        /// <summary>
        /// Gets or sets the preprocessing code.
        /// </summary>
        /// <value>
        /// Preprocessing code.
        /// </value>
        /// <remarks>
        /// See the "Training" chapter for details on preprocessing codes.
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException">Preprocessing</exception>
        public string Preprocessing
        {
            get { return _preproCode; }
            set
            {
                // Null clears the preprocessing instead of throwing.
                if ( value == null )
                    value = string.Empty;

                // Length is checked before lowercasing. A 16-character code throws even if its
                // characters are valid.
                if ( value.Length > PreprocessingMaxLength )
                    throw new ArgumentOutOfRangeException( string.Format( Messages.InvalidPreprocessingCode, value, $"codes must not be longer than {PreprocessingMaxLength} characters" ) );
                // Stored in lowercase, so "PA+" becomes "pa+". Only p, a, s and + are allowed, and
                // repeats are accepted.
                value = value.ToLower();
                for ( int i = 0; i < value.Length; i++ )
                    if ( !PreprocessingValidCharacters.Contains( value[ i ] ) )
                        throw new ArgumentOutOfRangeException( string.Format( Messages.InvalidPreprocessingCode, value, "it contains invalid characters" ) );
                _preproCode = value;
            }
        }

        /// <summary>
        /// Copies the settings from the <see cref="PredictorBase"/> object.
        /// </summary>
        /// <param name="clf">The <see cref="PredictorBase"/> object.</param>
        public void UseSettingsFromPredictor( PredictorBase clf )
        {
            // Interpolation is not copied here. The PredictorFactoryBaseEx overload sets it before
            // calling this method.
            _preproCode = InternalExtensions.GetPreprocessing( clf._trainingParameters.FeatureMap );
            _lambda = clf._trainingParameters.Lambda;
            _featureResolution = clf._trainingParameters.FeatureMap.FeatureResolution;
        }

        /// <summary>
        /// Format preprocessing code.
        /// </summary>
        /// <param name="input">String with invalid characters.</param>
        /// <returns>Preprocessing code.</returns>
        public static string FormatPreprocessingCode( string input )
        {
            // Unlike the setter, this drops invalid characters and truncates to 15 characters
            // instead of throwing. For example, "P-A-S+x" becomes "pas+". input must not be null.
            string val = input.ToLower();
            string preproCode = string.Empty;
            foreach ( char c in val )
            {
                if ( PreprocessingValidCharacters.Contains( c ) && ( preproCode.Length < PreprocessingMaxLength ) )
                    preproCode += c.ToString();
            }
            return preproCode;
        }

        /// <summary>
        /// Keys for _callbackHandles, one per native callback.
        /// </summary>
        private enum ReportType
        {
            StartProgress = 0,
            Progress = 1,
            ReleaseProgress = 2,
        }
    }
}
