/*
 * Delegate signature taking a buffer base pointer and a user data pointer.
 */
using System;

namespace Evtetix.Cvb
{
    internal delegate void FinalReleaseCallback(IntPtr pBufferBase, IntPtr pUserData);
}
