/*
 * Declares the outgoing event interface that the COM object calls: ImageUpdated with no data, and
 * CVCError with an ErrorCode, a BSTR message and a Continue flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("1CFFF0EA-F846-4F4E-B90A-8F63B6C84BD5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DCVringbufferEvents
    {
        [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ImageUpdated();
        /// <summary>
        /// Continue is In/Out, so a value the handler writes goes back to the COM caller.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void CVCError([In] ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr), In] string ErrorString, [In, Out] ref bool Continue);
    }
}
