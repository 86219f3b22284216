/*
 * Holds three ints in declared order, so CreateOrGetContext can fill Major, Minor and Micro
 * through a ref.
 */
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.PyScript
{
    [StructLayout(LayoutKind.Sequential)]
    internal readonly struct InterpreterVersion
    {
        public int Major { get; }
        public int Minor { get; }
        public int Micro { get; }
    }
}
