/*
 * Wraps one camera found by discovery and pairs it with the discovery data of the interface it was
 * found on. GetAll builds the proxies, and the properties read discovery values without opening
 * anything. Open creates the Device and starts a background watcher that polls its connection
 * state. GrabAsync streams from the open Device until StopGrab aborts the stream. When the watcher
 * sees a disconnect, it stops the grab, waits for GrabAsync to finish, closes the device and
 * raises DeviceDisconnected. Device is shared by that watcher and the callers, and clearing it
 * through Close is what ends the watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Evtetix.Cvb;
using Evtetix.Cvb.Async;
using Evtetix.Cvb.Driver;
using SystemBrowser.Diagnostics;
using SystemBrowser.MVVM;
using static Evtetix.Cvb.Driver.DiscoveryProperties;
using Stream = Evtetix.Cvb.Driver.Stream;

namespace SystemBrowser.Cameras
{
    public class CameraProxy
    {
        public readonly DiscoveryInformation DeviceDiscoveryInformation;

        public readonly DiscoveryInformation InterfaceDiscoveryInformation;

        public Device Device { get; private set; }

        /// <summary>
        /// Each interface from a Pcif discovery is broadcast-searched, and only devices the helper
        /// deems selectable become proxies. With no interfaces the result is an empty array.
        /// </summary>
        public static CameraProxy[] GetAll()
        {
            var allDevices = new List<CameraProxy>();
            foreach (var interfaceDiscoveryInformation in DeviceFactory.Discover(DiscoverFlags.Pcif))
            {
                allDevices.AddRange(DiscoveryInformationHelper.BroadcastDiscover(interfaceDiscoveryInformation)
                    .Where((discoveryInformation) => DiscoveryInformationHelper.IsSelectable(discoveryInformation))
                    .Select((discoveryInformation) => new CameraProxy(discoveryInformation, interfaceDiscoveryInformation)));
            }
            return allDevices.ToArray();
        }

      private CameraProxy(
            DiscoveryInformation deviceDiscoveryInfo,
            DiscoveryInformation ifaceDiscoveryInfo)
        {
            DeviceDiscoveryInformation = deviceDiscoveryInfo;
            InterfaceDiscoveryInformation = ifaceDiscoveryInfo;
        }

        /// <summary>
        /// The helper's null (unknown) is passed through unchanged; CameraViewModel blocks opening
        /// only on an explicit false.
        /// </summary>
        public bool? IsReachable
        {
            get
            {
                return DiscoveryInformationHelper.IsReachable(DeviceDiscoveryInformation);
            }
        }

        /// <summary>
        /// True only for the exact text "NOACCESS". Any exception while reading the status, for
        /// example when the property is absent, counts as accessible.
        /// </summary>
        public bool NoAccess
        {
            get
            {
                try
                {
                    return DeviceDiscoveryInformation[DiscoveryProperties.CamAccessStatus] == "NOACCESS";
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }
        public string Name
        {
            get
            {
                // Uses the indexer rather than TryGetProperty, and joins the two values with one
                // space: vendor "A" and model "B" give "A B".
                return DeviceDiscoveryInformation[DiscoveryProperties.Vendor] + " " +
                       DeviceDiscoveryInformation[DiscoveryProperties.Model];
            }
        }

        public string UserID
        {
            get
            {
                // Like the serial number, IP and mask getters below, this returns null when the
                // discovery data lacks the property.
                if (DeviceDiscoveryInformation.TryGetProperty(DiscoveryProperties.CamUserId, out var userId))
                    return userId;
                return null;
            }
        }

        public string SerialNumber
        {
            get
            {
                if (DeviceDiscoveryInformation.TryGetProperty(DiscoveryProperties.CamSerialNumber, out var serialnumber))
                    return serialnumber;
                return null;
            }
        }

        public string CameraIP
        {
            get
            {
                if (DeviceDiscoveryInformation.TryGetProperty(DiscoveryProperties.CamIpAddress, out var ip))
                    return ip;
                return null;
            }
        }
        public string SubnetMask
        {
            get
            {
                if (DeviceDiscoveryInformation.TryGetProperty(DiscoveryProperties.CamSubnetMask, out var subnet))
                    return subnet;
                return null;
            }
        }

        public IPAddressAndMaskData[] InterfaceSubnets
        {
            get
            {
                // The value alternates address and mask separated by spaces. "a1 m1 a2 m2" becomes
                // two entries, which ToAddress pairs by position.
                if (DeviceDiscoveryInformation.TryGetProperty(DiscoveryProperties.IfaceSubnets, out var subnets))
                {
                    return subnets.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToAddress();
                }
                return null;
            }
        }
        /// <summary>
        /// Open may only be called again after Close; a second call throws while Device is set. The
        /// watcher runs on the thread pool and keeps polling for as long as Device is non-null.
        /// </summary>
        public void Open()
        {
            if (Device != null)
                throw new InvalidOperationException("Proxy cannot open an open device");

            Device = DeviceFactory.Open(DeviceDiscoveryInformation, AcquisitionStack.PreferVin);
            Task.Run(() =>
            {
                DisconnectTask();
            });
        }
        /// <summary>
        /// With no open device this only resets Device to null. Clearing Device also ends the
        /// disconnect watcher's loop.
        /// </summary>
        public void Close()
        {
            Device?.Dispose();
            Device = null;
        }

        public event EventHandler<EventArgs> DeviceDisconnected;

        private async void DisconnectTask()
        {
            // Device is copied to a local on each pass so that a concurrent Close cannot null it
            // between the check and the state read.
            Device device;
            while ((device = Device) != null)
            {
                if (device.ConnectionState == ConnectionState.Disconnected)
                {
                    // Order matters: abort the stream, wait until GrabAsync has left its loop, and
                    // only then dispose the device through Close and notify listeners. Close nulls
                    // Device, so the loop exits after this pass.
                    StopGrab();
                    if (GrabTCS != null)
                        await GrabTCS.Task;
                    Close();

                    DeviceDisconnected(this, EventArgs.Empty);
                }
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Null whenever no device is open; the same holds for DeviceNodeMap.
        /// </summary>
        public Image DeviceImage { get { return Device?.DeviceImage; } }

        public Evtetix.Cvb.GenApi.NodeMap DeviceNodeMap
        {
            get
            {
                if (Device == null) return null;

                return Device.NodeMaps["Device"];
            }
        }
        /// <summary>
        /// Null until the first GrabAsync. It is completed with 1 when that grab's loop ends, and
        /// the disconnect watcher awaits it.
        /// </summary>
        public TaskCompletionSource<int> GrabTCS;
        /// <summary>
        /// Needs an open Device, which it dereferences directly. Each call replaces GrabTCS. The
        /// loop waits on the stream until it stops running. An abort during a wait surfaces as
        /// OperationCanceledException, is swallowed, and still completes GrabTCS in finally.
        /// </summary>
        public async Task GrabAsync()
        {
            GrabTCS = new TaskCompletionSource<int>();

            var stream = Device.Stream;
            stream.Start();
            try
            {
                while (stream.IsRunning)
                {
                    // wait for new data to show
                    await stream.WaitAsync();
                }
            }
            catch (OperationCanceledException) { } // for stop while waiting for image
            finally
            {
                GrabTCS.SetResult(1);
            }
        }

        public void StopGrab()
        {
            // Only a running stream is aborted, so stopping twice does nothing more. After a
            // disconnect Close has already cleared Device, and there is nothing to stop.
            var device = Device;
            if (device != null && device.Stream.IsRunning)
                device.Stream.Abort();
        }
        /// <summary>
        /// Passes both discovery records to the helper and returns the address it yields.
        /// </summary>
        public async Task<IPAddress> ForceIP()
        {
            return await DiscoveryInformationHelper.ForceIP(DeviceDiscoveryInformation, InterfaceDiscoveryInformation);
        }

        public async Task SetStaticIP()
        {
            await DiscoveryInformationHelper.SetStaticIP(DeviceDiscoveryInformation, InterfaceDiscoveryInformation);
        }
        /// <summary>
        /// Raises DiscoverMe so that subscribers act for this camera; FireForceMyIpEvent does the
        /// same with ForceMyIP.
        /// </summary>
        public void FireDiscoverMeEvent()
        {
            DiscoverMe(this, EventArgs.Empty);
        }

        public void FireForceMyIpEvent()
        {
            ForceMyIP(this, EventArgs.Empty);
        }
        public event EventHandler DiscoverMe;

        public event EventHandler ForceMyIP;

        /// <summary>
        /// Needs an open device, because DeviceImage is null otherwise.
        /// </summary>
        public void SaveCurrentImage(string path)
        {
            DeviceImage.Save(path);
        }
    }
}
