/*
 * Defines integer property identifiers for individual barcode symbologies and public option enums
 * for callers. The identifier enums have no access modifier, so they default to internal. Their
 * values are set explicitly, are not contiguous, and some recur across enums: SendAimModifier is
 * 270 and CompositeRequired is 298 in all four EAN/UPC enums, so a raw int alone does not tell
 * which of those enums it came from.
 */
namespace Evtetix.Cvb.CodeReader.Config
{
    enum CVCRSymbologyPropertiesEAN8 : int
    {
        CVCRSPE8_ConvertToEAN13 = 251,
        CVCRSPE8_StripChar = 259,
        CVCRSPE8_SendAimModifier = 270,
        CVCRSPE8_Supplemental2digit = 281,
        CVCRSPE8_Supplemental5digit = 285,
        CVCRSPE8_SupplementalAddSpace = 289,
        CVCRSPE8_SupplementalRequired = 293,
        CVCRSPE8_CompositeRequired = 298,
    }

    enum CVCRSymbologyPropertiesEAN13 : int
    {
        CVCRSPE13_ConvertBooklandToISBN = 252,
        CVCRSPE13_ConvertBooklandToISSN = 253,
        CVCRSPE13_StripChar = 258,
        CVCRSPE13_SendAimModifier = 270,
        CVCRSPE13_Supplemental2digit = 280,
        CVCRSPE13_Supplemental5digit = 284,
        CVCRSPE13_SupplementalAddSpace = 288,
        CVCRSPE13_SupplementalRequired = 292,
        CVCRSPE13_CompositeRequired = 298,
    }

    enum CVCRSymbologyPropertiesUPCA : int
    {
        CVCRSPUA_ConvertToEAN13 = 250,
        CVCRSPUA_StripNumberSystem = 254,
        CVCRSPUA_StripChar = 256,
        CVCRSPUA_SendAimModifier = 270,
        CVCRSPUA_Supplemental2digit = 278,
        CVCRSPUA_Supplemental5digit = 282,
        CVCRSPUA_SupplementalAddSpace = 286,
        CVCRSPUA_SupplementalRequired = 290,
        CVCRSPUA_CompositeRequired = 298,
    }

    enum CVCRSymbologyPropertiesUPCE : int
    {
        CVCRSPUE_Expansion = 207,
        CVCRSPUE_StripNumberSystem = 255,
        CVCRSPUE_StripChar = 257,
        CVCRSPUE_SendAimModifier = 270,
        CVCRSPUE_Supplemental2digit = 279,
        CVCRSPUE_Supplemental5digit = 283,
        CVCRSPUE_SupplementalAddSpace = 287,
        CVCRSPUE_SupplementalRequired = 291,
        CVCRSPUE_UPCE1 = 294,
        /// <summary>
        /// Member order does not affect values; this 613 is declared between 294 and 298.
        /// </summary>
        CVCRSPUE_RejectUPCEPartial = 613,
        CVCRSPUE_CompositeRequired = 298,
    }

    enum CVCRSymbologyPropertiesInterleaved2of5 : int
    {
        CVCRSPI25_CheckSum = 201,
        CVCRSPI25_MinLength = 204,
        CVCRSPI25_RejectPartial = 296,
        CVCRSPI25_MaxLength = 519,
    }

    enum CVCRSymbologyPropertiesRoyalMail : int
    {
        CVCRSPRM_SendCheckChar = 272,
    }

    enum CVCRSymbologyPropertiesQR : int
    {
        /// <summary>
        /// Declared first although its value, 608, is far above the other QR members.
        /// </summary>
        CVCRSPQR_PreciseCornerQR = 608,
        CVCRSPQR_Polarity = 210,
        CVCRSPQR_Mirror = 218,
        CVCRSPQR_SendEccCodeWords = 268,
    }

    enum CVCRSymbologyPropertiesPharmaCode : int
    {
        CVCRSPP_MinNumBars = 243,
        CVCRSPP_MaxNumBars = 244,
        CVCRSPP_MinValue = 245,
        CVCRSPP_MaxValue = 246,
        CVCRSPP_RevDec = 247,
        CVCRSPP_ColorBars = 248,
    }


    /// <summary>
    /// Parent Checksum option
    /// </summary>
    public enum Checksum
    {
        /// <summary>
        /// Values are implicit and run 0, 1, 2, so None is also default(Checksum).
        /// </summary>
        None,
        Enable,
        EnableAndStrip
    }

    /// <summary>
    /// Parent Robust option
    /// </summary>
    public enum CustomPerformance
    {
        /// <summary>
        /// None is 0 and the next two members are pinned to 2 and 3, so no member has the value 1.
        /// </summary>
        None,
        Robust = 2,
        ExtendedRange2D = 3
    }

    /// <summary>
    /// Parent Polarity option
    /// </summary>
    public enum Polarity
    {
        /// <summary>
        /// The signed values put Either at 0, which makes it default(Polarity). The two fixed
        /// polarities take the opposite signs -1 and 1.
        /// </summary>
        LightOnDark = -1,
        Either = 0,
        DarkOnLight = 1
    }

    public enum SupplementalCode
    {
        /// <summary>
        /// Values are implicit and run 0 to 3, with SupplementAll last at 3.
        /// </summary>
        None,               // No supplement digits
        Supplement2digits,  // 2 digit supplement
        Supplement5digits,  // 5 digit supplement
        SupplementAll       // All UPC Plus2 and Plus5 codes
    }

    public enum RectangularDecoding
    {
        /// <summary>
        /// Disabled is 0 and is therefore default(RectangularDecoding).
        /// </summary>
        Disabled,
        SimpleEnabled,
        ExtendedEnabled
    }

    public enum CodeSearchSpeed
    {
        /// <summary>
        /// The values are written out explicitly as 0 to 3, each matching its member's numeric
        /// suffix.
        /// </summary>
        Speed0 = 0,
        Speed1 = 1,
        Speed2 = 2,
        Speed3 = 3
    }
}
