namespace Evtetix.Cvb.Minos {
    using System;
    
    /// <summary>
    /// Provides data for the <see cref="Evtetix.Cvb.Minos.TrainingSet.ConsistencyCheck">ConsistencyCheck</see> event.
    /// </summary>
    public class ConsistencyCheckEventArgs : EventArgs {
        private readonly int linesToDo_;
        private readonly TrainingSet.ImageInfo mtsImage_;
        private readonly TrainingSet.ModelInfo mtsModel_;

        /// <summary>
        /// Native image and model pointers are mapped back to the set's own entries. A pointer not
        /// found in the set leaves the matching property null.
        /// </summary>
        internal ConsistencyCheckEventArgs(int linesToDo, IntPtr mtsImage, IntPtr mtsModel, TrainingSet mts) {
            this.linesToDo_ = linesToDo;
            // Continue starts as true, so the check only stops when a handler sets it to false.
            this.Continue = true;
            this.mtsImage_ = null;
            this.mtsModel_ = null;

            int index = mts.Images.IndexOf(mtsImage);
            if(index >= 0) {
                this.mtsImage_ = mts.Images[index];
            }
            index = mts.Models.IndexOf(mtsModel);
            if(index >= 0) {
                this.mtsModel_ = mts.Models[index];
            }
        }

        /// <summary>
        /// Gets the number of lines to be done (decreasing) for finishing the current batch. 
        /// </summary>
        public int LinesToBeDone {
            get { return this.linesToDo_; }
        }

        /// <summary>
        /// Gets the current Image info in the MTS that we're processing (right now).
        /// </summary>
        public TrainingSet.ImageInfo Image {
            get { return this.mtsImage_; }
        }

        /// <summary>
        /// Gets the current Model info in the MTS that we're processing (right now).
        /// </summary>
        public TrainingSet.ModelInfo Model {
            get { return this.mtsModel_; }
        }

        /// <summary>
        /// Indicates whether the consistency check should proceed or end.
        /// </summary>
        public bool Continue { get; set; }
    }
}
