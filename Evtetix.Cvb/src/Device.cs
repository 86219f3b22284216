using System;
using System.Diagnostics;
using System.Collections.Generic;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Base class for an opened device. It owns the native handle, and its feature interfaces are
    /// created on first access. A feature returns null when the driver lacks that capability. Once
    /// the handle is invalid, IsDisposed is true and the guarded members throw
    /// ObjectDisposedException.
    /// </summary>
    [DebuggerDisplay("{DebugLocator}")]
    public abstract class Device : INativeHandle, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SafeCvbObjectHandle _handle;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _resourceLocator;
        private string _debugLocator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile IDeviceControl _deviceControl;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile IDigitalIO _digitalIO;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile ISoftwareTrigger _softwareTrigger;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceNodeMapDictionary _nodeMaps;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IRegPort _regPort;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile IImageRect _imageRect;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile NotifyDictionary _notifyDictionary;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConnectionState _connectionState;

        /// <summary>
        /// Enumerates all image streams that are available for a specific device.
        /// </summary>
        public abstract int StreamCount { get; }

        /// <summary>
        /// The input stream of the device.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public abstract Stream Stream { get; }

        /// <summary>
        /// Value of this property is an <see cref="Image"/> instance that wraps the native device image.
        /// </summary>
        public abstract DeviceImage DeviceImage { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TriggerState _triggerModeCache = TriggerState.Unknown;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected readonly object LockAnchor = new object();
        /// <summary>
        /// The handle is stored first because InitNotifyConnectionState at the end already queries
        /// the driver through Handle. This runs inside the base constructor, so fields of a derived
        /// class are not yet initialized at that point.
        /// </summary>
        protected Device(IntPtr handle, string resourceLocator)
        {
            _handle = new SafeCvbObjectHandle(handle);

            // Access tokens are stored in their stripped JSON form. If parsing fails, the raw
            // string is kept, so a malformed token never makes construction throw.
            if (DeviceFactory.IsAccessToken(resourceLocator))
            {
                try
                {
                    _resourceLocator = AccessToken.Parse(resourceLocator).ToStrippedJson();
                }
                catch
                {
                    _resourceLocator = resourceLocator;
                }
            }
            else
            {
                _resourceLocator = resourceLocator;
            }

            InitNotifyConnectionState();
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~Device()
        {
            Dispose(false);
        }

        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Releases the resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            // This is raised before anything is released, so subscribers can still use the handle.
            // A throwing subscriber is ignored so that disposal always continues.
            try
            {
                ObjectDisposing?.Invoke(this);
            }
            catch { }

            lock (DeviceFactory.LockAnchor)  // Avoid deadlock while processing frames, while Device is disposed
            {
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by the <see cref="Device"/>.
        /// </summary>
        /// <param name="disposing">Indicated if explicit dispose have been initiated or it's called by the finalizer.</param>
        /// <remarks>
        /// This method will run once. The member variable 'handle' must not be used thereafter.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit path releases anything; the finalizer path does nothing here.
            if (disposing)
            {
                try
                {
                    // Child objects are released before the handle because they still reach the
                    // driver through it. A failure here is swallowed so that tracker removal and
                    // handle release still run. GenICamDevice instances do not dispose their
                    // Stream at this point.
                    _nodeMaps?.Dispose();
                    _notifyDictionary?.Dispose();
                    if (!(this is GenICamDevice))
                        Stream?.Dispose();
                }
                catch { }
                finally
                {
                    try
                    {
                        // This sits in finally so the device leaves the tracker even when
                        // releasing a child object threw.
                        DeviceFactory.DeviceTracker.Remove(this);
                    } catch { }
                }

                // The handle is released last. After this, IsDisposed is true and every guarded
                // member throws.
                _handle.Dispose();
            }
        }

        /// <summary>
        /// Indicates if this instance have been disposed and should be abandoned.
        /// </summary>
        public bool IsDisposed { get { return _handle.IsInvalid; } }

        /// <summary>
        /// Gets the native handle.
        /// </summary>
        public IntPtr Handle { get { return _handle.NativeHandle; } }

        /// <seealso cref="INativeHandle.HandleChange"/>
        public event EventHandler<PropertyValueChangedEventArgs<IntPtr>> HandleChange;
        /// <summary>
        /// Changes the underlying native handle.
        /// </summary>
        /// <param name="newHandle">Specifies the new handle.</param>
        /// <param name="mode">Defines if the native handle is just updated, or also the reference count is updated. </param>
        /// <remarks>
        /// You must call this method with mode set to <see cref="DeviceUpdateMode.UpdateOwnership"/> to force the new 
        /// value of the native handle, even if the new value is the same as the old one.
        /// </remarks>
        internal virtual void ChangeHandle(IntPtr newHandle, DeviceUpdateMode mode)
        {
            // The new handle is installed before the event fires, so handlers already see the new
            // Handle. The old native value is read for the event arguments before that handle is
            // disposed. Disposal happens in finally, even when a handler throws.
            SafeCvbObjectHandle oldHandle = _handle;
            _handle = new SafeCvbObjectHandle(newHandle);
            try
            {
                HandleChange?.Invoke(this, new PropertyValueChangedEventArgs<IntPtr>(oldHandle.NativeHandle, newHandle));
            }
            catch { }
            finally
            {
                oldHandle.Dispose();
            }
        }

        /// <summary>
        /// Estimates the data size of one image frame in some device.
        /// </summary>
        /// <param name="handle">Underlying device handle.</param>
        /// <returns>Guess on a number of bytes the device uses for each buffer.</returns>
        internal static long GuessFramePressure(IntPtr handle)
        {
            // Bytes per plane are width times height times the bytes per pixel of that plane's
            // data type, summed over all planes. Example: 640 x 480 with three 1-byte planes gives
            // 307200 * 3 = 921600. A handle with zero planes yields 0.
            long imagePlanePressure = ImgLib.ImageWidth(handle) * ImgLib.ImageHeight(handle);

            long framePressure = 0;
            // The loop counts down from the plane count, and plane - 1 turns that into indexes n-1
            // down to 0.
            for (int plane = ImgLib.ImageDimension(handle); plane > 0; plane--)
                framePressure += imagePlanePressure * ImgLib.BytesPerPixel(ImgLib.ImageDatatype(handle, plane - 1));

            return framePressure;
        }

        /// <summary>
        /// Called by the <see cref="Stream"/> for each acquired frame.
        /// </summary>
        /// <param name="image">A wrapped image object for the acquired frame.</param>
        internal virtual void OnImageAcquired(Image image)
        {
        }

        /// <summary>
        /// Gets the resource locator this instance have been initialized from.
        /// </summary>
        public string ResourceLocator
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                return _resourceLocator;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string DebugLocator
        {
            get
            {
                // The first non-empty result is cached; a null or empty one is recomputed on the
                // next access. Reading ResourceLocator throws once the device is disposed, and
                // then, as on any parse failure, the type name is used.
                if (string.IsNullOrEmpty(_debugLocator))
                {
                    try
                    {
                        _debugLocator = DeviceFactory.IsAccessToken(ResourceLocator) ? AccessToken.Parse(ResourceLocator).Path : System.IO.Path.GetFileName(ResourceLocator);
                    }
                    catch
                    {
                        _debugLocator = GetType().Name;
                    }
                }
                return _debugLocator;
            }
        }

        /// <summary>
        /// Gets the GUID of the driver from the associated device handle.
        /// </summary>
        /// <exception cref="CvbException">Driver GUID is not available for this device.</exception>
        public virtual Guid DriverGuid
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                Guid guid;
                // A negative driver result means failure and is turned into a CvbException.
                int ret = DriverLib.GetDriverID(Handle, out guid);
                if (ret < 0)
                    throw CvbException.FromCvbResult(ret, string.Format(Properties.Messages.InformationMissing, "DriverGuid"));
                return guid;
            }
        }

        /// <summary>
        /// Gets or sets if driver should wait for trigger when next frame is acquired.
        /// </summary>
        /// <remarks>
        /// If driver doesn't support trigger (<see cref="DriverLib.CanTrigger"/> returns <see langword="false"/>) then this property always evaluates <see cref="TriggerState.NotSupported"/>.
        /// 
        /// If you set driver to wait for trigger the driver waits with image acquisition when you call <see cref="Stream"/>.<see cref="Stream.Read(int)"/> until 
        /// a trigger signal is received.<br />
        /// You can use this to synchronize the capture to any asynchronous event, for example frame grabber of a moving device.<br />
        /// If you want to force a trigger, use <see cref="ISoftwareTrigger.ExecuteTrigger"/>.
        /// 
        /// You can also configure which kind of trigger events should be used, which trigger lines should be used, the number of attached acquisitions to trigger 
        /// and the debounce time for trigger filtering, see <see cref="ISoftwareTrigger"/> interface.
        /// </remarks>
        public virtual TriggerState TriggerMode
        {
            get
            {
                // The capability is checked on every read, so NotSupported takes precedence over
                // any cached value.
                if (!DriverLib.CanTrigger(Handle))
                    return TriggerState.NotSupported;
                // The cache starts as Unknown and only holds what was last set through this
                // property. It is not read back from the driver.
                return _triggerModeCache;
            }
            set
            {
                // Only Off and On are accepted. Any other value throws before the driver is called
                // and leaves the cache unchanged.
                if (value == TriggerState.Off)
                {
                    Processing.StandardProcessing(() => DriverLib.SetTriggerMode(Handle, (int)TriggerState.Off));
                }
                else if (value == TriggerState.On)
                {
                    Processing.StandardProcessing(() => DriverLib.SetTriggerMode(Handle, 2));
                }
                else
                {
                    throw new ArgumentException(
                        string.Format(Properties.Messages.UnsupportedValue,
                            value.ToString(), TriggerState.Off.ToString() + ", " + TriggerState.On.ToString()));
                }
                // If the driver call throws, this line is not reached and the previous cached
                // value stays.
                _triggerModeCache = value;
            }
        }

        /// <summary>
        /// Devices control interface supports device and image acquisition control.
        /// </summary>
        /// <remarks>
        /// If device does not support this interface, this property returns <see langword="null"/>.
        /// 
        /// Normally you create this interface from a <see cref="Device"/> object. 
        /// After you have created the interface, it stays valid as long as your <see cref="Device"/> object is valid.
        /// A call to this property performs an interface cast, so if you want to quickly access more than one function from this interface,
        /// better store the interface pointer in a local variable.
        /// 
        /// A <see cref="Device"/> may be disposed while the device control interface is still used by other stream.
        /// To remove this requirement from user code, the interface is created by a shared pointer and keeping track on it's use.
        /// That means that even if some <see cref="Device"/> is disposed all some <see cref="IDeviceControl"/> interface object is still valid. 
        /// It remains useable until all references to it is destroyed.
        /// Note that the connection to the underlying stack driver typically is destroyed at this point, so the interface might well be "expired" and can't be used.
        /// </remarks>
        /// <exception cref="ObjectDisposedException">Instance is <see cref="IsDisposed">disposed</see>.</exception>
        public virtual IDeviceControl DeviceControl
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                // This is double-checked lazy creation. The volatile field makes the unlocked read
                // see a fully built object, and the recheck under LockAnchor stops concurrent
                // callers from creating two instances. The capability query runs outside the lock
                // and repeats on every call while the feature is unsupported.
                if (_deviceControl == null)
                {
                    if (!DriverLib.CanDeviceControl(Handle)) return null;
                    lock (LockAnchor)
                    {
                        if (_deviceControl == null)
                            _deviceControl = new DeviceControl(this);
                    }
                }
                return _deviceControl;
            }
        }

        /// <summary>
        /// The device specific digital I/O node interface.
        /// </summary>
        /// <remarks>
        /// If device does not support this interface, this property returns <see langword="null"/>.
        /// 
        /// Normally you create this interface from a <see cref="Device"/> object. 
        /// After you have created the interface, it stays valid as long as your <see cref="Device"/> object is valid.
        /// A call to this property performs an interface cast, so if you want to quickly access more than one function from this interface,
        /// better store the interface pointer in a local variable.
        /// 
        /// A <see cref="Device"/> may be disposed while the device specific digital I/O interface is still used by other stream.
        /// To remove this requirement from user code, the interface is created by a shared pointer and keeping track on it's use.
        /// That means that even if some <see cref="Device"/> is disposed all some <see cref="IDigitalIO"/> interface object is still valid. 
        /// It remains useable until all references to it is destroyed.
        /// Note that the connection to the underlying stack driver typically is destroyed at this point, so the interface might well be "expired" and can't be used.
        /// </remarks>
        /// <exception cref="ObjectDisposedException">Instance is <see cref="IsDisposed">disposed</see>.</exception>
        public virtual IDigitalIO DigitalIO
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                // Uses the same lazy pattern as DeviceControl; the result is null while
                // CanBasicDIO is false.
                if (_digitalIO == null)
                {
                    if (!DriverLib.CanBasicDIO(Handle)) return null;
                    lock (LockAnchor)
                    {
                        if (_digitalIO == null)
                            _digitalIO = new DigitalIO(this);
                    }
                }
                return _digitalIO;
            }
        }

        /// <summary>
        /// The software trigger interface.
        /// </summary>
        /// <remarks>
        /// If device does not support the software trigger interface, this property returns <see langword="null"/>.
        /// 
        /// Most devices that are able to execute a trigger support this software trigger interface.
        /// However some devices do not support this interface but still have a method to initiate a trigger, e.g. a GenICam <see cref="ICommandNode">command node</see>. 
        /// Check <see cref="Device.TriggerMode">TriggerMode</see> property if your device supports trigger, that doesn't implement a software trigger interface. 
        /// Then you should access the trigger via its node map, for example: <see cref="Device.NodeMaps">NodeMaps</see>[DeviceNodeMap.RemoteDevice].Commands[""]
        /// 
        /// Normally you create this interface from a <see cref="Device"/> object. 
        /// After you have created the interface, it stays valid as long as your <see cref="Device"/> object is valid.
        /// A call to this property performs an interface cast, so if you want to quickly access more than one function from this interface,
        /// better store the interface pointer in a local variable.
        /// 
        /// A <see cref="Device"/> may be disposed while the software trigger interface is still used by other stream.
        /// To remove this requirement from user code, the interface is created by a shared pointer and keeping track on it's use.
        /// That means that even if some <see cref="Device"/> is disposed all some <see cref="SoftwareTrigger"/> interface object is still valid. 
        /// It remains useable until all references to it is destroyed.
        /// Note that the connection to the underlying stack driver typically is destroyed at this point, so the interface might well be "expired" and can't be used.
        /// </remarks>
        /// <exception cref="ObjectDisposedException">Instance is <see cref="IsDisposed">disposed</see>.</exception>
        public virtual ISoftwareTrigger SoftwareTrigger
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                // Uses the same lazy pattern as DeviceControl; the result is null while
                // CanSoftwareTrigger is false.
                if (_softwareTrigger == null)
                {
                    if (!DriverLib.CanSoftwareTrigger(Handle)) return null;
                    lock (LockAnchor)
                    {
                        if (_softwareTrigger == null)
                            _softwareTrigger = new SoftwareTrigger(this);
                    }
                }
                return _softwareTrigger;
            }
        }

        public DeviceNodeMapDictionary NodeMaps
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                if (_nodeMaps == null || _nodeMaps.IsDisposed)
                {
                    // Either node-map capability is enough to build the dictionary.
                    if (!DriverLib.CanNodeMapHandle(Handle) && !DriverLib.CanNodeMapHandle2(Handle)) return null;
                    lock (LockAnchor)
                    {
                        if (_nodeMaps == null || _nodeMaps.IsDisposed)
                            _nodeMaps = new DeviceNodeMapDictionary(this);
                    }
                }
                return _nodeMaps;
            }
        }

        /// <summary>
        /// Register port interface of device for low level device control.
        /// </summary>
        /// <remarks>
        /// If device does not support this interface, this property returns <see langword="null"/>.
        /// 
        /// Normally you create this interface from a <see cref="Device"/> object. 
        /// After you have created the interface, it stays valid as long as your <see cref="Device"/> object is valid.
        /// A call to this property performs an interface cast, so if you want to quickly access more than one function from this interface,
        /// better store the interface pointer in a local variable.
        /// 
        /// A <see cref="Device"/> may be disposed while the register port interface is still used by other stream.
        /// To remove this requirement from user code, the interface is created by a shared pointer and keeping track on it's use.
        /// That means that even if some <see cref="Device"/> is disposed all some <see cref="IRegPort"/> interface object is still valid. 
        /// It remains useable until all references to it is destroyed.
        /// Note that the connection to the underlying stack driver typically is destroyed at this point, so the interface might well be "expired" and can't be used.
        /// </remarks>
        /// <exception cref="ObjectDisposedException">Instance is <see cref="IsDisposed">disposed</see>.</exception>
        public virtual IRegPort RegPort
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                // Uses the same lazy pattern as DeviceControl; the result is null while CanRegPort
                // is false.
                if (_regPort == null)
                {
                    if (!DriverLib.CanRegPort(Handle)) return null;
                    lock (LockAnchor)
                    {
                        if (_regPort == null)
                            _regPort = new RegPort(this);
                    }
                }
                return _regPort;
            }
        }

        /// <summary>
        /// Access images from acquisition driver stream and allow automatic image orientation.
        /// </summary>
        /// <exception cref="ObjectDisposedException">Instance is <see cref="IsDisposed">disposed</see>.</exception>
        public virtual IImageRect ImageRect
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                if (_imageRect == null)
                {
                    if (!DriverLib.CanImageRect(Handle)) return null;
                    lock (LockAnchor)
                    {
                        // The ring buffer argument is null when the stream's ring buffer is not a
                        // RingBuffer instance.
                        if (_imageRect == null)
                            _imageRect = new ImageRect(this, Stream.RingBuffer as RingBuffer);
                    }
                }
                return _imageRect;
            }
        }

        /// <summary>
        /// The available Notify IDs depend on the connected device.
        /// You can find all supported IDs via the <see cref="NotifyEvent"/> class.
        /// </summary>
        public NotifyDictionary Notify
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(typeof(Device).Name);

                // Uses the same lazy pattern as DeviceControl. The constructor already reaches
                // this once, so a supporting device has the dictionary from the start.
                if (_notifyDictionary == null)
                {
                    if (!DriverLib.CanNotify(Handle)) return null;
                    lock (LockAnchor)
                    {
                        if (_notifyDictionary == null)
                            _notifyDictionary = new NotifyDictionary(this);
                    }
                }
                return _notifyDictionary;
            }
        }

        /// <summary>
        /// Describes if the device is still connected or already disconnected.
        /// </summary>
        public virtual ConnectionState ConnectionState
        {
            get
            {
                // Reads and writes share LockAnchor with OnNewConnectionState, so a state swap is
                // never seen half done.
                lock (LockAnchor)
                {
                    return _connectionState;
                }
            }
            protected set
            {
                lock (LockAnchor)
                {
                    _connectionState = value;
                }
            }
        }

        public event EventHandler<ConnectionStateChangeEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Connection tracking needs notify support and both notification IDs. If any of them is
        /// missing, no handlers are attached and ConnectionState keeps its default value.
        /// </summary>
        private void InitNotifyConnectionState()
        {
            NotifyDictionary notify = Notify;
            INotifyObservable reconnect;
            INotifyObservable disconnect;
            if (notify != null && notify.TryGetValue(3, out reconnect) && notify.TryGetValue(2, out disconnect))
            {
                this.ConnectionState = ConnectionState.Connected;
                disconnect.Event += new EventHandler<NotifyEventArgs>(this.OnDisconnect);
                reconnect.Event += new EventHandler<NotifyEventArgs>(this.OnReconnect);
            }
            // else we cannot now if the device is connected or not, so we also don't know when it is disconnected
        }

        private void OnDisconnect(object sender, NotifyEventArgs ea)
        {
            OnNewConnectionState(ConnectionState.Disconnected);
        }
        private void OnReconnect(object sender, NotifyEventArgs ea)
        {
            OnNewConnectionState(ConnectionState.Connected);
        }

        /// <summary>
        /// The old value is swapped under the lock, but the event is raised after the lock is
        /// released, so handlers run without LockAnchor held. A repeated notification with the same
        /// state raises nothing. Handler exceptions are swallowed.
        /// </summary>
        private void OnNewConnectionState(ConnectionState newState)
        {
            ConnectionState oldState;
            lock (LockAnchor)
            {
                oldState = _connectionState;
                _connectionState = newState;
            }
            try
            {
                if (oldState != newState)
                    ConnectionStateChanged?.Invoke(this, new ConnectionStateChangeEventArgs(oldState, newState));
            } catch { }
        }
    }
}
