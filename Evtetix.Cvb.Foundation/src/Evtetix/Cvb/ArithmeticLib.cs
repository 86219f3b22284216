namespace Evtetix.Cvb
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Skips the runtime security stack walk that would otherwise run on every native call. It
    /// applies to each import in this class. The same attribute on each method keeps that behaviour
    /// if a method is moved elsewhere.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class ArithmeticLib
    {
        /// <summary>
        /// This is the native module name without an extension; on Windows the loader appends .dll.
        /// Every import in this class binds through this one constant, so renaming the module means
        /// changing only this value.
        /// </summary>
        public const string ARILIB = "Arithmetic";

        // Functions for arithmetics
		///<summary>
		/// Performs a logical operation on two 8 bit images.
		/// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/8Bit]
		/// </summary>
		/// <param name="inImage1">
		/// First input image. Must have 8 bit planes.
		/// </param>
		/// <param name="plane1">
		/// Plane of first input image.
		/// </param>
		/// <param name="inImage2">
		/// Second input image. Must have 8 bit planes.
		/// </param>
		/// <param name="plane2">
		/// Plane of second input image.
		/// </param>
		/// <param name="mode">
		/// Tarnsformation type of image operation.
		/// </param>
		/// <param name="offset">
		/// Offset of operation, only used for an image output buffer smaller than 16 Bit.
		/// </param>
		/// <param name="outImage">
		/// 8 bit output image.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog8to8(
			IntPtr inImage1,
			int plane1,
			IntPtr inImage2,
			int plane2,
			int mode,
			int offset,
			ref IntPtr outImage);

        ///<summary>
        /// Performs a logical operation on two 8 bit images.
        /// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/8Bit]
        /// </summary>
        /// <param name="inImage1">
        /// First input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="mode">
        /// Tarnsformation type of image operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation, only used for an image output buffer smaller than 16 Bit.
        /// </param>
        /// <param name="outImage">
        /// 8 bit output image.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog8to8VPAT(
            IntPtr inImage1,
            int plane1,
            IntPtr inImage2,
            int plane2,
            int mode,
            int offset,
            ref IntPtr outImage);



		/// <summary>
		/// Unlike the handle-based overloads, this one takes raw pixel base addresses and line
		/// increments. yInc1, yInc2 and outYInc are IntPtr so they stay pointer-sized on both 32
		/// and 64 bit processes. Passing them as int would truncate on 64 bit. The caller must keep
		/// all three buffers alive and unmoved for the whole call. Each buffer must also cover
		/// imageWidth by imageHeight pixels at its own line increment, because the native side
		/// receives no other size information.
		/// </summary>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
		public static extern int AriLog8to8MMX(
			IntPtr inImageBase1,
			IntPtr yInc1,
			IntPtr inImageBase2,
			IntPtr yInc2,
			int mode,
			int imageWidth,
			int imageHeight,
			IntPtr outImageBase,
			IntPtr outYInc);

		///<summary>
		/// Performs a logical operation on one 8bit and one 16 bit image.
		/// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/16Bit]
		/// </summary>
		/// <param name="inImage1">
		/// First input image. Must have 8 bit planes.
		/// </param>
		/// <param name="plane1">
		/// Plane of first input image.
		/// </param>
		/// <param name="inImage2">
		/// Second input image. Must have 8 bit planes.
		/// </param>
		/// <param name="plane2">
		/// Plane of second input image.
		/// </param>
		/// <param name="mode">
		/// Tarnsformation type of image operation.
		/// </param>
		/// <param name="offset">
		/// Offset of operation, only used for an image output buffer smaller than 16 Bit.
		/// </param>
		/// <param name="outImage">
		/// 16 bit output image.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog8to16(
			IntPtr inImage1,
			int plane1,
			IntPtr inImage2,
			int plane2,
			int mode,
			int offset,
            ref IntPtr outImage);

        ///<summary>
        /// Performs a logical operation on one 8bit and one 16 bit image.
        /// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage1">
        /// First input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="mode">
        /// Tarnsformation type of image operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation, only used for an image output buffer smaller than 16 Bit.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog8to16VPAT(
            IntPtr inImage1,
            int plane1,
            IntPtr inImage2,
            int plane2,
            int mode,
            int offset,
            ref IntPtr outImage);



		///<summary>
		/// Performs a logical operation on two 16 bit images.
		/// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/16Bit]
		/// </summary>
		/// <param name="inImage1">
		/// First input image. Must have 16 bit planes.
		/// </param>
		/// <param name="plane1">
		/// Plane of first input image.
		/// </param>
		/// <param name="inImage2">
		/// Second input image. Must have 16 bit planes.
		/// </param>
		/// <param name="plane2">
		/// Plane of second input image.
		/// </param>
		/// <param name="mode">
		/// Tarnsformation type of image operation.
		/// </param>
		/// <param name="offset">
		/// Offset of operation, only used for an image output buffer smaller than 16 Bit.
		/// </param>
		/// <param name="outImage">
		/// 16 bit output image.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog16to16(
			IntPtr inImage1,
			int plane1,
			IntPtr inImage2,
			int plane2,
			int mode,
			int offset,
            ref IntPtr outImage);

        ///<summary>
        /// Performs a logical operation on two 16 bit images.
        /// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage1">
        /// First input image. Must have 16 bit planes.
        /// </param>
        /// <param name="plane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image. Must have 16 bit planes.
        /// </param>
        /// <param name="plane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="mode">
        /// Tarnsformation type of image operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation, only used for an image output buffer smaller than 16 Bit.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog16to16VPAT(
            IntPtr inImage1,
            int plane1,
            IntPtr inImage2,
            int plane2,
            int mode,
            int offset,
            ref IntPtr outImage);



        ///<summary>
        /// Performs a logical operation on one 8bit and one 16 bit image.
        /// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage1">
        /// First input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="mode">
        /// Tarnsformation type of image operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation, only used for an image output buffer smaller than 16 Bit.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog816to16(
            IntPtr inImage1,
            int plane1,
            IntPtr inImage2,
            int plane2,
            int mode,
            int offset,
            ref IntPtr outImage);

        ///<summary>
        /// Performs a logical operation on one 8bit and one 16 bit image.
        /// inImage1[ROI/InPlane1] trafoType inImage2[ROI/inPlane2] -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage1">
        /// First input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image. Must have 8 bit planes.
        /// </param>
        /// <param name="plane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="mode">
        /// Tarnsformation type of image operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation, only used for an image output buffer smaller than 16 Bit.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int AriLog816to16VPAT(
            IntPtr inImage1,
            int plane1,
            IntPtr inImage2,
            int plane2,
            int mode,
            int offset,
            ref IntPtr outImage);


		///<summary>
		/// Converts the image depth from 16 Bit to 8 Bit.
		/// outImage[ROI/8Bit] := inImage[ROI/16Bit]
		/// </summary>
		/// <param name="inImage">
		/// Input image. 16 bit.
		/// </param>
		/// <param name="plane">
		/// Plane of input image.
		/// </param>
		/// <param name="offset">
		/// Offset applied before conversion.
		/// </param>
		/// <param name="outImage">
		/// Output image, 8 Bit.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int Cut16to8Bit(
			IntPtr inImage,
			int plane,
			int offset,
            ref IntPtr outImage);

        ///<summary>
        /// Converts the image depth from 16 Bit to 8 Bit.
        /// outImage[ROI/8Bit] := inImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage">
        /// Input image. 16 bit.
        /// </param>
        /// <param name="plane">
        /// Plane of input image.
        /// </param>
        /// <param name="offset">
        /// Offset applied before conversion.
        /// </param>
        /// <param name="outImage">
        /// Output image, 8 Bit.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int Cut16to8BitVPAT(
            IntPtr inImage,
            int plane,             
            int offset,
            ref IntPtr outImage);   



		///<summary>
		/// Converts the image depth from 8 Bit to 16 Bit.
		/// outImage[ROI/16Bit] := inImage[ROI/8Bit] + Offset
		/// </summary>
		/// <param name="inImage">
		/// Input image, 8 bit.
		/// </param>
		/// <param name="plane">
		/// Plane of input image.
		/// </param>
		/// <param name="offset">
		/// Offset added after conversion.
		/// </param>
		/// <param name="outImage">
		/// Output image, 16 bit.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int Ext8to16Bit(
			IntPtr inImage,
			int plane,
			int offset,
            ref IntPtr outImage);

        ///<summary>
        /// Converts the image depth from 8 Bit to 16 Bit.
        /// outImage[ROI/16Bit] := inImage[ROI/8Bit] + Offset
        /// </summary>
        /// <param name="inImage">
        /// Input image, 8 bit.
        /// </param>
        /// <param name="plane">
        /// Plane of input image.
        /// </param>
        /// <param name="offset">
        /// Offset added after conversion.
        /// </param>
        /// <param name="outImage">
        /// Output image, 16 bit.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int Ext8to16BitVPAT(
            IntPtr inImage,
            int plane,
            int offset,
            ref IntPtr outImage);

		///<summary>
		/// Lookup of an 8 bit image value and an 8 bit mask value and then addressing a lut with the results as address, writing the result into an 8 bit image.
		/// Outimage[ROI] := LUT[(8bit Image)+(8bit Mask)]
		/// </summary>
		/// <param name="inImage1">
		/// First input image, 8 bit.
		/// </param>
		/// <param name="plane1">
		/// Plane of first input image.
		/// </param>
		/// <param name="inImage2">
		/// Second input image, 8 bit.
		/// </param>
		/// <param name="plane2">
		/// Plane of second input image.
		/// </param>
		/// <param name="lut">
		/// 256 value byte array this array gets addressed.
		/// </param>
		/// <param name="outImage">
		/// 8 bit Output image.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int LUT8to8(
			IntPtr inImage1,
			int plane1,   
			IntPtr inImage2,
			int plane2,   
			IntPtr lut, 
            ref IntPtr outImage);

        ///<summary>
        /// Lookup of an 8 bit image value and an 8 bit mask value and then addressing a lut with the results as address, writing the result into an 8 bit image.
        /// Outimage[ROI] := LUT[(8bit Image)+(8bit Mask)]
        /// </summary>
        /// <param name="inImage1">
        /// First input image, 8 bit.
        /// </param>
        /// <param name="inPlane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image, 8 bit.
        /// </param>
        /// <param name="inPlane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="lut">
        /// 256 value byte array this array gets addressed.
        /// </param>
        /// <param name="outImage">
        /// 8 bit Output image.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int LUT8to8VPAT(
            IntPtr inImage1,
            int inPlane1,
            IntPtr inImage2,
            int inPlane2,
            IntPtr lut,
            ref IntPtr outImage);


        
        /// <summary>
        /// Single-image lookup. Each 8 bit input value indexes the table at lut. The table is
        /// passed as a raw pointer with no length, so it must hold an entry for every possible 8
        /// bit value. If it comes from a managed array, that array must be pinned until the call
        /// returns.
        /// </summary>
        [DllImport(ARILIB)]        
        [SuppressUnmanagedCodeSecurity]
		public static extern int LUT8(
			IntPtr inImage,
			int plane,
			IntPtr lut,
			ref IntPtr outImage);


		
		/// <summary>
		/// This takes the same arguments as LUT8, and the same table rules apply: lut is an unsized
		/// pointer that must cover all 8 bit values and stay fixed in memory during the call. The
		/// int return value is the native status and is not turned into an exception here.
		/// </summary>
		[DllImport(ARILIB)]        
		[SuppressUnmanagedCodeSecurity]
		public static extern int LUT8VPAT(
			IntPtr inImage,
			int plane,   
			IntPtr lut, 
			ref IntPtr outImage);



		///<summary>
		/// Lookup with an 16bit image as index into a 16 bit lut_xxxx values to create a 16 bit image.
		/// inImage[ROI/InPlane] xxxx LUT[(16bit Image)+(16bit Mask)] -> outImage[ROI/16Bit]
		/// </summary>
		/// <param name="inImage">
		/// Input image with 16 bit planes.
		/// </param>
		/// <param name="plane">
		/// Plane of the input image.
		/// </param>
		/// <param name="lut">
		/// 1 dimenional Lut.
		/// </param>
		/// <param name="outImage">
		/// 16 bit output image.Y contains LUT(image(x)) val.
		/// </param>
		[DllImport(ARILIB)]        
        [SuppressUnmanagedCodeSecurity]
        public static extern int LUT16(
			IntPtr inImage,
			int plane,   
			IntPtr lut, 
            ref IntPtr outImage);

        ///<summary>
        /// Lookup with an 16bit image as index into a 16 bit lut_xxxx values to create a 16 bit image.
        /// inImage[ROI/InPlane] xxxx LUT[(16bit Image)+(16bit Mask)] -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage">
        /// Input image with 16 bit planes.
        /// </param>
        /// <param name="plane">
        /// Plane of the input image.
        /// </param>
        /// <param name="lut">
        /// 1 dimenional Lut.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image.Y contains LUT(image(x)) val.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int LUT16VPAT(
            IntPtr inImage,
            int plane,
            IntPtr lut,
            ref IntPtr outImage);



		///<summary>
		/// Multiply/Divide two images and scale the result with a gain factor. (16bit Out)
		/// inImage1[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/16Bit]
		/// </summary>
		/// <param name="inImage1">
		/// First input image, may be 8 Bit or 16Bit.
		/// </param>
		/// <param name="plane1">
		/// Plane of first input image.
		/// </param>
		/// <param name="inImage2">
		/// Second input image, 8 bit or 16 bit.
		/// </param>
		/// <param name="plane2">
		/// Plane of second input image.
		/// </param>
		/// <param name="mode">
		/// Mode of calculation, Multiplication, Division or Power.
		/// </param>
		/// <param name="gain">
		/// Gain factor of operation.
		/// </param>
		/// <param name="offset">
		/// Offset of operation.
		/// </param>
		/// <param name="outImage">
		/// 16 bit output image, only if GeoMode is set to MdOutIs16Bit.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv8to16(
			IntPtr inImage1,
			int plane1,		
			IntPtr inImage2,
			int plane2,		
			int mode,			
			double gain,			
			int offset,			
			ref IntPtr outImage);

        ///<summary>
        /// Multiply/Divide two images and scale the result with a gain factor. (16bit Out)
        /// inImage1[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage1">
        /// First input image, may be 8 Bit or 16Bit.
        /// </param>
        /// <param name="plane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image, 8 bit or 16 bit.
        /// </param>
        /// <param name="plane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="mode">
        /// Mode of calculation, Multiplication, Division or Power.
        /// </param>
        /// <param name="gain">
        /// Gain factor of operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image, only if GeoMode is set to MdOutIs16Bit.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv8to16VPAT(
            IntPtr inImage1,
            int plane1,
            IntPtr inImage2,
            int plane2,
            int mode,
            double gain,
            int offset,
            ref IntPtr outImage);



		///<summary>
		/// Multiply/Divide two images and scale the result with a gain factor. (16bit Out)
		/// inImage1[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/16Bit]
		/// </summary>
		/// <param name="inImage1">
		/// First input image, may be 8 Bit or 16Bit.
		/// </param>
		/// <param name="plane1">
		/// Plane of first input image.
		/// </param>
		/// <param name="inImage2">
		/// Second input image, 8 bit or 16 bit.
		/// </param>
		/// <param name="plane2">
		/// Plane of second input image.
		/// </param>
		/// <param name="mode">
		/// Mode of calculation, Multiplication, Division or Power.
		/// </param>
		/// <param name="gain">
		/// Gain factor of operation.
		/// </param>
		/// <param name="offset">
		/// Offset of operation.
		/// </param>
		/// <param name="outImage">
		/// 16 bit output image, only if GeoMode is set to MdOutIs16Bit.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv16to16(
			IntPtr inImage1,
			int plane1,		
			IntPtr inImage2,
			int plane2,		
			int mode,			
			double gain,			
			int offset,			
			ref IntPtr outImage);

        ///<summary>
        /// Multiply/Divide two images and scale the result with a gain factor. (16bit Out)
        /// inImage1[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage1">
        /// First input image, may be 8 Bit or 16Bit.
        /// </param>
        /// <param name="plane1">
        /// Plane of first input image.
        /// </param>
        /// <param name="inImage2">
        /// Second input image, 8 bit or 16 bit.
        /// </param>
        /// <param name="plane2">
        /// Plane of second input image.
        /// </param>
        /// <param name="mode">
        /// Mode of calculation, Multiplication, Division or Power.
        /// </param>
        /// <param name="gain">
        /// Gain factor of operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image, only if GeoMode is set to MdOutIs16Bit.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv16to16VPAT(
            IntPtr inImage1,
            int plane1,
            IntPtr inImage2,
            int plane2,
            int mode,
            double gain,
            int offset,
            ref IntPtr outImage);

		///<summary>
		/// Multiply/Divide on image and scale the result with a gain factor. (16bit Out)
		/// inImage1[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/16Bit]
		/// </summary>
		/// <param name="inImage">
		/// First input image, may be 8 Bit or 16Bit.
		/// </param>
		/// <param name="plane">
		/// Plane of first input image.
		/// </param>
		/// <param name="mode">
		/// Mode of calculation, Multiplication, Division or Power.
		/// </param>
		/// <param name="gain">
		/// Gain factor of operation.
		/// </param>
		/// <param name="offset">
		/// Offset of operation.
		/// </param>
		/// <param name="outImage">
		/// 16 bit output image, only if GeoMode is set to MdOutIs16Bit.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv16(
			IntPtr inImage,
			int plane,
			int mode,
			double gain,			
			int offset,			
			ref IntPtr outImage);

        ///<summary>
        /// Multiply/Divide on image and scale the result with a gain factor. (16bit Out)
        /// inImage1[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/16Bit]
        /// </summary>
        /// <param name="inImage">
        /// First input image, may be 8 Bit or 16Bit.
        /// </param>
        /// <param name="plane">
        /// Plane of first input image.
        /// </param>
        /// <param name="mode">
        /// Mode of calculation, Multiplication, Division or Power.
        /// </param>
        /// <param name="gain">
        /// Gain factor of operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation.
        /// </param>
        /// <param name="outImage">
        /// 16 bit output image, only if GeoMode is set to MdOutIs16Bit.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv16VPAT(
            IntPtr inImage,
            int plane,
            int mode,
            double gain,
            int offset,
            ref IntPtr outImage);


		///<summary>
		/// Multiply/Divide on image and scale the result with a gain factor. (8bit Out)
		/// inImage[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/8Bit]
		/// </summary>
		/// <param name="inImage">
		/// First input image, may be 8 Bit or 16Bit.
		/// </param>
		/// <param name="plane">
		/// Plane of first input image.
		/// </param>
		/// <param name="mode">
		/// Mode of calculation, Multiplication, Division or Power.
		/// </param>
		/// <param name="gain">
		/// Gain factor of operation.
		/// </param>
		/// <param name="offset">
		/// Offset of operation.
		/// </param>
		/// <param name="outImage">
		/// 8 bit output image, only if GeoMode is set to MdOutIs8Bit.
		/// </param>
		[DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv8(
			IntPtr inImage,
			int plane,			
			int mode,			
			double gain,
			int offset,			
			ref IntPtr outImage);

        ///<summary>
        /// Multiply/Divide on image and scale the result with a gain factor. (8bit Out)
        /// inImage[ROI/InPlane1]*inImage2[ROI/InPlane2) -> outImage[ROI/8Bit]
        /// </summary>
        /// <param name="inImage">
        /// First input image, may be 8 Bit or 16Bit.
        /// </param>
        /// <param name="inPlane">
        /// Plane of first input image.
        /// </param>
        /// <param name="mode">
        /// Mode of calculation, Multiplication, Division or Power.
        /// </param>
        /// <param name="gain">
        /// Gain factor of operation.
        /// </param>
        /// <param name="offset">
        /// Offset of operation.
        /// </param>
        /// <param name="outImage">
        /// 8 bit output image, only if GeoMode is set to MdOutIs8Bit.
        /// </param>
        [DllImport(ARILIB)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int MulDiv8VPAT(
            IntPtr inImage,
            int inPlane,
            int mode,
            double gain,
            int offset,
            ref IntPtr outImage);
	}
}
