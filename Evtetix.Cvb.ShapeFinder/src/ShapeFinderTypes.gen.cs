using System;

namespace Evtetix.Cvb
{
    // Constants
    //==========

    namespace ShapeFinder2
    {
        /// <remarks/>
        public enum PrecisionMode : int
        {
            /// <remarks/>
            NoCorrelation = 0,

            /// <remarks/>
            CorrelationCoarse = 1,

            /// <remarks/>
            CorrelationFine = 2,
        }

        /// <remarks/>
        public enum ContrastMode : int
        {
            /// <remarks/>
            Normal = 0,

            /// <remarks/>
            Inverse = 1,
        }

        /// <remarks/>
        public enum CudaStatus : int
        {
            /// <remarks/>
            Default = 0,

            /// <remarks/>
            ForceDisable = 1,
        }
    }

    namespace ShapeFinder
    {
        /// <remarks/>
        public enum GradientType : int
        {
            /// <remarks/>
            Roberts = 0,

            /// <remarks/>
            Sobel = 1,
        }

        /// <summary>
        /// Mode to control timing and accuracy tradeoff in the search function.
        /// </summary>
        public enum PrecisionMode : int
        {
            /// <summary>Subpixel accuracy. Most exact mode, highest tradeoff.</summary>
            SubPixel = 0,
            /// <summary>
            /// High accuracy. Speed depends on image and feature contents.
            /// </summary>
            High = 1,
            /// <summary>Medium tradeoff between accuracy and speed</summary>
            Medium,
            /// <summary>Low accuracy. Fast search regardless of image contents.</summary>
            Low,
        }
    }



}
