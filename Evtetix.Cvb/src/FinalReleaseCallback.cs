/*
 * Delegate signature receiving a buffer base pointer and a user data pointer.
 */
using System;

namespace Evtetix.Cvb
{
    delegate void FinalReleaseCallback(IntPtr pBufferBase, IntPtr pUserData);
}
