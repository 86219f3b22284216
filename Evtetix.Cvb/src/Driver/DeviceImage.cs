using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Base class for images spawned by a <see cref="Device"/>.
    /// </summary>
    public abstract class DeviceImage : Image
    {
        /// <summary>
        /// Binds the image to the device handle and keeps the device as its parent.
        /// </summary>
        protected DeviceImage(Device device)
            : base(device.Handle, ShareObject.Yes, UseMemoryPressure.No)
        {
            Parent = device;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Detaching is skipped once the image is marked disconnected. Any failure is
                // swallowed so that base.Dispose always runs.
                if (!IsDisconnected)
                {
                    Detach();
                }
            }
            catch { /*not necessary to throw here*/ }

            base.Dispose(disposing);
        }

        public bool IsDisconnected { get; internal set; }

        public Device Parent { get; private set; }
    }
}
