namespace Evtetix.Cvb.Minos {
    using System;
    using System.ComponentModel;
    using Evtetix.Cvb.Minos.Properties;
    
    /// <summary>
    /// Container class for parameters to the Minos <see cref="Evtetix.Cvb.Minos.Classifier">learning</see> process.
    /// </summary>
    /// <remarks>
    /// The following parameters may have a significant effect on learning time, recognition time and recognition accuracy 
    /// and are available as settable properties:<br/>
    /// - NegativesDensity<br/>
    /// - EnsembleSize<br/>
    /// - Polydromy<br/>
    /// - MinFeatureCount and<br/>
    /// - ContrastTrigger<br/>
    /// Refer to the Evtetix.Cvb.Minos documentation for a detailed description on these parameters!
    /// </remarks>
    public class LearnParameters {
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.LearnParameters.IndifferenceRadius">IndifferenceRadius</see> parameter.
        /// </summary>
        public const int IndifferenceRadiusDefault = 6;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.LearnParameters.NegativesDensity">NegativesDensity</see> parameter.
        /// </summary>
        public const double NegativesDensityDefault = 1.0;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.LearnParameters.ContrastTrigger">ContrastTrigger</see> parameter.
        /// </summary>
        public const int ContrastTriggerDefault = 8;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.LearnParameters.EnsembleSize">EnsembleSize</see> parameter.
        /// </summary>
        public const int EnsembleSizeDefault = 15;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.LearnParameters.Polydromy">Polydromy</see> parameter.
        /// </summary>
        public const int PolydromyDefault = 2;
        /// <summary>
        /// Default value of the <see cref="Evtetix.Cvb.Minos.LearnParameters.MinFeatureCount">MinFeatureCount</see> parameter.
        /// </summary>
        public const int MinFeatureCountDefault = 50;
        private int minFeatureCount_ = MinFeatureCountDefault;
        private int polydromy_ = PolydromyDefault;
        private int ensembleSize_ = EnsembleSizeDefault;
        private int contrastTrigger_ = ContrastTriggerDefault;
        private int indifferenceRadius_ = IndifferenceRadiusDefault;
        private double negativesDensity_ = NegativesDensityDefault;

        /// <summary>
        /// Field initializers run before this body, so any field that is not assigned here keeps
        /// its default value. Values are copied without going through the property setters, so no
        /// range checks apply.
        /// </summary>
        internal LearnParameters(LearnControlData data) {
            this.indifferenceRadius_ = data.IndifferenceRadius;
            this.negativesDensity_ = data.NegativesDensity;
            this.contrastTrigger_ = data.ContrastTrigger;
            this.polydromy_ = data.Polydromy;
            this.ensembleSize_ = data.EnsembleSize;
            this.minFeatureCount_ = data.MinPairFeatures;
        }

        /// <summary>
        /// Number of randomly selected model pairs to extract features from when building a classifier.
        /// </summary>
        public int MinFeatureCount {
            get { return this.minFeatureCount_; }
            set {
                // The minimum is 1. Unlike ClassifierFactory.MinPairFeatures, zero is rejected
                // here.
                if(value < 1) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, value, "> 0"));
                }
                this.minFeatureCount_ = value;
            }
        }

        /// <summary>
        /// Reciprocal number of Minos tests along any given internal node before considering the node stable.
        /// </summary>
        /// <remarks>
        /// Reducing this parameter from its default value increases the learning time, increases the recognition accuracy, 
        /// and increases the time required to inspect an Area of Interest.
        /// </remarks>
        internal int Polydromy {
            get { return this.polydromy_; }
            set {
                // The minimum is 1.
                if(value < 1) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, value, "> 0"));
                }
                this.polydromy_ = value;
            }
        }

        /// <summary>
        /// Number of randomly selected features to evaluate while generating each tree.
        /// </summary>
        internal int EnsembleSize {
            get { return ensembleSize_; }
            set {
                // The minimum is 1.
                if(value < 1) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, value, "> 0"));
                }
                ensembleSize_ = value;
            }
        }

        /// <summary>
        /// Minimum contrast level Minos tests to consider trustworthy. 
        /// </summary>
        /// <remarks>
        /// If the contrast between mean pixel gray levels in the two feature lobe rectangles is lower, the measurement returned will 
        /// add "noise" to the learning process and may have a bad influence on the average recognition time, accuracy and/or 
        /// Area of Interest inspection time.
        /// </remarks>
        public int ContrastTrigger {
            get { return this.contrastTrigger_; }
            set {
                // The lower bound is 1, and there is no upper bound here, unlike the 254 limit in
                // ClassifierFactory.
                if(value < 1) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, value, "> 0"));
                }
                this.contrastTrigger_ = value;
            }
        }

        /// <summary>
        /// Minimum distance between a positive sample and the automatically extracted counter samples.
        /// </summary>
        public int IndifferenceRadius {
            get { return this.indifferenceRadius_; }
            set {
                // The minimum is 1. Unlike ClassifierFactory, zero is rejected here.
                if(value < 1) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, value, "> 0"));
                }
                this.indifferenceRadius_ = value;
            }
        }

        /// <summary>
        /// Scan density with which to extract counter samples.
        /// </summary>
        public double NegativesDensity {
            get { return this.negativesDensity_; }
            set {
                // The value must be in the range 0..1 inclusive.
                if(value < 0 || value > 1) {
                    throw new ArgumentOutOfRangeException(String.Format(Messages.ValueOutOfRange, 0.0, value, 1.0));
                }
                this.negativesDensity_ = value;
            }
        }
    }
}
