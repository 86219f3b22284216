/*
 * Disposable wrapper around a native handle that raises ObjectDisposing and reports whether it is
 * disposed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Evtetix.Cvb;

namespace Evtetix.Cvb
{
    public interface INativeHandle: IDisposable
    {
        event NativeHandleEventDelegate ObjectDisposing;
        IntPtr Handle { get; }
        bool IsDisposed { get; }
    }
}
