namespace Evtetix.Cvb.Minos {
    using System;
    
    /// <summary>
    /// Provides data for the <see cref="Evtetix.Cvb.Minos.TrainingSet.ImageRemoved">ImageRemoved</see> event.
    /// </summary>
    public class ImageRemovedEventArgs : EventArgs {

        internal ImageRemovedEventArgs(Image img) {
            // This holds the Image object itself rather than any information about it.
            this.RemovedImage = img;
        }

        /// <summary>
        /// Gets the image that is about to be removed from the training set.
        /// </summary>
        public Image RemovedImage { get; private set; }
    }
}
