/*
 * Base for integer nodes that reads and writes the native node value as Int64, and exposes
 * increment, range and number representation from native node info.
 */
namespace Evtetix.Cvb.GevServer
{
    using Evtetix.Cvb.GenApi;
    using System;

    public abstract class IntegerBaseNode : SelectorNode, IConfigurableIntegerBaseNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerBaseNode"/> class from a <see cref="GevServerLib"/> handle.
        /// </summary>
        /// <param name="handle">The native handle.</param>
        internal IntegerBaseNode(IntPtr handle)
            : base(handle)
        { }

        public long Increment => GetInfoAsInteger(GevServerLib.NodeInfo.Increment);

        public long Max => GetInfoAsInteger(GevServerLib.NodeInfo.Max);

        public long Min => GetInfoAsInteger(GevServerLib.NodeInfo.Min);

        public NumberRepresentation Representation
        {
            // The stored integer is cast directly to NumberRepresentation, and the setter writes
            // the enum's numeric value back.
            get => (NumberRepresentation)GetInfoAsInteger(GevServerLib.NodeInfo.NumberRepresentation);
            set => SetInfo(GevServerLib.NodeInfo.NumberRepresentation, (Int64)value);
        }

        /// <summary>
        /// Always empty; no unit is read from the native node.
        /// </summary>
        public string Unit => String.Empty;

        public Int64 Value
        {
            get => Native.Call<Int64>(this,
                (IntPtr handle, out Int64 value) => GevServerLib.GetNodeValue(handle, out value));
            set => Native.Call(this, (handle) => GevServerLib.SetNodeValue(handle, value));
        }

        /// <inheritdoc/>
        public override void FromString(string value)
        {
            // Int64.Parse uses the current culture and throws FormatException or OverflowException
            // on bad text, such as "1e3" or a number above Int64.MaxValue, before the native value
            // is touched.
            Value = Int64.Parse(value);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
