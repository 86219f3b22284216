using System;

using Evtetix.Cvb.Runtime.InteropServices;

using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// This class provides functions for transforming the geometry or the orientation of an image.
    /// </summary>
    public static class Transform2D
    {
        //--------// Mapping Image Coordinates //--------//

        /// <summary>
        /// This is a general function for variable mapping of an image onto another with bilinear interpolation.
        /// </summary>
        /// <remarks>
        /// The content of the input image is mapped according to the given transformation rule onto an output image of
        /// the same size and type.
        /// 
        /// For each pixel of the output image its position is transformed to the position of the original using the
        /// matrix to get the coordinate of the output pixel from the source pixel. The resulting point in the source
        /// image may be a pixel with non integral coordinates. In that case the pixel color is interpolated from its
        /// four nearest neighbors with bilinear interpolation. If the transformed point in the source image is 
        /// completely outside the image, the respective output pixel remains black.
        /// 
        /// You can use any matrix categories to do arbitrary affine transformations. You can use the corresponding
        /// matrix to perform meaningful combinations of affine parameters in scaling, rotation and translation. If you
        /// use perspective transformation matrix it comes at your own risk.
        /// 
        /// You can get all necessary and more complex affine transformations through the specific combination of the
        /// functions in the classes Scale, Rotation, Shear or Transform.
        /// 
        /// For example produce an image which contains 1/4 of the original image at an offset of (10,10) in an enlarged
        /// 2 times image you can write:
        /// <code>
        /// Matrix2D matrix;
        /// matrix = Matrix.Combine(Scale2D.Factors(0.25), Scale.Factors(2.0));
        /// matrix.Translate(10, 10);
        /// Image result = Transform2D.Matrix(image, matrix);
        /// </code>
        /// 
        /// Given below are benchmark values of linear transformations of Transform2D.Matrix with bilinear interpolation
        /// using an Image of 3500x1000 pixels:
        /// <code>
        /// // Identity matrix:
        /// - Processing time: 17.19 ms
        /// - Cycles per pixel: 5.71
        /// // Matrix with entries (c00, c01, c10, c11) = (0.8, -0.2, 0.2, 0.8 ):
        /// - Processing time: 27.05 ms
        /// - Cycles per pixel: 9.00
        /// </code>
        /// </remarks>
        /// <example>
        /// This sample loads the first layer of a two layered multiplane of type <see cref="PixelFormat.BayerRG8"/> from
        /// the file <b>155_large.png</b> and rotates it around its center by 30°, resulting in an
        /// <see cref="Image"/> <c>result</c> of the same size and type.
        /// <code>
        /// using (Image image = DataFile.GetImage("155_large.png"))
        /// {
        ///     // Ignore the second layer. See the remarks section of the description of the class Multiplane for more
        ///     // information.
        ///     Image imageFirst = image.GetMultiPlane(0);
        ///     
        ///     Matrix2D matrix;
        /// 
        ///     // Move the image to the coordinate origin.
        ///     matrix = Translation2D.By(-imageFirst.Width * 0.5, -imageFirst.Height * 0.5);
        ///
        ///     // Rotate the image around the new origin.
        ///     matrix.ConcatGeneral(Rotation2D.AngleDeg(30));
        ///
        ///     // Move the image back from the coordinate origin to the original position.
        ///     matrix.TranslateGeneral(imageFirst.Width * 0.5, imageFirst.Height * 0.5);
        ///
        ///     Image result = Transform2D.Matrix(imageFirst, matrix);
        ///
        ///     // Store intermediate results.
        ///     VisualDebugger.StoreImage(result);
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Matrix.Source.png" /><br />
        /// This is the transformed image:
        /// <img src="../images/Transform2D.Matrix.Result.png" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="matrix">Affine or perspective transformation matrix.</param>
        /// <returns>Transformed image.</returns>
        /// <seealso cref="Transform2D.Matrix(Image, Matrix2D, Interpolation)"/>
        public static Image Matrix(Image image, Matrix2D matrix)
        {
            // Bilinear interpolation is the default for this overload. All the work happens in the
            // three-argument overload, so any change to the native call belongs there.
            return Matrix(image, matrix, Interpolation.Linear);
        }

        /// <summary>
        /// This is a general function for variable mapping of an image onto another.
        /// </summary>
        /// <remarks>
        /// The content of the input image is mapped according to the given transformation rule onto an output image of
        /// the same size and type. In addition can the kind of the interpolation by given.
        /// 
        /// For each pixel of the output image its position is transformed to the position of the original using the
        /// inverse of the matrix to get the coordinate of the output pixel from the source pixel. The resulting point
        /// in the source image may be a pixel with non integral coordinates. In that case the pixel color is
        /// interpolated from some of its neighbors with the specified interpolation method.
        /// 
        /// With this combination of a general transformation and custom interpolation the precision in bilinear mode is
        /// 1/1024 pixel, in bicubic mode the precision is 1/128 pixel, for NN mode it is 1 pixel. In the three cases for
        /// constant values (<see cref="Interpolation.NearestNeighborConst"/>) it is not possible to get intermediate
        /// values.
        /// 
        /// If the transformed point in the source image is completely outside the image, the respective output pixel
        /// remains black.
        /// 
        /// You can use any matrix categories to do arbitrary affine transfor-ations. You can use the corresponding
        /// matrix to perform meaningful combinations of affine parameters in scaling, rotation and translation. If you
        /// use perspective transformation matrix it comes at your own risk.
        /// 
        /// You can get all necessary and more complex affine transformations through the specific combination of the
        /// functions in the classes Scale2D, Rotation2D, Shear2D or Transform2D.
        /// For example produce an image which contains 1/4 of the original image at an offset of (10,10) in an enlarged
        /// 2 times image you can write:
        /// <code>
        /// Matrix2D matrix;
        /// matrix = Matrix.Combine(Scale2D.Factors(0.25), Scale.Factors(2.0));
        /// matrix.Translate(10, 10);
        /// Image result = Transform2D.Matrix(image, matrix);
        /// </code>
        /// 
        /// Given below are benchmark values of linear transformations of <see cref="Transform2D.Matrix(Image, Matrix2D)"/> (column
        /// headings with blue background color, indicated by "BCUB") and with different interpolations (indicated by
        /// "Int xyz") using an ImageStd of 3500x1000 pixels:
        /// <code>
        /// // Identity matrix: (Value for Transform2D.Matrix:  25.79 ms / 8.57 cpp)
        /// Interpolation, Time[ms], Cycles per pixel[cpp]
        /// NN,            15.71,    5.22
        /// NN_Const,      13.38,    4.45
        /// Bilin,         17.19,    5.71
        /// Bicubic,       60.18,    20.01
        /// 
        /// // Matrix with entries (c00, c01, c10, c11) = (0.8, -0.2, 0.2, 0.8): (Value for Transform2D.Matrix: 51.38 ms / 17.08 cpp)
        /// Interpolation, Time[ms], Cycles per pixel[cpp]
        /// NN,            38.21,    12.70
        /// NN_CONST,      35.74,    11.88
        /// Bilin,         49.07,    16.32
        /// Bicubic,       91.77,    30.51
        /// </code>
        /// </remarks>
        /// <example>
        /// This sample loads the first layer of a two layered multiplane of type <see cref="PixelFormat.BayerRG8"/> from
        /// the file <b>155_large.png</b> and rotates it around its center by 30°, resulting in an
        /// <see cref="Image"/> <c>result</c> of the same size and type.
        /// <code>
        /// using (Image image = DataFile.GetImage("155_large.png"))
        /// {
        ///     // Ignore the second layer. See the remarks section of the description of the class Multiplane for more
        ///     // information.
        ///     Image imageFirst = image.GetMultiPlane(0);
        ///     
        ///     Matrix2D matrix;
        /// 
        ///     // Move the image to the coordinate origin.
        ///     matrix = Translation2D.By(-imageFirst.Width * 0.5, -imageFirst.Height * 0.5);
        ///
        ///     // Rotate the image around the new origin.
        ///     matrix.ConcatGeneral(Rotation2D.AngleDeg(30));
        ///
        ///     // Move the image back from the coordinate origin to the original position.
        ///     matrix.TranslateGeneral(imageFirst.Width * 0.5, imageFirst.Height * 0.5);
        ///
        ///     Image result = Transform2D.Matrix(imageFirst, matrix, Interpolation.Cubic);
        ///
        ///     // Store intermediate results.
        ///     VisualDebugger.StoreImage(result);
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Matrix.Source.png" /><br />
        /// This is the transformed image:
        /// <img src="../images/Transform2D.Matrix.Result.png" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="matrix">Affine or perspective transformation matrix.</param>
        /// <param name="interpolation">Kind of interpolation.</param>
        /// <returns>Mapped image.</returns>
        /// <seealso cref="Transform2D.Matrix(Image, Matrix2D)"/>
        public static Image Matrix(Image image, Matrix2D matrix, Interpolation interpolation)
        {
            // The interpolation enum is cast to its underlying integer for the native call. Its
            // numeric values must therefore stay in step with the codes the native library
            // expects, because a renumbered member would select a different method without any
            // compile error. The delegate captures the source handle and the matrix. The result
            // handle comes back through the out parameter, and StandardProcessingImg's return
            // value is passed straight back to the caller.
            return StandardProcessingImg(image,
                (out IntPtr result) => FoundationLib.MatrixTransformImage(image.Handle, matrix, (int)interpolation, out result));
        }

        /// <summary>
        /// This function mirrors an image in the specified axes.
        /// </summary>
        /// <remarks>
        /// If the image shall be mirrored in the tested axis, the function can be combined.
        /// <code>
        /// [Direction].Horizontal == Axis.XAxis
        /// [Direction].Vertical == Axis.YAxis
        /// [Direction].Both == Axis.XAxis | Axis.YAxis
        /// </code>
        /// </remarks>
        /// <example>
        /// This sample loads a gray value image of with 320x270 pixels and a size format <see cref="PixelFormat.Mono8"/>
        /// from the file <b>Pen.bmp</b> and creates a mirrored image of it.
        /// <code>
        /// using (Image image = DataFile.GetImage("Pen.bmp"))
        /// {
        ///     // Mirror the image
        ///     Image imageMirror = Transform2D.Mirror(image, [Direction].Both);
        ///
        ///     // Store the result image.
        ///     VisualDebugger.StoreImage(imageMirror, "rotated");
        ///
        ///     // Dispose referenced images
        ///     image.Dispose();
        ///     imageMirror.Dispose();
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Mirror.src_mono.jpg" /><br />
        /// This is the mirrored image:
        /// <img src="../images/Transform2D.Mirror.des_mono.jpg" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="axis">Mirroring axes.</param>
        /// <returns>Mirrored image.</returns>
        public static Image Mirror(Image image, Axis axis)
        {
            // Each axis flag is tested on its own and becomes one boolean. XAxis alone gives
            // (true, false), YAxis alone gives (false, true), and XAxis | YAxis gives (true,
            // true). A value carrying neither bit passes (false, false). Any bits other than these
            // two never reach the native call.
            return StandardProcessingImg(image, (out IntPtr result)
                => FoundationLib.MirrorImage(image.Handle, (axis & Axis.X) > 0, (axis & Axis.Y) > 0, out result));
        }

        //--------// Mapping Image Coordinates with a Special Transformation //--------//

        /// <summary>
        /// This function implements the perspective transform of an image.
        /// </summary>
        /// <remarks>
        /// <para>The mapping conditions are given as a parameter to the transformation function in the form of eight
        /// points.</para>
        /// <para>The function calculates a homography between the four image points given in the
        /// <see cref="PerspectiveTransformation"/> and the corners of a new image to fetch pixels from the input image
        /// using the transformation matrix. For details read the description of the class
        /// <see cref="PerspectiveTransformation"/>.</para>
        /// </remarks>
        /// <example>
        /// This sample loads an image of with 733x646 pixels and a size format <see cref="PixelFormat.Mono8"/>
        /// from the file <b>Showcase.bmp</b> and creates a perspective transformed image of the defined eight points.
        /// <code>
        /// using (Image image = DataFile.GetImage("Showcase.bmp"))
        /// {
        ///     // Perspective transformation of the input image.
        ///     Image result = Transform2D.Perspective(image, new PerspectiveTransformation(165, 364, 466, 238, 537, 454, 236, 593), new Size2D(250, 100));
        ///
        ///     // Convert the result image together with a text to a bitmap representation and store it to file. 
        ///     VisualDebugger.StoreImage(VisualDebug.ConvertImageToBitmap(result), "result");
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Perspective.Src_mono8.png" /><br />
        /// This is the perspective transformed image:
        /// <img src="../images/Transform2D.Perspective.Des_mono8.png" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="coeffs">Coordinates of four source points and their corresponding target points..</param>
        /// <param name="targetSize">Target image size.</param>
        /// <returns>Transformed image.</returns>
        public static Image Perspective(Image image, PerspectiveTransformation coeffs, Size2D targetSize)
        {
            // Bilinear interpolation is the default here as well. The four-argument overload
            // builds the native call, so both overloads share one code path.
            return Perspective(image, coeffs, targetSize, Interpolation.Linear);
        }

        /// <summary>
        /// This function implements the perspective transform of an image.
        /// </summary>
        /// <remarks>
        /// <para>The mapping conditions are given as a parameter to the transformation function in the form of eight
        /// points.</para>
        /// <para>The function calculates a homography between the four image points given in the
        /// <see cref="PerspectiveTransformation"/> and the corners of a new image to fetch pixels from the input image
        /// using the transformation matrix. For details read the description of the class
        /// <see cref="PerspectiveTransformation"/>.</para>
        /// </remarks>
        /// <example>
        /// This sample loads an image of with 640x480 pixels and a size format <see cref="PixelFormat.Mono8"/>
        /// from the file <b>Mono8.png</b> and creates a perspective transformed image of the defined eight points.
        /// <code>
        /// using (Image image = DataFile.GetImage("Mono8.png"))
        /// {
        ///     // Perspective transformation of the input image.
        ///     Image result = Transform2D.Perspective(image, new PerspectiveTransformation(0, -200, 520, 40, 40, 430, 350, 610), new Size2D(250, 100), Interpolation.Cubic);
        ///
        ///     // Convert the result image together with a text to a bitmap representation and store it to file. 
        ///     VisualDebugger.StoreImage(VisualDebug.ConvertImageToBitmap(result), "result");
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Perspective.Src_mono8.png" /><br />
        /// This is the perspective transformed image:
        /// <img src="../images/Transform2D.Perspective.Des2_mono8.png" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="coeffs">Coordinates of four source points and their corresponding target points..</param>
        /// <param name="targetSize">Target image size.</param>
        /// <param name="interpolation">Kind of interpolation.</param>
        /// <returns>Transformed image.</returns>
        public static Image Perspective(Image image, PerspectiveTransformation coeffs, Size2D targetSize, Interpolation interpolation)
        {
            // The output size comes from targetSize, not from the source image, so the result can
            // be larger or smaller than the input. The nine coefficients are positional and go
            // over one row index at a time: C00, C01, C02, then C10, C11, C12, then C20, C21, C22.
            // The native function takes them by position only, so swapping any two changes the
            // mapping. The interpolation enum is cast to an integer, as in Matrix, and must stay
            // aligned with the native codes.
            return StandardProcessingImg(image, (out IntPtr result) =>
                FoundationLib.PerspectiveTransformImage(
                    image.Handle,
                    targetSize.Width,
                    targetSize.Height,
                    0,
                    0,
                    coeffs.C00, coeffs.C01, coeffs.C02,
                    coeffs.C10, coeffs.C11, coeffs.C12,
                    coeffs.C20, coeffs.C21, coeffs.C22,
                    (int)interpolation,
                    out result));
        }

        /// <summary>
        /// These functions resize an image to a new format.
        /// </summary>
        /// <inheritdoc />
        public static Image Resize(Image image, Size2D targetSize)
        {
            // This defaults to bilinear interpolation and forwards to the overload that performs
            // the native call.
            return Resize(image, targetSize, Interpolation.Linear);
        }

        /// <summary>
        /// These functions resize an image to a new format.
        /// </summary>
        /// <inheritdoc />
        public static Image Resize(Image image, Size2D targetSize, Interpolation interpolation)
        {
            // Only the target width and height are passed, so the whole source image is scaled to
            // fill targetSize. A target with a different aspect ratio stretches the content
            // unevenly. For example, 320x270 resized to 640x270 doubles x while y stays unchanged.
            return StandardProcessingImg(image,
                (out IntPtr result) => FoundationLib.ResizeImage(image.Handle, targetSize.Width, targetSize.Height, (int)interpolation,
                    out result));
        }

        /// <summary>
        /// These functions rotate the given image around the center (A `Rotation` class exists with similar
        /// <see cref="Rotation.Angle(double)"/> parameters).
        /// </summary>
        /// <remarks>
        /// Using this function is somewhat similar to using a matrix for rotation... there is one important difference,
        /// though: a matrix for image processing says how the target coordinates are derived from source coordinates,
        /// <see cref="Rotate(Image, Angle, Interpolation)"/> rotates the source image anyway and puts the result into
        /// the target image. When using the matrix for rotation you'll probably use the value ‐<see cref="Angle"/> for
        /// rotation and move the resulting image to an appropriate place.
        /// </remarks>
        /// <example>
        /// This sample loads a gray value image of with 320x270 pixels and a size format <see cref="PixelFormat.Mono8"/>
        /// from the file <b>Pen.bmp</b> and creates a rotated image of it.
        /// <code>
        /// using (Image image = DataFile.GetImage("Pen.bmp"))
        /// {
        ///     // Rotate the image by 45 degree (clockwise)
        ///     Image imageRotate = Transform2D.Rotate(image, Angle.Degree(45), Interpolation.Cubic);
        ///
        ///     // Store the result image.
        ///     VisualDebugger.StoreImage(imageRotate, "rotated");
        ///
        ///     // Dispose referenced images
        ///     image.Dispose();
        ///     imageRotate.Dispose();
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Rotate.src_mono.jpg" /><br />
        /// This is the rotated image:
        /// <img src="../images/Transform2D.Rotate.des_mono.jpg" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="angle">Rotation angle.</param>
        /// <returns>Rotated image.</returns>
        /// <seealso cref="Rotate(Image, Angle, Interpolation)"/>
        public static Image Rotate(Image image, Angle angle)
        {
            // The bilinear default is one of the two values the checked overload accepts, so this
            // overload never reaches the ArgumentException.
            return Rotate(image, angle, Interpolation.Linear);
        }

        /// <summary>
        /// These functions rotate the given image around the center (A `Rotation` class exists with similar
        /// <see cref="Rotation.Angle(double)"/> parameters).
        /// </summary>
        /// <remarks>
        /// Using this function is somewhat similar to using a matrix for rotation... there is one important difference,
        /// though: a matrix for image processing says how the target coordinates are derived from source coordinates,
        /// <see cref="Rotate(Image, Angle, Interpolation)"/> rotates the source image anyway and puts the result into
        /// the target image. When using the matrix for rotation you'll probably use the value ‐<see cref="Angle"/> for
        /// rotation and move the resulting image to an appropriate place.
        /// </remarks>
        /// <example>
        /// This sample loads a gray value image of with 320x270 pixels and a size format <see cref="PixelFormat.Mono8"/>
        /// from the file <b>Pen.bmp</b> and creates a rotated image of it.
        /// <code>
        /// using (Image image = DataFile.GetImage("Pen.bmp"))
        /// {
        ///     // Rotate the image by 45 degree (clockwise)
        ///     Image imageRotate = Transform2D.Rotate(image, Angle.Degree(45), Interpolation.Cubic);
        ///
        ///     // Store the result image.
        ///     VisualDebugger.StoreImage(imageRotate, "rotated");
        ///
        ///     // Dispose referenced images
        ///     image.Dispose();
        ///     imageRotate.Dispose();
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Rotate.src_mono.jpg" /><br />
        /// This is the rotated image:
        /// <img src="../images/Transform2D.Rotate.des_mono.jpg" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="angle">Rotation angle.</param>
        /// <param name="interpolation">Kind of interpolation (Bilinear or Bicubic).</param>
        /// <returns>Rotated image.</returns>
        /// <seealso cref="Rotate(Image, Angle)"/> 
        public static Image Rotate(Image image, Angle angle, Interpolation interpolation)
        {
            // Only Cubic and Linear are accepted. Every other Interpolation value, including the
            // nearest-neighbor kinds, is rejected here before any native work is started. Adding a
            // new accepted method means widening this condition as well as checking the native
            // side.
            if (interpolation != Interpolation.Cubic && interpolation != Interpolation.Linear)
            {
                // This throws synchronously, before StandardProcessingImg runs, so no native
                // result handle exists yet and nothing needs releasing.
                throw new ArgumentException(nameof(interpolation));
            }
            // The angle goes to the native call in degrees via angle.Deg, so an Angle built from
            // radians is converted first. Unlike Matrix, this rotates the source content itself
            // rather than describing how target coordinates derive from source coordinates. A
            // matrix that produces the same picture therefore uses the negated angle plus a
            // translation.
            return StandardProcessingImg(image, (out IntPtr result) => FoundationLib.RotateImage(image.Handle, angle.Deg, (int)interpolation, out result));
        }

        /// <summary>
        /// This function shears the given image in horizontal and/or vertical direction.
        /// </summary>
        /// <example>
        /// This sample loads a gray value image of with 320x270 pixels and a size format <see cref="PixelFormat.Mono8"/>
        /// from the file <b>Pen.bmp</b> and creates a sheared image of it.
        /// <code>
        /// using (Image image = DataFile.GetImage("Pen.bmp"))
        /// {
        ///     // Shear the image in horizontal and vertical direction.
        ///     Image imageShear = Transform2D.Shear(image, 0.5, 1.2);
        ///
        ///     // Store the result image.
        ///     VisualDebugger.StoreImage(imageShear, "sheared");
        ///
        ///     // Dispose referenced images
        ///     image.Dispose();
        ///     imageShear.Dispose();
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Shear.src_mono.jpg" /><br />
        /// This is the sheared image:
        /// <img src="../images/Transform2D.Shear.des_mono.jpg" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="shearX">Shear value in x.</param>
        /// <param name="shearY">Shear value in y.</param>
        /// <returns>Sheared image.</returns>
        /// <seealso cref="Shear(Image, double, double, Interpolation)"/>
        public static Image Shear(Image image, double shearX, double shearY)
        {
            // This overload defaults to bilinear interpolation and delegates to the four-argument
            // overload.
            return Shear(image, shearX, shearY, Interpolation.Linear);
        }

        /// <summary>
        /// This function shears the given image in horizontal and/or vertical direction.
        /// </summary>
        /// <example>
        /// This sample loads a gray value image of with 320x270 pixels and a size format <see cref="PixelFormat.Mono8"/>
        /// from the file <b>Pen.bmp</b> and creates a sheared image of it.
        /// <code>
        /// using (Image image = DataFile.GetImage("Pen.bmp"))
        /// {
        ///     // Shear the image in horizontal and vertical direction.
        ///     Image imageShear = Transform2D.Shear(image, 0.5, 1.2);
        ///
        ///     // Store the result image.
        ///     VisualDebugger.StoreImage(imageShear, "sheared");
        ///
        ///     // Dispose referenced images
        ///     image.Dispose();
        ///     imageShear.Dispose();
        /// }
        /// </code>
        /// This is the original image:
        /// <img src="../images/Transform2D.Shear.src_mono.jpg" /><br />
        /// This is the sheared image:
        /// <img src="../images/Transform2D.Shear.des_mono.jpg" />
        /// </example>
        /// <param name="image">Source image.</param>
        /// <param name="shearX">Shear value in x.</param>
        /// <param name="shearY">Shear value in y.</param>
        /// <param name="interpolation">Interpolation for image mapping. Can be <see cref="Interpolation.NearestNeighbor"/>,
        /// <see cref="Interpolation.Linear"/> or <see cref="Interpolation.Cubic"/>.</param>
        /// <returns>Sheared image.</returns>
        /// <seealso cref="Shear(Image, double, double)"/>
        public static Image Shear(Image image, double shearX, double shearY, Interpolation interpolation)
        {
            // Shear passes any interpolation value on to the native call without the Cubic/Linear
            // check that Rotate applies. The accepted set here is whatever the native function
            // supports. shearX and shearY go through unchanged, and a value of 0 for one of them
            // leaves that direction untouched only if the native code treats 0 as no shear.
            return StandardProcessingImg(image,
                (out IntPtr result) => FoundationLib.ShearImage(image.Handle, shearX, shearY, (int)interpolation, out result));
        }
    }
}
