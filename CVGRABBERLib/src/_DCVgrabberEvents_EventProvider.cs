/*
 * Implements the grabber's events by connecting managed delegates to the COM object's connection
 * point. Each add accessor finds the connection point if needed, then creates a fresh sink helper
 * holding only that one delegate, advises it and stores it. Each remove accessor finds the first
 * helper holding an equal delegate, unadvises it and, if that was the last helper, releases the
 * connection point. All accessors lock on this instance, so the helper list and the connection
 * point only change under that lock.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace CVGRABBERLib
{
	internal sealed class _DCVgrabberEvents_EventProvider : _DCVgrabberEvents_Event, IDisposable
	{
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Holds one entry per add across all three events; it is null before the first add and
		/// after the last remove.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;

		private void Init()
		{
			IConnectionPoint ppCP = null;
			// These 16 bytes form the interface id handed to FindConnectionPoint, which selects
			// the outgoing interface whose connection point is returned.
			Guid riid = new Guid(new byte[16]
			{
				86,
				98,
				195,
				79,
				70,
				75,
				211,
				17,
				153,
				18,
				0,
				96,
				8,
				44,
				53,
				230
			});
			m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
			m_ConnectionPoint = ppCP;
			// The list is created together with the connection point and cleared together with it
			// in the remove accessors, so the two stay paired.
			m_aEventSinkHelpers = new ArrayList();
		}

		public event _DCVgrabberEvents_ImageUpdatedEventHandler ImageUpdated
		{
			add
			{
				Monitor.Enter(this);
				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_DCVgrabberEvents_SinkHelper helper = new _DCVgrabberEvents_SinkHelper();
					int pdwCookie = default(int);
					// Advise returns a cookie, which is kept on the helper because Unadvise needs
					// it on removal.
					m_ConnectionPoint.Advise(helper, out pdwCookie);
					helper.m_dwCookie = pdwCookie;
					// Combining with the helper's null field just yields value. So each helper
					// carries exactly one handler, and adding the same handler twice creates two
					// advised helpers.
					helper.m_ImageUpdatedDelegate = (_DCVgrabberEvents_ImageUpdatedEventHandler)Delegate.Combine(helper.m_ImageUpdatedDelegate, value);
					m_aEventSinkHelpers.Add(helper);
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
					if (m_aEventSinkHelpers != null)
					{
						int count = m_aEventSinkHelpers.Count;
						for (int i = 0; i < count; i++)
						{
							_DCVgrabberEvents_SinkHelper helper = (_DCVgrabberEvents_SinkHelper)m_aEventSinkHelpers[i];
							// Delegate equality compares target and method, so removal needs a
							// handler equal to the one added. Only the first match is removed, and
							// a handler that was never added changes nothing.
							if (helper.m_ImageUpdatedDelegate != null && helper.m_ImageUpdatedDelegate.Equals(value))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(helper.m_dwCookie);
								// count was read before RemoveAt, so a count of 1 means the list
								// is now empty. For example, with one ImageUpdated helper and one
								// CVCError helper, removing either leaves the connection point
								// open.
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								// Leaving the loop matters because its bound is the old count, so
								// continuing after RemoveAt would index past the shortened list.
								break;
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
		/// Same add and remove scheme as ImageUpdated; only the helper field that holds the
		/// delegate differs.
		/// </summary>
		public event _DCVgrabberEvents_CVCErrorEventHandler CVCError
		{
			add
			{
				Monitor.Enter(this);
				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_DCVgrabberEvents_SinkHelper helper = new _DCVgrabberEvents_SinkHelper();
					int pdwCookie = default(int);
					m_ConnectionPoint.Advise(helper, out pdwCookie);
					helper.m_dwCookie = pdwCookie;
					helper.m_CVCErrorDelegate = (_DCVgrabberEvents_CVCErrorEventHandler)Delegate.Combine(helper.m_CVCErrorDelegate, value);
					m_aEventSinkHelpers.Add(helper);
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
					if (m_aEventSinkHelpers != null)
					{
						int count = m_aEventSinkHelpers.Count;
						for (int i = 0; i < count; i++)
						{
							_DCVgrabberEvents_SinkHelper helper = (_DCVgrabberEvents_SinkHelper)m_aEventSinkHelpers[i];
							if (helper.m_CVCErrorDelegate != null && helper.m_CVCErrorDelegate.Equals(value))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(helper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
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

		public event _DCVgrabberEvents_ImagePropertyChangedEventHandler ImagePropertyChanged
		{
			add
			{
				Monitor.Enter(this);
				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_DCVgrabberEvents_SinkHelper helper = new _DCVgrabberEvents_SinkHelper();
					int pdwCookie = default(int);
					m_ConnectionPoint.Advise(helper, out pdwCookie);
					helper.m_dwCookie = pdwCookie;
					helper.m_ImagePropertyChangedDelegate = (_DCVgrabberEvents_ImagePropertyChangedEventHandler)Delegate.Combine(helper.m_ImagePropertyChangedDelegate, value);
					m_aEventSinkHelpers.Add(helper);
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
					if (m_aEventSinkHelpers != null)
					{
						int count = m_aEventSinkHelpers.Count;
						for (int i = 0; i < count; i++)
						{
							_DCVgrabberEvents_SinkHelper helper = (_DCVgrabberEvents_SinkHelper)m_aEventSinkHelpers[i];
							if (helper.m_ImagePropertyChangedDelegate != null && helper.m_ImagePropertyChangedDelegate.Equals(value))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(helper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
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
		/// The cast queries the COM object for IConnectionPointContainer and throws if it is
		/// unsupported. No connection is made until the first add.
		/// </summary>
		public _DCVgrabberEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer)container;
		}

		/// <summary>
		/// Only suppresses finalization; helpers still advised stay connected until their handlers
		/// are removed.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
