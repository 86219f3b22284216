namespace Evtetix.Cvb.Minos {
    using System;
    
    /// <summary>
    /// Provides additional data for the <see cref="Evtetix.Cvb.Minos.TrainingSet.ModelAdded">ModelAdded</see> event.
    /// </summary>
    public class ModelAddedEventArgs : EventArgs {
        internal ModelAddedEventArgs(TrainingSet.ModelInfo mdl) {
            // The model info is stored as given, without any copy.
            this.NewModel = mdl;
        }

        /// <summary>
        /// Gets the new model to be added to the training set.
        /// </summary>
        public TrainingSet.ModelInfo NewModel { get; private set; }
    }
}
