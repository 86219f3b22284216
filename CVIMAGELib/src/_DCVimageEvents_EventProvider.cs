/*
 * Connects the image control's COM connection point to .NET events. Each handler added for one of
 * the six events gets its own _DCVimageEvents_SinkHelper, which is advised on the connection point
 * and kept in m_aEventSinkHelpers together with its cookie. Init looks the connection point up on
 * the first add, using the container passed to the constructor. Removing a handler unadvises its
 * helper, and removing the last helper of any event releases the connection point and resets both
 * fields, so a later add starts over. Dispose unadvises whatever helpers remain, and every add,
 * remove and release runs under a lock on the provider.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
namespace CVIMAGELib
{
    internal sealed class _DCVimageEvents_EventProvider : _DCVimageEvents_Event, IDisposable
    {
        // Fields
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first add, and null again after the last helper is removed or after
        /// Dispose. The add methods test it to decide whether Init must run.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Set once by the constructor and kept for the provider's whole lifetime, so Init can look
        /// the connection point up again after a release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        // Methods
        private void Init()
        {
            // Looks up the connection point for the fixed GUID built below and starts an empty
            // helper list. It is called only from the add methods, under the lock, and only while
            // m_ConnectionPoint is null.
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = null;
            Guid eventsGuid = new Guid(new byte[] { 190, 0x2c, 0x63, 0xa9, 0xb9, 0x48, 0xd3, 0x11, 0x99, 14, 0, 0x60, 8, 0x2c, 0x35, 230 });
            // FindConnectionPoint is not declared PreserveSig, so a failing HRESULT is thrown as
            // an exception. In that case the assignment below never runs and m_ConnectionPoint
            // stays null.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            // Init creates a new list each time it runs. Any earlier list was already set to null
            // when the connection point was released.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Subscribes a StartOfLine handler. It makes sure the connection point exists, advises a
        /// new helper, records the cookie and delegate on that helper, and keeps the helper in the
        /// list. Adding the same handler twice advises two helpers, so the handler runs twice per
        /// event until it is removed twice.
        /// </summary>
        public void add_StartOfLine(_DCVimageEvents_StartOfLineEventHandler handler)
        {
            lock (this)
            {
                // Covers both the very first add and an add made after the last remove or Dispose
                // reset the fields.
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DCVimageEvents_SinkHelper helper = new _DCVimageEvents_SinkHelper();
                int cookie = 0;
                // Advise registers the helper with the COM object as an event sink. The cookie it
                // returns is the handle that Unadvise needs later.
                this.m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_StartOfLineDelegate = handler;
                // The list is how remove_StartOfLine and ReleaseAllSinks find the helper's cookie,
                // and it keeps the helper referenced from managed code.
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Unsubscribes the first helper, scanning from the front of the list, whose StartOfLine
        /// delegate equals handler. If the list is null or no helper matches, nothing changes and
        /// nothing is thrown.
        /// </summary>
        public void remove_StartOfLine(_DCVimageEvents_StartOfLineEventHandler handler)
        {
            lock (this)
            {
                // The list is null before the first add and after the last removal or Dispose.
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _DCVimageEvents_SinkHelper helper = (_DCVimageEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            // Delegate.Equals compares target and method, so a new delegate built
                            // from the same object and method still removes the earlier
                            // subscription. Helpers created by the other add methods have this
                            // field null and are skipped.
                            if ((helper.m_StartOfLineDelegate != null) && helper.m_StartOfLineDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                // The helper leaves the list first and is then unadvised with the
                                // cookie that was stored when it was added.
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // count was read before RemoveAt, so 1 means the list is now
                                // empty. The connection point is then released and both fields
                                // reset, so the next add runs Init again. Example: after two adds,
                                // the second remove sees count = 1 and releases.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                // Only one helper is removed per call, so a handler that was added
                                // twice needs two removes.
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as add_StartOfLine, but stores handler in m_EndOfLineDelegate on
        /// a helper of its own.
        /// </summary>
        public void add_EndOfLine(_DCVimageEvents_EndOfLineEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DCVimageEvents_SinkHelper helper = new _DCVimageEvents_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_EndOfLineDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Same scan as remove_StartOfLine, matching on m_EndOfLineDelegate instead.
        /// </summary>
        public void remove_EndOfLine(_DCVimageEvents_EndOfLineEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _DCVimageEvents_SinkHelper helper = (_DCVimageEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_EndOfLineDelegate != null) && helper.m_EndOfLineDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // All six events share one helper list. Removing the last
                                // EndOfLine handler therefore keeps the connection point while
                                // helpers for other events remain.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as add_StartOfLine, but stores handler in m_NextPixelDelegate.
        /// </summary>
        public void add_NextPixel(_DCVimageEvents_NextPixelEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DCVimageEvents_SinkHelper helper = new _DCVimageEvents_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_NextPixelDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Same scan as remove_StartOfLine, matching on m_NextPixelDelegate. Only one matching
        /// helper goes per call.
        /// </summary>
        public void remove_NextPixel(_DCVimageEvents_NextPixelEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _DCVimageEvents_SinkHelper helper = (_DCVimageEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_NextPixelDelegate != null) && helper.m_NextPixelDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as add_StartOfLine, but stores handler in m_CVCErrorDelegate.
        /// </summary>
        public void add_CVCError(_DCVimageEvents_CVCErrorEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DCVimageEvents_SinkHelper helper = new _DCVimageEvents_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_CVCErrorDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Same scan as remove_StartOfLine, matching on m_CVCErrorDelegate. The connection point is
        /// released only when the shared list held this one helper.
        /// </summary>
        public void remove_CVCError(_DCVimageEvents_CVCErrorEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _DCVimageEvents_SinkHelper helper = (_DCVimageEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_CVCErrorDelegate != null) && helper.m_CVCErrorDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as add_StartOfLine, but stores handler in m_ImageSnapedDelegate.
        /// </summary>
        public void add_ImageSnaped(_DCVimageEvents_ImageSnapedEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DCVimageEvents_SinkHelper helper = new _DCVimageEvents_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_ImageSnapedDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Same scan as remove_StartOfLine, matching on m_ImageSnapedDelegate.
        /// </summary>
        public void remove_ImageSnaped(_DCVimageEvents_ImageSnapedEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _DCVimageEvents_SinkHelper helper = (_DCVimageEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_ImageSnapedDelegate != null) && helper.m_ImageSnapedDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as add_StartOfLine, but stores handler in m_ImageUpdatedDelegate.
        /// </summary>
        public void add_ImageUpdated(_DCVimageEvents_ImageUpdatedEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DCVimageEvents_SinkHelper helper = new _DCVimageEvents_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_ImageUpdatedDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Same scan as remove_StartOfLine, matching on m_ImageUpdatedDelegate. A null list or a
        /// handler with no match leaves everything unchanged.
        /// </summary>
        public void remove_ImageUpdated(_DCVimageEvents_ImageUpdatedEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _DCVimageEvents_SinkHelper helper = (_DCVimageEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            if ((helper.m_ImageUpdatedDelegate != null) && helper.m_ImageUpdatedDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
        }

        // The add_/remove_ methods above carry out the _DCVimageEvents_Event events.
        event _DCVimageEvents_StartOfLineEventHandler _DCVimageEvents_Event.StartOfLine { add { add_StartOfLine(value); } remove { remove_StartOfLine(value); } }
        event _DCVimageEvents_EndOfLineEventHandler _DCVimageEvents_Event.EndOfLine { add { add_EndOfLine(value); } remove { remove_EndOfLine(value); } }
        event _DCVimageEvents_NextPixelEventHandler _DCVimageEvents_Event.NextPixel { add { add_NextPixel(value); } remove { remove_NextPixel(value); } }
        event _DCVimageEvents_CVCErrorEventHandler _DCVimageEvents_Event.CVCError { add { add_CVCError(value); } remove { remove_CVCError(value); } }
        event _DCVimageEvents_ImageSnapedEventHandler _DCVimageEvents_Event.ImageSnaped { add { add_ImageSnaped(value); } remove { remove_ImageSnaped(value); } }
        event _DCVimageEvents_ImageUpdatedEventHandler _DCVimageEvents_Event.ImageUpdated { add { add_ImageUpdated(value); } remove { remove_ImageUpdated(value); } }

        /// <summary>
        /// Stores the container only, so no COM call happens until the first add. The explicit cast
        /// throws InvalidCastException if container does not support IConnectionPointContainer.
        /// </summary>
        public _DCVimageEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>
        /// Unadvises every sink still attached and releases the connection point, leaving the
        /// provider as before the first add.
        /// </summary>
        private void ReleaseAllSinks()
        {
            // Takes the same lock as the add and remove methods, so a release cannot interleave
            // with a subscribe or unsubscribe made on another thread.
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    // Unadvises every remaining helper, whatever event it serves. The list is then
                    // dropped as a whole rather than emptied item by item.
                    foreach (_DCVimageEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    // Releases the connection point object. A later add runs Init and looks it up
                    // again through the container kept since construction.
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
        }

        /// <summary>
        /// Safe to call more than once: after the first call the list is null, so ReleaseAllSinks
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseAllSinks();
            GC.SuppressFinalize(this);
        }
    }
}
