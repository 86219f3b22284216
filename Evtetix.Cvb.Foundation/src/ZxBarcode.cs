namespace Evtetix.Cvb.Foundation
{
    using Evtetix.Cvb.Runtime.InteropServices;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>Provides methods for accessing the ZX Barcode Library.</summary>
    public static class ZxBarcode
    {
        #region Constants

        /// <summary>Maximum number of characters.</summary>
        private const int MaxNumCharacters = 7090;

        /// <summary>Format maximum number of characters.</summary>
        private const int FormatMaxNumCharacters = 128;

        #endregion

        #region Methods

        /// <summary>Performs a binarization and shows the binarized image of an <see cref="ImagePlane"/>.</summary>
        /// <param name="plane">Plane to be binarized.</param>
        /// <param name="aoi">Position(s) of the <see cref="ImagePlane"/> to binarize.</param>
        /// <param name="binarization">Type and threshold of the binarization.</param>
        /// <returns>Binarized plane.</returns>
        public static Image Binarize(ImagePlane plane, Rect aoi, ZxBarcodeBinarizationMode binarization)
        {
            // Checked before the native call, so a disposed image fails with a managed exception
            // instead of passing a stale handle.
            if (plane.Parent.IsDisposed)
                throw new ObjectDisposedException("Parent");

            // The returned handle is wrapped with ShareObject.Yes, which decides how the new Image
            // takes over ownership of the native binarized image.
            return Image.FromHandle(Processing.StandardProcessing<IntPtr>(plane.Parent,
                (out IntPtr x) => ZXBarcodeLib.ZXBinarize(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, (Int32)binarization, out x)),
                ShareObject.Yes);
        }

        /// <summary>Performs a binarization and shows the binarized image of an <see cref="ImagePlane"/>.</summary>
        /// <param name="plane">Plane to be binarized.</param>
        /// <param name="binarization">Type and threshold of the binarization.</param>
        /// <returns>Binarized plane.</returns>
        public static Image Binarize(ImagePlane plane, ZxBarcodeBinarizationMode binarization)
        {
            // The AOI defaults to the full bounds of the parent image.
            return Binarize(plane, plane.Parent.Bounds, binarization);
        }

        /// <summary>Performs a barcode detection on a single code on the <see cref="ImagePlane"/> with the given parameters.</summary>
        /// <param name="plane">Plane in which the barcode should be checked.</param>
        /// <param name="aoi">Position(s) of the <see cref="ImagePlane"/> to search.</param>
        /// <param name="binarization">Type and threshold of the binarization.</param>
        /// <param name="thoroughness">Detection refinement.</param>
        /// <param name="formatsToLookFor">Barcode symbology to look for.</param>
        /// <returns>Detection result.</returns>
        public static ZxBarcodeReadResult Read(ImagePlane plane, Rect aoi, ZxBarcodeBinarizationMode binarization, ZxBarcodeThoroughness thoroughness, ZxBarcodeSymbology formatsToLookFor)
        {
            // Same disposal guard as Binarize, done before any native work is started.
            if (plane.Parent.IsDisposed)
                throw new ObjectDisposedException("Parent");

            // The native call fills one NativeResult, and it is converted here only once
            // StandardProcessing has finished with the call's status.
            return new ZxBarcodeReadResult(Processing.StandardProcessing<NativeResult>(plane.Parent,
                (out NativeResult x) => ZXBarcodeLib.ZXReadCode(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, (Int32)binarization, (Int32)thoroughness, (Int32)formatsToLookFor, out x)));
        }

        /// <summary>Performs a barcode detection on a single code on the <see cref="ImagePlane"/> with the given parameters.</summary>
        /// <param name="plane">Plane in which the barcode should be checked.</param>
        /// <param name="binarization">Type and threshold of the binarization.</param>
        /// <param name="thoroughness">Detection refinement.</param>
        /// <param name="formatsToLookFor">Barcode symbology to look for.</param>
        /// <returns>Detection result.</returns>
        public static ZxBarcodeReadResult Read(ImagePlane plane, ZxBarcodeBinarizationMode binarization, ZxBarcodeThoroughness thoroughness, ZxBarcodeSymbology formatsToLookFor)
        {
            // Searches the full bounds of the parent image.
            return Read(plane, plane.Parent.Bounds, binarization, thoroughness, formatsToLookFor);
        }

        /// <summary>Performs a barcode detection on multiple codes on the <see cref="ImagePlane"/> with the given parameters.</summary>
        /// <param name="plane">Plane in which the barcode should be checked.</param>
        /// <param name="aoi">Position(s) of the <see cref="ImagePlane"/> to search.</param>
        /// <param name="binarization">Type and threshold of the binarization.</param>
        /// <param name="thoroughness">Detection refinement.</param>
        /// <param name="formatsToLookFor">Barcode symbology to look for.</param>
        /// <returns>Detection result.</returns>
        public static ZxBarcodeReadResult[] ReadMultiple(ImagePlane plane, Rect aoi, ZxBarcodeBinarizationMode binarization, ZxBarcodeThoroughness thoroughness, ZxBarcodeSymbology formatsToLookFor)
        {
            // Unmanaged size of one result, which is used both to size the buffer and as the
            // stride between entries.
            int size = Marshal.SizeOf(typeof(NativeResult));

            // Room for 256 results in one block, matching the capacity passed in numResults; the
            // native call writes the structures back to back into this memory.
            IntPtr mem = Marshal.AllocHGlobal(size * 256);

            try
            {
                // Passed by ref: going in it is the buffer capacity, coming back it holds the
                // number of codes found.
                UIntPtr numResults = new UIntPtr(256u);
                return Processing.StandardProcessing<NativeResult[]>(plane.Parent,
                    (out NativeResult[] x) =>
                    {
                        Int32 result = ZXBarcodeLib.ZXReadMultipleCodes(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, (Int32)binarization, (Int32)thoroughness, (Int32)formatsToLookFor, ref numResults, mem);
                        UInt32 numResultsUInt = numResults.ToUInt32();

                        // A negative status or zero codes yields a null array, and the
                        // null-conditional below then makes the method return null rather than an
                        // empty array.
                        if (result < 0 || numResultsUInt <= 0)
                        {
                            x = null;
                            return result;
                        }

                        // Only the number of entries reported by the native call is copied, not
                        // the full capacity of 256.
                        x = new NativeResult[numResultsUInt];

                        for (int i = 0; i < numResultsUInt; i++)
                        {
                            // Each result sits at a fixed stride of the marshalled struct size;
                            // with Pack = 1 that size is 4*4 + 4*4 + 4 + 7090 + 128 = 7254 bytes
                            // if the symbology enum is 32 bits wide.
                            IntPtr imageInfoPtr = new IntPtr((Int64)mem + i * size);
                            x[i] = (NativeResult)Marshal.PtrToStructure(imageInfoPtr, typeof(NativeResult));
                        }

                        return result;
                    })
                    ?.Select(x => new ZxBarcodeReadResult(x))
                    .ToArray();
            }
            finally
            {
                // Freed only after the lambda has copied every result into managed structures, so
                // nothing returned refers to this memory.
                Marshal.FreeHGlobal(mem);
            }
        }

        /// <summary>Performs a barcode detection on multiple codes on the <see cref="ImagePlane"/> with the given parameters.</summary>
        /// <param name="plane">Plane in which the barcode should be checked.</param>
        /// <param name="binarization">Type and threshold of the binarization.</param>
        /// <param name="thoroughness">Detection refinement.</param>
        /// <param name="formatsToLookFor">Barcode symbology to look for.</param>
        /// <returns>Detection result.</returns>
        public static ZxBarcodeReadResult[] ReadMultiple(ImagePlane plane, ZxBarcodeBinarizationMode binarization, ZxBarcodeThoroughness thoroughness, ZxBarcodeSymbology formatsToLookFor)
        {
            // Searches the full bounds of the parent image; the result may be null when no code is
            // found.
            return ReadMultiple(plane, plane.Parent.Bounds, binarization, thoroughness, formatsToLookFor);
        }

        #endregion

        #region Nested types

        /// <summary>Resulting data sent from ZX library.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NativeResult
        {
            #region Fields

            /// <summary>Position of the code's corners on the X-axis.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Single[] PositionX;

            /// <summary>Position of the code's corners on the Y-axis.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Single[] PositionY;

            /// <summary>Barcode symbology of the detection.</summary>
            public ZxBarcodeSymbology Format;

            /// <summary>String encoded in the detected barcode.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ZxBarcode.MaxNumCharacters)]
            public SByte[] Text;

            /// <summary>Barcode symbology as human readable string.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ZxBarcode.FormatMaxNumCharacters)]
            public SByte[] FormatName;

            #endregion
        }

        #endregion
    }

    /// <summary>Holds the result of ZX barcode reading.</summary>
    public struct ZxBarcodeReadResult
    {
        #region Constructor

        /// <summary>Creates a new <see cref="ZxBarcodeReadResult"/> instance.</summary>
        /// <param name="res">Result from barcode reading.</param>
        internal unsafe ZxBarcodeReadResult(ZxBarcode.NativeResult res)
        {
            #region Text

            // Pinning the buffer lets the String constructor read the bytes in place; the scan
            // below relies on the native side writing a terminating zero within the Text array,
            // otherwise it runs past the end and throws.
            fixed (sbyte* ptr = &res.Text[0])
            {
                int i = 0;
                while (res.Text[i++] != 0) ;
                // The post-increment leaves i one past the terminator, so it is decremented to get
                // the length; "AB\0" gives i = 3 after the loop and a length of 2.
                Text = new String(ptr, 0, --i, Encoding.ASCII);
            }

            #endregion

            #region Format

            Format = res.Format;

            #endregion

            #region Location

            int numPoints = 2;
            // Corner points 0 and 1 are always reported; corners 2 and 3 count only when both
            // coordinates are non-zero, so a real corner lying on row 0 or column 0 is dropped. If
            // corner 3 is set, all four points are returned even when corner 2 was zero.
            if (res.PositionX[2] != 0 && res.PositionY[2] != 0) numPoints = 3;
            if (res.PositionX[3] != 0 && res.PositionY[3] != 0) numPoints = 4;
            Location = new Point2Dd[numPoints];
            for (int i = 0; i < numPoints; i++)
                Location[i] = new Point2Dd(res.PositionX[i], res.PositionY[i]);

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>Gets the text from the result.</summary>
        /// <returns>String of the text.</returns>
        /// <remarks>Result text as string.</remarks>
        public String Text { get; private set; }

        /// <summary>Gets the code format from the result.</summary>
        /// <returns>Code format of the result.</returns>
        public ZxBarcodeSymbology Format { get; private set; }

        /// <summary>Gets the position of the code on the image.</summary>
        /// <returns>Array of coordinates where the code is.</returns>
        public Point2Dd[] Location { get; private set; }

        #endregion
    }
}
