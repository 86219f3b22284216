namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Metadata of an AQS-12 calibration piece.
    /// </summary>
    public class AQS12Piece
    {
        /// <summary>
        /// The 12 reference points of the piece.
        /// </summary>
        public Point3Dd[] ReferencePoints { get; set; } = new Point3Dd[12];

        /// <summary>
        /// Distance between the top and the base plane of the piece.
        /// </summary>
        public double TopBasePlaneDistance { get; set; }
    }
}
