namespace CVDIGIOLib {
    
    internal sealed partial class _DCVdigIOEvents_EventProvider {
        
        /// <summary>
        /// Unadvises every sink still attached and releases the connection point, leaving the
        /// provider as before the first add. Called by Dispose.
        /// </summary>
        private void ReleaseAllSinks() {
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_aEventSinkHelpers != null)) {
                    foreach (_DCVdigIOEvents_SinkHelper helper in this.m_aEventSinkHelpers) {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
