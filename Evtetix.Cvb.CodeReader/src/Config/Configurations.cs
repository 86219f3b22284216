/*
 * Internal numeric ids that the configuration classes pass to the decoder's integer property
 * getter and setter. Each ConfigBase keeps one CVCRSymbologies member as its enable key, so
 * IsEnabled and SetEnabled read or write that id as 0 or 1. The per-symbology property enums name
 * the keys that the public properties use: bool options go through Convert as 0/1, and public
 * enums are cast straight to int. The numbers are sent as they stand, so changing a member's value
 * changes which decoder property is addressed.
 */
namespace Evtetix.Cvb.CodeReader.Config
{
    internal enum CVCRCodeSearchSpeed
    {
        CVCRCSS_0 = 0x00,
        CVCRCSS_1 = 0x01,
        CVCRCSS_2 = 0x02,
        CVCRCSS_3 = 0x03,
    }

    internal enum CVCRCustomPerformance
    {
        CVCRCP_None = 0x00,
        CVCRCP_ShortRange = 0x01,
        CVCRCP_Robust = 0x02,
        CVCRCP_ExtendedRange2D = 0x03,
        CVCRCP_Reserved = 0x04,
    }

    internal enum CVCRDecodeSecurityLevel
    {
        CVCRDSL_0 = 0x00,
        CVCRDSL_1 = 0x01,
        CVCRDSL_2 = 0x02,
        CVCRDSL_3 = 0x03,
        CVCRDSL_11 = 0x0B,
        CVCRDSL_12 = 0x0C,
        CVCRDSL_61 = 0x3D,
    }

    /// <summary>
    /// Some keys here are written in hex and some in decimal; only the numeric value matters.
    /// </summary>
    internal enum CVCRPerformanceProperties
    {
        CVCRPP_PreprocessType = 0x2B,
        CVCRPP_StopDecode = 301,
        CVCRPP_TimeLimitDecode = 310,
        CVCRPP_SecurityLevel = 311,
        CVCRPP_TargetTolerancePercent = 313,
        CVCRPP_TargetLocation = 314,
        CVCRPP_CodeSearchSpeed = 315,
        CVCRPP_TimeLimitLocate = 318,
        CVCRPP_EnsureROI = 350,
        CVCRPP_LowContrast = 355,
        CVCRPP_BasicInkjetDPM = 370,
        CVCRPP_MultiCodeSpeedUp = 373,
        CVCRPP_CustomPerformance = 375,
        CVCRPP_DetectorDensity = 376,
    }

    internal enum CVCRPreProcessType
    {
        CVCRPPT_PreProcNone = 0x00,
        CVCRPPT_LowPass1 = 0x01,
        CVCRPPT_LowPass2 = 0x02,
        CVCRPPT_EnhanceDpmImage = 0x03,
        CVCRPPT_EnhanceCurvedDotPeen = 0x04,
        CVCRPPT_Deblur1dMethod1 = 0x05,
        CVCRPPT_Deblur1dMethod2 = 0x06,
        CVCRPPT_ZoomROI = 0x07,
        CVCRPPT_Decimate = 0x08,
        CVCRPPT_ErodeDark = 0x09,
        CVCRPPT_DilatLight = 0x0A,
        CVCRPPT_LowPass = 0x0B,
        CVCRPPT_EnhanceContrast = 0x0C,
    }

    /// <summary>
    /// Each config constructor hands one of these to ConfigBase. For example, Code128 passes
    /// CVCRS_Code128, so SetEnabled(true) writes 1 under that id. The values skip numbers, so
    /// members cannot be derived by counting.
    /// </summary>
    internal enum CVCRSymbologies
    {
        CVCRS_DataMatrix = 0x65,
        CVCRS_QR = 0x66,
        CVCRS_Aztec = 0x67,
        CVCRS_MaxiCode = 0x68,
        CVCRS_PDF417 = 0x69,
        CVCRS_MicroPDF417 = 0x6A,
        CVCRS_CCA = 0x6B,
        CVCRS_CCB = 0x6C,
        CVCRS_CCC = 0x6D,
        CVCRS_Code128 = 0x6E,
        CVCRS_Code39 = 0x6F,
        CVCRS_Code93 = 0x70,
        CVCRS_Interleaved2of5 = 0x71,
        CVCRS_Codabar = 0x72,
        CVCRS_UPCA = 0x73,
        CVCRS_UPCE = 0x74,
        CVCRS_EAN13 = 0x75,
        CVCRS_EAN8 = 0x76,
        CVCRS_GS1DataBar14 = 0x77,
        CVCRS_GS1DataBarStacked = 0x78,
        CVCRS_GS1DataBarLimited = 0x79,
        CVCRS_GS1DataBarExpanded = 0x7A,
        CVCRS_GS1DataBarExpandedStacked = 0x7B,
        CVCRS_HanXin = 0x7F,
        CVCRS_MicroQR = 0x80,
        CVCRS_QRModel1 = 0x81,
        CVCRS_GridMatrix = 0x82,
        CVCRS_DotCode = 0x85,
        CVCRS_Code11 = 0x8C,
        CVCRS_Code32 = 0x8D,
        CVCRS_Plessey = 0x8E,
        CVCRS_MSIPlessey = 0x8F,
        CVCRS_Telepen = 0x90,
        CVCRS_Trioptic = 0x91,
        CVCRS_Pharmacode = 0x92,
        CVCRS_Matrix2of5 = 0x93,
        CVCRS_Straight2of5 = 0x94,
        CVCRS_Code49 = 0x95,
        CVCRS_Code16K = 0x96,
        CVCRS_CodablockF = 0x97,
        CVCRS_HongKong2of5 = 0x98,
        CVCRS_USPSPostnet = 0x99,
        CVCRS_USPSPlanet = 0x9A,
        CVCRS_USPSIntelligentMail = 0x9B,
        CVCRS_UPUIDTags = 0x9C,
        CVCRS_AustralianPost = 0x9D,
        CVCRS_DutchPost = 0x9E,
        CVCRS_JapanPost = 0x9F,
        CVCRS_RoyalMail = 0xA0,
        CVCRS_KoreaPost = 0xA1,
        CVCRS_NEC2of5 = 0xA2,
        CVCRS_IATA2of5 = 0xA3,
        CVCRS_CanadaPost = 0xA4,
        CVCRS_TLC39 = 0xA6,
    }

    internal enum CVCRSymbologyPropertiesAustraliaPost
    {
        /// <summary>
        /// AustraliaPost.IsStripCheckCharactersEnabled reads and writes this key as 0 or 1.
        /// </summary>
        CVCRSPAP_StripCheckChars = 0x0111,
    }

    internal enum CVCRSymbologyPropertiesCode11
    {
        /// <summary>
        /// Code11.ChecksumCheck stores its enum value (0, 1 or 2) under CheckSum, and
        /// IsChecksumStrippingEnabled stores 0 or 1 under StripChar.
        /// </summary>
        CVCRSPC11_CheckSum = 239,
        CVCRSPC11_StripChar = 249,
    }

    internal enum CVCRSymbologyPropertiesCode128
    {
        CVCRSPC128_MinLength = 0x01F6,
        CVCRSPC128_MaxLength = 0x020A,
        CVCRSPC128_PoorStartA = 0x029E,
        CVCRSPC128_PoorStartB = 0x029F,
        CVCRSPC128_PoorStartC = 0x02A0,
        /// <summary>
        /// Code128.EnhancementMethod is split across these two keys. Method1 writes 1 then 0, and
        /// All writes 1 and 1. Reading back 0 and 1 gives Method2, and 0 and 0 gives None.
        /// </summary>
        CVCRSPC128_EnhanceMethod1 = 0x02A1,
        CVCRSPC128_EnhanceMethod2 = 0x02A2,
    }

    internal enum CVCRSymbologyPropertiesCode39
    {
        CVCRSPC39_CheckSum = 0xC8,
        CVCRSPC39_FullASCII = 0xCB,
        CVCRSPC39_SendStartStop = 0x0105,
        CVCRSPC39_MinLength = 0x01F4,
        CVCRSPC39_MaxLength = 0x0208,
    }

    internal enum CVCRSymbologyPropertiesCode93
    {
        CVCRSPC93_MinLength = 0x01F7,
        CVCRSPC93_MaxLength = 0x020B,
    }

    internal enum CVCRSymbologyPropertiesDataMatrix
    {
        /// <summary>
        /// DataMatrix rectangle decoding spans Rect and RectExtended. The setter writes at most one
        /// of them as 1. The getter checks RectExtended first, so if both read 1 the result is
        /// ExtendedEnabled.
        /// </summary>
        CVCRSPDM_Rect = 0xCD,
        CVCRSPDM_Polarity = 0xD1,
        CVCRSPDM_Mirror = 0xD9,
        CVCRSPDM_RectExtended = 0xE1,
        CVCRSPDM_SendEccCodeWords = 0x010C,
        /// <summary>
        /// DataMatrix size, module and filter properties pass their int to the decoder with no
        /// range check in the class.
        /// </summary>
        CVCRSPDM_MinimumSize = 0x021E,
        CVCRSPDM_MaximumSize = 0x021F,
        CVCRSPDM_MinFixedPatternQuality = 0x0220,
        CVCRSPDM_MinNumModule = 0x0221,
        CVCRSPDM_MaxNumModule = 0x0222,
        CVCRSPDM_MaxModuleSize = 0x0223,
        CVCRSPDM_MaxLineFilterSize = 0x0224,
        CVCRSPDM_SearchThickBorder = 0x026B,
        CVCRSPDM_FastDataMatrixSearch = 0x0272,
    }

    internal enum CVCRSymbologyPropertiesDotCode
    {
        /// <summary>
        /// DotCode.Polarity casts the shared Polarity enum to int for this key, as DataMatrix does
        /// for its own polarity key.
        /// </summary>
        CVCRSPDC_Polarity = 0xD7,
        CVCRSPDC_Mirror = 0xDF,
    }
}
