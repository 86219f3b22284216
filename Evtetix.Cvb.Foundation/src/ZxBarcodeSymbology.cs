using System;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Defines the barcode symbologies to search for.
    /// </summary>
    /// <remarks>Don't combine these with BinaryOr and then add another symbology. This won't work.</remarks>
    [Flags]
    public enum ZxBarcodeSymbology
    {
        /// <summary>
        /// No symbology.
        /// </summary>
        None = 0,
        /// <summary>Codabar</summary>
        Codabar = 1,
        /// <summary>Code 39</summary>
        Code39 = 2,
        /// <summary>Code 93</summary>
        Code93 = 4,
        /// <summary>Code 128</summary>
        Code128 = 8,
        /// <summary>EAN-8</summary>
        Ean8 = 16,
        /// <summary>EAN-13</summary>
        Ean13 = 32,
        /// <summary>2 of 5 barcode with START/END patterns optional</summary>
        Interleaved2of5 = 64,
        /// <summary>
        /// RSS-14
        /// </summary>
        Rss14 = 128,
        /// <summary>
        /// RSS EXPANDED
        /// </summary>
        RssExpanded = 256,
        /// <summary>UPC-A</summary>
        UpcA = 512,
        /// <summary>UPC-E</summary>
        UpcE = 1024,
        /// <summary>UPC/EAN 5-digit add-on</summary>
        UpcEanExtension = 2048,
        /// <summary>1D Barcodes</summary>
        All1D = 65535,
        /// <summary>Aztec</summary>
        Aztec = 65536,
        /// <summary>Data Matrix</summary>
        Datamatrix = 131072,
        /// <summary>Maxi-Code</summary>
        Maxicode = 262144,
        /// <summary>PDF 417</summary>
        Pdf417 = 524288,
        /// <summary>QR-Code</summary>
        Qr = 1048576,
        /// <summary>2D Barcodes</summary>
        All2D = ~All1D,
        /// <summary>All Codes</summary>
        All = All1D | All2D
    }
}
