/*
 * Connects managed event handlers to the COM object's connection point. On the first subscription
 * it looks up the connection point from the container passed to the constructor. Each added
 * handler then gets its own sink helper, which is advised separately and kept in a list together
 * with its cookie. Removing a handler unadvises the first matching sink; removing the last sink
 * releases the connection point and drops the list, so the next add starts again with Init. Every
 * add and remove path locks on the provider instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
namespace CVRINGBUFFERLib
{
    internal sealed partial class _DCVringbufferEvents_EventProvider : _DCVringbufferEvents_Event, IDisposable
    {
        /// <summary>
        /// Must run before Advise; it is called lazily, with the lock held, whenever
        /// m_ConnectionPoint is null.
        /// </summary>
        private void Init()
        {
            IConnectionPoint connectionPoint;
            // The interface ID is built from a raw 16-byte array, read in Guid's byte-array
            // layout.
            Guid eventsGuid = new Guid(new byte[] { 234, 240, 0xff, 0x1c, 70, 0xf8, 0x4e, 0x4f, 0xb9, 10, 0x8f, 0x63, 0xb6, 0xc8, 0x4b, 0xd5 });
            // A failing HRESULT surfaces here as an exception, and the caller's finally block
            // still releases the lock.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            // The list is created together with the connection point and nulled together with it,
            // so the two are null at the same times.
            this.m_aEventSinkHelpers = new ArrayList();
        }
        public event _DCVringbufferEvents_CVCErrorEventHandler CVCError
        {
            add
            {
                // Locks on this, so adds and removes on the same provider run one at a time.
                Monitor.Enter(this);
                try
                {
                    int num;
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    // A fresh sink is made per handler, so subscribing the same handler twice
                    // advises two sinks, and each removal takes away only one of them.
                    _DCVringbufferEvents_SinkHelper item = new _DCVringbufferEvents_SinkHelper();
                    // Advise hands the sink to the COM object and returns the cookie that Unadvise
                    // needs later.
                    this.m_ConnectionPoint.Advise(item, out num);
                    item.m_dwCookie = num;
                    // Combine with a null first argument returns value itself, so the sink holds
                    // exactly this handler.
                    item.m_CVCErrorDelegate = (_DCVringbufferEvents_CVCErrorEventHandler)Delegate.Combine(item.m_CVCErrorDelegate, value);
                    this.m_aEventSinkHelpers.Add(item);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            remove
            {
                Monitor.Enter(this);
                try
                {
                    // A null list means nothing is subscribed, so removal does nothing; a handler
                    // that matches no sink also falls through without effect.
                    if (this.m_aEventSinkHelpers != null)
                    {
                        _DCVringbufferEvents_SinkHelper helper;
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++)
                        {
                            helper = (_DCVringbufferEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Only sinks created by the CVCError add have this delegate set, so an
                            // ImageUpdated sink never matches here.
                            if ((helper.m_CVCErrorDelegate != null) && helper.m_CVCErrorDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // count was taken before RemoveAt, so count == 1 means the removed
                                // sink was the last one of either event. The connection point is
                                // then released and both fields are reset, so the next add calls
                                // Init again.
                                if (count == 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                // Returning right after the first match keeps the loop from
                                // reading past the shortened list.
                                return;
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Works the same way as CVCError but is keyed on the ImageUpdated delegate. Sinks of both
        /// events share one list and one connection point, so the last removal of either kind
        /// releases it.
        /// </summary>
        public event _DCVringbufferEvents_ImageUpdatedEventHandler ImageUpdated
        {
            add
            {
                Monitor.Enter(this);
                try
                {
                    int num;
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    _DCVringbufferEvents_SinkHelper item = new _DCVringbufferEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(item, out num);
                    item.m_dwCookie = num;
                    item.m_ImageUpdatedDelegate = (_DCVringbufferEvents_ImageUpdatedEventHandler)Delegate.Combine(item.m_ImageUpdatedDelegate, value);
                    this.m_aEventSinkHelpers.Add(item);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        _DCVringbufferEvents_SinkHelper helper;
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++)
                        {
                            helper = (_DCVringbufferEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            if ((helper.m_ImageUpdatedDelegate != null) && helper.m_ImageUpdatedDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if (count == 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                return;
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// The container is cast here, so an object without IConnectionPointContainer fails at
        /// construction rather than at the first subscription.
        /// </summary>
        public _DCVringbufferEvents_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }
        /// <summary>
        /// GC.SuppressFinalize keeps the object off the finalization queue once its sinks are
        /// released.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseAllSinks();
            GC.SuppressFinalize(this);
        }
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one entry per advised sink, in subscription order; it is null while nothing is
        /// connected.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;
    }
}
