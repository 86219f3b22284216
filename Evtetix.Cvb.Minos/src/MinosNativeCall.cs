namespace Evtetix.Cvb.Minos {
    using System;
    using System.IO;

    /// <summary>
    /// Provides helper methods for native calls to Minos
    /// </summary>
    internal static class MinosNativeCall {
        /// <summary>
        /// Ensures the result of a native MinosLib function call indicates success; throws a CvbException otherwise.
        /// </summary>
        /// <param name="succeeded">true if the native MinosLib function call succeeded; otherwise false.</param>
        internal static void EnsureSuccess(bool succeeded) {
            // The native result is boolean only, so the exception carries no detail about the
            // cause.
            if(!succeeded) {
                throw new CvbException("A native Minos operation failed.");
            }
        }

        /// <summary>
        /// Ensures the pointer returned from a native MinosLib function call is valid; throws a CvbException otherwise.
        /// </summary>
        /// <param name="handle">The pointer returned from the native MinosLib function call.</param>
        internal static void EnsureValidHandle(IntPtr handle) {
            // IntPtr.Zero is the only handle value treated as invalid.
            if(handle == IntPtr.Zero) {
                throw new CvbException("A native Minos operation did not return a valid handle.");
            }
        }

        /// <summary>
        /// Ensures the size returned from a native MinosLib function call is a positive number; throws an InvalidDataException otherwise.
        /// </summary>
        /// <param name="size">The size returned from the native MinosLib function call.</param>
        /// <param name="serializedObjectName">The name of the serialized object; used in the InvalidDataException messsage.</param>
        internal static long EnsurePositiveSize(long size, string serializedObjectName) {
            // Zero counts as invalid, as well as negative values. The size is returned so the call
            // can be used inline.
            if(size <= 0) {
                throw new InvalidDataException("The serialized " + serializedObjectName + " has an invalid size.");
            }
            return size;
        }
    }
}
