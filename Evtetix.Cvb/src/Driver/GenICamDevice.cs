using System;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// This class serves as a wrapper to a GenICam Framework GenTL-based Device.
	/// There should be an instance of this class for each such device in a system.
	/// To obtain such a device, please use
	/// <see cref="DeviceFactory"/> with <see cref="DeviceFactory.GenICamGuid"/>.
	/// </summary>
	public class GenICamDevice : Device
	{
		internal GenICamDevice(System.IntPtr handle, string fileName)
			: base( handle, fileName)
		{
			// The cache is sized once from the stream count at construction. GetStream checks
			// indices against this length, not against a fresh StreamCount.
			this._streamCache = new System.WeakReference[ this.GetStreamCount()];
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Base disposal runs first; after that, any cached stream still alive is disposed
			// explicitly.
			base.Dispose( disposing);
			if( disposing == false) { return; }
			foreach( var wr in _streamCache)
			{
				var disposable = wr?.Target as CompositeStreamBase;
				if( !( disposable?.IsDisposed ?? true)) { disposable.Dispose(); }
			}
		}
		/// <summary>
		/// Gets the driver GUID.
		/// </summary>
		/// <remarks>
		/// For devices of this type, it is always <see cref="Driver.DeviceFactory.GenICamGuid"/>.
		/// </remarks>
		public override System.Guid DriverGuid => DeviceFactory.GenICamGuid;

		/// <summary>
		/// Gets the number of streams supported by this hardware device wrapping GenTL module.
		/// </summary>
		public override int StreamCount
		{
			get
			{
				if( this.IsDisposed == true) { throw new System.ObjectDisposedException( this.GetType().Name); }
				return GetStreamCount();
			}
		}
		private int GetStreamCount()
		{
			long streamCount;
			int result = DriverLib.DeviceGetStreamCount( this.Handle, out streamCount);
			if( result < 0) { throw CvbException.FromCvbResult( result); }
			// The native count is a long and is narrowed to int.
			return (int)streamCount;
		}
		/// <summary>
		/// Use <see cref="GetStream"/> on GenICamDevices.
		/// </summary>
		/// <exception cref="NotSupportedException">Use <see cref="GetStream"/> on GenICamDevices instead.</exception>
		public override Stream Stream => throw new NotSupportedException("Not supported by GenICamDevice, use GetStream instead");

		/// <summary>
		/// Gets streams offered by a GenICam-complaint device.
		/// For other types of Device, please always use the <see cref="Device.Stream"/> property.
		/// </summary>
		public T GetStream<T>(int streamIndex) where T : CompositeStreamBase
		{
			if( streamIndex < 0 || streamIndex >= _streamCache.Length )
			{
				throw new ArgumentOutOfRangeException( "streamIndex", $"{"streamIndex"} must be larger than 0 and smaller than {StreamCount}");
			}

			// Locking the array serializes lookups, so concurrent callers asking for one index get
			// the same stream object.
			lock( _streamCache)
			{
				var streamReference = _streamCache[streamIndex]?.Target as CompositeStreamBase;
				// A live cached stream is cast to T. If it was created as a different stream type,
				// the cast throws InvalidCastException.
				if( !( streamReference?.IsDisposed ?? true) ) { return (T) streamReference; }
				var stream = MakeStreamAt<T>( streamIndex);
				// Only a weak reference is cached, so an unused stream can be collected and is
				// recreated on the next call.
				_streamCache[ streamIndex ] = new WeakReference( stream );
				return stream;
			}
		}
		private T MakeStreamAt< T>( int streamIndex)
		{
			var type = typeof( T);
			// Types are compared exactly, so subclasses of these three are not accepted. The cast
			// through object is needed because T has no constraint.
			if( type == typeof( Driver.ImageStream)) { return (T) (object) new Driver.ImageStream( this, streamIndex); }
			else if( type == typeof( PointCloudStream)) { return (T) ( object) new Driver.PointCloudStream( this, streamIndex); }
			else if( type == typeof( CompositeStream)) { return (T) ( object) new Driver.CompositeStream( this, streamIndex); }
			throw new ArgumentException( "T", "Stream type not supported by this device");
		}

		/// <summary>
		/// Not supported on GenICamDevices.
		/// </summary>
		/// <exception cref="NotSupportedException">GenICamDevices do not provide a device image.</exception>
		public override DeviceImage DeviceImage => throw new NotSupportedException("GenICamDevice does not support a device image");

		[System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)]
		readonly System.WeakReference[] _streamCache;
	}
}
