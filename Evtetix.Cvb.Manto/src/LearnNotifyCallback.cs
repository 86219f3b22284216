/*
 * Signature of the native callback that reports learning progress; its bool result is marshalled
 * as one byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    [return: MarshalAs(UnmanagedType.U1)]
    internal delegate bool LearnNotifyCallback(
        [In] IntPtr pPrivate,
        [In] LearnNotifyData notifyRec);
}
