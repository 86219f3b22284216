using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;
using IndirectBinding = Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingFunction1<System.IntPtr>;
using VoidBinding = Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingFunctionVoid;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// Provides an abstract interface to the ring buffer backing a grab or snapshot.
	/// </summary>
	[DebuggerTypeProxy(typeof(RingBufferDebugView))]
	[DebuggerDisplay("Count = {Count}")]
	class RingBuffer : DeviceInterfaceBase, IRingBuffer
	{
		/// <summary>
		/// The fields below are hidden in the debugger so that the proxy view shows only the
		/// buffers.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const int CommandGet = 0;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private const int CommandSet = 1;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private WeakReference[] _bufferImages;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long _memoryPressure;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly object LockAnchor = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="RingBuffer"/> class.
		/// </summary>
		/// <param name="device">Device to operate on.</param>
		public RingBuffer(Device device)
			: base(device)
		{
			// The cache is sized from the driver's buffer count. Weak references let unused buffer
			// images be collected while the cache still finds live ones.
			_bufferImages = new WeakReference[Count];
			// The estimate is the per-frame pressure times the buffer count; for example, 4
			// buffers at 2,000,000 each add 8,000,000.
			_memoryPressure = GuessMemoryPressure();
			GC.AddMemoryPressure(_memoryPressure);
		}

		/// <exclude/>
		~RingBuffer()
		{
			Dispose(false);
		}

		/// <exclude/>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <exclude/>
		protected virtual void Dispose(bool disposing)
		{
			// Pressure is released on both the dispose and finalizer paths. Zeroing it stops a
			// second call from removing it twice.
			if (_memoryPressure > 0) {
				GC.RemoveMemoryPressure(_memoryPressure);
				_memoryPressure = 0;
			}

			// Buffer images are other managed objects, so they are touched only when disposing and
			// never from the finalizer.
			if (disposing) {
				UnlockBuffers(_bufferImages);
			}
		}

		private long GuessMemoryPressure()
		{
			return Device.GuessFramePressure(Parent.Handle) * Count;
		}

		/// <summary>
		/// Gets the number of buffers in this ring buffer.
		/// </summary>
		public int Count
		{
			get
			{
				if (Parent.IsDisposed)
					throw new ObjectDisposedException(Parent.GetType().Name);
				var result = -1;
				// Only the count is wanted here; the handle output of the get command is
				// discarded.
				StandardProcessing((out IntPtr dummy) => DriverLib.RBNumBuffer(Parent.Handle, CommandGet, ref result, out dummy));
				return result;
			}
		}

		/// <summary>
		/// Gets the <see cref="BufferImage" /> corresponding to the passed index.
		/// </summary>
		public RingBufferImage this[int bufferIndex]
		{
			get
			{
				if (Parent.IsDisposed)
					throw new ObjectDisposedException(Parent.GetType().Name);

				// The lock makes concurrent callers for one index share a single cached image.
				lock (LockAnchor) {
					RingBufferImage image = null;
					try {
						var weakReference = _bufferImages[bufferIndex];
						if (weakReference != null)
							image = weakReference.Target as RingBufferImage;
					} catch { }

					// A collected or disposed image is replaced by a new one for the same index.
					if (image != null && !image.IsDisposed)
						return image;

					image = new RingBufferImage(this, bufferIndex);
					_bufferImages[bufferIndex] = new WeakReference(image);
					return image;
				}
			}
		}

		/// <summary>
		/// Gets a read-only collection containing the acquisition sequence of this ring buffer.
		/// </summary>
		/// <remarks>
		/// Index 0 represents the most recently acquired image.
		/// </remarks>
		public int[] GetAcquisitionSequence()
		{
			// The count is read once, so the loop and the range check agree.
			var count = Count;
			var result = new List<int>(count);
			for (var i = 0; i < count; ++i) {
				int sequenceValue;
				// The list stops at the first failed query or out-of-range index, so it may hold
				// fewer than Count entries.
				if (DriverLib.RBBufferSeq(Parent.Handle, i, out sequenceValue) < 0)
					break;
				if (sequenceValue < 0 || sequenceValue >= count)
					break;
				result.Add(sequenceValue);
			}
			// Entries come back in reverse driver order; for example, a driver order of 2,3,0,1 is
			// returned as 1,0,3,2.
			return result.Reverse<int>().ToArray();
		}

		/// <summary>
		/// Gets or sets a value specifying how buffer locks are treated. This property should be used with care, since it allows a grab to run
		/// ahead of an image processing chain.
		/// </summary>
		public RingBufferLockMode LockMode
		{
			get
			{
				if (Parent.IsDisposed)
					throw new ObjectDisposedException(Parent.GetType().Name);
				return LockModeFromHandle(Parent.Handle);
			}
			set
			{
				if (Parent.IsDisposed)
					throw new ObjectDisposedException(Parent.GetType().Name);
				// The lock mode may change only when the device has no stream or its stream is
				// idle.
				if (Parent.StreamCount > 0 && Parent.Stream.IsRunning)
					throw new Exception("Can't change lock mode while grab is active.");
				var writeableValue = (int)value;
				StandardProcessing(() => DriverLib.RBLockMode(Parent.Handle, CommandSet, ref writeableValue));
			}
		}

		/// <summary>
		/// This is static so it can read a handle that the device has not switched to yet.
		/// </summary>
		internal static RingBufferLockMode LockModeFromHandle(IntPtr handle)
		{
			var value = 0;
			StandardProcessing(() => DriverLib.RBLockMode(handle, CommandGet, ref value));
			return (RingBufferLockMode)value;
		}

		/// <summary>
		/// Changes the number ob buffers used in subsequently started acquisitions.
		/// </summary>
		/// <remarks>
		/// This method can only be issued while grab is idle.
		/// </remarks>
		/// <param name="numBuffers">The number of buffers to be used.</param>
		/// <param name="mode">Flags that determine how to change the frame grabber.</param>
		public void ChangeCount(int numBuffers, DeviceUpdateMode mode)
		{
			if (Parent.IsDisposed)
				throw new ObjectDisposedException(Parent.GetType().Name);
			if (Parent.StreamCount > 0 && Parent.Stream.IsRunning)
				throw new Exception("Can't change number of buffers while grab is active.");
			// An unchanged count is a no-op: no new handle is requested and the cache is kept.
			if (Count == numBuffers)
				return;

			// store the old ring buffers for later unlock
			var tmpImageList = _bufferImages;
			var newImageList = new WeakReference[numBuffers];

			// The driver returns a new handle for the new count. The device must switch to it
			// before the cache reset, because the pressure estimate reads Parent.Handle and Count.
			Parent.ChangeHandle(StandardProcessing((out IntPtr handle) => DriverLib.RBNumBuffer(Parent.Handle, CommandSet, ref numBuffers, out handle)), mode);

			// reset ring buffers cache
			ResetBufferImageCache(newImageList);

			// Old buffer images are disposed only when the device image is reused; in the other
			// mode they are left to whoever holds them.
			if (mode == DeviceUpdateMode.UpdateDeviceImage)
				UnlockBuffers(tmpImageList);
		}

		internal void ResetBufferImageCache(WeakReference[] bufferImages)
		{
			_bufferImages = bufferImages;
			UpdateMemoryPressure();
		}

		/// <summary>
		/// The old estimate is removed before the new one is added, so the GC carries only one
		/// estimate at a time.
		/// </summary>
		private void UpdateMemoryPressure()
		{
			if (_memoryPressure > 0) {
				GC.RemoveMemoryPressure(_memoryPressure);
			}
			_memoryPressure = GuessMemoryPressure();
			GC.AddMemoryPressure(_memoryPressure);
		}

		/// <summary>
		/// Dead references are skipped, and each failure is swallowed so that the remaining images
		/// are still disposed.
		/// </summary>
		private static void UnlockBuffers(WeakReference[] weakBufferList)
		{
			foreach (var weakReference in weakBufferList) {
				try {
					(weakReference?.Target as RingBufferImage)?.Dispose();
				} catch { }
			}
		}

		/// <summary>
		/// Returns an enumerator to iterate over the buffers in this ring buffer.
		/// </summary>
		/// <returns>An enumerator to iterate over the buffers in this ring buffer.</returns>
		public IEnumerator<RingBufferImage> GetEnumerator()
		{
			// Count is re-read from the driver on every iteration.
			for (var i = 0; i < Count; ++i)
				yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
