/*
 * Wraps a floating point node. Value goes through the native float getter and setter, while Min,
 * Max, Representation and Unit come from node info queries. Increment is queried directly so that
 * one specific result code can yield NaN instead of an exception.
 */
using System;
using Evtetix.Cvb.Properties;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Represents a floating point node.
    /// </summary>
    public class FloatNode : ValueNode, IFloatNode
    {
        /// <summary>
        /// Native result code that Increment maps to NaN; any other negative code throws.
        /// </summary>
        private const int FeatureNotAvailableResult = -2147483629;

        internal FloatNode(NodeMap parent, IntPtr handle) : base(parent, handle)
        {
        }

        /// <inheritdoc />
        public double Value
        {
            get => NativeCall<double>(GetNativeValue);
            set => NativeCall(() => GenApiLib.NSetAsFloat(Handle, value));
        }

        /// <inheritdoc />
        public double Min => GetInfoAsFloat(NodeInfo.Min);

        /// <inheritdoc />
        public double Max => GetInfoAsFloat(NodeInfo.Max);

        /// <inheritdoc />
        public double Increment
        {
            get
            {
                // The disposal check is made here because this getter does not use NativeCall and
                // calls the native library directly.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                double value;
                var result = GenApiLib.NInfoAsFloat(Handle, 5, out value);
                if (result < 0)
                {
                    if (result == FeatureNotAvailableResult)
                    {
                        return double.NaN;
                    }
                    // Carries the native code together with the last error message from the system
                    // info.
                    throw CvbException.FromCvbResult(result, Utilities.SystemInfo.GetLastErrorMessage());
                }
                return value;
            }
        }

        /// <inheritdoc />
        public NumberRepresentation Representation => (NumberRepresentation)GetInfoAsInt(NodeInfo.Representation);

        /// <inheritdoc />
        public string Unit => GetInfoAsString(NodeInfo.Unit);

        /// <summary>
        /// Casts the NodeInfo selector to the int the native call takes.
        /// </summary>
        internal double GetInfoAsFloat(NodeInfo command)
            => NativeCall<double>((out double value) => GenApiLib.NInfoAsFloat(Handle, (int) command, out value));

        private int GetNativeValue(out double value) => GenApiLib.NGetAsFloat(Handle, out value);
    }
}
