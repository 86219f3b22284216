/*
 * Declares the option enums and two small structs used by the Foundation image operations. Axis
 * and BlobBorderFilter are bit-flag sets, and the structs hold edge-search results. Enum members
 * with no explicit value are numbered from 0 in declaration order, so reordering them changes the
 * numbers they stand for. Enums with explicit values keep those values wherever their members are
 * moved.
 */
using System;

namespace Evtetix.Cvb.Foundation {

/// <summary>
/// Flags with implicit values: None is 0, X is 1 and Y is 2. Because X and Y use separate bits, X |
/// Y is 3 and HasFlag(Axis.X) tests a single bit.
/// </summary>
[System.Flags]
public enum Axis {
    None,
    X,
    Y,
}

public enum BayerPattern {
    GreenBlue,
    BlueGreen,
    RedGreen,
    GreenRed,
}

[System.Flags]
public enum BlobBorderFilter {
    /// <summary>
    /// Each side of the image is its own bit, and All is the union of the four (0b1111, which is
    /// 15). For example, Left | Top is 6, and one side is tested by masking with its bit.
    /// </summary>
    None = 0b_0000_0000,
    Right = 0b_0000_0001,
    Top = 0b_0000_0010,
    Left = 0b_0000_0100,
    Bottom = 0b_0000_1000,
    All = 0b_0000_1111,
}

public enum CalibrationPatternContrast {
    BlackOnWhite,
    WhiteOnBlack,
}

public enum CalibrationPatternFormat {
    A4,
    Letter,
}

public enum CalibrationPatternOrientation {
    Portrait,
    Landscape,
}

public enum CalibrationPatternStyle {
    UniformDots,
    AsymmetricDots,
}

public enum CorrelationMethod {
    SumOfSquareDistances,
    CorrelationCoefficients,
    CrossCorrelation,
}

public enum DistanceNorm {
    LInfinity,
    L1,
    L2,
}

public enum DynamicThresholdNorm {
    Mean,
    MinMax,
}

public enum EdgeFilter {
    Scharr,
    Sobel,
    Sobel2nd,
}

/// <summary>
/// C# structs use sequential layout by default, so the fields stay in the order X, Y, Quality
/// wherever that layout is relied on.
/// </summary>
internal struct EdgeResultInternal {
    public double X;
    public double Y;
    public double Quality;
};

public struct EdgeResultPair {
    public EdgeResult First;
    public EdgeResult Second;
};

public enum EdgeSearchMode {
    Intensity,
    IntensitySubPixel,
    Contrast,
    ContrastSubPixel,
    SecondDerivativeSubPixel,
}

public enum EdgeType {
    Ignore,
    Positive,
    Negative,
    Stepwise,
}

public enum FIRFilter {
    /// <summary>
    /// Numbering starts at 1, so default(FIRFilter) is 0 and matches no member. A field or variable
    /// of this type needs an explicit value.
    /// </summary>
    None = 1,
    Mean = 2
}

public enum FftNormalization {
    /// <summary>
    /// The values are distinct powers of two (1, 2, 4, 8), but the enum has no [Flags] attribute,
    /// so ToString prints any combined value as a plain number.
    /// </summary>
    Forward = 1,
    Inverse = 2,
    Sqrt = 4,
    None = 8
}

public enum FftWindow {
    None,
    Hamming,
    Bartlett,
    SeparateBartlett
}

public enum FilterOrientation {
    Horizontal,
    Vertical,
}

public enum FixedFilterSize {
    Kernel3x3,
    Kernel5x5,
    Kernel7x7,
}

public enum GammaCorrection {
    Gamma100 = 1,
    Gamma060 = 2,
    Gamma045 = 3,
}

public enum Interpolation {
    NearestNeighbor = 0,
    Linear = 1,
    Cubic = 2,
    Lanczos = 3,
    Supersample = 4,
}

public enum LutInterpolation {
    Constant,
    Linear,
    Cubic,
}

public enum MomentsCalculation {
    FavorNone = 0,
    FavorSpeed = 1,
    FavorAccuracy = 2,
}

public enum MomentsNormalization {
    Unnormalized = 0,
    Normalized = 1,
}

public enum MomentsOrder {
    Order0 = 0,
    Order1 = 1,
    Order2 = 2,
    Order3 = 3,
}

public enum MorphologyMask {
    /// <summary>
    /// The values are fixed at 2, 3 and 5 rather than running in sequence, so an int cast to this
    /// enum must be one of those three to match a member.
    /// </summary>
    Rectangular = 2,
    Cross = 3,
    Elliptic = 5,
}

public enum PeakLocalizationMethod {
    ArgMax = 1,
    CoG = 2,
}

public enum PixelOverflow {
    Scale = 0,
    Truncate = 1
}

public enum PreDefinedPixelSizeMode {
    DoNotUse = 0,
    Use = 1,
}

public enum ProjectionMode {
    Average,
    Sum,
    Combination,
}

public enum RangeFilter {
    Size = 0,
    Width = 1,
    Height = 2
}

public enum RgbConversion {
    Linear = 1,
    NearestNeighbor = 2,
    HalfResolution = 3
}

public enum RobertsDirection {
    Up = 0,
    Down = 1
}

public enum ScanDirection {
    X,
    Y,
}

public enum SegmentationMethod {
    KmeansClustering = 1,
}

public enum SqrtPixelScaling {
    AsIs = 0,
    Yes = 1,
}

public enum StartSelection {
    Best = 0,
    AsIs = 1,
}

public enum StaticThresholding {
    LessThan,
    LessThanOrEqual,
    Equal,
    GreaterOrEqual,
    Greater,
}

public enum TestImageDataType {
    Unsigned8 = 0,
    Unsigned16 = 1,
    Signed16 = 2,
    Signed32 = 3,
    Float32 = 4,
}

public enum ValueNormalization {
    Unnormalized = 0,
    Normalized = 1,
}

} // namespace
