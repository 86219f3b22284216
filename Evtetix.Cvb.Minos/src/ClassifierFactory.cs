namespace Evtetix.Cvb.Minos {
    using System;
    using System.ComponentModel;
    using Evtetix.Cvb.Minos.Properties;
    using Evtetix.Cvb.Runtime.InteropServices;
    
    /// <summary>
    /// A factory class to create instances of Evtetix.Cvb.Minos <see cref="Evtetix.Cvb.Minos.Classifier">Classifier</see>.
    /// </summary>
    /// <remarks>
    /// The following parameters may have a significant effect on learning time, recognition time and recognition accuracy 
    /// and are available as settable properties:<br/>
    /// - IndifferenceRadius<br/>
    /// - NegativesDensity<br/>
    /// - MinPairFeatures and<br/>
    /// - ContrastTrigger<br/>
    /// Refer to the Evtetix.Cvb.Minos documentation for a detailed description on these parameters!
    /// </remarks>
    public class ClassifierFactory {
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.ClassifierFactory.IndifferenceRadius">IndifferenceRadius</see> parameter.
        /// </summary>
        public const int IndifferenceRadiusDefault = 6;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.ClassifierFactory.NegativesDensity">NegativesDensity</see> parameter.
        /// </summary>
        public const double NegativesDensityDefault = 1.0;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.ClassifierFactory.ContrastTrigger">ContrastTrigger</see> parameter.
        /// </summary>
        public const int ContrastTriggerDefault = 8;
        /// <summary>
        /// These defaults have no public setter counterpart, but they are still sent to the native
        /// learner.
        /// </summary>
        internal const int EnsembleSizeDefault = 15;
        internal const int PolydromyDefault = 2;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.ClassifierFactory.MinPairFeatures">MinPairFeatures</see> parameter.
        /// </summary>
        public const int MinPairFeaturesDefault = 20;
        /// <summary>
        /// These are applied to every newly learned classifier before it is handed out.
        /// </summary>
        internal const int ClfQualityMeasureDefault = 1;
        internal const double ThresholdDefault = 0.6;
        private bool _wasInterrupted = false;
        private TrainingSet _currentlyProcessed;
        private LearnProgress _learnProgressCallback;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ClassifierFactory() {
            // A parameterless construction always starts from the public defaults.
            Init();
        }

        private void Init() {
            // The delegate is kept in a field so that it stays reachable while native code holds
            // the callback pointer during learning. A delegate that had only been passed inline
            // could be garbage-collected mid-call.
            this._learnProgressCallback = new LearnProgress(NativeLearnProgress);
            indifferenceRadius_ = IndifferenceRadiusDefault;
            negativesDensity_ = NegativesDensityDefault;
            contrastTrigger_ = ContrastTriggerDefault;
            ensembleSize_ = EnsembleSizeDefault;
            polyDromy_ = PolydromyDefault;
            minPairFeatures_ = MinPairFeaturesDefault;
        }

        /// <summary>
        /// Learns a Evtetix.Cvb.Minos classifier from a set of positive object examples.
        /// </summary>
        /// <param name="trainingSet"><see cref="Evtetix.Cvb.Minos.TrainingSet">TrainingSet</see> used to learn the Minos classifier.</param>
        /// <returns>A learned <see cref="Evtetix.Cvb.Minos.Classifier">Minos classifier.</see></returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="trainingSet"/> is a null reference.</exception>
        /// <exception cref="CvbException">Thrown if the classifier could not be learned.</exception>
        public Classifier Learn(TrainingSet trainingSet) {
            // Null and disposed checks come first, before any native state or progress fields are
            // touched.
            if(trainingSet == null) {
                throw new ArgumentNullException("trainingSet");
            }
            if(trainingSet.IsDisposed) {
                throw new ObjectDisposedException(String.Format(Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            }

            LearnControlData lcs = new LearnControlData();
            lcs.IndifferenceRadius = this.IndifferenceRadius;
            // The native learner expects thousandths. For example, 0.5 becomes 500 and the default
            // 1.0 becomes 1000.
            lcs.NegativesDensity = (int)(this.NegativesDensity * 1000.0);
            lcs.ContrastTrigger = this.ContrastTrigger;
            lcs.EnsembleSize = this.EnsembleSize;
            lcs.Polydromy = this.Polydromy;
            lcs.MinPairFeatures = this.MinPairFeatures;
            lcs.PrivateData = new IntPtr(1);
            lcs.ShowProgress = this._learnProgressCallback;
            IntPtr clfHandle = IntPtr.Zero;

            // The progress callback maps native instance pointers back through this set, so it
            // must be assigned before learning starts. The interrupt flag is reset so that a
            // cancel from an earlier run does not discard this one.
            _currentlyProcessed = trainingSet;
            _wasInterrupted = false;
            // The wide-string or ANSI variant is chosen by UnmanagedStringCall. Both take the same
            // arguments.
            StringUtilities.UnmanagedStringCall(
                () => MinosLib.LearnCLFFromMTSW(trainingSet.Handle, trainingSet.FileName, lcs, out clfHandle),
                () => MinosLib.LearnCLFFromMTS(trainingSet.Handle, trainingSet.FileName, lcs, out clfHandle)
                );
            _currentlyProcessed = null;
            // A zero handle is checked before the interrupt flag, so a failed run throws even if
            // it was cancelled.
            if(clfHandle == IntPtr.Zero) {
                throw new CvbException(Messages.ClassifierLearningFailed);
            }
            // A cancelled run still produces a classifier. It is released here and the caller
            // receives null rather than an exception.
            if(_wasInterrupted) {
                // user interrupted the learning process -> release the classifier
                MinosLib.ReleaseClf(ref clfHandle);
                return null;
            }
            if(clfHandle != IntPtr.Zero) {
                // set appropriate quality and threshold
                MinosLib.SetCLFQualityType(clfHandle, ClfQualityMeasureDefault);
                MinosLib.SetCLFThreshold(clfHandle, ThresholdDefault);
            }
            return new Classifier(clfHandle);
        }

        /// <summary>
        /// Eventhandler for progress information during learning.
        /// </summary>
        /// <param name="pPrivate">Pointer to private data.</param>
        /// <param name="instance">Pointer to a learning sample. Can be null or zero if the sample was automatically extracted and has no information in the mts.</param>
        /// <param name="total">Total number of learning samples in the training set.</param>
        /// <param name="correct">Total number of correct results.</param>
        /// <param name="current">Index of the sample currently used.</param>
        /// <returns>True to indicate termination of the learning process, false otherwise.</returns>
        private bool NativeLearnProgress(IntPtr pPrivate, IntPtr instance, int total, int correct, int current) {
            // Instance stays null when the native pointer is zero, or when no instance in the set
            // has that handle, as happens for automatically extracted samples.
            TrainingSet.InstanceInfo info = null;
            if(instance != IntPtr.Zero) {
                // This is a linear search over all instances for every progress callback.
                foreach(TrainingSet.InstanceInfo instanceInfo in _currentlyProcessed.Instances) {
                    if(instanceInfo.nativeHandle_ == instance) {
                        info = instanceInfo;
                        break;
                    }
                }
            }
            // With no subscribers, the method returns false, so learning always runs to
            // completion.
            if(LearnProgress != null) {
                LearnProgressEventArgs args = new LearnProgressEventArgs(info, current, total, correct);
                LearnProgress(this, args);
                if(!args.Continue) {
                    _wasInterrupted = true;
                }
                // The return value is true to stop learning, which is the inverse of Continue.
                return !args.Continue;
            }
            return false;
        }

        /// <summary>
        /// Occurs when progress information during the learning process is available.
        /// </summary>
        public event EventHandler<LearnProgressEventArgs> LearnProgress;

        #region Properties

        private int indifferenceRadius_;
        /// <summary>
        /// Exclusion radius around model origins during the learning process.
        /// </summary>
        [Category("Minos"), Description("Minimum distance between a positive sample and the automatically extracted counter samples.")]
        public int IndifferenceRadius {
            get { return indifferenceRadius_; }
            set {
                // Zero is allowed here, whereas LearnParameters requires at least 1.
                if(value < 0) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, value, ">= 0"));
                }
                indifferenceRadius_ = value;
            }
        }

        private double negativesDensity_;
        /// <summary>
        /// Density to extract counter examples from the training set.
        /// </summary>
        [Category("Minos"), Description("Scan density with which to extract counter samples.")]
        public double NegativesDensity {
            get { return negativesDensity_; }
            set {
                // The value must be in the range 0..1 inclusive. Learn scales it by 1000.
                if(value < 0 || value > 1) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.ValueOutOfRange, 0.0, "NegativesDensity", 1.0));
                }
                negativesDensity_ = value;
            }
        }

        private int contrastTrigger_;
        /// <summary>
        /// Minimum contrast for Minos features.
        /// </summary>
        [Category("Minos"), Description("Minimum contrast for Minos features.")]
        public int ContrastTrigger {
            get { return contrastTrigger_; }
            set {
                // The accepted range is 1 to 254 inclusive.
                if(value < 1 || value > 254) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.ValueOutOfRange, 1, "ContrastTrigger", 254));
                }
                contrastTrigger_ = value;
            }
        }

        private int ensembleSize_;
        /// <summary>
        /// Number of randomly selected features to evaluate while generating each tree.
        /// </summary>
        [Category("Minos"), Description("Purpose unknown.")]
        internal int EnsembleSize {
            // No range check is applied. Any value is passed straight to the native learner.
            get { return ensembleSize_; }
            set { ensembleSize_ = value; }
        }

        private int polyDromy_;
        /// <summary>
        /// Reciprocal number of Minos tests along any given internal node before considering the node stable.
        /// </summary>
        [Category("Minos"), Description("Purpose unknown.")]
        internal int Polydromy {
            // No range check is applied. Any value is passed straight to the native learner.
            get { return polyDromy_; }
            set { polyDromy_ = value; }
        }
        
        private int minPairFeatures_;
        /// <summary>
        /// Minimum number of features to extract for each model when building a classifier.
        /// </summary>
        [Category("Minos"), Description("Minimum number of features to extract for each model when building a classifier.")]
        public int MinPairFeatures {
            get { return minPairFeatures_; }
            set {
                // Zero is accepted, and only negative values are rejected.
                if(value < 0) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, value, "> 0"));
                }
                minPairFeatures_ = value;
            }
        }
        #endregion Properties
    }
}
