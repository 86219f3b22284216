/*
 * Handler type for CVCError; Continue is passed by reference so that handlers can change it.
 */
using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    [ComVisible(false)]
    public delegate void _DCVringbufferEvents_CVCErrorEventHandler(ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorString, ref bool Continue);
}
