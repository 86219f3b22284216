using Evtetix.Cvb;
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Minos {
    /// <summary>
    /// Type of callback routines that can be used to trap information about line processing.
    /// </summary>
    internal delegate bool CheckProgressCallback(
            IntPtr privateData,
            IntPtr currentImage,
            IntPtr currentModel,
            int linesToDo
            );

    /// <summary>
    /// Field order is the native memory layout: a leading pointer, 25 coefficients in five rows of
    /// five, then the offset.
    /// </summary>
    internal struct FilterDefinition {
        private readonly IntPtr reserved;

        /// <summary>
        /// Each row lists columns left-to-left, left, centre, right, right-to-right; the suffix
        /// marks the row, from top-top through centre to bottom-bottom.
        /// </summary>
        internal int cLLTT;
        internal int c0LTT;
        internal int c00TT;
        internal int c0RTT;
        internal int cRRTT;

        internal int cLL0T;
        internal int c0L0T;
        internal int c000T;
        internal int c0R0T;
        internal int cRR0T;

        internal int cLL00;
        internal int c0L00;
        internal int c0000;
        internal int c0R00;
        internal int cRR00;

        internal int cLL0B;
        internal int c0L0B;
        internal int c000B;
        internal int c0R0B;
        internal int cRR0B;

        internal int cLLBB;
        internal int c0LBB;
        internal int c00BB;
        internal int c0RBB;
        internal int cRRBB;

        internal int offset;
    }

    internal struct LearnControlData {
        internal int IndifferenceRadius;
        internal int NegativesDensity;
        internal int ContrastTrigger;
        internal int EnsembleSize;
        internal int Polydromy;
        internal int MinPairFeatures;

        /// <summary>
        /// Fixed-length inline block; marshalling needs the array to hold exactly 92 elements, or
        /// the structure layout handed to the native engine will not match.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 92)]
        internal int[] Reserved;
        internal IntPtr PrivateData;

        /// <summary>
        /// The delegate is marshalled as a function pointer; it stays valid only while the managed
        /// delegate is reachable, so the caller must keep a reference for as long as the engine may
        /// call it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        internal LearnProgress ShowProgress;
    }

    internal delegate bool LearnProgress(IntPtr privateData, IntPtr instance, int total, int correct, int current);


    /// <summary>
    /// Underlying values are 0 and 1 in declaration order, so reordering these members changes what
    /// the native engine receives.
    /// </summary>
    public enum QualityFeedback {
        Unnormalized,
        Normalized,
    }


    public enum ReadMode {
        ReturnFirstPosition,
        ReturnLastPosition
    }

    /// <summary>
    /// Type of callback routines that can be used to trap information about line processing.
    /// </summary>
    internal delegate bool ScanCallback(IntPtr privateData, int linesToDo);

    /// <summary>
    /// Operation code to specify how closely a pattern must match exactly.
    /// </summary>
    public enum SearchMode {
        /// <summary>
        /// Locates just the first occurence of a match, independent of its score.
        /// </summary>
        FindFirst,
        /// <summary>
        /// Locates the best match in the image data that is represented by a whole-number pixel coordinate.
        /// </summary>
        FindBest,
        /// <summary>
        /// Locates the best match in the image data, while computing a subpixel position at which the pattern must be placed in order to get the highest score. This does need more time, though.
        /// </summary>
        FindBestSubPixel
    }
}
