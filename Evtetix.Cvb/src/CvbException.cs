using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Exception raised for a failed native call. The native result code is kept as
    /// <see cref="ExternalException.ErrorCode"/> and <see cref="NativeErrorCode"/>.
    /// </summary>
    [Serializable]
    public class CvbException : ExternalException
    {
        public CvbException(string message)
            : base(message)
        {
        }

        public CvbException(string message, int errorCode)
            : base(message, errorCode)
        {
        }

        /// <summary>
        /// The native result code (negative on failure).
        /// </summary>
        public int NativeErrorCode
        {
            get { return ErrorCode; }
        }

        /// <summary>
        /// Creates the exception for a native result code.
        /// </summary>
        public static CvbException FromCvbResult(int result)
        {
            return FromCvbResult(result, null);
        }

        /// <summary>
        /// Creates the exception for a native result code with a message.
        /// </summary>
        public static CvbException FromCvbResult(int result, string message)
        {
            var text = string.Format("Native error 0x{0:X8}", result);
            return new CvbException(string.IsNullOrEmpty(message) ? text : message + " (" + text + ")", result);
        }
    }
}
