using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// A generic class representing stream functionality of
    /// <see cref="Device"/> objects.
    /// </summary>
    [DebuggerDisplay("Running = {IsRunning}")]
    public abstract class Stream : IStream, IAcquisition, IDisposable
    {
        /// <summary>
        /// Contains the maximum amount of time a <see cref="Stream"/> waiting method can
        /// wait for an image. This value is usually used to wait indefinately.
        /// </summary>
        public static readonly UsTimeSpan MaxTimeoutValue = UsTimeSpan.FromMilliseconds(int.MaxValue);

        /// <summary>
        /// Base for the strategies that drive one acquisition interface of the parent device. The
        /// stream holds exactly one engine at a time and hands every start, stop, wait and snapshot
        /// to it.
        /// </summary>
        internal abstract class AcquisitionEngine
        {
            protected AcquisitionEngine(Device parent)
            {
                Parent = parent;
                // The last timeout starts as the system default, so a request for that same
                // default value never reaches the driver.
                LastTimeout = SystemInfo.DefaultTimeout;
            }

            /// <summary>
            /// Gets the interface used to manage this <see cref="Stream"/>.
            /// </summary>
            public abstract AcquisitionInterface AcquisitionInterface { get; }
            /// <summary>
            /// Gets the parent <see cref="Device"/>.
            /// </summary>
            public Device Parent { get; private set; }

            /// <summary>
            /// Gets the stream index.
            /// </summary>
            public abstract int StreamIndex { get; }

            /// <summary>
            /// Validates the span and passes it to the driver as whole milliseconds. A 2 s span,
            /// for example, is sent as 2000. The driver is called only when the value differs from
            /// the last one set, which saves a native call on every wait in a loop.
            /// </summary>
            protected void SetTimeout(UsTimeSpan timeSpan)
            {
                if (LastTimeout != timeSpan)
                {
                    // The accepted range is 0 up to MaxTimeoutValue (int.MaxValue ms), so the cast
                    // to uint below cannot wrap.
                    if (timeSpan.TotalTicks < 0 || timeSpan > MaxTimeoutValue)
                    {
                        throw new ArgumentOutOfRangeException("timeSpan", string.Format(Properties.Messages.ValueOutOfRange, UsTimeSpan.FromMilliseconds(0), timeSpan, MaxTimeoutValue));
                    }

                    Processing.StandardProcessing(() => DriverLib.SetTimeout(Parent.Handle, (uint)timeSpan.TotalMilliseconds));
                    // The new value is recorded only after the driver accepted it. If the driver
                    // call throws, the next call tries again.
                    LastTimeout = timeSpan;
                }
            }

            /// <summary>
            /// Grab2 is preferred whenever the device offers both interfaces. A device with neither
            /// makes the stream constructor throw.
            /// </summary>
            public static AcquisitionInterface GetBestAcquisitionInterface(Device device)
            {
                if (device.IsDisposed)
                {
                    throw new ObjectDisposedException(device.GetType().Name);
                }

                if (DriverLib.CanGrab2(device.Handle))
                {
                    return AcquisitionInterface.Grab2;
                }
                if (DriverLib.CanGrabber(device.Handle))
                {
                    return AcquisitionInterface.Grabber;
                }
                throw new NotImplementedException(string.Format(Properties.Messages.UnsupportedValue, "Driver Acquisition Interface", "IGrabber, IGrab2"));
            }

            /// <summary>
            /// Called to retrieve a single image of this <see cref="Stream"/>.
            /// </summary>
            /// <param name="timeSpan">The time span the method can maximally wait for the image to become available.</param>
            /// <param name="imageHandle">Receives the image handle.</param>
            /// <returns>
            /// Operation result.
            /// </returns>
            /// <exception cref="UnsupportedDeviceFeatureException">
            /// The driver system does not support the requested functionality.
            /// </exception>
            public abstract WaitStatus GetTimedSnapshot(UsTimeSpan timeSpan, out IntPtr imageHandle);

            public abstract void Start();
            public abstract WaitStatus WaitFor(UsTimeSpan timeSpan, out IntPtr imageHandle);
            public abstract int Abort();
            public abstract int Stop();

            public abstract bool IsRunning { get; }

            public UsTimeSpan LastTimeout { get; private set; }

            /// <summary>
            /// Maps a driver result to a wait status. Two specific negative codes become Timeout
            /// and Abort, any non-negative value is Ok, and every other negative value throws with
            /// the device locator in the message.
            /// </summary>
            protected WaitStatus CvbResultToWaitResult(int result)
            {
                switch (result)
                {
                    case ErrorCodes.Timeout: return WaitStatus.Timeout;
                    case ErrorCodes.GrabAborted: return WaitStatus.Abort;
                }

                if (result >= 0)
                {
                    return WaitStatus.Ok;
                }

                throw CvbException.FromCvbResult(result, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
            }
        }

        #region Grabber

        /// <summary>
        /// Engine for the Grabber interface. Its running state exists only in this object: Start,
        /// Stop and Abort never call the driver, and each wait performs its own Snap.
        /// </summary>
        private class Grab : AcquisitionEngine
        {
            public Grab(Device device, int streamIndex)
                : base(device)
            {
                if (streamIndex != 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, 0, streamIndex, 1));
                }

                if (!DriverLib.CanGrabber(device.Handle))
                {
                    throw new NotImplementedException(string.Format(Properties.Messages.NoInterface, "IGrabber"));
                }

                // A fresh engine always starts in the stopped state, even if another engine left
                // the device running.
                _isRunning = false;
            }

            public override AcquisitionInterface AcquisitionInterface
            {
                get { return AcquisitionInterface.Grabber; }
            }

            public override WaitStatus GetTimedSnapshot(UsTimeSpan timeSpan, out IntPtr imageHandle)
            {
                imageHandle = IntPtr.Zero;

                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }
                // A snapshot is refused while started. WaitFor below requires the opposite, so the
                // two ways of getting images never overlap.
                if (_isRunning)
                {
                    throw CvbException.FromCvbResult(ErrorCodes.Busy, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
                }

                SetTimeout(timeSpan);

                var result = DriverLib.Snap(Parent.Handle);
                return CvbResultToWaitResult(result);
            }

            /// <summary>
            /// Volatile because the observer loop task reads IsRunning on another thread while Stop
            /// or Abort may clear it.
            /// </summary>
            private volatile bool _isRunning;
      
            public override void Start()
            {
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }
                if (_isRunning)
                {
                    throw CvbException.FromCvbResult(ErrorCodes.Busy, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
                }

                // Only the flag changes here, so starting twice throws instead of being ignored.
                _isRunning = true;
            }

            public override WaitStatus WaitFor(UsTimeSpan timeSpan, out IntPtr imageHandle)
            {
                imageHandle = IntPtr.Zero;

                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }
                // Waiting requires a prior Start. The same result code as the snapshot check is
                // reported.
                if (!_isRunning)
                {
                    throw CvbException.FromCvbResult(ErrorCodes.Busy, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
                }

                SetTimeout(timeSpan);

                var result = DriverLib.Snap(Parent.Handle);
                return CvbResultToWaitResult(result);
            }

            /// <summary>
            /// Always returns 0 unless the parent is disposed, so Stream.Stop and TryStop see
            /// success.
            /// </summary>
            public override int Stop()
            {
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }

                _isRunning = false;
                return 0;
            }

            /// <summary>
            /// This interface has no separate abort, so Abort behaves exactly like Stop.
            /// </summary>
            public override int Abort()
            {
                return Stop();
            }

            public override bool IsRunning
            {
                get { return _isRunning; }
            }

            public override int StreamIndex
            {
                get { return 0; }
            }
        }

        #endregion

        #region Grab2

        /// <summary>
        /// Engine for the Grab2 interface. Start, wait, stop and abort go to the driver, and the
        /// running state is read back from the driver on every query.
        /// </summary>
        private class Grab2 : AcquisitionEngine
        {
            public Grab2(Device device, int streamIndex) : base(device)
            {
                if (streamIndex != 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format(Properties.Messages.ValueOutOfRange, 0, streamIndex, 1));
                }

                if (!DriverLib.CanGrab2(device.Handle))
                {
                    throw new NotImplementedException(string.Format(Properties.Messages.NoInterface, "IGrab2"));
                }
            }

            public override AcquisitionInterface AcquisitionInterface
            {
                get { return AcquisitionInterface.Grab2; }
            }

            public override WaitStatus GetTimedSnapshot(UsTimeSpan timeSpan, out IntPtr imageHandle)
            {
                imageHandle = IntPtr.Zero;

                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }
                // A snapshot while acquisition is running is refused, using the same result code
                // as the Grabber engine.
                if (IsRunning)
                {
                    throw CvbException.FromCvbResult(ErrorCodes.Busy, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
                }

                SetTimeout(timeSpan);

                var result = DriverLib.Snap(Parent.Handle);
                return CvbResultToWaitResult(result);
            }

            public override void Start()
            {
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }

                // A negative result throws, and nothing is recorded locally, because IsRunning is
                // always queried from the driver.
                var result = DriverLib.G2Grab(Parent.Handle);
                if (result < 0)
                {
                    throw CvbException.FromCvbResult(result, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
                }
            }

            public override WaitStatus WaitFor(UsTimeSpan timeSpan, out IntPtr imageHandle)
            {
                imageHandle = IntPtr.Zero;
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }

                // Unlike the Grabber engine, there is no local running check here. A wait on a
                // stopped device is left to the driver's result.
                SetTimeout(timeSpan);

                var result = DriverLib.G2Wait(Parent.Handle);
                return CvbResultToWaitResult(result);
            }

            /// <summary>
            /// Stop passes false and Abort passes true to the same freeze call. Both return the raw
            /// driver result, and the caller decides whether a negative value throws.
            /// </summary>
            public override int Stop()
            {
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }

                return DriverLib.G2Freeze(Parent.Handle, false);
            }

            public override int Abort()
            {
                if (Parent.IsDisposed)
                {
                    throw new ObjectDisposedException(Parent.GetType().Name);
                }

                return DriverLib.G2Freeze(Parent.Handle, true);
            }

            public override bool IsRunning
            {
                get
                {
                    // A disposed parent reports not running instead of throwing. This lets Dispose
                    // and the observer loop finish cleanly after the device is gone.
                    if (Parent.IsDisposed)
                    {
                        return false;
                    }

                    const int GrabInfoGrabActive = 5; // grab running
                    double value;
                    var result = DriverLib.G2GetGrabStatus(Parent.Handle, GrabInfoGrabActive, out value);
                    if (result < 0)
                    {
                        throw CvbException.FromCvbResult(result, string.Format(Properties.Messages.InformationMissing, "GrabStatus"));
                    }

                    // Any non-zero status value counts as running.
                    return !(value == 0.0);
                }
            }

            public override int StreamIndex
            {
                get { return 0; }
            }
        }

        #endregion

        /// <summary>
        /// Assigning the property below goes through its setter, which creates the engine.
        /// CurrentAcquisitionEngine is still null at that point, so the busy check is skipped.
        /// </summary>
        internal Stream(Device device, AcquisitionInterface iface, int streamIndex)
        {
            Parent = device;

            AcquisitionInterface = iface;
        }

        /// <summary>
        /// Chooses the engine automatically, preferring Grab2. This throws for disposed devices and
        /// for devices with neither interface.
        /// </summary>
        internal Stream(Device device, int streamIndex) : this(device, AcquisitionEngine.GetBestAcquisitionInterface(device), streamIndex)
        {
        }

        /// <summary>
        /// The finalizer touches nothing, because the engine and the ring buffer are managed
        /// objects that may already have been finalized.
        /// </summary>
        ~Stream()
        {
            // No need to suppress finalization; we're executing in the finalizer already.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Acquisition is aborted before the ring buffer is disposed, so the driver stops filling
        /// buffers before they are released. TryAbort also sends OnCompleted to any remaining
        /// observers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // shutdown acquisition
                TryAbort();

                if (RingBuffer != null)
                {
                    RingBuffer.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the statistics of this <see cref="Stream"/>.
        /// </summary>
        public abstract StreamStatistics Statistics { get; }

        /// <summary>
        /// Gets the ring buffer of this <see cref="Stream"/>.
        /// </summary>
        public abstract IRingBuffer RingBuffer { get; }

        /// <summary>
        /// Creates the image handed out by the waiting methods.
        /// </summary>
        /// <param name="handle">The image handle.</param>
        protected abstract StreamImage MakeStreamImage(IntPtr handle);

        /// <summary>
        /// Creates the image handed out by the snapshot methods.
        /// </summary>
        /// <param name="handle">The image handle.</param>
        protected abstract StreamImage MakeSnapshotImage(IntPtr handle);

        /// <summary>
        /// Gets/Sets the interface used to manage this <see cref="Stream"/>.
        /// </summary>
        /// <value>A valid <see cref="AcquisitionInterface"/> value.</value>
        /// <exception cref="InvalidOperationException">
        /// The value cannot be changed while acquisition is ongoing.
        /// </exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        public AcquisitionInterface AcquisitionInterface
        {
            get { return CurrentAcquisitionEngine.AcquisitionInterface; }
            // Setting the current interface again is a no-op, even while running. Switching to
            // another interface is allowed only while stopped, and a new engine is created each
            // time.
            set
            {
                var current = CurrentAcquisitionEngine;
                if (current != null && current.AcquisitionInterface == value)
                {
                    return;
                }
                // Swapping engines while running would leave the old engine's acquisition running,
                // with no remaining reference to stop it.
                if (current != null && current.IsRunning)
                {
                    throw new InvalidOperationException(string.Format(Properties.Messages.Busy, Parent.DebugLocator));
                }

              switch (value)
              {
                case AcquisitionInterface.Grabber: CurrentAcquisitionEngine = new Grab(Parent, 0); break;
                case AcquisitionInterface.Grab2: CurrentAcquisitionEngine = new Grab2(Parent, 0); break;
                default: throw new NotImplementedException(string.Format(Properties.Messages.UnsupportedValue, "Driver Acquisition Interface", value.ToString()));
              }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal AcquisitionEngine CurrentAcquisitionEngine { get; private set; }

        /// <summary>
        /// Gets the parent <see cref="Device"/>.
        /// </summary>
        public Device Parent { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Stream"/> is an indexed stream.
        /// </summary>
        /// <see cref="Driver.IndexedStream"/>
        public virtual bool IsIndexed
        {
            get { return false; }
        }

        /// <summary>
        /// Called to retrieve a single image of this <see cref="Stream"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="StreamImage"/> containing the image. This method queues until the image gets
        /// transmitted by the physical device.
        /// </returns>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        public virtual StreamImage GetSnapshot()
        {
            // Snapshots are refused while running or while observers are subscribed, because the
            // observer loop task would otherwise compete for the same images.
            if (IsRunning)
            {
                throw new InvalidOperationException(string.Format(Properties.Messages.InvalidOperation, "GetSnapshot", "IsRunning"));
            }
            if (_observers.Count > 0)
            {
                throw new InvalidOperationException(string.Format(Properties.Messages.InvalidCombination, "GetSnapshot", "Observers registered"));
            }

            // Waits in MaxTimeoutValue slices. A Timeout just starts another wait, so this returns
            // only on Ok, throws on Abort, or throws from the driver.
            while (true)
            {
                WaitStatus status;
                var img = GetTimedSnapshot(MaxTimeoutValue, out status);
                switch (status)
                {
                    case WaitStatus.Ok: return img;
                    case WaitStatus.Abort: throw new OperationCanceledException(string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
                }
            }
        }

        /// <summary>
        /// Called to retrieve a single image of this <see cref="Stream"/>.
        /// </summary>
        /// <param name="timeSpan">The time span the method can maximally wait for the image to become available.</param>
        /// <returns>
        /// A <see cref="StreamImage"/> containing the image. This method queues until the image gets
        /// transmitted by the physical device or <paramref name="timeSpan"/> elapsed.
        /// </returns>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        public virtual StreamImage GetTimedSnapshot(UsTimeSpan timeSpan)
        {
            WaitStatus status;
            var img = GetTimedSnapshot(timeSpan, out status);
            CompositeStreamBase.ThrowOnNonOkWaitStatus(status, Parent.DebugLocator);
            return img;
        }

        /// <summary>
        /// Called to retrieve a single image of this <see cref="Stream"/>.
        /// </summary>
        /// <param name="timeSpan">The time span the method can maximally wait for the image to become available.</param>
        /// <param name="status">Receives the wait result of the operation.</param>
        /// <returns>
        /// A <see cref="StreamImage"/> containing the image. This method queues until the image gets
        /// transmitted by the physical device or <paramref name="timeSpan"/> elapsed.
        /// No image will be returned if <paramref name="status"/> is not <see cref="WaitStatus.Ok"/>
        /// </returns>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        public virtual StreamImage GetTimedSnapshot(UsTimeSpan timeSpan, out WaitStatus status)
        {
            if (IsRunning)
            {
                throw new InvalidOperationException(string.Format(Properties.Messages.InvalidOperation, "GetTimedSnapshot", "IsRunning"));
            }
            if (_observers.Count > 0)
            {
                throw new InvalidOperationException(string.Format(Properties.Messages.InvalidCombination, "GetTimedSnapshot", "Observers registered"));
            }

            // No SetTimeout() required. CurrentAcquisitionEngine does that.
            IntPtr handle;
            // A non-Ok status returns null. The caller must check status before using the result.
            status = CurrentAcquisitionEngine.GetTimedSnapshot(timeSpan, out handle);
            if (status == WaitStatus.Ok)
            {
                var image = MakeSnapshotImage(handle);
                // The device is notified of every image acquired here before the image is returned
                // to the caller.
                Parent.OnImageAcquired(image);
                return image;
            }

            return null;
        }

        /// <summary>
        /// Queues an asynchrouneus acquisition of this <see cref="Stream"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Calling of this method alternately with other methods that start acquisition in this instance or <see cref="SuperDriverLib"/> is not allowed.
        /// <para>also</para>
        /// Calling this method while the <see cref="Stream"/> is busy is not allowed.
        /// <para>also</para>
        /// Calling this method while there is an active <see cref="StreamImage"/> is not allowed.
        /// </exception>
        /// <exception cref="CvbException">An error occurred within the CVB driver.</exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This method returns immedetiately and does not wait for anything. It triggers
        /// the start of the acquisition of this <see cref="Stream"/>. After a return of this method off <see cref="AcquisitionStatus.Running"/>
        /// the <see cref="Stream"/> is in <see cref="AcquisitionStatus.Running"/> state.
        /// </para>
        /// <para>
        /// To check if the <see cref="Stream"/> is in running state use the <see cref="IsRunning"/> member.
        /// </para>
        /// <para>
        /// After a call to this method you can call <see cref="Stop"/> or <see cref="Abort"/>
        /// to bring the <see cref="Stream"/> back into non running state.
        /// </para>
        /// </remarks>
        public void Start()
        {
            // No local state is kept. Whether a second Start throws depends on the engine: Grabber
            // throws, and Grab2 leaves it to the driver.
            CurrentAcquisitionEngine.Start();
        }

        /// <summary>
        /// Queues until an image becomes available and returns it.
        /// </summary>
        /// <returns>
        ///     <para>The next available <see cref="StreamImage"/> is returned. Will queue until an image becomes available.</para>
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Calling of this method alternately with other methods that start acquisition in this instance or <see cref="SuperDriverLib"/> is not allowed.
        /// <para>also</para>
        /// Calling this method while there is an active <see cref="StreamImage"/> is not allowed.
        /// <para></para>
        /// Calling of this method is not allowed while <see cref="IsRunning"/> is <c>false</c>.
        /// </exception>
        /// <exception cref="CvbException">An error occurred within the CVB driver.</exception>
        /// <exception cref="OperationCanceledException">
        /// This <see cref="Stream"/> is aborted.
        /// </exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// If there is an image in the buffer queue the method returns it immediately. If not the method queues until the next image becomes available.
        /// </para>
        /// <para>
        /// If there are one or more buffers available ownership of the earliest filled buffer will be transferred to you. This means you are responsible to dispose
        /// the returned <see cref="StreamImage"/> when you no longer need it.
        /// </para>
        /// </remarks>
        public virtual StreamImage Wait()
        {
            // Status starts as Ok so that the check in finally is handed Ok if the inner call
            // throws before assigning it. The original exception then propagates.
            var status = WaitStatus.Ok;
            try
            {
                return Wait(out status);
            }
            finally
            {
                CompositeStreamBase.ThrowOnNonOkWaitStatus(status, Parent.DebugLocator);
            }
        }

        /// <summary>
        /// Queues until an image becomes available and returns it.
        /// </summary>
        /// <param name="status">The wait result of the operation.</param>
        /// <returns>
        ///     <para>The next available <see cref="StreamImage"/> is returned. No image will be returned for non-<see cref="WaitStatus.Ok"/> return status. Will queue until an image becomes available.</para>
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Calling of this method alternately with other methods that start acquisition in this instance or <see cref="SuperDriverLib"/> is not allowed.
        /// <para>also</para>
        /// Calling this method while there is an active <see cref="StreamImage"/> is not allowed.
        /// <para></para>
        /// Calling of this method is not allowed while <see cref="IsRunning"/> is <c>false</c>.
        /// </exception>
        /// <exception cref="CvbException">An error occurred within the CVB driver.</exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// If there is an image in the buffer queue the method returns it immediately. If not the method queues until the next image becomes available.
        /// </para>
        /// <para>
        /// If there are one or more buffers available ownership of the earliest filled buffer will be transferred to you. This means you are responsible to dispose
        /// the returned <see cref="StreamImage"/> when you no longer need it.
        /// </para>
        /// </remarks>
        public virtual StreamImage Wait(out WaitStatus status)
        {
            StreamImage img;
            // A Timeout loops and waits again, so this returns null only for Abort. For Abort,
            // status is set accordingly.
            while (true)
            {
                img = WaitFor(MaxTimeoutValue, out status);
                switch (status)
                {
                    case WaitStatus.Ok: return img;
                    case WaitStatus.Abort: return null;
                }
            }
        }

        /// <summary>
        /// Queues for a predefined time value until an image becomes available and returns it.
        /// </summary>
        /// <param name="timeSpan">The time span the method can maximally wait for the image to become available.</param>
        /// <returns>
        ///     <para>The next available <see cref="StreamImage"/> is returned. Will queue for <paramref name="timeSpan"/> until an image becomes available or
        ///     the time runs out.</para>
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Calling of this method alternately with other methods that start acquisition in this instance or <see cref="SuperDriverLib"/> is not allowed.
        /// <para>also</para>
        /// Calling this method while there is an active <see cref="StreamImage"/> is not allowed.
        /// <para></para>
        /// Calling of this method is not allowed while <see cref="IsRunning"/> is <c>false</c>.
        /// </exception>
        /// <exception cref="CvbException">An error occurred within the CVB driver.</exception>
        /// <exception cref="TimeoutException">
        /// The acquisition timed out.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// This <see cref="Stream"/> is aborted.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="timeSpan"/> is less than <see cref="UsTimeSpan.Zero"/> or <paramref name="timeSpan"/> is greater than <see cref="MaxTimeoutValue"/>.
        /// </exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// If there is an image in the buffer queue the method returns it immediately. If not the method queues for <paramref name="timeSpan"/>
        /// until the next image becomes available.
        /// </para>
        /// <para>
        /// If there are one or more buffers available ownership of the earliest filled buffer will be transferred to you. This means you are responsible to
        /// dispose the returned <see cref="StreamImage"/> when you no longer need it.
        /// </para>
        /// </remarks>
        public virtual StreamImage WaitFor(UsTimeSpan timeSpan)
        {
            // Status starts as Ok so that the check in finally is handed Ok if the inner call
            // throws before assigning it.
            var status = WaitStatus.Ok;
            try
            {
                return WaitFor(timeSpan, out status);
            }
            finally
            {
                CompositeStreamBase.ThrowOnNonOkWaitStatus(status, Parent.DebugLocator);
            }
        }

        /// <summary>
        /// Queues for a predefined time value until an image becomes available and returns it.
        /// </summary>
        /// <param name="timeSpan">The time span the method can maximally wait for the image to become available.</param>
        /// <param name="status">Receives the result of the operation</param>
        /// <returns>
        ///     <para>The next available <see cref="StreamImage"/> is returned. No image will be returned for non-<see cref="WaitStatus.Ok"/> return status. Will queue for <paramref name="timeSpan"/> until an image becomes available or
        ///     the time runs out.</para>
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Calling of this method alternately with other methods that start acquisition in this instance or <see cref="SuperDriverLib"/> is not allowed.
        /// <para>also</para>
        /// Calling this method while there is an active <see cref="StreamImage"/> is not allowed.
        /// <para></para>
        /// Calling of this method is not allowed while <see cref="IsRunning"/> is <c>false</c>.
        /// </exception>
        /// <exception cref="CvbException">An error occurred within the CVB driver.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="timeSpan"/> is less than <see cref="UsTimeSpan.Zero"/> or <paramref name="timeSpan"/> is greater than <see cref="MaxTimeoutValue"/>.
        /// </exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// If there is an image in the buffer queue the method returns it immediately. If not the method queues for <paramref name="timeSpan"/>
        /// until the next image becomes available.
        /// </para>
        /// <para>
        /// If there are one or more buffers available ownership of the earliest filled buffer will be transferred to you. This means you are responsible to
        /// dispose the returned <see cref="StreamImage"/> when you no longer need it.
        /// </para>
        /// </remarks>
        public virtual StreamImage WaitFor(UsTimeSpan timeSpan, out WaitStatus status)
        {
            // Unlike InnerWaitFor, this public path refuses to run while stopped or while
            // observers are subscribed. The observer loop must be the only consumer of images
            // while it runs.
            if (!IsRunning)
            {
                throw new InvalidOperationException(string.Format(Properties.Messages.InvalidOperation, "WaitFor", "not IsRunning"));
            }

            if (_observers.Count > 0)
            {
                throw new InvalidOperationException(string.Format(Properties.Messages.InvalidCombination, "Wait", "Observers registered"));
            }

            StreamImage image;
            status = InnerWaitFor(timeSpan, out image);

            return image;
        }

        /// <summary>
        /// Specialized method, intended to be used in <see cref="ObservableAcquisitionLoop"/> only. Main use-case is to allow derived classes to return a newly created image without sending it to observers.
        /// </summary>
        /// <param name="timeSpan">The time value the method should wait for the image</param>
        /// <param name="image">OUT: The image which was retrieved, if this function returns with <see cref="WaitStatus.Ok"/>, or <c>null</c> otherwise</param>
        /// <returns>
        /// The status of the wait, which was used internally to retrieve the image. This can be used to react on the status, e.g. by aborting the acquisition on <see cref="WaitStatus.Abort"/> etc.
        /// </returns>
        internal virtual WaitStatus InnerWaitFor(UsTimeSpan timeSpan, out StreamImage image)
        {
            // Has no running or observer checks, so the observer loop can call it while observers
            // are registered. Derived classes can return their own image here without it being
            // sent to observers.
            IntPtr imageHandle;
            var status = CurrentAcquisitionEngine.WaitFor(timeSpan, out imageHandle);
            if (status == WaitStatus.Ok)
            {
                // The image reaches the device's acquired-image notification here. Sending it to
                // observers is left to the caller.
                image = MakeStreamImage(imageHandle);
                Parent.OnImageAcquired(image);
                return status;
            }

            image = null;
            return status;
        }

        /// <summary>
        /// Instructs the <see cref="Stream"/> to stop after all buffers in the <see cref="Driver.RingBuffer"/> are transferred.
        /// </summary>
        /// <exception cref="CvbException">An error occurred within the CVB driver.</exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This method queues until the <see cref="Stream"/> is stopped. Depending on the <see cref="Driver.RingBuffer"/> size this can take a while.
        /// </para>
        /// </remarks>
        public void Stop()
        {
            // Observers are told OnCompleted only after the engine reports success. A negative
            // result throws and leaves them subscribed.
            var result = CurrentAcquisitionEngine.Stop();
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
            }

            SendCompleteToObservers();
        }

        /// <summary>
        /// Try to instruct the <see cref="Stream"/> to stop after all buffers in the <see cref="Driver.RingBuffer"/> are transferred.
        /// </summary>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <returns><c>true</c> if the <see cref="Stream"/> was stopped successfully, <c>false</c> if not (e.g. because of a missing connection)</returns>
        public virtual bool TryStop()
        {
            // Returns false on a negative engine result without notifying observers. Disposal
            // errors from the engine still throw.
            if (CurrentAcquisitionEngine.Stop() < 0)
            {
                return false;
            }

            SendCompleteToObservers();
            return true;
        }

        /// <summary>
        /// Instructs the <see cref="Stream"/> to stop immediately.
        /// </summary>
        /// <exception cref="CvbException">An error occurred within the CVB driver.</exception>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This method queues until the <see cref="Stream"/> is stopped.
        /// </para>
        /// </remarks>
        public void Abort()
        {
            // Abort differs from Stop only in what the engine does. Observer notification follows
            // the same rule: OnCompleted only on success.
            var result = CurrentAcquisitionEngine.Abort();
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, string.Format(Properties.Messages.AcquisitionError, Parent.DebugLocator));
            }

            SendCompleteToObservers();
        }

        /// <summary>
        /// Try to instruct the <see cref="Stream"/> to stop immediately.
        /// </summary>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <returns><c>true</c> if the <see cref="Stream"/> was aborted successfully, <c>false</c> if not (e.g. because of a missing connection)</returns>
        public virtual bool TryAbort()
        {
            // Used by Dispose and by the observer loop. A negative result returns false without
            // notifying observers.
            if (CurrentAcquisitionEngine.Abort() < 0)
            {
                return false;
            }

            SendCompleteToObservers();
            return true;
        }

        /// <summary>
        /// Gets the acquisition running state of this <see cref="Stream"/>.
        /// </summary>
        /// <value><c>true</c> if the <see cref="Stream"/> is running otherwise <c>false</c>.</value>
        /// <exception cref="UnsupportedDeviceFeatureException">
        /// The driver system does not support the requested functionality.
        /// </exception>
        /// <remarks>
        /// <para>
        /// To start the <see cref="Stream"/> call <see cref="Start"/> and to stop it you can use
        /// <see cref="Stop"/> or <see cref="Abort"/>.
        /// </para>
        /// </remarks>
        public bool IsRunning
        {
            get { return CurrentAcquisitionEngine.IsRunning; }
        }

        #region Observable implementation

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<IObserver<StreamImage>> _observers = new List<IObserver<StreamImage>>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object ObserversLockAnchor = new object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Task _loop;

        /// <summary>
        /// The first observer starts acquisition if it is not already running. Only the call that
        /// adds the first observer, or finds the last loop ended, starts the loop task.
        /// </summary>
        public virtual IDisposable Subscribe(IObserver<StreamImage> observer)
        {
            if (observer == null)
            {
                throw new ArgumentNullException("observer");
            }

            // Start runs inside the lock, so two concurrent first subscribers cannot both start
            // acquisition.
            Task loop = null;
            lock (ObserversLockAnchor)
            {
                if (_observers.Count == 0 && !IsRunning)
                {
                    Start();
                }
                if (_observers.Count == 0 || _loop.IsCompleted)
                {
                    loop = _loop = new Task(ObservableAcquisitionLoop, TaskCreationOptions.LongRunning);
                }

                // An observer is held only once, so a single Unsubscribe removes it completely.
                if (!_observers.Contains(observer))
                {
                    _observers.Add(observer);
                }
            }

            // LongRunning because the loop blocks in driver waits of up to MaxTimeoutValue for as
            // long as acquisition runs.
            loop?.Start();

            return new Unsubscriber(this, observer);
        }

        /// <summary>
        /// Handle returned by Subscribe. Disposing it removes its observer. Disposing it again is
        /// harmless once the observer is gone.
        /// </summary>
        private class Unsubscriber : IDisposable
        {
            private readonly Stream _stream;
            private readonly IObserver<StreamImage> _observer;

            public Unsubscriber(Stream stream, IObserver<StreamImage> observer)
            {
                _stream = stream;
                _observer = observer;
            }

            public void Dispose()
            {
                _stream.Unsubscribe(_observer);
            }
        }

        /// <summary>
        /// Runs on a task started by Subscribe. It ends only when IsRunning reads false, which is
        /// checked after each wait returns.
        /// </summary>
        protected virtual void ObservableAcquisitionLoop()
        {
            // We need to check IsRunning after every call to Wait() in case it was stopped / aborted
            while (IsRunning)
            {
                try
                {
                    // This Inner-call is intended to hand out the Image to the observers by itself.
                    StreamImage image;
                    // A Timeout falls through and the loop simply waits again.
                    switch (InnerWaitFor(MaxTimeoutValue, out image))
                    {
                        case WaitStatus.Ok:
                            SendImageToObservers(image);
                            break;
                        // An Abort may come from Unsubscribe, Stop, Abort or the device itself.
                        // Calling TryAbort makes the engine stop and sends OnCompleted to
                        // observers.
                        case WaitStatus.Abort:
                            // from whatever side, make sure the acquisition gets stopped
                            TryAbort();
                            break;
                    }
                }
                catch (Exception caught)
                {
                    // Errors are forwarded as OnError while the loop keeps running, so one failed
                    // wait does not end the subscription.
                    SendErrorToObservers(caught);
                }
            }
        }

        /// <summary>
        /// Only removing the last observer aborts acquisition. Removing an unknown observer leaves
        /// the count unchanged and changes nothing.
        /// </summary>
        private void Unsubscribe(IObserver<StreamImage> observer)
        {
            bool stopAcquisition = false;
            lock (ObserversLockAnchor)
            {
                // An empty list means acquisition was already handed back, so a repeated
                // unsubscribe does not abort a stream started by other means.
                if (_observers.Count == 0)
                {
                    return;
                }

                _observers.Remove(observer);
                stopAcquisition = _observers.Count == 0;
            }
            // Aborting happens outside the lock, so the driver call and the OnCompleted callbacks
            // do not block Subscribe or the snapshot of the observer list.
            if (stopAcquisition)
            {
                // We can't wait for the loop to stop, but it will shut down upon observing the aborted acquisition
                TryAbort();
            }
        }

        protected void SendCompleteToObservers()
        {
            SafeForEachObserver(observer => observer.OnCompleted());
        }

        protected void SendErrorToObservers(Exception error)
        {
            SafeForEachObserver(observer => observer.OnError(error));
        }

        /// <summary>
        /// The same image instance goes to every observer.
        /// </summary>
        protected void SendImageToObservers(StreamImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            SafeForEachObserver(observer => observer.OnNext(image));
        }

        /// <summary>
        /// Each observer is called in isolation. An exception thrown by one observer is swallowed,
        /// so the remaining observers still receive the call.
        /// </summary>
        private void SafeForEachObserver(Action<IObserver<StreamImage>> action)
        {
            // Iterating a copy lets observers subscribe or unsubscribe from inside a callback
            // without altering the list being enumerated. The lock is also not held during
            // callbacks.
            var snapshot = TakeObserverSnapshot();
            foreach (var observer in snapshot)
            {
                try
                {
                    if (observer != null)
                    {
                        action(observer);
                    }
                }
                catch {} // Misbehaving observers shouldn't influence others or break this class
            }
        }

        /// <summary>
        /// The copy is taken under the same lock that guards Subscribe and Unsubscribe, so it is
        /// never a half-updated list.
        /// </summary>
        private IObserver<StreamImage>[] TakeObserverSnapshot()
        {
            lock (ObserversLockAnchor)
            {
                return _observers.ToArray();
            }
        }

        #endregion
    }
}
