namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// A structure which represents the result of a single search.
    /// A search result object contains at least a quality but may also contain positional
    /// and transformational information, depending on the respective search.
    /// </summary>
    public struct SearchResult : IQualified, IPosition, IScaled, IRotated
    {
        internal SearchResultInternal _res;

        /// <summary>
        /// Copies the raw result, then asks the native library for position, scale, angle and
        /// matrix. The angle arrives in radians. The predictor is only used here and is not kept.
        /// </summary>
        internal SearchResult(SearchResultInternal res, SearchPredictor clf)
            : this()
        {
            _res = res;
            Quality = res._quality;
            double x, y;
            PolimagoLib.PMGetXY(clf.Handle, res, out x, out y);
            X = x;
            Y = y;
            double scale, angle;
            PolimagoLib.PMGetScaleAngle(clf.Handle, res, out scale, out angle);
            Rotation = Angle.FromRadians(angle);
            Scale = scale;
            Matrix2D mat;
            PolimagoLib.PMGetMatrix(clf.Handle, res, out mat);
            Matrix = mat;
        }

        /// <summary>
        /// Returns the quality of the search.
        /// </summary>
        public double Quality { get; private set; }

        /// <summary>
        /// Returns the confidence of the result which is the same as Quality.
        /// </summary>
        public double Confidence { get { return Quality; } }

        /// <summary>
        /// Returns the X coordinate of the search result.
        /// The X coordinate will hold a value of -1,0 if the search did not return a finding.
        /// </summary>
        public double X { get; private set; }

        /// <summary>
        /// Returns the Y coordinate of the search result.
        /// The Y coordinate will hold a value of -1,0 if the search did not return a finding.
        /// </summary>
        public double Y { get; private set; }

        /// <summary>
        /// The scale of the found pattern. For point-based searches this value is always 1. For transformation based (e.g. search update) searches, this value may be different 1.
        /// </summary>
        public double Scale { get; private set; }

        /// <summary>
        /// The found rotation.
        /// </summary>
        public Angle Rotation { get; private set; }

        /// <summary>
        /// The affine transformation matrix corresponding to the rotation/scaling/translation.
        /// </summary>
        public Matrix2D Matrix { get; private set; }

        /// <summary>
        /// No search result.
        /// </summary>
        public readonly static SearchResult None = new SearchResult() { Quality = 0.0, X = -1.0, Y = -1.0, Scale = 0.0 };

        /// <summary>
        /// Overrides equality check.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SearchResult))
                return false;

            // Delegates to ==, which compares only the public values. The raw _res is never
            // compared.
            return (this == (SearchResult)obj);
        }
        /// <summary>
        /// Overrides hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Confidence always equals Quality, so it adds nothing to the hash. Every field that
            // == compares is combined here, so equal results get equal hash codes.
            return Quality.GetHashCode() | Confidence.GetHashCode() | X.GetHashCode() | Y.GetHashCode() | Scale.GetHashCode() | Rotation.GetHashCode() | Matrix.GetHashCode();
        }
        /// <summary>
        /// Equality check.
        /// </summary>
        public static bool operator ==(SearchResult lhs, SearchResult rhs)
        {
            // All comparisons are exact, so values that differ only by rounding compare unequal.
            return
                lhs.Quality == rhs.Quality &&
                lhs.X == rhs.X &&
                lhs.Y == rhs.Y &&
                lhs.Matrix == rhs.Matrix &&
                lhs.Rotation == rhs.Rotation &&
                lhs.Scale == rhs.Scale;
        }
        /// <summary>
        /// Inequality check.
        /// </summary>
        public static bool operator !=(SearchResult lhs, SearchResult rhs)
        {
            return !(lhs == rhs);
        }
    }
}
