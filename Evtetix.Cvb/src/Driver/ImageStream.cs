using System;
using Evtetix.Cvb.Utilities;
using System.Threading;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// This is the primary class to acquire composites from <see cref="Device"/>s.
	/// ImageStream are the default or current implementation of the composite stream
	/// concept provided by the CVB framework.
	/// They provide MultiPartImages and also set chunk data as node-maps.
	/// </summary>
	public class ImageStream : CompositeStreamBase
	{
		/// <summary>
		/// Opens a stream of the chosen type.
		/// </summary>
		/// <param name="device">Parent device.</param>
		/// <param name="index">Stream index.</param>
		internal ImageStream(Device device, int index) : base( device, index)
		{
		}
		/// <summary>
		/// Internal use only.
		/// Creates a stream from an existing native handle.
		/// </summary>
		/// <param name="handle">Native stream handle.</param>
		internal ImageStream(System.IntPtr handle) : base( handle)
		{
		}

		#region wait methods
		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public MultiPartImage WaitFor( UsTimeSpan timeout, out Driver.WaitStatus waitStatus)
		{
			// The handle is wrapped only on Ok. On timeout or abort, null is returned and the
			// handle is not used.
			var mpiHandle = WaitForNextComposite( timeout, out waitStatus);
			// Registering ties the image's lifetime to the stream, so it is disposed with the
			// stream unless the caller disposes it first.
			if( waitStatus == WaitStatus.Ok) { return RegisterComposite( new Driver.MultiPartImage( mpiHandle)); }
			return null;
		}

		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		public MultiPartImage WaitFor( UsTimeSpan timeout)
		{
			WaitStatus waitStatus;
			var image = WaitFor( timeout, out waitStatus);
			// This throws on Timeout or Abort. The locator is empty when the stream was made from
			// a native handle and has no Parent.
			ThrowOnNonOkWaitStatus( waitStatus, Parent?.DebugLocator ?? "" );
			return image;
		}
		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// Chunk data is populated in a corresponding <see cref="NodeMapDictionary"/>.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public MultiPartImage WaitFor( UsTimeSpan timeout, out Driver.WaitStatus waitStatus, out NodeMapDictionary nodeMaps)
		{
			// nodeMaps stays null whenever no image arrived.
			nodeMaps = null;
			var mpi = this.WaitFor( timeout, out waitStatus);
			// Chunk node maps are created for each image and registered, so they are released with
			// the stream.
			if( mpi != null) { nodeMaps = this.RegisterBufferNodeMaps( new Driver.BufferNodeMapDictionary( mpi)); }
			return mpi;
		}
		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// Chunk data is populated in a corresponding <see cref="NodeMapDictionary"/>.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		/// <returns>The acquired image.</returns>
		public MultiPartImage WaitFor( UsTimeSpan timeout, out NodeMapDictionary nodeMaps)
		{
			var mpi = this.WaitFor( timeout);
			// There is no null check because the call above has already thrown on Timeout or
			// Abort.
			nodeMaps = this.RegisterBufferNodeMaps( new BufferNodeMapDictionary( mpi));
			return mpi;
		}



		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public MultiPartImage WaitFor(UsTimeSpan timeout, System.Threading.CancellationToken token, out Driver.WaitStatus waitStatus)
		{
			// Same as the overload without a token, except that cancellation ends the wait with a
			// non-Ok status.
			var mpiHandle = WaitForNextComposite(timeout, token, out waitStatus);
			if (waitStatus == WaitStatus.Ok) { return RegisterComposite(new Driver.MultiPartImage(mpiHandle)); }
			return null;
		}



		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		public MultiPartImage WaitFor(UsTimeSpan timeout, System.Threading.CancellationToken token)
		{
			WaitStatus waitStatus;
			var image = WaitFor(timeout, token, out waitStatus);
			// Cancellation surfaces as a status here and is turned into an exception like a
			// timeout or an abort.
			ThrowOnNonOkWaitStatus(waitStatus, Parent?.DebugLocator ?? "");
			return image;
		}

		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// Chunk data is populated in a corresponding <see cref="NodeMapDictionary"/>.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public MultiPartImage WaitFor(UsTimeSpan timeout, CancellationToken token, out WaitStatus waitStatus, out NodeMapDictionary nodeMaps)
		{
			// nodeMaps stays null when no image arrived, including after cancellation.
			nodeMaps = null;
			var mpi = this.WaitFor(timeout, token, out waitStatus);
			if (mpi != null) { nodeMaps = this.RegisterBufferNodeMaps(new BufferNodeMapDictionary(mpi)); }
			return mpi;
		}

		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		public MultiPartImage WaitFor(UsTimeSpan timeout, CancellationToken token, out NodeMapDictionary nodeMaps)
		{
			nodeMaps = null;
			var mpi = this.WaitFor(timeout, token);
			// Node maps are built only for an image that was actually received.
			if (mpi != null) { nodeMaps = this.RegisterBufferNodeMaps(new BufferNodeMapDictionary(mpi)); }
			return mpi;
		}

		/// <summary>
		/// Waits for the next image in ImageStream.
		/// </summary>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		public MultiPartImage Wait(out Driver.WaitStatus waitStatus) { return this.WaitFor( INFINITY, out waitStatus); }
		/// <summary>
		/// Waits for the next image in ImageStream.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public MultiPartImage Wait() { return this.WaitFor( INFINITY); }
		/// <summary>
		/// Waits for the next image in ImageStream.
		/// </summary>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		public MultiPartImage Wait(System.Threading.CancellationToken token, out Driver.WaitStatus waitStatus)
		{
			// With INFINITY, only the token or an abort ends the wait early.
			return WaitFor(INFINITY, token, out waitStatus);
		}

		/// <summary>
		/// Waits for the next MultiPartImage in ImageStream.WaitFor.
		/// </summary>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		public MultiPartImage Wait(System.Threading.CancellationToken token)
		{
			// With INFINITY, only cancellation or an abort makes this throw.
			return WaitFor(INFINITY, token);
		}
		#endregion
	}
}
