/*
 * Declares the interop pieces of the wrapper: callback delegate signatures, enums with fixed
 * integer values, and a static class of P/Invoke entry points into one native utilities library.
 * All twelve internal callback signatures take an IntPtr pPrivate argument next to their data, and
 * most of them return bool. Every enum member has an explicit value, so reordering the
 * declarations never changes what a member is worth, but editing a value changes the integer every
 * caller passes on. Most UtilitiesLib methods return a one-byte bool, and the ones that return
 * text fill a StringBuilder that the caller sizes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Marshaled callback signatures. None of them has an UnmanagedFunctionPointer attribute, so
	/// the platform default calling convention applies, which is stdcall on 32-bit x86. When an
	/// instance becomes a function pointer, managed code must keep the delegate referenced as long
	/// as native code may call it, because the pointer alone does not keep it from being collected.
	/// </summary>
	internal delegate bool LineCallback(IntPtr pPrivate, int linesToDo);
	/// <summary>
	/// The bool parameter lastBlock has no MarshalAs attribute, so it crosses the boundary as the
	/// default four-byte value. This differs from the U1 returns in UtilitiesLib.
	/// </summary>
	internal delegate bool LineScanBlockCallback(int numBlocksPending, int startLine, int numLines, bool lastBlock, IntPtr pPrivate);
	internal delegate bool LineScanErrorCallback(int errorNumber, int data, IntPtr pPrivate);
	internal delegate bool LineScanImageCallback(int numImagesPending, int numLines, IntPtr pPrivate);
	
	/// <summary>
	/// Chooses whether a derived image gets its own copy of the pixels or shares the source
	/// buffers. With LinkPixels, a write through either image is visible in the other, because both
	/// refer to the same memory.
	/// </summary>
	public enum MappingOption
	{
		/// <summary>
		/// Copy pixels from source to destination.
		/// </summary>
		CopyPixels = 0,
		/// <summary>
		/// Share image buffers of source and destination.
		/// </summary>
		LinkPixels = 1,
	}

	/// <summary>
	/// Chooses how color components collapse into one grey value. The perceptive weights add up to
	/// 1.0, so R=100, G=200, B=50 gives 30 + 118 + 5.5 = 153.5, and white stays at full level.
	/// EqualWeights gives each component one third, so the same pixel gives about 116.7.
	/// </summary>
	public enum MonochromeConversion
	{
		/// <summary>
		/// Weight each color component equally
		/// </summary>
		EqualWeights = 0,
		/// <summary>
		/// Weight each color for the perceptive proportion of Red-Green-Blue, grey = (Red * 0.3) + (Green * 0.59) + (Blue * 0.11).
		/// </summary>
		PerceptiveWeights = 1,
	}

	/// <summary>
	/// Public event signature whose only argument is the INativeHandle raising the event. Handlers
	/// receive no separate event-args object.
	/// </summary>
	public delegate void NativeHandleEventDelegate(INativeHandle sender);

    /// <summary>
    /// The window size grows with the value: member value n covers a (2n + 1) by (2n + 1) grid. So
    /// Use3x3 = 1 gives 3x3, and Use9x9 = 4 gives 9x9. No member has value 0, so
    /// default(Neighborhood) is not a named size.
    /// </summary>
    public enum Neighborhood
    {
        /// <summary>
        /// It uses the 3x3 grid arround it, closest neighbors.
        /// </summary>
        Use3x3 = 1,
        /// <summary>
        /// It uses the 5x5 grid arround it.
        /// </summary>
        Use5x5 = 2,
        /// <summary>
        /// It uses the 7x7 grid arround it.
        /// </summary>
        Use7x7 = 3,
        /// <summary>
        /// It uses the 09x09 grid arround it.
        /// </summary>
        Use9x9 = 4,
    }
	
	/// <summary>
	/// NodeCallback returns nothing. NodeProcessCallback, below, adds an int Reason and returns
	/// bool to its native caller.
	/// </summary>
	internal delegate void NodeCallback(IntPtr node, IntPtr pPrivate);
	internal delegate bool NodeProcessCallback(IntPtr Node, int Reason, IntPtr pPrivate);
	/// <summary>
	/// Both coordinates are passed by ref, so the callback sees the incoming X and y values and can
	/// write new values back into the same two doubles.
	/// </summary>
	internal delegate void NonlinearCallback(IntPtr pPrivate, ref Double X, ref Double y);
	/// <summary>
	/// bufferSize is an IntPtr, so it keeps the native pointer width on both 32-bit and 64-bit
	/// processes. bufferType and eventID are plain ints.
	/// </summary>
	internal delegate void NotifyCallback(int eventID, IntPtr pBuffer, IntPtr bufferSize, int bufferType, IntPtr pPrivate);
	
	/// <summary>
	/// Set = 0, so an unassigned OverlayBitDrawMode reads as Set.
	/// </summary>
	public enum OverlayBitDrawMode
	{
		Set = 0,
		Erase = 1,
	}
	
	/// <summary>
	/// Horizontal = 0 is also default(PanoramaDirection).
	/// </summary>
	public enum PanoramaDirection
	{
		Horizontal = 0,
		Vertical = 1,
	}

	/// <summary>
	/// Pixel format identifiers stored as int. Comparisons must use the exact member, because
	/// formats with similar names have distinct values; for example, Mono10 and Mono10p differ.
	/// </summary>
	public enum PfncFormat : int
	{
		Mono1p = unchecked((int)0x01010037),
		Mono2p = unchecked((int)0x01020038),
		Mono4p = unchecked((int)0x01040039),
		Mono8 = unchecked((int)0x01080001),
		Mono8s = unchecked((int)0x01080002),
		Mono10 = unchecked((int)0x01100003),
		Mono10p = unchecked((int)0x010a0046),
		Mono12 = unchecked((int)0x01100005),
		Mono12p = unchecked((int)0x010c0047),
		Mono14 = unchecked((int)0x01100025),
		Mono16 = unchecked((int)0x01100007),
		BayerBG8 = unchecked((int)0x0108000b),
		BayerBG10 = unchecked((int)0x0110000f),
		BayerBG10p = unchecked((int)0x010a0052),
		BayerBG12 = unchecked((int)0x01100013),
		BayerBG12p = unchecked((int)0x010c0053),
		BayerBG16 = unchecked((int)0x01100031),
		BayerGB8 = unchecked((int)0x0108000a),
		BayerGB10 = unchecked((int)0x0110000e),
		BayerGB10p = unchecked((int)0x010a0054),
		BayerGB12 = unchecked((int)0x01100012),
		BayerGB12p = unchecked((int)0x010c0055),
		BayerGB16 = unchecked((int)0x01100030),
		BayerGR8 = unchecked((int)0x01080008),
		BayerGR10 = unchecked((int)0x0110000c),
		BayerGR10p = unchecked((int)0x010a0056),
		BayerGR12 = unchecked((int)0x01100010),
		BayerGR12p = unchecked((int)0x010c0057),
		BayerGR16 = unchecked((int)0x0110002e),
		BayerRG8 = unchecked((int)0x01080009),
		BayerRG10 = unchecked((int)0x0110000d),
		BayerRG10p = unchecked((int)0x010a0058),
		BayerRG12 = unchecked((int)0x01100011),
		BayerRG12p = unchecked((int)0x010c0059),
		BayerRG16 = unchecked((int)0x0110002f),
		RGBa8 = unchecked((int)0x02200016),
		RGBa10 = unchecked((int)0x0240005f),
		RGBa10p = unchecked((int)0x02280060),
		RGBa12 = unchecked((int)0x02400061),
		RGBa12p = unchecked((int)0x02300062),
		RGBa14 = unchecked((int)0x02400063),
		RGBa16 = unchecked((int)0x02400064),
		RGB8 = unchecked((int)0x02180014),
		RGB8_Planar = unchecked((int)0x02180021),
		RGB10 = unchecked((int)0x02300018),
		RGB10_Planar = unchecked((int)0x02300022),
		RGB10p = unchecked((int)0x021e005c),
		RGB10p32 = unchecked((int)0x0220001d),
		RGB12 = unchecked((int)0x0230001a),
		RGB12_Planar = unchecked((int)0x02300023),
		RGB12p = unchecked((int)0x0224005d),
		RGB14 = unchecked((int)0x0230005e),
		RGB16 = unchecked((int)0x02300033),
		RGB16_Planar = unchecked((int)0x02300024),
		RGB565p = unchecked((int)0x02100035),
		BGRa8 = unchecked((int)0x02200017),
		BGRa10 = unchecked((int)0x0240004c),
		BGRa10p = unchecked((int)0x0228004d),
		BGRa12 = unchecked((int)0x0240004e),
		BGRa12p = unchecked((int)0x0230004f),
		BGRa14 = unchecked((int)0x02400050),
		BGRa16 = unchecked((int)0x02400051),
		BGR8 = unchecked((int)0x02180015),
		BGR10 = unchecked((int)0x02300019),
		BGR10p = unchecked((int)0x021e0048),
		BGR12 = unchecked((int)0x0230001b),
		BGR12p = unchecked((int)0x02240049),
		BGR14 = unchecked((int)0x0230004a),
		BGR16 = unchecked((int)0x0230004b),
		BGR565p = unchecked((int)0x02100036),
		R8 = unchecked((int)0x010800c9),
		R10 = unchecked((int)0x010a00ca),
		R12 = unchecked((int)0x010c00cb),
		R16 = unchecked((int)0x011000cc),
		G8 = unchecked((int)0x010800cd),
		G10 = unchecked((int)0x010a00ce),
		G12 = unchecked((int)0x010c00cf),
		G16 = unchecked((int)0x011000d0),
		B8 = unchecked((int)0x010800d1),
		B10 = unchecked((int)0x010a00d2),
		B12 = unchecked((int)0x010c00d3),
		B16 = unchecked((int)0x011000d4),
		Coord3D_ABC8 = unchecked((int)0x021800b2),
		Coord3D_ABC8_Planar = unchecked((int)0x021800b3),
		Coord3D_ABC10p = unchecked((int)0x021e00db),
		Coord3D_ABC10p_Planar = unchecked((int)0x021e00dc),
		Coord3D_ABC12p = unchecked((int)0x022400de),
		Coord3D_ABC12p_Planar = unchecked((int)0x022400df),
		Coord3D_ABC16 = unchecked((int)0x023000b9),
		Coord3D_ABC16_Planar = unchecked((int)0x023000ba),
		Coord3D_ABC32f = unchecked((int)0x026000c0),
		Coord3D_ABC32f_Planar = unchecked((int)0x026000c1),
		Coord3D_AC8 = unchecked((int)0x021000b4),
		Coord3D_AC8_Planar = unchecked((int)0x021000b5),
		Coord3D_AC10p = unchecked((int)0x021400f0),
		Coord3D_AC10p_Planar = unchecked((int)0x021400f1),
		Coord3D_AC12p = unchecked((int)0x021800f2),
		Coord3D_AC12p_Planar = unchecked((int)0x021800f3),
		Coord3D_AC16 = unchecked((int)0x022000bb),
		Coord3D_AC16_Planar = unchecked((int)0x022000bc),
		Coord3D_AC32f = unchecked((int)0x024000c2),
		Coord3D_AC32f_Planar = unchecked((int)0x024000c3),
		Coord3D_A8 = unchecked((int)0x010800af),
		Coord3D_A10p = unchecked((int)0x010a00d5),
		Coord3D_A12p = unchecked((int)0x010c00d8),
		Coord3D_A16 = unchecked((int)0x011000b6),
		Coord3D_A32f = unchecked((int)0x012000bd),
		Coord3D_B8 = unchecked((int)0x010800b0),
		Coord3D_B10p = unchecked((int)0x010a00d6),
		Coord3D_B12p = unchecked((int)0x010c00d9),
		Coord3D_B16 = unchecked((int)0x011000b7),
		Coord3D_B32f = unchecked((int)0x012000be),
		Coord3D_C8 = unchecked((int)0x010800b1),
		Coord3D_C10p = unchecked((int)0x010a00d7),
		Coord3D_C12p = unchecked((int)0x010c00da),
		Coord3D_C16 = unchecked((int)0x011000b8),
		Coord3D_C32f = unchecked((int)0x012000bf),
		Confidence1 = unchecked((int)0x010800c4),
		Confidence1p = unchecked((int)0x010100c5),
		Confidence8 = unchecked((int)0x010800c6),
		Confidence16 = unchecked((int)0x011000c7),
		Confidence32f = unchecked((int)0x012000c8),
		BiColorBGRG8 = unchecked((int)0x021000a6),
		BiColorBGRG10 = unchecked((int)0x022000a9),
		BiColorBGRG10p = unchecked((int)0x021400aa),
		BiColorBGRG12 = unchecked((int)0x022000ad),
		BiColorBGRG12p = unchecked((int)0x021800ae),
		BiColorRGBG8 = unchecked((int)0x021000a5),
		BiColorRGBG10 = unchecked((int)0x022000a7),
		BiColorRGBG10p = unchecked((int)0x021400a8),
		BiColorRGBG12 = unchecked((int)0x022000ab),
		BiColorRGBG12p = unchecked((int)0x021800ac),
		SCF1WBWG8 = unchecked((int)0x01080067),
		SCF1WBWG10 = unchecked((int)0x01100068),
		SCF1WBWG10p = unchecked((int)0x010a0069),
		SCF1WBWG12 = unchecked((int)0x0110006a),
		SCF1WBWG12p = unchecked((int)0x010c006b),
		SCF1WBWG14 = unchecked((int)0x0110006c),
		SCF1WBWG16 = unchecked((int)0x0110006d),
		SCF1WGWB8 = unchecked((int)0x0108006e),
		SCF1WGWB10 = unchecked((int)0x0110006f),
		SCF1WGWB10p = unchecked((int)0x010a0070),
		SCF1WGWB12 = unchecked((int)0x01100071),
		SCF1WGWB12p = unchecked((int)0x010c0072),
		SCF1WGWB14 = unchecked((int)0x01100073),
		SCF1WGWB16 = unchecked((int)0x01100074),
		SCF1WGWR8 = unchecked((int)0x01080075),
		SCF1WGWR10 = unchecked((int)0x01100076),
		SCF1WGWR10p = unchecked((int)0x010a0077),
		SCF1WGWR12 = unchecked((int)0x01100078),
		SCF1WGWR12p = unchecked((int)0x010c0079),
		SCF1WGWR14 = unchecked((int)0x0110007a),
		SCF1WGWR16 = unchecked((int)0x0110007b),
		SCF1WRWG8 = unchecked((int)0x0108007c),
		SCF1WRWG10 = unchecked((int)0x0110007d),
		SCF1WRWG10p = unchecked((int)0x010a007e),
		SCF1WRWG12 = unchecked((int)0x0110007f),
		SCF1WRWG12p = unchecked((int)0x010c0080),
		SCF1WRWG14 = unchecked((int)0x01100081),
		SCF1WRWG16 = unchecked((int)0x01100082),
		YCbCr8 = unchecked((int)0x0218005b),
		YCbCr8_CbYCr = unchecked((int)0x0218003a),
		YCbCr10_CbYCr = unchecked((int)0x02300083),
		YCbCr10p_CbYCr = unchecked((int)0x021e0084),
		YCbCr12_CbYCr = unchecked((int)0x02300085),
		YCbCr12p_CbYCr = unchecked((int)0x02240086),
		YCbCr411_8 = unchecked((int)0x020c005a),
		YCbCr411_8_CbYYCrYY = unchecked((int)0x020c003c),
		YCbCr422_8 = unchecked((int)0x0210003b),
		YCbCr422_8_CbYCrY = unchecked((int)0x02100043),
		YCbCr422_10 = unchecked((int)0x02200065),
		YCbCr422_10_CbYCrY = unchecked((int)0x02200099),
		YCbCr422_10p = unchecked((int)0x02140087),
		YCbCr422_10p_CbYCrY = unchecked((int)0x0214009a),
		YCbCr422_12 = unchecked((int)0x02200066),
		YCbCr422_12_CbYCrY = unchecked((int)0x0220009b),
		YCbCr422_12p = unchecked((int)0x02180088),
		YCbCr422_12p_CbYCrY = unchecked((int)0x0218009c),
		YCbCr601_8_CbYCr = unchecked((int)0x0218003d),
		YCbCr601_10_CbYCr = unchecked((int)0x02300089),
		YCbCr601_10p_CbYCr = unchecked((int)0x021e008a),
		YCbCr601_12_CbYCr = unchecked((int)0x0230008b),
		YCbCr601_12p_CbYCr = unchecked((int)0x0224008c),
		YCbCr601_411_8_CbYYCrYY = unchecked((int)0x020c003f),
		YCbCr601_422_8 = unchecked((int)0x0210003e),
		YCbCr601_422_8_CbYCrY = unchecked((int)0x02100044),
		YCbCr601_422_10 = unchecked((int)0x0220008d),
		YCbCr601_422_10_CbYCrY = unchecked((int)0x0220009d),
		YCbCr601_422_10p = unchecked((int)0x0214008e),
		YCbCr601_422_10p_CbYCrY = unchecked((int)0x0214009e),
		YCbCr601_422_12 = unchecked((int)0x0220008f),
		YCbCr601_422_12_CbYCrY = unchecked((int)0x0220009f),
		YCbCr601_422_12p = unchecked((int)0x02180090),
		YCbCr601_422_12p_CbYCrY = unchecked((int)0x021800a0),
		YCbCr709_8_CbYCr = unchecked((int)0x02180040),
		YCbCr709_10_CbYCr = unchecked((int)0x02300091),
		YCbCr709_10p_CbYCr = unchecked((int)0x021e0092),
		YCbCr709_12_CbYCr = unchecked((int)0x02300093),
		YCbCr709_12p_CbYCr = unchecked((int)0x02240094),
		YCbCr709_411_8_CbYYCrYY = unchecked((int)0x020c0042),
		YCbCr709_422_8 = unchecked((int)0x02100041),
		YCbCr709_422_8_CbYCrY = unchecked((int)0x02100045),
		YCbCr709_422_10 = unchecked((int)0x02200095),
		YCbCr709_422_10_CbYCrY = unchecked((int)0x022000a1),
		YCbCr709_422_10p = unchecked((int)0x02140096),
		YCbCr709_422_10p_CbYCrY = unchecked((int)0x021400a2),
		YCbCr709_422_12 = unchecked((int)0x02200097),
		YCbCr709_422_12_CbYCrY = unchecked((int)0x022000a3),
		YCbCr709_422_12p = unchecked((int)0x02180098),
		YCbCr709_422_12p_CbYCrY = unchecked((int)0x021800a4),
		YCbCr2020_8_CbYCr = unchecked((int)0x021800f4),
		YCbCr2020_10_CbYCr = unchecked((int)0x023000f5),
		YCbCr2020_10p_CbYCr = unchecked((int)0x021e00f6),
		YCbCr2020_12_CbYCr = unchecked((int)0x023000f7),
		YCbCr2020_12p_CbYCr = unchecked((int)0x022400f8),
		YCbCr2020_411_8_CbYYCrYY = unchecked((int)0x020c00f9),
		YCbCr2020_422_8 = unchecked((int)0x021000fa),
		YCbCr2020_422_8_CbYCrY = unchecked((int)0x021000fb),
		YCbCr2020_422_10 = unchecked((int)0x022000fc),
		YCbCr2020_422_10_CbYCrY = unchecked((int)0x022000fd),
		YCbCr2020_422_10p = unchecked((int)0x021400fe),
		YCbCr2020_422_10p_CbYCrY = unchecked((int)0x021400ff),
		YCbCr2020_422_12 = unchecked((int)0x02200100),
		YCbCr2020_422_12_CbYCrY = unchecked((int)0x02200101),
		YCbCr2020_422_12p = unchecked((int)0x02180102),
		YCbCr2020_422_12p_CbYCrY = unchecked((int)0x02180103),
		YUV8_UYV = unchecked((int)0x02180020),
		YUV411_8_UYYVYY = unchecked((int)0x020c001e),
		YUV422_8 = unchecked((int)0x02100032),
		YUV422_8_UYVY = unchecked((int)0x0210001f),
		/// <summary>
		/// The Packed members have values distinct from the p members of the same bit depth, so
		/// Mono10Packed and Mono10p are separate formats and never compare equal.
		/// </summary>
		Mono10Packed = unchecked((int)0x010c0004),
		Mono12Packed = unchecked((int)0x010c0006),
		BayerBG10Packed = unchecked((int)0x010c0029),
		BayerBG12Packed = unchecked((int)0x010c002d),
		BayerGB10Packed = unchecked((int)0x010c0028),
		BayerGB12Packed = unchecked((int)0x010c002c),
		BayerGR10Packed = unchecked((int)0x010c0026),
		BayerGR12Packed = unchecked((int)0x010c002a),
		BayerRG10Packed = unchecked((int)0x010c0027),
		BayerRG12Packed = unchecked((int)0x010c002b),
		RGB10V1Packed = unchecked((int)0x0220001c),
		RGB12V1Packed = unchecked((int)0x02240034),
		
		/// <summary>
		/// This is the only member where unchecked matters. 0x80000000 is above int.MaxValue, so it
		/// wraps to int.MinValue (-2147483648), which makes Custom the only negative member. Every
		/// other value starts with 0x01 or 0x02 and fits in int as is.
		/// </summary>
		Custom = unchecked((int)0x80000000),
		
		/// <summary>
		/// Zero value, so an uninitialized field, or the out value left by a failed Enum.TryParse,
		/// reads as InvalidPixelFormat.
		/// </summary>
		InvalidPixelFormat = 0,
	}

	/// <summary>
	/// Pixel visitor signatures. The binary form receives two pixel pointers for one shared x, y
	/// position, and PixelUnaryCallback is the single-pixel form. Both return bool to the native
	/// caller.
	/// </summary>
	internal delegate bool PixelBinaryCallback(IntPtr pPrivate, IntPtr pPixel1, IntPtr pPixel2, int x, int y);

	/// <summary>
	/// Undefined is 0, so default(PixelDataType) reads as undefined rather than as UInt.
	/// </summary>
	public enum PixelDataType
	{
		/// <summary>
		/// The type is undefined, e.g. if the pixel format is unsupported.
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// Unsigned int
		/// </summary>
		UInt = 1,
		/// <summary>
		/// Signed int
		/// </summary>
		Int = 2,
		/// <summary>
		/// Float
		/// </summary>
		Float = 3,
		/// <summary>
		/// e.g. 505 nm with 39 grad orientation -> 505 + i 39
		/// </summary>
		ComplexPackedFloat = 4,
	}

	internal delegate bool PixelUnaryCallback(IntPtr pPrivate, IntPtr pPixel, int x, int y);
	
	/// <summary>
	/// Pixel roles run from 0 to 14, and coordinate roles run from 0x1000 (4096) to 0x100B (4107).
	/// The two ranges never overlap, so among named members a value of 0x1000 or more is a
	/// coordinate role. Undefined is -1, which means default(PlaneRole) is PixMono, not Undefined.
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
		PixRGB_RGB = 14,
		
		CoordCartesian_X = 0x1000,
		CoordCartesian_Y = 0x1001,
		CoordCartesian_Z = 0x1002,
		CoordCartesian_W = 0x1003,
		CoordPolar_Rho = 0x1004,
		CoordPolar_Phi = 0x1005,
		CoordCylindrical_Rho = 0x1006,
		CoordCylindrical_Phi = 0x1007,
		CoordCylindrical_Z = 0x1008,
		CoordSpherical_Rho = 0x1009,
		CoordSpherical_Phi = 0x100A,
		CoordSpherical_Theta = 0x100B,
	}

	/// <summary>
	/// Bit flags combined with the | operator. Float and XYZ are both 0, so they are not bits of
	/// their own. A value is float when the Double bit is clear and has no w when the XYZW bit is
	/// clear. HasFlag(Float) and HasFlag(XYZ) are true for every value. Example: Double | XYZW |
	/// NoMeshIndices = 0x00000001 | 0x00000020 | 0x02000000 = 0x02000021.
	/// </summary>
	[Flags]
	public enum PointCloudFlags
	{
		/// <summary>
		/// xyz are floats
		/// </summary>
		Float = 0, 
		/// <summary>
		/// xyz are doubles
		/// </summary>
		Double = 0x00000001,
		/// <summary>
		/// e.g. a,b,c without w
		/// </summary>
		XYZ = 0x00000000, 
		/// <summary>
		/// w is also present
		/// </summary>
		XYZW = 0x00000020, 
		/// <summary>
		/// will have the array for confidence
		/// </summary>
		XYZConfidence = 0x00000040, 
		/// <summary>
		/// Confidence is part of x, y
		/// </summary>
		WithConfidence = 0x00001000,
		/// <summary>
		/// No Extrinsic parameters given
		/// </summary>
		NoExtrinsinc = 0x01000000,
		/// <summary>
		/// No Mesh Indices given
		/// </summary>
		NoMeshIndices = 0x02000000,
	}

	/// <summary>
	/// Invalid is 0, so a layout that was never set reads as Invalid instead of as one of the four
	/// real layouts.
	/// </summary>
	public enum PointCloudLayout
	{
		/// <summary>
		/// Undefined
		/// </summary>
		Invalid = 0, 
		/// <summary>
		/// linear3d, plane4 
		/// </summary>
		Linear = 1, 
		/// <summary>
		/// separate arrays X[] Y[] Z[] etc
		/// </summary>
		SeparatePlanar = 2, 
		/// <summary>
		/// planar3d, plane3
		/// </summary>
		Planar = 3, 
		/// <summary>
		/// xyz, xyz, xyz... or xyzw, xyzw, xyzw...
		/// </summary>
		Interleaved = 4 
	}

	/// <summary>
	/// StepsTotal and StepsDone arrive as plain ints. Any fraction computed from them must handle a
	/// StepsTotal of 0.
	/// </summary>
	internal delegate bool ProgressCallback(IntPtr pPrivate, int StepsTotal, int StepsDone);
	/// <summary>
	/// answer is passed by ref, so the callback can write a reply into it, and the native caller
	/// can read that reply after the call returns.
	/// </summary>
	internal delegate bool PropertyChangeCallback(int reasonForCall, ref int answer, IntPtr pPrivate, int reserved1, int reserved2);
	
	/// <summary>
	/// Member value n means n quarter turns, so By270Degrees = 3 is 3 * 90. No member has value 0,
	/// so default(RotationMap) is not a named rotation.
	/// </summary>
	public enum RotationMap
	{
		By90Degrees = 1,
		By180Degrees = 2,
		By270Degrees = 3,
	}

	/// <summary>
	/// Flags enum with a single bit. Absolute is 0 and Relative is bit 0, so HasFlag(Absolute) is
	/// true for every value. Test Absolute as the Relative bit being clear.
	/// </summary>
	[Flags]
	public enum SensorPixelPosition
	{
		/// <summary>
		/// Origin is at the sensor position
		/// E.g. first pixel is top-left corner
		/// </summary>
		Absolute = 0,
		/// <summary>
		/// Origin is on the right side of sensor,
		/// E.g. first pixel is top-right corner
		/// </summary>
		Relative = 0x00000001,
	}

	/// <summary>
	/// Use bitwise combinations of this flag to define the Symmetric flip applied to the Pixels of a Node, compared to the Intensity of a Sensor.
	/// </summary>
	[Flags]
	public enum SensorPixelsMirrored
	{
		/// <summary>
		/// No flip
		/// </summary>
		None = 0,
		/// <summary>
		/// Mirrored at the Y axis in the middle of image
		/// </summary>
		X = 0x00000001,
		/// <summary>
		/// Mirrored at the X axis in the middle of image
		/// </summary>
		Y = 0x00000002,
		/// <summary>
		/// Mirrored at both axis in the middle of image
		/// </summary>
		XY = 0x00000003,
	}

	/// <summary>
	/// Modes start at 1, so default(SubPixelMode), which is 0, is not a named mode.
	/// </summary>
	public enum SubPixelMode
	{
		/// <summary>
		/// calculations done as 8.4 integers
		/// </summary>
		ParabolicFast = 1,
		/// <summary>
		/// calculations done as floats
		/// </summary>
		ParabolicAccurate = 2,
		/// <summary>
		/// calculations done as floats
		/// </summary>
		Gaussian = 3 
	}

	/// <summary>
	/// The negative members are not trigger states: NotSupported = -2 and Unknown = -1. Off and On
	/// are the only members at zero or above, so value &gt;= 0 separates them from the two negative
	/// members.
	/// </summary>
	public enum TriggerState
	{
		NotSupported = -2,
		Unknown = -1,
		Off = 0,
		On = 1,
	}

	/// <summary>
	/// Bilinear = 1 is the only member. default(UndistortInterpolationMode) is 0 and has no name.
	/// </summary>
	public enum UndistortInterpolationMode
	{
		/// <summary>
		/// Standard.
		/// </summary>
		Bilinear = 1,
	}
	
	/// <summary>
	/// Under .NET Framework, SuppressUnmanagedCodeSecurity skips the runtime security stack walk on
	/// each call into the library. The class is internal, so only this assembly reaches these entry
	/// points directly.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static class UtilitiesLib
	{
		/// <summary>
		/// Every DllImport below uses this library name. The loader resolves it with the platform's
		/// usual prefix and extension rules, so changing this one constant retargets all the entry
		/// points.
		/// </summary>
		public const string UTILITIESLIB = "CVCUtilities";
		
		/// <summary>
		/// increment is a ref IntPtr: the caller's value goes in, native code can overwrite it, and
		/// its width matches the process. The int result is returned as is, with no conversion.
		/// </summary>
		[DllImport(UTILITIESLIB)]
		public static extern int AnalyseXVPAT(IntPtr img, int plane, ref IntPtr increment);
		[DllImport(UTILITIESLIB)]
		public static extern int AnalyseYVPAT(IntPtr img, int plane, ref IntPtr increment);
		/// <summary>
		/// rotation is an out int. VpatRotation has members for -1 through 3 if the result is to be
		/// viewed as that enum.
		/// </summary>
		[DllImport(UTILITIESLIB)]
		public static extern int AnalyzeVPATRotation(IntPtr img, int plane, out int rotation);
		/// <summary>
		/// The U1 return attribute reads a one-byte native boolean; without it, the default
		/// four-byte BOOL would be read. The three ref IntPtr values keep full pointer width in
		/// 64-bit processes.
		/// </summary>
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetLinearAccess(IntPtr img, int plane, ref IntPtr pBaseAddress, ref IntPtr xInc, ref IntPtr yInc);
		/// <summary>
		/// The handle written by TWCreate or TWCreateEx is the same handle that every later TW
		/// declaration takes, including TWDestroy. The short index chooses which entry
		/// TWStartStopWatch and TWReadStopWatch address.
		/// </summary>
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWCreate(out IntPtr timeWatchHandle);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWCreateEx(out IntPtr timeWatchHandle);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWDestroy(IntPtr timeWatchHandle);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWGetAccuracyLevel(IntPtr timeWatchHandle, out int val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWStartStopWatch(IntPtr timeWatchHandle, short index);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWReadStopWatch(IntPtr timeWatchHandle, short index, out double currentTime);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWGetUnit(IntPtr timeWatchHandle, out int val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TWSetUnit(IntPtr timeWatchHandle, int newVal);
		/// <summary>
		/// Text comes back by filling the StringBuilder, so its Capacity must be at least lMaxLen,
		/// which is passed pointer-sized. ThrowOnUnmappableChar makes marshaling throw instead of
		/// replacing characters that the ANSI code page cannot hold.
		/// </summary>
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetCVBVersion([MarshalAs(UnmanagedType.LPStr)]StringBuilder lpstrVersion, IntPtr lMaxLen);
		/// <summary>
		/// Uses the same buffer rule as GetCVBVersion, and also writes two ints through out
		/// parameters.
		/// </summary>
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetCVBVersionEx([MarshalAs(UnmanagedType.LPStr)]StringBuilder lpstrVersion, IntPtr lMaxLen, out int OSInstalledFor, out int OSCurrent);
		/// <summary>
		/// The W variant uses a UTF-16 buffer, so characters outside the ANSI code page survive.
		/// The Ansi overload below follows the same buffer-length rule.
		/// </summary>
		[DllImport(UTILITIESLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetCVBDirectoryW([MarshalAs(UnmanagedType.LPWStr)]StringBuilder lpstrDirectory, IntPtr lMaxLen);
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetCVBDirectory([MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrDirectory, IntPtr lMaxLen);
		[DllImport(UTILITIESLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetCVBDataDirectoryW([MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrDirectory, IntPtr lMaxLen);
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetCVBDataDirectory([MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrDirectory, IntPtr lMaxLen);
		/// <summary>
		/// EntryPoint binds the shorter managed name to the TranslateFileNameW export. With
		/// CharSet.Unicode, both inputString and the output buffer are UTF-16.
		/// </summary>
		[DllImport(UTILITIESLIB, EntryPoint = "TranslateFileNameW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool TranslateFileName(String inputString, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder translatedString, IntPtr lMaxLen);
		/// <summary>
		/// directory is converted to ANSI on the way in. With ThrowOnUnmappableChar, a path that
		/// cannot be converted throws instead of being passed on altered.
		/// </summary>
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetCVBDirectory(string directory);
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetLicenseFile([MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrLicenseFile, IntPtr lMaxLen);
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetLicenseFile(String licenseFile);
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetDefaultImageFile([MarshalAs(UnmanagedType.LPStr)] StringBuilder DefaultFile, IntPtr lMaxLen);
		[DllImport(UTILITIESLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetDefaultImageFile(String defaultFile);
		/// <summary>
		/// The timeout is a plain int written through out, and SetDefaultTimeout takes the same int
		/// type.
		/// </summary>
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetDefaultTimeout(out int val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetDefaultTimeout(int val);
		/// <summary>
		/// The return value and the out bool are marshaled differently. The return value uses one
		/// byte through U1, while the out bool has no MarshalAs and takes the default four-byte
		/// BOOL form. Any change on either side must keep both forms in step.
		/// </summary>
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetGlobalAsyncACQEnabled(out bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetGlobalAsyncACQEnabled(bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetSnapOnLoadDriver(out bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetSnapOnLoadDriver(bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetGlobalPingPongEnabled(out bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetGlobalPingPongEnabled(bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetGlobalDirectDrawEnabled(out bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetGlobalDirectDrawEnabled(bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetLoadDefaultImageFile(out bool val);
		[DllImport(UTILITIESLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetLoadDefaultImageFile(bool val);
		/// <summary>
		/// Two output buffers share one lMaxLen, so both StringBuilders need at least that
		/// Capacity. The file name goes in as UTF-16 through the W export.
		/// </summary>
		[DllImport(UTILITIESLIB, EntryPoint = "GetFileVersionW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetFileVersion(String lpstrFilename, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrVersion, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrCompany, IntPtr lMaxLen);
		/// <summary>
		/// Returns an int rather than a one-byte bool, and writes a handle into phkResult through
		/// out.
		/// </summary>
		[DllImport(UTILITIESLIB, EntryPoint = "OpenCommonVisionBloxKeyW", CharSet = CharSet.Unicode)]
		public static extern int OpenCommonVisionBloxKey(string subKey, int samDesired, out IntPtr phkResult);
		/// <summary>
		/// hwndParent and unk pass as raw IntPtr values, and txt is marshaled as a UTF-16 string.
		/// </summary>
		[DllImport(UTILITIESLIB, EntryPoint = "ShowPropertyFrameW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool ShowPropertyFrame(IntPtr hwndParent, IntPtr unk, [MarshalAs(UnmanagedType.LPWStr)] String txt);
		[DllImport(UTILITIESLIB)]
		public static extern void ProcessQueue(IntPtr hWnd);
		[DllImport(UTILITIESLIB, EntryPoint = "GetApplicationDirectoryW", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetApplicationDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpstrDirectory, IntPtr lMaxLen);
		/// <summary>
		/// Returns an int instead of a bool, so callers interpret the value themselves.
		/// </summary>
		[DllImport(UTILITIESLIB)]
		public static extern int CanCVBDirectDraw(IntPtr hWnd);
		/// <summary>
		/// Unlike most methods here, the flag comes back through an out bool, which takes the
		/// default four-byte form, while the int is the return value.
		/// </summary>
		[DllImport(UTILITIESLIB, EntryPoint = "IsPre8MTSW", CharSet = CharSet.Unicode)]
		public static extern int IsPre8MTS(string fileName, out bool isPre8);

	}
	
	/// <summary>
	/// Confuse is 0, so default(VpatLayout) is Confuse. The three named layouts are 1 to 3.
	/// </summary>
	public enum VpatLayout
	{
		Confuse = 0,
		LinearWithDataType = 1,
		Linear = 2,
		ReverseLinear = 3,
	}
	
	/// <summary>
	/// Member value n from 0 to 3 means n quarter turns, so Rotation270 = 3 is 270 degrees. Unknown
	/// = -1 lies outside that range.
	/// </summary>
	public enum VpatRotation
	{
		Unknown = -1,
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3,
	}
	
	/// <summary>
	/// Internal drawing modes. Normal = 0 is the default, and And and Or are 1 and 2.
	/// </summary>
	internal enum _DrawMode
	{
		Normal = 0,
		And = 1,
		Or = 2,
	}
}
