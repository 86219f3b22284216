/*
 * Exposes a floating-point node of the GevServer GenApi tree whose increment, maximum, minimum and
 * value can each be either a fixed double or a link to another float node. Each *Config getter
 * first asks the native node for a linked node and falls back to the plain number when none is
 * set. Each setter stores whichever alternative the variant holds. The explicit interface members
 * only convert between the interface-typed variant and the concrete FloatBaseNode variant, then
 * delegate to the public property, so the logic lives in one place.
 */
namespace Evtetix.Cvb.GevServer
{
    using Evtetix.Cvb.GenApi;
    using Evtetix.Cvb.Runtime.InteropServices;
    using System;
    using System.Linq;

    /// <summary>
    /// Wraps node accessible by GevServer genapi.
    /// </summary>
    public class FloatNode : FloatBaseNode, IConfigurableFloatNode, IHasValueConfig<FloatBaseNode, double>
    {
        /// <summary>
        /// Creates a new <see cref="FloatNode"/> and registers it to <see cref="Namespace.Standard"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        public FloatNode(string name)
            : this(ParseName(name), ParseNamespace(name))
        { }

        /// <summary>
        /// Creates a new <see cref="FloatNode"/>.
        /// </summary>
        /// <param name="name">The name of the node.</param>
        /// <param name="nameSpace">The <see cref="Namespace"/>.</param>
        public FloatNode(string name, Namespace nameSpace)
            : this(StringUtilities.UnmanagedStringCall<IntPtr>(
                         () => GevServerLib.CreateFloatNodeW(EnsureNodeNameOnly(name), nameSpace),
                         () => GevServerLib.CreateFloatNode(EnsureNodeNameOnly(name), nameSpace)))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatNode"/> class from a <see cref="GevServerLib"/> handle.
        /// </summary>
        /// <param name="handle">The native handle.</param>
        internal FloatNode(IntPtr handle)
            : base(handle)
        { }

        /// <summary>
        /// Converts to and from the interface-typed variant, so IConfigurableFloatNode callers
        /// share the concrete getter and setter below, including the check for an unset variant.
        /// </summary>
        ValueVariant<IConfigurableFloatBaseNode, double> IConfigurableFloatNode.IncrementConfig
        {
            get => IncrementConfig.ToVariant<IConfigurableFloatBaseNode, double>();
            set => IncrementConfig = value.ToVariant<FloatBaseNode, double>();
        }

        /// <seealso cref="P:IConfigurableFloatNode.IncrementConfig"/>
        public virtual ValueVariant<FloatBaseNode, double> IncrementConfig
        {
            get
            {
                // Asks the native node for a node linked as increment; a null result means the
                // increment is a plain number, so the inherited Increment value is wrapped in the
                // variant instead.
                var incrementNode = GetInfoAs<FloatBaseNode>(GevServerLib.NodeInfo.Increment);
                return incrementNode ?? (ValueVariant<FloatBaseNode, double>)Increment;
            }
            set
            {
                // An empty variant carries neither a node nor a number, so it is rejected with
                // ArgumentException before anything reaches the native layer.
                if (!value.IsSet)
                    throw new ArgumentException("No value in variant");

                // IsT1 means the variant holds a FloatBaseNode, which is linked as the increment;
                // otherwise the double is written as a fixed increment under the same info key.
                if (value.IsT1)
                    SetInfo(GevServerLib.NodeInfo.Increment, value.AsT1());
                else
                    SetInfo(GevServerLib.NodeInfo.Increment, value.AsT2());
            }
        }

        /// <inheritdoc/>
        protected override AccessMode GetAccessMode()
        {
            // Access mode, cache mode and polling time are all delegated to node helpers
            // parameterised with FloatBaseNode and double, the same pair the config variants use.
            return this.GetAccessModeOn<FloatBaseNode, double>();
        }

        /// <inheritdoc/>
        protected override CacheMode GetCacheMode()
        {
            return this.GetCacheModeOn<FloatBaseNode, double>();
        }

        /// <inheritdoc/>
        protected override TimeSpan GetPollingTime()
        {
            return this.GetPollingTimeOn<FloatBaseNode, double>();
        }

        /// <inheritdoc/>
        public double DisplayPrecision
        {
            // Reads and writes the DisplayPrecision info entry directly on the native handle
            // through Native.Call; there is no linked-node alternative here.
            get => Native.Call<double>(this, (IntPtr handle, out double value) =>
                GevServerLib.GetNodeInfo(handle, GevServerLib.NodeInfo.DisplayPrecision, out value));
            set => Native.Call(this, (handle) =>
                GevServerLib.SetNodeInfo(handle, GevServerLib.NodeInfo.DisplayPrecision, value));
        }

        ValueVariant<IConfigurableFloatBaseNode, double> IConfigurableFloatNode.MaxConfig
        {
            get => MaxConfig.ToVariant<IConfigurableFloatBaseNode, double>();
            set => MaxConfig = value.ToVariant<FloatBaseNode, double>();
        }

        /// <seealso cref="P:IConfigurableFloatNode.MaxConfig"/>
        public virtual ValueVariant<FloatBaseNode, double> MaxConfig
        {
            get
            {
                var maxNode = GetInfoAs<FloatBaseNode>(GevServerLib.NodeInfo.Max);
                // Same fallback as IncrementConfig: a linked maximum node wins, otherwise the
                // inherited Max number is returned.
                return maxNode ?? (ValueVariant<FloatBaseNode, double>)Max;
            }
            set
            {
                if (!value.IsSet)
                    throw new ArgumentException("No value in variant");

                if (value.IsT1)
                    SetInfo(GevServerLib.NodeInfo.Max, value.AsT1());
                else
                    SetInfo(GevServerLib.NodeInfo.Max, value.AsT2());
            }
        }

        ValueVariant<IConfigurableFloatBaseNode, double> IConfigurableFloatNode.MinConfig
        {
            get => MinConfig.ToVariant<IConfigurableFloatBaseNode, double>();
            set => MinConfig = value.ToVariant<FloatBaseNode, double>();
        }

        /// <seealso cref="P:IConfigurableFloatNode.MinConfig"/>
        public virtual ValueVariant<FloatBaseNode, double> MinConfig
        {
            get
            {
                var minNode = GetInfoAs<FloatBaseNode>(GevServerLib.NodeInfo.Min);
                // A linked minimum node wins, otherwise the inherited Min number is returned.
                return minNode ?? (ValueVariant<FloatBaseNode, double>)Min;
            }
            set
            {
                if (!value.IsSet)
                    throw new ArgumentException("No value in variant");

                if (value.IsT1)
                    SetInfo(GevServerLib.NodeInfo.Min, value.AsT1());
                else
                    SetInfo(GevServerLib.NodeInfo.Min, value.AsT2());
            }
        }

        ValueVariant<IConfigurableFloatBaseNode, double> IConfigurableFloatNode.ValueConfig
        {
            get => ValueConfig.ToVariant<IConfigurableFloatBaseNode, double>();
            set => ValueConfig = value.ToVariant<FloatBaseNode, double>();
        }

        /// <seealso cref="P:IConfigurableFloatNode.ValueConfig"/>
        public virtual ValueVariant<FloatBaseNode, double> ValueConfig
        {
            get
            {
                var valueNode = GetInfoAs<FloatBaseNode>(GevServerLib.NodeInfo.Value);
                // A linked value node wins; without one, the current Value of this node is
                // returned as the number alternative.
                return valueNode ?? (ValueVariant<FloatBaseNode, double>)Value;
            }
            set
            {
                if (!value.IsSet)
                    throw new ArgumentException("No value in variant");

                // Unlike the other config setters, a plain double is not stored as node info but
                // written as the node's current Value; only a FloatBaseNode is linked through
                // SetInfo.
                if (value.IsT1)
                    SetInfo(GevServerLib.NodeInfo.Value, value.AsT1());
                else
                    Value = value.AsT2();
            }
        }
    }
}
