namespace Evtetix.Cvb.Polimago.Training
{
    using System;
    using System.Text;

    /// <summary>
    /// Training exception class.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class PolimagoFactoryException : Exception
    {
        internal PolimagoFactoryException( int errorCode ) : base( GetErrorMessage( errorCode ) )
        {
            // The raw code is cast without checking it. A code with no named member keeps its
            // numeric value.
            ErrorCode = ( PolimagoTrainingError )errorCode;
        }

        internal static string GetErrorMessage( int errorCode )
        {
            UIntPtr actualSize = UIntPtr.Zero;
            // First call passes no buffer and only asks for the required length in actualSize.
            PolimagoLib.PMGetErrormessage( errorCode, null, ref actualSize );
            // One extra character makes room for the terminating null. For example, a reported
            // length of 42 gives a capacity of 43.
            StringBuilder sb = new StringBuilder( ( int )actualSize.ToUInt32() + 1 );
            actualSize = new UIntPtr( ( uint )sb.Capacity );
            // Second call passes the real capacity so the native side writes no more than the
            // buffer holds.
            PolimagoLib.PMGetErrormessage( errorCode, sb, ref actualSize );
            return sb.ToString();
        }

        internal PolimagoTrainingError ErrorCode { get; private set; }

        /// <summary>
        /// Error code enumeration.
        /// </summary>
        internal enum PolimagoTrainingError
        {
            /// <summary>
            /// Values are the native return codes and must match them exactly. They are not
            /// contiguous, and the declaration order does not follow them.
            /// </summary>
            OK = 0,

            /// <summary>
            /// Inconsistent access on the RO- and RW- part in the classifier descriptor.
            /// </summary>
            BadAccessForSearchTraining = -1,

            /// <summary>
            /// Image dimensions in image list are not uniform.
            /// </summary>
            ImageDimensionMismatch = -2,

            /// <summary>
            /// Prelearning files seem not compatible with given training parameters.
            /// </summary>
            InconsistentFeaturemap = -4,

            /// <summary>
            /// Error in the internal use of bad invariance specification.
            /// </summary>
            BadInvarianceType = -5,
            
            /// <summary>
            /// Inconsistent access on the RO- and RW- part in the classifier descriptor.
            /// </summary>
            AccessVsUsageMismatch = -6,

            /// <summary>
            /// Inconsistent access on the RO- and RW- part in the classifier descriptor.
            /// </summary>
            BadAccess = -13,

            /// <summary>
            /// Regression problem in classifier feature estimation.
            /// </summary>
            RegressionError = -7,

            /// <summary>
            /// Internal error creating classifier descriptor.
            /// </summary>
            CreateClfError = -8,

            /// <summary>
            /// HoldoutSet size must be 0 &lt;= size &lt;= ImageListSize.
            /// </summary>
            HoldoutTooSmall = -9,

            /// <summary>
            /// HoldoutSet size must be 0 &lt;= size &lt;= ImageListSize.
            /// </summary>
            HoldoutTooLarge = -10,

            /// <summary>
            /// PreprocessingError == Illegal character in PreProcessing-String.
            /// </summary>
            PreprocessingError = -11,

            /// <summary>
            /// A classname in a SIL could not be found in a Polimago classifier.
            /// </summary>
            ClassNotInClassifier = -12,
            
            GeneralError = -50
        }
    }
}
