/*
 * Reads and writes a node's register address, length, access mode, caching mode and polling time
 * through native node info. It also finds a node's effective access, cache and polling settings by
 * following its value configuration chain to the first node that passes a type test. The -On
 * methods fall back to ReadWrite, NoCache or zero when the chain has no such node.
 */
using System;

namespace Evtetix.Cvb.GevServer
{
    internal static class NodeExtensions
    {
        /// <summary>
        /// The address and length are returned exactly as native node info stores them, as 64-bit
        /// integers.
        /// </summary>
        public static Int64 GetAddress(this ValueNode node)
        {
            return node.GetInfoAsInteger(GevServerLib.NodeInfo.RegisterAddress);
        }

        public static Int64 GetLength(this ValueNode node)
        {
            return node.GetInfoAsInteger(GevServerLib.NodeInfo.RegisterLength);
        }

        public static GenApi.AccessMode GetAccessMode(ValueNode node)
        {
            // The stored integer is cast straight to the enum with no range check, so the enum's
            // numeric values must match those that native info uses.
            return (GenApi.AccessMode)node.GetInfoAsInteger(GevServerLib.NodeInfo.AccessMode);
        }

        public static void SetAccessMode(this ValueNode node, GenApi.AccessMode value)
        {
            node.SetInfo(GevServerLib.NodeInfo.AccessMode, (Int64)value);
        }

        public static GenApi.CacheMode GetCacheMode(ValueNode node)
        {
            return (GenApi.CacheMode)node.GetInfoAsInteger(GevServerLib.NodeInfo.CachingMode);
        }

        public static void SetCacheMode(this ValueNode node, GenApi.CacheMode value)
        {
            node.SetInfo(GevServerLib.NodeInfo.CachingMode, (Int64)value);
        }

        public static TimeSpan GetPollingTime(ValueNode node)
        {
            var time = node.GetInfoAsInteger(GevServerLib.NodeInfo.PollingTime);
            // Zero and negative stored values both read as TimeSpan.Zero; for example, 250 gives
            // 250 ms and -1 gives zero.
            return time > 0 ? TimeSpan.FromMilliseconds(time) : TimeSpan.Zero;
        }

        public static void SetPollingTime(this ValueNode node, TimeSpan value)
        {
            // Zero is stored as -1, which reads back as zero. Other values are cut to whole
            // milliseconds, so 1.7 ms is stored as 1.
            if (value == TimeSpan.Zero)
            {
                node.SetInfo(GevServerLib.NodeInfo.PollingTime, -1);
            }
            else
            {
                node.SetInfo(GevServerLib.NodeInfo.PollingTime, (Int64)value.TotalMilliseconds);
            }
        }

        public static GenApi.AccessMode GetAccessModeOn<TNode, TValue>(this IHasValueConfig<TNode, TValue> node)
            where TNode : ValueNode
        {
            // Only a register node ends the search for access mode. With no register in the chain,
            // the node counts as read-write.
            var terminalNode = (Node)GetTerminalRegisterNode(node);
            return (terminalNode != null) ? terminalNode.AccessMode : GenApi.AccessMode.ReadWrite;
        }

        public static GenApi.CacheMode GetCacheModeOn<TNode, TValue>(this IHasValueConfig<TNode, TValue> node)
            where TNode : ValueNode
        {
            var terminalNode = (Node)GetTerminalRegisterNode(node);
            return (terminalNode != null) ? terminalNode.CacheMode : GenApi.CacheMode.NoCache;
        }

        private static TNode GetTerminalRegisterNode<TNode, TValue>(IHasValueConfig<TNode, TValue> node)
            where TNode : ValueNode
        {
            return GetTerminalNode(node, n => n is GenApi.IRegisterNode);
        }

        public static TimeSpan GetPollingTimeOn<TNode, TValue>(this IHasValueConfig<TNode, TValue> node)
            where TNode : ValueNode
        {
            // Polling time also stops at a command node, so a chain ending in a command gives that
            // command's polling time.
            var terminalNode = (ValueNode)GetTerminalNode(node, n => n is GenApi.IRegisterNode || n is GenApi.ICommandNode);

            return (terminalNode != null) ? terminalNode.PollingTime : TimeSpan.Zero;
        }

        private static TNode GetTerminalNode<TNode, TValue>(IHasValueConfig<TNode, TValue> node, Func<TNode, bool> test)
            where TNode : ValueNode
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            if (test == null)
            {
                throw new ArgumentNullException(nameof(test));
            }

            // Only the T1 case of the value configuration, another node, is followed. Any other
            // case ends the search with null.
            var valueConfig = node.ValueConfig;

            if (valueConfig.IsT1)
            {
                var others = valueConfig.AsT1();

                if (test(others))
                {
                    return others;
                }
                else if (others is IHasValueConfig<TNode, TValue>)
                {
                    // Recursion continues with the same test, so every level of the chain is
                    // matched alike. A cyclic chain recurses without end.
                    return GetTerminalNode(others as IHasValueConfig<TNode, TValue>, test);
                }
            }

            return null;
        }
    }
}
