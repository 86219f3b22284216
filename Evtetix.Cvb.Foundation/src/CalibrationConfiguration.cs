/*
 * Wraps a native calibration-configuration object and exposes its settings as properties. Each
 * property getter and setter calls a CVMetricLib function on Handle and throws a CvbException when
 * the returned code is negative. The two static factories copy 12 reference points and the top
 * base plane distance of an AQS12Piece into a native create call (intrinsic or extrinsic), wrap
 * the resulting handle, and then set Model to SpecificTransformationParameters and
 * EstimateEncoderStep to true. CalculateCorrectionOfLaserPlaneInclination holds no state of its
 * own and is derived from Model. Dispose raises ObjectDisposing before it releases the handle.
 */
using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
    public class CalibrationConfiguration : INativeHandle, IDisposable
    {
        /// <summary>
        /// Owns the native object; every property reads Handle from it, so a property used after
        /// Dispose works on an invalid handle.
        /// </summary>
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Model casts these values to and from int when talking to the native library, so the
        /// numbers themselves are what is stored.
        /// </summary>
        public enum ExtrinsicCalibrationModel
        {
            None = 0,
            AffineMatrix = 1,
            SpecificTransformationParameters = 2,
        }

        public bool CalculateHomography
        {
            get
            {
                bool returnValue;

                var ret = CVMetricLib.AQS12CalConfigGetCalculateHomography(Handle, out returnValue);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error getting calculate homography setting");

                return returnValue;
            }
            set
            {
                var ret = CVMetricLib.AQS12CalConfigSetCalculateHomography(Handle, value);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error setting calculate homography setting");
            }
        }
        public bool CalculateCorrectionOfLaserPlaneInclination
        {
            // Returns true for any model other than None, so AffineMatrix also reports true even
            // though the setter only ever writes SpecificTransformationParameters.
            get { return Model != ExtrinsicCalibrationModel.None; }
            set
            {
                // Setting true writes two native settings, Model first and then
                // EstimateEncoderStep; setting false only resets Model and leaves
                // EstimateEncoderStep as it was.
                if (value)
                {
                    Model = ExtrinsicCalibrationModel.SpecificTransformationParameters;
                    EstimateEncoderStep = true;
                }
                else
                {
                    Model = ExtrinsicCalibrationModel.None;
                }
            }
        }
        public ExtrinsicCalibrationModel Model
        {
            get
            {
                int returnValue;

                var ret = CVMetricLib.AQS12CalConfigGetExtrinsicTransformationModel(Handle, out returnValue);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error getting extrinsic calibration model");

                // The cast is unchecked, so a native value outside 0 to 2 comes back as an unnamed
                // enum value.
                return (ExtrinsicCalibrationModel)returnValue;
            }
            set
            {
                var ret = CVMetricLib.AQS12CalConfigSetExtrinsicTransformationModel(Handle, (int)value);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error setting extrinsic calibration model");
            }
        }
        public bool EstimateEncoderStep
        {
            get
            {
                bool returnValue;

                var ret = CVMetricLib.AQS12CalConfigGetCalculateEncoderStep(Handle, out returnValue);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error getting flag for encoder step estimation");

                return returnValue;
            }
            set
            {
                var ret = CVMetricLib.AQS12CalConfigSetCalculateEncoderStep(Handle, value);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, "Error setting flag for encoder step estimation");
            }
        }

        public static CalibrationConfiguration FromAQS12Piece(AQS12Piece piece)
        {
            if (piece == null)
                throw new ArgumentNullException(nameof(piece));

            var refPoints = new Point3Dd[12];
            // Array.Copy throws if ReferencePoints holds fewer than 12 points, and any points
            // beyond the first 12 are ignored.
            Array.Copy(piece.ReferencePoints, refPoints, 12);
            // On a negative result the handle is never wrapped, so no instance exists to dispose.
            var ret = CVMetricLib.AQS12CreateIntrinsicCalConfig(refPoints, piece.TopBasePlaneDistance, out var handle);
            if (ret < 0)
                throw CvbException.FromCvbResult(ret, "Error creating calibration configuration");

            // The object initializer runs after the constructor, so both setters make native calls
            // on the new handle; if either throws, the instance never reaches the caller.
            return new CalibrationConfiguration(handle) {Model = ExtrinsicCalibrationModel.SpecificTransformationParameters, EstimateEncoderStep = true};
        }

        public static CalibrationConfiguration FromAQS12PieceExtrinsic(AQS12Piece piece)
        {
            if (piece == null)
                throw new ArgumentNullException(nameof(piece));

            var refPoints = new Point3Dd[12];
            Array.Copy(piece.ReferencePoints, refPoints, 12);
            // Differs from FromAQS12Piece only in the native create call; the defaults applied
            // afterwards are the same.
            var ret = CVMetricLib.AQS12CreateExtrinsicCalConfig(refPoints, piece.TopBasePlaneDistance, out var handle);
            if (ret < 0)
                throw CvbException.FromCvbResult(ret, "Error creating calibration configuration");

            return new CalibrationConfiguration(handle) { Model = ExtrinsicCalibrationModel.SpecificTransformationParameters, EstimateEncoderStep = true };
        }

        #region Object Disposing

        /// <summary>
        /// Raised at the start of Dispose while Handle is still valid, so handlers can still query
        /// the native object.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        #endregion

        #region Object Creation

        internal CalibrationConfiguration(IntPtr handle)
        {
            // Rejects a zero handle so that a wrapper never holds a null native object.
            if (handle == IntPtr.Zero)
                throw new ArgumentException("Invalid handle given", "handle");

            // Instanciate wrapper handle object
            _handle = new SafeCvbObjectHandle(handle);
        }

        #endregion

        #region ICvbObject Implementation

        ///<summary>
        ///The handle of the object.
        ///</summary>
        public IntPtr Handle => _handle.NativeHandle;

        /// <summary>
        /// Returns a boolean indicating whether the Handle is invalid.
        /// </summary>
        public bool IsDisposed => _handle.IsInvalid;

        /// <summary>
        /// Only the disposing path releases the handle; when called from the finalizer it does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Dispose();
            }
        }

        ~CalibrationConfiguration()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            try
            {
                // Exceptions from handlers are swallowed so that the handle is still released
                // below.
                ObjectDisposing?.Invoke(this);
            }
            catch
            {
                // ignored
            }

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
