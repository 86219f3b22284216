using System;
using System.Text;
using Evtetix.Cvb;

namespace Cvb
{
    /// <summary>
    /// This class describes whether a PFNC format covers one or more color components.
    /// </summary>
    public static class PfncExtensions
    {
        /// <summary>
        /// Returns the specified bit depth of a PFNC format.
        /// </summary>
        /// <param name="format">The PFNC format whose size the function retrieves.</param>
        /// <return>The bit size of a PFNC format Value.</return>
        public static Core.PfncEffectiveSize PixelSize(this Core.PfncFormat format)
        {
            // The effective size sits in bits 16 to 23, so this masks that byte and shifts it
            // down. The enum values equal bit counts, so the cast gives the bit count directly.
            // For example, Mono8 = 17301505 = 0x01080001 gives 0x08, which is OCCUPY8BIT, and RGB8
            // = 0x02180014 gives 0x18, which is OCCUPY24BIT.
            int effectiveSize = ((int)format & 0x00FF0000) >> 16;
            return (Core.PfncEffectiveSize)effectiveSize;
        }

        /// <summary>
        /// Returns the number of components of a PFNC format.
        /// </summary>
        /// <param name="format">The PFNC format whose component count the function retrieves.</param>
        /// <return>The component size of a PFNC format Value.</return>
        public static Core.PfncComponentCount ComponentCount(this Core.PfncFormat format)
        {
            // The mask 0x7F000000 keeps bits 24 to 30 and drops bit 31, so the value is never
            // negative and the shift never sign-extends. For example, Mono8 = 0x01080001 gives 1
            // (SingleComponent) and RGB8 = 0x02180014 gives 2 (MultipleComponent).
            int componentCount = ((int)format & 0x7F000000) >> 24;
            return (Core.PfncComponentCount)componentCount;
        }
    }

    /// <summary>
    /// These are static wrappers over CVCoreLib. The Is* methods return bool; every other method
    /// returns the native code, where a value &gt;= 0 means success and a negative value is an
    /// error.
    /// </summary>
    public static partial class Core
    {

        #region enums
        /// <summary>
        /// The values are passed to the native side as int, so they must not be renumbered. Custom
        /// = -1 lies outside the non-negative predefined range.
        /// </summary>
        public enum CompositePurpose
        {
            Custom = -1,  // user provided composite purpose
            Image = 0,  // if it contains CVB::IMAGE objects.
            ImageList = 1,  // if it contains CVB::IMAGE- or CVB::IMAGELIST objects.
            MultiAoi = 2,  // if it contains multiple AOI, i.e. rectangles describing a rectangular ROI within another IMAGE.
            RangeMap = 3,  // if it contains maps containing gain and offset for each multiple data bin/interval of some source.
            PointCloud = 4,  // if it contains n PLANEENUMs for n-dimensional data, with ideally identical properties.
            ImageCube = 5,  // special kind of ImageList or PointCloud, containing m images, each with n planes
        };
        /// <summary>
        /// Coordinate roles set bit 12, so CoordCartesian_X = 1 &lt;&lt; 12 | 0 = 4096 and
        /// CoordSpherical_Theta = 4096 | 10 = 4106. Shift binds tighter than |, which keeps every
        /// coordinate role apart from the pixel roles 0 to 13.
        /// </summary>
        public enum PlaneRole
        {
            Undefined = -1,
            PixMono = 0,
            PixRGB_R = 1,
            PixRGB_G = 2,
            PixRGB_B = 3,
            PixYUV_Y = 4,
            PixYUV_U = 5,
            PixYUV_V = 6,
            PixHSV_H = 7,
            PixHSV_S = 8,
            PixHSV_V = 9,
            PixLAB_L = 10,
            PixLAB_A = 11,
            PixLAB_B = 12,
            PixConfidence = 13,
            // Coordinates
            CoordCartesian_X = 1 << 12 | 0,
            CoordCartesian_Y = 1 << 12 | 1,
            CoordCartesian_Z = 1 << 12 | 2,
            CoordPolar_Rho = 1 << 12 | 3,
            CoordPolar_Phi = 1 << 12 | 4,
            CoordCylindrical_Rho = 1 << 12 | 5,
            CoordCylindrical_Phi = 1 << 12 | 6,
            CoordCylindrical_Z = 1 << 12 | 7,
            CoordSpherical_Rho = 1 << 12 | 8,
            CoordSpherical_Phi = 1 << 12 | 9,
            CoordSpherical_Theta = 1 << 12 | 10,
        };
        /// <summary>
        /// The values come from the native side by a direct cast, so their numbers must match it.
        /// Undefined (-1) is used only as the failure fallback in TGetKind.
        /// </summary>
        public enum KindOfTransform
        {
            Undefined = -1,
            Matrix2x2 = 0,
            AffineMatrix3x2 = 1,
            Matrix3x3 = 2,
            AffineMatrix4x3 = 3,
            Matrix4x4 = 4,
            PerspectiveWarp = 5,
        };
        /// <summary>
        /// Only 1 and 2 are named, matching what ComponentCount can extract for the listed formats.
        /// Any other extracted number still casts without error.
        /// </summary>
        [Flags]
        public enum PfncComponentCount
        {
            SingleComponent = 1,
            MultipleComponent = 2,
        };
        /// <summary>
        /// Each value equals its bit count, so (int) of a PixelSize result is the number of bits.
        /// </summary>
        public enum PfncEffectiveSize
        {
            OCCUPY1BIT = 1,
            OCCUPY2BIT = 2,
            OCCUPY4BIT = 4,
            OCCUPY8BIT = 8,
            OCCUPY10BIT = 10,
            OCCUPY12BIT = 12,
            OCCUPY16BIT = 16,
            OCCUPY24BIT = 24,
            OCCUPY30BIT = 30,
            OCCUPY32BIT = 32,
            OCCUPY36BIT = 36,
            OCCUPY40BIT = 40,
            OCCUPY48BIT = 48,
            OCCUPY64BIT = 64,
        };
        /*
        * Comparable to the sample code in the PFNC document, these are the original
        * PFNC enumeration values
        */
        public enum PfncFormat
        {
            /// <summary>
            /// Each value packs its layout into the integer: bits 24 to 30 hold the component count
            /// and bits 16 to 23 the occupied bits, as read by PixelSize and ComponentCount. The
            /// low 16 bits are not decoded here. The values are cast straight to and from native
            /// integers, so they must not be renumbered.
            /// </summary>
            Mono1p = 16842807,
            Mono2p = 16908344,
            Mono4p = 17039417,

            Mono8 = 17301505,
            Mono8s = 17301506,  // Same as Mono8, but signed
            /// <summary>
            /// Mono10 = 0x01100003, so PixelSize reports OCCUPY16BIT, which matches the 16-bit
            /// container. Mono10p = 0x010A0046, so PixelSize reports OCCUPY10BIT.
            /// </summary>
            Mono10 = 17825795, // Max. 10 Bit packed into a 16 bit buffer
            Mono10p = 17432646,
            Mono12 = 17825797,// Max. 12 Bit packed into a 16 bit buffer
            Mono12p = 17563719,
            Mono14 = 17825829,
            Mono16 = 17825799,

            BayerBG8 = 17301515,
            BayerBG10 = 17825807,
            BayerBG10p = 17432658,
            BayerBG12 = 17825811,
            BayerBG12p = 17563731,
            BayerBG16 = 17825841,

            BayerGB8 = 17301514,
            BayerGB10 = 17825806,
            BayerGB10p = 17432660,
            BayerGB12 = 17825810,
            BayerGB12p = 17563733,
            BayerGB16 = 17825840,

            BayerGR8 = 17301512,
            BayerGR10 = 17825804,
            BayerGR10p = 17432662,
            BayerGR12 = 17825808,
            BayerGR12p = 17563735,
            BayerGR16 = 17825838,

            BayerRG8 = 17301513,
            BayerRG10 = 17825805,
            BayerRG10p = 17432664,
            BayerRG12 = 17825809,
            BayerRG12p = 17563737,
            BayerRG16 = 17825839,

            RGBa8 = 35651606,
            RGBa10 = 37748831,
            RGBa10p = 36175968,
            RGBa12 = 37748833,
            RGBa12p = 36700258,
            RGBa14 = 37748835,
            RGBa16 = 37748836,

            RGB8 = 35127316,
            RGB8_Planar = 35127329,
            /// <summary>
            /// RGB10 = 0x02300018, so PixelSize reports 48 bits (three 16-bit slots) and
            /// ComponentCount reports MultipleComponent.
            /// </summary>
            RGB10 = 36700184,// Max. 10 Bit packed into a 3 x 16 bit buffer
            RGB10_Planar = 36700194,// Max. 10 Bit packed into a 3 x 16 bit buffer
            RGB10p = 35520604,
            RGB10p32 = 35651613,
            RGB12 = 36700186,// Max. 12 Bit packed into a 3 x 16 bit buffer
            RGB12_Planar = 36700195,// Max. 12 Bit packed into a 3 x 16 bit buffer
            RGB12p = 35913821,
            RGB14 = 36700254,// Max. 14 Bit packed into a 3 x 16 bit buffer
            RGB16 = 36700211,
            RGB16_Planar = 36700196,
            RGB565p = 34603061,

            BGRa8 = 35651607,
            BGRa10 = 37748812,
            BGRa10p = 36175949,
            BGRa12 = 37748814,
            BGRa12p = 36700239,
            BGRa14 = 37748816,
            BGRa16 = 37748817,

            BGR8 = 35127317,
            BGR10 = 36700185, // Max. 10 Bit packed into a 3 x 16 bit buffer
            BGR10p = 35520584,
            BGR12 = 36700187,  // Max. 12 Bit packed into a 3 x 16 bit buffer
            BGR12p = 35913801,
            BGR14 = 36700234, // Max. 14 Bit packed into a 3 x 16 bit buffer
            BGR16 = 36700235,
            BGR565p = 34603062,

            R8 = 17301705,
            R10 = 17432778,
            R12 = 17563851,
            R16 = 17825996,

            G8 = 17301709,
            G10 = 17432782,
            G12 = 17563855,
            G16 = 17826000,

            B8 = 17301713,
            B10 = 17432786,
            B12 = 17563859,
            B16 = 17826004,

            Coord3D_ABC8 = 35127474,
            Coord3D_ABC8_Planar = 35127475,
            Coord3D_ABC10p = 35520731,
            Coord3D_ABC10p_Planar = 35520732,
            Coord3D_ABC12p = 35913950,
            Coord3D_ABC12p_Planar = 35913951,
            Coord3D_ABC16 = 36700345,
            Coord3D_ABC16_Planar = 36700346,
            /// <summary>
            /// Coord3D_ABC32f = 0x026000C0, so PixelSize yields 96. PfncEffectiveSize has no member
            /// with that value, but the cast still keeps the number.
            /// </summary>
            Coord3D_ABC32f = 39846080,
            Coord3D_ABC32f_Planar = 39846081,

            Coord3D_AC8 = 34603188,
            Coord3D_AC8_Planar = 34603189,
            Coord3D_AC10p = 34865392,
            Coord3D_AC10p_Planar = 34865393,
            Coord3D_AC12p = 35127538,
            Coord3D_AC12p_Planar = 35127539,
            Coord3D_AC16 = 35651771,
            Coord3D_AC16_Planar = 35651772,
            Coord3D_AC32f = 37748930,
            Coord3D_AC32f_Planar = 37748931,

            Coord3D_A8 = 17301679,
            Coord3D_A10p = 17432789,
            Coord3D_A12p = 17563864,
            Coord3D_A16 = 17825974,
            Coord3D_A32f = 18874557,

            Coord3D_B8 = 17301680,
            Coord3D_B10p = 17432790,
            Coord3D_B12p = 17563865,
            Coord3D_B16 = 17825975,
            Coord3D_B32f = 18874558,

            Coord3D_C8 = 17301681,
            Coord3D_C10p = 17432791,
            Coord3D_C12p = 17563866,
            Coord3D_C16 = 17825976,
            Coord3D_C32f = 18874559,

            Confidence1 = 17301700,
            Confidence1p = 16842949,
            Confidence8 = 17301702,
            Confidence16 = 17825991,
            Confidence32f = 18874568,

            BiColorBGRG8 = 34603174,
            BiColorBGRG10 = 35651753,
            BiColorBGRG10p = 34865322,
            BiColorBGRG12 = 35651757,
            BiColorBGRG12p = 35127470,
            BiColorRGBG8 = 34603173,
            BiColorRGBG10 = 35651751,
            BiColorRGBG10p = 34865320,
            BiColorRGBG12 = 35651755,
            BiColorRGBG12p = 35127468,

            SCF1WBWG8 = 17301607,
            SCF1WBWG10 = 17825896,
            SCF1WBWG10p = 17432681,
            SCF1WBWG12 = 17825898,
            SCF1WBWG12p = 17563755,
            SCF1WBWG14 = 17825900,
            SCF1WBWG16 = 17825901,

            SCF1WGWB8 = 17301614,
            SCF1WGWB10 = 17825903,
            SCF1WGWB10p = 17432688,
            SCF1WGWB12 = 17825905,
            SCF1WGWB12p = 17563762,
            SCF1WGWB14 = 17825907,
            SCF1WGWB16 = 17825908,

            SCF1WGWR8 = 17301621,
            SCF1WGWR10 = 17825910,
            SCF1WGWR10p = 17432695,
            SCF1WGWR12 = 17825912,
            SCF1WGWR12p = 17563769,
            SCF1WGWR14 = 17825914,
            SCF1WGWR16 = 17825915,

            SCF1WRWG8 = 17301628,
            SCF1WRWG10 = 17825917,
            SCF1WRWG10p = 17432702,
            SCF1WRWG12 = 17825919,
            SCF1WRWG12p = 17563776,
            SCF1WRWG14 = 17825921,
            SCF1WRWG16 = 17825922,

            YCbCr8 = 35127387,
            YCbCr8_CbYCr = 35127354,
            YCbCr10_CbYCr = 36700291,
            YCbCr10p_CbYCr = 35520644,
            YCbCr12_CbYCr = 36700293,
            YCbCr12p_CbYCr = 35913862,

            YCbCr411_8 = 34340954,
            YCbCr411_8_CbYYCrYY = 34340924,

            YCbCr422_8 = 34603067,
            YCbCr422_8_CbYCrY = 34603075,
            YCbCr422_10 = 35651685,
            YCbCr422_10_CbYCrY = 35651737,
            YCbCr422_10p = 34865287,
            YCbCr422_10p_CbYCrY = 34865306,
            YCbCr422_12 = 35651686,
            YCbCr422_12_CbYCrY = 35651739,
            YCbCr422_12p = 35127432,
            YCbCr422_12p_CbYCrY = 35127452,

            YCbCr601_8_CbYCr = 35127357,
            YCbCr601_10_CbYCr = 36700297,
            YCbCr601_10p_CbYCr = 35520650,
            YCbCr601_12_CbYCr = 36700299,
            YCbCr601_12p_CbYCr = 35913868,

            YCbCr601_411_8_CbYYCrYY = 34340927,
            YCbCr601_422_8 = 34603070,
            YCbCr601_422_8_CbYCrY = 34603076,
            YCbCr601_422_10 = 35651725,
            YCbCr601_422_10_CbYCrY = 35651741,
            YCbCr601_422_10p = 34865294,
            YCbCr601_422_10p_CbYCrY = 34865310,
            YCbCr601_422_12 = 35651727,
            YCbCr601_422_12_CbYCrY = 35651743,
            YCbCr601_422_12p = 35127440,
            YCbCr601_422_12p_CbYCrY = 35127456,

            YCbCr709_8_CbYCr = 35127360,
            YCbCr709_10_CbYCr = 36700305,
            YCbCr709_10p_CbYCr = 35520658,
            YCbCr709_12_CbYCr = 36700307,
            YCbCr709_12p_CbYCr = 35913876,
            YCbCr709_411_8_CbYYCrYY = 34340930,

            YCbCr709_422_8 = 34603073,
            YCbCr709_422_8_CbYCrY = 34603077,
            YCbCr709_422_10 = 35651733,
            YCbCr709_422_10_CbYCrY = 35651745,
            YCbCr709_422_10p = 34865302,
            YCbCr709_422_10p_CbYCrY = 34865314,
            YCbCr709_422_12 = 35651735,
            YCbCr709_422_12_CbYCrY = 35651747,
            YCbCr709_422_12p = 35127448,
            YCbCr709_422_12p_CbYCrY = 35127460,

            YCbCr2020_8_CbYCr = 35127540,
            YCbCr2020_10_CbYCr = 36700405,
            YCbCr2020_10p_CbYCr = 35520758,
            YCbCr2020_12_CbYCr = 36700407,
            YCbCr2020_12p_CbYCr = 35913976,

            YCbCr2020_411_8_CbYYCrYY = 34341113,

            YCbCr2020_422_8 = 34603258,
            YCbCr2020_422_8_CbYCrY = 34603259,
            YCbCr2020_422_10 = 35651836,
            YCbCr2020_422_10_CbYCrY = 35651837,
            YCbCr2020_422_10p = 34865406,
            YCbCr2020_422_10p_CbYCrY = 34865407,
            YCbCr2020_422_12 = 35651840,
            YCbCr2020_422_12_CbYCrY = 35651841,
            YCbCr2020_422_12p = 35127554,
            YCbCr2020_422_12p_CbYCrY = 35127555,

            YUV8_UYV = 35127328,
            YUV411_8_UYYVYY = 34340894,
            YUV422_8 = 34603058,
            YUV422_8_UYVY = 34603039,

            Mono10Packed = 17563652,
            Mono12Packed = 17563654,

            BayerBG10Packed = 17563689,
            BayerBG12Packed = 17563693,
            BayerGB10Packed = 17563688,
            BayerGB12Packed = 17563692,
            BayerGR10Packed = 17563686,
            BayerGR12Packed = 17563690,
            BayerRG10Packed = 17563687,
            BayerRG12Packed = 17563691,

            RGB10V1Packed = 35651612,
            RGB12V1Packed = 35913780,

            /// <summary>
            /// Only bit 31 is set here. Both PfncExtensions helpers mask that bit off, so PixelSize
            /// and ComponentCount return 0 for Custom, and 0 is not a named member of either enum.
            /// </summary>
            Custom = -2147483648,

            /// <summary>
            /// BufferGetPFNCValue reports this value when the native query fails. Both
            /// PfncExtensions helpers return 0 for it.
            /// </summary>
            InvalidPixelFormat = 0,
        };
        #endregion enums

        #region handle classes
        /// <summary>
        /// Composite objects are containers which support the real OCX/COM interface.
        /// </summary>
        public class COMPOSITE : Image.OBJ
        {
            /// <summary>
            /// Each handle class wraps a native handle held in Image.OBJ. The int, long and IntPtr
            /// constructors all feed the same base.
            /// </summary>
            public COMPOSITE(int handle) : base(handle) { }
            public COMPOSITE(long handle) : base(handle) { }
            public COMPOSITE(IntPtr handle) : base(handle) { }
            /// <summary>
            /// The new wrapper carries the same handle value, obtained through ToIntPtr.
            /// </summary>
            public COMPOSITE(COMPOSITE handle) : this(handle.ToIntPtr()) { }
            /// <summary>
            /// The conversions are implicit, so any int, long or IntPtr becomes a COMPOSITE without
            /// a cast. Use IsComposite to check what kind of object the handle really is.
            /// </summary>
            public static implicit operator COMPOSITE(int handle) { return new COMPOSITE(handle); }
            public static implicit operator COMPOSITE(long handle) { return new COMPOSITE(handle); }
            public static implicit operator COMPOSITE(IntPtr handle) { return new COMPOSITE(handle); }
        }
        /// <summary>
        /// Buffers are generic memory objects supporting multiple dimensions. A buffer may contain
        /// interleaved data, planar data as well as structured data.
        /// </summary>
        public class BUFFER : Image.OBJ
        {
            public BUFFER(int handle) : base(handle) { }
            public BUFFER(long handle) : base(handle) { }
            public BUFFER(IntPtr handle) : base(handle) { }
            /// <summary>
            /// The new wrapper carries the same handle value as the source BUFFER.
            /// </summary>
            public BUFFER(BUFFER handle) : this(handle.ToIntPtr()) { }
            public static implicit operator BUFFER(int handle) { return new BUFFER(handle); }
            public static implicit operator BUFFER(long handle) { return new BUFFER(handle); }
            public static implicit operator BUFFER(IntPtr handle) { return new BUFFER(handle); }
        }
        /// <summary>
        /// A plane represents a portion of a buffer exposing another meaning.
        /// </summary>
        public class PLANE : Image.OBJ
        {
            public PLANE(int handle) : base(handle) { }
            public PLANE(long handle) : base(handle) { }
            public PLANE(IntPtr handle) : base(handle) { }
            /// <summary>
            /// The new wrapper carries the same handle value as the source PLANE.
            /// </summary>
            public PLANE(PLANE handle) : this(handle.ToIntPtr()) { }

            public static implicit operator PLANE(int handle) { return new PLANE(handle); }
            public static implicit operator PLANE(long handle) { return new PLANE(handle); }
            public static implicit operator PLANE(IntPtr handle) { return new PLANE(handle); }
        }
        /// <summary>
        /// A planeenum consists of multiple planes.
        /// </summary>
        public class PLANEENUM : Image.OBJ
        {
            public PLANEENUM(int handle) : base(handle) { }
            public PLANEENUM(long handle) : base(handle) { }
            public PLANEENUM(IntPtr handle) : base(handle) { }
            /// <summary>
            /// The new wrapper carries the same handle value as the source PLANEENUM.
            /// </summary>
            public PLANEENUM(PLANEENUM handle) : this(handle.ToIntPtr()) { }
            public static implicit operator PLANEENUM(int handle) { return new PLANEENUM(handle); }
            public static implicit operator PLANEENUM(long handle) { return new PLANEENUM(handle); }
            public static implicit operator PLANEENUM(IntPtr handle) { return new PLANEENUM(handle); }
        }
        /// <summary>
        /// A transformation represents a scale, rotation, skewing or perspective distortion of image content.
        /// </summary>
        public class TRANSFORM : Image.OBJ
        {
            public TRANSFORM(int handle) : base(handle) { }
            public TRANSFORM(long handle) : base(handle) { }
            public TRANSFORM(IntPtr handle) : base(handle) { }
            /// <summary>
            /// The new wrapper carries the same handle value as the source TRANSFORM.
            /// </summary>
            public TRANSFORM(TRANSFORM handle) : this(handle.ToIntPtr()) { }
            /// <summary>
            /// The implicit conversion from IntPtr is what lets TSetCoefficients pass a raw IntPtr
            /// to TGetCoefficientCount.
            /// </summary>
            public static implicit operator TRANSFORM(int handle) { return new TRANSFORM(handle); }
            public static implicit operator TRANSFORM(long handle) { return new TRANSFORM(handle); }
            public static implicit operator TRANSFORM(IntPtr handle) { return new TRANSFORM(handle); }
        }
        #endregion handle classes
        #region methods
        #region compositeMethods
        /// <summary>
        /// Creates a flat composite with information about the purpose of the composite.
        /// This implements IMAGECREATECOMPOSITE.
        /// @param[in] Purpose enumeration which exposes the purpose of the composite.
        /// @param[in,out] hObj Pointer to a handle of an composite object.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static bool CreateComposite(CompositePurpose purpose, out COMPOSITE composite)
        {
            // composite stays null, and the method returns false, when the native call yields
            // IntPtr.Zero.
            composite = null;
            var handle = CVCoreLib.CreateComposite((int)purpose);
            if (handle == IntPtr.Zero)
                return false;
            composite = new COMPOSITE(handle);
            return true;
        }
        /// <summary>
        /// Creates a flat composite with information about the purpose of the composite.
        /// This implements IMAGECREATECOMPOSITE.
        /// @param[in] Purpose enumeration which exposes the purpose of the composite.
        /// @param[in,out] hObj Pointer to a handle of an composite object.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static bool CreateComposite(CompositePurpose purpose, out SharedComposite composite)
        {
            COMPOSITE hC;
            bool retVal = CreateComposite(purpose, out hC);
            // The SharedComposite is built from hC using the one-argument constructor, which
            // passes share = true. retVal is returned unchanged from the COMPOSITE overload. On
            // failure composite is null, and no wrapper is built.
            composite = retVal ? new SharedComposite(hC) : null;
            return retVal;
        }
        /// <summary>
        /// Returns true if hObj represents a COMPOSITE object.
        /// @param[in] hObj COMPOSITE object handle to check.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static bool IsComposite(COMPOSITE composite)
        {
            return CVCoreLib.IsComposite(composite);
        }
        /// <summary>
        /// Returns in purpose the purpose of the composite. See Cvb::COMPOSITE::CompositePurpose.
        /// @param[in] composite handle of the composite.
        /// @param[out] purpose variable receiving the purpose of the composite.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CompositeGetPurpose(COMPOSITE composite, out CompositePurpose purpose)
        {
            int enumValue;
            int retVal = CVCoreLib.CompositeGetPurpose(composite, out enumValue);
            // purpose is cast even when retVal is negative and is not reset to a fallback, so it
            // is only meaningful when the return value is >= 0.
            purpose = (CompositePurpose)enumValue;
            return retVal;
        }
        /// <summary>
        /// Returns the number of elements in a composite.
        /// @param[in] composite handle of the composite.
        /// @param[out] NumElements variable receiving number of composite elements.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CompositeGetCount(COMPOSITE composite, out int NumElements)
        {
            return CVCoreLib.CompositeGetCount(composite, out NumElements);
        }
        /// <summary>
        /// Returns the OBJECT at index Index from the composite.
        /// @param[in] composite handle of the composite.
        /// @param[in] Index index of the new element.
        /// @param[out] obj pointer to variable receiving the OBJECT element at Index.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CompositeGetAt(COMPOSITE composite, int Index, out Image.OBJ obj)
        {
            IntPtr hObj = IntPtr.Zero;
            int retVal = CVCoreLib.CompositeGetAt(composite, Index, out hObj);
            // The element is wrapped only when retVal >= 0; a negative code leaves obj null.
            obj = retVal < 0 ? null : new Image.OBJ(hObj);
            return retVal;
        }
        /// <summary>
        /// Returns the OBJECT at index Index from the composite.
        /// @param[in] composite handle of the composite.
        /// @param[in] Index index of the new element.
        /// @param[out] obj pointer to variable receiving the OBJECT element at Index.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CompositeGetAt(COMPOSITE composite, int Index, out SharedObj obj)
        {
            Image.OBJ hObj;
            int retVal = CompositeGetAt(composite, Index, out hObj);
            // hObj is wrapped only on success, so obj is null whenever the returned code is
            // negative.
            obj = (retVal < 0) ? null : new SharedObj(hObj);
            return retVal;
        }
        /// <summary>
        /// Inserts an element into the composite at index Index.
        /// @param[in] composite Composite hanlde into which the new element gets inserted.
        /// @param[in] Index index of the new element.
        /// @param[in] object hObj handle of the object, which gets inserted.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CompositeInsertAt(COMPOSITE composite, int Index, Image.OBJ obj)
        {
            return CVCoreLib.CompositeInsertAt(composite, Index, obj);
        }
        /// <summary>
        /// Removes the element at index Index from the composite.
        /// @param[in] composite Composite handle from which the element gets removed.
        /// @param[in] Index index of the new element.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CompositeRemoveAt(COMPOSITE composite, int Index)
        {
            return CVCoreLib.CompositeRemoveAt(composite, Index);
        }
        #endregion compositeMethods

        #region bufferMethods
        /// <summary>
        /// Checks whether hObj is a buffer object.
        /// @param[in] hBuffer the buffer object to check
        /// @return true if hBuffer is a valid CVC buffer handle
        /// </summary>
        public static bool IsBuffer(BUFFER hBuffer)
        {
            return CVCoreLib.IsBuffer(hBuffer);
        }

        /// <summary>
        /// Checks whether hBuffer is a PFNC buffer object.
        /// @param[in] hBuffer the buffer object to check
        /// @return true if hBuffer is a valid PFNC buffer object
        /// </summary>
        public static bool IsPfncBuffer(BUFFER hBuffer)
        {
            return CVCoreLib.IsPfncBuffer(hBuffer);
        }
        /// <summary>
        /// Retrieves in pBase the base address of this buffer. For interleaved buffers, this pointer points to the pixel value \a 0,0.
        /// This implements BUFFERGETBASEPTR.
        /// @param[in] Specifies the buffer object.
        /// @param[out] pBase pointer to variable for storing the base address
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int BufferGetBasePtr(BUFFER hBuffer, out IntPtr pBase)
        {
            // pBase is a raw native address. The garbage collector does not track it.
            return CVCoreLib.BufferGetBasePtr(hBuffer, out pBase);
        }
        /// <summary>
        /// Computes the current size in bytes of the image buffer.
        /// This implements BUFFERGETSIZE.
        /// @param[in] handle handle of the buffer object whose size is to be computed.
        /// @param[out] Size pointer to variable receiving the result.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int BufferGetSize(BUFFER hBuffer, out long Size)
        {
            UIntPtr res = UIntPtr.Zero;
            int retVal = CVCoreLib.BufferGetSize(hBuffer, out res);
            // A return value >= 0 counts as success, as in the other wrappers. The native size is
            // pointer-sized (size_t), so it is widened through ToUInt64 before the cast to long.
            if (retVal >= 0)
                Size = (long)res.ToUInt64();
            else
                Size = 0;
            return retVal;
        }
        /// <summary>
        /// Computes the allocated size in bytes of this buffer.
        /// This implements BUFFERGETCAPACITY.
        /// @param[in] handle handle of the buffer.
        /// @param[out] Capacity pointer to variable receiving the result.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int BufferGetCapacity(IntPtr hBuffer, out long Capacity)
        {
            UIntPtr res = UIntPtr.Zero;
            int retVal = CVCoreLib.BufferGetCapacity(hBuffer, out res);
            // The same conversion is used as in BufferGetSize. Capacity is 0 on failure, so test
            // the return value rather than the number.
            if (retVal >= 0)
                Capacity = (long)res.ToUInt64();
            else
                Capacity = 0;
            return retVal;
        }
        /// <summary>
        /// Retrieves the PFNC value for this buffer.
        /// @param[in] hBuffer Buffer object to query.
        /// @param[out] PixelFormat is the PFNC value of this buffer.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int BufferGetPFNCValue(BUFFER hBuffer, out PfncFormat PixelFormat)
        {
            uint res = 0;
            int retVal = CVCoreLib.BufferGetPFNCValue(hBuffer, out res);
            // The native value is a uint, and the cast reinterprets it as the int-based enum. A
            // value with bit 31 set therefore becomes a negative member such as Custom.
            if (retVal >= 0)
                PixelFormat = (PfncFormat)res;
            else
                PixelFormat = PfncFormat.InvalidPixelFormat;
            return retVal;
        }
        /// <summary>
        /// Retrieves the PFNC value name for this buffer via a second call.
        /// @param[in] format Pixel format value to get the name
        /// Call this function twice i.e.: first time the function returns the size of the expected string. Create a string buffer (len). Second time call allocate a string buffer of proper size (StringBuilder buffer = new StringBuilder(len);)and the function returns the string.
        /// </summary>
        /// <param name="format"> PFNC format value.</param>
        /// <param name="name"> Reference to a stringbuilder, valid on second call with an allocated stringbuilder</param>
        /// <returns> Error value</returns>
        public static int GetPFNCValueName(PfncFormat format, out string name)
        {
            // name stays empty if the length query fails, so an empty name can mean failure as
            // well as an empty result.
            name = string.Empty;
            IntPtr len;
            // The first call passes a null buffer and only receives the required length in len.
            int retVal = CVCoreLib.GetPFNCValueName((uint)format, IntPtr.Zero, out len);
            if (retVal >= 0)
            {
                // The StringBuilder capacity comes from the length the first call reported. The
                // length must fit in an int, because ToInt32 is used.
                StringBuilder buffer = new StringBuilder(len.ToInt32());
                // len goes back by ref, so the native side sees the capacity it asked for. The
                // returned code is from this second call; only the first call's result decides
                // whether the buffer is allocated.
                retVal = CVCoreLib.GetPFNCValueNameW((uint)format, buffer, ref len);
                name = buffer.ToString();
            }
            return retVal;
        }
        /// <summary>
        /// Get the number of dimensions of a buffer.
        /// This implements BUFFERGETRANK.
        /// @param[in] hMe Buffer object to query.
        /// @param[out] Rank must point to a variable which gets set on success.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int BufferGetRank(BUFFER hBuffer, out int Rank)
        {
            return CVCoreLib.BufferGetRank(hBuffer, out Rank);
        }
        /// <summary>
        /// Returns the number of elements in a specific Dimension of a buffer.
        /// This implements BUFFERGETLENGTH.
        /// @param[in] hBuffer Specifies the buffer for which to get the number of elements.
        /// @param[in] Dimension Specifies the dimension of the buffer for which to get the number of elements.
        /// @param[out] Length must point to a variable which gets set to the number of elements on success.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int BufferGetLength(BUFFER hBuffer, int Dimension, out long Length)
        {
            return CVCoreLib.BufferGetLength(hBuffer, Dimension, out Length);
        }
        /// <summary>
        /// Retrieves the byte increment in a given Dimension i.e. the byte offset between two successive elements in Dimension.
        /// This implements BUFFERGETINCREMENT.
        /// @param[in] hBuffer buffer to query.
        /// @param[in] Dimension dimension for which to get the increment.
        /// @param[out] Increment Specifies the variable which, on success, gets set to the byte increment.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int BufferGetIncrement(BUFFER hBuffer, int Dimension, out IntPtr Increment)
        {
            // Increment is the byte distance between successive elements in Dimension. For
            // example, with a base pointer B, an x increment of 3 and a y increment of 1920,
            // element (2, 1) lies at B + 2*3 + 1*1920 = B + 1926.
            return CVCoreLib.BufferGetIncrement(hBuffer, Dimension, out Increment);
        }
        /// <summary>
        /// Retrieves the number of horizontal elements of a 2D buffer. This is going to eventually replace cvcBufferGetLength with Dimension=0.
        /// This implements CVCBUFFERGETWIDTH.
        /// @param[in] hBuffer Specifies the buffer
        /// @param[out] Width Specifies a pointer to a pointer for receiving the horizontal count of elements in hBuffer's first dimension.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CVCBufferGetWidth(BUFFER hBuffer, out long Width)
        {
            // Dimension 0 is the horizontal length.
            return BufferGetLength(hBuffer, 0, out Width);
        }
        /// <summary>
        /// Retrieves the number of vertical elements of a 2D buffer. This is going to eventually replace cvcBufferGetLength with Dimension=1.
        /// This implements CVCBUFFERGETHEIGHT.
        /// @param[in] hBuffer Specifies the buffer
        /// @param[out] Height Specifies a pointer to a pointer for receiving the horizontal count of elements in hBuffer's second dimension.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CVCBufferGetHeight(BUFFER hBuffer, out long Height)
        {
            // Dimension 1 is the vertical length.
            return BufferGetLength(hBuffer, 1, out Height);
        }
        /// <summary>
        /// Retrieves the byte increment between two successive lines of a 2D buffer. This is going to eventually replace CVCBufferGetIncrement with Dimension=1.
        /// This implements CVCBUFFERGETYINCREMENT.
        /// @param[in] hBuffer Specifies the buffer
        /// @param[out] YInc Specifies a pointer to a pointer for receiving the byte increment from one line to the next in hBuffer.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int CVCBufferGetYIncrement(BUFFER hBuffer, out IntPtr YInc)
        {
            // Dimension 1 gives the byte step from one line to the next.
            return BufferGetIncrement(hBuffer, 1, out YInc);
        }
        #endregion bufferMethods

        #region planeMethods
        /// <summary>
        /// Returns true if hObj is a plane.@
        /// param[in] hObj object to check.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static bool IsPlane(PLANE hPlane)
        {
            return CVCoreLib.IsPlane(hPlane);
        }
        /// <summary>
        /// get the role of the plane
        /// This implements PLANEGETROLE
        /// @param[in] hPlane plane to query.
        /// @param[out] Role is the role to which the plane contributes
        /// @return Error value
        /// *@retval == 0 CVC_ERROR_OK
        /// *@retval < 0 some error code
        /// </summary>
        public static int PlaneGetRole(PLANE hPlane, out PlaneRole Role)
        {
            int res = 0;
            int retVal = CVCoreLib.PlaneGetRole(hPlane, out res);
            // A role outside the named members is still kept as its number by the cast.
            if (retVal >= 0)
                Role = (PlaneRole)res;
            else
                Role = PlaneRole.Undefined;
            return retVal;
        }
        /// <summary>
        /// query the type of a plane
        /// This implements PLANEGETDATATYPE
        /// @param[in] hPlane plane to query.
        /// @param[out] DataType pointer to variable receiving the datatype.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetDataType(PLANE hPlane, out int DataType)
        {
            // The data type is returned as a raw int and is not decoded here.
            return CVCoreLib.PlaneGetDataType(hPlane, out DataType);
        }
        /// <summary>
        /// get the base pointer of the plane (= address of the pixel at coordinates 0,0)
        /// This implements PLANEGETBASEPTR
        /// @param[in] hPlane plane to query.
        /// @param[out] pBase variable receiving the base pointer.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetBasePtr(PLANE hPlane, out IntPtr pBase)
        {
            return CVCoreLib.PlaneGetBasePtr(hPlane, out pBase);
        }
        /// <summary>
        /// query the rank, i.e., the number of dimensions
        /// This implements PLANEGETRANK
        /// @param[in] hPlane plane to query.
        /// @param[out] Rank pointer to variable receiving the rank.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetRank(PLANE hPlane, out int Rank)
        {
            return CVCoreLib.PlaneGetRank(hPlane, out Rank);
        }
        /// <summary>
        /// query the length of the plane in one dimension (e.g. the width of the image in x-direction).
        /// This implements PLANEGETLENGTH
        /// @param[in] hPlane plane to query.
        /// @param[in] Dimension 0,1,2... for x,y,z...
        /// @param[out] Length receives the length.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetLength(PLANE hPlane, int Dimension, out long Length)
        {
            return CVCoreLib.PlaneGetLength(hPlane, Dimension, out Length);
        }
        /// <summary>
        /// query the increment in one dimension
        /// This implements PLANEGETINCREMENT
        /// @param[in] hPlane plane to query.
        /// @param[in] Dimension 0,1,2... for x,y,z...
        /// @param[out] Increment receives the byte increment.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetIncrement(PLANE hPlane, int Dimension, out IntPtr Increment)
        {
            // This uses the same increment rule as BufferGetIncrement. IntPtr is pointer-sized, so
            // the value matches the native width in both 32- and 64-bit processes.
            return CVCoreLib.PlaneGetIncrement(hPlane, Dimension, out Increment);
        }
        /// <summary>
        /// This takes an object plus a plane index rather than a PLANE. It returns the base pointer
        /// and both increments in one native call.
        /// </summary>
        public static int PlaneGetPixelPointer(Image.OBJ hObj, int PlaneIndex, out IntPtr pScan0, out IntPtr XInc, out IntPtr YInc)
        {
            return CVCoreLib.PlaneGetPixelPointer(hObj, PlaneIndex, out pScan0, out XInc, out YInc);
        }
        /// <summary>
        /// query the length of the plane in x-dimension (e.g. the width of the image).
        /// This is there to provide legacy CVC support and is not to be used in new code.
        /// @param[in] hPlane plane to query.
        /// @param[out] Width receives the width.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetWidth(PLANE hPlane, out long Width)
        {
            // This is the same as PlaneGetLength with Dimension 0.
            return PlaneGetLength(hPlane, 0, out Width);
        }
        /// <summary>
        /// query the length of the plane in y-dimension (e.g. the height of the image).
        /// This is there to provide legacy CVC support and is not to be used in new code.
        /// @param[in] hPlane plane to query.
        /// @param[out] Height receives the height.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetHeight(PLANE hPlane, out long Height)
        {
            // This is the same as PlaneGetLength with Dimension 1.
            return PlaneGetLength(hPlane, 1, out Height);
        }
        /// <summary>
        /// query the increment in x-dimension.
        /// This is there to provide legacy CVC support and is not to be used in new code.
        /// @param[in] hPlane plane to query.
        /// @param[out] XInc receives the increment.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetXIncrement(PLANE hPlane, out IntPtr XInc)
        {
            // This is the same as PlaneGetIncrement with Dimension 0.
            return PlaneGetIncrement(hPlane, 0, out XInc);
        }
        /// <summary>
        /// query the increment in y-dimension.
        /// This is there to provide legacy CVC support and is not to be used in new code.
        /// @param[in] hPlane plane to query.
        /// @param[out] YInc receives the increment.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneGetYIncrement(PLANE hPlane, out IntPtr YInc)
        {
            // This is the same as PlaneGetIncrement with Dimension 1.
            return PlaneGetIncrement(hPlane, 1, out YInc);
        }
        #endregion planeMethods

        #region planeenumMethods
        /// <summary>
        /// Returns true if hObj represents a plane enum.
        /// This implements ISPLANEENUM.
        /// @param[in] hPlaneEnum Plane enum handle to check for validity.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static bool IsPlaneEnum(PLANEENUM hPlaneEnum)
        {
            return CVCoreLib.IsPlaneEnum(hPlaneEnum);
        }
        /// <summary>
        /// get the number of planes in the planeenum
        /// This implements PLANEENUMGETCOUNT
        /// @param[in] hPlaneEnum plane enum to query.
        /// @param[out] NumElements pointer to variable receiving the count.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneEnumGetCount(PLANEENUM hPlaneEnum, out int NumElements)
        {
            return CVCoreLib.PlaneEnumGetCount(hPlaneEnum, out NumElements);
        }
        /// <summary>
        /// get one of the planes from the planeenum
        /// This implements PLANEENUMGETAT
        /// @param[in] hPlaneEnum plane enum to query.
        /// @param[in] Index index of the plane to get.
        /// @param[out] hPlane pointer to variable receiving the plane.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneEnumGetAt(PLANEENUM hPlaneEnum, int Index, out PLANE hPlane)
        {
            IntPtr hObj;
            int retVal = CVCoreLib.PlaneEnumGetAt(hPlaneEnum, Index, out hObj);
            // The plane is wrapped only when retVal >= 0; otherwise hPlane is null.
            hPlane = retVal >= 0 ? new PLANE(hObj) : null;
            return retVal;
        }
        /// <summary>
        /// get one of the planes from the planeenum
        /// This implements PLANEENUMGETAT
        /// @param[in] hPlaneEnum plane enum to query.
        /// @param[in] Index index of the plane to get.
        /// @param[out] hPlane pointer to variable receiving the plane.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int PlaneEnumGetAt(PLANEENUM hPlaneEnum, int Index, out SharedPlane hPlane)
        {
            PLANE plane;
            int retVal = PlaneEnumGetAt(hPlaneEnum, Index, out plane);
            // The plane enum lends its plane, so the wrapper takes its own reference. On failure
            // hPlane is null, and no wrapper is built.
            hPlane = retVal >= 0 ? new SharedPlane(plane, true) : null;
            return retVal;
        }
        #endregion planeenumMethods

        #region transformMethods
        /// <summary>
        /// Check the handle whether it really is a TRANSFORM.
        /// This implements ISTRANSFORMATION.
        /// @param[in] hTransformation Transformation object to check for validity.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static bool IsTransformation(TRANSFORM hTransformation)
        {
            return CVCoreLib.IsTransformation(hTransformation);
        }
        /// <summary>
        /// Query the kind of the transformation.
        /// This implements TRANSFORMATIONGETKIND.
        /// @param[in] hTransformation Transformation object to query.
        /// @param[out] Kind Query result TRANSFORM::KindOfTransform.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int TGetKind(TRANSFORM hTransformation, out KindOfTransform Kind)
        {
            int res = 0;
            int retVal = CVCoreLib.TransformationGetKind(hTransformation, out res);
            if (retVal >= 0)
                Kind = (KindOfTransform)res;
            else
                Kind = KindOfTransform.Undefined;
            return retVal;
        }
        /// <summary>
        /// Return the number of coefficients in the transformation.
        /// This implements TRANSFORMATIONGETCOEFFICIENTCOUNT.
        /// @param[in] hTransformation Transformation object to query.
        /// @param[out] Count Address of variable to receive the result.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int TGetCoefficientCount(TRANSFORM hTransformation, out int Count)
        {
            return CVCoreLib.TransformationGetCoefficientCount(hTransformation, out Count);
        }

        /// <summary>
        /// Retrieve the coefficients in the transformation.
        /// This implements TRANSFORMATIONGETCOEFFICIENTS.
        /// @param[in] hTransformation Transformation object to query.
        /// @param[out] Coefficients Array to receive the result.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int TGetCoefficients(TRANSFORM hTransformation, out double[] Coefficients)
        {
            // Coefficients stays null if the count query fails. A count of 0 produces an empty
            // array, not null.
            Coefficients = null;
            int len = 0;
            int res = TGetCoefficientCount(hTransformation, out len);
            if (res < 0)
                return res;
            // The array is sized to exactly the reported count, so the native call can fill it
            // without a separate length argument.
            Coefficients = new double[len];
            return CVCoreLib.TranformationGetCoefficients(hTransformation, Coefficients);
        }
        /// <summary>
        /// Set the coefficients of the transformation.
        /// This implements TRANSFORMATIONSETCOEFFICIENTS.
        /// @param[in] hTransformation Transformation object to set.
        /// @param[in] Coefficients The coefficient array to be set.
        /// @return Error value
        /// @retval == 0 CVC_ERROR_OK
        /// @retval < 0 some error code
        /// </summary>
        public static int TSetCoefficients(IntPtr hTransformation, double[] Coefficients)
        {
            // The native coefficient count is queried first, so a too-short array is rejected
            // before any native write. hTransformation reaches TGetCoefficientCount through
            // TRANSFORM's implicit conversion from IntPtr.
            int len = 0;
            int retVal = TGetCoefficientCount(hTransformation, out len);
            if (retVal < 0)
                return retVal;
            // Coefficients must not be null, because .Length is read here. An array longer than
            // the count is passed through unchanged.
            if (Coefficients.Length < len)
                return Error.CVC_ERROR((int)Error.CVC_ERROR_CODES.CVC_E_NOTENOUGHDATA);
            return CVCoreLib.TransformationSetCoefficients(hTransformation, Coefficients);
        }
        #endregion transformMethods
        #endregion methods
    }

    #region sharedhandlesclasses
    public class SharedComposite : SharedObj
    {
        public SharedComposite(IntPtr handle, bool share) : base(handle, share) { }
        /// <summary>
        /// Constructors without a share argument pass true. Only the default constructor and
        /// explicit callers pass false.
        /// </summary>
        public SharedComposite(IntPtr handle) : this(handle, true) { }
        /// <summary>
        /// new IntPtr(long) throws OverflowException in a 32-bit process when the value does not
        /// fit in 32 bits.
        /// </summary>
        public SharedComposite(long handle) : this(new IntPtr(handle)) { }
        public SharedComposite(Core.COMPOSITE handle, bool share) : this(handle.ToIntPtr(), share) { }
        public SharedComposite(Core.COMPOSITE handle) : this(handle, true) { }
        /// <summary>
        /// The default instance holds IntPtr.Zero with share = false.
        /// </summary>
        public SharedComposite() : this(IntPtr.Zero, false) { }

        public static implicit operator Core.COMPOSITE(SharedComposite obj)
        {
            // A null SharedComposite converts to a COMPOSITE wrapping IntPtr.Zero, never to null.
            return (Core.COMPOSITE)(obj == null ? IntPtr.Zero : obj.Handle);
        }
    }

    public class SharedBuffer : SharedObj
    {
        public SharedBuffer(IntPtr handle, bool share) : base(handle, share) { }
        public SharedBuffer(IntPtr handle) : this(handle, true) { }
        public SharedBuffer(long handle) : this(new IntPtr(handle)) { }
        public SharedBuffer(Core.BUFFER handle, bool share) : this(handle.ToIntPtr(), share) { }
        public SharedBuffer(Core.BUFFER handle) : this(handle, true) { }
        public SharedBuffer() : this(IntPtr.Zero, false) { }

        public static implicit operator Core.BUFFER(SharedBuffer obj)
        {
            // A null SharedBuffer converts to a BUFFER wrapping IntPtr.Zero, never to null.
            return (Core.BUFFER)(obj == null ? IntPtr.Zero : obj.Handle);
        }
    }

    public class SharedPlane : SharedObj
    {
        public SharedPlane(IntPtr handle, bool share) : base(handle, share) { }
        public SharedPlane(IntPtr handle) : this(handle, true) { }
        public SharedPlane(long handle) : this(new IntPtr(handle)) { }
        public SharedPlane(Core.PLANE handle, bool share) : this(handle.ToIntPtr(), share) { }
        public SharedPlane(Core.PLANE handle) : this(handle, true) { }
        public SharedPlane() : this(IntPtr.Zero, false) { }

        public static implicit operator Core.PLANE(SharedPlane obj)
        {
            // A null SharedPlane converts to a PLANE wrapping IntPtr.Zero, never to null.
            return (Core.PLANE)(obj == null ? IntPtr.Zero : obj.Handle);
        }
    }

    public class SharedPlaneEnum : SharedObj
    {
        public SharedPlaneEnum(IntPtr handle, bool share) : base(handle, share) { }
        public SharedPlaneEnum(IntPtr handle) : this(handle, true) { }
        public SharedPlaneEnum(long handle) : this(new IntPtr(handle)) { }
        public SharedPlaneEnum(Core.PLANEENUM handle, bool share) : this(handle.ToIntPtr(), share) { }
        public SharedPlaneEnum(Core.PLANEENUM handle) : this(handle, true) { }
        public SharedPlaneEnum() : this(IntPtr.Zero, false) { }

        public static implicit operator Core.PLANEENUM(SharedPlaneEnum obj)
        {
            return (Core.PLANEENUM)(obj == null ? IntPtr.Zero : obj.Handle);
        }
    }

    public class SharedTransform : SharedObj
    {
        public SharedTransform(IntPtr handle, bool share) : base(handle, share) { }
        public SharedTransform(IntPtr handle) : this(handle, true) { }
        public SharedTransform(long handle) : this(new IntPtr(handle)) { }
        public SharedTransform(Core.TRANSFORM handle, bool share) : this(handle.ToIntPtr(), share) { }
        public SharedTransform(Core.TRANSFORM handle) : this(handle, true) { }
        public SharedTransform() : this(IntPtr.Zero, false) { }

        public static implicit operator Core.TRANSFORM(SharedTransform obj)
        {
            return (Core.TRANSFORM)(obj == null ? IntPtr.Zero : obj.Handle);
        }
    }
    #endregion sharedhandlesclasses
}
