/*
 * Draws barcodes module by module into 8-bit images and feeds their first plane to two readers,
 * checking the decoded text, symbology and rough position, and that a white image of the same size
 * yields nothing. Two more tests check that out-of-range settings throw
 * ArgumentOutOfRangeException and that supplemental and composite flags don't overwrite each
 * other.
 */
using System;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.CodeReader;
using Evtetix.Cvb.CodeReader.Config;
using Evtetix.Cvb.Foundation;
using Xunit;

namespace Evtetix.Tests
{
    public class CodeReaderTests
    {

        // An EAN-13 symbol of the 12 digits and their check digit (the text returned), black on
        // white, 2 pixels a module, 10 modules of quiet zone on each side.
        static Image Ean13(string digits, out string text)
        {
            // The check digit weights the 12 digits 1, 3, 1, 3 and so on and takes (10 - sum % 10)
            // % 10; for 400638133393 the weighted sum is 89, so the digit is 1.
            text = digits + (10 - digits.Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum() % 10) % 10;
            string[] l = { "0001101", "0011001", "0010011", "0111101", "0100011", "0110001", "0101111", "0111011", "0110111", "0001011" };
            string[] parity = { "LLLLLL", "LLGLGG", "LLGGLG", "LLGGGL", "LGLLGG", "LGGLLG", "LGGGLL", "LGLGLG", "LGLGGL", "LGGLGL" };
            // r inverts every bit, turning an L pattern into the R pattern of the right half;
            // reversed R patterns serve as the G patterns chosen where parity[d[0]] has a G.
            Func<string, string> r = s => new string(s.Select(c => c == '0' ? '1' : '0').ToArray());
            var d = text.Select(c => c - '0').ToArray();
            // Guards of 3, 5 and 3 modules plus 12 digits of 7 modules make 95 modules, so the
            // image is 2 * (95 + 20) = 230 pixels wide.
            var modules = "101" + string.Concat(Enumerable.Range(1, 6).Select(i => parity[d[0]][i - 1] == 'L' ? l[d[i]] : new string(r(l[d[i]]).Reverse().ToArray())))
                + "01010" + string.Concat(Enumerable.Range(7, 6).Select(i => r(l[d[i]]))) + "101";
            var img = new Image(2 * (modules.Length + 20), 50);
            img.Initialize(255);
            for (int i = 0; i < modules.Length; i++)
                if (modules[i] == '1')
                    img.Initialize(new Rect(2 * (10 + i), 5, 2 * (10 + i) + 1, 44), 0);
            return img;
        }

        // A Codabar symbol of digits between start/stop A and B: 7 elements a character, bar first,
        // narrow 2 and wide 5 pixels, a narrow space between characters, 20 pixels of quiet zone.
        static Image Codabar(string text)
        {
            int[] enc = { 0x03, 0x06, 0x09, 0x60, 0x12, 0x42, 0x21, 0x24, 0x30, 0x48, 0x1A, 0x29 };
            // Each character yields 8 widths: bit 6 - i of its table entry picks wide 5 or narrow
            // 2 for the 7 elements, and the eighth is the narrow gap; A and B index entries 10 and
            // 11.
            var w = text.SelectMany(c => Enumerable.Range(0, 8).Select(i => i < 7 && (enc[c >= 'A' ? c - 'A' + 10 : c - '0'] >> (6 - i) & 1) == 1 ? 5 : 2)).ToArray();
            var img = new Image(40 + w.Sum(), 50);
            img.Initialize(255);
            // Every character contributes an even number of widths, so even indexes are always
            // bars, starting at x = 20 after the quiet zone.
            for (int i = 0, x = 20; i < w.Length; x += w[i++])
                if (i % 2 == 0)
                    img.Initialize(new Rect(x, 5, x + w[i] - 1, 44), 0);
            return img;
        }

        [Fact]
        public void DecoderReadsTheDrawnCodeAndNothingOnABlankImage()
        {
            using (var decoder = Decoder.Create())
            using (var code = Ean13("400638133393", out var text))
            using (var blank = new Image(code.Width, code.Height))
            {
                decoder.GetConfig<Ean13>().SetEnabled(true);
                // Single throws unless exactly one symbol is found.
                var result = decoder.Execute(code.Planes[0]).Single();
                Assert.Equal((text, SymbologyType.Ean13, DecodeStatus.DecodeSuccess), (result.Data, result.SymbolType, result.DecodeStatus));
                // The drawn symbol spans x 20 to 209, so its centre must fall inside these bounds.
                Assert.InRange(result.Center.X, 20, 210);
                Assert.All(result.Corners, c => Assert.InRange(c.Y, 0, 49));
                blank.Initialize(255);
                Assert.Empty(decoder.Execute(blank.Planes[0]));
            }
        }

        [Fact]
        public void ZxBarcodeReadsTheDrawnCodeAndNothingOnABlankImage()
        {
            using (var code = Ean13("590123412345", out var text))
            using (var blank = new Image(code.Width, code.Height))
            using (var codabar = Codabar("A123456B"))
            {
                var result = ZxBarcode.Read(code.Planes[0], ZxBarcodeBinarizationMode.Hybrid, ZxBarcodeThoroughness.Default, ZxBarcodeSymbology.All1D);
                Assert.Equal((text, ZxBarcodeSymbology.Ean13), (result.Text, result.Format));
                Assert.InRange(result.Location[0].X, 10, 60);
                // An EAN-13 symbol read with only QR enabled gives null from ReadMultiple, whereas
                // Read on a filtered-out symbology below returns a result whose Format is None.
                Assert.Null(ZxBarcode.ReadMultiple(code.Planes[0], ZxBarcodeBinarizationMode.Hybrid, ZxBarcodeThoroughness.Default, ZxBarcodeSymbology.Qr));
                Assert.Equal(ZxBarcodeSymbology.Codabar, ZxBarcode.Read(codabar.Planes[0], ZxBarcodeBinarizationMode.Hybrid, ZxBarcodeThoroughness.Default, ZxBarcodeSymbology.Codabar).Format);
                Assert.Equal(ZxBarcodeSymbology.None, ZxBarcode.Read(codabar.Planes[0], ZxBarcodeBinarizationMode.Hybrid, ZxBarcodeThoroughness.Default, ZxBarcodeSymbology.All2D).Format);
                blank.Initialize(255);
                // The blank image yields null even with every symbology and the most thorough
                // settings.
                Assert.Null(ZxBarcode.ReadMultiple(blank.Planes[0], ZxBarcodeBinarizationMode.Histogram, ZxBarcodeThoroughness.TryHarder, ZxBarcodeSymbology.All));
            }
        }

        [Fact]
        public void SettingsOutOfRangeAreRefusedBeforeTheDecoderIsTouched()
        {
            using (var decoder = Decoder.Create())
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.DetectorDensity = 0);
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.DetectorDensity = 5);
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.GetConfig<Code128>().EnhancementMethod = (Code128.Enhancement)4);
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.GetConfig<Ean13>().SupplementalCode = (SupplementalCode)4);
            }
        }

        [Fact]
        public void SupplementalRequiredIsKeptApartFromTheCompositeFlags()
        {
            using (var decoder = Decoder.Create())
            {
                // SetSupplemental returns the config, so the composite flag writes go to the same
                // objects whose supplemental-required flag is read afterwards.
                var ean8 = decoder.GetConfig<Ean8>().SetSupplemental(SupplementalCode.SupplementAll, true);
                var upcA = decoder.GetConfig<UpcA>().SetSupplemental(SupplementalCode.SupplementAll, true);
                ean8.IsCCAEnabled = false;
                upcA.IsCCAEnabled = false;
                Assert.True(ean8.IsSupplementalRequiredEnabled && upcA.IsSupplementalRequiredEnabled);
            }
        }
    }
}
