using System.Runtime.InteropServices;
using System.Threading;
namespace CVRINGBUFFERLib
{
    internal sealed partial class _DCVringbufferEvents_EventProvider
    {
        /// <summary>
        /// Unadvises every sink still attached and releases the connection point, leaving the
        /// provider as before the first add. Called by Dispose.
        /// </summary>
        private void ReleaseAllSinks()
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    foreach (_DCVringbufferEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
