/*
 * Handler type for ImageUpdated; it takes no arguments and returns nothing.
 */
using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    [ComVisible(false)]
    public delegate void _DCVringbufferEvents_ImageUpdatedEventHandler();
}
