namespace Evtetix.Cvb.Minos {
    using System;
    using Evtetix.Cvb.Runtime.InteropServices;

    /// <summary>
    /// Options for the filter size.
    /// </summary>
    public static partial class Filter {
        /// <summary>Possible sizes of the filter kernel matrix.</summary>
        public enum KernelSize {
            /// <summary>2x2 matrix.</summary>
            Kernel2x2 = 2,
            /// <summary>3x3 matrix.</summary>
            Kernel3x3 = 3,
            /// <summary>4x4 matrix.</summary>
            Kernel4x4 = 4,
            /// <summary>5x5 matrix.</summary>
            Kernel5x5 = 5
        }

        /// <summary>Specifies order of Butterworth filters.</summary>
        public enum FilterOrder {
            /// <summary>First order filter.</summary>
            Order1st = 1,
            /// <summary>Second order filter.</summary>
            Order2nd = 2
        }

        #region PrivateMethods

        /// <summary>
        /// Checks arguments that are commonly used in the Filter class.
        /// </summary>
        /// <param name="image">Image to check.</param>
        private static void VerifyFilterInput(Image image) {
            // Every public filter runs these checks first, so a null, disposed or unsupported
            // image fails before any native call.
            if(image == null) {
                throw new ArgumentNullException("image");
            }
            if(image.IsDisposed) {
                throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Image).Name));
            }
            
            // Minos filters work on 8 Bit Monochrom images
            if((image.Planes[0].DataType.BitsPerPixel != 8) || image.Planes[0].DataType.IsSignedInteger) {
                // Only plane 0 is inspected. A signed 8-bit plane is rejected just like a plane of
                // any other depth.
                throw CvbException.FromCvbResult(ErrorCodes.InvalidDatatype, Evtetix.Cvb.Minos.Properties.Messages.FilterWith8bppOnly);
            }
        }

        #endregion PrivateMethods
    }

    /// <summary>
    /// Operations on the featire level group of Minos.
    /// </summary>
    public static partial class Filter {
        /// <summary>
        /// Apply a pre-defined convolution kernel.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image Laplace(Image image) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;
            MinosLib.FilterLaplace(image.Handle, out resultImage);

            // The filtered output is a new Image built from the handle returned by the native
            // filter.
            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply a pre-defined convolution kernel.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image Sharpen(Image image) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;
            MinosLib.FilterSharpen(image.Handle, out resultImage);

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply a dilate filter to an image.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image Dilate(Image image) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;
            MinosLib.FilterDilate(image.Handle, out resultImage);

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply an erode filter to an image.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image Erode(Image image) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;
            MinosLib.FilterErode(image.Handle, out resultImage);

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Butterworth high pass filter.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image ButterworthHighPass(Image image, double gain, int offset, double cutOff, FilterOrder order) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;
            // Filter type 1 is used for high pass, with the caller's gain and offset. The order
            // enum is passed as its integer value, 1 or 2.
            MinosLib.ButterWorth(image.Handle, 1, gain, offset, (int)order, cutOff, out resultImage);

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Butterworth low pass filter.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image ButterworthLowPass(Image image, double cutOff, FilterOrder order) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;
            // Filter type 0 is used for low pass, with a fixed gain of 1.0 and an offset of 0.
            MinosLib.ButterWorth(image.Handle, 0, 1.0, 0, (int)order, cutOff, out resultImage);

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply a pre-defined convolution kernel.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <param name="kernelSize">Kernel for the pre-defined filter.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image LowPass(Image image, KernelSize kernelSize) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;

            // Only 2x2, 3x3 and 5x5 are accepted here. Kernel4x4 falls through to the
            // ArgumentException.
            switch(kernelSize) {
                case KernelSize.Kernel2x2:
                    MinosLib.FilterLow2x2(image.Handle, out resultImage);
                    break;
                case KernelSize.Kernel3x3:
                    MinosLib.FilterLow3x3(image.Handle, out resultImage);
                    break;
                case KernelSize.Kernel5x5:
                    MinosLib.FilterLow5x5(image.Handle, out resultImage);
                    break;

                default:
                    throw new ArgumentException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.InvalidKernelSize, kernelSize.ToString()));
            }

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply a pre-defined convolution kernel.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <param name="kernelSize">Kernel for the pre-defined filter.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image Edge(Image image, KernelSize kernelSize) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;

            // Only 2x2 and 3x3 are accepted. Kernel4x4 and Kernel5x5 throw ArgumentException.
            switch(kernelSize) {
                case KernelSize.Kernel2x2:
                    MinosLib.FilterEdge2x2(image.Handle, out resultImage);
                    break;
                case KernelSize.Kernel3x3:
                    MinosLib.FilterEdge3x3(image.Handle, out resultImage);
                    break;

                default:
                    throw new ArgumentException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.InvalidKernelSize, kernelSize.ToString()));
            }

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply a pre-defined convolution kernel.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <param name="kernelSize">Kernel for the pre-defined filter.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image Pyramid(Image image, KernelSize kernelSize) {
            VerifyFilterInput(image);

            IntPtr resultImage = IntPtr.Zero;

            // Only 3x3, 4x4 and 5x5 are accepted. Kernel2x2 throws ArgumentException.
            switch(kernelSize) {
                case KernelSize.Kernel3x3:
                    MinosLib.FilterPyramid3x3(image.Handle, out resultImage);
                    break;
                case KernelSize.Kernel4x4:
                    MinosLib.FilterPyramid4x4(image.Handle, out resultImage);
                    break;
                case KernelSize.Kernel5x5:
                    MinosLib.FilterPyramid5x5(image.Handle, out resultImage);
                    break;

                default:
                    throw new ArgumentException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.InvalidKernelSize, kernelSize.ToString()));
            }

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply a user defined filter.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <param name="kernelSize">Size of the filter kernel.</param>
        /// <param name="kernel">Convolution kernel.</param>
        /// <returns>An image with the filter applied to it.</returns>
        [CLSCompliant(false)]
        public static Image User(Image image, KernelSize kernelSize, double[] kernel) {
            VerifyFilterInput(image);
            if(kernel == null) {
                throw new ArgumentNullException("kernel");
            }
            if(kernel.Rank != 1 && kernel.Rank != 2) {
                throw new ArgumentException(Evtetix.Cvb.Minos.Properties.Messages.FilterKernelRank, "kernel");
            }

            int kSize = (int)kernelSize;
            // The array may be longer than needed; only the first kSize*kSize entries are read.
            // For example, a 3x3 kernel needs at least 9 values.
            if(kernel.Length < kSize * kSize) {
                throw new ArgumentException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.InsufficientData, ("convolution kernel (" + (kSize * kSize) + " coefficients required)")));
            }

            IntPtr resultImage = IntPtr.Zero;
            FilterDefinition filterDefinition = new FilterDefinition();

            // Coefficients are sent as integers in thousandths and truncated toward zero. For
            // example, 0.1111 becomes 111, -0.5 becomes -500 and 0.0004 becomes 0. Kernel4x4
            // passes the length check above but is still rejected by the default case.
            switch(kernelSize) {
                case KernelSize.Kernel2x2:
                    // The 2x2 layout in row order is centre, right, bottom, bottom-right.
                    filterDefinition.c0000 = (Int32)(kernel[0] * 1000);
                    filterDefinition.c0R00 = (Int32)(kernel[1] * 1000);
                    filterDefinition.c000B = (Int32)(kernel[2] * 1000);
                    filterDefinition.c0R0B = (Int32)(kernel[3] * 1000);

                    MinosLib.FilterUser2x2(image.Handle, ref filterDefinition, out resultImage);
                    break;
                case KernelSize.Kernel3x3:
                    // The 3x3 layout is row-major, starting top-left and ending bottom-right, with
                    // index 4 as the centre.
                    filterDefinition.c0L0T = (Int32)(kernel[0] * 1000);
                    filterDefinition.c000T = (Int32)(kernel[1] * 1000);
                    filterDefinition.c0R0T = (Int32)(kernel[2] * 1000);
                    filterDefinition.c0L00 = (Int32)(kernel[3] * 1000);
                    filterDefinition.c0000 = (Int32)(kernel[4] * 1000);
                    filterDefinition.c0R00 = (Int32)(kernel[5] * 1000);
                    filterDefinition.c0L0B = (Int32)(kernel[6] * 1000);
                    filterDefinition.c000B = (Int32)(kernel[7] * 1000);
                    filterDefinition.c0R0B = (Int32)(kernel[8] * 1000);

                    MinosLib.FilterUser3x3(image.Handle, ref filterDefinition, out resultImage);
                    break;
                case KernelSize.Kernel5x5:
                    // The 5x5 layout is row-major across five rows of five, and index 12 is the
                    // centre.
                    filterDefinition.cLLTT = (Int32)(kernel[0] * 1000);
                    filterDefinition.c0LTT = (Int32)(kernel[1] * 1000);
                    filterDefinition.c00TT = (Int32)(kernel[2] * 1000);
                    filterDefinition.c0RTT = (Int32)(kernel[3] * 1000);
                    filterDefinition.cRRTT = (Int32)(kernel[4] * 1000);
                    filterDefinition.cLL0T = (Int32)(kernel[5] * 1000);
                    filterDefinition.c0L0T = (Int32)(kernel[6] * 1000);
                    filterDefinition.c000T = (Int32)(kernel[7] * 1000);
                    filterDefinition.c0R0T = (Int32)(kernel[8] * 1000);
                    filterDefinition.cRR0T = (Int32)(kernel[9] * 1000);

                    filterDefinition.cLL00 = (Int32)(kernel[10] * 1000);
                    filterDefinition.c0L00 = (Int32)(kernel[11] * 1000);
                    filterDefinition.c0000 = (Int32)(kernel[12] * 1000);
                    filterDefinition.c0R00 = (Int32)(kernel[13] * 1000);
                    filterDefinition.cRR00 = (Int32)(kernel[14] * 1000);

                    filterDefinition.cLL0B = (Int32)(kernel[15] * 1000);
                    filterDefinition.c0L0B = (Int32)(kernel[16] * 1000);
                    filterDefinition.c000B = (Int32)(kernel[17] * 1000);
                    filterDefinition.c0R0B = (Int32)(kernel[18] * 1000);
                    filterDefinition.cRR0B = (Int32)(kernel[19] * 1000);

                    filterDefinition.cLLBB = (Int32)(kernel[20] * 1000);
                    filterDefinition.c0LBB = (Int32)(kernel[21] * 1000);
                    filterDefinition.c00BB = (Int32)(kernel[22] * 1000);
                    filterDefinition.c0RBB = (Int32)(kernel[23] * 1000);
                    filterDefinition.cRRBB = (Int32)(kernel[24] * 1000);

                    MinosLib.FilterUser5x5(image.Handle, ref filterDefinition, out resultImage);
                    break;

                default:
                    throw new ArgumentException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.InvalidKernelSize, kernelSize.ToString()));
            }

            return Image.FromHandle(resultImage, ShareObject.Yes, UseMemoryPressure.No);
        }

        /// <summary>
        /// Apply a user defined filter.
        /// </summary>
        /// <param name="image">Image to work on.</param>
        /// <param name="kernelSize">Size of the filter kernel.</param>
        /// <param name="kernel">Convolution kernel.</param>
        /// <returns>An image with the filter applied to it.</returns>
        public static Image User(Image image, KernelSize kernelSize, double[,] kernel) {
            // A larger array is allowed; only the top-left kernelSize x kernelSize block is used.
            // A null kernel reaches GetLength before any check.
            if(kernel.GetLength(0) < (int)kernelSize || kernel.GetLength(1) < (int)kernelSize) {
                throw new ArgumentException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.InsufficientData,
              ("convolution kernel (" + (int)kernelSize + "x" + (int)kernelSize + " coefficients required)")));
            }

            // flatten the kernel to a 1D array
            double[] kernelData = new double[(int)kernelSize * (int)kernelSize];
            // The first index of the 2D kernel is taken as the column and the second as the row.
            // For a 3x3 kernel, kernel[2, 0] goes to kernelData[2], the top-right coefficient, and
            // kernel[0, 2] goes to kernelData[6], the bottom-left one.
            for(int i = 0; i < (int)kernelSize; i++) {
                for(int j = 0; j < (int)kernelSize; j++) {
                    kernelData[i * (int)kernelSize + j] = kernel[j, i];
                }
            }

            // The image is verified only in the 1D overload.
            return User(image, kernelSize, kernelData);
        }
    }
}
