namespace Evtetix.Cvb.Minos {
    using System;

    /// <summary>
    /// Provides data for the <see cref="Evtetix.Cvb.Minos.ClassifierFactory.LearnProgress">LearnProgress</see> event.
    /// </summary>
    public sealed class LearnProgressEventArgs : EventArgs {
        private readonly TrainingSet.InstanceInfo instance_;
        private readonly int currentInstance_;
        private readonly int totalInstances_;
        private readonly int correctInstances_;

        internal LearnProgressEventArgs(TrainingSet.InstanceInfo instance, int currentIndex, int total, int correct) {
            // Continue starts as true, so a handler that leaves it alone lets learning proceed.
            // Only setting it to false stops the run.
            this.Continue = true; // by default: continue
            this.instance_ = instance;
            this.currentInstance_ = currentIndex;
            this.totalInstances_ = total;
            this.correctInstances_ = correct;
        }

        /// <summary>
        /// Indicates whether the learning process should continue or should end (that is, continue or discard the classifier).
        /// </summary>
        /// <remarks>
        /// There are several reasons why you would want to interrupt the learning process:<br/>
        /// - you found an error in the training set<br/>
        /// - the learning process takes too long<br/>
        /// Set this to false to quit the process.
        /// </remarks>
        public bool Continue { get; set; }

        /// <summary>
        /// Gets the <see cref="Evtetix.Cvb.Minos.TrainingSet.InstanceInfo">Instance</see> that currently is processed.
        /// </summary>
        public TrainingSet.InstanceInfo Instance {
            get { return this.instance_; }
        }

        /// <summary>
        /// Gets the zero-based index of the <see cref="Evtetix.Cvb.Minos.TrainingSet.InstanceInfo">Instance</see> that currently is processed.
        /// </summary>
        public int CurrentInstanceIndex {
            get { return this.currentInstance_; }
        }

        /// <summary>
        /// Gets the overall number of instances in the training set.
        /// </summary>
        public int TotalInstances {
            get { return this.totalInstances_; }
        }

        /// <summary>
        /// Gets the overall number of correct predictions over all instances.
        /// </summary>
        public int CorrectInstances {
            get { return this.correctInstances_; }
        }
    }
}
