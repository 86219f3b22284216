/*
 * Owns a native GevServer handle and tracks its connection state in managed code. The factory
 * methods validate image size and pixel format and create a server with an image stream; the
 * parameterless constructor creates one without a stream. The private constructor registers four
 * native event callbacks that move State between Disconnected, Connected and AcquisitionEnabled.
 * Start and Stop set Disconnected and Configuration themselves, and each actual change raises
 * StateChanged. Dispose raises ObjectDisposing, then releases the node map before the native
 * handle.
 */
namespace Evtetix.Cvb.GevServer
{
    using Evtetix.Cvb.Runtime.InteropServices;
    using System;
    using System.Diagnostics;
    using System.Net;

    [DebuggerDisplay("State = {State}")]
    public class GevServer : INativeHandle
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SafeCvbObjectHandle _handle;
        /// <summary>
        /// Guards _state so the event callbacks and callers see consistent reads and writes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Object StateAnchor = new Object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private GevServerState _state;
        /// <summary>
        /// The callback delegates are kept in fields for the lifetime of this object, so the
        /// garbage collector does not collect them while the native side can still invoke them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly GevServerLib.EventDelegate OnConnected;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly GevServerLib.EventDelegate OnDisconnected;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly GevServerLib.EventDelegate OnAcquisitionStart;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly GevServerLib.EventDelegate OnAcquisitionStop;

        public static GevServer CreateWithConstSize(Size2D size, ColorModel colorModel, DataType dataType,
                                                    DriverType driverType = DriverType.Auto)
        {
            // Combines color model and data type into a PFNC format and defers to the overload
            // that validates it.
            return CreateWithConstSize(size, PfncFormatValue.From(colorModel, dataType), driverType);
        }

        public static GevServer CreateWithConstSize(Size2D size, PfncFormat pixelFormat,
                                                    DriverType driverType = DriverType.Auto)
        {
            // Width and height must both be at least 1; for example, a 0 x 480 size throws
            // ArgumentOutOfRangeException before any native call.
            if (size.Width < 1)
                throw new ArgumentOutOfRangeException(nameof(size), "Width must be larger or equal to 1");

            if (size.Height < 1)
                throw new ArgumentOutOfRangeException(nameof(size), "Height must be larger or equal to 1");

            if (pixelFormat == PfncFormat.InvalidPixelFormat)
                throw new ArgumentException($"Must not be {PfncFormat.InvalidPixelFormat}", nameof(pixelFormat));

            // The format is passed both as its numeric value and as its name; PayloadSize is left
            // zero.
            var initInfo = new GevServerLib.FixedSizeInitInfo()
            {
                InitType = GevServerLib.InitType.FixedSize,
                PixelFormat = (UInt32)pixelFormat,
                PixelFormatName = PfncFormatValue.ToString(pixelFormat),
                Width = (UInt32)size.Width,
                Height = (UInt32)size.Height,
                PayloadSize = IntPtr.Zero
            };

            return new GevServer(GevServerLib.CreateGevServer(driverType, ref initInfo), true);
        }

        public static GevServer CreateWithVariableSize(Size2D maxSize, ColorModel colorModel, DataType dataType,
                                                       DriverType driverType = DriverType.Auto)
        {
            return CreateWithVariableSize(maxSize, PfncFormatValue.From(colorModel, dataType), driverType);
        }

        public static GevServer CreateWithVariableSize(Size2D maxSize, PfncFormat pixelFormat,
                                                       DriverType driverType = DriverType.Auto)
        {
            if (maxSize.Width < 1)
                throw new ArgumentOutOfRangeException(nameof(maxSize), "Width must be larger or equal to 1");

            if (maxSize.Height < 1)
                throw new ArgumentOutOfRangeException(nameof(maxSize), "Height must be larger or equal to 1");

            if (pixelFormat == PfncFormat.InvalidPixelFormat)
                throw new ArgumentException($"Must not be {PfncFormat.InvalidPixelFormat}", nameof(pixelFormat));

            // For a dynamic size, the maximum dimensions fill both the base Width/Height and
            // MaxWidth/MaxHeight; for example, 1920 x 1080 is sent in all four fields.
            var initInfo = new GevServerLib.DynamicSizeInitInfo()
            {
                BaseInfo = new GevServerLib.FixedSizeInitInfo()
                {
                    InitType = GevServerLib.InitType.DynamicSize,
                    PixelFormat = (UInt32)pixelFormat,
                    PixelFormatName = PfncFormatValue.ToString(pixelFormat),
                    Width = (UInt32)maxSize.Width,
                    Height = (UInt32)maxSize.Height,
                    PayloadSize = IntPtr.Zero
                },
                MaxWidth = (UInt32)maxSize.Width,
                MaxHeight = (UInt32)maxSize.Height
            };

            return new GevServer(GevServerLib.CreateGevServer(driverType, ref initInfo), true);
        }

        /// <summary>
        /// Creates the server without stream setup, so Stream stays null for this instance.
        /// </summary>
        public GevServer()
            : this(GevServerLib.CreateGevServer(), false)
        { }

        private GevServer(IntPtr handle, bool hasStream)
        {
            // A zero handle means native creation failed; the native last error message becomes
            // the CvbException text.
            if (handle == IntPtr.Zero)
                throw CvbException.FromCvbResult(ErrorCodes.Error, GevServerLib.GetLastErrorMessage());

            _handle = new SafeCvbObjectHandle(handle);

            if (hasStream)
                Stream = new Stream(this);

            // The registration output is written to this local and not kept.
            IntPtr dummy;

            // The callbacks map native events to states: Connected and AcquisitionStop give
            // Connected, AcquisitionStart gives AcquisitionEnabled, and Disconnected gives
            // Disconnected.
            OnConnected = (IntPtr _) =>
            {
                State = GevServerState.Connected;
            };
            Native.Call(this, (h) => GevServerLib.RegisterEvent(h, GevServerLib.EventID.Connected,
                OnConnected, IntPtr.Zero, out dummy));

            OnDisconnected = (IntPtr _) =>
            {
                State = GevServerState.Disconnected;
            };
            Native.Call(this, (h) => GevServerLib.RegisterEvent(h, GevServerLib.EventID.Disconnected,
                OnDisconnected, IntPtr.Zero, out dummy));

            OnAcquisitionStart = (IntPtr _) =>
            {
                State = GevServerState.AcquisitionEnabled;
            };
            Native.Call(this, (h) => GevServerLib.RegisterEvent(h, GevServerLib.EventID.AcquisitionStart,
                OnAcquisitionStart, IntPtr.Zero, out dummy));

            OnAcquisitionStop = (IntPtr _) =>
            {
                State = GevServerState.Connected;
            };
            Native.Call(this, (h) => GevServerLib.RegisterEvent(h, GevServerLib.EventID.AcquisitionStop,
                OnAcquisitionStop, IntPtr.Zero, out dummy));

            // Created last, after the handle and callbacks are in place, and disposed before the
            // handle in Dispose.
            NodeMap = new NodeMap(this);
        }

        /// <inheritdoc />
        ~GevServer()
        {
            // Passes false, and Dispose(bool) releases resources only when disposing is true.
            Dispose(false);
        }

        public IntPtr Handle => _handle?.NativeHandle ?? IntPtr.Zero;

        public bool IsDisposed => _handle?.IsClosed ?? true;

        public event NativeHandleEventDelegate ObjectDisposing;

        public void Dispose()
        {
            try
            {
                // Subscribers are notified before anything is released; an exception from a
                // handler is swallowed so disposal still proceeds.
                ObjectDisposing?.Invoke(this);
            }
            catch { }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Skips cleanup once the handle is closed, so a second Dispose does not dispose
                // the node map again.
                if (!IsDisposed)
                {
                    NodeMap.Dispose();
                    _handle.Dispose();
                }
            }
        }

        public GevServerState State
        {
            get
            {
                lock (StateAnchor)
                    return _state;
            }
            private set
            {
                GevServerState oldValue;
                GevServerState newValue = value;

                // Old and new values are swapped under the lock, but StateChanged is raised after
                // leaving it, so handlers do not run while StateAnchor is held.
                lock (StateAnchor)
                {
                    oldValue = _state;
                    _state = value;
                }

                // Setting the same state again raises nothing; for example, AcquisitionStop
                // arriving while already Connected is silent.
                if (oldValue != newValue)
                {
                    try
                    {
                        StateChanged?.Invoke(this, new GevServerStateChangedEventArgs(oldValue, newValue));
                    }
                    catch { }
                }
            }
        }

        public event EventHandler<GevServerStateChangedEventArgs> StateChanged;

        public DriverType DriverType => Native.Call<DriverType>(this, (IntPtr handle, out DriverType type) =>
            GevServerLib.DriverType(handle, out type));

        public string UserVersion
        {
            get => Native.Call<string>(this,
                (IntPtr handle, out string version) => GevServerLib.GetInfoAsString(handle, GevServerLib.Info.ServerUserVersion, out version));
            // The setter calls the native library with Handle directly, handing both the wide and
            // the narrow string entry points to StringUtilities.UnmanagedStringCall, which runs
            // one of them.
            set => StringUtilities.UnmanagedStringCall(
                        () => { GevServerLib.SetInfoAsStringW(Handle, GevServerLib.Info.ServerUserVersion, value); },
                        () => { GevServerLib.SetInfoAsString(Handle, GevServerLib.Info.ServerUserVersion, value); });
        }

        public IPEndPoint LocalEndPoint => Native.Call<IPEndPoint>(this, (IntPtr handle, out IPEndPoint local) =>
        {
            var res = GevServerLib.GetLocalIPv4(handle, out int address, out ushort port);
            // An address or port of 0 yields null instead of an endpoint; the native result code
            // is still returned to Native.Call.
            if (address == 0 || port == 0)
                local = null;
            else
                local = new IPEndPoint(Native.ToIPAddress(address), port);
            return res;
        });

        public IPEndPoint RemoteEndPoint => Native.Call<IPEndPoint>(this, (IntPtr handle, out IPEndPoint local) =>
        {
            // Same null rule as LocalEndPoint, applied to the peer address reported by the native
            // server.
            var res = GevServerLib.GetRemoteIPv4(handle, out int address, out ushort port);
            if (address == 0 || port == 0)
                local = null;
            else
                local = new IPEndPoint(Native.ToIPAddress(address), port);
            return res;
        });

        public NodeMap NodeMap { get; private set; }

        public void Start(IPAddress address)
        {
            // The address is converted to the 32-bit form the native IPv4 start takes; State
            // becomes Disconnected only after that call returns.
            Native.Call(this, (handle) => GevServerLib.StartIPv4(handle, Native.ToInt32(address)));
            State = GevServerState.Disconnected;
        }

        public void Stop()
        {
            Native.Call(this, (handle) => GevServerLib.Stop(handle));
            // After the native stop returns, State goes back to Configuration.
            State = GevServerState.Configuration;
        }

        public Stream Stream { get; private set; }
    }
}
