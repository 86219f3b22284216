/*
 * Receives the COM event calls for one subscription and passes them on to the delegate that the
 * event provider set. The provider makes one helper per added handler and sets the cookie and a
 * single delegate field on it. Each method skips the call when its delegate is null, so a helper
 * answers only the event it was made for.
 */
using System.Runtime.InteropServices;
namespace CVIMAGELib
{
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DCVimageEvents_SinkHelper : _DCVimageEvents
    {
        /// <summary>
        /// Holds the cookie returned by Advise, which the provider stores here and later passes to
        /// Unadvise. It stays 0 until then.
        /// </summary>
        public int m_dwCookie;
        public _DCVimageEvents_StartOfLineEventHandler m_StartOfLineDelegate;
        public _DCVimageEvents_EndOfLineEventHandler m_EndOfLineDelegate;
        public _DCVimageEvents_NextPixelEventHandler m_NextPixelDelegate;
        public _DCVimageEvents_CVCErrorEventHandler m_CVCErrorDelegate;
        public _DCVimageEvents_ImageSnapedEventHandler m_ImageSnapedDelegate;
        public _DCVimageEvents_ImageUpdatedEventHandler m_ImageUpdatedDelegate;

        public void StartOfLine(int a, ref bool b)
        {
            if (this.m_StartOfLineDelegate != null)
            {
                // b is passed by ref, so a value the handler assigns goes back to whoever raised
                // StartOfLine.
                this.m_StartOfLineDelegate(a, ref b);
            }
        }

        public void EndOfLine(int a, ref bool b)
        {
            if (this.m_EndOfLineDelegate != null)
            {
                this.m_EndOfLineDelegate(a, ref b);
            }
        }

        public void NextPixel(int a, int b, int c, ref int d, ref bool e)
        {
            if (this.m_NextPixelDelegate != null)
            {
                // d and e are passed by ref in the same way, and the handler's assignments flow
                // back to the caller.
                this.m_NextPixelDelegate(a, b, c, ref d, ref e);
            }
        }

        public void CVCError(ErrorCode a, string b, ref bool c)
        {
            if (this.m_CVCErrorDelegate != null)
            {
                this.m_CVCErrorDelegate(a, b, ref c);
            }
        }

        public void ImageSnaped()
        {
            if (this.m_ImageSnapedDelegate != null)
            {
                this.m_ImageSnapedDelegate();
            }
        }

        public void ImageUpdated()
        {
            if (this.m_ImageUpdatedDelegate != null)
            {
                this.m_ImageUpdatedDelegate();
            }
        }

        /// <summary>
        /// The constructor is internal, so helpers come from the provider's add methods. The
        /// assignments repeat the default field values.
        /// </summary>
        internal _DCVimageEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_StartOfLineDelegate = null;
            this.m_EndOfLineDelegate = null;
            this.m_NextPixelDelegate = null;
            this.m_CVCErrorDelegate = null;
            this.m_ImageSnapedDelegate = null;
            this.m_ImageUpdatedDelegate = null;
        }
    }
}
