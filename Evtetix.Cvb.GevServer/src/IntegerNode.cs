/*
 * Wraps a native integer node whose value, minimum, maximum and increment can each be either a
 * fixed number or a link to another integer node. Each Config getter first asks the native side
 * for a node linked under the matching info key and, when there is none, falls back to the plain
 * numeric property of the same name. Each setter writes either the node or the number under that
 * key; only ValueConfig sends a number through the Value property instead of SetInfo. The explicit
 * interface members convert between the configurable-interface variant and the concrete-node
 * variant, so both views read and write the same native data.
 */
namespace Evtetix.Cvb.GevServer
{
    using Cvb.GenApi;
    using Cvb.Runtime.InteropServices;
    using System;

    /// <summary>* 
    /// Type: Integer node
    /// <P>
    /// Interface: IInteger
    /// An integer node whose value, minimum, maximum and increment are either given directly or taken from other integer nodes.
    /// </P>
    /// </summary>
    public class IntegerNode : IntegerBaseNode, IConfigurableIntegerNode, IHasValueConfig<IntegerBaseNode, long>
    {
        /// <summary>
        /// Uses ParseName and ParseNamespace to split the one combined string, then chains to the
        /// two-argument constructor.
        /// </summary>
        public IntegerNode(string name) : this(ParseName(name), ParseNamespace(name))
        {
        }


        /// <summary>
        /// StringUtilities.UnmanagedStringCall picks the wide-character or the narrow-character
        /// native create call; the name passes through EnsureNodeNameOnly first, and the returned
        /// handle goes to the handle constructor.
        /// </summary>
        public IntegerNode(string name, Namespace nameSpace)
            : this(StringUtilities.UnmanagedStringCall(
                  () => GevServerLib.CreateIntegerNodeW(EnsureNodeNameOnly(name), nameSpace),
                  () => GevServerLib.CreateIntegerNode(EnsureNodeNameOnly(name), nameSpace)))
        {
        }

        /// <summary>
        /// Wraps an already existing native handle; both public constructors end here after the
        /// native node is created.
        /// </summary>
        internal IntegerNode(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Converts in both directions so the interface view shares storage with the public
        /// IncrementConfig.
        /// </summary>
        ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableIntegerNode.IncrementConfig
        {
            get => IncrementConfig.ToVariant<IConfigurableIntegerBaseNode, long>();
            set => IncrementConfig = value.ToVariant<IntegerBaseNode, long>();
        }
        public virtual ValueVariant<IntegerBaseNode, long> IncrementConfig
        {
            get
            {
                // GetInfoAs yields null when no node is linked under Increment. In that case the
                // numeric Increment is returned as a number variant, for example one holding 4;
                // otherwise the variant holds the linked node.
                var iNode = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.Increment);
                return iNode != null ? (ValueVariant<IntegerBaseNode, long>)iNode : Increment;
            }
            set
            {
                // An empty variant is rejected before anything is written, so the native info
                // stays as it was.
                if (!value.IsSet)
                {
                    throw new ArgumentException("No value in variant");
                }
                // IsT1 means the variant holds a node, which gets linked; otherwise AsT2 gives the
                // fixed number.
                if (value.IsT1)
                {
                    SetInfo(GevServerLib.NodeInfo.Increment, value.AsT1());
                }
                else
                {
                    SetInfo(GevServerLib.NodeInfo.Increment, value.AsT2());
                }
            }
        }
        /// <summary>Gets the current access mode of the node.</summary>
        protected override AccessMode GetAccessMode() => NodeExtensions.GetAccessModeOn<IntegerBaseNode, long>(this);
        /// <summary>Gets the current cache mode of the node.</summary>
        protected override CacheMode GetCacheMode() => NodeExtensions.GetCacheModeOn<IntegerBaseNode, long>(this);
        protected override TimeSpan GetPollingTime() => NodeExtensions.GetPollingTimeOn<IntegerBaseNode, long>(this);
        ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableIntegerNode.MaxConfig
        {
            get => MaxConfig.ToVariant<IConfigurableIntegerBaseNode, long>();
            set => MaxConfig = value.ToVariant<IntegerBaseNode, long>();
        }
        public virtual ValueVariant<IntegerBaseNode, long> MaxConfig
        {
            get
            {
                // Same lookup as IncrementConfig: a linked Max node wins over the numeric Max.
                var iNode = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.Max);
                return iNode != null ? (ValueVariant<IntegerBaseNode, long>)iNode : Max;
            }
            set
            {
                // An empty variant throws and leaves the stored maximum untouched.
                if (!value.IsSet)
                {
                    throw new ArgumentException("No value in variant");
                }
                if (value.IsT1)
                {
                    SetInfo(GevServerLib.NodeInfo.Max, value.AsT1());
                }
                else
                {
                    SetInfo(GevServerLib.NodeInfo.Max, value.AsT2());
                }
            }
        }
        ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableIntegerNode.MinConfig
        {
            get => MinConfig.ToVariant<IConfigurableIntegerBaseNode, long>();
            set => MinConfig = value.ToVariant<IntegerBaseNode, long>();
        }
        public virtual ValueVariant<IntegerBaseNode, long> MinConfig
        {
            get
            {
                // A linked Min node wins; without one the numeric Min is returned.
                var iNode = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.Min);
                return iNode != null ? (ValueVariant<IntegerBaseNode, long>)iNode : Min;
            }
            set
            {
                if (!value.IsSet)
                {
                    throw new ArgumentException("No value in variant");
                }
                if (value.IsT1)
                {
                    SetInfo(GevServerLib.NodeInfo.Min, value.AsT1());
                }
                else
                {
                    SetInfo(GevServerLib.NodeInfo.Min, value.AsT2());
                }
            }
        }
        ValueVariant<IConfigurableIntegerBaseNode, long> IConfigurableIntegerNode.ValueConfig
        {
            get => ValueConfig.ToVariant<IConfigurableIntegerBaseNode, long>();
            set => ValueConfig = value.ToVariant<IntegerBaseNode, long>();
        }
        public virtual ValueVariant<IntegerBaseNode, long> ValueConfig
        {
            get
            {
                // A linked Value node wins; without one the current numeric Value is read.
                var iNode = GetInfoAs<IntegerBaseNode>(GevServerLib.NodeInfo.Value);
                return iNode != null ? (ValueVariant<IntegerBaseNode, long>)iNode : Value;
            }
            set
            {
                if (!value.IsSet)
                {
                    throw new ArgumentException("No value in variant");
                }
                if (value.IsT1)
                {
                    SetInfo(GevServerLib.NodeInfo.Value, value.AsT1());
                }
                else
                {
                    // Unlike the other three setters, a fixed number is written through the Value
                    // property, not through SetInfo under the Value key.
                    Value = value.AsT2();
                }
            }
        }
    }
}
