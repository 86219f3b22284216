/*
 * Two extraction modes: TopLeftCorner as 0 and OriginPosition as 1.
 */
using System.Diagnostics.CodeAnalysis;

namespace Evtetix.Cvb.SampleDatabase
{
    public enum SampleExtractionMode : int
    {
        TopLeftCorner = 0,
        OriginPosition
    }
}
