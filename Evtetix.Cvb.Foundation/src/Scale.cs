/*
 * Converts a whole image to a new image of another pixel format: 8 or 16 bit unsigned, 16 or 32
 * bit signed, or 32 bit float. Each method checks the source for null and disposal before the
 * native call runs. Processing.StandardProcessingImg then wraps the returned handle into the Image
 * it gives back.
 */
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
    public static class Scale
    {
        public static Image To8BppUnsigned(Image img)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) => FoundationLib.ScaleTo8BPPUnsigned(img.Handle, out res));
        }

        public static Image To16BppUnsigned(Image img)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) => FoundationLib.ScaleTo16BPPUnsigned(img.Handle, out res));
        }

        public static Image To16BppSigned(Image img)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) => FoundationLib.ScaleTo16BPPSigned(img.Handle, out res));
        }

        public static Image To32BppSigned(Image img)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) => FoundationLib.ScaleTo32BPPSigned(img.Handle, out res));
        }

        /// <summary>
        /// Only the float conversion takes a target range; minVal and maxVal are passed after the
        /// out handle, following the native routine's parameter order.
        /// </summary>
        public static Image To32BppFloat(Image img, double minVal, double maxVal)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) => FoundationLib.ScaleTo32BPPFloat(img.Handle, out res, minVal, maxVal));
        }
    }
}
