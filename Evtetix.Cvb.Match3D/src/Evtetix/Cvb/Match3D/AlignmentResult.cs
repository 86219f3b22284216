/*
 * Carries the values that IcpMatch collects from one native matching call.
 */
namespace Evtetix.Cvb.Match3D
{
    public class AlignmentResult
    {
        internal AlignmentResult(AffineMatrix3D transformation, double finalRmsDistance, 
            int numIterations, bool unreliable)
        {
            Transformation = transformation;
            RootMeanSquareDistance = finalRmsDistance;
            NumIterations = numIterations;
            // True when the native matcher returned a code greater than zero, as set inside
            // IcpMatch's callback.
            IsUnreliable = unreliable;
        }
        public AffineMatrix3D Transformation { get; private set; }
        public double RootMeanSquareDistance { get; private set; }
        public int NumIterations { get; private set; }
        public bool IsUnreliable { get; private set; }
    }
}
