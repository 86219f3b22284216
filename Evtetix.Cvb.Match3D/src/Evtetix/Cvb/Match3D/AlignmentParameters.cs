/*
 * Holds the settings that Align.IcpMatch reads. The two point limits go to the native call as
 * separate arguments, while the other seven values are copied into the packed MatchParameters
 * struct.
 */
#pragma warning disable 1591

namespace Evtetix.Cvb.Match3D
{
    public class AlignmentParameters
    {
        public AlignmentParameters()
        {
            // Zero means all original points are used; IcpMatch throws for either limit set to 1,
            // 2 or 3.
            MaxModelPoints = 0;
            MaxScenePoints = 0;
            MaxIterations = 20;
            Tolerance = 1.0e-9;
            MinImprovement = 1.0e-5;
            CorrespondenceThreshold = 0.8;
            ConvergenceRadius = 0.0001;
            Prealign = false;
            CorrespondenceMethod = CorrespondenceType.ConsensusICP;
        }
        public long MaxModelPoints { get; set; }
        public long MaxScenePoints { get; set; }
        public int MaxIterations { get; set; }
        public double Tolerance { get; set; }
        public double MinImprovement { get; set; }
        public double CorrespondenceThreshold { get; set; }
        public double ConvergenceRadius { get; set; }
        public bool Prealign { get; set; }
        public CorrespondenceType CorrespondenceMethod { get; set; }
    }
}
