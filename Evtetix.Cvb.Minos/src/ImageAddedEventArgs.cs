namespace Evtetix.Cvb.Minos {
    using System;
    
    /// <summary>
    /// Provides additional data for the <see cref="Evtetix.Cvb.Minos.TrainingSet.ImageAdded">ImageAdded</see> event.
    /// </summary>
    public class ImageAddedEventArgs : EventArgs {
        internal ImageAddedEventArgs(TrainingSet.ImageInfo img) {
            // The image info is stored as given, without any copy.
            this.NewImage = img;
        }

        /// <summary>
        /// Gets the new image to be added to the training set.
        /// </summary>
        public TrainingSet.ImageInfo NewImage { get; private set; }
    }
}
