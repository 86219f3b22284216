/*
 * Callback object advised on the control's connection point. Each COM event call is forwarded to
 * the matching delegate field, and a call for an event whose field is null does nothing.
 */
using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _DCVgrabberEvents_SinkHelper : _DCVgrabberEvents
	{
		public _DCVgrabberEvents_ImageUpdatedEventHandler m_ImageUpdatedDelegate;

		public _DCVgrabberEvents_CVCErrorEventHandler m_CVCErrorDelegate;

		public _DCVgrabberEvents_ImagePropertyChangedEventHandler m_ImagePropertyChangedDelegate;

		/// <summary>
		/// Cookie returned by Advise; it stays zero until the event provider stores it and is later
		/// used for Unadvise.
		/// </summary>
		public int m_dwCookie;

		public void ImageUpdated()
		{
			if (m_ImageUpdatedDelegate != null)
			{
				m_ImageUpdatedDelegate();
			}
		}

		/// <summary>
		/// Continue is forwarded by reference, so the handler's change reaches the COM caller.
		/// </summary>
		public void CVCError(ErrorCode ErrorCode, string ErrorString, ref bool Continue)
		{
			if (m_CVCErrorDelegate != null)
			{
				m_CVCErrorDelegate(ErrorCode, ErrorString, ref Continue);
			}
		}

		public void ImagePropertyChanged(ImagePropertyChangedReason ReasonForCall, ref ImagePropertyChangedAnswer Answer, int Reserved1, int Reserved2)
		{
			if (m_ImagePropertyChangedDelegate != null)
			{
				m_ImagePropertyChangedDelegate(ReasonForCall, ref Answer, Reserved1, Reserved2);
			}
		}

		/// <summary>
		/// The constructor is internal, so only this assembly creates helpers.
		/// </summary>
		internal _DCVgrabberEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_ImageUpdatedDelegate = null;
			m_CVCErrorDelegate = null;
			m_ImagePropertyChangedDelegate = null;
		}
	}
}
