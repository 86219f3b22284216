namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Perspective transformation given by four source points (x0, y0) to (x3, y3), mapped to the
    /// corners of the target image.
    /// </summary>
    /// <remarks>
    /// The nine coefficients are the 3 x 3 homography in row-major order, calculated against the
    /// unit square so that they are independent of the target size.
    /// </remarks>
    public struct PerspectiveTransformation
    {
        public PerspectiveTransformation(double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            int result = FoundationLib.CalcPerspectiveTransformationEx(0.0, 0.0, 1.0, 1.0, x0, y0, x1, y1, x2, y2, x3, y3,
                out double c00, out double c01, out double c02, out double c10, out double c11, out double c12, out double c20, out double c21, out double c22);
            if (result < 0)
                throw CvbException.FromCvbResult(result);
            C00 = c00; C01 = c01; C02 = c02;
            C10 = c10; C11 = c11; C12 = c12;
            C20 = c20; C21 = c21; C22 = c22;
        }

        public double C00 { get; }
        public double C01 { get; }
        public double C02 { get; }
        public double C10 { get; }
        public double C11 { get; }
        public double C12 { get; }
        public double C20 { get; }
        public double C21 { get; }
        public double C22 { get; }
    }
}
