using System;
using System.Threading;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// This class provides access to point clouds acquired by a device stream.
	/// </summary>
	/// <remarks>
	/// The returned <see cref="PointCloud"/> objects are released
	/// when this stream is disposed, or earlier by invoking <see cref="PointCloud.Dispose()"/> on them.
	/// </remarks>
	public class PointCloudStream : Driver.CompositeStreamBase
	{
		internal PointCloudStream(Device device, int index) : base( device, index)
		{
		}

		internal PointCloudStream(System.IntPtr handle) : base( handle)
		{
		}

		#region wait methods

		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public PointCloud WaitFor( UsTimeSpan timeout, out Driver.WaitStatus waitStatus)
		{
			// The handle is wrapped only on Ok. On timeout or abort, null is returned and the
			// handle is left unused.
			var imgHandle = WaitForNextComposite( timeout, out waitStatus);
			if( waitStatus == WaitStatus.Ok)
			{
				// No: the new point cloud takes over the reference returned by the wait instead of
				// adding one, so the native object has no extra owner.
				var present = PointCloud.FromHandle( imgHandle, ShareObject.No);
				// Registering ties the point cloud's lifetime to the stream, so it is disposed
				// with the stream unless the caller disposes it first.
				return RegisterComposite( present);
			}
			return null;
		}

		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		public PointCloud WaitFor( UsTimeSpan timeout)
		{
			WaitStatus waitStatus;
			var present = WaitFor( timeout, out waitStatus);
			// This throws on Timeout or Abort. The locator is empty when the stream has no Parent.
			ThrowOnNonOkWaitStatus( waitStatus, Parent?.DebugLocator ?? "" );
			return present;
		}
		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// Chunk data is populated in a corresponding <see cref="NodeMapDictionary"/>.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public PointCloud WaitFor( UsTimeSpan timeout, out Driver.WaitStatus waitStatus, out NodeMapDictionary nodeMaps)
		{
			// nodeMaps stays null whenever no point cloud arrived.
			nodeMaps = null;
			var present = this.WaitFor( timeout, out waitStatus);
			// Chunk node maps are created for each point cloud and registered, so they are
			// released with the stream.
			if( present != null) { nodeMaps = this.RegisterBufferNodeMaps( new Driver.BufferNodeMapDictionary( present)); }
			return present;
		}
		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// Chunk data is populated in a corresponding <see cref="NodeMapDictionary"/>.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		/// <returns>The acquired point cloud.</returns>
		public PointCloud WaitFor( UsTimeSpan timeout, out NodeMapDictionary nodeMaps)
		{
			var present = this.WaitFor( timeout);
			// There is no null check because the call above has already thrown on Timeout or
			// Abort.
			nodeMaps = this.RegisterBufferNodeMaps( new Driver.BufferNodeMapDictionary( present));
			return present;
		}



		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public PointCloud WaitFor(UsTimeSpan timeout, System.Threading.CancellationToken token, out WaitStatus waitStatus)
		{
			// Same as the overload without a token, except that cancellation ends the wait with a
			// non-Ok status.
			var imgHandle = WaitForNextComposite(timeout, token, out waitStatus);
			if (waitStatus == WaitStatus.Ok)
			{
				// No means the wrapper takes over the reference returned by the wait.
				var present = PointCloud.FromHandle(imgHandle, ShareObject.No);
				return RegisterComposite(present);
			}
			return null;
		}



		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		public PointCloud WaitFor(UsTimeSpan timeout, System.Threading.CancellationToken token)
		{
			WaitStatus waitStatus;
			var present = WaitFor(timeout, token, out waitStatus);
			// Cancellation surfaces as a status here and is turned into an exception like a
			// timeout or an abort.
			ThrowOnNonOkWaitStatus(waitStatus, Parent?.DebugLocator ?? "");
			return present;
		}

		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// Chunk data is populated in a corresponding <see cref="NodeMapDictionary"/>.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public PointCloud WaitFor(UsTimeSpan timeout, CancellationToken token, out WaitStatus waitStatus, out NodeMapDictionary nodeMaps)
		{
			// nodeMaps stays null when no point cloud arrived, including after cancellation.
			nodeMaps = null;
			var present = this.WaitFor(timeout, token, out waitStatus);
			if (present != null) { nodeMaps = this.RegisterBufferNodeMaps(new BufferNodeMapDictionary(present)); }
			return present;
		}

		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// </summary>
		/// <param name="timeout">Timeout used by the waiting step.</param>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		/// <returns>The acquired point cloud.</returns>
		public PointCloud WaitFor(UsTimeSpan timeout, CancellationToken token, out NodeMapDictionary nodeMaps)
		{
			nodeMaps = null;
			var present = this.WaitFor(timeout, token);
			// Node maps are built only for a point cloud that was actually received.
			if (present != null) { nodeMaps = this.RegisterBufferNodeMaps(new BufferNodeMapDictionary(present)); }
			return present;
		}

		/// <summary>
		/// Waits for the next point cloud in PointCloudStream.
		/// </summary>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		public PointCloud Wait(out Driver.WaitStatus waitStatus) { return this.WaitFor( INFINITY, out waitStatus); }
		/// <summary>
		/// Waits for the next point cloud in PointCloudStream.
		/// </summary>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public PointCloud Wait() { return this.WaitFor( INFINITY); }
		/// <summary>
		/// Waits for the next point cloud in PointCloudStream.
		/// </summary>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="waitStatus">This argument is set to the status of the
		/// waiting operation after the end of the call.</param>
		public PointCloud Wait(System.Threading.CancellationToken token, out Driver.WaitStatus waitStatus)
		{
			// With INFINITY, only the token or an abort ends the wait early.
			return WaitFor(INFINITY, token, out waitStatus);
		}

		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// </summary>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		/// <exception cref="CvbException">The wait operation returned a
		/// status code indicating a timeout or an abort.</exception>
		public PointCloud Wait(System.Threading.CancellationToken token)
		{
			// With INFINITY, only cancellation or an abort makes this throw.
			return WaitFor(INFINITY, token);
		}

		/// <summary>
		/// Waits for the next PointCloud in PointCloudStream.WaitFor.
		/// Chunk data is populated in a corresponding <see cref="NodeMapDictionary"/>.
		/// </summary>
		/// <param name="token">Cancellation token supplied to this call.</param>
		/// <param name="nodeMaps">Chunk node-map per buffer as retrieved.</param>
		/// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
		public PointCloud Wait(System.Threading.CancellationToken token, out NodeMapDictionary nodeMaps)
		{
			// This goes through the throwing overload, so cancellation or an abort raises an
			// exception instead of leaving nodeMaps null.
			return WaitFor(INFINITY, token, out nodeMaps);
		}
		#endregion
	}
}
