using System;
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.GevServer
{
    /// <remarks>Generated wrapper for GevServerLib around node StringNode</remarks>
    /// <summary>
    /// Represents a node holding a string value.
    /// </summary>
    public class StringNode : ValueNode, IConfigurableStringNode, IHasValueConfig<StringNode, string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringNode"/> class.
        /// </summary>
        /// <param name="name">The name of the node to be created.</param>
        public StringNode(string name)
            : this(ParseName(name), ParseNamespace(name))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringNode"/> class.
        /// </summary>
        /// <param name="name">The name of the node to be created.</param>
        /// <param name="nameSpace">The namespace in which the specified node should be created.</param>
        public StringNode(string name, Namespace nameSpace)
            : this(StringUtilities.UnmanagedStringCall<IntPtr>(
                () => GevServerLib.CreateStringNodeExW(EnsureNodeNameOnly(name), nameSpace),
                () => GevServerLib.CreateStringNodeEx(EnsureNodeNameOnly(name), nameSpace)))
        {
        }

        /// <summary>
        /// Internal common initializing constructor.
        /// </summary>
        internal StringNode(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Delegates to the shared helper that reads the polling time from the native node;
        /// register-backed subclasses override this.
        /// </summary>
        protected override TimeSpan GetPollingTime()
        {
            return this.GetPollingTimeOn();
        }

        protected override AccessMode GetAccessMode()
        {
            return this.GetAccessModeOn();
        }

        protected override CacheMode GetCacheMode()
        {
            return this.GetCacheModeOn();
        }

        /// <summary>
        /// Explicit interface view of ValueConfig: converts between the interface-typed variant and
        /// the StringNode-typed one, so assigning a referred node that is not a StringNode throws
        /// InvalidCastException.
        /// </summary>
        ValueVariant<IConfigurableStringNode, string> IConfigurableStringNode.ValueConfig
        {
            get
            {
                // A variant holding a StringNode is viewed as IConfigurableStringNode; a static
                // string passes through unchanged.
                return ValueConfig.ToVariant<IConfigurableStringNode, string>();
            }

            set
            {
                ValueConfig = value.ToVariant<StringNode, string>();
            }
        }

        /// <summary>
        /// Gets or sets the ValueConfig property of the <see cref="StringNode"/>, which is the string value of the referred node if it has one, or the static string value.
        /// <para>Most nodes have fixed values written to the XML file (static values). Some nodes, however, may not have a static value but rather refer to another node, which can be an IntSwissKnifeNode (in the case of an IntegerNode), a FloatSwissKnifeNode (in the case of a FloatNode), or to another IntegerNode, FloatNode, or EnumerationNode. All nodes that could have an 'indirect' value also have a static value, which is used as the default if the indirect referred node doesn't exist.</para>
        /// </summary>
        public virtual ValueVariant<StringNode, string> ValueConfig
        {
            // A referred node takes precedence; the static Value is returned only when no node is
            // referenced.
            get
            {
                var pNode = GetInfoAs<StringNode>(GevServerLib.NodeInfo.Value);
                // The cast wraps the node in the T1 slot, while the fallback relies on the
                // implicit string conversion to fill the T2 slot.
                return pNode != null ? (ValueVariant<StringNode, string>)pNode : Value;
            }

            set
            {
                // An empty variant (for example a default struct or one after Reset) is rejected
                // rather than clearing the value.
                if (!value.IsSet)
                {
                    throw new ArgumentException("No value in variant");
                }

                // A referred node is stored as node info; a static string is written straight to
                // the node value.
                if (value.IsT1)
                {
                    SetInfo(GevServerLib.NodeInfo.Value, value.AsT1());
                }
                else
                {
                    Value = value.AsT2();
                }
            }
        }

        /// <exception cref="GenericException">Cvb function error.</exception>
        /// <remarks>Generated wrapper for GevServerLib function StringNodeGetValue,StringNodeGetValueW</remarks>
        /// <summary>
        /// Gets or Sets the value of this node.
        /// </summary>
        public string Value
        {
            get
            {
                // Reading goes through Native.Call, so a native error surfaces as an exception
                // rather than a status code.
                return Native.Call(this, (IntPtr handle, out string value) => GevServerLib.GetNodeValue(handle, out value));
            }

            set
            {
                // UnmanagedStringCall selects between the wide and the narrow native setter; both
                // receive the same managed string.
                Native.Call(this, (handle) => StringUtilities.UnmanagedStringCall<int>(
                    () => GevServerLib.SetNodeValueW(handle, value),
                    () => GevServerLib.SetNodeValue(handle, value)));
            }
        }

        /// <summary>
        /// Sets the value of this node from string.
        /// </summary>
        /// <param name="value">The value to be assigned.</param>
        public override void FromString(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current
        /// <see cref="StringNode"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current
        /// <see cref="StringNode"/>.</returns>
        public override string ToString()
        {
            return Value;
        }
    }
}
