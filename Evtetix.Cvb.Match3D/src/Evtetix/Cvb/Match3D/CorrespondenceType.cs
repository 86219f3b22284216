/*
 * ICP variant copied unchanged into MatchParameters for the native matcher.
 */
#pragma warning disable 1591

namespace Evtetix.Cvb.Match3D
{
    public enum CorrespondenceType
    {
        ClassicICP = 0,
        ConsensusICP = 2
    }
}
