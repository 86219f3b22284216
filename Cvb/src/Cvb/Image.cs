/*
 * Exposes the native image library through the static class Image, and most methods forward their
 * arguments to a same-named member of Evtetix.Cvb.ImgLib, casting enums to int and widening sizes
 * and pitches to IntPtr on the way. Handles travel as OBJ wrappers, with IMG and PIXELLIST
 * subtypes, around one internal pointer-sized field; implicit conversions let callers build them
 * from int, long or nint, or read them back as those types, with null read as zero. Methods that
 * create images or pixel lists mostly come in pairs. The plain overload first assigns a
 * zero-handle wrapper to its out parameter and lets the library write the new handle into that
 * wrapper's field, while the other overload receives the handle in a local and wraps it in a
 * SharedImg or SharedPixelList constructed with false as second argument. A few methods add logic
 * of their own: two-pass string sizing for magic numbers, unwrapping an image array, sizing a
 * pixel buffer from the list dimension, and checking plane order length.
 */
using Evtetix.Cvb;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Cvb
{
    ///<summary>
    /// This class contains all the structures, enumerations, constants and methods
    /// required to use the Image Processing part (ICVCImg.DLL).
    /// </summary>
    public static class Image
    {
    #region Constants, enumerations and structures
        ///<summary>
        /// Base type of all access handles to objects.
        /// </summary>
        public class OBJ
        {
            /// <summary>
            /// The only state of every wrapper. It is internal rather than private so that the
            /// static methods below can hand it to the library by ref or out, letting a native call
            /// write a new or changed handle straight into an existing wrapper object.
            /// </summary>
            internal nint _handle;

            ///<summary>
            /// This constructs an OBJ entity from an int value.
            /// </summary>
            public OBJ(int handle)
            {
                // new IntPtr(int) sign-extends in a 64-bit process, so a negative int such as -1
                // becomes a negative pointer-sized value rather than a large positive one.
                _handle = new IntPtr(handle);
            }

            ///<summary>
            /// This constructs an OBJ entity from a long value.
            /// </summary>
            public OBJ(long handle)
            {
                // new IntPtr(long) throws OverflowException in a 32-bit process when the value
                // lies outside the 32-bit range; in a 64-bit process every long fits.
                _handle = new IntPtr(handle);
            }

            ///<summary>
            /// This constructs an OBJ entity from a nint value.
            /// </summary>
            public OBJ(nint handle)
            {
                // The value is stored as given with no check for zero, so a wrapper around a zero
                // handle is a real object, distinct from a null reference; the out-parameter
                // placeholders below depend on exactly that.
                _handle = handle;
            }

            ///<summary>
            /// This is a copy-constructor.
            /// </summary>
            public OBJ(Image.OBJ handle)
            {
                // Only the numeric handle is taken, so the new wrapper and the source refer to the
                // same underlying object and no reference count is touched here. A null argument
                // throws NullReferenceException because ToIntPtr is called on it.
                _handle = handle.ToIntPtr();
            }

            ///<summary>
            /// Converts an int handle to an OBJ handle.
            /// </summary>
            public static implicit operator Image.OBJ(int handle)
            {
                // Lets an int be passed wherever an OBJ is expected; for example a literal 0
                // produces a zero-handle wrapper, not null.
                return new OBJ(handle);
            }

            ///<summary>
            /// Converts a long handle to an OBJ handle.
            /// </summary>
            public static implicit operator Image.OBJ(long handle)
            {
                // Same as the int conversion, but goes through the long constructor and so shares
                // its 32-bit overflow rule.
                return new OBJ(handle);
            }

            ///<summary>
            /// Converts an nint handle to an OBJ handle.
            /// </summary>
            public static implicit operator Image.OBJ(nint handle)
            {
                // Assigning IntPtr.Zero to an OBJ variable runs this operator and yields a fresh
                // zero-handle wrapper rather than null.
                return new OBJ(handle);
            }

            ///<summary>
            /// Converts an OBJ handle to an int value.
            /// </summary>
            public static implicit operator int(Image.OBJ obj)
            {
                // A null wrapper maps to 0 instead of throwing, so it reaches any int consumer as
                // a zero handle. In a 64-bit process a handle outside the int range makes
                // IntPtr.ToInt32 throw OverflowException.
                return obj != null ? ((IntPtr)obj._handle).ToInt32() : 0;
            }

            ///<summary>
            /// Converts an OBJ handle to a long value.
            /// </summary>
            public static implicit operator long(Image.OBJ obj)
            {
                // ToInt64 holds every pointer-sized value, so this is the lossless numeric form;
                // null again gives 0L.
                return obj != null ? ((IntPtr)obj._handle).ToInt64() : 0L;
            }

            ///<summary>
            /// Converts an OBJ handle to an nint value.
            /// </summary>
            public static implicit operator nint(Image.OBJ obj)
            {
                // Keeps the null-to-zero rule of the int and long conversions, so passing a null
                // IMG where an nint is wanted, as with FindSubPixelMaxima, yields IntPtr.Zero.
                return obj != null ? obj._handle : IntPtr.Zero;
            }

            /// <summary>
            /// Equality is by handle value only and accepts any OBJ-derived type, so an IMG and a
            /// PIXELLIST wrapping the same number are equal. A null argument, or one that is not an
            /// OBJ, gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                Image.OBJ other = obj as Image.OBJ;
                // The cast to object forces a plain reference null test instead of calling the
                // overloaded != operator defined below.
                return (object)other != null && _handle == other._handle;
            }

            public override int GetHashCode()
            {
                // Equal handles always hash alike, so the hash agrees with Equals. Example: handle
                // 2147483648 gives 2147483648 % 2147483647 = 1, and handle 4294967294 gives 0. A
                // negative handle leaves a negative remainder, which still fits in an int.
                return (int)(((IntPtr)_handle).ToInt64() % int.MaxValue);
            }

            /// <summary>
            /// != is the primitive comparison and == is defined as its negation, so the two
            /// operators can never disagree.
            /// </summary>
            public static bool operator !=(Image.OBJ lhs, Image.OBJ rhs)
            {
                // The object casts stop these null tests from recursing into this operator. Two
                // nulls count as equal, so false is returned; a null left side against a non-null
                // right side counts as unequal.
                if ((object)lhs == null)
                    return (object)rhs != null;
                // Reached only with a non-null left side: a null right side is unequal, otherwise
                // just the handle values are compared, so two separate wrappers around the same
                // handle are equal.
                return (object)rhs == null || lhs._handle != rhs._handle;
            }

            public static bool operator ==(Image.OBJ lhs, Image.OBJ rhs)
            {
                // Example: two distinct wrappers both holding 42 give != false, so == returns
                // true; null == null is also true.
                return !(lhs != rhs);
            }

            public int ToInt32()
            {
                // Follows the same overflow rule as the implicit int conversion, but as an
                // instance call it throws NullReferenceException on a null reference instead of
                // returning 0.
                return ((IntPtr)_handle).ToInt32();
            }

            public long ToInt64()
            {
                // Lossless for every handle, unlike ToInt32.
                return ((IntPtr)_handle).ToInt64();
            }

            public nint ToIntPtr()
            {
                // Returns the field directly. Unlike the implicit nint conversion, calling it on a
                // null reference throws rather than yielding zero, which is why the ToCvb helpers
                // test for null before using it.
                return _handle;
            }

            public override string ToString()
            {
                // Produces the decimal text of the handle value, for example "0" for a zero-handle
                // placeholder.
                return _handle.ToString();
            }
        }

        ///<summary>
        /// Identifies the handle as a handle of the derived type Image.IMG.
        /// The Image.IMG type is representing access handles to images.
        /// For a description of the base type see also Image.OBJ.
        /// Functions with the type Image.IMG as a parameter or result accept
        /// handles to images as a parameter.
        /// </summary>
        public class IMG : Image.OBJ
        {
            ///<summary>
            /// This constructs an IMG entity from an int value.
            /// </summary>
            public IMG(int handle)
                :base(handle)
            {
            }

            ///<summary>
            /// This constructs an IMG entity from a long value.
            /// </summary>
            public IMG(long handle)
                : base(handle)
            {
            }

            ///<summary>
            /// This constructs an IMG entity from a nint value.
            /// </summary>
            public IMG(nint handle)
                : base(handle)
            {
            }

            ///<summary>
            /// This is a copy-constructor.
            /// </summary>
            public IMG(Image.IMG handle)
                : base(handle.ToIntPtr())
            {
            }

            ///<summary>
            /// Converts an int handle to an IMG handle.
            /// </summary>
            public static implicit operator Image.IMG(int handle)
            {
                // The result is typed as an image handle, but nothing here checks that the number
                // really refers to an image.
                return new IMG(handle);
            }

            ///<summary>
            /// Converts a long handle to an IMG handle.
            /// </summary>
            public static implicit operator Image.IMG(long handle)
            {
                // Goes through the long constructor, so in a 32-bit process a value outside the
                // 32-bit range throws OverflowException.
                return new IMG(handle);
            }

            ///<summary>
            /// Converts an nint handle to an IMG handle.
            /// </summary>
            public static implicit operator Image.IMG(nint handle)
            {
                // The creation methods assign IntPtr.Zero through this operator to get a non-null
                // IMG whose _handle field can then be passed as an out argument. Without it the
                // out parameter would still be unassigned and its field could not be written.
                return new IMG(handle);
            }
        }

        ///<summary>
        /// Identifies the handle as a handle of the derived type Image.PIXELLIST.
        /// The Image.PIXELLIST type is representing access handles to pixel lists.
        /// For a description of the base type see also Image.OBJ.
        /// Functions with the type Image.PIXELLIST as a parameter or result accept
        /// handles to pixel lists as a parameter.
        /// </summary>
        public class PIXELLIST : Image.OBJ
        {
            ///<summary>
            /// This constructs a PIXELLIST entity from an int value.
            /// </summary>
            public PIXELLIST(int handle)
                : base(handle)
            {
            }

            ///<summary>
            /// This constructs a PIXELLIST entity from a long value.
            /// </summary>
            public PIXELLIST(long handle)
                : base(handle)
            {
            }

            ///<summary>
            /// This constructs a PIXELLIST entity from a nint value.
            /// </summary>
            public PIXELLIST(nint handle)
                : base(handle)
            {
            }

            ///<summary>
            /// This is a copy-constructor.
            /// </summary>
            public PIXELLIST(Image.PIXELLIST handle)
                : base(handle.ToIntPtr())
            {
            }

            ///<summary>
            /// Converts an int handle to a PIXELLIST handle.
            /// </summary>
            public static implicit operator Image.PIXELLIST(int handle)
            {
                // As with IMG, nothing checks that the number denotes a pixel list.
                return new PIXELLIST(handle);
            }

            ///<summary>
            /// Converts a long handle to a PIXELLIST handle.
            /// </summary>
            public static implicit operator Image.PIXELLIST(long handle)
            {
                // Shares the long constructor's 32-bit overflow rule.
                return new PIXELLIST(handle);
            }

            ///<summary>
            /// Converts an nint handle to an PIXELLIST handle.
            /// </summary>
            public static implicit operator Image.PIXELLIST(nint handle)
            {
                // Gives the pixel-list creation methods their zero-handle placeholder, and turns
                // the nint returned by ConcatenatePixelLists and CreatePixelList into a PIXELLIST.
                return new PIXELLIST(handle);
            }
        }

        /// <summary>
        /// Holds three points, (X0,Y0), (X1,Y1) and (X2,Y2). The struct is passed by value or by
        /// ref to the library, so the field order is the layout the library receives.
        /// </summary>
        public struct TArea
        {
            public double X0;
            public double Y0;
            public double X1;
            public double Y1;
            public double X2;
            public double Y2;
        }

        /// <summary>
        /// A 2x2 matrix; SetMatrix fills it from b11, b12, b21, b22 in that order, and the matrix
        /// helpers below all take and return this type.
        /// </summary>
        public struct TMatrix
        {
            public double A11;
            public double A12;
            public double A21;
            public double A22;
        }

        /// <summary>
        /// An origin plus a 2x2 matrix. The affine image functions pass it by ref, and the
        /// coordinate-map helpers transform, invert and compose whole values of this type.
        /// </summary>
        public struct TCoordinateMap
        {
            public double OrgX;
            public double OrgY;
            public Image.TMatrix Matrix;
        }

        /// <summary>
        /// A rectangle given by its four edges as doubles; BoundingRectangle returns one for an
        /// area under a coordinate map.
        /// </summary>
        public struct TDRect
        {
            public double Left;
            public double Top;
            public double Right;
            public double Bottom;
        }

        /// <summary>
        /// ImageToDCEx passes the chosen member to the library as its int value.
        /// </summary>
        public enum TDisplayScaleMode
        {
            DSM_Global = 0,
            DSM_ViewPort = 1,
        }

        public delegate bool TFProgress(nint pPrivate, int StepsTotal, int StepsDone);

        /// <summary>
        /// The obsolete GetLicenseInfo casts a raw int to this type; a value not listed here still
        /// casts without error and then matches no member.
        /// </summary>
        public enum TLicenseInfo
        {
            LI_NOLICENSE = 0,
            LI_COMMONVISIONBLOX = 1,
            LI_CVC = 2,
            LI_VISIONBLOX = 3,
            LI_MINOS = 4,
            LI_HARDWARE = 5,
            LI_FOUNDATION_V1 = 6,
            LI_CVB11_IM_LICENSE = 7,
            LI_CVB11_FP_LICENSE = 8,
        }

        /// <summary>
        /// CreateNormalizedImage passes the chosen member to the library as its int value.
        /// </summary>
        public enum TNormalizeMode
        {
            Normalize_MeanVariance = 0,
            Normalize_MinMax = 1,
        }

        /// <summary>
        /// The values start at 1, not 0; ImageToMemoryRaw casts the chosen member to int for the
        /// library.
        /// </summary>
        public enum TRawFileLayout
        {
            RFL_Interleaved = 1,
            RFL_Planar = 2,
        }

        /// <summary>
        /// Both entries are pointer-sized, so they keep full width in a 64-bit process.
        /// </summary>
        public struct VPAEntry
        {
            public nint XEntry;
            public nint YEntry;
        }

        /// <summary>
        /// The true flag on Obsolete makes any use of this type a compile error; its fields are
        /// int, unlike the nint fields of VPAEntry.
        /// </summary>
        [Obsolete("Use VPAEntry instead.", true)]
        public struct tagVPAEntry
        {
            public int XEntry;
            public int YEntry;
        }

        public static Image.IMG ToCvbIMG(int obj)
        {
            // Always creates a new wrapper; no check is made that the number refers to an image.
            return new IMG(obj);
        }

        public static Image.IMG ToCvbIMG(Image.OBJ obj)
        {
            // A null argument becomes a zero-handle IMG instead of null. Any non-null OBJ, even
            // one wrapping a pixel-list handle, is relabelled as an image handle without a check.
            return new IMG(obj != null ? obj.ToIntPtr() : 0);
        }

        public static Image.IMG ToCvbIMG(Image.IMG obj)
        {
            // Returns a new object, so it is never reference-equal to the input, but == and Equals
            // still hold because the handles match.
            return new IMG(obj != null ? obj.ToIntPtr() : 0);
        }

        public static Image.OBJ ToCvbOBJ(int obj)
        {
            // Always creates a new wrapper around the given number.
            return new OBJ(obj);
        }

        public static Image.OBJ ToCvbOBJ(Image.OBJ obj)
        {
            // Null becomes a zero-handle OBJ; otherwise the handle is copied into a new base-type
            // wrapper.
            return new OBJ(obj != null ? obj.ToIntPtr() : 0);
        }

        public static Image.OBJ ToCvbOBJ(Image.IMG obj)
        {
            // Widens an IMG to a plain OBJ in a new object; null again becomes a zero handle.
            return new OBJ(obj != null ? obj.ToIntPtr() : 0);
        }

        public static Image.OBJ ToCvbOBJ(Image.PIXELLIST obj)
        {
            // Same as the IMG overload, for pixel-list handles.
            return new OBJ(obj != null ? obj.ToIntPtr() : 0);
        }

        public static bool GetImageVPA(Image.IMG img, int index, out nint pBase, out nint addrVPAT)
        {
            // index is forwarded unchanged, and pBase and addrVPAT receive whatever pointer-sized
            // values the library writes.
            return Evtetix.Cvb.ImgLib.GetImageVPA(img, index, out pBase, out addrVPAT);
        }

        public static int UpdateLicenses()
        {
            // The int result is returned unchanged; GetLicenseCount and GetLicenseInfoEx are the
            // queries the obsolete methods point to instead.
            return Evtetix.Cvb.ImgLib.UpdateLicenses();
        }

        public static int GetLicenseCount()
        {
            // Returns the library's count without checking or caching it.
            return Evtetix.Cvb.ImgLib.GetLicenseCount();
        }

        public static int GetLicenseInfoEx(int index, out int serialNumber, out bool isFoundation)
        {
            // serialNumber and isFoundation are out values written by the library for the given
            // index.
            return Evtetix.Cvb.ImgLib.GetLicenseInfoEx(index, out serialNumber, out isFoundation);
        }

        /// <summary>
        /// Obsolete without the error flag, so callers still compile, only with a warning.
        /// </summary>
        [Obsolete("Please use UpdateLicense/GetLicenseCount/GetLicenseInfoEx instead")]
        public static int GetSerialNumber()
        { return Evtetix.Cvb.ImgLib.GetSerialNumber(); }

        [Obsolete("Please use UpdateLicense/GetLicenseCount/GetLicenseInfoEx instead")]
        public static Image.TLicenseInfo GetLicenseInfo()
        {
            // The raw int from the library is cast straight to TLicenseInfo, so an unlisted value
            // survives as an unnamed enum value.
            return (TLicenseInfo)Evtetix.Cvb.ImgLib.GetLicenseInfo();
        }

        public static int UpdateLicensesDeep()
        {
            // Forwards to the library, and its int result is returned as is.
            return Evtetix.Cvb.ImgLib.UpdateLicensesDeep();
        }

        public static int GetMagicNumber(int index, out string providerName, out string toolID, out string magicNumber, out int serialNumber)
        {
            // The builders start empty and the three lengths start at zero. The first library call
            // runs with these, and the lengths it writes back through the ref arguments become the
            // capacities used for the second call.
            StringBuilder mgcNumber = new();
            StringBuilder pvdName = new();
            StringBuilder tID = new();
            IntPtr szMagicNumber = IntPtr.Zero;
            IntPtr szProviderName = IntPtr.Zero;
            IntPtr szToolID = IntPtr.Zero;
            // index is widened to IntPtr; all three builder and length pairs travel together in a
            // single call.
            int result = Evtetix.Cvb.ImgLib.GetMagicNumber(new IntPtr(index), pvdName, ref szProviderName, tID, ref szToolID, mgcNumber, ref szMagicNumber, out serialNumber);
            // Only a non-negative result triggers the second pass. A negative result is returned
            // as is, and the out strings are taken from the builders exactly as the first call
            // left them.
            if (result >= 0)
            {
                // Capacities are set from the written-back lengths before the second call.
                // IntPtr.ToInt32 throws OverflowException in a 64-bit process if a length exceeds
                // the int range.
                mgcNumber.Capacity = szMagicNumber.ToInt32();
                pvdName.Capacity = szProviderName.ToInt32();
                tID.Capacity = szToolID.ToInt32();
                // The second call's status replaces the first one's, so the caller sees the result
                // of the call that filled the builders.
                result = Evtetix.Cvb.ImgLib.GetMagicNumber(new IntPtr(index), pvdName, ref szProviderName, tID, ref szToolID, mgcNumber, ref szMagicNumber, out serialNumber);
            }
            // Conversion happens on every path, so all out strings are assigned even when the
            // library reported failure.
            providerName = pvdName.ToString();
            toolID = tID.ToString();
            magicNumber = mgcNumber.ToString();
            return result;
        }

        public static int GetMagicNumberCount()
        {
            // Forwards to the library and returns its count unchanged.
            return Evtetix.Cvb.ImgLib.GetMagicNumberCount();
        }

        public static int GetToolMagicNumber(string toolID, int index, out string providerName, out string magicNumber, out int serialNumber)
        {
            // Uses the same two-pass sizing as GetMagicNumber, restricted to the given toolID and
            // without a tool-ID output.
            StringBuilder mgcNumber = new();
            StringBuilder pvdName = new();
            IntPtr szMagicNumber = IntPtr.Zero;
            IntPtr szProviderName = IntPtr.Zero;
            int result = Evtetix.Cvb.ImgLib.GetToolMagicNumber(toolID, new IntPtr(index), pvdName, ref szProviderName, mgcNumber, ref szMagicNumber, out serialNumber);
            // As in GetMagicNumber, a negative first result skips the resizing and the second
            // call.
            if (result >= 0)
            {
                mgcNumber.Capacity = szMagicNumber.ToInt32();
                pvdName.Capacity = szProviderName.ToInt32();
                // toolID and index are passed again unchanged, so both calls query the same entry.
                result = Evtetix.Cvb.ImgLib.GetToolMagicNumber(toolID, new IntPtr(index), pvdName, ref szProviderName, mgcNumber, ref szMagicNumber, out serialNumber);
            }
            // Assigned on every path, so the out strings are set even on failure.
            providerName = pvdName.ToString();
            magicNumber = mgcNumber.ToString();
            return result;
        }

        public static int GetToolMagicNumberCount(string toolID)
        {
            // Forwards toolID unchanged and returns the library's count.
            return Evtetix.Cvb.ImgLib.GetToolMagicNumberCount(toolID);
        }

        public static bool IsSerialNumberAvailable(int serialNumber)
        {
            // Forwards the serial number and returns the library's answer.
            return Evtetix.Cvb.ImgLib.IsSerialNumberAvailable(serialNumber);
        }
        
        public static bool IsToolMagicNumberAvailable(string toolID, bool ignoreSerial999)
        {
            // ignoreSerial999 is passed through unchanged; this method does not interpret it.
            return Evtetix.Cvb.ImgLib.IsToolMagicNumberAvailable(toolID, ignoreSerial999);
        }
        
        public static bool CreateMatrixTransformedImage(Image.IMG img, Image.TMatrix matrix, out Image.IMG imgOut)
        {
            // The zero-handle placeholder created through IMG's implicit nint operator gives the
            // out parameter an object whose _handle field the library can overwrite; if the call
            // fails the caller still holds a non-null IMG.
            imgOut = IntPtr.Zero;
            // The matrix goes by value here, while the affine variants below pass their coordinate
            // map and area by ref.
            return Evtetix.Cvb.ImgLib.CreateMatrixTransformedImage(img, matrix, out imgOut._handle);
        }

        public static bool CreateAffineTransformedImage(Image.IMG img, Image.TCoordinateMap coordinateMap, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // coordinateMap is a by-value copy, so passing it by ref cannot change the caller's
            // struct.
            return Evtetix.Cvb.ImgLib.CreateAffineTransformedImage(img, ref coordinateMap, out imgOut._handle);
        }

        public static bool CreateAreaAffineTransformedImage(Image.IMG img, Image.TCoordinateMap coordinateMap, Image.TArea area, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // Both structs are local copies, so passing them by ref leaves the caller's values
            // untouched.
            return Evtetix.Cvb.ImgLib.CreateAreaAffineTransformedImage(img, ref coordinateMap, ref area, out imgOut._handle);
        }

        public static bool CreateMatrixTransformedImage(Image.IMG img, Image.TMatrix matrix, out SharedImg imgOut)
        {
            nint sharedHandle;
            // The handle lands in a local first because a SharedImg does not exist yet.
            bool result = Evtetix.Cvb.ImgLib.CreateMatrixTransformedImage(img, matrix, out sharedHandle);
            // Constructed whatever the result, so imgOut is non-null even after a failed call;
            // callers must check the returned bool rather than test for null.
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateAffineTransformedImage(Image.IMG img, Image.TCoordinateMap coordinateMap, out SharedImg imgOut)
        {
            nint sharedHandle;
            // Same local-then-wrap order as the matrix overload; the map is again passed by ref
            // from a local copy.
            bool result = Evtetix.Cvb.ImgLib.CreateAffineTransformedImage(img, ref coordinateMap, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateAreaAffineTransformedImage(Image.IMG img, Image.TCoordinateMap coordinateMap, Image.TArea area, out SharedImg imgOut)
        {
            nint sharedHandle;
            // Area and map are copied locally and passed by ref; the wrapper below is built even
            // on failure.
            bool result = Evtetix.Cvb.ImgLib.CreateAreaAffineTransformedImage(img, ref coordinateMap, ref area, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateMatrixTransformedImageEx(Image.IMG img, Image.TMatrix matrix, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // Same placeholder pattern as CreateMatrixTransformedImage, calling the library's Ex
            // variant.
            return Evtetix.Cvb.ImgLib.CreateMatrixTransformedImageEx(img, matrix, out imgOut._handle);
        }

        public static bool CreateMatrixTransformedImageEx(Image.IMG img, Image.TMatrix matrix, out SharedImg imgOut)
        {
            nint sharedHandle;
            // The library's Ex variant fills the local handle, which is wrapped after the call
            // whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateMatrixTransformedImageEx(img, matrix, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateSubImage(Image.IMG img, Image.TArea area, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // The area is passed by value, unlike the by-ref area of
            // CreateAreaAffineTransformedImage.
            return Evtetix.Cvb.ImgLib.CreateSubImage(img, area, out imgOut._handle);
        }

        public static bool CreateSubImage(Image.IMG img, Image.TArea area, out SharedImg imgOut)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateSubImage(img, area, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateFlatfieldCorrectedImage(Image.IMG imgIn, Image.IMG imgFlat, Image.IMG imgDark, double gain, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // Three input images and the gain are forwarded unchanged; only the single output
            // handle is written.
            return Evtetix.Cvb.ImgLib.CreateFlatfieldCorrectedImage(imgIn, imgFlat, imgDark, gain, out imgOut._handle);
        }

        public static bool CreatePolarImage(Image.IMG img, double cX, double cY, double alpha0, double rMin, double rMax, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // cX and cY, the start angle alpha0 and the radius range rMin to rMax are forwarded
            // unchanged.
            return Evtetix.Cvb.ImgLib.CreatePolarImage(img, cX, cY, alpha0, rMin, rMax, out imgOut._handle);
        }

        public static bool CreatePolarImage(Image.IMG img, double cX, double cY, double alpha0, double rMin, double rMax, out SharedImg imgOut)
        {
            nint sharedHandle;
            // The SharedImg form of the same call, wrapped whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreatePolarImage(img, cX, cY, alpha0, rMin, rMax, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreatePolarImageEx(Image.IMG img, double cX, double cY, double alpha0, double alphaTotal, double rMin, double rMax, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // Differs from CreatePolarImage only by the extra alphaTotal argument, forwarded after
            // alpha0.
            return Evtetix.Cvb.ImgLib.CreatePolarImageEx(img, cX, cY, alpha0, alphaTotal, rMin, rMax, out imgOut._handle);
        }

        public static bool CreatePolarImageEx(Image.IMG img, double cX, double cY, double alpha0, double alphaTotal, double rMin, double rMax, out SharedImg imgOut)
        {
            nint sharedHandle;
            // Ex variant with alphaTotal; the wrapper is built even on failure.
            bool result = Evtetix.Cvb.ImgLib.CreatePolarImageEx(img, cX, cY, alpha0, alphaTotal, rMin, rMax, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateInversePolarImage(Image.IMG img, double alpha0, double rMin, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // Takes no centre coordinates, unlike InversePolarTransform, which also accepts cx and
            // cy.
            return Evtetix.Cvb.ImgLib.CreateInversePolarImage(img, alpha0, rMin, out imgOut._handle);
        }

        public static bool CreateInversePolarImage(Image.IMG img, double alpha0, double rMin, out SharedImg imgOut)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateInversePolarImage(img, alpha0, rMin, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool InversePolarTransform(Image.IMG src, double cx, double cy, double alpha0, double rMin, Image.IMG dst)
        {
            // Writes into the existing dst image instead of creating one, so no placeholder or
            // wrapper is involved.
            return Evtetix.Cvb.ImgLib.InversePolarTransform(src, cx, cy, alpha0, rMin, dst);
        }

        public static double Argument(double aDX, double aDY)
        {
            // Forwards the two components and returns the library's double unchanged.
            return Evtetix.Cvb.ImgLib.Argument(aDX, aDY);
        }

        public static void SetArea(
                       double x0, double y0,
                       double x1, double y1,
                       double x2, double y2,
                   out Image.TArea area)
        {
            // Builds the area through the library rather than by setting the struct fields
            // directly.
            Evtetix.Cvb.ImgLib.SetArea(x0, y0, x1, y1, x2, y2, out area);
        }

        public static void SetRectArea(double left, double top, double right, double bottom, out Image.TArea area)
        {
            // Takes the four edges of an axis-aligned rectangle and lets the library express them
            // as a three-point TArea.
            Evtetix.Cvb.ImgLib.SetRectArea(left, top, right, bottom, out area);
        }

        public static void SetMatrix(double b11, double b12,
                                    double b21, double b22,
                         out  Image.TMatrix matrix)
        {
            // b11 and b12 are the first row and b21 and b22 the second, matching the A11 to A22
            // field names.
            Evtetix.Cvb.ImgLib.SetMatrix(b11, b12, b21, b22, out matrix);
        }

        public static double MatrixDeterminant(Image.TMatrix m)
        {
            // The struct is passed by value, so the caller's matrix is never modified.
            return Evtetix.Cvb.ImgLib.MatrixDeterminant(m);
        }

        public static bool InverseMatrix(Image.TMatrix m, out Image.TMatrix mInverse)
        {
            // mInverse is whatever the library writes; the bool result is the only status signal.
            return Evtetix.Cvb.ImgLib.InverseMatrix(m, out mInverse);
        }

        public static void RotationMatrix(double angle, out Image.TMatrix m)
        {
            // angle is forwarded as given; no unit conversion happens here.
            Evtetix.Cvb.ImgLib.RotationMatrix(angle, out m);
        }

        public static void MultiplyMatrices(Image.TMatrix lhs, Image.TMatrix rhs, out Image.TMatrix res)
        {
            // Operand order is kept as given, which matters because matrix products do not commute
            // in general.
            Evtetix.Cvb.ImgLib.MultiplyMatrices(lhs, rhs, out res);
        }

        public static void MatrixRTransform(double xIn, double yIn, Image.TMatrix m, out double xOut, out double yOut)
        {
            // Double-precision variant; MatrixITransform below works on int coordinates.
            Evtetix.Cvb.ImgLib.MatrixRTransform(xIn, yIn, m, out xOut, out yOut);
        }

        public static void MatrixITransform(int xIn, int yIn, Image.TMatrix m, out int xOut, out int yOut)
        {
            // Integer coordinates in and out, so fractional results are not available through this
            // overload.
            Evtetix.Cvb.ImgLib.MatrixITransform(xIn, yIn, m, out xOut, out yOut);
        }

        public static void MatrixTransformArea(Image.TArea areaIn, Image.TMatrix m, out Image.TArea areaOut)
        {
            // Transforms every point of the area with the matrix alone, with no origin shift.
            Evtetix.Cvb.ImgLib.MatrixTransformArea(areaIn, m, out areaOut);
        }

        public static void CoordinateMapTransform(double xI, double yI, Image.TCoordinateMap cs, out double xP, out double yP)
        {
            // Maps one point through the map; there is no status result.
            Evtetix.Cvb.ImgLib.CoordinateMapTransform(xI, yI, cs, out xP, out yP);
        }

        public static bool CoordinateMapInverseTransform(double xI, double yI, Image.TCoordinateMap cs, out double xP, out double yP)
        {
            // Unlike the forward transform, the inverse returns a bool that the caller must check
            // before trusting xP and yP.
            return Evtetix.Cvb.ImgLib.CoordinateMapInverseTransform(xI, yI, cs, out xP, out yP);
        }

        public static void InitCoordinateMap(out Image.TCoordinateMap cm)
        {
            // Lets the library fill the map instead of initialising the struct here.
            Evtetix.Cvb.ImgLib.InitCoordinateMap(out cm);
        }

        public static bool InverseCoordinateMap(Image.TCoordinateMap csIn, out Image.TCoordinateMap csOut)
        {
            // Returns the library's success flag alongside csOut.
            return Evtetix.Cvb.ImgLib.InverseCoordinateMap(csIn, out csOut);
        }

        public static void CoordinateMapTransformArea(Image.TArea areaIn, Image.TCoordinateMap cs, out Image.TArea areaOut)
        {
            // Area counterpart of CoordinateMapTransform, again with no status result.
            Evtetix.Cvb.ImgLib.CoordinateMapTransformArea(areaIn, cs, out areaOut);
        }

        public static bool CoordinateMapInverseTransformArea(Image.TArea areaIn, Image.TCoordinateMap cs, out Image.TArea areaOut)
        {
            // Inverse area transform; the bool result plays the same role as in
            // CoordinateMapInverseTransform.
            return Evtetix.Cvb.ImgLib.CoordinateMapInverseTransformArea(areaIn, cs, out areaOut);
        }

        public static void ComposeCoordinateMaps(Image.TCoordinateMap cs1, Image.TCoordinateMap cs2, out Image.TCoordinateMap csOut)
        {
            // cs1 and cs2 are passed in the given order, and composition of maps generally depends
            // on that order.
            Evtetix.Cvb.ImgLib.ComposeCoordinateMaps(cs1, cs2, out csOut);
        }

        public static bool CoordinateMapIsTranslation(Image.TCoordinateMap cs)
        {
            // Asks the library whether the map is a pure translation; nothing is computed here.
            return Evtetix.Cvb.ImgLib.CoordinateMapIsTranslation(cs);
        }

        public static void BoundingRectangle(Image.TArea area, Image.TCoordinateMap cs, out Image.TDRect outRect)
        {
            // Combines an area and a map into one TDRect via the library.
            Evtetix.Cvb.ImgLib.BoundingRectangle(area, cs, out outRect);
        }

        public static int ImageDimension(Image.IMG img)
        { return Evtetix.Cvb.ImgLib.ImageDimension(img); }

        public static int ImageDatatype(Image.IMG img, int index)
        {
            // The int data-type code returned here is the value that BytesPerPixel, BitsPerPixel,
            // IsSignedDatatype, IsFloatDatatype and GetDatatypeMinMaxVal take.
            return Evtetix.Cvb.ImgLib.ImageDatatype(img, index);
        }

        public static int BytesPerPixel(int dataType)
        {
            // Takes a data-type code, not an image; ImageDatatype supplies one.
            return Evtetix.Cvb.ImgLib.BytesPerPixel(dataType);
        }

        public static int BitsPerPixel(int dataType)
        {
            // Like BytesPerPixel, it works on a data-type code.
            return Evtetix.Cvb.ImgLib.BitsPerPixel(dataType);
        }

        public static int ImageWidth(Image.IMG img)
        {
            // Forwards the handle and returns the library's width unchanged.
            return Evtetix.Cvb.ImgLib.ImageWidth(img);
        }

        public static int ImageHeight(Image.IMG img)
        {
            // Forwards the handle and returns the library's height unchanged.
            return Evtetix.Cvb.ImgLib.ImageHeight(img);
        }

        public static bool MaxImageArea(Image.IMG img, out Image.TArea area)
        {
            // The bool result says whether the area written to the out parameter can be used.
            return Evtetix.Cvb.ImgLib.MaxImageArea(img, out area);
        }

        public static bool IsOverlayImage(Image.IMG img)
        {
            // Queries the library about the image itself; HasOverlay below is a separate query.
            return Evtetix.Cvb.ImgLib.IsOverlayImage(img);
        }

        public static bool HasOverlay(Image.IMG img)
        {
            // A separate library query from IsOverlayImage.
            return Evtetix.Cvb.ImgLib.HasOverlay(img);
        }

        public static bool IsAll8Bit(Image.IMG img)
        {
            // Answered by the library without any caching here.
            return Evtetix.Cvb.ImgLib.IsAll8Bit(img);
        }

        public static bool MapTo8Bit(Image.IMG img, bool collectiveNormalization,
                                    out Image.IMG imgOut)
        {
            // Placeholder pattern as elsewhere; collectiveNormalization is passed through without
            // interpretation.
            imgOut = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.MapTo8Bit(img, collectiveNormalization, out imgOut._handle);
        }

        public static bool MapTo8Bit(Image.IMG img, bool collectiveNormalization,
                                    out SharedImg imgOut)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.MapTo8Bit(img, collectiveNormalization, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool PixelToImageCoordinates(Image.IMG img, double xP, double yP,
                                                    out double xI, out double yI)
        {
            // Returns a status bool, unlike PixelToImage below, which has no result.
            return Evtetix.Cvb.ImgLib.PixelToImageCoordinates(img, xP, yP, out xI, out yI);
        }

        public static bool ImageToPixelCoordinates(Image.IMG img, double xI, double yI,
                                                    out double xP, out double yP)
        {
            // Returns a status bool; ImageToPixel uses the same library call but does not pass
            // this bool on.
            return Evtetix.Cvb.ImgLib.ImageToPixelCoordinates(img, xI, yI, out xP, out yP);
        }

        public static bool GetImageOrigin(Image.IMG img, out double orgX, out double orgY)
        {
            // Reads the origin into two out doubles and returns the library's status.
            return Evtetix.Cvb.ImgLib.GetImageOrigin(img, out orgX, out orgY);
        }

        public static bool SetImageOrigin(Image.IMG img, double orgX, double orgY)
        {
            // Changes state held by the image in the library; every holder of the same handle sees
            // the new origin.
            return Evtetix.Cvb.ImgLib.SetImageOrigin(img, orgX, orgY);
        }

        public static bool GetImageCoordinates(Image.IMG img, out Image.TCoordinateMap cs)
        {
            // Returns the library's status; cs holds the image's full coordinate map.
            return Evtetix.Cvb.ImgLib.GetImageCoordinates(img, out cs);
        }

        public static bool SetImageCoordinates(Image.IMG img, Image.TCoordinateMap cs)
        {
            // The map is passed by value and stored by the library against the image, affecting
            // every holder of the handle.
            return Evtetix.Cvb.ImgLib.SetImageCoordinates(img, cs);
        }

        public static void PixelToImage(Image.IMG img,
                                        double xP, double yP,
                                    out double xI, out double yI)
        {
            // Calls the library's PixelToImage, a different member from PixelToImageCoordinates,
            // and has no status result.
            Evtetix.Cvb.ImgLib.PixelToImage(img, xP, yP, out xI, out yI);
        }

        public static void ImageToPixel(Image.IMG img,
                                        double xI, double yI,
                                    out double xP, out double yP)
        {
            // Delegates to the same library routine as ImageToPixelCoordinates; the bool it
            // returns is not passed on.
            Evtetix.Cvb.ImgLib.ImageToPixelCoordinates(img, xI, yI, out xP, out yP);
        }


        public static void PixelAreaToImage(Image.IMG img,
                                            Image.TArea pixelArea,
                                            out Image.TArea imageArea)
        {
            // Area form of PixelToImage, with no status result.
            Evtetix.Cvb.ImgLib.PixelAreaToImage(img, pixelArea, out imageArea);
        }


        public static void ImageAreaToPixel(Image.IMG img,
                                            Image.TArea imageArea,
                                            out Image.TArea pixelArea)
        {
            // Area form of ImageToPixel, with no status result.
            Evtetix.Cvb.ImgLib.ImageAreaToPixel(img, imageArea, out pixelArea);
        }

        public static bool GetPixel(Image.IMG img, int index,
                                    int x, int y, out int val)
        {
            // val is an int, so this overload carries only integer pixel values.
            return Evtetix.Cvb.ImgLib.GetPixel(img, index, x, y, out val);
        }

        public static bool SetPixel(Image.IMG img, int index,
                                    int x, int y, ref int val)
        {
            // val is passed by ref, so the library may write back into the caller's variable.
            return Evtetix.Cvb.ImgLib.SetPixel(img, index, x, y, ref val);
        }

        public static int PixVal(Image.IMG img, int index, int x, int y)
        {
            // Returns the value directly with no status flag, so a failure cannot be told apart
            // from a real pixel value.
            return Evtetix.Cvb.ImgLib.PixVal(img, index, x, y);
        }

        public static bool IsIUnknown(Image.OBJ hnd)
        {
            // Takes any OBJ, so image, pixel-list and other handles can all be tested.
            return Evtetix.Cvb.ImgLib.IsIUnknown(hnd);
        }

        public static bool IsImage(Image.OBJ hnd)
        {
            // Accepts any OBJ; useful before relabelling a handle with ToCvbIMG, which does not
            // check.
            return Evtetix.Cvb.ImgLib.IsImage(hnd);
        }

        public static bool IsGrabber(Image.OBJ hnd)
        {
            // Type test on an arbitrary handle, answered by the library.
            return Evtetix.Cvb.ImgLib.IsGrabber(hnd);
        }

        public static bool ReleaseObj(Image.OBJ handle)
        {
            // A null wrapper counts as already released and reports success without calling the
            // library.
            if (handle == null) return true;
            // The field is passed by ref, so whatever the library writes back lands in this
            // wrapper only; other wrappers holding the same number, such as ones made by the
            // copy-constructor or ToCvbIMG, keep the old value.
            return Evtetix.Cvb.ImgLib.ReleaseObject(ref handle._handle);
        }

        /// <summary>
        /// With the error flag set, any call that binds to this overload fails to compile; the body
        /// runs only if reached some other way.
        /// </summary>
        [Obsolete("it is not a valid operation to call ReleaseObj on a Cvb.ShareObj-derived entity", true)]
        public static bool ReleaseObj(SharedObj obj)
        {
            // A null argument returns true; any other argument throws InvalidOperationException.
            if (obj == null) return true;
            throw new InvalidOperationException("it is not a valid operation to call ReleaseObject on a Cvb.ShareObj-derived entity");
        }

        [Obsolete("Use ReleaseObj instead")]
        public static bool ReleaseObject(ref Image.OBJ hnd)
        {
            // Only the wrapper's field is passed by ref; the variable hnd itself is never
            // reassigned.
            if (hnd == null) return true;
            return Evtetix.Cvb.ImgLib.ReleaseObject(ref hnd._handle);
        }

        [Obsolete("Use ReleaseObj instead")]
        public static bool ReleaseObject(ref Image.IMG hnd)
        { if (hnd == null) return true; return Evtetix.Cvb.ImgLib.ReleaseObject(ref hnd._handle); }

        [Obsolete("Use ReleaseObj instead")]
        public static bool ReleaseObject(ref Image.PIXELLIST hnd)
        { if (hnd == null) return true; return Evtetix.Cvb.ImgLib.ReleaseObject(ref hnd._handle); }

        [Obsolete("Use ReleaseObj instead")]
        public static int ReleaseImage(Image.IMG img)
        {
            // No null check here; img goes straight to the library and its int result is returned.
            return Evtetix.Cvb.ImgLib.ReleaseImage(img);
        }

        /// <summary>
        /// Compile-time error for any call that binds here, with the same runtime guard as the
        /// other SharedObj overloads.
        /// </summary>
        [Obsolete("it is not a valid operation to call ReleaseImage on a Cvb.ShareObj-derived entity", true)]
        public static int ReleaseImage(SharedObj obj)
        {
            // Null returns 0 to match the int result of ReleaseImage; anything else throws.
            if (obj == null) return 0;
            throw new InvalidOperationException("it is not a valid operation to call ReleaseImage on a Cvb.ShareObj-derived entity");
        }

        public static bool ShareObject(Image.OBJ hnd)
        {
            // Forwards the handle unchanged; no field of the wrapper is written.
            return Evtetix.Cvb.ImgLib.ShareObject(hnd);
        }

        /// <summary>
        /// Calls that bind here fail to compile because of the error flag.
        /// </summary>
        [Obsolete("it is not a valid operation to call ShareObject on a Cvb.ShareObj-derived entity", true)]
        public static bool ShareObject(SharedObj obj)
        {
            // Null returns true; a non-null object throws InvalidOperationException.
            if (obj == null) return true;
            throw new InvalidOperationException("it is not a valid operation to call ShareObject on a Cvb.ShareObj-derived entity");
        }

        public static int ShareImage(Image.IMG img)
        {
            // Unlike ShareObject it returns an int, passed through unchanged.
            return Evtetix.Cvb.ImgLib.ShareImage(img);
        }

        public static int RefCount(Image.OBJ hnd)
        {
            // Reports the library's count for the handle; nothing here changes it.
            return Evtetix.Cvb.ImgLib.RefCount(hnd);
        }

        public static int ReleaseIUnknown(Image.OBJ hnd)
        {
            // Returns the library's int result unchanged.
            return Evtetix.Cvb.ImgLib.ReleaseIUnknown(hnd);
        }

        public static bool LoadImageFile(string fileName,
                                        out Image.IMG img)
        {
            // The placeholder is assigned before the file is read, so img is non-null even when
            // loading fails.
            img = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.LoadImageFile(fileName, out img._handle);
        }

        public static bool LoadImageFile(string fileName,
                                        out SharedImg img)
        {
            nint sharedHandle;
            // The loaded handle is wrapped whatever the result.
            bool result = Evtetix.Cvb.ImgLib.LoadImageFile(fileName, out sharedHandle);
            img = new SharedImg(sharedHandle, false);
            return result;
        }

        [Obsolete("Use two-parameter version ImageToMemorySize")]
        public static int ImageToMemorySize(Image.IMG img)
        {
            // The library returns an IntPtr size.
            IntPtr size = Evtetix.Cvb.ImgLib.ImageToMemorySize(img);
            // In a 64-bit process IntPtr.ToInt32 throws OverflowException for a size beyond the
            // int range, which the long-returning overload avoids.
            return size.ToInt32();
        }

        public static long ImageToMemoryRawSize(Image.IMG img)
        {
            IntPtr size = Evtetix.Cvb.ImgLib.ImageToMemoryRawSize(img);
            // Widened to long, so sizes beyond the int range survive.
            return size.ToInt64();
        }

        public static bool ImageToMemoryRaw(Image.IMG img, nint pMem, long capacity, Image.TRawFileLayout layout)
        {
            // capacity becomes an IntPtr, which throws OverflowException in a 32-bit process when
            // it exceeds the 32-bit range; layout is passed as its int value.
            return Evtetix.Cvb.ImgLib.ImageToMemoryRaw(img, pMem, new IntPtr(capacity), (int)layout);
        }

        public static void ImageToMemorySize(Image.IMG img, out long size)
        {
            // The same library call as the obsolete overload, returned through a long out
            // parameter.
            IntPtr intptrSize = Evtetix.Cvb.ImgLib.ImageToMemorySize(img);
            // ToInt64 never overflows, so large sizes are reported exactly.
            size = intptrSize.ToInt64();
        }

        public static bool ImageToMemory(Image.IMG img, nint memory, int capacity)
        {
            // memory and capacity describe a buffer the caller provides; nothing here allocates or
            // checks it.
            return Evtetix.Cvb.ImgLib.ImageToMemory(img, memory, new IntPtr(capacity));
        }

        public static bool ImageToMemory(Image.IMG img, nint memory, long capacity)
        {
            // The long capacity is subject to the same 32-bit IntPtr overflow rule as
            // ImageToMemoryRaw.
            return Evtetix.Cvb.ImgLib.ImageToMemory(img, memory, new IntPtr(capacity));
        }

        public static bool MemoryToImage(nint memory, int capacity,
                                        out Image.IMG img)
        {
            // The placeholder is assigned before the buffer is read, so img is non-null even on
            // failure.
            img = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.MemoryToImage(memory, new IntPtr(capacity), out img._handle);
        }

        public static bool MemoryToImage(nint memory, int capacity,
                                        out SharedImg img)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.MemoryToImage(memory, new IntPtr(capacity), out sharedHandle);
            img = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool MemoryToImage(nint memory, long capacity,
                                        out Image.IMG img)
        {
            // long-capacity variant; in a 32-bit process new IntPtr throws for values outside the
            // 32-bit range.
            img = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.MemoryToImage(memory, new IntPtr(capacity), out img._handle);
        }

        public static bool MemoryToImage(nint memory, long capacity,
                                        out SharedImg img)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.MemoryToImage(memory, new IntPtr(capacity), out sharedHandle);
            img = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool PasteClipboardImage(nint winHnd,
                                        out Image.IMG img)
        {
            // winHnd is forwarded unchanged; the placeholder gives the library a field to write.
            img = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.PasteClipboardImage(winHnd, out img._handle);
        }

        public static bool PasteClipboardImage(nint winHnd,
                                        out SharedImg img)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.PasteClipboardImage(winHnd, out sharedHandle);
            img = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool WriteImageFile(Image.IMG img, string fileName)
        {
            // Forwards image and name; the returned bool is the only status.
            return Evtetix.Cvb.ImgLib.WriteImageFile(img, fileName);
        }

        public static bool WriteLossyImageFile(Image.IMG img, double quality, string fileName)
        {
            // quality is forwarded as given; no range check happens here.
            return Evtetix.Cvb.ImgLib.WriteLossyImageFile(img, quality, fileName);
        }

        public static bool CopyImageClipboard(Image.IMG img, nint winHnd)
        {
            // winHnd is forwarded unchanged to the library.
            return Evtetix.Cvb.ImgLib.CopyImageClipboard(img, winHnd);
        }

        public static bool CreateDuplicateImage(Image.IMG inImg, out Image.IMG outImg)
        {
            // The placeholder pattern yields a second, separate handle that the caller must
            // release independently of inImg.
            outImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateDuplicateImage(inImg, out outImg._handle);
        }

        public static bool CreateDuplicateImage(Image.IMG inImg, out SharedImg outImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateDuplicateImage(inImg, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateDuplicateImageEx(Image.IMG inImg, out Image.IMG outImg)
        {
            // Same placeholder pattern, calling the library's Ex variant.
            outImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateDuplicateImageEx(inImg, out outImg._handle);
        }

        public static bool CreateDuplicateImageEx(Image.IMG inImg, out SharedImg outImg)
        {
            nint sharedHandle;
            // Ex variant; the wrapper is built whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateDuplicateImageEx(inImg, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateOverlayImage(Image.IMG inImg, out Image.IMG outImg)
        {
            // Placeholder pattern; the library writes the new handle into outImg's field.
            outImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateOverlayImage(inImg, out outImg._handle);
        }

        public static bool CreateOverlayImage(Image.IMG inImg, out SharedImg outImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateOverlayImage(inImg, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateNonOverlayImage(Image.IMG inImg, out Image.IMG outImg)
        {
            // Placeholder pattern, with the library's CreateNonOverlayImage as the call.
            outImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateNonOverlayImage(inImg, out outImg._handle);
        }

        public static bool CreateNonOverlayImage(Image.IMG inImg, out SharedImg outImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateNonOverlayImage(inImg, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateImageInsertList(Image.IMG i1, Image.IMG i2, int index,
                                bool share, bool intersect, out Image.IMG img)
        {
            // i1, i2, index and the share and intersect flags are forwarded in that order without
            // interpretation.
            img = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateImageInsertList(i1, i2, index, share, intersect, out img._handle);
        }

        public static bool CreateImageInsertList(Image.IMG i1, Image.IMG i2, int index,
                                bool share, bool intersect, out SharedImg img)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateImageInsertList(i1, i2, index, share, intersect, out sharedHandle);
            img = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateImageDeleteList(Image.IMG inImg,
                                        int index, int count,
                                        bool share, out Image.IMG outImg)
        {
            // index, count and share are forwarded unchanged; no range check is done here.
            outImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateImageDeleteList(inImg, index, count, share, out outImg._handle);
        }

        public static bool CreateImageDeleteList(Image.IMG inImg,
                                        int index, int count,
                                        bool share, out SharedImg outImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateImageDeleteList(inImg, index, count, share, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateImageSubList(Image.IMG inImg,
                                        int index, int count,
                                        bool share, out Image.IMG outImg)
        {
            // Same argument shape as CreateImageDeleteList, calling the library's sub-list
            // routine.
            outImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateImageSubList(inImg, index, count, share, out outImg._handle);
        }

        public static bool CreateImageSubList(Image.IMG inImg,
                                        int index, int count,
                                        bool share, out SharedImg outImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateImageSubList(inImg, index, count, share, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static void ImageToDC(Image.IMG img, nint dc,
                                    int left, int top,
                    int sourceLeft, int sourceTop,
                    int sourceRight, int sourceBottom,
                    int targetWidth, int targetHeight,
                    int redPage, int greenPage, int bluePage,
                    double gain, int offset)
        {
            // All fifteen arguments are forwarded in order; the call has no result, so failures
            // are not reported here.
            Evtetix.Cvb.ImgLib.ImageToDC(img, dc, left, top, sourceLeft, sourceTop, sourceRight, sourceBottom,
                        targetWidth, targetHeight, redPage, greenPage, bluePage, gain, offset);
        }

        public static void ImageToDCEx(Image.IMG img, nint dc,
                                    int left, int top,
                    int sourceLeft, int sourceTop,
                    int sourceRight, int sourceBottom,
                    int targetWidth, int targetHeight,
                    int redPage, int greenPage, int bluePage,
                    double gain, int offset, Image.TDisplayScaleMode mode)
        {
            // Same as ImageToDC plus the scale mode, which is cast to int as the last argument.
            Evtetix.Cvb.ImgLib.ImageToDCEx(img, dc, left, top, sourceLeft, sourceTop, sourceRight, sourceBottom,
                        targetWidth, targetHeight, redPage, greenPage, bluePage, gain, offset, (int)mode);
        }

        public static bool CreateCompatibleImage(Image.IMG inImg, int aWidth, int aHeight,
                        bool forceOverlay, out Image.IMG outImg)
        {
            // aWidth, aHeight and forceOverlay are forwarded unchanged; the new handle goes into
            // the placeholder.
            outImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateCompatibleImage(inImg, aWidth, aHeight, forceOverlay, out outImg._handle);
        }

        public static bool CreateCompatibleImage(Image.IMG inImg, int aWidth, int aHeight,
                        bool forceOverlay, out SharedImg outImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateCompatibleImage(inImg, aWidth, aHeight, forceOverlay, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateGenericImage(int aDimension, int aWidth, int aHeight,
                        bool forceOverlay, out Image.IMG img)
        {
            img = IntPtr.Zero;
            // Placeholder pattern; aDimension, aWidth, aHeight and forceOverlay are passed
            // straight through.
            return Evtetix.Cvb.ImgLib.CreateGenericImage(aDimension, aWidth, aHeight, forceOverlay, out img._handle);
        }

        public static bool CreateGenericImage(int aDimension, int aWidth, int aHeight,
                        bool forceOverlay, out SharedImg img)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateGenericImage(aDimension, aWidth, aHeight, forceOverlay, out sharedHandle);
            img = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateGenericImageDT(int aDimension, int aWidth, int aHeight,
                        int datatype, out Image.IMG img)
        {
            img = IntPtr.Zero;
            // Like CreateGenericImage, but takes an int data-type code in place of the overlay
            // flag.
            return Evtetix.Cvb.ImgLib.CreateGenericImageDT(aDimension, aWidth, aHeight, datatype, out img._handle);
        }

        public static bool CreateGenericImageDT(int aDimension, int aWidth, int aHeight,
                        int datatype, out SharedImg img)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateGenericImageDT(aDimension, aWidth, aHeight, datatype, out sharedHandle);
            img = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CopyOverlay(Image.IMG imgSource, Image.IMG imgTarget)
        {
            // Source and target order is kept as given; the target image is changed in place.
            return Evtetix.Cvb.ImgLib.CopyOverlay(imgSource, imgTarget);
        }

        public static bool ImageHistogram(Image.IMG img, int index, int density,
                                        Image.TArea area, [MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] int[] histogram)
        {
            // The histogram array is supplied by the caller and passed unchanged; its length is
            // not checked here.
            return Evtetix.Cvb.ImgLib.ImageHistogram(img, index, density, area, histogram);
        }

        public static bool CreateNormalizedImage(Image.IMG inImg, Image.TNormalizeMode mode,
                        double targetMeanMin, double targetVarianceMax, out Image.IMG outImg)
        {
            outImg = IntPtr.Zero;
            // The mode is cast to int; both target values are passed through without a check.
            return Evtetix.Cvb.ImgLib.CreateNormalizedImage(inImg, (int)mode, targetMeanMin, targetVarianceMax, out outImg._handle);
        }

        public static bool CreateNormalizedImage(Image.IMG inImg, Image.TNormalizeMode mode,
                        double targetMeanMin, double targetVarianceMax, out SharedImg outImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateNormalizedImage(inImg, (int)mode, targetMeanMin, targetVarianceMax, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateMeanVarianceImage(Image.IMG img,
                        out Image.IMG imgMean, out Image.IMG imgVariance)
        {
            // Both outputs need placeholders before the call because both fields are passed as out
            // arguments in one library call.
            imgMean = IntPtr.Zero;
            imgVariance = IntPtr.Zero;
            // The two handles are independent objects, each to be released separately.
            return Evtetix.Cvb.ImgLib.CreateMeanVarianceImage(img, out imgMean._handle, out imgVariance._handle);
        }

        public static bool CreateMeanVarianceImage(Image.IMG img,
                        out SharedImg imgMean, out SharedImg imgVariance)
        {
            nint sharedHandleMean;
            nint sharedHandleVariance;
            bool result = Evtetix.Cvb.ImgLib.CreateMeanVarianceImage(img, out sharedHandleMean, out sharedHandleVariance);
            // Both wrappers are built whatever the result, so neither out value is null after a
            // failure.
            imgMean = new SharedImg(sharedHandleMean, false);
            imgVariance = new SharedImg(sharedHandleVariance, false);
            return result;
        }

        public static bool CreateMinMaxImage(Image.IMG img,
                        out Image.IMG imgMin, out Image.IMG imgMax)
        {
            // Two placeholders are needed because the library writes both fields in one call.
            imgMin = IntPtr.Zero;
            imgMax = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateMinMaxImage(img, out imgMin._handle, out imgMax._handle);
        }

        public static bool CreateMinMaxImage(Image.IMG img,
                        out SharedImg imgMin, out SharedImg imgMax)
        {
            nint sharedHandleMin;
            nint sharedHandleMax;
            bool result = Evtetix.Cvb.ImgLib.CreateMinMaxImage(img, out sharedHandleMin, out sharedHandleMax);
            // As with CreateMeanVarianceImage, both wrappers exist even after failure.
            imgMin = new SharedImg(sharedHandleMin, false);
            imgMax = new SharedImg(sharedHandleMax, false);
            return result;
        }

        public static bool CreateLinearCombinationImage(Image.IMG sourceImg, bool reflect,
                        nint coefficients, out Image.IMG targetImg)
        {
            targetImg = IntPtr.Zero;
            // coefficients is a raw pointer whose contents and length are the caller's
            // responsibility.
            return Evtetix.Cvb.ImgLib.CreateLinearCombinationImage(sourceImg, reflect, coefficients, out targetImg._handle);
        }

        public static bool CreateLinearCombinationImage(Image.IMG sourceImg, bool reflect,
                        nint coefficients, out SharedImg targetImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateLinearCombinationImage(sourceImg, reflect, coefficients, out sharedHandle);
            targetImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateLinearCombinationImage(Image.IMG sourceImg, bool reflect,
                                        double[] coefficients, out Image.IMG targetImg)
        {
            targetImg = IntPtr.Zero;
            // The double[] overload lets the caller pass a managed array instead of a raw pointer.
            return Evtetix.Cvb.ImgLib.CreateLinearCombinationImage(sourceImg, reflect, coefficients, out targetImg._handle);
        }

        public static bool CreateLinearCombinationImage(Image.IMG sourceImg, bool reflect,
                                        double[] coefficients, out SharedImg targetImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateLinearCombinationImage(sourceImg, reflect, coefficients, out sharedHandle);
            targetImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateColorTransform(Image.IMG sourceImg,
                        int targetDimension, bool reflect,
                        nint coefficients, out Image.IMG targetImg)
        {
            targetImg = IntPtr.Zero;
            // targetDimension and reflect are forwarded with a raw coefficient pointer; no size
            // check is done here.
            return Evtetix.Cvb.ImgLib.CreateColorTransform(sourceImg, targetDimension, reflect, coefficients, out targetImg._handle);
        }

        public static bool CreateColorTransform(Image.IMG sourceImg,
                        int targetDimension, bool reflect,
                        nint coefficients, out SharedImg targetImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateColorTransform(sourceImg, targetDimension, reflect, coefficients, out sharedHandle);
            targetImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateColorFeatureImage(Image.IMG imgIn, out SharedImg imgOut)
        {
            nint sharedHandle;
            // The handle goes into a local and is wrapped afterwards.
            bool result = Evtetix.Cvb.ImgLib.CreateColorFeatureImage(imgIn, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateColorFeatureImage(Image.IMG imgIn, out Image.IMG imgOut)
        {
            nint sharedHandle;
            // Unlike the other IMG overloads, no placeholder is created first; the IMG is built
            // from the local after the call, so imgOut is non-null on both success and failure.
            bool result = Evtetix.Cvb.ImgLib.CreateColorFeatureImage(imgIn, out sharedHandle);
            imgOut = new IMG(sharedHandle);
            return result;
        }

        public static bool CreateColorTransform(Image.IMG sourceImg,
                        int targetDimension, bool reflect,
                        double[] coefficients, out Image.IMG targetImg)
        {
            targetImg = IntPtr.Zero;
            // Array-based coefficients; the placeholder pattern is unchanged.
            return Evtetix.Cvb.ImgLib.CreateColorTransform(sourceImg, targetDimension, reflect, coefficients, out targetImg._handle);
        }

        public static bool CreateColorTransform(Image.IMG sourceImg,
                        int targetDimension, bool reflect,
                        double[] coefficients, out SharedImg targetImg)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateColorTransform(sourceImg, targetDimension, reflect, coefficients, out sharedHandle);
            targetImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateImageMap(Image.IMG srcImg,
                               int srcLeft, int srcTop,
                   int srcRight, int srcBottom,
                   int dstWidth, int dstHeight,
                   out Image.IMG dstImg)
        {
            // The source rectangle and destination size are forwarded unchanged.
            dstImg = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.CreateImageMap(srcImg, srcLeft, srcTop, srcRight, srcBottom,
                                        dstWidth, dstHeight, out dstImg._handle);
        }

        public static bool CreateImageMap(Image.IMG srcImg,
                               int srcLeft, int srcTop,
                   int srcRight, int srcBottom,
                   int dstWidth, int dstHeight,
                   out SharedImg dstImg)
        {
            nint sharedHandle;
            bool result = Evtetix.Cvb.ImgLib.CreateImageMap(srcImg, srcLeft, srcTop, srcRight, srcBottom,
                                        dstWidth, dstHeight, out sharedHandle);
            dstImg = new SharedImg(sharedHandle, false);
            return result;
        }

        /// <summary>
        /// CreatePanoramicImageMap casts the chosen member to int.
        /// </summary>
        public enum TPanoramaMode
        {
            Horizontal = 0,
            Vertical = 1,
        }

        public static bool CreatePanoramicImageMap(Image.IMG srcA, Image.IMG srcB,
                                      Image.TPanoramaMode panoMode, out SharedImg dstImg)
        {
            nint sharedHandle;
            // srcA and srcB keep their order, and the mode goes to the library as its int value.
            bool result = Evtetix.Cvb.ImgLib.CreatePanoramicImageMap(srcA, srcB, (int)panoMode, out sharedHandle);
            dstImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreatePanoramicImageMap(Image.IMG srcA, Image.IMG srcB,
                                      Image.TPanoramaMode panoMode, out Image.IMG dstImg)
        {
            dstImg = IntPtr.Zero;
            // Placeholder pattern with the mode cast to int.
            return Evtetix.Cvb.ImgLib.CreatePanoramicImageMap(srcA, srcB, (int)panoMode, out dstImg._handle);
        }

        /// <summary>
        /// Unknown is -1; the other members count quarter turns from 0 to 3 as named.
        /// </summary>
        public enum TVPATRotation
        {
            VpatRot_Unknown = -1,
            VpatRot_0 = 0,
            VpatRot_90 = 1,
            VpatRot_180 = 2,
            VpatRot_270 = 3,
        }

        public static bool CreateRotatedImageMap(Image.IMG imgIn,
                                    Image.TVPATRotation rotation, out SharedImg dstImg)
        {
            nint sharedHandle;
            // The rotation goes to the library as its int value, so Unknown is sent as -1.
            bool result = Evtetix.Cvb.ImgLib.CreateRotatedImageMap(imgIn, (int)rotation, out sharedHandle);
            dstImg = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreateRotatedImageMap(Image.IMG imgIn,
                                    Image.TVPATRotation rotation, out Image.IMG dstImg)
        {
            dstImg = IntPtr.Zero;
            // Placeholder pattern with the rotation cast to int.
            return Evtetix.Cvb.ImgLib.CreateRotatedImageMap(imgIn, (int)rotation, out dstImg._handle);
        }

        /// <summary>
        /// X and y are passed by ref, so the callback changes the coordinates in place; pPrivate is
        /// the caller's opaque value.
        /// </summary>
        public delegate void TFNonlinear(nint pPrivate,
                                    ref double X, ref double y);

        public static bool CreateTransformedImage(Image.IMG inImg,
                                    int targetWidth, int targetHeight,
                                    Image.TFNonlinear transformation,
                                    nint pPrivate, out Image.IMG outImg)
        {
            outImg = IntPtr.Zero;
            // The delegate and pPrivate are forwarded unchanged; nothing here keeps the delegate
            // referenced after the call returns.
            return Evtetix.Cvb.ImgLib.CreateTransformedImage(inImg, targetWidth, targetHeight,
                                        transformation, pPrivate, out outImg._handle);
        }

        public static bool CreateTransformedImage(Image.IMG inImg,
                                    int targetWidth, int targetHeight,
                                    Image.TFNonlinear transformation,
                                    nint pPrivate, out SharedImg outImg)
        {
            nint sharedHandle;
            // Same forwarding of delegate and pPrivate as the IMG overload; wrapped after the call
            // whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateTransformedImage(inImg, targetWidth, targetHeight,
                                        transformation, pPrivate, out sharedHandle);
            outImg = new SharedImg(sharedHandle, false);
            return result;
        }

        [Obsolete("Use FindMaximaEx instead")]
        public static bool FindMaxima(Image.IMG img, int planeIndex,
                                int left, int top, int right, int bottom,
                                int locality, int threshold, out Image.PIXELLIST maxima)
        {
            // threshold is an int here, while FindMaximaEx takes a double.
            maxima = IntPtr.Zero;
            return Evtetix.Cvb.ImgLib.FindMaxima(img, planeIndex, left, top, right, bottom,
                                locality, threshold, out maxima._handle);
        }

        [Obsolete("Use FindMaximaEx instead")]
        public static bool FindMaxima(Image.IMG img, int planeIndex,
                                int left, int top, int right, int bottom,
                                int locality, int threshold, out SharedPixelList maxima)
        {
            nint sharedHandle;
            bool result = Evtetix.Cvb.ImgLib.FindMaxima(img, planeIndex, left, top, right, bottom,
                                locality, threshold, out sharedHandle);
            // Pixel-list results are wrapped in SharedPixelList rather than SharedImg, again
            // whatever the result.
            maxima = new SharedPixelList(sharedHandle, false);
            return result;
        }

        public static bool IsPixels(Image.OBJ hnd)
        {
            // Type test on any OBJ.
            return Evtetix.Cvb.ImgLib.IsPixels(hnd);
        }

        public static bool ListPixel(Image.PIXELLIST pixels, int listIndex,
                                out int pX, out int pY, out int pZ)
        {
            // Returns three int coordinates for listIndex; ListPixelEx gives the full double
            // vector.
            return Evtetix.Cvb.ImgLib.ListPixel(pixels, listIndex, out pX, out pY, out pZ);
        }

        public static int PixelListCount(Image.PIXELLIST pixels)
        {
            // Returns the library's count unchanged.
            return Evtetix.Cvb.ImgLib.PixelListCount(pixels);
        }

        public static bool SortPixelsByValue(Image.PIXELLIST pixels)
        {
            // Reorders the list in place; the handle stays the same.
            return Evtetix.Cvb.ImgLib.SortPixelsByValue(pixels);
        }

        public static bool SortPixelsByPosition(Image.PIXELLIST pixels, int x, int y)
        {
            // x and y are the reference position forwarded to the library; the list is changed in
            // place.
            return Evtetix.Cvb.ImgLib.SortPixelsByPosition(pixels, x, y);
        }

        public static bool TruncatePixelList(Image.PIXELLIST pixels, int n)
        {
            // Cuts the list in place; n is forwarded without a check.
            return Evtetix.Cvb.ImgLib.TruncatePixelList(pixels, n);
        }

        public static bool AddPixel(Image.PIXELLIST list, double[] data)
        {
            // The data array is forwarded as is; nothing here compares its length with
            // PixelListDimension.
            return Evtetix.Cvb.ImgLib.AddPixel(list, data);
        }

        public static Image.PIXELLIST ConcatenatePixelLists(Image.PIXELLIST listA, Image.PIXELLIST listB)
        {
            // The library returns an nint that becomes a PIXELLIST through the implicit operator,
            // so a zero result yields a zero-handle wrapper rather than null.
            return Evtetix.Cvb.ImgLib.ConcatenatePixelLists(listA, listB);
        }
        
        public static void ConcatenatePixelLists(Image.PIXELLIST listA, Image.PIXELLIST listB, out SharedPixelList concatenatedList)
        {
            // Same library call as the other overload, wrapped in a SharedPixelList; there is no
            // status result.
            nint sharedHandle = Evtetix.Cvb.ImgLib.ConcatenatePixelLists(listA, listB);
            concatenatedList = new SharedPixelList(sharedHandle, false);
        }
        
        public static bool CopyPixelList(Image.PIXELLIST source, out Image.PIXELLIST target)
        {
            target = IntPtr.Zero;
            // Placeholder pattern for pixel lists, through PIXELLIST's implicit nint operator.
            return Evtetix.Cvb.ImgLib.CopyPixelList(source, out target._handle);
        }

        public static bool CopyPixelList(Image.PIXELLIST source, out SharedPixelList target)
        {
            nint sharedHandle;
            bool result = Evtetix.Cvb.ImgLib.CopyPixelList(source, out sharedHandle);
            // Wrapped after the call whatever the result.
            target = new SharedPixelList(sharedHandle, false);
            return result;
        }

        public static Image.PIXELLIST CreatePixelList(int dimension)
        {
            // Converted from the library's nint through the implicit operator, so there is no
            // separate status flag.
            return Evtetix.Cvb.ImgLib.CreatePixelList(dimension);
        }

        public static void CreatePixelList(int dimension, out SharedPixelList list)
        {
            // Wrapped immediately, with no status returned.
            nint sharedHandle = Evtetix.Cvb.ImgLib.CreatePixelList(dimension);
            list = new SharedPixelList(sharedHandle, false);
        }

        public static bool ListPixelEx(Image.PIXELLIST list, int index, out double[] data)
        {
            // The dimension has to be read first so that the buffer matches the vector length the
            // library writes for one entry.
            int dimension = PixelListDimension(list);
            // Allocated before the call because the library fills a caller-owned array. Example: a
            // list of dimension 3 yields a three-element array.
            data = new double[dimension];
            return Evtetix.Cvb.ImgLib.ListPixelEx(list, index, data);
        }
        
        public static bool RemoveAllPixels(Image.PIXELLIST list)
        {
            // Empties the list in place; the handle remains valid.
            return Evtetix.Cvb.ImgLib.RemoveAllPixels(list);
        }
        
        public static int PixelListDimension(Image.PIXELLIST list)
        {
            // ListPixelEx uses this to size its buffer.
            return Evtetix.Cvb.ImgLib.PixelListDimension(list);
        }
        
        public static bool RemovePixel(Image.PIXELLIST list, int index)
        {
            // index is forwarded without a range check.
            return Evtetix.Cvb.ImgLib.RemovePixel(list, index);
        }
        
        public static bool SortPixelsEx(Image.PIXELLIST list, double[] projectionVector)
        {
            // The projection vector is forwarded as is; its length is not checked against the list
            // dimension.
            return Evtetix.Cvb.ImgLib.SortPixelsEx(list, projectionVector);
        }
        
        public static bool SeparatePixels(Image.PIXELLIST list, double[] qualityProjection, double separation)
        {
            // qualityProjection and separation are passed through; the list is changed in place.
            return Evtetix.Cvb.ImgLib.SeparatePixels(list, qualityProjection, separation);
        }

        //Return true on success, false otherwise.
        public static bool InitializeImageArea(Image.IMG img, int index,
                                    Image.TArea area, int val)
        {
            // index selects which part of the image is written; val is an int, while the Ex
            // variant takes a double.
            return Evtetix.Cvb.ImgLib.InitializeImageArea(img, index, area, val);
        }

        //Return true on success, false otherwise.
        public static bool InitializeImageAreaEx(Image.IMG img, int index,
                                    Image.TArea area, double val)
        {
            // Double-valued fill, forwarded without conversion.
            return Evtetix.Cvb.ImgLib.InitializeImageAreaEx(img, index, area, val);
        }

        //Return true on success, false otherwise.
        public static bool CopyImageArea(Image.IMG srcImg, Image.IMG dstImg,
                                int srcIndex, int dstIndex,
                                Image.TArea area,
                                int targetX0, int targetY0)
        {
            // Source and destination indices are separate, so data can move between different
            // planes; targetX0 and targetY0 place the copied area.
            return Evtetix.Cvb.ImgLib.CopyImageArea(srcImg, dstImg, srcIndex, dstIndex, area, targetX0, targetY0);
        }

        public static bool CopyImageRect(Image.IMG srcImg, Image.IMG dstImg,
                                int srcIndex, int dstIndex,
                                int srcLeft, int srcTop,
                                int srcRight, int srcBottom,
                                int targetX0, int targetY0)
        {
            // Rectangle form of CopyImageArea; all ten arguments are forwarded in order.
            return Evtetix.Cvb.ImgLib.CopyImageRect(srcImg, dstImg, srcIndex, dstIndex,
                                srcLeft, srcTop, srcRight, srcBottom,
                                targetX0, targetY0);
        }

        public static bool CopyImageRectPlanes(Image.IMG srcImg, Image.IMG dstImg,
                                int srcLeft, int srcTop,
                                int srcRight, int srcBottom,
                                int targetX0, int targetY0)
        {
            // Takes no index arguments, unlike CopyImageRect.
            return Evtetix.Cvb.ImgLib.CopyImageRectPlanes(srcImg, dstImg, srcLeft, srcTop,
                                srcRight, srcBottom, targetX0, targetY0);
        }

        /// <summary>
        /// Receives pPrivate and two raw pixel pointers plus the coordinates; its bool result is
        /// returned to the library.
        /// </summary>
        public delegate bool TFPixelBinary(nint pPrivate,
                                nint pPixel1, nint pPixel2,
                                int x, int y);

        /// <summary>
        /// Single-image counterpart of TFPixelBinary.
        /// </summary>
        public delegate bool TFPixelUnary(nint pPrivate,
                                nint pPixel, int x, int y);

        /// <summary>
        /// Used for both the start-line and end-line callbacks of the scan functions.
        /// </summary>
        public delegate bool TFLine(nint pPrivate, int linesToDo);

        public static int ScanImageBinary(Image.IMG img1, Image.IMG img2,
                                Image.TArea area, int density,
                                int dDX, int dDY, bool useCS,
                                Image.TFPixelBinary fPixel,
                                Image.TFLine fStartLine,
                                Image.TFLine fEndLine,
                                nint pPrivate)
        {
            // All callbacks and pPrivate are forwarded unchanged; nothing here keeps the delegates
            // referenced after the call returns. The int result is returned as is.
            return Evtetix.Cvb.ImgLib.ScanImageBinary(img1, img2, area, density, dDX, dDY, useCS,
                                fPixel, fStartLine, fEndLine, pPrivate);
        }

        public static int ScanImageUnary(Image.IMG img,
                                Image.TArea area, int density, bool useCS,
                                Image.TFPixelUnary fPixel,
                                Image.TFLine fStartLine,
                                Image.TFLine fEndLine,
                                nint pPrivate)
        {
            // Unary scan over one image with the same callback forwarding; pPrivate is passed
            // through untouched.
            return Evtetix.Cvb.ImgLib.ScanImageUnary(img, area, density, useCS,
                                fPixel, fStartLine, fEndLine, pPrivate);
        }

        public static int ScanPlaneBinary(Image.IMG img1, Image.IMG img2,
                                int index1, int index2,
                                Image.TArea area, int density,
                                int dDX, int dDY, bool useCS,
                                Image.TFPixelBinary fPixelBinary,
                                Image.TFLine fStartLine,
                                Image.TFLine fEndLine,
                                nint pPrivate)
        {
            // Like ScanImageBinary but with explicit plane indices for each image.
            return Evtetix.Cvb.ImgLib.ScanPlaneBinary(img1, img2, index1, index2, area, density,
                                dDX, dDY, useCS, fPixelBinary, fStartLine, fEndLine, pPrivate);
        }

        public static int ScanPlaneUnary(Image.IMG img, int index,
                                Image.TArea area, int density, bool useCS,
                                Image.TFPixelUnary fPixel,
                                Image.TFLine fStartLine,
                                Image.TFLine fEndLine,
                                nint pPrivate)
        {
            // Single-plane unary scan; the arguments are forwarded in order.
            return Evtetix.Cvb.ImgLib.ScanPlaneUnary(img, index, area, density, useCS,
                                fPixel, fStartLine, fEndLine, pPrivate);
        }

        /// <summary>
        /// Each named member is a single bit from 256 to 2048, so members combine with OR and are
        /// tested with AND against a data-type code.
        /// </summary>
        [Flags]
        public enum TDatatype
        {
            Signed = 256,
            Float = 512,
            Overlay = 1024,
            ComplexPacked = 2048,
        }

        public static bool IsSignedDatatype(int dataType)
        {
            // Forwards the raw code and returns the library's answer.
            return Evtetix.Cvb.ImgLib.IsSignedDatatype(dataType);
        }

        /// <summary>
        /// The negative Guess members lie outside the range of the positive models; ImageColorModel
        /// casts the library's int result to this type.
        /// </summary>
        public enum TColorModel
        {
            Guess_RGB = -2,
            Guess_Mono = -1,
            Unknown = 0,
            Mono = 1,
            RGB = 2,
            YUV = 3,
            HSI = 4,
            YCbCr = 5,
            LUV = 6,
            Lab = 7,
            HLS = 8,
            YCC = 9,
            HSV = 10,
            XYZ = 11
        }

        public static int NumPlanesNeededPerImage(Image.TColorModel colorModel)
        {
            // The color model goes to the library as its int value.
            return Evtetix.Cvb.ImgLib.NumPlanesNeededPerImage((int)colorModel);
        }

        public static bool IsFloatDatatype(int dataType)
        {
            // Forwards the raw code and returns the library's answer.
            return Evtetix.Cvb.ImgLib.IsFloatDatatype(dataType);
        }

        public static bool TransformPixelListCoordinates(Image.PIXELLIST list,
                                            Image.TCoordinateMap coord)
        {
            // Transforms the list in place with a coordinate map.
            return Evtetix.Cvb.ImgLib.TransformPixelListCoordinates(list, coord);
        }

        public static bool TransformPixelListMatrix(Image.PIXELLIST list,
                                    Image.TMatrix a,
                                    double offsetX, double offsetY)
        {
            // Matrix form with separate offsets, again changing the list in place.
            return Evtetix.Cvb.ImgLib.TransformPixelListMatrix(list, a, offsetX, offsetY);
        }

        public static bool CreateConcatenatedImage(Image.IMG[] images, bool shareMemory,
                                                    out Image.IMG imgOut)
        {
            // Assigned before the loop, so imgOut is a non-null placeholder even if the loop
            // throws.
            imgOut = IntPtr.Zero;
            // Raw handles are collected into a plain array because the library takes an array of
            // nint, not wrappers.
            nint[] tmpImages = new nint[images.LongLength];
            for (long i = 0; i < images.LongLength; i++)
            {
                // A null element throws NullReferenceException here, since ToIntPtr is called on
                // it.
                tmpImages[i] = images[i].ToIntPtr();
            }
            // The element count is passed as an IntPtr built from LongLength.
            return Evtetix.Cvb.ImgLib.CreateConcatenatedImage(tmpImages, new IntPtr(tmpImages.LongLength),
                                                    shareMemory, out imgOut._handle);
        }

        public static bool CreateConcatenatedImage(SharedImg[] images, bool shareMemory,
                                                out SharedImg imgOut)
        {
            // The same unwrapping, reading each SharedImg's Handle property instead of calling
            // ToIntPtr.
            nint[] tmpImages = new nint[images.LongLength];
            for (long i = 0; i < images.LongLength; i++)
            {
                tmpImages[i] = images[i].Handle;
            }
            nint sharedHandle;
            bool result = Evtetix.Cvb.ImgLib.CreateConcatenatedImage(tmpImages, new IntPtr(tmpImages.LongLength),
                                                    shareMemory, out sharedHandle);
            // Wrapped after the call whatever the result.
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool GetDatatypeMinMaxVal(int dataType, out int minVal, out int maxVal)
        {
            // Takes a data-type code such as one from ImageDatatype and reports its range through
            // two int outs.
            return Evtetix.Cvb.ImgLib.GetDatatypeMinMaxVal(dataType, out minVal, out maxVal);
        }

        public static bool FindMaximaEx(Image.IMG img, int planeIndex,
                            int left, int top, int right, int bottom,
                            int locality, double threshold, out Image.PIXELLIST maxima)
        {
            maxima = IntPtr.Zero;
            // threshold is a double here, unlike the obsolete FindMaxima.
            return Evtetix.Cvb.ImgLib.FindMaximaEx(img, planeIndex, left, top, right, bottom,
                                            locality, threshold, out maxima._handle);
        }

        public static bool FindMaximaEx(Image.IMG img, int planeIndex,
                            int left, int top, int right, int bottom,
                            int locality, double threshold, out SharedPixelList maxima)
        {
            nint sharedHandle;
            bool result = Evtetix.Cvb.ImgLib.FindMaximaEx(img, planeIndex, left, top, right, bottom,
                                            locality, threshold, out sharedHandle);
            // Wrapped after the call whatever the result.
            maxima = new SharedPixelList(sharedHandle, false);
            return result;
        }

        /// <summary>
        /// Cast to int by FindSubPixelMaxima.
        /// </summary>
        public enum TSubPixelMode
        {
            SP_None = 0,
            SP_Parabolic_Fast = 1,
            SP_Parabolic_Accurate = 2,
            SP_Gauss = 3
        }

        public static bool FindSubPixelMaxima(nint image, int planeIndex,
                                                int left, int top, int right, int bottom,
                                                int locality, double threshold, Image.TSubPixelMode subPixelMode, int radius,
                                                out SharedPixelList maxima)
        {
            nint sharedHandle;
            // Takes a raw nint image, so an IMG passed in goes through the implicit conversion and
            // a null IMG becomes IntPtr.Zero.
            bool result = Evtetix.Cvb.ImgLib.FindSubPixelMaxima(image, planeIndex, left, top, right, bottom,
                                                        locality, threshold, (int)subPixelMode, radius, out sharedHandle);
            // Wrapped after the call whatever the result.
            maxima = new SharedPixelList(sharedHandle, false);
            return result;
        }

        public static bool FindSubPixelMaxima(nint image, int planeIndex,
                                        int left, int top, int right, int bottom,
                                        int locality, double threshold, Image.TSubPixelMode subPixelMode, int radius,
                                        out Image.PIXELLIST maxima)
        {
            maxima = IntPtr.Zero;
            // Placeholder pattern for pixel lists, with subPixelMode cast to int and radius
            // forwarded unchanged.
            return Evtetix.Cvb.ImgLib.FindSubPixelMaxima(image, planeIndex, left, top, right, bottom,
                                                locality, threshold, (int)subPixelMode, radius, out maxima._handle);
        }

        public static bool CreateAreaSubImage(Image.IMG imgIn, Image.TArea area, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // Placeholder pattern; the area goes by value.
            return Evtetix.Cvb.ImgLib.CreateAreaSubImage(imgIn, area, out imgOut._handle);
        }

        public static bool CreateAreaSubImage(Image.IMG imgIn, Image.TArea area, out SharedImg imgOut)
        {
            nint sharedHandle;
            // Wrapped after the call whatever the result.
            bool result = Evtetix.Cvb.ImgLib.CreateAreaSubImage(imgIn, area, out sharedHandle);
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        /// <summary>
        /// Receives the buffer base pointer and the caller's pUserData.
        /// </summary>
        public delegate void PFFINALRELEASE(nint pBufferBase, nint pUserData);

        public static int CreateImageFromPointer(nint pImageMem, int memSize, int width, int height,
                                                    int numPlanes, int dataType,
                                                    int pitchX, int pitchY, int pitchPlane,
                                                    int[] planeOrder,
                                                    Image.PFFINALRELEASE releaseCallback,
                                                    nint pUserData,
                                                    out Image.IMG imgOut)
        {
            // Assigned before validation, so imgOut is a non-null placeholder even when the
            // parameter check fails.
            imgOut = IntPtr.Zero;
            // A null planeOrder skips the check; otherwise its length must equal numPlanes.
            // Example: numPlanes 3 with {2, 1, 0} passes, but {0, 1} returns the parameter error
            // without calling the library.
            if (planeOrder != null && planeOrder.Length != numPlanes)
                return Error.CVC_ERROR((int)Error.CVC_ERROR_CODES.CVC_E_PARAMETER);

            // memSize and the three pitches are widened to IntPtr. releaseCallback and pUserData
            // are forwarded unchanged, and nothing here keeps the delegate referenced after the
            // call returns.
            return Evtetix.Cvb.ImgLib.CreateImageFromPointer(pImageMem, new IntPtr(memSize), width, height,
                                                    numPlanes, dataType,
                                                    new IntPtr(pitchX), new IntPtr(pitchY), new IntPtr(pitchPlane),
                                                    planeOrder,
                                                    releaseCallback,
                                                    pUserData,
                                                    out imgOut._handle);
        }

        public static int CreateImageFromPointer(nint pImageMem, int memSize, int width, int height,
                                                    int numPlanes, int dataType,
                                                    int pitchX, int pitchY, int pitchPlane,
                                                    int[] planeOrder,
                                                    Image.PFFINALRELEASE releaseCallback,
                                                    nint pUserData,
                                                    out SharedImg imgOut)
        {
            // Same length check as the IMG overload.
            if (planeOrder != null && planeOrder.Length != numPlanes)
            {
                // Unlike the IMG overload, a failed check leaves imgOut null rather than a
                // placeholder.
                imgOut = null;
                return Error.CVC_ERROR((int)Error.CVC_ERROR_CODES.CVC_E_PARAMETER);
            }
            nint sharedHandle;
            int result = Evtetix.Cvb.ImgLib.CreateImageFromPointer(pImageMem, new IntPtr(memSize), width, height,
                                                    numPlanes, dataType,
                                                    new IntPtr(pitchX), new IntPtr(pitchY), new IntPtr(pitchPlane),
                                                    planeOrder,
                                                    releaseCallback,
                                                    pUserData,
                                                    out sharedHandle);
            // Built whatever the library's result, so only the parameter-check path yields null.
            imgOut = new Cvb.SharedImg(sharedHandle, false);
            return result;
        }

        public static int CreateImageFromPointer(nint pImageMem, long memSize, int width, int height,
                                                    int numPlanes, int dataType,
                                                    long pitchX, long pitchY, long pitchPlane,
                                                    int[] planeOrder,
                                                    Image.PFFINALRELEASE releaseCallback,
                                                    nint pUserData,
                                                    out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // long-size variant; the validation and placeholder order match the int version.
            if (planeOrder != null && planeOrder.Length != numPlanes)
                return Error.CVC_ERROR((int)Error.CVC_ERROR_CODES.CVC_E_PARAMETER);

            // In a 32-bit process new IntPtr throws OverflowException for a memSize or pitch
            // outside the 32-bit range.
            return Evtetix.Cvb.ImgLib.CreateImageFromPointer(pImageMem, new IntPtr(memSize), width, height,
                                                    numPlanes, dataType,
                                                    new IntPtr(pitchX), new IntPtr(pitchY), new IntPtr(pitchPlane),
                                                    planeOrder,
                                                    releaseCallback,
                                                    pUserData,
                                                    out imgOut._handle);
        }

        public static int CreateImageFromPointer(nint pImageMem, long memSize, int width, int height,
                                                    int numPlanes, int dataType,
                                                    long pitchX, long pitchY, long pitchPlane,
                                                    int[] planeOrder,
                                                    Image.PFFINALRELEASE releaseCallback,
                                                    nint pUserData,
                                                    out SharedImg imgOut)
        {
            // Same check as the other overloads; on failure imgOut is null and the error code is
            // returned.
            if (planeOrder != null && planeOrder.Length != numPlanes)
            {
                imgOut = null;
                return Error.CVC_ERROR((int)Error.CVC_ERROR_CODES.CVC_E_PARAMETER);
            }
            nint sharedHandle;
            int result = Evtetix.Cvb.ImgLib.CreateImageFromPointer(pImageMem, new IntPtr(memSize), width, height,
                                                    numPlanes, dataType,
                                                    new IntPtr(pitchX), new IntPtr(pitchY), new IntPtr(pitchPlane),
                                                    planeOrder,
                                                    releaseCallback,
                                                    pUserData,
                                                    out sharedHandle);
            // Wrapped after the call whatever the result.
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static Image.TColorModel ImageColorModel(Image.IMG imgIn)
        {
            // The raw int is cast to TColorModel, so a value without a named member still comes
            // through.
            return (TColorModel)Evtetix.Cvb.ImgLib.ImageColorModel(imgIn);
        }

        public static bool CreateOverlayFromPixelList(Image.PIXELLIST list, Image.IMG imgIn, out Image.IMG imgOut)
        {
            imgOut = IntPtr.Zero;
            // Placeholder pattern; the list and the reference image are forwarded unchanged.
            return Evtetix.Cvb.ImgLib.CreateOverlayFromPixelList(list, imgIn, out imgOut._handle);
        }

        public static bool CreateOverlayFromPixelList(Image.PIXELLIST list, Image.IMG imgIn, out SharedImg imgOut)
        {
            nint sharedHandle;
            bool result = Evtetix.Cvb.ImgLib.CreateOverlayFromPixelList(list, imgIn, out sharedHandle);
            // Wrapped after the call whatever the result.
            imgOut = new SharedImg(sharedHandle, false);
            return result;
        }

        public static bool CreatePixelListFromOverlay(Image.IMG imgIn, int dim,
                            int left, int top, int right, int bottom,
                            out Image.PIXELLIST list)
        {
            list = IntPtr.Zero;
            // dim and the rectangle are forwarded; the new list handle lands in the placeholder's
            // field.
            return Evtetix.Cvb.ImgLib.CreatePixelListFromOverlay(imgIn, dim, left, top, right, bottom, out list._handle);
        }

        public static bool CreatePixelListFromOverlay(Image.IMG imgIn, int dim,
                            int left, int top, int right, int bottom,
                            out SharedPixelList list)
        {
            nint sharedHandle;
            bool result = Evtetix.Cvb.ImgLib.CreatePixelListFromOverlay(imgIn, dim, left, top, right, bottom, out sharedHandle);
            // Wrapped after the call whatever the result.
            list = new SharedPixelList(sharedHandle, false);
            return result;
        }

        public static bool ModifyListPixel(Image.PIXELLIST list, int index, double[] data)
        {
            // Like AddPixel, the data length is not checked here.
            return Evtetix.Cvb.ImgLib.ModifyListPixel(list, index, data);
        }

        public static bool ApplyWhiteBalance(Image.IMG img, double gainRed, double gainGreen, double gainBlue)
        {
            // Changes the image in place with the three gains.
            return Evtetix.Cvb.ImgLib.ApplyWhiteBalance(img, gainRed, gainGreen, gainBlue);
        }

        public static bool CalculateWhiteBalance(Image.IMG img, Image.TArea aoi, out double gainRed, out double gainGreen,
                    out double gainBlue)
        {
            // Reports three gains in the same red, green, blue order that ApplyWhiteBalance takes.
            return Evtetix.Cvb.ImgLib.CalculateWhiteBalance(img, aoi, out gainRed, out gainGreen, out gainBlue);
        }

        /// <summary>
        /// The drawing functions cast the chosen member to int.
        /// </summary>
        public enum TDrawMode
        {
            DM_Set = 0,
            DM_AND = 1,
            DM_OR = 2
        }

        /// <summary>
        /// Off is the only member, so every drawing call sends 0 for the anti-alias mode.
        /// </summary>
        public enum TDrawAntiAliasMode
        {
            AAM_Off = 0
        }

        public static int DrawLineInImage(Image.IMG Image, int Index, 
                                        int X0, int Y0, int X1, int Y1, 
                                        double Intensity, int Thickness, 
                                        Image.TDrawMode DrawMode,
                                        Image.TDrawAntiAliasMode AntiAliasMode)
        {
            // Inside this body the parameter named Image hides the enclosing class, so a class
            // member here would need the Cvb.Image qualifier.
            return Evtetix.Cvb.ImgLib.DrawLineInImage(Image, Index, X0, Y0, X1, Y1,
                                                        Intensity, Thickness, (int)DrawMode,
                                                        (int)AntiAliasMode);
        }

        public static int DrawCircleInImage(Image.IMG image, int index, int centerX, int centerY, int radius, double intensity,
                                            int thickness, Image.TDrawMode drawMode, Image.TDrawAntiAliasMode antiAliasMode)
        {
            // Both enums are cast to int; radius and thickness are forwarded without a check.
            return Evtetix.Cvb.ImgLib.DrawCircleInImage(image, index, centerX, centerY, radius, intensity,
                                            thickness, (int)drawMode, (int)antiAliasMode);
        }

        public static int FillCircleInImage(Image.IMG image, int index, int centerX, int centerY, int radius,
                                            double intensity, Image.TDrawMode drawMode, Image.TDrawAntiAliasMode antiAliasMode)
        {
            // Filled variant, so it takes no thickness argument.
            return Evtetix.Cvb.ImgLib.FillCircleInImage(image, index, centerX, centerY, radius,
                                            intensity, (int)drawMode, (int)antiAliasMode);
        }

        public static int DrawEllipseInImage(Image.IMG image, int index, int centerX, int centerY,
                                            int axisA, int axisB, double rotation, double intensity,
                                            int thickness, Image.TDrawMode drawMode, Image.TDrawAntiAliasMode antiAliasMode)
        {
            // rotation is forwarded as a double without unit conversion.
            return Evtetix.Cvb.ImgLib.DrawEllipseInImage(image, index, centerX, centerY, axisA, axisB,
                                                rotation, intensity, thickness, (int)drawMode, (int)antiAliasMode);
        }

        public static int DrawAreaInImage(Image.IMG image, int index, Image.TArea area, double intensity,
                                        int thickness, Image.TDrawMode drawMode, Image.TDrawAntiAliasMode antiAliasMode)
        {
            // Outline of a TArea, passed by value.
            return Evtetix.Cvb.ImgLib.DrawAreaInImage(image, index, area, intensity, thickness, (int)drawMode, (int)antiAliasMode);
        }

        public static int FillAreaInImage(Image.IMG image, int index, Image.TArea area, double intensity,
                                        Image.TDrawMode drawMode, Image.TDrawAntiAliasMode antiAliasMode)
        {
            // Filled counterpart of DrawAreaInImage, without a thickness argument.
            return Evtetix.Cvb.ImgLib.FillAreaInImage(image, index, area, intensity, (int)drawMode, (int)antiAliasMode);
        }

        public static int FillEllipseInImage(Image.IMG image, int index, int centerX, int centerY,
                                             int axisA, int axisB, double rotation, double intensity,
                                             Image.TDrawMode drawMode, Image.TDrawAntiAliasMode antiAliasMode)
        {
            // Filled ellipse with the same axis and rotation arguments as DrawEllipseInImage.
            return Evtetix.Cvb.ImgLib.FillEllipseInImage(image, index, centerX, centerY, axisA, axisB, rotation,
                                                intensity, (int)drawMode, (int)antiAliasMode);
        }

        public static int FloodFillMono(Image.IMG image, int index, int centerX, int centerY, double intensity, double maxDelta)
        {
            // Starts at the given point; maxDelta is forwarded unchanged.
            return Evtetix.Cvb.ImgLib.FloodFillMono(image, index, centerX, centerY, intensity, maxDelta);
        }


        public static int FloodFillBitwise(Image.IMG image, int index, int centerX, int centerY, Image.TDrawMode drawMode, int val)
        {
            // The draw mode is cast to int and val is forwarded as the int operand.
            return Evtetix.Cvb.ImgLib.FloodFillBitwise(image, index, centerX, centerY, (int)drawMode, val);
        }
    #endregion
    }
}
