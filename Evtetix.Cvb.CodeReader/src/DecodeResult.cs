using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader
{
    /// <summary>
    /// Decode status.
    /// </summary>
    public enum DecodeStatus
    {
        /// <summary>
        /// Unknown error.
        /// </summary>
        GenericError = -1,

        /// <summary>
        /// Symbol was successfully decoded.
        /// </summary>
        DecodeSuccess = 100,
    }

    /// <summary>
    /// The members rely on implicit numbering from 0, so inserting a member shifts every value
    /// after it.
    /// </summary>
    internal enum ResultPropertyDouble
    {
        Width = 0,
        Height,
    }

    /// <summary>
    /// Implicit numbering from 0 to 8; reordering changes every index that follows.
    /// </summary>
    internal enum ResultPropertyInt
    {
        Symbology = 0,
        IsExtendedSymbology,
        DecodeStatus,
        Rows,
        Columns,
        CompositeType,
        Quality,
        ErrorCorrectionCodewords,
        ErrorCorrectionErasureCodewords,
    }

    /// <summary>
    /// These numbers are this library's own and differ from the CVCRSymbologies ids; for example
    /// Code128 is 2 here but 0x6E there.
    /// </summary>
    public enum SymbologyType
    {
        /// <summary>
        /// No Code has been found.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Code 11
        /// </summary>
        Code11 = 1,

        /// <summary>
        /// Code 128
        /// </summary>
        Code128 = 2,

        /// <summary>
        /// Code 39
        /// </summary>
        Code39 = 3,

        /// <summary>
        /// Code 93
        /// </summary>
        Code93 = 4,

        /// <summary>
        /// Data Matrix
        /// </summary>
        DataMatrix = 5,
        /// <summary>
        /// QR
        /// </summary>
        QR = 6,
        /// <summary>
        /// MicroQR
        /// </summary>
        MicroQR = 7,
        /// <summary>
        /// EAN13
        /// </summary>
        Ean13 = 8,
        /// <summary>
        /// EAN8
        /// </summary>
        Ean8 = 9,
        /// <summary>
        /// UPC A
        /// </summary>
        UpcA = 10,
        /// <summary>
        /// UPC E
        /// </summary>
        UpcE = 11,
        /// <summary>
        /// Interleaved 2 of 5
        /// </summary>
        Interleaved2of5 = 12,
        /// <summary>
        /// Straight 2 of 5
        /// </summary>
        Straight2of5 = 13,
        /// <summary>
        /// MSI Plessey
        /// </summary>
        MsiPlessey = 14,
        /// <summary>
        /// PDF 417
        /// </summary>
        Pdf417 = 15,
        /// <summary>
        /// Micro PDF 417
        /// </summary>
        MicroPdf417 = 16,
        /// <summary>
        /// PharmaCode
        /// </summary>
        PharmaCode = 17,
        /// <summary>
        /// Code 32
        /// </summary>
        Code32 = 18,
        /// <summary>
        /// Australian Post
        /// </summary>
        AustraliaPost = 19,
        /// <summary>
        /// Dutch Post
        /// </summary>
        DutchPost = 20,
        /// <summary>
        /// RoyalMail
        /// </summary>
        RoyalMail = 21,
        /// <summary>
        /// USPS Intelligent Mail
        /// </summary>
        UspsIntelligentMail = 22,
        /// <summary>
        /// USPS Planet
        /// </summary>
        UspsPlanet = 23,
        /// <summary>
        /// USPS Postnet
        /// </summary>
        UspsPostnet = 24,
        /// <summary>
        /// GS1 Databar-14
        /// </summary>
        GS1DataBar14 = 25,
        /// <summary>
        /// GS1 Databar Stacked
        /// </summary>
        GS1DataBarStacked = 26,
        /// <summary>
        /// GS1 Databar Limited
        /// </summary>
        GS1DataBarLimited = 27,
        /// <summary>
        /// GS1 Databar Expanded
        /// </summary>
        GS1DataBarExpanded = 28,
        /// <summary>
        /// GS1 Databar Expanded Stacked
        /// </summary>
        GS1DataBarExpandedStacked = 29,
    }

    /// <summary>
    /// Only two states are defined here: 0 means in time and 1 means the time limit was reached.
    /// </summary>
    public enum TimeLimitStatus
    {
        /// <summary>
        /// Decoding process.
        /// </summary>
        InTime = 0,
        /// <summary>
        /// Decoding process is stopped.
        /// </summary>
        TimeLimitReached = 1
    }
}
