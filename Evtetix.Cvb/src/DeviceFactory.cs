using System;
using System.IO;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Discovers devices and opens them. Every device opened here is tracked, so the same device
    /// cannot be opened twice at a time.
    /// </summary>
    public static class DeviceFactory
    {
        /// <summary>
        /// Driver GUID of the devices opened through the GenTL stack.
        /// </summary>
        public static readonly Guid GenICamGuid = new Guid("{4DE1EBF3-D052-43AD-BC04-724502B5F371}");

        /// <summary>
        /// Serializes loading and releasing of native devices and images.
        /// </summary>
        internal static readonly object LockAnchor = new object();

        /// <summary>
        /// All devices opened by <see cref="Open(string, AcquisitionStack)"/>.
        /// </summary>
        internal static readonly DriverDeviceTracker DeviceTracker = new DriverDeviceTracker();

        internal static int NumberOfOpenDevices => DeviceTracker.Count;

        internal static event EventHandler<DeviceEventArgs> NewDevice
        {
            add { DeviceTracker.Added += value; }
            remove { DeviceTracker.Added -= value; }
        }

        internal static event EventHandler<DeviceEventArgs> DeviceDisposed
        {
            add { DeviceTracker.Removed += value; }
            remove { DeviceTracker.Removed -= value; }
        }

        /// <summary>
        /// Access tokens are JSON objects; anything else is taken as a file name.
        /// </summary>
        public static bool IsAccessToken(string resourceLocator)
        {
            return resourceLocator != null && resourceLocator.TrimStart().StartsWith("{");
        }

        /// <summary>
        /// Discovers the devices of the system.
        /// </summary>
        /// <param name="flags">Levels and kinds of devices to look for.</param>
        public static DiscoveryInformationList Discover(DiscoverFlags flags)
        {
            return Discover(string.Empty, flags);
        }

        /// <summary>
        /// Discovers the devices below an entry of an earlier discovery, e.g. the cameras of an
        /// interface.
        /// </summary>
        public static DiscoveryInformationList Discover(DiscoveryInformation seed, DiscoverFlags flags)
        {
            return Discover(seed.AccessToken, flags);
        }

        private static DiscoveryInformationList Discover(string seed, DiscoverFlags flags)
        {
            var list = IntPtr.Zero;
            var result = StringUtilities.UnmanagedStringCall(new Func<int>[]
            {
                () => DriverLib.DODiscoverW(seed, (long)flags, 0, out list, IntPtr.Zero),
                () => DriverLib.DODiscover(seed, (long)flags, 0, out list, IntPtr.Zero)
            });
            if (result < 0)
                throw CvbException.FromCvbResult(result);
            return new DiscoveryInformationList(list);
        }

        /// <summary>
        /// Opens a discovered device.
        /// </summary>
        public static Device Open(DiscoveryInformation info, AcquisitionStack stack)
        {
            return Open(info.AccessToken, stack);
        }

        /// <summary>
        /// Opens a device from an access token or a driver, emulator or video file.
        /// </summary>
        /// <param name="provider">Access token or file name.</param>
        /// <param name="stack">Acquisition stack to open the device with.</param>
        /// <exception cref="InvalidOperationException">The device is already open.</exception>
        public static Device Open(string provider, AcquisitionStack stack)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            Device device;
            lock (LockAnchor)
            {
                device = IsAccessToken(provider) ? OpenToken(provider, stack) : OpenFile(Environment.ExpandEnvironmentVariables(provider), stack);
            }
            if (!DeviceTracker.Add(device))
            {
                device.Dispose();
                throw new InvalidOperationException(string.Format(Messages.EntityInaccessible, provider));
            }
            return device;
        }

        /// <summary>
        /// Opens another instance of a Vin driver and switches it to the given board. The device
        /// is not tracked.
        /// </summary>
        internal static Device OpenBoard(string resourceLocator, int board)
        {
            Device device;
            lock (LockAnchor)
            {
                device = IsAccessToken(resourceLocator) ? OpenToken(resourceLocator, AcquisitionStack.Vin) : OpenFile(resourceLocator, AcquisitionStack.Vin);
            }
            try
            {
                device.ChangeHandle(Processing.StandardProcessing((out IntPtr newHandle) => DriverLib.BS2SetBoard(device.Handle, board, out newHandle)), DeviceUpdateMode.NewDeviceImage);
            }
            catch
            {
                device.Dispose();
                throw;
            }
            return device;
        }

        private static Device OpenFile(string fileName, AcquisitionStack stack)
        {
            var handle = IntPtr.Zero;
            StringUtilities.UnmanagedStringCall(new Func<bool>[]
            {
                () => ImgLib.LoadImageFileW(fileName, out handle),
                () => ImgLib.LoadImageFile(fileName, out handle)
            });
            if (handle == IntPtr.Zero)
            {
                if (!File.Exists(fileName))
                    throw new FileNotFoundException(string.Format(Messages.FileNotFound, "Device", fileName), fileName);
                throw new FileLoadException(string.Format(Messages.LoadFailure, "Device", fileName), fileName);
            }
            return CreateDevice(handle, fileName, stack);
        }

        /// <summary>
        /// The Vin stack loads the token as a device object, the GenTL stack as a GenTL device
        /// object; the Prefer* stacks fall back to the other one.
        /// </summary>
        private static Device OpenToken(string accessToken, AcquisitionStack stack)
        {
            var genTL = stack == AcquisitionStack.GenTL || stack == AcquisitionStack.PreferGenTL;
            var result = LoadToken(accessToken, genTL, out var handle);
            if (result < 0 && (stack == AcquisitionStack.PreferVin || stack == AcquisitionStack.PreferGenTL))
            {
                genTL = !genTL;
                result = LoadToken(accessToken, genTL, out handle);
            }
            if (result < 0)
                throw CvbException.FromCvbResult(result);

            if (genTL)
                return new GenICamDevice(handle, accessToken);
            return CreateDevice(handle, accessToken, stack);
        }

        private static int LoadToken(string accessToken, bool genTL, out IntPtr handle)
        {
            var device = IntPtr.Zero;
            var result = genTL
                ? StringUtilities.UnmanagedStringCall(new Func<int>[]
                {
                    () => DriverLib.CVDCreateOrGetDeviceObjectW(accessToken, out device),
                    () => DriverLib.CVDCreateOrGetDeviceObject(accessToken, out device)
                })
                : StringUtilities.UnmanagedStringCall(new Func<int>[]
                {
                    () => DriverLib.LoadDeviceObjectW(accessToken, out device),
                    () => DriverLib.LoadDeviceObject(accessToken, out device)
                });
            handle = device;
            return result;
        }

        /// <summary>
        /// A handle without acquisition, or opened without a stack, becomes a
        /// <see cref="NonStreamingDevice"/>. Files are told apart by their extension: emulator,
        /// Vin driver, else video.
        /// </summary>
        private static Device CreateDevice(IntPtr handle, string resourceLocator, AcquisitionStack stack)
        {
            if (stack == AcquisitionStack.None || !(DriverLib.CanGrabber(handle) || DriverLib.CanGrab2(handle)))
                return new NonStreamingDevice(handle, resourceLocator);
            if (IsAccessToken(resourceLocator))
                return new VinDevice(handle, resourceLocator);

            switch (Path.GetExtension(resourceLocator).ToLowerInvariant())
            {
                case ".emu":
                    return new EmuDevice(handle, resourceLocator);
                case ".vin":
                    return new VinDevice(handle, resourceLocator);
                default:
                    return new VideoDevice(handle, resourceLocator);
            }
        }
    }
}
