using System;
using System.Threading;
using Cvb;

namespace CSMultiCam
{
	/// <summary>
	/// Class to handle asynchronous image acquisition (grab work is done in a background thread) and event notification (in the application thread).
	/// The event <see cref="AsyncAcquisitionHandler.ImageSnapped"/> is triggered at each new image. <see cref="AsyncAcquisitionHandler.End"/> method ends asynchonous acquisition
	/// and raises <see cref="AsyncAcquisitionHandler.AcquisitionTerminated"/> event.
	/// </summary>
	public class AsyncAcquisitionHandler
	{
	    /// <summary>
	    /// Occurs when an image is snapped.
	    /// </summary>
	    public event EventHandler ImageSnapped;

	    /// <summary>
	    /// Raises the <see cref="AsyncAcquisitionHandler.ImageSnapped"/> event
	    /// </summary>
        protected virtual void OnImageSnapped()
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a null reference.
            var imageSnapped = ImageSnapped;
            // Snapped events are suppressed once End has set the cancel flag, so no handler runs
            // for a frame that arrives while acquisition is stopping.
            if ((imageSnapped != null) & (!_cancelAsync))
            {
                imageSnapped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the acquisition is terminated due to a call to <see cref="End"/> method.
        /// </summary>
        public event EventHandler AcquisitionTerminated;

        /// <summary>
        /// Raises the <see cref="AcquisitionTerminated"/> event.
        /// </summary>
        protected virtual void OnAcquisitionTerminated()
        {
            var acquisitionTerminated = AcquisitionTerminated;
            if (acquisitionTerminated != null)
            {
                acquisitionTerminated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Indicates if asynchronous acquisition is stopping by a call to <see cref="End"/> method
        /// </summary>
        private volatile bool _cancelAsync = true;

        // Signal raised by the background thread after the acquisition communication has ended
	    private readonly AutoResetEvent _finished = new AutoResetEvent(false);

		/// <summary>
		/// Gets the <see cref="AcquisitionState"/> of the instance.
		/// </summary>
		public AcquisitionState State { get; private set; }

        /// <summary>
        /// Gets the <see cref="SharedImg"/> instance.
        /// </summary>
        public SharedImg Image { get; private set; }

        /// <summary>
        /// Returns <see langword="true"/> if the <see cref="Image"/> supports timestamp from the camera,
        /// otherwise <see langword="false"/>.
        /// </summary>
        bool CanCameraTimeStamp { get; set; }

		/// <summary>
		/// Creates a new <see cref="AsyncAcquisitionHandler"/> using the specified <see cref="SharedImg"/> object.
		/// </summary>
		/// <param name="img">The <see cref="SharedImg"/> receiving interface.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="img"/> argument is <see langword="null"/>.</exception>
		/// <exception cref="ObjectDisposedException">If <paramref name="img"/> argument has been disposed.</exception>
		/// <exception cref="ArgumentException">If img argument does not support any of the V2.0 receiving interface (<see cref="IGrab2"/>, <see cref="IPingPong"/> or <see cref="IGrabber"/>).</exception>
        public AsyncAcquisitionHandler(SharedImg img)
		{
			// The state starts as Idle before any argument checks, so Begin is the only way to
			// reach Running.
			State = AcquisitionState.Idle;

            if (img == null)
            {
                throw new ArgumentNullException("img");
            }
			if (img.Disposed)
			{
				throw new ObjectDisposedException("img");
			}

            // At least one of the three receiving interfaces is required, because Begin can only
            // start a loop for one of them.
            if (!Driver.IGrab2.CanGrab2(img) && !Driver.IPingPong.CanPingPong(img) && !Driver.IGrabber.CanGrabber(img))
            {
                throw new ArgumentException("img");
            }
			Image = img;

            double ticks;
		    // Timestamp support is probed once here, and GetTimestamp relies on this result
		    // instead of asking the driver again.
		    if (Driver.IGrab2.G2GetGrabStatus(Image, Driver.IGrab2.TGrabInfoCMD.GRAB_INFO_TIMESTAMP, out ticks) == 0)
		    {
                CanCameraTimeStamp = true;
		    }
		    else
		    {
                CanCameraTimeStamp = false;
		    }
		}

        /// <summary>
        /// Begins asynchronous image acquisition (grab work is performed in a background thread).
        /// </summary>
        /// <returns><see langword="true"/> if asynchronous acquisition process could be start successfully otherwise, <see langword="false"/>.</returns>
        /// <remarks>
        /// The method starts a background thread that performs the acquisition communication using the <see cref="SharedImg"/> instance passed to the constructor. The image acquisition is performed asynchronously so that
        /// the application thread is not blocked. The current implementation of <see cref="AsyncAcquisitionHandler"/> uses a dedicated thread per method of the common procedure supported by acquisition libraries conforming to the V2.0 interface:
        /// <list type="bullet">
        ///     <item>
        ///         <description>In the <see cref="ThreadProcGrab2"/> method, the background thread loops while image are snapping using <see cref="IGrab2.G2Grab"/> and <see cref="IGrab2.G2Wait"/> methods.</description>
        ///     </item>
        ///     <item>
        ///         <description>In the <see cref="ThreadProcPingPong"/> method, the background thread loops while image are snapping using <see cref="IPingPong.StartPingPong"/>, <see cref="IPingPong.WaitPingPong"/> and <see cref="IPingPong.UpdatePingPong"/> methods.</description>
        ///     </item>
        ///     <item>
        ///         <description>In the <see cref="ThreadProcGrabber"/> method, the background thread loops while image are snapping using <see cref="IGrabber.Snap"/> method.</description>
        ///     </item>
        /// </list>
        /// </remarks>
		public bool Begin()
		{
			bool success = false;

			// Begin returns false while acquisition is already running, so a second background
			// loop is never started on the same image.
			if (State != AcquisitionState.Idle) return false;

            // The cancel flag must be cleared before the work item is queued, otherwise the loop
            // could see the old true value and exit at once.
            _cancelAsync = false;
			// The interfaces are tried in a fixed order of preference: IGrab2 first, then
			// ping-pong, then plain snap.
			if (Driver.IGrab2.CanGrab2(Image))
			{
				if (Driver.IGrab2.G2Grab(Image) >= 0)
				{
					ThreadPool.QueueUserWorkItem(o => ThreadProcGrab2());
					success = true;
				}
			}
			else if (Driver.IPingPong.CanPingPong(Image))
			{
				if (Driver.IPingPong.StartPingPong(Image) >= 0)
				{
					ThreadPool.QueueUserWorkItem(o => ThreadProcPingPong());
					success = true;
				}
			}
            else if (Driver.IGrabber.CanGrabber(Image))
            {
                ThreadPool.QueueUserWorkItem(o => ThreadProcGrabber());
                success = true;
            }

		    // If the start call failed, no thread was queued and the state stays Idle, so End will
		    // not wait on a signal that never comes.
		    if (success) State = AcquisitionState.Running;

			return success;
		}

        /// <summary>
        /// Ends the asynchronous acquisition (acquisition is performed in a background thread). 
        /// </summary>
        public bool End()
        {
            // End only waits when a loop is running; without this check WaitOne would block
            // forever because no thread would set the event.
            if (State != AcquisitionState.Running) return false;
            _cancelAsync = true;
            // This blocks the caller until the background loop has stopped the device and
            // signalled, so a handler that runs on the UI thread can stall End.
            _finished.WaitOne();
            State = AcquisitionState.Idle;
            // The terminated event is raised on the thread that called End, after the state is
            // back to Idle.
            OnAcquisitionTerminated();
            return true;
        }

        /// <summary>
        /// Retrieves the current timestamp from the camera.
        /// </summary>
        public string GetTimestamp()
        {
            if (CanCameraTimeStamp)
            {
                double ticks;
                // The return code is not checked here; if the call fails, the ticks value from the
                // out parameter is shown anyway.
                Driver.IGrab2.G2GetGrabStatus(Image, Driver.IGrab2.TGrabInfoCMD.GRAB_INFO_TIMESTAMP, out ticks);
                return ticks.ToString() + " Ticks";
            }
            return "not available on this image source";
        }

        private void ThreadProcGrab2()
        {
            while (!_cancelAsync)
            {
                // A negative wait result ends the loop just as cancellation does, but State stays
                // Running until End is called.
                if (Driver.IGrab2.G2Wait(Image) < 0)
                {
                    break;
                }
                OnImageSnapped();
            }
            // Grabbing is stopped and the event is signalled only after the loop exits, so End
            // returns only once the device is idle.
            Driver.IGrab2.G2Freeze(Image, false);
            _finished.Set();
        }

        /// <summary>
        /// Performs the acquisition using the ping-pong buffer interface <see cref="IPingPong"/>. 
        /// </summary>
        public void ThreadProcPingPong()
        {
            while (!_cancelAsync)
            {
                // The 5000 passed to WaitPingPong bounds each wait, so the loop checks the cancel
                // flag again at least that often even when no frame arrives.
                Driver.IPingPong.WaitPingPong(Image, 5000);
                Driver.IPingPong.StartPingPong(Image);
                Driver.IPingPong.UpdatePingPong(Image);
                OnImageSnapped();
            }
            // One last wait and update lets the buffer already started by the loop finish before
            // End is signalled.
            Driver.IPingPong.WaitPingPong(Image, 5000);
            Driver.IPingPong.UpdatePingPong(Image);
            _finished.Set();
        }

        /// <summary>
        /// Performs the acquisition using snap method <see cref="IGrabber"/>. 
        /// </summary>
        public void ThreadProcGrabber()
        {
            while (!_cancelAsync)
            {
                // Snap blocks until its frame is done, so how fast the cancel flag is noticed
                // depends on how long one snap takes.
                Driver.IGrabber.Snap(Image);
                OnImageSnapped();
            }
            _finished.Set();
        }
    }

}
