/*
 * Hosts a COM grabber control in Windows Forms through AxHost and forwards its properties, methods
 * and events. AxHost creates the control from the class id passed to the base constructor, and
 * AttachInterfaces stores the control's dispatch interface in ocx. Every property and method
 * forwards to ocx, and throws InvalidActiveXStateException while ocx is null. CreateSink connects
 * an AxCVgrabberEventMulticaster to the control's event source. The multicaster wraps each COM
 * callback in an args object, raises the matching .NET event on this wrapper, and copies back any
 * by-ref value a handler changed. DetachSink disconnects that connection.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;

namespace AxCVGRABBERLib
{
	/// <summary>
	/// DefaultEvent makes ImageUpdated the event the designer opens by default. The class id in
	/// ClsidAttribute is the same one passed as a string to the base constructor, so the two must
	/// be kept identical.
	/// </summary>
	[DefaultEvent("ImageUpdated"), ClsidAttribute("{4FC36257-4B46-11D3-9912-0060082C35E6}"), DesignTimeVisible(true)]
	public class AxCVgrabber : AxHost
	{
		/// <summary>
		/// Assigned only in AttachInterfaces. It stays null until the control is created, or if the
		/// cast there fails, which is why every member below checks it first.
		/// </summary>
		private CVGRABBERLib._DCVgrabber ocx;
		/// <summary>
		/// Built in CreateSink and kept alive here for as long as the connection point refers to
		/// it.
		/// </summary>
		private AxCVgrabberEventMulticaster eventMulticaster; 
		/// <summary>
		/// Connection to the control's event source. DetachSink disconnects through it; if
		/// CreateSink failed, it is still null and the resulting exception is swallowed there.
		/// </summary>
		private AxHost.ConnectionPointCookie cookie; 

		/// <summary>
		/// The base constructor takes the class id without braces. SetAboutBoxDelegate lets AxHost
		/// call AboutBox when the about-box command is used.
		/// </summary>
		public AxCVgrabber() : base("4FC36257-4B46-11D3-9912-0060082C35E6")
		{
			SetAboutBoxDelegate(new AboutBoxDelegate(AboutBox));
		}

		#region Property Proxy

		/// <summary>
		/// The capability flags below are read-only and come from the live control. Hidden
		/// serialization keeps the designer from writing them into form code, where they would fail
		/// before the control exists.
		/// </summary>
		[DispId(1), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanGrabber 
		{
			get 
			{
				// Each getter uses the same guard: with no control attached, it throws and names
				// the member and access kind (PropertyGet) instead of hitting a null reference.
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanGrabber", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanGrabber;
			}
		}
                
		[DispId(2), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanPingPong 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanPingPong", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanPingPong;
			}
		}
                
		[DispId(3), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanTrigger 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanTrigger", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanTrigger;
			}
		}
                
		[DispId(4), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanBoardSelect 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanBoardSelect", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanBoardSelect;
			}
		}
                
		[DispId(5), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanLinescan 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanLinescan", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanLinescan;
			}
		}
                
		[DispId(6), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanCameraSelect 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanCameraSelect", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanCameraSelect;
			}
		}
                
		/// <summary>
		/// Read/write pass-through. The setter's guard reports PropertySet so the exception shows
		/// which direction failed.
		/// </summary>
		[DispId(7), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual CVGRABBERLib.TriggerMode TriggerMode 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("TriggerMode", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.TriggerMode;
			}
                    
			set 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("TriggerMode", AxHost.ActiveXInvokeKind.PropertySet); 
				}                   
				ocx.TriggerMode = value;
			}
		}
                
		/// <summary>
		/// The value goes to the control unchanged. No range check is done here, so any limits are
		/// enforced by the control itself.
		/// </summary>
		[DispId(8), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int CamPort 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CamPort", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CamPort;
			}
                    
			set 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CamPort", AxHost.ActiveXInvokeKind.PropertySet); 
				}                   
				ocx.CamPort = value;
			}
		}
                
		/// <summary>
		/// Same read/write pass-through as CamPort. Any check on the value is left to the control.
		/// </summary>
		[DispId(9), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Board 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("Board", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.Board;
			}
                    
			set 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("Board", AxHost.ActiveXInvokeKind.PropertySet); 
				}                   
				ocx.Board = value;
			}
		}
                
		/// <summary>
		/// Plain forwarding of an int to the control in both directions.
		/// </summary>
		[DispId(10), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int VBToWait 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("VBToWait", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.VBToWait;
			}
                    
			set 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("VBToWait", AxHost.ActiveXInvokeKind.PropertySet); 
				}                   
				ocx.VBToWait = value;
			}
		}
                
		/// <summary>
		/// The int is read from or written to the control as is. This wrapper gives it no further
		/// meaning.
		/// </summary>
		[DispId(11), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Image 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("Image", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.Image;
			}
                    
			set 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("Image", AxHost.ActiveXInvokeKind.PropertySet); 
				}                   
				ocx.Image = value;
			}
		}
                
		/// <summary>
		/// Read-only count reported by the control. There is no setter.
		/// </summary>
		[DispId(12), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int NumPorts 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("NumPorts", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.NumPorts;
			}
		}
                
		[DispId(13), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanGrab2 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanGrab2", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanGrab2;
			}
		}
                
		[DispId(14), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanRingBuffer 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanRingBuffer", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanRingBuffer;
			}
		}
                
		[DispId(15), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanPropertyChange 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanPropertyChange", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanPropertyChange;
			}
		}
                
		[DispId(16), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanImageRect 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanImageRect", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanImageRect;
			}
		}
                
		[DispId(17), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanBoardSelect2 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanBoardSelect2", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanBoardSelect2;
			}
		}
                
		[DispId(18), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanCameraSelect2 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanCameraSelect2", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanCameraSelect2;
			}
		}
                
		[DispId(19), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanSoftwareTrigger 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanSoftwareTrigger", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanSoftwareTrigger;
			}
		}
                
		[DispId(20), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanDeviceControl 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanDeviceControl", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanDeviceControl;
			}
		}
                
		[DispId(21), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool CanBasicDigIO 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("CanBasicDigIO", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.CanBasicDigIO;
			}
		}
                
		/// <summary>
		/// Read-only count taken from the control on each access. The value is not cached.
		/// </summary>
		[DispId(22), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int NumBoards 
		{
			get 
			{
				if(ocx == null) 
				{
					throw new AxHost.InvalidActiveXStateException("NumBoards", AxHost.ActiveXInvokeKind.PropertyGet); 
				}                   
				return ocx.NumBoards;
			}
		}

		#endregion

		#region Event Proxies
		/// <summary>
		/// Raised with a new, empty EventArgs, and the sender is this wrapper rather than the COM
		/// object.
		/// </summary>
		public event System.EventHandler ImageUpdated;
		/// <summary>
		/// Handlers receive a mutable args object whose continue field is passed back to the
		/// control.
		/// </summary>
		public event _DCVgrabberEvents_CVCErrorEventHandler CVCError;
		/// <summary>
		/// Handlers may set the answer field. The multicaster returns it to the control.
		/// </summary>
		public event _DCVgrabberEvents_ImagePropertyChangedEventHandler ImagePropertyChanged;
		#endregion
                
		#region _DCVgrabber Proxy Methods
        
		/// <summary>
		/// Returns the control's own success flag. This wrapper adds no retry or check of its own.
		/// </summary>
		public virtual bool GenerateSoftwareTrigger(int triggerID) 
		{
			if(ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("GenerateSoftwareTrigger", AxHost.ActiveXInvokeKind.MethodInvoke); 
			}
                    
			return ocx.GenerateSoftwareTrigger(triggerID);
		}
                
		/// <summary>
		/// Width and height are passed by ref, so whatever the control leaves in them after the
		/// call is what the caller sees. The command argument is forwarded unchanged.
		/// </summary>
		public virtual bool ImageSize(CVGRABBERLib.ImageRectCommand imageRectCommand, ref int width, ref int height) 
		{
			if(ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("ImageSize", AxHost.ActiveXInvokeKind.MethodInvoke); 
			}
                    
			return ocx.ImageSize(imageRectCommand, ref width, ref height);
		}
                
		/// <summary>
		/// Works like ImageSize but for offsetX and offsetY. The control may read or overwrite both
		/// through ref.
		/// </summary>
		public virtual bool ImageOffset(CVGRABBERLib.ImageRectCommand imageRectCommand, ref int offsetX, ref int offsetY) 
		{
			if(ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("ImageOffset", AxHost.ActiveXInvokeKind.MethodInvoke); 
			}
                    
			return ocx.ImageOffset(imageRectCommand, ref offsetX, ref offsetY);
		}
                
		/// <summary>
		/// Only commandAnswerSize is by ref, so it is the one value the control can hand back
		/// besides the bool result.
		/// </summary>
		public virtual bool SendStringCommand(int commandID, string commandParameter, string commandAnswer, ref int commandAnswerSize) 
		{
			if(ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("SendStringCommand", AxHost.ActiveXInvokeKind.MethodInvoke); 
			}
                    
			return ocx.SendStringCommand(commandID, commandParameter, commandAnswer, ref commandAnswerSize);
		}
                
		/// <summary>
		/// Parameter and answer cross as ref ints together with their size arguments. The answer
		/// and its size come back through ref.
		/// </summary>
		public virtual bool SendBinaryCommand(int commandID, ref int commandParameter, int commandParameterSize, ref int commandAnswer, ref int commandAnswerSize) 
		{
			if(ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("SendBinaryCommand", AxHost.ActiveXInvokeKind.MethodInvoke); 
			}
                    
			return ocx.SendBinaryCommand(commandID, ref commandParameter, commandParameterSize, ref commandAnswer, ref commandAnswerSize);
		}
                
		/// <summary>
		/// The control's answer comes back as the return value instead of through ref arguments.
		/// </summary>
		public virtual string SendStringCommandEx(int commandID, CVGRABBERLib.DcOperation commandOperation, string commandParameter) 
		{
			if(ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("SendStringCommandEx", AxHost.ActiveXInvokeKind.MethodInvoke); 
			}
                    
			return ocx.SendStringCommandEx(commandID, commandOperation, commandParameter);
		}
                
		/// <summary>
		/// Registered as the about-box delegate in the constructor. Like the other members, it
		/// throws if no control is attached.
		/// </summary>
		public virtual void AboutBox() 
		{
			if(ocx == null) 
			{
				throw new AxHost.InvalidActiveXStateException("AboutBox", AxHost.ActiveXInvokeKind.MethodInvoke); 
			}
                    
			ocx.AboutBox();
		}

		/// <summary>
		/// The multicaster must exist before the cookie, because ConnectionPointCookie subscribes
		/// that object. If either step throws, the control still works but none of the three events
		/// will ever fire.
		/// </summary>
		protected override void CreateSink()
		{
			try
			{
				this.eventMulticaster = new AxCVgrabberEventMulticaster(this);
				// The interface type selects which connection point of the control's event sources
				// is used.
				this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(CVGRABBERLib._DCVgrabberEvents));
			}
			catch (Exception)
			{
				// if creation of event handler fails we will fail silently. Container creation 
				// is not failed.
			}
		}

		/// <summary>
		/// Disconnects the sink created in CreateSink. Failures, including a null cookie, are
		/// ignored.
		/// </summary>
		protected override void DetachSink()
		{
			try
			{
				this.cookie.Disconnect();
			}
			catch (Exception)
			{
				// Not much to do if this fails.
			}
		}

		/// <summary>
		/// GetOcx returns the underlying COM object. If the cast to the dispatch interface fails,
		/// ocx stays null and every member throws InvalidActiveXStateException.
		/// </summary>
		protected override void AttachInterfaces() 
		{   
			try 
			{   
				this.ocx = (CVGRABBERLib._DCVgrabber) this.GetOcx();   
			}
			catch (Exception)  
			{
				// If attachment of interfaces fails the container is broken but it may 
				// still be constructed so we fail silently.
			}
		}

		/// <summary>
		/// Called only by the multicaster. The null check means a COM callback with no subscribers
		/// does nothing.
		/// </summary>
		internal void RaiseOnImageUpdated(object sender, System.EventArgs e)
		{
			if(ImageUpdated != null)
			{
				ImageUpdated(sender, e);
			}
		}
                
		/// <summary>
		/// Handlers run synchronously before this returns. Any change they make to e.@continue is
		/// read by the multicaster right afterwards.
		/// </summary>
		internal void RaiseOnCVCError(object sender, _DCVgrabberEvents_CVCErrorEvent e)
		{
			if(CVCError != null)
			{
				CVCError(sender, e);
			}
		}
                
		/// <summary>
		/// Handlers run before the multicaster copies e.answer back to the control, so a handler's
		/// change to answer reaches the control.
		/// </summary>
		internal void RaiseOnImagePropertyChanged(object sender, _DCVgrabberEvents_ImagePropertyChangedEvent e)
		{
			if(ImagePropertyChanged != null)
			{
				ImagePropertyChanged(sender, e);
			}
		}

		#endregion
	}
        
	#region _DCVgrabberEvents EventArgs Classes
	/// <summary>
	/// Uses public mutable fields instead of properties so that handlers can overwrite continue in
	/// place.
	/// </summary>
	public class _DCVgrabberEvents_CVCErrorEvent
	{
		public _DCVgrabberEvents_CVCErrorEvent(CVGRABBERLib.ErrorCode errorCode, string errorString, bool @continue)
		{
			this.errorCode = errorCode;
			this.errorString = errorString;
			this.@continue = @continue;
		}
                
		public CVGRABBERLib.ErrorCode errorCode;
		public string errorString;
		/// <summary>
		/// The only field copied back to the control once the handlers return. Changes to errorCode
		/// or errorString are not sent back.
		/// </summary>
		public bool @continue;
	}
        
	/// <summary>
	/// Args for ImagePropertyChanged. The fields are public so handlers can change answer directly.
	/// </summary>
	public class _DCVgrabberEvents_ImagePropertyChangedEvent
	{
		public _DCVgrabberEvents_ImagePropertyChangedEvent(CVGRABBERLib.ImagePropertyChangedReason reasonForCall, CVGRABBERLib.ImagePropertyChangedAnswer answer, int reserved1, int reserved2)
		{
			this.reasonForCall = reasonForCall;
			this.answer = answer;
			this.reserved1 = reserved1;
			this.reserved2 = reserved2;
		}
                
		public CVGRABBERLib.ImagePropertyChangedReason reasonForCall;
		/// <summary>
		/// Copied back to the COM caller after the handlers run. The other three fields are
		/// one-way.
		/// </summary>
		public CVGRABBERLib.ImagePropertyChangedAnswer answer;
		/// <summary>
		/// Both reserved values are passed through as received and never returned.
		/// </summary>
		public int reserved1;
		public int reserved2;
	}
	#endregion

	///////////////////////////////////////////////////////////////
	// Event Multicaster
	///////////////////////////////////////////////////////////////
	[ClassInterface(ClassInterfaceType.None)]
	public class AxCVgrabberEventMulticaster : CVGRABBERLib._DCVgrabberEvents
	{
		/// <summary>
		/// Receives the control's COM events through the connection point and relays them to this
		/// parent wrapper.
		/// </summary>
		private AxCVgrabber parent;
		/// <summary>
		/// The parent must be the wrapper that created this object, since every callback raises its
		/// events on it.
		/// </summary>
		public AxCVgrabberEventMulticaster(AxCVgrabber parent)
		{
			this.parent = parent;
		}

		#region _DCVgrabberEvents Members

		/// <summary>
		/// A new EventArgs is made for each callback, and parent is passed as sender.
		/// </summary>
		public virtual void ImageUpdated()
		{
			System.EventArgs e = new System.EventArgs();
			parent.RaiseOnImageUpdated(parent, e);
		}
                
		/// <summary>
		/// Example: the control calls with continue true; a handler sets e.@continue to false; the
		/// assignment after the raise returns false to the control. With no handlers, the incoming
		/// value goes back unchanged.
		/// </summary>
		public virtual void CVCError(CVGRABBERLib.ErrorCode errorCode, string errorString, ref bool @continue)
		{
			_DCVgrabberEvents_CVCErrorEvent e = new _DCVgrabberEvents_CVCErrorEvent(errorCode, errorString, @continue);
			parent.RaiseOnCVCError(parent, e);
			@continue = e.@continue;
		}
                
		/// <summary>
		/// Same round trip as CVCError, applied to answer. With no subscribers, the answer the
		/// control passed in is returned as it was.
		/// </summary>
		public virtual void ImagePropertyChanged(CVGRABBERLib.ImagePropertyChangedReason reasonForCall, ref CVGRABBERLib.ImagePropertyChangedAnswer answer, int reserved1, int reserved2)
		{
			_DCVgrabberEvents_ImagePropertyChangedEvent e = new _DCVgrabberEvents_ImagePropertyChangedEvent(reasonForCall, answer, reserved1, reserved2);
			parent.RaiseOnImagePropertyChanged(parent, e);
			answer = e.answer;
		}

		#endregion
	}
        
	#region _DCVgrabberEvents Delegates
	/// <summary>
	/// Delegate types for the two events that carry data. Both take the wrapper as sender plus the
	/// mutable args object.
	/// </summary>
	public delegate void _DCVgrabberEvents_CVCErrorEventHandler(object sender, _DCVgrabberEvents_CVCErrorEvent e);
	public delegate void _DCVgrabberEvents_ImagePropertyChangedEventHandler(object sender, _DCVgrabberEvents_ImagePropertyChangedEvent e);
	#endregion
}
