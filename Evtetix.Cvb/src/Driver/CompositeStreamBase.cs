using System;
using System.Diagnostics;
using System.Threading;
using Evtetix.Cvb;
using Evtetix.Cvb.GenApi;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;
using Evtetix.Cvb.Properties;
using System.Collections.Generic;

namespace Evtetix.Cvb.Driver
{

	/// <summary>
	/// Provides capabilities to receive composites from a <see cref="Device"/>
	/// Implements <see cref="IStream"/>.
	/// </summary>
	public abstract class CompositeStreamBase : IStream, INativeHandle
	{
		/// <summary>
		/// Creates a stream of the chosen type.
		/// </summary>
		/// <param name="device">Parent device.</param>
		/// <param name="index">Stream index.</param>
		protected CompositeStreamBase(Device device, int index)
		{
			// The native stream is looked up before any managed state exists, so a failed lookup
			// throws from the constructor and no handle wrapper is made.
			System.IntPtr streamHandle = GetStreamHandleAt(device, index);
			_handle = new SafeCvbObjectHandle( streamHandle);
			// The state is kept only in managed code and always starts as Stopped.
			_acquisitionState = AcquisitionState.Stopped;
			// Parent is set only by this constructor. Streams made from a raw handle keep a null
			// Parent, and the wait methods pass an empty locator in that case.
			Parent = device;
		}

		/// <summary>
		/// Internal use only.
		/// Creates a stream from an existing native handle.
		/// </summary>
		/// <param name="handle">Native stream handle.</param>
		internal CompositeStreamBase(System.IntPtr handle)
		{
			// A zero handle is refused, since this constructor has no other source for the stream.
			if( handle == System.IntPtr.Zero) { throw new System.ArgumentNullException( "handle"); }
			_handle = new SafeCvbObjectHandle( handle);
			_acquisitionState = AcquisitionState.Stopped;
		}


		/// <summary>
		/// Gets the parent <see cref="Device"/>.
		/// </summary>
		/// <remarks>
		/// This is <c>null</c> if the stream was created from a native handle.
		/// </remarks>
		public Device Parent
		{
			get;
			private set;
		}


		#region IDisposable Member
		/// <summary>
		/// Gets called before the release of native resources.
		/// </summary>
		public event NativeHandleEventDelegate ObjectDisposing;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly SafeCvbObjectHandle _handle;

		/// <summary>
		/// Gets the native handle.
		/// </summary>
		public System.IntPtr Handle
		{
			get { return _handle.NativeHandle; }
		}

		/// <summary>
		/// Gets a flag indicating whether this object has been disposed.
		/// </summary>
		public bool IsDisposed
		{
			// IsDisposed follows the handle's validity, so every guard that tests it fails once
			// the handle is released.
			get { return _handle.IsInvalid; }
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~CompositeStreamBase()
		{
			Dispose( false);
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		public void Dispose()
		{
			// Subscribers run while the handle is still valid, so they can still use Handle. Their
			// exceptions are swallowed so disposal always goes ahead.
			try { ObjectDisposing?.Invoke( this);} catch {}
			Dispose( true);
			System.GC.SuppressFinalize( this);
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release managed resources as well.</param>
		protected virtual void Dispose( bool disposing)
		{
			// The finalizer path does nothing, because the managed objects referenced here may
			// already have been finalized.
			if( disposing == true)
			{
				// After this, IsDisposed is true, so the Register methods and all guarded members
				// refuse further use.
				_handle.Dispose();
				_nodeMaps?.Dispose();
				DisposeExternals( _bufferNodeMaps);
				DisposeExternals( _composites);
			}
		}

		/// <summary>
		/// Disposes every tracked object that is still alive. Both handlers are detached first
		/// because an object's ObjectDisposing handler removes its entry from the dictionary being
		/// enumerated here, and changing a Dictionary during a foreach makes the enumeration throw.
		/// </summary>
		private void DisposeExternals( IDictionary< System.IntPtr, System.WeakReference> objs)
		{
			foreach( KeyValuePair < System.IntPtr, System.WeakReference> entry in objs)
			{
				INativeHandle nh = entry.Value.Target as INativeHandle;
				// Entries whose target was already collected (null) or that the caller already
				// disposed are skipped.
				if( !( nh?.IsDisposed ?? true))
				{
					nh.ObjectDisposing -= Composite_ObjectDisposing;
					// Removing a handler that was never added does nothing, so both handlers can
					// be detached whatever map the object came from.
					nh.ObjectDisposing -= BufferNodeMaps_ObjectDisposing;
					nh.Dispose();
				}
			}
		}
		#endregion

		#region NodeMaps
	    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private StreamNodeMapDictionary _nodeMaps;

		/// <summary>
		/// Gets the NodeMaps.
		/// </summary>
		public StreamNodeMapDictionary NodeMaps
		{
			get
			{
				if( IsDisposed == true) { throw new System.ObjectDisposedException( typeof( Device).Name); }
				// Double-checked creation: the unlocked test avoids taking the lock on every read,
				// and the locked test keeps two threads from both creating a dictionary.
				if( this._nodeMaps == null || this._nodeMaps.IsDisposed)
				{
					lock( LockAnchor)
					{
						if( this._nodeMaps == null || this._nodeMaps.IsDisposed)
						{
							this._nodeMaps = new StreamNodeMapDictionary( this);
						}
					}
				}
				return this._nodeMaps;
			}
		}
		#endregion

		#region helpers
		/// <summary>
		/// Cached CvbInfinity TimeSpan.
		/// </summary>
		public static readonly UsTimeSpan INFINITY = UsTimeSpan.FromMilliseconds( -1);
		/// <summary>
		/// Internal use only.
		/// Acquire infinity frames.
		/// </summary>
		internal const long ENDLESS = -1;
		#endregion

		#region Start, Stop and Abort methods
		/// <summary>
		/// Starts the engine and the device after that.
		/// </summary>
		public void Start()
		{
			// The engine is started before the device, so it is receiving when the device begins
			// to send. If DeviceStart throws, the engine stays started and AcquisitionState stays
			// Started.
			EngineStart();
			DeviceStart();
		}
		/// <summary>
		/// Stops the device and the engine after that.
		/// </summary>
		public void Stop()
		{
			// This reverses Start: the device stops sending before the engine stops. If DeviceStop
			// throws, EngineStop is never reached.
			DeviceStop();
			EngineStop();
		}
		/// <summary>
		/// Tries to stop the device and the engine after that.
		/// </summary>
		/// <returns><c>true</c> if the device and the streaming could be stopped; <c>false</c> otherwise.</returns>
		public bool TryStop()
		{
			// Both calls always run, even when the device step fails, so the engine is stopped
			// whenever possible. The result is true only if both succeeded.
			bool deviceStopped = TryDeviceStop();
			bool engineStopped = TryEngineStop();
			return deviceStopped && engineStopped;
		}
		/// <summary>
		/// Aborts the device and the engine after that.
		/// </summary>
		public void Abort()
		{
			DeviceAbort();
			EngineAbort();
		}
		/// <summary>
		/// Tries to abort the device and the engine after that.
		/// </summary>
		/// <returns><c>true</c> if the device and the streaming could be aborted; <c>false</c> otherwise.</returns>
		public bool TryAbort()
		{
			// Both aborts always run; the result is true only if both succeeded.
			bool deviceAborted = TryDeviceAbort();
			bool engineAborted = TryEngineAbort();
			return deviceAborted && engineAborted;
		}
		#endregion

		#region IStream Member
		/// <summary>
		/// Gets the <see cref="Evtetix.Cvb.Driver.AcquisitionInterface"/> that
		/// provides the blocking mode in which the acquired <see cref="Buffer"/> are
		/// provided.
		/// </summary>
		public AcquisitionInterface AcquisitionInterface => AcquisitionInterface.Grab3;
		/// <summary>
		/// Gets a flag indicating whether this stream is manipulable through indexed commands.
		/// </summary>
		/// <remarks>
		/// Always <c>false</c> at this point in time. Here for completeness sake.
		/// </remarks>
		public bool IsIndexed => false;
		#endregion

		/// <summary>
		/// Retrieve the handle to the streams.
		/// </summary>
		/// <param name="device">Device owning the stream.</param>
		/// <param name="streamIndex">Index of the stream.</param>
		/// <returns>The native stream handle.</returns>
		private static System.IntPtr GetStreamHandleAt(Device device, int streamIndex)
		{
			System.IntPtr streamHandle;
			// A negative native result is an error; otherwise the out handle was filled.
			int result = DriverLib.DeviceGetStreamAt(device.Handle, streamIndex, out streamHandle);
			if( result < 0) { throw CvbException.FromCvbResult( result); }
			return streamHandle;
		}

		/// <summary>
		/// Gets the current acquisition state of the engine.
		/// </summary>
		public AcquisitionState AcquisitionState
		{
			get
			{
				if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
				// Reads and writes of the state share one lock, so a change made on one thread is
				// seen by threads that wait or stop.
				lock( this.LockAnchor)
				{
					return _acquisitionState;
				}
			}
			protected set
			{
				lock( this.LockAnchor)
				{
					this._acquisitionState = value;
				}
			}
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private AcquisitionState _acquisitionState;

		/// <summary>
		/// lock anchor;
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly object LockAnchor = new object();

		#region engine methods
		/// <summary>
		/// Starts the active associated engine of this stream to indefinitely acquire buffers.
		/// </summary>
		/// <remarks>
		/// Equivalent to EngineStart( <see cref="CompositeStreamBase.ENDLESS"/>).
		/// </remarks>
		public virtual void EngineStart()
		{
			this.EngineStart( CompositeStreamBase.ENDLESS);
		}
		/// <summary>
		/// Starts the active associated engine of this stream to acquire a certain number of frames.
		/// </summary>
		/// <param name="bufferCountToAcquire">Buffers to collect; must be at least 1.
		/// Or <see cref="CompositeStreamBase.ENDLESS"/> to indicate infinity.</param>
		/// <exception cref="System.ObjectDisposedException"/>
		/// <exception cref="CvbException"/>
		public virtual void EngineStart( long bufferCountToAcquire)
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			// Started is set only after the native call succeeds; on failure the previous state is
			// kept.
			if( DriverLib.StreamAcquisitionEngineStart( this.Handle, bufferCountToAcquire) < 0) { throw Utilities.SystemInfo.GetLastError(); }
			this.AcquisitionState = AcquisitionState.Started;
		}

		/// <summary>
		/// Stops the currently active acquisition.
		/// An indefinite time to wait for the current frame to finish is used.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="CvbException"></exception>
		public virtual void EngineStop()
		{
			// -1 ms waits without limit for the current frame to finish.
			this.EngineStop( UsTimeSpan.FromMilliseconds( -1));
		}
		/// <summary>
		/// Stops the currently active acquisition.
		/// Throws a <see cref="CvbException"/> if the grab engine cannot be stopped within the passed time span.
		/// </summary>
		/// <param name="timeout">Time to wait for the engine to stop.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="CvbException"></exception>
		public virtual void EngineStop( UsTimeSpan timeout)
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			// The throwing and Try variants share one path that returns the error instead of
			// throwing it, so TryEngineStop raises no exception.
			var exception = EngineStopInternal( timeout);
			if( exception != null) { throw exception; }
		}

		/// <summary>
		/// Stops the currently active acquisition.
		/// An indefinite time to wait for the current frame to finish is used.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <returns><c>true</c> if the engine could be stopped; <c>false</c> otherwise.</returns>
		public virtual bool TryEngineStop()
		{
			return this.TryEngineStop( UsTimeSpan.FromMilliseconds( -1));
		}
		/// <summary>
		/// Stops the currently active acquisition.
		/// </summary>
		/// <param name="timeout">Time to wait for the engine to stop.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <returns><c>true</c> if the engine could be stopped within <paramref name="timeout"/>; <c>false</c> otherwise.</returns>
		public virtual bool TryEngineStop( UsTimeSpan timeout)
		{
			if( this.IsDisposed == true) { throw new ObjectDisposedException( this.GetType().Name); }
			return EngineStopInternal( timeout) == null;
		}

		/// <summary>
		/// The state moves from Started to Stopping before the native call, so readers see Stopping
		/// during a long stop. Only a successful stop sets Stopped. On failure the state is left as
		/// it was set above.
		/// </summary>
		private Exception EngineStopInternal( UsTimeSpan timeout)
		{
			if( this.AcquisitionState == AcquisitionState.Started) { this.AcquisitionState = AcquisitionState.Stopping; }
			// The native call takes the timeout in whole milliseconds; INFINITY passes through as
			// -1.
			if( DriverLib.StreamAcquisitionEngineStop( this.Handle, (long)timeout.TotalMilliseconds) < 0) { return Utilities.SystemInfo.GetLastError(); }
			this.AcquisitionState = AcquisitionState.Stopped;
			return null;
		}

		/// <summary>
		/// Aborts the currently active acquisition.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="CvbException"></exception>
		public virtual void EngineAbort()
		{
			if( this.IsDisposed == true) { throw new ObjectDisposedException( this.GetType().Name); }
			var exception = EngineAbortInternal();
			if( exception != null) { throw exception; }
		}

		/// <summary>
		/// Aborts the currently active acquisition.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		public virtual bool TryEngineAbort()
		{
			if( this.IsDisposed == true) { throw new ObjectDisposedException( this.GetType().Name); }
			return EngineAbortInternal() == null;
		}

		/// <summary>
		/// An abort during a running acquisition moves Started to Stopping. An abort during a stop
		/// in progress moves Stopping to AbortingStop. Stopped is set only after the native abort
		/// succeeds.
		/// </summary>
		private Exception EngineAbortInternal()
		{
			if( this.AcquisitionState == AcquisitionState.Started) { this.AcquisitionState = AcquisitionState.Stopping; }
			else if( this.AcquisitionState == AcquisitionState.Stopping) { this.AcquisitionState = AcquisitionState.AbortingStop; }
			if( DriverLib.StreamAcquisitionEngineAbort( this.Handle ) < 0) { return Utilities.SystemInfo.GetLastError(); }
			this.AcquisitionState = AcquisitionState.Stopped;
			return null;
		}
		#endregion

		#region device methods
		/// <summary>
		/// Starts the device to indefinitely acquire frames.
		/// </summary>
		/// <remarks>
		/// Equivalent to DeviceStart( <see cref="CompositeStreamBase.ENDLESS"/>).
		/// </remarks>
		public virtual void DeviceStart()
		{
			this.DeviceStart( CompositeStreamBase.ENDLESS);
		}
		/// <summary>
		/// Starts the device to acquire a certain number of frames.
		/// </summary>
		/// <param name="frameCountToAcquire">Frames to acquire; must be at least 1.
		/// Or <see cref="CompositeStreamBase.ENDLESS"/> to indicate infinity.</param>
		/// <exception cref="System.ObjectDisposedException"/>
		/// <exception cref="CvbException"/>
		public virtual void DeviceStart( long frameCountToAcquire)
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			// Device start, stop and abort never change AcquisitionState; only the engine methods
			// track it.
			int result = DriverLib.StreamControlStart( this.Handle, frameCountToAcquire);
			if( result < 0) { throw CvbException.FromCvbResult( result); }
		}

		/// <summary>
		/// Stops the currently active acquisition.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="CvbException"></exception>
		public virtual void DeviceStop()
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			var exception = DeviceStopInternal();
			if( exception != null) { throw exception; }
		}
		/// <summary>
		/// Tries to stops the currently active acquisition.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		public virtual bool TryDeviceStop()
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			return DeviceStopInternal() == null;
		}
		private Exception DeviceStopInternal()
		{
			int result = DriverLib.StreamControlStop( this.Handle);
			if( result < 0) { return CvbException.FromCvbResult( result); }
			return null;
		}

		/// <summary>
		/// Aborts the currently active acquisition.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="CvbException"></exception>
		public virtual void DeviceAbort()
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			var exception = DeviceAbortInternal();
			if( exception != null) { throw exception; }
		}
		/// <summary>
		/// Aborts the currently active acquisition.
		/// </summary>
		/// <exception cref="ObjectDisposedException"></exception>
		public virtual bool TryDeviceAbort()
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			return DeviceAbortInternal() == null;
		}
		private Exception DeviceAbortInternal()
		{
			if( DriverLib.StreamControlAbort( this.Handle ) < 0) { return Utilities.SystemInfo.GetLastError(); }
			return null;
		}
		#endregion

		#region flowset/framesetpool
		/// <summary>
		/// Registers a flow set pool with the given number of flow sets managed by the framework.
		/// </summary>
		/// <param name="numFlowSets">Number of flow sets in the pool.</param>
		public void RegisterManagedFlowSetPool(int numFlowSets)
		{
			if (this.IsDisposed == true) { throw new System.ObjectDisposedException(this.GetType().Name); }
			if (DriverLib.StreamRegisterManagedFlowSetPool(this.Handle, new UIntPtr((uint)numFlowSets)) < 0) { throw Utilities.SystemInfo.GetLastError(); }
		}

		/// <summary>
		/// Unregisters the flow set pool of this stream.
		/// </summary>
		public void DeregisterFlowSetPool()
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			if( DriverLib.StreamUnregisterFlowSetPool( this.Handle ) < 0) { throw Utilities.SystemInfo.GetLastError(); }
		}

		/// <summary>
		/// Gets the number of frame sets registered (created) by the framework for this
		/// <see cref="Driver.Stream"/>.
		/// </summary>
		public int FlowSetCount
		{
			get
			{
				if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
				UIntPtr present;
				DriverLib.StreamGetFlowSetCount( this.Handle, out present);
				return (int)present.ToUInt32();
			}
		}

		/// <summary>
		/// Gets the minimum required number of flow sets for optimal pipelined streaming
		/// and NodeMap access during acquisition.
		/// </summary>
		public int MinRequireedFlowSetCount
		{
			get
			{
				if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
				UIntPtr present;
				DriverLib.StreamFlowSetInfoGetFlowSetMinCount( this.Handle, out present);
				return (int)present.ToUInt32();
			}
		}
		#endregion

		#region wait methods
		/// <summary>
		/// Waits for the next Composite in CompositeStreamBase
		/// See concrete type for further documentation.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="waitStatus">This argument is set to the status of the waiting operation after
		/// the end of the call.</param>
		/// <exception cref="ObjectDisposedException"></exception>
		protected IntPtr WaitForNextComposite( UsTimeSpan timeout, out WaitStatus waitStatus)
		{
			// A zero token handle means the wait cannot be cancelled.
			return WaitForNextComposite( timeout, System.IntPtr.Zero, out waitStatus);
		}



		/// <summary>
		/// Waits for the next Composite in CompositeStreamBase
		/// See concrete type for further documentation.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="waitStatus">This argument is set to the status of the waiting operation after
		/// the end of the call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		protected IntPtr WaitForNextComposite(UsTimeSpan timeout, System.Threading.CancellationToken token, out WaitStatus waitStatus)
		{
			// The managed token is bridged to a native cancellation source, so cancelling it
			// cancels the native wait. The registration is disposed before the native source, so a
			// late cancellation cannot reach a disposed source. If the token is already cancelled,
			// Register runs the callback at once and the wait starts cancelled.
			using (var nativeToken = new CvbCancellationTokenSource())
			{
				using (token.Register(() => nativeToken.Cancel()))
				{
					return WaitForNextComposite(timeout, nativeToken.Token.Handle, out waitStatus);
				}
			}
		}



		/// <summary>
		/// Waits for the next Composite in CompositeStreamBase
		/// See concrete type for further documentation.
		/// </summary>
		IntPtr WaitForNextComposite( UsTimeSpan timeout, System.IntPtr token, out WaitStatus waitStatus)
		{
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			int nativeStatus;
			System.IntPtr compositeHandle;
			// Only a failed native call throws here. Timeouts and aborts come back as a status, so
			// callers have to check waitStatus before using the handle.
			if( DriverLib.StreamAcquisitionEngineWaitForNextComposite( this.Handle, (long)timeout.TotalMilliseconds, token, out nativeStatus, out compositeHandle) < 0) { throw Utilities.SystemInfo.GetLastError(); }
			waitStatus = (WaitStatus)nativeStatus;
			// The composite handle has meaning only when waitStatus is Ok, and callers wrap it
			// only in that case.
			return compositeHandle;
		}

		/// <summary>
		/// Native result code for a timeout.
		/// </summary>
		private const int CvbErrorTimeout = -2147483644;
		/// <summary>
		/// Native result code for an abort.
		/// </summary>
		private const int CvbErrorAbort = -2147483628;

		/// <summary>
		/// Timeout and Abort are turned into exceptions that carry the matching native code and the
		/// device locator. Ok returns normally.
		/// </summary>
		internal static void ThrowOnNonOkWaitStatus( WaitStatus status, string debugLocator)
		{
			switch( status)
			{
			case WaitStatus.Ok: return;
			case WaitStatus.Timeout: throw CvbException.FromCvbResult( CvbErrorTimeout, string.Format( Messages.AcquisitionError, debugLocator));
			case WaitStatus.Abort: throw CvbException.FromCvbResult( CvbErrorAbort, string.Format( Messages.AcquisitionError, debugLocator));
			}
		}
		#endregion

		#region disposal management
		/// <summary>
		/// Registers <paramref name="composite"/>, so it is properly released,
		/// upon the destruction of this <see cref="Driver.CompositeStreamBase"/>.
		/// </summary>
		/// <typeparam name="T">Type of the composite.</typeparam>
		/// <param name="composite">Composite to register.</param>
		/// <returns>The registered <paramref name="composite"/>.</returns>
		protected T RegisterComposite<T>( T composite) where T : INativeHandle
		{
			if( composite == null) { throw new System.ArgumentNullException( "composite"); }
			if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
			// When the caller disposes the composite, this handler removes its entry, so the map
			// holds only objects that are still live.
			composite.ObjectDisposing += Composite_ObjectDisposing;
			// A weak reference keeps tracking from holding a composite alive. The native handle is
			// the key, so a second object with the same handle makes Add throw.
			_composites.Add( composite.Handle, new System.WeakReference( composite));
			return composite;
		}

		/// <summary>
		/// Removing a key that is not present does nothing.
		/// </summary>
		private void Composite_ObjectDisposing( INativeHandle sender)
		{
			_composites.Remove( sender.Handle);
		}

		internal Driver.NodeMapDictionary RegisterBufferNodeMaps(BufferNodeMapDictionary nodeMaps)
		{
			if (nodeMaps == null) { throw new ArgumentNullException("nodeMaps"); }
			if (IsDisposed == true) { throw new ObjectDisposedException(GetType().Name); }
			// Works like RegisterComposite: the entry removes itself on disposal and is held
			// weakly by handle.
			nodeMaps.ObjectDisposing += BufferNodeMaps_ObjectDisposing;
			_bufferNodeMaps.Add( nodeMaps.Handle, new WeakReference( nodeMaps));
			return nodeMaps;
		}

		private void BufferNodeMaps_ObjectDisposing(INativeHandle sender)
		{
			_bufferNodeMaps.Remove( sender.Handle);
		}


		[DebuggerBrowsable( DebuggerBrowsableState.Never)]
		readonly IDictionary< IntPtr, WeakReference> _composites = new Dictionary< IntPtr, WeakReference>();
		[DebuggerBrowsable( DebuggerBrowsableState.Never)]
		readonly IDictionary< IntPtr, WeakReference> _bufferNodeMaps = new Dictionary< IntPtr, WeakReference>();
		#endregion
	}
}
