/*
 * Wraps a native spectral metadata object behind a handle and exposes typed, nullable properties
 * for the predefined cube fields. Each field property reads through a helper that first asks the
 * native side for the field's data type. The helper returns null unless that type matches, and
 * otherwise calls the matching typed getter; array fields are read element by element after their
 * size is fetched. Scalar writers clear the field for null and otherwise set it, while array
 * writers always clear first and then append each element. Any negative native result code becomes
 * a CvbException, and Dispose raises ObjectDisposing before releasing the handle.
 */
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Text;

namespace Evtetix.Cvb.Spectral
{
    /// <summary>
    /// Represents the write access to cube metadata.
    /// <see cref="MetaData"/> is used to access a set of predefined metatags for the write access to a cube.
    /// </summary>
    public class MetaData : INativeHandle, IDisposable
    {
        #region Constructor, Dispose
        /// <summary>
        /// Holds the native object; Handle and IsDisposed both read through it, so every native
        /// call below passes its current NativeHandle.
        /// </summary>
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Asks the native library for a new metadata object; a negative result code is thrown as a
        /// CvbException instead of returning an unusable pointer.
        /// </summary>
        internal static IntPtr Create()
        {
            IntPtr res;
            int ret = CVSpectralLib.CreateMetaData(out res);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error creating metadata");
            }
            return res;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaData"/> class.
        /// </summary>
        public MetaData()
            : this(Create())
        {
        }

        /// <summary>
        /// A zero pointer is rejected up front, so no wrapper exists without a native object; the
        /// pointer is kept in the safe handle that Dispose later disposes.
        /// </summary>
        internal MetaData(IntPtr handle)
        {
            if (handle == IntPtr.Zero) throw new ArgumentException("handle", string.Format("{0} can't be {1}", "handle", IntPtr.Zero));
            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// <see cref="INativeHandle.ObjectDisposing"/>
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        #region INativeHandle Members

        /// <summary>
        /// <see cref="INativeHandle.Handle"/>
        /// </summary>
        public IntPtr Handle { get { return _handle.NativeHandle; } }

        /// <summary>
        /// <see cref="INativeHandle.IsDisposed"/>
        /// </summary>
        public bool IsDisposed { get { return _handle.IsInvalid; } }

        #endregion INativeHandle Members

        /// <summary>
        /// Releases any unmanaged resources.
        /// </summary>
        /// <param name="disposing">Specifies whether managed resources should be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path disposes the handle; when called from the finalizer,
            // disposing is false and nothing is done here.
            if (disposing)
            {
                _handle.Dispose();
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MetaData"/> class.
        /// </summary>
        ~MetaData()
        {
            Dispose(false);
        }

        /// <summary>
        /// <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            // Dispose events in right order
            try { var onDisposing = ObjectDisposing; if (onDisposing != null) onDisposing(this); }
            catch { /* making sure not to throw out of Dispose call */ }

            // Runs after the ObjectDisposing handlers, so they still see a valid Handle;
            // suppressing finalization afterwards stops the finalizer from calling Dispose(false)
            // again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Constructor, Dispose
        #region Field access
        /// <summary>Height of an image ("lines") of the cube.</summary>
        public int? Lines => TryReadIntField(FieldId.Lines);
        /// <summary>Width of an image ("samples") of the cube.</summary>
        public int? Samples => TryReadIntField(FieldId.Samples);
        /// <summary>Number of frames ("bands") of the cube.</summary>
        public int? Bands => TryReadIntField(FieldId.Bands);
        /// <summary>Cube encoding ("interleave"): band sequential, band interleaved by line, or band interleaved by pixel.</summary>
        public CubeEncoding? InterleavedType
        {
            get
            {
                // A field that is not of string type reads as null, and that null is passed
                // straight through instead of being parsed.
                var encoding = TryReadStringField(FieldId.Interleave);
                if (encoding != null)
                {
                    return ParseCubeEncodingString(encoding);
                }
                return null;
            }
        }
        /// <summary>Byte order ("byte order") for the cube.</summary>
        public ByteOrder? ByteOrder => (ByteOrder?)TryReadIntField(FieldId.ByteOrder);
        /// <summary>Data type ("data type") of the cube.</summary>
        public EnviDataType? DataType => (EnviDataType?)TryReadIntField(FieldId.DataType);
        /// <summary>File type ("file type").</summary>
        public string FileType => TryReadStringField(FieldId.FileType);
        /// <summary>Header offset ("header offset") in byte.</summary>
        public int? HeaderOffset
        {
            // Setting null clears the field instead of writing a value; a read returns null
            // whenever the field's native type is not Integer.
            get { return TryReadIntField(FieldId.HeaderOffset); }
            set { WriteIntField(FieldId.HeaderOffset, value); }
        }
        /// <summary>Wavelength unit ("wavelength units").</summary>
        public string WavelengthUnit
        {
            get { return TryReadStringField(FieldId.WavelengthUnit); }
            // A null value clears the field; any non-null string is written through the
            // wide/narrow setter pair.
            set { WriteStringField(FieldId.WavelengthUnit, value); }
        }
        /// <summary>Center wavelength for all frames ("wavelength") of the cube.</summary>
        public double[] Wavelengths
        {
            get { return TryReadDoubleArrayField(FieldId.Wavelength); }
            // Assigning replaces the whole list: the field is cleared and each value is appended
            // in order, so null or an empty array leaves it empty, and {400.0, 500.0} makes two
            // append calls.
            set { WriteDoubleArrayField(FieldId.Wavelength, value); }
        }
        /// <summary>Full widths at half maximum for all frames ("fwhm") of the cube.</summary>
        public double[] Fwhm
        {
            get { return TryReadDoubleArrayField(FieldId.Fwhm); }
            // Same clear-then-append replacement as Wavelengths, applied to the fwhm field.
            set { WriteDoubleArrayField(FieldId.Fwhm, value); }
        }
        #endregion Field access
        #region Fields

        /// <summary>
        /// Gets the number of fields.
        /// </summary>
        public int NumberOfFields
        {
            get
            {
                IntPtr size;
                // The count comes back pointer-sized; ToInt32 throws OverflowException in a 64-bit
                // process if it does not fit in an int.
                int ret = CVSpectralLib.MetaDataGetNumberOfFields(Handle, out size);
                if (ret < 0)
                {
                    throw CvbException.FromCvbResult(ret, "Error getting number of fields");
                }
                return size.ToInt32();
            }
        }

        /// <summary>
        /// Gets the string with the name of a specific field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns>
        /// The field name.
        /// </returns>
        public string GetFieldNameAsString(FieldId field)
        {
            // Two query delegates are passed, with the wide-character variant listed before the
            // narrow one. The success test accepts any non-negative code, and the failure handler
            // throws a CvbException with the native code.
            return StringUtilities.GetUnmanagedString(
                new StringUtilities.StringQuery<int, IntPtr>[]
                {
                    (StringBuilder s, ref IntPtr l) => CVSpectralLib.MetaDataGetFieldnameAsStringW(this.Handle, (int)field, s, ref l),
                    (StringBuilder s, ref IntPtr l) => CVSpectralLib.MetaDataGetFieldnameAsString(this.Handle, (int)field, s, ref l)
                },
                (int x) => x >= 0,
                (int x) => { throw CvbException.FromCvbResult(x, "Error getting field"); }
            );
        }

        private int? TryReadIntField(FieldId field)
        {
            // A field whose native type is anything else, Invalid included, reads as null without
            // the typed getter being called.
            if (GetFieldType(field) != FieldDataType.Integer)
            {
                return null;
            }

            Int64 value;
            int ret = CVSpectralLib.MetaDataGetAsInteger(Handle, (int)field, out value);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error getting field");
            }
            // The native value is 64-bit and is narrowed to int here.
            return (int)value;
        }

        private void WriteIntField(FieldId field, int? value)
        {
            // A null value removes the field through ClearField instead of writing a value.
            if (!value.HasValue)
            {
                ClearField(field);
                return;
            }

            int ret = CVSpectralLib.MetaDataSetAsInteger(Handle, (int)field, value.Value);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error writing field");
            }
        }

        /// <summary>
        /// Returns null unless the field is an IntegerArray. Otherwise it fetches the size and
        /// reads indices 0 to size-1 with one native call each, narrowing every 64-bit value to
        /// int.
        /// </summary>
        private int[] TryReadIntArrayField(FieldId field)
        {
            if (GetFieldType(field) != FieldDataType.IntegerArray)
            {
                return null;
            }

            int size = GetArrayFieldSize(field);
            var values = new int[size];
            for (int k = 0; k < size; k++)
            {
                Int64 value;
                int ret = CVSpectralLib.MetaDataGetAsIntegerArray(Handle, (int)field, k, out value);
                if (ret < 0)
                {
                    throw CvbException.FromCvbResult(ret, "Error getting field");
                }
                values[k] = (int)value;
            }
            return values;
        }

        private void WriteIntArrayField(FieldId field, int[] value)
        {
            // Clearing runs before any append and also when value is null, so null leaves the
            // field cleared; an exception mid-loop stops after the elements already appended.
            ClearField(field);

            if (value != null)
            {
                foreach (int val in value)
                {
                    int ret = CVSpectralLib.MetaDataAddToIntegerArray(Handle, (int)field, val);
                    if (ret < 0)
                    {
                        throw CvbException.FromCvbResult(ret, "Error writing field");
                    }
                }
            }
        }

        private double? TryReadDoubleField(FieldId field)
        {
            // Float fields surface as double; any other field type returns null.
            if (GetFieldType(field) != FieldDataType.Float)
            {
                return null;
            }

            double value;
            int ret = CVSpectralLib.MetaDataGetAsFloat(Handle, (int)field, out value);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error getting field");
            }
            return value;
        }

        private void WriteDoubleField(FieldId field, double? value)
        {
            if (!value.HasValue)
            {
                ClearField(field);
                return;
            }

            int ret = CVSpectralLib.MetaDataSetAsFloat(Handle, (int)field, value.Value);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error writing field");
            }
        }

        private double[] TryReadDoubleArrayField(FieldId field)
        {
            if (GetFieldType(field) != FieldDataType.FloatArray)
            {
                return null;
            }

            // The size is read once before the loop, and each element is written straight into its
            // array slot through the out argument. For example, a size of 3 gives three calls, for
            // indices 0, 1 and 2.
            int size = GetArrayFieldSize(field);
            var values = new double[size];
            for (int k = 0; k < size; k++)
            {
                int ret = CVSpectralLib.MetaDataGetAsFloatArray(Handle, (int)field, k, out values[k]);
                if (ret < 0)
                {
                    throw CvbException.FromCvbResult(ret, "Error getting field");
                }
            }
            return values;
        }

        private void WriteDoubleArrayField(FieldId field, double[] value)
        {
            // Same clear-then-append pattern as WriteIntArrayField, so a null array just clears
            // the field.
            ClearField(field);

            if (value != null)
            {
                foreach (double val in value)
                {
                    int ret = CVSpectralLib.MetaDataAddToFloatArray(Handle, (int)field, val);
                    if (ret < 0)
                    {
                        throw CvbException.FromCvbResult(ret, "Error writing field");
                    }
                }
            }
        }

        private string TryReadStringField(FieldId field)
        {
            if (GetFieldType(field) != FieldDataType.String)
            {
                return null;
            }

            // Uses the same wide/narrow query pair, non-negative success test and throwing failure
            // handler as GetFieldNameAsString.
            return StringUtilities.GetUnmanagedString(
                new StringUtilities.StringQuery<int, IntPtr>[]
                {
                    (StringBuilder s, ref IntPtr l) => CVSpectralLib.MetaDataGetAsStringW(Handle, (int)field, s, ref l),
                    (StringBuilder s, ref IntPtr l) => CVSpectralLib.MetaDataGetAsString(Handle, (int)field, s, ref l)
                },
                (int x) => x >= 0,
                (int x) => { throw CvbException.FromCvbResult(x, "Error getting field"); }
            );
        }

        private void WriteStringField(FieldId field, string value)
        {
            if (value == null)
            {
                ClearField(field);
                return;
            }

            // Both the wide and the narrow setter are handed to the helper, whose returned native
            // result code is checked below.
            int ret = StringUtilities.UnmanagedStringCall(
                new Func<int>[]
                {
                    () => CVSpectralLib.MetaDataSetAsStringW(this.Handle, (int)field, value),
                    () => CVSpectralLib.MetaDataSetAsString(this.Handle, (int)field, value)
                }
            );
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error writing field");
            }
        }

        private string[] TryReadStringArrayField(FieldId field)
        {
            if (GetFieldType(field) != FieldDataType.StringArray)
            {
                return null;
            }

            int size = GetArrayFieldSize(field);
            var values = new string[size];
            for (int k = 0; k < size; ++k)
            {
                // Each lambda captures the loop variable k, so it fetches whichever index k holds
                // when the helper invokes it.
                values[k] = StringUtilities.GetUnmanagedString(
                    new StringUtilities.StringQuery<int, IntPtr>[]
                    {
                        (StringBuilder s, ref IntPtr l) => CVSpectralLib.MetaDataGetAsStringArrayW(Handle, (int)field, k, s, ref l),
                        (StringBuilder s, ref IntPtr l) => CVSpectralLib.MetaDataGetAsStringArray(Handle, (int)field, k, s, ref l)
                    },
                    (int x) => x >= 0,
                    (int x) => { throw CvbException.FromCvbResult(x, "Error getting field"); }
                );
            }

            return values;
        }

        private void WriteStringArrayField(FieldId field, string[] value)
        {
            // Same clear-then-append pattern; each string goes through the wide/narrow append
            // pair, and a negative code stops the loop with an exception.
            ClearField(field);

            if (value != null)
            {
                foreach (string val in value)
                {
                    int ret = StringUtilities.UnmanagedStringCall(
                new Func<int>[]
                {
                    () => CVSpectralLib.MetaDataAddToStringArrayW(Handle, (int)field, val),
                    () => CVSpectralLib.MetaDataAddToStringArray(Handle, (int)field, val)
                }
            );
                    if (ret < 0)
                    {
                        throw CvbException.FromCvbResult(ret, "Error writing field");
                    }
                }
            }
        }

        private int GetArrayFieldSize(FieldId field)
        {
            IntPtr size;
            // Used by every array reader to size its result before reading element by element; a
            // pointer-sized value that does not fit in an int makes ToInt32 throw.
            int ret = CVSpectralLib.MetaDataGetArraySize(Handle, (int)field, out size);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error getting field info");
            }
            return size.ToInt32();
        }

        private void ClearField(FieldId field)
        {
            // Called for null assignments and before every array write, so a failure here aborts
            // the write before anything is appended.
            int ret = CVSpectralLib.MetaDataClearField(Handle, (int)field);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error clearing field");
            }
        }

        private FieldDataType GetFieldType(FieldId field)
        {
            int type;
            // The raw int is cast without validation, so an unknown code becomes an undefined
            // FieldDataType that matches no reader's check, and the read yields null.
            int ret = CVSpectralLib.MetaDataGetFieldType(Handle, (int)field, out type);
            if (ret < 0)
            {
                throw CvbException.FromCvbResult(ret, "Error getting field info");
            }

            return (FieldDataType)type;
        }
        #endregion Fields

        private CubeEncoding? ParseCubeEncodingString(string encoding)
        {
            // ToUpper makes the match case-insensitive using the current culture, so "bsq" maps to
            // BandSequential; any unrecognised text returns null instead of throwing.
            switch (encoding.ToUpper())
            {
                case "BIL":
                    return CubeEncoding.BandInterleavedByLine;
                case "BSQ":
                    return CubeEncoding.BandSequential;
                case "BIP":
                    return CubeEncoding.BandInterleavedByPixel;
            }
            return null;
        }
    }
}
