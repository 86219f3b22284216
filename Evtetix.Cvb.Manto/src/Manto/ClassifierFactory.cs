/*
 * Configures and runs native learning of a classifier from a sample image list. The property
 * setters check and store the generation settings. Learn checks the feature window against the
 * preprocessing code, writes the instance-generation, symmetry, rotation and translation settings
 * into the image list handle, and then calls the native learner. During learning the native side
 * calls NativeMantoNotify, which raises a LearnProgress event for each report and lets subscribers
 * stop the run. The shared learningInterrupted_ flag carries that stop request back to Learn,
 * which then discards any result and returns null.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Evtetix.Cvb.Manto.Properties;

namespace Evtetix.Cvb.Manto
{
    public class ClassifierFactory
    {
        /// <summary>
        /// Carries one progress report to LearnProgress subscribers; setting Continue to false asks
        /// the native learner to stop.
        /// </summary>
        public sealed class LearnProgressEventArgs : EventArgs
        {
            private readonly double fractionDone_;
            private readonly LearnStage learnStage_;
        

            internal LearnProgressEventArgs(double fractionDone, LearnStage learnStage)
            {
                // Continue starts true, so a report that no handler changes lets learning go on.
                Continue = true;
                fractionDone_ = fractionDone;
                learnStage_ = learnStage;
            }

            public bool Continue { get; set; }

            public double FractionDone { get { return fractionDone_; } }

            public LearnStage LearnStage { get { return learnStage_; } }
        }

        /// <summary>
        /// NativeMantoNotify sets this when a handler refuses to continue, and Learn resets it
        /// before each native run and reads it afterwards to decide whether to discard the result.
        /// </summary>
        private bool learningInterrupted_ = false;
        /// <summary>
        /// Holding the delegate in a field keeps it reachable for as long as the factory lives, so
        /// the native learner never calls into a collected delegate.
        /// </summary>
        private MantoNotifyCallback learnProgressCallback_;


        public event EventHandler<LearnProgressEventArgs> LearnProgress;

        #region Fields
        
	
        private InstanceGeneration instanceGeneration_;
        public const InstanceGeneration InstanceGenerationDefault = InstanceGeneration.Random;

        private int samplesPerImage_;
        public const int SamplesPerImageDefault = 1;

        private Symmetries symmetries_;
        public const Symmetries SymmetriesDefault = Symmetries.Identity;

        private int rotationRange_;
        public const int RotationRangeDefault = 0;

        private Point2D translationRange_;
        public static readonly Point2D TranslationRangeDefault = new Point2D(0, 0);
        
        private string preprocessingCode_;
        public readonly string PreprocessingCodeDefault = string.Empty;

        private DecisionBoundary boundary_;
        public DecisionBoundary BOUNDARYDEFAULT;
        #endregion Fields

        #region Constructor(s)
        
        public ClassifierFactory()
        {
            Init();
        }
        
        #endregion Constructor(s)

        #region Private Methods

        private void Init()
        {
            // Created once per factory and passed to every native learning call.
            learnProgressCallback_ = new MantoNotifyCallback(NativeMantoNotify);

            instanceGeneration_ = InstanceGeneration.Random;
            samplesPerImage_ = SamplesPerImageDefault;
            symmetries_ = Symmetries.Identity;
            rotationRange_ = RotationRangeDefault;
            translationRange_ =  TranslationRangeDefault;
            preprocessingCode_ = PreprocessingCodeDefault;
            boundary_ = BOUNDARYDEFAULT;
        }

        #endregion Private Methods
        #region Public Methods
        /// <summary>
        /// Returns null when native learning fails or is stopped through LearnProgress, and
        /// learnResult then stays 0. On success the new handle is wrapped in a Classifier and
        /// learnResult is read back from it.
        /// </summary>
        public Classifier Learn(SampleImageList sampleImageList, out double learnResult)
        {
            if (sampleImageList == null)
            {
                throw new ArgumentNullException("sampleImageList");
            }
            if (sampleImageList.IsDisposed)
            {
                throw new ObjectDisposedException(String.Format(Messages.GenericObjectDisposed,
                    typeof(SampleImageList).Name));
            }
            // safe default
            learnResult = 0;

            // divisibility tests
            int preprocessingDivisor = 1 << preprocessingCode_.Length;
            // Both sides of the feature window must divide by 2 raised to the code length. Code
            // "AAP" gives 8, so a width of 64 passes and a width of 60 fails. An empty code gives
            // 1, which always passes.
            if (sampleImageList.FeatureWindowSize.Width % preprocessingDivisor != 0)
            {
                throw new ArgumentException(
                    String.Format(Messages.IncompatiblePreprocessingCode,
                    preprocessingCode_,
                    "width",
                    sampleImageList.FeatureWindowSize.Width));
            }
            if (sampleImageList.FeatureWindowSize.Height % preprocessingDivisor != 0)
            {
                throw new ArgumentException(
                    String.Format(Messages.IncompatiblePreprocessingCode,
                    preprocessingCode_,
                    "height",
                    sampleImageList.FeatureWindowSize.Height));
            }
            // prepare image list
            switch (instanceGeneration_)
            {
                // Random generation only tells the list how many samples to draw per image.
                case (InstanceGeneration.Random):
                    MantoLib.SetImageListSamplesPerImage(sampleImageList.Handle, samplesPerImage_);
                    break;
                // Deterministic generation splits samplesPerImage_ across symmetry, translation
                // and rotation, then turns the per-operation counts into step sizes.
                case (InstanceGeneration.Deterministic):
                    // distribute the samples per image to different parameters
                    int samplesPerOperation = samplesPerImage_ / 3;
                    int numOfSymmetricOp = samplesPerOperation;
                    int numOfTranslateOp = samplesPerOperation;
                    int numOfRotationOp = samplesPerOperation;

                    int remainder = samplesPerImage_ % 3;
                    // A remainder of 1 goes to rotation; a remainder of 2 goes to translation and
                    // symmetry. For example, 5 samples give 1 each plus one extra for translation
                    // and symmetry, so translation gets 2 and rotation gets 1.
                    switch (remainder)
                    {
                        case 1:
                            numOfRotationOp += 1;
                            break;
                        case 2:
                            numOfTranslateOp += 1;
                            numOfSymmetricOp += 1;
                            break;
                    }

                    // Each step is the range divided by its count. A TranslationRange X of 10 over
                    // 2 translation samples gives dX 5. With a count of 0, as happens with a
                    // single sample, the step is 1.
                    int dX = numOfTranslateOp > 0 ? TranslationRange.X / numOfTranslateOp : 1;
                    int dY = numOfTranslateOp > 0 ? TranslationRange.Y / numOfTranslateOp : 1;
                    int dA = numOfRotationOp > 0 ? RotationRange / numOfRotationOp : 1;

                    // Steps are at least 1, so a range of 0, or a range smaller than its count
                    // such as 3 over 4, still gives a step of 1.
                    if (dX <= 0) dX = 1;
                    if (dY <= 0) dY = 1;
                    if (dA <= 0) dA = 1;

                    MantoLib.SetImageListEnumeration(sampleImageList.Handle,dX,dY,dA);

                    break;
            }

            // Each symmetry flag set in symmetries_ becomes one boolean argument.
            MantoLib.SetImageListSymmetries(
                sampleImageList.Handle,
                (symmetries_ & Symmetries.Identity) != 0,
                (symmetries_ & Symmetries.MirrorX) != 0,
                (symmetries_ & Symmetries.MirrorY) != 0,
                (symmetries_ & Symmetries.MirrorXY) != 0);
            
            MantoLib.SetImageListDAlpha(sampleImageList.Handle, rotationRange_);
            // The rotation and translation ranges are capped by the list's own maxima. The
            // rotation limit is rounded to whole degrees, so a range of 30 against a maximum of
            // 12.6 degrees gives 13.
            MantoLib.SetImageListDAlpha(sampleImageList.Handle,
                Math.Min(rotationRange_, (int)Math.Round(sampleImageList.MaxRotation.Deg)));
            MantoLib.SetImageListDX(sampleImageList.Handle,
                Math.Min(translationRange_.X, sampleImageList.MaxTranslation.X));
            MantoLib.SetImageListDY(sampleImageList.Handle,
                Math.Min(translationRange_.Y, sampleImageList.MaxTranslation.Y));
            // learn classifier
            IntPtr tempMCHandle;
            // Reset here so that a stop request from an earlier run does not discard this one.
            learningInterrupted_ = false;
            // The boundary setting is passed as its integer value, and progress reports come back
            // through learnProgressCallback_.
            bool ok = MantoLib.CreateMCFromImageList(
                sampleImageList.Handle,
                preprocessingCode_,
                learnProgressCallback_,
                IntPtr.Zero, (int)boundary_, out tempMCHandle);
            // special case learning interruption
            if (learningInterrupted_)
            {
                ok = false;
                // A stopped run may still have produced a handle; it is released here because no
                // Classifier will own it.
                if (tempMCHandle != IntPtr.Zero)
                {
                    MantoLib.ReleaseMC(tempMCHandle);
                }
            }
            if (!ok)
            {
                return null;
            }
            // wrap the temporary handle with a classifier
            var result = new Classifier(tempMCHandle);
            // The learn result is read through the handle after the Classifier has taken it over.
            learnResult = MantoLib.GetMCLearnResult(result.Handle);
            return result;
        }
        #endregion Public Methods

        #region Callbacks
        /// <summary>
        /// Maps the native state to a LearnStage: Learning becomes Preprocessing, SearchAll becomes
        /// Learning, and every other state becomes Unknown.
        /// </summary>
        private bool NativeMantoNotify(IntPtr pPrivate, MantoNotifyData notifyRec)
        {
            LearnStage learnStage = LearnStage.Unknown;
            switch (notifyRec.State)
            {
                case (LearnState.Learning):
                    learnStage = LearnStage.Preprocessing;
                    break;
                case (LearnState.SearchAll):
                    learnStage = LearnStage.Learning;
                    break;
            }

            var args = new LearnProgressEventArgs(notifyRec.FractionDone, learnStage);

            // All handlers share one args object, so the Continue value left by the last handler
            // decides; with no handlers, learning continues.
            LearnProgress?.Invoke(this, args);
            if (!args.Continue)
            {
                // The flag lets Learn treat the run as stopped even if the native call still
                // returns success.
                learningInterrupted_ = true;
            }
            return args.Continue;
        }
        #endregion Callbacks

        #region Interface
        #region Mantopublic
        #region Properties
        
        [Category ( "Manto" ),
        Description( "Defines the approach to be taken to additional instance generation during the learning phase." )]
        public InstanceGeneration InstanceGeneration
        {
            get { return instanceGeneration_; } 
            set {	
			     instanceGeneration_ = value; 
		        }
        }

        [Category ( "Manto" ),
        Description( "Defines how many samples should be used during learning per sample in the image list." +
        " Use with caution as hight values here will drastically increate memory consumption during the learning phase.")]
        public int SamplesPerImage
        {
            get { return samplesPerImage_; } 
            set {	
			     // Accepts any value of 1 or more; in deterministic mode Learn splits the value
			     // three ways.
			     if (value < 1)
			     {
			        throw new ArgumentException( 
					        string.Format( 
							        Messages.UnsupportedValue, 
							        value, 
							        ">0" ));
                 }

				 samplesPerImage_ = value; 
		            }
        }

        [Category ( "Manto" ),
        Description( "Symmetries to apply during the learning phase." )]
        public Symmetries Symmetries
        {
            get { return symmetries_; } 
            set {	
			     // Only Symmetries.None is rejected; every other combination is stored as given.
			     if (value == Symmetries.None)
			     {
			        throw new ArgumentException( 
					        string.Format( 
							        Messages.UnsupportedValue, 
							        "Symmetries.None", 
							        string.Empty ));
                 }

				 symmetries_ = value; 
		            }
        }

        [Category ( "Manto" ),
        Description( "Valid range of rotations to be applied in the additional instance generation (measured in degrees)." )]
        public int RotationRange
        {
            get { return rotationRange_; } 
            set {	
			     // Accepts 0 to 180 degrees, both ends included.
			     if ((value < 0) || (value > 180))
			     {
			        throw new ArgumentException( 
					        string.Format( 
							        Messages.ValueOutOfRange, 
							        0, 
							        "RotationRange", 
							        180 
							        ));
                 }

				 rotationRange_ = value; 
		            }
        }

        [Category ( "Manto" ),
        Description( "Valid range of translations to be applied in the additional instance generation." )]
        public Point2D TranslationRange
        {
            get { return translationRange_; } 
            set {	
			     // Both components must be non-negative; Learn later caps them by the sample
			     // list's maximum translation.
			     if ((value.X < 0) || (value.Y < 0))
			     {
			        throw new ArgumentException( 
					        string.Format( 
							        Messages.UnsupportedValue, 
							        "x >= 0, y >= 0" ));
                 }

				 translationRange_ = value; 
		            }
        }

        [Category ( "Manto" ),
        Description( "Preprocessing code with which to learn the classifier." )]
        public string PreprocessingCode
        {
            get { return preprocessingCode_; } 
            set {	
			     if (value == null)
			     {
			        throw new ArgumentNullException("PreprocessingCode");
			     }
			     // The code is stored upper-cased, so "aap" becomes "AAP", and an empty string is
			     // accepted.
			     string workCode = value.ToUpper();
			     int onesCount = 0;
			     int blurCount = 0;
			     for (var i = 0; i < workCode.Length; i++)
			     {
			        if (workCode[i] == 'A') onesCount += 1;
			        else if (workCode[i] == 'P') blurCount += 1;
			     }
			     // Any character other than A or P leaves the two counts short of the length.
			     if ((onesCount + blurCount) != workCode.Length)
			     {
			        throw new ArgumentException(
					        String.Format(Messages.InvalidCharsInPreprocessingCode, workCode));
			     }

			     preprocessingCode_ = workCode; 
		    }
        }

        [Category("Manto"),
        Description("Decision boundary setting with which to learn the classifier.")]
        public DecisionBoundary Boundary
        {
            get { return boundary_; }
            set
            {
                // Stored without checks; Learn passes it to the native learner as an int.
                boundary_ = value;
            }
        }
        #endregion Properties
        #endregion Mantopublic
        #endregion Interface    

    }
}
