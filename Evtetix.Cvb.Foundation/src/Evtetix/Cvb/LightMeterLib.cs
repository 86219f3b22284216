/*
 * Declares the P/Invoke entry points of the native LightMeter library, which configures image
 * areas and returns pixel statistics for each plane. LMCreate writes a handle to its out
 * parameter, every other function takes that handle first, and LMDestroy releases it. Settings
 * such as area, flags and density, and results such as statistics, data buffers and histogram
 * entries, are addressed by a plane index. Image, dimension, stopwatch and execute calls act on
 * the whole handle. Every function returns an int status, and LMGetLastMessageString copies the
 * last message text into a buffer supplied by the caller.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity removes the runtime's security stack walk from each call into
    /// these imports.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class LightMeterLib
    {
        /// <summary>
        /// The library name has no extension, so the runtime adds the platform suffix (for example
        /// LightMeter.dll on Windows) and loads the library on the first call to any import.
        /// </summary>
        public const string LMLIB = "LightMeter";

        [DllImport(LMLIB, EntryPoint = "LMCreate")]
        public static extern int LMCreate(out IntPtr lmh);

        [DllImport(LMLIB, EntryPoint = "LMDestroy")]
        public static extern int LMDestroy(IntPtr lmh);

        /// <summary>
        /// The StringBuilder is marshalled as an ANSI (LPStr) buffer that the native side writes
        /// into, so its Capacity should be at least the value passed in maxLength. maxLength is
        /// pointer-sized, for example new IntPtr(sb.Capacity).
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetLastMessageString")]
        public static extern int LMGetLastMessageString(IntPtr lmh,
        [MarshalAs(UnmanagedType.LPStr)] StringBuilder message,
        IntPtr maxLength);

        /// <summary>
        /// Writes one timing value, chosen by index, into stopWatch. This call takes no plane
        /// index.
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetStopWatch")]
        public static extern int LMGetStopWatch(IntPtr lmh, int index, out double stopWatch);


        [DllImport(LMLIB, EntryPoint = "LMExecute")]
        public static extern int LMExecute(IntPtr lmh);

        [DllImport(LMLIB, EntryPoint = "LMGetImage")]
        public static extern int LMGetImage(IntPtr lmh, out IntPtr image);

        [DllImport(LMLIB, EntryPoint = "LMSetImage")]
        public static extern int LMSetImage(IntPtr lmh, IntPtr Image);

        /// <summary>
        /// Area2D comes back through out here and is passed by value to LMSetArea, so the struct's
        /// field layout must match the one the native side expects.
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetArea")]
        public static extern int LMGetArea(IntPtr lmh, int planeIndex, out Area2D area);

        [DllImport(LMLIB, EntryPoint = "LMSetArea")]
        public static extern int LMSetArea(IntPtr lmh, int planeIndex, Area2D Area);

        /// <summary>
        /// The bool parameters in these imports use default P/Invoke marshalling, which is a 4-byte
        /// Win32 BOOL: 0 reads as false and any nonzero value as true.
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetUseCSFlag")]
        public static extern int LMGetUseCSFlag(IntPtr lmh, int planeIndex, out bool useCSFlag);

        [DllImport(LMLIB, EntryPoint = "LMSetUseCSFlag")]
        public static extern int LMSetUseCSFlag(IntPtr lmh, int planeIndex, bool useCSFlag);

        [DllImport(LMLIB, EntryPoint = "LMGetResetCSFlag")]
        public static extern int LMGetResetCSFlag(IntPtr lmh, out bool resetCSFlag);

        [DllImport(LMLIB, EntryPoint = "LMSetResetCSFlag")]
        public static extern int LMSetResetCSFlag(IntPtr lmh, bool resetCSFlag);

        [DllImport(LMLIB, EntryPoint = "LMGetEntireImageFlag")]
        public static extern int LMGetEntireImageFlag(IntPtr lmh, int planeIndex, out bool entireImageFlag);

        [DllImport(LMLIB, EntryPoint = "LMSetEntireImageFlag")]
        public static extern int LMSetEntireImageFlag(IntPtr lmh, int planeIndex, bool lEntireImageFlag);

        /// <summary>
        /// The buffer pointer, its entry size and its entry count all come back as pointer-sized
        /// IntPtr values. Convert them with ToInt64(); for example, an IntPtr holding 256 yields
        /// 256L.
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetDataBuffer")]
        public static extern int LMGetDataBuffer(IntPtr lmh, int planeIndex, out IntPtr dataBuffer);

        [DllImport(LMLIB, EntryPoint = "LMGetDataBufferEntrySize")]
        public static extern int LMGetDataBufferEntrySize(IntPtr lmh, int planeIndex, out IntPtr dataBufferEntrySize);

        [DllImport(LMLIB, EntryPoint = "LMGetDataBufferEntries")]
        public static extern int LMGetDataBufferEntries(IntPtr lmh, int planeIndex, out IntPtr numDataBufferEntries);

        [DllImport(LMLIB, EntryPoint = "LMGetProcessFlag")]
        public static extern int LMGetProcessFlag(IntPtr lmh, int planeIndex, out bool processFlag);

        [DllImport(LMLIB, EntryPoint = "LMSetProcessFlag")]
        public static extern int LMSetProcessFlag(IntPtr lmh, int planeIndex, bool processFlag);

        /// <summary>
        /// Reads a value for the whole handle, with no plane index, unlike the per-plane getters
        /// around it.
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetDimension")]
        public static extern int LMGetDimension(IntPtr lmh, out int dimension);

        [DllImport(LMLIB, EntryPoint = "LMGetDataType")]
        public static extern int LMGetDataType(IntPtr lmh, int planeIndex, out int dataType);

        [DllImport(LMLIB, EntryPoint = "LMGetDensity")]
        public static extern int LMGetDensity(IntPtr lmh, int planeIndex, out int density);

        [DllImport(LMLIB, EntryPoint = "LMSetDensity")]
        public static extern int LMSetDensity(IntPtr lmh, int planeIndex, int density);

        [DllImport(LMLIB, EntryPoint = "LMGetStatisticTotal")]
        public static extern int LMGetStatisticTotal(IntPtr lmh, int planeIndex, out double total);

        [DllImport(LMLIB, EntryPoint = "LMGetStatisticMean")]
        public static extern int LMGetStatisticMean(IntPtr lmh, int planeIndex, out double mean);

        [DllImport(LMLIB, EntryPoint = "LMGetStatisticMode")]
        public static extern int LMGetStatisticMode(IntPtr lmh, int planeIndex, out double mode);

        [DllImport(LMLIB, EntryPoint = "LMGetStatisticMin")]
        public static extern int LMGetStatisticMin(IntPtr lmh, int planeIndex, out double min);

        [DllImport(LMLIB, EntryPoint = "LMGetStatisticMax")]
        public static extern int LMGetStatisticMax(IntPtr lmh, int planeIndex, out double max);

        [DllImport(LMLIB, EntryPoint = "LMGetStatisticVariance")]
        public static extern int LMGetStatisticVariance(IntPtr lmh, int planeIndex, out double variance);

        [DllImport(LMLIB, EntryPoint = "LMGetStatisticStdDev")]
        public static extern int LMGetStatisticStdDev(IntPtr lmh, int planeIndex, out double stdDev);

        /// <summary>
        /// The limits go in as ints and the count comes back as a double through pixelInLimits.
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetStatisticPixelInLimits")]
        public static extern int LMGetStatisticPixelInLimits(IntPtr lmh, int planeIndex, int lowerLimit, int upperLimit, out double pixelInLimits);

        /// <summary>
        /// entryIndex is pointer-sized like the data-buffer counts, so an int index i is passed as
        /// new IntPtr(i).
        /// </summary>
        [DllImport(LMLIB, EntryPoint = "LMGetSingleHistogramEntry")]
        public static extern int LMGetSingleHistogramEntry(IntPtr lmh, int planeIndex, IntPtr entryIndex, out double numPixels);
    }
}
