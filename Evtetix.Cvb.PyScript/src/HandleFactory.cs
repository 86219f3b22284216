/*
 * Builds a managed wrapper object of a requested type around a native handle. Create checks both
 * arguments, then looks the type up in a fixed table of node and device constructors. If the type
 * is not in the table, it uses reflection to find a constructor taking one IntPtr, and it throws
 * NotSupportedException when neither works.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Evtetix.Cvb.Driver;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.PyScript
{
    internal static class HandleFactory
    {
        /// <summary>
        /// Lookup matches the exact type only, so an unlisted subclass of Node goes to the
        /// reflection path. Node wrappers get null as their first argument, and GenICamDevice gets
        /// an empty string as its second.
        /// </summary>
        private static readonly Dictionary<Type, Func<IntPtr, object>> _map =
            new Dictionary<Type, Func<IntPtr, object>>
            {
                { typeof(BooleanNode),       h => new BooleanNode(null,h) },
                { typeof(CategoryNode),      h => new CategoryNode(null,h) },
                { typeof(EnumEntryNode),     h => new EnumEntryNode(null,h) },
                { typeof(EnumerationNode),   h => new EnumerationNode(null,h) },
                { typeof(IntRegNode),        h => new IntRegNode(null,h) },
                { typeof(IntegerNode),       h => new IntegerNode(null,h) },
                { typeof(FloatNode),         h => new FloatNode(null,h) },
                { typeof(CommandNode),       h => new CommandNode(null,h) },
                { typeof(RegisterNode),      h => new RegisterNode(null,h) },
                { typeof(StringNode),        h => new StringNode(null,h) },
                { typeof(StringRegNode),     h => new StringRegNode(null,h) },
                { typeof(PortNode),          h => new PortNode(null,h) },
                { typeof(Node),              h => new Node(null,h) },
                { typeof(GenICamDevice),     h => new GenICamDevice(h,string.Empty) },
            };

        public static object Create(Type t, IntPtr handle)
        {
            if (t == null) throw new ArgumentNullException(nameof(t));
            if (handle == IntPtr.Zero) throw new ArgumentException("Null native handle.", nameof(handle));

            // Table entries take priority even when the type also has its own IntPtr constructor.
            if (_map.TryGetValue(t, out var f))
                return f(handle);

            // fallback: any instance constructor taking a single native handle
            var ctor = t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                                        null, new[] { typeof(IntPtr) }, null);
            // Non-public constructors are accepted too, and an exception thrown inside one
            // surfaces wrapped in a TargetInvocationException.
            if (ctor != null)
                return ctor.Invoke(new object[] { handle });

            throw new NotSupportedException($"Cannot construct {t.FullName} from native handle.");
        }
    }
}
