/*
 * Record that native code passes by value to the learning progress callback; sequential layout
 * fixes its field order.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct LearnNotifyData
    {
        public Int32  TrialNr;

        public LearnState State;

        public Int32 FalsePositivesCount;

        public SearchResult SearchResults;

        /// <summary>
        /// Nine reserved integers, included so the layout matches the native record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        internal Int32[] Reserved;
    };
}
