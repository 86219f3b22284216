/*
 * Wraps native calls that report status as an int. Each helper first rejects a null or disposed
 * wrapper, then runs the delegate, and turns a negative result into a CvbException carrying the
 * library's last error text. The generic form returns the delegate's out value only when the call
 * succeeded.
 */
using Evtetix.Cvb.Foundation.PInvoke;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using System;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    internal static class NativeExtensions
    {
        #region Methods

        public static void NativeCall(this INativeHandle wrapper, StandardProcessingFunctionVoid action)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            if (wrapper.IsDisposed)
            {
                throw new ObjectDisposedException(wrapper.GetType().Name);
            }

            var result = action();
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, OpcUaLib.GetLastErrorText());
            }
        }

        public static TOut NativeCall<TOut>(this INativeHandle wrapper, StandardProcessingFunction1<TOut> action)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            if (wrapper.IsDisposed)
            {
                throw new ObjectDisposedException(wrapper.GetType().Name);
            }

            // Assigned by the delegate and discarded when the result is negative.
            TOut output;
            var result = action(out output);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, OpcUaLib.GetLastErrorText());
            }

            return output;
        }

        #endregion Methods
    }
}
