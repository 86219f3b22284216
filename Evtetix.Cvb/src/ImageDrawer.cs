using System;
using System.Linq;
using Evtetix.Cvb.Geometry2D;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Provides functionality for common drawing operations on an image.
    /// </summary>
    public static class ImageDrawer
    {
        /// <summary>
        /// Passed as the last argument of every native drawing call, so all shapes here are drawn
        /// without anti-aliasing.
        /// </summary>
        private const int AntiAliasOff = 0;

        /// <summary>
        /// Core of the plane line overloads. The mode is forwarded as its integer value. A negative
        /// native result is turned into an exception before listeners are told, so no change is
        /// reported after a failed draw.
        /// </summary>
        internal static void DrawLine(ImagePlane plane, double intensity, int thickness, int x1, int y1, int x2, int y2, _DrawMode mode)
        {
            // Checked on the parent image because the plane only passes on the parent handle and
            // its plane index.
            if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);

            int res = ImgLib.DrawLineInImage(plane.Parent.Handle, plane.Plane, x1, y1, x2, y2, intensity, thickness, (int)mode, AntiAliasOff);
            if (res < 0) throw CvbException.FromCvbResult(res);
            // The changed area is reported from the two end points as given, in their order. It
            // does not take thickness or the image bounds into account.
            plane.Parent.RaisePixelContentChanged(new Rect(x1, y1, x2, y2));
        }

        /// <summary>
        /// Draws the line defined by [x1,y1] - [x2,y2] to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the line will be drawn to.</param>
        /// <param name="intensity">Intensity of the line to be drawn.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="x1">X-coordinate of the first point of the line.</param>
        /// <param name="y1">Y-coordinate of the first point of the line.</param>
        /// <param name="x2">X-coordinate of the second point of the line.</param>
        /// <param name="y2">Y-coordinate of the second point of the line.</param>
        public static void DrawLine(ImagePlane plane, double intensity, int thickness, int x1, int y1, int x2, int y2)
        {
            DrawLine(plane, intensity, thickness, x1, y1, x2, y2, _DrawMode.Normal);
        }

        /// <summary>
        /// Draws the line defined by [pt1] - [pt2] to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the line will be drawn to.</param>
        /// <param name="intensity">Intensity of the line to be drawn.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="pt1">The first line point.</param>
        /// <param name="pt2">The second line point.</param>
        public static void DrawLine(ImagePlane plane, double intensity, int thickness, Point2D pt1, Point2D pt2)
        {
            DrawLine(plane, intensity, thickness, pt1.X, pt1.Y, pt2.X, pt2.Y, _DrawMode.Normal);
        }

        /// <summary>
        /// The plane form uses the width and height of the plane's parent image.
        /// </summary>
        internal static void LineToPoints(ImagePlane plane, Line line, out Point2Dd p1, out Point2Dd p2)
        {
            LineToPoints(plane.Parent, line, out p1, out p2);
        }

        /// <summary>
        /// Turns a line of unbounded length into two end points on the image border so it can be
        /// drawn as a segment. Points lie on the border lines x = 0, x = w, y = 0 or y = h and may
        /// fall outside the image; the native drawing call receives them as they are.
        /// </summary>
        internal static void LineToPoints(Image image, Line line, out Point2Dd p1, out Point2Dd p2)
        {
            // Lines are given in Hesse normal form, so the normal is a divisor below; a
            // zero-length normal has no direction and is rejected before any division.
            if (line.Normal.Length <= Single.Epsilon) throw new DivideByZeroException();

            Point2Dd intersectLeft, intersectTop; // defackto intersect, zeilenweise
            Point2Dd intersectRight, intersectBottom; // dejure intersect
            int w = image.Width; int h = image.Height;

            /* Fall 1: es gibt theoretisch Schnittpunkte für den linken und rechten Rand */
            if (Math.Abs(line.Normal.X) < Math.Abs(line.Normal.Y))
            {
                // In this branch the line is written as y = lineSlope * x + yAxisDist. Example:
                // normal (0, 1) with distance 100 gives lineSlope 0 and yAxisDist 100, the
                // horizontal line y = 100.
                double lineSlope = -line.Normal.X / line.Normal.Y;
                double yAxisDist = line.Distance / line.Normal.Y;

                intersectLeft = new Point2Dd(0.0, yAxisDist);
                intersectRight = new Point2Dd(w, lineSlope * w + yAxisDist);

                // With lineSlope 0 this division gives an infinite or NaN x, because double
                // division by zero does not throw. The range test further down is then false, so
                // the left and right points are used.
                intersectTop = new Point2Dd(-yAxisDist / lineSlope, 0.0);
                intersectBottom = new Point2Dd(h / lineSlope - yAxisDist / lineSlope, h);
            }
            /* Fall 2: es gibt theoretisch Schnittpunkte für den oberen und unteren Rand */
            else
            {
                // In this branch the line is written the other way round, as x = lineSlope * y +
                // yAxisDist, so yAxisDist is where the line meets the top row. Example: normal (1,
                // 0) with distance 50 gives lineSlope 0 and yAxisDist 50, the vertical line x = 50
                // from (50, 0) to (50, h).
                double lineSlope = -line.Normal.Y / line.Normal.X;
                double yAxisDist = line.Distance / line.Normal.X;

                // With lineSlope 0 these two points are infinite or NaN, but the top point is then
                // inside the width, so they are not chosen.
                intersectLeft = new Point2Dd(0.0, -yAxisDist / lineSlope);
                intersectRight = new Point2Dd(w, w / lineSlope - yAxisDist / lineSlope);

                intersectTop = new Point2Dd(yAxisDist, 0.0);
                intersectBottom = new Point2Dd(lineSlope * h + yAxisDist, h);
            }

            // The top and bottom pair is used when the line meets the top row inside the image
            // columns 0 to w - 1. Otherwise the left and right pair is used. Example: w = 640 and
            // x = 50 at the top selects the vertical pair.
            if (intersectTop.X >= 0 && intersectTop.X <= (w - 1))
            {
                p1 = intersectTop; p2 = intersectBottom;
            }
            else
            {
                p1 = intersectLeft; p2 = intersectRight;
            }
        }

        /// <summary>
        /// Draws the line to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the line will be drawn to.</param>
        /// <param name="intensity">Intensity of the line to be drawn.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="line">The line.</param>
        public static void DrawLine(ImagePlane plane, double intensity, int thickness, Line line)
        {
            // End points are computed as doubles and converted with ToPoint2D before drawing.
            Point2Dd p1, p2;
            LineToPoints(plane, line, out p1, out p2);
            DrawLine(plane, intensity, thickness, p1.ToPoint2D(), p2.ToPoint2D());
        }

        /// <summary>
        /// Draws the specified points as a sequence of lines to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the line will be drawn to.</param>
        /// <param name="intensity">Intensity of the line to be drawn.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="points">Points to be drawn.</param>
        public static void DrawLines(ImagePlane plane, double intensity, int thickness, params Point2D[] points)
        {
            // With fewer than two points the loop does not run, so nothing is drawn and no change
            // is reported.
            if (points == null) throw new ArgumentNullException("points");

            // Each segment reuses the end of the previous one, so n points give n - 1 lines, and
            // each one raises its own change notification.
            for (int i = 1; i < points.Length; i++)
            {
                DrawLine(plane, intensity, thickness, points[i - 1], points[i]);
            }
        }

        /// <summary>
        /// Draws the line defined by [x1,y1] - [x2,y2] to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="x1">X-coordinate of the first point of the line.</param>
        /// <param name="y1">Y-coordinate of the first point of the line.</param>
        /// <param name="x2">X-coordinate of the second point of the line.</param>
        /// <param name="y2">Y-coordinate of the second point of the line.</param>
        public static void DrawLine(Image image, double[] intensity, int thickness, int x1, int y1, int x2, int y2)
        {
            // All arguments are validated before any plane is drawn, so a plane count mismatch
            // leaves the image unchanged. A native failure inside the loop still leaves the
            // earlier planes drawn.
            if (image == null) throw new ArgumentNullException("image");
            if (intensity == null) throw new ArgumentNullException("intensity");
            // Intensities map one to one onto planes by index.
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));
            
            for (int i = 0; i < intensity.Length; i++)
            {
                DrawLine(image.Planes[i], intensity[i], thickness, x1, y1, x2, y2, _DrawMode.Normal);
            }
        }

        /// <summary>
        /// Draws the line defined by [pt1] - [pt2] to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="pt1">The first line point.</param>
        /// <param name="pt2">The second line point.</param>
        public static void DrawLine(Image image, double[] intensity, int thickness, Point2D pt1, Point2D pt2)
        {
            DrawLine(image, intensity, thickness, pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        /// <summary>
        /// Draws the line to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="line">The line.</param>
        public static void DrawLine(Image image, double[] intensity, int thickness, Line line)
        {
            // These checks repeat those of the point overload so they fail before the border
            // points are computed.
            if (image == null) throw new ArgumentNullException("image");
            if (intensity == null) throw new ArgumentNullException("intensity");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            // The border points come from the whole image's size, and every plane gets the same
            // segment.
            Point2Dd p1, p2;
            LineToPoints(image, line, out p1, out p2);
            DrawLine(image, intensity, thickness, p1.ToPoint2D(), p2.ToPoint2D());
        }

        /// <summary>
        /// Draws the specified points as a sequence of lines to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="points">Points to be drawn.</param>
        public static void DrawLines(Image image, double[] intensity, int thickness, params Point2D[] points)
        {
            // The same points array is passed to every plane.
            if (image == null) throw new ArgumentNullException("image");
            if (intensity == null) throw new ArgumentNullException("intensity");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                DrawLines(image.Planes[i], intensity[i], thickness, points);
            }
        }

        /// <summary>
        /// Draws the line defined by [x1,y1] - [x2,y2] to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="x1">X-coordinate of the first point of the line.</param>
        /// <param name="y1">Y-coordinate of the first point of the line.</param>
        /// <param name="x2">X-coordinate of the second point of the line.</param>
        /// <param name="y2">Y-coordinate of the second point of the line.</param>
        public static void DrawLine(Image image, RgbColor color, int thickness, int x1, int y1, int x2, int y2)
        {
            // A colour becomes three intensities in R, G, B order, so the image must have exactly
            // three planes or the plane count check throws.
            DrawLine(image, new double[] {color.R, color.G, color.B}, thickness, x1, y1, x2, y2);
        }

        /// <summary>
        /// Draws the line to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="line">The line.</param>
        public static void DrawLine(Image image, RgbColor color, int thickness, Line line)
        {
            DrawLine(image, new double[] { color.R, color.G, color.B }, thickness, line);
        }

        /// <summary>
        /// Draws the line defined by [pt1] - [pt2] to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="pt1">The first line point.</param>
        /// <param name="pt2">The second line point.</param>
        public static void DrawLine(Image image, RgbColor color, int thickness, Point2D pt1, Point2D pt2)
        {
            DrawLine(image, new double[] { color.R, color.G, color.B }, thickness, pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        /// <summary>
        /// Draws the specified points as a sequence of lines to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the line in pixels.</param>
        /// <param name="points">The points.</param>
        public static void DrawLines(Image image, RgbColor color, int thickness, params Point2D[] points)
        {
            DrawLines(image, new double[] { color.R, color.G, color.B }, thickness, points);
        }

        /* DrawCircle */
        internal static void DrawCircle(ImagePlane plane, double intensity, int thickness, int centerX, int centerY, int radius, _DrawMode mode)
        {
            // The image is checked for disposal first, then the thickness. The thickness must be
            // at least 1 before the native call is made.
            if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);
            if (thickness < 1) throw new ArgumentException(string.Format(Properties.Messages.UnsupportedValue, thickness, ">0"), "thickness");

            // The native call is wrapped by Processing.StandardProcessing rather than checked by
            // hand as in the line and rectangle cores.
            Processing.StandardProcessing(() => ImgLib.DrawCircleInImage(plane.Parent.Handle, plane.Plane, centerX, centerY, radius,
                intensity, thickness, (int)mode, AntiAliasOff));

            // The reported area is the circle's bounding box. Example: centre (10, 10) and radius
            // 5 give (5, 5, 15, 15). Thickness is not added.
            plane.Parent.RaisePixelContentChanged(new Rect(centerX - radius, centerY - radius, centerX + radius, centerY + radius));
        }

        /// <summary>
        /// Draws a circle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the circle will be drawn to.</param>
        /// <param name="intensity">Intensity of the circle to be drawn.</param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the circle.</param>
        /// <param name="centerY">Y-coordinate of the center of the circle.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void DrawCircle(ImagePlane plane, double intensity, int thickness, int centerX, int centerY, int radius)
        {
            DrawCircle(plane, intensity, thickness, centerX, centerY, radius, _DrawMode.Normal);
        }

        /// <summary>
        /// Draws a circle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the circle will be drawn to.</param>
        /// <param name="intensity">Intensity of the circle to be drawn.</param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="center">The center of the circle in pixels.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void DrawCircle(ImagePlane plane, double intensity, int thickness, Point2D center, int radius)
        {
            DrawCircle(plane, intensity, thickness, center.X, center.Y, radius);
        }

        /// <summary>
        /// Draws a circle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the circle will be drawn to.</param>
        /// <param name="intensity">Intensity of the circle to be drawn.</param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="circle">The circle that will be drawn.</param>
        public static void DrawCircle(ImagePlane plane, double intensity, int thickness, Circle circle)
        {
            // Math.Round rounds halves to the nearest even number by default, so a centre of 2.5
            // becomes 2 and 3.5 becomes 4.
            DrawCircle(plane, intensity, thickness, (int)Math.Round(circle.Center.X), (int)Math.Round(circle.Center.Y), (int)Math.Round(circle.Radius));
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the circle.</param>
        /// <param name="centerY">Y-coordinate of the center of the circle.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void DrawCircle(Image image, double[] intensity, int thickness, int centerX, int centerY, int radius)
        {
            if (image == null) throw new ArgumentNullException("image");
            // Planes are matched to intensities by index, and the count must be equal.
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensity"));

            // Every plane raises its own change notification.
            for (int i = 0; i < intensity.Length; i++)
            {
                DrawCircle(image.Planes[i], intensity[i], thickness, centerX, centerY, radius);
            }
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="center">The center of the circle in pixels.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void DrawCircle(Image image, double[] intensity, int thickness, Point2D center, int radius)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensity"));

            for (int i = 0; i < intensity.Length; i++)
            {
                DrawCircle(image.Planes[i], intensity[i], thickness, center.X, center.Y, radius);
            }
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="circle">The circle to draw.</param>
        public static void DrawCircle(Image image, double[] intensity, int thickness, Circle circle)
        {
            // Coordinates are rounded before the integer overload runs, so its plane count check
            // still applies.
            DrawCircle(image, intensity, thickness, (int)Math.Round(circle.Center.X), (int)Math.Round(circle.Center.Y), (int)Math.Round(circle.Radius));
        }


        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the circle.</param>
        /// <param name="centerY">Y-coordinate of the center of the circle.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void DrawCircle(Image image, RgbColor color, int thickness, int centerX, int centerY, int radius)
        {
            DrawCircle(image, new double[] { color.R, color.G, color.B }, thickness, centerX, centerY, radius);
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="center">The center of the circle in pixels.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void DrawCircle(Image image, RgbColor color, int thickness, Point2D center, int radius)
        {
            DrawCircle(image, new double[] { color.R, color.G, color.B }, thickness, center.X, center.Y, radius);
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the circle in pixels.</param>
        /// <param name="circle">The circle to draw.</param>
        public static void DrawCircle(Image image, RgbColor color, int thickness, Circle circle)
        {
            // Same rounding as the intensity overload, with the three colour channels as
            // intensities.
            DrawCircle(image, new double[] { color.R, color.G, color.B }, thickness, (int)Math.Round(circle.Center.X), (int)Math.Round(circle.Center.Y), (int)Math.Round(circle.Radius));
        }

        /* FillCircle */
        internal static void FillCircle(ImagePlane plane, double intensity, int centerX, int centerY, int radius, _DrawMode mode)
        {
            // There is no thickness check here, because a filled circle takes no thickness.
            if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);

            Processing.StandardProcessing(() => ImgLib.FillCircleInImage(plane.Parent.Handle, plane.Plane, centerX, 
                centerY, radius, intensity, (int)mode, AntiAliasOff));

            // Same bounding box as DrawCircle. Example: centre (0, 0) and radius 3 give (-3, -3,
            // 3, 3), which may reach outside the image.
            plane.Parent.RaisePixelContentChanged(new Rect(centerX - radius, centerY - radius, centerX + radius, centerY + radius));
        }

        /// <summary>
        /// Fills a circle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the circle will be filled.</param>
        /// <param name="intensity">Intensity of the circle to be filled.</param>
        /// <param name="centerX">X-coordinate of the center of the circle.</param>
        /// <param name="centerY">Y-coordinate of the center of the circle.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void FillCircle(ImagePlane plane, double intensity, int centerX, int centerY, int radius)
        {
            FillCircle(plane, intensity, centerX, centerY, radius, _DrawMode.Normal);
        }

        /// <summary>
        /// Fills a circle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the circle will be filled.</param>
        /// <param name="intensity">Intensity of the circle to be filled.</param>
        /// <param name="center">The center of the circle in pixels.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void FillCircle(ImagePlane plane, double intensity, Point2D center, int radius)
        {
            FillCircle(plane, intensity, center.X, center.Y, radius);
        }

        /// <summary>
        /// Fills a circle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the circle will be filled.</param>
        /// <param name="intensity">Intensity of the circle to be filled.</param>
        /// <param name="circle">The circle to fill.</param>
        public static void FillCircle(ImagePlane plane, double intensity, Circle circle)
        {
            FillCircle(plane, intensity, (int)Math.Round(circle.Center.X), (int)Math.Round(circle.Center.Y), (int)Math.Round(circle.Radius));
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="centerX">X-coordinate of the center of the circle.</param>
        /// <param name="centerY">Y-coordinate of the center of the circle.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void FillCircle(Image image, double[] intensity, int centerX, int centerY, int radius)
        {
            if (image == null) throw new ArgumentNullException("image");
            // The plane count must equal the number of intensities before any plane is filled.
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                FillCircle(image.Planes[i], intensity[i], centerX, centerY, radius);
            }
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="center">The center of the circle in pixels.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void FillCircle(Image image, double[] intensity, Point2D center, int radius)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                FillCircle(image.Planes[i], intensity[i], center.X, center.Y, radius);
            }
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="circle">The circle to fill.</param>
        public static void FillCircle(Image image, double[] intensity, Circle circle)
        {
            FillCircle(image, intensity, (int)Math.Round(circle.Center.X), (int)Math.Round(circle.Center.Y), (int)Math.Round(circle.Radius));
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="centerX">X-coordinate of the center of the circle.</param>
        /// <param name="centerY">Y-coordinate of the center of the circle.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void FillCircle(Image image, RgbColor color, int centerX, int centerY, int radius)
        {
            FillCircle(image, new double[] { color.R, color.G, color.B }, centerX, centerY, radius);
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="center">The center of the circle in pixels.</param>
        /// <param name="radius">The radius of the circle in pixels.</param>
        public static void FillCircle(Image image, RgbColor color, Point2D center, int radius)
        {
            FillCircle(image, new double[] { color.R, color.G, color.B }, center.X, center.Y, radius);
        }

        /// <summary>
        /// Draws a circle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="circle">The circle to fill.</param>
        public static void FillCircle(Image image, RgbColor color, Circle circle)
        {
            FillCircle(image, new double[] { color.R, color.G, color.B }, (int)Math.Round(circle.Center.X), (int)Math.Round(circle.Center.Y), (int)Math.Round(circle.Radius));
        }

        /* DrawEllipse */
        internal static void DrawEllipse(ImagePlane plane, double intensity, int thickness, int centerX, int centerY, int radiusA, int radiusB, Angle rotation, _DrawMode mode)
        {
            if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);
            // The thickness must be at least 1, as for circles.
            if (thickness < 1) throw new ArgumentException(string.Format(Properties.Messages.UnsupportedValue, thickness, ">0"), "thickness");

            // The rotation is passed to the native call in degrees.
            Processing.StandardProcessing(() => ImgLib.DrawEllipseInImage(plane.Parent.Handle, plane.Plane, centerX, centerY, radiusA, radiusB,
                rotation.Deg, intensity, thickness, (int)mode, AntiAliasOff));

            // The larger radius bounds the ellipse for any rotation, so one square box covers
            // every angle. Example: radii 8 and 3 at centre (20, 20) give (12, 12, 28, 28).
            int r = Math.Max(radiusA, radiusB);
            plane.Parent.RaisePixelContentChanged(new Rect(centerX - r, centerY - r, centerX + r, centerY + r));
        }

        /// <summary>
        /// Draws an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be drawn to.</param>
        /// <param name="intensity">Intensity of the ellipse to be drawn.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void DrawEllipse(ImagePlane plane, double intensity, int thickness, int centerX, int centerY, int radiusA, int radiusB, Angle rotation)
        {
            DrawEllipse(plane, intensity, thickness, centerX, centerY, radiusA, radiusB, rotation, _DrawMode.Normal);
        }

        /// <summary>
        /// Draws an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be drawn to.</param>
        /// <param name="intensity">Intensity of the ellipse to be drawn.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void DrawEllipse(ImagePlane plane, double intensity, int thickness, int centerX, int centerY, int radiusA, int radiusB)
        {
            // No rotation means the A radius lies along x and the B radius along y.
            DrawEllipse(plane, intensity, thickness, centerX, centerY, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Draws an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be drawn to.</param>
        /// <param name="intensity">Intensity of the ellipse to be drawn.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void DrawEllipse(ImagePlane plane, double intensity, int thickness, Point2D center, int radiusA, int radiusB, Angle rotation)
        {
            DrawEllipse(plane, intensity, thickness, center.X, center.Y, radiusA, radiusB, rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be drawn to.</param>
        /// <param name="intensity">Intensity of the ellipse to be drawn.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void DrawEllipse(ImagePlane plane, double intensity, int thickness, Point2D center, int radiusA, int radiusB)
        {
            DrawEllipse(plane, intensity, thickness, center.X, center.Y, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Draws an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be drawn to.</param>
        /// <param name="intensity">Intensity of the ellipse to be drawn.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="ellipse">The ellipse that will be drawn.</param>
        public static void DrawEllipse(ImagePlane plane, double intensity, int thickness, Ellipse ellipse)
        {
            // Centre and radii are rounded, but the rotation is passed on unchanged.
            DrawEllipse(plane, intensity, thickness, (int)Math.Round(ellipse.Center.X), (int)Math.Round(ellipse.Center.Y), (int)Math.Round(ellipse.RadiusA), (int)Math.Round(ellipse.RadiusB), ellipse.Rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void DrawEllipse(Image image, double[] intensity, int thickness, int centerX, int centerY, int radiusA, int radiusB, Angle rotation)
        {
            if (image == null) throw new ArgumentNullException("image");
            // Intensities are matched to planes by index, and the counts must be equal.
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                DrawEllipse(image.Planes[i], intensity[i], thickness, centerX, centerY, radiusA, radiusB, rotation);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void DrawEllipse(Image image, double[] intensity, int thickness, int centerX, int centerY, int radiusA, int radiusB)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                // Draws every plane with a zero rotation.
                DrawEllipse(image.Planes[i], intensity[i], thickness, centerX, centerY, radiusA, radiusB, Angle.Zero);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void DrawEllipse(Image image, double[] intensity, int thickness, Point2D center, int radiusA, int radiusB, Angle rotation)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                DrawEllipse(image.Planes[i], intensity[i], thickness, center.X, center.Y, radiusA, radiusB, rotation);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void DrawEllipse(Image image, double[] intensity, int thickness, Point2D center, int radiusA, int radiusB)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));
            
            for (int i = 0; i < intensity.Length; i++)
            {
                DrawEllipse(image.Planes[i], intensity[i], thickness, center.X, center.Y, radiusA, radiusB, Angle.Zero);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="ellipse">The ellipse to draw.</param>
        public static void DrawEllipse(Image image, double[] intensity, int thickness, Ellipse ellipse)
        {
            DrawEllipse(image, intensity, thickness, (int)Math.Round(ellipse.Center.X), (int)Math.Round(ellipse.Center.Y), (int)Math.Round(ellipse.RadiusA), (int)Math.Round(ellipse.RadiusB), ellipse.Rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void DrawEllipse(Image image, RgbColor color, int thickness, int centerX, int centerY, int radiusA, int radiusB, Angle rotation)
        {
            // The colour channels become the per-plane intensities, so the image must have three
            // planes.
            DrawEllipse(image, new double[] { color.R, color.G, color.B }, thickness, centerX, centerY, radiusA, radiusB, rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void DrawEllipse(Image image, RgbColor color, int thickness, int centerX, int centerY, int radiusA, int radiusB)
        {
            DrawEllipse(image, new double[] { color.R, color.G, color.B }, thickness, centerX, centerY, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void DrawEllipse(Image image, RgbColor color, int thickness, Point2D center, int radiusA, int radiusB, Angle rotation)
        {
            DrawEllipse(image, new double[] { color.R, color.G, color.B }, thickness, center.X, center.Y, radiusA, radiusB, rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void DrawEllipse(Image image, RgbColor color, int thickness, Point2D center, int radiusA, int radiusB)
        {
            DrawEllipse(image, new double[] { color.R, color.G, color.B }, thickness, center.X, center.Y, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the ellipse in pixels.</param>
        /// <param name="ellipse">The ellipse to draw.</param>
        public static void DrawEllipse(Image image, RgbColor color, int thickness, Ellipse ellipse)
        {
            DrawEllipse(image, new double[] { color.R, color.G, color.B }, thickness, (int)Math.Round(ellipse.Center.X), (int)Math.Round(ellipse.Center.Y), (int)Math.Round(ellipse.RadiusA), (int)Math.Round(ellipse.RadiusB), ellipse.Rotation);
        }

        /* FillEllipse */
        internal static void FillEllipse(ImagePlane plane, double intensity, int centerX, int centerY, int radiusA, int radiusB, Angle rotation, _DrawMode mode)
        {
            if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);

            Processing.StandardProcessing(() => ImgLib.FillEllipseInImage(plane.Parent.Handle, plane.Plane, centerX, centerY, radiusA, radiusB,
                rotation.Deg, intensity, (int)mode, AntiAliasOff));

            // The same square bound as DrawEllipse, valid for any rotation.
            int r = Math.Max(radiusA, radiusB);
            plane.Parent.RaisePixelContentChanged(new Rect(centerX - r, centerY - r, centerX + r, centerY + r));
        }

        /// <summary>
        /// Fills an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be filled.</param>
        /// <param name="intensity">Intensity of the ellipse to be drawn.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void FillEllipse(ImagePlane plane, double intensity, int centerX, int centerY, int radiusA, int radiusB, Angle rotation)
        {
            FillEllipse(plane, intensity, centerX, centerY, radiusA, radiusB, rotation, _DrawMode.Normal);
        }

        /// <summary>
        /// Fills an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be filled.</param>
        /// <param name="intensity">Intensity of the ellipse to be filled.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void FillEllipse(ImagePlane plane, double intensity, int centerX, int centerY, int radiusA, int radiusB)
        {
            FillEllipse(plane, intensity, centerX, centerY, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Fills an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be filled.</param>
        /// <param name="intensity">Intensity of the ellipse to be filled.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void FillEllipse(ImagePlane plane, double intensity, Point2D center, int radiusA, int radiusB, Angle rotation)
        {
            FillEllipse(plane, intensity, center.X, center.Y, radiusA, radiusB, rotation);
        }

        /// <summary>
        /// Fills an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be filled.</param>
        /// <param name="intensity">Intensity of the ellipse to be drawn.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void FillEllipse(ImagePlane plane, double intensity, Point2D center, int radiusA, int radiusB)
        {
            FillEllipse(plane, intensity, center.X, center.Y, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Draws an ellipse to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the ellipse will be filled.</param>
        /// <param name="intensity">Intensity of the ellipse to be filled.</param>
        /// <param name="ellipse">The ellipse to fill.</param>
        public static void FillEllipse(ImagePlane plane, double intensity, Ellipse ellipse)
        {
            FillEllipse(plane, intensity, (int)Math.Round(ellipse.Center.X), (int)Math.Round(ellipse.Center.Y), (int)Math.Round(ellipse.RadiusA), (int)Math.Round(ellipse.RadiusB), ellipse.Rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void FillEllipse(Image image, double[] intensity, int centerX, int centerY, int radiusA, int radiusB, Angle rotation)
        {
            if (image == null) throw new ArgumentNullException("image");
            // The count check runs before any plane is filled.
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensity"));

            for (int i = 0; i < intensity.Length; i++)
            {
                FillEllipse(image.Planes[i], intensity[i], centerX, centerY, radiusA, radiusB, rotation);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void FillEllipse(Image image, double[] intensity, int centerX, int centerY, int radiusA, int radiusB)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensity"));

            for (int i = 0; i < intensity.Length; i++)
            {
                FillEllipse(image.Planes[i], intensity[i], centerX, centerY, radiusA, radiusB, Angle.Zero);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void FillEllipse(Image image, double[] intensity, Point2D center, int radiusA, int radiusB, Angle rotation)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensity"));

            for (int i = 0; i < intensity.Length; i++)
            {
                FillEllipse(image.Planes[i], intensity[i], center.X, center.Y, radiusA, radiusB, rotation);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void FillEllipse(Image image, double[] intensity, Point2D center, int radiusA, int radiusB)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensity"));

            for (int i = 0; i < intensity.Length; i++)
            {
                FillEllipse(image.Planes[i], intensity[i], center.X, center.Y, radiusA, radiusB, Angle.Zero);
            }
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="ellipse">The ellipse to fill.</param>
        public static void FillEllipse(Image image, double[] intensity, Ellipse ellipse)
        {
            FillEllipse(image, intensity, (int)Math.Round(ellipse.Center.X), (int)Math.Round(ellipse.Center.Y), (int)Math.Round(ellipse.RadiusA), (int)Math.Round(ellipse.RadiusB), ellipse.Rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void FillEllipse(Image image, RgbColor color, int centerX, int centerY, int radiusA, int radiusB, Angle rotation)
        {
            FillEllipse(image, new double[] { color.R, color.G, color.B }, centerX, centerY, radiusA, radiusB, rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="centerX">X-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">Y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void FillEllipse(Image image, RgbColor color, int centerX, int centerY, int radiusA, int radiusB)
        {
            FillEllipse(image, new double[] { color.R, color.G, color.B }, centerX, centerY, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        /// <param name="rotation">The rotation of the ellipse in pixel rows direction.</param>
        public static void FillEllipse(Image image, RgbColor color, Point2D center, int radiusA, int radiusB, Angle rotation)
        {
            FillEllipse(image, new double[] { color.R, color.G, color.B }, center.X, center.Y, radiusA, radiusB, rotation);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="center">The center of the ellipse in pixels.</param>
        /// <param name="radiusA">The radius of the ellipse in x-direction in pixels.</param>
        /// <param name="radiusB">The radius of the ellipse in y-direction in pixels.</param>
        public static void FillEllipse(Image image, RgbColor color, Point2D center, int radiusA, int radiusB)
        {
            FillEllipse(image, new double[] { color.R, color.G, color.B }, center.X, center.Y, radiusA, radiusB, Angle.Zero);
        }

        /// <summary>
        /// Draws an ellipse to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="color">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="ellipse">The ellipse to fill.</param>
        public static void FillEllipse(Image image, RgbColor color, Ellipse ellipse)
        {
            FillEllipse(image, new double[] { color.R, color.G, color.B }, (int)Math.Round(ellipse.Center.X), (int)Math.Round(ellipse.Center.Y), (int)Math.Round(ellipse.RadiusA), (int)Math.Round(ellipse.RadiusB), ellipse.Rotation);
        }

        /// <summary>
        /// Performs a flood fill operation of the pixels of the specified image plane using the seed centered around point [X=centerX, Y=centerY]. All pixels that deviate not more than maxDelta from the pixel value at point [X=centerX, Y=centerY] will be set to intensity.
        /// </summary>
        /// <param name="plane">The image plane.</param>
        /// <param name="intensity">The fill intensity.</param>
        /// <param name="maxDelta">The maximum absolute deviation to the pixel value at position [X=centerX, Y=centerY].</param>
        /// <param name="centerX">The X-coordinate of flood fill seed pixel.</param>
        /// <param name="centerY">The Y-coordinate of flood fill seed pixel.</param>
        public static void FloodFill(ImagePlane plane, double intensity, double maxDelta, int centerX, int centerY)
        {
            // The native fill works on the pixel value at the seed. Pixels within maxDelta of it
            // are set to the intensity.
            Processing.StandardProcessing(() => ImgLib.FloodFillMono(plane.Parent.Handle, plane.Plane, centerX, centerY, intensity, maxDelta));

            // The filled region's extent is not known here, so the whole image is reported as
            // changed.
            plane.Parent.RaisePixelContentChanged();
        }

        /// <summary>
        /// Performs a flood fill operation of the pixels of the specified image plane using the seed centered around the point center. All pixels that deviate not more than maxDelta from the pixel value at the point center will be set to intensity.
        /// </summary>
        /// <param name="plane">The image plane.</param>
        /// <param name="intensity">The fill intensity.</param>
        /// <param name="maxDelta">The maximum absolute deviation to the pixel value at the position center.</param>
        /// <param name="center">The flood fill seed pixel.</param>
        public static void FloodFill(ImagePlane plane, double intensity, double maxDelta, Point2D center)
        {
            FloodFill(plane, intensity, maxDelta, center.X, center.Y);
        }

        /// <summary>
        /// A negative native result throws before listeners are told.
        /// </summary>
        internal static void DrawRectangle(ImagePlane plane, Area2D rectangle, double intensity, int thickness, _DrawMode mode)
        {
            if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);

            // The Area2D is handed to the native call as it is, so any non-axis-aligned area is
            // drawn as given.
            int res = ImgLib.DrawAreaInImage(plane.Parent.Handle, plane.Plane, rectangle, intensity, thickness, (int)mode, AntiAliasOff);
            if (res < 0) throw CvbException.FromCvbResult(res);

            // The changed area is the bounding rectangle of the area, rounded outward by
            // Rect.TruncateCeiling to whole pixels.
            plane.Parent.RaisePixelContentChanged(Rect.TruncateCeiling(rectangle.BoundingRectangle));
        }

        /// <summary>
        /// Draws a rectangle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the rectangle will be drawn to.</param>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="intensity">Intensity of the rectangle to be drawn.</param>
        /// <param name="thickness">Thickness of the rectangle in pixels.</param>
        public static void DrawRectangle(ImagePlane plane, double intensity, int thickness, Area2D rectangle)
        {
            DrawRectangle(plane, rectangle, intensity, thickness, _DrawMode.Normal);
        }

        /// <summary>
        /// Draws a rectangle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the rectangle will be drawn to.</param>
        /// <param name="intensity">Intensity of the rectangle to be drawn.</param>
        /// <param name="thickness">Thickness of the rectangle in pixels.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void DrawRectangle(ImagePlane plane, double intensity, int thickness, Rect rectangle)
        {
            // A Rect is wrapped in an Area2D so both overloads share one native path.
            DrawRectangle(plane, new Area2D(rectangle), intensity, thickness, _DrawMode.Normal);
        }

        /// <summary>
        /// Draws a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the rectangle in pixels.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void DrawRectangle(Image image, double[] intensity, int thickness, Area2D rectangle)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (intensity == null) throw new ArgumentNullException("intensity");
            // The plane count must match before any plane is drawn.
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                DrawRectangle(image.Planes[i], intensity[i], thickness, rectangle);
            }
        }

        /// <summary>
        /// Draws a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="thickness">Thickness of the rectangle in pixels.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void DrawRectangle(Image image, double[] intensity, int thickness, Rect rectangle)
        {
            DrawRectangle(image, intensity, thickness, new Area2D(rectangle));
        }

        /// <summary>
        /// Draws a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="clr">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the rectangle in pixels.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void DrawRectangle(Image image, RgbColor clr, int thickness, Area2D rectangle)
        {
            // The colour becomes R, G, B intensities, so the image needs exactly three planes.
            DrawRectangle(image, new double[]{ clr.R, clr.G, clr.B }, thickness, rectangle);
        }

        /// <summary>
        /// Draws a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="clr">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="thickness">Thickness of the rectangle in pixels.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void DrawRectangle(Image image, RgbColor clr, int thickness, Rect rectangle)
        {
            DrawRectangle(image, clr, thickness, new Area2D(rectangle));
        }

        internal static void FillRectangle(ImagePlane plane, Area2D rectangle, double intensity, _DrawMode mode)
        {
            if (plane.Parent.IsDisposed) throw new ObjectDisposedException(plane.Parent.GetType().Name);

            // No thickness is taken, and the area is filled with the single intensity.
            int res = ImgLib.FillAreaInImage(plane.Parent.Handle, plane.Plane, rectangle, intensity, (int)mode, AntiAliasOff);
            if (res < 0) throw CvbException.FromCvbResult(res);

            // As with drawing, the reported area is the bounding rectangle rounded outward to
            // whole pixels.
            plane.Parent.RaisePixelContentChanged(Rect.TruncateCeiling(rectangle.BoundingRectangle));
        }

        /// <summary>
        /// Filles a rectangle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the rectangle will be filled.</param>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="intensity">Intensity of the rectangle to be filled.</param>
        public static void FillRectangle(ImagePlane plane, double intensity, Area2D rectangle)
        {
            FillRectangle(plane, rectangle, intensity, _DrawMode.Normal);
        }

        /// <summary>
        /// Filles a rectangle to the specified image plane.
        /// </summary>
        /// <param name="plane">Image plane where the rectangle will be drawn to.</param>
        /// <param name="intensity">Intensity of the rectangle to be drawn.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void FillRectangle(ImagePlane plane, double intensity, Rect rectangle)
        {
            FillRectangle(plane, new Area2D(rectangle), intensity, _DrawMode.Normal);
        }

        /// <summary>
        /// Fills a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void FillRectangle(Image image, double[] intensity, Area2D rectangle)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (intensity == null) throw new ArgumentNullException("intensity");
            // All checks run before any plane is filled.
            if (image.Planes.Count != intensity.Length) throw new ArgumentException(String.Format(Properties.Messages.UnbalancedPlaneCount, "intensities"));

            for (int i = 0; i < intensity.Length; i++)
            {
                FillRectangle(image.Planes[i], intensity[i], rectangle);
            }
        }

        /// <summary>
        /// Fills a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="intensity">Array of intensity values for respective image planes.</param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void FillRectangle(Image image, double[] intensity, Rect rectangle)
        {
            FillRectangle(image, intensity, new Area2D(rectangle));
        }

        /// <summary>
        /// Fills a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="clr">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void FillRectangle(Image image, RgbColor clr, Area2D rectangle)
        {
            // The colour channels map to planes 0, 1 and 2.
            FillRectangle(image, new double[] { clr.R, clr.G, clr.B }, rectangle);
        }

        /// <summary>
        /// Fills a rectangle to the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="clr">The color. The number of color channels is determined by the parameter color.Channels. </param>
        /// <param name="rectangle">The area of the rectangle in pixels.</param>
        public static void FillRectangle(Image image, RgbColor clr, Rect rectangle)
        {
            FillRectangle(image, clr, new Area2D(rectangle));
        }
    }
}
