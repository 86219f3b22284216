/*
 * Checks the utility extensions: sorting, thresholding and position separation of result items,
 * quantiles, UsTimeSpan components, comparison and text, string queries chosen per platform, PFNC
 * format lookup from colour model and data type, and bound checks in FeatureExtent and ValueRange.
 * Item sets quality, size, scale and rotation in degrees to one number, so a single set of items
 * serves every sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evtetix.Cvb;
using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;
using Xunit;
using C = Evtetix.Cvb.ColorModel;
using F = Evtetix.Cvb.PfncFormat;

namespace Evtetix.Tests
{
    public class Core034UtilityTests
    {
        sealed class Item : INamed, IQualified, ISized, IScaled, IRotated, IPosition
        {
            public Item(string name, double q, double x = 0, double y = 0) { Name = name; Quality = Size = Scale = q; Rotation = Angle.FromDegrees(q); X = x; Y = y; }
            public string Name { get; }
            public double Quality { get; }
            public double Size { get; }
            public double Scale { get; }
            public Angle Rotation { get; }
            public double X { get; }
            public double Y { get; }
        }

        [Fact]
        public void SortsUseTheirDefaultDirectionsAndThresholdsIncludeTheLimit()
        {
            var items = new[] { new Item("c", -5), new Item("a", 1), new Item("d", 2), new Item("b", 3) };
            // Qualities are c -5, a 1, d 2, b 3. The default is descending, giving bdac, and
            // ascending gives cadb. By absolute value (5, 3, 2, 1) the order is cbda. Size and
            // scale also default to descending, rotation defaults to ascending, and names sort
            // alphabetically.
            Assert.Equal("bdac", items.SortByQuality().AsString());
            Assert.Equal("cadb", items.SortByQuality(SortDirection.Ascending).AsString());
            Assert.Equal("cbda", items.SortByAbsoluteQuality().AsString());
            Assert.Equal("bdac", items.SortBySize().AsString());
            Assert.Equal("bdac", items.SortByScale().AsString());
            Assert.Equal("cadb", items.SortByRotation().AsString());
            Assert.Equal("abcd", items.SortByName().AsString());
            // Threshold(2) keeps quality of 2 and above, limit included, giving d and b in input
            // order. The absolute form also keeps c at -5.
            Assert.Equal("db", items.Threshold(2).AsString());
            Assert.Equal("cdb", items.ThresholdAbsolute(2).AsString());
        }

        [Fact]
        public void SeparationKeepsTheBetterOfClosePositions()
        {
            var p = new[] { new Point2Dd(0, 0), new Point2Dd(4, -3), new Point2Dd(5, 0) };
            // (4, -3) lies about 3.16 from (5, 0), inside 5, and is dropped. (0, 0) and (5, 0) are
            // exactly 5 apart and both stay.
            Assert.Equal(new[] { p[0], p[2] }, p.SeparatePositions(5));
            var items = new[] { new Item("w", 1, 0, 0), new Item("s", 5, 1, 1), new Item("f", 3, 20, 20) };
            // w and s lie about 1.41 apart, within 2, and s has the higher quality and size, so w
            // goes. f is far from both and stays.
            Assert.Equal("sf", items.SeparateByQuality(2).AsString());
            Assert.Equal("sf", items.SeparateBySize(2).AsString());
            var single = new[] { items[0] };
            // A single item comes back as the same array instance.
            Assert.Same(single, single.SeparateByQuality(2));
            // Zero and negative distances are rejected.
            Assert.Throws<ArgumentException>(() => items.SeparateByQuality(0));
            Assert.Throws<ArgumentException>(() => items.SeparateBySize(-1));
        }

        [Fact]
        public void QuantileAveragesAtWholeRanksAndPicksOtherwise()
        {
            var four = new[] { 4.0, 1, 3, 2 };
            // Sorted, the four values are 1, 2, 3, 4. Quantile 0.5 lands on a whole rank and
            // averages 2 and 3 to 2.5, while 0 and 1 give the minimum and maximum. With five
            // values the median picks 3 directly.
            Assert.Equal(new[] { 2.5, 1, 4 }, new[] { four.FindQuantil(0.5), four.FindQuantil(0), four.FindQuantil(1) });
            Assert.Equal(3, new[] { 5.0, 1, 4, 2, 3 }.FindQuantil(0.5));
            // SortStatus.Sorted makes the input be taken as already ordered, so quantile 0 returns
            // its first element, 3.
            Assert.Equal(3, new[] { 3.0, 1, 2 }.FindQuantil(0, SortStatus.Sorted));
            Assert.Throws<ArgumentOutOfRangeException>(() => four.FindQuantil(1.5));
            // An empty sequence throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new double[0].FindQuantil(0.5));
        }

        [Fact]
        public void TimeSpanComponentsTruncateTowardZero()
        {
            // 12345 ticks of 100 ns is 1234.5 microseconds, so the microsecond part below the
            // millisecond is 234. 1.25 microseconds is 12.5 ticks, truncated to 12.
            Assert.Equal(234, UsTimeSpan.FromTicks(12345).Microseconds);
            Assert.Equal(12, UsTimeSpan.FromMicroseconds(1.25).TotalTicks);
            Assert.Equal(15, ((UsTimeSpan)TimeSpan.FromTicks(15)).TotalTicks);
            var n = UsTimeSpan.FromMinutes(-90);
            // -90 minutes splits into -1 hour and -30 minutes. The sign stays on each part and
            // days are 0.
            Assert.Equal(new[] { 0, -1, -30 }, new[] { n.Days, n.Hours, n.Minutes });
            Assert.Equal(UsTimeSpan.FromMinutes(90), n.Duration());
            // Any value compares above null, and a boxed TimeSpan is refused as the wrong type.
            Assert.Equal(1, n.CompareTo(null));
            Assert.Throws<ArgumentException>(() => n.CompareTo((object)TimeSpan.Zero));
        }

        [Fact]
        public void TimeSpanTextLeavesOutZeroParts()
        {
            // Zero gives empty text. -90 minutes shows as -01:30, 61 seconds as 00:01:01, and a
            // day count is followed by a dot, with milliseconds as a fraction.
            Assert.Equal("", UsTimeSpan.Zero.ToString());
            Assert.Equal("-01:30", UsTimeSpan.FromMinutes(-90).ToString());
            Assert.Equal("00:01:01", UsTimeSpan.FromSeconds(61).ToString());
            Assert.Equal("1.01:01:01.5", new UsTimeSpan(1, 1, 1, 1, 500).ToString());
        }

        [Fact]
        public void UnmanagedStringsAreSizedThenFilledByThePlatformQuery()
        {
            int capacity = 0, failed = 0;
            // This delegate throws if called, so the string can only come from the second query,
            // the one for the running platform.
            StringUtilities.StringQuery<int, IntPtr> windows = (StringBuilder s, ref IntPtr n) => throw new InvalidOperationException();
            StringUtilities.StringQuery<int, IntPtr> linux = (StringBuilder s, ref IntPtr n) =>
            {
                // A null builder is the size request. Reporting 6 makes the caller build a builder
                // of at least that capacity before the second call fills it.
                if (s == null) { n = new IntPtr(6); return 0; }
                capacity = s.Capacity;
                s.Append("abcde");
                return 1;
            };
            // The filling call returns 1, which passes the r >= 0 success check.
            Assert.Equal("abcde", StringUtilities.GetUnmanagedString(new[] { windows, linux }, r => r >= 0));
            Assert.True(capacity >= 6);
            StringUtilities.StringQuery<int, IntPtr> failing = (StringBuilder s, ref IntPtr n) => -7;
            // -7 fails the check, so null is returned and the failure callback receives -7.
            Assert.Null(StringUtilities.GetUnmanagedString(new[] { windows, failing }, r => r >= 0, r => failed = r));
            Assert.Equal(-7, failed);
        }

        [Fact]
        public void PixelFormatRoundsDepthUpPerColorModel()
        {
            const F X = F.InvalidPixelFormat;
            Func<C, int, F> f = (cm, dt) => PfncFormatValue.From(cm, new DataType(dt));
            // Mono depths round up to the next format: 9 gives Mono10, 13 gives Mono14 and 16
            // stays Mono16. 17 has no format.
            Assert.Equal(new[] { F.Mono8, F.Mono10, F.Mono14, F.Mono16, X },
                new[] { f(C.Mono, 8), f(C.Mono, 9), f(C.MonoGuess, 13), f(C.Mono, 16), f(C.Mono, 17) });
            // Of these three only 8 | 256 maps, to Mono8s.
            Assert.Equal(new[] { F.Mono8s, X, X },
                new[] { f(C.Mono, 8 | 256), f(C.Mono, 10 | 256), f(C.Mono, 16 | 512) });
            // RGBGuess at 11 bits rounds up to RGB12.
            Assert.Equal(new[] { F.RGB12, X }, new[] { f(C.RGBGuess, 11), f(C.RGB, 8 | 256) });
            // YUV and YCbCr at 8 bits map, while 7 bits or HSI give no format.
            Assert.Equal(new[] { F.YUV8_UYV, X, F.YCbCr8, X },
                new[] { f(C.YUV, 8), f(C.YUV, 7), f(C.YCbCr, 8), f(C.HSI, 8) });
        }

        [Fact]
        public void BoundedPairsRejectCrossedBounds()
        {
            var fe = new FeatureExtent(2, 0, 5, 0);
            // Left above right is refused in the constructor and in the setters, as is a bottom
            // below the top of 0.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FeatureExtent(5, 0, 2, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => fe.Left = 6);
            Assert.Throws<ArgumentOutOfRangeException>(() => fe.Bottom = -1);
            // Right must be raised first, since Left = 10 would exceed the old right of 5. Width
            // counts inclusively: 15 - 10 + 1 = 6.
            fe.Right = 15;
            fe.Left = 10;
            Assert.Equal(6, fe.Width);
            Assert.Throws<ArgumentException>(() => new ValueRange<double>(1, 0));
            var r = new ValueRange<double>(0, 10);
            Assert.Throws<ArgumentException>(() => r.Min = 11);
            // The same order holds for ValueRange: raise Max before Min. Max below Min throws, and
            // == compares the bounds.
            r.Max = 30;
            r.Min = 20;
            Assert.Throws<ArgumentException>(() => r.Max = 5);
            Assert.True(r == new ValueRange<double>(20, 30));
        }
    }
}
