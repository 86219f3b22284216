/*
 * Translates the integer symbology code reported by the native decoder into the public
 * SymbologyType enum. Result.FromHandle chooses between two tables, the base table when the
 * result's extended flag is zero and the extended table otherwise, and a code absent from the
 * chosen table, including any combination of flags, becomes SymbologyType.Unknown. The tables list
 * only part of each enum, so a symbology that is not mapped here still decodes but reports
 * Unknown.
 */
using System.Collections.Generic;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.CodeReader
{
    internal static class SymbologyConverter
    {
        /// <summary>
        /// Each member is a distinct power of two, one bit per symbology, so the values can be
        /// combined as flags; the lookups below match a single value exactly, so 8192 gives Code128
        /// while 8192 | 1024 = 9216 is not a key and gives Unknown.
        /// </summary>
        internal enum CVCRValueSymbology
        {
            CVCRVS_GoCode = 1,
            CVCRVS_DataMatrix = 2,
            CVCRVS_QR = 4,
            CVCRVS_Aztec = 8,
            CVCRVS_MaxiCode = 16,

            CVCRVS_PDF417 = 32,
            CVCRVS_MicroPDF417 = 64,

            CVCRVS_CCA = 128,
            CVCRVS_CCB = 256,
            CVCRVS_CCC = 512,

            CVCRVS_Code39 = 1024,
            CVCRVS_Interleaved2of5 = 2048,
            CVCRVS_CodaBar = 4096,
            CVCRVS_Code128 = 8192,
            CVCRVS_Code93 = 16384,
            CVCRVS_UPCA = 32768,
            CVCRVS_UPCE = 65536,
            CVCRVS_EAN13 = 131072,
            CVCRVS_EAN8 = 262144,

            CVCRVS_GS1DataBar14 = 524288,
            CVCRVS_GS1DataBarStacked = 1048576,
            CVCRVS_GS1DataBarLimited = 2097152,
            CVCRVS_GS1DataBarExpanded = 4194304,
            CVCRVS_GS1DataBarExpandedStacked = 8388608,

            CVCRVS_HanXin = 16777216,
            CVCRVS_MicroQR = 33554432,
            CVCRVS_QRModel1 = 67108864,
            CVCRVS_GridMatrix = 134217728,
            CVCRVS_DotCode = 268435456,
            CVCRVS_QRConfigCode = 536870912,
            CVCRVS_CustumNC = 0x40000000
        };

        /// <summary>
        /// Values for the extended table, again one bit each apart from CVCRVSE_Extended at 0,
        /// which has no entry in symbologyMapEx_ and so converts to Unknown.
        /// </summary>
        internal enum CVCRValueSymbologyEx
        {
            CVCRVSE_Extended = 0,
            CVCRVSE_Code11 = 1,
            CVCRVSE_Code32 = 2,

            CVCRVSE_Plessey = 4,
            CVCRVSE_MSIPlessey = 8,
            CVCRVSE_Telepen = 0x00000010,
            CVCRVSE_Trioptic = 0x00000020,
            CVCRVSE_Pharmacode = 0x00000040,
            CVCRVSE_Matrix2of5 = 0x00000080,
            CVCRVSE_Straight2of5 = 0x00000100,
            CVCRVSE_Code49 = 0x00000200,
            CVCRVSE_Code16K = 0x00000400,
            CVCRVSE_CodablockF = 0x00000800,
            CVCRVSE_USPSPostnet = 0x00001000,
            CVCRVSE_USPSPlanet = 0x00002000,
            CVCRVSE_USPSIntelligentMail = 0x00004000,
            CVCRVSE_AustralianPost = 0x00008000,
            CVCRVSE_DutchPost = 0x00010000,
            CVCRVSE_JapanPost = 0x00020000,
            CVCRVSE_RoyalMail = 0x00040000,
            CVCRVSE_UPUIDTags = 0x00080000,
            CVCRVSE_KoreaPost = 0x00100000,
            CVCRVSE_HongKong2of5 = 0x00200000,
            CVCRVSE_NEC2of5 = 0x00400000,
            CVCRVSE_IATA2of5 = 0x00800000,
            CVCRVSE_CanadaPost = 0x01000000,
            CVCRVSE_BC412 = 0x02000000,
            CVCRVSE_TLC39 = 0x04000000,
            /// <summary>
            /// 0x80000000 is above int.MaxValue, so it needs an unchecked cast and becomes
            /// int.MinValue, -2147483648, as an int.
            /// </summary>
            CVCRVSE_Pro1 = unchecked((int)0x80000000)
        };

        #region Symbology map
        /// <summary>
        /// Base-code table used by ConvertSymbology; members such as CVCRVS_GoCode, CVCRVS_Aztec or
        /// CVCRVS_HanXin have no entry and therefore convert to Unknown. Keys must stay unique,
        /// since a duplicate in this initializer throws when the type is first used.
        /// </summary>
        private static readonly Dictionary<int, SymbologyType> symbologyMap_ = new Dictionary<int, SymbologyType>()
        {
            {(int)CVCRValueSymbology.CVCRVS_Code128,        SymbologyType.Code128},
            {(int)CVCRValueSymbology.CVCRVS_Code39,         SymbologyType.Code39},
            {(int)CVCRValueSymbology.CVCRVS_Code93,         SymbologyType.Code93},
            {(int)CVCRValueSymbology.CVCRVS_DataMatrix,     SymbologyType.DataMatrix},
            {(int)CVCRValueSymbology.CVCRVS_EAN13,          SymbologyType.Ean13},
            {(int)CVCRValueSymbology.CVCRVS_EAN8,           SymbologyType.Ean8},
            {(int)CVCRValueSymbology.CVCRVS_Interleaved2of5,SymbologyType.Interleaved2of5},
            {(int)CVCRValueSymbology.CVCRVS_MicroPDF417,    SymbologyType.MicroPdf417},
            {(int)CVCRValueSymbology.CVCRVS_PDF417,         SymbologyType.Pdf417},
            {(int)CVCRValueSymbology.CVCRVS_QR,             SymbologyType.QR},
            {(int)CVCRValueSymbology.CVCRVS_MicroQR,        SymbologyType.MicroQR},
            {(int)CVCRValueSymbology.CVCRVS_UPCA,           SymbologyType.UpcA},
            {(int)CVCRValueSymbology.CVCRVS_UPCE,           SymbologyType.UpcE},
            {(int)CVCRValueSymbology.CVCRVS_GS1DataBar14,   SymbologyType.GS1DataBar14},
            { (int)CVCRValueSymbology.CVCRVS_GS1DataBarStacked,SymbologyType.GS1DataBarStacked },
            { (int)CVCRValueSymbology.CVCRVS_GS1DataBarExpanded,SymbologyType.GS1DataBarExpanded },
            { (int)CVCRValueSymbology.CVCRVS_GS1DataBarLimited,SymbologyType.GS1DataBarLimited },
            { (int)CVCRValueSymbology.CVCRVS_GS1DataBarExpandedStacked,SymbologyType.GS1DataBarExpandedStacked }
        };

        /// <summary>
        /// Extended-code table used when the result's SymbolTypeEx flag is nonzero; for example
        /// 0x00008000 maps to AustraliaPost, while codes like CVCRVSE_Telepen or CVCRVSE_Pro1 fall
        /// through to Unknown.
        /// </summary>
        private static readonly Dictionary<int, SymbologyType> symbologyMapEx_ = new Dictionary<int, SymbologyType>()
        {
            {(int)CVCRValueSymbologyEx.CVCRVSE_Code11,              SymbologyType.Code11},
            {(int)CVCRValueSymbologyEx.CVCRVSE_Straight2of5,        SymbologyType.Straight2of5},
            {(int)CVCRValueSymbologyEx.CVCRVSE_AustralianPost,      SymbologyType.AustraliaPost},
            {(int)CVCRValueSymbologyEx.CVCRVSE_DutchPost,           SymbologyType.DutchPost},
            {(int)CVCRValueSymbologyEx.CVCRVSE_RoyalMail,           SymbologyType.RoyalMail},
            {(int)CVCRValueSymbologyEx.CVCRVSE_USPSIntelligentMail, SymbologyType.UspsIntelligentMail},
            {(int)CVCRValueSymbologyEx.CVCRVSE_MSIPlessey,          SymbologyType.MsiPlessey},
            {(int)CVCRValueSymbologyEx.CVCRVSE_Pharmacode,          SymbologyType.PharmaCode},
            {(int)CVCRValueSymbologyEx.CVCRVSE_Code32,              SymbologyType.Code32},
            {(int)CVCRValueSymbologyEx.CVCRVSE_USPSPlanet,          SymbologyType.UspsPlanet},
            {(int)CVCRValueSymbologyEx.CVCRVSE_USPSPostnet,         SymbologyType.UspsPostnet}
        };
        #endregion

        public static SymbologyType ConvertSymbology(int symbolType)
        {
            return ConvertSymbology(symbolType, symbologyMap_);
        }

        /// <summary>
        /// Result.FromHandle calls this when SymbolTypeEx is nonzero, so the same integer can mean
        /// different symbologies depending on which method receives it.
        /// </summary>
        public static SymbologyType ConvertSymbologyEx(int symbolType)
        {
            return ConvertSymbology(symbolType, symbologyMapEx_);
        }

        /// <summary>
        /// Shared lookup for both public methods: it never throws for an unknown code, so zero,
        /// negative or combined-flag values all come back as SymbologyType.Unknown rather than an
        /// exception.
        /// </summary>
        private static SymbologyType ConvertSymbology(int symbolType, Dictionary<int, SymbologyType> map)
        {
            if (!map.ContainsKey(symbolType))
            {
                return SymbologyType.Unknown;
            }
            return map[symbolType];
        }
    }
}
