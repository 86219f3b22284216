/*
 * Describes a caller-supplied pixel buffer to the native library and wraps the resulting image
 * handle. The public constructors and the From helpers all funnel into Create. Create passes the
 * buffer's size, dimensions, data type, strides and plane order, and receives a handle, which the
 * private constructor then wraps. The release callback frees nothing, so the buffer is never
 * released by the image. PlaneConfiguration names which plane feeds red, green and blue, and it
 * can be derived from an existing image's plane count.
 */
using System;
using System.Runtime.CompilerServices;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    public readonly struct PlaneConfiguration
    {
        public readonly int RedPlane;
        public readonly int GreenPlane;
        public readonly int BluePlane;

        public PlaneConfiguration(int redPlane, int greenPlane, int bluePlane)
        {
            this.RedPlane = redPlane;
            this.GreenPlane = greenPlane;
            this.BluePlane = bluePlane;
        }

        /// <summary>
        /// Derives the mapping from the plane count. One plane gives 0,0,0, so all three channels
        /// read the same plane. Two planes give 0,1, with -1 for blue. Three or more planes, and
        /// also zero, give 0,1,2.
        /// </summary>
        public PlaneConfiguration(Image img)
        {
            if (img.Planes.Count == 1)
            {
                RedPlane = 0;
                GreenPlane = 0;
                BluePlane = 0;
            }
            else if (img.Planes.Count == 2)
            {
                RedPlane = 0;
                GreenPlane = 1;
                BluePlane = -1;
            }
            else
            {
                RedPlane = 0;
                GreenPlane = 1;
                BluePlane = 2;
            }
        }
    }

    public sealed class WrappedImage : Image
    {
        /// <summary>
        /// Wraps an existing handle. ShareObject.No is the default used for handles fresh from
        /// Create, while Clone passes Yes.
        /// </summary>
        private WrappedImage(IntPtr handle, ShareObject doShare = ShareObject.No) : base(handle, doShare, UseMemoryPressure.No)
        {
        }

        /// <summary>
        /// Creates a new <see cref="Image"/> instance
        /// </summary>
        public WrappedImage(IntPtr buffer, long bufferSize, int width, int height, PixelDataType dataType, int bitDepth, int pixelStride, int lineStride, int planeStride, params int[] planeOrder) : 
            this(Create(buffer, bufferSize, width, height, planeOrder.Length, dataType, bitDepth, pixelStride, lineStride, planeStride, planeOrder), ShareObject.No)
        {
        }

        /// <summary>
        /// Creates a new <see cref="Image"/> instance
        /// </summary>
        public WrappedImage(IntPtr buffer, long bufferSize, int width, int height, 
            PixelDataType dataType, int bitDepth, int pixelStride, int lineStride, int planeStride, PlaneConfiguration planeOrder) : 
            this(buffer, bufferSize, width, height, dataType, bitDepth, pixelStride, lineStride, planeStride, 
                new int[] { planeOrder.RedPlane, planeOrder.GreenPlane, planeOrder.BluePlane })
        {
        }

        /// <summary>
        /// The plane count passed on is planeOrder.Length, so the order array alone decides how
        /// many planes the image has. The PlaneConfiguration constructor therefore always yields
        /// three planes. Sizes and strides are widened to IntPtr to fit native pointer-sized
        /// parameters. Processing.StandardProcessing wraps the call and returns the out handle.
        /// </summary>
        static IntPtr Create(IntPtr buffer, long bufferSize, int width, int height, int numPlanes, PixelDataType dataType, int bitDepth, int pixelStride, int lineStride, int planeStride, int[] planeOrder)
        {
            return Processing.StandardProcessing<IntPtr>((out IntPtr hImage) => ImgLib.CreateImageFromPointer(buffer, 
                new IntPtr(bufferSize),
                width, height, 
                numPlanes,
                CreateDataType(dataType, bitDepth).NativeDescriptor,
                new IntPtr(pixelStride), new IntPtr(lineStride), new IntPtr(planeStride),
                planeOrder,
                NopRelease, IntPtr.Zero,
                out hImage));
        }

        /// <summary>
        /// Convenience function to wrap native greyscale pixel buffer with <see cref="WrappedImage"/>.
        /// </summary>
        public static WrappedImage FromGreyPixels(IntPtr buffer, long bufferSize, int width, int height, PixelDataType dataType,     
            int bitDepth, int pixelStride, int lineStride)
        {
            // The order array {0} makes a single plane. The plane stride is passed as 1.
            return new WrappedImage(buffer, bufferSize, width, height, dataType, bitDepth, pixelStride, lineStride, 1, 0);
        }

        /// <summary>
        /// Convenience function to wrap native greyscale 8 bit pixel buffer with <see cref="WrappedImage"/>.
        /// </summary>
        public static WrappedImage FromGrey8Pixels(IntPtr buffer, long bufferSize, int width, int height)
        {
            // Assumes tightly packed 8-bit rows: a pixel stride of 1 byte and a line stride equal
            // to the width. For example, 640 by 480 gives 640-byte lines and 307200 bytes in all.
            return FromGreyPixels(buffer, bufferSize, width, height, PixelDataType.UInt, 8, 1, width);
        }

        /// <summary>
        /// Convenience function to wrap native RGB pixel buffer with <see cref="WrappedImage"/>.
        /// </summary>
        public static WrappedImage FromRgbPixels(IntPtr buffer, long bufferSize, int width, int height, PixelDataType dataType,     
            int bitDepth, int pixelStride, int lineStride, int planeStride)
        {
            // The order 0,1,2 makes three planes.
            return new WrappedImage(buffer, bufferSize, width, height, dataType, bitDepth, pixelStride, lineStride, planeStride, 0, 1, 2);
        }

        /// <summary>
        /// Convenience function to wrap native BGR pixel buffer with <see cref="WrappedImage"/>.
        /// </summary>
        public static WrappedImage FromBgrPixels(IntPtr buffer, long bufferSize, int width, int height, PixelDataType dataType, 
            int bitDepth, int pixelStride, int lineStride, int planeStride)
        {
            // Same as FromRgbPixels but with the order reversed to 2,1,0, for buffers that store
            // the blue component first.
            return new WrappedImage(buffer, bufferSize, width, height, dataType, bitDepth, pixelStride, lineStride, planeStride, 2, 1, 0);
        }

        public override Image Clone()
        {
            // The clone shares the native handle instead of describing the buffer again.
            return new WrappedImage(Handle, ShareObject.Yes);
        }

        /// <summary>
        /// Kept in a static field so the delegate stays reachable for as long as native code might
        /// call it. Its empty body frees nothing, leaving the buffer to the caller.
        /// </summary>
        private static readonly FinalReleaseCallback NopRelease = (pBase, pUser) => { };

        /// <summary>
        /// Groups a pixel layout description: data type, bits per pixel, pixel stride, base offset
        /// and plane order.
        /// </summary>
        public struct PixelFormatInfo
        {
            public PixelDataType DataType;
            public int BitsPerPixel;
            public int PixelStride;
            public int BaseOffset;
            public int[] PlaneOrder;
        }
    }
}
