using System;
using Xunit;
using Core3D = Cvb.Core3D;

namespace Evtetix.Tests
{
    public class ClassicCore3DTests
    {
        private static readonly int InvalidPointer = global::Cvb.Error.CVC_ERROR(global::Cvb.Core.CvbError.InvalidPointer);
        private static readonly int IndexOutOfRange = global::Cvb.Error.CVC_ERROR(global::Cvb.Core.CvbError.IndexOutOfRange);

        [Fact]
        public void MatrixArgumentsAreCheckedBeforeTheNativeCall()
        {
            Assert.Equal(InvalidPointer, Core3D.CreateMatrixHCalibrator(null, out Core3D.CALIBRATOR calibrator));
            Assert.Null(calibrator);
            Assert.Equal(IndexOutOfRange, Core3D.CreateMatrixHCalibrator(new double[3, 4], out calibrator));
            Assert.Equal(IndexOutOfRange, Core3D.MultiplyMatrices(new double[3, 3], new double[3, 2], out double[,] r));
            Assert.Equal(new double[3, 3], r);
            Assert.Equal(IndexOutOfRange, Core3D.CreateTransformedPointCloud(null, new double[4, 3], out global::Cvb.Core.COMPOSITE cloud));
            Assert.Null(cloud);
        }

        [Fact]
        public void MalformedTransformationsThrow()
        {
            var noTranslation = new Core3D.Transformation { Matrix = new double[3, 3] };
            Assert.Throws<ArgumentException>(() => Core3D.CalibratorSetExtrinsicMatrix(null, noTranslation));
            Assert.Throws<ArgumentException>(() => Core3D.InvertTransformation(new Core3D.Transformation { Translation = new double[2], Matrix = new double[3, 3] }, out Core3D.Transformation _));
            Assert.Throws<ArgumentException>(() => Core3D.CreateTransformedPointCloud(null, noTranslation, out global::Cvb.Core.COMPOSITE _));
        }
    }
}
