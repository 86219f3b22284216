namespace Evtetix.Cvb.Minos {
    using System;
    
    /// <summary>
    /// Provides data for the <see cref="Evtetix.Cvb.Minos.TrainingSet.ModelRemoved">ModelRemoved</see> event.
    /// </summary>
    public class ModelRemovedEventArgs : EventArgs {
        internal ModelRemovedEventArgs(TrainingSet.ModelInfo mdl) {
            // Name, window and origin are read while the model is still part of the set, instead
            // of keeping a reference to the model itself.
            this.Name = mdl.Name;
            this.FeatureWindow = mdl.FeatureWindow;
            this.Origin = mdl.Origin.ToPoint2D();
        }

        /// <summary>
        /// Gets the name of the model that is about to be removed from the training set.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the feature window of the model that is about to be removed from the training set.
        /// </summary>
        public Rect FeatureWindow { get; private set; }

        /// <summary>
        /// Gets the origin of the model that is about to be removed from the training set.
        /// </summary>
        public Point2D Origin { get; private set; }
    }
}
