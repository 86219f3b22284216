/*
 * Sink object handed to Advise. The COM object calls its _DCVringbufferEvents methods, and each
 * one forwards to the single delegate stored on the sink, or does nothing when that delegate is
 * null.
 */
using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _DCVringbufferEvents_SinkHelper : _DCVringbufferEvents
    {
        public void CVCError(ErrorCode errorCode, string errorString, ref bool continueFlag)
        {
            if (m_CVCErrorDelegate != null)
            {
                // continueFlag is passed on by reference, so a change made by the handler reaches
                // the COM caller.
                m_CVCErrorDelegate(errorCode, errorString, ref continueFlag);
            }
        }
        public void ImageUpdated()
        {
            if (m_ImageUpdatedDelegate != null)
            {
                m_ImageUpdatedDelegate();
            }
        }
        internal _DCVringbufferEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_CVCErrorDelegate = null;
            m_ImageUpdatedDelegate = null;
        }
        public _DCVringbufferEvents_CVCErrorEventHandler m_CVCErrorDelegate;
        public _DCVringbufferEvents_ImageUpdatedEventHandler m_ImageUpdatedDelegate;
        /// <summary>
        /// Cookie returned by Advise; it is needed to Unadvise this sink.
        /// </summary>
        public int m_dwCookie;
    }
}
