/*
 * Exercises hyperspectral cubes: stacking band images, cropping, slicing, encoding conversion and
 * cloning, metadata round trips, per-value arithmetic, ENVI file output and input, and
 * spectral-to-colour conversion. MakeCube creates every cube of known content: a constant per band
 * plus an optional spectrum at one pixel. Together the tests show which derived cubes share memory
 * with their source and which hold copies.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Evtetix.Cvb;
using Evtetix.Cvb.Spectral;
using Cuboid = Evtetix.Cvb.Spectral.Cuboid;
using Xunit;

namespace Evtetix.Tests
{
    public class SpectralTests
    {
        static readonly DataType U8 = new DataType(8), U16 = new DataType(16), F32 = new DataType(32 | 512);

        // a continuous cube whose band b holds fill[b], and value[b] at sample x, line y
        static ContinuousCube MakeCube(int samples, int lines, DataType type, CubeEncoding enc, double[] fill, int x = 0, int y = 0, params double[] value)
        {
            // The number of bands is the length of fill.
            var cube = Cube.Create(samples, lines, fill.Length, type, enc);
            using (var view = cube.BufferView)
            {
                view.Initialize(fill);
                // Rect(x, y, x, y) is one pixel with inclusive edges; value supplies one entry per
                // band and overwrites the fill there.
                if (value.Length > 0) view.Initialize(new Rect(x, y, x, y), value);
            }
            return cube;
        }

        [Fact]
        public void BandImagesStackIntoACubeWithTheSpectrumOfEachPixel()
        {
            // Each 4 x 3 16-bit band image is constant v except pixel (2, 1), set to 100 v, so the
            // stacked spectrum there is 1000, 2000, 3000 and 10, 20, 30 elsewhere.
            var images = new[] { 10.0, 20, 30 }.Select(v =>
            {
                var img = new Image(4, 3, 1, PixelDataType.UInt, 16);
                img.Initialize(v);
                img.Initialize(new Rect(2, 1, 2, 1), v * 100);
                return img;
            }).ToArray();
            using (var cube = Cube.FromImages(images, CubeEncoding.BandSequential))
            {
                Assert.Equal(new[] { 1000, 2000, 3000 }, cube.GetSpectralDensity<int>(2, 1));
                Assert.Equal(new[] { 10.0, 20, 30 }, cube.GetSpectralDensity<double>(3, 2));
                Assert.Equal(3, cube.MetaData.Bands);
            }
            foreach (var img in images) img.Dispose();
        }

        [Fact]
        public void CropConvertSlicesAndLinearAccessKeepTheValues()
        {
            // Four samples, three lines, two bands filled with 1 and 2; pixel (1, 2) holds the
            // spectrum 5, 7.
            using (var cube = MakeCube(4, 3, U8, CubeEncoding.BandInterleavedByLine, new[] { 1.0, 2 }, 1, 2, 5, 7))
            using (var mapped = cube.Slice(1, true))
            using (var copied = cube.Slice(1, false))
            using (var crop = cube.Crop(new Cuboid(new ValueRange<int>(1, 2), new ValueRange<int>(1, 2), new ValueRange<int>(1, 1))))
            using (var whole = cube.Crop(new Cuboid(new ValueRange<int>(0, 3), new ValueRange<int>(0, 2), new ValueRange<int>(0, 1))))
            using (var bip = cube.Convert(CubeEncoding.BandInterleavedByPixel))
            using (var copy = cube.Clone())
            {
                Assert.IsType<ContinuousCube>(crop);
                Assert.Equal(new[] { 7 }, crop.GetSpectralDensity<int>(0, 1));
                Assert.Equal(new int?[] { 2, 2, 1 }, new[] { crop.MetaData.Samples, crop.MetaData.Lines, crop.MetaData.Bands });
                Assert.IsType<MappedCube>(whole);
                Assert.Equal(CubeEncoding.BandInterleavedByPixel, bip.MetaData.InterleavedType);
                // The refill happens after every derived cube exists, so it separates the views
                // (whole, mapped) from the copies (copied, copy, bip), which keep 5, 7.
                using (var view = cube.BufferView)
                    view.Initialize(9);
                Assert.Equal(new[] { 9, 9 }, whole.GetSpectralDensity<int>(1, 2));
                Assert.Equal(new[] { 9.0, 7 }, new[] { mapped.GetPixel(1, 2)[0], copied.GetPixel(1, 2)[0] });
                Assert.Equal(new[] { 5, 7 }, copy.GetSpectralDensity<int>(1, 2));
                Assert.Equal(new[] { 5, 7 }, bip.GetSpectralDensity<int>(1, 2));
                var lin = cube.GetLinearAccess();
                Assert.Equal(9, Marshal.ReadByte(lin.BasePtr + (int)lin.SampleIncrement + 2 * (int)lin.LineIncrement + (int)lin.BandIncrement));
            }
        }

        [Fact]
        public void MetaDataFieldsRoundTrip()
        {
            using (var meta = new MetaData())
            using (var cube = MakeCube(2, 2, U8, CubeEncoding.BandSequential, new[] { 0.0, 0, 0 }))
            {
                meta.HeaderOffset = 12;
                meta.WavelengthUnit = "nm";
                meta.Wavelengths = new[] { 450.5, 550, 650 };
                // After assigning meta, the assertions expect the metadata read back to hold its
                // fields and to follow later changes to meta, such as clearing HeaderOffset; Fwhm
                // was never set and reads as null.
                cube.MetaData = meta;
                var back = cube.MetaData;
                Assert.Equal(12, back.HeaderOffset);
                Assert.Equal("nm", back.WavelengthUnit);
                Assert.Equal(new[] { 450.5, 550, 650 }, back.Wavelengths);
                Assert.Null(back.Fwhm);
                // The field name text here is the ENVI header key for the wavelength unit.
                Assert.Equal("wavelength units", back.GetFieldNameAsString(FieldId.WavelengthUnit));
                meta.HeaderOffset = null;
                Assert.Null(back.HeaderOffset);
            }
        }

        [Fact]
        public void ArithmeticWorksPerValueAndWrapsOrClips()
        {
            // Band values: a is 200 and 10, b is 100 and 5, at every pixel.
            using (var a = MakeCube(2, 2, U8, CubeEncoding.BandSequential, new[] { 200.0, 10 }))
            using (var b = MakeCube(2, 2, U8, CubeEncoding.BandSequential, new[] { 100.0, 5 }))
            {
                // The default overflow mode wraps modulo 256: 200 + 100 = 300 gives 44, while 10 +
                // 5 = 15 fits.
                Assert.Equal(new[] { 44, 15 }, a.Add(b).GetSpectralDensity<int>(1, 1));
                // Truncate clips instead: 300 becomes 255.
                Assert.Equal(new[] { 255, 15 }, a.Add(b, CubeArithmetic.PixelOverflow.Truncate).GetSpectralDensity<int>(1, 1));
                // Negative results wrap too: 100 - 200 = -100 gives 156, 5 - 10 gives 251.
                Assert.Equal(new[] { 156, 251 }, b.Subtract(a).GetSpectralDensity<int>(0, 0));
                // 200 * 100 is clipped to 255; 10 * 5 = 50 fits.
                Assert.Equal(new[] { 255, 50 }, a.Multiply(b, CubeArithmetic.PixelOverflow.Truncate).GetSpectralDensity<int>(0, 1));
                Assert.Equal(new[] { 2, 2 }, a.Divide(b).GetSpectralDensity<int>(1, 0));
                // A 1 x 2 operand against a 2 x 2 cube has mismatched sizes and must throw.
                using (var small = MakeCube(1, 2, U8, CubeEncoding.BandSequential, new[] { 1.0, 1 }))
                    Assert.Throws<CvbException>(() => a.Add(small));
            }
            using (var cube = MakeCube(2, 1, U8, CubeEncoding.BandSequential, new[] { 150.0 }))
            using (var white = MakeCube(2, 2, U8, CubeEncoding.BandSequential, new[] { 180.0 }, 1, 1, 220))
            using (var black = MakeCube(2, 1, U8, CubeEncoding.BandSequential, new[] { 100.0 }))
            {
                // The expected values show the white reference averaged over its lines per sample:
                // sample 0 sees 180, sample 1 sees (180 + 220) / 2 = 200. Hence (150 - 100) / (180
                // - 100) = 0.625 and (150 - 100) / (200 - 100) = 0.5.
                var norm = cube.Normalize(white, black, CubeArithmetic.NormalizationMethod.AverageReferences1);
                Assert.True(norm.DataType.IsFloat);
                Assert.Equal(new[] { 0.625, 0.5 }, new[] { 0, 1 }.Select(s => norm.GetSpectralDensity<double>(s, 0)[0]));
            }
        }

        [Fact]
        public void EnviFilesAreWrittenAndLoadedBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "spectral-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                string hdr = Path.Combine(dir, "cube.hdr"), raw = Path.Combine(dir, "cube.raw");
                // Three samples, two lines, four 16-bit bands in line-interleaved order; pixel (2,
                // 1) holds 1000 to 4000 and every other pixel holds 1 to 4.
                using (var cube = MakeCube(3, 2, U16, CubeEncoding.BandInterleavedByLine, new[] { 1.0, 2, 3, 4 }, 2, 1, 1000, 2000, 3000, 4000))
                {
                    cube.MetaData.Wavelengths = new[] { 400.0, 500, 600, 700.5 };
                    cube.Save(hdr, raw);
                }
                Assert.Contains("interleave = bil", File.ReadAllLines(hdr));
                byte[] data = File.ReadAllBytes(raw);
                // Raw data is samples x lines x bands values of 2 bytes each, 48 bytes, with
                // nothing before the first value.
                Assert.Equal(3 * 2 * 4 * 2, data.Length);
                // In line-interleaved order, offset = ((line * bands + band) * samples + sample) *
                // 2 = ((4 + 2) * 3 + 2) * 2 = 40.
                Assert.Equal(3000, BitConverter.ToUInt16(data, ((1 * 4 + 2) * 3 + 2) * 2)); // line 1, band 2, sample 2
                using (var back = Cube.FromFile(hdr, raw))
                {
                    Assert.Equal(new[] { 1000, 2000, 3000, 4000 }, back.GetSpectralDensity<int>(2, 1));
                    Assert.Equal(new[] { 1, 2, 3, 4 }, back.GetSpectralDensity<int>(0, 1));
                    Assert.Equal(new[] { 400.0, 500, 600, 700.5 }, back.MetaData.Wavelengths);
                    Assert.Equal(EnviDataType.Uint16, back.MetaData.DataType);
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void FlatWhiteSpectrumIsLabWhite()
        {
            // 41 wavelengths from 380 to 780 nm in 10 nm steps.
            var wavelengths = Enumerable.Range(0, 41).Select(i => 380.0 + 10 * i).ToArray();
            // Reflectance is 1.0 at every wavelength, except sample 1, which has 0.5 in its first
            // band only.
            using (var cube = MakeCube(2, 1, F32, CubeEncoding.BandSequential, Enumerable.Repeat(1.0, 41).ToArray(), 1, 0, 0.5))
            {
                cube.MetaData.Wavelengths = wavelengths;
                using (var ip = new ColorConversion.Interpolator(cube, ColorConversion.StdObserver.Cie1931_2deg,
                                                                 ColorConversion.StdIlluminant.D65, ColorConversion.InterpolationMethod.Linear))
                {
                    Assert.Equal(wavelengths, ip.Wavelengths);
                    Assert.Equal(ColorConversion.StdIlluminant.D65, ip.Illuminant);
                    var lab = cube.ToLab(ip);
                    // A flat reflectance of 1 under D65 with the 2-degree observer is the
                    // reference white: L* 100 and a* 0.
                    Assert.Equal(100, lab.GetPixel(0, 0)[0], 3);
                    Assert.Equal(0, lab.GetPixel(0, 0)[1], 3);
                    // With Y / Yn = 0.5, above the CIE linear-segment threshold, L* = 116 *
                    // 0.5^(1/3) - 16, about 76.07.
                    Assert.Equal(116 * Math.Pow(0.5, 1 / 3.0) - 16, lab.GetPixel(1, 0)[0], 3);
                    Assert.Equal(new double[] { 255, 255, 255 }, ColorConversion.LabToRgb8(lab, ip).GetPixel(0, 0));
                    var xyz = cube.ToXYZ(ip);
                    // X of the D65 white with Y scaled to 100 is about 95.05, so it is checked to
                    // zero decimal places.
                    Assert.Equal(95.0, xyz.GetPixel(0, 0)[0], 0);
                    Assert.Equal(100, ColorConversion.XyzToLab(xyz, ip).GetPixel(0, 0)[0], 3);
                }
            }
        }
    }
}
